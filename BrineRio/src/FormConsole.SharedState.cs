/*
 * Holds the console window's shared static state and its small nested helpers. Static fields keep
 * the configuration file and folder names, the lists of files and folders to synchronise (a full
 * set and the shorter OnSPLASH set), the case-insensitive maps that give each editor grid column a
 * ConfigText field kind, and a name-to-SID cache. ConfigFieldProblem records one rejected cell and
 * formats it for the log or for the user. The two NodeSorter classes order tree nodes, and
 * SpostamentoRigheRenderer paints arrows on the model reordering buttons. All static initialisers
 * run once, in textual order, when the class is first used.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Net.Sockets;
using System.Resources;
using System.ComponentModel;  
using System.Drawing;
using System.Collections;
using Drawing = System.Drawing;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Security.Cryptography;


    public partial class FormConsole : Form
    {

        // GLOBAL SCOPE
        static ImageList imageList = new ImageList();
        /// <summary>
        /// Single static root node shared by every instance of the form; its label starts as "Start
        /// Menu".
        /// </summary>
        public static TreeNode docNode = new TreeNode("Start Menu");
        public static List<AppModel> appList=new List<AppModel>();
        public static List<AppModel> importFolderAppList = new List<AppModel>();
        public static String iconDefault = "iVBORw0KGgoAAAANSUhEUgAAADIAAAAyCAYAAAAeP4ixAAAABmJLR0QA/wD/AP+gvaeTAAACXElEQVRoge2Zz0sVURTHP+/1iDDStfl0Va0l+yNchErryn8hi3AhQv9DlEJ/gTwM8gdYRKuobYsorIULQaISUlyoJdPinuGdN2/mzk9943A/MDBz7r1zznfOvefOvAcOh8NGDfB6HUQR1HsdQFE01HmtZ1Hkw4MKZaQyQhoR9rIXgK5lUPmM+JStAETOlMpkxAkpG70U0gRawL4cy8D1PDf06F5EYbYw+oEPwEegL4XPJrCr/PjHLjCUNdasQhrAhuq7EBt+m5aMWcUEPgSsiW3JMu5UhCxKnx/AsZxPxikQ9qW/fvrDYvtjGVe4kEfSfgCMAbNy/QsYtCkQ9qR/U9nOXMgUcCKHn4E68E7GvCF+I12WvmsYMU1gXWytsxByC5MFD5gJtOkF/NCugxvAb+VHL/ZrlnGFCBkGdsT+LMLRHWk/BEYtAYFZH0uYabaHyYRNRGysSYRcAT6JbQP7O9oL6feFdCU5CbmEXABW5PozMBDj7DLwFXvmspJLyFM53wFGEjq8CRzJuIn08UaSWcgDOstsGh7L2J/YS3IDmAY2gS1gnujdPbOQf3SW2TTUgbdyn9d0l2RfwHflT/t9BdzGTO3cQpKUUhtXMZukLtdhAjaBu8A48BL4q9q2gSe0N8zEQi4p2/McInymaJfk2YCAb8A9Op86mKk4h5lqOkuphFxUtrhP4aT472VawP0QAUHqhGdJk/kVJQt9wHvM3jJNtgc0GBGXB3j6t99aoDFoKwORsbpP3bLhhJQNJ6RsxNXzIveSU6XyGSnbRhhLZTJSGSHuf3aHw3G++A+Q8hJyIu4+hAAAAABJRU5ErkJggg==";
	    public static Image defaultIcon=null;


        public static String productName = "";
        public static String productVersion = "";
        public static string configDir = "";
        public static string installDir = "";
        public static string menuDefaultFile = "Menu_Default.config";
        public static string logDirectory = "";
        public static string logFileName = "agentConsole.log";
        public static LogWriter LogWriter = new LogWriter();
        public static Whitelabel wl = new Whitelabel();
        public static ConfigSettings currentCfg = new ConfigSettings();

    public static bool debugEnabled = false;
        static string exeDebugName = "CSL";


        static Utility util = null;
	    public static string serverIp = "";
	    public static int serverPortInt=3003;

	    /// <summary>
	    /// Bare file and folder names with no directory part; a full path has to be built by
	    /// joining them to a directory.
	    /// </summary>
	    public static string settingsFileName = "settings.cfg";
	    public static string menuFileName = "menu.cfg";
	    public static string serverFileName = "server.cfg";
	    public static string portFileName = "port.cfg";
	    public static string lockFileName = "lock.cfg";
	    public static string licenseFileName = "license.lic";
        public static string containerFileName = "container.cfg";

	    public static string agentsFileName = "agents.cfg";
	    public static string agentsDynamicFileName = "agents-info.cfg";
   	    public static string syncFileName = "client.sync";
	    public static string scriptDir = "Script";
	    public static string registryDir = "Registry";
	    public static string iconsDir = "Icons";
	    public static string filesDir = "Files";

        public static bool _debugLogon = false;
        public static bool _debugFullVerbose = false;




	    /// <summary>
	    /// Static initialisers run top to bottom, so every name referenced here is already set when
	    /// the array is built; moving this list above those fields would fill it with nulls.
	    /// </summary>
	    static IEnumerable<string> listSYNCFileCFG = new string[] {
	        serverFileName, portFileName, menuFileName, settingsFileName, lockFileName, licenseFileName, containerFileName
	    };



	    static IEnumerable<string> listSYNCDirs = new string[] {
	        scriptDir, registryDir, iconsDir, filesDir
	    };


	    /// <summary>
	    /// Lookups ignore case, so "DataGridViewColCnnString" matches the entry as well.
	    /// </summary>
	    static HashSet<string> MultilineConfigColumns = new HashSet<string>(StringComparer.OrdinalIgnoreCase) {
	        "dataGridViewColCnnString"
	    };

	    // Column kinds for the config editor grids, by column name.
	    static Dictionary<string, ConfigText.FieldKind> ConfigColumnKinds =
	        new Dictionary<string, ConfigText.FieldKind>(StringComparer.OrdinalIgnoreCase) {
	            { "ColumnPrtPrinter", ConfigText.FieldKind.UncPath },
	            { "ColumnMapLetter", ConfigText.FieldKind.DriveLetter },
	            { "ColumnMapPath", ConfigText.FieldKind.Path },
	            { "ColumnDrvSetLetter", ConfigText.FieldKind.DriveLetter },
	            { "ColumnDrvSubstLetter", ConfigText.FieldKind.DriveLetter },
	            { "ColumnDrvSubstPath", ConfigText.FieldKind.Path },
	            { "columnRegFile", ConfigText.FieldKind.BareFileName },
	            { "columnScriptFile", ConfigText.FieldKind.BareFileName },
	            { "columnRegFilesFilename", ConfigText.FieldKind.BareFileName },
	            { "ColumnFiletypeExtension", ConfigText.FieldKind.Extension },
	            // The application is one of the ProgIDs or programs setValueList offers (SFTA takes it
	            // as the association's ProgID).
	            { "ColumnFiletypeApplication", ConfigText.FieldKind.ProgIdOrExePath },
	            { "ColumnFiletypeExecutable", ConfigText.FieldKind.ProgIdOrExePath },
	            { "ColumnFiletypeCommand", ConfigText.FieldKind.Parameters },
	            { "dataGridViewColDSN", ConfigText.FieldKind.OdbcDsn },
	            { "dataGridViewColDriver", ConfigText.FieldKind.OdbcDriver },
	            { "dataGridViewColPiattaforma", ConfigText.FieldKind.OdbcPlatform },
	            // dataGridViewColGroupUserODBC is a user-or-group target: it lives
	            // in ConfigColumnKindsWarnOnly below.
	            // The connection string cell holds the DSN's exported .reg text (addOrEditODBC).
	            { "dataGridViewColCnnString", ConfigText.FieldKind.RegistryValueBlock }
	        };

	    // Like ConfigColumnKinds, but for the user/group columns, where a
	    // failure is only a warning.
	    static Dictionary<string, ConfigText.FieldKind> ConfigColumnKindsWarnOnly =
	        new Dictionary<string, ConfigText.FieldKind>(StringComparer.OrdinalIgnoreCase) {
	            { "ColumnPrtGroup", ConfigText.FieldKind.UserOrGroup },
	            { "ColumnMapGroup", ConfigText.FieldKind.UserOrGroup },
	            { "ColumnDrvSetGroup", ConfigText.FieldKind.UserOrGroup },
	            { "ColumnDrvSubstGroup", ConfigText.FieldKind.UserOrGroup },
	            { "columnRegGroup", ConfigText.FieldKind.UserOrGroup },
	            { "columnScriptGroup", ConfigText.FieldKind.UserOrGroup },
	            { "ColumnFiletypeGroup", ConfigText.FieldKind.UserOrGroup },
	            { "dataGridViewColGroupUserODBC", ConfigText.FieldKind.UserOrGroup }
	        };
 
	    /// <summary>
	    /// Subset of the full sync list: server.cfg and port.cfg are left out. It relies on the
	    /// same declaration order as listSYNCFileCFG.
	    /// </summary>
	    static string [] listSYNCFileOnSPLASH= new string[] {
			menuFileName, settingsFileName, lockFileName, containerFileName, licenseFileName
		};
	    /// <summary>
	    /// Only the script and registry folders; Icons and Files are not in this set.
	    /// </summary>
	    static string [] listSYNCDirsOnSPLASH = new string[] {
	        scriptDir, registryDir
	    };


        public static Dictionary<String, String> nameToSidLookup = new Dictionary<String, String>(StringComparer.OrdinalIgnoreCase);




        // Icone dei modelli: una per la lista e una per l'albero.
        private static Image _iconaListaPersistente = null;
        private static Image _iconaAlberoPersistente = null;

        // Colonne che contengono un utente o un gruppo.
        static HashSet<string> ColonneUtenteOGruppo = new HashSet<string>(StringComparer.OrdinalIgnoreCase) {
            "ColumnPrtGroup", "ColumnMapGroup", "ColumnDrvSetGroup", "ColumnDrvSubstGroup",
            "columnRegGroup", "columnScriptGroup", "ColumnFiletypeGroup", "dataGridViewColGroupUserODBC"
        };

        private string NodeMap;
        /// <summary>
        /// Limits the size of a fixed-length buffer or map. Any buffer sized by this constant must
        /// be at least this large.
        /// </summary>
        const int MAPSIZE = 256;
        private static string strCustomer;
        private ContextMenuStrip docMenuFolder;
        private ContextMenuStrip docMenuApplication;
        List<Label> statusLabels;
        #region "button help"
        /// <summary>
        /// Values must match the Win32 definitions shown in the hex comments. SendMessage passes
        /// them as WM_SYSCOMMAND with SC_CONTEXTHELP to put the window into help mode.
        /// </summary>
        const int WM_SYSCOMMAND = 274; // 0x112;
        /// <summary>
        /// SC_CONTEXTHELP is a system command code sent in the wparam of WM_SYSCOMMAND. It is not a
        /// separate message, so it only works together with WM_SYSCOMMAND.
        /// </summary>
        const int SC_CONTEXTHELP = 61824; // 0xF180;
        #endregion "button help"
        #region "estrai icona applicazione"
        /// <summary>
        /// ExactSpelling together with the explicit "W" entry point binds the Unicode export
        /// directly. The returned icon handles are unmanaged and must be released with DestroyIcon,
        /// or they leak for the life of the process.
        /// </summary>
        [DllImport("Shell32.dll", EntryPoint = "ExtractIconExW", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern int ExtractIconEx(string sFile, int iIndex, out IntPtr piLargeVersion, out IntPtr piSmallVersion, int amountIcons);
        #endregion "estrai icona applicazione"
        #region "button help"
        /// <summary>
        /// Used with WM_SYSCOMMAND and SC_CONTEXTHELP. Window messages are processed on the thread
        /// that owns the window, so hWnd must belong to a window created on this UI thread.
        /// </summary>
        [DllImport("user32.dll")]
        static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wp, IntPtr lp);
        #endregion "button help"
        DataGridView _grigliaSelezionata;

	/// <summary>
	/// cg sets isResizing and ch clears it; if cg is wired to an event without ch on the matching
	/// end event, the flag is never cleared.
	/// </summary>
	void cg(object s, EventArgs e) { isResizing=true; }
	void ch(object s, EventArgs e) { isResizing=false; }

	/// <summary>
	/// One invalid/missing field found by column validation (ConfigText).
	/// </summary>
	private class ConfigFieldProblem {
		/// <summary>
		/// The grid cell that was rejected, kept so the problem can be traced back to its place in
		/// the grid.
		/// </summary>
		public DataGridViewCell Cell;
		public string GridName;
		public string ColumnName;
		public string DisplayName;
		/// <summary>
		/// Any value of zero or less drops the row clause in DescribeForUser, not only zero.
		/// </summary>
		public int RowNumber;
		public string Value;
		public string Reason;
		// False for warnings that do not block.
		public bool Blocking;

		// Message for the install log, with the grid/column pair at the end.
		public string Describe() {
			// For example, DisplayName "Printers", RowNumber 3, Value "x", Reason "it is empty",
			// GridName "g" and ColumnName "ColumnPrtPrinter" give "Printers, row 3: value 'x'
			// rejected because it is empty [g.ColumnPrtPrinter]"; a null Value prints as ''.
			return string.Format("{0}, row {1}: value '{2}' rejected because {3} [{4}.{5}]",
				DisplayName, RowNumber, Value, Reason, GridName, ColumnName);
		}

		// Message for the user; without the row clause when RowNumber is 0.
		public string DescribeForUser() {
			// The same problem gives "Printers, row 3: it is empty"; with RowNumber 0 it gives
			// "Printers: it is empty".
			return RowNumber > 0
				? string.Format("{0}, row {1}: {2}", DisplayName, RowNumber, Reason)
				: string.Format("{0}: {1}", DisplayName, Reason);
		}
	}

	/// <summary>
	/// Both arguments must be TreeNodes, because the casts are used without a null check.
	/// </summary>
	private class NodeSorter : System.Collections.IComparer {
	    public int Compare(object x, object y) {
	        var tx = x as TreeNode;
	        var ty = y as TreeNode;

	        // Prima per lunghezza del testo
	        int heightDiff = tx.Text.Length - ty.Text.Length;
	        // Shorter text sorts first whatever its letters, so "Zip" (3) precedes "Apps" (4).
	        // Only the sign of the difference matters to the caller.
	        if (heightDiff != 0) return heightDiff;

	        // Pari lunghezza: ordina alfabeticamente
	        return string.Compare(tx.Text, ty.Text);
	    }

	}

    // Disegna le frecce dei pulsanti ToolStrip di riordino dei modelli
    // (Tag = UP, UPALL, DOWN, DOWNALL).
    public class SpostamentoRigheRenderer : ToolStripProfessionalRenderer {
        /// <summary>
        /// The default background is painted first and the arrow is drawn on top of it. Items that
        /// are not ToolStripButtons, or that have no Tag, keep only the default look, and Tag
        /// values other than the four names draw nothing extra.
        /// </summary>
        protected override void OnRenderButtonBackground(ToolStripItemRenderEventArgs e) {
            base.OnRenderButtonBackground(e);
            var btn = e.Item as ToolStripButton;
            if (btn == null || btn.Tag == null) return;

            Graphics g = e.Graphics;
            g.SmoothingMode = Drawing.Drawing2D.SmoothingMode.AntiAlias;
            using (Pen tratto = new Pen(Color.FromArgb(30, 30, 30), 2f)) {
                tratto.StartCap = Drawing.Drawing2D.LineCap.Round;
                tratto.EndCap = Drawing.Drawing2D.LineCap.Round;
                tratto.LineJoin = Drawing.Drawing2D.LineJoin.Round;

                // Coordinates are measured from the button centre. On a 24x22 button, cx=12 and
                // cy=11, so UP draws its shaft from (12,15) to (12,7) and its heads down to (8,11)
                // and (16,11). UPALL shifts the arrow 1 px down and puts its bar at y=4, from x=7
                // to x=17, so the two do not touch.
                float cx = btn.Width / 2f;
                float cy = btn.Height / 2f;
                string dir = btn.Tag.ToString();
                if (dir == "UPALL" || dir == "UP") {
                    float offset = (dir == "UPALL") ? 1f : 0f;
                    g.DrawLine(tratto, cx, cy + 4 + offset, cx, cy - 4 + offset);
                    g.DrawLine(tratto, cx, cy - 4 + offset, cx - 4, cy + offset);
                    g.DrawLine(tratto, cx, cy - 4 + offset, cx + 4, cy + offset);
                    // UPALL: barra sopra la punta.

                    if (dir == "UPALL") g.DrawLine(tratto, cx - 5, cy - 7, cx + 5, cy - 7);
                } else if (dir == "DOWN" || dir == "DOWNALL") {
                    float offset = (dir == "DOWNALL") ? -1f : 0f;
                    g.DrawLine(tratto, cx, cy - 4 + offset, cx, cy + 4 + offset);
                    g.DrawLine(tratto, cx, cy + 4 + offset, cx - 4, cy + offset);
                    g.DrawLine(tratto, cx, cy + 4 + offset, cx + 4, cy + offset);
                    if (dir == "DOWNALL") g.DrawLine(tratto, cx - 5, cy + 7, cx + 5, cy + 7);
                }
            }
        }
    }

  /// <summary>
  /// Pairs a model with the tree node it came from, so both travel together as one object.
  /// </summary>
  private class ItemContext {
    public AppModel Modello;
    public TreeNode NodoSorgente;
  }

    /// <summary>
    /// The native ListView item layout: field order and types must stay exactly as they are,
    /// because the marshaller copies the fields in sequence. CharSet.Auto marshals pszText as
    /// Unicode on Windows.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    private struct LVITEM {
        public int mask;
        public int iItem;
        public int iSubItem;
        public int state;
        public int stateMask;
        public string pszText;
        public int cchTextMax;
        public int iImage;
        public IntPtr lParam;
        public int iIndent;
    }

	}

  // Ordina prima i nodi isApp, poi gli altri, alfabeticamente.
  // I nodi senza AppModel nel Tag si ordinano solo per testo.
  public class NodeSorter : System.Collections.IComparer {
    public int Compare(object x, object y) {
      var ax = x as TreeNode;
      var ay = y as TreeNode;
      // Anything that is not a TreeNode compares as equal and keeps its relative position.
      if (ax == null || ay == null) return 0;
      var mx = ax.Tag as AppModel;
      var my = ay.Tag as AppModel;
      // If either node has no AppModel, the isApp rule is skipped for the pair and only the text
      // decides.
      if (mx == null || my == null) {
        return string.Compare(ax.Text, ay.Text, StringComparison.OrdinalIgnoreCase);
      }
      // Apps always come before non-apps, so an app named "Zeta" sorts above a non-app named
      // "Alpha".
      if (mx.isApp && !my.isApp) return -1;
      if (!mx.isApp && my.isApp) return 1;
      return string.Compare(ax.Text, ay.Text, StringComparison.OrdinalIgnoreCase);
    }
  }
