using CY.Veri;
using Xunit;

namespace PoligonKatip.Tests;

/// <summary>Rules the jobs rest on that the behaviour tests leave open.</summary>
[Collection("demo")]
public sealed class KuralTestleri(DemoFixture f)
{
    [Fact]
    public void Feragatname_BitisGunundenSonraGecersiz()
    {
        var gun = (int)f.App.SektorAyarTam("feragat_gecerlilik_gun", 365);
        bool Gecerli(int onceGun) => Pk.GuvenlikKontrol(f.App, new Kayit { ["feragat_imza_tarihi"] = Pk.GunOnce(onceGun) },
            new Kayit { ["tarih"] = Tr.Bugun() }, []).Single(m => m.Ad == "Feragatname").Tamam;
        Assert.True(Gecerli(gun - 1));
        Assert.False(Gecerli(gun));
    }
}
