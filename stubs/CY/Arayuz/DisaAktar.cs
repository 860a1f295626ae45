// Stand-in for the absent CY framework: CY.Arayuz file export, written from PoligonKatip's callers.
using CY.Belge;
using CY.Veri;
using MiniExcelLibs;

namespace CY.Arayuz;

/// <summary>Exports into <see cref="BelgeServisi.Klasor"/> (the real program asks where with a save dialog); returns the path.</summary>
public static class DisaAktar
{
    public static string? Pdf(Uygulama app, BelgeYazici yazici, string dosyaAdi) => Bildir(app, BelgeServisi.Kaydet(yazici, dosyaAdi));

    /// <summary>An xlsx with one sheet: the header row, then the rows.</summary>
    public static string? Tablo(Uygulama app, string dosyaAdi, string sayfaAdi, IEnumerable<string> basliklar,
        IEnumerable<IReadOnlyList<object?>> satirlar)
    {
        var bas = basliklar.ToList();
        string yol = BelgeServisi.Yol(dosyaAdi, ".xlsx");
        var veri = satirlar.Select(x =>
        {
            var d = new Dictionary<string, object?>();
            for (int i = 0; i < bas.Count; i++) d[bas[i]] = i < x.Count ? x[i] : null;
            return d;
        });
        MiniExcel.SaveAs(yol, veri, sheetName: sayfaAdi, overwriteFile: true);
        return Bildir(app, yol);
    }

    /// <summary>Dosyanın yolu kullanıcıya bildirilir (pencerenin durum satırı).</summary>
    private static string Bildir(Uygulama app, string yol)
    {
        app.Bildir("basari", "Dosya kaydedildi: " + yol);
        return yol;
    }
}
