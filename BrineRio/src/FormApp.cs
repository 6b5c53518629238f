/*
 * Edits one application entry for a menu list and hands the result back through ReturnName. The
 * second constructor copies the caller's AppModel into app and fills the controls from it. The
 * browse buttons and the icon picker change app and the controls as they go. buttonAppOk_Click
 * then reads every control back into app. The permission is shown as DOMAIN\name, translated from
 * a stored SID, and turned back into a SID through FormConsole.nameToSidLookup when the name is
 * found there. The static fields are shared by all instances, and each construction overwrites
 * them.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Diagnostics;
using System.DirectoryServices.AccountManagement;
using System.DirectoryServices.ActiveDirectory;
using System.DirectoryServices;
using System.Security.Principal;

/// <summary>
/// Dialog that edits a copy of one AppModel; on Ok the edited copy is handed back through
/// ReturnName and DialogResult is OK, on Cancel DialogResult is Cancel and ReturnName stays null.
/// </summary>
public class FormApp : Form
{
    /// <summary>
    /// Static, so every construction replaces these for all open instances; they come from the
    /// Whitelabel passed to the constructor.
    /// </summary>
    static string productName = "";
    static string productVersion = "";

    /// <summary>
    /// Created once in InitializeComponent and reused by every pickerDialog call, so its FileName
    /// and IconIndex carry over to the next pick when the command box does not name an existing
    /// file.
    /// </summary>
    private IconPickerDialog iconPickerDialog;
    /// <summary>
    /// Assigned only in buttonAppOk_Click, and then to the same object held in app.
    /// </summary>
    public AppModel ReturnName{ get; set; }
    /// <summary>
    /// Static and replaced by the constructor argument, so all instances log through the writer
    /// passed most recently.
    /// </summary>
    public static LogWriter LogWriter = new LogWriter();
    /// <summary>
    /// Stays a blank AppModel when the first constructor is used; the second constructor replaces
    /// it with a field-by-field copy.
    /// </summary>
    AppModel app = new AppModel();
    ArrayList arrayList = new ArrayList();
    /// <summary>
    /// Both lists are the caller's own references: menuArrayList is also bound as the combo's
    /// DataSource, and adArrayList is passed to AdSearchForm.
    /// </summary>
    ArrayList menuArrayList = new ArrayList();
    ArrayList adArrayList = new ArrayList();
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.Button buttonAppCmdBrowse;
    private System.Windows.Forms.TextBox textBoxAppName;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.Label label4;
    private System.Windows.Forms.Label label5;
    private System.Windows.Forms.TextBox textBoxAppDir;
    private System.Windows.Forms.TextBox textBoxAppCmd;
    private System.Windows.Forms.TextBox textBoxAppDesc;
    private System.Windows.Forms.Button buttonAppDirBrowse;
    private System.Windows.Forms.PictureBox pictureBoxAppIcon;
    private System.Windows.Forms.Button buttonAppIconBrowse;
    private System.Windows.Forms.Button buttonAppOk;
    private System.Windows.Forms.Button buttonAppCancel;
    private System.Windows.Forms.Button buttonAppOpenFileLoc;
    private System.Windows.Forms.Label label6;
    private System.Windows.Forms.TextBox textBoxAppParam;
    private System.Windows.Forms.Label label7;
    private System.Windows.Forms.TextBox textBoxAppPermission;
    private System.Windows.Forms.Button buttonAppPermissionBrowse;
    private System.Windows.Forms.CheckBox checkBoxAppPermissionNot;
    private System.Windows.Forms.CheckBox checkBoxAppEnable;
    private System.Windows.Forms.Label label8;
    private System.Windows.Forms.Label label9;
    private System.Windows.Forms.CheckBox checkBoxAppDskShortcut;
    private System.Windows.Forms.ComboBox comboBoxMenuPosition;
    private System.Windows.Forms.Label label10;
    private System.Windows.Forms.CheckBox checkBoxDskOnce;
    private System.Windows.Forms.Button buttonAppIconReset;
    private System.ComponentModel.IContainer components = null;
    public static Whitelabel wlRef = new Whitelabel();
    private static Utility util = null;
    /// <summary>
    /// Folder of the last executable picked in this instance; buttonAppCmdBrowse_Click opens its
    /// file dialog there next time.
    /// </summary>
    string lastDirPath = "";
    /// <summary>
    /// Assigned only by the first constructor, so AdSearchForm receives the theme from whichever
    /// construction last used that constructor.
    /// </summary>
    public static string _configTheme = "";

    /// <summary>
    /// Opens a blank dialog with no menu list bound. InitializeComponent must run first, because
    /// the icon and theme calls work on the controls it creates.
    /// </summary>
    public FormApp(LogWriter _LogWriter, Whitelabel wl, Utility utilRef, string configTheme)
    {
        productName = wl.GetProgramName;
        productVersion = wl.GetVersion;
        LogWriter = _LogWriter;
        wlRef = wl;
        util = utilRef;
        InitializeComponent();

        ProfilerServices.setProgramIcon(LogWriter, wl);
        ProfilerServices.setConsoleAllImages(wl, LogWriter, this, null);
        ThemeModeWinForms.LoadThemeToWinForm(LogWriter, configTheme, null, this);
        _configTheme = configTheme;
    }

    /// <summary>
    /// Any exception in here is logged and swallowed, so the form can still open with only some
    /// controls filled.
    /// </summary>
    public FormApp(AppModel a, ArrayList ml, ArrayList adl, LogWriter _LogWriter, Whitelabel wl, Utility utilRef, string configTheme)
    {
        try
        {
            productName = wl.GetProgramName;
            productVersion = wl.GetVersion;
            LogWriter = _LogWriter;
            wlRef = wl;
            util = utilRef;
            InitializeComponent();

            ProfilerServices.setProgramIcon(LogWriter, wl);
            ProfilerServices.setConsoleAllImages(wl, LogWriter, this, null);
            ThemeModeWinForms.LoadThemeToWinForm(LogWriter, configTheme, null, this);

            menuArrayList = ml;
            adArrayList = adl;
            // A copy: browsing changes the model before Ok, and Cancel must leave the caller's as it was.
            app = new AppModel(a.isApp, a.menuPath, a.appID, a.Name, a.Enable, a.DesktopShortcut, a.DesktopShortcutOnce, a.Description, a.CommandLine, a.WorkingDir, a.Parameters, a.Img, a.Permission, a.NotPermission) { Ico = a.Ico, Icons = a.Icons };
            this.Text = "Application - " + app.Name;
            LogWriter.LogWrite("AppEditForm. edit '" + app.Name + "' id: '" + app.appID.ToString() + "'");

            textBoxAppName.Text = app.Name;
            checkBoxAppEnable.Checked = app.Enable;
            checkBoxAppDskShortcut.Checked = app.DesktopShortcut;
            checkBoxDskOnce.Checked = app.DesktopShortcutOnce;
            textBoxAppDesc.Text = app.Description;
            textBoxAppCmd.Text = app.CommandLine;
            textBoxAppDir.Text = app.WorkingDir;
            textBoxAppParam.Text = app.Parameters;
            pictureBoxAppIcon.Image = app.Img;

            LogWriter.LogWrite("AppEditForm. textBoxAppPermission.Text '" + app.Permission + "'");
            // Permission holds a SID string. It is shown translated; when translation fails,
            // GetDomainAndSamNameFromSid hands the text back unchanged and the raw value is shown.
            if (app.Permission != null)
            {
                textBoxAppPermission.Text = GetDomainAndSamNameFromSid(app.Permission);
            }
            checkBoxAppPermissionNot.Checked = app.NotPermission;

            try
            {
                // SelectedItem is set after DataSource so that it is matched against the bound
                // menu list; a failure here is logged without abandoning the rest of the setup.
                comboBoxMenuPosition.DataSource = ml;
                comboBoxMenuPosition.SelectedItem = app.menuPath;
            }
            catch (Exception ex)
            {
                LogWriter.LogWrite(LogType.Error, "MenuList: unable to detect the folder for selected application: " + ex.ToString());
            }
        }
        catch (Exception ex)
        {
            LogWriter.LogWrite(LogType.Error, "MenuList: error on initializing FormApp: " + ex.ToString());
        }
    }

    /// <summary>
    /// Copies the model back into the controls, but writes Permission as stored, without SID
    /// translation, and does not touch checkBoxDskOnce.
    /// </summary>
    private void refreshForm()
    {
        textBoxAppName.Text = app.Name;
        checkBoxAppEnable.Checked = app.Enable;
        checkBoxAppDskShortcut.Checked = app.DesktopShortcut;
        textBoxAppDesc.Text = app.Description;
        textBoxAppCmd.Text = app.CommandLine;
        textBoxAppDir.Text = app.WorkingDir;
        textBoxAppParam.Text = app.Parameters;
        pictureBoxAppIcon.Image = app.Img;
        textBoxAppPermission.Text = app.Permission;
        checkBoxAppPermissionNot.Checked = app.NotPermission;
    }

    /// <summary>
    /// With no earlier pick, the dialog starts in the all-users Start Menu Programs folder. An
    /// accepted file sets CommandLine and WorkingDir, sets Name, and then opens the icon picker on
    /// that file.
    /// </summary>
    private void buttonAppCmdBrowse_Click(object sender, EventArgs e)
    {
        string InitialDirFolder = "";
        if (lastDirPath.Trim() != "")
        {
            InitialDirFolder = lastDirPath.Trim();
        }
        else
        {
            InitialDirFolder = @"C:\ProgramData\Microsoft\Windows\Start Menu\Programs";
        }
        LogWriter.LogWrite("InitialDirFolder: " + InitialDirFolder);
        OpenFileDialog openFileDialogApp = new OpenFileDialog()
        {
            InitialDirectory = InitialDirFolder,
            FileName = "Select an executable file",
            Filter = "Executable (*.exe;*.bat;*.cmd)|*.exe;*.bat;*.cmd|All files(*.*) | *.* ",
            Title = "Open executable file",
            Multiselect = false
        };

        try
        {
            if (openFileDialogApp.ShowDialog() == DialogResult.OK)
            {
                LogWriter.LogWrite("App: Selected executable: " + openFileDialogApp.FileName);
                app.CommandLine = openFileDialogApp.FileName;
                LogWriter.LogWrite("App: Stored executable: " + app.CommandLine);
                textBoxAppCmd.Text = app.CommandLine;

                textBoxAppDir.Text = System.IO.Path.GetDirectoryName(openFileDialogApp.FileName);
                app.WorkingDir = textBoxAppDir.Text;
                lastDirPath = textBoxAppDir.Text;
                LogWriter.LogWrite("App: Stored working dir: " + app.WorkingDir);

                // Keeps everything before the first dot of the full path, so C:\Tools\run.exe
                // gives C:\Tools\run and C:\My.Tools\run.exe gives C:\My. textBoxAppName is not
                // updated, and buttonAppOk_Click later copies that box over app.Name.
                string[] appName = openFileDialogApp.FileName.Split('.');
                app.Name = appName[0];

                try
                {
                    // Icon failures are logged on their own, so the chosen command and working
                    // directory stand.
                    pickerDialog();
                }
                catch
                {
                    LogWriter.LogWrite(LogType.Error, "App: Unable to set icon from " + textBoxAppCmd.Text);
                }
            }
        }
        catch (Exception x)
        {
            LogWriter.LogWrite("App: error " + x.ToString());
        }
    }

    #region buttonAppDirBrowse_Click

    /// <summary>
    /// Only an accepted, non-blank folder updates WorkingDir and the text box; lastDirPath is left
    /// as it was.
    /// </summary>
    private void buttonAppDirBrowse_Click(object sender, EventArgs e)
    {
        using (FolderBrowserDialog dlgBrowserFolder = new FolderBrowserDialog())
        {
            DialogResult result = dlgBrowserFolder.ShowDialog();

            if (result == DialogResult.OK && !string.IsNullOrWhiteSpace(dlgBrowserFolder.SelectedPath))
            {
                app.WorkingDir = dlgBrowserFolder.SelectedPath;
                textBoxAppDir.Text = dlgBrowserFolder.SelectedPath;
            }
        }
    }

    #endregion

    private void buttonAppIconBrowse_Click(object sender, EventArgs e)
    {
        pickerDialog();
    }

    #region "pickerDialog()"
    /// <summary>
    /// Preloads the picker with the command file when it exists. On OK, an .ico file is loaded
    /// whole, and any other file has the chosen icon index extracted. Both are split into single
    /// images and passed to setIconsProc. Cancel still redraws the picture box from app.Img.
    /// </summary>
    public void pickerDialog()
    {
        try
        {

            if (textBoxAppCmd.Text.Trim() != "")
            {
                // File.Exists gets the raw text, so a quoted path or one followed by arguments
                // fails here and the picker keeps its previous file.
                if (File.Exists(textBoxAppCmd.Text))
                {
                    iconPickerDialog.FileName = textBoxAppCmd.Text;
                    iconPickerDialog.IconIndex = 0;
                }
            }

            DialogResult dialogResult = iconPickerDialog.ShowDialog(this);

            if (dialogResult == DialogResult.OK)
            {
                try
                {
                    string fileName = iconPickerDialog.FileName;
                    int iconIndex = iconPickerDialog.IconIndex;

                    if (Path.GetExtension(iconPickerDialog.FileName).ToLower() == ".ico")
                    {
                        Icon icon = new Icon(iconPickerDialog.FileName);
                        Icon[] splitIcons = TsudaKageyu.IconUtil.Split(icon);

                        setIconsProc(icon, splitIcons);
                    }
                    else
                    {
                        LogWriter.LogWrite("Icon picker dialog loading from fileName -> " + fileName + "   Index -> " + iconIndex.ToString());

                        TsudaKageyu.IconExtractor ie = new TsudaKageyu.IconExtractor(fileName);
                        Icon icon = ie.GetIcon(iconIndex);
                        Icon[] splitIcons = TsudaKageyu.IconUtil.Split(icon);
                        setIconsProc(icon, splitIcons);
                    }
                }
                catch (Exception ex)
                {
                    LogWriter.LogWrite(LogType.Error, ex.Message);
                    // A failed load returns before the picture box is redrawn, leaving the earlier
                    // icon on screen.
                    return;
                }
            }

            pictureBoxAppIcon.Image = app.Img;
            this.Refresh();
        }
        catch (Exception ex)
        {
            LogWriter.LogWrite(LogType.Error, "BrowseIcon. " + ex.ToString());
        }
    }

    /// <summary>
    /// Takes ownership of icon and of every entry in splitIcons and disposes them all; the form
    /// icon, app.Icons and app.Ico receive copies. The bitmap in app.Img is a separate copy.
    /// </summary>
    public void setIconsProc(Icon icon, Icon[] splitIcons)
    {
        this.Icon = (Icon)icon.Clone();
        icon.Dispose();
        // Cloned because the loop below disposes every entry of splitIcons.
        app.Icons = splitIcons.Select(i => (Icon)i.Clone()).ToArray();

        // Later matches overwrite earlier ones: for split sizes 16, 32, 48 in that order, Ico
        // comes from the 32 entry and Img from the 48 entry. With no 32 or 48 entry, Ico and Img
        // keep their previous values.
        foreach (Icon icon2 in splitIcons)
        {
            Size size = icon2.Size;
            if ((size.Width == 32) && (size.Height == 32))
            {
                LogWriter.LogWrite("BrowseIcon. find icon " + size.Width.ToString() + "x" + size.Height.ToString() + " pixel");
                app.Ico = (Icon)icon2.Clone();
            }

            if ((size.Width == 32) && (size.Height == 32))
            {
                LogWriter.LogWrite("BrowseIcon. find icon 32x32 pixel");
                int bitCount = TsudaKageyu.IconUtil.GetBitCount(icon2);
                app.Img = TsudaKageyu.IconUtil.ToBitmap(icon2);
            }

            if ((size.Width == 48) && (size.Height == 48))
            {
                LogWriter.LogWrite("BrowseIcon. find icon 48x48 pixel");
                int bitCount = TsudaKageyu.IconUtil.GetBitCount(icon2);
                app.Img = TsudaKageyu.IconUtil.ToBitmap(icon2);
            }

            icon2.Dispose();
        }
    }


    #endregion

    #region Remove doublequotes

    /// <summary>
    /// Null and empty are returned as given. Every leading and trailing quote is stripped and inner
    /// quotes are kept, so "C:\a b\x.exe" becomes C:\a b\x.exe.
    /// </summary>
    private string clearDoubleQuotes(string s)
    {
        if (s == null || s == "")
        {
            return s;
        }

        try
        {
            string newS = s;

            if (newS.StartsWith("\""))
            {
                newS = newS.TrimStart(new char[] { '"' });
            }

            if (newS.EndsWith("\""))
            {
                newS = newS.TrimEnd(new char[] { '"' });
            }

            return newS;
        }
        catch
        {
            return s;
        }
    }

    #endregion

    #region "textBoxAppCmd_Leave"

    /// <summary>
    /// Fills the working directory only while it is empty and never overwrites one already typed.
    /// Only the text box changes; buttonAppOk_Click copies it into app. An empty command makes
    /// FileInfo throw, and that is logged.
    /// </summary>
    private void textBoxAppCmd_Leave(object sender, EventArgs e)
    {
        if (textBoxAppDir.Text == null || textBoxAppDir.Text == "")
        {
            try
            {
                string s = clearDoubleQuotes(textBoxAppCmd.Text);
                FileInfo fi = new FileInfo(s);
                textBoxAppDir.Text = fi.DirectoryName;
            }
            catch
            {
                LogWriter.LogWrite(LogType.Error, "Unable to extract directory from command line " + textBoxAppCmd.Text);
                return;
            }
        }
    }

    #endregion

    #region setIcon

    /// <summary>
    /// Sets only Img, from a 32x32 entry, leaving Ico and Icons alone. A non-.ico file is read
    /// through util.ExtractIconFromFilePath. A load error is shown in a message box and nothing
    /// changes; with no 32x32 entry, Img keeps its old value.
    /// </summary>
    private void setIcon(string fileName, Utility util)
    {
        int index = 0;
        Icon icon = null;
        Icon[] splitIcons = null;

        try
        {
            if (Path.GetExtension(fileName).ToLower() == ".ico")
            {
                //try to load from ico file
                icon = new Icon(fileName);
            }
            else
            {
                TsudaKageyu.IconExtractor iconExt = new TsudaKageyu.IconExtractor(fileName);
                icon = util.ExtractIconFromFilePath(fileName);
            }
            splitIcons = TsudaKageyu.IconUtil.Split(icon);
        }
        catch (Exception x)
        {
            MessageBox.Show(x.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            return;
        }

        this.Icon = (Icon)icon.Clone();
        icon.Dispose();

        foreach (Icon icon2 in splitIcons)
        {
            Size size = icon2.Size;

            if (size.Width == 32 && size.Height == 32)
            {
                LogWriter.LogWrite("Icon find");
                int bitCount = TsudaKageyu.IconUtil.GetBitCount(icon2);
                app.Img = TsudaKageyu.IconUtil.ToBitmap(icon2);
            }

            icon2.Dispose();
        }

        pictureBoxAppIcon.Image = app.Img;
        this.Refresh();
    }

    #endregion

    /// <summary>
    /// Decodes the image file, re-encodes it as JPEG in memory and returns those bytes as Base64.
    /// JPEG has no alpha channel, so transparency is lost.
    /// </summary>
    private string ImageToBase64String(string file)
    {
        Bitmap bmp = new Bitmap(file);
        MemoryStream ms = new MemoryStream();
        bmp.Save(ms, ImageFormat.Jpeg);
        byte[] byteImage = new Byte[ms.Length];
        ms.Position = 0;
        ms.Read(byteImage, 0, (int)ms.Length);
        ms.Close();
        return Convert.ToBase64String(byteImage);
    }

    #region buttonAppPermissionBrowse_Click

    /// <summary>
    /// The domain PrincipalContext is opened before the search form, so a machine outside a domain
    /// fails here and lands in the warning below. The returned value goes through
    /// GetDomainAndSamNameFromSid, which shows a SID as DOMAIN\name and leaves any other text
    /// unchanged.
    /// </summary>
    private void buttonAppPermissionBrowse_Click(object sender, EventArgs e)
    {
        try
        {
            using (PrincipalContext context = new PrincipalContext(ContextType.Domain))

            using (AdSearchForm adsf = new AdSearchForm(adArrayList, LogWriter, wlRef, _configTheme))
            {
                DialogResult dr = adsf.ShowDialog();
                if (dr == DialogResult.OK)
                {
                    if (adsf.ReturnName != null)
                    {
                        textBoxAppPermission.Text = GetDomainAndSamNameFromSid(adsf.ReturnName);
                    }
                }
            }
        }
        catch (Exception x)
        {
            MessageBox.Show("You are not in Active Directory domain context: " + x.Message, "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
            // The box uses DefaultDesktopOnly and so has no owner window; BringToFront puts this
            // dialog back on top afterwards.
            BringToFront();
        }
    }

    #endregion

    #region buttonAppOk_click

    /// <summary>
    /// Every control overwrites its model field here, so changes made only in app, without a
    /// matching control, are lost. Permission text is turned back into a SID, and "Start Menu" is
    /// stored as an empty menuPath. With no selected item, ToString throws and menuPath falls back
    /// to empty.
    /// </summary>
    private void buttonAppOk_Click(object sender, EventArgs e)
    {
        try
        {
            app.Name = textBoxAppName.Text;
            app.Enable = checkBoxAppEnable.Checked;
            app.DesktopShortcut = checkBoxAppDskShortcut.Checked;
            app.DesktopShortcutOnce = checkBoxDskOnce.Checked;
            app.Description = textBoxAppDesc.Text;

            app.CommandLine = textBoxAppCmd.Text;
            app.WorkingDir = textBoxAppDir.Text;
            app.Parameters = textBoxAppParam.Text;
            app.Img = pictureBoxAppIcon.Image;
            app.Permission = getUserOrSID(textBoxAppPermission.Text);
            app.NotPermission = checkBoxAppPermissionNot.Checked;

            try
            {
                if (comboBoxMenuPosition.SelectedItem.ToString() == "Start Menu")
                {
                    app.menuPath = "";
                }
                else app.menuPath = comboBoxMenuPosition.SelectedItem.ToString();
            }
            catch
            {
                app.menuPath = "";
                LogWriter.LogWrite(LogType.Error, "AppEditForm. combobox select invalid");
            }

            LogWriter.LogWrite("AppEditForm. Finish edit app '" + app.Name + "' ID: '" + app.appID.ToString() + "' in '" + app.menuPath + "'");
            ReturnName = app;
            this.DialogResult = DialogResult.OK;
            Dispose();
            Close();
        }
        catch (Exception x)
        {
            MessageBox.Show("Error on confirm Application: " + x.ToString());
            BringToFront();
        }
    }

    #endregion

    #region buttonAppCancel_Click

    /// <summary>
    /// ReturnName stays null and the edited copy is dropped, so the caller's model is unchanged.
    /// </summary>
    private void buttonAppCancel_Click(object sender, EventArgs e)
    {
        this.DialogResult = DialogResult.Cancel;
        Dispose();
        Close();
    }

    #endregion

    #region buttonAppOpenFileLoc_Click

    private void buttonAppOpenFileLoc_Click(object sender, EventArgs e)
    {
        LogWriter.LogWrite("App: open " + textBoxAppCmd.Text);
        try
        {
            // Opens Explorer on the directory part of the command text; errors, such as characters
            // not allowed in a path, are shown in a box.
            if (!string.IsNullOrEmpty(textBoxAppCmd.Text)) Process.Start("explorer.exe", Path.GetDirectoryName(textBoxAppCmd.Text));
        }
        catch (Exception x)
        {
            MessageBox.Show("APP: open file executable error: " + x.ToString());
        }
    }

    #endregion

    #region form.KeyDown

    /// <summary>
    /// Enter anywhere in the form but the multi-line description confirms, as if Ok were clicked.
    /// </summary>
    private void formApp_KeyDown(object sender, KeyEventArgs e)
    {
        // Reaches the form because InitializeComponent sets KeyPreview, so Enter typed in any
        // single-line box confirms the dialog.
        if (e.KeyCode == Keys.Return && ActiveControl != textBoxAppDesc)
            buttonAppOk.PerformClick();
    }

    #endregion

    /// <summary>
    /// Clears only app.Ico; Img, Icons and the picture box stay as they were, and Ok returns the
    /// model with Ico null.
    /// </summary>
    private void buttonAppIconReset_Click(object sender, EventArgs e)
    {
        app.Ico = null;
    }

    private string getUserOrSID(string inputText)
    {
        if (string.IsNullOrWhiteSpace(inputText)) return inputText;

        string source = inputText.Trim();

        // 1. Vyřešení jména uživatele (cokoliv za posledním backslashem)
        if (source.Contains("\\"))
        {
            source = source.Split('\\').Last();
        }

        if (FormConsole.nameToSidLookup.TryGetValue(source, out string sid))
        {
            return sid;
        }

        return inputText.Trim();
    }

    /// <summary>
    /// Looks up the current domain first, then translates the SID and keeps only the account name
    /// after the backslash, prefixed with the current domain's name rather than the account's own.
    /// Any failure, including no domain, a malformed SID or plain name text, returns the input
    /// unchanged.
    /// </summary>
    public string GetDomainAndSamNameFromSid(string sidString)
    {
        if (string.IsNullOrWhiteSpace(sidString)) return sidString;

        try
        {
            string currentDomain;
            using (System.DirectoryServices.ActiveDirectory.Domain domain = System.DirectoryServices.ActiveDirectory.Domain.GetCurrentDomain())
            {
                currentDomain = domain.Name;
            }
            SecurityIdentifier sid = new SecurityIdentifier(sidString.Trim());

            NTAccount ntAccount = (NTAccount)sid.Translate(typeof(NTAccount));
            string samName = ntAccount.Value.Split('\\').Last();

            return $"{currentDomain}\\{samName}";
        }
        catch (Exception)
        {
            return sidString;
        }
    }

    /// <summary>
    /// "create once" is usable only while the shortcut box is ticked; unticking also clears it. The
    /// constructor sets the shortcut box before the once box, so a model with DesktopShortcut false
    /// and DesktopShortcutOnce true opens with the once box ticked but disabled.
    /// </summary>
    private void checkBoxAppDskShortcut_CheckedChanged(object sender, EventArgs e)
    {
        try
        {
            if (checkBoxAppDskShortcut.Checked)
            {
                checkBoxDskOnce.Enabled = true;
            }
            else
            {
                if (checkBoxDskOnce.Checked)
                {
                    checkBoxDskOnce.Checked = false;
                }
                checkBoxDskOnce.Enabled = false;
            }
        }
        catch (Exception x)
        {
            MessageBox.Show("APP: check change exception " + x.ToString());
            return;
        }
    }

    /// <summary>
    /// components is never assigned by InitializeComponent, so only the base disposal runs.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    #region InitializeComponent

    /// <summary>
    /// Builds and places the controls and wires their event handlers. checkBoxDskOnce starts
    /// disabled, and KeyPreview routes keys to formApp_KeyDown before the focused control.
    /// </summary>
    private void InitializeComponent()
    {
        this.label1 = new System.Windows.Forms.Label();
        this.buttonAppCmdBrowse = new System.Windows.Forms.Button();
        this.textBoxAppName = new System.Windows.Forms.TextBox();
        this.label2 = new System.Windows.Forms.Label();
        this.label3 = new System.Windows.Forms.Label();
        this.label4 = new System.Windows.Forms.Label();
        this.label5 = new System.Windows.Forms.Label();
        this.textBoxAppDir = new System.Windows.Forms.TextBox();
        this.textBoxAppCmd = new System.Windows.Forms.TextBox();
        this.textBoxAppDesc = new System.Windows.Forms.TextBox();
        this.buttonAppDirBrowse = new System.Windows.Forms.Button();
        this.buttonAppIconBrowse = new System.Windows.Forms.Button();
        this.buttonAppOk = new System.Windows.Forms.Button();
        this.buttonAppCancel = new System.Windows.Forms.Button();
        this.buttonAppOpenFileLoc = new System.Windows.Forms.Button();
        this.label6 = new System.Windows.Forms.Label();
        this.textBoxAppParam = new System.Windows.Forms.TextBox();
        this.label7 = new System.Windows.Forms.Label();
        this.textBoxAppPermission = new System.Windows.Forms.TextBox();
        this.buttonAppPermissionBrowse = new System.Windows.Forms.Button();
        this.checkBoxAppPermissionNot = new System.Windows.Forms.CheckBox();
        this.checkBoxAppEnable = new System.Windows.Forms.CheckBox();
        this.label8 = new System.Windows.Forms.Label();
        this.label9 = new System.Windows.Forms.Label();
        this.checkBoxAppDskShortcut = new System.Windows.Forms.CheckBox();
        this.pictureBoxAppIcon = new System.Windows.Forms.PictureBox();
        this.comboBoxMenuPosition = new System.Windows.Forms.ComboBox();
        this.label10 = new System.Windows.Forms.Label();
        this.checkBoxDskOnce = new System.Windows.Forms.CheckBox();
        this.iconPickerDialog = new IconPickerDialog();
        this.buttonAppIconReset = new System.Windows.Forms.Button();
        ((System.ComponentModel.ISupportInitialize)(this.pictureBoxAppIcon)).BeginInit();
        this.SuspendLayout();
        // 
        // label1
        // 
        this.label1.AutoSize = true;
        this.label1.Location = new System.Drawing.Point(12, 37);
        this.label1.Name = "label1";
        this.label1.Size = new System.Drawing.Size(35, 13);
        this.label1.TabIndex = 0;
        this.label1.Text = "Name";
        // 
        // buttonAppCmdBrowse
        // 
        this.buttonAppCmdBrowse.Location = new System.Drawing.Point(542, 153);
        this.buttonAppCmdBrowse.Name = "buttonAppCmdBrowse";
        this.buttonAppCmdBrowse.Size = new System.Drawing.Size(31, 23);
        this.buttonAppCmdBrowse.TabIndex = 8;
        this.buttonAppCmdBrowse.Text = "...";
        this.buttonAppCmdBrowse.UseVisualStyleBackColor = true;
        this.buttonAppCmdBrowse.Click += new System.EventHandler(this.buttonAppCmdBrowse_Click);
        // 
        // textBoxAppName
        // 
        this.textBoxAppName.Location = new System.Drawing.Point(153, 34);
        this.textBoxAppName.Name = "textBoxAppName";
        this.textBoxAppName.Size = new System.Drawing.Size(420, 20);
        this.textBoxAppName.TabIndex = 1;
        // 
        // label2
        // 
        this.label2.AutoSize = true;
        this.label2.Location = new System.Drawing.Point(12, 158);
        this.label2.Name = "label2";
        this.label2.Size = new System.Drawing.Size(73, 13);
        this.label2.TabIndex = 3;
        this.label2.Text = "Command line";
        // 
        // label3
        // 
        this.label3.AutoSize = true;
        this.label3.Location = new System.Drawing.Point(12, 187);
        this.label3.Name = "label3";
        this.label3.Size = new System.Drawing.Size(90, 13);
        this.label3.TabIndex = 4;
        this.label3.Text = "Working directory";
        // 
        // label4
        // 
        this.label4.AutoSize = true;
        this.label4.Location = new System.Drawing.Point(12, 130);
        this.label4.Name = "label4";
        this.label4.Size = new System.Drawing.Size(60, 13);
        this.label4.TabIndex = 5;
        this.label4.Text = "Description";
        // 
        // label5
        // 
        this.label5.AutoSize = true;
        this.label5.Location = new System.Drawing.Point(12, 241);
        this.label5.Name = "label5";
        this.label5.Size = new System.Drawing.Size(28, 13);
        this.label5.TabIndex = 6;
        this.label5.Text = "Icon";
        // 
        // textBoxAppDir
        // 
        this.textBoxAppDir.Location = new System.Drawing.Point(153, 184);
        this.textBoxAppDir.Name = "textBoxAppDir";
        this.textBoxAppDir.Size = new System.Drawing.Size(383, 20);
        this.textBoxAppDir.TabIndex = 9;
        // 
        // textBoxAppCmd
        // 
        this.textBoxAppCmd.Location = new System.Drawing.Point(153, 155);
        this.textBoxAppCmd.Name = "textBoxAppCmd";
        this.textBoxAppCmd.Size = new System.Drawing.Size(383, 20);
        this.textBoxAppCmd.TabIndex = 7;
        this.textBoxAppCmd.Leave += new System.EventHandler(this.textBoxAppCmd_Leave);
        // 
        // textBoxAppDesc
        // 
        this.textBoxAppDesc.Location = new System.Drawing.Point(153, 127);
        this.textBoxAppDesc.Multiline = true;
        this.textBoxAppDesc.Name = "textBoxAppDesc";
        this.textBoxAppDesc.Size = new System.Drawing.Size(420, 20);
        this.textBoxAppDesc.TabIndex = 6;
        // 
        // buttonAppDirBrowse
        // 
        this.buttonAppDirBrowse.Location = new System.Drawing.Point(542, 182);
        this.buttonAppDirBrowse.Name = "buttonAppDirBrowse";
        this.buttonAppDirBrowse.Size = new System.Drawing.Size(31, 23);
        this.buttonAppDirBrowse.TabIndex = 10;
        this.buttonAppDirBrowse.Text = "...";
        this.buttonAppDirBrowse.UseVisualStyleBackColor = true;
        this.buttonAppDirBrowse.Click += new System.EventHandler(this.buttonAppDirBrowse_Click);
        // 
        // buttonAppIconBrowse
        // 
        this.buttonAppIconBrowse.Location = new System.Drawing.Point(248, 236);
        this.buttonAppIconBrowse.Name = "buttonAppIconBrowse";
        this.buttonAppIconBrowse.Size = new System.Drawing.Size(93, 23);
        this.buttonAppIconBrowse.TabIndex = 12;
        this.buttonAppIconBrowse.Text = "Change icon...";
        this.buttonAppIconBrowse.UseVisualStyleBackColor = true;
        this.buttonAppIconBrowse.Click += new System.EventHandler(this.buttonAppIconBrowse_Click);
        // 
        // buttonAppOk
        // 
        this.buttonAppOk.Location = new System.Drawing.Point(498, 374);
        this.buttonAppOk.Name = "buttonAppOk";
        this.buttonAppOk.Size = new System.Drawing.Size(75, 23);
        this.buttonAppOk.TabIndex = 16;
        this.buttonAppOk.Text = "Ok";
        this.buttonAppOk.UseVisualStyleBackColor = true;
        this.buttonAppOk.Click += new System.EventHandler(this.buttonAppOk_Click);
        // 
        // buttonAppCancel
        // 
        this.buttonAppCancel.Location = new System.Drawing.Point(417, 374);
        this.buttonAppCancel.Name = "buttonAppCancel";
        this.buttonAppCancel.Size = new System.Drawing.Size(75, 23);
        this.buttonAppCancel.TabIndex = 17;
        this.buttonAppCancel.Text = "Cancel";
        this.buttonAppCancel.UseVisualStyleBackColor = true;
        this.buttonAppCancel.Click += new System.EventHandler(this.buttonAppCancel_Click);
        // 
        // buttonAppOpenFileLoc
        // 
        this.buttonAppOpenFileLoc.Location = new System.Drawing.Point(15, 374);
        this.buttonAppOpenFileLoc.Name = "buttonAppOpenFileLoc";
        this.buttonAppOpenFileLoc.Size = new System.Drawing.Size(118, 23);
        this.buttonAppOpenFileLoc.TabIndex = 18;
        this.buttonAppOpenFileLoc.Text = "Open File Location";
        this.buttonAppOpenFileLoc.UseVisualStyleBackColor = true;
        this.buttonAppOpenFileLoc.Click += new System.EventHandler(this.buttonAppOpenFileLoc_Click);
        // 
        // label6
        // 
        this.label6.AutoSize = true;
        this.label6.Location = new System.Drawing.Point(12, 213);
        this.label6.Name = "label6";
        this.label6.Size = new System.Drawing.Size(60, 13);
        this.label6.TabIndex = 17;
        this.label6.Text = "Parameters";
        // 
        // textBoxAppParam
        // 
        this.textBoxAppParam.Location = new System.Drawing.Point(153, 210);
        this.textBoxAppParam.Name = "textBoxAppParam";
        this.textBoxAppParam.Size = new System.Drawing.Size(420, 20);
        this.textBoxAppParam.TabIndex = 11;
        // 
        // label7
        // 
        this.label7.AutoSize = true;
        this.label7.Location = new System.Drawing.Point(12, 329);
        this.label7.Name = "label7";
        this.label7.Size = new System.Drawing.Size(57, 13);
        this.label7.TabIndex = 19;
        this.label7.Text = "Permission";
        // 
        // textBoxAppPermission
        // 
        this.textBoxAppPermission.Location = new System.Drawing.Point(153, 326);
        this.textBoxAppPermission.Name = "textBoxAppPermission";
        this.textBoxAppPermission.Size = new System.Drawing.Size(275, 20);
        this.textBoxAppPermission.TabIndex = 13;
        // 
        // buttonAppPermissionBrowse
        // 
        this.buttonAppPermissionBrowse.Location = new System.Drawing.Point(434, 324);
        this.buttonAppPermissionBrowse.Name = "buttonAppPermissionBrowse";
        this.buttonAppPermissionBrowse.Size = new System.Drawing.Size(31, 23);
        this.buttonAppPermissionBrowse.TabIndex = 14;
        this.buttonAppPermissionBrowse.Text = "...";
        this.buttonAppPermissionBrowse.UseVisualStyleBackColor = true;
        this.buttonAppPermissionBrowse.Click += new System.EventHandler(this.buttonAppPermissionBrowse_Click);
        // 
        // checkBoxAppPermissionNot
        // 
        this.checkBoxAppPermissionNot.AutoSize = true;
        this.checkBoxAppPermissionNot.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
        this.checkBoxAppPermissionNot.Location = new System.Drawing.Point(471, 328);
        this.checkBoxAppPermissionNot.Name = "checkBoxAppPermissionNot";
        this.checkBoxAppPermissionNot.Size = new System.Drawing.Size(102, 17);
        this.checkBoxAppPermissionNot.TabIndex = 15;
        this.checkBoxAppPermissionNot.Text = "Not User/Group";
        this.checkBoxAppPermissionNot.UseVisualStyleBackColor = true;
        // 
        // checkBoxAppEnable
        // 
        this.checkBoxAppEnable.AutoSize = true;
        this.checkBoxAppEnable.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
        this.checkBoxAppEnable.Location = new System.Drawing.Point(153, 60);
        this.checkBoxAppEnable.Name = "checkBoxAppEnable";
        this.checkBoxAppEnable.Size = new System.Drawing.Size(15, 14);
        this.checkBoxAppEnable.TabIndex = 2;
        this.checkBoxAppEnable.UseVisualStyleBackColor = true;
        // 
        // label8
        // 
        this.label8.AutoSize = true;
        this.label8.Location = new System.Drawing.Point(12, 60);
        this.label8.Name = "label8";
        this.label8.Size = new System.Drawing.Size(40, 13);
        this.label8.TabIndex = 24;
        this.label8.Text = "Enable";
        // 
        // label9
        // 
        this.label9.AutoSize = true;
        this.label9.Location = new System.Drawing.Point(12, 80);
        this.label9.Name = "label9";
        this.label9.Size = new System.Drawing.Size(124, 13);
        this.label9.TabIndex = 25;
        this.label9.Text = "Create Desktop Shortcut";
        // 
        // checkBoxAppDskShortcut
        // 
        this.checkBoxAppDskShortcut.AutoSize = true;
        this.checkBoxAppDskShortcut.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
        this.checkBoxAppDskShortcut.Location = new System.Drawing.Point(153, 80);
        this.checkBoxAppDskShortcut.Name = "checkBoxAppDskShortcut";
        this.checkBoxAppDskShortcut.Size = new System.Drawing.Size(15, 14);
        this.checkBoxAppDskShortcut.TabIndex = 3;
        this.checkBoxAppDskShortcut.UseVisualStyleBackColor = true;
        this.checkBoxAppDskShortcut.CheckedChanged += new System.EventHandler(this.checkBoxAppDskShortcut_CheckedChanged);
        // 
        // pictureBoxAppIcon
        // 
        this.pictureBoxAppIcon.Location = new System.Drawing.Point(153, 236);
        this.pictureBoxAppIcon.Name = "pictureBoxAppIcon";
        this.pictureBoxAppIcon.Size = new System.Drawing.Size(80, 80);
        this.pictureBoxAppIcon.TabIndex = 11;
        this.pictureBoxAppIcon.TabStop = false;
        // 
        // comboBoxMenuPosition
        // 
        this.comboBoxMenuPosition.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        this.comboBoxMenuPosition.FormattingEnabled = true;
        this.comboBoxMenuPosition.Location = new System.Drawing.Point(153, 100);
        this.comboBoxMenuPosition.Name = "comboBoxMenuPosition";
        this.comboBoxMenuPosition.Size = new System.Drawing.Size(420, 21);
        this.comboBoxMenuPosition.TabIndex = 5;
        // 
        // label10
        // 
        this.label10.AutoSize = true;
        this.label10.Location = new System.Drawing.Point(12, 103);
        this.label10.Name = "label10";
        this.label10.Size = new System.Drawing.Size(73, 13);
        this.label10.TabIndex = 28;
        this.label10.Text = "Menu position";
        // 
        // checkBoxDskOnce
        // 
        this.checkBoxDskOnce.AutoSize = true;
        this.checkBoxDskOnce.Enabled = false;
        this.checkBoxDskOnce.Location = new System.Drawing.Point(186, 79);
        this.checkBoxDskOnce.Name = "checkBoxDskOnce";
        this.checkBoxDskOnce.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
        this.checkBoxDskOnce.Size = new System.Drawing.Size(83, 17);
        this.checkBoxDskOnce.TabIndex = 4;
        this.checkBoxDskOnce.Text = "create once";
        this.checkBoxDskOnce.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
        this.checkBoxDskOnce.UseVisualStyleBackColor = true;
        // 
        // buttonAppIconReset
        // 
        this.buttonAppIconReset.Location = new System.Drawing.Point(248, 265);
        this.buttonAppIconReset.Name = "buttonAppIconReset";
        this.buttonAppIconReset.Size = new System.Drawing.Size(93, 23);
        this.buttonAppIconReset.TabIndex = 29;
        this.buttonAppIconReset.Text = "Reset icon";
        this.buttonAppIconReset.UseVisualStyleBackColor = true;
        this.buttonAppIconReset.Click += new System.EventHandler(this.buttonAppIconReset_Click);
        // 
        // FormApp
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(585, 409);
        this.Controls.Add(this.buttonAppIconReset);
        this.Controls.Add(this.checkBoxDskOnce);
        this.Controls.Add(this.label10);
        this.Controls.Add(this.comboBoxMenuPosition);
        this.Controls.Add(this.checkBoxAppDskShortcut);
        this.Controls.Add(this.label9);
        this.Controls.Add(this.label8);
        this.Controls.Add(this.checkBoxAppEnable);
        this.Controls.Add(this.checkBoxAppPermissionNot);
        this.Controls.Add(this.buttonAppPermissionBrowse);
        this.Controls.Add(this.textBoxAppPermission);
        this.Controls.Add(this.label7);
        this.Controls.Add(this.textBoxAppParam);
        this.Controls.Add(this.label6);
        this.Controls.Add(this.buttonAppOpenFileLoc);
        this.Controls.Add(this.buttonAppCancel);
        this.Controls.Add(this.buttonAppOk);
        this.Controls.Add(this.buttonAppIconBrowse);
        this.Controls.Add(this.pictureBoxAppIcon);
        this.Controls.Add(this.buttonAppDirBrowse);
        this.Controls.Add(this.textBoxAppDesc);
        this.Controls.Add(this.textBoxAppCmd);
        this.Controls.Add(this.textBoxAppDir);
        this.Controls.Add(this.label5);
        this.Controls.Add(this.label4);
        this.Controls.Add(this.label3);
        this.Controls.Add(this.label2);
        this.Controls.Add(this.textBoxAppName);
        this.Controls.Add(this.buttonAppCmdBrowse);
        this.Controls.Add(this.label1);
        this.Name = "FormApp";
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
        this.Text = "Application";
        this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.formApp_KeyDown);
        this.KeyPreview = true;
        ((System.ComponentModel.ISupportInitialize)(this.pictureBoxAppIcon)).EndInit();
        this.ResumeLayout(false);
        this.PerformLayout();
    }

    #endregion
}
