// Stand-in for the absent CY framework: CY.Arayuz theme brushes and colour names, written from PoligonKatip's callers.
using System.Windows;
using System.Windows.Media;

namespace CY.Arayuz;

public static class Tema
{
    public static ResourceDictionary Kaynaklar() => throw new NotImplementedException();
    public static Brush Renk(string? ad) => throw new NotImplementedException();
}
