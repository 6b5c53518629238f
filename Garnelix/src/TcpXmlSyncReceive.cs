/*
 * Accepts TCP connections from machines on the network and serves each one on its own background
 * thread, up to a fixed number at a time. Each session answers a sequence of GET and PUT commands;
 * each command compares a hash sent by the client with the hash of the local file or folder, and
 * content moves only when they differ. Before a session is authenticated, the caller's address,
 * hardware address and resolved name are written into two XML agent lists under one process-wide
 * lock, with a short retry when the files are busy. Names come from a reverse DNS cache that is
 * filled in the background, so a first connection records an unknown name. A write to the lock
 * file goes through an arbitration step under a separate lock instead of the plain file transfer,
 * so two simultaneous writers cannot both win.
 */
using Microsoft.Win32;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;


/// <summary>
/// Instance fields hold the directory and port given to the constructor. The log writer, the locks,
/// the name cache and serverCn are static, so every instance in the process shares them, and the
/// last constructed instance sets the log writer that all of them use.
/// </summary>
public class TcpXmlSyncReceive
{
    internal static LogWriter logWriter_;
    internal string configDirectory_;
    internal int TCPport_;
    /// <summary>
    /// Only stop touches this client. It starts unconnected, and inside HandleClient the parameter
    /// of the same name hides it.
    /// </summary>
    internal static TcpClient serverCn = new TcpClient();

    // stop() ends the accept loop: it sets this and closes the listener the loop waits on, under
    // one lock so that no listener starts after it
    private static readonly ManualResetEvent stopped_ = new ManualResetEvent(false);
    private static readonly object listenerLock_ = new object();
    private static TcpListener listener_;

    // a client that goes silent must not keep a thread and a slot for good
    private const int SocketTimeoutMilliseconds = 120000;

    /// <summary>
    /// Counted against activeClients_ in the accept loop: a connection that would make the count
    /// exceed this value is closed straight away.
    /// </summary>
    private const int MaxConcurrentClients = 32;

    // how long a resolved name is kept before it is looked up again
    private const int NomeValidoMinuti = 10;

    /// <summary>
    /// Win32 ARP lookup from the IP Helper library. GetMacAddressFromArp passes the address as a
    /// 32-bit value and reads up to six bytes back, with 0 as the success code.
    /// </summary>
    [DllImport("iphlpapi.dll", EntryPoint = "SendARP", ExactSpelling = true)]
    private static extern int SendARP(uint DestIP, uint SrcIP, byte[] pMacAddr, ref uint PhyAddrLen);

    /// <summary>
    /// Number of sessions whose thread has started and not yet finished. It is changed only through
    /// Interlocked, because the accept loop and the client threads update it concurrently.
    /// </summary>
    private int activeClients_ = 0;

    /// <summary>
    /// Both names are joined to the served directory with a backslash in HandleClient and passed to
    /// CheckAgentOnAgentsListAsync.
    /// </summary>
    internal static string agentsStaticFileName = "agents.cfg";
    internal static string agentsDynamicFileName = "agents-info.cfg";

    // the console lock file: unlike any other file, a write to it is arbitrated
    internal static string lockFileName = "lock.cfg";

    /// <summary>
    /// Serialises lock-file arbitration only; agent-list writes use _fileLockObj, so the two never
    /// wait on each other. Both are static, so they hold across every instance in this process but
    /// not across processes.
    /// </summary>
    private static readonly object _lockArbitration = new object();
    private static readonly object _fileLockObj = new object();


    // one answer of the name cache below
    private sealed class NomeRisolto
    {
        /// <summary>
        /// Last name obtained, or null while none has arrived yet; "Unknown" is stored when the
        /// lookup threw.
        /// </summary>
        public string Nome;
        public DateTime QuandoUtc;
        /// <summary>
        /// True while a background lookup for this address is running, so further callers do not
        /// start a second one.
        /// </summary>
        public bool InCorso;
    }


    // reverse DNS answers per address, looked up in the background
    private static readonly object nomiLock_ = new object();
    /// <summary>
    /// Keyed by the address string. Entries are added on first sight and none is ever removed.
    /// Every read or write of an entry's fields happens under nomiLock_, because lookups finish on
    /// pool threads.
    /// </summary>
    private static readonly Dictionary<string, NomeRisolto> nomi_ = new Dictionary<string, NomeRisolto>();


    /// <summary>
    /// The fields, including the static log writer, are set only when the directory exists after
    /// CreateDirectory. The error is reported through the parameter because logWriter_ is not yet
    /// assigned at that point.
    /// </summary>
    public TcpXmlSyncReceive(string configDirectory, LogWriter LogWriter, int TCPport)
    {
        Directory.CreateDirectory(configDirectory);
        if (!Directory.Exists(configDirectory))
            LogWriter.LogWrite(LogType.Error, "ERROR generating directory: " + configDirectory);
        else
        {
            TCPport_ = TCPport;
            configDirectory_ = configDirectory;
            logWriter_ = LogWriter;
            stopped_.Reset();
            logWriter_.LogWrite(LogType.Info, "Initializing SERVER... " + configDirectory_);
        }
    }

    /// <summary>
    /// Blocks the calling thread until stop() is called.
    /// </summary>
    public void startListening()
    {
        logWriter_.LogWrite(LogType.Info, "SERVER RESPONSE: Starting receiver... " + configDirectory_);
        startListenFileOrDirAsync(configDirectory_, TCPport_);
    }

    /// <summary>
    /// Returns only after stop(). The outer loop rebuilds the listener after any failure, waiting
    /// ten seconds between tries, and the inner loop accepts clients one after another, handing
    /// each to a thread of its own.
    /// </summary>
    public void startListenFileOrDirAsync(string directoryPath, int TCPport)
    {
        // This method runs until stop(). If the listener fails, log the error and retry.
        while (!stopped_.WaitOne(0))
        {
            TcpListener tcpListener = null; // Dichiarato fuori per poter fare Stop() nel finally
            try
            {
                // IPAddress.Any binds every local interface. A Start failure, such as the port
                // already being in use, lands in the catch below and is retried.
                tcpListener = new TcpListener(IPAddress.Any, TCPport);
                lock (listenerLock_)
                {
                    if (stopped_.WaitOne(0)) break;
                    tcpListener.Start();
                    listener_ = tcpListener;
                }
                logWriter_.LogWrite(LogType.Info, "SERVER: Listening on ALL interfaces (0.0.0.0):" + TCPport.ToString());
                while (true)
                {
                    // Blocks until a client connects. Any exception here leaves the inner loop,
                    // and the listener is then rebuilt.
                    TcpClient client = tcpListener.AcceptTcpClient();

                    // The count is incremented first and tested afterwards, so two accepts can
                    // never both slip under the limit. With 32 sessions running, the next one
                    // raises the count to 33, sees 33 > 32, puts it back to 32 and closes the
                    // connection.
                    if (Interlocked.Increment(ref activeClients_) > MaxConcurrentClients)
                    {
                        Interlocked.Decrement(ref activeClients_);

                        string origine = DescribeRemote(client);
                        logWriter_.LogWrite(LogType.Warning, "SERVER: refused connection from " + origine
                            + ": " + MaxConcurrentClients + " synchronisations already running");

                        try { client.Close(); } catch (Exception) { /* connection already closed */ }
                        continue;
                    }

                    // Set before the thread starts so every read and write in the session is
                    // bounded: a single wait longer than two minutes fails instead of holding the
                    // thread and its slot.
                    client.ReceiveTimeout = SocketTimeoutMilliseconds;
                    client.SendTimeout = SocketTimeoutMilliseconds;

                    // Background threads do not keep the process alive. The finally releases the
                    // slot however HandleClient ends, including when it throws.
                    new Thread(() =>
                    {
                        try { HandleClient(client, directoryPath); }
                        finally { Interlocked.Decrement(ref activeClients_); }
                    })
                    { IsBackground = true }.Start();
                }
            }
            catch (Exception ex)
            {
                if (stopped_.WaitOne(0)) break;     // stop() closed the listener
                // Only the message is logged. The finally below stops the listener so the port is
                // free before the next Start.
                logWriter_.LogWrite(LogType.Error, "SERVER RESPONSE: Listener ERROR: " + ex.Message);
                logWriter_.LogWrite(LogType.Error, "RETRYING LISTEN IN 10 seconds...");
            }
            finally
            {
                // close the port so the port/pseudo can be freed if we are restarting the listener
                if (tcpListener != null) { try { tcpListener.Stop(); } catch (Exception) { /* listener close failed */ } }
            }
            // Reached only after an exception, since the inner loop has no other exit; stop() ends
            // the wait.
            stopped_.WaitOne(10000);
        }
    }



    /// <summary>
    /// RemoteEndPoint can throw once the socket is closed or disposed, so this still yields a log
    /// line for a connection that is already gone.
    /// </summary>
    private static string DescribeRemote(TcpClient client)
    {
        try
        {
            return client.Client.RemoteEndPoint.ToString();
        }
        catch (Exception)
        {
            return "unknown";
        }
    }

    /// <summary>
    /// Takes the name between the prefix and the next '|'. For "GET HASH|FILE|a.cfg|abc" with
    /// prefix "GET HASH|FILE|", the rest is "a.cfg|abc" and the result is "a.cfg". Without a
    /// following '|' the result is the empty string. The command must start with the prefix,
    /// because the cut is made by the prefix's length.
    /// </summary>
    private static string ExtractName(string command, string prefix)
    {
        string rest = command.Substring(prefix.Length);
        int end = rest.IndexOf('|');
        return end < 0 ? string.Empty : rest.Substring(0, end);
    }

    // whatever name arrives must be checked before it is handed to the file system
    private string ResolveOrRefuse(string name, bool isDirectory, string configDirectory, string ipAddress, string operation)
    {
        string esito;
        // ResolveInside returns null to refuse and gives its reason in esito. Every caller ends
        // the session on null, so a refused name never reaches a file operation.
        string risolto = SyncNameGuard.ResolveInside(configDirectory, name, isDirectory, out esito);
        if (risolto == null)
            logWriter_.LogWrite(LogType.Warning, "SERVER: refused " + operation + " '" + name + "' from " + ipAddress + ": " + esito);
        return risolto;
    }

    /// <summary>
    /// Disposal of the client, its stream and the authenticated channel is left to the using
    /// blocks, so the socket is closed whichever way the session ends.
    /// </summary>
    private void HandleClient(TcpClient serverCn, string directoryPath)
    {
        try
        {
            using (serverCn)
            using (NetworkStream cnStream = serverCn.GetStream())
            {
                // The agent lists are updated from this address before authentication, so every
                // accepted connection is recorded even if the channel is refused below. A failure
                // there is logged and the session still goes on.
                IPEndPoint remoteEndPoint = (IPEndPoint)serverCn.Client.RemoteEndPoint;
                string ipAddress = remoteEndPoint.Address.ToString();
                //check if a new agents has connected, and so we have to Add to agents list
                try { CheckAgentOnAgentsListAsync(ipAddress, Path.Combine(directoryPath, agentsStaticFileName), Path.Combine(directoryPath, agentsDynamicFileName)); }
                catch (Exception ex) { logWriter_.LogWrite(LogType.Error, "Exception on checking agent on agents list: " + ex.Message); }

                SyncChannel.PeerInfo peer;
                // Every command after this point is read and answered through the authenticated
                // channel, not the raw network stream.
                using (NegotiateStream channel = SyncChannel.AuthenticateIncoming(cnStream, logWriter_, ipAddress, out peer))
                {
                if (channel == null) return;     // the refusal has been logged already

                logWriter_.LogWrite(LogType.Info,
                    "SERVER: session opened by " + peer.Describe() + " [thread " + Thread.CurrentThread.ManagedThreadId + "]");
                Stopwatch sessionClock = Stopwatch.StartNew();
                int commands = 0;
                int transfers = 0;
                try
                {
                    // Each call handles one command and returns false to end the loop. A closed
                    // stream, a refused name or an unknown command all end the session, and that
                    // last call is not counted.
                    while (HandleOneCommand(serverCn, channel, directoryPath, peer, ref transfers))
                        commands++;            // one client may use several commands in a row
                }
                finally
                {
                    sessionClock.Stop();
                    logWriter_.LogWrite(LogType.Info,
                        "SERVER: session with " + peer.Name + " ended: " + commands + " commands, " + transfers
                        + " transferred, " + sessionClock.ElapsedMilliseconds + " ms [thread " + Thread.CurrentThread.ManagedThreadId + "]");
                }
                }   // the readable port closes with the session
            }
        }
        catch (Exception ex)
        {
            logWriter_.LogWrite(LogType.Error, "Error handling client session: " + ex.Message);
        }
        finally
        {
            // Runs after every session, whatever the outcome, with its own catch so a failure
            // there does not escape the client thread.
            try { TCPSync.GarbageCleaner(); } catch (Exception ex) { logWriter_.LogWrite(LogType.Error, "GarbageCleaner Error: " + ex.Message); }
        }
    }


    // WHO HOLDS THE CONSOLE SHARE, decided once, together, for everyone
    //
    // The console writes a plain name; this computer writes what that
    // name is worth NOW - taken if free, renewed if it is its own, refused
    // when it is someone else's.
    //
    // It is read-check-write under one lock:
    // the server can answer two clients at once, and exactly one write
    // may carry each observed state forward
    private bool ArbitrateLock(TcpClient serverCn, Stream netStream, string filePath,
        string callerAddress, SyncChannel.PeerInfo peer)
    {
        // The new lock content follows the command as one more string: Base64 of UTF-8 text. It is
        // read whatever the hashes say, because the lock branch returns before any hash
        // comparison.
        string requested = TCPSync.getString(serverCn, netStream, logWriter_);
        if (requested == null) return false;          // the stream dropped mid-command: nothing to answer to

        string requestedText;
        try
        {
            // Blank input stands for an empty text. Anything that is not valid Base64 is refused,
            // and the session goes on because the caller returns true regardless.
            requestedText = requested.Trim().Length == 0
                ? ""
                : Encoding.UTF8.GetString(Convert.FromBase64String(requested));
        }
        catch (FormatException ex)
        {
            logWriter_.LogWrite(LogType.Warning, "SERVER: refused a lock change from " + peer.Name + ": the content is not readable - " + ex.Message);
            return false;
        }

        // Reading the held content, checking it and writing the new content must happen inside one
        // lock. If two clients both read a free lock before either wrote, both would be told they
        // had taken it.
        lock (_lockArbitration)
        {
            string held = "";
            try { if (File.Exists(filePath)) held = File.ReadAllText(filePath); }
            catch (Exception ex)
            {
                logWriter_.LogWrite(LogType.Error, "SERVER: cannot read the lock file: " + ex.Message);
                return false;
            }

            var current = SyncLock.Read(held);
            var desired = SyncLock.Read(requestedText);
            DateTime now = DateTime.UtcNow;

            string refusal;
            // MayReplace can allow the change and still fill refusal with a note; that note is
            // appended to the success log line below.
            if (!SyncLock.MayReplace(current, desired, callerAddress, peer.Name, now, out refusal))
            {
                logWriter_.LogWrite(LogType.Warning, "SERVER: refused the lock to " + peer.Name + " (" + callerAddress + "): " + refusal);
                return false;
            }

            // A request without a taking time is stamped with the current time, so a first take
            // records when it happened.
            DateTime since = desired.TakenUtc == DateTime.MinValue ? now : desired.TakenUtc;
            // The written text is rebuilt from the parsed request and the authenticated peer name
            // rather than copied from what the client sent.
            string accepted = desired.IsFree ? SyncLock.Free : SyncLock.Compose(desired.Address, since, peer.Name);

            // Content identical after trimming skips the write and reports no transfer. A renewal
            // that changes only the stamped time is still written.
            if (held.Trim() == accepted.Trim()) return false;   // unchanged: nothing to write

            try { File.WriteAllText(filePath, accepted); }
            catch (Exception ex)
            {
                logWriter_.LogWrite(LogType.Error, "SERVER: cannot write the lock file: " + ex.Message);
                return false;
            }
            // Reported as renewed when the current content is already held by the requested
            // address, and as taken otherwise; a release names the caller's address.
            string fate = desired.IsFree
                ? "released by " + callerAddress
                : (current.IsHeldBy(desired.Address) ? "renewed by " : "taken by ") + desired.Describe(now);
            logWriter_.LogWrite(LogType.Info, "SERVER: console lock " + fate + (refusal == null ? "" : " - " + refusal));
            return true;
        }
    }

    // one command of many: returns false when the client has nothing more to ask
    private bool HandleOneCommand(TcpClient serverCn, Stream netStream, string directoryPath,
                                  SyncChannel.PeerInfo peer, ref int transfers)
    {
        string ipAddress = peer.Address;
        // Each command is one string; null means the client closed the session, so the caller's
        // loop stops.
        string request = TCPSync.getString(serverCn, netStream, logWriter_);
        if (request == null) return false;                 // peer closed the session

        // The client appends its own hash after the name, so a request equals the reply built
        // below exactly when both sides hold the same content. For example, "GET HASH|DIR|conf|h1"
        // against a local hash h1 sends nothing, while against h2 it sends the folder.
        string prefixGetHashDir  = "GET HASH|DIR|";
        string prefixGetHashFile = "GET HASH|FILE|";
        string prefixPutHashDir  = "PUT HASH|DIR|";
        string prefixPutHashFile = "PUT HASH|FILE|";

        // ---------- SEND ----------
        if (request.Contains(prefixGetHashDir))
        {
            string dirName = ExtractName(request, prefixGetHashDir);
            string sharedDir = ResolveOrRefuse(dirName, true, directoryPath, ipAddress, "GET DIR");
            if (sharedDir == null) return false;

            string requestedReply = prefixGetHashDir + dirName + "|" + TCPSync.GetDirectoryHash(sharedDir, logWriter_);
            // Any difference in the whole string, name or hash, triggers the transfer; the true
            // flag marks the content as a folder.
            if (request != requestedReply)
            {
                TCPSync.sendFile(sharedDir, netStream, logWriter_, true);
                transfers++;
            }
            else
                TCPSync.sendString("", netStream, logWriter_);   // nothing to send
        }
        else if (request.Contains(prefixGetHashFile))
        {
            string fileName = ExtractName(request, prefixGetHashFile);
            string sharedFile = ResolveOrRefuse(fileName, false, directoryPath, ipAddress, "GET FILE");
            if (sharedFile == null) return false;

            string requestedReply = prefixGetHashFile + fileName + "|" + TCPSync.GetFileHash(sharedFile, logWriter_);
            // The lock file is sent even when the hashes match, so the client always receives its
            // current content. The name test here is exact and case-sensitive.
            if (request != requestedReply || fileName == lockFileName)   // lock.cfg is always re-read
            {
                TCPSync.sendFile(sharedFile, netStream, logWriter_, false);
                transfers++;
            }
            else
                TCPSync.sendString("", netStream, logWriter_);
        }

        // ---------- RECEIVE ----------
        else if (request.Contains(prefixPutHashDir))
        {
            string dirName = ExtractName(request, prefixPutHashDir);
            string localDir = ResolveOrRefuse(dirName, true, directoryPath, ipAddress, "PUT DIR");
            if (localDir == null) return false;

            // For PUT the direction is reversed: the same comparison decides whether the client's
            // folder is received into localDir.
            string requestedReply = prefixPutHashDir + dirName + "|" + TCPSync.GetDirectoryHash(localDir, logWriter_);

            // getFile adds a transfer only when it reports success. On a match the client's reply
            // is read and dropped, so the next read starts at the next command.
            if (request != requestedReply)
            {
                if (TCPSync.getFile(serverCn, localDir, true, netStream, logWriter_)) transfers++;
            }
            else
                TCPSync.getString(serverCn, netStream, logWriter_);   // agent sent nothing
        }
        else if (request.Contains(prefixPutHashFile))
        {
            string fileName = ExtractName(request, prefixPutHashFile);
            string localFile = ResolveOrRefuse(fileName, false, directoryPath, ipAddress, "PUT FILE");
            if (localFile == null) return false;

            // the share between the two consoles is arbitrated, every other file
            // on it keeps the plain behaviour agents rely on
            if (string.Equals(fileName, lockFileName, StringComparison.OrdinalIgnoreCase))
            {
                // The lock file skips the hash test entirely, and the session continues whether
                // the arbitration wrote the file or refused it.
                if (ArbitrateLock(serverCn, netStream, localFile, ipAddress, peer)) transfers++;
                return true;
            }

            // Any other file keeps the plain rule: it is written when the hashes differ, whatever
            // its current content.
            string requestedReply = prefixPutHashFile + fileName + "|" + TCPSync.GetFileHash(localFile, logWriter_);

            if (request != requestedReply)
            {
                if (TCPSync.getFile(serverCn, localFile, false, netStream, logWriter_)) transfers++;
            }
            else
                TCPSync.getString(serverCn, netStream, logWriter_);   // agent sent nothing
        }
        // ---------- UNKNOWN COMMAND ----------
        else
        {
            // not a known command: the session is closed
            logWriter_.LogWrite(LogType.Warning, "SERVER: unrecognised command from " + peer.Name + " (" + ipAddress + "), session closed");
            return false;
        }

        // Reached by every handled command, including a refused lock, so the session waits for
        // another command.
        return true;
    }


    /// <summary>
    /// Ends the accept loop by closing its listener, then closes the static serverCn only when it
    /// reports a connection. The success line is logged in both cases, and any exception is logged
    /// in its place.
    /// </summary>
    public static void stop()
    {
        try
        {
            lock (listenerLock_)
            {
                stopped_.Set();
                if (listener_ != null) listener_.Stop();
            }
            if (serverCn.Connected)
            {
                serverCn.GetStream().Close();
                serverCn.Close();
                serverCn.Dispose();
            }
            logWriter_.LogWrite(LogType.Info, "SERVER RESPONSE: Listener port closed successfully");
        }
        catch (Exception ex)
        {
            logWriter_.LogWrite(LogType.Error, ex.Message);
        }
    }



    // =======================================================================================
    // AGENTS LIST UPDATE ON NEW AGENT
    // =======================================================================================
    public void CheckAgentOnAgentsListAsync(string ipAddress, string agentsStaticInformationFile, string agentsDynamicInformationFile)
    {
        // --- 1. EXTERNAL DATA COLLECTION (Can take time, no locks) ---
        string fullFqdn = GetFqdnCached(ipAddress);
        // GetFqdnCached answers from the cache without waiting. The first connection from an
        // address therefore gets null here and is recorded as "Unknown".
        string finalFqdn = fullFqdn ?? "Unknown";
        // The ARP lookup runs before the file lock is taken, so a slow reply delays only this
        // client's session, not other writers.
        string finalMac = GetMacAddressFromArp(ipAddress);
        // The part before the first dot: "pc01.corp.lan" gives "pc01", and "Unknown" stays
        // "Unknown".
        string simpleHostname = finalFqdn.Split('.')[0];
        // Local time, not UTC, in a fixed sortable format.
        string timeStamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        // "false" both when nothing is cached yet and when the lookup failed, since both give
        // "Unknown".
        string dnsStatus = (finalFqdn != "Unknown") ? "true" : "false";
        // A substring test anywhere in the name: "host.corp.lan" and "box.local" both give
        // DomainHost.
        string typeLabel = (finalFqdn.Contains("local") || finalFqdn.Contains("lan")) ? "DomainHost" : "Workgroup/Generic";

        // --- 2. SAFE WRITE LOOP WITH RETRY ---
        int maxRetries = 2;
        // With two attempts and 50 ms, a busy file is retried once after 50 ms and then given up
        // with an error log. The wait grows as 50 times the attempt number.
        int delayMs = 50;

        // Only an IOException leads to another attempt; an XML error or any other exception is
        // logged and falls through to the break.
        for (int attempt = 0; attempt < maxRetries; attempt++)
        {
            try
            {
                // Use a lock to prevent other threads from trying to write to the same files
                lock (_fileLockObj)
                {
                    // ==========================================
                    // 2.1 UPDATE STATIC FILE (agents.cfg)
                    // ==========================================
                    bool isStaticDirty = false;

                    // The static list is never created here. A missing or zero-length file is
                    // treated as busy and retried, and after the last attempt the connection is
                    // simply not recorded.
                    if (!File.Exists(agentsStaticInformationFile))
                    {
                        logWriter_.LogWrite(LogType.Warning, $"[CheckAgent] Static file '{Path.GetFileName(agentsStaticInformationFile)}' missing. Forcing retry.");
                        throw new IOException("Static file is temporarily unavailable.");
                    }

                    // SANITY CHECK: Check if the file is unexpectedly 0 bytes
                    FileInfo fileInfo = new FileInfo(agentsStaticInformationFile);
                    if (fileInfo.Length == 0)
                    {
                        logWriter_.LogWrite(LogType.Warning, $"[CheckAgent] Static file '{Path.GetFileName(agentsStaticInformationFile)}' has 0 bytes. Forcing retry.");
                        throw new IOException("Static file is empty or locked.");
                    }

                    XDocument staticDoc;
                    // FileShare.ReadWrite lets the read go ahead while another process holds the
                    // file open for writing. _fileLockObj only orders the threads of this process.
                    using (FileStream stream = new FileStream(agentsStaticInformationFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        staticDoc = XDocument.Load(stream);
                    }

                    if (staticDoc.Root == null) throw new XmlException("Static root element is null.");

                    // Agents are matched by the exact text of AgentIp; the first match wins if an
                    // address appears twice.
                    var staticAgent = staticDoc.Root.Elements("Agent").FirstOrDefault(x => (string)x.Element("AgentIp") == ipAddress);

                    if (staticAgent == null)
                    {
                        // NEW AGENT DISCOVERED (Clean structure)
                        logWriter_.LogWrite(LogType.Info, $"[CheckAgent] New Agent {ipAddress} discovered. Adding to Static file (Clean structure).");
                        isStaticDirty = true;

                        // A new entry carries the hardware address and the name-derived fields
                        // captured above; a later connection updates the latter once a lookup has
                        // answered.
                        staticDoc.Root.Add(
                            new XElement("Agent",
                                new XElement("AgentIp", ipAddress),
                                new XElement("MacAddress", finalMac),
                                new XElement("IsOnline", dnsStatus),
                                new XElement("HostType", typeLabel),
                                new XElement("AgentNotes", ""),
                                new XElement("ContainerId", "")
                            )
                        );
                    }
                    else
                    {
                        // EXISTING AGENT: CLEANUP OLD FIELDS
                        // Remove the fields now kept only in the dynamic file
                        if (staticAgent.Element("AgentFqdn") != null) { staticAgent.Element("AgentFqdn").Remove(); isStaticDirty = true; }
                        // Name and time fields are kept only in the dynamic file, so they are
                        // stripped from older static entries, and each removal marks the file for
                        // saving.
                        if (staticAgent.Element("AgentFqdnFull") != null) { staticAgent.Element("AgentFqdnFull").Remove(); isStaticDirty = true; }
                        if (staticAgent.Element("LastSyncRequest") != null) { staticAgent.Element("LastSyncRequest").Remove(); isStaticDirty = true; }

                        // Once a lookup has answered, the name-derived fields follow it
                        if (fullFqdn != null && ((string)staticAgent.Element("IsOnline") != dnsStatus || (string)staticAgent.Element("HostType") != typeLabel))
                        {
                            UpdateOrCreateElement(staticAgent, "IsOnline", dnsStatus);
                            UpdateOrCreateElement(staticAgent, "HostType", typeLabel);
                            isStaticDirty = true;
                        }

                        // Ensure the new field exists
                        if (staticAgent.Element("ContainerId") == null)
                        {
                            // An entry without ContainerId gains an empty one, so every agent in
                            // the file ends up with the same set of fields.
                            staticAgent.Add(new XElement("ContainerId", ""));
                            isStaticDirty = true;
                        }
                    }

                    // Save Static changes if needed
                    if (isStaticDirty)
                    {
                        logWriter_.LogWrite(LogType.Info, $"[CheckAgent] Saving updated structure to Static file for IP {ipAddress}.");
                        // Saved only when something changed, so a routine connection leaves the
                        // static file untouched.
                        AtomicFile.Save(staticDoc, agentsStaticInformationFile, logWriter_);
                    }

                    // ==========================================
                    // 2.2 UPDATE DYNAMIC FILE (agents-info.cfg)
                    // ==========================================
                    XDocument dynamicDoc = TcpXmlSyncReceive.LoadDynamicAgents(agentsDynamicInformationFile, logWriter_);

                    // LoadDynamicAgents always returns a document with an <Agents> root, so Root
                    // is not null here.
                    var dynamicAgent = dynamicDoc.Root.Elements("Agent").FirstOrDefault(x => (string)x.Element("AgentIp") == ipAddress);

                    if (dynamicAgent == null)
                    {
                        // FIRST DATA SET FOR THIS IP IN DYNAMIC FILE
                        logWriter_.LogWrite(LogType.Info, $"[CheckAgent] Agent {ipAddress} not found in Dynamic file. Creating node.");

                        dynamicDoc.Root.Add(
                            new XElement("Agent",
                                new XElement("AgentIp", ipAddress),
                                new XElement("AgentFqdn", simpleHostname),
                                new XElement("AgentFqdnFull", finalFqdn),
                                new XElement("LastSyncRequest", timeStamp)
                            )
                        );
                    }
                    else
                    {
                        // the names are updated when a lookup has answered, or when none is stored yet
                        if (fullFqdn != null || dynamicAgent.Element("AgentFqdnFull") == null)
                        {
                            // While no lookup has answered, fullFqdn is null, and names already
                            // stored are kept rather than overwritten with "Unknown".
                            UpdateOrCreateElement(dynamicAgent, "AgentFqdn", simpleHostname);
                            UpdateOrCreateElement(dynamicAgent, "AgentFqdnFull", finalFqdn);
                        }

                        // Always rewritten, which is why the dynamic file is saved on every
                        // connection.
                        UpdateOrCreateElement(dynamicAgent, "LastSyncRequest", timeStamp);
                    }

                    // Save Dynamic changes
                    AtomicFile.Save(dynamicDoc, agentsDynamicInformationFile, logWriter_);
                }
            }
            catch (XmlException xex)
            {
                // XML Corruption protection
                logWriter_.LogWrite(LogType.Error, $"[CheckAgent] XML Corruption detected. Aborting to protect data. Error: {xex.Message}");
            }
            catch (IOException ioEx)
            {
                // Also reached by the missing or empty static file thrown above, and by an
                // IOException while opening either file.
                logWriter_.LogWrite(LogType.Warning, $"[CheckAgent] IOException caught. File may be locked. Message: {ioEx.Message}");

                // RETRY LOGIC WITH LINEAR BACKOFF
                if (attempt < maxRetries - 1)
                {
                    // The first failure (attempt 0) waits 50 ms; with maxRetries at 2 there is no
                    // second wait.
                    int waitTime = delayMs * (attempt + 1);
                    logWriter_.LogWrite(LogType.Warning, $"[CheckAgent] FILE BUSY: Retrying in {waitTime}ms... (Attempt {attempt + 1}/{maxRetries})");
                    Thread.Sleep(waitTime);
                }
                else
                {
                    logWriter_.LogWrite(LogType.Error, $"[CheckAgent] FILE BUSY CRITICAL: Unable to save data for IP {ipAddress} after {maxRetries} attempts.");
                }
                // continue skips the break below, so the loop makes the next attempt.
                continue;
            }
            catch (Exception ex)
            {
                logWriter_.LogWrite(LogType.Error, $"[CheckAgent] Unexpected logical error for IP {ipAddress}: {ex.Message}");
            }

            // If we reached here without breaks or returns, exit the loop
            break;
        }
    }


    public static XDocument LoadDynamicAgents(string path, LogWriter log)
    {
        // Returns a usable document in every XML case. A missing or empty file, an unparsable one,
        // or one whose root is not <Agents> gives a fresh empty <Agents> document in memory, which
        // the caller then saves. Other exceptions, such as an IOException while opening, are not
        // caught here and reach the caller's retry.
        string fileName = Path.GetFileName(path);

        // If missing, 0 bytes -> create a brand NEW SAFE DOCUMENT in memory
        if (!File.Exists(path) || new FileInfo(path).Length == 0)
        {
            log?.LogWrite(LogType.Info, $"[CheckAgent] Dynamic file '{fileName}' missing or empty. Initializing new structure.");
            return new XDocument(new XElement("Agents"));
        }

        try
        {
            XDocument doc;
            // Load allowing other threads to read and write concurrently (ReadWrite share permission)
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                doc = XDocument.Load(stream);
            }

            // A well-formed file with the wrong root goes through the same catch as a corrupt one.
            if (doc.Root == null || doc.Root.Name.LocalName != "Agents")
            {
                throw new XmlException("the root element is not <Agents>.");
            }

            return doc;
        }
        catch (XmlException ex)
        {
            // Only a corrupted file can land here: nothing in it is a setting,
            // so it is started over - the agent connections fill it back in one after the other.
            log?.LogWrite(LogType.Warning, $"[CheckAgent] Dynamic file '{fileName}' cannot be read ({ex.Message}). Starting it over: it only holds machine names and last-contact times, and every agent connection fills them in again.");
            return new XDocument(new XElement("Agents"));
        }
    }

    // --- HELPER TO KEEP CODE CLEAN ---
    private void UpdateOrCreateElement(XElement parent, string elementName, string value)
    {
        // Sets the first child with that name, or adds one when it is absent; assigning Value
        // replaces any nested content.
        var existingElement = parent.Element(elementName);
        if (existingElement == null)
        {
            parent.Add(new XElement(elementName, value));
        }
        else
        {
            existingElement.Value = value;
        }
    }

    /// <summary>
    /// Never waits for DNS. It starts a background lookup when the address has no name yet, or when
    /// its name is ten minutes old or more, unless a lookup is already running, and returns
    /// whatever name is stored now. A first call therefore returns null, and a call on an expired
    /// entry returns the old name while the new one is fetched.
    /// </summary>
    private string GetFqdnCached(string ipAddress)
    {
        NomeRisolto voce;
        bool cercaOra = false;     // the lookup is started OUTSIDE the lock: it blocks this caller

        lock (nomiLock_)
        {
            if (!nomi_.TryGetValue(ipAddress, out voce))
            {
                voce = new NomeRisolto();
                nomi_[ipAddress] = voce;
            }

            // a name never obtained is looked up whatever the age, an old one once it has expired
            bool mai = voce.Nome == null;
            // InCorso stops concurrent callers from starting a second lookup for the same address.
            // QuandoUtc is still its default on a new entry, but mai already forces the lookup in
            // that case.
            if ((mai || (DateTime.UtcNow - voce.QuandoUtc).TotalMinutes >= NomeValidoMinuti) && !voce.InCorso)
            {
                voce.InCorso = true;
                cercaOra = true;
            }
        }

        // voce is the shared cache entry, so the background result is seen by every later caller.
        if (cercaOra)
            Task.Run(() => RisolviNome(ipAddress, voce));

        // Read under the lock because RisolviNome may be writing the field at the same moment.
        lock (nomiLock_) return voce.Nome;     // null until the answer is there
    }

    /// <summary>
    /// Runs on a pool thread. The entry is always marked done, with a name or "Unknown", so a
    /// failed lookup is tried again only after the ten-minute period.
    /// </summary>
    private void RisolviNome(string ipAddress, NomeRisolto voce)
    {
        // Reverse DNS; when it gives no answer the name is recorded as "Unknown"
        string nome;
        try { nome = Dns.GetHostEntry(ipAddress).HostName; }
        catch (Exception ex) { logWriter_.LogWrite(LogType.Info, $"[CheckAgent] No name for {ipAddress} from reverse DNS: {ex.Message}"); nome = "Unknown"; }

        lock (nomiLock_)
        {
            voce.Nome = nome;
            voce.QuandoUtc = DateTime.UtcNow;
            voce.InCorso = false;
        }
    }

    /// <summary>
    /// Returns the six bytes as colon-separated hex pairs when ARP answers, "Offline" when it
    /// returns a non-zero code, and "Unknown" when anything throws, such as an unparsable address.
    /// </summary>
    private string GetMacAddressFromArp(string ipAddress)
    {
        try
        {
            IPAddress remoteIP = IPAddress.Parse(ipAddress);
            // BitConverter keeps the address bytes in their network order in memory, which is the
            // layout in which SendARP reads the address.
            uint destIPInt = BitConverter.ToUInt32(remoteIP.GetAddressBytes(), 0);
            byte[] macAddr = new byte[6];
            uint macAddrLen = (uint)macAddr.Length;
            // A source of 0 leaves the choice of interface to Windows; macAddrLen goes in as the
            // buffer size.
            int result = SendARP(destIPInt, 0, macAddr, ref macAddrLen);
            if (result == 0)
            {
                string[] hexParts = new string[6];
                // Each byte becomes two uppercase hex digits, so a result reads like
                // "00:1A:2B:3C:4D:5E".
                for (int i = 0; i < 6; i++) hexParts[i] = macAddr[i].ToString("X2");
                return string.Join(":", hexParts);
            }
            return "Offline";
        }
        catch
        {
            return "Unknown";
        }
    }

}
