// Eksik CY çatısının yerine geçen parça: Türkçe biçimler ve tarihler, PoligonKatip'in çağrılarından yazıldı.
using System.Globalization;
using System.Text;

namespace CY.Veri;

/// <summary>Tarihler "yyyy-MM-dd", zaman damgaları "yyyy-MM-dd HH:mm:ss" olarak taşınır; gösterim biçimleri Türkçedir.</summary>
public static class Tr
{
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    public static CultureInfo TrKultur { get; } = CultureInfo.GetCultureInfo("tr-TR");

    public static string Bugun() => Saat.Bugun.ToString("yyyy-MM-dd", Inv);

    public static string Simdi() => Saat.Simdi.ToString("yyyy-MM-dd HH:mm:ss", Inv);

    /// <summary>Bir tarihe gün ("day"), hafta, ay ya da yıl ekler; tarih değilse "".</summary>
    public static string TarihEkle(object? tarih, int miktar, string birim = "day")
    {
        if (Cevir.Tarih(tarih) is not { } t) return "";
        return (birim switch
        {
            "year" or "yil" => t.AddYears(miktar),
            "month" or "ay" => t.AddMonths(miktar),
            "week" or "hafta" => t.AddDays(7 * miktar),
            _ => t.AddDays(miktar),
        }).ToString("yyyy-MM-dd", Inv);
    }

    /// <summary>a'dan b'ye gün sayısı (biri tarih değilse 0).</summary>
    public static int GunFarki(object? a, object? b) =>
        Cevir.Tarih(a) is { } x && Cevir.Tarih(b) is { } y ? (int)(y.Date - x.Date).TotalDays : 0;

    public static string TarihBicim(object? tarih) => Cevir.Tarih(tarih) is { } t ? t.ToString("dd.MM.yyyy", Inv) : Cevir.Metin(tarih);

    public static string TarihSaatBicim(object? zaman) => Cevir.Tarih(zaman) is { } t ? t.ToString("dd.MM.yyyy HH:mm", Inv) : Cevir.Metin(zaman);

    /// <summary>"29 Mayıs 2026", haftanın günüyle "29 Mayıs 2026 Cuma".</summary>
    public static string TarihUzun(object? tarih, bool haftaGunu = false) =>
        Cevir.Tarih(tarih) is { } t ? t.ToString(haftaGunu ? "d MMMM yyyy dddd" : "d MMMM yyyy", TrKultur) : Cevir.Metin(tarih);

    /// <summary>Basamakları gruplanmış sayı: 1.234 / 1.234,50.</summary>
    public static string SayiBicim(object? sayi, int basamak = 0) => Cevir.Ondalik(sayi).ToString("N" + basamak, TrKultur);

    /// <summary>Sondaki sıfırları atılmış sayı: 12,5 / 1.200.</summary>
    public static string SayiKisa(object? sayi, int basamak = 2) =>
        Math.Round(Cevir.Ondalik(sayi), basamak).ToString("#,##0." + new string('#', basamak), TrKultur);

    /// <summary>Para: 1.234,50 (simge verilirse onunla: 1.234,50 ₺).</summary>
    public static string ParaBicim(object? tutar, string? simge = null) =>
        Cevir.Ondalik(tutar).ToString("N2", TrKultur) + (string.IsNullOrEmpty(simge) ? "" : " " + simge);

    public static string Kisalt(string metin, int uzunluk) => metin.Length <= uzunluk ? metin : metin[..Math.Max(0, uzunluk - 1)].TrimEnd() + "…";

    /// <summary>T.C. kimlik no sağlaması; boş metin yalnız <paramref name="bosKabul"/> ise geçerli sayılır.</summary>
    public static bool TcknGecerli(string tckn, bool bosKabul = true)
    {
        tckn = (tckn ?? "").Trim();
        if (tckn.Length == 0) return bosKabul;
        if (tckn.Length != 11 || !tckn.All(char.IsAsciiDigit) || tckn[0] == '0') return false;
        var d = tckn.Select(c => c - '0').ToArray();
        int tek = d[0] + d[2] + d[4] + d[6] + d[8], cift = d[1] + d[3] + d[5] + d[7];
        return ((tek * 7 - cift) % 10 + 10) % 10 == d[9] && d.Take(10).Sum() % 10 == d[10];
    }

    /// <summary>Bir Türk telefon numarasının "+90" biçimi.</summary>
    public static string TelefonUluslararasi(string telefon)
    {
        var r = new string((telefon ?? "").Where(char.IsAsciiDigit).ToArray());
        return r.Length == 0 ? "" : r.StartsWith("90") && r.Length == 12 ? "+" + r : r.StartsWith('0') ? "+90" + r[1..] : r.Length == 10 ? "+90" + r : "+" + r;
    }

    /// <summary>Gösterim için telefon: 0532 123 45 67.</summary>
    public static string TelefonBicim(string? telefon)
    {
        var r = new string((telefon ?? "").Where(char.IsAsciiDigit).ToArray());
        if (r.Length == 12 && r.StartsWith("90")) r = r[2..];
        if (r.Length == 10) r = "0" + r;
        return r.Length == 11 ? $"{r[..4]} {r[4..7]} {r[7..9]} {r[9..]}" : telefon ?? "";
    }

    /// <summary>ASCII kısa ad: Türkçe harfler sadeleştirilir, öteki karakterlerin yerine ayraç konur.</summary>
    public static string KisaAdYap(string metin, string ayrac)
    {
        var biriken = new StringBuilder();
        foreach (var c in metin.ToLower(TrKultur))
        {
            var h = c switch { 'ç' => 'c', 'ğ' => 'g', 'ı' => 'i', 'ö' => 'o', 'ş' => 's', 'ü' => 'u', 'â' => 'a', 'î' => 'i', 'û' => 'u', _ => c };
            if (char.IsAsciiLetterOrDigit(h)) biriken.Append(h);
            else if (ayrac.Length > 0 && biriken.Length > 0 && !biriken.ToString().EndsWith(ayrac)) biriken.Append(ayrac);
        }
        var s = biriken.ToString();
        return ayrac.Length > 0 && s.EndsWith(ayrac) ? s[..^ayrac.Length] : s;
    }

    private static readonly string[] Birler = ["", "bir", "iki", "üç", "dört", "beş", "altı", "yedi", "sekiz", "dokuz"];
    private static readonly string[] Onlar = ["", "on", "yirmi", "otuz", "kırk", "elli", "altmış", "yetmiş", "seksen", "doksan"];
    private static readonly string[] Buyukler = ["", "bin", "milyon", "milyar", "trilyon"];

    /// <summary>Bir tutarın Türkçe yazıyla hâli: "bin iki yüz elli Türk lirası otuz kuruş".</summary>
    public static string Yaziyla(decimal tutar)
    {
        tutar = Math.Round(Math.Abs(tutar), 2);
        var lira = (long)Math.Truncate(tutar);
        var kurus = (int)((tutar - lira) * 100);
        var metin = (lira == 0 ? "sıfır" : Sayiyla(lira)) + " Türk lirası";
        return kurus > 0 ? metin + " " + Sayiyla(kurus) + " kuruş" : metin;
    }

    private static string Sayiyla(long n)
    {
        var parcalar = new List<string>();
        for (var i = 0; n > 0; i++, n /= 1000)
        {
            var u = (int)(n % 1000);
            if (u == 0) continue;
            var yuz = u / 100;
            var s = (yuz == 0 ? "" : (yuz == 1 ? "" : Birler[yuz] + " ") + "yüz ") + (Onlar[u / 10 % 10] + " " + Birler[u % 10]).Trim();
            parcalar.Insert(0, (i == 1 && u == 1 ? "" : s.Trim() + " ") + Buyukler[i]);
        }
        return string.Join(" ", parcalar.Select(p => p.Trim()));
    }
}
