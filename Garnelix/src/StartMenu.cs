/*
 * Turns menu entries into Start menu shortcuts and can empty the Start menu root. ReadMenuFile
 * parses every Applications element into an AppModel and registers its image in an ImageList.
 * singleCreateStartMenu then takes one model at a time, creates its subfolder under pathStartMenu
 * when needed and hands off to createStartMenuShortcut, which writes the icon files under the
 * session's %APPDATA% and saves the .lnk. Every method logs through the passed LogWriter and
 * catches its own exceptions, so a failing entry is logged and skipped instead of stopping the
 * caller. cleanStartMenu does not depend on the others and removes everything below the given
 * path.
 */
using IWshRuntimeLibrary;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using System.Xml.Linq;
using File = System.IO.File;
using Directory = System.IO.Directory;

public class StartMenu
{
    /// <summary>
    /// Image that ReadMenuFile uses for an entry when its Icon element is missing or cannot be
    /// converted.
    /// </summary>
    private static Image defaultIcon;
    /// <summary>
    /// Handles one application. Disabled entries are only logged. Enabled entries get their
    /// Parameters expanded and their menu folder created if menuPath is set, and then a shortcut is
    /// written. Nothing is returned, so the caller cannot tell whether the shortcut was made.
    /// </summary>
    public static void singleCreateStartMenu(LogWriter LogWriter, Utility util, AppModel am, string pathStartMenu, string productName, SessionInfo currentSession)
    {
        try
        {
            AppModel app = am;
            LogWriter.LogWrite("StartMenu. processing '" + app.Name + "'"); 
            if (app.Enable)
            {
                LogWriter.LogWrite("StartMenu.    enable");
                // Expansion, for the session's user, must come before the shortcut is built,
                // because createStartMenuShortcut copies Parameters directly into the shortcut's
                // Arguments.
                app.Parameters = (currentSession.Sid.Trim() != "" && currentSession.SessionID != 0) ? util.replaceEnvUserVariableFull(app.Parameters, currentSession.Sid, currentSession.SessionID.ToString()) : util.replaceEnvVariableFull(app.Parameters);
                // An empty menuPath puts the shortcut straight into pathStartMenu. Path.Combine in
                // createStartMenuShortcut ignores the empty segment, so the result is
                // pathStartMenu\Name.lnk.
                if (string.IsNullOrEmpty(app.menuPath))
                {
                    createStartMenuShortcut(LogWriter, util, app, pathStartMenu, productName, currentSession);
                    LogWriter.LogWrite("StartMenu.   created shortcut");
                }
                else
                {
                    LogWriter.LogWrite("StartMenu. processing '" + app.Name + "' path: '" + app.menuPath + "'");
                    // The folder path is built with Path.Combine, as the shortcut's path is in
                    // createStartMenuShortcut, so both name the same folder. A menuPath such as
                    // Office\Tools creates both levels in one CreateDirectory call.
                    if (menuFolderExist(LogWriter, Path.Combine(pathStartMenu, app.menuPath)) == false)
                    {
                        createStartMenuFolder(LogWriter, Path.Combine(pathStartMenu, app.menuPath));
                        LogWriter.LogWrite("StartMenu.    created folder '" + app.menuPath + "'");
                    }

                    createStartMenuShortcut(LogWriter, util, app, pathStartMenu, productName, currentSession);
                    LogWriter.LogWrite("StartMenu.    created shortcut"); 
                }
            }
            else
            {
                LogWriter.LogWrite("StartMenu. processing " + app.Name + " application disabled " + app.Name + " id: " + app.appID.ToString()); ;
            }
        }
        catch (Exception ex)
        {
            // Catches any failure in this entry, logs it with the app name and swallows it, so a
            // loop over many apps keeps going.
            LogWriter.LogWrite(LogType.Error, "StartMenu. Unable to create " + am.Name + ": " + ex.Message);
        }
    }
    /// <summary>
    /// Returns true when the folder exists after the call, whether it was just created or was
    /// already there. The second Exists check turns a creation that left no folder into false.
    /// </summary>
    private static bool createStartMenuFolder(LogWriter LogWriter, string f)
    {
        try
        {
            LogWriter.LogWrite("Create startmenu folder. creating folder '"+ f + "'");
            if (!Directory.Exists(f))
            {
                Directory.CreateDirectory(f);
                LogWriter.LogWrite("Create startmenu folder. "+f + " created.");
            }
            if (!Directory.Exists(f))
            {                
                LogWriter.LogWrite(LogType.Error, "Create startmenu folder. unable to create folder " + f);
                return false;
            }
            return true;
        }
        catch (Exception ex)
        {
            LogWriter.LogWrite(LogType.Error, "Create startmenu folder. error: " + ex.ToString());
            return false;
        }
    }
    /// <summary>
    /// Creates or reopens the .lnk at pathStartMenu\menuPath\Name.lnk and fills it from the model.
    /// It saves the app image as per-user icon files and points the shortcut at the .ico. It then
    /// passes that .ico and the session Sid to ChangePermissionAndOwner. Any exception is logged
    /// and yields false.
    /// </summary>
    private static bool createStartMenuShortcut(LogWriter LogWriter, Utility util , AppModel a, string pathStartMenu, string productName, SessionInfo currentSession)
    {
        try
        {
            LogWriter.LogWrite("Create startmenu shortcut. '" + a.Name + "'");
            DirectoryInfo directory = new DirectoryInfo(pathStartMenu);
            string shortcutLocation = Path.Combine(pathStartMenu, a.menuPath ?? "", a.Name + ".lnk");

            WshShell shell = new WshShell();
            IWshShortcut shortcut = (IWshShortcut)shell.CreateShortcut(shortcutLocation);            
            shortcut.Description = a.Description;
            shortcut.TargetPath = a.CommandLine;
            shortcut.Arguments = a.Parameters;
            string usrAppDataPath = string.Empty;
            // A non-empty Sid together with a nonzero session id selects that user's %APPDATA%.
            // Session 0 or a blank Sid falls back to replaceEnvVariableFull, which has no user
            // context.
            if (currentSession.Sid.Trim() !="" && currentSession.SessionID !=0)
            {
                usrAppDataPath = util.replaceEnvUserVariableFull("%APPDATA%", currentSession.Sid, currentSession.SessionID.ToString());                
            }
            else
            {
                usrAppDataPath = util.replaceEnvVariableFull("%APPDATA%");
            }
            // For example, productName App gives <AppData>\App\Icons. CreateDirectory below also
            // creates any missing parent folders.
            usrAppDataPath = usrAppDataPath + "\\" + productName + "\\Icons";
            LogWriter.LogWrite("UsrAppDataIcons: " + usrAppDataPath);
            if (!Directory.Exists(usrAppDataPath))
            {
                Directory.CreateDirectory(usrAppDataPath);
            }

            // Icon files are named by appID, so appID 7 yields ICO_7.png and ICO_7.ico. Two models
            // with the same id write to the same files.
            string icoPath = usrAppDataPath + "\\ICO_" + a.appID.ToString() + ".ico";
            string pngPath = usrAppDataPath + "\\ICO_" + a.appID.ToString() + ".png";
            Image icon = a.Img;
            // The old PNG is deleted before the new image is saved over that path.
            if (File.Exists(pngPath)) { File.Delete(pngPath); }
            System.Threading.Thread.Sleep(5);
            icon.Save(pngPath, ImageFormat.Icon);
            // A conversion failure is only logged. The shortcut is still saved with icoPath as its
            // icon location.
            try { PngIconConverter.Convert(pngPath, icoPath, 32, true); } catch (Exception e) { LogWriter.LogWrite("Error converting icon: " + e.Message); }

            LogWriter.LogWrite("StartMenu -> Icon location: " + icoPath);
            LogWriter.LogWrite("StartMenu -> Working .dir: " + a.WorkingDir);

            // In the WSH shortcut model, WindowStyle 1 means a normal window; 3 is maximized and 7
            // is minimized.
            shortcut.WindowStyle = 1;
            shortcut.IconLocation = icoPath;
            shortcut.WorkingDirectory = a.WorkingDir;
            shortcut.Save();
            System.Threading.Thread.Sleep(2);
            // Only the .ico file goes through the ownership change. The .png and the .lnk are not
            // passed.
            ChangePermissionAndOwner.ConfiguraOwnerXUserProfiler(LogWriter, icoPath, currentSession.Sid.ToString());           
            return true;
        }
        catch (Exception ex)
        {
            LogWriter.LogWrite(LogType.Error, "Create startmenu shortcut. '" + a.Name + "' error: " + ex.Message);
            return false;
        }
    }
    /// <summary>
    /// Wraps Directory.Exists. Any exception is logged and reported as false, which leads
    /// singleCreateStartMenu to try creating the folder.
    /// </summary>
    private static bool menuFolderExist(LogWriter LogWriter, string folder)
    {
        try
        {
            if (Directory.Exists(folder)) return true;
            return false;
        }
        catch (Exception ex)
        {
            LogWriter.LogWrite(LogType.Error, "Check startmenu folder exist. error: " + ex.ToString());
            return false;
        }
    }
    /// <summary>
    /// Adds one AppModel to menuElements for each Applications element found anywhere below the
    /// root, in document order. Each image is stored in imageList under the key APP_&lt;id&gt;.
    /// Returns false only when the file cannot be loaded or parsed; a bad element is logged and
    /// skipped while the rest continue.
    /// </summary>
    public static bool ReadMenuFile(LogWriter LogWriter, Utility util, string filePath, ImageList imageList, List<AppModel> menuElements)
    {
        LogWriter.LogWrite("Read XML menu file. path " + filePath);
        try
        {
            XDocument xmlDoc = XDocument.Load(filePath);
            IEnumerable<XElement> ApplicationList = xmlDoc.Root.Descendants("Applications");
            foreach (XElement el in ApplicationList)
            {
                try
                {
                    // Each field starts from a default and is overwritten only when its element
                    // exists and converts. A missing element makes Element return null, so .Value
                    // throws; the one-line catch logs this and the default stays. This means
                    // menuPath remains null when MenuPath is absent.
                    string menuPath = null;
                    int id = 0;
                    string name = "Application name";
                    bool enable = false;
                    bool desktopShortcutEnable = false;
                    bool desktopShortcutEnableOnce = false;
                    string description = "Description";
                    string cmd = "Command line";
                    string wrkDir = "Working directory";
                    string parameters = "Command line parameters";
                    Image icon = defaultIcon;
                    string permission = "Domain Users";
                    bool notPermission = false;

                    try { menuPath = el.Element("MenuPath").Value; } catch (Exception ex) { LogWriter.LogWrite(LogType.Error, "ReadXML: " + ex.ToString()); }
                    try { id = util.ToInt(el.Element("ID").Value); } catch (Exception ex) { LogWriter.LogWrite(LogType.Error, "ReadXML: " + ex.ToString()); }
                    try { name = el.Element("Name").Value; } catch (Exception ex) { LogWriter.LogWrite(LogType.Error, "ReadXML: " + ex.ToString()); }
                    try { enable = util.ToBoolean(el.Element("Enable").Value); } catch (Exception ex) { LogWriter.LogWrite(LogType.Error, "ReadXML: " + ex.ToString()); }
                    try { desktopShortcutEnable = util.ToBoolean(el.Element("DskShortcut").Value); } catch (Exception ex) { LogWriter.LogWrite(LogType.Error, "ReadXML: " + ex.ToString()); }
                    try { desktopShortcutEnableOnce = util.ToBoolean(el.Element("DskShortcutOnce").Value); } catch (Exception ex) { LogWriter.LogWrite(LogType.Error, "ReadXML: " + ex.ToString()); }
                    try { description = el.Element("Description").Value; } catch (Exception ex) { LogWriter.LogWrite(LogType.Error, "ReadXML: " + ex.ToString()); }
                    try { cmd = el.Element("CommandLine").Value; } catch (Exception ex) { LogWriter.LogWrite(LogType.Error, "ReadXML: " + ex.ToString()); }
                    try { wrkDir = el.Element("WorkingDir").Value; } catch (Exception ex) { LogWriter.LogWrite(LogType.Error, "ReadXML: " + ex.ToString()); }
                    try { parameters = el.Element("Parameters").Value; } catch (Exception ex) { LogWriter.LogWrite(LogType.Error, "ReadXML: " + ex.ToString()); }

                    // The Icon text goes through util.StringToImage; if that fails, the entry
                    // keeps defaultIcon.
                    try { icon = util.StringToImage(el.Element("Icon").Value); } catch (Exception ex) { LogWriter.LogWrite(LogType.Error, "ReadXML: " + ex.ToString()); }
                    try { permission = el.Element("Permission").Value; } catch (Exception ex) { LogWriter.LogWrite(LogType.Error, "ReadXML: " + ex.ToString()); }
                    try { notPermission = util.ToBoolean(el.Element("NotPermission").Value); } catch (Exception ex) { LogWriter.LogWrite(LogType.Error, "ReadXML: " + ex.ToString()); }

                    // The key is built from the parsed id, so id 12 is stored as APP_12. An entry
                    // whose ID failed to parse uses APP_0.
                    imageList.Images.Add("APP_" + id.ToString(), icon);
                    int index = imageList.Images.IndexOfKey("APP_" + id.ToString());
                    int imgIdx = imageList.Images.IndexOfKey("APP_" + id.ToString());

                    // Creation of Model and adding to list of menu
                    AppModel m = new AppModel(true, menuPath, id, name, enable, desktopShortcutEnable, desktopShortcutEnableOnce, description, cmd, wrkDir, parameters, icon, permission, notPermission);
                    menuElements.Add(m);
                    LogWriter.LogWrite("Read XML menu file. element: " + m.Name);
                }
                catch (Exception ex)
                {
                    // Catches a failure anywhere in this element, logs it and moves on to the next
                    // element. An entry that fails is not added to menuElements.
                    LogWriter.LogWrite(LogType.Error, "Read XML menu file. ReadXML element: " + ex.ToString());
                }
            }

            LogWriter.LogWrite("Read XML menu file. Done.");
            return true;
        }
        catch (Exception)
        {
            // menuElements keeps any entries added before the failure, even though the method
            // returns false.
            LogWriter.LogWrite(LogType.Error, "ReadXML: file read error");
            return false;
        }
    }
    /// <summary>
    /// Empties pathStartMenu but keeps the folder itself. Subfolders are deleted recursively first,
    /// then the files at the top level. Each deletion has its own try, so one locked item does not
    /// stop the rest. A missing path only logs a warning.
    /// </summary>
    public static void cleanStartMenu(LogWriter LogWriter, string pathStartMenu)
    {
        
        LogWriter.LogWrite("Cleaning START of start menu... " + pathStartMenu);
        if (!System.IO.Directory.Exists(pathStartMenu))
        {
            LogWriter.LogWrite(LogType.Warning, "Path not found: " + pathStartMenu);            
        }
        else
        {
            try
            {
                // First, delete subdirectories
                string[] directories = System.IO.Directory.GetDirectories(pathStartMenu);
                foreach (string dir in directories)
                {
                    try
                    {
                        LogWriter.LogWrite("Deleting directory: " + dir);                        
                        // The recursive flag removes each subfolder together with all its
                        // shortcuts and nested folders.
                        System.IO.Directory.Delete(dir, true);
                    }
                    catch (Exception ex)
                    {
                        LogWriter.LogWrite(LogType.Error, "Unable to delete folder " + dir + ": " + ex.Message);
                    }
                }

                // Then, delete files
                string[] files = System.IO.Directory.GetFiles(pathStartMenu);
                foreach (string file in files)
                {
                    try
                    {
                        // File.Delete throws on a read-only file, so the attributes are reset to
                        // Normal before the delete.
                        File.SetAttributes(file, FileAttributes.Normal); // <--- Per sicurezza rimuove attributi speciali
                        LogWriter.LogWrite("Deleting file: " + file);
                        System.IO.File.Delete(file);
                        
                    }
                    catch (Exception ex)
                    {
                        LogWriter.LogWrite(LogType.Error, "Unable to delete file " + file + ": " + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached when listing the folders or files fails. Any items already deleted stay
                // deleted.
                LogWriter.LogWrite(LogType.Error, "General error during cleanup: " + ex.Message);

            }
            // Logged whenever the path existed, even if some deletions failed.
            LogWriter.LogWrite("Cleaning END of start menu.");
        }        
    }    
}
