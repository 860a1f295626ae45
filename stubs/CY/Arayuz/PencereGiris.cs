// Eksik CY çatısının yerine geçen parça: CY.Arayuz ilk kurulum, giriş ve soru iletişim kutuları (düz WPF), PoligonKatip'in çağrılarından yazıldı.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CY.Veri;

namespace CY.Arayuz;

/// <summary>Ana pencereden önceki iletişim kutuları (ilk kurulum, giriş) ve evet/hayır sorusu.</summary>
internal static class PencereGiris
{
    /// <summary>Boş veritabanında ilk kurulum, sonra oturum açık değilse giriş (demo bir oturum açar); kapatılırsa false.</summary>
    public static bool Ac(ArayuzSektoru sektor, Uygulama app)
    {
        string? eposta = null;
        if (app.Bos && (eposta = IlkKurulum(sektor, app)) is null) return false;
        return app.Kimlik.Kullanici is not null || Giris(app, eposta);
    }

    /// <summary>Firma ve ilk yönetici ya da demo firma; yeni kullanıcının e-postası (demodan sonra ""), kapatılırsa null.</summary>
    private static string? IlkKurulum(ArayuzSektoru sektor, Uygulama app)
    {
        var firma = Ui.Metin(sektor.FirmaEtiketi, null, sektor.FirmaOrnegi, true);
        var ad = Ui.Metin("Ad soyad", null, null, true);
        var posta = Ui.Metin("E-posta", null, null, true);
        var sifre = new PasswordBox { Padding = new(4, 3, 4, 3) };
        var uyari = UyariYazisi();
        string? sonuc = null;
        Window w = null!;
        void Kur()
        {
            if (firma.Deger.Trim().Length == 0 || ad.Deger.Trim().Length == 0 || posta.Deger.Trim().Length == 0 || sifre.Password.Length == 0)
            {
                uyari.Text = "Firma, ad soyad, e-posta ve şifre gerekli.";
                return;
            }
            if (!KayitIslemleri.Dene(app, () => app.Db.Islem(() =>
                {
                    app.AyarYaz("firma_adi", firma.Deger.Trim());
                    app.KullaniciOlustur(ad.Deger, posta.Deger, sifre.Password, "yonetici");
                }))) return;
            sonuc = posta.Deger.Trim();
            w.DialogResult = true;
        }
        void Demo()
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                if (!KayitIslemleri.Dene(app, () => app.DemoYukle(sektor.DemoFirmaAdi))) return;
            }
            finally { Mouse.OverrideCursor = null; }
            sonuc = "";
            w.DialogResult = true;
        }
        var icerik = Ui.Dikey(10,
            Ui.Yazi(sektor.Marka.Ad, false, 20, true), Ui.Yazi(sektor.GirisBasligi, true, 12, false, true),
            firma, Ui.UstBaslik("İlk yönetici"), ad, posta, Etiketli("Şifre *", sifre), uyari,
            Ui.Yatay(8, Ui.Buton("Başla", "ana", "onay", Kur), Ui.Buton("Demo firmayı yükle", "ikincil", "kutu", Demo)),
            Ui.Ipucu("Demo girişi: yonetici@demo.local / Demo1234"));
        icerik.Width = 400;
        w = Diyalog(sektor.Marka.Ad + " — ilk kurulum", icerik, null);
        w.Loaded += (_, _) => firma.Kutu.Focus();
        return w.ShowDialog() == true ? sonuc : null;
    }

    /// <summary>E-posta ve şifreyle giriş; yanlış bir çift mesaj gösterir ve yeniden sorar.</summary>
    private static bool Giris(Uygulama app, string? eposta)
    {
        var posta = Ui.Metin("E-posta", eposta);
        var sifre = new PasswordBox { Padding = new(4, 3, 4, 3) };
        var uyari = UyariYazisi();
        Window w = null!;
        var giris = Ui.Buton("Giriş", "ana", "giris", () =>
        {
            if (app.GirisYap(posta.Deger, sifre.Password) is not null)
            {
                w.DialogResult = true;
                return;
            }
            uyari.Text = "E-posta ya da şifre hatalı.";
            sifre.Clear();
            sifre.Focus();
        });
        giris.IsDefault = true;
        var icerik = Ui.Dikey(10, Ui.Yazi(app.Marka.Ad, false, 20, true), Ui.Yazi(app.Ayar("firma_adi") ?? "", true, 13),
            posta, Etiketli("Şifre", sifre), uyari, giris);
        icerik.Width = 340;
        w = Diyalog(app.Marka.Ad + " — giriş", icerik, null);
        w.Loaded += (_, _) => { if (string.IsNullOrEmpty(eposta)) posta.Kutu.Focus(); else sifre.Focus(); };
        return w.ShowDialog() == true;
    }

    /// <summary>Çağıranın buton metinleriyle modal evet/hayır (Ileti.SorIslemi).</summary>
    public static bool Sor(Window? sahip, string mesaj, string baslik, string evet, string hayir)
    {
        Window w = null!;
        var hayirButon = Ui.Buton(hayir, "ikincil", "", () => { });
        hayirButon.IsCancel = true;  // hayır diye yanıtlayıp kapatır
        var metin = Ui.Yazi(mesaj, false, 13, false, true);
        metin.MaxWidth = 440;
        var butonlar = Ui.Yatay(8, Ui.Buton(evet, "ana", "onay", () => w.DialogResult = true), hayirButon);
        butonlar.HorizontalAlignment = HorizontalAlignment.Right;
        w = Diyalog(baslik, Ui.Dikey(16, metin, butonlar), sahip);
        return w.ShowDialog() == true;
    }

    public static Window Diyalog(string baslik, UIElement icerik, Window? sahip) => new()
    {
        Title = baslik, Content = new Border { Padding = new(20), Child = icerik }, Owner = sahip, Background = Tema.Zemin,
        SizeToContent = SizeToContent.WidthAndHeight, ResizeMode = ResizeMode.NoResize, ShowInTaskbar = sahip is null,
        WindowStartupLocation = sahip is null ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner,
    };

    private static TextBlock UyariYazisi() => new() { Foreground = Tema.Firca("kirmizi"), TextWrapping = TextWrapping.Wrap };

    internal static UIElement Etiketli(string etiket, UIElement kontrol) => Ui.Dikey(3, Ui.Yazi(etiket, true, 12), kontrol);
}
