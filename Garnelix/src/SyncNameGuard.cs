/*
 * Checks a file or directory name received from a synchronisation peer against fixed allow-lists,
 * and turns an accepted name into a full path under the local configuration directory. IsAllowed
 * rejects in this order: blank names; any separator, .. or colon; characters invalid in a file
 * name; names that differ from their own file-name part; and names outside the list for the
 * requested kind. ResolveInside runs those checks first, then confirms that the combined,
 * normalised path still starts with the configuration directory.
 */
using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Decides whether a file reported by a synchronisation peer may be written by this machine.
///
/// The peer supplies only a name; the path is rebuilt here from this machine's own
/// configuration directory. A name must be one of the known configuration files or one of the
/// known sub-directories, and must never carry a path of its own.
/// </summary>
public static class SyncNameGuard
{
    /// <summary>Files that live in the configuration directory itself.</summary>
    private static readonly HashSet<string> AllowedFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
    {
        "server.cfg",
        "port.cfg",
        "menu.cfg",
        "settings.cfg",
        "lock.cfg",
        "license.lic",
        "container.cfg",
        "agents.cfg",
        "agents-info.cfg",
        "client.sync"
    };

    /// <summary>The sub-directories that are synchronised.</summary>
    private static readonly HashSet<string> AllowedDirectories = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
    {
        "Script",
        "Registry",
        "Icons",
        "Files"
    };

    /// <param name="name">The name supplied by the peer.</param>
    /// <param name="isDirectory">true for one of the sub-directories, false for a plain file.</param>
    /// <returns>true when the name is exactly one of the allowed members.</returns>
    public static bool IsAllowed(string name, bool isDirectory, out string reason)
    {
        // reason stays null only on success; each rejection sets it to a short explanation for the
        // caller's log.
        reason = null;
        if (string.IsNullOrWhiteSpace(name))
        {
            reason = "empty name";
            return false;
        }
        // For example, ..\server.cfg and C:server.cfg are both refused here, and so is a name such
        // as a..b, because any .. counts.
        if (name.IndexOf('/') >= 0 || name.IndexOf('\\') >= 0 || name.Contains("..") || name.IndexOf(':') >= 0)
        {
            reason = "the name contains a path";
            return false;
        }
        if (name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
        {
            reason = "the name contains characters that are not valid in a file name";
            return false;
        }
        // Exact match with its own file name part: anything else is not a plain file name.
        if (!string.Equals(Path.GetFileName(name), name, StringComparison.Ordinal))
        {
            reason = "the name is not a plain file name";
            return false;
        }
        // A name is judged against one list only: Script passes as a directory but is refused as a
        // file, and server.cfg the other way round. Both lists ignore case, so SERVER.CFG is
        // accepted.
        HashSet<string> allowed = isDirectory ? AllowedDirectories : AllowedFiles;
        if (!allowed.Contains(name))
        {
            reason = "the name is not part of the configuration set";
            return false;
        }
        return true;
    }

    /// <summary>
    /// Rebuilds the path from this machine's configuration directory and confirms the result is
    /// still inside it.
    /// </summary>
    /// <returns>The full path, or null when the name must not be used.</returns>
    public static string ResolveInside(string configDirectory, string name, bool isDirectory, out string reason)
    {
        if (!IsAllowed(name, isDirectory, out reason)) return null;

        // Path.GetFullPath normalises the combined path before the prefix check.
        string candidate = Path.GetFullPath(Path.Combine(configDirectory, name));
        // The prefix always ends in exactly one separator, so a sibling such as C:\Config2\x does
        // not pass for C:\Config.
        string prefix = Path.GetFullPath(configDirectory).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        // The prefix comparison ignores case, as Windows paths do.
        if (!candidate.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
        {
            reason = "the resolved path falls outside the configuration directory";
            return null;
        }
        return candidate;
    }
}
