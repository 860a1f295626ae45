// Stand-in for the absent CY framework: raw SQL access to the SQLite file (app.Db), written from PoligonKatip's callers.
using System.Globalization;
using System.Text;
using Microsoft.Data.Sqlite;

namespace CY.Veri;

/// <summary>Raw SQL with "?" placeholders; rows come back as <see cref="Kayit"/> keyed by column alias.</summary>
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

    /// <summary>Raw UPDATE of the given columns (no hooks); stamps guncelleme.</summary>
    public void Guncelle(string tablo, Kayit degerler, long id)
    {
        var d = new Kayit(degerler);
        d.Remove("id");
        d["guncelleme"] ??= Tr.Simdi();
        Sorgu($"UPDATE `{tablo}` SET {string.Join(", ", d.Keys.Select(a => $"`{a}` = ?"))} WHERE `id` = ?", [.. d.Values, id]);
    }

    /// <summary>Raw INSERT of the given columns (no hooks, no stamps); returns the new id.</summary>
    public long Ekle(string tablo, Kayit degerler)
    {
        var d = new Kayit(degerler);
        d.Remove("id");
        Sorgu($"INSERT INTO `{tablo}` ({string.Join(", ", d.Keys.Select(a => $"`{a}`"))}) VALUES ({string.Join(", ", d.Keys.Select(_ => "?"))})", [.. d.Values]);
        return DegerTam("SELECT last_insert_rowid()");
    }

    /// <summary>Transaction: commits, or rolls back and rethrows. Nested calls become savepoints.</summary>
    public void Islem(Action islem) => KayitNoktasi(islem);

    /// <summary>Savepoint: rolls back only this block on an exception and rethrows it.</summary>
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

    /// <summary>A value as SQLite stores it: bool 0/1, dates as text, numbers as long/double.</summary>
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

    /// <summary>Microsoft.Data.Sqlite refuses bare "?": numbers each one outside quotes as ?1, ?2, ...</summary>
    private static string Numarala(string sql)
    {
        var sb = new StringBuilder(sql.Length + 16);
        char tirnak = '\0';
        var n = 0;
        foreach (var c in sql)
        {
            sb.Append(c);
            if (tirnak != '\0') { if (c == tirnak) tirnak = '\0'; }
            else if (c is '\'' or '"' or '`') tirnak = c;
            else if (c == '?') sb.Append(++n);
        }
        return sb.ToString();
    }
}
