using System;
using System.Windows.Forms;
using MivaFen;

namespace GarriLinClient
{
    /// <summary>
    /// The program that frmSystray starts as "GarriLinClient.exe": opens the LiveUpdate window and
    /// ends when it closes.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main()
        {
            GarriLin garriLin = new GarriLin();
            garriLin.Shutdown += Application.Exit;
            garriLin.RunLiveUpdate();
            Application.Run();
        }
    }
}
