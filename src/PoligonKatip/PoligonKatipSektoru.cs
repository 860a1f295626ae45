/*
 * Configures the shooting-range product on top of the shared CY framework. It supplies brand and
 * welcome texts, then, in Davranislar, registers per-table behaviour with the Davranis object:
 * computed fields, save and delete hooks, row colours, action conditions, dashboards, reports,
 * documents and pages. Most of that behaviour is forwarded to the Pk, PkArayuz, PkRaporlar and
 * PkBelgeler helpers. Row colours come from ordered checks inside each lambda, so the first rule
 * that matches wins. EkranSenaryolari lazily yields screen scenarios built from whatever records
 * exist, and skips a scenario when its data is absent.
 */
using CY.Arayuz;
using CY.Belge;
using CY.Veri;

namespace PoligonKatip;

/// <summary>
/// Sealed subclass of ArayuzSektoru that overrides its text properties, Davranislar and
/// EkranSenaryolari. All sector-specific behaviour enters the framework through these overrides.
/// </summary>
public sealed class PoligonKatipSektoru : ArayuzSektoru
{
    /// <summary>
    /// The brand record is created once per instance by the auto-property initializer, so every
    /// read returns the same object. Each GirisMaddeleri entry holds a key before the '|' and its
    /// text after it; keep that separator when adding items.
    /// </summary>
    public override Marka Marka { get; } = new()
    {
        Ad = "PoligonKâtip", AsciiAd = "PoligonKatip", UrunKodu = "PK",
        Sektor = "Atış Poligonları ve Atıcılık Kulüpleri",
        Slogan = "Atıcı, hat, fişek ve silah kaydı; merkezi kayıt dökümü ve gün sonu mutabakatı",
        Renk = "#4d6b1f", Ikon = "hedef", Surum = "1.0.0",
        GirisMaddeleri = new[]
        {
            "kalkan|Kimlik okutup güvenlik kontrol listesiyle saniyeler içinde seans açma",
            "hedef|Çap uyum kilidi: silaha ve hatta uymayan fişek satılamaz",
            "liste|Merkezi kayıt günlük dökümü, alan kopyalama ve 'girildi' takibi",
            "kilit|Gün sonu fişek, silah kasası ve kasa mutabakatı, gün kilidi",
            "kitap|Sayfa numaralı silah ve çap defterleri, tek tıkla denetim paketi",
        },
    };

    /// <summary>
    /// Fixed strings for the welcome header, the sector line, the company label with its input
    /// hint, and the demo company name. Because they are expression-bodied, each read returns the
    /// same literal.
    /// </summary>
    public override string GirisBasligi => "Atıcıdan fişeğe, hattan deftere poligonun tüm kaydı tek ekranda.";
    public override string SektorSatiri => "Atış poligonu ve atıcılık kulübü programı";
    public override string FirmaEtiketi => "Poligon / kulüp";
    public override string FirmaOrnegi => "Örn. Gölbaşı Atış Poligonu";
    public override string DemoFirmaAdi => "Gölbaşı Atış Poligonu ve Atıcılık Kulübü";

    /// <summary>
    /// Each call binds a lambda to a table name, and sometimes to a field name or an action index,
    /// so those names must match the schema exactly. The lambdas receive the record k and the
    /// application app when the framework invokes them, not when they are registered.
    /// </summary>
    public override void Davranislar(Davranis d)
    {
        // ==================================================================
        // Atıcı — kişisel veri (KVKK) çekim noktaları
        // ==================================================================
        d.Sanal("atici", "kimlik_maskeli", (k, app) => Pk.KimlikMaskeli(k));
        // Age is computed from dogum_tarihi on each evaluation. A null from Pk.Yas stays null; any
        // other value is widened to long and boxed, so the field yields either null or a long.
        d.Sanal("atici", "yas", (k, app) => Pk.Yas(k["dogum_tarihi"], null) is { } y ? (object)(long)y : null);

        // Pre-save checks for atici go through Pk.AticiOnce, which also gets the previous record
        // eski for comparison; the kalemler argument is not passed on.
        d.KaydetOnce("atici", (k, eski, app, kalemler) => Pk.AticiOnce(k, eski, app));
        d.SilOnce("atici", (k, app) => Pk.AticiSilOnce(k, app));
        d.DetayEk("atici", (k, app) => PkArayuz.AticiOzeti(k, app));
        // Blacklisted is red even when the shooter is also anonymised; anonymised is grey next. A
        // waiver whose end date compares ordinally at or after Tr.Bugun() leaves the row
        // uncoloured, and everything else, including an empty waiver date, is yellow. The ordinal
        // comparison depends on feragat_bitis and Tr.Bugun() sharing a format whose text order
        // follows date order; a waiver ending today still counts as valid.
        d.SatirRengi("atici", (k, app) => k.Bool("kara_liste") ? "kirmizi"
            : k.Bool("anonim") ? "gri"
            : !Cevir.Bos(k["feragat_bitis"]) && string.CompareOrdinal(k.Metin("feragat_bitis"), Tr.Bugun()) >= 0 ? null
            : "sari");
        // Kara liste / anonim atıcıyla seans açılamaz
        d.IslemKosulu("atici", 0, (k, app) => !k.Bool("kara_liste") && !k.Bool("anonim"));

        // ==================================================================
        // Silah tescil kartı
        // ==================================================================
        d.Sanal("atici_silah", "ruhsat_kalan_gun",
            (k, app) => Cevir.Bos(k["ruhsat_bitis"]) ? null : (object)(long)Tr.GunFarki(Tr.Bugun(), k["ruhsat_bitis"]));
        d.KaydetOnce("atici_silah", (k, eski, app, kalemler) => Pk.AticiSilahOnce(k, eski, app));
        // An inactive card is grey before any date check, and an empty ruhsat_bitis gives no
        // colour. Otherwise kalan is the Tr.GunFarki count from today to expiry: below zero is red
        // and 0 through 30 is yellow. So an expiry 30 days out is yellow, while 31 days out is
        // uncoloured.
        d.SatirRengi("atici_silah", (k, app) =>
        {
            if (!k.Bool("aktif")) return "gri";
            if (Cevir.Bos(k["ruhsat_bitis"])) return null;
            var kalan = Tr.GunFarki(Tr.Bugun(), k["ruhsat_bitis"]);
            return kalan < 0 ? "kirmizi" : kalan <= 30 ? "sari" : null;
        });

        // ==================================================================
        // Kurum (cari)
        // ==================================================================
        d.Sanal("kurum", "bakiye", (k, app) => Pk.ParaGorur(app) ? (object)Pk.KurumBakiye(app, k.Id) : null);
        // Both account fields return null unless Pk.ParaGorur(app) allows it, so the balance and
        // overdue figures are hidden rather than shown as zero.
        d.Sanal("kurum", "vadesi_gecen", (k, app) => Pk.ParaGorur(app) ? (object)Pk.VadesiGecen(app, k.Id) : null);
        d.KaydetOnce("kurum", (k, eski, app, kalemler) => Pk.KurumOnce(k, eski, app));
        d.DetayEk("kurum", (k, app) => PkArayuz.KurumOzeti(k, app));
        d.SatirRengi("kurum", (k, app) =>
        {
            // The balance is fetched once and reused in the limit test. A risk_limiti of zero or
            // below disables the limit. For example, limit 1000 with balance 1200 is red, while
            // limit 0 with any balance falls through to the overdue check, which gives yellow when
            // Pk.VadesiGecen is positive.
            var bakiye = Pk.KurumBakiye(app, k.Id);
            if (k.Ondalik("risk_limiti") > 0 && bakiye > k.Ondalik("risk_limiti")) return "kirmizi";
            return Pk.VadesiGecen(app, k.Id) > 0 ? "sari" : null;
        });
        // Action 0 on kurum is allowed when the institution works on account or still carries a
        // nonzero balance. An institution that stopped working on account therefore stays
        // actionable until its balance, positive or negative, reaches zero.
        d.IslemKosulu("kurum", 0, (k, app) => k.Bool("cari_calisir") || Pk.KurumBakiye(app, k.Id) != 0);

        // ==================================================================
        // Personel — eğitmen belge takibi
        // ==================================================================
        d.Sanal("personel", "egitmen_belgesi",
            (k, app) => k.Metin("gorev") == "egitmen" ? Pk.EgitmenBelgeBitis(app, k.Id) : null);
        d.KaydetOnce("personel", (k, eski, app, kalemler) => Pk.PersonelOnce(k, eski, app));
        d.SatirRengi("personel", (k, app) =>
        {
            if (!k.Bool("aktif")) return "gri";
            // For instructors, a missing certificate end date, or one that sorts ordinally before
            // today, is red; an end date equal to today is not yet red. Active staff who are not
            // instructors are never coloured.
            if (k.Metin("gorev") == "egitmen")
            {
                var bitis = Pk.EgitmenBelgeBitis(app, k.Id);
                if (bitis == null || string.CompareOrdinal(bitis, Tr.Bugun()) < 0) return "kirmizi";
            }
            return null;
        });

        // ==================================================================
        // Silah (envanter)
        // ==================================================================
        d.KaydetOnce("silah", (k, eski, app, kalemler) => Pk.SilahOnce(k, eski, app, kalemler));
        // The post-save hook receives both k and eski, so Pk.SilahSonra can compare the new state
        // with the old. The pre-save hook additionally receives kalemler.
        d.KaydetSonra("silah", (k, eski, app, kalemler) => Pk.SilahSonra(k, eski, app));
        d.SilOnce("silah", (k, app) => Pk.SilahSilOnce(k, app));
        d.DetayEk("silah", (k, app) => PkArayuz.SilahOzeti(k, app));
        // Explicit statuses win. Only a record whose durum matches none of the listed values is
        // checked with Pk.BakimYakin, which can turn it yellow. A weapon in use is therefore blue
        // even when its maintenance is near.
        d.SatirRengi("silah", (k, app) => k.Metin("durum") switch
        {
            "hurda" => "gri",
            "bakim_gerekli" or "arizali" => "kirmizi",
            "bakimda" => "turuncu",
            "kullanimda" => "mavi",
            _ => Pk.BakimYakin(app, k) ? "sari" : null,
        });

        // ==================================================================
        // Ürün ve stok (fişek partili)
        // ==================================================================
        d.Varsayilan("urun", "kdv_orani", app => app.SektorAyarOndalik("kdv_orani", 20m));
        // Box text is built only for products of tur "fisek", from mevcut_stok and kutu_adet;
        // every other product type gets null.
        d.Sanal("urun", "stok_kutu",
            (k, app) => k.Metin("tur") == "fisek" ? Pk.KutuMetni(k.Tam("mevcut_stok"), k.Tam("kutu_adet")) : null);
        d.KaydetOnce("urun", (k, eski, app, kalemler) => Pk.UrunOnce(k, eski, app));
        d.DetayEk("urun", (k, app) => PkArayuz.UrunOzeti(k, app));
        // Inactive products are grey whatever their stock. For active ones, the critical check
        // needs stok_takipli and a positive kritik_stok and uses <=, so kritik 50 with stock 50 is
        // red. Otherwise a positive azami_stok with stock above it is yellow, for example azami
        // 200 with 201 in stock.
        d.SatirRengi("urun", (k, app) => k.Bool("aktif")
            ? (k.Bool("stok_takipli") && k.Tam("kritik_stok") > 0 && k.Tam("mevcut_stok") <= k.Tam("kritik_stok") ? "kirmizi"
                : k.Tam("azami_stok") > 0 && k.Tam("mevcut_stok") > k.Tam("azami_stok") ? "sari" : null)
            : "gri");

        // Stock movements have hooks on both sides of save and delete. After a delete,
        // Pk.StoklariYenile is given only app, not the deleted record.
        d.KaydetOnce("stok_hareket", (k, eski, app, kalemler) => Pk.HareketOnce(k, eski, app, kalemler));
        d.KaydetSonra("stok_hareket", (k, eski, app, kalemler) => Pk.HareketSonra(k, app));
        d.SilOnce("stok_hareket", (k, app) => Pk.HareketSilOnce(k, app));
        d.SilSonra("stok_hareket", (k, app) => Pk.StoklariYenile(app));
        d.SatirRengi("stok_hareket", (k, app) => k.Metin("hareket_turu") switch
        {
            "fire_hasar" => "kirmizi",
            "tedarikci_iade" => "sari",
            _ => null,
        });

        // ==================================================================
        // Atış hattı
        // ==================================================================
        d.Sanal("hat", "anlik_durum", (k, app) => Pk.HatAnlik(app, k));
        d.KaydetOnce("hat", (k, eski, app, kalemler) => Pk.HatOnce(k, eski, app));
        d.DetayEk("hat", (k, app) => PkArayuz.HatOzeti(k, app));
        // A closed line stays grey and a line under maintenance stays orange even with open
        // sessions. Only other lines turn blue, when Pk.HattakiAcik counts one or more open
        // entries for the line id.
        d.SatirRengi("hat", (k, app) => k.Metin("durum") switch
        {
            "kapali" => "gri",
            "bakimda" => "turuncu",
            _ => Pk.HattakiAcik(app, k.Id) > 0 ? "mavi" : null,
        });

        // ==================================================================
        // Rezervasyon
        // ==================================================================
        d.KaydetOnce("rezervasyon", (k, eski, app, kalemler) => Pk.RezervasyonOnce(k, eski, app));
        d.KaydetSonra("rezervasyon", (k, eski, app, kalemler) => Pk.RezervasyonSonra(k, eski, app));
        d.DetayEk("rezervasyon", (k, app) => PkArayuz.RezervasyonOzeti(k, app));
        // A cancelled reservation is grey before anything else, so Pk.GelmediOnerisi is never
        // consulted for it. A recorded or suggested no-show is red, and a pending request is
        // yellow.
        d.SatirRengi("rezervasyon", (k, app) =>
            k.Metin("durum") == "iptal" ? "gri"
            : k.Metin("durum") == "gelmedi" || Pk.GelmediOnerisi(app, k) ? "kirmizi"
            : k.Metin("durum") == "talep" ? "sari"
            : null);
        // „Seansa Aktar" yalnız bugünkü aktarılmamış rezervasyonda
        d.IslemKosulu("rezervasyon", 0, (k, app) =>
            (k.Metin("durum") == "talep" || k.Metin("durum") == "onayli")
            && k.Metin("tarih") == Tr.Bugun());

        // ==================================================================
        // Atış seansı
        // ==================================================================
        d.Varsayilan("atis_seans", "giris_saati", app => Pk.SaatSimdi());
        // Sessions have hooks before and after both save and delete; the delete pair gets only k
        // and app.
        d.KaydetOnce("atis_seans", (k, eski, app, kalemler) => Pk.SeansOnce(k, eski, app, kalemler));
        d.KaydetSonra("atis_seans", (k, eski, app, kalemler) => Pk.SeansSonra(k, eski, app));
        d.SilOnce("atis_seans", (k, app) => Pk.SeansSilOnce(k, app));
        d.SilSonra("atis_seans", (k, app) => Pk.SeansSilSonra(k, app));
        d.DetayEk("atis_seans", (k, app) => PkArayuz.SeansOzeti(k, app));
        // Eğitmen oturumda yalnız kendi seanslarını görür
        d.ListeKosul("atis_seans", app => app.Kimlik.Kullanici is null || app.Kimlik.Rol != "egitmen" ? null
            : new Kosul { ["egitmen_id"] = Pk.OturumPersonelleri(app).ToArray() });
        // The order of checks matters. Cancelled is grey; a central-registry error is red even for
        // an open session; an open session is blue; a closed session not yet marked "girildi" is
        // yellow. A session marked "girildi" is uncoloured.
        d.SatirRengi("atis_seans", (k, app) =>
            k.Metin("durum") == "iptal" ? "gri"
            : k.Metin("merkezi_kayit_durumu") == "hata" ? "kirmizi"
            : k.Metin("durum") == "acik" ? "mavi"
            : k.Metin("merkezi_kayit_durumu") != "girildi" ? "sari" : null);
        // „Seans Kapat" yalnız açık seansta
        d.IslemKosulu("atis_seans", 0, (k, app) => k.Metin("durum") == "acik");
        // „Merkezi Kayıt — Girildi" yalnız işlemdeki (açık/kapalı) seansta
        d.IslemKosulu("atis_seans", 1, (k, app) => k.Metin("durum") != "iptal"
                                                && k.Metin("merkezi_kayit_durumu") != "girildi");

        // ==================================================================
        // Üyelik paketi
        // ==================================================================
        d.KaydetOnce("uyelik", (k, eski, app, kalemler) => Pk.UyelikOnce(k, eski, app));
        d.DetayEk("uyelik", (k, app) => PkArayuz.UyelikOzeti(k, app));
        // "bitti" and "iptal" are grey and "donduruldu" is blue before any deadline test. Because
        // && binds tighter than ||, yellow applies in two cases. One is a bitis_tarihi within 7
        // days, which includes dates already past. The other is a positive seans_hakki with two or
        // fewer sessions left, e.g. seans_hakki 10 with kalan_seans 2. A seans_hakki of 0 skips
        // the session test.
        d.SatirRengi("uyelik", (k, app) =>
        {
            if (k.Metin("durum") is "bitti" or "iptal") return "gri";
            if (k.Metin("durum") == "donduruldu") return "mavi";
            if (!Cevir.Bos(k["bitis_tarihi"]) && Tr.GunFarki(Tr.Bugun(), k["bitis_tarihi"]) <= 7
                || k.Tam("seans_hakki") > 0 && k.Tam("kalan_seans") <= 2) return "sari";
            return null;
        });

        // ==================================================================
        // Kurs
        // ==================================================================
        d.KaydetOnce("kurs", (k, eski, app, kalemler) => Pk.KursOnce(k, eski, app, kalemler));
        d.KaydetSonra("kurs", (k, eski, app, kalemler) => Pk.KursSonra(k, app));
        d.DetayEk("kurs", (k, app) => PkArayuz.KursOzeti(k, app));
        // Same rule as for sessions: an instructor sees only courses whose egitmen_id is among
        // Pk.OturumPersonelleri(app). With no user, or with another role, the condition is null.
        d.ListeKosul("kurs", app => app.Kimlik.Kullanici is null || app.Kimlik.Rol != "egitmen" ? null
            : new Kosul { ["egitmen_id"] = Pk.OturumPersonelleri(app).ToArray() });
        // A full planned course is blue before the start-date test, so a full course starting
        // tomorrow shows blue, not yellow. With kontenjan 0, katilimci_sayisi >= 0 always holds,
        // so every planned course counts as full. Otherwise a start 0 to 3 days ahead is yellow; a
        // course that has already started gives a negative day count and no colour.
        d.SatirRengi("kurs", (k, app) =>
        {
            if (k.Metin("durum") == "iptal") return "gri";
            if (k.Metin("durum") == "planlandi" && k.Tam("katilimci_sayisi") >= k.Tam("kontenjan")) return "mavi";
            if (k.Metin("durum") == "planlandi")
            {
                var gun = Tr.GunFarki(Tr.Bugun(), k["baslangic_tarihi"]);
                if (gun is >= 0 and <= 3) return "sari";
            }
            return null;
        });

        // ==================================================================
        // Tahsilat
        // ==================================================================
        d.KaydetOnce("tahsilat", (k, eski, app, kalemler) => Pk.TahsilatOnce(k, eski, app));
        // Pk.TahsilatYansit runs for the saved record and then for the previous version eski.
        // Whatever it updates is therefore refreshed for both the new and the old values of a
        // changed collection.
        d.KaydetSonra("tahsilat", (k, eski, app, kalemler) => { Pk.TahsilatYansit(app, k); Pk.TahsilatYansit(app, eski); });
        // Deleting a collection first goes through Pk.KilitDenetle, which checks the lock for the
        // day derived from tarih. After the delete, the removed record is passed to
        // Pk.TahsilatYansit once more.
        d.SilOnce("tahsilat", (k, app) => Pk.KilitDenetle(app, Pk.Gun(k["tarih"]), k));
        d.SilSonra("tahsilat", (k, app) => Pk.TahsilatYansit(app, k));
        d.SatirRengi("tahsilat", (k, app) => k.Metin("fatura_durumu") == "kesilecek" ? "sari" : null);

        // ==================================================================
        // Olay / ramak kala
        // ==================================================================
        d.KaydetOnce("olay", (k, eski, app, kalemler) => Pk.OlayOnce(k, eski, app));
        d.KaydetSonra("olay", (k, eski, app, kalemler) => Pk.OlaySonra(k, eski, app));
        // Closed incidents are uncoloured. Open ones with agirlik "kritik" or "yuksek" are red
        // regardless of age. Other open ones change from yellow to orange once more than 7 days
        // lie between the incident day and today: an 8-day-old incident is orange, a 7-day-old one
        // is yellow.
        d.SatirRengi("olay", (k, app) => k.Metin("durum") == "kapandi" ? null
            : k.Metin("agirlik") is "kritik" or "yuksek" ? "kirmizi"
            : Tr.GunFarki(Pk.Gun(k["tarih_saat"]), Tr.Bugun()) > 7 ? "turuncu"
            : "sari");

        // ==================================================================
        // Gün kilidi ve gün sonu
        // ==================================================================
        d.KaydetOnce("gunluk_kapanis", (k, eski, app, kalemler) => Pk.KapanisOnce(k, eski, app, kalemler));
        d.KaydetSonra("gunluk_kapanis", (k, eski, app, kalemler) => Pk.KapanisSonra(k, eski, app));
        d.SilOnce("gunluk_kapanis", (k, app) => Pk.KapanisSilOnce(k, app));
        d.DetayEk("gunluk_kapanis", (k, app) => PkArayuz.KapanisOzeti(k, app));
        // A draft closing is yellow. Otherwise it is red when the ammunition or weapon difference
        // is nonzero, or when the cash difference exceeds 0.009 in absolute value. A cash
        // difference of 0.01 is red, while 0.005 is tolerated.
        d.SatirRengi("gunluk_kapanis", (k, app) => k.Metin("durum") == "taslak" ? "sari"
            : k.Tam("fisek_fark_toplam") != 0 || k.Tam("silah_fark") != 0
                || Math.Abs(k.Ondalik("kasa_fark")) > 0.009m ? "kirmizi" : null);

        // ==================================================================
        // Ruhsat/sertifika/yangın takibi
        // ==================================================================
        d.Sanal("belge_takip", "kalan_gun",
            (k, app) => Cevir.Bos(k["bitis_tarihi"]) ? null : (object)(long)Tr.GunFarki(Tr.Bugun(), k["bitis_tarihi"]));
        d.KaydetOnce("belge_takip", (k, eski, app, kalemler) => Pk.BelgeTakipOnce(k, eski, app));
        d.SatirRengi("belge_takip", (k, app) =>
        {
            if (Cevir.Bos(k["bitis_tarihi"])) return null;
            var kalan = Tr.GunFarki(Tr.Bugun(), k["bitis_tarihi"]);
            // The warning window is the larger of 30 and hatirlatma_gun. With hatirlatma_gun 60 a
            // document is yellow from 60 days before expiry; with 10 it still warns from 30 days.
            // Anything past expiry is red.
            return kalan < 0 ? "kirmizi" : kalan <= Math.Max(30, k.Tam("hatirlatma_gun")) ? "sari" : null;
        });

        // ==================================================================
        // Denetim izi — işlem adları
        // ==================================================================
        d.IslemAdi("seans_acildi", "Seans açıldı");
        d.IslemAdi("seans_kapandi", "Seans kapandı");
        d.IslemAdi("kimlik_goruntuleme", "Maskesiz kimlik görüntülendi");
        d.IslemAdi("kimlik_disa_aktarma", "Kimlikli dışa aktarma");
        d.IslemAdi("kara_listeye_alindi", "Kara listeye alındı");
        d.IslemAdi("kara_listeden_cikarildi", "Kara listeden çıkarıldı");
        d.IslemAdi("anonimlestirildi", "Atıcı anonimleştirildi");
        d.IslemAdi("silah_bakim_gerekli", "Silah bakım eşiğine ulaştı");
        d.IslemAdi("silah_bakimi", "Silah bakımı");
        d.IslemAdi("silah_durumu", "Silah durumu değişti");
        d.IslemAdi("sertifika", "Sertifika verildi");
        d.IslemAdi("gun_kapandi", "Gün kapandı");
        d.IslemAdi("gun_kilidi_acildi", "Gün kilidi açıldı");
        d.IslemAdi("merkezi_kayit", "Merkezi kayıt işaretlendi");
        d.IslemAdi("denetim_paketi", "Denetim paketi hazırlandı");
        d.IslemAdi("fatura_aktarim", "e-Arşiv aktarım dosyası");

        // ==================================================================
        // Panolar
        // ==================================================================
        d.PanoOzel(4, PkArayuz.PanoHatlar);
        d.PanoOzel(5, PkArayuz.PanoRezervasyon);
        d.PanoOzel(6, PkArayuz.PanoCiro);
        d.PanoOzel(7, PkArayuz.PanoFisek);
        d.PanoOzel(8, PkArayuz.PanoKritikStok);
        d.PanoOzel(9, PkArayuz.PanoBakim);
        d.PanoOzel(10, PkArayuz.PanoDunkuKapanis);
        d.PanoOzel(11, PkArayuz.PanoDoluluk);
        d.PanoOzel(12, PkArayuz.PanoGelir);
        d.PanoOzel(13, PkArayuz.PanoUyelik);
        d.PanoOzel(14, PkArayuz.PanoKurslar);
        d.PanoOzel(16, PkArayuz.PanoBelgeler);
        d.PanoOzel(17, PkArayuz.PanoKurumlar);

        // ==================================================================
        // Raporlar
        // ==================================================================
        d.Rapor("gunluk-atici", PkRaporlar.GunlukAtici);
        d.Rapor("cap-defteri", (app, b) => DefterlerSayfasi.Ciz(app, b, "cap"));
        d.Rapor("silah-defteri", (app, b) => DefterlerSayfasi.Ciz(app, b, "silah"));
        d.Rapor("fisek-stok", PkRaporlar.FisekStok);
        d.Rapor("gun-sonu-fark", PkRaporlar.GunSonuFark);
        d.Rapor("hat-doluluk", PkRaporlar.HatDoluluk);
        d.Rapor("gelir", PkRaporlar.Gelir);
        d.Rapor("atici-ziyaret", PkRaporlar.AticiZiyaret);
        d.Rapor("uyelik-bakiye", PkRaporlar.UyelikBakiye);
        d.Rapor("kurs-sertifika", PkRaporlar.KursSertifika);
        d.Rapor("kurum-ekstre", KurumEkstreSayfasi.Ciz);

        d.Rapor("silah-bakim", PkRaporlar.SilahBakim);
        d.Rapor("olay-guvenlik", PkRaporlar.OlayGuvenlik);
        d.Rapor("belge-bitis", PkRaporlar.BelgeBitis);
        d.Rapor("egitmen-performans", PkRaporlar.EgitmenPerformans);
        d.Rapor("fatura-aktarim", PkRaporlar.FaturaAktarim);
        d.Rapor("kvkk", PkRaporlar.Kvkk);

        // Koşullu belge
        d.BelgeKosulu("veli-izin", (k, app) => Pk.Yas(k["dogum_tarihi"], null) is { } y && y < 18);
        // Both receipt layouts share the same rule and are hidden only for cancelled sessions.
        d.BelgeKosulu("seans-fisi", (k, app) => k.Metin("durum") != "iptal");
        d.BelgeKosulu("seans-fisi-80", (k, app) => k.Metin("durum") != "iptal");
        // The handover document needs at least one atis_seans_kalem row for this session id with a
        // non-null silah_id.
        d.BelgeKosulu("silah-teslim", (k, app) =>
            app.Db.DegerTam("SELECT COUNT(*) FROM `atis_seans_kalem` WHERE `seans_id` = ? AND `silah_id` IS NOT NULL", k.Id) > 0);
        // The calibre ledger document applies only to products of tur "fisek".
        d.BelgeKosulu("cap-defteri", (k, app) => k.Metin("tur") == "fisek");
        // Certificates are offered only when at least one participant of this course has sonuc
        // 'basarili'.
        d.BelgeKosulu("sertifika", (k, app) =>
            app.Db.DegerTam("SELECT COUNT(*) FROM `kurs_katilimci` WHERE `kurs_id` = ? AND `sonuc` = 'basarili'", k.Id) > 0);

        // Belge yazıcıları
        d.BelgeYaz("atici-kayit-formu", PkBelgeler.AticiKayitFormu);
        d.BelgeYaz("feragatname", PkBelgeler.Feragatname);
        d.BelgeYaz("veli-izin", PkBelgeler.VeliIzin);
        d.BelgeYaz("seans-fisi", PkBelgeler.SeansFisi);
        d.BelgeYaz("seans-fisi-80", PkBelgeler.SeansFisi80);
        d.BelgeYaz("silah-teslim", PkBelgeler.SilahTeslim);
        d.BelgeYaz("makbuz", PkBelgeler.Makbuz);
        // Adapts the argument order: the record's tarih is handed to
        // PkBelgeler.MerkeziKayitListesi together with b and app.
        d.BelgeYaz("merkezi-kayit-listesi", (b, k, app) => PkBelgeler.MerkeziKayitListesi(b, app, k.Metin("tarih")));
        d.BelgeYaz("kapanis-tutanagi", PkBelgeler.KapanisTutanagi);
        d.BelgeYaz("silah-defteri", PkBelgeler.SilahDefteriBelge);
        d.BelgeYaz("cap-defteri", PkBelgeler.CapDefteriBelge);
        d.BelgeYaz("olay-tutanagi", PkBelgeler.OlayTutanagi);
        d.BelgeYaz("kurs-devam", PkBelgeler.KursDevam);
        d.BelgeYaz("sertifika", PkBelgeler.Sertifika);
        d.BelgeYaz("kurum-ekstre", PkBelgeler.KurumEkstre);
        d.BelgeYaz("uyelik-sozlesmesi", PkBelgeler.UyelikSozlesmesi);

        // ==================================================================
        // Sayfalar ve demo
        // ==================================================================
        d.Sayfa("karsilama", KarsilamaSayfasi.Ciz);
        d.Sayfa("hat-panosu", HatPanosuSayfasi.Ciz);
        d.Sayfa("merkezi-kayit", MerkeziKayitSayfasi.Ciz);
        d.Sayfa("gun-sonu", GunSonuSayfasi.Ciz);
        d.Sayfa("defterler", (app, b) => DefterlerSayfasi.Ciz(app, b, null));
        d.Sayfa("kurum-ekstre-sayfa", KurumEkstreSayfasi.Ciz);

        d.Demo(PkDemo.Yukle);

        // PkTestler.Kaydet registers its tests on the same Davranis instance, after every other
        // registration above.
        PkTestler.Kaydet(d);
    }

    // ==================================================================
    // Ekran senaryoları
    // ==================================================================
    public override IEnumerable<EkranSenaryosu> EkranSenaryolari(Uygulama app)
    {
        // Each query runs only when enumeration reaches it, because this is an iterator. Up to
        // nine scenarios are produced, four of them unconditional. This first query picks the most
        // recent visitor who has more than three visits and is neither blacklisted nor anonymised.
        var ziyaretci = app.Listele("atici", new Kosul { ["kara_liste"] = 0, ["anonim"] = 0,
            ["ziyaret_sayisi >"] = 3 }, "son_ziyaret DESC", 1).FirstOrDefault();
        if (ziyaretci is not null)
            yield return new EkranSenaryosu("sayfa-karsilama-atici", "s:karsilama", new { atici = ziyaretci.Id });
        // The lowest-id blacklisted shooter feeds the blacklist case of the welcome page; when
        // there is none, the scenario is skipped.
        var kara = app.Listele("atici", new Kosul { ["kara_liste"] = 1 }, "id ASC", 1).FirstOrDefault();
        if (kara is not null)
            yield return new EkranSenaryosu("sayfa-karsilama-kara-liste", "s:karsilama", new { atici = kara.Id });
        // Yeni ziyaretçi: kayıtlı olmayan T.C. — ilk sekme boş form
        yield return new EkranSenaryosu("sayfa-karsilama-yeni-kayit", "s:karsilama", new { q = "10000000146" });

        // The open session with the earliest entry time drives the close scenario on the line
        // dashboard.
        var acik = app.Listele("atis_seans", new Kosul { ["durum"] = "acik" }, "giris_saati ASC", 1).FirstOrDefault();
        if (acik is not null)
            yield return new EkranSenaryosu("sayfa-hat-panosu-kapat", "s:hat-panosu", new { seans = acik.Id });

        // Both the registry and the day-end scenarios use the day that Pk.GunOnce(1) returns,
        // recomputed on each enumeration.
        yield return new EkranSenaryosu("sayfa-merkezi-kayit-dun", "s:merkezi-kayit", new { gun = Pk.GunOnce(1) });
        yield return new EkranSenaryosu("sayfa-gun-sonu-dun", "s:gun-sonu", new { gun = Pk.GunOnce(1) });
        // Picks the weapon that appears in the most session lines. A DegerTam result of 0 is
        // treated as no such weapon, and the scenario is skipped.
        var silahId = app.Db.DegerTam("SELECT `silah_id` FROM `atis_seans_kalem` WHERE `silah_id` IS NOT NULL GROUP BY `silah_id` ORDER BY COUNT(*) DESC LIMIT 1");
        if (silahId != 0)
            yield return new EkranSenaryosu("sayfa-defterler-silah", "s:defterler", new { tur = "silah", silah = silahId });
        // The calibre ledger scenario always uses the fixed calibre "9x19", whether or not such
        // stock exists.
        yield return new EkranSenaryosu("sayfa-defterler-cap", "s:defterler", new { tur = "cap", cap = "9x19" });
        // Chooses the institution with the most sessions paid on account ('cari'); 0 again means
        // none was found.
        var kurumId = app.Db.DegerTam("SELECT `kurum_id` FROM `atis_seans` WHERE `odeme_durumu` = 'cari' GROUP BY `kurum_id` ORDER BY COUNT(*) DESC LIMIT 1");
        if (kurumId != 0)
            yield return new EkranSenaryosu("sayfa-kurum-ekstre", "s:kurum-ekstre-sayfa", new { kurum = kurumId });
    }
}
