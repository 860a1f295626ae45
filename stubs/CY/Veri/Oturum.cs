// Eksik CY çatısının yerine geçen parça: oturum açmış kullanıcı ve rol izinleri (app.Kimlik), PoligonKatip'in çağrılarından yazıldı.
namespace CY.Veri;

/// <summary>Geçerli oturum; oturum açmış kullanıcı yoksa sistem (her şeye izin var).</summary>
public sealed class Oturum(Sema sema)
{
    /// <summary>Oturum açmış kullanıcının sistem_kullanici satırı ya da null.</summary>
    public Kayit? Kullanici { get; private set; }
    public long KullaniciId => Kullanici?.Id ?? 0;
    public string? KullaniciAdSoyad => Kullanici?.MetinVeyaNull("ad");
    public string? Rol => Kullanici?.MetinVeyaNull("rol");
    public bool Yonetici => Rol == "yonetici";
    public SemaRol? RolTanimi => Rol is { } r ? sema.Roller.GetValueOrDefault(r) : null;

    public void OturumAc(Kayit kullanici) => Kullanici = kullanici;

    /// <summary>Rol izni: "oku" ya da "yaz" (yaz, oku'yu da kapsar); "hepsi" her şeye izin verir; listede olmayan tablo kapalıdır.</summary>
    public bool Izin(string tablo, string islem)
    {
        if (Kullanici is null) return true;
        if (RolTanimi is not { } r) return false;
        return r.Hepsi || r.Izin.GetValueOrDefault(tablo) switch { "yaz" => true, "oku" => islem == "oku", _ => false };
    }
}
