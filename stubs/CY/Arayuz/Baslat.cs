// Stand-in for the absent CY framework: CY.Arayuz start-up (WPF application and window), written from PoligonKatip's callers.
using System.IO;
using System.Windows;

namespace CY.Arayuz;

public static partial class Baslat
{
    /// <summary>Opens the database (args[0], else the user's local application data) and runs the window; returns the exit code.</summary>
    public static int Calistir(ArayuzSektoru sektor, string[] args)
    {
        string dosya = args.Length > 0 ? args[0]
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PoligonKatip", "poligonkatip.db");
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(dosya))!);
        using var app = Ac(sektor, dosya);
        Gezgin.App = app;
        var uygulama = new Application { ShutdownMode = ShutdownMode.OnMainWindowClose };
        uygulama.Resources.MergedDictionaries.Add(Tema.Kaynaklar(sektor.Marka.Renk));
        var pencere = new Window { Title = sektor.Marka.Ad, Width = 1280, Height = 800, Background = Tema.Zemin };
        return uygulama.Run(pencere);
    }
}
