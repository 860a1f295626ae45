/*
 * Builds the reception screen for a shooter and the form that opens a shooting session. Ciz reads
 * the page parameters from SayfaBaglami and resolves the shooter and reservation. With no shooter
 * it shows search results, a quick registration form or today's reservations. With a shooter it
 * shows a shooter card and a session form side by side. All screen state lives in b.Parametreler:
 * every control change writes the current selections back and calls b.Yenile, so the whole page is
 * rebuilt and the safety checklist is recomputed. Git replaces the entire parameter set before
 * refreshing, which is how each navigation here resets or redirects the screen.
 */
using System.Windows;
using System.Windows.Controls;
using CY.Arayuz;
using CY.Veri;

namespace PoligonKatip;

/// <summary>
/// Karşılama ekranı — kimlik okutulunca atıcı, rezervasyon, silahı, fişeği ve güvenlik kontrolü tek ekranda.
/// </summary>
public static class KarsilamaSayfasi
{
    /// <summary>
    /// Returns the parameter as a number only when it is non-empty and numeric, and 0 otherwise.
    /// Callers treat 0 as "not given": a missing "hat" and a value of "abc" both give 0.
    /// </summary>
    private static long Tam(SayfaBaglami b, string ad)
    {
        string? deger = Pk.Metin(b.Al(ad, null));
        return deger is { Length: > 0 } && Cevir.SayisalMi(deger) ? Cevir.Tam(deger) : 0;
    }

    /// <summary>
    /// Entry point for rendering. The order matters: ids come first from parameters, then from the
    /// bound entity, then from the reservation. Only after the shooter is known are weapons,
    /// memberships and the checklist loaded. The early-exit branch returns the bare panel, and the
    /// full branch wraps it in SayfaIcerigi with a title.
    /// </summary>
    public static object Ciz(Uygulama app, SayfaBaglami b)
    {
        Pk.UyelikDurumlariniGuncelle(app);

        // Explicit "atici"/"rez" parameters win. The bound entity id below is used only when the
        // matching parameter is missing or 0.
        long aticiId = Tam(b, "atici");
        long rezId = Tam(b, "rez");
        if (b.Varlik == "atici" && b.Id is { } a) aticiId = aticiId == 0 ? a : aticiId;
        if (b.Varlik == "rezervasyon" && b.Id is { } r) rezId = rezId == 0 ? r : rezId;

        var rezerv = Pk.Bul(app, "rezervasyon", rezId);
        // When only a reservation is known, its linked shooter is taken, so clicking a reservation
        // row can open the shooter directly.
        if (aticiId == 0 && rezerv is not null) aticiId = rezerv.Tam("atici_id");
        var atici = Pk.Bul(app, "atici", aticiId);

        string? q = Pk.Metin(b.Al("q", null));
        var sayfa = Ui.Dikey(16);

        // A positive "acilan" is set only after a session was saved. It puts the print card above
        // the fresh search. ParametreleriYaz removes it as soon as the form is touched again.
        long acilan = Tam(b, "acilan"); // işlem sonrası dönüş: seans fişi yazdırılabilsin
        if (acilan > 0 && app.Bul("atis_seans", acilan) is { } acik)
            sayfa.Children.Add(AcilanSeans(app, b, acik));

        sayfa.Children.Add(AramaKarti(app, b, q));

        if (atici is null)
        {
            // With exactly one match, nothing beyond the search card is added here. The search
            // button itself navigates straight to the single shooter.
            if (q.Length > 0)
            {
                var bulunan = Pk.AticiAra(app, q);
                if (bulunan.Count > 1)
                    sayfa.Children.Add(Ui.Kart(Ui.Tablo(
                            [new TabloSutunu("Atıcı", false, "*"), new TabloSutunu("Kimlik", false, "Auto"), new TabloSutunu("Son ziyaret", false, "Auto")],
                            bulunan.Select(a => (IEnumerable<object?>)[Ui.Kalin(Pk.AdSoyad(a)), Pk.KimlikMaskeli(a), Tr.TarihBicim(a["son_ziyaret"])]).ToList(),
                            bos: "Kayıt bulunamadı.",
                            satirTiklaninca: i => Git(b, new() { ["atici"] = bulunan[i].Id.ToString(Pk.Inv), ["rez"] = b.Al("rez") })),
                        $"{bulunan.Count} atıcı bulundu"));
                else if (bulunan.Count == 0)
                {
                    // A zero-match search offers the short form prefilled from the same text. The
                    // form is added only if the user may write shooter records, so without that
                    // permission only the notice appears.
                    sayfa.Children.Add(Ui.Uyari($"\"{q}\" ile kayıtlı atıcı bulunamadı; aşağıdaki kısa formla kaydedin.", "bilgi"));
                    if (app.Kimlik.Izin("atici", "yaz")) sayfa.Children.Add(KisaKayit(app, b, q));
                }
            }
            else sayfa.Children.Add(BugunkuRezervasyonlar(app, b));
            // Without a shooter, the page stops here, and no checklist or session form is built.
            return sayfa;
        }

        // Logs each time a user who can see identity numbers opens a shooter on this screen.
        if (Pk.KimlikGorur(app)) Pk.KimlikGoruntulemeKaydet(app, atici.Id, "karşılama");

        // Rezervasyon verilmediyse atıcının bugünkü ilk açık rezervasyonu.
        rezerv ??= app.Listele("rezervasyon", new Kosul
        {
            ["atici_id"] = atici.Id, ["tarih"] = Tr.Bugun(), ["durum"] = new[] { "talep", "onayli" },
        }, "baslangic_saati ASC", 1).FirstOrDefault();

        // Ordered by licence expiry descending, so the first entry is the weapon whose licence
        // runs longest. That entry becomes the default own weapon below.
        var silahlar = app.Listele("atici_silah", new Kosul { ["atici_id"] = atici.Id, ["aktif"] = 1 }, "ruhsat_bitis DESC");
        string? kaynak = Pk.Metin(b.Al("kaynak", null));
        // The default source is "kendi" when the shooter has active weapons and the reservation
        // did not ask for a rental weapon. Otherwise it is "kiralik". A source already in the
        // parameters always wins.
        if (string.IsNullOrEmpty(kaynak)) kaynak = silahlar.Count > 0 && rezerv?.Bool("kiralik_silah_talebi") != true ? "kendi" : "kiralik";
        long hatId = Tam(b, "hat");
        if (hatId == 0 && rezerv is not null) hatId = rezerv.Tam("hat_id");
        var hat = Pk.Bul(app, "hat", hatId);
        long asilahId = Tam(b, "asilah");
        if (asilahId == 0 && silahlar.Count > 0) asilahId = silahlar[0].Id;
        // The own weapon is accepted only if its id is among the shooter's active weapons. A stale
        // "asilah" for another shooter yields null.
        var seciliSilah = kaynak is "kendi" or "her_ikisi" ? silahlar.FirstOrDefault(s => s.Id == asilahId) : null;
        // The rental weapon is read only for sources that use one. Switching to "kendi" therefore
        // drops a previously chosen rental weapon from the line items.
        var seciliPSilah = kaynak is "kiralik" or "her_ikisi" ? Pk.Bul(app, "silah", Tam(b, "psilah")) : null;
        var seciliFisek = Pk.Bul(app, "urun", Tam(b, "fisek"));
        long adet = Tam(b, "adet");
        long egitmenId = Tam(b, "egitmen");
        if (egitmenId == 0 && rezerv is not null) egitmenId = rezerv.Tam("egitmen_id");

        var uyelikler = app.Listele("uyelik", new Kosul { ["atici_id"] = atici.Id, ["durum"] = "aktif" }, "bitis_tarihi ASC");
        string? uyelikSecim = Pk.Metin(b.Al("uyelik", null));
        // A non-empty "uyelik" parameter is taken as is. ParametreleriYaz stores "0" for
        // "Üyeliksiz", which parses to 0 and becomes null below, instead of falling back to the
        // earliest-expiring active membership.
        long uyelikId = uyelikSecim is { Length: > 0 } ? Cevir.Tam(uyelikSecim) : uyelikler.FirstOrDefault()?.Id ?? 0;

        // Aktif / planlanan eğitim kurslarından yeni oturum açılan atıcı için sunulan seçim.
        var kurslar = app.Db.Satirlar(
            "SELECT DISTINCT k.`id`, k.`kurs_no`, k.`ad` FROM `kurs` k JOIN `kurs_katilimci` c ON c.`kurs_id` = k.`id` " +
            "WHERE c.`atici_id` = ? AND k.`durum` IN ('planlandi','devam') AND COALESCE(c.`sonuc`,'') != 'ayrildi'", atici.Id);
        // A course id of 0 means "Kurs dışı" and is stored as null in the draft session.
        long kursId = Tam(b, "kurs");

        // Only the exact string "1" counts as the staff confirmation. ParametreleriYaz writes "1"
        // or removes the value.
        bool onay = b.Al("onay", null) == "1";
        var veri = new Kayit
        {
            ["tarih"] = Tr.Bugun(), ["atici_id"] = atici.Id, ["hat_id"] = hat?.Id,
            ["silah_kaynagi"] = kaynak, ["atici_silah_id"] = seciliSilah?.Id,
            ["egitmen_id"] = egitmenId > 0 ? egitmenId : null, ["uyelik_id"] = uyelikId > 0 ? uyelikId : null,
            ["kurs_id"] = kursId > 0 ? kursId : null, ["rezervasyon_id"] = rezerv?.Id,
            ["guvenlik_kontrol_onay"] = onay ? 1L : 0, ["durum"] = "acik", ["giris_saati"] = Pk.SaatSimdi(),
        };
        // The same line items feed the checklist, the price estimate and, rebuilt from the
        // parameters, the saved session.
        var kalemler = Kalemler(seciliPSilah, seciliFisek, adet);
        // The checklist is evaluated against an unsaved draft record, so it reflects the current,
        // not yet submitted, selections.
        var maddeler = Pk.GuvenlikKontrol(app, atici, veri, kalemler);

        var sol = Ui.Dikey(16, AticiKarti(app, b, atici, rezerv, maddeler));
        var sag = SeansFormu(app, b, atici, veri, kalemler, maddeler, silahlar, hat, seciliPSilah, seciliFisek, adet, uyelikler, kurslar);

        // Three columns: the shooter card takes 1 share, a 16 px gutter follows, and the form
        // takes 1.1 shares. The minimum widths keep both panels readable on narrow windows.
        var sutunlar = new Grid();
        sutunlar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star), MinWidth = 320 });
        sutunlar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(16) });
        sutunlar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.1, GridUnitType.Star), MinWidth = 340 });
        sol.VerticalAlignment = VerticalAlignment.Top;
        sag.VerticalAlignment = VerticalAlignment.Top;
        sutunlar.Children.Add(sol);
        Grid.SetColumn(sag, 2);
        sutunlar.Children.Add(sag);
        sayfa.Children.Add(sutunlar);
        // The subtitle shows the shooter number with identity display handled by Pk.KimlikGoster,
        // so masking follows its rules.
        return new SayfaIcerigi(sayfa, $"Karşılama — {Pk.AdSoyad(atici)}") { AltBaslik = $"{atici.Metin("atici_no")} · {Pk.KimlikGoster(app, atici)}" };
    }

    /// <summary>
    /// Builds the session line items from the chosen rental weapon and ammunition. Either item may
    /// be missing, and the result is an empty list when neither applies.
    /// </summary>
    private static List<Kayit> Kalemler(Kayit? psilah, Kayit? fisek, long adet)
    {
        var k = new List<Kayit>();
        // The rental item is always quantity 1 and marked as automatic. Its description carries
        // the inventory number.
        if (psilah is not null) k.Add(new Kayit { ["kalem_turu"] = "silah_kirasi", ["silah_id"] = psilah.Id, ["miktar"] = 1, ["kaynak"] = "otomatik", ["aciklama"] = "Kiralık silah " + psilah.Metin("envanter_no") });
        // Ammunition is added only for a positive count, so adet 0 with a product chosen adds
        // nothing.
        if (fisek is not null && adet > 0)
            k.Add(new Kayit
            {
                ["kalem_turu"] = "poligon_fisegi", ["urun_id"] = fisek.Id, ["cap"] = fisek["cap"],
                ["silah_id"] = psilah is not null && psilah.Metin("cap") == fisek.Metin("cap") ? psilah.Id : null,
                ["satin_alinan_adet"] = adet, ["iade_adet"] = 0, ["disari_cikan_adet"] = 0,
                ["birim_fiyat"] = fisek.Ondalik("satis_fiyati"), ["kdv_orani"] = fisek.Ondalik("kdv_orani"),
                ["kaynak"] = "elle",
            });
        return k;
    }

    /// <summary>
    /// Navigation within this page: replaces every parameter with p and re-renders. Any key not
    /// passed, such as a reservation or prior selections, is dropped.
    /// </summary>
    private static void Git(SayfaBaglami b, Dictionary<string, string?> p)
    {
        // Clearing first is what makes Git(b, new()) a full reset to the empty search screen.
        b.Parametreler.Clear();
        foreach (var (k, v) in p) b.Parametreler[k] = v;
        b.Yenile();
    }

    private static UIElement AramaKarti(Uygulama app, SayfaBaglami b, string? q)
    {
        // A card reader types like a keyboard, so a scan arrives as text in this box. Enter is
        // then caught to run the search without a click.
        var kutu = Ui.Metin(null, q, "T.C. kimlik no, pasaport no, atıcı no ya da ad soyad — kimlik / MRZ okuyucuyla okutabilirsiniz");
        kutu.Width = 460;
        kutu.Kutu.KeyDown += (_, e) =>
        {
            if (e.Key != System.Windows.Input.Key.Enter) return;
            e.Handled = true;
            Ara();
        };
        // Shared by the Enter key and the Bul button.
        void Ara()
        {
            string aranan = Pk.Metin(kutu.Deger);
            // Fewer than 2 characters (after Pk.Metin) only warns and stays on the page.
            if (aranan.Length < 2) { app.Bildir("uyari", "En az 2 karakter yazın ya da kimliği okutun."); return; }
            var bulunan = Pk.AticiAra(app, aranan);
            // Tek bulgu → doğrudan karşılama; bulunamadı → aynı metinle kısa kayıt formu; birden çok → liste.
            if (bulunan.Count == 1) Git(b, new() { ["atici"] = bulunan[0].Id.ToString(Pk.Inv) });
            else Git(b, new() { ["q"] = Pk.KimlikCoz(aranan).Item1 ?? aranan });
        }
        var ara = new WrapPanel();
        foreach (UIElement o in new UIElement[]
        {
            kutu, Ui.Buton("Bul", "ana", "ara", Ara), Ui.Buton("Temizle", "hayalet", "kapat", () => Git(b, new())),
        })
        {
            // Same spacing for each control so the row wraps evenly.
            if (o is FrameworkElement f) f.Margin = new Thickness(0, 4, 10, 4);
            ara.Children.Add(o);
        }
        return Ui.Kart(Ui.Dikey(6, ara, Ui.Ipucu("Okuyucu klavye gibi yazar; MRZ satırı okutulursa kimlik / pasaport numarası kendiliğinden ayıklanır.")), "Atıcıyı bulun");
    }

    /// <summary>Bugün beklenen rezervasyonlar; gecikenler işaretlenir.</summary>
    private static UIElement BugunkuRezervasyonlar(Uygulama app, SayfaBaglami b)
    {
        // Lists only today's reservations still in "talep" or "onayli", earliest start first,
        // matching the filter Ciz uses for the default reservation.
        var liste = app.Listele("rezervasyon", new Kosul { ["tarih"] = Tr.Bugun(), ["durum"] = new[] { "talep", "onayli" } }, "baslangic_saati ASC");
        if (liste.Count == 0)
            return Ui.Kart(Ui.Bos("Bugün bekleyen rezervasyon yok.", "takvim",
                Ui.Buton("Rezervasyon ekle", "ikincil", "ekle", () => Gezgin.YeniKayit("rezervasyon"))), "Bugün beklenenler");
        // The "Gecikti" badge replaces the status badge whenever Pk.GelmediOnerisi flags the row.
        return Ui.Kart(Ui.Tablo(
                [
                    new TabloSutunu("Saat", false, "Auto"), new TabloSutunu("Ad soyad", false, "*"), new TabloSutunu("Hat", false, "Auto"),
                    new TabloSutunu("Kişi", true, "Auto"), new TabloSutunu("Durum", false, "Auto"),
                ],
                liste.Select(r => (IEnumerable<object?>)[
                    r.Metin("baslangic_saati") + "–" + r.Metin("bitis_saati"), Ui.Kalin(r.Metin("iletisim_adi")),
                    app.GorunumAdi("hat", r.Tam("hat_id")), Tr.SayiBicim(r["kisi_sayisi"], 0),
                    Pk.GelmediOnerisi(app, r) ? Ui.Rozet("Gecikti", "kirmizi", true) : Ui.SecimRozeti(app, "rezervasyon", "durum", r["durum"]),
                ]).ToList(),
                bos: "Kayıt bulunamadı.",
                satirTiklaninca: i => Git(b, new()
                {
                    ["rez"] = liste[i].Id.ToString(Pk.Inv),
                    ["atici"] = Cevir.Bos(liste[i]["atici_id"]) ? null : liste[i].Tam("atici_id").ToString(Pk.Inv),
                    ["q"] = Cevir.Bos(liste[i]["atici_id"]) ? liste[i].Metin("iletisim_adi") : null,
                })), "Bugün beklenenler",
            aciklama: "Satıra tıklayınca atıcı karşılanır");
    }

    /// <summary>Yalnız ad ve kimlikle kısa atıcı kaydı; ayrıntı sonra.</summary>
    private static UIElement KisaKayit(Uygulama app, SayfaBaglami b, string q)
    {
        // Only the parsed number matters here. The second part of the tuple is ignored.
        var (numara, _) = Pk.KimlikCoz(q);
        // A Turkish ID is assumed only for exactly 11 ASCII digits. For example, "12345" or a
        // passport-style value gives false.
        bool tcNo = numara is { Length: 11 } && numara.All(char.IsAsciiDigit);
        // Nationality defaults to "tc" for an 11-digit number or when no number was found, such as
        // a name search. Any other number suggests a foreign document.
        var uyruk = Ui.Secim("Uyruk", [new SecimOgesi("tc", "T.C. vatandaşı"), new SecimOgesi("yabanci", "Yabancı uyruklu")], tcNo || numara is null ? "tc" : "yabanci");
        var kimlik = Ui.Metin("Kimlik / pasaport no", numara ?? "", null, true);
        // Names are prefilled only when the text held no identity number.
        var ayrilmis = numara is null ? q.Split(' ', StringSplitOptions.RemoveEmptyEntries) : [];
        // Every word but the last becomes the first name and the last word the surname. For
        // example, "A B C" gives ad "A B" and soyad "C". A single word fills only ad.
        var ad = Ui.Metin("Ad", ayrilmis.Length > 1 ? string.Join(" ", ayrilmis[..^1]) : ayrilmis.FirstOrDefault(), null, true);
        var soyad = Ui.Metin("Soyad", ayrilmis.Length > 1 ? ayrilmis[^1] : null, null, true);
        var dogum = Ui.Tarih("Doğum tarihi", null, true);
        var telefon = Ui.Metin("Telefon");
        var kvkk = Ui.OnayKutusu("KVKK aydınlatma metni okundu, imzalandı (bugün)");
        var feragat = Ui.OnayKutusu("Feragatname (risk kabul beyanı) imzalandı (bugün)");
        var riza = Ui.OnayKutusu("WhatsApp / e-posta iletişim izni (açık rıza)");
        var kaydet = Ui.Buton("Kaydet ve devam et", "ana", "kaydet", () =>
        {
            long id = 0;
            // The nationality choice decides which column receives the number: tckn for "tc",
            // pasaport_no for "yabanci". The other column is set to null.
            bool yab = uyruk.SeciliDeger == "yabanci";
            // Consent dates are stamped with today only for ticked boxes. KayitIslemleri.Dene runs
            // the save, and only a true result continues to the success steps.
            if (KayitIslemleri.Dene(app, () => id = app.Kaydet("atici", new Kayit
            {
                ["uyruk"] = yab ? "yabanci" : "tc", ["tckn"] = yab ? null : Pk.Metin(kimlik.Deger), ["pasaport_no"] = yab ? Pk.Metin(kimlik.Deger) : null,
                ["ad"] = ad.Deger, ["soyad"] = soyad.Deger, ["dogum_tarihi"] = dogum.Deger, ["telefon"] = telefon.Deger,
                ["atici_turu"] = yab ? "turist" : "bireysel",
                ["kvkk_aydinlatma_tarihi"] = kvkk.Deger ? Tr.Bugun() : null,
                ["feragat_imza_tarihi"] = feragat.Deger ? Tr.Bugun() : null,
                ["acik_riza_iletisim"] = riza.Deger ? 1 : 0,
            })))
            {
                KayitIslemleri.Duyur("atici", id);
                app.Bildir("basari", "Atıcı kaydedildi.");
                // After saving, the page moves to the new shooter and keeps any reservation
                // parameter, so a reservation-driven arrival stays linked.
                Git(b, new() { ["atici"] = id.ToString(Pk.Inv), ["rez"] = b.Al("rez") });
            }
        });
        return Ui.Kart(Ui.Dikey(12,
            Ui.Form((uyruk, AlanGenisligi.Ucte), (kimlik, AlanGenisligi.Ucte), (dogum, AlanGenisligi.Ucte), (ad, AlanGenisligi.Ucte), (soyad, AlanGenisligi.Ucte), (telefon, AlanGenisligi.Ucte)),
            Ui.Dikey(6, kvkk, feragat, riza),
            Ui.Yatay(8, kaydet, Ui.Buton("Ayrıntılı kayıt formu", "hayalet", "duzenle", () =>
            {
                // The detailed form returns an id only when a record was created. Cancelling
                // leaves the page as it is.
                if (Gezgin.YeniKayit("atici") is { } id) Git(b, new() { ["atici"] = id.ToString(Pk.Inv), ["rez"] = b.Al("rez") });
            }))), "Kısa atıcı kaydı", aciklama: "Acil durum kişisi, ruhsat ve diğer bilgiler sonra atıcı kartından tamamlanabilir");
    }

    /// <summary>Atıcı kartı, belge butonları ve kontrol özeti (salt okunur; onaylar ayrı buton).</summary>
    private static UIElement AticiKarti(Uygulama app, SayfaBaglami b, Kayit a, Kayit? rez, List<Pk.KontrolMaddesi> maddeler)
    {
        // Age is derived from birth date and may be null. It drives the age display and whether
        // the guardian form button appears.
        int? yas = Pk.Yas(a["dogum_tarihi"]);
        var kart = Ui.Dikey(12);
        if (a.Bool("kara_liste"))
            kart.Children.Add(Ui.Uyari("Bu atıcı kara listede: " + Pk.Metin(a["kara_liste_nedeni"]), "hata", "Seans açılamaz"));
        kart.Children.Add(Ui.TanimListesi(
            ("Atıcı no", a.Metin("atici_no")), ("Kimlik", Pk.KimlikGoster(app, a)),
            ("Yaş", yas is null ? "—" : yas + " (" + Tr.TarihBicim(a["dogum_tarihi"]) + ")"),
            ("Tür", app.Goster("atici", "atici_turu", a["atici_turu"])),
            ("Kurum", Cevir.Bos(a["kurum_id"]) ? "—" : app.GorunumAdi("kurum", a.Tam("kurum_id"))),
            ("Ziyaret", Tr.SayiBicim(a["ziyaret_sayisi"], 0) + (Cevir.Bos(a["son_ziyaret"]) ? "" : " · son " + Tr.TarihBicim(a["son_ziyaret"]))),
            ("Telefon", Tr.TelefonBicim(a.Metin("telefon"))),
            ("Acil durum", Pk.Metin(a["acil_kisi_adi"]) is { Length: > 0 } ak ? ak + " · " + Tr.TelefonBicim(a.Metin("acil_kisi_telefon")) : "—")));
        if (rez is not null)
            kart.Children.Add(Ui.Uyari($"Bugünkü rezervasyon: {rez.Metin("rezervasyon_no")} · {rez.Metin("baslangic_saati")}–{rez.Metin("bitis_saati")} · {app.GorunumAdi("hat", rez.Tam("hat_id"))}"
                                       + (rez.Ondalik("kapora") > 0 ? " · kapora " + Tr.ParaBicim(rez["kapora"], "₺") : ""), "bilgi"));

        // Buttons that record signatures need write permission and a non-anonymous shooter.
        bool izinYaz = app.Kimlik.Izin("atici", "yaz") && !a.Bool("anonim");
        var dugmeler = new WrapPanel();
        // Local helper that skips null entries and gives every button the same margin.
        void ekle(UIElement? o)
        {
            if (o is null) return;
            if (o is FrameworkElement f) f.Margin = new Thickness(0, 0, 8, 8);
            dugmeler.Children.Add(o);
        }
        ekle(Ui.Buton("KVKK / kayıt formu", "hayalet", "yazdir", () => Gezgin.Yazdir("atici", a.Id, "atici-kayit-formu")));
        ekle(Ui.Buton("Feragatname", "hayalet", "yazdir", () => Gezgin.Yazdir("atici", a.Id, "feragatname")));
        // The guardian consent form is offered only for shooters known to be under 18.
        if (yas is { } ys && ys < 18) ekle(Ui.Buton("Veli izin formu", "hayalet", "yazdir", () => Gezgin.Yazdir("atici", a.Id, "veli-izin")));
        if (izinYaz && Cevir.Bos(a["kvkk_aydinlatma_tarihi"])) ekle(Ui.Buton("KVKK imzalandı", "ikincil", "onay", () => AticiGuncelle(app, b, a.Id, new Kayit { ["kvkk_aydinlatma_tarihi"] = Tr.Bugun() })));
        // These buttons follow the checklist items by their exact names, so they disappear once
        // Pk.GuvenlikKontrol reports the item done.
        if (izinYaz && maddeler.Any(m => m.Ad == "Feragatname" && !m.Tamam)) ekle(Ui.Buton("Feragat bugün imzalandı", "ikincil", "onay", () => AticiGuncelle(app, b, a.Id, new Kayit { ["feragat_imza_tarihi"] = Tr.Bugun() })));
        if (izinYaz && maddeler.Any(m => m.Ad == "Veli izni" && !m.Tamam)) ekle(Ui.Buton("Veli izni alındı", "ikincil", "onay", () => AticiGuncelle(app, b, a.Id, new Kayit { ["veli_izin_tarihi"] = Tr.Bugun() })));
        ekle(Ui.Buton("Atıcı kartı", "hayalet", "kullanici", () => Gezgin.Ac("atici", a.Id)));
        // Refreshes only if a weapon was actually created, so the new weapon appears in the form.
        ekle(Ui.Buton("Yeni ruhsatlı silah", "hayalet", "ekle", () => { if (Gezgin.YeniKayit("atici_silah", new { atici_id = a.Id }) is not null) b.Yenile(); }));
        kart.Children.Add(dugmeler);

        // Counts only blocking items not yet done. The same rule disables the "Seansı aç" button.
        int engel = maddeler.Count(m => m.Engel && !m.Tamam);
        return Ui.Dikey(16,
            Ui.Kart(kart, Pk.AdSoyad(a), Ui.Rozet(engel == 0 ? "Kontroller tamam" : engel + " eksik", engel == 0 ? "yesil" : "kirmizi", true)),
            Ui.Kart(PkArayuz.KontrolListesi(maddeler), "Güvenlik kontrol listesi", aciklama: "Seçimler değiştikçe yeniden hesaplanır"));
    }

    /// <summary>
    /// Saves a partial update for one shooter. On success it announces the change and re-renders,
    /// which recomputes the checklist.
    /// </summary>
    private static void AticiGuncelle(Uygulama app, SayfaBaglami b, long id, Kayit veri)
    {
        if (KayitIslemleri.Dene(app, () => app.Kaydet("atici", veri, id))) { KayitIslemleri.Duyur("atici", id); b.Yenile(); }
    }

    private static FrameworkElement SeansFormu(Uygulama app, SayfaBaglami b, Kayit atici, Kayit seans, List<Kayit> kalemler, List<Pk.KontrolMaddesi> maddeler,
        List<Kayit> aktifSilahlar, Kayit? hat, Kayit? psilah, Kayit? fisek, long adet, List<Kayit> uyelikler, List<Kayit> kurslar)
    {
        // The draft's weapon source decides which weapon pickers are shown further down.
        string kaynak = seans.Metin("silah_kaynagi");
        var gun = Tr.Bugun();
        var hatlar = app.Listele("hat", new Kosul { ["durum"] = "aktif" }, "siralama ASC, hat_no ASC");
        var egitmenler = app.Listele("personel", new Kosul { ["gorev"] = "egitmen", ["aktif"] = 1 }, "ad_soyad ASC");
        var hatSec = Ui.Secim("Hat", hatlar.Select(h =>
        {
            // Capacity is raised to at least 1, so a line with capacity 0 reads as full instead of
            // "0/0". For example, 2 open sessions on a 4-person line show "2/4" in yellow, and 4
            // of 4 shows "dolu" in red.
            long a = Pk.HattakiAcik(app, h.Id); long c = Math.Max(1, h.Tam("kisi_kapasitesi"));
            return new SecimOgesi(h.Id.ToString(Pk.Inv), $"{h.Metin("hat_no")} · {Pk.Metin(h["ad"])} · {(a >= c ? "dolu" : a + "/" + c)}", a >= c ? "kirmizi" : a > 0 ? "sari" : "yesil");
        }), hat?.Id.ToString(Pk.Inv), "Hat seçin…", true);
        var kaynakSec = Ui.Secim("Silah kaynağı", [new SecimOgesi("kiralik", "Kiralık poligon silahı"), new SecimOgesi("kendi", "Kendi silahı"), new SecimOgesi("her_ikisi", "Her ikisi")], kaynak);
        var izinli = Pk.IzinliCaplar(hat);
        var asilahSec = Ui.Secim("Atıcının silahı", aktifSilahlar.Select(s =>
        {
            // Days from today to licence expiry. A negative value (expired) marks the weapon red,
            // and 0 to 30 marks it yellow.
            int kalanGun = Tr.GunFarki(gun, s["ruhsat_bitis"]);
            return new SecimOgesi(s.Id.ToString(Pk.Inv), $"{s.Metin("marka")} {s.Metin("model")} · {Pk.CapAdi(app, s["cap"])} · ruhsat {Tr.TarihBicim(s["ruhsat_bitis"])}",
                kalanGun < 0 ? "kirmizi" : kalanGun <= 30 ? "sari" : null);
        }), seans["atici_silah_id"] is null ? null : Cevir.Tam(seans["atici_silah_id"]).ToString(Pk.Inv),
            aktifSilahlar.Count == 0 ? "Kayıtlı silah yok" : "Seçin…");
        // Kiralanabilir, depoda ve uygun durumdaki silahlar; hat seçiliyse yalnız izinli çaplar.
        var havuzSilahlar = app.Listele("silah", new Kosul { ["kiralanabilir"] = 1, ["durum"] = "depoda" }, "cap ASC, envanter_no ASC")
            .Where(s => Pk.SilahUygunsuz(app, s, 0, gun) is null && (hat is null || izinli.Contains(s.Metin("cap")))).ToList();
        var psilahSec = Ui.Secim("Kiralık silah", havuzSilahlar.Select(s =>
            new SecimOgesi(s.Id.ToString(Pk.Inv), $"{s.Metin("envanter_no")} · {s.Metin("marka")} {s.Metin("model")} · {Pk.CapAdi(app, s["cap"])}"
                                                   + (s.Ondalik("kiralama_ucreti") > 0 && Pk.ParaGorur(app) ? " · " + Tr.ParaBicim(s["kiralama_ucreti"], "₺") : ""))),
            psilah?.Id.ToString(Pk.Inv), havuzSilahlar.Count == 0 ? "Müsait silah yok" : "Seçin…");
        // Collects the calibres of the chosen rental and own weapon so the ammunition list can be
        // narrowed to them.
        var silahCaplari = new HashSet<string>(StringComparer.Ordinal);
        if (psilah is not null) silahCaplari.Add(psilah.Metin("cap"));
        if (kaynak is "kendi" or "her_ikisi" && aktifSilahlar.FirstOrDefault(s => s.Id == Cevir.Tam(seans["atici_silah_id"])) is { } kendiSilah)
            silahCaplari.Add(kendiSilah.Metin("cap"));
        // Ammunition must be active, in stock and allowed on the line. If no weapon is chosen yet,
        // calibre matching is skipped and all such ammunition is listed.
        var fisekler = app.Listele("urun", new Kosul { ["tur"] = "fisek", ["aktif"] = 1, ["mevcut_stok >"] = 0 }, "cap ASC, ad ASC")
            .Where(u => (hat is null || izinli.Contains(u.Metin("cap"))) && (silahCaplari.Count == 0 || silahCaplari.Contains(u.Metin("cap")))).ToList();
        var fisekSec = Ui.Secim("Poligon fişeği", fisekler.Select(u =>
            new SecimOgesi(u.Id.ToString(Pk.Inv), $"{Pk.CapAdi(app, u["cap"])} · {u.Metin("ad")} · stok {Tr.SayiBicim(u["mevcut_stok"], 0)}"
                                                  + (Pk.ParaGorur(app) ? " · " + Tr.ParaBicim(u["satis_fiyati"], "₺") : ""))),
            fisek?.Id.ToString(Pk.Inv), fisekler.Count == 0 ? "Uygun fişek yok" : "Fişek almayacak");
        // The count defaults to the entered value, then to the product's box size, then to 50.
        var adetGirdi = Ui.Sayi("Adet", adet > 0 ? adet : fisek?.Tam("kutu_adet") ?? 50, 0, minimum: 0);
        var egitmenSec = Ui.Secim("Eğitmen", egitmenler.Select(p =>
        {
            bool belgeli = Pk.EgitmenBelgeli(app, p.Id, gun);
            return new SecimOgesi(p.Id.ToString(Pk.Inv), $"{p.Metin("ad_soyad")}" + (belgeli ? "" : " · belgesi geçersiz"), belgeli ? null : "kirmizi");
        }), seans["egitmen_id"] is null ? null : Cevir.Tam(seans["egitmen_id"]).ToString(Pk.Inv), "Eğitmensiz");
        var uyelikSec = Ui.Secim("Üyelik / paket", uyelikler.Select(u =>
            new SecimOgesi(u.Id.ToString(Pk.Inv), $"{app.GorunumAdi("urun", u.Tam("paket_id"))} · bitiş {Tr.TarihBicim(u["bitis_tarihi"])}"
                                                   + (u.Tam("seans_hakki") > 0 ? $" · {u.Tam("kalan_seans")} seans" : ""))),
            seans["uyelik_id"] is null ? null : Cevir.Tam(seans["uyelik_id"]).ToString(Pk.Inv), "Üyeliksiz");
        var kursSec = Ui.Secim("Kurs oturumu", kurslar.Select(k =>
                new SecimOgesi(k.Tam("id").ToString(Pk.Inv), k.Metin("kurs_no") + " · " + k.Metin("ad"))),
            seans["kurs_id"] is null ? null : Cevir.Tam(seans["kurs_id"]).ToString(Pk.Inv), "Kurs dışı");

        var onay = Ui.OnayKutusu("Kimlik görüldü, güvenlik kontrol listesi yapıldı", seans.Bool("guvenlik_kontrol_onay"),
            "Kara liste, yaş, KVKK, feragat, ruhsat ve hat kontrolü personelce teyit edildi.");
        // Copies every current selection into the page parameters so the next render rebuilds with
        // them.
        void ParametreleriYaz()
        {
            var p = b.Parametreler;
            p["atici"] = atici.Id.ToString(Pk.Inv);
            p["hat"] = hatSec.SeciliDeger;
            p["kaynak"] = kaynakSec.SeciliDeger;
            p["asilah"] = asilahSec.SeciliDeger;
            p["psilah"] = psilahSec.SeciliDeger;
            p["fisek"] = fisekSec.SeciliDeger;
            p["adet"] = adetGirdi.Deger is { } sayi ? ((long)sayi).ToString(Pk.Inv) : null;
            p["egitmen"] = egitmenSec.SeciliDeger;
            // Stores "0" for no membership so Ciz does not fall back to the first active one.
            p["uyelik"] = uyelikSec.SeciliDeger ?? "0";
            p["kurs"] = kursSec.SeciliDeger;
            p["onay"] = onay.Deger ? "1" : null;
            // Dropping "acilan" hides the card of the last opened session once work on a new one
            // starts.
            p.Remove("acilan");
        }
        // Any picker change or confirmation toggle rebuilds the page. Dependent lists, such as
        // ammunition after a weapon change, and the checklist are therefore always recomputed.
        foreach (GirdiAlani g in new[] { hatSec, kaynakSec, asilahSec, psilahSec, fisekSec, egitmenSec, uyelikSec, kursSec })
            g.Degisti += (_, _) => { ParametreleriYaz(); b.Yenile(); };
        onay.Degisti += (_, _) => { ParametreleriYaz(); b.Yenile(); };
        var engeller = maddeler.Where(m => m.Engel && !m.Tamam).ToList();
        var alanlar = new List<(UIElement, AlanGenisligi)> { (hatSec, AlanGenisligi.Yarim), (kaynakSec, AlanGenisligi.Yarim) };
        // Only the weapon pickers for the current source are placed in the form. Their selections
        // are still written by ParametreleriYaz.
        if (kaynak == "kendi" || kaynak == "her_ikisi") alanlar.Add((asilahSec, AlanGenisligi.Tam));
        if (kaynak == "kiralik" || kaynak == "her_ikisi") alanlar.Add((psilahSec, AlanGenisligi.Tam));
        alanlar.Add((fisekSec, AlanGenisligi.IkiUcte));
        alanlar.Add((adetGirdi, AlanGenisligi.Ucte));
        alanlar.Add((egitmenSec, AlanGenisligi.Yarim));
        alanlar.Add((uyelikSec, AlanGenisligi.Yarim));
        if (kurslar.Count > 0) alanlar.Add((kursSec, AlanGenisligi.Yarim));
        var form = Ui.Form(alanlar.ToArray());
        var tutar = TahminiTutar(app, seans, kalemler, hat);
        var giris = Ui.Buton("Seansı aç", "ana", "giris", () =>
        {
            ParametreleriYaz();
            var q = b.Parametreler;
            // Starts from a copy of the draft built at render time. Only line, confirmation, entry
            // time and range officer are reset here.
            var kayit = seans.Kopya();
            kayit["hat_id"] = Cevir.SayisalMi(q["hat"]) ? Cevir.Tam(q["hat"]) : null;
            kayit["guvenlik_kontrol_onay"] = onay.Deger ? 1 : 0;
            kayit["giris_saati"] = Pk.SaatSimdi();
            // The range officer is the active staff member with that role and the lowest id. Any
            // result that is not positive is stored as null.
            kayit["atis_sorumlusu_id"] = app.Db.DegerTam("SELECT `id` FROM `personel` WHERE `gorev` = 'atis_alani_sorumlusu' AND `aktif` = 1 ORDER BY `id` LIMIT 1") is > 0 and var sg ? sg : null;
            var secilenPSilah = Pk.Bul(app, "silah", Cevir.Tam(q["psilah"]));
            var secilenFisek = Pk.Bul(app, "urun", Cevir.Tam(q["fisek"]));
            // Line items are rebuilt from the parameters just written, using the rental weapon
            // only for sources that include one.
            var seansKalemleri = Kalemler(kayit.Metin("silah_kaynagi") is "kiralik" or "her_ikisi" ? secilenPSilah : null, secilenFisek,
                adetGirdi.Deger is { } d ? (long)d : 0);
            long id = 0;
            if (KayitIslemleri.Dene(app, () => id = app.Kaydet("atis_seans", kayit, null, seansKalemleri)))
            {
                KayitIslemleri.Duyur("atis_seans", id);
                app.Bildir("basari", "Seans açıldı: " + app.Db.DegerMetin("SELECT `seans_no` FROM `atis_seans` WHERE `id` = ?", id));
                // After a successful save, only "acilan" is kept, so the screen returns to an
                // empty search with the session's print card on top.
                Git(b, new() { ["acilan"] = id.ToString(Pk.Inv) });
            }
        });
        // Opening requires no open blocking item, the confirmation ticked, a line chosen and write
        // permission on sessions.
        giris.IsEnabled = engeller.Count == 0 && onay.Deger && hat is not null && app.Kimlik.Izin("atis_seans", "yaz");
        var altta = Ui.Dikey(8);
        if (engeller.Count > 0) altta.Children.Add(Ui.Uyari("Seans açılamaz: " + string.Join("; ", engeller.Select(m => $"{m.Ad} — {m.Aciklama}")), "hata"));
        else if (!onay.Deger) altta.Children.Add(Ui.Uyari("Kontrolleri teyit edip onay kutusunu işaretleyin.", "uyari"));
        if (tutar is not null && Pk.ParaGorur(app)) altta.Children.Add(Ui.Ipucu(tutar));
        altta.Children.Add(Ui.Yatay(8, giris, Ui.Buton("Hat panosu", "hayalet", "izgara", () => Gezgin.Sayfa("hat-panosu"))));
        return Ui.Kart(Ui.Dikey(14, form, onay, altta), "Seans aç", aciklama: Tr.TarihUzun(Tr.Bugun(), true) + " · giriş " + Pk.SaatSimdi());
    }

    /// <summary>Tahmini tutar: kiralık silah + fişek + hat ücreti; iadeler ve indirimler kapanışta düşülür.</summary>
    private static string? TahminiTutar(Uygulama app, Kayit seans, List<Kayit> kalemler, Kayit? hat)
    {
        var satir = new List<string>();
        decimal toplam = 0;
        // Sums only rental fees above zero and ammunition items. The line fee is described but
        // never added to the total.
        foreach (var k in kalemler)
        {
            if (k.Metin("kalem_turu") == "silah_kirasi" && Pk.Bul(app, "silah", k["silah_id"]) is { } sil && sil.Ondalik("kiralama_ucreti") > 0)
            {
                satir.Add("kira " + Tr.ParaBicim(sil["kiralama_ucreti"], "₺"));
                toplam += sil.Ondalik("kiralama_ucreti");
            }
            else if (k.Metin("kalem_turu") == "poligon_fisegi")
            {
                // Ammunition cost is count times unit price. For example, 50 rounds at 12.50 give
                // 625.00.
                decimal t = Cevir.Tam(k["satin_alinan_adet"]) * Cevir.Ondalik(k["birim_fiyat"]);
                satir.Add($"{Tr.SayiBicim(k["satin_alinan_adet"], 0)} fişek {Tr.ParaBicim(t, "₺")}");
                toplam += t;
            }
        }
        // A per-session line shows its fixed fee. An hourly line shows the rate, since the
        // duration is known only at checkout.
        if (hat is not null)
            satir.Add(hat.Metin("ucret_modeli") == "seans"
                ? "hat " + Tr.ParaBicim(hat["seans_ucreti"], "₺")
                : "hat " + Tr.ParaBicim(hat["saatlik_ucret"], "₺") + " / saat (çıkışta hesaplanır)");
        // Returns null when there is nothing to price. The note about refunds and discounts is
        // appended only when the total is positive.
        return satir.Count == 0 ? null : "Tahmini: " + string.Join(" + ", satir) + (toplam > 0 ? " · iadeler ve indirimler kapanışta düşülür" : "");
    }

    private static UIElement AcilanSeans(Uygulama app, SayfaBaglami b, Kayit s)
    {
        // Any line item that references a weapon enables the weapon handover form. This covers the
        // rental item and ammunition linked to it.
        bool silahVar = app.Db.DegerTam("SELECT COUNT(*) FROM `atis_seans_kalem` WHERE `seans_id` = ? AND `silah_id` IS NOT NULL", s.Id) > 0;
        return Ui.Kart(Ui.Dikey(10,
            Ui.ZenginYazi((s.Metin("seans_no"), true), " açıldı · ", app.GorunumAdi("atici", s.Tam("atici_id")),
                " · ", app.GorunumAdi("hat", s.Tam("hat_id")), " · giriş ", s.Metin("giris_saati")),
            Ui.Yatay(8,
                Ui.Buton("Seans fişi", "ana", "yazdir", () => Gezgin.Yazdir("atis_seans", s.Id, "seans-fisi")),
                Ui.Buton("80 mm fiş", "ikincil", "fis", () => Gezgin.Yazdir("atis_seans", s.Id, "seans-fisi-80")),
                silahVar ? Ui.Buton("Silah teslim tutanağı", "ikincil", "belge", () => Gezgin.Yazdir("atis_seans", s.Id, "silah-teslim")) : null,
                Ui.Buton("Hat panosu", "hayalet", "izgara", () => Gezgin.Sayfa("hat-panosu", new { hat = s.Tam("hat_id") })),
                Ui.Buton("Yeni karşılama", "hayalet", "giris", () => Git(b, new())))),
            "Seans açıldı");
    }
}
