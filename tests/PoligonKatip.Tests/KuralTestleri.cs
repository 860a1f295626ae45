/*
 * Rule checks run against the shared demo database, and several of them write into it. The FIFO
 * test puts its session's items back in a finally block. Records created by the other tests stay
 * in place for later classes in the same collection.
 */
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
        // Gecerli builds a record whose signing date comes from Pk.GunOnce(onceGun) and reads the
        // single check named "Feragatname". With gun = 365, 364 must pass and 365 must fail, which
        // pins the boundary exactly.
        bool Gecerli(int onceGun) => Pk.GuvenlikKontrol(f.App, new Kayit { ["feragat_imza_tarihi"] = Pk.GunOnce(onceGun) },
            new Kayit { ["tarih"] = Tr.Bugun() }, []).Single(m => m.Ad == "Feragatname").Tamam;
        Assert.True(Gecerli(gun - 1));
        Assert.False(Gecerli(gun));
    }

    [Fact]
    public void Kaydet_ZorunluAlanBosReddedilir()
    {
        // A value holding only a space counts as empty. The error names the field in Alan, and its
        // message carries the schema label.
        var h = Assert.Throws<DogrulamaHatasi>(() => f.App.Kaydet("kurum", new Kayit { ["unvan"] = " " }));
        Assert.Equal("unvan", h.Alan);
        Assert.Contains(f.App.Sema.Alan("kurum", "unvan")!.Etiket, h.Message);
    }

    [Fact]
    public void SilahBakimi_TarihsizKalemBugunSayilirSayaciSonrakiKayittaKorunur()
    {
        // The one maintenance item has no date. The test expects the date to become Tr.Bugun() and
        // the counter to take the starting counter 1520.
        long id = f.App.Kaydet("silah", new Kayit { ["seri_no"] = "tst-bkm-1", ["cap"] = "9x19", ["baslangic_sayaci"] = 1520, ["bakim_periyot_atis"] = 500 },
            [new Kayit { ["bakim_turu"] = "temizlik" }]);
        var s = f.App.Bul("silah", id)!;
        Assert.Equal(Tr.Bugun(), s.Metin("son_bakim_tarihi"));
        Assert.Equal(1520, s.Tam("son_bakim_sayaci"));

        // Passing id updates the record with no items. The maintenance counter stays 1520, so the
        // remaining shots are 500 - (1620 - 1520) = 400.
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
        // The product must have more than 100 in stock, so selling 5 stays within it.
        var urun = app.Listele("urun", new Kosul { ["tur"] = "fisek", ["mevcut_stok >"] = 100 }, "id ASC", 1).Single().Id;
        // The existing items are copied without seans_id so they can be sent back as a new item
        // list, both for the sale and for the restore.
        var kalemler = app.Kalemler("atis_seans", seans).Select(k => { var c = k.Kopya(); c.Remove("seans_id"); return c; }).ToList();
        // Remaining stock is the sum of lot remainders minus Eksik.
        long Kalan() { var fifo = Pk.Fifo(app, urun); return fifo.Lotlar.Sum(l => l.Kalan) - fifo.Eksik; }
        var once = Kalan();

        app.Kaydet("atis_seans", new Kayit(), seans, [.. kalemler, new Kayit { ["kalem_turu"] = "urun", ["urun_id"] = urun, ["miktar"] = 5, ["birim_fiyat"] = 20 }]);
        // The original items are saved back even when an assert fails, so other tests see the
        // session unchanged.
        try
        {
            Assert.Equal(once - 5, Kalan());
            Assert.Equal(Pk.StokHesapla(app, urun), Kalan());
        }
        finally { app.Kaydet("atis_seans", new Kayit(), seans, kalemler); }
    }

    [Fact]
    public void Kurs_UcretsizKaydedilenKatilimciSonradanGirilenKisiUcretiniAlir()
    {
        var app = f.App;
        // COALESCE treats a NULL anonim as 0, so such rows still qualify.
        long atici = app.Db.DegerTam("SELECT `id` FROM `atici` WHERE COALESCE(`anonim`,0) = 0 AND `kara_liste` = 0 ORDER BY `id` LIMIT 1");
        long egitmen = app.Db.DegerTam("SELECT `egitmen_id` FROM `kurs` WHERE `egitmen_id` > 0 LIMIT 1");
        // The course is saved without kisi_ucreti and with one participant.
        long id = app.Kaydet("kurs", new Kayit { ["ad"] = "Ücretsiz açılan kurs", ["kurs_turu"] = "temel_atis", ["egitmen_id"] = egitmen, ["baslangic_tarihi"] = Tr.Bugun(), ["oturum_sayisi"] = 4, ["kontenjan"] = 10, ["durum"] = "devam" },
            null, [new Kayit { ["atici_id"] = atici }]);
        // Setting the fee afterwards must carry 1500 onto the existing participant's ucret.
        app.Kaydet("kurs", new Kayit { ["kisi_ucreti"] = 1500 }, id);
        Assert.Equal(1500m, app.Kalemler("kurs", id).Single().Ondalik("ucret"));
    }

    [Fact]
    public void KurumBakiye_KurumKursununTahsilatiBorcuDusurur()
    {
        var app = f.App;
        // The participant chosen has at least 100 unpaid, with NULLs counted as 0, so a payment of
        // 100 does not overpay.
        var c = app.Db.Satir("SELECT c.`kurs_id`, c.`atici_id`, k.`kurum_id` FROM `kurs_katilimci` c JOIN `kurs` k ON k.`id` = c.`kurs_id` " +
            "WHERE k.`kurum_id` > 0 AND k.`durum` != 'iptal' AND COALESCE(c.`ucret`,0) - COALESCE(c.`odenen`,0) >= 100 ORDER BY c.`id` LIMIT 1")!;
        var once = Pk.KurumBakiye(app, c.Tam("kurum_id"));
        app.Kaydet("tahsilat", new Kayit { ["kaynak"] = "kurs", ["kurs_id"] = c["kurs_id"], ["atici_id"] = c["atici_id"], ["tutar"] = 100, ["odeme_yontemi"] = "havale_eft" });
        Assert.Equal(once - 100, Pk.KurumBakiye(app, c.Tam("kurum_id")));
        // The account movements must agree with the balance: the sum of Borc - Alacak equals once
        // - 100.
        Assert.Equal(once - 100, Pk.CariHareketler(app, c.Tam("kurum_id")).Sum(h => h.Borc - h.Alacak));
    }

    [Fact]
    public void Sil_TahsilatiOlanSeansReddedilirKayitKalir()
    {
        // Any session that already has a payment will do, and deleting it must throw while the row
        // stays.
        long seans = f.App.Db.DegerTam("SELECT `atis_seans_id` FROM `tahsilat` WHERE `atis_seans_id` > 0 ORDER BY `id` LIMIT 1");
        Assert.Throws<Hata>(() => f.App.Sil("atis_seans", seans));
        Assert.NotNull(f.App.Bul("atis_seans", seans));
    }
}
