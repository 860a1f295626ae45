// Stand-in for the absent CY framework: CY.Arayuz start-up (WPF application and window), written from PoligonKatip's callers.
using System.IO;
using System.Windows;
using CY.Veri;

namespace CY.Arayuz;

public static partial class Baslat
{
    /// <summary>Opens the database (args[0], else the user's local application data), runs first run / login and the main window; returns the exit code.</summary>
    public static int Calistir(ArayuzSektoru sektor, string[] args)
    {
        string dosya = args.Length > 0 ? args[0]
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PoligonKatip", "poligonkatip.db");
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(dosya))!);
        using var app = Ac(sektor, dosya);
        Gezgin.App = app;
        // the dialogs before the main window must not end the application when they close
        var uygulama = new Application { ShutdownMode = ShutdownMode.OnExplicitShutdown };
        uygulama.Resources.MergedDictionaries.Add(Tema.Kaynaklar(sektor.Marka.Renk));
        // a refused action outside KayitIslemleri.Dene: its message, and the window goes on
        uygulama.DispatcherUnhandledException += (_, e) =>
        {
            if (e.Exception is not Hata h) return;
            MessageBox.Show(h.Message, sektor.Marka.Ad, MessageBoxButton.OK, MessageBoxImage.Warning);
            e.Handled = true;
        };
        if (!PencereGiris.Ac(sektor, app)) return 0;
        var pencere = new PencereAna(sektor, app);
        uygulama.MainWindow = pencere;
        uygulama.ShutdownMode = ShutdownMode.OnMainWindowClose;
        return uygulama.Run(pencere);
    }
}
