using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Runtime.Loader;
using CY.Arayuz;
using CY.Veri;
using Xunit;

namespace PoligonKatip.Tests;

/// <summary>Baslat'ın açtığı gibi açılmış geçici bir veritabanı: demo firma yüklü, ilk yönetici oturumda.
/// Her test sınıfı <c>[Collection("demo")]</c> ile paylaşır; demo bir kez yüklenir.</summary>
public sealed class DemoOrtami : IDisposable
{
    public DemoOrtami()
    {
        // A fresh file name per fixture, so parallel or leftover runs never share a database.
        Dosya = Path.Combine(Path.GetTempPath(), $"poligonkatip-test-{Guid.NewGuid():N}.db");
        Sektor = new PoligonKatipSektoru();
        // Static setting: it holds for every test in the process, and this folder is shared across
        // runs and not removed in Dispose.
        BelgeServisi.Klasor = Path.Combine(Path.GetTempPath(), "pk-belge-testleri");
        App = Baslat.Ac(Sektor, Dosya);
        App.DemoYukle(Sektor.DemoFirmaAdi);
    }

    public PoligonKatipSektoru Sektor { get; }
    public Uygulama App { get; }
    public string Dosya { get; }

    public void Dispose()
    {
        // Disposed before the delete so the database releases its file first.
        App.Dispose();
        File.Delete(Dosya);
    }
}

[CollectionDefinition("demo")]
public sealed class DemoKoleksiyonu : ICollectionFixture<DemoOrtami>;

/// <summary>Sektörün kayıtları temsilci türlerinde UIElement anar (d.DetayEk, d.PanoOzel), test ortamında ise WPF derlemeleri yok:
/// bu temsilciler var olabilsin diye boş bir UIElement taşıyan bir PresentationCore verilir. Hiçbir test ekran çizmez.</summary>
internal static class WpfYerine
{
    /// <summary>
    /// Runs when the test assembly loads, before any sector type that names UIElement is touched.
    /// </summary>
    [ModuleInitializer]
    internal static void Kur() => AssemblyLoadContext.Default.Resolving += (baglam, ad) =>
    {
        // Returning null leaves every other failed load to fail as usual.
        if (ad.Name != "PresentationCore") return null;
        // Keeps the requested version so the load matches the reference.
        var derleme = new PersistedAssemblyBuilder(new AssemblyName(ad.Name) { Version = ad.Version }, typeof(object).Assembly);
        derleme.DefineDynamicModule(ad.Name).DefineType("System.Windows.UIElement", TypeAttributes.Public | TypeAttributes.Class).CreateType();
        var akis = new MemoryStream();
        derleme.Save(akis);
        // Rewound because LoadFromStream reads from the current position.
        akis.Position = 0;
        return baglam.LoadFromStream(akis);
    };
}
