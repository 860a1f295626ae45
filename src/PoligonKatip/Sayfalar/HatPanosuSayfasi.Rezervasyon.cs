/*
 * Builds the reservation card for one day of the line board. It loads that day's reservations
 * ordered by start time and then by line, puts a day-navigation bar above the table and puts
 * status counts in the card footer. Every navigation action writes the chosen day into the page
 * context's "gun" parameter and calls the context's Yenile, so the card is built again for the new
 * day rather than updated in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CY.Arayuz;
using CY.Veri;

namespace PoligonKatip;

public static partial class HatPanosuSayfasi
{
    /// <summary>
    /// Seçilen günün rezervasyonları: gün gezinme, karşılama (bugün), gecikene "gelmedi",
    /// WhatsApp hatırlatma ve yeni rezervasyon.
    /// </summary>
    private static UIElement RezervasyonKarti(Uygulama app, SayfaBaglami b, string gun)
    {
        // The day string must be in yyyy-MM-dd form, because the date picker below reads it with
        // ParseExact in that format, which throws on anything else.
        List<Kayit> liste = app.Listele("rezervasyon", new Kosul { ["tarih"] = gun }, "baslangic_saati ASC, hat_id ASC");
        // When false, the deposit column shows a dash even for rows whose deposit is above zero.
        bool para = Pk.ParaGorur(app);
        void Git(string g)
        {
            b.Parametreler["gun"] = g;
            b.Yenile();
        }

        // For "Göster", an empty picker falls back to the current day, so the page redraws
        // unchanged.
        TarihAlani tarih = Ui.Tarih(null, DateTime.ParseExact(gun, "yyyy-MM-dd", Pk.Inv));
        tarih.Width = 150;
        var cubuk = new WrapPanel();
        foreach (UIElement oge in new UIElement[]
        {
            Ui.Buton("Önceki gün", "hayalet", "geri", () => Git(Tr.TarihEkle(gun, -1))),
            tarih,
            Ui.Buton("Göster", "ikincil", "filtre", () => Git(tarih.Deger?.ToString("yyyy-MM-dd", Pk.Inv) ?? gun)),
            Ui.Buton("Sonraki gün", "hayalet", "ileri", () => Git(Tr.TarihEkle(gun, 1))),
            Ui.Buton("Bugün", "hayalet", "takvim", () => Git(Tr.Bugun())),
        })
        {
            if (oge is FrameworkElement fe) fe.Margin = new(0, 0, 8, 6);
            cubuk.Children.Add(oge);
        }

        // Clicking a row opens liste[i], so the rows must stay in the same order as liste. The
        // last, unlabelled column holds each reservation's action buttons.
        TabloGorunumu tablo = Ui.Tablo(
            [
                new("Saat"), new("Hat"), new("Ad soyad", false, "*"), new("Kişi", true),
                new("Kapora", true), new("Durum"), new(""),
            ],
            liste.Select(r => (IEnumerable<object?>)[
                r.Metin("baslangic_saati") + "–" + r.Metin("bitis_saati"),
                app.GorunumAdi("hat", r.Tam("hat_id")),
                Ui.IkiSatir(r.Metin("iletisim_adi"), r.MetinVeyaNull("rezervasyon_no")),
                Tr.SayiBicim(r["kisi_sayisi"], 0),
                para && r.Ondalik("kapora") > 0 ? Tr.ParaBicim(r["kapora"]) : "—",
                Pk.GelmediOnerisi(app, r) ? Ui.Rozet("Gecikti", "kirmizi", true) : Ui.SecimRozeti(app, "rezervasyon", "durum", r["durum"]),
                PkArayuz.RezervasyonIslemleri(app, r, b.Yenile),
            ]).ToList(),
            null, i => Gezgin.Ac("rezervasyon", liste[i].Id), "Bu gün rezervasyon yok.");

        // Both "talep" and "onayli" count as pending, and any other status is not counted, so the
        // three numbers need not add up to the row count. For example, two talep, one onayli and
        // one geldi give "3 bekleyen · 1 geldi · 0 gelmedi".
        return Ui.Kart(Ui.Dikey(10, cubuk, tablo), "Rezervasyonlar — " + Tr.TarihBicim(gun),
            Ui.Buton("Rezervasyon ekle", "ikincil", "ekle", () =>
            {
                // The new form is prefilled with this day. YeniKayit gives null when the form is
                // cancelled, and the card is refreshed only when a record was created.
                if (Gezgin.YeniKayit("rezervasyon", new { tarih = gun }) is not null) b.Yenile();
            }),
            liste.Count(r => r.Metin("durum") is "talep" or "onayli") + " bekleyen · "
            + liste.Count(r => r.Metin("durum") == "geldi") + " geldi · "
            + liste.Count(r => r.Metin("durum") == "gelmedi") + " gelmedi");
    }
}
