// Eksik CY çatısının yerine geçen parça: CY.Belge belge içeriği çağrıları, PoligonKatip'in çağrılarından yazıldı.
using System.Text;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.MigraDoc.DocumentObjectModel.Shapes;
using MigraDocCore.DocumentObjectModel.Tables;
using QRCoder;

namespace CY.Belge;

/// <summary>Bir belgenin içerik çağrıları, sırasıyla tutulur; <see cref="BelgeYazici"/> onları sayfalarına yerleştirir.</summary>
public abstract class BelgeIcerigi
{
    private readonly List<Action<Section>> _parcalar = [];
    protected static readonly Color Gri = new(0x66, 0x66, 0x66), Cizgi = new(0xAA, 0xAA, 0xAA), Zemin = new(0xEE, 0xEE, 0xEE);

    /// <summary>Nokta cinsinden kullanılabilir sayfa genişliği; sayfalar yerleştirilirken belli olur.</summary>
    protected double Genislik { get; private set; }
    /// <summary>Fiş rulosu: daha küçük yazı, kutular alt alta.</summary>
    protected abstract bool Dar { get; }
    private double Kucuk => Dar ? 6.5 : 7.5;

    protected void Yerlestir(Section s, double genislik)
    {
        Genislik = genislik;
        foreach (var p in _parcalar) p(s);
    }

    public void Bolum(string baslik) => _parcalar.Add(s =>
    {
        var p = Paragraf(s, baslik, Dar ? 9 : 10.5);
        p.Format.Font.Bold = true;
        p.Format.SpaceBefore = 10;
        p.Format.KeepWithNext = true;
        p.Format.Borders.Bottom.Width = 0.5;
        p.Format.Borders.Bottom.Color = Cizgi;
    });

    public void Not(string metin) => _parcalar.Add(s =>
    {
        var p = Paragraf(s, metin, Kucuk);
        p.Format.Font.Italic = true;
        p.Format.Font.Color = Gri;
    });

    /// <summary>Bir paragraf; <paramref name="kucuk"/> = küçük yazı; <paramref name="boyut"/> = nokta cinsinden yazı boyutu (0: normal).</summary>
    public void Paragraf(string metin, Hiza hiza, bool kucuk, double boyut = 0) => _parcalar.Add(s =>
        Paragraf(s, metin, boyut > 0 ? boyut : kucuk ? Kucuk : 0).Format.Alignment = Yasla(hiza));

    public void Kutular(params KutuIcerigi[] kutular) => _parcalar.Add(s =>
    {
        const double ara = 8;
        int n = Dar ? 1 : kutular.Length;
        var t = YeniTablo(s);
        double w = (Genislik - ara * (n - 1)) / n;
        for (int i = 0; i < n; i++)
        {
            if (i > 0) t.AddColumn(ara);
            t.AddColumn(w);
        }
        Row? r = null;
        for (int i = 0; i < kutular.Length; i++)
        {
            if (i % n == 0) r = t.AddRow();
            var c = r!.Cells[i % n * 2];
            c.Borders.Width = 0.5;
            c.Borders.Color = Cizgi;
            var b = c.AddParagraph(kutular[i].Baslik);
            b.Format.Font.Size = Kucuk;
            b.Format.Font.Color = Gri;
            b.Format.Font.Bold = true;
            foreach (var satir in kutular[i].Satirlar.Where(x => x.Length > 0)) Yaz(c.AddParagraph(), satir);
        }
        Bosluk(s, 6);
    });

    public void Kutu(string baslik, params string[] satirlar) => Kutular(new KutuIcerigi(baslik, satirlar));

    /// <summary>Bir tablo; <paramref name="sayilar"/> = sağa yaslı sayı sütunları; <paramref name="toplam"/> = kalın bir toplam satırı.</summary>
    public void Tablo(IEnumerable<string> basliklar, IEnumerable<IReadOnlyList<string?>> satirlar, IEnumerable<int>? sayilar = null,
        IEnumerable<string?>? toplam = null) => TabloEkle(basliklar, satirlar, sayilar, toplam, Dar ? 7 : 8, 0);

    /// <summary>Sütunlar en uzun metinlerine göre boyutlanır (en az <paramref name="enDar"/> nokta), sayfa genişliğine ölçeklenir.</summary>
    internal void TabloEkle(IEnumerable<string> basliklar, IEnumerable<IReadOnlyList<string?>> satirlar, IEnumerable<int>? sayilar,
        IEnumerable<string?>? toplam, double boyut, double enDar)
    {
        var bas = basliklar.ToList();
        var govde = satirlar.ToList();
        var sag = sayilar?.ToHashSet() ?? [];
        var alt = toplam?.ToList();
        _parcalar.Add(s =>
        {
            var t = YeniTablo(s);
            t.Format.Font.Size = boyut;
            t.Borders.Width = 0.4;
            t.Borders.Color = Cizgi;
            // her sütun en az en uzun sözcüğü kadar (sayıysa bütün satırı kadar); kalan genişlik, sütunların satırları ne kadar
            // uzun sürüyorsa o oranda paylaşılır; bundan da artan en geniş sütuna gider
            var metinler = bas.Select((b, i) => govde.Append(alt ?? []).Select(x => i < x.Count ? x[i] : null).Append(b).ToList()).ToList();
            double En(int harf) => harf * boyut * 0.64 + 7;
            var enAz = metinler.Select((m, i) => Math.Max(enDar, En(m.Max(x => Uzunluk(x, sag.Contains(i) ? '\n' : ' '))))).ToList();
            var dogal = metinler.Select((m, i) => Math.Max(enAz[i], En(Math.Min(40, m.Max(x => Uzunluk(x, '\n')))))).ToList();
            double kalan = Genislik - enAz.Sum(), ek = dogal.Sum() - enAz.Sum();
            int genis = dogal.IndexOf(dogal.Max());
            for (int i = 0; i < enAz.Count; i++)
                t.AddColumn(kalan <= 0 ? enAz[i] * Genislik / enAz.Sum() : kalan < ek ? enAz[i] + (dogal[i] - enAz[i]) * kalan / ek
                    : dogal[i] + (i == genis ? kalan - ek : 0));
            var r = Satir(t, bas, sag);
            r.HeadingFormat = true;
            r.Shading.Color = Zemin;
            r.Format.Font.Bold = true;
            foreach (var x in govde) Satir(t, x, sag);
            if (alt != null) Satir(t, alt, sag).Format.Font.Bold = true;
            Bosluk(s, 6);
        });
    }

    public void TanimTablosu(params (string Etiket, string Deger)[] satirlar) => TanimTablosu(satirlar, Dar ? 1 : 2);

    /// <summary>Etiket/değer çiftleri, bir satırda <paramref name="sutun"/> çift.</summary>
    public void TanimTablosu((string Etiket, string Deger)[] satirlar, int sutun) => _parcalar.Add(s =>
    {
        int n = Dar ? 1 : sutun;
        var t = YeniTablo(s);
        for (int i = 0; i < n; i++)
        {
            t.AddColumn(Genislik / n * 0.38);
            t.AddColumn(Genislik / n * 0.62);
        }
        Row? r = null;
        for (int i = 0; i < satirlar.Length; i++)
        {
            if (i % n == 0)
            {
                r = t.AddRow();
                r.Borders.Bottom.Width = 0.3;
                r.Borders.Bottom.Color = Cizgi;
            }
            var e = r!.Cells[i % n * 2].AddParagraph(satirlar[i].Etiket);
            e.Format.Font.Color = Gri;
            Yaz(r.Cells[i % n * 2 + 1].AddParagraph(), satirlar[i].Deger);
        }
        Bosluk(s, 6);
    });

    public void Toplamlar(IEnumerable<(string Etiket, string Deger)> satirlar)
    {
        var liste = satirlar.ToList();
        _parcalar.Add(s =>
        {
            var t = YeniTablo(s);
            double w = Math.Min(Genislik, 240);
            t.Rows.LeftIndent = Genislik - w;
            t.AddColumn(w * 0.55);
            t.AddColumn(w * 0.45);
            t.Format.Alignment = ParagraphAlignment.Right;
            foreach (var (etiket, deger) in liste)
            {
                var r = t.AddRow();
                Yaz(r.Cells[0].AddParagraph(), etiket);
                Yaz(r.Cells[1].AddParagraph(), deger);
            }
            var son = t.Rows[t.Rows.Count - 1];
            son.Format.Font.Bold = true;
            son.Borders.Top.Width = 0.5;
            Bosluk(s, 6);
        });
    }

    public void Imzalar(params Imza[] imzalar) => _parcalar.Add(s =>
    {
        Bosluk(s, 12);
        int n = Dar ? 1 : imzalar.Length;
        var t = YeniTablo(s);
        t.KeepTogether = true;
        for (int i = 0; i < n; i++) t.AddColumn(Genislik / n);
        Row? r = null;
        for (int i = 0; i < imzalar.Length; i++)
        {
            if (i % n == 0) r = t.AddRow();
            var c = r!.Cells[i % n];
            c.Format.Alignment = ParagraphAlignment.Center;
            c.AddParagraph(imzalar[i].Unvan).Format.Font.Bold = true;
            var ad = c.AddParagraph(imzalar[i].Ad ?? "");
            ad.Format.SpaceBefore = 32;
            ad.Format.LeftIndent = ad.Format.RightIndent = 12;
            ad.Format.Borders.Top.Width = 0.5;
            if (imzalar[i].Aciklama is { Length: > 0 } a) c.AddParagraph(a).Format.Font.Size = Kucuk;
        }
    });

    public void Imzalar(params string[] unvanlar) => Imzalar(unvanlar.Select(u => new Imza(u)).ToArray());

    public void BilgiKutusu(string metin) => _parcalar.Add(s =>
    {
        var p = Paragraf(s, metin, 0);
        p.Format.Shading.Color = Zemin;
        p.Format.Borders.Width = 0.5;
        p.Format.Borders.Color = Cizgi;
        p.Format.Borders.Distance = 4;
        p.Format.SpaceBefore = 8;
        p.Format.SpaceAfter = 8;
    });

    /// <summary>Başlıklı bir düz (işaretlemesiz) metin bloğu.</summary>
    public void UzunMetin(string baslik, string metin) => _parcalar.Add(s =>
    {
        var b = Paragraf(s, baslik, 0);
        b.Format.Font.Bold = true;
        b.Format.KeepWithNext = true;
        b.Format.SpaceAfter = 2;
        Paragraf(s, BelgeBicim.Kacis(metin), 0);
    });

    /// <summary>Nokta cinsinden dikey boşluk.</summary>
    public void Bosluk(double yukseklik) => _parcalar.Add(s => Bosluk(s, yukseklik));

    /// <summary><paramref name="boyut"/> nokta genişliğinde bir karekod.</summary>
    public void Karekod(string veri, double boyut, Hiza hiza) => _parcalar.Add(s =>
    {
        using var uretec = new QRCodeGenerator();
        byte[] resim = new PngByteQRCode(uretec.CreateQrCode(veri, QRCodeGenerator.ECCLevel.M)).GetGraphic(8);
        var p = s.AddParagraph();
        p.Format.Alignment = Yasla(hiza);
        p.Format.SpaceAfter = 6;
        var r = p.AddImage(ImageSource.FromBinary("karekod-" + Guid.NewGuid(), () => resim, 100));
        r.Width = boyut;
        r.LockAspectRatio = true;
    });

    public void SayfaSonu() => _parcalar.Add(s => s.AddPageBreak());

    // ---- yerleşim yardımcıları

    private static ParagraphAlignment Yasla(Hiza h) =>
        h switch { Hiza.Ortala => ParagraphAlignment.Center, Hiza.IkiYana => ParagraphAlignment.Justify, _ => ParagraphAlignment.Left };

    private static Paragraph Paragraf(Section s, string metin, double boyut)
    {
        var p = s.AddParagraph();
        if (boyut > 0) p.Format.Font.Size = boyut;
        p.Format.SpaceAfter = 4;
        Yaz(p, metin);
        return p;
    }

    private static void Bosluk(Section s, double yukseklik)
    {
        var p = s.AddParagraph();
        p.Format.LineSpacingRule = LineSpacingRule.Exactly;
        p.Format.LineSpacing = yukseklik;
    }

    private static Table YeniTablo(Section s)
    {
        var t = s.AddTable();
        t.LeftPadding = t.RightPadding = 3;
        t.TopPadding = t.BottomPadding = 2;
        return t;
    }

    private static Row Satir(Table t, IReadOnlyList<string?> hucreler, HashSet<int> sag)
    {
        var r = t.AddRow();
        for (int i = 0; i < t.Columns.Count && i < hucreler.Count; i++)
        {
            var p = r.Cells[i].AddParagraph();
            if (sag.Contains(i)) p.Format.Alignment = ParagraphAlignment.Right;
            Yaz(p, hucreler[i] ?? "");
        }
        return r;
    }

    /// <summary>Hücrenin <paramref name="ayrac"/> (ve satır sonları) ile bölünmüş en uzun parçası, işaretleme sayılmaz.</summary>
    private static int Uzunluk(string? metin, char ayrac) =>
        (metin ?? "").Replace("**", "").Split([ayrac, '\n']).Max(x => x.Length);

    /// <summary>İşaretlemeyi yazar: <c>**kalın**</c>, <c>\n</c> satır sonu, <c>\</c> kaçış.</summary>
    private static void Yaz(Paragraph p, string metin)
    {
        bool kalin = false;
        var biriken = new StringBuilder();
        void Bosalt()
        {
            if (biriken.Length == 0) return;
            if (kalin) p.AddFormattedText(biriken.ToString(), TextFormat.Bold);
            else p.AddText(biriken.ToString());
            biriken.Clear();
        }
        for (int i = 0; i < metin.Length; i++)
        {
            char c = metin[i];
            if (c == '\\' && i + 1 < metin.Length) biriken.Append(metin[++i]);
            else if (c == '*' && i + 1 < metin.Length && metin[i + 1] == '*') { Bosalt(); kalin = !kalin; i++; }
            else if (c == '\n') { Bosalt(); p.AddLineBreak(); }
            else biriken.Append(c);
        }
        Bosalt();
    }
}
