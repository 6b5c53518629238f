/*
 * Writes and reads a license.lic file that holds a customer name and an expiration date, in a
 * folder the user picks. The constructor fills the shared static state in order: product name and
 * version, a Logs folder beside the executable, a LogWriter, then the Utility that takes both.
 * Only after that does it build the controls and fill in defaults. Save checks the date, path and
 * name, writes the file through LicenseHelper and then selects it in Explorer. Read loads the name
 * and date back, and closing the form deletes the Logs folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

public partial class FormLicense : Form
{
    #region Constants and Declarations

    /// <summary>
    /// The product name
    /// </summary>
    internal static string productName = string.Empty;

    /// <summary>
    /// The product version
    /// </summary>
    internal static string productVersion = string.Empty;

    public static string configDir = string.Empty;
    public static string logDirectory = string.Empty;
    public static string logFileName = "licenseConsole.log";
    public static string settingsFileName = "settings.cfg";
    /// <summary>
    /// This is computed once during static initialization, while logDirectory is still empty, so it
    /// gives "\licenseConsole.log"; setting logDirectory later in the constructor does not change
    /// it.
    /// </summary>
    public static string logFilePath = logDirectory + @"\" + logFileName;

    internal static ConfigSettings currentCfg = new ConfigSettings();
    internal static bool debugEnabled = false;
    internal static string exeDebugName = "LIC";


    public static Whitelabel wl = new Whitelabel();
    public static LogWriter LogWriter = new LogWriter();
    private static Utility util = null;

    #endregion Constants and Declarations

    public FormLicense()
    {
        wl = new Whitelabel();
        productName = wl.GetProgramName;
        productVersion = wl.GetVersion;

        //LOGGER Set-up              
        try
        {
            // If the folder cannot be created, a message is shown and construction goes on, and
            // the LogWriter is still given this path.
            logDirectory = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Logs");
            if (!Directory.Exists(logDirectory))
            {
                Directory.CreateDirectory(logDirectory);
            }
        }
        catch (Exception ex)
        { MessageBox.Show("ERROR Creating temp. license log directory: " + ex.Message); }

        // This replaces the default LogWriter from the field initializer, and every later log call
        // and the Utility use this instance.
        LogWriter = new LogWriter("", logDirectory, logFileName, exeDebugName);
        LogWriter.LogWrite(LogType.Info, "Config file params reading...");
        LogWriter.setDebug(true);

        //UTILITY Set-up       
        configDir = "";

        // This must come after logDirectory is set, because the Utility receives that path.
        util = new Utility(productName, productVersion, configDir, logDirectory, logFileName, LogWriter);

        //GUI Set-up            
        InitializeComponent();
        ProfilerServices.setProgramIcon(LogWriter, wl);
        ProfilerServices.setConsoleAllImages(wl, LogWriter, this, null);
        ThemeModeWinForms.LoadThemeToWinForm(LogWriter, currentCfg.theme, null, this);

        //GUI values Set-up
        Text = productName + " license manager";

        //Dates                
        var dtNow = DateTime.Now;
        // The default expiry is one year from today; AddYears maps a leap day to 28 February of
        // the next year.
        var dtDueDate = dtNow.AddYears(1);
        // The controls only exist after InitializeComponent; their ranges are 0–31, 0–12 and
        // 0–10000.
        numericUpDownDay.Value = dtDueDate.Day;
        numericUpDownMonth.Value = dtDueDate.Month;
        numericUpDownYear.Value = dtDueDate.Year;

        //text boxes
        string CurrDir = Directory.GetCurrentDirectory();
        textBoxLicPath.Text = CurrDir;
    }

    private void buttonLicBrowse_Click(object sender, EventArgs e)
    {
        var dlg = new FolderSelectDialog
        {
            InitialDirectory = textBoxLicPath.Text,
            Title            = "Select a folder for license file location"
        };

        // The path box changes only when the dialog returns true; a cancelled dialog leaves it as
        // it was.
        if (dlg.Show(Handle))
        {
            textBoxLicPath.Text = dlg.FileName;
        }
    }

    private void buttonLicSave_Click(object sender, EventArgs e)
    {
        DateTime DueDate = DateTime.Now;

        try
        {
            // The controls allow values such as day 0, month 0 or 31 February, so the DateTime
            // constructor can throw; the catch turns that into an error message and stops before
            // any file is written.
            DueDate = new DateTime((int)Math.Round(numericUpDownYear.Value, 0), (int)Math.Round(numericUpDownMonth.Value, 0), (int)Math.Round(numericUpDownDay.Value, 0));
        }
        catch (Exception ex)
        {
            MsgBox.Show("Unable to write license file, invalid date format", "Error!", MsgBox.Buttons.OK, MsgBox.Icon.Error);
            LogWriter.LogWrite(LogType.Error, "Unable to write license file: " + ex.Message);
            return;
        }

        // The checks run in order: date first, then folder, then customer name, and each failure
        // returns before writing.
        if (textBoxLicPath.Text.Length == 0)
        {
            MsgBox.Show("You need to select a folder", "Error!", MsgBox.Buttons.OK, MsgBox.Icon.Error);
            return;
        }

        if (textBoxLicName.Text.Length == 0)
        {
            MsgBox.Show("You need to enter a customer name", "Error!", MsgBox.Buttons.OK, MsgBox.Icon.Error);
            return;
        }

        if (util.IsDirectoryWritable(textBoxLicPath.Text))
        {
            try
            {
                // The file name is fixed, and the Read button looks for the same name in the
                // folder shown.
                string licenseFullPath = Path.Combine(textBoxLicPath.Text, "license.lic");
                LicenseHelper.writeLicense(licenseFullPath, textBoxLicName.Text, DueDate, LogWriter);
                // Explorer is opened only after a successful write, and it selects the new file.
                MsgBox.Show("License file set", "Info", MsgBox.Buttons.OK, MsgBox.Icon.Information);

                //Open folder that contains the license file and select it
                Process.Start("explorer.exe", "/select, \"" + licenseFullPath + "\"");
            }
            catch (Exception ex)
            {
                MsgBox.Show("Unable to write license file", "Error!", MsgBox.Buttons.OK, MsgBox.Icon.Error);
                LogWriter.LogWrite(LogType.Error, "Unable to write license file: " + ex.Message);
            }
        }
        else
        {
            MsgBox.Show("Unable to write license file, directory not writable", "Error!", MsgBox.Buttons.OK, MsgBox.Icon.Error);
        }
    }

    private void buttonLicRead_Click(object sender, EventArgs e)
    {
        try
        {
            // The name is read first, and an empty result stops the method before the due date is
            // read.
            textBoxLicName.Text = LicenseHelper.readCustomerNameLicense(Path.Combine(textBoxLicPath.Text, "license.lic"));

            if (textBoxLicName.Text.Length == 0)
            {
                MsgBox.Show("Unable to get name from license file", "Error!", MsgBox.Buttons.OK, MsgBox.Icon.Error);
                return;
            }

            // Set NumericUpDowns
            DateTime OldDate = LicenseHelper.readDueDateLicense(Path.Combine(textBoxLicPath.Text, "license.lic"));
            // Any read or parse failure lands in the catch below, leaving the date controls
            // unchanged.
            LogWriter.LogWrite("Read license due date: " + OldDate.ToShortDateString());
            numericUpDownDay.Value = OldDate.Day;
            numericUpDownMonth.Value = OldDate.Month;
            numericUpDownYear.Value = OldDate.Year;
        }
        catch (Exception ex)
        {
            MsgBox.Show("Unable to read license file", "Error!", MsgBox.Buttons.OK, MsgBox.Icon.Error);
            LogWriter.LogWrite(LogType.Error, "Unable to read license file: " + ex.Message);
        }
    }

    private void FormLicense_FormClosed(object sender, FormClosedEventArgs e)
    {
        // Log files management
        try
        {
            if (Directory.Exists(logDirectory))
            {
                // This deletes the whole Logs folder, including this session's log file; a failure
                // only shows a message box.
                Directory.Delete(logDirectory, true);
            }
        }
        catch (Exception ex)
        { MessageBox.Show("ERROR Deleting temp. license log directory: " + ex.Message); }
    }
}
