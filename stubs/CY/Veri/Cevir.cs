// Eksik CY çatısının yerine geçen parça: bir değerin aldığı biçimler (form, satır, kod) arasında dönüşüm, PoligonKatip'in çağrılarından yazıldı.
using System.Globalization;

namespace CY.Veri;

public static class Cevir
{
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    private static readonly string[] TarihBicimleri =
        ["yyyy-MM-dd", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-ddTHH:mm:ss.FFFFFFF", "dd.MM.yyyy", "dd.MM.yyyy HH:mm"];

    /// <summary>Kültürden bağımsız metin; null için "". Tarihler yyyy-MM-dd (saat taşıyorsa HH:mm:ss ile).</summary>
    public static string Metin(object? x) => x switch
    {
        null or DBNull => "",
        string s => s,
        bool b => b ? "1" : "0",
        DateTime t => t.TimeOfDay == TimeSpan.Zero ? t.ToString("yyyy-MM-dd", Inv) : t.ToString("yyyy-MM-dd HH:mm:ss", Inv),
        double d => ((decimal)d).ToString(Inv),
        float f => ((decimal)f).ToString(Inv),
        IFormattable f => f.ToString(null, Inv),
        _ => x.ToString() ?? "",
    };

    public static long Tam(object? x) => x switch
    {
        null or DBNull => 0,
        long l => l,
        int i => i,
        bool b => b ? 1 : 0,
        string s => long.TryParse(s.Trim(), NumberStyles.Integer, Inv, out var l) ? l : (long)Ondalik(s),
        _ => (long)Ondalik(x),
    };

    public static decimal Ondalik(object? x)
    {
        try
        {
            return x switch
            {
                null or DBNull => 0m,
                decimal m => m,
                double d => (decimal)d,
                float f => (decimal)f,
                bool b => b ? 1m : 0m,
                string s => SayiOku(s) ?? 0m,
                IConvertible c => c.ToDecimal(Inv),
                _ => 0m,
            };
        }
        catch (Exception e) when (e is OverflowException or InvalidCastException or FormatException)
        {
            return 0m;
        }
    }

    /// <summary>Boş: null, boş metin ya da sayısal sıfır (atanmamış bir id ya da tutar).</summary>
    public static bool Bos(object? x) => NullVeyaBos(x) || (SayisalMi(Metin(x)) && Ondalik(x) == 0m);

    /// <summary>Boş: yalnız null ya da boş metin (0 bir değerdir).</summary>
    public static bool NullVeyaBos(object? x) => x is null or DBNull || (x is string s && string.IsNullOrWhiteSpace(s));

    public static bool SayisalMi(string? x) => x is not null && SayiOku(x) is not null;

    public static DateTime? Tarih(object? x) => x switch
    {
        DateTime t => t,
        DateTimeOffset o => o.DateTime,
        DateOnly g => g.ToDateTime(TimeOnly.MinValue),
        string s when DateTime.TryParseExact(s.Trim(), TarihBicimleri, Inv, DateTimeStyles.None, out var t) => t,
        _ => null,
    };

    /// <summary>Gösterimden bağımsız eşitlik: 1 / 1L / "1" / 1.0 / true; null, "" ile eşittir.</summary>
    public static bool AyniMi(object? a, object? b)
    {
        string ma = Metin(a), mb = Metin(b);
        if (SayisalMi(ma) && SayisalMi(mb)) return Ondalik(ma) == Ondalik(mb);
        return ma == mb;
    }

    private static decimal? SayiOku(string s)
    {
        s = s.Trim();
        if (s.Length == 0) return null;
        if (decimal.TryParse(s, NumberStyles.Number | NumberStyles.AllowExponent, Inv, out var m) && !s.Contains(',')) return m;
        if (decimal.TryParse(s, NumberStyles.Number, Tr.TrKultur, out m)) return m;
        return null;
    }
}
