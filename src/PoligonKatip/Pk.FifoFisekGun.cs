using System.Collections.Generic;

namespace PoligonKatip;

public static partial class Pk
{
    #region Lot·FIFO

    /// <summary>FIFO tahsisi: hangi lottan kaç adet çıktı.</summary>
    public sealed partial record LotTahsis;

    /// <summary>
    /// A positional record, so equality compares the two lists by reference, not by content.
    /// </summary>
    public sealed record FifoSonucu(List<Lot> Lotlar, List<LotTahsis> Tahsisler, long Eksik);

    #endregion

    #region Fişek / çıkış (eksiksiz defter)

    /// <summary>Gün-gün fişek defteri.</summary>
    public sealed record FisekGun(long Acilis, long Giris, long Satis, long DigerCikis)
    {
        /// <summary>Beklenen devreden = açılış + giriş − satış − diğer çıkış (kural).</summary>
        public long Beklenen => Acilis + Giris - Satis - DigerCikis;
    }

    #endregion
}
