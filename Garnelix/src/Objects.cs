/*
 * Plain nested data holders, each of which stores one kind of settings entry: a printer path, a
 * drive mapping, a drive letter with visibility and access flags, a subst, a registry file, a
 * script, a file type association, a default browser, and several printer, log, start menu and
 * ODBC values. Most of them pair their values with a Not flag and a Group string, which the
 * constructors usually leave at their defaults, so callers set them through the properties
 * afterwards. Each holder can render itself as one line of text with print, and several also have
 * printEmptyGroup, which leaves out group and not. The holders share no state and call no one
 * else.
 */
using System.Collections.Generic;
using System;

/// <summary>
/// Acts only as an outer scope, so callers name the holders as Objects.MyPrinters, Objects.MyDrive
/// and so on; it holds no state of its own.
/// </summary>
public class Objects
{
    public Objects()
    {		
    }
    /// <summary>
    /// Printer entry addressed by a path; Group and Not are not constructor arguments and start as
    /// null and false.
    /// </summary>
    public class MyPrinters
    {
        private bool _Not;
        private string _Group;
        private string _Path;

        /// <summary>
        /// Only the path is set here, so until Group is assigned, print shows an empty group,
        /// because C# string concatenation treats null as an empty string.
        /// </summary>
        public MyPrinters(string path)
        {
            _Path = path;
        }

        /// <summary>
        /// Concatenates every field into one line; for a path "P1" and no group assigned, the
        /// result is "Printers - group:  not: False path: P1", with bool.ToString giving "True" or
        /// "False".
        /// </summary>
        public string print()
        {
            return "Printers - group: " + _Group + " not: " + _Not.ToString() +" path: "+ _Path;
        }
        /// <summary>
        /// Same text without the group and not parts, for example "Printers - path: P1".
        /// </summary>
        public string printEmptyGroup()
        {
            return "Printers - path: " + _Path;
        }

        public bool Not
        {
            get { return _Not; }
            set { _Not = value; }
        }
        public string Group
        {
            get { return _Group; }
            set { _Group = value; }
        }
        public string Path
        {
            get { return _Path; }
            set { _Path = value; }
        }
    }

    /// <summary>
    /// Drive mapping entry made of a letter, a name and a path, plus the usual Group and Not that
    /// are set after construction.
    /// </summary>
    public class MyMapping
    {
        private bool _Not;
        private string _Group;
        private string _Letter;
        private string _Name;
        private string _Path;

        /// <summary>
        /// Arguments are stored in the order letter, name, path; since all three are strings,
        /// swapping two of them still compiles and only shows up in the stored values.
        /// </summary>
        public MyMapping(string letter, string name, string path)
        {
            _Letter = letter;
            _Name = name;
            _Path = path;
        }

        /// <summary>
        /// Fields appear in the order group, not, letter, name, path, and each field left unset
        /// prints as nothing after its label.
        /// </summary>
        public string print()
        {
            return "Mapping - group: " + _Group + " not: " + _Not.ToString() + " letter: " + _Letter + " name: "+ _Name + " path: "+_Path;
        }
        public string printEmptyGroup()
        {
            return "Mapping - letter: " + _Letter + " name: " + _Name + " path: " + _Path;
        }

        public bool Not
        {
            get { return _Not; }
            set { _Not = value; }
        }
        public string Group
        {
            get { return _Group; }
            set { _Group = value; }
        }
        public string Letter
        {
            get { return _Letter; }
            set { _Letter = value; }
        }
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }
        public string Path
        {
            get { return _Path; }
            set { _Path = value; }
        }
    }
    /// <summary>
    /// Drive letter entry with two flags, Visible and Access; its letter property is spelled in
    /// lower case, unlike Letter in the other holders.
    /// </summary>
    public class MyDrive
    {
        private bool _Not;
        private string _Group;
        private string _letter;
        private bool _Visible;
        private bool _Access;

        /// <summary>
        /// Takes the letter and both flags; Group stays null and Not stays false until set through
        /// the properties.
        /// </summary>
        public MyDrive(string letter, bool visible, bool access)
        {
            _letter = letter;
            _Visible = visible;
            _Access = access;
        }

        /// <summary>
        /// With letter "X", visible true and access false, and no group set, this yields "Drive -
        /// group:  not: False letter: X visible: True access: False".
        /// </summary>
        public string print()
        {
            return "Drive - group: " + _Group + " not: " + _Not.ToString() + " letter: " + _letter + " visible: " + _Visible.ToString() + " access: " + _Access.ToString();
        }
        public string printEmptyGroup()
        {
            return "Drive - letter: " + _letter + " visible: " + _Visible.ToString() + " access: " + _Access.ToString();
        }

        public bool Not
        {
            get { return _Not; }
            set { _Not = value; }
        }
        public string Group
        {
            get { return _Group; }
            set { _Group = value; }
        }
        public string letter
        {
            get { return _letter; }
            set { _letter = value; }
        }
        public bool Visible
        {
            get { return _Visible; }
            set { _Visible = value; }
        }
        public bool Access
        {
            get { return _Access; }
            set { _Access = value; }
        }
    }
    /// <summary>
    /// Subst entry pairing a drive letter with a path, in the same shape as MyMapping but without a
    /// name.
    /// </summary>
    public class MySubst
    {
        private bool _Not;
        private string _Group;
        private string _Letter;
        private string _Path;

        /// <summary>
        /// Both arguments are strings, so the letter-then-path order is not checked by the
        /// compiler.
        /// </summary>
        public MySubst(string letter, string path)
        {
            _Letter = letter;
            _Path = path;
        }

        public string print()
        {
            return "Subst - group: " + _Group + " not: " + _Not.ToString() + " letter: " + _Letter + " path: " + _Path;
        }
        public string printEmptyGroup()
        {
            return "Subst - letter: " + _Letter + " path: " + _Path;
        }

        public bool Not
        {
            get { return _Not; }
            set { _Not = value; }
        }
        public string Group
        {
            get { return _Group; }
            set { _Group = value; }
        }
        public string Letter
        {
            get { return _Letter; }
            set { _Letter = value; }
        }
        public string Path
        {
            get { return _Path; }
            set { _Path = value; }
        }
    }
    /// <summary>
    /// Registry entry naming a file, with Enable and Once flags; its group property is spelled in
    /// lower case.
    /// </summary>
    public class MyRegistry
    {
        private bool _Not;
        private string _Group;
        private bool _Enable;
        private bool _Once;
        private string _File;

        /// <summary>
        /// Full form that also sets Not and Group, so a caller does not need the property setters
        /// afterwards.
        /// </summary>
        public MyRegistry(bool not, string group, bool enable, bool once, string file)
        {
            _Not = not;
            _Group = group;
            _Enable = enable;
            _Once = once;
            _File = file;
        }
        /// <summary>
        /// Short form: Not keeps its default false and Group stays null, which print shows as an
        /// empty group.
        /// </summary>
        public MyRegistry(bool enable, bool once, string file)
        {
            _Enable = enable;
            _Once = once;
            _File = file;
        }

        /// <summary>
        /// Order in the text: group, not, enable, once, file.
        /// </summary>
        public string print()
        {
            return "Registry - group: " + _Group + " not: " + _Not.ToString() + " enable: " + _Enable.ToString() + " once: "+ _Once.ToString() + " file: "+ _File;
        }
        public string printEmptyGroup()
        {
            return "Registry - enable: " + _Enable.ToString() + " once: " + _Once.ToString() + " file: " + _File;
        }

        public bool Not
        {
            get { return _Not; }
            set { _Not = value; }
        }
        public string group
        {
            get { return _Group; }
            set { _Group = value; }
        }
        public string File
        {
            get { return _File; }
            set { _File = value; }
        }
        public bool Enable
        {
            get { return _Enable; }
            set { _Enable = value; }
        }
        public bool Once
        {
            get { return _Once; }
            set { _Once = value; }
        }
    }
    /// <summary>
    /// Script entry naming a file, with Enable, Once and RunAsAdmin flags plus the usual Group and
    /// Not.
    /// </summary>
    public class MyScripts
    {
        private bool _Not;
        private string _Group;
        private bool _Enable;
        private bool _Once;
        private string _File;
        private bool _RunAsAdmin;

        /// <summary>
        /// Full form; the parameter named Group differs from the field _Group only by the
        /// underscore, so the assignment does target the field.
        /// </summary>
        public MyScripts(bool not, string Group, bool enable, bool once, string file, bool runasadmin)
        {
            _Not = not;
            _Group = Group;
            _Enable = enable;
            _Once = once;
            _File = file;
            _RunAsAdmin = runasadmin;
        }

        /// <summary>
        /// Short form without Not and Group, which stay false and null; note that runasadmin comes
        /// last in both constructors.
        /// </summary>
        public MyScripts(bool enable, bool once, string file,bool runasadmin)
        {
            _Enable = enable;
            _Once = once;
            _File = file;
            _RunAsAdmin = runasadmin;
        }

        /// <summary>
        /// The run as admin flag is appended after the file, so a file value that contains spaces
        /// runs straight into that label in the output.
        /// </summary>
        public string print()
        {
            return "Script - group: " + _Group + " not: " + _Not.ToString() + " enable: " + _Enable.ToString() + " once: " + _Once.ToString() + " file: " + _File +" run as admin: "+ _RunAsAdmin.ToString();
        }
        public string printEmptyGroup()
        {
            return "Script - enable: " + _Enable.ToString() + " once: " + _Once.ToString() + " file: " + _File + " run as admin: " + _RunAsAdmin.ToString();
        }
        public bool RunAsAdmin
        {
            get { return _RunAsAdmin; }
            set { _RunAsAdmin = value; }
        }

        public bool Not
        {
            get { return _Not; }
            set { _Not = value; }
        }
        public string Group
        {
            get { return _Group; }
            set { _Group = value; }
        }
        public string File
        {
            get { return _File; }
            set { _File = value; }
        }
        public bool Enable
        {
            get { return _Enable; }
            set { _Enable = value; }
        }
        public bool Once
        {
            get { return _Once; }
            set { _Once = value; }
        }
    }
    /// <summary>
    /// File type association entry; unlike most holders, its backing fields are public, so a caller
    /// can change them directly or through the matching properties, and both paths reach the same
    /// storage.
    /// </summary>
    public class MyFiletype
    {
        public string _Extension;
        public string _App;
        public string _Executable;
        public string _Command;
        public bool _RunOnce;
        /// <summary>
        /// Field initializers run before the constructor body, so each new instance starts with Not
        /// false and Group as an empty string rather than null.
        /// </summary>
        public bool _Not = false;
        public string _Group = "";
        /// <summary>
        /// Stores the extension, app, executable and command strings and the runOnce flag in
        /// argument order; it does not take Not or Group.
        /// </summary>
        public MyFiletype(string extension, string app, string executable, string command, bool runOnce)
        {
            _Extension = extension;
            _App = app;
            _Executable = executable;
            _Command = command;
            _RunOnce = runOnce;
        }

        /// <summary>
        /// Since _Group starts as "", this prints the same "group:  not: False" prefix that a null
        /// group gives in the other holders.
        /// </summary>
        public string print()
        {
            return "FTA - group: " + _Group + " not: " + _Not.ToString() +" extension: "+ _Extension +" app: "+_App+ " executable: "+ _Executable +" command: "+ _Command +" runOnce: "+_RunOnce.ToString();
        }
        public string printEmptyGroup()
        {
            return "FTA - extension: " + _Extension + " app: " + _App + " executable: " + _Executable + " command: " + _Command + " runOnce: " + _RunOnce.ToString();
        }

        public bool Not
        {
            get { return _Not; }
            set { _Not = value; }
        }
        public string Group
        {
            get { return _Group; }
            set { _Group = value; }
        }
        public string Extension
        {
            get { return _Extension; }
            set { _Extension = value; }
        }
        public string App
        {
            get { return _App; }
            set { _App = value; }
        }
        public string Executable
        {
            get { return _Executable; }
            set { _Executable = value; }
        }
        public string Command
        {
            get { return _Command; }
            set { _Command = value; }
        }
        public bool RunOnce
        {
            get { return _RunOnce; }
            set { _RunOnce = value; }
        }
    }
    /// <summary>
    /// Default browser entry: an application string and a Once flag, plus Group and Not.
    /// </summary>
    public class MyDefBrowser
    {
        private bool _Not;
        private string _Group;
        private string _Application;
        private bool _Once;

        /// <summary>
        /// Only application and once are taken here; the other two keep their defaults.
        /// </summary>
        public MyDefBrowser(string application, bool once)
        {
            _Application = application;
            _Once = once;
        }

        /// <summary>
        /// Once is printed before the application, the reverse of the constructor's argument order.
        /// </summary>
        public string print()
        {
            return "Default browser - group: " + _Group + " not: " + _Not.ToString() + " once: " + _Once.ToString() + " application: " + _Application;
        }
        public string printEmptyGroup()
        {
            return "Default browser - once: " + _Once.ToString() + " application: " + _Application;
        }

        public bool Not
        {
            get { return _Not; }
            set { _Not = value; }
        }
        public string Group
        {
            get { return _Group; }
            set { _Group = value; }
        }
        public string Application
        {
            get { return _Application; }
            set { _Application = value; }
        }
        public bool Once
        {
            get { return _Once; }
            set { _Once = value; }
        }
    }
    /// <summary>
    /// Holds a single day count with no group or Not; the int is not range-checked, so zero or
    /// negative values are stored and printed as given.
    /// </summary>
    public class MyLogsHistory
    {
        private int _Days;

        public MyLogsHistory(int days)
        {
            _Days = days;
        }
        /// <summary>
        /// For 30 days this gives "Log history - days: 30".
        /// </summary>
        public string print()
        {
            return "Log history - days: "+ _Days.ToString();
        }

        public int Days
        {
            get { return _Days; }
            set { _Days = value; }
        }
    }
    /// <summary>
    /// Start menu entry holding only a path, with no group or Not and no printEmptyGroup.
    /// </summary>
    public class MyStartMenu
    {
        private string _Path;

        public MyStartMenu(string path)
        {
            _Path = path;
        }
        public string print()
        {
            return "Start menu - path: " + _Path;
        }

        public string Path
        {
            get { return _Path; }
            set { _Path = value; }
        }
    }
    /// <summary>
    /// Print delay entry; like MyFiletype it exposes public fields alongside the properties that
    /// wrap them.
    /// </summary>
    public class MyPrintDelay
    {
        public int _Delay;
        public bool _Enable;
        /// <summary>
        /// Takes the delay first and the flag second; MySetDefPrt uses the opposite order, but as
        /// the types differ, a swapped call does not compile.
        /// </summary>
        public MyPrintDelay(int delay, bool enable)
        {
            _Delay = delay;
            _Enable = enable;
        }
        /// <summary>
        /// The text labels the delay as seconds; for delay 5 and enable true the result is "Print
        /// delay - seconds: 5 - enable: True".
        /// </summary>
        public string print()
        {
            return "Print delay - seconds: " + _Delay.ToString() + " - enable: " + _Enable.ToString();
        }
        public bool Enable
        {
            get { return _Enable; }
            set { _Enable = value; }
        }
        public int Delay
        {
            get { return _Delay; }
            set { _Delay = value; }
        }
    }
    /// <summary>
    /// Default printer setting entry holding an enable flag and a delay, with public fields and
    /// wrapping properties.
    /// </summary>
    public class MySetDefPrt
    {
        public bool _Enable;
        public int _Delay;
        /// <summary>
        /// Flag first, delay second, the reverse of MyPrintDelay.
        /// </summary>
        public MySetDefPrt(bool enable, int delay)
        {
            _Enable = enable;
            _Delay = delay;
        }
        public string print()
        {
            return "Set default printer - enable: " + _Enable.ToString() + " - delay: " + _Delay.ToString();
        }

        public bool Enable
        {
            get { return _Enable; }
            set { _Enable = value; }
        }
        public int Delay
        {
            get { return _Delay; }
            set { _Delay = value; }
        }
    }
    /// <summary>
    /// Session print registry entry: a path and a value, both strings, with no group or Not.
    /// </summary>
    public class MySessionPrintRegistry
    {
        private string _Path;
        private string _Value;

        /// <summary>
        /// Both parameters are strings, so the path-then-value order is not checked by the
        /// compiler.
        /// </summary>
        public MySessionPrintRegistry (string path, string value)
        {
            _Path = path;
            _Value = value;
        }
        public string print()
        {
            return "Session print registry - path: " + _Path + " value: " + _Value;
        }

        public string Path
        {
            get { return _Path; }
            set { _Path = value; }
        }
        public string Value
        {
            get { return _Value; }
            set { _Value = value; }
        }
    }
    /// <summary>
    /// Print registry entry holding one string value.
    /// </summary>
    public class MyPrintRegistry
    {
        private string _Value;

        public MyPrintRegistry(string value)
        {
            _Value = value;
        }
        public string print()
        {
            return "Print registry - value: " + _Value;
        }

        public string Value
        {
            get { return _Value; }
            set { _Value = value; }
        }
    }
    /// <summary>
    /// Default printer entry with type, value and client strings.
    /// </summary>
    public class MyDefaultPrinter
    {
        private string _Type;
        private string _Value;
        private string _Client;

        public MyDefaultPrinter(string type, string value, string client)
        {
            _Type = type;
            _Value = value;
            _Client = client;
        }
        /// <summary>
        /// Only type and value appear in this text; client is stored and can be read through its
        /// property but is not printed.
        /// </summary>
        public string print()
        {
            return "Default printer - type: " + _Type + " value: " + _Value;
        }

        public string Type
        {
            get { return _Type; }
            set { _Type = value; }
        }
        public string Value
        {
            get { return _Value; }
            set { _Value = value; }
        }
        public string Client
        {
            get { return _Client; }
            set { _Client = value; }
        }
    }
    /// <summary>
    /// ODBC data source entry: DSN name, driver, platform and connection string, plus Group and
    /// Not; its backing fields are lower case.
    /// </summary>
    public class MyODBC
    {
        private bool _not;
        private string _group;
        private string _dsn;
        private string _driver;
        private string _platform;
        private string _cnnString;

        /// <summary>
        /// All four arguments are strings stored in argument order, so the compiler does not catch
        /// a mix-up between, for example, driver and platform.
        /// </summary>
        public MyODBC(string dsn, string driver, string platform, string cnnString)
        {
            _dsn = dsn;
            _driver = driver;
            _platform = platform;
            _cnnString = cnnString;
        }

        /// <summary>
        /// The connection string is written into the text as it is, after the dsn, driver and
        /// platform values.
        /// </summary>
        public string print()
        {
            return "ODBC - group: " + _group + " not: " + _not.ToString() + " dsn: " + _dsn + " driver: " + _driver + " platform " + _platform + " cnnString: " + _cnnString ;
        }
        public string printEmptyGroup()
        {
            return "ODBC - dsn: " + _dsn + " driver: " + _driver + " platform: " + _platform + " cnnString: " + _cnnString;
        }

        public bool Not
        {
            get { return _not; }
            set { _not = value; }
        }
        public string Group
        {
            get { return _group; }
            set { _group = value; }
        }
        public string Dsn
        {
            get { return _dsn; }
            set { _dsn = value; }
        }
        public string Driver
        {
            get { return _driver; }
            set { _driver = value; }
        }
        public string Platform
        {
            get { return _platform; }
            set { _platform = value; }
        }
        public string CnnString
        {
            get { return _cnnString; }
            set { _cnnString = value; }
        }
    }
}
