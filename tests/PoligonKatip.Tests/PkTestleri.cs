using CY.Veri;
using Xunit;

namespace PoligonKatip.Tests;

/// <summary>PkTestler'in kaydettiği her davranış testini adıyla demoda çalıştırır; her biri kendi Dogrula iletisiyle düşer.</summary>
[Collection("demo")]
public sealed class PkTestleri(DemoOrtami f)
{
    /// <summary>
    /// Names come from a fresh Davranis so cases exist before the fixture; bodies run from
    /// App.Davranis.
    /// </summary>
    public static TheoryData<string> Adlar()
    {
        var d = new Davranis();
        PkTestler.Kaydet(d);
        return new TheoryData<string>(d.Testler.Select(t => t.Ad));
    }

    [Theory]
    [MemberData(nameof(Adlar))]
    public void DavranisTesti_Gecer(string ad) => f.App.Davranis.Testler.Single(t => t.Ad == ad).Govde(f.App);
}
