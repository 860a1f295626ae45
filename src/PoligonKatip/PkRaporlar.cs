/*
 * Holds the shared report plumbing and the operational report pages. Donem turns the bas/bit page
 * parameters into an ordered pair of yyyy-MM-dd strings; Filtre shows them as two date pickers
 * whose Göster button writes them back into the parameters and reloads the page. Excel wraps an
 * export button around rows built before it is clicked, Y formats a share as a percentage, and T
 * adapts row arrays for the tables. The pages cover the daily shooter log, cartridge stock with
 * FIFO lots, day-end differences, weapon maintenance, incidents, document expiry, identity access
 * and lane occupancy. GelirKirilimi at the end feeds the revenue page.
 */
using System.Windows;
using System.Windows.Controls;
using CY.Arayuz;
using CY.Veri;

namespace PoligonKatip;

/// <summary>
/// Rapor çekirdeği: dönem filtresi kartı, ortak Excel düğmesi ve sık kullanılan pay-yüzde / kırılım biçimleri.
/// </summary>
public static partial class PkRaporlar
{
    /// <summary>Sayfanın bağlam değerlerinden (varsayılanla) normalize dönem.</summary>
    public static (string Bas, string Bit) Donem(SayfaBaglami b, int varsayilanGun = 30)
    {
        // A missing or unparseable start falls back to varsayilanGun days before today, and the
        // end falls back to today.
        var bas = Alan.TarihCoz(Pk.Metin(b.Al("bas"))) ?? Pk.GunOnce(varsayilanGun);
        var bit = Alan.TarihCoz(Pk.Metin(b.Al("bit"))) ?? Tr.Bugun();
        // Reversed bounds are swapped so bas never sorts after bit; ordinal comparison matches
        // date order for yyyy-MM-dd text.
        if (string.CompareOrdinal(bit, bas) < 0) (bas, bit) = (bit, bas);
        return (bas, bit);
    }

    /// <summary>Dönem filtresi kartı: iki tarih + Göster + rapora özel denetimler.</summary>
    public static UIElement Filtre(SayfaBaglami b, string bas, string bit, params UIElement[] ekler)
    {
        // ParseExact expects bas and bit in yyyy-MM-dd form, the form Donem returns them in for
        // these pages.
        var d1 = Ui.Tarih(null, DateTime.ParseExact(bas, "yyyy-MM-dd", Pk.Inv), false, null, null);
        d1.Width = 150;
        var d2 = Ui.Tarih(null, DateTime.ParseExact(bit, "yyyy-MM-dd", Pk.Inv), false, null, null);
        d2.Width = 150;
        var etiket = Ui.Yazi("Dönem", false, 13, true, false);
        etiket.VerticalAlignment = VerticalAlignment.Center;
        var filtre = Ui.Buton("Göster", "ikincil", "filtre", () =>
        {
            // A cleared picker keeps the currently shown value instead of dropping the parameter.
            b.Parametreler["bas"] = d1.Deger?.ToString("yyyy-MM-dd", Pk.Inv) ?? bas;
            b.Parametreler["bit"] = d2.Deger?.ToString("yyyy-MM-dd", Pk.Inv) ?? bit;
            // The reload runs the report method again, and Donem reads the new parameters.
            b.Yenile();
        });
        var panel = new WrapPanel();
        // Extra controls follow the Göster button. Null entries are skipped, and only
        // FrameworkElement items get the spacing margin.
        foreach (var c in new UIElement?[] { etiket, d1, d2, filtre }.Concat(ekler))
            if (c != null)
            {
                if (c is FrameworkElement fe) fe.Margin = new Thickness(0, 4, 10, 4);
                panel.Children.Add(c);
            }
        return Ui.Kart(panel);
    }

    /// <summary>Liste kaynağından Excel (başlık + satırlar tek seferde).</summary>
    public static Button Excel(Uygulama app, string dosya, string sayfa, string[] basliklar,
        List<IReadOnlyList<object?>> satirlar, bool kimlikli = false)
        => Ui.Buton("Excel'e aktar", "hayalet", "excel", () =>
        {
            // The row list is read when the button is clicked, not when it is created, so it must
            // already be filled by then.
            if (satirlar.Count == 0) { app.Bildir("bilgi", "Aktarılacak satır yok."); return; }
            var yol = DisaAktar.Tablo(app, dosya + "-" + Tr.Bugun(), sayfa, basliklar, satirlar);
            // With kimlikli set and a successful export, a 'kimlik_disa_aktarma' entry is written;
            // the Kvkk page counts these.
            if (yol != null && kimlikli) app.KayitEkle("kimlik_disa_aktarma", null, null, sayfa + " kimlik bilgisiyle dışa aktarıldı (" + satirlar.Count + " satır)");
        });

    // ---------------------------------------------------------------- Biçim & kırılım

    private static string Y(decimal pay, decimal payda, int basamak = 1)
        => payda <= 0 ? "—" : "%" + Tr.SayiKisa(Pk.Yuvarla(pay / payda * 100m, basamak), basamak);

    /// <summary>
    /// Casts each row array to IEnumerable&lt;object?&gt; and materialises the list in the shape
    /// the tables take, as the hand-built row lists do elsewhere.
    /// </summary>
    private static List<IEnumerable<object?>> T(IEnumerable<object?[]> satirlar)
        => satirlar.Select(s => (IEnumerable<object?>)s).ToList();

    // ---------------------------------------------------------------- Günlük atıcı

    /// <summary>Seans bazında atıcı defteri: atıcı + silah + çap + fişek + merkezi kayıt durumu.</summary>
    public static object GunlukAtici(Uygulama app, SayfaBaglami b)
    {
        // A default of 0 days means that, without parameters, only today is shown.
        var (bas, bit) = Donem(b, 0);
        // Sorted by date and then entry time; the row click handler indexes this list.
        var seanslar = app.Listele("atis_seans", new() { ["tarih >="] = bas, ["tarih <="] = bit, ["durum !="] = "iptal" }, "tarih ASC, giris_saati ASC");
        // A session flagged as late is also counted as pending below if its status is not
        // 'girildi'.
        var gecikmeli = seanslar.Count(s => s.Bool("merkezi_kayit_gecikmeli"));
        // Any status other than 'girildi', including an empty one, counts as pending central
        // registration.
        var bekleyen = seanslar.Count(s => s.Metin("merkezi_kayit_durumu") != "girildi");
        var satirlar = new List<IEnumerable<object?>>();
        var excel = new List<IReadOnlyList<object?>>();
        foreach (var s in seanslar)
        {
            // The shooter and the line items are loaded with separate queries for each session.
            var atici = Pk.Bul(app, "atici", s["atici_id"]);
            var kalemler = app.Kalemler("atis_seans", s.Id);
            // Calibres come only from line items whose kalem_turu is in Pk.FisekTurleri. They are
            // deduplicated by display name and joined with commas.
            var fisek = string.Join(", ", kalemler.Where(k => Pk.FisekTurleri.Contains(k.Metin("kalem_turu")))
                .Select(k => Pk.CapAdi(app, k["cap"])).Distinct());
            // The time column adds the exit time only when one is set. Identity is masked. The
            // late badge replaces the status badge when the flag is set.
            satirlar.Add(new object?[]
            {
                Tr.TarihBicim(s["tarih"]),
                s.Metin("giris_saati") + (Cevir.Bos(s["cikis_saati"]) ? "" : "–" + s.Metin("cikis_saati")),
                Ui.IkiSatir(Pk.AdSoyad(atici), Pk.KimlikMaskeli(atici)),
                Pk.SilahOzeti(app, s, kalemler), fisek,
                Tr.SayiBicim(s["satin_alinan_fisek"]), Tr.SayiBicim(s["kullanilan_fisek"]),
                s.Bool("merkezi_kayit_gecikmeli") ? Ui.Rozet("Gecikmeli", "turuncu", true) : Ui.SecimRozeti(app, "atis_seans", "merkezi_kayit_durumu", s["merkezi_kayit_durumu"]),
                Tr.TarihSaatBicim(s["merkezi_kayit_zamani"]),
            });
            // The Excel row keeps entry and exit separate, adds seans_no and raw numbers, and its
            // 13 cells follow the order of baslik below.
            excel.Add(new object?[]
            {
                Tr.TarihBicim(s["tarih"]), s.Metin("seans_no"), s.Metin("giris_saati"), s.Metin("cikis_saati"),
                Pk.AdSoyad(atici), Pk.KimlikMaskeli(atici), Pk.SilahOzeti(app, s, kalemler), fisek,
                s.Tam("satin_alinan_fisek"), s.Tam("kullanilan_fisek"),
                app.Goster("atis_seans", "merkezi_kayit_durumu", s["merkezi_kayit_durumu"]),
                Tr.TarihSaatBicim(s["merkezi_kayit_zamani"]), s.Bool("merkezi_kayit_gecikmeli") ? "Evet" : "",
            });
        }
        // The header order must match the Excel row built above, cell for cell.
        string[] baslik = ["Tarih", "Seans", "Giriş", "Çıkış", "Atıcı", "Kimlik (maskeli)", "Silah", "Çap",
            "Satın alınan", "Kullanılan", "Merkezi kayıt", "Giriş zamanı", "Gecikmeli"];
        // The session tile's subtitle counts distinct shooters, and the pending tile opens the
        // 'merkezi-kayit' page when clicked.
        return Ui.Dikey(16,
            Filtre(b, bas, bit, Excel(app, "gunluk-atici", "Günlük atıcı", baslik, excel)),
            Ui.DengeliIzgara(new UIElement[]
            {
                Ui.Istatistik("Seans", seanslar.Count.ToString(Pk.Inv), "hedef", "mavi", seanslar.Select(s => s.Tam("atici_id")).Distinct().Count() + " atıcı"),
                Ui.Istatistik("Kullanılan fişek", Tr.SayiBicim(seanslar.Sum(s => s.Tam("kullanilan_fisek"))), "kutu", "turuncu", "Satın alınan " + Tr.SayiBicim(seanslar.Sum(s => s.Tam("satin_alinan_fisek")))),
                Ui.Istatistik("Merkezi kayıt bekleyen", bekleyen.ToString(Pk.Inv), "uyari", bekleyen > 0 ? "kirmizi" : "yesil", null, () => Gezgin.Sayfa("merkezi-kayit", null)),
                Ui.Istatistik("Gecikmeli giriş", gecikmeli.ToString(Pk.Inv), "saat", gecikmeli > 0 ? "turuncu" : "yesil"),
            }, 4, 16, 200),
            Ui.Kart(Ui.Tablo(new[]
                {
                    new TabloSutunu("Tarih", false, "Auto", 0, false), new TabloSutunu("Saat", false, "Auto", 0, false),
                    new TabloSutunu("Atıcı", false, "1.3*", 0, false), new TabloSutunu("Silah", false, "1.6*", 0, false),
                    new TabloSutunu("Çap", false, "Auto", 0, false), new TabloSutunu("Satın", true, "Auto", 0, false),
                    new TabloSutunu("Kullanılan", true, "Auto", 0, false), new TabloSutunu("Merkezi kayıt", false, "Auto", 0, false),
                    new TabloSutunu("Giriş zamanı", false, "Auto", 0, false),
                }, satirlar, null, i => Gezgin.Ac("atis_seans", seanslar[i].Id), "Dönemde seans yok.", true, null, true), "Seanslar"));
    }

    // ---------------------------------------------------------------- Fişek stok ve maliyet

    /// <summary>Stok değeri alış fiyatına göre yalnız muhasebe ve depo sorumlusuna açık.</summary>
    public static object FisekStok(Uygulama app, SayfaBaglami b)
    {
        // Only stock-tracked products are listed, sorted by type, calibre and name; row clicks
        // index this list.
        var urunler = app.Listele("urun", new() { ["stok_takipli"] = 1 }, "tur ASC, cap ASC, ad ASC");
        // Stock value is shown to the depo_sorumlusu and muhasebe roles only.
        var maliyetGorur = Pk.Rol(app, "depo_sorumlusu", "muhasebe");
        decimal toplam = 0;
        var satirlar = new List<IEnumerable<object?>>();
        var excel = new List<IReadOnlyList<object?>>();
        var lotlar = new List<IEnumerable<object?>>();
        var izler = new List<(string Tarih, object?[] Satir)>();
        foreach (var u in urunler)
        {
            var mevcut = u.Tam("mevcut_stok");
            // Value is stock times purchase price. The running total is summed even when it will
            // be hidden.
            var deger = mevcut * u.Ondalik("alis_fiyati");
            toplam += deger;
            // Kritik ve azami denetimi; ürün başına azami 0 ise üst sınır yoktur.
            var durum = u.Tam("kritik_stok") > 0 && mevcut <= u.Tam("kritik_stok") ? Ui.Rozet("Kritik", "kirmizi", true)
                : u.Tam("azami_stok") > 0 && mevcut > u.Tam("azami_stok") ? Ui.Rozet("Azami üstü", "sari", true) : Ui.Rozet("Normal", "yesil", true);
            // The critical check comes first, so a product at or below its critical level shows
            // "Kritik" even if an upper limit is also set.
            satirlar.Add(new object?[]
            {
                Ui.IkiSatir(u.Metin("ad"), u.Metin("kod")), Pk.CapAdi(app, u["cap"]), Ui.Kalin(Tr.SayiBicim(mevcut)),
                Pk.KutuMetni(mevcut, u.Tam("kutu_adet")) ?? "—", Tr.SayiBicim(u["kritik_stok"]), Tr.SayiBicim(u["azami_stok"]),
                durum, maliyetGorur ? Tr.ParaBicim(deger) : "—",
            });
            // Excel columns follow baslik, with stock value null when the user may not see it.
            excel.Add(new object?[] { u.Metin("kod"), u.Metin("ad"), Pk.CapAdi(app, u["cap"]), mevcut, Pk.KutuMetni(mevcut, u.Tam("kutu_adet")), u.Tam("kritik_stok"), u.Tam("azami_stok"), maliyetGorur ? deger : null });
            // Lots and the allocation trail are built only for 'fisek' products; other products
            // stop here.
            if (u.Metin("tur") != "fisek") continue;
            var fifo = Pk.Fifo(app, u.Id);
            // Only lots with stock still left are listed.
            foreach (var l in fifo.Lotlar.Where(l => l.Kalan > 0))
                lotlar.Add(new object?[] { u.Metin("ad"), l.LotNo, Tr.TarihBicim(l.Tarih), l.Tedarikci, Tr.SayiBicim(l.Adet), Ui.Kalin(Tr.SayiBicim(l.Kalan)) });
            // Each product adds its 15 newest session allocations by ordinal date. The trail table
            // sorts these again and keeps 15, so three products with 15 each collect 45 entries
            // and the table shows the latest 15 overall.
            foreach (var t in fifo.Tahsisler.Where(t => t.Tur == "seans").OrderByDescending(t => t.Tarih, StringComparer.Ordinal).Take(15))
                izler.Add((t.Tarih, new object?[] { Tr.TarihBicim(t.Tarih), u.Metin("ad"), t.LotNo, DefterlerSayfasi.AticiMetni(app, t.AticiId, true), app.GorunumAdi("atis_seans", t.SeansId), Tr.SayiBicim(t.Adet) }));
        }
        // Total ammunition sums stock over 'fisek' products only. The tile turns red when it
        // exceeds azami_muhimmat_adedi (default 60000).
        var toplamFisek = urunler.Where(u => u.Metin("tur") == "fisek").Sum(u => u.Tam("mevcut_stok"));
        var azami = Pk.AyarTam(app, "azami_muhimmat_adedi", 60000);
        // Header order matches the Excel row built in the loop.
        string[] baslik = ["Kod", "Ürün", "Çap", "Stok", "Kutu + açık", "Kritik", "Azami", "Stok değeri"];
        return Ui.Dikey(16,
            Ui.DengeliIzgara(new UIElement[]
            {
                Ui.Istatistik("Toplam mühimmat", Tr.SayiBicim(toplamFisek), "kutu", toplamFisek > azami ? "kirmizi" : "mavi", "İzin sınırı " + Tr.SayiBicim(azami)),
                Ui.Istatistik("Kritik ürün", urunler.Count(u => u.Tam("kritik_stok") > 0 && u.Tam("mevcut_stok") <= u.Tam("kritik_stok")).ToString(Pk.Inv), "uyari", "kirmizi"),
                Ui.Istatistik("Stok değeri", maliyetGorur ? Tr.ParaBicim(toplam) : "—", "para", "yesil", "Alış fiyatıyla"),
                Ui.Istatistik("Açık lot", lotlar.Count.ToString(Pk.Inv), "etiket", "mor"),
            }, 4, 16, 200),
            Ui.Kart(Ui.Tablo(new[]
                {
                    new TabloSutunu("Ürün", false, "1.6*", 0, false), new TabloSutunu("Çap", false, "Auto", 0, false),
                    new TabloSutunu("Stok", true, "Auto", 0, false), new TabloSutunu("Kutu + açık", false, "Auto", 0, false),
                    new TabloSutunu("Kritik", true, "Auto", 0, false), new TabloSutunu("Azami", true, "Auto", 0, false),
                    new TabloSutunu("Durum", false, "Auto", 0, false), new TabloSutunu("Değer", true, "Auto", 0, false),
                }, satirlar, null, i => Gezgin.Ac("urun", urunler[i].Id), "Kayıt bulunamadı.", true, null, true), "Stok durumu",
                Excel(app, "fisek-stok", "Fişek stok", baslik, excel)),
            Ui.Kart(Ui.Tablo(new[]
                {
                    new TabloSutunu("Ürün", false, "*", 0, false), new TabloSutunu("Lot", false, "Auto", 0, false),
                    new TabloSutunu("Giriş", false, "Auto", 0, false), new TabloSutunu("Tedarikçi", false, "*", 0, false),
                    new TabloSutunu("Giriş adedi", true, "Auto", 0, false), new TabloSutunu("Kalan", true, "Auto", 0, false),
                }, lotlar, null, null, "Açık lot yok.", true, null, true),
                "FIFO lot kalanları", null, "Seans satışları en eski lottan düşülür"),
            Ui.Kart(Ui.Tablo(new[]
                {
                    new TabloSutunu("Tarih", false, "Auto", 0, false), new TabloSutunu("Ürün", false, "*", 0, false),
                    new TabloSutunu("Lot", false, "Auto", 0, false), new TabloSutunu("Atıcı", false, "1.3*", 0, false),
                    new TabloSutunu("Seans", false, "Auto", 0, false), new TabloSutunu("Adet", true, "Auto", 0, false),
                }, T(izler.OrderByDescending(x => x.Tarih, StringComparer.Ordinal).Take(15).Select(x => x.Satir)), null, null, "Lot tahsisi yok.", true, null, true),
                "Lot izi: hangi atıcıya hangi lot satıldı (son 15)"));
    }

    // ---------------------------------------------------------------- Günlük sayım farkları

    /// <summary>Günlük kapanış farkları: fişek, silah ve kasa; sayım farkları ve personel tekrarları.</summary>
    public static object GunSonuFark(Uygulama app, SayfaBaglami b)
    {
        // Default period of 60 days.
        var (bas, bit) = Donem(b, 60);
        var para = Pk.ParaGorur(app);
        // Newest closings first; row clicks index this list.
        var kapanislar = app.Listele("gunluk_kapanis", new() { ["tarih >="] = bas, ["tarih <="] = bit }, "tarih DESC");
        // Cartridge and weapon badges are green only at exactly zero. The cash badge treats an
        // absolute difference up to 0.009 as zero. The incident count runs one query per closing.
        var satirlar = kapanislar.Select(k => new object?[]
        {
            Tr.TarihBicim(k["tarih"]), Ui.SecimRozeti(app, "gunluk_kapanis", "durum", k["durum"]), Tr.SayiBicim(k["seans_sayisi"]),
            Ui.Rozet(Tr.SayiBicim(k["fisek_fark_toplam"]), k.Tam("fisek_fark_toplam") == 0 ? "yesil" : "kirmizi", false),
            Ui.Rozet(Tr.SayiBicim(k["silah_fark"]), k.Tam("silah_fark") == 0 ? "yesil" : "kirmizi", false),
            para ? Ui.Rozet(Tr.ParaBicim(k["kasa_fark"]), Math.Abs(k.Ondalik("kasa_fark")) <= 0.009m ? "yesil" : "kirmizi", false) : "—",
            Pk.Metin(k["onaylayan"]), app.Say("olay", new() { ["gunluk_kapanis_id"] = k.Id }).ToString(Pk.Inv),
        }).ToList();
        // Item-level rows with a non-zero difference, carrying the counting staff id. These rows
        // are grouped below to find staff whose differences appear on at least two distinct days.
        var fark = app.Db.Satirlar(
            "SELECT g.`tarih`, g.`id` AS `gid`, k.`urun_id`, k.`beklenen`, k.`sayilan`, k.`fark`, k.`fark_aciklama`, g.`sayim_yapan_id` " +
            "FROM `gunluk_kapanis_kalem` k JOIN `gunluk_kapanis` g ON g.`id` = k.`kapanis_id` WHERE g.`tarih` >= ? AND g.`tarih` <= ? AND k.`fark` != 0 ORDER BY g.`tarih` DESC", bas, bit);
        // Personel bazında: aynı kişinin farklı günlerde tekrar eden fark satırları.
        var tekrar = fark.GroupBy(f => f.Tam("sayim_yapan_id"))
            .Where(g => g.Select(x => x.Metin("tarih")).Distinct().Count() >= 2)
            .Select(g => new object?[]
            {
                g.Key > 0 ? app.GorunumAdi("personel", g.Key) : "Belirtilmemiş",
                g.Select(x => x.Metin("tarih")).Distinct().Count().ToString(Pk.Inv), Tr.SayiBicim(g.Sum(x => x.Tam("fark"))),
            }).ToList();
        // The net cartridge tile sums signed differences, so +5 on one day and −5 on another net
        // to 0 and show green, while the subtitle still counts both difference rows.
        return Ui.Dikey(16,
            Filtre(b, bas, bit),
            Ui.DengeliIzgara(new UIElement[]
            {
                Ui.Istatistik("Kapanış", kapanislar.Count.ToString(Pk.Inv), "kilit", "mavi", kapanislar.Count(k => k.Metin("durum") == "onaylandi") + " onaylı"),
                Ui.Istatistik("Fişek farkı (net)", Tr.SayiBicim(kapanislar.Sum(k => k.Tam("fisek_fark_toplam"))), "kutu", kapanislar.Sum(k => k.Tam("fisek_fark_toplam")) == 0 ? "yesil" : "kirmizi", fark.Count + " fark satırı"),
                Ui.Istatistik("Silah farkı olan gün", kapanislar.Count(k => k.Tam("silah_fark") != 0).ToString(Pk.Inv), "hedef", kapanislar.Any(k => k.Tam("silah_fark") != 0) ? "kirmizi" : "yesil"),
                Ui.Istatistik("Kasa farkı", para ? Tr.ParaBicim(kapanislar.Sum(k => k.Ondalik("kasa_fark"))) : "—", "para", "turuncu"),
            }, 4, 16, 200),
            Ui.Kart(Ui.Tablo(new[]
                {
                    new TabloSutunu("Tarih", false, "Auto", 0, false), new TabloSutunu("Durum", false, "Auto", 0, false),
                    new TabloSutunu("Seans", true, "Auto", 0, false), new TabloSutunu("Fişek farkı", false, "Auto", 0, false),
                    new TabloSutunu("Silah farkı", false, "Auto", 0, false), new TabloSutunu("Kasa farkı", false, "Auto", 0, false),
                    new TabloSutunu("Onaylayan", false, "*", 0, false), new TabloSutunu("Olay", true, "Auto", 0, false),
                }, T(satirlar), null, i => Gezgin.Ac("gunluk_kapanis", kapanislar[i].Id), "Dönemde kapanış yok.", true, null, true), "Günlük farklar"),
            Ui.Kart(Ui.Tablo(new[]
                {
                    new TabloSutunu("Tarih", false, "Auto", 0, false), new TabloSutunu("Fişek", false, "*", 0, false),
                    new TabloSutunu("Beklenen", true, "Auto", 0, false), new TabloSutunu("Sayılan", true, "Auto", 0, false),
                    new TabloSutunu("Fark", true, "Auto", 0, false), new TabloSutunu("Açıklama", false, "1.5*", 0, false),
                }, T(fark.Select(f => new object?[] { Tr.TarihBicim(f["tarih"]), app.GorunumAdi("urun", f.Tam("urun_id")),
                    Tr.SayiBicim(f["beklenen"]), Tr.SayiBicim(f["sayilan"]), Tr.SayiBicim(f["fark"]), Pk.Metin(f["fark_aciklama"]) })),
                null, null, "Fişek sayım farkı yok.", true, null, true), "Fişek sayım farkları ve açıklamalar"),
            Ui.Kart(Ui.Tablo(new[]
                {
                    new TabloSutunu("Sayımı yapan", false, "*", 0, false), new TabloSutunu("Farklı gün", true, "Auto", 0, false),
                    new TabloSutunu("Toplam fark", true, "Auto", 0, false),
                }, T(tekrar), null, null, "Tekrar eden personel farkı yok.", true, null, false),
                "Personel bazında tekrar eden farklar"));
    }

    // ---------------------------------------------------------------- Silah bakım ve sayaç

    public static object SilahBakim(Uygulama app, SayfaBaglami b)
    {
        // All weapons, including scrapped ones, sorted by shots left before maintenance, lowest
        // first; row clicks index this list.
        var silahlar = app.Listele("silah", null, "bakima_kalan_atis ASC");
        var maliyetGorur = Pk.Rol(app, "depo_sorumlusu", "muhasebe");
        var satirlar = silahlar.Select(s =>
        {
            // Two count queries run for each weapon: jam or failure incidents, and maintenance
            // records.
            var ariza = app.Say("olay", new() { ["silah_id"] = s.Id, ["olay_turu"] = "silah_ariza_tutukluk" });
            var bakimlar = app.Say("silah_bakim", new() { ["silah_id"] = s.Id });
            // The next maintenance date is shown only when the text holds at least a full date.
            // The day count runs from today and is negative once the date has passed.
            var sonraki = Pk.Metin(s["sonraki_bakim_tarihi"]);
            // The shots-left badge is red at zero or below, yellow when Pk.BakimYakin is true, and
            // green otherwise.
            return new object?[]
            {
                Ui.IkiSatir(s.Metin("envanter_no") + " · " + s.Metin("marka") + " " + s.Metin("model"),
                    s.Metin("seri_no") + " · " + Pk.CapAdi(app, s["cap"])),
                Ui.SecimRozeti(app, "silah", "durum", s["durum"]),
                Tr.SayiBicim(s["toplam_atis"]), Ui.Rozet(Tr.SayiBicim(s["bakima_kalan_atis"]),
                    s.Tam("bakima_kalan_atis") <= 0 ? "kirmizi" : Pk.BakimYakin(app, s) ? "sari" : "yesil", false),
                sonraki.Length >= 10
                    ? Tr.TarihBicim(sonraki) + " (" + Tr.GunFarki(Tr.Bugun(), sonraki) + " gün)" : "—",
                bakimlar.ToString(Pk.Inv),
                maliyetGorur ? Tr.ParaBicim(s["bakim_maliyeti"]) : "—",
                ariza <= 0 ? "0" : Ui.Rozet(ariza.ToString(Pk.Inv), "kirmizi", false),
            };
        }).ToList();
        // The 20 newest maintenance records across all weapons, with no period filter.
        var bakim = app.Db.Satirlar("SELECT b.*, s.`envanter_no` FROM `silah_bakim` b JOIN `silah` s ON s.`id` = b.`silah_id` ORDER BY b.`tarih` DESC LIMIT 20");
        // The weapon count excludes scrapped ones, and the near-maintenance tile counts only
        // weapons in the 'depoda' state.
        return Ui.Dikey(16,
            Ui.DengeliIzgara(new UIElement[]
            {
                Ui.Istatistik("Silah", silahlar.Count(s => s.Metin("durum") != "hurda").ToString(Pk.Inv), "hedef", "mavi"),
                Ui.Istatistik("Bakım gerekli", silahlar.Count(s => s.Metin("durum") is "bakim_gerekli" or "arizali").ToString(Pk.Inv), "alet", "kirmizi"),
                Ui.Istatistik("Bakıma yakın", silahlar.Count(s => s.Metin("durum") == "depoda" && Pk.BakimYakin(app, s)).ToString(Pk.Inv), "saat", "sari"),
                Ui.Istatistik("Bakım maliyeti", maliyetGorur ? Tr.ParaBicim(silahlar.Sum(s => s.Ondalik("bakim_maliyeti"))) : "—", "para", "turuncu"),
            }, 4, 16, 200),
            Ui.Kart(Ui.Tablo(new[]
                {
                    new TabloSutunu("Silah", false, "2*", 0, false), new TabloSutunu("Durum", false, "Auto", 0, false),
                    new TabloSutunu("Toplam atış", true, "Auto", 0, false), new TabloSutunu("Bakıma kalan", false, "Auto", 0, false),
                    new TabloSutunu("Gün sınırı", false, "Auto", 0, false), new TabloSutunu("Bakım", true, "Auto", 0, false),
                    new TabloSutunu("Maliyet", true, "Auto", 0, false), new TabloSutunu("Arıza", false, "Auto", 0, false),
                }, T(satirlar), null, i => Gezgin.Ac("silah", silahlar[i].Id), "Kayıt bulunamadı.", true, null, true), "Silah bazında sayaç ve bakım"),
            Ui.Kart(Ui.Tablo(new[]
                {
                    new TabloSutunu("Tarih", false, "Auto", 0, false), new TabloSutunu("Silah", false, "Auto", 0, false),
                    new TabloSutunu("Tür", false, "Auto", 0, false), new TabloSutunu("Sayaç", true, "Auto", 0, false),
                    new TabloSutunu("İşlem", false, "*", 0, false), new TabloSutunu("Maliyet", true, "Auto", 0, false),
                }, T(bakim.Select(x => new object?[] { Tr.TarihBicim(x["tarih"]), x.Metin("envanter_no"),
                    app.Goster("silah_bakim", "bakim_turu", x["bakim_turu"]), Tr.SayiBicim(x["sayac_degeri"]),
                    Pk.Metin(x["yapilan_islem"]), maliyetGorur ? Tr.ParaBicim(x["maliyet"]) : "—" })),
                null, null, "Bakım kaydı yok.", true, null, true), "Son bakımlar"));
    }

    // ---------------------------------------------------------------- Denetim dosyası (olay)

    public static object OlayGuvenlik(Uygulama app, SayfaBaglami b)
    {
        // Default period of 180 days. tarih_saat has a time part, so the upper bound is extended
        // to the end of the last day.
        var (bas, bit) = Donem(b, 180);
        var olaylar = app.Listele("olay", new() { ["tarih_saat >="] = bas, ["tarih_saat <="] = bit + " 23:59:59" }, "tarih_saat DESC");
        // Chart bars are grouped by incident type and ordered by count, largest first.
        var turler = olaylar.GroupBy(o => o.Metin("olay_turu")).OrderByDescending(g => g.Count())
            .Select(g => (app.Goster("olay", "olay_turu", g.Key), (double)g.Count())).ToList();
        // Only closed incidents that have a closing date enter the average.
        var kapanan = olaylar.Where(o => o.Metin("durum") == "kapandi" && !Cevir.Bos(o["kapanis_tarihi"])).ToList();
        // Average days from the incident's day to its closing date, or 0 when there are none.
        // Example: closings after 2 and 5 days average 3.5.
        var ort = kapanan.Count > 0 ? kapanan.Average(o => Tr.GunFarki(Pk.Gun(o["tarih_saat"]), o["kapanis_tarihi"])) : 0;
        // The 20 most recently blacklisted shooters, independent of the period.
        var kara = app.Listele("atici", new() { ["kara_liste"] = 1 }, "kara_liste_tarihi DESC", 20);
        return Ui.Dikey(16,
            Filtre(b, bas, bit),
            Ui.DengeliIzgara(new UIElement[]
            {
                Ui.Istatistik("Olay", olaylar.Count.ToString(Pk.Inv), "uyari", "mavi", olaylar.Count(o => o.Metin("agirlik") is "yuksek" or "kritik") + " yüksek / kritik"),
                Ui.Istatistik("Açık olay", olaylar.Count(o => o.Metin("durum") == "acik").ToString(Pk.Inv), "saat", olaylar.Any(o => o.Metin("durum") == "acik") ? "kirmizi" : "yesil"),
                Ui.Istatistik("Kolluk bildirimi", olaylar.Count(o => o.Bool("kolluk_bildirimi")).ToString(Pk.Inv), "kalkan", "mor"),
                Ui.Istatistik("Ort. kapanma", Tr.SayiKisa((decimal)ort) + " gün", "takvim", "turuncu"),
            }, 4, 16, 200),
            turler.Count > 0 ? Ui.Kart(Ui.CubukGrafik(turler, "sayi", 170, "ana"), "Olay türleri") : null,
            Ui.Kart(Ui.Tablo(new[]
                {
                    new TabloSutunu("Olay", false, "Auto", 0, false), new TabloSutunu("Tarih", false, "Auto", 0, false),
                    new TabloSutunu("Tür", false, "*", 0, false), new TabloSutunu("Ağırlık", false, "Auto", 0, false),
                    new TabloSutunu("Atıcı", false, "*", 0, false), new TabloSutunu("Kolluk", false, "Auto", 0, false),
                    new TabloSutunu("Durum", false, "Auto", 0, false),
                }, T(olaylar.Select(o => new object?[]
                {
                    o.Metin("olay_no"), Tr.TarihSaatBicim(o["tarih_saat"]), app.Goster("olay", "olay_turu", o["olay_turu"]),
                    Ui.SecimRozeti(app, "olay", "agirlik", o["agirlik"]), Cevir.Bos(o["atici_id"]) ? "—" : app.GorunumAdi("atici", o.Tam("atici_id")),
                    o.Bool("kolluk_bildirimi") ? "Bildirildi" : "—", Ui.SecimRozeti(app, "olay", "durum", o["durum"]),
                })), null, i => Gezgin.Ac("olay", olaylar[i].Id), "Dönemde olay yok.", true, null, true), "Olay kayıtları"),
            Ui.Kart(Ui.Tablo(new[]
                {
                    new TabloSutunu("Atıcı", false, "*", 0, false), new TabloSutunu("Tarih", false, "Auto", 0, false),
                    new TabloSutunu("Neden", false, "2*", 0, false),
                }, T(kara.Select(a => new object?[] { Pk.AdSoyad(a), Tr.TarihBicim(a["kara_liste_tarihi"]), Tr.Kisalt(Pk.Metin(a["kara_liste_nedeni"]), 140) })),
                null, null, "Kara listede atıcı yok.", true, null, false), "Kara listedeki atıcılar"));
    }

    // ---------------------------------------------------------------- Belge bitişleri

    public static object BelgeBitis(Uygulama app, SayfaBaglami b)
    {
        // The window ends 60 days after today. Each source below includes every entry ending on or
        // before it.
        var sinir = Tr.TarihEkle(Tr.Bugun(), 60, "day");
        var satirlar = new List<(string Tur, string Sahip, string BelgeNo, string Bitis, int Kalan, string Sayfa, long Id)>();
        // Tracked documents have no lower bound, so all already-expired ones are included.
        foreach (var kb in app.Listele("belge_takip", new() { ["bitis_tarihi <="] = sinir }, "bitis_tarihi ASC"))
        {
            // The owner label depends on sahip_turu, and any other value is shown as "Tesis".
            var sahip = kb.Metin("sahip_turu") switch
            {
                "personel" => app.GorunumAdi("personel", kb.Tam("personel_id")),
                "silah" => app.GorunumAdi("silah", kb.Tam("silah_id")),
                _ => "Tesis",
            };
            // Each tuple keeps the target page and record id, so a row click opens the source
            // record.
            satirlar.Add((app.Goster("belge_takip", "belge_turu", kb["belge_turu"]), sahip, kb.Metin("belge_no"), kb.Metin("bitis_tarihi"), Tr.GunFarki(Tr.Bugun(), kb["bitis_tarihi"]), "belge_takip", kb.Id));
        }
        // Facility weapon licences, excluding scrapped weapons, with no lower bound.
        foreach (var s in app.Listele("silah", new() { ["ruhsat_bitis <="] = sinir, ["durum !="] = "hurda" }, "ruhsat_bitis ASC"))
            satirlar.Add(("Poligon silahı ruhsatı", s.Metin("envanter_no") + " " + s.Metin("marka"), s.Metin("ruhsat_belge_no"), s.Metin("ruhsat_bitis"),
                Tr.GunFarki(Tr.Bugun(), s["ruhsat_bitis"]), "silah", s.Id));
        // Shooter licences are limited to active ones that expired at most 60 days ago, unlike the
        // two sources above.
        foreach (var r in app.Listele("atici_silah", new() { ["ruhsat_bitis <="] = sinir, ["ruhsat_bitis >="] = Pk.GunOnce(60), ["aktif"] = 1 }, "ruhsat_bitis ASC"))
            satirlar.Add(("Atıcı ruhsatı · " + app.Goster("atici_silah", "ruhsat_turu", r["ruhsat_turu"]),
                app.GorunumAdi("atici", r.Tam("atici_id")), r.Metin("ruhsat_no"), r.Metin("ruhsat_bitis"),
                Tr.GunFarki(Tr.Bugun(), r["ruhsat_bitis"]), "atici_silah", r.Id));
        // The three sources are merged and ordered by end date; row clicks index this sorted list.
        satirlar = satirlar.OrderBy(s => s.Bitis, StringComparer.Ordinal).ToList();
        // A negative day count is shown as "Doldu" with the number of days since expiry, for
        // example −4 becomes "Doldu (4 gün)".
        static string Durum(int kalan) => kalan < 0 ? "Doldu (" + -kalan + " gün)" : kalan + " gün";
        // Bitmiş, 30 ve 60 gün içinde bitecek; üçü tek listede.
        var suresiDolan = satirlar.Count(s => s.Kalan < 0);
        // Expired entries have a negative count; 0 through 30 falls in the first future bucket.
        var otuz = satirlar.Count(s => s.Kalan is >= 0 and <= 30);
        // 31 through 60 falls in the second bucket, so the three tiles do not overlap.
        var altmis = satirlar.Count(s => s.Kalan is > 30 and <= 60);
        string[] baslik = ["Belge", "Sahibi", "Belge no", "Bitiş", "Kalan gün"];
        // The total-documents tile counts every belge_takip row, not only those in the list.
        return Ui.Dikey(16,
            Ui.DengeliIzgara(new UIElement[]
            {
                Ui.Istatistik("Süresi dolmuş", suresiDolan.ToString(Pk.Inv), "uyari", "kirmizi"),
                Ui.Istatistik("30 gün içinde", otuz.ToString(Pk.Inv), "saat", "sari"),
                Ui.Istatistik("31–60 gün", altmis.ToString(Pk.Inv), "takvim", "mavi"),
                Ui.Istatistik("Toplam belge", app.Say("belge_takip", null).ToString(Pk.Inv), "sertifika", "yesil"),
            }, 4, 16, 200),
            Ui.Kart(Ui.Tablo(new[]
                {
                    new TabloSutunu("Belge", false, "1.5*", 0, false), new TabloSutunu("Sahibi", false, "*", 0, false),
                    new TabloSutunu("Belge no", false, "Auto", 0, false), new TabloSutunu("Bitiş", false, "Auto", 0, false),
                    new TabloSutunu("Kalan", false, "Auto", 0, false),
                }, T(satirlar.Select(s => new object?[]
                {
                    s.Tur, s.Sahip, s.BelgeNo, Tr.TarihBicim(s.Bitis),
                    Ui.Rozet(Durum(s.Kalan), s.Kalan < 0 ? "kirmizi" : s.Kalan <= 30 ? "sari" : "mavi", false),
                })), null, i => Gezgin.Ac(satirlar[i].Sayfa, satirlar[i].Id), "60 gün içinde biten belge ya da ruhsat yok.", true, null, true),
                "Bitmiş, 30 ve 60 gün içinde bitecek belgeler", Excel(app, "belge-bitis", "Belge bitişleri", baslik,
                    satirlar.Select(s => (IReadOnlyList<object?>)new object?[] { s.Tur, s.Sahip, s.BelgeNo, Tr.TarihBicim(s.Bitis), s.Kalan }).ToList())));
    }

    // ---------------------------------------------------------------- Kimlik ve KVKK

    public static object Kvkk(Uygulama app, SayfaBaglami b)
    {
        // Default period of 30 days.
        var (bas, bit) = Donem(b, 30);
        // The five identity-related actions, compared on the date part of tarih, newest first and
        // capped at 300 rows.
        var erisim = app.Db.Satirlar("SELECT * FROM sistem_kayit WHERE islem IN ('kimlik_goruntuleme','kimlik_disa_aktarma','anonimlestirildi','kara_listeye_alindi','kara_listeden_cikarildi') AND substr(tarih,1,10) >= ? AND substr(tarih,1,10) <= ? ORDER BY tarih DESC LIMIT 300", bas, bit);
        // A count per action over the same period, used by the tiles.
        long Say(string islem) => app.Db.DegerTam("SELECT COUNT(*) FROM sistem_kayit WHERE islem = ? AND substr(tarih,1,10) >= ? AND substr(tarih,1,10) <= ?", islem, bas, bit);
        // The retention setting (default 10 years) is used here only in the tile caption; the list
        // itself comes from Pk.SaklamaSuresiDolanlar.
        var dolmus = Pk.SaklamaSuresiDolanlar(app);
        var saklama = Pk.AyarTam(app, "saklama_suresi_yil", 10);
        // Shooters with contact consent, excluding anonymised ones.
        var iletisim = app.Db.DegerTam("SELECT COUNT(*) FROM `atici` WHERE `acik_riza_iletisim` = 1 AND COALESCE(`anonim`,0) = 0");
        // Non-anonymised shooters with no notice date recorded.
        var eksikRiza = app.Db.DegerTam("SELECT COUNT(*) FROM `atici` WHERE `kvkk_aydinlatma_tarihi` IS NULL AND COALESCE(`anonim`,0) = 0");
        // The anonymise button is added only when Pk.Yetkili is true; otherwise the cell is null.
        var satirlar = dolmus.Select(a => new object?[] { a.Metin("atici_no"), Pk.AdSoyad(a), Pk.KimlikMaskeli(a), Tr.TarihBicim(a["son_ziyaret"]),
            Pk.Yetkili(app) ? Ui.Buton("Anonimleştir", "tehlike", "sil", () =>
            {
                // Declining the confirmation returns before anything is changed.
                if (!Ileti.Sor(Pk.AdSoyad(a) + " kaydındaki kimlik, iletişim ve belge bilgileri kalıcı olarak silinecek; seans ve defter satırları kimliksiz kalacak. Emin misiniz?", "Anonimleştirme", "Anonimleştir", "Vazgeç")) return;
                // Only a successful anonymisation announces the change and reloads the page.
                if (KayitIslemleri.Dene(app, () => Pk.Anonimlestir(app, a.Id))) { KayitIslemleri.Duyur("atici", a.Id); b.Yenile(); }
            }) : null }).ToList();
        return Ui.Dikey(16,
            Filtre(b, bas, bit),
            Ui.Uyari("Kimlik verisi listelerde ve belgelerde maskelenir (12*******34). Maskesiz görüntüleme ve kimlikli dışa aktarma yalnız yönetici ve resepsiyonda açıktır ve her biri burada kayda geçer. VERBİS kaydı ve yasal saklama süresi mevzuatla teyit edilmelidir.", "bilgi"),
            Ui.DengeliIzgara(new UIElement[]
            {
                Ui.Istatistik("Maskesiz görüntüleme", Say("kimlik_goruntuleme").ToString(Pk.Inv), "goz", "mavi", "Dönemde"),
                Ui.Istatistik("Kimlikli dışa aktarma", Say("kimlik_disa_aktarma").ToString(Pk.Inv), "indir", "turuncu"),
                Ui.Istatistik("Saklama süresi dolan", dolmus.Count.ToString(Pk.Inv), "arsiv", dolmus.Count > 0 ? "kirmizi" : "yesil", "Son ziyaret + " + saklama + " yıl"),
                Ui.Istatistik("İletişim izni", iletisim.ToString(Pk.Inv), "mesaj", "yesil", eksikRiza + " atıcıda aydınlatma eksik"),
            }, 4, 16, 200),
            Ui.Kart(Ui.Tablo(new[]
                {
                    new TabloSutunu("Atıcı no", false, "Auto", 0, false), new TabloSutunu("Ad soyad", false, "*", 0, false),
                    new TabloSutunu("Kimlik", false, "Auto", 0, false), new TabloSutunu("Son ziyaret", false, "Auto", 0, false),
                    new TabloSutunu("", false, "Auto", 0, false),
                }, T(satirlar), null, null, "Saklama süresi dolan atıcı yok.", true, null, false), "Anonimleştirme listesi"),
            Ui.Kart(Ui.Tablo(new[]
                {
                    new TabloSutunu("Zaman", false, "Auto", 0, false), new TabloSutunu("Kullanıcı", false, "Auto", 0, false),
                    new TabloSutunu("İşlem", false, "Auto", 0, false), new TabloSutunu("Kayıt", false, "*", 0, false),
                    new TabloSutunu("Ayrıntı", false, "1.5*", 0, false),
                }, T(erisim.Select(k => new object?[]
                {
                    Tr.TarihSaatBicim(k["tarih"]), k.Metin("kullanici_ad"), app.IslemAdi(k.Metin("islem"), k.MetinVeyaNull("varlik")),
                    k.Metin("varlik") == "atici" && k.Tam("kayit_id") > 0 ? app.GorunumAdi("atici", k.Tam("kayit_id")) : "—",
                    k.Metin("ozet"),
                })), null, null, "Dönemde kimlik görüntüleme kaydı yok.", true, null, true), "Kimlik erişim kaydı"));
    }

    // ---------------------------------------------------------------- Hat doluluğu

    /// <summary>Hat × gün ısı tablosu: kapanmış seans süresinin günlük çalışma süresine oranı; rezervasyon ve gelmeme özeti.</summary>
    public static object HatDoluluk(Uygulama app, SayfaBaglami b)
    {
        // A default of 13 days back plus today gives 14 day columns.
        var (bas, bit) = Donem(b, 13);
        var gunler = new List<string>();
        // Day columns run from bas to bit and are capped at 62. Days past the cap have no column
        // and are left out of the lane averages.
        for (var g = bas; string.CompareOrdinal(g, bit) <= 0 && gunler.Count < 62; g = Tr.TarihEkle(g, 1, "day"))
            gunler.Add(g);
        // Every lane except closed ones gets a row.
        var hatlar = app.Listele("hat", new() { ["durum !="] = "kapali" }, "siralama ASC, hat_no ASC");
        // Working minutes per day come from a setting (default 600) and are kept at 1 or more for
        // the divisions below.
        var gunlukCalisma = Math.Max(1, Pk.AyarTam(app, "gunluk_calisma_dk", 600));
        // Minutes of closed sessions per lane and day, keyed as "laneId|date". GROUP BY keeps the
        // keys unique for ToDictionary.
        var dakika = app.Db.Satirlar(
            "SELECT `hat_id`, `tarih`, SUM(COALESCE(`sure_dk`,0)) AS `dk` FROM `atis_seans` WHERE `durum` = 'kapali' AND `tarih` >= ? AND `tarih` <= ? GROUP BY `hat_id`, `tarih`", bas, bit)
            .ToDictionary(r => r.Tam("hat_id") + "|" + r.Metin("tarih"), r => r.Ondalik("dk"), StringComparer.Ordinal);
        // Day column headers are day.month, cut from the yyyy-MM-dd text.
        var hatSutunlari = new List<TabloSutunu> { new TabloSutunu("Hat", false, "Auto", 0, false) };
        hatSutunlari.AddRange(gunler.Select(g => new TabloSutunu(g.Substring(8, 2) + "." + g.Substring(5, 2), true, "Auto", 0, false)));
        hatSutunlari.Add(new TabloSutunu("Ort.", true, "Auto", 0, false));
        var satirlar = new List<IEnumerable<object?>>();
        decimal toplamDk = 0;
        foreach (var h in hatlar)
        {
            var satir = new List<object?> { Ui.Kalin(h.Metin("hat_no")) };
            decimal hatDk = 0;
            foreach (var gun in gunler)
            {
                // A lane and day with no sessions leave dk at 0, and the cell shows a dot.
                dakika.TryGetValue(h.Id + "|" + gun, out var dk);
                hatDk += dk;
                // Example: 300 of 600 minutes gives 50%, which falls in the orange band. The bands
                // start at 70, 40 and 15.
                var oran = Pk.Yuvarla(dk / gunlukCalisma * 100m, 0);
                satir.Add(dk == 0 ? "·" : Ui.Rozet("%" + Tr.SayiBicim(oran), oran >= 70 ? "kirmizi" : oran >= 40 ? "turuncu" : oran >= 15 ? "sari" : "gri", false));
            }
            toplamDk += hatDk;
            // Lane average over all shown days. Example: 1200 minutes over 14 days at 600 gives
            // 1200 / 8400 × 100 = 14.3%.
            satir.Add(Ui.Kalin("%" + Tr.SayiKisa(Pk.Yuvarla(hatDk / (gunlukCalisma * gunler.Count) * 100m, 1))));
            satirlar.Add(satir);
        }
        // Sessions are counted by the hour taken from the first two characters of giris_saati.
        var seansSaat = app.Db.Satirlar(
            "SELECT CAST(substr(`giris_saati`,1,2) AS INTEGER) AS `s`, COUNT(*) AS `n` FROM `atis_seans` WHERE `durum` != 'iptal' AND `tarih` >= ? AND `tarih` <= ? GROUP BY `s` ORDER BY `s`", bas, bit)
            .Select(r => (r.Tam("s").ToString("00", Pk.Inv) + ":00", (double)r.Tam("n"))).ToList();
        var rezervasyonlar = app.Listele("rezervasyon", new() { ["tarih >="] = bas, ["tarih <="] = bit }, "tarih ASC");
        var kaynak = rezervasyonlar.GroupBy(r => r.Metin("kaynak"))
            .Select(g => (app.Goster("rezervasyon", "kaynak", g.Key), (double)g.Count())).ToList();
        // No-show bookings are those with durum 'gelmedi'.
        var kacanlar = rezervasyonlar.Where(r => r.Metin("durum") == "gelmedi").ToList();
        // The rate's denominator counts only 'geldi' and 'gelmedi'; other statuses are ignored.
        // Example: 2 no-shows among 20 settled bookings give 10%, which stays green because red
        // starts above 10.
        var sonuclanan = rezervasyonlar.Count(r => r.Metin("durum") is "geldi" or "gelmedi");
        var gelmedi = sonuclanan > 0 ? kacanlar.Count * 100m / sonuclanan : 0m;
        // Lost revenue per no-show is the lane price for the booked duration minus the deposit. A
        // booking whose lane is not found adds 0, and the total is clamped at 0 only when
        // displayed.
        var kayip = kacanlar.Sum(r =>
        {
            var hatKaydi = Pk.Bul(app, "hat", r["hat_id"]);
            if (hatKaydi == null) return 0m;
            var sure = Pk.SureDk(r["baslangic_saati"], r["bitis_saati"]);
            return Pk.HatUcreti(app, hatKaydi, sure).Tutar - r.Ondalik("kapora");
        });
        var aktifHat = hatlar.Count(h => h.Metin("durum") == "aktif");
        // Minutes come from every non-closed lane, but capacity counts only lanes with durum
        // 'aktif'. It is 0 when no lane is active.
        var genelOran = aktifHat > 0 ? toplamDk / (gunlukCalisma * aktifHat * Math.Max(1, gunler.Count)) * 100m : 0m;
        return Ui.Dikey(16,
            Filtre(b, bas, bit),
            Ui.DengeliIzgara(new UIElement[]
            {
                Ui.Istatistik("Genel doluluk", "%" + Tr.SayiKisa(Pk.Yuvarla(genelOran, 1)), "izgara", "mavi", "Günlük " + gunlukCalisma + " dk × aktif hat"),
                Ui.Istatistik("Rezervasyon", rezervasyonlar.Count.ToString(Pk.Inv), "takvim", "mor", rezervasyonlar.Count(r => r.Metin("durum") == "geldi") + " geldi"),
                Ui.Istatistik("Gelmedi oranı", "%" + Tr.SayiKisa(Pk.Yuvarla(gelmedi, 1)), "kapat", gelmedi > 10 ? "kirmizi" : "yesil", kacanlar.Count + " rezervasyon"),
                Ui.Istatistik("Kayıp gelir (tahmini)", Pk.ParaGorur(app) ? Tr.ParaBicim(Math.Max(0m, kayip)) : "—", "para", "turuncu", "Hat ücreti − kapora"),
            }, 4, 16, 200),
            Ui.Kart(Ui.Tablo(hatSutunlari, satirlar, null, null, "Hat yok.", true, null, true), "Hat × gün doluluk ısı tablosu", null, "Kapanmış seans süresi / günlük çalışma süresi"),
            Ui.Izgara(new UIElement[]
            {
                Ui.Kart(seansSaat.Count > 0 ? Ui.CubukGrafik(seansSaat, "sayi", 170, "ana") : Ui.Bos("Veri yok.", "grafik"), "En yoğun giriş saatleri"),
                Ui.Kart(kaynak.Count > 0 ? Ui.HalkaGrafik(kaynak, rezervasyonlar.Count.ToString(Pk.Inv), "rezervasyon", 140, "sayi", true) : Ui.Bos("Rezervasyon yok.", "takvim"), "Rezervasyon kaynağı"),
            }, 2, 16, 360));
    }

    // ---------------------------------------------------------------- Gelir kırılımı
    public sealed record GelirKalemi(string Ad, decimal Tutar);

    /// <summary>Gelir kırılımı: seans kalem türlerine göre tutarlar, üyelik / paket ve kurs gelirleri.</summary>
    public static List<GelirKalemi> GelirKirilimi(Uygulama app, string bas, string bit)
    {
        // Tutar seans üzerindeki kalem toplamı; iptal edilen seans hariç tutulur.
        decimal Kalem(string[] turler) => app.Db.DegerOndalik(
            "SELECT COALESCE(SUM(k.`tutar`),0) FROM `atis_seans_kalem` k JOIN `atis_seans` s ON s.`id` = k.`seans_id` " +
            "WHERE s.`durum` != 'iptal' AND s.`tarih` >= ? AND s.`tarih` <= ? AND k.`kalem_turu` IN (" + string.Join(",", turler.Select(t => "'" + t + "'")) + ")", bas, bit);
        // Memberships count at full price in the period they start, not when they are collected.
        var uyelik = app.Db.DegerOndalik(
            "SELECT COALESCE(SUM(`tutar`),0) FROM `uyelik` WHERE `durum` != 'iptal' AND `baslangic_tarihi` >= ? AND `baslangic_tarihi` <= ?", bas, bit);
        // Participant fees of non-cancelled courses that start in the period.
        var kurs = app.Db.DegerOndalik(
            "SELECT COALESCE(SUM(c.`ucret`),0) FROM `kurs_katilimci` c JOIN `kurs` k ON k.`id` = c.`kurs_id` " +
            "WHERE k.`durum` != 'iptal' AND k.`baslangic_tarihi` >= ? AND k.`baslangic_tarihi` <= ?", bas, bit);
        // Seven items in a fixed order; 'ekipman' and 'urun' lines are combined into one item.
        return
        [
            new("Hat ücreti", Kalem(["hat_ucreti"])), new("Fişek", Kalem(["poligon_fisegi"])),
            new("Silah kirası", Kalem(["silah_kirasi"])), new("Ekipman ve ürün", Kalem(["ekipman", "urun"])),
            new("Hizmet", Kalem(["hizmet"])), new("Üyelik / paket", uyelik), new("Kurs", kurs),
        ];
    }
}
