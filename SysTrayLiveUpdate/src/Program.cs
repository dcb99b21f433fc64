/*
 * Runs the message loop around a frmSystray form until that form closes.
 */
using System;
using System.Windows.Forms;

namespace SysTrayLiveUpdate
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new frmSystray());
        }
    }
}
