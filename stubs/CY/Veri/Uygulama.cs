// Stand-in for the absent CY framework: the running application over one SQLite file, written from PoligonKatip's callers.
namespace CY.Veri;

/// <summary>The running application: database, session, settings and the record services the hooks run through.</summary>
public sealed partial class Uygulama : IDisposable
{
    public Uygulama(string dosya, Sema sema, Davranis davranis, Marka marka) => throw new NotImplementedException();

    public string Dosya { get; } = "";
    public Sema Sema { get; } = null!;
    public Davranis Davranis { get; } = null!;
    public Marka Marka { get; } = null!;
    public Veritabani Db { get; } = null!;
    public Oturum Kimlik { get; } = null!;
    public ListeMotoru Motor { get; } = null!;

    public event Action<string, string>? Bildirim;

    public Kayit? Bul(string tablo, long id) => throw new NotImplementedException();
    public List<Kayit> Kalemler(string tablo, long id) => throw new NotImplementedException();
    public List<Kayit> Listele(string tablo, Kosul? kosul = null, string? siralama = null, int? adet = null, int baslangic = 0) => throw new NotImplementedException();
    public long Say(string tablo, Kosul? kosul = null) => throw new NotImplementedException();
    public long Kaydet(string tablo, Kayit veri, long? id = null, IEnumerable<Kayit>? kalemler = null, KaydetSecenek? secenek = null) => throw new NotImplementedException();
    public long Kaydet(string tablo, Kayit veri, IEnumerable<Kayit> kalemler) => Kaydet(tablo, veri, null, kalemler);
    public void Sil(string tablo, long id) => throw new NotImplementedException();
    public void KayitEkle(string islem, string? varlik, long? kayitId, string ozet) => throw new NotImplementedException();
    public string GorunumAdi(string tablo, long id) => throw new NotImplementedException();
    public string Goster(string tablo, string alan, object? deger) => throw new NotImplementedException();
    public string? Ayar(string anahtar, string? varsayilan = null) => throw new NotImplementedException();
    public void AyarYaz(string anahtar, string deger) => throw new NotImplementedException();
    public string SektorAyar(string anahtar, string varsayilan) => throw new NotImplementedException();
    public decimal SektorAyarOndalik(string anahtar, decimal varsayilan) => throw new NotImplementedException();
    public bool SektorAyarBool(string anahtar, bool varsayilan) => throw new NotImplementedException();
    public long SektorAyarTam(string anahtar, long varsayilan) => throw new NotImplementedException();
    public string KvkkMetin(string tablo, string alan, string deger) => throw new NotImplementedException();
    public string IslemAdi(string islem, string? varlik) => throw new NotImplementedException();
    public string? KullaniciAdi(long kullaniciId) => throw new NotImplementedException();
    public long KullaniciOlustur(string adSoyad, string eposta, string sifre, string rol) => throw new NotImplementedException();
    public Kayit? GirisYap(string eposta, string sifre) => throw new NotImplementedException();
    public void Bildir(string tur, string mesaj) => Bildirim?.Invoke(tur, mesaj);
    public void Dogrula(bool kosul, string mesaj) => throw new NotImplementedException();
    public bool Bos => throw new NotImplementedException();
    public void DemoYukle(string firmaAdi) => throw new NotImplementedException();

    public string? SatirRengi(string tablo, Kayit k) => throw new NotImplementedException();
    public bool IslemKosulu(string tablo, int sira, Kayit k) => throw new NotImplementedException();
    public bool BelgeKosulu(string belge, Kayit k) => throw new NotImplementedException();
    public Kayit YeniKayitVarsayilanlari(string tablo) => throw new NotImplementedException();
    public IEnumerable<string> OkunabilirTablolar() => throw new NotImplementedException();

    public void Dispose() => throw new NotImplementedException();
}

/// <summary>A failed behaviour-test assertion (deliberately not a <see cref="Hata"/>).</summary>
public sealed class DogrulamaBasarisiz(string mesaj) : Exception(mesaj);
