// Eksik CY çatısının yerine geçen parça: CY.Arayuz girdi bileşenleri (düz WPF), PoligonKatip'in çağrılarından yazıldı.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using CY.Veri;

namespace CY.Arayuz;

/// <summary>Bir alanın <see cref="Ui.Form"/> içinde kapladığı sütun sayısı (altı sütundan).</summary>
public enum AlanGenisligi { Tam, Yarim, Ucte, UcteBir = Ucte, IkiUcte }

public sealed record SecimOgesi(string Deger, string Etiket, string? Renk = null);

/// <summary>Girdi bileşenlerinin tabanı: kontrolün üstünde etiket, altında isteğe bağlı bir not.</summary>
public abstract class GirdiAlani : ContentControl
{
    public event EventHandler? Degisti;

    public string? Etiket { get; }

    protected GirdiAlani(string? etiket, bool zorunlu, UIElement kontrol, string? aciklama = null)
    {
        Etiket = etiket;
        Focusable = false;
        var yigin = new StackPanel();
        if (!string.IsNullOrEmpty(etiket))
            yigin.Children.Add(new TextBlock { Text = zorunlu ? etiket + " *" : etiket, Foreground = Tema.Soluk, FontSize = 12, Margin = new(0, 0, 0, 3) });
        yigin.Children.Add(kontrol);
        if (!string.IsNullOrEmpty(aciklama))
            yigin.Children.Add(new TextBlock { Text = aciklama, Foreground = Tema.Soluk, FontSize = 11, TextWrapping = TextWrapping.Wrap, Margin = new(0, 2, 0, 0) });
        Content = yigin;
    }

    protected void Degistir() => Degisti?.Invoke(this, EventArgs.Empty);

    /// <summary>Boşken soluk bir ipucu gösteren kontrol.</summary>
    protected static UIElement Ipuculu(Control kontrol, string? ipucu, Func<bool> bos, Action<Action> degisince)
    {
        if (string.IsNullOrEmpty(ipucu)) return kontrol;
        var yazi = new TextBlock
        {
            Text = ipucu, Foreground = Tema.Soluk, IsHitTestVisible = false, Margin = new(6, 0, 6, 0),
            VerticalAlignment = VerticalAlignment.Center, TextTrimming = TextTrimming.CharacterEllipsis,
        };
        void Guncelle() => yazi.Visibility = bos() ? Visibility.Visible : Visibility.Collapsed;
        degisince(Guncelle);
        Guncelle();
        return new Grid { Children = { kontrol, yazi } };
    }
}

public class MetinAlani : GirdiAlani
{
    public TextBox Kutu { get; }

    public string Deger => Kutu.Text ?? "";

    public MetinAlani(string? etiket, string? deger, string? ipucu, bool zorunlu, string? aciklama = null, int azamiUzunluk = 0, bool cokSatir = false)
        : this(YeniKutu(deger, azamiUzunluk, cokSatir), etiket, ipucu, zorunlu, aciklama) { }

    private MetinAlani(TextBox kutu, string? etiket, string? ipucu, bool zorunlu, string? aciklama)
        : base(etiket, zorunlu, Ipuculu(kutu, ipucu, () => kutu.Text.Length == 0, g => kutu.TextChanged += (_, _) => g()), aciklama)
    {
        Kutu = kutu;
        Kutu.TextChanged += (_, _) => Degistir();
    }

    private static TextBox YeniKutu(string? deger, int azami, bool cokSatir) => new()
    {
        Text = deger ?? "", MaxLength = azami, Padding = new(4, 3, 4, 3),
        AcceptsReturn = cokSatir, TextWrapping = cokSatir ? TextWrapping.Wrap : TextWrapping.NoWrap, MinHeight = cokSatir ? 70 : 0,
        VerticalContentAlignment = cokSatir ? VerticalAlignment.Top : VerticalAlignment.Center,
    };
}

/// <summary>Sayı kutusu: "1234,5" ya da "1234.5" kabul eder; değer basamak sayısına yuvarlanır ve sınırlar içinde tutulur.</summary>
public class SayiAlani : GirdiAlani
{
    private readonly TextBox _kutu;
    private readonly int _ondalik;
    private readonly decimal? _enAz, _enCok;

    public SayiAlani(string? etiket, decimal? deger, int ondalik, string? ipucu, bool zorunlu, string? aciklama, decimal? minimum, decimal? maksimum)
        : this(new TextBox { Padding = new(4, 3, 4, 3), HorizontalContentAlignment = HorizontalAlignment.Right },
            etiket, deger, ondalik, ipucu, zorunlu, aciklama, minimum, maksimum) { }

    private SayiAlani(TextBox kutu, string? etiket, decimal? deger, int ondalik, string? ipucu, bool zorunlu, string? aciklama, decimal? minimum, decimal? maksimum)
        : base(etiket, zorunlu, Ipuculu(kutu, ipucu, () => kutu.Text.Length == 0, g => kutu.TextChanged += (_, _) => g()), aciklama)
    {
        (_kutu, _ondalik, _enAz, _enCok) = (kutu, ondalik, minimum, maksimum);
        kutu.Text = Yaz(deger);
        kutu.TextChanged += (_, _) => Degistir();
        kutu.LostFocus += (_, _) => kutu.Text = Yaz(Deger);
    }

    public decimal? Deger
    {
        get
        {
            string m = _kutu.Text.Trim().Replace(" ", "").Replace("₺", "");
            if (m.Contains(',')) m = m.Replace(".", "").Replace(',', '.');
            if (!decimal.TryParse(m, NumberStyles.Number, CultureInfo.InvariantCulture, out var d)) return null;
            d = Math.Round(d, _ondalik);
            if (_enAz is { } enAz && d < enAz) d = enAz;
            if (_enCok is { } enCok && d > enCok) d = enCok;
            return d;
        }
    }

    private string Yaz(decimal? d) => d?.ToString(_ondalik > 0 ? "0." + new string('#', _ondalik) : "0", Tr.TrKultur) ?? "";
}

public sealed class ParaAlani(string etiket, decimal? deger) : SayiAlani(etiket, deger, 2, "₺", false, null, null, null);

public sealed class TarihAlani : GirdiAlani
{
    private readonly DatePicker _secici;

    public DateTime? Deger => _secici.SelectedDate;

    public TarihAlani(string? etiket, DateTime? deger, bool zorunlu, DateTime? enErken, DateTime? enGec)
        : this(new DatePicker { SelectedDate = deger, DisplayDateStart = enErken, DisplayDateEnd = enGec }, etiket, zorunlu) { }

    private TarihAlani(DatePicker secici, string? etiket, bool zorunlu) : base(etiket, zorunlu, secici)
    {
        _secici = secici;
        secici.SelectedDateChanged += (_, _) => Degistir();
    }
}

public sealed class SecimAlani : GirdiAlani
{
    private readonly ComboBox _kutu;

    public string? SeciliDeger => (_kutu.SelectedItem as ComboBoxItem)?.Tag as string;

    public SecimAlani(string? etiket, IEnumerable<SecimOgesi> ogeler, string? secili, string? ipucu, bool zorunlu)
        : this(YeniKutu(ogeler, secili, ipucu), etiket, ipucu, zorunlu) { }

    private SecimAlani(ComboBox kutu, string? etiket, string? ipucu, bool zorunlu)
        : base(etiket, zorunlu, Ipuculu(kutu, ipucu, () => kutu.SelectedItem is null, g => kutu.SelectionChanged += (_, _) => g()))
    {
        _kutu = kutu;
        kutu.SelectionChanged += (_, _) => Degistir();
    }

    private static ComboBox YeniKutu(IEnumerable<SecimOgesi> ogeler, string? secili, string? ipucu)
    {
        var kutu = new ComboBox { Padding = new(6, 3, 6, 3) };
        // ipucu boş seçimin adıdır ("Üyeliksiz"): ilk öğe olur, değeri null
        if (!string.IsNullOrEmpty(ipucu)) kutu.Items.Add(new ComboBoxItem { Content = ipucu, Tag = null });
        foreach (var o in ogeler)
        {
            var yazi = new TextBlock { Text = o.Etiket };
            object icerik = o.Renk is null ? yazi : new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Children = { new System.Windows.Shapes.Ellipse { Width = 8, Height = 8, Fill = Tema.Firca(o.Renk), Margin = new(0, 0, 6, 0) }, yazi },
            };
            var oge = new ComboBoxItem { Content = icerik, Tag = o.Deger };
            kutu.Items.Add(oge);
            if (secili is not null && o.Deger == secili) kutu.SelectedItem = oge;
        }
        return kutu;
    }
}

/// <summary><see cref="Ui.OnayKutusu"/>'nun döndürdüğü onay kutusu.</summary>
public sealed class OnayAlani : GirdiAlani
{
    private readonly CheckBox _kutu;

    public bool Deger => _kutu.IsChecked == true;

    public OnayAlani(string metin, bool deger, string? aciklama)
        : this(new CheckBox { IsChecked = deger, Content = new TextBlock { Text = metin, TextWrapping = TextWrapping.Wrap } }, aciklama) { }

    private OnayAlani(CheckBox kutu, string? aciklama) : base(null, false, kutu, aciklama)
    {
        _kutu = kutu;
        kutu.Checked += (_, _) => Degistir();
        kutu.Unchecked += (_, _) => Degistir();
    }
}

/// <summary>WPF'siz alan yardımcıları.</summary>
public static class Alan
{
    private static readonly string[] Bicimler = ["dd.MM.yyyy", "d.M.yyyy", "yyyy-MM-dd"];

    /// <summary>Kullanıcıdan ya da URL'den gelen tarih metni (dd.MM.yyyy, d.M.yyyy, yyyy-MM-dd, "bugün", "dün") yyyy-MM-dd olarak; tarih değilse null.</summary>
    public static string? TarihCoz(string? metin)
    {
        string m = (metin ?? "").Trim().ToLower(Tr.TrKultur);
        DateTime? gun = m switch
        {
            "bugün" or "bugun" => Saat.Bugun,
            "dün" or "dun" => Saat.Bugun.AddDays(-1),
            _ => DateTime.TryParseExact(m, Bicimler, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : null,
        };
        return gun?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
    }
}
