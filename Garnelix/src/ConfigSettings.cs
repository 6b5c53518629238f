/*
 * Holds one user session's configuration as a mutable bag of values: nine ArrayList collections of
 * per-feature entries, four option objects, flags, message strings and a map of registry tweak
 * switches. Callers fill it through the long constructor or through the public properties. Every
 * property reads and writes its backing field directly with no checks, so a null passed in
 * replaces the default value. The only logic is enabledRegistryDefaultIds, which merges the per-Id
 * switches in registryDefaults with the defaults declared by RegistryTweakCatalog.All.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using static Objects;

public class ConfigSettings
{
    /// <summary>
    /// Leaves every field at its initializer: empty lists, empty strings, false flags and freshly
    /// built option objects. An object made this way never hands out null until a setter stores
    /// one.
    /// </summary>
    public ConfigSettings() { }

    /// <summary>
    /// Stores each argument by reference, so later changes the caller makes to a passed ArrayList
    /// show through the properties. registryDefaults is not a parameter and stays the empty
    /// case-insensitive dictionary from its initializer.
    /// </summary>
    public ConfigSettings(ArrayList alPrinters, ArrayList alMapping,
                        ArrayList alDrive, ArrayList alSubst,
                        ArrayList alRegistry, ArrayList alScript,
                        ArrayList alFiletype, ArrayList alDefBrowser,
                        ArrayList alOdbc, MyStartMenu startMenu,
                        MyLogsHistory logsHist,
                        MyPrintDelay printDelay, MySetDefPrt defPrinter,
                        bool debugLogon, bool debugFullVerbose,
                        bool firtLogonDetection, bool discMapDrvLogon, bool firstLogonDetection,
                        bool runForAdministrators, string pathStartMenu, string daysPasswordExpiring, string messagePasswordExpiring,
                        string firtLogonMessage, string theme)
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
        // The field is set when either first-logon argument is true.
        this._firtLogonDetection = firtLogonDetection || firstLogonDetection;
        this._runForAdministrators = runForAdministrators;
        this._pathStartMenu = pathStartMenu;
        this._daysPasswordExpiring = daysPasswordExpiring;
        this._messagePasswordExpiring = messagePasswordExpiring;
        this._firtLogonMessage = firtLogonMessage;
        this._theme = theme;
    }

    #region Variables

    /// <summary>
    /// ArrayList elements are untyped and this class never inspects them, so what each list holds
    /// is decided by the code that fills and reads it.
    /// </summary>
    System.Collections.ArrayList _alPrinters = new System.Collections.ArrayList();
    System.Collections.ArrayList _alMapping = new System.Collections.ArrayList();
    System.Collections.ArrayList _alDrive = new System.Collections.ArrayList();
    System.Collections.ArrayList _alSubst = new System.Collections.ArrayList();
    System.Collections.ArrayList _alRegistry = new System.Collections.ArrayList();
    System.Collections.ArrayList _alScript = new System.Collections.ArrayList();
    System.Collections.ArrayList _alFiletype = new System.Collections.ArrayList();
    System.Collections.ArrayList _alDefBrowser = new System.Collections.ArrayList();
    System.Collections.ArrayList _alOdbc = new System.Collections.ArrayList();
    MyStartMenu _startMenu = new MyStartMenu(null);
    MyLogsHistory _logsHistory = new MyLogsHistory(0);
    MyPrintDelay _printDelay = new MyPrintDelay(0, false);
    MySetDefPrt _defPrinter = new MySetDefPrt(false, 0);
    bool _debugLogon = false;
    bool _debugFullVerbose = false;
    bool _discMapDrvLogon = false;
    bool _firtLogonDetection = false;
    bool _runForAdministrators = false;
    string _pathStartMenu = string.Empty;
    string _daysPasswordExpiring = string.Empty;
    string _messagePasswordExpiring = string.Empty;
    string _firtLogonMessage = string.Empty;
    string _theme = string.Empty;
    /// <summary>
    /// Keyed by catalog Id with case-insensitive ordinal comparison, so "Foo" and "foo" address the
    /// same switch.
    /// </summary>
    private Dictionary<string, bool> _registryDefaults = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);

    #endregion

    #region Propriedades

    public System.Collections.ArrayList printers
    {
        get { return _alPrinters; }
        set { _alPrinters = value; }
    }
    public System.Collections.ArrayList mapping
    {
        get { return _alMapping; }
        set { _alMapping = value; }
    }
    public System.Collections.ArrayList drives
    {
        get { return _alDrive; }
        set { _alDrive = value; }
    }
    public System.Collections.ArrayList subst
    {
        get { return _alSubst; }
        set { _alSubst = value; }
    }
    public System.Collections.ArrayList registry
    {
        get { return _alRegistry; }
        set { _alRegistry = value; }
    }
    public System.Collections.ArrayList script
    {
        get { return _alScript; }
        set { _alScript = value; }
    }
    public System.Collections.ArrayList fileType
    {
        get { return _alFiletype; }
        set { _alFiletype = value; }
    }
    public System.Collections.ArrayList defBrowser
    {
        get { return _alDefBrowser; }
        set { _alDefBrowser = value; }
    }
    public System.Collections.ArrayList odbc
    {
        get { return _alOdbc; }
        set { _alOdbc = value; }
    }
    public MyStartMenu startMenu
    {
        get { return _startMenu; }
        set { _startMenu = value; }
    }
    public MyLogsHistory logHistory
    {
        get { return _logsHistory; }
        set { _logsHistory = value; }
    }
    public MyPrintDelay printDelay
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
    public MySetDefPrt defPrt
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
    public string theme
    {
        get { return _theme; }
        set { _theme = value; }
    }
    public Dictionary<string, bool> registryDefaults
    {
        get { return _registryDefaults; }
        // Null is turned into a new empty case-insensitive dictionary, which keeps
        // enabledRegistryDefaultIds from failing on null. A non-null dictionary is stored as
        // given, with its own comparer, so one built with default comparison makes Id lookups
        // case-sensitive.
        set { _registryDefaults = value ?? new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase); }
    }

    /// <summary>IDs do catálogo com valor ENABLED no mecanismo (registryDefaults; na falta da chave, usa o padrão do catálogo).</summary>
    public List<string> enabledRegistryDefaultIds()
    {
        var r = new List<string>();
        // Walks the catalog, not the dictionary, so the result follows catalog order and keys with
        // no matching catalog Id are ignored. An Id listed twice in the catalog is added twice.
        foreach (var item in RegistryTweakCatalog.All)
        {
            bool en;
            // A stored entry wins over the catalog default in both directions: false drops an item
            // that is on by default, and true adds one that is off. Example: catalog A (default
            // on), B (default off), C (default on) with switches {"b": true, "C": false} gives [A,
            // B].
            if (_registryDefaults.TryGetValue(item.Id, out en))
            {
                if (en)
                    r.Add(item.Id);
            }
            else if (item.DefaultEnabled)
            {
                // Reached only when no switch is stored for this Id, so the catalog default
                // decides.
                r.Add(item.Id);
            }
        }

        // Returns a new list on each call. An empty catalog, or every item switched off, yields an
        // empty list, never null.
        return r;
    }

    #endregion
}
