// Eksik CY çatısının yerine geçen parça: ekranların arkasındaki liste sorgusu (app.Motor), PoligonKatip'in çağrılarından yazıldı.
namespace CY.Veri;

/// <summary>Bir listenin tek sayfası ve arkasındaki toplam sayı.</summary>
public sealed class ListeSonucu
{
    public List<Kayit> Kayitlar { get; init; } = new();
    public long Toplam { get; init; }
}

/// <summary>Ekranların liste sorgusu: isteğin süzgeci, sektörün geçerli kullanıcı için d.ListeKosul'uyla birleşir.</summary>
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
