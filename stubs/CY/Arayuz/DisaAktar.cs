// Eksik CY çatısının yerine geçen parça: CY.Arayuz dosyaya dışa aktarma, PoligonKatip'in çağrılarından yazıldı.
using CY.Belge;
using CY.Veri;
using MiniExcelLibs;

namespace CY.Arayuz;

/// <summary><see cref="BelgeServisi.Klasor"/> içine aktarır (gerçek program yeri bir kaydetme penceresiyle sorar); yolu döndürür.</summary>
public static class DisaAktar
{
    public static string? Pdf(Uygulama app, BelgeYazici yazici, string dosyaAdi) => Bildir(app, BelgeServisi.Kaydet(yazici, dosyaAdi));

    /// <summary>Tek sayfalı bir xlsx: başlık satırı, sonra satırlar.</summary>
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
