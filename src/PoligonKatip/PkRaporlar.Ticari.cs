/*
 * Builds the commercial report pages: revenue, shooter visits, membership balances, courses and
 * certificates, instructor performance and e-Archive invoice export. Each public method takes the
 * application and page context, reads a period through Donem where the report is periodic, and
 * queries through app.Db or app.Listele. It then returns a vertical stack of statistic tiles,
 * tables and charts built with the Ui helpers. Money figures appear only when a role check passes,
 * and a dash is shown otherwise. Row click handlers index back into the list the rows were built
 * from, so row order and list order must stay the same.
 */
using System.Windows;
using System.Windows.Controls;
using CY.Arayuz;
using CY.Veri;

namespace PoligonKatip;

public static partial class PkRaporlar
{
    /// <summary>
    /// Gelir raporu — sorgular ve kırılım kuralları <see cref="GelirKirilimi"/> içindedir.
    /// Kalem kırılımı, ödeme yöntemine göre tahsilat, bireysel / kurumsal ayrımı ve fişek brüt kârı.
    /// </summary>
    public static object Gelir(Uygulama app, SayfaBaglami b)
    {
        // Without money permission from Pk.ParaGorur the method returns only a warning element,
        // and none of the queries below run.
        if (!Pk.ParaGorur(app)) return Ui.Uyari("Gelir raporunu yalnız muhasebe, resepsiyon ve yönetici görebilir.", "uyari");
        // Both bounds are yyyy-MM-dd strings with a 30-day default, so the session queries compare
        // the text tarih column directly against them.
        var (bas, bit) = Donem(b);
        // Total revenue is the sum of the seven breakdown items: session line items, memberships
        // started and courses started in the period. The collections below are a separate figure
        // grouped by payment method, so the two totals need not agree.
        var kirilim = GelirKirilimi(app, bas, bit);
        var toplamGelir = kirilim.Sum(k => k.Tutar);
        // Collection tarih values carry a time part, so substr(...,1,10) keeps only the date
        // before comparing. Without it, a value on the end day with a time suffix would sort after
        // bit and be dropped.
        var tahsilat = app.Db.Satirlar("SELECT `odeme_yontemi`, SUM(`tutar`) AS `t` FROM `tahsilat` WHERE substr(`tarih`,1,10) >= ? AND substr(`tarih`,1,10) <= ? GROUP BY `odeme_yontemi`", bas, bit);
        // Corporate and individual totals are split only on whether kurum_id is set, with
        // cancelled sessions excluded from both. The two figures therefore add up to the total of
        // all counted sessions in the period.
        var kurumsal = app.Db.DegerOndalik("SELECT COALESCE(SUM(`toplam`),0) FROM `atis_seans` WHERE `durum` != 'iptal' AND `tarih` >= ? AND `tarih` <= ? AND `kurum_id` IS NOT NULL", bas, bit);
        var bireysel = app.Db.DegerOndalik("SELECT COALESCE(SUM(`toplam`),0) FROM `atis_seans` WHERE `durum` != 'iptal' AND `tarih` >= ? AND `tarih` <= ? AND `kurum_id` IS NULL", bas, bit);
        // Range cartridge margin: sales are the line amounts, and cost is net quantity (bought
        // minus returned, nulls as 0) times the product purchase price. Example: 100 bought, 10
        // returned and a purchase price of 4 give a cost of 360. The inner join on urun leaves out
        // lines whose product row does not exist.
        var fisek = app.Db.Satir(
            "SELECT COALESCE(SUM(k.`tutar`),0) AS `satis`, " +
            "COALESCE(SUM((COALESCE(k.`satin_alinan_adet`,0) - COALESCE(k.`iade_adet`,0)) * COALESCE(u.`alis_fiyati`,0)),0) AS `maliyet` " +
            "FROM `atis_seans_kalem` k JOIN `atis_seans` s ON s.`id` = k.`seans_id` JOIN `urun` u ON u.`id` = k.`urun_id` " +
            "WHERE s.`durum` != 'iptal' AND s.`tarih` >= ? AND s.`tarih` <= ? AND k.`kalem_turu` = 'poligon_fisegi'", bas, bit);
        // The margin can go negative, and the tile then switches to the red colour.
        var brutKar = fisek.Ondalik("satis") - fisek.Ondalik("maliyet");
        // Chart labels are cut from yyyy-MM-dd text by position: characters 8–9 give the day and
        // 5–6 the month, joined as day.month.
        var gunluk = app.Db.Satirlar("SELECT `tarih`, SUM(`toplam`) AS `t` FROM `atis_seans` WHERE `durum` != 'iptal' AND `tarih` >= ? AND `tarih` <= ? GROUP BY `tarih` ORDER BY `tarih`", bas, bit)
            .Select(r => (r.Metin("tarih").Substring(8, 2) + "." + r.Metin("tarih").Substring(5, 2), (double)r.Ondalik("t"))).ToList();
        // Excel rows hold the item name and the raw decimal amount, unformatted, in the same order
        // as the breakdown table.
        var excel = kirilim.Select(k => (IReadOnlyList<object?>)new object?[] { k.Ad, k.Tutar }).ToList();
        // The breakdown table's share column uses Y against the total, which shows a dash when the
        // total is 0. The daily chart card is passed as null when no day has sessions.
        return Ui.Dikey(16,
            Filtre(b, bas, bit, Excel(app, "gelir", "Gelir", ["Kalem", "Tutar"], excel)),
            Ui.DengeliIzgara(new UIElement[]
            {
                Ui.Istatistik("Toplam gelir", Tr.ParaBicim(toplamGelir), "para", "yesil", "KDV dahil"),
                Ui.Istatistik("Bireysel / kurumsal", Tr.ParaBicim(bireysel), "kullanici", "mavi", "Kurumsal " + Tr.ParaBicim(kurumsal)),
                Ui.Istatistik("Fişek brüt kârı", Tr.ParaBicim(brutKar), "artis", brutKar >= 0 ? "yesil" : "kirmizi", "Satış " + Tr.ParaBicim(fisek["satis"]) + " − alış " + Tr.ParaBicim(fisek["maliyet"])),
                Ui.Istatistik("Tahsilat", Tr.ParaBicim(tahsilat.Sum(t => t.Ondalik("t"))), "cuzdan", "mor"),
            }, 4, 16, 200),
            Ui.Izgara(new UIElement[]
            {
                Ui.Kart(Ui.Tablo(new[]
                    {
                        new TabloSutunu("Kalem", false, "*", 0, false), new TabloSutunu("Tutar", true, "Auto", 0, false),
                        new TabloSutunu("Pay", true, "Auto", 0, false),
                    }, T(kirilim.Select(k => new object?[] { k.Ad, Tr.ParaBicim(k.Tutar), Y(k.Tutar, toplamGelir) })),
                    new object?[] { "Toplam", Tr.ParaBicim(toplamGelir), "%100" }, null, "Kayıt bulunamadı.", true, null, false),
                    "Gelir kırılımı"),
                Ui.Kart(tahsilat.Count > 0 ? Ui.HalkaGrafik(tahsilat.Select(t => (app.Goster("tahsilat", "odeme_yontemi", t["odeme_yontemi"]), (double)t.Ondalik("t"))),
                    Tr.ParaBicim(tahsilat.Sum(t => t.Ondalik("t"))), "tahsilat", 140, "para", true) : Ui.Bos("Tahsilat yok.", "para"), "Ödeme yöntemine göre tahsilat"),
            }, 2, 16, 360),
            gunluk.Count > 0 ? Ui.Kart(Ui.AlanGrafik(gunluk, "para", 200, "ana", false, null), "Günlük seans cirosu") : null);
    }

    /// <summary>
    /// Atıcı ziyaret analizi ve 60 gündür gelmeyenlere geri çağırma.
    /// WhatsApp bağlantısı yalnız iletişim izni olan kayıtlara sunulur.
    /// </summary>
    public static object AticiZiyaret(Uygulama app, SayfaBaglami b)
    {
        // One flag hides spend in both the table (dash) and the Excel rows (null).
        var para = Pk.ParaGorur(app);
        // One row per non-anonymous shooter. The LEFT JOIN keeps shooters with no closed session,
        // and COALESCE turns their spend and average cartridge count into 0. Only sessions with
        // durum 'kapali' count toward spend and the average.
        var tumu = app.Db.Satirlar(
            "SELECT a.`id`, a.`ad`, a.`soyad`, a.`telefon`, a.`acik_riza_iletisim`, a.`son_ziyaret`, a.`ziyaret_sayisi`, " +
            "COALESCE(SUM(s.`toplam`),0) AS `harcama`, COALESCE(AVG(s.`kullanilan_fisek`),0) AS `ort` " +
            "FROM `atici` a LEFT JOIN `atis_seans` s ON s.`atici_id` = a.`id` AND s.`durum` = 'kapali' " +
            "WHERE COALESCE(a.`anonim`,0) = 0 GROUP BY a.`id` ORDER BY a.`ziyaret_sayisi` DESC, `harcama` DESC");
        // The table and its export show the first 60 rows of the visit-then-spend ordering, while
        // the lapsed list below is taken from all rows.
        var satirlar = tumu.Take(60).ToList();
        // The cutoff is compared below as text against son_ziyaret, which relies on both being in
        // the same sortable date form.
        var sinir = Pk.GunOnce(60);
        // A shooter is lapsed when they have at least one visit and their last visit sorts before
        // the cutoff by ordinal comparison. Shooters with zero visits are left out whatever
        // son_ziyaret holds.
        var gelmeyenler = tumu.Where(r => r.Tam("ziyaret_sayisi") > 0 && string.CompareOrdinal(r.Metin("son_ziyaret"), sinir) < 0).ToList();
        // Average cartridges are rounded to whole numbers. Spend is written only with money
        // permission, otherwise null.
        var excel = satirlar.Select(r => (IReadOnlyList<object?>)new object?[] { r.Metin("ad") + " " + r.Metin("soyad"), r.Tam("ziyaret_sayisi"), Tr.TarihBicim(r["son_ziyaret"]), para ? r.Ondalik("harcama") : null, Pk.Yuvarla(r.Ondalik("ort"), 0) }).ToList();
        // The active-shooter tile counts distinct shooters with closed sessions in the last 90
        // days. The average-visit tile averages only the 60 listed rows and shows 0 when there are
        // none.
        return Ui.Dikey(16,
            Ui.DengeliIzgara(new UIElement[]
            {
                Ui.Istatistik("Aktif atıcı (90 gün)", app.Db.DegerTam("SELECT COUNT(DISTINCT `atici_id`) FROM `atis_seans` WHERE `tarih` >= ? AND `durum` = 'kapali'", Pk.GunOnce(90)).ToString(Pk.Inv), "kullanicilar", "mavi"),
                Ui.Istatistik("Ort. ziyaret", Tr.SayiKisa(satirlar.Count > 0 ? (decimal)satirlar.Average(r => r.Tam("ziyaret_sayisi")) : 0m), "hedef", "yesil"),
                Ui.Istatistik("60 gündür gelmeyen", gelmeyenler.Count.ToString(Pk.Inv), "saat", "turuncu", gelmeyenler.Count(r => r.Bool("acik_riza_iletisim")) + " iletişim izinli"),
                Ui.Istatistik("Yeni atıcı (30 gün)", app.Db.DegerTam("SELECT COUNT(*) FROM `atici` WHERE substr(`olusturma`,1,10) >= ?", Pk.GunOnce(30)).ToString(Pk.Inv), "kullanici_ekle", "mor"),
            }, 4, 16, 200),
            Ui.Kart(Ui.Tablo(new[]
                {
                    new TabloSutunu("Atıcı", false, "*", 0, false), new TabloSutunu("Ziyaret", true, "Auto", 0, false),
                    new TabloSutunu("Son ziyaret", false, "Auto", 0, false), new TabloSutunu("Harcama", true, "Auto", 0, false),
                    new TabloSutunu("Ort. fişek", true, "Auto", 0, false),
                }, T(satirlar.Select(r => new object?[] { r.Metin("ad") + " " + r.Metin("soyad"), Tr.SayiBicim(r["ziyaret_sayisi"]), Tr.TarihBicim(r["son_ziyaret"]),
                    para ? Tr.ParaBicim(r["harcama"]) : "—", Tr.SayiBicim(Pk.Yuvarla(r.Ondalik("ort"), 0)) })),
                null, i => Gezgin.Ac("atici", satirlar[i].Tam("id")), "Kayıt bulunamadı.", true, null, true), "Ziyaret sıralaması",
                Excel(app, "atici-ziyaret", "Atıcı ziyaret", ["Atıcı", "Ziyaret", "Son ziyaret", "Harcama", "Ort. fişek"], excel)),
            Ui.Kart(Ui.Tablo(new[]
                {
                    new TabloSutunu("Atıcı", false, "*", 0, false), new TabloSutunu("Son ziyaret", false, "Auto", 0, false),
                    new TabloSutunu("İletişim", false, "Auto", 0, false),
                }, T(gelmeyenler.Select(r =>
                {
                    // Each lapsed row loads the full shooter record, one lookup per row, so that
                    // Pk.WhatsApp can decide whether a link is offered.
                    var atici = app.Bul("atici", r.Tam("id"));
                    // When Pk.WhatsApp returns null, the row shows a 'no permission' badge instead
                    // of a button. The message takes the firma_adi setting, falling back to the
                    // given text.
                    var wa = Pk.WhatsApp(atici, r.Metin("telefon"), "Merhaba " + r.Metin("ad") + ", sizi " + app.Ayar("firma_adi", "poligonumuzda") + " yeniden görmek isteriz. Bu hafta hat rezervasyonu için bize yazabilirsiniz.", false);
                    return new object?[] { r.Metin("ad") + " " + r.Metin("soyad"), Tr.TarihBicim(r["son_ziyaret"]),
                        wa != null ? Ui.Buton("WhatsApp", "basari", "whatsapp", () => Ileti.Baglanti(wa)) : Ui.Rozet("İzin yok", "gri", true) };
                })), null, null, "60 gündür gelmeyen atıcı yok.", true, null, false), "60 gündür gelmeyenler (yalnız iletişim izinlilere bağlantı)"));
    }

    // ---------------------------------------------------------------- Üyelik ve seans paketi bakiyesi

    /// <summary>
    /// Aktif ve dondurulmuş üyelikler, kalan seans/fişek ve ertelenmiş gelir (tahsil edilip henüz hizmeti
    /// verilmemiş kısmın karşılığı).
    /// </summary>
    public static object UyelikBakiye(Uygulama app, SayfaBaglami b)
    {
        // Statuses are refreshed before listing, so the aktif/donduruldu filter on the next line
        // sees the updated values; the two calls must stay in this order.
        Pk.UyelikDurumlariniGuncelle(app);
        // Sorted by end date, soonest first; the row click handler indexes this same list.
        var uyelikler = app.Listele("uyelik", new() { ["durum"] = new[] { "aktif", "donduruldu" } }, "bitis_tarihi ASC");
        var para = Pk.ParaGorur(app);
        // Deferred revenue for one membership, meaning the part of its price not yet served. It is
        // 0 when the package product is not found. Session packages use the ratio of sessions
        // left, and time-based memberships use the ratio of days left.
        decimal Ertelenmis(Kayit u)
        {
            if (Pk.Bul(app, "urun", u["paket_id"]) == null) return 0;
            if (u.Tam("seans_hakki") > 0)
                return Pk.Yuvarla(u.Ondalik("tutar") * u.Tam("kalan_seans") / Math.Max(1, u.Tam("seans_hakki")), 2);
            // Both ends are inclusive: start and end 29 days apart give 30 days. The result is
            // held at a minimum of 1 to avoid dividing by zero.
            var toplam = Math.Max(1, Tr.GunFarki(u["baslangic_tarihi"], u["bitis_tarihi"]) + 1);
            // Days left include today and are clamped to 0..toplam. An expired membership gives 0,
            // and one that has not started yet gives the full term.
            var kalan = Math.Clamp(Tr.GunFarki(Tr.Bugun(), u["bitis_tarihi"]) + 1, 0, toplam);
            // Example: price 600, 30-day term, 10 days left gives 200.00. Math.Min keeps the
            // result from exceeding the price.
            var kalanPay = u.Ondalik("tutar") * kalan / toplam;
            return Pk.Yuvarla(Math.Min(u.Ondalik("tutar"), kalanPay), 2);
        }
        // Session balance shows "Sınırsız" when there is no session allowance, and cartridges show
        // a dash when there is no cartridge allowance. Unpaid and deferred amounts are masked
        // without money permission.
        var satirlar = uyelikler.Select(u => new object?[]
        {
            Ui.IkiSatir(app.GorunumAdi("atici", u.Tam("atici_id")), u.Metin("uyelik_no")),
            app.GorunumAdi("urun", u.Tam("paket_id")), Tr.TarihBicim(u["bitis_tarihi"]),
            u.Tam("seans_hakki") > 0 ? Tr.SayiBicim(u["kalan_seans"]) + " / " + Tr.SayiBicim(u["seans_hakki"]) : "Sınırsız",
            u.Tam("fisek_hakki") > 0 ? Tr.SayiBicim(u["kalan_fisek"]) + " / " + Tr.SayiBicim(u["fisek_hakki"]) : "—",
            para ? Tr.ParaBicim(u["kalan_tutar"]) : "—", para ? Tr.ParaBicim(Ertelenmis(u)) : "—",
            Ui.SecimRozeti(app, "uyelik", "durum", u["durum"]),
        }).ToList();
        // The 7-day tile counts every listed membership whose end date is 7 or fewer days away,
        // including ones already past (negative difference). Ertelenmis runs again here for the
        // deferred-revenue total.
        return Ui.Dikey(16,
            Ui.DengeliIzgara(new UIElement[]
            {
                Ui.Istatistik("Aktif üyelik", uyelikler.Count(u => u.Metin("durum") == "aktif").ToString(Pk.Inv), "kart", "mavi", uyelikler.Count(u => u.Metin("durum") == "donduruldu") + " dondurulmuş"),
                Ui.Istatistik("7 günde biten", uyelikler.Count(u => Tr.GunFarki(Tr.Bugun(), u["bitis_tarihi"]) <= 7).ToString(Pk.Inv), "saat", "sari"),
                Ui.Istatistik("Tahsil edilmemiş", para ? Tr.ParaBicim(uyelikler.Sum(u => u.Ondalik("kalan_tutar"))) : "—", "para", "kirmizi"),
                Ui.Istatistik("Ertelenmiş gelir", para ? Tr.ParaBicim(uyelikler.Sum(u => Ertelenmis(u))) : "—", "arsiv", "mor", "Kullanılmamış hakların karşılığı"),
            }, 4, 16, 200),
            Ui.Kart(Ui.Tablo(new[]
                {
                    new TabloSutunu("Üye", false, "1.3*", 0, false), new TabloSutunu("Paket", false, "*", 0, false),
                    new TabloSutunu("Bitiş", false, "Auto", 0, false), new TabloSutunu("Seans", true, "Auto", 0, false),
                    new TabloSutunu("Fişek", true, "Auto", 0, false), new TabloSutunu("Tahsil edilmemiş", true, "Auto", 0, false),
                    new TabloSutunu("Ertelenmiş", true, "Auto", 0, false), new TabloSutunu("Durum", false, "Auto", 0, false),
                }, T(satirlar), null, i => Gezgin.Ac("uyelik", uyelikler[i].Id), "Aktif üyelik yok.", true, null, true), "Aktif üyelik ve paketler",
                null, "Ertelenmiş gelir: seans paketinde kalan seans oranı, süreli üyelikte kalan gün oranı"));
    }

    // ---------------------------------------------------------------- Kurs ve sertifika

    public static object KursSertifika(Uygulama app, SayfaBaglami b)
    {
        // Cancelled courses are excluded. The Kosul keys carry the operator inside the key text.
        var filtre = new Kosul { ["durum !="] = "iptal" };
        // A logged-in instructor sees only courses whose egitmen_id is among their own staff ids;
        // an array value is passed as the filter.
        if (app.Kimlik.Kullanici != null && app.Kimlik.Rol == "egitmen") filtre["egitmen_id"] = Pk.OturumPersonelleri(app).ToArray();
        var kurslar = app.Listele("kurs", filtre, "baslangic_tarihi DESC");
        var satirlar = new List<IEnumerable<object?>>();
        var sertifikaSatir = new List<IEnumerable<object?>>();
        foreach (var k in kurslar)
        {
            // Participants are loaded with one query per course.
            var katilimcilar = app.Kalemler("kurs", k.Id);
            // Participants with sonuc 'ayrildi' are left out of attendance, score and success
            // figures. Since sonuc holds a single value, a participant who left is never counted
            // as successful, so basarili never exceeds etkin.Count.
            var etkin = katilimcilar.Where(x => x.Metin("sonuc") != "ayrildi").ToList();
            var basarili = katilimcilar.Count(x => x.Metin("sonuc") == "basarili");
            // Attendance is averaged over active participants, and the score only over those who
            // have one. Success uses Y, so 6 successful out of 8 active shows %75.
            satirlar.Add(new object?[]
            {
                Ui.IkiSatir(k.Metin("ad"), k.Metin("kurs_no") + " · " + app.Goster("kurs", "kurs_turu", k["kurs_turu"])),
                Cevir.Bos(k["kurum_id"]) ? "Bireysel" : app.GorunumAdi("kurum", k.Tam("kurum_id")), Tr.TarihBicim(k["baslangic_tarihi"]),
                etkin.Count + " / " + k.Tam("kontenjan"), etkin.Count > 0 ? "%" + Tr.SayiKisa(etkin.Average(x => x.Ondalik("devam_yuzde"))) : "—",
                etkin.Count(x => !Cevir.Bos(x["atis_puani"])) > 0 ? Tr.SayiKisa((decimal)etkin.Where(x => !Cevir.Bos(x["atis_puani"])).Average(x => x.Tam("atis_puani")), 1) : "—",
                etkin.Count > 0 ? Y(basarili, etkin.Count) : "—", Ui.SecimRozeti(app, "kurs", "durum", k["durum"]),
            });
            // Certificates are listed for every participant with a certificate number, including
            // those who left.
            foreach (var s in katilimcilar.Where(x => !Cevir.Bos(x["sertifika_no"])))
                sertifikaSatir.Add(new object?[] { s.Metin("sertifika_no"), Tr.TarihBicim(s["sertifika_tarihi"]), app.GorunumAdi("atici", s.Tam("atici_id")), k.Metin("ad"),
                    Cevir.Bos(k["kurum_id"]) ? "—" : app.GorunumAdi("kurum", k.Tam("kurum_id")) });
        }
        // The participant and revenue tiles sum the stored katilimci_sayisi and toplam_gelir
        // columns of each course, not the participant rows loaded above.
        return Ui.Dikey(16,
            Ui.DengeliIzgara(new UIElement[]
            {
                Ui.Istatistik("Kurs", kurslar.Count.ToString(Pk.Inv), "kep", "mavi", kurslar.Count(k => !Cevir.Bos(k["kurum_id"])) + " kurumsal"),
                Ui.Istatistik("Katılımcı", kurslar.Sum(k => k.Tam("katilimci_sayisi")).ToString(Pk.Inv), "kullanicilar", "mor"),
                Ui.Istatistik("Sertifika", sertifikaSatir.Count.ToString(Pk.Inv), "sertifika", "yesil"),
                Ui.Istatistik("Kurs geliri", Pk.ParaGorur(app) ? Tr.ParaBicim(kurslar.Sum(k => k.Ondalik("toplam_gelir"))) : "—", "para", "turuncu"),
            }, 4, 16, 200),
            Ui.Kart(Ui.Tablo(new[]
                {
                    new TabloSutunu("Kurs", false, "1.6*", 0, false), new TabloSutunu("Kurum", false, "*", 0, false),
                    new TabloSutunu("Başlangıç", false, "Auto", 0, false), new TabloSutunu("Katılımcı", true, "Auto", 0, false),
                    new TabloSutunu("Devam", true, "Auto", 0, false), new TabloSutunu("Ort. atış", true, "Auto", 0, false),
                    new TabloSutunu("Başarı", true, "Auto", 0, false), new TabloSutunu("Durum", false, "Auto", 0, false),
                }, satirlar, null, i => Gezgin.Ac("kurs", kurslar[i].Id), "Kurs yok.", true, null, true), "Kurslar"),
            Ui.Kart(Ui.Tablo(new[]
                {
                    new TabloSutunu("Sertifika no", false, "Auto", 0, false), new TabloSutunu("Tarih", false, "Auto", 0, false),
                    new TabloSutunu("Katılımcı", false, "*", 0, false), new TabloSutunu("Kurs", false, "*", 0, false),
                    new TabloSutunu("Kurum", false, "*", 0, false),
                }, sertifikaSatir, null, null, "Verilen sertifika yok.", true, null, true), "Verilen sertifikalar"));
    }

    // ---------------------------------------------------------------- Eğitmen performansı

    /// <summary>Gözetimli seans süresinden ders saati, kurs başarı oranı, ders ücreti ve prim.</summary>
    public static object EgitmenPerformans(Uygulama app, SayfaBaglami b)
    {
        // Default period of 30 days; sessions and courses are both filtered by it below.
        var (bas, bit) = Donem(b);
        // Staff with gorev 'egitmen'. A logged-in instructor is narrowed to their own staff ids.
        var filtre = new Kosul { ["gorev"] = "egitmen" };
        if (app.Kimlik.Kullanici != null && app.Kimlik.Rol == "egitmen") filtre["id"] = Pk.OturumPersonelleri(app).ToArray();
        // Money columns depend on the muhasebe or egitmen role rather than on Pk.ParaGorur.
        var para = Pk.Rol(app, "muhasebe", "egitmen");
        var egitmenler = app.Listele("personel", filtre, "ad_soyad ASC");
        var satirlar = new List<IEnumerable<object?>>();
        var excel = new List<IReadOnlyList<object?>>();
        foreach (var e in egitmenler)
        {
            // Supervised time is the sum of sure_dk over closed sessions where this person is
            // egitmen_id within the period.
            var seans = app.Db.Satir("SELECT COUNT(*) AS `n`, COALESCE(SUM(`sure_dk`),0) AS `dk` FROM `atis_seans` WHERE `egitmen_id` = ? AND `durum` = 'kapali' AND `tarih` >= ? AND `tarih` <= ?", e.Id, bas, bit);
            // Courses started in the period and not cancelled. COUNT(c.id) ignores the null rows
            // the LEFT JOIN produces for courses without participants, so such courses add to kurs
            // but not to kat.
            var kurs = app.Db.Satir(
                "SELECT COUNT(DISTINCT k.`id`) AS `kurs`, COUNT(c.`id`) AS `kat`, SUM(CASE WHEN c.`sonuc` = 'basarili' THEN 1 ELSE 0 END) AS `bas`, COALESCE(SUM(c.`ucret`),0) AS `gelir` " +
                "FROM `kurs` k LEFT JOIN `kurs_katilimci` c ON c.`kurs_id` = k.`id` WHERE k.`egitmen_id` = ? AND k.`durum` != 'iptal' AND k.`baslangic_tarihi` >= ? AND k.`baslangic_tarihi` <= ?", e.Id, bas, bit);
            // Minutes become hours rounded to one decimal, and the fee uses the rounded hours.
            // Example: 90 minutes gives 1.5 hours, and at an hourly rate of 200 that is 300.00.
            var saat = Pk.Yuvarla(seans.Ondalik("dk") / 60m, 1);
            var ders = Pk.Yuvarla(saat * e.Ondalik("saatlik_ders_ucreti"), 2);
            // Bonus is course fee revenue times the percentage over 100. Example: 5000 at 10 gives
            // 500.00.
            var prim = Pk.Yuvarla(kurs.Ondalik("gelir") * e.Ondalik("prim_yuzde") / 100m, 2);
            // The document line shows the end date when Pk.EgitmenBelgeBitis returns a string,
            // otherwise "Belge yok".
            satirlar.Add(new object?[]
            {
                Ui.IkiSatir(e.Metin("ad_soyad"), (Pk.EgitmenBelgeBitis(app, e.Id) is string eb ? "Belge " + Tr.TarihBicim(eb) : "Belge yok")),
                Tr.SayiBicim(seans["n"]), Tr.SayiKisa(saat), Tr.SayiBicim(kurs["kurs"]), Tr.SayiBicim(kurs["kat"]),
                kurs.Tam("kat") > 0 ? Y(kurs.Tam("bas"), kurs.Tam("kat")) : "—",
                para ? Tr.ParaBicim(ders) : "—", para ? Tr.ParaBicim(prim) : "—",
            });
            // The Excel row keeps raw numbers in header order, with null money cells when
            // permission is missing.
            excel.Add(new object?[] { e.Metin("ad_soyad"), seans.Tam("n"), saat, kurs.Tam("kurs"), kurs.Tam("kat"), kurs.Tam("bas"),
                para ? ders : null, para ? prim : null });
        }
        return Ui.Dikey(16,
            Filtre(b, bas, bit, Excel(app, "egitmen-performans", "Eğitmen", ["Eğitmen", "Gözetimli seans", "Ders saati", "Kurs", "Katılımcı", "Başarılı", "Ders ücreti", "Prim"], excel)),
            Ui.Kart(Ui.Tablo(new[]
                {
                    new TabloSutunu("Eğitmen", false, "1.5*", 0, false), new TabloSutunu("Seans", true, "Auto", 0, false),
                    new TabloSutunu("Ders saati", true, "Auto", 0, false), new TabloSutunu("Kurs", true, "Auto", 0, false),
                    new TabloSutunu("Katılımcı", true, "Auto", 0, false), new TabloSutunu("Başarı", true, "Auto", 0, false),
                    new TabloSutunu("Ders ücreti", true, "Auto", 0, false), new TabloSutunu("Prim", true, "Auto", 0, false),
                }, satirlar, null, i => Gezgin.Ac("personel", egitmenler[i].Id), "Eğitmen yok.", true, null, true), "Eğitmen bazında",
                null, "Ders saati = gözetimli kapanmış seans süresi; ders ücreti = saat × saatlik ücret; prim = kurs geliri × prim oranı"));
    }

    // ---------------------------------------------------------------- e-Arşiv (toplu Excel)

    /// <summary>
    /// Faturası kesilecek tahsilatlar ve e-Arşiv aktarımı. Program GİB'e ya da özel entegratöre
    /// doğrudan bağlanmaz: aktarım dosyası Excel olarak verilir, entegratör portalına yüklenir,
    /// dönen numara burada işlenir. Durum 'kesilecek' tahsilatlara bakar; faturası kesilmişler
    /// onların 'fatura_durumu'ndan düşer.
    /// </summary>
    public static object FaturaAktarim(Uygulama app, SayfaBaglami b)
    {
        // Only the muhasebe role check is made here; any other role gets the warning.
        if (!Pk.Rol(app, "muhasebe")) return Ui.Uyari("e-Arşiv aktarımı yalnız muhasebe ve yöneticidedir.", "uyari");
        var (bas, bit) = Donem(b);
        // Collection tarih has a time part, so the upper bound is extended to 23:59:59 to keep the
        // whole last day.
        var bekleyen = app.Listele("tahsilat", new() { ["fatura_durumu"] = "kesilecek", ["tarih >="] = bas, ["tarih <="] = bit + " 23:59:59" }, "tarih ASC");
        // One entry per table row (checkbox, collection record, number box). It is filled while
        // rows are built and read by both buttons on click.
        var kutular = new List<(CheckBox Secim, Kayit Tahsilat, MetinAlani No)>();
        var satirlar = bekleyen.Select<Kayit, IEnumerable<object?>>(t =>
        {
            // Every row starts checked, so the export includes all rows unless the user unticks
            // some.
            var secim = new CheckBox { IsChecked = true, VerticalAlignment = VerticalAlignment.Center };
            var no = Ui.Metin(null, null, "Fatura / e-Arşiv no", false, null, null, 0);
            no.Width = 170;
            kutular.Add((secim, t, no));
            return new object?[] { secim, t.Metin("makbuz_no"), Tr.TarihSaatBicim(t["tarih"]),
                Ui.IkiSatir(Pk.Metin(t["fatura_unvan"]), Pk.Metin(t["fatura_vkn"])), app.Goster("tahsilat", "kaynak", t["kaynak"]),
                Tr.ParaBicim(t["tutar"]), app.Goster("tahsilat", "odeme_yontemi", t["odeme_yontemi"]), no };
        }).ToList();
        // KDV oranı sektör ayarından (varsayılan %20); tutar KDV dahil tutulduğundan matrah buradan ayrıştırılır.
        var kdv = app.SektorAyarOndalik("kdv_orani", 20m);
        var aktar = Ui.Buton("Aktarım dosyası (Excel)", "ikincil", "excel", () =>
        {
            // Only checked rows are exported, whether or not a number was typed for them.
            var secili = kutular.Where(x => x.Secim.IsChecked == true).Select(x => x.Tahsilat).ToList();
            if (secili.Count == 0) { app.Bildir("uyari", "Aktarılacak tahsilatı seçin."); return; }
            string[] baslik = ["Makbuz no", "Tarih", "Alıcı unvan", "VKN / TCKN", "Açıklama", "Matrah", "KDV oranı", "KDV", "Toplam", "Ödeme yöntemi"];
            var veri = secili.Select(t =>
            {
                var tutar = t.Ondalik("tutar");
                // Amounts are VAT-inclusive, so the base is tutar / (1 + rate/100) rounded to two
                // decimals, and VAT is the remainder, which keeps base plus VAT equal to tutar.
                // Example: 100.00 at 20 gives a base of 83.33 and VAT of 16.67.
                var matrah = Pk.Yuvarla(tutar / (1m + kdv / 100m), 2);
                return (IReadOnlyList<object?>)new object?[] { t.Metin("makbuz_no"), Tr.TarihBicim(t["tarih"]), t.Metin("fatura_unvan"),
                    t.Metin("fatura_vkn"), app.Goster("tahsilat", "kaynak", t["kaynak"]), matrah, kdv, tutar - matrah, tutar,
                    app.Goster("tahsilat", "odeme_yontemi", t["odeme_yontemi"]) };
            }).ToList();
            // The audit entry is written only when the export returns a path.
            var yol = DisaAktar.Tablo(app, "e-arsiv-aktarim-" + Tr.Bugun(), "e-Arşiv", baslik, veri);
            if (yol != null)
                app.KayitEkle("fatura_aktarim", "tahsilat", null, secili.Count + " tahsilat e-Arşiv aktarım dosyasına yazıldı");
        });
        var kesildi = Ui.Buton("Numarası girilenleri 'kesildi' yap", "ana", "onay", () =>
        {
            // Rows are chosen by a non-empty number box, regardless of the checkbox state.
            var girilen = kutular.Where(x => Pk.Metin(x.No.Deger).Length > 0).ToList();
            if (girilen.Count == 0) { app.Bildir("uyari", "Entegratörden dönen fatura numarasını girin."); return; }
            // All updates run inside one app.Db.Islem call wrapped by KayitIslemleri.Dene. Only on
            // success is the change announced and the page reloaded, after which marked rows drop
            // out of the 'kesilecek' filter.
            if (KayitIslemleri.Dene(app, () => app.Db.Islem(() =>
            {
                foreach (var (_, tahsilat, no) in girilen)
                    app.Kaydet("tahsilat", new Kayit { ["fatura_durumu"] = "kesildi", ["fatura_no"] = Pk.Metin(no.Deger) }, tahsilat.Id, null, null);
            })))
            { KayitIslemleri.Duyur("tahsilat", 0); app.Bildir("basari", girilen.Count + " tahsilat 'kesildi' işaretlendi."); b.Yenile(); }
        });
        // The number of pending collections appears in the card title, and both buttons sit in the
        // card header.
        return Ui.Dikey(16,
            Filtre(b, bas, bit),
            Ui.Uyari("Program GİB'e ya da özel entegratöre bağlanmaz: faturası kesilecek tahsilatlar Excel olarak alınır, entegratör portalına yüklenir; dönen fatura numarası burada işlenir. KDV oranı ve matrah mali müşavirle teyit edilmelidir.", "bilgi"),
            Ui.Kart(Ui.Tablo(new[]
                {
                    new TabloSutunu("", false, "34", 0, false), new TabloSutunu("Makbuz", false, "Auto", 0, false),
                    new TabloSutunu("Tarih", false, "Auto", 0, false), new TabloSutunu("Alıcı", false, "1.4*", 0, false),
                    new TabloSutunu("Kaynak", false, "Auto", 0, false), new TabloSutunu("Tutar", true, "Auto", 0, false),
                    new TabloSutunu("Ödeme", false, "Auto", 0, false), new TabloSutunu("Fatura no", false, "Auto", 0, false),
                }, satirlar, null, null, "Faturası kesilecek tahsilat yok.", true, null, true),
                "Faturası kesilecek tahsilatlar (" + bekleyen.Count + ")", Ui.Yatay(8, aktar, kesildi)));
    }
}
