// Eksik CY çatısının yerine geçen parça: CY.Belge küçük belge türleri, PoligonKatip'in çağrılarından yazıldı.
namespace CY.Belge;

/// <summary>Paragraf / karekod hizası.</summary>
public enum Hiza { Sol, Ortala, IkiYana }

/// <summary>Kâğıt: A4 (varsayılan) ya da 80 mm fiş rulosu.</summary>
public enum SayfaBoyutu { A4, Fis80 }

/// <summary><see cref="BelgeIcerigi.Kutular"/> için tek kutu: bir başlık ve satırları (işaretleme olabilir).</summary>
public sealed class KutuIcerigi(string baslik, params string[] satirlar)
{
    public string Baslik { get; } = baslik;
    public string[] Satirlar { get; } = satirlar;
}

/// <summary>Tek imza yeri: unvan, altında ad, imzanın üstünde kısa bir satır.</summary>
public sealed record Imza(string Unvan, string? Ad = null, string? Aciklama = null);

/// <summary>Belge işaretlemesi: <c>**kalın**</c> ve <c>\n</c> satır sonu; <see cref="Kacis"/> kullanıcı metnini olduğu gibi bırakır.</summary>
public static class BelgeBicim
{
    public static string Kacis(string metin) => metin.Replace("\\", "\\\\").Replace("*", "\\*");
}
