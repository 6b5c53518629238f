/*
 * Keeps a catalogue of registry entries, built on first use, and brings a registry root in line
 * with a set of enabled entry ids. Each entry has an id, a group, a scope, a risk level, a default
 * flag and one or more target values, each given as path, name, kind and data. For one scope,
 * RegistryTweakApplier saves the previous state of each value and then writes the target. For
 * entries that are off it puts the saved state back and drops the backup. The backup is taken only
 * once per value, so applying an entry again never loses the original. ReadCurrentValues only
 * reads and formats current against expected data.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

/// <summary>
/// Catalogue of registry settings that make a virtual desktop or a terminal server session more
/// responsive over slow links. "User" entries are written in the hive of a user account, "Machine"
/// entries in HKEY_LOCAL_MACHINE. Entries marked as enabled by default form the default selection.
/// </summary>
public static class RegistryTweakCatalog {

    /// <summary>
    /// Subkey paths shared by several entries. They carry no hive, because the applier resolves
    /// them against whatever root it opened: a user hive under HKEY_USERS, or HKEY_LOCAL_MACHINE.
    /// </summary>
    private const string ExplorerAdvanced =
        @"Software\Microsoft\Windows\CurrentVersion\Explorer\Advanced";
    private const string PoliciesExplorer =
        @"Software\Microsoft\Windows\CurrentVersion\Policies\Explorer";
    private const string ContentDelivery =
        @"Software\Microsoft\Windows\CurrentVersion\ContentDeliveryManager";
    private const string Desktop = @"Control Panel\Desktop";

    /// <summary>
    /// Built on the first read of All and then reused, so ById, DefaultEnabledIds and the applier
    /// all walk the same list instance.
    /// </summary>
    private static List<RegistryTweak> _all;

    /// <summary>
    /// Entries keep the order in which Build adds them, and that is the order in which Reconcile
    /// processes them and ById searches them.
    /// </summary>
    public static IList<RegistryTweak> All {
        get {
            if (_all == null) {
                _all = Build();
            }
            return _all;
        }
    }

    /// <summary>
    /// Looks up a catalogue entry by its identifier (case insensitive); null when there is none.
    /// </summary>
    public static RegistryTweak ById(string id) {
        // Linear scan in catalogue order, returning the first match. A null id equals none of the
        // ids shown here, so the result is null.
        foreach (RegistryTweak tweak in All) {
            if (string.Equals(tweak.Id, id, StringComparison.OrdinalIgnoreCase)) {
                return tweak;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns a new set on each call, with a case-insensitive comparer, so "a1" and "A1" count as
    /// one id. With the entries below it holds A1–A3, A6–A10, B1, B2, B5–B7, C1–C5, D1–D3, E3 and
    /// F1.
    /// </summary>
    public static HashSet<string> DefaultEnabledIds() {
        HashSet<string> ids = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (RegistryTweak tweak in All) {
            if (tweak.DefaultEnabled) {
                ids.Add(tweak.Id);
            }
        }
        return ids;
    }

    /// <summary>
    /// Each entry takes id, group letter, group title, name, description, Windows versions, scope,
    /// risk and default flag. Each With call then adds one target value, and the order of the With
    /// calls gives the value index used for backups (0, 1, 2…). Backups are keyed by entry id, so
    /// ids must stay unique and unchanged once an entry has been applied anywhere.
    /// </summary>
    private static List<RegistryTweak> Build() {
        List<RegistryTweak> all = new List<RegistryTweak>();

        // ---- Visual effects and animations ----
        all.Add(new RegistryTweak("A1", "A", "Visual effects and animations", "Minimise and maximise animation",
            "Windows appear and disappear at once instead of sliding towards the taskbar. Over a remote session every animation is a sequence of frames travelling across the network.",
            "All", RegistryTweakScope.User, RegistryTweakRisk.Safe, true)
            .With(@"Control Panel\Desktop\WindowMetrics", "MinAnimate", RegistryValueKind.String, "0"));

        // Values under Control Panel keys are given as String kind with text data such as "0".
        // SetValue writes the kind passed to With, so changing it changes the stored registry
        // type.
        all.Add(new RegistryTweak("A2", "A", "Visual effects and animations", "Window transparency",
            "Removes the glass effect from the taskbar and menus. Transparency forces areas to be redrawn that would otherwise stay still.",
            "Windows 10 and 11", RegistryTweakScope.User, RegistryTweakRisk.Safe, true)
            .With(@"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize", "EnableTransparency", RegistryValueKind.DWord, 0));

        all.Add(new RegistryTweak("A3", "A", "Visual effects and animations", "Shake to minimise other windows",
            "Turns off Aero Shake. On a remote desktop it gets triggered by accident fairly often, and the user finds everything minimised without understanding why.",
            "All", RegistryTweakScope.User, RegistryTweakRisk.Safe, true)
            .With(ExplorerAdvanced, "DisallowShaking", RegistryValueKind.DWord, 1));

        all.Add(new RegistryTweak("A4", "A", "Visual effects and animations", "Visual effects tuned for performance",
            "Sets the 'best performance' profile in one go instead of 'custom'. An alternative to the individual entries in this group.",
            "All", RegistryTweakScope.User, RegistryTweakRisk.Caution, false)
            .With(@"Software\Microsoft\Windows\CurrentVersion\Explorer\VisualEffects", "VisualFXSetting", RegistryValueKind.DWord, 2));

        all.Add(new RegistryTweak("A5", "A", "Visual effects and animations", "Font smoothing turned off",
            "ClearType makes text sharper but triples the colour information of every character: on slow links you pay for it. Enable only if bandwidth is a problem.",
            "All", RegistryTweakScope.User, RegistryTweakRisk.Caution, false)
            .With(Desktop, "FontSmoothing", RegistryValueKind.String, "0"));

        // DragFullWindows is written as the string "0" and not as a DWord, matching the other
        // Control Panel\Desktop values in this catalogue.
        all.Add(new RegistryTweak("A6", "A", "Visual effects and animations", "Window contents while dragging",
            "Drags the outline only, instead of the whole window redrawn on every movement.",
            "All", RegistryTweakScope.User, RegistryTweakRisk.Safe, true)
            .With(Desktop, "DragFullWindows", RegistryValueKind.String, "0"));

        all.Add(new RegistryTweak("A7", "A", "Visual effects and animations", "Taskbar animations",
            "Removes the fade in and out of the buttons on the taskbar.",
            "All", RegistryTweakScope.User, RegistryTweakRisk.Safe, true)
            .With(ExplorerAdvanced, "TaskbarAnimations", RegistryValueKind.DWord, 0));

        // An entry with several values has all of them written in order, and each gets its own
        // backup slot: 0 for EnableAeroPeek and 1 for AlwaysHibernateThumbnails.
        all.Add(new RegistryTweak("A8", "A", "Visual effects and animations", "Desktop peek and window thumbnails",
            "Turns off Aero Peek and the retention of thumbnails for minimised windows.",
            "All", RegistryTweakScope.User, RegistryTweakRisk.Safe, true)
            .With(@"Software\Microsoft\Windows\DWM", "EnableAeroPeek", RegistryValueKind.DWord, 0)
            .With(@"Software\Microsoft\Windows\DWM", "AlwaysHibernateThumbnails", RegistryValueKind.DWord, 0));

        all.Add(new RegistryTweak("A9", "A", "Visual effects and animations", "Menu open delay",
            "Menus open immediately on hover instead of after the default pause.",
            "All", RegistryTweakScope.User, RegistryTweakRisk.Safe, true)
            .With(Desktop, "MenuShowDelay", RegistryValueKind.String, "0"));

        // Both values sit under the same key, and each is backed up and restored separately at
        // indexes 0 and 1.
        all.Add(new RegistryTweak("A10", "A", "Visual effects and animations", "Shadows and translucent selection in folders",
            "Opaque selection rectangle and no shadow under the icon labels.",
            "All", RegistryTweakScope.User, RegistryTweakRisk.Safe, true)
            .With(ExplorerAdvanced, "ListviewAlphaSelect", RegistryValueKind.DWord, 0)
            .With(ExplorerAdvanced, "ListviewShadow", RegistryValueKind.DWord, 0));

        // ---- File Explorer and network folders ----
        all.Add(new RegistryTweak("B1", "B", "File Explorer and network folders", "Thumbnails on network folders",
            "Stops every image and every PDF being downloaded just to draw its preview. On folders with many files the difference when opening them is obvious.",
            "All", RegistryTweakScope.User, RegistryTweakRisk.Safe, true)
            .With(ExplorerAdvanced, "DisableThumbnailsOnNetworkFolders", RegistryValueKind.DWord, 1));

        all.Add(new RegistryTweak("B2", "B", "File Explorer and network folders", "thumbs.db files on shares",
            "Keeps Windows from scattering thumbnail cache files inside network folders, where they then clutter the backups.",
            "All", RegistryTweakScope.User, RegistryTweakRisk.Safe, true)
            .With(PoliciesExplorer, "DisableThumbsDBOnNetworkFolders", RegistryValueKind.DWord, 1));

        all.Add(new RegistryTweak("B3", "B", "File Explorer and network folders", "Change notifications on network folders",
            "File Explorer stops asking the server to be notified of every change in subfolders. Far less traffic, but the window no longer refreshes on its own: F5 is needed.",
            "All", RegistryTweakScope.User, RegistryTweakRisk.Caution, false)
            .With(PoliciesExplorer, "NoRemoteRecursiveEvents", RegistryValueKind.DWord, 1));

        all.Add(new RegistryTweak("B4", "B", "File Explorer and network folders", "Recent documents history",
            "Stops recording recently opened files. On roaming profiles this means fewer writes to the profile at every logoff.",
            "All", RegistryTweakScope.User, RegistryTweakRisk.Caution, false)
            .With(ExplorerAdvanced, "Start_TrackDocs", RegistryValueKind.DWord, 0));

        all.Add(new RegistryTweak("B5", "B", "File Explorer and network folders", "File extensions always visible",
            "Not a performance matter but a practical security one: without its extension, a file named invoice.pdf.exe looks like a PDF.",
            "All", RegistryTweakScope.User, RegistryTweakRisk.Safe, true)
            .With(ExplorerAdvanced, "HideFileExt", RegistryValueKind.DWord, 0));

        all.Add(new RegistryTweak("B6", "B", "File Explorer and network folders", "File Explorer opens on This PC",
            "Opens on the drives instead of Quick access, which over a remote session often shows paths that are no longer valid.",
            "Windows 10 and 11", RegistryTweakScope.User, RegistryTweakRisk.Safe, true)
            .With(ExplorerAdvanced, "LaunchTo", RegistryValueKind.DWord, 1));

        all.Add(new RegistryTweak("B7", "B", "File Explorer and network folders", "Taskbar button grouping",
            "Window buttons are never grouped: every window stays identifiable at a glance.",
            "All", RegistryTweakScope.User, RegistryTweakRisk.Safe, true)
            .With(ExplorerAdvanced, "TaskbarGlomLevel", RegistryValueKind.DWord, 2));

        // ---- Interface elements: Windows 11 specific ----
        all.Add(new RegistryTweak("C1", "C", "Windows 11 interface elements", "Classic context menu",
            "Brings the right-click menu back to the full Windows 10 one, without 'Show more options'. Removes a click from every file operation: it is the change users notice the most.",
            "Windows 11", RegistryTweakScope.User, RegistryTweakRisk.Safe, true)
            .With(@"Software\Classes\CLSID\{86ca1aa0-34aa-4e8b-a509-50c905bae2a2}\InprocServer32", "", RegistryValueKind.String, ""));

        all.Add(new RegistryTweak("C2", "C", "Windows 11 interface elements", "Taskbar widgets",
            "Removes the weather and news panel. Besides the space, it avoids a process that keeps downloading content for every active session.",
            "Windows 11", RegistryTweakScope.User, RegistryTweakRisk.Safe, true)
            .With(ExplorerAdvanced, "TaskbarDa", RegistryValueKind.DWord, 0));

        all.Add(new RegistryTweak("C3", "C", "Windows 11 interface elements", "Chat icon on the taskbar",
            "Removes the personal Teams icon, which in corporate installations gets confused with the work Teams.",
            "Windows 11", RegistryTweakScope.User, RegistryTweakRisk.Safe, true)
            .With(ExplorerAdvanced, "TaskbarMn", RegistryValueKind.DWord, 0));

        all.Add(new RegistryTweak("C4", "C", "Windows 11 interface elements", "Taskbar search box",
            "Hides it. Windows Search also queries the web, with the latency that brings over a remote session.",
            "Windows 10 and 11", RegistryTweakScope.User, RegistryTweakRisk.Safe, true)
            .With(@"Software\Microsoft\Windows\CurrentVersion\Search", "SearchboxTaskbarMode", RegistryValueKind.DWord, 0));

        all.Add(new RegistryTweak("C5", "C", "Windows 11 interface elements", "Task View button",
            "Removes the virtual desktops button, which over a remote session causes more confusion than it is worth.",
            "Windows 10 and 11", RegistryTweakScope.User, RegistryTweakRisk.Safe, true)
            .With(ExplorerAdvanced, "ShowTaskViewButton", RegistryValueKind.DWord, 0));

        all.Add(new RegistryTweak("C6", "C", "Windows 11 interface elements", "Copilot",
            "Turns the assistant off. On corporate machines this is almost always an explicit request, for confidentiality before resources.",
            "Windows 11", RegistryTweakScope.User, RegistryTweakRisk.Caution, false)
            .With(@"Software\Policies\Microsoft\Windows\WindowsCopilot", "TurnOffWindowsCopilot", RegistryValueKind.DWord, 1));

        // ---- Suggested content and automatic Windows store apps ----
        all.Add(new RegistryTweak("D1", "D", "Suggested content and automatic apps", "Automatically installed apps",
            "Stops Windows installing promotional apps by itself at first sign-in. On a terminal server this happens for every new profile.",
            "Windows 10 and 11", RegistryTweakScope.User, RegistryTweakRisk.Safe, true)
            .With(ContentDelivery, "SilentInstalledAppsEnabled", RegistryValueKind.DWord, 0)
            .With(ContentDelivery, "PreInstalledAppsEnabled", RegistryValueKind.DWord, 0)
            .With(ContentDelivery, "OemPreInstalledAppsEnabled", RegistryValueKind.DWord, 0));

        // Four values backed up at indexes 0 to 3. If any is missing before the first apply, only
        // that one is deleted again on revert.
        all.Add(new RegistryTweak("D2", "D", "Suggested content and automatic apps", "Tips and recommended content",
            "Removes the suggestions in Settings and in the Start menu, and the 'see what's new' notifications.",
            "Windows 10 and 11", RegistryTweakScope.User, RegistryTweakRisk.Safe, true)
            .With(ContentDelivery, "SubscribedContent-338389Enabled", RegistryValueKind.DWord, 0)
            .With(ContentDelivery, "SubscribedContent-338393Enabled", RegistryValueKind.DWord, 0)
            .With(ContentDelivery, "SubscribedContent-353694Enabled", RegistryValueKind.DWord, 0)
            .With(ContentDelivery, "SubscribedContent-353696Enabled", RegistryValueKind.DWord, 0));

        all.Add(new RegistryTweak("D3", "D", "Suggested content and automatic apps", "Lock screen spotlight content",
            "Stops the daily download of the Spotlight images, pointless on a session that hardly ever shows the lock screen.",
            "Windows 10 and 11", RegistryTweakScope.User, RegistryTweakRisk.Safe, true)
            .With(ContentDelivery, "RotatingLockScreenEnabled", RegistryValueKind.DWord, 0)
            .With(ContentDelivery, "RotatingLockScreenOverlayEnabled", RegistryValueKind.DWord, 0));

        // ---- Logon and logoff timing ----
        all.Add(new RegistryTweak("E1", "E", "Logon and logoff timing", "Startup programs delay",
            "Windows waits about ten seconds after the desktop appears before starting the programs that run automatically. Setting it to zero makes the environment ready sooner, at the cost of a busier desktop in the first moments.",
            "All", RegistryTweakScope.User, RegistryTweakRisk.Caution, false)
            .With(@"Software\Microsoft\Windows\CurrentVersion\Explorer\Serialize", "StartupDelayInMSec", RegistryValueKind.DWord, 0));

        // Each value keeps its own Existed flag. If AutoEndTasks existed and WaitToKillAppTimeout
        // did not, a revert rewrites the first with its old string and deletes the second.
        all.Add(new RegistryTweak("E2", "E", "Logon and logoff timing", "Automatic application close at logoff",
            "At logoff, applications that stop responding are closed without asking. Removes the sessions hanging on a 'Save changes?' that nobody will ever see, but unsaved work is lost.",
            "All", RegistryTweakScope.User, RegistryTweakRisk.Caution, false)
            .With(Desktop, "AutoEndTasks", RegistryValueKind.String, "1")
            .With(Desktop, "WaitToKillAppTimeout", RegistryValueKind.String, "2000"));

        all.Add(new RegistryTweak("E3", "E", "Logon and logoff timing", "Application restore after restart",
            "Windows no longer tries to reopen the programs that were running at the previous logoff. On shared sessions this is almost always unwanted.",
            "Windows 10 and 11", RegistryTweakScope.User, RegistryTweakRisk.Safe, true)
            .With(@"Software\Microsoft\Windows NT\CurrentVersion\Winlogon", "RestartApps", RegistryValueKind.DWord, 0));

        // ---- Machine wide settings ----
        all.Add(new RegistryTweak("F1", "F", "Machine-wide settings", "First sign-in animation",
            "Skips the 'Getting Windows ready' sequence at the first logon of every new profile. On a terminal server with changing users these are minutes saved every day.",
            "All", RegistryTweakScope.Machine, RegistryTweakRisk.Safe, true)
            .With(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Winlogon", "EnableFirstLogonAnimation", RegistryValueKind.DWord, 0));

        // Machine entries use SOFTWARE paths relative to HKEY_LOCAL_MACHINE. Reconcile filters on
        // Scope, so only ReconcileMachine ever touches them.
        all.Add(new RegistryTweak("F2", "F", "Machine-wide settings", "Widgets disabled machine-wide",
            "The same as entry C2, but applied once to the whole host instead of profile by profile. More robust, because it does not depend on the user signing in.",
            "Windows 11", RegistryTweakScope.Machine, RegistryTweakRisk.Caution, false)
            .With(@"SOFTWARE\Policies\Microsoft\Dsh", "AllowNewsAndInterests", RegistryValueKind.DWord, 0));

        all.Add(new RegistryTweak("F3", "F", "Machine-wide settings", "Chat icon disabled machine-wide",
            "The same as entry C3, but as a machine policy.",
            "Windows 11", RegistryTweakScope.Machine, RegistryTweakRisk.Caution, false)
            .With(@"SOFTWARE\Policies\Microsoft\Windows\Windows Chat", "ChatIcon", RegistryValueKind.DWord, 3));

        return all;
    }
}

/// <summary>
/// Applies or reverts the registry catalogue above, either for one user hive loaded under
/// HKEY_USERS or for the local machine. The previous value of everything written is stored once
/// under the product's RegistryBackup key, so that switching an entry off puts the old value back,
/// or removes the value when it did not exist before.
/// </summary>
public class RegistryTweakApplier {

    /// <summary>
    /// Backup layout: &lt;product key&gt;\RegistryBackup\&lt;entry id&gt;\&lt;value index&gt;. Each
    /// index key holds Path, ValueName and Existed, and holds Kind and Data only when Existed is 1.
    /// </summary>
    private const string BackupSubKey = "RegistryBackup";
    private const string FieldPath = "Path";
    private const string FieldValueName = "ValueName";
    private const string FieldExisted = "Existed";
    private const string FieldKind = "Kind";
    private const string FieldData = "Data";

    private readonly LogWriter _log;
    private readonly string _productName;

    public RegistryTweakApplier(LogWriter log, string productName) {
        _log = log;
        // A null or empty product name falls back to VDIProfiler. The same name must be used when
        // applying and when reverting, otherwise the backups are looked up under another key and
        // no revert happens.
        _productName = string.IsNullOrEmpty(productName) ? "VDIProfiler" : productName;
    }

    /// <summary>
    /// Reset at the start of every Reconcile call. After ReconcileUser followed by ReconcileMachine
    /// they reflect only the machine pass. Applied and Restored count entries, not values.
    /// </summary>
    public int Applied { get; private set; }
    public int Restored { get; private set; }
    public int Failed { get; private set; }

    /// <summary>
    /// Brings the user catalogue of one account in line with the ids enabled for it. Entries that are
    /// off go back to the value they had before this service wrote them, or disappear again when
    /// that value did not exist either.
    /// </summary>
    public void ReconcileUser(string sid, ICollection<string> enabledIds) {
        // Returns before Reconcile runs, so the counters keep the values left by the previous
        // call.
        if (string.IsNullOrEmpty(sid)) {
            _log.LogWrite(LogType.Error, "Registry defaults: no SID provided, user settings skipped");
            return;
        }

        // The account's hive has to be loaded under HKEY_USERS.
        using (RegistryKey root = Registry.Users.OpenSubKey(sid, true)) {
            // OpenSubKey returns null instead of throwing when the subkey is absent. The key is
            // opened writable because both the values and the backups are written under it.
            if (root == null) {
                _log.LogWrite(LogType.Error, "Registry defaults: unable to open HKU\\" + sid +
                    ", the profile may not be loaded");
                return;
            }
            // The backup sits inside the user's own hive, at
            // HKU\<sid>\Software\<product>\RegistryBackup. It therefore travels with that profile,
            // and reverting one account never reads another account's record.
            Reconcile(root, @"Software\" + _productName, RegistryTweakScope.User, enabledIds, "user " + sid);
        }
    }

    /// <summary>
    /// Brings the machine wide settings in line with the ids enabled for them, independently of any
    /// account.
    /// </summary>
    public void ReconcileMachine(ICollection<string> enabledIds) {
        // The 64-bit view makes a 32-bit process on 64-bit Windows reach the real SOFTWARE keys
        // instead of the redirected ones. ReadCurrentValues uses the same view for machine
        // entries.
        using (RegistryKey root = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64)) {
            Reconcile(root, @"SOFTWARE\" + _productName, RegistryTweakScope.Machine, enabledIds, "machine");
        }
    }

    /// <summary>
    /// Visits each catalogue entry of the given scope once, applying those whose id is enabled and
    /// reverting the rest. A null enabledIds reverts every entry of the scope that has a backup. An
    /// exception is counted and logged, and the loop goes on with the next entry. Values of the
    /// failing entry that were written before the error stay written.
    /// </summary>
    private void Reconcile(RegistryKey root, string productKeyPath, RegistryTweakScope scope,
                           ICollection<string> enabledIds, string context) {
        Applied = Restored = Failed = 0;
        // For example, product VDIProfiler in user scope gives
        // Software\VDIProfiler\RegistryBackup, and value 1 of entry A8 is then recorded under
        // Software\VDIProfiler\RegistryBackup\A8\1.
        string backupRoot = productKeyPath + @"\" + BackupSubKey;

        foreach (RegistryTweak tweak in RegistryTweakCatalog.All) {
            if (tweak.Scope != scope) continue;
            bool enabled = enabledIds != null && Contains(enabledIds, tweak.Id);
            try {
                if (enabled) {
                    ApplyTweak(root, backupRoot, tweak);
                }
                else {
                    RestoreTweak(root, backupRoot, tweak);
                }
            }
            catch (Exception ex) {
                Failed++;
                _log.LogWrite(LogType.Error, "Registry defaults [" + context + "] " + tweak.Id + " '" + tweak.Name + "': " + ex.Message);
            }
        }

        // Enabled entries are rewritten and counted on every pass, so a summary appears whenever
        // any entry is on. Entries that are off and have no backup count nowhere.
        if (Applied > 0 || Restored > 0 || Failed > 0) {
            _log.LogWrite("Registry defaults [" + context + "]: " + Applied + " applied, " + Restored +
                " restored, " + Failed + " failed");
        }
    }

    /// <summary>
    /// A manual scan instead of ids.Contains, so the match is case-insensitive whatever comparer
    /// the collection was built with.
    /// </summary>
    private static bool Contains(ICollection<string> ids, string id) {
        foreach (string item in ids) {
            if (string.Equals(item, id, StringComparison.OrdinalIgnoreCase)) return true;
        }
        return false;
    }

    /// <summary>
    /// Writes every value even when it already holds the target data. The backup for a value is
    /// taken just before that value is written, so if value 1 throws, value 0 is already written
    /// and recorded and a later revert can still undo it.
    /// </summary>
    private void ApplyTweak(RegistryKey root, string backupRoot, RegistryTweak tweak) {
        for (int i = 0; i < tweak.Values.Count; i++) {
            RegistryTweakValue value = tweak.Values[i];
            // The before-value is stored only the first time, so that applying an entry again does
            // not overwrite the record of what was there originally.
            BackupIfFirstTime(root, backupRoot, tweak.Id, i, value);

            // CreateSubKey opens the key for writing, or creates it with any missing parent keys.
            // Keys created here are not recorded, so a revert removes the value but leaves the key
            // in place.
            using (RegistryKey key = root.CreateSubKey(value.Path)) {
                if (key == null) {
                    throw new InvalidOperationException("unable to create key " + value.Path);
                }
                key.SetValue(value.Name, value.Data, value.Kind);
            }
        }
        Applied++;
    }

    /// <summary>
    /// The presence of the index key is the only marker that a snapshot exists, and its contents
    /// are not checked. An entry therefore keeps the state it had before the very first apply,
    /// until RestoreTweak deletes the backup.
    /// </summary>
    private void BackupIfFirstTime(RegistryKey root, string backupRoot, string tweakId, int index, RegistryTweakValue value) {
        string backupPath = backupRoot + @"\" + tweakId + @"\" + index;
        using (RegistryKey existing = root.OpenSubKey(backupPath)) {
            if (existing != null) return; // already recorded earlier
        }

        // A null previous value together with Existed false means the value was absent, and that
        // later turns the revert into a deletion.
        object previous = null;
        RegistryValueKind previousKind = RegistryValueKind.Unknown;
        bool existed = false;
        using (RegistryKey key = root.OpenSubKey(value.Path)) {
            if (key != null) {
                // DoNotExpandEnvironmentNames keeps REG_EXPAND_SZ data in its raw %VAR% form, so
                // the restore writes back the same text and not the expanded one.
                previous = key.GetValue(value.Name, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
                if (previous != null) {
                    existed = true;
                    // If the kind cannot be read, the catalogue kind is recorded instead, so Kind
                    // is always present whenever Existed is 1.
                    try { previousKind = key.GetValueKind(value.Name); }
                    catch (Exception) { previousKind = value.Kind; }
                }
            }
        }

        // If creating the record throws, the exception leaves ApplyTweak before the value is
        // written, so this value is never changed without a snapshot.
        using (RegistryKey backup = root.CreateSubKey(backupPath)) {
            if (backup == null) {
                throw new InvalidOperationException("unable to create backup key " + backupPath);
            }
            backup.SetValue(FieldPath, value.Path, RegistryValueKind.String);
            backup.SetValue(FieldValueName, value.Name, RegistryValueKind.String);
            backup.SetValue(FieldExisted, existed ? 1 : 0, RegistryValueKind.DWord);
            if (existed) {
                backup.SetValue(FieldKind, (int)previousKind, RegistryValueKind.DWord);
                // Data is stored with its original kind, for example a REG_SZ "1" for AutoEndTasks
                // or a DWord for TaskbarAnimations, so the restore writes it back with the same
                // type.
                backup.SetValue(FieldData, previous, previousKind);
            }
        }
    }

    /// <summary>
    /// Runs for every disabled entry on every pass, but does nothing unless the entry's backup key
    /// exists, that is, unless ApplyTweak got at least as far as one snapshot. The whole entry
    /// backup is then removed, so a later enable takes a fresh snapshot of whatever is there at
    /// that time.
    /// </summary>
    private void RestoreTweak(RegistryKey root, string backupRoot, RegistryTweak tweak) {
        string tweakBackup = backupRoot + @"\" + tweak.Id;
        using (RegistryKey exists = root.OpenSubKey(tweakBackup)) {
            if (exists == null) return; // never changed by this service, nothing to undo
        }

        for (int i = 0; i < tweak.Values.Count; i++) {
            // Index keys that are absent, because ApplyTweak failed before reaching them, are
            // skipped inside RestoreOneValue.
            RestoreOneValue(root, tweakBackup + @"\" + i);
        }
        // Reached only if every value restore returned. A SetValue that throws leaves the backup
        // in place, so the next pass retries. A delete failure is only logged as a warning, and
        // the backup is still removed.
        root.DeleteSubKeyTree(tweakBackup, false);
        Restored++;
    }

    /// <summary>
    /// Reads the whole record and closes the backup key before touching the target, so the later
    /// DeleteSubKeyTree finds no open handle from here.
    /// </summary>
    private void RestoreOneValue(RegistryKey root, string entryPath) {
        string path;
        string valueName;
        bool existed;
        RegistryValueKind kind;
        object data;
        using (RegistryKey entry = root.OpenSubKey(entryPath)) {
            if (entry == null) return;
            path = entry.GetValue(FieldPath) as string;
            valueName = entry.GetValue(FieldValueName) as string;
            // Existed is stored as a DWord 1 or 0. A missing field reads as 0, which turns the
            // restore into deleting the value.
            existed = Convert.ToInt32(entry.GetValue(FieldExisted, 0)) != 0;
            // Kind is written only when Existed is 1. The String default applies only to a record
            // where it is missing.
            kind = (RegistryValueKind)Convert.ToInt32(entry.GetValue(FieldKind, (int)RegistryValueKind.String));
            data = entry.GetValue(FieldData, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
        }
        // A record without Path cannot be mapped to a target and is skipped. A missing ValueName
        // is treated as an empty name.
        if (path == null) return;
        if (valueName == null) valueName = string.Empty;

        if (!existed) {
            // The value did not exist before this service wrote it: the restore is to remove it.
            using (RegistryKey key = root.OpenSubKey(path, true)) {
                if (key == null) return;
                try { key.DeleteValue(valueName, false); }
                catch (Exception ex) { _log.LogWrite(LogType.Warning, "Registry defaults: unable to remove " + path + "\\" + valueName + ": " + ex.Message); }
            }
            return;
        }

        // CreateSubKey recreates the key if it was deleted in the meantime, then writes the saved
        // data with its saved kind.
        using (RegistryKey key = root.CreateSubKey(path)) {
            if (key == null) return;
            key.SetValue(valueName, data, kind);
        }
    }

    /// <summary>
    /// Human readable current state of one catalogue entry, read from the current user or the local
    /// machine. Read only: it never writes anything.
    /// </summary>
    public static string ReadCurrentValues(RegistryTweak tweak) {
        if (tweak == null) {
            return string.Empty;
        }

        // HKEY_CURRENT_USER here is the hive of the account the calling process runs as, not a
        // hive loaded under HKEY_USERS by ReconcileUser.
        string hiveName = tweak.Scope == RegistryTweakScope.Machine
            ? "HKEY_LOCAL_MACHINE" : "HKEY_CURRENT_USER";
        List<string> lines = new List<string>();
        lines.Add(tweak.Description);
        lines.Add(string.Empty);
        foreach (RegistryTweakValue val in tweak.Values) {
            string current;
            try {
                RegistryHive hive = tweak.Scope == RegistryTweakScope.Machine ? RegistryHive.LocalMachine : RegistryHive.CurrentUser;
                // Machine entries are read through the 64-bit view, the same one ReconcileMachine
                // writes through, so the shown value is the one the reconcile touched.
                RegistryView view = tweak.Scope == RegistryTweakScope.Machine ? RegistryView.Registry64 : RegistryView.Default;
                using (RegistryKey root = RegistryKey.OpenBaseKey(hive, view)) {
                    using (RegistryKey key = root.OpenSubKey(val.Path)) {
                        if (key == null) {
                            current = "(key not present)";
                        }
                        else {
                            // Read without the no-expand option, so REG_EXPAND_SZ data is shown
                            // with its variables expanded.
                            object value = key.GetValue(val.Name, null);
                            current = value == null ? "(value not set)" : Describe(value);
                        }
                    }
                }
            }
            catch (Exception ex) {
                // A failure on one value is reported in its own line, and the remaining values are
                // still listed.
                current = "(cannot be read: " + ex.Message + ")";
            }

            // An empty value name addresses the key's default value and is shown as (default).
            string shownName = string.IsNullOrEmpty(val.Name) ? "(default)" : val.Name;
            // For A7 with the value currently 1, the block reads:
            // HKEY_CURRENT_USER\…\Explorer\Advanced, then "    TaskbarAnimations  (DWord)", "
            // current:  1", "    expected: 0", and a blank line.
            lines.Add(hiveName + @"\" + val.Path);
            lines.Add("    " + shownName + "  (" + val.Kind.ToString() + ")");
            lines.Add("    current:  " + current);
            lines.Add("    expected: " + Describe(val.Data));
            lines.Add(string.Empty);
        }

        if (tweak.Scope == RegistryTweakScope.Machine) {
            lines.Add("Machine setting: applied when the service starts.");
        }
        else {
            lines.Add("User setting: applied at each user logon.");
        }
        return string.Join(Environment.NewLine, lines.ToArray());
    }

    /// <summary>
    /// String arrays (REG_MULTI_SZ) are joined with " | ", byte arrays become hyphenated hex such
    /// as 01-FF, and anything else uses ToString, so a DWord 2 prints as 2.
    /// </summary>
    private static string Describe(object data) {
        string[] asArray = data as string[];
        if (asArray != null) return string.Join(" | ", asArray);
        byte[] asBytes = data as byte[];
        if (asBytes != null) return BitConverter.ToString(asBytes);
        return data.ToString();
    }
}
