/*
 * Runs as a Windows service that, on each session logon, looks up the user name through the WTS
 * API and launches a separate profiler executable, passing it the user name and session id as
 * AES-encrypted, Base64-encoded XML. The constructor loads branding, log paths and the
 * configuration, and OnStart then reconciles machine registry tweaks and starts two threading
 * timers. One timer checks every 60 seconds whether this machine's container name or the write
 * time of settings.cfg has changed; if so it re-reads the configuration, swaps the static
 * currentCfg and applies the registry defaults again. The other purges old logs five minutes after
 * start and daily after that, and OnStop disposes both timers.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Xml;
using System.IO;
using Garnelix;
using System.Diagnostics;
using System.Text;
using System.Security.Cryptography;
using System.Threading;

/// <summary>
/// ServiceBase.Run blocks and hands the single LogonSrv instance to the service control manager,
/// which then calls its OnStart, OnSessionChange and OnStop overrides.
/// </summary>
static class Program
{
    /// <summary>
    /// Main entry point
    /// </summary>
    static void Main()
    {
        var ServicesToRun = new ServiceBase[]
        {
            new LogonSrv()
        };
        ServiceBase.Run(ServicesToRun);
    }
}

/// <summary>
///	VDI Profiler Service
/// </summary>

public class LogonSrv : ServiceBase
{
    #region "P/Invoke"
    /// <summary>
    /// 0x0080 is the Win32 WM_SETICON message value; SetConsoleIcon sends it twice, with wParam 0
    /// and 1, to set both icon sizes.
    /// </summary>
    public enum WinMessages : uint { SETICON = 0x0080 }
    /// <summary>
    /// No CharSet is given, so strings marshal as ANSI. That is why GetUsernameBySessionId reads
    /// the returned buffer with PtrToStringAnsi. Every buffer this call fills must be released with
    /// WTSFreeMemory.
    /// </summary>
    [DllImport("Wtsapi32.dll", EntryPoint = "WTSQuerySessionInformation")]
    internal static extern bool WTSQuerySessionInformation(
    IntPtr hServer, int sessionId, WtsInfoClass wtsInfoClass, out IntPtr ppBuffer, out int pBytesReturned);

    [DllImport("Wtsapi32.dll", EntryPoint = "WTSFreeMemory")]
    internal static extern void WTSFreeMemory(IntPtr pointer);

    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    static extern IntPtr SendMessage(IntPtr hWnd, int Msg, int wParam, IntPtr lParam);

    /// <summary>
    /// The members are passed to native code by ordinal, so their order must match the native
    /// WTS_INFO_CLASS order. WTSUserName is 5 and WTSDomainName is 7, the only two used here.
    /// </summary>
    public enum WtsInfoClass
    {
        WTSInitialProgram,
        WTSApplicationName,
        WTSWorkingDirectory,
        WTSOEMId,
        WTSSessionId,
        WTSUserName,
        WTSWinStationName,
        WTSDomainName,
        WTSConnectState,
        WTSClientBuildNumber,
        WTSClientName,
        WTSClientDirectory,
        WTSClientProductId,
        WTSClientHardwareId,
        WTSClientAddress,
        WTSClientDisplay,
        WTSClientProtocolType,
        WTSIdleTime,
        WTSLogonTime,
        WTSIncomingBytes,
        WTSOutgoingBytes,
        WTSIncomingFrames,
        WTSOutgoingFrames,
        WTSClientInfo,
        WTSSessionInfo
    }
    #endregion "P/Invoke"

    #region "Local variables"
    /// <summary>
    /// Shared across threads: the session-change handler reads it while the container-watch timer
    /// thread may replace it with a newly read object. A reader sees either the whole old object or
    /// the whole new one, never a mix.
    /// </summary>
    internal static ConfigSettings currentCfg = new ConfigSettings();

    /// <summary>
    /// Filled from branding in the constructor; OnStart refuses to start the timers while this is
    /// empty or still the literal default name.
    /// </summary>
    private static string productName = "";
    private static string productVersion = "";
    public static string logDirectory = "";
    public static string logFileNameSERVICE = "logonSrv.log";
    public static string logFileNameSESSION = "logon.log";
    public static string configDir = "";

    internal static string menuFileName = "menu.cfg";
    internal static string settingsFileName = "settings.cfg";
    public static string agentsFileName = "agents.cfg";
    internal static string containerFileName = "container.cfg";
    internal static bool debugFound = false;
    internal static string debugValue = "";

    internal static System.Collections.IEnumerable[] listSYNCFile = new string[] { menuFileName, settingsFileName };
    internal static string watcherFilter = "*.cfg";

    public static LogWriter LogWriterSERVICE = new LogWriter();
    public static LogWriter LogWriterSESSION = new LogWriter();

    public static FileSystemWatcher watcher = new FileSystemWatcher();
    public static bool debugService = false;
    public static bool debugLogons = false;

    /// <summary>
    /// Short tags handed to the two LogWriter instances and the config reader so service entries
    /// and session entries can be told apart.
    /// </summary>
    public static string exeServiceName = "SRV";
    public static string exeSessionName = "SSN";
    static Utility utilSESSION = null;

    private static byte[] key = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
    /// <summary>
    /// Converted to bytes with UTF-8 and used as the AES key in EncryptString. AES accepts only 16,
    /// 24 or 32 key bytes; any other length makes the key assignment throw, which startComposition
    /// catches and logs.
    /// </summary>
    private static string secretKey = "REPLACE_WITH_32_CHARACTER_SECRET";


    /// <summary>
    /// Used as both the first delay and the period of containerTimer_, so the first configuration
    /// check runs one minute after OnStart.
    /// </summary>
    private static readonly TimeSpan ContainerCheckInterval = TimeSpan.FromSeconds(60);
    /// <summary>
    /// Held in a field so the timer stays referenced; an unreferenced System.Threading.Timer can be
    /// garbage collected and stop firing.
    /// </summary>
    private Timer containerTimer_;

    private static readonly TimeSpan LogRetentionInterval = TimeSpan.FromHours(24);
    /// <summary>
    /// The first sweep waits five minutes after start, then LogRetentionInterval repeats it every
    /// 24 hours.
    /// </summary>
    private static readonly TimeSpan LogRetentionFirstRun = TimeSpan.FromMinutes(5);
    private Timer logRetentionTimer_;

    /// <summary>
    /// Field initializers run before the constructor body, so productName is still empty here; the
    /// constructor recomputes sSource after branding has been loaded.
    /// </summary>
    string sSource = productName + " Service";
    string sLog = "Application";
    /// <summary>
    /// Baselines for CheckConfigurationChanged. They move only after a successful re-read, so a
    /// failed read is detected again and retried on the next tick.
    /// </summary>
    string containerInUse_ = "";
    DateTime settingsWrittenUtc_ = DateTime.MinValue;


    private IContainer components;
    #endregion "Local variables"

    /// <summary>
    /// Setup order matters: branding and paths first, then the two log writers, then the full
    /// configuration read, the session debug flag, the Utility helper, the service name, the icon
    /// and the event source. If the configuration cannot be read, the constructor disposes itself
    /// and returns before any later step.
    /// </summary>
    public LogonSrv()
    {
        Whitelabel initialBranding = new Whitelabel();
        productName = initialBranding.GetProgramName;
        productVersion = initialBranding.GetVersion;
        logDirectory = "C:\\ProgramData\\" + productName + "\\Logs";
        configDir = "C:\\ProgramData\\" + productName + "\\Config";

        LogWriterSERVICE = new LogWriter("", logDirectory, logFileNameSERVICE, exeServiceName);
        LogWriterSESSION = new LogWriter("", logDirectory, logFileNameSESSION, exeSessionName);
        LogWriterSERVICE.setDebug(false);
        LogWriterSESSION.setDebug(false);

        this.CanPauseAndContinue = true;
        this.CanHandleSessionChangeEvent = true;
        this.ServiceName = productName + " Service";

        LogWriterSERVICE.LogWrite(LogType.Info, "Config file params reading...");

        // Fills the shared currentCfg and the service debug flag through out parameters; a false
        // return aborts the rest of the constructor.
        if (!XMLConfigReader.ReadXmlComplete(productName, productVersion,
                                             logDirectory, logFileNameSERVICE, LogWriterSERVICE,
                                             configDir, settingsFileName, exeServiceName, agentsFileName, containerFileName,
                                             out currentCfg, out debugService))
        {
            LogWriterSERVICE.LogWrite(LogType.Warning, "Config file not loaded");
            Dispose(true);
            return;
        }

        // From here on, the service log follows the debug flag read from the configuration rather
        // than the false set above.
        LogWriterSERVICE.setDebug(debugService);

        //session logged
        try
        {
            // A separate debug flag for the session log. A failure here is only logged, and
            // debugLogons keeps its false default.
            debugLogons = XMLConfigReader.ReadDebugNode(productName, productVersion,
                                                        logDirectory, logFileNameSESSION, LogWriterSESSION,
                                                        configDir, settingsFileName, exeSessionName);
            LogWriterSESSION.LogWrite("Read .config... End");
        }
        catch (Exception ex)
        {
            LogWriterSESSION.LogWrite(LogType.Error, "Error: Reading CFG debug param from configuration: " + ex.Message);
        }


        LogWriterSESSION.setDebug(debugLogons);

        utilSESSION = new Utility(productName, productVersion, configDir, logDirectory, logFileNameSESSION, LogWriterSESSION);

        // InitializeComponent assigns a fixed ServiceName, so the branded name must be set again
        // after it, as the next line does.
        InitializeComponent();
        this.ServiceName = productName + " Service";

        try
        {
            if (!Directory.Exists(configDir))
            {
                Directory.CreateDirectory(configDir);
            }
            string sIconFile = initialBranding.GetIconName;

            // When the branded icon resource is missing, the embedded default 48-pixel icon is
            // used instead. Any failure while setting the icon is logged and does not stop the
            // constructor.
            Stream stIcon = AssemblyPositions.getLibraryResourceStream(AssemblyPositions.getAssemblyIcoPath(), initialBranding.GetIconName);
            if (stIcon != null)
            {
                SetConsoleIcon(stIcon);
                LogWriterSERVICE.LogWrite("Set icon... Done.");
            }
            else
            {
                LogWriterSERVICE.LogWrite(LogType.Warning, "Icon not found: " + sIconFile);
                SetConsoleIcon(new System.Drawing.Icon(new MemoryStream(Garnelix.Properties.Resources.ico_default_48)));
            }
        }
        catch (Exception ex)
        {
            LogWriterSERVICE.LogWrite(LogType.Error, "On set icon: " + ex.Message);
        }

        //fine set icon
        sSource = productName + " Service";
        sLog = "Application";

        //  http://support.microsoft.com/kb/817196 
        //  MSG: "The description for Event ID 103 from source Userenv cannot be found. The local computer may not have the necessary registry information or message DLL files to display messages from a remote computer. You may be able to use the /AUXSOURCE= flag to retrieve this description; see Help and Support for details. The following information is part of the event: sentinel /c,1,productname."
        try
        {
            LogWriterSESSION.LogWrite("Session definition started");

            // Registering an event source needs administrative rights and binds the source to a
            // single log. It is done once and skipped when the source already exists, and a
            // failure is only logged.
            if (!EventLog.SourceExists(sSource))
            {
                //An event source can write events to only one log, such as Application, System, or a custom log.
                //An event source can write to only one log because the operating system looks for an event source's registration information in only one log
                EventLog.CreateEventSource(sSource, sLog);
            }
        }
        catch (Exception ex)
        {
            LogWriterSESSION.LogWrite(LogType.Error, "Service - error definition: " + ex.ToString());
        }
    }


    /// <summary>
    /// Receives events only because the constructor sets CanHandleSessionChangeEvent. Only a logon
    /// starts a composition; logoff, lock and unlock just log the user and session id, and other
    /// reasons are ignored.
    /// </summary>
    [STAThread]
    protected override void OnSessionChange(SessionChangeDescription changeDescription)
    {

        try
        {
            string lUsername = "";

            switch (changeDescription.Reason)
            {

                case SessionChangeReason.SessionLogon:
                    #region sessionLogon
                    lUsername = "";
                    // GetUsernameBySessionId returns "NOT FOUND" rather than throwing when the
                    // query fails. The catch therefore only covers failures of the native call
                    // itself, which leave the name empty.
                    try
                    {
                        // Attempt to retrieve the username via GetUsernameBySessionId.
                        lUsername = GetUsernameBySessionId(changeDescription.SessionId, false);
                    }
                    catch (Exception ex)
                    {
                        LogWriterSESSION.LogWrite(LogType.Error, "Unable to get username");
                    }

                    LogWriterSESSION.LogWrite(lUsername + " ------------------------------------");
                    LogWriterSESSION.LogWrite(lUsername + " Logon detected, start composition...");
                    LogWriterSESSION.LogWrite(lUsername + " ------------------------------------");
                    // startComposition looks up the user name again on its own. For the
                    // administrator check it reads the static currentCfg directly rather than the
                    // cfg argument passed here.
                    startComposition(changeDescription, currentCfg, LogWriterSESSION, utilSESSION);
                    #endregion
                    break;

                case SessionChangeReason.SessionLogoff:
                    lUsername = "";
                    try
                    {
                        // Attempt to retrieve the username via GetUsernameBySessionId.
                        lUsername = GetUsernameBySessionId(changeDescription.SessionId, false);
                    }
                    catch (Exception ex)
                    {
                        LogWriterSESSION.LogWrite(LogType.Error, "Unable to get username");
                    }

                    LogWriterSESSION.LogWrite("Logoff user: " + lUsername + " session id: " + changeDescription.SessionId);
                    break;

                case SessionChangeReason.SessionLock:
                    lUsername = "";
                    try
                    {
                        lUsername = GetUsernameBySessionId(changeDescription.SessionId, false);
                    }
                    catch (Exception ex)
                    {
                        LogWriterSESSION.LogWrite(LogType.Error, "Unable to get username");
                    }
                    LogWriterSESSION.LogWrite("Lock user: " + lUsername + " session id: " + changeDescription.SessionId);
                    break;

                case SessionChangeReason.SessionUnlock:
                    lUsername = "";
                    try
                    {
                        lUsername = GetUsernameBySessionId(changeDescription.SessionId, false);
                    }
                    catch (Exception ex)
                    {
                        LogWriterSESSION.LogWrite(LogType.Error, "Unable to get username");
                    }

                    LogWriterSESSION.LogWrite("Unlock user: " + lUsername + " session id: " + changeDescription.SessionId);
                    break;
            }
        }
        catch (Exception ex)
        {
            // Also catches anything that escapes startComposition, so one failed logon cannot
            // bring down the service's event handling.
            LogWriterSESSION.LogWrite(LogType.Error, "Composition - test operations" + ex.ToString());
        }
    }

    /// <summary>
    /// Registry reconciliation runs first. Log retention and the container watch start afterwards;
    /// the container watch records its baselines against the state just applied.
    /// </summary>
    protected override void OnStart(string[] args)
    {
        if (productName != "White Label Program" && productName != "")
        {
            try
            {

                LogWriterSERVICE.LogWrite("Service - Start " + productName + " service...");
                LogWriterSERVICE.LogWrite("Service - logDirectory      -> " + logDirectory);
                LogWriterSERVICE.LogWrite("Service - logFileNameSrv       -> " + logFileNameSERVICE);
                LogWriterSERVICE.LogWrite("Service - logFileNameLogon       -> " + logFileNameSESSION);
                LogWriterSERVICE.LogWrite("Service - configPath        -> " + configDir);
                LogWriterSERVICE.LogWrite(LogType.Info, "Config file params reading...");

                // Bring this machine's registry up to the configuration, then keep it there:
                // the configuration is sectioned by the container the server assigns (agents.cfg).
                ApplyMachineRegistryDefaults();
                StartLogRetention();
                StartContainerWatch();
            }
            catch (Exception ex)
            {
                LogWriterSERVICE.LogWrite(LogType.Error, "Service: " + ex.ToString());
            }
        }
        else
        {
            LogWriterSERVICE.LogWrite(LogType.Error, "NO CONFIGURATION SET. DO A RE-COMPILE AND RELOAD THE ASSEMBLY.");
            return;
        }
    }

    /// <summary>
    /// Applies the enabled machine registry defaults and restores every tweak that is no longer
    /// enabled. Logs its own roll-up so the service log says what the startup actually did.
    /// </summary>
    private void ApplyMachineRegistryDefaults()
    {
        // Called both from OnStart and from the container-watch timer thread. Every exception is
        // logged and not rethrown, so a failing reconciliation never ends the timer's callbacks.
        try
        {
            RegistryTweakApplier tweaks = new RegistryTweakApplier(LogWriterSERVICE, productName);
            // ReconcileMachine receives only the ids enabled in the current configuration. The
            // Applied, Restored and Failed counters are read afterwards for the summary line.
            tweaks.ReconcileMachine(currentCfg.enabledRegistryDefaultIds());
            LogWriterSERVICE.LogWrite("Machine registry defaults: " + tweaks.Applied + " applied, "
                + tweaks.Restored + " restored, " + tweaks.Failed + " failed.");
        }
        catch (Exception ex)
        {
            LogWriterSERVICE.LogWrite(LogType.Error, "Machine registry defaults: " + ex.ToString());
        }
    }

    /// <summary>
    /// Records the container in use and the date of the settings, then checks periodically for
    /// the things that say the configuration has to be applied again: a different container for
    /// this machine (agents.cfg / container.cfg), or new settings being written (settings.cfg).
    /// Changes are re-read and the machine registry is realigned without waiting for a restart.
    /// </summary>
    private void StartContainerWatch()
    {
        // The baselines are taken before the timer is created, so the first tick, 60 seconds
        // later, compares against the startup state instead of against empty values.
        try
        {
            containerInUse_ = XMLConfigReader.GetContainerNameForCurrentMachine(
                Path.Combine(configDir, agentsFileName), Path.Combine(configDir, containerFileName), LogWriterSERVICE);
            settingsWrittenUtc_ = SettingsWrittenUtc();
            LogWriterSERVICE.LogWrite("Container in use at startup: '" + containerInUse_ +
                "'. Checking for changes to the container and to the settings every " +
                ((int)ContainerCheckInterval.TotalSeconds) + "s.");

            containerTimer_ = new Timer(_ => CheckConfigurationChanged(),
                                        null, ContainerCheckInterval, ContainerCheckInterval);
        }
        catch (Exception ex)
        {
            LogWriterSERVICE.LogWrite(LogType.Error, "Container watch: cannot start - " + ex.ToString());
        }
    }

    /// <summary>
    /// One configuration change is enough to reconfigure: the container the server assigns this
    /// machine, or the settings themselves being written (their date moves).
    /// Sessions already signed in keep the configuration they logged on with.
    /// </summary>
    private void CheckConfigurationChanged()
    {
        // Reads the container name and the settings date, returns early unless one of them moved,
        // then re-reads the whole configuration. Only after that read succeeds does it swap
        // currentCfg, update both baselines and apply the registry defaults again.
        try
        {
            string lCurrentContainerName = XMLConfigReader.GetContainerNameForCurrentMachine(
                Path.Combine(configDir, agentsFileName), Path.Combine(configDir, containerFileName), LogWriterSERVICE);

            // No container answer at all is transient (agents.cfg and container.cfg are mid-rewrite) - leave it for the next tick.
            if (string.IsNullOrEmpty(lCurrentContainerName))
            {
                return;
            }

            DateTime lSettingsWrittenUtc = SettingsWrittenUtc();

            // The comparison ignores case, so a baseline of "Sales" and a current answer of
            // "SALES" count as no change.
            bool lContainerChanged = !string.Equals(lCurrentContainerName, containerInUse_, StringComparison.OrdinalIgnoreCase);
            // MinValue means settings.cfg is missing or its date is unreadable; that is not
            // treated as a change and leaves the baseline as it was. For example, a baseline of
            // 10:00 UTC and a current date of 10:05 UTC triggers a re-read.
            bool lSettingsChanged = lSettingsWrittenUtc != DateTime.MinValue && lSettingsWrittenUtc != settingsWrittenUtc_;

            if (!lContainerChanged && !lSettingsChanged)
            {
                return;
            }

            // If both the container and the settings changed, only the container message is
            // logged; the re-read that follows is the same in both cases.
            if (lContainerChanged)
            {
                LogWriterSERVICE.LogWrite(LogType.Warning, "Container changed from '" + containerInUse_ + "' to '" + lCurrentContainerName + "'. Re-reading the configuration and realigning machine registry settings.");
            }
            else
            {
                LogWriterSERVICE.LogWrite(LogType.Warning, "Settings changed (" + settingsFileName + " written at " + lSettingsWrittenUtc.ToLocalTime().ToString("HH:mm:ss") + "). Re-reading the configuration and realigning machine registry settings.");
            }

            ConfigSettings lNewCfg;
            bool lNewDebug;
            // A false return or a null object leaves currentCfg and both baselines untouched, so
            // the same change is seen again and retried on the next tick.
            if (!XMLConfigReader.ReadXmlComplete(productName, productVersion,
                                                 logDirectory, logFileNameSERVICE, LogWriterSERVICE,
                                                 configDir, settingsFileName, exeServiceName, agentsFileName, containerFileName,
                                                 out lNewCfg, out lNewDebug) ||
                lNewCfg == null)
            {
                LogWriterSERVICE.LogWrite(LogType.Error, "The configuration changed but could not be read. Keeping the current one, retrying in " + ((int)ContainerCheckInterval.TotalSeconds) + "s.");
                return;
            }

            // The shared configuration is replaced before the baselines and before the registry
            // reconcile, so ApplyMachineRegistryDefaults reads the new enabled ids.
            currentCfg = lNewCfg;
            containerInUse_ = lCurrentContainerName;
            settingsWrittenUtc_ = lSettingsWrittenUtc;
            ApplyMachineRegistryDefaults();
        }
        catch (Exception ex)
        {
            LogWriterSERVICE.LogWrite(LogType.Error, "Configuration watch: " + ex.ToString());
        }
    }

    /// <summary>
    /// Date settings.cfg was last written, or DateTime.MinValue when the file is missing or its
    /// date cannot be read.
    /// </summary>
    private DateTime SettingsWrittenUtc()
    {
        // The existence check keeps a missing file from turning into a date, and any other I/O
        // failure is logged as a warning. Both cases return MinValue, which
        // CheckConfigurationChanged treats as no change.
        try
        {
            string lSettingsPath = Path.Combine(configDir, settingsFileName);
            if (!File.Exists(lSettingsPath))
            {
                return DateTime.MinValue;
            }
            return File.GetLastWriteTimeUtc(lSettingsPath);
        }
        catch (Exception ex)
        {
            LogWriterSERVICE.LogWrite(LogType.Warning, "Configuration watch: cannot read the date of " + settingsFileName + " - " + ex.Message);
            return DateTime.MinValue;
        }
    }

    /// <summary>
    /// Applies the configured history policy to the logs a few minutes after startup and
    /// once a day after that, for as long as the service runs.
    /// </summary>
    private void StartLogRetention()
    {
        // Runs SweepLogs on a thread-pool thread five minutes after start and then every 24 hours,
        // until OnStop disposes the timer.
        try
        {
            logRetentionTimer_ = new Timer(_ => SweepLogs(),
                                           null, LogRetentionFirstRun, LogRetentionInterval);
        }
        catch (Exception ex)
        {
            LogWriterSERVICE.LogWrite(LogType.Error, "Log retention: cannot start - " + ex.ToString());
        }
    }

    /// <summary>
    /// One sweep, re-reading the history days first: an edit to settings.cfg then applies to the
    /// next day's sweep as well as to the next boot.
    /// </summary>
    private void SweepLogs()
    {
        try
        {
            // The number of days is looked up again on every sweep, and the summary returned by
            // Purge is written to the service log.
            LogRetention.Outcome lOutcome = LogRetention.Purge(logDirectory, RetentionDays(), LogWriterSERVICE);
            LogWriterSERVICE.LogWrite(lOutcome.Describe());
        }
        catch (Exception ex)
        {
            LogWriterSERVICE.LogWrite(LogType.Error, "Log retention: " + ex.ToString());
        }
    }

    /// <summary>
    /// The history days settings.cfg says now, falling back to the value loaded earlier when
    /// the file cannot be read: retention never reverts to "off" because a re-read failed.
    /// </summary>
    private int RetentionDays()
    {
        // Performs a full configuration read only to get logHistory.Days. A failed or null read
        // falls back to the value in currentCfg, and to 0 when that also lacks logHistory.
        try
        {
            ConfigSettings lCfg;
            bool lDebug;
            if (XMLConfigReader.ReadXmlComplete(productName, productVersion,
                                                logDirectory, logFileNameSERVICE, LogWriterSERVICE,
                                                configDir, settingsFileName, exeServiceName, agentsFileName, containerFileName,
                                                out lCfg, out lDebug) &&
                lCfg != null && lCfg.logHistory != null)
            {
                return lCfg.logHistory.Days;
            }
        }
        catch (Exception ex)
        {
            LogWriterSERVICE.LogWrite(LogType.Warning, "Log retention: cannot re-read the setting, falling back to the one loaded at startup - " + ex.Message);
        }

        return (currentCfg != null && currentCfg.logHistory != null) ? currentCfg.logHistory.Days : 0;
    }

    /// <summary>
    /// Disposing the timers stops any further ticks, although a callback already running may still
    /// finish. stop() only writes a log line before the service disposes itself.
    /// </summary>
    protected override void OnStop()
    {
        LogWriterSERVICE.LogWrite("OnStop()");
        if (logRetentionTimer_ != null)
        {
            logRetentionTimer_.Dispose();
            logRetentionTimer_ = null;
        }
        if (containerTimer_ != null)
        {
            containerTimer_.Dispose();
            containerTimer_ = null;
        }
        try
        {
            stop();
            Dispose(true);
        }
        catch (Exception ex)
        {
            LogWriterSERVICE.LogWrite(LogType.Error, ex.Message);
        }
    }


    /// <summary>
    /// Does nothing on non-NT platforms or for a null stream. Both overloads send the icon handle
    /// to the current process's main window handle, once for each icon size.
    /// </summary>
    public static void SetConsoleIcon(System.IO.Stream iconFileStream)
    {
        if (Environment.OSVersion.Platform == PlatformID.Win32NT)
        {
            if (iconFileStream != null)
            {
                System.Drawing.Icon newIcon = new System.Drawing.Icon(iconFileStream);

                IntPtr hOriginalIcon = Process.GetCurrentProcess().MainWindowHandle;
                SendMessage(hOriginalIcon, (int)WinMessages.SETICON, 0, newIcon.Handle); // Change Form Icon
                SendMessage(hOriginalIcon, (int)WinMessages.SETICON, 1, newIcon.Handle); // Change Taskbar Icon
            }
        }
    }
    public static void SetConsoleIcon(System.Drawing.Icon icon)
    {
        if (Environment.OSVersion.Platform == PlatformID.Win32NT)
        {
            IntPtr hOriginalIcon = Process.GetCurrentProcess().MainWindowHandle;
            SendMessage(hOriginalIcon, (int)WinMessages.SETICON, 0, icon.Handle);    // Change Form Icon
            SendMessage(hOriginalIcon, (int)WinMessages.SETICON, 1, icon.Handle);    // Change Taskbar Icon
        }
    }

    /// <summary>
    /// Returns the session's user name, optionally as DOMAIN\name, or "NOT FOUND". strLen counts
    /// bytes including the terminating null, so a value of 1 is an empty name; user "bob" gives 4.
    /// </summary>
    public static string GetUsernameBySessionId(int sessionId, bool prependDomain)
    {
        IntPtr buffer;
        int strLen;
        string username = "NOT FOUND";
        bool lQueried = WTSQuerySessionInformation(IntPtr.Zero, sessionId, WtsInfoClass.WTSUserName, out buffer, out strLen);
        if (lQueried && strLen > 1)
        {
            username = Marshal.PtrToStringAnsi(buffer);
            WTSFreeMemory(buffer);
            if (prependDomain)
            {
                // The domain is queried only after the user name was found. If the domain query
                // fails or returns an empty name, the result stays the bare user name.
                bool lDomainQueried = WTSQuerySessionInformation(IntPtr.Zero, sessionId, WtsInfoClass.WTSDomainName, out buffer, out strLen);
                if (lDomainQueried && strLen > 1)
                {
                    username = Marshal.PtrToStringAnsi(buffer) + "\\" + username;
                    WTSFreeMemory(buffer);
                }
                else if (lDomainQueried && buffer != IntPtr.Zero)
                {
                    WTSFreeMemory(buffer);
                }
            }
        }
        else if (lQueried && buffer != IntPtr.Zero)
        {
            WTSFreeMemory(buffer);
        }
        return username;
    }

    /// <summary>
    /// NTAccount.Translate throws when the name cannot be resolved, for example for "NOT FOUND". In
    /// startComposition that exception lands in its catch, and the profiler is not launched.
    /// </summary>
    public static string getSidByUsername(string username)
    {
        var account = new System.Security.Principal.NTAccount(username);
        var sid = account.Translate(typeof(System.Security.Principal.SecurityIdentifier));
        return sid.ToString();
    }
    /// <summary>
    /// Stops this service
    /// </summary>
    public void stop()
    {
        LogWriterSERVICE.LogWrite("Stopping service " + productName + " ...");
    }

    /// <summary>
    /// Start VDI Profiler process
    /// </summary>
    internal void startComposition(SessionChangeDescription changeDescription, ConfigSettings cfg, LogWriter _LogWriter, Utility util)
    {
        int sessionID = changeDescription.SessionId;
        string lUsername = GetUsernameBySessionId(sessionID, false);

        // container.runForAdministrators: when it is off, the profiler is not launched for a
        // local administrator at all.
        LocalAdministrators.Answer lIsAdministrator = LocalAdministrators.IsMember(sessionID, _LogWriter);
        // An administrator is skipped only on a definite Yes while runForAdministrators is off.
        // Unknown is treated like No and only logged as a warning.
        if (lIsAdministrator == LocalAdministrators.Answer.Yes && !currentCfg.runForAdministrators)
        {
            _LogWriter.LogWrite("User's right. This container does not run for local administrators. Exit.");
            return;
        }
        if (lIsAdministrator == LocalAdministrators.Answer.Unknown)
        {
            // The profiler still runs, but the uncertainty is logged.
            _LogWriter.LogWrite(LogType.Warning, "User's right. Could not tell whether " + lUsername + " is a local administrator: continuing as if not.");
        }

        Stopwatch stopWatch = new Stopwatch();


        stopWatch.Start();

        Process Process_Vdiplogon = new Process();
        try
        {
            // The SID lookup sits inside the try, so an unresolvable user name stops the launch
            // here and is logged by the catch.
            string rUid = getSidByUsername(lUsername);
            // The whole argument is one Base64 string with no spaces, so it reaches the child
            // process as a single command-line argument.
            string myEncryptedText = EncryptString(secretKey, lUsername, (uint)sessionID, _LogWriter);

            string currPath = Directory.GetCurrentDirectory();
            _LogWriter.LogWrite("Starting LogonProfiler process... currPath: " + currPath);

            _LogWriter.LogWrite("Starting Logon process...");
            Process_Vdiplogon.StartInfo.FileName = "Vdiplogon.exe";
            Process_Vdiplogon.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            Process_Vdiplogon.StartInfo.CreateNoWindow = true;
            Process_Vdiplogon.StartInfo.UseShellExecute = false;
            Process_Vdiplogon.StartInfo.RedirectStandardInput = true;
            Process_Vdiplogon.StartInfo.RedirectStandardOutput = true;
            Process_Vdiplogon.StartInfo.WorkingDirectory = currPath;
            Process_Vdiplogon.StartInfo.Arguments = myEncryptedText;
            // Start does not wait for the child to finish. The service goes on to its next event
            // while the profiler runs on its own.
            Process_Vdiplogon.Start();

            _LogWriter.LogWrite("Starting LogonProfiler process...OK");
            // Disposing the Process object only releases this side's handle; the child process
            // keeps running.
            Process_Vdiplogon.Dispose();

        }
        catch (Exception ex)
        {
            _LogWriter.LogWrite(LogType.Error, "Start LogonProfiler process " + Process_Vdiplogon.StartInfo.FileName + " in " + Process_Vdiplogon.StartInfo.WorkingDirectory + " error: " + ex.Message);
            Process_Vdiplogon.Dispose();
        }
        System.Windows.Forms.Application.Exit();

    }

    /// <summary>
    /// Serializes the two values as XML, for example
    /// &lt;root&gt;&lt;username&gt;bob&lt;/username&gt;&lt;sessionid&gt;3&lt;/sessionid&gt;&lt;/root&gt;,
    /// then AES-encrypts it with the default mode and padding of Aes.Create and returns the result
    /// as Base64. InnerText escapes characters such as &amp; in the user name.
    /// </summary>
    private static string EncryptString(string key, string userName, uint sessionID, LogWriter _LogWriter)
    {
        XmlDocument encryptedParams = new XmlDocument();

        XmlElement root = encryptedParams.CreateElement("root");

        XmlElement username = encryptedParams.CreateElement("username");
        username.InnerText = userName;

        XmlElement sessionid = encryptedParams.CreateElement("sessionid");
        sessionid.InnerText = sessionID.ToString();

        root.AppendChild(username);
        root.AppendChild(sessionid);

        encryptedParams.AppendChild(root);

        // The receiving process must decrypt with the same key and this same 16-byte IV.
        byte[] IV = new byte[16];

        byte[] array;

        using (Aes aes = Aes.Create())
        {
            // Throws when the UTF-8 byte count of the key is not 16, 24 or 32; the exception
            // propagates to startComposition's catch.
            aes.Key = Encoding.UTF8.GetBytes(key);
            aes.IV = IV;

            ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV);

            using (MemoryStream memoryStream = new MemoryStream())
            {
                using (CryptoStream cryptoStream = new CryptoStream((Stream)memoryStream, encryptor, CryptoStreamMode.Write))
                {
                    using (StreamWriter streamWriter = new StreamWriter((Stream)cryptoStream))
                    {
                        streamWriter.Write(encryptedParams.OuterXml);
                        _LogWriter.LogWrite("Parameters xml string: " + encryptedParams.OuterXml);
                    }
                    // ToArray is read only after the writer's using block ends. Disposing the
                    // writer closes the CryptoStream, which writes the final padded block, and a
                    // closed MemoryStream still returns its contents.
                    array = memoryStream.ToArray();
                }
            }
        }

        return Convert.ToBase64String(array);
    }

    /// <summary>
    /// Standard dispose pattern: the designer container is released only when disposing is true,
    /// then the base service cleans up.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Creates the component container and sets a fixed ServiceName; the constructor overrides that
    /// name with the branded one right after this call.
    /// </summary>
    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        // 
        // LogonSrv
        // 
        this.ServiceName = "ServiceProfiler";

    }
}
