// Stand-in for the absent CY framework: CY.Arayuz navigation, save helper and dialogs, routed through hooks the main window sets.
using CY.Veri;

namespace CY.Arayuz;

public static class Gezgin
{
    public static Uygulama? App { get; set; }
    public static void Ac(string tablo, long id) => throw new NotImplementedException();
    public static void Sayfa(string sayfa, object? parametreler = null) => throw new NotImplementedException();
    public static void Yazdir(string tablo, long id, string belge) => throw new NotImplementedException();
    public static long? YeniKayit(string tablo, object? varsayilanlar = null) => throw new NotImplementedException();
    public static bool Duzenle(string tablo, long id) => throw new NotImplementedException();
}

public static class KayitIslemleri
{
    public static bool Dene(Uygulama app, Action islem) => throw new NotImplementedException();
    public static void Duyur(string tablo, long id) => throw new NotImplementedException();
}

public static class Ileti
{
    public static bool Sor(string mesaj, string baslik, string evet, string hayir) => throw new NotImplementedException();
    public static void Baglanti(string url) => throw new NotImplementedException();
    public static void Kopyala(string metin, string bildirim) => throw new NotImplementedException();
}
