/*
 * Starts the Windows Forms application with visual styles and runs MainForm as the main window
 * until it closes.
 */
using System;
using System.Windows.Forms;

namespace RalvoTix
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
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}
