/*
 * Holds the state of the configuration console form. Static fields are shared by every FormConsole
 * instance and cover paths, file names, configuration objects, the application lists, the sync
 * lists and a name-to-SID map. Per-instance fields hold the controls for the menu, printer, ODBC,
 * drive, filetype, script, registry, files, settings and about tabs. Because the statics belong to
 * the type and not to a window, a value set while one form is open is still seen after it closes
 * or by another instance. At type initialization only the image list, the two app lists, the icon
 * path, the default icon and the lookup dictionary are built; the other reference-typed statics
 * stay null and the flags stay false until assigned.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using VDIProfilerAgent;
using VDIProfilerAgentLib;

namespace BrineRio
{

    public partial class FormConsole : Form
    {
        /// <summary>
        /// One ImageList for the whole type, so images added through any instance are visible to
        /// all of them.
        /// </summary>
        static System.Windows.Forms.ImageList imageList = new System.Windows.Forms.ImageList();
        static TreeNode docNode;
        /// <summary>
        /// The empty collection initializers make both lists start empty rather than null, so code
        /// can add to them or enumerate them at once; they are separate objects, and changing one
        /// leaves the other untouched.
        /// </summary>
        private static List<AppModel> appList = new List<AppModel> { };
        static List<AppModel> importFolderAppList = new List<AppModel> { };


        #region "costanti per i percorsi temporanei e di log di installazione e gestione"
        /// <summary>
        /// A relative path like this is resolved against the process's current working directory,
        /// not the executable's folder, so starting the program from another directory changes
        /// which file is looked for.
        /// </summary>
        private static string iconDefault = "Icons\\VDI_ON_Icon32.ico";
        /// <summary>
        /// Static field initializers run in textual order, so iconDefault is already set here; if
        /// the two lines were swapped it would still be null. If the file is missing,
        /// Image.FromFile throws FileNotFoundException, which surfaces as
        /// TypeInitializationException on first use of FormConsole and leaves the type unusable for
        /// the rest of the process. The file also stays locked for as long as this Image lives.
        /// </summary>
        private static System.Drawing.Image defaultIcon = System.Drawing.Image.FromFile(iconDefault);
        /// <summary>
        /// configuration object
        /// </summary>
        static IConfigUtility config = null;

        static string productName;
        static string productVersion;
        static string configDir;
        static string installDir;

        public static string menuDefaultFile;

        //log folder
        public static string logDirectory;
        //log file
        public static string logFileName;
        //logwriter object
        public static LogWriter LogWriter;
        public static Whitelabel wl;
        private ContextMenuStrip docMenuRoot;
        /// <summary>
        /// Internal, so it is reachable from any class in this assembly but not from outside it.
        /// </summary>
        internal static ConfigSettings currentCfg;
        internal static bool debugEnabled;
        internal static String exeDebugName;

        static Utility util;
        private static string serverIp;
        /// <summary>
        /// Starts at 0 until assigned, and 0 is not a usable destination port.
        /// </summary>
        private static int serverPortInt;

        public static string settingsFileName;
        public static string menuFileName;
        public static string serverFileName;
        public static string portFileName;
        public static string lockFileName;
        public static string licenseFileName;
        public static string containerFileName;
        public static string agentsFileName;
        public static string syncFileName;
        internal static String scriptDir;
        internal static String registryDir;
        internal static String iconsDir;
        internal static String filesDir;

        /// <summary>
        /// Public static flags start false and can be switched by any code that can see
        /// FormConsole; a change is seen by every instance at once.
        /// </summary>
        public static bool _debugLogon;
        public static bool _debugFullVerbose;

        #endregion


        #region "conf_sync"
        /// <summary>
        /// Arrays of non-generic IEnumerable, null until assigned; each element yields items typed
        /// as object, so consumers must cast them when enumerating.
        /// </summary>
        internal static IEnumerable[] listSYNCFileCFG;
        internal static IEnumerable[] listSYNCDirs;
        #endregion "conf_sync"


        #region "splash sync"
        /// <summary>
        /// A second pair of sync lists, kept apart from the conf_sync pair above, so filling one
        /// pair leaves the other unchanged.
        /// </summary>
        internal static IEnumerable[] listSYNCFileOnSPLASH;
        public static IEnumerable[] listSYNCDirsOnSPLASH;
        #endregion "splash sync"



        #region "sidLookup"
        /// <summary>
        /// Uses the default string comparer, which is ordinal and case-sensitive, so names
        /// differing only in case are separate keys. Add throws ArgumentException on a duplicate
        /// key, while the indexer setter overwrites the old value. Writes from more than one thread
        /// at a time need outside locking.
        /// </summary>
        public static Dictionary<string, string> nameToSidLookup = new Dictionary<string, string>();
        #endregion "sidLookup"

        #region "interop"
        /// <summary>
        /// The native entry point is bound on the first call, not at startup, so a missing DLL or
        /// export shows up then as DllNotFoundException or EntryPointNotFoundException. The command
        /// line is marshalled as a null-terminated UTF-16 string, which matches the W suffix. With
        /// a void return no status comes back. nCmdShow takes a Win32 show-window value.
        /// </summary>
        [DllImport("printui.dll", EntryPoint = "PrintUIEntryW")]
        static extern void PrintUIEntryW(
            IntPtr hwnd, IntPtr hinst,
         [MarshalAs(UnmanagedType.LPWStr)] string lpszCmdLine, int nCmdShow);
        #endregion "interop"





        /// <summary>
        /// Public, so code outside the class can write status text here directly.
        /// </summary>
        public Label labelStatus;
        private DataGridViewTextBoxColumn ColumnODBCSettings;
        private DataGridViewTextBoxColumn ColumnODBCConnectionPreview;
        /// <summary>
        /// Clicks on DataGridViewButtonColumn cells arrive through the grid's CellContentClick or
        /// CellClick events, with the row and column index, not through a Button.Click handler.
        /// </summary>
        private DataGridViewButtonColumn ColumnODBCConnectionBtn;
        private DataGridViewTextBoxColumn ColumnODBCGroup;
        private DataGridViewCheckBoxColumn ColumnODBCNot;
        private DataGridViewButtonColumn ColumnODBCBtn;
        private DataGridViewCheckBoxColumn ColumnODBCSelect;
        private TabPage tabAbout;
        private ImageList imageList1;
        private Label labelDueDate;
        private Label labelRelease;
        private Label labelLicName;
        private Label labelCopyright;
        private PictureBox pictureBoxLogo;
        private TabPage tabSettings;
        private GroupBox groupBox7;
        private TextBox pathStartMenuTextBox;
        private GroupBox groupBox6;
        private CheckBox checkBoxDebugLogon;
        private CheckBox checkBoxDebugFullVerb;
        private GroupBox groupBox5;
        private TextBox textBoxFirstLoginMsg;
        private GroupBox groupBox4;
        private TextBox textBoxPwdRem;
        private Label label10;
        /// <summary>
        /// NumericUpDown.Value is a decimal kept within Minimum and Maximum; assigning a value
        /// outside that range throws ArgumentOutOfRangeException, so loaded settings must fit the
        /// range.
        /// </summary>
        private NumericUpDown numericUpDownPwdRem;
        private Label label8;
        private GroupBox groupBox3;
        private CheckBox checkBoxRunForAdmin;
        private CheckBox checkBoxFirstLogon;
        private CheckBox checkBoxMapDriveDisconnect;
        private GroupBox groupBoxPrint;
        private Label label5;
        private Label label1;
        private CheckBox checkBoxDefPrtEnable;
        private Label label7;
        private Label label6;
        private NumericUpDown numericUpDownPrintDelay;
        private GroupBox groupBox2;
        private NumericUpDown numericUpDownLogs;
        private Label label2;
        private TabPage tabFiletype;
        private Button buttonFiletypeAdd;
        private Button buttonFiletypeSave;
        private Button buttonFiletypeRemove;
        /// <summary>
        /// The grids are public, so code in other classes can read or change their rows directly.
        /// </summary>
        public DataGridView dataGridViewFiletype;
        private TabPage tabScripts;
        private Button buttonScriptDelete;
        private Button buttonScriptAdd;
        private Button buttonScriptRefresh;
        private Button buttonScriptSave;
        public DataGridView dataGridViewScript;
        private TabPage tabReg;
        private Button buttonRegDelete;
        private Button buttonRegAdd;
        private Button buttonRegRefresh;
        private Button buttonRegSave;
        public DataGridView dataGridViewReg;
        private TabPage tabDrvSubst;
        public DataGridView dataGridViewDrvSubst;
        private Button buttonDrvSubstAdd;
        private Button buttonDrvSubstSave;
        private Button buttonDrvSubstRemove;
        private TabPage tabDrvSet;
        private Button buttonDrvSettAdd;
        private Button buttonDrvSetSave;
        private Button buttonDrvSetRemove;
        public DataGridView dataGridViewDrvSet;
        private TabPage tabDrvMap;
        private Button buttonMapAdd;
        private Button buttonMapSave;
        private Button buttonMapRemove;
        public DataGridView dataGridViewMapping;
        private TabPage tabODBC;
        private Button buttonODBCSave;
        private Button buttonODBCRemove;
        private TabPage tabPrinters;
        private Button buttonPrtRemove;
        private Button buttonPrtSave;
        private Button buttonPrtAdd;
        public DataGridView dataGridViewPrinters;
        private TabPage tabMenu;
        private Button buttonMenuImpMenuFolder;
        private Button buttonMenuRemove;
        private Button buttonMenuClone;
        private Button buttonMenuEdit;
        private Button buttonMenuNewFolder;
        private Button buttonMenuNewApp;
        private Label labelMenuAutoSave;
        private TreeView treeViewMenu;
        private TabControl tabConsole;
        private TabPage tabFiles;
        private Button buttonDeleteFiles;
        private Button buttonAddFiles;
        private Button buttonRefreshFiles;
        private Button buttonSaveFiles;
        public DataGridView dataGridViewFiles;
        private Button button1;
        private DataGridViewCheckBoxColumn dgvCheckBox;
        private DataGridViewTextBoxColumn columnRegFilesFilename;
        private Button buttonSaveSettings;
        public DataGridView dataGridViewODBC;
        private LinkLabel linkLabelConfigurations;
        private Button buttonSave;
        private Label labelFirstLogonMessage;
        private DataGridViewCheckBoxColumn ColumnPrtSelect;
        private DataGridViewTextBoxColumn ColumnPrtPrinter;
        private DataGridViewButtonColumn ColumnPrtBtn;
        private DataGridViewTextBoxColumn ColumnPrtGroup;
        private DataGridViewCheckBoxColumn ColumnPrtNot;

        #region "drive sub"
        private DataGridViewCheckBoxColumn columnDrvSubstSelect;
        /// <summary>
        /// A DataGridViewComboBoxColumn cell value must match an entry in the column's item list;
        /// any other value raises the grid's DataError event when the cell is formatted.
        /// </summary>
        private DataGridViewComboBoxColumn columnDrvSubstLetter;
        private DataGridViewTextBoxColumn columnDrvSubstPath;
        private DataGridViewButtonColumn columnDrvSubstBtn;
        private DataGridViewTextBoxColumn columnDrvSubstGroup;
        private DataGridViewCheckBoxColumn ColumnDrvSubstNot;
        #endregion "drive sub"


        #region "drive set"
        private DataGridViewCheckBoxColumn columnDrvSetSelect;
        private DataGridViewComboBoxColumn columnDrvSetLetter;
        private DataGridViewCheckBoxColumn columnDrvSetVisible;
        private DataGridViewCheckBoxColumn columnDrvSetAccess;
        private DataGridViewButtonColumn columnDrvSetBtn;
        private DataGridViewTextBoxColumn columnDrvSetGroup;
        private DataGridViewCheckBoxColumn ColumnDrvSetNot;
        #endregion "drive set"

        #region "mapping"
        private DataGridViewCheckBoxColumn ColumnMapSelect;
        private DataGridViewComboBoxColumn ColumnMapLetter;
        private DataGridViewTextBoxColumn ColumnMapName;
        private DataGridViewTextBoxColumn ColumnMapPath;
        private DataGridViewButtonColumn ColumnMapBtn;
        private DataGridViewTextBoxColumn ColumnMapGroup;
        private DataGridViewCheckBoxColumn ColumnMapNot;
        #endregion "mapping"

        #region "filetype"
        private DataGridViewCheckBoxColumn ColumnFiletypeSelect;
        private DataGridViewTextBoxColumn ColumnFiletypeExtension;
        /// <summary>
        /// Same rule as the other combo columns: the stored application value must be in this
        /// column's item list, or DataError is raised.
        /// </summary>
        private DataGridViewComboBoxColumn ColumnFiletypeApplication;
        private DataGridViewCheckBoxColumn ColumnRunOnceFTA;
        private DataGridViewTextBoxColumn ColumnFiletypeExecutable;
        private DataGridViewTextBoxColumn ColumnFiletypeCommand;
        private DataGridViewButtonColumn ColumnFiletypeBtn;
        private DataGridViewTextBoxColumn ColumnFiletypeGroup;
        private DataGridViewCheckBoxColumn ColumnFiletypeNot;
        #endregion "filetype"

        #region "odbc"
        private Button buttonODBCAdd;
        private Button buttonEditOdbc;
        private Label labelODBCCompilazione;
        private Label labelODBCDriver;
        private ComboBox comboBoxCompilazione;
        private ComboBox comboBoxDriver;
        private Button buttonSaveODBC;
        #endregion "odbc"
        private ComboBox comboBoxTheme;
        private Label lbTheme;
        private Button buttonHelp;
        private Panel panelHelpButton;
        /// <summary>
        /// One public status label per tab, so each tab's messages can be set on their own.
        /// </summary>
        public Label labelStatusPrinters;
        public Label labelStatusODBC;
        public Label labelStatusMapping;
        public Label labelStatusDrvSet;
        public Label labelStatusDrvSubst;
        public Label labelStatusReg;
        public Label labelStatusScript;
        public Label labelStatusFiletype;
        public Label labelStatusFiles;
        public Label labelStatusSettings;
        /// <summary>
        /// These ODBC columns are separate field objects from the ColumnODBC set declared earlier,
        /// so changing one set's properties does not affect the other.
        /// </summary>
        private DataGridViewCheckBoxColumn ODBCSelect;
        private DataGridViewTextBoxColumn dataGridViewColDSN;
        private DataGridViewTextBoxColumn dataGridViewColDriver;
        /// <summary>
        /// A combo column, so each platform value must appear in its item list or DataError is
        /// raised.
        /// </summary>
        private DataGridViewComboBoxColumn dataGridViewColPiattaforma;
        private DataGridViewTextBoxColumn dataGridViewColCnnString;
        private DataGridViewButtonColumn dataGridViewColumnSelectUserGroupODBC;
        private DataGridViewTextBoxColumn dataGridViewColGroupUserODBC;
        private DataGridViewCheckBoxColumn dataGridViewCheckBoxNot;
        private LinkLabel linkLabelConfigurations2;
        private Label labelConfiguration;
        /// <summary>
        /// Unlike the shared statics above, this and the other control fields belong to each form
        /// instance and stay null until the controls are created.
        /// </summary>
        private ComboBox comboBoxConfiguration;
        private Button buttonManageConfiguration;
        private Button buttonScriptEdit;
        private Button buttonRegEdit;
        private GroupBox groupBoxConfigurations;
        private Button buttonScriptDownload;
        private Button buttonRegDownload;
        private DataGridViewCheckBoxColumn columnScriptSelect;
        private DataGridViewCheckBoxColumn columnScriptEnable;
        private DataGridViewCheckBoxColumn columnScriptOnce;
        private DataGridViewCheckBoxColumn columnScriptRunAsAdmin;
        private DataGridViewTextBoxColumn columnScriptFile;
        private DataGridViewButtonColumn columnScriptBtn;
        private DataGridViewTextBoxColumn columnScriptGroup;
        private DataGridViewCheckBoxColumn ColumnScriptNot;
        private DataGridViewCheckBoxColumn columnRegSelect;
        private DataGridViewCheckBoxColumn columnRegEnable;
        private DataGridViewCheckBoxColumn columnRegOnce;
        private DataGridViewTextBoxColumn columnRegFile;
        private DataGridViewButtonColumn columnRegBtn;
        private DataGridViewTextBoxColumn columnRegGroup;
        private DataGridViewCheckBoxColumn ColumnRegNot;
        private Label label4;
        private Label label3;
    }
}
