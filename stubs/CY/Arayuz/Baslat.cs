// Stand-in for the absent CY framework: CY.Arayuz start-up (WPF window), written from PoligonKatip's callers.
namespace CY.Arayuz;

public static partial class Baslat
{
    public static int Calistir(ArayuzSektoru sektor, string[] args) => throw new NotImplementedException();
}
