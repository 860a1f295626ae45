// Stand-in for the absent CY framework: CY.Arayuz document service, written from PoligonKatip's callers.
using System.IO;
using CY.Belge;
using CY.Veri;

namespace CY.Arayuz;

/// <summary>Makes documents and writes them as PDF files into <see cref="Klasor"/>.</summary>
public static class BelgeServisi
{
    /// <summary>Output folder (tests set a temporary one).</summary>
    public static string Klasor { get; set; } =
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "PoligonKatip", "Belgeler");

    public static BelgeYazici Yazici(Uygulama app, string baslik, string altBaslik, string? belgeNo, DateTime tarih, bool yatay = false) =>
        new(app.Ayar("firma_adi", app.Marka.Ad)!, baslik, altBaslik, belgeNo, tarih) { Yatay = yatay };

    /// <summary>A wide table: smaller type, columns sized by their text, at least <paramref name="varsayilanBoyut"/> points, scaled to the page.</summary>
    public static void TabloYaz(BelgeIcerigi b, IEnumerable<string> basliklar, IEnumerable<IReadOnlyList<string?>> satirlar,
        IEnumerable<int>? sayilar = null, IEnumerable<string?>? toplam = null, double varsayilanBoyut = 36) =>
        b.TabloEkle(basliklar, satirlar, sayilar, toplam, 7, varsayilanBoyut);

    /// <summary>Writes the PDF into <see cref="Klasor"/>; returns its path.</summary>
    public static string Kaydet(BelgeYazici b, string dosyaAdi)
    {
        string yol = Yol(dosyaAdi, ".pdf");
        b.Kaydet(yol);
        return yol;
    }

    /// <summary>Writes document <paramref name="belge"/> (its d.BelgeYaz writer) for a record; returns the PDF path.</summary>
    public static string Yaz(Uygulama app, string tablo, long id, string belge)
    {
        var k = app.Bul(tablo, id) ?? throw new Hata("Kayıt bulunamadı.");
        if (!app.BelgeKosulu(belge, k)) throw new Hata("Bu belge bu kayıt için yazdırılamaz.");
        if (!app.Davranis.BelgeYazicilar.TryGetValue(belge, out var yaz)) throw new Hata("Belge tanımlı değil: " + belge);
        var b = Yazici(app, app.Sema.Baslik(belge), "", null, Saat.Bugun);
        yaz(b, k, app);
        return Kaydet(b, belge + "-" + id);
    }

    /// <summary>A path in <see cref="Klasor"/>; the file name is cleaned of characters a file system refuses.</summary>
    internal static string Yol(string dosyaAdi, string uzanti)
    {
        Directory.CreateDirectory(Klasor);
        foreach (char c in Path.GetInvalidFileNameChars().Append('/').Append('\\')) dosyaAdi = dosyaAdi.Replace(c, '_');
        return Path.Combine(Klasor, dosyaAdi + uzanti);
    }
}
