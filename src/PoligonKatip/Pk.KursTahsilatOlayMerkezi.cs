/*
 * Derives and checks fields of course, payment and incident records around their saves, builds the
 * central registration row for a session, and totals one day for the summary. TahsilatOnce checks
 * and normalizes a payment before it is stored, then TahsilatYansit refreshes whatever that
 * payment points at; a course goes through KursSonra, which re-sums payments for every
 * participant. OlayOnce fills and checks incident fields, and OlaySonra applies the blacklist and
 * weapon-status effects afterwards. MerkeziSatir builds field values in the order
 * MerkeziAlanListesi returns, and MerkeziKayitOnce uses MerkeziEksikler to refuse a 'girildi'
 * status while any field is missing. GunOzetiHesapla gathers one day's counts, payment totals per
 * method and the opening cash.
 */
using CY.Veri;
using static CY.Veri.Tr;

namespace PoligonKatip;

/// <summary>
/// Poligon Katip'e özel iş kuralları: kurs, tahsilat, olay ve merkezi kayıt kuralları
/// ile panoya ve günlük kapanışa ortak gün özeti.
/// </summary>
public static partial class Pk
{
    // ════════ Kurs ════════

    /// <summary>Kurs kaydedilince/silinince türetilmiş alanlar: devam oranı, ödenen tutar ve sertifika no.</summary>
    public static void KursSonra(Kayit k, Uygulama app)
    {
        // Sums every participant's fee, including fees filled in from the course default, and is
        // written as the course total after the loop; a course with no participants gets 0.
        decimal gelir = 0;
        foreach (var kalem in app.Kalemler("kurs", k.Id))
        {
            // Collects only the columns whose value changed, so a participant row is written only
            // when something differs.
            Kayit d = [];
            // The attendance percentage comes from attended sessions against the course's session
            // count and is stored only when it differs from the current value.
            decimal oran = DevamYuzde(kalem.Tam("katildigi_oturum"), k.Tam("oturum_sayisi"));
            if (oran != kalem.Ondalik("devam_yuzde")) d["devam_yuzde"] = oran;

            decimal ucret = kalem.Ondalik("ucret");
            // An empty participant fee takes the course's per-person fee and is saved. For
            // example, an empty ucret with kisi_ucreti 1500 writes 1500 and adds 1500 to gelir.
            if (Cevir.NullVeyaBos(kalem["ucret"]) && !Cevir.NullVeyaBos(k["kisi_ucreti"])) { ucret = k.Ondalik("kisi_ucreti"); d["ucret"] = ucret; }
            gelir += ucret;

            // Paid amount is the sum of all payments for this course and this shooter, recomputed
            // from scratch each time; COALESCE turns "no payments" into 0.
            decimal odenen = app.Db.DegerOndalik(
                "SELECT COALESCE(SUM(`tutar`),0) FROM `tahsilat` WHERE `kurs_id` = ? AND `atici_id` = ?",
                k.Id, kalem.Tam("atici_id"));
            if (odenen != kalem.Ondalik("odenen")) d["odenen"] = odenen;

            // A 'basarili' result with no certificate number gets a new yearly SRT number and
            // today's date. Any other result clears an existing number and date.
            if (kalem.Metin("sonuc") == "basarili" && Cevir.Bos(kalem["sertifika_no"]))
            {
                d["sertifika_no"] = YillikNo(app, "kurs_katilimci", "sertifika_no", "SRT", 5);
                d["sertifika_tarihi"] = Tr.Bugun();
            }
            else if (kalem.Metin("sonuc") != "basarili" && !Cevir.Bos(kalem["sertifika_no"]))
            {
                d["sertifika_no"] = null;
                d["sertifika_tarihi"] = null;
            }

            if (d.Count > 0)
            {
                app.Db.Guncelle("kurs_katilimci", d, kalem.Id);
                // The pattern matches only a newly issued number, never a cleared null, so a
                // 'sertifika' log entry is written only when a certificate is issued.
                if (d["sertifika_no"] is string no)
                    app.KayitEkle("sertifika", "kurs", k.Id, no + " · " + app.GorunumAdi("atici", kalem.Tam("atici_id")));
            }
        }
        // The course total is rewritten on every call, even when no participant row changed.
        app.Db.Guncelle("kurs", new Kayit { ["toplam_gelir"] = Yuvarla(gelir, 2) }, k.Id);
    }

    /// <summary>
    /// Kilit, limit, sahiplik, muhasebe izni ve tahsilat kaynağına göre kanonik alanları türetir.
    /// </summary>
    public static Kayit TahsilatOnce(Kayit k, Kayit? eski, Uygulama app)
    {
        // KilitDenetle runs for the payment's day and, when an edit moves the date, again for the
        // old day.
        string gun = Gun(k["tarih"]);
        KilitDenetle(app, gun, eski);
        if (eski != null && Gun(eski["tarih"]) != gun)
            KilitDenetle(app, Gun(eski["tarih"]), null);

        // Muhasebe satırında yalnız fatura bilgisi değişebilir.
        if (!Ic && eski != null && app.Kimlik.Kullanici != null && app.Kimlik.Rol == "muhasebe"
            && (eski.Ondalik("tutar") != k.Ondalik("tutar") || eski.Metin("kaynak") != k.Metin("kaynak") || eski.Metin("odeme_yontemi") != k.Metin("odeme_yontemi")))
            throw new Hata("Muhasebe tahsilatın tutarını, kaynağını ve ödeme yöntemini değiştiremez; yalnız fatura bilgilerini girer.");
        // seans, üyelik, kurs, kapora, cari_tahsilat.
        string kaynak = k.Metin("kaynak");
        decimal tutar = k.Ondalik("tutar");
        // Amount already stored for an edited payment, 0 for a new one. Each limit check below
        // adds it back only when the old payment pointed at the same target, because that amount
        // is already inside the target's paid total.
        decimal eskiTutar = eski?.Ondalik("tutar") ?? 0;
        switch (kaynak)
        {
            case "seans":
                Kayit seans = Bul(app, "atis_seans", k["atis_seans_id"])
                    ?? throw new DogrulamaHatasi("atis_seans_id", "Tahsilatın seansını seçin.");
                if (seans.Metin("durum") == "iptal") throw new Hata("İptal edilmiş seansa tahsilat girilemez.");
                // Shooter and institution are always copied from the session, overriding whatever
                // the input held.
                k["atici_id"] = seans["atici_id"];
                k["kurum_id"] = seans["kurum_id"];
                decimal eskiPay = eski != null && eski.Tam("atis_seans_id") == seans.Id ? eskiTutar : 0;
                // Example: kalan 100 while editing a 40 payment on the same session allows up to
                // 140.009, so 140 passes and 140.01 fails; the 0.009 margin absorbs rounding.
                if (tutar > seans.Ondalik("kalan") + eskiPay + 0.009m)
                    throw new Hata("Tahsilat seansın kalan tutarını aşıyor (kalan " + ParaBicim(seans.Ondalik("kalan") + eskiPay, "₺") + ").");
                break;
            case "uyelik":
                Kayit uyelik = Bul(app, "uyelik", k["uyelik_id"])
                    ?? throw new DogrulamaHatasi("uyelik_id", "Üyeliği seçin.");
                k["atici_id"] = uyelik["atici_id"];
                decimal eskiPayUyelik = eski != null && eski.Tam("uyelik_id") == uyelik.Id ? eskiTutar : 0;
                if (tutar > uyelik.Ondalik("kalan_tutar") + eskiPayUyelik + 0.009m)
                    throw new Hata("Tahsilat üyeliğin kalan tutarını aşıyor (kalan " + ParaBicim(uyelik.Ondalik("kalan_tutar") + eskiPayUyelik, "₺") + ").");
                break;
            case "kurs":
                Kayit kurs = Bul(app, "kurs", k["kurs_id"])
                    ?? throw new DogrulamaHatasi("kurs_id", "Kursu seçin.");
                if (Cevir.Bos(k["atici_id"])) throw new DogrulamaHatasi("atici_id", "Kurs tahsilatında katılımcıyı seçin.");
                // The shooter must appear among the course's participant rows, or the payment is
                // refused.
                Kayit katilimci = app.Kalemler("kurs", kurs.Id).FirstOrDefault(x => x.Tam("atici_id") == k.Tam("atici_id"))
                    ?? throw new Hata("Seçilen atıcı bu kursun katılımcısı değil.");
                // Institution is overwritten only when the course has one; otherwise the input
                // value stays.
                if (!Cevir.Bos(kurs["kurum_id"])) k["kurum_id"] = kurs["kurum_id"];
                decimal eskiPayKurs = eski != null && eski.Tam("kurs_id") == kurs.Id && eski.Tam("atici_id") == k.Tam("atici_id") ? eskiTutar : 0;
                // Remaining equals fee minus paid plus this payment's old share. Example: ucret
                // 1000 and odenen 600 allow a new 400, but 401 exceeds 400.009.
                if (tutar > katilimci.Ondalik("ucret") - katilimci.Ondalik("odenen") + eskiPayKurs + 0.009m)
                    throw new Hata("Tahsilat katılım ücretinin kalanını aşıyor (kalan " + ParaBicim(katilimci.Ondalik("ucret") - katilimci.Ondalik("odenen") + eskiPayKurs, "₺") + ").");
                break;
            case "kapora":
                Kayit rez = Bul(app, "rezervasyon", k["rezervasyon_id"])
                    ?? throw new DogrulamaHatasi("rezervasyon_id", "Kaporanın rezervasyonunu seçin.");
                // A deposit takes the reservation's shooter only when none was chosen, and has no
                // amount limit here.
                if (Cevir.Bos(k["atici_id"])) k["atici_id"] = rez["atici_id"];
                break;
            case "cari_tahsilat":
                if (Cevir.Bos(k["kurum_id"])) throw new DogrulamaHatasi("kurum_id", "Cari tahsilatta kurumu seçin.");
                break;
        }
        // Clears every link that does not match the source, so TahsilatYansit later refreshes only
        // the chosen target. An unrecognized kaynak clears all four links.
        if (kaynak != "seans") k["atis_seans_id"] = null;
        if (kaynak != "uyelik") k["uyelik_id"] = null;
        if (kaynak != "kurs") k["kurs_id"] = null;
        if (kaynak != "kapora") k["rezervasyon_id"] = null;

        // Kesilen fatura numarası zorunlu; VKN kurum kaydından türetilir.
        if (k.Metin("fatura_durumu") == "kesildi" && Metin(k["fatura_no"]).Length == 0)
            throw new DogrulamaHatasi("fatura_no", "Kesilen faturanın numarasını girin.");
        if (Metin(k["fatura_unvan"]).Length == 0)
        {
            Kayit? kurum = Bul(app, "kurum", k["kurum_id"]);
            // `is` binds tighter than `&&`, so the institution title is used only when an
            // institution exists and the source is cari_tahsilat or kurs. Otherwise the shooter's
            // name is used, or null when there is no shooter.
            k["fatura_unvan"] = kurum != null && kaynak is "cari_tahsilat" or "kurs"
                ? kurum.Metin("unvan")
                : Bul(app, "atici", k["atici_id"]) is { } atici ? AdSoyad(atici) : null;
            // VKN is copied only for cari_tahsilat and only when it is empty.
            if (kurum != null && Cevir.Bos(k["fatura_vkn"]) && kaynak == "cari_tahsilat") k["fatura_vkn"] = kurum["vkn"];
        }

        // kilitli always comes from the stored record, or 0 for a new one, so the input cannot set
        // it.
        k["kilitli"] = eski?["kilitli"] ?? 0L;
        return k;
    }

    /// <summary>
    /// Tahsilatın bağlı olduğu seans, üyelik veya kursun ödeme alanlarını yeniler.
    /// </summary>
    public static void TahsilatYansit(Uygulama app, Kayit? k)
    {
        // A null record does nothing. Each non-empty link triggers its own refresh, and only the
        // links TahsilatOnce kept are non-empty.
        if (k == null) return;
        if (!Cevir.Bos(k["atis_seans_id"])) SeansOdemeYenile(app, k.Tam("atis_seans_id"));
        if (!Cevir.Bos(k["uyelik_id"])) UyelikYenile(app, k.Tam("uyelik_id"));
        if (!Cevir.Bos(k["kurs_id"]))
        {
            Kayit? kurs = app.Bul("kurs", k.Tam("kurs_id"));
            // The course refresh reruns KursSonra for all participants, which re-sums odenen from
            // the payment table.
            if (kurs != null) KursSonra(kurs, app);
        }
    }

    // ════════ Olay ════════

    /// <summary>
    /// Olayı kaydetmeden önce seans alanlarını ve bildirim/takip/kapanış tarihlerini türetir;
    /// kara liste yetkisini ve alınan önlemi denetler.
    /// </summary>
    public static Kayit OlayOnce(Kayit k, Kayit? eski, Uygulama app)
    {
        // A linked session fills the shooter and line only when they are empty, so explicit values
        // are kept.
        if (Bul(app, "atis_seans", k["atis_seans_id"]) is { } seans)
        {
            if (Cevir.Bos(k["atici_id"])) k["atici_id"] = seans["atici_id"];
            if (Cevir.Bos(k["hat_id"])) k["hat_id"] = seans["hat_id"];
        }
        // Only the change from not blacklisted to blacklisted is checked. Resaving an incident
        // that was already blacklisted skips both this check and the shooter requirement.
        if (k.Bool("kara_listeye_alindi") && !(eski?.Bool("kara_listeye_alindi") == true)
            && !Ic && !Yetkili(app))
            throw new Hata("Atıcıyı kara listeye almayı yalnız yönetici yapabilir.");
        if (k.Bool("kara_listeye_alindi") && !(eski?.Bool("kara_listeye_alindi") == true) && Cevir.Bos(k["atici_id"]))
            throw new DogrulamaHatasi("atici_id", "Kara listeye alınacak atıcıyı seçin.");
        // The notification time is stamped with now when notification is on and no time is given,
        // and it is cleared whenever notification is off.
        if (k.Bool("kolluk_bildirimi") && Cevir.Bos(k["bildirim_tarih_saat"])) k["bildirim_tarih_saat"] = Tr.Simdi();
        if (!k.Bool("kolluk_bildirimi")) k["bildirim_tarih_saat"] = null;
        // Closing sets a default closing date and demands a measure for 'yuksek' or 'kritik'
        // weight; any other status clears the closing date.
        if (k.Metin("durum") == "kapandi")
        {
            if (Cevir.Bos(k["kapanis_tarihi"])) k["kapanis_tarihi"] = Tr.Bugun();
            string agirlik = k.Metin("agirlik");
            if (agirlik is "yuksek" or "kritik" && Metin(k["alinan_onlem"]).Length == 0)
                throw new DogrulamaHatasi("alinan_onlem", "Yüksek / kritik olay alınan önlem yazılmadan kapatılamaz.");
        }
        else k["kapanis_tarihi"] = null;
        // The follow-up date is recomputed on every save as the incident's day plus 7 days, so
        // manual edits to it do not persist.
        k["takip_tarihi"] = Tr.TarihEkle(Gun(k["tarih_saat"]), 7);
        return k;
    }

    /// <summary>Olay kaydı atıcı/silah yan etkilerini uygular.</summary>
    public static void OlaySonra(Kayit k, Kayit? eski, Uygulama app)
    {
        // Acts only on the blacklist transition, when the shooter exists and is not already
        // blacklisted. The reason combines incident number, displayed type and a description cut
        // to 300 characters.
        if (k.Bool("kara_listeye_alindi") && !(eski?.Bool("kara_listeye_alindi") == true) && Bul(app, "atici", k["atici_id"]) is { } atici)
            if (!atici.Bool("kara_liste")) IcIcinde(() => app.Kaydet("atici", new Kayit { ["kara_liste"] = 1L,
                ["kara_liste_nedeni"] = "Olay " + k.Metin("olay_no") + " (" + app.Goster("olay", "olay_turu", k["olay_turu"]) + "): " + Tr.Kisalt(Metin(k["aciklama"]), 300) }, atici.Id));
        // Yeni arıza/tutukluk olayında depodaki veya bakım bekleyen silah 'arızalı' yapılır.
        if (k.Metin("olay_turu") == "silah_ariza_tutukluk" && Bul(app, "silah", k["silah_id"]) is { } silah
            && silah.Metin("durum") is "depoda" or "bakim_gerekli" && eski == null)
        {
            // Only a new incident (eski null) changes the weapon, and only from 'depoda' or
            // 'bakim_gerekli'; the change is also logged.
            app.Db.Guncelle("silah", new Kayit { ["durum"] = "arizali" }, silah.Id);
            app.KayitEkle("silah_durumu", "silah", silah.Id, silah.Metin("envanter_no") + " arıza / tutukluk olayıyla 'arızalı' yapıldı (" + k.Metin("olay_no") + ").");
        }
    }

    // ════════ Seans/atıcı/silah hazır belgeleri ════════

    /// Geçerli kurulum ayarlarındaki alan anahtarlarını belge şablonu için çözer.
    public static List<(string Anahtar, string Etiket)> MerkeziAlanListesi(Uygulama app)
    {
        // This local Bul hides Pk.Bul. An unknown key returns the default tuple with a null
        // Anahtar, which the filter below drops.
        static (string Anahtar, string Etiket) Bul(string a) => Array.Find(MerkeziAlanlar, x => x.Anahtar == a);
        // The setting defaults to all known keys joined by commas. Entries are trimmed, empty ones
        // are dropped, order follows the setting, and a key listed twice appears twice.
        var liste = Metin(app.SektorAyar("merkezi_kayit_alanlari",
                string.Join(",", MerkeziAlanlar.Select(a => a.Anahtar))))
            .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(s => Bul(s)).Where(a => a.Anahtar != null).ToList();
        // Çözümlenemeyen ayar tüm bilinen alanları gösterir.
        return liste.Count > 0 ? liste : [.. MerkeziAlanlar];
    }

    /// <summary>
    /// Merkezi kayıt belgesi için bir seansın alanlarını üretir; kalemler verilmezse seanstan okunur.
    /// </summary>
    public static List<DokumAlani> MerkeziSatir(Uygulama app, Kayit seans, IReadOnlyList<Kayit>? kalemler = null, bool maskeli = false)
    {
        // An unsaved session (Id 0 or less) with no given items uses an empty list.
        kalemler ??= seans.Id > 0 ? app.Kalemler("atis_seans", seans.Id) : [];
        Kayit? atici = Bul(app, "atici", seans["atici_id"]);
        bool kendiSilahi = seans.Metin("silah_kaynagi") is "kendi" or "her_ikisi";
        // Atıcının kendi silahı yalnız silah kaynağı 'kendi' veya 'her_ikisi' ise okunur.
        Kayit? atici_silah = kendiSilahi ? Bul(app, "atici_silah", seans["atici_silah_id"]) : null;
        // Kalemlerdeki bütün poligon silahları satıra dökülür, yalnız ilki değil.
        List<Kayit> silahlar = [.. kalemler.Where(x => !Cevir.Bos(x["silah_id"]))
            .Select(x => x.Tam("silah_id")).Distinct().Select(idx => Bul(app, "silah", idx)).Where(x => x != null)];
        // Each range weapon is listed once, tagged "(poligon)", even if several item rows use it.
        List<string> seriler = [.. silahlar.Select(s => s.Metin("seri_no") + " (poligon)")];
        List<string> caplar = [.. silahlar.Select(s => CapAdi(app, s["cap"]))];
        if (kendiSilahi)
        {
            // The own weapon always adds an entry, even if it is not found. An empty entry makes
            // the whole seri_no or cap field empty, which marks it missing.
            seriler.Add(atici_silah?.Metin("seri_no") ?? string.Empty);
            caplar.Add(atici_silah == null ? string.Empty : CapAdi(app, atici_silah["cap"]));
        }
        // Fişek kalemleri çapa göre gruplanır; adetler toplanır.
        var fisek = kalemler.Where(x => FisekTurleri.Contains(x.Metin("kalem_turu")) && !Cevir.Bos(x["cap"])).GroupBy(x => x.Metin("cap")).ToList();
        // Masking affects only the displayed number. The TCKN or Passport prefix depends on uyruk
        // being 'yabanci'.
        string kimlik = maskeli ? KimlikMaskeli(atici) : KimlikNo(atici);
        // cap values are deduplicated but serials are not. Rental sessions get fixed licence texts
        // instead of empty ones, so they never count as missing.
        Dictionary<string, string> d = new(StringComparer.Ordinal)
        {
            ["kimlik_no"] = kimlik.Length == 0 ? string.Empty : (Metin(atici?["uyruk"]) == "yabanci" ? "Pasaport " : "TCKN ") + kimlik,
            ["ad_soyad"] = atici == null ? string.Empty : AdSoyad(atici),
            ["dogum_tarihi"] = atici == null || Cevir.Bos(atici["dogum_tarihi"]) ? string.Empty : TarihBicim(atici["dogum_tarihi"]),
            ["silah_kaynagi"] = Cevir.Bos(seans["silah_kaynagi"]) ? string.Empty : app.Goster("atis_seans", "silah_kaynagi", seans["silah_kaynagi"]),
            ["seri_no"] = seriler.Count == 0 || seriler.Any(s => s.Length == 0) ? string.Empty : string.Join(" / ", seriler),
            ["cap"] = caplar.Count == 0 || caplar.Any(s => s.Length == 0) ? string.Empty : string.Join(" / ", caplar.Distinct()),
            ["ruhsat_no"] = !kendiSilahi ? "Kiralık (ruhsat gerekmez)" : atici_silah == null ? string.Empty : Metin(atici_silah["ruhsat_no"]),
            ["ruhsat_turu"] = !kendiSilahi ? "—" : atici_silah == null || Cevir.Bos(atici_silah["ruhsat_turu"]) ? string.Empty : app.Goster("atici_silah", "ruhsat_turu", atici_silah["ruhsat_turu"]),
            ["satin_alinan"] = fisek.Sum(g => g.Sum(x => x.Tam("satin_alinan_adet"))).ToString(TrKultur),
            ["kullanilan"] = fisek.Sum(g => g.Sum(x => x.Tam("kullanilan_adet"))).ToString(TrKultur),
            ["giris_cikis"] = Cevir.Bos(seans["giris_saati"]) || Cevir.Bos(seans["cikis_saati"]) ? string.Empty : seans.Metin("giris_saati") + " – " + seans.Metin("cikis_saati"),
        };
        // Every configured field is returned, and a key with no computed value becomes an empty
        // string.
        return [.. MerkeziAlanListesi(app).Select(a => new DokumAlani(a.Anahtar, a.Etiket, d.GetValueOrDefault(a.Anahtar) ?? string.Empty))];
    }

    /// <summary>
    /// Merkezi kayıt satırında eksik kalan alanların etiketleri.
    /// </summary>
    public static List<string> MerkeziEksikler(Uygulama app, Kayit seans, IReadOnlyList<Kayit>? kalemler = null)
        => [.. MerkeziSatir(app, seans, kalemler).Where(a => a.Eksik).Select(a => a.Etiket)];

    // ════════ Merkezi kayıt (seans) ════════

    private static void MerkeziKayitOnce(Uygulama app, Kayit k, Kayit? eski, IReadOnlyList<Kayit> satirlar)
    {
        string durum = k.Metin("merkezi_kayit_durumu");
        // An empty status defaults to 'bekliyor' and is written back to the record.
        if (durum.Length == 0) k["merkezi_kayit_durumu"] = durum = "bekliyor";
        string eskiDurum = eski?.Metin("merkezi_kayit_durumu") ?? string.Empty;
        // Only the move into 'girildi' is validated; a record that is already 'girildi' takes the
        // last branch.
        if (durum == "girildi" && eskiDurum != "girildi")
        {
            if (k.Metin("durum") == "iptal") throw new Hata("İptal edilmiş seans merkezi kayda girilmez.");
            // The check runs on a copy that carries the stored id, 0 for a new session, with the
            // given item rows.
            Kayit s = k.Kopya(); s["id"] = eski?.Id ?? 0;
            List<string> eksik = MerkeziEksikler(app, s, satirlar);
            if (eksik.Count > 0) throw new Hata("Eksik alan var, 'girildi' işaretlenemez: " + string.Join(", ", eksik) + ".");
            // Outside Ic the time is always now; under Ic a given time is kept.
            string zaman = Cevir.Bos(k["merkezi_kayit_zamani"]) || !Ic ? Simdi() : k.Metin("merkezi_kayit_zamani");
            k["merkezi_kayit_zamani"] = zaman;
            k["merkezi_kayit_giren"] = Ic && !Cevir.Bos(k["merkezi_kayit_giren"]) ? k["merkezi_kayit_giren"] : Kullanici(app);
            // The late flag is 1 when the entry day sorts after the session's tarih, for example
            // an entry made the day after the session, and 0 on the same day.
            k["merkezi_kayit_gecikmeli"] = string.CompareOrdinal(Gun(zaman), k.Metin("tarih")) > 0 ? 1L : 0L;
        }
        else if (durum != "girildi")
        {
            // Leaving 'girildi' needs Yetkili unless Ic. The entry fields are then cleared for
            // every non-'girildi' status.
            if (eskiDurum == "girildi" && !Ic && !Yetkili(app))
                throw new Hata("Merkezi kayda girilmiş satırı yalnız yönetici geri alabilir.");
            k["merkezi_kayit_zamani"] = null;
            k["merkezi_kayit_giren"] = null;
            k["merkezi_kayit_gecikmeli"] = 0L;
            // A 'hata' status requires a note explaining the error.
            if (durum == "hata" && Metin(k["merkezi_kayit_not"]).Length == 0)
                throw new DogrulamaHatasi("merkezi_kayit_not", "Merkezi kayıt hatasının açıklamasını yazın.");
        }
        else
        {
            // Staying 'girildi' restores the stored entry time, user and late flag, so input
            // changes to them are ignored.
            k["merkezi_kayit_zamani"] = eski?["merkezi_kayit_zamani"];
            k["merkezi_kayit_giren"] = eski?["merkezi_kayit_giren"];
            k["merkezi_kayit_gecikmeli"] = eski?["merkezi_kayit_gecikmeli"] ?? 0L;
        }
    }

    // ════════ Gün özeti (panoya ve günlük kapanışa ortak) ════════

    /// <summary>Bir günün iptal edilmemiş seansları giriş saatine göre sıralı okunur.</summary>
    public static List<Kayit> GununSeanslari(Uygulama app, string gun)
        => app.Listele("atis_seans", new Kosul { ["tarih"] = gun, ["durum !="] = "iptal" }, "giris_saati ASC, id ASC");

    /// <summary>Günün seans, tahsilat, envanter ve açılış kasası özeti.</summary>
    public static GunOzeti GunOzetiHesapla(Uygulama app, string gun)
    {
        // Sums payments whose tarih starts with the day, so date-time values also match; it is
        // called once per payment method.
        decimal od(string y) => app.Db.DegerOndalik("SELECT COALESCE(SUM(`tutar`),0) FROM `tahsilat` WHERE substr(`tarih`,1,10) = ? AND `odeme_yontemi` = ?", gun, y);
        // One query counts non-cancelled sessions, distinct shooters, open sessions, and sessions
        // not yet 'girildi', where a null status counts as not entered.
        Kayit s = app.Db.Satir("SELECT COUNT(*) AS `n`, COUNT(DISTINCT `atici_id`) AS `a`, SUM(CASE WHEN `durum` = 'acik' THEN 1 ELSE 0 END) AS `acik`, SUM(CASE WHEN COALESCE(`merkezi_kayit_durumu`,'') != 'girildi' THEN 1 ELSE 0 END) AS `mk` FROM `atis_seans` WHERE `tarih` = ? AND COALESCE(`durum`,'') != 'iptal'", gun);
        // Counts every weapon not 'hurda', independent of the day.
        long envSayisi = app.Db.DegerTam("SELECT COUNT(*) FROM `silah` WHERE COALESCE(`durum`,'') != 'hurda'");
        // Opening cash is the counted cash of the latest approved closing dated before this day.
        decimal acilis = app.Db.DegerOndalik("SELECT COALESCE(`kasa_sayilan_nakit`,0) FROM `gunluk_kapanis` WHERE `tarih` < ? AND `durum` = 'onaylandi' ORDER BY `tarih` DESC LIMIT 1", gun);
        // The argument order must match GunOzeti's constructor: counts, then cash, card and
        // transfer totals, then the weapon count and opening cash.
        return new(s.Tam("n"), s.Tam("a"), s.Tam("acik"), s.Tam("mk"), od("nakit"), od("kredi_karti"), od("havale_eft"), envSayisi, acilis);
    }
}
