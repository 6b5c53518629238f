/*
 * Maps network drives by running net.exe with a bounded wait, then confirms where the letter
 * really points and can rename the drive through the Shell; it also creates subst-style drive
 * letters. Group membership is answered either from lists that GetAllUserGroup fills and
 * IsInGroupByGroupList later reads, or live against domain and machine by IsInGroupXLogonService.
 * Paths are expanded from %VAR% tokens, the user's registry hive and directory attributes. Other
 * members copy, delete and check folders, parse configuration strings and write event log entries.
 * All instances share static fields, the log writer included, which each constructor call
 * overwrites.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Runtime.InteropServices;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.ServiceProcess;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using Microsoft.Win32;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.DirectoryServices.AccountManagement;
using System.Security.Principal;
using System.Security.AccessControl;
using System.ComponentModel;

using System.Collections;
using System.Drawing.Design;

using System.Security.Cryptography;
using System.Management;

/// <summary>
/// Instance members hold only the two group lists; configuration values and the log writer live in
/// static fields, so two instances built with different arguments both log and name event sources
/// with whatever the last constructor stored.
/// </summary>
public class Utility
{
    #region Definitions

    /// <summary>
    /// Used to build the event log source name and the HKEY_LOCAL_MACHINE key that
    /// getProgramFilePath and getShareFilePath read; empty until a constructor runs.
    /// </summary>
    private static string _productNameString = string.Empty;
    private static string _productVersion = string.Empty;
    private static string _programPath = string.Empty;
    private static string _productTitle = string.Empty;
    private static string _configDirectory = string.Empty;
    /// <summary>
    /// Used by every method of every instance; it starts as a fresh LogWriter and is replaced by
    /// the constructor argument, so anything logged before the first construction goes to that
    /// default writer.
    /// </summary>
    static internal LogWriter _LogWriter = new LogWriter();

    #endregion

    // --------------------------------------------

    #region Constructor

    public Utility(string productNameString, string productVersion, string configDirectory, string logDirectory, string logFileName, LogWriter LogWriter)
    {

        _productNameString = productNameString;
        _productVersion = productVersion;
        // Joined with a single backslash, e.g. "C:\cfg" and "App" give "C:\cfg\App".
        _programPath = configDirectory + "\\" + productNameString;
        // A null product name becomes an empty title, while _productNameString keeps the null.
        _productTitle = productNameString ?? "";
        _configDirectory = configDirectory;
        _LogWriter = LogWriter;
    }

    #endregion

    // --------------------------------------------

    #region DriveManager

    //http://www.pinvoke.net/default.aspx/mpr.wnetaddconnection2
    [StructLayout(LayoutKind.Sequential)]
    struct NETRESOURCE
    {
        /// <summary>
        /// Sequential layout and this exact field order mirror the native NETRESOURCE record;
        /// reordering or retyping any field would misalign the record that native code reads.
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
    /// <summary>
    /// The numeric values match the native RESOURCE_* constants and must not be renumbered, because
    /// they are stored as plain ints inside NETRESOURCE.
    /// </summary>
    enum ResourceScope : int
    {
        RESOURCE_CONNECTED = 0x00000001,
        RESOURCE_GLOBALNET = 0x00000002,
        RESOURCE_REMEMBERED = 0x00000003,
        RESOURCE_RECENT = 0x00000004,
        RESOURCE_CONTEXT = 0x00000005
    }

    enum ResourceType : int
    {
        RESOURCETYPE_ANY = 0x00000000,
        RESOURCETYPE_DISK = 0x00000001,
        RESOURCETYPE_PRINT = 0x00000002,
        RESOURCETYPE_RESERVED = 0x00000003
    }

    enum ResourceDisplayType : int
    {
        RESOURCEDISPLAYTYPE_GENERIC = 0x00000000,
        RESOURCEDISPLAYTYPE_DOMAIN = 0x00000001,
        RESOURCEDISPLAYTYPE_SERVER = 0x00000002,
        RESOURCEDISPLAYTYPE_SHARE = 0x00000003,
        RESOURCEDISPLAYTYPE_FILE = 0x00000004,
        RESOURCEDISPLAYTYPE_GROUP = 0x00000005,
        RESOURCEDISPLAYTYPE_NETWORK = 0x00000006,
        RESOURCEDISPLAYTYPE_ROOT = 0x00000007,
        RESOURCEDISPLAYTYPE_SHAREADMIN = 0x00000008,
        RESOURCEDISPLAYTYPE_DIRECTORY = 0x00000009,
        RESOURCEDISPLAYTYPE_TREE = 0x0000000a,
        RESOURCEDISPLAYTYPE_NDSCONTAINER = 0x0000000b
    }

    /// <summary>
    /// Unlike the sequential codes of the other enums, these values are single-bit flags that can
    /// be combined.
    /// </summary>
    enum ResourceUsage : int
    {
        RESOURCEUSAGE_CONNECTABLE = 0x00000001,
        RESOURCEUSAGE_CONTAINER = 0x00000002,
        RESOURCEUSAGE_NOLOCALDEVICE = 0x00000004,
        RESOURCEUSAGE_SIBLING = 0x00000008,
        RESOURCEUSAGE_ATTACHED = 0x00000010,
    }

    /// <summary>
    /// Filled by GetAllUserGroup with the user's own account name first, then each authorization
    /// group; IsInGroupByGroupList only reads it, so it must be filled for the right user before
    /// any check runs.
    /// </summary>
    public List<string> groupList = new List<string>();
    /// <summary>
    /// SID strings for the same principals in the same order, except that a principal without a SID
    /// is left out here while its name still appears in groupList.
    /// </summary>
    public List<string> sidList = new List<string>();

    /// <summary>
    /// Passes the flag explicitly, so net.exe always receives /persistent:yes or /persistent:no.
    /// </summary>
    public bool mapDrive(String rowpath, String letter, String name, string group, int timeOut, bool debug, bool persistent)
    {
        return doMapDrive(rowpath, letter, name, group, timeOut, persistent);
    }

    /// <summary>
    /// Passes null, so no /persistent switch is added and net.exe applies its own default.
    /// </summary>
    public bool mapDrive(String rowpath, String letter, String name, string group, int timeOut, bool debug)
    {
        return doMapDrive(rowpath, letter, name, group, timeOut, null);
    }

    /// <summary>
    /// Returns the stderr of the process, or its stdout when stderr is empty,
    /// as a single line.
    /// </summary>
    static string ReadProcessError(Process p)
    {
        // Any failure reading the streams becomes a descriptive string instead of an exception, so
        // the caller's log line is always built.
        try
        {
            string err = (p.StandardError.ReadToEnd() ?? "").Trim();
            if (err.Length == 0)
                err = (p.StandardOutput.ReadToEnd() ?? "").Trim();
            // Line breaks become single spaces so the message fits one log line;
            // "first\r\n\r\nsecond" becomes "first  second" with two spaces.
            return (err.Replace("\r\n", " ").Replace("\n", " ")).Trim();
        }
        catch (Exception e)
        {
            return "(unable to read net.exe output: " + e.Message + ")";
        }
    }

    /// <summary>
    /// Returns true only when net.exe finishes within the wait, the letter then resolves to a
    /// target matching the requested path and, when a name is given, the relabel succeeds; every
    /// other outcome, including any exception, logs an error and returns false.
    /// </summary>
    bool doMapDrive(String rowpath, String letter, String name, string group, int timeOut, bool? persistent)
    {
        try
        {
            _LogWriter.LogWrite("Mapping drive '" + letter + "' to '" + rowpath + "' ...");
            String prepath = rowpath;

            // A trailing backslash is removed from rowpath, so "\\srv\share\" becomes
            // "\\srv\share", while prepath keeps the original for the token test; an empty rowpath
            // makes Substring throw, which the outer catch turns into false.
            if (rowpath.Substring(rowpath.Length - 1, 1) == @"\")
            {
                rowpath = prepath.Substring(0, prepath.Length - 1);
            }

            // Whichever branch runs, prepath ends up as the trimmed path, expanded when the
            // original contained a variable, and that value is what net.exe and the verification
            // use.
            if (UtilityBase.HasEnvironmentVariable(prepath)) prepath = Environment.ExpandEnvironmentVariables(rowpath); 
            else prepath = rowpath;

            _LogWriter.LogWrite("Mapping drive '" + letter + "' Doing mapping operation");

            _LogWriter.LogWrite("Mapping drive '" + letter + "' Do map...");

            // Both values are spliced into one net.exe argument string, so a quote in either, or a
            // space in the letter, would break the quoting and is rejected up front.
            if ((prepath != null && prepath.Contains("\"")) || (letter != null && (letter.Contains("\"") || letter.Contains(" "))))
            {
                _LogWriter.LogWrite(LogType.Error, "Mapping drive '" + letter + "' invalid characters in drive letter or path");
                return false;
            }

            // net use takes no timeout-Switch and hangs for ~30 s when the
            // share is unreachable (SMB connection attempt). Run it as a
            // process and wait at most timeOut milliseconds.
            // The persistent switch is only appended when the caller asks
            // explicitly (persistent != null); net.exe keeps its own
            // default otherwise.
            string persistArg = persistent == null ? string.Empty : (persistent.Value ? " /persistent:yes" : " /persistent:no");
            Process np = new Process();
            np.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            np.StartInfo.FileName = "net.exe";
            // For letter H this builds use H: "\\srv\home" followed by any persistence switch;
            // callers pass the letter without a colon.
            np.StartInfo.Arguments = "use " + letter + ": \"" + prepath + "\"" + persistArg;
            np.StartInfo.RedirectStandardOutput = true;
            np.StartInfo.RedirectStandardError = true;
            np.StartInfo.UseShellExecute = false;
            np.StartInfo.CreateNoWindow = true;
            np.Start();

            // A non-positive timeOut falls back to 2000 ms; a process still running after the wait
            // is reported as a timeout and its output is never read.
            int waitMs = timeOut > 0 ? timeOut : 2000;
            if (!np.WaitForExit(waitMs))
            {
                try { np.Kill(); } catch (Exception) { }
                np.Dispose();
                _LogWriter.LogWrite(LogType.Error, "Mapping drive '" + letter + "' timed out after " + waitMs.ToString() + " ms: net.exe did not finish, the share may be unreachable");
                return false;
            }
            int netExit = np.ExitCode;
            // A nonzero exit code is only logged; the outcome is decided by the target check
            // below, so a letter that already pointed at the same share still counts as success.
            if (netExit != 0)
            {
                _LogWriter.LogWrite(LogType.Error, "Mapping drive '" + letter + "' exit code " + netExit.ToString() + ": " + ReadProcessError(np));
            }
            np.Dispose();

            // verify the drive actually ended up pointing at the requested share
            string actual = UtilityBase.GetMappedTarget(letter);
            // A null target means the letter resolves to no network path at all after the attempt.
            if (actual == null)
            {
                _LogWriter.LogWrite(LogType.Error, "Mapping drive '" + letter + "' Error on map drive '" + letter + "' to '" + prepath);
                return false;
            }
            // The paths are compared through UtilityBase.SameNetworkPath rather than string
            // equality; a mismatch means an earlier connection on the letter survived, because net
            // use does not replace an existing mapping.
            if (!UtilityBase.SameNetworkPath(actual, prepath))
            {
                _LogWriter.LogWrite(LogType.Error, "Mapping drive '" + letter + "' points to '" + actual + "' instead of '" + prepath + "': a previous connection is still in place and was not replaced");
                return false;
            }


           
            _LogWriter.LogWrite("Mapping drive '" + letter + "' Done.");
                                

            // Without a name the mapping result stands alone; with a name, the relabel result
            // becomes the overall result, so a mapped drive whose label fails still returns false.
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
            {
                return true;
            }
        }
        catch (Exception E)
        {
            _LogWriter.LogWrite(LogType.Error, "Mapping drive '" + letter + "' Map drive error: " + E.Message);
            return false;
        }
    }

    

   /// <summary>
   /// Waits for the process with no time limit and returns its entire standard output; standard
   /// error is not redirected, and a space is placed before the arguments.
   /// </summary>
   public string DoProcess(string cmd, string argv)
    {
        Process p = new Process();
        p.StartInfo.UseShellExecute = false;
        p.StartInfo.RedirectStandardOutput = true;
        p.StartInfo.FileName = cmd;
        p.StartInfo.Arguments = " " + argv;
        p.StartInfo.CreateNoWindow = true;
        p.Start();
        string sout = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        p.Dispose();
        return sout;
    }

    /// <summary>
    /// Returns the icon the shell associates with the file, or null when extraction throws, for
    /// example for a missing file.
    /// </summary>
    public Icon ExtractIconFromFilePath(string executablePath)
    {
        Icon appIcon = null;

        try
        {
            appIcon = System.Drawing.Icon.ExtractAssociatedIcon(executablePath);
        }
        catch (Exception w)
        {
            _LogWriter.LogWrite("Unable to extract the icon from the binary");
        }



        return appIcon;
    }

    /// <summary>
    /// Turns a bare letter into the device name DefineDosDevice expects: "S" becomes "S:".
    /// </summary>
    private string devName(string letter)
    {
        return (letter + ":");
    }

    // https://stackoverflow.com/questions/13006425/map-mount-drives-in-c-sharp-subst
    public bool substDrive(string path, string letter, string group)
    {
        // Creates a drive letter pointing at a local path in the way subst does; success needs
        // both the native call and UtilityBase.IsDriveMapped to agree afterwards.
        try
        {
            // With flags 0 the call adds a definition for the device name; a false return becomes
            // a Win32Exception built from the last Win32 error, so the catch logs the system's
            // reason.
            if (UtilityBase.DefineDosDevice(0, devName(letter), path) == false)
                throw new Win32Exception();

            
            if (UtilityBase.IsDriveMapped(letter))
            {
                _LogWriter.LogWrite("Substitute drive '" + letter + "' to '" + path + "' ");

                return true;
            }
            else
            {
                _LogWriter.LogWrite(LogType.Error, "Substitute creation error for: " + letter);
                return false;
            }
        }
        catch (Exception ex)
        {
            _LogWriter.LogWrite(LogType.Error, "Substitute creation error for: " + letter + " ; error: " + ex.Message);
            return false;
        }

    }

    /// <summary>
    /// Cambia l'etichetta di un disco di rete precedentemente mappato.
    /// </summary>
    /// <param name="driveLetter">La lettera del disco (es. "X").</param>
    /// <param name="newLabel">La nuova etichetta del disco.</param>
    /// <returns>True se l'operazione ha successo, altrimenti False.</returns>
    public bool ChangeVolumeLabel(string driveLetter, string newLabel)
    {
        // Works through the Shell namespace, where a network drive's label is its display name;
        // the rename is attempted only on network drives.
        try
        {
            // 1. Inizializza l'oggetto Shell
            // CLSID Shell32.dll: 13709620-C279-11CE-A49E-444553540000
            Shell32.Shell shellObj = (Shell32.Shell)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("13709620-C279-11CE-A49E-444553540000")));

            // DriveInfo throws for an invalid letter, and the catch turns that into false.
            DriveInfo di = new DriveInfo(driveLetter);

            // NameSpace("X:") gives the drive's Folder; casting to Folder2 exposes Self, the
            // FolderItem of the drive itself, whose Name is read and written here.
            string beforeName = ((Shell32.Folder2)shellObj.NameSpace(driveLetter + @":")).Self.Name;

            string afterName = "";

            // An exact match with the requested label counts as done and nothing is written.
            if (beforeName == newLabel)
            {
                _LogWriter.LogWrite("Drive " + driveLetter + " is named right");
                return true;
            }

            // Only drives reported as DriveType.Network whose root name starts with the given
            // letter are renamed; local or absent drives log an error and return false.
            if (di.DriveType == DriveType.Network && di.Name.StartsWith(driveLetter))
            {
                ((Shell32.Folder2)shellObj.NameSpace(driveLetter + @":")).Self.Name = newLabel;
                afterName = ((Shell32.Folder2)shellObj.NameSpace(driveLetter + @":")).Self.Name;
            }
            else
            {
                _LogWriter.LogWrite(LogType.Error, "Drive " + driveLetter + " is not a network drive");
                return false;
            }

            // The name reads back with the letter appended, so success is judged against that
            // form: label "Home" on letter H must read back as "Home (H:)".
            string displayName = newLabel + " (" + driveLetter + ":)";


            if (afterName == displayName)
            {
                return true;
            }
            else
            {
                _LogWriter.LogWrite(LogType.Error, "Drive " + driveLetter + " label not changed, value before " + beforeName + " value after " + afterName);
                return false;
            }

        }
        catch (Exception ex)
        {
            _LogWriter.LogWrite(LogType.Error, "Error on change volume label for " + driveLetter + ": " + ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Looks up the given name or SID string in the current domain and rebuilds both lists; a
    /// failure is logged and leaves whatever was already added, possibly nothing.
    /// </summary>
    public void GetAllUserGroup(string usernameOrSID)
    {
        // New lists on every call keep groups of a previously queried user out of the next user's
        // checks.
        groupList = new List<string>();
        sidList = new List<string>();
        try
        {
            using (PrincipalContext context = new PrincipalContext(ContextType.Domain)) 
            { 
                UserPrincipal user = UserPrincipal.FindByIdentity(context, usernameOrSID);

                if (user != null)
                {
                    _LogWriter.LogWrite(string.Format("Username: {0}, SID: {1}", user.SamAccountName, user.Sid));
                    // The user's own account name and SID go in first, so IsInGroupByGroupList
                    // also matches the user's own name as if it were a group.
                    groupList.Add(user.SamAccountName);
                    if (user.Sid != null) sidList.Add(user.Sid.Value);
                    
                    _LogWriter.LogWrite("AuthorizationGroups:");

                    try
                    {
                        
                        // The authorization groups are the security groups of the user's token,
                        // nested groups included; if enumeration fails partway, the groups already
                        // added remain.
                        foreach (Principal ap in user.GetAuthorizationGroups())
                        {
                            _LogWriter.LogWrite(string.Format("- {0}, SID: {1}", ap.SamAccountName, ap.Sid));
                            groupList.Add(ap.SamAccountName);
                            if (ap.Sid != null) sidList.Add(ap.Sid.Value);
                        }
                    }
                    catch (Exception E)
                    {
                        _LogWriter.LogWrite("Error on GetAuthorizationGroups(): " + E.Message);
                    }
                }
                else
                {
                    _LogWriter.LogWrite("User not found!");
                }
            }

        }
        catch (Exception ex)
        {
            _LogWriter.LogWrite(ex.Message);
        }
    }

    /// <summary>
    /// Verifica se l'utente locale (anche in ambiente Domain Joined) appartiene al gruppo richiesto.
    /// Controlla TUTTI i gruppi (globali, locali, domain local, universal) e anche l'appartenenza
    /// transitiva (nested groups) sfruttando la lista di gruppi e SID popolata da GetAllUserGroup()
    /// tramite GetAuthorizationGroups() (il token di Windows espande già i nested group).
    /// </summary>
    /// <param name="strGroup">Nome del gruppo o SID.</param>
    /// <param name="not">Se true, restituisce TRUE se l'utente NON fa parte del gruppo specificato.</param>
    /// <param name="username">Username dell'utente.</param>
    public bool IsInGroupByGroupList(string strGroup, bool not, string username)
    {
        // No directory query happens here: the answer depends only on the lists from the last
        // GetAllUserGroup call, and an exception such as a null strGroup returns false whatever
        // not says.
        try
        {
            // Rimuovi eventuale dominio dal gruppo (se l'operatore passa DOMINIO\Gruppo)
            string searchGroup = strGroup;
            // Everything up to the first backslash is dropped, so "DOMAIN\Sales" is looked up as
            // "Sales" and a prefixed SID is still recognised.
            if (strGroup.Contains(@"\"))
            {
                int pos = strGroup.IndexOf(@"\");
                searchGroup = strGroup.Substring(pos + 1);
            }

            _LogWriter.LogWrite("Group member check. Checking: " + strGroup);

            bool isInGroup = false;

            // A value starting with S-1- in any case is looked up in sidList, any other in
            // groupList; List.Contains compares exactly and case-sensitively, so "sales" does not
            // match "Sales".
            if (searchGroup.StartsWith("S-1-", StringComparison.OrdinalIgnoreCase))
            {
                if (sidList.Contains(searchGroup))
                {
                    _LogWriter.LogWrite("Group member check. SID found in sidList: " + searchGroup);
                    isInGroup = true;
                }
            }
            else
            {
                // Confronto esatto sul nome del gruppo.
                if (groupList.Contains(searchGroup))
                {
                    _LogWriter.LogWrite("Group member check. Group name found in groupList: " + searchGroup);
                    isInGroup = true;
                }
            }

            // The not flag inverts the answer: a member with not gives false, a non-member with
            // not gives true.
            if (isInGroup)
            {
                if (not)
                {
                    _LogWriter.LogWrite("Group member check. Member found but NOT selected: FALSE");
                    return false;
                }
                _LogWriter.LogWrite("Group member check. Member found: TRUE");
                return true;
            }
            else
            {
                if (not)
                {
                    _LogWriter.LogWrite("Group member check. No match found for: " + strGroup + " (User not in group) - NOT selected: TRUE");
                    return true;
                }
                _LogWriter.LogWrite("Group member check. No match found for: " + strGroup + " (User not in group): FALSE");
                return false;
            }
        }
        catch (Exception e)
        {
            _LogWriter.LogWrite(LogType.Error, "Group member check error: " + e.Message);
            return false;
        }
    }

    /// <summary>
    /// Answers live rather than from the lists, trying in order the local Administrators group,
    /// names that count for everyone, strGroup as a user account, then a domain or local group with
    /// nested members; not inverts only decided answers, while unresolved users or groups and
    /// errors return false.
    /// </summary>
    public bool IsInGroupXLogonService(string strGroup, bool not, string username)
    {
        // Names that count as membership for every user with no lookup, compared exactly and
        // case-sensitively after the domain prefix is removed.
        string[] strGroupEveryone = { "Domain Users", "Everyone", "Users" };

        try
        {
            // Only the part after the first backslash is used for the name tests, while the
            // directory lookups below receive the full strGroup.
            int pos = strGroup.IndexOf(@"\");

            string searchGroup = (pos != -1) ? strGroup.Substring(pos + 1) : strGroup;

            _LogWriter.LogWrite("Group member check. if is member of: " + strGroup);
            
            // SPECIAL FIX: Check in the local machine Administrators group first for the built-in Administrator account or BUILTIN\Administrators
            if (searchGroup.Equals("Administrators", StringComparison.OrdinalIgnoreCase) || 
                searchGroup.Equals("BUILTIN\\Administrators", StringComparison.OrdinalIgnoreCase))
            {
                // Check if the user is in the local Administrators group via WinNT provider
                try
                {
                    // Lists the local Administrators group through the WinNT provider and compares
                    // each member's bare Name with username, ignoring case, so only direct members
                    // with that account name are found.
                    using (DirectoryEntry machine = new DirectoryEntry("WinNT://" + Environment.MachineName + ",computer"))
                    {
                        using (DirectoryEntry localAdmins = machine.Children.Find("Administrators", "group"))
                        {
                            object members = localAdmins.Invoke("Members", null);
                            foreach (object m in (System.Collections.IEnumerable)members)
                            {
                                using (DirectoryEntry memberEntry = new DirectoryEntry(m))
                                {
                                    if (memberEntry.Name.Equals(username, StringComparison.OrdinalIgnoreCase))
                                    {
                                        _LogWriter.LogWrite("Group member check (LocalAdmin Fix). User found in local Administrators group via WinNT.");
                                        return !not;
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception winntEx)
                {
                    // A failure only logs a warning; the checks continue with the name test and
                    // the rest.
                    _LogWriter.LogWrite(LogType.Warning, "Local Administrators WinNT check skipped or failed: " + winntEx.Message);
                }

                // Fallback: If the user is the literal built-in Administrator account on a non-domain machine, forcefully return true
                if (username.Equals("Administrator", StringComparison.OrdinalIgnoreCase))
                {
                    // Reached when the WinNT pass found no match or failed: an account named
                    // Administrator counts as a member.
                    _LogWriter.LogWrite("Group member check (LocalAdmin Fix). User is the built-in Administrator account.");
                    return !not;
                }
            }

            // "DOMAIN\Domain Users" reduces to "Domain Users" and succeeds here with no lookup.
            if (strGroupEveryone.Contains(searchGroup))
            {
                _LogWriter.LogWrite("Group member check.   User is member of " + strGroup);
                if (not)
                {
                    _LogWriter.LogWrite("Group member check.   User is member of '" + strGroup + "' NOT selected, FALSE (1)");
                    return false;
                }
                _LogWriter.LogWrite("Group member check.   User is member of '" + strGroup + "' TRUE (1)");
                return true;
            }
            
            // for AD Group
            using (PrincipalContext AD_context = new PrincipalContext(ContextType.Domain))
            {
                // The user is sought in the domain first and among local accounts only when the
                // domain has no match; if the domain context cannot be created, the outer catch
                // returns false.
                UserPrincipal myUser = UserPrincipal.FindByIdentity(AD_context, username);

                if (myUser == null)
                {
                    // Fallback for Local Users (Local Admins, Local Accounts)
                    PrincipalContext localContext = new PrincipalContext(ContextType.Machine);
                    myUser = UserPrincipal.FindByIdentity(localContext, username);
                }

                if (myUser == null)
                {
                    _LogWriter.LogWrite(LogType.Error, "Group member check. User not found anywhere: " + username);
                    return false; // user not found
                }

                // strGroup is first tried as a user account; when it names one, membership means
                // being that same account, compared by SID.
                UserPrincipal myUserGroup = UserPrincipal.FindByIdentity(AD_context, strGroup);
                if (myUserGroup != null)
                {
                    // check if user if match with searchGroup
                    if (myUserGroup.Sid == myUser.Sid)
                    {
                        if (not)
                        {
                            _LogWriter.LogWrite("Group member check.     user match with sid <" + myUserGroup.Sid + "> NOT selected, FALSE (2)");
                            return false;
                        }
                        _LogWriter.LogWrite("Group member check.     user match with sid <" + myUserGroup.Sid + "> TRUE (2)");
                        return true;
                    }
                    else
                    {
                        if (not)
                        {
                            _LogWriter.LogWrite("Group member check.     user NOT match, current <" + myUser.SamAccountName + "> compared with <" + myUserGroup.SamAccountName + "> NOT selected, TRUE (3)");
                            return true;
                        }
                        _LogWriter.LogWrite("Group member check.     user NOT match, current <" + myUser.SamAccountName + "> compared with <" + myUserGroup.SamAccountName + "> FALSE (3)");
                        return false;
                    }
                }
                else
                {
                    // Only when strGroup is not a user is it resolved as a group, in the domain
                    // first and then among local groups.
                    GroupPrincipal group = GroupPrincipal.FindByIdentity(AD_context, strGroup);
                    
                    // Fallback for Local Groups
                    if (group == null)
                    {
                        PrincipalContext localContext = new PrincipalContext(ContextType.Machine);
                        group = GroupPrincipal.FindByIdentity(localContext, strGroup);
                    }

                    if (group != null)
                    {
                        // GetMembers(true) expands nested groups, so a user reached through any
                        // chain of groups is found by SID.
                        PrincipalSearchResult<Principal> myUserGroupFirst = group.GetMembers(true);
                        foreach (Principal member in myUserGroupFirst)
                        {
                            // check if user if match with searchGroup
                            if (myUser.Sid == member.Sid)
                            {
                                if (not)
                                {
                                    _LogWriter.LogWrite("Group member check. NOT selected, FALSE (4)");
                                    return false;
                                }
                                _LogWriter.LogWrite("Group member check. TRUE (4)");
                                return true;
                            }
                        }

                        // All members were checked without a match.
                        if (not)
                         {
                             _LogWriter.LogWrite("Group member check.    user <" + myUser.SamAccountName + "> NOT member of group <" + group.SamAccountName + "> NOT selected, TRUE (5)");
                            return true;
                        }
                        _LogWriter.LogWrite("Group member check.    user <" + myUser.SamAccountName + "> NOT member of group <" + group.SamAccountName + "> FALSE (5)");
                        return false;
                    }
                    else
                    {
                        _LogWriter.LogWrite("Group member check.   group not found");
                    }
                }
            }

            // group not found
            _LogWriter.LogWrite(LogType.Error, "Group member check.  Check <member of> user or group not found!");
            // Reached only when neither a user nor a group matched strGroup; it returns false even
            // when not is set.
            return false;
        }
        catch (Exception ex)
        {
            _LogWriter.LogWrite(LogType.Error, "Group member check.  Check <member of>: " + strGroup + " user or group check error (user or group not found): " + ex.Message);
            return false;
        }
    } 


    #endregion

    // --------------------------------------------

    #region IconManager

    static private Image defaultIcon = null;

    /// <summary>
    /// Base64 image data used by StringToImage when the caller's data cannot be loaded.
    /// </summary>
    static string iconDefault = "iVBORw0KGgoAAAANSUhEUgAAADIAAAAyCAYAAAAeP4ixAAAABmJLR0QA/wD/AP+gvaeTAAACXElEQVRoge2Zz0sVURTHP+/1iDDStfl0Va0l+yNchErryn8hi3AhQv9DlEJ/gTwM8gdYRKuobYsorIULQaISUlyoJdPinuGdN2/mzk9943A/MDBz7r1zznfOvefOvAcOh8NGDfB6HUQR1HsdQFE01HmtZ1Hkw4MKZaQyQhoR9rIXgK5lUPmM+JStAETOlMpkxAkpG70U0gRawL4cy8D1PDf06F5EYbYw+oEPwEegL4XPJrCr/PjHLjCUNdasQhrAhuq7EBt+m5aMWcUEPgSsiW3JMu5UhCxKnx/AsZxPxikQ9qW/fvrDYvtjGVe4kEfSfgCMAbNy/QsYtCkQ9qR/U9nOXMgUcCKHn4E68E7GvCF+I12WvmsYMU1gXWytsxByC5MFD5gJtOkF/NCugxvAb+VHL/ZrlnGFCBkGdsT+LMLRHWk/BEYtAYFZH0uYabaHyYRNRGysSYRcAT6JbQP7O9oL6feFdCU5CbmEXABW5PozMBDj7DLwFXvmspJLyFM53wFGEjq8CRzJuIn08UaSWcgDOstsGh7L2J/YS3IDmAY2gS1gnujdPbOQf3SW2TTUgbdyn9d0l2RfwHflT/t9BdzGTO3cQpKUUhtXMZukLtdhAjaBu8A48BL4q9q2gSe0N8zEQi4p2/McInymaJfk2YCAb8A9Op86mKk4h5lqOkuphFxUtrhP4aT472VawP0QAUHqhGdJk/kVJQt9wHvM3jJNtgc0GBGXB3j6t99aoDFoKwORsbpP3bLhhJQNJ6RsxNXzIveSU6XyGSnbRhhLZTJSGSHuf3aHw3G++A+Q8hJyIu4+hAAAAABJRU5ErkJggg==";

    /// <summary>
    /// Decodes the built-in default first so there is always a result; the caller's string replaces
    /// it only when it decodes and loads as an image, and any failure, null input included, returns
    /// the default.
    /// </summary>
    public Image StringToImage(string base64)
    {
        Image image;
        byte[] defaultBytes = Convert.FromBase64String(iconDefault);
        image = Image.FromStream(new MemoryStream(defaultBytes));

        try
        {
            byte[] bytes = Convert.FromBase64String(base64);
            image = Image.FromStream(new MemoryStream(bytes));
        }
        catch
        {
            _LogWriter.LogWrite(LogType.Error, "Logs history value not valid, changed to 100");
            return image;
        }
        return image;
    }

    #endregion

    // --------------------------------------------

    #region Drive functions

    public int checkPasswordExpiring(int days, Utility util)
    {
        // Checks the process's user (Environment.UserName) in the current domain, calling
        // GetPasswordExpirationDate on the util argument; -9999 is the sentinel for no warning, no
        // expiry date or any error.
        try
        {
            _LogWriter.LogWrite("Checking password if is Expired");

            DateTime currentTime = DateTime.Now.ToLocalTime();

            Domain domain = Domain.GetCurrentDomain();
            _LogWriter.LogWrite("Domain  is: " + domain.Name);

            DateTime expirationDate = util.GetPasswordExpirationDate(Environment.UserName, domain.Name);

            // DateTime.MaxValue marks a password without an expiry date, which never yields a day
            // count.
            if (expirationDate != DateTime.MaxValue)
            {
                _LogWriter.LogWrite("Password expire date " + expirationDate.ToShortDateString());

                // TotalDays is truncated toward zero: 2.7 days left gives 2, 0.4 days past expiry
                // gives 0 and is reported as today, 1.6 days past gives -1.
                int diff = (int)(expirationDate - currentTime).TotalDays;

                if (diff > 0)
                    _LogWriter.LogWrite("Password will expire in " + diff + " days");
                else
                {
                    if (diff == 0)
                        _LogWriter.LogWrite("Password expire today ");
                    else
                        _LogWriter.LogWrite("Password has expired " + Math.Abs(diff) + " days ago");
                }

                // Counts inside the warning window are returned, including zero and negatives for
                // expired passwords; with days 7, a diff of 5 returns 5 and a diff of 20 returns
                // -9999.
                if (diff <= days)
                {
                    return diff;
                }

            }

            return -9999;
        }
        catch (Exception E)
        {
            _LogWriter.LogWrite(LogType.Error, "Get domain error: " + E.Message.Trim());
            return -9999;
        }
    }

    public DateTime GetPasswordExpirationDate(string userId, string domainOrMachineName)
    {
        using (DirectoryEntry userEntry = new DirectoryEntry("WinNT://" + domainOrMachineName + "/" + userId + ",user"))
        {
            return (DateTime)userEntry.InvokeGet("PasswordExpirationDate");
        }
    }

    /// <summary>
    /// Check Directory have Write and Read Permission
    /// </summary>
    public bool IsDirectoryWritable(string dirPath)
    {
        // Proves create, read and write access by creating an empty file, copying it into a second
        // file and deleting both; failure at any step returns false.
        try
        {
            string file1 = "utility1.test";
            string file2 = "utility2.test";

            string filePath1 = Path.Combine(dirPath, file1);
            string filePath2 = Path.Combine(dirPath, file2);

            try
            {

                // File.Create truncates an existing file of the same name, so a utility1.test
                // already in the folder is emptied and then deleted.
                using (File.Create(filePath1)) { };

                using (FileStream f = File.OpenRead(filePath1))
                using (FileStream w = File.OpenWrite(filePath2))
                f.CopyTo(w);
            }
            catch (Exception E)
            {
                _LogWriter.LogWrite("Error on isDirectoryWritable: " + E.Message);
                return false;
            }

            try
            {
                // If deletion fails the test files stay behind and the result is false even though
                // writing succeeded.
                File.Delete(filePath1);
                File.Delete(filePath2);
                return true;
            }
            catch (Exception E)
            {
                _LogWriter.LogWrite("Error on isDirectoryWritable: " + E.Message);
                return false;
            }
        }
        catch
        {
            _LogWriter.LogWrite(LogType.Error, "Directory " + dirPath + " not writable/readable");
            return false;
        }
    }

    public bool haveDirectoryReadPrmission(string path)
    {
        // Walks the explicit and inherited access rules with identities translated to account
        // names; the first rule with read or execute bits for an account or group the current
        // Windows identity belongs to decides, true when it allows and false when it denies.
        try {
            DirectoryInfo info = new DirectoryInfo(path);
            DirectorySecurity security = info.GetAccessControl();
            AuthorizationRuleCollection authorizationRuleCollection = security.GetAccessRules(true, true, typeof(NTAccount));
            WindowsIdentity Identity = WindowsIdentity.GetCurrent();
            WindowsPrincipal Principal = new WindowsPrincipal(Identity);
            foreach (AuthorizationRule rule in authorizationRuleCollection) {
                FileSystemAccessRule fsRule = rule as FileSystemAccessRule;
                if (fsRule == null)
                    continue;
                // Any single bit of ReadAndExecute is enough, so a rule granting only
                // ReadPermissions also counts.
                if ((fsRule.FileSystemRights & FileSystemRights.ReadAndExecute) > 0) {
                    NTAccount ntAccount = rule.IdentityReference as NTAccount;
                    // Rules whose identity cannot be translated to an account name are skipped.
                    if (ntAccount == null) {
                        continue;
                    }
                    if (Principal.IsInRole(ntAccount.Value)) {
                        return fsRule.AccessControlType == AccessControlType.Allow;
                    }
                }
            }
            return false;
        }
        catch (UnauthorizedAccessException) {
            // Only UnauthorizedAccessException becomes false; a missing path or other error
            // reaches the caller.
            return false;
        }
    }

    public bool haveFileReadPrmission(string name)
    {
        // Applies the same rule walk as haveDirectoryReadPrmission to a file's access rules.
        try {
            FileInfo info = new FileInfo(name);
            FileSecurity security = info.GetAccessControl();
            AuthorizationRuleCollection authorizationRuleCollection = security.GetAccessRules(true, true, typeof(NTAccount));
            WindowsIdentity Identity = WindowsIdentity.GetCurrent();
            WindowsPrincipal Principal = new WindowsPrincipal(Identity);
            foreach (AuthorizationRule rule in authorizationRuleCollection) {
                FileSystemAccessRule fsRule = rule as FileSystemAccessRule;
                if (fsRule == null)
                    continue;
                if ((fsRule.FileSystemRights & FileSystemRights.ReadAndExecute) > 0) {
                    NTAccount ntAccount = rule.IdentityReference as NTAccount;
                    if (ntAccount == null) {
                        continue;
                    }
                    if (Principal.IsInRole(ntAccount.Value)) {
                        return fsRule.AccessControlType == AccessControlType.Allow;
                    }
                }
            }
            return false;
        }
        catch (UnauthorizedAccessException) {
            return false;
        }
    }

    /// <summary>
    /// Copy one directory (the path) in another directory
    /// </summary>
    public void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
    {
        // Copies each directory's files before recursing into its subdirectories; an exception at
        // one level is logged and ends only that level, so the parent continues with its next
        // subdirectory.
        try
        {
            // Get the subdirectories for the specified directory.
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);

            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException(
                    "Source directory does not exist or could not be found: "
                    + sourceDirName);
            }

            // Subdirectories are listed before the destination is created, so a destination inside
            // the source is not in this list.
            DirectoryInfo[] dirs = dir.GetDirectories();
            // If the destination directory doesn't exist, create it.
            Directory.CreateDirectory(destDirName);

            // Get the files in the directory and copy them to the new location.
            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo file in files)
            {
                string temppath = Path.Combine(destDirName, file.Name);
                // With overwrite false an existing destination file throws IOException, which
                // stops this level's remaining files and subdirectories.
                file.CopyTo(temppath, false);
            }

            // If copying subdirectories, copy them and their contents to new location.
            if (copySubDirs)
            {
                foreach (DirectoryInfo subdir in dirs)
                {
                    string temppath = Path.Combine(destDirName, subdir.Name);
                    DirectoryCopy(subdir.FullName, temppath, copySubDirs);
                }
            }
        }
        catch (Exception E)
        {
            _LogWriter.LogWrite(LogType.Error, "Unable to copy directory " + sourceDirName + " to " + destDirName + ": " + E.Message);
            return;
        }
    }

    /// <summary>
    /// copy all file but not recursion on directory
    /// </summary>
    public void FolderCopy(string sourceFolder, string destinationFolder)
    {
        // Copies only the top-level files of sourceFolder, creating destinationFolder when
        // missing.
        try
        {
            DirectoryInfo source = new DirectoryInfo(sourceFolder);

            // A missing source is only logged; GetFiles then throws and the outer catch ends the
            // copy.
            if (!source.Exists)
            {
                _LogWriter.LogWrite(LogType.Error, "Start Menu folder does not exist");
            }

            DirectoryInfo destination;
            if (!Directory.Exists(destinationFolder))
            {
                destination = Directory.CreateDirectory(destinationFolder);
            }
            else
            {
                destination = new DirectoryInfo(destinationFolder);
            }


            FileInfo[] files = source.GetFiles();
            foreach (FileInfo f in files)
            {
                try
                {
                    var temppath = Path.Combine(destinationFolder, f.Name);
                    // An existing target raises IOException, which the per-file handler does not
                    // catch, so the outer handler ends the loop; only UnauthorizedAccessException
                    // skips a single file.
                    f.CopyTo(temppath, false);

                    var checkFile = new FileInfo(temppath);
                }
                catch (UnauthorizedAccessException E)
                {
                    _LogWriter.LogWrite(LogType.Error, "copy file: " + f.Name + " : " + E.Message);
                }
            }
        }

        catch (Exception E)
        {
            _LogWriter.LogWrite(LogType.Error, "Unable to copy Start Menu folder: " + E.Message);
            return;
        }
    }

    public void CopyFilesRecursively_2(DirectoryInfo source, DirectoryInfo target, bool debug)
    {
        // Recurses through CopyFilesRecursively, so subdirectories get its read-permission check
        // while files at this top level are copied without one.
        try
        {
            foreach (DirectoryInfo dir in source.GetDirectories())
                CopyFilesRecursively(dir, target.CreateSubdirectory(dir.Name));

            foreach (FileInfo file in source.GetFiles())
            {
                try
                {
                    // No overwrite: an existing file raises IOException, which ends the remaining
                    // files through the outer catch.
                    file.CopyTo(Path.Combine(target.FullName, file.Name));
                }
                catch (UnauthorizedAccessException E)
                {
                    _LogWriter.LogWrite(LogType.Error, "Unable to copy file " + file.Name + ": " + E.Message);
                }
            }
        }
        catch (Exception E)
        {
            _LogWriter.LogWrite(LogType.Error, "Unable to copy directory " + source.Name + " to " + target.Name + ": " + E.Message);
        }
    }

    public void CopyFilesRecursively(DirectoryInfo source, DirectoryInfo target) 
    {
        // Subdirectories come first, each entered only when haveDirectoryReadPrmission grants read
        // access; CreateSubdirectory returns the existing folder when it is already there.
        try
        {
            foreach (DirectoryInfo dir in source.GetDirectories())
            {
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
                        // Opening the source first makes an unreadable file fail here;
                        // File.OpenRead shares the file for reading, so CopyTo can still read it
                        // while this stream stays open.
                        using (File.OpenRead(file.FullName))
                        {
                            file.CopyTo(Path.Combine(target.FullName, file.Name));

                            // The destination's existence is checked after the copy and logged as
                            // copied or missing.
                            if (!File.Exists(Path.Combine(target.FullName, file.Name)))
                            {
                                _LogWriter.LogWrite(LogType.Error, "file not copied " + file.Name);
                            }
                            else _LogWriter.LogWrite("copy startmenu item " + file.Name);
                        }
                    }
                }
                catch (UnauthorizedAccessException E)
                {
                    _LogWriter.LogWrite(LogType.Error, "copy file " + file.Name + ": " + E.Message);
                }
            }
        }
        catch (Exception E)
        {
            _LogWriter.LogWrite(LogType.Error, "Unable to copy directory " + source.Name + " to " + target.Name + ": " + E.Message);
        }
    }

    /// <summary>
    /// check read permission for user in "folderPath"
    /// </summary>
    public bool CheckFolderReadPermissions(string folderPath, bool debug)
    {
        try
        {
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            string userName = identity.Name;

            DirectoryInfo folder = new DirectoryInfo(folderPath);
            DirectorySecurity folderAccess = folder.GetAccessControl(AccessControlSections.All);
            AuthorizationRuleCollection accessRules = folderAccess.GetAccessRules(true, true, typeof(NTAccount));
            
            foreach (AuthorizationRule rule in accessRules)
            {
                if (rule.IdentityReference.Value.Equals(userName, StringComparison.CurrentCultureIgnoreCase))
                {
                    // A ReadAndExecute bit in such a rule decides, true when it allows; every
                    // exception, a missing folder included, logs and returns false.
                    if ((((System.Security.AccessControl.FileSystemAccessRule)rule).FileSystemRights & FileSystemRights.ReadAndExecute) > 0)
                        return ((System.Security.AccessControl.FileSystemAccessRule)rule).AccessControlType == AccessControlType.Allow;
                }
            }
            return false;

        }
        catch
        {
            _LogWriter.LogWrite(LogType.Error, "Check folder permission: " + folderPath);
            return false;
        }
    }

    public void DeleteFilesRecursively(string path)
    {
        // Descends depth-first so the deepest directories go before their parents, then deletes
        // path with any remaining files.
        try
        {
    
            foreach (string dir in Directory.GetDirectories(path))
            {
                DeleteFilesRecursively(dir);
            }

            try
            {
                // An IOException or UnauthorizedAccessException is logged, as is any other failure
                // in the outer handler.
                Directory.Delete(path, true);
            }
            catch (IOException ioe)
            {
                _LogWriter.LogWrite(LogType.Error, "IO exception delete path " + path + " :" + ioe.ToString());
            }
            catch (UnauthorizedAccessException ioe)
            {
                _LogWriter.LogWrite(LogType.Error, "Unauthorized exception delete path " + path + " :" + ioe.ToString());
            }
        }
        catch (Exception ex)
        {
            _LogWriter.LogWrite(LogType.Error, "exception delete path " + path + " :" + ex.ToString());
        }

        try
        {
            // A directory still present after all attempts is only logged as an error; nothing
            // tells the caller.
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

    public void DeleteFolder(string path, bool debug)
    {
        // Deletes the path in two passes, each retrying once on IOException or
        // UnauthorizedAccessException; an exception from a retry is not caught here and reaches
        // the caller.
        try
        {
            Directory.Delete(path, true);
        }
        catch (IOException ioe)
        {
            Directory.Delete(path, true);
            
            _LogWriter.LogWrite(LogType.Error, "delete path " + path + " :" + ioe.ToString());
        }
        catch (UnauthorizedAccessException ioe)
        {
            Directory.Delete(path, true);
            
            _LogWriter.LogWrite(LogType.Error, "delete path " + path + " :" + ioe.ToString());
        }

        try
        {
            // After a successful first pass the directory is gone, so this pass deletes only when
            // the directory still exists.
            DirectoryInfo info = new DirectoryInfo(path);
            if (info.Exists) info.Delete(true);
        }
        catch (IOException ioe)
        {
            Directory.Delete(path, true);

            _LogWriter.LogWrite(LogType.Error, "delete path " + path + " :" + ioe.ToString());
        }
        catch (UnauthorizedAccessException ioe)
        {
            Directory.Delete(path, true);

            _LogWriter.LogWrite(LogType.Error, "delete path " + path + " :" + ioe.ToString());
        }
    }
    #endregion

    // --------------------------------------------

    #region Managing values

    /// <summary>
    /// Converted String to int and do some controls
    /// </summary>
    public int ToInt(string value)
    {
        // Values above 10000 become 10000; non-numeric, empty or out-of-range text gives 100;
        // negatives pass unchanged and null gives 0, as Convert.ToInt32 maps a null string to
        // zero. "25000" gives 10000, "abc" gives 100.
        try
        {
            int x = System.Convert.ToInt32(value);

            if (x > 10000)
            {
                _LogWriter.LogWrite(LogType.Error, "Logs history value highly, changed to 10000");
                return 10000;
            }
            else
            {
                return x;
            }
        }
        catch
        {
            _LogWriter.LogWrite(LogType.Error, "Logs history value not valid, changed to 100");
            return 100;
        }
    } 

    /// <summary>
    /// Converted String to bool and do some controls
    /// </summary>
    public bool ToBoolean(string value)
    {
        // Empty, whitespace or null input is false without a log entry.
        if (string.IsNullOrWhiteSpace(value))
        {
            return false;
        }

        // Matching uses the trimmed, lower-cased text, so " YES " is true and "F" is false; any
        // other text logs a mismatch and gives false.
        switch (value.Trim().ToLower())
        {
            case "true":
            case "yes":
            case "t":
            case "1":
                return true;

            case "false":
            case "no":
            case "f":
            case "0":
                return false;
        }

        _LogWriter.LogWrite(LogType.Error, "Read from CFG file Error: bool value mismatch for " + value);
        return false;
    }

    public bool ToBoolean(string value, string section)
    {
        // Same parsing as the single-argument overload; section only names the configuration
        // section in the error message.
        if (string.IsNullOrWhiteSpace(value))
        {
            return false;
        }

        switch (value.Trim().ToLower())
        {
            case "true":
            case "yes":
            case "t":
            case "1":
                return true;

            case "false":
            case "no":
            case "f":
            case "0":
                return false;
        }

        _LogWriter.LogWrite(LogType.Error, "Read from CFG file Error: bool value mismatch for '" + value + "' in section: " + section);
        return false;
    }

    /// <summary>
    /// Check if don't exist path and create it
    /// </summary>
    public bool CreateIfMissing(string path)
    {
        // Returns true whether the directory existed or was just created; only IOException gives
        // false, so access or argument errors reach the caller.
        try
        {
            if (!Directory.Exists(path))
            {
                DirectoryInfo di = Directory.CreateDirectory(path);
                return true;
            }
            else
                return true;
        }
        catch (IOException ioex)
        {
            return false;
        }
    }


    #endregion

    // --------------------------------------------

    #region Events history

    public void WriteEventLog(string msg, EventLogEntryType et, int id)
    {
        // The source is the product name plus _Service, e.g. "App_Service".
        string eLogSource = _productNameString + "_Service";        

        try
        {
            // Checking or creating a source needs rights to the event log registry; when either
            // throws, the method returns without writing the entry.
            bool exist = EventLog.SourceExists(eLogSource);
            if (!exist)
            {
                EventLog.CreateEventSource(eLogSource, "Application");
            }
        }
        catch (Exception)
        {
            eLogSource = "Application";
            return;
        }

        

        using (EventLog eLog = new EventLog("Application"))
        {
            eLog.Source = eLogSource;
            // Written to the Application log with the given type and event id and category 1.
            eLog.WriteEntry(msg, et, id, 1);
        }
    }

    #endregion

    // --------------------------------------------

    #region MiscFunctions

    // Service part
    public bool checkProcessRunning(string p)
    {
        // GetProcessesByName takes the name without the .exe extension and looks at every session
        // on the local machine; one instance is enough for true.
        Process[] pname = Process.GetProcessesByName(p);
        if (pname.Length == 0)
            return false;
        else
            return true;
    }

    // CFG part
    public bool createFileIfNotExist(string fullPath)
    {
        try
        {
            // Appending leaves an existing file's contents untouched and a missing file is created
            // empty; the writer closes at once, so only existence changes.
            StreamWriter sw = (File.Exists(fullPath)) ? File.AppendText(fullPath) : File.CreateText(fullPath);
            sw.Dispose();

            if (File.Exists(fullPath)) return true;
            else return false;
        }
        catch (Exception E)
        {
            _LogWriter.LogWrite(LogType.Error, "on create CFG file: " + E.Message);
            return false;
        }
    } 
    #endregion

    // --------------------------------------------

    #region ReplaceEnvVariable

    public string replaceEnvVariableFull(string s)
    {
        try
        {
            string result = s;
            // A token is a run of letters, digits and parentheses between percent signs, so
            // %ProgramFiles(x86)% is one token while a name with an underscore is not matched.
            Regex rgx = new Regex("%[A-Za-z0-9\\(\\)]*%");
            
            // Matches come from the original string and each replaces every occurrence of its text
            // ignoring case, so a repeated token is already gone when its second match is reached.
            MatchCollection matches = rgx.Matches(s);

            foreach (Match match in matches)
            {
                _LogWriter.LogWrite("ReplaceEnvVariable: variable '" + match.Value + "' found in the source code at position " + match.Index);
                

                try
                {
                    _LogWriter.LogWrite("ReplaceEnvVariable: variable: " + match.Value.TrimStart('%').TrimEnd('%'));

                    result = Regex.Replace(result, Regex.Escape(match.Value), Environment.GetEnvironmentVariable(match.Value.TrimStart('%').TrimEnd('%')), RegexOptions.IgnoreCase);
                    continue;
                }
                catch
                {
                    _LogWriter.LogWrite("ReplaceEnvVariable: value not found: " + match.Value);
                }

                try
                {
                    // Second chance through getPropertyValue for attributes of the process's user
                    // such as %mail%; if that also gives null the token stays as written and is
                    // logged.
                    result = Regex.Replace(result, Regex.Escape(match.Value), getPropertyValue(match.Value.TrimStart('%').TrimEnd('%')), RegexOptions.IgnoreCase);
                }
                catch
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

    public string replaceEnvUserVariableFull(string s, string sid, string sessionId)
    {
        // Expands for a given user rather than the process: %VAR% tokens come from that user's
        // hive by SID and session, then [ADAttribute:name] and [UserParentOU:n] tokens from that
        // user's directory object.
        try
        {
            string result = s;

            // Step 1 — Expand %VAR% tokens from the user's environment
            Regex rgx = new Regex("%[A-Za-z0-9\\(\\)]*%");
            MatchCollection matches = rgx.Matches(result);

            foreach (Match match in matches)
            {
                try
                {
                    _LogWriter.LogWrite("ReplaceEnvVariable: variable: " + match.Value.TrimStart('%').TrimEnd('%'));
                    // GetUserEnvironmentValue returns an empty string, never null, for a missing
                    // variable, so the token is removed here and the fallback below runs only if
                    // this call throws.
                    result = Regex.Replace(result, Regex.Escape(match.Value), GetUserEnvironmentValue(sid, match.Value.TrimStart('%').TrimEnd('%'), sessionId), RegexOptions.IgnoreCase);
                    continue;
                }
                catch
                {
                    _LogWriter.LogWrite("ReplaceEnvVariable: value not found: " + match.Value);
                }

                try
                {
                    // The fallback finds the user through getPropertyValue by
                    // Environment.UserName, the process's user, not by sid.
                    result = Regex.Replace(result, Regex.Escape(match.Value), getPropertyValue(match.Value.TrimStart('%').TrimEnd('%')), RegexOptions.IgnoreCase);
                }
                catch
                {
                    _LogWriter.LogWrite("ReplaceEnvVariable: attribute not found: " + match.Value);
                }
            }

            // Step 2 — Expand dynamic AD tokens: [ADAttribute:...] and [UserParentOU:x]
            Regex rgxDynamic = new Regex(@"\[(ADAttribute|UserParentOU):([^\]]+)\]", RegexOptions.IgnoreCase);
            // Group 1 holds the token kind and group 2 the text up to the closing bracket:
            // [ADAttribute:department] gives "ADAttribute" and "department"; kind is matched
            // ignoring case.
            MatchCollection dynMatches = rgxDynamic.Matches(result);

            if (dynMatches.Count > 0)
            {
                _LogWriter.LogWrite(string.Format("Found {0} Citrix WEM dynamic tokens. Resolving via Active Directory...", dynMatches.Count));

                foreach (Match dynMatch in dynMatches)
                {
                    string tokenType = dynMatch.Groups[1].Value.ToLower();
                    string tokenArg = dynMatch.Groups[2].Value.Trim();
                    string resolvedValue = "";

                    if (tokenType == "adattribute")
                    {
                        resolvedValue = GetADAttributeBySid(sid, tokenArg);
                    }
                    else if (tokenType == "userparentou")
                    {
                        int level;
                        // A non-integer level leaves the value empty, so the token is removed from
                        // the string.
                        if (int.TryParse(tokenArg, out level))
                        {
                            resolvedValue = GetUserParentOUBySid(sid, level);
                        }
                    }

                    _LogWriter.LogWrite("Dynamic Token " + dynMatch.Value + " expanded to -> '" + resolvedValue + "'");
                    // string.Replace swaps every occurrence of the exact, case-sensitive matched
                    // text at once.
                    result = result.Replace(dynMatch.Value, resolvedValue);
                }
            }

            return result;
        }
        catch (Exception ex)
        {
            _LogWriter.LogWrite(LogType.Error, "ReplaceEnvVariable general failure: " + ex.ToString());
            return s;
        }
    }

    public string GetUserEnvironmentValue(string sid, string variableName, string userSessionId)
    {
        _LogWriter.LogWrite("Searching var: " + variableName + " of userSid " + sid);

        bool find = false;
        string variableValue = "";

        // Three keys of the user's hive are read in turn: the session subkey, Shell Folders, then
        // the volatile root; each value found overwrites the previous, so the volatile root wins
        // over Shell Folders, which wins over the session subkey.
        RegistryKey rKey = Registry.Users.OpenSubKey(sid + "\\Volatile Environment");
        RegistryKey rKeyUserSession = Registry.Users.OpenSubKey(sid + "\\Volatile Environment\\" + userSessionId);
        RegistryKey rKeyUserSessionShell = Registry.Users.OpenSubKey(sid + "\\Software\\Microsoft\\Windows\\CurrentVersion\\Explorer\\Shell Folders");
        if (rKeyUserSession != null)
        {
            Object o = rKeyUserSession.GetValue(variableName);
            if (o != null)
            {
                find = true;
                variableValue = o.ToString();

                _LogWriter.LogWrite("Found Environment variable '" + variableName + "' on Volatile Environment \\ User Session Id -> " + o.ToString());
            }
        }

        if (rKeyUserSessionShell != null)
        {
            Object o = rKeyUserSessionShell.GetValue(variableName);
            if (o != null)
            {
                find = true;
                variableValue = o.ToString();

                _LogWriter.LogWrite("Found Environment variable '" + variableName + "' on Shell Folders -> " + o.ToString());
            }
        }

        if (rKey != null)
        {            
            Object o = rKey.GetValue(variableName);
            if (o != null)
            {
                find = true;
                variableValue = o.ToString();

                _LogWriter.LogWrite("Found Environment variable '" + variableName + "' on Volatile Environment -> " + o.ToString());
            }
        }

        if (rKey != null) rKey.Close();
        if (rKeyUserSession != null) rKeyUserSession.Close();
        if (rKeyUserSessionShell != null) rKeyUserSessionShell.Close();

        // A value missing everywhere or made only of whitespace comes back as an empty string.
        return (find && (variableValue.Trim() != "")) ? variableValue : "";
    }

    private string GetADAttributeBySid(string sid, string attributeName)
    {
        // Finds the domain user by SID and reads the named attribute from the underlying
        // DirectoryEntry; an unknown SID, an absent attribute or any error gives an empty string.
        try
        {
            using (PrincipalContext context = new PrincipalContext(ContextType.Domain))
            {
                using (UserPrincipal user = UserPrincipal.FindByIdentity(context, IdentityType.Sid, sid))
                {
                    var de = user?.GetUnderlyingObject() as DirectoryEntry;
                    if (de != null)
                    {
                        if (de.Properties.Contains(attributeName) && de.Properties[attributeName].Value != null)
                        {
                            return de.Properties[attributeName].Value.ToString();
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            _LogWriter.LogWrite(LogType.Error, "Error retrieving AD Attribute '" + attributeName + "' for SID " + sid + ": " + ex.Message);
        }
        return "";
    }

    private string GetUserParentOUBySid(string sid, int level)
    {
        try
        {
            using (PrincipalContext context = new PrincipalContext(ContextType.Domain))
            {
                using (UserPrincipal user = UserPrincipal.FindByIdentity(context, IdentityType.Sid, sid))
                {
                    var de = user?.GetUnderlyingObject() as DirectoryEntry;
                    if (de != null)
                    {
                        string dn = de.Properties["distinguishedName"].Value?.ToString();
                        if (!string.IsNullOrEmpty(dn))
                        {
                            // Extract OU components from distinguishedName path. Example: CN=UserName,OU=Subfolder,OU=ParentFolder,DC=domain,DC=local
                            List<string> ouComponents = new List<string>();
                            // The DN is split on commas and the OU= parts kept nearest first: for
                            // CN=u,OU=Team,OU=Dept,DC=ex,DC=com level 0 gives Team, level 1 gives
                            // Dept, level 2 or a negative level gives an empty string.
                            string[] components = dn.Split(',');
                            foreach (string comp in components)
                            {
                                if (comp.Trim().StartsWith("OU=", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    // Only the text after the first equals sign is kept as the OU
                                    // name.
                                    ouComponents.Add(comp.Split('=')[1]);
                                }
                            }

                            if (level >= 0 && level < ouComponents.Count)
                            {
                                return ouComponents[level];
                            }
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            _LogWriter.LogWrite(LogType.Error, string.Format("Error retrieving OU Level {0} for SID {1}: {2}", level, sid, ex.Message));
        }
        return "";
    }

    #endregion

    // --------------------------------------------

    #region Users
    private DirectorySearcher BuildUserSearcher(DirectoryEntry de)
    {
        // Searches the subtree below de by default, and each SearchResult carries only the
        // attributes listed here plus the ADsPath that results always include.
        DirectorySearcher ds = null;
        ds = new DirectorySearcher(de);

        ds.PropertiesToLoad.Add("name");
        ds.PropertiesToLoad.Add("mail");
        ds.PropertiesToLoad.Add("givenname");
        ds.PropertiesToLoad.Add("sn");
        ds.PropertiesToLoad.Add("userPrincipalName");
        ds.PropertiesToLoad.Add("distinguishedName");
        ds.PropertiesToLoad.Add("cn");
        ds.PropertiesToLoad.Add("title");
        ds.PropertiesToLoad.Add("company");
        ds.PropertiesToLoad.Add("st");
        ds.PropertiesToLoad.Add("co");
        ds.PropertiesToLoad.Add("postalCode");
        ds.PropertiesToLoad.Add("telephoneNumber");

        return ds;
    }

    private string GetCurrentDomainPath()
    {
        DirectoryEntry de = new DirectoryEntry("LDAP://RootDSE");
        return "LDAP://" + de.Properties["defaultNamingContext"][0].ToString();
    }

    private static string EscapeLdapFilterValue(string value)
    {
        if (value == null) return null;
        // Backslash is escaped first so the backslashes added later are not escaped again: "a*(b)"
        // becomes "a\2a\28b\29"; null stays null.
        return value.Replace("\\", "\\5c").Replace("*", "\\2a").Replace("(", "\\28").Replace(")", "\\29").Replace("\0", "\\00");
    }

    public string GetProperty(SearchResult searchResult, string PropertyName)
    {
        // Returns the attribute's first value as text, or an empty string when the result lacks
        // it.
        if (searchResult.Properties.Contains(PropertyName))
        {
            return searchResult.Properties[PropertyName][0].ToString();
        }
        else
        {
            return string.Empty;
        }
    }

    private string getPropertyValue(string property)
    {       
        SearchResultCollection userCollection;
        DirectorySearcher ds = null;
        DirectoryEntry de = new DirectoryEntry(GetCurrentDomainPath());
        string login = null;

        ds = BuildUserSearcher(de);
        // The account name of the process's user matches that one account only.
        ds.Filter = "(&(objectCategory=User)(objectClass=person)(sAMAccountName=" + EscapeLdapFilterValue(Environment.UserName) + "))";
        userCollection = ds.FindAll();
        foreach (SearchResult users in userCollection)
        {
            try
            {
                // Every branch returns, so only the first search result is used; a property
                // outside this list returns null, as does a search with no results.
                switch (property)
                {
                    case "cn":
                        return GetProperty(users, "cn");
                    case "givenName":
                        return GetProperty(users, "givenName");
                    case "sn":
                        return GetProperty(users, "sn");
                    case "title":
                        return GetProperty(users, "title");
                    case "company":
                        return GetProperty(users, "company");
                    case "st":
                        return GetProperty(users, "st");
                    case "co":
                        return GetProperty(users, "co");
                    case "postalCode":
                        return GetProperty(users, "postalCode");
                    case "telephoneNumber":
                        return GetProperty(users, "telephoneNumber");
                    case "mail":
                        return GetProperty(users, "mail");
                    default:
                        return null;
                }
            }
            catch 
            {
            }
        }

        return null;
    }
    #endregion

    // --------------------------------------------

    #region OtherProcedures

    /// <summary>
    /// path where host install
    /// </summary>
    private string getProgramFilePath()
    {
        try
        {
            // Reads InstallDir under HKEY_LOCAL_MACHINE\Software\ plus the product name and
            // returns it only when it names an existing directory; every other case logs and
            // returns null.
            RegistryKey sk = Registry.LocalMachine.OpenSubKey(@"Software\" + _productNameString);

            if (sk != null)
            {
                Object o = sk.GetValue("InstallDir");
                if (o != null)
                {
                    if (Directory.Exists(o.ToString()))
                    {
                        return o.ToString();
                    }
                    else
                    {
                        _LogWriter.LogWrite(LogType.Error, "Install directory not exist: " + o + "");
                        return null;
                    }
                }
                else
                {
                    _LogWriter.LogWrite(LogType.Error, "Install directory not set in registry value: " + sk.Name);
                    return null;
                }
            }
            else
            {
                _LogWriter.LogWrite(LogType.Error, "Install directory not set in registry key " + @"Software\" + _productNameString);
                return null;
            }
        }
        catch (Exception ex)
        {
            _LogWriter.LogWrite(LogType.Error, "Unable to read registry key for install directory path: " + ex.Message);
            return null;
        }
    }

    private string getShareFilePath()
    {
        try
        {
            // Same lookup as getProgramFilePath, for the SharePath value.
            RegistryKey sk = Registry.LocalMachine.OpenSubKey(@"Software\" + _productNameString);

            if (sk != null)
            {
                Object o = sk.GetValue("SharePath");
                if (o != null)
                {
                    if (Directory.Exists(o.ToString()))
                    {
                        return o.ToString();
                    }
                    else
                    {
                        _LogWriter.LogWrite(LogType.Error, "Share path not exist: " + o + "");
                        return null;
                    }
                }
                else
                {
                    _LogWriter.LogWrite(LogType.Error, "Share path not set in registry value: " + sk.Name);
                    return null;
                }
            }
            else
            {
                _LogWriter.LogWrite(LogType.Error, "Share path not set in registry key " + @"Software\" + _productNameString);
                return null;
            }
        }
        catch (Exception ex)
        {
            _LogWriter.LogWrite(LogType.Error, "Unable to read registry key for share path : " + ex.Message);
            return null;
        }
    }

    public bool getBoolXML(XmlNode xn, string property)
    {
        bool outValue = false;
        try
        {
            // xn[property] is the first child element with that name; when absent the null
            // dereference lands in the catch, which logs and returns false.
            outValue = ToBoolean(xn[property].InnerText.Trim());
            return outValue;
        }
        catch
        {
            _LogWriter.LogWrite(LogType.Error, "Unable to get statemet for bool in property: " + property);
            return outValue;
        }
    }

    public string getStringXML(XmlNode xn, string property)
    {
        string outValue = "";
        try
        {
            // A missing child element gives an empty string after logging.
            outValue = xn[property].InnerText.Trim();
            return outValue;
        }
        catch
        {
            _LogWriter.LogWrite(LogType.Error, "Unable to get statemet for string in property: " + property);
            return outValue;
        }
    }

    public string replaceCurrentUser(string key, string userSID)
    {
        try
        {
            string returnValue = key;

            string search = "HKEY_CURRENT_USER";

            // Only keys starting with the literal HKEY_CURRENT_USER are rewritten:
            // HKEY_CURRENT_USER\Software\X with SID S becomes HKEY_USERS\S\Software\X; any other
            // key, HKCU\... included, returns null.
            if (key.StartsWith(search))
            {
                returnValue = @"HKEY_USERS\" + userSID + key.Substring(search.Length, key.Length - search.Length);
                return returnValue;
            }
            else
            {
                return null;
            }

            
        }
        catch (Exception ex)
        {
            _LogWriter.LogWrite(LogType.Error, "ReplaceEnvVariable: string: " + ex.ToString());
            return null;
        }
    }

    /// <summary>
    /// if not exist path, create it.
    /// </summary>
    public bool checkAndCreatePath(string path)
    {
        try
        {
            // Returns true when the directory exists or was created; IOException is logged and
            // gives false, while other exceptions such as access denied reach the caller.
            if (!Directory.Exists(path))
            {
                DirectoryInfo di = Directory.CreateDirectory(path);
                return true;
            }
            if (!Directory.Exists(path))
            {
                _LogWriter.LogWrite("Unable to create '" + path + "'");
                return false;
            }
            else
                return true;
        }
        catch (IOException ioex)
        {
            _LogWriter.LogWrite(LogType.Error, "Error creating '" + path + "' : " + ioex.Message);
            return false;
        }
    }

    /// <summary>
    /// Read the date the user's password was last set
    /// </summary>
    public DateTime GetPasswordLastSet(string userId, string domainOrMachineName)
    {
        // An entry with no path binds to the default domain of the current logon, and the search
        // covers its whole subtree by account name.
        DirectoryEntry entry = new DirectoryEntry();

        DirectorySearcher mySearcher = new DirectorySearcher(entry);
        mySearcher.Filter = "(&((&(objectCategory=Person)(objectClass=User)))(samaccountname=" + EscapeLdapFilterValue(userId) + "))";
        mySearcher.SearchScope = SearchScope.Subtree;

        SearchResult result = mySearcher.FindOne();
        // FindOne returns null when no account matches, which gives the default date.
        if (result != null && result.GetDirectoryEntry().Properties["samaccountname"].Value != null)
        {
            // pwdLastSet counts 100-nanosecond intervals in FILETIME form and is read as UTC; a
            // stored zero converts to the FILETIME epoch instead of failing.
            Int64 pwdLastSet = (Int64)result.Properties["pwdLastSet"][0];

            return DateTime.FromFileTimeUtc(pwdLastSet);
        }
        return default(DateTime);
    }

    public bool ChangePassword(string domain, string userName, string oldPassword, string newPassword)
    {
        try
        {
            // Changing, unlike a reset, needs the current password; a user not found leaves user
            // null, and that exception, like a rejected password, is caught and gives false.
            using (PrincipalContext AD_context = new PrincipalContext(ContextType.Domain, domain))
            {
                using (UserPrincipal user = UserPrincipal.FindByIdentity(AD_context, IdentityType.SamAccountName, userName))
                {
                    user.ChangePassword(oldPassword, newPassword);
                }
            }
            return true;
        }
        catch (Exception e)
        {
            _LogWriter.LogWrite(LogType.Error, "Error changing password fro user " + userName);
            return false;
        }
    }
#endregion
}
