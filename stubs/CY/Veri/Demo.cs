// Eksik CY çatısının yerine geçen parça: tek sabit tohumdan rastgele Türkçe demo verisi, PoligonKatip'in çağrılarından yazıldı.
namespace CY.Veri;

/// <summary>Rastgele demo verisi; tek sabit tohum her demo yüklemesinde sıfırlanır, böylece demo aynen tekrarlanır.</summary>
public static class Demo
{
    private const int Tohum = 20260529;
    private static Random _rastgele = new(Tohum);

    private static readonly string[] Adlar =
    [
        "Ahmet", "Mehmet", "Mustafa", "Ali", "Hüseyin", "Hasan", "İbrahim", "Murat", "Emre", "Burak", "Oğuz", "Can", "Serkan", "Volkan", "Tolga",
        "Cem", "Barış", "Kerem", "Onur", "Eren", "Ayşe", "Fatma", "Zeynep", "Elif", "Emine", "Hülya", "Merve", "Büşra", "Selin", "Derya", "Gizem",
        "Ebru", "Pınar", "Özlem", "Aslı", "Deniz",
    ];

    private static readonly string[] Soyadlar =
    [
        "Yılmaz", "Kaya", "Demir", "Şahin", "Çelik", "Yıldız", "Yıldırım", "Öztürk", "Aydın", "Özdemir", "Arslan", "Doğan", "Kılıç", "Aslan",
        "Çetin", "Kara", "Koç", "Kurt", "Özkan", "Şimşek", "Polat", "Korkmaz", "Erdoğan", "Güneş", "Aksoy", "Tekin", "Ünal", "Bulut", "Acar", "Taş",
    ];

    private static readonly string[] Mahalleler = ["Atatürk", "Cumhuriyet", "Yenimahalle", "Bahçelievler", "Esentepe", "Gazi", "Kardelen", "Fatih", "Barış", "Zafer"];
    private static readonly string[] Sokaklar = ["Lale", "Menekşe", "Çınar", "Gül", "Papatya", "Akasya", "Ihlamur", "Söğüt", "Meltem", "Güneş"];
    private static readonly string[] AnkaraIlceleri = ["Çankaya", "Keçiören", "Yenimahalle", "Etimesgut", "Gölbaşı", "Mamak", "Sincan", "Altındağ"];

    internal static void Sifirla() => _rastgele = new Random(Tohum);

    public static string Ad() => Sec(Adlar);

    public static string Soyad() => Sec(Soyadlar);

    public static string AdSoyad() => Ad() + " " + Soyad();

    /// <summary>Sağlama denetiminden geçen bir T.C. kimlik no.</summary>
    public static string Tckn()
    {
        var d = new int[11];
        d[0] = _rastgele.Next(1, 10);
        for (var i = 1; i < 9; i++) d[i] = _rastgele.Next(10);
        d[9] = ((d[0] + d[2] + d[4] + d[6] + d[8]) * 7 - (d[1] + d[3] + d[5] + d[7]) + 100) % 10;
        d[10] = d.Take(10).Sum() % 10;
        return string.Concat(d);
    }

    /// <summary>VKN kontrol basamağıyla 10 haneli bir vergi numarası.</summary>
    public static string Vkn()
    {
        var d = Enumerable.Range(0, 9).Select(_ => _rastgele.Next(10)).ToArray();
        var toplam = 0;
        for (var i = 0; i < 9; i++)
        {
            var a = (d[i] + 9 - i) % 10;
            var b = a == 0 ? 0 : a * (int)Math.Pow(2, 9 - i) % 9;
            toplam += a != 0 && b == 0 ? 9 : b;
        }
        return string.Concat(d) + (10 - toplam % 10) % 10;
    }

    public static string Telefon() => "05" + Sec(["30", "32", "33", "35", "36", "42", "44", "46", "51", "55"]) + Rakam(7);

    public static string SabitTelefon(string alanKodu) => "0" + alanKodu + Rakam(7);

    public static string Eposta(string adSoyad) =>
        Tr.KisaAdYap(adSoyad, ".") + Sec(["", "", Sayi(1, 99).ToString()]) + "@" + Sec(["example.com", "example.net", "example.org"]);

    public static string Adres(string il) =>
        $"{Sec(Mahalleler)} Mah. {Sec(Sokaklar)} Sok. No:{Sayi(1, 120)}/{Sayi(1, 20)} {(il == "Ankara" ? Sec(AnkaraIlceleri) : "Merkez")}/{il}";

    /// <summary>[enAz, enCok] aralığında rastgele bir tam sayı.</summary>
    public static long Sayi(long enAz, long enCok) => _rastgele.NextInt64(enAz, enCok + 1);

    public static bool Olasilik(int yuzde) => _rastgele.Next(100) < yuzde;

    /// <summary>Rastgele bir öğe; liste boşsa varsayılan değer.</summary>
    public static T Sec<T>(IReadOnlyList<T> liste) => liste.Count == 0 ? default! : liste[_rastgele.Next(liste.Count)];

    private static string Rakam(int n) => string.Concat(Enumerable.Range(0, n).Select(_ => _rastgele.Next(10)));
}
