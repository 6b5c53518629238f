/*
 * The machine's licence and server window, built in code. It shows the licence state of this
 * machine (customer and due date, or missing/expired) as LicenseHelper reads it from configDir's
 * license.lic, lets the administrator add a licence by picking a license.lic file that is copied
 * into configDir, and shows the replication server and port from the server and port files. The
 * licence is only ever read through LicenseHelper here: a picked file that LicenseHelper does not
 * accept, or that has expired, is not copied. The static members serve the status window: service
 * start and stop through ProfilerServicesSetup, and the last-check time stamp.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

public class LicenceDialogSYSTEM : Form
{
    private readonly Whitelabel wl;
    private readonly LogWriter LogWriter;
    private readonly string configDir;
    private readonly string serverFileName;
    private readonly string portFileName;

    private GroupBox groupBoxLicense;
    private Label labelLicenseState;
    private Button buttonAddLicense;
    private GroupBox groupBoxServer;
    private Label labelServer;
    private TextBox textBoxServer;
    private Label labelPort;
    private TextBox textBoxPort;
    private Button buttonClose;

    /// <summary>
    /// serverFile and portFile are file names inside configDir (server.cfg, port.cfg), as the
    /// callers pass them.
    /// </summary>
    public LicenceDialogSYSTEM(Whitelabel wl, LogWriter LogWriter, string configDir, string serverFile, string portFile, string theme)
    {
        this.wl = wl;
        this.LogWriter = LogWriter;
        this.configDir = configDir;
        this.serverFileName = serverFile;
        this.portFileName = portFile;

        buildControls();
        ProfilerServices.setConsoleAllImages(wl, LogWriter, this, null);
        ThemeModeWinForms.LoadThemeToWinForm(LogWriter, theme, null, this);
        // setConsoleAllImages sets the product name as the title; this window adds what it is.
        this.Text = wl.GetProgramName + " license and server";
    }

    /// <summary>
    /// The files are read when the window is shown, not when it is built: the status window builds
    /// one on each activation only to call checkLicenseSystemStatus.
    /// </summary>
    protected override void OnLoad(EventArgs e)
    {
        base.OnLoad(e);
        showServerValues();
        checkLicenseSystemStatus(labelLicenseState);
    }

    /// <summary>
    /// The licence file of this machine, in the form every reader of it uses.
    /// </summary>
    private string licenseFilePath
    {
        get { return Path.Combine(configDir, "license.lic"); }
    }

    /// <summary>
    /// Writes this machine's licence state into the label: "Licensed to X until d MMMM yyyy" in
    /// green while the licence is valid, otherwise the reason in red (no valid licence, expired on a date,
    /// or the read error).
    /// </summary>
    public void checkLicenseSystemStatus(Label labelLicense)
    {
        try
        {
            string customer = LicenseHelper.readCustomerNameLicense(licenseFilePath);
            if (customer == null)
            {
                labelLicense.ForeColor = Color.Red;
                labelLicense.Text = "No valid license";
                return;
            }

            DateTime dueDate = LicenseHelper.readDueDateLicense(licenseFilePath);
            // The same rule as the console's check: valid up to and including the due moment.
            if (DateTime.Now <= dueDate)
            {
                labelLicense.ForeColor = Color.Green;
                labelLicense.Text = "Licensed to " + customer + " until " + dueDate.ToString("dd MMMM yyyy");
            }
            else
            {
                labelLicense.ForeColor = Color.Red;
                labelLicense.Text = "License expired on " + dueDate.ToString("dd MMMM yyyy");
            }
        }
        catch (Exception e)
        {
            labelLicense.ForeColor = Color.Red;
            labelLicense.Text = "License error: " + e.Message;
            LogWriter.LogWrite(LogType.Error, "License check: " + e.Message);
        }
    }

    /// <summary>
    /// Installs and starts the replication and logon services from the status window's install
    /// folder, and shows the result.
    /// </summary>
    public static void startServices()
    {
        new ProfilerServicesSetup(SystemStatusForm.installDir).StartAllMessageBoxResult(true);
    }

    /// <summary>
    /// Stops and uninstalls the two services, and shows the result.
    /// </summary>
    public static void stopServices()
    {
        new ProfilerServicesSetup(SystemStatusForm.installDir).StopAllMessageBoxResult(true);
    }

    /// <summary>
    /// Stamps the label with the time of the check just made.
    /// </summary>
    public static void setLabelLastCheck(Label labelLastCheck)
    {
        labelLastCheck.Text = "Last check: " + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss");
    }

    /// <summary>
    /// Shows the raw text of the server and port files, or "Not found", as the status window
    /// does.
    /// </summary>
    private void showServerValues()
    {
        textBoxServer.Text = readConfigValue(serverFileName);
        textBoxPort.Text = readConfigValue(portFileName);
    }

    private string readConfigValue(string fileName)
    {
        try
        {
            string path = Path.Combine(configDir, fileName);
            if (File.Exists(path))
            {
                return File.ReadAllText(path).Trim();
            }
        }
        catch (Exception e)
        {
            LogWriter.LogWrite(LogType.Error, "Reading " + fileName + ": " + e.Message);
        }
        return "Not found";
    }

    /// <summary>
    /// Lets the administrator pick a license.lic and copies it over this machine's licence, but
    /// only when LicenseHelper accepts it and it has not expired; an existing licence is kept
    /// otherwise.
    /// </summary>
    private void buttonAddLicense_Click(object sender, EventArgs e)
    {
        string picked;
        using (OpenFileDialog dialog = new OpenFileDialog())
        {
            dialog.Title = "Select the license file";
            dialog.Filter = "License file (license.lic)|license.lic|All files (*.*)|*.*";
            dialog.CheckFileExists = true;
            if (dialog.ShowDialog(this) != DialogResult.OK)
            {
                return;
            }
            picked = dialog.FileName;
        }

        try
        {
            string customer = LicenseHelper.readCustomerNameLicense(picked);
            if (customer == null)
            {
                MsgBox.Show("The selected file is not a valid license", "Error!", MsgBox.Buttons.OK, MsgBox.Icon.Error);
                return;
            }
            DateTime dueDate = LicenseHelper.readDueDateLicense(picked);
            if (DateTime.Now > dueDate)
            {
                MsgBox.Show("The selected license expired on " + dueDate.ToString("dd MMMM yyyy"), "Error!", MsgBox.Buttons.OK, MsgBox.Icon.Error);
                return;
            }

            File.Copy(picked, licenseFilePath, true);
            LogWriter.LogWrite(LogType.Warning, "License added: " + customer + " until " + dueDate.ToString("dd MMMM yyyy"));
            MsgBox.Show("License set: " + customer, "Info", MsgBox.Buttons.OK, MsgBox.Icon.Information);
        }
        catch (Exception ex)
        {
            MsgBox.Show("Unable to set the license file", "Error!", MsgBox.Buttons.OK, MsgBox.Icon.Error);
            LogWriter.LogWrite(LogType.Error, "Unable to set the license file: " + ex.Message);
        }
        checkLicenseSystemStatus(labelLicenseState);
    }

    private void buildControls()
    {
        groupBoxLicense = new GroupBox();
        labelLicenseState = new Label();
        buttonAddLicense = new Button();
        groupBoxServer = new GroupBox();
        labelServer = new Label();
        textBoxServer = new TextBox();
        labelPort = new Label();
        textBoxPort = new TextBox();
        buttonClose = new Button();
        SuspendLayout();

        labelLicenseState.Location = new Point(8, 22);
        labelLicenseState.Size = new Size(270, 36);
        labelLicenseState.Name = "labelLicenseState";

        buttonAddLicense.Location = new Point(284, 22);
        buttonAddLicense.Size = new Size(84, 23);
        buttonAddLicense.Name = "buttonAddLicense";
        buttonAddLicense.Text = "Add license...";
        buttonAddLicense.Click += new EventHandler(buttonAddLicense_Click);

        groupBoxLicense.Location = new Point(10, 10);
        groupBoxLicense.Size = new Size(376, 66);
        groupBoxLicense.Name = "groupBoxLicense";
        groupBoxLicense.Text = "License";
        groupBoxLicense.Controls.Add(labelLicenseState);
        groupBoxLicense.Controls.Add(buttonAddLicense);

        labelServer.Location = new Point(8, 25);
        labelServer.Size = new Size(60, 20);
        labelServer.Name = "labelServer";
        labelServer.Text = "Server";

        textBoxServer.Location = new Point(70, 22);
        textBoxServer.Size = new Size(298, 20);
        textBoxServer.Name = "textBoxServer";
        textBoxServer.ReadOnly = true;

        labelPort.Location = new Point(8, 51);
        labelPort.Size = new Size(60, 20);
        labelPort.Name = "labelPort";
        labelPort.Text = "Port";

        textBoxPort.Location = new Point(70, 48);
        textBoxPort.Size = new Size(80, 20);
        textBoxPort.Name = "textBoxPort";
        textBoxPort.ReadOnly = true;

        groupBoxServer.Location = new Point(10, 84);
        groupBoxServer.Size = new Size(376, 80);
        groupBoxServer.Name = "groupBoxServer";
        groupBoxServer.Text = "Replication server";
        groupBoxServer.Controls.Add(labelServer);
        groupBoxServer.Controls.Add(textBoxServer);
        groupBoxServer.Controls.Add(labelPort);
        groupBoxServer.Controls.Add(textBoxPort);

        buttonClose.Location = new Point(311, 172);
        buttonClose.Size = new Size(75, 23);
        buttonClose.Name = "buttonClose";
        buttonClose.Text = "Close";
        buttonClose.DialogResult = DialogResult.OK;

        AutoScaleDimensions = new SizeF(6F, 13F);
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new Size(396, 205);
        Controls.Add(groupBoxLicense);
        Controls.Add(groupBoxServer);
        Controls.Add(buttonClose);
        AcceptButton = buttonClose;
        CancelButton = buttonClose;
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        StartPosition = FormStartPosition.CenterParent;
        Name = "LicenceDialogSYSTEM";
        ResumeLayout(false);
    }
}
