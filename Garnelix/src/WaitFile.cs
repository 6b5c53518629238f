/*
 * Takes, renews, reads and releases the client.sync marker (see SyncMarker), and waits for a file
 * that another program may still be writing. Every change to the marker is a read-check-write done
 * while the file is open exclusively, so two processes that find it free cannot both take it.
 * WaitForSync waits a few seconds for the marker to be free or stale, then takes it for a console
 * edit or for a replication round; RenewSync stamps it for an owner unconditionally; UnlockForSync
 * clears a hold taken by this process, or a stale one, and leaves another process's live hold.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

namespace GARNELIX.TcpSyncFile
{
    public static class WaitFile
    {
        /// <summary>
        /// How long WaitForSync and WaitForFile wait before giving up. A replication round rarely
        /// lasts longer, and the console opens within a time limit of its own.
        /// </summary>
        private const int WaitMilliseconds = 5000;
        private const int PollMilliseconds = 200;

        /// <summary>
        /// How long a single read or write of the marker retries while another process has it open
        /// for its own read-check-write, which takes only milliseconds.
        /// </summary>
        private const int BusyMilliseconds = 1000;
        private const int BusyPollMilliseconds = 20;

        /// <summary>
        /// The owner this process's replication rounds write into the marker.
        /// </summary>
        private static readonly string roundOwner_ = SyncMarker.NewOwner();

        /// <summary>
        /// Every owner this process has written into a marker and not yet released: UnlockForSync,
        /// which is given no owner, clears only a hold by one of these.
        /// </summary>
        private static readonly HashSet<string> ownersHere_ = new HashSet<string>(StringComparer.Ordinal);
        private static readonly object ownersLock_ = new object();

        /// <summary>
        /// The same wait, with an owner made up here: a replication round always writes this
        /// process's round owner, and a console edit a new one.
        /// </summary>
        public static bool WaitForSync(string path, bool editing, LogWriter log)
        {
            return WaitForSync(path, editing, log, null);
        }

        /// <summary>
        /// Waits up to five seconds until the marker is free, stale or already held by this owner,
        /// then takes it: for a console edit when editing is true, for a replication round when it
        /// is false. True when the marker now holds this owner's hold; false when another holder
        /// kept it for the whole wait, or it could not be written.
        /// </summary>
        public static bool WaitForSync(string path, bool editing, LogWriter log, string owner)
        {
            string holder = string.IsNullOrWhiteSpace(owner)
                ? (editing ? SyncMarker.NewOwner() : roundOwner_)
                : owner.Trim();
            DateTime deadline = DateTime.UtcNow.AddMilliseconds(WaitMilliseconds);
            SyncMarker.Holder found = null;
            Exception lastError = null;
            while (true)
            {
                try
                {
                    if (TryTake(path, editing, holder, log, out found)) return true;
                }
                catch (IOException ex)
                {
                    // Another process is in the middle of its own read-check-write.
                    lastError = ex;
                }
                catch (UnauthorizedAccessException ex)
                {
                    lastError = ex;
                    break;
                }
                if (DateTime.UtcNow >= deadline) break;
                Thread.Sleep(PollMilliseconds);
            }

            if (log != null)
            {
                string why = found != null && !found.IsFree
                    ? "it is held by " + found.Describe(DateTime.UtcNow)
                    : "it cannot be written" + (lastError != null ? ": " + lastError.Message : "");
                log.LogWrite(LogType.Warning, "SYNC: cannot take " + Path.GetFileName(path) + ": " + why);
            }
            return false;
        }

        /// <summary>
        /// Stamps the marker now as this owner's hold, whoever held it before: the caller decides
        /// (the console checks with ReadSync that it still holds the marker before each renewal,
        /// and takes it over on purpose when its own earlier session died). False when the owner
        /// is blank or the file cannot be written.
        /// </summary>
        public static bool RenewSync(string path, bool editing, string owner)
        {
            if (string.IsNullOrWhiteSpace(owner)) return false;
            try
            {
                return Retrying(() =>
                {
                    using (FileStream file = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None))
                    {
                        Write(file, SyncMarker.Compose(editing, DateTime.UtcNow, owner));
                        Remember(owner.Trim());
                        return true;
                    }
                });
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                return false;
            }
        }

        /// <summary>
        /// Clears the marker when it holds a hold taken by this process, or a stale one. True when
        /// the marker is free afterwards (or there is no marker at all); false when another
        /// process's live hold is left in place, or the file cannot be written.
        /// </summary>
        public static bool UnlockForSync(string path)
        {
            if (!File.Exists(path)) return true;
            try
            {
                return Retrying(() =>
                {
                    using (FileStream file = new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                    {
                        SyncMarker.Holder found = SyncMarker.Read(ReadAll(file));
                        if (found.IsFree) return true;
                        if (!found.IsStale(DateTime.UtcNow) && !IsOwnedHere(found.Owner)) return false;
                        Write(file, SyncMarker.Free);
                        Forget(found.Owner);
                        return true;
                    }
                });
            }
            catch (FileNotFoundException)
            {
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                return false;
            }
        }

        /// <summary>
        /// What the marker holds now; a free Holder when there is no marker. Throws an IOException
        /// when the file stays unreadable, rather than answering "free" for a marker it could not
        /// see.
        /// </summary>
        public static SyncMarker.Holder ReadSync(string path)
        {
            if (!File.Exists(path)) return new SyncMarker.Holder();
            try
            {
                return Retrying(() =>
                {
                    using (FileStream file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        return SyncMarker.Read(ReadAll(file));
                    }
                });
            }
            catch (FileNotFoundException)
            {
                return new SyncMarker.Holder();
            }
        }

        /// <summary>
        /// Waits up to five seconds until the file can be opened the way its next user needs it:
        /// for reading while nobody is writing it (exclusive false), or with nobody else holding
        /// it open at all (exclusive true). Returns at once when the file does not exist; after the
        /// time limit it returns anyway, and the caller's own access reports the problem.
        /// </summary>
        public static void WaitForFile(string path, bool exclusive)
        {
            DateTime deadline = DateTime.UtcNow.AddMilliseconds(WaitMilliseconds);
            while (File.Exists(path))
            {
                try
                {
                    using (new FileStream(path, FileMode.Open,
                        exclusive ? FileAccess.ReadWrite : FileAccess.Read,
                        exclusive ? FileShare.None : FileShare.Read))
                    {
                        return;
                    }
                }
                catch (FileNotFoundException)
                {
                    return;
                }
                catch (UnauthorizedAccessException)
                {
                    // Permissions, not another program: waiting would not change them.
                    return;
                }
                catch (IOException)
                {
                    // Still open elsewhere.
                }
                if (DateTime.UtcNow >= deadline) return;
                Thread.Sleep(PollMilliseconds);
            }
        }

        /// <summary>
        /// One read-check-write with the marker open exclusively: takes it when it is free, stale
        /// or already this owner's. found is what the marker held before.
        /// </summary>
        private static bool TryTake(string path, bool editing, string owner, LogWriter log, out SyncMarker.Holder found)
        {
            using (FileStream file = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None))
            {
                DateTime now = DateTime.UtcNow;
                found = SyncMarker.Read(ReadAll(file));
                if (!found.IsStale(now) && !found.IsHeldBy(owner)) return false;
                if (!found.IsFree && !found.IsHeldBy(owner) && log != null)
                {
                    log.LogWrite(LogType.Warning, "SYNC: " + Path.GetFileName(path) + " was left by " + found.Describe(now) + ": taken over");
                }
                Write(file, SyncMarker.Compose(editing, now, owner));
                Remember(owner);
                return true;
            }
        }

        private static string ReadAll(FileStream file)
        {
            file.Position = 0;
            using (StreamReader reader = new StreamReader(file, Encoding.UTF8, true, 1024, true))
            {
                return reader.ReadToEnd();
            }
        }

        private static void Write(FileStream file, string content)
        {
            byte[] bytes = new UTF8Encoding(false).GetBytes(content);
            file.Position = 0;
            file.SetLength(0);
            file.Write(bytes, 0, bytes.Length);
            file.Flush(true);
        }

        /// <summary>
        /// Retries while another process has the marker open, which lasts milliseconds; a missing
        /// file or folder is not retried.
        /// </summary>
        private static T Retrying<T>(Func<T> attempt)
        {
            DateTime deadline = DateTime.UtcNow.AddMilliseconds(BusyMilliseconds);
            while (true)
            {
                try
                {
                    return attempt();
                }
                catch (IOException ex) when (!(ex is FileNotFoundException) && !(ex is DirectoryNotFoundException) && DateTime.UtcNow < deadline)
                {
                    Thread.Sleep(BusyPollMilliseconds);
                }
            }
        }

        private static void Remember(string owner)
        {
            lock (ownersLock_) ownersHere_.Add(owner);
        }

        private static void Forget(string owner)
        {
            lock (ownersLock_) ownersHere_.Remove(owner);
        }

        private static bool IsOwnedHere(string owner)
        {
            lock (ownersLock_) return ownersHere_.Contains(owner);
        }
    }
}
