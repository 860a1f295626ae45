/*
 * Builds the day-end closing page for one date and wires its buttons to save, approve or unlock
 * that day. It loads the newest closing record for the date, a computed day summary, and the
 * record's stored line items. From these it fills six cards: open sessions, central-registration
 * backlog, cartridge count, weapon safe count, cash and approval. The input controls are kept in
 * local variables and lists that the local functions capture. Kaydet reads them back into one
 * record plus line items, saves through app.Kaydet and redraws via b.Yenile. An approved
 * ("onaylandi") record turns inputs into read-only text and hides the save controls.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CY.Arayuz;
using CY.Belge;
using CY.Veri;

namespace PoligonKatip;

/// <summary>Gün sonu: açık seans · merkezi kayıt denetimi → fişek
/// sayımı → silah kasası → kasa → onay ve gün kilidi.</summary>
public static class GunSonuSayfasi
{
    /// <summary>
    /// The date comes from the "gun" parameter when it parses, otherwise today. When the page is
    /// opened for a specific gunluk_kapanis record and no "gun" parameter is given, that record's
    /// tarih is used instead.
    /// </summary>
    public static object Ciz(Uygulama app, SayfaBaglami b)
    {
        var gun = Alan.TarihCoz(Pk.Metin(b.Al("gun")))
                  ?? Tr.Bugun();
        if (b.Varlik == "gunluk_kapanis" && b.Id is long cid)
        {
            var kapanisKaydi = app.Bul("gunluk_kapanis", cid);
            // The record date only applies when the "gun" parameter is empty, so a date chosen in
            // the date bar always overrides the opened record.
            if (kapanisKaydi is not null && Pk.Metin(b.Al("gun")).Length == 0) gun = kapanisKaydi.Metin("tarih");
        }

        // Only the newest closing for the date is read (id DESC, limit 1); any older rows for the
        // same date are ignored by this page.
        var kapanis = app.Listele("gunluk_kapanis", new Kosul { ["tarih"] = gun },
                                  "id DESC", 1).FirstOrDefault();
        var onayli = kapanis?.Metin("durum") == "onaylandi";
        var ozet = Pk.GunOzetiHesapla(app, gun);
        // duzenle needs write permission and an unapproved day; it gates the save buttons and the
        // weapon checkboxes.
        var duzenle = app.Kimlik.Izin("gunluk_kapanis", "yaz") && !onayli;
        var kasa = Pk.ParaGorur(app);

        var kok = Ui.Dikey(16, GunCubugu(b, gun));
        // Ordinal string order matches calendar order because gun is zero-padded yyyy-MM-dd
        // (GunCubugu parses it with that format). For a future day the page shows only the date
        // bar and this warning, and no save actions are wired.
        if (string.CompareOrdinal(gun, Tr.Bugun()) > 0)
        {
            kok.Children.Add(Ui.Uyari("İleri tarihli gün kapatılamaz.", "uyari"));
            return kok;
        }
        if (onayli)
            kok.Children.Add(Ui.Uyari(
                Tr.TarihBicim(gun) + " günü kapandı ve kilitlendi · onaylayan "
                + Pk.Metin(kapanis["onaylayan"]) + " · "
                + Tr.TarihSaatBicim(kapanis["onay_zamani"]), "basari"));

        // ---- 1 · açık seans ----
        UIElement acikSeansUi = ozet.AcikSeans == 0
            ? Ui.Uyari("Açık seans yok.", "basari")
            : Ui.Dikey(8, Ui.Uyari(ozet.AcikSeans + " seans hâlâ açık; kapanıştan önce hat panosundan kapatın.", "hata"),
                       Ui.Buton("Hat panosuna git", "ana", "izgara",
                                () => Gezgin.Sayfa("hat-panosu")));
        // Built even when there is no backlog, because Kaydet always reads gerekce.Deger; in that
        // case the hidden control saves back whatever value the record already held.
        var gerekce = Ui.UzunMetin("Yönetici gerekçesi", kapanis?.MetinVeyaNull("merkezi_kayit_gerekce"),
            "Bekleyen merkezi kayıtların neden girilmediği", false);
        UIElement merkeziUi = ozet.MerkeziBekleyen == 0
            ? Ui.Uyari("Tüm seanslar merkezi kayda girildi.", "basari")
            : Ui.Dikey(8,
                Ui.Uyari(ozet.MerkeziBekleyen + " seans merkezi kayda girilmedi; ya girin ya da yönetici gerekçesi yazın.", "uyari"),
                Ui.Buton("Merkezi kayıt dökümü", "ikincil", "liste", () => MerkeziKayitAc()),
                !onayli ? gerekce : Ui.Ipucu("Gerekçe: " + Pk.Metin(kapanis["merkezi_kayit_gerekce"])));
        kok.Children.Add(Ui.Izgara(new UIElement[]
        {
            Ui.Kart(acikSeansUi, "1 · Açık seans"),
            Ui.Kart(merkeziUi, "2 · Merkezi kayıt"),
        }, 2, 16, 380));
        // A local function, so it can be called from the button lambda above its declaration.
        void MerkeziKayitAc() => Gezgin.Sayfa("merkezi-kayit", new { gun });

        // ---- 2 · fişek sayımı ----
        var sayilacaklar = Pk.SayilacakFisekler(app, gun);
        // Without a saved closing there are no line items, and every row below is prefilled from
        // the computed expectation.
        var kalemler = kapanis is null ? new List<Kayit>()
                                       : app.Kalemler("gunluk_kapanis", kapanis.Id);
        var sayimlar = new List<(Kayit Urun, SayiAlani Kutu, SayiAlani Acik, MetinAlani
            Aciklama, Pk.FisekGun Hesap, long? KalemId)>();
        var satirlar = new List<IEnumerable<object?>>();
        foreach (var urun in sayilacaklar)
        {
            var h = Pk.FisekGunHesabi(app, urun.Id, gun);
            // Clamped to at least 1 so the division and modulo below never divide by zero.
            var kutu = Math.Max(1, urun.Tam("kutu_adet"));
            var mevcut = kalemler.FirstOrDefault(x => x.Tam("urun_id") == urun.Id);
            // Saved counts take priority; otherwise the expected count is split into full boxes
            // and loose rounds, e.g. Beklenen 127 with kutu 50 gives 2 boxes and 27 open.
            var sayKutu = Ui.Sayi(null, mevcut?.Tam("sayilan_kutu") ?? h.Beklenen / kutu);
            sayKutu.Width = 80;
            var sayAcik = Ui.Sayi(null, mevcut?.Tam("sayilan_acik") ?? h.Beklenen % kutu);
            sayAcik.Width = 80;
            var fkAciklama = Ui.Metin(null, mevcut?.MetinVeyaNull("fark_aciklama"),
                                      "Fark varsa açıklama", false, null, null);
            fkAciklama.Width = 200;
            // Each tuple keeps the product, its input controls, the computed figures and the
            // existing line-item id, so Kaydet can rebuild every item and update the stored ones
            // rather than add new ones.
            sayimlar.Add((urun, sayKutu, sayAcik, fkAciklama, h, mevcut?.Id));
            // The difference shown is the stored value, not recomputed from the inputs, so it only
            // changes after a save and redraw.
            var fark = mevcut is null ? 0L : mevcut.Tam("fark");
            satirlar.Add(new object?[]
            {
                Ui.IkiSatir(Pk.CapAdi(app, urun["cap"]), urun.Metin("ad") + " · kutu " + kutu),
                Tr.SayiBicim(h.Acilis, 0), Tr.SayiBicim(h.Giris, 0), Tr.SayiBicim(h.Satis, 0),
                Tr.SayiBicim(h.DigerCikis, 0), Ui.Kalin(Tr.SayiBicim(h.Beklenen, 0)),
                onayli ? Tr.SayiBicim(mevcut?["sayilan_kutu"], 0) : sayKutu,
                onayli ? Tr.SayiBicim(mevcut?["sayilan_acik"], 0) : sayAcik,
                mevcut is null ? "—" : Ui.Rozet(Tr.SayiBicim(fark, 0), fark == 0 ? "yesil" : "kirmizi"),
                onayli ? Pk.Metin(mevcut?["fark_aciklama"]) : fkAciklama,
            });
        }
        kok.Children.Add(Ui.Kart(Ui.Tablo(new[]
        {
            new TabloSutunu("Fişek", false, "1.4*"), new TabloSutunu("Açılış", true), new TabloSutunu("Giriş", true),
            new TabloSutunu("Satış", true), new TabloSutunu("Diğer çıkış", true), new TabloSutunu("Beklenen", true),
            new TabloSutunu("Kutu", false), new TabloSutunu("Açık", false), new TabloSutunu("Fark", false),
            new TabloSutunu("Açıklama", false, "1.4*"),
        }, satirlar, null, null, "Sayılacak fişek ürünü yok."),
            "3 · Fişek sayımı", null,
            "Beklenen = açılış + giriş − satış − diğer çıkış; sayılan = kutu × kutu içi + açık adet. " +
            "Fark varsa açıklama zorunlu, olay kaydı açılır."));

        // ---- 3 · silah kasası ----
        var silahlar = app.Listele("silah", new Kosul { ["durum !="] = "hurda" },
                                   "dolap_no ASC, envanter_no ASC");
        // Missing serials are recovered by splitting the saved note on spaces and commas; Kaydet
        // writes that note as "Eksik: " followed by comma-separated serials.
        var eksikSeriler = (kapanis?.Metin("silah_sayim_notu") ?? string.Empty).Split([' ', ','], StringSplitOptions.RemoveEmptyEntries);
        var kutular = new List<(Kayit Silah, CheckBox Kutu)>();
        var silahPan = new WrapPanel();
        foreach (var silah in silahlar)
        {
            // With a saved closing, a weapon is ticked unless its serial appears in the note;
            // without one, every weapon whose durum is not "kullanimda" starts ticked.
            var varKasada = kapanis is not null ? !eksikSeriler.Contains(silah.Metin("seri_no"))
                                   : silah.Metin("durum") != "kullanimda";
            var kutu = new CheckBox
            {
                Content = silah.Metin("envanter_no") + " · " + silah.Metin("seri_no")
                          + (Pk.Metin(silah["dolap_no"]) is { Length: > 0 } dp ? " · " + dp : string.Empty),
                IsChecked = varKasada,
                IsEnabled = !onayli && duzenle,
                Margin = new Thickness(0, 0, 16, 8),
                MinWidth = 230,
            };
            // The pair list is what Kaydet reads back; the panel only displays the boxes.
            kutular.Add((silah, kutu));
            silahPan.Children.Add(kutu);
        }
        kok.Children.Add(Ui.Kart(Ui.Dikey(8, silahPan,
            Ui.Ipucu("Kasada sayılan her silahı işaretleyin; işaretsiz kalanlar eksik sayılır ve silah sayım " +
                     "farkı olay kaydı (kritik) açılır.")),
            "4 · Silah kasası sayımı",
            Ui.Rozet(ozet.SilahBeklenen + " silah", "mavi", true)));

        // ---- 4 · kasa ----
        var devir = Ui.Para("Kasa devri", kapanis?.OndalikVeyaNull("kasa_devir") ?? ozet.KasaDevir);
        var cikis = Ui.Para("Kasa çıkışı", kapanis?.OndalikVeyaNull("kasa_cikis") ?? 0);
        // For example, a devir of 500, nakit of 1200 and cikis of 200 give 1500. This value also
        // prefills the counted cash when nothing is saved yet.
        var beklenenNakit = (kapanis?.OndalikVeyaNull("kasa_devir") ?? ozet.KasaDevir)
                            + ozet.Nakit - (kapanis?.Ondalik("kasa_cikis") ?? 0);
        var sayilan = Ui.Para("Sayılan nakit", kapanis?.OndalikVeyaNull("kasa_sayilan_nakit") ?? beklenenNakit);
        var aciklama = Ui.UzunMetin("Açıklama", kapanis?.MetinVeyaNull("aciklama"),
                                    "Kasa farkı ya da genel not", false);
        // The cash card is shown only to users for whom Pk.ParaGorur is true, and Kaydet writes
        // the kasa fields only under the same condition.
        if (kasa)
        {
            var tahsilat = Ui.TanimListesi(new (string, object?)[]
            {
                ("Nakit tahsilat", Tr.ParaBicim(ozet.Nakit)), ("Kredi kartı", Tr.ParaBicim(ozet.Kart)),
                ("Havale / EFT", Tr.ParaBicim(ozet.Havale)), ("Beklenen nakit", Ui.Kalin(Tr.ParaBicim(beklenenNakit))),
                ("Kasa farkı", kapanis is null ? "—" : Tr.ParaBicim(kapanis["kasa_fark"])),
            });
            kok.Children.Add(Ui.Kart(Ui.Dikey(10,
                onayli ? null : Ui.Form((devir, AlanGenisligi.UcteBir), (cikis, AlanGenisligi.UcteBir),
                                        (sayilan, AlanGenisligi.UcteBir)),
                tahsilat, !onayli ? aciklama : Ui.Ipucu(Pk.Metin(kapanis["aciklama"]))),
                "5 · Kasa sayımı", null,
                "Beklenen nakit = devir + nakit tahsilat − kasa çıkışı"));
        }

        // ---- 5 · onay ----
        var onayPan = Ui.Yatay(8);
        if (duzenle)
        {
            onayPan.Children.Add(Ui.Buton("Taslak kaydet", "ikincil", "kaydet", () => TaslakKaydet()));
            if (Pk.Yetkili(app))
            {
                var onayButon = Ui.Buton("Onayla ve günü kilitle", "ana", "kilit", () => Onayla());
                // Approval is disabled while any session is open; Onayla itself does not check
                // this again.
                onayButon.IsEnabled = ozet.AcikSeans == 0;
                onayPan.Children.Add(onayButon);
            }
            else onayPan.Children.Add(Ui.Ipucu("Onay ve gün kilidi yalnız yöneticidedir."));
        }
        // Both print actions need the record id, so they appear only once a closing has been
        // saved.
        if (kapanis is not null)
        {
            onayPan.Children.Add(Ui.Buton("Mutabakat tutanağı", "hayalet", "yazdir",
                () => Gezgin.Yazdir("gunluk_kapanis", kapanis.Id, "kapanis-tutanagi")));
            onayPan.Children.Add(Ui.Buton("Merkezi kayıt listesi", "hayalet", "pdf",
                () => Gezgin.Yazdir("gunluk_kapanis", kapanis.Id, "merkezi-kayit-listesi")));
        }
        var onayAlt = Ui.Dikey(10, onayPan);
        // Unlocking is offered only on an approved day and only to users for whom Pk.Yetkili is
        // true.
        if (onayli && Pk.Yetkili(app))
        {
            var kilitNeden = Ui.Metin(null, null, "Kilit açma gerekçesi (zorunlu)", false, null, null);
            kilitNeden.Width = 380;
            onayAlt.Children.Add(Ui.Yatay(8, kilitNeden,
                Ui.Buton("Kilidi aç", "tehlike", "anahtar", () => KilidiAc(kilitNeden))));
        }
        kok.Children.Add(Ui.Kart(onayAlt, "6 · Onay ve kilit"));

        void Kaydet(bool onayla)
        {
            // Any box not ticked, including an indeterminate one, counts as missing, and its
            // serial goes into the note that the page parses when it is drawn again.
            var eksik = kutular.Where(x => x.Kutu.IsChecked != true).Select(x => x.Silah.Metin("seri_no")).ToList();
            var veri = new Kayit
            {
                ["tarih"] = gun, ["durum"] = onayla ? "onaylandi" : "taslak",
                ["silah_sayilan"] = (long)kutular.Count(x => x.Kutu.IsChecked == true),
                ["silah_sayim_notu"] = eksik.Count > 0 ? "Eksik: " + string.Join(", ", eksik) : null,
                ["merkezi_kayit_gerekce"] = Pk.Metin(gerekce.Deger) is { Length: > 0 } ge ? ge : null,
            };
            if (kasa)
            {
                veri["kasa_devir"] = devir.Deger ?? 0; veri["kasa_cikis"] = cikis.Deger ?? 0;
                veri["kasa_sayilan_nakit"] = sayilan.Deger ?? 0;
                veri["aciklama"] = Pk.Metin(aciklama.Deger) is { Length: > 0 } ac ? ac : null;
            }
            // Takes the lowest-id active person with that role; it is recorded as the counter only
            // on the first save, when no closing exists yet.
            var muhimmatci = app.Db.DegerTam(
                "SELECT `id` FROM `personel` WHERE `gorev` = 'silah_muhimmat_sorumlusu' AND `aktif` = 1 ORDER BY `id` LIMIT 1");
            if (muhimmatci > 0 && kapanis is null) veri["sayim_yapan_id"] = muhimmatci;

            // Starts at the existing id or 0, and KayitYaz replaces it with the id that app.Kaydet
            // returns.
            long id = kapanis?.Id ?? 0;
            void KayitYaz() => id = app.Kaydet("gunluk_kapanis", veri, kapanis?.Id,
                sayimlar.Select(x =>
                {
                    var kalem = new Kayit
                    {
                        ["urun_id"] = x.Urun.Id, ["cap"] = x.Urun["cap"],
                        ["acilis"] = x.Hesap.Acilis, ["giris"] = x.Hesap.Giris,
                        ["satis"] = x.Hesap.Satis, ["diger_cikis"] = x.Hesap.DigerCikis,
                        ["kutu_adet"] = Math.Max(1, x.Urun.Tam("kutu_adet")),
                        ["sayilan_kutu"] = (long)(x.Kutu.Deger ?? 0),
                        ["sayilan_acik"] = (long)(x.Acik.Deger ?? 0),
                        ["fark_aciklama"] = Pk.Metin(x.Aciklama.Deger) is { Length: > 0 } fa ? fa : null,
                    };
                    // Attaching the stored line-item id lets the save update that item instead of
                    // creating a new one.
                    if (x.KalemId is long kalemId) kalem["id"] = kalemId;
                    return kalem;
                }).ToList());
            // When Dene returns false, nothing is announced, no message is shown and the page is
            // not redrawn.
            if (!KayitIslemleri.Dene(app, KayitYaz)) return;
            KayitIslemleri.Duyur("gunluk_kapanis", id);
            // The card hints say differences open event records, so listeners on the "olay" table
            // are notified too, with id 0.
            KayitIslemleri.Duyur("olay", 0);
            app.Bildir("basari", onayla
                ? Tr.TarihBicim(gun) + " günü kapandı ve kilitlendi."
                : "Sayım taslağı kaydedildi.");
            // The redraw reloads the record, so read-only mode and stored differences reflect what
            // was just saved.
            b.Yenile();
        }
        void TaslakKaydet() => Kaydet(false);
        void Onayla()
        {
            // Approval needs an explicit confirmation; choosing "Vazgeç" leaves everything
            // unchanged.
            if (!Ileti.Sor(Tr.TarihBicim(gun) + " günü kapatılacak; o günün seans, tahsilat ve stok kayıtları " +
                           "kilitlenecek. Emin misiniz?", "Gün sonu onayı", "Onayla", "Vazgeç"))
                return;
            Kaydet(true);
        }
        void KilidiAc(MetinAlani neden)
        {
            // The button exists only when onayli is true, and that requires a loaded kapanis, so
            // the null-forgiving access holds; the typed reason is passed unchecked to Pk.KilitAc.
            if (!KayitIslemleri.Dene(app, () => Pk.KilitAc(app, kapanis!.Id, neden.Deger))) return;
            KayitIslemleri.Duyur("gunluk_kapanis", kapanis!.Id);
            app.Bildir("uyari", "Gün kilidi açıldı; düzeltmeden sonra kapanışı yeniden onaylayın.");
            b.Yenile();
        }

        // The subtitle uses the same summary counts computed above for the selected date.
        return new SayfaIcerigi(kok, "Gün sonu — " + Tr.TarihBicim(gun))
        {
            AltBaslik = Tr.TarihUzun(gun, true) + " · " + ozet.Seans + " seans · " + ozet.Atici + " atıcı",
        };
    }

    /// <summary>
    /// Renders previous, pick, show and today controls; each sets only the "gun" parameter and
    /// redraws the page.
    /// </summary>
    private static UIElement GunCubugu(SayfaBaglami b, string gun)
    {
        var tarih = Ui.Tarih(null, DateTime.ParseExact(gun, "yyyy-MM-dd", Pk.Inv));
        tarih.Width = 160;
        // Clearing all parameters drops any earlier filters, and the new "gun" parameter then
        // overrides the opened record's date in Ciz.
        void GunGit(string g) { b.Parametreler.Clear(); b.Parametreler["gun"] = g; b.Yenile(); }
        var satir = new WrapPanel();
        foreach (var m in new UIElement[]
        {
            Ui.Buton("Önceki gün", "hayalet", "geri", () => GunGit(Tr.TarihEkle(gun, -1, "day"))),
            tarih,
            Ui.Buton("Göster", "ikincil", "filtre", () =>
            {
                // If the picker is empty, the page stays on the current day.
                GunGit(tarih.Deger?.ToString("yyyy-MM-dd", Pk.Inv) ?? gun);
            }),
            Ui.Buton("Bugün", "hayalet", "takvim", () => GunGit(Tr.Bugun())),
        })
        {
            // Only framework elements accept a margin; any other element is added unspaced.
            if (m is FrameworkElement fe)
                fe.Margin = new Thickness(0, 4, 10, 4);
            satir.Children.Add(m);
        }
        return Ui.Kart(satir);
    }
}
