// Stand-in for the absent CY framework: CY.Belge small document types, written from PoligonKatip's callers.
namespace CY.Belge;

/// <summary>Paragraph / QR code alignment.</summary>
public enum Hiza { Sol, Ortala, IkiYana }

/// <summary>Paper: A4 (default) or an 80 mm receipt roll.</summary>
public enum SayfaBoyutu { A4, Fis80 }

/// <summary>One box of <see cref="BelgeIcerigi.Kutular"/>: a title and its lines (markup allowed).</summary>
public sealed class KutuIcerigi(string baslik, params string[] satirlar)
{
    public string Baslik { get; } = baslik;
    public string[] Satirlar { get; } = satirlar;
}

/// <summary>One signature slot: title, name under it, a short line above the signature.</summary>
public sealed record Imza(string Unvan, string? Ad = null, string? Aciklama = null);

/// <summary>The document markup: <c>**bold**</c> and <c>\n</c> line breaks; <see cref="Kacis"/> makes user text literal.</summary>
public static class BelgeBicim
{
    public static string Kacis(string metin) => metin.Replace("\\", "\\\\").Replace("*", "\\*");
}
