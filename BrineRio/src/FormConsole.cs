/*
 * Builds the administrator console window and loads everything it shows, all inside the
 * constructor. It reads the branding values and derives the config and log folders, then loads the
 * XML setup; if that load fails it stops and closes. Otherwise it checks that the config folder is
 * writable and shows a wait window while it reads directory entries, handles the lock file,
 * creates the controls and loads the menu tree and grid data. It then wires each grid's select-all
 * header checkbox, drag-and-drop row moving and formatting handlers. The order matters: controls
 * exist only after InitializeComponent, and header checkboxes must be created before their events
 * are hooked.
 */
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;


    public partial class FormConsole : Form
    {
        bool firtLogonDetection = true;
        bool runForAdministrators = false; // flag for run for all users or administrators
        /// <summary>
        /// Only the initial capacity is MAPSIZE; the builder itself starts with no text.
        /// </summary>
        System.Text.StringBuilder NewNodeMap = new System.Text.StringBuilder(MAPSIZE);
        private string configPathDirectory = "";

        public ArrayList adArrayList = new ArrayList(); // contain users and group
        /// <summary>
        /// The constructor fills this with exactly two strings, so index 0 is the positive choice
        /// and index 1 is the negated one.
        /// </summary>
        public ArrayList comboboxUserGroup = new ArrayList(); // contain the "in group / NOT in group" words

        // Printer -------------------
        int PrtTotalCheckBoxes = 0;
        /// <summary>
        /// Each grid keeps four pieces of state: a total checkbox count, a checked count, a header
        /// CheckBox and a header-clicked flag. These fields share a prefix with that grid's handler
        /// methods.
        /// </summary>
        int ODBCTotalCheckBoxes = 0;
        int MapTotalCheckBoxes = 0;
        int DrvSetTotalCheckBoxes = 0;
        int DrvSubstTotalCheckBoxes = 0;
        int RegTotalCheckBoxes = 0;
        int ScriptTotalCheckBoxes = 0;
        int PrtTotalCheckedCheckBoxes = 0;
        int ODBCTotalCheckedCheckBoxes = 0;
        int MapTotalCheckedCheckBoxes = 0;
        int DrvSetTotalCheckedCheckBoxes = 0;
        int DrvSubstTotalCheckedCheckBoxes = 0;
        int RegTotalCheckedCheckBoxes = 0;
        int ScriptTotalCheckedCheckBoxes = 0;

        int FiletypeTotalCheckBoxes = 0;
        int FiletypeTotalCheckedCheckBoxes = 0;

        int DefBrowserTotalCheckBoxes = 0;
        int DefBrowserTotalCheckedCheckBoxes = 0;

        /// <summary>
        /// Header checkboxes stay null until the matching AddHeaderCheckBox call in the
        /// constructor. Their KeyUp and MouseClick events are hooked on the very next lines, so
        /// those calls must assign these fields.
        /// </summary>
        CheckBox PrtHeaderCheckBox = null;
        CheckBox ODBCHeaderCheckBox = null;
        CheckBox MapHeaderCheckBox = null;
        CheckBox DrvSetHeaderCheckBox = null;
        CheckBox DrvSubstHeaderCheckBox = null;
        CheckBox RegHeaderCheckBox = null;
        CheckBox ScriptHeaderCheckBox = null;

        CheckBox FiletypeHeaderCheckBox = null;
        CheckBox DefBrowserHeaderCheckBox = null;

        bool PrtIsHeaderCheckBoxClicked = false;
        bool ODBCIsHeaderCheckBoxClicked = false;
        bool MapIsHeaderCheckBoxClicked = false;
        bool DrvSetIsHeaderCheckBoxClicked = false;
        bool DrvSubstIsHeaderCheckBoxClicked = false;
        bool RegIsHeaderCheckBoxClicked = false;
        bool ScriptIsHeaderCheckBoxClicked = false;

        bool FiletypeIsHeaderCheckBoxClicked = false;
        bool DefBrowserIsHeaderCheckBoxClicked = false;

        int _currentTargetIdOfCurrentAgent = 0;

        /// <summary>
        /// Set to true by the ResizeBegin lambda and back to false by the ResizeEnd lambda at the
        /// end of the constructor, so it is true only while the user drags the window edge.
        /// </summary>
        bool isResizing = false;

        /// <summary>
        /// Keys are compared without regard to letter case, so two SID or name strings that differ
        /// only in case share one entry.
        /// </summary>
        Dictionary<string, string> sidLookup = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        bool ISCONTAINER = true; // is container console

        bool findLogHistory = false;
        bool findPrintDelay = false;

        /// <summary>
        /// Holds the configuration combo's SelectedValue as captured at the end of construction; it
        /// is typed object because SelectedValue is object.
        /// </summary>
        object vecchioIdValido; // la configurazione valida precedente

        /// <summary>
        /// A value of -1 means no row, because real DataGridView row indices start at 0.
        /// </summary>
        int rowIndexFromMouseDown = -1;

        int _previewDropRowIndex = -1;


        Button btnSwitch = null;
        ListView lv = null;
        TreeView targetTV = null;
        bool isPopulating = false;

        bool allCheckedState = false;

        FormApp formDecodificatoreTemporaneo = null;
        TextBox txtEditFlottante = null;

        ListViewItem itemInModifica = null;

        /// <summary>
        /// DateTime.MinValue comes before any real timestamp, so it serves as "no lock time
        /// recorded yet".
        /// </summary>
        DateTime lockTakenUtc_ = DateTime.MinValue;
        string lockOwnerAddress_ = "";

        /// <summary>
        /// A Windows Forms timer raises Tick on the UI thread, so its handler can touch controls
        /// directly; this field stays null until something assigns it.
        /// </summary>
        System.Windows.Forms.Timer lockTimer_ = null;

        bool syncMarkerHeld_ = false;
        string syncMarkerOwner_ = "";
        /// <summary>
        /// Starts true, unlike the other sync-marker fields, so a renewal counts as successful
        /// until something sets it to false.
        /// </summary>
        bool syncMarkerRenewedOk_ = true;

        string lockFailureMessage_ = "";

        private volatile bool startupAlreadyDecided_ = false;

        /// <summary>
        /// Case-insensitive like sidLookup, so lookups by SID ignore letter case.
        /// </summary>
        Dictionary<string, string> nomiPerSid_ = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Performs every setup step in sequence; on the failure path nothing after the config read
        /// runs, so InitializeComponent is never called there.
        /// </summary>
        public FormConsole()
        {
            // Branding values come first because the product name builds every folder path below.
            // For example, a program name of P gives C:\ProgramData\P\Config and
            // C:\ProgramData\P\Logs.
            wl = new Whitelabel(); // read custom values
            productName = wl.GetProgramName;
            productVersion = wl.GetVersion;
            configDir = "C:\\ProgramData\\" + productName + "\\Config";
            logDirectory = "C:\\ProgramData\\" + productName + "\\Logs";

            // installDir is assigned only when profiler.path exists in the config folder. Trim
            // removes a trailing newline or spaces from the file text; when the file is missing,
            // installDir keeps whatever value it already had.
            string probePathFile = Path.Combine(configDir, "profiler.path");
            if (System.IO.File.Exists(probePathFile))
            {
                installDir = System.IO.File.ReadAllText(probePathFile).Trim();
            }

            // The log writer is created with debug off so that the config load can already log.
            // The debug setting read from the config is applied only after a successful load.
            LogWriter = new LogWriter("", logDirectory, logFileName, exeDebugName);
            LogWriter.setDebug(false);

            // On success, currentCfg and debugEnabled are filled through out; a false return
            // selects the failure branch below.
            if (!XMLConfigReader.ReadXmlComplete(productName, productVersion, logDirectory, logFileName, LogWriter, configDir,
                settingsFileName, exeDebugName, agentsFileName, containerFileName, out currentCfg, out debugEnabled))
            {
                // This branch logs a warning, then disposes and closes the form; the whole else
                // branch is skipped.
                LogWriter.LogWrite(LogType.Warning, "Config file not loaded");
                Dispose();
                Close();

            }
            else
            {
                LogWriter.setDebug(debugEnabled);
                // util needs the paths and logger above and is built only after the config has
                // loaded.
                util = new Utility(productName, productVersion, configDir, logDirectory, logFileName, LogWriter);

                // The message box uses DefaultDesktopOnly, so it appears on the active desktop
                // even though the form has not been shown yet.
                if (!util.IsDirectoryWritable(configDir))
                {
                    MessageBox.Show("You don't have write access to folder " + configDir + ", application exiting",
                        "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                    this.BringToFront();
                    chiudiConsole();
                }

                LogWriter.LogWrite("Read AD entries...");
                LogWriter.LogWrite("Loading Users and Groups...");
                // The wait window opens before the slow directory read. It stays up through the
                // lock-file step, control creation, the menu load and ReadXmlFile, and is closed
                // right after ReadXmlFile.
                WaitWndFun wwf = new WaitWndFun(LogWriter, wl);
                wwf.Show("Loading...");

                // Replaces the empty list created by the field initializer with the entries
                // returned by getADentries.
                adArrayList = getADentries();
                comboboxUserGroup.Add("in group/is user");
                comboboxUserGroup.Add("NOT in group/NOT user");

                // Both calls run before InitializeComponent, so no designer control exists while
                // they execute.
                readWriteLockFile();

                checkConfigVars();

                // Creates every designer control. Every control reference after this line depends
                // on it having run.
                InitializeComponent();

                // Icon, images and theme are applied after the controls exist; the theme name
                // comes from currentCfg, which the config load filled.
                ProfilerServices.setProgramIcon(LogWriter, wl);
                ProfilerServices.setConsoleAllImages(wl, LogWriter, this, pictureBoxLogo);
                ThemeModeWinForms.LoadThemeToWinForm(LogWriter, currentCfg.theme, comboBoxTheme, this);

                this.Text = productName + " console";
                configPathDirectory = configDir;

                LogWriter.LogWrite("Read console custom value - Product name: " + productName + " Version: " + wl.GetVersion + " Copyright: " + wl.GetCopyright);

                // The tab visibility and header alignment steps run before the menu tab is
                // selected and the status label is reset.
                setVisibleOfTabPages();
                setAlignHeaderCheckBoxColumnsCenter();
                resetStatus(labelStatus);

                tabConsole.SelectedTab = tabMenu;

                labelStatus.BringToFront();
                resetStatus(labelStatus);

                // Set while the form is still being built, so centring applies when the form is
                // first shown.
                StartPosition = FormStartPosition.CenterScreen;
                this.Focus();


                LogWriter.LogWrite("----- start treeview");
                // Runs before LoadMenu, so it acts on the menu file before this session loads it
                // into the tree.
                backupMenuFile();
                // The "Folder" image is added and the list attached before LoadMenu, so nodes
                // created during the load can use that key. ImageConverter turns the resource into
                // a Bitmap.
                imageList.Images.Add("Folder", (Bitmap)new ImageConverter().ConvertFrom(Garnelix.Properties.Resources.OpenFolder));
                treeViewMenu.ImageList = imageList;
                LoadMenu();

                docMenuFolder = new ContextMenuStrip();
                ToolStripMenuItem renameFolderLabel = new ToolStripMenuItem();
                renameFolderLabel.Text = "Rename";
                renameFolderLabel.Click += new EventHandler(renameFolderLabel_Click);
                docMenuFolder.Items.AddRange(new ToolStripMenuItem[] { renameFolderLabel });

                // Application context menu with Edit and Delete. In this constructor it is built
                // but only docMenuFolder is assigned to a node.
                docMenuApplication = new ContextMenuStrip();
                ToolStripMenuItem editAppLabel = new ToolStripMenuItem();
                editAppLabel.Text = "Edit";
                editAppLabel.Click += new EventHandler(editAppLabel_Click);
                ToolStripMenuItem deleteAppLabel = new ToolStripMenuItem();
                deleteAppLabel.Text = "Delete";
                deleteAppLabel.Click += new EventHandler(deleteAppLabel_Click);
                docMenuApplication.Items.AddRange(new ToolStripMenuItem[] { editAppLabel, deleteAppLabel });

                docNode.ContextMenuStrip = docMenuFolder;
                // Runs after LoadMenu so every loaded folder opens expanded.
                treeViewMenu.ExpandAll();

                LogWriter.LogWrite("----- end treeview");

                LicenseCheckConsole();
                // These nine grids receive the user-or-group column link, the enable column and
                // the cell-formatting handler below.
                DataGridView[] myArray = {
            dataGridViewDrvSet,
            dataGridViewDrvSubst,
            dataGridViewFiles,
            dataGridViewFiletype,
            dataGridViewMapping,
            dataGridViewODBC,
            dataGridViewPrinters,
            dataGridViewReg,
            dataGridViewScript,
        };
                InitContainer();
                CollegaColonneUtenteOGruppo(myArray);
                AddEnableColumnToGrids(myArray);
                // Controls.OfType returns only the form's direct child grids, not grids nested
                // inside tab pages or other containers.
                AddEnableColumnToGrids(this.Controls.OfType<DataGridView>());

                LogWriter.LogWrite("Read XML file...");

                // Grid data is read after the column setup above. The wait window closes
                // immediately afterwards.
                ReadXmlFile();
                wwf.Close();

                // Each listed column takes Fill mode, so it absorbs the width the other columns
                // leave over when the grid resizes.
                ColumnPrtPrinter.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                ColumnMapPath.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                columnDrvSetGroup.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                columnDrvSubstPath.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                columnRegFile.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                columnScriptFile.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                ColumnFiletypeCommand.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;



                // Every grid follows the same pattern: create the header checkbox, hook its key
                // and mouse events, then hook the grid's value-changed, dirty-state and painting
                // events, and finally bind the grid. Swapping the first two steps would subscribe
                // to a null field.
                PrtAddHeaderCheckBox();
                PrtHeaderCheckBox.KeyUp += new KeyEventHandler(PrtHeaderCheckBox_KeyUp);
                PrtHeaderCheckBox.MouseClick += new MouseEventHandler(PrtHeaderCheckBox_MouseClick);
                dataGridViewPrinters.CellValueChanged += new DataGridViewCellEventHandler(PrtSelectAll_CellValueChanged);
                dataGridViewPrinters.CurrentCellDirtyStateChanged += new EventHandler(PrtSelectAll_CurrentCellDirtyStateChanged);
                dataGridViewPrinters.CellPainting += new DataGridViewCellPaintingEventHandler(PrtSelectAll_CellPainting);

                PrtBindGridView();

                ODBCAddHeaderCheckBox();
                ODBCHeaderCheckBox.KeyUp += new KeyEventHandler(ODBCHeaderCheckBox_KeyUp);
                ODBCHeaderCheckBox.MouseClick += new MouseEventHandler(ODBCHeaderCheckBox_MouseClick);
                dataGridViewODBC.CellValueChanged += new DataGridViewCellEventHandler(ODBCSelectAll_CellValueChanged);
                dataGridViewODBC.CurrentCellDirtyStateChanged += new EventHandler(ODBCSelectAll_CurrentCellDirtyStateChanged);
                dataGridViewODBC.CellPainting += new DataGridViewCellPaintingEventHandler(ODBCSelectAll_CellPainting);

                ODBCBindGridView();

                MapAddHeaderCheckBox();
                MapHeaderCheckBox.KeyUp += new KeyEventHandler(MapHeaderCheckBox_KeyUp);
                MapHeaderCheckBox.MouseClick += new MouseEventHandler(MapHeaderCheckBox_MouseClick);
                dataGridViewMapping.CellValueChanged += new DataGridViewCellEventHandler(MapSelectAll_CellValueChanged);
                dataGridViewMapping.CurrentCellDirtyStateChanged += new EventHandler(MapSelectAll_CurrentCellDirtyStateChanged);
                dataGridViewMapping.CellPainting += new DataGridViewCellPaintingEventHandler(MapSelectAll_CellPainting);

                MapBindGridView();

                DrvSetAddHeaderCheckBox();
                DrvSetHeaderCheckBox.KeyUp += new KeyEventHandler(DrvSetHeaderCheckBox_KeyUp);
                DrvSetHeaderCheckBox.MouseClick += new MouseEventHandler(DrvSetHeaderCheckBox_MouseClick);
                dataGridViewDrvSet.CellValueChanged += new DataGridViewCellEventHandler(DrvSetSelectAll_CellValueChanged);
                dataGridViewDrvSet.CurrentCellDirtyStateChanged += new EventHandler(DrvSetSelectAll_CurrentCellDirtyStateChanged);
                dataGridViewDrvSet.CellPainting += new DataGridViewCellPaintingEventHandler(DrvSetSelectAll_CellPainting);

                DrvSetBindGridView();

                DrvSubstAddHeaderCheckBox();
                DrvSubstHeaderCheckBox.KeyUp += new KeyEventHandler(DrvSubstHeaderCheckBox_KeyUp);
                DrvSubstHeaderCheckBox.MouseClick += new MouseEventHandler(DrvSubstHeaderCheckBox_MouseClick);
                dataGridViewDrvSubst.CellValueChanged += new DataGridViewCellEventHandler(DrvSubstSelectAll_CellValueChanged);
                dataGridViewDrvSubst.CurrentCellDirtyStateChanged += new EventHandler(DrvSubstSelectAll_CurrentCellDirtyStateChanged);
                dataGridViewDrvSubst.CellPainting += new DataGridViewCellPaintingEventHandler(DrvSubstSelectAll_CellPainting);

                DrvSubstBindGridView();

                RegAddHeaderCheckBox();
                RegHeaderCheckBox.KeyUp += new KeyEventHandler(RegHeaderCheckBox_KeyUp);
                RegHeaderCheckBox.MouseClick += new MouseEventHandler(RegHeaderCheckBox_MouseClick);
                dataGridViewReg.CellValueChanged += new DataGridViewCellEventHandler(RegSelectAll_CellValueChanged);
                dataGridViewReg.CurrentCellDirtyStateChanged += new EventHandler(RegSelectAll_CurrentCellDirtyStateChanged);
                dataGridViewReg.CellPainting += new DataGridViewCellPaintingEventHandler(RegSelectAll_CellPainting);
                RegBindGridView();

                // The register-defaults grid has its header checkbox created but uses differently
                // named handlers from the other grids.
                RegDefAddHeaderCheckBox();

                // Removing a handler that is not attached does nothing, and delegates for the same
                // method on the same instance compare equal. Each remove-then-add pair therefore
                // leaves exactly one subscription, even if the designer had already attached the
                // handler.
                dataGridViewRegDefaults.CellPainting -= new DataGridViewCellPaintingEventHandler(dataGridViewRegDefaults_CellPainting);
                dataGridViewRegDefaults.CellPainting += new DataGridViewCellPaintingEventHandler(dataGridViewRegDefaults_CellPainting);

                dataGridViewRegDefaults.CellContentClick -= new DataGridViewCellEventHandler(dataGridViewRegDefaults_CellContentClick);
                dataGridViewRegDefaults.CellContentClick += new DataGridViewCellEventHandler(dataGridViewRegDefaults_CellContentClick);

                dataGridViewRegDefaults.CurrentCellDirtyStateChanged -= new EventHandler(dataGridViewRegDefaults_CurrentCellDirtyStateChanged);
                dataGridViewRegDefaults.CurrentCellDirtyStateChanged += new EventHandler(dataGridViewRegDefaults_CurrentCellDirtyStateChanged);

                dataGridViewRegDefaults.CellValueChanged -= new DataGridViewCellEventHandler(dataGridViewRegDefaults_CellValueChanged);
                dataGridViewRegDefaults.CellValueChanged += new DataGridViewCellEventHandler(dataGridViewRegDefaults_CellValueChanged);

                buttonRegDefSave.Click -= new EventHandler(buttonRegDefSave_Click);
                buttonRegDefSave.Click += new EventHandler(buttonRegDefSave_Click);

                ScriptAddHeaderCheckBox();
                ScriptHeaderCheckBox.KeyUp += new KeyEventHandler(ScriptHeaderCheckBox_KeyUp);
                ScriptHeaderCheckBox.MouseClick += new MouseEventHandler(ScriptHeaderCheckBox_MouseClick);
                dataGridViewScript.CellValueChanged += new DataGridViewCellEventHandler(ScriptSelectAll_CellValueChanged);
                dataGridViewScript.CurrentCellDirtyStateChanged += new EventHandler(ScriptSelectAll_CurrentCellDirtyStateChanged);
                dataGridViewScript.CellPainting += new DataGridViewCellPaintingEventHandler(ScriptSelectAll_CellPainting);

                ScriptBindGridView();


                FiletypeAddHeaderCheckBox();
                FiletypeHeaderCheckBox.KeyUp += new KeyEventHandler(FiletypeHeaderCheckBox_KeyUp);
                FiletypeHeaderCheckBox.MouseClick += new MouseEventHandler(FiletypeHeaderCheckBox_MouseClick);
                dataGridViewFiletype.CellValueChanged += new DataGridViewCellEventHandler(FiletypeSelectAll_CellValueChanged);
                dataGridViewFiletype.CurrentCellDirtyStateChanged += new EventHandler(FiletypeSelectAll_CurrentCellDirtyStateChanged);
                dataGridViewFiletype.CellPainting += new DataGridViewCellPaintingEventHandler(FiletypeSelectAll_CellPainting);

                FiletypeBindGridView();

                // Fixed at 24 pixels, after the theme and images have been applied.
                buttonHelp.Height = 24;
                ShowToFront(this);

                // EditOnEnter puts a cell into edit mode as soon as it becomes current, so a
                // checkbox or combo cell responds to the first click instead of needing a second
                // one.
                dataGridViewPrinters.EditMode = DataGridViewEditMode.EditOnEnter;
                dataGridViewODBC.EditMode = DataGridViewEditMode.EditOnEnter;
                dataGridViewMapping.EditMode = DataGridViewEditMode.EditOnEnter;
                dataGridViewDrvSet.EditMode = DataGridViewEditMode.EditOnEnter;
                dataGridViewDrvSubst.EditMode = DataGridViewEditMode.EditOnEnter;
                dataGridViewReg.EditMode = DataGridViewEditMode.EditOnEnter;
                dataGridViewScript.EditMode = DataGridViewEditMode.EditOnEnter;
                dataGridViewFiletype.EditMode = DataGridViewEditMode.EditOnEnter;
                dataGridViewFiles.EditMode = DataGridViewEditMode.EditOnEnter;

                // ---- PrepareSidDictionary
                PrepareSidDictionary();

                // One lambda per grid forwards formatting to the shared
                // dataGridView_CellFormatting; anonymous lambdas like these cannot later be
                // detached by name.
                foreach (var dgv in myArray)
                    dgv.CellFormatting += (s, e) => dataGridView_CellFormatting(s, e);


                // The configuration combo is filled here, before its SelectedValue is read below.
                // The change-tracking call comes after all grids are loaded and bound.
                RiempiGroupConfigurations();
                GestisciEventiModifiche(this, true);

                resetStatus(null);

                // The same value is stored twice: once in a field and once in the combo's own Tag.
                vecchioIdValido = comboBoxConfiguration.SelectedValue;
                comboBoxConfiguration.Tag = comboBoxConfiguration.SelectedValue;
                // CellEndEdit for the Script, Files and Reg grids uses the same shared handler;
                // any existing subscription is removed here and it is attached once below.
                dataGridViewScript.CellEndEdit -= dataGridView_CellEndEdit;
                dataGridViewFiles.CellEndEdit -= dataGridView_CellEndEdit;
                dataGridViewReg.CellEndEdit -= dataGridView_CellEndEdit;

                // --- setup config dati drop 

                ConfiguraColonneSpostamento(dataGridViewScript);
                // The Script, Files and Reg grids get column setup for row moving, AllowDrop and
                // the full set of mouse, drag and row-painting handlers, plus CellContentClick.
                ConfiguraColonneSpostamento(dataGridViewFiles);
                ConfiguraColonneSpostamento(dataGridViewReg);
                // DragOver and DragDrop fire on a control only when AllowDrop is true, so the drag
                // handlers below depend on these lines.
                dataGridViewScript.AllowDrop = true;
                dataGridViewFiles.AllowDrop = true;
                dataGridViewReg.AllowDrop = true;
                dataGridViewScript.CellEndEdit += dataGridView_CellEndEdit;
                dataGridViewFiles.CellEndEdit += dataGridView_CellEndEdit;
                dataGridViewReg.CellEndEdit += dataGridView_CellEndEdit;
                // Of all the grids, only Script, Files and Reg have the shared CellContentClick
                // handler attached here.
                dataGridViewScript.CellContentClick += DataGridView_CellContentClick;
                dataGridViewFiles.CellContentClick += DataGridView_CellContentClick;
                dataGridViewReg.CellContentClick += DataGridView_CellContentClick;
                dataGridViewScript.CellMouseDown += DataGridView_CellMouseDown;
                dataGridViewFiles.CellMouseDown += DataGridView_CellMouseDown;
                dataGridViewReg.CellMouseDown += DataGridView_CellMouseDown;
                dataGridViewScript.DragOver += DataGridView_DragOver;
                dataGridViewFiles.DragOver += DataGridView_DragOver;
                dataGridViewReg.DragOver += DataGridView_DragOver;
                dataGridViewScript.DragDrop += DataGridView_DragDrop;
                dataGridViewFiles.DragDrop += DataGridView_DragDrop;
                dataGridViewReg.DragDrop += DataGridView_DragDrop;
                dataGridViewScript.DragLeave += DataGridView_DragLeave;
                dataGridViewFiles.DragLeave += DataGridView_DragLeave;
                dataGridViewReg.DragLeave += DataGridView_DragLeave;
                dataGridViewScript.RowPostPaint += DataGridView_RowPostPaint;
                dataGridViewFiles.RowPostPaint += DataGridView_RowPostPaint;
                dataGridViewReg.RowPostPaint += DataGridView_RowPostPaint;
                dataGridViewScript.MouseMove += DataGridView_MouseMove;
                dataGridViewFiles.MouseMove += DataGridView_MouseMove;
                dataGridViewReg.MouseMove += DataGridView_MouseMove;
                // The command-bar setup comes after the drag handlers for each of these three
                // grids.
                InizializzaBarraComandiAutomatica(dataGridViewScript);
                InizializzaBarraComandiAutomatica(dataGridViewFiles);
                InizializzaBarraComandiAutomatica(dataGridViewReg);

                // The second group (Mapping, DrvSet, DrvSubst, Filetype, Printers) gets the same
                // column setup and drag handlers, but no CellContentClick.
                ConfiguraColonneSpostamento(dataGridViewMapping);
                ConfiguraColonneSpostamento(dataGridViewDrvSet);
                ConfiguraColonneSpostamento(dataGridViewDrvSubst);
                ConfiguraColonneSpostamento(dataGridViewFiletype);
                ConfiguraColonneSpostamento(dataGridViewPrinters);
                dataGridViewMapping.AllowDrop = true;
                dataGridViewDrvSet.AllowDrop = true;
                dataGridViewDrvSubst.AllowDrop = true;
                dataGridViewFiletype.AllowDrop = true;
                dataGridViewPrinters.AllowDrop = true;
                // ODBC receives AllowDrop and the drag handlers here, but no call to
                // ConfiguraColonneSpostamento or InizializzaBarraComandiAutomatica appears for it
                // in this constructor.
                dataGridViewODBC.AllowDrop = true;
                dataGridViewMapping.CellMouseDown += DataGridView_CellMouseDown;
                dataGridViewMapping.DragOver += DataGridView_DragOver;
                dataGridViewMapping.DragDrop += DataGridView_DragDrop;
                dataGridViewMapping.DragLeave += DataGridView_DragLeave;
                dataGridViewMapping.RowPostPaint += DataGridView_RowPostPaint;
                dataGridViewMapping.MouseMove += DataGridView_MouseMove;
                dataGridViewDrvSet.CellMouseDown += DataGridView_CellMouseDown;
                dataGridViewDrvSet.DragOver += DataGridView_DragOver;
                dataGridViewDrvSet.DragDrop += DataGridView_DragDrop;
                dataGridViewDrvSet.DragLeave += DataGridView_DragLeave;
                dataGridViewDrvSet.RowPostPaint += DataGridView_RowPostPaint;
                dataGridViewDrvSet.MouseMove += DataGridView_MouseMove;
                dataGridViewDrvSubst.CellMouseDown += DataGridView_CellMouseDown;
                dataGridViewDrvSubst.DragOver += DataGridView_DragOver;
                dataGridViewDrvSubst.DragDrop += DataGridView_DragDrop;
                dataGridViewDrvSubst.DragLeave += DataGridView_DragLeave;
                dataGridViewDrvSubst.RowPostPaint += DataGridView_RowPostPaint;
                dataGridViewDrvSubst.MouseMove += DataGridView_MouseMove;
                dataGridViewFiletype.CellMouseDown += DataGridView_CellMouseDown;
                dataGridViewFiletype.DragOver += DataGridView_DragOver;
                dataGridViewFiletype.DragDrop += DataGridView_DragDrop;
                dataGridViewFiletype.DragLeave += DataGridView_DragLeave;
                dataGridViewFiletype.RowPostPaint += DataGridView_RowPostPaint;
                dataGridViewFiletype.MouseMove += DataGridView_MouseMove;
                dataGridViewPrinters.CellMouseDown += DataGridView_CellMouseDown;
                dataGridViewPrinters.DragOver += DataGridView_DragOver;
                dataGridViewPrinters.DragDrop += DataGridView_DragDrop;
                dataGridViewPrinters.DragLeave += DataGridView_DragLeave;
                dataGridViewPrinters.RowPostPaint += DataGridView_RowPostPaint;
                dataGridViewPrinters.MouseMove += DataGridView_MouseMove;
                dataGridViewODBC.CellMouseDown += DataGridView_CellMouseDown;
                dataGridViewODBC.DragOver += DataGridView_DragOver;
                dataGridViewODBC.DragDrop += DataGridView_DragDrop;
                dataGridViewODBC.DragLeave += DataGridView_DragLeave;
                dataGridViewODBC.RowPostPaint += DataGridView_RowPostPaint;
                dataGridViewODBC.MouseMove += DataGridView_MouseMove;
                // Command bars for the second group; ODBC is not in this list.
                InizializzaBarraComandiAutomatica(dataGridViewMapping);
                InizializzaBarraComandiAutomatica(dataGridViewDrvSet);
                InizializzaBarraComandiAutomatica(dataGridViewDrvSubst);
                InizializzaBarraComandiAutomatica(dataGridViewFiletype);
                InizializzaBarraComandiAutomatica(dataGridViewPrinters);

                // These lambdas keep isResizing true only between the start and end of a user
                // resize.
                this.ResizeBegin += (_, __) => isResizing = true;
                this.ResizeEnd += (_, __) => isResizing = false;

                // Runs last, after LoadMenu has filled treeViewMenu and every grid is wired.
                ConfiguraEConvertiVista(treeViewMenu);


            }
        }
    }
