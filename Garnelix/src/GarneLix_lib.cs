/*
 * Answers three support questions for a desktop profiling host and writes its logs.
 * LocalAdministrators opens a session's user token through WTS, reads the token's group list in
 * two GetTokenInformation calls and looks for the Administrators SID, reporting Yes, No or Unknown
 * and logging through a LogWriter. UpdateChecker fetches an XML manifest, picks its platform
 * element and compares the first three numbers of its version with the running one, turning every
 * failure into a result rather than an exception. LogRetention removes dated log files older than
 * a number of days and counts what it kept, deleted or could not delete. LogWriter appends
 * timestamped lines to a file stamped with today's date, serialising writers of one file through a
 * lock kept in a static dictionary and deleting the file once it passes a size limit.
 */
using System;
using System.Security;
using System.Configuration;
using System.Reflection;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Data.OleDb;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Drawing;
using System.Globalization;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Cache;
using System.Text.RegularExpressions;
using System.Security.Principal;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Management;
using System.Windows.Forms;


/// <summary>
/// Returns whether the user logged on a given session belongs to the local
/// Administrators group.
/// </summary>
/// <remarks>
/// <para>
/// The answer comes from the group list of the session's user token. The
/// well-known SID of the group is the only identifier used,
/// BUILTIN\Administrators being a name Windows localises.
/// </para>
/// <para>
/// A group the token carries as deny-only, as a filtered token does, still
/// counts as membership and is noted in the log.
/// </para>
/// <para>
/// Where the token cannot be opened or read, the answer is Unknown.
/// </para>
/// </remarks>
public static class LocalAdministrators
{
    /// <summary>
    /// The answer about one session.
    /// </summary>
    public enum Answer
    {
        /// <summary>
        /// Unknown is kept apart from No so that a caller can tell a failed query from a user
        /// outside the group. IsMember returns Unknown on every failure path, whether Windows
        /// refused a call or an exception was thrown.
        /// </summary>
        Yes,
        No,
        Unknown
    }

    /// <summary>
    /// TOKEN_GROUPS, the list of groups a token belongs to.
    /// </summary>
    const int TokenGroupsInformationClass = 2;

    /// <summary>
    /// SE_GROUP_USE_FOR_DENY_ONLY, set on a group a filtered token turned into a
    /// deny flag.
    /// </summary>
    const uint SeGroupUseForDenyOnly = 0x00000010;

    /// <summary>
    /// The error GetTokenInformation returns when the buffer is too small.
    /// </summary>
    const int ErrorInsufficientBuffer = 122;

    /// <summary>
    /// Returns a primary token for the user logged on the session. Windows grants this only to
    /// callers holding the TCB privilege, as a service running as LocalSystem does, so in an
    /// ordinary process the call fails and IsMember answers Unknown. SetLastError lets the caller
    /// read the reason.
    /// </summary>
    [DllImport("Wtsapi32.dll", SetLastError = true)]
    static extern bool WTSQueryUserToken(uint sessionId, out IntPtr token);

    /// <summary>
    /// Contains calls this twice: first with a null buffer and zero length to learn the size the
    /// group list needs, then with a buffer of exactly that size.
    /// </summary>
    [DllImport("advapi32.dll", SetLastError = true)]
    static extern bool GetTokenInformation(
        IntPtr tokenHandle, int tokenInformationClass,
        IntPtr tokenInformation, int tokenInformationLength,
        out int returnLength);

    /// <summary>
    /// Releases the token WTSQueryUserToken handed over. IsMember owns that handle and closes it in
    /// its finally block.
    /// </summary>
    [DllImport("kernel32.dll", SetLastError = true)]
    static extern bool CloseHandle(IntPtr handle);

    /// <summary>
    /// Reports whether the user of a logged on session is a local administrator.
    /// </summary>
    /// <param name="sessionId">
    /// The session's identifier, as WTS reports it.
    /// </param>
    /// <param name="log">
    /// Where a failure belongs, since a caller that cannot tell a failed query
    /// from a user who is not an administrator cannot decide what to do.
    /// </param>
    /// <returns>
    /// Yes where the token holds the Administrators group, deny-only included,
    /// No where it does not, Unknown where the query failed.
    /// </returns>
    public static Answer IsMember(int sessionId, LogWriter log)
    {
        // Starts at zero so the finally block closes only a handle that was really opened,
        // including when the call below throws before assigning it.
        IntPtr token = IntPtr.Zero;
        try
        {
            // A zero handle returned alongside success is treated as failure too, so Contains is
            // never called without a token. The cast turns a negative sessionId into a large
            // unsigned value, for example -1 into 4294967295, which is passed to Windows as it is.
            if (!WTSQueryUserToken((uint)sessionId, out token) || token == IntPtr.Zero)
            {
                // Read straight after the failed call, before the logging below runs other code
                // that could overwrite the thread's last error.
                int error = Marshal.GetLastWin32Error();
                log.LogWrite(LogType.Warning,
                    "Local administrators check: cannot open the token of session " + sessionId.ToString() +
                    " (Windows error " + error.ToString() + "). Membership unknown.");
                return Answer.Unknown;
            }

            // The SID is built from its well-known type rather than looked up by group name, so
            // the check does not depend on the system language. A null domain SID is accepted for
            // a builtin SID.
            return Contains(token, new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null), log);
        }
        catch (Exception ex)
        {
            // Any exception, from marshalling or from SecurityIdentifier, is logged with its
            // message only and becomes Unknown; the finally block still closes the token.
            log.LogWrite(LogType.Warning, "Local administrators check: " + ex.Message + ". Membership unknown.");
            return Answer.Unknown;
        }
        finally
        {
            // Runs on every exit, including the Yes, No and Unknown returns from Contains, so this
            // method never leaves the token open.
            if (token != IntPtr.Zero)
            {
                CloseHandle(token);
            }
        }
    }

    /// <summary>
    /// Lists the groups a token belongs to and looks for the wanted SID among
    /// them.
    /// </summary>
    /// <remarks>
    /// The buffer is fetched at its own reported length, which a user in many
    /// groups produces, rather than at a size that is usually right.
    /// </remarks>
    static Answer Contains(IntPtr token, SecurityIdentifier wanted, LogWriter log)
    {
        int length;
        // With no buffer this call returns false by design, so its result is ignored; what matters
        // is the length it writes back and the error it sets.
        GetTokenInformation(token, TokenGroupsInformationClass, IntPtr.Zero, 0, out length);
        // ERROR_INSUFFICIENT_BUFFER is the expected answer to the sizing call. Zero is let through
        // as well.
        int error = Marshal.GetLastWin32Error();

        // Any other error, or a length that is not positive, means the group list cannot be
        // fetched, so nothing is allocated and the answer is Unknown.
        if (length <= 0 || (error != ErrorInsufficientBuffer && error != 0))
        {
            log.LogWrite(LogType.Warning,
                "Local administrators check: cannot size the token groups (Windows error " + error.ToString() + "). Membership unknown.");
            return Answer.Unknown;
        }

        // Unmanaged memory, because each entry's Sid points into this same block; it has to stay
        // in place while the entries are read and is freed in the finally block below.
        IntPtr buffer = Marshal.AllocHGlobal(length);
        try
        {
            // The same variable carries the size given and receives the size returned. A failure
            // here, after sizing succeeded, is logged with its own error code and gives Unknown;
            // the buffer is still freed.
            if (!GetTokenInformation(token, TokenGroupsInformationClass, buffer, length, out length))
            {
                log.LogWrite(LogType.Warning,
                    "Local administrators check: cannot read the token groups (Windows error " +
                    Marshal.GetLastWin32Error().ToString() + "). Membership unknown.");
                return Answer.Unknown;
            }

            // TOKEN_GROUPS starts with a 32-bit group count, and the entry array follows aligned
            // to pointer size. That is why the first entry is IntPtr.Size bytes in rather than 4:
            // in a 64-bit process the count sits at offset 0 and the first entry at offset 8.
            int count = Marshal.ReadInt32(buffer);
            IntPtr first = new IntPtr(buffer.ToInt64() + IntPtr.Size);
            // Marshal.SizeOf includes the padding after Attributes, so one entry is 16 bytes in a
            // 64-bit process (8 for Sid, 4 for Attributes, 4 padding) and 8 bytes in a 32-bit one.
            int step = Marshal.SizeOf(typeof(SidAndAttributes));

            for (int index = 0; index < count; index++)
            {
                // Copies one entry out of the buffer. Its Sid still points into buffer, so the
                // SecurityIdentifier below is built before the finally block frees the memory.
                SidAndAttributes one = (SidAndAttributes)Marshal.PtrToStructure(first, typeof(SidAndAttributes));

                // Entries are compared by SID value, and the first match ends the search, so a
                // group listed more than once is counted once.
                if (one.Sid != IntPtr.Zero && new SecurityIdentifier(one.Sid).Equals(wanted))
                {
                    // A deny-only Administrators entry still returns Yes; the flag only changes
                    // the wording of the log line.
                    bool denyOnly = (one.Attributes & SeGroupUseForDenyOnly) != 0;
                    log.LogWrite("Local administrators check: the user of session belongs to the local Administrators group" +
                        (denyOnly ? " (filtered token, UAC is on)" : "") + ".");
                    return Answer.Yes;
                }

                // Advances by one entry's marshalled size. The arithmetic goes through Int64 so a
                // 64-bit address is not cut short.
                first = new IntPtr(first.ToInt64() + step);
            }

            // Reached only when no entry matched, which includes a group count of zero.
            log.LogWrite("Local administrators check: the user of session does not belong to the local Administrators group.");
            return Answer.No;
        }
        finally
        {
            // Runs after every read of the entries' SIDs, on every exit from the try block.
            Marshal.FreeHGlobal(buffer);
        }
    }

    /// <summary>
    /// An entry of the token's group list, a SID and its attributes.
    /// </summary>
    struct SidAndAttributes
    {
        /// <summary>
        /// The field order and types follow SID_AND_ATTRIBUTES, and a C# struct is laid out
        /// sequentially by default. Reordering or retyping them would misread every entry after the
        /// first.
        /// </summary>
        public IntPtr Sid;
        public uint Attributes;
    }
}

/// <summary>
/// What an update check found.
/// </summary>
public enum UpdateCheckStatus { UpToDate, UpdateAvailable, Failed }

/// <summary>
/// One reading of the published version against the one that is running.
/// </summary>
public class UpdateCheckResult
{
    /// <summary>
    /// What the reading found.
    /// </summary>
    public UpdateCheckStatus Status;

    /// <summary>
    /// The version that is running, as the caller reported it.
    /// </summary>
    public string CurrentVersion;

    /// <summary>
    /// The version the manifest names, in the same canonical form as the running
    /// one.
    /// </summary>
    public string LatestVersion;

    /// <summary>
    /// Where the package that supersedes the running version can be taken from,
    /// or the download page when the manifest names no package.
    /// </summary>
    public string DownloadUrl;

    /// <summary>
    /// Where the release notes are, when the manifest names them.
    /// </summary>
    public string ReleaseNotesUrl;

    /// <summary>
    /// When the version was published, as the manifest writes it.
    /// </summary>
    public string ReleaseDate;

    /// <summary>
    /// The message the manifest carries about the version, for example about a
    /// known issue.
    /// </summary>
    public string PublishedMessage;

    /// <summary>
    /// A single sentence, suitable for putting straight on screen: the version
    /// is available, the product is up to date, or the check failed and why.
    /// </summary>
    /// <remarks>
    /// A failure is reported here rather than thrown by
    /// <see cref="UpdateChecker.Check"/>, because a manifest that is missing or
    /// unreachable is an ordinary state for an offline machine, and a caller
    /// starting up must not be interrupted by it.
    /// </remarks>
    public string Message;
}

/// <summary>
/// Checks the running version of a product against the one published on its
/// site.
/// </summary>
/// <remarks>
/// <para>
/// The site states the newest version it publishes for a product in a small
/// XML file, <see cref="ManifestUrl"/>, and the program compares what it is
/// running with what the file states. Only the first three numbers of each
/// version are compared, and both versions are reported in the same canonical
/// form.
/// </para>
/// <para>
/// The check is deliberately forgiving: a manifest that cannot be fetched or
/// read, a network that is down and a request that times out all produce an
/// answer rather than an exception, because a caller starting the product up must
/// not be interrupted by one of those conditions. The response cache is
/// bypassed. The comparison itself is public so the decision is testable
/// without a network connection.
/// </para>
/// </remarks>
public static class UpdateChecker
{
    /// <summary>
    /// Where a product states, in one small XML file, the newest version it
    /// publishes. The <c>Win64</c> element of the file is read.
    /// </summary>
    public const string ManifestUrl = "https://updates.example/software/VDIProfiler.xml";

    /// <summary>
    /// The application setting (an appSettings key of the host's .config file) that names another
    /// manifest address (an http address), for example an update server inside the network.
    /// </summary>
    public const string ManifestUrlSetting = "UpdateManifestUrl";

    /// <summary>
    /// Where <see cref="Check"/> fetches the manifest: the <see cref="ManifestUrlSetting"/> setting
    /// of the host when it names one, <see cref="ManifestUrl"/> otherwise.
    /// </summary>
    public static string ManifestAddress = ConfiguredManifestAddress();

    static string ConfiguredManifestAddress()
    {
        string configured = ConfigurationManager.AppSettings.Get(ManifestUrlSetting);
        return string.IsNullOrWhiteSpace(configured) ? ManifestUrl : configured.Trim();
    }

    /// <summary>
    /// Where the installer is taken from when the manifest names no package of
    /// its own to point at.
    /// </summary>
    public const string DownloadPageUrl = "https://updates.example/downloads/";

    /// <summary>
    /// The element of the manifest that states the newest installer package for
    /// 64-bit Windows.
    /// </summary>
    const string PlatformElement = "Win64";

    /// <summary>
    /// Gives up on the manifest after this long, so a site that has stopped
    /// answering cannot hold a caller up.
    /// </summary>
    const int TimeoutMilliseconds = 15000;

    /// <summary>
    /// Fetches the manifest from <see cref="ManifestAddress"/> and compares what it
    /// states with <paramref name="currentVersion"/>.
    /// </summary>
    /// <param name="currentVersion">
    /// The version that is running, as the caller's host reports it.
    /// </param>
    /// <returns>
    /// The reading. Nothing thrown: a manifest that cannot be fetched or read is
    /// reported through <see cref="UpdateCheckResult.Status"/> and
    /// <see cref="UpdateCheckResult.Message"/>.
    /// </returns>
    public static UpdateCheckResult Check(string currentVersion)
    {
        // Exceptions from the download end up here, including WebException and failures of the TLS
        // setup. Interpret catches its own exceptions, so this catch sees mainly network failures.
        try
        {
            // The manifest is fetched first and then handed to Interpret, the same public method a
            // test can call with a manifest text of its own.
            return Interpret(DownloadManifest(), currentVersion);
        }
        catch (Exception ex)
        {
            // LatestVersion stays null and CurrentVersion is returned as the caller gave it, not
            // in canonical form, because nothing was read to compare with.
            return new UpdateCheckResult
            {
                Status = UpdateCheckStatus.Failed,
                CurrentVersion = currentVersion,
                Message = "Update check failed: " + ShortReason(ex)
            };
        }
    }

    /// <summary>
    /// Compares a running version with the one a manifest names.
    /// </summary>
    /// <param name="manifest">
    /// The text of the manifest, as <see cref="ManifestUrl"/> serves it.
    /// </param>
    /// <param name="currentVersion">
    /// The version that is running, as the caller's host reports it.
    /// </param>
    /// <returns>
    /// <see cref="UpdateCheckStatus.UpdateAvailable"/> when the manifest names a
    /// later version, <see cref="UpdateCheckStatus.UpToDate"/> when it names the
    /// same version or an earlier one, and <see cref="UpdateCheckStatus.Failed"/>
    /// when it names no version or cannot be read. Nothing thrown and nothing
    /// fetched, so the comparison is testable without a network connection.
    /// </returns>
    /// <remarks>
    /// Only a later version counts as an update. Naming the version that is
    /// running, or any version whose first three numbers equal its own, reports
    /// UpToDate: the product is not told to install what it is running, and an
    /// older number in a manifest that was not brought up to date does not make
    /// the program report that it is behind.
    /// </remarks>
    public static UpdateCheckResult Interpret(string manifest, string currentVersion)
    {
        // Starts as Failed so every early return below reports failure without setting Status
        // again; only a completed comparison changes it.
        UpdateCheckResult result = new UpdateCheckResult
        {
            Status = UpdateCheckStatus.Failed,
            CurrentVersion = currentVersion
        };

        try
        {
            if (string.IsNullOrEmpty(manifest))
            {
                result.Message = "The update manifest is empty.";
                return result;
            }

            // XDocument.Parse throws XmlException on malformed text, which the catch below turns
            // into "could not be read" through ShortReason.
            XElement platform = PlatformBlock(XDocument.Parse(manifest));
            if (platform == null)
            {
                result.Message = "The update manifest does not describe this product.";
                return result;
            }

            // Text matches element names by local name and ignores case, so a namespace or
            // different capitalisation in the manifest does not hide the version.
            result.LatestVersion = Text(platform, "Version");
            if (string.IsNullOrEmpty(result.LatestVersion))
            {
                result.Message = "The update manifest does not declare a version.";
                return result;
            }

            result.DownloadUrl = Text(platform, "MsiPackageURL");
            result.ReleaseNotesUrl = Text(platform, "ReleaseNotesURL");
            result.ReleaseDate = Text(platform, "ReleaseDate");
            result.PublishedMessage = Text(platform, "Message");
            // Only DownloadUrl has a fallback; the release notes, date and message stay null when
            // the manifest leaves them out.
            if (string.IsNullOrEmpty(result.DownloadUrl)) result.DownloadUrl = DownloadPageUrl;

            int order = CompareVersions(result.LatestVersion, currentVersion);
            // Both versions are reported in canonical form, for example "1.2.3" as "01.02.00003",
            // so the message shows them alike.
            result.CurrentVersion = Canonical(currentVersion);
            result.LatestVersion = Canonical(result.LatestVersion);
            // Only a strictly later manifest version counts as an update; an equal or earlier one
            // falls through to UpToDate.
            if (order > 0)
            {
                result.Status = UpdateCheckStatus.UpdateAvailable;
                result.Message = "Version " + result.LatestVersion + " is available.";
            }
            else
            {
                result.Status = UpdateCheckStatus.UpToDate;
                result.Message = "You are running the latest published version (" + result.CurrentVersion + ").";
            }
        }
        catch (Exception ex)
        {
            // Fields filled before the exception, such as LatestVersion or DownloadUrl, stay in
            // the result alongside the failure message.
            result.Status = UpdateCheckStatus.Failed;
            result.Message = "Update check failed: " + ShortReason(ex);
        }

        return result;
    }

    /// <summary>
    /// The element of the manifest that describes the package for the running
    /// platform, or null where there is none.
    /// </summary>
    /// <remarks>
    /// The element named for the platform is taken first; where there is none,
    /// the first element that states a version. Where neither is found, the
    /// manifest is not this product's and the check failed.
    /// </remarks>
    static XElement PlatformBlock(XDocument doc)
    {
        // A null document or one without a root gives null, which Interpret reports as a manifest
        // that does not describe this product.
        if (doc == null || doc.Root == null) return null;

        // The package for the platform this is running on.
        XElement platform = doc.Root.Elements().FirstOrDefault(e =>
            string.Equals(e.Name.LocalName, PlatformElement, StringComparison.OrdinalIgnoreCase));
        // Both lookups search only direct children of the root, so a platform element nested
        // deeper is not found.
        if (platform != null) return platform;

        // The manifest has no heading for the platform the program runs on: any
        // child that describes a release.
        return doc.Root.Elements().FirstOrDefault(e => !string.IsNullOrEmpty(Text(e, "Version")));
    }

    /// <summary>
    /// The text of a named child element, trimmed, or null where there is no
    /// such element or it carries nothing.
    /// </summary>
    static string Text(XElement parent, string name)
    {
        // A null parent gives null, so a caller reading from a missing element needs no check of
        // its own.
        if (parent == null) return null;
        XElement child = parent.Elements().FirstOrDefault(e =>
            string.Equals(e.Name.LocalName, name, StringComparison.OrdinalIgnoreCase));
        // XElement.Value joins the text of every descendant. Text made only of whitespace counts
        // as absent, so an empty Version element is reported as no version declared.
        if (child == null) return null;
        string text = child.Value.Trim();
        return text.Length == 0 ? null : text;
    }

    /// <summary>
    /// Adds a time-based query string to <paramref name="url"/> so a cached copy
    /// of the manifest cannot be answered in place of the one on the site.
    /// </summary>
    static string WithoutCaching(string url)
    {
        // An existing query is kept by appending with "&". A URL without "?" gains "?t=" followed
        // by the current UTC tick count, which differs from call to call.
        string separator = url.IndexOf('?') >= 0 ? "&" : "?";
        return url + separator + "t=" + DateTime.UtcNow.Ticks.ToString();
    }

    /// <summary>
    /// Makes the runtime willing to negotiate the web's current TLS, since a
    /// host process that never touched WebRequest may not be otherwise.
    /// </summary>
    static void EnableModernTls()
    {
        try
        {
            // The bits are ORed into a process-wide setting, so protocols already enabled stay
            // enabled, and every other WebRequest in the process is affected as well.
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12 |
                                                    SecurityProtocolType.Tls13;
        }
        catch (NotSupportedException)
        {
            // An operating system that refuses Tls13 outright still gets
            // Tls12.
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
        }
    }

    /// <summary>
    /// Performs the HTTP GET against <see cref="ManifestAddress"/> and returns the
    /// body.
    /// </summary>
    static string DownloadManifest()
    {
        // Runs before the request is created, since the protocol setting is read when a connection
        // is made.
        EnableModernTls();

        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(WithoutCaching(ManifestAddress));
        request.Method = "GET";
        // Timeout covers getting the response and ReadWriteTimeout covers reading the body, so a
        // site that sends headers and then stalls is also cut off after 15 seconds.
        request.Timeout = TimeoutMilliseconds;
        request.ReadWriteTimeout = TimeoutMilliseconds;
        request.UserAgent = "VDIProfiler update check";
        request.AllowAutoRedirect = true;
        // NoCacheNoStore keeps the local cache out of both the request and the response, while the
        // query string from WithoutCaching keeps caches along the way from matching an earlier
        // request.
        request.CachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);
        request.Proxy = WebRequest.DefaultWebProxy;
        if (request.Proxy != null)
        {
            // A service account that prompts for credentials locks up.
            request.Proxy.Credentials = CredentialCache.DefaultCredentials;
        }

        // GetResponse throws WebException for a 404 or another error status; Check passes that
        // exception to ShortReason.
        using (WebResponse response = request.GetResponse())
        using (Stream stream = response.GetResponseStream())
        {
            // An empty string reaches Interpret, which reports an empty manifest.
            if (stream == null) return string.Empty;
            // StreamReader follows a byte order mark and otherwise reads UTF-8; the charset the
            // response declares is not consulted.
            using (StreamReader reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }
    }

    /// <summary>
    /// Orders two versions, returning 1 where <paramref name="left"/> is the
    /// later one, -1 where <paramref name="right"/> is, and 0 where they name
    /// the same version.
    /// </summary>
    /// <remarks>
    /// Only the first three numbers of a version are compared, numerically, zero
    /// for any that is missing, so a version with four numbers in it still
    /// counts as one.
    /// </remarks>
    public static int CompareVersions(string left, string right)
    {
        // Missing or unreadable numbers count as zero, so "2" equals "2.0.0" and an empty string
        // equals "0.0.0".
        int[] parsedLeft = ParseVersion(left);
        int[] parsedRight = ParseVersion(right);
        // The first differing number decides. For example, "1.10.0" against "1.9.5" stops at the
        // second number, 10 against 9, and returns 1.
        for (int i = 0; i < 3; i++)
        {
            if (parsedLeft[i] != parsedRight[i]) return parsedLeft[i] > parsedRight[i] ? 1 : -1;
        }
        return 0;
    }

    /// <summary>
    /// A version written as its first three numbers.
    /// </summary>
    /// <remarks>
    /// The form <see cref="Check"/> reports, so that what is running and what
    /// the site publishes read alike on screen: the first and second numbers
    /// padded to two digits, the third to five. A version without three numbers
    /// is taken as it is.
    /// </remarks>
    static string Canonical(string version)
    {
        if (string.IsNullOrEmpty(version)) return version;

        // Digit runs are taken from anywhere in the string, so a prefix or separators are ignored:
        // "v1.2.3-beta" reads as 1, 2 and 3.
        MatchCollection matches = Regex.Matches(version, @"\d+");
        // With fewer than three numbers the input comes back untouched, so "1.2" stays "1.2".
        if (matches.Count < 3) return version;

        int major, minor, patch;
        // TryParse fails only on a run too large for int; the input is then returned as it is.
        if (!int.TryParse(matches[0].Value, out major)) return version;
        if (!int.TryParse(matches[1].Value, out minor)) return version;
        if (!int.TryParse(matches[2].Value, out patch)) return version;

        // The padding sets a minimum width and never truncates, so 7.4.210 becomes "07.04.00210"
        // and a major number of 123 stays "123". Any fourth number is dropped.
        return major.ToString("00") + "." + minor.ToString("00") + "." + patch.ToString("00000");
    }

    /// <summary>
    /// The three numbers of a version, zero for the ones it does not carry.
    /// </summary>
    static int[] ParseVersion(string version)
    {
        // Always three long, which is what CompareVersions relies on when it indexes both arrays
        // without checking.
        int[] parts = new int[3];
        if (string.IsNullOrEmpty(version)) return parts;

        MatchCollection matches = Regex.Matches(version, @"\d+");
        for (int i = 0; i < 3 && i < matches.Count; i++)
        {
            int value;
            // A run too large for int leaves its slot at zero rather than failing the whole parse.
            if (int.TryParse(matches[i].Value, out value)) parts[i] = value;
        }
        return parts;
    }

    /// <summary>
    /// Turns a failure into the reason worth writing down rather than its
    /// exception text.
    /// </summary>
    static string ShortReason(Exception ex)
    {
        // An XmlException comes from XDocument.Parse in Interpret.
        XmlException xml = ex as XmlException;
        if (xml != null) return "the update manifest could not be read.";

        WebException web = ex as WebException;
        if (web == null) return ex.Message;

        // A WebException caused by an HTTP error status carries the response, so a 404 is
        // recognised by its status code before the switch below, which would see it only as a
        // protocol error.
        HttpWebResponse response = web.Response as HttpWebResponse;
        if (response != null && response.StatusCode == HttpStatusCode.NotFound)
        {
            return "the update manifest was not found on the site.";
        }

        // A status not listed here keeps the exception's own message.
        switch (web.Status)
        {
            case WebExceptionStatus.NameResolutionFailure:
                return "the site could not be resolved, check the network connection.";
            case WebExceptionStatus.Timeout:
                return "the site did not answer in time.";
            case WebExceptionStatus.ConnectFailure:
                return "the site could not be reached.";
            case WebExceptionStatus.TrustFailure:
            case WebExceptionStatus.SecureChannelFailure:
                return "the secure connection could not be established. The site requires TLS 1.3, which needs Windows 11 or Windows Server 2022 or later.";
            case WebExceptionStatus.ProxyNameResolutionFailure:
                return "the proxy could not be resolved.";
            default:
                return web.Message;
        }
    }

}

/// <summary>
/// Deletes the daily log files that are more days old than a configured number.
/// </summary>
/// <remarks>
/// <para>
/// A log is one file per day, its name ending in <c>_yyyyMMdd.log</c>, which is
/// how <see cref="LogWriter"/> writes them. Without a purge those files are
/// never removed and the directory grows without bound.
/// </para>
/// <para>
/// The age is taken from the day the file belongs to, which the name carries,
/// and only where it does not - a file that was given a name without one is
/// dated by when it was last written - since the last write time is what a
/// restore or a copy changes and the name is what the file is. Deleting a file
/// the product is writing to is left to fail: <c>File.Delete</c> refuses an
/// open file on Windows, and a refusal is counted rather than thrown, so the
/// pass never interrupts the work it is tidying up after.
/// </para>
/// <para>
/// <see cref="Purge"/> returns what it did so the caller can say so in its own
/// log, the same way <see cref="UpdateChecker.Check"/> returns an answer rather
/// than an exception.
/// </para>
/// </remarks>
public static class LogRetention
{
    /// <summary>
    /// The extension of the log files.
    /// </summary>
    const string LogExtension = ".log";

    /// <summary>
    /// What a pass did, for the caller's own log line.
    /// </summary>
    public class Outcome
    {
        /// <summary>
        /// Files that were old enough and were removed.
        /// </summary>
        public int Deleted;

        /// <summary>
        /// Files that were old enough and could not be removed, most often
        /// because the product was writing to them.
        /// </summary>
        public int Failed;

        /// <summary>
        /// Files the pass kept, because they are inside the retention or could
        /// not be dated at all. A file that could not be dated is kept rather
        /// than deleted.
        /// </summary>
        public int Kept;

        /// <summary>
        /// The pass did not run at all, because the retention is not a positive
        /// number of days. Kept apart from a count of zero, since a pass that
        /// found nothing old enough and a pass that was told to do nothing are
        /// not the same event and the log says which it was.
        /// </summary>
        public bool Disabled;

        /// <summary>
        /// The one line a caller writes to its own log: what was removed, what
        /// was kept, what could not go, or that the pass did not run at all.
        /// </summary>
        public string Describe()
        {
            // Disabled is checked first, so no counts are reported for a pass that did not run.
            if (Disabled)
            {
                return "log retention is disabled (days <= 0): nothing deleted.";
            }
            return "log retention: " + Deleted.ToString() + " deleted, " + Kept.ToString() + " kept, " +
                   Failed.ToString() + " could not be deleted.";
        }
    }

    /// <summary>
    /// Deletes the <c>*.log</c> files directly within
    /// <paramref name="logDirectory"/> whose day is more than
    /// <paramref name="days"/> days before today.
    /// </summary>
    /// <param name="logDirectory">
    /// The directory to purge. Only its immediate files are looked at.
    /// </param>
    /// <param name="days">
    /// How long a log is kept for. Zero or less turns the purge off.
    /// </param>
    /// <param name="log">
    /// Where a file that could not be listed, dated or deleted is reported, if
    /// given.
    /// </param>
    /// <returns>
    /// What was done, for the caller's own log. Never thrown, since a caller
    /// starting up must not be interrupted by a log it could not tidy.
    /// </returns>
    /// <remarks>
    /// Kept inclusive of the boundary day: a retention of one keeps today and
    /// yesterday.
    /// </remarks>
    public static Outcome Purge(string logDirectory, int days, LogWriter log)
    {
        // A new Outcome has every count at zero and Disabled false, which is also what a missing
        // directory returns, so that case reads the same as an empty directory.
        Outcome outcome = new Outcome();

        // Zero or less means no purge at all. The caller is told it was off
        // rather than that nothing was old enough.
        if (days <= 0)
        {
            outcome.Disabled = true;
            return outcome;
        }
        // A blank or missing directory returns the zero outcome without writing any log line.
        if (string.IsNullOrWhiteSpace(logDirectory) || !Directory.Exists(logDirectory))
        {
            return outcome;
        }

        // The day a file is allowed to carry, not a moment.
        DateTime cutoff = DateTime.Today.AddDays(-days);

        string[] files;
        try
        {
            // Only the top directory is listed, so logs in subfolders are never touched. If
            // listing fails, for example on access denied, the pass ends with zero counts and one
            // warning.
            files = Directory.GetFiles(logDirectory, "*.log", SearchOption.TopDirectoryOnly);
        }
        catch (Exception ex)
        {
            if (log != null) log.LogWrite(LogType.Warning, "Log retention: cannot list " + logDirectory + " - " + ex.Message);
            return outcome;
        }

        foreach (string file in files)
        {
            DateTime day;
            try
            {
                // A file DayOf cannot date is counted as kept and is never deleted.
                day = DayOf(file);
            }
            catch (Exception ex)
            {
                if (log != null) log.LogWrite(LogType.Warning, "Log retention: cannot date " + file + " - " + ex.Message);
                outcome.Kept++;
                continue;
            }

            if (day >= cutoff)
            {
                outcome.Kept++;
                continue;
            }
            try
            {
                // File.Delete does not throw for a file that is already gone, so a file removed by
                // someone else between the listing and this line still counts as deleted.
                File.Delete(file);
                outcome.Deleted++;
            }
            catch (Exception ex)
            {
                // Failed is counted whether or not a log was given.
                outcome.Failed++;
                if (log != null) log.LogWrite(LogType.Warning, "Log retention: cannot delete " + file + " - " + ex.Message);
            }
        }

        return outcome;
    }

    /// <summary>
    /// The day a log file belongs to: the one its name carries, and otherwise
    /// when it was last written.
    /// </summary>
    /// <remarks>
    /// The name is read first, and the clock only for a file that was given
    /// none. A dated name ends in eight digits under an underscore -
    /// <c>vdip_PM_20260622.log</c> - and an eight-digit string with no
    /// underscore before it, such as <c>cache-20260622.log</c>, does not
    /// parse.
    /// </remarks>
    static DateTime DayOf(string filePath)
    {
        // The stem is the name without ".log". The last underscore must be followed by exactly
        // eight characters; a stem with seven or nine, or with no underscore at all, goes straight
        // to the last write time.
        string stem = Path.GetFileNameWithoutExtension(filePath);
        int separator = stem.LastIndexOf('_');
        if (separator >= 0 && stem.Length - separator - 1 == 8)
        {
            DateTime stamped;
            // The exact parse with the invariant culture rejects eight digits that are not a real
            // day, such as a month of 13, and that name also falls back to the write time.
            if (DateTime.TryParseExact(stem.Substring(separator + 1), "yyyyMMdd",
                CultureInfo.InvariantCulture, DateTimeStyles.None, out stamped))
            {
                return stamped.Date;
            }
        }
        // Local time, like DateTime.Today in Purge, so both sides of the cutoff comparison use the
        // same clock.
        return File.GetLastWriteTime(filePath).Date;
    }
}
/// <summary>
/// Writes this product's daily log lines.
/// </summary>
/// <remarks>
/// Several threads and several instances may write the same file at the same
/// time, so every write takes a lock shared by all instances writing that
/// file, which keeps one thread's line out of another's.
/// </remarks>
public class LogWriter
{
    /// <summary>
    /// Product name, read from <c>productName</c> in app.config by
    /// <see cref="setLogsVar"/>.
    /// </summary>
    private static string productName = string.Empty;

    /// <summary>
    /// Header text logged when an instance is created from the configuration -
    /// the product's own name when there is one, nothing otherwise.
    /// </summary>
    private static string productTitle = string.Empty;

    /// <summary>
    /// Whether INFO-level messages are logged at all, or only
    /// <see cref="LogType.Warning"/>/<see cref="LogType.Error"/>. On by
    /// default; <see cref="setDebug"/> changes it.
    /// </summary>
    public static bool debugLog = true;

    /// <summary>
    /// Whether lines from an instance whose prefix is <c>LIB</c> are written.
    /// Off, so they are not.
    /// </summary>
    private static bool LIBLogs = false;

    /// <summary>
    /// Shared per-output-file state, keyed by the unstamped path, compared
    /// case-insensitively to match NTFS.
    /// </summary>
    private static readonly ConcurrentDictionary<string, LogFileState> _logFiles = new ConcurrentDictionary<string, LogFileState>(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Per-file state a <see cref="LogWriter"/> shares with every other instance
    /// pointed at the same output file: the lock every writer of that file
    /// takes, whether its directory is known to exist, and how close the file
    /// is to needing its size checked again.
    /// </summary>
    private class LogFileState
    {
        /// <summary>
        /// Gate is readonly so every writer of one path locks the same object; the other two fields
        /// are read and written only while it is held.
        /// </summary>
        public readonly object Gate = new object();
        public bool DirectoryReady;
        /// <summary>
        /// New state starts this at SizeCheckEvery (see the GetOrAdd calls), so the first line
        /// written to a file in this process checks its size straight away.
        /// </summary>
        public int WritesSinceSizeCheck;
    }

    /// <summary>
    /// The file's size is checked once every this many lines written to it,
    /// rather than after every single one.
    /// </summary>
    private const int SizeCheckEvery = 200;

    /// <summary>
    /// The daily output file size limit: past this size the file is deleted
    /// and starts over.
    /// </summary>
    private const long MaxLogBytes = 100000000L;

    /// <summary>
    /// Directory this instance writes to.
    /// </summary>
    string m_exePath = "";

    /// <summary>
    /// File name this instance writes to, before the day is added to it.
    /// </summary>
    string m_logFile = "";

    /// <summary>
    /// Message prefix written on every line from this instance.
    /// </summary>
    string m_logPrefix = "";

    /// <summary>
    /// Log directory set by <see cref="setLogsVar"/>: the product's folder under
    /// ProgramData, or the entry assembly's directory where no product name is
    /// configured.
    /// </summary>
    public string _logDirectory = "";

    /// <summary>
    /// Log file name set by <see cref="setLogsVar"/>: the process name with
    /// <c>.log</c>.
    /// </summary>
    public string _logFileName = "";

    /// <summary>
    /// Message prefix set by <see cref="setLogsVar"/> where no product name is
    /// configured: <c>LIB</c>.
    /// </summary>
    public string _logPrefix = "";

    /// <summary>
    /// Loads the active log target from app.config and immediately writes
    /// the <see cref="productTitle"/> header line.
    /// </summary>
    public LogWriter()
    {
        // setLogsVar fills the public fields, which are then copied into the fields that writing
        // uses; changing the public fields later has no effect on this instance.
        setLogsVar();

        m_exePath = _logDirectory;
        m_logFile = _logFileName;
        m_logPrefix = _logPrefix;

        // The header goes through LogWrite like any other INFO line, so the same debugLog and
        // prefix filters decide whether it is written.
        LogWrite(LogType.Info, productTitle);
    }

    /// <summary>
    /// Explicit target, with no app.config read and no header line.
    /// </summary>
    /// <param name="logDirectory">Directory for the log file.</param>
    /// <param name="logFileName">File name, written as given.</param>
    /// <param name="logPrefix">Message prefix, written as given.</param>
    public LogWriter(string logDirectory, string logFileName, string logPrefix)
    {
        // Nothing is checked or created here; the directory is created on the first write.
        m_exePath = logDirectory;
        m_logFile = logFileName;
        m_logPrefix = logPrefix;
    }

    /// <summary>
    /// Explicit target, immediately writing
    /// <paramref name="logMessage"/> as an <see cref="LogType.Info"/> line.
    /// </summary>
    /// <param name="logMessage">
    /// First line written to the log file, logged at
    /// <see cref="LogType.Info"/>.
    /// </param>
    /// <param name="logDirectory">Directory for the log file.</param>
    /// <param name="logFileName">File name, written as given.</param>
    /// <param name="logPrefix">Message prefix, written as given.</param>
    public LogWriter(string logMessage, string logDirectory, string logFileName, string logPrefix)
    {
        m_exePath = logDirectory;
        m_logFile = logFileName;
        m_logPrefix = logPrefix;
        // Goes through the same filters as any INFO line, so with debugLog off this first line is
        // dropped.
        LogWrite(LogType.Info, logMessage);
    }

    /// <summary>
    /// Writes one log line at the given level to this instance's daily file.
    /// </summary>
    /// <remarks>
    /// Takes a per-file lock (<see cref="_logFiles"/>, shared keyed by the
    /// full output path across instances) around the whole ensure/write
    /// sequence, so two threads, including ones that each hold their own
    /// instance, writing to the same target never split a line between them.
    /// Nothing is thrown: a line that cannot be written is dropped.
    /// </remarks>
    /// <param name="logType">
    /// One of <see cref="LogType.Info"/>, <see cref="LogType.Warning"/> or
    /// <see cref="LogType.Error"/>; <see cref="LogType.Info"/> lines are
    /// dropped unless <see cref="debugLog"/> is on.
    /// </param>
    /// <param name="logMessage">Line text, written as given.</param>
    public void LogWrite(string logType, string logMessage)
    {
        try
        {
            // lines of the library's own fallback target are not written
            // unless LIBLogs is on
            if (!LIBLogs && m_logPrefix == "LIB")
            {
                // don't write this
                return;
            }
            // an INFO line is kept only when debugLog is on - the default
            // when not configured.
            if (logType == LogType.Info && !debugLog)
            {
                // The filters run before the dictionary is touched, so a dropped line creates no
                // per-file state.
                return;
            }

            // This joined path is the dictionary key, so instances share a lock only when
            // they build the same text, compared without regard to case.
            string fullPath = System.IO.Path.Combine(m_exePath, m_logFile);
            // GetOrAdd may run the factory more than once in a race, but only one LogFileState is
            // stored and handed to every caller, so all writers lock the same Gate.
            LogFileState state = _logFiles.GetOrAdd(fullPath, _ => new LogFileState { WritesSinceSizeCheck = SizeCheckEvery });
            lock (state.Gate)
            {
                // Exceptions from WriteLineToFile, such as from CreateDirectory or from a retried
                // write that fails again, end in the catch below and the line is lost.
                WriteLineToFile(state, fullPath, logType, logMessage);
            }
        }
        catch (Exception ex)
        {

        }

    }

    /// <summary>
    /// Ensures the directory exists, deletes the daily file (stamped with
    /// today's date) where it has grown too big, then writes the one line.
    /// </summary>
    /// <remarks>
    /// Called only while the caller holds <see cref="_logFiles"/>'s gate for
    /// the unstamped path (<paramref name="state"/> is its shared state, and
    /// <paramref name="fullPath"/> the unstamped path it was keyed by), which
    /// is what lets this read and write <paramref name="state"/>'s fields
    /// without any locking of its own.
    /// </remarks>
    private void WriteLineToFile(LogFileState state, string fullPath, string logType, string logMessage)
    {
        // The daily file: today's date added to the file name.
        try
        {
            // For example, directory D:\Logs and file app.log give the key D:\Logs\app.log and the
            // daily file D:\Logs\app_ followed by the day's eight digits and .log. If anything
            // here throws, fullPath keeps the unstamped key and the line goes to that file
            // instead.
            string directory = System.IO.Path.GetDirectoryName(fullPath) ?? m_exePath;
            string name = System.IO.Path.GetFileNameWithoutExtension(fullPath);
            string extension = System.IO.Path.GetExtension(fullPath);
            // Local time, so the file changes at local midnight; lines written on either side of
            // it go to different files under the same lock.
            string day = DateTime.Now.ToString("yyyyMMdd");
            fullPath = System.IO.Path.Combine(directory, name + "_" + day + extension);
        }
        catch
        {
        }

        if (!state.DirectoryReady)
        {
            // The directory is checked on first use and the answer
            // kept, rather than asking again on every write.
            if (!System.IO.Directory.Exists(m_exePath))
            {
                System.IO.Directory.CreateDirectory(m_exePath);
            }
            state.DirectoryReady = true;
        }

        // With SizeCheckEvery at 200, the check runs on the first write and then on the 201st,
        // 401st and so on. The count belongs to the key, so a new day's file carries on from the
        // previous day's count.
        if (state.WritesSinceSizeCheck >= SizeCheckEvery)
        {
            state.WritesSinceSizeCheck = 0;
            // The check comes before the append, so a file over the limit is removed and this line
            // starts the new one.
            TruncateIfTooBig(fullPath);
        }
        state.WritesSinceSizeCheck++;

        try
        {
            // Appending creates the file when it is missing, which is how a new day or a file
            // removed for size starts over. The file is opened and closed for every line, so
            // nothing is held open between writes.
            using (StreamWriter txtWriter = new StreamWriter(fullPath, true))
            {
                Log(m_logPrefix, logType, logMessage, txtWriter);
            }
        }
        catch (System.IO.DirectoryNotFoundException)
        {
            // Only reachable if the directory went missing after the
            // cached DirectoryReady flag was already set (an
            // external delete, a mount disconnecting): recreate it
            // and write the line again.
            System.IO.Directory.CreateDirectory(m_exePath);
            // The retry is not caught here; if it fails again the exception reaches LogWrite,
            // which drops the line.
            state.DirectoryReady = true;

            using (StreamWriter txtWriter = new StreamWriter(fullPath, true))
            {
                Log(m_logPrefix, logType, logMessage, txtWriter);
            }
        }
    }

    /// <summary>
    /// Formats and writes one log line: timestamp, prefix, level name and
    /// message.
    /// </summary>
    /// <param name="logPrefix">Message prefix, written as given.</param>
    /// <param name="logType">
    /// One of <see cref="LogType.Info"/>, <see cref="LogType.Warning"/>,
    /// <see cref="LogType.Error"/>; <see cref="LogType.Info"/> lines are
    /// dropped unless <see cref="debugLog"/> is on.
    /// </param>
    /// <param name="logMessage">Line text, written as given.</param>
    /// <param name="txtWriter">Destination the already opened log file is appended to.</param>
    public void Log(string logPrefix, string logType, string logMessage, TextWriter txtWriter)
    {
        try
        {
            // The level is compared with LogType's strings, so a level equal to none of the three
            // writes nothing. The "/" and ":" in the timestamp format are replaced by the current
            // culture's separators, so the text varies with the machine's settings.
            if (debugLog && logType == LogType.Info)
                // record only in debug
                txtWriter.WriteLine(DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss.fff") + " " + logPrefix + logType + " - " + logMessage);

            else if (logType == LogType.Warning || logType == LogType.Error)
            {
                // always log warnings and errors, without the source path
                logMessage = logMessage.Replace("C:\\Users\\devuser\\source\\GitHubRepositories\\RenveraAM", "");

                txtWriter.WriteLine(DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss.fff") + " " + logPrefix + logType + " - " + logMessage);

            }
        }
        catch (Exception ex)
        {
            txtWriter.WriteLine(ex.Message);
        }
    }

    /// <summary>
    /// Deletes the daily file if it has crossed <see cref="MaxLogBytes"/>,
    /// so the next write starts it over from empty rather than it being
    /// kept growing.
    /// </summary>
    /// <param name="fullPath">
    /// The stamped daily file path <c>WriteLineToFile</c> writes to.
    /// </param>
    private void TruncateIfTooBig(string fullPath)
    {
        try
        {
            System.IO.FileInfo fi = new FileInfo(fullPath);
            // MaxLogBytes is 100,000,000 bytes, about 95 MiB. A missing file, as on the first
            // write of a day, is left alone.
            if (fi.Exists && fi.Length > MaxLogBytes)
            {
                // The whole file is removed, so the day's lines written so far are lost and the
                // next append starts an empty file.
                System.IO.File.Delete(fullPath);
            }
        }
        catch (Exception ex)
        {
            using (StreamWriter txtWriter = new StreamWriter(fullPath, true))
            {
                Log(m_logPrefix, LogType.Error, "Error deleting log file! " + ex.Message, txtWriter);
            }
        }
    }

    /// <summary>
    /// Writes an INFO line to the daily log file for this instance.
    /// </summary>
    /// <param name="logMessage">Line text, written as given.</param>
    public void LogWrite(string logMessage)
    {
        // Uses the same filters as the two-argument form, so with debugLog off this writes
        // nothing.
        LogWrite(LogType.Info, logMessage);
    }


    /// <summary>
    /// Appends raw text to the log file, with no prefix, timestamp or
    /// line end - the caller writes its own.
    /// </summary>
    /// <param name="logMessage">Text written as given.</param>
    /// <remarks>
    /// Takes the same per-file lock as <see cref="LogWrite(string,string)"/>,
    /// keyed by the same unstamped path, so this write cannot interleave with
    /// a line written to that key at the same time.
    /// </remarks>
    public void Append(string logMessage)
    {
        try
        {
            // Uses the same key and lock as LogWrite, but the path is not stamped with the day and
            // there is no size check or directory creation, so the text goes to the unstamped file
            // in a directory that must already exist.
            string fullPath = System.IO.Path.Combine(m_exePath, m_logFile);
            LogFileState state = _logFiles.GetOrAdd(fullPath, _ => new LogFileState { WritesSinceSizeCheck = SizeCheckEvery });
            lock (state.Gate)
            {
                // AppendText creates the file when it is missing and writes UTF-8.
                using (StreamWriter txtWriter = System.IO.File.AppendText(fullPath))
                {
                    try
                    {
                        txtWriter.Write(logMessage);
                    }
                    catch (Exception ex)
                    {
                        txtWriter.WriteLine(ex.Message);
                    }
                }
            }
        }
        catch (Exception ex)
        {

        }
    }

    /// <summary>
    /// Loads the active log target from <c>System.Configuration.ConfigurationManager.AppSettings</c>.
    /// </summary>
    /// <remarks>
    /// With a <c>productName</c> setting the directory is that product's
    /// <c>Logs</c> folder under <c>C:\ProgramData</c>; without one, the
    /// entry assembly's directory, a file named after the process and the
    /// <c>LIB</c> prefix.
    /// </remarks>
    public void setLogsVar()
    {
        // AppSettings.Get returns null when the key is absent, and the ?? below turns that into an
        // empty title. Both fields are static, so each call overwrites them for every instance.
        productName = ConfigurationManager.AppSettings.Get("productName");
        productTitle = productName?? "";
        // A name made only of spaces counts as absent and takes the fallback target.
        if (productTitle.Trim() == "")
        {
            // The fallback directory is the folder of the entry assembly's file, and the file is
            // named after the process: a process named host writes host_ plus the day's digits
            // .log.
            _logDirectory = System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            _logFileName = Process.GetCurrentProcess().ProcessName + ".log";
            _logPrefix = "LIB";
        }
        else
        {
            _logDirectory = "C:\\ProgramData\\" + productName + "\\Logs";
            _logFileName = Process.GetCurrentProcess().ProcessName + ".log";
        }
    }

    /// <summary>
    /// Points this instance at a different directory.
    /// </summary>
    public void setFolder(string folder)
    {
        // Only the directory changes. The per-file state is keyed by the new path, so the new
        // folder gets its own lock and is created on its next write.
        m_exePath = folder;
    }


    /// <summary>
    /// Turns INFO-level line writing on or off, for every instance.
    /// </summary>
    public void setDebug(bool debug)
    {
        // debugLog is static, so calling this on any instance changes the filtering of every
        // instance in the process.
        debugLog = debug;
    }
}

/// <summary>
/// Log level names written between the timestamp and the message on every
/// log line.
/// </summary>
public class LogType
{
    /// <summary>
    /// Level name for an ordinary progress line, logged only while
    /// <see cref="LogWriter.debugLog"/> is on.
    /// </summary>
    public static string Info = "     INFO   ";

    /// <summary>
    /// Level name for a recoverable problem, always logged.
    /// </summary>
    public static string Warning = "   WARNING  ";

    /// <summary>
    /// Level name for a failure, always logged.
    /// </summary>
    public static string Error = " ***ERROR***";
}
