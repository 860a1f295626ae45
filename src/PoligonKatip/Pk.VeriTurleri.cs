namespace PoligonKatip;

/// <summary>Poligon katibi veri türleri.</summary>
public static partial class Pk
{
    /// <summary>Doküman form alanı.</summary>
    public sealed partial record DokumAlani
    {
        /// <summary>Değer boş mu (uzunluğu sıfır).</summary>
        public bool Eksik => Deger.Length == 0;
    }

    /// <summary>Lot tahsis satırı.</summary>
    public sealed partial record LotTahsis(string LotNo, string Tarih, long SeansId, long AticiId, long Adet, string Tur);

    /// <summary>Hat ücret hesabı sonucu.</summary>
    /// <param name="UcretliDk">Ücretli dakika.</param>
    /// <param name="Tutar">Hesaplanan tutar.</param>
    public sealed record HatUcretSonucu(int UcretliDk, decimal Tutar);

    /// <summary>Günlük defter üstbilgisi.</summary>
    /// <param name="Seans">Toplam seans.</param>
    /// <param name="Atici">Toplam atıcı.</param>
    /// <param name="AcikSeans">Kapanmamış seans.</param>
    /// <param name="MerkeziBekleyen">Merkeze gönderilmemiş.</param>
    /// <param name="Nakit">Günlük nakit toplamı.</param>
    /// <param name="Kart">Günlük kart.</param>
    /// <param name="Havale">Günlük havale.</param>
    /// <param name="SilahBeklenen">Bekleyen silah sayısı.</param>
    /// <param name="KasaDevir">Devreden nakit.</param>
    public sealed record GunOzeti(
        long Seans,
        long Atici,
        long AcikSeans,
        long MerkeziBekleyen,
        decimal Nakit,
        decimal Kart,
        decimal Havale,
        long SilahBeklenen,
        decimal KasaDevir);

    /// <summary>Cari hesap ekstresi satırı.</summary>
    /// <param name="Tarih">Hareket tarihi.</param>
    /// <param name="Tur">Hareket türü.</param>
    /// <param name="Aciklama">Açıklama.</param>
    /// <param name="Borc">Borç tutarı.</param>
    /// <param name="Alacak">Alacak tutarı.</param>
    /// <param name="Vade">Vade.</param>
    /// <param name="Varlik">Varlık.</param>
    /// <param name="Id">Kayıt Id.</param>
    public sealed record CariHareket(
        string Tarih,
        string Tur,
        string Aciklama,
        decimal Borc,
        decimal Alacak,
        string Vade,
        string Varlik,
        long Id);

    /// <summary>Ön denetim maddesi.</summary>
    public sealed record KontrolMaddesi(
        string Ad,
        bool Tamam,
        string Aciklama,
        bool Engel = true,
        bool Uyari = false);

    /// <summary>Stok lotu.</summary>
    public sealed class Lot
    {
        /// <summary>
        /// Every member except Kalan is init-only and cannot change once the object is created.
        /// </summary>
        public long KalemId { get; init; }
        public long Adet { get; init; }
        /// <summary>
        /// The unit price is a decimal, so it stays exact in base ten; for example, 0.1m * 3 is
        /// exactly 0.3m.
        /// </summary>
        public decimal BirimFiyat { get; init; }
        /// <summary>
        /// Kalan is the only member that can be set after construction, so it alone can change over
        /// the lot's life. It is not derived from Adet, and an initializer that omits it leaves it
        /// at zero.
        /// </summary>
        public long Kalan { get; set; }
        /// <summary>
        /// These string members default to empty rather than null when an initializer leaves them
        /// out.
        /// </summary>
        public string LotNo { get; init; } = string.Empty;
        public string Tarih { get; init; } = string.Empty;
        public string Tedarikci { get; init; } = string.Empty;
    }
}
