/*
 * The folder picker of the licence manager: a WinForms FolderBrowserDialog opened on
 * InitialDirectory with Title as its description; after OK, FileName holds the folder chosen.
 */
using System;
using System.Windows.Forms;

/// <summary>
/// Lets the user pick a folder.
/// </summary>
public class FolderSelectDialog
{
    /// <summary>
    /// The folder shown selected when the dialog opens.
    /// </summary>
    public string InitialDirectory { get; set; }

    /// <summary>
    /// The text shown above the folder tree.
    /// </summary>
    public string Title { get; set; }

    /// <summary>
    /// The folder chosen; empty until the user confirms one.
    /// </summary>
    public string FileName { get; private set; } = string.Empty;

    /// <summary>
    /// Shows the dialog over the window <paramref name="owner"/> and waits for it to close.
    /// </summary>
    /// <returns>True when the user confirmed a folder, which is then in FileName.</returns>
    public bool Show(IntPtr owner)
    {
        using (var dialog = new FolderBrowserDialog())
        {
            dialog.Description = Title;
            dialog.SelectedPath = InitialDirectory;

            if (dialog.ShowDialog(Control.FromHandle(owner)) != DialogResult.OK)
            {
                return false;
            }
            FileName = dialog.SelectedPath;
            return true;
        }
    }
}
