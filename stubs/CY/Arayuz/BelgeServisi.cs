// Eksik CY çatısının yerine geçen parça: CY.Arayuz belge hizmeti, PoligonKatip'in çağrılarından yazıldı.
using System.IO;
using CY.Belge;
using CY.Veri;

namespace CY.Arayuz;

/// <summary>Belgeleri hazırlar ve PDF dosyası olarak <see cref="Klasor"/> içine yazar.</summary>
public static class BelgeServisi
{
    /// <summary>Çıktı klasörü (testler geçici bir klasör atar).</summary>
    public static string Klasor { get; set; } =
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "PoligonKatip", "Belgeler");

    public static BelgeYazici Yazici(Uygulama app, string baslik, string altBaslik, string? belgeNo, DateTime tarih, bool yatay = false) =>
        new(app.Ayar("firma_adi", app.Marka.Ad)!, baslik, altBaslik, belgeNo, tarih) { Yatay = yatay };

    /// <summary>Geniş bir tablo: küçük yazı, sütunlar metnine göre boyutlanır, en az <paramref name="varsayilanBoyut"/> nokta, sayfaya ölçeklenir.</summary>
    public static void TabloYaz(BelgeIcerigi b, IEnumerable<string> basliklar, IEnumerable<IReadOnlyList<string?>> satirlar,
        IEnumerable<int>? sayilar = null, IEnumerable<string?>? toplam = null, double varsayilanBoyut = 36) =>
        b.TabloEkle(basliklar, satirlar, sayilar, toplam, 7, varsayilanBoyut);

    /// <summary>PDF'i <see cref="Klasor"/> içine yazar; yolunu döndürür.</summary>
    public static string Kaydet(BelgeYazici b, string dosyaAdi)
    {
        string yol = Yol(dosyaAdi, ".pdf");
        b.Kaydet(yol);
        return yol;
    }

    /// <summary>Bir kayıt için <paramref name="belge"/> belgesini (d.BelgeYaz yazıcısıyla) yazar; PDF yolunu döndürür.</summary>
    public static string Yaz(Uygulama app, string tablo, long id, string belge)
    {
        var k = app.Bul(tablo, id) ?? throw new Hata("Kayıt bulunamadı.");
        if (!app.BelgeKosulu(belge, k)) throw new Hata("Bu belge bu kayıt için yazdırılamaz.");
        if (!app.Davranis.BelgeYazicilar.TryGetValue(belge, out var yaz)) throw new Hata("Belge tanımlı değil: " + belge);
        var b = Yazici(app, app.Sema.Baslik(belge), "", null, Saat.Bugun);
        yaz(b, k, app);
        return Kaydet(b, belge + "-" + id);
    }

    /// <summary><see cref="Klasor"/> içinde bir yol; dosya adından dosya sisteminin kabul etmediği karakterler temizlenir.</summary>
    internal static string Yol(string dosyaAdi, string uzanti)
    {
        Directory.CreateDirectory(Klasor);
        foreach (char c in Path.GetInvalidFileNameChars().Append('/').Append('\\')) dosyaAdi = dosyaAdi.Replace(c, '_');
        return Path.Combine(Klasor, dosyaAdi + uzanti);
    }
}
