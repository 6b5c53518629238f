using System;
using System.Windows.Forms;

internal static class Program
{
    /// <summary>
    /// The main entry point for the application.
    /// </summary>
    [STAThread]
    private static void Main()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        // Blocks until the licence form closes, which then removes the log folder.
        Application.Run(new FormLicense());

    }
}
