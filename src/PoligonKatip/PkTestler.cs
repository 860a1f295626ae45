/*
 * Registers behavior tests for a shooting range management module. Kaydet hands a Davranis to four
 * group methods, and each one adds named cases with d.Test that receive an Uygulama. The helpers
 * at the top build fixtures through app.Kaydet, so they pass through the same validation the tests
 * probe: shooters with a random valid TCKN, lanes, rental guns, cartridge products with opening
 * stock, licensed own guns, and sessions with rental and cartridge lines. Engellendi turns a
 * thrown Hata into true, which is how a refused operation is asserted. RolIle swaps the logged-in
 * user for one block. Several cases rely on seeded sample data: named staff, package codes and a
 * day closed three days back.
 */
using CY.Veri;

namespace PoligonKatip;

/// <summary>Poligon yönetim platformu davranış testleri.</summary>
public static class PkTestler
{
    /// <summary>
    /// Returns true only when fn throws Hata. Any other exception type propagates and fails the
    /// test, and a normal return gives false, so the tests use !Engellendi(...) to assert that an
    /// operation was accepted.
    /// </summary>
    private static bool Engellendi(Action fn)
    {
        try { fn(); }
        catch (Hata) { return true; }
        return false;
    }

    /// <summary>
    /// Appends the first six hex characters of a fresh GUID in upper case, for example "TH" plus
    /// "3F9A0C". Repeated fixtures therefore get distinct codes for fields such as hat_no, seri_no,
    /// kod and lot_no.
    /// </summary>
    private static string Benzersiz(string on) =>
        on + Guid.NewGuid().ToString("N")[..6].ToUpperInvariant();

    /// <summary>
    /// Returns the id of the lowest-id row whose column equals the value. Only the value is bound
    /// as a parameter; the table and column names are pasted into the SQL text, so callers pass
    /// fixed identifiers from this class.
    /// </summary>
    private static long Id(Uygulama app, string tablo, string alan, string deger) =>
        app.Db.DegerTam($"SELECT `id` FROM `{tablo}` WHERE `{alan}` = ? ORDER BY `id` LIMIT 1", deger);

    /// <summary>
    /// Tests use the result as a "tarih" value for sessions and compare it against
    /// gunluk_kapanis.tarih, so it must match the stored date format.
    /// </summary>
    private static string GunOnce(int n) => Pk.GunOnce(n);

    /// <summary>Örnek verideki ilk yönetici kullanıcı.</summary>
    private static Kayit Yonetici(Uygulama app) =>
        app.Db.Satir("SELECT * FROM sistem_kullanici WHERE rol = 'yonetici' ORDER BY id LIMIT 1")!;

    /// <summary>Örnek veriden o rolde bir kullanıcıyla oturum açıp gövdeyi çalıştırır; bitince yönetici oturumu geri açılır.</summary>
    private static void RolIle(Uygulama app, string rol, Action fn)
    {
        // Takes the lowest-id user holding the role. Dogrula fails the test here if the sample
        // data has no such user, before any session switch happens.
        var k = app.Db.Satir("SELECT * FROM sistem_kullanici WHERE rol = ? ORDER BY id LIMIT 1", rol);
        app.Dogrula(k is not null, $"Demo {rol} kullanıcısı bulunamadı.");
        // The administrator is read before the switch, and finally reopens that administrator
        // rather than whoever was logged in before. A nested RolIle therefore returns to the
        // administrator, not to the outer role.
        var once = Yonetici(app);
        app.Kimlik.OturumAc(k!);
        // The finally block also runs when fn throws, for example on a failed assertion, so later
        // tests still start as the administrator.
        try { fn(); }
        finally { app.Kimlik.OturumAc(once); }
    }

    /// <summary>Algoritmaya uyan rastgele bir TCKN üretir.</summary>
    private static string Tckn()
    {
        // Seeded from a GUID hash rather than the clock, so instances created in quick succession
        // still produce different sequences.
        var rnd = new Random(Guid.NewGuid().GetHashCode());
        int[] d;
        // Generates candidates until Tr.TcknGecerli accepts one, so any rule it checks beyond the
        // two check digits is covered by retrying.
        do
        {
            d = new int[11];
            // The first digit is drawn from 1 to 9, since a TCKN never starts with zero.
            d[0] = rnd.Next(1, 10);
            for (var i = 1; i < 9; i++) d[i] = rnd.Next(0, 10);
            // t1 sums the 1st, 3rd, 5th, 7th and 9th digits (indexes 0, 2, 4, 6, 8) and t2 sums
            // the 2nd, 4th, 6th and 8th.
            int t1 = d[0] + d[2] + d[4] + d[6] + d[8], t2 = d[1] + d[3] + d[5] + d[7];
            // Tenth digit = (7·t1 − t2) mod 10. Adding 10 and taking mod 10 again turns a negative
            // remainder into 0..9. For the digits 1 to 9: t1 = 25, t2 = 20, and 175 − 20 = 155
            // gives 5.
            d[9] = ((t1 * 7 - t2) % 10 + 10) % 10;
            // Eleventh digit = sum of the first ten mod 10. Continuing the example, 45 + 5 = 50
            // gives 0, so the number is 12345678950.
            d[10] = d.Take(10).Sum() % 10;
        }
        while (!Tr.TcknGecerli(string.Concat(d.Select(x => x.ToString(Pk.Inv)))));
        // Rebuilds the same eleven-character string that was validated in the loop condition.
        return string.Concat(d.Select(x => x.ToString(Pk.Inv)));
    }

    /// <summary>
    /// Creates an individual Turkish-national shooter and returns the new id. The birth date is yas
    /// years and 10 more days back, so the birthday has already passed and the age is exactly yas.
    /// The KVKK notice and the waiver are dated five days ago, which keeps both valid for the
    /// session checks.
    /// </summary>
    private static long Atici(Uygulama app, int yas = 30, Action<Kayit>? ayar = null)
    {
        var kayit = new Kayit
        {
            ["uyruk"] = "tc",
            ["tckn"] = Tckn(),
            ["ad"] = "Test",
            ["soyad"] = Benzersiz("Atıcı"),
            ["dogum_tarihi"] = Saat.Bugun.AddYears(-yas).AddDays(-10).ToString("yyyy-MM-dd", Pk.Inv),
            ["telefon"] = "05321234567",
            ["atici_turu"] = "bireysel",
            ["kvkk_aydinlatma_tarihi"] = Tr.TarihEkle(Tr.Bugun(), -5, "day"),
            ["feragat_imza_tarihi"] = Tr.TarihEkle(Tr.Bugun(), -5, "day"),
        };
        // ayar runs after all defaults are set, so a test can overwrite or null any field (tckn,
        // uyruk, KVKK date) to isolate one validation rule.
        ayar?.Invoke(kayit);
        return app.Kaydet("atici", kayit);
    }

    /// <summary>
    /// Creates an active lane. The ucret value goes into saatlik_ucret for the "saatlik" model or
    /// into seans_ucreti for "seans", and the other column stays null. With the defaults, a 600 per
    /// hour lane takes the three listed calibers and 10 people.
    /// </summary>
    private static long Hat(Uygulama app, string caplar = "9x19,22lr,380acp", string tip = "tabanca",
        int kapasite = 10, string model = "saatlik", decimal ucret = 600m) =>
        app.Kaydet("hat", new Kayit
        {
            ["hat_no"] = Benzersiz("TH"),
            ["ad"] = "Test hattı",
            ["hat_tipi"] = tip,
            ["kisi_kapasitesi"] = kapasite,
            ["izinli_caplar"] = caplar,
            ["ucret_modeli"] = model,
            ["saatlik_ucret"] = model == "saatlik" ? ucret : null,
            ["seans_ucreti"] = model == "seans" ? ucret : null,
            ["durum"] = "aktif",
        });

    /// <summary>
    /// Creates a rental gun in "depoda". baslangic is the starting shot counter, sonBakim the
    /// counter at the last maintenance and periyot the shot interval. Tests push baslangic −
    /// sonBakim above periyot (for example 5000 − 0 &gt; 2000) to get a gun that starts as
    /// "bakim_gerekli". The day-based interval is fixed at 90 and the last maintenance is dated
    /// today.
    /// </summary>
    private static long Silah(Uygulama app, string cap = "9x19", string tip = "tabanca",
        int baslangic = 0, int periyot = 2000, int sonBakim = 0) =>
        app.Kaydet("silah", new Kayit
        {
            ["seri_no"] = Benzersiz("TS"),
            ["silah_tipi"] = tip,
            ["marka"] = "Test",
            ["model"] = "M1",
            ["cap"] = cap,
            ["kiralanabilir"] = 1,
            ["kiralama_ucreti"] = 300,
            ["baslangic_sayaci"] = baslangic,
            ["son_bakim_sayaci"] = sonBakim,
            ["son_bakim_tarihi"] = Tr.Bugun(),
            ["bakim_periyot_atis"] = periyot,
            ["bakim_periyot_gun"] = 90,
            ["durum"] = "depoda",
        });

    /// <summary>
    /// Creates a cartridge product sold in boxes of 50 with purchase price 10 and sale price fiyat,
    /// and returns the product id.
    /// </summary>
    private static long Fisek(Uygulama app, string cap = "9x19", int stok = 5000, decimal fiyat = 20m)
    {
        var id = app.Kaydet("urun", new Kayit
        {
            ["kod"] = Benzersiz("TF"),
            ["ad"] = "Test fişeği " + cap,
            ["tur"] = "fisek",
            ["cap"] = cap,
            ["kutu_adet"] = 50,
            ["alis_fiyati"] = 10,
            ["satis_fiyati"] = fiyat,
            ["aktif"] = 1,
        });
        // When stok > 0, an approved purchase movement with one lot brings the product to that
        // stock. With stok 0 the product has no movement, so a test can add its own lots (the FIFO
        // test does this).
        if (stok > 0)
            app.Kaydet("stok_hareket", new Kayit
            {
                ["tarih"] = Tr.Bugun(),
                ["hareket_turu"] = "alis",
                ["tedarikci"] = "Test Tedarik",
                ["yonetici_onayi"] = 1,
            }, new[] { new Kayit { ["urun_id"] = id, ["lot_no"] = Benzersiz("L"), ["adet"] = stok, ["birim_fiyat"] = 10 } });
        return id;
    }

    /// <summary>
    /// Looks up a seeded staff member by full name. The tests treat this person as the instructor
    /// with a valid certificate.
    /// </summary>
    private static long Egitmen(Uygulama app) => Id(app, "personel", "ad_soyad", "Ufuk Aksoy");

    /// <summary>
    /// Opens a session in "acik" state dated today unless tarih is given. Positional calls in the
    /// tests follow this order: kaynak, aticiSilah, egitmen, uyelik, kurum, tarih, onay. onay false
    /// stores guvenlik_kontrol_onay = 0.
    /// </summary>
    private static long Seans(Uygulama app, long atici, long hat,
        long? silah = null, long? fisek = null, long adet = 50, string? kaynak = null,
        long? aticiSilah = null, long? egitmen = null, long? uyelik = null, long? kurum = null,
        string? tarih = null, bool onay = true, string giris = "10:00")
    {
        // Only the rental line and the range-cartridge line are built here. Any lane fee line seen
        // later is added by the save itself.
        var kalemler = new List<Kayit>();
        if (silah is { } sl)
        {
            kalemler.Add(new Kayit { ["kalem_turu"] = "silah_kirasi", ["silah_id"] = sl, ["miktar"] = 1 });
            _ = app.Bul("silah", sl).Metin("cap");
        }
        if (fisek is { } fs)
        {
            // The cartridge line copies the product's caliber and sale price. silah_id ties it to
            // the rental gun and is null when only an own gun is used.
            var u = app.Bul("urun", fs);
            kalemler.Add(new Kayit
            {
                ["kalem_turu"] = "poligon_fisegi",
                ["urun_id"] = fs,
                ["cap"] = u["cap"],
                ["silah_id"] = silah,
                ["satin_alinan_adet"] = adet,
                ["iade_adet"] = 0,
                ["disari_cikan_adet"] = 0,
                ["birim_fiyat"] = u.Ondalik("satis_fiyati"),
                ["kdv_orani"] = 20,
            });
        }
        // A null id means insert, and kalemler become the session's child lines. Without an
        // explicit kaynak, silah_kaynagi is derived as follows: no own gun gives "kiralik", an own
        // gun with no rental gives "kendi", and both give "her_ikisi".
        return app.Kaydet("atis_seans", new Kayit
        {
            ["tarih"] = tarih ?? Tr.Bugun(),
            ["giris_saati"] = giris,
            ["atici_id"] = atici,
            ["hat_id"] = hat,
            ["silah_kaynagi"] = kaynak ?? (aticiSilah is null ? "kiralik" : silah is null ? "kendi" : "her_ikisi"),
            ["atici_silah_id"] = aticiSilah,
            ["egitmen_id"] = egitmen,
            ["uyelik_id"] = uyelik,
            ["kurum_id"] = kurum,
            ["guvenlik_kontrol_onay"] = onay ? 1 : 0,
            ["durum"] = "acik",
        }, null, kalemler);
    }

    /// <summary>
    /// Closes a session in three saves: lines and exit time, then a cash payment for the remainder,
    /// then the "kapali" status. Splitting it this way lets the status change see a paid session.
    /// </summary>
    private static void Kapat(Uygulama app, long seans, string cikis = "11:00", long iade = 0, bool tahsil = true)
    {
        // Re-reads the current lines and sends the whole set back with the parent id. Each copy
        // drops seans_id, and only the return count changes.
        var kalemler = app.Kalemler("atis_seans", seans)
            .Select(k =>
            {
                var kopya = k.Kopya();
                kopya.Remove("seans_id");
                // Lines whose kaynak is "uyelik" or "kurs" keep their stored iade_adet. Only plain
                // range-cartridge lines get the requested return count.
                if (kopya.Metin("kalem_turu") == "poligon_fisegi" && kopya.Metin("kaynak") is not ("uyelik" or "kurs"))
                    kopya["iade_adet"] = iade;
                return kopya;
            }).ToList();
        // Saving the exit time first makes the record carry a computed kalan, which the payment
        // decision below reads.
        app.Kaydet("atis_seans", new Kayit { ["cikis_saati"] = cikis }, seans, kalemler);
        var bas = app.Bul("atis_seans", seans);
        // Skips the payment when tahsil is false, when the payment state is "cari" (institution
        // account) or when nothing remains to pay.
        if (tahsil && bas.Metin("odeme_durumu") != "cari" && bas.Ondalik("kalan") > 0)
            app.Kaydet("tahsilat", new Kayit
            {
                ["kaynak"] = "seans",
                ["atis_seans_id"] = seans,
                ["tutar"] = bas.Ondalik("kalan"),
                ["odeme_yontemi"] = "nakit",
                ["tarih"] = Pk.Gun(bas["tarih"]) + " 12:00:00",
            });
        app.Kaydet("atis_seans", new Kayit { ["durum"] = "kapali" }, seans);
    }

    /// <summary>
    /// Registers an own licensed gun for the shooter. The licence ends bitisGun days from today, so
    /// a negative value gives an already expired licence and a small positive one a licence close
    /// to its end.
    /// </summary>
    private static long AticiSilahi(Uygulama app, long atici, string cap = "9x19", string tur = "tasima", int bitisGun = 400) =>
        app.Kaydet("atici_silah", new Kayit
        {
            ["atici_id"] = atici,
            ["ruhsat_no"] = Benzersiz("R"),
            ["ruhsat_turu"] = tur,
            ["ruhsat_bitis"] = Tr.TarihEkle(Tr.Bugun(), bitisGun, "day"),
            ["silah_tipi"] = "tabanca",
            ["marka"] = "Glock",
            ["model"] = "19",
            ["seri_no"] = Benzersiz("AS"),
            ["cap"] = cap,
            ["aktif"] = 1,
        });

    /// <summary>
    /// Allows a difference of 0.01 so amounts rounded to two decimals compare equal.
    /// </summary>
    private static bool Yakin(decimal a, decimal b) => Math.Abs(a - b) <= 0.01m;

    /// <summary>
    /// Calls the four group methods in order: person, session, closing, commercial.
    /// </summary>
    public static void Kaydet(Davranis d)
    {
        KisiTestleri(d);
        SeansTestleri(d);
        KapanisTestleri(d);
        TicariTestler(d);
    }

    // --------------------------------------------------------------------- kişi

    private static void KisiTestleri(Davranis d)
    {
        // "12345678901" fails the tenth-digit check: for the digits 1 to 9 the tenth digit must be
        // 5, not 0.
        d.Test("Atıcı kimliği: TCKN algoritması, yabancıda pasaport ve tek kart kuralı", app =>
        {
            app.Dogrula(Engellendi(() => Atici(app, 30, k => k["tckn"] = "12345678901")),
                "Algoritmaya uymayan TCKN reddedilmeli.");
            app.Dogrula(Engellendi(() => Atici(app, 30, k => { k["uyruk"] = "yabanci"; k["tckn"] = null; k["pasaport_no"] = null; })),
                "Yabancı uyrukluda pasaport no zorunlu olmalı.");
            var tc = Tckn();
            // The same tc value is reused in the next attempt, so that attempt can only fail on
            // the one-card-per-TCKN rule.
            var a = Atici(app, 30, k => k["tckn"] = tc);
            app.Dogrula(a > 0, "Geçerli TCKN ile kayıt açılmalı.");
            app.Dogrula(Engellendi(() => Atici(app, 30, k => k["tckn"] = tc)),
                "Aynı TCKN ile ikinci kart açılamamalı.");
            var pas = Benzersiz("P");
            // The passport number is sent in lower case. The assertion expects it stored in upper
            // case with tckn still null.
            var b = Atici(app, 30, k => { k["uyruk"] = "yabanci"; k["tckn"] = null; k["pasaport_no"] = pas.ToLowerInvariant(); });
            app.Dogrula(app.Bul("atici", b).Metin("pasaport_no") == pas.ToUpperInvariant() && app.Bul("atici", b)["tckn"] is null,
                "Pasaport no büyük harfe çevrilmeli, TCKN boş kalmalı.");
            // atici_no is not supplied by the fixture, so the save must assign it with the ATC-
            // prefix.
            app.Dogrula(app.Bul("atici", a).Metin("atici_no").StartsWith("ATC-", StringComparison.Ordinal), "Atıcı no ATC- önekiyle verilmeli.");
        });

        // Blacklisting paths: by role, by reason, by direct flag and by an incident record.
        d.Test("Kara listedeki atıcıya seans açılamaz; olay kaydı kara listeye alır", app =>
        {
            var hat = Hat(app);
            var silah = Silah(app);
            var fisek = Fisek(app);
            var a = Atici(app);
            // The reception role should be refused even with a reason, so shooter a is still not
            // blacklisted after this block.
            RolIle(app, "resepsiyon", () =>
            {
                app.Dogrula(Engellendi(() => app.Kaydet("atici", new Kayit { ["kara_liste"] = 1, ["kara_liste_nedeni"] = "Deneme" }, a)),
                    "Resepsiyon kara listeye alamamalı.");
            });
            // Running as administrator, the blacklist flag alone is refused because no reason is
            // given.
            app.Dogrula(Engellendi(() => app.Kaydet("atici", new Kayit { ["kara_liste"] = 1 }, a)),
                "Kara liste nedeni zorunlu olmalı.");
            app.Kaydet("atici", new Kayit { ["kara_liste"] = 1, ["kara_liste_nedeni"] = "Güvenlik kuralı ihlali" }, a);

            // An instructor is passed so the unlicensed shooter passes supervision, which leaves
            // the blacklist as the only rule that can refuse the session.
            app.Dogrula(Engellendi(() => Seans(app, a, hat, silah, fisek, 50, null, null, Egitmen(app))),
                "Kara listedeki atıcıya seans açılmamalı.");

            var b = Atici(app);
            // An incident with kara_listeye_alindi = 1 should blacklist shooter b. The test
            // expects the stored reason to contain "Olay".
            app.Kaydet("olay", new Kayit
            {
                ["olay_turu"] = "guvenlik_kurali_ihlali",
                ["agirlik"] = "yuksek",
                ["atici_id"] = b,
                ["aciklama"] = "Ateşkes komutuna uymadı.",
                ["kara_listeye_alindi"] = 1,
            });
            var bk = app.Bul("atici", b);
            app.Dogrula(bk.Bool("kara_liste") && bk.Metin("kara_liste_nedeni").Contains("Olay", StringComparison.Ordinal),
                "Olay kaydı atıcıyı nedeniyle kara listeye almalı.");

            // The shooting supervisor may write incidents (see the role test below) but not with
            // the blacklist flag set.
            RolIle(app, "atis_sorumlusu", () =>
            {
                app.Dogrula(Engellendi(() => app.Kaydet("olay", new Kayit
                {
                    ["olay_turu"] = "diger",
                    ["agirlik"] = "orta",
                    ["atici_id"] = a,
                    ["aciklama"] = "x",
                    ["kara_listeye_alindi"] = 1,
                })), "Kara listeye almayı yalnız yönetici yapabilmeli.");
            });
        });

        // Each refused case breaks exactly one condition while keeping the instructor, the rental
        // gun and the cartridges valid.
        d.Test("Güvenlik kontrol listesi: KVKK, feragat geçerliliği ve onay olmadan seans açılmaz", app =>
        {
            var hat = Hat(app);
            var silah = Silah(app);
            var fisek = Fisek(app);
            var e = Egitmen(app);

            var kvkksiz = Atici(app, 30, k => k["kvkk_aydinlatma_tarihi"] = null);
            app.Dogrula(Engellendi(() => Seans(app, kvkksiz, hat, silah, fisek, 50, null, null, e)),
                "KVKK aydınlatması olmayan atıcıya seans açılmamalı.");

            // A waiver signed 400 days ago is expected to be expired under the validity setting,
            // which is read with a default of 365 further down.
            var eskiFeragat = Atici(app, 30, k => k["feragat_imza_tarihi"] = Tr.TarihEkle(Tr.Bugun(), -400, "day"));
            app.Dogrula(Engellendi(() => Seans(app, eskiFeragat, hat, silah, fisek, 50, null, null, e)),
                "Süresi dolmuş feragatnameyle seans açılmamalı.");

            var a = Atici(app);
            // The last argument false clears the safety checklist confirmation.
            app.Dogrula(Engellendi(() => Seans(app, a, hat, silah, fisek, 50, null, null, e, null, null, null, false)),
                "Kontrol onayı işaretlenmeden seans açılmamalı.");

            var id = Seans(app, a, hat, silah, fisek, 50, null, null, e);
            var bas = app.Bul("atis_seans", id);
            // Expected format: ATS-, today's date without dashes, a dash, then a sequence number.
            app.Dogrula(bas.Metin("seans_no").StartsWith("ATS-" + Tr.Bugun().Replace("-", "") + "-", StringComparison.Ordinal),
                "Seans no ATS-YYYYAAGG-sıra biçiminde olmalı: " + bas.Metin("seans_no"));
            app.Dogrula(bas.Metin("merkezi_kayit_durumu") == "bekliyor", "Yeni seansın merkezi kayıt durumu 'bekliyor' olmalı.");
            app.Dogrula(app.Bul("silah", silah).Metin("durum") == "kullanimda", "Kiralanan silah 'kullanımda' olmalı.");
            // The expected value is signing date + validity − 1. The signing date is five days
            // ago, so this is today + validity − 6; with 365 days, today + 359.
            var n = app.Bul("atici", a).Metin("feragat_bitis");
            app.Dogrula(n == Tr.TarihEkle(Tr.Bugun(), (int)app.SektorAyarTam("feragat_gecerlilik_gun", 365) - 6, "day"),
                "Feragat geçerlilik sonu imza + süre − 1 olmalı: " + n);
        });

        // Age limits are checked against lane and gun type.
        d.Test("Yaş sınırı: ateşli silahta 18, havalıda 12 ve 18 altına veli izni", app =>
        {
            var hat = Hat(app);
            var silah = Silah(app);
            var fisek = Fisek(app);
            var e = Egitmen(app);

            // A 16-year-old is refused on the firearm lane even with an instructor.
            var genc = Atici(app, 16);
            app.Dogrula(Engellendi(() => Seans(app, genc, hat, silah, fisek, 50, null, null, e)),
                "16 yaşındaki atıcı ateşli silahla atış yapamamalı.");
            // Air lane, air gun and pellets (2000 in stock at 0.6) for the under-18 cases.
            var havaliHat = Hat(app, "45havali,55havali", "havali");
            var havali = Silah(app, "45havali", "havali");
            var diabolo = Fisek(app, "45havali", 2000, 0.6m);
            app.Dogrula(Engellendi(() => Seans(app, genc, havaliHat, havali, diabolo, 100, null, null, e)),
                "Veli izni olmadan 18 yaş altı havalı silah atışı yapılamamalı.");
            // Adding a guardian name and consent date turns the same refused shooter into an
            // allowed one for air guns.
            app.Kaydet("atici", new Kayit { ["veli_adi"] = "Test Veli", ["veli_izin_tarihi"] = Tr.Bugun() }, genc);
            var id = Seans(app, genc, havaliHat, havali, diabolo, 100, null, null, e);
            app.Dogrula(id > 0, "Veli izinli 16 yaşındaki atıcı havalı silahla seans açabilmeli.");
            var cocuk = Atici(app, 10, k => { k["veli_adi"] = "Veli"; k["veli_izin_tarihi"] = Tr.Bugun(); });
            // A new air gun is created because the first one is held by the open session opened
            // just above. The 10-year-old is refused despite guardian consent.
            app.Dogrula(Engellendi(() => Seans(app, cocuk, havaliHat, Silah(app, "45havali", "havali"), diabolo, 100, null, null, e)),
                "12 yaş altı havalı silahla da atış yapamamalı.");
        });

        // Own-gun sessions are opened with no rental gun and no instructor, so silah_kaynagi
        // derives to "kendi".
        d.Test("Kendi silahında ruhsat süresi, sahibi ve kabul edilen ruhsat türü denetlenir", app =>
        {
            var hat = Hat(app);
            var fisek = Fisek(app);
            var a = Atici(app);
            // The licence ended three days ago.
            var bitmis = AticiSilahi(app, a, "9x19", "tasima", -3);
            app.Dogrula(Engellendi(() => Seans(app, a, hat, null, fisek, 50, null, bitmis)),
                "Ruhsatı bitmiş silahla seans açılmamalı.");
            var digerTur = AticiSilahi(app, a, "9x19", "diger");
            app.Dogrula(Engellendi(() => Seans(app, a, hat, null, fisek, 50, null, digerTur)),
                "Kabul edilmeyen ruhsat türüyle seans açılmamalı.");
            // The licence is valid but registered to another shooter.
            var baska = AticiSilahi(app, Atici(app), "9x19", "tasima");
            app.Dogrula(Engellendi(() => Seans(app, a, hat, null, fisek, 50, null, baska)),
                "Başka atıcının silahıyla seans açılmamalı.");
            // A licence ending in 20 days should be accepted with a warning. GuvenlikKontrol
            // returns checklist items, and the test expects the "Ruhsat" item to be both passed
            // and flagged.
            var b = AticiSilahi(app, a, "9x19", "tasima", 20);
            var id = Seans(app, a, hat, null, fisek, 50, null, b);
            app.Dogrula(id > 0, "Geçerli ruhsatlı kendi silahıyla seans açılmalı (eğitmen gerekmez).");
            var madde = Pk.GuvenlikKontrol(app, app.Bul("atici", a), app.Bul("atis_seans", id), app.Kalemler("atis_seans", id), id);
            app.Dogrula(madde.Any(m => m.Ad == "Ruhsat" && m.Tamam && m.Uyari),
                "30 gün içinde biten ruhsat uyarı olarak gösterilmeli.");
        });

        d.Test("Ruhsatsız atıcıda geçerli belgeli eğitmen zorunlu", app =>
        {
            var hat = Hat(app);
            var silah = Silah(app);
            var fisek = Fisek(app);
            var a = Atici(app);
            // Unlicensed shooter with a rental gun and no instructor.
            app.Dogrula(Engellendi(() => Seans(app, a, hat, silah, fisek)),
                "Ruhsatsız atıcı eğitmensiz kiralık silahla atış yapamamalı.");
            // A seeded staff member that the tests treat as holding an invalid certificate.
            var belgesiz = Id(app, "personel", "ad_soyad", "Hakan Yurt");
            app.Dogrula(Engellendi(() => Seans(app, a, hat, silah, fisek, 50, null, null, belgesiz)),
                "Belgesi geçersiz eğitmen gözetimi kabul edilmemeli.");
            app.Dogrula(Seans(app, a, hat, silah, fisek, 50, null, null, Egitmen(app)) > 0,
                "Geçerli belgeli eğitmenle seans açılmalı.");
            var b = Atici(app);
            // Registering any own licensed gun makes b count as licensed, even though the session
            // below uses a rental gun.
            AticiSilahi(app, b);
            // A new rental gun is needed because the previous one is held by the open session from
            // the line above.
            app.Dogrula(Seans(app, b, hat, Silah(app, "9x19", "tabanca"), fisek) > 0,
                "Ruhsatlı atıcı kiralık silahla eğitmensiz atış yapabilmeli.");
        });
    }

    // ------------------------------------------------------------------- seans

    private static void SeansTestleri(Davranis d)
    {
        // Caliber must match the gun, the lane and the product card.
        d.Test("Çap uyumu: silahın ve hattın çapına uymayan fişek reddedilir", app =>
        {
            var hat = Hat(app); // 9x19, 22lr, 380acp
            var silah = Silah(app, "9x19");
            var f22 = Fisek(app, "22lr");
            var f9 = Fisek(app, "9x19");
            var a = Atici(app);
            AticiSilahi(app, a);

            // A .22 LR cartridge on a 9×19 rental gun.
            app.Dogrula(Engellendi(() => Seans(app, a, hat, silah, f22)), ".22 LR fişek 9×19 silaha verilmemeli.");
            // The gun and the cartridge match each other, but the lane allows only 22lr.
            var hat22 = Hat(app, "22lr");
            app.Dogrula(Engellendi(() => Seans(app, a, hat22, Silah(app, "9x19"), f9)),
                "Hattın izinli çaplarında olmayan 9×19 fişek reddedilmeli.");
            // The line claims 9x19 while the product is 22lr. It is saved directly, bypassing
            // Seans, which would copy the product's caliber.
            var kalem = new Kayit { ["kalem_turu"] = "poligon_fisegi", ["urun_id"] = f22, ["cap"] = "9x19", ["silah_id"] = silah, ["satin_alinan_adet"] = 50, ["birim_fiyat"] = 8 };
            app.Dogrula(Engellendi(() => app.Kaydet("atis_seans", new Kayit
            {
                ["atici_id"] = a,
                ["hat_id"] = hat,
                ["silah_kaynagi"] = "kiralik",
                ["guvenlik_kontrol_onay"] = 1,
                ["durum"] = "acik",
            }, null, new[] { new Kayit { ["kalem_turu"] = "silah_kirasi", ["silah_id"] = silah, ["miktar"] = 1 }, kalem })),
                "Kalem çapı ürün kartının çapıyla uyuşmalı.");
            // silah is still free here because every earlier attempt with it was refused.
            app.Dogrula(Seans(app, a, hat, silah, f9) > 0, "Uyumlu çapla seans açılmalı.");
        });

        // Rental gun availability and the own-cartridge ban.
        d.Test("Kiralık silah: kullanımdaki ya da bakımı gelen silah kiralanamaz; kiralıkta kendi fişeği yasak", app =>
        {
            var hat = Hat(app);
            var fisek = Fisek(app);
            var silah = Silah(app);
            var a = Atici(app);
            AticiSilahi(app, a);
            // Shooter a's session stays open, so silah stays in use for the next attempt.
            Seans(app, a, hat, silah, fisek);

            var b = Atici(app);
            AticiSilahi(app, b);
            app.Dogrula(Engellendi(() => Seans(app, b, hat, silah, fisek)),
                "Açık seanstaki silah ikinci kez kiralanmamalı.");

            // Counter 5000 with the last maintenance at 0 and a 2000-shot interval means 5000
            // shots since maintenance, which is over the limit at creation.
            var bakimli = Silah(app, "9x19", "tabanca", 5000, 2000, 0);
            app.Dogrula(app.Bul("silah", bakimli).Metin("durum") == "bakim_gerekli",
                "Bakım eşiğini geçen silah 'bakım gerekli' olmalı.");
            app.Dogrula(Engellendi(() => Seans(app, b, hat, bakimli, fisek)),
                "Bakımı gelen silah kiralanmamalı.");

            var c = Atici(app);
            var cs = AticiSilahi(app, c);
            var temiz = Silah(app);
            // A "her_ikisi" session with an own-cartridge line tied to the rental gun, saved
            // directly so the helper's derived lines are not used.
            app.Dogrula(Engellendi(() => app.Kaydet("atis_seans", new Kayit
            {
                ["atici_id"] = c,
                ["hat_id"] = hat,
                ["silah_kaynagi"] = "her_ikisi",
                ["atici_silah_id"] = cs,
                ["guvenlik_kontrol_onay"] = 1,
                ["durum"] = "acik",
            }, null, new[]
            {
                new Kayit { ["kalem_turu"] = "silah_kirasi", ["silah_id"] = temiz, ["miktar"] = 1 },
                new Kayit { ["kalem_turu"] = "kendi_fisegi", ["cap"] = "9x19", ["silah_id"] = temiz, ["kullanilan_adet"] = 30, ["satin_alinan_adet"] = 0 },
            })), "Kiralık poligon silahında kendi fişeği kullanılmamalı.");
        });

        // Stock starts at 500.
        d.Test("Fişek adetleri: kullanılan + iade = satın alınan; stok yetersizse satış reddedilir", app =>
        {
            var hat = Hat(app);
            var fisek = Fisek(app, "9x19", 500);
            var a = Atici(app);
            AticiSilahi(app, a);
            // 600 requested against 500 in stock.
            app.Dogrula(Engellendi(() => Seans(app, a, hat, Silah(app), fisek, 600)),
                "Stoktan fazla fişek satılmamalı.");

            var id = Seans(app, a, hat, Silah(app), fisek, 100);
            // Stock drops when the session is saved, not when it closes: 500 − 100 = 400.
            app.Dogrula(app.Bul("urun", fisek).Tam("mevcut_stok") == 400, "Açık seansta satılan fişek stoktan düşmeli.");

            // Copies of the stored lines with a return of 120 against 100 bought.
            var kalemler = app.Kalemler("atis_seans", id).Select(k =>
            {
                var kopya = k.Kopya();
                kopya.Remove("seans_id");
                if (kopya.Metin("kalem_turu") == "poligon_fisegi") kopya["iade_adet"] = 120;
                return kopya;
            }).ToList();
            app.Dogrula(Engellendi(() => app.Kaydet("atis_seans", new Kayit(), id, kalemler)),
                "İade satın alınanı aşamamalı.");

            // The same copies are mutated in place: a return of 10 is valid, but 5 rounds taken
            // out must trigger the no-removal rule.
            foreach (var k in kalemler.Where(k => k.Metin("kalem_turu") == "poligon_fisegi"))
            {
                k["iade_adet"] = 10;
                k["disari_cikan_adet"] = 5;
            }
            app.Dogrula(Engellendi(() => app.Kaydet("atis_seans", new Kayit(), id, kalemler)),
                "Poligon fişeği dışarı çıkarılamaz kuralı uygulanmalı.");

            // With 12 returned, used = 100 − 12 = 88, and stock = 400 + 12 = 412.
            Kapat(app, id, "11:00", iade: 12);
            var kk = app.Kalemler("atis_seans", id).First(k => k.Metin("kalem_turu") == "poligon_fisegi");
            app.Dogrula(kk.Tam("kullanilan_adet") + kk.Tam("iade_adet") == kk.Tam("satin_alinan_adet")
                        && kk.Tam("kullanilan_adet") == 88,
                "Kullanılan + iade = satın alınan olmalı (88 + 12 = 100).");
            app.Dogrula(app.Bul("urun", fisek).Tam("mevcut_stok") == 412,
                "İade edilen fişek stoğa dönmeli (500 − 88): " + app.Bul("urun", fisek).Tam("mevcut_stok"));
        });

        // Lane fee slicing for the hourly and per-session models.
        d.Test("Hat ücreti dilimli hesaplanır; üyelik indirimi ve fişek hakkı uygulanır", app =>
        {
            var hat = Hat(app);
            var hatKaydi = app.Bul("hat", hat);
            // 600 per hour: 40 minutes is expected to bill as 45, and 45/60 × 600 = 450.
            app.Dogrula(Pk.HatUcreti(app, hatKaydi, 40) is { } u && u.UcretliDk == 45 && Yakin(u.Tutar, 450m),
                "40 dk → 45 dk dilim → 450 TL olmalı.");
            // Below the minimum, 10 minutes bills as 30: 30/60 × 600 = 300.
            app.Dogrula(Pk.HatUcreti(app, hatKaydi, 10) is { } asg && asg.UcretliDk == 30 && Yakin(asg.Tutar, 300m),
                "10 dk → asgari 30 dk → 300 TL olmalı.");
            var seansHat = app.Bul("hat", Hat(app, "9x19,22lr,380acp", "tabanca", 10, "seans", 900m));
            // Per-session model: 140 minutes still costs the flat 900.
            app.Dogrula(Yakin(Pk.HatUcreti(app, seansHat, 140)!.Tutar, 900m), "Seans modelinde sabit seans ücreti alınmalı.");

            // üyelik indirimi (AYLIK paketi)
            var a = Atici(app);
            AticiSilahi(app, a);
            var fisek = Fisek(app);
            var paket = Id(app, "urun", "kod", "AYLIK");
            var uyelik = app.Kaydet("uyelik", new Kayit
            {
                ["atici_id"] = a,
                ["paket_id"] = paket,
                ["baslangic_tarihi"] = Tr.Bugun(),
                ["durum"] = "aktif",
            });
            var id = Seans(app, a, hat, Silah(app), fisek, 100, null, null, null, uyelik);
            // 10:00 to 10:40 is 40 minutes, which gives a 450 lane fee. Seans passes no lane line,
            // so the save is expected to create the hat_ucreti line.
            Kapat(app, id, "10:40", 0, tahsil: true);
            var kalemler = app.Kalemler("atis_seans", id);
            var hatKalemi = kalemler.First(k => k.Metin("kalem_turu") == "hat_ucreti");
            // 450 with 30% off = 315.
            app.Dogrula(Yakin(hatKalemi.Ondalik("birim_fiyat"), 450m) && Yakin(hatKalemi.Ondalik("indirim_yuzde"), 30m)
                        && Yakin(hatKalemi.Ondalik("tutar"), 315m),
                "Hat ücreti 450 TL, üyelik indirimi %30 → 315 TL olmalı: " + hatKalemi.Ondalik("tutar"));
            var fisekKalemi = kalemler.First(k => k.Metin("kalem_turu") == "poligon_fisegi");
            // 100 rounds × 20 × 0.9 = 1800.
            app.Dogrula(Yakin(fisekKalemi.Ondalik("indirim_yuzde"), 10m) && Yakin(fisekKalemi.Ondalik("tutar"), 1800m),
                "Fişek indirimi %10 → 100 × 20 × 0,9 = 1.800 TL olmalı: " + fisekKalemi.Ondalik("tutar"));

            // 500 adetlik paket: fişek hakkından ücretsiz düşülür
            var a2 = Atici(app);
            AticiSilahi(app, a2);
            var p500 = Id(app, "urun", "kod", "FP500");
            var u2 = app.Kaydet("uyelik", new Kayit
            {
                ["atici_id"] = a2,
                ["paket_id"] = p500,
                ["baslangic_tarihi"] = Tr.Bugun(),
                ["durum"] = "aktif",
            });
            var id2 = Seans(app, a2, hat, Silah(app), fisek, 150, null, null, null, u2);
            // 150 bought, 10 returned, 140 expected on one membership-sourced line with a zero
            // amount.
            Kapat(app, id2, "11:00", iade: 10);
            var kalemler2 = app.Kalemler("atis_seans", id2).Where(k => k.Metin("kaynak") == "uyelik").ToList();
            app.Dogrula(kalemler2.Count == 1 && kalemler2[0].Tam("satin_alinan_adet") - kalemler2[0].Tam("iade_adet") == 140
                        && kalemler2[0].Ondalik("tutar") == 0m,
                "Fişek hakkından 140 adet ücretsiz karşılanmalı.");
            // Allowance left: 500 − 140 = 360.
            app.Dogrula(app.Bul("uyelik", u2).Tam("kalan_fisek") == 360,
                "Paketin kalan fişek hakkı 500 − 140 = 360 olmalı: " + app.Bul("uyelik", u2).Tam("kalan_fisek"));
        });

        // Closing updates the gun counter, the maintenance state and the shooter's visit.
        d.Test("Seans kapanınca silah sayacı, bakım eşiği ve atıcı ziyareti güncellenir", app =>
        {
            var hat = Hat(app);
            var fisek = Fisek(app);
            // Counter 1000, last maintenance at 1000, interval 120: the gun is under the limit
            // when created.
            var silah = Silah(app, "9x19", "tabanca", 1000, 120, 1000);
            var a = Atici(app);
            AticiSilahi(app, a);
            var id = Seans(app, a, hat, silah, fisek, 150);
            // No return, so 150 are used: the total becomes 1000 + 150 = 1150, and the remaining
            // shots 120 − 150 = −30.
            Kapat(app, id);
            var s = app.Bul("silah", silah);
            app.Dogrula(s.Tam("toplam_atis") == 1150, "Silah sayacı başlangıç + kullanılan olmalı: " + s.Tam("toplam_atis"));
            app.Dogrula(s.Metin("durum") == "bakim_gerekli" && s.Tam("bakima_kalan_atis") == -30,
                "Bakım eşiği aşılınca silah 'bakım gerekli' olmalı: " + s.Metin("durum") + " / " + s.Tam("bakima_kalan_atis"));
            var atici = app.Bul("atici", a);
            // The shooter is new, so one closed session gives a visit count of 1.
            app.Dogrula(atici.Tam("ziyaret_sayisi") == 1 && atici.Metin("son_ziyaret") == Tr.Bugun(),
                "Atıcının ziyaret sayısı ve son ziyareti güncellenmeli.");

            // açık seanstaki silah 'kullanımda' kalır
            var ikinci = Silah(app);
            var id2 = Seans(app, a, hat, ikinci, fisek, 50);
            app.Dogrula(app.Bul("silah", ikinci).Metin("durum") == "kullanimda", "Açık seanstaki silah 'kullanımda' olmalı.");
            Kapat(app, id2);
            app.Dogrula(app.Bul("silah", ikinci).Metin("durum") == "depoda", "Kapanan seansın silahı depoya dönmeli.");
        });

        // Counter 3000 over a 2000 interval starts the gun as "bakim_gerekli".
        d.Test("Bakım kalemi sayacı sıfırlar ve silahı yeniden kiralanabilir yapar", app =>
        {
            var silah = Silah(app, "9x19", "tabanca", 3000, 2000, 0);
            app.Dogrula(app.Bul("silah", silah).Metin("durum") == "bakim_gerekli", "Eşiği geçen silah bakım gerekli olmalı.");
            // An empty header with one child line adds a maintenance entry to the gun.
            app.Kaydet("silah", new Kayit(), silah, new[]
            {
                new Kayit
                {
                    ["tarih"] = Tr.Bugun(),
                    ["bakim_turu"] = "periyodik_bakim",
                    ["yapilan_islem"] = "Temizlik ve yay değişimi",
                    ["maliyet"] = 650,
                },
            });
            var s = app.Bul("silah", silah);
            // After maintenance, son_bakim_sayaci takes the current counter (3000), so the
            // remaining shots reset to the full 2000.
            app.Dogrula(s.Metin("durum") == "depoda" && s.Tam("son_bakim_sayaci") == 3000 && s.Tam("bakima_kalan_atis") == 2000,
                "Bakım sonrası sayaç sıfırlanmalı ve silah depoya dönmeli.");
            // The next date is today plus the fixture's 90-day interval.
            app.Dogrula(Yakin(s.Ondalik("bakim_maliyeti"), 650m) && s.Metin("sonraki_bakim_tarihi") == Tr.TarihEkle(Tr.Bugun(), 90, "day"),
                "Bakım maliyeti ve sonraki bakım tarihi yazılmalı.");
            // A null result from SilahUygunsuz means the gun may be rented.
            app.Dogrula(Pk.SilahUygunsuz(app, s, 0, Tr.Bugun()) is null, "Bakımı yapılan silah kiralanabilir olmalı.");
        });

        // Lane capacity is set to 2, and every reservation is two days ahead.
        d.Test("Rezervasyon çakışması ve hat kapasitesi denetlenir; gelmedi sayısı kaporayı zorunlu kılar", app =>
        {
            var hat = Hat(app, "9x19,22lr,380acp", "tabanca", 2);
            var gun = Tr.TarihEkle(Tr.Bugun(), 2, "day");
            var a = Atici(app);
            // Local builder for reservations. The shooter defaults to a, and the deposit defaults
            // to 0.
            Kayit Rezervasyon(string bas, string bit, int kisi = 1, long? atici = null, decimal kapora = 0) =>
                new()
                {
                    ["tarih"] = gun,
                    ["baslangic_saati"] = bas,
                    ["bitis_saati"] = bit,
                    ["hat_id"] = hat,
                    ["atici_id"] = atici ?? a,
                    ["kisi_sayisi"] = kisi,
                    ["durum"] = "onayli",
                    ["kapora"] = kapora,
                };
            var id = app.Kaydet("rezervasyon", Rezervasyon("14:00", "15:00"));
            // No contact name is supplied, so the save must fill it from the shooter card.
            app.Dogrula(app.Bul("rezervasyon", id).Metin("iletisim_adi").Length > 0,
                "Kayıtlı atıcıda ad soyad kendiliğinden gelmeli.");
            // 14:30 to 15:30 overlaps 14:00 to 15:00.
            app.Dogrula(Engellendi(() => app.Kaydet("rezervasyon", Rezervasyon("14:30", "15:30"))), "Çakışan rezervasyon reddedilmeli.");
            // 15:00 to 16:00 only touches the first slot's end and is accepted, so the end time
            // does not count as overlap.
            app.Dogrula(!Engellendi(() => app.Kaydet("rezervasyon", Rezervasyon("15:00", "16:00"))), "Bitişik (çakışmayan) rezervasyon kabul edilmeli.");
            // 3 people against a capacity of 2.
            app.Dogrula(Engellendi(() => app.Kaydet("rezervasyon", Rezervasyon("17:00", "18:00", 3))), "Kapasiteyi aşan kişi sayısı reddedilmeli.");
            app.Dogrula(Engellendi(() => app.Kaydet("rezervasyon", Rezervasyon("19:00", "18:00"))), "Bitişi başlangıçtan önce olan rezervasyon reddedilmeli.");

            var b = Atici(app);
            // The inner Kaydet creates the reservation and returns its id, and the outer one marks
            // it "gelmedi". Done twice, this brings the no-show count to 2.
            app.Kaydet("rezervasyon", new Kayit { ["durum"] = "gelmedi" }, app.Kaydet("rezervasyon", Rezervasyon("10:00", "11:00", 1, b)));
            app.Kaydet("rezervasyon", new Kayit { ["durum"] = "gelmedi" }, app.Kaydet("rezervasyon", Rezervasyon("11:00", "12:00", 1, b)));
            app.Dogrula(app.Bul("atici", b).Tam("gelmedi_sayisi") == 2, "Gelmedi sayısı 2 olmalı.");
            // After two no-shows, a reservation without a deposit is refused and one with a 200
            // deposit is accepted. 12:00 to 13:00 only touches the 11:00 to 12:00 slot.
            app.Dogrula(Engellendi(() => app.Kaydet("rezervasyon", Rezervasyon("12:00", "13:00", 1, b))),
                "İki kez gelmeyen atıcıda kaporasız rezervasyon reddedilmeli.");
            app.Dogrula(!Engellendi(() => app.Kaydet("rezervasyon", Rezervasyon("12:00", "13:00", 1, b, 200))),
                "Kaporalı rezervasyon kabul edilmeli.");
        });
    }

    // ------------------------------------------------------------------ kapanış

    private static Kayit AlisFisi(bool onay) => new Kayit
    {
        ["tarih"] = Tr.Bugun(),
        ["hareket_turu"] = "alis",
        ["tedarikci"] = "Test",
        ["yonetici_onayi"] = onay ? 1 : 0,
    };

    /// <summary>
    /// Course participant line: it defaults to 0 sessions attended, no score, result "devam" and a
    /// fee of 1000.
    /// </summary>
    private static Kayit Katilimci(long a, long oturum = 0, long? atis = null, string sonuc = "devam") =>
        new() { ["atici_id"] = a, ["katildigi_oturum"] = oturum, ["atis_puani"] = atis, ["sonuc"] = sonuc, ["ucret"] = 1000 };

    private static void KapanisTestleri(Davranis d)
    {
        d.Test("Merkezi kayıt: eksik alanlı seans girildi işaretlenemez, gecikme işaretlenir", app =>
        {
            var hat = Hat(app);
            var fisek = Fisek(app);
            var a = Atici(app);
            AticiSilahi(app, a);
            var id = Seans(app, a, hat, Silah(app), fisek);
            // MerkeziEksikler lists missing field labels. An open session has no exit time yet.
            app.Dogrula(Pk.MerkeziEksikler(app, app.Bul("atis_seans", id)).Contains("Giriş-çıkış saati"),
                "Açık seansta giriş-çıkış alanı eksik görünmeli.");
            app.Dogrula(Engellendi(() => app.Kaydet("atis_seans", new Kayit { ["merkezi_kayit_durumu"] = "girildi" }, id)),
                "Eksik alanlı seans 'girildi' işaretlenmemeli.");
            // Once closed, the session has an exit time, so "girildi" is accepted. The same-day
            // entry must not be flagged late.
            Kapat(app, id);
            app.Kaydet("atis_seans", new Kayit { ["merkezi_kayit_durumu"] = "girildi" }, id);
            var bas = app.Bul("atis_seans", id);
            app.Dogrula(!Cevir.Bos(bas["merkezi_kayit_zamani"]) && bas.Metin("merkezi_kayit_giren").Length > 0 && !bas.Bool("merkezi_kayit_gecikmeli"),
                "Girildi işaretinde zaman ve giren yazılmalı, aynı gün gecikmeli sayılmamalı.");

            // Entry for a session dated yesterday. It is skipped when yesterday is locked, since
            // locked days refuse new sessions. It uses the seeded F9-GECO product.
            var gecikmeli = GunOnce(1);
            if (!Pk.GunKilitli(app, gecikmeli))
            {
                var b = Atici(app);
                AticiSilahi(app, b);
                var id2 = Seans(app, b, hat, Silah(app), Id(app, "urun", "kod", "F9-GECO"), 50, null, null, null, null, null, gecikmeli);
                Kapat(app, id2);
                app.Kaydet("atis_seans", new Kayit { ["merkezi_kayit_durumu"] = "girildi" }, id2);
                app.Dogrula(app.Bul("atis_seans", id2).Bool("merkezi_kayit_gecikmeli"),
                    "Ertesi gün girilen kayıt gecikmeli işaretlenmeli.");
            }
            // The "hata" state without an explanation is refused on a newly opened session.
            app.Dogrula(Engellendi(() => app.Kaydet("atis_seans",
                    new Kayit { ["merkezi_kayit_durumu"] = "hata" }, Seans(app, a, hat, Silah(app), fisek))),
                "Hata durumunda açıklama zorunlu olmalı.");
        });

        d.Test("Gün sonu fişek mutabakatı: fark açıklama ister ve olay kaydı açar", app =>
        {
            // End-of-day count for yesterday.
            var gun = GunOnce(1);
            // Unlocks yesterday if it was already closed, so a new closing can be saved for it.
            if (Pk.GunKilitli(app, gun))
                Pk.KilitAc(app, app.Db.DegerTam("SELECT `id` FROM `gunluk_kapanis` WHERE `tarih` = ?", gun), "Test için açıldı");
            // o gün açık kalan seanslar iptal edilir
            foreach (var s in app.Listele("atis_seans", new Kosul { ["tarih"] = gun, ["durum"] = "acik" }))
                Pk.IcIcinde(() => app.Kaydet("atis_seans", new Kayit { ["durum"] = "iptal" }, s.Id));
            var fisekler = Pk.SayilacakFisekler(app, gun);
            app.Dogrula(fisekler.Count > 0, "Sayılacak fişek ürünü olmalı.");
            var hedef = fisekler[0];
            // The existing closing id, or 0. With 0 the save below inserts (null id), otherwise it
            // updates the existing closing.
            var mevcut = app.Db.DegerTam("SELECT `id` FROM `gunluk_kapanis` WHERE `tarih` = ?", gun);
            var veri = new Kayit { ["tarih"] = gun, ["durum"] = "onaylandi", ["merkezi_kayit_gerekce"] = "Test: sistem erişim sorunu." };

            // Counts every product at its expected amount, except the target, which is 4 short.
            // The count is split into boxes and loose rounds: expected 1234 with boxes of 50 gives
            // 1230, which is 24 boxes + 30. Math.Max keeps a zero box size from dividing by zero.
            List<Kayit> Sayim(string? aciklama) => fisekler.Select(u =>
            {
                var hesap = Pk.FisekGunHesabi(app, u.Id, gun);
                var kutu = Math.Max(1, u.Tam("kutu_adet"));
                var sayilan = hesap.Beklenen - (u.Id == hedef.Id ? 4 : 0);
                return new Kayit
                {
                    ["urun_id"] = u.Id,
                    ["kutu_adet"] = kutu,
                    ["sayilan_kutu"] = sayilan / kutu,
                    ["sayilan_acik"] = sayilan % kutu,
                    ["fark_aciklama"] = u.Id == hedef.Id ? aciklama : null,
                };
            }).ToList();

            // Counted with no explanation for the target's difference.
            app.Dogrula(Engellendi(() => app.Kaydet("gunluk_kapanis", veri, mevcut > 0 ? mevcut : null, Sayim(null))),
                "Fark açıklaması olmadan gün kapatılamamalı.");

            // Stock before closing, used to check the −4 adjustment afterwards.
            var onceki = app.Bul("urun", hedef.Id).Tam("mevcut_stok");
            var kapanis = app.Kaydet("gunluk_kapanis", veri, mevcut > 0 ? mevcut : null, Sayim("Test: 4 adet bulunamadı."));
            var k = app.Bul("gunluk_kapanis", kapanis);
            // Expected closing number: GKP- followed by the date without dashes.
            app.Dogrula(k.Metin("durum") == "onaylandi" && k.Metin("kapanis_no") == "GKP-" + gun.Replace("-", ""),
                "Kapanış onaylanmalı, no GKP-YYYYAAGG olmalı.");
            var satir = app.Kalemler("gunluk_kapanis", kapanis).First(x => x.Tam("urun_id") == hedef.Id);
            app.Dogrula(satir.Tam("fark") == -4 && satir.Tam("beklenen") == satir.Tam("acilis") + satir.Tam("giris") - satir.Tam("satis") - satir.Tam("diger_cikis"),
                "Beklenen = açılış + giriş − satış − diğer çıkış, fark −4 olmalı.");
            // The incident is matched by closing id, type and product, and its weight is expected
            // to be "orta".
            var olay = app.Listele("olay", new Kosul { ["gunluk_kapanis_id"] = kapanis, ["olay_turu"] = "fisek_sayim_farki", ["urun_id"] = hedef.Id }).FirstOrDefault();
            app.Dogrula(olay is not null && olay.Metin("agirlik") == "orta", "Sayım farkı için olay kaydı (orta) açılmalı.");
            app.Dogrula(app.Bul("urun", hedef.Id).Tam("mevcut_stok") == onceki - 4, "Onaylı sayım farkı stoğa yansımalı.");
        });

        d.Test("Onaylanan gün kilitlenir; kilitli seans ve tahsilat değiştirilemez, kilit gerekçeyle açılır", app =>
        {
            // Relies on sample data having closed the day three days back.
            var gun = GunOnce(3);
            app.Dogrula(Pk.GunKilitli(app, gun), "Örnek veride üç gün önce kapanmış olmalı.");
            var seans = app.Listele("atis_seans", new Kosul { ["tarih"] = gun, ["durum"] = "kapali" }, "id ASC", 1).FirstOrDefault();
            app.Dogrula(seans is not null && seans.Bool("kilitli"), "Kapanmış günün seansı kilitli olmalı.");
            app.Dogrula(Engellendi(() => app.Kaydet("atis_seans", new Kayit { ["skor"] = 199 }, seans!.Id)),
                "Kilitli seans değiştirilememeli.");
            // Checked only when some locked payment exists.
            var tah = app.Listele("tahsilat", new Kosul { ["kilitli"] = 1 }, "id ASC", 1).FirstOrDefault();
            if (tah is not null)
                app.Dogrula(Engellendi(() => app.Kaydet("tahsilat", new Kayit { ["aciklama"] = "x" }, tah.Id)),
                    "Kilitli tahsilat değiştirilememeli.");

            var atici = Atici(app); AticiSilahi(app, atici);
            // The session is dated on the closed day.
            app.Dogrula(Engellendi(() => Seans(app, atici, Hat(app), Silah(app), Fisek(app), 50, null, null, null, null, null, gun)),
                "Kapanmış güne yeni seans eklenememeli.");

            // kilit gerekçesiz açılamaz ve yalnız yönetici açabilir
            var kapanis = app.Db.DegerTam("SELECT `id` FROM `gunluk_kapanis` WHERE `tarih` = ?", gun);
            // An empty reason is refused, the reception role is refused, and the administrator's
            // unlock turns the closing back to "taslak" and allows the edit.
            app.Dogrula(Engellendi(() => Pk.KilitAc(app, kapanis, "")), "Gerekçesiz kilit açılamamalı.");
            RolIle(app, "resepsiyon", () =>
            {
                app.Dogrula(Engellendi(() => Pk.KilitAc(app, kapanis, "Resepsiyon denemesi")),
                    "Kilidi yalnız yönetici açabilmeli.");
            });
            Pk.KilitAc(app, kapanis, "Yanlış girilen skor düzeltilecek");
            app.Kaydet("atis_seans", new Kayit { ["skor"] = 199 }, seans!.Id);
            app.Dogrula(app.Bul("atis_seans", seans.Id).Tam("skor") == 199 && app.Bul("gunluk_kapanis", kapanis).Metin("durum") == "taslak",
                "Kilit açılınca düzeltme yapılabilmeli, kapanış taslağa dönmeli.");
            // After the unlock, re-approving the closing is limited to the administrator.
            RolIle(app, "resepsiyon", () =>
            {
                app.Dogrula(Engellendi(() => app.Kaydet("gunluk_kapanis", new Kayit { ["durum"] = "onaylandi" }, kapanis)),
                    "Kapanışı yalnız yönetici onaylayabilmeli.");
            });
        });
    }

    // ------------------------------------------------------------------- ticari

    private static void TicariTestler(Davranis d)
    {
        d.Test("Stok: alış, fire ve seans satışı mevcut stoğu ve FIFO lotlarını günceller", app =>
        {
            // Zero initial stock, so only the two lots below exist: L1 with 100 at 10 and L2 with
            // 200 at 11, 300 in total.
            var urun = Fisek(app, "9x19", 0);
            app.Kaydet("stok_hareket", AlisFisi(true), null, new[] { new Kayit { ["urun_id"] = urun, ["lot_no"] = "L1", ["adet"] = 100, ["birim_fiyat"] = 10 } });
            app.Kaydet("stok_hareket", AlisFisi(true), null, new[] { new Kayit { ["urun_id"] = urun, ["lot_no"] = "L2", ["adet"] = 200, ["birim_fiyat"] = 11 } });
            app.Dogrula(app.Bul("urun", urun).Tam("mevcut_stok") == 300, "İki alıştan sonra stok 300 olmalı.");

            // A loss of 20. The save is expected to mark each of its lines with direction "cikis".
            var fire = app.Kaydet("stok_hareket", new Kayit { ["tarih"] = Tr.Bugun(), ["hareket_turu"] = "fire_hasar", ["aciklama"] = "Islanan kutu" },
                null, new[] { new Kayit { ["urun_id"] = urun, ["adet"] = 20 } });
            app.Dogrula(app.Kalemler("stok_hareket", fire).All(k => k.Metin("yon") == "cikis"), "Fire kalemi yön 'çıkış' olmalı.");
            app.Dogrula(app.Bul("urun", urun).Tam("mevcut_stok") == 280, "Fire stoktan düşmeli.");
            // A supplier return of 1000 against 280 in stock.
            app.Dogrula(Engellendi(() => app.Kaydet("stok_hareket",
                    new Kayit { ["tarih"] = Tr.Bugun(), ["hareket_turu"] = "tedarikci_iade", ["tedarikci"] = "Test" },
                    null, new[] { new Kayit { ["urun_id"] = urun, ["adet"] = 1000 } })),
                "Stoktan fazla iade / fire çıkışı reddedilmeli.");

            // seans satışı FIFO: 280 mevcut, 150 satılır
            var a = Atici(app);
            AticiSilahi(app, a);
            var id = Seans(app, a, Hat(app), Silah(app), urun, 150);
            // 150 sold, 10 returned: 280 − 140 = 140.
            Kapat(app, id, "11:00", iade: 10);
            app.Dogrula(app.Bul("urun", urun).Tam("mevcut_stok") == 140, "Seans satışı (150 − 10 iade) stoktan düşmeli: " + app.Bul("urun", urun).Tam("mevcut_stok"));

            var fifo = Pk.Fifo(app, urun);
            var lot1 = fifo.Lotlar.First(l => l.LotNo == "L1");
            var lot2 = fifo.Lotlar.First(l => l.LotNo == "L2");
            // The expected values fit taking the loss and the sale from L1 first: 100 − 20 − 80 =
            // 0, then 60 from L2 leaves 140.
            app.Dogrula(lot1.Kalan == 0 && lot2.Kalan == 140, "FIFO: önce eski lot tükenmeli (L1 0, L2 140): " + lot1.Kalan + " / " + lot2.Kalan);
            // Allocation records tie the session and the shooter to the lot they drew from.
            app.Dogrula(fifo.Tahsisler.Any(t => t.SeansId == id && t.AticiId == a && t.LotNo == "L2"),
                "Hangi atıcıya hangi lotun satıldığı izlenebilmeli.");
            // 140 rounds in boxes of 50 = 2 boxes + 40.
            app.Dogrula(Pk.KutuMetni(140, 50) == "2 kutu + 40", "Kutu gösterimi 2 kutu + 40 olmalı.");
        });

        d.Test("Azami mühimmat depolama sınırı yönetici onayı ister", app =>
        {
            // The limit is set to the current total + 50, so a 100-round purchase exceeds it.
            // finally restores the old value, or "60000" when none was set.
            var once = app.Ayar("sektor_azami_muhimmat_adedi");
            var mevcut = Pk.ToplamMuhimmat(app);
            app.AyarYaz("sektor_azami_muhimmat_adedi", (mevcut + 50).ToString(Pk.Inv));
            try
            {
                var urun = Fisek(app, "9x19", 0);
                var kalem = new[] { new Kayit { ["urun_id"] = urun, ["adet"] = 100, ["birim_fiyat"] = 10 } };
                // The purchase is refused without approval.
                app.Dogrula(Engellendi(() => app.Kaydet("stok_hareket", AlisFisi(false), null, kalem)),
                    "Azami depolamayı aşan alış onaysız kaydedilmemeli.");
                // The stock role cannot approve the excess, even with the approval flag set.
                RolIle(app, "depo_sorumlusu", () =>
                {
                    app.Dogrula(Engellendi(() => app.Kaydet("stok_hareket", AlisFisi(true), null, kalem)),
                        "Aşım onayını silah ve mühimmat sorumlusu verememeli.");
                });
                // The administrator's approval is accepted.
                app.Dogrula(app.Kaydet("stok_hareket", AlisFisi(true), null, kalem) > 0, "Yönetici onayıyla kaydedilmeli.");
                RolIle(app, "depo_sorumlusu", () =>
                {
                    app.Dogrula(Engellendi(() => app.Kaydet("urun", new Kayit { ["satis_fiyati"] = 99 }, urun)),
                        "Silah ve mühimmat sorumlusu fiyat değiştirememeli.");
                });
            }
            finally
            {
                app.AyarYaz("sektor_azami_muhimmat_adedi", once ?? "60000");
            }
        });

        d.Test("Ödeme durumu ve kurum carisi: tahsilat kalanı düşürür, cari seans kurum bakiyesine yazılır", app =>
        {
            var hat = Hat(app);
            var fisek = Fisek(app);
            var a = Atici(app);
            AticiSilahi(app, a);

            // Rental gun, 50 rounds at 20 and an hourly lane.
            var id = Seans(app, a, hat, Silah(app), fisek, 50);
            // Only the exit time is saved, so totals are computed while the session stays open:
            // 1000 + 300 + 600 (10:00 to 11:00) = 1900.
            app.Kaydet("atis_seans", new Kayit { ["cikis_saati"] = "11:00" }, id);
            var bas = app.Bul("atis_seans", id);
            var toplam = bas.Ondalik("toplam");
            app.Dogrula(Yakin(toplam, 1900m) && bas.Metin("odeme_durumu") == "odenmedi",
                "Toplam = fişek 1.000 + kira 300 + hat 600 olmalı: " + toplam);
            // VAT included in the price: 1900 × 20 / 120 = 316.67.
            app.Dogrula(Yakin(bas.Ondalik("kdv_tutari"), Pk.Yuvarla(toplam * 20 / 120, 2)), "KDV dahil fiyattan içindeki KDV hesaplanmalı.");
            app.Dogrula(Engellendi(() => app.Kaydet("atis_seans", new Kayit { ["durum"] = "kapali" }, id)),
                "Ödemesi tamamlanmamış seans onaysız kapatılmamalı.");

            // 500 paid makes the state "kismi". A second payment of the full 1900 exceeds the 1400
            // left and is refused, while exactly 1400 by card completes it, so the close then
            // succeeds.
            app.Kaydet("tahsilat", new Kayit { ["kaynak"] = "seans", ["atis_seans_id"] = id, ["tutar"] = 500, ["odeme_yontemi"] = "nakit" });
            app.Dogrula(app.Bul("atis_seans", id).Metin("odeme_durumu") == "kismi", "Kısmi ödemede durum 'kısmi' olmalı.");
            app.Dogrula(Engellendi(() => app.Kaydet("tahsilat", new Kayit { ["kaynak"] = "seans", ["atis_seans_id"] = id, ["tutar"] = toplam, ["odeme_yontemi"] = "nakit" })),
                "Kalanı aşan tahsilat reddedilmeli.");
            app.Kaydet("tahsilat", new Kayit { ["kaynak"] = "seans", ["atis_seans_id"] = id, ["tutar"] = toplam - 500, ["odeme_yontemi"] = "kredi_karti" });
            app.Kaydet("atis_seans", new Kayit { ["durum"] = "kapali" }, id);
            app.Dogrula(app.Bul("atis_seans", id).Metin("odeme_durumu") == "odendi", "Tamamı ödenen seans 'ödendi' olmalı.");

            // cari anlaşmalı kurum
            var kurum = app.Kaydet("kurum", new Kayit
            {
                ["unvan"] = Benzersiz("Test Güvenlik "),
                ["kurum_turu"] = "ozel_guvenlik_sirketi",
                ["cari_calisir"] = 1,
                ["odeme_vadesi_gun"] = 30,
                ["risk_limiti"] = 1000,
                ["anlasmali_indirim_yuzde"] = 10,
            });
            // The shooter is linked through kurum_id, so the session is expected to pick up the
            // institution without it being passed.
            var personel = Atici(app, 30, k => { k["kurum_id"] = kurum; k["atici_turu"] = "ozel_guvenlik"; });
            AticiSilahi(app, personel);
            var id2 = Seans(app, personel, hat, Silah(app), fisek, 50);
            app.Dogrula(app.Bul("atis_seans", id2).Tam("kurum_id") == kurum, "Kurum personelinin seansına kurum kendiliğinden gelmeli.");
            // No payment is made. Closing must still succeed, with the "cari" state.
            Kapat(app, id2, tahsil: false);
            var cari = app.Bul("atis_seans", id2);
            app.Dogrula(cari.Metin("odeme_durumu") == "cari" && cari.Metin("durum") == "kapali",
                "Cari kurumun seansı tahsilatsız kapanıp 'kurum carisi' olmalı.");
            var fisekKalemi = app.Kalemler("atis_seans", id2).First(k => k.Metin("kalem_turu") == "poligon_fisegi");
            app.Dogrula(Yakin(fisekKalemi.Ondalik("indirim_yuzde"), 10), "Kurum anlaşmalı indirimi fişeğe uygulanmalı.");
            app.Dogrula(Yakin(Pk.KurumBakiye(app, kurum), cari.Ondalik("toplam")), "Cari seans tutarı kurum bakiyesine yazılmalı.");
            app.Kaydet("tahsilat", new Kayit { ["kaynak"] = "cari_tahsilat", ["kurum_id"] = kurum, ["tutar"] = 100, ["odeme_yontemi"] = "havale_eft" });
            app.Dogrula(Yakin(Pk.KurumBakiye(app, kurum), cari.Ondalik("toplam") - 100), "Cari tahsilat bakiyeyi düşürmeli.");

            // risk limiti uyarısı
            var madde = Pk.GuvenlikKontrol(app, app.Bul("atici", personel),
                new Kayit { ["tarih"] = Tr.Bugun(), ["hat_id"] = hat, ["silah_kaynagi"] = "kiralik" }, Array.Empty<Kayit>(), 0);
            app.Dogrula(madde.Any(m => m.Ad == "Kurum riski" && m.Uyari && !m.Engel), "Risk limitini aşan kurumda yeni seansta uyarı gösterilmeli.");
        });

        // The course has 4 sessions, a quota of 2, 75% required attendance and a pass mark of 70.
        d.Test("Kurs: kontenjan, başarı kuralı ve otomatik sertifika numarası", app =>
        {
            var egitmen = Egitmen(app);
            var a1 = Atici(app);
            var a2 = Atici(app);
            var a3 = Atici(app);
            var kurs = new Kayit
            {
                ["ad"] = "Test kursu",
                ["kurs_turu"] = "temel_atis",
                ["egitmen_id"] = egitmen,
                ["baslangic_tarihi"] = Tr.Bugun(),
                ["oturum_sayisi"] = 4,
                ["kontenjan"] = 2,
                ["asgari_devam_yuzde"] = 75,
                ["gecme_puani"] = 70,
                ["kisi_ucreti"] = 1000,
                ["durum"] = "devam",
            };
            // Three participants against a quota of 2.
            app.Dogrula(Engellendi(() => app.Kaydet("kurs", kurs, null, new[] { Katilimci(a1), Katilimci(a2), Katilimci(a3) })),
                "Kontenjanı aşan katılımcı reddedilmeli.");
            var id = app.Kaydet("kurs", kurs, null, new[] { Katilimci(a1), Katilimci(a2) });
            // devamı %50 ama 90 puan → başarılı kaydedilemez
            app.Dogrula(Engellendi(() => app.Kaydet("kurs", new Kayit(), id,
                    new[] { Katilimci(a1, 2, 90, "basarili"), Katilimci(a2) })), "Devamı %50 olan katılımcı başarılı sayılmamalı.");
            // devamı %100 ama geçme puanı 70'in altında
            app.Dogrula(Engellendi(() => app.Kaydet("kurs", new Kayit(), id,
                    new[] { Katilimci(a1, 4, 60, "basarili"), Katilimci(a2) })), "Geçme puanının altındaki katılımcı başarılı sayılmamalı.");

            // Only a1's line changes, to 3 of 4 (75%) with a score of 82. a2 stays "devam".
            var kalemler = app.Kalemler("kurs", id).Select(k =>
            {
                var kopya = k.Kopya();
                kopya.Remove("kurs_id");
                if (kopya.Tam("atici_id") == a1)
                {
                    kopya["katildigi_oturum"] = 3;
                    kopya["atis_puani"] = 82;
                    kopya["sonuc"] = "basarili";
                }
                return kopya;
            }).ToList();
            app.Kaydet("kurs", new Kayit(), id, kalemler);
            var k1 = app.Kalemler("kurs", id).First(k => k.Tam("atici_id") == a1);
            // The certificate number carries the current year, and its date is today.
            app.Dogrula(k1.Metin("sertifika_no").StartsWith("SRT-" + Saat.Simdi.Year.ToString(Pk.Inv) + "-", StringComparison.Ordinal) && k1.Metin("sertifika_tarihi") == Tr.Bugun(),
                "Başarılı katılımcıya SRT-YYYY-xxxxx sertifika no verilmeli: " + k1.Metin("sertifika_no"));
            app.Dogrula(Yakin(k1.Ondalik("devam_yuzde"), 75), "Devam yüzdesi 3 / 4 = %75 olmalı.");
            var bas = app.Bul("kurs", id);
            // The summary expects 2 participants, 1 passed, and 2 × 1000 income.
            app.Dogrula(bas.Tam("katilimci_sayisi") == 2 && bas.Tam("basarili_sayisi") == 1 && Yakin(bas.Ondalik("toplam_gelir"), 2000m),
                "Kurs özeti (2 katılımcı, 1 başarılı, 2.000 TL) güncellenmeli.");
        });

        d.Test("Üyelik bitişi dondurma ile uzar; kalan seans hakkı düşer ve biten üyelik seansta kullanılamaz", app =>
        {
            var a = Atici(app);
            AticiSilahi(app, a);
            var paket = Id(app, "urun", "kod", "AYLIK");
            // The end date is start + 30 + 5 freeze days − 1 = today + 34.
            var aylik = app.Kaydet("uyelik", new Kayit
            {
                ["atici_id"] = a,
                ["paket_id"] = paket,
                ["baslangic_tarihi"] = Tr.Bugun(),
                ["dondurma_gun"] = 5,
                ["durum"] = "aktif",
            });
            app.Dogrula(app.Bul("uyelik", aylik).Metin("bitis_tarihi") == Tr.TarihEkle(Tr.Bugun(), 34, "day"),
                "Bitiş = başlangıç + 30 + 5 dondurma − 1 olmalı.");

            var paket10 = Id(app, "urun", "kod", "P10");
            var p10 = app.Kaydet("uyelik", new Kayit
            {
                ["atici_id"] = a,
                ["paket_id"] = paket10,
                ["baslangic_tarihi"] = Tr.Bugun(),
                ["durum"] = "aktif",
            });
            app.Dogrula(app.Bul("uyelik", p10).Tam("seans_hakki") == 10 && app.Bul("uyelik", p10).Tam("kalan_seans") == 10,
                "Seans hakkı paketten gelmeli (10).");
            // Using the P10 membership in a session takes one of its 10 sessions.
            var seans = Seans(app, a, Hat(app), Silah(app), Fisek(app), 50, null, null, null, p10);
            app.Dogrula(app.Bul("uyelik", p10).Tam("kalan_seans") == 9, "Seansla kalan hak 9'a düşmeli.");

            // Started 40 days ago, so the 30-day term ended before today. The save stores it as
            // "bitti".
            var biten = app.Kaydet("uyelik", new Kayit
            {
                ["atici_id"] = a,
                ["paket_id"] = Id(app, "urun", "kod", "AYLIK"),
                ["baslangic_tarihi"] = Tr.TarihEkle(Tr.Bugun(), -40, "day"),
                ["durum"] = "aktif",
            });
            app.Dogrula(app.Bul("uyelik", biten).Metin("durum") == "bitti", "Süresi geçen üyelik 'bitti' olmalı.");
            app.Dogrula(Engellendi(() => Seans(app, a, Hat(app), Silah(app), Fisek(app), 50, null, null, null, biten)),
                "Biten üyelikle seans açılmamalı.");
            // 99999 exceeds what is owed on the membership.
            app.Dogrula(Engellendi(() => app.Kaydet("tahsilat", new Kayit { ["kaynak"] = "uyelik", ["uyelik_id"] = aylik, ["tutar"] = 99999, ["odeme_yontemi"] = "nakit" })),
                "Üyelik kalanını aşan tahsilat reddedilmeli.");
            app.Dogrula(seans > 0, "Seans açılmış olmalı.");
        });

        d.Test("KVKK: kimlik maskelenir, maskesiz görüntüleme kaydedilir; seansı olan atıcı silinemez", app =>
        {
            // Eleven characters keep the first two and last two, with seven stars between.
            app.Dogrula(Pk.Maskele("12345678901") == "12*******01", "TCKN ilk 2 ve son 2 karakter dışında maskelenmeli: " + Pk.Maskele("12345678901"));
            var a = Atici(app);
            var kayit = app.Bul("atici", a);
            app.Dogrula(kayit.Metin("kimlik_maskeli") == Pk.Maskele(kayit.Metin("tckn")), "Listedeki kimlik alanı maskeli olmalı.");
            RolIle(app, "resepsiyon", () =>
            {
                Pk.KimlikGoruntulemeKaydet(app, a, "test");
                // Two views by reception on the same day must leave exactly one sistem_kayit row.
                Pk.KimlikGoruntulemeKaydet(app, a, "test"); // aynı gün ikinci kez kaydedilmez
            });
            var kayitSayisi = app.Db.DegerTam("SELECT COUNT(*) FROM sistem_kayit WHERE islem = 'kimlik_goruntuleme' AND kayit_id = ?", a);
            app.Dogrula(kayitSayisi == 1, "Maskesiz görüntüleme günde bir kez kayda geçmeli: " + kayitSayisi);
            RolIle(app, "atis_sorumlusu", () =>
            {
                // The shooting supervisor gets the masked form from KimlikGoster.
                app.Dogrula(Pk.KimlikGoster(app, kayit).Contains('*'), "Atış sorumlusu kimliği maskeli görmeli.");
            });

            // kayıt silme + saklama süresi
            AticiSilahi(app, a);
            // A session ties shooter a to retained records, so both delete and anonymise are
            // refused.
            Seans(app, a, Hat(app), Silah(app), Fisek(app));
            app.Dogrula(Engellendi(() => app.Sil("atici", a)), "Seansı olan atıcı silinmemeli (saklama süresi).");
            app.Dogrula(Engellendi(() => Pk.Anonimlestir(app, a)), "Saklama süresi dolmadan anonimleştirme yapılmamalı.");

            var eski = Atici(app);
            // The last visit is written 11 years back directly through app.Db instead of
            // app.Kaydet. This shooter has no sessions.
            app.Db.Guncelle("atici", new Kayit { ["son_ziyaret"] = Tr.TarihEkle(Tr.Bugun(), -11, "year") }, eski);
            app.Dogrula(Pk.SaklamaSuresiDolanlar(app).Any(x => x.Id == eski), "Saklama süresi dolan atıcı anonimleştirme listesine düşmeli.");
            Pk.Anonimlestir(app, eski);
            var p = app.Bul("atici", eski);
            // After anonymising, the record is flagged anonim, and tckn and phone are null.
            app.Dogrula(p.Bool("anonim") && p["tckn"] is null && p["telefon"] is null, "Anonimleştirmede kimlik ve iletişim silinmeli.");
        });

        d.Test("Rol yetkileri: atış sorumlusu atıcı kimliği ve kasayı göremez, eğitmen yalnız kendi seanslarını görür", app =>
        {
            RolIle(app, "atis_sorumlusu", () =>
            {
                // Permissions are read with Kimlik.Izin(table, action) under each role.
                app.Dogrula(!app.Kimlik.Izin("atici", "oku"), "Atış sorumlusu atıcı kartını açamamalı.");
                app.Dogrula(!app.Kimlik.Izin("tahsilat", "oku") && !Pk.ParaGorur(app), "Atış sorumlusu kasa ve tahsilat göremez.");
                app.Dogrula(app.Kimlik.Izin("atis_seans", "yaz") && app.Kimlik.Izin("olay", "yaz"),
                    "Atış sorumlusu seans ve olay kaydı girebilmeli.");
            });
            RolIle(app, "muhasebe", () =>
            {
                app.Dogrula(app.Kimlik.Izin("tahsilat", "yaz") && !app.Kimlik.Izin("atis_seans", "yaz") && !app.Kimlik.Izin("stok_hareket", "yaz"),
                    "Muhasebe tahsilat yazar, seans ve stok düzenleyemez.");
            });
            RolIle(app, "depo_sorumlusu", () =>
            {
                app.Dogrula(app.Kimlik.Izin("stok_hareket", "yaz") && !app.Kimlik.Izin("tahsilat", "oku"),
                    "Mühimmat sorumlusu stok yazar, tahsilat göremez.");
            });

            // eğitmene veri sızmıyor: yalnız kendisine atanmış seanslar görünür
            var egitmenId = Egitmen(app);
            // Assumes the first user with the instructor role is linked to the seeded instructor.
            // At least one visible session is required, while an empty course list passes All.
            RolIle(app, "egitmen", () =>
            {
                var seanslar = app.Motor.ListeSorgula("atis_seans", new ListeIstegi { Adet = 0 }).Kayitlar;
                app.Dogrula(seanslar.Count > 0 && seanslar.All(s => s.Tam("egitmen_id") == egitmenId),
                    "Eğitmen yalnız kendisine atanmış seansları görmeli (" + seanslar.Count + ").");
                var kurslar = app.Motor.ListeSorgula("kurs", new ListeIstegi { Adet = 0 }).Kayitlar;
                app.Dogrula(kurslar.All(k => k.Tam("egitmen_id") == egitmenId), "Eğitmen yalnız kendi kurslarını görmeli.");
                app.Dogrula(!app.Kimlik.Izin("urun", "yaz") && !app.Kimlik.Izin("tahsilat", "oku"),
                    "Eğitmen fiyat ve kasa göremez.");
            });
        });
    }
}
