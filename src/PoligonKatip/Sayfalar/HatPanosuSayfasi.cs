/*
 * Builds the live board page: a row of counters, one card per non-closed line listing its open
 * sessions, an optional detail card for the selected session, and a reservation card at the
 * bottom. Ciz reads the "seans" and "hat" page parameters, loads lines, open sessions and today's
 * reservations, and hands each line its own slice of sessions. Clicking a session writes its id
 * into b.Parametreler and calls b.Yenile, and the page is then rebuilt around that selection. In
 * the detail card, every action (edit counts, add ammo, add products, finish, take payment and
 * close) saves the session together with its whole item list through app.Kaydet, then announces
 * the change and re-renders. The page parameters are the only state shared between renders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CY.Arayuz;
using CY.Veri;

namespace PoligonKatip;

/// <summary>
/// Poligonda şu an: atış hatları ve seans işlemleri (aynı pencere:
/// seans detayı, fişek/ekipman/ürün satışı).
/// </summary>
public static partial class HatPanosuSayfasi
{
    /// <summary>
    /// Returns the named page parameter as a number only when its text is non-empty and numeric,
    /// otherwise 0, so a missing or malformed "seans" or "hat" value reads as "nothing selected".
    /// </summary>
    private static long Tam(SayfaBaglami b, string ad)
    {
        string s = Pk.Metin(b.Al(ad));
        return s is { Length: > 0 } && Cevir.SayisalMi(s) ? Cevir.Tam(s) : 0L;
    }

    public static object Ciz(Uygulama app, SayfaBaglami b)
    {
        long seansId = Tam(b, "seans");
        // An explicit "seans" parameter wins; only when it is absent and the page itself was
        // opened on an atis_seans record does that record's id become the selection.
        if (seansId == 0 && b.Varlik == "atis_seans" && b.Id is { } iid) seansId = iid;

        Kayit? seans = Pk.Bul(app, "atis_seans", seansId);
        long vurgu = Tam(b, "hat");
        // The parsed "gun" date, or today when missing or unparseable, only drives the reservation
        // card; the counters and line cards always use today's reservations.
        string gun = Alan.TarihCoz(Pk.Metin(b.Al("gun"))) ?? Tr.Bugun();

        // Lines that are inactive but not closed are still listed, so their cards can show a
        // status warning and badge.
        List<Kayit> hatlar = app.Listele("hat", new Kosul { ["durum !="] = "kapali" },
            "siralama ASC, hat_no ASC");
        // Open sessions for all lines, ordered by entry time; each line card later filters this
        // list by hat_id and keeps that order.
        List<Kayit> acik = app.Listele("atis_seans", new Kosul { ["durum"] = "acik" },
            "giris_saati ASC");
        // Ordered by start time so that FirstOrDefault, both in the counter and per line, yields
        // the next upcoming reservation.
        List<Kayit> rezBugun = app.Listele("rezervasyon",
            new Kosul { ["tarih"] = Tr.Bugun(), ["durum"] = new[] { "talep", "onayli" } },
            "baslangic_saati ASC");

        var kok = Ui.Dikey(16);

        // Counters: open sessions, with how many already have an exit time; active lines that
        // Pk.HattakiAcik reports as having no open session; pending reservations with the earliest
        // start time; and today's non-cancelled sessions whose central registration is not
        // "girildi". COALESCE makes a NULL status count as pending. Only the last tile is
        // clickable, and it opens the merkezi-kayit page.
        kok.Children.Add(Ui.DengeliIzgara([
            Ui.Istatistik("Şu an hatta", acik.Count.ToString(Pk.Inv), "hedef", "mavi",
                "Kasada bekleyen " + acik.Count(s => !Cevir.Bos(s["cikis_saati"])), null),
            Ui.Istatistik("Boş hat", hatlar.Count(h => h.Metin("durum") == "aktif"
                && Pk.HattakiAcik(app, h.Id) == 0).ToString(Pk.Inv), "izgara", "yesil",
                hatlar.Count + " hat"),
            Ui.Istatistik("Bekleyen rezervasyon", rezBugun.Count.ToString(Pk.Inv), "takvim",
                "mor", rezBugun.FirstOrDefault() is { } sr
                    ? "Sıradaki " + sr.Metin("baslangic_saati") : null),
            Ui.Istatistik("Merkezi kayıt bekleyen", app.Db.DegerTam(
                "SELECT COUNT(*) FROM `atis_seans` WHERE `tarih` = ? AND `durum` != 'iptal' "
                + "AND COALESCE(`merkezi_kayit_durumu`,'') != 'girildi'", Tr.Bugun())
                    .ToString(Pk.Inv), "liste", "sari", null,
                () => Gezgin.Sayfa("merkezi-kayit")),
        ], 4, 16, 200));

        // The detail card sits above the line grid and appears only when the selected id matched a
        // session.
        if (seans is not null) kok.Children.Add(SeansKarti(app, b, seans));

        // Tüm hatlar (boşlar dahil) aynı ızgarada.
        List<UIElement> kartlar = hatlar
            .Select(h => HatKarti(app, b, h,
                acik.Where(s => s.Tam("hat_id") == h.Id).ToList(),
                rezBugun.FirstOrDefault(r => r.Tam("hat_id") == h.Id),
                h.Id == vurgu || h.Id == seans?.Tam("hat_id")))
            .ToList();
        // With no lines defined, an empty state with an add-line button replaces the grid. Cards
        // are highlighted when their id equals the "hat" parameter or the selected session's line.
        kok.Children.Add(kartlar.Count == 0
            ? Ui.Bos("Atış hattı tanımlanmadı.", "izgara",
                Ui.Buton("Hat ekle", "ana", "ekle",
                    () => Gezgin.YeniKayit("hat")))
            : Ui.Izgara(kartlar, 3, 16, 280));

        // Appended last, so it always follows the line grid.
        kok.Children.Add(RezervasyonKarti(app, b, gun));
        return kok;
    }

    /// <summary>Bir hattın kartı: o hattaki açık seanslar ve karşılama girişi.</summary>
    private static UIElement HatKarti(Uygulama app, SayfaBaglami b, Kayit h, List<Kayit> seanslar, Kayit? sonraki, bool vurgu)
    {
        // Capacity is clamped to at least 1, so a zero or missing kisi_kapasitesi still allows one
        // session and the badge never reads "/0". For example, a value of 0 gives capacity 1, and
        // one open session then shows "Dolu 1/1".
        long kapasite = Math.Max(1L, h.Tam("kisi_kapasitesi"));
        var icerik = Ui.Dikey(8);

        // A non-active line shows its status as a warning; sessions still open on it are listed
        // below anyway. "Boş" text appears only for an active line with no sessions.
        if (h.Metin("durum") != "aktif")
            icerik.Children.Add(Ui.Uyari("Hat " + app.Goster("hat", "durum", h["durum"])
                .ToLowerInvariant() + ".", "uyari"));
        else if (seanslar.Count == 0)
            icerik.Children.Add(Ui.Yazi("Boş", true, 13, false, true));

        foreach (Kayit s in seanslar)
        {
            // Elapsed minutes are now minus the session date plus the Pk.Dakika value of the entry
            // time, with a missing entry time counting as 0. For example, if that value is 570 on
            // today's date and it is now 11:00, dk is 90. The session date must parse, because the
            // result is dereferenced with !.
            int dk = (int)(Saat.Simdi
                - Cevir.Tarih(s.Metin("tarih"))!.Value.AddMinutes(Pk.Dakika(s["giris_saati"]).GetValueOrDefault()))
                .TotalMinutes;
            // An exit time already set means shooting is over and the session is waiting at the
            // till.
            bool kasada = !Cevir.Bos(s["cikis_saati"]);
            // The overrun limit is azami_seans_saat hours, defaulting to 4, so more than 240
            // minutes marks the row red. A session at the till is shown yellow even when it is
            // also over the limit.
            bool asim = dk > Pk.AyarTam(app, "azami_seans_saat", 4) * 60;
            long alinan = s.Tam("satin_alinan_fisek");
            // Elapsed time is clamped at 0, so an entry time in the future shows "0 dk". Both the
            // row and its button select the session through Sec; only the button label and style
            // differ.
            UIElement satir = Ui.ListeOgesi(app.GorunumAdi("atici", s.Tam("atici_id")),
                s.Metin("giris_saati") + " · " + (kasada ? "atış bitti, kasada"
                    : Math.Max(0, dk) + " dk") + " · " + Pk.SilahOzeti(app, s)
                + (alinan > 0 ? " · " + alinan + " fişek" : ""),
                kasada ? "sari" : asim ? "kirmizi" : "ana",
                Ui.Buton(kasada ? "Kasa" : "Kapat", kasada ? "ana" : "ikincil", "onay",
                    () => Sec(b, s.Id)),
                () => Sec(b, s.Id));
            icerik.Children.Add(satir);
        }

        // Hint for the line's next reservation today, taken from the start-time ordered list.
        if (sonraki is not null)
            icerik.Children.Add(Ui.Ipucu("Sıradaki rezervasyon " + sonraki.Metin("baslangic_saati")
                + " · " + sonraki.Metin("iletisim_adi")));

        // The open-session button requires an active line below capacity and the resepsiyon role.
        // It passes the line id to the karsilama page.
        if (h.Metin("durum") == "aktif" && seanslar.Count < kapasite
            && Pk.Rol(app, "resepsiyon"))
            icerik.Children.Add(Ui.Buton("Karşılama / seans aç", "hayalet", "giris",
                () => Gezgin.Sayfa("karsilama", new { hat = h.Id })));

        // Badge precedence: a non-active status, then full (count at or above capacity), then a
        // count, then empty.
        UIElement durumSimge = h.Metin("durum") != "aktif"
            ? Ui.Rozet(app.Goster("hat", "durum", h["durum"]), "turuncu", true)
            : seanslar.Count >= kapasite
                ? Ui.Rozet("Dolu " + seanslar.Count + "/" + kapasite, "kirmizi", true)
                : seanslar.Count > 0
                    ? Ui.Rozet(seanslar.Count + "/" + kapasite, "mavi", true)
                    : Ui.Rozet("Boş", "yesil", true);

        Border kart = Ui.Kart(icerik,
            h.Metin("hat_no") + " · " + Pk.Metin(h["ad"]),
            durumSimge,
            app.Goster("hat", "hat_tipi", h["hat_tipi"])
                + (h.Tam("mesafe_m") > 0 ? " · " + h.Tam("mesafe_m") + " m" : ""));
        // SetResourceReference binds the border to the AccentBrush resource dynamically, so the
        // highlight follows resource changes.
        if (vurgu) kart.SetResourceReference(Border.BorderBrushProperty, "AccentBrush");
        return kart;
    }

    /// <summary>
    /// The id is stored as invariant-culture text and read back by Tam on the next render that
    /// Yenile triggers.
    /// </summary>
    private static void Sec(SayfaBaglami b, long seansId)
    {
        b.Parametreler["seans"] = seansId.ToString(Pk.Inv);
        b.Yenile();
    }

    /// <summary>
    /// Seans işlemleri: kalemler, ek fişek/ekipman satışı ve kapanış aynı kartta
    /// (seans no başlığı + "Seans kartı").
    /// </summary>
    private static UIElement SeansKarti(Uygulama app, SayfaBaglami b, Kayit s)
    {
        // This list is loaded once for display; saves rebuild the list from fresh data through
        // Girdi or a reload.
        List<Kayit> kalemler = app.Kalemler("atis_seans", s.Id);
        bool acik = s.Metin("durum") == "acik";
        // Editing needs an open session, write permission on atis_seans and no lock. It gates the
        // count inputs, the ammo and product adders, and the finish button.
        bool duzenlenebilir = acik && app.Kimlik.Izin("atis_seans", "yaz") && !s.Bool("kilitli");
        bool ucretGorur = Pk.ParaGorur(app);
        // The setting defaults to true (ammo may not leave), in which case no "Dışarı" input is
        // created and the column stays read-only.
        bool fisekDisariCikabilir = !Pk.AyarEvet(app, "poligon_fisegi_disari_cikamaz", true);

        // Fişek kalem kimliğine göre; aynı çap birden çok kez var olabilir.
        Dictionary<long, (SayiAlani? Iade, SayiAlani? Disari, SayiAlani? Kendi)> girdiler = new();

        List<IEnumerable<object?>> satirlar = [];
        const int enAzAdet = 1;
        foreach (Kayit k in kalemler)
        {
            string tur = k.Metin("kalem_turu");
            object? iade = Tr.SayiBicim(k["iade_adet"]);
            object? dis = Tr.SayiBicim(k["disari_cikan_adet"]);
            object? kull = Tr.SayiBicim(k["kullanilan_adet"]);
            // Only range ammo not granted by a membership gets inputs. The return input is built
            // with the purchased count as its last argument.
            if (duzenlenebilir && tur == "poligon_fisegi" && k.Metin("kaynak") != "uyelik")
            {
                SayiAlani iadeGirdi = Ui.Sayi(null, k.Tam("iade_adet"), 0, null, false, null, null, 0,
                    k.Tam("satin_alinan_adet"));
                iadeGirdi.Width = 90;
                SayiAlani? disariGirdi = null;
                if (fisekDisariCikabilir)
                {
                    disariGirdi = Ui.Sayi(null, k.Tam("disari_cikan_adet"), 0, null, false, null, null, 0);
                    disariGirdi.Width = 90;
                }
                iade = iadeGirdi;
                // When no outside input exists, the formatted stored value is kept in the cell.
                dis = disariGirdi ?? dis;
                // Inputs are keyed by item id, so two items of the same caliber keep separate
                // counts. Girdi reads them back when saving.
                girdiler[k.Id] = (iadeGirdi, disariGirdi, null);
            }
            else if (duzenlenebilir && tur == "kendi_fisegi")
            {
                SayiAlani kendiGirdi = Ui.Sayi(null, k.Tam("kullanilan_adet"), 0, null, false, null, null, enAzAdet);
                kendiGirdi.Width = 90;
                kull = kendiGirdi;
                girdiler[k.Id] = (null, null, kendiGirdi);
            }

            // The description has a source prefix for membership or course items, then the caliber
            // name and either the product or "(kendi fişeği)" when no product is set. Weapon
            // rentals name the weapon. Other types use the type's display name and product, and
            // only hat_ucreti adds its aciklama text.
            string aciklama = tur switch
            {
                "poligon_fisegi" or "kendi_fisegi" => (k.Metin("kaynak") == "uyelik"
                    ? "Üyelik hakkı · "
                    : k.Metin("kaynak") == "kurs"
                        ? "Kurs · " : "")
                    + Pk.CapAdi(app, k["cap"])
                    + (Cevir.Bos(k["urun_id"]) ? " (kendi fişeği)" : " · " + app.GorunumAdi("urun", k.Tam("urun_id"))),
                "silah_kirasi" => "Silah kirası · " + app.GorunumAdi("silah", k.Tam("silah_id")),
                _ => app.Goster("atis_seans_kalem", "kalem_turu", k["kalem_turu"])
                    + (Cevir.Bos(k["urun_id"]) ? "" : " · " + app.GorunumAdi("urun", k.Tam("urun_id")))
                      + ((Pk.Metin(k["aciklama"]) is { Length: > 0 } a && tur == "hat_ucreti") ? " · " + a : ""),
            };
            // The weapon sub-line is dropped for rentals, which already name it. Purchased, return
            // and outside counts show only for range ammo, the used count for both ammo types, and
            // the amount only for users allowed to see money.
            satirlar.Add(new object?[]
            {
                Ui.IkiSatir(aciklama, Cevir.Bos(k["silah_id"]) || tur == "silah_kirasi" ? null
                    : "Silah: " + app.GorunumAdi("silah", k.Tam("silah_id"))),
                FisekMi(tur) && tur != "kendi_fisegi" ? Tr.SayiBicim(k["satin_alinan_adet"]) : "—",
                FisekMi(tur) && tur != "kendi_fisegi" ? iade : "—",
                FisekMi(tur) && tur != "kendi_fisegi" ? dis : "—",
                FisekMi(tur) ? kull : "—",
                ucretGorur ? Tr.ParaBicim(k["tutar"]) : "—",
            });
        }

        // The totals footer exists only for money-visible users; its "Dışarı" cell is null.
        TabloGorunumu tablo = Ui.Tablo(
            [
                new("Kalem", false, "2*", 0, false),
                new("Satın alınan", true, "Auto", 0, false),
                new("İade", true, "Auto", 0, false),
                new("Dışarı", true, "Auto", 0, false),
                new("Kullanılan", true, "Auto", 0, false),
                new("Tutar", true, "Auto", 0, false),
            ],
            satirlar,
            ucretGorur ? new object?[] { "Toplam", Tr.SayiBicim(s["satin_alinan_fisek"]),
                Tr.SayiBicim(s["iade_fisek"]), null, Tr.SayiBicim(s["kullanilan_fisek"]), Tr.ParaBicim(s["ara_toplam"]) } : null,
            null, "Henüz kalem yok.", true, null, true);

        var govde = Ui.Dikey(12);
        govde.Children.Add(Ui.TanimListesi([
            ("Atıcı", app.GorunumAdi("atici", s.Tam("atici_id"))),
            ("Hat", app.GorunumAdi("hat", s.Tam("hat_id"))),
            ("Giriş", s.Metin("giris_saati")),
            ("Silah", Pk.SilahOzeti(app, s, kalemler)),
            ("Eğitmen", Cevir.Bos(s["egitmen_id"]) ? "—" : app.GorunumAdi("personel", s.Tam("egitmen_id"))),
            ("Üyelik / kurum", Cevir.Bos(s["uyelik_id"]) && Cevir.Bos(s["kurum_id"]) ? "—"
                : string.Join(" · ", new[] {
                    Cevir.Bos(s["uyelik_id"]) ? null : app.GorunumAdi("uyelik", s.Tam("uyelik_id")),
                    Cevir.Bos(s["kurum_id"]) ? null : app.GorunumAdi("kurum", s.Tam("kurum_id")),
                }.Where(x => x is not null))),
        ]));
        govde.Children.Add(tablo);

        // A session that is not open gets a read-only card: its status, plus exit time and
        // duration when "kapali", and print and close buttons. The early return keeps the adders
        // and the till section out.
        if (!acik)
        {
            govde.Children.Add(Ui.Uyari("Seans " + app.Goster("atis_seans", "durum", s["durum"])
                .ToLowerInvariant() + (s.Metin("durum") == "kapali"
                    ? " · çıkış " + s.Metin("cikis_saati") + " · " + Tr.SayiBicim(s["sure_dk"]) + " dk" : "")
                + ".", "bilgi"));
            govde.Children.Add(Ui.Yatay(8,
                Ui.Buton("Seans fişi", "ikincil", "yazdir", () => Gezgin.Yazdir("atis_seans", s.Id, "seans-fisi")),
                Ui.Buton("Kapat", "hayalet", "kapat", () => Kaldir(b))));
            return Ui.Kart(govde, s.Metin("seans_no"),
                Ui.SecimRozeti(app, "atis_seans", "durum", s["durum"]));
        }

        if (duzenlenebilir)
        {
            govde.Children.Add(EkFisek(app, b, s, kalemler));
            govde.Children.Add(EkUrun(app, b, s, kalemler));
        }

        // The exit time is prefilled with the current time when unset, so pressing finish records
        // "now" unless it is edited.
        MetinAlani cikis = Ui.Metin("Çıkış saati", Cevir.Bos(s["cikis_saati"]) ? Pk.SaatSimdi() : s.Metin("cikis_saati"),
            "SS:dd");
        cikis.Width = 120;
        SayiAlani skor = Ui.Sayi("Skor", s.TamVeyaNull("skor"), 0, null, false, null, null, 0);
        skor.Width = 110;
        govde.Children.Add(Ui.Yatay(10, cikis, skor));
        // Once an exit time exists the label switches to recalculation; both labels run the same
        // save.
        if (duzenlenebilir)
            govde.Children.Add(Ui.Yatay(8,
                Ui.Buton(Cevir.Bos(s["cikis_saati"]) ? "Atışı bitir ve hesapla" : "Yeniden hesapla",
                    "ikincil", "hesap", AtisiBitir),
                Ui.Buton("Vazgeç", "hayalet", "kapat", () => Kaldir(b))));

        // Atış bitince: tarife ve kalemlerle kasa düzeltilebilir, ödeme alınır, seans kapanır.
        if (ucretGorur && !Cevir.Bos(s["cikis_saati"]))
            govde.Children.Add(KasaBolumu(app, b, s, cikis, skor, () => Girdi()));
        else if (!ucretGorur && !Cevir.Bos(s["cikis_saati"]))
            govde.Children.Add(Ui.Uyari("Atış bitti; tahsilat ve kapanış resepsiyonda yapılır.", "bilgi"));

        // Header with the status badge and a link that opens the full session record.
        return Ui.Kart(govde, s.Metin("seans_no"),
            Ui.Yatay(8, Ui.SecimRozeti(app, "atis_seans", "durum", s["durum"]),
                Ui.Buton("Seans kartı", "hayalet", "dis_baglanti", () => Gezgin.Ac("atis_seans", s.Id))),
            "Seans işlemleri — iade adetlerini girip atışı bitirin, ardından tahsilatla kapatın");

        // One save writes the exit time, the score and the on-screen item counts. If
        // KayitIslemleri.Dene reports failure, the method returns without announcing or
        // refreshing, so the inputs keep what was typed.
        void AtisiBitir()
        {
            if (!KayitIslemleri.Dene(app, () => app.Kaydet("atis_seans",
                new Kayit { ["cikis_saati"] = cikis.Deger, ["skor"] = skor.Deger }, s.Id, Girdi())))
                return;
            KayitIslemleri.Duyur("atis_seans", s.Id);
            app.Bildir("basari", "Fişek iadeleri ve çıkış saati işlendi; hat ücreti hesaplandı.");
            b.Yenile();
        }

        // Kalemlerin kopyası, ekranda girilen adetlerle birlikte.
        List<Kayit> Girdi()
        {
            List<Kayit> girdi = [];
            // Items are reloaded at call time instead of reusing kalemler, so items added since
            // the render are included. seans_id is removed from each copy, and items without
            // inputs pass through unchanged.
            foreach (Kayit k in app.Kalemler("atis_seans", s.Id))
            {
                Kayit kopya = k.Kopya();
                kopya.Remove("seans_id");
                if (girdiler.TryGetValue(k.Id, out var satir))
                {
                    // An empty input counts as 0. The cast to long truncates any fraction, so 2.7
                    // becomes 2.
                    if (satir.Iade is not null) kopya["iade_adet"] = (long)(satir.Iade.Deger ?? 0);
                    if (satir.Disari is not null) kopya["disari_cikan_adet"] = (long)(satir.Disari.Deger ?? 0);
                    if (satir.Kendi is not null) kopya["kullanilan_adet"] = (long)(satir.Kendi.Deger ?? 0);
                }
                girdi.Add(kopya);
            }
            return girdi;
        }
    }

    /// <summary>
    /// True for both ammo kinds; the table uses it together with a check for kendi_fisegi to pick
    /// columns.
    /// </summary>
    private static bool FisekMi(string tur) => tur is "poligon_fisegi" or "kendi_fisegi";

    /// <summary>
    /// Clears the selection so the next render shows no detail card.
    /// </summary>
    private static void Kaldir(SayfaBaglami b)
    {
        b.Parametreler.Remove("seans");
        b.Yenile();
    }

    /// <summary>
    /// Ek fişek: hattın ve seanstaki silahların çapına uygun, stoklu poligon fişekleri;
    /// atıcının kendi silahı varsa kendi fişeği.
    /// </summary>
    private static UIElement EkFisek(Uygulama app, SayfaBaglami b, Kayit s, List<Kayit> kalemler)
    {
        const int varsayilanAdet = 50;
        const int enAzAdet = 1;

        // Hattın atabildiği çaplar; yalnızca bu çaplara uygun fişekler listelenir.
        HashSet<string> caplar = Pk.IzinliCaplar(Pk.Bul(app, "hat", s["hat_id"]));
        // Weapons come from items that carry a silah_id; ids that no longer resolve are dropped,
        // and duplicates are collapsed by id, keeping the first.
        List<Kayit> silahlar = kalemler.Where(k => !Cevir.Bos(k["silah_id"]))
            .Select(k => app.Bul("silah", k.Tam("silah_id"))).Where(x => x is not null)
            .Select(x => x!).GroupBy(x => x.Id).Select(g => g.First()).ToList();
        // Atıcının kendi silahı varsa onun çapı da listede görünür (kendi fişeği kalemi ayrıca eklenir).
        string kaynak = s.Metin("silah_kaynagi");
        // The shooter's own gun counts only when the weapon source is "kendi" or "her_ikisi".
        Kayit? asilah = kaynak is "kendi" or "her_ikisi" ? Pk.Bul(app, "atici_silah", s["atici_silah_id"]) : null;
        // Session calibers are the weapon calibers plus the own gun's caliber, restricted to what
        // the line allows. An own-gun caliber the line does not allow is dropped.
        HashSet<string> seansCaplari = silahlar.Select(x => x.Metin("cap"))
            .Concat(asilah is null ? Array.Empty<string>() : new[] { asilah.Metin("cap") })
            .Where(caplar.Contains).ToHashSet();
        // Active ammo products with stock above 0, narrowed to the session calibers. An empty
        // result shows the hint at the bottom of the section.
        List<Kayit> urunler = app.Listele("urun", new Kosul
        { ["tur"] = "fisek", ["aktif"] = 1, ["mevcut_stok >"] = 0 }, "cap ASC, ad ASC")
            .Where(u => seansCaplari.Contains(u.Metin("cap"))).ToList();

        SecimAlani sec = Ui.Secim(null, urunler.Select(u => new SecimOgesi(u.Id.ToString(Pk.Inv),
            Pk.CapAdi(app, u["cap"]) + " · " + u.Metin("ad") + " · stok " + Tr.SayiBicim(u["mevcut_stok"]))),
            null, "Ek poligon fişeği…");
        sec.Width = 340;
        SayiAlani adet = Ui.Sayi(null, varsayilanAdet, 0, null, false, null, null, enAzAdet);
        adet.Width = 90;
        Button ekle = Ui.Buton("Fişek ekle", "ikincil", "ekle", () =>
        {
            Kayit? u = Pk.Bul(app, "urun", Cevir.Tam(sec.SeciliDeger));
            // An empty selection or a count of 0 or less only warns and saves nothing.
            if (u is null || (adet.Deger ?? 0) <= 0) { app.Bildir("uyari", "Fişek ve adet seçin."); return; }
            // The new ammo is tied to the first session weapon of the same caliber, or to no
            // weapon when none matches.
            Kayit? silah = silahlar.FirstOrDefault(x => x.Metin("cap") == u.Metin("cap"));
            List<Kayit> sonuc = app.Kalemler("atis_seans", s.Id)
                .Select(k => { Kayit kk = k.Kopya(); kk.Remove("seans_id"); return kk; }).ToList();
            // Merge rule: an existing range-ammo item with the same product, the same weapon (0
            // when none) and a manual or empty source gets its purchased count raised. For
            // example, 50 plus 25 gives 75. Membership or course items are never merged into; a
            // new manual item is added instead.
            Kayit? mevcut = sonuc.FirstOrDefault(k => k.Metin("kalem_turu") == "poligon_fisegi"
                && k.Tam("urun_id") == u.Id && Cevir.Tam(k["silah_id"]) == (silah?.Id ?? 0L)
                && k.Metin("kaynak") is "elle" or "");
            if (mevcut is not null)
                mevcut["satin_alinan_adet"] = mevcut.Tam("satin_alinan_adet") + (long)adet.Deger!.Value;
            else
                sonuc.Add(new Kayit
                {
                    ["kalem_turu"] = "poligon_fisegi",
                    ["urun_id"] = u.Id,
                    ["cap"] = u["cap"],
                    ["silah_id"] = silah?.Id,
                    ["satin_alinan_adet"] = (long)adet.Deger!.Value,
                    ["iade_adet"] = 0,
                    ["disari_cikan_adet"] = 0,
                    ["birim_fiyat"] = u.Ondalik("satis_fiyati"),
                    ["kdv_orani"] = u.Ondalik("kdv_orani"),
                    ["kaynak"] = "elle",
                });
            // Like every save on this page, the whole current item list is sent. Only on success
            // is the change announced and the page re-rendered.
            if (KayitIslemleri.Dene(app, () => app.Kaydet("atis_seans", new Kayit(), s.Id, sonuc)))
            {
                KayitIslemleri.Duyur("atis_seans", s.Id);
                b.Yenile();
            }
        });
        var satir = new WrapPanel();
        foreach (UIElement oge in new UIElement[] { sec, adet, ekle })
        {
            if (oge is FrameworkElement fe) fe.Margin = new(0, 0, 8, 6);
            satir.Children.Add(oge);
        }
        // The own-ammo row appears only with an own gun. Each click adds a new zero-priced
        // kendi_fisegi item; these are never merged.
        if (asilah is not null)
        {
            SayiAlani kendiAdet = Ui.Sayi(null, null, 0, null, false, null, null, enAzAdet);
            kendiAdet.Width = 90;
            Button kendi = Ui.Buton("Kendi fişeği ekle", "hayalet", "ekle", () =>
            {
                if ((kendiAdet.Deger ?? 0) <= 0) { app.Bildir("uyari", "Kendi fişeğiyle atılan adedi girin."); return; }
                List<Kayit> sonuc = app.Kalemler("atis_seans", s.Id)
                    .Select(k => { Kayit kk = k.Kopya(); kk.Remove("seans_id"); return kk; }).ToList();
                sonuc.Add(new Kayit
                {
                    ["kalem_turu"] = "kendi_fisegi",
                    ["cap"] = asilah["cap"],
                    ["satin_alinan_adet"] = 0,
                    ["kullanilan_adet"] = (long)kendiAdet.Deger!.Value,
                    ["birim_fiyat"] = 0,
                    ["kaynak"] = "elle",
                    ["aciklama"] = "Atıcının kendi fişeği",
                });
                if (KayitIslemleri.Dene(app, () => app.Kaydet("atis_seans", new Kayit(), s.Id, sonuc)))
                {
                    KayitIslemleri.Duyur("atis_seans", s.Id);
                    b.Yenile();
                }
            });
            // The label, count and button share the row and are centered vertically against the
            // taller inputs.
            foreach (UIElement oge in new UIElement[]
                { Ui.Yazi(Pk.CapAdi(app, asilah["cap"]) + " kendi fişeği:", true, 13, false, false), kendiAdet, kendi })
            {
                if (oge is FrameworkElement fe)
                {
                    fe.Margin = new(0, 0, 8, 6);
                    fe.VerticalAlignment = VerticalAlignment.Center;
                }
                satir.Children.Add(oge);
            }
        }
        return Ui.Dikey(4, Ui.UstBaslik("Ek fişek"), satir,
            urunler.Count == 0 ? Ui.Ipucu("Seanstaki silahların çapına uygun, stoklu poligon fişeği yok.") : null);
    }

    /// <summary>Seansa ek ekipman, ürün, hedef veya hizmet kalemi.</summary>
    private static UIElement EkUrun(Uygulama app, SayfaBaglami b, Kayit s, List<Kayit> kalemler)
    {
        const int enAzMiktar = 1;
        // Unlike ammo, these products are not filtered by stock.
        List<Kayit> urunler = app.Listele("urun",
            new Kosul { ["tur"] = new[] { "kiralik_ekipman", "satis_urunu", "hedef_sarf", "hizmet" }, ["aktif"] = 1 },
            "tur ASC, ad ASC");
        SecimAlani sec = Ui.Secim(null, urunler.Select(u => new SecimOgesi(u.Id.ToString(Pk.Inv),
            u.Metin("ad") + (Pk.ParaGorur(app) ? " · " + Tr.ParaBicim(u["satis_fiyati"]) : ""))),
            null, "Ekipman / ürün / hizmet…");
        sec.Width = 340;
        SayiAlani miktar = Ui.Sayi(null, enAzMiktar, 0, null, false, null, null, enAzMiktar);
        miktar.Width = 90;
        Button ekle = Ui.Buton("Ekle", "ikincil", "ekle", () =>
        {
            // No selection returns silently, whereas EkFisek shows a warning.
            Kayit? u = Pk.Bul(app, "urun", Cevir.Tam(sec.SeciliDeger));
            if (u is null) return;
            List<Kayit> sonuc = app.Kalemler("atis_seans", s.Id)
                .Select(k => { Kayit kk = k.Kopya(); kk.Remove("seans_id"); return kk; }).ToList();
            // kiralik_ekipman maps to "ekipman" and hizmet to "hizmet"; satis_urunu and hedef_sarf
            // both become "urun". An empty quantity becomes 1.
            sonuc.Add(new Kayit
            {
                ["kalem_turu"] = u.Metin("tur") switch { "kiralik_ekipman" => "ekipman", "hizmet" => "hizmet", _ => "urun" },
                ["urun_id"] = u.Id,
                ["miktar"] = miktar.Deger ?? 1m,
                ["birim_fiyat"] = u.Ondalik("satis_fiyati"),
                ["kdv_orani"] = u.Ondalik("kdv_orani"),
                ["kaynak"] = "elle",
            });
            if (KayitIslemleri.Dene(app, () => app.Kaydet("atis_seans", new Kayit(), s.Id, sonuc)))
            {
                KayitIslemleri.Duyur("atis_seans", s.Id);
                b.Yenile();
            }
        });
        var satir = new WrapPanel();
        foreach (UIElement oge in new UIElement[] { sec, miktar, ekle })
        {
            if (oge is FrameworkElement fe) fe.Margin = new(0, 0, 8, 6);
            satir.Children.Add(oge);
        }
        return Ui.Dikey(4, Ui.UstBaslik("Ekipman ve ürün"), satir);
    }

    /// <summary>
    /// Seans kasası: toplamlar, tahsilat ve kapanış aynı pencerede. Kapanışta ekrandaki
    /// çıkış saati, skor ve kalem adetleri kaydedilip hesap yenilenir.
    /// </summary>
    private static UIElement KasaBolumu(Uygulama app, SayfaBaglami b, Kayit s, MetinAlani cikis, SayiAlani skor,
        Func<List<Kayit>> kalemler)
    {
        bool cari = s.Metin("odeme_durumu") == "cari";
        decimal kalan = s.Ondalik("kalan");
        // The payment field is prefilled with the remaining balance, or 0 when nothing is owed.
        ParaAlani tutar = Ui.Para("Tahsilat", kalan > 0 ? kalan : 0);
        tutar.Width = 160;
        SecimAlani yontem = Ui.Secim("Ödeme yöntemi", new[]
        {
            new SecimOgesi("nakit", "Nakit"),
            new SecimOgesi("kredi_karti", "Kredi kartı"),
            new SecimOgesi("havale_eft", "Havale / EFT"),
        }, "nakit");
        yontem.Width = 180;

        // All steps run inside app.Db.Islem in a fixed order: save the exit time, score and
        // counts, re-read the session, record the payment, then set the status to "kapali". A
        // thrown Hata stops the block before the status change, and Dene then returns false.
        void Kapat(bool tahsil)
        {
            long seansId = s.Id;
            if (!KayitIslemleri.Dene(app, () => app.Db.Islem(() =>
            {
                app.Kaydet("atis_seans", new Kayit { ["cikis_saati"] = cikis.Deger, ["skor"] = skor.Deger },
                    seansId, kalemler());
                // The session was just saved under this id, hence the !. Re-reading it gives the
                // remaining balance recalculated from the saved counts rather than the rendered
                // one.
                Kayit guncel = app.Bul("atis_seans", seansId)!;
                decimal tahsilTutari = tutar.Deger ?? 0;
                if (tahsil && tahsilTutari > 0)
                {
                    // A tolerance of 0.009 absorbs rounding. With 100.00 remaining, 100.005 passes
                    // and 100.01 is rejected.
                    if (tahsilTutari > guncel.Ondalik("kalan") + 0.009m)
                        throw new Hata("Tahsilat kalan tutarı (" + Tr.ParaBicim(guncel["kalan"]) + ") aşamaz.");
                    app.Kaydet("tahsilat", new Kayit
                    {
                        ["kaynak"] = "seans",
                        ["atis_seans_id"] = seansId,
                        ["tutar"] = tahsilTutari,
                        ["odeme_yontemi"] = yontem.SeciliDeger ?? "nakit",
                        ["tarih"] = Tr.Simdi(),
                    });
                }
                app.Kaydet("atis_seans", new Kayit { ["durum"] = "kapali" }, seansId);
            }))) return;

            KayitIslemleri.Duyur("atis_seans", seansId);
            // Payments are announced with id 0 because the new payment's id is not kept here.
            KayitIslemleri.Duyur("tahsilat", 0L);
            app.Bildir("basari", "Seans kapandı; kiralık silah iade alındı, sayaç güncellendi.");
            if (Ileti.Sor("Seans fişi yazdırılsın mı?", "Seans kapandı", "Yazdır", "Hayır"))
                Gezgin.Yazdir("atis_seans", seansId, "seans-fisi");
            // Kapanan seans artık aktif panoda/detayda seçili kalmasın.
            b.Parametreler.Remove("seans");
            b.Yenile();
        }

        var govde = Ui.Dikey(10, Ui.UstBaslik("Kasa"), Ui.TanimListesi(
        [
            ("Ara toplam", Tr.ParaBicim(s["ara_toplam"])),
            ("Ek indirim", Tr.ParaBicim(s["indirim_tutari"])),
            ("Toplam", Ui.Kalin(Tr.ParaBicim(s["toplam"]))),
            ("İçindeki KDV", Tr.ParaBicim(s["kdv_tutari"])),
            ("Ödenen", Tr.ParaBicim(s["odenen"])),
            ("Kalan", Ui.Kalin(Tr.ParaBicim(s["kalan"]))),
        ]));
        // For cari sessions the only button closes without recording a payment.
        if (cari)
        {
            govde.Children.Add(Ui.Uyari(app.GorunumAdi("kurum", s.Tam("kurum_id"))
                + " carisiyle çalışır: tutar kurum bakiyesine yazılır.", "bilgi"));
            govde.Children.Add(Ui.Buton("Kurum carisine yaz ve kapat", "ana", "onay",
                () => Kapat(false)));
        }
        else if (app.Kimlik.Izin("tahsilat", "yaz"))
        {
            // Users without payment write permission, outside cari, see only the totals and get no
            // close button.
            govde.Children.Add(Ui.Yatay(10, tutar, yontem));
            // The unpaid close button appears only when the session carries acik_hesap_onayi.
            govde.Children.Add(Ui.Yatay(8,
                Ui.Buton("Tahsil et ve kapat", "ana", "onay", () => Kapat(true)),
                s.Bool("acik_hesap_onayi") ? Ui.Buton("Ödenmeden kapat (onaylı)", "tehlike",
                    "kapat", () => Kapat(false)) : null));
        }
        return govde;
    }

}
