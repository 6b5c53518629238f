/*
 * Sets up the console window and keeps shared helpers for its status labels and grid cells. The
 * constructor works in a fixed order. It derives folder paths from the whitelabel product name and
 * loads the XML config, stopping early if that fails. It reads domain users and groups into
 * adArrayList, then creates the controls, loads the menu tree and reads the settings file. Last,
 * it wires header checkboxes, select-all handlers and data binding for each settings grid, plus
 * drag-and-drop for three of them. Every status label shows the same message, and a visible red
 * message is how unsaved changes are detected.
 */
using System;
using System.Collections;
using System.IO;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Resources;
using System.Text;
using System.Security;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Collections.Generic;
using Garnelix;

public partial class FormConsole : System.Windows.Forms.Form
{
    bool firtLogonDetection = true;
    public bool ISCONTAINER = true;
    bool runForAdministrators = false;
    /// <summary>
    /// MAPSIZE sets only the initial capacity; the StringBuilder grows past it as text is appended.
    /// </summary>
    System.Text.StringBuilder NewNodeMap = new System.Text.StringBuilder(MAPSIZE);
    bool findLogHistory = false, findPrintDelay = false;
    string configPathDirectory = "";
    /// <summary>
    /// Holds MyObject entries made of a name, the kind "User" or "Group", and a SID string.
    /// getADentries appends to this same list and returns it, so the constructor's assignment keeps
    /// the same instance.
    /// </summary>
    ArrayList adArrayList = new ArrayList();
    /// <summary>
    /// The two choices are added in the constructor in a fixed order: "in group/is user" first,
    /// then "NOT in group/NOT user".
    /// </summary>
    ArrayList comboboxUserGroup = new ArrayList();

    /// <summary>
    /// There is one total per settings grid. Together with the checked counts on the next line,
    /// these belong to the select-all logic that the constructor wires for each grid.
    /// </summary>
    int PrtTotalCheckBoxes = 0, ODBCTotalCheckBoxes = 0, MapTotalCheckBoxes = 0, DrvSetTotalCheckBoxes = 0, DrvSubstTotalCheckBoxes = 0, RegTotalCheckBoxes = 0, ScriptTotalCheckBoxes = 0;
    int PrtTotalCheckedCheckBoxes = 0, ODBCTotalCheckedCheckBoxes = 0, MapTotalCheckedCheckBoxes = 0, DrvSetTotalCheckedCheckBoxes = 0, DrvSubstTotalCheckedCheckBoxes = 0, RegTotalCheckedCheckBoxes = 0, ScriptTotalCheckedCheckBoxes = 0;
    int FiletypeTotalCheckBoxes = 0, FiletypeTotalCheckedCheckBoxes = 0;
    int DefBrowserTotalCheckBoxes = 0, DefBrowserTotalCheckedCheckBoxes = 0;
    /// <summary>
    /// Each xxxAddHeaderCheckBox call must assign its field here, because the constructor
    /// subscribes to KeyUp and MouseClick on it right after the call.
    /// </summary>
    CheckBox PrtHeaderCheckBox = null, ODBCHeaderCheckBox = null, MapHeaderCheckBox = null, DrvSetHeaderCheckBox = null, DrvSubstHeaderCheckBox = null, RegHeaderCheckBox = null, ScriptHeaderCheckBox = null, FiletypeHeaderCheckBox = null, DefBrowserHeaderCheckBox = null;
    bool PrtIsHeaderCheckBoxClicked = false, ODBCIsHeaderCheckBoxClicked = false, MapIsHeaderCheckBoxClicked = false, DrvSetIsHeaderCheckBoxClicked = false, DrvSubstIsHeaderCheckBoxClicked = false, RegIsHeaderCheckBoxClicked = false, ScriptIsHeaderCheckBoxClicked = false, FiletypeIsHeaderCheckBoxClicked = false, DefBrowserIsHeaderCheckBoxClicked = false;

    private int _currentTargetIdOfCurrentAgent = 0;
    /// <summary>
    /// True only between ResizeBegin and ResizeEnd; the lambdas at the end of the constructor set
    /// it.
    /// </summary>
    bool isResizing = false;

    /// <summary>
    /// Keys are compared ordinally and ignoring case, so names that differ only in letter case
    /// reach the same entry.
    /// </summary>
    Dictionary<string, string> sidLookup = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Captures comboBoxConfiguration.SelectedValue at the end of the constructor; the same value
    /// is also stored in the combo's Tag.
    /// </summary>
    object vecchioIdValido = null;
    /// <summary>
    /// -1 is never a valid row index, so both fields start out meaning that no row is involved.
    /// </summary>
    int rowIndexFromMouseDown = -1;
    int _previewDropRowIndex = -1;
    private System.ComponentModel.IContainer components = null;

    public FormConsole()
    {
        // Created first because productName comes from it, and productName feeds every path below.
        wl = new Whitelabel();

        productName = wl.GetProgramName;
        productVersion = wl.GetVersion;
        // Both folders sit under C:\ProgramData\<productName>. For example, a product named "X"
        // gives C:\ProgramData\X\Config and C:\ProgramData\X\Logs.
        configDir = "C:\\ProgramData\\" + productName + "\\Config";
        logDirectory = "C:\\ProgramData\\" + productName + "\\Logs";

        // The profiler.path file is optional. When it exists, its trimmed text becomes installDir;
        // otherwise installDir keeps whatever value it already had.
        string PathToFile = configDir + "\\profiler.path";
        if (File.Exists(PathToFile)) {
            installDir = File.ReadAllText(PathToFile).Trim();
        }

        // Debug logging stays off until the XML config supplies debugEnabled.
        LogWriter = new LogWriter("", logDirectory, logFileName, exeDebugName);
        LogWriter.setDebug(false);

        // ReadXmlComplete fills currentCfg and debugEnabled through ref. On false, the form is
        // disposed and closed and the constructor returns, so no controls are ever created.
        if (!XMLConfigReader.ReadXmlComplete(productName, productVersion, logDirectory, logFileName, LogWriter, configDir, settingsFileName, exeDebugName, agentsFileName, containerFileName, ref currentCfg, ref debugEnabled))
        {
            LogWriter.LogWrite(LogType.Warning, "Config file not loaded");
            Dispose();
            Close();
            return;
        }

        LogWriter.setDebug(debugEnabled);
        util = new Utility(productName, productVersion, configDir, logDirectory, logFileName, LogWriter);

        // The write test targets configDir; the message box uses DefaultDesktopOnly so it shows on
        // the default desktop.
        if (!util.IsDirectoryWritable(configDir))
        {
            System.Windows.Forms.MessageBox.Show("You don't have write access to folder " + configDir + ", application exiting", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
            this.BringToFront();
            chiudiConsole();
        }

        LogWriter.LogWrite("Read AD entries...");
        LogWriter.LogWrite("Loading Users and Groups...");
        // The wait window stays up through the AD read, control creation, menu load and settings
        // read, and is closed only after ReadXmlFile.
        WaitWndFun objWait = new WaitWndFun(LogWriter, wl);
        objWait.Show("Loading...");
        // The AD read runs before InitializeComponent. If it fails, getADentries may ask the user
        // whether to continue with a short fallback list.
        this.adArrayList = getADentries();
        comboboxUserGroup.Add("in group/is user");
        comboboxUserGroup.Add("NOT in group/NOT user");

        readWriteLockFile();
        checkConfigVars();

        // This creates the controls, so every step that touches a control, the icon or the theme
        // must come after it.
        InitializeComponent();
        ProfilerServices.setProgramIcon(LogWriter, wl);
        ProfilerServices.setConsoleAllImages(wl, LogWriter, (Form)this, pictureBoxLogo);
        ThemeModeWinForms.LoadThemeToWinForm(LogWriter, currentCfg.theme, comboBoxTheme, (Form)this);

        this.Text = productName + " console";
        configPathDirectory = configDir;
        LogWriter.LogWrite("Read console custom value - Product name: " + productName + " Version: " + wl.GetVersion + " Copyright: " + wl.GetCopyright);

        setVisibleOfTabPages();
        setAlignHeaderCheckBoxColumnsCenter();
        resetStatus(labelStatus);
        tabConsole.SelectedTab = tabMenu;
        labelStatus.BringToFront();
        resetStatus(labelStatus);

        this.StartPosition = FormStartPosition.CenterScreen;
        this.Focus();

        //-----------
        // menu ini
        //-----------
        LogWriter.LogWrite("----- start treeview");

        // The menu file is backed up before LoadMenu reads it, so the .BAK copy matches the file
        // as it was on disk at startup.
        backupMenuFile();
        // The "Folder" key is registered and the image list attached before LoadMenu fills the
        // tree.
        imageList.Images.Add("Folder", (Image)new ImageConverter().ConvertFrom(Garnelix.Properties.Resources.OpenFolder));
        treeViewMenu.ImageList = imageList;

        LoadMenu();

        // Two context menus are built here: the folder menu has only Rename, and the application
        // menu has Edit and Delete. Only the folder menu is attached, to docNode, in this
        // constructor.
        docMenuFolder = new ContextMenuStrip();
        ToolStripMenuItem folderMenuItem = new ToolStripMenuItem();
        folderMenuItem.Text = "Rename";
        folderMenuItem.Click += new EventHandler(renameFolderLabel_Click);
        docMenuFolder.Items.AddRange(new ToolStripItem[] { folderMenuItem });

        docMenuApplication = new ContextMenuStrip();
        ToolStripMenuItem editMenuItem = new ToolStripMenuItem();
        editMenuItem.Text = "Edit";
        editMenuItem.Click += new EventHandler(editAppLabel_Click);
        ToolStripMenuItem deleteMenuItem = new ToolStripMenuItem();
        deleteMenuItem.Text = "Delete";
        deleteMenuItem.Click += new EventHandler(deleteAppLabel_Click);
        docMenuApplication.Items.AddRange(new ToolStripItem[] { editMenuItem, deleteMenuItem });

        docNode.ContextMenuStrip = docMenuFolder;
        treeViewMenu.ExpandAll();

        LogWriter.LogWrite("----- end treeview");

        //-----------
        // menu fin
        //-----------

        LicenseCheckConsole();

        //-----------
        // SETTINGS
        //-----------
        InitContainer();

        LogWriter.LogWrite("Read XML file...");

        // ReadXmlFile runs after InitContainer, and the wait window closes only once it returns.
        ReadXmlFile();

        objWait.Close();

        // Fill columns share the width left over by the other columns, so these path and name
        // columns widen with the form.
        ColumnPrtPrinter.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
        ColumnMapPath.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
        columnDrvSetGroup.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
        columnDrvSubstPath.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
        columnRegFile.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
        columnScriptFile.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
        ColumnFiletypeCommand.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;

        //-------------------------------------------------------------------------------------
        // Printers
        //-------------------------------------------------------------------------------------
        PrtAddHeaderCheckBox();
        // Each grid section follows the same order: create the header checkbox, hook its KeyUp and
        // MouseClick, hook CellValueChanged, CurrentCellDirtyStateChanged and CellPainting on the
        // grid, then bind the data. The same order repeats for ODBC, Mapping, DriveSet,
        // DriveSubst, Registry, Script and Filetype.
        PrtHeaderCheckBox.KeyUp += new KeyEventHandler(PrtHeaderCheckBox_KeyUp);
        PrtHeaderCheckBox.MouseClick += new MouseEventHandler(PrtHeaderCheckBox_MouseClick);
        dataGridViewPrinters.CellValueChanged += new DataGridViewCellEventHandler(PrtSelectAll_CellValueChanged);
        dataGridViewPrinters.CurrentCellDirtyStateChanged += new EventHandler(PrtSelectAll_CurrentCellDirtyStateChanged);
        dataGridViewPrinters.CellPainting += new DataGridViewCellPaintingEventHandler(PrtSelectAll_CellPainting);
        PrtBindGridView();
        //-------------------------------------------------------------------------------------
        // ODBC
        //-------------------------------------------------------------------------------------
        ODBCAddHeaderCheckBox();
        ODBCHeaderCheckBox.KeyUp += new KeyEventHandler(ODBCHeaderCheckBox_KeyUp);
        ODBCHeaderCheckBox.MouseClick += new MouseEventHandler(ODBCHeaderCheckBox_MouseClick);
        dataGridViewODBC.CellValueChanged += new DataGridViewCellEventHandler(ODBCSelectAll_CellValueChanged);
        dataGridViewODBC.CurrentCellDirtyStateChanged += new EventHandler(ODBCSelectAll_CurrentCellDirtyStateChanged);
        dataGridViewODBC.CellPainting += new DataGridViewCellPaintingEventHandler(ODBCSelectAll_CellPainting);
        ODBCBindGridView();
        //-------------------------------------------------------------------------------------
        // Mapping
        //-------------------------------------------------------------------------------------
        MapAddHeaderCheckBox();
        MapHeaderCheckBox.KeyUp += new KeyEventHandler(MapHeaderCheckBox_KeyUp);
        MapHeaderCheckBox.MouseClick += new MouseEventHandler(MapHeaderCheckBox_MouseClick);
        dataGridViewMapping.CellValueChanged += new DataGridViewCellEventHandler(MapSelectAll_CellValueChanged);
        dataGridViewMapping.CurrentCellDirtyStateChanged += new EventHandler(MapSelectAll_CurrentCellDirtyStateChanged);
        dataGridViewMapping.CellPainting += new DataGridViewCellPaintingEventHandler(MapSelectAll_CellPainting);
        MapBindGridView();
        //-------------------------------------------------------------------------------------
        // DriveSet
        //-------------------------------------------------------------------------------------
        DrvSetAddHeaderCheckBox();
        DrvSetHeaderCheckBox.KeyUp += new KeyEventHandler(DrvSetHeaderCheckBox_KeyUp);
        DrvSetHeaderCheckBox.MouseClick += new MouseEventHandler(DrvSetHeaderCheckBox_MouseClick);
        dataGridViewDrvSet.CellValueChanged += new DataGridViewCellEventHandler(DrvSetSelectAll_CellValueChanged);
        dataGridViewDrvSet.CurrentCellDirtyStateChanged += new EventHandler(DrvSetSelectAll_CurrentCellDirtyStateChanged);
        dataGridViewDrvSet.CellPainting += new DataGridViewCellPaintingEventHandler(DrvSetSelectAll_CellPainting);
        DrvSetBindGridView();
        //-------------------------------------------------------------------------------------
        // DriveSubst
        //-------------------------------------------------------------------------------------
        DrvSubstAddHeaderCheckBox();
        DrvSubstHeaderCheckBox.KeyUp += new KeyEventHandler(DrvSubstHeaderCheckBox_KeyUp);
        DrvSubstHeaderCheckBox.MouseClick += new MouseEventHandler(DrvSubstHeaderCheckBox_MouseClick);
        dataGridViewDrvSubst.CellValueChanged += new DataGridViewCellEventHandler(DrvSubstSelectAll_CellValueChanged);
        dataGridViewDrvSubst.CurrentCellDirtyStateChanged += new EventHandler(DrvSubstSelectAll_CurrentCellDirtyStateChanged);
        dataGridViewDrvSubst.CellPainting += new DataGridViewCellPaintingEventHandler(DrvSubstSelectAll_CellPainting);
        DrvSubstBindGridView();
        //-------------------------------------------------------------------------------------
        // Registry
        //-------------------------------------------------------------------------------------
        RegAddHeaderCheckBox();
        RegHeaderCheckBox.KeyUp += new KeyEventHandler(RegHeaderCheckBox_KeyUp);
        RegHeaderCheckBox.MouseClick += new MouseEventHandler(RegHeaderCheckBox_MouseClick);
        dataGridViewReg.CellValueChanged += new DataGridViewCellEventHandler(RegSelectAll_CellValueChanged);
        dataGridViewReg.CurrentCellDirtyStateChanged += new EventHandler(RegSelectAll_CurrentCellDirtyStateChanged);
        dataGridViewReg.CellPainting += new DataGridViewCellPaintingEventHandler(RegSelectAll_CellPainting);
        RegBindGridView();
        //-------------------------------------------------------------------------------------
        // Script
        //-------------------------------------------------------------------------------------
        ScriptAddHeaderCheckBox();
        ScriptHeaderCheckBox.KeyUp += new KeyEventHandler(ScriptHeaderCheckBox_KeyUp);
        ScriptHeaderCheckBox.MouseClick += new MouseEventHandler(ScriptHeaderCheckBox_MouseClick);
        dataGridViewScript.CellValueChanged += new DataGridViewCellEventHandler(ScriptSelectAll_CellValueChanged);
        dataGridViewScript.CurrentCellDirtyStateChanged += new EventHandler(ScriptSelectAll_CurrentCellDirtyStateChanged);
        dataGridViewScript.CellPainting += new DataGridViewCellPaintingEventHandler(ScriptSelectAll_CellPainting);
        ScriptBindGridView();
        //-------------------------------------------------------------------------------------
        // Filetype
        //-------------------------------------------------------------------------------------
        FiletypeAddHeaderCheckBox();
        FiletypeHeaderCheckBox.KeyUp += new KeyEventHandler(FiletypeHeaderCheckBox_KeyUp);
        FiletypeHeaderCheckBox.MouseClick += new MouseEventHandler(FiletypeHeaderCheckBox_MouseClick);
        dataGridViewFiletype.CellValueChanged += new DataGridViewCellEventHandler(FiletypeSelectAll_CellValueChanged);
        dataGridViewFiletype.CurrentCellDirtyStateChanged += new EventHandler(FiletypeSelectAll_CurrentCellDirtyStateChanged);
        dataGridViewFiletype.CellPainting += new DataGridViewCellPaintingEventHandler(FiletypeSelectAll_CellPainting);
        FiletypeBindGridView();
        //-------------------------------------------------------------------------------------

        this.buttonHelp.Height = 24;

        // The form is shown from inside its own constructor, before the remaining grid setup below
        // has run.
        ShowToFront(this);

        // With EditOnEnter, a cell enters edit mode as soon as it gets focus, so one click is
        // enough to start changing a checkbox or text cell.
        dataGridViewPrinters.EditMode = DataGridViewEditMode.EditOnEnter;
        dataGridViewODBC.EditMode = DataGridViewEditMode.EditOnEnter;
        dataGridViewMapping.EditMode = DataGridViewEditMode.EditOnEnter;
        dataGridViewDrvSet.EditMode = DataGridViewEditMode.EditOnEnter;
        dataGridViewDrvSubst.EditMode = DataGridViewEditMode.EditOnEnter;
        dataGridViewReg.EditMode = DataGridViewEditMode.EditOnEnter;
        dataGridViewScript.EditMode = DataGridViewEditMode.EditOnEnter;
        dataGridViewFiletype.EditMode = DataGridViewEditMode.EditOnEnter;
        dataGridViewFiles.EditMode = DataGridViewEditMode.EditOnEnter;
        // The SID dictionary is prepared before the nine grids get their shared CellFormatting
        // handler.
        PrepareSidDictionary();
        // All nine grids share one CellFormatting handler, dataGridView_CellFormatting.
        DataGridView[] dgvArray = new DataGridView[] { dataGridViewDrvSet, dataGridViewDrvSubst, dataGridViewFiles, dataGridViewFiletype, dataGridViewMapping, dataGridViewODBC, dataGridViewPrinters, dataGridViewReg, dataGridViewScript };
        foreach (DataGridView dgv in dgvArray) {
            dgv.CellFormatting += new DataGridViewCellFormattingEventHandler(this.dataGridView_CellFormatting);
        }

        RiempiGroupConfigurations();
        // This is called only after every grid is bound and the configurations are filled.
        // resetStatus(null) then clears all status labels and calls EnableControls on the form.
        GestisciEventiModifiche(this, true);
        resetStatus(null);

        // The combo box was filled by RiempiGroupConfigurations just above, so SelectedValue
        // reflects the loaded configurations.
        vecchioIdValido = comboBoxConfiguration.SelectedValue;
        comboBoxConfiguration.Tag = comboBoxConfiguration.SelectedValue;

        // Only the script, files and registry grids get end-edit handling, column setup, click,
        // drag-and-drop, row painting, mouse-move handlers and the automatic command bar.
        dataGridViewScript.CellEndEdit += new DataGridViewCellEventHandler(dataGridView_CellEndEdit);
        dataGridViewFiles.CellEndEdit += new DataGridViewCellEventHandler(dataGridView_CellEndEdit);
        dataGridViewReg.CellEndEdit += new DataGridViewCellEventHandler(dataGridView_CellEndEdit);

        ConfiguraColonneSpostamento(dataGridViewScript);
        ConfiguraColonneSpostamento(dataGridViewFiles);
        ConfiguraColonneSpostamento(dataGridViewReg);

        // AllowDrop must be true for the DragOver and DragDrop handlers below to be raised.
        dataGridViewScript.AllowDrop = true;
        dataGridViewFiles.AllowDrop = true;
        dataGridViewReg.AllowDrop = true;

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

        InizializzaBarraComandiAutomatica(dataGridViewScript);
        InizializzaBarraComandiAutomatica(dataGridViewFiles);
        InizializzaBarraComandiAutomatica(dataGridViewReg);

        this.ResizeBegin += (s, e) => isResizing = true;
        this.ResizeEnd += (s, e) => isResizing = false;
    }
    /// <summary>
    /// Copies the menu file to the same path with ".BAK" appended. An existing .BAK is deleted
    /// first, because File.Copy without overwrite throws when the target exists; if that delete
    /// fails, the copy throws as well, and both errors are logged and shown. A missing menu file
    /// also makes Copy throw, and that is reported in dark red on the status labels.
    /// </summary>
    private void backupMenuFile()
    {
        string filemenuFileName = configDir + "\\" + menuFileName;

        if (File.Exists(filemenuFileName + ".BAK"))
        {
            try
            {
                File.Delete(filemenuFileName + ".BAK");
                LogWriter.LogWrite("Save menu: create BAK file");
            }
            catch (Exception ex)
            {
                LogWriter.LogWrite(LogType.Error, "unable to delete BAK menu file: " + filemenuFileName.ToString() + ".BAK " + ex.Message);
                setStatus("Unable to delete BAK menu file: " + filemenuFileName.ToString() + ".BAK " + ex.Message, Color.DarkRed, labelStatus);
            }
        }

        try
        {
            File.Copy(filemenuFileName, filemenuFileName + ".BAK");
        }
        catch (Exception ex)
        {
            LogWriter.LogWrite(LogType.Error, "unable to rename menu file: " + filemenuFileName + " " + ex.Message);
            setStatus("Unable to rename menu file: " + filemenuFileName + " " + ex.Message, Color.DarkRed, labelStatus);
        }
    }

    #region FUNZIONI
    /// <summary>
    /// TopMost is set to true while the form is shown and activated, then set back to false. The
    /// window comes to the front but does not stay above other windows afterwards.
    /// </summary>
    public static void ShowToFront(Form form)
    {
        form.TopMost = true;
        form.Show();
        form.WindowState = FormWindowState.Normal;
        form.BringToFront();
        form.TopLevel = true;
        form.Focus();
        form.TopMost = false;
    }

    /// <summary>
    /// Queries the domain for all users, then all groups, appending each to adArrayList, so users
    /// always come before groups in the list. Any exception in either query jumps to the catch
    /// block, and entries already added stay in the list.
    /// </summary>
    private ArrayList getADentries()
    {
        try {
            using (var context = new PrincipalContext(ContextType.Domain))
            {
                using (var searcher = new PrincipalSearcher(new UserPrincipal(context)))
                {
                    foreach (var result in searcher.FindAll())
                    {
                        // The underlying DirectoryEntry supplies the raw objectSid.
                        // ObjectToByteArray returns null unless the value is a byte[], so such
                        // users are skipped and not added.
                        DirectoryEntry de = result.GetUnderlyingObject() as DirectoryEntry;
                        byte[] byteSid = ObjectToByteArray(de.Properties["objectSid"].Value);
                        if (byteSid != null)
                        {
                            // SecurityIdentifier parses the binary SID starting at offset 0, and
                            // ToString gives the textual S-1-… form.
                            string sid = new System.Security.Principal.SecurityIdentifier(byteSid, 0).ToString();
                            adArrayList.Add(new MyObject(de.Properties["samAccountName"].Value.ToString(), "User", sid));
                        }
                    }
                }
            }

            using (PrincipalContext ctx = new PrincipalContext(ContextType.Domain))
            using (GroupPrincipal group = new GroupPrincipal(ctx))
            using (PrincipalSearcher search = new PrincipalSearcher(group))
            using (var groupResults = search.FindAll())
            foreach (var result in groupResults)
            {
                // For groups, Principal.Sid is used first, and objectSid bytes are read only when
                // it is missing. If both are absent, sid stays null or empty, but the group is
                // still added.
                string sid = result.Sid?.Value;
                if (string.IsNullOrEmpty(sid))
                {
                    DirectoryEntry de = result.GetUnderlyingObject() as DirectoryEntry;
                    if (de.Properties.Contains("objectSid"))
                    {
                        byte[] byteSid = (byte[])de.Properties["objectSid"].Value;
                        sid = new System.Security.Principal.SecurityIdentifier(byteSid, 0).ToString();
                    }
                }

                adArrayList.Add(new MyObject(result.SamAccountName, "Group", sid));
            }

            LogWriter.LogWrite("Loading completed!");

            return adArrayList;
        } catch (Exception ex) {
            // The user chooses whether to go on. Yes appends five built-in groups with their
            // well-known SIDs. No calls chiudiConsole, and the list is still returned either way.
            LogWriter.LogWrite(LogType.Error, "Error reading AD entries: " + ex.Message);
            DialogResult result = MessageBox.Show("Error reading AD entries: " + ex.Message + "\nConsole is usable in a limited way, do you still want to proceed?", "Confirm", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
            if (result == DialogResult.Yes)
            {
                adArrayList.Add(new MyObject("Administrators", "Group", "S-1-5-32-544"));
                adArrayList.Add(new MyObject("Users", "Group", "S-1-5-32-545"));
                adArrayList.Add(new MyObject("Guests", "Group", "S-1-5-32-546"));
                adArrayList.Add(new MyObject("Everyone", "Group", "S-1-1-0"));
                adArrayList.Add(new MyObject("Authenticated Users", "Group", "S-1-5-11"));
            }
            else {
                this.BringToFront();
                chiudiConsole();
            }
            return adArrayList;
        }
    }

    /// <summary>
    /// Performs no conversion: it returns the object itself only when it already is a byte[], and
    /// null for null or any other type.
    /// </summary>
    public byte[] ObjectToByteArray(object obj)
    {
        if (obj == null)
            return null;

        byte[] byteArray = obj as byte[];
        if (byteArray != null) {
            return byteArray;
        }

        return null;
    }

    /// <summary>
    /// Builds the list of eleven status labels once, on first use. A label that is still null at
    /// that moment stays null in the cached list.
    /// </summary>
    private void InizializzaListaLabel()
    {
        if (statusLabels == null) {
            statusLabels = new System.Collections.Generic.List<Label>
            {
                labelStatus,
                labelStatusPrinters,
                labelStatusODBC,
                labelStatusMapping,
                labelStatusDrvSet,
                labelStatusDrvSubst,
                labelStatusReg,
                labelStatusScript,
                labelStatusFiletype,
                labelStatusFiles,
                labelStatusSettings
            };
        }
    }

    /// <summary>
    /// Writes the same text and color to every label, skipping nulls. Refresh repaints each label
    /// at once, so the message appears even while the UI thread is still busy with long work.
    /// </summary>
    private void setGlobalStatus(string message, System.Drawing.Color color)
    {
        InizializzaListaLabel();

        foreach (Label lbl in statusLabels)
        {
            if (lbl == null) continue;

            lbl.Text = message;
            lbl.ForeColor = color;
            lbl.Visible = true;
            lbl.BringToFront();
            lbl.Refresh();
        }
    }

    /// <summary>
    /// Routes to setGlobalStatus, so the message appears on every tab's label, not only on the one
    /// passed in.
    /// </summary>
    private void setStatus(string s, Color c, Label labelTab)
    {
        setGlobalStatus(s, c);
    }

    /// <summary>
    /// Empties and hides every label in the shared list.
    /// </summary>
    private void resetAllStatus()
    {
       InizializzaListaLabel();

       foreach (Label lbl in statusLabels)
       {
           lbl.Text = "";
           lbl.Visible = false;
           lbl.Refresh();
       }
    }

    /// <summary>
    /// Clears all status labels and re-enables controls across the whole form with
    /// EnableControls(this); the label argument does not limit this to one label.
    /// </summary>
    private void resetStatus(Label label)
    {
        resetAllStatus();
        EnableControls(this);
    }


    /// <summary>
    /// Returns true as soon as any visible label has non-empty text whose ForeColor equals
    /// Color.Red. Color equality also compares how the color was made, so DarkRed messages such as
    /// those from backupMenuFile do not count, and neither does an ARGB-built red.
    /// </summary>
    private bool CiSonoModificheNonSalvate()
    {
        InizializzaListaLabel();

        foreach (Label lbl in statusLabels)
        {
            if (lbl.Visible &&
                !string.IsNullOrEmpty(lbl.Text) &&
                lbl.ForeColor == System.Drawing.Color.Red)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// A cell counts as empty when its value is null or DBNull or its text has zero length. Whitespace is
    /// not trimmed here, unlike getCellValue, so "  " counts as non-empty.
    /// </summary>
    private bool cellIsEmpty(DataGridViewCell c)
    {
        try
        {
            if (c.Value == null || c.Value == System.DBNull.Value) return true;
            if (c.Value.ToString().Length == 0) return true;
            return false;
        }
        catch
        {
            // If reading the cell throws, the error is logged and the cell is treated as
            // non-empty.
            LogWriter.LogWrite(LogType.Error, "Error on check cell value of " + c.DataGridView.Name);
            return false;
        }
    }

    /// <summary>
    /// Returns "" for null, DBNull or whitespace-only values, so "  " gives "". Text in other
    /// columns is returned untrimmed.
    /// </summary>
    private string getCellValue(DataGridViewCell c)
    {
        try
        {
            if (c.Value == null || c.Value == System.DBNull.Value) return "";

            string val = c.Value.ToString();
            if (string.IsNullOrWhiteSpace(val)) return "";

            // Controlla se è la colonna USER/GROUP
            if (c.OwningColumn.HeaderText.ToUpper().Contains("USER/GROUP"))
            {
                return GetSidFromSamName(val);
            }

            return val;
        }
        catch (Exception)
        {
            // On an exception, it logs the grid name and returns "", the same as for an empty
            // cell.
            LogWriter.LogWrite(LogType.Error, "Error on check cell value of " + c.DataGridView.Name);
            return "";
        }
    }

    #endregion

}
