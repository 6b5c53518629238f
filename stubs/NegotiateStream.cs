/*
 * Stand-in for System.Net.Security.NegotiateStream, compiled into Garnelix only when building off
 * Windows (Garnelix.csproj); being a source type, it shadows the framework's (warning CS0436).
 * Mono 6.8's NegotiateStream throws NotImplementedException from AuthenticateAsServer and
 * AuthenticateAsClient, and the Windows domain sign-in (Kerberos/NTLM) it performs is not available
 * on such a machine. This replacement only exchanges the two ends' account names (DOMAIN\user of
 * the running process) in clear, reports the peer's as RemoteIdentity with the authentication type
 * "stand-in", and passes the data through unchanged: it proves no identity and encrypts nothing.
 * It talks only to itself, and carries only the members SyncChannel uses.
 */
using System.IO;
using System.Security.Authentication;
using System.Security.Principal;
using System.Text;

namespace System.Net.Security
{
    public class NegotiateStream : Stream
    {
        /// <summary>
        /// The reported authentication type, so the logs show that no real sign-in took place.
        /// </summary>
        public const string StandInAuthenticationType = "stand-in";

        /// <summary>An account name longer than this is refused as garbage.</summary>
        private const int MaxNameBytes = 1024;

        private readonly Stream inner_;
        private readonly bool leaveInnerStreamOpen_;
        private IIdentity remoteIdentity_;

        public NegotiateStream(Stream innerStream, bool leaveInnerStreamOpen)
        {
            if (innerStream == null) throw new ArgumentNullException("innerStream");
            inner_ = innerStream;
            leaveInnerStreamOpen_ = leaveInnerStreamOpen;
        }

        /// <summary>True once the two ends have exchanged their account names.</summary>
        public bool IsAuthenticated
        {
            get { return remoteIdentity_ != null; }
        }

        /// <summary>The peer's account name, as it stated it.</summary>
        public IIdentity RemoteIdentity
        {
            get
            {
                if (remoteIdentity_ == null) throw new InvalidOperationException("the stream is not authenticated");
                return remoteIdentity_;
            }
        }

        /// <summary>
        /// The accepting end reads the caller's name first, then states its own. The credential
        /// and the protection levels cannot be honoured here and are not used.
        /// </summary>
        public void AuthenticateAsServer(NetworkCredential credential, ProtectionLevel requiredProtectionLevel, TokenImpersonationLevel requiredImpersonationLevel)
        {
            string peer = ReadName();
            WriteName(LocalAccount());
            remoteIdentity_ = new GenericIdentity(peer, StandInAuthenticationType);
        }

        /// <summary>
        /// The connecting end states its name first, then reads the server's. The target name, like
        /// the credential and the protection levels, is not used.
        /// </summary>
        public void AuthenticateAsClient(NetworkCredential credential, string targetName, ProtectionLevel requiredProtectionLevel, TokenImpersonationLevel allowedImpersonationLevel)
        {
            WriteName(LocalAccount());
            string peer = ReadName();
            remoteIdentity_ = new GenericIdentity(peer, StandInAuthenticationType);
        }

        private static string LocalAccount()
        {
            return Environment.UserDomainName + "\\" + Environment.UserName;
        }

        /// <summary>A name goes as a two byte big-endian length and its UTF-8 bytes.</summary>
        private void WriteName(string name)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(name);
            byte[] frame = new byte[2 + bytes.Length];
            frame[0] = (byte)(bytes.Length >> 8);
            frame[1] = (byte)(bytes.Length & 0xFF);
            Buffer.BlockCopy(bytes, 0, frame, 2, bytes.Length);
            inner_.Write(frame, 0, frame.Length);
            inner_.Flush();
        }

        private string ReadName()
        {
            byte[] header = ReadExactly(2);
            int length = (header[0] << 8) | header[1];
            if (length == 0 || length > MaxNameBytes)
            {
                throw new AuthenticationException("the other end stated no usable account name");
            }
            return Encoding.UTF8.GetString(ReadExactly(length));
        }

        private byte[] ReadExactly(int count)
        {
            byte[] buffer = new byte[count];
            int total = 0;
            while (total < count)
            {
                int read = inner_.Read(buffer, total, count - total);
                if (read <= 0) throw new IOException("the other end closed the connection during authentication");
                total += read;
            }
            return buffer;
        }

        public override bool CanRead
        {
            get { return inner_.CanRead; }
        }

        public override bool CanWrite
        {
            get { return inner_.CanWrite; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override bool CanTimeout
        {
            get { return inner_.CanTimeout; }
        }

        public override int ReadTimeout
        {
            get { return inner_.ReadTimeout; }
            set { inner_.ReadTimeout = value; }
        }

        public override int WriteTimeout
        {
            get { return inner_.WriteTimeout; }
            set { inner_.WriteTimeout = value; }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return inner_.Read(buffer, offset, count);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            inner_.Write(buffer, offset, count);
        }

        public override void Flush()
        {
            inner_.Flush();
        }

        // A network stream has no length or position, as with the framework's class.
        public override long Length
        {
            get { throw new NotSupportedException(); }
        }

        public override long Position
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing && !leaveInnerStreamOpen_) inner_.Dispose();
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
