// Eksik CY çatısının yerine geçen parça: CY.Veri davranış kaydı, PoligonKatip'in çağrılarından yazıldı.
using System.Windows;
using CY.Arayuz;
using CY.Belge;

namespace CY.Veri;

/// <summary>Bir sektörün kaydettikleri: kurallar, kancalar, sayfalar, raporlar, belgeler, pano kutucukları, demo verisi ve davranış testleri.</summary>
public sealed class Davranis
{
    public delegate Kayit KaydetOnceIslem(Kayit k, Kayit? eski, Uygulama app, List<Kayit>? kalemler);
    public delegate void KaydetSonraIslem(Kayit k, Kayit? eski, Uygulama app, List<Kayit>? kalemler);

    public Dictionary<(string Tablo, string Alan), Func<Kayit, Uygulama, object?>> Sanallar { get; } = new();
    public Dictionary<string, List<KaydetOnceIslem>> KaydetOnceler { get; } = new();
    public Dictionary<string, List<KaydetSonraIslem>> KaydetSonralar { get; } = new();
    public Dictionary<string, List<Action<Kayit, Uygulama>>> SilOnceler { get; } = new();
    public Dictionary<string, List<Action<Kayit, Uygulama>>> SilSonralar { get; } = new();
    public Dictionary<string, Func<Kayit, Uygulama, UIElement?>> DetayEkler { get; } = new();
    public Dictionary<string, Func<Kayit, Uygulama, string?>> SatirRenkleri { get; } = new();
    public Dictionary<(string Tablo, int Sira), Func<Kayit, Uygulama, bool>> IslemKosullari { get; } = new();
    public Dictionary<(string Tablo, string Alan), Func<Uygulama, object?>> Varsayilanlar { get; } = new();
    public Dictionary<string, Func<Uygulama, Kosul?>> ListeKosullari { get; } = new();
    public Dictionary<string, string> IslemAdlari { get; } = new();
    public SortedDictionary<int, Func<Uygulama, UIElement?>> Panolar { get; } = new();
    public Dictionary<string, Func<Uygulama, SayfaBaglami, object>> Raporlar { get; } = new();
    public Dictionary<string, Func<Uygulama, SayfaBaglami, object>> Sayfalar { get; } = new();
    public Dictionary<string, Func<Kayit, Uygulama, bool>> BelgeKosullari { get; } = new();
    public Dictionary<string, Action<BelgeYazici, Kayit, Uygulama>> BelgeYazicilar { get; } = new();
    public List<Action<Uygulama>> DemoYukleyiciler { get; } = new();
    public List<(string Ad, Action<Uygulama> Govde)> Testler { get; } = new();

    public void Sanal(string tablo, string alan, Func<Kayit, Uygulama, object?> hesapla) => Sanallar[(tablo, alan)] = hesapla;

    public void KaydetOnce(string tablo, KaydetOnceIslem once) => Ekle(KaydetOnceler, tablo, once);

    public void KaydetSonra(string tablo, KaydetSonraIslem sonra) => Ekle(KaydetSonralar, tablo, sonra);

    public void SilOnce(string tablo, Action<Kayit, Uygulama> once) => Ekle(SilOnceler, tablo, once);

    public void SilSonra(string tablo, Action<Kayit, Uygulama> sonra) => Ekle(SilSonralar, tablo, sonra);

    public void DetayEk(string tablo, Func<Kayit, Uygulama, UIElement?> ek) => DetayEkler[tablo] = ek;

    public void SatirRengi(string tablo, Func<Kayit, Uygulama, string?> renk) => SatirRenkleri[tablo] = renk;

    public void IslemKosulu(string tablo, int islemSira, Func<Kayit, Uygulama, bool> kosul) => IslemKosullari[(tablo, islemSira)] = kosul;

    public void Varsayilan(string tablo, string alan, Func<Uygulama, object?> deger) => Varsayilanlar[(tablo, alan)] = deger;

    public void ListeKosul(string tablo, Func<Uygulama, Kosul?> kosul) => ListeKosullari[tablo] = kosul;

    public void IslemAdi(string islem, string ad) => IslemAdlari[islem] = ad;

    public void PanoOzel(int sira, Func<Uygulama, UIElement?> ciz) => Panolar[sira] = ciz;

    public void Rapor(string ad, Func<Uygulama, SayfaBaglami, object> ciz) => Raporlar[ad] = ciz;

    public void Sayfa(string ad, Func<Uygulama, SayfaBaglami, object> ciz) => Sayfalar[ad] = ciz;

    public void BelgeKosulu(string belge, Func<Kayit, Uygulama, bool> kosul) => BelgeKosullari[belge] = kosul;

    public void BelgeYaz(string belge, Action<BelgeYazici, Kayit, Uygulama> yaz) => BelgeYazicilar[belge] = yaz;

    public void Demo(Action<Uygulama> yukle) => DemoYukleyiciler.Add(yukle);

    public void Test(string ad, Action<Uygulama> govde) => Testler.Add((ad, govde));

    private static void Ekle<T>(Dictionary<string, List<T>> sozluk, string tablo, T islem)
    {
        if (!sozluk.TryGetValue(tablo, out var liste)) sozluk[tablo] = liste = new List<T>();
        liste.Add(islem);
    }
}
