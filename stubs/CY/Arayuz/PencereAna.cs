// Eksik CY çatısının yerine geçen parça: CY.Arayuz ana pencere (gezinme, pano, sayfalar, tablo listeleri), düz WPF, PoligonKatip'in çağrılarından yazıldı.
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using CY.Veri;

namespace CY.Arayuz;

/// <summary>Ana pencere: soldaki gezinme ve onun açtığı görünüm; Gezgin, KayitIslemleri ve Ileti kancalarını doldurur.</summary>
internal sealed class PencereAna : Window
{
    private readonly ArayuzSektoru _sektor;
    private readonly Uygulama _app;
    private readonly ListBox _menu = new() { Width = 250, BorderThickness = new(0, 0, 1, 0), BorderBrush = Tema.Cizgi, Background = Tema.KartZemin };
    private readonly ContentControl _govde = new();
    private readonly TextBlock _durum = new() { Margin = new(12, 6, 12, 6), TextTrimming = TextTrimming.CharacterEllipsis };
    private readonly DispatcherTimer _durumSayaci = new() { Interval = TimeSpan.FromSeconds(8) };
    /// <summary>Şu an gösterilen ("pano", "t:&lt;tablo&gt;" ya da "s:&lt;sayfa&gt;") ve nasıl yeniden çizileceği.</summary>
    private string _gosterilen = "";
    private Action? _yenile;

    public PencereAna(ArayuzSektoru sektor, Uygulama app)
    {
        (_sektor, _app) = (sektor, app);
        var marka = app.Marka;
        Title = marka.Ad + (app.Ayar("firma_adi") is { Length: > 0 } firma ? " — " + firma : "");
        Width = 1280;
        Height = 800;
        Background = Tema.Zemin;

        var kullanici = Ui.Yazi($"{app.Kimlik.KullaniciAdSoyad} · {app.Kimlik.RolTanimi?.Ad ?? app.Kimlik.Rol}", true, 12);
        kullanici.VerticalAlignment = VerticalAlignment.Center;
        DockPanel.SetDock(kullanici, Dock.Right);
        var ust = new Border
        {
            Background = Tema.KartZemin, BorderBrush = Tema.Cizgi, BorderThickness = new(0, 0, 0, 1), Padding = new(16, 10, 16, 10),
            Child = new DockPanel { Children = { kullanici, Ui.Dikey(2, Ui.Yazi(Ui.Simge(marka.Ikon) + " " + marka.Ad, false, 18, true), Ui.Yazi(marka.Slogan, true, 12)) } },
        };
        var alt = new Border { Background = Tema.KartZemin, BorderBrush = Tema.Cizgi, BorderThickness = new(0, 1, 0, 0), Child = _durum };
        DockPanel.SetDock(ust, Dock.Top);
        DockPanel.SetDock(alt, Dock.Bottom);
        DockPanel.SetDock(_menu, Dock.Left);
        Content = new DockPanel { Children = { ust, alt, _menu, _govde } };

        MenuKur();
        _menu.SelectionChanged += (_, _) => { if (_menu.SelectedItem is ListBoxItem { Tag: Action ac }) ac(); };
        _durumSayaci.Tick += (_, _) => { _durum.Text = ""; _durumSayaci.Stop(); };

        Gezgin.AcIslemi = (tablo, id) => Form(tablo, id, null);
        Gezgin.YeniKayitIslemi = (tablo, degerler) => Form(tablo, null, degerler);
        Gezgin.DuzenleIslemi = (tablo, id) => Form(tablo, id, null) is not null;
        Gezgin.SayfaIslemi = (sayfa, p) =>
        {
            // açık kayıt formları önce kapanır, sayfa arkada açılmasın
            foreach (var f in Application.Current.Windows.OfType<PencereForm>().Reverse().ToList()) f.Close();
            _menu.SelectedIndex = -1;
            Sayfa(sayfa, p, null, null);
        };
        KayitIslemleri.HataGosterici = mesaj => MessageBox.Show(Aktif(), mesaj, marka.Ad, MessageBoxButton.OK, MessageBoxImage.Warning);
        KayitIslemleri.Degisti += Degisti;
        Ileti.SorIslemi = (mesaj, baslik, evet, hayir) => PencereGiris.Sor(Aktif(), mesaj, baslik, evet, hayir);
        app.Bildirim += Bildir;
        Closed += (_, _) =>
        {
            KayitIslemleri.Degisti -= Degisti;
            app.Bildirim -= Bildir;
        };

        _menu.SelectedIndex = 0;
    }

    /// <summary>Kayıtlı bir anahtarın başlığı (şemanın "basliklar"ı).</summary>
    private string Ad(string anahtar) => _app.Sema.Baslik(anahtar);

    /// <summary>Öndeki pencere (bir form ya da bu pencere): mesajların ve soruların sahibi.</summary>
    internal Window Aktif() => Application.Current.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive) ?? this;

    private void MenuKur()
    {
        var d = _app.Davranis;
        void Baslik(string metin) => _menu.Items.Add(new ListBoxItem { Content = Ui.UstBaslik(metin), IsEnabled = false, Margin = new(0, 12, 0, 2) });
        void Oge(string metin, Action ac) => _menu.Items.Add(new ListBoxItem { Content = metin, Tag = ac, Padding = new(10, 4, 10, 4) });

        Oge(Ui.Simge("izgara") + " Pano", Pano);
        Baslik("Sayfalar");
        foreach (var s in d.Sayfalar.Keys) Oge(Ad(s), () => Sayfa(s, null, null, null));
        Baslik("Raporlar");
        foreach (var r in d.Raporlar.Keys) Oge(Ad(r), () => Sayfa(r, null, null, null));
        Baslik("Listeler");
        var kalemTablolari = _app.Sema.Tablolar.Values.Select(x => x.KalemTablo).ToHashSet();
        foreach (var t in _app.OkunabilirTablolar().Where(t => !kalemTablolari.Contains(t))) Oge(_app.Sema.Tablo(t)!.Baslik, () => Liste(t));
        if (_app.Kimlik.Yonetici) Oge(Ui.Simge("kullanici") + " Kullanıcılar", Kullanicilar);
        var senaryolar = _sektor.EkranSenaryolari(_app).ToList();
        if (senaryolar.Count > 0) Baslik("Ekran senaryoları");
        foreach (var e in senaryolar)
            if (e.Hedef.StartsWith("s:", StringComparison.Ordinal))
                Oge(Ad(e.Ad), () => Sayfa(e.Hedef[2..], SayfaBaglami.Parametre(e.Parametreler), null, null));
    }

    /// <summary>Gövdeye bir görünüm koyar (kendisi kaydırmıyorsa bir ScrollViewer içinde).</summary>
    private void Goster(string ne, UIElement icerik, bool kaydir = true, Action? yenile = null)
    {
        (_gosterilen, _yenile) = (ne, yenile);
        _govde.Content = kaydir
            ? new ScrollViewer { Content = new Border { Padding = new(24), Child = icerik }, HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled }
            : icerik;
    }

    // ---- pano --------------------------------------------------------------------------------------

    private void Pano()
    {
        var maddeler = _app.Marka.GirisMaddeleri.Select(m => m.Split('|', 2)).Select(p => (UIElement?)Ui.ZenginYazi(
            Ui.Simge(p[0]) + "  ", p.Length > 1 ? p[1] : "")).ToArray();
        var kutucuklar = new WrapPanel();
        foreach (var ciz in _app.Davranis.Panolar.Values)
        {
            UIElement? oge;
            try { oge = ciz(_app); }
            catch { oge = null; }  // hata veren kutucuk hiçbir şey göstermez
            if (oge is not null) kutucuklar.Children.Add(new Border { Child = oge, Width = 380, Margin = new(0, 0, 16, 16), VerticalAlignment = VerticalAlignment.Top });
        }
        Goster("pano", Ui.Dikey(16,
            Ui.Dikey(4, Ui.Yazi(_sektor.GirisBasligi, false, 20, true, true), Ui.Yazi(_sektor.SektorSatiri, true, 13)),
            Ui.Kart(Ui.Dikey(6, maddeler)),
            kutucuklar), true, Pano);
    }

    // ---- sayfalar ve raporlar ----------------------------------------------------------------------

    /// <summary>Bir d.Sayfa / d.Rapor'u, Yenile'si onu yeniden çizen bir bağlamla çalıştırır (yalnız hâlâ gösterilen sayfaysa).</summary>
    private void Sayfa(string ad, IDictionary<string, string?>? parametreler, string? varlik, long? id)
    {
        var d = _app.Davranis;
        if ((d.Sayfalar.GetValueOrDefault(ad) ?? d.Raporlar.GetValueOrDefault(ad)) is not { } ciz)
        {
            _app.Bildir("hata", "Sayfa bulunamadı: " + ad);
            return;
        }
        SayfaBaglami b = null!;
        void Ciz()
        {
            UIElement icerik;
            try
            {
                icerik = ciz(_app, b) switch
                {
                    SayfaIcerigi s => Ui.Dikey(16,
                        Ui.Dikey(2, Ui.Yazi(s.Baslik, false, 20, true, true), s.AltBaslik is null ? null : Ui.Yazi(s.AltBaslik, true, 13, false, true)),
                        s.Icerik),
                    UIElement u => u,
                    var x => Ui.Yazi(x?.ToString() ?? "", false, 13, false, true),
                };
            }
            catch (Exception e)
            {
                icerik = Ui.Uyari(e.Message, "hata", Ad(ad));
            }
            Goster("s:" + ad, icerik, true, Yenile);
        }
        void Yenile()
        {
            if (_yenile == Yenile) Dispatcher.BeginInvoke(Ciz);
        }
        b = new SayfaBaglami(varlik, id, new Dictionary<string, string?>(parametreler ?? new Dictionary<string, string?>()), Yenile);
        Ciz();
    }

    /// <summary>Bir kayıt işlemi: sayfası kayıtla açılır (Varlik = tablo, Id = id).</summary>
    private void IslemAc(string sayfa, string tablo, long id)
    {
        _menu.SelectedIndex = -1;
        Sayfa(sayfa, null, tablo, id);
    }

    // ---- tablo listeleri ---------------------------------------------------------------------------

    private void Liste(string tablo)
    {
        var t = _app.Sema.Tablo(tablo)!;
        var sanallar = _app.Davranis.Sanallar.Keys.Where(k => k.Tablo == tablo).Select(k => k.Alan).ToList();
        var sutunlar = t.Alanlar.Select(a => new TabloSutunu(a.Etiket, a.Tip != "TEXT" && a.Secenekler is null && a.Bag is null && a.Bicim is not ("evet" or "kullanici")))
            .Concat(sanallar.Select(s => new TabloSutunu(Ad(s)))).ToList();
        var araAlan = Regex.Match(t.Gorunum, @"\{(\w+)\}") is { Success: true } m ? m.Groups[1].Value : null;
        var filtre = Ui.Metin(null, null, araAlan is null ? null : "Ara: " + (t.Alan(araAlan)?.Etiket ?? araAlan));
        filtre.Width = 260;
        filtre.Visibility = araAlan is null ? Visibility.Collapsed : Visibility.Visible;
        var sayi = Ui.Yazi("", true, 12);
        sayi.VerticalAlignment = VerticalAlignment.Center;
        var yeni = Ui.Buton("Yeni", "ana", "ekle", () => Gezgin.YeniKayit(tablo));
        yeni.IsEnabled = _app.Kimlik.Izin(tablo, "yaz");
        var tabloYeri = new ContentControl();

        void Doldur()
        {
            var istek = new ListeIstegi { Adet = 200 };
            if (araAlan is not null && filtre.Deger.Trim() is { Length: > 0 } ara) istek.Kosul = new Kosul { [araAlan + " ara"] = ara };
            var sonuc = _app.Motor.ListeSorgula(tablo, istek);
            var adlar = new Dictionary<(string, long), string>();
            string Hucre(SemaAlan a, object? v)
            {
                if (Cevir.NullVeyaBos(v)) return "";
                if (a.Bag is { } bag)
                {
                    var anahtar = (bag, Cevir.Tam(v));
                    return adlar.TryGetValue(anahtar, out var ad) ? ad : adlar[anahtar] = _app.GorunumAdi(bag, anahtar.Item2);
                }
                if (a.Secenekler is not null) return _app.Goster(tablo, a.Ad, v);
                return a.Bicim switch
                {
                    "evet" => Cevir.Tam(v) != 0 ? "Evet" : "",
                    "kullanici" => _app.KullaniciAdi(Cevir.Tam(v)) ?? "",
                    "tarih" => Tr.TarihBicim(v),
                    "para" => Tr.ParaBicim(v),
                    _ => _app.KvkkMetin(tablo, a.Ad, Cevir.Metin(v)),
                };
            }
            var satirlar = sonuc.Kayitlar.Select(k => t.Alanlar.Select(a => (object?)Hucre(a, k[a.Ad])).Concat(sanallar.Select(s => (object?)Cevir.Metin(k[s]))));
            var gorunum = Ui.Tablo(sutunlar, satirlar.ToList(), null, i => Gezgin.Ac(tablo, sonuc.Kayitlar[i].Id), "Kayıt yok.");
            for (int r = 0; r < sonuc.Kayitlar.Count; r++)
                if (_app.SatirRengi(tablo, sonuc.Kayitlar[r]) is { } renk) gorunum.SatirZemini(r, Tema.AcikFirca(renk));
            tabloYeri.Content = gorunum;
            sayi.Text = sonuc.Kayitlar.Count < sonuc.Toplam ? $"{sonuc.Kayitlar.Count} / {sonuc.Toplam} kayıt" : $"{sonuc.Toplam} kayıt";
        }

        filtre.Kutu.TextChanged += (_, _) => Doldur();
        Doldur();
        var baslik = Ui.Yazi(t.Baslik, false, 20, true);
        var arac = Ui.Yatay(12, yeni, filtre, sayi);
        DockPanel.SetDock(arac, Dock.Right);
        var ust = new DockPanel { Margin = new(24, 20, 24, 12), Children = { arac, baslik } };
        DockPanel.SetDock(ust, Dock.Top);
        var kaydirici = new ScrollViewer
        {
            Content = Ui.Kart(tabloYeri), Padding = new(24, 0, 24, 24),
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto, VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
        };
        Goster("t:" + tablo, new DockPanel { Children = { ust, kaydirici } }, false, Doldur);
    }

    // ---- kullanıcılar ---------------------------------------------------------------------------------

    /// <summary>Yalnız yönetici: yeni giriş kullanıcısı (ad, e-posta, şifre, şemadaki rollerden biri) ve firmanın kullanıcıları.</summary>
    private void Kullanicilar()
    {
        var ad = Ui.Metin("Ad soyad", null, null, true);
        var posta = Ui.Metin("E-posta", null, null, true);
        var sifre = new PasswordBox { Padding = new(4, 3, 4, 3) };
        var rol = Ui.Secim("Rol", _app.Sema.Roller.Values.Select(r => new SecimOgesi(r.Kod, r.Ad)), null, null, true);
        var ekle = Ui.Buton("Kullanıcı ekle", "ana", "ekle", () =>
        {
            if (KayitIslemleri.Dene(_app, () => _app.KullaniciOlustur(ad.Deger, posta.Deger, sifre.Password, rol.SeciliDeger ?? ""))) Kullanicilar();
        });
        var satirlar = _app.Kullanicilar().Select(k => (IEnumerable<object?>)[k.Metin("ad"), k.Metin("eposta"), _app.Sema.Roller.GetValueOrDefault(k.Metin("rol"))?.Ad ?? k.Metin("rol")]);
        Goster("kullanicilar", Ui.Dikey(16, Ui.Yazi("Kullanıcılar", false, 20, true),
            Ui.Kart(Ui.Dikey(10, Ui.Form((ad, AlanGenisligi.Yarim), (posta, AlanGenisligi.Yarim), (PencereGiris.Etiketli("Şifre *", sifre), AlanGenisligi.Yarim),
                (rol, AlanGenisligi.Yarim)), ekle), "Yeni kullanıcı"),
            Ui.Kart(Ui.Tablo([new TabloSutunu("Ad soyad"), new TabloSutunu("E-posta"), new TabloSutunu("Rol")], satirlar.ToList(), null, null, "Kullanıcı yok."), "Firmanın kullanıcıları")),
            true, Kullanicilar);
    }

    // ---- kayıt formu, bildirimler ------------------------------------------------------------------

    private long? Form(string tablo, long? id, Kayit? degerler)
    {
        var f = new PencereForm(_app, tablo, id, degerler, IslemAc) { Owner = Aktif() };
        return f.ShowDialog() == true ? f.KayitId : null;
    }

    /// <summary>KayitIslemleri.Duyur: o tablonun listesi, pano ya da gösterilen sayfa yeniden çizilir.</summary>
    private void Degisti(string tablo, long id)
    {
        if (_gosterilen == "t:" + tablo || _gosterilen == "pano" || _gosterilen.StartsWith("s:", StringComparison.Ordinal)) _yenile?.Invoke();
    }

    private void Bildir(string tur, string mesaj)
    {
        _durum.Text = Ui.Simge(tur == "basari" ? "onay" : "uyari") + " " + mesaj;
        _durum.Foreground = Tema.Firca(Ui.TurRengi(tur));
        _durumSayaci.Stop();
        _durumSayaci.Start();
    }
}
