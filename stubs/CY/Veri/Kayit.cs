// Eksik CY çatısının yerine geçen parça: CY.Veri kayıt torbası ve liste süzgeci, PoligonKatip'in çağrılarından yazıldı.
namespace CY.Veri;

/// <summary>Bir satır ya da form kaydı: metin anahtarlı değer torbası; olmayan anahtar null okunur.</summary>
public class Kayit : Dictionary<string, object?>
{
    public Kayit() : base(StringComparer.Ordinal) { }

    public Kayit(IDictionary<string, object?> kaynak) : base(kaynak, StringComparer.Ordinal) { }

    public new object? this[string alan]
    {
        get => TryGetValue(alan, out var deger) ? deger : null;
        set => base[alan] = value;
    }

    public long Id => Cevir.Tam(this["id"]);

    public string Metin(string alan) => Cevir.Metin(this[alan]);

    public string? MetinVeyaNull(string alan) => Metin(alan) is { Length: > 0 } m ? m : null;

    public long Tam(string alan) => Cevir.Tam(this[alan]);

    public long? TamVeyaNull(string alan) => Cevir.NullVeyaBos(this[alan]) ? null : Cevir.Tam(this[alan]);

    public decimal Ondalik(string alan) => Cevir.Ondalik(this[alan]);

    public decimal? OndalikVeyaNull(string alan) => Cevir.NullVeyaBos(this[alan]) ? null : Cevir.Ondalik(this[alan]);

    public bool Bool(string alan) => this[alan] switch
    {
        null => false,
        bool b => b,
        string s => s.Trim() is "1" or "true" or "True" or "evet",
        var x => Cevir.Ondalik(x) != 0,
    };

    public Kayit Kopya() => new(this);
}

/// <summary>WHERE süzgeci: anahtar "alan" ya da "alan OP" (=, !=, &gt;, &gt;=, &lt;, &lt;=, ara); dizi değer IN demektir.</summary>
public class Kosul : Dictionary<string, object?>
{
    public Kosul() : base(StringComparer.Ordinal) { }
}
