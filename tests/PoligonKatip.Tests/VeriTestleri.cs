/*
 * Confirms the demo load produced at least 46 atici records, closed and open sessions, an approved
 * daily closing, memberships and course participants. It also checks that the session runs with
 * the "yonetici" role.
 */
using Xunit;

namespace PoligonKatip.Tests;

[Collection("demo")]
public sealed class VeriTestleri(DemoOrtami f)
{
    [Fact]
    public void Demo_Yuklenir()
    {
        long Say(string sql) => f.App.Db.DegerTam(sql);
        Assert.True(f.App.Say("atici") >= 46);
        Assert.True(Say("SELECT COUNT(*) FROM `atis_seans` WHERE `durum` = 'kapali'") > 0);
        Assert.True(Say("SELECT COUNT(*) FROM `atis_seans` WHERE `durum` = 'acik'") > 0);
        Assert.True(Say("SELECT COUNT(*) FROM `gunluk_kapanis` WHERE `durum` = 'onaylandi'") > 0);
        Assert.True(f.App.Say("uyelik") > 0);
        Assert.True(f.App.Say("kurs_katilimci") > 0);
        Assert.Equal("yonetici", f.App.Kimlik.Rol);
    }
}
