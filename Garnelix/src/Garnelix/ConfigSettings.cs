/*
 * Holds one complete set of logon settings as plain mutable state: nine untyped ArrayList
 * collections, four helper objects from the Objects namespace, five boolean switches and five
 * strings. Nothing here validates, parses or copies. The parameterless constructor gives empty
 * lists, empty strings, false flags and freshly built helper objects, and the full constructor
 * replaces every one of them with the caller's references. Each property is a direct get/set over
 * one field, so whoever fills the object decides the element types of the lists and the meaning of
 * the text values.
 */
using System.Collections;

namespace Garnelix
{
    public class ConfigSettings
    {
        /// <summary>
        /// The nine lists start empty rather than null, so a default-constructed instance can be
        /// enumerated or appended to through the properties at once; ArrayList holds object, so
        /// element types are not checked on add.
        /// </summary>
        private ArrayList _alPrinters = new ArrayList();
        private ArrayList _alMapping = new ArrayList();
        private ArrayList _alDrive = new ArrayList();
        private ArrayList _alSubst = new ArrayList();
        private ArrayList _alRegistry = new ArrayList();
        private ArrayList _alScript = new ArrayList();
        private ArrayList _alFiletype = new ArrayList();
        private ArrayList _alDefBrowser = new ArrayList();
        private ArrayList _alOdbc = new ArrayList();
        /// <summary>
        /// The helper objects are built with the arguments shown, so a default instance never
        /// exposes null for these four properties.
        /// </summary>
        private Objects.MyStartMenu _startMenu = new Objects.MyStartMenu(null);
        private Objects.MyLogsHistory _logsHistory = new Objects.MyLogsHistory(0);
        private Objects.MyPrintDelay _printDelay = new Objects.MyPrintDelay(0, false);
        private Objects.MySetDefPrt _defPrinter = new Objects.MySetDefPrt(false, 0);
        private bool _debugLogon = false;
        private bool _debugFullVerbose = false;
        private bool _discMapDrvLogon = false;
        private bool _firtLogonDetection = false;
        private bool _runForAdministrators = false;
        /// <summary>
        /// Text settings default to empty strings; daysPasswordExpiring is kept as text and not
        /// parsed here, so a non-numeric value is accepted and stored as is.
        /// </summary>
        private string _pathStartMenu = string.Empty;
        private string _daysPasswordExpiring = string.Empty;
        private string _messagePasswordExpiring = string.Empty;
        private string _firtLogonMessage = string.Empty;
        private string _theme = string.Empty;



        /// <summary>
        /// Keeps all the field initializer defaults.
        /// </summary>
        public ConfigSettings()
        {
        }

        /// <summary>
        /// Every argument is stored by reference with no null checks or copies: passing null for a
        /// list or helper replaces the non-null default, and the lists stay shared with the caller,
        /// so later changes on either side show up in both.
        /// </summary>
        public ConfigSettings(ArrayList alPrinters, ArrayList alMapping, ArrayList alDrive, ArrayList alSubst, ArrayList alRegistry, ArrayList alScript, ArrayList alFiletype, ArrayList alDefBrowser, ArrayList alOdbc,
                                Objects.MyStartMenu startMenu, Objects.MyLogsHistory logsHist, Objects.MyPrintDelay printDelay, Objects.MySetDefPrt defPrinter,
                                bool debugLogon, bool debugFullVerbose, bool firtLogonDetection, bool discMapDrvLogon, bool firstLogonDetection, bool runForAdministrators,
                                string pathStartMenu, string daysPasswordExpiring, string messagePasswordExpiring, string firtLogonMessage, string theme)
        {
            this._alPrinters = alPrinters;
            this._alMapping = alMapping;
            this._alDrive = alDrive;
            this._alSubst = alSubst;
            this._alRegistry = alRegistry;
            this._alScript = alScript;
            this._alFiletype = alFiletype;
            this._alDefBrowser = alDefBrowser;
            this._alOdbc = alOdbc;
            this._startMenu = startMenu;
            this._logsHistory = logsHist;

            this._defPrinter = defPrinter;
            this._debugLogon = debugLogon;
            this._debugFullVerbose = debugFullVerbose;
            this._printDelay = printDelay;
            this._discMapDrvLogon = discMapDrvLogon;
            this._firtLogonDetection = firtLogonDetection || firstLogonDetection;
            this._runForAdministrators = runForAdministrators;
            this._pathStartMenu = pathStartMenu;
            this._daysPasswordExpiring = daysPasswordExpiring;
            this._messagePasswordExpiring = messagePasswordExpiring;
            this._firtLogonMessage = firtLogonMessage;
            this._theme = theme;

        }



        /// <summary>
        /// Returns the live list instance, so callers can add or remove entries without calling the
        /// setter; assigning replaces the instance wholesale.
        /// </summary>
        public ArrayList printers
        {
            get { return _alPrinters; }
            set { _alPrinters = value; }
        }
        public ArrayList mapping
        {
            get { return _alMapping; }
            set { _alMapping = value; }
        }
        public ArrayList drives
        {
            get { return _alDrive; }
            set { _alDrive = value; }
        }
        public ArrayList subst
        {
            get { return _alSubst; }
            set { _alSubst = value; }
        }
        public ArrayList registry
        {
            get { return _alRegistry; }
            set { _alRegistry = value; }
        }
        public ArrayList script
        {
            get { return _alScript; }
            set { _alScript = value; }
        }
        public ArrayList fileType
        {
            get { return _alFiletype; }
            set { _alFiletype = value; }
        }
        public ArrayList defBrowser
        {
            get { return _alDefBrowser; }
            set { _alDefBrowser = value; }
        }
        public ArrayList odbc
        {
            get { return _alOdbc; }
            set { _alOdbc = value; }
        }
        /// <summary>
        /// The setter accepts null, after which readers get null instead of the default menu
        /// object.
        /// </summary>
        public Objects.MyStartMenu startMenu
        {
            get { return _startMenu; }
            set { _startMenu = value; }
        }
        public Objects.MyLogsHistory logHistory
        {
            get { return _logsHistory; }
            set { _logsHistory = value; }
        }
        
        public Objects.MyPrintDelay printDelay
        {
            get { return _printDelay; }
            set { _printDelay = value; }
        }
        public bool debugLogon
        {
            get { return _debugLogon; }
            set { _debugLogon = value; }
        }
        public bool debugFullVerbose
        {
            get { return _debugFullVerbose; }
            set { _debugFullVerbose = value; }
        }
        public bool discMapDrvLogon
        {
            get { return _discMapDrvLogon; }
            set { _discMapDrvLogon = value; }
        }
        public bool firtLogonDetection
        {
            get { return _firtLogonDetection; }
            set { _firtLogonDetection = value; }
        }
        public string firtLogonMessage
        {
            get { return _firtLogonMessage; }
            set { _firtLogonMessage = value; }
        }
        public Objects.MySetDefPrt defPrt
        {
            get { return _defPrinter; }
            set { _defPrinter = value; }
        }
        public bool runForAdministrators
        {
            get { return _runForAdministrators; }
            set { _runForAdministrators = value; }
        }
        public string pathStartMenu
        {
            get { return _pathStartMenu; }
            set { _pathStartMenu = value; }
        }
        /// <summary>
        /// Stored as given; nothing here converts it to a number, so empty or invalid text reaches
        /// whoever reads it unchanged.
        /// </summary>
        public string daysPasswordExpiring
        {
            get { return _daysPasswordExpiring; }
            set { _daysPasswordExpiring = value; }
        }

        public string messagePasswordExpiring
        {
            get { return _messagePasswordExpiring; }
            set { _messagePasswordExpiring = value; }
        }


        /// <summary>
        /// Empty by default; no list of accepted theme names is enforced here.
        /// </summary>
        public string theme
        {
            get { return _theme; }
            set { _theme = value; }
        }
    }
}
