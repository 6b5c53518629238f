/*
 * Stand-in for System.DirectoryServices.AccountManagement (missing from Mono): PrincipalSearcher
 * and PrincipalSearchResult. A search lists every local user or every local group of the filter's
 * machine context, by the filter's kind (the callers set no other filter property).
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace System.DirectoryServices.AccountManagement
{
    /// <summary>
    /// FindAll wraps new principals from the filter context's account lists in a result that
    /// refuses enumeration once disposed.
    /// </summary>
    public class PrincipalSearchResult<T> : IEnumerable<T>, IDisposable
    {
        private readonly List<T> items;
        private bool disposed;

        internal PrincipalSearchResult(List<T> items)
        {
            this.items = items;
        }

        public IEnumerator<T> GetEnumerator()
        {
            if (disposed) throw new ObjectDisposedException(GetType().Name);
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
            disposed = true;
        }
    }

    public class PrincipalSearcher : IDisposable
    {
        private readonly Principal queryFilter;
        private bool disposed;

        public PrincipalSearcher(Principal queryFilter)
        {
            this.queryFilter = queryFilter;
        }

        public PrincipalSearchResult<Principal> FindAll()
        {
            if (disposed) throw new ObjectDisposedException(GetType().Name);
            LocalAccounts accounts = queryFilter.accounts;
            List<Principal> found = new List<Principal>();
            // This stub ignores any property set on the filter, unlike the library, which narrows
            // the matches by those properties.
            if (queryFilter is UserPrincipal)
            {
                foreach (LocalAccounts.User u in accounts.Users) found.Add(new UserPrincipal(accounts, u));
            }
            else if (queryFilter is GroupPrincipal)
            {
                foreach (LocalAccounts.Group g in accounts.Groups) found.Add(new GroupPrincipal(accounts, g));
            }
            return new PrincipalSearchResult<Principal>(found);
        }

        public void Dispose()
        {
            disposed = true;
        }
    }
}
