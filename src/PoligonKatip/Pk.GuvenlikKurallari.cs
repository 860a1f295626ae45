/*
 * Keeps the range's safety rules as static helpers on a shared partial class. The before-save
 * hooks for staff, tracked documents, weapons and lanes validate and adjust a Kayit and return it,
 * throwing DogrulamaHatasi for a field error or Hata for a rule violation. SilahOnce derives the
 * shot totals and maintenance fields that SilahSonra, BakimYakin, BakimGeldi and SilahUygunsuz
 * later read from the weapon record. GuvenlikKontrol builds the pre-session checklist from
 * shooter, session, item, lane, membership and institution data, using AtesliMi, RuhsatliMi,
 * EgitmenBelgeli and HattakiAcik, and KontrolDenetle then turns the unmet blocking items into one
 * exception. Data is read through the Uygulama database.
 */
namespace PoligonKatip;

using System;
using System.Collections.Generic;
using System.Linq;
using CY.Veri;

/// <summary>
/// Poligon güvenlik kuralları: atıcı hazırlık kapıları, silah kabul kuralı, hat ve seans
/// uygunluğu, kontrol dizgesi. Seans ekranı ve veri katmanı birlikte çağırır — kural bir tek
/// yerde yaşar.
/// </summary>
public static partial class Pk
{
    /// <summary>Personel kaydından önce: aynı program kullanıcısı başka bir personele bağlanamaz.</summary>
    public static Kayit PersonelOnce(Kayit k, Kayit? eski, Uygulama app)
    {
        k["ad_soyad"] = Metin(k["ad_soyad"]);
        // An empty user field skips the check, so any number of staff may have no program user.
        // When an existing record is edited, its own row is excluded, so saving it unchanged is
        // not a conflict; a new record excludes id 0 instead.
        if (!Cevir.Bos(k["kullanici_id"]) && app.Db.DegerTam(
            "SELECT COUNT(*) FROM `personel` WHERE `kullanici_id` = ? AND `id` != ?", k.Tam("kullanici_id"), eski?.Id ?? 0) > 0)
            throw new DogrulamaHatasi("kullanici_id", "Bu program kullanıcısı başka bir personele bağlı.");
        return k;
    }

    /// <summary>Personelin eğitmen / antrenör belgelerinin en geç bitiş tarihi; yoksa null.</summary>
    public static string? EgitmenBelgeBitis(Uygulama app, long personelId)
    {
        // Takes the latest end date across all of the person's trainer or coach documents, whether
        // or not they are still valid, so an expired latest certificate is still returned.
        var t = app.Db.DegerMetin(
            "SELECT MAX(`bitis_tarihi`) FROM `belge_takip` WHERE `sahip_turu` = 'personel' AND `personel_id` = ?" +
            " AND `belge_turu` = 'egitmen_antrenor_belgesi'", personelId);
        // Anything shorter than 10 characters becomes null, including null when no document
        // exists, so callers only receive full-length date text.
        return t is { Length: >= 10 } ? t : null;
    }

    /// <summary>Oturumdaki kullanıcıya bağlı personel kayıtları; oturum yoksa boş liste.</summary>
    public static List<long> OturumPersonelleri(Uygulama app)
        => app.Kimlik.Kullanici is null ? [] : app.Db.KolonTam(
            "SELECT `id` FROM `personel` WHERE `kullanici_id` = ?", app.Kimlik.KullaniciId);

    /// <summary>
    /// Before-save hook for tracked documents: keeps only the owner link that matches sahip_turu,
    /// checks the date order and defaults the reminder lead time.
    /// </summary>
    public static Kayit BelgeTakipOnce(Kayit k, Kayit? eski, Uygulama app)
    {
        // The owner type decides which link survives, and the other is cleared so a document never
        // points at both a staff member and a weapon; any other owner type, empty included, clears
        // both.
        switch (k.Metin("sahip_turu"))
        {
            case "personel":
                if (Cevir.Bos(k["personel_id"])) throw new DogrulamaHatasi("personel_id", "Personel belgesinde personel seçin.");
                k["silah_id"] = null;
                break;
            case "silah":
                if (Cevir.Bos(k["silah_id"])) throw new DogrulamaHatasi("silah_id", "Silah belgesinde silah seçin.");
                k["personel_id"] = null;
                break;
            default:
                k["personel_id"] = null;
                k["silah_id"] = null;
                break;
        }
        // Dates are compared as ordinal strings, which orders them correctly only for same-format,
        // year-first text. An empty end date sorts before any start date and is rejected when a
        // start is set; with no start date the order is not checked.
        if (!Cevir.Bos(k["baslangic_tarihi"]) && string.CompareOrdinal(k.Metin("bitis_tarihi"), k.Metin("baslangic_tarihi")) < 0)
            throw new DogrulamaHatasi("bitis_tarihi", "Bitiş başlangıçtan önce olamaz.");
        // An empty reminder lead time becomes 60 days.
        if (Cevir.Bos(k["hatirlatma_gun"])) k["hatirlatma_gun"] = 60L;
        return k;
    }

    /// <summary>Silah kartı kaydedilmeden önce: seri no büyük harf, toplam atışın hesabı (başlangıç
    /// sayacı + kapalı seansların fişek kalemleri) ve durum kuralları — <c>kullanimda</c> kartla elle
    /// verilemez, açık seansta olan silahın durumu seans bitmeden değişmez.</summary>
    /// <param name="kalemler">Silahın bakım kalemleri; verilmezse kayıtlı silahınkiler okunur.</param>
    public static Kayit SilahOnce(Kayit k, Kayit? eski, Uygulama app, List<Kayit>? kalemler)
    {
        k["seri_no"] = Metin(k["seri_no"]).ToUpperInvariant();
        // sid is 0 for a new weapon, which skips every database lookup below: its total is just
        // the starting counter and it cannot be on any session.
        var sid = eski?.Id ?? 0;
        // Only closed sessions count, and only cartridge lines (range ammunition or the shooter's
        // own). Example: starting counter 1200 plus closed-session lines of 50 and 30 gives a
        // total of 1280.
        var seansAtis = sid > 0 ? app.Db.DegerTam(
            "SELECT COALESCE(SUM(k.`kullanilan_adet`),0) FROM `atis_seans_kalem` k JOIN `atis_seans` x ON x.`id` = k.`seans_id`" +
            " WHERE k.`silah_id` = ? AND x.`durum` = 'kapali' AND k.`kalem_turu` IN ('poligon_fisegi','kendi_fisegi')", sid) : 0;
        var toplam = k.Tam("baslangic_sayaci") + seansAtis;
        k["toplam_atis"] = toplam;
        // True when the weapon appears on any line of a session that is still open.
        var acik = sid > 0 && app.Db.DegerTam(
            "SELECT COUNT(*) FROM `atis_seans_kalem` k JOIN `atis_seans` x ON x.`id` = k.`seans_id`" +
            " WHERE k.`silah_id` = ? AND x.`durum` = 'acik'", sid) > 0;
        var yeni = k.Metin("durum");
        var eskiDurum = eski?.Metin("durum");
        // Unless Ic is set, the in-use status can only be kept, not newly given; a weapon already
        // in use may be saved with that status unchanged.
        if (!Ic && yeni == "kullanimda" && eskiDurum != "kullanimda")
            throw new Hata("'Kullanımda' durumu seanslardan kendiliğinden verilir.");
        // While an open session holds the weapon, any status other than in-use is rejected, so
        // outside Ic such a card can only keep kullanimda.
        if (acik && yeni != "kullanimda" && !Ic)
            throw new Hata("Silah açık bir seansta kullanılıyor; seans kapanmadan durumu değiştirilemez.");
        // En son tarihli bakım kalemi son bakım tarihini ve sayacını günceller.
        var kl = kalemler ?? (sid > 0 ? app.Kalemler("silah", sid) : []);
        // Saved maintenance rows are counted so that a kl list longer than this count signals
        // newly added maintenance lines.
        var bakimSayisi = sid > 0 ? app.Db.DegerTam("SELECT COUNT(*) FROM `silah_bakim` WHERE `silah_id` = ?", sid) : 0;
        // Picks the dated line with the greatest date by ordinal order and ignores lines without a
        // date; among equal dates, the stable sort leaves the one listed last.
        var son = kl.Where(b => !Cevir.Bos(b["tarih"])).OrderBy(b => b.Metin("tarih"), StringComparer.Ordinal).LastOrDefault();
        // The latest line applies only when it is on or after the stored last-maintenance date, so
        // an older back-dated line never moves the date backwards; an empty stored date is lower
        // than any date.
        if (son is not null && string.CompareOrdinal(son.Metin("tarih"), Metin(k["son_bakim_tarihi"])) >= 0)
        {
            k["son_bakim_tarihi"] = son.Metin("tarih");
            // A line with no counter reading is stamped with the current total, changing that line
            // object in place for the caller too.
            if (Cevir.Bos(son["sayac_degeri"])) son["sayac_degeri"] = toplam;
            k["son_bakim_sayaci"] = son.Tam("sayac_degeri");
            // Yeni bakım kalemi eklendiyse bakım bekleyen silah depoya döner.
            if (kl.Count > bakimSayisi && yeni is "bakim_gerekli" or "bakimda" or "arizali") k["durum"] = yeni = "depoda";
        }
        // Caps the last-maintenance counter at the current total, so the shots remaining never
        // exceed the period. Example: a counter of 1500 against a total of 1280 becomes 1280.
        if (k.Tam("son_bakim_sayaci") > toplam) k["son_bakim_sayaci"] = toplam;
        // The next-maintenance date counts from the last maintenance date, else the acquisition
        // date, else today; only values of at least 10 characters qualify.
        var bakimKok = Metin(k["son_bakim_tarihi"]) is { Length: >= 10 } bt ? bt
                  : Metin(k["edinme_tarihi"]) is { Length: >= 10 } et ? et : Tr.Bugun();
        // A day period of 0 or less clears the next date instead of computing one.
        k["sonraki_bakim_tarihi"] = k.Tam("bakim_periyot_gun") > 0 ? Tr.TarihEkle(bakimKok, (int)k.Tam("bakim_periyot_gun"), "day") : null;
        // Bakım eşiği aşılmışsa yalnız depodaki silah "bakım gerekli" olur.
        var kalan = k.Tam("bakim_periyot_atis") - (toplam - k.Tam("son_bakim_sayaci"));
        // Example: a period of 500 shots, a total of 1280 and a last maintenance counter of 900
        // give 500 − 380 = 120 remaining. With no shot period the value is zero or negative, which
        // is why the due checks also require a positive period.
        k["bakima_kalan_atis"] = kalan;
        if (yeni == "depoda")
        {
            // && binds tighter than ||, so the weapon is due when a positive shot period is used
            // up, or when a full next date lies before today. Only a weapon ending in depot is
            // switched, including one just returned there by new maintenance.
            var bakimGerekli = k.Tam("bakim_periyot_atis") > 0 && kalan <= 0 || string.CompareOrdinal(Metin(k["sonraki_bakim_tarihi"]), Tr.Bugun()) < 0 && Metin(k["sonraki_bakim_tarihi"]).Length >= 10;
            if (bakimGerekli) k["durum"] = "bakim_gerekli";
        }
        return k;
    }

    /// <summary>Bakım ve durum değişiklikleri silahın kayıt geçmişine yazılır.</summary>
    public static void SilahSonra(Kayit k, Kayit? eski, Uygulama app)
    {
        // Logs only on edits, never on insert: a maintenance entry when the last-maintenance date
        // changed to a non-empty value, and a status entry whenever the status differs, so one
        // save can write both.
        if (eski is not null && !Cevir.Bos(k["son_bakim_tarihi"]) &&
            !Cevir.AyniMi(eski["son_bakim_tarihi"], k["son_bakim_tarihi"]))
            app.KayitEkle("silah_bakimi", "silah", k.Id,
                k.Metin("envanter_no") + " bakım: " + Tr.TarihBicim(k["son_bakim_tarihi"]) +
                " · sayaç " + Tr.SayiBicim(k["son_bakim_sayaci"], 0));
        if (eski is not null && eski.Metin("durum") != k.Metin("durum"))
            app.KayitEkle("silah_durumu", "silah", k.Id,
                k.Metin("envanter_no") + ": " + app.Goster("silah", "durum", eski["durum"]) + " → " + app.Goster("silah", "durum", k["durum"]));
    }

    /// <summary>Seanslarda kullanılmış silah silinemez; durumu hurdaya alınmalıdır.</summary>
    public static void SilahSilOnce(Kayit k, Uygulama app)
    {
        // Any session line that references the weapon, whether in an open or a closed session,
        // blocks deletion.
        if (app.Db.DegerTam("SELECT COUNT(*) FROM `atis_seans_kalem` WHERE `silah_id` = ?", k.Id) > 0)
            throw new Hata("Seanslarda kullanılmış silah silinemez (silah defteri); durumunu 'hurda / kayıttan düşüldü' yapın.");
    }

    /// <returns>Bakıma kalan atış ≤ eşik (varsayılan %10) ya da sonraki bakım tarihine en çok 7 gün kaldıysa.</returns>
    public static bool BakimYakin(Uygulama app, Kayit s)
    {
        // The warning percentage comes from a sector setting, default 10. Example: a period of 500
        // with 10 percent warns once 50 or fewer shots remain, and a weapon already past zero
        // qualifies as well.
        var esik = app.SektorAyarOndalik("bakim_uyari_yuzde", 10);
        if (s.Tam("bakim_periyot_atis") > 0 && s.Tam("bakima_kalan_atis") <= s.Tam("bakim_periyot_atis") * esik / 100) return true;
        var t = Metin(s["sonraki_bakim_tarihi"]);
        return t.Length >= 10 && Tr.GunFarki(Tr.Bugun(), t) <= 7;   // yaklaşan bakım uyarma eşiği
    }

    /// <summary>Hat kaydının ücret ve çap kuralları: ücret modeline göre ücret zorunlu, en az bir
    /// izinli çap, havalı hatta yalnız havalı çap; açık seansı olan hat aktif dışına alınamaz.</summary>
    public static Kayit HatOnce(Kayit k, Kayit? eski, Uygulama app)
    {
        // The fee model decides which fee must be positive; other models require neither fee.
        if (k.Metin("ucret_modeli") == "saatlik" && k.Ondalik("saatlik_ucret") <= 0)
            throw new DogrulamaHatasi("saatlik_ucret", "Saatlik ücreti girin.");
        if (k.Metin("ucret_modeli") == "seans" && k.Ondalik("seans_ucreti") <= 0)
            throw new DogrulamaHatasi("seans_ucreti", "Seans ücretini girin.");
        // Only checks that the caliber text is not empty; individual entries are checked only for
        // air lanes, further down.
        if (Metin(k["izinli_caplar"]).Length == 0)
            throw new DogrulamaHatasi("izinli_caplar", "Hatta izinli en az bir çap seçin.");
        // Blocks only an existing lane moving to a status other than active while it has open
        // sessions; new lanes and lanes staying active are not checked.
        if (eski is not null && k.Metin("durum") != "aktif" && HattakiAcik(app, eski.Id) > 0)
            throw new Hata("Hatta açık seans var; seanslar kapanmadan hat bakıma ya da kapalıya alınamaz.");
        // On an air lane every comma-separated caliber must pass HavaliMi.
        if (k.Metin("hat_tipi") == "havali" && IzinliCaplar(k).Any(c => !HavaliMi(c)))
            throw new DogrulamaHatasi("izinli_caplar", "Havalı silah hattında yalnız havalı çaplar seçilebilir.");
        return k;
    }

    /// <summary>Hattın anlık durumu — açık seans sayısı ve kapasite karşılaştırması üzerinden.</summary>
    public static string HatAnlik(Uygulama app, Kayit hat)
    {
        // Lanes that are not active show their status label, and active ones show occupancy.
        // Capacity is floored at 1, so a lane with capacity 0 and two open sessions shows "2 / 1
        // dolu".
        if (hat.Metin("durum") != "aktif") return app.Goster("hat", "durum", hat["durum"])!;
        var dolu = HattakiAcik(app, hat.Id);
        return dolu != 0 ? $"{dolu} / {Math.Max(1L, hat.Tam("kisi_kapasitesi"))} dolu" : "Boş";
    }

    /// <summary>Seans ateşli silahla mı yapılıyor: kalemdeki silah, fişek çapı ya da atıcının kendi
    /// silahı havalı değilse evet. Hiçbirinden bilgi yoksa hat tipine bakılır; hat da yoksa ateşli
    /// sayılır.</summary>
    public static bool AtesliMi(Uygulama app, Kayit seans, IEnumerable<Kayit> kalemler, Kayit? hat)
    {
        // bilinen records whether any weapon, caliber or shooter's weapon gave evidence; the first
        // piece of non-air evidence returns true at once.
        bool bilinen = false;
        foreach (var kl in kalemler)
        {
            // Each line is checked twice: for the range weapon it names and, when it is a
            // cartridge line with a caliber, for that caliber.
            var s = Bul(app, "silah", kl["silah_id"]);
            if (s is not null) { bilinen = true; if (s.Metin("silah_tipi") != "havali") return true; }
            if (FisekTurleri.Contains(kl.Metin("kalem_turu")) && !Cevir.Bos(kl["cap"])) { bilinen = true; if (!HavaliMi(kl.Metin("cap"))) return true; }
        }
        // The shooter's own weapon only counts when the session's weapon source uses it.
        if (seans.Metin("silah_kaynagi") is "kendi" or "her_ikisi")
        {
            var aticiSilah = Bul(app, "atici_silah", seans["atici_silah_id"]);
            if (aticiSilah is not null) { bilinen = true; if (aticiSilah.Metin("silah_tipi") != "havali") return true; }
        }
        // If every piece of evidence was air, the result is false. With no evidence, only an
        // air-type lane gives false, and a missing lane counts as a firearm.
        return bilinen ? false : hat is null || hat.Metin("hat_tipi") != "havali";
    }

    // --- Atıcı ve personel hazırlık kapıları ---------------------------------
    /// <summary>Ruhsatlı silahı bu gün itibarıyla geçerli olan atıcı mı? — eğitmen gözetimi kuralı için.</summary>
    public static bool RuhsatliMi(Uygulama app, long aticiId, string gun)
        => app.Db.DegerTam(
            "SELECT COUNT(*) FROM `atici_silah` WHERE `atici_id` = ? AND `aktif` = 1 AND `ruhsat_bitis` >= ?", aticiId, gun) > 0;

    /// <summary>Personelin bu gün itibarıyla geçerli eğitmen / antrenör belgesi var mı?</summary>
    public static bool EgitmenBelgeli(Uygulama app, long personelId, string gun)
        => app.Db.DegerTam(
            "SELECT COUNT(*) FROM `belge_takip` WHERE `sahip_turu` = 'personel' AND `personel_id` = ?" +
            " AND `belge_turu` = 'egitmen_antrenor_belgesi' AND `bitis_tarihi` >= ?", personelId, gun) > 0;

    /// <summary>Hattaki açık seans sayısı; <paramref name="haricSeans"/> sayılmaz.</summary>
    public static long HattakiAcik(Uygulama app, long hatId, long haricSeans = 0)
        => app.Db.DegerTam(
            "SELECT COUNT(*) FROM `atis_seans` WHERE `hat_id` = ? AND `durum` = 'acik' AND `id` != ?", hatId, haricSeans);

    /// <summary>Seans öncesi güvenlik kontrol listesi: her madde için sağlanıp sağlanmadığı ve açıklaması.</summary>
    public static List<KontrolMaddesi> GuvenlikKontrol(Uygulama app, Kayit atici, Kayit seans, IReadOnlyList<Kayit> kalemler, long seansId = 0)
    {
        var m = new List<KontrolMaddesi>();
        var sd = Metin(seans["tarih"]);
        // The check day is the first 10 characters of the session date, or today when the date is
        // shorter; every date rule below uses this day rather than the current date.
        var g = sd is { Length: >= 10 } ? sd[..10] : Tr.Bugun();
        // hat may be null; AtesliMi and the lane item both handle that.
        var hat = Bul(app, "hat", seans["hat_id"]);
        // Kara listedeki atıcıyla seans başlatılamaz.
        m.Add(new(
            "Kara liste",
            !atici.Bool("kara_liste"),
            atici.Bool("kara_liste")
                ? "Atıcı kara listede: " + Tr.Kisalt(Metin(atici["kara_liste_nedeni"]), 120)
                : "Kara listede değil"));
        // Only the presence of a disclosure date is checked, not its age.
        m.Add(new("KVKK aydınlatma",
            !Cevir.Bos(atici["kvkk_aydinlatma_tarihi"]),
            Cevir.Bos(atici["kvkk_aydinlatma_tarihi"]) ? "KVKK aydınlatma metni imzalatılmamış" : "Aydınlatma: " + Tr.TarihBicim(atici["kvkk_aydinlatma_tarihi"])));

        // Waiver validity defaults to 365 days. Example: a waiver signed 100 days before the check
        // day shows 265 days left.
        var gecerlilikGun = AyarTam(app, "feragat_gecerlilik_gun", 365);
        if (Cevir.Bos(atici["feragat_imza_tarihi"]))
            m.Add(new("Feragatname", false, "Risk kabul ve sorumluluk beyanı (feragatname) imzalatılmamış"));
        else
        {
            var gecen = Tr.GunFarki(atici["feragat_imza_tarihi"], g);
            // Valid only when 0 ≤ days since signing < validity, so the waiver has expired on
            // exactly day 365, and a negative gap fails.
            var gecerli = gecen < gecerlilikGun && gecen >= 0;
            m.Add(new("Feragatname", gecerli,
                gecerli ? "İmza: " + Tr.TarihBicim(atici["feragat_imza_tarihi"]) + " · " + (gecerlilikGun - gecen) + " gün geçerli"
                        : "Feragatnamenin süresi dolmuş (" + Tr.TarihBicim(atici["feragat_imza_tarihi"]) + "); yeniden imzalatın"));
        }

        // Age is taken on the check day; a null result means no birth date and produces a failing
        // item.
        var yas = Yas(atici["dogum_tarihi"], g);
        // Firearm versus air decides which minimum age applies; the defaults are 18 and 12.
        var atesli = AtesliMi(app, seans, kalemler, hat);
        var asgariAtesli = AyarTam(app, "asgari_yas_ates", 18);
        var asgariHavali = AyarTam(app, "asgari_yas_havali", 12);
        if (yas is null)
            m.Add(new("Yaş", false, "Doğum tarihi girilmemiş"));
        else if (atesli)
            m.Add(new("Yaş", yas >= asgariAtesli, yas + " yaş" + (yas >= asgariAtesli ? " (ateşli silah için en az " + asgariAtesli + ")" : ": ateşli silahla atış için en az " + asgariAtesli + " yaş gerekir")));
        else
        {
            m.Add(new("Yaş", yas >= asgariHavali, yas + " yaş" + (yas >= asgariHavali ? " (havalı silah için en az " + asgariHavali + ")" : ": havalı silah için en az " + asgariHavali + " yaş gerekir")));
            // Only the air-gun path adds a consent item, for shooters between the air minimum and
            // 18; either a consent date or a consent document satisfies it.
            if (yas >= asgariHavali && yas < 18)
            {
                var veliIzni = !Cevir.Bos(atici["veli_izin_tarihi"]) || !Cevir.Bos(atici["veli_izin_belgesi"]);
                m.Add(new("Veli izni", veliIzni,
                    veliIzni ? "Veli izni: " + Metin(atici["veli_adi"])
                           : "18 yaş altı atıcı için veli izin ve muvafakat formu gerekli"));
            }
        }

        // Sessions using the shooter's own weapon need a licensed weapon record; other sessions
        // fall to the supervision rule instead.
        var kaynak = Metin(seans["silah_kaynagi"]);
        if (kaynak is "kendi" or "her_ikisi")
        {
            var aticiSilah = Bul(app, "atici_silah", seans["atici_silah_id"]);
            if (aticiSilah is null) m.Add(new("Ruhsat", false, "Kendi silahıyla atışta atıcının ruhsatlı silahı seçilmeli"));
            else
            {
                // Accepted licence types come from a setting, with a built-in comma list as the
                // default.
                var kabul = AyarListe(app, "kabul_edilen_ruhsat_turleri", "tasima,bulundurma,spor_atici,av_tufegi,kamu_gorevlisi,ozel_guvenlik_zimmet");
                // The checks run in order and the first failure becomes the message: ownership,
                // active flag, expiry against the check day, then licence type.
                var bilgi = aticiSilah.Tam("atici_id") != atici.Id ? "Seçilen silah bu atıcıya ait değil"
                          : !aticiSilah.Bool("aktif") ? "Silah kaydı pasif"
                          : string.CompareOrdinal(Metin(aticiSilah["ruhsat_bitis"]), g) < 0 ? "Ruhsatın süresi dolmuş (" + Tr.TarihBicim(aticiSilah["ruhsat_bitis"]) + ")"
                          : !kabul.Contains(aticiSilah.Metin("ruhsat_turu")) ? "Ruhsat türü poligonda kabul edilmiyor: " + app.Goster("atici_silah", "ruhsat_turu", aticiSilah["ruhsat_turu"])
                          : null;
                if (bilgi is not null) m.Add(new("Ruhsat", false, bilgi));
                else
                {
                    // A licence ending within 30 days still passes but gets its remaining days
                    // shown and a flag set in the item's last argument.
                    var kalanGun = Tr.GunFarki(g, aticiSilah["ruhsat_bitis"]);
                    m.Add(new("Ruhsat", true,
                        app.Goster("atici_silah", "ruhsat_turu", aticiSilah["ruhsat_turu"]) + " · " + app.KvkkMetin("atici_silah", "ruhsat_no", Metin(aticiSilah["ruhsat_no"]))
                        + (kalanGun <= 30 ? " · " + kalanGun + " gün içinde bitiyor" : string.Empty), true, kalanGun <= 30));
                }
            }
        }
        else if (AyarEvet(app, "ruhsatsiz_egitmen_zorunlu", true) && !RuhsatliMi(app, atici.Id, g))
        {
            // Without their own weapon, shooters holding no currently valid licence need an
            // assigned trainer with a valid certificate on the check day; a setting can disable
            // this, default on.
            var e = Bul(app, "personel", seans["egitmen_id"]);
            var tamam = e is not null && EgitmenBelgeli(app, e.Id, g);
            m.Add(new("Eğitmen gözetimi", tamam,
                e is null ? "Ruhsatsız atıcı: geçerli belgeli eğitmen atanmalı"
                     : tamam ? "Eğitmen: " + e.Metin("ad_soyad")
                     : e.Metin("ad_soyad") + " için geçerli eğitmen / antrenör belgesi yok"));
        }

        if (hat is null) m.Add(new("Hat", false, "Hat seçilmedi"));
        else
        {
            // The session being checked is excluded, so re-checking a saved open session does not
            // count itself. Example: capacity 4 with 3 other open sessions passes, and with 4 it
            // fails.
            var dolu = HattakiAcik(app, hat.Id, seansId);
            var kapasite = Math.Max(1L, hat.Tam("kisi_kapasitesi"));
            var uygun = hat.Metin("durum") == "aktif" && dolu < kapasite;
            m.Add(new("Hat", uygun,
                hat.Metin("durum") != "aktif" ? hat.Metin("hat_no") + " " + app.Goster("hat", "durum", hat["durum"]).ToLowerInvariant()
                    : hat.Metin("hat_no") + ": " + dolu + " / " + kapasite + " dolu" + (uygun ? string.Empty : " (kapasite dolu)")));
        }

        // Üyelik: atıcıya ait, aktif, seans tarihinde geçerli ve seans hakkı kalmış olmalı.
        if (Bul(app, "uyelik", seans["uyelik_id"]) is { } uy)
        {
            // The first failing condition wins; a seans_hakki of 0 or less means unlimited
            // sessions and skips the usage count.
            var bilgi = uy.Tam("atici_id") != atici.Id ? "Üyelik bu atıcıya ait değil"
                      : uy.Metin("durum") != "aktif" ? "Üyelik " + app.Goster("uyelik", "durum", uy["durum"]).ToLowerInvariant()
                      : string.CompareOrdinal(g, Metin(uy["baslangic_tarihi"])) < 0 || string.CompareOrdinal(g, Metin(uy["bitis_tarihi"])) > 0 ? "Üyelik bu tarihte geçerli değil"
                      : uy.Tam("seans_hakki") > 0 && UyelikKullanilanSeans(app, uy.Id, seansId) >= uy.Tam("seans_hakki") ? "Üyeliğin seans hakkı bitmiş"
                      : null;
            // On success the remaining sessions are shown by querying the used count a second
            // time.
            m.Add(new("Üyelik", bilgi is null, bilgi ?? uy.Metin("uyelik_no") + " · " + (uy.Tam("seans_hakki") > 0 ? (uy.Tam("seans_hakki") - UyelikKullanilanSeans(app, uy.Id, seansId)) + " seans hakkı" : "sınırsız seans")));
        }

        // Kurum risk limiti — aşımda engel değil uyarı.
        var kurum = Bul(app, "kurum", atici["kurum_id"]);
        // Runs only for an institution with a positive risk limit and the warning setting on. The
        // item's satisfied flag is true, so KontrolDenetle never counts it; it only reports the
        // balance above the limit.
        if (kurum is not null && kurum.Ondalik("risk_limiti") > 0 && AyarEvet(app, "risk_uyari", true))
        {
            var bakiye = KurumBakiye(app, kurum.Id);
            if (bakiye > kurum.Ondalik("risk_limiti"))
                m.Add(new("Kurum riski", true,
                    kurum.Metin("unvan") + " bakiyesi " + Tr.ParaBicim(bakiye, "₺") + " risk limitini aşıyor", false, true));
        }

        return m;
    }

    /// <summary>
    /// Engel olan maddelerden sağlanmayan varsa hepsini sayan bir hata verir.
    /// </summary>
    public static void KontrolDenetle(IEnumerable<KontrolMaddesi> maddeler)
    {
        // Collects only items that are both blocking and unmet, each as "name: description", and
        // joins them into one message so every gap is reported at once.
        var eksik = maddeler.Where(m => m.Engel && !m.Tamam).Select(m => m.Ad + ": " + m.Aciklama).ToList();
        if (eksik.Count > 0) throw new Hata("Güvenlik kontrol listesi sağlanmıyor — " + string.Join("; ", eksik) + ".");
    }

    /// <summary><paramref name="hat"/> kaydındaki virgülle ayrılmış izinli çapları okur.</summary>
    public static HashSet<string> IzinliCaplar(Kayit? hat)
        => new(Metin(hat?["izinli_caplar"]).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries), StringComparer.Ordinal);

    /// <summary>
    /// Returns the number of another open session holding the weapon, or null; an empty session
    /// number also counts as none. Passing the current session id keeps a weapon already on that
    /// session from reporting itself.
    /// </summary>
    public static string? SilahBaskaSeansta(Uygulama app, long silahId, long seansId)
        => app.Db.DegerMetin(
            "SELECT s.`seans_no` FROM `atis_seans_kalem` k JOIN `atis_seans` s ON s.`id` = k.`seans_id`" +
            " WHERE k.`silah_id` = ? AND s.`durum` = 'acik' AND s.`id` != ? LIMIT 1", silahId, seansId) is var no && no?.Length > 0 ? no : null;

    /// <summary>Bakım sayacı bitmiş ya da sonraki bakım tarihi aşılmış silah.</summary>
    public static bool BakimGeldi(Kayit silah, string? gun = null)
    {
        // Due by shots only when a shot period is set; due by date only when the next date is
        // strictly before the given day (default today), so the due day itself is not yet overdue.
        if (silah.Tam("bakima_kalan_atis") <= 0 && silah.Tam("bakim_periyot_atis") > 0) return true;
        var t = Metin(silah["sonraki_bakim_tarihi"]);
        return t.Length >= 10 && string.CompareOrdinal(t, gun ?? Tr.Bugun()) < 0;
    }

    /// <summary>Kiraya verilemez olarak işaretli, bakım/arıza/hurda durumundaki, başka açık seansta
    /// kullanılan ya da bakımı gelmiş silah kiralanamaz. Uygunsa null; aksi hâlde nedeni.</summary>
    public static string? SilahUygunsuz(Uygulama app, Kayit silah, long seansId, string gun)
    {
        // The first reason found is returned, prefixed with the inventory number; the flag and
        // status checks come before the database lookup for other sessions.
        if (!silah.Bool("kiralanabilir")) return silah.Metin("envanter_no") + " kiraya verilemez olarak işaretli";
        if (silah.Metin("durum") is "bakim_gerekli" or "bakimda" or "arizali" or "hurda")
            return silah.Metin("envanter_no") + " " + app.Goster("silah", "durum", silah["durum"])!.ToLowerInvariant() + "; kiralanamaz";
        if (SilahBaskaSeansta(app, silah.Id, seansId) is { } baska)
            return silah.Metin("envanter_no") + " şu an " + baska + " seansında kullanımda";
        // Relies on the stored bakima_kalan_atis and sonraki_bakim_tarihi fields that SilahOnce
        // derives, checked against the given day.
        return BakimGeldi(silah, gun) ? silah.Metin("envanter_no") + " bakım eşiğini geçti; bakım yapılmadan kiralanamaz" : null;
    }
}
