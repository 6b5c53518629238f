/*
 * Applies per-user default applications for file extensions at logon, guarded by marker files in a
 * per-user workspace folder. SetFileAssocProc resolves that folder, then isFirstLogon either
 * creates the first-logon marker and may log the user off, or lets the loop pass each enabled
 * configuration entry to SetFileTypeAssoc. SetFileTypeAssoc cleans and validates the extension and
 * application, skips run-once entries whose marker already exists, and can first turn an
 * executable path into a ProgId through getOrSetFtaByExeFullPath. It then runs the embedded
 * SFTA.ps1 script, notifies the shell and writes the extension's marker. The marker files are the
 * only state shared between logons.
 */
using static Objects;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Management;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

public class SFTA_User
{

    /// <summary>
    /// Called by WindowsLogOff with both the flags and the reason set to zero.
    /// </summary>
    [DllImport("user32.dll", SetLastError = true)]
    static extern bool ExitWindowsEx(uint uFlags, uint dwReason);

    [DllImport("Shell32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    public static extern void SHChangeNotify(uint wEventId, uint uFlags, IntPtr dwItem1, IntPtr dwItem2);

    /// <summary>
    /// Returns 0 when the association was applied or a run-once marker already exists, and 2 on any
    /// failure; every exception is caught and logged, so none reaches the caller.
    /// </summary>
    public static int SetFileTypeAssoc(string extension, string app, string executable, string command, string workSpacePathUsr, LogWriter LogWriter, bool runOnce)
    {
        try
        {
            if (executable.Trim() != "" || executable.Trim() != "") {
                LogWriter.LogWrite(LogType.Warning, "FTA NOT enabled for additional columns parameters -> executable and command");
            }

            {
                string extensionSanitizeReport;
                // Sanitize hands back a report of what it changed through the out parameter, and a
                // non-null report is only logged as a warning before the cleaned extension is used.
                extension = ConfigText.Sanitize(extension, out extensionSanitizeReport);
                if (extensionSanitizeReport != null)
                {
                    LogWriter.LogWrite(LogType.Warning, "FTA - extension value sanitized: " + extensionSanitizeReport);
                }

                string extensionValidationReason;
                // Validation runs before the marker check, so an invalid extension returns 2 even
                // when its marker file is already there.
                if (!ConfigText.TryValidate(extension, ConfigText.FieldKind.Extension, out extensionValidationReason))
                {
                    LogWriter.LogWrite(LogType.Error, "FTA skipped: invalid extension '" + extension + "' because " + extensionValidationReason);
                    return 2;
                }
            }

            // Dots are removed for the marker name, so ".pdf" or "pdf" both give
            // "filetype_pdf.once" in the user workspace.
            String onceMarkerPath = (workSpacePathUsr + "\\filetype_" + extension.Replace(".", "") + ".once");
            if (runOnce) {
                LogWriter.LogWrite(LogType.Info, "I am a FTA RunOnce");
            }
            else {
                LogWriter.LogWrite(LogType.Info, "I am NOT a FTA RunOnce");
            }

            // The script runs when there is no marker, or on every logon when the entry is not
            // run-once; a run-once entry stops after its first success.
            if (!File.Exists(onceMarkerPath) || (File.Exists(onceMarkerPath) && !runOnce))
            {
                try
                {
                    {
                        string appSanitizeReport;
                        app = ConfigText.Sanitize(app, out appSanitizeReport);
                        if (appSanitizeReport != null)
                        {
                            LogWriter.LogWrite(LogType.Warning, "FTA " + extension + " - application value sanitized: " + appSanitizeReport);
                        }

                        // Quotes are removed before validation, and an empty application skips
                        // validation and falls through to the executable fallback below.
                        app = app.Replace("\"", "").Trim();
                        string appValidationReason;
                        if (app.Length > 0 && !ConfigText.TryValidate(app, ConfigText.FieldKind.ProgIdOrExePath, out appValidationReason))
                        {
                            LogWriter.LogWrite(LogType.Error, "FTA " + extension + " skipped: invalid application '" + app + "' because " + appValidationReason);
                            return 2;
                        }
                    }

                    string SFTA = @"SFTA.ps1";
                    string app_exe = app;

                    // if I have an executable I use it, cutting everything after ".exe"
                    if (app_exe.ToLower().Contains(".exe")) {
                        // Everything after the first ".exe" is cut, e.g. "C:\Tools\viewer.exe
                        // /open" becomes "C:\Tools\viewer.exe".
                        int endPosInd = (app_exe).ToLower().IndexOf(".exe");
                        app_exe = (app_exe).Substring(0, (endPosInd+4)).Trim();
                    }

                    // Only a rooted path to an existing .exe runs the EXE script; its result
                    // replaces app, and when it returns "" the ProgId below falls back to app_exe.
                    if (app_exe.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) && Path.IsPathRooted(app_exe) && File.Exists(app_exe)) {
                        try
                        {
                            LogWriter.LogWrite(LogType.Warning, "I am a .EXE valid: " + app_exe);
                            app = getOrSetFtaByExeFullPath(app_exe, extension, LogWriter);
                        }
                        catch (Exception e)
                        {
                            LogWriter.LogWrite(LogType.Error, "ERROR PS1 .exe -> " + e.Message);
                        }
                    }

                    LogWriter.LogWrite("Reading FTA " + SFTA);

                    // The script text comes from the library's embedded resources, not from disk.
                    Stream stream = AssemblyPositions.getLibraryResourceStream(AssemblyPositions.getAssemblyPs1Path(), SFTA);

                    LogWriter.LogWrite("Starting FTA -> File type " + extension);
                    String fileContent;
                    using (StreamReader streamReader = new System.IO.StreamReader(stream))
                    {
                        fileContent = streamReader.ReadToEnd();
                    }
                    using (PowerShell ps = PowerShell.Create())
                    {
                        try
                        {
                            ps.AddScript(fileContent);

                            // An empty app, for example after the EXE script failed, sends the
                            // trimmed executable path as the ProgId.
                            String finalProgId = (!String.IsNullOrEmpty(app)) ? app.Trim() : app_exe;
                            ps.AddParameter("ProgId", finalProgId);
                            // The extension is always passed with exactly one leading dot, so
                            // "pdf", ".pdf" and "..pdf" all become ".pdf".
                            ps.AddParameter("Extension", "." + extension.Replace(".", "").Trim());

                            ps.Invoke();
                            // Returning here leaves no marker, so a run-once entry is tried again
                            // at the next logon.
                            if (ps.HadErrors)
                            {
                                foreach (var item in ps.Streams.Error)
                                {
                                    LogWriter.LogWrite(item.ToString());
                                }
                                //Since there is an error, exit as 2
                                return 2;
                            }
                        }
                        catch (Exception e)
                        {
                            LogWriter.LogWrite(LogType.Error, e.Message);
                            //Since there is an error, exit as 2                        
                            return 2;
                        }
                    }

                    // The shell is notified only after the script finished without errors.
                    SHChangeNotify(0x8000000, 0, (IntPtr)0, (IntPtr)0);
                    LogWriter.LogWrite(" FTA " + extension + " imported successfully");
                    try
                    {
                        // The marker is written after every success, run-once or not, and the
                        // using block closes the new file at once; if it cannot be created the
                        // error is logged and the result is still 0.
                        using(File.Create(onceMarkerPath))
                        {

                        }
                    }
                    catch (Exception e)
                    {
                        LogWriter.LogWrite(LogType.Error, "Error creating file '" + onceMarkerPath + "': " + e.Message);
                    }

                    return 0;
                }
                catch (Exception e)
                {
                    LogWriter.LogWrite(LogType.Error, "FTA: " + e.Message);
                    //Since there is an error, exit as 2
                    return 2;
                }
            }

            // Reached only for a run-once entry whose marker already exists.
            LogWriter.LogWrite(" FTA " + extension + " already imported");
            return 0;
        }

        catch (Exception e)
        {
            //I had an error, stauts 2 -> Misuse of shell builtins 
            LogWriter.LogWrite(LogType.Error, "Error on SFTA " + e.Message);
            return 2;
        }
    }

    /// <summary>
    /// Runs the embedded SFTA-EXE.ps1 with the executable path and the normalized extension, and
    /// returns the first object the script outputs as a string; script errors, empty output or any
    /// exception all give "".
    /// </summary>
    public static string getOrSetFtaByExeFullPath(string app, string extension, LogWriter LogWriter)
    {
        try
        {

            LogWriter.LogWrite("Reading SFTA-EXE for setting .EXE");
            String SFTA = @"SFTA-EXE.ps1";
            LogWriter.LogWrite("Reading " + SFTA);
            Stream stream = AssemblyPositions.getLibraryResourceStream(AssemblyPositions.getAssemblyPs1Path(), SFTA);

            LogWriter.LogWrite("Starting SFTA-EXE -> File type " + extension);
            String fileContent;
            using (StreamReader streamReader = new System.IO.StreamReader(stream))
            {
                fileContent = streamReader.ReadToEnd();
            }

            using (PowerShell ps = PowerShell.Create())
            {
                try
                {
                    ps.AddScript(fileContent);

                    //because we use named parameters these must be added separately
                    ps.AddParameter("ProgId", app.Trim());
                    ps.AddParameter("Extension", "." + extension.Replace(".", "").Trim());

                    // invoke the script
                    Collection<PSObject> PSOutput = ps.Invoke();
                    if (ps.HadErrors)
                    {
                        foreach (var item in ps.Streams.Error)
                        {
                            LogWriter.LogWrite(LogType.Error, item.ToString());
                        }
                        return "";
                    }

                    if (PSOutput.Count == 0)
                    {
                        LogWriter.LogWrite(LogType.Error, "SFTA-EXE is empty!");
                    }
                    else {
                        // Only the first output object is used; any further output is ignored.
                        String progIdName = (PSOutput[0]).ToString();

                        LogWriter.LogWrite(" SFTA-EXE " + extension + " created successfully ---> " + progIdName);
                        return progIdName;
                    }

                }
                catch (Exception e)
                {
                    LogWriter.LogWrite(LogType.Error, "ERROR SFTA-EXE PS1: " + e.Message);
                }
            }

            return "";

        }
        catch (Exception e)
        {
            LogWriter.LogWrite(LogType.Error, "ERROR SFTA-EXE: " + e.Message);
        }

        return "";
    }

    /// <summary>
    /// Returns true only on the logon that creates the first_logon.sett marker in path while
    /// enabledCheckFirstLogon is set, and false otherwise. With the check set, that first logon
    /// shows the message and ends the process; with it off, the marker is written and the
    /// associations go ahead.
    /// </summary>
    public static Boolean isFirstLogon(String path, LogWriter LogWriter, String messageFirstLogon, Stopwatch allTime, ProgressBar progressBarLab, Boolean enabledCheckFirstLogon)
    {
        try
        {


            // The marker lives in the same workspace folder as the per-extension .once markers.
            String absolutePath = path + "\\first_logon.sett";
            if (Directory.Exists(path))
            {
                if (File.Exists(absolutePath))
                {
                    LogWriter.LogWrite("CheckFirstLogon: skip creation of file " + absolutePath);
                    return false;
                }
                else
                {
                    LogWriter.LogWrite("CheckFirstLogon: creating file " + absolutePath);
                    File.Create(absolutePath).Dispose();
                    // With the check enabled the call below logs the user off and exits, so the
                    // return after it runs only when the check is disabled.
                    if (enabledCheckFirstLogon)
                    {
                        currentUserDISCONNECTING(LogWriter, messageFirstLogon, allTime, progressBarLab);
                    }
                    return enabledCheckFirstLogon;
                }
            }
            else
            {
                LogWriter.LogWrite("CheckFirstLogon: creating file and dir " + absolutePath);
                // CreateDirectory also creates any missing parent folders of the workspace path.
                Directory.CreateDirectory(path);
                File.Create(absolutePath).Dispose();
                if (enabledCheckFirstLogon)
                {
                    currentUserDISCONNECTING(LogWriter, messageFirstLogon, allTime, progressBarLab);
                }
                return enabledCheckFirstLogon;
            }
        }
        catch (Exception e)
        {
            // Returning false on error lets the caller go on and apply the associations.
            LogWriter.LogWrite(LogType.Error, "CheckFirstLogon() error on: " + e.Message);
            return false;
        }
    }


    /// <summary>
    /// Stops the logon timer, moves the progress bar to 99, shows the first-logon message, then
    /// logs the user off and exits the process; exceptions are only logged.
    /// </summary>
    private static void currentUserDISCONNECTING(LogWriter LogWriter, String messageFirstLogon, Stopwatch allTime, ProgressBar progressBarLab)
    {

        try
        {

            LogWriter.LogWrite(LogType.Warning, "FIRST LOGON DETECTED FOR CURRENT USER! DISCONNECTING...");
            allTime.Stop();

            LogWriter.LogWrite("END Logon");

            UpdateProgresPRV(99, progressBarLab);

            String messageFirstLogonShow = "This is the first logon for you, i'm going to configure some environment's settings. Please perform a new logon";
            // A configured message that is empty or only whitespace keeps the built-in text.
            if (messageFirstLogon.Trim() != "")
            {
                messageFirstLogonShow = messageFirstLogon.Trim();
            }

            MsgBox.Show(messageFirstLogonShow, "First logon detected", MsgBox.Buttons.OK, MsgBox.Icon.Info, MsgBox.AnimateStyle.FadeIn);

            // Waits two seconds after the message box returns, then requests the logoff and ends
            // the process with code 0.
            Thread.Sleep(2000);
            WindowsLogOff();
            Environment.Exit(0);
            Exit_logoff("", LogWriter);
        }
        catch (Exception e)
        {
            LogWriter.LogWrite(LogType.Error, "FIRST LOGON DETECTED DISCONNECTING ERROR: " + e.Message);
        }
    }

    /// <summary>
    /// Logs off the current user.
    /// </summary>
    /// <returns> return true on successful excecution </returns>
    public static Boolean WindowsLogOff() => ExitWindowsEx(0, 0);


    /// <summary>
    /// Logs the reason, waits five seconds, then closes the Windows Forms message loops and ends
    /// the process with code 0.
    /// </summary>
    static void Exit_logoff(String reason, LogWriter LogWriter)
    {

        LogWriter.LogWrite(reason + " started in 5 sec...");
        Thread.Sleep(5000);
        LogWriter.LogWrite("   end!");
        Application.Exit();
        Environment.Exit(0);
    }

    private static void UpdateProgresPRV(int per, System.Windows.Forms.ProgressBar progressBarLab)
    {

        // A disposed bar is skipped; the value must lie within the bar's Minimum and Maximum or
        // the ProgressBar throws.
        if (progressBarLab.IsDisposed) return;
        progressBarLab.Value = per;
    }

    /// <summary>
    /// Entry point that resolves the user workspace, runs the first-logon check and, only when that
    /// check returns false, applies every enabled file type entry from the configuration.
    /// </summary>
    public static void SetFileAssocProc(
        Utility util, LogWriter LogWriter, String productName, String userName, 
        ConfigSettings currentCfg, SessionInfo currentSession, Boolean isLogonProfiler, Stopwatch allTime,
        ProgressBar progressBarLab, String _message, Boolean enabledCheckFirstLogon)
    {
        //Profiler
        String workSpacePathUsr = "";
        // In profiler mode %APPDATA% is resolved for the session's user through its Sid and
        // session id, otherwise for the running process.
        if (isLogonProfiler)
        {
            workSpacePathUsr = util.replaceEnvUserVariableFull("%APPDATA%", currentSession.Sid, currentSession.SessionID.ToString());

        }
        else
        {
            workSpacePathUsr = util.replaceEnvVariableFull("%APPDATA%");
        }
        workSpacePathUsr = workSpacePathUsr + "\\" + productName;
        LogWriter.LogWrite("User WorkSpace: " + workSpacePathUsr);

        if (!isFirstLogon(workSpacePathUsr, LogWriter, _message, allTime, progressBarLab, enabledCheckFirstLogon))
        {


            LogWriter.LogWrite("Setting FTA...");

            try
            {
                LogWriter.LogWrite("Foreach FTA in currentCfg... START -> Count = " + currentCfg.fileType.Count.ToString());
                foreach (Objects.MyFiletype ft in currentCfg.fileType)
                {
                    // The try sits inside the loop, so an exception in one entry is logged and the
                    // remaining entries still run.
                    try
                    {
                        if (ft.Enable)
                        {
                            LogWriter.LogWrite("Starting FTA: " + ft.App);
                            // Extension and App only: App is passed as the application. The result
                            // code of each call is not used.
                            if (ft.Extension.Length > 0 && ft.App.Length > 0 && ft.Executable.Length == 0 && ft.Command.Length == 0)
                                SetFileTypeAssoc(ft.Extension, ft.App, "", "", workSpacePathUsr, LogWriter, ft.RunOnce);

                            // Extension, App and Executable without Command: Executable is passed
                            // in place of App.
                            if (ft.Extension.Length > 0 && ft.App.Length > 0 && ft.Executable.Length > 0 && ft.Command.Length == 0)
                                SetFileTypeAssoc(ft.Extension, ft.Executable, "", "", workSpacePathUsr, LogWriter, ft.RunOnce);

                            // All four columns: App is applied, while Executable and the quoted
                            // Command are passed along only to be reported by SetFileTypeAssoc;
                            // any other combination of filled columns applies nothing.
                            if (ft.Extension.Length > 0 && ft.App.Length > 0 && ft.Executable.Length > 0 && ft.Command.Length > 0)
                                SetFileTypeAssoc(ft.Extension, ft.App, ft.Executable, "\"" + ft.Command + "\"", workSpacePathUsr, LogWriter, ft.RunOnce);
                        }
                         else
                        {
                            LogWriter.LogWrite("FTA skipped: extension '" + ft.Extension + "' for app '" + ft.App + "' (Enabled = False)");
                        }

                    }
                    catch (Exception e)
                    {
                        LogWriter.LogWrite(LogType.Error, "SFTA_User.SetFileTypeAssoc: " + e.Message);
                    }

                }
                LogWriter.LogWrite("Foreach FTA in currentCfg... END");
            }
            catch (Exception e)
            {
                LogWriter.LogWrite(LogType.Error, "Foreach SFTA_User error: " + e.Message);
            }
        }
    }

}
