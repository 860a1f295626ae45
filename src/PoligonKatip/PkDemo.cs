/*
 * Fills an empty Uygulama with a demo data set that looks like about two months of use, and saves
 * every record through app.Kaydet so the application's own save logic runs on each one. Yukle
 * writes the settings and users first. It then fixes the clock at 09:00 sixty days back and saves
 * staff, documents, lines, products, weapons, institutions, shooters and an opening stock count,
 * keeping the returned ids in a private Veri object that later steps read by key or by list
 * position. Gunler then walks day by day from -30 to -1, mixing scripted events with randomly
 * drawn sessions, and ends with today and the coming week. Almost every step fixes the clock with
 * An and wraps its save in Dene, so a record that raises a Hata is skipped and the load goes on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CY.Veri;

namespace PoligonKatip;

/// <summary>
/// Gerçekçi demo veri seti — iki aylık bir kullanımdan sonra sistemin nasıl göründüğünü gösterir.
/// Zaman geçmişe damgalanır. Her biri kendi hikâyesini taşır: merkezi kayda geç girilen seanslar,
/// kimlik doğrulama hatası veren bir akşam, kara listeye alınan bir atıcı ve gelmeyen rezervasyonlar.
/// </summary>
public static class PkDemo
{
    /// <summary>
    /// Holds the ids that the setup steps get back from app.Kaydet, so later steps can link records
    /// without querying. One instance lives for one Yukle call. The list fields keep insertion
    /// order, and code further down picks entries by position (Aticilar[27], Silahlar[7]).
    /// Reordering the calls that fill them therefore changes which records the scripted events
    /// touch.
    /// </summary>
    private sealed class Veri
    {
        /// <summary>
        /// Set once from Saat.Bugun in Yukle. Every day offset in Gun is counted from this value,
        /// so the whole data set moves with the day the demo is loaded.
        /// </summary>
        public DateTime Bugun { get; init; }
        /// <summary>
        /// Keys are the product codes passed to Fisek, Malzeme and Paket. Kalem and the course
        /// setup read them with the indexer, which throws KeyNotFoundException for a code that was
        /// never saved.
        /// </summary>
        public Dictionary<string, long> Urun { get; } = new(StringComparer.Ordinal);
        /// <summary>
        /// Keyed by hat_no, such as H-06 or T-01.
        /// </summary>
        public Dictionary<string, long> Hat { get; } = new(StringComparer.Ordinal);
        /// <summary>
        /// Keyed by the short keys given to P in Personeller, not by names. Belgeler, Aticilar and
        /// the session code depend on the keys seda, ufuk, derya, atis, serkan and ali.
        /// </summary>
        public Dictionary<string, long> Personel { get; } = new(StringComparer.Ordinal);
        /// <summary>
        /// Keyed by atlas, kalkan, baskent and dernek, as given to K in Kurumlar.
        /// </summary>
        public Dictionary<string, long> Kurum { get; } = new(StringComparer.Ordinal);
        /// <summary>
        /// Weapon ids in the order SilahEkle ran. Gunluk and Bakim address weapons by positions 2,
        /// 7 and 12, so the call order in Silahlar must stay as it is.
        /// </summary>
        public List<long> Silahlar { get; } = [];
        /// <summary>
        /// All 46 shooters in loop order. A position here equals the loop counter i in Aticilar,
        /// which decides type, institution and scripted role.
        /// </summary>
        public List<long> Aticilar { get; } = [];
        /// <summary>
        /// The two student shooters. Sec keeps them off every line whose hat_tipi is not havali,
        /// and GelecekRezervasyonlar leaves them out of bookings.
        /// </summary>
        public List<long> Kucukler { get; } = [];
        /// <summary>
        /// Maps a shooter id to the ids of that shooter's atici_silah rows, and is built by Ruhsat.
        /// Sec reads it instead of querying. A shooter without a licence has no entry and is
        /// treated as having an empty list.
        /// </summary>
        public Dictionary<long, List<long>> AticiSilah { get; } = [];
        /// <summary>
        /// Set to Aticilar[27]. The day -13 incident in Gunluk targets this shooter, and
        /// GelecekRezervasyonlar leaves it out of its draws.
        /// </summary>
        public long KaraListeAday { get; set; }   // gün ortasında girilen, listeye düşen atıcı
        public long YeniKaraListe { get; set; }   // bugün girilecek olan (listesiz kalacak)
        /// <summary>
        /// Holds Aticilar[25] and Aticilar[38]. Gelmedi books both on days -20 and -11 and marks
        /// each booking gelmedi.
        /// </summary>
        public List<long> Gelmeyenler { get; } = [];
    }

    /// <summary>
    /// Id of the course opened on day -28, or 0 if its save failed. Every later course-1 step
    /// returns early on 0. Kurs1Olustur assigns it from inside a Dene delegate.
    /// </summary>
    private static long _kurs1;
    /// <summary>
    /// Same role for the course opened on day -7, read by Kurs2Oturumu.
    /// </summary>
    private static long _kurs2;

    /// <summary>
    /// Positions in Veri.Aticilar, not ids. Kurs1Olustur enrols all six and takes a fee from the
    /// first five. Kurs1Oturumu selects sessions by position in this array, and Kurs1Sonuclari
    /// assigns results by the position of the course lines.
    /// </summary>
    private static readonly int[] Kurs1Katilimci = [34, 35, 37, 39, 42, 43];

    /// <summary>
    /// Used for every date and number format, so the yyyy-MM-dd strings and the invoice numbers do
    /// not change with the machine's culture. The ordinal string comparisons of dates further down
    /// depend on this fixed format.
    /// </summary>
    private static readonly System.Globalization.CultureInfo Inv = System.Globalization.CultureInfo.InvariantCulture;

    /// <summary>Demo verisini yükler.</summary>
    public static void Yukle(Uygulama app)
    {
        // Bugun is read once here. Every Gun offset below is counted from this value.
        var v = new Veri { Bugun = Saat.Bugun };

        app.AyarYaz("firma_adi", "Gölbaşı Atış Poligonu ve Atıcılık Kulübü");
        app.AyarYaz("firma_adres", "Taşpınar Mah. Poligon Yolu Cad. No:18 Gölbaşı/Ankara");
        app.AyarYaz("firma_telefon", "03125550000");
        app.AyarYaz("firma_eposta", "bilgi@atis-tesisi.example");
        app.AyarYaz("firma_vergi_dairesi", "Gölbaşı");
        app.AyarYaz("firma_vergi_no", Demo.Vkn());

        // The users must exist before Personeller, which looks them up by exact ad to fill
        // kullanici_id. The names here have to match the kullanici arguments there.
        app.KullaniciOlustur("Seda Yıldız", "resepsiyon@demo.local", "Demo1234", "resepsiyon");
        app.KullaniciOlustur("Kemal Doğan", "atis@demo.local", "Demo1234", "atis_sorumlusu");
        app.KullaniciOlustur("Ufuk Aksoy", "egitmen@demo.local", "Demo1234", "egitmen");
        app.KullaniciOlustur("Serkan Öztürk", "depo@demo.local", "Demo1234", "depo_sorumlusu");
        app.KullaniciOlustur("Nilgün Çelik", "muhasebe@demo.local", "Demo1234", "muhasebe");

        // Master data is saved with the clock fixed at 540 minutes (09:00) sixty days back, before
        // the thirty simulated days. The order follows the dependencies: Belgeler needs staff ids,
        // Aticilar needs institution ids and the seda staff id, and StokDevri needs product ids.
        using (An(Gun(v, -60), 9 * 60))
        {
            Personeller(app, v);
            Belgeler(app, v);
            Hatlar(app, v);
            Urunler(app, v);
            Silahlar(app, v);
            Kurumlar(app, v);
            Aticilar(app, v);
            StokDevri(app, v);
        }

        // Called outside the using block, so each day step sets its own moment with An.
        Gunler(app, v);
    }

    /// <summary>
    /// Saves the staff list and stores each id under its short key in v.Personel.
    /// </summary>
    private static void Personeller(Uygulama app, Veri v)
    {
        // Finds a system user's id by exact ad match. It is called only when P gets a kullanici
        // name.
        long KullaniciId(string ad) => app.Db.DegerTam("SELECT `id` FROM sistem_kullanici WHERE `ad` = ? LIMIT 1", ad);

        // giris is a day offset for ise_giris, and every call below replaces the -900 default.
        // ucret and prim stay 0 for staff who do not teach.
        void P(string anahtar, string ad, string gorev, string uzmanlik, decimal ucret = 0, decimal prim = 0, string? kullanici = null, int giris = -900) =>
            v.Personel[anahtar] = app.Kaydet("personel", new Kayit
            {
                ["ad_soyad"] = ad, ["tckn"] = Demo.Tckn(), ["gorev"] = gorev,
                ["telefon"] = Demo.Telefon(), ["eposta"] = Demo.Eposta(ad), ["ise_giris"] = Gun(v, giris), ["uzmanlik"] = uzmanlik,
                ["saatlik_ders_ucreti"] = ucret, ["prim_yuzde"] = prim,
                ["kullanici_id"] = kullanici == null ? null : KullaniciId(kullanici), ["aktif"] = 1,
            });

        P("mudur", "Mehmet Karataş", "poligon_sorumlusu", "tabanca,tufek,silah_guvenligi", giris: -2400);
        P("atis", "Kemal Doğan", "atis_alani_sorumlusu", "tabanca,tufek,silah_guvenligi", kullanici: "Kemal Doğan", giris: -1500);
        P("ufuk", "Ufuk Aksoy", "egitmen", "tabanca,ozel_guvenlik_atis,silah_guvenligi", 650, 12, "Ufuk Aksoy", -1300);
        P("derya", "Derya Şahin", "egitmen", "tabanca,havali,silah_guvenligi", 600, 10, giris: -700);
        P("hakan", "Hakan Yurt", "egitmen", "trap_skeet,tufek", 700, 10, giris: -500);
        P("seda", "Seda Yıldız", "resepsiyon", "silah_guvenligi", kullanici: "Seda Yıldız", giris: -600);
        P("serkan", "Serkan Öztürk", "silah_muhimmat_sorumlusu", "tabanca,tufek", kullanici: "Serkan Öztürk", giris: -1100);
        P("ali", "Ali Rıza Tekin", "bakim", "tabanca,tufek", giris: -400);
    }

    /// <summary>
    /// Saves permits, licences and certificates with start and end as day offsets from today and a
    /// 60-day reminder. The set therefore mixes valid documents, documents close to their end and
    /// already expired documents.
    /// </summary>
    private static void Belgeler(Uygulama app, Veri v)
    {
        // bas and bit go through Gun. personel is null for facility documents and holds a
        // v.Personel id for staff ones.
        void B(string tur, string sahip, long? personel, string no, string kurum, int bas, int bit, string? not = null) =>
            app.Kaydet("belge_takip", new Kayit
            {
                ["belge_turu"] = tur, ["sahip_turu"] = sahip, ["personel_id"] = personel, ["belge_no"] = no, ["veren_kurum"] = kurum,
                ["baslangic_tarihi"] = Gun(v, bas), ["bitis_tarihi"] = Gun(v, bit), ["hatirlatma_gun"] = 60, ["notlar"] = not,
            });

        // tesis
        B("poligon_izin_belgesi", "tesis", null, "06-PLG-2019/014", "Ankara Valiliği İl Emniyet Müdürlüğü", -1460, 380);
        B("isyeri_acma_ruhsati", "tesis", null, "GLB-2018-0412", "Gölbaşı Belediyesi", -2500, 3600);
        // Ends in 45 days, inside the 60-day reminder window.
        B("muhimmat_depolama_izni", "tesis", null, "06-MDI-0087", "Ankara İl Emniyet Müdürlüğü", -320, 45, "Azami depolama 60.000 adet.");
        // Ends in 20 days, also inside the reminder window.
        B("sigorta_policesi", "tesis", null, "SGR-48812005", "Anadolu Sigorta", -345, 20, "Üçüncü şahıs mali sorumluluk ve ferdi kaza.");
        B("yangin_uygunluk", "tesis", null, "ITF-2025-1180", "Gölbaşı İtfaiye Müdürlüğü", -160, 205);
        // End offset -5, so this document has already expired when the demo is loaded.
        B("ortam_olcumu_kursun_gurultu", "tesis", null, "OLC-25-3312", "Akredite ölçüm laboratuvarı", -370, -5, "Kapalı atış salonu kurşun ve gürültü ölçümü yenilenmeli.");

        // personel
        B("egitmen_antrenor_belgesi", "personel", v.Personel["ufuk"], "TAF-ANT-2-1187", "Türkiye Atıcılık ve Avcılık Federasyonu", -400, 330);
        // Ends in 50 days, inside the reminder window.
        B("egitmen_antrenor_belgesi", "personel", v.Personel["derya"], "TAF-ANT-1-2290", "Türkiye Atıcılık ve Avcılık Federasyonu", -680, 50);
        // End offset -12, so this one has already expired.
        B("egitmen_antrenor_belgesi", "personel", v.Personel["hakan"], "TAF-ANT-1-1934", "Türkiye Atıcılık ve Avcılık Federasyonu", -1095, -12);
        B("ilk_yardim_sertifikasi", "personel", v.Personel["atis"], "IY-2024-55410", "Sağlık Bakanlığı onaylı ilk yardım merkezi", -640, 90);
        B("isg_egitimi", "personel", v.Personel["seda"], "ISG-25-0912", "OSGB", -210, 155);
        // Ends in 40 days, inside the reminder window.
        B("ilk_yardim_sertifikasi", "personel", v.Personel["ufuk"], "IY-2023-21877", "Sağlık Bakanlığı onaylı ilk yardım merkezi", -1050, 40);
    }

    /// <summary>
    /// Saves the shooting lines and stores each id under its hat_no.
    /// </summary>
    private static void Hatlar(Uygulama app, Veri v)
    {
        // The price goes into exactly one of saatlik_ucret or seans_ucreti, chosen by model, and
        // the other field is null. For T-01 (model seans, 900) seans_ucreti is 900 and
        // saatlik_ucret is null. Sec later treats kisi_kapasitesi as at least 1.
        void H(string no, string ad, string tip, int mesafe, int kapasite, string caplar, string model, decimal ucret, int sira, bool elektronik = false) =>
            v.Hat[no] = app.Kaydet("hat", new Kayit
            {
                ["hat_no"] = no, ["ad"] = ad, ["hat_tipi"] = tip, ["mesafe_m"] = mesafe, ["kisi_kapasitesi"] = kapasite,
                ["izinli_caplar"] = caplar, ["elektronik_hedef"] = elektronik ? 1 : 0, ["ucret_modeli"] = model,
                ["saatlik_ucret"] = model == "saatlik" ? ucret : null, ["seans_ucreti"] = model == "seans" ? ucret : null,
                ["durum"] = "aktif", ["siralama"] = sira,
            });

        // Only the first two pistol booths pass elektronik_hedef true; the others keep the false
        // default.
        H("H-01", "Tabanca kabini 1", "tabanca", 25, 1, "9x19,380acp,40sw,45acp,22lr,765", "saatlik", 450, 1, true);
        H("H-02", "Tabanca kabini 2", "tabanca", 25, 1, "9x19,380acp,40sw,45acp,22lr,765", "saatlik", 450, 2, true);
        H("H-03", "Tabanca kabini 3", "tabanca", 25, 1, "9x19,380acp,40sw,45acp,22lr,765", "saatlik", 450, 3);
        H("H-04", "Tabanca kabini 4", "tabanca", 25, 1, "9x19,380acp,40sw,45acp,22lr,765", "saatlik", 450, 4);
        H("H-05", "Tabanca kabini 5", "tabanca", 15, 1, "9x19,380acp,40sw,45acp,22lr,765", "saatlik", 400, 5);
        // H-06 holds two shooters. Both shooting courses use it as their main line.
        H("H-06", "Eğitim hattı (çift atıcı)", "tabanca", 15, 2, "9x19,380acp,40sw,45acp,22lr,765", "saatlik", 500, 6);
        H("H-07", "Tüfek hattı 50 m", "tufek", 50, 2, "22lr,556,762x39,762x51", "saatlik", 600, 7);
        // izinli_caplar is a comma list. Sec matches licence and weapon calibres against it, so
        // these codes must be spelled like the cap fields of products and weapons.
        H("T-01", "Trap istasyonu", "trap", 15, 5, "12ga,20ga", "seans", 900, 8);
        H("HV-1", "Havalı silah salonu", "havali", 10, 4, "45havali,55havali", "saatlik", 200, 9);
    }

    /// <summary>
    /// Saves ammunition, consumables, rentals, a service and packages, and stores each id under its
    /// code.
    /// </summary>
    private static void Urunler(Uygulama app, Veri v)
    {
        // kutu_adet is rounds per box, which Kapanis uses to split counted rounds into boxes and
        // loose rounds. kritik and azami are stock thresholds.
        void Fisek(string kod, string ad, string cap, string marka, int kutu, decimal alis, decimal satis, int kritik, int azami) =>
            v.Urun[kod] = app.Kaydet("urun", new Kayit { ["kod"] = kod, ["ad"] = ad, ["tur"] = "fisek", ["cap"] = cap, ["marka"] = marka,
                ["kutu_adet"] = kutu, ["alis_fiyati"] = alis, ["satis_fiyati"] = satis, ["kdv_orani"] = 20, ["kritik_stok"] = kritik, ["azami_stok"] = azami, ["aktif"] = 1 });

        // F9-GECO is the course-1 ammunition and the product Kapanis adjusts on day -17.
        Fisek("F9-GECO", "Geco 9×19 mm FMJ 124 gr", "9x19", "Geco", 50, 13.40m, 22.00m, 1500, 20000);
        Fisek("F9-SB", "Sellier & Bellot 9×19 mm FMJ 115 gr", "9x19", "Sellier & Bellot", 50, 12.80m, 21.00m, 1000, 15000);
        Fisek("F380", "Sellier & Bellot .380 ACP FMJ", "380acp", "Sellier & Bellot", 50, 14.20m, 23.00m, 400, 5000);
        Fisek("F45", "Magtech .45 ACP FMJ 230 gr", "45acp", "Magtech", 50, 24.50m, 38.00m, 200, 3000);
        Fisek("F22", "CCI .22 LR Standard Velocity", "22lr", "CCI", 50, 4.30m, 8.00m, 1000, 10000);
        Fisek("F556", "MKE 5,56×45 mm M193", "556", "MKE", 20, 18.75m, 30.00m, 300, 4000);
        Fisek("F12", "Yavaşçalar 12 kalibre trap 24 gr", "12ga", "Yavaşçalar", 25, 9.10m, 15.00m, 500, 8000);
        Fisek("FH45", "Gamo 4,5 mm havalı diabolo", "45havali", "Gamo", 500, 0.32m, 0.60m, 1000, 20000);

        // stok_takipli marks whether the item is stock tracked. Rentals and the supervision
        // service are saved with false and without a threshold.
        void Malzeme(string kod, string ad, string tur, decimal alis, decimal satis, bool stok, int kritik = 0, string birim = "adet") =>
            v.Urun[kod] = app.Kaydet("urun", new Kayit { ["kod"] = kod, ["ad"] = ad, ["tur"] = tur, ["birim"] = birim, ["alis_fiyati"] = alis, ["satis_fiyati"] = satis,
                ["kdv_orani"] = 20, ["stok_takipli"] = stok ? 1 : 0, ["kritik_stok"] = kritik, ["aktif"] = 1 });

        // HEDEF is also sold in SecimKalemleri, but only while its Pk.StokHesapla value is above
        // 5.
        Malzeme("HEDEF", "Hedef kâğıdı (10'lu)", "hedef_sarf", 18m, 40m, true, 50, "paket");
        Malzeme("ELDIVEN", "Atış eldiveni", "satis_urunu", 260m, 450m, true, 3, "adet");
        // The 50 here matches the fixed birim_fiyat that SecimKalemleri writes for the ekipman
        // line.
        Malzeme("KULAKLIK", "Kulaklık kirası", "kiralik_ekipman", 0m, 50m, false);
        Malzeme("GOZLUK", "Koruyucu gözlük kirası", "kiralik_ekipman", 0m, 30m, false);
        Malzeme("GOZETIM", "Eğitmen gözetimi (saat)", "hizmet", 0m, 650m, false, birim: "saat");

        // gun is the validity in days, seans and fisek are the session and round allowances (0 for
        // none), and hatInd and fisekInd are discount percentages. Uyelikler reads the amount back
        // from the saved uyelik row, not from this price.
        void Paket(string kod, string ad, string paketTuru, int gun, int seans, int fisek, string? cap, decimal hatInd, decimal fisekInd, decimal fiyat) =>
            v.Urun[kod] = app.Kaydet("urun", new Kayit { ["kod"] = kod, ["ad"] = ad, ["tur"] = "paket", ["paket_turu"] = paketTuru, ["paket_sure_gun"] = gun,
                ["paket_seans_hakki"] = seans, ["paket_fisek_hakki"] = fisek, ["paket_fisek_cap"] = cap, ["hat_indirim_yuzde"] = hatInd,
                ["fisek_indirim_yuzde"] = fisekInd, ["satis_fiyati"] = fiyat, ["kdv_orani"] = 20, ["aktif"] = 1 });

        Paket("AYLIK", "Aylık üyelik", "uyelik", 30, 0, 0, null, 30, 10, 3500.00m);
        Paket("YILLIK", "Yıllık sporcu üyeliği", "uyelik", 365, 0, 0, null, 50, 15, 28000.00m);
        // P10 has 10 sessions, so AktifUyelik accepts it only while kalan_seans is above 0.
        Paket("P10", "10 seanslık paket", "seans_paketi", 90, 10, 0, null, 20, 0, 4000.00m);
        // The only package bound to a calibre, 9x19.
        Paket("FP500", "500 fişek paketi (9×19)", "fisek_paketi", 60, 0, 500, "9x19", 0, 0, 9500.00m);
    }

    /// <summary>
    /// Saves the range's own weapons in a fixed order and stores the ids in v.Silahlar.
    /// </summary>
    private static void Silahlar(Uygulama app, Veri v)
    {
        // Derives dates and document numbers from v.Silahlar.Count before the add, which is the
        // weapon's position. For position 2: acquisition at -900 + 2 * 40 = -820 days,
        // ruhsat_belge_no ending in 210 + 2 = 212, and ruhsat_bitis at 700 + 2 * 30 = 760 days
        // ahead. Position 4 is the exception, with a licence that ends in 35 days. sayac is the
        // start counter, sonBakim the counter at the last service, and periyot and gun are the
        // service intervals in shots and days.
        long SilahEkle(string seri, string tip, string marka, string model, string cap, string dolap, decimal kira, int sayac, int periyot, int gun, int sonBakim, bool kiralanabilir = true, string durum = "depoda")
        {
            var id = app.Kaydet("silah", new Kayit
            {
                ["seri_no"] = seri, ["silah_tipi"] = tip, ["marka"] = marka, ["model"] = model, ["cap"] = cap,
                ["dolap_no"] = dolap, ["kiralanabilir"] = kiralanabilir ? 1 : 0, ["kiralama_ucreti"] = kira,
                ["edinme_tarihi"] = Gun(v, -900 + (v.Silahlar.Count * 40)), ["edinme_belge_no"] = "FTR-" + (2023 + v.Silahlar.Count % 3) + "-" + (1400 + v.Silahlar.Count * 37),
                ["ruhsat_belge_no"] = "06-PLG-SLH-" + (210 + v.Silahlar.Count),
                ["ruhsat_bitis"] = Gun(v, v.Silahlar.Count == 4 ? 35 : 700 + (v.Silahlar.Count * 30)),
                ["baslangic_sayaci"] = sayac, ["son_bakim_sayaci"] = sonBakim, ["son_bakim_tarihi"] = Gun(v, -40),
                ["bakim_periyot_atis"] = periyot, ["bakim_periyot_gun"] = gun, ["durum"] = durum,
            });
            // The id is added after the save, so Count gives the next position on the next call.
            v.Silahlar.Add(id);
            return id;
        }

        SilahEkle("BWX-418273", "tabanca", "Glock", "17 Gen5", "9x19", "D-1", 350, 12400, 5000, 120, 11800);
        SilahEkle("BWX-418291", "tabanca", "Glock", "17 Gen5", "9x19", "D-1", 350, 9600, 5000, 120, 9200);
        SilahEkle("F-702144", "tabanca", "CZ", "75 SP-01 Shadow", "9x19", "D-2", 400, 15800, 4000, 120, 15400);
        SilahEkle("T1102-21-AB4471", "tabanca", "Canik", "TP9 SF Elite", "9x19", "D-2", 300, 7200, 5000, 150, 6900);
        // Position 4, so ruhsat_bitis is 35 days ahead. Its counter of 10400 is 2500 above the
        // last service at 7900, against a 3000-shot period.
        SilahEkle("SAR9-0031887", "tabanca", "Sarsılmaz", "SAR9 Sport", "9x19", "D-3", 300, 10400, 3000, 90, 7900);
        SilahEkle("C38-55120", "tabanca", "Beretta", "84 FS Cheetah", "380acp", "D-3", 300, 6100, 4000, 150, 5800);
        SilahEkle("RMK4-20991", "tabanca", "Ruger", "Mark IV 22/45", "22lr", "D-4", 200, 21500, 8000, 180, 19800);
        SilahEkle("R1022-77314", "tufek", "Ruger", "10/22 Carbine", "22lr", "D-4", 300, 8800, 8000, 180, 8100);
        SilahEkle("MKE-T556-0419", "tufek", "MKE", "MPT-55", "556", "T-1", 600, 4300, 3000, 120, 4000);
        SilahEkle("HTS-ES-88412", "av_tufegi", "Hatsan", "Escort Aimguard Trap", "12ga", "T-2", 400, 18200, 6000, 180, 17000);
        SilahEkle("HTS-AT-12087", "havali", "Hatsan", "AirTact 4,5 mm", "45havali", "H-1", 100, 3100, 10000, 365, 2800);
        SilahEkle("HTS-AT-12093", "havali", "Hatsan", "AirTact 4,5 mm", "45havali", "H-1", 100, 2950, 10000, 365, 2800);
        // Position 12, saved as bakimda. Bakim services it on day -8. Its counter is 5200 shots
        // past the last service, against a 5000-shot period.
        SilahEkle("BWX-402115", "tabanca", "Glock", "19 Gen4", "9x19", "D-5", 350, 19700, 5000, 120, 14500, durum: "bakimda");
    }

    /// <summary>
    /// Saves the four institutions and stores each id under its short key.
    /// </summary>
    private static void Kurumlar(Uygulama app, Veri v)
    {
        // vade is the payment term in days, risk the credit limit and ind the agreed discount
        // percentage. atisAyi is stored as an invariant string, or null when absent.
        void K(string anahtar, string unvan, string tur, bool cari, int vade, decimal risk, decimal ind, int? atisAyi, string yetkili)
        {
            v.Kurum[anahtar] = app.Kaydet("kurum", new Kayit
            {
                ["unvan"] = unvan, ["kurum_turu"] = tur, ["vkn"] = Demo.Vkn(), ["vergi_dairesi"] = Demo.Sec(["Çankaya", "Kavaklıdere", "Ostim", "Gölbaşı"]),
                ["yetkili"] = yetkili, ["telefon"] = Demo.SabitTelefon("312"), ["eposta"] = "muhasebe@" + Tr.KisaAdYap(unvan.Split(' ')[0], "") + ".com.tr",
                ["adres"] = Demo.Adres("Ankara"), ["cari_calisir"] = cari ? 1 : 0, ["odeme_vadesi_gun"] = vade,
                ["risk_limiti"] = risk, ["anlasmali_indirim_yuzde"] = ind, ["yillik_atis_ayi"] = atisAyi?.ToString(Inv),
            });
        }

        // Month number of next month, from 1 to 12, so atlas's annual shooting month is always the
        // coming one.
        var ay = v.Bugun.AddMonths(1).Month;
        K("atlas", "Atlas Özel Güvenlik Hizmetleri A.Ş.", "ozel_guvenlik_sirketi", true, 30, 60000, 15, ay, "Burak Tunç");
        // (ay + 4 - 1) % 12 + 1 moves four months on and wraps into 1..12. For ay = 10: 13 % 12 +
        // 1 = 2.
        K("kalkan", "Kalkan Koruma ve Güvenlik Ltd. Şti.", "ozel_guvenlik_sirketi", true, 15, 8000, 10, (ay + 4 - 1) % 12 + 1, "Selim Arıkan");
        K("baskent", "Başkent Özel Güvenlik Eğitim Kurumu", "ozel_guvenlik_egitim_kurumu", true, 45, 40000, 12, null, "Gülşen Ateş");
        // No open account and a zero limit. KurumOdemeleri collects only from atlas and baskent.
        K("dernek", "Gölbaşı Avcılık ve Atıcılık Kulübü Derneği", "kulup_dernek", false, 0, 0, 10, null, "Cengiz Kaplan");
    }

    /// <summary>
    /// Saves 46 shooters and a set of personal weapon licences, recording positions for the
    /// scripted roles.
    /// </summary>
    private static void Aticilar(Uygulama app, Veri v)
    {
        // 46 kişi; ikisi yabancı, ikisi öğrenci, biri kara listeye aday.
        var bireysel = new[] { "bireysel", "bireysel", "bireysel", "uye_sporcu", "kamu_gorevlisi", "bireysel", "ogrenci" };
        // The loop counter decides all scripted facts. Positions 0-4 belong to atlas, 5-7 to
        // kalkan and 8-10 to baskent, 11-14 are club sport shooters, and the rest draw a type from
        // the bireysel array, in which bireysel appears four times.
        for (var i = 0; i < 46; i++)
        {
            var ad = Demo.Ad();
            var soyad = Demo.Soyad();
            var tur = "bireysel";
            long? kurum = null;
            if (i < 8) { tur = "ozel_guvenlik"; kurum = v.Kurum[i < 5 ? "atlas" : "kalkan"]; }
            else if (i < 11) { tur = "ozel_guvenlik"; kurum = v.Kurum["baskent"]; }
            else if (i < 15) { tur = "uye_sporcu"; kurum = v.Kurum["dernek"]; }
            else tur = Demo.Sec(bireysel);

            // Positions 20 and 33 are foreign: they get no TCKN but a passport number, and
            // atici_turu turist whatever tur holds.
            var yabanci = i is 20 or 33;
            var ogrenci = i is 40 or 41;
            // Students get a birth date between 365 * 14 and 365 * 16 days back; everyone else
            // gets one between 20 * 365 and 62 * 365 days back.
            var dogum = ogrenci
                ? Gun(v, -(int)Demo.Sayi(365 * 14L, 365 * 16L))
                : Gun(v, -(int)Demo.Sayi(20 * 365L, 62 * 365L));

            // Day offset for the privacy-notice and waiver dates. Position 44 gets -420 (-365 -
            // 55), more than a year old, and position 30 gets -352. All others take the negated
            // value of Demo.Sayi(70, 300).
            var gecmis = i == 44 ? -365 - 55 : (i == 30 ? -352 : -(int)Demo.Sayi(70, 300));

            // The licence and ogg fields follow tur, not the stored atici_turu. A student or
            // foreign shooter whose drawn tur is uye_sporcu therefore still gets a licence number.
            var atici = app.Kaydet("atici", new Kayit
            {
                ["uyruk"] = yabanci ? "yabanci" : "tc",
                ["tckn"] = yabanci ? null : Demo.Tckn(),
                ["pasaport_no"] = yabanci ? (i == 20 ? "U" : "C") + Demo.Sayi(10000000L, 99999999L) : null,
                ["ulke"] = yabanci ? (i == 20 ? "Almanya" : "Azerbaycan") : null,
                ["ad"] = ad, ["soyad"] = soyad, ["dogum_tarihi"] = dogum,
                ["cinsiyet"] = Demo.Sec(["erkek", "kadin", "erkek", "belirtilmedi"]),
                ["telefon"] = Demo.Telefon(),
                ["eposta"] = Demo.Olasilik(60) ? Demo.Eposta(ad + " " + soyad) : null,
                ["adres"] = Demo.Olasilik(50) ? Demo.Adres("Ankara") : null,
                ["acik_riza_iletisim"] = Demo.Olasilik(65) ? 1 : 0,
                ["acil_kisi_adi"] = Demo.AdSoyad(), ["acil_kisi_telefon"] = Demo.Telefon(),
                ["kurum_id"] = kurum, ["atici_turu"] = yabanci ? "turist" : (ogrenci ? "ogrenci" : tur),
                ["lisans_no"] = tur == "uye_sporcu" ? "TAF-" + Demo.Sayi(100000L, 999999L) : null,
                ["lisans_vize_bitis"] = tur == "uye_sporcu" ? Gun(v, (int)Demo.Sayi(-10, 300)) : null,
                ["ogg_kimlik_no"] = tur == "ozel_guvenlik" ? "OGG-" + Demo.Sayi(1000000L, 9999999L) : null,
                ["ogg_kimlik_bitis"] = tur == "ozel_guvenlik" ? Gun(v, (int)Demo.Sayi(15, 1500)) : null,
                ["veli_adi"] = ogrenci ? Demo.Ad() + " " + soyad : null,
                ["veli_telefon"] = ogrenci ? Demo.Telefon() : null,
                ["veli_izin_tarihi"] = ogrenci ? Gun(v, -20) : null,
                ["kvkk_aydinlatma_tarihi"] = Gun(v, gecmis), ["feragat_imza_tarihi"] = Gun(v, gecmis),
            });
            // Fixed roles: 27 becomes KaraListeAday, 36 becomes YeniKaraListe, and 25 and 38 are
            // the no-shows.
            v.Aticilar.Add(atici);
            if (ogrenci) v.Kucukler.Add(atici);
            if (i == 27) v.KaraListeAday = atici;
            if (i == 36) v.YeniKaraListe = atici;
            if (i is 25 or 38) v.Gelmeyenler.Add(atici);
        }

        // silah ruhsatları
        long Ruhsat(int atici, string tur, string tip, string marka, string model, string cap, int gecmisAy)
        {
            // atici is a position in v.Aticilar. The last argument is passed to Gun as the day
            // offset for ruhsat_bitis, and the issue date is 1825 days before that. So 22 gives
            // expiry in 22 days and issue 1803 days ago, and -15 gives a licence that expired 15
            // days ago. seri_no starts with the first two letters of marka in upper case.
            var id = app.Kaydet("atici_silah", new Kayit
            {
                ["atici_id"] = v.Aticilar[atici], ["ruhsat_no"] = "06-" + Demo.Sayi(1000000L, 9999999L), ["ruhsat_turu"] = tur,
                ["veren_makam"] = tur.Contains("ozel_guvenlik") ? "Ankara Valiliği (ÖGG zimmet)" : "Ankara Valiliği",
                ["duzenleme_tarihi"] = Gun(v, gecmisAy - 1825), ["ruhsat_bitis"] = Gun(v, gecmisAy), ["silah_tipi"] = tip,
                ["marka"] = marka, ["model"] = model, ["seri_no"] = marka[..2].ToUpperInvariant() + Demo.Sayi(100000L, 999999L),
                ["cap"] = cap, ["dogrulayan_id"] = v.Personel["seda"], ["aktif"] = 1,
            });
            // Creates the shooter's list on first use. The chained assignment stores the same list
            // object in the map and in liste, so the Add below lands in the map.
            if (!v.AticiSilah.TryGetValue(v.Aticilar[atici], out var liste)) v.AticiSilah[v.Aticilar[atici]] = liste = [];
            liste.Add(id);
            return id;
        }

        // Only guard positions 0 and 1 hold zimmet licences. The other guards have no licence, so
        // Sec can only give them a rented weapon.
        Ruhsat(0, "ozel_guvenlik_zimmet", "tabanca", "Sarsılmaz", "SAR9", "9x19", 400);
        Ruhsat(1, "ozel_guvenlik_zimmet", "tabanca", "Canik", "TP9 SA", "9x19", 380);
        Ruhsat(11, "spor_atici", "tabanca", "CZ", "Shadow 2", "9x19", 900);
        Ruhsat(12, "spor_atici", "tabanca", "Tanfoglio", "Stock II", "9x19", 600);
        Ruhsat(13, "av_tufegi", "av_tufegi", "Beretta", "686 Silver Pigeon", "12ga", 1500);
        Ruhsat(14, "av_tufegi", "av_tufegi", "Hatsan", "Escort Xtreme", "12ga", 820);
        Ruhsat(16, "tasima", "tabanca", "Glock", "19 Gen5", "9x19", 1100);
        Ruhsat(17, "tasima", "tabanca", "Beretta", "APX", "9x19", 22);    // yakında bitiyor!
        Ruhsat(18, "bulundurma", "tabanca", "Walther", "PPK", "380acp", 2100);
        Ruhsat(19, "kamu_gorevlisi", "tabanca", "Sarsılmaz", "SAR B6P", "9x19", 1300);
        Ruhsat(21, "tasima", "tabanca", "Sig Sauer", "P320", "9x19", 1700);
        Ruhsat(23, "bulundurma", "tabanca", "Colt", "1911 Government", "45acp", 600);
        Ruhsat(24, "diger", "tabanca", "Smith & Wesson", "M&P 22", "22lr", 300);
        Ruhsat(26, "tasima", "tabanca", "Canik", "Mete SFT", "9x19", -15); // süresi geçmiş
        Ruhsat(28, "spor_atici", "tufek", "Ruger", "American Rimfire", "22lr", 1200);
    }

    /// <summary>
    /// Stock movement line shared by StokDevri, Alislar and StokCikislari: the product by code, an
    /// optional lot number, the count and the unit price.
    /// </summary>
    private static Kayit Kalem(Veri v, string urun, string? lot, int adet, decimal fiyat) =>
        new() { ["urun_id"] = v.Urun[urun], ["lot_no"] = lot, ["adet"] = adet, ["birim_fiyat"] = fiyat };

    /// <summary>Programa geçişteki sayımın devir olarak girildiği ilk stok hareketi.</summary>
    private static void StokDevri(Uygulama app, Veri v)
    {
        // One devir_acilis movement on day -60 carries the opening counts as its lines, and the
        // null argument saves it as a new record. StokCikislari later takes its waste and its
        // return from lots named here.
        app.Kaydet("stok_hareket", new Kayit { ["tarih"] = Gun(v, -60), ["hareket_turu"] = "devir_acilis", ["aciklama"] = "Programa geçiş sayım devri" }, null,
        [
            Kalem(v, "F9-GECO", "GC24-0815", 6000, 13.10m), Kalem(v, "F9-SB", "SB24-1102", 4000, 12.60m),
            Kalem(v, "F380", "SB24-0712", 1200, 14.00m), Kalem(v, "F45", "MT24-0390", 600, 24.00m),
            Kalem(v, "F22", "CCI-24-0431", 3500, 4.20m), Kalem(v, "F556", "MKE-24-112", 800, 18.50m),
            Kalem(v, "F12", "YV-24-0909", 2000, 9.00m), Kalem(v, "FH45", "GM-24-77", 5000, 0.30m),
            Kalem(v, "HEDEF", null, 300, 18.00m), Kalem(v, "ELDIVEN", null, 12, 260.00m),
        ]);
    }

    // ── Günler ──────────────────────────────────────────────────

    /// <summary>
    /// Son otuz günün akışı; ardından bugün, yaklaşan rezervasyonlar ve açılacak kurs.
    /// </summary>
    private static void Gunler(Uygulama app, Veri v)
    {
        // dönem öncesi stok alışı ve üyelikler
        Alislar(app, v, -45);
        // Purchases at -45 and the memberships, which start between -200 and -10, are saved before
        // the daily loop. The session draws therefore already see stock and members.
        Uyelikler(app, v);

        // Each day runs in the same order: scripted openings and stock events, the random
        // sessions, course sessions on their days, incidents and maintenance, registry entries,
        // no-shows, and finally the closing count. The closing comes last so that its count and
        // cash summary see all of the day. Day -1 gets no closing.
        for (var gun = -30; gun <= -1; gun++)
        {
            Gun(v, gun);

            // -28: temel atış kursu açılır
            if (gun == -28) Kurs1Olustur(app, v);
            // -22 ve -10: toptan alışlar
            if (gun == -22 || gun == -10) Alislar(app, v, gun);
            // -15: depo rutubeti nedeniyle trap fişeği fire + tedarikçiye lot iadesi
            if (gun == -15) StokCikislari(app, v);
            // -7: özel güvenlik yıllık atış eğitimi kursu (Atlas Güvenlik)
            if (gun == -7) Kurs2Olustur(app, v);
            // -6: kurum cari tahsilatları (tutar cari bakiyeden hesaplanır)
            if (gun == -6) KurumOdemeleri(app, v);

            // Random sessions run before the course sessions, so a course's forced line may
            // already be full. Kurs1Oturumu then tries H-03.
            GunSimule(app, v, gun);

            // kurs oturumları
            if (gun is -26 or -24 or -21 or -19) Kurs1Oturumu(app, v, gun);
            if (gun == -5) Kurs2Oturumu(app, v, gun);
            // Results on -19 are saved after that day's last course session has closed.
            if (gun == -19) Kurs1Sonuclari(app, v);

            Gunluk(app, v, gun);
            // Runs after all of the day's sessions and incidents, so every session closed that day
            // is listed.
            MerkeziKayitlar(app, v, gun);
            if (gun is -20 or -11) Gelmedi(app, v, gun);
            if (gun <= -2) Kapanis(app, v, gun);
        }

        // bugün
        BugunSimule(app, v);
        // Today's sessions are saved before the coming week's bookings and before the course that
        // starts in three days.
        GelecekRezervasyonlar(app, v);
        Kurs3Olustur(app, v);
    }

    /// <summary>
    /// Turns a day offset into a yyyy-MM-dd string in the invariant culture. This fixed format is
    /// what lets the code compare dates with string.CompareOrdinal.
    /// </summary>
    private static string Gun(Veri v, int fark) => v.Bugun.AddDays(fark).ToString("yyyy-MM-dd", Inv);

    /// <summary>Belirtilen günde, belirtilen dakikada "şu an"ı sabitler.</summary>
    private static IDisposable An(string gun, int dakika) =>
        Saat.Sabitle(DateTime.ParseExact(gun, "yyyy-MM-dd", Inv).AddMinutes(Math.Clamp(dakika, 0, 1439)));

    /// <summary>
    /// Runs the action through app.Db.KayitNoktasi and reports whether it finished. A Hata becomes
    /// false, while other exception types still propagate. Callers that assign an id inside the
    /// action check for 0 afterwards, because the variable keeps its starting value when the save
    /// throws.
    /// </summary>
    private static bool Dene(Uygulama app, Action islem)
    {
        try { app.Db.KayitNoktasi(islem); return true; }
        catch (Hata) { return false; }
    }

    // ── Stok alışı ──────────────────────────────────────────────

    private static void Alislar(Uygulama app, Veri v, int d)
    {
        // d selects the supplier and the lines. -45 and -22 have their own cases, and every other
        // value falls to the default; only -10 is passed.
        var gun = Gun(v, d);
        // Purchases are booked at 11:00 of that day. The using declaration keeps the clock fixed
        // until the method ends.
        using var _ = An(gun, 11 * 60);

        var (tedarikci, kalemler) = d switch
        {
            -45 => ("Anadolu Av ve Atış Malzemeleri Ltd. Şti.", new[]
            {
                Kalem(v, "F9-GECO", "GC25-0211", 5000, 13.40m), Kalem(v, "F22", "CCI-25-0118", 2000, 4.30m), Kalem(v, "F12", "YV-25-0102", 1500, 9.10m),
            }),
            -22 => ("Başkent Mühimmat Ticaret A.Ş.", new[]
            {
                Kalem(v, "F9-SB", "SB25-0304", 4000, 12.90m), Kalem(v, "F380", "SB25-0219", 800, 14.20m),
                Kalem(v, "F556", "MKE-25-041", 600, 18.75m), Kalem(v, "FH45", "GM-25-12", 5000, 0.32m),
            }),
            _ => ("Anadolu Av ve Atış Malzemeleri Ltd. Şti.", new[]
            {
                Kalem(v, "F9-GECO", "GC25-0388", 3000, 13.60m), Kalem(v, "F45", "MT25-0077", 400, 24.50m),
                Kalem(v, "HEDEF", null, 200, 18.00m), Kalem(v, "ELDIVEN", null, 6, 260.00m),
            }),
        };

        // The purchase and all its lines form a single Kaydet call inside Dene. The invoice number
        // and VKN are drawn fresh on each call.
        Dene(app, () => app.Kaydet("stok_hareket", new Kayit
        {
            ["tarih"] = gun, ["hareket_turu"] = "alis", ["tedarikci"] = tedarikci, ["tedarikci_vkn"] = Demo.Vkn(),
            ["fatura_no"] = "ABC" + Demo.Sayi(2025000000L, 2025999999L).ToString(Inv), ["fatura_tarihi"] = gun,
            ["aciklama"] = "Mühimmat alış faturası; lot numaraları kutu etiketlerinden.",
        }, null, kalemler));
    }

    /// <summary>Depo rutubeti nedeniyle 1 kutu trap fişeği fire + kapsül hatalı lotun tedarikçiye iadesi.</summary>
    private static void StokCikislari(Uygulama app, Veri v)
    {
        // Both movements take from lots that StokDevri saved.
        const int d = -15;
        var gun = Gun(v, d);
        using var _ = An(gun, 10 * 60);

        // Waste of 25 F12 rounds, one 25-round box, from the opening trap lot.
        Dene(app, () => app.Kaydet("stok_hareket", new Kayit
        {
            ["tarih"] = gun, ["hareket_turu"] = "fire_hasar",
            ["aciklama"] = "Depo rutubeti nedeniyle ıslanan 1 kutu trap fişeği imha tutanağıyla düşüldü.",
        }, null, [Kalem(v, "F12", "YV-24-0909", 25, 9.00m)]));

        // Return of 50 F45 rounds from the opening lot. This has its own Dene, so it is still
        // tried if the waste save fails.
        Dene(app, () => app.Kaydet("stok_hareket", new Kayit
        {
            ["tarih"] = gun, ["hareket_turu"] = "tedarikci_iade", ["tedarikci"] = "Başkent Mühimmat Ticaret A.Ş.",
            ["fatura_no"] = "IADE-" + Demo.Sayi(1000, 9999).ToString(Inv), ["aciklama"] = "Kapsül hatası görülen lot tedarikçiye iade edildi.",
        }, null, [Kalem(v, "F45", "MT24-0390", 50, 24.00m)]));
    }

    // ── Üyelikler ───────────────────────────────────────────────

    private static void Uyelikler(Uygulama app, Veri v)
    {
        // Partial payment used for position 22's monthly membership instead of the full amount.
        const int kismiOdeme = 2000;
        // atici is a position in v.Aticilar and bas the start offset. The membership and its
        // payment are saved at noon of the start day.
        void U(int atici, string paket, int bas, int dondurma = 0, decimal? odeme = null)
        {
            var gun = Gun(v, bas);
            using var _ = An(gun, 12 * 60);
            long id = 0;
            // id is assigned inside the delegate. On a Hata the method returns before reading any
            // row.
            if (!Dene(app, () => id = app.Kaydet("uyelik", new Kayit
            {
                ["atici_id"] = v.Aticilar[atici], ["paket_id"] = v.Urun[paket], ["baslangic_tarihi"] = gun,
                ["dondurma_gun"] = dondurma, ["durum"] = "aktif",
            }))) return;
            // The saved row is read back because the insert sets no price. tutar comes from that
            // row unless odeme overrides it.
            var u = app.Bul("uyelik", id)!;
            var tutar = odeme ?? u.Ondalik("tutar");
            // No payment is saved when the amount is 0 or less. A start more than ten days back
            // marks the invoice as issued and gives it a number: bas -24 gives kesildi, while bas
            // -10 gives kesilecek with a null fatura_no.
            if (tutar > 0m) Dene(app, () => app.Kaydet("tahsilat", new Kayit
            {
                ["tarih"] = Tr.Simdi(), ["kaynak"] = "uyelik", ["uyelik_id"] = id, ["tutar"] = tutar,
                ["odeme_yontemi"] = Demo.Sec(["kredi_karti", "havale_eft", "nakit"]),
                ["fatura_durumu"] = bas < -10 ? "kesildi" : "kesilecek",
                ["fatura_no"] = bas < -10 ? "GIB" + Saat.Simdi.Year.ToString(Inv) + Demo.Sayi(100000000L, 999999999L).ToString(Inv) : null,
            }));
        }

        // Positions 11 and 12 are club shooters; the others here are outside the institution
        // ranges.
        U(15, "AYLIK", -40);
        U(16, "FP500", -15);
        U(22, "AYLIK", -24, odeme: kismiOdeme);
        U(11, "YILLIK", -200);
        U(12, "YILLIK", -90);
        U(29, "P10", -35);
        U(31, "P10", -20);
        U(32, "AYLIK", -10, dondurma: 3);
    }

    /// <summary>
    /// Picks the shooter's active membership that covers the day, earliest bitis_tarihi first, and
    /// accepts it if it has no session limit (seans_hakki 0) or sessions left. The query returns at
    /// most one row, so only that earliest-ending membership is tested by the filter.
    /// </summary>
    private static Kayit? AktifUyelik(Uygulama app, long atici, string gun) =>
        app.Listele("uyelik", new Kosul
        {
            ["atici_id"] = atici, ["durum"] = "aktif", ["baslangic_tarihi <="] = gun, ["bitis_tarihi >="] = gun,
        }, "bitis_tarihi ASC", 1).FirstOrDefault(u => u.Tam("seans_hakki") == 0 || u.Tam("kalan_seans") > 0);

    /// <summary>
    /// Rounds booked per session, by line type; some values are listed twice. Any type other than
    /// trap, havali or tufek, including tabanca, uses the last list.
    /// </summary>
    private static long FisekAdedi(string hatTipi) => hatTipi switch
    {
        "trap" => Demo.Sec([25L, 50L, 50L, 75L]),
        "havali" => Demo.Sec([100L, 200L]),
        "tufek" => Demo.Sec([20L, 40L, 50L, 60L]),
        _ => Demo.Sec([50L, 50L, 100L, 100L, 150L, 200L]),
    };

    // ── Seanslar ────────────────────────────────────────────────

    private sealed record Plan(int Bas, int Sure);
    /// <summary>
    /// Everything SeansAc needs for one session. Sec sets exactly one of AticiSilah (kendi) or
    /// Silah (kiralik). Urun is null when the shooter brings rounds, and Kurs is set for course
    /// sessions.
    /// </summary>
    private sealed record SeansSecimi(long Atici, long Hat, string Kaynak, long? AticiSilah, long? Silah, long? Urun, long Adet, bool KendiFisek, long? Egitmen, long? Uyelik, long? Kurs);

    /// <summary>
    /// Ruhsat + kapasite + düşülecek fişek hesaplanmış seçim. Kiralık silah ve
    /// fişek ikisi de bulunmak zorunda; biri bulunamazsa yeniden denenir, 14 denemede bulunamazsa null döner.
    /// </summary>
    private static SeansSecimi? Sec(Uygulama app, Veri v, string gun, long? zorunluAtici = null, long? zorunluHat = null, long? kurs = null)
    {
        // Read once per call. Capacity and open counts are checked again on each attempt.
        var hatlar = app.Listele("hat", new Kosul { ["durum"] = "aktif" }, "siralama ASC");
        // Comma setting of accepted licence types, with this list passed as the third argument.
        var kabul = Pk.AyarListe(app, "kabul_edilen_ruhsat_turleri", "tasima,bulundurma,spor_atici,av_tufegi,kamu_gorevlisi,ozel_guvenlik_zimmet");
        // Shooters with a membership active on gun. They are drawn first on some attempts.
        var uyeler = app.Db.KolonTam("SELECT DISTINCT `atici_id` FROM `uyelik` WHERE `durum` = 'aktif' AND `baslangic_tarihi` <= ? AND `bitis_tarihi` >= ?", gun, gun);

        // Up to 14 attempts. A failed shooter, weapon or ammunition check moves on to the next
        // attempt with fresh draws, while a missing or full line ends the search at once.
        for (var tur = 0; tur < 14; tur++)
        {
            // A forced line is taken as given. Otherwise a line is drawn among those whose
            // Pk.HattakiAcik count is below kisi_kapasitesi, with capacity treated as at least 1.
            var hat = zorunluHat.HasValue ? hatlar.FirstOrDefault(h => h.Id == zorunluHat.Value) : Demo.Sec(hatlar.Where(h => Pk.HattakiAcik(app, h.Id) < Math.Max(1, h.Tam("kisi_kapasitesi"))).ToList());
            // Returns null instead of retrying. With a forced line every attempt would meet the
            // same full line, and without one no line had room.
            if (hat == null || Pk.HattakiAcik(app, hat.Id) >= Math.Max(1, hat.Tam("kisi_kapasitesi"))) return null;

            var havali = hat.Metin("hat_tipi") == "havali";
            var izinliCaplar = Pk.IzinliCaplar(hat);

            // Forced shooter first. Otherwise a member when members exist and the
            // Demo.Olasilik(30) draw succeeds, and else any shooter, with minors included only on
            // the air line.
            var atici = zorunluAtici ?? (uyeler.Count > 0 && Demo.Olasilik(30) ? Demo.Sec(uyeler)
                : Demo.Sec(havali ? v.Aticilar : v.Aticilar.Where(a => !v.Kucukler.Contains(a)).ToList()));
            var kisi = app.Bul("atici", atici);
            // Skips blacklisted and anonymous shooters, and on the next line anyone who already
            // has an open session.
            if (kisi == null || kisi.Bool("kara_liste") || kisi.Bool("anonim")) continue;
            if (app.Db.DegerTam("SELECT COUNT(*) FROM `atis_seans` WHERE `atici_id` = ? AND `durum` = 'acik'", atici) > 0) continue;
            // Still needed for a forced shooter, who bypasses the filtered draw.
            if (!havali && v.Kucukler.Contains(atici)) continue;   // küçükler yalnız havalı silah salonunda

            var ruhsatlar = v.AticiSilah.TryGetValue(atici, out var ids) ? ids : [];
            // A licence counts only if it is active, has not expired on gun (ruhsat_bitis >= gun,
            // compared as yyyy-MM-dd strings), has an accepted type and has a calibre the line
            // allows.
            var uygunRuhsatlar = ruhsatlar.Select(id => app.Bul("atici_silah", id)!)
                .Where(s => s.Bool("aktif") && string.CompareOrdinal(s.Metin("ruhsat_bitis"), gun) >= 0
                    && kabul.Contains(s.Metin("ruhsat_turu")) && izinliCaplar.Contains(s.Metin("cap"))).ToList();

            // Course sessions always rent, so the course calibre filter below applies to them.
            var kaynak = uygunRuhsatlar.Count > 0 && kurs == null && Demo.Olasilik(75) ? "kendi" : "kiralik";
            Kayit? ruhsat = kaynak == "kendi" ? Demo.Sec(uygunRuhsatlar) : null;

            Kayit? silah = null;
            if (kaynak == "kiralik")
            {
                // Keeps rentable weapons of an allowed calibre for which Pk.SilahUygunsuz returns
                // null. The air line narrows this to silah_tipi havali.
                var dolap = v.Silahlar.Select(id => app.Bul("silah", id)!)
                    .Where(s => s.Bool("kiralanabilir") && izinliCaplar.Contains(s.Metin("cap")) && Pk.SilahUygunsuz(app, s, 0, gun) == null).ToList();
                if (havali) dolap = dolap.Where(s => s.Metin("silah_tipi") == "havali").ToList();
                // For a course, only weapons matching the calibre of the course's fisek_urun_id
                // product remain. Course 1 uses F9-GECO and course 2 uses F9-SB, both 9x19.
                if (kurs is { } kursId && app.Bul("kurs", kursId) is { } kursK)
                {
                    var f = Pk.Bul(app, "urun", kursK["fisek_urun_id"]);
                    if (f != null) dolap = dolap.Where(s => s.Metin("cap") == f.Metin("cap")).ToList();
                }
                silah = Demo.Sec(dolap);
                if (silah == null) continue;
            }

            // The calibre comes from the licence when the shooter brings a weapon, and from the
            // rented weapon otherwise; exactly one of them is set here.
            var cap = ruhsat?.Metin("cap") ?? silah!.Metin("cap");
            var adet = FisekAdedi(hat.Metin("hat_tipi"));
            // Own rounds are only possible with an own weapon.
            var kendiFisek = kaynak == "kendi" && Demo.Olasilik(30);

            Kayit? urun = null;
            if (!kendiFisek)
            {
                // Keeps active ammunition of that calibre whose Pk.StokHesapla value is at least
                // adet + 100, so 150 rounds need 250 in stock. If no product qualifies, a new
                // attempt starts.
                urun = Demo.Sec(app.Listele("urun", new Kosul { ["tur"] = "fisek", ["cap"] = cap, ["aktif"] = 1 })
                    .Where(u => Pk.StokHesapla(app, u.Id) >= adet + 100).ToList());
                if (urun == null) continue;
            }

            // kursta, ruhsatsız kiralık atışta ve havalı atışların bir kısmında eğitmen eşlik eder
            long? egitmen = null;
            // Air sessions always get derya. Other lines draw from a list in which ufuk appears
            // twice and derya once.
            if (kurs != null || (kaynak == "kiralik" && !Pk.RuhsatliMi(app, atici, gun)) || (havali && Demo.Olasilik(50)))
                egitmen = havali ? v.Personel["derya"] : Demo.Sec(new[] { v.Personel["ufuk"], v.Personel["ufuk"], v.Personel["derya"] });

            var uyelik = AktifUyelik(app, atici, gun);

            return new SeansSecimi(atici, hat.Id, kaynak, ruhsat?.Id, silah?.Id, urun?.Id, adet, kendiFisek, egitmen, uyelik?.Id, kurs);
        }
        // All 14 attempts failed.
        return null;
    }

    /// <summary>
    /// Builds a session's lines from a selection: the rental fee, then rounds, then optional
    /// extras.
    /// </summary>
    private static List<Kayit> SecimKalemleri(Uygulama app, Veri v, SeansSecimi s)
    {
        var kalemler = new List<Kayit>();
        if (s.Silah is { } silah) kalemler.Add(new Kayit { ["kalem_turu"] = "silah_kirasi", ["silah_id"] = silah, ["miktar"] = 1, ["kaynak"] = "otomatik", ["aciklama"] = "Kiralık silah" });
        // The calibre comes from the rented weapon when no licence is set, the same rule Sec used.
        var cap = s.AticiSilah is null ? app.Bul("silah", s.Silah!.Value)!.Metin("cap") : app.Bul("atici_silah", s.AticiSilah.Value)!.Metin("cap");
        // Own rounds go in as kendi_fisegi, with 0 bought and the used count at price 0.
        if (s.KendiFisek)
            kalemler.Add(new Kayit { ["kalem_turu"] = "kendi_fisegi", ["cap"] = cap, ["satin_alinan_adet"] = 0, ["kullanilan_adet"] = s.Adet, ["birim_fiyat"] = 0, ["kaynak"] = "elle", ["aciklama"] = "Atıcının kendi fişeği" });
        else if (s.Urun is { } ur && s.Kurs == null)
        {
            // Course sessions get no poligon_fisegi line. The selling price is read from the
            // product at the time of the session.
            var u = app.Bul("urun", ur)!;
            kalemler.Add(new Kayit { ["kalem_turu"] = "poligon_fisegi", ["urun_id"] = ur, ["cap"] = cap, ["silah_id"] = s.Silah,
                ["satin_alinan_adet"] = s.Adet, ["iade_adet"] = 0, ["disari_cikan_adet"] = 0, ["birim_fiyat"] = u.Ondalik("satis_fiyati"), ["kdv_orani"] = 20, ["kaynak"] = "elle" });
        }
        if (Demo.Olasilik(25)) kalemler.Add(new Kayit { ["kalem_turu"] = "ekipman", ["urun_id"] = v.Urun["KULAKLIK"], ["miktar"] = 1, ["birim_fiyat"] = 50, ["kdv_orani"] = 20, ["kaynak"] = "elle" });
        if (Demo.Olasilik(35) && Pk.StokHesapla(app, v.Urun["HEDEF"]) > 5) kalemler.Add(new Kayit { ["kalem_turu"] = "urun", ["urun_id"] = v.Urun["HEDEF"], ["miktar"] = 1, ["birim_fiyat"] = 40, ["kdv_orani"] = 20, ["kaynak"] = "elle" });
        return kalemler;
    }

    /// <summary>
    /// Opens one session and returns its id, or 0 when the safety check blocks it or the save
    /// fails. With rezervasyon true it first books a one-hour reservation on the same line and
    /// links the session to it.
    /// </summary>
    private static long SeansAc(Uygulama app, Veri v, string gun, int dk, SeansSecimi s, bool rezervasyon)
    {
        long? rezervasyonId = null;
        if (rezervasyon)
        {
            var atici = app.Bul("atici", s.Atici)!;
            // The reservation is saved with the clock on the day Tr.TarihEkle gives for gun and -1
            // day, at 900 minutes (15:00) plus Demo.Sayi(0, 120).
            using (An(Tr.TarihEkle(gun, -1, "day"), 900 + (int)Demo.Sayi(0, 120)))
            {
                long r = 0;
                // kapora is 300 when gelmedi_sayisi is 2 or more and toplam_tutar is positive, 150
                // when gelmedi_sayisi is 2 or more otherwise, and 0 below 2. A failed booking
                // leaves rezervasyonId null, and the session still opens.
                if (Dene(app, () => r = app.Kaydet("rezervasyon", new Kayit
                {
                    ["tarih"] = gun, ["baslangic_saati"] = Pk.SaatMetni(dk), ["bitis_saati"] = Pk.SaatMetni(dk + 60),
                    ["hat_id"] = s.Hat, ["atici_id"] = s.Atici, ["kisi_sayisi"] = 1, ["kaynak"] = Demo.Sec(["telefon", "whatsapp", "web", "yuzyuze"]),
                    ["kiralik_silah_talebi"] = s.Kaynak == "kiralik" ? 1 : 0, ["egitmen_talebi"] = s.Egitmen is null ? 0 : 1,
                    ["kapora"] = atici.Tam("gelmedi_sayisi") >= 2 ? atici.Ondalik("toplam_tutar") > 0 ? 300 : 150 : 0,
                    ["durum"] = "onayli",
                })))
                    rezervasyonId = r;
            }
        }

        long id = 0;
        // The session and its lines are built and saved with the clock at dk of gun.
        using (An(gun, dk))
        {
            var seans = new Kayit
            {
                ["tarih"] = gun, ["giris_saati"] = Pk.SaatMetni(dk), ["atici_id"] = s.Atici, ["hat_id"] = s.Hat,
                ["silah_kaynagi"] = s.Kaynak, ["atici_silah_id"] = s.AticiSilah, ["egitmen_id"] = s.Egitmen,
                ["uyelik_id"] = s.Uyelik, ["kurs_id"] = s.Kurs, ["rezervasyon_id"] = rezervasyonId,
                ["guvenlik_kontrol_onay"] = 1, ["durum"] = "acik", ["atis_sorumlusu_id"] = v.Personel["atis"],
            };
            var kalemler = SecimKalemleri(app, v, s);

            // güvenlik kontrolünde giderilmemiş bir engel varsa seans açılmaz
            var atici = app.Bul("atici", s.Atici)!;
            // When the check blocks, a reservation booked above stays saved without a session.
            if (Pk.GuvenlikKontrol(app, atici, seans, kalemler).Any(m => m.Engel && !m.Tamam)) return 0;

            // id stays 0 if the save throws a Hata.
            Dene(app, () => id = app.Kaydet("atis_seans", seans, null, kalemler));
        }
        return id;
    }

    /// <summary>
    /// Writes the exit time and final lines, collects the open amount and sets durum kapali, all
    /// inside one Dene. With kapat false it stops after the exit time and leaves the session open.
    /// With tahsilEt false it skips the collection.
    /// </summary>
    private static void SeansKapat(Uygulama app, Veri v, string gun, int dk, long id, bool tahsilEt = true, bool kapat = true)
    {
        using (An(gun, dk))
        {
            if (!Dene(app, () =>
            {
                // kalemler fazla atışa ve iadeye göre güncellenir
                var kalemler = app.Kalemler("atis_seans", id).Select(k =>
                {
                    // Each line is copied without seans_id, and the whole set is passed back with
                    // the update.
                    var kopya = k.Kopya();
                    kopya.Remove("seans_id");
                    // Only rounds sold at the desk (kaynak elle or empty) are adjusted. On some
                    // draws 50 more are bought, and on others part of them are returned.
                    if (kopya.Metin("kalem_turu") == "poligon_fisegi" && kopya.Metin("kaynak") is "elle" or "")
                    {
                        if (Demo.Olasilik(15)) kopya["satin_alinan_adet"] = kopya.Tam("satin_alinan_adet") + 50;
                        var toplam = kopya.Tam("satin_alinan_adet");
                        // The return count is Demo.Sayi(2, max(2, total / 5)), capped at total - 1
                        // so at least one round counts as used. For 100 bought the draw is between
                        // 2 and 20; for 1 bought the cap gives 0.
                        kopya["iade_adet"] = Demo.Olasilik(25) ? Math.Min(toplam - 1, Demo.Sayi(2, Math.Max(2, toplam / 5))) : 0;
                    }
                    return kopya;
                }).ToList();

                // Some closings store a score; the rest leave skor null.
                app.Kaydet("atis_seans", new Kayit { ["cikis_saati"] = Pk.SaatMetni(dk), ["skor"] = Demo.Olasilik(40) ? Demo.Sayi(120, 290) : null }, id, kalemler);

                if (!kapat) return;
                var seans = app.Bul("atis_seans", id)!;
                // Collects the remaining kalan unless the session is billed to an account
                // (odeme_durumu cari) or nothing is left, and reads the session again after the
                // line update.
                if (tahsilEt && seans.Metin("odeme_durumu") != "cari" && seans.Ondalik("kalan") > 0m)
                {
                    // bir haftadan eski tahsilatların faturası kesilmiş sayılır
                    var eski = string.CompareOrdinal(gun, Gun(v, -7)) < 0;
                    // A Demo.Olasilik(35) draw marks the invoice as not needed. Otherwise sessions
                    // more than seven days back are always kesildi, and newer ones only on a
                    // further draw. Only kesildi gets a number.
                    var kesim = Demo.Olasilik(35) ? "gerekmez" : eski || Demo.Olasilik(30) ? "kesildi" : "kesilecek";
                    app.Kaydet("tahsilat", new Kayit
                    {
                        ["tarih"] = Tr.Simdi(), ["kaynak"] = "seans", ["atis_seans_id"] = id,
                        ["tutar"] = seans.Ondalik("kalan"), ["odeme_yontemi"] = Demo.Sec(["nakit", "nakit", "kredi_karti", "kredi_karti", "havale_eft"]),
                        ["fatura_durumu"] = kesim, ["fatura_no"] = kesim == "kesildi" ? "GIB" + Saat.Simdi.Year.ToString(Inv) + Demo.Sayi(100000000L, 999999999L).ToString(Inv) : null,
                    });
                }
                // Set in its own save after the collection.
                app.Kaydet("atis_seans", new Kayit { ["durum"] = "kapali" }, id);
            }) && kapat)
            {
                // If anything in the block failed while closing was wanted, the session is set to
                // iptal so it is not left open. That save is itself guarded by Dene, run inside
                // Pk.IcIcinde.
                Pk.IcIcinde(() => Dene(app, () => app.Kaydet("atis_seans", new Kayit { ["durum"] = "iptal" }, id)));
            }
        }
    }

    // ── Bir günün atışları ──────────────────────────────────────

    private static void GunSimule(Uygulama app, Veri v, int d)
    {
        // Plans more sessions on Saturday and Sunday: Demo.Sayi(7, 10) against Demo.Sayi(3, 6) on
        // other days.
        var gun = Gun(v, d);
        var haftaSonu = DateTime.ParseExact(gun, "yyyy-MM-dd", Inv).DayOfWeek is DayOfWeek.Sunday or DayOfWeek.Saturday;
        // Starts are Demo.Sayi(120, 216) * 5, which gives 600 to 1080 minutes at the bounds, in
        // five-minute steps. Lengths are Demo.Sayi(7, 22) * 5, from 35 to 110 minutes, so every
        // session ends before 1190 minutes.
        var plan = Enumerable.Range(0, haftaSonu ? (int)Demo.Sayi(7, 10) : (int)Demo.Sayi(3, 6))
            .Select(_ => new Plan((int)Demo.Sayi(120, 216) * 5, (int)Demo.Sayi(7, 22) * 5)).OrderBy(p => p.Bas).ToList();

        var olaylar = new List<(int Dk, int Bayrak, int No)>();
        // Each plan yields an opening event (Bayrak 0) at its start and a closing event (Bayrak 1)
        // at start + length, both carrying the plan index.
        for (var i = 0; i < plan.Count; i++) { olaylar.Add((plan[i].Bas, 0, i)); olaylar.Add((plan[i].Bas + plan[i].Sure, 1, i)); }

        var acik = new Dictionary<int, long>();
        // Closings sort before openings at the same minute, so a line freed at 840 minutes can
        // take a session that opens at 840.
        foreach (var o in olaylar.OrderBy(o => o.Dk).ThenByDescending(o => o.Bayrak))
        {
            // A failed selection or a blocked opening leaves the plan out of acik, and its closing
            // event is then ignored.
            if (o.Bayrak == 0)
            {
                SeansSecimi? s;
                using (An(gun, o.Dk)) s = Sec(app, v, gun);
                if (s == null) continue;
                var id = SeansAc(app, v, gun, o.Dk, s, Demo.Olasilik(40));
                if (id > 0) acik[o.No] = id;
            }
            else if (acik.Remove(o.No, out var id))
                SeansKapat(app, v, gun, o.Dk, id);
        }
    }

    /// <summary>Günün kapanmış seanslarının merkezi kayıt sistemine girilmesi.</summary>
    private static void MerkeziKayitlar(Uygulama app, Veri v, int d)
    {
        // Works only on the day's sessions whose durum is kapali. On day -1 the last two are left
        // out, on -12 the first one gets an error entry, and the rest are entered in order.
        var gun = Gun(v, d);
        var biten = Pk.GununSeanslari(app, gun).Where(s => s.Metin("durum") == "kapali").ToList();

        for (var i = 0; i < biten.Count; i++)
        {
            var s = biten[i];
            // son iki seans henüz kaydedilmemiş (merkezi_kayit_durumu = bekliyor kalır)
            if (d == -1 && i >= biten.Count - 2) continue;

            // Applies only to the first closed session of day -12, and the entry is stamped at
            // 19:20.
            if (d == -12 && i == 0)                      // sistem "kimlik doğrulanamadı" hatası verdi
                using (An(gun, 19 * 60 + 20))
                    Dene(app, () => app.Kaydet("atis_seans", new Kayit { ["merkezi_kayit_durumu"] = "hata", ["merkezi_kayit_not"] = "Sistem 'kimlik doğrulanamadı' hatası verdi; ertesi gün tekrar denenecek." }, s.Id));
            else
                using (An(gun, 19 * 60 + 50 + i * 2))
                    Dene(app, () => app.Kaydet("atis_seans", new Kayit { ["merkezi_kayit_durumu"] = "girildi" }, s.Id));
        }

        // -11 sabahı hatalı olanlar yeniden denenip giriliyor
        if (d == -11)
        {
            // Runs after day -11's own entries but with the clock at 10:15 of -11. It fixes at
            // most one session: the first on -12 still marked hata.
            var hatali = Pk.GununSeanslari(app, Gun(v, -12)).FirstOrDefault(s => s.Metin("merkezi_kayit_durumu") == "hata");
            if (hatali != null)
                using (An(Gun(v, -11), 10 * 60 + 15))
                    Dene(app, () => app.Kaydet("atis_seans", new Kayit { ["merkezi_kayit_durumu"] = "girildi", ["merkezi_kayit_not"] = "Ertesi gün sistem düzelince girildi." }, hatali.Id));
        }
    }

    /// <summary>Gelmeyen atıcılar için önceki gün telefonla alınan ve akşam "gelmedi" olarak kapatılan rezervasyonlar.</summary>
    private static void Gelmedi(Uygulama app, Veri v, int d)
    {
        var gun = Gun(v, d);
        // Day -11 uses H-04 and day -20 uses H-03.
        var hat = v.Hat["H-04"];
        var i = 0;
        // Slots count back from 20:00 by list position: position 0 gets 19:00-20:00 and position 1
        // gets 18:00-19:00.
        foreach (var atici in v.Gelmeyenler)
        {
            long r = 0;
            // Booked at 17:00 of the day Tr.TarihEkle gives for gun and -1 day.
            using (An(Tr.TarihEkle(gun, -1, "day"), 17 * 60))
                Dene(app, () => r = app.Kaydet("rezervasyon", new Kayit
                {
                    ["tarih"] = gun, ["baslangic_saati"] = Pk.SaatMetni(20 * 60 - 60 * (i + 1)), ["bitis_saati"] = Pk.SaatMetni(20 * 60 - 60 * i),
                    ["hat_id"] = d == -20 ? v.Hat["H-03"] : hat, ["atici_id"] = atici, ["kisi_sayisi"] = 1, ["kaynak"] = "telefon", ["durum"] = "onayli",
                }));
            // Only a booking that was saved is then marked gelmedi, at 21:00 of gun.
            if (r > 0)
                using (An(gun, 21 * 60))
                    Dene(app, () => app.Kaydet("rezervasyon", new Kayit { ["durum"] = "gelmedi", ["notlar"] = "Aranıp ulaşılamadı." }, r));
            i++;
        }
    }

    /// <summary>Gün sonu fişek sayımı ve kasa kapanışı.</summary>
    private static void Kapanis(Uygulama app, Veri v, int d)
    {
        // The count and the cash close are saved at 21:30, after all of the day's sessions and
        // registry entries.
        var gun = Gun(v, d);
        using (An(gun, 21 * 60 + 30))
        {
            // One count line for each product in Pk.SayilacakFisekler, built from that product's
            // hesap.Beklenen.
            var kalemler = Pk.SayilacakFisekler(app, gun).Select(u =>
            {
                var hesap = Pk.FisekGunHesabi(app, u.Id, gun);
                // Box size is at least 1, so the division and remainder below cannot divide by
                // zero.
                var kutu = Math.Max(1L, u.Tam("kutu_adet"));
                // Two scripted differences: 3 F9-GECO rounds missing on -17 and 2 extra F22 rounds
                // on -6. Every other count equals hesap.Beklenen.
                var fark = d == -17 && u.Metin("kod") == "F9-GECO" ? -3 : d == -6 && u.Metin("kod") == "F22" ? 2 : 0;
                // Kept at 0 or above, then split into whole boxes and loose rounds: 1234 counted
                // with 50 per box gives 24 boxes and 34 loose.
                var sayilan = Math.Max(0L, hesap.Beklenen + fark);
                return new Kayit
                {
                    ["urun_id"] = u.Id, ["cap"] = u["cap"], ["kutu_adet"] = kutu, ["sayilan_kutu"] = sayilan / kutu, ["sayilan_acik"] = sayilan % kutu,
                    ["fark_aciklama"] = fark < 0 ? "Hat 2 zemininde ve iade kutusunda 3 adet bulunamadı; kamera kaydı incelendi."
                        : fark > 0 ? "Önceki gün açık kutu yanlış sayılmış; fazla çıktı." : null,
                };
            }).ToList();

            // The day summary drives the registry note, which is written only while
            // MerkeziBekleyen is above 0.
            var ozet = Pk.GunOzetiHesapla(app, gun);
            var veri = new Kayit
            {
                ["tarih"] = gun, ["durum"] = "onaylandi", ["sayim_yapan_id"] = v.Personel["serkan"],
                ["merkezi_kayit_gerekce"] = ozet.MerkeziBekleyen > 0 ? "Merkezi kayıt sistemi akşam saatlerinde yanıt vermedi; bekleyen kayıt ertesi sabah girilecek." : null,
                ["kasa_cikis"] = d == -16 ? 750m : 0m,
                ["aciklama"] = d == -16 ? "Kasadan 750 TL temizlik malzemesi ödendi (fiş ekte)."
                    : d == -9 ? "Para üstü hatası: kasada 50 TL eksik; resepsiyon tutanağı alındı." : null,
            };
            // On -9 the counted cash is set 50 below KasaDevir + Nakit; with 1200 carried over and
            // 3400 taken in cash, 4550 is stored. Other days leave kasa_sayilan_nakit unset.
            if (d == -9) veri["kasa_sayilan_nakit"] = ozet.KasaDevir + ozet.Nakit - 50m;

            // Count lines and cash figures go into one gunluk_kapanis save with durum onaylandi.
            Dene(app, () => app.Kaydet("gunluk_kapanis", veri, null, kalemler));
        }
    }

    // ── Kurum tahsilatları ──────────────────────────────────────

    private static void KurumOdemeleri(Uygulama app, Veri v)
    {
        // Both institution payments are saved at 11:00 of day -6.
        using (An(Gun(v, -6), 11 * 60))
        {
            // atlas pays 60 percent of its balance, rounded to whole units, and only when the
            // balance is above 1000. A balance of 12345.67 gives 7407.402, saved as 7407.
            var bakiye = Pk.KurumBakiye(app, v.Kurum["atlas"]);
            if (bakiye > 1000m)
                Dene(app, () => app.Kaydet("tahsilat", new Kayit
                {
                    ["tarih"] = Tr.Simdi(), ["kaynak"] = "cari_tahsilat", ["kurum_id"] = v.Kurum["atlas"], ["tutar"] = Math.Round(bakiye * 0.6m, 0),
                    ["odeme_yontemi"] = "havale_eft", ["banka_pos"] = "Ziraat Bankası", ["fatura_durumu"] = "kesildi",
                    ["fatura_no"] = "GIB" + Saat.Simdi.Year.ToString(Inv) + Demo.Sayi(100000000L, 999999999L).ToString(Inv),
                    ["aciklama"] = "Önceki ay atışları kısmi ödeme.",
                }));

            // baskent pays its full balance whenever it is positive, and the invoice is still to
            // be issued.
            var baskent = Pk.KurumBakiye(app, v.Kurum["baskent"]);
            if (baskent > 0m)
                Dene(app, () => app.Kaydet("tahsilat", new Kayit
                {
                    ["tarih"] = Tr.Simdi(), ["kaynak"] = "cari_tahsilat", ["kurum_id"] = v.Kurum["baskent"], ["tutar"] = baskent,
                    ["odeme_yontemi"] = "havale_eft", ["banka_pos"] = "Halkbank", ["fatura_durumu"] = "kesilecek",
                }));
        }
    }

    // ── Kurslar ─────────────────────────────────────────────────

    private static void Kurs1Olustur(Uygulama app, Veri v)
    {
        // Creates the course at 13:00 of -28, with all six participants as lines and a course
        // running from -26 to -19, then records a 2500 fee for each of the first five. The sixth
        // stays unpaid.
        using (An(Gun(v, -28), 13 * 60))
        {
            Dene(app, () => _kurs1 = app.Kaydet("kurs", new Kayit
            {
                ["ad"] = "Temel atış ve silah güvenliği kursu", ["kurs_turu"] = "temel_atis", ["egitmen_id"] = v.Personel["ufuk"], ["hat_id"] = v.Hat["H-06"],
                ["baslangic_tarihi"] = Gun(v, -26), ["bitis_tarihi"] = Gun(v, -19), ["gun_saat"] = "Pazartesi ve Perşembe 10:00-12:00",
                ["oturum_sayisi"] = 4, ["kontenjan"] = 8, ["kisi_ucreti"] = 2500, ["fisek_dahil_adet"] = 200, ["fisek_urun_id"] = v.Urun["F9-GECO"],
                ["asgari_devam_yuzde"] = 75, ["gecme_puani"] = 70, ["durum"] = "planlandi",
                ["notlar"] = "Ruhsat başvurusu öncesi temel atış eğitimi; teori sınavı son oturumda.",
            }, null, Kurs1Katilimci.Select(i => new Kayit { ["atici_id"] = v.Aticilar[i], ["kayit_tarihi"] = Gun(v, -28), ["ucret"] = 2500, ["sonuc"] = "devam" }).ToList()));
            // Stops when the course save failed, so no fee points at course 0.
            if (_kurs1 == 0) return;

            foreach (var i in Kurs1Katilimci.Take(5))
                Dene(app, () => app.Kaydet("tahsilat", new Kayit
                {
                    ["tarih"] = Tr.Simdi(), ["kaynak"] = "kurs", ["kurs_id"] = _kurs1, ["atici_id"] = v.Aticilar[i], ["tutar"] = 2500,
                    ["odeme_yontemi"] = Demo.Sec(["kredi_karti", "havale_eft"]), ["fatura_durumu"] = "kesildi",
                    ["fatura_no"] = "GIB" + Saat.Simdi.Year.ToString(Inv) + Demo.Sayi(100000000L, 999999999L).ToString(Inv),
                }));
        }
    }

    /// <summary>
    /// Runs on -26, -24, -21 and -19. It sets the course to devam at 09:00, then opens and closes
    /// one session per selected participant from 10:00.
    /// </summary>
    private static void Kurs1Oturumu(Uygulama app, Veri v, int d)
    {
        if (_kurs1 == 0) return;
        var gun = Gun(v, d);
        using (An(gun, 9 * 60))
            Dene(app, () => app.Kaydet("kurs", new Kayit { ["durum"] = "devam" }, _kurs1));

        var dk = 10 * 60;
        // On -21 positions 0 and 3 (sira % 3 == 0) are left out, which leaves positions 1, 2, 4
        // and 5. Other days take the first four, and -19 takes all six.
        foreach (var i in Kurs1Katilimci.Where((_, sira) => d != -21 || sira % 3 != 0).Take(d == -19 ? 6 : 4).ToList())
        {
            SeansSecimi? s;
            // Uses the forced shooter and line H-06 with the course id. On failure the same
            // shooter is tried on H-03.
            using (An(gun, dk)) s = Sec(app, v, gun, v.Aticilar[i], v.Hat["H-06"], _kurs1);
            if (s == null)
                using (An(gun, dk)) s = Sec(app, v, gun, v.Aticilar[i], v.Hat["H-03"], _kurs1);
            if (s != null)
            {
                // The instructor is always set to ufuk, replacing whoever Sec chose. Each session
                // ends 55 minutes after it starts.
                var id = SeansAc(app, v, gun, dk, s with { Egitmen = v.Personel["ufuk"] }, false);
                if (id > 0) SeansKapat(app, v, gun, dk + 55, id);
                // The next start moves on by 20 minutes only when a selection was found: 600, 620,
                // 640 and so on.
                dk += 20;
            }
        }
    }

    private static void Kurs1Sonuclari(Uygulama app, Veri v)
    {
        if (_kurs1 == 0) return;
        // Results by line position. The fifth participant left after two sessions with no score. A
        // position past the array end would reuse the last row.
        var sonuc = new (int Oturum, int Atis, int? Teori, string Sonuc)[]
        {
            (4, 86, 90, "basarili"), (4, 78, 82, "basarili"), (3, 74, 71, "basarili"),
            (4, 64, 80, "basarisiz"), (2, 0, null, "ayrildi"), (4, 91, 88, "basarili"),
        };
        using (An(Gun(v, -19), 18 * 60))
        {
            var kalemler = app.Kalemler("kurs", _kurs1).Select((k, i) =>
            {
                var kopya = k.Kopya();
                kopya.Remove("kurs_id");
                var r = sonuc[Math.Min(i, sonuc.Length - 1)];
                kopya["katildigi_oturum"] = r.Oturum;
                // An Atis value of 0 is stored as null.
                kopya["atis_puani"] = r.Atis == 0 ? null : (object)r.Atis;
                kopya["teori_puani"] = r.Teori;
                kopya["sonuc"] = r.Sonuc;
                return kopya;
            }).ToList();
            // The course is saved as tamamlandi together with the updated lines, at 18:00 of -19.
            Dene(app, () => app.Kaydet("kurs", new Kayit { ["durum"] = "tamamlandi" }, _kurs1, kalemler));
        }
    }

    private static void Kurs2Olustur(Uygulama app, Veri v)
    {
        // Opened at 15:00 of -7 for Aticilar 0 to 4, who are all atlas guards. The course runs
        // from -5 to +2.
        using (An(Gun(v, -7), 15 * 60))
            Dene(app, () => _kurs2 = app.Kaydet("kurs", new Kayit
            {
                ["ad"] = "Özel güvenlik yıllık atış eğitimi — Atlas", ["kurs_turu"] = "ogg_atis_egitimi", ["egitmen_id"] = v.Personel["ufuk"],
                ["kurum_id"] = v.Kurum["atlas"], ["hat_id"] = v.Hat["H-06"], ["baslangic_tarihi"] = Gun(v, -5), ["bitis_tarihi"] = Gun(v, 2),
                ["gun_saat"] = "İki oturum, 14:00-17:00", ["oturum_sayisi"] = 2, ["kontenjan"] = 10, ["kisi_ucreti"] = 1800,
                ["fisek_dahil_adet"] = 60, ["fisek_urun_id"] = v.Urun["F9-SB"], ["asgari_devam_yuzde"] = 100, ["gecme_puani"] = 60, ["durum"] = "planlandi",
                ["notlar"] = "5188 sayılı Kanun kapsamında silahlı özel güvenlik görevlilerinin yıllık atış eğitimi; kurum carisine yazılır.",
            }, null, Enumerable.Range(0, 5).Select(i => new Kayit { ["atici_id"] = v.Aticilar[i], ["kayit_tarihi"] = Gun(v, -7), ["ucret"] = 1800, ["sonuc"] = "devam" }).ToList()));
    }

    /// <summary>
    /// Does its work only on -5. It opens four sessions from 14:00, 25 minutes apart when found, on
    /// H-06 for even i and H-01 for odd i, and closes each after 50 minutes. It then writes
    /// first-session results.
    /// </summary>
    private static void Kurs2Oturumu(Uygulama app, Veri v, int d)
    {
        if (_kurs2 == 0) return;
        var gun = Gun(v, d);
        using (An(gun, 13 * 60))
            Dene(app, () => app.Kaydet("kurs", new Kayit { ["durum"] = "devam" }, _kurs2));

        var dk = 14 * 60;
        for (var i = 0; i < 4; i++)
        {
            SeansSecimi? s;
            using (An(gun, dk)) s = Sec(app, v, gun, v.Aticilar[i], v.Hat[i % 2 == 0 ? "H-06" : "H-01"], _kurs2);
            if (s != null)
            {
                var id = SeansAc(app, v, gun, dk, s with { Egitmen = v.Personel["ufuk"] }, false);
                if (id > 0) SeansKapat(app, v, gun, dk + 50, id);
                dk += 25;
            }
        }

        using (An(gun, 18 * 60))
        {
            var kalemler = app.Kalemler("kurs", _kurs2).Select((k, i) =>
            {
                var kopya = k.Kopya();
                kopya.Remove("kurs_id");
                kopya["katildigi_oturum"] = i < 4 ? 1 : 0;
                kopya["atis_puani"] = i < 4 ? (object)(62 + i * 7) : null;
                return kopya;
            }).ToList();
            Dene(app, () => app.Kaydet("kurs", new Kayit(), _kurs2, kalemler));
        }
    }

    private static void Kurs3Olustur(Uygulama app, Veri v)
    {
        // The participants are the two students plus Aticilar 44 and 45, which makes four lines
        // against a kontenjan of 6.
        var katilimci = v.Kucukler.Concat(new[] { v.Aticilar[44], v.Aticilar[45] }).ToList();
        // No An block wraps this save, and the enrolment date is Tr.Bugun().
        Dene(app, () => app.Kaydet("kurs", new Kayit
        {
            ["ad"] = "Genç havalı silah kursu", ["kurs_turu"] = "havali_genc", ["egitmen_id"] = v.Personel["derya"], ["hat_id"] = v.Hat["HV-1"],
            ["baslangic_tarihi"] = Gun(v, 3), ["bitis_tarihi"] = Gun(v, 24), ["gun_saat"] = "Cumartesi 11:00-12:30",
            ["oturum_sayisi"] = 6, ["kontenjan"] = 6, ["kisi_ucreti"] = 1500, ["fisek_dahil_adet"] = 600, ["fisek_urun_id"] = v.Urun["FH45"],
            ["asgari_devam_yuzde"] = 80, ["gecme_puani"] = 65, ["durum"] = "planlandi", ["notlar"] = "12–17 yaş; veli izin formu zorunlu.",
        }, null, katilimci.Select(a => new Kayit { ["atici_id"] = a, ["kayit_tarihi"] = Tr.Bugun(), ["ucret"] = 1500, ["sonuc"] = "devam" }).ToList()));
    }

    /// <summary>Bugünün akışı: kapanmış ve açık seanslar ile saati gelmiş rezervasyonlar.</summary>
    private static void BugunSimule(Uygulama app, Veri v)
    {
        // Builds today's state around the current minute: closed sessions, one with an exit but
        // still open, open sessions and due bookings.
        var gun = Gun(v, 0);
        // Minutes since the start of today according to Saat. All of today's events are placed
        // relative to this value.
        var simdi = (int)(Saat.Simdi - Saat.Bugun).TotalMinutes;

        // OnceKadar(geri) is geri minutes before now, kept between 5 and 1435. At 14:00 (840),
        // OnceKadar(300) is 540, which is 09:00. Whenever now is 05:05 or earlier, OnceKadar(300)
        // gives 5.
        int OnceKadar(int geri) => Math.Clamp(simdi - geri, 5, 24 * 60 - 5);

        // kapanmış üç seans
        var ids = new List<long>();
        // Three sessions that started 300, 270 and 235 minutes ago, each closed at basSonra - 70,
        // that is 70 minutes after it started.
        foreach (var basSonra in new[] { 300, 270, 235 })
        {
            SeansSecimi? s;
            using (An(gun, OnceKadar(basSonra))) s = Sec(app, v, gun);
            if (s == null) continue;
            var id = SeansAc(app, v, gun, OnceKadar(basSonra), s, Demo.Olasilik(50));
            // ids keeps the closed sessions in start order for the registry step below.
            if (id != 0) { SeansKapat(app, v, gun, OnceKadar(basSonra - 70), id); ids.Add(id); }
        }

        // sonuncusu dışındakiler merkezi kayda girildi
        for (var i = 0; i < ids.Count - 1; i++)
        {
            // All closed sessions but the last are entered, at 150, then 147, and so on minutes
            // before now.
            var sid = ids[i];
            using (An(gun, OnceKadar(150 - i * 3)))
                Dene(app, () => app.Kaydet("atis_seans", new Kayit { ["merkezi_kayit_durumu"] = "girildi" }, sid));
        }

        // çıkışı girilmiş ama kapatılmamış seans
        SeansSecimi? secim;
        using (An(gun, OnceKadar(95))) secim = Sec(app, v, gun);
        // Opened 95 minutes ago, with the exit written 10 minutes ago and tahsilEt and kapat both
        // false. The session stays open with an exit time and nothing collected.
        if (secim != null) { var id = SeansAc(app, v, gun, OnceKadar(95), secim, false); if (id > 0) SeansKapat(app, v, gun, OnceKadar(10), id, false, false); }

        // hâlâ açık seanslar
        foreach (var (geri, zorunlu) in new (int, long?)[] { (62, v.Aticilar[6]), (38, null), (14, null) })
        {
            SeansSecimi? s;
            // The first of the three is forced to Aticilar[6], a kalkan guard. If that fails, a
            // free draw is tried at the same minute.
            using (An(gun, OnceKadar(geri))) s = Sec(app, v, gun, zorunlu);
            if (s == null) using (An(gun, OnceKadar(geri))) s = Sec(app, v, gun);
            // These sessions are never closed, so they remain open in the demo.
            if (s != null) SeansAc(app, v, gun, OnceKadar(geri), s, Demo.Olasilik(50));
        }

        // saati gelmiş, atıcısı henüz gelmemiş rezervasyonlar
        foreach (var (geri, hat) in new[] { (85, "H-05"), (130, "H-04") })
        {
            // The start is rounded down to a quarter hour, so an OnceKadar value of 755 gives 750
            // (12:30). The booking is saved 600 minutes before that, clamped to 5, and holds only
            // a contact name, no shooter.
            var bas = Math.Max(0, OnceKadar(geri) / 15 * 15);
            using (An(gun, OnceKadar(geri + 600)))
                Dene(app, () => app.Kaydet("rezervasyon", new Kayit
                {
                    ["tarih"] = gun, ["baslangic_saati"] = Pk.SaatMetni(bas), ["bitis_saati"] = Pk.SaatMetni(Math.Min(bas + 60, 1439)), ["hat_id"] = v.Hat[hat],
                    ["iletisim_adi"] = Demo.AdSoyad(), ["telefon"] = Demo.Telefon(), ["kisi_sayisi"] = 1, ["kaynak"] = "whatsapp", ["durum"] = "onayli",
                }));
        }
    }

    // ── Yaklaşan rezervasyonlar ─────────────────────────────────

    private static void GelecekRezervasyonlar(Uygulama app, Veri v)
    {
        // Lines used for the upcoming bookings; H-04 and H-05 are not in this list.
        var bireyselHatlar = new[] { "H-01", "H-02", "H-03", "H-06", "H-07", "T-01", "HV-1" };
        for (var ofset = 0; ofset <= 7; ofset++)
        {
            var gun = Gun(v, ofset);
            // Today always gets 3 bookings; later days get Demo.Sayi(1, 4).
            var adet = ofset == 0 ? 3 : (int)Demo.Sayi(1, 4);
            for (var i = 0; i < adet; i++)
            {
                // Lines rotate by (ofset * 3 + i) % 7, so day 1 uses positions 3, 4 and 5: H-06,
                // H-07 and T-01.
                var hat = bireyselHatlar[(ofset * 3 + i) % bireyselHatlar.Length];
                // Today: now rounded down to a half hour, plus 60, plus 60 for each earlier
                // booking, at most 22:00. At 14:10 (850) the first starts at 840 + 60 = 900, which
                // is 15:00. Other days use Demo.Sayi(20, 36) * 30, from 600 to 1080 at the bounds.
                var bas = ofset == 0
                    ? Math.Min(22 * 60, (int)(Saat.Simdi - Saat.Bugun).TotalMinutes / 30 * 30 + 60 + i * 60)
                    : (int)Demo.Sayi(20, 36) * 30;
                if (bas + 60 >= 24 * 60) continue;
                var kayitli = Demo.Olasilik(65);
                // A registered booking draws from the adults other than KaraListeAday. An
                // unregistered one stores a contact name and phone instead of atici_id.
                var atici = kayitli ? Demo.Sec(v.Aticilar.Where(a => !v.Kucukler.Contains(a) && a != v.KaraListeAday).ToList()) : 0L;
                // Group size: 2 to 4 on trap, 1 to 2 on the shared lines H-06 and H-07, and 1
                // elsewhere.
                var kisi = hat == "T-01" ? (int)Demo.Sayi(2, 4) : hat is "H-06" or "H-07" ? (int)Demo.Sayi(1, 2) : 1;
                // The trap slot lasts 90 minutes and the others 60. kapora is 250 for a registered
                // shooter with gelmedi_sayisi of 2 or more, and otherwise 150 or 0 by draw. Status
                // is onayli or talep by draw.
                Dene(app, () => app.Kaydet("rezervasyon", new Kayit
                {
                    ["tarih"] = gun, ["baslangic_saati"] = Pk.SaatMetni(bas), ["bitis_saati"] = Pk.SaatMetni(bas + (hat == "T-01" ? 90 : 60)),
                    ["hat_id"] = v.Hat[hat], ["atici_id"] = kayitli ? atici : null,
                    ["iletisim_adi"] = kayitli ? null : Demo.AdSoyad(), ["telefon"] = kayitli ? null : Demo.Telefon(),
                    ["kisi_sayisi"] = kisi, ["kaynak"] = Demo.Sec(["telefon", "whatsapp", "web", "yuzyuze"]),
                    ["egitmen_talebi"] = Demo.Olasilik(25) ? 1 : 0, ["kiralik_silah_talebi"] = Demo.Olasilik(55) ? 1 : 0,
                    ["kapora"] = kayitli && app.Bul("atici", atici)!.Tam("gelmedi_sayisi") >= 2 ? 250 : Demo.Olasilik(20) ? 150 : 0,
                    ["durum"] = Demo.Olasilik(80) ? "onayli" : "talep",
                }));
            }
        }

        // altı gün sonrası için kurum grubu talepleri
        var kurumGun = Gun(v, 6);
        // Three institution requests on day +6 on H-04, at 14:00, 15:00 and 16:00, all left as
        // talep.
        for (var i = 0; i < 3; i++)
        {
            var bas = 14 * 60 + i * 60;
            Dene(app, () => app.Kaydet("rezervasyon", new Kayit
            {
                ["tarih"] = kurumGun, ["baslangic_saati"] = Pk.SaatMetni(bas), ["bitis_saati"] = Pk.SaatMetni(bas + 60), ["hat_id"] = v.Hat["H-04"],
                ["iletisim_adi"] = "Kalkan Koruma — " + (i + 1) + ". grup", ["telefon"] = Demo.SabitTelefon("312"), ["kisi_sayisi"] = 1,
                ["kaynak"] = "kurum", ["kiralik_silah_talebi"] = 1, ["durum"] = "talep", ["notlar"] = "Yıllık atış öncesi tatbikat.",
            }));
        }
    }

    /// <summary>
    /// Scripted incidents and maintenance by day offset; a day without a case does nothing.
    /// </summary>
    private static void Gunluk(Uygulama app, Veri v, int d)
    {
        var gun = Gun(v, d);
        switch (d)
        {
            case -21: // ruger arızası, hat 7
                // Incident on v.Silahlar[7], closed with kapanis_tarihi -18, the day Bakim records
                // its repair.
                Olay(app, gun, 20 * 60 + 15, new Kayit
                {
                    ["tarih_saat"] = gun + " 20:15:00", ["olay_turu"] = "silah_ariza_tutukluk", ["agirlik"] = "orta", ["silah_id"] = v.Silahlar[7], ["hat_id"] = v.Hat["H-07"],
                    ["aciklama"] = "Ruger 10/22'de art arda çift tutukluk; kovan atılmadı. Silah hattan alındı, atıcıya yedek silah verildi.",
                    ["alinan_onlem"] = "Silah arızalı olarak kiralamaya kapatıldı, servis bakımına yönlendirildi.", ["durum"] = "kapandi", ["kapanis_tarihi"] = Gun(v, -18),
                }); break;
            // Repairs weapon 7 at a cost of 850 with parts replaced. Day -20 cleans weapon 2, and
            // day -8 services weapon 12, the one saved as bakimda.
            case -18: Bakim(app, v, gun, 7, "ariza_onarim", "Ateşleme iğnesi ve çıkarıcı yayı değiştirildi, atış testi yapıldı.", "Ateşleme iğnesi, çıkarıcı yayı", 850); break;
            case -20: Bakim(app, v, gun, 2, "temizlik", "Namlu ve mekanizma temizliği, yağlama.", null, 120); break;

            case -8: Bakim(app, v, gun, 12, "yetkili_servis", "Yetkili serviste periyodik bakım: yay seti, tetik grubu kontrolü, atış testi.", "Yay seti", 1800); break;
            case -13: // uyarıya rağmen devam ediyor, artık kara listeye
            {
                // Looks up one session of KaraListeAday on this day. It exists only if the day's
                // random draws picked that shooter; otherwise the incident has no session and uses
                // H-02.
                var s = app.Db.Satir("SELECT `id`, `hat_id` FROM `atis_seans` WHERE `atici_id` = ? AND `tarih` = ? LIMIT 1", v.KaraListeAday, gun);
                // The incident carries kara_listeye_alindi = 1. Sec skips any shooter whose
                // kara_liste flag is set.
                Olay(app, gun, 18 * 60 + 50, new Kayit
                {
                    ["tarih_saat"] = gun + " 18:50:00", ["olay_turu"] = "guvenlik_kurali_ihlali", ["agirlik"] = "yuksek", ["atici_id"] = v.KaraListeAday,
                    ["atis_seans_id"] = s?["id"], ["hat_id"] = s?["hat_id"] ?? v.Hat["H-02"],
                    ["aciklama"] = "Atıcı ateşkes komutuna uymadı, dolu silahla namluyu yan kabine çevirdi; uyarıya rağmen davranışını tekrarladı.",
                    ["alinan_onlem"] = "Atış durduruldu, silah teslim alındı, atıcı tesisten çıkarıldı ve kara listeye alındı.",
                    ["kara_listeye_alindi"] = 1, ["durum"] = "kapandi", ["kapanis_tarihi"] = gun,
                }); break;
            }

            case -7:
                // A routine inspection, closed on the same day with no notification flag.
                Olay(app, gun, 14 * 60, new Kayit
                {
                    ["tarih_saat"] = gun + " 14:00:00", ["olay_turu"] = "kolluk_denetimi", ["agirlik"] = "dusuk",
                    ["kolluk_bildirimi"] = 0,
                    ["aciklama"] = "İl Emniyet Müdürlüğü Silah Ruhsat Şube denetimi: silah ve çap defterleri, son 30 günün merkezi kayıt dökümleri ve gün sonu tutanakları incelendi.",
                    ["alinan_onlem"] = "Eksik bulunmadı; ortam ölçümü raporunun yenilenmesi istendi.", ["durum"] = "kapandi", ["kapanis_tarihi"] = gun,
                }); break;

            case -4:
                // Left acik, like the -2 item, so both show as open incidents in the demo.
                Olay(app, gun, 17 * 60 + 40, new Kayit
                {
                    ["tarih_saat"] = gun + " 17:40:00", ["olay_turu"] = "kaza_yaralanma", ["agirlik"] = "orta", ["hat_id"] = v.Hat["H-06"],
                    ["aciklama"] = "Yan kabinden sıçrayan boş kovan atıcının kaşında küçük kesiğe neden oldu; ilk yardım uygulandı, sağlık kuruluşuna gerek görülmedi.",
                    ["alinan_onlem"] = "Kabinler arası kovan perdesinin yüksekliği kontrol ediliyor.", ["durum"] = "acik",
                }); break;

            case -2:
                Olay(app, gun, 19 * 60, new Kayit
                {
                    ["tarih_saat"] = gun + " 19:00:00", ["olay_turu"] = "kayip_bulunan", ["agirlik"] = "dusuk", ["hat_id"] = v.Hat["H-04"],
                    ["aciklama"] = "Kabin 4'te unutulan şarjör çantası (boş) emanete alındı; sahibine ulaşılmaya çalışılıyor.", ["durum"] = "acik",
                }); break;
        }
    }

    /// <summary>
    /// silahSira is a position in v.Silahlar. At 09:30 the weapon is read and its maintenance lines
    /// are copied without silah_id. A new line is then appended with the weapon's toplam_atis as
    /// the counter, the cost, and the ali staff id.
    /// </summary>
    private static void Bakim(Uygulama app, Veri v, string gun, int silahSira, string tur, string islem, string? parca, decimal maliyet)
    {
        var id = v.Silahlar[silahSira];
        Kayit s;
        List<Kayit> kalemler;
        using (An(gun, 9 * 60 + 30))
        {
            s = app.Bul("silah", id)!;
            kalemler = app.Kalemler("silah", id).Select(k => { var c = k.Kopya(); c.Remove("silah_id"); return c; }).ToList();
            // The full line set, old lines plus the new one, is saved with the weapon's current
            // durum just read.
            kalemler.Add(new Kayit
            {
                ["tarih"] = gun, ["bakim_turu"] = tur, ["sayac_degeri"] = s.Tam("toplam_atis"), ["yapilan_islem"] = islem,
                ["degisen_parca"] = parca, ["maliyet"] = maliyet, ["yapan_id"] = v.Personel["ali"],
            });
            // silahın durumu korunarak bakım kaydı eklenir
            Pk.IcIcinde(() => Dene(app, () => app.Kaydet("silah", new Kayit { ["durum"] = s.Metin("durum") }, id, kalemler)));
        }
    }

    /// <summary>
    /// Saves one incident with the clock at dk of gun. The callers write tarih_saat separately, and
    /// in every call here it matches dk: 20 * 60 + 15 is 20:15.
    /// </summary>
    private static void Olay(Uygulama app, string gun, int dk, Kayit veri)
    {
        using (An(gun, dk))
            Dene(app, () => app.Kaydet("olay", veri));
    }
}
