// Eksik CY çatısının yerine geçen parça: CY.Arayuz kayıt formu (şema alanları, kalem satırları, işlemler, belgeler), düz WPF, PoligonKatip'in çağrılarından yazıldı.
using System.Data;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using CY.Veri;

namespace CY.Arayuz;

/// <summary>Modal iletişim kutusunda bir kaydın formu: yeni (id null, önceden doldurulmuş değerler) ya da var olan; app.Kaydet ile kaydedilir.</summary>
internal sealed class PencereForm : Window
{
    private static readonly SecimOgesi Bos = new("", "—");
    private readonly Uygulama _app;
    private readonly SemaTablo _t;
    private readonly long? _id;
    private readonly List<(string Ad, Func<object?> Oku)> _alanlar = [];
    private readonly DataTable? _kalemler;
    private readonly DataGrid? _kalemIzgarasi;
    private readonly List<SemaAlan> _kalemAlanlari = [];

    /// <summary>Kaydedilince kaydın id'si.</summary>
    public long? KayitId { get; private set; }

    public PencereForm(Uygulama app, string tablo, long? id, Kayit? degerler, Action<string, string, long> islemAc)
    {
        _app = app;
        _t = app.Sema.Tablo(tablo) ?? throw new Hata($"Şemada '{tablo}' tablosu yok.");
        _id = id;
        Kayit kayit;
        if (id is { } x) kayit = app.Bul(tablo, x) ?? throw new Hata($"{_t.Tekil} kaydı bulunamadı (#{x}).");
        else
        {
            kayit = app.YeniKayitVarsayilanlari(tablo);
            foreach (var (a, v) in degerler ?? []) if (_t.Alan(a) is not null) kayit[a] = v;  // bilinmeyen anahtarlar yok sayılır
        }
        Title = id is null ? "Yeni " + _t.Tekil : $"{_t.Tekil} — {app.GorunumAdi(tablo, id.Value)}";
        Width = 860;
        SizeToContent = SizeToContent.Height;
        MaxHeight = SystemParameters.WorkArea.Height * 0.92;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        Background = Tema.Zemin;
        ShowInTaskbar = false;

        var govde = Ui.Dikey(16, Ui.Kart(Ui.Form(_t.Alanlar.Select(a => Girdi(a, kayit[a.Ad])).ToArray())));
        if (_t.KalemTablo is { } kt)
        {
            var kalemTablo = app.Sema.Tablo(kt)!;
            (_kalemler, _kalemIzgarasi) = KalemIzgarasi(kalemTablo, _t.KalemAnahtar!, id is { } y ? app.Kalemler(tablo, y) : []);
            var sil = Ui.Buton("Seçili satırı sil", "hayalet", "sil", () => { if (_kalemIzgarasi.SelectedItem is DataRowView v) v.Delete(); });
            govde.Children.Add(Ui.Kart(_kalemIzgarasi, kalemTablo.Baslik, sil));
        }
        var butonlar = new WrapPanel();
        if (id is { } kayitId)
        {
            if (app.Davranis.DetayEkler.TryGetValue(tablo, out var detay))
            {
                UIElement? ek;
                try { ek = detay(kayit, app); }
                catch { ek = null; }  // hata veren panel hiçbir şey göstermez
                if (ek is not null) govde.Children.Add(ek);
            }
            for (int i = 0; i < _t.Islemler.Count; i++)
            {
                var islem = _t.Islemler[i];
                var b = Ui.Buton(islem.Ad, "ikincil", "ileri", () =>
                {
                    Close();
                    islemAc(islem.Sayfa, tablo, kayitId);
                });
                b.IsEnabled = app.IslemKosulu(tablo, i, kayit);
                Ekle(butonlar, b);
            }
            foreach (var belge in _t.Belgeler.Where(bl => app.BelgeKosulu(bl, kayit)))
                Ekle(butonlar, Ui.Buton(app.Sema.Baslik(belge), "hayalet", "yazdir", () => Gezgin.Yazdir(tablo, kayitId, belge)));
            if (app.Kimlik.Izin(tablo, "yaz")) Ekle(butonlar, Ui.Buton("Sil", "tehlike", "sil", Sil));
        }
        var kaydet = Ui.Buton("Kaydet", "ana", "kaydet", Kaydet);
        kaydet.IsEnabled = app.Kimlik.Izin(tablo, "yaz");
        var kapat = Ui.Buton("Kapat", "ikincil", "", () => { });
        kapat.IsCancel = true;  // modal formu kapatır
        var sag = Ui.Yatay(8, kaydet, kapat);
        sag.VerticalAlignment = VerticalAlignment.Bottom;
        DockPanel.SetDock(sag, Dock.Right);
        var alt = new Border
        {
            Background = Tema.KartZemin, BorderBrush = Tema.Cizgi, BorderThickness = new(0, 1, 0, 0), Padding = new(16, 10, 16, 10),
            Child = new DockPanel { Children = { sag, butonlar } },
        };
        DockPanel.SetDock(alt, Dock.Bottom);
        Content = new DockPanel
        {
            Children = { alt, new ScrollViewer { Content = new Border { Padding = new(20), Child = govde }, VerticalScrollBarVisibility = ScrollBarVisibility.Auto } },
        };
    }

    private static void Ekle(WrapPanel panel, Button b)
    {
        b.Margin = new(0, 0, 8, 4);
        panel.Children.Add(b);
    }

    /// <summary>Bir alanın girdisi ve nasıl geri okunacağı; türetilmiş, otomatik numaralı ve maskeli alanlar salt okunur gösterilir, kaydedilmez.</summary>
    private (UIElement, AlanGenisligi) Girdi(SemaAlan a, object? deger)
    {
        string metin = Cevir.Metin(deger);
        var genislik = a.Bicim == "uzun" ? AlanGenisligi.Tam : AlanGenisligi.Yarim;
        if (a.Turetilmis || a.OtomatikNo is not null || (metin.Length > 0 && _app.KvkkMetin(_t.Ad, a.Ad, metin) != metin))
        {
            var salt = Ui.Metin(a.Etiket, a.Secenekler is null ? _app.KvkkMetin(_t.Ad, a.Ad, metin) : _app.Goster(_t.Ad, a.Ad, deger));
            salt.Kutu.IsReadOnly = true;
            salt.Kutu.Background = Tema.KartAlt;
            return (salt, genislik);
        }
        (UIElement Alan, Func<object?> Oku) g;
        if (a.Bicim == "evet")
        {
            var o = Ui.OnayKutusu(a.Etiket, Cevir.Tam(deger) != 0);
            o.VerticalAlignment = VerticalAlignment.Bottom;
            g = (o, () => o.Deger ? 1L : 0L);
        }
        else if (a.Secenekler is not null || a.Bag is not null || a.Bicim == "kullanici")
        {
            var s = Ui.Secim(a.Etiket, Secenekler(a), metin, null, a.Zorunlu);
            g = (s, () => Donustur(a, s.SeciliDeger));
        }
        else if (a.Bicim == "tarih")
        {
            var t = Ui.Tarih(a.Etiket, Cevir.Tarih(deger), a.Zorunlu);
            g = (t, () => t.Deger?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
        }
        else if (a.Tip != "TEXT")
        {
            var s = Ui.Sayi(a.Etiket, Cevir.NullVeyaBos(deger) ? null : Cevir.Ondalik(deger), a.Tip == "INTEGER" ? 0 : 2, null, a.Zorunlu);
            g = (s, () => a.Tip == "INTEGER" && s.Deger is { } d ? (long)d : s.Deger);
        }
        else
        {
            var m = a.Bicim == "uzun" ? Ui.UzunMetin(a.Etiket, metin, null, a.Zorunlu) : Ui.Metin(a.Etiket, metin, null, a.Zorunlu);
            g = (m, () => Donustur(a, m.Deger));
        }
        _alanlar.Add((a.Ad, g.Oku));
        return (g.Alan, genislik);
    }

    /// <summary>Bir alanın seçim listesi: şemanın seçenekleri ya da bağlı tablonun satırlarının görünen adları; ilk öğe boştur.</summary>
    private List<SecimOgesi> Secenekler(SemaAlan a) => a.Secenekler is { } s
        ? [Bos, .. s.Select(x => new SecimOgesi(x.Deger, x.Etiket, x.Renk))]
        : a.Bicim == "kullanici" ? [Bos, .. _app.Kullanicilar().Select(k => new SecimOgesi(k.Id.ToString(CultureInfo.InvariantCulture), k.Metin("ad")))]
        : [Bos, .. _app.Listele(a.Bag!).Select(k => new SecimOgesi(k.Id.ToString(CultureInfo.InvariantCulture), _app.GorunumAdi(a.Bag!, k)))];

    /// <summary>Bir kontrolden ya da ızgara hücresinden gelen metin, alanın değeri olarak: boşsa null, INTEGER/REAL için sayı.</summary>
    private static object? Donustur(SemaAlan a, object? x)
    {
        if (x is bool b) return b ? 1L : 0L;
        var m = Cevir.Metin(x).Trim();
        if (m.Length == 0) return null;
        return a.Tip switch { "INTEGER" => Cevir.Tam(m), "REAL" => Cevir.Ondalik(m), _ => m };
    }

    /// <summary>DataTable üzerinde düzenlenebilir bir ızgarada kalem satırları; gizli "id" sütunu var olan her satırın id'sini tutar.</summary>
    private (DataTable, DataGrid) KalemIzgarasi(SemaTablo kt, string anahtar, List<Kayit> satirlar)
    {
        var tablo = new DataTable();
        tablo.Columns.Add("id", typeof(object));
        var izgara = new DataGrid
        {
            AutoGenerateColumns = false, CanUserAddRows = true, CanUserDeleteRows = true, MinHeight = 120, MaxHeight = 340,
            HeadersVisibility = DataGridHeadersVisibility.Column, Background = Tema.KartZemin,
        };
        foreach (var a in kt.Alanlar.Where(a => a.Ad != anahtar))
        {
            _kalemAlanlari.Add(a);
            tablo.Columns.Add(a.Ad, a.Bicim == "evet" ? typeof(bool) : typeof(string));
            var baglama = new Binding(a.Ad);
            DataGridColumn sutun = a.Bicim == "evet" ? new DataGridCheckBoxColumn { Binding = baglama }
                : a.Secenekler is not null || a.Bag is not null
                    ? new DataGridComboBoxColumn { ItemsSource = Secenekler(a), SelectedValuePath = "Deger", DisplayMemberPath = "Etiket", SelectedValueBinding = baglama }
                    : new DataGridTextColumn { Binding = baglama };
            sutun.Header = a.Etiket;
            sutun.IsReadOnly = a.Turetilmis || a.OtomatikNo is not null;
            izgara.Columns.Add(sutun);
        }
        foreach (var k in satirlar)
        {
            var r = tablo.NewRow();
            r["id"] = k.Id;
            foreach (var a in _kalemAlanlari) r[a.Ad] = a.Bicim == "evet" ? Cevir.Tam(k[a.Ad]) != 0 : Cevir.Metin(k[a.Ad]);
            tablo.Rows.Add(r);
        }
        izgara.ItemsSource = tablo.DefaultView;
        return (tablo, izgara);
    }

    private List<Kayit>? KalemleriOku()
    {
        if (_kalemler is null) return null;
        _kalemIzgarasi!.CommitEdit(DataGridEditingUnit.Row, true);
        return _kalemler.Rows.Cast<DataRow>().Where(r => r.RowState != DataRowState.Deleted).Select(r =>
        {
            var k = new Kayit();
            if (r["id"] is long id) k["id"] = id;
            foreach (var a in _kalemAlanlari.Where(a => !a.Turetilmis)) k[a.Ad] = Donustur(a, r[a.Ad]);
            return k;
        }).ToList();
    }

    /// <summary>Sorup KayitIslemleri.Dene içinde siler (SilOnce reddederse form açık kalır); sonra değişikliği duyurup kapanır.</summary>
    private void Sil()
    {
        if (!Ileti.Sor($"{Title} silinsin mi?", "Kaydı sil", "Sil", "Vazgeç") || !KayitIslemleri.Dene(_app, () => _app.Sil(_t.Ad, _id!.Value))) return;
        KayitIslemleri.Duyur(_t.Ad, _id!.Value);
        Close();
    }

    /// <summary>KayitIslemleri.Dene içinde kaydeder (reddedilirse form açık kalır); sonra değişikliği duyurup kapanır.</summary>
    private void Kaydet()
    {
        var veri = new Kayit();
        foreach (var (ad, oku) in _alanlar) veri[ad] = oku();
        var kalemler = KalemleriOku();
        long yeni = 0;
        if (!KayitIslemleri.Dene(_app, () => yeni = _app.Kaydet(_t.Ad, veri, _id, kalemler))) return;
        KayitId = yeni;
        KayitIslemleri.Duyur(_t.Ad, yeni);
        DialogResult = true;
    }
}
