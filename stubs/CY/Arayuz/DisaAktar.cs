// Stand-in for the absent CY framework: CY.Arayuz file export, written from PoligonKatip's callers.
using CY.Belge;
using CY.Veri;

namespace CY.Arayuz;

/// <summary>Exports into <see cref="BelgeServisi.Klasor"/> (the real program asks where with a save dialog); returns the path.</summary>
public static class DisaAktar
{
    public static string? Pdf(Uygulama app, BelgeYazici yazici, string dosyaAdi) => throw new NotImplementedException();

    public static string? Tablo(Uygulama app, string dosyaAdi, string sayfaAdi, IEnumerable<string> basliklar,
        IEnumerable<IReadOnlyList<object?>> satirlar) => throw new NotImplementedException();
}
