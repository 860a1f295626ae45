// Stand-in for the absent CY framework: CY.Arayuz table view (plain WPF Grid), written from PoligonKatip's callers.
using System.Windows;
using System.Windows.Controls;

namespace CY.Arayuz;

/// <summary>A table column: header, right-aligned (numbers), width ("Auto", "*", "1.4*", "34"), minimum width, bold cells.</summary>
public sealed record TabloSutunu(string Baslik, bool Sag = false, string Genislik = "Auto", double MinGenislik = 0, bool Kalin = false)
{
    public TabloSutunu(string baslik, string genislik) : this(baslik, false, genislik) { }
}

/// <summary>A table: cells are text, null, or live elements; an optional totals row; row click by index.</summary>
public sealed class TabloGorunumu : ContentControl
{
}
