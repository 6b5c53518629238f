/*
 * Stand-in for System.DirectoryServices.AccountManagement (missing from Mono): the local account
 * database behind a machine context. It reads this machine's users and groups from /etc/passwd and
 * /etc/group once, when a machine PrincipalContext is created.
 *
 * SIDs are made up, because these accounts have none: S-1-5-21-a-b-c-RID, where a-b-c are three
 * numbers taken from this machine's id (/etc/machine-id, or the machine name where there is none),
 * and the RID is 1000 + 2 x uid for a user and 1001 + 2 x gid for a group. So a user and a group
 * never share a SID, and the same account always gets the same SID on this machine.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;

namespace System.DirectoryServices.AccountManagement
{
    internal sealed class LocalAccounts
    {
        internal sealed class User
        {
            public string Name;
            public uint Uid;
            public uint PrimaryGid;
            public SecurityIdentifier Sid;
        }

        internal sealed class Group
        {
            public string Name;
            public uint Gid;
            public List<string> MemberNames = new List<string>();
            public SecurityIdentifier Sid;
        }

        private const string PasswdFile = "/etc/passwd";
        private const string GroupFile = "/etc/group";

        public readonly List<User> Users = new List<User>();
        public readonly List<Group> Groups = new List<Group>();

        /// <summary>
        /// Reads both files. A missing file gives no accounts of that kind; a line that is not a
        /// well-formed entry (comments, NIS "+" lines, too few fields, a non-numeric id) is skipped.
        /// </summary>
        public static LocalAccounts Read()
        {
            LocalAccounts accounts = new LocalAccounts();
            string machinePrefix = MachineSidPrefix();

            foreach (string[] f in Entries(PasswdFile, 7))
            {
                uint uid, gid;
                if (!uint.TryParse(f[2], out uid) || !uint.TryParse(f[3], out gid)) continue;
                accounts.Users.Add(new User
                {
                    Name = f[0],
                    Uid = uid,
                    PrimaryGid = gid,
                    Sid = new SecurityIdentifier(machinePrefix + "-" + unchecked(1000u + 2u * uid))
                });
            }

            foreach (string[] f in Entries(GroupFile, 4))
            {
                uint gid;
                if (!uint.TryParse(f[2], out gid)) continue;
                Group group = new Group
                {
                    Name = f[0],
                    Gid = gid,
                    Sid = new SecurityIdentifier(machinePrefix + "-" + unchecked(1001u + 2u * gid))
                };
                foreach (string member in f[3].Split(','))
                {
                    if (member.Trim().Length > 0) group.MemberNames.Add(member.Trim());
                }
                accounts.Groups.Add(group);
            }
            return accounts;
        }

        /// <summary>
        /// The groups the user belongs to: the primary group first, then every group that lists
        /// the user by name.
        /// </summary>
        public List<Group> GroupsOf(User user)
        {
            List<Group> result = new List<Group>();
            foreach (Group g in Groups)
            {
                if (g.Gid == user.PrimaryGid && !result.Contains(g)) result.Insert(0, g);
            }
            foreach (Group g in Groups)
            {
                if (g.MemberNames.Contains(user.Name) && !result.Contains(g)) result.Add(g);
            }
            return result;
        }

        /// <summary>
        /// The users in the group: those whose primary group it is, then those it lists by name.
        /// </summary>
        public List<User> MembersOf(Group group)
        {
            List<User> result = new List<User>();
            foreach (User u in Users)
            {
                if (u.PrimaryGid == group.Gid || group.MemberNames.Contains(u.Name))
                {
                    if (!result.Contains(u)) result.Add(u);
                }
            }
            return result;
        }

        private static IEnumerable<string[]> Entries(string file, int fieldCount)
        {
            if (!File.Exists(file)) yield break;
            foreach (string line in File.ReadAllLines(file))
            {
                if (line.Length == 0 || line[0] == '#' || line[0] == '+' || line[0] == '-') continue;
                string[] fields = line.Split(':');
                if (fields.Length < fieldCount || fields[0].Length == 0) continue;
                yield return fields;
            }
        }

        /// <summary>
        /// S-1-5-21 followed by three numbers from the first twelve bytes of an MD5 of the machine
        /// id, so the prefix stays the same across runs on one machine.
        /// </summary>
        private static string MachineSidPrefix()
        {
            string id = null;
            foreach (string file in new[] { "/etc/machine-id", "/var/lib/dbus/machine-id" })
            {
                if (File.Exists(file))
                {
                    id = File.ReadAllText(file).Trim();
                    if (id.Length > 0) break;
                }
            }
            if (string.IsNullOrEmpty(id)) id = Environment.MachineName;

            byte[] hash;
            using (MD5 md5 = MD5.Create())
            {
                hash = md5.ComputeHash(Encoding.UTF8.GetBytes(id));
            }
            return string.Format("S-1-5-21-{0}-{1}-{2}",
                BitConverter.ToUInt32(hash, 0), BitConverter.ToUInt32(hash, 4), BitConverter.ToUInt32(hash, 8));
        }
    }
}
