// Stand-in for the absent CY framework: CY.Arayuz table view (plain WPF Grid), written from PoligonKatip's callers.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace CY.Arayuz;

/// <summary>A table column: header, right-aligned (numbers), width ("Auto", "*", "1.4*", "34"), minimum width, bold cells.</summary>
public sealed record TabloSutunu(string Baslik, bool Sag = false, string Genislik = "Auto", double MinGenislik = 0, bool Kalin = false)
{
    public TabloSutunu(string baslik, string genislik) : this(baslik, false, genislik) { }
}

/// <summary>A table on a Grid: cells are text, null, or live elements; an optional totals row; row click by index.</summary>
public sealed class TabloGorunumu : ContentControl
{
    private static readonly GridLengthConverter Uzunluk = new();
    private readonly Grid _izgara = new();
    private readonly List<Border> _zeminler = [];

    public TabloGorunumu(IReadOnlyList<TabloSutunu> sutunlar, IEnumerable<IEnumerable<object?>> satirlar, IEnumerable<object?>? toplam,
        Action<int>? satirTiklaninca, string? bos, bool cizgili, double? maksYukseklik, bool ayrac)
    {
        Focusable = false;
        foreach (var s in sutunlar)
            _izgara.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)Uzunluk.ConvertFromInvariantString(s.Genislik)!, MinWidth = s.MinGenislik });
        Satir(sutunlar, sutunlar.Select(s => (object?)s.Baslik), Tema.KartAlt, true, true);
        int adet = 0;
        foreach (var satir in satirlar)
        {
            var zemin = Satir(sutunlar, satir, cizgili && adet % 2 == 1 ? Tema.KartAlt : null, false, ayrac);
            _zeminler.Add(zemin);
            if (satirTiklaninca is not null) zemin.Cursor = Cursors.Hand;
            adet++;
        }
        if (satirTiklaninca is not null)
            _izgara.MouseLeftButtonUp += (_, e) =>
            {
                int r = SatirNo(e.OriginalSource as DependencyObject);
                if (r >= 1 && r <= adet) satirTiklaninca(r - 1);
            };
        if (adet == 0)
        {
            _izgara.RowDefinitions.Add(new RowDefinition());
            var yazi = new TextBlock { Text = bos ?? "Kayıt yok.", Foreground = Tema.Soluk, Margin = new(8, 14, 8, 14), HorizontalAlignment = HorizontalAlignment.Center };
            Grid.SetRow(yazi, 1);
            Grid.SetColumnSpan(yazi, Math.Max(1, sutunlar.Count));
            _izgara.Children.Add(yazi);
        }
        else if (toplam is not null)
            Satir(sutunlar, toplam, Tema.KartAlt, true, false).BorderThickness = new(0, 1, 0, 0);
        Content = maksYukseklik is { } y ? new ScrollViewer { Content = _izgara, MaxHeight = y, VerticalScrollBarVisibility = ScrollBarVisibility.Auto } : _izgara;
    }

    /// <summary>Colours data row <paramref name="satir"/> (0-based), e.g. by d.SatirRengi.</summary>
    public void SatirZemini(int satir, Brush firca) => _zeminler[satir].Background = firca;

    /// <summary>Grid row of the cell a click landed in (-1 outside the cells).</summary>
    private int SatirNo(DependencyObject? o)
    {
        while (o is not null)
        {
            var ust = o is Visual ? VisualTreeHelper.GetParent(o) : LogicalTreeHelper.GetParent(o);
            if (ust == _izgara) return Grid.GetRow((UIElement)o);
            o = ust;
        }
        return -1;
    }

    /// <summary>Adds a row; its background (under the cells, spanning the row) takes the clicks.</summary>
    private Border Satir(IReadOnlyList<TabloSutunu> sutunlar, IEnumerable<object?> hucreler, Brush? renk, bool kalin, bool cizgi)
    {
        int r = _izgara.RowDefinitions.Count;
        _izgara.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        var zemin = new Border
        {
            Background = renk ?? Brushes.Transparent,
            BorderBrush = Tema.Cizgi, BorderThickness = new(0, 0, 0, cizgi ? 1 : 0),
        };
        Grid.SetRow(zemin, r);
        Grid.SetColumnSpan(zemin, Math.Max(1, sutunlar.Count));
        _izgara.Children.Add(zemin);
        int c = 0;
        foreach (var h in hucreler)
        {
            if (c >= sutunlar.Count) break;
            var sutun = sutunlar[c];
            UIElement? oge = h switch
            {
                null => null,
                UIElement u => u,
                _ => new TextBlock
                {
                    Text = h.ToString(), FontWeight = kalin || sutun.Kalin ? FontWeights.SemiBold : FontWeights.Normal,
                    Foreground = kalin && r == 0 ? Tema.Soluk : Tema.Yazi, TextWrapping = TextWrapping.Wrap,
                    TextAlignment = sutun.Sag ? TextAlignment.Right : TextAlignment.Left, IsHitTestVisible = false,
                },
            };
            if (oge is FrameworkElement f)
            {
                if (f is not TextBlock) f.VerticalAlignment = VerticalAlignment.Center;
                if (f.Margin == default) f.Margin = new(8, 6, 8, 6);
                if (sutun.Sag && f is not TextBlock) f.HorizontalAlignment = HorizontalAlignment.Right;
                if (f is not TextBlock && !sutun.Sag && f.HorizontalAlignment == HorizontalAlignment.Stretch) f.HorizontalAlignment = HorizontalAlignment.Left;
            }
            if (oge is not null)
            {
                Grid.SetRow(oge, r);
                Grid.SetColumn(oge, c);
                _izgara.Children.Add(oge);
            }
            c++;
        }
        return zemin;
    }
}
