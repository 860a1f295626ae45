// Stand-in for the absent CY framework: CY.Arayuz widget factory (plain WPF), written from PoligonKatip's callers.
using System.Windows;
using System.Windows.Controls;
using CY.Veri;

namespace CY.Arayuz;

public static partial class Ui
{
    public static StackPanel Dikey(double bosluk, params UIElement?[] ogeler) => throw new NotImplementedException();
    public static StackPanel Yatay(double bosluk, params UIElement?[] ogeler) => throw new NotImplementedException();
    public static Border Kart(UIElement icerik, string? baslik = null, UIElement? sag = null, string? aciklama = null) => throw new NotImplementedException();
    public static Button Buton(string metin, string stil, string ikon, Action tiklaninca) => throw new NotImplementedException();
    public static Button SimgeButon(string ikon, string ipucu, Action tiklaninca) => throw new NotImplementedException();
    public static UIElement Istatistik(string baslik, string deger, string ikon, string renk, string? altyazi = null, Action? tiklaninca = null) => throw new NotImplementedException();
    public static UIElement DengeliIzgara(IEnumerable<UIElement> ogeler, int sutun = 4, double bosluk = 16, double minGenislik = 200) => throw new NotImplementedException();
    public static UIElement Izgara(IEnumerable<UIElement> ogeler, int sutun, double bosluk, double minGenislik) => throw new NotImplementedException();
    public static TabloGorunumu Tablo(IEnumerable<TabloSutunu> sutunlar, IEnumerable<IEnumerable<object?>> satirlar, IEnumerable<object?>? toplam = null,
        Action<int>? satirTiklaninca = null, string? bos = null, bool cizgili = true, double? maksYukseklik = null, bool ayrac = true) => throw new NotImplementedException();
    public static TabloGorunumu Tablo(IEnumerable<TabloSutunu> sutunlar, IEnumerable<IEnumerable<object?>> satirlar, IEnumerable<object?>? toplam = null,
        Action<int>? satirTiklaninca = null, string? bosMetin = null) => throw new NotImplementedException();
    public static UIElement TanimListesi(params (string Etiket, object? Deger)[] satirlar) => throw new NotImplementedException();
    public static UIElement Form(params (UIElement Alan, AlanGenisligi Genislik)[] alanlar) => throw new NotImplementedException();
    public static UIElement Segment(IEnumerable<(string Etiket, bool Secili, Action Tiklaninca)> secenekler) => throw new NotImplementedException();
    public static MetinAlani Metin(string? etiket = null, string? deger = null, string? ipucu = null, bool zorunlu = false, string? maske = null, string? aciklama = null, int azamiUzunluk = 0) => throw new NotImplementedException();
    public static MetinAlani UzunMetin(string etiket, string? deger, string? ipucu, bool zorunlu) => throw new NotImplementedException();
    public static SayiAlani Sayi(string? etiket, decimal? deger, int ondalik = 0, string? ipucu = null, bool zorunlu = false, string? birim = null, string? aciklama = null,
        decimal? minimum = null, decimal? maksimum = null) => throw new NotImplementedException();
    public static ParaAlani Para(string etiket, decimal? deger) => throw new NotImplementedException();
    public static TarihAlani Tarih(string? etiket = null, DateTime? deger = null, bool zorunlu = false, DateTime? enErken = null, DateTime? enGec = null) => throw new NotImplementedException();
    public static SecimAlani Secim(string? etiket, IEnumerable<SecimOgesi> ogeler, string? secili = null, string? ipucu = null, bool zorunlu = false) => throw new NotImplementedException();
    public static OnayAlani OnayKutusu(string metin, bool deger = false, string? aciklama = null) => throw new NotImplementedException();
    public static UIElement Rozet(string metin, string renk, bool dolu = false) => throw new NotImplementedException();
    public static UIElement SecimRozeti(Uygulama app, string tablo, string alan, object? deger) => throw new NotImplementedException();
    public static UIElement Uyari(string mesaj, string tur = "bilgi", string? baslik = null) => throw new NotImplementedException();
    public static UIElement Ipucu(string metin) => throw new NotImplementedException();
    public static UIElement Kalin(string metin) => throw new NotImplementedException();
    public static UIElement IkiSatir(string ust, string? alt) => throw new NotImplementedException();
    public static UIElement Bos(string mesaj, string ikon, UIElement? eylem = null) => throw new NotImplementedException();
    public static UIElement UstBaslik(string metin) => throw new NotImplementedException();
    public static TextBlock Yazi(string metin, bool soluk, double boyut, bool kalin = false, bool sar = false) => throw new NotImplementedException();
    public static UIElement ListeOgesi(string baslik, string alt, string renk, UIElement? sag, Action? tiklaninca) => throw new NotImplementedException();
    public static UIElement ZenginYazi(params object[] parcalar) => throw new NotImplementedException();
    public static UIElement CubukGrafik(IEnumerable<(string Etiket, double Deger)> veri, string bicim, double yukseklik, string renk) => throw new NotImplementedException();
    public static UIElement HalkaGrafik(IEnumerable<(string Etiket, double Deger)> veri, string merkezDeger, string merkezEtiket, double boyut, string bicim, bool gosterge) => throw new NotImplementedException();
    public static UIElement AlanGrafik(IEnumerable<(string Etiket, double Deger)> veri, string bicim, double yukseklik, string renk, bool noktalar, string? baslik) => throw new NotImplementedException();
}
