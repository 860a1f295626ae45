/*
 * Builds running ledgers for the firing range and applies the save rules for reservations,
 * memberships and courses. Each ledger starts from an opening balance taken from rows dated before
 * the start date. It then walks the period's rows in date order, adding each row's effect to a
 * running balance. The pre-save hooks take the record being saved (k) and the stored version
 * (eski, null when new), validate them, fill derived fields and return k. RezervasyonSonra runs
 * after a save and recounts no-shows. UyelikYenile re-saves a membership so its pre-save hook
 * recomputes the derived fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CY.Veri;

namespace PoligonKatip;

/// <summary>Poligon Katip kuralları.</summary>
public static partial class Pk
{
    /// <summary>
    /// With ThreadStatic, each thread gets its own copy of this field, starting at zero, so
    /// concurrent saves on different threads never see each other's value.
    /// </summary>
    [ThreadStatic] private static int _ic;

    #region Silah defteri
    /// <summary>
    /// Builds the round-count ledger of one range-owned weapon for the inclusive date range
    /// bas–bit.
    /// </summary>
    public static SilahDefteri PoligonSilahDefteri(Uygulama app, long silahId, string bas, string bit)
    {
        // A missing weapon aborts with a user-facing error instead of returning an empty ledger.
        Kayit silah = app.Bul("silah", silahId) ?? throw new Hata("Silah bulunamadı.");
        // Opening balance is the weapon's starting counter plus rounds from closed sessions dated
        // strictly before bas. Sessions on bas itself fall into the period rows instead, so
        // nothing is counted twice.
        long acilis = silah.Tam("baslangic_sayaci") + app.Db.DegerTam(
            "SELECT COALESCE(SUM(k.`kullanilan_adet`),0) FROM `atis_seans_kalem` k "
            + "JOIN `atis_seans` x ON x.`id` = k.`seans_id` WHERE k.`silah_id` = ? "
            + "AND x.`durum` = 'kapali' AND x.`tarih` < ? AND k.`kalem_turu` IN ('poligon_fisegi','kendi_fisegi')",
            silahId, bas);
        long bakiye = acilis;
        var kayitlar = new List<SilahDefterSatiri>();
        // One row per session, grouped by session id. Open sessions are included so they appear in
        // the ledger, and only cancelled ones are dropped. Ordering by date, entry time and then
        // id keeps rows of the same day stable.
        foreach (Kayit s in app.Db.Satirlar(
            "SELECT x.`id`, x.`tarih`, x.`giris_saati`, x.`cikis_saati`, x.`seans_no`, x.`atici_id`, "
            + "x.`hat_id`, x.`durum`, "
            + "SUM(CASE WHEN k.`kalem_turu` IN ('poligon_fisegi','kendi_fisegi') THEN COALESCE(k.`kullanilan_adet`,0) ELSE 0 END) AS `atis` "
            + "FROM `atis_seans_kalem` k JOIN `atis_seans` x ON x.`id` = k.`seans_id` WHERE k.`silah_id` = ? "
            + "AND x.`durum` != 'iptal' AND x.`tarih` >= ? AND x.`tarih` <= ? GROUP BY x.`id` "
            + "ORDER BY x.`tarih`, x.`giris_saati`, x.`id`", silahId, bas, bit))
        {
            // Worked example: counter 1000 plus 200 earlier rounds gives an opening of 1200. A
            // closed session of 50 moves the balance to 1250, and an open session with 30 recorded
            // rounds adds 0, leaving 1250.
            long atis = s.Metin("durum") == "kapali" ? s.Tam("atis") : 0L;  // açık seans atışa sayılmaz
            bakiye += atis;
            // The time cell reads like "09:00 (açık)" while no exit time is stored, otherwise
            // "09:00–10:30".
            kayitlar.Add(new SilahDefterSatiri(s.Metin("tarih"),
                s.Metin("giris_saati") + (Cevir.Bos(s["cikis_saati"]) ? " (açık)" : "–" + s.Metin("cikis_saati")),
                s.Metin("seans_no"), s.Tam("id"), s.Tam("atici_id"), app.GorunumAdi("hat", s.Tam("hat_id")),
                atis, bakiye));
        }
        return new SilahDefteri(
            $"{silah.Metin("envanter_no")} · {silah.Metin("marka")} {silah.Metin("model")}",
            silah.Metin("seri_no"),
            CapAdi(app, silah["cap"]), acilis, kayitlar);
    }

    /// <summary>
    /// Same ledger for a shooter's own weapon, but it has no starting counter. Only session items
    /// with no range weapon (silah_id NULL) are counted, because those rounds went through the
    /// shooter's weapon.
    /// </summary>
    public static SilahDefteri AticiSilahDefteri(Uygulama app, long aticiSilahId, string bas, string bit)
    {
        Kayit silah = app.Bul("atici_silah", aticiSilahId) ?? throw new Hata("Atıcı silahı bulunamadı.");
        // The opening balance counts closed sessions before bas that used this shooter weapon,
        // restricted to items without a range weapon.
        long acilis = app.Db.DegerTam(
            "SELECT COALESCE(SUM(k.`kullanilan_adet`),0) FROM `atis_seans_kalem` k "
            + "JOIN `atis_seans` x ON x.`id` = k.`seans_id` WHERE x.`atici_silah_id` = ? "
            + "AND k.`silah_id` IS NULL AND x.`durum` = 'kapali' AND x.`tarih` < ? "
            + "AND k.`kalem_turu` IN ('poligon_fisegi','kendi_fisegi')", aticiSilahId, bas);
        long bakiye = acilis;
        var kayitlar = new List<SilahDefterSatiri>();
        // The LEFT JOIN keeps sessions that have no items. Their CASE falls to 0, so they still
        // show as rows with zero rounds. Only sessions whose weapon source is 'kendi' or
        // 'her_ikisi' are listed.
        foreach (Kayit s in app.Db.Satirlar(
            "SELECT x.`id`, x.`tarih`, x.`giris_saati`, x.`cikis_saati`, x.`seans_no`, x.`atici_id`, "
            + "x.`hat_id`, x.`durum`, "
            + "SUM(CASE WHEN k.`kalem_turu` IN ('poligon_fisegi','kendi_fisegi') AND k.`silah_id` IS NULL THEN COALESCE(k.`kullanilan_adet`,0) ELSE 0 END) AS `atis` "
            + "FROM `atis_seans` x LEFT JOIN `atis_seans_kalem` k ON k.`seans_id` = x.`id` "
            + "WHERE x.`atici_silah_id` = ? AND x.`silah_kaynagi` IN ('kendi','her_ikisi') "
            + "AND x.`durum` != 'iptal' AND x.`tarih` >= ? AND x.`tarih` <= ? GROUP BY x.`id` "
            + "ORDER BY x.`tarih`, x.`giris_saati`, x.`id`", aticiSilahId, bas, bit))
        {
            long atis = s.Metin("durum") == "kapali" ? s.Tam("atis") : 0L;  // açık seans atışa sayılmaz
            bakiye += atis;
            kayitlar.Add(new SilahDefterSatiri(s.Metin("tarih"),
                s.Metin("giris_saati") + (Cevir.Bos(s["cikis_saati"]) ? " (açık)" : "–" + s.Metin("cikis_saati")),
                s.Metin("seans_no"), s.Tam("id"), s.Tam("atici_id"), app.GorunumAdi("hat", s.Tam("hat_id")),
                atis, bakiye));
        }
        // The title names the owning shooter because this weapon has no inventory number.
        return new SilahDefteri(
            $"Atıcı silahı · {silah.Metin("marka")} {silah.Metin("model")} · {app.GorunumAdi("atici", silah.Tam("atici_id"))}",
            silah.Metin("seri_no"),
            CapAdi(app, silah["cap"]), acilis, kayitlar);
    }
    #endregion
    #region Çap defteri (fişek)
    /// <summary>
    /// Builds the cartridge ledger for one calibre by merging three sources: stock movements, range
    /// sessions and approved day-end count differences.
    /// </summary>
    public static CapDefteri CapDefteriHesapla(Uygulama app, string cap, string bas, string bit)
    {
        // These are the cartridge products of this calibre. Stock movements and count differences
        // are matched by these ids, while sessions are matched by the calibre text itself.
        List<long> urunler = app.Db.KolonTam(
            "SELECT `id` FROM `urun` WHERE `tur` = 'fisek' AND `cap` = ?", cap);
        // The opening stock is the sum of StokHesapla for each product at bas. An empty product
        // list gives 0.
        long acilis = urunler.Sum(u => StokHesapla(app, u, bas));
        // An empty list becomes "0" so the IN (...) clause stays valid SQL. The ids are longs, so
        // the joined text contains only digits and commas.
        string Liste(List<long> ids) => ids.Count == 0 ? "0" : string.Join(",", ids);
        // Each raw row carries its date and a priority, so rows from different sources on the same
        // date sort in a fixed order.
        var hamSatirlar = new List<(string Tarih, int Oncelik, CapDefterSatiri Satir)>();

        string urunListesi = Liste(urunler);
        foreach (Kayit r in app.Db.Satirlar(
            "SELECT h.`tarih`, h.`belge_no`, h.`hareket_turu`, h.`tedarikci`, h.`fatura_no`, "
            + "k.`lot_no`, k.`adet` FROM `stok_hareket_kalem` k JOIN `stok_hareket` h "
            + "ON h.`id` = k.`stok_hareket_id` WHERE k.`urun_id` IN (" + urunListesi + ") "
            + "AND h.`tarih` >= ? AND h.`tarih` <= ? ORDER BY h.`tarih`, h.`id`", bas, bit))
        {
            // GirisTuru decides the column: an inbound movement puts its quantity in the inbound
            // slot, anything else puts it in the outbound slot.
            bool giris = GirisTuru(r.Metin("hareket_turu"));
            // Only the non-empty parts are joined with " · ", so a row with just a lot gives "Lot
            // X" with no stray separators.
            string aciklama = string.Join(" · ", new[]
            {
                Metin(r["tedarikci"]),
                Metin(r["fatura_no"]) is { Length: > 0 } fatura ? "Fatura " + fatura : string.Empty,
                Metin(r["lot_no"]) is { Length: > 0 } lot ? "Lot " + lot : string.Empty,
            }.Where(x => x.Length > 0));
            // Priority 0 puts stock movements first on their date.
            hamSatirlar.Add((r.Metin("tarih"), 0, new CapDefterSatiri(r.Metin("tarih"),
                app.Goster("stok_hareket", "hareket_turu", r["hareket_turu"]), r.Metin("belge_no"),
                aciklama, giris ? r.Tam("adet") : 0L, 0L, 0L, 0L, 0L,
                giris ? 0L : r.Tam("adet"), 0L, 0L, 0L)));
        }

        // Per session, sums purchased, returned and used range cartridges, plus the shooter's own
        // cartridges, for this calibre. Cancelled sessions are excluded, but open ones are not.
        foreach (Kayit r in app.Db.Satirlar(
            "SELECT x.`tarih`, x.`seans_no`, x.`atici_id`, x.`giris_saati`, "
            + "SUM(CASE WHEN k.`kalem_turu` = 'poligon_fisegi' THEN COALESCE(k.`satin_alinan_adet`,0) ELSE 0 END) AS `satin`, "
            + "SUM(CASE WHEN k.`kalem_turu` = 'poligon_fisegi' THEN COALESCE(k.`iade_adet`,0) ELSE 0 END) AS `iade`, "
            + "SUM(CASE WHEN k.`kalem_turu` = 'poligon_fisegi' THEN COALESCE(k.`kullanilan_adet`,0) ELSE 0 END) AS `kul`, "
            + "SUM(CASE WHEN k.`kalem_turu` = 'kendi_fisegi' THEN COALESCE(k.`kullanilan_adet`,0) ELSE 0 END) AS `kendi` "
            + "FROM `atis_seans_kalem` k JOIN `atis_seans` x ON x.`id` = k.`seans_id` "
            + "WHERE k.`cap` = ? AND k.`kalem_turu` IN ('poligon_fisegi','kendi_fisegi') "
            + "AND x.`durum` != 'iptal' AND x.`tarih` >= ? AND x.`tarih` <= ? GROUP BY x.`id` "
            + "ORDER BY x.`tarih`, x.`giris_saati`, x.`id`", cap, bas, bit))
        {
            // Priority 1 places sessions after same-day stock movements. The balance formula reads
            // only Giris, Satis, Iade, Cikis and Fark.
            hamSatirlar.Add((r.Metin("tarih"), 1, new CapDefterSatiri(r.Metin("tarih"), "Seans",
                r.Metin("seans_no"), r.Metin("giris_saati"), 0L, r.Tam("satin"), r.Tam("iade"),
                r.Tam("kul"), r.Tam("kendi"), 0L, 0L, 0L, r.Tam("atici_id"))));
        }

        // One row per approved day-end closing, with the differences of this calibre's products
        // summed. HAVING drops closings whose total difference is zero.
        foreach (Kayit r in app.Db.Satirlar(
            "SELECT g.`tarih`, g.`kapanis_no`, SUM(k.`fark`) AS `fark` FROM `gunluk_kapanis_kalem` k "
            + "JOIN `gunluk_kapanis` g ON g.`id` = k.`kapanis_id` WHERE k.`urun_id` IN (" + urunListesi + ") "
            + "AND g.`durum` = 'onaylandi' AND g.`tarih` >= ? AND g.`tarih` <= ? GROUP BY g.`id` "
            + "HAVING SUM(k.`fark`) != 0", bas, bit))
        {
            // Priority 2 puts count differences last on their date, after that day's sales.
            hamSatirlar.Add((r.Metin("tarih"), 2, new CapDefterSatiri(r.Metin("tarih"), "Sayım farkı",
                r.Metin("kapanis_no"), "Gün sonu sayımı", 0L, 0L, 0L, 0L, 0L, 0L, r.Tam("fark"), 0L, 0L)));
        }

        long bakiye = acilis;
        var satirlar = new List<CapDefterSatiri>();
        // Dates are compared ordinally as text, so this works only for a format that sorts
        // lexicographically. OrderBy and ThenBy are stable, so rows with the same date and
        // priority keep their query order.
        foreach ((_, _, CapDefterSatiri r) in hamSatirlar.OrderBy(o => o.Tarih, StringComparer.Ordinal).ThenBy(o => o.Oncelik))
        {
            // Example: opening 500, a purchase of 1000 gives 1500. A session selling 120 with 20
            // returned takes off 100, giving 1400. A count difference of -3 leaves 1397.
            bakiye += r.Giris - (r.Satis - r.Iade) - r.Cikis + r.Fark;
            // The with expression produces a copy carrying the running balance. The raw row is
            // left unchanged.
            satirlar.Add(r with { Bakiye = bakiye });
        }
        return new CapDefteri(cap, CapAdi(app, cap), acilis, satirlar);
    }

    /// <summary>Defterde yer alan çaplar: fişek ürünleri ve atıcının kendi fişeği kalemleri.</summary>
    public static List<string> DefterCaplari(Uygulama app) =>
        app.Db.Satirlar(
            "SELECT DISTINCT `cap` FROM `urun` WHERE `tur` = 'fisek' AND `cap` IS NOT NULL "
            + "UNION SELECT DISTINCT `cap` FROM `atis_seans_kalem` WHERE `cap` IS NOT NULL AND `kalem_turu` = 'kendi_fisegi'")
            .Select(r => r.Metin("cap"))
            .Where(c => c.Length > 0)
            .Distinct()
            .OrderBy(c => c, StringComparer.Ordinal)
            .ToList();
    #endregion
    #region Rezervasyon
    /// <summary>
    /// Finds one active reservation on the same line and date whose interval overlaps [bas, bit).
    /// Touching ends, such as 10:00–11:00 against 11:00–12:00, do not conflict. haricId leaves the
    /// record being edited out of the search.
    /// </summary>
    public static Kayit? RezervasyonCakisma(Uygulama app, long hatId, string tarih, string bas,
        string bit, long haricId) =>
        app.Db.Satir("SELECT `id`, `rezervasyon_no`, `baslangic_saati`, `bitis_saati`, `iletisim_adi` "
            + "FROM `rezervasyon` WHERE `hat_id` = ? AND `tarih` = ? AND `id` != ? "
            + "AND `durum` IN ('talep','onayli','geldi') AND `baslangic_saati` < ? AND ? < `bitis_saati` LIMIT 1",
            hatId, tarih, haricId, bit, bas);

    /// <summary>Rezervasyon kaydedilmeden: süre, hat durumu/kapasite, çakışma, atıcı denormu, kapora zorunluluğu.</summary>
    public static Kayit RezervasyonOnce(Kayit k, Kayit? eski, Uygulama app)
    {
        // Both times must parse through Dakika, and the end must be strictly after the start. A
        // null from either, or equal times, is rejected on bitis_saati.
        string bas = Metin(k["baslangic_saati"]), bit = Metin(k["bitis_saati"]);
        if (Dakika(bit) is not { } b || Dakika(bas) is not { } a || b <= a)
        {
            throw new DogrulamaHatasi("bitis_saati", "Bitiş saati başlangıçtan sonra olmalı.");
        }
        // A line is required even when the reservation is being cancelled.
        Kayit hat = app.Bul("hat", k.Tam("hat_id")) ?? throw new DogrulamaHatasi("hat_id", "Hat seçin.");
        // When a registered shooter is linked, a blank contact name or phone is filled from that
        // shooter. Values typed by the user are kept.
        Kayit? atici = Bul(app, "atici", k["atici_id"]);
        if (atici != null)
        {
            if (Metin(k["iletisim_adi"]).Length == 0)
            {
                k["iletisim_adi"] = AdSoyad(atici);
            }
            if (Metin(k["telefon"]).Length == 0)
            {
                k["telefon"] = atici["telefon"];
            }
        }
        // Checked after the autofill, so a linked shooter satisfies it but an anonymous booking
        // must give a name.
        if (Metin(k["iletisim_adi"]).Length == 0)
        {
            throw new DogrulamaHatasi("iletisim_adi", "Rezervasyon sahibinin adını girin ya da kayıtlı atıcı seçin.");
        }
        string durum = k.Metin("durum");
        // Line status, capacity and overlap are re-checked only for new records, reactivated
        // records, or changes to line, date, times or head count. This lets an unrelated edit
        // still save after the line later became inactive or overbooked.
        bool yenidenDenetle = eski == null || !EtkinRezervasyon.Contains(eski.Metin("durum"))
            || eski.Tam("hat_id") != k.Tam("hat_id") || eski.Metin("tarih") != k.Metin("tarih")
            || eski.Metin("baslangic_saati") != bas || eski.Metin("bitis_saati") != bit
            || eski.Tam("kisi_sayisi") != k.Tam("kisi_sayisi");
        // These checks apply only when the new status is one of the active ones.
        if (EtkinRezervasyon.Contains(durum) && yenidenDenetle)
        {
            if (hat.Metin("durum") != "aktif")
            {
                throw new Hata($"{hat.Metin("hat_no")} hattı {app.Goster("hat", "durum", hat["durum"]).ToLowerInvariant()}; rezervasyon alınamaz.");
            }
            // Capacity is floored at 1, so a line with capacity 0 or unset still accepts a single
            // person.
            if (k.Tam("kisi_sayisi") > Math.Max(1L, hat.Tam("kisi_kapasitesi")))
            {
                throw new Hata($"Kişi sayısı ({k.Tam("kisi_sayisi")}) {hat.Metin("hat_no")} hattının kapasitesini ({hat.Tam("kisi_kapasitesi")}) aşıyor.");
            }
            // Passing the record's own id (0 when new) stops an edited reservation from clashing
            // with itself.
            if (RezervasyonCakisma(app, hat.Id, k.Metin("tarih"), bas, bit, eski?.Id ?? 0L) is { } cakisan)
            {
                throw new Hata($"{hat.Metin("hat_no")} hattında {cakisan.Metin("baslangic_saati")}–{cakisan.Metin("bitis_saati")} arasında başka rezervasyon var ({cakisan.Metin("rezervasyon_no")} · {cakisan.Metin("iletisim_adi")}).");
            }
        }
        // The deposit rule runs only on creation. The threshold comes from settings with default
        // 2, and a value of 0 or less disables it. Example: 2 past no-shows with threshold 2
        // require kapora > 0.
        if (eski == null && atici != null)
        {
            // Gelmedi eşiği dolmuş atıcı için yeni rezervasyonda kapora kaydı zorunlu
            int esik = AyarTam(app, "kapora_zorunlu_esik", 2);
            if (esik > 0 && atici.Tam("gelmedi_sayisi") >= esik && k.Ondalik("kapora") <= 0)
            {
                throw new DogrulamaHatasi("kapora", $"{AdSoyad(atici)} daha önce {atici.Tam("gelmedi_sayisi")} kez gelmedi; yeni rezervasyonda kapora zorunlu.");
            }
        }
        // Blocks the transition into "gelmedi" once a session references this reservation. A
        // record already marked gelmedi is not re-checked.
        if (durum == "gelmedi" && eski != null && eski.Metin("durum") != "gelmedi"
            && app.Db.DegerTam("SELECT COUNT(*) FROM `atis_seans` WHERE `rezervasyon_id` = ?", eski.Id) > 0)
        {
            throw new Hata("Bu rezervasyondan seans açılmış; 'gelmedi' işaretlenemez.");
        }
        return k;
    }

    /// <summary>Kayıt sonrası: gelmedi sayacını eski ve yeni atıcı satırına yeniden yaz.</summary>
    public static void RezervasyonSonra(Kayit k, Kayit? eski, Uygulama app)
    {
        // A set is used so a shooter who is both the old and the new owner is recounted once. When
        // the reservation moved between shooters, both counters are corrected.
        var etkilenen = new HashSet<long>();
        if (!Cevir.Bos(k["atici_id"]))
        {
            etkilenen.Add(k.Tam("atici_id"));
        }
        if (eski != null && !Cevir.Bos(eski["atici_id"]))
        {
            etkilenen.Add(eski.Tam("atici_id"));
        }
        foreach (long aticiId in etkilenen)
        {
            // The counter is recounted from scratch rather than incremented, so repeated saves and
            // status changes in either direction keep it exact.
            long gelmedi = app.Db.DegerTam(
                "SELECT COUNT(*) FROM `rezervasyon` WHERE `atici_id` = ? AND `durum` = 'gelmedi'", aticiId);
            app.Db.Guncelle("atici", new Kayit { ["gelmedi_sayisi"] = gelmedi }, aticiId);
        }
    }

    /// <summary>Başlangıç saati ve gecikme toleransı geçmiş, hâlâ talep/onay durumundaki rezervasyon — seans yoksa "gelmedi" önerisi.</summary>
    public static bool GelmediOnerisi(Uygulama app, Kayit r) =>
        r.Metin("durum") is "onayli" or "talep" && Cevir.Tarih(r.Metin("tarih")) is { } gun
        && Dakika(r["baslangic_saati"]) is { } dk
        && Saat.Simdi > gun.AddMinutes(dk + AyarTam(app, "gecikme_tolerans_dk", 20))
        && app.Db.DegerTam("SELECT COUNT(*) FROM `atis_seans` WHERE `rezervasyon_id` = ?", r.Id) == 0L;

    /// <summary>Yaklaşan satırı için hatırlatma mesajı.</summary>
    public static string RezervasyonMesaji(Uygulama app, Kayit r) =>
        $"Merhaba {Metin(r["iletisim_adi"])}, {Tr.TarihBicim(r["tarih"])} {Metin(r["baslangic_saati"])} için "
        + $"{app.GorunumAdi("hat", r.Tam("hat_id"))} rezervasyonunuzu hatırlatırız. Kimliğinizi ve ruhsatınızı "
        + $"yanınızda getirmeyi unutmayın. {app.Ayar("firma_adi", "")}";
    #endregion
    #region Paketler / üyelikler
    /// <summary>
    /// Counts the membership's sessions that are not cancelled. A NULL status counts as used.
    /// haricSeans lets a caller leave one session out of the count.
    /// </summary>
    public static long UyelikKullanilanSeans(Uygulama app, long uyelikId, long haricSeans = 0L) =>
        app.Db.DegerTam("SELECT COUNT(*) FROM `atis_seans` WHERE `uyelik_id` = ? AND COALESCE(`durum`,'') != 'iptal' AND `id` != ?", uyelikId, haricSeans);

    /// <summary>
    /// Net membership cartridges are purchased minus returned on items sourced from the membership.
    /// For example, 50 bought and 10 returned count as 40.
    /// </summary>
    public static long UyelikKullanilanFisek(Uygulama app, long uyelikId) =>
        app.Db.DegerTam(
            "SELECT COALESCE(SUM(COALESCE(k.`satin_alinan_adet`,0) - COALESCE(k.`iade_adet`,0)),0) FROM `atis_seans_kalem` k JOIN `atis_seans` s ON s.`id` = k.`seans_id` "
            + "WHERE s.`uyelik_id` = ? AND k.`kaynak` = 'uyelik' AND COALESCE(s.`durum`,'') != 'iptal'", uyelikId);

    /// <summary>Üyelik satırı: paket hakları, kaydedilince hesaplanan alanlar ve bitiş denetimi.</summary>
    public static Kayit UyelikOnce(Kayit k, Kayit? eski, Uygulama app)
    {
        // The chosen product must exist and be of type paket.
        Kayit paket = app.Bul("urun", k.Tam("paket_id")) ?? throw new DogrulamaHatasi("paket_id", "Paket seçin.");
        if (paket.Metin("tur") != "paket")
        {
            throw new DogrulamaHatasi("paket_id", "Seçilen kart bir üyelik / paket değil.");
        }
        // Paket değiştiyse (veya yeni) satıştaki paket ürünü hakları kopyalanır — istenirse değiştirilebilir
        bool paketDegisti = eski == null || !(eski.Tam("paket_id") == paket.Id);
        // Rights are copied from the package when it is new or changed, or when the field is
        // blank. Otherwise a manually adjusted right survives later saves.
        if (paketDegisti || Cevir.NullVeyaBos(k["seans_hakki"]))
        {
            k["seans_hakki"] = paket.Tam("paket_seans_hakki");
        }
        if (paketDegisti || Cevir.NullVeyaBos(k["fisek_hakki"]))
        {
            k["fisek_hakki"] = paket.Tam("paket_fisek_hakki");
        }
        // Calibre and discount rates always follow the package and are overwritten on every save.
        k["fisek_cap"] = paket["paket_fisek_cap"];
        k["hat_indirim_yuzde"] = paket.Ondalik("hat_indirim_yuzde");
        k["fisek_indirim_yuzde"] = paket.Ondalik("fisek_indirim_yuzde");
        // The price is taken from the package only when blank, so a negotiated amount is kept.
        if (Cevir.NullVeyaBos(k["tutar"]))
        {
            k["tutar"] = paket.Ondalik("satis_fiyati");
        }
        // Negative freeze days are clamped to 0 so they cannot shorten the membership.
        if (k.Tam("dondurma_gun") < 0)
        {
            k["dondurma_gun"] = 0L;
        }
        // The end date is inclusive. A 30-day package with 0 freeze days adds 29 days, so the
        // start day counts as day one. Freeze days push the end further.
        k["bitis_tarihi"] = Tr.TarihEkle(k["baslangic_tarihi"], (int)(paket.Tam("paket_sure_gun") + k.Tam("dondurma_gun") - 1), "day");
        long uyelikId = eski?.Id ?? 0L;
        // A new membership has no id yet, so usage and payments start at zero.
        long kulSeans = uyelikId > 0 ? UyelikKullanilanSeans(app, uyelikId) : 0L;
        long kulFisek = uyelikId > 0 ? UyelikKullanilanFisek(app, uyelikId) : 0L;
        k["kullanilan_seans"] = kulSeans;
        k["kullanilan_fisek"] = kulFisek;
        // The paid amount is recomputed from all collections linked to this membership.
        k["odenen"] = uyelikId > 0 ? app.Db.DegerOndalik("SELECT COALESCE(SUM(`tutar`),0) FROM `tahsilat` WHERE `uyelik_id` = ?", uyelikId) : 0m;
        // Only moves aktif to bitti. A finished or other status is never switched back here.
        if (k.Metin("durum") == "aktif" && UyelikBitti(k.Metin("bitis_tarihi"), k.Tam("seans_hakki"), kulSeans, k.Tam("fisek_hakki"), kulFisek))
        {
            k["durum"] = "bitti";
        }
        return k;
    }

    /// <summary>Üyelik bitmeli mi? (Süre dolunca ya da seans hakkı varsa seans ve fişek hakları birlikte dolunca biter.)</summary>
    public static bool UyelikBitti(string bitis, long seansHakki, long kulSeans, long fisekHakki, long kulFisek) =>
        (bitis.Length >= 10 && string.CompareOrdinal(Tr.Bugun(), bitis) > 0)
        || (seansHakki > 0 && kulSeans >= seansHakki && kulFisek >= fisekHakki);

    /// <summary>
    /// Re-runs the membership save so the pre-save hook refreshes usage, payments and status. An id
    /// that no longer exists is ignored.
    /// </summary>
    public static void UyelikYenile(Uygulama app, long id)
    {
        if (app.Bul("uyelik", id) == null)
        {
            return;
        }
        // An empty change set is saved for this id with the checks-disabled option, inside
        // IcIcinde.
        IcIcinde(() => app.Kaydet("uyelik", new Kayit(), id, null, KaydetSecenek.DenetimsizSecenek));
    }

    /// <summary>Süresi dolan aktif üyelikleri "bitti" yapar — günde bir.</summary>
    public static void UyelikDurumlariniGuncelle(Uygulama app)
    {
        // The setting holds the date of the last run, so the sweep happens at most once per day.
        if (app.Ayar("pk_uyelik_denetim", "") == Tr.Bugun())
        {
            return;
        }
        // Selects active memberships whose end date is before today, compared as text. Each one is
        // re-saved, which lets UyelikOnce mark it bitti.
        foreach (long id in app.Db.KolonTam(
            "SELECT `id` FROM `uyelik` WHERE `durum` = 'aktif' AND `bitis_tarihi` < ?", Tr.Bugun()))
        {
            UyelikYenile(app, id);
        }
        // The date is stored only after the loop, so a failure part-way leaves the day unmarked
        // and a later call retries.
        app.AyarYaz("pk_uyelik_denetim", Tr.Bugun());
    }
    #endregion
    #region Kurs
    /// <summary>Devam yüzdesi: katıldığı / oturum; oturum yoksa ya da katılımı fazla ise clamp.</summary>
    public static decimal DevamYuzde(long katildigi, long oturum) =>
        oturum <= 0 ? 0m : Yuvarla(Math.Min(katildigi, oturum) * 100m / oturum, 2);

    /// <summary>Devam, atış puanı ve (girilmişse) teori puanına göre başarı koşulu.</summary>
    public static bool BasariKosulu(Kayit kurs, Kayit katilimci) =>
        DevamYuzde(katilimci.Tam("katildigi_oturum"), kurs.Tam("oturum_sayisi")) >= kurs.Ondalik("asgari_devam_yuzde")
        && katilimci.Tam("atis_puani") >= kurs.Tam("gecme_puani")
        && (Cevir.NullVeyaBos(katilimci["teori_puani"]) || katilimci.Tam("teori_puani") >= kurs.Tam("gecme_puani"));
    /// <summary>Kurs kaydedilmeden: tarih aralığı, eğitmenin ücret/kontenjan/eğitmen değiştirememesi,
    /// kontenjan, yinelenen katılımcı, başarı koşulu ve katılımcı sayıları.</summary>
    public static Kayit KursOnce(Kayit k, Kayit? eski, Uygulama app, List<Kayit>? kalemler)
    {
        // The end date is optional. When present it is compared ordinally as text against the
        // start.
        if (!Cevir.Bos(k["bitis_tarihi"]) && string.CompareOrdinal(k.Metin("bitis_tarihi"), k.Metin("baslangic_tarihi")) < 0)
        {
            throw new DogrulamaHatasi("bitis_tarihi", "Bitiş başlangıçtan önce olamaz.");
        }
        // Instructors may not change fee, quota or instructor on an existing course. The rule is
        // skipped when Ic is set or no user is logged in.
        if (!Ic && app.Kimlik.Kullanici != null && app.Kimlik.Rol == "egitmen" && eski != null
            && (eski.Ondalik("kisi_ucreti") != k.Ondalik("kisi_ucreti") || eski.Tam("kontenjan") != k.Tam("kontenjan")
                || eski.Tam("egitmen_id") != k.Tam("egitmen_id")))
        {
            throw new Hata("Eğitmen kursun ücretini, kontenjanını ve eğitmenini değiştiremez; yalnız devam ve puan girebilir.");
        }
        // Submitted participant lines take precedence. Otherwise the stored lines are loaded, or
        // an empty list is used for a new course.
        List<Kayit> katilimcilar = kalemler ?? (eski == null ? new List<Kayit>() : app.Kalemler("kurs", eski.Id));
        // Participants marked "ayrildi" do not count toward the quota or the duplicate check.
        // Example: quota 10 with 11 rows, one of them ayrildi, passes.
        List<Kayit> aktif = katilimcilar.Where(s => s.Metin("sonuc") != "ayrildi").ToList();
        if (aktif.Count > k.Tam("kontenjan"))
        {
            throw new Hata($"Kontenjan dolu: {aktif.Count} katılımcı, kontenjan {k.Tam("kontenjan")}.");
        }
        // Any shooter appearing twice among the active participants is rejected, and the first
        // such group is reported.
        var yineleyen = aktif.GroupBy(s => s.Tam("atici_id")).FirstOrDefault(g => g.Count() > 1);
        if (yineleyen != null)
        {
            throw new Hata($"{app.GorunumAdi("atici", yineleyen.Key)} kursa iki kez eklenmiş.");
        }
        foreach (Kayit s in katilimcilar)
        {
            // This loop covers all participants, including those who left, so their attendance
            // must also stay within the number of sessions.
            if (s.Tam("katildigi_oturum") > k.Tam("oturum_sayisi"))
            {
                throw new Hata($"{app.GorunumAdi("atici", s.Tam("atici_id"))}: katıldığı oturum, oturum sayısını aşamaz.");
            }
            // "basarili" must satisfy BasariKosulu. Example: 8 of 10 sessions is 80%, which passes
            // a 75% minimum, provided the shooting score and any entered theory score reach the
            // pass mark.
            if (s.Metin("sonuc") == "basarili" && !BasariKosulu(k, s))
            {
                throw new Hata($"{app.GorunumAdi("atici", s.Tam("atici_id"))} başarılı sayılamaz: devam %{Tr.SayiKisa(DevamYuzde(s.Tam("katildigi_oturum"), k.Tam("oturum_sayisi")), 1)} (en az %{Tr.SayiKisa(k.Ondalik("asgari_devam_yuzde"), 1)}), atış {s.Tam("atis_puani")}{(Cevir.NullVeyaBos(s["teori_puani"]) ? "" : ", teori " + s.Tam("teori_puani"))} (geçme {k.Tam("gecme_puani")}).");
            }
        }
        // The stored participant count excludes those who left, but the success count includes
        // every row marked basarili.
        k["katilimci_sayisi"] = (long)aktif.Count;
        k["basarili_sayisi"] = (long)katilimcilar.Count(s => s.Metin("sonuc") == "basarili");
        return k;
    }
    #endregion
}
