// Stand-in for the absent CY framework: raw SQL access to the SQLite file (app.Db), written from PoligonKatip's callers.
using Microsoft.Data.Sqlite;

namespace CY.Veri;

/// <summary>Raw SQL with "?" placeholders; rows come back as <see cref="Kayit"/> keyed by column alias.</summary>
public sealed class Veritabani : IDisposable
{
    public Veritabani(string dosya) => throw new NotImplementedException();

    public SqliteConnection Baglanti { get; } = null!;

    public long DegerTam(string sql, params object?[] p) => throw new NotImplementedException();
    public decimal DegerOndalik(string sql, params object?[] p) => throw new NotImplementedException();
    public string? DegerMetin(string sql, params object?[] p) => throw new NotImplementedException();
    public Kayit? Satir(string sql, params object?[] p) => throw new NotImplementedException();
    public List<Kayit> Satirlar(string sql, params object?[] p) => throw new NotImplementedException();
    public List<long> KolonTam(string sql, params object?[] p) => throw new NotImplementedException();
    public int Sorgu(string sql, params object?[] p) => throw new NotImplementedException();
    public void Guncelle(string tablo, Kayit degerler, long id) => throw new NotImplementedException();
    public long Ekle(string tablo, Kayit degerler) => throw new NotImplementedException();
    public void Islem(Action islem) => throw new NotImplementedException();
    public void KayitNoktasi(Action islem) => throw new NotImplementedException();

    public void Dispose() => throw new NotImplementedException();
}
