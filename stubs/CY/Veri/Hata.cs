// Stand-in for the absent CY framework: CY.Veri errors and small option types, written from PoligonKatip's callers.
namespace CY.Veri;

/// <summary>A business-rule failure; its message is shown to the user.</summary>
public class Hata : Exception
{
    public Hata(string mesaj) : base(mesaj) { }
}

/// <summary>A field validation failure.</summary>
public class DogrulamaHatasi : Hata
{
    public string Alan { get; }

    public DogrulamaHatasi(string alan, string mesaj) : base(mesaj) => Alan = alan;
}

/// <summary>Options of a save (hooks always run): Sessiz = no notification to the screens; Denetimsiz = no audit line.</summary>
public sealed class KaydetSecenek
{
    public bool Sessiz { get; init; }
    public bool Denetimsiz { get; init; }

    public static KaydetSecenek SessizSecenek { get; } = new() { Sessiz = true };
    public static KaydetSecenek DenetimsizSecenek { get; } = new() { Denetimsiz = true };
}

/// <summary>A list request; Adet 0 = no limit.</summary>
public sealed class ListeIstegi
{
    public int Adet { get; set; } = 50;
    public int Baslangic { get; set; }
    public string? Siralama { get; set; }
    public Kosul? Kosul { get; set; }
}

/// <summary>Branding of the running sector.</summary>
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
