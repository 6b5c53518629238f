/*
 * Encodes and decodes the farm-wide console lock stored in a text file, and decides whether a
 * machine may overwrite what it found there. Compose writes the address, the UTC time and an
 * optional identity separated by '|', and Read parses that back into a Holder without throwing.
 * The Holder properties derive freedom, deadline and expiry from those fields. MayReplace combines
 * them: anyone may take a free or expired lock, while only its holder may release or renew a live
 * one.
 */
using System;
using System.Globalization;

/// <summary>
/// What the synchronisers write into the lock file, and how to read it back.
///
/// One console at a time, farm-wide. The file holds the holder's address, the time the lock was
/// taken and, optionally, the identity of the caller, separated by '|'. A lock is only honoured
/// for a limited time, so a console that crashed does not block the farm for ever.
/// </summary>
public static class SyncLock
{
    /// <summary>
    /// How long a console's hold on the farm lasts, in minutes.
    /// </summary>
    public const int LifetimeMinutes = 15;

    /// <summary>
    /// How long before the deadline the synchroniser warns.
    /// </summary>
    public const int WarnBeforeMinutes = 3;

    private const char Separator = '|';
    /// <summary>
    /// Times are written after conversion to UTC and read back with AssumeUniversal and
    /// AdjustToUniversal, so TakenUtc comes back in UTC.
    /// </summary>
    private const string TimeFormat = "yyyy-MM-ddTHH:mm:ssZ";

    /// <summary>
    /// What a free lock holds: an empty file. An absent or empty lock file is free.
    /// </summary>
    public static string Free
    {
        // Compose returns this for a blank address, and Read turns it into a Holder with an empty
        // Address, which IsFree reports as free.
        get { return ""; }
    }

    /// <summary>Everything the file said about who holds it, and until when.</summary>
    public class Holder
    {
        public string Address = "";
        public DateTime TakenUtc = DateTime.MinValue;
        public string Identity = "";

        public bool IsFree
        {
            // Freedom depends on the address alone; without an address the Holder counts as free.
            get { return string.IsNullOrWhiteSpace(this.Address); }
        }

        /// <summary>
        /// false for a lock file that names an address but no time: there is no deadline to
        /// check, and such a hold is treated as abandoned.
        /// </summary>
        public bool HasDeadline
        {
            get { return !this.IsFree && this.TakenUtc != DateTime.MinValue; }
        }

        public DateTime ExpiresUtc
        {
            // Example: a lock taken at 10:00 UTC expires at 10:15 UTC. Without a deadline,
            // MinValue is returned, and IsExpired never compares against it.
            get { return this.HasDeadline ? this.TakenUtc.AddMinutes(LifetimeMinutes) : DateTime.MinValue; }
        }

        /// <summary>
        /// A free lock is expired: there is nothing on it for anyone to honour.
        /// A lock with no deadline is expired as well.
        /// </summary>
        public bool IsExpired(DateTime nowUtc)
        {
            if (this.IsFree) return true;
            if (!this.HasDeadline) return true;
            // The deadline instant itself already counts as expired.
            return nowUtc >= this.ExpiresUtc;
        }

        /// <summary>
        /// How long this lock still holds, for the warning the user is shown.
        /// Zero when it is already expired.
        /// </summary>
        public TimeSpan Remaining(DateTime nowUtc)
        {
            // Example: taken at 10:00 and checked at 10:13 gives 2 minutes, less than
            // WarnBeforeMinutes; checked at 10:15 or later gives zero.
            if (this.IsExpired(nowUtc)) return TimeSpan.Zero;
            return this.ExpiresUtc - nowUtc;
        }

        public bool IsHeldBy(string address)
        {
            // A blank argument never matches; otherwise the trimmed argument is compared ignoring
            // case.
            return !this.IsFree
                && !string.IsNullOrWhiteSpace(address)
                && string.Equals(this.Address, address.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        public bool IsHeldByIdentity(string identity)
        {
            // A hold written without an identity never matches here, which is why MayReplace falls
            // back to the address in that case.
            return !this.IsFree
                && !string.IsNullOrWhiteSpace(this.Identity)
                && !string.IsNullOrWhiteSpace(identity)
                && string.Equals(this.Identity, identity.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>For the log: what the lock says, and whether it is still what the farm sees.</summary>
        public string Describe(DateTime nowUtc)
        {
            if (this.IsFree) return "free";
            if (!this.HasDeadline)
            {
                return this.Address + " (no expiry recorded, treated as abandoned)";
            }
            if (this.IsExpired(nowUtc))
            {
                // Deadlines are shown in this machine's local time, as HH:mm only.
                return this.Address + " (expired at " + this.ExpiresUtc.ToLocalTime().ToString("HH:mm") + ")";
            }
            return this.Address + " (expires at " + this.ExpiresUtc.ToLocalTime().ToString("HH:mm") + ")";
        }
    }

    /// <summary>Reads the file's content. Never throws for any content a peer could have written.</summary>
    public static Holder Read(string content)
    {
        Holder holder = new Holder();
        // Blank content gives a free Holder, matching Free.
        if (string.IsNullOrWhiteSpace(content)) return holder;
        // Only the first three parts are used, and any further parts are ignored. An address alone
        // yields a Holder whose TakenUtc is MinValue, so it has no deadline and is treated as
        // expired; an unparseable time has the same effect.
        string[] parts = content.Trim().Split(Separator);
        holder.Address = parts[0].Trim();
        if (parts.Length > 1)
        {
            DateTime taken;
            if (DateTime.TryParseExact(parts[1].Trim(), TimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out taken))
            {
                holder.TakenUtc = taken;
            }
        }
        if (parts.Length > 2) holder.Identity = parts[2].Trim();
        return holder;
    }

    /// <summary>The content a console of the given address writes, stamped at the given time.</summary>
    public static string Compose(string address, DateTime takenUtc)
    {
        return Compose(address, takenUtc, "");
    }

    /// <summary>The same, with the identity of the caller appended when there is one.</summary>
    public static string Compose(string address, DateTime takenUtc, string identity)
    {
        // A blank address gives the free content, never a hold with no holder.
        if (string.IsNullOrWhiteSpace(address)) return Free;
        // The time is converted to UTC before formatting, so a local DateTime and its UTC
        // equivalent compose the same text.
        string content = address.Trim() + Separator + takenUtc.ToUniversalTime().ToString(TimeFormat, CultureInfo.InvariantCulture);
        if (!string.IsNullOrWhiteSpace(identity)) content = content + Separator + identity.Trim();
        return content;
    }

    /// <summary>
    /// Whether a machine that found `current` on disk may replace it with `incoming`.
    ///
    ///   free or expired                 replaces
    ///   hold --> free                   only the holder may release it: by identity, or by
    ///                                   address when the hold records no identity
    ///   hold --> same holder            replaces, when the request comes from that holder: by
    ///                                   identity, or by address when the hold records no identity
    ///   hold --> another holder         refused: the console is still open there
    /// </summary>
    public static bool MayReplace(Holder current, Holder incoming, string callerAddress, string callerIdentity, DateTime nowUtc, out string reason)
    {
        reason = null;
        // A missing or free current lock is replaced with no reason given.
        if (current == null || current.IsFree) return true;

        // Expired holds, including those without a recorded time, are taken over, and the reason
        // names the previous holder for the log.
        if (current.IsExpired(nowUtc))
        {
            reason = "the previous lock held by " + current.Describe(nowUtc) + " had expired";
            return true;
        }
        // When the hold records an identity, identity alone decides; the caller's address counts
        // only for holds written without one. Example: a hold by address A with identity X can be
        // released by caller X from any address, but not by caller Y from A.
        bool callerHoldsIt = current.IsHeldByIdentity(callerIdentity)
            || (string.IsNullOrWhiteSpace(current.Identity) && current.IsHeldBy(callerAddress));
        if (incoming == null || incoming.IsFree)
        {
            if (callerHoldsIt) return true;
            reason = "only " + current.Address + " can release this lock, and the request came from " + (string.IsNullOrWhiteSpace(callerIdentity) ? "an unknown caller" : callerIdentity);
            return false;
        }
        // Renewal: the caller holds the lock and the new content names the same address, so a live
        // lock cannot be handed to another machine.
        if (callerHoldsIt && current.IsHeldBy(incoming.Address)) return true;

        reason = "the console is already open on " + current.Describe(nowUtc);
        return false;
    }
}
