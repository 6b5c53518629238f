/*
 * Applies per-user file type associations at logon by running PowerShell scripts embedded as
 * resources, and can log the user off on a first logon instead. SetFileAssocProc works out the
 * user's workspace folder under %APPDATA%, asks isFirstLogon whether to stop, and otherwise passes
 * each configured file type to SetFileTypeAssoc. SetFileTypeAssoc can first resolve an .exe path
 * to a ProgId through getOrSetFtaByExeFullPath, then runs SFTA.ps1 and tells the shell that
 * associations changed. The workspace folder is the shared state: it holds the first_logon.sett
 * marker and one .once marker per applied extension.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Management.Automation;
using System.Threading;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.DirectoryServices.AccountManagement;
using Microsoft.Win32;
using System.Management.Automation.Runspaces;
using Objects;
using System.Net.NetworkInformation;

public class SFTA_User
{
    [DllImport("user32.dll", SetLastError = true)]
    static extern bool ExitWindowsEx(UInt32 uFlags, UInt32 dwReason);
    [DllImport("shell32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    public static extern void SHChangeNotify(uint wEventId, uint uFlags, IntPtr dwItem1, IntPtr dwItem2);

    /// <summary>
    /// Returns 0 when the association was applied or skipped because of its marker, and 2 when any
    /// step failed, with the reason logged; SetFileAssocProc ignores the value.
    /// </summary>
    static public int SetFileTypeAssoc(string extension, string app, string executable, string command, string workSpacePathUsr, LogWriter LogWriter, Boolean runOnce)
    {
        try {
            if (executable.Trim() != "" || executable.Trim() != "") { 
                LogWriter.LogWrite(LogType.Warning, "FTA NOT enabled for additional columns parameters -> executable and command");
            }
            // Every dot is removed from the extension, so ".pdf" and "pdf" both map to the marker
            // "filetype_pdf.once" in the workspace.
            string fileTypeDone = workSpacePathUsr + "\\filetype_" + extension.Replace(".", "") + ".once";
            if(runOnce) LogWriter.LogWrite(LogType.Info, "I am a FTA RunOnce");
            else LogWriter.LogWrite(LogType.Info, "I am NOT a FTA RunOnce");
            // The script runs when the marker is missing, or whenever runOnce is false, in which
            // case the association is applied again at every logon.
            if (!System.IO.File.Exists(fileTypeDone) || (System.IO.File.Exists(fileTypeDone) && !runOnce)) {
				try {
					// Quotes are stripped so that a quoted path such as "C:\Apps\a.exe" can be
					// checked with Path.IsPathRooted and File.Exists.
					string detPath = app.Replace("\"", "").Trim();
					// When app is a rooted path to an existing .exe, SFTA-EXE.ps1 is asked for a
					// ProgId, and that result replaces app before SFTA.ps1 runs. If that step
					// gives no ProgId, the executable path itself is passed.
					if (detPath.ToLower().EndsWith(".exe", StringComparison.OrdinalIgnoreCase) && Path.IsPathRooted(detPath) && File.Exists(detPath)) {
						try {
							LogWriter.LogWrite(LogType.Warning, "I am a .EXE!");
							// The helper gets the unmodified app value, quotes included; when it
							// returns an empty string, the unquoted path is used as the ProgId
							// instead.
							app = getOrSetFtaByExeFullPath(app, extension, LogWriter);
							if (app.Trim() == "") app = detPath;
						} catch (Exception ex) {
							LogWriter.LogWrite(LogType.Error, "ERROR PS1 .exe -> " + ex.Message);
						}
					}

					string ps1Name = "SFTA.ps1";
					LogWriter.LogWrite("Reading FTA " + ps1Name);
					var ps1 = AssemblyPositions.getLibraryResourceStream(AssemblyPositions.getAssemblyPs1Path(), ps1Name);
					LogWriter.LogWrite("Starting FTA -> File type " + extension);
					string script;
					using (StreamReader sr = new StreamReader(ps1)) { script = sr.ReadToEnd(); }
					using (PowerShell powerShellInstance = PowerShell.Create()) {
						try {
							powerShellInstance.AddScript(script);
							powerShellInstance.AddParameter("ProgId", app.Trim());
							// Normalises the extension to exactly one leading dot: "pdf" and
							// ".pdf" both become ".pdf", while "tar.gz" becomes ".targz".
							powerShellInstance.AddParameter("Extension", "." + extension.Replace(".", "").Trim());
							powerShellInstance.Invoke();

							// Errors written to the PowerShell error stream count as failure even
							// when no exception is thrown; the marker is not written, so the next
							// run tries again.
							if (powerShellInstance.HadErrors) {
								foreach (ErrorRecord strError in powerShellInstance.Streams.Error) {
									LogWriter.LogWrite("" + strError);
								}
								return 2;
							}
						} catch (Exception ex) {
							LogWriter.LogWrite(LogType.Error, ex.Message);
							return 2;
						}
					}

					// Tell explorer that file association changed.
					SHChangeNotify(0x08000000, 0x0000, IntPtr.Zero, IntPtr.Zero);
					LogWriter.LogWrite(" FTA " + extension + " imported successfully");
                    // The marker is written only after the script succeeded; if creating it fails,
                    // 0 is still returned, and a runOnce entry is simply applied again next time.
                    try
                    {
                        using (FileStream fs = File.Create(fileTypeDone)) { }
                    }
                    catch (Exception ex)
                    {
                        LogWriter.LogWrite(LogType.Error, "Error creating file '" + fileTypeDone + "': " + ex.Message);
                    }
					return 0;
				} catch (Exception e) {
					LogWriter.LogWrite(LogType.Error, "FTA: " + e.Message);
					return 2;
				}
			}
            LogWriter.LogWrite(" FTA " + extension + " already imported");
            return 0;
        } catch (Exception e) {
            LogWriter.LogWrite(LogType.Error, "Error on SFTA " + e.Message);
            return 2;
        }

    } //END setFileTypeAssoc

    /// <summary>
    /// Runs SFTA-EXE.ps1 with the same ProgId and Extension parameters and returns the first object
    /// of its output as a string; any error record, empty output or exception gives "".
    /// </summary>
    static public string getOrSetFtaByExeFullPath(string app, string extension, LogWriter LogWriter) {
        try
        {
            LogWriter.LogWrite("Reading SFTA-EXE for setting .EXE");
            string ps1Name = "SFTA-EXE.ps1";
            LogWriter.LogWrite("Reading " + ps1Name);
            var ps1 = AssemblyPositions.getLibraryResourceStream(AssemblyPositions.getAssemblyPs1Path(), ps1Name);
            LogWriter.LogWrite("Starting SFTA-EXE -> File type " + extension);
            string script;
            using (StreamReader sr = new StreamReader(ps1)) { script = sr.ReadToEnd(); }
            using (PowerShell powerShellInstance = PowerShell.Create())
            {
                try
                {
                    powerShellInstance.AddScript(script);
                    powerShellInstance.AddParameter("ProgId", app.Trim());
                    powerShellInstance.AddParameter("Extension", "." + extension.Replace(".", "").Trim());
                    Collection<PSObject> PSOutput = powerShellInstance.Invoke();

                    if (powerShellInstance.HadErrors)
                    {
                        foreach (ErrorRecord strError in powerShellInstance.Streams.Error)
                        {
                            LogWriter.LogWrite(LogType.Error, "" + strError);
                        }
                        return "";
                    }
                    if (PSOutput.Count > 0)
                    {
                        // Only the first pipeline object is used; any later output objects are
                        // ignored.
                        string output = PSOutput[0].ToString();
                        LogWriter.LogWrite(" SFTA-EXE " + extension + " created successfully ---> " + output);
                        return output;
                    }
                    else
                    {
                        LogWriter.LogWrite(LogType.Error, "SFTA-EXE is empty!");
                        return "";
                    }
                }
                catch (Exception ex)
                {
                    LogWriter.LogWrite(LogType.Error, "ERROR SFTA-EXE PS1: " + ex.Message);
                    return "";
                }
            } // end using
        }
        catch (Exception e)
        {
            LogWriter.LogWrite(LogType.Error, "ERROR SFTA-EXE: " + e.Message);
            return "";
        }
    }

    /// <summary>
    /// Returns true only when the marker file first_logon.sett did not exist and was just created
    /// while enabledCheckFirstLogon is set.
    /// The workspace directory is created when it is missing. Any exception returns false, so
    /// association setup then goes ahead.
    /// </summary>
    public static bool isFirstLogon(string path, LogWriter LogWriter, string messageFirstLogon, Stopwatch allTime, ProgressBar progressBarLab, Boolean enabledCheckFirstLogon) {
        try {

            string firstLogonPath = path + "\\first_logon.sett";
            if (Directory.Exists(path))
            {
                if (File.Exists(firstLogonPath)) {
                    LogWriter.LogWrite("CheckFirstLogon: skip creation of file " + firstLogonPath);
                    return false;
                }

                LogWriter.LogWrite("CheckFirstLogon: creating file " + firstLogonPath);
                // The stream returned by File.Create is disposed at once; an empty file is enough.
                File.Create(firstLogonPath).Dispose();
                // With the check disabled, the marker is still written and false is returned, so
                // the caller applies the associations on that first logon.
                if (enabledCheckFirstLogon) { 
                    // Shows a message and then requests a Windows logoff.
                    currentUserDISCONNECTING(LogWriter, messageFirstLogon, allTime, progressBarLab);
                }
                return enabledCheckFirstLogon;
            }
            else
            {
                LogWriter.LogWrite("CheckFirstLogon: creating file and dir "+ firstLogonPath);
                Directory.CreateDirectory(path);
                File.Create(firstLogonPath).Dispose();
                if (enabledCheckFirstLogon) {
                    currentUserDISCONNECTING(LogWriter, messageFirstLogon, allTime, progressBarLab); 
                }
                return enabledCheckFirstLogon;
            }
         
        }  catch (Exception e) {
            LogWriter.LogWrite(LogType.Error, "CheckFirstLogon() error on: " + e.Message);
            return false;
        }
    }

    /// <summary>
    /// Stops the overall stopwatch, sets the progress bar to 99, and shows either the configured
    /// message or the built-in one when the configured text is blank. After a two-second pause it
    /// requests logoff and ends the process with Environment.Exit(0).
    /// </summary>
    private static void currentUserDISCONNECTING(LogWriter LogWriter, string messageFirstLogon, Stopwatch allTime, ProgressBar progressBarLab) {
        try {

            LogWriter.LogWrite(LogType.Warning, "FIRST LOGON DETECTED FOR CURRENT USER! DISCONNECTING...");
            allTime.Stop();
            LogWriter.LogWrite("END Logon");
            UpdateProgresPRV(99, progressBarLab);
            string message = "This is the first logon for you, i'm going to configure some environment's settings. Please perform a new logon";
            if (messageFirstLogon.Trim() != "")
            {
                message = messageFirstLogon.Trim();
            }
            MsgBox.Show(message, "First logon detected", MsgBox.Buttons.OK, MsgBox.Icon.Info, MsgBox.AnimateStyle.FadeIn);
            Thread.Sleep(2000);
            WindowsLogOff();
            Environment.Exit(0);
            Exit_logoff("", LogWriter);
        } catch (Exception e) {
            LogWriter.LogWrite(LogType.Error, "FIRST LOGON DETECTED DISCONNECTING ERROR: " + e.Message);
        }

    }

    /// <summary>
    /// Flag 0 for ExitWindowsEx is a plain logoff; the call only starts the logoff and returns
    /// false if the request could not be started.
    /// </summary>
    public static bool WindowsLogOff() {
        return ExitWindowsEx(0, 0);
    }

    /// <summary>
    /// Logs the reason, waits five seconds, then closes the WinForms application and exits the
    /// process with code 0.
    /// </summary>
    private static void Exit_logoff(string reason, LogWriter LogWriter) {

        LogWriter.LogWrite(reason + " started in 5 sec...");
        Thread.Sleep(5000);
        LogWriter.LogWrite("   end!");
        Application.Exit();
        Environment.Exit(0);

    }

    /// <summary>
    /// ProgressBar.Value throws ArgumentOutOfRangeException outside Minimum..Maximum; 99 fits the
    /// default range of 0 to 100.
    /// </summary>
    private static void UpdateProgresPRV(int per, ProgressBar progressBarLab) {
        // adding a check to see if the control has been disposed
        if (progressBarLab.IsDisposed) return;
        // setting the position of progress bar
        progressBarLab.Value = per;
    } 

    public static void SetFileAssocProc(Utility util, LogWriter LogWriter, string productName, string userName, ConfigSettings currentCfg, SessionInfo currentSession, Boolean isLogonProfiler, Stopwatch allTime, ProgressBar progressBarLab, string _message, Boolean enabledCheckFirstLogon) {

        // In logon-profiler mode, %APPDATA% is expanded for the session's SID and session ID;
        // otherwise the running process's own environment is used.
        string appData = "";
        if (isLogonProfiler) { 
            appData = util.replaceEnvUserVariableFull("%APPDATA%", currentSession.Sid, currentSession.SessionID.ToString());
        } else { 
            appData = util.replaceEnvVariableFull("%APPDATA%");
        }

        // For example, productName "Tools" gives "<AppData>\Tools", which is used both for the
        // first-logon marker and the .once markers.
        appData = appData + "\\" + productName; 
        LogWriter.LogWrite("User WorkSpace: " + appData);
        //Se la cartella workspace siamo nel primo logon, quindi fermiamo tutto, no fta e esco
        if (!isFirstLogon(appData, LogWriter, _message, allTime, progressBarLab, enabledCheckFirstLogon))
        {

            LogWriter.LogWrite("Setting FTA...");
            try
            {
                LogWriter.LogWrite("Foreach FTA in currentCfg... START -> Count = " + currentCfg.fileType.Count.ToString());
                foreach (MyFiletype f in currentCfg.fileType)
                {
                    // A try block around each entry keeps one failing entry, for example one with
                    // a null field, from stopping the entries after it.
                    try {
                        LogWriter.LogWrite("Starting FTA: " + f.App);

                        // Entries with an empty App, or with a Command but no Executable, match
                        // none of the three cases and are skipped. With only App set, App is the
                        // ProgId; with an Executable but no Command, the Executable is passed as
                        // the ProgId instead.
                        if (f.Extension.Length > 0 && f.App.Length > 0 && f.Executable.Length == 0 && f.Command.Length == 0)
                            SFTA_User.SetFileTypeAssoc(f.Extension, f.App, "", "", appData, LogWriter, f.RunOnce);
                        if (f.Extension.Length > 0 && f.App.Length > 0 && f.Executable.Length > 0 && f.Command.Length == 0)
                            SFTA_User.SetFileTypeAssoc(f.Extension, f.Executable, "", "", appData, LogWriter, f.RunOnce);
                        if (f.Extension.Length > 0 && f.App.Length > 0 && f.Executable.Length > 0 && f.Command.Length > 0) {
                            // When all fields are set, the quoted command and the executable reach
                            // SetFileTypeAssoc, which only logs a warning for them and still
                            // applies App as the ProgId.
                            string _command = '"' + f.Command +'"';
                            SFTA_User.SetFileTypeAssoc(f.Extension, f.App, f.Executable, _command, appData, LogWriter, f.RunOnce);
                        }

                    } catch (Exception e)
                    {
                        LogWriter.LogWrite(LogType.Error, "SFTA_User.SetFileTypeAssoc: " + e.Message);
                    }
                    
                }
                LogWriter.LogWrite("Foreach FTA in currentCfg... END");
            } catch (Exception e)
            {
                LogWriter.LogWrite(LogType.Error, "Foreach SFTA_User error: " + e.Message);
            }
        }
    }
}
