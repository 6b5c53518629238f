/*
 * Keeps a local configuration directory in step with a server over TCP. startSending checks that
 * the server is reachable, then attaches a handler to the shared static timer that runs syncRound
 * on each tick, while singleSendForConsole pushes one item on demand. Every path ends in
 * RunSession, which opens one connection, authenticates it through SyncChannel and runs
 * ExchangeOne for each listed file and then each listed directory; each exchange is a command line
 * from BuildCommand followed by a transfer in one direction. The item lists, timer, log writer and
 * skip counters are static and so shared by every instance. syncInProgress_ keeps rounds from
 * overlapping, and skipRound turns skipped rounds into at most one warning an hour.
 */
using System;
using System.Threading;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Linq;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.IO;
using System.Management;
using System.Collections;
using System.DirectoryServices;
using System.Security.Principal;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Diagnostics;
using System.Security.AccessControl;
using System.IO.Compression;
using System.Linq.Expressions;
using System.IO.Ports;
using System.ServiceProcess;
using GARNELIX.TcpSyncFile;

public class TcpSyncSend
    {
        /// <summary>
        /// Only a constructor that passes the directory check sets this, and the static session
        /// methods log through the writer of the last such instance.
        /// </summary>
        internal static LogWriter logWriter_;

        internal string configDirectory_;

        internal int TCPport_;

        internal string serverIp_;

        /// <summary>
        /// Timer period in milliseconds, copied into _timer1.Interval by startSending.
        /// </summary>
        internal int timerErase_;

        /// <summary>
        /// Bare names relative to the config directory: ExchangeOne joins them to it with a
        /// backslash, and only the bare name goes on the wire.
        /// </summary>
        internal static string serverFileName = "server.cfg";

        internal static string portFileName = "port.cfg";

        internal static string menuFileName = "menu.cfg";

        internal static string settingsFileName = "settings.cfg";

        internal static string lockFileName = "lock.cfg";

        internal static string licenseFileName = "license.lic";

        internal static string containerFileName = "container.cfg";

        internal static string agentsFileName = "agents.cfg";

        internal static string agentsDynamicFileName = "agents-info.cfg";

        public static string syncFileName = "client.sync";
        
        internal static string scriptDir = "Script";
        internal static string registryDir = "Registry";
        internal static string iconsDir = "Icons";
        internal static string filesDir = "Files";
        /// <summary>
        /// Typed IEnumerable[] but holding strings: RunSession enumerates it with foreach (string
        /// ...), so every element must be a string or the cast throws. The order here is the order
        /// of the file exchanges in a round.
        /// </summary>
        public static IEnumerable[] listSYNCFileCFG = new string[9]
        {
            serverFileName,
            portFileName,
            menuFileName,
            settingsFileName,
            lockFileName,
            licenseFileName,
            containerFileName,
            agentsFileName,
            agentsDynamicFileName
        };

        /// <summary>
        /// Directory names, exchanged after all files with isDirectory set to true.
        /// </summary>
        public static IEnumerable[] listSYNCDirs = new string[4]
        {
            scriptDir,
            registryDir,
            iconsDir,
            filesDir
        };

        /// <summary>
        /// Static and shared: each successful startSending adds another Elapsed handler, and the
        /// interval set by the last call applies.
        /// </summary>
        public static System.Timers.Timer _timer1 = new System.Timers.Timer();

        // Set while a synchronisation round is in progress.
        private static Int32 syncInProgress_ = 0;

        // Thread-safe summary of the rounds skipped while a previous round was
        // still in progress: they only explain why sessions stay down (the
        // server log fills with "connection forcibly closed", which may look
        // like a network problem). Only one summary an hour, and only if there
        // is something to say.
        private static readonly object skipLock_ = new object();
        /// <summary>
        /// These four fields are read and written only under skipLock_, and skipRound resets them
        /// together when it writes a summary.
        /// </summary>
        private static Int32 skippedSinceReport_ = 0;
        /// <summary>
        /// Raised by the timer handler when a round finishes and reset at each summary, so it
        /// covers only the rounds since the last summary.
        /// </summary>
        private static Int64 longestRoundMs_ = 0;
        /// <summary>
        /// MinValue makes the first skip ever report at once, since now minus MinValue is far
        /// beyond 60 minutes.
        /// </summary>
        private static DateTime lastSkipReportUtc_ = DateTime.MinValue;
        /// <summary>
        /// Start of the current counting window, shown in the summary as local HH:mm.
        /// </summary>
        private static DateTime skipCountSinceUtc_ = DateTime.UtcNow;
        private const Int32 SkipReportMinutes = 60;

        // When the current round started, so the summary on the first skipped
        // round can tell a round that is slow from one that is stuck.
        private static DateTime roundStartedUtc_ = DateTime.UtcNow;

        // The lock the console left behind when this client first saw it:
        // logged once, so that a leftover lock stays explained in the log
        // without filling it.
        private string leftoverLockLogged_ = "";

        // Set by stopSending: ends the wait between two reachability checks, so the thread
        // running startSending returns.
        private readonly ManualResetEvent stopRequested_ = new ManualResetEvent(false);
        
        //Init
        public TcpSyncSend(string configDirectory, LogWriter LogWriter, Int32 TCPport, string serverIp, int timerErase)
        {
            // CreateDirectory does nothing for an existing directory. If the directory is still
            // missing, the constructor returns with every field unset and logs through the
            // parameter, not logWriter_.
            System.IO.Directory.CreateDirectory(configDirectory);
            if (!System.IO.Directory.Exists(configDirectory))
            {
                LogWriter.LogWrite(LogType.Error, "ERROR generating directory: " + configDirectory);
                return;
            }
            
            TCPport_ = TCPport;

            configDirectory_ = configDirectory;

            logWriter_ = LogWriter;

            serverIp_ = serverIp;

            timerErase_ = timerErase;

            logWriter_.LogWrite(LogType.Info, "Initializing CLIENT... " + configDirectory_);

        }

        //Send all files to TCP
        public void startSending()
        {
            // Reachability is checked once before arming the timer. When the check fails or
            // throws, the method waits 10 s on the calling thread and tries again, so it
            // blocks the caller until the server answers or stopSending is called.
            bool retrySending = true;
            while (retrySending)
            {
            retrySending = false;
            try
            {
                if (TCPSync.ServerIsReachable(serverIp_, TCPport_))     //'ping'?
                {
                    logWriter_.LogWrite(LogType.Info, "SERVER IS REACHABLE: " + serverIp_ + " on " + TCPport_);

                    // System.Timers.Timer raises Elapsed on thread-pool threads, so a tick can
                    // arrive while the previous handler still runs; the flag check below decides
                    // whether this tick does any work.
                    _timer1.Elapsed += new System.Timers.ElapsedEventHandler((object sender, System.Timers.ElapsedEventArgs e) => {
                        // One round at a time: on a busy server or a slow link
                        // a round lasts longer than the timer, and the
                        // sessions stacking up made the servers drop the whole
                        // burst of connections ("connection forcibly closed").
                        if (System.Threading.Interlocked.CompareExchange(ref syncInProgress_, 1, 0) != 0)
                        {
                            // CompareExchange returned 1, so another round holds the flag and this
                            // tick is only counted as skipped.
                            skipRound();
                            return;
                        }
                        // How long the round really took (the slowest, to be
                        // precise): the summary must be able to tell a round
                        // that is slow from one that never ends.
                        System.Diagnostics.Stopwatch roundWatch = System.Diagnostics.Stopwatch.StartNew();
                        // Set under the lock because skipRound reads it from another thread to
                        // measure how long the running round has lasted.
                        lock (skipLock_) { roundStartedUtc_ = DateTime.UtcNow; }
                        try
                        {
                            syncRound();
                        }
                        finally
                        {
                            // Runs even when syncRound throws, so the longest time is always
                            // recorded and the flag is always cleared for the next tick.
                            lock (skipLock_)
                            {
                                if (roundWatch.ElapsedMilliseconds > longestRoundMs_)
                                    longestRoundMs_ = roundWatch.ElapsedMilliseconds;
                            }
                            System.Threading.Interlocked.Exchange(ref syncInProgress_, 0);
                        }
                    });
                    // The interval is in milliseconds. AutoReset keeps its default of true, so
                    // ticks keep coming every period however long a round takes.
                    _timer1.Interval = timerErase_;

                    logWriter_.LogWrite(LogType.Info, "CLIENT TIMER START...");

                    _timer1.Start();
                }
                else
                {
                    logWriter_.LogWrite(LogType.Error, "SERVER IS NOT REACHABLE: " + serverIp_ + " on " + TCPport_);
                    logWriter_.LogWrite(LogType.Error, "RETRYING SEND-REQ ON 10 seconds...");

                    if (stopRequested_.WaitOne(10000)) return;

                    retrySending = true;
                }
            }
            catch (Exception exTC)
            {
                logWriter_.LogWrite(LogType.Error, "EXCEPTION -> SERVER IS NOT REACHABLE: " + exTC.Message);

                logWriter_.LogWrite(LogType.Error, "RETRYING SEND-REQ ON 10 seconds...");

                if (stopRequested_.WaitOne(10000)) return;

                retrySending = true;
            }
            }

        }

        // A round came in while the previous one was still in progress and was
        // dropped: the first time of the hour says so in the log.
        private void skipRound()
        {
            string message = null;
            lock (skipLock_)
            {
                skippedSinceReport_++;
                DateTime now = DateTime.UtcNow;
                // Example: with the last summary at 10:00, a skip at 10:30 only increments the
                // counter, while a skip at 11:00 or later writes one summary and starts a new
                // window.
                if ((now - lastSkipReportUtc_).TotalMinutes >= SkipReportMinutes)
                {
                    // Takes the larger of the longest finished round and the current round's
                    // running time. Finished rounds of 42 s with the current round at 300 s give
                    // 300.0 s, which shows a stuck round rather than a slow one.
                    double longestSeconds = Math.Max(longestRoundMs_ / 1000.0, (now - roundStartedUtc_).TotalSeconds);
                    message = "CLIENT: synchronisation rounds are taking longer than the " +
                        (_timer1.Interval / 1000.0).ToString("0") + "-second timer, so some are skipped: " +
                        skippedSinceReport_ + " skipped since " +
                        skipCountSinceUtc_.ToLocalTime().ToString("HH:mm") +
                        ", longest round " + longestSeconds.ToString("0.0") + " s. The next summary comes in an hour at the earliest.";
                    // The count just reported includes this skip, so the next window starts from
                    // zero.
                    skippedSinceReport_ = 0;
                    longestRoundMs_ = 0;
                    lastSkipReportUtc_ = now;
                    skipCountSinceUtc_ = now;
                }
            }
            // Logged outside the lock: the log takes its own lock.
            if (message != null)
                logWriter_.LogWrite(LogType.Warning, message);
        }

        // One timer round: waits for the sync file, notes a console lock left
        // behind on this machine, then fetches everything from the server.
        private void syncRound()
        {
            // A false result ends the round with nothing fetched, and no unlock is attempted,
            // since the sync file was not taken.
            bool syncFileFree = WaitFile.WaitForSync(Path.Combine(configDirectory_, syncFileName), false, logWriter_);
            if (!syncFileFree)
            {
                logWriter_.LogWrite(LogType.Info, "CANNOT SYNC, FILE SYNC IS LOCKED...");
                return;
            }

            // A missing or unreadable lock file is only logged, and the round goes on with the
            // content left as it is.
            string lockContent = "";
            try
            {
                if (File.Exists(Path.Combine(configDirectory_, lockFileName)))
                {
                    lockContent = File.ReadAllText(Path.Combine(configDirectory_, lockFileName));
                }
                else
                {
                    logWriter_.LogWrite(LogType.Error, "EXCEPTION -> LOCK FILE NOT EXISTS");
                }
            }
            catch (Exception exL)
            {
                logWriter_.LogWrite(LogType.Error, "EXCEPTION -> LOCK READ: " + exL.Message);
            }

            // The lock only changes what is logged: the fetch below runs whether or not this
            // machine holds an unexpired lock.
            SyncLock.Holder holder = SyncLock.Read(lockContent);
            if (holder.IsHeldBy(TCPSync.GetLocalIPAddress()) && !holder.IsExpired(DateTime.UtcNow))
            {
                // Comparing the full text logs each distinct leftover lock once. Resetting to
                // empty when the lock no longer applies means the same lock showing up again is
                // logged again.
                if (leftoverLockLogged_ != lockContent)
                {
                    leftoverLockLogged_ = lockContent;
                    logWriter_.LogWrite(LogType.Warning, "The console lock on this machine, " + holder.Describe(DateTime.UtcNow) + ", was left behind by a console that is gone: replicating anyway");
                }
            }
            else
            {
                leftoverLockLogged_ = "";
            }

            // With sendToServer false, every listed item is requested with GET HASH.
            startSyncFileOrDir(configDirectory_, TCPport_, serverIp_, false);

            logWriter_.LogWrite("UNLOCKING SYNC FILE");
            // The unlock result is only logged; the round ends either way.
            bool unlocked = WaitFile.UnlockForSync(Path.Combine(configDirectory_, syncFileName));
            logWriter_.LogWrite("UNLOCKING SYNC FILE RESP: " + unlocked);
        }

        //Send single file or dir from console
        public bool singleSendForConsole(string singleFileOrDirName, bool isDirectory)
        {
            // Returns false when the server is unreachable or the check throws; otherwise it
            // returns the session result.
            try
            {
                if (TCPSync.ServerIsReachable(serverIp_, TCPport_))     //'ping'?
                {
                    logWriter_.LogWrite(LogType.Info, "SERVER IS REACHABLE: " + serverIp_ + " on " + TCPport_);

                    // An empty name pushes the whole current list, while a non-empty name is taken
                    // relative to configDirectory_.
                    if (singleFileOrDirName == "")      //Alter with intention to send Files
                    {
                        return startSyncFileOrDir(configDirectory_, TCPport_, serverIp_, true);
                    }
                    else
                    {
                        // The flag picks the list the single name goes into, and so whether it is
                        // sent as DIR or FILE.
                        if(isDirectory)     //Directory
                        {
                            return startSyncSingleDir(singleFileOrDirName, configDirectory_, TCPport_, serverIp_, true);
                        }
                        else                //File
                        {   
                            return startSyncSingleFile(singleFileOrDirName, configDirectory_, TCPport_, serverIp_, true);
                            
                        }
                    }
                }
                else
                {
                    logWriter_.LogWrite(LogType.Error, "SERVER IS NOT REACHABLE: " + serverIp_ + " on " + TCPport_);

                    return false;

                }
            }
            catch (Exception exTC)
            {
                logWriter_.LogWrite(LogType.Error, "EXCEPTION -> SERVER IS NOT REACHABLE: " + exTC.Message);

                return false;

            }
        }

        public void stopSending()
        {
            try
            {
                // Handlers stay attached and a round already running finishes. A later
                // startSending adds one more handler. A startSending waiting to retry returns.
                stopRequested_.Set();
                _timer1.Stop();
            }
            catch (System.Exception exS1)
            {
                logWriter_.LogWrite(LogType.Error, exS1.Message);
            }
        }

        public bool startSyncFileOrDirForConsole(string configDirectory, int TCPport, string serverIp, bool sendToServer, IEnumerable[] listSYNCFileOnSPLASH, IEnumerable[] listSYNCDirsOnSPLASH)
        {
            try
            {
                // Replaces the static lists for good, not just for this call: later timer rounds
                // and empty-name pushes use the new lists.
                listSYNCFileCFG = listSYNCFileOnSPLASH;
                listSYNCDirs = listSYNCDirsOnSPLASH;
        
                return startSyncFileOrDir(configDirectory, TCPport, serverIp, sendToServer);
                
            }
            catch (Exception ex1)
            {
                logWriter_.LogWrite(LogType.Error, ex1.Message);

                return false;
            }
        }
       
        //START SYNC FILES AND DIRCTORIES
        public static bool startSyncFileOrDir(string configDirectory, int TCPport, string serverIp, bool sendToServer)
        {
            // Uses whatever the static lists hold at the moment of the call.
            return RunSession(configDirectory, TCPport, serverIp, sendToServer,
                listSYNCFileCFG, listSYNCDirs);
        }

        public static bool startSyncSingleFile(string singleFilePath, string configDirectory, int TCPport, string serverIp, bool sendToServer)
        {
            // The single item goes through the same session code as a full round, as a one-element
            // file list with no directories.
            return RunSession(configDirectory, TCPport, serverIp, sendToServer,
                new IEnumerable[] { singleFilePath }, null);
        }

        public static bool startSyncSingleDir(string singleDirPath, string configDirectory, int TCPport, string serverIp, bool sendToServer)
        {    
            return RunSession(configDirectory, TCPport, serverIp, sendToServer,
                null, new IEnumerable[] { singleDirPath });
        }

        // One connection for all the exchanges of a round. The item relative
        // path is the wire identity, absolute paths never are.
        private static bool RunSession(string configDirectory, int TCPport, string serverIp,
            bool sendToServer, IEnumerable[] files, IEnumerable[] dirs)
        {
            // Declared outside the try so the outer finally can close it on every path.
            TcpClient clientClass = null;
            try
            {
                // The returned address replaces serverIp both for parsing and in every later log
                // line.
                serverIp = ProfilerServices.ValidateIPAddress(logWriter_, serverIp);
                // A malformed address makes Parse throw, which the outer catch turns into false.
                IPAddress ipAddressServer = IPAddress.Parse(serverIp);
                clientClass = new TcpClient();

                // connectionToServer swallows connect errors, so a failure shows up here only as
                // Connected being false.
                connectionToServer(clientClass, ipAddressServer, TCPport);

                if (!clientClass.Connected)
                {
                    logWriter_.LogWrite(LogType.Error, "CLIENT: not connected to " + serverIp + ":" + TCPport);
                    return false;
                }

                using (NetworkStream netStream = clientClass.GetStream())
                using (NegotiateStream secureStream = SyncChannel.AuthenticateOutgoing(netStream, logWriter_, serverIp, out SyncChannel.PeerInfo peer))
                {
                    // A null stream means authentication did not succeed. Returning inside the
                    // using blocks still disposes netStream and runs the outer finally.
                    if (secureStream == null)
                        return false;

                    logWriter_.LogWrite(LogType.Info, "CLIENT: session opened with " + peer.Describe());

                    System.Diagnostics.Stopwatch roundTrip = System.Diagnostics.Stopwatch.StartNew();
                    // exchanged counts attempts and transferred counts the ones ExchangeOne
                    // reported true. With the default lists, 9 files and 4 directories give 13
                    // exchanged.
                    int exchanged = 0;
                    int transferred = 0;
                    try
                    {
                        // Files come first, then directories, all over the same authenticated
                        // stream. An exception on one item skips the remaining items; the summary
                        // is still logged and the outer catch returns false.
                        if (files != null)
                            foreach (string file in files)
                            {
                                exchanged++;
                                if (ExchangeOne(secureStream, clientClass, file, configDirectory, false, sendToServer)) transferred++;
                            }
                        if (dirs != null)
                            foreach (string dir in dirs)
                            {
                                exchanged++;
                                if (ExchangeOne(secureStream, clientClass, dir, configDirectory, true, sendToServer)) transferred++;
                            }
                    }
                    finally
                    {
                        roundTrip.Stop();
                        // The round summary
                        logWriter_.LogWrite(LogType.Info, "CLIENT: session with " + peer.Name + " done: " + exchanged + " items, " +
                            transferred + " transferred, " + roundTrip.ElapsedMilliseconds + " ms");
                    }
                    // true means the session ran to the end, not that any item changed.
                    return true;
                }
            }
            catch (Exception ex)
            {
                logWriter_.LogWrite(LogType.Error, "CLIENT: sync session failed: " + ex.Message);
                return false;
            }
            finally
            {
                // Close errors are ignored so that GarbageCleaner still runs, and its own failure
                // is only logged.
                try { if (clientClass != null) clientClass.Close(); } catch (Exception) { }
                try { TCPSync.GarbageCleaner(); }
                catch (Exception exG) { logWriter_.LogWrite(LogType.Error, exG.Message); }
            }
        }

        // One exchange inside an open session: the command, then the item sent
        // or received.
        private static bool ExchangeOne(Stream netStream, TcpClient client, string singleFileOrDir,
            string configDirectory, bool isDirectory, bool sendToServer)
        {
            // For example, configDirectory C:\Cfg and menu.cfg give C:\Cfg\menu.cfg, while only
            // menu.cfg goes into the command.
            string singleFileDirPath = Path.Combine(configDirectory, singleFileOrDir);
            TCPSync.sendString(BuildCommand(singleFileOrDir, singleFileDirPath, isDirectory, sendToServer), netStream, logWriter_);
            // Flushes the command onto the stream before the transfer starts.
            netStream.Flush();
            // A PUT is sent unconditionally and counted as transferred, while for a GET the result
            // of getFile decides.
            if (sendToServer)
            {
                TCPSync.sendFile(singleFileDirPath, netStream, logWriter_, isDirectory);
                return true;
            }
            return TCPSync.getFile(client, singleFileDirPath, isDirectory, netStream, logWriter_);
        }

        // The request for one item: command, kind, item and its hash
        private static string BuildCommand(string singleFileOrDir, string singleFileDirPath, bool isDirectory, bool sendToServer)
        {
            // A fetch of menu.cfg yields GET HASH|FILE|menu.cfg|hash, and a push of Icons yields
            // PUT HASH|DIR|Icons|hash. Names must not contain '|', which separates the fields.
            string line = (sendToServer ? "PUT HASH" : "GET HASH") + "|" + (isDirectory ? "DIR" : "FILE");
            // Directories skip the existence check and always carry whatever GetDirectoryHash
            // returns.
            if (isDirectory)
                return line + "|" + singleFileOrDir + "|" + TCPSync.GetDirectoryHash(singleFileDirPath, logWriter_);
            if (File.Exists(singleFileDirPath))
                return line + "|" + singleFileOrDir + "|" + TCPSync.GetFileHash(singleFileDirPath, logWriter_);
            // A missing local file is asked for with the EMPTY marker instead of a hash
            logWriter_.LogWrite(LogType.Warning, "CLIENT: " + singleFileOrDir + " is missing locally, asking the server for a copy");
            return line + "|" + singleFileOrDir + "|EMPTY";
        }

        /* TCP client connection fact */
        public static void connectionToServer(TcpClient client, IPAddress ipAddressServer, int tcpPort)
        {
            // Errors are logged and swallowed, so callers must check client.Connected afterwards,
            // as RunSession does.
            try
            {
                client.Connect(new IPEndPoint(ipAddressServer, tcpPort));
            }
            catch (Exception Excep)
            {
                logWriter_.LogWrite(LogType.Error, Excep.Message);
            }
        }

        /* TCP close connection fact */
        public static bool endConnectionToServer(TcpClient client)
        {
            try
            {

                // Returns true both after closing a connected client and when the client was not
                // connected; it returns false only when closing throws.
                if (client.Connected)
                {
                    client.GetStream().Close();
                    client.Close();
                    client.Dispose();
                    return true;
                }
                return true;
            
            }
            catch (System.Exception e)
            {
                logWriter_.LogWrite(LogType.Error, e.Message);
                return false;
            }
        }

    

    }
