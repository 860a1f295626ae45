// Eksik CY çatısının yerine geçen parça: ayarlar, kullanıcılar, denetim kaydı ve ekranların gösterdiği kararlar, PoligonKatip'in çağrılarından yazıldı.
using System.Security.Cryptography;

namespace CY.Veri;

public sealed partial class Uygulama
{
    private const int Tur = 100_000;

    /// <summary><see cref="Bildir"/> tetikler (tür: basari, uyari, bilgi, hata; mesaj); pencere gösterir.</summary>
    public event Action<string, string>? Bildirim;

    /// <summary>Henüz kullanıcı yok: ilk çalıştırma firmayı ve ilk yöneticiyi sorar ya da demoyu yükler.</summary>
    public bool Bos => Db.DegerTam("SELECT COUNT(*) FROM `sistem_kullanici`") == 0;

    public string? Ayar(string anahtar, string? varsayilan = null) =>
        Db.DegerMetin("SELECT `deger` FROM `sistem_ayar` WHERE `anahtar` = ?", anahtar) ?? varsayilan;

    public void AyarYaz(string anahtar, string deger) =>
        Db.Sorgu("INSERT OR REPLACE INTO `sistem_ayar` (`anahtar`, `deger`) VALUES (?, ?)", anahtar, deger);

    public string SektorAyar(string anahtar, string varsayilan) => Ayar("sektor_" + anahtar) ?? varsayilan;

    public decimal SektorAyarOndalik(string anahtar, decimal varsayilan) =>
        Ayar("sektor_" + anahtar) is { } m && Cevir.SayisalMi(m) ? Cevir.Ondalik(m) : varsayilan;

    public long SektorAyarTam(string anahtar, long varsayilan) =>
        Ayar("sektor_" + anahtar) is { } m && Cevir.SayisalMi(m) ? Cevir.Tam(m) : varsayilan;

    public bool SektorAyarBool(string anahtar, bool varsayilan) => Ayar("sektor_" + anahtar)?.Trim().ToLowerInvariant() switch
    {
        "1" or "true" or "evet" => true,
        "0" or "false" or "hayir" or "hayır" => false,
        _ => varsayilan,
    };

    /// <summary>Denetim kaydına (sistem_kayit) geçerli kullanıcıyla bir satır ekler.</summary>
    public void KayitEkle(string islem, string? varlik, long? kayitId, string ozet) => Db.Ekle("sistem_kayit", new Kayit
    {
        ["tarih"] = Tr.Simdi(), ["islem"] = islem, ["varlik"] = varlik, ["kayit_id"] = kayitId,
        ["kullanici_id"] = Kimlik.Kullanici is null ? null : Kimlik.KullaniciId, ["kullanici_ad"] = Kimlik.KullaniciAdSoyad, ["ozet"] = ozet,
    });

    public string IslemAdi(string islem, string? varlik) => Davranis.IslemAdlari.GetValueOrDefault(islem) ?? islem;

    /// <summary>Kişisel veri ("kisisel") değeri, geçerli rolün görebileceği hâliyle: maskeliyse ilk 2 ve son 2 karakter.</summary>
    public string KvkkMetin(string tablo, string alan, string deger)
    {
        if (Sema.Alan(tablo, alan)?.Kisisel != true || Kimlik.Kullanici is null || Kimlik.RolTanimi?.Kisisel == true || deger.Length == 0) return deger;
        return deger.Length <= 4 ? new string('*', deger.Length) : deger[..2] + new string('*', deger.Length - 4) + deger[^2..];
    }

    public string? KullaniciAdi(long kullaniciId) => Db.DegerMetin("SELECT `ad` FROM `sistem_kullanici` WHERE `id` = ?", kullaniciId);

    /// <summary>Firmanın giriş kullanıcıları (ad, e-posta, rol), ada göre.</summary>
    public List<Kayit> Kullanicilar() => Db.Satirlar("SELECT `id`, `ad`, `eposta`, `rol` FROM `sistem_kullanici` ORDER BY `ad`");

    /// <summary>Bir giriş kullanıcısı oluşturur (şifre tuzlu PBKDF2 özeti olarak saklanır); id'sini döndürür.</summary>
    public long KullaniciOlustur(string adSoyad, string eposta, string sifre, string rol)
    {
        eposta = eposta.Trim().ToLowerInvariant();
        if (adSoyad.Trim().Length == 0 || eposta.Length == 0 || sifre.Length == 0 || rol.Length == 0) throw new Hata("Ad soyad, e-posta, şifre ve rol gerekli.");
        if (Db.DegerTam("SELECT COUNT(*) FROM `sistem_kullanici` WHERE `eposta` = ?", eposta) > 0) throw new Hata($"E-posta zaten kayıtlı: {eposta}");
        var tuz = RandomNumberGenerator.GetBytes(16);
        var ozet = Rfc2898DeriveBytes.Pbkdf2(sifre, tuz, Tur, HashAlgorithmName.SHA256, 32);
        return Db.Ekle("sistem_kullanici", new Kayit
        {
            ["ad"] = adSoyad.Trim(), ["eposta"] = eposta, ["sifre_hash"] = $"pbkdf2-sha256${Tur}${Convert.ToBase64String(tuz)}${Convert.ToBase64String(ozet)}",
            ["rol"] = rol, ["aktif"] = 1, ["olusturma"] = Tr.Simdi(),
        });
    }

    /// <summary>Etkin bir kullanıcının e-postasını ve şifresini denetler, oturumu açar; eşleşmezlerse null.</summary>
    public Kayit? GirisYap(string eposta, string sifre)
    {
        var k = Db.Satir("SELECT * FROM `sistem_kullanici` WHERE `eposta` = ? AND `aktif` = 1", eposta.Trim().ToLowerInvariant());
        if (k?.Metin("sifre_hash").Split('$') is not [_, var tur, var tuz, var ozet]) return null;
        var hesap = Rfc2898DeriveBytes.Pbkdf2(sifre, Convert.FromBase64String(tuz), int.Parse(tur), HashAlgorithmName.SHA256, 32);
        if (!CryptographicOperations.FixedTimeEquals(hesap, Convert.FromBase64String(ozet))) return null;
        Kimlik.OturumAc(k);
        return k;
    }

    public void Bildir(string tur, string mesaj) => Bildirim?.Invoke(tur, mesaj);

    /// <summary>Davranış testi doğrulaması: mesajla <see cref="DogrulamaBasarisiz"/> fırlatır (Hata değil).</summary>
    public void Dogrula(bool kosul, string mesaj)
    {
        if (!kosul) throw new DogrulamaBasarisiz(mesaj);
    }

    /// <summary>Yalnız boş veritabanı: firma adı, ilk yönetici (oturumu açık) ve her d.Demo yükleyicisi, tek işlemde.</summary>
    public void DemoYukle(string firmaAdi)
    {
        if (!Bos) throw new Hata("Demo yalnız boş veritabanına yüklenir.");
        Demo.Sifirla();
        Db.Islem(() =>
        {
            AyarYaz("firma_adi", firmaAdi);
            KullaniciOlustur("Demo Yönetici", "yonetici@demo.local", "Demo1234", "yonetici");
            GirisYap("yonetici@demo.local", "Demo1234");
            foreach (var yukle in Davranis.DemoYukleyiciler) yukle(this);
        });
    }

    // ---- ekranların gösterdiği kararlar ---------------------------------------------------------

    public string? SatirRengi(string tablo, Kayit k) => Davranis.SatirRenkleri.TryGetValue(tablo, out var f) ? f(k, this) : null;

    /// <summary>Tablonun <paramref name="sira"/> numaralı kayıt işlemi etkin mi (kayıtlı koşul yoksa true).</summary>
    public bool IslemKosulu(string tablo, int sira, Kayit k) => !Davranis.IslemKosullari.TryGetValue((tablo, sira), out var f) || f(k, this);

    public bool BelgeKosulu(string belge, Kayit k) => !Davranis.BelgeKosullari.TryGetValue(belge, out var f) || f(k, this);

    /// <summary>Yeni kaydın varsayılanları: şemanın "varsayilan"ı, sonra d.Varsayilan (o baskın gelir).</summary>
    public Kayit YeniKayitVarsayilanlari(string tablo)
    {
        var k = new Kayit();
        foreach (var a in TabloAl(tablo).Alanlar.Where(a => a.Varsayilan is not null))
            k[a.Ad] = a.Varsayilan switch
            {
                "bugun" => Tr.Bugun(),
                "simdi" => Tr.Simdi(),
                "kullanici" => Kimlik.Kullanici is null ? null : Kimlik.KullaniciId,
                var x => x,
            };
        foreach (var ((tb, alan), deger) in Davranis.Varsayilanlar)
            if (tb == tablo) k[alan] = deger(this);
        return k;
    }

    /// <summary>Geçerli rolün okuyabildiği şema tabloları.</summary>
    public IEnumerable<string> OkunabilirTablolar() => Sema.Tablolar.Keys.Where(t => Kimlik.Izin(t, "oku"));
}

/// <summary>Başarısız bir davranış testi doğrulaması (bilerek <see cref="Hata"/> değil).</summary>
public sealed class DogrulamaBasarisiz(string mesaj) : Exception(mesaj);
