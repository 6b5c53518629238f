/*
 * Validates and saves the console's settings, then pushes them to the server. saveSettings runs a
 * field check first, then walks the source tables in a fixed order and stops at the first table
 * that has an enabled row with a required cell empty; it shows a warning and switches to that tab.
 * Only after every table passes does it refresh the .BAK copy of the settings file and call
 * saveAllXml. It restarts the agent services only when a debug checkbox differs from the value
 * held in _debugLogon or _debugFullVerbose. syncAllOnServer is a separate step that reports the
 * server sync result on the label it is given.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;
using System.IO;
using System.Security.Cryptography;
using System.DirectoryServices;
using System.Security.Principal;

public partial class FormConsole : Form
{
    /// <summary>
    /// labelErrTab receives the general status and error messages. Per-table warnings go to that
    /// table's own status label instead.
    /// </summary>
    void saveSettings(Label labelErrTab)
    {
        // If this check fails, nothing is disabled, logged as saving, or written, so the method
        // returns with the form unchanged.
        if (!ConfigGridsAreValidForSave(labelErrTab))
        {
            LogWriter.LogWrite("Save settings: aborted before starting, invalid fields");
            return;
        }

        setStatus("Saving...", Color.OrangeRed, labelErrTab);
        LogWriter.LogWrite("Saving...");
        LogWriter.LogWrite("Check for empty items");

        // Controls are disabled before the table checks. Each early return below leaves that to
        // whatever code handles re-enabling.
        DisableControls(this);

        try
        {
            // TAB PRINTERS
            bool emptyValuePrinters = false;
            // The flag accumulates over all rows, so a table with several incomplete rows still
            // produces a single warning and a single tab switch.
            foreach (DataGridViewRow dgvr in dataGridViewPrinters.Rows)
            {
                // The grid's placeholder row for new input is skipped, so an empty new-row line
                // never blocks a save.
                if (dgvr.IsNewRow) continue;
                // Convert.ToBoolean returns false for a null cell value, so a row whose enable box
                // was never touched counts as disabled and is not checked.
                if (Convert.ToBoolean(dgvr.Cells["columnEnable"].Value))
                {
                    if (cellIsEmpty(dgvr.Cells["ColumnPrtGroup"])) emptyValuePrinters = true;
                    if (cellIsEmpty(dgvr.Cells["ColumnPrtPrinter"])) emptyValuePrinters = true;
                }
            }
            // The tables are checked in a fixed order. If both Printers and Scripts have gaps,
            // only Printers is reported, because the method returns here before later tables are
            // looked at.
            if (emptyValuePrinters == true)
            {
                msgGlobalWARN("There is an empty value, cannot save data", labelStatusPrinters);
                LogWriter.LogWrite(" Empty value detected in tab Printers");
                tabConsole.SelectedTab = tabConsole.TabPages["tabPrinters"];
                return;
            }

            // TAB MAPPING
            bool emptyValueMapping = false;
            // The drive mapping rows need a group and a drive letter. Any other columns may stay
            // empty.
            foreach (DataGridViewRow dgvr in dataGridViewMapping.Rows)
            {
                if (dgvr.IsNewRow) continue;
                if (Convert.ToBoolean(dgvr.Cells["columnEnable"].Value))
                {
                    if (cellIsEmpty(dgvr.Cells["ColumnMapGroup"])) emptyValueMapping = true;
                    if (cellIsEmpty(dgvr.Cells["ColumnMapLetter"])) emptyValueMapping = true;
                }
            }
            if (emptyValueMapping == true)
            {
                msgGlobalWARN("There is an empty value, cannot save data", labelStatusMapping);
                LogWriter.LogWrite(" Empty value detected in tab Mappimg");
                tabConsole.SelectedTab = tabConsole.TabPages["tabDrvMap"];
                return;
            }

            // TAB DRIVE SET
            bool emptyValueDrvSet = false;
            foreach (DataGridViewRow dgvr in dataGridViewDrvSet.Rows)
            {
                if (dgvr.IsNewRow) continue;
                if (Convert.ToBoolean(dgvr.Cells["columnEnable"].Value))
                {
                    if (cellIsEmpty(dgvr.Cells["ColumnDrvSetGroup"])) emptyValueDrvSet = true;
                    if (cellIsEmpty(dgvr.Cells["ColumnDrvSetLetter"])) emptyValueDrvSet = true;
                }
            }
            if (emptyValueDrvSet == true)
            {
                msgGlobalWARN("There is an empty value, cannot save data", labelStatusDrvSet);
                LogWriter.LogWrite(" Empty value detected in tab Drive Settings");
                tabConsole.SelectedTab = tabConsole.TabPages["tabDrvSet"];
                return;
            }


            // TAB DRVSUBST
            bool emptyValueDrvSubst = false;
            // Substitute rows need a path as well as a group and letter, so three cells are
            // checked here instead of two.
            foreach (DataGridViewRow dgvr in dataGridViewDrvSubst.Rows)
            {
                if (dgvr.IsNewRow) continue;
                if (Convert.ToBoolean(dgvr.Cells["columnEnable"].Value))
                {
                    if (cellIsEmpty(dgvr.Cells["ColumnDrvSubstGroup"])) emptyValueDrvSubst = true;
                    if (cellIsEmpty(dgvr.Cells["ColumnDrvSubstLetter"])) emptyValueDrvSubst = true;
                    if (cellIsEmpty(dgvr.Cells["ColumnDrvSubstPath"])) emptyValueDrvSubst = true;
                }
            }
            if (emptyValueDrvSubst == true)
            {
                msgGlobalWARN("There is an empty value, cannot save data", labelStatusDrvSubst);
                LogWriter.LogWrite(" Empty value detected in tab Substitute");
                tabConsole.SelectedTab = tabConsole.TabPages["tabDrvSubst"];
                return;
            }

            // TAB REG
            bool emptyValueReg = false;
            foreach (DataGridViewRow dgvr in dataGridViewReg.Rows)
            {
                if (dgvr.IsNewRow) continue;
                // A registry row is checked if it is enabled or if columnRegOnce is ticked. For
                // example, a row with enable off and once on and an empty group still blocks the
                // save. Only the group cell is required.
                if (Convert.ToBoolean(dgvr.Cells["columnEnable"].Value) || Convert.ToBoolean(dgvr.Cells["columnRegOnce"].Value))
                {
                    if (cellIsEmpty(dgvr.Cells["columnRegGroup"])) emptyValueReg = true;
                }
            }
            if (emptyValueReg == true)
            {
                msgGlobalWARN("There is an empty value, cannot save data", labelStatusReg);
                LogWriter.LogWrite(" Empty value detected in tab Registry");
                tabConsole.SelectedTab = tabConsole.TabPages["tabReg"];
                return;
            }


            // TAB SCRIPTS
            bool emptyValueScripts = false;
            foreach (DataGridViewRow dgvr in dataGridViewScript.Rows)
            {
                if (dgvr.IsNewRow) continue;
                // The same enable-or-once rule as the registry table applies here. Only the script
                // group is required.
                if (Convert.ToBoolean(dgvr.Cells["columnEnable"].Value) || Convert.ToBoolean(dgvr.Cells["columnScriptOnce"].Value))
                {
                    if (cellIsEmpty(dgvr.Cells["columnScriptGroup"])) emptyValueScripts = true;
                }
            }
            if (emptyValueScripts == true)
            {
                msgGlobalWARN("There is an empty value, cannot save data", labelStatusScript);
                LogWriter.LogWrite(" Empty value detected in tab Scripts");
                tabConsole.SelectedTab = tabConsole.TabPages["tabScripts"];
                return;
            }

            // TAB FILETYPES
            bool emptyValueFiletype = false;
            foreach (DataGridViewRow dgvr in dataGridViewFiletype.Rows)
            {
                if (dgvr.IsNewRow) continue;
                if (Convert.ToBoolean(dgvr.Cells["columnEnable"].Value))
                {
                    if (cellIsEmpty(dgvr.Cells["ColumnFiletypeGroup"]))       emptyValueFiletype = true;
                    if (cellIsEmpty(dgvr.Cells["ColumnFiletypeExtension"]))   emptyValueFiletype = true;
                    if (cellIsEmpty(dgvr.Cells["ColumnFiletypeApplication"])) emptyValueFiletype = true;
                }
            }
            if (emptyValueFiletype == true)
            {
                msgGlobalWARN("There is an empty value, cannot save data", labelStatusFiletype);
                LogWriter.LogWrite(" Empty value detected in tab File Type");
                tabConsole.SelectedTab = tabConsole.TabPages["tabFiletype"];
                return;
            }

            // TAB FILES
            bool emptyValueFiles = false;
            foreach (DataGridViewRow dgvr in dataGridViewFiles.Rows)
            {
                if (dgvr.IsNewRow) continue;
                if (Convert.ToBoolean(dgvr.Cells["columnEnable"].Value))
                {
                    // File rows need only a filename. No group column is checked for this table.
                    if (cellIsEmpty(dgvr.Cells["columnRegFilesFilename"])) emptyValueFiles = true;
                }
            }
            if (emptyValueFiles == true)
            {
                msgGlobalWARN("There is an empty value, cannot save data", labelStatusFiles);
                LogWriter.LogWrite(" Empty value detected in tab Files");
                tabConsole.SelectedTab = tabConsole.TabPages["tabFiles"];
                return;
            }

            // TAB ODBC
            bool emptyValueODBC = false;
            foreach (DataGridViewRow dgvr in dataGridViewODBC.Rows)
            {
                if (dgvr.IsNewRow) continue;
                if (Convert.ToBoolean(dgvr.Cells["columnEnable"].Value))
                {
                    // An enabled ODBC row must have both a DSN and a driver.
                    if (cellIsEmpty(dgvr.Cells["dataGridViewColDSN"]))    emptyValueODBC = true;
                    if (cellIsEmpty(dgvr.Cells["dataGridViewColDriver"])) emptyValueODBC = true;
                }
            }
            if (emptyValueODBC == true)
            {
                msgGlobalWARN("There is an empty value, cannot save data", labelStatusODBC);
                LogWriter.LogWrite(" Empty value detected in tab ODBC");
                tabConsole.SelectedTab = tabConsole.TabPages["tabODBC"];
                return;
            }
        }
        catch (Exception ex)
        {
            // This also catches lookups of a column name a grid does not have, because
            // DataGridView throws when Cells is indexed by an unknown name. In that case the save
            // stops before any file is touched.
            msgGlobalERR("Save error!", labelErrTab);
            LogWriter.LogWrite(LogType.Error, " Error checking empty textbox: " + ex.Message);
            return;
        }
        // From here on, every enabled row in every table has its required cells filled.
        LogWriter.LogWrite(" Finish check empty values");

        // BACKUP
        string path = Path.Combine(configDir, settingsFileName);
        // The backup sits beside the settings file, with .BAK appended to the full file name.
        string bakPath = path + ".BAK";
        // If the old backup cannot be deleted, the failure is logged and shown but the save
        // continues, because the copy below overwrites the backup anyway.
        if (File.Exists(bakPath)) { try { File.Delete(bakPath); } catch (Exception ex) { LogWriter.LogWrite(LogType.Error, "unable to delete BAK settings file: " + ex.Message); setStatus("Unable to delete BAK settings file: " + ex.Message, Color.DarkRed, labelErrTab); } }
        // If the backup copy fails, the method returns before saveAllXml, so the current settings
        // file is never overwritten unless a copy of it exists. When there is no settings file
        // yet, nothing is copied and the save goes ahead.
        if (File.Exists(path)) { try { File.Copy(path, bakPath, true); LogWriter.LogWrite("Safe multi-container backup created successfully (.BAK)."); } catch (Exception ex) { LogWriter.LogWrite(LogType.Error, "unable to create backup of settings file: " + ex.Message); setStatus("Unable to backup settings file: " + ex.Message, Color.DarkRed, labelErrTab); return; } }

        // SAVE XML
        saveAllXml(labelErrTab);


        // Services are restarted only when a debug option changed since the stored values were
        // last set. A save that changes nothing else but these checkboxes still writes the XML
        // first, and only then restarts.
        if ((_debugLogon != checkBoxDebugLogon.Checked) || (_debugFullVerbose != checkBoxDebugFullVerb.Checked))
        {
            ProfilerServicesSetup profilerServicesSetup = new ProfilerServicesSetup(installDir);
            // Services are stopped, and after a short pause started again, through a separate
            // ProfilerServicesSetup built for the same installDir.
            profilerServicesSetup.StopAllMessageBoxResult(false);
            Thread.Sleep(100);
            ProfilerServicesSetup profilerServicesSetup2 = new ProfilerServicesSetup(installDir);
            profilerServicesSetup2.StartAllMessageBoxResult(false, false);

            // The stored flags are updated only after the restart, so the next save compares
            // against the options now in effect and does not restart again for the same state.
            if (_debugLogon != checkBoxDebugLogon.Checked)
            {
                _debugLogon = checkBoxDebugLogon.Checked;
            }
            if (_debugFullVerbose != checkBoxDebugFullVerb.Checked)
            {
                _debugFullVerbose = checkBoxDebugFullVerb.Checked;
            }
        }
    }
    /// <summary>
    /// Reports the outcome only through labelErrTab and the status calls. Every path, including an
    /// exception, hides that label, and no exception escapes to the caller.
    /// </summary>
    public void syncAllOnServer(Label labelErrTab)
    {
        try
        {

            // When canSync is false, syncAllFilesOnServer is never called, and the message differs
            // only slightly from the failed-sync message below.
            if (canSync() == true)
            {
                bool results = syncAllFilesOnServer(serverIp) && syncIconsOnServer(serverIp);

                if (results == true)
                {
                    setStatus("Saved", Color.Green, labelErrTab);
                    if (labelErrTab != null) { labelErrTab.Visible = false; }
                    // On success the status is set to green, the label is hidden, and msgGlobalOK
                    // is then called with that same label.
                    msgGlobalOK("Saved", labelErrTab);
                }
                else
                {
                    setStatus("Sync failed (Server not reachable)", Color.DarkRed, labelErrTab);
                    if (labelErrTab != null) { labelErrTab.Visible = false; }
                }

            }
            else
            {
                setStatus("Sync failed (Server is not reachable)", Color.DarkRed, labelErrTab);
                if (labelErrTab != null) { labelErrTab.Visible = false; }
            }
        }
        catch (Exception ex)
        {
            // The exception text is appended to the status message, so network or file errors
            // raised during the sync reach the user directly.
            setStatus("Sync failed: " + ex.Message, Color.DarkRed, labelErrTab);
            if (labelErrTab != null) { labelErrTab.Visible = false; }
        }
    }
}
