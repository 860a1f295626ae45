// Stand-in for the absent CY framework: opening a sector's database (shared by Baslat.Calistir and the tests), written from PoligonKatip's callers.
using CY.Veri;

namespace CY.Arayuz;

public static partial class Baslat
{
    /// <summary>Collects the sector's registrations, reads its embedded *.sema.json and opens (creating tables) the SQLite file.</summary>
    public static Uygulama Ac(ArayuzSektoru sektor, string dosya)
    {
        var d = new Davranis();
        sektor.Davranislar(d);
        var derleme = sektor.GetType().Assembly;
        var kaynak = derleme.GetManifestResourceNames().Single(n => n.EndsWith(".sema.json", StringComparison.Ordinal));
        using var akis = derleme.GetManifestResourceStream(kaynak)!;
        return new Uygulama(dosya, SemaOkuyucu.Oku(akis), d, sektor.Marka);
    }
}
