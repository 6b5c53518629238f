/*
 * Encodes and decodes the client.sync marker, the file that keeps the replication client and the
 * console of one machine from working on the configuration folder at the same time. Compose writes
 * the kind of hold, the UTC time and the holder's owner token separated by '|', and Read parses
 * that back into a Holder without throwing. A hold that has not been stamped for StaleMinutes is
 * stale: whoever finds it may take the marker over, so a console or a round that died does not
 * stop replication for good. WaitFile reads and writes the file.
 */
using System;
using System.Diagnostics;
using System.Globalization;

namespace GARNELIX.TcpSyncFile
{
    /// <summary>
    /// What client.sync holds, and how to read it back.
    ///
    /// Either nothing (free), a replication round in progress (SYNCING), or a console that is
    /// editing the configuration (EDITING). The console renews its hold while it stays open; a
    /// round holds the marker only for as long as the round lasts.
    /// </summary>
    public static class SyncMarker
    {
        /// <summary>
        /// How long a hold lasts without being stamped again, in minutes.
        /// </summary>
        public const int StaleMinutes = 2;

        public const string Editing = "EDITING";
        public const string Syncing = "SYNCING";

        private const char Separator = '|';
        /// <summary>
        /// The same time format as the lock file: written after conversion to UTC and read back as
        /// UTC.
        /// </summary>
        private const string TimeFormat = "yyyy-MM-ddTHH:mm:ssZ";

        /// <summary>
        /// What a free marker holds: an empty file. An absent or empty file is free.
        /// </summary>
        public static string Free
        {
            get { return ""; }
        }

        /// <summary>Everything the marker said about who holds it, and since when.</summary>
        public class Holder
        {
            /// <summary>
            /// Editing or Syncing, or the empty string for a free marker.
            /// </summary>
            public string Kind = "";
            public DateTime TakenUtc = DateTime.MinValue;
            public string Owner = "";

            public bool IsFree
            {
                get { return string.IsNullOrWhiteSpace(this.Kind); }
            }

            /// <summary>
            /// A console holds it, or held it and is gone: stale or not, the marker names a console
            /// edit.
            /// </summary>
            public bool IsEditing
            {
                get { return this.Kind == Editing; }
            }

            public bool IsSyncing
            {
                get { return this.Kind == Syncing; }
            }

            /// <summary>
            /// A free marker is stale, and so is a hold with no time recorded: there is nothing on
            /// it for anyone to honour. The instant StaleMinutes after the stamp is already stale.
            /// </summary>
            public bool IsStale(DateTime nowUtc)
            {
                if (this.IsFree) return true;
                if (this.TakenUtc == DateTime.MinValue) return true;
                return nowUtc >= this.TakenUtc.AddMinutes(StaleMinutes);
            }

            /// <summary>
            /// Whether the marker names this owner, whether or not the hold is stale. A blank owner
            /// never matches; the comparison is exact.
            /// </summary>
            public bool IsHeldBy(string owner)
            {
                return !this.IsFree
                    && !string.IsNullOrWhiteSpace(owner)
                    && string.Equals(this.Owner, owner.Trim(), StringComparison.Ordinal);
            }

            /// <summary>For the log: who holds the marker, and whether the hold still counts.</summary>
            public string Describe(DateTime nowUtc)
            {
                if (this.IsFree) return "free";
                string who = (this.IsEditing ? "a console editing" : "a replication round")
                    + (string.IsNullOrWhiteSpace(this.Owner) ? "" : " (" + this.Owner + ")");
                if (this.TakenUtc == DateTime.MinValue) return who + ", no time recorded, treated as abandoned";
                string since = this.TakenUtc.ToLocalTime().ToString("HH:mm:ss");
                return this.IsStale(nowUtc) ? who + ", stale since its last stamp at " + since : who + ", stamped at " + since;
            }
        }

        /// <summary>
        /// A token that tells one holder apart from every other: the account, the process and a
        /// random part, so two consoles, or one console opened twice, never share one.
        /// </summary>
        public static string NewOwner()
        {
            string user = (Environment.UserName ?? "").Replace(Separator, '_');
            return user + "/" + Process.GetCurrentProcess().Id + "/" + Guid.NewGuid().ToString("N").Substring(0, 12);
        }

        /// <summary>Reads the file's content. Never throws, whatever the file holds.</summary>
        public static Holder Read(string content)
        {
            Holder holder = new Holder();
            if (string.IsNullOrWhiteSpace(content)) return holder;
            string[] parts = content.Trim().Split(Separator);
            // SYNCING is a round; any other word is taken for a console, as older consoles wrote a
            // bare SENDING, which has no time and so reads as abandoned.
            holder.Kind = string.Equals(parts[0].Trim(), Syncing, StringComparison.OrdinalIgnoreCase) ? Syncing : Editing;
            if (parts.Length > 1)
            {
                DateTime taken;
                if (DateTime.TryParseExact(parts[1].Trim(), TimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out taken))
                {
                    holder.TakenUtc = taken;
                }
            }
            if (parts.Length > 2) holder.Owner = parts[2].Trim();
            return holder;
        }

        /// <summary>The content of a hold by the given owner, stamped at the given time.</summary>
        public static string Compose(bool editing, DateTime takenUtc, string owner)
        {
            return (editing ? Editing : Syncing) + Separator
                + takenUtc.ToUniversalTime().ToString(TimeFormat, CultureInfo.InvariantCulture) + Separator
                + (owner ?? "").Trim();
        }
    }
}
