/*
 * Runs once per user logon and prepares, then applies, that user's environment. Main reads the
 * machine configuration and an encrypted session argument. It then checks the license, resolves
 * the user's SID and groups, and has createUserFILES write menu, settings, agents and container
 * files into the user's temp folder, which createMenuFile locates. runVdipuser writes an encrypted
 * parameter file there and starts the user-side executable in the user's session. startComposition
 * then hides or blocks drives, imports registry files, sets the default browser, runs scripts and
 * builds Start menu entries, writing a progress percentage after each stage. Every step shares
 * static fields and reads what earlier steps stored, so the order Main calls them in matters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Security;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using Garnelix;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Diagnostics;
using System.Security.AccessControl;
using System.Runtime.Versioning;
using System.Runtime.CompilerServices;

/// <summary>
/// Every member is static, so the fields below act as the shared state of a single logon run in
/// this process.
/// </summary>
public class LogonProfiler
{
    public static System.Timers.Timer timer;

    /// <summary>
    /// Key for DecryptString and both EncryptString methods. Its UTF-8 bytes become the AES key, so
    /// their count must be a valid AES key length (16, 24 or 32 bytes) or assigning Aes.Key throws.
    /// The text that arrives in args[0] must be encrypted with the same key, and the parameter
    /// files written by runVdipuser and runVdipcontext are encrypted with it as well.
    /// </summary>
    private static string secretKey = "REPLACE_WITH_32_CHARACTER_SECRET";

    /// <summary>
    /// Filled from Whitelabel in Main. It names the ProgramData log and config folders, the
    /// workspace folder under the user's %APPDATA% and the Program Files fallback folder of the
    /// started executables. It is separate from getProductName, which reads the entry assembly's
    /// attribute instead.
    /// </summary>
    private static string productName = "";
    private static string productVersion = "";

    /// <summary>
    /// Main replaces this with C:\ProgramData\&lt;product&gt;\Logs before the LogWriter is rebuilt,
    /// so the initial empty value is only seen by code that runs before that point.
    /// </summary>
    public static string logDirectory = "";   //Execution path
    public static string logFileName = "logonProfiler.log";   //Log file name
    /// <summary>
    /// This default instance only serves until Main builds the real writer with the log folder and
    /// file name; any logging before that goes through this one.
    /// </summary>
    public static LogWriter LogWriter = new LogWriter();

    /// <summary>
    /// createUserCfg, createMenuFile, createAgentsUserFile and createContainerUserFile each declare
    /// a local of the same name bound to the user's temp folder, so their output never goes to this
    /// folder.
    /// </summary>
    public static string userConfigDirectory = @"C:\Users\Public\AppData\";

    /// <summary>
    /// Set in Main to C:\ProgramData\&lt;product&gt;\Config. Every file name below is combined with
    /// it, as are license.lic, profiler.path and the Registry subfolder that holds the .reg files.
    /// </summary>
    public static string configDirectory = "";

    /// <summary>
    /// File names inside configDirectory. settings.cfg feeds createUserCfg and menu.cfg feeds
    /// createMenuFile. agents.cfg and container.cfg map this machine to a container and are also
    /// copied unchanged into the user's temp folder.
    /// </summary>
    public static string settingsFileName = "settings.cfg";
    public static string menuFileName = "menu.cfg";
    public static string agentsFileName  = "agents.cfg";
    public static string containerFileName = "container.cfg";

    /// <summary>
    /// Set in startComposition to &lt;user %APPDATA%&gt;\&lt;product&gt;. It holds the .once marker
    /// files for registry imports and the default browser, so setDefaultBrowser and the registry
    /// stage depend on startComposition having set it first.
    /// </summary>
    public static string workSpacePathUsr = null;

    /// <summary>
    /// Resolved Start menu root used both for cleanup and for creating entries, taken from the
    /// PathStartMenu setting or else built from the user's profile folder.
    /// </summary>
    public static string pathStartMenu = null;

    public static string clientName = null;

    /// <summary>
    /// Reflects the token of this process, not the rights of the logging-on user; the registry file
    /// imports in startComposition run only when it is true.
    /// </summary>
    public static bool IsAdmin = false;

    /// <summary>
    /// customerName and dueDate are filled by licenseCheck and later embedded in the parameter
    /// payload by runVdipuser, so the license check has to run first.
    /// </summary>
    private static LicenseInfo license = new LicenseInfo();
    /// <summary>
    /// Shared session record. UserName and SessionID come from args[0], Sid from getSidByUsername,
    /// TmpPath from createMenuFile, and FileName and PercFileNAme from runVdipuser; each later step
    /// reads whatever the earlier ones stored.
    /// </summary>
    public static SessionInfo currentSession = new SessionInfo();

    public static Stopwatch configFileT = new Stopwatch();

    private static int daysWarning = 15;

    /// <summary>
    /// Machine-wide settings returned by XMLConfigReader in Main. startComposition takes drives,
    /// registry entries and default browsers from here, and RunScript receives the whole object.
    /// </summary>
    public static ConfigSettings currentCfg = new ConfigSettings();

    /// <summary>
    /// Holds the container section of the settings file filtered to the current user by
    /// createUserCfg and saved as userconfig.xml. Of these values startComposition reads only
    /// pathStartMenu.
    /// </summary>
    public static ConfigSettings userCfg = new ConfigSettings();

    public static ArrayList alStartMenu = new ArrayList();

	/// <summary>
	/// Every application read by createMenuFile for the chosen container, before any group
	/// filtering; both usermenu.xml and startComposition filter it per user at the point of use.
	/// </summary>
	public static List<AppModel> menuElements = new List<AppModel>();
    /// <summary>
    /// startComposition assigns menuElements to this, so both names then refer to the same list
    /// object.
    /// </summary>
    public static List<AppModel> usersMenuElements = new List<AppModel>();
    /// <summary>
    /// Collects each application icon under the key APP_&lt;id&gt;, for example APP_7 for an
    /// application with ID 7.
    /// </summary>
    private static ImageList imageList = new ImageList();
	/// <summary>
	/// Image decoded from the embedded icon stream in Main; menu entries without their own Icon
	/// element, or with one that cannot be decoded, use this image.
	/// </summary>
	private static Image defaultIcon = null;

    /// <summary>
    /// Inputs read by createDesktopShortcut, which takes no parameters, so they must all be
    /// assigned before each call.
    /// </summary>
    private static string _desktopFolder = "";
    private static string _configDirectory = "";
    private static string _targetDirectory = "";
    private static string _applicationName = "";
    private static string _applicationID = "";
    private static string _applicationDescription = "";
    private static string _applicationCommandLine = "";
    private static string _applicationParameters = "";
    private static string _applicationWorkingDir = "";

    /// <summary>
    /// Filled through the out parameter of XMLConfigReader.ReadXmlComplete and passed to
    /// LogWriter.setDebug once the config has loaded.
    /// </summary>
    internal static bool debugEnabled = false;
    internal static string exeDebugName = "LGN";

    /// <summary>
    /// Created in Main only after the config loads. createUserCfg, createMenuFile, loadRegistryFile
    /// and startComposition all call it, so none of them can run before that point.
    /// </summary>
    private static Utility util = null;

    /// <summary>
    /// Text of profiler.path, or empty when that file is missing or unreadable. An empty value
    /// makes runVdipuser and runVdipcontext fall back to C:\Program Files\&lt;product&gt;.
    /// </summary>
    public static string profilerProgramFilesPath = "";

	/// <summary>
	/// With no CharSet given, the ANSI entry point is bound, which is why GetUsernameBySessionId
	/// reads the buffer with PtrToStringAnsi. The buffer is allocated by the API and belongs to the
	/// caller, who must release it with WTSFreeMemory.
	/// </summary>
	[System.Runtime.InteropServices.DllImport("Wtsapi32.dll")]
	internal static extern bool WTSQuerySessionInformation(IntPtr hServer, int sessionId, WtsInfoClass wtsInfoClass, out IntPtr ppBuffer, out int pBytesReturned);

	/// <summary>
	/// Releases buffers returned by WTSQuerySessionInformation; GetUsernameBySessionId frees each
	/// one after copying its string out.
	/// </summary>
	[DllImport("Wtsapi32.dll")]
	internal static extern void WTSFreeMemory(IntPtr pointer);

	/// <summary>
	/// SETICON is the Win32 WM_SETICON message; the SetConsoleIcon overloads send it once with
	/// wParam 0 for the small icon and once with 1 for the big icon.
	/// </summary>
	public enum WinMessages : uint
	{
		SETICON = 0x0080 //128
	}

	/// <summary>
	/// Values follow the order of the Windows WTS_INFO_CLASS enumeration, so they must not be
	/// renumbered; only WTSUserName and WTSDomainName are queried here.
	/// </summary>
	public enum WtsInfoClass : int
	{
		WTSInitialProgram = 0,
		WTSApplicationName = 1,
		WTSWorkingDirectory = 2,
		WTSOEMId = 3,
		WTSSessionId = 4,
		WTSUserName = 5,
		WTSWinStationName = 6,
		WTSDomainName = 7,
		WTSConnectState = 8,
		WTSClientBuildNumber = 9,
		WTSClientName = 10,
		WTSClientDirectory = 11,
		WTSClientProductId = 12,
		WTSClientHardwareId = 13,
		WTSClientAddress = 14,
		WTSClientDisplay = 15,
		WTSClientProtocolType = 16,
		WTSIdleTime = 17,
		WTSLogonTime = 18,
		WTSIncomingBytes = 19,
		WTSOutgoingBytes = 20,
		WTSIncomingFrames = 21,
		WTSOutgoingFrames = 22,
		WTSClientInfo = 23,
		WTSSessionInfo = 24
	}

	/// <summary>
	/// Used only by the SetConsoleIcon overloads to hand an icon handle to the process's main
	/// window.
	/// </summary>
	[DllImport("user32.dll", CharSet = CharSet.Auto)]
	private static extern IntPtr SendMessage(IntPtr hWnd, int Msg, int wParam, IntPtr lParam);

	/// <summary>
	/// Plain holder of three strings; startComposition creates the separate
	/// Objects.MyDefaultPrinter type, not this nested one.
	/// </summary>
	public class MyDefaultPrinter
	{
		private string _Type;
		private string _Value;
		private string _Client;

		public MyDefaultPrinter(string type, string value, string client)
		{
			_Type = type;
			_Value = value;
			_Client = client;
		}

		public string Type
		{
			get { return _Type; }
			set { _Type = value; }
		}

		public string Value
		{
			get { return _Value; }
			set { _Value = value; }
		}

		public string Client
		{
			get { return _Client; }
			set { _Client = value; }
		}
	}

	/// <summary>
	/// Holds a single path; createUserCfg builds Objects.MyStartMenu rather than this nested type.
	/// </summary>
	public class MyStartMenu
	{
		private string _Path;

		public MyStartMenu(string path)
		{
			_Path = path;
		}

		public string Path
		{
			get { return _Path; }
			set { _Path = value; }
		}
	}

    /// <summary>
    /// Runs a fixed sequence: load config, set the window icon, decrypt the session argument, check
    /// the license, look up the SID and groups, write the per-user files, start the user process,
    /// then apply the composition. A config that fails to load, missing arguments, a failed license
    /// check or any exception in the SID and files step ends the run early. A failure to decrypt or
    /// parse args[0] is only logged, and the run continues with whatever the session record holds.
    /// </summary>
    public static void Main(string[] args)
    {
		// Fresh objects replace the field initialisers so that each run starts from empty license,
		// session and timer state.
		license = new LicenseInfo();
		currentSession = new SessionInfo();
		configFileT = new Stopwatch();

		try
        {
            Whitelabel wl = new Whitelabel();

            productName = wl.GetProgramName;
            productVersion = wl.GetVersion;

            // Every path hangs off the product name from Whitelabel: for a product named P, logs
            // go to C:\ProgramData\P\Logs and configuration is read from C:\ProgramData\P\Config.
            logDirectory = @"C:\ProgramData\" + productName + @"\Logs"; 
            configDirectory = @"C:\ProgramData\" + productName + @"\Config";

            // Rebuilt now that the log folder is known; debug output stays off until the
            // configuration says otherwise.
            LogWriter = new LogWriter("", logDirectory, logFileName, exeDebugName);
            LogWriter.setDebug(false);
            LogWriter.LogWrite("Config file params reading...");

            // Reads the settings, agents and container files in one call and returns currentCfg
            // and the debug flag; a false result stops Main before anything user-specific happens.
            bool configLoaded = XMLConfigReader.ReadXmlComplete(productName, productVersion, logDirectory, logFileName, LogWriter, configDirectory, settingsFileName, exeDebugName, agentsFileName, containerFileName, out currentCfg, out debugEnabled);

            if (!configLoaded)
            {
                LogWriter.LogWrite(LogType.Warning, "Config file not loaded");
                return;
            }
			else
			{
				LogWriter.setDebug(debugEnabled);
			}

			// Set profiler path from profiler.path file
			profilerProgramFilesPath = getProfilerPathFile(configDirectory);

			util = new Utility(productName, productVersion, configDirectory, logDirectory, logFileName, LogWriter);

			try
            {
                // Icons
                string iconName = wl.GetIconName;
                // Looks up the icon resource by its whitelabel name in the assembly
                // AssemblyPositions points to; a null stream means no resource matched, and the
                // built-in default icon is used for the window instead.
                Stream icoStream = AssemblyPositions.getLibraryResourceStream(AssemblyPositions.getAssemblyIcoPath(), wl.GetIconName);

                if (icoStream != null)
                {
                    SetConsoleIcon(icoStream);
					icoStream.Position = 0;   // the window icon has read the stream
					// Decoded a second time as an Image so that menu entries without an icon of
					// their own have something to show.
					defaultIcon = Image.FromStream(icoStream);
                }
                else
                {
                    LogWriter.LogWrite(LogType.Error, "Icon not found: " + iconName);
					SetConsoleIcon((System.Drawing.Icon)new System.Drawing.ImageConverter().ConvertFrom(Garnelix.Properties.Resources.ico_default_48));
				}
            }
            catch (Exception e)
            {
                LogWriter.LogWrite(LogType.Error, "On set icon: " + e.Message);
            }
        }
        catch (Exception e)
        {
            LogWriter.LogWrite(LogType.Error, "On set icon: " + e.Message);
        }

        LogWriter.LogWrite("----------------------");
        LogWriter.LogWrite("LogonProfiler - Start profiler... " + productName);
        LogWriter.LogWrite("----------------------");

        // Without args[0] there is no session to work on, so the run ends here after the start
        // banner.
        if (args.Length == 0)
        {
			LogWriter.LogWrite(LogType.Error, "LogonProfiler - no args for running");
			return;
        }
        else
        {
            try
            {
                // GET PARAMETERS FROM LOGON
                XmlDocument doc = new XmlDocument();
                // args[0] is Base64 text that DecryptString turns back into XML with a root
                // element holding username and sessionid.
                doc.LoadXml(DecryptString(secretKey, args[0]));
                LogWriter.LogWrite("LogonProfiler - read session data: " + doc.OuterXml);

                XmlNodeList nodes = doc.GetElementsByTagName("root");

                string sessionId = string.Empty;

                // If several root elements appear, the last one's values win because each pass
                // overwrites the session fields. A missing username or sessionid element, or a
                // non-numeric session id, throws and is logged by the catch below.
                foreach (XmlNode nd in nodes)
                {
                    currentSession.UserName = nd["username"].InnerText.Trim();
                    currentSession.SessionID = int.Parse(nd["sessionid"].InnerText.Trim());
                }
                LogWriter.LogWrite(string.Format("LogonProfiler - read session data, session ID: {0} - username: {1}", currentSession.SessionID, currentSession.UserName));

            }
            catch (Exception e)
            {
                LogWriter.LogWrite(LogType.Error, "LogonProfiler - Read read session data: " + e.ToString());
            }
        }

        try
        {
            // licenseCheck has already started a logoff of the session whenever it returns false,
            // so nothing else is attempted.
            if (!licenseCheck()) return;

            // Uses NTAccount translation, so an account name that cannot be mapped throws
            // IdentityNotMappedException and lands in the catch below, which ends the run.
            currentSession.Sid = LogonProfiler.getSidByUsername(currentSession.UserName);

            LogWriter.LogWrite(string.Format("User Sid: {0}", currentSession.Sid));

            // GET USER GROUP AND SET INTO CURRENT SESSION

            LogWriter.LogWrite("--------- GetAllUserGroup START");
            util.GetAllUserGroup(currentSession.Sid);
            LogWriter.LogWrite("--------- GetAllUserGroup END");

            // Must follow the SID lookup: the files written here depend on the session id, the
            // user name and the group data gathered above.
            createUserFILES();
        }

        catch (Exception e)
        {
			LogWriter.LogWrite(LogType.Error, "LogonProfiler - Read menu: " + e.ToString());
			return;
        }

        LogWriter.LogWrite("Session started from " + currentSession.UserName);
        LogWriter.LogWrite("Session started from " + currentSession.Sid);

        try
        {
            // runVdipuser comes before startComposition because it assigns the progress file name
            // that every UpdateProgressBar call in startComposition writes to.
            runVdipuser();
            LogWriter.LogWrite("Quadedex - Starting user profiler... Done.");

            startComposition();

			Application.Exit();

         }
         catch (Exception e)
         {
			 LogWriter.LogWrite(LogType.Error, "Quadedex - STARTING USER PROFILER ERROR: " + e.ToString());
		}
    }


	/// <summary>
	/// Writes the four per-user files in a fixed order. createMenuFile must run first because it
	/// sets currentSession.TmpPath, which the other three use as their output folder. A failure in
	/// one step is only logged, so the later steps still run.
	/// </summary>
	public static void createUserFILES()
    {
        // Container name for this machine; the menu and settings readers use it as the second
        // lookup when no container matches by ID.
        string containerName = XMLConfigReader.GetContainerNameForCurrentMachine(
            Path.Combine(configDirectory, agentsFileName), 
            Path.Combine(configDirectory, containerFileName), 
            LogWriter);

		// CREATE USER MENU FILE

		LogWriter.LogWrite("LogonProfiler - create user menu file...");

		if (!createMenuFile(currentSession.SessionID, containerName))
		{
			LogWriter.LogWrite("XML menu file loaded, find " + menuElements.Count + " applications");
		}

        LogWriter.LogWrite("LogonProfiler - create user menu file... Done.");

        LogWriter.LogWrite("LogonProfiler - CurrentUser: " + WindowsIdentity.GetCurrent().Name);

        // CREATE USER CONFIG FILE

        LogWriter.LogWrite("LogonProfiler - create user config file...");

        if (createUserCfg(currentSession.SessionID, containerName))
        {
            LogWriter.LogWrite("LogonProfiler - create user config... Done.");
        }
        else
        {
            LogWriter.LogWrite(LogType.Error, "LogonProfiler - create user config file... Error.");
        }

        // CREATE USER AGENTS FILE
        
        LogWriter.LogWrite("LogonProfiler - create user agents file...");

        if (createAgentsUserFile(currentSession.SessionID))
        {
            LogWriter.LogWrite("LogonProfiler - create user agents... Done.");
        }
        else
        {
            LogWriter.LogWrite(LogType.Error, "LogonProfiler - create user agents file... Error.");
        }

		// CREATE USER CONTAINER FILE

		LogWriter.LogWrite("LogonProfiler - create user container file...");

		if (createContainerUserFile(currentSession.SessionID))
		{
			LogWriter.LogWrite("LogonProfiler - create user container... Done.");
		}
		else
		{
			LogWriter.LogWrite(LogType.Error, "LogonProfiler - create user container file... Error.");
		}
	}


	/// <summary>
	/// Applies the user environment in stages and writes a progress percentage after each one: 1,
	/// 5, 20, 30, 60, 70, 80, 90, 95 and 100. Each stage has its own Stopwatch, and the times are
	/// logged together at the end. Some stages catch their own errors; any other exception skips
	/// the remaining stages and is logged by the outer catch.
	/// </summary>
	public static void startComposition()
	{
		LogWriter.LogWrite("----------------------");
		LogWriter.LogWrite("Composition - start...");
		LogWriter.LogWrite("----------------------");
		RegistryHelper rh = new RegistryHelper(LogWriter);
		Objects.MyDefaultPrinter defaultPrinter = new Objects.MyDefaultPrinter(null, null, null);
		Objects.MyDefaultPrinter defaultPrinterOld = new Objects.MyDefaultPrinter(null, null, null);

		// One stopwatch per stage feeds the timing summary written just before the final progress
		// value.
		Stopwatch allOperationTime = new Stopwatch();
		Stopwatch sessionReadConfigTime = new Stopwatch();
		Stopwatch licenseReadTime = new Stopwatch();
		Stopwatch localDriveTime = new Stopwatch();
		Stopwatch registryTime = new Stopwatch();
		Stopwatch registryImportTime = new Stopwatch();
		Stopwatch defaultbrowserTime = new Stopwatch();
		Stopwatch scriptTime = new Stopwatch();
		Stopwatch startMenuimportTime = new Stopwatch();

		allOperationTime.Start();
		UpdateProgressBar(1);

		try
		{
			sessionReadConfigTime.Start();
			sessionReadConfigTime.Start();
			// A SYSTEM or blank user name means there is no real user to configure, so nothing is
			// applied, although progress 1 has already been written.
			if ((currentSession.UserName == "SYSTEM") || (currentSession.UserName.Trim() == ""))
			{
				LogWriter.LogWrite(LogType.Error, "Composition - SYSTEM or INVALID user detected, exit");
				return;
			}
			try
			{
				// Checks the token of this process rather than the logging-on user; if the check
				// throws, IsAdmin keeps the value it had before.
				WindowsPrincipal principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());

				if (principal.IsInRole(WindowsBuiltInRole.Administrator))
				{
					LogWriter.LogWrite("Composition - You are running with Administrator user rights");
					IsAdmin = true;
				}
				else
				{
					LogWriter.LogWrite(LogType.Error, "Composition - You are NOT running with Administrator user rights");
					IsAdmin = false;
				}
			}
			catch (Exception e)
			{
				LogWriter.LogWrite(LogType.Error, "Composition - On detect users's rights: " + e.ToString());
			}

			LogWriter.LogWrite("Session started from " + currentSession.UserName);
			LogWriter.LogWrite("Session started from " + currentSession.Sid);

			// The user's workspace, where the "once" markers of registry files and browser are kept.
			workSpacePathUsr = Path.Combine(util.replaceEnvUserVariableFull("%APPDATA%", currentSession.Sid, currentSession.SessionID.ToString()), productName);
			LogWriter.LogWrite("User WorkSpace: " + workSpacePathUsr);
			// Created before any .once marker is written into it; CreateDirectory does nothing
			// when the folder already exists.
			Directory.CreateDirectory(workSpacePathUsr);

			UpdateProgressBar(5);

			// The ProfileList entry for the SID supplies ProfileImagePath, which is used below
			// only when no Start menu path is configured.
			string userSidPath = "SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\ProfileList\\" + currentSession.Sid;
			Microsoft.Win32.RegistryKey userSidKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(userSidPath);
			string profilePathStartMenu = "";
			string profilePathStartup = "";

			// Start menu elaboration

			profilePathStartMenu = userCfg.pathStartMenu;

			// A configured path may contain environment placeholders, which
			// replaceEnvUserVariableFull resolves for the user's SID and session rather than for
			// this process.
			if (profilePathStartMenu.Trim() != "")
			{
				LogWriter.LogWrite("STARTMENU: Elaborating pathStartMenu -> " + profilePathStartMenu);
				pathStartMenu = util.replaceEnvUserVariableFull(profilePathStartMenu, currentSession.Sid, currentSession.SessionID.ToString());
				LogWriter.LogWrite("STARTMENU: pathStartMenu -> " + pathStartMenu);
			}
			else
			{
				LogWriter.LogWrite("STARTMENU: Using default Environment variable for pathStartMenu");
				pathStartMenu = (userSidKey.GetValue("ProfileImagePath") as string) + "\\AppData\\Roaming\\Microsoft\\Windows\\Start Menu";
				LogWriter.LogWrite("STARTMENU: PathStartMenu -> " + pathStartMenu);
			}

			// The Startup folder derived from the chosen root is only logged here.
			profilePathStartup = pathStartMenu + @"\Startup\";
			LogWriter.LogWrite("STARTMENU: ProfilePathStartup -> " + profilePathStartup);

			// Menu cleanup
			StartMenu.cleanStartMenu(LogWriter, pathStartMenu);
			sessionReadConfigTime.Stop();

			licenseReadTime.Start();
			licenseReadTime.Stop();

			UpdateProgressBar(20);

			// DriveAccess collects letters to hide and letters to block; only entries that are
			// enabled and match the user's groups contribute.
			DriveAccess dhLocal = new DriveAccess();
			localDriveTime.Start();
			LogWriter.LogWrite("Hide local drives...");
			// Visible set to false adds the letter to the hide list, and Access set to false adds
			// it to the block list, so one entry can do both.
			foreach (Objects.MyDrive dr in currentCfg.drives)
			{
				LogWriter.LogWrite("Hide local drives... drive settings for drive " + dr.letter + " group " + dr.Group + " drive not " + dr.Not);
				if (dr.Enable && (util.IsInGroupByGroupList(dr.Group, dr.Not, currentSession.UserName)))
				{
					LogWriter.LogWrite("Hide local drives... drive settings for " + dr.letter + " visible: " + dr.Visible + ", access: " + dr.Access);
					if (!(dr.Visible))
					{
						dhLocal.AddHide(dr.letter);
						LogWriter.LogWrite("Hide local drives... drive hide " + dhLocal.GetHide());
					}
					if (!(dr.Access))
					{
						dhLocal.AddBlock(dr.letter);
						LogWriter.LogWrite("Hide local drives... drive block " + dhLocal.GetBlock());
					}
				}
			}
			// Both lists are written for the user's SID whether or not any entry matched, so the
			// registry helper also receives an empty result.
			if (rh.setHideDrive(dhLocal.GetHide(), currentSession.Sid))
			{
				LogWriter.LogWrite("Hide local drives... hide drive set.");
			}
			else
			{
				LogWriter.LogWrite(LogType.Error, "Hide local drives... hide drive set");
			}
			if (rh.setBlockDrive(dhLocal.GetBlock(), currentSession.Sid))
			{
				LogWriter.LogWrite("Hide local drives... block drive set.");
			}
			else
			{
				LogWriter.LogWrite(LogType.Error, "Hide local drives... block drive set.");
			}
			LogWriter.LogWrite("Hide local drives... Done.");
			localDriveTime.Stop();

			UpdateProgressBar(30);

			registryTime.Start();
			// Importing registry files needs administrative rights in this process; without them
			// the whole stage is skipped and only logged.
			if (IsAdmin)
			{
				LogWriter.LogWrite("Start registry...");
				if (!(configDirectory == null))
				{
					// Registry entries name their .reg files relative to the Registry subfolder of
					// the config directory.
					string registryFolder = Path.Combine(configDirectory, "Registry");
					Stopwatch evTimer = new Stopwatch();
					foreach (Objects.MyRegistry reg in currentCfg.registry)
					{
						if (reg.Enable && util.IsInGroupByGroupList(reg.group, reg.Not, currentSession.UserName))
						{
							System.IO.FileInfo fileInfoReg = new System.IO.FileInfo(Path.Combine(registryFolder, reg.File));
							evTimer.Start();
							// For once entries, a marker named after the file is kept in the user
							// workspace, for example printers.reg.once for printers.reg. The
							// marker is written only after a successful load, so a failed import
							// is retried at the next logon.
							if (reg.Once)
							{
								string regOnceFile = Path.Combine(workSpacePathUsr, fileInfoReg.Name + ".once");
								LogWriter.LogWrite(" Registry ONCE: " + regOnceFile);
								if (File.Exists(regOnceFile))
								{
									LogWriter.LogWrite("Registry ONCE: " + fileInfoReg.Name + " already imported");
								}
								else
								{
									if (!(loadRegistryFile(fileInfoReg.FullName, rh)))
									{
										LogWriter.LogWrite(LogType.Error, "On load registry file " + fileInfoReg.Name);
									}
									else
									{
										try
										{
											// Closed straight away so the returned stream does not
											// keep the marker file open.
											File.Create(regOnceFile).Close();
										}
										catch (Exception e)
										{
											LogWriter.LogWrite(LogType.Error, "Error creating file '" + regOnceFile + "': " + e.Message);
										}
									}
								}
								evTimer.Stop();
								TimeSpan ts = evTimer.Elapsed;
							}
							else
							{
								// Entries without once are re-imported at every logon, and their
								// elapsed time is logged.
								if (!(loadRegistryFile(fileInfoReg.FullName, rh)))
								{
									LogWriter.LogWrite(LogType.Error, "On load registry file " + fileInfoReg.Name);
								}

								int z = 0;
								evTimer.Stop();
								TimeSpan ts = evTimer.Elapsed;

								if (z == 0)
								{
									LogWriter.LogWrite(" done in " + Math.Round(ts.TotalMilliseconds, 4) + " milliseconds");
								}
							}
						}
					}
				}
				else
				{
					LogWriter.LogWrite(LogType.Error, "Registry folder not set, registry cannot be loaded");
				}
			}
			else
			{
				LogWriter.LogWrite("Registry folder cannot be loaded without admin's rights");
			}
			registryTime.Stop();

			UpdateProgressBar(60);

			registryImportTime.Start();
			registryImportTime.Stop();
			UpdateProgressBar(70);

			defaultbrowserTime.Start();
			// Every enabled entry that matches the user's groups and has an application name is
			// applied in list order. All of them share one Browser_default.once marker, so after a
			// once entry succeeds, later once entries are skipped in this logon and in later ones.
			foreach (Objects.MyDefBrowser db in currentCfg.defBrowser)
			{
				if (db.Enable && util.IsInGroupByGroupList(db.Group, db.Not, currentSession.UserName))
				{
					if (db.Application.Length > 0)
					{
						int rslt = setDefaultBrowser(db.Application, db.Once);
						LogWriter.LogWrite("Default browser set return: " + rslt);
					}
				}
			}
			defaultbrowserTime.Stop();

			UpdateProgressBar(80);

			scriptTime.Start();
			// Scripts run after drives, registry and browser, so they see those settings already
			// in place.
			RunScript.runScriptProc(util, LogWriter, currentCfg, configDirectory, productName, currentSession, true);
			scriptTime.Stop();

			UpdateProgressBar(90);

			startMenuimportTime.Start();
			LogWriter.LogWrite("StartMenu. create...");
			try
			{
				// Same list object as menuElements, which createMenuFile filled during
				// createUserFILES.
				usersMenuElements = menuElements;
				LogWriter.LogWrite("StartMenu. start menu list items count: " + usersMenuElements.Count);
				if (usersMenuElements.Count == 0)
				{
					LogWriter.LogWrite(LogType.Error, "StartMenu. entry missing in XML file");
				}
				else
				{
					foreach (AppModel el in usersMenuElements)
					{
						// Each application is filtered again by its Permission and NotPermission
						// groups; only matching ones get a Start menu entry.
						if (util.IsInGroupByGroupList(el.Permission, el.NotPermission, currentSession.UserName))
						{
							StartMenu.singleCreateStartMenu(LogWriter, util, el, pathStartMenu, productName, currentSession);
						}
						else
						{
							LogWriter.LogWrite("StartMenu. " + el.Name + " application disabled");
						}
					}
				}
			}
			catch (Exception e)
			{
				LogWriter.LogWrite(LogType.Error, "StartMenu: " + e.Message);
			}
			LogWriter.LogWrite("StartMenu. Done.");
			startMenuimportTime.Stop();

			UpdateProgressBar(95);

			allOperationTime.Stop();
			TimeSpan allTime = allOperationTime.Elapsed;
			// Whole seconds are rounded while the millisecond part is the remainder of the
			// TimeSpan, so 2.7 seconds is logged as 3 sec, 700 ms.
			LogWriter.LogWrite("END Logon in:   " + Math.Round(allTime.TotalSeconds, 0) + " sec, " + allTime.Milliseconds + " ms");

			TimeSpan configFileTime = configFileT.Elapsed;
			LogWriter.LogWrite("  Read file in:             " + Math.Round(configFileTime.TotalSeconds, 0) + " sec, " + configFileTime.Milliseconds + " ms");

			TimeSpan sessionReadTime = sessionReadConfigTime.Elapsed;
			LogWriter.LogWrite("  Read session info in:     " + Math.Round(sessionReadTime.TotalSeconds, 0) + " sec, " + sessionReadTime.Milliseconds + " ms");

			TimeSpan readlicenseT = licenseReadTime.Elapsed;
			LogWriter.LogWrite("  Read license info in:     " + Math.Round(readlicenseT.TotalSeconds, 0) + " sec, " + readlicenseT.Milliseconds + " ms");

			TimeSpan setLocalDriveTime = localDriveTime.Elapsed;
			LogWriter.LogWrite("  Set local drive in:       " + Math.Round(setLocalDriveTime.TotalSeconds, 0) + " sec, " + setLocalDriveTime.Milliseconds + " ms");

			TimeSpan setRegistryTime = registryTime.Elapsed;
			LogWriter.LogWrite("  Set registry in:          " + Math.Round(setRegistryTime.TotalSeconds, 0) + " sec, " + setRegistryTime.Milliseconds + " ms");

			TimeSpan setDefaultRegTime = registryImportTime.Elapsed;
			LogWriter.LogWrite("  Set default registry in:  " + Math.Round(setDefaultRegTime.TotalSeconds, 0) + " sec, " + setDefaultRegTime.Milliseconds + " ms");

			TimeSpan defaultbrowserImportTime = defaultbrowserTime.Elapsed;
			LogWriter.LogWrite("  Set default browser in:   " + Math.Round(defaultbrowserImportTime.TotalSeconds, 0) + " sec, " + defaultbrowserImportTime.Milliseconds + " ms");

			TimeSpan startMenuTime = startMenuimportTime.Elapsed;
			LogWriter.LogWrite("  Set start menu in:        " + Math.Round(startMenuTime.TotalSeconds, 0) + " sec, " + startMenuTime.Milliseconds + " ms");

			TimeSpan runScriptTime = scriptTime.Elapsed;
			LogWriter.LogWrite("  Run scripts in:           " + Math.Round(runScriptTime.TotalSeconds, 0) + " sec, " + runScriptTime.Milliseconds + " ms");

			LogWriter.LogWrite("LogonProfiler -  done.");
			UpdateProgressBar(100);
		}
		catch (Exception e)
		{
			LogWriter.LogWrite(LogType.Error, "Composition - all operation: " + e.ToString());
		}
	}


	/// <summary>
	/// Creates a .lnk for one application through the Windows Script Host COM object, reading every
	/// input from the underscore fields. The icon comes from Icons\ICO_&lt;id&gt;.ICO under
	/// _configDirectory when that file exists, for example ICO_12.ICO for ID 12; otherwise
	/// IconLocation is left unset. Any failure is logged and returns false.
	/// </summary>
	private static bool createDesktopShortcut()
    {
        try
        {
            var newShortcut = System.IO.Path.Combine(_desktopFolder, _applicationName + ".lnk");

            LogWriter.LogWrite("Create desktop shortcut. '" + _applicationName + "' in '" + newShortcut + "'");

            var shell = new IWshRuntimeLibrary.WshShell();
            var shortCut = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(newShortcut);

            shortCut.Description = _applicationDescription;
            shortCut.TargetPath = _applicationCommandLine;
            shortCut.Arguments = _applicationParameters;
            if (System.IO.File.Exists(_configDirectory + "\\Icons\\ICO_" + _applicationID + ".ICO"))
            {
                shortCut.IconLocation = _configDirectory + "\\Icons\\ICO_" + _applicationID + ".ICO";
                LogWriter.LogWrite("Create desktop shortcut. '" + _applicationName + " exist: " + _configDirectory + "\\Icons\\ICO_" + _applicationID + ".ICO");
            }
            else
            {
                LogWriter.LogWrite("Create desktop shortcut. '" + _applicationName + " with default icon");
            }
            shortCut.WorkingDirectory = _applicationWorkingDir;

            // Save writes the shortcut to disk; until this call nothing exists at the target path.
            shortCut.Save();
            LogWriter.LogWrite("Create desktop shortcut. '" + _applicationName + "' in '" + _targetDirectory + "' Created. ");
            return true;
        }
        catch (Exception e)
        {
			LogWriter.LogWrite(LogType.Error, "Create desktop shortcut. error: " + e.ToString());
			return false;
        }
    }

    /// <summary>
    /// Reverses the EncryptString methods: Base64 text becomes bytes, which are decrypted with AES
    /// using the key's UTF-8 bytes and the same fixed 16-byte IV used when encrypting, and the
    /// result is read back as text. Aes.Create defaults to CBC with PKCS7 padding, so a wrong key
    /// or damaged input normally fails the padding check and throws, as does text that is not valid
    /// Base64.
    /// </summary>
    private static string DecryptString(string key, string cipherText)
    {
        byte[] initVectorBytes = new byte[16];
        byte[] cipherTextBytes = Convert.FromBase64String(cipherText);
        using (Aes aes = Aes.Create())
        {
            aes.Key = Encoding.UTF8.GetBytes(key);
            aes.IV = initVectorBytes;
            ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV);
            using (MemoryStream ms = new MemoryStream(cipherTextBytes))
            {
                using (CryptoStream cryptoStream = new CryptoStream((Stream)ms, decryptor, CryptoStreamMode.Read))
                {
                    // ReadToEnd pulls all decrypted text through the CryptoStream, including the
                    // final padded block.
                    using (StreamReader sr = new StreamReader((Stream)cryptoStream))
                    {
                        return sr.ReadToEnd();
                    }
                }
            }
        }
    }


    /// <summary>
    /// Compares the lower-cased value, so Yes and TRUE both map to true and F maps to false. Any
    /// other text, including an empty string, is logged and read as false, and a null value throws
    /// from ToLower.
    /// </summary>
    public static bool ToBoolean(string value)
    {
        switch (value.ToLower())
        {
			case "true": return true;
			case "yes": return true;
			case "True": return true;
			case "TRUE": return true;
			case "t": return true;
			case "1": return true;
			case "0": return false;
			case "false": return false;
			case "False": return false;
			case "FALSE": return false;
			case "no": return false;
			case "f": return false;
            default:
				LogWriter.LogWrite(LogType.Error, "Read from CFG file Error: bool value mismatch for " + value);
				return false;
        }
    }

    private static string EncryptStringUserprofiler(string key, String productN, String tmpFolder, String rnd, String customerN, string dueD, string copyRight, string percent, string msg, string percFilename)
    {
        XmlDocument doc = new XmlDocument();
        XmlElement root = doc.CreateElement("root");// create root node
        XmlElement productName = doc.CreateElement("productName");
        productName.InnerText = productN;
        XmlElement temp = doc.CreateElement("temp");
        temp.InnerText = tmpFolder;
        XmlElement rndString = doc.CreateElement("rndstring");
        rndString.InnerText = rnd;
        XmlElement customerName = doc.CreateElement("customerName");
        customerName.InnerText = customerN;
        XmlElement dueDate = doc.CreateElement("dueDate");
        dueDate.InnerText = dueD;
        XmlElement copyright = doc.CreateElement("copyright");
        copyright.InnerText = copyRight;
        XmlElement percentage = doc.CreateElement("percentage");
        percentage.InnerText = percent;
        XmlElement percFilenameE = doc.CreateElement("percFilename");
        percFilenameE.InnerText = percFilename;


        string messageText = msg;
        // A message longer than 200 characters is dropped entirely rather than shortened: 201
        // characters produce an empty message element, while exactly 200 are kept.
        if (msg.Length > 200)
        {
            messageText = "";
            LogWriter.LogWrite(LogType.Error, "Message too long (must be < 200 chars)");
        }

        XmlElement message = doc.CreateElement("message");
        message.InnerText = messageText;

        root.AppendChild(productName);
        root.AppendChild(temp);
        root.AppendChild(rndString);
        root.AppendChild(customerName);
        root.AppendChild(dueDate);
        root.AppendChild(copyright);
        root.AppendChild(percentage);
        root.AppendChild(message);
        root.AppendChild(percFilenameE);

        doc.AppendChild(root); // add root node to document

        byte[] initVectorBytes = new byte[16];
        byte[] encrypted;
        using (Aes aes = Aes.Create())
        {
            aes.Key = Encoding.UTF8.GetBytes(key);
            aes.IV = initVectorBytes;
            ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV);
            using (MemoryStream ms = new MemoryStream())
            {
                using (CryptoStream cryptoStream = new CryptoStream((Stream)ms, encryptor, CryptoStreamMode.Write))
                {
                    using (StreamWriter sw = new StreamWriter((Stream)cryptoStream))
                    {
                        sw.Write(doc.OuterXml);
                        LogWriter.LogWrite("Parameters xml string: " + doc.OuterXml);
                        LogWriter.LogWrite("Parameters xml string: " + doc.OuterXml);
                    }
                    // ToArray comes after the StreamWriter's using block because disposing the
                    // writer also flushes the CryptoStream, which writes the final padded block;
                    // reading earlier would leave that block out.
                    encrypted = ms.ToArray();
                }
            }
        }
        return Convert.ToBase64String(encrypted);
    }

    /// <summary>
    /// Same scheme as EncryptStringUserprofiler, with a root holding username, password, domain and
    /// temp; runVdipcontext passes empty strings for password and domain.
    /// </summary>
    private static string EncryptStringContextprofiler(string key, String username, String password, String domain, String tmpFolder)
    {
        XmlDocument doc = new XmlDocument();
        XmlElement root = doc.CreateElement("root");// create root node
        XmlElement SA_username = doc.CreateElement("username");
        SA_username.InnerText = username;
        XmlElement SA_password = doc.CreateElement("password");
        SA_password.InnerText = password;
        XmlElement SA_domain = doc.CreateElement("domain");
        SA_domain.InnerText = domain;

        XmlElement temp = doc.CreateElement("temp");
        temp.InnerText = tmpFolder;

        root.AppendChild(SA_username);
        root.AppendChild(SA_password);
        root.AppendChild(SA_domain);
        root.AppendChild(temp);
        
        doc.AppendChild(root); // add root node to document

        byte[] initVectorBytes = new byte[16];
        byte[] encrypted;
        using (Aes aes = Aes.Create())
        {
            aes.Key = Encoding.UTF8.GetBytes(key);
            aes.IV = initVectorBytes;
            ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV);
            using (MemoryStream ms = new MemoryStream())
            {
                using (CryptoStream cryptoStream = new CryptoStream((Stream)ms, encryptor, CryptoStreamMode.Write))
                {
                    using (StreamWriter sw = new StreamWriter((Stream)cryptoStream))
                    {
                        sw.Write(doc.OuterXml);
                        LogWriter.LogWrite("Parameters xml string for user: " + username + ", domain: " + domain + ", temp: " + tmpFolder);
                        LogWriter.LogWrite("Parameters xml string for user: " + username + ", domain: " + domain + ", temp: " + tmpFolder);
                    }
                    encrypted = ms.ToArray();
                }
            }
        }
        return Convert.ToBase64String(encrypted);
    }

	private static string getTmpFolder(int sessionid)
	{
		try
		{
			LogWriter.LogWrite("sessionId: " + sessionid);
			// A failed Terminal Services query yields SYSTEM, in which case the SID and hive of
			// that account are read instead.
			string username = GetUsernameBySessionId(sessionid, false);
			LogWriter.LogWrite("username: " + username);
			string userSID = getSidByUsername(username);
			LogWriter.LogWrite("sid: " + userSID);
			string tempFolderSubKey = userSID + @"\Environment";
			LogWriter.LogWrite("key: " + tempFolderSubKey);

			// DoNotExpandEnvironmentNames keeps %USERPROFILE% literal; expanding it here would use
			// this process's profile instead of the user's.
			string registryTempFolder = Registry.Users.OpenSubKey(tempFolderSubKey).GetValue("TEMP", "", RegistryValueOptions.DoNotExpandEnvironmentNames) as string;
			LogWriter.LogWrite("registrytempfolder: " + registryTempFolder);

			// Registry.GetValue returns the third argument when the value is missing, and null
			// when the key itself does not exist.
			string userProfilePath = Registry.GetValue(@"HKEY_USERS\" + userSID + @"\Volatile Environment", "USERPROFILE", "C:\\Users\\" + username) as string;
			LogWriter.LogWrite("userprofilepath: " + userProfilePath);

			// Only %USERPROFILE% is substituted; any other variable in TEMP stays as written.
			if (registryTempFolder.Contains("%USERPROFILE%"))
			{
				registryTempFolder = registryTempFolder.Replace("%USERPROFILE%", userProfilePath);
			}
			LogWriter.LogWrite("registrytempfolder: " + registryTempFolder);

			return registryTempFolder;
		}
		catch (Exception e)
		{
			LogWriter.LogWrite(LogType.Error, "Temp folder location retrieve: " + e.ToString());
			return null;
		}
	}


	/// <summary>
	/// Overwrites the progress file with the plain number each time it is called, for example the
	/// text 60. The path comes from TmpPath and PercFileNAme, both of which runVdipuser prepares,
	/// so this relies on runVdipuser having run. A write error is logged and returns false, and the
	/// composition carries on either way.
	/// </summary>
	private static bool UpdateProgressBar( int percentage)
	{
		string filePath = "ERRORFILENAME";
		try
		{
			filePath = currentSession.TmpPath + "\\" + currentSession.PercFileNAme;
			File.WriteAllText(filePath, percentage.ToString());
			return true;
		}
		catch (Exception e)
		{
			LogWriter.LogWrite(LogType.Error, "write update temp file: " + filePath + " : " + e.Message);
			return false;
		}
	}

    /// <summary>
    /// Loads an .ico file from disk and sends it to the process's main window as both the small and
    /// the big icon; this happens only on Windows NT platforms, and an empty path does nothing.
    /// </summary>
    public static void SetConsoleIcon(string iconFilePath /*Full path to a *.ico file*/)
    {
        if (Environment.OSVersion.Platform == PlatformID.Win32NT)//for only Windows OS
        {
            if (!String.IsNullOrEmpty(iconFilePath))
            {
                System.Drawing.Icon newIcon = new System.Drawing.Icon(iconFilePath);
                IntPtr hWnd = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;
                SendMessage(hWnd, (int)LogonProfiler.WinMessages.SETICON, 0, newIcon.Handle);
                SendMessage(hWnd, (int)LogonProfiler.WinMessages.SETICON, 1, newIcon.Handle);
            }
        }
    }

    /// <summary>
    /// Same as the path overload but builds the Icon from a stream, which moves the stream
    /// position; Main rewinds the stream before reusing it.
    /// </summary>
    public static void SetConsoleIcon(Stream iconFileStream)
    {
        if (Environment.OSVersion.Platform == PlatformID.Win32NT)//for only Windows OS
        {
            if (iconFileStream != null)
            {
                System.Drawing.Icon newIcon = new System.Drawing.Icon(iconFileStream);
                IntPtr hWnd = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;
                SendMessage(hWnd, (int)LogonProfiler.WinMessages.SETICON, 0, newIcon.Handle);
                SendMessage(hWnd, (int)LogonProfiler.WinMessages.SETICON, 1, newIcon.Handle);
            }
        }
    }
    /// <summary>
    /// Takes an icon that has already been built; a null icon throws when its Handle is read.
    /// </summary>
    public static void SetConsoleIcon(System.Drawing.Icon icon)
    {
        if (Environment.OSVersion.Platform == PlatformID.Win32NT)//for only Windows OS
        {
            IntPtr hWnd = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;
            SendMessage(hWnd, (int)LogonProfiler.WinMessages.SETICON, 0, icon.Handle);
            SendMessage(hWnd, (int)LogonProfiler.WinMessages.SETICON, 1, icon.Handle);
        }
    }



    /// <summary>
    /// Asks Terminal Services for a session's user name and, when requested, prefixes the domain as
    /// DOMAIN\name. strLen counts bytes including the terminating zero, so a value of 1 means an
    /// empty name, and the default SYSTEM is returned. Each returned buffer is freed after its
    /// string is copied, and a missing domain leaves the bare user name.
    /// </summary>
    public static string GetUsernameBySessionId(int sessionId, bool prependDomain)
    {
        IntPtr buffer;
        int strLen;
        string username = "SYSTEM";
        bool lQueried = LogonProfiler.WTSQuerySessionInformation(IntPtr.Zero, sessionId, LogonProfiler.WtsInfoClass.WTSUserName, out buffer, out strLen);
        if (lQueried && strLen > 1)
        {
            username = Marshal.PtrToStringAnsi(buffer);
            WTSFreeMemory(buffer);
            if (prependDomain)
            {
                bool lDomainQueried = LogonProfiler.WTSQuerySessionInformation(IntPtr.Zero, sessionId, LogonProfiler.WtsInfoClass.WTSDomainName, out buffer, out strLen);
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
    /// Maps an account name to its SID string in the S-1-… form; an account that cannot be mapped
    /// makes Translate throw IdentityNotMappedException, which reaches the caller.
    /// </summary>
    public static string getSidByUsername(string username)
    {
        NTAccount userAccount = new NTAccount(username);

        // Translate username to sid
        SecurityIdentifier userSID = (SecurityIdentifier)userAccount.Translate(typeof(SecurityIdentifier));
        return userSID.ToString();
    }

    /// <summary>
    /// Logs the reason, then starts logoff.exe with the session id as its only argument and returns
    /// without waiting for it to finish; the result is always false.
    /// </summary>
    public static bool logOffUser(int sessionId, string logMessage)
    {
        LogWriter.LogWrite(LogType.Warning, logMessage);
        Process.Start("logoff.exe", sessionId.ToString());
		return false;
	}

	/// <summary>
	/// Builds an 8-character name from A–Z and 0–9 using cryptographic random bytes, taking each
	/// byte modulo 36. A byte of 200 gives index 20, the letter U, and a byte of 30 gives index 30,
	/// the digit 4. On failure it returns errorstring, so callers still get a name.
	/// </summary>
	private static string generateTmpFileName()
    {
        try
        {
            string characters = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            char[] stringChars = new char[8];
            byte[] randomBytes = new byte[stringChars.Length];
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
            {
                random.GetBytes(randomBytes);
            }

            for (int i = 0; i < stringChars.Length; i++)
            {
                stringChars[i] = characters[randomBytes[i] % characters.Length];
            }

            return new String(stringChars);
        }
        catch (Exception exc)
        {
            LogWriter.LogWrite(LogType.Error, "generate random string: " + exc.Message);
            return "errorstring";
        }
    }

    /// <summary>
    /// Prepares the hand-off to the user-side executable. It picks random names for the session
    /// file (s_ prefix) and the progress file (p_ prefix), encrypts the session parameters, and
    /// writes them to the temp folder. It then starts the executable in the user's session, passing
    /// the session file name. A failed write is only logged, so the process is still started.
    /// </summary>
    private static void runVdipuser()
    {
        try
        {
            currentSession.FileName = "s_" + generateTmpFileName();
            currentSession.PercFileNAme = "p_" + generateTmpFileName();
            // The progress value embedded in the payload starts at 1, the same value
            // startComposition writes first.
            string percentageLoading = "1";

            // TmpPath gains a trailing backslash here and keeps it for every later step that
            // builds paths from it.
            currentSession.TmpPath = currentSession.TmpPath + "\\";
            LogWriter.LogWrite("Session file name: " + currentSession.TmpPath + currentSession.FileName);
            LogWriter.LogWrite("Splash file name: " + currentSession.TmpPath + currentSession.PercFileNAme);

            // The product name in the payload comes from getProductName, the entry assembly's
            // attribute. The temp path, file names and license fields come from earlier steps, and
            // the message comes from currentCfg.
            string selectedLogonString = EncryptStringUserprofiler(secretKey, getProductName,
                currentSession.TmpPath, currentSession.FileName, license.customerName, license.dueDate, license.copyright, percentageLoading, currentCfg.firtLogonMessage.Trim(), currentSession.PercFileNAme);
            try
            {
                File.WriteAllText(currentSession.TmpPath + "\\" + currentSession.FileName, selectedLogonString);
            }
            catch (Exception e) {
                LogWriter.LogWrite(LogType.Error, "Write parameter file error on '" + currentSession.TmpPath + "\\" + currentSession.FileName + "': " + e.Message);
            }
            LogWriter.LogWrite("Encrypted string: " + selectedLogonString);

            if (currentSession.TmpPath != null)
            {
                LogWriter.LogWrite("-------------------------------");
                LogWriter.LogWrite("Starting UserProfiler...");
                string vdipuserPath = "";

                // A folder read from profiler.path wins; otherwise the executable is expected
                // under C:\Program Files\<product>.
                if (profilerProgramFilesPath != "")
                {
                    vdipuserPath = profilerProgramFilesPath + @"\Vdipuser.exe";
                }
                else
                {
                    vdipuserPath = @"C:\Program Files\" + productName + @"\Vdipuser.exe";
                }

                LogWriter.LogWrite("Starting... " + vdipuserPath);
                Garnelix.ProcessExtensions.StartProcessAsCurrentUser((uint)currentSession.SessionID, vdipuserPath, currentSession.FileName, null, true);
                LogWriter.LogWrite("Starting UserProfiler... Done. ");
                LogWriter.LogWrite("-------------------------------");
            }
            else
            {
                LogWriter.LogWrite(LogType.Error, "Starting UserProfiler... error, temp folder empty.");
            }
            LogWriter.LogWrite("Starting UserProfiler logon process... " + currentSession.FullPath);
            LogWriter.LogWrite("Starting UserProfiler logon process...OK");
        }
        catch (Exception e)
        {
            LogWriter.LogWrite(LogType.Error, "Start UserProfiler logon process error: " + e.Message);
        }
    }
    /// <summary>
    /// Same hand-off as runVdipuser but for the context executable: one random s_ session file
    /// carrying the user name and temp path, then that executable started in the user's session. No
    /// progress file name is created here.
    /// </summary>
    private static void runVdipcontext(string sessionUserName)
    {
        try
        {
            currentSession.FileName = "s_" + generateTmpFileName();

            currentSession.TmpPath = currentSession.TmpPath + "\\";
            LogWriter.LogWrite("Session file name: " + currentSession.TmpPath + currentSession.FileName);

            string selectedLogonString = EncryptStringContextprofiler(secretKey, sessionUserName, "", "", currentSession.TmpPath);
            try
            {
                File.WriteAllText(currentSession.TmpPath + "\\" + currentSession.FileName, selectedLogonString);
            }
            catch (Exception e)
            {
                LogWriter.LogWrite(LogType.Error, "Write parameter file error on '" + currentSession.TmpPath + "\\" + currentSession.FileName + "': " + e.Message);
            }
            LogWriter.LogWrite("Encrypted string: " + selectedLogonString);

            if (currentSession.TmpPath != null)
            {
                LogWriter.LogWrite("-------------------------------");
                LogWriter.LogWrite("Starting ContextProfiler...");
                string vdipcontextPath = "";
                if (profilerProgramFilesPath != "")
                {
                    vdipcontextPath = profilerProgramFilesPath + @"\Vdipcontext.exe";
                }
                else
                {
                    vdipcontextPath = @"C:\Program Files\" + productName + @"\Vdipcontext.exe";
                }
                LogWriter.LogWrite("Starting... " + vdipcontextPath);
                Garnelix.ProcessExtensions.StartProcessAsCurrentUser((uint)currentSession.SessionID, vdipcontextPath, currentSession.FileName, null, true);
                LogWriter.LogWrite("Starting ContextProfiler... Done. ");
                LogWriter.LogWrite("-------------------------------");
            }
            else
            {
                LogWriter.LogWrite(LogType.Error, "Starting ContextProfiler... error, temp folder empty.");
            }
            LogWriter.LogWrite("Starting ContextProfiler context process... " + currentSession.FullPath);
            LogWriter.LogWrite("Starting ContextProfiler context process...OK");
        }
        catch (Exception e)
        {
            LogWriter.LogWrite(LogType.Error, "Start UserProfiler logon process error: " + e.Message);
        }
    }

    /// <summary>
    /// Reads the customer name and due date from license.lic in the config directory and decides
    /// whether the logon may continue. Up to and including the due date it returns true, logging a
    /// warning when 31 days or fewer remain. A missing name, an expired date or any read error
    /// starts a logoff of the session and returns false; every path except the expired-date one
    /// waits 9 seconds first.
    /// </summary>
    private static bool licenseCheck()
    {
        try
        {
			license.customerName = LicenseHelper.readCustomerNameLicense(Path.Combine(configDirectory, "license.lic"));
			
			if (license.customerName != null)
            {
                LogWriter.LogWrite("Licensed to " + license.customerName);
                try
                {
                    DateTime lTmpDate = LicenseHelper.readDueDateLicense(Path.Combine(configDirectory, "license.lic"));
					// Stored as a short date string in the current culture and later embedded in
					// the payload by runVdipuser.
					license.dueDate = lTmpDate.ToShortDateString();
                   
                    if (DateTime.Now <= lTmpDate)
                    {
                        LogWriter.LogWrite("License expiration date: " + lTmpDate.ToString("dd MMMM yyyy"));
                        // TotalDays keeps the fraction for the check while the message uses whole
                        // Days, so 20.6 days remaining passes the 31-day test and is logged as 20
                        // days.
                        if ((lTmpDate - DateTime.Now).TotalDays <= 31)
                        {
                            LogWriter.LogWrite(LogType.Warning, "License expiration in " + (lTmpDate - DateTime.Now).Days + " days");
                            return true;
                        }
                        else
                        {
                            return true;
                        }
                    }
                    else
                    {
                        // Scaduta
						new Thread(() =>
                        {
                            Thread.CurrentThread.IsBackground = false;
						}).Start();
                        LogWriter.LogWrite(LogType.Warning, "License expired, logoff in 10 seconds.");
						LogWriter.LogWrite("LOGOFF...");
						logOffUser(currentSession.SessionID, "License expired.");
                        return false;
                    }
                }
                catch (Exception)
                {
					new Thread(() =>
					{
						Thread.CurrentThread.IsBackground = false;
					}).Start();
					Thread.Sleep(9000);

					logOffUser(currentSession.SessionID, "License read error on due date section, exiting...");

					return false;
				}                
            }
            else
            {
				new Thread(() =>
				{
					Thread.CurrentThread.IsBackground = false;
				}).Start();
				Thread.Sleep(9000);
				logOffUser(currentSession.SessionID, "License missing, exiting...");

				return false;
            }
        }
        catch (Exception)
        {
			new Thread(() =>
			{
				Thread.CurrentThread.IsBackground = false;
			}).Start();
			Thread.Sleep(9000);

			logOffUser(currentSession.SessionID, "License read error on customer name section, exiting...");

			return false;
        }
    }
    /// <summary>
    /// Builds userconfig.xml in the user's temp folder from the settings-file section for this
    /// machine's container, keeping only entries whose groups match the user. The section is chosen
    /// by containerId, then by container name, then by ID 0 or the name Default. Each setting type
    /// is read in its own try, so a bad node only skips its own type, and the output is written
    /// even when no section matched. It returns false only when an error escapes, such as an
    /// unreadable settings file, in which case nothing is written.
    /// </summary>
    public static bool createUserCfg(int userSessionID, string containerName)
    {
		LogWriter.LogWrite("UserCfg - Read CFG file...");

		// Create user CFG file
		
		string userConfigDirectory = currentSession.TmpPath;	// C:\Users\User\AppData\Local\Temp
		// The user name from args[0] is used for every group check in this method.
		string currentUsername = currentSession.UserName;		// User

		// Read target Container ID discovered by LogonProfiler
		int targetContainerId = TargetContainerId.GetTargetContainerId(configDirectory, agentsFileName, containerFileName, productName, productVersion, LogWriter);

		// The output document is a root with one Settings element carrying the container ID
		// resolved just above; TargetContainerId works this out independently, and containerName
		// only serves as the second lookup below.
		XmlDocument docu = new XmlDocument();
		XmlElement rootE = docu.CreateElement("root");
		docu.AppendChild(rootE);
		XmlElement newElementSettings = docu.CreateElement("Settings");
		// For a resolved ID of 3 the output starts with Settings containerId="3", whichever
		// section is actually read below.
		newElementSettings.SetAttribute("containerId", targetContainerId.ToString());
		rootE.AppendChild(newElementSettings);

		try
		{
			// Read and elaborate CFG file
			string fileName = Path.Combine(configDirectory, settingsFileName);
			LogWriter.LogWrite("UserCfg - file name: " + fileName + " for Container ID: " + targetContainerId);
			string configTxt = System.IO.File.ReadAllText(fileName);
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(configTxt);
			try
			{
				// Use targetContainerId instead of containerName for XPath
				string xpathQuery = string.Format("/root/Settings[@containerId='{0}']", targetContainerId);
				// The first match is on the numeric container ID written as an attribute in the
				// settings file.
				XmlNode nd = doc.SelectSingleNode(xpathQuery);

				// Fallback to name if ID is missing in XML (for compatibility)
				if (nd == null)
				{
					// Name match for settings sections that carry a container name instead of an
					// ID.
					nd = doc.SelectSingleNode("/root/Settings[@container='" + containerName + "']");
				}

				// If target not found, try Default (ID 0)
				if (nd == null && targetContainerId != 0)
				{
					// For a target of 3 with no match by ID or by name, the section with
					// containerId 0 is tried, then one named Default; when the target already is 0
					// this step is skipped.
					LogWriter.LogWrite(LogType.Warning, string.Format("UserCfg - Container ID '{0}' not found in settings file. Trying ID 0.", targetContainerId));
					nd = doc.SelectSingleNode("/root/Settings[@containerId='0']") ?? doc.SelectSingleNode("/root/Settings[@container='Default']");
				}

				if (nd != null)
				{
					// DebugLogon

					try
					{
						// The .// prefix searches every descendant of the chosen section, so
						// matching nodes nested at any depth count, not only direct children.
						XmlNodeList nodes = nd.SelectNodes(".//DebugLogon");

						// With several DebugLogon nodes, the last one with an Enable child decides
						// the value.
						foreach (XmlNode nd1 in nodes)
						{
							if (nd1["Enable"] != null)
							{
								userCfg.debugLogon = util.ToBoolean(nd1["Enable"].InnerText.Trim());
							}
						}
						LogWriter.LogWrite("UserCfg - Debug logon mode: " + userCfg.debugLogon);
					}
					catch (Exception e)
					{
						LogWriter.LogWrite(LogType.Warning, "UserCfg - Read debug logon: " + e.ToString());
					}

					// Printers

					try
					{
						XmlNodeList nodes = nd.SelectNodes(".//Print");
						foreach (XmlNode nd1 in nodes)
						{
							// An entry missing any required child is skipped without a log line. A
							// missing Enable child counts as enabled, and every complete entry is
							// logged whether or not it was added; mappings, drive settings,
							// substitutes and ODBC entries below follow the same pattern.
							if (nd1["NotUserGroup"] != null && nd1["Group"] != null && nd1["PrintName"] != null)
							{
								Objects.MyPrinters v = new Objects.MyPrinters(util.ToBoolean(nd1["NotUserGroup"].InnerText.Trim()), nd1["Group"].InnerText.Trim(), nd1["PrintName"].InnerText.Trim());
								if ((util.IsInGroupByGroupList(v.Group, v.Not, currentUsername)) && (nd1["Enable"] == null || util.getBoolXML(nd1, "Enable")))
								{
									userCfg.printers.Add(v);
								}
								LogWriter.LogWrite("UserCfg - " + v.print());
							}
						}
					}
					catch (Exception e)
					{
						LogWriter.LogWrite(LogType.Warning, "UserCfg - Read printer node: " + e.ToString());
					}

					// Mapping

					try
					{
						XmlNodeList nodes = nd.SelectNodes(".//Mapp");
						foreach (XmlNode nd1 in nodes)
						{
							// All five children are required here; Enable stays optional, as it is
							// for printers.
							if (nd1["NotUserGroup"] != null && nd1["Group"] != null && nd1["Letter"] != null && nd1["Name"] != null && nd1["Path"] != null)
							{
								Objects.MyMapping m = new Objects.MyMapping(util.ToBoolean(nd1["NotUserGroup"].InnerText.Trim()), nd1["Group"].InnerText.Trim(), nd1["Letter"].InnerText.Trim(), nd1["Name"].InnerText.Trim(), nd1["Path"].InnerText.Trim());
								if ((util.IsInGroupByGroupList(m.Group, m.Not, currentUsername)) && (nd1["Enable"] == null || util.getBoolXML(nd1, "Enable")))
								{
									userCfg.mapping.Add(m);
								}
								LogWriter.LogWrite("UserCfg - " + m.print());
							}
						}
					}
					catch (Exception e)
					{
						LogWriter.LogWrite(LogType.Warning, "UserCfg - Read mapping node: " + e.ToString());
					}

					// Drive Settings

					try
					{
						XmlNodeList nodes = nd.SelectNodes(".//DrvSettings");
						foreach (XmlNode nd1 in nodes)
						{
							// Letter, Visible and Access are all required, so a drive entry that
							// omits either flag is ignored entirely.
							if (nd1["NotUserGroup"] != null && nd1["Group"] != null && nd1["Letter"] != null && nd1["Visible"] != null && nd1["Access"] != null)
							{
								Objects.MyDrive r = new Objects.MyDrive(util.ToBoolean(nd1["NotUserGroup"].InnerText.Trim()), nd1["Group"].InnerText.Trim(), nd1["Letter"].InnerText.Trim(), util.ToBoolean(nd1["Visible"].InnerText.Trim()), util.ToBoolean(nd1["Access"].InnerText.Trim()));
								if ((util.IsInGroupByGroupList(r.Group, r.Not, currentUsername)) && (nd1["Enable"] == null || util.getBoolXML(nd1, "Enable")))
								{
									userCfg.drives.Add(r);
								}
								LogWriter.LogWrite("UserCfg - " + r.print());
							}
						}
					}
					catch (Exception e)
					{
						LogWriter.LogWrite(LogType.Warning, "UserCfg - Read drive settings node: " + e.ToString());
					}

					// Substitute

					try
					{
						XmlNodeList nodes = nd.SelectNodes(".//Substitute");
						foreach (XmlNode nd1 in nodes)
						{
							if (nd1["NotUserGroup"] != null && nd1["Group"] != null && nd1["Letter"] != null && nd1["Path"] != null)
							{
								Objects.MySubst s = new Objects.MySubst(util.ToBoolean(nd1["NotUserGroup"].InnerText.Trim()), nd1["Group"].InnerText.Trim(), nd1["Letter"].InnerText.Trim(), nd1["Path"].InnerText.Trim());
								if ((util.IsInGroupByGroupList(s.Group, s.Not, currentUsername)) && (nd1["Enable"] == null || util.getBoolXML(nd1, "Enable")))
								{
									userCfg.subst.Add(s);
								}
								LogWriter.LogWrite("UserCfg - " + s.print());
							}
						}
					}
					catch (Exception e)
					{
						LogWriter.LogWrite(LogType.Warning, "UserCfg - Read subst node: " + e.ToString());
					}

					// Registry

					try
					{
						XmlNodeList nodes = nd.SelectNodes(".//Registry");
						foreach (XmlNode nd1 in nodes)
						{
							// Registry entries need Enable and RunOnce as well. Enable is stored
							// on the object rather than used as a filter, so a disabled entry that
							// matches the user's groups is still added and written out.
							if (nd1["NotUserGroup"] != null && nd1["Group"] != null && nd1["Enable"] != null && nd1["RunOnce"] != null && nd1["File"] != null)
							{
								Objects.MyRegistry rt = new Objects.MyRegistry(util.ToBoolean(nd1["NotUserGroup"].InnerText.Trim()), nd1["Group"].InnerText.Trim(), util.ToBoolean(nd1["Enable"].InnerText.Trim()), util.ToBoolean(nd1["RunOnce"].InnerText.Trim()), nd1["File"].InnerText.Trim());
								{
									if ((util.IsInGroupByGroupList(rt.group, rt.Not, currentUsername)))
									{
										userCfg.registry.Add(rt);
									}
									LogWriter.LogWrite("UserCfg - " + rt.print());
								}
							}
						}
					}
					catch (Exception e)
					{
						LogWriter.LogWrite(LogType.Warning, "UserCfg - Read registry node: " + e.ToString());
					}

					// Script

					try
					{
						XmlNodeList nodes = nd.SelectNodes(".//Script");
						foreach (XmlNode nd1 in nodes)
						{
							if (nd1["NotUserGroup"] != null && nd1["Group"] != null && nd1["Enable"] != null && nd1["RunOnce"] != null && nd1["File"] != null && nd1["RunAsAdmin"] != null)
							{
								Objects.MyScripts sc = new Objects.MyScripts(util.ToBoolean(nd1["NotUserGroup"].InnerText.Trim()), nd1["Group"].InnerText.Trim(), util.ToBoolean(nd1["Enable"].InnerText.Trim()), util.ToBoolean(nd1["RunOnce"].InnerText.Trim()), nd1["File"].InnerText.Trim(), util.ToBoolean(nd1["RunAsAdmin"].InnerText.Trim()));
								// Entries that run as admin or are disabled are left out of the
								// user file altogether; only the remaining ones are group-checked
								// and logged.
								if (!util.getBoolXML(nd1, "RunAsAdmin") && util.getBoolXML(nd1, "Enable"))
								{
									if ((util.IsInGroupByGroupList(sc.Group, sc.Not, currentUsername)))
									{
										userCfg.script.Add(sc);
										LogWriter.LogWrite("UserCfg - " + sc.print());
									}
								}
							}
						}
					}
					catch (Exception e)
					{
						LogWriter.LogWrite(LogType.Warning, "UserCfg - Read script node: " + e.ToString());
					}

					// FileType

					try
					{
						XmlNodeList nodes = nd.SelectNodes(".//Filetype");
						foreach (XmlNode nd1 in nodes)
						{
							// All seven children are required, and only entries that are added get
							// logged.
							if (nd1["NotUserGroup"] != null && nd1["Group"] != null && nd1["Extension"] != null && nd1["Application"] != null
							   && nd1["Executable"] != null && nd1["Command"] != null && nd1["RunOnce"] != null)
							{
								Objects.MyFiletype ft = new Objects.MyFiletype(util.ToBoolean(nd1["NotUserGroup"].InnerText.Trim()), nd1["Group"].InnerText.Trim(), nd1["Extension"].InnerText.Trim(), nd1["Application"].InnerText.Trim(), nd1["Executable"].InnerText.Trim(), nd1["Command"].InnerText.Trim(), util.ToBoolean(nd1["RunOnce"].InnerText.Trim()));
								if (util.IsInGroupByGroupList(ft.Group, ft.Not, currentUsername) && (nd1["Enable"] == null || util.getBoolXML(nd1, "Enable")))
								{
									userCfg.fileType.Add(ft);
									LogWriter.LogWrite("UserCfg added UserFTA -> " + ft.print());
								}
							}
						}
					}
					catch (Exception e)
					{
						LogWriter.LogWrite(LogType.Warning, "UserCfg - Read file type association node: " + e.ToString());
					}

					// Default Browser

					try
					{
						XmlNodeList nodes = nd.SelectNodes(".//DefBrowser");
						foreach (XmlNode nd1 in nodes)
						{
							if (nd1["NotUserGroup"] != null && nd1["Group"] != null && nd1["Application"] != null && nd1["RunOnce"] != null)
							{
								Objects.MyDefBrowser db = new Objects.MyDefBrowser(util.ToBoolean(nd1["NotUserGroup"].InnerText.Trim()), nd1["Group"].InnerText.Trim(), nd1["Application"].InnerText.Trim(), util.ToBoolean(nd1["RunOnce"].InnerText.Trim()));
								// Default browser entries ignore any Enable child; the group check
								// alone decides whether they are kept.
								if ((util.IsInGroupByGroupList(db.Group, db.Not, currentUsername)))
								{
									userCfg.defBrowser.Add(db);
									LogWriter.LogWrite("UserCfg - " + db.print());
								}
							}
						}
					}
					catch (Exception e)
					{
						LogWriter.LogWrite(LogType.Warning, "UserCfg - Read default browser node: " + e.ToString());
					}

					// ODBC

					try
					{
						XmlNodeList nodes = nd.SelectNodes(".//ODBC");
						foreach (XmlNode nd1 in nodes)
						{
							// Six children are required; Enable is optional, as it is for
							// printers.
							if (nd1["NotUserGroup"] != null && nd1["Group"] != null && nd1["DSN"] != null && nd1["Driver"] != null && nd1["Platform"] != null && nd1["CnnString"] != null)
							{
								Objects.MyODBC o = new Objects.MyODBC(util.ToBoolean(nd1["NotUserGroup"].InnerText.Trim()), nd1["Group"].InnerText.Trim(), nd1["DSN"].InnerText.Trim(), nd1["Driver"].InnerText.Trim(), nd1["Platform"].InnerText.Trim(), nd1["CnnString"].InnerText.Trim());
								if ((util.IsInGroupByGroupList(o.Group, o.Not, currentUsername)) && (nd1["Enable"] == null || util.getBoolXML(nd1, "Enable")))
								{
									userCfg.odbc.Add(o);
								}
								LogWriter.LogWrite("UserCfg - " + o.print());
							}
						}
					}
					catch (Exception e)
					{
						LogWriter.LogWrite(LogType.Warning, "UserCfg - Read odbc node: " + e.ToString());
					}

					// Start Menu

					try
					{
						XmlNodeList nodes = nd.SelectNodes(".//StartMenu");
						foreach (XmlNode nd1 in nodes)
						{
							// In single-value sections like this one and the ones that follow,
							// each matching node overwrites the previous value, so the last node
							// in document order wins.
							if (nd1["Path"] != null)
							{
								Objects.MyStartMenu st = new Objects.MyStartMenu(nd1["Path"].InnerText.Trim());
								userCfg.startMenu = st;
								LogWriter.LogWrite("UserCfg - " + st.print());
							}
						}
					}
					catch (Exception e)
					{
						LogWriter.LogWrite(LogType.Warning, "UserCfg - Read start menu settings node: " + e.ToString());
					}

					// Log history

					try
					{
						XmlNodeList nodes = nd.SelectNodes(".//LogsHistory");
						foreach (XmlNode nd1 in nodes)
						{
							if (nd1["Days"] != null)
							{
								Objects.MyLogsHistory lh = new Objects.MyLogsHistory(util.ToInt(nd1["Days"].InnerText.Trim()));
								userCfg.logHistory = lh;
								LogWriter.LogWrite("UserCfg - " + lh.print());
							}
						}
					}
					catch (Exception e)
					{
						LogWriter.LogWrite(LogType.Warning, "UserCfg - Read log history node: " + e.ToString());
					}

					// Print Settings

					try
					{
						XmlNodeList nodes = nd.SelectNodes(".//PrintSettings");
						foreach (XmlNode nd1 in nodes)
						{
							// Delay and Enable must both be present; a node missing either leaves
							// the earlier print delay in place.
							if (nd1["Delay"] != null && nd1["Enable"] != null)
							{
								Objects.MyPrintDelay w = new Objects.MyPrintDelay(util.ToInt(nd1["Delay"].InnerText.Trim()), util.ToBoolean(nd1["Enable"].InnerText.Trim()));
								userCfg.printDelay = w;
								LogWriter.LogWrite("UserCfg - " + w.print());
							}
						}
					}
					catch (Exception e)
					{
						LogWriter.LogWrite(LogType.Warning, "UserCfg - Read print settings node: " + e.ToString());
					}

					// Disconnect Drive at User's Logon

					try
					{
						XmlNodeList nodes = nd.SelectNodes(".//DiscMapDrvLogon");
						foreach (XmlNode nd1 in nodes)
						{
							if (nd1["Enable"] != null)
							{
								userCfg.discMapDrvLogon = util.ToBoolean(nd1["Enable"].InnerText.Trim());
								LogWriter.LogWrite("UserCfg - Disconnect map drive at logon - enable: " + userCfg.discMapDrvLogon);
							}
						}
					}
					catch (Exception e)
					{
						LogWriter.LogWrite(LogType.Warning, "UserCfg - Read disconnect drive at logon node: " + e.ToString());
					}

					// First logon detection

					try
					{
						XmlNodeList nodes = nd.SelectNodes(".//FirstLogonDetection");
						foreach (XmlNode nd1 in nodes)
						{
							// Both Enable and Message are required; a node with only one of them
							// changes neither value.
							if (nd1["Enable"] != null && nd1["Message"] != null)
							{
								userCfg.firtLogonDetection = util.ToBoolean(nd1["Enable"].InnerText.Trim());
								userCfg.firtLogonMessage = nd1["Message"].InnerText.Trim();
								LogWriter.LogWrite("UserCfg - Firt logon detection - enable: " + userCfg.firtLogonDetection);
							}
						}
					}
					catch (Exception e)
					{
						LogWriter.LogWrite(LogType.Warning, "UserCfg - Read first logon detection node: " + e.ToString());
					}

					// Run For Administrators

					try
					{
						XmlNodeList nodes = nd.SelectNodes(".//RunForAdministrators");
						foreach (XmlNode nd1 in nodes)
						{
							if (nd1["Enable"] != null)
							{
								userCfg.runForAdministrators = util.ToBoolean(nd1["Enable"].InnerText.Trim());
								LogWriter.LogWrite("UserCfg - Run for administrator - enable: " + userCfg.runForAdministrators);
							}
						}
					}
					catch (Exception e)
					{
						LogWriter.LogWrite(LogType.Warning, "UserCfg - Read run for administrators node: " + e.ToString());
					}

					// Path Start Menu

					try
					{
						XmlNodeList nodes = nd.SelectNodes(".//PathStartMenu");
						foreach (XmlNode nd1 in nodes)
						{
							if (nd1["Value"] != null)
							{
								// startComposition later uses this value to choose between a
								// configured Start menu root and the profile default.
								userCfg.pathStartMenu = nd1["Value"].InnerText.Trim();
								LogWriter.LogWrite("UserCfg - Path start menu - value: " + userCfg.pathStartMenu);
							}
						}
					}
					catch (Exception e)
					{
						LogWriter.LogWrite(LogType.Warning, "UserCfg - Path start menu: " + e.ToString());
					}

					// DaysBeforeExpiration

					try
					{
						XmlNodeList nodes = nd.SelectNodes(".//DaysBeforeExpiration");
						foreach (XmlNode nd1 in nodes)
						{
							if (nd1["MessageWarning"] != null && nd1["DaysWarning"] != null)
							{
								userCfg.messagePasswordExpiring = nd1["MessageWarning"].InnerText.Trim();
								// Stored as text; the day count is not parsed or checked here.
								userCfg.daysPasswordExpiring = nd1["DaysWarning"].InnerText.Trim();
								LogWriter.LogWrite("UserCfg - Password expiring - DaysWarning: " + userCfg.daysPasswordExpiring + " - MessageWarning: " + userCfg.messagePasswordExpiring);
							}
						}
					}
					catch (Exception e)
					{
						LogWriter.LogWrite(LogType.Warning, "UserCfg - Password expiring: " + e.ToString());
					}

					// Theme

					try
					{
						XmlNodeList nodes = nd.SelectNodes(".//Theme");
						foreach (XmlNode nd1 in nodes)
						{
							if (nd1["Value"] != null)
							{
								userCfg.theme = nd1["Value"].InnerText.Trim();
								LogWriter.LogWrite("UserCfg - Theme - value: " + userCfg.theme);
							}
						}
					}
					catch (Exception e)
					{
						LogWriter.LogWrite(LogType.Warning, "UserCfg - Read theme value node: " + e.ToString());
					}
					
					LogWriter.LogWrite("UserCfg - Read config file... Done.");
				}
                else
                {
                    LogWriter.LogWrite(LogType.Error, "UserCfg - Neither specific container '" + containerName + "' nor 'Default' found in settings file.");
                }
            }
			catch (Exception e)
			{
				LogWriter.LogWrite(LogType.Error, "UserCfg - Read config file error: " + e.ToString());
			}


            //********************************* elaborated data of local FILE
            LogWriter.LogWrite("UserCfg - write config file for user " + currentUsername);

            // SAVE in userConfig.xml

            XmlElement node2 = docu.CreateElement("DebugLogon");
            // Everything from here on writes whatever userCfg holds, so sections that were not
            // found keep the values userCfg had before this call.
            XmlElement enable = docu.CreateElement("Enable");
            enable.InnerText = userCfg.debugLogon.ToString();
            node2.AppendChild(enable);
            newElementSettings.AppendChild(node2);
            
            // Only PrintName is written for printers, since group filtering has already been
            // applied and the user file keeps just the outcome.
            foreach (Objects.MyPrinters item in userCfg.printers)
            {
                try
                {
                    XmlElement node1 = docu.CreateElement("Print");
                    XmlElement printName = docu.CreateElement("PrintName");
                    printName.InnerText = item.Path; 
                    node1.AppendChild(printName);
                    newElementSettings.AppendChild(node1);
                    LogWriter.LogWrite("UserCfg - write config file: printer " + printName);
                }
                catch (Exception e)
                {
					LogWriter.LogWrite(LogType.Error, "UserCfg - file error on save sections in file: " + e.Message);
				}
			} 

			foreach (Objects.MyMapping item in userCfg.mapping)
            {
                try
                {
                    XmlElement node1 = docu.CreateElement("Mapp");
                    XmlElement letter = docu.CreateElement("Letter");
                    letter.InnerText = item.Letter;
                    XmlElement name = docu.CreateElement("Name");
                    name.InnerText = item.Name;
                    XmlElement path = docu.CreateElement("Path");
                    path.InnerText = item.Path;
                    node1.AppendChild(letter);
                    node1.AppendChild(name);
                    node1.AppendChild(path);
                    newElementSettings.AppendChild(node1);
                    LogWriter.LogWrite("UserCfg - write config file: mapping " + letter + " to " + path);
                }
                catch (Exception e)
                {
					LogWriter.LogWrite(LogType.Error, "UserCfg - file error on save sections in file: " + e.Message);
				}
			}

			foreach (Objects.MyDrive item in userCfg.drives)
            {
                try
                {
                    // Visible and Access are written as .NET bool text, True or False.
                    XmlElement node1 = docu.CreateElement("DrvSettings");
                    XmlElement letter = docu.CreateElement("Letter");
                    letter.InnerText = item.letter.ToString();
                    XmlElement visible = docu.CreateElement("Visible");
                    visible.InnerText = item.Visible.ToString();
                    XmlElement access = docu.CreateElement("Access");
                    access.InnerText = item.Access.ToString();
                    node1.AppendChild(letter);
                    node1.AppendChild(visible);
                    node1.AppendChild(access);
                    newElementSettings.AppendChild(node1);
                }
                catch (Exception e)
                {
					LogWriter.LogWrite(LogType.Error, "UserCfg - file error on save sections in file: " + e.Message);
				}
			}

			foreach (Objects.MySubst item in userCfg.subst)
            {
                try
                {
                    XmlElement node1 = docu.CreateElement("Substitute");
                    XmlElement letter = docu.CreateElement("Letter");
                    letter.InnerText = item.Letter.ToString();
                    XmlElement path = docu.CreateElement("Path");
                    path.InnerText = item.Path.ToString();
                    node1.AppendChild(letter);
                    node1.AppendChild(path);
                    newElementSettings.AppendChild(node1);
                    LogWriter.LogWrite("UserCfg - write config file: subst " + letter + " to " + path);
                }
                catch (Exception e)
                {
					LogWriter.LogWrite(LogType.Error, "UserCfg - file error on save sections in file: " + e.Message);
				}
			} 
            foreach (Objects.MyRegistry item in userCfg.registry)
            {
                try
                {
                    // Registry entries, like file-type entries below, keep Group and NotUserGroup
                    // in the output, unlike the other lists.
                    XmlElement node1 = docu.CreateElement("Registry");
                    XmlElement enabled = docu.CreateElement("Enable");
                    enabled.InnerText = item.Enable.ToString();
                    XmlElement runOnce = docu.CreateElement("RunOnce");
                    runOnce.InnerText = item.Once.ToString();
                    XmlElement group = docu.CreateElement("Group");
                    group.InnerText = item.group.ToString();
                    XmlElement notUserGroup = docu.CreateElement("NotUserGroup");
                    notUserGroup.InnerText = item.Not.ToString();
                    XmlElement file = docu.CreateElement("File");
                    file.InnerText = item.File.ToString();
                    node1.AppendChild(enabled);
                    node1.AppendChild(runOnce);
                    node1.AppendChild(group);
                    node1.AppendChild(notUserGroup);
                    node1.AppendChild(file);
                    newElementSettings.AppendChild(node1);
                }
                catch (Exception e)
                {
					LogWriter.LogWrite(LogType.Error, "UserCfg - file error on save sections in file: " + e.Message);
				}
			} 
            foreach (Objects.MyScripts item in userCfg.script)
            {
                try
                {
                    // Child order in the output is Enable, RunOnce, File, RunAsAdmin.
                    XmlElement node1 = docu.CreateElement("Script");
                    XmlElement enabled = docu.CreateElement("Enable");
                    enabled.InnerText = item.Enable.ToString();
                    XmlElement runOnce = docu.CreateElement("RunOnce");
                    runOnce.InnerText = item.Once.ToString();
                    XmlElement runAsAdmin = docu.CreateElement("RunAsAdmin");
                    runAsAdmin.InnerText = item.RunAsAdmin.ToString();
                    XmlElement file = docu.CreateElement("File");
                    file.InnerText = item.File.ToString();
                    node1.AppendChild(enabled);
                    node1.AppendChild(runOnce);
                    node1.AppendChild(file);
                    node1.AppendChild(runAsAdmin);
                    newElementSettings.AppendChild(node1);
				}
				catch (Exception e)
				{
					LogWriter.LogWrite(LogType.Error, "UserCfg - file error on save sections in file: " + e.Message);
				}
			} 

			foreach (Objects.MyFiletype item in userCfg.fileType)
            {
                try
                {
                    XmlElement node1 = docu.CreateElement("Filetype");
                    XmlElement notGroup = docu.CreateElement("NotUserGroup");
                    notGroup.InnerText = item.Not.ToString();
                    XmlElement group = docu.CreateElement("Group");
                    group.InnerText = item.Group.ToString();
                    XmlElement extension = docu.CreateElement("Extension");
                    extension.InnerText = item.Extension.ToString();
                    XmlElement application = docu.CreateElement("Application");
                    application.InnerText = item.App.ToString();
                    XmlElement executable = docu.CreateElement("Executable");
                    executable.InnerText = item.Executable.ToString();
                    XmlElement command = docu.CreateElement("Command");
                    command.InnerText = item.Command.ToString();
                    XmlElement runOnce = docu.CreateElement("RunOnce");
                    runOnce.InnerText = item.RunOnce.ToString();
                    node1.AppendChild(notGroup);
                    node1.AppendChild(group);
                    node1.AppendChild(extension);
                    node1.AppendChild(application);
                    node1.AppendChild(executable);
                    node1.AppendChild(command);
                    node1.AppendChild(runOnce);
                    newElementSettings.AppendChild(node1);
                    LogWriter.LogWrite("UserCfg - write config file: file type association for " + extension + " to " + application + " " + executable + " " + runOnce);
                }
                catch (Exception e)
                {
					LogWriter.LogWrite(LogType.Error, "UserCfg - file error on save sections in file: " + e.Message);
				}
			} 
            foreach (Objects.MyDefBrowser item in userCfg.defBrowser)
            {
                try
                {
                    XmlElement node1 = docu.CreateElement("DefBrowser");
                    XmlElement runOnce = docu.CreateElement("RunOnce");
                    runOnce.InnerText = item.Once.ToString();
                    XmlElement application = docu.CreateElement("Application");
                    application.InnerText = item.Application.ToString();
                    node1.AppendChild(runOnce);
                    node1.AppendChild(application);
                    newElementSettings.AppendChild(node1);
                    LogWriter.LogWrite("UserCfg - write config file: default browser " + application);
                }
                catch (Exception e)
                {
					LogWriter.LogWrite(LogType.Error, "UserCfg - file error on save sections in file: " + e.Message);
				}
			}
            foreach (Objects.MyODBC item in userCfg.odbc)
            {
                try
                {
                    XmlElement node1 = docu.CreateElement("ODBC");
                    XmlElement dsn = docu.CreateElement("DSN");
                    dsn.InnerText = item.Dsn.ToString();
                    XmlElement driver = docu.CreateElement("Driver");
                    driver.InnerText = item.Driver.ToString();
                    XmlElement platform = docu.CreateElement("Platform");
                    platform.InnerText = item.Platform.ToString();
                    XmlElement cnnString = docu.CreateElement("CnnString");
                    cnnString.InnerText = item.CnnString.ToString();
                    node1.AppendChild(dsn);
                    node1.AppendChild(driver);
                    node1.AppendChild(platform);
                    node1.AppendChild(cnnString);
                    newElementSettings.AppendChild(node1);
                    LogWriter.LogWrite("UserCfg - write config file: odbc " + dsn);
                }
                catch (Exception e)
                {
					LogWriter.LogWrite(LogType.Error, "UserCfg - file error on save sections in file: " + e.Message);
				}
			}

            // LogsHistory
            XmlElement node3 = docu.CreateElement("LogsHistory");
            XmlElement logDays = docu.CreateElement("Days");
            // Days is taken from currentCfg, the machine-wide configuration loaded in Main, not
            // from the LogsHistory node read into userCfg above.
            logDays.InnerText = currentCfg.logHistory.Days.ToString();
            node3.AppendChild(logDays);
            newElementSettings.AppendChild(node3);

            // PrintSettings
            XmlElement node4 = docu.CreateElement("PrintSettings");
            XmlElement delay = docu.CreateElement("Delay");
            delay.InnerText = userCfg.printDelay.Delay.ToString();
            XmlElement enabled2 = docu.CreateElement("Enable");
            enabled2.InnerText = userCfg.printDelay.Enable.ToString();
            node4.AppendChild(delay);
            node4.AppendChild(enabled2);
            newElementSettings.AppendChild(node4);

            // DiscMapDrvLogon
            XmlElement node5 = docu.CreateElement("DiscMapDrvLogon");
            XmlElement enabled3 = docu.CreateElement("Enable");
            enabled3.InnerText = userCfg.discMapDrvLogon.ToString();
            node5.AppendChild(enabled3);
            newElementSettings.AppendChild(node5);

            // FirstLogonDetection
            XmlElement node6 = docu.CreateElement("FirstLogonDetection");
            XmlElement enabled4 = docu.CreateElement("Enable");
            enabled4.InnerText = userCfg.firtLogonDetection.ToString();
            node6.AppendChild(enabled4);
            XmlElement message = docu.CreateElement("Message");
            message.InnerText = userCfg.firtLogonMessage.ToString();
            node6.AppendChild(message);
            newElementSettings.AppendChild(node6);

            // RunForAdministrators
            XmlElement node7 = docu.CreateElement("RunForAdministrators");
            XmlElement enabled5 = docu.CreateElement("Enable");
            enabled5.InnerText = userCfg.runForAdministrators.ToString();
            node7.AppendChild(enabled5);
            newElementSettings.AppendChild(node7);

            // DaysBeforeExpiration
            XmlElement node8 = docu.CreateElement("DaysBeforeExpiration");
            XmlElement messageWarning = docu.CreateElement("MessageWarning");
            messageWarning.InnerText = userCfg.messagePasswordExpiring.ToString();
            node8.AppendChild(messageWarning);
            XmlElement daysWarning = docu.CreateElement("DaysWarning");
            daysWarning.InnerText = userCfg.daysPasswordExpiring.ToString();
            node8.AppendChild(daysWarning);
            newElementSettings.AppendChild(node8);

            // Theme
            XmlElement node9 = docu.CreateElement("Theme");
            XmlElement value = docu.CreateElement("Value");
            value.InnerText = userCfg.theme.ToString();
            node9.AppendChild(value);
            newElementSettings.AppendChild(node9);

            try
            {
                LogWriter.LogWrite("UserCfg - creating cfg file in " + userConfigDirectory);

                if (!Directory.Exists(userConfigDirectory))
                {
                    Directory.CreateDirectory(userConfigDirectory);
                }

                if (!Directory.Exists(userConfigDirectory))
                {
                    LogWriter.LogWrite(LogType.Error, "UserCfg - create temp directory " + userConfigDirectory + " - ERROR");
                }

                LogWriter.LogWrite("UserCfg - Saving CFG file...");  

                if (newElementSettings.ParentNode is null)
                {
                    docu.DocumentElement?.AppendChild(newElementSettings);
                }

                // Any old file is deleted first and the new one written with two-space indentation
                // and CRLF line ends; if the delete fails it is logged, and XmlWriter.Create then
                // overwrites the file anyway.
                string configFile = userConfigDirectory + @"\userconfig.xml";

                try
                {
                    if (File.Exists(configFile))
                    {
                        File.Delete(configFile);
                    }
                }
                catch (Exception e)
                {
                    LogWriter.LogWrite(LogType.Error, "UserCfg - File error on delete existing config file: " + e.Message);
                }

                var xws = new XmlWriterSettings();
                xws.Indent = true;
                xws.IndentChars = "  ";
                xws.NewLineChars = "\r\n";

                using (var writer = XmlWriter.Create(configFile, xws))
                {
                    docu.Save(writer);
                }

                LogWriter.LogWrite("UserCfg - Saving CFG file... " + configFile + " Done.");
            }
            catch (Exception e)
            {
                LogWriter.LogWrite(LogType.Error, "UserCfg - File error on save settings at the end: " + e.Message);
            }
            // Returned even when saving failed, because save errors are caught just above.
            return true;
		}
		catch (Exception e)
        {
			LogWriter.LogWrite(LogType.Error, "UserCfg - " + e.ToString());
			return false;
        }
	}

    /// <summary>
    /// Sets currentSession.TmpPath from the user's registry TEMP value, so it must run before the
    /// other per-user files and before runVdipuser. It works out this machine's container ID from
    /// the agents file and picks the matching container in the menu file, falling back to the name
    /// and then to ID 0 or Default. It then refills menuElements from that container's Applications
    /// entries and writes the group-filtered list to usermenu.xml in the temp folder. It returns
    /// false only when that final write fails.
    /// </summary>
    private static bool createMenuFile(int userSessionID, string containerName)
    {
        string userConfigDirectory = getTmpFolder(userSessionID);
        currentSession.TmpPath = userConfigDirectory;
        string currentUsername = currentSession.UserName;

        LogWriter.LogWrite("Service - Read XML menu file " + configDirectory + "\\" + menuFileName + "...");

        #region Read XML menu file and write menu.user.cfg for user's session
        XmlDocument docu = new XmlDocument();
        docu.CreateElement("root");
        // Replaced rather than cleared, so a failed read leaves an empty list for
        // startComposition.
        menuElements = new List<AppModel>();

        try 
		{
			// 1. Calculate target ContainerID
			int targetContainerId = 0;
			string agentFile = Path.Combine(configDirectory, agentsFileName);

			if (File.Exists(agentFile)) 
			{
				try 
				{
					// Both the full DNS host name and its first label, the part before the first
					// dot, are tried so that an agent listed under the short name still matches.
					string localFqdnFull = System.Net.Dns.GetHostEntry("").HostName;
						string localFqdnShort = localFqdnFull.Contains(".") ? localFqdnFull.Split('.')[0] : localFqdnFull;
					Utility dummyU = new Utility(productName, productVersion, configDirectory, "", "", LogWriter);
						string localIp = TCPSync.GetLocalIPAddress().Trim();

					XDocument docAgents = XDocument.Parse(File.ReadAllText(agentFile));
						XElement localAgent = null;
						if (docAgents.Root != null)
						{
							// Priority: AgentFqdnManual, then AgentFqdnFull, AgentFqdn, AgentIp
							localAgent = docAgents.Root.Elements("Agent").FirstOrDefault(x => x.Element("AgentFqdnManual") != null && !string.IsNullOrEmpty(x.Element("AgentFqdnManual").Value) && (string.Equals((string)x.Element("AgentFqdnManual"), localFqdnFull, StringComparison.OrdinalIgnoreCase) || string.Equals((string)x.Element("AgentFqdnManual"), localFqdnShort, StringComparison.OrdinalIgnoreCase)));

							// The full or short name is tried only when no manual name matched; a
							// manual element counts only when it is non-empty.
							if (localAgent == null)
							{
								localAgent = docAgents.Root.Elements("Agent").FirstOrDefault(x => 
									string.Equals((string)x.Element("AgentFqdnFull"), localFqdnFull, StringComparison.OrdinalIgnoreCase) ||
									string.Equals((string)x.Element("AgentFqdn"), localFqdnShort, StringComparison.OrdinalIgnoreCase));
							}

							// The IP address reported by TCPSync for this machine is the last
							// resort.
							if (localAgent == null)
							{
								localAgent = docAgents.Root.Elements("Agent").FirstOrDefault(x => 
									string.Equals((string)x.Element("AgentIp"), localIp, StringComparison.OrdinalIgnoreCase));
							}
							
							// A ContainerId on the agent is used directly; otherwise a
							// ContainerName is looked up to get its ConfigurationId. A non-numeric
							// value throws into the catch, which resets the target to 0.
							if (localAgent != null && localAgent.Element("ContainerId") != null)
							{
								targetContainerId = int.Parse(localAgent.Element("ContainerId").Value);
								LogWriter.LogWrite(string.Format("Service Menu - Machine identified in agents.xml. Matched ContainerId: {0}", targetContainerId));
							}
							else if (localAgent != null && localAgent.Element("ContainerName") != null)
							{
								string cName = localAgent.Element("ContainerName").Value;
								string containerFile = Path.Combine(configDirectory, containerFileName);
								if (File.Exists(containerFile))
								{
									// ConfigurationName is compared ignoring case; a missing
									// container file leaves the target at 0.
									XElement cRoot = XDocument.Parse(File.ReadAllText(containerFile)).Root;
									XElement config = cRoot?.Elements("Configuration").FirstOrDefault(x => string.Equals((string)x.Element("ConfigurationName"), cName, StringComparison.OrdinalIgnoreCase));
									if (config != null && config.Element("ConfigurationId") != null)
									{
										targetContainerId = int.Parse(config.Element("ConfigurationId").Value);
									}
								}
							}
						}
					} 
					catch (Exception ex) 
					{
						LogWriter.LogWrite(LogType.Warning, "Service Menu - Error resolving containerId from agents.xml: " + ex.Message);
						targetContainerId = 0;
					}
				}

				// 2. Elaborate XML document
			XDocument doc = XDocument.Parse(File.ReadAllText(Path.Combine(configDirectory, menuFileName)));

				// 3. Find target container by ID in Menu
				XElement container = doc.Root.Elements().FirstOrDefault(e => 
				{
					int cid;
					// Only direct children of the menu root are considered, and an attribute value
					// that is not a number never matches.
					return e.Attribute("containerId") != null && int.TryParse(e.Attribute("containerId").Value, out cid) && cid == targetContainerId;
				});

				// Fallback to name
				if (container == null)
				{
					// The name fallback is an exact, case-sensitive comparison, unlike the agent
					// lookups above.
					container = doc.Root.Elements().FirstOrDefault(e => e.Attribute("container")?.Value == containerName);
				}

            // If specific container not found, try Default (ID 0)
            if (container == null && targetContainerId != 0)
            {
                LogWriter.LogWrite(LogType.Warning, string.Format("Menu container ID '{0}' ({1}) not found. Falling back to ID 0.", targetContainerId, containerName));
                // ID 0 is compared as the literal text 0, so an attribute written as 00 does not
                // count here.
                var defaultContainer = doc.Root.Elements().FirstOrDefault(e => e.Attribute("containerId")?.Value == "0");
                if (defaultContainer == null)
                {
                    defaultContainer = doc.Root.Elements().FirstOrDefault(e => e.Attribute("container")?.Value == "Default");
                }
                container = defaultContainer;
            }

            if (container != null)
            {
                // Descendants finds Applications entries at any depth under the chosen container.
                foreach (var item in container.Descendants("Applications"))
                {
                    try
                    {
                        // Each field has a default and its own try, so a bad field is logged and
                        // the entry is still added. When an element is missing, the text fields
                        // become null, while Name and Permission fall back to Application name and
                        // Domain Users.
                        string menupath = null;
                        int id = 0;
                        string appname = "Application name";
                        bool enable = false;
                        bool dskshort = false;
                        bool dskshortOne = false;
                        string desc = "Description";
                        string cmdln = "Command line";
                        string wrkdr = "Working directory";
                        string param = "Command line parameters";
                        Image icon = defaultIcon;
                        string permission = "Domain Users";
                        bool notpermission = false;

                        try { menupath = item.Element("MenuPath")?.Value; }
                        catch (Exception e) { LogWriter.LogWrite(LogType.Error, "ReadXML MenuPath: " + e.ToString()); }
                        try { id = util.ToInt(item.Element("ID")?.Value); }
                        catch (Exception e) { LogWriter.LogWrite(LogType.Error, "ReadXML ID: " + e.ToString()); }
                        try { appname = item.Element("Name")?.Value ?? "Application name"; }
                        catch (Exception e) { LogWriter.LogWrite(LogType.Error, "ReadXML Name: " + e.ToString()); }
                        try { enable = util.ToBoolean(item.Element("Enable")?.Value); }
                        catch (Exception e) { LogWriter.LogWrite(LogType.Error, "ReadXML Enable: " + e.ToString()); }
                        try { dskshort = util.ToBoolean(item.Element("DskShortcut")?.Value); }
                        catch (Exception e) { LogWriter.LogWrite(LogType.Error, "ReadXML DskShortcut: " + e.ToString()); }
                        try { dskshortOne = util.ToBoolean(item.Element("DskShortcutOnce")?.Value); }
                        catch (Exception e) { LogWriter.LogWrite(LogType.Error, "ReadXML DskShortcutOnce: " + e.ToString()); }
                        try { desc = item.Element("Description")?.Value; }
                        catch (Exception e) { LogWriter.LogWrite(LogType.Error, "ReadXML Description: " + e.ToString()); }
                        try { cmdln = item.Element("CommandLine")?.Value; }
                        catch (Exception e) { LogWriter.LogWrite(LogType.Error, "ReadXML CommandLine: " + e.ToString()); }
                        try { wrkdr = item.Element("WorkingDir")?.Value; }
                        catch (Exception e) { LogWriter.LogWrite(LogType.Error, "ReadXML WorkingDir: " + e.ToString()); }
                        try { param = item.Element("Parameters")?.Value; }
                        catch (Exception e) { LogWriter.LogWrite(LogType.Error, "ReadXML Parameters: " + e.ToString()); }
                        // Without an Icon element defaultIcon is used; an element that cannot be
                        // decoded is logged and also leaves defaultIcon in place.
                        try { icon = item.Element("Icon") != null ? util.StringToImage(item.Element("Icon").Value) : defaultIcon; }
                        catch (Exception e) { LogWriter.LogWrite(LogType.Error, "ReadXML Icon: " + e.ToString()); }
                        try { permission = item.Element("Permission")?.Value ?? "Domain Users"; }
                        catch (Exception e) { LogWriter.LogWrite(LogType.Error, "ReadXML Permission: " + e.ToString()); }
                        try { notpermission = util.ToBoolean(item.Element("NotPermission")?.Value); }
                        catch (Exception e) { LogWriter.LogWrite(LogType.Error, "ReadXML NotPermission: " + e.ToString()); }

                        imageList.Images.Add("APP_" + id.ToString(), icon);
                        imageList.Images.IndexOfKey("APP_" + id.ToString());
                        imageList.Images.IndexOfKey("APP_" + id.ToString());

                        AppModel element = new AppModel(
                            true,
                            menupath,
                            id,
                            appname,
                            enable,
                            dskshort,
                            dskshortOne,
                            desc,
                            cmdln,
                            wrkdr,
                            param,
                            icon,
                            permission,
                            notpermission);
                        menuElements.Add(element);
                        LogWriter.LogWrite("Service - Read XML menu file. element: " + element.Name);
                    }
                    catch (Exception e)
                    {
                        LogWriter.LogWrite(LogType.Error, "Service - Read XML menu file. ReadXML element: " + e.ToString());
                    }
                }
            }
            else
            {
                LogWriter.LogWrite(LogType.Error, "Service - ReadXML: Neither specific container '" + containerName + "' nor 'Default' container found in menu file.");
            }

            LogWriter.LogWrite("Read app: " + menuElements.Count);
        }
        catch (Exception e)
        {
            LogWriter.LogWrite(LogType.Error, "Service - ReadXML: file read error. " + e.Message);
        }
        #endregion
        LogWriter.LogWrite("Service - Read XML menu file. Done.");

        try
        {
            if (!Directory.Exists(userConfigDirectory))
            {
                Directory.CreateDirectory(userConfigDirectory);
            }

            if (!System.IO.Directory.Exists(userConfigDirectory))
            {
                LogWriter.LogWrite(LogType.Error, "Service - create temp directory " + userConfigDirectory + " - ERROR");
            }

            LogWriter.LogWrite("Service - saving menu file...");

            // Delete existing menu file

            try
            {
                // The old file is removed before writing; if it survives the delete this is only
                // logged, and the writer below still opens the path for writing.
                if(File.Exists(userConfigDirectory + "\\" + "usermenu.xml"))
				{
					File.Delete(userConfigDirectory + "\\" + "usermenu.xml");
				}

                if (File.Exists(userConfigDirectory + "\\" + "usermenu.xml"))
                {
                    LogWriter.LogWrite(LogType.Error, "Service - menu file error on delete exist file");
                }
                else
                {
                    LogWriter.LogWrite("Service - delete exist menu file... Done.");
                }
			}
			catch (Exception e)
			{
				LogWriter.LogWrite(LogType.Error, "Service - menu file error on delete exist file: " + e.Message);
			}
        }
        catch (Exception e)
        {
            LogWriter.LogWrite(LogType.Error, "Service - menu file error on save settings at the end: " + e.Message);
        }

        #region Save data in menu.user.cfg
        try
        {
            LogWriter.LogWrite("Saving menu file... " + userConfigDirectory + "\\usermenu.xml...");
            // A null encoding makes XmlTextWriter write UTF-8; no XML declaration appears because
            // WriteStartDocument is never called.
            using (XmlTextWriter writer = new XmlTextWriter(userConfigDirectory + "\\usermenu.xml", null))
            {
                writer.WriteComment("This is the start menu container");
                writer.Formatting = Formatting.Indented;                                     // generazione del file di testo in formato indentato
                writer.WriteStartElement("Menu");                                           // aggiunta del tag principale al file xml
                // The Menu element records the container name passed in, not the container ID
                // resolved above.
                writer.WriteAttributeString("container", containerName);
                LogWriter.LogWrite("write app: " + menuElements.Count);
                foreach (var item in menuElements)
                {
					// Group filtering happens here, so menuElements itself still holds
					// applications this user will not see.
					if ((util.IsInGroupByGroupList(item.Permission, item.NotPermission, currentUsername)))
					{
						writer.WriteStartElement("Applications");                               // aggiunta del nuovo tag figlio di applications al file xml

						writer.WriteElementString("MenuPath", item.menuPath);
						writer.WriteElementString("ID", item.appID.ToString());
						writer.WriteElementString("Name", item.Name);
						writer.WriteElementString("Enable", item.Enable.ToString());
						writer.WriteElementString("DskShortcut", item.DesktopShortcut.ToString());
						writer.WriteElementString("DskShortcutOnce", item.DesktopShortcutOnce.ToString());
						writer.WriteElementString("Description", item.Description);
						writer.WriteElementString("CommandLine", item.CommandLine);
						writer.WriteElementString("WorkingDir", item.WorkingDir);
						writer.WriteElementString("Parameters", item.Parameters);
						// Icons are embedded as Base64 text; a failed conversion writes an empty
						// Icon element.
						writer.WriteElementString("Icon", ImageToString(item.Img));
						writer.WriteElementString("Permission", item.Permission);
						writer.WriteElementString("NotPermission", item.NotPermission.ToString());

						writer.WriteEndElement();           // chiusura del tag children
					}
				}
                // Closes the Menu element, which completes the document before flushing.
                writer.WriteEndElement();                   // chiusura del tag principale
                writer.Flush();                             // scrittura dei dati nel file
                writer.Close();                             // chiusura del file xml
            }
            LogWriter.LogWrite("Service - Saving menu file... " + userConfigDirectory + "\\usermenu.xml... Done.");
            return true;
        }
        catch (Exception e)
        {
            LogWriter.LogWrite(LogType.Error, "Service - Saving menu file: " + e.ToString());
            return false;
        }
        #endregion
    }

    /// <summary>
    /// Copies the agents file unchanged into the user's temp folder as useragents.xml, removing any
    /// old copy first. A missing source file or a failed copy is only logged and the method still
    /// returns true; false comes only from an error that escapes the inner handlers.
    /// </summary>
    private static bool createAgentsUserFile(int userSessionID)
    {
        // Create user CFG file
        try
        {
            string userConfigDirectory = currentSession.TmpPath;		// C:\Users\User\AppData\Local\Temp
			string currentUsername = currentSession.UserName;			// User

			// Create user settings AGENTS  FILE
			try
			{
				LogWriter.LogWrite("AgentsCfg - creating cfg file in " + userConfigDirectory);

				if (!Directory.Exists(userConfigDirectory))
				{
					Directory.CreateDirectory(userConfigDirectory);
				}

				if (!System.IO.Directory.Exists(userConfigDirectory))
				{
					LogWriter.LogWrite(LogType.Error, "AgentsCfg - create temp directory " + userConfigDirectory + " - ERROR");
				}

				LogWriter.LogWrite("AgentsCfg - Saving CFG file...");

				try
				{
					if (File.Exists(userConfigDirectory + @"\useragents.xml"))
					{
						File.Delete(userConfigDirectory + @"\useragents.xml");
					}
				}
				catch (Exception e)
				{
					LogWriter.LogWrite(LogType.Error, "AgentsCfg - file error on delete exist config file: " + e.Message);
				}

				try
				{
					string sourceAgentsPath = Path.Combine(configDirectory, agentsFileName);
					string destinationAgentsPath = userConfigDirectory + @"\useragents.xml";

					// The third argument lets Copy overwrite a file that survived the delete
					// above.
					if (File.Exists(sourceAgentsPath))
					{
						File.Copy(sourceAgentsPath, destinationAgentsPath, true);
						LogWriter.LogWrite("AgentsCfg - Emergency backup of agents file successfully copied to: " + destinationAgentsPath);
					}
					else
					{
						LogWriter.LogWrite(LogType.Error, "AgentsCfg - Emergency backup failed: Source file does not exist: " + sourceAgentsPath);
					}
				}
				catch (Exception ex)
				{
					LogWriter.LogWrite(LogType.Error, "AgentsCfg - Failed to copy configuration file to temp directory: " + ex.Message);
				}
                LogWriter.LogWrite("AgentsCfg - Saving CFG file... " + userConfigDirectory + @"\useragents.xml Done.");
			}
			catch (Exception e)
			{
				LogWriter.LogWrite(LogType.Error, "AgentsCfg - file error on save settings at the end: " + e.Message);
			}
            return true;
        }
        catch (Exception e)
        {
            LogWriter.LogWrite(LogType.Error, "AgentsCfg - " + e.ToString());

            return false;
        }
    }

	/// <summary>
	/// Same steps as createAgentsUserFile, but for the container file, which is copied as
	/// usercontainer.xml.
	/// </summary>
	private static bool createContainerUserFile(int userSessionID)
	{
		// Create user CFG file
		try
		{
			string userConfigDirectory = currentSession.TmpPath;       // C:\Users\User\AppData\Local\Temp
			string currentUsername = currentSession.UserName;          // User

            // Create user settings CONTAINER FILE
            try
            {
                LogWriter.LogWrite("ContainerCfg - creating cfg file in " + userConfigDirectory);

                if (!Directory.Exists(userConfigDirectory))
                {
                    Directory.CreateDirectory(userConfigDirectory);
                }

                if (!System.IO.Directory.Exists(userConfigDirectory))
                {
                    LogWriter.LogWrite(LogType.Error, "ContainerCfg - create temp directory " + userConfigDirectory + " - ERROR");
                }

                LogWriter.LogWrite("ContainerCfg - Saving CFG file...");

                try
                {
                    if (File.Exists(userConfigDirectory + @"\usercontainer.xml"))
                    {
                        File.Delete(userConfigDirectory + @"\usercontainer.xml");
                    }
                }
                catch (Exception e)
                {
                    LogWriter.LogWrite(LogType.Error, "ContainerCfg - file error on delete exist config file: " + e.Message);
                }

                try
                {
                    string sourceContainerPath = Path.Combine(configDirectory, containerFileName);
                    string destinationContainerPath = userConfigDirectory + @"\usercontainer.xml";

                    if (File.Exists(sourceContainerPath))
                    {
                        File.Copy(sourceContainerPath, destinationContainerPath, true);
                        LogWriter.LogWrite("ContainerCfg - Emergency backup of container file successfully copied to: " + destinationContainerPath);
                    }
                    else
                    {
                        LogWriter.LogWrite(LogType.Error, "ContainerCfg - Emergency backup failed: Source file does not exist: " + sourceContainerPath);
                    }
                }
                catch (Exception ex)
                {
                    LogWriter.LogWrite(LogType.Error, "ContainerCfg - Failed to copy configuration file to temp directory: " + ex.Message);
                }
                LogWriter.LogWrite("ContainerCfg - Saving CFG file... " + userConfigDirectory + @"\usercontainer.xml Done.");
            }
            catch (Exception e)
            {
                LogWriter.LogWrite(LogType.Error, "ContainerCfg - file error on save settings at the end: " + e.Message);
            }
            return true;
		}
		catch (Exception e)
		{
			LogWriter.LogWrite(LogType.Error, "ContainerCfg - " + e.ToString());

			return false;
		}
	}

    /// <summary>
    /// Maps an image's raw format to a short extension name by comparing GUIDs, since ImageFormat
    /// instances are identified by their GUID. It returns null for anything else, such as the
    /// in-memory format of a Bitmap built in code; ImageToString takes null as the cue to save as
    /// PNG.
    /// </summary>
    private static string ImageFormatGuidToString(ImageFormat _format)
    {
        if (_format.Guid == ImageFormat.Bmp.Guid) return "bmp";

        if (_format.Guid == ImageFormat.Gif.Guid) return "gif";

        if (_format.Guid == ImageFormat.Jpeg.Guid) return "jpg";

        if (_format.Guid == ImageFormat.Png.Guid) return "png";

        if (_format.Guid == ImageFormat.Icon.Guid) return "ico";

        if (_format.Guid == ImageFormat.Emf.Guid) return "emf";

        if (_format.Guid == ImageFormat.Exif.Guid) return "exif";

        if (_format.Guid == ImageFormat.Tiff.Guid) return "tiff";

        if (_format.Guid == ImageFormat.Wmf.Guid) return "wmf";

        return null;
    }

    /// <summary>
    /// Serialises an image to Base64 in its original format when that format is known, or as PNG
    /// otherwise. It returns null when saving fails, including for a null image, and the stream is
    /// closed in every case.
    /// </summary>
    private static string ImageToString(Image img)
    {
        MemoryStream ms = new MemoryStream();
        try
        {
            if (ImageFormatGuidToString(img.RawFormat) == null)
            {
                img.Save(ms, ImageFormat.Png);
            }
            else
            {
                img.Save(ms, img.RawFormat);
            }
            // The stream is rewound and copied into an array sized to its length before it is
            // encoded.
            byte[] imgByte = new byte[ms.Length];
            ms.Position = 0;
            ms.Read(imgByte, 0, (int)ms.Length);
            return Convert.ToBase64String(imgByte);
        }
        catch (Exception e)
        {
            LogWriter.LogWrite(LogType.Error, "Convert Image to base64 string: " + e.ToString());
            return null;
        }
        finally
        {
            ms.Close();
        }
    }

    /// <summary>
    /// Returns the Product attribute of the entry assembly, or an empty string when there is no
    /// entry assembly or no such attribute; runVdipuser embeds this value, not the Whitelabel
    /// product name.
    /// </summary>
    public static string getProductName
    {
        get
        {
            string result = string.Empty;
            Assembly currentAssem = Assembly.GetEntryAssembly();
            if (currentAssem != null)
            {
                object[] customAttributes = currentAssem.GetCustomAttributes(typeof(AssemblyProductAttribute), false);
                if (customAttributes != null && customAttributes.Length != 0)
                {
                    result = ((AssemblyProductAttribute)customAttributes[0]).Product;
                }
                if (String.IsNullOrEmpty(result))
                    result = string.Empty;
            }
            return result;
        }
    }

    /// <summary>
    /// Applies a parsed .reg file to the logging-on user's hive under HKEY_USERS. Keys prefixed
    /// with - are deleted, values whose data is - are deleted, and every other value is written by
    /// its REG_ type after placeholders are replaced. A key outside the current-user hive stops the
    /// load at once and returns false, though keys already handled stay applied. Single-value
    /// failures are logged and skipped, and the method still returns true.
    /// </summary>
    private static bool loadRegistryFile(string filename, RegistryHelper regHelper)
    {
        try
        {
            RegFileObject reg = new RegFileObject(filename);

            if (reg.RegValues.Count == 0)
            {
                LogWriter.LogWrite(LogType.Error, "Load registry file: '" + filename + "' is empty");
                return false;
            }
            else
            {
                LogWriter.LogWrite("Load registry file: '" + filename + "' Done.");
            }
            int numValueRead = 0;
            StringBuilder sb = new StringBuilder();
            LogWriter.LogWrite("Load registry file: " + filename);
            foreach (var k in reg.RegValues)
            {
                try
                {
                    string keyPath = k.Key;

                    // The leading - is stripped only for the hive check and the conversion below;
                    // k.Key keeps it so the delete branch can still recognise it.
                    if (keyPath.StartsWith("-"))
                    {
                        // Remove leading "-"
                        keyPath = keyPath.Substring(1);
                    }

                    if (!regHelper.isUserKey(keyPath))
                    {
                        LogWriter.LogWrite(LogType.Error, "Load registry file: The key is not a CURRENT_USER key: " + keyPath);
                        return false;
                    }

                    // Converts the key path for the user's SID; a null result skips the key with a
                    // log line.
                    string userKey = util.replaceCurrentUser(keyPath, currentSession.Sid);

                    if (userKey != null)
                    {
                        // Delete subkey/key/value
                        if (k.Key.StartsWith("-"))
                        {
                            // Registry.Users takes paths relative to HKEY_USERS, so that prefix is
                            // removed.
                            string name = userKey.Replace(@"HKEY_USERS\", "");

                            try
                            {
                                // Opened read-only just to test that the key exists before
                                // deleting it.
                                using (var key = Microsoft.Win32.Registry.Users.OpenSubKey(name, false))
                                {
                                    if (key == null)
                                    {
                                        // registry key does NOT exists
                                        LogWriter.LogWrite(LogType.Warning, "Registry deletion -> the registry does NOT seem to exist: " + name);
                                    }
                                    else
                                    {
                                        regHelper.DeleteRegistryFolder(RegistryHive.Users, name);
                                        LogWriter.LogWrite(LogType.Info, "Registry deletion completed: " + name);
                                    }
                                }
                            }
                            catch
                            {
                                LogWriter.LogWrite(LogType.Error, "Error during registry deletion phase: " + name);
                            }
                        }
                        else
                        {
                            foreach (var Property in k.Value)
                            {
                                // Counts every value seen, including deletions and writes that
                                // fail.
                                numValueRead++;

                                // Replacing value placeholders
                                string valueData = Property.Value.Value;

                                // Placeholders on registry values
                                if (!string.IsNullOrEmpty(Property.Value.Value))
                                {
                                    valueData = util.replaceEnvUserVariableFull(Property.Value.Value, currentSession.Sid, currentSession.SessionID.ToString());
                                }

                                // Delete value

                                if (valueData.Trim() == "-")
                                {
                                    // Data of -, after trimming, removes the named value instead
                                    // of writing it; DeleteValue throws for a missing value, which
                                    // is logged as a warning.
                                    string name = userKey.Replace(@"HKEY_USERS\", "");

                                    try
                                    {
                                        // Delete single value
                                        using (var key = Microsoft.Win32.Registry.Users.OpenSubKey(name, true))
                                        {
                                            var entry = Property.Value.Entry;
                                            try
                                            {
                                                LogWriter.LogWrite(LogType.Warning, "Starting registry key deletion of " + name + " with value: " + entry);
                                                if (key == null)
                                                {
                                                    // registry key does NOT exists
                                                    LogWriter.LogWrite(LogType.Warning, "Registry key deletion -> the registry does NOT seem to exist: " + entry);
                                                }
                                                else
                                                {
                                                    key.DeleteValue(entry);
                                                    LogWriter.LogWrite(LogType.Info, "Completed registry key deletion of " + name + " with value: " + entry);
                                                }
                                            }
                                            catch
                                            {
                                                LogWriter.LogWrite(LogType.Warning, "Non-existent value during registry key deletion phase of " + name + " with value: " + entry);
                                            }
                                        }
                                    }
                                    catch
                                    {
                                        LogWriter.LogWrite(LogType.Error, "Error during registry key deletion phase: " + name);
                                    }
                                    continue;
                                }
                                else
                                {
                                    // Invalid/Malformed sections

                                    if (string.IsNullOrEmpty(Property.Value.Entry))
                                    {
                                        try
                                        {
                                            // An empty entry name targets the key's default value,
                                            // which is written as a string; if that write fails,
                                            // the type checks below still get a try.
                                            Microsoft.Win32.Registry.SetValue(userKey, "", valueData);
                                            continue;
                                        }
                                        catch (Exception e)
                                        {
                                            LogWriter.LogWrite(LogType.Error, "Load registry file: null entry: \n" + e?.ToString());
                                        }
                                    }

                                    // Standard cases

                                    if (Property.Value.Type == "REG_SZ")
                                    {
                                        try
                                        {
                                            Microsoft.Win32.Registry.SetValue(userKey, Property.Value.Entry, valueData, Microsoft.Win32.RegistryValueKind.String);
                                            continue;
                                        }
                                        catch (Exception e)
                                        {
                                            LogWriter.LogWrite(LogType.Error, "Load registry file: REG_SZ: \n" + e?.ToString());
                                        }
                                    }
                                    if (Property.Value.Type == "REG_DWORD")
                                    {
                                        try
                                        {
                                            // The data is handed over as text with the DWord kind,
                                            // leaving the numeric conversion to the registry API.
                                            Microsoft.Win32.Registry.SetValue(userKey, Property.Value.Entry, valueData, Microsoft.Win32.RegistryValueKind.DWord);
                                            continue;
                                        }
                                        catch (Exception e)
                                        {
                                            LogWriter.LogWrite(LogType.Error, "Load registry file: REG_DWORD: \n" + e?.ToString());
                                        }
                                    }
                                    if (Property.Value.Type == "REG_QWORD")
                                    {
                                        try
                                        {
                                            // HexToLong reads the data as comma-separated hex
                                            // bytes, least significant first.
                                            Microsoft.Win32.Registry.SetValue(userKey, Property.Value.Entry, HexToLong(valueData), Microsoft.Win32.RegistryValueKind.QWord);
                                            continue;
                                        }
                                        catch (Exception e)
                                        {
                                            LogWriter.LogWrite(LogType.Error, "Load registry file: REG_QWORD: \n" + e?.ToString());
                                        }
                                    }
                                    if (Property.Value.Type == "REG_MULTI_SZ")
                                    {
                                        try
                                        {
                                            // Lines are split on LF and each non-empty piece loses
                                            // its last character, so one\r\ntwo\r\n becomes one
                                            // and two; the empty trailing piece is dropped.
                                            string[] lines = valueData.Split('\n');

                                            List<String> newList = new List<String>();
                                            foreach (string line in lines)
                                                if (line.Length >= 1)
                                                    newList.Add(line.Remove(line.Length - 1));

                                            string[] val1 = newList.ToArray();

                                            Microsoft.Win32.Registry.SetValue(userKey, Property.Value.Entry, val1, Microsoft.Win32.RegistryValueKind.MultiString);
                                            continue;
                                        }
                                        catch (Exception e)
                                        {
                                            LogWriter.LogWrite(LogType.Error, "Load registry file: REG_MULTI_SZ: \n" + e?.ToString());
                                        }
                                    }
                                    if (Property.Value.Type == "REG_EXPAND_SZ")
                                    {
                                        try
                                        {
                                            Microsoft.Win32.Registry.SetValue(userKey, Property.Value.Entry, valueData, Microsoft.Win32.RegistryValueKind.ExpandString);
                                            continue;
                                        }
                                        catch (Exception e)
                                        {
                                            LogWriter.LogWrite(LogType.Error, "Load registry file: REG_EXPAND_SZ: \n" + e?.ToString());
                                        }
                                    }
                                    // A type matching none of these checks, or one whose write
                                    // failed, falls through to the end of the loop and writes
                                    // nothing.
                                    if (Property.Value.Type == "REG_BINARY")
                                    {
                                        try
                                        {
                                            // Binary data is a comma list of hex byte pairs, so
                                            // 0a,ff becomes the bytes 10 and 255; a pair that is
                                            // not valid hex throws and the value is skipped.
                                            byte[] val = valueData.Split(',').Select(x => Convert.ToByte(x, 16)).ToArray();
                                            Microsoft.Win32.Registry.SetValue(userKey, Property.Value.Entry, val, Microsoft.Win32.RegistryValueKind.Binary);
                                            continue;
                                        }
                                        catch (Exception e)
                                        {
                                            LogWriter.LogWrite(LogType.Error, "Load registry file: REG_BINARY: \n" + e?.ToString());
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                        LogWriter.LogWrite("Registry key CURRENT_USER cannot be replaced");
                }
                catch (Exception e)
                {
                    LogWriter.LogWrite("Load registry file: get key value: \n" + e?.ToString());
                }
            }
            // Reached even when individual values failed; only an empty or unparseable file, a
            // non-user key or an outer error returns false.
            LogWriter.LogWrite("Load registry file: Reg file contains " + reg.RegValues.Count + " keys and " + numValueRead + " values.");
            return true;
        }
        catch (Exception e)
        {
            LogWriter.LogWrite(LogType.Error, "Load registry file: \n" + e?.ToString());
            return false;
        }
    }


    /// <summary>
    /// Reverses a comma-separated byte list into one big-endian hex string and parses it:
    /// 08,00,00,00,00,00,00,00 becomes 0000000000000008, which is 8, and 00,01 becomes 0100, which
    /// is 256. Spaces are removed first. Empty or blank input returns 0, as does text that does not
    /// parse, after logging.
    /// </summary>
    private static long HexToLong(string hexString)
    {
        try
        {
            if (!string.IsNullOrWhiteSpace(hexString))
            {
                string[] removeThese = { " " };
                foreach (string r in removeThese)
                {
                    hexString = hexString.Replace(r, String.Empty);
                }

                string[] hexBytes = hexString.Split(',');

                string bigEndianHex = "";
                foreach (string hexByte in hexBytes)
                {
                    bigEndianHex = bigEndianHex.Insert(0, hexByte);
                }

                return Convert.ToInt64(bigEndianHex, 16);
            }
            return 0;
        }
        catch (Exception e)
        {
            LogWriter.LogWrite(LogType.Error, "Convert to QWORD the value " + hexString + ": \n" + e?.ToString());

            return 0;
        }
    }

    /// <summary>
    /// Runs SetDefaultBrowser.exe with HKLM and the quoted browser name, stripping any quotes from
    /// the name first. With once set, the Browser_default.once marker in the user workspace skips
    /// the call on later runs, and the marker is created only after success. Returns 0 for success
    /// or an already-configured skip, 1 for a non-zero exit code, and 2 when the tool is missing or
    /// starting it fails.
    /// </summary>
    public static int setDefaultBrowser(string browser, bool once)
    {
        string file = Path.Combine(workSpacePathUsr, "Browser_default.once");
        string defaultApp = null;
        // Runs when no marker exists or when once is off; a call without once ignores the marker
        // and never creates it.
        if (!File.Exists(file) || !once)
        {
            if (File.Exists(@"c:\windows\SetDefaultBrowser.exe"))
            {
                defaultApp = @"c:\windows\SetDefaultBrowser.exe";
            }
            // Checked after the Windows folder, so the System32 copy wins when both exist.
            if (File.Exists(@"c:\windows\System32\SetDefaultBrowser.exe"))
            {
                defaultApp = @"c:\windows\System32\SetDefaultBrowser.exe";
            }
            if (defaultApp == null)
            {
                LogWriter.LogWrite(LogType.Error, " Set File Type Association ERROR: Missing SetDefaultBrowser.exe in windows folder");
                return 2;
            }

            Process process = new Process();
            try
            {
                process.StartInfo.FileName = defaultApp;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardInput = true;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.Arguments = "HKLM \"" + browser.Replace("\"", string.Empty) + "\"";
                process.Start();
                
                // Standard output is read to the end before WaitForExit, so a full output pipe
                // cannot block the child while this process waits for it.
                string output = process.StandardOutput.ReadToEnd();
                
                process.WaitForExit();

                if (process.ExitCode == 0)
                {
                    LogWriter.LogWrite(" Default browser '" + browser + "' configured successfully");
                    if (once)
                    {
                        try 
                        { 
                            File.Create(file).Dispose(); 
                        }
                        catch (Exception e) 
                        { 
                            LogWriter.LogWrite(LogType.Error, "Error creating file '" + file + "': " + e.Message); 

                            process.Dispose();
                        }
                        return 0;
                    }
                    else
                    {
                        return 0;
                    }
                }
                else
                {
                    LogWriter.LogWrite(LogType.Error, " Default browser '" + browser + "' NOT imported, exit code: " + process.ExitCode + " '" + output + "'");
                    return 1;
                }
            }
            catch (Exception e) 
            { 
                LogWriter.LogWrite(LogType.Error, " Default browser ERROR: " + e.Message);
                process.Dispose();

                return 2;
            }
        }
        else
        {
            LogWriter.LogWrite(" Default browser '" + browser + "' already configured");
            return 0;
        }
    }

    // Compatibility and backup methods. 
    private static bool readMenuFile(string filePath)
    {
        // Appends to menuElements without clearing it, and returns true even when the file cannot
        // be read.
        LogWriter.LogWrite("Read XML menu file. path " + filePath);
        try
        {
            XDocument doc = XDocument.Load(filePath);
            foreach (var item in doc.Root.Descendants("Applications"))
            {
                try
                {
                    string menupath = null;
                    int id = 0;
                    string appname = "Application name";
                    bool enable = false;
                    bool dskshort = false;
                    bool dskshortOne = false;
                    string desc = "Description";
                    string cmdln = "Command line";
                    string wrkdr = "Working directory";
                    string param = "Command line parameters";
                    Image icon = defaultIcon;
                    string permission = "Domain Users";
                    bool notpermission = false;
                    // A missing element makes .Value throw NullReferenceException, which that
                    // field's catch logs, keeping the default; createMenuFile uses ?. for the same
                    // fields instead.
                    try
                    {
                        menupath = item.Element("MenuPath").Value;
                    }
                    catch (Exception e)
                    {
                        LogWriter.LogWrite(LogType.Error, "ReadXML: " + e.ToString());
                    }
                    try
                    {
                        id = util.ToInt(item.Element("ID").Value);
                    }
                    catch (Exception e)
                    {
                        LogWriter.LogWrite(LogType.Error, "ReadXML: " + e.ToString());
                    }
                    try
                    {
                        appname = item.Element("Name").Value;
                    }
                    catch (Exception e)
                    {
                        LogWriter.LogWrite(LogType.Error, "ReadXML: " + e.ToString());
                    }

                    try
                    {
                        enable = util.ToBoolean(item.Element("Enable").Value);
                    }
                    catch (Exception e)
                    {
                        LogWriter.LogWrite(LogType.Error, "ReadXML: " + e.ToString());
                    }
                    try
                    {
                        dskshort = util.ToBoolean(item.Element("DskShortcut").Value);
                    }
                    catch (Exception e)
                    {
                        LogWriter.LogWrite(LogType.Error, "ReadXML: " + e.ToString());
                    }
                    try
                    {
                        dskshortOne = util.ToBoolean(item.Element("DskShortcutOnce").Value);
                    }
                    catch (Exception e)
                    {
                        LogWriter.LogWrite(LogType.Error, "ReadXML: " + e.ToString());
                    }
                    try
                    {
                        desc = item.Element("Description").Value;
                    }
                    catch (Exception e)
                    {
                        LogWriter.LogWrite(LogType.Error, "ReadXML: " + e.ToString());
                    }
                    try
                    {
                        cmdln = item.Element("CommandLine").Value;
                    }
                    catch (Exception e)
                    {
                        LogWriter.LogWrite(LogType.Error, "ReadXML: " + e.ToString());
                    }
                    try
                    {
                        wrkdr = item.Element("WorkingDir").Value;
                    }
                    catch (Exception e)
                    {
                        LogWriter.LogWrite(LogType.Error, "ReadXML: " + e.ToString());
                    }
                    try
                    {
                        param = item.Element("Parameters").Value;
                    }
                    catch (Exception e)
                    {
                        LogWriter.LogWrite(LogType.Error, "ReadXML: " + e.ToString());
                    }
                    try
                    {
                        // A missing or undecodable Icon element keeps defaultIcon.
                        icon = util.StringToImage(item.Element("Icon").Value);
                    }
                    catch (Exception e)
                    {
                        LogWriter.LogWrite(LogType.Error, "ReadXML: " + e.ToString());
                    }
                    try
                    {
                        permission = item.Element("Permission").Value;
                    }
                    catch (Exception e)
                    {
                        LogWriter.LogWrite(LogType.Error, "ReadXML: " + e.ToString());
                    }
                    try
                    {
                        notpermission = util.ToBoolean(item.Element("NotPermission").Value);
                    }
                    catch (Exception e)
                    {
                        LogWriter.LogWrite(LogType.Error, "ReadXML: " + e.ToString());
                    }

                    imageList.Images.Add("APP_" + id.ToString(), icon);
                    imageList.Images.IndexOfKey("APP_" + id.ToString());
                    imageList.Images.IndexOfKey("APP_" + id.ToString());

                    AppModel element = new AppModel(
                        true,
                        menupath,
                        id,
                        appname,
                        enable,
                        dskshort,
                        dskshortOne,
                        desc,
                        cmdln,
                        wrkdr,
                        param,
                        icon,
                        permission,
                        notpermission);
                    menuElements.Add(element);
                    LogWriter.LogWrite("Read XML menu file. element: " + element.Name);
                }
                catch (Exception e)
                {
                    LogWriter.LogWrite(LogType.Error, "Read XML menu file. ReadXML element: " + e.ToString());
                }
            }
        }
        catch (Exception)
        {
            LogWriter.LogWrite(LogType.Error, "ReadXML: file read error");
        }
        LogWriter.LogWrite( "Read XML menu file. Done.");
        return true;
    }

    /// <summary>
    /// Reads InstallDir from HKLM\SOFTWARE\&lt;product&gt; and returns it only when that folder
    /// exists; every failure is logged and gives null.
    /// </summary>
    public static string getProgramFilePath()
    {
        try
        {
            RegistryKey hklmSoftware = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\" + productName);
            if (hklmSoftware != null)
            {
                var installPath = hklmSoftware.GetValue("InstallDir");
                if (installPath != null)
                {
                    if (System.IO.Directory.Exists(installPath.ToString()))
                    {
                        return installPath.ToString();
                    }
                    else
                    {
                        LogWriter.LogWrite(LogType.Error, "Install directory not exist: " + installPath);
                        return null;
                    }
                }
                else
                {
                    LogWriter.LogWrite(LogType.Error, "Install directory not set in registry value: " + hklmSoftware.Name);
                    return null;
                }
            }
            else
            {
                LogWriter.LogWrite(LogType.Error, @"Install directory not set in registry key Software\" + productName);
                return null;
            }
        }
        catch (Exception e)
        {
            LogWriter.LogWrite(LogType.Error, "Unable to read registry key for install directory path: " + e.Message);
            return null;
        }
    }

    /// <summary>
    /// Returns the text of profiler.path in the given folder, or an empty string when the file is
    /// missing or unreadable; the text is used unchanged as the folder of the started executables.
    /// </summary>
    public static string getProfilerPathFile(string profilerConfigPath)
    {
        try
        {
            string programFilesProfilerPath = "";

            if (!File.Exists(Path.Combine(profilerConfigPath, "profiler.path")))
            {
                LogWriter.LogWrite(LogType.Error, profilerConfigPath + "\\profiler.path NOT EXISTS!\nCheck the config dir and set the profiler.path!");
            }
            else
            {
                programFilesProfilerPath = File.ReadAllText(Path.Combine(profilerConfigPath, "profiler.path"));
            }
            return programFilesProfilerPath;
        }
        catch (Exception e)
        {
            LogWriter.LogWrite(LogType.Error, "profiler.path error: " + e.Message);
            return "";
        }
    }

    /// <summary>
    /// Deletes a file if it is present; a missing file or a delete error is logged and never
    /// thrown.
    /// </summary>
    private static void deleteFile(string filename)
    {
        try
        {
            if (File.Exists(filename))
            {
                File.Delete(filename);
            }
            else
            {
                LogWriter.LogWrite("Temp file " + filename + " missing");
            }
        }
        catch (Exception e)
        {
            LogWriter.LogWrite(LogType.Error, "On delete tem file " + filename + " : " + e);
        }
    }
}
