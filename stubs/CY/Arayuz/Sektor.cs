// Eksik CY çatısının yerine geçen parça: CY.Arayuz sektör tabanı, ekran senaryoları ve sayfa bağlamı, PoligonKatip'in çağrılarından yazıldı.
using System.Windows;
using CY.Veri;

namespace CY.Arayuz;

/// <summary>Bir sektör modülü: markası, ilk kurulum metinleri ve davranış kayıtları.</summary>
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

/// <summary>Adı olan bir ekran durumu: parametrelerle açılan bir hedef ("s:&lt;sayfa&gt;").</summary>
public sealed record EkranSenaryosu(string Ad, string Hedef, object? Parametreler);

/// <summary>Bir sayfanın ya da raporun bağlamı: açıldığı kayıt ve canlı parametreleri.</summary>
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

    /// <summary>Anonim bir nesnenin özelliklerini parametre metinlerine çevirir.</summary>
    public static Dictionary<string, string?> Parametre(object? nesne)
    {
        var sonuc = new Dictionary<string, string?>();
        if (nesne is null) return sonuc;
        foreach (var p in nesne.GetType().GetProperties())
            sonuc[p.Name] = Cevir.Metin(p.GetValue(nesne)) is { Length: > 0 } m ? m : null;
        return sonuc;
    }
}

/// <summary>Bir sayfanın içeriği ve ana pencerenin gösterdiği başlık.</summary>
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
