/*
 * Builds the ledger page, which shows either a weapon ledger or a caliber/ammunition ledger, plus
 * an inspection package card for certain roles. Ciz reads the filter values (ledger type, range
 * weapon, shooter weapon, start and end date) from the page parameters and normalizes them. It
 * then passes them to SilahBolumu or CapBolumu. Each section's filter controls write the chosen
 * values back into Parametreler and call Yenile, so a change redraws the page through Ciz instead
 * of updating controls in place. Both sections show a summary list, a table with a totals row and
 * PDF/Excel exports, and they mask shooter identity numbers unless KimlikGorur allows full
 * display.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using CY.Arayuz;
using CY.Veri;

namespace PoligonKatip;

/// <summary>Silah defteri ve çap/mühimmat defteri.</summary>
public static class DefterlerSayfasi
{
    /// <summary>
    /// Reads a page parameter as a whole number; a missing, empty or non-numeric value yields 0,
    /// which the callers treat as "nothing selected".
    /// </summary>
    private static long Tam(SayfaBaglami b, string ad)
    {
        var x = Pk.Metin(b.Al(ad));
        return x != null && x.Length > 0 && Cevir.SayisalMi(x) ? Cevir.Tam(x) : 0;
    }
    public static object Ciz(Uygulama app, SayfaBaglami b, string sabitTur)
    {
        // A non-null sabitTur fixes the ledger type and hides the switcher; otherwise the "tur"
        // parameter is used, and anything empty falls back to "silah".
        var tur = sabitTur ?? ((Pk.Metin(b.Al("tur")) is { Length: > 0 } x ? x : "silah"));
        long silahId = Tam(b, "silah");
        // With no explicit "silah" parameter, a page opened on a silah record uses that record's
        // Id as the selected weapon.
        if (silahId == 0 && b.Varlik == "silah" && b.Id is { } bid) silahId = bid;
        long asilahId = Tam(b, "asilah");
        var bas = Alan.TarihCoz(Pk.Metin(b.Al("bas"))) ?? Pk.GunOnce(30);
        var bit = Alan.TarihCoz(Pk.Metin(b.Al("bit"))) ?? Tr.Bugun();
        // Both dates are yyyy-MM-dd strings, so ordinal comparison matches date order; a reversed
        // range is swapped rather than rejected.
        if (string.CompareOrdinal(bit, bas) < 0) (bas, bit) = (bit, bas);

        var icerik = Ui.Dikey(16);
        // Each segment stores its type in the parameters and redraws, so the segment's selected
        // state is derived from tur on the next render.
        if (sabitTur == null)
            icerik.Children.Add(Ui.Segment([("Silah defteri", tur == "silah", () => { b.Parametreler["tur"] = "silah"; b.Yenile(); }),
                ("Çap / mühimmat defteri", tur == "cap", () => { b.Parametreler["tur"] = "cap"; b.Yenile(); })]));
        if (tur == "cap") icerik.Children.Add(CapBolumu(app, b, Pk.Metin(b.Al("cap")), bas, bit));
        else icerik.Children.Add(SilahBolumu(app, b, silahId, asilahId, bas, bit));
        // The inspection card is added only when Pk.Rol passes for one of the three listed roles.
        if (Pk.Rol(app, "depo_sorumlusu", "atis_sorumlusu", "muhasebe"))
            icerik.Children.Add(DenetimKarti(app, bas, bit));
        return icerik;
    }

    /// <summary>
    /// Lays out filter controls in a wrapping row; null entries are skipped so callers can pass
    /// optional controls.
    /// </summary>
    private static WrapPanel Cubuk(params UIElement?[] ogeler)
    {
        var p = new WrapPanel();
        foreach (var o in ogeler) if (o != null) { if (o is FrameworkElement f) f.Margin = new Thickness(0, 4, 10, 4); p.Children.Add(o); }
        return p;
    }
    /// <summary>
    /// Creates the two period pickers from the yyyy-MM-dd strings; ParseExact throws on any other
    /// format, which relies on Ciz having produced these values.
    /// </summary>
    private static (TarihAlani d1, TarihAlani d2) Donem(string bas, string bit)
    {
        var d1 = Ui.Tarih(null, DateTime.ParseExact(bas, "yyyy-MM-dd", Pk.Inv));
        d1.Width = 150;
        var d2 = Ui.Tarih(null, DateTime.ParseExact(bit, "yyyy-MM-dd", Pk.Inv));
        d2.Width = 150;
        return (d1, d2);
    }
    private static UIElement SilahBolumu(Uygulama app, SayfaBaglami b, long silahId, long asilahId, string bas, string bit)
    {
        var silahlar = app.Listele("silah", null, "envanter_no ASC");
        // When neither kind of weapon is selected, the first range weapon by inventory number is
        // preselected, so the ledger is not empty on first open.
        if (silahId == 0 && asilahId == 0 && silahlar.Count > 0) silahId = silahlar[0].Id;
        var sec = Ui.Secim(null, silahlar.Select(s => new SecimOgesi(s.Id.ToString(Pk.Inv),
            s.Metin("envanter_no") + " · " + s.Metin("marka") + " " + s.Metin("model") + " · " + s.Metin("seri_no"))),
            silahId > 0 ? silahId.ToString(Pk.Inv) : null, "Poligon silahı…"); sec.Width = 330;
        // Lists only shooter weapons referenced by at least one session, ordered by serial number;
        // the null-forgiving operator assumes every id returned still resolves through Bul.
        var aticiSilahlari = app.Db.Satirlar("SELECT `id` FROM `atici_silah` WHERE `id` IN (SELECT DISTINCT `atici_silah_id` FROM `atis_seans` WHERE `atici_silah_id` IS NOT NULL) ORDER BY `seri_no`")
            .Select(r => app.Bul("atici_silah", r.Tam("id"))!).ToList();
        var asec = Ui.Secim(null, aticiSilahlari.Select(s => new SecimOgesi(s.Id.ToString(Pk.Inv),
            s.Metin("seri_no") + " · " + s.Metin("marka") + " · " + app.GorunumAdi("atici", s.Tam("atici_id")))),
            asilahId > 0 ? asilahId.ToString(Pk.Inv) : null, "ya da atıcı silahı…"); asec.Width = 300;
        var (d1, d2) = Donem(bas, bit);
        // Choosing a range weapon clears the shooter weapon, and the next handler does the
        // reverse, so at most one of the two parameters is set. Dates come from the pickers,
        // falling back to the current period when a picker is empty.
        sec.Degisti += (_, _) => { b.Parametreler["silah"] = sec.SeciliDeger; b.Parametreler["asilah"] = null; b.Parametreler["bas"] = d1.Deger?.ToString("yyyy-MM-dd", Pk.Inv) ?? bas; b.Parametreler["bit"] = d2.Deger?.ToString("yyyy-MM-dd", Pk.Inv) ?? bit; b.Yenile(); };
        asec.Degisti += (_, _) => { b.Parametreler["asilah"] = asec.SeciliDeger; b.Parametreler["silah"] = null; b.Parametreler["bas"] = d1.Deger?.ToString("yyyy-MM-dd", Pk.Inv) ?? bas; b.Parametreler["bit"] = d2.Deger?.ToString("yyyy-MM-dd", Pk.Inv) ?? bit; b.Yenile(); };
        // Göster keeps whichever kind was active on this render: if a shooter weapon was being
        // shown, it re-applies the shooter selection and clears the range weapon.
        var filtre = Cubuk(sec, asec, d1, d2, Ui.Buton("Göster", "ikincil", "filtre", () =>
        { b.Parametreler["silah"] = asilahId > 0 ? null : sec.SeciliDeger; b.Parametreler["asilah"] = asilahId > 0 ? asec.SeciliDeger : null; b.Parametreler["bas"] = d1.Deger?.ToString("yyyy-MM-dd", Pk.Inv) ?? bas; b.Parametreler["bit"] = d2.Deger?.ToString("yyyy-MM-dd", Pk.Inv) ?? bit; b.Yenile(); }));
        // Atıcı silahı seçildiyse ona bak
        Pk.SilahDefteri? defter = null;
        // A shooter weapon takes precedence over a range weapon. In either case the record must
        // still exist, otherwise defter stays null and the empty state is shown.
        if (asilahId > 0 && app.Bul("atici_silah", asilahId) != null) defter = Pk.AticiSilahDefteri(app, asilahId, bas, bit);
        else if (silahId > 0 && app.Bul("silah", silahId) != null) defter = Pk.PoligonSilahDefteri(app, silahId, bas, bit);
        bool maskeli = !Pk.KimlikGorur(app);
        var icerik = Ui.Dikey(12, filtre);
        if (defter == null) { icerik.Children.Add(Ui.Bos("Defteri görmek için bir silah seçin.", "kitap")); return Ui.Kart(icerik, "Silah defteri"); }
        var satirlar = defter.Satirlar.Select(s => (IEnumerable<object>)
        [
            Tr.TarihBicim(s.Tarih), s.Saat, s.SeansNo, AticiMetni(app, s.AticiId, maskeli), s.Hat, Tr.SayiBicim(s.Atilan, 0), Ui.Kalin(Tr.SayiBicim(s.Sayac, 0))
        ]).ToList();
        icerik.Children.Add(Ui.TanimListesi(("Silah", defter.Baslik), ("Seri no", defter.SeriNo), ("Çap", defter.Cap), ("Dönem", Tr.TarihBicim(bas) + " – " + Tr.TarihBicim(bit)), ("Açılış sayacı", Tr.SayiBicim(defter.Acilis, 0)), ("Kapanış sayacı", Tr.SayiBicim(defter.Kapanis, 0))));
        icerik.Children.Add(Ui.Tablo(
        [
            new TabloSutunu("Tarih"), new TabloSutunu("Saat"), new TabloSutunu("Seans"), new TabloSutunu("Atıcı", Genislik: "*"),
            new TabloSutunu("Hat"), new TabloSutunu("Atılan", true), new TabloSutunu("Sayaç", true)
        ], satirlar, ["Toplam", null, defter.Satirlar.Count + " seans", null, null, Tr.SayiBicim(defter.Satirlar.Sum(s => s.Atilan), 0), Tr.SayiBicim(defter.Kapanis, 0)],
            i => Gezgin.Ac("atis_seans", defter.Satirlar[i].SeansId), bosMetin: "Dönemde kullanım yok."));
        var indir = Ui.Yatay(8, Ui.Buton("PDF (sayfa numaralı)", "ikincil", "pdf", () =>
        {
            var y = BelgeServisi.Yazici(app, "Silah defteri", defter.Baslik + " · " + defter.SeriNo, null, DateTime.Today, false);
            PkBelgeler.SilahDefteriYaz(y, app, defter, bas, bit);
            // The file name uses the serial number and the period start, so exports of the same
            // weapon for different periods get different names.
            DisaAktar.Pdf(app, y, "silah-defteri-" + defter.SeriNo + "-" + bas);
        }), Ui.Buton("Excel", "hayalet", "excel", () => DisaAktar.Tablo(app, "silah-defteri-" + defter.SeriNo, "Silah defteri",
            ["Tarih", "Saat", "Seans no", "Atıcı", "Hat", "Atılan", "Sayaç"], defter.Satirlar.Select(s => (IReadOnlyList<object?>)[Tr.TarihBicim(s.Tarih), s.Saat, s.SeansNo, AticiMetni(app, s.AticiId, maskeli), s.Hat, s.Atilan, s.Sayac]).ToList())));
        return Ui.Kart(icerik, "Silah defteri", indir);
    }
    /// <summary>
    /// Formats a shooter as name plus identity number, masked when maskeli is true; an unknown id
    /// gives "—".
    /// </summary>
    public static string AticiMetni(Uygulama app, long aticiId, bool maskeli)
    {
        var a = app.Bul("atici", aticiId); if (a == null) return "—";
        return Pk.AdSoyad(a) + " (" + (maskeli ? Pk.KimlikMaskeli(a) : Pk.KimlikNo(a)) + ")";
    }

    private static UIElement CapBolumu(Uygulama app, SayfaBaglami b, string? cap, string bas, string bit)
    {
        var caplar = Pk.DefterCaplari(app);
        // An empty or missing caliber falls back to the first ledger caliber; if there are none,
        // the empty state below is shown.
        if ((cap ?? "").Length == 0 && caplar.Count > 0) cap = caplar[0];
        var sec = Ui.Secim(null, caplar.Select(c => new SecimOgesi(c, Pk.CapAdi(app, c))), (cap ?? "").Length > 0 ? cap : null, "Çap seçin…"); sec.Width = 240;
        var (d1, d2) = Donem(bas, bit);
        sec.Degisti += (_, _) =>
        { b.Parametreler["cap"] = sec.SeciliDeger; b.Parametreler["bas"] = d1.Deger?.ToString("yyyy-MM-dd", Pk.Inv) ?? bas; b.Parametreler["bit"] = d2.Deger?.ToString("yyyy-MM-dd", Pk.Inv) ?? bit; b.Yenile(); };
        var filtre = Cubuk(sec, d1, d2, Ui.Buton("Göster", "ikincil", "filtre", () =>
         { b.Parametreler["cap"] = sec.SeciliDeger; b.Parametreler["bas"] = d1.Deger?.ToString("yyyy-MM-dd", Pk.Inv) ?? bas; b.Parametreler["bit"] = d2.Deger?.ToString("yyyy-MM-dd", Pk.Inv) ?? bit; b.Yenile(); }));
        var icerik = Ui.Dikey(12, filtre);
        // Reaching this point with no caliber means DefterCaplari returned nothing, hence the "no
        // cartridge card" message.
        if ((cap ?? "").Length == 0) { icerik.Children.Add(Ui.Bos("Fişek kartı yok.", "kutu")); return Ui.Kart(icerik, "Çap / mühimmat defteri"); }
        var d = Pk.CapDefteriHesapla(app, cap!, bas, bit);
        bool maskeli = !Pk.KimlikGorur(app);
        icerik.Children.Add(Ui.TanimListesi(("Çap", d.CapAdi), ("Dönem", Tr.TarihBicim(bas) + " – " + Tr.TarihBicim(bit)), ("Açılış bakiyesi", Tr.SayiBicim(d.Acilis, 0)), ("Kapanış bakiyesi", Tr.SayiBicim(d.Kapanis, 0))));
        icerik.Children.Add(Ui.Tablo(
        [
            new TabloSutunu("Tarih"), new TabloSutunu("Tür"), new TabloSutunu("Belge"), new TabloSutunu("Açıklama", Genislik: "*"), new TabloSutunu("Giriş", true),
            new TabloSutunu("Satış", true), new TabloSutunu("İade", true), new TabloSutunu("Kullanılan", true), new TabloSutunu("Kendi f.", true), new TabloSutunu("Çıkış", true), new TabloSutunu("Fark", true), new TabloSutunu("Bakiye", true)
        ], d.Satirlar.Select(s => (IEnumerable<object>)
        [
            Tr.TarihBicim(s.Tarih), s.Tur, s.Belge, s.AticiId > 0 ? AticiMetni(app, s.AticiId, maskeli) : s.Aciklama,
            Sifir(s.Giris), Sifir(s.Satis), Sifir(s.Iade), Sifir(s.Kullanilan), Sifir(s.KendiFisek), Sifir(s.Cikis), s.Fark == 0 ? "" : Tr.SayiBicim(s.Fark, 0), Ui.Kalin(Tr.SayiBicim(s.Bakiye, 0))
        ]).ToList(), ["Toplam", null, null, null, Tr.SayiBicim(d.Satirlar.Sum(s => s.Giris), 0), Tr.SayiBicim(d.Satirlar.Sum(s => s.Satis), 0), Tr.SayiBicim(d.Satirlar.Sum(s => s.Iade), 0), Tr.SayiBicim(d.Satirlar.Sum(s => s.Kullanilan), 0), Tr.SayiBicim(d.Satirlar.Sum(s => s.KendiFisek), 0), Tr.SayiBicim(d.Satirlar.Sum(s => s.Cikis), 0), Tr.SayiBicim(d.Satirlar.Sum(s => s.Fark), 0), Tr.SayiBicim(d.Kapanis, 0)], bosMetin: "Dönemde hareket yok."));
        icerik.Children.Add(Ui.Ipucu("Bakiye = açılış + giriş − (satış − iade) − çıkış ± sayım farkı. Kendi fişeğiyle atılan adet stoku etkilemez, defterde ayrı gösterilir."));
        var indir = Ui.Yatay(8, Ui.Buton("PDF (sayfa numaralı)", "ikincil", "pdf", () =>
        {
            var y = BelgeServisi.Yazici(app, "Çap / mühimmat defteri", d.CapAdi, null, DateTime.Today, true);
            PkBelgeler.CapDefteriYaz(y, app, d, bas, bit);
            DisaAktar.Pdf(app, y, "cap-defteri-" + cap + "-" + bas);
        }), Ui.Buton("Excel", "hayalet", "excel", () => DisaAktar.Tablo(app, "cap-defteri-" + cap, "Çap defteri",
            ["Tarih", "Tür", "Belge", "Açıklama / atıcı", "Giriş", "Satış", "İade", "Kullanılan", "Kendi fişeği", "Çıkış", "Fark", "Bakiye"],
            d.Satirlar.Select(s => (IReadOnlyList<object?>)[Tr.TarihBicim(s.Tarih), s.Tur, s.Belge, s.AticiId > 0 ? AticiMetni(app, s.AticiId, maskeli) : s.Aciklama, s.Giris, s.Satis, s.Iade, s.Kullanilan, s.KendiFisek, s.Cikis, s.Fark, s.Bakiye]).ToList())));
        return Ui.Kart(icerik, "Çap / mühimmat defteri", indir);
    }
    /// <summary>
    /// Returns an empty string for zero so that tables show only the movements that occurred.
    /// </summary>
    private static string Sifir(long x) => x == 0 ? "" : Tr.SayiBicim(x, 0);

    private static UIElement DenetimKarti(Uygulama app, string bas, string bit)
    {
        var (d1, d2) = Donem(bas, bit);
        // Counts the distinct dates with sessions that are not cancelled, within the period passed
        // in at render time; the figure appears only in the hint text.
        long gunSayisi = app.Db.DegerTam("SELECT COUNT(DISTINCT `tarih`) FROM `atis_seans` WHERE `tarih` >= ? AND `tarih` <= ? AND `durum` != 'iptal'", bas, bit);
        return Ui.Kart(Ui.Dikey(10,
            Cubuk(d1, d2, Ui.Buton("Denetim paketini hazırla (PDF)", "ana", "pdf", () =>
            {
                var a = d1.Deger?.ToString("yyyy-MM-dd", Pk.Inv) ?? bas;
                var d = d2.Deger?.ToString("yyyy-MM-dd", Pk.Inv) ?? bit;
                // The pickers may be set in reverse order, so the range is swapped here as well
                // before it is used.
                if (string.CompareOrdinal(d, a) < 0) (a, d) = (d, a);
                var y = BelgeServisi.Yazici(app, "Denetim rapor paketi", Tr.TarihBicim(a) + " – " + Tr.TarihBicim(d),
                    "DNT-" + a.Replace("-", "") + "-" + d.Replace("-", ""), DateTime.Today, true);
                PkBelgeler.DenetimPaketi(y, app, a, d);
                // The audit entry is written only when Pdf returns a non-null result, so a failed
                // export leaves no log entry.
                if (DisaAktar.Pdf(app, y, "denetim-paketi-" + a + "-" + d) != null)
                    app.KayitEkle("denetim_paketi", null, null, Tr.TarihBicim(a) + " – " + Tr.TarihBicim(d) + " denetim paketi hazırlandı");
            })),
            Ui.Ipucu("İçerik: kapak ve içindekiler, günlük merkezi kayıt dökümleri (" + gunSayisi + " gün), kullanılan her silahın ve her çapın defteri, gün sonu mutabakat tutanakları, olay kayıtları ve belge geçerlilik listesi.")),
            "Denetim paketi", null, "Kolluk denetimi için seçilen tarih aralığının tüm kayıtları tek dosyada");
    }
}
