/*
 * Static helpers for mapped network drives and small string checks, built on mpr.dll and kernel32
 * calls. DisconnectNetworkDrive removes a drive's remembered mapping from HKCU\Network and cancels
 * its connection. IsLocalDrive asks WNetGetConnection for the UNC target of a drive and compares
 * its server with this machine. HasEnvironmentVariable and Truncate are string extension methods.
 */
using System;
using Microsoft.Win32;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

public static class UtilityBase {

    [DllImport("mpr.dll", EntryPoint = "WNetGetConnection")]
    private static extern uint WNetGetConnection(String lpLocalName, StringBuilder lpRemoteName, ref int lpnLength);

    private enum ResourceScope : int
        {
           RESOURCE_CONNECTED = 1,
           RESOURCE_GLOBALNET = 2,
           RESOURCE_REMEMBERED = 3,
           RESOURCE_RECENT = 4,
            RESOURCE_CONTEXT = 5
        }
        private enum ResourceType : int
        {
            RESOURCETYPE_ANY = 0,
            RESOURCETYPE_DISK = 1,
            RESOURCETYPE_PRINT = 2,
            RESOURCETYPE_RESERVED = 3,
        }
        private enum ResourceDisplayType : int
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
            RESOURCEDISPLAYTYPE_NDSCONTAINER = 11,
        }
        private enum ResourceUsage : int
        {

           RESOURCEUSAGE_CONNECTABLE = 0x00000001,
           RESOURCEUSAGE_CONTAINER = 0x00000002,
           RESOURCEUSAGE_NOLOCALDEVICE = 0x00000004,
           RESOURCEUSAGE_SIBLING = 0x00000008,
           RESOURCEUSAGE_ATTACHED = 0x00000010,
        }


        /// <summary>
        /// Sequential layout with LPTStr strings follows the field order of the Win32 NETRESOURCE
        /// structure; the fields must keep this order to marshal correctly.
        /// </summary>
        [StructLayoutAttribute(LayoutKind.Sequential)]
        private struct NETRESOURCE
        {
            public ResourceScope oResourceScope;
            public ResourceType  oResourceType;
            public ResourceDisplayType oDisplayType;
            public ResourceUsage oResourceUsage;

            [MarshalAs(UnmanagedType.LPTStr)]
            public String sLocalName;
            [MarshalAs(UnmanagedType.LPTStr)]
            public String sRemoteName;
            [MarshalAs(UnmanagedType.LPTStr)]
            public String sComments;
            [MarshalAs(UnmanagedType.LPTStr)]
            public String sProvider;
        }
        [DllImport("mpr.dll")]
        private static extern int WNetAddConnection2(ref NETRESOURCE oNetworkResource, string sPassword, string sUserName, int iFlags);
        [DllImport("mpr.dll")]
        private static extern int WNetCancelConnection2(string sLocalName, UInt32 iFlags,int iForce);
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError=true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool DefineDosDevice(
             int flags,
             string devname,
             string path);

        [DllImport("Kernel32.dll", CharSet = CharSet.Auto, SetLastError=true)]
        private static extern int QueryDosDevice(
               string devname,
               StringBuilder buffer,
               int bufSize);

        /// <summary>
        /// Takes a bare letter such as "Z", which gives the registry key Network\Z and the
        /// connection name "Z:". Returns the WNetCancelConnection2 result for a network drive,
        /// where 0 is success, or 2 when the drive is not a network drive.
        /// </summary>
        public static int DisconnectNetworkDrive(string sDriveLetter, bool bForceDisconnect)
        {
            // A missing HKCU\Network\<letter> key is ignored, so an unremembered mapping
            // can still be disconnected through this method.
            Registry.CurrentUser.DeleteSubKeyTree(@"Network\" + sDriveLetter, false);

            try
            {
                //pre vista
                RegistryKey r = Registry.CurrentUser.OpenSubKey(@"Network\" + sDriveLetter, false);
            }
            catch (Exception )
            {
            }

            DriveInfo DI = new DriveInfo(sDriveLetter);
            if (DI.DriveType == DriveType.Network)
            {
                //disconnect from network
                if (bForceDisconnect)
                {
                    // Flags 0 leaves the stored profile unchanged, and a force value of 1
                    // disconnects even if files on the drive are still open.
                    return WNetCancelConnection2(sDriveLetter + ":",0,1);
                }
                else
                {
                    return WNetCancelConnection2(sDriveLetter + ":", 0, 0);
                }
            }
            return 2;
        }

        /// <summary>
        /// Matches any %...% pair that contains only letters, digits and parentheses. For example,
        /// "%APPDATA%\x" and "%ProgramFiles(x86)%" match, "%MY_VAR%" does not because of the
        /// underscore, and "%%" matches because the pattern allows an empty name.
        /// </summary>
        public static bool HasEnvironmentVariable(this string path)
        {
            Regex rx = new Regex("%[A-Za-z0-9\\(\\)]*%");
            Match m = rx.Match(path);
            return (m.Success);
        }
        /// <summary>
        /// Returns true when the drive has no remote name or when the UNC server equals
        /// Environment.MachineName. The comparison uses ==, so it is case-sensitive.
        /// </summary>
        public static bool IsLocalDrive(string driveName)
        {
            System.Boolean returnCode1 = true;
            // Keeps the first two characters, so "Z:\data" becomes "Z:"; the input must be at
            // least two characters long, or Substring throws.
            driveName = driveName.Substring(0, 2);
            int capacity = 256;
            StringBuilder retValue = new StringBuilder(capacity);
            uint returnCode2 = WNetGetConnection(driveName, retValue, ref capacity);
            if (retValue.Length != 0)
            {
                string path = retValue.ToString();
                // Splitting "\\SRV01\share" on '\' gives "", "", "SRV01" and "share", so index 2
                // holds the server name.
                string[] serv = path.Split('\\');
                if (Environment.MachineName == serv[2])
                    returnCode1 = true;
                else
                    returnCode1 = false;
            }
            return returnCode1;
        }

        /// <summary>
        /// Returns a null or empty string unchanged; "abcdef".Truncate(3) gives "abc", and a string
        /// that is already short enough comes back as it is.
        /// </summary>
        public static string Truncate(this string variable, int Length)
        {
            if (string.IsNullOrEmpty(variable))
                return variable;
            return variable.Length <= Length ? variable : variable.Substring(0, Length);
        }

    /// <summary>
    /// True for any logical drive whose root matches, local or network. GetLogicalDrives returns
    /// roots such as "Z:\", so the letter "Z" matches but "z" does not.
    /// </summary>
    public static bool IsDriveMapped(string sDriveLetter)
    {

        System.Object[] Drives = System.Environment.GetLogicalDrives();


        // sDriveLetter:\

        for (int i = 0; i < Drives.Length; ++i)
        {

            if (sDriveLetter + ":\\" == Drives[i].ToString())
            {
                return true;
            }
        }
        return false;
    }

   
}
