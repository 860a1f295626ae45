// Stand-in for the absent CY framework: the list query behind the screens (app.Motor), written from PoligonKatip's callers.
namespace CY.Veri;

/// <summary>One page of a list and the total count behind it.</summary>
public sealed class ListeSonucu
{
    public List<Kayit> Kayitlar { get; init; } = new();
    public long Toplam { get; init; }
}

/// <summary>The list query of the screens: the request's filter merged with the sector's d.ListeKosul for the current user.</summary>
public sealed class ListeMotoru(Uygulama app)
{
    public ListeSonucu ListeSorgula(string tablo, ListeIstegi istek)
    {
        var kosul = new Kosul();
        foreach (var (a, v) in istek.Kosul ?? []) kosul[a] = v;
        if (app.Davranis.ListeKosullari.TryGetValue(tablo, out var f) && f(app) is { } ek)
            foreach (var (a, v) in ek) kosul[a] = v;
        return new ListeSonucu
        {
            Kayitlar = app.Listele(tablo, kosul, istek.Siralama ?? "`id` DESC", istek.Adet > 0 ? istek.Adet : null, istek.Baslangic),
            Toplam = app.Say(tablo, kosul),
        };
    }
}
