// Eksik CY çatısının yerine geçen parça: tek SQLite dosyası üzerinde çalışan uygulama, PoligonKatip'in çağrılarından yazıldı.
using System.Text.RegularExpressions;

namespace CY.Veri;

/// <summary>Çalışan uygulama: veritabanı, oturum, ayarlar ve kancaların içinden geçtiği kayıt hizmetleri.</summary>
public sealed partial class Uygulama : IDisposable
{
    private static readonly string[] Damgalar = ["olusturma", "guncelleme"];

    public Uygulama(string dosya, Sema sema, Davranis davranis, Marka marka)
    {
        Sema = sema;
        Davranis = davranis;
        Marka = marka;
        Db = new Veritabani(dosya);
        Kimlik = new Oturum(sema);
        Motor = new ListeMotoru(this);
        Db.Islem(TablolariKur);
    }

    public Sema Sema { get; }
    public Davranis Davranis { get; }
    public Marka Marka { get; }
    public Veritabani Db { get; }
    public Oturum Kimlik { get; }
    public ListeMotoru Motor { get; }

    /// <summary>id ile satır, d.Sanal alanlarıyla birlikte; yoksa null.</summary>
    public Kayit? Bul(string tablo, long id) => Ham(tablo, id) is { } k ? Sanalla(tablo, k) : null;

    /// <summary>Bir üst kaydın kalem satırları (şemadaki "kalem").</summary>
    public List<Kayit> Kalemler(string tablo, long id)
    {
        var t = TabloAl(tablo);
        if (t.KalemTablo is null) throw new Hata($"'{tablo}' tablosunun kalemi yok.");
        return Db.Satirlar($"SELECT * FROM `{t.KalemTablo}` WHERE `{t.KalemAnahtar}` = ? ORDER BY `id`", id);
    }

    public List<Kayit> Listele(string tablo, Kosul? kosul = null, string? siralama = null, int? adet = null, int baslangic = 0)
    {
        var (cumle, degerler) = KosulCumlesi(kosul);
        var sinir = adet is > 0 ? $" LIMIT {adet} OFFSET {baslangic}" : baslangic > 0 ? $" LIMIT -1 OFFSET {baslangic}" : "";
        return Db.Satirlar($"SELECT * FROM `{TabloAl(tablo).Ad}`{cumle} ORDER BY {(string.IsNullOrWhiteSpace(siralama) ? "`id`" : siralama)}{sinir}", [.. degerler])
            .Select(k => Sanalla(tablo, k)).ToList();
    }

    public long Say(string tablo, Kosul? kosul = null)
    {
        var (cumle, degerler) = KosulCumlesi(kosul);
        return Db.DegerTam($"SELECT COUNT(*) FROM `{TabloAl(tablo).Ad}`{cumle}", [.. degerler]);
    }

    public long Kaydet(string tablo, Kayit veri, IEnumerable<Kayit> kalemler) => Kaydet(tablo, veri, null, kalemler);

    /// <summary>Kancalardan geçerek ekler (id null/0) ya da günceller, kalem satırları dahil, hepsi tek kayıt noktasında; id'yi döndürür.</summary>
    public long Kaydet(string tablo, Kayit veri, long? id = null, IEnumerable<Kayit>? kalemler = null, KaydetSecenek? secenek = null)
    {
        var t = TabloAl(tablo);
        long sonuc = 0;
        Db.KayitNoktasi(() =>
        {
            var eski = id is > 0 ? Ham(tablo, id.Value) ?? throw new Hata($"{t.Tekil} kaydı bulunamadı (#{id}).") : null;
            var k = eski?.Kopya() ?? new Kayit();
            foreach (var (a, v) in veri) k[a] = v;
            if (eski is null)
            {
                foreach (var (a, v) in YeniKayitVarsayilanlari(tablo)) k[a] ??= v;
                k.Remove("id");
                k["olusturma"] = Tr.Simdi();
            }
            else k["id"] = eski.Id;
            k["guncelleme"] = Tr.Simdi();

            var liste = kalemler as List<Kayit> ?? kalemler?.ToList();
            if (liste is not null && t.KalemTablo is { } kalemTablo)
                foreach (var r in liste.Where(r => r.Id == 0))
                    foreach (var (a, v) in YeniKayitVarsayilanlari(kalemTablo)) r[a] ??= v;
            foreach (var once in Davranis.KaydetOnceler.GetValueOrDefault(tablo) ?? []) k = once(k, eski, this, liste);

            ZorunlulariDenetle(t, k);
            foreach (var a in t.Alanlar.Where(a => a.Benzersiz && !Cevir.NullVeyaBos(k[a.Ad])))
                if (Db.DegerTam($"SELECT COUNT(*) FROM `{tablo}` WHERE `{a.Ad}` = ? AND `id` != ?", k[a.Ad], eski?.Id ?? 0) > 0)
                    throw new Hata($"{a.Etiket} zaten kayıtlı: {Cevir.Metin(k[a.Ad])}");
            foreach (var a in t.Alanlar.Where(a => a.OtomatikNo is not null && Cevir.NullVeyaBos(k[a.Ad])))
            {
                var son = Db.DegerTam($"SELECT COALESCE(MAX(CAST(substr(`{a.Ad}`, {a.OtomatikNo!.Length + 1}) AS INTEGER)), 0) FROM `{tablo}` WHERE `{a.Ad}` LIKE ?", a.OtomatikNo + "%");
                k[a.Ad] = a.OtomatikNo + (son + 1).ToString("D6");
            }

            var satir = Sutunlar(t, k);
            if (eski is null) k["id"] = Db.Ekle(tablo, satir);
            else
            {
                foreach (var a in satir.Keys.Where(a => Ayni(satir[a], eski[a])).ToList()) satir.Remove(a);
                Db.Guncelle(tablo, satir, eski.Id);
            }
            sonuc = k.Id;

            if (liste is not null && t.KalemTablo is { } kt) KalemleriYaz(TabloAl(kt), t.KalemAnahtar!, sonuc, liste);
            var turetilmis = t.Alanlar.Where(a => a.Turetilmis).Select(a => $"`{a.Ad}`").ToList();
            if (turetilmis.Count > 0 && Db.Satir($"SELECT {string.Join(", ", turetilmis)} FROM `{tablo}` WHERE `id` = ?", sonuc) is { } yeni)
                foreach (var (a, v) in yeni) k[a] = v;

            foreach (var sonra in Davranis.KaydetSonralar.GetValueOrDefault(tablo) ?? []) sonra(k, eski, this, liste);
        });
        return sonuc;
    }

    /// <summary>Bir kaydı ve kalem satırlarını SilOnce/SilSonra üzerinden siler.</summary>
    public void Sil(string tablo, long id)
    {
        var t = TabloAl(tablo);
        var k = Bul(tablo, id) ?? throw new Hata($"{t.Tekil} kaydı bulunamadı (#{id}).");
        Db.KayitNoktasi(() =>
        {
            foreach (var once in Davranis.SilOnceler.GetValueOrDefault(tablo) ?? []) once(k, this);
            if (t.KalemTablo is { } kt) Db.Sorgu($"DELETE FROM `{kt}` WHERE `{t.KalemAnahtar}` = ?", id);
            Db.Sorgu($"DELETE FROM `{tablo}` WHERE `id` = ?", id);
            foreach (var sonra in Davranis.SilSonralar.GetValueOrDefault(tablo) ?? []) sonra(k, this);
        });
    }

    /// <summary>Şemanın "gorunum" şablonundan görünen ad; kayıt yoksa "".</summary>
    public string GorunumAdi(string tablo, long id) => id > 0 && Ham(tablo, id) is { } k ? GorunumAdi(tablo, k) : "";

    /// <summary>Önceden okunmuş bir satırın görünen adı.</summary>
    public string GorunumAdi(string tablo, Kayit k)
    {
        var sablon = TabloAl(tablo).Gorunum;
        return sablon.Length == 0 ? "#" + k.Id : Regex.Replace(sablon, @"\{(\w+)\}", m => Cevir.Metin(k[m.Groups[1].Value])).Trim();
    }

    /// <summary>Bir seçim değerinin etiketi; değer bir seçenek değilse değerin metni.</summary>
    public string Goster(string tablo, string alan, object? deger)
    {
        var metin = Cevir.Metin(deger);
        return Sema.Alan(tablo, alan)?.Secenekler?.Find(s => s.Deger == metin)?.Etiket ?? metin;
    }

    public void Dispose() => Db.Dispose();

    internal SemaTablo TabloAl(string tablo) => Sema.Tablo(tablo) ?? throw new Hata($"Şemada '{tablo}' tablosu yok.");

    private Kayit? Ham(string tablo, long id) => Db.Satir($"SELECT * FROM `{TabloAl(tablo).Ad}` WHERE `id` = ?", id);

    private Kayit Sanalla(string tablo, Kayit k)
    {
        foreach (var ((tb, alan), hesapla) in Davranis.Sanallar)
            if (tb == tablo) k[alan] = hesapla(k, this);
        return k;
    }

    /// <summary>Bir kaydın yazılabilir sütunları; tablonun tanımadığı bir anahtar hatadır.</summary>
    private Kayit Sutunlar(SemaTablo t, Kayit k)
    {
        var satir = new Kayit();
        foreach (var (a, v) in k)
        {
            if (a == "id" || Davranis.Sanallar.ContainsKey((t.Ad, a))) continue;
            var alan = t.Alan(a);
            if (alan is null && !Damgalar.Contains(a)) throw new Hata($"'{t.Ad}' tablosunda '{a}' alanı yok.");
            if (alan?.Turetilmis != true) satir[a] = v;
        }
        return satir;
    }

    /// <summary>Şemada zorunlu olup boş kalan ilk alan, etiketiyle bir DogrulamaHatasi olur.</summary>
    private static void ZorunlulariDenetle(SemaTablo t, Kayit k)
    {
        if (t.Alanlar.Find(a => a.Zorunlu && a.OtomatikNo is null && Cevir.NullVeyaBos(k[a.Ad])) is { } a)
            throw new DogrulamaHatasi(a.Ad, $"{a.Etiket} boş bırakılamaz.");
    }

    /// <summary>Bir üst kaydın kalem satırlarını yeniler: bu üst kayda ait id'li satırlar güncellenir, diğerleri eklenir, kalanlar silinir.</summary>
    private void KalemleriYaz(SemaTablo kt, string anahtar, long ebeveyn, List<Kayit> liste)
    {
        var mevcut = Db.KolonTam($"SELECT `id` FROM `{kt.Ad}` WHERE `{anahtar}` = ?", ebeveyn).ToHashSet();
        var kalan = new HashSet<long>();
        foreach (var r in liste)
        {
            r[anahtar] = ebeveyn;
            ZorunlulariDenetle(kt, r);
            var satir = Sutunlar(kt, r);
            satir["guncelleme"] = Tr.Simdi();
            if (mevcut.Contains(r.Id))
            {
                Db.Guncelle(kt.Ad, satir, r.Id);
                kalan.Add(r.Id);
            }
            else
            {
                satir["olusturma"] = satir["guncelleme"];
                r["id"] = Db.Ekle(kt.Ad, satir);
            }
        }
        foreach (var sil in mevcut.Except(kalan)) Db.Sorgu($"DELETE FROM `{kt.Ad}` WHERE `id` = ?", sil);
    }

    /// <summary>Bir Kosul'dan WHERE: "alan" (=), "alan OP" (!=, &gt;, &gt;=, &lt;, &lt;=), "alan ara" (içerir); dizi IN, null IS NULL demektir.</summary>
    internal static (string Cumle, List<object?> Degerler) KosulCumlesi(Kosul? kosul)
    {
        var parcalar = new List<string>();
        var p = new List<object?>();
        foreach (var (anahtar, deger) in kosul ?? [])
        {
            var b = anahtar.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            var (alan, islec) = ($"`{b[0]}`", b.Length > 1 ? b[1] : "=");
            if (islec == "ara")
            {
                parcalar.Add($"{alan} LIKE ?");
                p.Add("%" + Cevir.Metin(deger) + "%");
            }
            else if (deger is System.Collections.IEnumerable liste and not string)
            {
                var ogeler = liste.Cast<object?>().ToList();
                var degil = islec == "!=" ? "NOT " : "";
                parcalar.Add(ogeler.Count == 0 ? (degil.Length > 0 ? "1" : "0") : $"{alan} {degil}IN ({string.Join(", ", ogeler.Select(_ => "?"))})");
                p.AddRange(ogeler);
            }
            else if (islec is "=" or "!=")
            {
                parcalar.Add(deger is null ? $"{alan} IS {(islec == "!=" ? "NOT " : "")}NULL" : islec == "=" ? $"{alan} = ?" : $"{alan} IS NOT ?");
                if (deger is not null) p.Add(deger);
            }
            else if (islec is ">" or ">=" or "<" or "<=")
            {
                parcalar.Add($"{alan} {islec} ?");
                p.Add(deger);
            }
            else throw new Hata($"Geçersiz koşul: {anahtar}");
        }
        return (parcalar.Count == 0 ? "" : " WHERE " + string.Join(" AND ", parcalar), p);
    }

    private static bool Ayni(object? a, object? b)
    {
        object x = Veritabani.Deger(a), y = Veritabani.Deger(b);
        return x is long or double && y is long or double ? Convert.ToDouble(x) == Convert.ToDouble(y) : Equals(x, y);
    }

    private void TablolariKur()
    {
        foreach (var t in Sema.Tablolar.Values)
        {
            var kolonlar = t.Alanlar.Select(a => $"`{a.Ad}` {a.Tip}" + (a.Hesap is not null ? $" GENERATED ALWAYS AS ({a.Hesap}) VIRTUAL" : a.ToplamTablo is not null ? " DEFAULT 0" : ""));
            Db.Sorgu($"CREATE TABLE IF NOT EXISTS `{t.Ad}` (`id` INTEGER PRIMARY KEY AUTOINCREMENT, {string.Join(", ", kolonlar)}, `olusturma` TEXT, `guncelleme` TEXT)");
            foreach (var a in t.Alanlar.Where(a => a.Bag is not null && a.Hesap is null))
                Db.Sorgu($"CREATE INDEX IF NOT EXISTS `ix_{t.Ad}_{a.Ad}` ON `{t.Ad}` (`{a.Ad}`)");
        }
        // toplam alanlarını kalem tablosundaki tetikleyiciler tutar; böylece ham yazmalarda da doğru kalırlar
        foreach (var t in Sema.Tablolar.Values)
            foreach (var a in t.Alanlar.Where(a => a.ToplamTablo is not null))
            {
                var bagAlani = t.KalemTablo == a.ToplamTablo ? t.KalemAnahtar : TabloAl(a.ToplamTablo!).Alanlar.Find(x => x.Bag == t.Ad)?.Ad;
                if (bagAlani is null) throw new Hata($"'{t.Ad}.{a.Ad}' toplamı için '{a.ToplamTablo}' tablosunda '{t.Ad}' bağı yok.");
                string Yenile(string satir) =>
                    $"UPDATE `{t.Ad}` SET `{a.Ad}` = (SELECT COALESCE(SUM(`{a.ToplamAlan}`), 0) FROM `{a.ToplamTablo}` WHERE `{bagAlani}` = {satir}.`{bagAlani}`) WHERE `id` = {satir}.`{bagAlani}`;";
                foreach (var (olay, govde) in new[] { ("INSERT", Yenile("NEW")), ("UPDATE", Yenile("OLD") + Yenile("NEW")), ("DELETE", Yenile("OLD")) })
                    Db.Sorgu($"CREATE TRIGGER IF NOT EXISTS `tg_{t.Ad}_{a.Ad}_{olay.ToLowerInvariant()}` AFTER {olay} ON `{a.ToplamTablo}` BEGIN {govde} END");
            }
        Db.Sorgu("""
            CREATE TABLE IF NOT EXISTS `sistem_kullanici` (`id` INTEGER PRIMARY KEY AUTOINCREMENT, `ad` TEXT, `eposta` TEXT UNIQUE, `sifre_hash` TEXT, `rol` TEXT, `aktif` INTEGER DEFAULT 1, `olusturma` TEXT);
            CREATE TABLE IF NOT EXISTS `sistem_kayit` (`id` INTEGER PRIMARY KEY AUTOINCREMENT, `tarih` TEXT, `islem` TEXT, `varlik` TEXT, `kayit_id` INTEGER, `kullanici_id` INTEGER, `kullanici_ad` TEXT, `ozet` TEXT);
            CREATE TABLE IF NOT EXISTS `sistem_ayar` (`anahtar` TEXT PRIMARY KEY, `deger` TEXT);
            """);
    }
}
