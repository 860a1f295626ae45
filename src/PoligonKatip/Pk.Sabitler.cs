using System;
using System.Collections.Generic;
using System.Globalization;

namespace PoligonKatip;

/// <summary>
/// Tüm modülün paylaştığı sabitler, ortak kurallar ve yardımcılar.
/// </summary>
public static partial class Pk
{
    /// <summary>
    /// Merkezi kayıt (MKYS) işaret alanları.
    /// </summary>
    private static readonly HashSet<string> MerkeziKayitAlanlariKume = new(new[]
    {
        "merkezi_kayit_durumu", "merkezi_kayit_not", "merkezi_kayit_zamani",
        "merkezi_kayit_giren", "merkezi_kayit_gecikmeli", "guncelleme",
    }, StringComparer.Ordinal);

    /// <summary>
    /// Used for machine-readable text such as the azami_cikis timestamp, so the output does not
    /// depend on the user's culture.
    /// </summary>
    public static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    /// Havalı silah çapları.
    public static readonly string[] HavaliCaplar = { "45havali", "55havali" };
    /// Fişek türleri: poligon fişeği ve kendi fişeği.
    public static readonly string[] FisekTurleri = { "poligon_fisegi", "kendi_fisegi" };
    /// "Etkin" rezervasyon hâlleri: talep, onaylı ya da geldi.
    public static readonly string[] EtkinRezervasyon = { "talep", "onayli", "geldi" };

    /// <summary>Merkezi kayıt (MKYS) Excel hücre sırası: kimlik no, ad, doğum tarihi,
    /// silah kaynağı, seri no, çap, ruhsat no, ruhsat türü, satın alınan fişek,
    /// kullanılan fişek, giriş-çıkış saati.</summary>
    public static readonly (string Anahtar, string Ad)[] MerkeziAlanlar = new (string, string)[]
    {
        ("kimlik_no", "Kimlik no"), ("ad_soyad", "Ad soyad"), ("dogum_tarihi", "Doğum tarihi"),
        ("silah_kaynagi", "Silah kaynağı"), ("seri_no", "Silah seri no"), ("cap", "Çap"),
        ("ruhsat_no", "Ruhsat no"), ("ruhsat_turu", "Ruhsat türü"),
        ("satin_alinan", "Satın alınan fişek"), ("kullanilan", "Kullanılan fişek"),
        ("giris_cikis", "Giriş-çıkış saati"),
    };

    /// <summary>Bir silah defterinin tek satırı. SeansId/AticiId hangi atıcının/
    /// seansın satırı olduğunu gösterir.</summary>
    public sealed record SilahDefterSatiri(string Tarih, string Saat, string SeansNo, long SeansId, long AticiId, string Hat, long Atilan, long Sayac);

    /// <summary>Bir silah defteri. Aralık: Acilis .. Kapanis (son satırın sayacı).</summary>
    public sealed record SilahDefteri(string Baslik, string SeriNo, string Cap, long Acilis, List<SilahDefterSatiri> Satirlar)
    {
        /// <summary>
        /// A book with no rows closes at its opening counter.
        /// </summary>
        public long Kapanis => Satirlar.Count > 0 ? Satirlar[^1].Sayac : Acilis;
    }

    /// <summary>Bir çap/kalibre (fişek stoğu) defteri satırı.</summary>
    public sealed record CapDefterSatiri(
        string Tarih, string Tur, string Belge, string Aciklama,
        long Giris, long Satis, long Iade, long Kullanilan, long KendiFisek, long Cikis, long Fark, long Bakiye, long AticiId);

    /// <summary>Bir cephane (fişek) defteri — fişek stoğunun her hareketi. Kapanis son
    /// satırın bakiyesidir.</summary>
    public sealed record CapDefteri(string Cap, string CapAdi, long Acilis, List<CapDefterSatiri> Satirlar)
    {
        /// <summary>
        /// With no movements, the closing balance equals the opening balance.
        /// </summary>
        public long Kapanis => Satirlar.Count > 0 ? Satirlar[^1].Bakiye : Acilis;
    }

    public sealed partial record DokumAlani(string Anahtar, string Etiket, string Deger);
}
