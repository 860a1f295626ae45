// Stand-in for the absent CY framework: CY.Arayuz sector base, screen scenarios and page context, written from PoligonKatip's callers.
using System.Windows;
using CY.Veri;

namespace CY.Arayuz;

/// <summary>A sector module: its branding, first-run texts and its registrations.</summary>
public abstract class ArayuzSektoru
{
    public abstract Marka Marka { get; }
    public virtual string GirisBasligi => Marka.Slogan;
    public virtual string SektorSatiri => Marka.Sektor;
    public virtual string FirmaEtiketi => "Firma";
    public virtual string FirmaOrnegi => "";
    public virtual string DemoFirmaAdi => "Demo";

    public abstract void Davranislar(Davranis d);

    public virtual IEnumerable<EkranSenaryosu> EkranSenaryolari(Uygulama app) => [];
}

/// <summary>A named screen state: a target ("s:&lt;page&gt;") opened with parameters.</summary>
public sealed record EkranSenaryosu(string Ad, string Hedef, object? Parametreler);

/// <summary>Context of a page or report: the record it was opened from and its live parameters.</summary>
public sealed class SayfaBaglami
{
    private readonly Action? _yenile;

    public SayfaBaglami(string? varlik = null, long? id = null, IDictionary<string, string?>? parametreler = null, Action? yenile = null)
    {
        Varlik = varlik;
        Id = id;
        Parametreler = parametreler ?? new Dictionary<string, string?>();
        _yenile = yenile;
    }

    public string? Varlik { get; }
    public long? Id { get; }
    public IDictionary<string, string?> Parametreler { get; }

    public string? Al(string ad, string? varsayilan = null) =>
        Parametreler.TryGetValue(ad, out var deger) && !string.IsNullOrEmpty(deger) ? deger : varsayilan;

    public void Yenile() => _yenile?.Invoke();

    /// <summary>Turns an anonymous object's properties into parameter strings.</summary>
    public static Dictionary<string, string?> Parametre(object? nesne)
    {
        var sonuc = new Dictionary<string, string?>();
        if (nesne is null) return sonuc;
        foreach (var p in nesne.GetType().GetProperties())
            sonuc[p.Name] = Cevir.Metin(p.GetValue(nesne)) is { Length: > 0 } m ? m : null;
        return sonuc;
    }
}

/// <summary>A page's content with the title the shell shows.</summary>
public sealed class SayfaIcerigi
{
    public SayfaIcerigi(UIElement icerik, string baslik)
    {
        Icerik = icerik;
        Baslik = baslik;
    }

    public UIElement Icerik { get; }
    public string Baslik { get; }
    public string? AltBaslik { get; set; }
}
