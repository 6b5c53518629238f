/*
 * Drives the console's per-configuration rule grids end to end. Each test writes container.cfg,
 * and usually settings.cfg, into a fresh folder, then opens a FormConsole set up as its
 * constructor would and selects configuration 7. It then invokes the Designer's handlers by
 * reflection as clicks would, parses settings.cfg to check what was saved, and reopens the console
 * to check it loads back. OnConsole answers message boxes and returns their texts. ChooseFile
 * answers file dialogs from a watcher thread. Tests that touch HKCU note which keys were missing
 * beforehand and delete only those of them left empty.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.Win32;
using Xunit;

// The console's per-configuration rule grids, driven through the handlers the Designer wires, from
// the grid to the <Settings containerId="7"> node of settings.cfg and back (ReadXmlFile). The form
// is built behind the licence check (ConsoleHarness) and given, from its constructor, only what
// the grids need. Message boxes are answered by MessageBoxes.Run (OnConsole); dialogs by WhenShown.
[Collection("Console")]
public class RuleGridsTests
{
    const BindingFlags Member = ConsoleHarness.Member;

    /// <summary>
    /// Every grid Open wires. ODBC is left out only of the move-column and command-bar set-up.
    /// </summary>
    static readonly string[] GridNames = {
        "dataGridViewDrvSet", "dataGridViewDrvSubst", "dataGridViewFiles", "dataGridViewFiletype", "dataGridViewMapping",
        "dataGridViewODBC", "dataGridViewPrinters", "dataGridViewReg", "dataGridViewScript" };

    // Configuration 0 "Default" and 7 "Sales"; the tests edit 7.
    const string Containers = "<root><Configuration><ConfigurationId>0</ConfigurationId><ConfigurationName>Default</ConfigurationName></Configuration>"
        + "<Configuration><ConfigurationId>7</ConfigurationId><ConfigurationName>Sales</ConfigurationName></Configuration></root>";

    // ---------------------------------------------------------------------------------------------
    // Console set-up, as FormConsole() does it after InitializeComponent.

    static string NewConfig(string settings)
    {
        // UseNewFolder points the console's static configDir, log folder and LogWriter at a fresh
        // folder. A null settings argument leaves settings.cfg absent.
        string configDir = ConsoleHarness.UseNewFolder();
        File.WriteAllText(Path.Combine(configDir, "container.cfg"), Containers);
        if (settings != null) File.WriteAllText(Path.Combine(configDir, "settings.cfg"), settings);
        return configDir;
    }

    static FormConsole Open(string configDir)
    {
        FormConsole form = ConsoleHarness.WithControls();
        string logs = Path.Combine(Path.GetDirectoryName(configDir), "Logs");
        // Utility gets the same Config and Logs folders, and the LogWriter that UseNewFolder
        // stored, read back from the static field.
        ConsoleHarness.SetStatic("util", new Utility("BrineRio", "1.0", configDir, logs, "agentConsole.log", ConsoleHarness.Field<LogWriter>(null, "LogWriter")));
        // A fresh ConfigSettings, so nothing loaded by an earlier test stays in the shared static.
        ConsoleHarness.SetStatic("currentCfg", new ConfigSettings());
        ConsoleHarness.SetStatic("installDir", "");
        // Both debug flags start false; the general-settings test checks that a save sets them.
        ConsoleHarness.SetStatic("_debugLogon", false);
        ConsoleHarness.SetStatic("_debugFullVerbose", false);
        // The replication server: this machine, on a port nothing listens on.
        ConsoleHarness.SetStatic("serverIp", "127.0.0.1");
        ConsoleHarness.SetStatic("serverPortInt", ClosedPort());
        // configPathDirectory is an instance field, unlike the statics set above, so it is set on
        // this form.
        typeof(FormConsole).GetField("configPathDirectory", Member).SetValue(form, configDir);
        // No directory here: no users and groups, the SID/name lookups empty (PrepareSidDictionary).
        form.adArrayList = new System.Collections.ArrayList();
        ConsoleHarness.Call(form, "PrepareSidDictionary");
        // The form is shown, creating its handles, before the grids are wired and the
        // configuration is loaded into them.
        form.Show();

        DataGridView[] grids = GridNames.Select(n => Grid(form, n)).ToArray();
        ConsoleHarness.Call(form, "CollegaColonneUtenteOGruppo", new object[] { grids });
        ConsoleHarness.Call(form, "AddEnableColumnToGrids", new object[] { grids });
        // Each prefix names one grid's AddHeaderCheckBox method. RegDef is the registry-defaults
        // grid, which GridNames does not list.
        foreach (string prefix in new[] { "Prt", "ODBC", "Map", "DrvSet", "DrvSubst", "Reg", "Script", "Filetype", "RegDef" })
            ConsoleHarness.Call(form, prefix + "AddHeaderCheckBox");
        // Only these three grids get the CellEndEdit handler; the rename test relies on it copying
        // the file under an edited name.
        foreach (string name in new[] { "dataGridViewScript", "dataGridViewFiles", "dataGridViewReg" })
            Grid(form, name).CellEndEdit += (DataGridViewCellEventHandler)Delegate.CreateDelegate(typeof(DataGridViewCellEventHandler), form, "dataGridView_CellEndEdit");
        foreach (DataGridView grid in grids.Where(g => g.Name != "dataGridViewODBC"))
        {
            // Adds the move columns and the Top/Up/Down/Bottom bar that MoveButton clicks.
            ConsoleHarness.Call(form, "ConfiguraColonneSpostamento", grid);
            ConsoleHarness.Call(form, "InizializzaBarraComandiAutomatica", grid);
        }

        // The configuration list; selecting "Sales" loads its grids.
        object[] args = { Path.Combine(configDir, "container.cfg"), null };
        // OpenConfigurations fills its second, out parameter with the table read from
        // container.cfg; reflection writes that value back into args[1].
        typeof(FormConsole).GetMethod("OpenConfigurations", Member).Invoke(form, args);
        ConsoleHarness.Call(form, "AssociaTabellaAComboBox", (DataTable)args[1]);
        // Setting SelectedIndex raises the selection change that loads the grids for Sales.
        Combo(form).SelectedIndex = Combo(form).FindStringExact("Sales");
        return form;
    }

    // Runs act on a console opened on configDir, answering its message boxes, then closes the
    // window; gives the texts of the message boxes.
    static List<string> OnConsole(string configDir, Action<FormConsole> act)
    {
        return MessageBoxes.Run(() =>
        {
            // The using disposes the form even when act throws, so the window is closed before the
            // texts come back.
            using (FormConsole form = Open(configDir)) act(form);
        });
    }

    static int ClosedPort()
    {
        // Port 0 lets the system pick a free port. Stopping the listener frees it again, so
        // nothing listens there afterwards unless another process takes it meanwhile.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    static DataGridView Grid(FormConsole form, string name) { return ConsoleHarness.Field<DataGridView>(form, name); }
    static ComboBox Combo(FormConsole form) { return ConsoleHarness.Field<ComboBox>(form, "comboBoxConfiguration"); }
    static T Control<T>(FormConsole form, string name) { return ConsoleHarness.Field<T>(form, name); }

    // A Designer handler, called as the control's event calls it.
    static void Click(FormConsole form, string handler)
    {
        // Handlers receive the form as sender and empty event args, which is all the click
        // handlers are given here.
        ConsoleHarness.Call(form, handler, form, EventArgs.Empty);
    }

    static void CellClick(FormConsole form, string handler, int column, int row)
    {
        ConsoleHarness.Call(form, handler, form, new DataGridViewCellEventArgs(column, row));
    }

    static DataGridViewRow LastRow(DataGridView grid)
    {
        // The grid's placeholder new row is skipped, so this is the last real row. Last throws
        // when there is none.
        return grid.Rows.Cast<DataGridViewRow>().Last(r => !r.IsNewRow);
    }

    /// <summary>
    /// XML parsing turns CRLF into LF. Normalising both sides this way lets exported .reg text
    /// compare with what came back through settings.cfg.
    /// </summary>
    static string Lines(string text) { return text.Replace("\r\n", "\n").Trim(); }

    static List<DataGridViewRow> Rows(DataGridView grid)
    {
        return grid.Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow).ToList();
    }

    // The node the console saved for configuration 7.
    static XElement Saved(string configDir, int containerId = 7)
    {
        // Single fails the test when settings.cfg holds no Settings node, or several, for the id.
        XDocument doc = XDocument.Parse(File.ReadAllText(Path.Combine(configDir, "settings.cfg")));
        return doc.Root.Elements("Settings").Single(s => (string)s.Attribute("containerId") == containerId.ToString());
    }

    // Runs act on the first open form whose type is named typeName, on that form's thread, as soon
    // as it shows (a file dialog, a picker).
    static void WhenShown(string typeName, Action<Form> act)
    {
        // Polls Application.OpenForms every 50 ms for up to 60 seconds. ToList copies the
        // collection first, since forms may open or close while it is scanned.
        Thread watcher = new Thread(() =>
        {
            DateTime end = DateTime.UtcNow.AddSeconds(60);
            while (DateTime.UtcNow < end)
            {
                Form shown = Application.OpenForms.Cast<Form>().ToList().FirstOrDefault(f => f.GetType().Name == typeName && f.Visible);
                if (shown != null)
                {
                    // Invoke runs act on the thread that owns the dialog, which the dialog's
                    // fields and DialogResult require.
                    shown.Invoke((Action)(() => act(shown)));
                    return;
                }
                Thread.Sleep(50);
            }
        });
        // A background thread does not keep the test process alive if no dialog ever shows.
        watcher.IsBackground = true;
        watcher.Start();
    }

    // Picks fileName in the next Open/Save file dialog and closes it with OK, as the user's pick
    // would. (Mono's own OK button also records the file in the user's recently-used list, which a
    // test must not touch, so the pick is set directly.)
    static void ChooseFile(string fileName)
    {
        // The settings file is moved before the dialog opens, because the dialog uses it while it
        // runs.
        KeepDialogSettingsInTestFolder();
        WhenShown("DialogForm", dialogForm =>
        {
            // The dialog form's owner field holds the FileDialog. Its fileNames field takes the
            // single chosen path, and disable_form_closed_event is set before the form closes.
            object dialog = dialogForm.GetType().GetField("owner", Member).GetValue(dialogForm);
            typeof(FileDialog).GetField("fileNames", Member).SetValue(dialog, new[] { fileName });
            typeof(FileDialog).GetField("disable_form_closed_event", Member).SetValue(dialog, true);
            // Setting DialogResult closes the modal dialog, so the handler's ShowDialog returns OK
            // with the chosen file.
            dialogForm.DialogResult = DialogResult.OK;
        });
    }

    // Mono's file dialog keeps its size and last folder in the user's ~/.mono/mwf_config: in this
    // process, in a test folder instead.
    static void KeepDialogSettingsInTestFolder()
    {
        // MWFConfig is internal to Mono's Windows Forms, so it is looked up by name and its static
        // Instance is read by reflection.
        Type config = typeof(Form).Assembly.GetType("System.Windows.Forms.MWFConfig");
        object instance = config.GetField("Instance", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        FieldInfo file = instance.GetType().GetField("full_file_name", Member);
        // A path already under the temp folder means an earlier call redirected it, so each
        // process redirects only once.
        if (!((string)file.GetValue(instance)).StartsWith(Path.GetTempPath()))
            file.SetValue(instance, Path.Combine(TestFolders.New(), "mwf_config"));
    }

    // The HKCU keys along path that do not exist yet, deepest first: what the test's run may create.
    static List<string> MissingKeys(string path)
    {
        List<string> missing = new List<string>();
        string[] parts = path.Split('\\');
        // For SOFTWARE\ODBC\ODBC.INI\ODBC Data Sources, i runs from 4 to 1: the full path, then
        // SOFTWARE\ODBC\ODBC.INI, SOFTWARE\ODBC and SOFTWARE. This yields the missing keys deepest
        // first, the order DeleteIfEmpty needs.
        for (int i = parts.Length; i > 0; i--)
        {
            string key = string.Join("\\", parts, 0, i);
            using (RegistryKey k = Registry.CurrentUser.OpenSubKey(key))
                if (k == null) missing.Add(key);
        }
        return missing;
    }

    // Deletes those of the keys that are left empty, deepest first.
    static void DeleteIfEmpty(List<string> keys)
    {
        foreach (string key in keys)
        {
            // A key that is gone already, or that now holds subkeys or values, is left alone.
            // Children are deleted before their parents, so a parent emptied by the previous step
            // is removed as well.
            using (RegistryKey k = Registry.CurrentUser.OpenSubKey(key))
                if (k == null || k.SubKeyCount > 0 || k.ValueCount > 0) continue;
            Registry.CurrentUser.DeleteSubKey(key, false);
        }
    }

    // ---------------------------------------------------------------------------------------------
    // Printers, drive mappings, local drive settings, drive substitutes.

    // Grid, Add, Remove, Save handlers, the select column, the element saved and the cells typed in.
    static readonly object[][] SimpleGrids = {
        new object[] { "dataGridViewPrinters", "buttonPrtAdd_Click", "buttonPrtRemove_Click", "buttonPrtSave_Click", "ColumnPrtSelect", "Print",
            new Dictionary<string, string> { { "ColumnPrtPrinter", @"\\srv\laser" } }, "PrintName", @"\\srv\laser" },
        new object[] { "dataGridViewMapping", "buttonMapAdd_Click", "buttonMapRemove_Click", "buttonMapSave_Click", "ColumnMapSelect", "Mapp",
            new Dictionary<string, string> { { "ColumnMapLetter", "H" }, { "ColumnMapName", "Home" }, { "ColumnMapPath", @"\\srv\home" } }, "Path", @"\\srv\home" },
        new object[] { "dataGridViewDrvSet", "buttonDrvSetAdd_Click", "buttonDrvSetRemove_Click", "buttonDrvSetSave_Click", "columnDrvSetSelect", "DrvSettings",
            new Dictionary<string, string> { { "columnDrvSetLetter", "C" } }, "Letter", "C" },
        new object[] { "dataGridViewDrvSubst", "buttonDrvSubstAdd_Click", "buttonDrvSubstRemove_Click", "buttonDrvSubstSave_Click", "columnDrvSubstSelect", "Substitute",
            new Dictionary<string, string> { { "columnDrvSubstLetter", "S" }, { "columnDrvSubstPath", @"C:\Data" } }, "Path", @"C:\Data" },
    };

    [Fact]
    public void PrintersMappingsAndDrives_AddRemoveSave_WriteEachRowWithItsEnableAndLoadBack()
    {
        // An empty Settings node for 7, so every row saved below comes from the grids.
        string configDir = NewConfig("<root><Settings containerId=\"7\"/></root>");
        OnConsole(configDir, form =>
        {
            foreach (object[] g in SimpleGrids)
            {
                DataGridView grid = Grid(form, (string)g[0]);
                // Three rows: the first filled in, the second filled in and disabled, the third removed.
                for (int i = 0; i < 3; i++)
                {
                    Click(form, (string)g[1]);
                    foreach (var cell in (Dictionary<string, string>)g[6]) LastRow(grid).Cells[cell.Key].Value = cell.Value;
                }
                Rows(grid)[1].Cells["columnEnable"].Value = false;
                // Only the third row's select box is ticked, so Remove deletes exactly that row.
                // The second row keeps its unticked enable flag.
                Rows(grid)[2].Cells[(string)g[4]].Value = true;
                Click(form, (string)g[2]);
                Assert.Equal(2, Rows(grid).Count);
            }
            // A single Save, that of the printers, writes all four grids of the configuration, as
            // the saved elements checked below show.
            Click(form, "buttonPrtSave_Click");
        });

        XElement saved = Saved(configDir);
        foreach (object[] g in SimpleGrids)
        {
            List<XElement> rows = saved.Elements((string)g[5]).ToList();
            Assert.Equal(new[] { "True", "False" }, rows.Select(r => (string)r.Element("Enable")));
            Assert.All(rows, r => Assert.Equal((string)g[8], (string)r.Element((string)g[7])));
            // The group is never set by the test, so this is the group a new row starts with: this
            // machine's Domain Users.
            Assert.All(rows, r => Assert.Equal(Environment.MachineName + @"\Domain Users", (string)r.Element("Group")));
            Assert.All(rows, r => Assert.Equal("False", (string)r.Element("NotUserGroup")));
        }

        OnConsole(configDir, form =>
        {
            foreach (object[] g in SimpleGrids)
            {
                List<DataGridViewRow> rows = Rows(Grid(form, (string)g[0]));
                Assert.Equal(new object[] { true, false }, rows.Select(r => r.Cells["columnEnable"].Value));
                // On reload, each row's last typed cell still holds the typed value.
                Assert.All(rows, r => Assert.Equal((string)g[8], r.Cells[((Dictionary<string, string>)g[6]).Last().Key].Value));
            }
        });
    }

    [Fact]
    public void HeaderCheckBox_TicksEveryRowSoRemoveEmptiesTheGrid()
    {
        string configDir = NewConfig("<root><Settings containerId=\"7\"/></root>");
        OnConsole(configDir, form =>
        {
            foreach (object[] g in SimpleGrids)
            {
                DataGridView grid = Grid(form, (string)g[0]);
                Click(form, (string)g[1]);
                Click(form, (string)g[1]);
                // The Save handler name yields the prefix: buttonPrtSave_Click gives Prt, and
                // buttonDrvSubstSave_Click gives DrvSubst. The prefix names the header check box
                // field and its MouseClick handler.
                string prefix = ((string)g[3]).Replace("button", "").Replace("Save_Click", "");
                CheckBox header = ConsoleHarness.Field<CheckBox>(form, prefix + "HeaderCheckBox");
                // The box is ticked before its handler runs, as a real click would leave it.
                header.Checked = true;
                ConsoleHarness.Call(form, prefix + "HeaderCheckBox_MouseClick", header, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
                // Both added rows now have their select box ticked, so the following Remove leaves
                // the grid empty.
                Assert.All(Rows(grid), r => Assert.Equal(true, r.Cells[(string)g[4]].Value));
                Click(form, (string)g[2]);
                Assert.Empty(Rows(grid));
            }
        });
    }

    // Outside a domain (as here) each "..." user/group cell says so and leaves the group as it was.
    [Fact]
    public void GroupPicker_OutsideADomain_SaysSoAndKeepsTheGroup()
    {
        string configDir = NewConfig("<root><Settings containerId=\"7\"/></root>");
        var grids = new[] {
            new[] { "dataGridViewPrinters", "buttonPrtAdd_Click", "dataGridViewPrinters_CellClick", "ColumnPrtBtn", "ColumnPrtGroup" },
            new[] { "dataGridViewMapping", "buttonMapAdd_Click", "dataGridViewMapping_CellClick", "ColumnMapBtn", "ColumnMapGroup" },
            new[] { "dataGridViewDrvSet", "buttonDrvSetAdd_Click", "dataGridViewDrvSet_CellClick", "columnDrvSetBtn", "columnDrvSetGroup" },
            new[] { "dataGridViewDrvSubst", "buttonDrvSubstAdd_Click", "dataGridViewDrvSubst_CellClick", "columnDrvSubstBtn", "columnDrvSubstGroup" },
            new[] { "dataGridViewFiletype", "buttonFiletypeAdd_Click", "dataGridViewFiletype_CellClick", "ColumnFiletypeBtn", "ColumnFiletypeGroup" },
        };
        // One grid after another: add a row, note its group, and click the row's "..." button
        // cell.
        List<string> shown = OnConsole(configDir, form =>
        {
            foreach (string[] g in grids)
            {
                DataGridView grid = Grid(form, g[0]);
                Click(form, g[1]);
                object group = LastRow(grid).Cells[g[4]].Value;
                // The click lands on the button column of the row just added.
                CellClick(form, g[2], grid.Columns[g[3]].Index, LastRow(grid).Index);
                Assert.Equal(group, LastRow(grid).Cells[g[4]].Value);
            }
        });
        // Exactly one notice per grid, in grid order, and no other box.
        Assert.Equal(Enumerable.Repeat("You are not in Active Directory domain context", grids.Length), shown);
    }

    // ---------------------------------------------------------------------------------------------
    // ODBC. The helper (ODBC_RUN_64) asks unixODBC's installer, whose SQLite3 driver set-up answers
    // False without its dialog (README).

    [Fact]
    public void Odbc_AddRunsTheHelperAndAddsNoRowWhenItAnswersFalse()
    {
        string configDir = NewConfig("<root><Settings containerId=\"7\"/></root>");
        // The keys under HKCU that the helper may create, noted before it runs.
        List<string> created = MissingKeys(@"SOFTWARE\ODBC\ODBC.INI\ODBC Data Sources");
        // The user DSN names before the run, to show afterwards that the helper added none.
        List<string> before = ODBCManager.GetCurrentUserDSNList64().Select(d => d.GetDSNName()).ToList();
        List<string> shown = OnConsole(configDir, form =>
        {
            TabControl tabs = Control<TabControl>(form, "tabConsole");
            tabs.SelectedTab = Control<TabPage>(form, "tabODBC");
            // Opening the ODBC tab leaves its platform at x64, the same platform whose DSN list is
            // read here.
            Assert.Equal("x64", Control<ComboBox>(form, "comboBoxCompilazione").Text);
            Control<ComboBox>(form, "comboBoxDriver").Text = "SQLite3";

            Click(form, "buttonODBCAdd_Click");

            Assert.Empty(Rows(Grid(form, "dataGridViewODBC")));
        });
        // No "Process exception" box appeared, which would mean the helper failed to run.
        Assert.DoesNotContain(shown, m => m.StartsWith("Process exception"));
        Assert.Equal(before, ODBCManager.GetCurrentUserDSNList64().Select(d => d.GetDSNName()).ToList());
        // Only keys that were missing before the test and are now empty are removed.
        DeleteIfEmpty(created);
    }

    // A DSN row holds the DSN's exported registry text; Edit writes it back under HKCU for the
    // driver's set-up, and the row keeps it when the helper answers False. Remove and Save work on
    // the row like on the other grids.
    [Fact]
    public void Odbc_EditRebuildsTheStoredDsnForTheHelper_SaveKeepsTheRowsFlags()
    {
        // A random 12-character suffix makes the DSN name unique, so no existing DSN is touched.
        string dsn = "brt-" + Guid.NewGuid().ToString("N").Substring(0, 12);
        string key = @"SOFTWARE\ODBC\ODBC.INI\" + dsn;
        List<string> created = MissingKeys(@"SOFTWARE\ODBC\ODBC.INI\ODBC Data Sources");
        string exported;
        try
        {
            // The DSN is created, exported to .reg text, and deleted again. Only the Edit handler
            // can then bring it back.
            using (RegistryKey k = Registry.CurrentUser.CreateSubKey(key))
            {
                k.SetValue("Driver", "SQLite3");
                k.SetValue("Database", "/srv/data/sales.db");
                k.SetValue("Timeout", 1000, RegistryValueKind.DWord);
            }
            exported = RegistryHelperTOOLS.ExportRegToString(@"HKEY_CURRENT_USER\" + key);
            Registry.CurrentUser.DeleteSubKeyTree(key);

            // The export is XML-escaped into CnnString. The second row is the same DSN with "x"
            // appended, the one removed later.
            string row = "<ODBC><DSN>" + dsn + "</DSN><Driver>SQLite3</Driver><Platform>x64</Platform><CnnString>" + System.Security.SecurityElement.Escape(exported)
                + "</CnnString><Group>Sales</Group><NotUserGroup>True</NotUserGroup><Enable>False</Enable></ODBC>";
            string configDir = NewConfig("<root><Settings containerId=\"7\">" + row + row.Replace(dsn, dsn + "x") + "</Settings></root>");
            OnConsole(configDir, form =>
            {
                DataGridView grid = Grid(form, "dataGridViewODBC");
                Assert.Equal(2, Rows(grid).Count);
                // The current cell selects the first row as the one Edit acts on.
                grid.CurrentCell = grid.Rows[0].Cells["dataGridViewColDSN"];

                Click(form, "buttonEditOdbc_Click");

                // The key exists again with its typed values; the DWORD reads back as an int.
                using (RegistryKey k = Registry.CurrentUser.OpenSubKey(key))
                {
                    Assert.Equal("/srv/data/sales.db", k.GetValue("Database"));
                    Assert.Equal(1000, k.GetValue("Timeout"));
                }
                // The row's text is unchanged after the helper answers False, comparing normalised
                // line endings.
                Assert.Equal(Lines(exported), Lines((string)grid.Rows[0].Cells["dataGridViewColCnnString"].Value));

                // Removing the second row and saving should leave only the first row in
                // settings.cfg.
                grid.Rows[1].Cells["ODBCSelect"].Value = true;
                Click(form, "buttonODBCRemove_Click");
                Click(form, "buttonODBCSave_Click");
            });

            // Single: one ODBC element remains, with the DSN name, text and flags it was loaded
            // with.
            XElement saved = Saved(configDir).Elements("ODBC").Single();
            Assert.Equal(dsn, (string)saved.Element("DSN"));
            Assert.Equal(Lines(exported), Lines((string)saved.Element("CnnString")));
            Assert.Equal("True", (string)saved.Element("NotUserGroup"));
            Assert.Equal("False", (string)saved.Element("Enable"));
        }
        finally
        {
            // Removes the DSN key and its entry in the sources list whatever the test's outcome.
            // The false arguments make both calls quiet when nothing is there.
            Registry.CurrentUser.DeleteSubKeyTree(key, false);
            using (RegistryKey list = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\ODBC\ODBC.INI\ODBC Data Sources", true))
                if (list != null) list.DeleteValue(dsn, false);
            DeleteIfEmpty(created);
        }
    }

    // ---------------------------------------------------------------------------------------------
    // Registry files and logon scripts: files kept in Config\Registry and Config\Script.

    static string RegRow(string file) { return "<Registry><ID>0</ID><NotUserGroup>False</NotUserGroup><Group>Sales</Group><RunOnce>False</RunOnce><File>" + file + "</File><Enable>True</Enable></Registry>"; }
    /// <summary>
    /// Like RegRow, each script row is enabled for the group Sales, with run-once and run-as-admin
    /// off.
    /// </summary>
    static string ScriptRow(string file) { return "<Script><ID>0</ID><NotUserGroup>False</NotUserGroup><Group>Sales</Group><RunAsAdmin>False</RunAsAdmin><RunOnce>False</RunOnce><File>" + file + "</File><Enable>True</Enable></Script>"; }

    static void PutFile(string configDir, string folder, string name)
    {
        Directory.CreateDirectory(Path.Combine(configDir, folder));
        // The content is the folder and the name, for example "Registry a.reg", so a test can tell
        // which file a copy came from.
        File.WriteAllText(Path.Combine(configDir, folder, name), folder + " " + name);
    }

    // Grid, Add, Delete handlers, select and file columns, folder (and element), extension.
    static readonly string[][] FileGrids = {
        new[] { "dataGridViewReg", "buttonRegAdd_Click", "buttonRegDelete_Click", "columnRegSelect", "columnRegFile", "Registry", ".reg" },
        new[] { "dataGridViewScript", "buttonScriptAdd_Click", "buttonScriptDelete_Click", "columnScriptSelect", "columnScriptFile", "Script", ".cmd" },
    };

    [Fact]
    public void RegistryFilesAndScripts_AddCopiesIntoTheirFolder_DeleteKeepsAFileAnotherConfigurationUses()
    {
        // Configuration 0 lists only the shared files; 7 lists shared and own files, each file
        // kept once in its folder.
        string configDir = NewConfig("<root><Settings containerId=\"0\">" + RegRow("shared.reg") + ScriptRow("shared.cmd") + "</Settings>"
            + "<Settings containerId=\"7\">" + RegRow("shared.reg") + RegRow("own.reg") + ScriptRow("shared.cmd") + ScriptRow("own.cmd") + "</Settings></root>");
        string source = TestFolders.New();
        foreach (string[] g in FileGrids)
        {
            PutFile(configDir, g[5], "shared" + g[6]);
            PutFile(configDir, g[5], "own" + g[6]);
            File.WriteAllText(Path.Combine(source, "new" + g[6]), "new");
        }

        OnConsole(configDir, form =>
        {
            foreach (string[] g in FileGrids)
            {
                DataGridView grid = Grid(form, g[0]);
                // ChooseFile is armed before the click, because Add opens the dialog modally and
                // waits until the watcher answers it.
                ChooseFile(Path.Combine(source, "new" + g[6]));
                Click(form, g[1]);
                // Add copies the chosen file into Config\Registry or Config\Script and appends its
                // row after the two loaded rows.
                Assert.Equal("new", File.ReadAllText(Path.Combine(configDir, g[5], "new" + g[6])));
                Assert.Equal(new[] { "shared", "own", "new" }.Select(n => n + g[6]), Rows(grid).Select(r => (string)r.Cells[g[4]].Value));
                Assert.Equal(true, LastRow(grid).Cells["columnEnable"].Value);

                Rows(grid)[0].Cells[g[3]].Value = true;
                Rows(grid)[1].Cells[g[3]].Value = true;
                // The shared and own rows are ticked and deleted from the grid. Which files go is
                // decided only at the save, checked below.
                Click(form, g[2]);
                Assert.Equal(new[] { "new" + g[6] }, Rows(grid).Select(r => (string)r.Cells[g[4]].Value));
            }
            // The registry Save writes the script grid too, as the script elements checked below
            // show.
            Click(form, "buttonRegSave_Click");
        });

        foreach (string[] g in FileGrids)
        {
            // Configuration 7 now lists only the new file.
            Assert.Equal(new[] { "new" + g[6] }, Saved(configDir).Elements(g[5]).Select(e => (string)e.Element("File")));
            // After the save only the file no configuration lists any more is gone.
            Assert.Equal(new[] { "new" + g[6], "shared" + g[6] }, Directory.GetFiles(Path.Combine(configDir, g[5])).Select(Path.GetFileName).OrderBy(n => n));
        }
    }

    [Fact]
    public void RegistryFilesAndScripts_EditWithoutAnEditorEndsQuietly_DownloadCopies_RefreshReloads()
    {
        // One registry file and one script, each listed for 7 and present in its folder.
        string configDir = NewConfig("<root><Settings containerId=\"7\">" + RegRow("a.reg") + ScriptRow("a.cmd") + "</Settings></root>");
        PutFile(configDir, "Registry", "a.reg");
        PutFile(configDir, "Script", "a.cmd");
        string target = TestFolders.New();
        var jobs = new[] {
            new[] { "dataGridViewReg", "buttonRegEdit_Click", "buttonRegDownload_Click", "buttonRegRefresh_Click", "columnRegFile", "Registry", "a.reg", "columnRegOnce" },
            new[] { "dataGridViewScript", "buttonScriptEdit_Click", "buttonScriptDownload_Click", "buttonScriptRefresh_Click", "columnScriptFile", "Script", "a.cmd", "columnScriptOnce" },
        };

        List<string> shown = OnConsole(configDir, form =>
        {
            foreach (string[] j in jobs)
            {
                DataGridView grid = Grid(form, j[0]);
                // The current cell picks the row that Edit, Download and Refresh work on.
                grid.CurrentCell = grid.Rows[0].Cells[j[4]];

                // No editor here ("edit" verb, then notepad): the job ends, the file and the grid as they were.
                Click(form, j[1]);
                // Edit ends with the file untouched and the status label hidden.
                Assert.Equal(j[5] + " " + j[6], File.ReadAllText(Path.Combine(configDir, j[5], j[6])));
                Assert.False(Control<Label>(form, "labelStatusReg").Visible);

                ChooseFile(Path.Combine(target, "copy-" + j[6]));
                Click(form, j[2]);
                // Download copies the row's file to the path picked in the Save dialog.
                Assert.Equal(j[5] + " " + j[6], File.ReadAllText(Path.Combine(target, "copy-" + j[6])));

                // Refresh reloads the row from settings.cfg, so this unsaved run-once tick is
                // dropped.
                grid.Rows[0].Cells[j[7]].Value = true;
                Click(form, j[3]);
                Assert.Equal(false, Rows(grid).Single().Cells[j[7]].Value);
            }
        });
        // Edit shows nothing; each Download shows one success box, two texts in all.
        Assert.Equal(new[] { "Download completed successfully!", "Download completed successfully!" }, shown);
    }

    // Types text into a cell as the user does: edit mode, the text, end of the edit (CellEndEdit).
    static void TypeInto(DataGridViewCell cell, string text)
    {
        DataGridView grid = cell.DataGridView;
        grid.CurrentCell = cell;
        // BeginEdit(true) selects the cell's text so the new text replaces it; the assert fails if
        // the cell cannot enter edit mode.
        Assert.True(grid.BeginEdit(true));
        grid.EditingControl.Text = text;
        // EndEdit commits the text and raises CellEndEdit, where the file handler runs.
        grid.EndEdit();
    }

    // Clicks the button of a grid's Top/Up/Down/Bottom bar (InizializzaBarraComandiAutomatica).
    static void MoveButton(DataGridView grid, string direction)
    {
        // The bar is the ToolStrip beside the grid whose Tag is that grid. Its items carry their
        // direction in Tag, such as "UPALL".
        ToolStrip bar = grid.Parent.Controls.OfType<ToolStrip>().Single(t => t.Tag == grid);
        bar.Items.Cast<ToolStripItem>().Single(i => (i.Tag as string) == direction).PerformClick();
    }

    [Fact]
    public void RegistryFilesAndScripts_RenameOnCellEditCopiesTheFile_ReorderChangesTheSavedOrder()
    {
        // Each grid lists a and b for 7, and both files exist in their folder.
        string configDir = NewConfig("<root><Settings containerId=\"7\">" + RegRow("a.reg") + RegRow("b.reg") + ScriptRow("a.cmd") + ScriptRow("b.cmd") + "</Settings></root>");
        foreach (string[] g in FileGrids)
        {
            PutFile(configDir, g[5], "a" + g[6]);
            PutFile(configDir, g[5], "b" + g[6]);
        }

        OnConsole(configDir, form =>
        {
            foreach (string[] g in FileGrids)
            {
                DataGridView grid = Grid(form, g[0]);
                TypeInto(grid.Rows[0].Cells[g[4]], "renamed" + g[6]);
                // Renaming a.reg to renamed.reg copies the file under the new name: its content
                // still reads "Registry a.reg".
                Assert.Equal(g[5] + " a" + g[6], File.ReadAllText(Path.Combine(configDir, g[5], "renamed" + g[6])));

                // Ticking "run once" is no rename.
                DataGridViewCell once = grid.Rows[1].Cells[1];
                grid.CurrentCell = once;
                // Editing another cell of row 1 must copy nothing: the folder still holds only a,
                // b and renamed, with a kept beside its copy.
                grid.BeginEdit(false);
                once.Value = true;
                grid.EndEdit();
                Assert.Equal(new[] { "a", "b", "renamed" }.Select(n => n + g[6]), Directory.GetFiles(Path.Combine(configDir, g[5])).Select(Path.GetFileName).OrderBy(n => n));

                grid.CurrentCell = grid.Rows[1].Cells[g[4]];
                // UPALL moves the current row, b, to the top, ahead of renamed.
                MoveButton(grid, "UPALL");
                Assert.Equal(new[] { "b", "renamed" }.Select(n => n + g[6]), Rows(grid).Select(r => (string)r.Cells[g[4]].Value));
            }
            // The script Save writes both grids in their new order.
            Click(form, "buttonScriptSave_Click");
        });

        foreach (string[] g in FileGrids)
        {
            Assert.Equal(new[] { "b", "renamed" }.Select(n => n + g[6]), Saved(configDir).Elements(g[5]).Select(e => (string)e.Element("File")));
            // After the save, a, listed by no configuration any more, is removed from the folder,
            // leaving b and renamed.
            Assert.Equal(new[] { "b", "renamed" }.Select(n => n + g[6]), Directory.GetFiles(Path.Combine(configDir, g[5])).Select(Path.GetFileName).OrderBy(n => n));
        }
    }

    // ---------------------------------------------------------------------------------------------
    // File types: the application list comes from this machine's registry.

    [Fact]
    public void FileTypes_OfferTheApplicationsThisMachineRegistersForTheExtension_AndSave()
    {
        // A random extension under the Explorer FileExts key, with one ProgId in OpenWithProgids.
        // That is the name the asserts below expect among the Application items.
        string ext = "brt" + Guid.NewGuid().ToString("N").Substring(0, 8);
        string key = @"Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts\." + ext;
        string configDir = NewConfig("<root><Settings containerId=\"7\"/></root>");
        // Noted before anything is created under the key.
        List<string> created = MissingKeys(key);
        try
        {
            using (RegistryKey progIds = Registry.CurrentUser.CreateSubKey(key + @"\OpenWithProgids"))
                progIds.SetValue("BrineRioTest.Document", "");

            // The new row's empty cells raise no error box while its application list is made.
            Assert.Empty(OnConsole(configDir, form =>
            {
                DataGridView grid = Grid(form, "dataGridViewFiletype");
                Control<TabControl>(form, "tabConsole").SelectedTab = Control<TabPage>(form, "tabFiletype");
                Click(form, "buttonFiletypeAdd_Click");
                // Typing the extension and ending the edit builds the row's Application item list.
                TypeInto(LastRow(grid).Cells["ColumnFiletypeExtension"], ext);

                var application = (DataGridViewComboBoxCell)LastRow(grid).Cells["ColumnFiletypeApplication"];
                Assert.Contains("BrineRioTest.Document", application.Items.Cast<object>());
                application.Value = "BrineRioTest.Document";
                Click(form, "buttonFiletypeSave_Click");
            }));
        }
        finally
        {
            // The test key goes whatever the outcome; DeleteIfEmpty then clears parents the test
            // created.
            Registry.CurrentUser.DeleteSubKeyTree(key, false);
            DeleteIfEmpty(created);
        }

        // A single Filetype element with the extension, the chosen application and the Enable flag
        // a new row starts with.
        XElement saved = Saved(configDir).Elements("Filetype").Single();
        Assert.Equal(ext, (string)saved.Element("Extension"));
        Assert.Equal("BrineRioTest.Document", (string)saved.Element("Application"));
        Assert.Equal("True", (string)saved.Element("Enable"));
        OnConsole(configDir, form =>
        {
            // Reopening shows the saved application in the combo cell and the row still enabled.
            DataGridViewRow row = Rows(Grid(form, "dataGridViewFiletype")).Single();
            Assert.Equal("BrineRioTest.Document", row.Cells["ColumnFiletypeApplication"].Value);
            Assert.Equal(true, row.Cells["columnEnable"].Value);
        });
    }

    // ---------------------------------------------------------------------------------------------
    // Files to distribute (Config\Files) and the orphan-file cleanup after a save.

    static string FilesRow(string file) { return "<Files><ID>0</ID><Enable>True</Enable><File>" + file + "</File></Files>"; }

    [Fact]
    public void FilesToDistribute_AddRefreshDeleteSave_CleanupKeepsOnlyListedFiles()
    {
        // shared.txt is listed by both configurations, own.txt only by 7, and stray.txt by none.
        string configDir = NewConfig("<root><Settings containerId=\"0\">" + FilesRow("shared.txt") + "</Settings>"
            + "<Settings containerId=\"7\">" + FilesRow("shared.txt") + FilesRow("own.txt") + "</Settings></root>");
        foreach (string name in new[] { "shared.txt", "own.txt", "stray.txt" }) PutFile(configDir, "Files", name);
        string source = TestFolders.New();
        File.WriteAllText(Path.Combine(source, "new.txt"), "new");

        OnConsole(configDir, form =>
        {
            DataGridView grid = Grid(form, "dataGridViewFiles");
            // Refresh reloads from settings.cfg, so the unsaved unticked enable comes back ticked.
            Rows(grid)[0].Cells["columnEnable"].Value = false;
            Click(form, "buttonRefreshFiles_Click");
            Assert.Equal(new object[] { true, true }, Rows(grid).Select(r => r.Cells["columnEnable"].Value));

            ChooseFile(Path.Combine(source, "new.txt"));
            Click(form, "buttonAddFiles_Click");
            // Add copies the chosen file into Config\Files and appends its row.
            Assert.Equal("new", File.ReadAllText(Path.Combine(configDir, "Files", "new.txt")));
            Assert.Equal(new[] { "shared.txt", "own.txt", "new.txt" }, Rows(grid).Select(r => (string)r.Cells["columnRegFilesFilename"].Value));

            // The shared and own rows are ticked in the select column, deleted and saved.
            Rows(grid)[0].Cells["dgvCheckBox"].Value = true;
            Rows(grid)[1].Cells["dgvCheckBox"].Value = true;
            Click(form, "buttonDeleteFiles_Click");
            Click(form, "buttonSaveFiles_Click");
        });

        Assert.Equal(new[] { "new.txt" }, Saved(configDir).Elements("Files").Select(e => (string)e.Element("File")));
        // The cleanup removes own.txt, no longer listed, and stray.txt, never listed, but keeps
        // shared.txt, which configuration 0 still lists.
        Assert.Equal(new[] { "new.txt", "shared.txt" }, Directory.GetFiles(Path.Combine(configDir, "Files")).Select(Path.GetFileName).OrderBy(n => n));
    }

    // ---------------------------------------------------------------------------------------------
    // Registry defaults: the catalogue in the grid, saved as <RegistryDefaults>, the set the logon
    // service applies.

    // This machine belongs to configuration 7, for the readers that pick the node by machine.
    static void AssignThisMachineTo7(string configDir)
    {
        // This machine's host name and IP, so a reader matching the agent by either finds
        // container 7.
        File.WriteAllText(Path.Combine(configDir, "agents.cfg"), "<root><Agent><AgentName>pc</AgentName><AgentFqdn>" + Dns.GetHostName() + "</AgentFqdn><AgentIp>"
            + TCPSync.GetLocalIPAddress() + "</AgentIp><ContainerId>7</ContainerId></Agent></root>");
    }

    static ConfigSettings ReadLikeTheServices(string configDir)
    {
        ConfigSettings cfg;
        string logs = Path.Combine(Path.GetDirectoryName(configDir), "Logs");
        // The reader returns true on success and hands the parsed configuration out through cfg.
        Assert.True(XMLConfigReader.ReadXMLconfig("BrineRio", "1.0", logs, "reader.log", new LogWriter("", logs, "reader.log", "TST"), configDir,
            "settings.cfg", "agents.cfg", "container.cfg", out cfg));
        return cfg;
    }

    [Fact]
    public void RegistryDefaults_HeaderTicksAllRows_SaveWritesEachEntry_TheServicesReadTheSameSet()
    {
        // The first default-on entry, saved as disabled, so the grid must load it unticked.
        string off = RegistryTweakCatalog.All.First(t => t.DefaultEnabled).Id;
        string configDir = NewConfig("<root><Settings containerId=\"7\"><RegistryDefaults><Reg><Id>" + off + "</Id><Enable>False</Enable></Reg></RegistryDefaults></Settings></root>");
        AssignThisMachineTo7(configDir);
        HashSet<string> enabled = null;

        List<string> shown = OnConsole(configDir, form =>
        {
            DataGridView grid = Grid(form, "dataGridViewRegDefaults");
            Func<DataGridViewRow, bool> isOn = r => (bool)ConsoleHarness.Call(form, "IsRegDefaultRowEnabled", r);
            Assert.False(isOn(Rows(grid).Single(r => (string)r.Tag == off)));

            CheckBox header = ConsoleHarness.Field<CheckBox>(form, "RegDefHeaderCheckBox");
            header.Checked = true;
            // Ticking the header box and running its Click handler ticks every row, including the
            // one loaded as disabled.
            ConsoleHarness.Call(form, "RegDefHeaderCheckBox_Click", header, EventArgs.Empty);
            Assert.All(Rows(grid), r => Assert.True(isOn(r)));

            // "...": what the entry writes and what this machine holds.
            ConsoleHarness.Call(form, "dataGridViewRegDefaults_CellContentClick", grid, new DataGridViewCellEventArgs(grid.Columns["columnRegDefDetail"].Index, 0));

            // Row 1 is unticked after the header ticked all, so one entry is saved disabled.
            grid.Rows[1].Cells["columnRegDefEnabled"].Value = false;
            // The ids enabled just before the save, to compare with what the readers load.
            enabled = new HashSet<string>(Rows(grid).Where(isOn).Select(r => (string)r.Tag));
            Click(form, "buttonRegDefSave_Click");
        });

        Assert.Equal(RegistryTweakApplier.ReadCurrentValues(RegistryTweakCatalog.All[0]), shown.Single());
        List<XElement> saved = Saved(configDir).Element("RegistryDefaults").Elements("Reg").ToList();
        // Every catalogue entry is saved, in catalogue order, whether enabled or not.
        Assert.Equal(RegistryTweakCatalog.All.Select(t => t.Id), saved.Select(r => (string)r.Element("Id")));
        Assert.Equal(RegistryTweakCatalog.All.Count - 1, saved.Count(r => (string)r.Element("Enable") == "True"));
        // The services' reader loads the same enabled set the grid showed.
        Assert.Equal(enabled.OrderBy(i => i), ReadLikeTheServices(configDir).enabledRegistryDefaultIds().OrderBy(i => i));
        OnConsole(configDir, form =>
        {
            Assert.Equal(enabled.OrderBy(i => i), Rows(Grid(form, "dataGridViewRegDefaults"))
                .Where(r => (bool)ConsoleHarness.Call(form, "IsRegDefaultRowEnabled", r)).Select(r => (string)r.Tag).OrderBy(i => i));
        });
    }

    // ---------------------------------------------------------------------------------------------
    // General settings.

    [Fact]
    public void GeneralSettings_SaveKeepsABackupFirst_ADebugChangeRestartsTheServicesAndTheSaveCompletes()
    {
        // Settings for 7 with only a log history of 10 days, so the backup can be compared with
        // this text.
        string before = "<root><Settings containerId=\"7\"><LogsHistory><Days>10</Days></LogsHistory></Settings></root>";
        string configDir = NewConfig(before);
        OnConsole(configDir, form =>
        {
            // The theme list is loaded into comboBoxTheme before its text is set to Dark.
            ThemeModeWinForms.LoadThemeToWinForm(ConsoleHarness.Field<LogWriter>(null, "LogWriter"), "", Control<ComboBox>(form, "comboBoxTheme"), form);
            Assert.Equal(10, Control<NumericUpDown>(form, "numericUpDownLogs").Value);

            Control<CheckBox>(form, "checkBoxMapDriveDisconnect").Checked = true;
            Control<CheckBox>(form, "checkBoxRunForAdmin").Checked = true;
            Control<CheckBox>(form, "checkBoxFirstLogon").Checked = true;
            Control<TextBox>(form, "textBoxFirstLoginMsg").Text = "Welcome";
            Control<TextBox>(form, "textBoxPwdRem").Text = "Change your password";
            Control<NumericUpDown>(form, "numericUpDownPwdRem").Value = 7;
            Control<CheckBox>(form, "checkBoxDefPrtEnable").Checked = true;
            Control<NumericUpDown>(form, "numericUpDownPrintDelay").Value = 12;
            Control<NumericUpDown>(form, "numericUpDownLogs").Value = 45;
            Control<TextBox>(form, "pathStartMenuTextBox").Text = @"C:\ProgramData\Menu";
            // Only full-verbose debug is ticked. The save still turns on debug logon too, as the
            // saved DebugLogon element and the reloaded checkbox show.
            Control<CheckBox>(form, "checkBoxDebugFullVerb").Checked = true;
            Control<ComboBox>(form, "comboBoxTheme").Text = "Dark";

            // Both statics being true after the save means the services' restart ran through to
            // the end.
            Click(form, "buttonSaveSettings_Click");

            // The restart went through ProfilerServicesSetup (no service manager here) and the
            // flags now stand for the saved values.
            Assert.True(ConsoleHarness.Field<bool>(null, "_debugLogon"));
            Assert.True(ConsoleHarness.Field<bool>(null, "_debugFullVerbose"));
        });

        // The backup holds the file as it was before the save, so it was written before the new
        // settings.
        Assert.Equal(before, File.ReadAllText(Path.Combine(configDir, "settings.cfg.BAK")));
        XElement saved = Saved(configDir);
        Assert.Equal("True", (string)saved.Element("DebugLogon").Element("Enable"));
        Assert.Equal("Dark", (string)saved.Element("Theme").Element("Value"));

        // Reopening shows every value just saved, including debug logon, which was not ticked by
        // hand.
        OnConsole(configDir, form =>
        {
            Assert.True(Control<CheckBox>(form, "checkBoxMapDriveDisconnect").Checked);
            Assert.True(Control<CheckBox>(form, "checkBoxRunForAdmin").Checked);
            Assert.True(Control<CheckBox>(form, "checkBoxFirstLogon").Checked);
            Assert.Equal("Welcome", Control<TextBox>(form, "textBoxFirstLoginMsg").Text);
            Assert.Equal("Change your password", Control<TextBox>(form, "textBoxPwdRem").Text);
            Assert.Equal(7, Control<NumericUpDown>(form, "numericUpDownPwdRem").Value);
            Assert.True(Control<CheckBox>(form, "checkBoxDefPrtEnable").Checked);
            Assert.Equal(12, Control<NumericUpDown>(form, "numericUpDownPrintDelay").Value);
            Assert.Equal(45, Control<NumericUpDown>(form, "numericUpDownLogs").Value);
            Assert.Equal(@"C:\ProgramData\Menu", Control<TextBox>(form, "pathStartMenuTextBox").Text);
            Assert.True(Control<CheckBox>(form, "checkBoxDebugLogon").Checked);
            Assert.True(Control<CheckBox>(form, "checkBoxDebugFullVerb").Checked);
            Assert.Equal("Dark", Control<ComboBox>(form, "comboBoxTheme").Text);
        });
    }

    [Fact]
    public void GeneralSettings_AConfigurationWithoutReadableValuesShowsTheDefaultsNotThePreviousConfigurations()
    {
        // Configuration 0 has readable values; 7 has an unreadable day count and no print
        // settings.
        string configDir = NewConfig("<root><Settings containerId=\"0\"><LogsHistory><Days>7</Days></LogsHistory><PrintSettings><Delay>12</Delay><Enable>true</Enable></PrintSettings></Settings>"
            + "<Settings containerId=\"7\"><LogsHistory><Days>abc</Days></LogsHistory></Settings></root>");
        OnConsole(configDir, form =>
        {
            Combo(form).SelectedIndex = Combo(form).FindStringExact("Default");
            Assert.Equal(7, Control<NumericUpDown>(form, "numericUpDownLogs").Value);
            Combo(form).SelectedIndex = Combo(form).FindStringExact("Sales");
            // Sales shows 30 for the log days and 30 for the print delay, not the values Default
            // left in the controls.
            Assert.Equal(30, Control<NumericUpDown>(form, "numericUpDownLogs").Value);
            Assert.Equal(30, Control<NumericUpDown>(form, "numericUpDownPrintDelay").Value);

            // Nor does a configuration without a block of its own.
            File.WriteAllText(Path.Combine(configDir, "settings.cfg"), "<root><Settings containerId=\"0\"><LogsHistory><Days>7</Days></LogsHistory></Settings></root>");
            Combo(form).SelectedIndex = Combo(form).FindStringExact("Default");
            Assert.Equal(7, Control<NumericUpDown>(form, "numericUpDownLogs").Value);
            Combo(form).SelectedIndex = Combo(form).FindStringExact("Sales");
            Assert.Equal(30, Control<NumericUpDown>(form, "numericUpDownLogs").Value);
        });
    }

    // ---------------------------------------------------------------------------------------------
    // A save refused: an invalid cell (ConfigGridsAreValidForSave), an empty required cell.

    [Fact]
    public void Save_WithAnInvalidOrAnEmptyRequiredCell_IsRefusedSayingWhichAndWritesNothing()
    {
        string before = "<root><Settings containerId=\"7\"/></root>";
        string configDir = NewConfig(before);
        List<string> shown = OnConsole(configDir, form =>
        {
            DataGridView grid = Grid(form, "dataGridViewPrinters");
            Click(form, "buttonPrtAdd_Click");

            DataGridViewCell printer = LastRow(grid).Cells["ColumnPrtPrinter"];
            // Text that is no printer path makes the cell invalid.
            printer.Value = "laser on the second floor";
            Click(form, "buttonPrtSave_Click");
            // The refused save focuses the invalid cell and sets its error text.
            Assert.Same(printer, grid.CurrentCell);
            Assert.NotEmpty(printer.ErrorText);

            printer.Value = "";
            Click(form, "buttonPrtSave_Click");
            // An empty required cell is refused through the status label, with the printers tab
            // brought to the front.
            Assert.Equal("There is an empty value, cannot save data", Control<Label>(form, "labelStatusPrinters").Text);
            Assert.Same(Control<TabPage>(form, "tabPrinters"), Control<TabControl>(form, "tabConsole").SelectedTab);
        });

        // Only the invalid-cell refusal shows a box; its text names the grid and the column at
        // fault.
        Assert.Single(shown);
        Assert.StartsWith("The configuration has NOT been saved.", shown[0]);
        Assert.Contains("Network printers - Network printer", shown[0]);
        // Neither refusal writes settings.cfg or a backup.
        Assert.Equal(before, File.ReadAllText(Path.Combine(configDir, "settings.cfg")));
        Assert.False(File.Exists(Path.Combine(configDir, "settings.cfg.BAK")));
    }

    // ---------------------------------------------------------------------------------------------
    // What the console saves is what the logon side reads.

    static string OdbcRow(string dsn, bool enable)
    {
        // The DSN's .reg text with CRLF line ends, XML-escaped into CnnString.
        string text = "Windows Registry Editor Version 5.00\r\n\r\n[HKEY_CURRENT_USER\\SOFTWARE\\ODBC\\ODBC.INI\\" + dsn + "]\r\n\"Driver\"=\"SQLite3\"\r\n";
        return "<ODBC><DSN>" + dsn + "</DSN><Driver>SQLite3</Driver><Platform>x64</Platform><CnnString>" + System.Security.SecurityElement.Escape(text)
            + "</CnnString><Group>Sales</Group><NotUserGroup>False</NotUserGroup><Enable>" + enable + "</Enable></ODBC>";
    }

    // Per grid: Add handler, the cell that names the row, its three values, more cells to fill in.
    static readonly object[][] TypedGrids = {
        new object[] { "dataGridViewPrinters", "buttonPrtAdd_Click", "ColumnPrtPrinter", new[] { @"\\srv\p1", @"\\srv\p2", @"\\srv\p3" }, new Dictionary<string, object>() },
        new object[] { "dataGridViewMapping", "buttonMapAdd_Click", "ColumnMapLetter", new[] { "H", "I", "J" }, new Dictionary<string, object> { { "ColumnMapName", "Home" }, { "ColumnMapPath", @"\\srv\home" } } },
        new object[] { "dataGridViewDrvSet", "buttonDrvSetAdd_Click", "columnDrvSetLetter", new[] { "C", "D", "E" }, new Dictionary<string, object> { { "columnDrvSetVisible", false } } },
        new object[] { "dataGridViewDrvSubst", "buttonDrvSubstAdd_Click", "columnDrvSubstLetter", new[] { "S", "T", "U" }, new Dictionary<string, object> { { "columnDrvSubstPath", @"C:\Data" } } },
        new object[] { "dataGridViewFiletype", "buttonFiletypeAdd_Click", "ColumnFiletypeExtension", new[] { "pdf", "txt", "csv" }, new Dictionary<string, object> { { "ColumnFiletypeApplication", "AcroExch.Document" } } },
    };

    [Fact]
    public void RoundTrip_TheConsolesSaveIsReadBackByReadXmlFile_TheConfigReader_AndTheLogonAgent()
    {
        // Registry, script and ODBC rows, the second of each kind disabled, with the files the
        // registry and script rows name.
        string configDir = NewConfig("<root><Settings containerId=\"7\">" + RegRow("a.reg") + RegRow("b.reg").Replace("<Enable>True", "<Enable>False")
            + ScriptRow("a.cmd") + ScriptRow("b.cmd").Replace("<Enable>True", "<Enable>False") + OdbcRow("dsn1", true) + OdbcRow("dsn2", false) + "</Settings></root>");
        AssignThisMachineTo7(configDir);
        foreach (string name in new[] { "a.reg", "b.reg" }) PutFile(configDir, "Registry", name);
        foreach (string name in new[] { "a.cmd", "b.cmd" }) PutFile(configDir, "Script", name);

        // Each grid: a row for Sales, the same disabled, one for everyone but Sales.
        OnConsole(configDir, form =>
        {
            foreach (object[] g in TypedGrids)
            {
                DataGridView grid = Grid(form, (string)g[0]);
                // Three rows per grid, each named by its next value and filled with the extra
                // cells.
                foreach (string key in (string[])g[3])
                {
                    Click(form, (string)g[1]);
                    DataGridViewRow row = LastRow(grid);
                    row.Cells[(string)g[2]].Value = key;
                    foreach (var cell in (Dictionary<string, object>)g[4]) row.Cells[cell.Key].Value = cell.Value;
                    // The user/group columns are found by header text because their names differ
                    // from grid to grid.
                    row.Cells[grid.Columns.Cast<DataGridViewColumn>().Single(c => c.HeaderText == "User/Group").Index].Value = "Sales";
                }
                // Row 1 is disabled; row 2 applies to everyone except Sales.
                Rows(grid)[1].Cells["columnEnable"].Value = false;
                Rows(grid)[2].Cells[grid.Columns.Cast<DataGridViewColumn>().Single(c => c.HeaderText == "Not User/Group").Index].Value = true;
            }
            // The general Save writes every grid of the configuration in one go.
            Click(form, "buttonSave_Click");
        });

        // The console's own reader.
        OnConsole(configDir, form =>
        {
            foreach (object[] g in TypedGrids)
            {
                DataGridView grid = Grid(form, (string)g[0]);
                // The console's own reader returns the rows in order with both flags as typed.
                Assert.Equal((string[])g[3], Rows(grid).Select(r => r.Cells[(string)g[2]].Value));
                Assert.Equal(new[] { true, false, true }, Rows(grid).Select(r => Convert.ToBoolean(r.Cells["columnEnable"].Value)));
                Assert.Equal(new[] { false, false, true }, Rows(grid).Select(r => Convert.ToBoolean(r.Cells[grid.Columns.Cast<DataGridViewColumn>().Single(c => c.HeaderText == "Not User/Group").Index].Value)));
            }
            // Rows loaded from the file keep their enable flags through the save.
            Assert.Equal(new[] { true, false }, Rows(Grid(form, "dataGridViewReg")).Select(r => (bool)r.Cells["columnEnable"].Value));
            Assert.Equal(new[] { true, false }, Rows(Grid(form, "dataGridViewScript")).Select(r => (bool)r.Cells["columnEnable"].Value));
            Assert.Equal(new[] { true, false }, Rows(Grid(form, "dataGridViewODBC")).Select(r => (bool)r.Cells["columnEnable"].Value));
        });

        // The services' reader (XMLConfigReader): every entry, with its flags.
        ConfigSettings cfg = ReadLikeTheServices(configDir);
        List<Objects.MyPrinters> printers = cfg.printers.Cast<Objects.MyPrinters>().ToList();
        Assert.Equal(new[] { @"\\srv\p1", @"\\srv\p2", @"\\srv\p3" }, printers.Select(p => p.Path));
        Assert.Equal(new[] { true, false, true }, printers.Select(p => p.Enable));
        Assert.Equal(new[] { false, false, true }, printers.Select(p => p.Not));
        Assert.All(printers, p => Assert.Equal("Sales", p.Group));
        Assert.Equal(new[] { true, false, true }, cfg.mapping.Cast<Objects.MyMapping>().Select(m => m.Enable));
        // All three drives were saved with Visible false, the extra cell each row set.
        Assert.Equal(new[] { false, false, false }, cfg.drives.Cast<Objects.MyDrive>().Select(d => d.Visible));
        Assert.Equal(new[] { true, false, true }, cfg.drives.Cast<Objects.MyDrive>().Select(d => d.Enable));
        Assert.Equal(new[] { true, false, true }, cfg.subst.Cast<Objects.MySubst>().Select(d => d.Enable));
        Assert.Equal(new[] { true, false, true }, cfg.fileType.Cast<Objects.MyFiletype>().Select(f => f.Enable));
        Assert.Equal(new[] { true, false }, cfg.registry.Cast<Objects.MyRegistry>().Select(r => r.Enable));
        Assert.Equal(new[] { true, false }, cfg.odbc.Cast<Objects.MyODBC>().Select(o => o.Enable));

        // The logon agent's user configuration for alice, of Sales: the enabled rows for Sales only.
        string agentDir = TestFolders.New();
        LogWriter log = new LogWriter("", Path.Combine(agentDir, "Logs"), "agent.log", "TST");
        Utility util = new Utility("BrineRio", "1.0", configDir, Path.Combine(agentDir, "Logs"), "agent.log", log);
        // The user's groups include Sales, which decides which rows are theirs.
        util.groupList = new List<string> { "alice", "Sales" };
        LogonProfiler.LogWriter = log;
        LogonProfiler.configDirectory = configDir;
        LogonProfiler.userCfg = new ConfigSettings();
        LogonProfiler.currentSession = new SessionInfo { UserName = "alice", SessionID = 2, TmpPath = Path.Combine(agentDir, "Temp") };
        typeof(LogonProfiler).GetField("util", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, util);
        // createUserCfg builds the user's configuration for session 2 and group Sales into
        // LogonProfiler.userCfg, returning true on success.
        Assert.True((bool)typeof(LogonProfiler).GetMethod("createUserCfg", BindingFlags.Public | BindingFlags.Static).Invoke(null, new object[] { 2, "Sales" }));

        ConfigSettings user = LogonProfiler.userCfg;
        // Only the first row of each grid reaches the user: row 1 is disabled and row 2 excludes
        // Sales. The disabled script b and dsn2 drop out as well.
        Assert.Equal(new[] { @"\\srv\p1" }, user.printers.Cast<Objects.MyPrinters>().Select(p => p.Path));
        Assert.Equal(new[] { "H" }, user.mapping.Cast<Objects.MyMapping>().Select(m => m.Letter));
        Assert.Equal(new[] { "C" }, user.drives.Cast<Objects.MyDrive>().Select(d => d.letter));
        Assert.Equal(new[] { "S" }, user.subst.Cast<Objects.MySubst>().Select(d => d.Letter));
        Assert.Equal(new[] { "pdf" }, user.fileType.Cast<Objects.MyFiletype>().Select(f => f.Extension));
        Assert.Equal(new[] { "a.cmd" }, user.script.Cast<Objects.MyScripts>().Select(f => f.File));
        Assert.Equal(new[] { "dsn1" }, user.odbc.Cast<Objects.MyODBC>().Select(o => o.Dsn));
        // Unlike the other lists, both registry rows reach the user, each carrying its Enable
        // flag.
        Assert.Equal(new[] { true, false }, user.registry.Cast<Objects.MyRegistry>().Select(r => r.Enable));
    }
}
