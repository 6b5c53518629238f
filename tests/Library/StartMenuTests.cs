/*
 * Runs the logon side's StartMenu.singleCreateStartMenu against a temporary Start menu folder,
 * then reads the shortcut back through the Shell32 COM interface and checks its fields and the
 * icon file written under APPDATA. APPDATA is pointed at the test folder and restored in finally,
 * since the icon path is built from it. A second test calls Utility.GetAllUserGroup for a local
 * account with no domain to answer, and checks that the group state is cleared and the refusal is
 * logged.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Xunit;

// The logon side writes the user's Start menu shortcuts; the console reads such shortcuts back
// through Shell32. Group lookups go through AccountManagement, which has no domain here.
public class StartMenuTests
{
    [Fact]
    public void StartMenuShortcut_WrittenByTheLogonSide_IsReadBackThroughShell32WithItsFieldsAndIcon()
    {
        string folder = TestFolders.New();
        string startMenu = Path.Combine(folder, "Start Menu");
        Directory.CreateDirectory(startMenu);
        string appData = Path.Combine(folder, "AppData");
        string savedAppData = Environment.GetEnvironmentVariable("APPDATA");
        // Environment variables are process-wide; restoring the saved value in finally keeps later
        // tests from writing into this folder.
        Environment.SetEnvironmentVariable("APPDATA", appData);
        try
        {
            LogWriter log = new LogWriter(Path.Combine(folder, "Logs"), "startmenu.log", "TST");
            Utility util = new Utility("App", "1.0", folder, Path.Combine(folder, "Logs"), "startmenu.log", log);
            // A wide image: the 32 px icon keeps its aspect, so its top and bottom rows stay clear.
            Bitmap image = new Bitmap(40, 20);
            using (Graphics g = Graphics.FromImage(image)) g.Clear(Color.SteelBlue);
            // MenuPath "Office" becomes the subfolder under the Start menu and 7 names the icon
            // file ICO_7.ico; the description, target, working folder and arguments are the values
            // read back below.
            AppModel app = new AppModel(true, "Office", 7, "Writer", true, false, false, "Text editor",
                @"C:\Apps\writer.exe", @"C:\Apps", "-new", image, "Domain Users", false);
            SessionInfo session = new SessionInfo { UserName = "alice", Sid = "S-1-5-21-1-2-3-1001" };

            StartMenu.singleCreateStartMenu(log, util, app, startMenu, "App", session);

            // As the console's getShortcutProperties reads a shortcut.
            Shell32.Folder menuFolder = new Shell32.Shell().NameSpace(Path.Combine(startMenu, "Office"));
            // Items().Item looks the shortcut up by its file name, including the .lnk extension.
            Shell32.FolderItem item = menuFolder.Items().Item("Writer.lnk");
            Assert.True(item.IsLink);
            Shell32.ShellLinkObject link = (Shell32.ShellLinkObject)item.GetLink;
            Assert.Equal("Writer", item.Name);
            Assert.Equal("Text editor", link.Description);
            Assert.Equal(@"C:\Apps\writer.exe", link.Path);
            Assert.Equal(@"C:\Apps", link.WorkingDirectory);
            Assert.Equal("-new", link.Arguments);

            using (Icon icon = new Icon(appData + "\\App\\Icons\\ICO_7.ico"))
            using (Bitmap pixels = icon.ToBitmap())
            {
                Assert.Equal(32, icon.Width);
                // Alpha 0 at row 2 and 255 at the centre show that the image was scaled with its
                // aspect kept, not stretched to fill the square.
                Assert.Equal(0, pixels.GetPixel(16, 2).A);
                Assert.Equal(255, pixels.GetPixel(16, 16).A);
            }

            // A menu entry without MenuPath: its shortcut goes straight into the Start menu.
            AppModel top = new AppModel(true, null, 8, "Pad", true, false, false, "Notes",
                @"C:\Apps\pad.exe", @"C:\Apps", "", image, "Domain Users", false);
            StartMenu.singleCreateStartMenu(log, util, top, startMenu, "App", session);
            Assert.True(File.Exists(Path.Combine(startMenu, "Pad.lnk")));
        }
        finally
        {
            Environment.SetEnvironmentVariable("APPDATA", savedAppData);
        }
    }

    [Fact]
    public void GetAllUserGroup_ForALocalUserOutsideADomain_LogsTheDomainRefusalAndLeavesNoGroups()
    {
        string folder = TestFolders.New();
        LogWriter log = new LogWriter(Path.Combine(folder, "Logs"), "groups.log", "TST");
        Utility util = new Utility("App", "1.0", folder, Path.Combine(folder, "Logs"), "groups.log", log);
        // A group left over from an earlier lookup, to show that GetAllUserGroup clears the list
        // before it looks up.
        util.groupList.Add("earlier user's group");

        util.GetAllUserGroup("root");

        // Both lists end empty when the directory lookup fails, so no membership carries over from
        // an earlier user.
        Assert.Empty(util.groupList);
        Assert.Empty(util.sidList);
        // With no groups known, the membership check answers false.
        Assert.False(util.IsInGroupByGroupList("root", false, "root"));
        // Reads every .log file under the test folder, wherever LogWriter placed it.
        string logged = string.Concat(Directory.GetFiles(folder, "*.log", SearchOption.AllDirectories).Select(File.ReadAllText));
        // The domain refusal is expected in the log, so the failure is recorded there while the
        // call returns normally.
        Assert.Contains("The server could not be contacted", logged);
    }
}
