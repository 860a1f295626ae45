// Stand-in for the absent CY framework: Turkish formats and dates, written from PoligonKatip's callers.
using System.Globalization;

namespace CY.Veri;

public static class Tr
{
    public static CultureInfo TrKultur { get; } = CultureInfo.GetCultureInfo("tr-TR");

    public static string Bugun() => throw new NotImplementedException();
    public static string Simdi() => throw new NotImplementedException();
    public static string TarihEkle(object? tarih, int miktar, string birim = "day") => throw new NotImplementedException();
    public static int GunFarki(object? a, object? b) => throw new NotImplementedException();
    public static string TarihBicim(object? tarih) => throw new NotImplementedException();
    public static string TarihSaatBicim(object? zaman) => throw new NotImplementedException();
    public static string TarihUzun(object? tarih, bool haftaGunu = false) => throw new NotImplementedException();
    public static string SayiBicim(object? sayi, int basamak = 0) => throw new NotImplementedException();
    public static string SayiKisa(object? sayi, int basamak = 2) => throw new NotImplementedException();
    public static string ParaBicim(object? tutar, string? simge = null) => throw new NotImplementedException();
    public static string Kisalt(string metin, int uzunluk) => throw new NotImplementedException();
    public static bool TcknGecerli(string tckn, bool bicimDenetle = true) => throw new NotImplementedException();
    public static string TelefonUluslararasi(string telefon) => throw new NotImplementedException();
    public static string TelefonBicim(string? telefon) => throw new NotImplementedException();
    public static string KisaAdYap(string metin, string ayrac) => throw new NotImplementedException();
    public static string Yaziyla(decimal tutar) => throw new NotImplementedException();
}
