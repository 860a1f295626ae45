// Eksik CY çatısının yerine geçen parça: CY.Arayuz bileşen fabrikası (düz WPF), PoligonKatip'in çağrılarından yazıldı.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using CY.Veri;

namespace CY.Arayuz;

/// <summary>Sayfa bileşenlerinin fabrikaları. Renkler, buton stilleri ve simgeler adla verilir (Tema, <see cref="Simge"/>).</summary>
public static partial class Ui
{
    private static readonly Dictionary<string, string> Simgeler = new()
    {
        ["alet"] = "🔧", ["anahtar"] = "🔑", ["ara"] = "🔍", ["arsiv"] = "🗄", ["artis"] = "↗", ["belge"] = "📄", ["bina"] = "🏢",
        ["cuzdan"] = "👛", ["dis_baglanti"] = "↗", ["duzenle"] = "✎", ["ekle"] = "+", ["etiket"] = "🏷", ["excel"] = "▦", ["filtre"] = "⏷",
        ["fis"] = "🧾", ["geri"] = "←", ["giris"] = "→", ["goz"] = "👁", ["grafik"] = "📊", ["hedef"] = "◎", ["hesap"] = "∑", ["ileri"] = "→",
        ["indir"] = "⤓", ["izgara"] = "▦", ["kalkan"] = "🛡", ["kapat"] = "✕", ["kart"] = "💳", ["kaydet"] = "💾", ["kep"] = "🎓",
        ["kilit"] = "🔒", ["kitap"] = "📖", ["kopyala"] = "⧉", ["kullanici"] = "👤", ["kullanici_ekle"] = "👤+", ["kullanicilar"] = "👥",
        ["kutu"] = "📦", ["liste"] = "☰", ["mesaj"] = "✉", ["onay"] = "✓", ["para"] = "₺", ["pdf"] = "📄", ["saat"] = "🕒",
        ["sertifika"] = "📜", ["sil"] = "🗑", ["takvim"] = "📅", ["uyari"] = "⚠", ["whatsapp"] = "💬", ["yazdir"] = "🖨",
    };

    /// <summary>Bir simge adının kısa işareti.</summary>
    public static string Simge(string? ikon) => ikon is not null && Simgeler.TryGetValue(ikon, out var s) ? s : "•";

    internal static string TurRengi(string tur) => tur switch { "hata" => "kirmizi", "uyari" => "turuncu", "basari" => "yesil", _ => "mavi" };

    public static StackPanel Dikey(double bosluk, params UIElement?[] ogeler) => Yigin(Orientation.Vertical, bosluk, ogeler);

    public static StackPanel Yatay(double bosluk, params UIElement?[] ogeler) => Yigin(Orientation.Horizontal, bosluk, ogeler);

    private static StackPanel Yigin(Orientation yon, double bosluk, UIElement?[] ogeler)
    {
        var p = new StackPanel { Orientation = yon };
        foreach (var o in ogeler)
        {
            if (o is null) continue;
            if (p.Children.Count > 0 && o is FrameworkElement { Margin: var m } f && m == default)
                f.Margin = yon == Orientation.Vertical ? new(0, bosluk, 0, 0) : new(bosluk, 0, 0, 0);
            p.Children.Add(o);
        }
        return p;
    }

    public static Border Kart(UIElement icerik, string? baslik = null, UIElement? sag = null, string? aciklama = null)
    {
        var govde = new DockPanel { LastChildFill = true };
        if (baslik is not null || sag is not null || aciklama is not null)
        {
            var ust = new DockPanel { Margin = new(0, 0, 0, 12) };
            if (sag is not null)
            {
                DockPanel.SetDock(sag, Dock.Right);
                if (sag is FrameworkElement f) f.VerticalAlignment = VerticalAlignment.Top;
                ust.Children.Add(sag);
            }
            ust.Children.Add(Dikey(2,
                baslik is null ? null : Yazi(baslik, false, 15, true, true),
                aciklama is null ? null : Yazi(aciklama, true, 12, false, true)));
            DockPanel.SetDock(ust, Dock.Top);
            govde.Children.Add(ust);
        }
        govde.Children.Add(icerik);
        return new Border
        {
            Child = govde, Background = Tema.KartZemin, BorderBrush = Tema.Cizgi, BorderThickness = new(1),
            CornerRadius = new(8), Padding = new(16),
        };
    }

    /// <summary>Bir buton; stil: ana, ikincil, hayalet, tehlike, basari.</summary>
    public static Button Buton(string metin, string stil, string ikon, Action tiklaninca)
    {
        var icerik = Yatay(6, ikon.Length == 0 ? null : new TextBlock { Text = Simge(ikon) }, new TextBlock { Text = metin });
        var b = new Button { Content = icerik, Padding = new(12, 6, 12, 6), Cursor = Cursors.Hand };
        (b.Background, b.Foreground, b.BorderBrush) = stil switch
        {
            "ana" => (Tema.Firca("ana"), Brushes.White, Tema.Firca("ana")),
            "tehlike" => (Tema.Firca("kirmizi"), Brushes.White, Tema.Firca("kirmizi")),
            "basari" => (Tema.Firca("yesil"), Brushes.White, Tema.Firca("yesil")),
            "hayalet" => (Brushes.Transparent, Tema.Yazi, Brushes.Transparent),
            _ => (Tema.KartZemin, Tema.Yazi, Tema.Cizgi),
        };
        b.Click += (_, _) => tiklaninca();
        return b;
    }

    public static Button SimgeButon(string ikon, string ipucu, Action tiklaninca)
    {
        var b = new Button
        {
            Content = Simge(ikon), ToolTip = ipucu, Padding = new(6, 2, 6, 2), Cursor = Cursors.Hand,
            Background = Brushes.Transparent, BorderBrush = Brushes.Transparent,
        };
        b.Click += (_, _) => tiklaninca();
        return b;
    }

    public static UIElement Istatistik(string baslik, string deger, string ikon, string renk, string? altyazi = null, Action? tiklaninca = null)
    {
        var simge = new Border
        {
            Width = 40, Height = 40, CornerRadius = new(20), Background = Tema.AcikFirca(renk), Margin = new(0, 0, 12, 0),
            VerticalAlignment = VerticalAlignment.Top,
            Child = new TextBlock { Text = Simge(ikon), Foreground = Tema.Firca(renk), FontSize = 16, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center },
        };
        var yazilar = Dikey(2, Yazi(baslik, true, 12), Yazi(deger, false, 22, true), altyazi is null ? null : Yazi(altyazi, true, 11, false, true));
        var kutu = Kart(new DockPanel { Children = { simge, yazilar } });
        kutu.Padding = new(14);
        if (tiklaninca is not null)
        {
            kutu.Cursor = Cursors.Hand;
            kutu.MouseLeftButtonUp += (_, _) => tiklaninca();
        }
        return kutu;
    }

    /// <summary>Eşit hücreler; genişliğe <paramref name="minGenislik"/> ile sığdığı kadar sütun (en çok <paramref name="sutun"/>).</summary>
    public static UIElement DengeliIzgara(IEnumerable<UIElement> ogeler, int sutun = 4, double bosluk = 16, double minGenislik = 200)
    {
        var izgara = new UniformGrid { Margin = new(-bosluk / 2) };
        foreach (var o in ogeler) izgara.Children.Add(new Border { Child = o, Margin = new(bosluk / 2) });
        int enCok = Math.Max(1, Math.Min(sutun, izgara.Children.Count));
        izgara.Columns = enCok;
        izgara.SizeChanged += (_, e) => izgara.Columns = Math.Clamp((int)((e.NewSize.Width + bosluk) / (minGenislik + bosluk)), 1, enCok);
        return izgara;
    }

    public static UIElement Izgara(IEnumerable<UIElement> ogeler, int sutun, double bosluk, double minGenislik) =>
        DengeliIzgara(ogeler, sutun, bosluk, minGenislik);

    public static TabloGorunumu Tablo(IEnumerable<TabloSutunu> sutunlar, IEnumerable<IEnumerable<object?>> satirlar, IEnumerable<object?>? toplam = null,
        Action<int>? satirTiklaninca = null, string? bos = null, bool cizgili = true, double? maksYukseklik = null, bool ayrac = true) =>
        new(sutunlar.ToList(), satirlar, toplam, satirTiklaninca, bos, cizgili, maksYukseklik, ayrac);

    public static TabloGorunumu Tablo(IEnumerable<TabloSutunu> sutunlar, IEnumerable<IEnumerable<object?>> satirlar, IEnumerable<object?>? toplam = null,
        Action<int>? satirTiklaninca = null, string? bosMetin = null) =>
        new(sutunlar.ToList(), satirlar, toplam, satirTiklaninca, bosMetin, true, null, true);

    /// <summary>Etiket/değer çiftleri; değer metin ya da bir öğedir.</summary>
    public static UIElement TanimListesi(params (string Etiket, object? Deger)[] satirlar)
    {
        var g = new Grid { ColumnDefinitions = { new() { Width = GridLength.Auto }, new() } };
        foreach (var (etiket, deger) in satirlar)
        {
            int r = g.RowDefinitions.Count;
            g.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var e = Yazi(etiket, true, 13);
            e.Margin = new(0, 3, 16, 3);
            var d = deger as UIElement ?? Yazi(deger?.ToString() ?? "—", false, 13, false, true);
            if (d is FrameworkElement f && f.Margin == default) f.Margin = new(0, 3, 0, 3);
            Grid.SetRow(e, r);
            Grid.SetRow(d, r);
            Grid.SetColumn(d, 1);
            g.Children.Add(e);
            g.Children.Add(d);
        }
        return g;
    }

    /// <summary>Altı sütunlu ızgarada alanlar (Tam 6, Yarim 3, Ucte 2, IkiUcte 4); satır dolunca yenisine geçer.</summary>
    public static UIElement Form(params (UIElement Alan, AlanGenisligi Genislik)[] alanlar)
    {
        var g = new Grid { Margin = new(0, 0, -12, 0) };
        for (int i = 0; i < 6; i++) g.ColumnDefinitions.Add(new ColumnDefinition());
        int satir = -1, sutun = 6;
        foreach (var (alan, genislik) in alanlar)
        {
            int pay = genislik switch { AlanGenisligi.Tam => 6, AlanGenisligi.Yarim => 3, AlanGenisligi.IkiUcte => 4, _ => 2 };
            if (sutun + pay > 6)
            {
                g.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                (satir, sutun) = (satir + 1, 0);
            }
            if (alan is FrameworkElement f) f.Margin = new(0, 0, 12, 12);
            Grid.SetRow(alan, satir);
            Grid.SetColumn(alan, sutun);
            Grid.SetColumnSpan(alan, pay);
            g.Children.Add(alan);
            sutun += pay;
        }
        return g;
    }

    public static UIElement Segment(IEnumerable<(string Etiket, bool Secili, Action Tiklaninca)> secenekler) =>
        Yatay(4, secenekler.Select(s => (UIElement?)Buton(s.Etiket, s.Secili ? "ana" : "ikincil", "", s.Tiklaninca)).ToArray());

    public static MetinAlani Metin(string? etiket = null, string? deger = null, string? ipucu = null, bool zorunlu = false, string? aciklama = null,
        string? sonEk = null, int azamiUzunluk = 0) => SonEkli(new MetinAlani(etiket, deger, ipucu, zorunlu, aciklama, azamiUzunluk), sonEk);

    public static MetinAlani UzunMetin(string etiket, string? deger, string? ipucu, bool zorunlu) =>
        new(etiket, deger, ipucu, zorunlu, null, 0, true);

    public static SayiAlani Sayi(string? etiket, decimal? deger, int ondalik = 0, string? ipucu = null, bool zorunlu = false, string? aciklama = null,
        string? sonEk = null, decimal? minimum = null, decimal? maksimum = null) =>
        SonEkli(new SayiAlani(etiket, deger, ondalik, ipucu, zorunlu, aciklama, minimum, maksimum), sonEk);

    /// <summary>Alandan sonra bir birim metni (ör. "dk").</summary>
    private static T SonEkli<T>(T alan, string? sonEk) where T : GirdiAlani
    {
        if (!string.IsNullOrEmpty(sonEk) && alan.Content is StackPanel { Children.Count: > 0 } y)
        {
            int i = y.Children.Count > 1 && y.Children[0] is TextBlock ? 1 : 0;
            var kontrol = y.Children[i];
            y.Children.RemoveAt(i);
            var ek = Yazi(sonEk, true, 13);
            ek.Margin = new(6, 0, 0, 0);
            ek.VerticalAlignment = VerticalAlignment.Center;
            DockPanel.SetDock(ek, Dock.Right);
            y.Children.Insert(i, new DockPanel { Children = { ek, kontrol } });
        }
        return alan;
    }

    public static ParaAlani Para(string etiket, decimal? deger) => new(etiket, deger);

    public static TarihAlani Tarih(string? etiket = null, DateTime? deger = null, bool zorunlu = false, DateTime? enErken = null, DateTime? enGec = null) =>
        new(etiket, deger, zorunlu, enErken, enGec);

    public static SecimAlani Secim(string? etiket, IEnumerable<SecimOgesi> ogeler, string? secili = null, string? ipucu = null, bool zorunlu = false) =>
        new(etiket, ogeler, secili, ipucu, zorunlu);

    public static OnayAlani OnayKutusu(string metin, bool deger = false, string? aciklama = null) => new(metin, deger, aciklama);

    /// <summary>Bir rozet: düz renk (dolu) ya da açık ton.</summary>
    public static UIElement Rozet(string metin, string renk, bool dolu = false) => new Border
    {
        CornerRadius = new(10), Padding = new(8, 2, 8, 2), HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Center,
        Background = dolu ? Tema.Firca(renk) : Tema.AcikFirca(renk),
        Child = new TextBlock { Text = metin, FontSize = 12, FontWeight = FontWeights.SemiBold, Foreground = dolu ? Brushes.White : Tema.Firca(renk) },
    };

    /// <summary>Bir seçim değerinin rozeti: etiket <c>app.Goster</c>'den, renk şemanın seçenek listesinden.</summary>
    public static UIElement SecimRozeti(Uygulama app, string tablo, string alan, object? deger)
    {
        string metin = Cevir.Metin(deger);
        var secenek = app.Sema.Alan(tablo, alan)?.Secenekler?.Find(s => s.Deger == metin);
        return metin.Length == 0 ? Yazi("—", true, 13) : Rozet(app.Goster(tablo, alan, deger), secenek?.Renk ?? "gri", true);
    }

    /// <summary>Bir uyarı kutusu; tur: bilgi, uyari, hata, basari.</summary>
    public static UIElement Uyari(string mesaj, string tur = "bilgi", string? baslik = null)
    {
        string renk = TurRengi(tur);
        var simge = new TextBlock { Text = Simge(tur == "basari" ? "onay" : "uyari"), Foreground = Tema.Firca(renk), FontSize = 16, Margin = new(0, 0, 10, 0) };
        var yazilar = Dikey(2, baslik is null ? null : Yazi(baslik, false, 14, true, true), Yazi(mesaj, false, 13, false, true));
        return new Border
        {
            Background = Tema.AcikFirca(renk), BorderBrush = Tema.Firca(renk), BorderThickness = new(4, 0, 0, 0), CornerRadius = new(4),
            Padding = new(12, 10, 12, 10), Child = new DockPanel { Children = { simge, yazilar } },
        };
    }

    public static UIElement Ipucu(string metin) => Yazi(metin, true, 12, false, true);

    public static UIElement Kalin(string metin) => Yazi(metin, false, 13, true);

    public static UIElement IkiSatir(string ust, string? alt) =>
        Dikey(1, Yazi(ust, false, 13), string.IsNullOrEmpty(alt) ? null : Yazi(alt, true, 11));

    /// <summary>Boş durum: simge, mesaj, isteğe bağlı eylem.</summary>
    public static UIElement Bos(string mesaj, string ikon, UIElement? eylem = null)
    {
        var simge = Yazi(Simge(ikon), true, 28);
        var yazi = Yazi(mesaj, true, 13, false, true);
        yazi.TextAlignment = TextAlignment.Center;
        var p = Dikey(8, simge, yazi, eylem);
        p.Margin = new(0, 16, 0, 16);
        foreach (FrameworkElement f in p.Children) f.HorizontalAlignment = HorizontalAlignment.Center;
        return p;
    }

    public static UIElement UstBaslik(string metin) => Yazi(metin.ToUpper(Tr.TrKultur), true, 11, true);

    public static TextBlock Yazi(string metin, bool soluk, double boyut, bool kalin = false, bool sar = false) => new()
    {
        Text = metin, FontSize = boyut, Foreground = soluk ? Tema.Soluk : Tema.Yazi,
        FontWeight = kalin ? FontWeights.SemiBold : FontWeights.Normal, TextWrapping = sar ? TextWrapping.Wrap : TextWrapping.NoWrap,
    };

    /// <summary>Solunda renk çubuğu, sağında bir öğe olan, tıklanabilen bir liste satırı.</summary>
    public static UIElement ListeOgesi(string baslik, string alt, string renk, UIElement? sag, Action? tiklaninca)
    {
        var d = new DockPanel();
        if (sag is not null)
        {
            DockPanel.SetDock(sag, Dock.Right);
            d.Children.Add(sag);
        }
        d.Children.Add(IkiSatir(baslik, alt));
        var b = new Border
        {
            Child = d, Background = Tema.KartAlt, BorderBrush = Tema.Firca(renk), BorderThickness = new(4, 0, 0, 0),
            CornerRadius = new(4), Padding = new(10, 6, 10, 6),
        };
        if (tiklaninca is not null)
        {
            b.Cursor = Cursors.Hand;
            b.MouseLeftButtonUp += (_, e) => { if (!e.Handled) tiklaninca(); };
        }
        return b;
    }

    /// <summary>Metinlerden, (metin, kalın) çiftlerinden ve öğelerden satır içi yazı.</summary>
    public static UIElement ZenginYazi(params object[] parcalar)
    {
        var t = new TextBlock { TextWrapping = TextWrapping.Wrap, FontSize = 13, Foreground = Tema.Yazi };
        foreach (var p in parcalar)
            t.Inlines.Add(p switch
            {
                ValueTuple<string, bool> (var metin, var kalin) => new Run(metin) { FontWeight = kalin ? FontWeights.SemiBold : FontWeights.Normal },
                UIElement u => new InlineUIContainer(u),
                _ => new Run(p?.ToString()),
            });
        return t;
    }
}
