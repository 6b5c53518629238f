/*
 * Stand-in for System.DirectoryServices.AccountManagement (missing from Mono): PrincipalContext,
 * ContextType and PrincipalServerDownException.
 *
 * A machine context is served from this machine's local users and groups (/etc/passwd and
 * /etc/group, see LocalAccounts.cs). A domain context cannot be had here: creating one throws
 * PrincipalServerDownException, just as it does on a Windows machine outside a domain, which the
 * callers already catch.
 */
using System;

namespace System.DirectoryServices.AccountManagement
{
    public enum ContextType
    {
        Machine = 0,
        Domain = 1
    }

    public class PrincipalServerDownException : Exception
    {
        public PrincipalServerDownException(string message) : base(message) { }
    }

    public class PrincipalContext : IDisposable
    {
        private readonly LocalAccounts accounts;
        private bool disposed;

        public PrincipalContext(ContextType contextType) : this(contextType, null) { }

        /// <summary>
        /// name is the domain for a domain context and the machine for a machine context; a
        /// machine context only reaches this machine (no name, ".", "localhost" or its own name).
        /// </summary>
        public PrincipalContext(ContextType contextType, string name)
        {
            if (contextType == ContextType.Domain)
            {
                throw new PrincipalServerDownException("The server could not be contacted." + (string.IsNullOrEmpty(name) ? "" : " (" + name + ")"));
            }
            if (!string.IsNullOrEmpty(name) && name != "." &&
                !name.Equals("localhost", StringComparison.OrdinalIgnoreCase) &&
                !name.Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase))
            {
                throw new PrincipalServerDownException("The machine " + name + " could not be contacted.");
            }
            accounts = LocalAccounts.Read();
        }

        internal LocalAccounts Accounts
        {
            get
            {
                if (disposed) throw new ObjectDisposedException(GetType().Name);
                return accounts;
            }
        }

        public void Dispose()
        {
            disposed = true;
        }
    }
}
