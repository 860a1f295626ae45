// Eksik CY çatısının yerine geçen parça: CY.Arayuz başlatma (WPF uygulaması ve penceresi), PoligonKatip'in çağrılarından yazıldı.
using System.IO;
using System.Windows;
using CY.Veri;

namespace CY.Arayuz;

public static partial class Baslat
{
    /// <summary>Veritabanını açar (args[0], yoksa kullanıcının yerel uygulama verisi), ilk kurulum / giriş ve ana pencereyi çalıştırır; çıkış kodunu döndürür.</summary>
    public static int Calistir(ArayuzSektoru sektor, string[] args)
    {
        string dosya = args.Length > 0 ? args[0]
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PoligonKatip", "poligonkatip.db");
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(dosya))!);
        using var app = Ac(sektor, dosya);
        Gezgin.App = app;
        // ana pencereden önceki iletişim kutuları kapanınca uygulamayı sonlandırmamalı
        var uygulama = new Application { ShutdownMode = ShutdownMode.OnExplicitShutdown };
        uygulama.Resources.MergedDictionaries.Add(Tema.Kaynaklar(sektor.Marka.Renk));
        // KayitIslemleri.Dene dışında reddedilen bir işlem: mesajı gösterilir, pencere açık kalır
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
