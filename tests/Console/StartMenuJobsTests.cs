/*
 * Drives each job of the console's Start menu tab on a worker thread and checks the menu.cfg it
 * leaves behind. The worker runs in Dialogs.Run, while the test thread answers every dialog the
 * job opens. MenuForm builds a fresh Config folder with two configurations, an agents.cfg that
 * gives this host configuration 3, and a menu.cfg holding Calc in 0 and Sheet and Mail in 3. It
 * then sets the form's static and private parts by reflection, calling LoadMenu and InitContainer
 * last. Helpers raise protected control handlers directly and fill dialog fields by reflection.
 * Saved parses menu.cfg back so the tests can compare entries of one configuration.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using Xunit;

// The jobs of the console's "Start menu" tab, each from the control the Designer wires to the
// menu.cfg written for the selected configuration and read back.
[Collection("Console")]
public class StartMenuJobsTests
{
    /// <summary>
    /// The expected ID 7 is one above the highest id seeded in menu.cfg (1, 4, 6). The oversized
    /// ICO_7.ICO is a leftover for the same id, so the size check shows the save replaced it.
    /// </summary>
    [Fact]
    public void NewApplication_FormAppFieldsAndIconReachMenuCfgOfTheSelectedConfigurationAndTheServer()
    {
        string configDir = null;
        FormConsole form = null;
        // A replication server from the lock tests, disposed when the test ends; its port goes
        // into the static serverPortInt so the save's push reaches it.
        using var server = new ConfigurationsLockTests.ReplicationServer();
        Dialogs.Run(() =>
        {
            // The server address is set before MenuForm builds the form.
            ConsoleHarness.SetStatic("serverIp", "127.0.0.1");
            ConsoleHarness.SetStatic("serverPortInt", server.Port);
            form = MenuForm(out configDir);
            File.WriteAllBytes(Path.Combine(configDir, "writer.ico"), Garnelix.Properties.Resources.ico_default_48);
            // A larger icon left from an earlier application of the same id.
            Directory.CreateDirectory(Path.Combine(configDir, "Icons"));
            // 1 << 20 is 1,048,576 zero bytes, far above the 48-pixel default icon written just
            // before.
            File.WriteAllBytes(Path.Combine(configDir, "Icons", "ICO_7.ICO"), new byte[1 << 20]);
            // Selecting Office before New is what gives the new application the MenuPath "Office".
            Tree(form).SelectedNode = Node(form, "Office");
            Wired(form, "buttonMenuNewApp");
            Wired(form, "buttonSave");
        }, dialog =>
        {
            Set(dialog, "textBoxAppName", "Writer");
            Set(dialog, "textBoxAppCmd", "C:\\Apps\\writer.exe");
            Set(dialog, "textBoxAppDir", "C:\\Apps");
            Set(dialog, "textBoxAppParam", "-new");
            Set(dialog, "textBoxAppPermission", "S-1-5-32-545");
            Check(dialog, "checkBoxAppDskShortcut");
            Check(dialog, "checkBoxDskOnce");
            // The icon picked in IconPickerDialog: the first icon of an .ico file.
            IconPickerDialog picker = (IconPickerDialog)typeof(FormApp).GetField("iconPickerDialog", ConsoleHarness.Member).GetValue(dialog);
            picker.FileName = Path.Combine(configDir, "writer.ico");
            Click(dialog, "buttonAppIconBrowse");
            Click(dialog, "buttonAppOk");
        });

        // Configuration 3 is the one agents.cfg assigns to this host's name, so the new entry
        // lands there.
        XElement writer = Saved(configDir, 3).Single(a => (string)a.Element("Name") == "Writer");
        Assert.Equal(new[] { "Office", "7", "C:\\Apps\\writer.exe", "C:\\Apps", "-new", "True", "True", "S-1-5-32-545" },
            new[] { "MenuPath", "ID", "CommandLine", "WorkingDir", "Parameters", "DskShortcut", "DskShortcutOnce", "Permission" }.Select(f => (string)writer.Element(f)));
        // The leftover icon must have been overwritten with the smaller picked icon.
        Assert.True(new FileInfo(Path.Combine(configDir, "Icons", "ICO_7.ICO")).Length < 1 << 20);
        // The save's push carries the icon to the server, from which the farm machines take it.
        Assert.True(SpinWait.SpinUntil(() => File.Exists(Path.Combine(server.ConfigDir, "Icons", "ICO_7.ICO")), 15000));
        // Configuration 0 still holds only Calc: the save touched only the selected configuration.
        Assert.Single(Saved(configDir, 0));
        // After the save, the reloaded tree places Writer under the Office folder.
        Assert.Equal("Office", Node(form, "Writer").Parent.Text);
    }

    [Fact]
    public void NewFolder_HoldsTheApplicationPutInItAndAnEmptyNameMakesNone()
    {
        string configDir = null;
        FormConsole form = null;
        // Indexes the names array, so each FormTextBox answer takes the next name: "Tools", then
        // "", then "  ".
        int folderDialogs = 0;
        List<string> folders = null;
        Dialogs.Run(() =>
        {
            form = MenuForm(out configDir);
            Wired(form, "buttonMenuNewFolder");
            // Each of the three clicks opens one FormTextBox, answered in the order above.
            Wired(form, "buttonMenuNewFolder");
            Wired(form, "buttonMenuNewFolder");
            // Snapshot of the top-level folders, taken before the application is added. Only
            // Office (from Sheet's MenuPath) and Tools are expected, so neither the empty nor the
            // blank name made a folder.
            folders = ConsoleHarness.Field<TreeNode>(null, "docNode").Nodes.Cast<TreeNode>().Where(n => !((AppModel)n.Tag).isApp).Select(n => n.Text).ToList();
            Tree(form).SelectedNode = Node(form, "Tools");
            Wired(form, "buttonMenuNewApp");
            Wired(form, "buttonSave");
        }, dialog =>
        {
            // Only the New application dialog reaches the else branch here.
            if (dialog is FormTextBox)
            {
                // The second folder is confirmed with an empty name, the third with a blank one.
                Set(dialog, "textBoxName", new[] { "Tools", "", "  " }[folderDialogs++]);
                Click(dialog, "buttonOk");
            }
            else
            {
                Set(dialog, "textBoxAppName", "Zip");
                Set(dialog, "textBoxAppCmd", "C:\\Apps\\zip.exe");
                Click(dialog, "buttonAppOk");
            }
        });

        // Tools was selected when New was clicked, so Zip is saved with that MenuPath.
        Assert.Equal("Tools", (string)Saved(configDir, 3).Single(a => (string)a.Element("Name") == "Zip").Element("MenuPath"));
        Assert.Equal(new[] { "Office", "Tools" }, folders);
    }

    [Fact]
    public void EditAndRename_ButtonDoubleClickAndContextMenuReachMenuCfg()
    {
        string configDir = null;
        FormConsole form = null;
        System.Drawing.Image mailIcon = null, cancelledIcon = null;
        // One answer per dialog, dequeued in the order the job opens them, so changing the job's
        // steps means reordering this queue.
        var answers = new Queue<Action<Form>>(new Action<Form>[] {
            d => {                                                                            // double-click on Mail, a new icon, Cancel
                ((IconPickerDialog)typeof(FormApp).GetField("iconPickerDialog", ConsoleHarness.Member).GetValue(d)).FileName = Path.Combine(configDir, "mail.ico");
                Click(d, "buttonAppIconBrowse"); Click(d, "buttonAppCancel"); },
            d => { Set(d, "textBoxAppParam", "-button"); Click(d, "buttonAppOk"); },         // Edit button on Sheet
            d => { Set(d, "textBoxName", "Work"); Click(d, "buttonOk"); },                  // Edit button on Office
            d => { Set(d, "textBoxAppName", "Post"); Click(d, "buttonAppOk"); },           // double-click on Mail
            d => { Set(d, "textBoxAppDir", "C:\\Menu"); Click(d, "buttonAppOk"); },         // context menu Edit on Sheet
            d => { Set(d, "textBoxName", "Desk"); Click(d, "buttonOk"); },                  // context menu Rename on Work
        });
        Dialogs.Run(() =>
        {
            form = MenuForm(out configDir);
            // Showing the form gives the nodes real Bounds, which Mouse and ContextMenu use as
            // click points.
            form.Show();
            File.WriteAllBytes(Path.Combine(configDir, "mail.ico"), Garnelix.Properties.Resources.ico_default_48);
            // The node's image reference is kept so Assert.Same can show that Cancel left it
            // unchanged even though a new icon was picked.
            mailIcon = ((AppModel)Node(form, "Mail").Tag).Img;
            Mouse(form, "OnNodeMouseDoubleClick", Node(form, "Mail"), MouseButtons.Left);
            cancelledIcon = ((AppModel)Node(form, "Mail").Tag).Img;
            Tree(form).SelectedNode = Node(form, "Sheet");
            Wired(form, "buttonMenuEdit");
            Tree(form).SelectedNode = Node(form, "Office");
            // Office becomes Work here and Desk later, so Sheet's saved MenuPath is expected to be
            // Desk.
            Wired(form, "buttonMenuEdit");
            Mouse(form, "OnNodeMouseDoubleClick", Node(form, "Mail"), MouseButtons.Left);
            // Goes through the right-click context menu rather than the toolbar button.
            ContextMenu(form, Node(form, "Sheet"), "docMenuApplication", "Edit");
            ContextMenu(form, Node(form, "Work"), "docMenuFolder", "Rename");
            Wired(form, "buttonSave");
            form.Dispose();
        }, dialog => answers.Dequeue()(dialog));

        List<XElement> apps = Saved(configDir, 3);
        XElement sheet = apps.Single(a => (string)a.Element("Name") == "Sheet");
        // Sheet carries the changes from three separate dialogs: the folder renames, the button
        // Edit and the context-menu Edit.
        Assert.Equal(new[] { "Desk", "-button", "C:\\Menu" }, new[] { "MenuPath", "Parameters", "WorkingDir" }.Select(f => (string)sheet.Element(f)));
        // Mail was renamed Post, and no entry appears twice.
        Assert.Equal(new[] { "Post", "Sheet" }, apps.Select(a => (string)a.Element("Name")).OrderBy(n => n));
        Assert.Same(mailIcon, cancelledIcon);
    }

    [Fact]
    public void Delete_ContextMenuRemovesAnApplicationAndRemoveButtonAFolderWithItsApplications()
    {
        string configDir = null;
        FormConsole form = null;
        // The job opens only message boxes here, so answer does nothing and Dialogs records each
        // box's text.
        List<string> boxes = Dialogs.Run(() =>
        {
            form = MenuForm(out configDir);
            form.Show();
            // The application Delete asks once.
            ContextMenu(form, Node(form, "Mail"), "docMenuApplication", "Delete");
            Tree(form).SelectedNode = Node(form, "Office");
            // The folder Remove asks twice, the second time for its contained applications.
            Wired(form, "buttonMenuRemove");
            Wired(form, "buttonSave");
            form.Dispose();
        }, dialog => { });

        Assert.Equal(new[] { "Confirm delete 'Mail' ?", "Confirm delete 'Office' ?", "This also delete all contained applications, are you sure?" }, boxes);
        // Mail was deleted and Office held Sheet, so configuration 3 ends with no entries.
        Assert.Empty(Saved(configDir, 3));
        // Configuration 0 still holds Calc alone.
        Assert.Single(Saved(configDir, 0));
    }

    [Fact]
    public void Clone_CopiesTheSelectedApplicationUnderANewId()
    {
        string configDir = null;
        Dialogs.Run(() =>
        {
            FormConsole form = MenuForm(out configDir);
            Tree(form).SelectedNode = Node(form, "Sheet");
            Wired(form, "buttonMenuClone");
            Wired(form, "buttonSave");
        }, dialog => { });

        // The copy keeps Sheet's folder and command, takes " - Copy" on its name, and gets ID 7,
        // one above the highest seeded id.
        XElement copy = Saved(configDir, 3).Single(a => (string)a.Element("Name") == "Sheet - Copy");
        Assert.Equal(new[] { "Office", "7", "C:\\Apps\\sheet.exe" }, new[] { "MenuPath", "ID", "CommandLine" }.Select(f => (string)copy.Element(f)));
        // The save's reload holds each entry once.
        Assert.Equal(3, FormConsole.appList.Count);
    }

    [Fact]
    public void DragAndDrop_MovesAnApplicationIntoAFolder()
    {
        string configDir = null;
        Dialogs.Run(() =>
        {
            FormConsole form = MenuForm(out configDir);
            form.Show();
            TreeView tree = Tree(form);
            // Drops reach the tree only if AllowDrop is set.
            Assert.True(tree.AllowDrop);
            TreeNode mail = Node(form, "Mail"), sheet = Node(form, "Sheet");
            // The payload is the dragged TreeNode itself.
            DataObject data = new DataObject(mail);
            // The cursor and the event arguments both carry the same screen point, 2 px right of
            // and 1 px below Sheet's top-left corner, so the drop target is Sheet whichever one
            // the handlers read.
            Cursor.Position = tree.PointToScreen(new System.Drawing.Point(sheet.Bounds.Left + 2, sheet.Bounds.Top + 1));
            // Enter offers Move with no effect chosen yet; Over and Drop carry Move, as an
            // accepted drag would.
            Raise(tree, "OnDragEnter", new DragEventArgs(data, 0, Cursor.Position.X, Cursor.Position.Y, DragDropEffects.Move, DragDropEffects.None));
            Raise(tree, "OnDragOver", new DragEventArgs(data, 0, Cursor.Position.X, Cursor.Position.Y, DragDropEffects.Move, DragDropEffects.Move));
            Raise(tree, "OnDragDrop", new DragEventArgs(data, 0, Cursor.Position.X, Cursor.Position.Y, DragDropEffects.Move, DragDropEffects.Move));
            Wired(form, "buttonSave");
            form.Dispose();
        }, dialog => { });

        // Dropping Mail on Sheet moved it into Sheet's folder, Office.
        Assert.Equal("Office", (string)Saved(configDir, 3).Single(a => (string)a.Element("Name") == "Mail").Element("MenuPath"));
    }

    [Fact]
    public void ImportMenuCfg_AddsThePickedApplicationsAfterBackingUpMenuCfg()
    {
        string configDir = null;
        List<string> boxes = Dialogs.Run(() =>
        {
            FormConsole form = MenuForm(out configDir);
            // other.cfg sits one level above the Config folder, where PickFile points. It holds
            // Chess (Games, id 20) and Notes (top level, id 21), and only Chess is ticked for
            // import.
            File.WriteAllText(Path.Combine(configDir, "..", "other.cfg"), "<root><Menu containerId=\"0\">" + App("Games", 20, "Chess", "C:\\Apps\\chess.exe")
                + App("", 21, "Notes", "C:\\Apps\\notes.exe") + "</Menu></root>");
            Wired(form, "buttonMenuImpMenuCfg");
            Wired(form, "buttonSave");
        }, dialog =>
        {
            // The first dialog is the file picker. PickFile returns false for any other dialog,
            // which then gets the import grid.
            if (PickFile(dialog, Path.Combine(ConsoleHarness.Field<string>(null, "configDir"), "..", "other.cfg"))) return;
            PickImported(dialog, "Chess");
        });

        // The single message box reports how many applications were imported.
        Assert.Equal(new[] { "Applications imported: 1" }, boxes);
        XElement chess = Saved(configDir, 3).Single(a => (string)a.Element("Name") == "Chess");
        Assert.Equal(new[] { "Games", "C:\\Apps\\chess.exe" }, new[] { "MenuPath", "CommandLine" }.Select(f => (string)chess.Element(f)));
        Assert.DoesNotContain(Saved(configDir, 3), a => (string)a.Element("Name") == "Notes");
        // menu.cfg.BAK holds the menu as it was before the import, which still lists Sheet.
        Assert.Contains("Sheet", File.ReadAllText(Path.Combine(configDir, "menu.cfg.BAK")));
    }

    [Fact]
    public void ImportMenuFolder_AddsThePickedShortcutsUnderTheirFolder()
    {
        string configDir = null, programs = null;
        List<string> boxes = Dialogs.Run(() =>
        {
            FormConsole form = MenuForm(out configDir);
            // Programs is created beside Config with a Games subfolder, and programs keeps the
            // Programs path.
            programs = Directory.CreateDirectory(Path.Combine(configDir, "..", "Programs", "Games")).Parent.FullName;
            // A shortcut in the Games subfolder and another at the Programs root, to check how
            // each one's MenuPath is derived.
            Shortcut(Path.Combine(programs, "Games", "Chess.lnk"), "C:\\Apps\\chess.exe", "-board");
            Shortcut(Path.Combine(programs, "Notes.lnk"), "C:\\Apps\\notes.exe", "");
            Wired(form, "buttonMenuImpMenuFolder");
            Wired(form, "buttonSave");
        }, dialog =>
        {
            if (PickFolder(dialog, programs)) return;
            PickImported(dialog, "Chess", "Notes");
        });

        Assert.Equal(new[] { "Applications imported: 2" }, boxes);
        List<XElement> apps = Saved(configDir, 3);
        XElement chess = apps.Single(a => (string)a.Element("Name") == "Chess");
        Assert.Equal(new[] { "Games", "C:\\Apps\\chess.exe", "-board" }, new[] { "MenuPath", "CommandLine", "Parameters" }.Select(f => (string)chess.Element(f)));
        // The shortcut at the root is saved with an empty MenuPath, while Chess takes its
        // subfolder's name.
        Assert.Equal("", (string)apps.Single(a => (string)a.Element("Name") == "Notes").Element("MenuPath"));
        // Sheet, Mail, Chess and Notes each end with their own ID.
        Assert.Equal(4, apps.Select(a => (string)a.Element("ID")).Distinct().Count());
        Assert.True(File.Exists(Path.Combine(configDir, "menu.cfg.BAK")));
    }

    [Fact]
    public void TreeListSwitch_InlineRenameAndBulkEditsReachMenuCfg()
    {
        string configDir = null;
        Dialogs.Run(() =>
        {
            FormConsole form = MenuForm(out configDir);
            form.Show();
            // ConfiguraEConvertiVista is called on the tree before btnSwitch is clicked, after
            // which the list view lv is expected to be visible.
            ConsoleHarness.Call(form, "ConfiguraEConvertiVista", Tree(form));
            typeof(Control).GetMethod("OnClick", ConsoleHarness.Member).Invoke(ConsoleHarness.Field<Button>(form, "btnSwitch"), new object[] { EventArgs.Empty });
            ListView lv = ConsoleHarness.Field<ListView>(form, "lv");
            Assert.True(lv.Visible);
            // Rows are found by the text of sub-item 2, the column that the inline rename edits.
            ListViewItem mail = lv.Items.Cast<ListViewItem>().Single(i => i.SubItems[2].Text == "Mail");
            ListViewItem sheet = lv.Items.Cast<ListViewItem>().Single(i => i.SubItems[2].Text == "Sheet");

            // Inline rename: double-click the name, type, Enter.
            ListClick(lv, "OnMouseDoubleClick", mail, 2);
            TextBox editor = ConsoleHarness.Field<TextBox>(form, "txtEditFlottante");
            editor.Text = "Post";
            Raise(editor, "OnKeyDown", new KeyEventArgs(Keys.Enter));

            // Bulk edits: mark both rows, then Enabled and the permission on one of them.
            ListClick(lv, "OnMouseClick", mail, 1);
            ListClick(lv, "OnMouseClick", sheet, 1);
            // Mail and Sheet are both seeded with Enable True and Permission S-1-5-32-545. After
            // these clicks on Mail's row alone, both are expected to read False and S-1-5-32-544.
            ListClick(lv, "OnMouseClick", mail, 3);
            // This click opens AdSearchForm, which the answer delegate fills with Administrators.
            ListClick(lv, "OnMouseClick", mail, 5);
            Wired(form, "buttonSave");
            form.Dispose();
        }, dialog => PickGroup(dialog, "Administrators"));

        List<XElement> apps = Saved(configDir, 3);
        Assert.Equal(new[] { "Post", "Sheet" }, apps.Select(a => (string)a.Element("Name")).OrderBy(n => n));
        Assert.All(apps, a => Assert.Equal(new[] { "False", "S-1-5-32-544" }, new[] { (string)a.Element("Enable"), (string)a.Element("Permission") }));
    }

    [Fact]
    public void Save_AnInvalidItemShowsTheCodesMessageAndWritesNothingAValidOneIsReadBackByLoadMenu()
    {
        string configDir = null, status = null, before = null;
        // The first command is wrapped in double quotes, which the save rejects. The second is a
        // plain path, which it accepts.
        var commands = new Queue<string>(new[] { "\"C:\\Apps\\sheet.exe\"", "C:\\Apps\\sheet2.exe" });
        Dialogs.Run(() =>
        {
            FormConsole form = MenuForm(out configDir);
            before = File.ReadAllText(Path.Combine(configDir, "menu.cfg"));
            Tree(form).SelectedNode = Node(form, "Sheet");
            Wired(form, "buttonMenuEdit");
            Wired(form, "buttonSave");
            // The status text is read right after the rejected save.
            status = ConsoleHarness.Field<Label>(form, "labelStatus").Text;
            // Neither menu.cfg nor settings.cfg changed, so the rejected save wrote nothing.
            Assert.Equal(before, File.ReadAllText(Path.Combine(configDir, "menu.cfg")));
            Assert.False(File.Exists(Path.Combine(configDir, "settings.cfg")));

            Tree(form).SelectedNode = Node(form, "Sheet");
            Wired(form, "buttonMenuEdit");
            Wired(form, "buttonSave");
        }, dialog => { Set(dialog, "textBoxAppCmd", commands.Dequeue()); Click(dialog, "buttonAppOk"); });

        Assert.StartsWith("1 invalid value.", status);
        Assert.Contains("double quotes", status);
        FormConsole reread = null;
        // A new form over the same folder, built by the overload that leaves the files as they
        // are, reads back what the second save wrote.
        Dialogs.Run(() => reread = MenuForm(configDir), dialog => { });
        Assert.Equal("C:\\Apps\\sheet2.exe", ((AppModel)Node(reread, "Sheet").Tag).CommandLine);
        Assert.Equal("Office", Node(reread, "Sheet").Parent.Text);
    }

    // ---- setup: the form's menu parts as the constructor and InitContainer build them ----

    const string Container = "<root><Configuration><ConfigurationId>0</ConfigurationId><ConfigurationName>Default</ConfigurationName></Configuration>"
        + "<Configuration><ConfigurationId>3</ConfigurationId><ConfigurationName>Sales</ConfigurationName></Configuration></root>";

    /// <summary>
    /// Builds one &lt;Applications&gt; element by plain concatenation, without escaping. Names and
    /// commands passed in must therefore not contain XML markup characters.
    /// </summary>
    static string App(string menuPath, int id, string name, string cmd)
    {
        return "<Applications><MenuPath>" + menuPath + "</MenuPath><ID>" + id + "</ID><Name>" + name + "</Name><Enable>True</Enable>"
            + "<DskShortcut>False</DskShortcut><DskShortcutOnce>False</DskShortcutOnce><Description>d</Description><CommandLine>" + cmd + "</CommandLine>"
            + "<WorkingDir>C:\\Apps</WorkingDir><Parameters></Parameters><Icon></Icon><Permission>S-1-5-32-545</Permission><NotPermission>False</NotPermission></Applications>";
    }

    // Config folder with container.cfg (Default 0, Sales 3), agents.cfg giving this machine Sales,
    // and a menu.cfg with one application in each configuration.
    static FormConsole MenuForm(out string configDir)
    {
        configDir = ConsoleHarness.UseNewFolder();
        File.WriteAllText(Path.Combine(configDir, "container.cfg"), Container);
        // The agent's FQDN is this machine's host name, from Dns.GetHostName, and its ContainerId
        // is 3.
        File.WriteAllText(Path.Combine(configDir, "agents.cfg"),
            "<root><Agent><AgentName>a</AgentName><AgentFqdn>" + Dns.GetHostName() + "</AgentFqdn><ContainerId>3</ContainerId></Agent></root>");
        // Seeded ids are 1, 4 and 6.
        File.WriteAllText(Path.Combine(configDir, "menu.cfg"), "<root><Menu containerId=\"0\">" + App("", 1, "Calc", "C:\\Apps\\calc.exe")
            + "</Menu><Menu containerId=\"3\">" + App("Office", 4, "Sheet", "C:\\Apps\\sheet.exe")
            + App("", 6, "Mail", "C:\\Apps\\mail.exe") + "</Menu></root>");
        // The other overload then builds the form over this folder.
        return MenuForm(configDir);
    }

    // A console over the Config folder as it is, as the next start of the console reads it.
    static FormConsole MenuForm(string configDir)
    {
        FormConsole form = ConsoleHarness.WithControls();
        LogWriter log = ConsoleHarness.Field<LogWriter>(null, "LogWriter");
        // Replaces the static util with one rooted at configDir, reusing the harness's LogWriter
        // and log directory, so every load and save in the form hits this folder.
        ConsoleHarness.SetStatic("util", new Utility("P", "1", configDir, ConsoleHarness.Field<string>(null, "logDirectory"), "agentConsole.log", log));
        // A fresh root node, so no nodes remain from an earlier test.
        ConsoleHarness.SetStatic("docNode", new TreeNode("Start Menu"));
        ArrayList groups = new ArrayList();
        // adArrayList gets the groups AdSearchForm.AggiungiGruppiPredefiniti adds, which include
        // the Administrators group PickGroup looks for.
        AdSearchForm.AggiungiGruppiPredefiniti(groups);
        typeof(FormConsole).GetField("adArrayList", ConsoleHarness.Member).SetValue(form, groups);
        // NewNodeMap starts as an empty StringBuilder with capacity 256.
        typeof(FormConsole).GetField("NewNodeMap", ConsoleHarness.Member).SetValue(form, new System.Text.StringBuilder(256));

        // As the constructor: the Start menu tab, the Folder image, LoadMenu, the two context menus.
        ConsoleHarness.Field<TabControl>(form, "tabConsole").SelectedTab = ConsoleHarness.Field<TabPage>(form, "tabMenu");
        ImageList images = ConsoleHarness.Field<ImageList>(null, "imageList");
        // The shared image list is cleared of earlier tests' icons and left with a blank 16x16
        // image under the key "Folder".
        images.Images.Clear();
        images.Images.Add("Folder", new System.Drawing.Bitmap(16, 16));
        TreeView tree = ConsoleHarness.Field<TreeView>(form, "treeViewMenu");
        tree.ImageList = images;
        // LoadMenu runs only after util, docNode and the image list are set, since it reads the
        // Config folder and fills the tree.
        ConsoleHarness.Call(form, "LoadMenu");
        ContextMenuStrip folderMenu = new ContextMenuStrip();
        // Each menu item calls the form's private handler by reflection, passing the item and
        // event arguments through.
        folderMenu.Items.Add("Rename", null, (s, e) => ConsoleHarness.Call(form, "renameFolderLabel_Click", s, e));
        ContextMenuStrip appMenu = new ContextMenuStrip();
        appMenu.Items.Add("Edit", null, (s, e) => ConsoleHarness.Call(form, "editAppLabel_Click", s, e));
        appMenu.Items.Add("Delete", null, (s, e) => ConsoleHarness.Call(form, "deleteAppLabel_Click", s, e));
        // ContextMenu later asserts that a right-clicked node carries exactly these strip
        // instances.
        typeof(FormConsole).GetField("docMenuFolder", ConsoleHarness.Member).SetValue(form, folderMenu);
        typeof(FormConsole).GetField("docMenuApplication", ConsoleHarness.Member).SetValue(form, appMenu);

        // InitContainer runs last, over the loaded menu and the fields set above.
        ConsoleHarness.Call(form, "InitContainer");
        return form;
    }

    static TreeView Tree(FormConsole form)
    {
        return ConsoleHarness.Field<TreeView>(form, "treeViewMenu");
    }

    static TreeNode Node(FormConsole form, string text)
    {
        // Searches depth-first in pre-order and returns the first node with that text, or null if
        // none has it.
        return Collect(Tree(form).Nodes).FirstOrDefault(n => n.Text == text);
    }

    static IEnumerable<TreeNode> Collect(TreeNodeCollection nodes)
    {
        foreach (TreeNode n in nodes)
        {
            yield return n;
            // Recurses into each node's children, so nested folders are searched too.
            foreach (TreeNode c in Collect(n.Nodes)) yield return c;
        }
    }

    // Raises a Designer control's Click (the form is never shown, so PerformClick would not): it
    // runs the handler the Designer wired.
    static void Wired(FormConsole form, string control)
    {
        typeof(Control).GetMethod("OnClick", ConsoleHarness.Member).Invoke(ConsoleHarness.Field<Control>(form, control), new object[] { EventArgs.Empty });
    }

    // The <Applications> saved in menu.cfg for one configuration.
    static List<XElement> Saved(string configDir, int containerId)
    {
        // Single throws when no <Menu> or more than one <Menu> has that containerId, which fails
        // the test.
        XDocument menu = XDocument.Parse(File.ReadAllText(Path.Combine(configDir, "menu.cfg")));
        return menu.Root.Elements("Menu").Single(m => (string)m.Attribute("containerId") == containerId.ToString()).Elements("Applications").ToList();
    }

    static void Raise(Control control, string method, EventArgs args)
    {
        // The handler overload is chosen by the runtime type of args, such as OnNodeMouseClick
        // taking TreeNodeMouseClickEventArgs.
        control.GetType().GetMethod(method, ConsoleHarness.Member, null, new[] { args.GetType() }, null).Invoke(control, new object[] { args });
    }

    static void Mouse(FormConsole form, string method, TreeNode node, MouseButtons button)
    {
        // The click count is 2 only for a left-button call to a Double method. The point is 2 px
        // inside the node's top-left corner.
        Raise(Tree(form), method, new TreeNodeMouseClickEventArgs(node, button, button == MouseButtons.Left && method.Contains("Double") ? 2 : 1, node.Bounds.X + 2, node.Bounds.Y + 2));
    }

    // Right-clicks node (NodeMouseClick gives it its context menu), opens that menu over the node as
    // the tree does, and clicks its item.
    static void ContextMenu(FormConsole form, TreeNode node, string menu, string item)
    {
        Mouse(form, "OnNodeMouseClick", node, MouseButtons.Left);
        Mouse(form, "OnNodeMouseClick", node, MouseButtons.Right);
        ContextMenuStrip strip = ConsoleHarness.Field<ContextMenuStrip>(form, menu);
        // Shows that the right-click chose the folder menu or the application menu as expected.
        Assert.Same(strip, node.ContextMenuStrip);
        // Showing the strip over the tree sets its SourceControl, as a real right-click would,
        // before the item is clicked.
        strip.Show(Tree(form), new System.Drawing.Point(node.Bounds.X + 2, node.Bounds.Y + 2));
        strip.Items.Cast<ToolStripItem>().Single(i => i.Text == item).PerformClick();
        strip.Close();
    }

    static void ListClick(ListView lv, string method, ListViewItem item, int column)
    {
        System.Drawing.Rectangle cell = item.SubItems[column].Bounds;
        // Clicks the centre of the sub-item's cell, so the column reaches the handler through the
        // hit point.
        Raise(lv, method, new MouseEventArgs(MouseButtons.Left, method.Contains("Double") ? 2 : 1, cell.X + cell.Width / 2, cell.Y + cell.Height / 2, 0));
    }

    static void Shortcut(string path, string target, string arguments)
    {
        // Uses the Windows Script Host COM shell to write a real .lnk file with the given target
        // and arguments.
        var link = (IWshRuntimeLibrary.IWshShortcut)new IWshRuntimeLibrary.WshShell().CreateShortcut(path);
        link.TargetPath = target;
        link.Arguments = arguments;
        link.Save();
    }

    // Mono's OpenFileDialog: the file is picked and the dialog closed with OK, as the user's pick
    // would (Mono's own Open button would also record it in the user's recently-used list).
    static bool PickFile(Form dialog, string file)
    {
        // Dialogs without an owner field give null, which fails the FileDialog check and returns
        // false.
        object owner = dialog.GetType().GetField("owner", ConsoleHarness.Member)?.GetValue(dialog);
        if (!(owner is FileDialog)) return false;
        // The path is stored in full form, since Path.GetFullPath resolves the ".." used by the
        // callers.
        typeof(FileDialog).GetField("fileNames", ConsoleHarness.Member).SetValue(owner, new[] { Path.GetFullPath(file) });
        typeof(FileDialog).GetField("disable_form_closed_event", ConsoleHarness.Member).SetValue(owner, true);
        dialog.DialogResult = DialogResult.OK;
        return true;
    }

    // Mono's FolderBrowserDialog: select the folder and press OK.
    static bool PickFolder(Form dialog, string folder)
    {
        object owner = dialog.GetType().GetField("owner", ConsoleHarness.Member)?.GetValue(dialog);
        if (!(owner is FolderBrowserDialog)) return false;
        ((FolderBrowserDialog)owner).SelectedPath = folder;
        ((Button)typeof(FolderBrowserDialog).GetField("okButton", ConsoleHarness.Member).GetValue(owner)).PerformClick();
        return true;
    }

    // FormImportMenuFolder: tick the named applications and press OK.
    static void PickImported(Form dialog, params string[] names)
    {
        DataGridView grid = (DataGridView)dialog.GetType().GetField("dataGridViewShortcutList", ConsoleHarness.Member).GetValue(dialog);
        foreach (DataGridViewRow row in grid.Rows)
            row.Cells[0].Value = names.Contains(((AppModel)row.DataBoundItem).Name);
        Click(dialog, "buttonFormImpFolderOK");
    }

    // AdSearchForm: select the named group and press Select.
    static void PickGroup(Form dialog, string name)
    {
        AdSearchForm search = (AdSearchForm)dialog;
        // Single throws when the group is missing or listed twice.
        search.dataGridViewAd.CurrentCell = search.dataGridViewAd.Rows.Cast<DataGridViewRow>()
            .Single(r => ((AdSearchForm.MyObject)r.DataBoundItem).Name == name).Cells[0];
        Click(dialog, "buttonAdSelect");
    }

    static void Set(Form dialog, string textBox, string text)
    {
        ((TextBox)dialog.GetType().GetField(textBox, ConsoleHarness.Member).GetValue(dialog)).Text = text;
    }

    static void Check(Form dialog, string checkBox)
    {
        ((CheckBox)dialog.GetType().GetField(checkBox, ConsoleHarness.Member).GetValue(dialog)).Checked = true;
    }

    static void Click(Form dialog, string button)
    {
        ((Button)dialog.GetType().GetField(button, ConsoleHarness.Member).GetValue(dialog)).PerformClick();
    }

    // Runs a job that opens dialogs on an STA thread; from the test thread answers each message box
    // with OK (keeping its text) and hands every other dialog, once shown, to answer on the
    // dialog's own thread.
    static class Dialogs
    {
        public static List<string> Run(Action job, Action<Form> answer)
        {
            // Collects message-box texts in the order they were shown, as the tests compare them.
            var shown = new List<string>();
            // A dialog still open a few seconds after its answer (one that was not ready for it) is
            // answered again; a job that never ends fails the test instead of holding the run.
            var answered = new Dictionary<Form, DateTime>();
            Exception failure = null;
            // A background thread, so a hung job cannot keep the process alive. Its exception is
            // kept and rethrown on the test thread at the end.
            var worker = new Thread(() => { try { job(); } catch (Exception e) { failure = e; } }) { IsBackground = true };
            // WinForms dialogs and the COM calls behind shortcuts and drag data need a
            // single-threaded apartment.
            worker.SetApartmentState(ApartmentState.STA);
            worker.Start();
            DateTime end = DateTime.UtcNow.AddMinutes(2);
            // Polls every 100 ms until the job ends, with a two-minute limit set just before.
            while (!worker.Join(100))
            {
                Assert.True(DateTime.UtcNow < end, "the job's dialogs did not close");
                // The snapshot is taken with ToList because answering a dialog can close forms
                // while the loop runs.
                foreach (Form dialog in Application.OpenForms.Cast<Form>().ToList())
                {
                    // Skips forms not yet shown and the console itself.
                    if (!dialog.IsHandleCreated || !dialog.Visible || dialog is FormConsole) continue;
                    DateTime at;
                    // A message box is answered only once. Any other dialog is answered again
                    // after 3 seconds if it is still open.
                    if (answered.TryGetValue(dialog, out at) && (dialog.GetType().Name == "MessageBoxForm" || DateTime.UtcNow - at < TimeSpan.FromSeconds(3))) continue;
                    answered[dialog] = DateTime.UtcNow;
                    if (dialog.GetType().Name == "MessageBoxForm")
                    {
                        dialog.Invoke((Action)(() =>
                        {
                            // The text is read on the dialog's own thread before OK is pressed; a
                            // box without an OK button is simply closed.
                            shown.Add((string)dialog.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog));
                            Button ok = dialog.Controls.OfType<Button>().FirstOrDefault(b => b.Text == "OK");
                            if (ok != null) ok.PerformClick(); else dialog.Close();
                        }));
                    }
                    else
                    {
                        // Not waited for: what answer clicks may open a dialog of its own.
                        dialog.BeginInvoke((Action)(() => answer(dialog)));
                    }
                }
            }
            // Wraps the job's exception so the test fails with it as the inner exception.
            if (failure != null) throw new TargetInvocationException(failure);
            return shown;
        }
    }
}
