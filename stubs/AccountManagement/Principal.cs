/*
 * Stand-in for System.DirectoryServices.AccountManagement (missing from Mono): Principal and
 * IdentityType, with the identity lookup that UserPrincipal and GroupPrincipal share.
 *
 * A principal here is a local account of this machine (LocalAccounts.cs), so it has no directory
 * object behind it: GetUnderlyingObject returns null, and callers that read directory attributes
 * through it find none. Its SID is the made-up one described in LocalAccounts.cs.
 */
using System;
using System.Security.Principal;

namespace System.DirectoryServices.AccountManagement
{
    public enum IdentityType
    {
        SamAccountName = 0,
        Sid = 4
    }

    public class PrincipalOperationException : Exception
    {
        public PrincipalOperationException(string message) : base(message) { }
    }

    public abstract class Principal : IDisposable
    {
        /// <summary>
        /// The account data of the machine context the principal came from.
        /// </summary>
        internal readonly LocalAccounts accounts;
        private readonly string samAccountName;
        private readonly SecurityIdentifier sid;
        private bool disposed;

        /// <summary>A new principal of the context, used as the filter of a PrincipalSearcher.</summary>
        internal Principal(PrincipalContext context)
        {
            accounts = context.Accounts;
        }

        /// <summary>A principal for an existing local account.</summary>
        internal Principal(LocalAccounts accounts, string samAccountName, SecurityIdentifier sid)
        {
            this.accounts = accounts;
            this.samAccountName = samAccountName;
            this.sid = sid;
        }

        public string SamAccountName
        {
            get { CheckDisposed(); return samAccountName; }
        }

        public SecurityIdentifier Sid
        {
            get { CheckDisposed(); return sid; }
        }

        /// <summary>
        /// A local account has no directory object behind it, so there is none to return.
        /// </summary>
        public object GetUnderlyingObject()
        {
            CheckDisposed();
            return null;
        }

        public void Dispose()
        {
            disposed = true;
        }

        internal void CheckDisposed()
        {
            if (disposed) throw new ObjectDisposedException(GetType().Name);
        }

        /// <summary>
        /// True when an account with this name and SID is the one identityValue names: a SID
        /// string ("S-1-..."), or an account name, bare or as MACHINE\name for this machine.
        /// Names compare without regard to case, as Windows account names do.
        /// </summary>
        internal static bool Matches(string name, SecurityIdentifier accountSid, IdentityType? identityType, string identityValue)
        {
            if (identityValue == null) throw new ArgumentNullException("identityValue");
            bool bySid = identityType.HasValue
                ? identityType.Value == IdentityType.Sid
                : identityValue.StartsWith("S-1-", StringComparison.OrdinalIgnoreCase);
            if (bySid)
            {
                return string.Equals(accountSid.Value, identityValue, StringComparison.OrdinalIgnoreCase);
            }

            string wanted = identityValue;
            int slash = wanted.IndexOf('\\');
            if (slash >= 0)
            {
                string machine = wanted.Substring(0, slash);
                if (machine != "." && !machine.Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase)) return false;
                wanted = wanted.Substring(slash + 1);
            }
            return string.Equals(name, wanted, StringComparison.OrdinalIgnoreCase);
        }
    }
}
