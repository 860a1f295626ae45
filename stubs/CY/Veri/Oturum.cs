// Stand-in for the absent CY framework: the logged-in user and role permissions (app.Kimlik), written from PoligonKatip's callers.
namespace CY.Veri;

/// <summary>The current session; no user logged in = system (everything allowed).</summary>
public sealed class Oturum
{
    public Oturum(Sema sema) => throw new NotImplementedException();

    public Kayit? Kullanici { get; private set; }
    public long KullaniciId => throw new NotImplementedException();
    public string? KullaniciAdSoyad => throw new NotImplementedException();
    public string? Rol => throw new NotImplementedException();
    public bool Yonetici => throw new NotImplementedException();

    public void OturumAc(Kayit kullanici) => throw new NotImplementedException();
    public void OturumKapat() => throw new NotImplementedException();
    public bool Izin(string tablo, string islem) => throw new NotImplementedException();
}
