/*
 * Runs both ends of the configuration sync over TCP: TcpXmlSyncReceive listens on every interface
 * and answers each connection's one GET HASH or PUT HASH command, and TcpSyncSend builds those
 * commands and carries out the transfer. Each request is one connection: the client sends "VERB
 * HASH|KIND|name|hash", the server recomputes the same string from its own copy, and only a
 * mismatch moves content; the actual framing, hashing and storing go through TCPSync. Before
 * reading a request, the server records the caller in the agents file under a process-wide lock.
 * Both classes keep their log writer in a static field, and the client's file and directory lists
 * are static too, so they are shared by every instance and every caller.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.IO;
using System.Threading;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Linq;

/// <summary>
/// Server end. Each accepted connection gets its own thread running HandleClient, which records the
/// agent and then serves exactly one command before the connection is disposed.
/// </summary>
public class TcpXmlSyncReceive
    {
        #region Tcp Net Stuff

        internal static TcpClient serverCn = new TcpClient();
        /// <summary>
        /// Set by startListenFileOrDirAsync so that stop can end a blocking AcceptTcpClient from
        /// another thread.
        /// </summary>
        internal static TcpListener serverListener_;
        /// <summary>
        /// Volatile because stop writes it from another thread while the listener thread reads it
        /// after AcceptTcpClient throws.
        /// </summary>
        internal static volatile bool stopRequested_;

        #endregion

        #region folders and settings stuff

        /// <summary>
        /// Static, so every instance and the static stop share the writer given to the last
        /// successful constructor.
        /// </summary>
        internal static LogWriter logWriter_;
        internal string configDirectory_;
        internal int TCPport_;

        #endregion

        #region constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="TcpXmlSyncReceive" /> class.
        /// </summary>
        /// <param name="configDirectory">The configuration directory.</param>
        /// <param name="LogWriter">The log writer.</param>
        /// <param name="TCPport">The tc pport.</param>
        public TcpXmlSyncReceive (string configDirectory, LogWriter LogWriter, int TCPport)
        {
            // CreateDirectory does nothing for an existing directory; the fields are set only when
            // the directory exists afterwards, so a failure leaves them null and logWriter_ as it
            // was.
            Directory.CreateDirectory(configDirectory);
            if (!Directory.Exists(configDirectory))
            {
                LogWriter.LogWrite(LogType.Error, "ERROR generating directory: " + configDirectory);
            }
            else
            {
                TCPport_ = TCPport;
                configDirectory_ = configDirectory;
                logWriter_ = LogWriter;
                logWriter_.LogWrite(LogType.Info, "Initializing SERVER... " + configDirectory_);
            }
        }

        #endregion

        #region RECEIVED

        /// <summary>
        /// Entry Point - Start to receive files
        /// </summary>
        public void startListening()
        {
            logWriter_.LogWrite(LogType.Info, "SERVER RESPONSE: Starting receiver... " + configDirectory_);
            // Cleared before listening so that a stop from an earlier run does not make the first
            // listener error end the loop.
            stopRequested_ = false;
            startListenFileOrDirAsync(configDirectory_, TCPport_);
        }

        // Listener that spawns a thread per client
        public void startListenFileOrDirAsync(string directoryPath, int TCPport)
        {
            // Blocks the calling thread for the life of the listener; it returns only after stop
            // or when retrying after an error.
            try
            {
                // Listen on 0.0.0.0
                TcpListener serverSocket = new TcpListener(IPAddress.Any, TCPport);
                // Published before Start so that stop can reach this listener even while it is
                // starting.
                serverListener_ = serverSocket;
                serverSocket.Start();
                logWriter_.LogWrite(LogType.Info, "SERVER: Listening on ALL interfaces (0.0.0.0):" + TCPport.ToString());

                // Never leaves normally: AcceptTcpClient throws when stop calls
                // serverListener_.Stop(), and the catch below decides whether to retry.
                while (true)
                {
                    TcpClient client = serverSocket.AcceptTcpClient();
                    
                    // Handling client in separate thread so the listener doesn't block
                    Thread clientThread = new Thread(() => HandleClient(client, directoryPath));
                    // Background threads do not keep the process alive, so a session still in
                    // progress does not delay shutdown.
                    clientThread.IsBackground = true;
                    clientThread.Start();
                }
            }
            catch (Exception e)
            {
                // The listener is stopped on every error, so the retry below can bind the port
                // again with a new listener.
                if (serverListener_ != null)
                {
                    serverListener_.Stop();
                }
                // A stop request makes the accept failure expected: the method returns without
                // logging or retrying.
                if (stopRequested_)
                {
                    return;
                }
                logWriter_.LogWrite(LogType.Error, "SERVER RESPONSE: Listener ERROR: " + e.Message);
                logWriter_.LogWrite(LogType.Error, "RETRYING LISTEN IN 10 seconds...");
                // Sleep 10 secs
                Thread.Sleep(10000); 
                // The flag is checked again after the ten-second wait, because stop may have been
                // called during it; otherwise the method calls itself and opens a fresh listener.
                if (!stopRequested_)
                    startListenFileOrDirAsync(directoryPath, TCPport);
            }
        }

        // Client handler, runs on its own thread
        private void HandleClient(TcpClient serverCn, string directoryPath)
        {
            try 
            {
                // Disposing the client at the end of the block closes the connection, which is how
                // the client learns the single exchange is over.
                using (serverCn) // Ensures disposal
                using (NetworkStream NetStream = serverCn.GetStream())
                {
                    // The caller's address is the key that the agents file is matched on below.
                    IPEndPoint remoteEndPoint = (IPEndPoint)serverCn.Client.RemoteEndPoint;
                    string ipAddress = remoteEndPoint.Address.ToString();
                    int port = remoteEndPoint.Port;
                    logWriter_.LogWrite(LogType.Info, string.Format("[THREAD {0}] Client connected from {1}:{2}", Thread.CurrentThread.ManagedThreadId, ipAddress, port));

                    // Check agent logic
                    try { CheckAgentOnAgentsListAsync(ipAddress, directoryPath + "\\" + agentsFileName); }
                    catch (Exception ex) { logWriter_.LogWrite(LogType.Error, "Exception on checking agent on agents list: " + ex.Message); }

                    // Receive Request
                    string HashSentFromClient = TCPSync.getString(serverCn, NetStream, logWriter_);
                    // The request string has the form produced by TcpSyncSend.syncFileOrDir, e.g.
                    // "GET HASH|FILE|menu.cfg|<client hash>".
                    NetStream.Flush();

                    // The four prefixes are tested with Contains in the order GET DIR, GET FILE,
                    // PUT DIR, PUT FILE; a request matching none of them gets no answer and the
                    // connection is closed.
                    String HashGetDir = "GET HASH|DIR|";
                    String HashGetFile = "GET HASH|FILE|";

                    String HashPutDir = "PUT HASH|DIR|";
                    String HashPutFile = "PUT HASH|FILE|";

                    logWriter_.LogWrite("Received HASH -------> " + HashSentFromClient);

                    if (HashSentFromClient.Contains(HashGetDir)) 
                    {
                        // GET DIR
                        string singleFileOrDirName = HashSentFromClient.Substring(HashGetDir.Length);
                        // The name runs up to the first '|' after the prefix: "GET
                        // HASH|DIR|Icons|abc" gives "Icons". A request with no '|' after the name
                        // throws here and ends the session in the outer catch.
                        int singleFileOrDirNameEndWord = singleFileOrDirName.IndexOf("|");
                        singleFileOrDirName = singleFileOrDirName.Substring(0, singleFileOrDirNameEndWord);
                        logWriter_.LogWrite(LogType.Info, "SERVER RESPONSE dir... " + singleFileOrDirName + " on " + directoryPath);
                        // Throws for a name that leaves the configuration directory, so nothing
                        // outside it is hashed or sent.
                        string targetPath = ResolveInsideDirectory(directoryPath, singleFileOrDirName);
                        // Built with the same prefix and name as the request, so the two strings
                        // are equal exactly when the hashes are. A directory missing on both ends
                        // hashes to EMPTY on both and is not sent.
                        string HashOnServer = HashGetDir + singleFileOrDirName + "|" + TCPSync.GetDirectoryHash(targetPath, logWriter_);
                        logWriter_.LogWrite("Current HASH -------> " + HashOnServer);
                        // On a mismatch the whole directory goes as one zip; on a match the empty
                        // message tells the client's getFile there is nothing to store.
                        if (HashSentFromClient != HashOnServer) 
                        {
                            TCPSync.sendFile(targetPath, NetStream, logWriter_, true);
                        } 
                        else 
                        {
                            // The empty string becomes an empty message, which TCPSync.getFile
                            // reads as "nothing sent" and returns false, leaving the client's copy
                            // untouched.
                            TCPSync.sendString("", NetStream, logWriter_);
                        }
                    } 
                    else if (HashSentFromClient.Contains(HashGetFile)) 
                    {
                        // GET FILE
                        string singleFileName = HashSentFromClient.Substring(HashGetFile.Length);
                        int singleFileNameEndWord = singleFileName.IndexOf("|");
                        singleFileName = singleFileName.Substring(0, singleFileNameEndWord);
                        logWriter_.LogWrite(LogType.Info, "SERVER RESPONSE: file... " + singleFileName + " on " + directoryPath);
                        string targetPath = ResolveInsideDirectory(directoryPath, singleFileName);
                        string HashOnServer = HashGetFile + singleFileName + "|" + TCPSync.GetFileHash(targetPath, logWriter_);
                        logWriter_.LogWrite(LogType.Info, "FROM CLIENT -> Current File HASH -------> " + HashOnServer);
                        // lock.cfg is sent on every GET, even when the hashes match, so the client
                        // always receives the server's current copy of it.
                        if (HashSentFromClient != HashOnServer || singleFileName == "lock.cfg") 
                        {
                            TCPSync.sendFile(targetPath, NetStream, logWriter_, false);
                        } 
                        else 
                        {
                            TCPSync.sendString("", NetStream, logWriter_);
                        }
                    } 
                    else if (HashSentFromClient.Contains(HashPutDir)) 
                    {
                        // PUT DIR
                        string singleFileOrDirName = HashSentFromClient.Substring(HashPutDir.Length);
                        int singleFileOrDirNameEndWord = singleFileOrDirName.IndexOf("|");
                        singleFileOrDirName = singleFileOrDirName.Substring(0, singleFileOrDirNameEndWord);
                        logWriter_.LogWrite(LogType.Info, "SERVER RESPONSE dir... " + singleFileOrDirName + " on " + directoryPath);
                        string targetPath = ResolveInsideDirectory(directoryPath, singleFileOrDirName);
                        string HashOnServer = HashPutDir + singleFileOrDirName + "|" + TCPSync.GetDirectoryHash(targetPath, logWriter_);
                        logWriter_.LogWrite(LogType.Info, "Current Dir HASH -------> " + HashOnServer);
                        // A PUT always carries content after the command, so the server must read
                        // one more message whatever the comparison says.
                        if (HashSentFromClient != HashOnServer) 
                        {
                            // The client's content replaces the server's copy; a failure to store
                            // leaves the old copy and is logged by TCPSync.
                            TCPSync.getFile(serverCn, targetPath, true, NetStream, logWriter_);
                        } 
                        else 
                        {
                            // The hashes match, so the client's message is read and discarded only
                            // to keep the exchange in step before the connection closes.
                            TCPSync.getString(serverCn, NetStream, logWriter_);
                        }
                    } 
                    else if (HashSentFromClient.Contains(HashPutFile)) 
                    {
                        // PUT FILE
                        string singleFileName = HashSentFromClient.Substring(HashPutFile.Length);
                        int singleFileNameEndWord = singleFileName.IndexOf("|");
                        singleFileName = singleFileName.Substring(0, singleFileNameEndWord);
                        logWriter_.LogWrite(LogType.Info, "SERVER RESPONSE: file... " + singleFileName + " on " + directoryPath);
                        string targetPath = ResolveInsideDirectory(directoryPath, singleFileName);
                        string HashOnServer = HashPutFile + singleFileName + "|" + TCPSync.GetFileHash(targetPath, logWriter_);
                        logWriter_.LogWrite(LogType.Info, "Current File HASH -------> " + HashOnServer);
                        if (HashSentFromClient != HashOnServer) 
                        {
                            TCPSync.getFile(serverCn, targetPath, false, NetStream, logWriter_);
                        } 
                        else 
                        {
                            TCPSync.getString(serverCn, NetStream, logWriter_);
                        }
                    }
                } // End using NetworkStream
            } 
            catch (Exception ex)
            {
                // Any failure, including an escaping path name or a malformed request, ends this
                // session only; the listener and other sessions go on.
                logWriter_.LogWrite(LogType.Error, "Error handling client session: " + ex.Message);
            }
            finally
            {
                // Runs after every session, whether it succeeded or not, to hand back the buffers
                // a directory transfer left behind.
                try { TCPSync.GarbageCleaner(); } catch(Exception ex) { logWriter_.LogWrite(LogType.Error, "GarbageCleaner Error: " + ex.Message); }
            }
        }

        // Joins a requested name to the directory and ensures the result stays within it
        private static string ResolveInsideDirectory(string directoryPath, string name)
        {
            // The joined path, not the normalised one, is what the caller gets; the normalised
            // form is used only for the check.
            string combined = directoryPath + "\\" + name;
            // The base gets a trailing separator so that a sibling sharing the prefix is rejected:
            // with base "C:\cfg", "..\cfgx\a" gives "C:\cfgx\a\", which does not start with
            // "C:\cfg\".
            string baseFull = Path.GetFullPath(directoryPath + "\\");
            if (!baseFull.EndsWith("\\"))
            {
                baseFull += "\\";
            }
            string full = Path.GetFullPath(combined);
            // The separator is added to the full path too, so a name that resolves to the
            // directory itself (such as ".") still passes. "..\x" under "C:\cfg" gives "C:\x\" and
            // throws. The comparison ignores case.
            if (!(full + "\\").StartsWith(baseFull, StringComparison.OrdinalIgnoreCase))
            {
                throw new UnauthorizedAccessException("Path is outside of directory " + directoryPath + ": " + name);
            }
            return combined;
        }

        /// <summary>
        /// Static, so it stops whichever listener was last started in this process.
        /// </summary>
        public static void stop()
        {
            try
            {
                // Set before the listener is stopped, so the accept loop sees the flag when its
                // AcceptTcpClient throws and returns instead of retrying.
                stopRequested_ = true;
                if (serverListener_ != null)
                {
                    serverListener_.Stop();
                }
                if (serverCn.Connected)
                {
                    serverCn.GetStream().Close();
                    serverCn.Close();
                    serverCn.Dispose();
                }
                logWriter_.LogWrite(LogType.Info, "SERVER RESPONSE: Listener port closed successfully");
            }
            catch (Exception e)
            {
                logWriter_.LogWrite(LogType.Error, e.Message);
            }
        }
        #endregion

        #region check device on list and get IP FQDN       
        /// <summary>
        /// Joined to the served directory by HandleClient to find the file that
        /// CheckAgentOnAgentsListAsync updates.
        /// </summary>
        internal static string agentsFileName = "agents.cfg";

        // Synchronization lock object for caller threads
        private static readonly object _fileLockObj = new object();

        /// <summary>
        /// Runs synchronously on the session thread. Looks the caller up in the agents XML by
        /// AgentIp, adds a node for a new address, or refreshes the sync time, online flag and MAC
        /// of a known one while keeping its ContainerId. A missing, empty or busy file is retried
        /// once; a file that does not parse is left unwritten.
        /// </summary>
        public void CheckAgentOnAgentsListAsync(string ipAddress, string filePath)
        {
            // 1. Gather agent metadata
            string FqdnAgentFull = GetFqdnSafeAsync(ipAddress); 
            string MacAddress = GetMacAddressFromArp(ipAddress);

            // The first label of the resolved name: "pc01.corp.lan" gives "pc01", and the
            // "Unknown" placeholder stays "Unknown".
            string splitted = FqdnAgentFull.Split('.')[0];
            string LastSyncRequest = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            // "true" only when the reverse lookup answered within GetFqdnSafeAsync's short wait.
            string IsOnline = (FqdnAgentFull != "Unknown") ? "true" : "false";
            // A plain substring test on the whole name, so "pc01.corp.lan" and any name containing
            // "local" count as DomainHost.
            string HostType = (FqdnAgentFull.Contains("local") || FqdnAgentFull.Contains("lan")) ? "DomainHost" : "Workgroup/Generic";

            // Two attempts in all: one retry after 50 ms, since the delay is retryDelayMs times
            // the attempt number.
            int maxRetries = 2;
            int retryDelayMs = 50; // Base retry delay

            logWriter_.LogWrite(LogType.Info, "[CheckAgent] Starting processing for IP " + ipAddress + ". Target file: '" + Path.GetFileName(filePath) + "'");

            // The lock is static, so concurrent sessions in this process read and rewrite the
            // agents file one at a time.
            lock (_fileLockObj)
            {
                for (int attempt = 0; attempt < maxRetries; attempt++)
                {
                    try
                    {
                        // 2. Validate physical file presence
                        if (!File.Exists(filePath))
                        {
                            // Raising an IOException sends a missing file into the retry path
                            // below rather than creating a new file.
                            logWriter_.LogWrite(LogType.Warning, "[CheckAgent] Target file '" + Path.GetFileName(filePath) + "' missing from disk (likely locked or renaming). Forcing retry.");
                            throw new IOException("File '" + Path.GetFileName(filePath) + "' is temporarily unavailable.");
                        }

                        // 3. Safeguard against 0-byte files if read lock failed silently on POSIX/UNC
                        FileInfo fileInfo = new FileInfo(filePath);
                        // An empty file is treated as busy and retried rather than parsed, so a
                        // list is not rebuilt from nothing and written over the agents file.
                        if (fileInfo.Length == 0)
                        {
                            logWriter_.LogWrite(LogType.Warning, "[CheckAgent] File '" + Path.GetFileName(filePath) + "' has 0 bytes. Forcing retry to prevent data wipe.");
                            throw new IOException("File '" + Path.GetFileName(filePath) + "' is empty or locked.");
                        }

                        // 4. Read XML using FileShare.ReadWrite
                        XDocument xmlDoc;
                        try
                        {
                            // FileShare.ReadWrite lets the file be opened while another process
                            // still holds it open for writing.
                            using (FileStream readStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                            {
                                xmlDoc = XDocument.Load(readStream);
                            }

                            // Verify valid root structure
                            if (xmlDoc.Root == null)
                            {
                                throw new XmlException("Root element is null.");
                            }
                        }
                        catch (XmlException xmlEx)
                        {
                            logWriter_.LogWrite(LogType.Error, "[CheckAgent] XML Corruption or read error detected in '" + Path.GetFileName(filePath) + "'. Aborting write to protect data. Error: " + xmlEx.Message);
                            // A file that does not parse, or has no root, is left as it is: no
                            // retry and no write.
                            return;
                        }

                        var root = xmlDoc.Root;

                        // 5. Find or add agent node
                        XElement existingAgent = root.Elements("Agent").FirstOrDefault(x => (string)x.Element("AgentIp") == ipAddress);

                        // A new agent gets every field; ContainerId starts empty, meaning no
                        // container is assigned yet.
                        if (existingAgent == null)
                        {
                            logWriter_.LogWrite(LogType.Info, "[CheckAgent] Agent with IP " + ipAddress + " not found in list. Creating new node.");
                            root.Add(new XElement("Agent",
                                new XElement("AgentIp", ipAddress),
                                new XElement("MacAddress", MacAddress),
                                new XElement("AgentFqdn", splitted),
                                new XElement("AgentFqdnFull", FqdnAgentFull),
                                new XElement("LastSyncRequest", LastSyncRequest),
                                new XElement("IsOnline", IsOnline),
                                new XElement("HostType", HostType),
                                new XElement("AgentNotes", ""),
                                new XElement("ContainerId", "")));
                        }
                        else
                        {
                            // Ensure ContainerId exists and PERSIST its value locally
                            if (existingAgent.Element("ContainerId") == null)
                            {
                                // An existing node without ContainerId gets an empty one; a
                                // present value is never changed here.
                                logWriter_.LogWrite(LogType.Warning, "[CheckAgent] Agent " + ipAddress + " was missing the <ContainerId> element. Initializing it to empty.");
                                existingAgent.Add(new XElement("ContainerId", ""));
                            }
                            else
                            {
                                string existingId = (string)existingAgent.Element("ContainerId");
                                logWriter_.LogWrite(LogType.Info, "[CheckAgent] Updating existing Agent " + ipAddress + ". Preserving ContainerId: '" + existingId + "'");
                            }

                            // Update fields
                            UpdateOrCreateElement(existingAgent, "LastSyncRequest", LastSyncRequest);
                            // These three fields are refreshed on every connection;
                            // UpdateOrCreateElement adds any that are absent.
                            UpdateOrCreateElement(existingAgent, "IsOnline", IsOnline);
                            UpdateOrCreateElement(existingAgent, "MacAddress", MacAddress);

                            // Ensure Notes
                            if (existingAgent.Element("AgentNotes") == null)
                            {
                                existingAgent.Add(new XElement("AgentNotes", ""));
                            }

                            // Update FQDN if changed
                            string savedFqdn = (string)existingAgent.Element("AgentFqdnFull");
                            // The name fields change only when the lookup succeeded and gave a
                            // different name, so a slow lookup does not replace a known name with
                            // "Unknown".
                            if (savedFqdn != FqdnAgentFull && FqdnAgentFull != "Unknown")
                            {
                                logWriter_.LogWrite(LogType.Info, "[CheckAgent] FQDN changed for " + ipAddress + ". Old: '" + savedFqdn + "', New: '" + FqdnAgentFull + "'");
                                UpdateOrCreateElement(existingAgent, "AgentFqdn", splitted);
                                UpdateOrCreateElement(existingAgent, "AgentFqdnFull", FqdnAgentFull);
                                UpdateOrCreateElement(existingAgent, "HostType", HostType);
                            }
                        }
                        logWriter_.LogWrite(LogType.Info, "[CheckAgent] Writing updated data directly to target file: '" + Path.GetFileName(filePath) + "'");
                        // FileMode.Create truncates the file and writes the whole document back in
                        // place.
                        using (FileStream writeStream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
                        {
                            xmlDoc.Save(writeStream);
                        }
                        logWriter_.LogWrite(LogType.Info, "[CheckAgent] Successfully updated and persisted agent data for IP " + ipAddress + ".");
                        return; // Operation completed successfully
                    }
                    catch (IOException ex)
                    {
                        logWriter_.LogWrite(LogType.Warning, "[CheckAgent] IOException caught. File may be locked. Message: " + ex.Message);
                        // Only the first failure waits and retries; the last one is logged and the
                        // agent's data is not saved this time.
                        if (attempt < maxRetries - 1)
                        {
                            // With retryDelayMs 50: attempt 0 waits 50 ms; there is no further
                            // wait because attempt 1 is the last.
                            int backoffDelay = retryDelayMs * (attempt + 1);
                            logWriter_.LogWrite(LogType.Warning, string.Format("[CheckAgent] FILE BUSY: '{0}' is in use. Retrying in {1}ms... (Attempt {2}/{3})", Path.GetFileName(filePath), backoffDelay, attempt+1, maxRetries));
                            Thread.Sleep(backoffDelay);
                        }
                        else
                        {
                            logWriter_.LogWrite(LogType.Error, string.Format("[CheckAgent] FILE BUSY CRITICAL: Unable to save data for IP {0} after {1} attempts. Skipped to prevent data corruption.", ipAddress, maxRetries));
                        }
                    }
                    catch (Exception ex)
                    {
                        logWriter_.LogWrite(LogType.Error, "[CheckAgent] Unexpected logical error for IP " + ipAddress + ": " + ex.Message);
                        // Any other error ends the update at once without a retry; HandleClient
                        // goes on to serve the request.
                        return; // Catch fatal exceptions without retrying
                    }
                }
            }
        }

        /// <summary>
        /// Sets an element's text, adding the element to parent when it is missing.
        /// </summary>
        private void UpdateOrCreateElement(XElement parent, string elementName, string value)
        {
            XElement element = parent.Element(elementName);
            if (element == null)
            {
                parent.Add(new XElement(elementName, value));
            }
            else
            {
                element.Value = value;
            }
        }

        // Returns "Unknown" if hostname resolution takes more than 10ms
        private string GetFqdnSafeAsync(string ipAddress)
        {
            // Captured by the lookup thread, which overwrites it when the lookup ends.
            string hostName = "Unknown";
            // The lookup runs on its own thread so the session waits at most the join timeout
            // below, however long DNS takes.
            Thread resolutionThread = new Thread(() =>
            {
                try { 
                    IPHostEntry entry = Dns.GetHostEntry(ipAddress);
                    hostName = entry.HostName;
                }
                catch
                {
                    hostName = "Unknown";
                }
            });

            // Dns.GetHostEntry given an address string does a reverse lookup; its HostName is the
            // name found for it.
            resolutionThread.Start();
            // Wait for 10 ms, if not returned, assume "Unknown" and continue
            bool finished = resolutionThread.Join(10); 

            // After 10 ms the thread is left running and its result is ignored, so a slow resolver
            // gives "Unknown" and IsOnline "false".
            if (!finished)
            {
                return "Unknown"; // Timeout reached, return default fast
            }
            return hostName;
        }

        // Anti-stall basic MAC address resolution via SendARP API (IPHlpApi)
        [DllImport("iphlpapi.dll", ExactSpelling = true)]
        private static extern int SendARP(uint DestIP, uint SrcIP, byte[] pMacAddr, ref uint PhyAddrLen);

        /// <summary>
        /// Asks the Windows IP Helper for the caller's MAC via ARP. A non-zero result gives
        /// "Offline"; an exception, including the library being absent on another platform or the
        /// address not parsing, gives "Unknown".
        /// </summary>
        private string GetMacAddressFromArp(string ipAddress)
        {
            try
            {
                IPAddress ip = IPAddress.Parse(ipAddress);
                // The address bytes, in network order, are packed into one integer for SendARP's
                // IPv4 argument.
                uint packedIp = BitConverter.ToUInt32(ip.GetAddressBytes(), 0);

                byte[] macAddr = new byte[6];
                uint macAddrLen = (uint)macAddr.Length;

                // Source address 0 lets the system choose the interface; macAddrLen is passed as
                // six and may be updated by the call.
                int result = SendARP(packedIp, 0, macAddr, ref macAddrLen);
                if (result == 0)
                {
                    string[] macAddrBytes = new string[6];
                    for (int i = 0; i < 6; i++)
                        macAddrBytes[i] = macAddr[i].ToString("X2");
                    return string.Join(":", macAddrBytes);
                }
                // On success the six bytes become colon-separated uppercase hex, e.g.
                // {0x00,0x1A,0x2B,0x3C,0x4D,0x5E} gives "00:1A:2B:3C:4D:5E".
                return "Offline";
            }
            catch
            {
                return "Unknown"; 
            }
        }
        #endregion
    }








    /// <summary>
    /// Client end. Every file or directory in the lists is synced over its own connection: hash the
    /// local copy, send the command, then either receive the server's copy (GET) or send the local
    /// one (PUT). startSending repeats a full GET on a timer; the console methods run one-off syncs
    /// in either direction.
    /// </summary>
    public class TcpSyncSend
    {

    #region folders and settings stuff

    /// <summary>
    /// Static and shared with the static sync methods; it is set only by a constructor whose
    /// directory exists.
    /// </summary>
    internal static LogWriter logWriter_;
        internal string configDirectory_;
        internal int TCPport_;
        internal string serverIp_;
        internal int timerErase_;

    #endregion

    #region List of Files/Dirs to SYNC

    /// <summary>
    /// Names relative to the configuration directory; the server resolves the same names inside its
    /// own directory.
    /// </summary>
    internal static string serverFileName = "server.cfg";
        internal static string portFileName = "port.cfg";
        internal static string menuFileName = "menu.cfg";
        internal static string settingsFileName = "settings.cfg";
        internal static string lockFileName = "lock.cfg";
        internal static string licenseFileName = "license.lic";
        internal static string containerFileName = "container.cfg";
        internal static string agentsFileName = "agents.cfg";
        /// <summary>
        /// Marker file checked and released through WaitFile around every timed sync.
        /// </summary>
        public static string syncFileName = "client.sync";

        /// <summary>
        /// These four are synced as directories, each as one zip of its whole tree.
        /// </summary>
        internal static string scriptDir = "Script";
        internal static string registryDir = "Registry";
        internal static string iconsDir = "Icons";
        internal static string filesDir = "Files";

    #endregion

    #region folders and settings stuff

        // Sending files on Splash Window - DONT NOT TOUCH THIS
        public static IEnumerable[] listSYNCFileCFG = {
            serverFileName,
            portFileName,
            menuFileName,
            settingsFileName,
            lockFileName,
            licenseFileName,
            containerFileName,
            agentsFileName
        };
        /// <summary>
        /// Like listSYNCFileCFG, holds plain strings; startSyncFileOrDir casts each element to
        /// string.
        /// </summary>
        public static IEnumerable[] listSYNCDirs = {
            scriptDir,
            registryDir,
            iconsDir,
            filesDir
        };

    /// <summary>
    /// Static, so every instance shares one timer and stopSending stops it for all of them.
    /// </summary>
    public static System.Timers.Timer _timer1 = new System.Timers.Timer();
    #endregion

    #region constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="TcpSyncSend" /> class.
    /// </summary>
    /// <param name="configDirectory">The configuration directory.</param>
    /// <param name="LogWriter">The log writer.</param>
    /// <param name="TCPport">The tc pport.</param>
    /// <param name="serverIp">The server ip.</param>
    /// <param name="timerErase">The timer erase.</param>
    public TcpSyncSend(string configDirectory, LogWriter LogWriter, int TCPport, string serverIp, int timerErase)
        {
            // Fields are set only when the directory exists after CreateDirectory; otherwise the
            // instance keeps default values.
            Directory.CreateDirectory(configDirectory);
            if (!Directory.Exists(configDirectory))
            {
                LogWriter.LogWrite(LogType.Error, "ERROR generating directory: " + configDirectory);
            }
            else
            {
                TCPport_ = TCPport;
                configDirectory_ = configDirectory;
                logWriter_ = LogWriter;
                serverIp_ = serverIp;
                timerErase_ = timerErase;
                logWriter_.LogWrite(LogType.Info, "Initializing CLIENT... " + configDirectory_);
            }
        }
        #endregion

        #region SEND

        /// <summary>
        /// Entry Point - Start to send massive files
        /// </summary>
        public void startSending()
        {
            // Loops until the server accepts a connection, waiting ten seconds between tries;
            // after the timer has started the method returns.
            bool retrySending = true;
            while (retrySending)
            {
            retrySending = false;
            try
            {
                // A five-second probe; the connection is closed at once and only the answer
                // decides whether the timer starts.
                if (TCPSync.ServerIsReachable(serverIp_, TCPport_))
                {
                    logWriter_.LogWrite(LogType.Info, "SERVER IS REACHABLE: " + serverIp_ + " on " + TCPport_.ToString());
                    // Faz a sincronização em um timer no client
                    _timer1.Elapsed += new System.Timers.ElapsedEventHandler((sender, e) =>
                    {
                        // VERIFICA SE LOCK DE client.sync
                        bool isLocked = WaitFile.WaitForSync(configDirectory_ + "\\" + syncFileName, false);
                        // A false answer from WaitFile.WaitForSync skips this tick; only a true
                        // answer goes on to the lock check.
                        if (!isLocked)
                        {
                            logWriter_.LogWrite(LogType.Info, "CANNOT SYNC, FILE SYNC IS LOCKED...");
                        }
                        else
                        {
                            // VERIFICA SE EXISTE LOCK.CFG
                            string singleFileName = "";
                            try
                            {

                                // A missing or unreadable lock.cfg leaves the name empty, which
                                // never equals the local address, so the sync then goes ahead.
                                if (File.Exists(configDirectory_ + "\\" + lockFileName))
                                {
                                    singleFileName = File.ReadAllText(configDirectory_ + "\\" + lockFileName);
                                }
                                else
                                {
                                    logWriter_.LogWrite(LogType.Error, "EXCEPTION -> LOCK FILE NOT EXISTS");
                                }
                            }
                            catch (Exception e2)
                            {
                                logWriter_.LogWrite(LogType.Error, "EXCEPTION -> LOCK READ: " + e2.Message);
                            }

                            //IF LOCK.CFG == LOCALHOST (LOCALHOST == EQUAL SEVER IP)
                            if (singleFileName == TCPSync.GetLocalIPAddress())
                            {
                                // SINCRONIZAÇÃO NÃO ACONTECE
                                // NADA ACONTECE
                            }
                            else
                            {
                                // A timed sync always pulls (sendToServer false). client.sync is
                                // released only after this pull; when lock.cfg names this machine
                                // nothing is synced here.
                                startSyncFileOrDir(configDirectory_, TCPport_, serverIp_, false);
                                logWriter_.LogWrite("UNLOCKING SYNC FILE");
                                var isLockedAgain = WaitFile.UnlockForSync(configDirectory_ + "\\" + syncFileName);
                                logWriter_.LogWrite("UNLOCKING SYNC FILE RESP: " + isLockedAgain.ToString());
                            }
                        }
                    });
                    // Interval is in milliseconds; the timer repeats every timerErase_ ms until
                    // stopSending.
                    _timer1.Interval = timerErase_;
                    logWriter_.LogWrite(LogType.Info, "CLIENT TIMER START...");
                    _timer1.Start();
                }
                else
                {
                    logWriter_.LogWrite(LogType.Error, "SERVER IS NOT REACHABLE: " + serverIp_ + " on " + TCPport_.ToString());
                    logWriter_.LogWrite(LogType.Error, "RETRYING SEND-REQ ON 10 seconds...");
                    // Blocks the caller for ten seconds before the next reachability probe.
                    Thread.Sleep(10000);
                    retrySending = true;
                }
            }
            catch (Exception e3)
            {
                logWriter_.LogWrite(LogType.Error, "EXCEPTION -> SERVER IS NOT REACHABLE: " + e3.Message);
                logWriter_.LogWrite(LogType.Error, "RETRYING SEND-REQ ON 10 seconds...");
                Thread.Sleep(10000);
                retrySending = true;
            }
            }
        }
        /// <summary>
        /// One console sync in the PUT direction: an empty name pushes every listed file and
        /// directory, otherwise only the named one. False when the server does not answer the
        /// probe.
        /// </summary>
        public bool singleSendForConsole(string singleFileOrDirName, bool isDirectory)
        {
            try
            {
                if (TCPSync.ServerIsReachable(serverIp_, TCPport_))
                {
                    logWriter_.LogWrite(LogType.Info, "SERVER IS REACHABLE: " + serverIp_ + " on " + TCPport_.ToString());
                    if (singleFileOrDirName == "")
                    {
                        return startSyncFileOrDir(configDirectory_, TCPport_, serverIp_, true);
                    }
                    else
                    {
                        if (isDirectory)
                            return startSyncSingleDir(singleFileOrDirName, configDirectory_, TCPport_, serverIp_, true);
                        else
                            return startSyncSingleFile(singleFileOrDirName, configDirectory_, TCPport_, serverIp_, true);
                    }
                }
                else
                {
                    logWriter_.LogWrite(LogType.Error, "SERVER IS NOT REACHABLE: " + serverIp_ + " on " + TCPport_.ToString());
                    return false;
                }
            }
            catch (Exception e3)
            {
                logWriter_.LogWrite(LogType.Error, "EXCEPTION -> SERVER IS NOT REACHABLE: " + e3.Message);
                return false;
            }
        }

        /// <summary>
        /// Stopping the shared timer ends further timed syncs; a tick already running finishes.
        /// </summary>
        public void stopSending()
        {
            try
            {
                _timer1.Stop();
            }
            catch (Exception e)
            {
                logWriter_.LogWrite(LogType.Error, e.Message);
            }
        }
        /// <summary>
        /// Replaces the static lists before syncing, so the new lists also apply to every later
        /// sync, timer ticks included.
        /// </summary>
        public bool startSyncFileOrDirForConsole(string configDirectory, int TCPport, string serverIp, bool sendToServer, IEnumerable[] listSYNCFileOnSPLASH, IEnumerable[] listSYNCDirsOnSPLASH)
        {
            try
            {
                listSYNCFileCFG = listSYNCFileOnSPLASH;
                listSYNCDirs = listSYNCDirsOnSPLASH;
                return startSyncFileOrDir(configDirectory, TCPport, serverIp, sendToServer);
            }
            catch (Exception e)
            {
                logWriter_.LogWrite(LogType.Error, e.Message);
                return false;
            }
        }
        /// <summary>
        /// Files first, then directories, each over its own connection. True means no exception was
        /// thrown: syncFileOrDir's result is not checked, so an item whose connection failed still
        /// counts.
        /// </summary>
        public static bool startSyncFileOrDir(string configDirectory, int TCPport, string serverIp, bool sendToServer)
        {
            try
            {
                foreach (string singleFileName in listSYNCFileCFG)
                {
                    syncFileOrDir(singleFileName, configDirectory, TCPport, false, serverIp, sendToServer);
                }
                foreach (string fileDir in listSYNCDirs)
                {
                    syncFileOrDir(fileDir, configDirectory, TCPport, true, serverIp, sendToServer);
                }
            }
            catch (Exception e)
            {
                // An exception on one item stops the remaining items, and the memory clean-up
                // below is skipped.
                logWriter_.LogWrite(LogType.Error, e.Message);
                return false;
            }
            // After a full pass the large transfer buffers are handed back; a clean-up failure is
            // logged and does not change the result.
            try
            {
                TCPSync.GarbageCleaner();
            }
            catch (Exception e2)
            {
                logWriter_.LogWrite(LogType.Error, e2.Message);
            }
            // Reached even when some items were not transferred, as noted above.
            return true;
        }
        /// <summary>
        /// The same as startSyncFileOrDir for one file; singleFilePath is a name relative to
        /// configDirectory.
        /// </summary>
        public static bool startSyncSingleFile(string singleFilePath, string configDirectory, int TCPport, string serverIp, bool sendToServer)
        {
            try
            {
                syncFileOrDir(singleFilePath, configDirectory, TCPport, false, serverIp, sendToServer);
            }
            catch (Exception e)
            {
                logWriter_.LogWrite(LogType.Error, e.Message);
                return false;
            }
            try
            {
                TCPSync.GarbageCleaner();
            }
            catch (Exception e2)
            {
                logWriter_.LogWrite(LogType.Error, e2.Message);
            }
            return true;
        }
        /// <summary>
        /// The same for one directory, which travels as a zip of its whole tree.
        /// </summary>
        public static bool startSyncSingleDir(string singleDirPath, string configDirectory, int TCPport, string serverIp, bool sendToServer)
        {
            try
            {
                syncFileOrDir(singleDirPath, configDirectory, TCPport, true, serverIp, sendToServer);
            }
            catch (Exception e)
            {
                logWriter_.LogWrite(LogType.Error, e.Message);
                return false;
            }
            try
            {
                TCPSync.GarbageCleaner();
            }
            catch (Exception e2)
            {
                logWriter_.LogWrite(LogType.Error, e2.Message);
            }
            return true;
        }
        // Entry Point - Single send

        private static bool syncFileOrDir(string singleFileOrDir, string configDirectory, int TCPport, bool isDirectory, string serverIp, bool sendToServer)
        {
            // The path is joined with a backslash, as the server joins the name it receives.
            string singleFileOrDirPath = configDirectory + "\\" + singleFileOrDir;
            logWriter_.LogWrite("FULL PATH TO SEND: " + singleFileOrDirPath);

            // Var where will be stored the hash
            string HashFileOrDir = "";
            string PUTFile = "";
            string PUTDir = "";
            // The flag decides only the verb; the hash that follows is always the local copy's, so
            // the server can tell whether the copies differ.
            if (sendToServer)
            {
                PUTDir = "PUT HASH|DIR|";
                PUTFile = "PUT HASH|FILE|";
            }
            else
            {
                PUTDir = "GET HASH|DIR|";
                PUTFile = "GET HASH|FILE|";
            }

            if (isDirectory)
            {
                logWriter_.LogWrite(LogType.Info, "CLIENT RESPONSE: directory... " + singleFileOrDir + " on " + configDirectory);
                // A missing directory hashes to EMPTY, so a directory absent on both ends is not
                // transferred.
                HashFileOrDir = PUTDir + singleFileOrDir + "|" + TCPSync.GetDirectoryHash(singleFileOrDirPath, logWriter_);
            }
            else
            {
                if (File.Exists(singleFileOrDirPath))
                {
                    logWriter_.LogWrite(LogType.Info, "CLIENT RESPONSE: file... " + singleFileOrDir + " on " + configDirectory);
                    HashFileOrDir = PUTFile + singleFileOrDir + "|" + TCPSync.GetFileHash(singleFileOrDirPath, logWriter_);
                }
                else
                {
                    if (!File.Exists(singleFileOrDirPath))
                    {
                        // WHEN file NOT exists, just send empty for the hash - This is for server
                        logWriter_.LogWrite(LogType.Warning, "CLIENT RESPONSE: NOT generated hash, file NOT exists... " + singleFileOrDir + " on " + configDirectory);
                        // Same marker as TCPSync.MissingHash: a file the server lacks too hashes
                        // to EMPTY there, so nothing is sent.
                        HashFileOrDir = PUTFile + singleFileOrDir + "|EMPTY";
                    }
                }
            }

            // Creates Tcp Client
            TcpClient client = new TcpClient();
            // The address is passed through ProfilerServices.ValidateIPAddress and then must parse
            // as an IP address; a failure throws to the caller.
            serverIp = ProfilerServices.ValidateIPAddress(logWriter_, serverIp);
            IPAddress ipAddressServer = IPAddress.Parse(serverIp);

            // Starts the connection
            connectionToServer(client, ipAddressServer, TCPport);

            // If connected, will sync...
            if (client.Connected)
            {
                // The result is getFromServer's, which is true once the exchange ran even when
                // nothing was stored.
                return getFromServer(client, singleFileOrDirPath, isDirectory, sendToServer, HashFileOrDir);
            }
            else
            {
                // connectionToServer logs and swallows a failed connect, so Connected is what
                // reveals it here.
                client.Close();
                logWriter_.LogWrite(LogType.Error, "CLIENT RESPONSE: I am NOT connected to SERVER!");
                return false;
            }
        }
        #endregion

        #region shared functions

        /// <summary>
        /// Connections to server.
        /// </summary>
        /// <param name="client">Receive ref'ed TcpClient to connect.</param>
        /// <param name="ipAddressServer">The IP address server.</param>
        /// <param name="tcpPort">The TCP port.</param>
        public static void connectionToServer(TcpClient client, IPAddress ipAddressServer, int tcpPort)
        {
            // Failures are only logged; callers must check client.Connected afterwards.
            try
            {
                client.Connect(new IPEndPoint(ipAddressServer, tcpPort));
                logWriter_.LogWrite(LogType.Info, "CLIENT RESPONSE: Connection to SERVER established...");
            }
            catch (Exception e)
            {
                logWriter_.LogWrite(LogType.Error, e.Message);
            }
        }
        /// <summary>
        /// Ends the connection to server.
        /// </summary>
        /// <param name="client">The client.</param>
        /// <returns></returns>
        public static bool endConnectionToServer(TcpClient client)
        {
            // True when the client was already disconnected too; false only when closing throws.
            try
            {
                if (client.Connected)
                {
                    client.GetStream().Close();
                    client.Close();
                    client.Dispose();
                    return true;
                }
                else
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                logWriter_.LogWrite(LogType.Error, e.Message);
                return false;
            }
        }

        /// <summary>
        /// Opens netStream and sends <c>singleFileDirPath</c> File or Dir from or to Server
        /// </summary>
        /// <param name="client">Must be connected</param>
        /// <param name="singleFileDirPath">Can be file or dir Single path + name + ext</param>
        /// <param name="isDirectory">true for Dir and false for file</param>
        /// <param name="sendToServer">false for GET and true for PUT the file to server</param>
        /// <param name="hashFileOrDir">Hash for file or dir</param>
        /// <returns></returns>
        public static bool getFromServer(TcpClient client, string singleFileDirPath, bool isDirectory, bool sendToServer, string hashFileOrDir)
        {
            // One exchange: the command, then a single content message in the direction the flag
            // gives.
            try
            {
                // The stream is disposed at the end of the exchange; the server closes its side
                // after its one reply.
                using (var NetStream = client.GetStream())
                {
                    if (client.Connected)
                    {
                        // Client SEND Hash for SERVER response with bool values
                        TCPSync.sendString(hashFileOrDir, NetStream, logWriter_);
                        // Flush net stream
                        NetStream.Flush();
                        // On PUT the content is sent whatever the hashes are, since the server
                        // reads one more message in either case and discards it when they match.
                        if (sendToServer)
                        {
                            // If client want to send local files or dirs to server...
                            Thread.Sleep(100);
                            // Sends the file or zipped directory, or the empty message when it is
                            // missing, unreadable or too big.
                            TCPSync.sendFile(singleFileDirPath, NetStream, logWriter_, isDirectory);
                        }
                        else
                        {
                            // If client WANT RECEIVE files or dirs from server...
                            TCPSync.getFile(client, singleFileDirPath, isDirectory, NetStream, logWriter_);
                        }
                        // True once the exchange ran: getFile's result, whether anything was
                        // stored, is not passed on.
                        return true;
                    }
                    else
                    {
                        logWriter_.LogWrite(LogType.Error, "CLIENT RESPONSE: I am NOT connected to SERVER!");
                        return false;
                    }
                }
            }
            catch (Exception serverEx)
            {
                logWriter_.LogWrite(LogType.Error, "GetFromServer() error: " + serverEx.Message);
                return false;
            }
        }
        #endregion
    }
