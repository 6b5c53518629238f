/*
 * The logon session the logon agent works for: who logged on (UserName, Sid), in which session
 * (SessionID), and the per-session files it hands to the user-context profiler (TmpPath, FileName,
 * PercFileNAme). The agent fills it field by field as it learns each value; StartMenu reads Sid and
 * SessionID to find the user's %APPDATA%.
 */

/// <summary>
/// Mutable holder of one logon session. The strings start empty rather than null, so a session
/// whose data could not be read is seen as an empty user by the checks that trim and compare them.
/// </summary>
public class SessionInfo
{
    /// <summary>Account name of the user who logged on.</summary>
    public string UserName = string.Empty;
    /// <summary>Windows session id; 0 is the services session and selects no user context.</summary>
    public int SessionID;
    /// <summary>The user's SID as a string, e.g. S-1-5-21-...-1001.</summary>
    public string Sid = string.Empty;
    /// <summary>The user's temporary folder, where the session files are written.</summary>
    public string TmpPath = string.Empty;
    /// <summary>Name of the parameter file for the user-context profiler, inside TmpPath.</summary>
    public string FileName = string.Empty;
    /// <summary>Name of the file through which the splash window reads the loading percentage.</summary>
    public string PercFileNAme = string.Empty;
    /// <summary>Logged when a profiler process is started for the session.</summary>
    public string FullPath = string.Empty;
}
