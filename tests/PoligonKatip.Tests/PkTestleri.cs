using CY.Veri;
using Xunit;

namespace PoligonKatip.Tests;

/// <summary>Runs every behaviour test that PkTestler registers, by name, against the demo; each fails with its own Dogrula message.</summary>
[Collection("demo")]
public sealed class PkTestleri(DemoFixture f)
{
    public static TheoryData<string> Adlar()
    {
        var d = new Davranis();
        PkTestler.Kaydet(d);
        return new TheoryData<string>(d.Testler.Select(t => t.Ad));
    }

    [Theory]
    [MemberData(nameof(Adlar))]
    public void DavranisTesti(string ad) => f.App.Davranis.Testler.Single(t => t.Ad == ad).Govde(f.App);
}
