// Eksik CY çatısının yerine geçen parça: SQLite dosyasına ham SQL erişimi (app.Db), PoligonKatip'in çağrılarından yazıldı.
using System.Globalization;
using System.Text;
using Microsoft.Data.Sqlite;

namespace CY.Veri;

/// <summary>"?" yer tutuculu ham SQL; satırlar sütun takma adıyla anahtarlanmış <see cref="Kayit"/> olarak döner.</summary>
public sealed class Veritabani : IDisposable
{
    private int _derinlik;

    public Veritabani(string dosya)
    {
        Baglanti = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = dosya, Pooling = false }.ToString());
        Baglanti.Open();
    }

    public SqliteConnection Baglanti { get; }

    public long DegerTam(string sql, params object?[] p) => Cevir.Tam(Skaler(sql, p));

    public decimal DegerOndalik(string sql, params object?[] p) => Cevir.Ondalik(Skaler(sql, p));

    public string? DegerMetin(string sql, params object?[] p) => Skaler(sql, p) is { } x and not DBNull ? Cevir.Metin(x) : null;

    public Kayit? Satir(string sql, params object?[] p) => Oku(sql, p, 1).FirstOrDefault();

    public List<Kayit> Satirlar(string sql, params object?[] p) => Oku(sql, p, int.MaxValue);

    public List<long> KolonTam(string sql, params object?[] p)
    {
        using var k = Komut(sql, p);
        using var r = k.ExecuteReader();
        var sonuc = new List<long>();
        while (r.Read()) sonuc.Add(Cevir.Tam(r.GetValue(0)));
        return sonuc;
    }

    public int Sorgu(string sql, params object?[] p)
    {
        using var k = Komut(sql, p);
        return k.ExecuteNonQuery();
    }

    /// <summary>Verilen sütunlara ham UPDATE (kanca yok); guncelleme damgasını basar.</summary>
    public void Guncelle(string tablo, Kayit degerler, long id)
    {
        var d = new Kayit(degerler);
        d.Remove("id");
        d["guncelleme"] ??= Tr.Simdi();
        Sorgu($"UPDATE `{tablo}` SET {string.Join(", ", d.Keys.Select(a => $"`{a}` = ?"))} WHERE `id` = ?", [.. d.Values, id]);
    }

    /// <summary>Verilen sütunlarla ham INSERT (kanca yok, damga yok); yeni id'yi döndürür.</summary>
    public long Ekle(string tablo, Kayit degerler)
    {
        var d = new Kayit(degerler);
        d.Remove("id");
        Sorgu($"INSERT INTO `{tablo}` ({string.Join(", ", d.Keys.Select(a => $"`{a}`"))}) VALUES ({string.Join(", ", d.Keys.Select(_ => "?"))})", [.. d.Values]);
        return DegerTam("SELECT last_insert_rowid()");
    }

    /// <summary>İşlem (transaction): onaylar ya da geri alıp yeniden fırlatır. İç içe çağrılar kayıt noktası olur.</summary>
    public void Islem(Action islem) => KayitNoktasi(islem);

    /// <summary>Kayıt noktası: istisnada yalnız bu bloğu geri alır ve istisnayı yeniden fırlatır.</summary>
    public void KayitNoktasi(Action islem)
    {
        var ad = "kn" + (++_derinlik);
        try
        {
            Sorgu($"SAVEPOINT {ad}");
            try { islem(); }
            catch
            {
                Sorgu($"ROLLBACK TO {ad}; RELEASE {ad}");
                throw;
            }
            Sorgu($"RELEASE {ad}");
        }
        finally { _derinlik--; }
    }

    public void Dispose() => Baglanti.Dispose();

    /// <summary>Bir değerin SQLite'ta saklandığı hâli: bool 0/1, tarihler metin, sayılar long/double.</summary>
    public static object Deger(object? x) => x switch
    {
        null or DBNull => DBNull.Value,
        string or long or double or byte[] => x,
        bool b => b ? 1L : 0L,
        int or short or byte or sbyte or uint or ushort => Convert.ToInt64(x, CultureInfo.InvariantCulture),
        decimal m => (double)m,
        float f => (double)(decimal)f,
        DateTime or DateOnly => Cevir.Metin(x is DateOnly g ? g.ToDateTime(TimeOnly.MinValue) : x),
        _ => Cevir.Metin(x),
    };

    private object? Skaler(string sql, object?[] p)
    {
        using var k = Komut(sql, p);
        return k.ExecuteScalar();
    }

    private List<Kayit> Oku(string sql, object?[] p, int adet)
    {
        using var k = Komut(sql, p);
        using var r = k.ExecuteReader();
        var sonuc = new List<Kayit>();
        while (sonuc.Count < adet && r.Read())
        {
            var satir = new Kayit();
            for (var i = 0; i < r.FieldCount; i++) satir[r.GetName(i)] = r.IsDBNull(i) ? null : r.GetValue(i);
            sonuc.Add(satir);
        }
        return sonuc;
    }

    private SqliteCommand Komut(string sql, object?[]? p)
    {
        var k = Baglanti.CreateCommand();
        k.CommandText = Numarala(sql);
        p ??= [null];
        for (var i = 0; i < p.Length; i++) k.Parameters.AddWithValue("?" + (i + 1), Deger(p[i]));
        return k;
    }

    /// <summary>Microsoft.Data.Sqlite yalın "?" kabul etmez: tırnak dışındaki her birini ?1, ?2, ... diye numaralar.</summary>
    private static string Numarala(string sql)
    {
        var biriken = new StringBuilder(sql.Length + 16);
        char tirnak = '\0';
        var n = 0;
        foreach (var c in sql)
        {
            biriken.Append(c);
            if (tirnak != '\0') { if (c == tirnak) tirnak = '\0'; }
            else if (c is '\'' or '"' or '`') tirnak = c;
            else if (c == '?') biriken.Append(++n);
        }
        return biriken.ToString();
    }
}
