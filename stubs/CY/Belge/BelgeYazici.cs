// Eksik CY çatısının yerine geçen parça: CY.Belge belge yazıcısı (MigraDoc → PDF), PoligonKatip'in çağrılarından yazıldı.
using System.Globalization;
using System.IO;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.MigraDoc.DocumentObjectModel.Shapes;
using MigraDocCore.Rendering;
using PdfSharpCore.Utils;
using SixLabors.ImageSharp.PixelFormats;

namespace CY.Belge;

/// <summary>Üst bilgisiyle (firma, başlık, alt başlık, numara, tarih) bir belge; PDF olarak çizilir.</summary>
public sealed class BelgeYazici(string firma, string baslik, string? altBaslik, string? belgeNo, DateTime tarih) : BelgeIcerigi
{
    /// <summary>Kuruluysa DejaVu Sans (Linux), değilse Arial (Windows); ikisinde de Türkçe harfler var.</summary>
    private static readonly string YaziTipi = OperatingSystem.IsWindows() ? "Arial" : "DejaVu Sans";

    static BelgeYazici()
    {
        if (ImageSource.ImageSourceImpl == null) ImageSource.ImageSourceImpl = new ImageSharpImageSource<Rgba32>();
    }

    public string Firma { get; } = firma;
    public string Baslik { get; set; } = baslik;
    public string? AltBaslik { get; set; } = altBaslik;
    public string? BelgeNo { get; set; } = belgeNo;
    public DateTime Tarih { get; set; } = tarih;
    public SayfaBoyutu SayfaBoyutu { get; set; }
    public bool Yatay { get; set; }
    public bool Fis => SayfaBoyutu == SayfaBoyutu.Fis80;
    protected override bool Dar => Fis;

    public byte[] Pdf()
    {
        var belge = new Document();
        belge.Info.Title = Baslik;
        var duzStil = belge.Styles[StyleNames.Normal];
        duzStil.Font.Name = YaziTipi;
        duzStil.Font.Size = Fis ? 8 : 9;
        var s = belge.AddSection();
        var sayfaAyari = s.PageSetup;
        double kenar = Fis ? 4 : 15, en = Fis ? 80 : Yatay ? 297 : 210, boy = Fis ? 297 : Yatay ? 210 : 297;
        sayfaAyari.PageWidth = Unit.FromMillimeter(en);
        sayfaAyari.PageHeight = Unit.FromMillimeter(boy);
        sayfaAyari.LeftMargin = sayfaAyari.RightMargin = sayfaAyari.TopMargin = sayfaAyari.BottomMargin = Unit.FromMillimeter(kenar);
        Ust(s);
        Yerlestir(s, Unit.FromMillimeter(en - 2 * kenar).Point);

        var cizici = new PdfDocumentRenderer(true) { Document = belge };
        cizici.RenderDocument();
        using var akis = new MemoryStream();
        cizici.PdfDocument.Save(akis);
        return akis.ToArray();
    }

    /// <summary>İlk sayfada antet; A4 sayfalara ayrıca numaralı bir alt bilgi eklenir.</summary>
    private void Ust(Section s)
    {
        string tarih = Tarih.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);
        if (Fis)
        {
            foreach (var (metin, kalin) in new[] { (Firma, true), (Baslik, false), (AltBaslik, false),
                         ((BelgeNo is { Length: > 0 } n ? n + " · " : "") + tarih, false) })
            {
                if (string.IsNullOrEmpty(metin)) continue;
                var p = s.AddParagraph(metin);
                p.Format.Alignment = ParagraphAlignment.Center;
                p.Format.Font.Bold = kalin;
            }
            s.LastParagraph.Format.SpaceAfter = 6;
            return;
        }
        var t = s.AddTable();
        t.AddColumn(Unit.FromMillimeter(Yatay ? 207 : 120));
        t.AddColumn(Unit.FromMillimeter(60));
        var r = t.AddRow();
        r.Borders.Bottom.Width = 1;
        r.BottomPadding = 4;
        var f = r.Cells[0].AddParagraph(Firma);
        f.Format.Font.Color = Gri;
        f.Format.Font.Bold = true;
        var b = r.Cells[0].AddParagraph(Baslik);
        b.Format.Font.Size = 14;
        b.Format.Font.Bold = true;
        if (AltBaslik is { Length: > 0 }) r.Cells[0].AddParagraph(AltBaslik);
        r.Cells[1].Format.Alignment = ParagraphAlignment.Right;
        r.Cells[1].VerticalAlignment = MigraDocCore.DocumentObjectModel.Tables.VerticalAlignment.Bottom;
        if (BelgeNo is { Length: > 0 }) r.Cells[1].AddParagraph("No: " + BelgeNo);
        r.Cells[1].AddParagraph("Tarih: " + tarih);
        s.AddParagraph().Format.SpaceAfter = 6;

        var alt = s.Footers.Primary.AddParagraph(Firma + " · " + Baslik + "\t");
        alt.Format.Font.Size = 7;
        alt.Format.Font.Color = Gri;
        alt.Format.AddTabStop(Unit.FromMillimeter((Yatay ? 297 : 210) - 30), TabAlignment.Right);
        alt.AddText("Sayfa ");
        alt.AddPageField();
        alt.AddText(" / ");
        alt.AddNumPagesField();
    }

    /// <summary>PDF dosyasını yazar.</summary>
    public void Kaydet(string yol) => File.WriteAllBytes(yol, Pdf());
}
