/*
 * Builds a one-day central registration page. It resolves the day from the "gun" parameter, or
 * from the linked session's date, or falls back to today, and loads that day's sessions. It
 * renders a toolbar, four summary counters and one card per session, each listing its central
 * fields with copy buttons. Status buttons save through app.Kaydet, write a log entry and rebuild
 * the whole page with b.Yenile. Identity values are masked unless Pk.KimlikGorur allows them, and
 * unmasked viewing, copying or exporting is recorded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CY.Arayuz;
using CY.Veri;
using CY.Belge;

namespace PoligonKatip;

/// <summary>Merkezi kayıt dökümü: atış kayıtları merkezi sisteme AYNI SIRAYLA girilir; bu döküm
/// her seansın alanlarını o sırayla gösterir (kopyalanır, işaretlenir, PDF/Excel alınır — programdan
/// otomatik gönderim yok, sistem girişi elle).</summary>
public static class MerkeziKayitSayfasi
{
    public static object Ciz(Uygulama app, SayfaBaglami b)
    {
        // An empty or unparseable "gun" makes TarihCoz yield null, so the page falls back to
        // today's date.
        var gun = Alan.TarihCoz(Pk.Metin(b.Al("gun"))) ?? Tr.Bugun();
        // Seans detayından gelindiyse o seansın gününe atla
        if (b.Varlik == "atis_seans" && b.Id is long sid)
        {
            var seans = app.Bul("atis_seans", sid);
            // The session's date is used only when no explicit "gun" was passed, so a day chosen
            // later from the toolbar is kept.
            if (seans != null && Pk.Metin(b.Al("gun")).Length == 0) gun = seans.Metin("tarih");
        }
        var seanslar = Pk.GununSeanslari(app, gun);
        var yaz = app.Kimlik.Izin("atis_seans", "yaz");
        // The mask flag is computed once and passed to every card, so all rows on the page agree.
        var maskeli = !Pk.KimlikGorur(app);

        // Each call rescans the session list and compares the raw status string exactly.
        int Say(string p) => seanslar.Count(s => s.Metin("merkezi_kayit_durumu") == p);
        // Counts delayed entries whatever their current status, shown under the "Girildi" counter.
        var gecikmeli = seanslar.Count(s => s.Bool("merkezi_kayit_gecikmeli"));

        var kok = Ui.Dikey(16,
            Ui.Uyari("Program merkezi kayıt sistemine bağlanmaz: aşağıdaki alanları sisteme sırasıyla girin, her satırı 'Girildi' işaretleyin. Sistemin web servisi doğrulanırsa otomatik gönderim bu ekrana eklenecektir.", "bilgi"),
            UstCubuk(app, b, gun, seanslar),
            Ui.DengeliIzgara(new UIElement[]
            {
                Ui.Istatistik("Bekleyen", Say("bekliyor").ToString(Pk.Inv), "saat", renk: Say("bekliyor") > 0 ? "sari" : "yesil",
                    altyazi: "Hatırlatma saati " + Pk.Metin(app.SektorAyar("merkezi_kayit_saati", "17:00"))),
                Ui.Istatistik("Girildi", Say("girildi").ToString(Pk.Inv), "onay", renk: "yesil",
                    altyazi: gecikmeli > 0 ? gecikmeli + " gecikmeli" : null),
                Ui.Istatistik("Hata", Say("hata").ToString(Pk.Inv), "uyari", renk: Say("hata") > 0 ? "kirmizi" : "gri"),
                Ui.Istatistik("Seans", seanslar.Count.ToString(Pk.Inv), "hedef", renk: "mavi",
                    altyazi: seanslar.Count(s => s.Metin("durum") == "acik") + " açık"),
            })
        );

        // Distinct logs one identity view per shooter, even if that shooter has several sessions
        // that day, and logs only when identities are unmasked.
        if (Pk.KimlikGorur(app) && seanslar.Count > 0)
            foreach (var a in seanslar.Select(s => s.Tam("atici_id")).Distinct())
                Pk.KimlikGoruntulemeKaydet(app, a, "merkezi kayıt dökümü");

        if (seanslar.Count == 0)
            kok.Children.Add(Ui.Kart(Ui.Bos(Tr.TarihBicim(gun) + " günü seans yok.", "liste")));
        // The counter is pre-incremented, so numbering starts at 1 and matches the export's "Sıra"
        // column.
        var sira = 0;
        foreach (var s in seanslar)
            kok.Children.Add(SeansSatiri(app, b, s, ++sira, yaz, maskeli));

        return new SayfaIcerigi(kok, "Merkezi kayıt dökümü — " + Tr.TarihBicim(gun))
            { AltBaslik = Tr.TarihUzun(gun) + " · " + seanslar.Count + " seans" };
    }

    static UIElement UstCubuk(Uygulama app, SayfaBaglami b, string gun, List<Kayit> seanslar)
    {
        // ParseExact throws FormatException unless gun is exactly in yyyy-MM-dd form.
        var tarih = Ui.Tarih(deger: DateTime.ParseExact(gun, "yyyy-MM-dd", Pk.Inv));
        tarih.Width = 160;
        void Git(string g)
        {
            // Clearing first drops any other parameters, so after navigation only the new day
            // drives the page.
            b.Parametreler.Clear();
            b.Parametreler["gun"] = g;
            b.Yenile();
        }
        var panel = new WrapPanel();
        // "Göster" uses the picker's date when one is selected and otherwise reloads the current
        // day.
        foreach (var x in new UIElement[]
        {
            Ui.Buton("Önceki gün", "hayalet", "geri", () => Git(Tr.TarihEkle(gun, -1))),
            tarih,
            Ui.Buton("Göster", "ikincil", "filtre", () => Git(tarih.Deger is DateTime d ? d.ToString("yyyy-MM-dd", Pk.Inv) : gun)),
            Ui.Buton("Sonraki gün", "hayalet", "ileri", () => Git(Tr.TarihEkle(gun, 1))),
            Ui.Buton("Excel / CSV", "hayalet", "excel", () => Aktar(app, gun, seanslar)),
            Ui.Buton("İmzalı liste (PDF)", "ikincil", "pdf", () =>
            {
                // The document number appends the day without hyphens, so yyyy-MM-dd becomes
                // MKD-yyyyMMdd.
                var y = BelgeServisi.Yazici(app, "Merkezi kayıt günlük döküm listesi",
                    Tr.TarihUzun(gun), "MKD-" + gun.Replace("-", ""), DateTime.ParseExact(gun, "yyyy-MM-dd", Pk.Inv), true);
                PkBelgeler.MerkeziKayitListesi(y, app, gun);
                DisaAktar.Pdf(app, y, "merkezi-kayit-" + gun);
            }),
        })
        {
            // Only FrameworkElement items can take a margin; any other element is added unchanged.
            if (x is FrameworkElement f) f.Margin = new Thickness(0, 4, 10, 4);
            panel.Children.Add(x);
        }
        return Ui.Kart(panel);
    }

    static void Aktar(Uygulama app, string gun, List<Kayit> seanslar)
    {
        // Returns before building anything, so no export runs for an empty day.
        if (seanslar.Count == 0) { app.Bildir("bilgi", "Aktarılacak seans yok."); return; }
        var merkeziAlanlar = Pk.MerkeziAlanListesi(app);
        var maskeli = !Pk.KimlikGorur(app);
        // Column order is 3 fixed columns, then one per central field, then 4 status columns. With
        // 5 fields, each row must have 12 cells in the same order.
        var basliklar = new List<string> { "Sıra", "Seans no", "Tarih" };
        basliklar.AddRange(merkeziAlanlar.Select(a => a.Etiket));
        basliklar.AddRange(new[] { "Merkezi kayıt", "Giriş zamanı", "Giren", "Not" });
        var satirlar = new List<IReadOnlyList<object?>>();
        var sira = 0;
        foreach (var s in seanslar)
        {
            // Items are passed as null here, whereas each card passes the session's loaded items.
            var alanlar = Pk.MerkeziSatir(app, s, null, maskeli);
            var satir = new List<object?> { ++sira, s.Metin("seans_no"), Tr.TarihBicim(s["tarih"]) };
            // Missing fields are written as the literal "EKSİK" rather than left blank.
            satir.AddRange(alanlar.Select(x => x.Eksik ? "EKSİK" : x.Deger));
            satir.AddRange(new object?[] { app.Goster("atis_seans", "merkezi_kayit_durumu", s["merkezi_kayit_durumu"]),
                Tr.TarihSaatBicim(s["merkezi_kayit_zamani"]), s.Metin("merkezi_kayit_giren"), s.Metin("merkezi_kayit_not") });
            satirlar.Add(satir);
        }
        // The export is logged only when the export call returned a non-null result and the data
        // was unmasked.
        if (DisaAktar.Tablo(app, "merkezi-kayit-" + gun, "Merkezi kayıt", basliklar, satirlar) != null && !maskeli)
            app.KayitEkle("kimlik_disa_aktarma", "atis_seans", null, Tr.TarihBicim(gun) + " merkezi kayıt dökümü (" + seanslar.Count + " seans) kimlikli dışa aktarıldı");
    }

    static UIElement SeansSatiri(Uygulama app, SayfaBaglami b, Kayit s, int sira, bool yaz, bool maskeli)
    {
        var kalemler = app.Kalemler("atis_seans", s.Id);
        var alanlar = Pk.MerkeziSatir(app, s, kalemler, maskeli);
        // The labels of missing fields drive both the "Girildi" button's enabled state and the
        // hint text.
        var eksikler = alanlar.Where(a => a.Eksik).Select(a => a.Etiket).ToList();

        // Gönderim hücreleri (tek tık kopyalanır!)
        var izgara = new WrapPanel();
        for (var i = 0; i < alanlar.Count; i++)
        {
            var a = alanlar[i];
            // Both a and kopya are declared inside the loop, so each copy button's closure holds
            // its own field's value.
            var kopya = a.Deger; // kimlik gizliyken kopya da maskeli
            var kutu = new Border { Padding = new Thickness(10, 6, 6, 6), Margin = new Thickness(0, 0, 8, 8), CornerRadius = new CornerRadius(6), BorderThickness = new Thickness(1), MinWidth = 160 };
            // Resource references rather than fixed brushes let the colours follow theme changes.
            kutu.SetResourceReference(Border.BorderBrushProperty, a.Eksik ? "DangerBrush" : "LineBrush");
            kutu.SetResourceReference(Border.BackgroundProperty, a.Eksik ? "DangerLightBrush" : "CardAltBrush");
            var etiket = Ui.Yazi(a.Etiket, true, 11);
            var deger = Ui.Yazi(a.Eksik ? "Eksik" : a.Deger, false, 12.5, true, true);
            deger.MaxWidth = 300;
            if (a.Eksik) deger.SetResourceReference(TextBlock.ForegroundProperty, "DangerBrush");
            var dock = new DockPanel();
            var kopyala = Ui.SimgeButon("kopyala", "Kopyala", () =>
            {
                Ileti.Kopyala(kopya, a.Etiket + " kopyalandı");
                // Copying the identity number counts as a view and is logged only when the number
                // is visible unmasked.
                if (a.Anahtar == "kimlik_no" && Pk.KimlikGorur(app)) Pk.KimlikGoruntulemeKaydet(app, s.Tam("atici_id"), "merkezi kayıt kopyalama");
            });
            kopyala.IsEnabled = !a.Eksik;
            // The copy button is docked right and added first, because by default a DockPanel's
            // last child fills the remaining space.
            DockPanel.SetDock(kopyala, Dock.Right);
            dock.Children.Add(kopyala);
            dock.Children.Add(Ui.Dikey(2, etiket, deger));
            kutu.Child = dock;
            izgara.Children.Add(kutu);
        }

        var durum = s.Metin("merkezi_kayit_durumu");

        // The note box is prefilled with the stored note, and Durumla reads its value when a
        // button is clicked.
        var not = Ui.Metin(null, s.MetinVeyaNull("merkezi_kayit_not"), "Hata / düzeltme notu");
        not.Width = 260;
        var eylem = Ui.Yatay(8);
        // Without write permission the action area stays empty.
        if (yaz)
        {
            if (durum != "girildi")
            {
                var isaretle = Ui.Buton("Girildi", "basari", "onay", () => Durumla("girildi"));
                isaretle.IsEnabled = eksikler.Count == 0; // doldurulmadan girildi denmez
                eylem.Children.Add(isaretle);
                eylem.Children.Add(not);
                eylem.Children.Add(Ui.Buton("Hata", "tehlike", "uyari", () => Durumla("hata")));
                // The edit dialog's result decides whether the page reloads, so an edit that is
                // not saved does not trigger a refresh.
                if (eksikler.Count > 0) eylem.Children.Add(Ui.Buton("Eksikleri tamamla", "hayalet", "duzenle", () => { if (Gezgin.Duzenle("atis_seans", s.Id)) b.Yenile(); }));
            }
            else if (Pk.Yetkili(app))
            {
                eylem.Children.Add(Ui.Buton("Bekliyor'a al", "hayalet", "geri", () => Durumla("bekliyor")));
            }
        }
        // For a waiting session with no missing fields no hint is shown, and bilgi is null.
        var bilgi = durum switch
        {
            "girildi" => Ui.Ipucu("Girildi: " + Tr.TarihSaatBicim(s["merkezi_kayit_zamani"]) + " · " + Pk.Metin(s["merkezi_kayit_giren"])
                + (s.Bool("merkezi_kayit_gecikmeli") ? " · gecikmeli" : "")),
            "hata" => Ui.Ipucu("Hata notu: " + Pk.Metin(s["merkezi_kayit_not"])),
            _ => eksikler.Count > 0 ? Ui.Ipucu("Eksik alan: " + string.Join(", ", eksikler) + " — tamamlanmadan 'girildi' işaretlenemez.") : null,
        };
        var rozetler = Ui.Yatay(6,
            s.Metin("durum") == "acik" ? Ui.Rozet("Seans açık", "mavi", true) : null,
            Ui.SecimRozeti(app, "atis_seans", "merkezi_kayit_durumu", s["merkezi_kayit_durumu"]));
        // The card title reads, for example, "1. <seans_no> · <giris_saati>".
        return Ui.Kart(Ui.Dikey(8, izgara, bilgi, eylem), sira + ". " + s.Metin("seans_no") + " · " + s.Metin("giris_saati"),
            rozetler);

        void Durumla(string d)
        {
            // Only the status and note are saved, by session id. An empty note box is saved as
            // null, clearing any earlier note. Logging, announcing and refreshing run only when
            // Dene reports success.
            if (KayitIslemleri.Dene(app, () => app.Kaydet("atis_seans", new Kayit
            {
                ["merkezi_kayit_durumu"] = d,
                ["merkezi_kayit_not"] = Pk.Metin(not.Deger) is { Length: > 0 } m ? m : null,
            }, s.Id)))
            {
                app.KayitEkle("merkezi_kayit", "atis_seans", s.Id, s.Metin("seans_no") + " · " + app.Goster("atis_seans", "merkezi_kayit_durumu", d));
                KayitIslemleri.Duyur("atis_seans", s.Id);
                b.Yenile();
            }
        }
    }
}
