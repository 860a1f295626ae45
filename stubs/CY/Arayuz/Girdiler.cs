// Stand-in for the absent CY framework: CY.Arayuz input widgets (plain WPF), written from PoligonKatip's callers.
using System.Windows;
using System.Windows.Controls;

namespace CY.Arayuz;

public enum AlanGenisligi { Tam, Yarim, Ucte, UcteBir = Ucte, IkiUcte }

public sealed record SecimOgesi(string Deger, string Etiket, string? Renk = null);

/// <summary>Base of the input widgets: a label over the control.</summary>
public abstract class GirdiAlani : ContentControl
{
    public event EventHandler? Degisti;
    public string? Etiket { get; protected set; }
    protected void Degistir() => Degisti?.Invoke(this, EventArgs.Empty);
}

public class MetinAlani : GirdiAlani
{
    public TextBox Kutu { get; } = new();
    public string Deger => throw new NotImplementedException();
}

public class SayiAlani : GirdiAlani
{
    public decimal? Deger => throw new NotImplementedException();
}

public sealed class ParaAlani : SayiAlani
{
}

public sealed class TarihAlani : GirdiAlani
{
    public DateTime? Deger => throw new NotImplementedException();
}

public sealed class SecimAlani : GirdiAlani
{
    public string? SeciliDeger => throw new NotImplementedException();
}

public sealed class OnayAlani : GirdiAlani
{
    public bool Deger => throw new NotImplementedException();
}

/// <summary>Field helpers without WPF.</summary>
public static class Alan
{
    public static string? TarihCoz(string? metin) => throw new NotImplementedException();
}
