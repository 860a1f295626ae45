/*
 * Runs against the shared demo fixture and checks that the written PDFs carry the record text they
 * should. For each document key the sector registers, the theory finds the one table that lists
 * the document and takes the first record that passes the document's condition. It writes the PDF
 * and looks in its extracted text for that record's value. Whitespace is stripped from both sides
 * first. A second test builds an audit package from the latest closed session's date and checks
 * its contents.
 */
using CY.Arayuz;
using CY.Veri;
using UglyToad.PdfPig;
using Xunit;

namespace PoligonKatip.Tests;

/// <summary>Kayıtlı her belge ve denetim paketi, kayıtlarının metnini taşıyan bir PDF'e yazılır.</summary>
[Collection("demo")]
public sealed class BelgeTestleri(DemoOrtami f)
{
    private readonly Uygulama app = f.App;

    /// <summary>
    /// A fresh Davranis is filled here only to read the document writer keys, and each key becomes
    /// one theory case. A newly registered document with no arm in KendiMetni fails through that
    /// method's exception.
    /// </summary>
    public static TheoryData<string> Belgeler()
    {
        var d = new Davranis();
        new PoligonKatipSektoru().Davranislar(d);
        return new TheoryData<string>(d.BelgeYazicilar.Keys);
    }

    /// <summary>Belgenin kendisinin yazdığı kayıt metni.</summary>
    private string KendiMetni(string belge, Kayit k) => belge switch
    {
        "atici-kayit-formu" or "feragatname" or "veli-izin" => Pk.AdSoyad(k),
        "seans-fisi" or "seans-fisi-80" or "silah-teslim" => k.Metin("seans_no"),
        "makbuz" => k.Metin("makbuz_no"),
        "merkezi-kayit-listesi" => Tr.TarihUzun(k["tarih"], true),
        "kapanis-tutanagi" => k.Metin("kapanis_no"),
        "silah-defteri" => k.Metin("seri_no"),
        "cap-defteri" => Pk.CapAdi(app, k["cap"]),
        "olay-tutanagi" => k.Metin("olay_no"),
        "kurs-devam" or "sertifika" => k.Metin("kurs_no"),
        "kurum-ekstre" => k.Metin("unvan"),
        "uyelik-sozlesmesi" => k.Metin("uyelik_no"),
        _ => throw new InvalidOperationException("Beklenen metni yazılmamış belge: " + belge)
    };

    /// <summary>
    /// Text from all pages is joined with no separator and every whitespace character is dropped.
    /// Expected values must be passed through Bosluksuz, and literal expectations are written
    /// without spaces, e.g. "2.Silahdefteri".
    /// </summary>
    private static string Metin(string yol)
    {
        using var pdf = PdfDocument.Open(yol);
        return Bosluksuz(string.Concat(pdf.GetPages().Select(p => p.Text)));
    }

    private static string Bosluksuz(string s) => string.Concat(s.Where(c => !char.IsWhiteSpace(c)));

    [Theory]
    [MemberData(nameof(Belgeler))]
    public void Belge_KaydininMetniyleYazilir(string belge)
    {
        // Single throws if no table, or more than one table, lists the document.
        string tablo = app.Sema.Tablolar.Values.Single(t => t.Belgeler.Contains(belge)).Ad;
        // First throws when no demo record meets the document's condition.
        var k = app.Listele(tablo).First(x => app.BelgeKosulu(belge, x));
        string beklenen = KendiMetni(belge, k);
        // This guard is needed because Contains with an empty expected string would always pass.
        Assert.False(string.IsNullOrWhiteSpace(beklenen), belge + ": kaydın metni boş");

        string yol = BelgeServisi.Yaz(app, tablo, k.Id, belge);

        // Both sides are compared without whitespace, so "A B" on the record matches "AB" in the
        // PDF.
        Assert.Contains(Bosluksuz(beklenen), Metin(yol));
    }

    [Fact]
    public void DenetimPaketi_DoneminSeanslariniVeDefterleriniTasir()
    {
        // Ordering by tarih DESC with a limit of 1 gives the latest closed session, and Single
        // fails if the demo has none.
        var seans = app.Listele("atis_seans", new Kosul { ["durum"] = "kapali" }, "tarih DESC", 1).Single();
        string bit = seans.Metin("tarih"), bas = Tr.TarihEkle(bit, -6);
        var y = BelgeServisi.Yazici(app, "Denetim rapor paketi", Tr.TarihBicim(bas) + " – " + Tr.TarihBicim(bit), "DNT-1", Saat.Bugun, true);

        PkBelgeler.DenetimPaketi(y, app, bas, bit);
        // Pdf returns a nullable path, and the test assumes it is set.
        string? yol = DisaAktar.Pdf(app, y, "denetim-paketi-" + bas + "-" + bit);

        string metin = Metin(yol!);
        Assert.Contains("İçindekiler", metin);
        Assert.Contains(Bosluksuz(seans.Metin("seans_no")), metin);
        Assert.Contains("2.Silahdefteri", metin);
        Assert.Contains("3.Çapdefteri", metin);
    }
}
