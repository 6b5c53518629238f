/*
 * Builds a read-only status window for the machine. The constructor derives the config and log
 * folders under ProgramData from the product name, then reads the install folder, datastore
 * address and port from one-line files. It shows the machine's role from the server and
 * client-by-server flags. Once the controls exist, it asks the service helper for the replication
 * and logon service states, and a timer repeats that check on the UI thread. License status is
 * refreshed whenever the window is activated, and a button opens the license dialog modally.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Concurrent;
using Microsoft.Win32;
using System.IO;
using System.Management;
using System.ServiceProcess;
using System.Threading;
using System.Linq;

/// <summary>
/// The form is both the view and the holder of static state; the static fields are filled only
/// while an instance is being constructed, and the handlers read them afterwards.
/// </summary>
public class SystemStatusForm : System.Windows.Forms.Form
{
    internal static string productName = String.Empty;
    internal static string productVersion = String.Empty;
    public static string configDir = String.Empty;
    public static string logDirectory = String.Empty;
    public static string installDir = String.Empty;
    public static string logFileName = "monitorConsole.log";
    public static string settingsFileName = "settings.cfg";
    internal static string clientByServerFileName = "server-client.cfg";
    public static string agentsFileName = "agents.cfg";
    public static string containerFileName = "container.cfg";
    internal static string serverFileName = "server.cfg";
    internal static string portFileName = "port.cfg";
    public static string logFilePath = logDirectory + @"\" + logFileName;
    //parameters
    internal static ConfigSettings currentCfg = new ConfigSettings();
    internal static bool debugEnabled = false;
    internal static string exeDebugName = "MNT";
    //class objects
    public static Whitelabel wl = new Whitelabel();
    public static LogWriter LogWriter = new LogWriter();
    private static Utility util = null;
    /// <summary>
    /// server, serverIpValue, serverPortInt and clientByServer are written by
    /// getServerAndPortValues in the constructor; as out arguments they are always replaced when
    /// that call returns normally, so 3003 and the empty strings are only the values before that
    /// call.
    /// </summary>
    public static bool server = false;
    public static string serverIpValue = "";
    public static string myIp = "";
    public static int serverPortInt = 3003;
    public static bool clientByServer = false;
    /// <summary>
    /// Static, so every form instance shares one timer; checkServiceTimer binds it to the form so
    /// Elapsed is raised on the UI thread.
    /// </summary>
    public static System.Timers.Timer _timer1 = new System.Timers.Timer();
    /// <summary>
    /// Used as the timer interval in milliseconds, so the service check repeats about every 2.4
    /// seconds.
    /// </summary>
    public static int timerErase_ = 2433;

    private System.Windows.Forms.Panel MonitorPanel;
    private GroupBox groupBoxServices;
    private GroupBox groupBoxInstallDir;
    public GroupBox groupBoxAgentType;
    private Label label2;
    private TextBox installDirText;
    public GroupBox groupBox2;
    private TextBox edServerPort;
    private Label label3;
    private Label label1;
    private TextBox edServerPath;
    private Button buttonStopSrv;
    private Button buttonStartSrv;
    private GroupBox groupBox1;
    private Label labelLicenseExpiration;
    private Button buttonEditLicense;
    private Label labelLastTimeCheck;
    private Label checkBoxTCP;
    private Label checkBoxLOGON;
    private CheckBox radioButtonRDSH;
    private CheckBox radioButtonDatastore;
    private Label labelVersion;
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Order matters here: product name and folders come first, then the logger, then the config
    /// read that can abort, then the controls, and only after that are control texts written.
    /// </summary>
    public SystemStatusForm()
    {
        wl = new Whitelabel();
        productName = wl.GetProgramName;
        productVersion = wl.GetVersion;
        // With a product name X this gives C:\ProgramData\X\Config, and the log folder below
        // follows the same pattern.
        configDir = @"C:\ProgramData\" + productName + @"\Config";
        logDirectory = @"C:\ProgramData\" + productName + @"\Logs";

        try
        {
            string percorso = Path.Combine(configDir, "profiler.path");
            if(System.IO.File.Exists(percorso))
            {
                // Trimmed because installDir is handed to ProfilerServicesSetup on every status
                // check; the copy shown in the text box is read again later without trimming.
                installDir = System.IO.File.ReadAllText(percorso).Trim();
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("Check path!");
                this.Close();
                return;
            }

        }
        catch(System.Exception)
        {
            System.Windows.Forms.MessageBox.Show("Error on defining vars, check path!");
            this.Close();
            return;
        }

        //logging
        LogWriter = new LogWriter("", logDirectory, logFileName, exeDebugName);
        LogWriter.LogWrite(LogType.Info, "Config file params reading...");
        // Debug output stays off until the config read supplies debugEnabled.
        LogWriter.setDebug(false);

        //verify if config file is correctly loaded
        if(!XMLConfigReader.ReadXmlComplete(productName, productVersion, logDirectory, logFileName, LogWriter, configDir, settingsFileName, exeDebugName, agentsFileName, containerFileName, out currentCfg, out debugEnabled))
        {
            //error on config read
            LogWriter.LogWrite(LogType.Warning, "Config file not loaded");
            //quit
            Dispose(true);
            // Returning here happens before InitializeComponent, so no control is created, no
            // status check runs and no timer starts.
            return;
        }
        //set debug
        LogWriter.setDebug(debugEnabled);
        util = new Utility(productName, productVersion, configDir, logDirectory, logFileName, LogWriter);
        //init components
        InitializeComponent();
        //programicon
        ProfilerServices.setProgramIcon(LogWriter, wl);
        // Icon, images and theme are applied only after InitializeComponent, because they work on
        // the controls it creates.
        ProfilerServices.setConsoleAllImages(wl,LogWriter, this, null);
        /*change theme if needed from .cfg editor file*/
        ThemeModeWinForms.LoadThemeToWinForm(LogWriter, currentCfg.theme,null, this);
        // This title is kept for a datastore and cleared further down when the machine is an
        // agent.
        this.Text = productName + " datastore console";
        //mostra il numero di versione corrente nella label 'labelVersion'
        MostraVersione();
        //get values from file
        string serverFile = Path.Combine(configDir, serverFileName);
        string portFile = Path.Combine(configDir, portFileName);
        string installDirFile = Path.Combine(configDir, "profiler.path");
        string serverValue = "";
        string serverPortValue = "";
        string installDirValue = "";
        try
        {
            // These three blocks show the raw file text first; if the server values are read
            // successfully, the address and port boxes are overwritten with the parsed values.
            if(System.IO.File.Exists(serverFile))
            {
                serverValue = System.IO.File.ReadAllText(serverFile);
                edServerPath.Text = serverValue;
            }
            else
            {
                edServerPath.Text = "Not found";
            }
        }
        catch(System.Exception err1)
        {
            edServerPath.Text = "Not found";
            LogWriter.LogWrite(LogType.Error, err1.Message);
        }

        try
        {
            //serverPort
            if(System.IO.File.Exists(portFile))
            {
                serverPortValue = System.IO.File.ReadAllText(portFile);
                edServerPort.Text = serverPortValue;
            }
            else
            {
                edServerPort.Text = "Not found";
            }
        }
        catch(System.Exception err2)
        {
            edServerPort.Text = "Not found";
            LogWriter.LogWrite(LogType.Error, err2.Message);
        }

        try
        {
            //install dir
            if(System.IO.File.Exists(installDirFile))
            {
                installDirValue = System.IO.File.ReadAllText(installDirFile);
                installDirText.Text = installDirValue;
            }
            else
            {
                installDirText.Text = "Not found";
            }
        }
        catch(System.Exception err3)
        {
            installDirText.Text = "Not found";
            LogWriter.LogWrite(LogType.Error, err3.Message);
        }

        /*read values for server - client to add in Shedule and change labeltext*/
        try
        {
            //this check the type of Computer(server o client too)...
            ProfilerServices.getServerAndPortValues(LogWriter, configDir, serverFileName, portFileName, out serverIpValue, out server, out serverPortInt, clientByServerFileName, out clientByServer);
            // An empty address ends the constructor early, which skips the first service check,
            // the group title and the timer start, and leaves the raw file text in the boxes.
            if(serverIpValue == "")
            {
                LogWriter.LogWrite(LogType.Error, "Error reading server values!");
                return;
            }
            edServerPort.Text = serverPortInt.ToString();
            edServerPath.Text = serverIpValue.ToString();

            // Role mapping: server with clientByServer ticks both boxes, server alone ticks only
            // Datastore, and any non-server ticks only Agent whatever clientByServer holds.
            if(server && clientByServer)
            {
                //this PC is a RDSH and datastore
                radioButtonRDSH.Checked = true;
                radioButtonDatastore.Checked = true;
            }
            else if(server)
            {
                //only datastore (server)
                radioButtonRDSH.Checked = false;
                radioButtonDatastore.Checked = true;
            }
            else
            {
                //only RDSH (client)
                radioButtonRDSH.Checked = true;
                radioButtonDatastore.Checked = false;
            }
        }
        catch(System.Exception err5)
        {
            LogWriter.LogWrite(LogType.Error, err5.Message);
        }
        //controlla lo stato dei servizi chek_service
        checkServiceStatus();
        //modifiche in base al server o al client
        if(server)
        {
            groupBoxServices.Text = "Datastore console";
        }
        else
        {
            groupBoxServices.Text = "Agent console";
            // An agent shows an empty window title.
            this.Text = "";
        }
        //init del timer
        checkServiceTimer();
    }

    /// <summary>
    /// The Start and Stop buttons are created with Visible set to false, so these handlers run only
    /// if the buttons are made visible.
    /// </summary>
    private void buttonStartSrv_Click(object sender, System.EventArgs e)
    {
        //start the repli tcp and the logon service
        LicenceDialogSYSTEM.startServices();
    }

    private void groupBoxServices_Enter(object sender, EventArgs e)
    {

    }

    private void buttonStopSrv_Click(object sender, System.EventArgs e)
    {
        //stop the repli tcp and the logon service
        LicenceDialogSYSTEM.stopServices();
    }

    /************* TIMER PER IL REFRESH DEI DATI *************/
    private void checkServiceTimer()
    {
        // Without a synchronizing object, Elapsed would run on a thread-pool thread and
        // checkServiceStatus would touch labels from outside the UI thread.
        _timer1.SynchronizingObject = this;
        var elapsedHandler = new System.Timers.ElapsedEventHandler((source, e) =>
        {
                checkServiceStatus();
        });
        _timer1.Elapsed += elapsedHandler;
        // Released when the window closes, or when a form that was never shown is disposed.
        EventHandler releaseTimer = (s, args) =>
        {
            _timer1.Elapsed -= elapsedHandler;
            if(_timer1.SynchronizingObject == this)
            {
                _timer1.Stop();
            }
        };
        this.FormClosed += (s, args) => releaseTimer(s, args);
        this.Disposed += releaseTimer;
        //set miliseconds time
        _timer1.Interval = timerErase_;
        LogWriter.LogWrite(LogType.Info, "CLIENT TIMER START...");
        //start timer
        _timer1.Start();
        //check at start
        LicenceDialogSYSTEM.setLabelLastCheck(labelLastTimeCheck);
    }

    /// <summary>
    /// function that verify the services Status of agent and logon service for Server
    /// </summary>
    private void checkServiceStatus()
    {
        // A new ProfilerServicesSetup is built on each call from the static installDir; any
        // exception is logged, the labels keep their previous text and the last-check label is not
        // updated.
        try
        {
            //mycheck install dir
            ProfilerServicesSetup servicesSetup = new ProfilerServicesSetup(installDir);
            //serivice Replication
            string replicationState = servicesSetup.CheckServiceREPLICATION().Trim();

            // Only Running or Starting turn the label green; any other answer, including an empty
            // string, turns it red, and the text is lower-cased, so Stopped is shown as "Service
            // TCP is stopped".
            if(replicationState == "Running" || replicationState == "Starting")
            {
                checkBoxTCP.ForeColor = Color.Green;
                checkBoxTCP.Text = "Service TCP is " + replicationState.ToLower();
            }
            else
            {
                checkBoxTCP.ForeColor = Color.Red;
                checkBoxTCP.Text = "Service TCP is " + replicationState.ToLower();
            }
            //se è un agent mostra se il servizio di logon è attivo
            if(server == false)//is agent
            {
                // The logon service is queried only on agents; on a datastore its label is hidden
                // instead.
                string logon = servicesSetup.CheckServiceLOGON().Trim();

                if(logon == "Running" || logon == "Starting")
                {
                    checkBoxLOGON.ForeColor = Color.Green;
                    checkBoxLOGON.Text = "Service Logon is " + logon.ToLower();
                }
                else
                {
                    checkBoxLOGON.ForeColor = Color.Red;
                    checkBoxLOGON.Text = "Service Logon is " + logon.ToLower();
                }
            }
            else
            {
                //hide LOGON service if SERVER
                checkBoxLOGON.Visible = false;
            }
            // Reached only when both queries returned without throwing, so this timestamp marks
            // the last complete check.
            LicenceDialogSYSTEM.setLabelLastCheck(labelLastTimeCheck);
        }
        catch(System.Exception ep)
        {
            LogWriter.LogWrite(LogType.Error, ep.Message);
        }
    }

    private void buttonEditLicense_Click(object sender, System.EventArgs e)
    {
        // ShowDialog blocks until the dialog closes; the form is then activated again, so its
        // Activated handler builds another dialog object to refresh the license label.
        var diag = new LicenceDialogSYSTEM(wl, LogWriter, configDir, serverFileName, portFileName, currentCfg.theme);
        diag.ShowDialog();
    }

    //controlla quando la form viene cliccata per aggiornare tutte le informazioni al volo
    private void SystemStatusForm_Activated(object sender, System.EventArgs e)
    {
        //aggiorna la licenza in base allo stato del server o del client
        var diag = new LicenceDialogSYSTEM(wl, LogWriter, configDir, serverFileName, portFileName, currentCfg.theme);
        //to refresh VALUE
        diag.checkLicenseSystemStatus(labelLicenseExpiration);
    }


    private void MostraVersione()
    {
        try
        {
            // The search includes child controls because labelVersion sits inside
            // groupBoxAgentType rather than directly on the form; matches that are not Labels are
            // skipped and the first Label wins.
            Control[] trovati = this.Controls.Find("labelVersion", true);
            foreach(Control c in trovati)
            {
                Label lbl = c as Label;
                if(lbl == null) continue;
                lbl.Text = "Version " + productVersion;
                return;
            }
            // Reached only when no Label with that name was found anywhere in the control tree.
            LogWriter.LogWrite(LogType.Warning,
                "This window has no Label named 'labelVersion': the installed version is not shown anywhere. Add it from the designer.");
        }
        catch(System.Exception exc)
        {
            LogWriter.LogWrite(LogType.Warning, "Cannot show the version: " + exc.Message);
        }
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        // InitializeComponent never assigns components, so this branch is skipped and only the
        // base class releases the controls.
        if(disposing && (components != null))
            components.Dispose();

        base.Dispose(disposing);
    }

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SystemStatusForm));
        this.MonitorPanel = new System.Windows.Forms.Panel();
        this.labelLastTimeCheck = new System.Windows.Forms.Label();
        this.groupBox1 = new System.Windows.Forms.GroupBox();
        this.buttonEditLicense = new System.Windows.Forms.Button();
        this.labelLicenseExpiration = new System.Windows.Forms.Label();
        this.groupBox2 = new System.Windows.Forms.GroupBox();
        this.edServerPort = new System.Windows.Forms.TextBox();
        this.label3 = new System.Windows.Forms.Label();
        this.label1 = new System.Windows.Forms.Label();
        this.edServerPath = new System.Windows.Forms.TextBox();
        this.groupBoxAgentType = new System.Windows.Forms.GroupBox();
        this.radioButtonRDSH = new System.Windows.Forms.CheckBox();
        this.radioButtonDatastore = new System.Windows.Forms.CheckBox();
        this.label2 = new System.Windows.Forms.Label();
        this.groupBoxServices = new System.Windows.Forms.GroupBox();
        this.checkBoxLOGON = new System.Windows.Forms.Label();
        this.checkBoxTCP = new System.Windows.Forms.Label();
        this.buttonStopSrv = new System.Windows.Forms.Button();
        this.buttonStartSrv = new System.Windows.Forms.Button();
        this.groupBoxInstallDir = new System.Windows.Forms.GroupBox();
        this.installDirText = new System.Windows.Forms.TextBox();
        this.labelVersion = new System.Windows.Forms.Label();
        this.MonitorPanel.SuspendLayout();
        this.groupBox1.SuspendLayout();
        this.groupBox2.SuspendLayout();
        this.groupBoxAgentType.SuspendLayout();
        this.groupBoxServices.SuspendLayout();
        this.groupBoxInstallDir.SuspendLayout();
        this.SuspendLayout();
        // 
        // MonitorPanel
        // 
        this.MonitorPanel.BackColor = System.Drawing.SystemColors.ButtonHighlight;
        this.MonitorPanel.Controls.Add(this.labelLastTimeCheck);
        this.MonitorPanel.Controls.Add(this.groupBox1);
        this.MonitorPanel.Controls.Add(this.groupBox2);
        this.MonitorPanel.Controls.Add(this.groupBoxAgentType);
        this.MonitorPanel.Controls.Add(this.groupBoxServices);
        this.MonitorPanel.Controls.Add(this.groupBoxInstallDir);
        this.MonitorPanel.Dock = System.Windows.Forms.DockStyle.Fill;
        this.MonitorPanel.Location = new System.Drawing.Point(0, 0);
        this.MonitorPanel.Margin = new System.Windows.Forms.Padding(2);
        this.MonitorPanel.Name = "MonitorPanel";
        this.MonitorPanel.Size = new System.Drawing.Size(386, 285);
        this.MonitorPanel.TabIndex = 0;
        // 
        // labelLastTimeCheck
        // 
        this.labelLastTimeCheck.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
        this.labelLastTimeCheck.Location = new System.Drawing.Point(9, 292);
        this.labelLastTimeCheck.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
        this.labelLastTimeCheck.Name = "labelLastTimeCheck";
        this.labelLastTimeCheck.Size = new System.Drawing.Size(365, 24);
        this.labelLastTimeCheck.TabIndex = 13;
        this.labelLastTimeCheck.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
        // 
        // groupBox1
        // 
        this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
        this.groupBox1.Controls.Add(this.buttonEditLicense);
        this.groupBox1.Controls.Add(this.labelLicenseExpiration);
        this.groupBox1.Location = new System.Drawing.Point(10, 229);
        this.groupBox1.Name = "groupBox1";
        this.groupBox1.Size = new System.Drawing.Size(365, 53);
        this.groupBox1.TabIndex = 12;
        this.groupBox1.TabStop = false;
        this.groupBox1.Text = "License";
        // 
        // buttonEditLicense
        // 
        this.buttonEditLicense.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
        this.buttonEditLicense.Location = new System.Drawing.Point(284, 20);
        this.buttonEditLicense.Margin = new System.Windows.Forms.Padding(2);
        this.buttonEditLicense.Name = "buttonEditLicense";
        this.buttonEditLicense.Size = new System.Drawing.Size(76, 23);
        this.buttonEditLicense.TabIndex = 5;
        this.buttonEditLicense.Text = "Add license";
        this.buttonEditLicense.UseVisualStyleBackColor = true;
        this.buttonEditLicense.Click += new System.EventHandler(this.buttonEditLicense_Click);
        // 
        // labelLicenseExpiration
        // 
        this.labelLicenseExpiration.Location = new System.Drawing.Point(8, 25);
        this.labelLicenseExpiration.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
        this.labelLicenseExpiration.Name = "labelLicenseExpiration";
        this.labelLicenseExpiration.Size = new System.Drawing.Size(278, 24);
        this.labelLicenseExpiration.TabIndex = 0;
        // 
        // groupBox2
        // 
        this.groupBox2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
        this.groupBox2.Controls.Add(this.edServerPort);
        this.groupBox2.Controls.Add(this.label3);
        this.groupBox2.Controls.Add(this.label1);
        this.groupBox2.Controls.Add(this.edServerPath);
        this.groupBox2.Location = new System.Drawing.Point(199, 11);
        this.groupBox2.Name = "groupBox2";
        this.groupBox2.Size = new System.Drawing.Size(175, 73);
        this.groupBox2.TabIndex = 11;
        this.groupBox2.TabStop = false;
        this.groupBox2.Text = "Datastore and port";
        // 
        // edServerPort
        // 
        this.edServerPort.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
        this.edServerPort.Enabled = false;
        this.edServerPort.Location = new System.Drawing.Point(56, 44);
        this.edServerPort.Margin = new System.Windows.Forms.Padding(2);
        this.edServerPort.Name = "edServerPort";
        this.edServerPort.ReadOnly = true;
        this.edServerPort.Size = new System.Drawing.Size(44, 20);
        this.edServerPort.TabIndex = 20;
        // 
        // label3
        // 
        this.label3.Location = new System.Drawing.Point(8, 47);
        this.label3.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
        this.label3.Name = "label3";
        this.label3.Size = new System.Drawing.Size(46, 18);
        this.label3.TabIndex = 19;
        this.label3.Text = "Port";
        // 
        // label1
        // 
        this.label1.Location = new System.Drawing.Point(8, 23);
        this.label1.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
        this.label1.Name = "label1";
        this.label1.Size = new System.Drawing.Size(46, 18);
        this.label1.TabIndex = 18;
        this.label1.Text = "Address";
        // 
        // edServerPath
        // 
        this.edServerPath.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
        this.edServerPath.Enabled = false;
        this.edServerPath.Location = new System.Drawing.Point(56, 20);
        this.edServerPath.Margin = new System.Windows.Forms.Padding(2);
        this.edServerPath.Name = "edServerPath";
        this.edServerPath.ReadOnly = true;
        this.edServerPath.Size = new System.Drawing.Size(113, 20);
        this.edServerPath.TabIndex = 17;
        // 
        // groupBoxAgentType
        // 
        this.groupBoxAgentType.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
        this.groupBoxAgentType.Controls.Add(this.labelVersion);
        this.groupBoxAgentType.Controls.Add(this.radioButtonRDSH);
        this.groupBoxAgentType.Controls.Add(this.radioButtonDatastore);
        this.groupBoxAgentType.Controls.Add(this.label2);
        this.groupBoxAgentType.Location = new System.Drawing.Point(10, 11);
        this.groupBoxAgentType.Name = "groupBoxAgentType";
        this.groupBoxAgentType.Size = new System.Drawing.Size(183, 73);
        this.groupBoxAgentType.TabIndex = 9;
        this.groupBoxAgentType.TabStop = false;
        this.groupBoxAgentType.Text = "Role";
        // 
        // radioButtonRDSH
        // 
        this.radioButtonRDSH.AutoSize = true;
        this.radioButtonRDSH.Enabled = false;
        this.radioButtonRDSH.Location = new System.Drawing.Point(8, 45);
        this.radioButtonRDSH.Margin = new System.Windows.Forms.Padding(2);
        this.radioButtonRDSH.Name = "radioButtonRDSH";
        this.radioButtonRDSH.Size = new System.Drawing.Size(54, 17);
        this.radioButtonRDSH.TabIndex = 14;
        this.radioButtonRDSH.Text = "Agent";
        this.radioButtonRDSH.UseVisualStyleBackColor = true;
        // 
        // radioButtonDatastore
        // 
        this.radioButtonDatastore.AutoSize = true;
        this.radioButtonDatastore.Enabled = false;
        this.radioButtonDatastore.Location = new System.Drawing.Point(8, 24);
        this.radioButtonDatastore.Margin = new System.Windows.Forms.Padding(2);
        this.radioButtonDatastore.Name = "radioButtonDatastore";
        this.radioButtonDatastore.Size = new System.Drawing.Size(72, 17);
        this.radioButtonDatastore.TabIndex = 6;
        this.radioButtonDatastore.Text = "Datastore";
        this.radioButtonDatastore.UseVisualStyleBackColor = true;
        // 
        // label2
        // 
        this.label2.AutoSize = true;
        this.label2.Location = new System.Drawing.Point(5, 24);
        this.label2.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
        this.label2.Name = "label2";
        this.label2.Size = new System.Drawing.Size(0, 13);
        this.label2.TabIndex = 1;
        // 
        // groupBoxServices
        // 
        this.groupBoxServices.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
        this.groupBoxServices.Controls.Add(this.checkBoxLOGON);
        this.groupBoxServices.Controls.Add(this.checkBoxTCP);
        this.groupBoxServices.Controls.Add(this.buttonStopSrv);
        this.groupBoxServices.Controls.Add(this.buttonStartSrv);
        this.groupBoxServices.Location = new System.Drawing.Point(10, 150);
        this.groupBoxServices.Name = "groupBoxServices";
        this.groupBoxServices.Size = new System.Drawing.Size(365, 73);
        this.groupBoxServices.TabIndex = 8;
        this.groupBoxServices.TabStop = false;
        this.groupBoxServices.Text = "Services status";
        this.groupBoxServices.Enter += new System.EventHandler(this.groupBoxServices_Enter);
        // 
        // checkBoxLOGON
        // 
        this.checkBoxLOGON.Location = new System.Drawing.Point(8, 46);
        this.checkBoxLOGON.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
        this.checkBoxLOGON.Name = "checkBoxLOGON";
        this.checkBoxLOGON.Size = new System.Drawing.Size(212, 19);
        this.checkBoxLOGON.TabIndex = 7;
        this.checkBoxLOGON.Text = "Service LOGON";
        // 
        // checkBoxTCP
        // 
        this.checkBoxTCP.Location = new System.Drawing.Point(8, 24);
        this.checkBoxTCP.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
        this.checkBoxTCP.Name = "checkBoxTCP";
        this.checkBoxTCP.Size = new System.Drawing.Size(212, 19);
        this.checkBoxTCP.TabIndex = 6;
        this.checkBoxTCP.Text = "Service TCP";
        // 
        // buttonStopSrv
        // 
        this.buttonStopSrv.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
        this.buttonStopSrv.Location = new System.Drawing.Point(302, 41);
        this.buttonStopSrv.Margin = new System.Windows.Forms.Padding(2);
        this.buttonStopSrv.Name = "buttonStopSrv";
        this.buttonStopSrv.Size = new System.Drawing.Size(58, 23);
        this.buttonStopSrv.TabIndex = 5;
        this.buttonStopSrv.Text = "Stop";
        this.buttonStopSrv.UseVisualStyleBackColor = true;
        this.buttonStopSrv.Visible = false;
        this.buttonStopSrv.Click += new System.EventHandler(this.buttonStopSrv_Click);
        // 
        // buttonStartSrv
        // 
        this.buttonStartSrv.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
        this.buttonStartSrv.Location = new System.Drawing.Point(241, 41);
        this.buttonStartSrv.Margin = new System.Windows.Forms.Padding(2);
        this.buttonStartSrv.Name = "buttonStartSrv";
        this.buttonStartSrv.Size = new System.Drawing.Size(58, 23);
        this.buttonStartSrv.TabIndex = 4;
        this.buttonStartSrv.Text = "Start";
        this.buttonStartSrv.UseVisualStyleBackColor = true;
        this.buttonStartSrv.Visible = false;
        this.buttonStartSrv.Click += new System.EventHandler(this.buttonStartSrv_Click);
        // 
        // groupBoxInstallDir
        // 
        this.groupBoxInstallDir.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
        this.groupBoxInstallDir.Controls.Add(this.installDirText);
        this.groupBoxInstallDir.Location = new System.Drawing.Point(10, 90);
        this.groupBoxInstallDir.Name = "groupBoxInstallDir";
        this.groupBoxInstallDir.Size = new System.Drawing.Size(365, 53);
        this.groupBoxInstallDir.TabIndex = 7;
        this.groupBoxInstallDir.TabStop = false;
        this.groupBoxInstallDir.Text = "Installation folder";
        // 
        // installDirText
        // 
        this.installDirText.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
        this.installDirText.Enabled = false;
        this.installDirText.Location = new System.Drawing.Point(8, 21);
        this.installDirText.Margin = new System.Windows.Forms.Padding(2);
        this.installDirText.Name = "installDirText";
        this.installDirText.ReadOnly = true;
        this.installDirText.Size = new System.Drawing.Size(354, 20);
        this.installDirText.TabIndex = 0;
        // 
        // labelVersion
        // 
        this.labelVersion.Location = new System.Drawing.Point(96, 24);
        this.labelVersion.Name = "labelVersion";
        this.labelVersion.Size = new System.Drawing.Size(80, 30);
        this.labelVersion.TabIndex = 15;
        // 
        // SystemStatusForm
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(386, 320);
        this.Controls.Add(this.MonitorPanel);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
        this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
        this.Margin = new System.Windows.Forms.Padding(2);
        this.Name = "SystemStatusForm";
        this.Text = "System status";
        this.Activated += new System.EventHandler(this.SystemStatusForm_Activated);
        this.MonitorPanel.ResumeLayout(false);
        this.groupBox1.ResumeLayout(false);
        this.groupBox2.ResumeLayout(false);
        this.groupBox2.PerformLayout();
        this.groupBoxAgentType.ResumeLayout(false);
        this.groupBoxAgentType.PerformLayout();
        this.groupBoxServices.ResumeLayout(false);
        this.groupBoxInstallDir.ResumeLayout(false);
        this.groupBoxInstallDir.PerformLayout();
        this.ResumeLayout(false);

    }
}
