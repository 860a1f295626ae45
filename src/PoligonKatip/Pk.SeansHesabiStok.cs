/*
 * Recomputes a shooting session's line items, totals and payment status, and derives weapon shot
 * counters and maintenance state, visitor counts and product stock from stored rows. It also
 * validates product cards before they are saved. SeansYenile is the central pass. It may add a
 * course-ammo line, creates or refreshes the lane-fee line, and turns paid ammo lines into
 * membership-allowance lines. It then reprices every line and writes the session totals, reloading
 * the line list after each step that writes so later steps see earlier changes. StokHesapla
 * derives stock only from movement, session and day-close rows, and StokYenile copies it into
 * urun.mevcut_stok, which UrunOnce never takes from form input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CY.Veri;

namespace PoligonKatip
{
    /// <summary>
    /// Poligon Katip'e özgü iş kuralları: müşteri uyarıları, stok, seans hesapları, belgeler.
    /// </summary>
    public static partial class Pk
    {
        // ---------------------- muhasebe ----------------------

        /// <summary>
        /// Seansın kalemlerini sektör kurallarına göre yeniden hesaplar:
        /// hat ücreti → üyelik indirimi → üyelik fişek hakkı → toplam/KDV → ödeme durumu.
        /// </summary>
        public static void SeansYenile(Uygulama app, long id)
        {
            var seans = app.Bul("atis_seans", id);
            // A missing session ends the call silently with nothing written.
            if (seans is null) return;
            var hat = Bul(app, "hat", seans["hat_id"]);
            var uye = Bul(app, "uyelik", seans["uyelik_id"]);
            var kurum = Bul(app, "kurum", seans["kurum_id"]);
            var kurumIndirim = kurum?.Ondalik("anlasmali_indirim_yuzde") ?? 0;
            // Each discount is the larger of the membership and institution percentages, not their
            // sum. For example, membership 10% and institution 15% gives 15%. A missing record
            // counts as 0.
            var hatIndirim = Math.Max(uye?.Ondalik("hat_indirim_yuzde") ?? 0, kurumIndirim);
            var fisekIndirim = Math.Max(uye?.Ondalik("fisek_indirim_yuzde") ?? 0, kurumIndirim);
            // The value 20 is what SektorAyarOndalik receives as its fallback when the kdv_orani
            // setting is absent.
            var kdv = app.SektorAyarOndalik("kdv_orani", 20m);
            // A cancelled session gets no automatic lines, but its existing lines are still
            // repriced and its totals rewritten below.
            var iptal = seans.Metin("durum") == "iptal";

            // kurs atışı: bir oturuma düşen fişek paketteki fişeğin içindedir (kurum fişeği kalemidir).
            var kalemler = app.Kalemler("atis_seans", id);
            if (!iptal)
            {
                var kurs = Bul(app, "kurs", seans["kurs_id"]);
                var kursFisek = kurs is not null ? Bul(app, "urun", kurs["fisek_urun_id"]) : null;
                // Course ammo is added at most once per session: once any line has kaynak "kurs",
                // this block is skipped.
                if (kursFisek is not null && kurs!.Tam("fisek_dahil_adet") > 0
                    && kalemler.All(x => x.Metin("kaynak") != "kurs"))
                {
                    // Integer division: 100 included rounds over 3 sessions gives 33 per session,
                    // and the remainder is not distributed. A session count of 0 or less is
                    // treated as 1.
                    long oturumBasi = kurs.Tam("fisek_dahil_adet") / Math.Max(1, kurs.Tam("oturum_sayisi"));
                    if (oturumBasi > 0)
                    {
                        // The stock check comes before any write in this call, so throwing here
                        // leaves the session unchanged.
                        if (StokHesapla(app, kursFisek.Id) < oturumBasi)
                            throw new Hata($"{kursFisek.Metin("ad")}: kurs fişeği için stok yetersiz.");
                        // The weapon comes from the first line whose weapon caliber equals the
                        // ammo caliber. If none matches, the weapon is null.
                        var silahId = kalemler.FirstOrDefault(x => !Cevir.Bos(x["silah_id"])
                            && Bul(app, "silah", x["silah_id"])?.Metin("cap") == kursFisek.Metin("cap"))?["silah_id"];
                        // The line is free and counted as fully used. Its kaynak "kurs" also keeps
                        // it out of the membership conversion and the automatic discounts below.
                        app.Db.Ekle("atis_seans_kalem", new Kayit
                        {
                            ["seans_id"] = id, ["kalem_turu"] = "poligon_fisegi", ["urun_id"] = kursFisek.Id,
                            ["silah_id"] = silahId, ["cap"] = kursFisek["cap"], ["satin_alinan_adet"] = oturumBasi,
                            ["iade_adet"] = 0L, ["disari_cikan_adet"] = 0L, ["kullanilan_adet"] = oturumBasi,
                            ["miktar"] = (double)oturumBasi, ["birim_fiyat"] = 0.0, ["indirim_yuzde"] = 0.0,
                            ["kdv_orani"] = (double)kursFisek.Ondalik("kdv_orani"), ["tutar"] = 0.0,
                            ["aciklama"] = "Kurs fişeği (ücrete dahil)", ["kaynak"] = "kurs",
                            ["olusturma"] = Tr.Simdi(), ["guncelleme"] = Tr.Simdi(),
                        });
                        // The list is reloaded so the later steps see the inserted line.
                        kalemler = app.Kalemler("atis_seans", id);
                    }
                }
            }

            // hat ücreti — kurs oturumu ücrete dahildir
            if (!iptal && hat is not null && !Cevir.Bos(seans["cikis_saati"]))
            {
                // The lane fee is computed only once a checkout time exists; the duration is the
                // minutes between entry and exit.
                var dk = SureDk(seans["giris_saati"], seans["cikis_saati"]);
                // Any course link makes the fee zero, while the minutes are still kept in the
                // result.
                bool ucretsiz = !Cevir.Bos(seans["kurs_id"]);
                var ucret = ucretsiz ? new HatUcretSonucu(dk, 0) : HatUcreti(app, hat, dk);
                var aciklama = ucretsiz
                    ? hat.Metin("hat_no") + " · kurs oturumu (ücrete dahil)"
                    : hat.Metin("hat_no") + (hat.Metin("ucret_modeli") == "seans" ? " seans ücreti" : " · " + ucret.UcretliDk + " dk");
                // Only the first hat_ucreti line is considered. An existing line is rewritten only
                // when its kaynak is "otomatik" or empty, so a manually sourced fee line keeps its
                // values.
                var ucretKalemi = kalemler.FirstOrDefault(x => x.Metin("kalem_turu") == "hat_ucreti");
                // The line is inserted with tutar 0; the pricing loop below computes the amount.
                if (ucretKalemi is null)
                    app.Db.Ekle("atis_seans_kalem", new Kayit
                    {
                        ["seans_id"] = id, ["kalem_turu"] = "hat_ucreti", ["miktar"] = 1.0,
                        ["birim_fiyat"] = (double)ucret.Tutar, ["indirim_yuzde"] = (double)hatIndirim,
                        ["kdv_orani"] = (double)kdv, ["tutar"] = 0.0, ["aciklama"] = aciklama, ["kaynak"] = "otomatik",
                        ["olusturma"] = Tr.Simdi(), ["guncelleme"] = Tr.Simdi(),
                    });
                else if (ucretKalemi.Metin("kaynak") is "otomatik" or "")
                    app.Db.Guncelle("atis_seans_kalem", new Kayit
                    {
                        ["birim_fiyat"] = (double)ucret.Tutar, ["miktar"] = 1.0,
                        ["aciklama"] = aciklama, ["indirim_yuzde"] = (double)hatIndirim, ["kaynak"] = "otomatik",
                    }, ucretKalemi.Id);
                kalemler = app.Kalemler("atis_seans", id);
            }

            // üyelik fişek hakkı: ücretli fişek kalemleri kalan hak kadar ücretsiz kaleme çevrilir
            if (!iptal && !Cevir.Bos(seans["cikis_saati"]) && uye is not null
                && uye.Tam("fisek_hakki") > 0 && !Cevir.Bos(uye["fisek_cap"]))
            {
                // This sums the net allowance rounds used by the membership's other non-cancelled
                // sessions. The current session is excluded here because its own lines are counted
                // from the loaded list just below.
                long kullanilan = app.Db.DegerTam(
                    "SELECT COALESCE(SUM(COALESCE(k.`satin_alinan_adet`,0) - COALESCE(k.`iade_adet`,0)),0) FROM `atis_seans_kalem` k"
                  + " JOIN `atis_seans` x ON x.`id` = k.`seans_id`"
                  + " WHERE x.`uyelik_id` = ? AND x.`id` != ? AND k.`kaynak` = 'uyelik'"
                  + " AND COALESCE(x.`durum`,'') != 'iptal'", uye.Id, id);
                long buSeans = kalemler.Where(x => x.Metin("kaynak") == "uyelik").Sum(x => x.Tam("satin_alinan_adet") - x.Tam("iade_adet"));
                // Example: allowance 200, 150 used elsewhere and 20 already converted in this
                // session leaves 30.
                long kalanHak = uye.Tam("fisek_hakki") - kullanilan - buSeans;
                // Only paid lines of the member's caliber that are not already membership or
                // course lines are converted, in list order.
                foreach (var f in kalemler.Where(x => x.Metin("kalem_turu") == "poligon_fisegi"
                            && x.Metin("cap") == uye.Metin("fisek_cap")
                            && x.Metin("kaynak") is not ("uyelik" or "kurs")
                            && x.Ondalik("birim_fiyat") > 0).ToList())
                {
                    if (kalanHak <= 0) break;
                    long adet = f.Tam("satin_alinan_adet") - f.Tam("iade_adet");
                    // Lines whose returns equal or exceed the purchased count are skipped.
                    if (adet <= 0) continue;
                    long kullan = Math.Min(adet, kalanHak);
                    // When the whole net quantity fits in the remaining allowance, the line is
                    // converted in place. Otherwise it is split.
                    if (kullan == adet)
                        app.Db.Guncelle("atis_seans_kalem", new Kayit
                        {
                            ["birim_fiyat"] = 0.0, ["indirim_yuzde"] = 0.0, ["kaynak"] = "uyelik",
                            ["aciklama"] = "Üyelik fişek hakkı",
                        }, f.Id);
                    else
                    {
                        // The split subtracts from the purchased count, so returns stay on the
                        // paid line. Example: 50 bought, 5 returned, 30 allowance left gives 20
                        // bought (15 net) on the paid line and a new free line of 30.
                        long ucretliAdet = f.Tam("satin_alinan_adet") - kullan;
                        app.Db.Guncelle("atis_seans_kalem", new Kayit { ["satin_alinan_adet"] = ucretliAdet }, f.Id);
                        app.Db.Ekle("atis_seans_kalem", new Kayit
                        {
                            ["seans_id"] = id, ["kalem_turu"] = "poligon_fisegi", ["urun_id"] = f["urun_id"],
                            ["silah_id"] = f["silah_id"], ["cap"] = f["cap"], ["satin_alinan_adet"] = kullan,
                            ["iade_adet"] = 0L, ["disari_cikan_adet"] = 0L, ["kullanilan_adet"] = kullan,
                            ["miktar"] = (double)kullan, ["birim_fiyat"] = 0.0, ["indirim_yuzde"] = 0.0,
                            ["kdv_orani"] = (double)f.Ondalik("kdv_orani"), ["tutar"] = 0.0,
                            ["aciklama"] = "Üyelik fişek hakkı", ["kaynak"] = "uyelik",
                            ["olusturma"] = Tr.Simdi(), ["guncelleme"] = Tr.Simdi(),
                        });
                    }
                    kalanHak -= kullan;
                }
                // The list is reloaded so the pricing loop sees the split and converted lines.
                kalemler = app.Kalemler("atis_seans", id);
            }

            // indirimler satır bazında
            decimal ara = 0, kdvToplam = 0;
            // These are the session's ammo counters, written to the session at the end.
            long satinAlinan = 0, kullanilanF = 0, iadeF = 0, kendiF = 0;
            // Each line collects only its changed fields in g and is updated only when something
            // differs.
            foreach (var k in kalemler)
            {
                var tur = k.Metin("kalem_turu");
                var g = new Kayit();
                decimal birimFiyat = k.Ondalik("birim_fiyat");

                // A rental line with no price takes the weapon's rental fee, or 0 when the session
                // is linked to a course. A zero quantity becomes 1.
                if (tur == "silah_kirasi" && Cevir.NullVeyaBos(k["birim_fiyat"]))
                {
                    var silah = Bul(app, "silah", k["silah_id"]);
                    if (silah is not null)
                    {
                        birimFiyat = Cevir.Bos(seans["kurs_id"]) ? silah.Ondalik("kiralama_ucreti") : 0m;
                        g["birim_fiyat"] = (double)birimFiyat;
                        if (k.Ondalik("miktar") == 0) g["miktar"] = 1.0;
                    }
                }

                decimal indirim = k.Ondalik("indirim_yuzde");
                // The automatic discount applies only when the line has no discount of its own and
                // is not a membership or course line. An explicit lower discount is kept.
                if (indirim == 0 && k.Metin("kaynak") is not ("uyelik" or "kurs"))
                {
                    decimal oto = tur == "poligon_fisegi" ? fisekIndirim : tur == "hat_ucreti" ? hatIndirim : 0m;
                    if (oto > 0) { indirim = oto; g["indirim_yuzde"] = (double)indirim; }
                }

                decimal miktar;
                if (tur == "poligon_fisegi")
                {
                    // Used rounds are bought minus returned minus taken out, floored at 0. The
                    // billed quantity is bought minus returned, so rounds taken out are still
                    // charged. Example: 50 bought, 5 returned, 10 taken out gives 35 used and 45
                    // billed.
                    var kul = Math.Max(0L, k.Tam("satin_alinan_adet") - k.Tam("iade_adet") - k.Tam("disari_cikan_adet"));
                    if (kul != k.Tam("kullanilan_adet")) g["kullanilan_adet"] = kul;
                    miktar = k.Tam("satin_alinan_adet") - k.Tam("iade_adet");
                    satinAlinan += k.Tam("satin_alinan_adet");
                    iadeF += k.Tam("iade_adet");
                    kullanilanF += kul;
                }
                else if (tur == "kendi_fisegi")
                {
                    // müşteriye ücret yok; tüketimini rapor sayaçları taşır
                    miktar = 0;
                    // Own ammo is never billed, but its rounds count in both the own-ammo and the
                    // used totals.
                    kendiF += k.Tam("kullanilan_adet");
                    kullanilanF += k.Tam("kullanilan_adet");
                }
                else
                    miktar = g.ContainsKey("miktar") ? Cevir.Ondalik(g["miktar"]!) : k.Ondalik("miktar");
                if (miktar != k.Ondalik("miktar")) g["miktar"] = (double)miktar;

                // Example: 45 × 2.00 × (1 − 10/100) = 81.00, rounded to 2 decimals.
                var tutar = Yuvarla(miktar * birimFiyat * (1 - indirim / 100m), 2);
                if (tutar != k.Ondalik("tutar")) g["tutar"] = (double)tutar;
                // A missing VAT rate is filled with the session rate, except on own-ammo lines.
                if (Cevir.NullVeyaBos(k["kdv_orani"]) && tur != "kendi_fisegi") g["kdv_orani"] = (double)kdv;
                if (g.Count > 0) app.Db.Guncelle("atis_seans_kalem", g, k.Id);

                ara += tutar;
                var oranNesne = g["kdv_orani"];
                var oran = oranNesne is not null ? Cevir.Ondalik(oranNesne) : k.Ondalik("kdv_orani");
                // Amounts are treated as VAT-inclusive, so the VAT is taken out of them. For
                // example, 120 at 20% contributes 120 × 20 / 120 = 20.
                if (oran > 0) kdvToplam += tutar * oran / (100 + oran);
            }

            // The session-level discount is subtracted after the line totals, and the total is
            // floored at 0. The remaining balance is not floored, so an overpayment gives a
            // negative kalan.
            var toplam = Math.Max(0, ara - seans.Ondalik("indirim_tutari"));
            var tahsil = app.Db.DegerOndalik("SELECT COALESCE(SUM(`tutar`),0) FROM `tahsilat` WHERE `atis_seans_id` = ?", id);
            var kalan = Yuvarla(toplam - tahsil, 2);
            var durum = OdemeDurumu(kurum, toplam, tahsil);
            app.Db.Guncelle("atis_seans", new Kayit
            {
                ["ara_toplam"] = (double)Yuvarla(ara, 2),
                ["toplam"] = (double)Yuvarla(toplam, 2),
                ["kdv_tutari"] = (double)Yuvarla(kdvToplam, 2),
                ["odenen"] = (double)Yuvarla(tahsil, 2),
                ["kalan"] = (double)kalan,
                ["odeme_durumu"] = durum,
                ["satin_alinan_fisek"] = satinAlinan,
                ["kullanilan_fisek"] = kullanilanF,
                ["iade_fisek"] = iadeF,
                ["kendi_fisek"] = kendiF,
            }, id);
        }

        /// <summary>
        /// A current-account institution always gives "cari" whatever the balance. Otherwise a
        /// remainder up to 0.009 counts as paid. For example, total 100 and paid 99.995 gives
        /// "odendi".
        /// </summary>
        public static string OdemeDurumu(Kayit? kurum, decimal toplam, decimal odenen)
        {
            if (kurum?.Bool("cari_calisir") == true) return "cari";
            if (toplam - odenen <= 0.009m) return "odendi";
            return odenen > 0 ? "kismi" : "odenmedi";
        }

        /// <summary>
        /// Only the payment fields are refreshed from the stored toplam, without repricing any
        /// line.
        /// </summary>
        public static void SeansOdemeYenile(Uygulama app, long seansId)
        {
            var seans = app.Bul("atis_seans", seansId);
            if (seans is null) return;
            var odenen = app.Db.DegerOndalik("SELECT COALESCE(SUM(`tutar`),0) FROM `tahsilat` WHERE `atis_seans_id` = ?", seansId);
            var toplam = seans.Ondalik("toplam");
            app.Db.Guncelle("atis_seans", new Kayit
            {
                ["odenen"] = (double)Yuvarla(odenen, 2),
                ["kalan"] = (double)Yuvarla(toplam - odenen, 2),
                ["odeme_durumu"] = OdemeDurumu(Bul(app, "kurum", seans["kurum_id"]), toplam, odenen),
            }, seansId);
        }

        // ---------------------- silah & stok yenileme ----------------------

        public static void SilahYenile(Uygulama app, long silahId)
        {
            var silah = app.Bul("silah", silahId);
            if (silah is null) return;
            // Shots are counted only from closed sessions, for both bought and own ammo.
            var atis = app.Db.DegerTam(
                "SELECT COALESCE(SUM(k.`kullanilan_adet`),0) FROM `atis_seans_kalem` k JOIN `atis_seans` x ON x.`id` = k.`seans_id`"
              + " WHERE k.`silah_id` = ? AND x.`durum` = 'kapali' AND k.`kalem_turu` IN ('poligon_fisegi','kendi_fisegi')", silahId);
            long toplam = silah.Tam("baslangic_sayaci") + atis;
            // Example: period 1000, total 5300 and a last-maintenance counter of 4500 gives 200
            // shots left. The value goes negative once maintenance is overdue.
            long bakima = silah.Tam("bakim_periyot_atis") - (toplam - silah.Tam("son_bakim_sayaci"));
            var durum = silah.Metin("durum");
            // Any line on an open session makes the weapon count as in use.
            bool acik = app.Db.DegerTam(
                "SELECT COUNT(*) FROM `atis_seans_kalem` k JOIN `atis_seans` x ON x.`id` = k.`seans_id`"
              + " WHERE k.`silah_id` = ? AND x.`durum` = 'acik'", silahId) > 0;

            var yeni = durum;
            // Any state other than these three is left unchanged.
            if (durum is "depoda" or "kullanimda" or "bakim_gerekli")
            {
                var gelecek = Metin(silah["sonraki_bakim_tarihi"]);
                // Maintenance is due when a shot period is set and reached, or when the stored
                // date text sorts before today's text. The second test relies on both being in the
                // same sortable form.
                bool bakimda = (silah.Tam("bakim_periyot_atis") > 0 && bakima <= 0)
                    || (gelecek.Length >= 10 && string.CompareOrdinal(gelecek, Tr.Bugun()) < 0);
                // Priority order: in an open session, then maintenance due, then "kullanimda"
                // falls back to "depoda".
                yeni = acik ? "kullanimda" : bakimda ? "bakim_gerekli" : durum == "kullanimda" ? "depoda" : durum;
            }

            var g = new Kayit();
            if (toplam != silah.Tam("toplam_atis")) g["toplam_atis"] = toplam;
            if (bakima != silah.Tam("bakima_kalan_atis")) g["bakima_kalan_atis"] = bakima;
            if (yeni != durum) g["durum"] = yeni;
            if (g.Count > 0) app.Db.Guncelle("silah", g, silahId);

            // The log entry is written only on entering "bakim_gerekli", so repeated recomputes do
            // not duplicate it.
            if (yeni == "bakim_gerekli" && durum != "bakim_gerekli")
                app.KayitEkle("silah_bakim_gerekli", "silah", silahId,
                    silah.Metin("envanter_no") + " bakım eşiğine ulaştı (" + Tr.SayiBicim(toplam, 0) + " atım); kiralamaya kapatıldı.");
        }

        public static void SilahlariYenile(Uygulama app, long seansId)
        {
            // The set removes duplicates, so each weapon is recomputed once.
            var ids = new HashSet<long>(app.Db.KolonTam(
                "SELECT DISTINCT `silah_id` FROM `atis_seans_kalem` WHERE `seans_id` = ? AND `silah_id` IS NOT NULL", seansId));
            // kiralamadan çıkan silahlar da (kapatma senaryosu)
            foreach (var id in app.Db.KolonTam("SELECT `id` FROM `silah` WHERE `durum` = 'kullanimda'"))
                ids.Add(id);
            foreach (var id in ids) SilahYenile(app, id);
        }

        public static void AticiZiyaretYenile(Uygulama app, long aticiId)
        {
            // Ids of zero or less are ignored.
            if (aticiId <= 0) return;
            // Only closed sessions count as visits.
            var o = app.Db.Satir("SELECT COUNT(*) AS `n`, MAX(`tarih`) AS `son` FROM `atis_seans` WHERE `atici_id` = ? AND `durum` = 'kapali'", aticiId);
            app.Db.Guncelle("atici", new Kayit { ["ziyaret_sayisi"] = o.Tam("n"), ["son_ziyaret"] = o.MetinVeyaNull("son") }, aticiId);
        }

        public static string SilahOzeti(Uygulama app, Kayit seans, IReadOnlyList<Kayit>? kalemler = null)
        {
            kalemler ??= app.Kalemler("atis_seans", seans.Id);
            var parcalar = new List<string>();
            // Each weapon appears once, and weapon ids with no record are skipped.
            foreach (var sid in kalemler.Where(x => !Cevir.Bos(x["silah_id"])).Select(x => x.Tam("silah_id")).Distinct())
            {
                var s = app.Bul("silah", sid);
                if (s is not null) parcalar.Add($"{s.Metin("marka")} {s.Metin("model")} ({CapAdi(app, s["cap"])})");
            }
            var kaynak = seans.Metin("silah_kaynagi");
            // The visitor's own weapon is added only for these two source values.
            if (kaynak is "kendi" or "her_ikisi")
            {
                var ks = Bul(app, "atici_silah", seans["atici_silah_id"]);
                if (ks is not null) parcalar.Add($"Kendi: {ks.Metin("marka")} {ks.Metin("model")} ({CapAdi(app, ks["cap"])})");
            }
            // A dash is returned when nothing was collected.
            return parcalar.Count == 0 ? "—" : string.Join(" · ", parcalar);
        }

        /// <summary>
        /// Bir ürünün teorik stoğunu hareketlerden hesaplar:
        /// Alış + Devir açılış − Tedarikçi iadesi − Fire/hasar − Satışlar + Gün kapanış farkları.
        /// gunOncesi verilirse o tarihten ÖNCEKİ hareketler (önceki gün devri).
        /// </summary>
        public static long StokHesapla(Uygulama app, long urunId, string? gunOncesi = null)
        {
            // Each query has one product placeholder plus the date placeholder only when gunOncesi
            // is given, so the same parameter array fits all four queries.
            var p = gunOncesi is null ? new object[] { urunId } : new object[] { urunId, gunOncesi };
            var t = gunOncesi is null ? "" : " AND h.`tarih` < ?";
            long giris = app.Db.DegerTam(
                "SELECT COALESCE(SUM(k.`adet`),0) FROM `stok_hareket_kalem` k JOIN `stok_hareket` h ON h.`id` = k.`stok_hareket_id`"
              + " WHERE k.`urun_id` = ? AND h.`hareket_turu` IN ('alis','devir_acilis')" + t, p);
            long cikis = app.Db.DegerTam(
                "SELECT COALESCE(SUM(k.`adet`),0) FROM `stok_hareket_kalem` k JOIN `stok_hareket` h ON h.`id` = k.`stok_hareket_id`"
              + " WHERE k.`urun_id` = ? AND h.`hareket_turu` IN ('tedarikci_iade','fire_hasar')" + t, p);

            var ts = gunOncesi is null ? "" : " AND s.`tarih` < ?";
            // Sales come from non-cancelled sessions whether open or closed. Ammo lines count net
            // of returns, and product lines count their rounded quantity.
            long satis = app.Db.DegerTam(
                "SELECT COALESCE(SUM(CASE WHEN k.`kalem_turu` = 'poligon_fisegi' THEN COALESCE(k.`satin_alinan_adet`,0) - COALESCE(k.`iade_adet`,0)"
              + " WHEN k.`kalem_turu` = 'urun' THEN CAST(ROUND(COALESCE(k.`miktar`,0)) AS INTEGER) ELSE 0 END),0)"
              + " FROM `atis_seans_kalem` k JOIN `atis_seans` s ON s.`id` = k.`seans_id`"
              + " WHERE k.`urun_id` = ? AND COALESCE(s.`durum`,'') != 'iptal'" + ts, p);

            var tg = gunOncesi is null ? "" : " AND g.`tarih` < ?";
            // Only approved day-close differences are added, with their sign.
            long fark = app.Db.DegerTam(
                "SELECT COALESCE(SUM(k.`fark`),0) FROM `gunluk_kapanis_kalem` k JOIN `gunluk_kapanis` g ON g.`id` = k.`kapanis_id`"
              + " WHERE k.`urun_id` = ? AND g.`durum` = 'onaylandi'" + tg, p);

            // Example: 1000 received, 50 returned or written off, 300 sold and a −10 count
            // difference gives 640.
            return giris - cikis - satis + fark;
        }

        public static void StokYenile(Uygulama app, long urunId)
        {
            if (urunId <= 0) return;
            var hesap = StokHesapla(app, urunId);
            // A NULL stored stock reads as −999999999, so it never equals the computed value and
            // gets written. Matching values cause no update.
            if (app.Db.DegerTam("SELECT COALESCE(`mevcut_stok`, -999999999) FROM `urun` WHERE `id` = ?", urunId) != hesap)
                app.Db.Guncelle("urun", new Kayit { ["mevcut_stok"] = hesap }, urunId);
        }

        public static void StoklariYenile(Uygulama app)
        {
            foreach (var id in app.Db.KolonTam("SELECT `id` FROM `urun` WHERE `stok_takipli` = 1"))
                StokYenile(app, id);
        }

        public static string KutuMetni(long stok, long kutuAdet)
        {
            // A box size of zero or less returns null.
            if (kutuAdet <= 0) return null!;
            // Example: 130 rounds in boxes of 50 gives "2 kutu + 30", and 100 gives "2 kutu".
            long kutu = stok / kutuAdet, artan = stok % kutuAdet;
            return $"{Tr.SayiBicim(kutu, 0)} kutu" + (artan != 0 ? $" + {Tr.SayiBicim(artan, 0)}" : "");
        }

        public static long ToplamMuhimmat(Uygulama app)
            => app.Db.DegerTam("SELECT COALESCE(SUM(`mevcut_stok`),0) FROM `urun` WHERE `tur` = 'fisek'");

        // ---------------------- doğrulama ----------------------

        public static Kayit UrunOnce(Kayit k, Kayit? eski, Uygulama app)
        {
            var tur = k.Metin("tur");
            if (tur == "fisek")
            {
                // An ammo card must have a caliber. It defaults to 50 per box and is forced to
                // stock tracking, counted in units.
                if (Cevir.Bos(k["cap"])) throw new DogrulamaHatasi("cap", "Fişek kartında çap zorunludur.");
                if (k.Tam("kutu_adet") <= 0) k["kutu_adet"] = 50L;
                k["stok_takipli"] = 1L;
                k["birim"] = "adet";
            }
            else if (tur == "paket")
            {
                if (Cevir.Bos(k["paket_turu"])) throw new DogrulamaHatasi("paket_turu", "Paket türünü seçin.");
                // A package needs a type and a positive validity in days, plus a caliber whenever
                // it grants ammo.
                if (k.Tam("paket_sure_gun") <= 0) throw new DogrulamaHatasi("paket_sure_gun", "Paketin geçerlilik süresini girin.");
                if (k.Tam("paket_fisek_hakki") > 0 && Cevir.Bos(k["paket_fisek_cap"]))
                    throw new DogrulamaHatasi("paket_fisek_cap", "Fişek hakkının çapını seçin.");
                k["stok_takipli"] = 0L;
                k["birim"] = "paket";
            }
            else if (tur is "hizmet" or "kiralik_ekipman")
                k["stok_takipli"] = 0L;

            // Caliber is cleared on every non-ammo card.
            if (tur != "fisek") k["cap"] = null;

            // mevcut_stok yalnız hareketlerle değişir; formdan gelen değer kabul edilmez
            if (eski is null) k["mevcut_stok"] = 0L;
            else k["mevcut_stok"] = eski["mevcut_stok"];

            // depo sorumlusu fiyat alanlarını değiştiremez
            if (!Ic && app.Kimlik.Kullanici is not null && app.Kimlik.Rol == "depo_sorumlusu")
            {
                // For a new card, any nonzero sale price counts as a change. For an existing card,
                // a change in either the sale or the purchase price does.
                bool fiyatFarkli = eski is null
                    ? k.Ondalik("satis_fiyati") != 0
                    : k.Ondalik("satis_fiyati") != eski.Ondalik("satis_fiyati")
                      || k.Ondalik("alis_fiyati") != eski.Ondalik("alis_fiyati");
                if (fiyatFarkli)
                    throw new Hata("Fiyatları yalnız yönetici değiştirebilir; silah ve mühimmat sorumlusu fiyat alanlarına dokunamaz.");
            }
            // The same record is returned, modified in place.
            return k;
        }

        /// <summary>
        /// These are the same inflow movement types that StokHesapla adds to stock.
        /// </summary>
        public static bool GirisTuru(string tur) => tur is "alis" or "devir_acilis";
    }
}
