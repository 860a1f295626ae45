/*
 * Checks decisions the main window reads from the data layer: row colours, action conditions,
 * offered documents, new-record defaults and screen scenario parameters. Each check uses the
 * lowest-id demo record that matches a condition.
 */
using CY.Arayuz;
using CY.Veri;
using Xunit;

namespace PoligonKatip.Tests;

/// <summary>Ana pencerenin gösterdiği, veri katmanında sektörün kayıtlarıyla demo kayıtlar üzerinde verilen kararlar.</summary>
[Collection("demo")]
public sealed class PencereTestleri(DemoOrtami f)
{
    /// <summary>
    /// Single throws when nothing matches, so every condition used here needs demo data.
    /// </summary>
    private Kayit Ilk(string tablo, Kosul kosul) => f.App.Listele(tablo, kosul, "id ASC", 1).Single();

    [Fact]
    public void SatirRengi_KaraListedekiAticiKirmizi()
    {
        var kara = Ilk("atici", new Kosul { ["kara_liste"] = 1 });
        Assert.Equal("kirmizi", f.App.SatirRengi("atici", kara));
        Assert.Equal("mavi", f.App.SatirRengi("atis_seans", Ilk("atis_seans", new Kosul { ["durum"] = "acik" })));
    }

    [Fact]
    public void IslemKosulu_SeansKapatYalnizAcikSeansta()
    {
        // Action index 0 is allowed for an open session but not for a closed one or a blacklisted
        // atici.
        Assert.True(f.App.IslemKosulu("atis_seans", 0, Ilk("atis_seans", new Kosul { ["durum"] = "acik" })));
        Assert.False(f.App.IslemKosulu("atis_seans", 0, Ilk("atis_seans", new Kosul { ["durum"] = "kapali" })));
        Assert.False(f.App.IslemKosulu("atici", 0, Ilk("atici", new Kosul { ["kara_liste"] = 1 })));
    }

    [Fact]
    public void Belgeler_CapDefteriYalnizFisekte()
    {
        // Sunulan keeps the urun table's documents whose condition holds for the record.
        string[] Sunulan(Kayit k) => f.App.Sema.Tablo("urun")!.Belgeler.Where(b => f.App.BelgeKosulu(b, k)).ToArray();
        Assert.Equal(["cap-defteri"], Sunulan(Ilk("urun", new Kosul { ["tur"] = "fisek" })));
        Assert.Empty(Sunulan(Ilk("urun", new Kosul { ["tur !="] = "fisek" })));
    }

    [Fact]
    public void YeniKayit_VarsayilanlarKayitliVeSemadan()
    {
        var seans = f.App.YeniKayitVarsayilanlari("atis_seans");
        Assert.Equal(Tr.Bugun(), seans.Metin("tarih"));
        // The entry time must be in the form of two digits, a colon and two digits.
        Assert.Matches(@"^\d\d:\d\d$", seans.Metin("giris_saati"));
        Assert.Equal(20m, f.App.YeniKayitVarsayilanlari("urun").Ondalik("kdv_orani"));
    }

    [Fact]
    public void EkranSenaryolari_SayfalarinOkuduguParametrelerle()
    {
        // Each scenario's parameters become a SayfaBaglami, and ToDictionary throws if two
        // scenarios share a name.
        var b = f.Sektor.EkranSenaryolari(f.App).ToDictionary(e => e.Ad, e => new SayfaBaglami(null, null, SayfaBaglami.Parametre(e.Parametreler)));
        Assert.NotNull(b["sayfa-karsilama-atici"].Al("atici"));
        Assert.Equal("10000000146", b["sayfa-karsilama-yeni-kayit"].Al("q"));
        Assert.Equal(Pk.GunOnce(1), b["sayfa-gun-sonu-dun"].Al("gun"));
        Assert.Equal("cap", b["sayfa-defterler-cap"].Al("tur"));
        Assert.NotNull(b["sayfa-kurum-ekstre"].Al("kurum"));
    }
}
