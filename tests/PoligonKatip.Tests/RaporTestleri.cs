/*
 * Checks report figures against sums computed directly with SQL over the demo data. The period
 * runs from Pk.GunOnce(60) to Tr.Bugun(), and cancelled sessions, memberships and courses are
 * excluded. No WPF objects are created; only the data-returning methods are called.
 */
using CY.Veri;
using Xunit;

namespace PoligonKatip.Tests;

/// <summary>Sayfaların gösterdiği rapor rakamları (yalnız veri: WPF nesnesi yapılmaz).</summary>
[Collection("demo")]
public sealed class RaporTestleri(DemoOrtami f)
{
    /// <summary>
    /// xUnit builds a new instance for each test, so the bounds are fixed per test run.
    /// </summary>
    private readonly string _bas = Pk.GunOnce(60), _bit = Tr.Bugun();

    [Fact]
    public void GelirKirilimi_DonemSatirlarininToplaminiVerir()
    {
        var app = f.App;
        // ToDictionary throws if the breakdown repeats a label.
        var kirilim = PkRaporlar.GelirKirilimi(app, _bas, _bit).ToDictionary(k => k.Ad, k => k.Tutar);
        var turToplamlari = app.Db.Satirlar(
            "SELECT k.`kalem_turu` AS `tur`, SUM(k.`tutar`) AS `t` FROM `atis_seans_kalem` k JOIN `atis_seans` s ON s.`id` = k.`seans_id` " +
            "WHERE s.`durum` != 'iptal' AND s.`tarih` BETWEEN ? AND ? GROUP BY k.`kalem_turu`", _bas, _bit)
            .ToDictionary(r => r.Metin("tur"), r => r.Ondalik("t"));
        // An item type with no rows in the period counts as 0.
        decimal T(string t) => turToplamlari.GetValueOrDefault(t);

        // This check makes sure the period has real line and cartridge sums, so the equalities
        // below cannot pass trivially at zero.
        Assert.True(T("hat_ucreti") > 0 && T("poligon_fisegi") > 0);
        Assert.Equal(T("hat_ucreti"), kirilim["Hat ücreti"]);
        Assert.Equal(T("poligon_fisegi"), kirilim["Fişek"]);
        Assert.Equal(T("silah_kirasi"), kirilim["Silah kirası"]);
        // Two item types, ekipman and urun, are added into one report line.
        Assert.Equal(T("ekipman") + T("urun"), kirilim["Ekipman ve ürün"]);
        Assert.Equal(T("hizmet"), kirilim["Hizmet"]);
        Assert.Equal(app.Db.DegerOndalik(
            "SELECT SUM(`tutar`) FROM `uyelik` WHERE `durum` != 'iptal' AND `baslangic_tarihi` BETWEEN ? AND ?", _bas, _bit), kirilim["Üyelik / paket"]);
        Assert.Equal(app.Db.DegerOndalik(
            "SELECT SUM(c.`ucret`) FROM `kurs_katilimci` c JOIN `kurs` k ON k.`id` = c.`kurs_id` " +
            "WHERE k.`durum` != 'iptal' AND k.`baslangic_tarihi` BETWEEN ? AND ?", _bas, _bit), kirilim["Kurs"]);
    }

    [Fact]
    public void PersonelDokumu_KurumunKapanmisSeanslariniListeler()
    {
        var app = f.App;
        // The test picks the kurum with the most closed sessions in the period.
        long kurum = app.Db.DegerTam("SELECT `kurum_id` FROM `atis_seans` WHERE `kurum_id` > 0 AND `durum` = 'kapali' AND `tarih` BETWEEN ? AND ? " +
            "GROUP BY `kurum_id` ORDER BY COUNT(*) DESC LIMIT 1", _bas, _bit);
        var seanslar = app.Db.Satirlar("SELECT `seans_no`, `atici_id`, `kullanilan_fisek` FROM `atis_seans` " +
            "WHERE `kurum_id` = ? AND `durum` = 'kapali' AND `tarih` BETWEEN ? AND ?", kurum, _bas, _bit);

        var dokum = KurumEkstreSayfasi.PersonelDokumu(app, kurum, _bas, _bit);

        Assert.NotEmpty(dokum);
        // Session numbers are compared as sorted sequences, so row order does not matter here.
        Assert.Equal(seanslar.Select(s => s.Metin("seans_no")).Order(), dokum.Select(d => d.SeansNo).Order());
        // Personnel are compared as sets of display names, which ignores repeats.
        Assert.Equal(seanslar.Select(s => app.GorunumAdi("atici", s.Tam("atici_id"))).ToHashSet(), dokum.Select(d => d.Personel).ToHashSet());
        Assert.Equal(seanslar.Sum(s => s.Tam("kullanilan_fisek")), dokum.Sum(d => d.Fisek));
        // The breakdown must already come back in ordinal date order.
        Assert.Equal(dokum.Select(d => d.Tarih).Order(StringComparer.Ordinal), dokum.Select(d => d.Tarih));
        Assert.Contains(dokum, d => d.Cap.Length > 0 && d.Silah.Length > 0);
    }
}
