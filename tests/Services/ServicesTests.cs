using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using Microsoft.Win32;
using Xunit;

[CollectionDefinition("Working directory", DisableParallelization = true)]
public class WorkingDirectoryCollection { }

// The logon service's jobs, through its own methods. The instance is made without running the
// constructor (which reads the branding); the fields the constructor fills are set as it sets
// them, with a product name of the test's own, so the registry backups land under a key no one
// else uses. The folders are C:\ProgramData\<product>\..., which under Mono is a name in the
// working directory: each test runs from a folder of its own (and alone, the working directory
// being the process's).
[Collection("Working directory")]
public class LogonServiceTests : IDisposable
{
    readonly string previousDirectory = Environment.CurrentDirectory;
    readonly string product = "BrineRioTest" + Guid.NewGuid().ToString("N");
    readonly LogonSrv service;
    // The keys a machine tweak would create, taken away again at the end.
    readonly List<string> keysToRemove = new List<string>();

    public LogonServiceTests()
    {
        // Never constructed, so never to be finalized either.
        service = (LogonSrv)FormatterServices.GetUninitializedObject(typeof(LogonSrv));
        GC.SuppressFinalize(service);
        using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
        {
            foreach (RegistryTweak tweak in RegistryTweakCatalog.All.Where(t => t.Scope == RegistryTweakScope.Machine))
            {
                string missing = FirstMissingKey(hklm, tweak.Values[0].Path);
                if (missing != null && !keysToRemove.Contains(missing)) keysToRemove.Add(missing);
            }
        }
        SetStatic("productName", product);
        SetStatic("configDir", "C:\\ProgramData\\" + product + "\\Config");
        SetStatic("logDirectory", "C:\\ProgramData\\" + product + "\\Logs");
        SetStatic("LogWriterSERVICE", new LogWriter((string)GetStatic("logDirectory"), "logonSrv.log", "SRV"));
        SetStatic("currentCfg", new ConfigSettings());
        // Last, so that nothing above can leave the runner in the test's folder.
        Environment.CurrentDirectory = TestFolders.New();
        Directory.CreateDirectory((string)GetStatic("configDir"));
    }

    public void Dispose()
    {
        // Whatever the test left applied goes back through the service's own revert, then the
        // backups key and the timers go.
        SetStatic("currentCfg", Enabling(null));
        Call("ApplyMachineRegistryDefaults");
        using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
        {
            hklm.DeleteSubKeyTree(@"SOFTWARE\" + product, false);
            foreach (string key in keysToRemove) hklm.DeleteSubKeyTree(key, false);
        }
        Call("OnStop");
        Environment.CurrentDirectory = previousDirectory;
    }

    [Fact]
    public void MachineTweakEnabledForTheContainerIsAppliedThenRevertedWhenDisabled()
    {
        RegistryTweakValue target = RegistryTweakCatalog.ById("F2").Values[0];
        using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
        {
            object before = ReadValue(hklm, target);

            SetStatic("currentCfg", Enabling("F2"));
            Call("ApplyMachineRegistryDefaults");
            Assert.Equal(target.Data, ReadValue(hklm, target));

            SetStatic("currentCfg", Enabling(null));
            Call("ApplyMachineRegistryDefaults");
            Assert.Equal(before, ReadValue(hklm, target));
        }
    }

    [Fact]
    public void MachineMovedToAnotherContainerIsReadAgainAtTheNextCheck()
    {
        WriteConfiguration("Sales", "Light", "Dark");
        Call("StartContainerWatch");

        Call("CheckConfigurationChanged");
        Assert.Equal("", CurrentCfg().theme);          // nothing changed: nothing re-read

        WriteConfig("agents.cfg", Agents("Support"));
        Call("CheckConfigurationChanged");
        Assert.Equal("Dark", CurrentCfg().theme);
    }

    [Fact]
    public void ContainerWithoutABlockOfItsOwnTakesTheBlockNamedAfterIt()
    {
        WriteConfiguration("Sales", "Light", "Dark");
        Call("StartContainerWatch");

        // The machine's ID 2 follows an ID that is no number; the settings hold a block of ID 0
        // and one named Support, none of ID 2.
        WriteConfig("container.cfg", "<root><Configuration><ConfigurationId>x</ConfigurationId><ConfigurationName>Old</ConfigurationName></Configuration>" +
            "<Configuration><ConfigurationId>2</ConfigurationId><ConfigurationName>Support</ConfigurationName></Configuration></root>");
        WriteConfig("agents.cfg", Agents("Support").Replace("<ContainerName>Support</ContainerName>", "<ContainerId>2</ContainerId>"));
        WriteConfig("settings.cfg", Settings("Light", "Dark").Replace("containerId='1' container='Sales'", "containerId='0'").Replace("containerId='2' ", ""));
        Call("CheckConfigurationChanged");
        Assert.Equal("Dark", CurrentCfg().theme);
    }

    [Fact]
    public void SettingsWrittenAgainAreReadAgainAtTheNextCheck()
    {
        WriteConfiguration("Sales", "Light", "Dark");
        Call("StartContainerWatch");

        WriteConfig("settings.cfg", Settings("Blue", "Dark"));
        File.SetLastWriteTimeUtc(ConfigPath("settings.cfg"), DateTime.UtcNow.AddMinutes(1));
        Call("CheckConfigurationChanged");
        Assert.Equal("Blue", CurrentCfg().theme);
    }

    [Fact]
    public void LogonArgumentIsReadBackByTheLogonAgent()
    {
        string argument = (string)typeof(LogonSrv).GetMethod("EncryptString", Any).Invoke(null,
            new object[] { GetStatic("secretKey"), "alice", 3u, GetStatic("LogWriterSERVICE") });
        string agentKey = (string)typeof(LogonProfiler).GetField("secretKey", Any).GetValue(null);
        Assert.Equal("<root><username>alice</username><sessionid>3</sessionid></root>",
            typeof(LogonProfiler).GetMethod("DecryptString", Any).Invoke(null, new object[] { agentKey, argument }));
    }

    [Fact]
    public void DailySweepRemovesTheServiceLogsOlderThanTheHistoryDays()
    {
        CurrentCfg().logHistory = new Objects.MyLogsHistory(7);
        ((LogWriter)GetStatic("LogWriterSERVICE")).LogWrite(LogType.Warning, "a line of today");
        string today = Directory.GetFiles(".", "*", SearchOption.AllDirectories)
            .Single(f => f.EndsWith("logonSrv_" + DateTime.Now.ToString("yyyyMMdd") + ".log"));
        string old = today.Substring(0, today.Length - "yyyyMMdd.log".Length) + "20000101.log";
        File.WriteAllText(old, "a line of long ago");

        Call("SweepLogs");

        Assert.False(File.Exists(old));
        Assert.True(File.Exists(today));
    }

    // A container configuration in which, of the machine tweaks, only the given one is on.
    static ConfigSettings Enabling(string id)
    {
        ConfigSettings cfg = new ConfigSettings();
        foreach (RegistryTweak tweak in RegistryTweakCatalog.All.Where(t => t.Scope == RegistryTweakScope.Machine))
        {
            cfg.registryDefaults[tweak.Id] = string.Equals(tweak.Id, id, StringComparison.OrdinalIgnoreCase);
        }
        return cfg;
    }

    // This machine in container `container` (Sales has id 1, Support id 2), each container with
    // its theme and with no machine tweak on.
    void WriteConfiguration(string container, string salesTheme, string supportTheme)
    {
        WriteConfig("container.cfg",
            "<root><Configuration><ConfigurationId>1</ConfigurationId><ConfigurationName>Sales</ConfigurationName></Configuration>" +
            "<Configuration><ConfigurationId>2</ConfigurationId><ConfigurationName>Support</ConfigurationName></Configuration></root>");
        WriteConfig("agents.cfg", Agents(container));
        WriteConfig("settings.cfg", Settings(salesTheme, supportTheme));
    }

    static string Agents(string container)
    {
        return "<root><Agent><AgentName>this</AgentName><AgentFqdn>" + Dns.GetHostName() +
               "</AgentFqdn><ContainerName>" + container + "</ContainerName></Agent></root>";
    }

    static string Settings(string salesTheme, string supportTheme)
    {
        string noMachineTweak = "<RegistryDefaults>" + string.Concat(RegistryTweakCatalog.All
            .Where(t => t.Scope == RegistryTweakScope.Machine)
            .Select(t => "<Reg><Id>" + t.Id + "</Id><Enable>false</Enable></Reg>")) + "</RegistryDefaults>";
        return "<root>" +
               "<Settings containerId='1' container='Sales'><Theme><Value>" + salesTheme + "</Value></Theme>" + noMachineTweak + "</Settings>" +
               "<Settings containerId='2' container='Support'><Theme><Value>" + supportTheme + "</Value></Theme>" + noMachineTweak + "</Settings>" +
               "</root>";
    }

    static string ConfigPath(string name) { return Path.Combine((string)GetStatic("configDir"), name); }
    static void WriteConfig(string name, string xml) { File.WriteAllText(ConfigPath(name), xml); }

    static ConfigSettings CurrentCfg() { return (ConfigSettings)GetStatic("currentCfg"); }

    static object ReadValue(RegistryKey root, RegistryTweakValue value)
    {
        using (RegistryKey key = root.OpenSubKey(value.Path))
        {
            return key == null ? null : key.GetValue(value.Name);
        }
    }

    // The outermost key of the path that does not exist yet.
    static string FirstMissingKey(RegistryKey root, string path)
    {
        string[] parts = path.Split('\\');
        for (int i = 1; i <= parts.Length; i++)
        {
            string prefix = string.Join("\\", parts, 0, i);
            using (RegistryKey key = root.OpenSubKey(prefix))
            {
                if (key == null) return prefix;
            }
        }
        return null;
    }

    const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;
    static void SetStatic(string name, object value) { typeof(LogonSrv).GetField(name, Any).SetValue(null, value); }
    static object GetStatic(string name) { return typeof(LogonSrv).GetField(name, Any).GetValue(null); }
    void Call(string name) { typeof(LogonSrv).GetMethod(name, Any).Invoke(service, new object[0]); }
}

// The replication service's start decision: the receiver when server.cfg names this machine, the
// sender towards server.cfg's address otherwise, on port.cfg's port. The service keeps its folders
// under C:\ProgramData\<product>, which under Mono is a name in the working directory, so each test
// runs from a folder of its own (and alone, the working directory being the process's).
[Collection("Working directory")]
public class ReplicationServiceTests : IDisposable
{
    readonly string previousDirectory = Environment.CurrentDirectory;
    readonly int port = FreePort();

    public ReplicationServiceTests()
    {
        Environment.CurrentDirectory = TestFolders.New();
    }

    public void Dispose()
    {
        Environment.CurrentDirectory = previousDirectory;
    }

    [Fact]
    public void ServerCfgNamingThisMachineStartsTheReceiverOnThePortOfPortCfg()
    {
        // As a text editor saves it, with a line break.
        ReplicationSrv service = Configured(TCPSync.GetLocalIPAddress() + "\r\n");
        Assert.True(ReplicationSrv.server);
        Assert.Equal(port, ReplicationSrv.serverPortInt);

        Call(service, "OnStart", new object[] { new string[0] });
        try
        {
            Assert.True(Listening(port));
        }
        finally
        {
            Call(service, "OnStop", new object[0]);
        }
    }

    [Fact]
    public void ServerCfgNamingAnotherAddressStartsTheSenderTowardsIt()
    {
        string other = TCPSync.GetLocalIPAddress() == "127.0.0.1" ? "127.0.0.2" : "127.0.0.1";
        // Something answers there, so the sender finds its server at once.
        TcpListener standIn = new TcpListener(IPAddress.Any, port);
        standIn.Start();
        try
        {
            ReplicationSrv service = Configured(other);
            Assert.False(ReplicationSrv.server);
            Assert.Equal(other, ReplicationSrv.serverIpValue);

            Call(service, "OnStart", new object[] { new string[0] });
            Assert.NotNull(service.threadSender);
            Call(service, "OnStop", new object[0]);
        }
        finally
        {
            standIn.Stop();
        }
    }

    [Fact]
    public void WithoutServerCfgNeitherRoleStarts()
    {
        ReplicationSrv service = Configured(null);
        Assert.False(ReplicationSrv.server);
        Assert.Equal("", ReplicationSrv.serverIpValue);

        Call(service, "OnStart", new object[] { new string[0] });
        Assert.Null(service.threadSender);
        Assert.False(Listening(port));
        Call(service, "OnStop", new object[0]);
    }

    // The console's status window reads the same files: with server-client.cfg naming this machine
    // too, the server is shown as both datastore and RDSH.
    [Fact]
    public void StatusForm_ServerClientCfgNamingThisMachineShowsBothRoles()
    {
        Configured(TCPSync.GetLocalIPAddress());
        File.WriteAllText(Path.Combine(ReplicationSrv.configDir, "profiler.path"), Environment.CurrentDirectory);
        File.WriteAllText(Path.Combine(ReplicationSrv.configDir, "server-client.cfg"), TCPSync.GetLocalIPAddress() + "\r\n");
        using (SystemStatusForm status = new SystemStatusForm())
        {
            Assert.True(((System.Windows.Forms.CheckBox)typeof(SystemStatusForm).GetField("radioButtonRDSH", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(status)).Checked);
        }
    }

    // A first construction shows where the service reads its files; the second one reads them.
    ReplicationSrv Configured(string serverAddress)
    {
        new ReplicationSrv().Dispose();
        string config = Directory.CreateDirectory(ReplicationSrv.configDir).FullName;
        File.WriteAllText(Path.Combine(config, "settings.cfg"), "<root><Settings container='Default'></Settings></root>");
        File.WriteAllText(Path.Combine(config, "port.cfg"), port.ToString());
        if (serverAddress != null) File.WriteAllText(Path.Combine(config, "server.cfg"), serverAddress);
        return new ReplicationSrv();
    }

    static int FreePort()
    {
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int free = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return free;
    }

    // The listener starts on a thread of its own: give it a few seconds.
    static bool Listening(int port)
    {
        for (int i = 0; i < 25; i++)
        {
            if (IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners().Any(e => e.Port == port)) return true;
            Thread.Sleep(200);
        }
        return false;
    }

    static void Call(ReplicationSrv service, string name, object[] args)
    {
        typeof(ReplicationSrv).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, args);
    }
}
