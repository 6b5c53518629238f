/*
 * Holds the data for one menu item as a plain property bag: name, command line, working directory,
 * parameters, description, enable and desktop shortcut flags, a numeric id, a menu path, a
 * permission string with its companion flag, and a picture. The picture comes in three shapes: an
 * Image, a single Icon or an Icon array. Each full constructor fills exactly one of them and
 * leaves the other two null. Unset text fields hold readable placeholder strings rather than null
 * or empty text, except the menu path, which stays null.
 */
using System.Drawing;

namespace Garnelix
{
    public class AppModel
    {
        /// <summary>
        /// Defaults used by the parameterless and name-only constructors: isApp false, appID 0, all
        /// switches off, and a Permission of Domain Users with NotPerm false.
        /// </summary>
        private bool _IsApp = false;
        private string _MenuPath;
        private int _AppID = 0;
        /// <summary>
        /// The properties return this placeholder text until it is replaced, so a caller cannot
        /// tell an unset field from one set to the same words.
        /// </summary>
        private string _Name = "Application name";
        private bool _Enable = false;
        private bool _DskShortcut = false;
        private bool _DskShortcutOnce = false;
        private string _Desc = "Description";
        private string _Cmd = "Command line";
        private string _WrkDir = "Working directory";
        private string _Param = "Command line parameters";
        private Image _Img = null;
        private Icon _Ico = null;
        private Icon[] _Icons = null;
        private string _Permission = "Domain Users";
        private bool _NotPerm = false;
        

        public AppModel()
        {}

        /// <summary>
        /// Only the name changes; isApp is set false explicitly, and every other field, including
        /// the placeholder command line and the null menu path, keeps its default.
        /// </summary>
        public AppModel(string name)
        {
            this._IsApp = false;
            this._Name = name;
        }

        /// <summary>
        /// Image variant: only Img is set, so Ico and Icons stay null on the result.
        /// </summary>
        public AppModel(bool isApp, string menuPath, int appID, string name, bool enable, bool dskShortcut, bool dskShortcutOnce, string desc, string cmd, string wrkDir, string param, Image img, string permission, bool notPerm)
        {
            this._IsApp = isApp;
            this._MenuPath = menuPath;
            this._AppID = appID;
            this._Name = name;
            this._Enable = enable;
            this._DskShortcut = dskShortcut;
            this._DskShortcutOnce = dskShortcutOnce;
            this._Desc = desc;
            this._Cmd = cmd;
            this._WrkDir = wrkDir;
            this._Param = param;
            this._Img = img;
            this._Permission = permission;
            this._NotPerm= notPerm;
        }

        /// <summary>
        /// Single-icon variant: only Ico is set; Img and Icons stay null.
        /// </summary>
        public AppModel(bool isApp, string menuPath, int appID, string name, bool enable, bool dskShortcut, bool dskShortcutOnce, string desc, string cmd, string wrkDir, string param, Icon ico, string permission, bool notPerm)
        {
            this._IsApp = isApp;
            this._MenuPath = menuPath;
            this._AppID = appID;
            this._Name = name;
            this._Enable = enable;
            this._DskShortcut = dskShortcut;
            this._DskShortcutOnce = dskShortcutOnce;
            this._Desc = desc;
            this._Cmd = cmd;
            this._WrkDir = wrkDir;
            this._Param = param;
            this._Ico = ico;
            this._Permission = permission;
            this._NotPerm = notPerm;
        }

        /// <summary>
        /// Icon-array variant: the array reference is kept, not copied, so changes the caller makes
        /// to its elements show through Icons.
        /// </summary>
        public AppModel(bool isApp, string menuPath, int appID, string name, bool enable, bool dskShortcut, bool dskShortcutOnce, string desc, string cmd, string wrkDir, string param, Icon[] icons, string permission, bool notPerm)
        {
            this._IsApp = isApp;
            this._MenuPath = menuPath;
            this._AppID = appID;
            this._Name = name;
            this._Enable = enable;
            this._DskShortcut = dskShortcut;
            this._DskShortcutOnce = dskShortcutOnce;
            this._Desc = desc;
            this._Cmd = cmd;
            this._WrkDir = wrkDir;
            this._Param = param;
            this._Icons = icons;
            this._Permission = permission;
            this._NotPerm = notPerm;
        }
        public bool isApp
        {
            get { return _IsApp; }
            set { _IsApp = value; }
        }
        public string menuPath
        {
            get { return _MenuPath; }
            set { _MenuPath = value; }
        }
        public int appID
        {
            get { return _AppID; }
            set { _AppID = value; }
        }
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }
        public bool Enable
        {
            get { return _Enable; }
            set { _Enable = value; }
        }
        public bool DesktopShortcut
        {
            get { return _DskShortcut; }
            set { _DskShortcut = value; }
        }
        public bool DesktopShortcutOnce
        {
            get { return _DskShortcutOnce; }
            set { _DskShortcutOnce = value; }
        }
        public string Description
        {
            get { return _Desc; }
            set { _Desc = value; }
        }
        public string CommandLine
        {
            get { return _Cmd; }
            set { _Cmd = value; }
        }
        public string WorkingDir
        {
            get { return _WrkDir; }
            set { _WrkDir = value; }
        }
        public string Parameters
        {
            get { return _Param; }
            set { _Param = value; }
        }
        /// <summary>
        /// The three picture properties are independent; setting one does not clear the others, so
        /// an instance can end up carrying more than one picture.
        /// </summary>
        public Image Img
        {
            get { return _Img; }
            set { _Img = value; }
        }
        public Icon Ico
        {
            get { return _Ico; }
            set { _Ico = value; }
        }
        public Icon[] Icons
        {
            get { return _Icons; }
            set { _Icons = value; }
        }
        public string Permission
        {
            get { return _Permission; }
            set { _Permission = value; }
        }
        public bool NotPermission
        {
            get { return _NotPerm; }
            set { _NotPerm = value; }
        }

    }
}
