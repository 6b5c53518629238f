/*
 * Small pieces the other FormConsole parts share: the lock-check period, the list-view messages of
 * the tree/list switch, reading the pick of a user/group dialog, linking the user/group columns of
 * the rule grids to the SID/name translation, and the "Check for updates" area of the About tab.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Win32;

public partial class FormConsole : Form
{
    /// <summary>
    /// Seconds between two checks of the edit lock, and the longest wait for the configuration
    /// sync; also the side of the grids' header check boxes.
    /// </summary>
    const int LockCheckSeconds = 15;

    // List-view messages (LVM_FIRST 0x1000 + n) used by the flat list of the menu.
    const int LVM_SETEXTENDEDLISTVIEWSTYLE = 0x1036;
    const int LVM_SETITEMA = 0x1006;
    const int LVM_SETITEMW = 0x104C;

    /// <summary>
    /// The user or group picked in a closed AdSearchForm, as the SID the grids store; null when
    /// no row could be read.
    /// </summary>
    private string GruppoScelto(AdSearchForm form)
    {
        string sid = form.ReturnName;
        // A name the dialog knows but the console's lookup does not (a refreshed directory list)
        // is recorded, so the grid shows the name instead of the SID.
        if (!string.IsNullOrEmpty(sid) && !string.IsNullOrEmpty(form.ReturnDisplayName) && !sidLookup.ContainsKey(sid))
        {
            sidLookup[sid] = form.ReturnDisplayName;
            if (!nameToSidLookup.ContainsKey(form.ReturnDisplayName)) nameToSidLookup[form.ReturnDisplayName] = sid;
        }
        return sid;
    }

    /// <summary>
    /// Links the user/group columns (ColonneUtenteOGruppo) of each grid to the name-to-SID
    /// translation, so a name typed in such a cell is stored as its SID; the SID-to-name display
    /// is the CellFormatting handler the constructor attaches.
    /// </summary>
    private void CollegaColonneUtenteOGruppo(DataGridView[] grids)
    {
        foreach (DataGridView grid in grids)
        {
            if (grid == null) continue;
            bool linked = false;
            foreach (DataGridViewColumn column in grid.Columns)
            {
                if (!ColonneUtenteOGruppo.Contains(column.Name)) continue;
                column.ToolTipText = "User or group: type a name or pick one with the button";
                linked = true;
            }
            if (!linked) continue;
            // Removing first keeps a single subscription if this runs twice.
            grid.CellParsing -= dataGridView_CellParsing;
            grid.CellParsing += dataGridView_CellParsing;
        }
    }

    #region Updates (About tab)

    // Where the console keeps the administrator's update choices: HKCU\Software\<product>\Console.
    private const string UpdatesAutoValue = "CheckUpdatesAutomatically";
    private const string UpdatesSkipValue = "SkipUpdateVersion";

    private string updatesVersion_ = "";
    private UpdateCheckResult lastUpdateCheck_ = null;

    /// <summary>
    /// Wires the update controls of the About tab for the running version: the button checks now,
    /// the check box (remembered per administrator) checks at every start, and the status link
    /// opens the download notice when a newer version is published.
    /// </summary>
    private void SetupUpdatesUi(string version)
    {
        updatesVersion_ = version;
        linkLabelUpdateStatus.Text = "";
        linkLabelUpdateStatus.LinkArea = new LinkArea(0, 0);

        buttonCheckUpdates.Click -= buttonCheckUpdates_Click;
        buttonCheckUpdates.Click += buttonCheckUpdates_Click;
        linkLabelUpdateStatus.LinkClicked -= linkLabelUpdateStatus_LinkClicked;
        linkLabelUpdateStatus.LinkClicked += linkLabelUpdateStatus_LinkClicked;

        checkBoxUpdateAutomatically.CheckedChanged -= checkBoxUpdateAutomatically_CheckedChanged;
        checkBoxUpdateAutomatically.Checked = ReadUpdatesSetting(UpdatesAutoValue) == "1";
        checkBoxUpdateAutomatically.CheckedChanged += checkBoxUpdateAutomatically_CheckedChanged;

        if (!checkBoxUpdateAutomatically.Checked) return;
        // At start the window has no handle yet, and the answer comes back through it: the check
        // starts once the window exists.
        if (IsHandleCreated) CheckForUpdates(false);
        else
        {
            HandleCreated -= checkForUpdatesWhenWindowIsReady;
            HandleCreated += checkForUpdatesWhenWindowIsReady;
        }
    }

    private void checkForUpdatesWhenWindowIsReady(object sender, EventArgs e)
    {
        HandleCreated -= checkForUpdatesWhenWindowIsReady;
        CheckForUpdates(false);
    }

    private void buttonCheckUpdates_Click(object sender, EventArgs e)
    {
        CheckForUpdates(true);
    }

    private void checkBoxUpdateAutomatically_CheckedChanged(object sender, EventArgs e)
    {
        WriteUpdatesSetting(UpdatesAutoValue, checkBoxUpdateAutomatically.Checked ? "1" : "0");
    }

    private void linkLabelUpdateStatus_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
        if (lastUpdateCheck_ != null && lastUpdateCheck_.Status == UpdateCheckStatus.UpdateAvailable)
            ShowUpdateAvailable(lastUpdateCheck_);
    }

    /// <summary>
    /// Reads the published version on a worker thread and shows the answer in the status link.
    /// A check the administrator asked for always opens the notice of a newer version; an
    /// automatic one stays quiet about a version the administrator chose to skip.
    /// </summary>
    private void CheckForUpdates(bool askedByUser)
    {
        buttonCheckUpdates.Enabled = false;
        linkLabelUpdateStatus.LinkArea = new LinkArea(0, 0);
        linkLabelUpdateStatus.Text = "Checking for updates...";
        string version = updatesVersion_;

        Task.Run(() => UpdateChecker.Check(version)).ContinueWith(t =>
        {
            try
            {
                if (IsDisposed || !IsHandleCreated) return;
                BeginInvoke(new Action(() => ShowUpdateResult(t.Result, askedByUser)));
            }
            catch (Exception ex)
            {
                LogWriter.LogWrite(LogType.Warning, "Update check: " + ex.Message);
            }
        });
    }

    private void ShowUpdateResult(UpdateCheckResult result, bool askedByUser)
    {
        lastUpdateCheck_ = result;
        buttonCheckUpdates.Enabled = true;
        linkLabelUpdateStatus.Text = result.Message ?? "";
        LogWriter.LogWrite("Update check: " + result.Status + " - " + result.Message);

        if (result.Status != UpdateCheckStatus.UpdateAvailable)
        {
            linkLabelUpdateStatus.LinkArea = new LinkArea(0, 0);
            return;
        }

        linkLabelUpdateStatus.LinkArea = new LinkArea(0, linkLabelUpdateStatus.Text.Length);
        if (askedByUser || ReadUpdatesSetting(UpdatesSkipValue) != result.LatestVersion)
            ShowUpdateAvailable(result);
    }

    private void ShowUpdateAvailable(UpdateCheckResult result)
    {
        using (UpdateAvailableDialog dialog = new UpdateAvailableDialog(result))
        {
            dialog.ShowDialog(this);
            if (dialog.SkipThisVersion)
                WriteUpdatesSetting(UpdatesSkipValue, result.LatestVersion);
        }
    }

    private string ReadUpdatesSetting(string name)
    {
        try
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\" + productName + "\\Console"))
            {
                object value = key == null ? null : key.GetValue(name);
                return value == null ? "" : value.ToString();
            }
        }
        catch (Exception ex)
        {
            LogWriter.LogWrite(LogType.Warning, "Update settings not readable: " + ex.Message);
            return "";
        }
    }

    private void WriteUpdatesSetting(string name, string value)
    {
        try
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\" + productName + "\\Console"))
            {
                key.SetValue(name, value ?? "");
            }
        }
        catch (Exception ex)
        {
            LogWriter.LogWrite(LogType.Warning, "Update settings not saved: " + ex.Message);
        }
    }

    #endregion
}
