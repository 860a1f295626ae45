// Stand-in for the absent CY framework: the list query behind the screens (app.Motor), written from PoligonKatip's callers.
namespace CY.Veri;

/// <summary>One page of a list and the total count behind it.</summary>
public sealed class ListeSonucu
{
    public List<Kayit> Kayitlar { get; init; } = new();
    public long Toplam { get; init; }
}

/// <summary>The list query of the screens: the request's filter merged with the sector's d.ListeKosul for the current user.</summary>
public sealed class ListeMotoru
{
    public ListeMotoru(Uygulama app) => throw new NotImplementedException();

    public ListeSonucu ListeSorgula(string tablo, ListeIstegi istek) => throw new NotImplementedException();
}
