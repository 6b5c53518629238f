/*
 * Authenticates a TCP connection between farm machines with NegotiateStream, checks that both ends
 * speak the same protocol version, and then carries length-prefixed messages over the encrypted
 * stream. Both authenticate methods follow the same order: short handshake timeouts, Negotiate
 * authentication, recording the peer identity, longer session timeouts, then a version exchange.
 * That exchange is itself framed by WriteMessage and read by ReadMessage. Any failure disposes the
 * secure stream, which also closes the underlying connection, and returns null; callers then
 * exchange messages only over a stream these methods returned.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Principal;
using System.Text;

/// <summary>
/// The secured connection the machines in a farm use to talk to each other.
///
/// This wraps the connection in NegotiateStream, the .NET Framework implementation of SPNEGO,
/// which selects Kerberos when both machines belong to a domain the other trusts and falls back
/// to NTLM otherwise. The session is encrypted and signed, and each end learns which account the
/// other proved it is.
/// </summary>
public static class SyncChannel
{
    /// <summary>
    /// Upper bound for a single message. Protects the process against a connection that declares
    /// an enormous length and makes the reader allocate it up front.
    /// </summary>
    public const int MaxMessageBytes = 256 * 1024 * 1024;

    /// <summary>
    /// How long a connection may take to authenticate, and how long a session may stay idle.
    /// </summary>
    private const int AuthenticationTimeoutMilliseconds = 30 * 1000;
    /// <summary>
    /// 120000 ms, four times the authentication limit; RelaxTimeoutsForSession applies it once
    /// authentication has succeeded.
    /// </summary>
    private const int SessionTimeoutMilliseconds = 120 * 1000;

    /// <summary>
    /// The wire protocol the two ends agree on before exchanging anything else.
    ///
    /// One number, not a range: both ends must speak exactly the same version, otherwise the
    /// session is refused and the mismatch is logged.
    /// </summary>
    public const int ProtocolVersion = 3;

    /// <summary>
    /// The handshake text is this prefix followed by the decimal version, for example VDIPSYNC/3
    /// for version 3; ReadVersion matches the prefix ignoring case.
    /// </summary>
    private const string ProtocolPrefix = "VDIPSYNC/";

    /// <summary>
    /// What one end learned about its peer.
    ///
    /// Name and AuthenticationType come from the authenticated identity; Address is the address
    /// the caller passed in.
    /// </summary>
    public class PeerInfo
    {
        /// <summary>
        /// Placeholders kept when the security package reports no name or type, so log lines never
        /// show blanks.
        /// </summary>
        public string Name = "unknown";
        public string AuthenticationType = "unknown";
        public string Address = "";

        /// <summary>
        /// Prints the local ProtocolVersion constant, which equals the peer's once the version
        /// exchange has succeeded.
        /// </summary>
        public string Describe()
        {
            return Name + " (" + Address + ", " + AuthenticationType + ", protocol " + ProtocolVersion + ")";
        }
    }

    /// <summary>
    /// Secures an accepted connection. Returns null and closes the stream when the peer cannot
    /// prove an identity or speaks another protocol version, so the caller follows one code path:
    /// no secure stream, no service.
    /// </summary>
    public static NegotiateStream AuthenticateIncoming(NetworkStream rawStream, LogWriter log, string clientAddress, out PeerInfo peer)
    {
        // peer is assigned before anything can fail, so the out value carries at least the address
        // even when null is returned.
        peer = new PeerInfo { Address = clientAddress };
        // false turns leaveInnerStreamOpen off: disposing the secure stream also closes rawStream.
        NegotiateStream secure = new NegotiateStream(rawStream, false);
        try
        {
            secure.ReadTimeout = AuthenticationTimeoutMilliseconds;
            secure.WriteTimeout = AuthenticationTimeoutMilliseconds;
            // Uses this process's default credentials and requires encryption and signing.
            // Identification level lets the server learn the caller's identity without being able
            // to impersonate it.
            secure.AuthenticateAsServer(System.Net.CredentialCache.DefaultNetworkCredentials, ProtectionLevel.EncryptAndSign, TokenImpersonationLevel.Identification);
            if (!secure.IsAuthenticated)
            {
                log.LogWrite(LogType.Warning, "SERVER: authentication failed for " + clientAddress + ", connection closed");
                secure.Dispose();
                return null;
            }
            Describe(secure.RemoteIdentity, peer);
            RelaxTimeoutsForSession(secure);
            // The version check runs inside the already encrypted session, so the handshake text
            // travels protected.
            if (!AgreeOnVersionAsServer(secure, log, peer.Name))
            {
                secure.Dispose();
                return null;
            }
            return secure;
        }
        catch (Exception e)
        {
            log.LogWrite(LogType.Warning, "SERVER: could not authenticate " + clientAddress + ": " + e.Message
                + ". A component running an older version cannot synchronise: all machines in the farm must run the same version.");
            try { secure.Dispose(); } catch { /* the connection is already gone */ }
            return null;
        }
    }

    /// <summary>
    /// Secures an outgoing connection. The client names the service principal it expects the
    /// server to be, and errors say which end of the channel they came from.
    /// </summary>
    public static NegotiateStream AuthenticateOutgoing(NetworkStream rawStream, LogWriter log, string serverAddress, out PeerInfo peer)
    {
        peer = new PeerInfo { Address = serverAddress };
        NegotiateStream secure = new NegotiateStream(rawStream, false);
        try
        {
            secure.ReadTimeout = AuthenticationTimeoutMilliseconds;
            secure.WriteTimeout = AuthenticationTimeoutMilliseconds;
            // The client also names the service principal it expects of the server, built by
            // ServicePrincipalNameFor, which Kerberos uses to select the server it authenticates
            // to.
            secure.AuthenticateAsClient(System.Net.CredentialCache.DefaultNetworkCredentials, ServicePrincipalNameFor(serverAddress), ProtectionLevel.EncryptAndSign, TokenImpersonationLevel.Identification);
            if (!secure.IsAuthenticated)
            {
                log.LogWrite(LogType.Error, "CLIENT: authentication to " + serverAddress + " failed");
                secure.Dispose();
                return null;
            }
            Describe(secure.RemoteIdentity, peer);
            RelaxTimeoutsForSession(secure);
            if (!AgreeOnVersionAsClient(secure, log, serverAddress))
            {
                secure.Dispose();
                return null;
            }
            return secure;
        }
        catch (Exception e)
        {
            log.LogWrite(LogType.Error, "CLIENT: could not authenticate to " + serverAddress + ": " + e.Message
                + ". Check that both machines are domain members and can reach a domain controller.");
            try { secure.Dispose(); } catch { /* the connection is already gone */ }
            return null;
        }
    }

    /// <summary>
    /// Applies the longer session timeout to both reading and writing once authentication is done.
    /// </summary>
    private static void RelaxTimeoutsForSession(NegotiateStream secure)
    {
        secure.ReadTimeout = SessionTimeoutMilliseconds;
        secure.WriteTimeout = SessionTimeoutMilliseconds;
    }

    /// <summary>
    /// Turns the identity the security package exposes into the two strings the log shows.
    /// </summary>
    private static void Describe(IIdentity identity, PeerInfo peer)
    {
        // With no identity, the placeholders stay in place.
        if (identity == null) return;
        if (!string.IsNullOrWhiteSpace(identity.Name)) peer.Name = identity.Name;
        if (!string.IsNullOrWhiteSpace(identity.AuthenticationType)) peer.AuthenticationType = identity.AuthenticationType;
    }

    /// <summary>
    /// Protocol agreement, accepting side: reads the peer's version first, then answers with its own.
    /// </summary>
    private static bool AgreeOnVersionAsServer(Stream stream, LogWriter log, string peer)
    {
        // The server always sends its own version, even on a mismatch, so the client can log which
        // number it met.
        int theirs = ReadVersion(stream);
        WriteMessage(stream, Encoding.UTF8.GetBytes(ProtocolPrefix + ProtocolVersion));
        if (theirs == ProtocolVersion) return true;
        log.LogWrite(LogType.Warning, "SERVER: " + peer + " speaks sync protocol " + DescribeVersion(theirs) + ", this machine speaks " + ProtocolVersion + ". The two are not compatible: align the version on both machines.");
        return false;
    }

    /// <summary>
    /// Protocol agreement, connecting side: sends its own version first, then reads the peer's.
    /// </summary>
    private static bool AgreeOnVersionAsClient(Stream stream, LogWriter log, string peer)
    {
        // Must stay the mirror of the server side: if both ends read first, each would wait for
        // the other until the session timeout.
        WriteMessage(stream, Encoding.UTF8.GetBytes(ProtocolPrefix + ProtocolVersion));
        int theirs = ReadVersion(stream);
        if (theirs == ProtocolVersion) return true;
        log.LogWrite(LogType.Error, "CLIENT: " + peer + " speaks sync protocol " + DescribeVersion(theirs) + ", this machine speaks " + ProtocolVersion + ". The two are not compatible: align the version on both machines.");
        return false;
    }

    /// <returns>
    /// The peer's number, or -1 when the first message is not a version handshake at all or
    /// cannot be read.
    /// </returns>
    private static int ReadVersion(Stream stream)
    {
        try
        {
            // A peer that closes before sending, or sends an unacceptable frame, ends up as -1
            // through the null check or the catch.
            byte[] first = ReadMessage(stream);
            if (first == null) return -1;
            string text = Encoding.UTF8.GetString(first).Trim();
            if (!text.StartsWith(ProtocolPrefix, StringComparison.OrdinalIgnoreCase)) return -1;
            int parsed;
            // VDIPSYNC/3 gives 3, and vdipsync/4 gives 4 because the prefix match ignores case;
            // VDIPSYNC/x, or text without the prefix, gives -1.
            return int.TryParse(text.Substring(ProtocolPrefix.Length), out parsed) ? parsed : -1;
        }
        catch (Exception)
        {
            return -1;
        }
    }

    private static string DescribeVersion(int version)
    {
        // Any negative number, including the -1 sentinel, is described as unrecognised.
        return version < 0 ? "an unrecognised version" : version.ToString();
    }

    /// <summary>
    /// The service principal the client's Kerberos negotiation is keyed to: HOST/&lt;name&gt;.
    ///
    /// When the address is an IP address its host name is looked up and used instead of the
    /// address itself.
    /// </summary>
    private static string ServicePrincipalNameFor(string serverAddress)
    {
        try
        {
            IPAddress address;
            if (IPAddress.TryParse(serverAddress, out address))
            {
                string name = Dns.GetHostEntry(address).HostName;
                if (!string.IsNullOrWhiteSpace(name)) return "HOST/" + name;
            }
            else
            {
                return "HOST/" + serverAddress;
            }
        }
        catch (Exception)
        {
            // Fall through to the literal target.
        }
        return "HOST/" + serverAddress;
    }

    /// <summary>
    /// One message: a four byte big-endian length followed by exactly that many bytes.
    /// </summary>
    public static void WriteMessage(Stream stream, byte[] payload)
    {
        // A null payload is sent as an empty message: a header of four zero bytes and no body.
        if (payload == null) payload = new byte[0];
        if (payload.Length > MaxMessageBytes)
        {
            throw new InvalidOperationException("message of " + payload.Length + " bytes exceeds the " + MaxMessageBytes + " byte limit");
        }
        byte[] header = new byte[4];
        // Big-endian, most significant byte first. For a 300 byte payload, 300 = 0x0000012C, so
        // the header is 00 00 01 2C.
        header[0] = (byte)((payload.Length >> 24) & 0xFF);
        header[1] = (byte)((payload.Length >> 16) & 0xFF);
        header[2] = (byte)((payload.Length >> 8) & 0xFF);
        header[3] = (byte)(payload.Length & 0xFF);
        stream.Write(header, 0, header.Length);
        if (payload.Length != 0)
        {
            stream.Write(payload, 0, payload.Length);
        }
        // Flushes so the frame leaves now; the peer may be blocked in ReadExactly waiting for it.
        stream.Flush();
    }

    /// <summary>
    /// Reads one message, or returns null when the peer closed the connection before it began.
    /// Closing in the middle of a message is an error, not an empty result.
    /// </summary>
    public static byte[] ReadMessage(Stream stream)
    {
        // Null only when the stream ended before any header byte arrived, which tells a clean
        // close between messages apart from a broken frame.
        byte[] header = ReadExactly(stream, 4);
        if (header == null) return null;

        // Reassembles the big-endian header. A first byte of 0x80 or above makes the int negative,
        // and anything over 268435456 bytes (256 MiB) is refused before the body buffer is
        // allocated.
        int length = (header[0] << 24) | (header[1] << 16) | (header[2] << 8) | header[3];
        if (length < 0 || length > MaxMessageBytes)
        {
            throw new InvalidDataException("declared message length of " + length + " bytes is not acceptable");
        }
        // A zero-length frame returns an empty array without reading the stream again.
        if (length == 0) return new byte[0];

        byte[] body = ReadExactly(stream, length);
        if (body == null)
        {
            throw new EndOfStreamException("the connection closed while reading a message");
        }
        return body;
    }

    /// <summary>
    /// Reads until the buffer is full.
    ///
    /// A frame's header and body are not guaranteed to arrive together, so a single stream.Read
    /// cannot be trusted to return a whole frame.
    /// </summary>
    /// <returns>
    /// The bytes, or null when the stream ended before the first one arrived.
    /// A stream that ends part way through throws: that is a broken frame, not a short one.
    /// </returns>
    private static byte[] ReadExactly(Stream stream, int count)
    {
        // For example, with count 4, a first Read returning 1 byte and a second returning 3 fill
        // the buffer; a Read returning 0 after 2 bytes throws.
        byte[] buffer = new byte[count];
        int total = 0;
        while (total < count)
        {
            int read = stream.Read(buffer, total, count - total);
            if (read <= 0)
            {
                if (total == 0) return null;
                throw new EndOfStreamException("the connection closed after " + total + " of " + count + " bytes");
            }
            total += read;
        }
        return buffer;
    }
}
