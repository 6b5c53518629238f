/*
 * Runs the product's background services through hidden cmd.exe processes and hands back their
 * output as status text. It also works out from configuration files whether this machine is the
 * replication server and which port to use, and sets window titles, logos and icons from embedded
 * resources. The server lookup reads the server file, resolves its text to an IPv4 address and
 * compares it with the local address. The overload that also reports server-client mode runs that
 * lookup first and only goes further when this machine turned out to be the server. Exit shows the
 * reason, runs the ReleaseBeforeExit callback once and ends the process.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using static System.Environment;

public class ProfilerServices
{
    /// <summary>
    /// Only WM_SETICON is listed, which SetConsoleIcon sends.
    /// </summary>
    public enum WinMessages : uint
    {
        SETICON = 0x0080, // WM_SETICON
    }

    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    private static extern IntPtr SendMessage(IntPtr hWnd, int Msg, int wParam, IntPtr lParam);

    /// <summary>
    /// Directory switched to before the service commands run; an empty or blank value makes
    /// StartService leave out the cd step.
    /// </summary>
    public string installDirProperty = "";
    public ProfilerServices(string _installDirProperty)
    {
        this.installDirProperty = _installDirProperty;
    }

    /// <summary>
    /// Starts the replication service, then the logon service, and shows both status strings in one
    /// message box. The box always appears, because the labels alone make the text non-blank.
    /// </summary>
    public void StartAllMessageBoxResult()
    {
        string message = "";
        message = message + "TCP Service Start: " + this.StartTCP();
        message = message + "\nLOGON Service Start: " + this.StartLOGON();
        if (message.Trim() != "")
        {
            MessageBox.Show(message);
        }
    }
    /// <summary>
    /// Stops in the same order as starting: replication first, then logon. The box is again always
    /// shown, since the labels are never blank.
    /// </summary>
    public void StopAllMessageBoxResult()
    {
        string message = "";
        message = message + "TCP Service Stop: " + this.StopTCP();
        message = message + "\nLOGON Service Stop: " + this.StopLOGON();
        if (message.Trim() != "")
        {
            MessageBox.Show(message);
        }
    }
    /// <summary>
    /// Each wrapper pairs an executable with the service name SC uses; the stop wrappers need only
    /// the name.
    /// </summary>
    public string StartTCP()
    {
        return this.StartService("Vdipreplicationsrv.exe", "Vdipreplicationsrv");
    }
    public string StopTCP()
    {
        return this.StopService("Vdipreplicationsrv");
    }
    public string StartLOGON()
    {
        return this.StartService("Vdiplogonsrv.exe", "Vdiplogonsrv");
    }
    public string StopLOGON()
    {
        return this.StopService("Vdiplogonsrv");
    }
    /// <summary>
    /// Runs service creation and start as one cmd.exe /c command in a hidden window and returns
    /// what the process wrote to standard output. Any exception, from starting the process or from
    /// reading its output, is turned into its message, so callers always receive a string and never
    /// an exception.
    /// </summary>
    public string StartService(string exeName, string newServiceName)
    {
        try
        {
            string cmdGo;
            // With no install directory the command runs in whatever directory cmd.exe starts in and
            // the service program is taken from this program's folder; otherwise the command text
            // begins with a cd to that directory and the service program is taken from there.
            if (this.installDirProperty.Trim() == "")
            {
                cmdGo = "/c SC CREATE \"" + newServiceName + "\" start= auto binpath= \"" + AppDomain.CurrentDomain.BaseDirectory + exeName + "\" && SC START \"" + newServiceName + "\"";
            }
            else
            {
                cmdGo = "/c cd /d \"" + this.installDirProperty + "\" && SC CREATE \"" + newServiceName + "\" start= auto binpath= \"" + Path.Combine(this.installDirProperty, exeName) + "\" && SC START \"" + newServiceName + "\"";
            }
            Process proc = new Process();
            ProcessStartInfo proc_start = new ProcessStartInfo();
            proc_start.WindowStyle = ProcessWindowStyle.Hidden;
            proc_start.FileName = "cmd.exe";                                       // exe
            proc_start.Arguments = cmdGo;
            proc_start.UseShellExecute = false;
            proc_start.CreateNoWindow = true;
            proc_start.RedirectStandardOutput = true;
            proc.StartInfo = proc_start;
            proc.Start();
            return proc.StandardOutput.ReadToEnd();
        }
        catch (Exception ex)
        {
            return ex.Message;
        }
    }
    /// <summary>
    /// Counterpart of StartService: the stop and delete commands go through one hidden cmd.exe /c
    /// call, and the output or the exception message comes back as the result.
    /// </summary>
    public string StopService(string serviceName)
    {
        try
        {
            string cmdGo = "/c SC STOP \"" + serviceName + "\" && SC DELETE \"" + serviceName + "\"";
            Process proc = new Process();
            ProcessStartInfo proc_start = new ProcessStartInfo();
            proc_start.WindowStyle = ProcessWindowStyle.Hidden;
            proc_start.FileName = "cmd.exe";                                       // exe
            proc_start.Arguments = cmdGo;
            proc_start.UseShellExecute = false;
            proc_start.CreateNoWindow = true;
            proc_start.RedirectStandardOutput = true;
            proc.StartInfo = proc_start;
            proc.Start();
            return proc.StandardOutput.ReadToEnd();
        }
        catch (Exception ex)
        {
            return ex.Message;
        }
    }

    /// <summary>
    /// Extends the lookup below with server-client mode. clientByServer can only become true when
    /// this machine is already the server and the extra file names this machine. The text CLIENT,
    /// after trimming, turns the mode off; any other text is resolved like the server address and
    /// compared with the local IPv4 address. A missing file, a non-server machine or any exception
    /// all give false.
    /// </summary>
    public static void getServerAndPortValues(LogWriter LogWriterSERVICE, string configDir, string serverFileName, string portFileName, out String serverIpValue, out bool server, out int portValue, string clientByServerFileName, out bool clientByServer)
    {
        // Runs first so that server, serverIpValue and portValue are assigned before the
        // server-client check reads server.
        getServerAndPortValues(LogWriterSERVICE, configDir, serverFileName, portFileName, out serverIpValue, out server, out portValue);

        try
        {
            if (server)
            {
                if (System.IO.File.Exists(Path.Combine(configDir, clientByServerFileName)))
                {
                    String clientByServerValue = System.IO.File.ReadAllText(Path.Combine(configDir, clientByServerFileName));
                    if (clientByServerValue.Trim() == "CLIENT")
                    {
                        clientByServer = false;                        //this is not a server-client
                        LogWriterSERVICE.LogWrite(LogType.Warning, "This machine IS NOT a server-client server");
                    }
                    else
                    {
                        string ipV4Client = TCPSync.GetLocalIPAddress();
                        IPAddress thisAddress = IPAddress.Parse(ipV4Client);
                        if (clientByServerValue.Trim() == "")
                        {
                            LogWriterSERVICE.LogWrite(LogType.Warning, "Not found ip on " + clientByServerFileName + ": " + clientByServerValue);
                        }
                        // Blank content still reaches validation. It fails the IPv4 shape check
                        // and the DNS host-name check and comes back empty, which cannot equal the
                        // local address because that address has just parsed.
                        clientByServerValue = ValidateIPAddress(LogWriterSERVICE, clientByServerValue);
                        if (ipV4Client == clientByServerValue)
                        {
                            LogWriterSERVICE.LogWrite(LogType.Warning, "This machine IS the Sync server");
                            clientByServer = true;                        //this is a server-client server
                        }
                        else
                        {
                            clientByServer = false;                        //this is not a server-client SERVER but a server-client CLIENT
                        }
                    }
                }
                else
                {
                    clientByServer = false;                           //this is not a server-client server
                }
            }
            else
            {
                clientByServer = false;                              //this is not a server-client
            }
        }
        catch (Exception e)
        {
            clientByServer = false;                            //this is not a server-client
            LogWriterSERVICE.LogWrite(LogType.Error, "Checking server-client exception: " + e.Message);
        }
    }

    /// <summary>
    /// Fills the three outputs from two files in configDir. server is true only when the server
    /// file's trimmed text, resolved by ValidateIPAddress, equals the local IPv4 address string
    /// exactly. A missing file or any exception leaves an empty address and false. The port stays
    /// 3003 when its file is missing, blank or not an integer.
    /// </summary>
    public static void getServerAndPortValues(LogWriter LogWriterSERVICE, string configDir, string serverFileName, string portFileName, out String serverIpValue, out bool server, out int portValue)
    {
        // Defaults for every path that fails below: no server address, not the server, port 3003.
        serverIpValue = "";
        server = false;
        portValue = 3003;
        try
        {
            if (System.IO.File.Exists(Path.Combine(configDir, serverFileName)))
            {
                serverIpValue = System.IO.File.ReadAllText(Path.Combine(configDir, serverFileName));
                string ipV4 = TCPSync.GetLocalIPAddress();
                IPAddress thisAddress = IPAddress.Parse(ipV4);
                if (serverIpValue.Trim() == "")
                {
                    LogWriterSERVICE.LogWrite(LogType.Warning, "Not found ip on " + serverFileName + ": " + serverIpValue);
                }
                serverIpValue = ValidateIPAddress(LogWriterSERVICE, serverIpValue);
                // This is a string comparison, not an address comparison: it matches only when
                // both sides are in the same dotted form. For host names, ValidateIPAddress
                // returns the resolved address's ToString.
                if (ipV4 == serverIpValue)
                {
                    LogWriterSERVICE.LogWrite(LogType.Warning, "This machine IS the Sync server");
                    server = true;
                }
                else
                {
                    server = false;
                }
            }
            else
            {
                serverIpValue = "";
                server = false;
                LogWriterSERVICE.LogWrite(LogType.Error, "Config file not found: " + serverFileName);
            }
        }
        catch (Exception e)
        {
            serverIpValue = "";
            server = false;
            LogWriterSERVICE.LogWrite(LogType.Error, e.Message);
        }

        // The port is read in its own try, so a broken server file does not stop the port from
        // being read, and the reverse.
        try
        {
            if (System.IO.File.Exists(Path.Combine(configDir, portFileName)))
            {
                String portValueStr = System.IO.File.ReadAllText(Path.Combine(configDir, portFileName));
                if (portValueStr.Trim() == "")
                {
                    LogWriterSERVICE.LogWrite(LogType.Error, "Not found server port value");
                    portValue = 3003;
                }
                else
                {
                    // Int32.Parse accepts surrounding whitespace, so a file holding 3010 and a
                    // newline gives 3010. Text such as abc throws, and the catch falls back to
                    // 3003.
                    portValue = Int32.Parse(portValueStr);
                }
            }
            else
            {
                LogWriterSERVICE.LogWrite(LogType.Error, "Not found server port file .cfg");
                portValue = 3003;
            }
        }
        catch (Exception e)
        {
            portValue = 3003;
            LogWriterSERVICE.LogWrite(LogType.Error, "Port file: " + e.Message);
        }
    }

    /// <summary>
    /// Returns the input, trimmed, when it has dotted IPv4 shape. Otherwise, if the text is
    /// a valid DNS host name, it resolves it and returns the first IPv4 address other than
    /// 127.0.0.1. In every other case, including a failed lookup, it logs and returns an empty
    /// string, which callers treat as no server.
    /// </summary>
    public static string ValidateIPAddress(LogWriter LogWriterSERVICE, string serverIpValue)
    {
        serverIpValue = serverIpValue?.Trim();   // a file's line break would pass the shape check
        bool ipIsIp = ValidateIPv4(serverIpValue);
        if (!ipIsIp)
        {
            try
            {
                bool ipIsDns = (Uri.CheckHostName(serverIpValue) == UriHostNameType.Dns);
                if (ipIsDns)
                {
                    IPAddress resolvedAddress = Dns.GetHostEntry(serverIpValue)
                            .AddressList
                            .FirstOrDefault(
                                ip => ip.AddressFamily == AddressFamily.InterNetwork
                                    && ip.GetAddressBytes().Length == 4
                                    && ip.ToString() != "127.0.0.1");
                    if (resolvedAddress != null)
                    {
                        serverIpValue = resolvedAddress.ToString();
                        LogWriterSERVICE.LogWrite(LogType.Warning, "Dns.GetHostEntry.AddressList: FOUND VALID IP ADDRESS -> " + serverIpValue);
                    }
                    else
                    {
                        LogWriterSERVICE.LogWrite(LogType.Error, "Dns.GetHostEntry.AddressList: NO VALID IPV4 ADDRESS FOUND FOR HOST -> " + serverIpValue);
                        serverIpValue = "";
                    }
                }
                else
                {
                    LogWriterSERVICE.LogWrite(LogType.Warning, "Not valid FQDN: " + serverIpValue);
                    serverIpValue = "";
                }
            }
            catch
            {
                LogWriterSERVICE.LogWrite(LogType.Warning, "Error retrieving FQDN: " + serverIpValue);
                serverIpValue = "";
            }
        }
        return serverIpValue;
    }

    private static bool ValidateIPv4(string ipString)
    {
        if (String.IsNullOrWhiteSpace(ipString))
        {
            return false;
        }

        string[] splitValues = ipString.Split('.');
        if (splitValues.Length != 4)
        {
            return false;
        }

        byte tempForParsing;
        return splitValues.All(r => byte.TryParse(r, out tempForParsing));
    }

    /// <summary>
    /// Looks the icon up among the library's embedded resources by the white-label icon name. When
    /// it is absent, it logs a warning and uses the built-in default icon instead, so the window
    /// always gets one.
    /// </summary>
    public static void setProgramIcon(LogWriter LogWriteSetIcon, Whitelabel wl)
    {
        string iconStr = wl.GetIconName;
        System.IO.Stream iconStream = AssemblyPositions.getLibraryResourceStream(AssemblyPositions.getAssemblyIcoPath(), wl.GetIconName);
        if (iconStream != null)
        {
            ProfilerServices.SetConsoleIcon(iconStream);
            LogWriteSetIcon.LogWrite("Set icon... Done.");
        }
        else
        {
            LogWriteSetIcon.LogWrite(LogType.Warning, "Icon not found: " + iconStr);
            ProfilerServices.SetConsoleIcon(new Icon(new MemoryStream(Garnelix.Properties.Resources.ico_default_48)));
        }
    }

    /// <summary>
    /// Sends WM_SETICON to the process's main window twice, with wParam 0 for the small icon and 1
    /// for the large one, so both sizes are replaced. Does nothing outside Windows NT or when the
    /// stream is null.
    /// </summary>
    public static void SetConsoleIcon(System.IO.Stream iconFileStream)
    {
        if (System.Environment.OSVersion.Platform == PlatformID.Win32NT)
        {
            if (iconFileStream != null)
            {
                Icon icon = new Icon(iconFileStream);
                IntPtr mWins = Process.GetCurrentProcess().MainWindowHandle;
                IntPtr rWins = SendMessage(mWins, (int)WinMessages.SETICON, 0, icon.Handle);
                rWins = SendMessage(mWins, (int)WinMessages.SETICON, 1, icon.Handle);
            }
        }
    }
    /// <summary>
    /// Sends the same two messages as the stream overload, for an icon that is already loaded.
    /// </summary>
    public static void SetConsoleIcon(Icon icon)
    {
        if (System.Environment.OSVersion.Platform == PlatformID.Win32NT)
        {
            IntPtr mWins = Process.GetCurrentProcess().MainWindowHandle;
            IntPtr rWins = SendMessage(mWins, (int)WinMessages.SETICON, 0, icon.Handle);
            rWins = SendMessage(mWins, (int)WinMessages.SETICON, 1, icon.Handle);
        }
    }

    /// <summary>
    /// Sets the form title, the optional logo and the form icon from white-label resources; the
    /// logo resource name is the config name plus .logo.png. Failing to load either image is fatal:
    /// Exit shows the reason and ends the process.
    /// </summary>
    public static void setConsoleAllImages(Whitelabel wl, LogWriter logWriter, Form form, PictureBox pictureBoxLogo)
    {
        form.Text = wl.GetProgramName;

        if (pictureBoxLogo != null)
        {
            try
            {
                System.IO.Stream logoStream = AssemblyPositions.getLibraryResourceStream(AssemblyPositions.getAssemblyImagesPath(), wl.GetConfigName + ".logo.png");
                pictureBoxLogo.Image = Image.FromStream(logoStream);
            }
            catch (Exception)
            {
                ProfilerServices.Exit("Unable to get image file", logWriter, form);
            }
        }
        try{
            System.IO.Stream iconStream = AssemblyPositions.getLibraryResourceStream(AssemblyPositions.getAssemblyIcoPath(), wl.GetIconName);
            form.Icon = new Icon(iconStream);
        }
        catch(Exception)
        {
            ProfilerServices.Exit("Unable to get icon file", logWriter, form);
        }
    }
    /// <summary>
    /// Callback that frees held locks before the process ends; Release runs it at most once.
    /// </summary>
    public static Action ReleaseBeforeExit;

    /// <summary>
    /// Shows the reason on the default desktop, logs it as an error, runs the release callback,
    /// then terminates the process with exit code 0 through Environment.Exit.
    /// </summary>
    public static void Exit(string reason, LogWriter LogWriter, Form form)
    {
        MessageBox.Show(reason, form.ProductName, MessageBoxButtons.OK,
                                   MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1,
                                   MessageBoxOptions.DefaultDesktopOnly);

        form.BringToFront();
        LogWriter.LogWrite(LogType.Error, reason);
        Release(LogWriter);
        Application.Exit();
        Environment.Exit(0);
        form.Dispose();
        form.Close();
    }

    /// <summary>
    /// Copies the callback into a local and clears the field before calling it, so a second Exit,
    /// or a callback that itself leads to Exit, does not run the release again. A failing callback
    /// is only logged, so exiting goes ahead.
    /// </summary>
    static void Release(LogWriter LogWriter)
    {
        var release = ReleaseBeforeExit;
        if (release == null) return;

        ReleaseBeforeExit = null;
        try
        {
            release();
        }
        catch (Exception e)
        {
            LogWriter.LogWrite(LogType.Error, "Could not release the locks before exiting: " + e.Message);
        }
    }
}
