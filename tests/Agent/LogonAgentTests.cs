/*
 * Exercises the logon agent's static phases by filling its shared static state, through reflection
 * where the fields are private, and then calling each phase as Main would. The constructor builds
 * that state fresh for every test: a folder from TestFolders with a Config subfolder, a LogWriter
 * and a Utility, a session record, and a Volatile Environment key under HKU\<sid> holding APPDATA,
 * HOMESHARE and USERNAME. Each test writes configuration files or adds rules to currentCfg, calls
 * one phase, and then checks files, the user's hive or a started process. Dispose deletes the hive
 * key. Helpers build menu and container XML, a PNG icon and executable shell scripts.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Xml.Linq;
using Microsoft.Win32;
using Xunit;

// The usermenu test changes the working directory, so this class runs on its own.
[CollectionDefinition("LogonAgent", DisableParallelization = true)]
public class LogonAgentCollection { }

// The logon agent's phases behind the licence check, called as Main calls them, for a user "alice"
// in group Sales of a session 2 with a SID made up per test; and the licence check itself.
// Everything goes under the test's folder and a test-only HKU\<sid> key.
[Collection("LogonAgent")]
public class LogonAgentTests : IDisposable
{
    /// <summary>
    /// Reaches private as well as public static members of LogonProfiler, for both GetField and
    /// GetMethod.
    /// </summary>
    private const BindingFlags Statics = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static;
    private readonly string dir_ = TestFolders.New();
    /// <summary>
    /// A random nine-digit sub-authority gives each test instance its own HKU key, so a key left
    /// over from an earlier, aborted run cannot feed values into this one.
    /// </summary>
    private readonly string sid_ = "S-1-5-21-" + new Random().Next(100000000, 999999999) + "-1001";
    private readonly string config_;

    public LogonAgentTests()
    {
        config_ = Path.Combine(dir_, "Config");
        Directory.CreateDirectory(config_);
        LogWriter log = new LogWriter("", Path.Combine(dir_, "Logs"), "agent.log", "TST");
        Utility util = new Utility("BrineRioTest", "1.0", config_, Path.Combine(dir_, "Logs"), "agent.log", log);
        // The group list holds the user name and Sales, so the tests' Sales rules match and their
        // HR rules never do.
        util.groupList = new List<string> { "alice", "Sales" };

        LogonProfiler.LogWriter = log;
        LogonProfiler.configDirectory = config_;
        LogonProfiler.currentCfg = new ConfigSettings();
        LogonProfiler.userCfg = new ConfigSettings();
        // The session's TmpPath is where createUserCfg's output is read back, and its Sid selects
        // the hive key created below.
        LogonProfiler.currentSession = new SessionInfo { UserName = "alice", SessionID = 2, Sid = sid_, TmpPath = Path.Combine(dir_, "Temp"), PercFileNAme = "p_TEST" };
        // util and productName are private statics, so they are set by reflection.
        typeof(LogonProfiler).GetField("util", Statics).SetValue(null, util);
        typeof(LogonProfiler).GetField("productName", Statics).SetValue(null, "BrineRioTest");

        // The user's %APPDATA%, as the agent reads it from the user's hive.
        using (RegistryKey env = Registry.Users.CreateSubKey(sid_ + @"\Volatile Environment"))
        {
            // APPDATA points into the test's folder, so per-user files the agent keeps land there.
            // HOMESHARE and USERNAME are the values the registry import and shortcut tests expect
            // to see expanded.
            env.SetValue("APPDATA", Path.Combine(dir_, "AppData"));
            env.SetValue("HOMESHARE", @"\\srv\home\alice");
            env.SetValue("USERNAME", "alice");
        }
    }

    public void Dispose()
    {
        // With false, the delete does not throw when the key is already gone.
        Registry.Users.DeleteSubKeyTree(sid_, false);
    }

    /// <summary>
    /// Invokes a non-public static method of LogonProfiler by name. It rethrows the exception the
    /// method itself raised rather than the reflection wrapper, so a test fails on the real error.
    /// </summary>
    private static object Call(string method, params object[] args)
    {
        try { return typeof(LogonProfiler).GetMethod(method, Statics).Invoke(null, args); }
        catch (TargetInvocationException e) { throw e.InnerException; }
    }

    // Where the console and the replication service write the configuration files.
    private void WriteConfig(string name, string text)
    {
        // Files go to config_, the folder set as LogonProfiler.configDirectory.
        File.WriteAllText(Path.Combine(config_, name), text);
    }

    // This machine belongs to container 2, "Sales", by its host name and its address. (Under Mono
    // Dns.GetHostEntry("") has no host name, so the menu's own match finds it by the address.)
    private void AssignThisMachineToSales()
    {
        // The agent entry carries both the host name and the local address, and both place it in
        // container 2.
        WriteConfig("agents.cfg", "<root><Agent><AgentName>pc</AgentName><AgentFqdn>" + Dns.GetHostName() + "</AgentFqdn><AgentIp>" + TCPSync.GetLocalIPAddress() + "</AgentIp>"
            + "<ContainerId>2</ContainerId></Agent></root>");
        // Container 0, Default, is also listed, so the tests can check that its entries are not
        // the ones picked.
        WriteConfig("container.cfg", "<root><Configuration><ConfigurationId>0</ConfigurationId><ConfigurationName>Default</ConfigurationName></Configuration>"
            + "<Configuration><ConfigurationId>2</ConfigurationId><ConfigurationName>Sales</ConfigurationName></Configuration></root>");
    }

    /// <summary>
    /// A blank 16×16 PNG encoded as base64, which is how the configuration stores an application's
    /// icon.
    /// </summary>
    private static string PngBase64()
    {
        using (Bitmap bmp = new Bitmap(16, 16))
        using (MemoryStream ms = new MemoryStream())
        {
            bmp.Save(ms, ImageFormat.Png);
            return Convert.ToBase64String(ms.ToArray());
        }
    }

    /// <summary>
    /// Builds one application entry of menu.cfg. The ID is the name's length, which differs for the
    /// names used here (Notepad 7, Calc 4, Paint 5). permission names the allowed group and
    /// menuPath the Start menu folder.
    /// </summary>
    private static string App(string name, string permission, string menuPath)
    {
        return "<Applications><MenuPath>" + menuPath + "</MenuPath><ID>" + name.Length + "</ID><Name>" + name + "</Name><Enable>true</Enable>"
            + "<DskShortcut>false</DskShortcut><DskShortcutOnce>false</DskShortcutOnce><Description>d</Description><CommandLine>" + name + ".exe</CommandLine>"
            + "<WorkingDir>c:\\</WorkingDir><Parameters></Parameters><Icon>" + PngBase64() + "</Icon><Permission>" + permission + "</Permission>"
            + "<NotPermission>false</NotPermission></Applications>";
    }

    private static void Chmod(string path)
    {
        // Marks a script executable so it can be started through its #! line. It waits for chmod,
        // so the file is ready before the test uses it.
        using (Process p = Process.Start("chmod", "+x \"" + path + "\"")) { p.WaitForExit(); }
    }

    [Fact]
    public void UserMenu_HoldsTheContainersApplicationsOfTheUsersGroups()
    {
        // Notepad sits in container 0 and Paint is for HR, so of the three entries only Calc, in
        // container 2 for Sales, should reach the user's menu.
        AssignThisMachineToSales();
        WriteConfig("menu.cfg", "<root><Menu containerId=\"0\" container=\"Default\">" + App("Notepad", "Sales", "") + "</Menu>"
            + "<Menu containerId=\"2\" container=\"Sales\">" + App("Calc", "Sales", "Office") + App("Paint", "HR", "") + "</Menu></root>");

        // Without WTS the user's %TEMP% cannot be found: the agent then writes usermenu.xml
        // relative to its working directory, here the test's folder.
        string cwd = Directory.GetCurrentDirectory();
        Directory.SetCurrentDirectory(dir_);
        try
        {
            // Called with session 2 and group Sales.
            Assert.True((bool)Call("createMenuFile", 2, "Sales"));
        }
        finally
        {
            // Restored in finally, so later tests in this collection start from the original
            // working directory.
            Directory.SetCurrentDirectory(cwd);
        }

        XElement menu = XElement.Parse(File.ReadAllText(Path.Combine(dir_, @"\usermenu.xml")));
        Assert.Equal("Sales", (string)menu.Attribute("container"));
        // A single entry, Calc, and it keeps its Office menu path.
        Assert.Equal(new[] { "Calc" }, menu.Elements("Applications").Select(a => (string)a.Element("Name")));
        Assert.Equal("Office", (string)menu.Element("Applications").Element("MenuPath"));
    }

    [Fact]
    public void UserConfig_HoldsTheContainersSettingsForTheUsersGroups()
    {
        AssignThisMachineToSales();
        // The placeholders are NotUserGroup and Group. A true NotUserGroup with Sales is expected
        // to exclude alice, as the third Print entry shows.
        string entry = "<NotUserGroup>{0}</NotUserGroup><Group>{1}</Group>";
        WriteConfig("settings.cfg", "<root>"
            + "<Settings containerId=\"0\" container=\"Default\"><Print>" + string.Format(entry, "false", "Sales") + "<PrintName>\\\\srv\\default</PrintName></Print></Settings>"
            + "<Settings containerId=\"2\" container=\"Sales\">"
            + "<Print>" + string.Format(entry, "false", "Sales") + "<PrintName>\\\\srv\\sales</PrintName></Print>"
            + "<Print>" + string.Format(entry, "false", "HR") + "<PrintName>\\\\srv\\hr</PrintName></Print>"
            + "<Print>" + string.Format(entry, "true", "Sales") + "<PrintName>\\\\srv\\notsales</PrintName></Print>"
            + "<Script>" + string.Format(entry, "false", "Sales") + "<Enable>true</Enable><RunOnce>false</RunOnce><File>user.cmd</File><RunAsAdmin>false</RunAsAdmin></Script>"
            + "<Script>" + string.Format(entry, "false", "Sales") + "<Enable>true</Enable><RunOnce>false</RunOnce><File>admin.cmd</File><RunAsAdmin>true</RunAsAdmin></Script>"
            + "<DefBrowser>" + string.Format(entry, "false", "Sales") + "<Application>Opera</Application><RunOnce>false</RunOnce></DefBrowser>"
            + "<DefBrowser>" + string.Format(entry, "false", "HR") + "<Application>Edge</Application><RunOnce>false</RunOnce></DefBrowser>"
            + "<Theme><Value>Dark</Value></Theme></Settings></root>");

        // Of container 2's three printers only \\srv\sales should survive: hr is for another group
        // and notsales is negated for Sales. Container 0's printer is not taken at all.
        Assert.True(LogonProfiler.createUserCfg(2, "Sales"));

        XElement settings = XElement.Parse(File.ReadAllText(LogonProfiler.currentSession.TmpPath + "\\userconfig.xml")).Element("Settings");
        Assert.Equal("2", (string)settings.Attribute("containerId"));
        Assert.Equal(new[] { "\\\\srv\\sales" }, settings.Elements("Print").Select(p => (string)p.Element("PrintName")));
        // Only the user's own scripts go to the user side; the elevated one stays with the agent.
        Assert.Equal(new[] { "user.cmd" }, settings.Elements("Script").Select(s => (string)s.Element("File")));
        Assert.Equal("Dark", (string)settings.Element("Theme").Element("Value"));
        // The Opera rule for Sales is kept and the Edge rule for HR is dropped.
        Assert.Equal(new[] { "Opera" }, settings.Elements("DefBrowser").Select(b => (string)b.Element("Application")));
    }

    [Fact]
    public void Composition_HidesAndBlocksTheDrivesOfTheUsersGroupsAndSkipsDisabledRules()
    {
        // The start menu folder is created and menuElements is left empty, so the menu step has
        // nothing to add and the test looks only at drives and the browser rule.
        LogonProfiler.userCfg.pathStartMenu = Path.Combine(dir_, "StartMenu");
        Directory.CreateDirectory(LogonProfiler.userCfg.pathStartMenu);
        LogonProfiler.menuElements = new List<AppModel>();
        // Drive rules: C, D and Z for Sales, E for HR, and F for Sales with its last flag false,
        // the rule the test name calls disabled.
        LogonProfiler.currentCfg.drives.Add(new Objects.MyDrive(false, "Sales", "C", false, true, true));
        LogonProfiler.currentCfg.drives.Add(new Objects.MyDrive(false, "Sales", "D", true, false, true));
        LogonProfiler.currentCfg.drives.Add(new Objects.MyDrive(false, "Sales", "Z", false, false, true));
        LogonProfiler.currentCfg.drives.Add(new Objects.MyDrive(false, "HR", "E", false, false, true));
        LogonProfiler.currentCfg.drives.Add(new Objects.MyDrive(false, "Sales", "F", false, false, false));
        LogonProfiler.currentCfg.defBrowser.Add(new Objects.MyDefBrowser(false, "Sales", "Opera", false, false));

        // The Opera rule has both trailing flags false, and the log check below expects it to be
        // skipped.
        LogonProfiler.startComposition();

        // An enabled browser rule would have looked for SetDefaultBrowser.exe and logged its absence.
        Assert.DoesNotContain("SetDefaultBrowser", string.Concat(Directory.GetFiles(dir_, "*.log", SearchOption.AllDirectories).Select(File.ReadAllText)));

        using (RegistryKey policy = Registry.Users.OpenSubKey(sid_ + @"\Software\Microsoft\Windows\CurrentVersion\Policies\Explorer"))
        {
            // Each drive is one bit counted from A. C is 1<<2 and Z is 1<<25, so NoDrives is 4 +
            // 33554432 = 33554436. D is 1<<3, so NoViewOnDrive is 8 + 33554432 = 33554440. E (HR)
            // and F (disabled) add no bit.
            Assert.Equal((1 << 2) | (1 << 25), (int)policy.GetValue("NoDrives"));
            Assert.Equal((1 << 3) | (1 << 25), (int)policy.GetValue("NoViewOnDrive"));
        }
    }

    [Fact]
    public void Composition_RebuildsTheStartMenuWithTheUsersApplications()
    {
        string startMenu = Path.Combine(dir_, "StartMenu");
        // A stale folder and a stale shortcut, both of which the rebuild is expected to remove.
        Directory.CreateDirectory(Path.Combine(startMenu, "Old"));
        File.WriteAllText(Path.Combine(startMenu, "Stale.lnk"), "");
        LogonProfiler.userCfg.pathStartMenu = startMenu;
        Image icon;
        // The icon is decoded from the same base64 PNG the configuration would hold.
        using (MemoryStream ms = new MemoryStream(Convert.FromBase64String(PngBase64()))) { icon = Image.FromStream(ms); }
        // Calc is for Sales, with menu path Office and a %USERNAME% parameter. Paint is for HR, a
        // group alice is not in.
        LogonProfiler.menuElements = new List<AppModel>
        {
            new AppModel(true, "Office", 7, "Calc", true, false, false, "d", "calc.exe", "c:\\", "--user %USERNAME%", icon, "Sales", false),
            new AppModel(true, "", 8, "Paint", true, false, false, "d", "paint.exe", "c:\\", "", icon, "HR", false),
        };

        LogonProfiler.startComposition();

        // Only Calc's Office folder remains and no shortcut sits at the top level, so Old and
        // Stale.lnk were removed and Paint was not added.
        Assert.Equal(new[] { "Office" }, Directory.GetDirectories(startMenu).Select(Path.GetFileName));
        Assert.Empty(Directory.GetFiles(startMenu));
        // The parameters are expanded for the session's user, not for the agent's own account.
        Assert.Contains("Arguments=--user alice", File.ReadAllLines(Path.Combine(startMenu, "Office", "Calc.lnk")));
    }

    [Fact]
    public void Composition_ImportsAOnceRegistryFileAtTheFirstLogonOnly()
    {
        LogonProfiler.userCfg.pathStartMenu = Path.Combine(dir_, "StartMenu");
        Directory.CreateDirectory(LogonProfiler.userCfg.pathStartMenu);
        LogonProfiler.menuElements = new List<AppModel>();
        // Registry files sit in a Registry subfolder of the configuration folder.
        Directory.CreateDirectory(Path.Combine(config_, "Registry"));
        // Written as UTF-16, the encoding regedit uses for exported .reg files.
        File.WriteAllText(Path.Combine(config_, "Registry", "once.reg"), "Windows Registry Editor Version 5.00\r\n\r\n"
            + "[HKEY_CURRENT_USER\\Software\\BrineRioTest]\r\n\"Count\"=dword:00000001\r\n", System.Text.Encoding.Unicode);
        // A Sales rule for once.reg whose two true flags, as the test name says, make it a
        // run-once import.
        LogonProfiler.currentCfg.registry.Add(new Objects.MyRegistry(false, "Sales", true, true, "once.reg"));
        string key = sid_ + @"\Software\BrineRioTest";

        LogonProfiler.startComposition();
        using (RegistryKey imported = Registry.Users.OpenSubKey(key, true))
        {
            Assert.Equal(1, imported.GetValue("Count"));
            // Changing Count shows whether the second composition imports the file again: a
            // re-import would set it back to 1.
            imported.SetValue("Count", 2);
        }
        LogonProfiler.startComposition();

        using (RegistryKey kept = Registry.Users.OpenSubKey(key)) { Assert.Equal(2, kept.GetValue("Count")); }
        // The marker file under the user's AppData records that the once-only import took place.
        Assert.True(File.Exists(Path.Combine(dir_, "AppData", "BrineRioTest", "once.reg.once")));
    }

    [Fact]
    public void RegistryFile_IsImportedIntoTheUsersHive()
    {
        string key = sid_ + @"\Software\BrineRioTest";
        // A value and a subkey that the file deletes, so the removal syntax can be checked.
        using (RegistryKey existing = Registry.Users.CreateSubKey(key))
        {
            existing.SetValue("Old", "x");
            existing.CreateSubKey("Gone").Close();
        }
        string file = Path.Combine(dir_, "user.reg");
        // In this data, dword 2a is 42. hex(b) holds eight little-endian bytes, 00 00 00 00 01 00
        // 00 00, which gives 1<<32. hex(7) holds UTF-16 "a", NUL, "b", NUL, NUL, split over two
        // lines by a trailing backslash. "=-" deletes a value, and a bracketed path starting with
        // a minus deletes a key.
        File.WriteAllText(file, "Windows Registry Editor Version 5.00\r\n\r\n"
            + "[HKEY_CURRENT_USER\\Software\\BrineRioTest]\r\n"
            + "@=\"default\"\r\n"
            + "\"Home\"=\"%HOMESHARE%\\\\docs\"\r\n"
            + "\"Count\"=dword:0000002a\r\n"
            + "\"Big\"=hex(b):00,00,00,00,01,00,00,00\r\n"
            + "\"List\"=hex(7):61,00,00,00,62,00,\\\r\n  00,00,00,00\r\n"
            + "\"Blob\"=hex:de,ad\r\n"
            + "\"Old\"=-\r\n\r\n"
            + "[-HKEY_CURRENT_USER\\Software\\BrineRioTest\\Gone]\r\n", System.Text.Encoding.Unicode);

        // The test expects HKEY_CURRENT_USER in the file to land under HKU\<sid>, the session's
        // hive.
        Assert.True((bool)Call("loadRegistryFile", file, new RegistryHelper(LogonProfiler.LogWriter)));

        using (RegistryKey imported = Registry.Users.OpenSubKey(key))
        {
            Assert.Equal("default", imported.GetValue(""));
            // %HOMESHARE% is expected to expand from the user's Volatile Environment value.
            Assert.Equal(@"\\srv\home\alice\docs", imported.GetValue("Home"));
            Assert.Equal(42, imported.GetValue("Count"));
            Assert.Equal(1L << 32, imported.GetValue("Big"));
            Assert.Equal(new[] { "a", "b" }, (string[])imported.GetValue("List"));
            Assert.Equal(new byte[] { 0xde, 0xad }, (byte[])imported.GetValue("Blob"));
            Assert.Null(imported.GetValue("Old"));
            Assert.Null(imported.OpenSubKey("Gone"));
        }
    }

    [Fact]
    public void Scripts_RunTheEnabledElevatedScriptsOfTheUsersGroupsOnce()
    {
        // Each script appends its own name to ran.txt, so the file lists every run of every
        // script.
        string scripts = Path.Combine(config_, "Script");
        Directory.CreateDirectory(scripts);
        string ran = Path.Combine(dir_, "ran.txt");
        foreach (string name in new[] { "admin-once", "disabled", "user", "hr" })
        {
            string script = Path.Combine(scripts, name + ".sh");
            File.WriteAllText(script, "#!/bin/sh\necho " + name + " >> \"" + ran + "\"\n");
            Chmod(script);
        }
        ConfigSettings cfg = new ConfigSettings();
        // Only admin-once.sh is enabled, elevated, run-once and for Sales. disabled.sh is switched
        // off, user.sh is not elevated and hr.sh is for HR.
        cfg.script.Add(new Objects.MyScripts(false, "Sales", true, true, "admin-once.sh", true));
        cfg.script.Add(new Objects.MyScripts(false, "Sales", false, false, "disabled.sh", true));
        cfg.script.Add(new Objects.MyScripts(false, "Sales", true, false, "user.sh", false));
        cfg.script.Add(new Objects.MyScripts(false, "HR", true, false, "hr.sh", true));
        Utility util = (Utility)typeof(LogonProfiler).GetField("util", Statics).GetValue(null);

        // Two runs: a run-once script that ran again would show up as a second line.
        RunScript.runScriptProc(util, LogonProfiler.LogWriter, cfg, config_, "BrineRioTest", LogonProfiler.currentSession, true);
        RunScript.runScriptProc(util, LogonProfiler.LogWriter, cfg, config_, "BrineRioTest", LogonProfiler.currentSession, true);

        Assert.Equal(new[] { "admin-once" }, File.ReadAllLines(ran));
    }

    [Fact]
    public void LicenceCheck_RefusesAnUnsignedLicenceAndLogsTheSessionOff()
    {
        // An unsigned payload for the product name set in the constructor, valid for a year, so
        // expiry cannot explain the refusal.
        WriteConfig("license.lic", LicenseSigning.ComposePayload("Acme", DateTime.Today.AddYears(1), "BrineRioTest"));
        // A session ID other than the default 2, so the recorded argument shows which session was
        // logged off.
        LogonProfiler.currentSession.SessionID = 7;

        // A logoff.exe of the test's own, first on the PATH, records the session it was given.
        string bin = Path.Combine(dir_, "bin");
        string loggedOff = Path.Combine(dir_, "logoff.txt");
        Directory.CreateDirectory(bin);
        // A shell script named logoff.exe, so starting that name through the PATH runs it.
        File.WriteAllText(Path.Combine(bin, "logoff.exe"), "#!/bin/sh\necho \"$@\" > \"" + loggedOff + "\"\n");
        Chmod(Path.Combine(bin, "logoff.exe"));
        string path = Environment.GetEnvironmentVariable("PATH");
        Environment.SetEnvironmentVariable("PATH", bin + Path.PathSeparator + path);
        try
        {
            Assert.False((bool)Call("licenseCheck"));
        }
        finally
        {
            // Restored in finally, so the fake logoff never reaches other tests.
            Environment.SetEnvironmentVariable("PATH", path);
        }

        // The record is polled for up to 5 seconds, since licenseCheck may return before the
        // started process writes its file.
        Stopwatch wait = Stopwatch.StartNew();
        while (!File.Exists(loggedOff) && wait.ElapsedMilliseconds < 5000) System.Threading.Thread.Sleep(50);
        Assert.Equal("7", File.ReadAllText(loggedOff).Trim());
    }
}
