// Stand-in for the absent CY framework: CY.Arayuz document service, written from PoligonKatip's callers.
using CY.Belge;
using CY.Veri;

namespace CY.Arayuz;

/// <summary>Makes documents and writes them as PDF files into <see cref="Klasor"/>.</summary>
public static class BelgeServisi
{
    /// <summary>Output folder (tests set a temporary one).</summary>
    public static string Klasor { get; set; } =
        System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "PoligonKatip", "Belgeler");

    public static BelgeYazici Yazici(Uygulama app, string baslik, string altBaslik, string? belgeNo, DateTime tarih, bool yatay = false) =>
        throw new NotImplementedException();

    /// <summary>A wide table: columns sized by their text, at least <paramref name="varsayilanBoyut"/> points, shrunk to the page.</summary>
    public static void TabloYaz(BelgeIcerigi b, IEnumerable<string> basliklar, IEnumerable<IReadOnlyList<string?>> satirlar,
        IEnumerable<int>? sayilar = null, IEnumerable<string?>? toplam = null, double varsayilanBoyut = 36) =>
        throw new NotImplementedException();

    /// <summary>Writes the PDF into <see cref="Klasor"/>; returns its path.</summary>
    public static string Kaydet(BelgeYazici b, string dosyaAdi) => throw new NotImplementedException();

    /// <summary>Writes document <paramref name="belge"/> (its d.BelgeYaz writer) for a record; returns the PDF path.</summary>
    public static string Yaz(Uygulama app, string tablo, long id, string belge) => throw new NotImplementedException();
}
