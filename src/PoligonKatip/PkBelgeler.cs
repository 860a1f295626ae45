/*
 * Renders the shooting-range documents by writing blocks onto a document writer in page order:
 * boxes, section headings, tables, definition tables, notes and signature lines. Each public
 * method reads one record, or a date range, through Uygulama and its related lookups, and turns
 * fields into display text. Shared private helpers escape text and supply placeholders. The
 * ledger, reconciliation and daily-list bodies can be called on their own, and DenetimPaketi calls
 * them one after another on a single writer with page breaks between them. Page settings such as
 * size or orientation are set before any content is written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CY.Arayuz;
using CY.Belge;
using CY.Veri;

namespace PoligonKatip;

/// <summary>Poligon belgeleri — BelgeYazici / BelgeIcerigi üzerine yazılır</summary>
public static class PkBelgeler
{
    // ========================================================= KİŞİ BELGELERİ

    /// <summary>Belge biçimi için metin kaçışı</summary>
    private static string K(string metin) => BelgeBicim.Kacis(metin ?? string.Empty);
    /// <summary>
    /// Returns the escaped text when it has any non-whitespace character, otherwise the
    /// placeholder. For example, Bos("  ") gives the dotted line and Bos("", "—") gives "—". The
    /// placeholder itself is not passed through K.
    /// </summary>
    private static string Bos(string metin, string yer = "………………") => !string.IsNullOrWhiteSpace(metin) ? K(metin) : yer;
    /// <summary>
    /// Reads the "firma_adi" setting, passing app.Marka.Ad as the fallback argument to app.Ayar,
    /// and escapes the result so it can go straight into paragraphs and card boxes.
    /// </summary>
    private static string Firma(Uygulama app) => K(app.Ayar("firma_adi", app.Marka.Ad));
    /// <summary>
    /// A null record gives "—", so callers can pass the result of a lookup that found nothing. When
    /// uyruk is "yabanci" the label is "Pasaport: "; any other value, including empty, gets the
    /// national ID label. Only the value from Pk.KimlikGoster is escaped.
    /// </summary>
    private static string Kimlik(Uygulama app, Kayit a) => a == null ? "—" : (Pk.Metin(a["uyruk"]) == "yabanci" ? "Pasaport: " : "T.C. kimlik no: ") + K(Pk.KimlikGoster(app, a));

    /// <summary>Atıcı kayıt formu — ruhsat, iletişim ve KVKK aydınlatma/rıza + imza</summary>
    public static void AticiKayitFormu(BelgeYazici b, Kayit a, Uygulama app)
    {
        // Pk.KimlikGoruntulemeKaydet runs only when Pk.KimlikGorur(app) is true. It receives the
        // record id and the label "kayıt formu", and it runs before Kimlik(app, a) puts the
        // identity number on the form below.
        if (Pk.KimlikGorur(app)) Pk.KimlikGoruntulemeKaydet(app, a.Id, "kayıt formu");

        // Writes two side-by-side boxes. In the contact box, empty fields become the dotted
        // placeholder through Bos, and phone numbers first pass through Tr.TelefonBicim, so Bos
        // tests that formatted result. The emergency line joins the contact name and phone with "
        // · ", each with its own placeholder.
        b.Kutular(new KutuIcerigi("Atıcı", "**" + K(Pk.AdSoyad(a)) + "**", Kimlik(app, a),
            "Doğum tarihi: " + Tr.TarihBicim(a["dogum_tarihi"]) + " · " + app.Goster("atici", "cinsiyet", a["cinsiyet"]),
            "Atıcı no: " + K(a.Metin("atici_no")) + " · " + app.Goster("atici", "atici_turu", a["atici_turu"])),
            new KutuIcerigi("İletişim", "Telefon: " + Bos(Tr.TelefonBicim(a.Metin("telefon"))), "E-posta: " + Bos(a.Metin("eposta")),
            "Adres: " + Bos(a.Metin("adres")), "Acil durum: " + Bos(a.Metin("acil_kisi_adi")) + " · " + Bos(Tr.TelefonBicim(a.Metin("acil_kisi_telefon")))));

        // ruhsatlı silahlar
        var silahlar = app.Listele("atici_silah", new Kosul { ["atici_id"] = a.Id, ["aktif"] = 1 }, "ruhsat_bitis DESC");
        // The query above returns only rows with aktif = 1 for this shooter, ordered by
        // ruhsat_bitis descending, so the licence with the latest end date is listed first.
        b.Bolum("Ruhsat ve silah bilgisi");
        // With no active weapons, a note replaces the table, so the section heading is never left
        // empty. Otherwise each weapon gets one row with escaped free text and lookup labels for
        // licence type and calibre.
        if (silahlar.Count == 0) b.Not("Kayıtlı ruhsatlı silah yok; atıcı poligon silahıyla, eğitmen gözetiminde atış yapar.");
        else b.Tablo(["Ruhsat no", "Ruhsat türü", "Veren makam", "Bitiş", "Silah", "Seri no", "Çap"],
            silahlar.Select(s => new[] { K(s.Metin("ruhsat_no")), app.Goster("atici_silah", "ruhsat_turu", s["ruhsat_turu"]), K(s.Metin("veren_makam")),
                Tr.TarihBicim(s["ruhsat_bitis"]), K(s.Metin("marka") + " " + s.Metin("model")), K(s.Metin("seri_no")), Pk.CapAdi(app, s["cap"]) }));

        // The organisation/licence block is written only if at least one of organisation, sports
        // licence number or ÖGG ID exists. Inside it, each row shows "—" on its own when its part
        // is missing. Dates are appended only next to a number that is present.
        var kurum = Pk.Bul(app, "kurum", a["kurum_id"]);
        if (kurum != null || !Cevir.Bos(a["lisans_no"]) || !Cevir.Bos(a["ogg_kimlik_no"]))
            b.TanimTablosu(("Kurum", kurum == null ? "—" : K(kurum.Metin("unvan"))),
                ("Sporcu lisansı", Cevir.Bos(a["lisans_no"]) ? "—" : K(a.Metin("lisans_no")) + " · vize " + Tr.TarihBicim(a["lisans_vize_bitis"])),
                ("ÖGG kimlik", Cevir.Bos(a["ogg_kimlik_no"]) ? "—" : K(a.Metin("ogg_kimlik_no")) + " · " + Tr.TarihBicim(a["ogg_kimlik_bitis"])));

        // The data-protection notice is two justified paragraphs. Firma(app) is inserted in each:
        // once as the data controller and once as the place to send requests.
        b.Bolum("KVKK aydınlatma metni");
        b.Paragraf(Firma(app) + " olarak, 6698 sayılı Kişisel Verilerin Korunması Kanunu kapsamında veri sorumlusu sıfatıyla; kimlik, iletişim, ruhsat ve silah " +
            "bilgileriniz ile atış seanslarına ilişkin kayıtlarınızı (kullanılan ve satın alınan fişek, silah, hat, giriş-çıkış saati) atış poligonlarına ilişkin " +
            "mevzuat gereği merkezi kayıt sistemine bildirim, silah ve çap defterlerinin tutulması, güvenlik kontrolü, faturalama ve yasal saklama yükümlülükleri " +
            "amacıyla işliyoruz. Verileriniz kanunen yetkili kamu kurum ve kuruluşları (kolluk, merkezi kayıt sistemi) ile paylaşılır; yasal saklama süresi sonunda " +
            "silinir ya da anonimleştirilir.", Hiza.IkiYana, true);
        b.Paragraf("Kanunun 11. maddesi uyarınca verilerinizin işlenip işlenmediğini öğrenme, düzeltilmesini, silinmesini isteme ve itiraz haklarına sahipsiniz. " +
            "Başvurularınızı yazılı olarak " + Firma(app) + " adresine iletebilirsiniz.", Hiza.IkiYana, true);
        // Both the checkbox glyph (■ or □) and the "Verildi"/"Verilmedi" row below read the same
        // acik_riza_iletisim flag, so the printed tick and the printed status cannot disagree.
        b.Bolum("Açık rıza (isteğe bağlı)");
        b.Paragraf((a.Bool("acik_riza_iletisim") ? "■" : "□") + " Kampanya, etkinlik ve rezervasyon hatırlatmaları için telefon numarama WhatsApp / SMS ve e-posta ile " +
            "ileti gönderilmesine açık rıza veriyorum.", Hiza.Sol, false);
        // An empty notice date prints the dotted line for a hand-written date, rather than
        // whatever Tr.TarihBicim would return for an empty value.
        b.TanimTablosu(("Aydınlatma tarihi", Cevir.Bos(a["kvkk_aydinlatma_tarihi"]) ? "………………" : Tr.TarihBicim(a["kvkk_aydinlatma_tarihi"])),
            ("İletişim izni", a.Bool("acik_riza_iletisim") ? "Verildi" : "Verilmedi"));
        // The shooter's signature carries the "Okudum, anladım" caption. The receiving staff name
        // comes from Pk.Kullanici(app).
        b.Imzalar(new Imza("Atıcı", Pk.AdSoyad(a), "Okudum, anladım"), new Imza("Kaydı alan", Pk.Kullanici(app)));
    }

    /// <summary>Feragatname — poligon kuralları ve risk kabul / sorumluluk beyanı</summary>
    public static void Feragatname(BelgeYazici b, Kayit a, Uygulama app)
    {
        // The validity period is the "feragat_gecerlilik_gun" setting read through Pk.AyarTam with
        // a default of 365. It is printed as a count and is not computed from the record's dates.
        int gun = Pk.AyarTam(app, "feragat_gecerlilik_gun", 365);
        b.Kutu("Atıcı", "**" + K(Pk.AdSoyad(a)) + "**", Kimlik(app, a), "Doğum tarihi: " + Tr.TarihBicim(a["dogum_tarihi"]));
        b.Bolum("Poligon kuralları");
        string[] kurallar =
        {
            "Silah, atış hattı dışında ve görevli izni olmadan doldurulmaz; namlu her zaman hedef yönünde tutulur.",
            "Atış sorumlusunun \"ateşkes\" komutunda atış derhâl durdurulur, silah boşaltılır ve hatta bırakılır.",
            "Kulaklık ve koruyucu gözlük atış alanında sürekli takılır.",
            "Poligonda satılan fişek yalnız poligonda kullanılır; artan fişek iade edilir, dışarı çıkarılamaz.",
            "Kiralık poligon silahında yalnız poligon fişeği kullanılır; silahın çapına ve hattın izinli çaplarına uymayan fişek kullanılamaz.",
            "Alkol, uyuşturucu ya da dikkati etkileyen ilaç etkisindeki kişi atış yapamaz.",
            "Arıza, tutukluk ya da kaza durumunda atış durdurulur ve görevliye haber verilir."
        };
        // Numbers the rules from their array index plus one and joins them with newlines into a
        // single paragraph, so the first entry prints as "1. Silah…". Inserting or reordering
        // entries renumbers everything after them.
        b.Paragraf(string.Join("\n", kurallar.Select((k, i) => (i + 1) + ". " + k)), Hiza.Sol, true);
        b.Bolum("Risk kabul ve sorumluluk beyanı");
        b.Paragraf("Ateşli ve havalı silahlarla atışın doğası gereği yaralanma ve maddi zarar riski taşıdığını bildiğimi; poligon kurallarını okuduğumu, anladığımı ve uyacağımı; " +
            "kurallara aykırı davranışımdan doğacak zarardan şahsen sorumlu olduğumu; kurallara aykırılık hâlinde atışımın durdurulabileceğini ve kara listeye alınabileceğimi " +
            "kabul ederim. Sağlık durumumun atış yapmama engel olmadığını beyan ederim.", Hiza.IkiYana, false);
        // The validity row always shows the day count, for example "365 gün". The "(… tarihine
        // kadar)" suffix is added only when feragat_bitis is set.
        b.TanimTablosu(("İmza tarihi", Cevir.Bos(a["feragat_imza_tarihi"]) ? "………………" : Tr.TarihBicim(a["feragat_imza_tarihi"])),
            ("Geçerlilik", gun + " gün" + (Cevir.Bos(a["feragat_bitis"]) ? string.Empty : " (" + Tr.TarihBicim(a["feragat_bitis"]) + " tarihine kadar)")));
        b.Imzalar(new Imza("Atıcı", Pk.AdSoyad(a)), new Imza("Poligon görevlisi", Pk.Kullanici(app)));
    }

    /// <summary>18 yaş altı havalı silah kullanımı için veli / vasi izin belgesi</summary>
    public static void VeliIzin(BelgeYazici b, Kayit a, Uygulama app)
    {
        // Pk.Yas returns a nullable age. When it has no value, the age suffix is left off the
        // birth-date line; otherwise it reads like " · 15 yaş".
        int? yas = Pk.Yas(a["dogum_tarihi"]);
        // The guardian box takes name and phone from the record with placeholders. "Yakınlık" is
        // always printed as a dotted line to be filled in by hand.
        b.Kutular(new KutuIcerigi("Atıcı (18 yaş altı)", "**" + K(Pk.AdSoyad(a)) + "**", Kimlik(app, a),
            "Doğum tarihi: " + Tr.TarihBicim(a["dogum_tarihi"]) + (yas.HasValue ? " · " + yas + " yaş" : string.Empty)),
            new KutuIcerigi("Veli / vasi", "Ad soyad: " + Bos(a.Metin("veli_adi")), "Telefon: " + Bos(Tr.TelefonBicim(a.Metin("veli_telefon"))), "Yakınlık: ………………"));
        b.Paragraf("Velisi / vasisi bulunduğum yukarıda kimliği yazılı çocuğumun " + Firma(app) + " tesislerinde, yalnız havalı silahlarla ve belgeli eğitmen gözetiminde atış yapmasına muvafakat ediyorum. " +
            "Poligon kurallarını ve risk kabul beyanını okudum; çocuğumun kurallara uymasından sorumlu olduğumu, atışın doğası gereği taşıdığı riskleri bildiğimi kabul ederim.", Hiza.IkiYana, false);
        // The minimum age comes from the "asgari_yas_havali" setting with a default of 12 and is
        // formatted with Pk.Inv. An empty permission date again prints the dotted placeholder.
        b.TanimTablosu(("Asgari yaş (havalı)", Pk.AyarTam(app, "asgari_yas_havali", 12).ToString(Pk.Inv)),
            ("İzin tarihi", Cevir.Bos(a["veli_izin_tarihi"]) ? "………………" : Tr.TarihBicim(a["veli_izin_tarihi"])));
        // The guardian's signature name comes from the raw veli_adi value through Pk.Metin, while
        // the staff signature uses Pk.Kullanici(app).
        b.Imzalar(new Imza("Veli / vasi", Pk.Metin(a["veli_adi"])), new Imza("Poligon görevlisi", Pk.Kullanici(app)));
    }

    // ========================================================= SEANS / MAKBUZ

    private static string KalemAdi(Uygulama app, Kayit k)
    {
        // Builds an unescaped label for one session line from its kalem_turu. Callers wrap the
        // result in K before writing it, as SeansFisi and SeansFisi80 do.
        switch (k.Metin("kalem_turu"))
        {
            case "poligon_fisegi":
                // Ammo sold by the range gets a source suffix: kaynak "uyelik" adds " (üyelik
                // hakkı)", "kurs" adds " (kurs)", and any other value adds nothing. For example, a
                // course line reads "<çap> fişek (kurs)".
                return Pk.CapAdi(app, k["cap"]) + " fişek" +
                    (k.Metin("kaynak") == "uyelik" ? " (üyelik hakkı)" : k.Metin("kaynak") == "kurs" ? " (kurs)" : string.Empty);
            case "kendi_fisegi":
                return Pk.CapAdi(app, k["cap"]) + " kendi fişeği";
            case "silah_kirasi":
                // A rental line names the weapon through its display name. The Silah column of
                // SeansFisi is therefore left blank for this type, so the weapon is not printed
                // twice.
                return "Silah kirası " + app.GorunumAdi("silah", k.Tam("silah_id"));
            case "hat_ucreti":
                // The lane-fee description is shown in parentheses only when it is non-null and
                // non-empty, so a blank description gives just "Hat ücreti".
                string a = Pk.Metin(k["aciklama"]);
                return "Hat ücreti" + (a != null && a.Length > 0 ? " (" + a + ")" : string.Empty);
            // Any other type uses the lookup label for kalem_turu. A product display name is
            // appended after " · " only when urun_id is set.
            default:
                return app.Goster("atis_seans_kalem", "kalem_turu", k["kalem_turu"]) +
                    (Cevir.Bos(k["urun_id"]) ? string.Empty : " · " + app.GorunumAdi("urun", k.Tam("urun_id")));
        }
    }

    /// <summary>Seans fişi (A4) — hat, kalemler, toplamlar (KDV dahil), eğitmen ve atış sorumlusu</summary>
    public static void SeansFisi(BelgeYazici b, Kayit s, Uygulama app)
    {
        // The shooter lookup can come back null. Kimlik handles that and prints "—".
        var atici = Pk.Bul(app, "atici", s["atici_id"]);
        var kalemler = app.Kalemler("atis_seans", s.Id);
        // When para is false, price and amount cells print "—" and the whole totals block is
        // skipped. Quantities and counts are still shown.
        bool para = Pk.ParaGorur(app);
        // The session box shows "(açık)" and no duration while cikis_saati is empty. Once it is
        // set, it shows "giriş–çıkış · N dk" using sure_dk. The second line adds the weapon-source
        // label next to the lane.
        b.Kutular(new KutuIcerigi("Atıcı",
            "**" + K(Pk.AdSoyad(atici)) + "**", Kimlik(app, atici), Cevir.Bos(s["kurum_id"]) ? string.Empty : "Kurum: " + K(app.GorunumAdi("kurum", s.Tam("kurum_id")))),
            new KutuIcerigi("Seans", "No: **" + K(s.Metin("seans_no")) + "**",
            "Tarih: " + Tr.TarihBicim(s["tarih"]) + " · " + s.Metin("giris_saati") +
            (Cevir.Bos(s["cikis_saati"]) ? " (açık)" : "–" + s.Metin("cikis_saati") + " · " + Tr.SayiBicim(s["sure_dk"], 0) + " dk"),
            "Hat: " + K(app.GorunumAdi("hat", s.Tam("hat_id"))) + " · " + app.Goster("atis_seans", "silah_kaynagi", s["silah_kaynagi"])));

        // The sayilar indices 2–8 refer to the columns from "Satın alınan" through "Tutar". The
        // "Kalem" and "Silah" text columns are not in that list.
        b.Tablo(["Kalem", "Silah", "Satın alınan", "Kullanılan", "İade", "Miktar", "Birim", "İnd.", "Tutar"],
            kalemler.Select(k =>
            {
                // Only lines whose type is in Pk.FisekTurleri fill the purchased, used and
                // returned cells. All other lines leave those three cells empty.
                bool fisek = Pk.FisekTurleri.Contains(k.Metin("kalem_turu"));
                // Silah cell: if the line has no silah_id, or is a rental line, it prints "Kendi"
                // for an ammo line in a session whose silah_kaynagi is not "kiralik", and empty
                // otherwise. Any other line with a silah_id prints the weapon's display name. The
                // discount cell appears only when indirim_yuzde is above zero.
                return new[]
                {
                    K(KalemAdi(app, k)),
                    Cevir.Bos(k["silah_id"]) || k.Metin("kalem_turu") == "silah_kirasi" ? (fisek && s.Metin("silah_kaynagi") != "kiralik" ? "Kendi" : string.Empty) : K(app.GorunumAdi("silah", k.Tam("silah_id"))),
                    fisek ? Tr.SayiBicim(k["satin_alinan_adet"], 0) : string.Empty,
                    fisek ? Tr.SayiBicim(k["kullanilan_adet"], 0) : string.Empty,
                    fisek ? Tr.SayiBicim(k["iade_adet"], 0) : string.Empty,
                    Tr.SayiKisa(k["miktar"], 2),
                    para ? Tr.ParaBicim(k["birim_fiyat"], "₺") : "—",
                    k.Ondalik("indirim_yuzde") > 0 ? "%" + Tr.SayiKisa(k["indirim_yuzde"], 1) : string.Empty,
                    para ? Tr.ParaBicim(k["tutar"], "₺") : "—"
                };
            }), sayilar: [2, 3, 4, 5, 6, 7, 8]);

        // The totals appear in a fixed order: subtotal, extra discount (only when above zero, with
        // a leading minus sign), VAT included, paid, remaining, and finally the grand total.
        if (para)
        {
            var toplamlar = new List<(string, string)> { ("Ara toplam", Tr.ParaBicim(s["ara_toplam"], "₺")) };
            if (s.Ondalik("indirim_tutari") > 0) toplamlar.Add(("Ek indirim", "−" + Tr.ParaBicim(s["indirim_tutari"], "₺")));
            toplamlar.Add(("İçindeki KDV", Tr.ParaBicim(s["kdv_tutari"], "₺")));
            toplamlar.Add(("Ödenen", Tr.ParaBicim(s["odenen"], "₺")));
            // For the remaining amount, the label changes to "Kurum carisine" when odeme_durumu is
            // "cari". Any other status keeps "Kalan".
            toplamlar.Add((s.Metin("odeme_durumu") == "cari" ? "Kurum carisine" : "Kalan", Tr.ParaBicim(s["kalan"], "₺")));
            toplamlar.Add(("Toplam (KDV dahil)", Tr.ParaBicim(s["toplam"], "₺")));
            b.Toplamlar(toplamlar);
        }
        // Each staff, membership or score row prints "—" when its id or value is empty. Otherwise
        // it shows the display name looked up by id.
        b.TanimTablosu(("Eğitmen", Cevir.Bos(s["egitmen_id"]) ? "—" : K(app.GorunumAdi("personel", s.Tam("egitmen_id")))),
            ("Atış sorumlusu", Cevir.Bos(s["atis_sorumlusu_id"]) ? "—" : K(app.GorunumAdi("personel", s.Tam("atis_sorumlusu_id")))),
            ("Üyelik", Cevir.Bos(s["uyelik_id"]) ? "—" : K(app.GorunumAdi("uyelik", s.Tam("uyelik_id")))),
            ("Skor", Cevir.Bos(s["skor"]) ? "—" : Tr.SayiBicim(s["skor"], 0)));
        // A fixed closing note that states the slip is not a financial document.
        b.Not("Bu fiş atış kaydı özetidir, mali belge değildir. Satın alınan fişeğin kullanılmayanı iade edilmiştir; poligondan fişek çıkarılmamıştır.");
        // Signature lines are given by label only, with no printed names.
        b.Imzalar("Atıcı", "Atış sorumlusu");
    }

    /// <summary>Rulo yazıcı için seans fişi (80 mm)</summary>
    public static void SeansFisi80(BelgeYazici b, Kayit s, Uygulama app)
    {
        // Switches the writer to the 80 mm receipt size before anything is written, so every block
        // below is laid out for the narrow roll.
        b.SayfaBoyutu = SayfaBoyutu.Fis80;
        var atici = Pk.Bul(app, "atici", s["atici_id"]);
        bool para = Pk.ParaGorur(app);
        // Puts the header into one centred paragraph split by newlines: bold session number, then
        // date and start time with the end time only if set, then name and masked identity, then
        // lane.
        b.Paragraf("**" + K(s.Metin("seans_no")) + "**\n" + Tr.TarihBicim(s["tarih"]) + " " + s.Metin("giris_saati") +
            (Cevir.Bos(s["cikis_saati"]) ? string.Empty : "–" + s.Metin("cikis_saati")) + "\n" + K(Pk.AdSoyad(atici)) + " · " + K(Pk.KimlikMaskeli(atici)) + "\n" +
            K(app.GorunumAdi("hat", s.Tam("hat_id"))), Hiza.Ortala, false);
        // Uses a three-column table. The footer row with the grand total is passed only when para
        // is true, with a null middle cell. Otherwise toplam is null.
        b.Tablo(["Kalem", "Adet", "Tutar"],
            app.Kalemler("atis_seans", s.Id).Select(k => new[] { K(KalemAdi(app, k)), Tr.SayiKisa(k["miktar"], 2), para ? Tr.ParaBicim(k["tutar"], "₺") : "—" }),
            sayilar: [1, 2], toplam: para ? ["Toplam", null, Tr.ParaBicim(s["toplam"], "₺")] : null);
        // The ammo counts come from the session-level fields satin_alinan_fisek, kullanilan_fisek
        // and iade_fisek, not from summing the lines.
        b.Paragraf("Fişek: satın alınan " + Tr.SayiBicim(s["satin_alinan_fisek"], 0) + " · kullanılan " + Tr.SayiBicim(s["kullanilan_fisek"], 0) +
            " · iade " + Tr.SayiBicim(s["iade_fisek"], 0), Hiza.Ortala, true);
        // The payment status and amount paid are printed only when para is true.
        if (para) b.Paragraf(app.Goster("atis_seans", "odeme_durumu", s["odeme_durumu"]) +
            " · ödenen " + Tr.ParaBicim(s["odenen"], "₺"), Hiza.Ortala, true);
        b.Paragraf("Mali belge değildir. Teşekkür ederiz.", Hiza.Ortala, true);
    }

    /// <summary>Silah teslim-iade kaydı — çıkış saati boşsa iade saati boş kalır</summary>
    public static void SilahTeslim(BelgeYazici b, Kayit s, Uygulama app)
    {
        // The shooter lookup may be null, which Kimlik covers.
        var atici = Pk.Bul(app, "atici", s["atici_id"]);
        b.Kutular(new KutuIcerigi("Teslim alan atıcı", "**" + K(Pk.AdSoyad(atici)) + "**", Kimlik(app, atici)),
            new KutuIcerigi("Seans", "No: **" + K(s.Metin("seans_no")) + "**", "Hat: " + K(app.GorunumAdi("hat", s.Tam("hat_id"))),
            "Tarih: " + Tr.TarihBicim(s["tarih"])));
        // seans kalemlerindeki silahlar
        var kalemler = app.Kalemler("atis_seans", s.Id);
        // Collects distinct silah_id values from lines that have one, looks each up, and drops ids
        // with no record. For example, lines with ids 5, 5 and 8 give two rows if both weapons
        // exist. Distinct keeps the order in which ids first appear.
        var silahlar = kalemler.Where(k => !Cevir.Bos(k["silah_id"])).Select(k => k.Tam("silah_id")).Distinct()
            .Select(id => app.Bul("silah", id)).Where(x => x != null).Select(x => x!).ToList();
        // For each weapon, "Atılan" sums kullanilan_adet over this weapon's ammo-type lines; ammo
        // lines of 50 and 30 give 80. The return time stays dotted while cikis_saati is empty. The
        // counter shows toplam_atis only when the session durum is "kapali".
        b.Tablo(["Envanter", "Silah", "Seri no", "Çap", "Teslim saati", "İade saati", "Atılan", "Sayaç (iade sonrası)"],
            silahlar.Select(sl => new[]
            {
                K(sl.Metin("envanter_no")), K(sl.Metin("marka") + " " + sl.Metin("model")), K(sl.Metin("seri_no")), Pk.CapAdi(app, sl["cap"]),
                s.Metin("giris_saati"), Cevir.Bos(s["cikis_saati"]) ? "………" : s.Metin("cikis_saati"),
                Tr.SayiBicim(kalemler.Where(k => k.Tam("silah_id") == sl.Id && Pk.FisekTurleri.Contains(k.Metin("kalem_turu"))).Sum(k => k.Tam("kullanilan_adet")), 0),
                s.Metin("durum") == "kapali" ? Tr.SayiBicim(sl["toplam_atis"], 0) : "………"
            }), sayilar: [6, 7]);
        // The acceptance paragraph is printed whatever the number of weapons listed.
        b.Paragraf("Yukarıdaki poligon silah(lar)ını çalışır, temiz ve eksiksiz olarak teslim aldım; atış hattı dışına çıkarmayacağımı, yalnız poligon fişeği " +
            "kullanacağımı ve atış sonunda boş ve emniyetli olarak iade edeceğimi kabul ederim.", Hiza.IkiYana, false);
        // Three signature labels cover handover, receipt and return.
        b.Imzalar("Teslim eden (görevli)", "Teslim alan (atıcı)", "İadeyi alan");
    }

    /// <summary>Tahsilat makbuzu — mali belge değil, bilgi fişi; fatura durumu bildirilir</summary>
    public static void Makbuz(BelgeYazici b, Kayit t, Uygulama app)
    {
        // Either lookup may return null. The payer text below depends on which of them succeeded.
        var atici = Pk.Bul(app, "atici", t["atici_id"]);
        var kurum = Pk.Bul(app, "kurum", t["kurum_id"]);
        // The payer is the organisation title for a "cari_tahsilat" payment whose organisation was
        // found. Otherwise it is the shooter's name when found, and the fatura_unvan value when
        // neither applies.
        string odeyen = t.Metin("kaynak") == "cari_tahsilat" && kurum != null ? kurum.Metin("unvan") : atici != null ? Pk.AdSoyad(atici) : Pk.Metin(t["fatura_unvan"]);
        // Maps kaynak to a description of what was paid for, using the linked record's display
        // name. Any unlisted value, including empty, falls to "Ürün satışı".
        string ilgili = t.Metin("kaynak") switch
        {
            "seans" => "Seans " + app.GorunumAdi("atis_seans", t.Tam("atis_seans_id")),
            "uyelik" => "Üyelik " + app.GorunumAdi("uyelik", t.Tam("uyelik_id")),
            "kurs" => "Kurs " + app.GorunumAdi("kurs", t.Tam("kurs_id")),
            "kapora" => "Rezervasyon kaporası " + app.GorunumAdi("rezervasyon", t.Tam("rezervasyon_id")),
            "cari_tahsilat" => "Cari hesap tahsilatı",
            _ => "Ürün satışı"
        };
        // The organisation line under the payer is added only when an organisation exists and the
        // source is not "cari_tahsilat", because in that case the organisation is already the
        // payer. The bank/POS text is appended only when set.
        b.Kutular(new KutuIcerigi("Ödeyen", "**" + K(odeyen) + "**", kurum != null && t.Metin("kaynak") != "cari_tahsilat" ? "Kurum: " + K(kurum.Metin("unvan")) : string.Empty),
            new KutuIcerigi("Makbuz", "No: **" + K(t.Metin("makbuz_no")) + "**", "Tarih: " + Tr.TarihSaatBicim(t["tarih"]),
            "Ödeme: " + app.Goster("tahsilat", "odeme_yontemi", t["odeme_yontemi"]) + (Cevir.Bos(t["banka_pos"]) ? string.Empty : " · " + K(t.Metin("banka_pos")))));
        // An empty description note prints "—" through Bos, while the related-item text is always
        // present from the switch above.
        b.TanimTablosu([("Açıklama", K(ilgili)), ("Not", Bos(t.Metin("aciklama"), "—"))], 1);
        b.Toplamlar([("Tahsil edilen", Tr.ParaBicim(t["tutar"], "₺"))]);
        // The amount is read as a decimal and passed to Tr.Yaziyla, then wrapped as "Yalnız … .".
        b.Not("Yalnız " + Tr.Yaziyla(t.Ondalik("tutar")) + ".");
        // The invoice status label is always shown. The invoice number follows only when fatura_no
        // is set.
        b.BilgiKutusu("Bu makbuz bilgi fişidir, **mali belge değildir**. Fatura durumu: " + app.Goster("tahsilat", "fatura_durumu", t["fatura_durumu"]) +
            (Cevir.Bos(t["fatura_no"]) ? string.Empty : " · " + K(t.Metin("fatura_no"))) + ".");
        // The collector name is app.KullaniciAdi for alan_kullanici when it returns a non-empty
        // string. The { Length: > 0 } pattern fails on null as well as on "", so both fall back to
        // Pk.Kullanici(app).
        b.Imzalar(new Imza("Ödeyen", odeyen), new Imza("Tahsil eden", app.KullaniciAdi(t.Tam("alan_kullanici")) is { Length: > 0 } k ? k : Pk.Kullanici(app)));
    }

    // ========================================================= ÜYELİK / KURS / OLAY / DEFTER

    /// <summary>Üyelik sözleşmesi — koşullar ve karekodlu üye kartı</summary>
    public static void UyelikSozlesmesi(BelgeYazici b, Kayit u, Uygulama app)
    {
        // Either lookup may be null. The ?. accesses below then give null, which K turns into
        // empty text instead of throwing.
        var atici = Pk.Bul(app, "atici", u["atici_id"]);
        var paket = Pk.Bul(app, "urun", u["paket_id"]);
        // The phone line passes a possibly null value through Tr.TelefonBicim and then Bos, so a
        // missing shooter or phone prints the dotted placeholder.
        b.Kutular(new KutuIcerigi("Üye", "**" + K(Pk.AdSoyad(atici)) + "**", Kimlik(app, atici), "Telefon: " + Bos(Tr.TelefonBicim(atici?.Metin("telefon")))),
            new KutuIcerigi("Üyelik", "No: **" + K(u.Metin("uyelik_no")) + "**", "Paket: " + K(paket?.Metin("ad")),
            "Geçerlilik: " + Tr.TarihBicim(u["baslangic_tarihi"]) + " – " + Tr.TarihBicim(u["bitis_tarihi"])));
        // A seans_hakki of zero or less prints "Sınırsız". An ammo allowance of zero or less
        // prints "—"; otherwise it shows the count with the allowance calibre. The discount and
        // fee rows are always printed.
        b.TanimTablosu(("Seans hakkı", u.Tam("seans_hakki") > 0 ? Tr.SayiBicim(u["seans_hakki"], 0) : "Sınırsız"),
            ("Fişek hakkı", u.Tam("fisek_hakki") > 0 ? Tr.SayiBicim(u["fisek_hakki"], 0) + " adet · " + Pk.CapAdi(app, u["fisek_cap"]) : "—"),
            ("Hat indirimi", "%" + Tr.SayiKisa(u["hat_indirim_yuzde"], 1)), ("Fişek indirimi", "%" + Tr.SayiKisa(u["fisek_indirim_yuzde"], 1)),
            ("Ücret", Tr.ParaBicim(u["tutar"], "₺")), ("Ödenen", Tr.ParaBicim(u["odenen"], "₺")));
        b.Bolum("Üyelik koşulları");
        // The five conditions are joined with newlines. Their numbers are written into the
        // strings, unlike Feragatname, which numbers its rules from the array index.
        b.Paragraf(string.Join("\n",
            "1. Üyelik kişiye özeldir, devredilemez; her ziyarette kimlik ve (varsa) ruhsat gösterilir, güvenlik kontrol listesi uygulanır.",
            "2. Haklar geçerlilik süresi içinde kullanılır; kullanılmayan seans ve fişek hakkı süre sonunda düşer.",
            "3. Dondurma talebi yazılı yapılır; dondurulan gün kadar bitiş tarihi uzar.",
            "4. Poligon kurallarına aykırılık hâlinde üyelik askıya alınabilir ve ücret iadesi yapılmaz.",
            "5. Fişek hakkı yalnız belirtilen çapta ve poligonda kullanılır; dışarı çıkarılamaz."), Hiza.Sol, true);
        // The contract signatures come before the member card, so the card sits below them after
        // the spacing.
        b.Imzalar(new Imza("Üye", Pk.AdSoyad(atici)), new Imza("Poligon adına", Pk.Kullanici(app)));

        // üye kartı: karekodda üyelik no ve atıcı no
        b.Bosluk(10);
        // The card repeats the escaped company name, the member name and shooter number, the
        // package and end date, and the membership number.
        b.Kutu("Üye kartı", "**" + Firma(app) + "**", K(Pk.AdSoyad(atici)) + " · " + K(atici?.Metin("atici_no")),
            K(paket?.Metin("ad")) + " · " + Tr.TarihBicim(u["bitis_tarihi"]) + " tarihine kadar", "Üyelik no: " + K(u.Metin("uyelik_no")));
        // The QR payload is "PK-UYELIK:" followed by uyelik_no, a semicolon and atici_no, all
        // unescaped. With no shooter record, the payload ends right after the semicolon.
        b.Karekod("PK-UYELIK:" + u.Metin("uyelik_no") + ";" + atici?.Metin("atici_no"), 70, Hiza.Sol);
    }

    /// <summary>Merkezi kayıt listesi dökümü (A4 yatay) — güne ait seansların merkezi kayıt alanları ve durumu</summary>
    public static void MerkeziKayitListesi(BelgeYazici b, Uygulama app, string gun)
    {
        // Landscape is switched on only when the writer is not in Fis mode. DenetimPaketi passes
        // its own writer here, so the same check applies there.
        if (!b.Fis) b.Yatay = true;
        var seanslar = Pk.GununSeanslari(app, gun);
        // Identity cells are masked whenever Pk.KimlikGorur(app) is false; the flag is handed to
        // Pk.MerkeziSatir for each row.
        bool maskeli = !Pk.KimlikGorur(app);
        // The "silah_kaynagi" field is removed here, and the same key is removed from every row
        // below. This keeps header and cell counts equal; dropping only one of the two filters
        // would shift the columns.
        var alanlar = Pk.MerkeziAlanListesi(app).Where(a => a.Item1 != "silah_kaynagi").ToList();
        // "Girildi" counts sessions whose status is exactly "girildi". Every other value,
        // including empty, is counted as pending or error, so the two counts always add up to the
        // session total.
        b.TanimTablosu(("Gün", Tr.TarihUzun(gun, true)), ("Seans", seanslar.Count.ToString(Pk.Inv)),
            ("Girildi", seanslar.Count(s => s.Metin("merkezi_kayit_durumu") == "girildi").ToString(Pk.Inv)),
            ("Bekleyen / hata", seanslar.Count(s => s.Metin("merkezi_kayit_durumu") != "girildi").ToString(Pk.Inv)));
        // The header is "#", "Seans", one label per field, then "Merkezi kayıt", matching the cell
        // order built for each row.
        var basliklar = new List<string> { "#", "Seans" };
        basliklar.AddRange(alanlar.Select(a => a.Item2));
        basliklar.Add("Merkezi kayıt");
        // The counter is captured by the row lambda and increments as rows are enumerated, giving
        // 1, 2, 3…. It relies on the rows being enumerated once, in order.
        int sira = 0;
        BelgeServisi.TabloYaz(b, basliklar, seanslar.Select(s =>
        {
            // A field flagged Eksik prints "EKSİK" instead of its value. Other values are escaped.
            var satir = Pk.MerkeziSatir(app, s, null, maskeli).Where(a => a.Anahtar != "silah_kaynagi").ToList();
            var c = new List<string> { (++sira).ToString(Pk.Inv), K(s.Metin("seans_no")) };
            c.AddRange(satir.Select(x => x.Eksik ? "EKSİK" : K(x.Deger)));
            // The status label is followed by the entry timestamp on a new line only when
            // merkezi_kayit_zamani is set.
            c.Add(app.Goster("atis_seans", "merkezi_kayit_durumu", s["merkezi_kayit_durumu"]) +
                (Cevir.Bos(s["merkezi_kayit_zamani"]) ? string.Empty : "\n" + Tr.TarihSaatBicim(s["merkezi_kayit_zamani"])));
            return (IReadOnlyList<string>)c;
        }));
        // On a day with no sessions, the table is still written with headers only, and this note
        // follows it.
        if (seanslar.Count == 0) b.Not("Bu gün seans yok.");
        // A fixed note stating that the list is for checking entries and that the program sends
        // nothing to the central system.
        b.Not("Liste, merkezi kayıt sistemine girilen verilerin kontrolü içindir; program merkezi kayıt sistemine veri göndermez.");
        // Three signature labels are passed as an array.
        b.Imzalar(["Hazırlayan", "Kontrol eden", "Sorumlu müdür"]);
    }

    /// <summary>Gün sonu mutabakat tutanağı — fişek mutabakatı, silah kasası ve kasa, açılan olaylar</summary>
    public static void KapanisTutanagi(BelgeYazici b, Kayit k, Uygulama app)
    {
        // When para is false, the cash rows are left out of the safe section. The ammo and weapon
        // counts are printed regardless.
        bool para = Pk.ParaGorur(app);
        b.Kutular(new KutuIcerigi("Gün", "**" + Tr.TarihUzun(k["tarih"], true) + "**", "Kapanış no: " + K(k.Metin("kapanis_no")), "Durum: " + app.Goster("gunluk_kapanis", "durum", k["durum"])),
            new KutuIcerigi("Gün özeti", "Seans: " + Tr.SayiBicim(k["seans_sayisi"], 0) + " · atıcı: " + Tr.SayiBicim(k["atici_sayisi"], 0),
            "Açık seans: " + Tr.SayiBicim(k["acik_seans_sayisi"], 0), "Merkezi kayıt bekleyen: " + Tr.SayiBicim(k["merkezi_kayit_bekleyen"], 0)));
        // The explanation for pending central entries is printed only when one was recorded.
        if (!Cevir.Bos(k["merkezi_kayit_gerekce"])) b.UzunMetin("Bekleyen merkezi kayıt gerekçesi", k.Metin("merkezi_kayit_gerekce"));

        b.Bolum("Fişek mutabakatı");
        // The reconciliation lines belong to this closing record. The "Sayılan" cell shows the
        // total followed by "(boxes + loose)".
        var kalemler = app.Kalemler("gunluk_kapanis", k.Id);
        // Footer totals: "Beklenen" and "Sayılan" are summed from the lines, while the difference
        // total comes from the record's fisek_fark_toplam field rather than from summing each
        // line's "fark".
        b.Tablo(["Çap", "Ürün", "Açılış", "Giriş", "Satış", "Diğer çıkış", "Beklenen", "Sayılan (kutu + açık)", "Fark", "Açıklama"],
            kalemler.Select(x => new[]
            {
                Pk.CapAdi(app, x["cap"]), K(app.GorunumAdi("urun", x.Tam("urun_id"))), Tr.SayiBicim(x["acilis"], 0), Tr.SayiBicim(x["giris"], 0),
                Tr.SayiBicim(x["satis"], 0), Tr.SayiBicim(x["diger_cikis"], 0), Tr.SayiBicim(x["beklenen"], 0),
                Tr.SayiBicim(x["sayilan"], 0) + " (" + Tr.SayiBicim(x["sayilan_kutu"], 0) + " + " + Tr.SayiBicim(x["sayilan_acik"], 0) + ")",
                Tr.SayiBicim(x["fark"], 0), K(x.Metin("fark_aciklama"))
            }), sayilar: [2, 3, 4, 5, 6, 7, 8], toplam: ["Toplam", null, null, null, null, null,
            Tr.SayiBicim(kalemler.Sum(x => x.Tam("beklenen")), 0), Tr.SayiBicim(kalemler.Sum(x => x.Tam("sayilan")), 0), Tr.SayiBicim(k["fisek_fark_toplam"], 0), null]);

        // The four weapon-safe rows are always present. An empty count note prints "—".
        b.Bolum("Silah kasası ve kasa");
        var satirlar = new List<(string, string)>
        {
            ("Kasada olması gereken silah", Tr.SayiBicim(k["silah_beklenen"], 0)), ("Sayılan silah", Tr.SayiBicim(k["silah_sayilan"], 0)),
            ("Silah farkı", Tr.SayiBicim(k["silah_fark"], 0)), ("Eksik / fazla", Bos(k.Metin("silah_sayim_notu"), "—"))
        };
        // The eight cash rows are appended only when para is true. The cash difference is wrapped
        // in bold markers.
        if (para) satirlar.AddRange(new[]
        {
            ("Kasa devri", Tr.ParaBicim(k["kasa_devir"], "₺")), ("Nakit tahsilat", Tr.ParaBicim(k["nakit_tahsilat"], "₺")),
            ("Kasa çıkışı", Tr.ParaBicim(k["kasa_cikis"], "₺")), ("Beklenen nakit", Tr.ParaBicim(k["kasa_beklenen_nakit"], "₺")),
            ("Sayılan nakit", Tr.ParaBicim(k["kasa_sayilan_nakit"], "₺")), ("Kasa farkı", "**" + Tr.ParaBicim(k["kasa_fark"], "₺") + "**"),
            ("Kredi kartı", Tr.ParaBicim(k["kart_toplam"], "₺")), ("Havale / EFT", Tr.ParaBicim(k["havale_toplam"], "₺"))
        });
        // The list is converted to an array for the TanimTablosu call.
        b.TanimTablosu(satirlar.ToArray());

        // Incidents linked to this closing by gunluk_kapanis_id are listed in id order. The
        // section and its heading appear only if at least one exists. Descriptions pass through
        // Tr.Kisalt with 160.
        var olaylar = app.Listele("olay", new Kosul { ["gunluk_kapanis_id"] = k.Id }, "id ASC");
        if (olaylar.Count > 0)
        {
            b.Bolum("Açılan olay kayıtları");
            b.Tablo(["Olay no", "Tür", "Ağırlık", "Açıklama"],
                olaylar.Select(o => new[] { K(o.Metin("olay_no")), app.Goster("olay", "olay_turu", o["olay_turu"]), app.Goster("olay", "agirlik", o["agirlik"]), K(Tr.Kisalt(o.Metin("aciklama"), 160)) }));
        }
        // The free-text explanation and the lock-opening notes are each printed only when set.
        if (!Cevir.Bos(k["aciklama"])) b.UzunMetin("Açıklama", k.Metin("aciklama"));
        if (!Cevir.Bos(k["kilit_acma_gerekce"])) b.UzunMetin("Kilit açma kayıtları", k.Metin("kilit_acma_gerekce"));

        // The counter's signature name is null when sayim_yapan_id is empty. The cash-officer line
        // never carries a name, and the approver name is the raw "onaylayan" value.
        b.Imzalar(new Imza("Sayımı yapan", Cevir.Bos(k["sayim_yapan_id"]) ? null : app.GorunumAdi("personel", k.Tam("sayim_yapan_id"))),
            new Imza("Kasa sorumlusu"), new Imza("Onaylayan", Pk.Metin(k["onaylayan"])));
    }

    /// <summary>Silah defteri raporu — silahın ilk kullanımından bugüne</summary>
    public static void SilahDefteriBelge(BelgeYazici b, Kayit s, Uygulama app)
    {
        // Finds the earliest session date on which this weapon appears on any session line,
        // through a parameterised query on the weapon id.
        string ilk = Pk.Metin(app.Db.DegerMetin("SELECT MIN(x.`tarih`) FROM `atis_seans_kalem` k JOIN `atis_seans` x ON x.`id` = k.`seans_id` WHERE k.`silah_id` = ?", s.Id));
        // The start date is that earliest date only when it is non-null and at least ten
        // characters long. Otherwise it falls back to Pk.GunOnce(30). The period then runs to
        // Tr.Bugun().
        string bas = ilk != null && ilk.Length >= 10 ? ilk : Pk.GunOnce(30);
        // The same start and end values are passed to the ledger calculation and to the printed
        // period, so the header matches the rows.
        SilahDefteriYaz(b, app, Pk.PoligonSilahDefteri(app, s.Id, bas, Tr.Bugun()), bas, Tr.Bugun());
    }

    /// <summary>Silah defteri (poligon silahı) — belge gövdesi; denetim paketi de kullanır</summary>
    public static void SilahDefteriYaz(BelgeIcerigi b, Uygulama app, Pk.SilahDefteri d, string bas, string bit)
    {
        // When identity viewing is not permitted, shooter text in the rows is masked through
        // DefterlerSayfasi.AticiMetni.
        bool maskeli = !Pk.KimlikGorur(app);
        // The header shows the weapon, serial, calibre, period and the opening and closing
        // counters taken from the calculated ledger.
        b.TanimTablosu(("Silah", K(d.Baslik)), ("Seri no", K(d.SeriNo)), ("Çap", d.Cap),
            ("Dönem", Tr.TarihBicim(bas) + " – " + Tr.TarihBicim(bit)),
            ("Açılış sayacı", Tr.SayiBicim(d.Acilis, 0)), ("Kapanış sayacı", Tr.SayiBicim(d.Kapanis, 0)));
        // The row counter is incremented inside the Select, so row numbers follow the order of
        // d.Satirlar. Footer: the session count, the sum of Atilan, and the closing counter placed
        // under the running-counter column.
        int sira = 0;
        b.Tablo(["Sıra", "Tarih", "Saat", "Seans no", "Atıcı", "Hat", "Atılan", "Yürüyen sayaç"],
            d.Satirlar.Select(s => new[] { (++sira).ToString(Pk.Inv), Tr.TarihBicim(s.Tarih), s.Saat, K(s.SeansNo),
                    K(DefterlerSayfasi.AticiMetni(app, s.AticiId, maskeli)), K(s.Hat), Tr.SayiBicim(s.Atilan, 0), Tr.SayiBicim(s.Sayac, 0) }),
            sayilar: [0, 6, 7],
            toplam: [null, null, null, d.Satirlar.Count + " seans", null, null, Tr.SayiBicim(d.Satirlar.Sum(s => s.Atilan), 0), Tr.SayiBicim(d.Kapanis, 0)]);
        // The empty-period note follows a table that has headers and the footer only.
        if (d.Satirlar.Count == 0) b.Not("Dönemde kullanım yok.");
        // The same two signature labels are used by the calibre ledger.
        b.Imzalar("Silah ve mühimmat sorumlusu", "Sorumlu müdür");
    }

    /// <summary>Çap defteri raporu (A4 yatay) — son 30 gün</summary>
    public static void CapDefteriBelge(BelgeYazici b, Kayit u, Uygulama app)
    {
        // Sets landscape without checking b.Fis, unlike MerkeziKayitListesi.
        b.Yatay = true;
        // The calibre is taken from the record's "cap" field. The window is Pk.GunOnce(30) to
        // Tr.Bugun(), and the same values go to both the calculation and the header.
        string cap = u.Metin("cap");
        string bas = Pk.GunOnce(30);
        CapDefteriYaz(b, app, Pk.CapDefteriHesapla(app, cap, bas, Tr.Bugun()), bas, Tr.Bugun());
    }

    /// <summary>Çap defteri — belge gövdesi</summary>
    public static void CapDefteriYaz(BelgeIcerigi b, Uygulama app, Pk.CapDefteri d, string bas, string bit)
    {
        // The masking rule is the same as in the weapon ledger. Rows with an AticiId above zero
        // show shooter text; others show their Aciklama.
        bool maskeli = !Pk.KimlikGorur(app);
        b.TanimTablosu(("Çap", d.CapAdi), ("Dönem", Tr.TarihBicim(bas) + " – " + Tr.TarihBicim(bit)),
            ("Açılış bakiyesi", Tr.SayiBicim(d.Acilis, 0)), ("Kapanış bakiyesi", Tr.SayiBicim(d.Kapanis, 0)));
        // Zero quantities print as empty cells through SifirsizSayi, and a zero Fark also prints
        // empty, so only actual movements stand out. The Bakiye cell always prints, even at zero.
        // The footer sums each quantity column and repeats the closing balance.
        BelgeServisi.TabloYaz(b, ["Tarih", "Tür", "Belge", "Açıklama / atıcı", "Giriş", "Satış", "İade", "Kullanılan", "Kendi f.", "Çıkış", "Fark", "Bakiye"],
            d.Satirlar.Select(s => (IReadOnlyList<string>)new[] { Tr.TarihBicim(s.Tarih), s.Tur, K(s.Belge),
                K(s.AticiId > 0 ? DefterlerSayfasi.AticiMetni(app, s.AticiId, maskeli) : s.Aciklama),
                SifirsizSayi(s.Giris), SifirsizSayi(s.Satis), SifirsizSayi(s.Iade), SifirsizSayi(s.Kullanilan), SifirsizSayi(s.KendiFisek), SifirsizSayi(s.Cikis),
                s.Fark == 0 ? string.Empty : Tr.SayiBicim(s.Fark, 0), Tr.SayiBicim(s.Bakiye, 0) }),
            [4, 5, 6, 7, 8, 9, 10, 11],
            ["Toplam", null, null, null, Tr.SayiBicim(d.Satirlar.Sum(s => s.Giris), 0), Tr.SayiBicim(d.Satirlar.Sum(s => s.Satis), 0),
                Tr.SayiBicim(d.Satirlar.Sum(s => s.Iade), 0), Tr.SayiBicim(d.Satirlar.Sum(s => s.Kullanilan), 0),
                Tr.SayiBicim(d.Satirlar.Sum(s => s.KendiFisek), 0), Tr.SayiBicim(d.Satirlar.Sum(s => s.Cikis), 0),
                Tr.SayiBicim(d.Satirlar.Sum(s => s.Fark), 0), Tr.SayiBicim(d.Kapanis, 0)]);
        // The empty-period note follows the table, which is still written with its totals row.
        if (d.Satirlar.Count == 0) b.Not("Dönemde hareket yok.");
        // The formula note is fixed text. Bakiye values are taken from the calculated rows and are
        // not recomputed here.
        b.Not("Bakiye = açılış + giriş − (satış − iade) − çıkış ± sayım farkı. Kendi fişeğiyle atılan adet stoku etkilemez.");
        b.Imzalar("Silah ve mühimmat sorumlusu", "Sorumlu müdür");
    }

    /// <summary>Olay tutanağı (A4)</summary>
    public static void OlayTutanagi(BelgeYazici b, Kayit o, Uygulama app)
    {
        // The shooter lookup may be null. The "İlgili" box then prints "—" for the shooter, and
        // each linked seans, weapon or lane prints "—" when its id is empty.
        var atici = Pk.Bul(app, "atici", o["atici_id"]);
        b.Kutular(new KutuIcerigi("Olay", "No: **" + K(o.Metin("olay_no")) + "**", "Tarih / saat: " + Tr.TarihSaatBicim(o["tarih_saat"]),
            "Tür: " + app.Goster("olay", "olay_turu", o["olay_turu"]), "Ağırlık: **" + app.Goster("olay", "agirlik", o["agirlik"]) + "**"),
            new KutuIcerigi("İlgili", "Atıcı: " + (atici == null ? "—" : K(Pk.AdSoyad(atici)) + " · " + K(Pk.KimlikGoster(app, atici))),
            "Seans: " + (Cevir.Bos(o["atis_seans_id"]) ? "—" : K(app.GorunumAdi("atis_seans", o.Tam("atis_seans_id")))),
            "Silah: " + (Cevir.Bos(o["silah_id"]) ? "—" : K(app.GorunumAdi("silah", o.Tam("silah_id")))),
            "Hat: " + (Cevir.Bos(o["hat_id"]) ? "—" : K(app.GorunumAdi("hat", o.Tam("hat_id"))))));
        // The description is printed as given, while an empty action-taken field prints a long
        // dotted line to be filled in by hand.
        b.UzunMetin("Olayın açıklaması", o.Metin("aciklama"));
        b.UzunMetin("Alınan önlem", Cevir.Bos(o["alinan_onlem"]) ? "………………………………………………………………" : o.Metin("alinan_onlem"));
        // The police row includes the notification timestamp only when kolluk_bildirimi is true.
        // The blacklist and closing rows print "—" when unset.
        b.TanimTablosu(("Kolluk bildirimi", o.Bool("kolluk_bildirimi") ? "Yapıldı · " + Tr.TarihSaatBicim(o["bildirim_tarih_saat"]) : "Yapılmadı"),
            ("Kara liste", o.Bool("kara_listeye_alindi") ? "Atıcı kara listeye alındı" : "—"),
            ("Durum", app.Goster("olay", "durum", o["durum"])), ("Kapanış", Cevir.Bos(o["kapanis_tarihi"]) ? "—" : Tr.TarihBicim(o["kapanis_tarihi"])));
        b.Imzalar("Tutanağı düzenleyen", "Atış sorumlusu", "İlgili kişi / tanık");
    }

    /// <summary>Kurs devam listesi (A4 yatay)</summary>
    public static void KursDevam(BelgeYazici b, Kayit k, Uygulama app)
    {
        // Sets landscape unconditionally before the wide attendance grid.
        b.Yatay = true;
        b.Kutular(new KutuIcerigi("Kurs", "**" + K(k.Metin("kurs_no") + " · " + k.Metin("ad")) + "**", app.Goster("kurs", "kurs_turu", k["kurs_turu"]),
            Tr.TarihBicim(k["baslangic_tarihi"]) + " – " + Tr.TarihBicim(k["bitis_tarihi"]) + " · " + K(k.Metin("gun_saat"))),
            new KutuIcerigi("Eğitmen ve kurallar", "Eğitmen: " + K(app.GorunumAdi("personel", k.Tam("egitmen_id"))),
                "Oturum: " + Tr.SayiBicim(k["oturum_sayisi"], 0) + " · asgari devam %" + Tr.SayiKisa(k["asgari_devam_yuzde"], 1),
                "Geçme puanı: " + Tr.SayiBicim(k["gecme_puani"], 0) + (Cevir.Bos(k["kurum_id"]) ? string.Empty : " · Kurum: " + K(app.GorunumAdi("kurum", k.Tam("kurum_id"))))));
        // The number of session columns is clamped to 1–12. A course with oturum_sayisi 0 gets one
        // column, and one with 20 gets twelve.
        int oturum = (int)Math.Clamp(k.Tam("oturum_sayisi"), 1, 12);
        // The header is "#", "Katılımcı", one "N. ot." column per clamped session, then the four
        // result columns.
        var basliklar = new List<string> { "#", "Katılımcı" };
        for (int i = 1; i <= oturum; i++) basliklar.Add(i + ". ot.");
        basliklar.AddRange(["Devam", "Atış", "Teori", "Sonuç"]);
        // The row counter is incremented as participants are enumerated, in the order returned by
        // app.Kalemler.
        int sira = 0;
        BelgeServisi.TabloYaz(b, basliklar, app.Kalemler("kurs", k.Id).Select(x =>
        {
            var c = new List<string> { (++sira).ToString(Pk.Inv), K(app.GorunumAdi("atici", x.Tam("atici_id"))) };
            // Marks X for sessions 1 up to katildigi_oturum. Attending 3 of 5 gives X, X, X and
            // two blanks. Only the count is stored, so the X marks cannot show which sessions were
            // missed.
            for (int i = 1; i <= oturum; i++) c.Add(i <= x.Tam("katildigi_oturum") ? "X" : string.Empty);
            // Empty shooting and theory scores print blank. The result label is followed by the
            // certificate number on a new line when one exists.
            c.AddRange(["%" + Tr.SayiKisa(x["devam_yuzde"], 1), Cevir.Bos(x["atis_puani"]) ? string.Empty : Tr.SayiBicim(x["atis_puani"], 0),
                Cevir.Bos(x["teori_puani"]) ? string.Empty : Tr.SayiBicim(x["teori_puani"], 0),
                app.Goster("kurs_katilimci", "sonuc", x["sonuc"]) + (Cevir.Bos(x["sertifika_no"]) ? string.Empty : "\n" + x.Metin("sertifika_no"))]);
            return (IReadOnlyList<string>)c;
        }), varsayilanBoyut: 22);
        // The signature labels come after the table.
        b.Imzalar("Eğitmen", "Poligon sorumlusu");
    }

    /// <summary>Eğitim katılım belgesi — başarılı katılımcı başına bir sayfa</summary>
    public static void Sertifika(BelgeYazici b, Kayit k, Uygulama app)
    {
        // Only participants whose sonuc is exactly "basarili" get a page. With none, nothing at
        // all is written, not even a heading.
        var basarili = app.Kalemler("kurs", k.Id).Where(x => x.Metin("sonuc") == "basarili").ToList();
        bool ilk = true;
        foreach (var d in basarili)
        {
            // A page break is inserted before every certificate except the first, so the document
            // never begins with a blank page.
            if (!ilk) b.SayfaSonu();
            ilk = false;
            // The shooter lookup may be null. The name line below then relies on Pk.AdSoyad and
            // Pk.KimlikMaskeli receiving null.
            var atici = Pk.Bul(app, "atici", d["atici_id"]);
            b.Bosluk(24);
            b.Paragraf("ATIŞ EĞİTİMİ KATILIM BELGESİ", Hiza.Ortala, false, 22);
            b.Paragraf("Sertifika no: **" + K(d.Metin("sertifika_no")) + "**", Hiza.Ortala, false);
            b.Bosluk(18);
            b.Paragraf("Sayın **" + K(Pk.AdSoyad(atici)) + "** (" + K(Pk.KimlikMaskeli(atici)) + "),", Hiza.Ortala, false, 13);
            // When bitis_tarihi is empty, the start date is reused as the end, so a one-day course
            // reads "X – X". A theory score phrase is added only when teori_puani is set.
            b.Paragraf(Tr.TarihBicim(k["baslangic_tarihi"]) + " – " + Tr.TarihBicim(Cevir.Bos(k["bitis_tarihi"]) ? k["baslangic_tarihi"] : k["bitis_tarihi"]) +
                " tarihleri arasında " + Firma(app) + " tarafından düzenlenen **" + K(k.Metin("ad")) + "** (" + app.Goster("kurs", "kurs_turu", k["kurs_turu"]) + ") eğitimine " +
                "%" + Tr.SayiKisa(d["devam_yuzde"], 1) + " devamla katılmış ve atış puanı " + Tr.SayiBicim(d["atis_puani"], 0) +
                (Cevir.Bos(d["teori_puani"]) ? string.Empty : ", teori puanı " + Tr.SayiBicim(d["teori_puani"], 0)) + " ile başarılı olmuştur.", Hiza.Ortala, false, 12);
            b.Bosluk(12);
            // The details table repeats the course number, session count, certificate date and
            // instructor for the holder.
            b.TanimTablosu(("Kurs no", K(k.Metin("kurs_no"))), ("Oturum", Tr.SayiBicim(k["oturum_sayisi"], 0)),
                ("Belge tarihi", Tr.TarihBicim(d["sertifika_tarihi"])), ("Eğitmen", K(app.GorunumAdi("personel", k.Tam("egitmen_id")))));
            // The QR payload joins the certificate number, course number and masked identity with
            // semicolons after "PK-SRT:".
            b.Karekod("PK-SRT:" + d.Metin("sertifika_no") + ";" + k.Metin("kurs_no") + ";" + Pk.KimlikMaskeli(atici), 80, Hiza.Ortala);
            b.Imzalar(new Imza("Eğitmen", app.GorunumAdi("personel", k.Tam("egitmen_id"))), new Imza("Sorumlu müdür"));
            // A closing note that this is a participation document.
            b.Not("Bu belge katılım belgesidir; mevzuatın öngördüğü resmî sertifika yerine geçip geçmediği ilgili kurumca değerlendirilir.");
        }
    }

    /// <summary>Kurum / birlik ekstresi (A4) — dönem devir + hareketler + personel bazlı atış dökümü</summary>
    public static void KurumEkstre(BelgeYazici b, Kayit kurum, Uygulama app)
    {
        // Uses a fixed window of Pk.GunOnce(180) to Tr.Bugun().
        KurumEkstreYaz(b, app, kurum, Pk.GunOnce(180), Tr.Bugun());
    }

    /// <summary>
    /// The statement body. It takes a BelgeIcerigi and explicit bounds, so it can be reused with
    /// any period.
    /// </summary>
    public static void KurumEkstreYaz(BelgeIcerigi b, Uygulama app, Kayit kurum, string bas, string bit)
    {
        // Opening balance is the sum of Borc minus Alacak over movements dated before bas, using
        // ordinal string comparison, which depends on dates being stored as sortable strings.
        // Earlier debits of 1000 and credits of 400 give a balance of 600.
        var tum = Pk.CariHareketler(app, kurum.Id);
        decimal devir = tum.Where(x => string.CompareOrdinal(x.Tarih, bas) < 0).Sum(x => x.Borc - x.Alacak);
        // Movements in the period are those with bas ≤ Tarih ≤ bit, compared the same way and kept
        // in the order returned by Pk.CariHareketler.
        var hareketler = tum.Where(x => string.CompareOrdinal(x.Tarih, bas) >= 0 && string.CompareOrdinal(x.Tarih, bit) <= 0).ToList();
        // The tax line appears only when vkn is set. The overdue amount comes from a separate
        // Pk.VadesiGecen call.
        b.Kutular(new KutuIcerigi("Sayın", "**" + K(kurum.Metin("unvan")) + "**", K(kurum.Metin("adres")),
                Cevir.Bos(kurum["vkn"]) ? string.Empty : "VKN: " + K(kurum.Metin("vkn")) + " · " + K(kurum.Metin("vergi_dairesi")) + " V.D."),
            new KutuIcerigi("Ekstre", "Dönem: " + Tr.TarihBicim(bas) + " – " + Tr.TarihBicim(bit),
                "Vade: " + kurum.Tam("odeme_vadesi_gun") + " gün", "Vadesi geçen: **" + Tr.ParaBicim(Pk.VadesiGecen(app, kurum.Id), "₺") + "**"));
        // The running balance starts from the opening balance, and the opening row is added first
        // with empty debit and credit cells.
        decimal bakiye = devir;
        var satirlar = new List<IReadOnlyList<string>>
        {
            new[] { Tr.TarihBicim(bas), "Devir", "Dönem başı bakiyesi", null, null, Tr.ParaBicim(devir, "₺") }
        };
        foreach (var h in hareketler)
        {
            // Each movement adds Borc − Alacak. From 600, a debit of 200 gives 800 and a credit of
            // 500 then gives 300. Debit and credit cells are null when their value is zero.
            bakiye += h.Borc - h.Alacak;
            satirlar.Add(new[] { Tr.TarihBicim(h.Tarih), h.Tur, K(h.Aciklama), h.Borc > 0 ? Tr.ParaBicim(h.Borc, "₺") : null,
                h.Alacak > 0 ? Tr.ParaBicim(h.Alacak, "₺") : null, Tr.ParaBicim(bakiye, "₺") });
        }
        // The footer holds the period's debit and credit sums and the final running balance.
        b.Tablo(["Tarih", "Tür", "Açıklama", "Borç", "Alacak", "Bakiye"], satirlar, [3, 4, 5],
            [null, null, "Dönem toplamı", Tr.ParaBicim(hareketler.Sum(x => x.Borc), "₺"), Tr.ParaBicim(hareketler.Sum(x => x.Alacak), "₺"), Tr.ParaBicim(bakiye, "₺")]);
        // The current balance comes from Pk.KurumBakiye, not from the running balance above.
        b.Toplamlar([("Güncel bakiye", Tr.ParaBicim(Pk.KurumBakiye(app, kurum.Id), "₺"))]);

        // The personnel section appears only when PersonelDokumu returns rows. Its footer counts
        // distinct personnel names and rows, labelled as sessions, and sums the ammo.
        var personeller = KurumEkstreSayfasi.PersonelDokumu(app, kurum.Id, bas, bit);
        if (personeller.Count > 0)
        {
            b.Bolum("Personel atış dökümü");
            b.Tablo(["Personel", "Tarih", "Seans", "Silah", "Çap", "Fişek"], personeller.Select(r => new[]
                { K(r.Personel), Tr.TarihBicim(r.Tarih), K(r.SeansNo), K(r.Silah), K(r.Cap), Tr.SayiBicim(r.Fisek, 0) }),
                [5], [personeller.Select(r => r.Personel).Distinct().Count() + " personel", null, personeller.Count + " seans", null, null, Tr.SayiBicim(personeller.Sum(r => r.Fisek), 0)]);
        }
        // The closing note and the two signature lines end the statement.
        b.Not("Ekstrede mutabık değilseniz 15 gün içinde bildirmenizi rica ederiz.");
        b.Imzalar("Düzenleyen", "Kurum yetkilisi (mutabakat)");
    }

    /// <summary>Toplu yetkili denetim paketi — dönemdeki merkezi gün dökümleri, defterler, kapanışlar, olaylar ve belge geçerlilik listesi aynı dosyada</summary>
    public static void DenetimPaketi(BelgeYazici b, Uygulama app, string bas, string bit)
    {
        // Collects the distinct session dates in the range, excluding cancelled sessions, in date
        // order. Each date becomes one daily-list section.
        var gunler = app.Db.Satirlar("SELECT DISTINCT `tarih` FROM `atis_seans` WHERE `tarih` >= ? AND `tarih` <= ? AND `durum` != 'iptal' ORDER BY `tarih`", bas, bit)
            .Select(r => r.Metin("tarih")).ToList();
        // Collects the distinct weapon ids on lines of non-cancelled sessions in the range,
        // ordered by id.
        var silahlar = app.Db.KolonTam("SELECT DISTINCT k.`silah_id` FROM `atis_seans_kalem` k JOIN `atis_seans` x ON x.`id` = k.`seans_id` WHERE k.`silah_id` IS NOT NULL AND x.`tarih` >= ? AND x.`tarih` <= ? AND x.`durum` != 'iptal' ORDER BY k.`silah_id`", bas, bit);
        // Calibres come from session lines unioned with stock-movement products, with bas and bit
        // supplied twice in placeholder order. Empty values are dropped, duplicates removed, and
        // the result sorted ordinally.
        var caplar = app.Db.Satirlar("SELECT DISTINCT k.`cap` FROM `atis_seans_kalem` k JOIN `atis_seans` x ON x.`id` = k.`seans_id` WHERE k.`cap` IS NOT NULL AND x.`tarih` >= ? AND x.`tarih` <= ? AND x.`durum` != 'iptal' UNION SELECT DISTINCT u.`cap` FROM `stok_hareket_kalem` k JOIN `stok_hareket` h ON h.`id` = k.`stok_hareket_id` JOIN `urun` u ON u.`id` = k.`urun_id` WHERE h.`tarih` >= ? AND h.`tarih` <= ? AND u.`cap` IS NOT NULL",
            bas, bit, bas, bit).Select(r => r.Metin("cap")).Where(c => c.Length > 0).Distinct().OrderBy(static c => c, StringComparer.Ordinal).ToList();
        // Closings are filtered by date. Incidents use bit + " 23:59:59" as the upper bound, so
        // incidents timed later on the final day are still included.
        var kapanislar = app.Listele("gunluk_kapanis", new Kosul { ["tarih >="] = bas, ["tarih <="] = bit }, "tarih ASC");
        var olaylar = app.Listele("olay", new Kosul { ["tarih_saat >="] = bas, ["tarih_saat <="] = bit + " 23:59:59" }, "tarih_saat ASC");

        // The contents table reports the counts of each section. The document-tracking count uses
        // app.Say on "belge_takip" with no date filter, the same unfiltered set listed in section
        // 6.
        b.Bolum("İçindekiler");
        b.Tablo(["Bölüm", "İçerik"], new[]
        {
            new[] { "1. Merkezi kayıt günlük dökümleri", gunler.Count + " gün" },
            new[] { "2. Silah defterleri", silahlar.Count + " poligon silahı" },
            new[] { "3. Çap / mühimmat defterleri", string.Join(", ", caplar.Select(c => Pk.CapAdi(app, c))) },
            new[] { "4. Gün sonu mutabakat tutanakları", kapanislar.Count + " kapanış (" + kapanislar.Count(k => k.Metin("durum") == "onaylandi") + " onaylı)" },
            new[] { "5. Olay kayıtları", olaylar.Count + " kayıt" },
            new[] { "6. Belge geçerlilik listesi", app.Say("belge_takip") + " belge" }
        });
        // The period, the preparer and the preparation time follow the contents table.
        b.TanimTablosu(("Dönem", Tr.TarihBicim(bas) + " – " + Tr.TarihBicim(bit)), ("Hazırlayan", K(Pk.Kullanici(app))), ("Hazırlanma", Tr.TarihSaatBicim(Tr.Simdi())));

        foreach (var gun in gunler)
        {
            // Each day starts on a new page, and MerkeziKayitListesi then writes on this same
            // writer, including its orientation check.
            b.SayfaSonu();
            b.Bolum("1. Merkezi kayıt dökümü — " + Tr.TarihUzun(gun, true));
            MerkeziKayitListesi(b, app, gun);
        }
        foreach (long silah in silahlar)
        {
            b.SayfaSonu();
            // Each weapon ledger covers exactly bas to bit, not the weapon's first use as in
            // SilahDefteriBelge.
            var d = Pk.PoligonSilahDefteri(app, silah, bas, bit);
            b.Bolum("2. Silah defteri — " + d.Baslik);
            SilahDefteriYaz(b, app, d, bas, bit);
        }
        foreach (string cap in caplar)
        {
            // Each calibre ledger is computed for the same period and written on its own page.
            b.SayfaSonu();
            b.Bolum("3. Çap defteri — " + Pk.CapAdi(app, cap));
            CapDefteriYaz(b, app, Pk.CapDefteriHesapla(app, cap, bas, bit), bas, bit);
        }
        foreach (var k in kapanislar)
        {
            b.SayfaSonu();
            b.Bolum("4. Gün sonu tutanağı — " + Tr.TarihBicim(k["tarih"]));
            // KapanisTutanagi writes each closing in full, including its incident table and
            // signatures.
            KapanisTutanagi(b, k, app);
        }
        // The incidents section always starts a new page. With no incidents, a note replaces the
        // table.
        b.SayfaSonu();
        b.Bolum("5. Olay kayıtları");
        if (olaylar.Count == 0) b.Not("Dönemde olay kaydı yok.");
        else BelgeServisi.TabloYaz(b, ["Olay no", "Tarih", "Tür", "Ağırlık", "Atıcı", "Açıklama", "Kolluk", "Durum"],
            olaylar.Select(o => (IReadOnlyList<string>)new[] { K(o.Metin("olay_no")), Tr.TarihSaatBicim(o["tarih_saat"]), app.Goster("olay", "olay_turu", o["olay_turu"]),
                app.Goster("olay", "agirlik", o["agirlik"]), Cevir.Bos(o["atici_id"]) ? "—" : K(app.GorunumAdi("atici", o.Tam("atici_id"))),
                K(Tr.Kisalt(o.Metin("aciklama"), 140)), o.Bool("kolluk_bildirimi") ? "Bildirildi" : "—", app.Goster("olay", "durum", o["durum"]) }));
        b.Bolum("6. Belge geçerlilik listesi");
        // Lists every tracked document ordered by end date ascending, whatever the audit period.
        BelgeServisi.TabloYaz(b, ["Belge", "Sahibi", "Belge no", "Veren kurum", "Bitiş", "Durum"],
            app.Listele("belge_takip", null, "bitis_tarihi ASC").Select(x =>
            {
                // The number of days from today to the end date decides the status: below zero is
                // "Süresi dolmuş", 0–60 prints "N gün kaldı" (45 gives "45 gün kaldı"), and
                // anything above prints "Geçerli".
                int gun = Tr.GunFarki(Tr.Bugun(), x["bitis_tarihi"]);
                // The owner is the personnel or weapon display name for those owner types. Any
                // other sahip_turu prints "Tesis".
                string sahip = x.Metin("sahip_turu") switch { "personel" => app.GorunumAdi("personel", x.Tam("personel_id")), "silah" => app.GorunumAdi("silah", x.Tam("silah_id")), _ => "Tesis" };
                return (IReadOnlyList<string>)new[] { app.Goster("belge_takip", "belge_turu", x["belge_turu"]), K(sahip), K(x.Metin("belge_no")),
                    K(x.Metin("veren_kurum")), Tr.TarihBicim(x["bitis_tarihi"]), gun < 0 ? "Süresi dolmuş" : gun <= 60 ? gun + " gün kaldı" : "Geçerli" };
            }));
        // The audit package ends with three signature labels after the last section.
        b.Imzalar("Hazırlayan", "Sorumlu müdür", "Denetim görevlisi");
    }

    // ============================================================= ORTAK

    internal static string SifirsizSayi(long x) => x == 0 ? string.Empty : Tr.SayiBicim(x, 0);
}
