// Stand-in for the absent CY framework: CY.Arayuz navigation, save helper and dialogs; the main window fills the hooks, plain WPF otherwise.
using System.Diagnostics;
using System.Windows;
using CY.Veri;

namespace CY.Arayuz;

/// <summary>Navigation the pages call; the main window sets <see cref="App"/> and the hooks.</summary>
public static class Gezgin
{
    public static Uygulama? App { get; set; }

    /// <summary>Opens a record's form (table, id).</summary>
    public static Action<string, long>? AcIslemi { get; set; }
    /// <summary>Shows a registered page with its parameters.</summary>
    public static Action<string, Dictionary<string, string?>>? SayfaIslemi { get; set; }
    /// <summary>New-record form pre-filled with the given values; the new id, null if cancelled.</summary>
    public static Func<string, Kayit, long?>? YeniKayitIslemi { get; set; }
    /// <summary>Edit dialog; true when saved.</summary>
    public static Func<string, long, bool>? DuzenleIslemi { get; set; }

    public static void Ac(string tablo, long id) => AcIslemi?.Invoke(tablo, id);

    public static void Sayfa(string sayfa, object? parametreler = null) => SayfaIslemi?.Invoke(sayfa, SayfaBaglami.Parametre(parametreler));

    public static long? YeniKayit(string tablo, object? varsayilanlar = null) => YeniKayitIslemi?.Invoke(tablo, Degerler(varsayilanlar));

    public static bool Duzenle(string tablo, long id) => DuzenleIslemi?.Invoke(tablo, id) ?? false;

    /// <summary>Writes document <paramref name="belge"/> of the record to PDF and opens it with the shell.</summary>
    public static void Yazdir(string tablo, long id, string belge)
    {
        var app = App ?? throw new InvalidOperationException("Gezgin.App atanmadı.");
        KayitIslemleri.Dene(app, () => Process.Start(new ProcessStartInfo(BelgeServisi.Yaz(app, tablo, id, belge)) { UseShellExecute = true }));
    }

    /// <summary>An anonymous object's properties as record values (kept as they are).</summary>
    public static Kayit Degerler(object? nesne)
    {
        var k = new Kayit();
        if (nesne is not null)
            foreach (var p in nesne.GetType().GetProperties()) k[p.Name] = p.GetValue(nesne);
        return k;
    }
}

public static class KayitIslemleri
{
    /// <summary>Shows a refused save's message; a message box when the window sets none.</summary>
    public static Action<string>? HataGosterici { get; set; }

    /// <summary>Records of a table changed (id 0 = unspecified): open views refresh.</summary>
    public static event Action<string, long>? Degisti;

    /// <summary>Runs <paramref name="islem"/>; on <see cref="Hata"/> shows its message and returns false.</summary>
    public static bool Dene(Uygulama app, Action islem)
    {
        try
        {
            islem();
            return true;
        }
        catch (Hata h)
        {
            if (HataGosterici is { } g) g(h.Message);
            else MessageBox.Show(h.Message, app.Marka.Ad, MessageBoxButton.OK, MessageBoxImage.Warning);
            return false;
        }
    }

    public static void Duyur(string tablo, long id) => Degisti?.Invoke(tablo, id);
}

public static class Ileti
{
    /// <summary>Yes/no question with the given button texts; a message box when the window sets none.</summary>
    public static Func<string, string, string, string, bool>? SorIslemi { get; set; }

    public static bool Sor(string mesaj, string baslik, string evet, string hayir) =>
        SorIslemi?.Invoke(mesaj, baslik, evet, hayir)
        ?? MessageBox.Show(mesaj + "\n\n" + evet + " / " + hayir + "?", baslik, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;

    public static void Baglanti(string url) => Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });

    public static void Kopyala(string metin, string bildirim)
    {
        Clipboard.SetText(metin);
        Gezgin.App?.Bildir("basari", bildirim);
    }
}
