/*
 * Builds a page with one institution's current-account statement for a chosen period and a list of
 * its personnel's closed shooting sessions in that period. Ciz reads the institution and the
 * period from the page context parameters and draws filter controls. Filtrele writes the chosen
 * values back into those parameters and refreshes, so every change re-runs Ciz. The statement gets
 * an opening balance and a running balance from the account movements, along with summary figures
 * and export and collection buttons. The second table comes from PersonelDokumu, which turns each
 * closed session into one PersonelAtisi record.
 */
using System.Windows;
using System.Windows.Controls;
using CY.Arayuz;
using CY.Belge;
using CY.Veri;
using static CY.Arayuz.Ui;

namespace PoligonKatip;

/// <summary>Bir kurumun dönem cari ekstresi ve aynı dönemde kurum personelinin kapanmış atış seanslarının dökümü.</summary>
public static class KurumEkstreSayfasi
{
    public static object Ciz(Uygulama app, SayfaBaglami b)
    {
        // When Pk.ParaGorur is false, only a warning is returned and none of the page is built.
        if (!Pk.ParaGorur(app)) return Uyari("Kurum ekstresini yalnız resepsiyon, muhasebe ve yönetici görebilir.");
        // The "kurum" parameter wins, and "cari" is read only when "kurum" is empty.
        string gelen = Pk.Metin(b.Al("kurum")); if (string.IsNullOrEmpty(gelen)) gelen = Pk.Metin(b.Al("cari"));
        // Empty or non-numeric input gives 0, which means no institution has been chosen yet.
        long kurumId = Cevir.SayisalMi(gelen) ? Cevir.Tam(gelen) : 0;
        if (kurumId == 0 && b.Varlik == "kurum" && b.Id is { } oid) kurumId = oid;
        var kurumlar = app.Listele("kurum", null, "unvan ASC");
        // With still no choice, the institution with the largest balance is chosen. This calls
        // KurumBakiye once per institution. If the list is empty, the id stays 0 and the
        // empty-state card below is shown.
        if (kurumId == 0) kurumId = kurumlar.OrderByDescending(x => Pk.KurumBakiye(app, x.Id)).FirstOrDefault()?.Id ?? 0;
        // The default period runs from 180 days back to today. Both strings must be yyyy-MM-dd, or
        // the ParseExact calls below throw.
        string bas = Alan.TarihCoz(Pk.Metin(b.Al("bas"))) ?? Pk.GunOnce(180);
        string bit = Alan.TarihCoz(Pk.Metin(b.Al("bit"))) ?? Tr.Bugun();
        var sec = Ui.Secim(null, kurumlar.Select(x => new SecimOgesi(x.Id.ToString(Pk.Inv), x.Metin("unvan"))),
            kurumId > 0 ? kurumId.ToString(Pk.Inv) : null, "Kurum seçin…");
        sec.Width = 320;
        var d1 = Ui.Tarih(null, DateTime.ParseExact(bas, "yyyy-MM-dd", Pk.Inv));
        d1.Width = 150;
        var d2 = Ui.Tarih(null, DateTime.ParseExact(bit, "yyyy-MM-dd", Pk.Inv));
        d2.Width = 150;
        void Filtrele()
        {
            b.Parametreler["kurum"] = sec.SeciliDeger;
            // If "cari" stayed and no institution were selected, the fallback above would bring
            // the old value back.
            b.Parametreler.Remove("cari");     // eski tür link gelmesin
            // An empty date picker keeps the current boundary.
            b.Parametreler["bas"] = d1.Deger?.ToString("yyyy-MM-dd", Pk.Inv) ?? bas;
            b.Parametreler["bit"] = d2.Deger?.ToString("yyyy-MM-dd", Pk.Inv) ?? bit;
            b.Yenile();
        }
        // A dropdown change refreshes at once, but date changes apply only when "Göster" is
        // pressed.
        sec.Degisti += (_, _) => Filtrele();
        var cubuk = new WrapPanel();
        foreach (var c in new UIElement[] { sec, d1, d2, Ui.Buton("Göster", "ikincil", "filtre", Filtrele) })
        {
            if (c is FrameworkElement f) f.Margin = new Thickness(0, 4, 10, 4);
            cubuk.Children.Add(c);
        }
        var ic = Ui.Dikey(16, Ui.Kart(cubuk));
        // An id of 0 or an unknown id gives null here.
        var kurum = Pk.Bul(app, "kurum", kurumId);
        if (kurum is null)
        {
            ic.Children.Add(Ui.Bos("Kurum kaydı yok.", "bina", Ui.Buton("Kurum ekle", "ana", "ekle", () => Gezgin.YeniKayit("kurum"))));
            return ic;
        }
        var hareketler = Pk.CariHareketler(app, kurum.Id);
        // Dates are compared as ordinal strings, which matches date order only because both sides
        // are yyyy-MM-dd. For example, borç 1000 and alacak 400 before bas give a devir of 600.
        var devir = hareketler.Where(h => string.CompareOrdinal(h.Tarih, bas) < 0).Sum(h => h.Borc - h.Alacak);
        // Both period bounds are inclusive.
        var donem = hareketler.Where(h => string.CompareOrdinal(h.Tarih, bas) >= 0 && string.CompareOrdinal(h.Tarih, bit) <= 0).ToList();
        decimal yuruyen = devir;
        // The first row is the opening balance, with its debit, credit and due-date cells left
        // empty.
        var satirlar = new List<IEnumerable<object>>
        {
            new object[] { Tr.TarihBicim(bas), "Devir", "Dönem başı bakiyesi", null!, null!, null!, Ui.Kalin(Tr.ParaBicim(devir)) }
        };
        foreach (var h in donem)
        {
            // Continuing the example, borç 250 raises the balance to 850 and alacak 300 lowers it
            // to 550. The last value is also the footer's closing balance.
            yuruyen += h.Borc - h.Alacak;
            satirlar.Add(new object[] { Tr.TarihBicim(h.Tarih), h.Tur, h.Aciklama,
                h.Borc > 0 ? Tr.ParaBicim(h.Borc) : string.Empty, h.Alacak > 0 ? Tr.ParaBicim(h.Alacak) : string.Empty,
                h.Vade.Length > 0 ? Tr.TarihBicim(h.Vade) : string.Empty, Tr.ParaBicim(yuruyen) });
        }
        // The current balance comes from KurumBakiye and is separate from yuruyen, which stops at
        // bit.
        decimal guncel = Pk.KurumBakiye(app, kurum.Id);
        var gecen = Pk.VadesiGecen(app, kurum.Id);
        // The balance card turns red only when a positive risk limit is set and exceeded. A limit
        // of 0 shows no limit line.
        ic.Children.Add(Ui.DengeliIzgara(new UIElement[]
        {
            Ui.Istatistik("Güncel bakiye", Tr.ParaBicim(guncel), "para", kurum.Ondalik("risk_limiti") > 0 && guncel > kurum.Ondalik("risk_limiti") ? "kirmizi" : "mavi",
                kurum.Ondalik("risk_limiti") > 0 ? "Risk limiti " + Tr.ParaBicim(kurum["risk_limiti"]) : null),
            Ui.Istatistik("Vadesi geçen", Tr.ParaBicim(gecen), "saat", gecen > 0 ? "kirmizi" : "yesil", "Vade " + kurum.Tam("odeme_vadesi_gun") + " gün"),
            Ui.Istatistik("Dönem borcu", Tr.ParaBicim(donem.Sum(h => h.Borc)), "artis", "turuncu"),
            Ui.Istatistik("Dönem tahsilatı", Tr.ParaBicim(donem.Sum(h => h.Alacak)), "cuzdan", "yesil")
        }));
        // The collection button appears only with write permission on "tahsilat"; otherwise null
        // is passed in its place.
        var islemler = Yatay(8,
            Ui.Buton("PDF ekstre", "ikincil", "pdf", () =>
            {
                var y = BelgeServisi.Yazici(app, "Kurum cari ekstresi ve personel atış dökümü", kurum.Metin("unvan"), null, DateTime.Today);
                PkBelgeler.KurumEkstreYaz(y, app, kurum, bas, bit);
                DisaAktar.Pdf(app, y, "kurum-ekstre-" + kurum.Id + "-" + bit);
            }),
            Ui.Buton("Excel", "hayalet", "excel", () => DisaAktar.Tablo(app, "kurum-ekstre-" + kurum.Id, "Ekstre",
                new[] { "Tarih", "Tür", "Açıklama", "Borç", "Alacak", "Vade" },
                donem.Select(h => (IReadOnlyList<object>)new object[] { Tr.TarihBicim(h.Tarih), h.Tur, h.Aciklama, h.Borc, h.Alacak, h.Vade.Length > 0 ? Tr.TarihBicim(h.Vade) : null }).ToList())),
            app.Kimlik.Izin("tahsilat", "yaz") ? Ui.Buton("Cari tahsilat", "ana", "para", () =>
            {
                // The prefilled amount is the current balance, or 0 when the balance is zero or in
                // credit. The page refreshes only when YeniKayit returns a record.
                if (Gezgin.YeniKayit("tahsilat", new { kaynak = "cari_tahsilat", kurum_id = kurum.Id, odeme_yontemi = "havale_eft",
                    tutar = guncel > 0 ? guncel : 0 })
                    is { }) b.Yenile();
            }) : null
        );
        ic.Children.Add(Ui.Kart(Ui.Tablo(new[]
        {
            new TabloSutunu("Tarih"), new TabloSutunu("Tür"), new TabloSutunu("Açıklama", false, "*"),
            new TabloSutunu("Borç", true), new TabloSutunu("Alacak", true), new TabloSutunu("Vade"), new TabloSutunu("Bakiye", true)
        }, satirlar, new object[] { null!, null!, "Dönem sonu", Tr.ParaBicim(donem.Sum(h => h.Borc)), Tr.ParaBicim(donem.Sum(h => h.Alacak)), null!, Tr.ParaBicim(yuruyen) },
            null, "Hareket yok."),
            "Cari ekstre — " + kurum.Metin("unvan"), islemler));
        var dokum = PersonelDokumu(app, kurum.Id, bas, bit);
        ic.Children.Add(Ui.Kart(Ui.Tablo(new[]
        {
            new TabloSutunu("Personel", genislik: "*"), new TabloSutunu("Tarih"), new TabloSutunu("Seans"),
            new TabloSutunu("Silah", false, "1.3*"), new TabloSutunu("Çap"), new TabloSutunu("Fişek", true)
        }, dokum.Select(r => (IEnumerable<object>)new object[] { r.Personel, Tr.TarihBicim(r.Tarih), r.SeansNo, r.Silah, r.Cap, Tr.SayiBicim(r.Fisek) }).ToList(),
            new object[] { dokum.Select(r => r.Personel).Distinct().Count() + " personel", null!, dokum.Count + " seans", null!, null!, Tr.SayiBicim(dokum.Sum(r => r.Fisek)) },
            null, "Dönemde kurum personeli atışı yok."),
            "Personel atış dökümü", null));
        return new SayfaIcerigi(ic, "Kurum ekstresi — " + kurum.Metin("unvan")) { AltBaslik = Tr.TarihBicim(bas) + " – " + Tr.TarihBicim(bit) };
    }

    /// <summary>Dönemde bu kurumda kapanmış seanslardaki atıcı atışları.</summary>
    public static List<PersonelAtisi> PersonelDokumu(Uygulama app, long kurumId, string bas, string bit)
    {
        var sonuc = new List<PersonelAtisi>();
        // Only closed sessions of this institution inside the inclusive period are read, ordered
        // by date and then by entry time.
        foreach (var seans in app.Listele("atis_seans",
            new Kosul { ["kurum_id"] = kurumId, ["durum"] = "kapali", ["tarih >="] = bas, ["tarih <="] = bit },
            "tarih ASC, giris_saati ASC"))
        {
            var kalemler = app.Kalemler("atis_seans", seans.Id);
            // Calibres come only from items whose kalem_turu is in Pk.FisekTurleri. Duplicate
            // names are joined once, and the result is an empty string if no such item exists.
            string cap = string.Join(", ", kalemler.Where(k => Pk.FisekTurleri.Contains(k.Metin("kalem_turu")))
                .Select(k => Pk.CapAdi(app, k["cap"])).Distinct());
            sonuc.Add(new PersonelAtisi(app.GorunumAdi("atici", seans.Tam("atici_id")),
                seans.Metin("tarih"), seans.Metin("seans_no"),
                Pk.SilahOzeti(app, seans, kalemler), cap, seans.Tam("kullanilan_fisek")));
        }
        return sonuc;
    }

    /// <summary>
    /// One row per session, holding the shooter's display name and the fired cartridge count.
    /// </summary>
    public sealed record PersonelAtisi(string Personel, string Tarih, string SeansNo, string Silah, string Cap, long Fisek);
}
