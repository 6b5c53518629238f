/*
 * Stand-in for System.DirectoryServices.AccountManagement (missing from Mono): UserPrincipal, a
 * user of this machine read from /etc/passwd (LocalAccounts.cs).
 */
using System;
using System.Collections.Generic;

namespace System.DirectoryServices.AccountManagement
{
    public class UserPrincipal : Principal
    {
        private readonly LocalAccounts.User user;

        /// <summary>A new user of the context; the callers use it as a search filter for users.</summary>
        public UserPrincipal(PrincipalContext context) : base(context) { }

        internal UserPrincipal(LocalAccounts accounts, LocalAccounts.User user)
            : base(accounts, user.Name, user.Sid)
        {
            this.user = user;
        }

        /// <summary>The user named by identityValue (a SID string or an account name), or null.</summary>
        public static UserPrincipal FindByIdentity(PrincipalContext context, string identityValue)
        {
            return Find(context, null, identityValue);
        }

        public static UserPrincipal FindByIdentity(PrincipalContext context, IdentityType identityType, string identityValue)
        {
            return Find(context, identityType, identityValue);
        }

        private static UserPrincipal Find(PrincipalContext context, IdentityType? identityType, string identityValue)
        {
            LocalAccounts accounts = context.Accounts;
            foreach (LocalAccounts.User u in accounts.Users)
            {
                if (Matches(u.Name, u.Sid, identityType, identityValue)) return new UserPrincipal(accounts, u);
            }
            return null;
        }

        /// <summary>
        /// The groups that make up the user's access: the primary group, then every group that
        /// lists the user. Local groups do not nest, so there is nothing further to expand.
        /// </summary>
        public PrincipalSearchResult<Principal> GetAuthorizationGroups()
        {
            CheckDisposed();
            List<Principal> groups = new List<Principal>();
            if (user != null)
            {
                foreach (LocalAccounts.Group g in accounts.GroupsOf(user)) groups.Add(new GroupPrincipal(accounts, g));
            }
            return new PrincipalSearchResult<Principal>(groups);
        }

        /// <summary>
        /// A local account's password belongs to the system's own tools (passwd), which check it
        /// against the system's policy; it is not changed from here.
        /// </summary>
        public void ChangePassword(string oldPassword, string newPassword)
        {
            CheckDisposed();
            throw new PrincipalOperationException("The password of the local account " + SamAccountName + " is changed with the system's passwd, not through this directory.");
        }
    }
}
