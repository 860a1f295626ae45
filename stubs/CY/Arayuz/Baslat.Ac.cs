// Eksik CY çatısının yerine geçen parça: bir sektörün veritabanını açma (Baslat.Calistir ve testler ortak kullanır), PoligonKatip'in çağrılarından yazıldı.
using CY.Veri;

namespace CY.Arayuz;

public static partial class Baslat
{
    /// <summary>Sektörün davranış tanımlarını toplar, gömülü *.sema.json dosyasını okur ve SQLite dosyasını açar (tabloları oluşturarak).</summary>
    public static Uygulama Ac(ArayuzSektoru sektor, string dosya)
    {
        var d = new Davranis();
        sektor.Davranislar(d);
        var derleme = sektor.GetType().Assembly;
        var kaynak = derleme.GetManifestResourceNames().Single(n => n.EndsWith(".sema.json", StringComparison.Ordinal));
        using var akis = derleme.GetManifestResourceStream(kaynak)!;
        return new Uygulama(dosya, SemaOkuyucu.Oku(akis), d, sektor.Marka);
    }
}
