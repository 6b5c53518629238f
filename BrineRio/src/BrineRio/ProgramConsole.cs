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
            FormConsole console = new FormConsole();
            // When the configuration cannot be read the constructor closes the form itself.
            if (!console.IsDisposed) Application.Run(console);
        }
    }
}
