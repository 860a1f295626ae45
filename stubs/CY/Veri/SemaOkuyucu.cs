// Stand-in for the absent CY framework: reads the schema JSON (src/PoligonKatip.sema.json format), written from PoligonKatip's callers.
using System.IO;

namespace CY.Veri;

public static class SemaOkuyucu
{
    public static Sema Oku(Stream json) => throw new NotImplementedException();
}
