/*
 * Win32 helpers for drive letters and network paths: disconnecting mapped drives, reading a
 * drive's remote target through WNetGetConnection, comparing UNC paths, spotting %VAR% patterns
 * and truncating strings. Each method stands alone and keeps no state between calls; the enums and
 * the NETRESOURCE struct give the managed layout for the Mpr.dll signatures.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

public static class UtilityBase
{
    /// <summary>
    /// The fields keep the order of the Win32 NETRESOURCE structure, which is what lets the struct
    /// be passed by reference to WNetAddConnection2.
    /// </summary>
    private struct NETRESOURCE
    {
        public ResourceScope oResourceScope;
        public ResourceType oResourceType;
        public ResourceDisplayType oDisplayType;
        public ResourceUsage oResourceUsage;
        public String sLocalName;
        public String sRemoteName;
        public String sComments;
        public String sProvider;
    };

    /// <summary>
    /// Members after the first count up, so CONNECTED is 1, GLOBALNET 2, REMEMBERED 3, RECENT 4 and
    /// CONTEXT 5.
    /// </summary>
    private enum ResourceScope
    {
        RESOURCE_CONNECTED = 1,
        RESOURCE_GLOBALNET,
        RESOURCE_REMEMBERED,
        RESOURCE_RECENT,
        RESOURCE_CONTEXT
    };

    private enum ResourceType
    {
        RESOURCETYPE_ANY = 0,
        RESOURCETYPE_DISK = 1,
        RESOURCETYPE_PRINT = 2,
        RESOURCETYPE_RESERVED = 3,
    };

    private enum ResourceDisplayType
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
    };

    private enum ResourceUsage
    {
        RESOURCEUSAGE_CONNECTABLE = 0x00000001,
        RESOURCEUSAGE_CONTAINER = 0x00000002,
        RESOURCEUSAGE_NOLOCALDEVICE = 0x00000004,
        RESOURCEUSAGE_SIBLING = 0x00000008,
        RESOURCEUSAGE_ATTACHED = 0x00000010,
    };


    //Use this to find a share that is a mapped drive
    [DllImport("Mpr.dll", CharSet = CharSet.Unicode)]
    private static extern UInt32 WNetGetConnection(
         [MarshalAs(UnmanagedType.LPTStr)] String lpLocalName,
         [MarshalAs(UnmanagedType.LPTStr)] StringBuilder lpRemoteName,
         ref Int32 lpnLength);

    [DllImport("Mpr.dll")]
    private static extern Int32 WNetAddConnection2(ref NETRESOURCE oNetworkResource,
    String sPassword, String sUserName, Int32 iFlags);

    //This function is responsible for disconnecting a mapped network drive
    [DllImport("Mpr.dll")]
    private static extern Int32 WNetCancelConnection2(String sLocalName, UInt32 iFlags, Int32 iForce);

    [System.Runtime.InteropServices.DllImport("Kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    public static extern bool DefineDosDevice(int flags, string devname, string path);

    [System.Runtime.InteropServices.DllImport("Kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    static extern int QueryDosDevice(string devname, System.Text.StringBuilder buffer, int bufSize);

    /// <summary>
    /// Takes a bare drive letter such as "Z" and returns the WNetCancelConnection2 result, 0 on
    /// success, or 2 when the drive is not a network drive.
    /// </summary>
    public static int DisconnectNetworkDrive(String sDriveLetter, Boolean bForceDisconnect)
    {
        try
        {
            // Removes the remembered mapping under HKCU\Network first; the false argument means a
            // missing key does not throw, and any other error is swallowed.
            Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(@"Network\" + sDriveLetter, false);
        }
        catch (Exception)
        {
            // Drive letter does not exist, do nothing
        }
        
        DriveInfo diTest = new DriveInfo(sDriveLetter);
        // The forced and the normal paths differ only in the last argument, 1 or 0, passed to
        // WNetCancelConnection2.
        if (diTest.DriveType == DriveType.Network)
        {
            //Now Disconnect
            if (bForceDisconnect)
            {
                return WNetCancelConnection2(sDriveLetter + ":", 0, 1);
            }
            else
            {
                return WNetCancelConnection2(sDriveLetter + ":", 0, 0);
            }
        }
        else
        {
            return 2; //invalid drive
        }
    }

    /// <summary>
    /// True when any %...% pair holds only letters, digits and parentheses, e.g. "%APPDATA%\x" or
    /// "%ProgramFiles(x86)%"; because the middle may be empty, "%%" also matches.
    /// </summary>
    public static bool HasEnvironmentVariable(this string path)
    {
        Regex rx = new Regex(@"%[A-Za-z0-9\(\)]*%");

        Match m = rx.Match(path);

        if (m.Success)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Returns true when the drive has no network mapping or when the mapping's server name equals
    /// this machine's name; the input needs at least two characters, as only "Z:" is kept from
    /// "Z:\folder".
    /// </summary>
    public static Boolean IsLocalDrive(String driveName)
    {
        Boolean return_value = true;

        // The only part we need is the drive letter, so remove any paths after it
        driveName = driveName.Substring(0, 2);

        Int32 capacity = 256;
        StringBuilder sb = new StringBuilder(capacity);

        uint result = WNetGetConnection(driveName, sb, ref capacity);

        // The return code of WNetGetConnection is not checked; an empty buffer is what marks an
        // unmapped drive here.
        if (sb.Length > 0)
        {
            String rem = sb.ToString();
            String[] sp = rem.Split('\\');

            // Splitting "\\HOST\share" on backslashes gives "", "", "HOST", "share", so index 2
            // holds the server name, compared case-sensitively.
            if (System.Environment.MachineName == sp[2])
                return_value = true;
            else
                return_value = false;
        }

        return return_value;
    }

    /// <summary>
    /// Null or empty input comes back unchanged; for example "abcdef".Truncate(3) gives "abc" and
    /// "ab".Truncate(3) gives "ab".
    /// </summary>
    public static String Truncate(this String variable, Int32 Length)
    {
        if (String.IsNullOrEmpty(variable)) return variable;

        return variable.Length <= Length ? variable : variable.Substring(0, Length);
    }

    /// <summary>
    /// Return the remote path attached to a mapped network drive.
    /// </summary>
    /// <param name="sDriveLetter"></param>
    /// <returns></returns>
    public static string GetMappedTarget(string sDriveLetter)
    {
        try
        {
            int capacity = 512;
            var sb = new StringBuilder(capacity);
            // Takes a bare letter and appends the colon; any non-zero result, an empty target or
            // an exception gives null.
            uint err = WNetGetConnection(sDriveLetter + ":", sb, ref capacity);
            if (err != 0)
            {
                return null;
            }

            var target = sb.ToString().Trim();
            return target.Length == 0 ? null : target;
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Same UNC path, ignoring any trailing backslash.
    /// </summary>
    /// <param name="first"></param>
    /// <param name="second"></param>
    /// <returns></returns>
    public static bool SameNetworkPath(string first, string second)
    {
        // Null on either side gives false, even when both are null; for example "\\srv\share\" and
        // "\\SRV\share" compare equal.
        if (first == null || second == null) return false;
        return string.Equals(
            first.TrimEnd('\\'), second.TrimEnd('\\'),
            StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Determine whether or not a drive already exists.
    /// </summary>
    /// <param name="sDriveLetter">Drive to evaluate</param>
    /// <returns>True (mapped) or False (not mapped).</returns>
    public static bool IsDriveMapped(String sDriveLetter)
    {
        // List the logical drives on the machine.
        String[] drives = System.Environment.GetLogicalDrives();
        // Matches only exact entries such as "Z:\", so the letter must be upper-case, and any
        // logical drive counts, local or network.
        for (int i = 0; i < drives.Length; i++)
        {
            if ((sDriveLetter + ":\\") == drives[i].ToString())
            {
                // The drive already exists...
                return true;
            }
        }
        // The drive does not exist.
        return false;
    }
}
