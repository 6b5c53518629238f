/*
 * Maps and relabels network drives, resolves a user's groups and tests membership, expands %name%
 * placeholders, copies and deletes folders, checks read access and parses configuration values.
 * The constructor copies the product name, configuration folder and log writer into static fields,
 * so the last Utility built sets them for every instance. GetAllUserGroup fills groupList and
 * sidList, which IsInGroupByGroupList only reads, so it must run first on the same instance;
 * IsInGroupXLogonService queries the directory live instead. Placeholder expansion tries an
 * environment value, then the current user's directory attributes via getPropertyValue. Most
 * methods catch failures, log them and return false, null, an empty string or their input.
 */
using Microsoft.Win32;
using System.Collections.Generic;
using System.DirectoryServices;
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.DirectoryServices.AccountManagement;
using System.DirectoryServices.ActiveDirectory;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.ServiceProcess;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Diagnostics.Eventing.Reader;
using System.Management;
using System.Security.Permissions;
using System.Xml;
using System.Management.Automation;
using System.Security.Policy;





/// <summary>
/// Instances differ only in groupList and sidList; the product name, paths and log writer live in
/// static fields shared by all instances, so building a second Utility with other values changes
/// which writer and which registry key the first one uses.
/// </summary>
public class Utility
    {
    /// <summary>
    /// Account name of the user followed by the sAMAccountName of each authorization group, filled
    /// by GetAllUserGroup; IsInGroupByGroupList tests it with List.Contains, an exact,
    /// case-sensitive match, so sales does not find Sales.
    /// </summary>
    public List<string> groupList = new List<string>();
    /// <summary>
    /// SID strings collected in the same pass, added only for principals whose Sid is not null, so
    /// positions here need not line up with groupList. Both lists are replaced at the start of
    /// every GetAllUserGroup call.
    /// </summary>
    public List<string> sidList = new List<string>();

    /// <summary>
    /// Set by the constructor and read by WriteEventLog for the event source name and by the
    /// registry readers for the key Software\&lt;product name&gt;; it stays null if the constructor
    /// got null, and the concatenations then use an empty string in its place.
    /// </summary>
    private static string _productNameString = string.Empty;
    private static string _productVersion = string.Empty;
    /// <summary>
    /// Configuration folder joined with the product name by a backslash, e.g. C:\Cfg and App give
    /// C:\Cfg\App.
    /// </summary>
    private static string _programPath = string.Empty;
    private static string _productTitle = string.Empty;
    private static string _configDirectory = string.Empty;

    /// <summary>
    /// The initializer keeps this non-null before any Utility is built; each constructor call
    /// replaces it with the writer passed in, for all instances at once.
    /// </summary>
    internal static LogWriter _LogWriter = new LogWriter();

    /// <summary>
    /// Base64 image text that StringToImage always decodes first, so it has a picture to return
    /// when the caller's string cannot be decoded.
    /// </summary>
    const string iconDefault = "iVBORw0KGgoAAAANSUhEUgAAADIAAAAyCAYAAAAeP4ixAAAABmJLR0QA/wD/AP+gvaeTAAACXElEQVRoge2Zz0sVURTHP+/1iDDStfl0Va0l+yNchErryn8hi3AhQv9DlEJ/gTwM8gdYRKuobYsorIULQaISUlyoJdPinuGdN2/mzk9943A/MDBz7r1zznfOvefOvAcOh8NGDfB6HUQR1HsdQFE01HmtZ1Hkw4MKZaQyQhoR9rIXgK5lUPmM+JStAETOlMpkxAkpG70U0gRawL4cy8D1PDf06F5EYbYw+oEPwEegL4XPJrCr/PjHLjCUNdasQhrAhuq7EBt+m5aMWcUEPgSsiW3JMu5UhCxKnx/AsZxPxikQ9qW/fvrDYvtjGVe4kEfSfgCMAbNy/QsYtCkQ9qR/U9nOXMgUcCKHn4E68E7GvCF+I12WvmsYMU1gXWytsxByC5MFD5gJtOkF/NCugxvAb+VHL/ZrlnGFCBkGdsT+LMLRHWk/BEYtAYFZH0uYabaHyYRNRGysSYRcAT6JbQP7O9oL6feFdCU5CbmEXABW5PozMBDj7DLwFXvmspJLyFM53wFGEjq8CRzJuIn08UaSWcgDOstsGh7L2J/YS3IDmAY2gS1gnujdPbOQf3SW2TTUgbdyn9d0l2RfwHflT/t9BdzGTO3cQpKUUhtXMZukLtdhAjaBu8A48BL4q9q2gSe0N8zEQi4p2/McInymaJfk2YCAb8A9Op86mKk4h5lqOkuphFxUtrhP4aT472VawP0QAUHqhGdJk/kVJQt9wHvM3jJNtgc0GBGXB3j6t99aoDFoKwORsbpP3bLhhJQNJ6RsxNXzIveSU6XyGSnbRhhLZTJSGSHuf3aHw3G++A+Q8hJyIu4+hAAAAABJRU5ErkJggg==";

    /// <summary>
    /// Static field of the same image type as the default logo; no method here assigns or reads it.
    /// </summary>
    static System.Drawing.Image defaultIcon = null;

    // Risorse di rete

    #region NetConnection

    // Costanti
    enum ResourceScope : int
    {
        /// <summary>
        /// Scope values as numbered in the Windows networking headers; every enum here is
        /// int-backed so each field marshals as the four-byte DWORD the native structure holds.
        /// </summary>
        RESOURCE_CONNECTED = 1,
        RESOURCE_GLOBALNET = 2,
        RESOURCE_REMEMBERED = 3,
        RESOURCE_RECENT = 4,
        RESOURCE_CONTEXT = 5
    }

    enum ResourceType : int
    {
        RESOURCETYPE_ANY = 0,
        RESOURCETYPE_DISK = 1,
        RESOURCETYPE_PRINT = 2,
        RESOURCETYPE_RESERVED = 3
    }

    /// <summary>
    /// Display types number the kinds of network object a browse can return, from generic at 0
    /// through NDS container at 11.
    /// </summary>
    enum ResourceDisplayType : int
    {
        RESOURCEDISPLAYTYPE_GENERIC = 0,
        RESOURCEDISPLAYTYPE_DOMAIN = 1,
        RESOURCEDISPLAYTYPE_SERVER = 2,
        RESOURCEDISPLAYTYPE_SHARE = 3,
        RESOURCEDISPLAYTYPE_FILE = 4,
        RESOURCEDISPLAYTYPE_GROUP = 5,
        RESOURCEDISPLAYTYPE_NETWORK = 6,
        RESOURCEDISPLAYTYPE_ROOT = 7,
        RESOURCEDISPLAYTYPE_SHAREADMIN = 8,
        RESOURCEDISPLAYTYPE_DIRECTORY = 9,
        RESOURCEDISPLAYTYPE_TREE = 10,
        RESOURCEDISPLAYTYPE_NDSCONTAINER = 11
    }

    /// <summary>
    /// Usage values are single bits and combine, e.g. CONNECTABLE | CONTAINER is 0x3 for a resource
    /// that can be connected to and also browsed into.
    /// </summary>
    enum ResourceUsage : int
    {
        RESOURCEUSAGE_CONNECTABLE = 0x00000001,
        RESOURCEUSAGE_CONTAINER = 0x00000002,
        RESOURCEUSAGE_NOLOCALDEVICE = 0x00000004,
        RESOURCEUSAGE_SIBLING = 0x00000008,
        RESOURCEUSAGE_ATTACHED = 0x00000010
    }

    // Struttura per gestire i dati di gestione della risorsa
    [StructLayout(LayoutKind.Sequential)]
    private struct NETRESOURCE
    {
        /// <summary>
        /// Sequential layout keeps these eight fields in declaration order, four int-backed enums
        /// then four strings, which is the order the native NETRESOURCE structure uses.
        /// </summary>
        public ResourceScope oResourceScope;
        public ResourceType oResourceType;
        public ResourceDisplayType oDisplayType;
        public ResourceUsage oResourceUsage;
        public string sLocalName;
        public string sRemoteName;
        public string sComments;
        public string sProvider;
    }



#endregion


/// <summary>
/// Only stores values. _productTitle falls back to an empty string for a null name while
/// _productNameString keeps the null.
/// </summary>
public Utility(string productNameString, string productVersion, string configDirectory, string logDirectory, string logFileName, LogWriter LogWriter)
        {
            _productNameString = productNameString;
            _productVersion = productVersion;
            // With configDirectory C:\Cfg and product name App this gives C:\Cfg\App; no trailing
            // separator is expected on configDirectory, or the result holds a double backslash.
            _programPath = configDirectory + @"\" + productNameString;
            _productTitle = productNameString ?? "";
            _configDirectory = configDirectory;
            // Replaces the shared writer for every instance, including ones built earlier.
            _LogWriter = LogWriter;
        }

        /// <summary>
        /// Returns doMapDrive's result as it is: true only when the letter ends up mapped and, if a
        /// name is given, relabelled.
        /// </summary>
        public bool mapDrive(string rowpath, string letter, string name, string group, int timeOut, bool debug)
        {
            bool ret = false;

            ret = doMapDrive(rowpath, letter, name, group);
           
            return ret; 
        }



        /// <summary>
        /// Runs net use for the letter, then decides success by whether the letter is mapped
        /// afterwards rather than by the exit code, and relabels the drive when a name is given.
        /// Any exception, including one from an empty path, is logged and returns false.
        /// </summary>
        private bool doMapDrive(string rowpath, string letter, string name, string group)
        {
            try
            {
                _LogWriter.LogWrite("Mapping drive '" + letter + "' to '" + rowpath + "' ...");

                string expanded_path = rowpath;
                // Drops one trailing backslash into rowpath, e.g. \\srv\share\ becomes
                // \\srv\share; an empty rowpath makes Substring throw and the call return false.
                // expanded_path still holds the untrimmed text until the branch below.
                if (rowpath.Substring(rowpath.Length - 1, 1) == @"\")
                {
                    rowpath = expanded_path.Substring(0, expanded_path.Length - 1);
                }

                // The variable test looks at the untrimmed text, but both branches build
                // expanded_path from the trimmed rowpath, expanding %name% parts only when one is
                // present.
                if (UtilityBase.HasEnvironmentVariable(expanded_path))
                {
                    expanded_path = System.Environment.ExpandEnvironmentVariables(rowpath);
                }
                else
                    expanded_path = rowpath;


                _LogWriter.LogWrite("Mapping drive '" + letter + "' Doing mapping operation");

                    _LogWriter.LogWrite("Mapping drive '" + letter + "' Do map...");

                    Process p = new System.Diagnostics.Process();
                    p.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                    p.StartInfo.FileName = "net.exe";
                    // With letter H and path \\srv\home this builds: use H: "\\srv\home"; the
                    // quotes keep a path with spaces as one argument.
                    p.StartInfo.Arguments = "use " + letter + ": \"" + expanded_path + "\"";
                    p.StartInfo.RedirectStandardOutput = true;
                    p.StartInfo.RedirectStandardError = true;
                    // UseShellExecute must be false for the output redirection and CreateNoWindow
                    // to take effect, so no console window appears.
                    p.StartInfo.UseShellExecute = false;
                    p.StartInfo.CreateNoWindow = true;

                    p.Start();
                    // Waits at most two seconds. ExitCode is read only when the process has
                    // exited, because reading it from a process still running throws.
                    bool exited = p.WaitForExit(2000);

                    // A failing exit code is only logged; success is decided below by looking at
                    // the drive itself.
                    if (exited && p.ExitCode != 0)
                        _LogWriter.LogWrite(LogType.Error, "Mapping drive '" + letter + "' exit code " + p.ExitCode);
                    p.Dispose();

                // The real test of the mapping: a net use that finished after the two-second wait
                // still counts if the drive is there, and a failed one returns false whatever
                // net.exe reported.
                if (UtilityBase.IsDriveMapped(letter))
                {
                    _LogWriter.LogWrite("Mapping drive '" + letter + "' Done.");
                    // With a name, a failed relabel makes the whole call false even though the
                    // drive is mapped.
                    if (name != null)
                    {
                        _LogWriter.LogWrite("Mapping drive '" + letter + "' Changing drive label...");

                        if (ChangeVolumeLabel(letter, name))
                        {
                            _LogWriter.LogWrite("Mapping drive '" + letter + "' change drive with name '" + name + "' done.");
                            return true;
                        }
                        else
                        {
                            _LogWriter.LogWrite(LogType.Error, "Mapping drive '" + letter + "' Error on change label of " + letter);
                            return false;
                        }
                    }
                    else
                        return true;
                }
                else
                {
                    _LogWriter.LogWrite(LogType.Error, "Mapping drive '" + letter + "' Error on map drive '" + letter + "' to '" + expanded_path);
                    return false;
                }
            }
            catch (Exception ex)
            {
                _LogWriter.LogWrite(LogType.Error, "Mapping drive '" + letter + "' Map drive error: " + ex.Message);
                return false;
            }
        }

    /// <summary>
    /// Runs cmd with argv, prefixed by a space, without a window and returns everything it wrote to
    /// standard output. Output is read to the end before WaitForExit, so a child that fills the
    /// pipe is never left waiting for a reader; there is no timeout, and the call returns only
    /// after the child closes its output. Standard error is not captured.
    /// </summary>
    public string DoProcess(string cmd, string argv)
    {
        Process proc = new Process();
        proc.StartInfo.UseShellExecute = false;
        proc.StartInfo.RedirectStandardOutput = true;

        proc.StartInfo.FileName = cmd;
        proc.StartInfo.Arguments = " " + argv;
        proc.StartInfo.CreateNoWindow = true;

        proc.Start();
        string result = proc.StandardOutput.ReadToEnd();
        proc.WaitForExit();
        proc.Dispose();
        return result;
    }

    /// <summary>
    /// Returns the icon Windows associates with the file, or null after logging when the path is
    /// missing or the file yields no icon.
    /// </summary>
    public Icon ExtractIconFromFilePath(string executablePath)
        {
            Icon result = null;
            try
            {
                result = System.Drawing.Icon.ExtractAssociatedIcon(executablePath);
            }
            catch (Exception)
            {
                _LogWriter.LogWrite("Unable to extract the icon from the binary");
                // extract non important
            }
            return result;
        }

        /// <summary>
        /// Turns a bare letter into a device name, e.g. H into H:, the form DefineDosDevice takes.
        /// </summary>
        private string devName(string letter)
        {
            return letter + ":";
        }

        /// <summary>
        /// Creates a drive letter that points at a path, as subst does, by defining a DOS device
        /// with flags 0. A false return is turned into a Win32Exception so the catch logs it and
        /// returns false; a successful call is still confirmed with IsDriveMapped before returning
        /// true.
        /// </summary>
        public bool substDrive(string path, string letter, string group)
        {
            try
            {
                if (!UtilityBase.DefineDosDevice(0, devName(letter), path)) throw new Win32Exception();

                if (UtilityBase.IsDriveMapped(letter))
                {
                    _LogWriter.LogWrite("Substitute drive '" + letter + "' to '" + path + "' ");
                    return true;
                }
                else
                {
                    _LogWriter.LogWrite(LogType.Error, "Substitute creation error for: " + letter );
                    return false;
                }


            }
            catch (Exception ex)
            {
                _LogWriter.LogWrite(LogType.Error, "Substitute creation error for: " + letter + " ; error: " + ex.Message);
                return false;
            }
        }



        //Gestione label unità di rete
        public bool ChangeVolumeLabel(string driveLetter, string newLabel)
        {
            // Renames a network drive as Explorer shows it, through the shell folder object of the
            // drive, and confirms by reading the name back. Returns true when the displayed name
            // already equals newLabel, false for drives that are not network drives, and false
            // when the read-back name differs from the expected form.
            try
            {
                // Creates the shell automation object from its class ID so the drive can be
                // reached as a shell folder.
                var shell = (Shell32.Shell)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("13709620-C279-11CE-A49E-444553540000")));
                // DriveInfo accepts the bare letter, e.g. H, and reports Name as H:\, which the
                // StartsWith test below relies on.
                var driveInfo = new DriveInfo(driveLetter);
                // The name the shell displays for the drive, read before any change.
                string oldLabel = ((Shell32.Folder2)shell.NameSpace(driveLetter + ":")).Self.Name;
                string actualLabel = "";



                if (oldLabel != newLabel)
                {
                    // Only network drives are renamed; a local or substituted drive logs an error
                    // and returns false without its name being touched.
                    if (driveInfo.DriveType == DriveType.Network && driveInfo.Name.StartsWith(driveLetter))
                    {
                        ((Shell32.Folder2)shell.NameSpace(driveLetter + ":")).Self.Name = newLabel;
                        // Reads the name back through a fresh NameSpace call so the result
                        // reflects what the shell now reports.
                        actualLabel = ((Shell32.Folder2)shell.NameSpace(driveLetter + ":")).Self.Name;
                    }
                    else
                    {
                        _LogWriter.LogWrite(LogType.Error, "Drive " + driveLetter + " is not a network drive");
                        return false;
                    }


                    // The read-back name is expected to carry the letter: label Home on drive H
                    // must read back as Home (H:).
                    string testLabel = newLabel + " (" + driveLetter + ":)";

                    if (actualLabel == testLabel)
                    {
                        return true;
                    }
                    else
                    {
                        _LogWriter.LogWrite(LogType.Error, "Drive " + driveLetter + " label not changed, value before " + oldLabel + " value after " + actualLabel);
                        return false;
                    }

                }
                else
                {
                    // Names already equal: nothing is written and the call succeeds.
                    _LogWriter.LogWrite("Drive " + driveLetter + " is named right");
                    return true;
                }


            }
            catch (Exception ex)
            {
                _LogWriter.LogWrite(LogType.Error, "Error on change volume label for " + driveLetter + ": " + ex.Message);
                return false;
            }
        }


    /// <summary>
    /// Fills groupList and sidList for one account, looked up by name or SID in the domain. Both
    /// lists are replaced first, so after any failure they are empty and later IsInGroupByGroupList
    /// calls find nothing. An error while walking the groups keeps the entries added so far.
    /// </summary>
    public void GetAllUserGroup(string usernameOrSID)
    {

        

        groupList = new List<string>();
        sidList = new List<string>();

        try
        {
            // A domain context with no name binds to the current domain; on a machine outside a
            // domain this throws and the outer catch only logs it.
            using (var domainContext = new PrincipalContext(ContextType.Domain))
            {
                UserPrincipal user = UserPrincipal.FindByIdentity(domainContext, usernameOrSID);

                if (user != null)
                {
                    _LogWriter.LogWrite($"Username: {user.SamAccountName}, SID: {user.Sid}");

                    // The account's own name goes first, so a check naming the user itself also
                    // matches in IsInGroupByGroupList.
                    groupList.Add(user.SamAccountName);
                    if (user.Sid != null)
                    {
                        sidList.Add(user.Sid.Value);
                    }


                    _LogWriter.LogWrite("AuthorizationGroups:");
                    // GetAuthorizationGroups returns the account's security groups including
                    // nested ones, so a user in group A where A is in B gets both A and B.
                    try
                    {
                        // Trova i gruppi autorizzati (comprese le gerarchie)
                        foreach (var group in user.GetAuthorizationGroups())
                        {
                            _LogWriter.LogWrite($"- {group.SamAccountName}, SID: {group.Sid}");

                            groupList.Add(group.SamAccountName);
                            if (group.Sid != null)
                            {
                                sidList.Add(group.Sid.Value);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        _LogWriter.LogWrite("Error on GetAuthorizationGroups(): " + ex.Message);
                    }

                }
                else
                {
                    // Unknown account: both lists stay empty.
                    _LogWriter.LogWrite("User not found!");
                }
            }
        }
        catch (Exception ex)
        {
            _LogWriter.LogWrite(ex.Message);
        }
    }

    // controllo utente su lista gruppi
    public bool IsInGroupByGroupList(string strGroup, bool not, string username)
    {

        // Answers only from the lists GetAllUserGroup filled, with no directory call. The outcome
        // follows not: member with not gives false, member without it true, and a non-member gets
        // the value of not. A null strGroup throws inside and returns false whatever not is.
        try
        {
            // if we have BUILTIN\BUILTIN
            string group = strGroup;
            // Keeps only the part after the first backslash: BUILTIN\Administrators becomes
            // Administrators and DOM\Sales becomes Sales, matching the bare names stored in
            // groupList.
            if (strGroup.Contains("\\"))
            {
                int startindex = strGroup.IndexOf("\\");
                group = strGroup.Substring(startindex + 1);
            }

            _LogWriter.LogWrite("Group member check. Checking: " + strGroup);
            bool isMember = false;

            // A value starting S-1- in any case, e.g. S-1-5-32-544, is treated as a SID and looked
            // up in sidList; anything else is a name looked up in groupList. Both lookups are
            // exact and case-sensitive.
            if (group.StartsWith("S-1-", StringComparison.OrdinalIgnoreCase))
            {
                if (sidList.Contains( group))
                {
                    _LogWriter.LogWrite("Group member check. SID found in sidList: " + group);
                    isMember = true;
                }
            }
            else
            {
                if (groupList.Contains( group))
                {
                    _LogWriter.LogWrite("Group member check. Group name found in groupList: " + group);
                    isMember = true;
                }
            }

            if (isMember)
            {
                if (not)
                {
                    _LogWriter.LogWrite("Group member check. Member found but NOT selected: FALSE");
                    return false;
                }
                _LogWriter.LogWrite("Group member check. Member found: TRUE");
                return true;
            }


            // No match: with not set this is the wanted outcome, so true.
            if (not)
            {
                _LogWriter.LogWrite("Group member check. No match found for: " + strGroup + " (User not in group) - NOT selected: TRUE");
                return true; // use not cond
            }
            else
            {
                _LogWriter.LogWrite("Group member check. No match found for: " + strGroup + " (User not in group): FALSE");
                return false;
            }

        }
        catch (Exception ex)
        {
            _LogWriter.LogWrite(LogType.Error, "Group member check error: " + ex.Message);
            return false;
        }

    }


    // controllo utente su qualunque tipo di gruppo tramite LDAP
    public bool IsInGroupXLogonService(string strGroup, bool not, string username)
    {

        // Names answered as members without any lookup; after the prefix is stripped, DOM\Domain
        // Users hits too. Contains compares exactly, so domain users does not.
        string[] skipGroupAlwaysTrue = { "Domain Users", "Everyone","Users" };

        // Checks membership live: the local Administrators group through the WinNT provider, then
        // the fixed list above, then the domain or local machine for the user and for strGroup as
        // a user or a group. The result follows not as in IsInGroupByGroupList, except that a
        // missing user, a missing group or any exception returns false even when not is set.
        try
        {

            // if we have BUILTIN\BUILTIN
            int startindex = strGroup.IndexOf("\\");
            // DOM\Sales gives Sales; a name without a backslash is kept whole.
            string group = (startindex != -1) ? strGroup.Substring(startindex + 1) : strGroup;
            
           
            _LogWriter.LogWrite("Group member check. if is member of: " + strGroup);

            // Gestione specifica per Administrators (Locale su Domain Controller)
            if (group.Equals("Administrators", StringComparison.OrdinalIgnoreCase) ||
                group.Equals("BUILTIN\\Administrators", StringComparison.OrdinalIgnoreCase))
            {
                // Reached for Administrators: the local group of this machine is read through the
                // WinNT provider, which works where the group is absent from LDAP.
                try
                {
                    // Su un DC, i gruppi locali non esistono nel LDAP. Usiamo WinNT.
                    using (DirectoryEntry localMachine = new DirectoryEntry("WinNT://" + Environment.MachineName + ",computer"))
                    {
                        using (DirectoryEntry adminGroup = localMachine.Children.Find("Administrators", "group"))
                        {
                            object members = adminGroup.Invoke("Members", null);
                            // ADSI returns the members as COM objects; each is wrapped in a
                            // DirectoryEntry to read its Name, which holds no domain part, so a
                            // domain user and a local user with the same name both match username.
                            foreach (object member in (System.Collections.IEnumerable)members)
                            {
                                using (DirectoryEntry m = new DirectoryEntry(member))
                                {
                                    if (m.Name.Equals(username, StringComparison.OrdinalIgnoreCase))
                                    {
                                        _LogWriter.LogWrite("Group member check (LocalAdmin Fix). User found in local Administrators group via WinNT.");
                                        return !not;
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failed local lookup only logs and falls through to the checks below.
                    _LogWriter.LogWrite(LogType.Warning, "Local Administrators WinNT check skipped or failed: " + ex.Message);
                }

                // Se l'utente è l'Administrator locale ma il gruppo è locale, è già membro.
                if (username.Equals("Administrator", StringComparison.OrdinalIgnoreCase))
                {
                    // Reached when username is Administrator in any case and the local group check
                    // did not already return; a null username throws and ends in the outer catch.
                    _LogWriter.LogWrite("Group member check (LocalAdmin Fix). User is the built-in Administrator account.");
                    return !not;
                }
            }



            // Checked before any directory call, so these groups answer even when no domain is
            // reachable.
            if (skipGroupAlwaysTrue.Contains(group))
            {
                _LogWriter.LogWrite("Group member check.   User is member of " + strGroup);
                if (not)
                {
                    _LogWriter.LogWrite("Group member check.   User is member of '" + strGroup + "' NOT selected, FALSE (1)");
                    return false;
                }
                else
                {
                    _LogWriter.LogWrite("Group member check.   User is member of '" + strGroup + "' TRUE (1)");
                    return true;
                }
            }

            using (PrincipalContext ctx = new PrincipalContext(ContextType.Domain))
            {
                // search user
                var userPrincipal = UserPrincipal.FindByIdentity(ctx, username);
                // Not found in the domain: the local machine's accounts are searched next.
                if (userPrincipal == null)
                {
                    using (PrincipalContext ctxLoc = new PrincipalContext(ContextType.Machine))
                    {
                        userPrincipal = UserPrincipal.FindByIdentity(ctxLoc, username);
                    }
                }

                // A user found nowhere returns false even with not set, so not-member rules never
                // pass for unknown accounts.
                if (userPrincipal == null)
                {
                    _LogWriter.LogWrite(LogType.Error, "Group member check. User not found anywhere: " + username);
                    return false;
                }

                // search principal (user or group: domain/LDAP or local(on client))
                UserPrincipal mObj = UserPrincipal.FindByIdentity(ctx, strGroup);

                // strGroup names a user account: the rule then means this exact user, compared by
                // SID. SecurityIdentifier overloads == to compare values, so two objects for the
                // same account are equal.
                if (mObj != null)
                {

                    if (mObj.Sid == userPrincipal.Sid)
                    {
                        if (not)
                        {
                            _LogWriter.LogWrite("Group member check.     user match with sid <" + mObj.Sid + "> NOT selected, FALSE (2)");
                            return false;
                        }
                        else
                        {
                            _LogWriter.LogWrite("Group member check.     user match with sid <" + mObj.Sid + "> TRUE (2)");

                            return true;
                        }
                    }
                    else
                    {
                        if (not)
                        {
                            _LogWriter.LogWrite("Group member check.     user NOT match, current <" + userPrincipal.SamAccountName + "> compared with <" + mObj.SamAccountName + "> NOT selected, TRUE (3)");
                            return true;
                        }
                        else
                        {
                            _LogWriter.LogWrite("Group member check.     user NOT match, current <" + userPrincipal.SamAccountName + "> compared with <" + mObj.SamAccountName + "> FALSE (3)");
                            return false;
                        }

                    }
                }
                else
                {

                    // strGroup as a group: domain first, then the local machine; the local context
                    // is created only when the domain lookup failed, and using accepts the null it
                    // gets otherwise.
                    GroupPrincipal gObj = GroupPrincipal.FindByIdentity(ctx, strGroup);
                    using (PrincipalContext ctxLoc = (gObj == null) ? new PrincipalContext(ContextType.Machine) : null)
                    {
                    if (gObj == null)
                    {
                        gObj = GroupPrincipal.FindByIdentity(ctxLoc, strGroup);
                    }
                    if (gObj != null)
                    {
                        // Recursive member list, so users in nested groups are found; each member
                        // is compared by SID to the user.
                        var users = gObj.GetMembers(true);
                        foreach (Principal u in users)
                        {
                            if (userPrincipal.Sid == u.Sid)
                            {
                                if (not)
                                {
                                    _LogWriter.LogWrite("Group member check. NOT selected, FALSE (4)");
                                    return false;
                                }
                                else
                                {
                                    _LogWriter.LogWrite("Group member check. TRUE (4)");
                                    return true;
                                }
                            }
                        }

                        // Group found and user not in it: the value of not decides.
                        if (not)
                        {
                            _LogWriter.LogWrite("Group member check.    user <" + userPrincipal.SamAccountName + "> NOT member of group <" + gObj.SamAccountName + "> NOT selected, TRUE (5)");
                            return true;
                        }
                        else
                        {
                            _LogWriter.LogWrite("Group member check.    user <" + userPrincipal.SamAccountName + "> NOT member of group <" + gObj.SamAccountName + "> FALSE (5)");
                            return false;
                        }
                    }
                    else
                        _LogWriter.LogWrite("Group member check.   group not found" );
                    }
                }
            }
            // Reached when strGroup is neither a user nor a group; returns false whatever not is.
            _LogWriter.LogWrite(LogType.Error, "Group member check.  Check <member of> user or group not found!");

            return false;

        }
        catch (Exception ex)
        {
            // Any exception, such as no reachable domain, returns false even when not is set.
            _LogWriter.LogWrite(LogType.Error, "Group member check.  Check <member of>: " + strGroup + " user or group check error (user or group not found): " + ex.Message);
            return false;
        }

    }


    // Image Management


    public Image StringToImage(string base64)
        {
            // Returns the caller's base64 image, or the built-in default when the string is null,
            // not base64 or not an image. The default is decoded first so a result exists
            // whichever way the second decode fails.
            Image logo;
            //converting image to byte array
            // Default image
            byte[] bytearray = Convert.FromBase64String(iconDefault);

            // first convert default, then try to use encoded
            using (MemoryStream ms = new MemoryStream(bytearray))
            using (Image img = Image.FromStream(ms))
            {
                // new Bitmap copies the pixels, so the result stays valid after the stream is
                // disposed; an image from Image.FromStream needs its stream open for its whole
                // lifetime.
                logo = new Bitmap(img);
            }
            try
            {
                // Convert.FromBase64String throws on null or malformed text, and Image.FromStream
                // throws on bytes that hold no image; either lands in the catch, which returns the
                // default logo.
                bytearray = Convert.FromBase64String(base64);
                using (MemoryStream ms = new MemoryStream(bytearray))
                using (Image img = Image.FromStream(ms))
                {
                    logo = new Bitmap(img);
                }
            }
            catch
            {
                _LogWriter.LogWrite(LogType.Error, "Logs history value not valid, changed to 100");
                return logo;
            }
            return logo;
        }

        // Execute Local Default Profile
        public void applyDefaultUserSettings(string sid)
        {
            // Writes a fixed set of desktop and Explorer preferences for the account whose SID is
            // given, through RegistryHelper. The marker value is written first, so it is set even
            // if a later write throws. Any exception ends the run silently: values already written
            // stay, the rest are skipped and the success line is not logged.
            try
            {
                RegistryHelper rh = new RegistryHelper(_LogWriter);
                // Settings follow: https://social.technet.microsoft.com/wiki/contents/articles/9359.windows-server-2008-and-windows-server-2008-r2-performance-tuning.aspx

                //	Marker for applied default settings
                rh.SetHKURegistryValue(@"Control Panel\Desktop", "vdiprofilerdefreg", "1", RegistryValueKind.DWord, sid);
                //	Turn Off	Animate windows when minimizing and maximizing
                rh.SetHKURegistryValue(@"Software\Microsoft\Windows\CurrentVersion\Explorer\Advanced", "MinAnimate", "0", RegistryValueKind.String, sid);
                //	Show windows that are the same task	    
                rh.SetHKURegistryValue(@"Software\Microsoft\Windows\CurrentVersion\Explorer\Advanced", "TaskbarGlomLevel", "2", RegistryValueKind.DWord, sid);
                //	Show small icons in taskbar					
                rh.SetHKURegistryValue(@"Software\Microsoft\Windows\CurrentVersion\Explorer\Advanced", "IconsOnly", "0", RegistryValueKind.DWord, sid);
                //	ListView Fade Effect
                rh.SetHKURegistryValue(@"Software\Microsoft\Windows\CurrentVersion\Explorer\Advanced", "ListviewAlphaSelect", "0", RegistryValueKind.DWord, sid);
                //	Show shadows under mouse pointer		    
                rh.SetHKURegistryValue(@"Software\Microsoft\Windows\CurrentVersion\Explorer\Advanced", "ListviewShadow", "0", RegistryValueKind.DWord, sid);
                //	Slide open combo boxes\Enable Peek	    
                rh.SetHKURegistryValue(@"Software\Microsoft\Windows\CurrentVersion\Explorer\Advanced", "TaskbarAnimations", "0", RegistryValueKind.DWord, sid);
                //	Show window contents while dragging
                rh.SetHKURegistryValue(@"Control Panel\Desktop", "DragFullWindows", "0", RegistryValueKind.String, sid);
                //	Horizontal size of a window in pixel		    
                rh.SetHKURegistryValue(@"Control Panel\Desktop", "DragHeight", "4", RegistryValueKind.String, sid);
                //	Vertical size of a window in pixel
                rh.SetHKURegistryValue(@"Control Panel\Desktop", "DragWidth", "4", RegistryValueKind.String, sid);
                //	Use Windows XP style smooth edges for LCD displays
                rh.SetHKURegistryValue(@"Control Panel\Desktop", "FontSmoothing", "2", RegistryValueKind.String, sid);
                //	Speed menu animation	
                rh.SetHKURegistryValue(@"Control Panel\Desktop", "MenuShowDelay", "0", RegistryValueKind.String, sid);

                // Visual effects option
                rh.SetHKURegistryValue(@"Software\Microsoft\Windows\CurrentVersion\Explorer\VisualEffects", "VisualFXSetting", "3", RegistryValueKind.DWord, sid);
                //	Disable Peek feature in Aero	(DWM)  (att: ram consuming, latency latest)
                rh.SetHKURegistryValue(@"Software\Microsoft\Windows\DWM", "EnableAeroPeek", "0", RegistryValueKind.DWord, sid);
                //	Disable Aero interface			(att: ram consuming, latency)
                rh.SetHKURegistryValue(@"Software\Microsoft\Windows\DWM", "CompositionPolicy", "1", RegistryValueKind.DWord, sid);
                //	Disable Live Taskbar Thumbnails	Disable (att: ram consuming, latency)
                rh.SetHKURegistryValue(@"Software\Microsoft\Windows\DWM", "AlwaysHibernateThumbnails", "0", RegistryValueKind.DWord, sid);
                // LowRisk
                rh.SetHKURegistryValue(@"Software\Microsoft\Windows\CurrentVersion\Policies\Associations", "LowRiskFileTypes", ".avi;.htm;.html;.lnk;.mpg;.mpeg;.mov;.mp3;.m3u;.rar;.txt;.wav;.zip", RegistryValueKind.String, sid);
                // Show messages before deleting
                rh.SetHKURegistryValue(@"Software\Microsoft\Windows\CurrentVersion\Policies\Explorer", "ConfirmFileDelete", "1", RegistryValueKind.DWord, sid);


                // Logged only when every write above returned without throwing.
                _LogWriter.LogWrite("  Default registry loaded successfully");
            }
            catch
            {
            }
        }

        // Check Password Expiration
        public int checkPasswordExpiring(int days, Utility util)
        {
            // Returns the days left before the process user's password expires when that number is
            // at most days, and -9999 otherwise, when the expiry is DateTime.MaxValue, or on any
            // error. Expired passwords give a negative count, which is always returned for a
            // non-negative days.
            try
            {
                _LogWriter.LogWrite("Checking password if is Expired");
                DateTime now = DateTime.Now.ToLocalTime();
                // Throws when the machine or user is not in a domain; the catch returns -9999.
                Domain domain = Domain.GetCurrentDomain();
                _LogWriter.LogWrite("Domain  is: " + domain.Name);
                // Looks up the account the process runs as, through the util instance passed in,
                // by its name in the current domain.
                DateTime expDate = util.GetPasswordExpirationDate(Environment.UserName, domain.Name);
                if (expDate != DateTime.MaxValue)
                {
                    _LogWriter.LogWrite("Password expire date " + expDate.ToShortDateString());
                    // The cast truncates toward zero: 3.7 days left gives 3, 0.5 days past gives 0
                    // and is logged as today, 1.5 days past gives -1.
                    int daysleft = (int)(expDate - now).TotalDays;
                    if (daysleft > 0)
                        _LogWriter.LogWrite("Password will expire in " + daysleft + " days");
                    else if (daysleft == 0)
                        _LogWriter.LogWrite("Password expire today ");
                    else
                        _LogWriter.LogWrite("Password has expired " + Math.Abs(daysleft) + " days ago");
                    if (daysleft <= days)
                        return daysleft;
                }
                return -9999;
            }
            catch (Exception ex)
            {
                _LogWriter.LogWrite(LogType.Error, "Get domain error: " + ex.Message.Trim());
                return -9999;
            }
        }

        public DateTime GetPasswordExpirationDate(string userId, string domainOrMachineName)
        {
            using (DirectoryEntry entry = new DirectoryEntry(string.Format(@"WinNT://{0}/{1},user", domainOrMachineName, userId)))
            {
                return (DateTime)entry.InvokeGet("PasswordExpirationDate");
            }
        }


        /// <summary>
        /// Tests read and write access by creating utility1.test, copying it to utility2.test and
        /// deleting both. Existing files with those names are overwritten. A failure creating,
        /// copying or deleting returns false; a failed delete can leave the test files in the
        /// folder.
        /// </summary>
        public bool IsDirectoryWritable(string dirPath)
        {

            try
            {
                string f1 = "utility1.test";
                string f2 = "utility2.test";

                string nf1 = Path.Combine(dirPath, f1);
                string nf2 = Path.Combine(dirPath, f2);
                try
                {
                    // Create returns an open stream; disposing it at once frees the file for the
                    // reads that follow.
                    using (File.Create(nf1)) { }
                    using (FileStream s1 = File.OpenRead(nf1))
                    using (FileStream s2 = File.OpenWrite(nf2))
                        s1.CopyTo(s2);
                }
                catch (Exception ex)
                {
                    _LogWriter.LogWrite("Error on isDirectoryWritable: " + ex.Message);
                    return false;
                }
                try
                {
                    File.Delete(nf1);
                    File.Delete(nf2);
                    return true;
                }
                catch (Exception ex)
                {
                    _LogWriter.LogWrite("Error on isDirectoryWritable: " + ex.Message);
                    return false;
                }

            }
            catch
            {
                _LogWriter.LogWrite(LogType.Error, "Directory " + dirPath + " not writable/readable");
                return false;
            }
        
    }

        /// <summary>
        /// Maps config text to a bool after lower-casing it, so TRUE, Yes and T give true and No, 0
        /// and F give false. Anything else logs and returns false. A null value throws out of the
        /// method; getBoolXML catches that.
        /// </summary>
        public bool ToBoolean(string value)
            {
            switch (value.ToLower())
                {
                case "true":
                    return true;
                case "yes":
                    return true;
                case "True":
                    return true;
                case "TRUE":
                    return true;
                case "t":
                    return true;
                case "1":
                    return true;
                case "0":
                    return false;
                case "false":
                    return false;
                case "False":
                    return false;
                case "FALSE":
                    return false;
                case "no":
                    return false;
                case "f":
                    return false;
                default:
                    _LogWriter.LogWrite(LogType.Error, "Read from CFG file Error: bool value mismatch for " + value);
                    return false;
                        }
            }
        


    /// <summary>
    /// Returns true when an access rule, explicit or inherited, grants any read-type right to an
    /// account the current user's token holds, including groups such as BUILTIN\Users through
    /// IsInRole. Rules are examined in the order the ACL returns them. An
    /// UnauthorizedAccessException while reading the ACL gives false; other exceptions go to the
    /// caller.
    /// </summary>
    public bool haveDirectoryReadPrmission(string path)
        {
            try
            {
                DirectoryInfo di = new DirectoryInfo(path);
                DirectorySecurity acl = di.GetAccessControl();
                // Identities are translated to NTAccount names so they can be passed to IsInRole;
                // identities that do not come back as NTAccount are skipped below.
                AuthorizationRuleCollection rules
                  = acl.GetAccessRules(true, true,
                                       typeof(NTAccount));

                WindowsIdentity currentUser = WindowsIdentity.GetCurrent();
                WindowsPrincipal currentPrincipal
                  = new WindowsPrincipal(currentUser);
                foreach (AuthorizationRule rule in rules)
                {
                    FileSystemAccessRule fsAccessRule
                      = rule as FileSystemAccessRule;
                    if (fsAccessRule == null)
                        continue;

                    // Any overlap with these bits counts: a rule granting Read (0x20089) matches,
                    // while a rule granting only Write holds none of them and is skipped.
                    int fullControl = (int)(FileSystemRights.ReadData |
                                        FileSystemRights.ListDirectory |
                                        FileSystemRights.Read |
                                        FileSystemRights.ReadAndExecute |
                                        FileSystemRights.ReadAttributes |
                                        FileSystemRights.ReadData |
                                        FileSystemRights.ReadExtendedAttributes |
                                        FileSystemRights.ReadPermissions);

                    if ((fsAccessRule.FileSystemRights & (FileSystemRights) fullControl)
                    > 0)
                    {

                        NTAccount ntAccount = rule.IdentityReference as NTAccount;
                        if (ntAccount == null)
                        {
                            continue;
                        }

                        // IsInRole tests the user and the groups in its token, e.g. DOM\Sales or
                        // BUILTIN\Users.
                        if (currentPrincipal.IsInRole(ntAccount.Value))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }

        }

        /// <summary>
        /// Same test as haveDirectoryReadPrmission, applied to a file's ACL, with the same results
        /// for no match and for access denied.
        /// </summary>
        public bool haveFileReadPrmission(string name)
        {
            try
            {
                FileInfo fi = new FileInfo(name);
                FileSecurity acl = fi.GetAccessControl();
                AuthorizationRuleCollection rules
                  = acl.GetAccessRules(true, true,
                                       typeof(NTAccount));

                WindowsIdentity currentUser = WindowsIdentity.GetCurrent();
                WindowsPrincipal currentPrincipal
                  = new WindowsPrincipal(currentUser);


                foreach (AuthorizationRule rule in rules)
                {
                    FileSystemAccessRule fsAccessRule
                      = rule as FileSystemAccessRule;
                    if (fsAccessRule == null)
                        continue;

                    int fullControl = (int)(FileSystemRights.ReadData |
                                        FileSystemRights.ListDirectory |
                                        FileSystemRights.Read |
                                        FileSystemRights.ReadAndExecute |
                                        FileSystemRights.ReadAttributes |
                                        FileSystemRights.ReadData |
                                        FileSystemRights.ReadExtendedAttributes |
                                        FileSystemRights.ReadPermissions);

                    if ((fsAccessRule.FileSystemRights & (FileSystemRights)fullControl)
                    > 0)
                    {

                        NTAccount ntAccount = rule.IdentityReference as NTAccount;
                        if (ntAccount == null)
                        {
                            continue;
                        }

                        if (currentPrincipal.IsInRole(ntAccount.Value))
                        {
                            return true;
                        }
                    }
                }             
                return false;
            }
            catch (UnauthorizedAccessException )
            {
                return false;
            }

        }

        /// <summary>
        /// Copies the files of sourceDirName into destDirName and, with copySubDirs, each subfolder
        /// by calling itself. Existing files are not overwritten: a clash throws, and the catch at
        /// that level logs it and stops copying that folder, while the parent call carries on with
        /// its next subfolder.
        /// </summary>
        public void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
        {
            try
            {

                DirectoryInfo dirSource = new DirectoryInfo(sourceDirName);

                if (!dirSource.Exists)
                {
                    // Thrown only to reach the catch below, which logs it; nothing reaches the
                    // caller.
                    throw new DirectoryNotFoundException(
                        "Source directory does not exist or could not be found: "
                        + sourceDirName);
                }

                // Subfolders are listed before the destination is created, so a destination inside
                // the source is not copied into itself.
                DirectoryInfo[] dirs = dirSource.GetDirectories();

                Directory.CreateDirectory(destDirName);

                FileInfo[] files = dirSource.GetFiles();
                foreach (FileInfo file in files)
                {
                    string temppath = Path.Combine(destDirName, file.Name);
                    file.CopyTo(temppath, false);
                }

                if (copySubDirs)
                {

                    foreach (DirectoryInfo subdir in dirs)
                    {
                        string temppath = Path.Combine(destDirName, subdir.Name);
                        DirectoryCopy(subdir.FullName, temppath, copySubDirs);
                    }
                }
            }
            catch (Exception ex)
            {

                _LogWriter.LogWrite(LogType.Error, "Unable to copy directory " + sourceDirName + " to " + destDirName + ": " + ex.Message);
            }
        }

        // Copy the files of a directory
        public void FolderCopy(string sourceFolder, string destinationFolder)
        { 
            // Copies only the top-level files of sourceFolder into destinationFolder, creating it
            // if needed. A missing source is logged here and again when GetFiles throws into the
            // outer catch. Per file only UnauthorizedAccessException is skipped; any other error,
            // such as a file that already exists, ends the loop through the outer catch.
            try
            {

                // store source directory
                DirectoryInfo sourceInfo = new DirectoryInfo(sourceFolder);
                if (!sourceInfo.Exists)
                {
                    _LogWriter.LogWrite(LogType.Error, "Start Menu folder does not exist");
                }

                // create destination directory
                DirectoryInfo destinationInfo;
                if (!Directory.Exists(destinationFolder))
                {
                    destinationInfo = Directory.CreateDirectory(destinationFolder);
                }
                else
                {
                    destinationInfo = new DirectoryInfo(destinationFolder);
                }


                // copy the files into the directory
                FileInfo[] sourceInfoFiles=sourceInfo.GetFiles();
                foreach (FileInfo fi in sourceInfoFiles)
                {

                    try
                    {
                        string destPath = Path.Combine(destinationFolder, fi.Name);
                        // overwrite is false, so an existing target throws IOException, which the
                        // per-file catch does not take.
                        fi.CopyTo(destPath, false);
                        FileInfo info = new FileInfo(destPath);
                    }
                    catch (UnauthorizedAccessException ex)
                    {
                        _LogWriter.LogWrite(LogType.Error, "copy file: " + fi.Name + " : " + ex.Message);

                    }
                }

            }
            catch (Exception ex)
            {
                _LogWriter.LogWrite(LogType.Error, "Unable to copy Start Menu folder: " + ex.Message);
            }
        }

        /// <summary>
        /// Copies subfolders with CopyFilesRecursively, which skips unreadable ones, then the files
        /// of source itself. CreateSubdirectory returns the folder when it already exists; files
        /// that already exist throw IOException, caught only by the outer catch, which stops the
        /// remaining files.
        /// </summary>
        public void CopyFilesRecursively_2(DirectoryInfo source, DirectoryInfo target, bool debug)
        {
            try
            {
                foreach (DirectoryInfo dir in source.GetDirectories())
                    CopyFilesRecursively(dir, target.CreateSubdirectory(dir.Name));
                foreach (FileInfo file in source.GetFiles())
                {
                    try
                    {
                        file.CopyTo(Path.Combine(target.FullName, file.Name));

                    }
                    catch (UnauthorizedAccessException ex)
                    {
                        _LogWriter.LogWrite(LogType.Error, "Unable to copy file "+ file.Name +": " + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                _LogWriter.LogWrite(LogType.Error, "Unable to copy directory " + source.Name + " to " + target.Name + ": " + ex.Message);
            }
        }

        // Copy an entire directory using recursive call
        public void CopyFilesRecursively(DirectoryInfo source, DirectoryInfo target)
        {
            // Depth-first copy of source into target that skips subfolders the current user cannot
            // read and logs every file copied. An UnauthorizedAccessException on a file skips that
            // file; any other exception, such as a file already in target, ends this folder
            // through the outer catch while a parent call goes on.
            try
            {
                foreach (DirectoryInfo dir in source.GetDirectories())
                {
                    // haveDirectoryReadPrmission throws for errors other than access denied; such
                    // a throw ends this folder's copy through the outer catch.
                    if (haveDirectoryReadPrmission(dir.FullName))
                    {
                        CopyFilesRecursively(dir, target.CreateSubdirectory(dir.Name));
                    }
                }
                foreach (FileInfo file in source.GetFiles())
                {
                    try
                    {
                        if (File.Exists(file.FullName))
                        {
                            // Opening the source first makes an unreadable file fail here with
                            // UnauthorizedAccessException, skipping only that file; the handle
                            // allows other readers, so CopyTo can still read it.
                            using (File.OpenRead(file.FullName))
                            {
                                file.CopyTo(Path.Combine(target.FullName, file.Name));
                                // Checks the target exists after the copy and logs the outcome
                                // either way.
                                if (!File.Exists(Path.Combine(target.FullName, file.Name)))
                                {
                                    _LogWriter.LogWrite(LogType.Error, "file not copied " + file.Name);
                                }
                                else
                                {
                                  _LogWriter.LogWrite("copy startmenu item " + file.Name);
                                }
                            }
                        }
                    }
                    catch (UnauthorizedAccessException ex)
                    {
                        _LogWriter.LogWrite(LogType.Error, "copy file " + file.Name + ": " + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                _LogWriter.LogWrite(LogType.Error, "Unable to copy directory " + source.Name + " to " + target.Name + ": " + ex.Message);
            }
        }


        /// <summary>
        /// Looks only for rules whose identity equals the current user's name, e.g. DOM\jdoe,
        /// ignoring case; rules for groups the user belongs to are not considered, unlike
        /// haveDirectoryReadPrmission. Any read-type bit in such a rule gives true. Every exception
        /// is logged and gives false.
        /// </summary>
        public bool CheckFolderReadPermissions(string folderPath, bool debug)
        {
            try
            {
                WindowsIdentity wi = WindowsIdentity.GetCurrent();
                string user = wi.Name;

                DirectoryInfo di = new DirectoryInfo(folderPath);

                // Reads the folder's full security descriptor; a failure here goes to the catch,
                // which logs it and returns false.
                DirectorySecurity dirAC = di.GetAccessControl(AccessControlSections.All);
                AuthorizationRuleCollection rules = dirAC.GetAccessRules(true, true, typeof(System.Security.Principal.NTAccount)); foreach (AuthorizationRule rule in rules)
                {
                    if (rule.IdentityReference.Value.Equals(user, StringComparison.CurrentCultureIgnoreCase))
                    {
                        // A DirectorySecurity yields FileSystemAccessRule objects, which is what
                        // makes this cast hold.
                        if ((((FileSystemAccessRule)rule).FileSystemRights &
                            (FileSystemRights.ReadData | FileSystemRights.ListDirectory
                            | FileSystemRights.Read | FileSystemRights.ReadAndExecute
                            | FileSystemRights.ReadAttributes | FileSystemRights.ReadData
                            | FileSystemRights.ReadExtendedAttributes
                            | FileSystemRights.ReadPermissions)) > 0)
                        return true;
                    }
                }
                return false;
            }
            catch
            {
                _LogWriter.LogWrite(LogType.Error, "Check folder permission: "+ folderPath);
                return false;
            }
        }


      

        
        // Delete an entire directory using recursive call
        public void DeleteFilesRecursively(string path)
        {
            // Deletes path after first calling itself on every subfolder, so the deepest folders
            // go first and a locked file only stops its own branch. IO and access errors are
            // logged and the walk goes on. A folder still present afterwards is logged as an
            // error; if that existence check itself throws, one more recursive delete is tried and
            // its failure reaches the caller.
            try
            {
                foreach (string directory in Directory.GetDirectories(path))
                {
                    DeleteFilesRecursively(directory);
                }

                try
                {
                    // recursive true also removes files and any folders still under path.
                    Directory.Delete(path, true);
                }
                catch (IOException ex)
                {
                    _LogWriter.LogWrite(LogType.Error, "IO exception delete path " + path+" :"+ex.ToString());
                }
                catch (UnauthorizedAccessException ex)
                {
                    _LogWriter.LogWrite(LogType.Error, "Unauthorized exception delete path " + path + " :" + ex.ToString());
                }
            }
            catch (Exception ex)
            {
                _LogWriter.LogWrite(LogType.Error, "exception delete path " + path + " :" + ex.ToString());
            }
            try
            {
                if (Directory.Exists(path))
                {
                    _LogWriter.LogWrite(LogType.Error, "delete start menu path " + path);
                }
            }
            catch (Exception ex)
            {
                Directory.Delete(path, true);
                _LogWriter.LogWrite(LogType.Error, "delete start menu path with exception: " + path + " :" + ex.ToString());
            }
        }

        /// <summary>
        /// Deletes path with its contents and, on an IO or access error, retries once at once and
        /// logs; an exception from a retry leaves the method. A second pass deletes the folder
        /// again if it still exists, with the same retry.
        /// </summary>
        public void DeleteFolder(string path, bool debug)
        {
            try
            {
                Directory.Delete(path, true);
            }
            catch (IOException ex)
            {
                Directory.Delete(path, true);
                _LogWriter.LogWrite(LogType.Error, "delete path " + path + " :" + ex.ToString());

            }
            catch (UnauthorizedAccessException ex)
            {
                Directory.Delete(path, true);
                _LogWriter.LogWrite(LogType.Error, "delete path " + path + " :" + ex.ToString());
            }
            try
            {
                DirectoryInfo dir = new DirectoryInfo(path);
                if (dir.Exists)
                    dir.Delete(true);
            }
            catch (IOException ex)
            {
                Directory.Delete(path, true);
                _LogWriter.LogWrite(LogType.Error, "delete path " + path + " :" + ex.ToString());
            }
            catch (UnauthorizedAccessException ex)
            {
                Directory.Delete(path, true);
                _LogWriter.LogWrite(LogType.Error, "delete path " + path + " :" + ex.ToString());
            }

        }


        /// <summary>
        /// Parses a log-history count: 250 stays 250, 20000 is capped at 10000, and text that is
        /// not a whole number or exceeds Int32 gives 100. Null converts to 0 without error, and
        /// negative numbers pass through unchanged.
        /// </summary>
        public int ToInt(string value)
        {
            try
            {
                int num = System.Convert.ToInt32(value);
                if (num > 10000)
                {
                    _LogWriter.LogWrite(LogType.Error, "Logs history value highly, changed to 10000");
                    return 10000;
                }
                return num;
            }
            catch
            {
                _LogWriter.LogWrite(LogType.Error, "Logs history value not valid, changed to 100");
                return 100;
            }
        }

        /// <summary>
        /// Same mapping as ToBoolean(string), with the section name added to the error log line.
        /// </summary>
        public bool ToBoolean(string value, string section)
        {
            switch (value.ToLower())
            {
                case "true":
                    return true;
                case "yes":
                    return true;
                case "True":
                    return true;
                case "TRUE":
                    return true;
                case "t":
                    return true;
                case "1":
                    return true;
                case "0":
                    return false;
                case "false":
                    return false;
                case "False":
                    return false;
                case "FALSE":
                    return false;
                case "no":
                    return false;
                case "f":
                    return false;
                default:
                    _LogWriter.LogWrite(LogType.Error, "Read from CFG file Error: bool value mismatch for " + value + " in " + section);
                    return false;
            }
        }

        // check path and create it if not exist
        public bool CreateIfMissing(string path)
        {
            // True when the folder exists or was created; CreateDirectory also creates missing
            // parents. Only IOException is caught, so an access or path-format error reaches the
            // caller.
            bool result = false;
            try
            {
                if (!Directory.Exists(path))
                {
                    DirectoryInfo di = Directory.CreateDirectory(path);

                    result = true;
                }
                else
                    result = true;
            }
            catch (IOException)
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Writes to the Application log under a source named after the product plus _Service, e.g.
        /// App_Service, creating that source on first use. Checking or creating sources can fail
        /// without administrative rights, and any such failure falls back to writing under the
        /// source Application. The entry uses the given type and event id with category 1.
        /// </summary>
        public void WriteEventLog(string msg, EventLogEntryType et, int id)
        {

            string logname = _productNameString + "_Service";
            try
            {

                bool evtFound = EventLog.SourceExists(logname);
                if (evtFound == false)
                {
                    EventLog.CreateEventSource(logname, "Application");
                }
            }
            catch (Exception)
            {
                logname = "Application";
            }
            using (EventLog eventLog = new EventLog("Application")) // specify the log
            {
                eventLog.Source = logname;
                eventLog.WriteEntry(msg, et, id, 1);
            }
        }



        /// <summary>
        /// True when at least one process has this name, given without the .exe extension, e.g.
        /// notepad.
        /// </summary>
        public bool checkProcessRunning(string p)
        {
            Process[] pname = Process.GetProcessesByName(p);
            if (pname.Length == 0)
                return false;
            else
                return true;
        }

        // check file and create it if not exist
        public bool createFileIfNotExist(string fullPath)
        {

            // Opening in append mode leaves an existing file's content untouched; otherwise an
            // empty file is created. The stream is closed at once and success is confirmed with
            // File.Exists; any exception is logged and gives false.
            try
            {
                using (StreamWriter sw = File.Exists(fullPath) ? File.AppendText(fullPath) : File.CreateText(fullPath)) { }

                if (File.Exists(fullPath))
                    return true;
                else
                    return false;
            }
            catch (Exception ex)
            {
                _LogWriter.LogWrite(LogType.Error, "on create CFG file: " + ex.Message);
                return false;
            }

        }

        /// <summary>
        /// Replaces each %name% with the process environment value, or, when that variable is
        /// unset, with the current user's directory attribute of that name. Replacement ignores
        /// case, so every spelling of the same placeholder goes at once. E.g. %USERNAME%\docs with
        /// USERNAME=jdoe gives jdoe\docs, and %title% with no such variable gives the account's
        /// title. A placeholder neither source knows stays in the text.
        /// </summary>
        public string replaceEnvVariableFull(string s)
        {
            try
            {
                string result = s;
                // Names may hold letters, digits and parentheses, so %ProgramFiles(x86)% matches;
                // %% also matches, with an empty name.
                Regex rx = new Regex("%[A-Za-z0-9()]*%");
                MatchCollection matches = rx.Matches(s);
                foreach (Match match in matches)
                {
                    _LogWriter.LogWrite("ReplaceEnvVariable: variable '" + match.Value + "' found in the source code at position " + match.Index);
                    try
                    {
                        _LogWriter.LogWrite("ReplaceEnvVariable: variable: " + match.Value.TrimStart(new char[] { '%' }).TrimEnd(new char[] { '%' }));
                        // An unset variable yields null and Regex.Replace throws on a null
                        // replacement; that throw is what routes the placeholder to the directory
                        // lookup below.
                        result = Regex.Replace(result, Regex.Escape(match.Value), Environment.GetEnvironmentVariable(match.Value.TrimStart(new char[] { '%' }).TrimEnd(new char[] { '%' })), RegexOptions.IgnoreCase);
                        // A replaced placeholder skips the directory lookup.
                        continue;
                    }
                    catch (Exception)
                    {
                        _LogWriter.LogWrite("ReplaceEnvVariable: value not found: " + match.Value);
                    }
                    // getPropertyValue returns null for names it does not serve, which again makes
                    // Replace throw; the placeholder then stays and only a log line records it.
                    try
                    {
                        // Cerca variabili dell'Active Directory
                        result = Regex.Replace(result, Regex.Escape(match.Value), getPropertyValue(match.Value.TrimStart(new char[] { '%' }).TrimEnd(new char[] { '%' })), RegexOptions.IgnoreCase);
                    }
                    catch (Exception)
                    {
                        _LogWriter.LogWrite("ReplaceEnvVariable: attribute not found: " + match.Value);
                    }
                }

                // Errors inside the loop are absorbed per placeholder; only an error outside it
                // returns the original s.
                return result;

            }
            catch (Exception ex)
            {
                _LogWriter.LogWrite(LogType.Error, "ReplaceEnvVariable: string: " + ex.ToString());
                return s;
            }

        }


    /// <summary>
    /// Same flow as replaceEnvVariableFull, but the first source is the registry environment of the
    /// account given by sid and session id, read by GetUserEnvironmentValue. The directory fallback
    /// searches for the account the process runs as, since getPropertyValue filters on
    /// Environment.UserName.
    /// </summary>
    public string replaceEnvUserVariableFull(string s, string sid, string sessionId)
    {
        try
        {
            string result = s;
            Regex rx = new Regex("%[A-Za-z0-9()]*%");
            MatchCollection matches = rx.Matches(s);
            foreach (Match match in matches)
            {
                try
                {
                    _LogWriter.LogWrite("ReplaceEnvVariable: variable: " + match.Value.TrimStart(new char[] { '%' }).TrimEnd(new char[] { '%' }));
                    string envValue = GetUserEnvironmentValue(sid, match.Value.TrimStart(new char[] { '%' }).TrimEnd(new char[] { '%' }), sessionId);
                    // GetUserEnvironmentValue returns an empty string, never null, when nothing is
                    // found, so an empty value is the signal to try the directory.
                    if (envValue != "")
                    {
                        result = Regex.Replace(result, Regex.Escape(match.Value), envValue, RegexOptions.IgnoreCase);
                        continue;
                    }
                }
                catch (Exception)
                {
                    _LogWriter.LogWrite("ReplaceEnvVariable: value not found: " + match.Value);
                }
                try
                {
                    // Cerca variabili dell'Active Directory
                    result = Regex.Replace(result, Regex.Escape(match.Value), getPropertyValue(match.Value.TrimStart(new char[] { '%' }).TrimEnd(new char[] { '%' })), RegexOptions.IgnoreCase);
                }
                catch (Exception)
                {
                    _LogWriter.LogWrite("ReplaceEnvVariable: attribute not found: " + match.Value);
                }

            }

            return result;

        }
        catch (Exception ex)
        {
            _LogWriter.LogWrite(LogType.Error, "ReplaceEnvVariable: string: " + ex.ToString());
            return s;
        }

    }




    /// <summary>
    /// Reads variableName from three keys under HKEY_USERS\sid: Volatile Environment\&lt;session
    /// id&gt;, Explorer Shell Folders and Volatile Environment, in that order. Each later hit
    /// overwrites an earlier one, so Volatile Environment wins: if it and the session subkey both
    /// hold HOMEPATH, its value is returned. A value empty or only spaces counts as not found and
    /// gives an empty string.
    /// </summary>
    public string GetUserEnvironmentValue(string sid, string variableName, string userSessionId)
    {
        _LogWriter.LogWrite("Searching var: " + variableName + " of userSid " + sid);
        // user environment
        bool varfound = false;
        string returnValue = "";
        // OpenSubKey returns null for a key that does not exist, e.g. when the user's hive is not
        // loaded; the null checks below then skip that source.
        RegistryKey ueKey = Registry.Users.OpenSubKey(sid + @"\Volatile Environment");
        RegistryKey uekey_session = Registry.Users.OpenSubKey(sid + @"\Volatile Environment\" + userSessionId);
        RegistryKey shellFolders = Registry.Users.OpenSubKey(sid + @"\Software\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders");

        if (uekey_session != null)
        {
            object keyValue = uekey_session.GetValue(variableName);
            if (keyValue != null)
            {
                varfound = true;
                returnValue = keyValue.ToString();
                _LogWriter.LogWrite("Found Environment variable '" + variableName + "' on Volatile Environment \\ User Session Id -> " + keyValue.ToString());
            }
        }

        // from shell folder, for example on %HOMEPATH%
        if (shellFolders != null)
        {
            object keyValue = shellFolders.GetValue(variableName);
            if (keyValue != null)
            {
                varfound = true;
                returnValue = keyValue.ToString();
                _LogWriter.LogWrite("Found Environment variable '" + variableName + "' on Shell Folders -> " + keyValue.ToString());
            }
        }

        // from user environment / Volatile Environement
        if (ueKey != null)
        {
            object keyValue = ueKey.GetValue(variableName);
            if (keyValue != null)
            {
                varfound = true;
                returnValue = keyValue.ToString();
                _LogWriter.LogWrite("Found Environment variable '" + variableName + "' on Volatile Environment -> " + keyValue.ToString());
            }
        }

        if (varfound && returnValue.Trim() != "")
        {
            return returnValue;
        }
        else
        {
            _LogWriter.LogWrite("NOT Found Environment variable '" + variableName + "'");

            return "";
        }

    }


    /* Costruisce e restituisce l'oggetto che contiene le caratteristiche di ricerca degli utenti nell'AD
     * La ricerca deve estrarre diverse informazioni utili nell'esecuzione del Logon
     * Si passa come parametro il DN del dominio da interrogare.
     */
    private DirectorySearcher BuildUserSearcher(DirectoryEntry de)
    {
        // Il primo step è quello di creare un oggetto di ricerca

        DirectorySearcher ds = null;

        // Crea l'oggetto di ricerca considerando il DN del dominio attuale
        ds = new DirectorySearcher(de);

        // Aggiunge le proprietà utente da cercare

        // Username
        ds.PropertiesToLoad.Add("name");
        // Indirizzo di posta elettronica
        ds.PropertiesToLoad.Add("mail");
        // Nome
        ds.PropertiesToLoad.Add("givenname");
        // Cognome
        ds.PropertiesToLoad.Add("sn");
        // UPN
        ds.PropertiesToLoad.Add("userPrincipalName");
        // Nome univoco dell'account
        ds.PropertiesToLoad.Add("distinguishedName");
        // Altri attributi utente
        ds.PropertiesToLoad.Add("cn");
        // Only attributes listed in PropertiesToLoad come back in each SearchResult, so any
        // attribute getPropertyValue serves has to be listed here as well.
        ds.PropertiesToLoad.Add("title");
        ds.PropertiesToLoad.Add("company");
        ds.PropertiesToLoad.Add("st");
        ds.PropertiesToLoad.Add("co");
        ds.PropertiesToLoad.Add("postalCode");
        ds.PropertiesToLoad.Add("telephoneNumber");

        // Returned without a filter; getPropertyValue sets one before searching.
        return ds;
    }

    /* Restituisce il DN del dominio. Il formato del DN del dominio è:
     * LDAP://DC=dominio,DC=extension - es. LDAP://DC=contoso,DC=com
     */
    private string GetCurrentDomainPath()
    {
        DirectoryEntry de = new DirectoryEntry("LDAP://RootDSE");
        return "LDAP://" + de.Properties["defaultNamingContext"][0].ToString();        // defaultNamingContext is where Active Directory domain root is
    }

    // Legge le informazioni utente
    public string GetProperty(SearchResult searchResult, string PropertyName)
    {
        // Returns the first value of the attribute, e.g. one of several telephone numbers, or an
        // empty string when the result does not hold it.
        if (searchResult.Properties.Contains(PropertyName))
        {
            return searchResult.Properties[PropertyName][0].ToString();
        }
        else
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Searches the whole current domain for the account whose sAMAccountName is the process user's
    /// name and returns one of ten attributes from it. The switch compares exactly, so givenName
    /// works but givenname gives null, as do unknown names and a missing account. A failure binding
    /// to or searching the directory throws to the caller; the replace methods catch it.
    /// </summary>
    private string getPropertyValue(string property)
    {


        SearchResultCollection src;

        DirectorySearcher ds = null;

        DirectoryEntry de = new DirectoryEntry(GetCurrentDomainPath());
        string keyValue = null;

        // crea un oggetto DirectorySearcher utilizzando la query di ricerca dell'utente che restituisca esattamente il valore
        // specificando il nome dell'utente
        ds = BuildUserSearcher(de);

        // get filter for user's parameter
        ds.Filter = "(&(objectCategory=User)(objectClass=person)(sAMAccountName=" + EscapeLdapFilterValue(Environment.UserName) + "))";
        // sAMAccountName is unique within a domain, so one result is expected; the name was
        // escaped so characters such as ( or * cannot change the filter.
        src = ds.FindAll();

        // Per ciascun risultato, estrarre le proprietà utente
        foreach (SearchResult result in src)
        {

            // An error while reading one result moves on to the next one instead of failing the
            // call.
            try
            {
                switch (property)
                {
                    case "cn":
                        return GetProperty(result, "cn");
                    case "givenName":
                        return GetProperty(result, "givenName");
                    case "sn":
                        return GetProperty(result, "sn");
                    case "title":
                        return GetProperty(result, "title");
                    case "company":
                        return GetProperty(result, "company");
                    case "st":
                        return GetProperty(result, "st");
                    case "co":
                        return GetProperty(result, "co");
                    case "postalCode":
                        return GetProperty(result, "postalCode");
                    case "telephoneNumber":
                        return GetProperty(result, "telephoneNumber");
                    case "mail":
                        return GetProperty(result, "mail");
                    default:
                        return null;
                }
            }
            catch
            {
                // Cerca il prossimo risultato
            }
        }
        // No matching account: null, which makes the caller's Regex.Replace throw and the
        // placeholder stay.
        return null;
    }

    // Escape dei caratteri speciali per i filtri LDAP
    private static string EscapeLdapFilterValue(string value)
    {
        // Escapes the characters that have meaning inside an LDAP filter as a backslash and two
        // hex digits: a(b)* becomes a\28b\29\2a. Each input character is handled once, so the
        // backslashes added are not escaped again. Null and empty strings come back unchanged.
        if (string.IsNullOrEmpty(value))
            return value;

        StringBuilder sb = new StringBuilder();
        foreach (char ch in value)
        {
            switch (ch)
            {
                case '\\':
                    sb.Append(@"\5c");
                    break;
                case '*':
                    sb.Append(@"\2a");
                    break;
                case '(':
                    sb.Append(@"\28");
                    break;
                case ')':
                    sb.Append(@"\29");
                    break;
                case '\0':
                    sb.Append(@"\00");
                    break;
                default:
                    sb.Append(ch);
                    break;
            }
        }
        return sb.ToString();
    }


    // Read Windows Registry

    // Legge il percorso di installazione dal registro di sistema
    private string getProgramFilePath()
    {
        // Legge la chiave del registry contenente il percorso della cartella di installazione
        // Se non presente, restituisce un valore null
        try
        {
            // Reads HKLM\Software\<product name>, in the registry view of the process's bitness.
            // InstallDir counts only when the folder it names exists; a missing key, a missing
            // value and a missing folder each log their own error and give null.
            RegistryKey appKey = Registry.LocalMachine.OpenSubKey(@"Software\" + _productNameString);

            if (appKey != null)
            {
                Object value = appKey.GetValue("InstallDir");
                if (value != null)
                {
                    if (Directory.Exists(value.ToString()))
                    {
                        return value.ToString();
                    }
                    else
                    {
                        _LogWriter.LogWrite(LogType.Error, "Install directory not exist: " + value);
                        return null;
                    }
                }
                else
                {
                    _LogWriter.LogWrite(LogType.Error, "Install directory not set in registry value: " + appKey.Name);

                    return null;
                }

            }
            else
            {
                _LogWriter.LogWrite(LogType.Error, "Install directory not set in registry key Software\\" + _productNameString);
                return null;
            }
        }
        catch (Exception ex)
        {
            _LogWriter.LogWrite(LogType.Error, "Unable to read registry key for install directory path: " + ex.Message);
            return null;
        }
    }

    // Legge il percorso della cartella condivisa Atmosphere
    private string getShareFilePath()
    {
        // Legge dal registro di sistema il percorso della cartella condivisa.
        // Se non presente restituisce un valore null
        try
        {
            // Same checks as getProgramFilePath, for the SharePath value: key, value and folder
            // must all exist, otherwise null after a log line.
            RegistryKey appKey = Registry.LocalMachine.OpenSubKey(@"Software\" + _productNameString);

            if (appKey != null)
            {

                Object value = appKey.GetValue("SharePath");
                if (value != null)
                {
                    if (Directory.Exists(value.ToString()))
                    {
                        return value.ToString();
                    }
                    else
                    {
                        _LogWriter.LogWrite(LogType.Error, "Share path not exist: " + value);
                        return null;
                    }
                }
                else
                {
                    _LogWriter.LogWrite(LogType.Error, "Share path not set in registry value: " + appKey.Name);
                    return null;
                }



            }
            else
            {
                _LogWriter.LogWrite(LogType.Error, "Share path not set in registry key Software\\" + _productNameString);
                return null;
            }
        }
        catch (Exception ex)
        {

            _LogWriter.LogWrite(LogType.Error, "Unable to read registry key for share path : " + ex.Message);
            return null;
        }
    }





    // XML and XPath reader functions


    public bool getBoolXML(XmlNode xn, string property)
    {
        // Parses the trimmed text of the child element named property with ToBoolean. A missing
        // element gives null from the indexer, the read throws and the catch returns false;
        // unrecognised text also gives false, through ToBoolean's own log.
        bool bool_t = false;

        try
        {
             bool_t = ToBoolean(xn[property].InnerText.Trim());
            return bool_t;
        }
        catch
        {
            _LogWriter.LogWrite(LogType.Error, "Unable to get statemet for bool in property: " + property);
            return bool_t;
        }

    }


    public string getStringXML(XmlNode xn, string property)
    {
        // Returns the trimmed text of the child element named property, or an empty string after
        // logging when the element is missing.
        string strout = "";

        try
        {
            strout = xn[property].InnerText.Trim();
            return strout;
        }
        catch
        {
            _LogWriter.LogWrite(LogType.Error, "Unable to get statemet for string in property: " + property);
            return strout;
        }

   }

    // get current user registry
    public string replaceCurrentUser(string key, string userSID)
    {
        // Rewrites a HKEY_CURRENT_USER path to the same key under HKEY_USERS:
        // HKEY_CURRENT_USER\Software\App with SID S-1-5-21-1-2-3-1001 gives
        // HKEY_USERS\S-1-5-21-1-2-3-1001\Software\App. The prefix check is case-sensitive and
        // needs the full hive name, so HKCU\... or any other hive gives null. A null key throws
        // inside and also gives null after logging.
        try
        {
            string outStr = key;

            string origKey = @"HKEY_CURRENT_USER";

            if (key.StartsWith(origKey))
            {
                outStr = @"HKEY_USERS\"+userSID+ key.Substring(origKey.Length, key.Length-origKey.Length);
                return outStr;
            }
            else
                return null;

        }
        catch (Exception ex)
        {
            _LogWriter.LogWrite(LogType.Error, "ReplaceEnvVariable: string: " + ex.ToString());
            return null;
        }

    }



    /// <summary>
    /// True when path exists or was created, along with any missing parents; only IOException is
    /// caught and gives false, so other errors reach the caller.
    /// </summary>
    public bool checkAndCreatePath(string path)
    {

        try
        {
            if (!Directory.Exists(path))
            {
                DirectoryInfo di = Directory.CreateDirectory(path);
                return true;
            }
            else
            {
                if (!Directory.Exists(path))
                {
                    _LogWriter.LogWrite("Unable to create '" + path + "'");
                    return false;
                }
                else
                {
                    return true;
                }

            }
        }
        catch (IOException ex)
        {
            _LogWriter.LogWrite(LogType.Error, "Error creating '" + path + "' : " + ex.Message);
            return false;
        }

    }

    /// <summary>
    /// Searches the default domain for the account by sAMAccountName and converts its pwdLastSet, a
    /// FILETIME count of 100-nanosecond intervals, to a UTC DateTime. An account not found gives
    /// default(DateTime). A pwdLastSet of 0 still converts without error, to the FILETIME epoch.
    /// </summary>
    public DateTime GetPasswordLastSet(string userId, string domainOrMachineName)
    {
        // A DirectoryEntry with no path binds to the root of the domain the machine or user
        // belongs to.
        DirectoryEntry adRoot = new DirectoryEntry();
        // Create DirectorySearcher with user filter
        DirectorySearcher ds = new DirectorySearcher(adRoot);
        ds.Filter = "(&((&(objectCategory=Person)(objectClass=User)))(samaccountname=" + EscapeLdapFilterValue(userId) + "))";
        ds.SearchScope = SearchScope.Subtree;

        SearchResult directoryObject = ds.FindOne();
        //check if found
        if (directoryObject != null && directoryObject.GetDirectoryEntry().Properties["samaccountname"].Value != null)
        {
            // A search with no PropertiesToLoad returns all attributes, so pwdLastSet is present,
            // and the searcher hands it over as a long.
            long ticks = (long)directoryObject.Properties["pwdLastSet"][0];
            return DateTime.FromFileTimeUtc(ticks);

        }
        else
        {
            return new DateTime();
        }
    }


    /// <summary>
    /// Changes a domain account's password by supplying the old one, as the user would, so the
    /// domain's password rules apply. Returns true when the call completes; an unknown account
    /// leaves user null and throws, and that, a wrong old password, a rule rejection or an
    /// unreachable domain all log one generic line and return false.
    /// </summary>
    public bool ChangePassword(string domain, string userName, string oldPassword, string newPassword)
    {
        try
        {
            using (var context = new PrincipalContext(ContextType.Domain, domain))
            {
                using (var user = UserPrincipal.FindByIdentity(context, IdentityType.SamAccountName, userName))
                {
                    user.ChangePassword(oldPassword, newPassword);
                }
            }
            return true;
        }
        catch (Exception)
        {
            _LogWriter.LogWrite(LogType.Error, "Error changing password fro user " + userName);
            return false;
        }
    }




}
