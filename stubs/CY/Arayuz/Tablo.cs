// Eksik CY çatısının yerine geçen parça: CY.Arayuz tablo görünümü (düz WPF Grid), PoligonKatip'in çağrılarından yazıldı.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace CY.Arayuz;

/// <summary>Bir tablo sütunu: başlık, sağa yaslı (sayılar), genişlik ("Auto", "*", "1.4*", "34"), en az genişlik, kalın hücreler.</summary>
public sealed record TabloSutunu(string Baslik, bool Sag = false, string Genislik = "Auto", double MinGenislik = 0, bool Kalin = false)
{
    public TabloSutunu(string baslik, string genislik) : this(baslik, false, genislik) { }
}

/// <summary>Grid üzerinde bir tablo: hücreler metin, null ya da canlı öğe; isteğe bağlı toplam satırı; sıra numarasıyla satır tıklaması.</summary>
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

    /// <summary><paramref name="satir"/> veri satırını (0'dan başlar) boyar, ör. d.SatirRengi ile.</summary>
    public void SatirZemini(int satir, Brush firca) => _zeminler[satir].Background = firca;

    /// <summary>Tıklamanın düştüğü hücrenin Grid satırı (hücrelerin dışında -1).</summary>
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

    /// <summary>Bir satır ekler; zemini (hücrelerin altında, satır boyunca) tıklamaları alır.</summary>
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
