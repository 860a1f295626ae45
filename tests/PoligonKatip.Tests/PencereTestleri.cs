using CY.Arayuz;
using CY.Veri;
using Xunit;

namespace PoligonKatip.Tests;

/// <summary>What the main window shows, decided in the data layer through the sector's registrations on demo records.</summary>
[Collection("demo")]
public sealed class PencereTestleri(DemoFixture f)
{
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
        var islem = f.App.Sema.Tablo("atis_seans")!.Islemler[0];
        Assert.Equal("hat-panosu", islem.Sayfa);
        Assert.True(f.App.IslemKosulu("atis_seans", 0, Ilk("atis_seans", new Kosul { ["durum"] = "acik" })));
        Assert.False(f.App.IslemKosulu("atis_seans", 0, Ilk("atis_seans", new Kosul { ["durum"] = "kapali" })));
        Assert.False(f.App.IslemKosulu("atici", 0, Ilk("atici", new Kosul { ["kara_liste"] = 1 })));
    }

    [Fact]
    public void Belgeler_CapDefteriYalnizFisekte()
    {
        string[] Sunulan(Kayit k) => f.App.Sema.Tablo("urun")!.Belgeler.Where(b => f.App.BelgeKosulu(b, k)).ToArray();
        Assert.Equal(["cap-defteri"], Sunulan(Ilk("urun", new Kosul { ["tur"] = "fisek" })));
        Assert.Empty(Sunulan(Ilk("urun", new Kosul { ["tur !="] = "fisek" })));
    }

    [Fact]
    public void YeniKayit_VarsayilanlarKayitliVeSemadan()
    {
        var seans = f.App.YeniKayitVarsayilanlari("atis_seans");
        Assert.Equal(Tr.Bugun(), seans.Metin("tarih"));
        Assert.Matches(@"^\d\d:\d\d$", seans.Metin("giris_saati"));
        Assert.Equal(20m, f.App.YeniKayitVarsayilanlari("urun").Ondalik("kdv_orani"));
    }

    [Fact]
    public void Listeler_RolunOkuyabildigiTablolar()
    {
        var once = f.App.Kimlik.Kullanici!;
        f.App.Kimlik.OturumAc(f.App.Db.Satir("SELECT * FROM sistem_kullanici WHERE rol = 'atis_sorumlusu' LIMIT 1")!);
        try
        {
            var tablolar = f.App.OkunabilirTablolar().ToList();
            Assert.Contains("atis_seans", tablolar);
            Assert.DoesNotContain("atici", tablolar);
            Assert.DoesNotContain("tahsilat", tablolar);
        }
        finally { f.App.Kimlik.OturumAc(once); }
    }

    [Fact]
    public void IlkCalistirma_FirmaVeYoneticiSonraGiris()
    {
        var dosya = Path.Combine(Path.GetTempPath(), $"poligonkatip-ilk-{Guid.NewGuid():N}.db");
        using (var app = Baslat.Ac(f.Sektor, dosya))
        {
            Assert.True(app.Bos);
            app.AyarYaz("firma_adi", "Deneme Poligonu");
            app.KullaniciOlustur("Ayşe Kara", "ayse@deneme.local", "Gizli123", "yonetici");
            Assert.Null(app.GirisYap("ayse@deneme.local", "yanlis"));
            Assert.Null(app.Kimlik.Kullanici);
            Assert.NotNull(app.GirisYap("AYSE@deneme.local", "Gizli123"));
            Assert.True(app.Kimlik.Yonetici);
            Assert.Equal("Ayşe Kara", app.Kimlik.KullaniciAdSoyad);
        }
        File.Delete(dosya);
    }

    [Fact]
    public void EkranSenaryolari_SayfalarinOkuduguParametrelerle()
    {
        var b = f.Sektor.EkranSenaryolari(f.App).ToDictionary(e => e.Ad, e => new SayfaBaglami(null, null, SayfaBaglami.Parametre(e.Parametreler)));
        Assert.NotNull(b["sayfa-karsilama-atici"].Al("atici"));
        Assert.Equal("10000000146", b["sayfa-karsilama-yeni-kayit"].Al("q"));
        Assert.Equal(Pk.GunOnce(1), b["sayfa-gun-sonu-dun"].Al("gun"));
        Assert.Equal("cap", b["sayfa-defterler-cap"].Al("tur"));
        Assert.NotNull(b["sayfa-kurum-ekstre"].Al("kurum"));
    }
}
