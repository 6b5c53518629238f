/*
 * Describes each kind of session setting as a small mutable object: printers, drive substitutions
 * and mappings, registry and script files, file type entries, default browser and printer, print
 * delays, ODBC data sources, drive visibility, start menu path and log retention. Each type takes
 * its values through a constructor and keeps them in fields that its get/set properties read and
 * write directly. Each type also turns those values into one line of text with print. Types that
 * carry a group also have a constructor without group and not, and a printEmptyGroup that leaves
 * those two out. No value is checked or converted, and instances share no state.
 */
using System;
using System.Collections.Generic;

    /// <summary>
    /// Objects
    /// </summary>
    public class Objects
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Objects"/> class.
        /// </summary>
        public Objects()
        {
        }
        /// <summary>
        /// MyPrinters
        /// </summary>
        public class MyPrinters
        {
            /// <summary>
            /// These four fields back the properties one to one. The setters store whatever they
            /// are given, so empty or null strings and any mix of flags stay as they are until
            /// print reads them.
            /// </summary>
            private bool _Not;
            /// <summary>
            /// Stays null when the object is built with the constructor that has no group. print
            /// then shows nothing after "group:", because string concatenation treats null as an
            /// empty string.
            /// </summary>
            private string _Group;
            private string _Path;
            /// <summary>
            /// Stored and shown in the summary only. Nothing in this class skips or changes
            /// anything when it is false, so any decision based on it is made by the code that
            /// reads Enable.
            /// </summary>
            private bool _Enable;

            public MyPrinters(bool not, string group, string path)
            {
                _Group = group;
                _Path = path;
                _Not = not;
            }
            /// <summary>
            /// Initializes a new instance of the <see cref="Objects.MyPrinters"/> class. with group
            /// </summary>
            /// <param name="not"></param>
            /// <param name="group"></param>
            /// <param name="path"></param>
            /// <param name="enable"></param> 
            public MyPrinters(bool not, string group, string path, bool enable)
            {
                // The parameter order is not, group, path, enable, and all four fields are set. A
                // later print therefore shows exactly the values the caller passed, with no
                // defaults involved.
                _Group = group;
                _Path = path;
                _Not = not;
                _Enable = enable;
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="Objects.MyPrinters"/> class. without group
            /// </summary>
            public MyPrinters(string path, bool enable)
            {
                // Only path and enable are set here, so _Not keeps the default false and _Group
                // the default null. printEmptyGroup is the summary that matches objects built this
                // way, since it leaves out both of those fields.
                _Path = path;
                _Enable = enable;
            }

            /// <summary>
            /// Prints this instance.
            /// </summary>
            /// <returns></returns>
            public string print() { return "Printers - group: " + _Group + " not: " + _Not.ToString() + " path: " + _Path + " enable: " + _Enable.ToString(); }

            /// <summary>
            /// Prints the empty group.
            /// </summary>
            /// <returns></returns>
            public string printEmptyGroup() { return "Printers - path: " + _Path + " enable: " + _Enable.ToString(); }

            /// <summary>
            /// Gets or sets the not.
            /// </summary>
            /// <value>
            /// The not.
            /// </value>
            public bool Not
            {
                // Reads the same field that print writes out as "not: True" or "not: False", so
                // the property and the summary always agree.
                get
                {
                    return _Not;
                }

                // Changing Not after construction changes only what print reports. No other member
                // of this class reads the flag.
                set
                {
                    _Not = value;
                }
            }

            /// <summary>
            /// Gets or sets the group.
            /// </summary>
            /// <value>
            /// The group.
            /// </value>
            public string Group
            {
                get
                {
                    return _Group;
                }

                // Setting a group on an object built with the shorter constructor makes print show
                // it. printEmptyGroup still leaves it out, so the caller decides which summary
                // fits the object.
                set
                {
                    _Group = value;
                }
            }

            /// <summary>
            /// Gets or sets the path.
            /// </summary>
            /// <value>
            /// The path.
            /// </value>
            public string Path
            {
                get
                {
                    return _Path;
                }

                // The path is stored as given, without trimming, normalising or checking that it
                // exists.
                set
                {
                    _Path = value;
                }
            }

            /// <summary>
            /// Gets or sets the enable.
            /// </summary>
            /// <value>
            /// The enable.
            /// </value>
            public bool Enable
            {
                get
                {
                    return _Enable;
                }

                // Toggling Enable is reflected at once in both print and printEmptyGroup, because
                // both read this field when called.
                set
                {
                    _Enable = value;
                }
            }
        }

        /// <summary>
        /// MySubst
        /// </summary>
        public class MySubst
        {
            /// <summary>
            /// Uses the same layout as the printer entry, plus a drive letter. The letter and the
            /// path are kept as separate strings, and both are printed verbatim.
            /// </summary>
            private bool _Not;
            private string _Group;
            private string _Letter; // X: X stands for letter
            private string _Path;
            private bool _Enable;

            public MySubst(bool not, string group, string letter, string path)
            {
                _Not = not;
                _Group = group;
                _Letter = letter;
                _Path = path;
            }
            /// <summary>
            /// Initializes a new instance of the <see cref="Objects.MySubst"/> class. with group
            /// </summary>
            /// <param name="not"></param>
            /// <param name="group"></param>
            /// <param name="letter"></param>
            /// <param name="path"></param>
            /// <param name="enable"></param> 
            public MySubst(bool not, string group, string letter, string path, bool enable)
            {
                // The parameter order is not, group, letter, path, enable. Letter and path are
                // both strings, so passing them the wrong way round still compiles and simply
                // swaps them in the summary.
                _Not = not;
                _Group = group;
                _Letter = letter;
                _Path = path;
                _Enable = enable;
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="Objects.MySubst"/> class. without group
            /// </summary>
            /// <param name="letter"></param>
            /// <param name="path"></param>
            /// <param name="enable"></param>
            public MySubst(string letter, string path, bool enable)
            {
                // The not flag stays false and the group stays null. For example, new
                // MySubst("S:", @"C:\Work", true) gives print "Subst - group:  not: False letter:
                // S: path: C:\Work enable: True" and printEmptyGroup "Subst - letter: S: path:
                // C:\Work enable: True".
                _Letter = letter;
                _Path = path;
                _Enable = enable;
            }

            /// <summary>
            /// Prints this instance.
            /// </summary>
            /// <returns></returns>
            public string print() { return "Subst - group: " + _Group + " not: " + _Not.ToString() + " letter: " + _Letter + " path: " + _Path + " enable: " + _Enable.ToString(); }
            /// <summary>
            /// Prints the empty group.
            /// </summary>
            /// <returns></returns>
            public string printEmptyGroup() { return "Subst - letter: " + _Letter + " path: " + _Path + " enable: " + _Enable.ToString(); }

            /// <summary>
            /// Gets or sets the not.
            /// </summary>
            /// <value>
            /// The not.
            /// </value>
            public bool Not
            {
                // Returns the flag exactly as last set by a constructor or the setter. It is false
                // for every object made with the shorter constructor.
                get
                {
                    return _Not;
                }

                set
                {
                    _Not = value;
                }
            }

            /// <summary>
            /// Gets or sets the group.
            /// </summary>
            /// <value>
            /// The group.
            /// </value>
            public string Group
            {
                // Returns null for objects made with the shorter constructor until a value is
                // assigned through the setter.
                get
                {
                    return _Group;
                }

                set
                {
                    _Group = value;
                }
            }

            /// <summary>
            /// Gets or sets the letter.
            /// </summary>
            /// <value>
            /// The letter.
            /// </value>
            public string Letter
            {
                // The letter is returned with whatever format the caller supplied. Nothing adds or
                // strips a colon, and nothing forces upper case.
                get
                {
                    return _Letter;
                }

                // Accepts any string, including an empty one or one with several characters. The
                // new value appears in the next call to either summary.
                set
                {
                    _Letter = value;
                }
            }

            /// <summary>
            /// Gets or sets the path.
            /// </summary>
            /// <value>
            /// The path.
            /// </value>
            public string Path
            {
                get
                {
                    return _Path;
                }

                // Replaces the path the entry points at. No check ties the path to the letter.
                set
                {
                    _Path = value;
                }
            }

            /// <summary>
            /// Gets or sets the enable.
            /// </summary>
            /// <value>
            /// The enable.
            /// </value>
            public bool Enable
            {
                get
                {
                    return _Enable;
                }

                // Reads and writes the same field that both summaries print, so the text always
                // shows the current state.
                set
                {
                    _Enable = value;
                }
            }
        }

        /// <summary>
        /// MyRegistry
        /// </summary>
        public class MyRegistry
        {
            /// <summary>
            /// Holds a file reference plus two flags, enable and once. Like the other grouped
            /// entries, it also stores a not flag and a group.
            /// </summary>
            private bool _Not;
            private string _Group;
            private bool _Enable;
            /// <summary>
            /// Stored and printed as "once: True" or "once: False". How a run-once entry is tracked
            /// is handled by code that reads the Once property.
            /// </summary>
            private bool _Once;
            private string _File;
            /// <summary>
            /// Initializes a new instance of the <see cref="Objects.MyRegistry"/> class. with group
            /// </summary>
            /// <param name="not">if set to <c>true</c> [not].</param>
            /// <param name="group">The group.</param>
            /// <param name="enable">if set to <c>true</c> [enable].</param>
            /// <param name="once">if set to <c>true</c> [once].</param>
            /// <param name="file">The file.</param>
            public MyRegistry(bool not, string group, bool enable, bool once, string file)
            {
                // The parameter order is not, group, enable, once, file. Enable and once are
                // neighbouring booleans, so swapping them compiles without warning and silently
                // reverses their meaning in the stored entry.
                _Not = not;
                _Group = group;
                _Enable = enable;
                _Once = once;
                _File = file;
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="Objects.MyRegistry"/> class. without group
            /// </summary>
            /// <param name="enable"></param>
            /// <param name="once"></param>
            /// <param name="file"></param>
            public MyRegistry(bool enable, bool once, string file)
            {
                // Sets only enable, once and file, leaving not false and group null. Note that
                // here the booleans come first and the file comes last.
                _Enable = enable;
                _Once = once;
                _File = file;
            }

            /// <summary>
            /// Prints this instance.
            /// </summary>
            /// <returns></returns>
            public string print()
            {
                // For an entry built as new MyRegistry(true, false, "a.reg"), this returns
                // "Registry - group:  not: False enable: True once: False file: a.reg". The null
                // group adds nothing after "group:".
                return "Registry - group: " + _Group + " not: " + _Not.ToString() + " enable: " + _Enable.ToString() + " once: " + _Once.ToString() + " file: " + _File;
            }
            /// <summary>
            /// Prints the empty group.
            /// </summary>
            /// <returns></returns>
            public string printEmptyGroup()
            {
                // For the same entry, this returns "Registry - enable: True once: False file:
                // a.reg". Group and not are left out even when they hold values.
                return "Registry - enable: " + _Enable.ToString() + " once: " + _Once.ToString() + " file: " + _File;
            }

            /// <summary>
            /// Gets or sets the not.
            /// </summary>
            /// <value>
            /// The not.
            /// </value>
            public bool Not
            {
                // Returns the stored flag. Of the members shown, only print and this getter read
                // it.
                get
                {
                    return _Not;
                }

                set
                {
                    _Not = value;
                }
            }

            /// <summary>
            /// Gets or sets the group.
            /// </summary>
            /// <value>
            /// The group.
            /// </value>
            public string group
            {
                // Unlike the other entry types, this property is spelled group in lower case.
                // Callers must use that exact spelling, because C# member names are
                // case-sensitive.
                get
                {
                    return _Group;
                }

                set
                {
                    _Group = value;
                }
            }

            /// <summary>
            /// Gets or sets the file.
            /// </summary>
            /// <value>
            /// The file.
            /// </value>
            public string File
            {
                get
                {
                    return _File;
                }

                // The file name or path is kept verbatim. It is not opened, checked or resolved
                // here.
                set
                {
                    _File = value;
                }
            }

            /// <summary>
            /// Gets or sets the enable.
            /// </summary>
            /// <value>
            /// The enable.
            /// </value>
            public bool Enable
            {
                get
                {
                    return _Enable;
                }

                set
                {
                    _Enable = value;
                }
            }

            /// <summary>
            /// Gets or sets the once.
            /// </summary>
            /// <value>
            /// The once.
            /// </value>
            public bool Once
            {
                get
                {
                    return _Once;
                }

                // Changing Once after construction affects only what the summaries report and what
                // callers read back.
                set
                {
                    _Once = value;
                }
            }

        }

        /// <summary>
        /// MyScripts
        /// </summary>
        public class MyScripts
        {
            #region Variables
            /// <summary>
            /// Has the same fields as the registry entry plus _RunAsAdmin, which both summaries
            /// append at the end.
            /// </summary>
            private bool _Not;
            private string _Group;
            private bool _Enable;
            private bool _Once;
            private string _File;
            /// <summary>
            /// Stored and reported only. This class launches nothing, so any elevation decision
            /// belongs to the code that reads RunAsAdmin.
            /// </summary>
            private bool _RunAsAdmin;
            #endregion
            /// <summary>
            /// Initializes a new instance of the <see cref="Objects.MyScripts" /> class.
            /// </summary>
            /// <param name="not">if set to <c>true</c> [not].</param>
            /// <param name="Group">The group.</param>
            /// <param name="enable">if set to <c>true</c> [enable].</param>
            /// <param name="once">if set to <c>true</c> [once].</param>
            /// <param name="file">The file.</param>
            /// <param name="runasadmin">if set to <c>true</c> [runasadmin].</param>
            public MyScripts(bool not, string Group, bool enable, bool once, string file, bool runasadmin)
            {
                // The parameter order is not, Group, enable, once, file, runasadmin. Five of the
                // six are flags or strings in adjacent positions, so a misplaced argument compiles
                // silently and only shows up in the printed text.
                _Not = not;
                _Group = Group;
                _Enable = enable;
                _Once = once;
                _File = file;
                _RunAsAdmin = runasadmin;
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="Objects.MyScripts"/> class.
            /// </summary>
            /// <param name="enable"></param>
            /// <param name="once"></param>
            /// <param name="file"></param>
            /// <param name="runasadmin"></param>
            public MyScripts(bool enable, bool once, string file, bool runasadmin)
            {
                // Omits not and group, which stay false and null. The remaining order matches the
                // long constructor with its first two arguments removed.
                _Enable = enable;
                _Once = once;
                _File = file;
                _RunAsAdmin = runasadmin;
            }

            /// <summary>
            /// Prints this instance.
            /// </summary>
            /// <returns></returns>
            public string print()
            {
                // For new MyScripts(true, true, "logon.cmd", false), this returns "Script - group:
                // not: False enable: True once: True file: logon.cmd run as admin: False".
                return "Script - group: " + _Group + " not: " + _Not.ToString() + " enable: " + _Enable.ToString() + " once: " + _Once.ToString() + " file: " + _File + " run as admin: " + _RunAsAdmin.ToString();
            }

            /// <summary>
            /// Prints the empty group.
            /// </summary>
            /// <returns></returns>
            public string printEmptyGroup()
            {
                // For the same object, this returns "Script - enable: True once: True file:
                // logon.cmd run as admin: False". Only the group and not parts are dropped.
                return "Script - enable: " + _Enable.ToString() + " once: " + _Once.ToString() + " file: " + _File + " run as admin: " + _RunAsAdmin.ToString();
            }

            /// <summary>
            /// Gets or sets a value indicating whether [run as administrator].
            /// </summary>
            /// <value>
            ///   <c>true</c> if [run as administrator]; otherwise, <c>false</c>.
            /// </value>
            public bool RunAsAdmin
            {
                // Returns the flag as last set. Objects from either constructor always have it set
                // explicitly, because both constructors take it.
                get
                {
                    return _RunAsAdmin;
                }

                // Assigning here is the only way to change the flag after construction, because
                // the field is private.
                set
                {
                    _RunAsAdmin = value;
                }
            }

            /// <summary>
            /// Gets or sets the not.
            /// </summary>
            /// <value>
            /// The not.
            /// </value>
            public bool Not
            {
                get
                {
                    return _Not;
                }

                set
                {
                    _Not = value;
                }
            }

            /// <summary>
            /// Gets or sets the group.
            /// </summary>
            /// <value>
            /// The group.
            /// </value>
            public string Group
            {
                // Returns the value passed as Group to the long constructor, or null after the
                // short one unless it has been set since.
                get
                {
                    return _Group;
                }

                set
                {
                    _Group = value;
                }
            }

            /// <summary>
            /// Gets or sets the file.
            /// </summary>
            /// <value>
            /// The file.
            /// </value>
            public string File
            {
                get
                {
                    return _File;
                }

                // Accepts any string. An empty or null file still prints, showing nothing after
                // "file:".
                set
                {
                    _File = value;
                }
            }

            /// <summary>
            /// Gets or sets the enable.
            /// </summary>
            /// <value>
            /// The enable.
            /// </value>
            public bool Enable
            {
                get
                {
                    return _Enable;
                }

                // Changes the value that both summaries print next time they are called.
                set
                {
                    _Enable = value;
                }
            }

            /// <summary>
            /// Gets or sets the once.
            /// </summary>
            /// <value>
            /// The once.
            /// </value>
            public bool Once
            {
                get
                {
                    return _Once;
                }

                set
                {
                    _Once = value;
                }
            }
        }

        /// <summary>
        /// MyFTA
        /// </summary>
        public class MyFiletype
        {
            #region Variables
            /// <summary>
            /// The extension
            /// </summary>
            public string _Extension;
            /// <summary>
            /// The application
            /// </summary>
            public string _App;
            /// <summary>
            /// The executable
            /// </summary>
            public string _Executable;
            /// <summary>
            /// The command
            /// </summary>
            public string _Command;
            /// <summary>
            /// The once
            /// </summary>
            public bool _RunOnce;
            /// <summary>
            /// The not
            /// </summary>
            public bool _Not = false;
            /// <summary>
            /// The group
            /// </summary>
            public string _Group = "";
            /// <summary>
            /// The enable
            /// </summary>
            public bool _Enable = true;
            #endregion
            public MyFiletype(bool not, string group, string extension, string app, string executable, string command, bool runOnce)
            {
                _Not = not;
                _Group = group;
                _Extension = extension;
                _App = app;
                _Executable = executable;
                _Command = command;
                _RunOnce = runOnce;
            }
            /// <summary>
            /// Initializes a new instance of the <see cref="Objects.MyFiletype"/> class.
            /// </summary>
            /// <param name="not">if set to <c>true</c> [not].</param>
            /// <param name="group">The group.</param>
            /// <param name="extension">The extension.</param>
            /// <param name="app">The application.</param>
            /// <param name="executable">The executable.</param>
            /// <param name="command">The command.</param>
            /// <param name="runOnce">if set to <c>true</c> [run once].</param>
            /// <param name="enable">if set to <c>true</c> [enable].</param>
            public MyFiletype(bool not, string group, string extension, string app, string executable, string command, bool runOnce, bool enable)
            {
                // Field initializers run before the constructor body, so the values passed here
                // replace the defaults of false, empty string and true. Because the fields are
                // public, they can also be changed directly after construction.
                _Not = not;
                _Group = group;
                _Extension = extension;
                _App = app;
                _Executable = executable;
                _Command = command;
                _RunOnce = runOnce;
                // The enable argument always overrides the default true set by the field
                // initializer.
                _Enable = enable;
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="Objects.MyFiletype"/> class.
            /// </summary>
            /// <param name="extension">The extension.</param>
            /// <param name="app">The application.</param>
            /// <param name="executable">The executable.</param>
            /// <param name="command">The command.</param>
            /// <param name="runOnce">if set to <c>true</c> [run once].</param>
            /// <param name="enable">if set to <c>true</c> [enable].</param>
            public MyFiletype(string extension, string app, string executable, string command, bool runOnce, bool enable)
            {
                // Does not touch _Not or _Group, so they keep their initializer values, false and
                // an empty string. Unlike the other entry types, the group here is therefore ""
                // rather than null.
                _Extension = extension;
                _App = app;
                _Executable = executable;
                _Command = command;
                _RunOnce = runOnce;
                // The enable argument still overrides the default true, so an entry built with
                // false is disabled even without a group.
                _Enable = enable;
            }

            /// <summary>
            /// Prints this instance.
            /// </summary>
            /// <returns></returns>
            public string print()
            {
                // For new MyFiletype(".txt", "Editor", @"C:\Apps\ed.exe", "\"%1\"", false, true),
                // this returns "FTA - group:  not: False extension: .txt app: Editor executable:
                // C:\Apps\ed.exe command: "%1" runOnce: False enable: True".
                return "FTA - group: " + _Group + " not: " + _Not.ToString() + " extension: " + _Extension + " app: " + _App + " executable: " + _Executable + " command: " + _Command + " runOnce: " + _RunOnce.ToString() + " enable: " + _Enable.ToString();
            }

            /// <summary>
            /// Prints the empty group.
            /// </summary>
            /// <returns></returns>
            public string printEmptyGroup()
            {
                // Prints the same values without group and not. The four string fields appear in
                // constructor order, followed by the two flags.
                return "FTA - extension: " + _Extension + " app: " + _App + " executable: " + _Executable + " command: " + _Command + " runOnce: " + _RunOnce.ToString() + " enable: " + _Enable.ToString();
            }

            /// <summary>
            /// Gets or sets the not.
            /// </summary>
            /// <value>
            /// The _ not.
            /// </value>
            public bool Not
            {
                // Because _Not is also a public field, writing obj._Not and writing obj.Not change
                // the same storage. Both routes give the same result in print.
                get
                {
                    return _Not;
                }
                set
                {
                    _Not = value;
                }
            }

            /// <summary>
            /// Gets or sets the group.
            /// </summary>
            /// <value>
            /// The group.
            /// </value>
            public string Group
            {
                // Returns an empty string, not null, for entries built without a group, since the
                // field initializer sets "" and the short constructor leaves it alone.
                get
                {
                    return _Group;
                }
                set
                {
                    _Group = value;
                }
            }

            /// <summary>
            /// Gets or sets the extension.
            /// </summary>
            /// <value>
            /// The extension.
            /// </value>
            public string Extension
            {
                // The extension is returned exactly as supplied. No leading dot is added or
                // required.
                get
                {
                    return _Extension;
                }
                // Extension, App, Executable and Command are four adjacent string parameters in
                // both constructors. Swapping any two still compiles, and the swap is visible only
                // in the printed text.
                set
                {
                    _Extension = value;
                }
            }

            /// <summary>
            /// Gets or sets the application.
            /// </summary>
            /// <value>
            /// The application.
            /// </value>
            public string App
            {
                get
                {
                    return _App;
                }
                set
                {
                    _App = value;
                }
            }

            /// <summary>
            /// Gets or sets the executable.
            /// </summary>
            /// <value>
            /// The executable.
            /// </value>
            public string Executable
            {
                get
                {
                    return _Executable;
                }
                // Stores the executable path verbatim. Existence and quoting are left to the
                // caller.
                set
                {
                    _Executable = value;
                }
            }

            /// <summary>
            /// Gets or sets the command.
            /// </summary>
            /// <value>
            /// The command.
            /// </value>
            public string Command
            {
                get
                {
                    return _Command;
                }
                // Holds the command text as given, including any quotes or placeholders. The
                // summary prints it unchanged.
                set
                {
                    _Command = value;
                }
            }

            /// <summary>
            /// Gets or sets a value indicating whether [run once].
            /// </summary>
            /// <value>
            ///   <c>true</c> if [run once]; otherwise, <c>false</c>.
            /// </value>
            public bool RunOnce
            {
                get
                {
                    return _RunOnce;
                }
                // Changes only the stored flag and the runOnce part of the summaries.
                set
                {
                    _RunOnce = value;
                }
            }

            /// <summary>
            /// Gets or sets the enable.
            /// </summary>
            /// <value>
            /// The enable.
            /// </value>
            public bool Enable
            {
                get
                {
                    return _Enable;
                }
                set
                {
                    _Enable = value;
                }
            }
        }

        /// <summary>
        /// MyDefBrowser
        /// </summary>
        public class MyDefBrowser
        {
            #region Variables
            /// <summary>
            /// Holds a single application string plus once and enable. Like the other grouped
            /// entries, it also stores not and group.
            /// </summary>
            private bool _Not;
            private string _Group;
            private string _Application;
            private bool _Once;
            private bool _Enable;
            #endregion
            public MyDefBrowser(bool not, string group, string application, bool once)
            {
                _Not = not;
                _Group = group;
                _Application = application;
                _Once = once;
            }
            /// <summary>
            /// Initializes a new instance of the <see cref="Objects.MyDefBrowser" /> class.
            /// </summary>
            /// <param name="not">if set to <c>true</c> [not].</param>
            /// <param name="group">The group.</param>
            /// <param name="application">The application.</param>
            /// <param name="once">if set to <c>true</c> [once].</param>
            /// <param name="enable">if set to <c>true</c> [enable].</param>
            public MyDefBrowser(bool not, string group, string application, bool once, bool enable)
            {
                // The parameter order is not, group, application, once, enable. print lists once
                // before application, so the printed order does not follow the constructor.
                _Not = not;
                _Group = group;
                _Application = application;
                _Once = once;
                _Enable = enable;
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="Objects.MyDefBrowser"/> class.
            /// </summary>
            /// <param name="application">The application.</param>
            /// <param name="once">if set to <c>true</c> [once].</param>
            /// <param name="enable">if set to <c>true</c> [enable].</param>
            public MyDefBrowser( string application, bool once, bool enable)
            {
                // Leaves not false and group null. The parameter order is application, once,
                // enable.
                _Application = application;
                _Once = once;
                _Enable = enable;
            }

            /// <summary>
            /// Prints this instance.
            /// </summary>
            /// <returns></returns>
            public string print()
            {
                // For new MyDefBrowser("browser.exe", false, true), this returns "Default browser
                // - group:  not: False once: False application: browser.exe enable: True".
                return "Default browser - group: " + _Group + " not: " + _Not.ToString() + " once: " + _Once.ToString() + " application: " + _Application + " enable: " + _Enable.ToString();
            }

            /// <summary>
            /// Prints the empty group.
            /// </summary>
            /// <returns></returns>
            public string printEmptyGroup()
            {
                // For the same object, this returns "Default browser - once: False application:
                // browser.exe enable: True".
                return "Default browser - once: " + _Once.ToString() + " application: " + _Application + " enable: " + _Enable.ToString();
            }

            /// <summary>
            /// Gets or sets the not.
            /// </summary>
            /// <value>
            /// The not.
            /// </value>
            public bool Not
            {
                get
                {
                    return _Not;
                }

                set
                {
                    _Not = value;
                }
            }

            /// <summary>
            /// Gets or sets the group.
            /// </summary>
            /// <value>
            /// The group.
            /// </value>
            public string Group
            {
                get
                {
                    return _Group;
                }

                set
                {
                    _Group = value;
                }
            }

            /// <summary>
            /// Gets or sets the application.
            /// </summary>
            /// <value>
            /// The application.
            /// </value>
            public string Application
            {
                // Returns the application text as stored. Nothing here checks it against installed
                // programs.
                get
                {
                    return _Application;
                }

                set
                {
                    _Application = value;
                }
            }

            /// <summary>
            /// Gets or sets the once.
            /// </summary>
            /// <value>
            /// The once.
            /// </value>
            public bool Once
            {
                get
                {
                    return _Once;
                }

                // Changes the once flag that both summaries report.
                set
                {
                    _Once = value;
                }
            }

            /// <summary>
            /// Gets or sets the enable.
            /// </summary>
            /// <value>
            /// The enable.
            /// </value>
            public bool Enable
            {
                get
                {
                    return _Enable;
                }

                set
                {
                    _Enable = value;
                }
            }
        }

        /// <summary>
        /// MyLogsHistory
        /// </summary>
        public class MyLogsHistory
        {
            #region Variables
            /// <summary>
            /// Any int is accepted, including zero or negative numbers. Neither the constructor nor
            /// the setter limits the range.
            /// </summary>
            private int _Days;
            #endregion
            /// <summary>
            /// Initializes a new instance of the <see cref="Objects.MyLogsHistory" /> class.
            /// </summary>
            /// <param name="days">The days.</param>
            public MyLogsHistory(int days)
            {
                // This type has only one constructor and no group, not or enable. Every instance
                // therefore carries exactly one number.
                _Days = days;
            }

            /// <summary>
            /// Prints this instance.
            /// </summary>
            /// <returns></returns>
            public string print()
            {
                // For new MyLogsHistory(30), this returns "Log history - days: 30". There is no
                // printEmptyGroup here, because the type has no group.
                return "Log history - days: " + _Days.ToString();
            }
            /// <summary>
            /// Gets or sets the days.
            /// </summary>
            /// <value>
            /// The days.
            /// </value>
            public int Days
            {
                get
                {
                    return _Days;
                }

                // The new day count is used by the next print and by any caller reading Days. No
                // other state depends on it.
                set
                {
                    _Days = value;
                }
            }
        }

        /// <summary>
        /// MyStartMenu
        /// </summary>
        public class MyStartMenu
        {
            #region Variables
            /// <summary>
            /// Holds a single path with no group or flags. The type has one constructor and only
            /// print for a summary.
            /// </summary>
            private string _Path;
            #endregion
            /// <summary>
            /// Initializes a new instance of the <see cref="Objects.MyStartMenu" /> class.
            /// </summary>
            /// <param name="path">The path.</param>
            public MyStartMenu(string path)
            {
                // The path is stored as given. Null is kept and prints as nothing after "path: ".
                _Path = path;
            }

            /// <summary>
            /// Prints this instance.
            /// </summary>
            /// <returns></returns>
            public string print()
            {
                // For new MyStartMenu(@"C:\Menu"), this returns "Start menu - path: C:\Menu".
                return "Start menu - path: " + _Path;
            }

            /// <summary>
            /// Gets or sets the path.
            /// </summary>
            /// <value>
            /// The path.
            /// </value>
            public string Path
            {
                get
                {
                    return _Path;
                }

                // Replaces the stored path. No check or normalisation is applied.
                set
                {
                    _Path = value;
                }
            }
        }

        /// <summary>
        /// MyPrintDelay
        /// </summary>
        public class MyPrintDelay
        {
            #region Variables
            /// <summary>
            /// The delay
            /// </summary>
            public int _Delay;
            /// <summary>
            /// The enable
            /// </summary>
            public bool _Enable;
            #endregion
            /// <summary>
            /// Initializes a new instance of the <see cref="Objects.MyPrintDelay" /> class.
            /// </summary>
            /// <param name="delay">The delay.</param>
            /// <param name="enable">if set to <c>true</c> [enable].</param>
            public MyPrintDelay(int delay, bool enable)
            {
                // Takes delay first and enable second, which is the reverse of the default-printer
                // entry's constructor. Passing arguments by position needs care, although mixing
                // int and bool would not compile.
                _Delay = delay;
                _Enable = enable;
            }

            /// <summary>
            /// Prints this instance.
            /// </summary>
            /// <returns></returns>
            public string print()
            {
                // For new MyPrintDelay(5, true), this returns "Print delay - seconds: 5 - enable:
                // True". The word seconds appears only in this text, and the number is never
                // converted.
                return "Print delay - seconds: " + _Delay.ToString() + " - enable: " + _Enable.ToString();
            }

            /// <summary>
            /// Gets or sets the enable.
            /// </summary>
            /// <value>
            /// The enable.
            /// </value>
            public bool Enable
            {
                get
                {
                    return _Enable;
                }

                // The backing field is public as well, so _Enable and Enable are two routes to the
                // same value.
                set
                {
                    _Enable = value;
                }
            }
            /// <summary>
            /// Gets or sets the delay.
            /// </summary>
            /// <value>
            /// The delay.
            /// </value>
            public int Delay
            {
                get
                {
                    return _Delay;
                }

                // Any int is accepted, including zero or a negative value. It is stored and
                // printed as given.
                set
                {
                    _Delay = value;
                }
            }
        }

        /// <summary>
        /// MySetDefPrt
        /// </summary>
        public class MySetDefPrt
        {
            #region Variables
            /// <summary>
            /// The enable
            /// </summary>
            public bool _Enable;
            /// <summary>
            /// The delay
            /// </summary>
            public int _Delay;
            #endregion
            /// <summary>
            /// Initializes a new instance of the <see cref="Objects.MySetDefPrt" /> class.
            /// </summary>
            /// <param name="enable">if set to <c>true</c> [enable].</param>
            /// <param name="delay">The delay.</param>
            public MySetDefPrt(bool enable, int delay)
            {
                // Takes enable first and delay second, the reverse of MyPrintDelay. The field
                // initial values come only from these two arguments.
                _Enable = enable;
                _Delay = delay;
            }

            /// <summary>
            /// Prints this instance.
            /// </summary>
            /// <returns></returns>
            public string print()
            {
                // For new MySetDefPrt(true, 10), this returns "Set default printer - enable: True
                // - delay: 10". Unlike the print delay summary, this one names no unit.
                return "Set default printer - enable: " + _Enable.ToString() + " - delay: " + _Delay.ToString();
            }

            /// <summary>
            /// Gets or sets the enable.
            /// </summary>
            /// <value>
            /// The enable.
            /// </value>
            public bool Enable
            {
                get
                {
                    return _Enable;
                }

                set
                {
                    _Enable = value;
                }
            }
            /// <summary>
            /// Gets or sets the delay.
            /// </summary>
            /// <value>
            /// The delay.
            /// </value>
            public int Delay
            {
                get
                {
                    return _Delay;
                }

                set
                {
                    // Stores the number unchanged. The public _Delay field gives direct access to
                    // the same value.
                    _Delay = value;
                }
            }
        }

        /// <summary>
        /// MySessionPrintRegistry
        /// </summary>
        public class MySessionPrintRegistry
        {
            #region Variables
            /// <summary>
            /// The path
            /// </summary>
            private string _Path;
            /// <summary>
            /// The value
            /// </summary>
            private string _Value;
            #endregion
            /// <summary>
            /// Initializes a new instance of the <see cref="Objects.MySessionPrintRegistry" /> class.
            /// </summary>
            /// <param name="path">The path.</param>
            /// <param name="value">The value.</param>
            public MySessionPrintRegistry(string path, string value)
            {
                // Stores a path and a value as two plain strings. Neither is parsed or checked
                // against the registry.
                _Path = path;
                _Value = value;
            }

            /// <summary>
            /// Prints this instance.
            /// </summary>
            /// <returns></returns>
            public string print()
            {
                // For new MySessionPrintRegistry(@"Software\Example", "1"), this returns "Session
                // print registry - path: Software\Example value: 1".
                return "Session print registry - path: " + _Path + " value: " + _Value;
            }

            /// <summary>
            /// Gets or sets the path.
            /// </summary>
            /// <value>
            /// The path.
            /// </value>
            public string Path
            {
                get
                {
                    return _Path;
                }

                set
                {
                    _Path = value;
                }
            }
            /// <summary>
            /// Gets or sets the value.
            /// </summary>
            /// <value>
            /// The value.
            /// </value>
            public string Value
            {
                get
                {
                    return _Value;
                }

                set
                {
                    // Replaces the stored value text. The path is unaffected.
                    _Value = value;
                }
            }
        }

        /// <summary>
        /// MyPrintRegistry
        /// </summary>
        public class MyPrintRegistry
        {
            #region Variables
            /// <summary>
            /// The value
            /// </summary>
            private string _Value;

            #endregion
            /// <summary>
            /// Initializes a new instance of the <see cref="Objects.MyPrintRegistry" /> class.
            /// </summary>
            /// <param name="value">The value.</param>
            public MyPrintRegistry(string value)
            {
                // Holds one string, with no path, group or flags.
                _Value = value;
            }

            /// <summary>
            /// Prints this instance.
            /// </summary>
            /// <returns></returns>
            public string print()
            {
                // For new MyPrintRegistry("1"), this returns "Print registry - value: 1".
                return "Print registry - value: " + _Value;
            }

            /// <summary>
            /// Gets or sets the value.
            /// </summary>
            /// <value>
            /// The value.
            /// </value>
            public string Value
            {
                get
                {
                    return _Value;
                }

                set
                {
                    _Value = value;
                }
            }
        }

        /// <summary>
        /// MyDefaultPrinter
        /// </summary>
        public class MyDefaultPrinter
        {
            #region Variables
            /// <summary>
            /// The type
            /// </summary>
            private string _Type;
            /// <summary>
            /// The value
            /// </summary>
            private string _Value;
            /// <summary>
            /// The client
            /// </summary>
            private string _Client;
            #endregion
            /// <summary>
            /// Initializes a new instance of the <see cref="Objects.MyDefaultPrinter" /> class.
            /// </summary>
            /// <param name="type">The type.</param>
            /// <param name="value">The value.</param>
            /// <param name="client">The client.</param>
            public MyDefaultPrinter(string type, string value, string client)
            {
                // Stores type, value and client as plain strings in that order. All three are
                // strings, so a swapped argument compiles silently.
                _Type = type;
                _Value = value;
                _Client = client;
            }

            /// <summary>
            /// Prints this instance.
            /// </summary>
            /// <returns></returns>
            public string print()
            {
                // The summary contains only type and value. Client is kept and exposed by its
                // property but does not appear in this text.
                return "Default printer - type: " + _Type + " value: " + _Value;
            }

            /// <summary>
            /// Gets or sets the type.
            /// </summary>
            /// <value>
            /// The type.
            /// </value>
            public string Type
            {
                get
                {
                    return _Type;
                }

                set
                {
                    _Type = value;
                }
            }
            /// <summary>
            /// Gets or sets the value.
            /// </summary>
            /// <value>
            /// The value.
            /// </value>
            public string Value
            {
                get
                {
                    return _Value;
                }

                set
                {
                    _Value = value;
                }
            }
            /// <summary>
            /// Gets or sets the client.
            /// </summary>
            /// <value>
            /// The client.
            /// </value>
            public string Client
            {
                // Returns the client string exactly as passed to the constructor or last set.
                get
                {
                    return _Client;
                }

                set
                {
                    _Client = value;
                }
            }
        }

        /// <summary>
        /// MyODBC
        /// </summary>
        public class MyODBC
        {
            // ODBC   DSN=name|DRIVER={SQL Server}|Platform=32-Bit|CnnString=xyz
            #region Variables
            private bool _not;
            /// <summary>
            /// These fields use lower-case names, unlike the other entry types, but follow the same
            /// pattern of one private field per public property.
            /// </summary>
            private string _group;
            private string _dsn;
            private string _driver;
            /// <summary>
            /// Kept as free text. Nothing limits it to particular values.
            /// </summary>
            private string _platform;
            /// <summary>
            /// Stored verbatim and written out in full by both summaries, so anything placed in it
            /// appears in the printed text.
            /// </summary>
            private string _cnnString;
            private bool _enable;
            #endregion
            public MyODBC(bool not, string group, string dsn, string driver, string platform, string cnnString)
            {
                _not = not;
                _group = group;
                _dsn = dsn;
                _driver = driver;
                _platform = platform;
                _cnnString = cnnString;
            }
            /// <summary>
            /// Initializes a new instance of the <see cref="Objects.MyODBC" /> class.
            /// </summary>
            /// <param name="not">if set to <c>true</c> [not].</param>
            /// <param name="group">The group.</param>
            /// <param name="dsn">The DSN.</param>
            /// <param name="driver">The driver.</param>
            /// <param name="platform">The platform.</param>
            /// <param name="cnnString">The connection string.</param>
            /// <param name="enable">if set to <c>true</c> [enable].</param>
            public MyODBC(bool not, string group, string dsn, string driver, string platform, string cnnString, bool enable)
            {
                // The parameter order is not, group, dsn, driver, platform, cnnString, enable. The
                // four adjacent strings can be swapped without a compile error.
                _not = not;
                _group = group;
                _dsn = dsn;
                _driver = driver;
                _platform = platform;
                _cnnString = cnnString;
                _enable = enable;
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="Objects.MyODBC"/> class.
            /// </summary>
            /// <param name="dsn">The DSN.</param>
            /// <param name="driver">The driver.</param>
            /// <param name="platform">The platform.</param>
            /// <param name="cnnString">The connection string.</param>
            /// <param name="enable">if set to <c>true</c> [enable].</param>
            public MyODBC(string dsn, string driver, string platform, string cnnString, bool enable)
            {
                // Leaves not false and group null. The remaining parameters keep the same order as
                // in the long constructor.
                _dsn = dsn;
                _driver = driver;
                _platform = platform;
                _cnnString = cnnString;
                // For an entry built as new MyODBC("Sales", "{SQL Server}", "32-Bit",
                // "Server=db1", true), printEmptyGroup returns "ODBC - dsn: Sales driver: {SQL
                // Server} platform: 32-Bit cnnString: Server=db1 enable: True".
                _enable = enable;
            }

            /// <summary>
            /// Prints this instance.
            /// </summary>
            /// <returns></returns>
            public string print() { return "ODBC - group: " + _group + " not: " + _not.ToString() + " dsn: " + _dsn + " driver: " + _driver + " platform: " + _platform + " cnnString: " + _cnnString + " enable: " + _enable.ToString(); }

            /// <summary>
            /// Prints the empty group.
            /// </summary>
            /// <returns></returns>
            public string printEmptyGroup() { return "ODBC - dsn: " + _dsn + " driver: " + _driver + " platform: " + _platform + " cnnString: " + _cnnString + " enable: " + _enable.ToString(); }

            /// <summary>
            /// Gets or sets the not.
            /// </summary>
            /// <value>
            /// The not.
            /// </value>
            public bool Not { 
                // Returns the stored flag. It is false for entries built without a group unless it
                // has been set since.
                get { 
                    return _not;
                } 
                set { 
                    _not = value;
                } }
            /// <summary>
            /// Gets or sets the group.
            /// </summary>
            /// <value>
            /// The group.
            /// </value>
            public string Group {
                get
                {
                    return _group;
                }
                // Assigning a group here makes print show it. printEmptyGroup never includes it.
                set
                {
                    _group = value;
                }
            }
            /// <summary>
            /// Gets or sets the DSN.
            /// </summary>
            /// <value>
            /// The DSN.
            /// </value>
            public string Dsn { 
                get { 
                    return _dsn; 
                } 
                // Replaces the data source name. It is not checked for uniqueness against other
                // entries.
                set { 
                    _dsn = value; 
                } 
            }
            /// <summary>
            /// Gets or sets the driver.
            /// </summary>
            /// <value>
            /// The driver.
            /// </value>
            public string Driver { 
                get { 
                    return _driver; 
                } 
                // The driver text is stored as given, braces included if supplied.
                set { 
                    _driver = value; 
                } 
            }
            /// <summary>
            /// Gets or sets the platform.
            /// </summary>
            /// <value>
            /// The platform.
            /// </value>
            public string Platform { 
                get { 
                    return _platform; 
                } 
                set { 
                    _platform = value; 
                } 
            }
            /// <summary>
            /// Gets or sets the connection string.
            /// </summary>
            /// <value>
            /// The connection string.
            /// </value>
            public string CnnString { 
                get { 
                    return _cnnString; 
                } 
                // Replaces the connection text. The new value is printed verbatim by both
                // summaries.
                set { 
                    _cnnString = value; 
                } 
            }
            /// <summary>
            /// Gets or sets the enable.
            /// </summary>
            /// <value>
            /// The enable.
            /// </value>
            public bool Enable {
                get
                {
                    return _enable;
                }
                set
                {
                    _enable = value;
                }
            }
        }
        /// <summary>
        /// MyMapping
        /// </summary>
        public class MyMapping
        {
            #region Variables
            /// <summary>
            /// Holds a letter, a name and a path, plus the usual not, group and enable.
            /// </summary>
            private bool _Not;
            private string _Group;
            private string _Letter; // X: X stands for letter
            private string _Name;
            private string _Path;
            private bool _Enable;
            #endregion	
            public MyMapping(bool not, string group, string letter, string name, string path)
            {
                _Not = not;
                _Group = group;
                _Letter = letter;
                _Name = name;
                _Path = path;
            }
            /// <summary>
            /// Initializes a new instance of the <see cref="Objects.MyMapping" /> class.
            /// </summary>
            /// <param name="not">if set to <c>true</c> [not].</param>
            /// <param name="group">The group.</param>
            /// <param name="letter">The letter.</param>
            /// <param name="name">The name.</param>
            /// <param name="path">The path.</param>
            /// <param name="enable">if set to <c>true</c> [enable].</param>
            public MyMapping(bool not, string group, string letter, string name, string path, bool enable)
            {
                // The parameter order is not, group, letter, name, path, enable. Letter, name and
                // path are adjacent strings, so swapping them compiles and only shows up in the
                // summary.
                _Not = not;
                _Group = group;
                _Letter = letter;
                _Name = name;
                _Path = path;
                _Enable = enable;
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="Objects.MyMapping"/> class.
            /// </summary>
            /// <param name="letter">The letter.</param>
            /// <param name="name">The name.</param>
            /// <param name="path">The path.</param>
            /// <param name="enable">if set to <c>true</c> [enable].</param>
            public MyMapping(string letter, string name, string path, bool enable)
            {
                // Leaves not false and group null. For new MyMapping("H:", "Home",
                // @"\\server\home", true), printEmptyGroup returns "Mapping - letter: H: name:
                // Home path: \\server\home enable: True".
                _Letter = letter;
                _Name = name;
                _Path = path;
                _Enable = enable;
            }

            /// <summary>
            /// Prints this instance.
            /// </summary>
            /// <returns></returns>
            public string print() { return "Mapping - group: " + _Group + " not: " + _Not.ToString() + " letter: " + _Letter + " name: " + _Name + " path: " + _Path + " enable: " + _Enable.ToString(); }
            /// <summary>
            /// Prints the empty group.
            /// </summary>
            /// <returns></returns>
            public string printEmptyGroup() { return "Mapping - letter: " + _Letter + " name: " + _Name + " path: " + _Path + " enable: " + _Enable.ToString(); }

            /// <summary>
            /// Gets or sets the not.
            /// </summary>
            /// <value>
            /// The not.
            /// </value>
            public bool Not
            {
                get
                {
                    return _Not;
                }

                set
                {
                    _Not = value;
                }
            }

            /// <summary>
            /// Gets or sets the group.
            /// </summary>
            /// <value>
            /// The group.
            /// </value>
            public string Group
            {
                get
                {
                    return _Group;
                }

                set
                {
                    _Group = value;
                }
            }

            /// <summary>
            /// Gets or sets the letter.
            /// </summary>
            /// <value>
            /// The letter.
            /// </value>
            public string Letter
            {
                get
                {
                    return _Letter;
                }

                // The letter is stored as given, with no check on length or format.
                set
                {
                    _Letter = value;
                }
            }

            /// <summary>
            /// Gets or sets the name.
            /// </summary>
            /// <value>
            /// The name.
            /// </value>
            public string Name
            {
                get
                {
                    return _Name;
                }

                // Replaces the name. It is kept separately from the path and appears between
                // letter and path in both summaries.
                set
                {
                    _Name = value;
                }
            }

            /// <summary>
            /// Gets or sets the path.
            /// </summary>
            /// <value>
            /// The path.
            /// </value>
            public string Path
            {
                get
                {
                    return _Path;
                }

                // Replaces the target path. Nothing ties it to the letter or name.
                set
                {
                    _Path = value;
                }
            }

            /// <summary>
            /// Gets or sets the enable.
            /// </summary>
            /// <value>
            /// The enable.
            /// </value>
            public bool Enable
            {
                get
                {
                    return _Enable;
                }

                set
                {
                    _Enable = value;
                }
            }
        }
        /// <summary>
        /// MyDrive
        /// </summary>
        public class MyDrive
        {
            #region Variables
            /// <summary>
            /// Holds a letter with two independent flags, visible and access, plus not, group and
            /// enable.
            /// </summary>
            private bool _Not;
            private string _Group;
            private string _letter; // X: X stands for letter
            private bool _Visible;
            /// <summary>
            /// Stored and printed only. How a false value restricts a drive is decided by code that
            /// reads the Access property.
            /// </summary>
            private bool _Access;
            private bool _Enable;
            #endregion
            public MyDrive(bool not, string Group, string letter, bool visible, bool access)
            {
                _Not = not;
                _Group = Group;
                _letter = letter;
                _Visible = visible;
                _Access = access;
            }
            /// <summary>
            /// Initializes a new instance of the <see cref="Objects.MyDrive" /> class.
            /// </summary>
            /// <param name="not">if set to <c>true</c> [not].</param>
            /// <param name="Group">The group.</param>
            /// <param name="letter">The letter.</param>
            /// <param name="visible">if set to <c>true</c> [visible].</param>
            /// <param name="access">if set to <c>true</c> [access].</param>
            /// <param name="enable">if set to <c>true</c> [enable].</param>
            public MyDrive(bool not, string Group, string letter, bool visible, bool access, bool enable)
            {
                // The parameter order is not, Group, letter, visible, access, enable. The three
                // booleans after letter sit in a row, so swapping them compiles and silently
                // changes their meaning.
                _Not = not;
                _Group = Group;
                _letter = letter;
                _Visible = visible;
                _Access = access;
                _Enable = enable;
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="Objects.MyDrive"/> class.
            /// </summary>
            /// <param name="letter">The letter.</param>
            /// <param name="visible">if set to <c>true</c> [visible].</param>
            /// <param name="access">if set to <c>true</c> [access].</param>
            /// <param name="enable">if set to <c>true</c> [enable].</param>
            public MyDrive(string letter, bool visible, bool access, bool enable)
            {
                // Leaves not false and group null. The flags stay in the order visible, access,
                // enable.
                _letter = letter;
                _Visible = visible;
                _Access = access;
                _Enable = enable;
            }

            /// <summary>
            /// Prints this instance.
            /// </summary>
            /// <returns></returns>
            public string print()
            {
                // For new MyDrive("D:", false, true, true), this returns "Drive - group:  not:
                // False letter: D: visible: False access: True enable: True".
                return "Drive - group: " + _Group + " not: " + _Not.ToString() + " letter: " + _letter + " visible: " + _Visible.ToString() + " access: " + _Access.ToString() + " enable: " + _Enable.ToString();
            }
            /// <summary>
            /// Prints the empty group.
            /// </summary>
            /// <returns></returns>
            public string printEmptyGroup() { return "Drive - letter: " + _letter + " visible: " + _Visible.ToString() + " access: " + _Access.ToString() + " enable: " + _Enable.ToString(); }

            /// <summary>
            /// Gets or sets the not.
            /// </summary>
            /// <value>
            /// The not.
            /// </value>
            public bool Not
            {
                get
                {
                    return _Not;
                }

                set
                {
                    _Not = value;
                }
            }

            /// <summary>
            /// Gets or sets the group.
            /// </summary>
            /// <value>
            /// The group.
            /// </value>
            public string Group
            {
                get
                {
                    return _Group;
                }

                set
                {
                    _Group = value;
                }
            }

            /// <summary>
            /// Gets or sets the letter.
            /// </summary>
            /// <value>
            /// The letter.
            /// </value>
            public string letter
            {
                // This property is spelled letter in lower case, unlike the Letter properties of
                // the mapping and substitution entries. Callers must use this exact spelling.
                get
                {
                    return _letter;
                }

                set
                {
                    _letter = value;
                }
            }

            /// <summary>
            /// Gets or sets the visible.
            /// </summary>
            /// <value>
            /// The visible.
            /// </value>
            public bool Visible
            {
                get
                {
                    return _Visible;
                }

                // Changing Visible alters only the stored flag. The two summaries read it when
                // they are called.
                set
                {
                    _Visible = value;
                }
            }

            /// <summary>
            /// Gets or sets the access.
            /// </summary>
            /// <value>
            /// The access.
            /// </value>
            public bool Access
            {
                get
                {
                    return _Access;
                }

                // Set independently of Visible. No combination of the two flags is rejected.
                set
                {
                    _Access = value;
                }
            }

            /// <summary>
            /// Gets or sets the enable.
            /// </summary>
            /// <value>
            /// The enable.
            /// </value>
            public bool Enable
            {
                get
                {
                    return _Enable;
                }

                // Reads and writes the field that both summaries print last.
                set
                {
                    _Enable = value;
                }
            }
        }
        /// <summary>
        /// The next few types each wrap a single Enable flag and have no print(). Callers must log them
        /// by reading Enable themselves.
        /// </summary>
        public class MyDebugLogon
        {
            private bool _Enable;

            public MyDebugLogon(bool enable)
            {
                _Enable = enable;
            }
            public bool Enable
            {
                get { return _Enable; }
                set { _Enable = value; }
            }
        }
        public class MyDebugFullVerbose
        {
            private bool _Enable;

            public MyDebugFullVerbose(bool enable)
            {
                _Enable = enable;
            }
            public bool Enable
            {
                get { return _Enable; }
                set { _Enable = value; }
            }
        }
        public class MyDiscMapDrvLogon
        {
            private bool _Enable;

            public MyDiscMapDrvLogon(bool enable)
            {
                _Enable = enable;
            }
            public bool Enable
            {
                get { return _Enable; }
                set { _Enable = value; }
            }
        }
        public class MyFirtLogonDetection
        {
            private bool _Enable;

            public MyFirtLogonDetection(bool enable)
            {
                _Enable = enable;
            }
            public bool Enable
            {
                get { return _Enable; }
                set { _Enable = value; }
            }
        }
        public class MyRunForAdministrators
        {
            private bool _Enable;

            public MyRunForAdministrators(bool enable)
            {
                _Enable = enable;
            }
            public bool Enable
            {
                get { return _Enable; }
                set { _Enable = value; }
            }
        }
        /// <summary>
        /// A registry key name with its values. The values are held as name and object pairs, so
        /// duplicate names are kept in the order they are added.
        /// </summary>
        public class Key
        {
            public string KeyName { get; set; }
            public List<KeyValuePair<string, object>> Values { get; set; }

            /// <summary>
            /// Values starts as an empty list, so callers can add to it straight away. The setter can
            /// still replace it, including with null.
            /// </summary>
            public Key()
            {
                Values = new List<KeyValuePair<string, object>>();
            }
        }

        /// <summary>
        /// A start menu path value. It is kept apart from MyStartMenu, which stores its path as Path
        /// and offers print().
        /// </summary>
        public class MyPathStartMenu
        {
            private string _Value;

            public MyPathStartMenu(string value)
            {
                _Value = value;
            }

            public string Value
            {
                get { return _Value; }
                set { _Value = value; }
            }
        }
        }
