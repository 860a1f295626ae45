// Eksik CY çatısının yerine geçen parça: CY.Arayuz gezinme, kaydetme yardımcısı ve iletişim kutuları; kancaları ana pencere doldurur, gerisi düz WPF, PoligonKatip'in çağrılarından yazıldı.
using System.Diagnostics;
using System.Windows;
using CY.Veri;

namespace CY.Arayuz;

/// <summary>Sayfaların çağırdığı gezinme; <see cref="App"/>'i ve kancaları ana pencere atar.</summary>
public static class Gezgin
{
    public static Uygulama? App { get; set; }

    /// <summary>Bir kaydın formunu açar (tablo, id).</summary>
    public static Action<string, long>? AcIslemi { get; set; }
    /// <summary>Kayıtlı bir sayfayı parametreleriyle gösterir.</summary>
    public static Action<string, Dictionary<string, string?>>? SayfaIslemi { get; set; }
    /// <summary>Verilen değerlerle önceden doldurulmuş yeni kayıt formu; yeni id, vazgeçilirse null.</summary>
    public static Func<string, Kayit, long?>? YeniKayitIslemi { get; set; }
    /// <summary>Düzenleme iletişim kutusu; kaydedilirse true.</summary>
    public static Func<string, long, bool>? DuzenleIslemi { get; set; }

    public static void Ac(string tablo, long id) => AcIslemi?.Invoke(tablo, id);

    public static void Sayfa(string sayfa, object? parametreler = null) => SayfaIslemi?.Invoke(sayfa, SayfaBaglami.Parametre(parametreler));

    public static long? YeniKayit(string tablo, object? varsayilanlar = null) => YeniKayitIslemi?.Invoke(tablo, Degerler(varsayilanlar));

    public static bool Duzenle(string tablo, long id) => DuzenleIslemi?.Invoke(tablo, id) ?? false;

    /// <summary>Kaydın <paramref name="belge"/> belgesini PDF'e yazar ve sistem kabuğuyla açar.</summary>
    public static void Yazdir(string tablo, long id, string belge)
    {
        var app = App ?? throw new InvalidOperationException("Gezgin.App atanmadı.");
        KayitIslemleri.Dene(app, () => Process.Start(new ProcessStartInfo(BelgeServisi.Yaz(app, tablo, id, belge)) { UseShellExecute = true }));
    }

    /// <summary>Anonim bir nesnenin özellikleri, kayıt değerleri olarak (olduğu gibi tutulur).</summary>
    public static Kayit Degerler(object? nesne)
    {
        var k = new Kayit();
        if (nesne is not null)
            foreach (var p in nesne.GetType().GetProperties()) k[p.Name] = p.GetValue(nesne);
        return k;
    }
}

public static class KayitIslemleri
{
    /// <summary>Reddedilen bir kaydetmenin mesajını gösterir; pencere atamadıysa mesaj kutusu çıkar.</summary>
    public static Action<string>? HataGosterici { get; set; }

    /// <summary>Bir tablonun kayıtları değişti (id 0 = belirsiz): açık görünümler yenilenir.</summary>
    public static event Action<string, long>? Degisti;

    /// <summary><paramref name="islem"/>'i çalıştırır; <see cref="Hata"/> olursa mesajını gösterip false döndürür.</summary>
    public static bool Dene(Uygulama app, Action islem)
    {
        try
        {
            islem();
            return true;
        }
        catch (Hata h)
        {
            if (HataGosterici is { } g) g(h.Message);
            else MessageBox.Show(h.Message, app.Marka.Ad, MessageBoxButton.OK, MessageBoxImage.Warning);
            return false;
        }
    }

    public static void Duyur(string tablo, long id) => Degisti?.Invoke(tablo, id);
}

public static class Ileti
{
    /// <summary>Verilen buton metinleriyle evet/hayır sorusu; pencere atamadıysa mesaj kutusu çıkar.</summary>
    public static Func<string, string, string, string, bool>? SorIslemi { get; set; }

    public static bool Sor(string mesaj, string baslik, string evet, string hayir) =>
        SorIslemi?.Invoke(mesaj, baslik, evet, hayir)
        ?? MessageBox.Show(mesaj + "\n\n" + evet + " / " + hayir + "?", baslik, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;

    public static void Baglanti(string adres) => Process.Start(new ProcessStartInfo(adres) { UseShellExecute = true });

    public static void Kopyala(string metin, string bildirim)
    {
        Clipboard.SetText(metin);
        Gezgin.App?.Bildir("basari", bildirim);
    }
}
