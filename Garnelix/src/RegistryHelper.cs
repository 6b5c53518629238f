/*
 * Reads and writes Windows registry settings, either for the current user or for a user hive under
 * HKEY_USERS chosen by SID. It covers default and per-session printers, Run-key autostart entries,
 * Explorer drive policies, file-extension keys, registry export through regedit, and building a
 * combo box of candidate handlers for an extension. Most methods catch exceptions, log them
 * through the shared static logWriter_ and report failure as false or null. A few getters and
 * DeleteRegistryFolder let exceptions reach the caller. Printer setters write the Device value,
 * read it back as the success test, and also update the SessionDefaultDevices subkeys. SID-based
 * methods differ: some add the backslash after the SID themselves, while others need the caller's
 * sid to end with one already.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;

public class RegistryHelper
{
    /// <summary>
    /// Shared by every instance: each constructor call replaces it, so the most recently built
    /// RegistryHelper decides where all instances log. Before any construction, the default
    /// LogWriter created here is used.
    /// </summary>
    internal static LogWriter logWriter_ = new LogWriter();

    /// <summary>
    /// ANSI entry point with the path marshalled as a by-reference ANSI string. The function
    /// returns the number of characters written, the buffer size it needs when the buffer is too
    /// small, or 0 on failure.
    /// </summary>
    [DllImport("kernel32", EntryPoint = "GetShortPathNameA", ExactSpelling = true, SetLastError = true, CharSet = CharSet.Ansi)]
    private static extern int GetShortPathName([MarshalAs(UnmanagedType.VBByRefStr)] ref string lpszLongPath, StringBuilder lpszShortPath, int cchBuffer);

    public RegistryHelper(LogWriter logWriter)
    {
        logWriter_ = logWriter;
    }

    /// <summary>
    /// Exports one registry key, and its subtree, to a .reg file by running regedit and waiting
    /// until it exits. Errors are only logged, so the caller gets no sign of success or failure.
    /// </summary>
    public void ExportKey(string sRegKeyPath, string sfile)
    {
        logWriter_.LogWrite("  export key: " + sRegKeyPath);
        logWriter_.LogWrite("  export to: " + sfile);

        // Quotes the key path so that a key name with spaces reaches regedit as a single argument.
        string RegKeyPath = "\"" + sRegKeyPath + "\"";

        // Creates the target file (or leaves an existing one unchanged) before the export, because
        // GetShortPathName can only resolve a path that already exists.
        FileAppend(sfile, "");

        // The file path is not quoted, so it is passed in short 8.3 form to remove spaces. If that
        // lookup fails, the result is an empty string and regedit receives no file name.
        ExecuteRegistry("regedit.exe", "/E " + GetDosPath(sfile) + " " + RegKeyPath, ProcessWindowStyle.Normal);
    }

    /// <summary>
    /// Appends text to a file, creating the file if it is absent. ExportKey passes empty text only
    /// to make the file exist. An I/O failure is logged and not rethrown.
    /// </summary>
    public void FileAppend(string path, string text)
    {
        try
        {
            using (StreamWriter w = File.AppendText(path))
            {
                w.Write(text);
                w.Close();
            }
        }
        catch (Exception ex)
        {
            logWriter_.LogWrite("Error exporting registry settings file on file creation: " + ex.Message);
        }
    }

    public string GetDosPath(string path)
    {
        return GetShortFileName(path);
    }

    /// <summary>
    /// Converts a path to its short form through the Win32 call, using a buffer of 1024 characters.
    /// </summary>
    public string GetShortFileName(string path)
    {
        StringBuilder shortPath = new StringBuilder(1024);
        int len = GetShortPathName(ref path, shortPath, shortPath.Capacity);
        // The returned length trims the buffer to the characters actually written. A failed call
        // returns 0, which gives an empty string.
        return shortPath.ToString(0, len);
    }

    /// <summary>
    /// Launches an executable with arguments and blocks until it exits. A launch failure is logged,
    /// and the Process object is disposed in every case.
    /// </summary>
    public string ExecuteRegistry(string path, string arguments, ProcessWindowStyle style)
    {
        string retString = "";

        Process process = new Process();

        try
        {
            process.StartInfo.FileName = path;
            process.StartInfo.UseShellExecute = false;

            process = System.Diagnostics.Process.Start(path, arguments);
            // Blocks the calling thread until the child process ends. This is why ExportKey
            // returns only after regedit has finished writing the file.
            process.WaitForExit();
        }
        catch (Exception ex)
        {
            logWriter_.LogWrite("Error exporting registry settings file: " + ex.Message);
        }
        finally
        {
            process.Dispose();
        }
        // retString is never assigned, so callers always receive an empty string. Success or
        // failure shows only in the log.
        return retString;
    }

    /// <summary>
    /// Writes a string value under HKEY_USERS\sid\path, opening the path for writing or creating
    /// it. A failure at any step, including a sid whose hive is not loaded, lands in the catch and
    /// returns false.
    /// </summary>
    public bool SetHKCURegistryValue(string path, string name, string value, RegistryValueKind type, string sid)
    {
        try
        {
            using (RegistryKey registry = Registry.Users.OpenSubKey(sid, true))
            {
                // OpenSubKey returns null for a missing path, and only then does CreateSubKey
                // build it. The key obtained either way is disposed by the using block that
                // follows.
                RegistryKey key = registry.OpenSubKey(path, true);

                if (key == null)
                {
                    key = registry.CreateSubKey(path);
                }

                using (key)
                {
                    key.SetValue(name, value, type);
                }

                return true;
            }
        }
        catch (Exception ex)
        {
            logWriter_.LogWrite(LogType.Error, "Set registry value: " + path + " error: " + ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Same write as SetHKCURegistryValue, but it takes any object value and checks the hive root
    /// for null before writing. An unloaded profile therefore gets its own log message instead of a
    /// generic exception.
    /// </summary>
    public bool SetHKURegistryValue(string path, string name, object value, RegistryValueKind type, string sid)
    {
        try
        {
            using (RegistryKey rootKey = Registry.Users.OpenSubKey(sid, true))
            {
                if (rootKey == null)
                {
                    logWriter_.LogWrite(LogType.Error, "Unable to open HKU root for SID: " + sid + ". The profile might not be loaded.");
                    return false;
                }

                // CreateSubKey with writable true opens an existing path or creates the missing
                // parts, so one call covers both cases.
                using (RegistryKey key = rootKey.CreateSubKey(path, true))
                {
                    if (key == null)
                    {
                        logWriter_.LogWrite(LogType.Error, "Unable to create or open the registry path: " + path);
                        return false;
                    }

                    key.SetValue(name, value, type);
                    return true;
                }
            }
        }
        catch (Exception ex)
        {
            logWriter_.LogWrite(LogType.Error, "Set registry value: " + path + " for SID '" + sid + "' error: " + ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Returns a value under HKEY_CURRENT_USER as text. It returns null when the key is missing,
    /// when the value is missing, or on any exception.
    /// </summary>
    public string GetHKCURegistryValueCurrentUser(string path, string name)
    {
        string value = null;

        try
        {
            RegistryKey registry = Registry.CurrentUser.OpenSubKey(path, false);

            if (registry != null)
            {
                // GetValue returns null for an absent value name, and ToString on that null throws
                // into the catch. So a missing value gives null, not an empty string.
                value = registry.GetValue(name).ToString();
                registry.Close();
            }
            else
            {
                logWriter_.LogWrite(LogType.Error, "Unable to open registry " + path);
                return null;
            }
        }
        catch (Exception ex)
        {
            logWriter_.LogWrite(LogType.Error, "Get registry value " + path + " error:: " + ex.Message);
            return null;
        }
        return value;
    }

    /// <summary>
    /// HKEY_LOCAL_MACHINE counterpart of GetHKCURegistryValueCurrentUser, with the same null
    /// results.
    /// </summary>
    public string GetHKLMRegistryValue(string path, string name)
    {
        string value = null;

        try
        {
            RegistryKey registry = Registry.LocalMachine.OpenSubKey(path, false);

            if (registry != null)
            {
                value = registry.GetValue(name).ToString();
                registry.Close();
            }
            else
            {
                logWriter_.LogWrite(LogType.Error, "Unable to open registry " + path);
                return null;
            }
        }
        catch (Exception ex)
        {
            logWriter_.LogWrite(LogType.Error, "Get registry value " + path + " error:: " + ex.Message);
            return null;
        }
        return value;
    }

    /// <summary>
    /// Lists the immediate subkey names of an HKEY_LOCAL_MACHINE path. An existing key without
    /// subkeys gives an empty ArrayList.
    /// </summary>
    public ArrayList GetHKLMRegistryKeys(string path)
    {
        ArrayList keys = new ArrayList();

        try
        {
            RegistryKey registry = Registry.LocalMachine.OpenSubKey(path, false);

            // For a path that does not exist, registry is null, so this call throws and the method
            // returns null instead of an empty list.
            foreach (string s in registry.GetSubKeyNames())
            {
                keys.Add(s);
            }

            return keys;
        }
        catch (Exception ex)
        {
            logWriter_.LogWrite(LogType.Error, "Get registry keys " + path + " error:: " + ex.Message);
            return null;
        }
    }

    /// <summary>
    /// Sets the Device value under the SID hive's Windows key, then pushes the same value to every
    /// session subkey. The return value reflects only the Device read-back, not whether the session
    /// update succeeded.
    /// </summary>
    public bool SetDefPrinter(string value, string sid)
    {
        try
        {
            // Adds a trailing backslash when it is missing, so sid "X" and sid "X\" both produce
            // "X\SOFTWARE\...".
            string normalizedSid = sid.EndsWith(@"\") ? sid : sid + @"\";
            string printerPath = normalizedSid + @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Windows";

            using (RegistryKey printerKey = Microsoft.Win32.Registry.Users.CreateSubKey(printerPath, true))
            {
                if (printerKey == null)
                {
                    logWriter_.LogWrite(LogType.Error, "Error setting Default printer, cannot open or create registry key for SID");
                    return false;
                }

                printerKey.SetValue("Device", value, RegistryValueKind.String);

                // Convert.ToString turns a missing value into an empty string. The empty check
                // below therefore catches both a lost write and a missing value.
                string rstr = Convert.ToString(printerKey.GetValue("Device"));
                // Runs before the read-back check, so session subkeys are updated even when this
                // method then returns false.
                SetDefSessionPrinter(value, sid);

                if (string.IsNullOrEmpty(rstr))
                {
                    logWriter_.LogWrite(LogType.Error, "Error setting Default printer: value is empty");
                    return false;
                }

                logWriter_.LogWrite(" Printer set via SID to: " + value);
                return true;
            }
        }
        catch (Exception ex)
        {
            logWriter_.LogWrite(LogType.Error, "Error setting Default printer for SID exception: " + ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Current-user version of the SID printer setter. It creates the Windows key if needed, writes
    /// Device, and passes the read-back value, not the argument, on to the session update.
    /// </summary>
    public bool SetDefPrinterCurrentUser(string value)
    {
        try
        {
            string printerPath = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Windows";

            using (RegistryKey printerKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(printerPath, true))
            {
                if (printerKey == null)
                {
                    logWriter_.LogWrite(LogType.Error, "Error setting Default printer CurrentUser, cannot open or create registry key");
                    return false;
                }

                printerKey.SetValue("Device", value, RegistryValueKind.String);

                string rstr = Convert.ToString(printerKey.GetValue("Device"));
                SetDefSessionPrinterCurrentUser(rstr);

                if (string.IsNullOrEmpty(rstr))
                {
                    logWriter_.LogWrite(LogType.Error, "Error setting Default printer CurrentUser: value is empty");
                    return false;
                }

                logWriter_.LogWrite(" Printer set for CurrentUser to: " + value);
                return true;
            }
        }
        catch (Exception ex)
        {
            logWriter_.LogWrite(LogType.Error, "Error setting Default printer CurrentUser exception: " + ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Reads Device for the SID hive. The sid is joined directly to "SOFTWARE\...", so it must
    /// already end with a backslash. There is no try block: a key that does not exist surfaces to
    /// the caller as an exception.
    /// </summary>
    public string GetDefPrinter(string sid)
    {
        string rstr = null;

        using (RegistryKey printerKey = Registry.Users.OpenSubKey(sid + @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Windows", false))
        {
            rstr = Convert.ToString(printerKey.GetValue("Device"));
        }

        return rstr;
    }

    /// <summary>
    /// Returns the current user's Device value, or an empty string when the value is absent. There
    /// is no try block, so a key that does not exist throws to the caller.
    /// </summary>
    public string GetDefPrinterCurrentUser()
    {
        string rstr = null;

        using (RegistryKey printerKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Windows", false))
        {
            rstr = Convert.ToString(printerKey.GetValue("Device"));
        }

        return rstr;
    }

    /// <summary>
    /// Writes Device into every subkey of SessionDefaultDevices under the SID hive. It returns true
    /// if at least one subkey reads back a non-empty value. With no session subkeys, nothing is
    /// written and false is returned.
    /// </summary>
    public bool SetDefSessionPrinter(string value, string sid)
    {
        try
        {
            // Same backslash normalisation as SetDefPrinter(value, sid), so either form of sid
            // reaches the same key.
            string normalizedSid = sid.EndsWith(@"\") ? sid : sid + @"\";
            string subKeyPath = normalizedSid + @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Windows\SessionDefaultDevices";

            using (RegistryKey printerKey = Microsoft.Win32.Registry.Users.CreateSubKey(subKeyPath, true))
            {
                if (printerKey == null)
                {
                    logWriter_.LogWrite(LogType.Error, "Unable to open or create the SessionDefaultDevices key.");
                    return false;
                }

                // Each subkey is expected to stand for one session. If SessionDefaultDevices was
                // only just created, it has none, and the branch below gives up.
                string[] sessionSubKeys = printerKey.GetSubKeyNames();

                if (sessionSubKeys.Length == 0)
                {
                    logWriter_.LogWrite(LogType.Warning, "Set default session printer: No session subkey found in SessionDefaultDevices.");
                    return false;
                }

                bool success = false;

                // Continues through all subkeys even after a success. For example, with three
                // subkeys where the second cannot be opened, the first and third are still updated
                // and the result is true.
                foreach (string sessionSubKey in sessionSubKeys)
                {
                    using (RegistryKey sessionKey = printerKey.OpenSubKey(sessionSubKey, true))
                    {
                        if (sessionKey != null)
                        {
                            sessionKey.SetValue("Device", value, RegistryValueKind.String);
                            string rstr = Convert.ToString(sessionKey.GetValue("Device"));

                            if (!string.IsNullOrEmpty(rstr))
                            {
                                logWriter_.LogWrite(@"Session printer for subkey [" + sessionSubKey + "] set to: " + value);
                                success = true;
                            }
                        }
                    }
                }
                return success;
            }
        }
        catch (Exception ex)
        {
            logWriter_.LogWrite(LogType.Error, "Set default session printer exception: " + ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Current-user twin of SetDefSessionPrinter(value, sid), with the same all-subkeys loop and
    /// at-least-one-success result. It also logs each subkey before writing to it.
    /// </summary>
    public bool SetDefSessionPrinterCurrentUser(string value)
    {
        try
        {
            string subKeyPath = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Windows\SessionDefaultDevices";

            using (RegistryKey printerKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(subKeyPath, true))
            {
                if (printerKey == null)
                {
                    logWriter_.LogWrite(LogType.Error, "Unable to open or create the SessionDefaultDevices key on CurrentUser.");
                    return false;
                }

                string[] sessionSubKeys = printerKey.GetSubKeyNames();

                if (sessionSubKeys.Length == 0)
                {
                    logWriter_.LogWrite(LogType.Warning, "Set default session printer (CurrentUser): No session subkey found.");
                    return false;
                }

                bool success = false;

                foreach (string sessionSubKey in sessionSubKeys)
                {
                    using (RegistryKey sessionKey = printerKey.OpenSubKey(sessionSubKey, true))
                    {
                        if (sessionKey != null)
                        {
                            logWriter_.LogWrite(@"     Setting value for subkey: " + sessionSubKey + " -> " + value);

                            sessionKey.SetValue("Device", value, RegistryValueKind.String);

                            string rstr = Convert.ToString(sessionKey.GetValue("Device"));

                            if (!string.IsNullOrEmpty(rstr))
                            {
                                logWriter_.LogWrite(@" Session printer successfully set on subkey: " + sessionSubKey);
                                success = true;
                            }
                        }
                    }
                }
                return success;
            }
        }
        catch (Exception ex)
        {
            logWriter_.LogWrite(LogType.Error, "Set default session printer (CurrentUser) exception: " + ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Returns the Device value of the last session subkey that has any values. The sid must end
    /// with a backslash, because it is joined straight to "SOFTWARE\...". A missing key or any
    /// error returns null without logging.
    /// </summary>
    public string GetDefSessionPrinter(string sid)
    {
        string rstr = null;

        try
        {
            RegistryKey printerKey = Registry.Users.OpenSubKey(sid + @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Windows\SessionDefaultDevices", false);

            foreach (string sub in printerKey.GetSubKeyNames())
            {
                RegistryKey subKey = printerKey.OpenSubKey(sub);
                if (subKey != null)
                {
                    // The inner loop reads the same Device value once per value name, so only
                    // whether a subkey has values matters. If the last such subkey lacks Device,
                    // Convert.ToString(null) leaves rstr as an empty string.
                    foreach (var item in subKey.GetValueNames())
                    {
                        rstr = Convert.ToString(subKey.GetValue("Device"));
                    }
                }
            }
            printerKey.Close();
            return rstr;
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Current-user version of GetDefSessionPrinter(sid), with the same last-subkey-wins result and
    /// silent null on error.
    /// </summary>
    public string GetDefSessionPrinterCurrentUser()
    {
        string rstr = null;

        try
        {
            RegistryKey printerKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Windows\SessionDefaultDevices", false);

            foreach (string sub in printerKey.GetSubKeyNames())
            {
                RegistryKey subKey = printerKey.OpenSubKey(sub);
                if (subKey != null)
                {
                    foreach (var item in subKey.GetValueNames())
                    {
                        rstr = Convert.ToString(subKey.GetValue("Device"));
                    }
                }
            }
            printerKey.Close();
            return rstr;
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Returns the value names under the current user's Run key, one per autostart entry. If the
    /// key is missing, the null key makes the call throw, and the method logs and returns null.
    /// </summary>
    public string[] GetAutorunsEnabledListCurrentUser()
    {
        string[] names = null;

        try
        {
            RegistryKey runKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", false);
            names = runKey.GetValueNames();
            return names;
        }
        catch (Exception ex)
        {
            logWriter_.LogWrite(LogType.Error, "Get autoruns key error: " + ex.Message);
            return null;
        }
    }

    /// <summary>
    /// Returns the value names parked under Run\AutorunsDisabled. A missing subkey returns null
    /// before any access, so it is not logged.
    /// </summary>
    public string[] GetAutorunsDisabledListCurrentUser()
    {
        string[] names = null;

        try
        {
            RegistryKey disabledKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run\AutorunsDisabled", false);
            if (disabledKey == null) return null;

            names = disabledKey.GetValueNames();

            return names;
        }
        catch (Exception ex)
        {
            logWriter_.LogWrite(LogType.Error, "Get autoruns key error: " + ex.Message);
            return null;
        }
    }

    /// <summary>
    /// Enables or disables a current-user autostart entry by moving its value between Run and
    /// Run\AutorunsDisabled, keeping both the data and the value kind. It returns false when the
    /// name is not found in the source key or its data is null.
    /// </summary>
    public bool setAutorunsCurrentUser(string name, bool enabled)
    {
        try
        {
            string runKeyPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
            string disabledPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run\AutorunsDisabled";

            // Both keys are created if missing, so the disabled subkey may be created under Run
            // even when nothing is moved.
            using (RegistryKey runKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(runKeyPath, true))
            using (RegistryKey disabledKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(disabledPath, true))
            {
                if (runKey == null || disabledKey == null)
                {
                    logWriter_.LogWrite(LogType.Error, "Unable to access Autorun registry keys.");
                    return false;
                }

                bool success = false;

                if (enabled)
                {
                    string[] disabledNames = disabledKey.GetValueNames();

                    foreach (string nameInList in disabledNames)
                    {
                        // Matches the name case-insensitively, but moves the value under its
                        // stored name. "App" matching "APP" keeps "APP" in the destination key.
                        if (string.Equals(name, nameInList, StringComparison.OrdinalIgnoreCase))
                        {
                            logWriter_.LogWrite("Enabling Autorun for: " + name);

                            object value = disabledKey.GetValue(nameInList);
                            RegistryValueKind kind = disabledKey.GetValueKind(nameInList);

                            if (value != null)
                            {
                                // The copy is written before the delete, so if the delete throws,
                                // the entry exists in both keys instead of being lost.
                                runKey.SetValue(nameInList, value, kind);
                                disabledKey.DeleteValue(nameInList);
                                success = true;
                            }
                            // Stops at the first match, even when the value was null and nothing
                            // was moved.
                            break;
                        }
                    }
                }
                else
                {
                    // The disable path mirrors the enable path, reading from Run and writing into
                    // AutorunsDisabled.
                    string[] enabledNames = runKey.GetValueNames();

                    foreach (string nameInList in enabledNames)
                    {
                        if (string.Equals(name, nameInList, StringComparison.OrdinalIgnoreCase))
                        {
                            logWriter_.LogWrite("Disabling (Moving to AutorunsDisabled) for: " + name);

                            object value = runKey.GetValue(nameInList);
                            RegistryValueKind kind = runKey.GetValueKind(nameInList);

                            if (value != null)
                            {
                                disabledKey.SetValue(nameInList, value, kind);
                                runKey.DeleteValue(nameInList);
                                success = true;
                            }
                            break;
                        }
                    }
                }

                return success;
            }
        }
        catch (Exception ex)
        {
            logWriter_.LogWrite(LogType.Error, "Error configuring autorun for '" + name + "': " + ex.Message);
            return false;
        }
    }
    /// <summary>
    /// Writes the NoDrives DWORD in the SID hive's Explorer policies key, creating the key if
    /// needed. The backslash after sid is added here, not by the caller.
    /// </summary>
    public bool setHideDrive(int value, string sid)
    {
        try
        {
            string subKeyPath = sid + @"\Software\Microsoft\Windows\CurrentVersion\Policies\Explorer";
            using (Microsoft.Win32.RegistryKey policyKey = Microsoft.Win32.Registry.Users.CreateSubKey(subKeyPath, true))
            {
                if (policyKey == null)
                {
                    logWriter_.LogWrite(LogType.Error, "Set hide drives error: unable to create or open the registry key.");
                    return false;
                }

                policyKey.SetValue("NoDrives", value, Microsoft.Win32.RegistryValueKind.DWord);
                string rstr = Convert.ToString(policyKey.GetValue("NoDrives"));

                // The read-back is the decimal text of the DWORD. A written 0 reads back as "0",
                // which is not empty, so zero still counts as success.
                if (string.IsNullOrEmpty(rstr))
                {
                    logWriter_.LogWrite(LogType.Error, "Set hide drives error: NoDrives value not found after writing.");
                    return false;
                }

                logWriter_.LogWrite("Set hide drives " + value + " completed successfully (key created/verified).");
                return true;
            }
        }
        catch (Exception ex)
        {
            logWriter_.LogWrite(LogType.Error, "Set hide drives error exception: " + ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Same pattern as setHideDrive, but it writes NoViewOnDrive instead of NoDrives.
    /// </summary>
    public bool setBlockDrive(int value, string sid)
    {
        try
        {
            string subKeyPath = sid + @"\Software\Microsoft\Windows\CurrentVersion\Policies\Explorer";

            using (RegistryKey policyKey = Microsoft.Win32.Registry.Users.CreateSubKey(subKeyPath, true))
            {
                if (policyKey == null)
                {
                    logWriter_.LogWrite(LogType.Error, "Set block drives error: unable to create or open the registry key.");
                    return false;
                }

                policyKey.SetValue("NoViewOnDrive", value, RegistryValueKind.DWord);

                string rstr = Convert.ToString(policyKey.GetValue("NoViewOnDrive"));

                if (string.IsNullOrEmpty(rstr))
                {
                    logWriter_.LogWrite(LogType.Error, "Set block drives error: NoViewOnDrive value not saved.");
                    return false;
                }

                logWriter_.LogWrite("Set block drives " + value + " completed successfully.");
                return true;
            }
        }
        catch (Exception ex)
        {
            logWriter_.LogWrite(LogType.Error, "Set block drives error exception: " + ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Deletes a key and its whole subtree from the 64-bit view of the given hive. There is no try
    /// block: a missing key or an access failure propagates to the caller.
    /// </summary>
    public void DeleteRegistryFolder(RegistryHive registryHive, string fullPathKeyToDelete)
    {
        using (RegistryKey key = RegistryKey.OpenBaseKey(registryHive, RegistryView.Registry64))
        {
            key.DeleteSubKeyTree(fullPathKeyToDelete);
        }
    }

    /// <summary>
    /// Removes the per-user FileExts entry for an extension in the SID hive, then the
    /// HKEY_LOCAL_MACHINE Software\Classes entry. The sid must end with a backslash. "txt" becomes
    /// ".txt". A failure in the per-user part returns false before the machine part is attempted.
    /// </summary>
    public bool deleteRegExtension(string ext, string sid)
    {
        string extension = "." + ext;

        // Deletes from HKEY_CURRENT_USER
        try
        {
            RegistryKey baseFileExtKeyCU = Microsoft.Win32.Registry.Users.OpenSubKey(sid + @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\FileExts\" + extension, true);

            // Deletes the direct subkeys one by one. DeleteSubKey fails on a subkey that has
            // children of its own, and such failures are only logged because the tree delete below
            // removes them anyway.
            foreach (string subKey in baseFileExtKeyCU.GetSubKeyNames())
            {
                try
                {
                    baseFileExtKeyCU.DeleteSubKey(subKey);
                }
                catch (Exception ex)
                {
                    logWriter_.LogWrite(" HKCU error: " + subKey);
                    logWriter_.LogWrite(ex.Message);
                }
            }

            // DeleteSubKeyTree removes whatever is left, including the key itself. If the
            // extension key did not exist, the null key has already thrown above, so the method
            // returns false.
            Microsoft.Win32.Registry.Users.DeleteSubKeyTree(sid + @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\FileExts\" + extension);
        }
        catch (Exception)
        {
            logWriter_.LogWrite("  On delete HKCU registry extension key for extension: " + ext);
            return false;
        }

        // Deletes from HKEY_LOCAL_MACHINE
        try
        {
            // For the machine-wide entry, direct subkeys are cleared first because DeleteSubKey,
            // used below, removes only a key that has no subkeys left.
            RegistryKey baseFileExtKeyLM = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\Classes\" + extension, true);

            foreach (string subKey in baseFileExtKeyLM.GetSubKeyNames())
            {
                try
                {
                    baseFileExtKeyLM.DeleteSubKey(subKey);
                }
                catch (Exception ex)
                {
                    logWriter_.LogWrite(" HKLM error: " + subKey);
                    logWriter_.LogWrite(ex.Message);
                }
            }

            // If any subkey survived the loop above, this throws and the method returns false,
            // even though the per-user part succeeded.
            Microsoft.Win32.Registry.LocalMachine.DeleteSubKey(@"Software\Classes\" + extension);

            return true;
        }
        catch (Exception)
        {
            logWriter_.LogWrite("  On delete HKLM registry extension key for extension: " + ext);
            return false;
        }
    }

    /// <summary>
    /// Deletes regPath\regKey and its subtree from the SID hive, then clears a matching
    /// current-user value, then checks whether the key can still be opened. The sid must end with a
    /// backslash.
    /// </summary>
    public bool deleteRegKey(string regPath, string regKey, string sid)
    {
        string regPathKey = regPath + "\\" + regKey;

        // Deletes from HKEY_CURRENT_USER
        try
        {
            // A missing key gives null, so the next line throws and the method returns false at
            // this first step.
            RegistryKey baseFileExtKeyCU = Microsoft.Win32.Registry.Users.OpenSubKey(sid + regPathKey, true);

            foreach (string subKey in baseFileExtKeyCU.GetSubKeyNames())
            {
                try
                {
                    baseFileExtKeyCU.DeleteSubKey(subKey);
                }
                catch (Exception ex)
                {
                    logWriter_.LogWrite(" HKCU error: " + subKey);
                    logWriter_.LogWrite(ex.Message);
                }
            }
            Microsoft.Win32.Registry.Users.DeleteSubKeyTree(sid + regPathKey);

        }
        catch (Exception ex)
        {
            logWriter_.LogWrite(LogType.Error, "  On delete HKCU registry extension key for extension: " + regKey + "\n" + ex.Message);
            return false;
        }
        try
        {
            RegistryKey parentKey = Microsoft.Win32.Registry.CurrentUser;
            // Removes a value named by the joined path from the current-user root. Passing false
            // means a missing value is ignored instead of throwing.
            parentKey.DeleteValue(regPathKey, false);
            parentKey.Close();
        }
        catch (Exception)
        {
            logWriter_.LogWrite("  On delete HKCU registry extension key for extension: " + regKey);
            return false;
        }
        try
        {
            // Successfully opening the key counts as the key still being present, so this path
            // reports failure. A null result or reaching the catch is reported as success.
            RegistryKey fileKey = Microsoft.Win32.Registry.Users.OpenSubKey(sid + regPathKey, true);
            if (fileKey == null)
            {
                return true;
            }
            fileKey.Close();
            logWriter_.LogWrite(" Error on delete key " + regKey);
            return false;
        }
        catch
        {
            return true;
        }
    }

    /// <summary>
    /// Walks completeSubkey one segment at a time under HKEY_USERS, opening each cumulative path
    /// writable or creating it. It returns the deepest key reached, and the caller must close it.
    /// Each earlier key is closed as the walk moves on.
    /// </summary>
    public RegistryKey createAllUserSubkey(string completeSubkey, string sid)
    {
        RegistryKey lastKey = null;

        StringBuilder checkPath = new StringBuilder();

        RegistryKey parentKey = Microsoft.Win32.Registry.CurrentUser;

        string path = "";

        // Empty segments from leading, trailing or doubled backslashes are skipped.
        // "Software\\App\\" visits sid+"Software\" and then sid+"Software\App\". An empty
        // completeSubkey returns the starting current-user root.
        foreach (var subkey in completeSubkey.Split('\\'))
        {
            if (subkey != "")
            {
                try
                {
                    path = path + subkey + "\\";
                    // The sid is joined with no separator, so it must end with a backslash.
                    RegistryKey validKey = Microsoft.Win32.Registry.Users.OpenSubKey(sid + path, true);

                    if (validKey == null)
                    {
                        validKey = Microsoft.Win32.Registry.Users.CreateSubKey(sid + path);
                    }
                    // Releases the previous level before moving down. If this step throws,
                    // parentKey keeps the earlier key, and later segments still extend path.
                    parentKey.Close();
                    parentKey = validKey;
                }
                catch (Exception ex)
                {
                    logWriter_.LogWrite(ex.Message);
                }
            }

            lastKey = parentKey;
        }

        return lastKey;
    }

    /// <summary>
    /// Accepts the leading minus form as well as the plain form, so both "HKEY_CURRENT_USER\X" and
    /// "-HKEY_CURRENT_USER\X" count as user keys.
    /// </summary>
    public bool isUserKey(string key)
    {
        return (key.StartsWith("HKEY_CURRENT_USER") || key.StartsWith("-HKEY_CURRENT_USER"));
    }

    public string getKeyPath(string k)
    {
        string hkcuPrefix = "HKEY_CURRENT_USER";
        // Removes the first 17 characters whatever they are, so "HKEY_CURRENT_USER\Software\X"
        // becomes "\Software\X" with its leading backslash kept. Input shorter than 17 characters
        // throws.
        return k.Substring(hkcuPrefix.Length, k.Length - hkcuPrefix.Length);
    }

    /// <summary>
    /// Sets the current user's default printer without creating the key. It then calls
    /// SetDefSessionPrinter(string), which calls SetDefPrinterOnly, so Device is written again
    /// after the session update succeeds.
    /// </summary>
    public bool SetDefPrinter(string value)
    {
        logWriter_.LogWrite("  Setting " + value + " as default local printer...");

        try
        {
            RegistryKey printerKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Windows", true);

            if (printerKey == null)
            {
                logWriter_.LogWrite(LogType.Error, "Error setting Default local printer, cannot open registry key");
                return false;
            }

            //Sets the selected printer
            printerKey.SetValue("Device", value, RegistryValueKind.String);
            // Convert.ToString yields an empty string for a missing value, so the Length check
            // below cannot meet a null.
            string rstr = Convert.ToString(printerKey.GetValue("Device"));

            //also set it for session printer
            SetDefSessionPrinter(rstr);
            if (rstr.Length == 0)
            {
                logWriter_.LogWrite(LogType.Error, "Error setting Default local printer");
                return false;
            }
            else
            {
                logWriter_.LogWrite(" Local printer set to: " + value);
                return true;
            }
        }
        catch (Exception ex)
        {
            logWriter_.LogWrite(LogType.Error, "Error setting Default local printer: " + ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Writes only Device, creating the key if needed, and deliberately does not touch session
    /// keys. This is why SetDefSessionPrinter can call it without looping back into itself.
    /// </summary>
    public bool SetDefPrinterOnly(string value)
    {
        logWriter_.LogWrite("  Setting " + value + " as default local printer...");

        try
        {
            string printerPath = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Windows";

            using (RegistryKey printerKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(printerPath, true))
            {
                if (printerKey == null)
                {
                    logWriter_.LogWrite(LogType.Error, "Error setting Default local printer, cannot open or create registry key");
                    return false;
                }

                printerKey.SetValue("Device", value, RegistryValueKind.String);

                string rstr = Convert.ToString(printerKey.GetValue("Device"));
                if (string.IsNullOrEmpty(rstr))
                {
                    logWriter_.LogWrite(LogType.Error, "Error setting Default local printer: written value is empty");
                    return false;
                }

                logWriter_.LogWrite(" Local printer set to: " + value);
                return true;
            }
        }
        catch (Exception ex)
        {
            logWriter_.LogWrite(LogType.Error, "Error setting Default local printer exception: " + ex.Message);
            return false;
        }
    }

    public string GetDefPrinter()
    {
        string rstr = null;

        // A missing key throws, since there is no try block.
        using (RegistryKey printerKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Windows", false))
        {
            rstr = Convert.ToString(printerKey.GetValue("Device"));
        }

        return rstr;
    }

    /// <summary>
    /// Updates only the first session subkey that opens, then returns from either branch. A
    /// successful write ends with SetDefPrinterOnly, which also sets the Windows Device value to
    /// match.
    /// </summary>
    public bool SetDefSessionPrinter(string value)
    {
        try
        {
            logWriter_.LogWrite("  Setting " + value + " as default session printer...");

            // Opens the key without creating it. A missing SessionDefaultDevices key makes the
            // next line throw, and the method logs and returns false.
            RegistryKey printerKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Windows\SessionDefaultDevices", true);

            foreach (string sub in printerKey.GetSubKeyNames())
            {
                RegistryKey subKey = printerKey.OpenSubKey(sub, true);
                if (subKey != null)
                {
                    //Sets the selected printer
                    subKey.SetValue("Device", value, RegistryValueKind.String);
                    string rstr = Convert.ToString(subKey.GetValue("Device"));

                    // The read-back is never null here, because Convert.ToString maps a missing
                    // value to an empty string.
                    if (rstr.Length == 0)
                    {
                        logWriter_.LogWrite(LogType.Error, "Error setting Default session printer");

                        printerKey.Close();
                        subKey.Close();
                        return false;
                    }
                    else
                    {
                        logWriter_.LogWrite(" Session printer set to: " + value);

                        printerKey.Close();
                        subKey.Close();
                        SetDefPrinterOnly(value);
                        return true;
                    }
                }
            }
            // Reached when there are no session subkeys, or when none of them could be opened.
            printerKey.Close();
            logWriter_.LogWrite(LogType.Error, "Error setting Default session printer: No session found");
            return false;
        }
        catch (Exception ex)
        {
            logWriter_.LogWrite(LogType.Error, "Set default session printer: " + ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Current-user session printer read with the same last-subkey-wins rule as
    /// GetDefSessionPrinter(sid). Unlike that method, it logs when the key is missing.
    /// </summary>
    public string GetDefSessionPrinter()
    {
        string rstr = null;

        try
        {
            RegistryKey printerKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Windows\SessionDefaultDevices", false);

            foreach (string sub in printerKey.GetSubKeyNames())
            {
                RegistryKey subKey = printerKey.OpenSubKey(sub);
                if (subKey != null)
                {
                    foreach (var item in subKey.GetValueNames())
                    {
                        rstr = Convert.ToString(subKey.GetValue("Device"));
                    }
                }
            }
            printerKey.Close();
            return rstr;
        }
        catch (Exception)
        {
            logWriter_.LogWrite(LogType.Error, "No default session printer exists");
            return null;
        }
    }

    // Function that performs an extensive search of Application Names based on Registry Entries
    public void setValueList(string ext, DataGridViewComboBoxCell dvgCol, string actualValue)
    {
        try
        {
            // Create a temporary collection to hold unique results
            List<string> tmpValues = new List<string>();
            // Lower-cased for the lookups in the FileAssociations and UrlAssociations values
            // below. The key paths in step 1 use ext as given.
            string extensionToSearch = "." + ext.ToLower();

            // ---------------------------------------------------------
            // 1. Search the existing Extension rules in HKCU
            // ---------------------------------------------------------
            string extPath = $@"Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts\.{ext}";

            // OpenWithList: Historical string-based list
            using (RegistryKey owlKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(extPath + @"\OpenWithList"))
            {
                if (owlKey != null)
                {
                    // MRUList holds one character per entry, and each character is itself a value
                    // name. For example, "ba" reads value "b" and then value "a", so entries are
                    // collected in MRU order.
                    object mruObj = owlKey.GetValue("MRUList");
                    if (mruObj != null)
                    {
                        string mruList = mruObj.ToString();
                        foreach (char c in mruList)
                        {
                            object valObj = owlKey.GetValue(c.ToString());
                            if (valObj != null)
                            {
                                tmpValues.Add(valObj.ToString());
                            }
                        }
                    }
                }
            }

            // OpenWithProgids: Modern ProgID-based mapping
            using (RegistryKey owpKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(extPath + @"\OpenWithProgids"))
            {
                if (owpKey != null)
                {
                    // ProgIDs are stored as value names here, so the names are collected and the
                    // data is ignored.
                    foreach (string progId in owpKey.GetValueNames())
                    {
                        if (progId != null)
                            tmpValues.Add(progId);
                    }
                }
            }

            // Check the ProgIDs registered for the extension under HKEY_CLASSES_ROOT
            using (RegistryKey clsRootBase = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey("." + ext))
            {
                if (clsRootBase != null)
                {
                    try
                    {
                        using (RegistryKey owpKey = clsRootBase.OpenSubKey("OpenWithProgids"))
                        {
                            if (owpKey != null)
                            {
                                // This block has its own try, so a failure reading
                                // HKEY_CLASSES_ROOT is logged as a warning and the later searches
                                // still run.
                                string[] registeredClsIds = owpKey.GetValueNames();
                                foreach (string clsId in registeredClsIds)
                                {
                                    if (clsId != null)
                                        tmpValues.Add(clsId);
                                }
                            }
                            else
                            {
                                logWriter_.LogWrite(LogType.Warning, $"Clsid reading error Registry.ClassesRoot for .{ext}: Not found OpenWithProgids SubKey");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        logWriter_.LogWrite(LogType.Warning, $"Clsid reading error Registry.ClassesRoot for .{ext} exception: {ex.Message}");
                    }
                }
            }

            // ---------------------------------------------------------
            // 2. Exhaustive Historical Text Search (Cross-Reference)
            // ---------------------------------------------------------
            List<string> allHistoricalStrings = new List<string>();
            string baseRegPath = @"SOFTWARE\RegisteredApplications";

            using (RegistryKey rkHkcu = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(baseRegPath))
            {
                if (rkHkcu != null)
                {
                    // Each value holds a relative capability path. The same relative path is later
                    // opened under both HKEY_LOCAL_MACHINE and HKEY_CURRENT_USER, wherever it was
                    // found.
                    foreach (string capName in rkHkcu.GetValueNames())
                    {
                        string capPath = rkHkcu.GetValue(capName)?.ToString();
                        if (!string.IsNullOrEmpty(capPath))
                            allHistoricalStrings.Add(capPath);
                    }
                }
            }

            using (RegistryKey rkHklm = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(baseRegPath))
            {
                if (rkHklm != null)
                {
                    foreach (string capName in rkHklm.GetValueNames())
                    {
                        string capPath = rkHklm.GetValue(capName)?.ToString();
                        if (!string.IsNullOrEmpty(capPath))
                            allHistoricalStrings.Add(capPath);
                    }
                }
            }

            // On a 64-bit OS, 32-bit applications register under Wow6432Node, so that list is
            // merged in too.
            if (Environment.Is64BitOperatingSystem)
            {
                using (RegistryKey rkHklm32 = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\RegisteredApplications"))
                {
                    if (rkHklm32 != null)
                    {
                        foreach (string capName in rkHklm32.GetValueNames())
                        {
                            string capPath = rkHklm32.GetValue(capName)?.ToString();
                            if (!string.IsNullOrEmpty(capPath))
                                allHistoricalStrings.Add(capPath);
                        }
                    }
                }
            }

            // Distinct avoids opening the same capability path several times when HKCU, HKLM and
            // Wow6432Node list it more than once.
            foreach (string capabilityPath in allHistoricalStrings.Distinct())
            {
                // Check FileAssociations under HKLM
                using (RegistryKey futureKeyLM = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(capabilityPath + @"\FileAssociations"))
                {
                    if (futureKeyLM != null)
                    {
                        // The value named by the extension, such as ".txt", holds the ProgID that
                        // this application registers for it.
                        object valObj = futureKeyLM.GetValue(extensionToSearch);
                        if (valObj != null)
                            tmpValues.Add(valObj.ToString());
                    }
                }

                // Check FileAssociations under HKCU
                using (RegistryKey futureKeyCU = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(capabilityPath + @"\FileAssociations"))
                {
                    if (futureKeyCU != null)
                    {
                        object valObj = futureKeyCU.GetValue(extensionToSearch);
                        if (valObj != null)
                            tmpValues.Add(valObj.ToString());
                    }
                }

                // Check UrlAssociations under HKLM
                using (RegistryKey futureUrlKeyLM = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(capabilityPath + @"\UrlAssociations"))
                {
                    if (futureUrlKeyLM != null)
                    {
                        object valObj = futureUrlKeyLM.GetValue(extensionToSearch);
                        if (valObj != null)
                            tmpValues.Add(valObj.ToString());
                    }
                }

                // Check UrlAssociations under HKCU
                using (RegistryKey futureUrlKeyCU = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(capabilityPath + @"\UrlAssociations"))
                {
                    if (futureUrlKeyCU != null)
                    {
                        object valObj = futureUrlKeyCU.GetValue(extensionToSearch);
                        if (valObj != null)
                            tmpValues.Add(valObj.ToString());
                    }
                }
            }

            // ---------------------------------------------------------
            // 3. Populate ComboBox Items
            // ---------------------------------------------------------
            dvgCol.Items.Clear();

            // The current value goes first, so it stays selectable in the cell even if no registry
            // source lists it.
            if (!string.IsNullOrEmpty(actualValue))
            {
                dvgCol.Items.Add(actualValue);
            }

            // Empty entries are dropped and duplicates collapsed, because the same ProgID often
            // appears in several sources.
            List<string> uniqueValues = tmpValues
                .Where(p => !string.IsNullOrEmpty(p))
                .Distinct()
                .ToList();

            foreach (string newValue in uniqueValues)
            {
                // Skips the current value so that it is not listed a second time after the entry
                // added above.
                if (newValue != actualValue)
                {
                    dvgCol.Items.Add(newValue);
                }
            }
        }
        catch (Exception ex)
        {
            // Any failure ends the collection. Items.Clear runs only in step 3, so an exception
            // during steps 1 and 2 leaves the cell's previous items unchanged.
            logWriter_.LogWrite(LogType.Error, "FileExts reading error: " + ex.Message);
        }
    }
}
