/*
 * Application entry point: enables visual styles and the GDI+ text rendering default before any
 * window exists, then runs FormConsole until it closes.
 */
using System;
using System.Windows.Forms;

namespace BrineRio
{
    static class ProgramConsole
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new FormConsole());
        }
    }
}
