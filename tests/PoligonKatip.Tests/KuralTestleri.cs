using CY.Veri;
using Xunit;

namespace PoligonKatip.Tests;

/// <summary>İşlerin dayandığı, davranış testlerinin açık bıraktığı kurallar.</summary>
[Collection("demo")]
public sealed class KuralTestleri(DemoOrtami f)
{
    [Fact]
    public void Feragatname_BitisGunundenSonraGecersiz()
    {
        var gun = (int)f.App.SektorAyarTam("feragat_gecerlilik_gun", 365);
        bool Gecerli(int onceGun) => Pk.GuvenlikKontrol(f.App, new Kayit { ["feragat_imza_tarihi"] = Pk.GunOnce(onceGun) },
            new Kayit { ["tarih"] = Tr.Bugun() }, []).Single(m => m.Ad == "Feragatname").Tamam;
        Assert.True(Gecerli(gun - 1));
        Assert.False(Gecerli(gun));
    }

    [Fact]
    public void Kaydet_ZorunluAlanBosReddedilir()
    {
        var h = Assert.Throws<DogrulamaHatasi>(() => f.App.Kaydet("kurum", new Kayit { ["unvan"] = " " }));
        Assert.Equal("unvan", h.Alan);
        Assert.Contains(f.App.Sema.Alan("kurum", "unvan")!.Etiket, h.Message);
    }

    [Fact]
    public void SilahBakimi_TarihsizKalemBugunSayilirSayaciSonrakiKayittaKorunur()
    {
        long id = f.App.Kaydet("silah", new Kayit { ["seri_no"] = "tst-bkm-1", ["cap"] = "9x19", ["baslangic_sayaci"] = 1520, ["bakim_periyot_atis"] = 500 },
            [new Kayit { ["bakim_turu"] = "temizlik" }]);
        var s = f.App.Bul("silah", id)!;
        Assert.Equal(Tr.Bugun(), s.Metin("son_bakim_tarihi"));
        Assert.Equal(1520, s.Tam("son_bakim_sayaci"));

        f.App.Kaydet("silah", new Kayit { ["baslangic_sayaci"] = 1620, ["kiralama_ucreti"] = 300 }, id);
        s = f.App.Bul("silah", id)!;
        Assert.Equal(1520, s.Tam("son_bakim_sayaci"));
        Assert.Equal(400, s.Tam("bakima_kalan_atis"));
    }

    [Fact]
    public void Fifo_UrunKalemiOlarakSatilanFisekLottanDuser()
    {
        var app = f.App;
        var seans = app.Listele("atis_seans", new Kosul { ["durum"] = "acik" }, "id ASC", 1).Single().Id;
        var urun = app.Listele("urun", new Kosul { ["tur"] = "fisek", ["mevcut_stok >"] = 100 }, "id ASC", 1).Single().Id;
        var kalemler = app.Kalemler("atis_seans", seans).Select(k => { var c = k.Kopya(); c.Remove("seans_id"); return c; }).ToList();
        long Kalan() { var fifo = Pk.Fifo(app, urun); return fifo.Lotlar.Sum(l => l.Kalan) - fifo.Eksik; }
        var once = Kalan();

        app.Kaydet("atis_seans", new Kayit(), seans, [.. kalemler, new Kayit { ["kalem_turu"] = "urun", ["urun_id"] = urun, ["miktar"] = 5, ["birim_fiyat"] = 20 }]);
        try
        {
            Assert.Equal(once - 5, Kalan());
            Assert.Equal(Pk.StokHesapla(app, urun), Kalan());
        }
        finally { app.Kaydet("atis_seans", new Kayit(), seans, kalemler); }
    }

    [Fact]
    public void Sil_TahsilatiOlanSeansReddedilirKayitKalir()
    {
        long seans = f.App.Db.DegerTam("SELECT `atis_seans_id` FROM `tahsilat` WHERE `atis_seans_id` > 0 ORDER BY `id` LIMIT 1");
        Assert.Throws<Hata>(() => f.App.Sil("atis_seans", seans));
        Assert.NotNull(f.App.Bul("atis_seans", seans));
    }
}
