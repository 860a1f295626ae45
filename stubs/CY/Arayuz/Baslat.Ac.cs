// Stand-in for the absent CY framework: opening a sector's database (shared by Baslat.Calistir and the tests), written from PoligonKatip's callers.
using CY.Veri;

namespace CY.Arayuz;

public static partial class Baslat
{
    /// <summary>Collects the sector's registrations, reads its embedded *.sema.json and opens (creating tables) the SQLite file.</summary>
    public static Uygulama Ac(ArayuzSektoru sektor, string dosya) => throw new NotImplementedException();
}
