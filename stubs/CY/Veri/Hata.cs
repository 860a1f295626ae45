// Eksik CY çatısının yerine geçen parça: CY.Veri hataları ve küçük seçenek türleri, PoligonKatip'in çağrılarından yazıldı.
namespace CY.Veri;

/// <summary>Bir iş kuralı ihlali; mesajı kullanıcıya gösterilir.</summary>
public class Hata : Exception
{
    public Hata(string mesaj) : base(mesaj) { }
}

/// <summary>Bir alanın doğrulama hatası.</summary>
public class DogrulamaHatasi : Hata
{
    public string Alan { get; }

    public DogrulamaHatasi(string alan, string mesaj) : base(mesaj) => Alan = alan;
}

/// <summary>Kaydetme seçenekleri (kancalar her zaman çalışır): Sessiz = ekranlara bildirim yok; Denetimsiz = denetim satırı yok.</summary>
public sealed class KaydetSecenek
{
    public bool Sessiz { get; init; }
    public bool Denetimsiz { get; init; }

    public static KaydetSecenek SessizSecenek { get; } = new() { Sessiz = true };
    public static KaydetSecenek DenetimsizSecenek { get; } = new() { Denetimsiz = true };
}

/// <summary>Bir liste isteği; Adet 0 = sınır yok.</summary>
public sealed class ListeIstegi
{
    public int Adet { get; set; } = 50;
    public int Baslangic { get; set; }
    public string? Siralama { get; set; }
    public Kosul? Kosul { get; set; }
}

/// <summary>Çalışan sektörün markası.</summary>
public sealed class Marka
{
    public string Ad { get; init; } = "";
    public string AsciiAd { get; init; } = "";
    public string UrunKodu { get; init; } = "";
    public string Sektor { get; init; } = "";
    public string Slogan { get; init; } = "";
    public string Renk { get; init; } = "";
    public string Ikon { get; init; } = "";
    public string Surum { get; init; } = "";
    public string[] GirisMaddeleri { get; init; } = [];
}
