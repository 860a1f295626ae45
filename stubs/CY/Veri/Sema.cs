// Stand-in for the absent CY framework: the schema model read from the sector's embedded schema JSON (format: see README).
namespace CY.Veri;

public sealed class Sema
{
    /// <summary>Tables in file order.</summary>
    public Dictionary<string, SemaTablo> Tablolar { get; } = new(StringComparer.Ordinal);
    public Dictionary<string, SemaRol> Roller { get; } = new(StringComparer.Ordinal);
    /// <summary>Titles of registered keys: documents, pages, reports.</summary>
    public Dictionary<string, string> Basliklar { get; } = new(StringComparer.Ordinal);

    /// <summary>The key's title; without one the key itself, readable: "gun-sonu" → "Gun sonu".</summary>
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
    /// <summary>Fields in file order (without id, olusturma, guncelleme).</summary>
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

    /// <summary>Callers never write it: a generated or summed column.</summary>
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
    /// <summary>table → "oku" or "yaz".</summary>
    public Dictionary<string, string> Izin { get; } = new(StringComparer.Ordinal);
}
