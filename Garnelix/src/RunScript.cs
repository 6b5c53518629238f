/*
 * Runs the scripts of a container's configuration (Objects.MyScripts: File, Once, RunAsAdmin) from
 * the Script folder of the configuration directory. The logon agent runs as LocalSystem and calls
 * it with isLogonProfiler true: it then runs the entries marked RunAsAdmin, for the session's user
 * as selected by Group/NotUserGroup, and keeps the Once markers in that user's
 * %APPDATA%\<product>. The entries without RunAsAdmin are not its own: the agent hands them, already
 * filtered for the user, to the user-side profiler through userconfig.xml, which runs them in the
 * user's context with isLogonProfiler false and the process's own %APPDATA%.
 * A script runs hidden, with the Script folder as working directory, and is waited for. A Once
 * entry leaves <file>.once in the workspace after a run that exits with 0 and is skipped while that
 * marker exists. Every entry has its own try, so one failing script is logged and the next runs.
 */
using System;
using System.Diagnostics;
using System.IO;

public static class RunScript
{
    public static void runScriptProc(Utility util, LogWriter LogWriter, ConfigSettings currentCfg, string configDirectory, string productName, SessionInfo currentSession, bool isLogonProfiler)
    {
        LogWriter.LogWrite("Scripts - start...");
        try
        {
            // The same workspace the file type associations use for their markers.
            string workSpacePathUsr;
            if (isLogonProfiler)
            {
                workSpacePathUsr = util.replaceEnvUserVariableFull("%APPDATA%", currentSession.Sid, currentSession.SessionID.ToString());
            }
            else
            {
                workSpacePathUsr = util.replaceEnvVariableFull("%APPDATA%");
            }
            workSpacePathUsr = Path.Combine(workSpacePathUsr, productName);

            string scriptFolder = Path.Combine(configDirectory, "Script");

            foreach (Objects.MyScripts sc in currentCfg.script)
            {
                try
                {
                    if (!sc.Enable)
                    {
                        LogWriter.LogWrite("Scripts - " + sc.File + " disabled");
                        continue;
                    }
                    if (sc.RunAsAdmin != isLogonProfiler)
                    {
                        LogWriter.LogWrite("Scripts - " + sc.File + (sc.RunAsAdmin ? " runs elevated, in the logon agent" : " runs in the user's context, in the user profiler"));
                        continue;
                    }
                    if (isLogonProfiler && !util.IsInGroupByGroupList(sc.Group, sc.Not, currentSession.UserName))
                    {
                        LogWriter.LogWrite("Scripts - " + sc.File + " not for this user");
                        continue;
                    }

                    string onceFile = Path.Combine(workSpacePathUsr, Path.GetFileName(sc.File) + ".once");
                    if (sc.Once && File.Exists(onceFile))
                    {
                        LogWriter.LogWrite("Scripts - " + sc.File + " already run once");
                        continue;
                    }

                    string scriptFile = Path.Combine(scriptFolder, sc.File);
                    if (!File.Exists(scriptFile))
                    {
                        LogWriter.LogWrite(LogType.Error, "Scripts - file not found: " + scriptFile);
                        continue;
                    }

                    int exitCode = runScriptFile(scriptFile, scriptFolder, LogWriter);
                    if (exitCode == 0 && sc.Once)
                    {
                        Directory.CreateDirectory(workSpacePathUsr);
                        File.WriteAllText(onceFile, DateTime.Now.ToString("s"));
                        LogWriter.LogWrite("Scripts - " + sc.File + " marked as run once: " + onceFile);
                    }
                }
                catch (Exception e)
                {
                    LogWriter.LogWrite(LogType.Error, "Scripts - " + sc.File + ": " + e.Message);
                }
            }
        }
        catch (Exception e)
        {
            LogWriter.LogWrite(LogType.Error, "Scripts - " + e.ToString());
        }
        LogWriter.LogWrite("Scripts - Done.");
    }

    // Starts the script through the interpreter of its kind, waits for it and returns its exit
    // code. A file of another kind is started itself.
    private static int runScriptFile(string scriptFile, string workingDirectory, LogWriter LogWriter)
    {
        string program;
        string arguments;
        switch (Path.GetExtension(scriptFile).ToLowerInvariant())
        {
            case ".ps1":
                program = "powershell.exe";
                arguments = "-NoProfile -NonInteractive -ExecutionPolicy Bypass -File \"" + scriptFile + "\"";
                break;
            case ".vbs":
                program = "cscript.exe";
                arguments = "//NoLogo \"" + scriptFile + "\"";
                break;
            case ".bat":
            case ".cmd":
                // cmd drops the outer pair of quotes after /c, so the quoted path keeps its own.
                program = "cmd.exe";
                arguments = "/c \"\"" + scriptFile + "\"\"";
                break;
            default:
                program = scriptFile;
                arguments = "";
                break;
        }

        LogWriter.LogWrite("Scripts - running " + program + " " + arguments);
        using (Process process = new Process())
        {
            process.StartInfo.FileName = program;
            process.StartInfo.Arguments = arguments;
            process.StartInfo.WorkingDirectory = workingDirectory;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            process.Start();
            process.WaitForExit();
            LogWriter.LogWrite("Scripts - " + scriptFile + " exit code " + process.ExitCode);
            return process.ExitCode;
        }
    }
}
