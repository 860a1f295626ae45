using System;
using System.Collections.Generic;
using System.Linq;
using CY.Veri;
using static CY.Veri.Cevir;

namespace PoligonKatip;

public static partial class Pk
{
    /// <summary>Gün kapanışını hesaplar: günün özetini, kasa ve silah sayım farklarını yazar. Onaylanan kapanışta yönetici yetkisini,
    /// açık seansları, gerekçeleri ve fişek sayımını denetler. Onaylanmış kapanış değiştirilemez.</summary>
    public static Kayit KapanisOnce(Kayit k, Kayit? eski, Uygulama app, List<Kayit>? kalemler)
    {
        // The closing date is read first because it drives the number, the summary and the
        // future-date check.
        var gun = k.Metin("tarih");
        // The approved check uses the stored record, so a client cannot send a different durum to
        // get past it.
        if (eski != null && eski.Metin("durum") == "onaylandi" && !Ic)
            throw new Hata("Onaylanmış kapanış değiştirilemez; yönetici gün sonu ekranından kilidi gerekçeyle açmalıdır.");
        // Dates are yyyy-MM-dd strings, so ordinal comparison follows calendar order.
        if (string.CompareOrdinal(gun, Tr.Bugun()) > 0)
            throw new DogrulamaHatasi("tarih", "İleri tarihli gün kapatılamaz.");
        // The number is built only from the date, so each day has one closing number.
        k["kapanis_no"] = "GKP-" + gun.Replace("-", "");

        // The summary is recomputed on every save, so these fields always overwrite whatever the
        // client sent.
        var o = GunOzetiHesapla(app, gun);
        k["seans_sayisi"] = o.Seans;
        k["atici_sayisi"] = o.Atici;
        k["acik_seans_sayisi"] = o.AcikSeans;
        k["merkezi_kayit_bekleyen"] = o.MerkeziBekleyen;
        k["nakit_tahsilat"] = o.Nakit;
        k["kart_toplam"] = o.Kart;
        k["havale_toplam"] = o.Havale;
        k["silah_beklenen"] = o.SilahBeklenen;
        // If left empty, the carry-over cash comes from the summary.
        if (NullVeyaBos(k["kasa_devir"])) k["kasa_devir"] = o.KasaDevir;
        // An empty weapon count defaults to the expected count, which makes silah_fark zero.
        if (NullVeyaBos(k["silah_sayilan"])) k["silah_sayilan"] = o.SilahBeklenen;
        k["silah_fark"] = k.Tam("silah_sayilan") - o.SilahBeklenen;
        // Example: a carry-over of 500, cash taken of 1200 and cash out of 200 give an expected
        // 1500; a counted 1480 then gives kasa_fark −20.
        k["kasa_beklenen_nakit"] = k.Ondalik("kasa_devir") + o.Nakit - k.Ondalik("kasa_cikis");
        // An empty counted-cash value defaults to the expected amount, so kasa_fark becomes 0.
        if (NullVeyaBos(k["kasa_sayilan_nakit"])) k["kasa_sayilan_nakit"] = k["kasa_beklenen_nakit"];
        k["kasa_fark"] = k.Ondalik("kasa_sayilan_nakit") - k.Ondalik("kasa_beklenen_nakit");

        // The approval checks run only on the move into the approved state; saving an already
        // approved closing skips them.
        if (k.Metin("durum") == "onaylandi" && (eski == null || eski.Metin("durum") != "onaylandi") && !Ic)
        {
            if (!Yetkili(app)) throw new Hata("Gün kapanışını yalnız yönetici onaylayabilir.");
            // Approval is blocked while any session is still open, whatever reason is given.
            if (o.AcikSeans > 0) throw new Hata($"Açık seans var ({o.AcikSeans}); önce hat panosundan seansları kapatın.");
            // Sessions waiting for the central register do not block approval, but then a
            // manager's reason is required.
            if (o.MerkeziBekleyen > 0 && Metin(k["merkezi_kayit_gerekce"]).Length == 0)
                throw new DogrulamaHatasi("merkezi_kayit_gerekce", $"Merkezi kayda girilmemiş {o.MerkeziBekleyen} seans var; kapanış için yönetici gerekçesi yazın.");
            if (k.Tam("silah_fark") != 0 && Metin(k["silah_sayim_notu"]).Length == 0)
                throw new DogrulamaHatasi("silah_sayim_notu", "Silah kasası sayımında fark var; eksik / fazla seri noları yazın.");
            // The 0.009 margin treats a difference smaller than one kuruş as no difference.
            if (Math.Abs(k.Ondalik("kasa_fark")) > 0.009m && Metin(k["aciklama"]).Length == 0)
                throw new DogrulamaHatasi("aciklama", $"Kasa farkı var ({Tr.ParaBicim(k["kasa_fark"])}); açıklama yazın.");

            // Fişek sayımı: sayılacak her fişekten bir kalem şart.
            var liste = kalemler ?? (eski == null ? new List<Kayit>() : app.Kalemler("gunluk_kapanis", eski.Id));
            var sayilan = liste.Select(s => s.Tam("urun_id")).ToHashSet();
            // Each countable ammunition product with no item for its urun_id is listed by name in
            // the error.
            var eksik = SayilacakFisekler(app, gun).Where(u => !sayilan.Contains(u.Id)).Select(u => u.Metin("ad")).ToList();
            if (eksik.Count > 0) throw new Hata($"Sayılmamış fişek var: {string.Join(", ", eksik)}.");
            // The approver and time are stamped only after every check has passed.
            k["onaylayan"] = Kullanici(app);
            k["onay_zamani"] = Tr.Simdi();
        }
        return k;
    }

    /// <summary>
    /// After the save, recomputes each ammunition count item against the day's ledger and stores
    /// the total. When a closing first becomes approved, it requires explanations for differences,
    /// opens events, locks the day and refreshes stock.
    /// </summary>
    public static void KapanisSonra(Kayit k, Kayit? eski, Uygulama app)
    {
        var gun = k.Metin("tarih");
        long farkToplam = 0;
        var farklar = new List<(Kayit Kalem, Kayit Urun, long Fark, long Beklenen, long Sayilan)>();
        // Items are read through the saved id, so this runs only after the closing row exists.
        foreach (var kalem in app.Kalemler("gunluk_kapanis", k.Id))
        {
            var urun = app.Bul("urun", kalem.Tam("urun_id"));
            // Items whose product no longer exists are skipped and add nothing to the total.
            if (urun == null) continue;
            var hesap = FisekGunHesabi(app, urun.Id, gun);
            // The box size is the item's own when positive, otherwise the product's, and never
            // less than 1.
            var kutuAdet = kalem.Tam("kutu_adet") > 0 ? kalem.Tam("kutu_adet") : Math.Max(1, urun.Tam("kutu_adet"));
            // Example: 3 boxes of 50 plus 12 loose rounds count as 162; with 170 expected, fark is
            // −8.
            var sayilan = kalem.Tam("sayilan_kutu") * kutuAdet + kalem.Tam("sayilan_acik");
            var fark = sayilan - hesap.Beklenen;
            app.Db.Guncelle("gunluk_kapanis_kalem", new Kayit
            {
                ["cap"] = urun["cap"], ["acilis"] = hesap.Acilis, ["giris"] = hesap.Giris, ["satis"] = hesap.Satis,
                ["diger_cikis"] = hesap.DigerCikis, ["beklenen"] = hesap.Beklenen, ["kutu_adet"] = kutuAdet,
                ["sayilan"] = sayilan, ["fark"] = fark,
            }, kalem.Id);
            // Differences are summed with their sign, so +5 on one product and −5 on another give
            // a total of 0.
            farkToplam += fark;
            if (fark != 0) farklar.Add((kalem, urun, fark, hesap.Beklenen, sayilan));
        }
        // The total is written on every save, drafts included.
        app.Db.Guncelle("gunluk_kapanis", new Kayit { ["fisek_fark_toplam"] = farkToplam }, k.Id);

        // The rest runs only on the move into the approved state.
        if (k.Metin("durum") != "onaylandi" || (eski != null && eski.Metin("durum") == "onaylandi")) return;

        if (!Ic)
        {
            // Every item with a non-zero difference needs its own fark_aciklama. Missing ones are
            // listed by product name and signed difference.
            var aciklamasiz = farklar.Where(f => Metin(f.Kalem["fark_aciklama"]).Length == 0).Select(f => $"{f.Urun.Metin("ad")} ({Tr.SayiBicim(f.Fark, 0)})").ToList();
            if (aciklamasiz.Count > 0) throw new Hata($"Sayım farkı açıklaması zorunlu: {string.Join(", ", aciklamasiz)}.");
        }
        // Example: with the default threshold of 10, a difference of −12 is marked kritik and one
        // of 4 is marked orta.
        var kritik = AyarTam(app, "kritik_fark_adedi", 10);
        foreach (var (kalem, urun, fark, beklenen, sayilan) in farklar)
            if (app.Db.DegerTam("SELECT COUNT(*) FROM `olay` WHERE `gunluk_kapanis_id` = ? AND `olay_turu` = 'fisek_sayim_farki' AND `urun_id` = ?", k.Id, urun.Id) <= 0)
                app.Kaydet("olay", new Kayit
                {
                    ["tarih_saat"] = gun + " " + Saat.Simdi.ToString("HH:mm:ss", Inv), ["olay_turu"] = "fisek_sayim_farki",
                    ["agirlik"] = Math.Abs(fark) >= kritik ? "kritik" : "orta", ["gunluk_kapanis_id"] = k.Id,
                    ["urun_id"] = urun.Id, ["durum"] = "acik",
                    ["aciklama"] = $"{urun.Metin("ad")}: beklenen {Tr.SayiBicim(beklenen, 0)}, sayılan {Tr.SayiBicim(sayilan, 0)}, fark {Tr.SayiBicim(fark, 0)}. {Metin(kalem["fark_aciklama"])}",
                }, null, null, KaydetSecenek.SessizSecenek);
        // At most one weapon count event is created per closing, and it is always kritik.
        if (k.Tam("silah_fark") != 0 && app.Db.DegerTam("SELECT COUNT(*) FROM `olay` WHERE `gunluk_kapanis_id` = ? AND `olay_turu` = 'silah_sayim_farki'", k.Id) == 0)
            app.Kaydet("olay", new Kayit
            {
                ["tarih_saat"] = gun + " " + Saat.Simdi.ToString("HH:mm:ss", Inv), ["olay_turu"] = "silah_sayim_farki",
                ["agirlik"] = "kritik", ["gunluk_kapanis_id"] = k.Id, ["durum"] = "acik",
                ["aciklama"] = $"Silah kasası sayımı: beklenen {k.Tam("silah_beklenen")}, sayılan {k.Tam("silah_sayilan")}. {Metin(k["silah_sayim_notu"])}",
            }, null, null, KaydetSecenek.SessizSecenek);

        // Locking comes before the stock refresh and the log entry, so both see the day in its
        // locked state.
        GunuKilitle(app, gun, true);
        StoklariYenile(app);
        app.KayitEkle("gun_kapandi", "gunluk_kapanis", k.Id, $"{k.Metin("kapanis_no")} · {k.Tam("seans_sayisi")} seans · fişek farkı {Tr.SayiBicim(farkToplam, 0)} · kasa farkı {Tr.ParaBicim(k["kasa_fark"])}");
    }

    /// <summary>Bir günün seans, tahsilat ve stok hareketlerini kilitler ya da kilidini açar.</summary>
    public static void GunuKilitle(Uygulama app, string gun, bool kilit)
    {
        // The same statements serve both locking (1) and unlocking (0).
        var b = kilit ? 1 : 0;
        app.Db.Sorgu("UPDATE `atis_seans` SET `kilitli` = ? WHERE `tarih` = ?", b, gun);
        // Payment dates are compared on their first 10 characters, so a value carrying a time
        // still matches the day.
        app.Db.Sorgu("UPDATE `tahsilat` SET `kilitli` = ? WHERE substr(`tarih`,1,10) = ?", b, gun);
        app.Db.Sorgu("UPDATE `stok_hareket` SET `kilitli` = ? WHERE `tarih` = ?", b, gun);
    }

    /// <summary>
    /// Reopens an approved closing. Only a manager may do it, and only with a reason of at least 5
    /// characters. Earlier reasons are kept in kilit_acma_gerekce.
    /// </summary>
    public static void KilitAc(Uygulama app, long kapanisId, string gerekce)
    {
        if (!Yetkili(app)) throw new Hata("Gün kilidini yalnız yönetici açabilir.");
        if (Metin(gerekce).Length < 5) throw new Hata("Kilit açma gerekçesini yazın.");
        var k = app.Bul("gunluk_kapanis", kapanisId) ?? throw new Hata("Kapanış bulunamadı.");
        if (k.Metin("durum") != "onaylandi") throw new Hata("Kapanış zaten taslak.");
        var onceki = Metin(k["kilit_acma_gerekce"]);
        // Each unlock appends a timestamped line with the user's name. Trim drops the leading
        // newline when there is no earlier note.
        var not = (onceki + "\n" + Tr.TarihSaatBicim(Tr.Simdi()) + " · " + Kullanici(app) + ": " + Metin(gerekce)).Trim();
        // The status change, unlock, stock refresh and log entry are grouped in one app.Db.Islem
        // call.
        app.Db.Islem(() =>
        {
            // The approver fields are cleared, so a later approval goes through the full checks in
            // KapanisOnce again.
            app.Db.Guncelle("gunluk_kapanis", new Kayit { ["durum"] = "taslak", ["kilit_acma_gerekce"] = not, ["onaylayan"] = null, ["onay_zamani"] = null }, kapanisId);
            GunuKilitle(app, k.Metin("tarih"), false);
            StoklariYenile(app);
            app.KayitEkle("gun_kilidi_acildi", "gunluk_kapanis", kapanisId, $"{k.Metin("kapanis_no")} kilidi açıldı: {Metin(gerekce)}");
        });
    }

    /// <summary>Silme: onaylanmış kapanış silinemez.</summary>
    public static void KapanisSilOnce(Kayit k, Uygulama app)
    {
        if (k.Metin("durum") == "onaylandi") throw new Hata("Onaylanmış kapanış silinemez; önce kilidi gerekçeyle açın.");
    }

    // ---- Atıcı defteri ---------------------------------------------------

    /// <summary>Atıcı kaydı: yabancı uyruklu atıcıda pasaport no zorunlu, T.C. kimlik no boşaltılır; T.C. vatandaşında
    /// geçerli T.C. kimlik no zorunlu, pasaport no boşaltılır. Kara liste değişikliği yalnız yöneticiye açıktır.</summary>
    public static Kayit AticiOnce(Kayit k, Kayit? eski, Uygulama app)
    {
        // Anonymised shooters cannot be edited unless Ic is set.
        if (eski != null && eski.Bool("anonim") && !Ic) throw new Hata("Anonimleştirilmiş atıcı kaydı değiştirilemez.");
        k["ad"] = Metin(k["ad"]);
        k["soyad"] = Metin(k["soyad"]);
        if (k.Metin("uyruk") == "yabanci")
        {
            if (Metin(k["pasaport_no"]).Length == 0) throw new DogrulamaHatasi("pasaport_no", "Yabancı uyruklu atıcıda pasaport no zorunludur.");
            // Passport numbers are stored in upper case, and the T.C. number is cleared for
            // foreign shooters.
            k["pasaport_no"] = Metin(k["pasaport_no"]).ToUpperInvariant();
            k["tckn"] = null;
        }
        else
        {
            var tckn = Metin(k["tckn"]);
            // An empty T.C. number is accepted only when Ic is set and the record is anonim.
            if (tckn.Length == 0 && !(Ic && k.Bool("anonim"))) throw new DogrulamaHatasi("tckn", "T.C. vatandaşında T.C. kimlik no zorunludur.");
            if (tckn.Length > 0 && !Tr.TcknGecerli(tckn))
                throw new DogrulamaHatasi("tckn", "Geçerli bir T.C. kimlik numarası girin.");
            k["pasaport_no"] = null;
        }
        // The age check runs only when Yas gives an int; a result below 5 or above 110 is
        // rejected.
        if (Yas(k["dogum_tarihi"]) is int yas && (yas < 5 || yas > 110)) throw new DogrulamaHatasi("dogum_tarihi", "Doğum tarihini kontrol edin.");
        // A new record counts as not blacklisted, so creating one already on the blacklist also
        // needs a manager.
        var kara = eski?.Bool("kara_liste") == true;
        var yeni = k.Bool("kara_liste");
        if (yeni != kara)
        {
            if (!Ic && !Yetkili(app)) throw new Hata("Kara liste durumunu yalnız yönetici değiştirebilir.");
            // A reason is required only when adding to the blacklist, not when removing.
            if (yeni && Metin(k["kara_liste_nedeni"]).Length == 0) throw new DogrulamaHatasi("kara_liste_nedeni", "Kara liste nedenini yazın.");
            k["kara_liste_tarihi"] = yeni ? Tr.Bugun() : null;
            // Blacklist changes are logged only for existing records, because a new one has no id
            // yet.
            if (eski != null) app.KayitEkle(yeni ? "kara_listeye_alindi" : "kara_listeden_cikarildi", "atici", eski.Id,
                AdSoyad(k) + (yeni ? " · " + Tr.Kisalt(Metin(k["kara_liste_nedeni"]), 200) : ""));
        }
        if (!Bos(k["feragat_imza_tarihi"]))
            k["feragat_bitis"] = Tr.TarihEkle(k["feragat_imza_tarihi"], AyarTam(app, "feragat_gecerlilik_gun", 365) - 1, "day");
        else k["feragat_bitis"] = null;
        foreach (var alan in new[] { "ziyaret_sayisi", "son_ziyaret", "gelmedi_sayisi", "anonim" })
            if (!Ic) k[alan] = eski?[alan] ?? (alan == "son_ziyaret" ? null : (object)0L);
        return k;
    }

    public static void AticiSilOnce(Kayit k, Uygulama app)
    {
        // Any session or payment linked to the shooter blocks deletion.
        if (app.Db.DegerTam("SELECT COUNT(*) FROM `atis_seans` WHERE `atici_id` = ?", k.Id) > 0)
            throw new Hata("Seans kaydı olan atıcı silinemez (yasal saklama süresi). Süre dolunca KVKK raporundan anonimleştirin.");
        if (app.Db.DegerTam("SELECT COUNT(*) FROM `tahsilat` WHERE `atici_id` = ?", k.Id) > 0)
            throw new Hata("Tahsilatı olan atıcı silinemez.");
    }

    /// <summary>Saklama süresi dolan, anonimleştirilmemiş atıcılar (KVKK raporu).</summary>
    public static List<Kayit> SaklamaSuresiDolanlar(Uygulama app)
    {
        var yil = AyarTam(app, "saklama_suresi_yil", 10);
        // The cutoff is today minus the retention years (10 by default).
        var sinir = Tr.TarihEkle(Tr.Bugun(), -yil, "year");
        // A shooter with no last visit is judged by the date part of its creation time.
        return app.Db.Satirlar("SELECT * FROM `atici` WHERE COALESCE(`anonim`,0) = 0 AND COALESCE(`son_ziyaret`, substr(`olusturma`,1,10)) < ? ORDER BY `son_ziyaret`", sinir);
    }

    /// <summary>Saklama süresi dolmuş atıcıyı anonimleştirir: kişisel alanlar silinir, geçmiş kayıtlar kalır. Yalnız yönetici yapabilir.</summary>
    public static void Anonimlestir(Uygulama app, long aticiId)
    {
        if (!Yetkili(app)) throw new Hata("Anonimleştirmeyi yalnız yönetici yapabilir.");
        var a = app.Bul("atici", aticiId) ?? throw new Hata("Atıcı bulunamadı.");
        var yil = AyarTam(app, "saklama_suresi_yil", 10);
        var son = Metin(a["son_ziyaret"]);
        // The retention clock starts at the last visit when that value has at least 10 characters,
        // otherwise at the creation day.
        var hedef = Tr.TarihEkle(son is { Length: >= 10 } ? son : Gun(a["olusturma"]), yil, "year");
        // The end of retention must be today or earlier.
        if (string.CompareOrdinal(hedef, Tr.Bugun()) > 0) throw new Hata("Yasal saklama süresi dolmadan atıcı verisi anonimleştirilemez.");
        IcIcinde(() =>
        {
            app.Db.Guncelle("atici", new Kayit
            {
                ["ad"] = "Anonim", ["soyad"] = "#" + aticiId, ["tckn"] = null, ["pasaport_no"] = null, ["telefon"] = null, ["eposta"] = null,
                ["adres"] = null, ["acil_kisi_adi"] = null, ["acil_kisi_telefon"] = null, ["veli_adi"] = null, ["veli_telefon"] = null,
                ["veli_izin_belgesi"] = null, ["kvkk_belgesi"] = null, ["feragat_belgesi"] = null, ["foto"] = null, ["lisans_no"] = null,
                ["ogg_kimlik_no"] = null, ["notlar"] = null, ["anonim"] = 1L, ["acik_riza_iletisim"] = 0L,
            }, aticiId);
        });
        // The log keeps atici_no, read before the update, while the personal data is removed.
        app.KayitEkle("anonimlestirildi", "atici", aticiId, "Saklama süresi dolan atıcı anonimleştirildi (" + a.Metin("atici_no") + ")");
    }

    public static Kayit AticiSilahOnce(Kayit k, Kayit? eski, Uygulama app)
    {
        // The serial is upper-cased before the duplicate check, so entries that differ only in
        // letter case count as the same serial.
        k["seri_no"] = Metin(k["seri_no"]).ToUpperInvariant();
        var eskiId = eski?.Id ?? 0L;
        // Active records with the same serial on the same shooter, or the record being edited, are
        // left out. A clash blocks the save only when this record is active.
        if (app.Db.DegerTam("SELECT COUNT(*) FROM `atici_silah` WHERE `seri_no` = ? AND `aktif` = 1 AND `atici_id` != ? AND `id` != ?", k.Metin("seri_no"), k.Tam("atici_id"), eskiId) > 0 && k.Bool("aktif"))
            throw new Hata("Bu seri no başka bir atıcının aktif silah kaydında var.");
        // The check runs only when both dates are present.
        if (!Bos(k["duzenleme_tarihi"]) && !Bos(k["ruhsat_bitis"]) && string.CompareOrdinal(k.Metin("ruhsat_bitis"), k.Metin("duzenleme_tarihi")) < 0)
            throw new DogrulamaHatasi("ruhsat_bitis", "Ruhsat bitişi düzenleme tarihinden önce olamaz.");
        // Choosing a verifier without a date stamps the verification as today.
        if (!Bos(k["dogrulayan_id"]) && Bos(k["dogrulama_tarihi"])) k["dogrulama_tarihi"] = Tr.Bugun();
        if (k.Metin("silah_tipi") == "havali" && !HavaliMi(k.Metin("cap")))
            throw new DogrulamaHatasi("cap", "Havalı silahta havalı çap seçin.");
        return k;
    }

    // ---- Cari defteri ------------------------------------------------------

    /// <summary>Bir kurumun cari hareketleri: kapalı cari seanslar, iptal edilmemiş kurslar ve cari / kurs tahsilatları, tarih sırasına göre.
    /// Her hareket kaynak tablo ve kayıt no'sunu taşır.</summary>
    public static List<CariHareket> CariHareketler(Uygulama app, long kurumId)
    {
        // When the institution has no odeme_vadesi_gun, 30 days is used.
        var vade = (int)app.Db.DegerTam("SELECT COALESCE(`odeme_vadesi_gun`, 30) FROM `kurum` WHERE `id` = ?", kurumId);
        var hareketler = new List<CariHareket>();
        // Each closed session billed to the account becomes a debt, due vade days after the
        // session date.
        foreach (var s in app.Db.Satirlar("SELECT `id`, `tarih`, `seans_no`, `atici_id`, `toplam` FROM `atis_seans` WHERE `kurum_id` = ? AND `odeme_durumu` = 'cari' AND `durum` = 'kapali' ORDER BY `tarih`, `id`", kurumId))
            hareketler.Add(new CariHareket(s.Metin("tarih"), "Seans", s.Metin("seans_no") + " · " + app.GorunumAdi("atici", s.Tam("atici_id")), s.Ondalik("toplam"), 0, Tr.TarihEkle(s.Metin("tarih"), vade, "day"), "atis_seans", s.Tam("id")));
        // Each participant with a positive fee in a course that is not cancelled becomes a debt
        // dated at the course start. The source id is the course id, not the participant id.
        foreach (var k in app.Db.Satirlar("SELECT k.`id` AS `kid`, kk.`id`, kk.`kurs_no`, kk.`ad`, kk.`baslangic_tarihi`, k.`atici_id`, k.`ucret` FROM `kurs_katilimci` k JOIN `kurs` kk ON kk.`id` = k.`kurs_id` WHERE kk.`kurum_id` = ? AND COALESCE(kk.`durum`,'') != 'iptal' AND COALESCE(k.`ucret`,0) > 0 ORDER BY kk.`baslangic_tarihi`", kurumId))
            hareketler.Add(new CariHareket(k.Metin("baslangic_tarihi"), "Kurs", k.Metin("kurs_no") + " " + k.Metin("ad") + " · " + app.GorunumAdi("atici", k.Tam("atici_id")), k.Ondalik("ucret"), 0, Tr.TarihEkle(k.Metin("baslangic_tarihi"), vade, "day"), "kurs", k.Tam("id")));
        // Payments are credits, dated by their day part, with no due date.
        foreach (var t in app.Db.Satirlar("SELECT `id`, `tarih`, `makbuz_no`, `odeme_yontemi`, `tutar` FROM `tahsilat` WHERE `kurum_id` = ? AND `kaynak` IN ('cari_tahsilat','kurs') ORDER BY `tarih`", kurumId))
            hareketler.Add(new CariHareket(Gun(t["tarih"]), "Tahsilat", t.Metin("makbuz_no") + " · " + app.Goster("tahsilat", "odeme_yontemi", t["odeme_yontemi"]), 0, t.Ondalik("tutar"), "", "tahsilat", t.Tam("id")));
        // Aynı gün: önce borçlar, sonra tahsilatlar.
        return hareketler.OrderBy(h => h.Tarih, StringComparer.Ordinal).ThenBy(h => h.Alacak > 0 ? 1 : 0).ToList();
    }

    /// <summary>Kurumun cari bakiyesi: kapalı cari seanslar + kurslar − cari ve kurs tahsilatları. Negatif = alacaklı (fazla tahsilat / peşin).</summary>
    public static decimal KurumBakiye(Uygulama app, long kurumId)
    {
        var seans = app.Db.DegerOndalik("SELECT COALESCE(SUM(`toplam`),0) FROM `atis_seans` WHERE `kurum_id` = ? AND `odeme_durumu` = 'cari' AND `durum` = 'kapali'", kurumId);
        var kurs = app.Db.DegerOndalik("SELECT COALESCE(SUM(k.`ucret`),0) FROM `kurs_katilimci` k JOIN `kurs` kk ON kk.`id` = k.`kurs_id` WHERE kk.`kurum_id` = ? AND COALESCE(kk.`durum`,'') != 'iptal'", kurumId);
        var tahsilat = app.Db.DegerOndalik("SELECT COALESCE(SUM(`tutar`),0) FROM `tahsilat` WHERE `kurum_id` = ? AND `kaynak` IN ('cari_tahsilat','kurs')", kurumId);
        // Example: sessions of 1000 plus courses of 500 minus payments of 1200 give 300 owed; −50
        // means the institution has paid ahead.
        return Yuvarla(seans + kurs - tahsilat, 2);
    }

    /// <summary>Vadesi geçmiş açık bakiye: tahsilatlar borçları tarih sırasıyla kapatır, kalan borçlardan vadesi geçenler toplanır.</summary>
    public static decimal VadesiGecen(Uygulama app, long kurumId)
    {
        var hareketler = CariHareketler(app, kurumId);
        // All payments form one pool that settles debts oldest first, whatever their own dates.
        var tahsilatToplam = hareketler.Sum(x => x.Alacak);
        decimal gecikenToplam = 0;
        foreach (var b in hareketler.Where(x => x.Borc > 0).OrderBy(x => x.Tarih, StringComparer.Ordinal))
        {
            // Example: debts of 300 and 200, both past due, against payments of 400. The first is
            // settled in full, 100 of the second remains, and the result is 100.
            var kapanan = Math.Min(tahsilatToplam, b.Borc);
            tahsilatToplam -= kapanan;
            var kalan = b.Borc - kapanan;
            // Only the unpaid part of a debt whose due date is before today is counted.
            if (kalan > 0 && string.CompareOrdinal(b.Vade, Tr.Bugun()) < 0) gecikenToplam += kalan;
        }
        return Yuvarla(gecikenToplam, 2);
    }

    // ---- Kurum -------------------------------------------------------------

    /// <summary>Kurum kartı: yıllık atış ayından sonraki atış dönemini hesaplar, anlaşmalı indirim oranını denetler.</summary>
    public static Kayit KurumOnce(Kayit k, Kayit? eski, Uygulama app)
    {
        k["unvan"] = Metin(k["unvan"]);
        // Values outside 1–12 clear the next shooting period.
        var ay = (int)Cevir.Tam(k["yillik_atis_ayi"]);
        if (ay is >= 1 and <= 12)
        {
            var bugun = Saat.Bugun;
            var aday = new DateTime(bugun.Year, ay, 1);
            // The current month still counts. Example: month 5 chosen during month 5 gives the
            // first of May this year, while month 3 chosen during month 5 gives the first of March
            // next year.
            if (aday < new DateTime(bugun.Year, bugun.Month, 1)) aday = aday.AddYears(1);
            k["sonraki_atis_donemi"] = aday.ToString("yyyy-MM-dd", Inv);
        }
        else k["sonraki_atis_donemi"] = null;
        var indirim = k.Ondalik("anlasmali_indirim_yuzde");
        // The discount must be between 0 and 100 inclusive; an empty value is checked as k.Ondalik
        // reads it.
        if (indirim < 0 || indirim > 100) throw new DogrulamaHatasi("anlasmali_indirim_yuzde", "İndirim %0–100 arasında olmalı.");
        return k;
    }
}
