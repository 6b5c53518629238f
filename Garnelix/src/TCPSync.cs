/*
 * The transfer layer under the GET/PUT HASH commands that TcpSyncSend and TcpXmlSyncReceive
 * exchange, plus the few network facts both ends ask for. Every string and every file travels as
 * one message in SyncChannel's framing (a four byte length, then the bytes) over the stream the
 * session authenticated. A file goes as one line of Base64 text; a directory goes the same way as
 * a zip of its whole tree and replaces the receiver's copy. The empty message is the "nothing to
 * send" answer, which is why even an empty file travels as a non-empty line, and why the lock
 * arbitration can read a sent file back as plain Base64 text. Both ends compare the hashes made
 * here, so they depend on the content only; an absent file or directory hashes to EMPTY, the
 * marker the client sends for a file it does not have.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

public static class TCPSync
{
    /// <summary>
    /// The hash of an absent file or directory. The client sends the same marker for a file it
    /// lacks (TcpSyncSend.BuildCommand), so a file that neither end has is not asked for again.
    /// </summary>
    public const string MissingHash = "EMPTY";

    /// <summary>
    /// Every sent file ends with a line break: Base64 ignores it, and it keeps an empty file apart
    /// from the empty "nothing to send" message.
    /// </summary>
    private const string LineEnd = "\r\n";

    /// <summary>
    /// How long ServerIsReachable waits for the server to accept a connection.
    /// </summary>
    private const int ReachableTimeoutMilliseconds = 5000;

    /// <summary>
    /// A received directory is unpacked beside its destination under this suffix, then swapped in;
    /// the copy it replaces waits under the second one until it is deleted.
    /// </summary>
    private const string ReceivingSuffix = ".receiving";
    private const string PreviousSuffix = ".previous";

    /// <summary>
    /// Zip entry names and the directory hash use '/' whatever the machine's own separator, so a
    /// Windows end and a Linux end hash and unpack the same tree the same way.
    /// </summary>
    private const char EntrySeparator = '/';

    /// <summary>
    /// The IPv4 address this machine's own name resolves to, as text: the address the console
    /// writes into the lock and the service compares with server.cfg, so it is the plain dotted
    /// form a person writes there. On Windows the resolver answers the machine's own name with
    /// its network addresses. On Unix the answer is the system resolver's (hosts file, then DNS),
    /// as for any other program there: Mono's Dns would answer the machine's own name from its
    /// interface list instead. A stand-alone machine whose hosts file maps its name to 127.0.0.1
    /// is therefore 127.0.0.1, and a server.cfg naming 127.0.0.1 names it.
    /// </summary>
    public static string GetLocalIPAddress()
    {
        string hostName = Dns.GetHostName();
        IEnumerable<IPAddress> addresses = Environment.OSVersion.Platform == PlatformID.Unix
            ? ResolveWithSystem(hostName)
            : Dns.GetHostEntry(hostName).AddressList;
        IPAddress address = addresses.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
        if (address == null)
        {
            throw new InvalidOperationException("this machine's name " + hostName + " resolves to no IPv4 address");
        }
        return address.ToString();
    }

    /// <summary>
    /// Whether the server accepts a TCP connection on the port within five seconds. The connection
    /// is closed at once; any failure, including a name that does not resolve, gives false.
    /// </summary>
    public static bool ServerIsReachable(string ip, int port)
    {
        using (TcpClient probe = new TcpClient())
        {
            try
            {
                Task connect = probe.ConnectAsync(ip, port);
                return connect.Wait(ReachableTimeoutMilliseconds) && probe.Connected;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Gives back the memory a finished session held. A directory travels whole, as a zip and its
    /// Base64 text, so a session leaves large buffers on the large object heap; they are collected
    /// and that heap compacted once, rather than left until the next collection comes by itself.
    /// </summary>
    public static void GarbageCleaner()
    {
        GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;
        GC.Collect();
        GC.WaitForPendingFinalizers();
    }

    /// <summary>
    /// Sends one string as one message. A failure to write ends the session, so it is left to the
    /// session's owner to catch and log.
    /// </summary>
    public static void sendString(string text, Stream stream, LogWriter log)
    {
        SyncChannel.WriteMessage(stream, Encoding.UTF8.GetBytes(text ?? ""));
    }

    /// <summary>
    /// Reads one message as a string. Null when the other end closed the session or the connection
    /// dropped, which callers take as the end of the session.
    /// </summary>
    public static string getString(TcpClient client, Stream stream, LogWriter log)
    {
        byte[] message = ReadOrNull(client, stream, log);
        return message == null ? null : Encoding.UTF8.GetString(message);
    }

    /// <summary>
    /// Sends a file, or a directory as one zip, as one message of Base64 text. What cannot be sent
    /// (missing, unreadable, or too big for one message) is logged and answered with the empty
    /// message, so the other end stays in step and keeps its own copy.
    /// </summary>
    public static void sendFile(string path, Stream stream, LogWriter log, bool isDirectory)
    {
        string what = (isDirectory ? "directory " : "file ") + path;
        byte[] payload = new byte[0];
        try
        {
            byte[] content = isDirectory ? ZipDirectory(path) : ReadFile(path);
            if (content == null)
            {
                log.LogWrite(LogType.Warning, "SYNC: " + what + " does not exist: nothing sent");
            }
            else if (Base64Length(content.Length) + LineEnd.Length > SyncChannel.MaxMessageBytes)
            {
                log.LogWrite(LogType.Error, "SYNC: " + what + " is too big to send (" + content.Length + " bytes): nothing sent");
            }
            else
            {
                string text = Convert.ToBase64String(content) + LineEnd;
                payload = Encoding.ASCII.GetBytes(text);
                log.LogWrite(LogType.Info, "SYNC: sending " + what + " (" + content.Length + " bytes)");
            }
        }
        catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
        {
            log.LogWrite(LogType.Error, "SYNC: cannot read " + what + ": " + ex.Message + ": nothing sent");
        }
        SyncChannel.WriteMessage(stream, payload);
    }

    /// <summary>
    /// Receives what sendFile sent and stores it at path: a file is replaced atomically, a
    /// directory is unpacked beside its destination and then takes the place of the local one.
    /// True only when something was received and stored; false when the other end had nothing to
    /// send, the connection dropped, or the content could not be stored (the local copy then stays
    /// as it was).
    /// </summary>
    public static bool getFile(TcpClient client, string path, bool isDirectory, Stream stream, LogWriter log)
    {
        byte[] message = ReadOrNull(client, stream, log);
        if (message == null || message.Length == 0) return false;

        string what = (isDirectory ? "directory " : "file ") + path;
        try
        {
            byte[] content = Convert.FromBase64String(Encoding.ASCII.GetString(message));
            if (isDirectory)
                ReplaceDirectory(path, content, log);
            else
                AtomicFile.WriteAllBytes(path, content, log);
            log.LogWrite(LogType.Info, "SYNC: received " + what + " (" + content.Length + " bytes) from " + Describe(client));
            return true;
        }
        catch (Exception ex)
        {
            log.LogWrite(LogType.Error, "SYNC: cannot store the " + what + " sent by " + Describe(client) + ": " + ex.Message);
            return false;
        }
    }

    /// <summary>
    /// SHA-256 of the file's bytes in lowercase hex; EMPTY when the file does not exist, and the
    /// empty string, which matches no hash, when it cannot be read.
    /// </summary>
    public static string GetFileHash(string path, LogWriter log)
    {
        if (!File.Exists(path)) return MissingHash;
        try
        {
            using (SHA256 sha = SHA256.Create())
            using (FileStream file = OpenShared(path))
            {
                return ToHex(sha.ComputeHash(file));
            }
        }
        catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
        {
            log.LogWrite(LogType.Error, "SYNC: cannot hash file " + path + ": " + ex.Message);
            return "";
        }
    }

    /// <summary>
    /// SHA-256 over the directory's tree: every sub-directory and every file by its path relative
    /// to the directory, each file with the hash of its bytes, in ordinal order. Two trees with
    /// the same names and contents hash the same on any machine; times and attributes do not
    /// count. EMPTY when the directory does not exist, the empty string when it cannot be read.
    /// </summary>
    public static string GetDirectoryHash(string path, LogWriter log)
    {
        if (!Directory.Exists(path)) return MissingHash;
        try
        {
            StringBuilder manifest = new StringBuilder();
            foreach (KeyValuePair<string, string> entry in TreeEntries(path))
            {
                // A directory is listed by its name alone, a file by its name and content hash.
                if (entry.Value == null)
                    manifest.Append("D|").Append(entry.Key).Append('\n');
                else
                    manifest.Append("F|").Append(entry.Key).Append('|').Append(GetFileHash(entry.Value, log)).Append('\n');
            }
            using (SHA256 sha = SHA256.Create())
            {
                return ToHex(sha.ComputeHash(Encoding.UTF8.GetBytes(manifest.ToString())));
            }
        }
        catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
        {
            log.LogWrite(LogType.Error, "SYNC: cannot hash directory " + path + ": " + ex.Message);
            return "";
        }
    }

    /// <summary>
    /// The entries below a directory, sorted by relative name ('/'-separated): the value is the
    /// full path of a file, or null for a sub-directory.
    /// </summary>
    private static List<KeyValuePair<string, string>> TreeEntries(string root)
    {
        List<KeyValuePair<string, string>> entries = new List<KeyValuePair<string, string>>();
        foreach (string dir in Directory.GetDirectories(root, "*", SearchOption.AllDirectories))
            entries.Add(new KeyValuePair<string, string>(RelativeName(root, dir), null));
        foreach (string file in Directory.GetFiles(root, "*", SearchOption.AllDirectories))
            entries.Add(new KeyValuePair<string, string>(RelativeName(root, file), file));
        entries.Sort((a, b) => string.CompareOrdinal(a.Key, b.Key));
        return entries;
    }

    private static string RelativeName(string root, string fullPath)
    {
        string relative = fullPath.Substring(root.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        return relative.Replace(Path.DirectorySeparatorChar, EntrySeparator);
    }

    /// <summary>
    /// The file's bytes, read while other programs may still have it open; null when it does not
    /// exist.
    /// </summary>
    private static byte[] ReadFile(string path)
    {
        if (!File.Exists(path)) return null;
        using (FileStream file = OpenShared(path))
        using (MemoryStream copy = new MemoryStream())
        {
            file.CopyTo(copy);
            return copy.ToArray();
        }
    }

    private static FileStream OpenShared(string path)
    {
        return new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
    }

    /// <summary>
    /// The directory's whole tree as a zip, empty sub-directories included; null when it does not
    /// exist.
    /// </summary>
    private static byte[] ZipDirectory(string path)
    {
        if (!Directory.Exists(path)) return null;
        using (MemoryStream buffer = new MemoryStream())
        {
            using (ZipArchive zip = new ZipArchive(buffer, ZipArchiveMode.Create, true))
            {
                foreach (KeyValuePair<string, string> entry in TreeEntries(path))
                {
                    if (entry.Value == null)
                    {
                        zip.CreateEntry(entry.Key + EntrySeparator);
                        continue;
                    }
                    using (Stream target = zip.CreateEntry(entry.Key, CompressionLevel.Optimal).Open())
                    using (FileStream source = OpenShared(entry.Value))
                    {
                        source.CopyTo(target);
                    }
                }
            }
            return buffer.ToArray();
        }
    }

    /// <summary>
    /// Unpacks the zip into a sibling folder, then swaps it in for the directory at path. The old
    /// copy is moved aside first and deleted last, so the directory is missing only between two
    /// renames; if anything fails before the swap, the old copy is left untouched.
    /// </summary>
    private static void ReplaceDirectory(string path, byte[] zipBytes, LogWriter log)
    {
        string staging = path + ReceivingSuffix;
        string previous = path + PreviousSuffix;
        if (Directory.Exists(staging)) Directory.Delete(staging, true);
        Directory.CreateDirectory(staging);
        try
        {
            string stagingRoot = Path.GetFullPath(staging).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            using (ZipArchive zip = new ZipArchive(new MemoryStream(zipBytes), ZipArchiveMode.Read))
            {
                foreach (ZipArchiveEntry entry in zip.Entries)
                {
                    // The name is the sender's: it must land inside the staging folder.
                    string target = Path.GetFullPath(Path.Combine(staging, entry.FullName.Replace(EntrySeparator, Path.DirectorySeparatorChar)));
                    if (!target.StartsWith(stagingRoot, StringComparison.Ordinal))
                    {
                        throw new InvalidDataException("the entry '" + entry.FullName + "' points outside the directory");
                    }
                    if (entry.FullName.EndsWith(EntrySeparator.ToString(), StringComparison.Ordinal))
                    {
                        Directory.CreateDirectory(target);
                        continue;
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    using (Stream source = entry.Open())
                    using (FileStream file = new FileStream(target, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        source.CopyTo(file);
                    }
                }
            }

            if (Directory.Exists(previous)) Directory.Delete(previous, true);
            if (Directory.Exists(path)) Directory.Move(path, previous);
            Directory.Move(staging, path);
        }
        catch
        {
            try { if (Directory.Exists(staging)) Directory.Delete(staging, true); } catch (Exception) { /* left for the next transfer to clear */ }
            throw;
        }

        try
        {
            if (Directory.Exists(previous)) Directory.Delete(previous, true);
        }
        catch (Exception ex)
        {
            // The new copy is in place; the old one is cleared by the next transfer.
            log.LogWrite(LogType.Warning, "SYNC: the replaced copy " + previous + " could not be deleted yet: " + ex.Message);
        }
    }

    /// <summary>
    /// The C library's resolver, asked for the name's IPv4 stream addresses (AF_INET, SOCK_STREAM)
    /// in the order it gives them.
    /// </summary>
    private static List<IPAddress> ResolveWithSystem(string name)
    {
        AddrInfo hints = new AddrInfo { Family = 2, SocketType = 1 };
        IntPtr first;
        int error = getaddrinfo(name, null, ref hints, out first);
        if (error != 0) throw new SocketException(11001);
        List<IPAddress> found = new List<IPAddress>();
        try
        {
            for (IntPtr node = first; node != IntPtr.Zero; )
            {
                AddrInfo info = (AddrInfo)Marshal.PtrToStructure(node, typeof(AddrInfo));
                if (info.Family == 2 && info.Address != IntPtr.Zero)
                {
                    // sockaddr_in: family (2 bytes), port (2 bytes), then the address in network order
                    byte[] bytes = new byte[4];
                    Marshal.Copy(IntPtr.Add(info.Address, 4), bytes, 0, 4);
                    found.Add(new IPAddress(bytes));
                }
                node = info.Next;
            }
        }
        finally
        {
            freeaddrinfo(first);
        }
        return found;
    }

    /// <summary>struct addrinfo as the GNU C library lays it out.</summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct AddrInfo
    {
        public int Flags;
        public int Family;
        public int SocketType;
        public int Protocol;
        public uint AddressLength;
        public IntPtr Address;
        public IntPtr CanonicalName;
        public IntPtr Next;
    }

    [DllImport("libc", EntryPoint = "getaddrinfo")]
    private static extern int getaddrinfo(string node, string service, ref AddrInfo hints, out IntPtr result);

    [DllImport("libc", EntryPoint = "freeaddrinfo")]
    private static extern void freeaddrinfo(IntPtr result);

    /// <summary>
    /// One message, or null when the session ended: a clean close, a broken frame or a timeout.
    /// </summary>
    private static byte[] ReadOrNull(TcpClient client, Stream stream, LogWriter log)
    {
        try
        {
            return SyncChannel.ReadMessage(stream);
        }
        catch (Exception ex) when (ex is IOException || ex is InvalidDataException || ex is ObjectDisposedException)
        {
            log.LogWrite(LogType.Warning, "SYNC: the connection with " + Describe(client) + " dropped: " + ex.Message);
            return null;
        }
    }

    private static string Describe(TcpClient client)
    {
        try
        {
            return client.Client.RemoteEndPoint.ToString();
        }
        catch (Exception)
        {
            return "the other end";
        }
    }

    private static long Base64Length(long bytes)
    {
        return (bytes + 2) / 3 * 4;
    }

    private static string ToHex(byte[] hash)
    {
        StringBuilder hex = new StringBuilder(hash.Length * 2);
        foreach (byte b in hash) hex.Append(b.ToString("x2"));
        return hex.ToString();
    }
}
