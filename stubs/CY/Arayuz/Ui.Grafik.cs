// Eksik CY çatısının yerine geçen parça: WPF şekilleriyle sade çizilen CY.Arayuz grafikleri, PoligonKatip'in çağrılarından yazıldı.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using CY.Veri;

namespace CY.Arayuz;

public static partial class Ui
{
    private static readonly string[] Palet = ["mavi", "yesil", "turuncu", "mor", "sari", "kirmizi", "ana", "gri"];

    /// <summary>Bir grafik değerinin metni; bicim: sayi, para.</summary>
    private static string Bicimle(double deger, string bicim) =>
        bicim == "para" ? Tr.ParaBicim((decimal)deger) : Tr.SayiBicim((decimal)deger);

    /// <summary>Dikdörtgen çubuklar; her birinin üstünde değeri, altında etiketi.</summary>
    public static UIElement CubukGrafik(IEnumerable<(string Etiket, double Deger)> veri, string bicim, double yukseklik, string renk)
    {
        var liste = veri.ToList();
        double enBuyuk = Math.Max(liste.Select(v => v.Deger).DefaultIfEmpty(0).Max(), 1e-9);
        double alan = Math.Max(yukseklik - 40, 10);
        var g = new Grid { Height = yukseklik, RowDefinitions = { new() { Height = new(alan + 18) }, new() { Height = GridLength.Auto } } };
        for (int i = 0; i < liste.Count; i++)
        {
            var (etiket, deger) = liste[i];
            g.ColumnDefinitions.Add(new ColumnDefinition());
            var cubuk = Dikey(2, Yazi(Bicimle(deger, bicim), true, 10),
                new Rectangle { Height = Math.Max(0, deger) / enBuyuk * alan, Fill = Tema.Firca(renk), RadiusX = 2, RadiusY = 2, Margin = new(3, 2, 3, 0) });
            cubuk.VerticalAlignment = VerticalAlignment.Bottom;
            cubuk.ToolTip = etiket + ": " + Bicimle(deger, bicim);
            foreach (FrameworkElement f in cubuk.Children) f.HorizontalAlignment = f is Rectangle ? HorizontalAlignment.Stretch : HorizontalAlignment.Center;
            var alt = Yazi(etiket, true, 10);
            alt.HorizontalAlignment = HorizontalAlignment.Center;
            alt.TextTrimming = TextTrimming.CharacterEllipsis;
            Grid.SetColumn(cubuk, i);
            Grid.SetColumn(alt, i);
            Grid.SetRow(alt, 1);
            g.Children.Add(cubuk);
            g.Children.Add(alt);
        }
        return g;
    }

    /// <summary>Yay dilimlerinden bir halka; ortada metin ve <paramref name="gosterge"/> ise bir renk açıklaması.</summary>
    public static UIElement HalkaGrafik(IEnumerable<(string Etiket, double Deger)> veri, string merkezDeger, string merkezEtiket, double boyut, string bicim, bool gosterge)
    {
        var liste = veri.Where(v => v.Deger > 0).ToList();
        double toplam = liste.Sum(v => v.Deger);
        double yaricap = boyut / 2, r = yaricap * 0.62, aci = -Math.PI / 2;
        var tuval = new Canvas { Width = boyut, Height = boyut };
        var gostergeler = new StackPanel { VerticalAlignment = VerticalAlignment.Center, Margin = new(16, 0, 0, 0) };
        for (int i = 0; i < liste.Count; i++)
        {
            var (etiket, deger) = liste[i];
            string renk = Palet[i % Palet.Length];
            double pay = deger / toplam, son = aci + Math.Min(pay, 0.9999) * 2 * Math.PI;
            Point NoktaAl(double a, double y) => new(yaricap + y * Math.Cos(a), yaricap + y * Math.Sin(a));
            bool buyuk = pay > 0.5;
            var sekil = new PathFigure { StartPoint = NoktaAl(aci, yaricap), IsClosed = true };
            sekil.Segments.Add(new ArcSegment(NoktaAl(son, yaricap), new Size(yaricap, yaricap), 0, buyuk, SweepDirection.Clockwise, true));
            sekil.Segments.Add(new LineSegment(NoktaAl(son, r), true));
            sekil.Segments.Add(new ArcSegment(NoktaAl(aci, r), new Size(r, r), 0, buyuk, SweepDirection.Counterclockwise, true));
            tuval.Children.Add(new Path
            {
                Data = new PathGeometry { Figures = { sekil } }, Fill = Tema.Firca(renk),
                ToolTip = etiket + ": " + Bicimle(deger, bicim) + " (%" + Math.Round(pay * 100) + ")",
            });
            aci += pay * 2 * Math.PI;
            gostergeler.Children.Add(Yatay(6,
                new Rectangle { Width = 10, Height = 10, Fill = Tema.Firca(renk), VerticalAlignment = VerticalAlignment.Center },
                Yazi(etiket, false, 12), Yazi(Bicimle(deger, bicim) + " · %" + Math.Round(pay * 100), true, 12)));
        }
        var merkez = Dikey(0, Yazi(merkezDeger, false, 16, true), Yazi(merkezEtiket, true, 11));
        merkez.HorizontalAlignment = HorizontalAlignment.Center;
        merkez.VerticalAlignment = VerticalAlignment.Center;
        foreach (FrameworkElement f in merkez.Children) f.HorizontalAlignment = HorizontalAlignment.Center;
        var halka = new Grid { Width = boyut, Height = boyut, Children = { tuval, merkez } };
        return gosterge ? Yatay(0, halka, gostergeler) : halka;
    }

    /// <summary>Kırık çizginin altında bir alan, genişliğe göre yeniden çizilir; ilk ve son etiket altta, tepe değer üstte.</summary>
    public static UIElement AlanGrafik(IEnumerable<(string Etiket, double Deger)> veri, string bicim, double yukseklik, string renk, bool noktalar, string? altyazi)
    {
        var liste = veri.ToList();
        double enBuyuk = Math.Max(liste.Select(v => v.Deger).DefaultIfEmpty(0).Max(), 1e-9);
        var tuval = new Canvas { Height = Math.Max(yukseklik - 40, 10), ClipToBounds = true };
        tuval.SizeChanged += (_, _) =>
        {
            tuval.Children.Clear();
            double w = tuval.ActualWidth, h = tuval.ActualHeight;
            if (liste.Count == 0 || w <= 0) return;
            var noktaListesi = liste.Select((v, i) => new Point(liste.Count == 1 ? w / 2 : i * w / (liste.Count - 1), h - Math.Max(0, v.Deger) / enBuyuk * (h - 4))).ToList();
            var alan = new Polygon { Fill = Tema.AcikFirca(renk), Points = new PointCollection(noktaListesi.Prepend(new Point(noktaListesi[0].X, h)).Append(new Point(noktaListesi[^1].X, h))) };
            tuval.Children.Add(alan);
            tuval.Children.Add(new Polyline { Stroke = Tema.Firca(renk), StrokeThickness = 2, Points = new PointCollection(noktaListesi) });
            if (!noktalar) return;
            for (int i = 0; i < noktaListesi.Count; i++)
            {
                var e = new Ellipse { Width = 6, Height = 6, Fill = Tema.Firca(renk), ToolTip = liste[i].Etiket + ": " + Bicimle(liste[i].Deger, bicim) };
                Canvas.SetLeft(e, noktaListesi[i].X - 3);
                Canvas.SetTop(e, noktaListesi[i].Y - 3);
                tuval.Children.Add(e);
            }
        };
        var alt = new DockPanel { LastChildFill = false };
        if (liste.Count > 0)
        {
            alt.Children.Add(Yazi(liste[0].Etiket, true, 10));
            var son = Yazi(liste[^1].Etiket, true, 10);
            DockPanel.SetDock(son, Dock.Right);
            alt.Children.Add(son);
        }
        return Dikey(4, Yazi("En yüksek " + Bicimle(enBuyuk, bicim), true, 11), tuval, alt,
            string.IsNullOrEmpty(altyazi) ? null : Ipucu(altyazi));
    }
}
