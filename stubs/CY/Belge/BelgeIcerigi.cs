// Stand-in for the absent CY framework: CY.Belge document content calls, written from PoligonKatip's callers.
namespace CY.Belge;

/// <summary>The content calls of a document; <see cref="BelgeYazici"/> lays them out on pages.</summary>
public abstract class BelgeIcerigi
{
    public void Bolum(string baslik) => throw new NotImplementedException();
    public void Not(string metin) => throw new NotImplementedException();
    /// <summary>A paragraph; <paramref name="kucuk"/> = small print; <paramref name="boyut"/> = font size in points (0: normal).</summary>
    public void Paragraf(string metin, Hiza hiza, bool kucuk, double boyut = 0) => throw new NotImplementedException();
    public void Kutular(params KutuIcerigi[] kutular) => throw new NotImplementedException();
    public void Kutu(string baslik, params string[] satirlar) => throw new NotImplementedException();
    /// <summary>A table; <paramref name="sayilar"/> = right-aligned numeric columns; <paramref name="toplam"/> = a bold totals row.</summary>
    public void Tablo(IEnumerable<string> basliklar, IEnumerable<IReadOnlyList<string?>> satirlar, IEnumerable<int>? sayilar = null,
        IEnumerable<string?>? toplam = null) => throw new NotImplementedException();
    public void TanimTablosu(params (string Etiket, string Deger)[] satirlar) => throw new NotImplementedException();
    /// <summary>Label/value pairs, <paramref name="sutun"/> pairs on a row.</summary>
    public void TanimTablosu((string Etiket, string Deger)[] satirlar, int sutun) => throw new NotImplementedException();
    public void Toplamlar(IEnumerable<(string Etiket, string Deger)> satirlar) => throw new NotImplementedException();
    public void Imzalar(params Imza[] imzalar) => throw new NotImplementedException();
    public void Imzalar(params string[] unvanlar) => throw new NotImplementedException();
    public void BilgiKutusu(string metin) => throw new NotImplementedException();
    /// <summary>A titled block of plain (unmarked) text.</summary>
    public void UzunMetin(string baslik, string metin) => throw new NotImplementedException();
    /// <summary>Vertical space in points.</summary>
    public void Bosluk(double yukseklik) => throw new NotImplementedException();
    /// <summary>A QR code <paramref name="boyut"/> points wide.</summary>
    public void Karekod(string veri, double boyut, Hiza hiza) => throw new NotImplementedException();
    public void SayfaSonu() => throw new NotImplementedException();
}
