/*
 * Drives the console form's private methods and its dialogs against a real replication service and
 * a local HTTP manifest server. ConsoleHarness gives each test a fresh Config folder and
 * reflection access to FormConsole. UseServer points the form's static server address and port at
 * a ReplicationServer that mono-service starts on a free loopback port. Modal dialogs run on
 * background STA threads through Ui, while the test thread finds, reads and clicks them with
 * Invoke and polls for up to 15 seconds. The form's fields used here are static and shared, so
 * tests set configDir before each console acts and restore other changed statics in finally
 * blocks.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.Win32;
using Xunit;

// The configurations, the edit lock and the update check of the console, behind its licence check
// (ConsoleHarness). The replication server is the replication service (Vdipreplicationsrv) run by
// mono-service in a folder of the test's own, on a free port: the console reaches it on loopback as
// it reaches its server.
[Collection("Console")]
public class ConfigurationsLockTests
{
    [Fact]
    public void ManageContainers_EditsAreWrittenToTheConfigurationAndAgentFilesAndPushed()
    {
        // Disposing the server kills the service process even when an assertion fails inside the
        // block.
        using (ReplicationServer server = new ReplicationServer())
        {
            string config = ConsoleHarness.UseNewFolder();
            UseServer(server);
            // Three containers with IDs 0, 1 and 2. Sales has a menu folder and a Dark theme, so
            // copies of it can be traced.
            File.WriteAllText(Path.Combine(config, "container.cfg"), "<root>" + Configuration(0, "Default") + Configuration(1, "Sales") + Configuration(2, "Lab") + "</root>");
            File.WriteAllText(Path.Combine(config, "menu.cfg"), "<root><Menu containerId=\"0\" /><Menu containerId=\"1\"><Folder>Office</Folder></Menu><Menu containerId=\"2\" /></root>");
            File.WriteAllText(Path.Combine(config, "settings.cfg"), "<root><Settings containerId=\"0\" /><Settings containerId=\"1\"><Theme><Value>Dark</Value></Theme></Settings><Settings containerId=\"2\" /></root>");
            // AA and CC are in Sales (1) and BB is in Lab (2), all on test-range addresses.
            File.WriteAllText(Path.Combine(config, "agents.cfg"), "<Agents>" + Agent("192.0.2.1", "AA", 1) + Agent("192.0.2.2", "BB", 2) + Agent("192.0.2.3", "CC", 1) + "</Agents>");
            // All three agents were last seen in 2020, so all count as offline.
            File.WriteAllText(Path.Combine(config, "agents-info.cfg"), "<Agents>" + Seen("192.0.2.1") + Seen("192.0.2.2") + Seen("192.0.2.3") + "</Agents>");

            // GestisciConfigurazione's steps, with the merged agents file in the test's folder.
            FormConsole form = ConsoleHarness.WithControls();
            // The second slot receives the method's out parameter, the configurations table, once
            // the call returns.
            object[] open = { Path.Combine(config, "container.cfg"), null };
            ConsoleHarness.Call(form, "OpenConfigurations", open);
            // The dialog edits a copy. before keeps the original name-to-ID map, matched
            // case-insensitively, for the consolidation step.
            DataTable table = ((DataTable)open[1]).Copy();
            Dictionary<string, int> before = ((DataTable)open[1]).Rows.Cast<DataRow>().ToDictionary(r => (string)r["ConfigurationName"], r => (int)r["ConfigurationId"], StringComparer.OrdinalIgnoreCase);
            string merged = Path.Combine(Path.GetDirectoryName(config), "Agents_Merged_Temp.xml");
            // Merges agents.cfg and agents-info.cfg into a temporary file beside the Config
            // folder, and the dialog is given that file.
            ConsoleHarness.Call(form, "EseguiMergeTemporaneoAgenti", Path.Combine(config, "agents.cfg"), Path.Combine(config, "agents-info.cfg"), merged);

            ManageContainer manage = null;
            DialogResult result = DialogResult.None;
            // The dialog runs modally on its own UI thread, and result carries its DialogResult
            // back to the test thread.
            Thread ui = Ui.Run(() => { manage = new ManageContainer(table, merged); result = manage.ShowDialog(); });
            Ui.Opened<ManageContainer>();
            Ui.Act(manage, () =>
            {
                // Sales is renamed Sales EU and cloned as Kiosk, Spare is added, BB moves to
                // Kiosk, and then Lab is deleted once no agent uses it.
                Pick(manage, "Sales"); Set(manage, "textBoxNewName", "Sales EU"); Click(manage, "buttonRename");
                Pick(manage, "Sales EU"); Set(manage, "textBoxNewName", "Kiosk"); Click(manage, "buttonClone");
                Set(manage, "textBoxNewName", "Spare"); Click(manage, "buttonAdd");
                // AgentRow selects BB's row before Kiosk is picked and assigned to it.
                AgentRow(manage, "BB"); Pick(manage, "Kiosk"); Click(manage, "buttonAssignContainer");
                Pick(manage, "Lab"); Click(manage, "buttonDelete");
                Click(manage, "buttonViewMore");
            });
            // The wider layout settles before its notes column is edited.
            Ui.Act(manage, () =>
            {
                DataGridView agents = Ui.Field<DataGridView>(manage, "dataGridViewAgents");
                // The note is typed through the grid's editing control, as a user would type it.
                agents.CurrentCell = AgentRow(manage, "AA").Cells["AgentNotes"];
                agents.BeginEdit(true);
                agents.EditingControl.Text = "rack 4";
                agents.EndEdit();
            });
            // The cloning notice opens and closes; removing an agent asks for a confirmation.
            Ui.Press(manage, () => ((Button)manage.Controls["buttonCloningHelp"]).PerformClick());
            CloningHelpDialog help = Ui.Opened<CloningHelpDialog>();
            Ui.Act(help, () => help.Close());
            // CC is selected before the delete, and the confirmation box that follows is answered
            // Yes.
            Ui.Press(manage, () => { AgentRow(manage, "CC"); Click(manage, "buttonDeleteAgent"); });
            Ui.Answer("Yes");
            Ui.Act(manage, () => Click(manage, "buttonSave"));
            // The join succeeds once Save has closed the dialog and ShowDialog has returned.
            Assert.True(ui.Join(10000));
            Assert.Equal(DialogResult.OK, result);

            // Writes the dialog's renames, clones, additions, deletions and agent edits to the
            // configuration, agents and agents-info files, with Sales passed as the current
            // configuration.
            ConsoleHarness.Call(form, "ConsolidaModifichePostForm", manage, table, before, "Sales", Path.Combine(config, "agents.cfg"), Path.Combine(config, "agents-info.cfg"), merged);

            // Lab's ID 2 is not given out again in the same session.
            XElement containers = XElement.Parse(File.ReadAllText(Path.Combine(config, "container.cfg")));
            // IDs 0 to 2 were in use, so Kiosk gets 3 and Spare gets 4, although deleting Lab
            // freed 2.
            Assert.Equal(new[] { "0 Default", "1 Sales EU", "3 Kiosk", "4 Spare" },
                containers.Elements("Configuration").Select(c => c.Element("ConfigurationId").Value + " " + c.Element("ConfigurationName").Value));
            XElement menu = XElement.Parse(File.ReadAllText(Path.Combine(config, "menu.cfg")));
            // Kiosk (3) copies Sales' Office folder, and Spare (4) starts with an empty menu.
            Assert.Equal(new[] { "0", "1:Office", "3:Office", "4" },
                menu.Elements("Menu").Select(m => m.Attribute("containerId").Value + (m.Element("Folder") == null ? "" : ":" + m.Element("Folder").Value)));
            XElement settings = XElement.Parse(File.ReadAllText(Path.Combine(config, "settings.cfg")));
            // Kiosk copies Dark and Spare gets a Default theme, while container 0's empty settings
            // stay empty.
            Assert.Equal(new[] { "0", "1:Dark", "3:Dark", "4:Default" },
                settings.Elements("Settings").Select(s => s.Attribute("containerId").Value + (s.Element("Theme") == null ? "" : ":" + s.Element("Theme").Element("Value").Value)));

            XElement agentsSaved = XElement.Parse(File.ReadAllText(Path.Combine(config, "agents.cfg")));
            // CC is gone, BB sits in Kiosk (3) and AA keeps Sales with its note. BB's notes are
            // empty, hence the trailing space.
            Assert.Equal(new[] { "AA 1 rack 4", "BB 3 " },
                agentsSaved.Elements("Agent").Select(a => a.Element("MacAddress").Value + " " + a.Element("ContainerId").Value + " " + a.Element("AgentNotes").Value));
            // The sync times from the merged file stay out of agents.cfg.
            Assert.Null(agentsSaved.Element("Agent").Element("LastSyncRequest"));
            Assert.DoesNotContain("192.0.2.3", File.ReadAllText(Path.Combine(config, "agents-info.cfg")));
            // The temporary merged file is deleted once consolidation is done.
            Assert.False(File.Exists(merged));

            // SyncConfigurations pushed the files to the server.
            Assert.True(Ui.WaitUntil(() => new[] { "container.cfg", "menu.cfg", "settings.cfg" }.All(name =>
                File.Exists(Path.Combine(server.ConfigDir, name)) && File.ReadAllText(Path.Combine(server.ConfigDir, name)) == File.ReadAllText(Path.Combine(config, name)))));
        }
    }

    [Fact]
    public void EditLock_TwoConsolesTakeRenewLapseAndReleaseOnTheServer()
    {
        using (ReplicationServer server = new ReplicationServer())
        {
            string configA = ConsoleHarness.UseNewFolder();
            // B gets a separate test folder, and its Config subfolder is created here because the
            // harness sets up only one.
            string configB = Directory.CreateDirectory(Path.Combine(TestFolders.New(), "Config")).FullName;
            UseServer(server);
            string lockOnServer = Path.Combine(server.ConfigDir, "lock.cfg");
            FormConsole a = ConsoleHarness.WithControls(), b = ConsoleHarness.WithControls();
            // Two loopback addresses identify the two consoles to the lock.
            const string ipA = "127.0.0.11", ipB = "127.0.0.12";

            // A takes the lock, and the settings it saves reach the server's Config.
            Assert.True(As(configA, () => ConsoleHarness.Call(a, "acquireLock", ipA, "127.0.0.1")));
            // The lock file in the server's Config names A as its holder.
            Assert.True(SyncLock.Read(File.ReadAllText(lockOnServer)).IsHeldBy(ipA));
            string saved = "<root><Settings containerId=\"0\"><Theme><Value>Dark</Value></Theme></Settings></root>";
            File.WriteAllText(Path.Combine(configA, "settings.cfg"), saved);
            // With A holding the lock, the push is accepted, and the server's copy is polled
            // because it arrives later.
            Assert.True(As(configA, () => ConsoleHarness.Call(a, "syncSettingsFilesOnServer", "127.0.0.1")));
            Assert.True(Ui.WaitUntil(() => File.ReadAllText(Path.Combine(server.ConfigDir, "settings.cfg")) == saved));

            // B is refused while A's lock lives.
            Assert.False(As(configB, () => ConsoleHarness.Call(b, "acquireLock", ipB, "127.0.0.1")));
            // B's refusal message names A's address as the holder.
            Assert.Contains(ipA, ConsoleHarness.Field<string>(b, "lockFailureMessage_"));
            Assert.True(SyncLock.Read(File.ReadAllText(lockOnServer)).IsHeldBy(ipA));

            // Two minutes before A's lock ends, the timer warns and Renew moves it on.
            SyncLock.Holder held = SyncLock.Read(File.ReadAllText(lockOnServer));
            // The lock file and the form's own record are both back-dated 13 minutes, so the next
            // tick finds the warning point passed.
            DateTime aged = DateTime.UtcNow.AddMinutes(-13);
            File.WriteAllText(lockOnServer, SyncLock.Compose(ipA, aged, held.Identity));
            typeof(FormConsole).GetField("lockTakenUtc_", ConsoleHarness.Member).SetValue(a, aged);
            // configDir is shared by both forms, so it is set to A's folder before the tick acts
            // for A.
            ConsoleHarness.SetStatic("configDir", configA);
            // The tick opens a modal warning, so it runs on its own UI thread. The timer is
            // stopped afterwards so it does not tick again, and ?. covers a missing timer.
            Thread tick = Ui.Run(() =>
            {
                ConsoleHarness.Call(a, "lockTimer_Tick", null, EventArgs.Empty);
                ConsoleHarness.Field<System.Windows.Forms.Timer>(a, "lockTimer_")?.Stop();
            });
            LockExpiryDialog warning = Ui.Opened<LockExpiryDialog>();
            Ui.Act(warning, () => warning.Controls.OfType<Button>().Single(x => x.Text == "Renew").PerformClick());
            Assert.True(tick.Join(10000));
            // Renewing moves TakenUtc more than 10 minutes past the back-dated time, both on the
            // server and in the form.
            Assert.True(SyncLock.Read(File.ReadAllText(lockOnServer)).TakenUtc > aged.AddMinutes(10));
            Assert.True(ConsoleHarness.Field<DateTime>(a, "lockTakenUtc_") > aged.AddMinutes(10));

            // Left to lapse, it goes to B; B's close frees it.
            File.WriteAllText(lockOnServer, SyncLock.Compose(ipA, DateTime.UtcNow.AddMinutes(-SyncLock.LifetimeMinutes - 1), held.Identity));
            Assert.True(As(configB, () => ConsoleHarness.Call(b, "acquireLock", ipB, "127.0.0.1")));
            Assert.True(SyncLock.Read(File.ReadAllText(lockOnServer)).IsHeldBy(ipB));
            // unlockFileAndServer releases B's lock, after which the lock reads as free.
            Assert.True(As(configB, () => ConsoleHarness.Call(b, "unlockFileAndServer", ipB, "127.0.0.1")));
            Assert.True(SyncLock.Read(File.ReadAllText(lockOnServer)).IsFree);
        }
    }

    [Fact]
    public void CheckForUpdates_AtStartAndOnTheButton_AgainstALocalManifest()
    {
        ConsoleHarness.UseNewFolder();
        // The administrator's update choices go under a product key of the test's own.
        string product = "BrineRioTest" + Guid.NewGuid().ToString("N");
        ConsoleHarness.SetStatic("productName", product);
        // The static manifest address is saved here and restored in finally, because the test
        // points it at its own server.
        string address = UpdateChecker.ManifestAddress;
        using (ManifestServer manifests = new ManifestServer(new Dictionary<string, string> {
            { "/newer.xml", "<Updates><Win64><Version>1.3.0</Version></Win64></Updates>" },
            { "/same.xml", "<Updates><Win64><Version>1.2.3</Version></Win64></Updates>" },
            { "/unreadable.xml", "<Updates><Win64><Version>" } }))
        try
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\" + product + "\\Console"))
                key.SetValue("CheckUpdatesAutomatically", "1");
            UpdateChecker.ManifestAddress = manifests.Address + "/same.xml";
            FormConsole form = ConsoleHarness.WithControls();
            LinkLabel status = ConsoleHarness.Field<LinkLabel>(form, "linkLabelUpdateStatus");
            Button check = ConsoleHarness.Field<Button>(form, "buttonCheckUpdates");

            // As at start: the updates area is set up before the window exists (the start goes on
            // for a while after the licence check), and the automatic check answers in the window.
            Thread ui = Ui.Run(() => { ConsoleHarness.Call(form, "SetupUpdatesUi", "1.2.3"); Thread.Sleep(1500); Application.Run(form); });
            Ui.Opened<FormConsole>();
            // The manifest's 1.2.3 equals the running version and is shown as 01.02.00003: two
            // digits each for major and minor, and five for the build.
            Assert.True(Ui.WaitUntil(() => Ui.Read(form, () => status.Text) == "You are running the latest published version (01.02.00003)."));
            // The About tab is brought forward before the button checks are made.
            Ui.Act(form, () => ConsoleHarness.Field<TabControl>(form, "tabConsole").SelectedTab = ConsoleHarness.Field<TabPage>(form, "tabAbout"));

            UpdateChecker.ManifestAddress = manifests.Address + "/newer.xml";
            Ui.Act(form, () => check.PerformClick());
            UpdateAvailableDialog notice = Ui.Opened<UpdateAvailableDialog>();
            // 1.3.0 is newer than 1.2.3 and is shown as 01.03.00000. The status text is already
            // set while the notice is open.
            Assert.Equal("Version 01.03.00000 is available.", Ui.Read(form, () => status.Text));
            Ui.Act(notice, () => notice.Controls.OfType<Button>().Single(x => x.Text == "Later").PerformClick());
            // After Later, the status keeps a non-empty link area.
            Assert.True(Ui.Read(form, () => status.LinkArea.Length) > 0);

            // This manifest is cut off in the middle of an element, so it cannot be parsed.
            UpdateChecker.ManifestAddress = manifests.Address + "/unreadable.xml";
            Ui.Act(form, () => check.PerformClick());
            // The failed check is finished once the button is enabled again and the status reports
            // the failure. No link area remains.
            Assert.True(Ui.WaitUntil(() => Ui.Read(form, () => check.Enabled && status.Text.StartsWith("Update check failed"))));
            Assert.Equal(0, Ui.Read(form, () => status.LinkArea.Length));

            Ui.Act(form, () => form.Close());
            // Closing the form ends Application.Run, so the UI thread can finish.
            Assert.True(ui.Join(10000));
        }
        finally
        {
            UpdateChecker.ManifestAddress = address;
            // With false, the delete does not throw if the key is missing.
            Registry.CurrentUser.DeleteSubKeyTree("Software\\" + product, false);
        }
    }

    /// <summary>
    /// One container entry for container.cfg.
    /// </summary>
    static string Configuration(int id, string name)
    {
        return "<Configuration><ConfigurationId>" + id + "</ConfigurationId><ConfigurationName>" + name + "</ConfigurationName></Configuration>";
    }

    /// <summary>
    /// One agent entry for agents.cfg, with empty notes.
    /// </summary>
    static string Agent(string ip, string mac, int container)
    {
        return "<Agent><AgentIp>" + ip + "</AgentIp><MacAddress>" + mac + "</MacAddress><AgentNotes></AgentNotes><ContainerId>" + container + "</ContainerId></Agent>";
    }

    // Last seen long ago: offline, so it may be removed.
    static string Seen(string ip)
    {
        // The host name is pc followed by the address's last octet, for example pc1 for 192.0.2.1.
        return "<Agent><AgentIp>" + ip + "</AgentIp><AgentFqdn>pc" + ip.Split('.').Last() + "</AgentFqdn><LastSyncRequest>2020-01-01 10:00:00</LastSyncRequest></Agent>";
    }

    static void UseServer(ReplicationServer server)
    {
        // Sets the form's static server address and port to the test's service on loopback.
        ConsoleHarness.SetStatic("serverIp", "127.0.0.1");
        ConsoleHarness.SetStatic("serverPortInt", server.Port);
    }

    // The two consoles share the form's static Config folder: each acts on its own.
    static bool As(string configDir, Func<object> action)
    {
        ConsoleHarness.SetStatic("configDir", configDir);
        return (bool)action();
    }

    static void Pick(ManageContainer manage, string configuration)
    {
        ListBox list = Ui.Field<ListBox>(manage, "listBoxConfigs");
        // Selects by ConfigurationName among the list's DataRowView items. First throws when no
        // configuration has that name.
        list.SelectedIndex = Enumerable.Range(0, list.Items.Count).First(i => (string)((DataRowView)list.Items[i])["ConfigurationName"] == configuration);
    }

    static DataGridViewRow AgentRow(ManageContainer manage, string mac)
    {
        DataGridView agents = Ui.Field<DataGridView>(manage, "dataGridViewAgents");
        // Finds the row by the MacAddress of its bound AgentDisplayItem and makes its Ip cell
        // current, which selects that agent for the next button.
        DataGridViewRow row = agents.Rows.Cast<DataGridViewRow>().First(r => ((ManageContainer.AgentDisplayItem)r.DataBoundItem).MacAddress == mac);
        agents.CurrentCell = row.Cells["Ip"];
        return row;
    }

    static void Set(ManageContainer manage, string textBox, string text)
    {
        Ui.Field<TextBox>(manage, textBox).Text = text;
    }

    static void Click(ManageContainer manage, string button)
    {
        Ui.Field<Button>(manage, button).PerformClick();
    }

    // Dialogs shown as the console shows them (modal, on a UI thread), acted on from the test's thread.
    static class Ui
    {
        public static Thread Run(Action show)
        {
            // A background thread does not keep the test process alive if a dialog is never
            // closed, and STA is the apartment WinForms needs.
            Thread thread = new Thread(() => show()) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return thread;
        }

        public static T Opened<T>() where T : Form
        {
            T form = null;
            // Only a visible form with a created handle counts as open, so Invoke on it can
            // succeed.
            Assert.True(WaitUntil(() => (form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.IsHandleCreated && f.Visible)) != null), typeof(T).Name + " did not open");
            return form;
        }

        public static void Act(Control control, Action action)
        {
            // Runs the action on the control's UI thread and waits for it to finish.
            control.Invoke(action);
        }

        public static T Read<T>(Control control, Func<T> read)
        {
            // Like Act, but returns the value read on the UI thread.
            return (T)control.Invoke(read);
        }

        // For an action that opens a modal box: the test's thread does not wait for it.
        public static void Press(Control control, Action action)
        {
            control.BeginInvoke(action);
        }

        // Answers the message box that is open with the button of that text.
        public static void Answer(string button)
        {
            Form box = null;
            // The box is found by its type name among the open forms. Button texts are compared
            // with & removed, so "&Yes" matches "Yes".
            Assert.True(WaitUntil(() => (box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm" && f.Visible)) != null), "no message box");
            box.Invoke((Action)(() => box.Controls.OfType<Button>().Single(x => x.Text.Replace("&", "") == button).PerformClick()));
        }

        public static T Field<T>(object owner, string name)
        {
            // Reads a private instance field by name through reflection.
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        public static bool WaitUntil(Func<bool> condition)
        {
            Stopwatch clock = Stopwatch.StartNew();
            // Checks every 50 ms for up to 15 seconds and returns false on timeout, so the
            // caller's assertion fails.
            while (clock.ElapsedMilliseconds < 15000)
            {
                if (condition()) return true;
                Thread.Sleep(50);
            }
            return false;
        }

        public static int FreePort()
        {
            // Port 0 lets the system choose a free loopback port, which is read back and then
            // released for the caller to bind.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }

    // The replication service (Vdipreplicationsrv) as the server, in a folder of its own: mono-service runs it there,
    // and it is stopped by the process id it records.
    internal sealed class ReplicationServer : IDisposable
    {
        public readonly string ConfigDir;
        /// <summary>
        /// The port is chosen at construction and written to port.cfg.
        /// </summary>
        public readonly int Port = Ui.FreePort();
        readonly string pidFile;

        public ReplicationServer()
        {
            string folder = TestFolders.New();
            // The service's Config folder is created inside its own test folder and filled with
            // server.cfg, port.cfg, an empty agents list and container 0's settings.
            ConfigDir = Directory.CreateDirectory(Path.Combine(folder, @"C:\ProgramData\BrineRio\Config")).FullName;
            File.WriteAllText(Path.Combine(ConfigDir, "server.cfg"), TCPSync.GetLocalIPAddress());
            File.WriteAllText(Path.Combine(ConfigDir, "port.cfg"), Port.ToString());
            File.WriteAllText(Path.Combine(ConfigDir, "agents.cfg"), "<Agents />");
            File.WriteAllText(Path.Combine(ConfigDir, "settings.cfg"), "<root><Settings containerId=\"0\" /></root>");
            pidFile = Path.Combine(folder, "replication.lock");
            string service = typeof(ReplicationSrv).Assembly.Location;
            // -d sets mono-service's working directory and -l the lock file where it writes its
            // process ID, which Dispose reads back.
            using (Process start = Process.Start(new ProcessStartInfo("mono-service", "-d:\"" + folder + "\" -l:\"" + pidFile + "\" \"" + service + "\"") { UseShellExecute = false }))
            {
                start.WaitForExit(15000);
            }
            // The service counts as started once its port answers within 15 seconds. Otherwise any
            // process left behind is killed before the test fails.
            if (Ui.WaitUntil(() => TCPSync.ServerIsReachable("127.0.0.1", Port))) return;
            Dispose();
            Assert.True(false, "the replication server did not start");
        }

        public void Dispose()
        {
            try
            {
                // Kills the process whose ID is in the lock file. A missing file, an unreadable
                // number or a process that has already ended only raises an exception, which is
                // ignored.
                using (Process service = Process.GetProcessById(int.Parse(File.ReadAllText(pidFile).Trim()))) service.Kill();
            }
            catch (Exception) { /* already gone */ }
        }
    }

    // A manifest server on loopback: the pages by path.
    sealed class ManifestServer : IDisposable
    {
        /// <summary>
        /// The address is fixed at construction from a free port, and every page is served under
        /// it.
        /// </summary>
        public readonly string Address = "http://127.0.0.1:" + Ui.FreePort();
        readonly HttpListener listener = new HttpListener();
        readonly Thread thread;
        volatile bool closed;

        public ManifestServer(Dictionary<string, string> pages)
        {
            listener.Prefixes.Add(Address + "/");
            listener.Start();
            thread = new Thread(() =>
            {
                while (!closed) // under Mono, Close leaves IsListening true
                {
                    try
                    {
                        // Blocks until a request arrives, then answers with the UTF-8 page for the
                        // request's path.
                        HttpListenerContext context = listener.GetContext();
                        byte[] body = Encoding.UTF8.GetBytes(pages[context.Request.Url.AbsolutePath]);
                        context.Response.OutputStream.Write(body, 0, body.Length);
                        context.Response.Close();
                    }
                    catch (Exception) { /* stopped */ }
                }
            }) { IsBackground = true };
            thread.Start();
        }

        public void Dispose()
        {
            // Set before Close, so the GetContext failure that Close causes ends the loop instead
            // of starting another wait.
            closed = true;
            listener.Close();
            // Waits for the serving thread to leave its loop.
            thread.Join();
        }
    }
}
