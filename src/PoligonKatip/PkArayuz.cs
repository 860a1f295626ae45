/*
 * Builds WPF panels for record detail views and dashboard tiles from data read fresh on every
 * call; the class holds no fields, so nothing is shared between calls. Each detail method takes a
 * Kayit and the Uygulama, returns null for an unsaved record (Id 0) or when an access gate fails,
 * and otherwise stacks warnings, a definition list, tables and a button row. Dashboard methods
 * take only the Uygulama and return a stat, card or list tile. Shared helpers do the common work:
 * KontrolListesi for check items, Dugmeler for button rows, Kalan for dates, Liste for capped
 * dashboard lists and RezervasyonSatiri and RezervasyonIslemleri for reservations. Money fields
 * are gated by Pk.ParaGorur, either by returning null or by showing a dash.
 */
using System.Windows;
using System.Windows.Controls;
using CY.Arayuz;
using CY.Veri;

namespace PoligonKatip;

/// <summary>
/// Kayıt detay panelleri (d.DetayEk), pano kutucukları (d.PanoOzel) ve güvenlik kontrol listesi görünümü.
/// Kurallar Pk'dadır; burada yalnız gösterilir. Para <see cref="Pk.ParaGorur"/>, maskesiz kimlik
/// <see cref="Pk.KimlikGoster"/> ile; eğitmen yalnız kendi kaydını görür.
/// </summary>
public static class PkArayuz
{
    // ---------------------------------------------------------------- Ortak

    /// <summary>Kontrol maddeleri: yeşil tamam, sarı uyarı, kırmızı engel, turuncu eksik (engel değil).</summary>
    public static UIElement KontrolListesi(IEnumerable<Pk.KontrolMaddesi> maddeler)
    {
        // An empty sequence still yields an empty panel, not null, so callers can always place the
        // result.
        var liste = Ui.Dikey(6);
        foreach (var m in maddeler)
        {
            // Tamam is checked first, so Uyari only matters on completed items and Engel only on
            // incomplete ones: Tamam+Uyari gives yellow "Uyarı", Tamam alone green "Tamam", not
            // Tamam with Engel red "Engel", and anything else orange "Eksik".
            var (renk, durum) = m.Tamam ? (m.Uyari ? ("sari", "Uyarı") : ("yesil", "Tamam"))
                : m.Engel ? ("kirmizi", "Engel") : ("turuncu", "Eksik");
            // The status badge uses the same colour as the row, so row stripe and badge always
            // agree.
            liste.Children.Add(Ui.ListeOgesi(m.Ad, m.Aciklama, renk, Ui.Rozet(durum, renk, true), null));
        }
        return liste;
    }

    /// <summary>Rezervasyon düğmeleri: karşıla (bugün), gelmedi işaretle, WhatsApp hatırlatma. Hat panosu da kullanır.</summary>
    internal static UIElement RezervasyonIslemleri(Uygulama app, Kayit r, Action? yenile)
    {
        // The ordinal comparison orders dates chronologically only when both strings share a
        // fixed-width, year-first layout, the same layout PanoDoluluk slices by position. A
        // reservation dated today counts as waiting, because equality gives zero and passes the >=
        // test.
        bool bekliyor = r.Metin("durum") is "talep" or "onayli" && string.CompareOrdinal(r.Metin("tarih"), Tr.Bugun()) >= 0;
        // The reminder link is built only for waiting reservations; when it is not built, or
        // Pk.WhatsApp gives null, wa stays null and the Hatırlat button is left out.
        var wa = bekliyor ? Pk.WhatsApp(Pk.Bul(app, "atici", r["atici_id"]), r.MetinVeyaNull("telefon"), Pk.RezervasyonMesaji(app, r), true) : null;
        // All three buttons are passed as nullable values and Dugmeler drops the null ones.
        // Karşıla needs both IslemKosulu and the resepsiyon role. Its q argument carries
        // iletisim_adi only when atici_id is empty; otherwise q is null.
        return Dugmeler(
            app.IslemKosulu("rezervasyon", 0, r) && Pk.Rol(app, "resepsiyon")
                ? Ui.Buton("Karşıla", "ana", "giris", () => Gezgin.Sayfa("karsilama",
                    new { rez = r.Id, q = Cevir.Bos(r["atici_id"]) ? r.Metin("iletisim_adi") : null })) : null,
            Pk.GelmediOnerisi(app, r) && app.Kimlik.Izin("rezervasyon", "yaz")
                ? Ui.Buton("Gelmedi", "tehlike", "kapat", () =>
                {
                    // The status change is saved first; if Dene reports failure the handler
                    // returns before announcing or refreshing, so listeners never hear of a change
                    // that was not stored.
                    if (!KayitIslemleri.Dene(app, () => app.Kaydet("rezervasyon", new Kayit { ["durum"] = "gelmedi" }, r.Id))) return;
                    // The announcement comes before the refresh callback; yenile may be null, as
                    // RezervasyonOzeti passes it, and then only the announcement happens.
                    KayitIslemleri.Duyur("rezervasyon", r.Id);
                    yenile?.Invoke();
                }) : null,
            wa is null ? null : Ui.Buton("Hatırlat", "hayalet", "whatsapp", () => Ileti.Baglanti(wa)));
    }

    /// <summary>
    /// Lets callers write conditional buttons inline as "condition ? button : null"; null entries
    /// are skipped, so the panel may end up empty.
    /// </summary>
    private static WrapPanel Dugmeler(params UIElement?[] ogeler)
    {
        var p = new WrapPanel();
        foreach (var o in ogeler)
            if (o is not null) { if (o is FrameworkElement f) f.Margin = new Thickness(0, 0, 8, 8); p.Children.Add(o); }
        return p;
    }

    /// <summary>
    /// Formats a date plus a days-left or days-passed suffix, or a dash for an empty value.
    /// </summary>
    private static string Kalan(object? tarih)
    {
        if (Cevir.Bos(tarih)) return "—";
        // The sign of g picks the wording. For g = -3 the text ends "3 gün geçti", for g = 5 it
        // ends "5 gün kaldı", and g = 0 reads "0 gün kaldı".
        int g = Tr.GunFarki(Tr.Bugun(), tarih);
        // The minus in front of g flips the negative count to positive, so no minus sign appears
        // in the text.
        return Tr.TarihBicim(tarih) + (g < 0 ? " · " + -g + " gün geçti" : " · " + g + " gün kaldı");
    }

    /// <summary>
    /// True only when a user is present and the role string is exactly "egitmen"; every other role
    /// is treated as non-instructor.
    /// </summary>
    private static bool Egitmen(Uygulama app) => app.Kimlik.Kullanici is not null && app.Kimlik.Rol == "egitmen";

    /// <summary>
    /// Always false for non-instructors, so they see every record. For instructors it hides any
    /// record whose egitmen_id is not in their session personnel set; this includes records with
    /// egitmen_id 0 unless 0 is in that set.
    /// </summary>
    private static bool BaskaEgitmenin(Uygulama app, long egitmenId) =>
        Egitmen(app) && !Pk.OturumPersonelleri(app).Contains(egitmenId);

    /// <summary>Pano listesi: ilk 8 satır ve sayaç rozeti; boşsa boş durum.</summary>
    private static UIElement Liste<T>(string baslik, string renk, List<T> ogeler, string bos, string ikon, Func<T, UIElement> satir)
    {
        var kutu = Ui.Dikey(6);
        // satir runs only for the first eight items, so costly per-row lookups in callers, such as
        // the balance queries in PanoKurumlar, are limited to eight.
        foreach (var o in ogeler.Take(8)) kutu.Children.Add(satir(o));
        // With 12 items the card shows 8 rows, a badge of "12" in the given colour and the "İlk 8
        // gösteriliyor" footer. With no items it shows the empty state and a green "0" badge,
        // whatever colour the caller passed.
        return Ui.Kart(ogeler.Count == 0 ? Ui.Bos(bos, ikon) : kutu, baslik,
            Ui.Rozet(ogeler.Count.ToString(Pk.Inv), ogeler.Count == 0 ? "yesil" : renk, true),
            ogeler.Count > 8 ? "İlk 8 gösteriliyor" : null);
    }

    private static UIElement RezervasyonSatiri(Uygulama app, Kayit r)
    {
        // Pk.GelmediOnerisi drives both the red row stripe and the "Gecikti" badge; otherwise the
        // row is purple and the badge shows the stored durum.
        bool gec = Pk.GelmediOnerisi(app, r);
        return Ui.ListeOgesi(r.Metin("baslangic_saati") + "–" + r.Metin("bitis_saati") + " · " + r.Metin("iletisim_adi"),
            app.GorunumAdi("hat", r.Tam("hat_id")) + " · " + Tr.SayiBicim(r["kisi_sayisi"], 0) + " kişi", gec ? "kirmizi" : "mor",
            gec ? Ui.Rozet("Gecikti", "kirmizi", true) : Ui.SecimRozeti(app, "rezervasyon", "durum", r["durum"]),
            () => Gezgin.Ac("rezervasyon", r.Id));
    }

    // ---------------------------------------------------------------- Detay panelleri

    /// <summary>Atıcı: seans açılabilir mi (hat dışı kontrol maddeleri), ruhsatlı silahlar, üyelik, ziyaret, gelmedi ve belgeler.</summary>
    public static UIElement? AticiOzeti(Kayit k, Uygulama app)
    {
        // Unsaved records get no panel; the anonymised check follows so that no linked data is
        // listed for such a record.
        if (k.Id == 0) return null;
        if (k.Bool("anonim")) return Ui.Uyari("Kayıt anonimleştirildi; kişisel veriler silindi, seans açılamaz.", "bilgi");
        // The identity view is logged as soon as the card is built, before any other data is read,
        // whenever Pk.KimlikGorur allows it.
        if (Pk.KimlikGorur(app)) Pk.KimlikGoruntulemeKaydet(app, k.Id, "atıcı kartı");
        // Sorted by ruhsat_bitis descending, so FirstOrDefault in the preview picks the active gun
        // whose licence ends last.
        var silahlar = app.Listele("atici_silah", new Kosul { ["atici_id"] = k.Id, ["aktif"] = 1 }, "ruhsat_bitis DESC");
        // Only the active membership that ends soonest is fetched (limit 1), and it is both
        // previewed and shown.
        var uyelik = app.Listele("uyelik", new Kosul { ["atici_id"] = k.Id, ["durum"] = "aktif" }, "bitis_tarihi ASC", 1).FirstOrDefault();
        // Ön izleme: hat ve eğitmen karşılamada seçilir; bu iki madde gösterilmez.
        var onIzleme = new Kayit
        {
            ["tarih"] = Tr.Bugun(), ["silah_kaynagi"] = silahlar.Count > 0 ? "kendi" : "kiralik",
            ["atici_silah_id"] = silahlar.FirstOrDefault()?.Id, ["uyelik_id"] = uyelik?.Id,
        };
        // The preview record stands in for a session so the checks can run before one exists; the
        // "Hat" and "Eğitmen gözetimi" items are removed by exact name, so renaming them inside
        // GuvenlikKontrol would make them show up here again. An empty collection is passed as the
        // fourth argument.
        var maddeler = Pk.GuvenlikKontrol(app, k, onIzleme, []).Where(m => m.Ad is not ("Hat" or "Eğitmen gözetimi")).ToList();
        // Blocking items use the same rule that KontrolListesi paints red: Engel set and Tamam not
        // set.
        var engeller = maddeler.Where(m => m.Engel && !m.Tamam).Select(m => m.Ad).ToList();
        // The threshold defaults to 2, and 0 or less turns the note off. With gelmedi_sayisi 2 and
        // esik 2, the Gelmedi line gains "yeni rezervasyonda kapora zorunlu".
        int esik = Pk.AyarTam(app, "kapora_zorunlu_esik", 2);
        // The greeting uses the record's own contact; no phone override is passed, unlike the
        // reservation reminder.
        var wa = Pk.WhatsApp(k, null, "Merhaba " + Pk.Metin(k["ad"]) + ",");
        // For a blacklisted person the blacklist warning replaces the "can open / cannot open"
        // line entirely, and the Karşılama button below is also withheld.
        return Ui.Dikey(12,
            k.Bool("kara_liste") ? Ui.Uyari(Pk.Metin(k["kara_liste_nedeni"]), "hata", "Kara listede · " + Tr.TarihBicim(k["kara_liste_tarihi"]))
                : Ui.Uyari(engeller.Count == 0 ? "Seans açılabilir." : "Seans açılamaz: " + string.Join(", ", engeller), engeller.Count == 0 ? "basari" : "hata"),
            KontrolListesi(maddeler),
            Ui.TanimListesi(
                ("Kimlik", Pk.KimlikGoster(app, k)),
                ("Ruhsatlı silah", silahlar.Count == 0 ? "—" : string.Join("\n", silahlar.Select(s =>
                    s.Metin("marka") + " " + s.Metin("model") + " · " + Pk.CapAdi(app, s["cap"]) + " · ruhsat " + Kalan(s["ruhsat_bitis"])))),
                ("Üyelik", uyelik is null ? "—" : app.GorunumAdi("uyelik", uyelik.Id) + " · bitiş " + Kalan(uyelik["bitis_tarihi"])),
                ("Ziyaret", Tr.SayiBicim(k["ziyaret_sayisi"], 0) + (Cevir.Bos(k["son_ziyaret"]) ? "" : " · son " + Tr.TarihBicim(k["son_ziyaret"]))),
                ("Gelmedi", Tr.SayiBicim(k["gelmedi_sayisi"], 0)
                    + (esik > 0 && k.Tam("gelmedi_sayisi") >= esik ? " · yeni rezervasyonda kapora zorunlu" : ""))),
            Dugmeler(
                k.Bool("kara_liste") ? null : Ui.Buton("Karşılama", "ana", "giris", () => Gezgin.Sayfa("karsilama", new { atici = k.Id })),
                Ui.Buton("KVKK / kayıt formu", "hayalet", "yazdir", () => Gezgin.Yazdir("atici", k.Id, "atici-kayit-formu")),
                Ui.Buton("Feragatname", "hayalet", "yazdir", () => Gezgin.Yazdir("atici", k.Id, "feragatname")),
                app.BelgeKosulu("veli-izin", k) ? Ui.Buton("Veli izin formu", "hayalet", "yazdir", () => Gezgin.Yazdir("atici", k.Id, "veli-izin")) : null,
                wa is null ? null : Ui.Buton("WhatsApp", "basari", "whatsapp", () => Ileti.Baglanti(wa))));
    }

    /// <summary>Kurum cari özeti (yalnız parayı görene): bakiye ve risk, vadesi geçen, son hareketler, personel, atış dönemi.</summary>
    public static UIElement? KurumOzeti(Kayit k, Uygulama app)
    {
        // Without the money permission the whole panel is null rather than masked, because nearly
        // every line is financial.
        if (k.Id == 0 || !Pk.ParaGorur(app)) return null;
        var bakiye = Pk.KurumBakiye(app, k.Id);
        var gecen = Pk.VadesiGecen(app, k.Id);
        var risk = k.Ondalik("risk_limiti");
        // Takes the last five movements in the order CariHareketler returns them and lists them in
        // reverse.
        var son = Pk.CariHareketler(app, k.Id).TakeLast(5).Reverse().ToList();
        // Only the count of this 30-day breakdown is used, for the "son 30 günde … seans" text.
        var atis = KurumEkstreSayfasi.PersonelDokumu(app, k.Id, Pk.GunOnce(30), Tr.Bugun());
        // A risk limit of 0 or less means no limit. With a limit of 10000 and a balance of 12500,
        // the balance turns into a red "risk limiti aşıldı" badge. The tahsilat button pre-fills
        // the amount with the balance, or 0 when the balance is not positive. Table clicks index
        // son, so the rows and the list must stay in the same order.
        return Ui.Dikey(12,
            Ui.TanimListesi(
                ("Bakiye", risk > 0 && bakiye > risk ? Ui.Rozet(Tr.ParaBicim(bakiye) + " · risk limiti aşıldı", "kirmizi", true) : Ui.Kalin(Tr.ParaBicim(bakiye))),
                ("Risk limiti", risk > 0 ? Tr.ParaBicim(risk) : "—"),
                ("Vadesi geçen", gecen > 0 ? Ui.Rozet(Tr.ParaBicim(gecen), "kirmizi", true) : Ui.Kalin(Tr.ParaBicim(gecen))),
                ("Vade", Tr.SayiBicim(k["odeme_vadesi_gun"], 0) + " gün"),
                ("Personel", app.Say("atici", new Kosul { ["kurum_id"] = k.Id, ["anonim"] = 0 }) + " atıcı · son 30 günde " + atis.Count + " seans"),
                ("Sonraki atış dönemi", Cevir.Bos(k["sonraki_atis_donemi"]) ? "—" : Tr.TarihBicim(k["sonraki_atis_donemi"]))),
            Ui.Tablo([new TabloSutunu("Tarih"), new TabloSutunu("Tür"), new TabloSutunu("Açıklama", false, "*"), new TabloSutunu("Borç", true), new TabloSutunu("Alacak", true)],
                son.Select(h => (IEnumerable<object?>)[Tr.TarihBicim(h.Tarih), h.Tur, h.Aciklama,
                    h.Borc > 0 ? Tr.ParaBicim(h.Borc) : "", h.Alacak > 0 ? Tr.ParaBicim(h.Alacak) : ""]).ToList(),
                null, i => Gezgin.Ac(son[i].Varlik, son[i].Id), "Cari hareket yok."),
            Dugmeler(
                Ui.Buton("Cari ekstre", "ikincil", "liste", () => Gezgin.Sayfa("kurum-ekstre-sayfa", new { kurum = k.Id })),
                app.Kimlik.Izin("tahsilat", "yaz") ? Ui.Buton("Cari tahsilat", "ana", "para", () => Gezgin.YeniKayit("tahsilat",
                    new { kaynak = "cari_tahsilat", kurum_id = k.Id, odeme_yontemi = "havale_eft", tutar = bakiye > 0 ? bakiye : 0 })) : null,
                Ui.Buton("Ekstre yazdır", "hayalet", "yazdir", () => Gezgin.Yazdir("kurum", k.Id, "kurum-ekstre"))));
    }

    /// <summary>Poligon silahı: kiralanabilir mi, sayaç ve bakım, ruhsat, açık seans, arızalar, son bakımlar ve son defter satırları.</summary>
    public static UIElement? SilahOzeti(Kayit k, Uygulama app)
    {
        // uygunsuz is either a reason string or null; null is what makes the banner read
        // "Kiralanabilir." in the success colour.
        if (k.Id == 0) return null;
        var uygunsuz = Pk.SilahUygunsuz(app, k, 0, Tr.Bugun());
        // Maintenance lines are ordered by their raw date strings, newest first, and cut to three
        // before formatting.
        var bakimlar = app.Kalemler("silah", k.Id).OrderByDescending(x => x.Metin("tarih"), StringComparer.Ordinal).Take(3)
            .Select(x => Tr.TarihBicim(x["tarih"]) + " · " + app.Goster("silah_bakim", "bakim_turu", x["bakim_turu"]) + " · " + Pk.Metin(x["yapilan_islem"])).ToList();
        // The five most recent register rows from the last 30 days, newest first, feed both the
        // table and its row clicks by index.
        var defter = Pk.PoligonSilahDefteri(app, k.Id, Pk.GunOnce(30), Tr.Bugun()).Satirlar.TakeLast(5).Reverse().ToList();
        // Bakıma kalan shows a dash when bakim_periyot_atis is 0 or less. Otherwise it is red once
        // bakima_kalan_atis reaches 0 or below, yellow when Pk.BakimYakin holds, and green
        // otherwise; for example 0 / 500 is red.
        return Ui.Dikey(12,
            Ui.Uyari(uygunsuz ?? "Kiralanabilir.", uygunsuz is null ? "basari" : "uyari"),
            Ui.TanimListesi(
                ("Sayaç", Tr.SayiBicim(k["toplam_atis"], 0) + " atış"),
                ("Bakıma kalan", k.Tam("bakim_periyot_atis") <= 0 ? "—" : Ui.Rozet(Tr.SayiBicim(k["bakima_kalan_atis"], 0) + " / " + Tr.SayiBicim(k["bakim_periyot_atis"], 0),
                    k.Tam("bakima_kalan_atis") <= 0 ? "kirmizi" : Pk.BakimYakin(app, k) ? "sari" : "yesil", true)),
                ("Sonraki bakım", Kalan(k["sonraki_bakim_tarihi"])),
                ("Ruhsat bitiş", Kalan(k["ruhsat_bitis"])),
                ("Açık seans", Pk.SilahBaskaSeansta(app, k.Id, 0) ?? "—"),
                ("Arıza olayı", app.Say("olay", new Kosul { ["silah_id"] = k.Id, ["olay_turu"] = "silah_ariza_tutukluk" }).ToString(Pk.Inv)),
                ("Son bakımlar", bakimlar.Count == 0 ? "—" : string.Join("\n", bakimlar))),
            Ui.UstBaslik("Silah defteri · son 30 gün"),
            Ui.Tablo([new TabloSutunu("Tarih"), new TabloSutunu("Seans"), new TabloSutunu("Atıcı", false, "*"), new TabloSutunu("Atılan", true), new TabloSutunu("Sayaç", true)],
                defter.Select(s => (IEnumerable<object?>)[Tr.TarihBicim(s.Tarih), s.SeansNo, app.GorunumAdi("atici", s.AticiId),
                    Tr.SayiBicim(s.Atilan, 0), Tr.SayiBicim(s.Sayac, 0)]).ToList(),
                null, i => Gezgin.Ac("atis_seans", defter[i].SeansId), "Son 30 günde kullanım yok."),
            Dugmeler(
                Ui.Buton("Silah defteri", "ikincil", "kitap", () => Gezgin.Sayfa("defterler", new { tur = "silah", silah = k.Id })),
                Ui.Buton("Defteri yazdır", "hayalet", "yazdir", () => Gezgin.Yazdir("silah", k.Id, "silah-defteri"))));
    }

    /// <summary>Fişek: stok, kritik/azami, değer, toplam mühimmat, açık FIFO lotları ve lot izi. Paket: haklar, indirim, aktif üyelik.</summary>
    public static UIElement? UrunOzeti(Kayit k, Uygulama app)
    {
        // Packages return just a definition list. Products of any type other than paket or fisek
        // get no panel at all.
        if (k.Id == 0) return null;
        // A package with seans hakkı 0 or less reads "Sınırsız", while fişek hakkı 0 or less reads
        // a dash, so the two fields treat zero differently.
        if (k.Metin("tur") == "paket")
            return Ui.TanimListesi(
                ("Paket türü", app.Goster("urun", "paket_turu", k["paket_turu"])),
                ("Süre", Tr.SayiBicim(k["paket_sure_gun"], 0) + " gün"),
                ("Seans hakkı", k.Tam("paket_seans_hakki") > 0 ? Tr.SayiBicim(k["paket_seans_hakki"], 0) : "Sınırsız"),
                ("Fişek hakkı", k.Tam("paket_fisek_hakki") > 0 ? Tr.SayiBicim(k["paket_fisek_hakki"], 0) + " · " + Pk.CapAdi(app, k["paket_fisek_cap"]) : "—"),
                ("İndirim", "hat %" + Tr.SayiKisa(k["hat_indirim_yuzde"]) + " · fişek %" + Tr.SayiKisa(k["fisek_indirim_yuzde"])),
                ("Aktif üyelik", app.Say("uyelik", new Kosul { ["paket_id"] = k.Id, ["durum"] = "aktif" }).ToString(Pk.Inv)));
        if (k.Metin("tur") != "fisek") return null;
        var stok = k.Tam("mevcut_stok");
        var fifo = Pk.Fifo(app, k.Id);
        // Only lots with stock left are listed, so fully used lots drop out of the table.
        var lotlar = fifo.Lotlar.Where(l => l.Kalan > 0).ToList();
        // Only allocations of type "seans" are kept, then the last five are shown newest first;
        // row clicks index izler to open the session.
        var izler = fifo.Tahsisler.Where(t => t.Tur == "seans").TakeLast(5).Reverse().ToList();
        var toplam = Pk.ToplamMuhimmat(app);
        // The cap defaults to 60000. The total badge turns red only when the cap is positive and
        // exceeded, so a cap of 0 keeps it blue.
        var azami = Pk.AyarTam(app, "azami_muhimmat_adedi", 60000);
        // Stock value is stok times alis_fiyati and appears only when Pk.Rol accepts
        // depo_sorumlusu or muhasebe; the stock badge takes the list row colour and falls back to
        // green.
        return Ui.Dikey(12,
            Ui.TanimListesi(
                ("Stok", Ui.Rozet(Tr.SayiBicim(stok, 0) + " adet · " + (Pk.KutuMetni(stok, k.Tam("kutu_adet")) ?? "—"), app.SatirRengi("urun", k) ?? "yesil", true)),
                ("Kritik / azami", Tr.SayiBicim(k["kritik_stok"], 0) + " / " + Tr.SayiBicim(k["azami_stok"], 0)),
                ("Stok değeri", Pk.Rol(app, "depo_sorumlusu", "muhasebe") ? Tr.ParaBicim(stok * k.Ondalik("alis_fiyati")) : "—"),
                ("Toplam mühimmat", Ui.Rozet(Tr.SayiBicim(toplam, 0) + " / " + Tr.SayiBicim(azami, 0), azami > 0 && toplam > azami ? "kirmizi" : "mavi", true))),
            Ui.UstBaslik("Açık lotlar (FIFO)"),
            Ui.Tablo([new TabloSutunu("Lot"), new TabloSutunu("Giriş"), new TabloSutunu("Tedarikçi", false, "*"), new TabloSutunu("Kalan", true)],
                lotlar.Select(l => (IEnumerable<object?>)[l.LotNo, Tr.TarihBicim(l.Tarih), l.Tedarikci, Tr.SayiBicim(l.Kalan, 0)]).ToList(),
                null, null, "Açık lot yok."),
            Ui.UstBaslik("Son lot tahsisleri"),
            Ui.Tablo([new TabloSutunu("Tarih"), new TabloSutunu("Lot"), new TabloSutunu("Atıcı", false, "*"), new TabloSutunu("Adet", true)],
                izler.Select(t => (IEnumerable<object?>)[Tr.TarihBicim(t.Tarih), t.LotNo, app.GorunumAdi("atici", t.AticiId), Tr.SayiBicim(t.Adet, 0)]).ToList(),
                null, i => Gezgin.Ac("atis_seans", izler[i].SeansId), "Lot tahsisi yok."),
            Dugmeler(
                Ui.Buton("Çap defteri", "ikincil", "kitap", () => Gezgin.Sayfa("defterler", new { tur = "cap", cap = k.Metin("cap") })),
                Ui.Buton("Defteri yazdır", "hayalet", "yazdir", () => Gezgin.Yazdir("urun", k.Id, "cap-defteri"))));
    }

    /// <summary>Hat: anlık doluluk, izinli çaplar, ücret; bugünkü açık seanslar ve bekleyen rezervasyonlar.</summary>
    public static UIElement? HatOzeti(Kayit k, Uygulama app)
    {
        if (k.Id == 0) return null;
        // Open sessions and today's waiting reservations share one panel, sessions first; when
        // both lists are empty a hint replaces it.
        var liste = Ui.Dikey(6);
        foreach (var s in app.Listele("atis_seans", new Kosul { ["hat_id"] = k.Id, ["durum"] = "acik" }, "giris_saati ASC"))
            liste.Children.Add(Ui.ListeOgesi(app.GorunumAdi("atici", s.Tam("atici_id")), s.Metin("giris_saati") + " · " + Pk.SilahOzeti(app, s),
                "mavi", null, () => Gezgin.Sayfa("hat-panosu", new { seans = s.Id })));
        foreach (var r in app.Listele("rezervasyon", new Kosul { ["hat_id"] = k.Id, ["tarih"] = Tr.Bugun(), ["durum"] = new[] { "talep", "onayli" } }, "baslangic_saati ASC"))
            liste.Children.Add(RezervasyonSatiri(app, r));
        // Called with 0 to get the minimum billable charge, which is shown only under the hourly
        // model.
        var asgari = Pk.HatUcreti(app, k, 0);
        // Any ucret_modeli other than "seans" is shown as hourly. The Karşılama button appears
        // only for an "aktif" line and the resepsiyon role.
        return Ui.Dikey(12,
            Ui.TanimListesi(
                ("Anlık durum", Pk.HatAnlik(app, k)),
                ("İzinli çaplar", string.Join(", ", Pk.IzinliCaplar(k).Select(c => Pk.CapAdi(app, c)))),
                ("Ücret", !Pk.ParaGorur(app) ? "—" : k.Metin("ucret_modeli") == "seans" ? Tr.ParaBicim(k["seans_ucreti"]) + " / seans"
                    : Tr.ParaBicim(k["saatlik_ucret"]) + " / saat · en az " + asgari.UcretliDk + " dk (" + Tr.ParaBicim(asgari.Tutar) + ")")),
            Ui.UstBaslik("Bugün"),
            liste.Children.Count == 0 ? Ui.Ipucu("Açık seans ya da bekleyen rezervasyon yok.") : liste,
            Dugmeler(
                Ui.Buton("Hat panosu", "ikincil", "izgara", () => Gezgin.Sayfa("hat-panosu", new { hat = k.Id })),
                k.Metin("durum") == "aktif" && Pk.Rol(app, "resepsiyon")
                    ? Ui.Buton("Karşılama / seans aç", "hayalet", "giris", () => Gezgin.Sayfa("karsilama", new { hat = k.Id })) : null));
    }

    /// <summary>Rezervasyon: hat ve saat, çakışma, gelmedi önerisi, kapora ve gelmedi geçmişi, açılan seans, karşıla / hatırlat.</summary>
    public static UIElement? RezervasyonOzeti(Kayit k, Uygulama app)
    {
        if (k.Id == 0) return null;
        var atici = Pk.Bul(app, "atici", k["atici_id"]);
        // The overlap search runs only for statuses listed in Pk.EtkinRezervasyon; for other
        // statuses cakisan stays null and no warning is shown. The record's own Id goes along with
        // the line, date and time window.
        var cakisan = Pk.EtkinRezervasyon.Contains(k.Metin("durum"))
            ? Pk.RezervasyonCakisma(app, k.Tam("hat_id"), k.Metin("tarih"), k.Metin("baslangic_saati"), k.Metin("bitis_saati"), k.Id) : null;
        var seanslar = Ui.Dikey(6);
        // Sessions opened from this reservation are listed in id order; the block is omitted when
        // there are none.
        foreach (var s in app.Listele("atis_seans", new Kosul { ["rezervasyon_id"] = k.Id }, "id ASC"))
            seanslar.Children.Add(Ui.ListeOgesi("Açılan seans · " + s.Metin("seans_no"), s.Metin("giris_saati") + " · " + app.Goster("atis_seans", "durum", s["durum"]),
                "mavi", null, () => Gezgin.Ac("atis_seans", s.Id)));
        // Null entries such as a missing conflict or delay warning are passed straight to
        // Ui.Dikey. A reservation with no linked atıcı reads "Kayıtsız ziyaretçi" under gelmedi
        // history. The action buttons get no refresh callback.
        return Ui.Dikey(12,
            cakisan is null ? null : Ui.Uyari("Aynı hatta " + cakisan.Metin("baslangic_saati") + "–" + cakisan.Metin("bitis_saati") + " arası: "
                + cakisan.Metin("rezervasyon_no") + " · " + cakisan.Metin("iletisim_adi"), "uyari", "Çakışma"),
            Pk.GelmediOnerisi(app, k) ? Ui.Uyari("Başlangıç saati ve gecikme toleransı geçti, seans açılmadı; 'gelmedi' işaretlenebilir.", "uyari", "Gecikti") : null,
            Ui.TanimListesi(
                ("Hat", app.GorunumAdi("hat", k.Tam("hat_id"))),
                ("Zaman", Tr.TarihBicim(k["tarih"]) + " · " + k.Metin("baslangic_saati") + "–" + k.Metin("bitis_saati")),
                ("Kişi", Tr.SayiBicim(k["kisi_sayisi"], 0)),
                ("Kapora", Pk.ParaGorur(app) ? Tr.ParaBicim(k["kapora"]) : "—"),
                ("Gelmedi geçmişi", atici is null ? "Kayıtsız ziyaretçi" : Tr.SayiBicim(atici["gelmedi_sayisi"], 0) + " kez")),
            seanslar.Children.Count == 0 ? null : seanslar,
            RezervasyonIslemleri(app, k, null));
    }

    /// <summary>Seans: kilit ve süre aşımı, merkezi kayıt ve eksikleri, silah, ödeme, güvenlik kontrol listesi.</summary>
    public static UIElement? SeansOzeti(Kayit k, Uygulama app)
    {
        // Instructors get null for other instructors' sessions, the same gate KursOzeti uses.
        if (k.Id == 0 || BaskaEgitmenin(app, k.Tam("egitmen_id"))) return null;
        var kalemler = app.Kalemler("atis_seans", k.Id);
        var atici = Pk.Bul(app, "atici", k["atici_id"]);
        bool acik = k.Metin("durum") == "acik", iptal = k.Metin("durum") == "iptal";
        // The overrun warning needs an open session and a non-empty azami_cikis, and compares the
        // timestamps as ordinal strings, which holds only when both share one fixed-width layout.
        bool asim = acik && k.Metin("azami_cikis").Length > 0 && string.CompareOrdinal(Tr.Simdi(), k.Metin("azami_cikis")) > 0;
        // Cancelled sessions skip the central-registry gap check, so they never show the "eksik"
        // hint.
        var eksik = iptal ? [] : Pk.MerkeziEksikler(app, k, kalemler);
        // For open sessions the duration is computed live from giris_saati to now; closed ones
        // show the stored sure_dk. The safety checklist is left out when the atıcı record is
        // missing or the session is cancelled, and here it is given the real session, its line
        // items and its Id.
        return Ui.Dikey(12,
            k.Bool("kilitli") ? Ui.Uyari("Gün kapandı; seans kilitli.", "bilgi") : null,
            asim ? Ui.Uyari("Azami seans süresi aşıldı (azami çıkış " + Tr.TarihSaatBicim(k["azami_cikis"]) + ").", "uyari") : null,
            Ui.TanimListesi(
                ("Atıcı", app.GorunumAdi("atici", k.Tam("atici_id"))),
                ("Hat", app.GorunumAdi("hat", k.Tam("hat_id"))),
                ("Süre", acik ? "giriş " + k.Metin("giris_saati") + " · " + Pk.SureDk(k["giris_saati"], Pk.SaatSimdi()) + " dk"
                    : k.Metin("giris_saati") + "–" + k.Metin("cikis_saati") + " · " + Tr.SayiBicim(k["sure_dk"], 0) + " dk"),
                ("Silah", Pk.SilahOzeti(app, k, kalemler)),
                ("Merkezi kayıt", Ui.SecimRozeti(app, "atis_seans", "merkezi_kayit_durumu", k["merkezi_kayit_durumu"])),
                ("Ödeme", !Pk.ParaGorur(app) ? "—" : Tr.ParaBicim(k["toplam"]) + " · ödenen " + Tr.ParaBicim(k["odenen"])
                    + " · kalan " + Tr.ParaBicim(k["kalan"]) + " · " + app.Goster("atis_seans", "odeme_durumu", k["odeme_durumu"]))),
            eksik.Count > 0 ? Ui.Ipucu("Merkezi kayıt için eksik: " + string.Join(", ", eksik)) : null,
            atici is null || iptal ? null : Ui.Dikey(6, Ui.UstBaslik("Güvenlik kontrol listesi"), KontrolListesi(Pk.GuvenlikKontrol(app, atici, k, kalemler, k.Id))),
            Dugmeler(
                Ui.Buton("Hat panosu", "ikincil", "izgara", () => Gezgin.Sayfa("hat-panosu", new { seans = k.Id })),
                Ui.Buton("Merkezi kayıt", "hayalet", "liste", () => Gezgin.Sayfa("merkezi-kayit", new { gun = k.Metin("tarih") })),
                app.BelgeKosulu("seans-fisi", k) ? Ui.Buton("Seans fişi", "hayalet", "yazdir", () => Gezgin.Yazdir("atis_seans", k.Id, "seans-fisi")) : null));
    }

    /// <summary>Üyelik: kullanılan / kalan seans ve fişek, bitiş, dondurma, indirim, ödeme ve son seanslar.</summary>
    public static UIElement? UyelikOzeti(Kayit k, Uygulama app)
    {
        if (k.Id == 0) return null;
        // Used sessions and rounds are counted from data, not read from stored counters on the
        // membership.
        long seans = Pk.UyelikKullanilanSeans(app, k.Id), fisek = Pk.UyelikKullanilanFisek(app, k.Id);
        // A right of 0 means unlimited: seans then reads "N kullanıldı · sınırsız" and fişek shows
        // a dash.
        long sHak = k.Tam("seans_hakki"), fHak = k.Tam("fisek_hakki");
        // The five latest non-cancelled sessions, newest first by date then entry time, feed the
        // table and its clicks by index.
        var seanslar = app.Listele("atis_seans", new Kosul { ["uyelik_id"] = k.Id, ["durum !="] = "iptal" }, "tarih DESC, giris_saati DESC", 5);
        // The warning appears only while durum is still "aktif" but Pk.UyelikBitti says it is
        // over. Math.Max keeps the remainder from going negative: with sHak 10 and seans 12 it
        // shows "12 / 10 kullanıldı · 0 kaldı". The unpaid amount is computed as tutar minus
        // odenen rather than read from a field.
        return Ui.Dikey(12,
            k.Metin("durum") == "aktif" && Pk.UyelikBitti(k.Metin("bitis_tarihi"), sHak, seans, fHak, fisek)
                ? Ui.Uyari("Süre ya da haklar doldu; üyelik 'bitti' sayılır.", "uyari") : null,
            Ui.TanimListesi(
                ("Paket", app.GorunumAdi("urun", k.Tam("paket_id"))),
                ("Seans", sHak > 0 ? seans + " / " + sHak + " kullanıldı · " + Math.Max(0, sHak - seans) + " kaldı" : seans + " kullanıldı · sınırsız"),
                ("Fişek", fHak > 0 ? Tr.SayiBicim(fisek, 0) + " / " + Tr.SayiBicim(fHak, 0) + " · " + Pk.CapAdi(app, k["fisek_cap"]) : "—"),
                ("Bitiş", Kalan(k["bitis_tarihi"])),
                ("Dondurma", k.Tam("dondurma_gun") > 0 ? k.Tam("dondurma_gun") + " gün" : "—"),
                ("İndirim", "hat %" + Tr.SayiKisa(k["hat_indirim_yuzde"]) + " · fişek %" + Tr.SayiKisa(k["fisek_indirim_yuzde"])),
                ("Ödeme", !Pk.ParaGorur(app) ? "—" : Tr.ParaBicim(k["tutar"]) + " · ödenen " + Tr.ParaBicim(k["odenen"])
                    + " · kalan " + Tr.ParaBicim(k.Ondalik("tutar") - k.Ondalik("odenen")))),
            Ui.Tablo([new TabloSutunu("Tarih"), new TabloSutunu("Seans"), new TabloSutunu("Hat", false, "*"), new TabloSutunu("Fişek", true)],
                seanslar.Select(s => (IEnumerable<object?>)[Tr.TarihBicim(s["tarih"]), s.Metin("seans_no"), app.GorunumAdi("hat", s.Tam("hat_id")),
                    Tr.SayiBicim(s["kullanilan_fisek"], 0)]).ToList(),
                null, i => Gezgin.Ac("atis_seans", seanslar[i].Id), "Bu üyelikle seans yok."),
            Dugmeler(Ui.Buton("Sözleşme", "hayalet", "yazdir", () => Gezgin.Yazdir("uyelik", k.Id, "uyelik-sozlesmesi"))));
    }

    /// <summary>Kurs: kontenjan, eğitmen belgesi, dahil fişek ve stoğu; katılımcı başına devam, geçer/geçmez önizlemesi, sertifika, ücret.</summary>
    public static UIElement? KursOzeti(Kayit k, Uygulama app)
    {
        // Unsaved courses and other instructors' courses return null before any participant is
        // loaded.
        if (k.Id == 0 || BaskaEgitmenin(app, k.Tam("egitmen_id"))) return null;
        var katilimcilar = app.Kalemler("kurs", k.Id);
        bool para = Pk.ParaGorur(app);
        long egitmen = k.Tam("egitmen_id");
        // The included-round product is looked up once; its live stock comes from Pk.StokHesapla
        // instead of the stored mevcut_stok field.
        var fisek = Pk.Bul(app, "urun", k["fisek_urun_id"]);
        // The capacity badge turns blue once katilimci_sayisi reaches or passes kontenjan, e.g. 12
        // / 12. Without a valid instructor document the name turns into a red badge. The
        // Geçer/Geçmez column is a preview from Pk.BasariKosulu, separate from the stored sonuc
        // badge next to it.
        return Ui.Dikey(12,
            Ui.TanimListesi(
                ("Kontenjan", Ui.Rozet(k.Tam("katilimci_sayisi") + " / " + k.Tam("kontenjan"), k.Tam("katilimci_sayisi") >= k.Tam("kontenjan") ? "mavi" : "yesil", true)),
                ("Eğitmen", egitmen == 0 ? "—" : Pk.EgitmenBelgeli(app, egitmen, Tr.Bugun())
                    ? app.GorunumAdi("personel", egitmen) + " · belge " + Tr.TarihBicim(Pk.EgitmenBelgeBitis(app, egitmen))
                    : Ui.Rozet(app.GorunumAdi("personel", egitmen) + " · geçerli belge yok", "kirmizi", true)),
                ("Dahil fişek", fisek is null || k.Tam("fisek_dahil_adet") <= 0 ? "—" : Tr.SayiBicim(k["fisek_dahil_adet"], 0) + " adet / kişi · "
                    + fisek.Metin("ad") + " · stok " + Tr.SayiBicim(Pk.StokHesapla(app, fisek.Id), 0))),
            Ui.Tablo(
                [
                    new TabloSutunu("Katılımcı", false, "*"), new TabloSutunu("Devam", true), new TabloSutunu("Atış", true),
                    new TabloSutunu("Ön değerlendirme"), new TabloSutunu("Sonuç"), new TabloSutunu("Sertifika"), new TabloSutunu("Ücret / ödenen", true),
                ],
                katilimcilar.Select(p => (IEnumerable<object?>)[
                    app.GorunumAdi("atici", p.Tam("atici_id")),
                    "%" + Tr.SayiKisa(Pk.DevamYuzde(p.Tam("katildigi_oturum"), k.Tam("oturum_sayisi"))),
                    Tr.SayiBicim(p["atis_puani"], 0),
                    Pk.BasariKosulu(k, p) ? Ui.Rozet("Geçer", "yesil", false) : Ui.Rozet("Geçmez", "turuncu", false),
                    Ui.SecimRozeti(app, "kurs_katilimci", "sonuc", p["sonuc"]),
                    Pk.Metin(p["sertifika_no"]) is { Length: > 0 } no ? no : "—",
                    para ? Tr.ParaBicim(p["ucret"]) + " / " + Tr.ParaBicim(p["odenen"]) : "—",
                ]).ToList(),
                null, null, "Katılımcı yok."),
            Dugmeler(
                Ui.Buton("Devam çizelgesi", "hayalet", "yazdir", () => Gezgin.Yazdir("kurs", k.Id, "kurs-devam")),
                app.BelgeKosulu("sertifika", k) ? Ui.Buton("Sertifikalar", "hayalet", "sertifika", () => Gezgin.Yazdir("kurs", k.Id, "sertifika")) : null));
    }

    /// <summary>Gün kapanışı: kayıtlı özet ile şimdiki hesap, fişek / silah / kasa farkları, açılan olaylar, kilit açma geçmişi.</summary>
    public static UIElement? KapanisOzeti(Kayit k, Uygulama app)
    {
        if (k.Id == 0) return null;
        var gun = k.Metin("tarih");
        // The day summary is recomputed from current data so it can be set against the figures
        // stored at closing.
        var o = Pk.GunOzetiHesapla(app, gun);
        // Shows the stored count and appends the recomputed one only when they differ: stored 14
        // and now 15 gives "14 (şimdi 15)". The appended number is not passed through
        // Tr.SayiBicim.
        string Say(string alan, long simdi) => Tr.SayiBicim(k[alan], 0) + (k.Tam(alan) != simdi ? " (şimdi " + simdi + ")" : "");
        // Only count lines with a nonzero difference are kept; when none remain the table is
        // omitted entirely.
        var farklar = app.Kalemler("gunluk_kapanis", k.Id).Where(x => x.Tam("fark") != 0).ToList();
        var olaylar = Ui.Dikey(6);
        // Events tied to this closing are listed in id order; kritik and yuksek weight are red,
        // everything else yellow, and descriptions are cut to 120 characters.
        foreach (var ol in app.Listele("olay", new Kosul { ["gunluk_kapanis_id"] = k.Id }, "id ASC"))
            olaylar.Children.Add(Ui.ListeOgesi(ol.Metin("olay_no") + " · " + app.Goster("olay", "olay_turu", ol["olay_turu"]), Tr.Kisalt(Pk.Metin(ol["aciklama"]), 120),
                ol.Metin("agirlik") is "kritik" or "yuksek" ? "kirmizi" : "sari", Ui.SecimRozeti(app, "olay", "durum", ol["durum"]), () => Gezgin.Ac("olay", ol.Id)));
        // Kasa farkı shows a dash without the money permission, and adds the current cash
        // collection when it no longer matches the stored nakit_tahsilat. Unlock reasons appear
        // only when the text is non-empty.
        return Ui.Dikey(12,
            Ui.TanimListesi(
                ("Seans / atıcı", Say("seans_sayisi", o.Seans) + " / " + Say("atici_sayisi", o.Atici)),
                ("Açık seans", Say("acik_seans_sayisi", o.AcikSeans)),
                ("Merkezi kayıt bekleyen", Say("merkezi_kayit_bekleyen", o.MerkeziBekleyen)),
                ("Fişek farkı", Tr.SayiBicim(k["fisek_fark_toplam"], 0)),
                ("Silah farkı", Tr.SayiBicim(k["silah_fark"], 0) + (Pk.Metin(k["silah_sayim_notu"]) is { Length: > 0 } n ? " · " + n : "")),
                ("Kasa farkı", !Pk.ParaGorur(app) ? "—" : Tr.ParaBicim(k["kasa_fark"])
                    + (k.Ondalik("nakit_tahsilat") != o.Nakit ? " · nakit tahsilat şimdi " + Tr.ParaBicim(o.Nakit) : ""))),
            farklar.Count == 0 ? null : Ui.Tablo(
                [new TabloSutunu("Fişek", false, "*"), new TabloSutunu("Beklenen", true), new TabloSutunu("Sayılan", true), new TabloSutunu("Fark", true), new TabloSutunu("Açıklama", false, "*")],
                farklar.Select(x => (IEnumerable<object?>)[app.GorunumAdi("urun", x.Tam("urun_id")), Tr.SayiBicim(x["beklenen"], 0),
                    Tr.SayiBicim(x["sayilan"], 0), Tr.SayiBicim(x["fark"], 0), Pk.Metin(x["fark_aciklama"])]).ToList(),
                null, null, "Fark yok."),
            olaylar.Children.Count == 0 ? null : Ui.Dikey(6, Ui.UstBaslik("Açılan olaylar"), olaylar),
            Pk.Metin(k["kilit_acma_gerekce"]) is { Length: > 0 } kg ? Ui.Ipucu("Kilit açma kayıtları:\n" + kg) : null,
            Dugmeler(
                Ui.Buton("Gün sonu", "ikincil", "kilit", () => Gezgin.Sayfa("gun-sonu", new { gun })),
                Ui.Buton("Mutabakat tutanağı", "hayalet", "yazdir", () => Gezgin.Yazdir("gunluk_kapanis", k.Id, "kapanis-tutanagi")),
                Ui.Buton("Merkezi kayıt listesi", "hayalet", "pdf", () => Gezgin.Yazdir("gunluk_kapanis", k.Id, "merkezi-kayit-listesi"))));
    }

    // ---------------------------------------------------------------- Pano kutucukları

    /// <summary>Hatlar şu an: dolu / aktif, boş, kapalı, hattaki kişi; tıklayınca hat panosu.</summary>
    public static UIElement? PanoHatlar(Uygulama app)
    {
        // Every line is loaded, but only "aktif" ones are counted as usable; all others are
        // grouped under "kapalı / bakımda".
        var hatlar = app.Listele("hat", null, "siralama ASC, hat_no ASC");
        var acik = hatlar.Where(h => h.Metin("durum") == "aktif").Select(h => Pk.HattakiAcik(app, h.Id)).ToList();
        // With five lines, four active and open counts of [2, 0, 1, 0], the tile reads "2 / 4
        // dolu" with "2 boş · 1 kapalı / bakımda · 3 kişi hatta".
        return Ui.Istatistik("Hatlar", acik.Count(x => x > 0) + " / " + acik.Count + " dolu", "izgara", "mavi",
            acik.Count(x => x == 0) + " boş · " + (hatlar.Count - acik.Count) + " kapalı / bakımda · " + acik.Sum() + " kişi hatta",
            () => Gezgin.Sayfa("hat-panosu"));
    }

    /// <summary>Bugün bekleyen (talep / onaylı) rezervasyonlar; gecikenler işaretli.</summary>
    public static UIElement? PanoRezervasyon(Uygulama app) =>
        Liste("Bugünkü rezervasyonlar", "mor",
            app.Listele("rezervasyon", new Kosul { ["tarih"] = Tr.Bugun(), ["durum"] = new[] { "talep", "onayli" } }, "baslangic_saati ASC"),
            "Bugün bekleyen rezervasyon yok.", "takvim", r => RezervasyonSatiri(app, r));

    /// <summary>Bugünkü ciro ve ödeme yöntemine göre tahsilat (yalnız parayı görene).</summary>
    public static UIElement? PanoCiro(Uygulama app)
    {
        // Without the money permission the tile is null and drops out of the dashboard.
        if (!Pk.ParaGorur(app)) return null;
        var g = Tr.Bugun();
        var o = Pk.GunOzetiHesapla(app, g);
        // The headline sums one day's income breakdown, while the cash, card and transfer figures
        // come from the day summary; the two come from different calculations, so they need not
        // add up to the same total.
        return Ui.Istatistik("Bugünkü ciro", Tr.ParaBicim(PkRaporlar.GelirKirilimi(app, g, g).Sum(x => x.Tutar)), "para", "yesil",
            "Tahsilat: nakit " + Tr.ParaBicim(o.Nakit) + " · kart " + Tr.ParaBicim(o.Kart) + " · havale " + Tr.ParaBicim(o.Havale),
            () => Gezgin.Sayfa("gun-sonu", new { gun = g }));
    }

    /// <summary>Çap başına fişek stoku, toplam mühimmat / izin sınırı, bugün satın alınan ve kullanılan.</summary>
    public static UIElement? PanoFisek(Uygulama app)
    {
        // Products are fetched ordered by cap and grouped by cap, so the bars follow cap order;
        // stock is summed per cap and cast to double for the chart.
        var caplar = app.Listele("urun", new Kosul { ["tur"] = "fisek" }, "cap ASC").GroupBy(u => u.Metin("cap"))
            .Select(g => (Pk.CapAdi(app, g.Key), (double)g.Sum(u => u.Tam("mevcut_stok")))).ToList();
        var toplam = Pk.ToplamMuhimmat(app);
        var azami = Pk.AyarTam(app, "azami_muhimmat_adedi", 60000);
        // Today's sessions give both the bought and used round totals on the footer line.
        var bugun = Pk.GununSeanslari(app, Tr.Bugun());
        return Ui.Kart(caplar.Count == 0 ? Ui.Bos("Fişek kartı yok.", "kutu") : Ui.CubukGrafik(caplar, "sayi", 150, "ana"), "Fişek stoku",
            Ui.Rozet(Tr.SayiBicim(toplam, 0) + " / " + Tr.SayiBicim(azami, 0), azami > 0 && toplam > azami ? "kirmizi" : "mavi", true),
            "Bugün satın alınan " + Tr.SayiBicim(bugun.Sum(s => s.Tam("satin_alinan_fisek")), 0) + " · kullanılan " + Tr.SayiBicim(bugun.Sum(s => s.Tam("kullanilan_fisek")), 0));
    }

    /// <summary>Kritik stoğa düşen ya da azamiyi aşan stok takipli ürünler (liste rengiyle aynı kural).</summary>
    public static UIElement? PanoKritikStok(Uygulama app) =>
        Liste("Kritik stok", "kirmizi",
            app.Listele("urun", new Kosul { ["aktif"] = 1, ["stok_takipli"] = 1 }, "tur ASC, ad ASC").Where(u => app.SatirRengi("urun", u) is "kirmizi" or "sari").ToList(),
            "Kritik ya da azami üstü ürün yok.", "kutu", u => Ui.ListeOgesi(u.Metin("ad"),
                "stok " + Tr.SayiBicim(u["mevcut_stok"], 0) + " · kritik " + Tr.SayiBicim(u["kritik_stok"], 0) + " · azami " + Tr.SayiBicim(u["azami_stok"], 0),
                app.SatirRengi("urun", u) ?? "sari", null, () => Gezgin.Ac("urun", u.Id)));

    /// <summary>Bakım gerekli / arızalı / bakımdaki ve bakıma yaklaşan silahlar (liste rengiyle aynı kural).</summary>
    public static UIElement? PanoBakim(Uygulama app) =>
        Liste("Silah bakımı", "turuncu",
            app.Listele("silah", new Kosul { ["durum !="] = "hurda" }, "bakima_kalan_atis ASC").Where(s => app.SatirRengi("silah", s) is "kirmizi" or "turuncu" or "sari").ToList(),
            "Bakım bekleyen silah yok.", "alet", s => Ui.ListeOgesi(s.Metin("envanter_no") + " · " + s.Metin("marka") + " " + s.Metin("model"),
                app.Goster("silah", "durum", s["durum"]) + " · bakıma " + Tr.SayiBicim(s["bakima_kalan_atis"], 0) + " atış · " + Kalan(s["sonraki_bakim_tarihi"]),
                app.SatirRengi("silah", s) ?? "sari", null, () => Gezgin.Ac("silah", s.Id)));

    /// <summary>Dünkü kapanış: yok / taslak / onaylı, farklar ve bekleyen merkezi kayıt; tıklayınca dünün gün sonu.</summary>
    public static UIElement? PanoDunkuKapanis(Uygulama app)
    {
        var dun = Pk.GunOnce(1);
        // When several closings exist for yesterday, the one with the highest id is shown.
        var k = app.Listele("gunluk_kapanis", new Kosul { ["tarih"] = dun }, "id DESC", 1).FirstOrDefault();
        var o = Pk.GunOzetiHesapla(app, dun);
        // Without a closing the footer shows only the session count; with one it shows the round
        // and gun differences, plus the cash difference only for users who see money. The pending
        // central-registry count is always appended.
        var alt = (k is null ? o.Seans + " seans" : "Fişek farkı " + Tr.SayiBicim(k["fisek_fark_toplam"], 0) + " · silah farkı " + Tr.SayiBicim(k["silah_fark"], 0)
            + (Pk.ParaGorur(app) ? " · kasa farkı " + Tr.ParaBicim(k["kasa_fark"]) : "")) + " · merkezi kayıt bekleyen " + o.MerkeziBekleyen;
        // No closing and no sessions gives grey "Seans yok". No closing with sessions gives red
        // "Yapılmadı". Otherwise the stored status is shown with its row colour, falling back to
        // green.
        return Ui.Istatistik("Dünkü kapanış",
            k is not null ? app.Goster("gunluk_kapanis", "durum", k["durum"]) : o.Seans == 0 ? "Seans yok" : "Yapılmadı", "kilit",
            k is not null ? app.SatirRengi("gunluk_kapanis", k) ?? "yesil" : o.Seans == 0 ? "gri" : "kirmizi", alt,
            () => Gezgin.Sayfa("gun-sonu", new { gun = dun }));
    }

    /// <summary>Son 7 gün hat doluluğu: kapanmış seans süresi / (aktif hat × günlük çalışma süresi).</summary>
    public static UIElement? PanoDoluluk(Uygulama app)
    {
        // Both factors have a floor of 1, so the divisor is never zero. With the default of 600
        // minutes and 4 active lines the capacity is 2400 minutes, and a day with 1200 closed
        // minutes plots 50. Today's active line count is applied to all seven days.
        decimal kapasite = Math.Max(1, Pk.AyarTam(app, "gunluk_calisma_dk", 600)) * Math.Max(1L, app.Say("hat", new Kosul { ["durum"] = "aktif" }));
        // Days run from six days ago to today; labels are built from character positions 8–9 and
        // 5–7, so the date string must be year-first and fixed width. The SQL passes the date as a
        // parameter, and only sessions with durum "kapali" count, so the percentage can exceed
        // 100.
        var veri = Enumerable.Range(0, 7).Select(i => Pk.GunOnce(6 - i)).Select(g => (g.Substring(8, 2) + "." + g.Substring(5, 2),
            (double)Pk.Yuvarla(app.Db.DegerOndalik("SELECT COALESCE(SUM(`sure_dk`),0) FROM `atis_seans` WHERE `durum` = 'kapali' AND `tarih` = ?", g) * 100m / kapasite, 0))).ToList();
        return Ui.Kart(Ui.CubukGrafik(veri, "sayi", 150, "ana"), "Hat doluluğu (%)", null, "Son 7 gün · kapanmış seans süresi / aktif hat × günlük çalışma");
    }

    /// <summary>Son 30 günün gelir kırılımı (yalnız parayı görene).</summary>
    public static UIElement? PanoGelir(Uygulama app)
    {
        if (!Pk.ParaGorur(app)) return null;
        // GunOnce(29) through today spans 30 days inclusive; lines with zero or negative income
        // are dropped before charting, and an empty result shows the empty state.
        var kirilim = PkRaporlar.GelirKirilimi(app, Pk.GunOnce(29), Tr.Bugun()).Where(x => x.Tutar > 0).ToList();
        return Ui.Kart(kirilim.Count == 0 ? Ui.Bos("Son 30 günde gelir yok.", "para")
            : Ui.HalkaGrafik(kirilim.Select(x => (x.Ad, (double)x.Tutar)), Tr.ParaBicim(kirilim.Sum(x => x.Tutar)), "30 gün", 140, "para", true),
            "Gelir kırılımı", null, "Son 30 gün, KDV dahil");
    }

    /// <summary>Aktif üyelikler; 7 günde biten ya da 2 seans hakkı kalanlar (liste rengiyle aynı kural).</summary>
    public static UIElement? PanoUyelik(Uygulama app)
    {
        // Runs before the listing, so any durum changes it makes are reflected in both the header
        // count and the yellow subset.
        Pk.UyelikDurumlariniGuncelle(app);
        var aktif = app.Listele("uyelik", new Kosul { ["durum"] = "aktif" }, "bitis_tarihi ASC");
        // The header counts every active membership, while the list holds only those whose row
        // colour is "sari"; the remaining-session text is added only when seans_hakki is positive.
        return Liste("Üyelikler · " + aktif.Count + " aktif", "sari", aktif.Where(u => app.SatirRengi("uyelik", u) == "sari").ToList(),
            "Bitmek üzere olan üyelik yok.", "kart", u => Ui.ListeOgesi(app.GorunumAdi("atici", u.Tam("atici_id")),
                app.GorunumAdi("urun", u.Tam("paket_id")) + " · bitiş " + Kalan(u["bitis_tarihi"])
                    + (u.Tam("seans_hakki") > 0 ? " · " + u.Tam("kalan_seans") + " seans kaldı" : ""),
                "sari", null, () => Gezgin.Ac("uyelik", u.Id)));
    }

    /// <summary>Planlanan ve süren kurslar, doluluk, yakında başlayanlar; eğitmen yalnız kendi kurslarını görür.</summary>
    public static UIElement? PanoKurslar(Uygulama app)
    {
        var kosul = new Kosul { ["durum"] = new[] { "planlandi", "devam" } };
        // Instructors get an extra filter on egitmen_id set to their session personnel ids; other
        // roles see all planned and running courses.
        if (Egitmen(app)) kosul["egitmen_id"] = Pk.OturumPersonelleri(app).ToArray();
        return Liste("Kurslar", "mavi", app.Listele("kurs", kosul, "baslangic_tarihi ASC"), "Planlanan ya da süren kurs yok.", "kep",
            k => Ui.ListeOgesi(k.Metin("kurs_no") + " · " + k.Metin("ad"),
                Tr.TarihBicim(k["baslangic_tarihi"]) + " · " + k.Tam("katilimci_sayisi") + " / " + k.Tam("kontenjan") + " katılımcı · " + app.Goster("kurs", "durum", k["durum"]),
                app.SatirRengi("kurs", k) ?? "ana", null, () => Gezgin.Ac("kurs", k.Id)));
    }

    /// <summary>Süresi dolmuş ve 60 gün içinde bitecek belgeler ile poligon silahı ruhsatları.</summary>
    public static UIElement? PanoBelgeler(Uygulama app)
    {
        // Only an upper bound is set, so already expired documents are included along with those
        // ending within 60 days.
        var sinir = Tr.TarihEkle(Tr.Bugun(), 60, "day");
        // Documents and licences are merged into one tuple shape that carries the table name, so
        // each row opens the right record; scrapped guns are excluded, an unknown sahip_turu reads
        // "Tesis", and the merged list is sorted by the raw date string.
        var satirlar = app.Listele("belge_takip", new Kosul { ["bitis_tarihi <="] = sinir }, "bitis_tarihi ASC")
            .Select(b => (Ad: app.Goster("belge_takip", "belge_turu", b["belge_turu"]) + " · " + (b.Metin("sahip_turu") switch
            {
                "personel" => app.GorunumAdi("personel", b.Tam("personel_id")),
                "silah" => app.GorunumAdi("silah", b.Tam("silah_id")),
                _ => "Tesis",
            }), Bitis: b.Metin("bitis_tarihi"), Tablo: "belge_takip", b.Id))
            .Concat(app.Listele("silah", new Kosul { ["ruhsat_bitis <="] = sinir, ["durum !="] = "hurda" }, "ruhsat_bitis ASC")
                .Select(s => (Ad: "Silah ruhsatı · " + s.Metin("envanter_no"), Bitis: s.Metin("ruhsat_bitis"), Tablo: "silah", s.Id)))
            .OrderBy(x => x.Bitis, StringComparer.Ordinal).ToList();
        return Liste("Belge bitişleri", "sari", satirlar, "60 gün içinde biten belge ya da ruhsat yok.", "sertifika", x =>
        {
            // A past date is red, up to 30 days yellow and 31–60 days blue; for example 45 days
            // left is blue.
            int g = Tr.GunFarki(Tr.Bugun(), x.Bitis);
            return Ui.ListeOgesi(x.Ad, Kalan(x.Bitis), g < 0 ? "kirmizi" : g <= 30 ? "sari" : "mavi", null, () => Gezgin.Ac(x.Tablo, x.Id));
        });
    }

    /// <summary>Risk limitini aşan ya da vadesi geçen kurumlar ve yaklaşan yıllık atış dönemleri (yalnız parayı görene).</summary>
    public static UIElement? PanoKurumlar(Uygulama app)
    {
        // Without the money permission the tile is null.
        if (!Pk.ParaGorur(app)) return null;
        var sinir = Tr.TarihEkle(Tr.Bugun(), 30, "day");
        // A company is kept when it has any row colour, or when its next firing period is a string
        // of at least ten characters that sorts ordinally at or before the 30-day limit, past
        // dates included.
        var kurumlar = app.Listele("kurum", null, "unvan ASC").Select(k => (Kurum: k, Renk: app.SatirRengi("kurum", k)))
            .Where(x => x.Renk is not null || Pk.Metin(x.Kurum["sonraki_atis_donemi"]) is { Length: >= 10 } d && string.CompareOrdinal(d, sinir) <= 0).ToList();
        // Balance and overdue totals are queried per row, but Liste builds only the first eight
        // rows; companies without a row colour use blue.
        return Liste("Kurumlar", "turuncu", kurumlar, "Riskli ya da atış dönemi yaklaşan kurum yok.", "bina", x => Ui.ListeOgesi(x.Kurum.Metin("unvan"),
            "bakiye " + Tr.ParaBicim(Pk.KurumBakiye(app, x.Kurum.Id)) + " · vadesi geçen " + Tr.ParaBicim(Pk.VadesiGecen(app, x.Kurum.Id))
                + (Cevir.Bos(x.Kurum["sonraki_atis_donemi"]) ? "" : " · atış dönemi " + Tr.TarihBicim(x.Kurum["sonraki_atis_donemi"])),
            x.Renk ?? "mavi", null, () => Gezgin.Sayfa("kurum-ekstre-sayfa", new { kurum = x.Kurum.Id })));
    }
}
