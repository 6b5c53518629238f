/*
 * Stand-in for System.DirectoryServices.AccountManagement (missing from Mono): GroupPrincipal, a
 * group of this machine read from /etc/group (LocalAccounts.cs).
 */
using System;
using System.Collections.Generic;

namespace System.DirectoryServices.AccountManagement
{
    public class GroupPrincipal : Principal
    {
        private readonly LocalAccounts.Group group;

        /// <summary>A new group of the context; the callers use it as a search filter for groups.</summary>
        public GroupPrincipal(PrincipalContext context) : base(context) { }

        internal GroupPrincipal(LocalAccounts accounts, LocalAccounts.Group group)
            : base(accounts, group.Name, group.Sid)
        {
            this.group = group;
        }

        /// <summary>The group named by identityValue (a SID string or a group name), or null.</summary>
        public static GroupPrincipal FindByIdentity(PrincipalContext context, string identityValue)
        {
            LocalAccounts accounts = context.Accounts;
            foreach (LocalAccounts.Group g in accounts.Groups)
            {
                if (Matches(g.Name, g.Sid, null, identityValue)) return new GroupPrincipal(accounts, g);
            }
            return null;
        }

        /// <summary>
        /// The users of the group: those whose primary group it is and those it lists. Local groups
        /// hold only users, so a recursive listing is the same as a direct one.
        /// </summary>
        public PrincipalSearchResult<Principal> GetMembers(bool recursive)
        {
            CheckDisposed();
            List<Principal> members = new List<Principal>();
            if (group != null)
            {
                foreach (LocalAccounts.User u in accounts.MembersOf(group)) members.Add(new UserPrincipal(accounts, u));
            }
            return new PrincipalSearchResult<Principal>(members);
        }
    }
}
