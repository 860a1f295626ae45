// Stand-in for the absent CY framework: random Turkish demo data from one fixed seed, written from PoligonKatip's callers.
namespace CY.Veri;

public static class Demo
{
    public static string Ad() => throw new NotImplementedException();
    public static string Soyad() => throw new NotImplementedException();
    public static string AdSoyad() => throw new NotImplementedException();
    public static string Tckn() => throw new NotImplementedException();
    public static string Vkn() => throw new NotImplementedException();
    public static string Telefon() => throw new NotImplementedException();
    public static string SabitTelefon(string alanKodu) => throw new NotImplementedException();
    public static string Eposta(string adSoyad) => throw new NotImplementedException();
    public static string Adres(string il) => throw new NotImplementedException();
    public static long Sayi(long min, long max) => throw new NotImplementedException();
    public static bool Olasilik(int yuzde) => throw new NotImplementedException();
    public static T Sec<T>(IReadOnlyList<T> liste) => throw new NotImplementedException();
}
