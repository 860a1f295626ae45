/*
 * Checks stock movement records against day locks, available stock and an ammunition storage
 * ceiling, allocates outflows to incoming lots first-in-first-out, and supplies shared helpers for
 * dates, clock times, roles, identity numbers, settings and sequential numbers. HareketOnce
 * validates a movement k against its stored version eski by removing that version's earlier effect
 * from current stock before checking. HareketSonra stamps a direction on the lines and refreshes
 * stock, and HareketSilOnce refuses deletions that would make stock negative. The static _ic
 * counter, raised by IcIcinde, makes KilitDenetle skip its checks and lets HareketOnce accept an
 * approval flag without the role check.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using CY.Veri;

namespace PoligonKatip;

/// <summary>Stok hareketi denetimi, FIFO lot takibi, tarih/saat, yetki, kimlik ve numara yardımcıları.</summary>
public static partial class Pk
{
    /// <summary>
    /// Returns k with kilitli copied from eski, or 0 for a new record. Lines come from kalemler
    /// when given, otherwise from eski's stored lines, otherwise none.
    /// </summary>
    public static Kayit HareketOnce(Kayit k, Kayit? eski, Uygulama app, List<Kayit>? kalemler)
    {
        string tarih = k.Metin("tarih");
        // Both the new date and, when it changed, the old date must be unlocked; the second call
        // passes null because eski's kilitli flag was already checked here.
        KilitDenetle(app, tarih, eski);
        if (eski != null && eski.Metin("tarih") != tarih)
        {
            KilitDenetle(app, eski.Metin("tarih"), null);
        }
        List<Kayit> yeniKalemler = kalemler ?? (eski == null ? [] : app.Kalemler("stok_hareket", eski.Id));
        string tur = k.Metin("hareket_turu");
        if (tur == "alis" && Metin(k["tedarikci"]).Length == 0)
        {
            throw new DogrulamaHatasi("tedarikci", "Alış girişinde tedarikçi zorunludur.");
        }
        // Maps product id to the net quantity the stored version contributed: plus for inbound
        // types, minus otherwise. Example: stored outbound lines of 30 and 20 for one product give
        // -50.
        Dictionary<long, long> eskiEtki = [];
        if (eski != null)
        {
            bool eskiGiris = GirisTuru(eski.Metin("hareket_turu"));
            foreach (Kayit kalem in app.Kalemler("stok_hareket", eski.Id))
            {
                eskiEtki.TryGetValue(kalem.Tam("urun_id"), out long onceki);
                eskiEtki[kalem.Tam("urun_id")] = onceki + (eskiGiris ? kalem.Tam("adet") : -kalem.Tam("adet"));
            }
        }
        long fisekArtis = 0L;
        foreach (IGrouping<long, Kayit> grup in yeniKalemler.GroupBy(s => s.Tam("urun_id")))
        {
            Kayit urun = app.Bul("urun", grup.Key) ?? throw new Hata("Kalemdeki ürün bulunamadı.");
            if (!urun.Bool("stok_takipli"))
            {
                throw new Hata(urun.Metin("ad") + " stok takipli değil; stok hareketine eklenemez.");
            }
            long adet = grup.Sum(s => s.Tam("adet"));
            eskiEtki.TryGetValue(grup.Key, out long oncekiEtki);
            // Removing the stored effect checks an edit as if the record were new. Example: stock
            // 100 that includes a stored inbound 40 gives 60; stock 10 with a stored outbound -50
            // also gives 60.
            long mevcut = StokHesapla(app, grup.Key, null) - oncekiEtki;
            // Only outbound types are limited, and adet totals all lines of the product, so
            // splitting a quantity across lines is checked as one.
            if (!GirisTuru(tur) && adet > mevcut)
            {
                throw new Hata(urun.Metin("ad") + ": çıkış adedi (" + Tr.SayiBicim(adet, 0) + ") mevcut stoku (" + Tr.SayiBicim(mevcut, 0) + ") aşıyor.");
            }
            if (GirisTuru(tur) && urun.Metin("tur") == "fisek")
            {
                // Only growth beyond what the stored version already added counts. Example: stored
                // +300, now 500 adds 200. Math.Max drops a negative stored effect, so turning an
                // outbound record into an inbound one counts the full quantity.
                fisekArtis += adet - Math.Max(0L, oncekiEtki);
            }
        }
        if (GirisTuru(tur) && fisekArtis > 0L)
        {
            // A setting of 0 or less disables the ceiling, as the azami > 0 test shows.
            int azami = AyarTam(app, "azami_muhimmat_adedi", 60000);
            long toplam = ToplamMuhimmat(app) + fisekArtis;
            if (azami > 0 && toplam > azami)
            {
                // Over the ceiling the record must carry yonetici_onayi; an unauthorised user may
                // keep it only when the stored version already had that approval.
                if (!k.Bool("yonetici_onayi"))
                {
                    throw new Hata("Toplam mühimmat " + Tr.SayiBicim(toplam, 0) + " adet olacak; izin belgesindeki azami depolama (" + Tr.SayiBicim(azami, 0) + " adet) aşılıyor. Kayıt yönetici onayı gerektirir.");
                }
                if (!Yetkili(app) && eski?.Bool("yonetici_onayi") != true)
                {
                    throw new Hata("Azami depolama aşımını yalnız yönetici onaylayabilir.");
                }
            }
        }
        // Separately from the ceiling, newly setting the approval flag needs Yetkili unless
        // running inside IcIcinde.
        if (k.Bool("yonetici_onayi") && eski?.Bool("yonetici_onayi") != true && !Yetkili(app) && !Ic)
        {
            throw new Hata("Azami depolama aşımını yalnız yönetici onaylayabilir.");
        }
        // Any kilitli value the caller put on k is replaced by the stored one.
        k["kilitli"] = eski?["kilitli"] ?? 0L;
        return k;
    }

    /// <summary>
    /// Writes giris or cikis into yon for every line of the movement, updating only rows whose
    /// value differs (NULL counted as empty), then recomputes stock.
    /// </summary>
    public static void HareketSonra(Kayit k, Uygulama app)
    {
        string yon = GirisTuru(k.Metin("hareket_turu")) ? "giris" : "cikis";
        app.Db.Sorgu("UPDATE `stok_hareket_kalem` SET `yon` = ? WHERE `stok_hareket_id` = ? AND COALESCE(`yon`, '') != ?", yon, k.Id, yon);
        StoklariYenile(app);
    }

    /// <summary>
    /// Deleting an outbound record only adds stock back, so only inbound deletions are checked per
    /// product. Example: stock 30 with a 50-unit entry leaves -20 and blocks the deletion.
    /// </summary>
    public static void HareketSilOnce(Kayit k, Uygulama app)
    {
        KilitDenetle(app, k.Metin("tarih"), k);
        if (!GirisTuru(k.Metin("hareket_turu")))
        {
            return;
        }
        foreach (IGrouping<long, Kayit> grup in app.Kalemler("stok_hareket", k.Id).GroupBy(s => s.Tam("urun_id")))
        {
            long kalan = StokHesapla(app, grup.Key, null) - grup.Sum(s => s.Tam("adet"));
            if (kalan < 0L)
            {
                throw new Hata(app.GorunumAdi("urun", grup.Key) + ": bu giriş silinirse stok eksiye düşer (" + Tr.SayiBicim(kalan, 0) + ").");
            }
        }
    }

    /// <summary>
    /// Lots are purchase and opening-balance lines. Outflows are non-cancelled session lines
    /// (bought minus returned for range ammunition, rounded miktar for product lines), supplier
    /// returns, losses and negative approved count differences; positive differences become extra
    /// lots with KalemId 0.
    /// </summary>
    public static FifoSonucu Fifo(Uygulama app, long urunId)
    {
        List<Lot> lotlar = app.Db.Satirlar("SELECT k.`id`, k.`lot_no`, k.`adet`, k.`birim_fiyat`, h.`tarih`, h.`tedarikci` FROM `stok_hareket_kalem` k JOIN `stok_hareket` h ON h.`id` = k.`stok_hareket_id` WHERE k.`urun_id` = ? AND h.`hareket_turu` IN ('alis','devir_acilis') ORDER BY h.`tarih`, k.`id`", urunId)
            .Select(r => new Lot { KalemId = r.Tam("id"), LotNo = r.Metin("lot_no"), Tarih = r.Metin("tarih"), Tedarikci = r.Metin("tedarikci"), Adet = r.Tam("adet"), Kalan = r.Tam("adet") })
            .ToList();
        List<(string Tarih, long KalemId, long Adet, long SeansId, long AticiId, string Tur)> cikislar = [];
        foreach (Kayit satis in app.Db.Satirlar("SELECT s.`tarih`, s.`id` AS `sid`, s.`atici_id`, k.`id` AS `kid`, CASE WHEN k.`kalem_turu` = 'urun' THEN CAST(ROUND(COALESCE(k.`miktar`,0)) AS INTEGER) ELSE COALESCE(k.`satin_alinan_adet`,0) - COALESCE(k.`iade_adet`,0) END AS `net` FROM `atis_seans_kalem` k JOIN `atis_seans` s ON s.`id` = k.`seans_id` WHERE k.`urun_id` = ? AND k.`kalem_turu` IN ('poligon_fisegi','urun') AND COALESCE(s.`durum`,'') != 'iptal' ORDER BY s.`tarih`, s.`id`, k.`id`", urunId))
        {
            // Session lines with zero or negative net are skipped, so returns beyond sales never
            // add stock here.
            if (satis.Tam("net") > 0L)
            {
                cikislar.Add((satis.Metin("tarih"), satis.Tam("kid"), satis.Tam("net"), satis.Tam("sid"), satis.Tam("atici_id"), "seans"));
            }
        }
        foreach (Kayit diger in app.Db.Satirlar("SELECT h.`tarih`, k.`id`, k.`adet`, h.`hareket_turu` FROM `stok_hareket_kalem` k JOIN `stok_hareket` h ON h.`id` = k.`stok_hareket_id` WHERE k.`urun_id` = ? AND h.`hareket_turu` IN ('tedarikci_iade','fire_hasar')", urunId))
        {
            cikislar.Add((diger.Metin("tarih"), diger.Tam("id"), diger.Tam("adet"), 0L, 0L, diger.Metin("hareket_turu")));
        }
        foreach (Kayit sayim in app.Db.Satirlar("SELECT g.`tarih`, k.`id`, k.`fark` FROM `gunluk_kapanis_kalem` k JOIN `gunluk_kapanis` g ON g.`id` = k.`kapanis_id` WHERE k.`urun_id` = ? AND g.`durum` = 'onaylandi' AND k.`fark` != 0", urunId))
        {
            if (sayim.Tam("fark") < 0L)
            {
                cikislar.Add((sayim.Metin("tarih"), sayim.Tam("id"), -sayim.Tam("fark"), 0L, 0L, "sayim_eksik"));
            }
            else
            {
                lotlar.Add(new Lot { KalemId = 0L, LotNo = "SAYIM-" + sayim.Metin("tarih"), Tarih = sayim.Metin("tarih"), Tedarikci = "Sayım fazlası", Adet = sayim.Tam("fark"), Kalan = sayim.Tam("fark") });
            }
        }
        // Ordinal date comparison matches chronological order only for fixed-width dates such as
        // yyyy-MM-dd. Re-sorting is needed because count-surplus lots were appended after the
        // purchase query.
        lotlar = lotlar.OrderBy(l => l.Tarih, StringComparer.Ordinal).ThenBy(l => l.KalemId).ToList();
        List<LotTahsis> tahsisler = [];
        long eksik = 0L;
        // Outflows are ordered by date, then line id; ids from different tables can interleave on
        // the same date.
        foreach (var cikis in cikislar.OrderBy(x => x.Tarih, StringComparer.Ordinal).ThenBy(x => x.KalemId))
        {
            long kalan = cikis.Adet;
            // Lots dated on or before the outflow are used first, then later-dated ones, so an
            // out-of-order entry is still covered. Example: 50 out on day 3, lot A (day 1, 30
            // left), lot B (day 5, 40): A gives 30 and B gives 20.
            foreach (Lot lot in lotlar.Where(l => l.Kalan > 0 && string.CompareOrdinal(l.Tarih, cikis.Tarih) <= 0).Concat(lotlar.Where(l => l.Kalan > 0 && string.CompareOrdinal(l.Tarih, cikis.Tarih) > 0)))
            {
                if (kalan <= 0L)
                {
                    break;
                }
                long pay = Math.Min(kalan, lot.Kalan);
                lot.Kalan -= pay;
                kalan -= pay;
                tahsisler.Add(new LotTahsis(lot.LotNo, cikis.Tarih, cikis.SeansId, cikis.AticiId, pay, cikis.Tur));
            }
            // Quantity no lot could cover adds to eksik; the returned lots carry their remaining
            // Kalan.
            eksik += kalan;
        }
        return new FifoSonucu(lotlar, tahsisler, eksik);
    }

    /// <summary>
    /// One day's figures for a product: stock from StokHesapla for that day, purchases and
    /// openings, supplier returns plus losses, and non-cancelled session sales. Unlike Fifo,
    /// negative net session lines are summed here rather than dropped.
    /// </summary>
    public static FisekGun FisekGunHesabi(Uygulama app, long urunId, string gun)
    {
        long stok = StokHesapla(app, urunId, gun);
        long giris = app.Db.DegerTam("SELECT COALESCE(SUM(k.`adet`),0) FROM `stok_hareket_kalem` k JOIN `stok_hareket` h ON h.`id` = k.`stok_hareket_id` WHERE k.`urun_id` = ? AND h.`tarih` = ? AND h.`hareket_turu` IN ('alis','devir_acilis')", urunId, gun);
        long digerCikis = app.Db.DegerTam("SELECT COALESCE(SUM(k.`adet`),0) FROM `stok_hareket_kalem` k JOIN `stok_hareket` h ON h.`id` = k.`stok_hareket_id` WHERE k.`urun_id` = ? AND h.`tarih` = ? AND h.`hareket_turu` IN ('tedarikci_iade','fire_hasar')", urunId, gun);
        long satis = app.Db.DegerTam("SELECT COALESCE(SUM(COALESCE(k.`satin_alinan_adet`,0) - COALESCE(k.`iade_adet`,0)),0) FROM `atis_seans_kalem` k JOIN `atis_seans` s ON s.`id` = k.`seans_id` WHERE k.`urun_id` = ? AND k.`kalem_turu` = 'poligon_fisegi' AND s.`tarih` = ? AND COALESCE(s.`durum`,'') != 'iptal'", urunId, gun);
        satis += app.Db.DegerTam("SELECT COALESCE(SUM(CAST(ROUND(COALESCE(k.`miktar`,0)) AS INTEGER)),0) FROM `atis_seans_kalem` k JOIN `atis_seans` s ON s.`id` = k.`seans_id` WHERE k.`urun_id` = ? AND k.`kalem_turu` = 'urun' AND s.`tarih` = ? AND COALESCE(s.`durum`,'') != 'iptal'", urunId, gun);
        return new FisekGun(stok, giris, satis, digerCikis);
    }

    public static List<Kayit> SayilacakFisekler(Uygulama app, string gun)
    {
        // Ammunition products ordered by caliber and name. An inactive product with zero
        // mevcut_stok is kept only if the day had inflow, sales or other outflow; every other
        // product is kept.
        return app.Listele("urun", new Kosul { ["tur"] = "fisek" }, "cap ASC, ad ASC", null, 0).Where(u =>
        {
            if (!u.Bool("aktif") && u.Tam("mevcut_stok") == 0L)
            {
                FisekGun hesap = FisekGunHesabi(app, u.Id, gun);
                return hesap != null && (hesap.Giris != 0L || hesap.Satis != 0L || hesap.DigerCikis != 0L);
            }
            return true;
        }).ToList();
    }

    public static string Metin(object? x)
    {
        // Null becomes an empty string; other values are converted and trimmed.
        return x != null ? Cevir.Metin(x).Trim() : string.Empty;
    }

    public static decimal Yuvarla(decimal x, int n = 2)
    {
        // Midpoints round away from zero: 2.345 gives 2.35 and -2.345 gives -2.35, unlike the
        // default to-even rounding.
        return Math.Round(x, n, MidpointRounding.AwayFromZero);
    }

    public static Kayit? Bul(Uygulama app, string tablo, object id)
    {
        long kimlik = Cevir.Tam(id);
        // Ids converting to zero or less return null without querying.
        return kimlik <= 0L ? null : app.Bul(tablo, kimlik);
    }

    public static string Gun(object ts)
    {
        string metin = Cevir.Metin(ts);
        // A timestamp in yyyy-MM-dd HH:mm form yields its yyyy-MM-dd part; text shorter than 10
        // characters is returned as is.
        return metin.Length < 10 ? metin : metin.Substring(0, 10);
    }

    public static string GunEkle(string gun, int fark)
    {
        return Tr.TarihEkle(gun, fark, "day");
    }

    public static string GunOnce(int gun)
    {
        // Negative values give days after today.
        return Saat.Bugun.AddDays(-gun).ToString("yyyy-MM-dd", Inv);
    }

    public static string SaatSimdi()
    {
        return Saat.Simdi.ToString("HH:mm", Inv);
    }

    /// <summary>
    /// Parses H:MM text into minutes since midnight, reading only two characters after the first
    /// colon, so "9:30:15" gives 570. Text under 4 characters, without a colon or with non-numeric
    /// parts gives null; hours are not range checked, so "25:00" gives 1500.
    /// </summary>
    public static int? Dakika(object saat)
    {
        string metin = Metin(saat);
        if (metin.Length < 4)
        {
            return null;
        }
        string[] parcalar = metin.Split(':');
        if (parcalar.Length < 2 || !int.TryParse(parcalar[0], NumberStyles.Integer, Inv, out int saatDegeri) || !int.TryParse(parcalar[1].Substring(0, Math.Min(2, parcalar[1].Length)), NumberStyles.Integer, Inv, out int dakikaDegeri))
        {
            return null;
        }
        return saatDegeri * 60 + dakikaDegeri;
    }

    public static string SaatMetni(int dakika)
    {
        // Wraps to a 24-hour clock: 1500 minutes gives "01:00".
        return (dakika / 60 % 24).ToString("00", Inv) + ":" + (dakika % 60).ToString("00", Inv);
    }

    public static bool Yetkili(Uygulama app)
    {
        // With no logged-in user every check passes; otherwise only administrators.
        return app.Kimlik.Kullanici == null || app.Kimlik.Yonetici;
    }

    public static bool Rol(Uygulama app, params string[] roller)
    {
        if (app.Kimlik.Kullanici == null)
        {
            return true;
        }
        // No user, or an administrator, passes any role list.
        return app.Kimlik.Yonetici || roller.Contains(app.Kimlik.Rol);
    }

    public static bool ParaGorur(Uygulama app)
    {
        return Rol(app, "resepsiyon", "muhasebe");
    }

    public static bool KimlikGorur(Uygulama app)
    {
        return Rol(app, "resepsiyon");
    }

    public static string Kullanici(Uygulama app)
    {
        string? adSoyad = app.Kimlik.KullaniciAdSoyad;
        return string.IsNullOrEmpty(adSoyad) ? "Sistem" : adSoyad;
    }

    /// <summary>
    /// True while any IcIcinde call is running; the counter allows nesting, and the finally blocks
    /// restore it even when the action throws.
    /// </summary>
    public static bool Ic => _ic > 0;

    public static void IcIcinde(Action islem)
    {
        _ic++;
        try
        {
            islem();
        }
        finally
        {
            _ic--;
        }
    }

    public static T IcIcinde<T>(Func<T> islem)
    {
        _ic++;
        try
        {
            return islem();
        }
        finally
        {
            _ic--;
        }
    }

    public static HashSet<string> AyarListe(Uygulama app, string anahtar, string varsayilan = "")
    {
        // Comma-separated setting into a set with entries trimmed, blanks dropped and
        // case-sensitive matching.
        return new HashSet<string>(Metin(app.SektorAyar(anahtar, varsayilan)).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries), StringComparer.Ordinal);
    }

    public static int AyarTam(Uygulama app, string anahtar, int varsayilan)
    {
        // The int cast truncates a fractional setting toward zero.
        return (int)app.SektorAyarOndalik(anahtar, varsayilan);
    }

    public static bool AyarEvet(Uygulama app, string anahtar, bool varsayilan = true)
    {
        return app.SektorAyarBool(anahtar, varsayilan);
    }

    public static string CapAdi(Uygulama app, object cap)
    {
        return !Cevir.Bos(cap) ? app.Goster("silah", "cap", cap) : "—";
    }

    public static bool HavaliMi(string? cap)
    {
        return cap != null && HavaliCaplar.Contains(cap);
    }

    public static string AdSoyad(Kayit? atici)
    {
        // Trim removes the extra space when the first or last name is empty; a null record gives
        // an em dash.
        return atici != null ? (Metin(atici["ad"]) + " " + Metin(atici["soyad"])).Trim() : "—";
    }

    public static string KimlikNo(Kayit? atici)
    {
        if (atici == null)
        {
            return string.Empty;
        }
        // Foreign nationals use the passport number; every other record uses tckn.
        return Metin(atici["uyruk"]) == "yabanci" ? Metin(atici["pasaport_no"]) : Metin(atici["tckn"]);
    }

    /// <summary>
    /// Keeps the first and last two characters: "ABCDEFG" gives "AB***FG"; four or fewer characters
    /// become all asterisks.
    /// </summary>
    public static string Maskele(string? s)
    {
        string metin = Metin(s);
        if (metin.Length == 0)
        {
            return string.Empty;
        }
        if (metin.Length <= 4)
        {
            return new string('*', metin.Length);
        }
        return metin[..2] + new string('*', metin.Length - 4) + metin[^2..];
    }

    public static string KimlikMaskeli(Kayit? atici)
    {
        return Maskele(KimlikNo(atici));
    }

    public static string KimlikGoster(Uygulama app, Kayit? atici)
    {
        return KimlikGorur(app) ? KimlikNo(atici) : KimlikMaskeli(atici);
    }

    /// <summary>
    /// Logs an unmasked identity view at most once per user, record and day; non-positive ids and
    /// calls without a user are not logged.
    /// </summary>
    public static void KimlikGoruntulemeKaydet(Uygulama app, long aticiId, string nerede)
    {
        if (aticiId <= 0L || app.Kimlik.Kullanici == null)
        {
            return;
        }
        if (app.Db.DegerTam("SELECT COUNT(*) FROM sistem_kayit WHERE islem = 'kimlik_goruntuleme' AND varlik = 'atici' AND kayit_id = ? AND kullanici_id = ? AND substr(tarih, 1, 10) = ?", aticiId, app.Kimlik.KullaniciId, Tr.Bugun()) > 0L)
        {
            return;
        }
        app.KayitEkle("kimlik_goruntuleme", "atici", aticiId, "Maskesiz kimlik görüntülendi (" + nerede + ")");
    }

    /// <summary>
    /// Whole years at gun, or today when gun is empty or unparsable; one is subtracted when the
    /// birthday has not yet come in the target year. Example: born on day 15 of month 6, target day
    /// 14 of month 6 gives one less than the year difference.
    /// </summary>
    public static int? Yas(object dogum, object? gun = null)
    {
        DateTime? dogumTarihi = Cevir.Tarih(dogum);
        if (!dogumTarihi.HasValue)
        {
            return null;
        }
        DateTime? hedef = Cevir.Tarih(Cevir.Bos(gun) ? Tr.Bugun() : gun);
        DateTime bugun = hedef ?? Saat.Bugun;
        int yas = bugun.Year - dogumTarihi.Value.Year;
        if (bugun.Month < dogumTarihi.Value.Month || bugun.Month == dogumTarihi.Value.Month && bugun.Day < dogumTarihi.Value.Day)
        {
            yas--;
        }
        return yas;
    }

    public static bool GunKilitli(Uygulama app, string gun)
    {
        // Only the first 10 characters are compared against approved daily closings; shorter text
        // never counts as locked.
        return gun.Length >= 10 && app.Db.DegerTam("SELECT COUNT(*) FROM `gunluk_kapanis` WHERE `tarih` = ? AND `durum` = 'onaylandi'", gun.Substring(0, 10)) > 0L;
    }

    public static void KilitDenetle(Uygulama app, string gun, Kayit? eski)
    {
        if (Ic)
        {
            return;
        }
        // A stored record flagged kilitli is refused whatever its date, and the message shows that
        // record's own date when present.
        if (eski != null && eski.Bool("kilitli"))
        {
            object? eskiTarih = eski["tarih"];
            throw new Hata(Tr.TarihBicim(eskiTarih != null ? Gun(eskiTarih) : gun) + " günü kapanmış ve kilitlidir; değişiklik için yönetici gün sonu ekranından kilidi gerekçeyle açmalıdır.");
        }
        if (GunKilitli(app, gun))
        {
            throw new Hata(Tr.TarihBicim(gun) + " günü kapanmış ve kilitlidir; bu tarihe kayıt eklenemez.");
        }
    }

    /// <summary>
    /// Builds prefix-day-NNNN with dashes removed from gun: finds the largest numeric suffix after
    /// the root among existing values and adds one, padded to 4 digits. Example: existing suffix
    /// 0007 gives 0008; past 9999 the suffix simply grows.
    /// </summary>
    public static string GunlukNo(Uygulama app, string tablo, string alan, string onek, string gun)
    {
        string kok = onek + "-" + gun.Replace("-", string.Empty) + "-";
        long son = app.Db.DegerTam("SELECT COALESCE(MAX(CAST(substr(`" + alan + "`, ?) AS INTEGER)), 0) FROM `" + tablo + "` WHERE `" + alan + "` LIKE ?", kok.Length + 1, kok + "%");
        return kok + (son + 1L).ToString("0000", Inv);
    }

    /// <summary>
    /// Same scheme keyed on the current year, padded to hane digits.
    /// </summary>
    public static string YillikNo(Uygulama app, string tablo, string alan, string onek, int hane)
    {
        string kok = onek + "-" + Saat.Simdi.Year.ToString(Inv) + "-";
        long son = app.Db.DegerTam("SELECT COALESCE(MAX(CAST(substr(`" + alan + "`, ?) AS INTEGER)), 0) FROM `" + tablo + "` WHERE `" + alan + "` LIKE ?", kok.Length + 1, kok + "%");
        return kok + (son + 1L).ToString(new string('0', hane), Inv);
    }

    /// <summary>
    /// Null when the record lacks contact consent unless this is a service notice. An explicit
    /// telefon wins over the record's phone; numbers under 10 characters after conversion give
    /// null; the plus sign is stripped and the message escaped.
    /// </summary>
    public static string? WhatsApp(Kayit? atici, string? telefon, string mesaj, bool hizmetBildirimi = false)
    {
        if (atici != null && !atici.Bool("acik_riza_iletisim") && !hizmetBildirimi)
        {
            return null;
        }
        string numara = Tr.TelefonUluslararasi(Metin(telefon ?? atici?.Metin("telefon")));
        if (numara.Length < 10)
        {
            return null;
        }
        return "https://wa.me/" + numara.TrimStart('+') + "?text=" + Uri.EscapeDataString(mesaj);
    }

    /// <summary>
    /// The flag is true only for text containing '&lt;', read as a machine-readable zone: first a
    /// valid 11-digit national id, then the nine characters following a P&lt; name line, then a
    /// document number from an I-prefixed line, with filler '&lt;' removed.
    /// </summary>
    public static (string?, bool) KimlikCoz(string? metin)
    {
        string buyuk = Metin(metin).ToUpperInvariant();
        if (buyuk.Contains('<'))
        {
            foreach (Match eslesme in Regex.Matches(buyuk, "[0-9]{11}"))
            {
                if (Tr.TcknGecerli(eslesme.Value, false))
                {
                    return (eslesme.Value, true);
                }
            }
            Match pasaport = Regex.Match(buyuk, "P<[A-Z]{3}[A-Z<]+\\s*([A-Z0-9<]{9})");
            if (pasaport.Success)
            {
                return (pasaport.Groups[1].Value.Replace("<", string.Empty), true);
            }
            Match kimlikKarti = Regex.Match(buyuk, "^I[A-Z<][A-Z]{3}([A-Z0-9<]{9})");
            if (kimlikKarti.Success)
            {
                return (kimlikKarti.Groups[1].Value.Replace("<", string.Empty), true);
            }
        }
        string sade = Regex.Replace(buyuk, "\\s", string.Empty);
        if (sade.Length == 11 && sade.All(char.IsAsciiDigit))
        {
            return (sade, false);
        }
        // Since && binds tighter than ||, one to two letters plus 6 to 8 digits pass alone; the 6
        // to 9 character form must mix letters and digits and not start with ATC.
        if (Regex.IsMatch(sade, "^[A-Z]{1,2}[0-9]{6,8}$") || Regex.IsMatch(sade, "^[A-Z0-9]{6,9}$") && sade.Any(char.IsAsciiDigit) && sade.Any(char.IsAsciiLetter) && !sade.StartsWith("ATC", StringComparison.Ordinal))
        {
            return (sade, false);
        }
        return (null, false);
    }

    /// <summary>
    /// Tries an exact identity match, then an ATC-prefixed atici_no, then name search limited to
    /// records with anonim 0; the first two lookups skip that filter and return at most 2 rows.
    /// </summary>
    public static List<Kayit> AticiAra(Uygulama app, string? metin)
    {
        string? kimlik = KimlikCoz(metin).Item1;
        if (kimlik != null)
        {
            List<Kayit> bulunan = app.Db.Satirlar("SELECT `id` FROM `atici` WHERE `tckn` = ? OR UPPER(`pasaport_no`) = ? LIMIT 2", kimlik, kimlik);
            if (bulunan.Count > 0)
            {
                return bulunan.Select(r => app.Bul("atici", r.Tam("id"))).ToList();
            }
        }
        string aranan = Metin(metin);
        if (aranan.StartsWith("ATC", StringComparison.OrdinalIgnoreCase))
        {
            return app.Listele("atici", new Kosul { ["atici_no"] = aranan.ToUpperInvariant() }, "id ASC", 2, 0);
        }
        // Also true for empty or blank input, which therefore returns no results instead of a name
        // search.
        if (aranan.All(char.IsAsciiDigit))
        {
            return [];
        }
        string[] parcalar = aranan.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        Kosul kosul = new Kosul { ["anonim"] = 0 };
        if (parcalar.Length == 1)
        {
            List<Kayit> adaGore = app.Listele("atici", new Kosul { ["anonim"] = 0, ["ad ara"] = parcalar[0] }, "soyad ASC", 20, 0);
            List<Kayit> soyadaGore = app.Listele("atici", new Kosul { ["anonim"] = 0, ["soyad ara"] = parcalar[0] }, "soyad ASC", 20, 0);
            // Single words search first names and surnames, merging the two lists without
            // duplicates and capping at 20.
            return adaGore.Concat(soyadaGore).GroupBy(a => a.Id).Select(g => g.First()).Take(20).ToList();
        }
        // With several words the last is the surname and the rest form the first name.
        kosul["ad ara"] = string.Join(" ", parcalar[..^1]);
        kosul["soyad ara"] = parcalar[^1];
        return app.Listele("atici", kosul, "soyad ASC", 20, 0);
    }
}
