/*
 * Passes a new PoligonKatipSektoru and the arguments to Baslat.Calistir, whose result becomes the
 * process exit code.
 */
using System;
using CY.Arayuz;
using CY.Veri;

namespace PoligonKatip;

public static class Giris
{
    [STAThread]
    public static int Main(string[] args)
    {
        return Baslat.Calistir(new PoligonKatipSektoru(), args);
    }
}
