/*
 * Enables visual styles, then runs MainForm's message loop on the STA thread until that form
 * closes.
 */
using System;
using System.Windows.Forms;

namespace MelteRio
{
    static class Program
    {
        /// <summary>
        /// Der Haupteinstiegspunkt für die Anwendung.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            // Must run before any window is created, so MainForm is built only afterwards.
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}
