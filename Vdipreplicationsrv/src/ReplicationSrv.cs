/*
 * Runs a Windows service that syncs configuration between machines over TCP, as either the server
 * that receives or a client that sends. The constructor does all setup when the process starts: it
 * takes the product name from the label, builds the log and config paths under C:\ProgramData,
 * reads the XML settings and debug flags, and reads the server address, role and port. OnStart
 * then starts a receiving thread when the role is server, or a sending thread pointed at the
 * server address. OnStop calls stop and then Dispose. Paths, role and port are static fields that
 * the constructor fills before OnStart reads them.
 */
using System;
using System.ServiceProcess;
using System.Threading;
using System.Text.RegularExpressions;
using System.IO;
using System.Collections;
using System.Net.Sockets;
using System.Net.NetworkInformation;

public class ReplicationSrv : System.ServiceProcess.ServiceBase {
    #region private constants

    /// <summary>
    /// Replaced by the out value of ReadXmlComplete in the constructor.
    /// </summary>
    internal static ConfigSettings currentCfg = new ConfigSettings();

    private static String productName = "";
    private static String productVersion = "";

    public static string logDirectory = "";
    public static string logFileNameSERVICE = "replicationSrv.log";
    public static string logFileNameTCP = "replication.log";
    public static string configDir = "";
    public static string iconsDir = "";
    public static string scriptDir = "";
    public static string registryDir = "";
    public static string filesDir = "";

    internal static string serverFileName = "server.cfg";
    internal static string portFileName = "port.cfg";
    internal static string menuFileName = "menu.cfg";
    internal static string settingsFileName = "settings.cfg";
    internal static string lockFileName = "lock.cfg";
    internal static string licenseFileName = "license.lic";
    internal static string containerFileName = "container.cfg";
    internal static string agentsFileName = "agents.cfg";

    internal static bool debugFound = false;
    internal static string debugValue = "";

    /// <summary>
    /// Holds seven of the config file names, all but agents.cfg. Strings can sit in an IEnumerable
    /// array because string implements IEnumerable.
    /// </summary>
    internal static IEnumerable[] listSYNCFileCFG = { serverFileName, portFileName, menuFileName, settingsFileName, lockFileName, licenseFileName, containerFileName };
    internal static string watcherFilterCFG = "*.cfg";
    /// <summary>
    /// Matches names made only of letters, digits, underscore and hyphen, with one of the listed
    /// extensions at the very end, for example "start_up.ps1". Extension case must match exactly,
    /// except that icons may use ".ICO" or ".ico".
    /// </summary>
    public static Regex watcherFilterFILES = new Regex(@"([A-Za-z0-9_-]+)\.(ICO|ico|ps1|cmd|bat|vbs|reg|lic)$", RegexOptions.RightToLeft);

    public static LogWriter LogWriterSERVICE = new LogWriter();
    public static LogWriter LogWriterTCP = new LogWriter();

    public static FileSystemWatcher watcherCFG = new FileSystemWatcher();

    public static bool debugService = false;
    public static bool debugTcp = false;
    public static string exeServiceName = "SRV";
    public static string exeTcpName = "TCP";

    /// <summary>
    /// True selects the receiving role in OnStart and stop. It stays false if the constructor
    /// returns before reading server values.
    /// </summary>
    public static bool server = false;
    public static string serverIpValue = "";
    public static string myIp = "";
    /// <summary>
    /// Kept at 3003 only if getServerAndPortValues never returns normally. That call assigns it
    /// through an out parameter, so a normal return always overwrites it.
    /// </summary>
    public static int serverPortInt = 3003;

                
    #endregion

    private string sSource;
    private string sLog;
    #region Constructor/Destructor
    public ReplicationSrv() {
        // productName still holds its empty initial value here, so sSource is assigned again at
        // the end of the constructor.
        this.sSource = productName + " Service";
        this.sLog = "Application";

        Whitelabel whitelabel = new Whitelabel();
        productName = whitelabel.GetProgramName;
        productVersion = whitelabel.GetVersion;

        // Every config and log path is built from the label name, so the branding decides where
        // the service reads and writes.
        logDirectory = @"C:\ProgramData\" + productName + @"\Logs";
        configDir = @"C:\ProgramData\" + productName + @"\Config";
        iconsDir = Path.Combine(configDir, "Icons");
        scriptDir = Path.Combine(configDir, "Script");
        registryDir = Path.Combine(configDir, "Registry");
        filesDir = Path.Combine(configDir, "Files");

        LogWriterSERVICE = new LogWriter("", logDirectory, logFileNameSERVICE, exeServiceName);//Filepath | Directory | logName | executable
        LogWriterTCP = new LogWriter("", logDirectory, logFileNameTCP, exeTcpName);

        // Debug logging stays off until the settings are read. The service log takes debugService
        // below, and the TCP log takes debugTcp.
        LogWriterSERVICE.setDebug(false);
        LogWriterTCP.setDebug(false);
        CanPauseAndContinue = true;
        CanHandleSessionChangeEvent = true;
        ServiceName = productName + " Service";

        LogWriterSERVICE.LogWrite(LogType.Info, "Config file params reading...");
        // On failure the constructor stops here, so server stays false and serverIpValue stays
        // empty. OnStart then only logs "Check server.cfg", or logs the configuration error if the
        // name is empty.
        if (!XMLConfigReader.ReadXmlComplete(productName, productVersion, logDirectory, logFileNameSERVICE, LogWriterSERVICE, configDir, settingsFileName, exeServiceName, agentsFileName, containerFileName, out currentCfg, out debugService)) {
            LogWriterSERVICE.LogWrite(LogType.Warning, "Config file not loaded");
            Dispose(true);
            return;
        }

        LogWriterSERVICE.setDebug(debugService);
    
        try {
            // If this throws, debugTcp keeps false and TCP logging stays non-debug.
            debugTcp = XMLConfigReader.ReadDebugNode(productName, productVersion, logDirectory, logFileNameTCP, LogWriterTCP, configDir, settingsFileName, exeTcpName);
            LogWriterTCP.LogWrite("Read .config... End");

        } catch (Exception ecc) {
            LogWriterTCP.LogWrite(LogType.Error, "Error: Reading CFG debug param from configuration: " + ecc.Message);
        }

        LogWriterTCP.setDebug(debugTcp);

        // InitializeComponent overwrites ServiceName with "ServiceProfiler", so the label-based
        // name set above is set again after it.
        InitializeComponent();
        ServiceName = productName + " Service";

        try {
            if (!Directory.Exists(configDir)) {
                Directory.CreateDirectory(configDir);
            }

            // The config directory is created first so the steps that follow can work under it.
            ProfilerServices.setProgramIcon(LogWriterSERVICE, whitelabel);
            
            ProfilerServices.getServerAndPortValues(LogWriterSERVICE, configDir, serverFileName, portFileName, out serverIpValue, out server, out serverPortInt);
            
            // An empty address ends the constructor without resetting sSource and sLog. OnStart
            // still runs, and with server false it logs the server file check.
            if (serverIpValue == "") {
                LogWriterSERVICE.LogWrite(LogType.Error, "Error reading server values!");
                return;
            }

        } catch (Exception cc) {
            LogWriterSERVICE.LogWrite(LogType.Error, cc.Message);
        }

        this.sSource = productName + " Service";
        this.sLog = "Application";
    } // End Constructor

    // Dispose( bool disposing )
    // Executes in two distinct scenarios.
    // 
    // If disposing equals true, the method has been called directly
    // or indirectly by a user's code. Managed and unmanaged resources
    // can be disposed.
    // 
    // If disposing equals false, the method has been called by the
    // runtime from inside the finalizer and you should not reference
    // other objects. Only unmanaged resources can be disposed.

    #endregion
    // OnStart(): Put startup code here
    //  - Start threads, get inital data, etc.
    //

    #region Service Events

    public TcpSyncSend threadSender;

    protected override void OnStart(string[] args) {
        // Starts nothing unless the product name is neither empty nor "White Label Program".
        // Either of those values sends it to the error branch.
        if (productName != "White Label Program" && productName != "") {
            try {
                LogWriterSERVICE.LogWrite("Service - Start " + productName + " service...");
                LogWriterSERVICE.LogWrite("Service - logDirectory      -> " + logDirectory);
                LogWriterSERVICE.LogWrite("Service - logFileNameSrv    -> " + logFileNameSERVICE);
                LogWriterSERVICE.LogWrite("Service - logFileNameReplication    -> " + logFileNameTCP);
                LogWriterSERVICE.LogWrite("Service - configPath        -> " + configDir);
                LogWriterSERVICE.LogWrite("Service - configFileName    -> " + serverFileName);

                LogWriterSERVICE.LogWrite(LogType.Info, "Config file params reading...");

                // The server role takes precedence over the address. A client needs a non-blank
                // address after trimming.
                if (server) {
                    startloopReceive();
                } else if (serverIpValue.Trim() != "") {
                    startloopSend(serverIpValue);
                } else {
                    LogWriterSERVICE.LogWrite(LogType.Error, "Check " + serverFileName);
                }
            } catch (Exception ex) {
                LogWriterSERVICE.LogWrite(LogType.Error, "Service: " + ex.ToString());
            }

        } else {
            LogWriterSERVICE.LogWrite(LogType.Error, "NO CONFIGURATION SET. DO A RE-COMPILE AND RELOAD THE ASSEMBLY.");
            return;
        }
    }
    // OnStop(): Put your stop code here
    // - Stop threads, set final data, etc.
    protected override void OnStop() {
        LogWriterSERVICE.LogWrite("OnStop()");
    
        try {
            // stop runs before Dispose so the worker thread is asked to end before the component
            // container is released.
            stop();
            Dispose(true);
        } catch (Exception cc) {
            LogWriterSERVICE.LogWrite(LogType.Error, cc.Message);
        }
    }

    public void startloopSend(string serverIp) {
        LogWriterTCP.LogWrite("CLIENT initializing...");

        // The sender keeps a reference in threadSender so stop can reach it later.
        threadSender = new TcpSyncSend(configDir, LogWriterTCP, serverPortInt, serverIp, 10000);
        // startSending runs on its own thread so OnStart returns without waiting on the network
        // loop.
        new Thread(new ThreadStart(threadSender.startSending)).Start();
    }

    public void startloopReceive() {
        LogWriterTCP.LogWrite("Service - Sync Server initializing...");
        // The receiver is only a local here, because stopping goes through the static
        // TcpXmlSyncReceive.stop.
        TcpXmlSyncReceive receiver = new TcpXmlSyncReceive(configDir, LogWriterTCP, serverPortInt);

        new Thread(new ThreadStart(receiver.startListening)).Start();
        LogWriterTCP.LogWrite("Service - Sync Server initialized succesfully");
    }

    public void stop() {
        LogWriterSERVICE.LogWrite("Stopping service " + productName + " ...");
        try {
            // In client mode, threadSender is null if no sender was ever started. The resulting
            // exception is caught and logged below.
            if (!server) {
                LogWriterTCP.LogWrite(LogType.Info, "Stopping sender...");
                threadSender.stopSending();
            } else {
                LogWriterTCP.LogWrite(LogType.Info, "Stopping listener...");
                TcpXmlSyncReceive.stop();
            }
        } catch (Exception cc) {
            LogWriterTCP.LogWrite(LogType.Error, cc.Message);
        }
    }
    #endregion

    #region Properties
    #endregion

    #region Designer Generated Code

    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Called from OnStop and from the constructor when the settings fail to load. It releases the
    /// designer container only when disposing is true.
    /// </summary>
    protected override void Dispose( bool disposing ) {
        if( disposing ) {
            if(components != null) {
              components.Dispose();
            }
        }                    
        base.Dispose( disposing );
    }

    /// <summary>
    /// Sets ServiceName to "ServiceProfiler". For that reason the constructor sets the label-based
    /// name again after calling it.
    /// </summary>
    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        this.ServiceName = "ServiceProfiler";
    }

    #endregion
}



static class Program {
    /// <summary>
    /// The constructor, with all its config reading, runs before Run hands the service to the
    /// service control manager. Run blocks until the service stops.
    /// </summary>
    static void Main() {
        System.ServiceProcess.ServiceBase.Run(new ReplicationSrv());
    }
}
