using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Runtime.Loader;
using CY.Arayuz;
using CY.Veri;
using Xunit;

namespace PoligonKatip.Tests;

/// <summary>One temporary database opened the way Baslat opens it, with the demo firm loaded and its first yonetici logged in.
/// Shared by every test class through <c>[Collection("demo")]</c>, so the demo loads once.</summary>
public sealed class DemoFixture : IDisposable
{
    public DemoFixture()
    {
        Dosya = Path.Combine(Path.GetTempPath(), $"poligonkatip-test-{Guid.NewGuid():N}.db");
        Sektor = new PoligonKatipSektoru();
        App = Baslat.Ac(Sektor, Dosya);
        App.DemoYukle(Sektor.DemoFirmaAdi);
        Yonetici = App.Kimlik.Kullanici!;
    }

    public PoligonKatipSektoru Sektor { get; }
    public Uygulama App { get; }
    public string Dosya { get; }
    public Kayit Yonetici { get; }

    public void Dispose()
    {
        App.Dispose();
        File.Delete(Dosya);
    }
}

[CollectionDefinition("demo")]
public sealed class DemoKoleksiyonu : ICollectionFixture<DemoFixture>;

/// <summary>The sector's registrations name UIElement in delegate types (d.DetayEk, d.PanoOzel), and the test host has no WPF
/// assemblies: it gets a PresentationCore holding an empty UIElement, so those delegates can exist. No test draws a screen.</summary>
internal static class WpfYerine
{
    [ModuleInitializer]
    internal static void Kur() => AssemblyLoadContext.Default.Resolving += (baglam, ad) =>
    {
        if (ad.Name != "PresentationCore") return null;
        var derleme = new PersistedAssemblyBuilder(new AssemblyName(ad.Name) { Version = ad.Version }, typeof(object).Assembly);
        derleme.DefineDynamicModule(ad.Name).DefineType("System.Windows.UIElement", TypeAttributes.Public | TypeAttributes.Class).CreateType();
        var akis = new MemoryStream();
        derleme.Save(akis);
        akis.Position = 0;
        return baglam.LoadFromStream(akis);
    };
}
