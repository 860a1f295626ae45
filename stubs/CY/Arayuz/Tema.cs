// Eksik CY çatısının yerine geçen parça: CY.Arayuz tema fırçaları ve renk adları, PoligonKatip'in çağrılarından yazıldı.
using System.Windows;
using System.Windows.Media;

namespace CY.Arayuz;

/// <summary>Renk adları (mavi, yesil, kirmizi, sari, turuncu, mor, gri, ana) ve sayfaların anahtarla istediği tema fırçaları.</summary>
public static class Tema
{
    private static readonly Dictionary<string, Color> Renkler = new()
    {
        ["ana"] = Renk("#4d6b1f"), ["mavi"] = Renk("#2563eb"), ["yesil"] = Renk("#16a34a"), ["kirmizi"] = Renk("#dc2626"),
        ["sari"] = Renk("#ca8a04"), ["turuncu"] = Renk("#ea580c"), ["mor"] = Renk("#7c3aed"), ["gri"] = Renk("#6b7280"),
    };

    public static Brush Yazi { get; } = Firca(Renk("#1f2937"));
    public static Brush Soluk { get; } = Firca(Renk("#6b7280"));
    public static Brush Cizgi { get; } = Firca(Renk("#e5e7eb"));
    public static Brush KartZemin { get; } = Firca(Colors.White);
    public static Brush KartAlt { get; } = Firca(Renk("#f9fafb"));
    public static Brush Zemin { get; } = Firca(Renk("#f3f4f6"));

    /// <summary>Bir renk adının fırçası; bilinmeyen adlar gridir.</summary>
    public static Brush Firca(string? ad) => Firca(RenkAl(ad));

    /// <summary>Bir renk adının açık tonu (rozet ve uyarı zeminleri).</summary>
    public static Brush AcikFirca(string? ad) => Firca(Color.FromArgb(0x26, RenkAl(ad).R, RenkAl(ad).G, RenkAl(ad).B));

    public static Color RenkAl(string? ad) =>
        ad is not null && Renkler.TryGetValue(ad, out var r) ? r : ad is ['#', ..] ? Renk(ad) : Renkler["gri"];

    /// <summary>Pencerenin uygulamaya kattığı kaynaklar (sayfaların SetResourceReference ile kullandığı anahtarlar).</summary>
    public static ResourceDictionary Kaynaklar(string? anaRenk = null)
    {
        if (anaRenk is ['#', ..]) Renkler["ana"] = Renk(anaRenk);
        return new ResourceDictionary
        {
            ["AccentBrush"] = Firca("ana"),
            ["DangerBrush"] = Firca("kirmizi"), ["DangerLightBrush"] = AcikFirca("kirmizi"),
            ["LineBrush"] = Cizgi, ["CardAltBrush"] = KartAlt,
        };
    }

    private static Color Renk(string onaltilik) => (Color)ColorConverter.ConvertFromString(onaltilik);

    private static Brush Firca(Color c)
    {
        var f = new SolidColorBrush(c);
        f.Freeze();
        return f;
    }
}
