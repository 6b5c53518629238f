/*
 * Writes a whole file through a sibling temporary file and swaps it in, so readers see either the
 * old content or the new. The three public methods differ only in how bytes reach the stream; all
 * go through Write. Write fills and flushes the temporary file, asks Replace to swap it in with
 * retries, and falls back to copying over the destination when that keeps failing. Discard deletes
 * the temporary file on every failure path.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml.Linq;

/// <summary>
/// Writes a file so that a reader does not see it half written.
///
/// File.WriteAllText truncates the destination and then fills it in, so a reader racing the
/// write can get zero bytes or a few. Here the bytes are written to a sibling file and only
/// renamed over the destination once the stream is flushed and closed. When the rename keeps
/// failing, the content is copied in place instead and the failure is logged.
/// </summary>
public static class AtomicFile
{
    /// <summary>
    /// The temporary name is the destination path with .writing appended, for example
    /// settings.cfg.writing next to settings.cfg.
    /// </summary>
    private const string TempSuffix = ".writing";

    /// <summary>
    /// The rename is retried briefly with a growing delay, then we stop and say so instead of
    /// grinding at it forever.
    /// </summary>
    private const int MaxAttempts = 10;
    /// <summary>
    /// The delay doubles after each failed attempt and stops growing at 250 ms: 5, 10, 20, 40, 80,
    /// 160, then 250 four times, 1315 ms in total across the ten attempts.
    /// </summary>
    private const int FirstDelayMilliseconds = 5;
    private const int MaxDelayMilliseconds = 250;

    /// <summary>Replaces the file's content atomically.</summary>
    public static void WriteAllBytes(string path, byte[] contents, LogWriter log)
    {
        Write(path, stream => stream.Write(contents, 0, contents.Length), log);
    }

    /// <summary>Replaces the file's content atomically, as UTF-8 without a byte order mark.</summary>
    public static void WriteAllText(string path, string contents, LogWriter log)
    {
        // Null content becomes an empty file, and UTF8Encoding(false) leaves out the byte order
        // mark.
        byte[] bytes = new UTF8Encoding(false).GetBytes(contents ?? string.Empty);
        Write(path, stream => stream.Write(bytes, 0, bytes.Length), log);
    }

    /// <summary>
    /// Replaces the file with a serialised document, atomically.
    /// </summary>
    /// <param name="document">The document to serialise. Not modified.</param>
    /// <param name="path">The file that must end up holding all of `document` and nothing else.</param>
    public static void Save(XDocument document, string path, LogWriter log)
    {
        Write(path, stream => document.Save(stream), log);
    }

    private static void Write(string path, Action<FileStream> scrivi, LogWriter log)
    {
        if (string.IsNullOrEmpty(path)) throw new ArgumentException("Path is empty.", "path");

        // A sibling, never the system temp folder: Replace needs both files on the same volume.
        string temp = path + TempSuffix;
        try
        {
            // FileShare.None keeps other openers out of the temporary file while it is filled.
            // Flush(true) pushes the bytes through to disk before the swap.
            using (FileStream stream = new FileStream(temp, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                scrivi(stream);
                stream.Flush(true);
            }
            Exception ultimoErrore;
            if (Replace(temp, path, out ultimoErrore)) return;

            // The destination could not be renamed over. Failing here would lose the write
            // entirely, so it is reported and then done in place - a reader may see it mid-write.
            if (log != null)
            {
                log.LogWrite(LogType.Warning, "Could not replace '" + Path.GetFileName(path) + "' atomically: something is holding it open" + (ultimoErrore != null ? " (" + ultimoErrore.Message + ")" : "") + ". Writing it in place instead - a reader may briefly see it incomplete.");
            }
            // Copies with overwrite, then removes the temporary file. If the copy throws, the
            // catch discards the temporary file and rethrows.
            File.Copy(temp, path, true);
            Discard(temp, log);
        }
        catch
        {
            // Any exception, whether from the caller's delegate, the stream or the copy, removes
            // the temporary file and is then rethrown unchanged.
            Discard(temp, log);
            throw;
        }
    }

    /// <summary>
    /// Only IOException and UnauthorizedAccessException count as a busy destination and are
    /// retried. Any other exception leaves the loop at once and reaches Write's catch. The last
    /// caught exception is handed back for the log message.
    /// </summary>
    private static bool Replace(string temp, string path, out Exception ultimoErrore)
    {
        ultimoErrore = null;
        int wait = FirstDelayMilliseconds;
        for (int attempt = 0; attempt < MaxAttempts; attempt++)
        {
            try
            {
                if (File.Exists(path))
                {
                    // Unlike File.Move it needs the destination to exist, which here it does.
                    // No backup copy is kept.
                    File.Replace(temp, path, null, true);
                }
                else
                {
                    // First write of a file: there is nothing to replace, so a plain move is used.
                    File.Move(temp, path);
                }
                return true;
            }
            catch (IOException e) { ultimoErrore = e; }
            catch (UnauthorizedAccessException e) { ultimoErrore = e; }
            // A sleep also follows the tenth failure, before false is returned.
            Thread.Sleep(wait);
            if (wait < MaxDelayMilliseconds) wait = Math.Min(wait * 2, MaxDelayMilliseconds);
        }
        return false;
    }

    private static void Discard(string temp, LogWriter log)
    {
        try
        {
            if (File.Exists(temp)) File.Delete(temp);
        }
        catch (Exception e)
        {
            // Not fatal: the next write to the same file recreates it.
            if (log != null)
            {
                log.LogWrite(LogType.Warning, "Could not remove the temporary file '" + temp + "': " + e.Message);
            }
        }
    }
}
