// Stand-in for the absent CY framework: the logged-in user and role permissions (app.Kimlik), written from PoligonKatip's callers.
namespace CY.Veri;

/// <summary>The current session; no user logged in = system (everything allowed).</summary>
public sealed class Oturum(Sema sema)
{
    /// <summary>The sistem_kullanici row of the logged-in user, or null.</summary>
    public Kayit? Kullanici { get; private set; }
    public long KullaniciId => Kullanici?.Id ?? 0;
    public string? KullaniciAdSoyad => Kullanici?.MetinVeyaNull("ad");
    public string? Rol => Kullanici?.MetinVeyaNull("rol");
    public bool Yonetici => Rol == "yonetici";
    public SemaRol? RolTanimi => Rol is { } r ? sema.Roller.GetValueOrDefault(r) : null;

    public void OturumAc(Kayit kullanici) => Kullanici = kullanici;

    /// <summary>Role permission: "oku" or "yaz" (yaz implies oku); "hepsi" allows all; a table not listed is closed.</summary>
    public bool Izin(string tablo, string islem)
    {
        if (Kullanici is null) return true;
        if (RolTanimi is not { } r) return false;
        return r.Hepsi || r.Izin.GetValueOrDefault(tablo) switch { "yaz" => true, "oku" => islem == "oku", _ => false };
    }
}
