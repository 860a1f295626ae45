// Eksik CY çatısının yerine geçen parça: şema JSON'unu okur (src/PoligonKatip.sema.json biçimi), PoligonKatip'in çağrılarından yazıldı.
using System.IO;
using System.Text.Json;

namespace CY.Veri;

public static class SemaOkuyucu
{
    public static Sema Oku(Stream json)
    {
        using var belge = JsonDocument.Parse(json, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true });
        var kok = belge.RootElement;
        var sema = new Sema();
        foreach (var t in Nesne(kok, "tablolar"))
        {
            var v = t.Value;
            var kalem = v.TryGetProperty("kalem", out var k) ? k : (JsonElement?)null;
            var tablo = new SemaTablo
            {
                Ad = t.Name, Baslik = Metin(v, "baslik") ?? t.Name, Tekil = Metin(v, "tekil") ?? Metin(v, "baslik") ?? t.Name, Gorunum = Metin(v, "gorunum") ?? "",
                KalemTablo = kalem is { } k1 ? Metin(k1, "tablo") : null, KalemAnahtar = kalem is { } k2 ? Metin(k2, "anahtar") : null,
            };
            foreach (var i in Dizi(v, "islemler")) tablo.Islemler.Add(new SemaIslem(Metin(i, "ad") ?? "", Metin(i, "sayfa") ?? ""));
            foreach (var b in Dizi(v, "belgeler")) tablo.Belgeler.Add(b.GetString()!);
            foreach (var a in Nesne(v, "alanlar"))
            {
                var e = a.Value;
                var toplam = e.TryGetProperty("toplam", out var tp) ? tp : (JsonElement?)null;
                tablo.Alanlar.Add(new SemaAlan
                {
                    Ad = a.Name, Tip = Metin(e, "tip") ?? "TEXT", Etiket = Metin(e, "etiket") ?? a.Name, Bicim = Metin(e, "bicim"), Bag = Metin(e, "bag"),
                    Secenekler = e.TryGetProperty("secenekler", out var s)
                        ? s.EnumerateArray().Select(x => new SemaSecenek(Deger(x[0])?.ToString() ?? "", x[1].GetString()!, x.GetArrayLength() > 2 ? x[2].GetString() : null)).ToList()
                        : null,
                    Varsayilan = e.TryGetProperty("varsayilan", out var d) ? Deger(d) : null,
                    Zorunlu = Bool(e, "zorunlu"), Benzersiz = Bool(e, "benzersiz"), Kisisel = Bool(e, "kisisel"),
                    OtomatikNo = Metin(e, "otomatikNo"), Hesap = Metin(e, "hesap"),
                    ToplamTablo = toplam is { } t1 ? Metin(t1, "tablo") : null, ToplamAlan = toplam is { } t2 ? Metin(t2, "alan") : null,
                });
            }
            sema.Tablolar[t.Name] = tablo;
        }
        foreach (var b in Nesne(kok, "basliklar")) sema.Basliklar[b.Name] = b.Value.GetString()!;
        foreach (var r in Nesne(kok, "roller"))
        {
            var rol = new SemaRol { Kod = r.Name, Ad = Metin(r.Value, "ad") ?? r.Name, Hepsi = Bool(r.Value, "hepsi"), Kisisel = Bool(r.Value, "kisisel") };
            foreach (var i in Nesne(r.Value, "izin")) rol.Izin[i.Name] = i.Value.GetString()!;
            sema.Roller[r.Name] = rol;
        }
        return sema;
    }

    private static IEnumerable<JsonProperty> Nesne(JsonElement e, string ad) =>
        e.TryGetProperty(ad, out var x) && x.ValueKind == JsonValueKind.Object ? x.EnumerateObject() : [];

    private static IEnumerable<JsonElement> Dizi(JsonElement e, string ad) =>
        e.TryGetProperty(ad, out var x) && x.ValueKind == JsonValueKind.Array ? x.EnumerateArray() : [];

    private static string? Metin(JsonElement e, string ad) => e.TryGetProperty(ad, out var x) && x.ValueKind == JsonValueKind.String ? x.GetString() : null;

    private static bool Bool(JsonElement e, string ad) => e.TryGetProperty(ad, out var x) && x.ValueKind == JsonValueKind.True;

    /// <summary>Bir JSON değişmezi satır değeri olarak: metin, long, decimal ya da mantıksal değer için 1/0.</summary>
    private static object? Deger(JsonElement x) => x.ValueKind switch
    {
        JsonValueKind.String => x.GetString(),
        JsonValueKind.Number => x.TryGetInt64(out var l) ? l : x.GetDecimal(),
        JsonValueKind.True => 1L,
        JsonValueKind.False => 0L,
        _ => null,
    };
}
