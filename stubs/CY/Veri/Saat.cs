// Stand-in for the absent CY framework: the clock that can be frozen, written from PoligonKatip's callers.
namespace CY.Veri;

/// <summary>Current time; <see cref="Sabitle"/> freezes it until disposed (nested calls restore the outer value).</summary>
public static class Saat
{
    private static DateTime? _sabit;

    public static DateTime Simdi => _sabit ?? DateTime.Now;
    public static DateTime Bugun => Simdi.Date;

    public static IDisposable Sabitle(DateTime an)
    {
        var onceki = _sabit;
        _sabit = an;
        return new Geri(() => _sabit = onceki);
    }

    private sealed class Geri(Action geri) : IDisposable
    {
        public void Dispose() => geri();
    }
}
