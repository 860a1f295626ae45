// Eksik CY çatısının yerine geçen parça: sektörün gömülü şema JSON'undan okunan şema modeli (biçim: README'ye bakın).
namespace CY.Veri;

public sealed class Sema
{
    /// <summary>Dosyadaki sırasıyla tablolar.</summary>
    public Dictionary<string, SemaTablo> Tablolar { get; } = new(StringComparer.Ordinal);
    public Dictionary<string, SemaRol> Roller { get; } = new(StringComparer.Ordinal);
    /// <summary>Kayıtlı anahtarların başlıkları: belgeler, sayfalar, raporlar.</summary>
    public Dictionary<string, string> Basliklar { get; } = new(StringComparer.Ordinal);

    /// <summary>Anahtarın başlığı; başlık yoksa anahtarın kendisi, okunur hâlde: "gun-sonu" → "Gun sonu".</summary>
    public string Baslik(string anahtar) => Basliklar.TryGetValue(anahtar, out var b) ? b
        : anahtar.Length == 0 ? anahtar : char.ToUpperInvariant(anahtar[0]) + anahtar[1..].Replace('-', ' ').Replace('_', ' ');

    public SemaTablo? Tablo(string ad) => Tablolar.TryGetValue(ad, out var t) ? t : null;

    public SemaAlan? Alan(string tablo, string alan) => Tablo(tablo)?.Alan(alan);
}

public sealed class SemaTablo
{
    public string Ad { get; init; } = "";
    public string Baslik { get; init; } = "";
    public string Tekil { get; init; } = "";
    public string Gorunum { get; init; } = "";
    public string? KalemTablo { get; init; }
    public string? KalemAnahtar { get; init; }
    public List<SemaIslem> Islemler { get; } = new();
    public List<string> Belgeler { get; } = new();
    /// <summary>Dosyadaki sırasıyla alanlar (id, olusturma, guncelleme hariç).</summary>
    public List<SemaAlan> Alanlar { get; } = new();

    public SemaAlan? Alan(string ad) => Alanlar.Find(a => a.Ad == ad);
}

public sealed class SemaAlan
{
    public string Ad { get; init; } = "";
    public string Tip { get; init; } = "TEXT";
    public string Etiket { get; init; } = "";
    public string? Bicim { get; init; }
    public List<SemaSecenek>? Secenekler { get; init; }
    public string? Bag { get; init; }
    public object? Varsayilan { get; init; }
    public bool Zorunlu { get; init; }
    public bool Benzersiz { get; init; }
    public bool Kisisel { get; init; }
    public string? OtomatikNo { get; init; }
    public string? Hesap { get; init; }
    public string? ToplamTablo { get; init; }
    public string? ToplamAlan { get; init; }

    /// <summary>Çağıranlar hiç yazmaz: hesaplanan ya da toplanan bir sütun.</summary>
    public bool Turetilmis => Hesap is not null || ToplamTablo is not null;
}

public sealed record SemaSecenek(string Deger, string Etiket, string? Renk);

public sealed record SemaIslem(string Ad, string Sayfa);

public sealed class SemaRol
{
    public string Kod { get; init; } = "";
    public string Ad { get; init; } = "";
    public bool Hepsi { get; init; }
    public bool Kisisel { get; init; }
    /// <summary>tablo → "oku" ya da "yaz".</summary>
    public Dictionary<string, string> Izin { get; } = new(StringComparer.Ordinal);
}
