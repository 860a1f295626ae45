// Eksik CY çatısının yerine geçen parça: dondurulabilen saat, PoligonKatip'in çağrılarından yazıldı.
namespace CY.Veri;

/// <summary>Şimdiki zaman; <see cref="Sabitle"/> onu Dispose edilene dek dondurur (iç içe çağrılar dıştaki değeri geri getirir).</summary>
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
