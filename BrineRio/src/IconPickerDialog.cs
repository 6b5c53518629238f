using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Windows.Forms;
using System.ComponentModel;

    /// <summary>
    /// Displays a dialog to select an icon.
    /// </summary>
    public class IconPickerDialog : CommonDialog
    {
        /// <summary>
        /// Size of the path buffer the shell dialog is allowed to write into, in characters.
        /// </summary>
        const int MAX_PATH = 260;

        /// <summary>
        /// Gets or sets file path of the icon file. Shouldn't be null when shows the dialog.
        /// </summary>
        [DefaultValue(null)]
        public string FileName { get; set; }

        /// <summary>
        /// Gets or sets index of icon in file.
        /// </summary>
        [DefaultValue(0)]
        public int IconIndex { get; set; }

        /// <summary>
        /// Show Icon Browser Dialog
        /// </summary>
        protected override bool RunDialog(IntPtr hwndOwner)
        {            
            // The builder is the dialog's in/out path buffer. Its capacity must match the size
            // passed next, or the native side could write past it.
            var sb = new StringBuilder(FileName, MAX_PATH);
            int iconIndex;
            bool res;
            try
            {
                res = NativeMethods.SHPickIconDialog(hwndOwner, sb, MAX_PATH, out iconIndex);
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                // No shell icon picker on this system (off Windows): the icon preset in FileName
                // and IconIndex is taken, as when the picker is confirmed unchanged.
                return !string.IsNullOrEmpty(FileName);
            }
            if (res)
            {
                // The shell can return paths that contain environment variables, so they are
                // expanded before being stored.
                FileName = Environment.ExpandEnvironmentVariables(sb.ToString());
                IconIndex = iconIndex;
            }

            // False means the user cancelled, and FileName and IconIndex are left as they were.
            return res;
        }

        /// <summary>
        /// Show Icon Browser Dialog
        /// </summary>
        /// <param name="filename">Preselected filename</param>
        public bool RunDialog(IntPtr hwndOwner, string filename)
        {
            // An empty filename keeps the current FileName. A null one throws here.
            if (filename.Length != 0) FileName = filename;

            var sb = new StringBuilder(FileName, MAX_PATH);
            int iconIndex;
            var res = NativeMethods.SHPickIconDialog(hwndOwner, sb, MAX_PATH, out iconIndex);
            if (res)
            {
                FileName = Environment.ExpandEnvironmentVariables(sb.ToString());
                IconIndex = iconIndex;
            }

            return res;
        }

        /// <summary>
        /// Resets the properties to their default values.
        /// </summary>
        public override void Reset()
        {
            FileName = null;
            IconIndex = 0;
        }

        /// <summary>
        /// shell32 exports this function only by ordinal, so the entry point is given as "#62" and
        /// not as a name.
        /// </summary>
        static class NativeMethods
        {
            /// <summary>
            /// Shows a standard PickIconDialog for selecting the desired icon.
            /// </summary>
            /// <param name="hWnd">Parent for dialog.</param>
            /// <param name="pszFilename">Explicitly typed path.</param>
            /// <param name="cchFilenameMax">Maximum characters for buffer. Typically equal to MAX_PATH.</param>
            [SuppressUnmanagedCodeSecurity]
            [DllImport("shell32.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "#62")]
            public static extern bool SHPickIconDialog(IntPtr hWnd, StringBuilder pszFilename, int cchFilenameMax, out int pnIconIndex);
        }
    }
