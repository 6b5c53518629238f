/*
 * Holds one entry of the published-application list. It is either a menu node made from a name
 * alone, or an application with id, menu path, command line, working directory, parameters,
 * desktop-shortcut flags, a permission string with its NotPermission flag, and a picture. The
 * picture is kept as an Image, an Icon or an Icon array, depending on the constructor used. Every
 * property reads and writes its field directly with no checks, so callers do their own validation.
 */
using System.Security.Principal;
using Microsoft.Win32;

public class AppModel {

    /// <summary>
    /// _MenuPath has no initial value and stays null until set. The text fields start with
    /// placeholder strings such as "Command line", so an unset field is not empty.
    /// </summary>
    private string _MenuPath;
    private bool _IsApp = false;
    private int _AppID = 0;
    private string _Name = "Application name";
    private bool _Enable = false;
    private bool _DskShortcut = false;
    private bool _DskShortcutOnce = false;
    private string _Desc = "Description";
    private string _Cmd = "Command line";
    private string _WrkDir = "Working directory";
    private string _Param = "Command line parameters";
    private System.Drawing.Image _Img = null;
    private System.Drawing.Icon _Ico = null;
    private System.Drawing.Icon[] _Icons = null;        
    /// <summary>
    /// Defaults to the string "Domain Users" until a constructor or the setter replaces it.
    /// </summary>
    private string _Permission = "Domain Users";
    private bool _NotPerm = false;

    /// <summary>
    /// Keeps every default: not an application, id 0, disabled, no shortcuts, placeholder texts and
    /// no picture.
    /// </summary>
    public AppModel() {}

    /// <summary>
    /// Only the name is changed. MenuPath stays null and all other fields keep their defaults.
    /// </summary>
    public AppModel(string name) {
        // Menu Model
        _IsApp = false;
        _Name = name;
    }

    /// <summary>
    /// The three long constructors differ only in the picture they keep. Only the field for the
    /// passed type is set and the other two stay null, so readers must check Img, Ico and Icons in
    /// turn.
    /// </summary>
    public AppModel(bool isApp, string menuPath, int appID, string name, bool enable, bool dskShortcut, bool dskShortcutOnce, string desc, string cmd, string wrkDir, string param, System.Drawing.Image img, string permission, bool notPerm) {
        _IsApp = isApp;
        _MenuPath = menuPath;
        _AppID = appID;
        _Name = name;
        _Enable = enable;
        _DskShortcut = dskShortcut;
        _DskShortcutOnce = dskShortcutOnce;
        _Desc = desc;
        _Cmd = cmd;
        _WrkDir = wrkDir;
        _Param = param;
        _Img = img;
        _Permission = permission;
        _NotPerm = notPerm;
    }

    public AppModel(bool isApp, string menuPath, int appID, string name, bool enable, bool dskShortcut, bool dskShortcutOnce, string desc, string cmd, string wrkDir, string param, System.Drawing.Icon ico, string permission, bool notPerm) {
        _IsApp = isApp;
        _MenuPath = menuPath;
        _AppID = appID;
        _Name = name;
        _Enable = enable;
        _DskShortcut = dskShortcut;
        _DskShortcutOnce = dskShortcutOnce;
        _Desc = desc;
        _Cmd = cmd;
        _WrkDir = wrkDir;
        _Param = param;
        _Ico = ico;
        _Permission = permission;
        _NotPerm = notPerm;
    }

    public AppModel(bool isApp, string menuPath, int appID, string name, bool enable, bool dskShortcut, bool dskShortcutOnce, string desc, string cmd, string wrkDir, string param, System.Drawing.Icon[] icons, string permission, bool notPerm) {        
        _IsApp = isApp;
        _MenuPath = menuPath;
        _AppID = appID;
        _Name = name;
        _Enable = enable;
        _DskShortcut = dskShortcut;
        _DskShortcutOnce = dskShortcutOnce;
        _Desc = desc;
        _Cmd = cmd;
        _WrkDir = wrkDir;
        _Param = param;
        _Icons = icons;
        _Permission = permission;
        _NotPerm = notPerm;
    }

    public bool isApp {
        get { return _IsApp; }
        set { _IsApp = value; }
    }

    public string menuPath {
        get { return _MenuPath; }
        set { _MenuPath = value; }
    }

    public int appID {
        get { return _AppID; }
        set { _AppID = value; }
    }

    public string Name {
        get { return _Name; }
        set { _Name = value; }
    }

     public bool Enable {
        get { return _Enable; }
        set { _Enable = value; }
    }

    public bool DesktopShortcut {
        get { return _DskShortcut; }
        set { _DskShortcut = value; }
    }

    public bool DesktopShortcutOnce {
        get { return _DskShortcutOnce; }
        set { _DskShortcutOnce = value; }
    }

    public string Description {
        get { return _Desc; }
        set { _Desc = value; }
    }

    // only one command line can be stored in the same Application model.
    public string CommandLine {
        get { return _Cmd; }
        set { _Cmd = value; }
    }

    // only one working directory can be stored in the same Application model.
    public string WorkingDir {
        get { return _WrkDir; }
        set { _WrkDir = value; }
    }

    // only one command line parameters can be stored in the same Application model.
    public string Parameters {
        get { return _Param; }
        set { _Param = value; }
    }

    /// <summary>
    /// Img, Ico and Icons are independent, and setting one does not clear the others.
    /// </summary>
    public System.Drawing.Image Img {
        get { return _Img; }
        set { _Img = value; }
    }

    public System.Drawing.Icon Ico {
        get { return _Ico; }
        set { _Ico = value; }
    }

    public System.Drawing.Icon[] Icons {
        get { return _Icons; }
        set { _Icons = value; }
    }

    public string Permission {
        get { return _Permission; }
        set { _Permission = value; }
    }    

    public bool NotPermission {
        get { return _NotPerm; }
        set { _NotPerm = value; }
    }   
}
