/*
 * Service control for the status window and the console. Starting and stopping (install and
 * uninstall through SC) are ProfilerServices' own members; this class adds what those callers
 * need besides: the state of the replication and logon services, asked of the service manager, and
 * the start/stop calls that show their result box only when asked to. The console restarts the
 * services silently after a save, so it passes false.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.ServiceProcess;

public class ProfilerServicesSetup : ProfilerServices
{
    /// <summary>
    /// The service names ProfilerServices creates (StartTCP and StartLOGON).
    /// </summary>
    private const string replicationServiceName = "Vdipreplicationsrv";
    private const string logonServiceName = "Vdiplogonsrv";

    /// <summary>
    /// How long the start call waits for both services to report Running when asked to wait.
    /// </summary>
    private static readonly TimeSpan waitRunningTimeout = TimeSpan.FromSeconds(30);

    public ProfilerServicesSetup(string installDir) : base(installDir)
    {
    }

    public string CheckServiceREPLICATION()
    {
        return CheckService(replicationServiceName);
    }

    public string CheckServiceLOGON()
    {
        return CheckService(logonServiceName);
    }

    /// <summary>
    /// The state of one service as text: Running, Stopped or Paused as the service manager names
    /// them, Starting, Stopping, Pausing or Continuing while it changes, "Not installed" when the
    /// service manager does not know the name, and "Unknown (reason)" when the service manager
    /// cannot be asked at all. It never throws.
    /// </summary>
    private static string CheckService(string serviceName)
    {
        // Stand-in off Windows, where there is no service manager to ask: the service runs when a
        // process of this machine hosts its program (mono-service Vdipreplicationsrv.exe).
        if (Environment.OSVersion.Platform != PlatformID.Win32NT)
        {
            return HostedByAProcess(serviceName + ".exe") ? "Running" : "Stopped";
        }
        try
        {
            using (ServiceController service = new ServiceController(serviceName))
            {
                ServiceControllerStatus status = service.Status;
                switch (status)
                {
                    case ServiceControllerStatus.StartPending:
                        return "Starting";
                    case ServiceControllerStatus.StopPending:
                        return "Stopping";
                    case ServiceControllerStatus.PausePending:
                        return "Pausing";
                    case ServiceControllerStatus.ContinuePending:
                        return "Continuing";
                    default:
                        return status.ToString();
                }
            }
        }
        catch (InvalidOperationException e) when (e.InnerException is Win32Exception && ((Win32Exception)e.InnerException).NativeErrorCode == 1060)
        {
            // ERROR_SERVICE_DOES_NOT_EXIST
            return "Not installed";
        }
        catch (Exception e)
        {
            return "Unknown (" + e.Message + ")";
        }
    }

    /// <summary>
    /// Whether the command line of a running process names the program (Linux: /proc/PID/cmdline).
    /// </summary>
    private static bool HostedByAProcess(string programName)
    {
        foreach (string processDir in Directory.GetDirectories("/proc"))
        {
            try
            {
                foreach (string argument in File.ReadAllText(Path.Combine(processDir, "cmdline")).Split('\0'))
                {
                    if (Path.GetFileName(argument).Equals(programName, StringComparison.OrdinalIgnoreCase)) return true;
                }
            }
            catch (Exception)
            {
                // Not a process folder, or the process has ended meanwhile.
            }
        }
        return false;
    }

    /// <summary>
    /// Installs and starts both services. True when both then report Running or Starting.
    /// </summary>
    public bool StartAllMessageBoxResult(bool showResult)
    {
        return StartAllMessageBoxResult(showResult, false);
    }

    /// <summary>
    /// Installs and starts both services; with showResult the SC output is shown in a box, as
    /// ProfilerServices.StartAllMessageBoxResult() does. With waitRunning it then waits, up to 30
    /// seconds for each, until the services report Running, and only Running counts; without it
    /// Starting counts too. True when both services are up.
    /// </summary>
    public bool StartAllMessageBoxResult(bool showResult, bool waitRunning)
    {
        if (showResult)
        {
            StartAllMessageBoxResult();
        }
        else
        {
            StartTCP();
            StartLOGON();
        }

        if (waitRunning)
        {
            WaitForRunning(replicationServiceName);
            WaitForRunning(logonServiceName);
            return CheckServiceREPLICATION() == "Running" && CheckServiceLOGON() == "Running";
        }
        return IsUp(CheckServiceREPLICATION()) && IsUp(CheckServiceLOGON());
    }

    /// <summary>
    /// Stops and uninstalls both services; with showResult the SC output is shown in a box, as
    /// ProfilerServices.StopAllMessageBoxResult() does. True when neither service is up any more
    /// (stopped, stopping or no longer installed); false also when the state cannot be asked.
    /// </summary>
    public bool StopAllMessageBoxResult(bool showResult)
    {
        if (showResult)
        {
            StopAllMessageBoxResult();
        }
        else
        {
            StopTCP();
            StopLOGON();
        }
        return IsDown(CheckServiceREPLICATION()) && IsDown(CheckServiceLOGON());
    }

    private static bool IsUp(string state)
    {
        return state == "Running" || state == "Starting";
    }

    private static bool IsDown(string state)
    {
        return state == "Stopped" || state == "Stopping" || state == "Not installed";
    }

    /// <summary>
    /// Waits for the service to report Running; a timeout or a service manager that cannot be
    /// asked ends the wait, and the caller's state query then tells what the service is.
    /// </summary>
    private static void WaitForRunning(string serviceName)
    {
        try
        {
            using (ServiceController service = new ServiceController(serviceName))
            {
                service.WaitForStatus(ServiceControllerStatus.Running, waitRunningTimeout);
            }
        }
        catch (Exception)
        {
            // Nothing to add: the state query that follows reports the outcome.
        }
    }
}
