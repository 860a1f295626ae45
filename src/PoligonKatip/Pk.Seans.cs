/*
 * Validates and fills in shooting-session records (`atis_seans`) around their save and delete, and
 * checks their line items. SeansOnce runs before a save: it checks the date, locks, numbering and
 * status changes, fills defaults, then calls KalemDenetle for weapon, calibre, lane and stock
 * rules on the rows. SeansSonra runs after the save: it recalculates the stored session, blocks
 * closing while money is owed, then refreshes stock, weapons, visits, reservations and memberships
 * and writes a log entry. SeansSilOnce and SeansSilSonra do the matching checks and refreshes for
 * deletion, and HatUcreti and SureDk turn times into minutes and fees.
 */
using CY.Veri;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PoligonKatip;

/// <summary>
/// Atış poligonu programının iş kuralları ve hesapları.
/// </summary>
public static partial class Pk
{
    /// <summary>
    /// Seans kalemlerini silah, fişek çapı, hat izinleri ve stok kurallarına göre denetler.
    /// </summary>
    public static void KalemDenetle(Uygulama app, Kayit k, Kayit hat, IReadOnlyList<Kayit> kalemler, long seansId)
    {
        // Calibres the lane permits; every ammunition row's resolved calibre must be in this set.
        var izinli = IzinliCaplar(hat);
        // The shooter's own weapon is looked up only when the weapon source is "kendi" or
        // "her_ikisi"; otherwise it stays null and drops out of the calibre fallback and the
        // target-weapon check.
        var aticiSilah = k.Metin("silah_kaynagi") is "kendi" or "her_ikisi" ? Bul(app, "atici_silah", k["atici_silah_id"]) : null;
        // Both settings default to true when not configured.
        var yasakKiraliktaKendi = AyarEvet(app, "kiralik_silahta_kendi_fisegi_yasak", true);
        var disariYasak = AyarEvet(app, "poligon_fisegi_disari_cikamaz", true);
        var tarih = k.Metin("tarih");
        // Net quantity requested per product id, summed over all rows and checked against stock
        // after the loop.
        var kalemUrun = new Dictionary<long, long>();
        // Weapons already stored on this session's saved rows. A new session (id 0) has none, so
        // every range weapon on its rows goes through the suitability check.
        var kayitliKalemSilahlar = seansId > 0
            ? app.Db.KolonTam("SELECT DISTINCT `silah_id` FROM `atis_seans_kalem` WHERE `seans_id` = ? AND `silah_id` IS NOT NULL", seansId).ToHashSet()
            : new HashSet<long>();   // YENİ kayıt: kalemler henüz yok
        int satir = 0;

        foreach (var kalem in kalemler)
        {
            satir++;
            var tur = kalem.Metin("kalem_turu");
            // Row numbers start at 1 and prefix every error so the user can find the failing row.
            var onek = satir + ". satır: ";
            var kalemSilah = Bul(app, "silah", kalem["silah_id"]);

            // Poligon silahı seçilmişse seansın silah kaynağı "kendi" olamaz.
            if (kalemSilah != null)
            {
                if (k.Metin("silah_kaynagi") == "kendi")
                {
                    throw new Hata(onek + "silah kaynağı 'kendi silahı' iken poligon silahı seçilemez.");
                }
                // Açık seansta kayıtlı kalemlerin mevcut silahı belge yaşadıkça geçerli
                // sayılır; yeni/düzenlenen satırlar atılabilirlikten geçer.
                if (!kayitliKalemSilahlar.Contains(kalemSilah.Id) && k.Metin("durum") == "acik")
                {
                    // Runs only while the session is open and only for weapons not already on
                    // saved rows, so a stored row keeps its weapon even if that weapon is no
                    // longer suitable.
                    var uygunsuz = SilahUygunsuz(app, kalemSilah, seansId, tarih);
                    if (uygunsuz != null) throw new Hata(onek + uygunsuz + ".");
                }
            }

            // Ammunition rows; all other kinds go to the product and rental branch below.
            if (FisekTurleri.Contains(tur))
            {
                // Fişek çapı: kalemde > ürün kartı > poligon silahı > atıcının silahı.
                var cap = kalem.Metin("cap");
                var urunKart = Bul(app, "urun", kalem["urun_id"]);
                // An empty row calibre is taken from the first available source in this order.
                // Example: the row is empty, the product has none and the range weapon is "9mm",
                // so cap becomes "9mm".
                if (cap.Length == 0) cap = urunKart?.Metin("cap") ?? kalemSilah?.Metin("cap") ?? aticiSilah?.Metin("cap") ?? "";
                if (cap.Length == 0) throw new Hata(onek + "fişek çapı seçilmeli.");
                if (tur == "poligon_fisegi")
                {
                    // Range ammunition must point at a product of type "fisek" whose calibre
                    // equals the resolved one.
                    if (urunKart == null || urunKart.Metin("tur") != "fisek") throw new Hata(onek + "poligon fişeğinde fişek ürünü seçilmeli.");
                    if (urunKart.Metin("cap") != cap) throw new Hata(onek + "fişek çapı (" + CapAdi(app, cap) + ") ürün kartındaki çapla (" + CapAdi(app, urunKart["cap"]) + ") uyuşmuyor.");
                }
                if (kalemSilah != null && kalemSilah.Metin("cap") != cap) throw new Hata(onek + CapAdi(app, cap) + " fişek " + kalemSilah.Metin("envanter_no") + " silahının çapına (" + CapAdi(app, kalemSilah["cap"]) + ") uymuyor.");
                // Poligon silahı yoksa fişek atıcının kendi silahına gider.
                if (kalemSilah == null)
                {
                    // Without a range weapon, the shooter's own weapon is the target and must
                    // exist and match the calibre.
                    if (aticiSilah == null) throw new Hata(onek + "fişeğin atılacağı silah belirtilmeli (poligon silahı ya da atıcının silahı).");
                    if (aticiSilah.Metin("cap") != cap) throw new Hata(onek + CapAdi(app, cap) + " fişek atıcının silahının çapına (" + CapAdi(app, aticiSilah["cap"]) + ") uymuyor.");
                }
                if (!izinli.Contains(cap)) throw new Hata(onek + CapAdi(app, cap) + " çapı " + hat.Metin("hat_no") + " hattında izinli değil.");

                long satin = kalem.Tam("satin_alinan_adet"), iade = kalem.Tam("iade_adet"), disari = kalem.Tam("disari_cikan_adet");
                // Own ammunition is not sold here, so it needs zero purchased count and zero
                // amount, a positive used count, and adds nothing to the stock check.
                if (tur == "kendi_fisegi")
                {
                    if (kalemSilah != null && yasakKiraliktaKendi) throw new Hata(onek + "kiralık poligon silahında yalnız poligon fişeği kullanılabilir.");
                    if (satin != 0 || kalem.Ondalik("tutar") != 0) throw new Hata(onek + "kendi fişeğinde satın alınan adet ve tutar sıfır olmalı.");
                    if (kalem.Tam("kullanilan_adet") <= 0) throw new Hata(onek + "kendi fişeğiyle atılan adedi girin.");
                }
                else
                {
                    // Sold ammunition must satisfy 0 ≤ iade ≤ satin and 0 ≤ disari ≤ satin − iade.
                    // Example: 50 bought and 10 returned allow up to 40 taken out, and none at all
                    // when disariYasak is set.
                    if (satin <= 0) throw new Hata(onek + "satın alınan fişek adedi sıfırdan büyük olmalı.");
                    if (iade < 0 || iade > satin) throw new Hata(onek + "iade adedi satın alınan adedi aşamaz.");
                    if (disari < 0 || disari > satin - iade) throw new Hata(onek + "dışarı çıkan adet satın alınan − iadeyi aşamaz.");
                    if (disariYasak && disari != 0) throw new Hata(onek + "poligonda satılan fişek dışarı çıkarılamaz: kullanılan + iade = satın alınan olmalı.");
                    // Only the net count (bought minus returned) is taken from stock.
                    kalemUrun[urunKart!.Id] = kalemUrun.GetValueOrDefault(urunKart.Id) + satin - iade;
                }
            }
            else
            {
                // Stok takipli ürün kalemleri stok denetimine eklenir.
                if (tur == "urun")
                {
                    var urun = Bul(app, "urun", kalem["urun_id"]);
                    if (urun is { } && urun.Bool("stok_takipli"))
                    {
                        // The quantity is rounded half away from zero (2.5 becomes 3). continue
                        // skips the rental check, which cannot apply to this row kind.
                        kalemUrun[urun.Id] = kalemUrun.GetValueOrDefault(urun.Id) + (long)Math.Round(kalem.Ondalik("miktar"), MidpointRounding.AwayFromZero);
                        continue;
                    }
                }
                // A rental row is the only non-ammunition kind that requires a range weapon.
                if (tur == "silah_kirasi" && kalemSilah == null) throw new Hata(onek + "silah kirası kaleminde poligon silahı seçilmeli.");
            }
        }

        foreach (var (urun, fark) in kalemUrun)
        {
            // Quantity this session's saved rows already hold for the product, using the same
            // rules as the loop: net for range ammunition and rounded quantity for product rows.
            // It is added to StokHesapla's figure before comparing.
            var secili = seansId > 0 ? app.Db.DegerTam("SELECT COALESCE(SUM(CASE WHEN `kalem_turu` = 'poligon_fisegi' THEN COALESCE(`satin_alinan_adet`,0) - COALESCE(`iade_adet`,0) WHEN `kalem_turu` = 'urun' THEN CAST(ROUND(COALESCE(`miktar`,0)) AS INTEGER) ELSE 0 END),0) FROM `atis_seans_kalem` WHERE `seans_id` = ? AND `urun_id` = ?", seansId, urun) : 0;
            // A cancelled session's saved rows add nothing back.
            if (seansId > 0 && app.Db.DegerMetin("SELECT `durum` FROM `atis_seans` WHERE `id` = ?", seansId) == "iptal") secili = 0;
            var mevcut = StokHesapla(app, urun, null) + secili;
            // Example: 12 requested against 5 in stock plus 4 held by the session (9) fails.
            if (fark > mevcut) throw new Hata(app.GorunumAdi("urun", urun) + ": stok yetersiz (istenen " + Tr.SayiBicim(fark, 0) + ", mevcut " + Tr.SayiBicim(mevcut, 0) + ").");
        }
    }

    /// <summary>Hat için seans süresini ücrete çevirir.</summary>
    public static HatUcretSonucu HatUcreti(Uygulama app, Kayit hat, int sureDk)
    {
        // Flat-fee lanes charge seans_ucreti and bill the real duration.
        if (hat.Metin("ucret_modeli") == "seans") return new HatUcretSonucu(sureDk, hat.Ondalik("seans_ucreti"));
        var asgari = AyarTam(app, "asgari_sure_dk", 30);
        // The slice is forced to at least 1 minute so the division below never divides by zero.
        var dilim = Math.Max(1, AyarTam(app, "ucret_dilim_dk", 15));
        // Time is rounded up to whole slices, then raised to the minimum. Example: 50 min with
        // 15-min slices gives 60; 10 min gives 15, which becomes 30.
        var ucretlenen = Math.Max(asgari, (int)Math.Ceiling(sureDk / (double)dilim) * dilim);
        // Fee equals billed minutes as a fraction of an hour times the hourly rate, rounded to 2
        // decimals; 60 min at 300 costs 300.00.
        return new HatUcretSonucu(ucretlenen, Yuvarla(ucretlenen / 60m * hat.Ondalik("saatlik_ucret"), 2));
    }

    /// <summary>Giriş–çıkış süreleri dakika olarak (gece yarısını geçen süre için).</summary>
    public static int SureDk(object? giris, object? cikis)
    {
        var gd = Dakika(giris);
        var cd = Dakika(cikis);
        // A missing or unreadable time gives 0 minutes rather than an error.
        if (gd == null || cd == null) return 0;
        var fark = cd.Value - gd.Value;
        // A negative difference means the session crossed midnight. Example: in at 23:30 (1410),
        // out at 00:45 (45) gives −1365 + 1440 = 75.
        if (fark < 0) fark += 1440;
        return fark;
    }

    // Kalemlere dokunmadan yalnız merkezi kayıt alanları değişmiş mi
    private static bool YalnizMerkeziKayit(Kayit k, Kayit eski, List<Kayit>? kalemler)
    {
        // Rows sent from the form may have changed, so the edit is never treated as central-record
        // only.
        if (kalemler != null) return false;
        foreach (var (anahtar, deger) in k)
        {
            // Any field outside the central-record set that also exists in the old record and
            // really changed ends the check. Null and empty count as equal, and fields missing
            // from the old record are ignored.
            if (!MerkeziKayitAlanlariKume.Contains(anahtar) && eski.ContainsKey(anahtar) && !Cevir.AyniMi(deger, eski[anahtar]) && !(Cevir.NullVeyaBos(deger) && Cevir.NullVeyaBos(eski[anahtar]))) return false;
        }
        return true;
    }

    /// <summary>
    /// Seans kaydedilmeden önceki denetimler ve türetilen alanlar. kalemler: formdaki
    /// güncel satırlar; null ise kayıtlı kalemler okunur.
    /// </summary>
    public static Kayit SeansOnce(Kayit k, Kayit? eski, Uygulama app, List<Kayit>? kalemler)
    {
        var tarih = k.Metin("tarih");
        // Anything shorter than 10 characters is rejected as a date.
        if (tarih.Length < 10) throw new DogrulamaHatasi("tarih", "Tarih girin.");

        // An edit that touches only central-record fields skips the lock checks and the row and
        // safety checks below.
        var yalnizMerkez = eski != null && YalnizMerkeziKayit(k, eski, kalemler);
        if (!yalnizMerkez)
        {
            KilitDenetle(app, tarih, eski);   // seans tarihi
            // When the date moves, the old date's lock is checked as well, so a session cannot
            // leave a locked day.
            if (eski != null && eski.Metin("tarih") != tarih) KilitDenetle(app, eski.Metin("tarih"), null);   // eski tarih de
        }

        // The number is assigned when empty and reassigned when the date changes, because GunlukNo
        // numbers sessions per date.
        if (Cevir.Bos(k["seans_no"]) || (eski != null && eski.Metin("tarih") != tarih))
            k["seans_no"] = GunlukNo(app, "atis_seans", "seans_no", "ATS", tarih);

        var durum = k.Metin("durum");
        var eskiDurum = eski?.Metin("durum");
        // Reopening a closed or cancelled session needs Yetkili unless Ic is set.
        if ((eskiDurum == "kapali" || eskiDurum == "iptal") && durum == "acik" && !Ic && !Yetkili(app)) throw new Hata("Kapanmış ya da iptal edilmiş seansı yalnız yönetici yeniden açabilir.");

        // Tahsilatı ya da merkezi kaydı olan seans iptal edilemez.
        if (eski != null && eskiDurum != "iptal" && durum == "iptal" && !Ic)
        {
            // Cancelling is blocked by any recorded payment or by a central record marked
            // "girildi", unless Ic is set.
            var odenen = app.Db.DegerOndalik("SELECT COALESCE(SUM(`tutar`),0) FROM `tahsilat` WHERE `atis_seans_id` = ?", eski.Id);
            if (odenen > 0) throw new Hata("Tahsilatı olan seans iptal edilemez; önce tahsilatı silin (" + Tr.ParaBicim(odenen, "₺") + ").");
            if (eski.Metin("merkezi_kayit_durumu") == "girildi") throw new Hata("Merkezi kayda girilmiş seans iptal edilemez; merkezi kayıtta düzeltme yapıp notunu yazın.");
        }

        var atici = app.Bul("atici", k.Tam("atici_id")) ?? throw new DogrulamaHatasi("atici_id", "Atıcı seçin.");
        var hat = app.Bul("hat", k.Tam("hat_id")) ?? throw new DogrulamaHatasi("hat_id", "Hat seçin.");
        if (atici.Bool("anonim")) throw new Hata("Anonimleştirilmiş atıcıya seans açılamaz.");
        // An empty organisation is taken from the shooter.
        if (Cevir.Bos(k["kurum_id"]) && !Cevir.Bos(atici["kurum_id"])) k["kurum_id"] = atici["kurum_id"];
        // Kiralık silah seçilirse atıcının kendi silahı (varsa) boşaltılır (iş kuralı).
        if (k.Metin("silah_kaynagi") == "kiralik") k["atici_silah_id"] = null;
        if (Cevir.Bos(k["giris_saati"])) k["giris_saati"] = SaatSimdi();

        // Rows come from the form when given, otherwise from the database, and an unsaved session
        // has none.
        var kalemlerListe = kalemler ?? (eski == null ? new List<Kayit>() : app.Kalemler("atis_seans", eski.Id));
        var seansId = eski?.Id ?? 0;
        if (durum != "iptal" && !yalnizMerkez)
        {
            // Full checks run for a new session, for one revived from cancellation, or when the
            // shooter, lane, weapon source, own weapon, membership or instructor changes.
            var denetle = eski == null || eskiDurum == "iptal"
                || eski.Tam("atici_id") != k.Tam("atici_id") || eski.Tam("hat_id") != k.Tam("hat_id")
                || eski.Metin("silah_kaynagi") != k.Metin("silah_kaynagi") || eski.Tam("atici_silah_id") != k.Tam("atici_silah_id")
                || eski.Tam("uyelik_id") != k.Tam("uyelik_id") || eski.Tam("egitmen_id") != k.Tam("egitmen_id");
            if (denetle && !Ic)
            {
                if (k.Bool("guvenlik_kontrol_onay") == false) throw new Hata("Güvenlik kontrol listesi onaylanmadan seans açılamaz ('Güvenlik kontrol listesi yapıldı' işaretlenmeli).");
                // Safety checks see the same rows that KalemDenetle then validates, and both are
                // skipped for cancelled sessions.
                KontrolDenetle(GuvenlikKontrol(app, atici, k, kalemlerListe, seansId));
            }
            // Formdan kalem geldiyse ya da seansın ana bilgileri değiştiyse kalemler denetlenir.
            if (kalemler != null || denetle) KalemDenetle(app, k, hat, kalemlerListe, seansId);
        }

        // Only Yetkili users (or Ic) may newly grant the unpaid-close approval; one already
        // granted may stay.
        if (k.Bool("acik_hesap_onayi") && !(eski?.Bool("acik_hesap_onayi") == true) && !Yetkili(app) && !Ic) throw new Hata("Ödenmeden kapatma onayını yalnız yönetici verebilir.");
        // Closing without an exit time uses the current time for today's sessions; older sessions
        // reuse the entry time, giving 0 minutes.
        if (durum == "kapali" && Cevir.Bos(k["cikis_saati"])) k["cikis_saati"] = tarih == Tr.Bugun() ? SaatSimdi() : k["giris_saati"];
        // Duration stays null until an exit time exists.
        k["sure_dk"] = Cevir.Bos(k["cikis_saati"]) ? null : (long)SureDk(k["giris_saati"], k["cikis_saati"]);
        // Azami çıkış: seans tarihi + giriş saati + azami seans süresi.
        if (Dakika(k["giris_saati"]) is { } gd) k["azami_cikis"] = Cevir.Tarih(tarih)!.Value.AddMinutes(gd).AddHours(AyarTam(app, "azami_seans_saat", 4)).ToString("yyyy-MM-dd HH:mm:ss", Inv);
        MerkeziKayitOnce(app, k, eski, kalemlerListe);
        // The lock flag always comes from the stored record, 0 for a new one, so form input cannot
        // change it.
        k["kilitli"] = eski?["kilitli"] ?? 0L;
        return k;
    }

    /// <summary>
    /// Seans kaydedildikten sonra: türetilen alanları yeniler, kapanan seansın ödemesini
    /// denetler, stok, silah, ziyaret, rezervasyon ve üyelik bilgilerini günceller,
    /// kayıt izi yazar.
    /// </summary>
    public static void SeansSonra(Kayit k, Kayit? eski, Uygulama app)
    {
        // Derived fields are recalculated inside IcIcinde, then the session is read again so the
        // checks below see the stored totals.
        IcIcinde(() => SeansYenile(app, k.Id));
        var s = app.Bul("atis_seans", k.Id)!;
        if (s.Metin("durum") == "kapali")
        {
            // Payment is checked only when the session has just closed or its total changed.
            // "cari" sessions and approved unpaid closes pass, and balances of 0.009 or less count
            // as paid.
            if (eski == null || eski.Metin("durum") != "kapali" || eski.Ondalik("toplam") != s.Ondalik("toplam"))
                if (s.Metin("odeme_durumu") != "cari" && s.Ondalik("kalan") > 0.009m && !s.Bool("acik_hesap_onayi") && !Ic)
                    throw new Hata("Ödemesi tamamlanmamış seans kapatılamaz: kalan " + Tr.ParaBicim(s["kalan"], "₺") + ". Tahsilatı alın ya da yönetici 'ödenmeden kapatma' onayı versin.");
        }
        StoklariYenile(app);
        // Weapon state is refreshed for this session; deletion passes 0 instead.
        SilahlariYenile(app, k.Id);
        AticiZiyaretYenile(app, s.Tam("atici_id"));
        // When the shooter changes, the previous shooter's visit data is also recalculated.
        if (eski != null && eski.Tam("atici_id") != s.Tam("atici_id")) AticiZiyaretYenile(app, eski.Tam("atici_id"));
        var rez = Bul(app, "rezervasyon", s["rezervasyon_id"]);
        // A linked reservation that is still "talep" or "onayli" becomes "geldi" unless the
        // session is cancelled.
        if (rez != null && s.Metin("durum") != "iptal" && rez.Metin("durum") is "talep" or "onayli")
            app.Db.Guncelle("rezervasyon", new Kayit { ["durum"] = "geldi" }, rez.Id);
        if (!Cevir.Bos(s["uyelik_id"])) UyelikYenile(app, s.Tam("uyelik_id"));
        // A replaced membership is refreshed too, so its counters drop this session.
        if (eski != null && !Cevir.Bos(eski["uyelik_id"]) && eski.Tam("uyelik_id") != s.Tam("uyelik_id")) UyelikYenile(app, eski.Tam("uyelik_id"));
        // A new session logs "seans_acildi"; an edit that closes it logs "seans_kapandi" with
        // rounds used and total.
        if (eski == null) app.KayitEkle("seans_acildi", "atis_seans", s.Id, s.Metin("seans_no") + " · " + app.GorunumAdi("atici", s.Tam("atici_id")) + " · " + app.GorunumAdi("hat", s.Tam("hat_id")));
        else if (eski.Metin("durum") != "kapali" && s.Metin("durum") == "kapali")
            app.KayitEkle("seans_kapandi", "atis_seans", s.Id, s.Metin("seans_no") + " · " + Tr.SayiBicim(s["kullanilan_fisek"], 0) + " fişek · " + Tr.ParaBicim(s["toplam"], "₺"));
    }

    /// <summary>
    /// Seans silme önce: kilit, tahsilat, merkezi kayıt ve durum denetimleri.
    /// </summary>
    public static void SeansSilOnce(Kayit k, Uygulama app)
    {
        // Lock, payment and central-record checks run before the status check, so they apply even
        // to Yetkili users.
        KilitDenetle(app, k.Metin("tarih"), k);
        if (app.Db.DegerTam("SELECT COUNT(*) FROM `tahsilat` WHERE `atis_seans_id` = ?", k.Id) > 0) throw new Hata("Tahsilatı olan seans silinemez; önce tahsilatı silin.");
        if (k.Metin("merkezi_kayit_durumu") == "girildi") throw new Hata("Merkezi kayda girilmiş seans silinemez.");
        // Only Yetkili users may delete a closed session.
        if (k.Metin("durum") == "kapali" && !Yetkili(app)) throw new Hata("Kapanmış seansı yalnız yönetici silebilir; gerekirse iptal edin.");
    }

    /// <summary>Seans silme sonra: stok ve silah yenileme, ziyaret/üyelik sayaçları.</summary>
    public static void SeansSilSonra(Kayit k, Uygulama app)
    {
        StoklariYenile(app);
        // 0 is passed because the deleted session no longer has its own weapon rows to refresh.
        SilahlariYenile(app, 0);
        AticiZiyaretYenile(app, k.Tam("atici_id"));
        if (!Cevir.Bos(k["uyelik_id"])) UyelikYenile(app, k.Tam("uyelik_id"));
    }
}
