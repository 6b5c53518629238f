/*
 * Loads the Script and Files entries of the selected configuration from the settings XML into
 * their grids, and adds new rows to those grids while skipping duplicate names. It opens or copies
 * the registry or script file behind a selected row. It also rebuilds the configurations panel
 * from group boxes taken from another form, runs a timed four-part server sync, and clears
 * selection checkboxes across every grid. The loaders, editor and download paths share configDir,
 * settingsFileName and configPathDirectory, and read the configuration id from
 * comboBoxConfiguration. When the combo selection changes, SelectionChangeCommitted first restores
 * the old id, asks about unsaved changes and only then calls SelectedIndexChanged, which rebuilds
 * the menu tree and calls ReadXmlFile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Principal;
using System.Xml.Linq;
using System.Configuration;
using System.Diagnostics;
using System.Windows.Forms;
using System.Net.NetworkInformation;
using Microsoft.Win32;

public partial class FormConsole{
    /// <summary>
    /// Reads the settings file, finds the Settings element whose containerId matches the selected
    /// configuration, and adds one row to dataGridViewScript for each Script element with a
    /// non-empty File. Any exception is logged, and the grid keeps whatever rows were added before
    /// the failure.
    /// </summary>
    private void loadScriptFile() {
        try {
            string filePath = Path.Combine(configDir, settingsFileName);

            // A missing or zero-length file returns before the grid is cleared, so the rows of the
            // previously shown configuration remain visible.
            if (!File.Exists(filePath) || new FileInfo(filePath).Length == 0)
                return;

            // "0" is the fallback id used in the containerId lookup when nothing is selected.
            string selectedConfigurationId = "0";
            if (comboBoxConfiguration.SelectedIndex != -1 && comboBoxConfiguration.SelectedValue != null) {
                // SelectedValue can be a whole DataRowView rather than a scalar; in that case the
                // id is read from its ConfigurationId column.
                if (comboBoxConfiguration.SelectedValue is DataRowView drv)
                    selectedConfigurationId = drv["ConfigurationId"].ToString();
                else
                    selectedConfigurationId = comboBoxConfiguration.SelectedValue.ToString();
            }
            // A ToString that yields a type name such as "System.Data.DataRowView" would never
            // match a containerId, so it is replaced by "0".
            if (string.IsNullOrEmpty(selectedConfigurationId) || selectedConfigurationId.Contains("DataRowView"))
                selectedConfigurationId = "0";

            string xmlContent = File.ReadAllText(filePath);
            XmlDocument xmlDoc = new XmlDocument();
            // LoadXml throws on malformed content. Because the grid is cleared only after this
            // point, the catch below leaves the old rows in place.
            xmlDoc.LoadXml(xmlContent);

            // reset DataGridView
            dataGridViewScript.DataSource = null;
            // DataSource is set to null first because WinForms does not allow the Rows collection
            // of a data-bound grid to be cleared or added to.
            dataGridViewScript.Rows.Clear();

            // Matches only Settings elements that are direct children of the root; with id "3" the
            // path is Settings[@containerId='3']. If no element matches, settingsNode and nodes
            // are null and the grid stays empty.
            XmlNode settingsNode = xmlDoc.DocumentElement?.SelectSingleNode($"Settings[@containerId='{selectedConfigurationId}']");
            // ".//Script" matches Script elements at any depth below that Settings element, not
            // only its direct children.
            XmlNodeList nodes = settingsNode?.SelectNodes(".//Script");
            if (nodes != null) {
                foreach (XmlNode node in nodes) {
                    // node["File"] is the first child element named File; a missing element
                    // becomes "" and the entry is skipped.
                    string file = node["File"]?.InnerText.Trim() ?? "";
                    if (string.IsNullOrEmpty(file))
                        continue;

                    string group = node["Group"]?.InnerText.Trim() ?? "";
                    // A blank Group becomes the value from GetCurrentDomainCONSOLE followed by
                    // \Domain Users.
                    if (group == "")
                        group = GetCurrentDomainCONSOLE() + @"\Domain Users";

                    // Legge i valori dei flag solo per questa istanza
                    bool.TryParse(node["RunAsAdmin"]?.InnerText.Trim() ?? "false", out bool chkAdmin);
                    // bool.TryParse accepts "true" or "false" in any letter case; text such as "1"
                    // or "yes", or a missing element, leaves the flag false.
                    bool.TryParse(node["NotUserGroup"]?.InnerText.Trim() ?? "false", out bool chkNotUserGroup);
                    bool.TryParse(node["Enable"]?.InnerText.Trim() ?? "false", out bool chkEnable);
                    // The values passed to Rows.Add below are positional, so their order must
                    // match the grid's column order: row select, Enable, RunOnce, RunAsAdmin,
                    // file, an empty shortcut cell, group, NotUserGroup.
                    bool.TryParse(node["RunOnce"]?.InnerText.Trim() ?? "false", out bool chkRunOnce);

                    // add row to DataGridView

                    dataGridViewScript.Rows.Add(new object[] {
                        false,         // checkbox esterno di riga
                        chkEnable,     // Enable
                        chkRunOnce,    // RunOnce
                        chkAdmin,      // RunAsAdmin
                        file,          // columnScriptFile
                        "",            // shortcut column
                        group,          // columnScriptGroup
                        chkNotUserGroup     // NotUserGroup
                    });
                }
            }

            // 3. Scansione post-caricamento: inizializza le celle vuote della colonna Group singolarmente
            string domainUsers = GetCurrentDomainCONSOLE() + @"\Domain Users";
            // This pass puts the same default, computed once above, into any row whose Group cell
            // is null or only whitespace.
            foreach (DataGridViewRow row in dataGridViewScript.Rows) {
                if (row.Cells["columnScriptGroup"].Value == null || row.Cells["columnScriptGroup"].Value.ToString().Trim() == "") {
                    row.Cells["columnScriptGroup"].Value = domainUsers;
                }
            }
        } catch (Exception ex) {
            // Only the message is logged and no dialog is shown, so a read failure is visible to
            // the user only as an unchanged or partly filled grid.
            LogWriter.LogWrite(LogType.Error, " Read Script XML error: " + ex.Message);
        }
    }
    /// <summary>
    /// Uses the same file, id and Settings lookup as loadScriptFile, but fills dataGridViewFiles
    /// with two-cell rows: an unchecked select box and the file name taken from each Files element.
    /// </summary>
    private void loadFilesCfg() {
        try {
            string filePath = System.IO.Path.Combine(configDir, settingsFileName);

            // As in the script loader, an absent or empty file returns before the grid is cleared.
            if (!File.Exists(filePath) || new FileInfo(filePath).Length == 0)
                return;
            // Read selected configuration ID
            string selectedConfigurationId = "0";
            if (comboBoxConfiguration.SelectedIndex != -1 && comboBoxConfiguration.SelectedValue != null) {
                if (comboBoxConfiguration.SelectedValue is DataRowView drv)
                    selectedConfigurationId = drv["ConfigurationId"].ToString();
                else
                    selectedConfigurationId = comboBoxConfiguration.SelectedValue.ToString();
            }
            // Falls back to "0" when the id is empty or looks like a type name.
            if (string.IsNullOrEmpty(selectedConfigurationId) || selectedConfigurationId.Contains("DataRowView"))
                selectedConfigurationId ="0";
            // Load XML
            string xmlContent = File.ReadAllText(filePath);
            XmlDocument xmlDoc = new XmlDocument();
            // A parse failure jumps to the catch below before the grid is cleared.
            xmlDoc.LoadXml(xmlContent);

            // Clear DataGridView
            dataGridViewFiles.DataSource = null;
            // The grid is unbound first so that rows can be added by hand.
            dataGridViewFiles.Rows.Clear();

            // If no Settings element carries this containerId, nodes stays null and the grid is
            // left empty.
            XmlNode settingsNode = xmlDoc.DocumentElement?.SelectSingleNode($"Settings[@containerId='{selectedConfigurationId}']");
            // Matches Files elements at any depth under the chosen Settings element.
            XmlNodeList nodes = settingsNode?.SelectNodes(".//Files");
            if (nodes != null) {
                foreach (XmlNode node in nodes) {
                    string file = node["File"]?.InnerText.Trim() ?? "";
                    if (!string.IsNullOrEmpty(file)) {
                        // The two values must match the grid's first two columns: select, then
                        // file name.
                        dataGridViewFiles.Rows.Add(new object[] { false, file });
                    }
                }
            }

        } catch (Exception ex) {
            LogWriter.LogWrite(LogType.Error," Read Files XML error: " + ex.Message);
        }
    }

    /// <summary>
    /// Adds a file row unless the grid already holds that name. The comparison ignores case, so
    /// "Setup.INI" and "setup.ini" count as the same file. The row exists only in the grid and is
    /// not written to the XML here.
    /// </summary>
    private void AggiungiNuovoFileAllaGrigliaFiles(string finalFileName) {
        try {
            if (string.IsNullOrEmpty(finalFileName)) return;

            // Verifica che il file non sia già presente nella griglia per evitare duplicati
            foreach (DataGridViewRow row in dataGridViewFiles.Rows) {
                // The placeholder new row at the bottom of an editable grid has no data and is
                // skipped.
                if (row.IsNewRow) continue;
                // When the named cell's value is null, the second cell is read instead, which is
                // where loadFilesCfg and this method put the file name.
                string rowFileName = row.Cells["columnFilesFile"]?.Value?.ToString();
                if (rowFileName == null) rowFileName = row.Cells[1].Value?.ToString();
                // Returns at the first match, without adding a row or logging.
                if (string.Equals(rowFileName, finalFileName, StringComparison.OrdinalIgnoreCase)) return;
            }

            // Aggiungi la riga fisicamente in memoria alla griglia con i valori predefiniti 
            // (Select=false, nome file)
            dataGridViewFiles.Rows.Add(new object[] { false, finalFileName });
            // Logged at default level so that additions made at runtime can be traced.
            LogWriter.LogWrite("FilesAdd UI: Added new row at runtime for " + finalFileName);

        } catch (Exception ex) {
            LogWriter.LogWrite(LogType.Error, "Error adding new file row to grid: " + ex.ToString());
        }
    }
    private void buttonRegEdit_Click(object sender, EventArgs e) {
        // Registry files are resolved under the Registry subfolder, and labelStatusReg is the
        // label flagged after editing.
        ApriEditorFileSottoControllo(dataGridViewReg, "columnRegFile", "Registry", labelStatusReg);
    }

    private void buttonScriptEdit_Click(object sender, EventArgs e) {
        // Script files are resolved under the Script subfolder, and labelStatusScript is the label
        // flagged after editing.
        ApriEditorFileSottoControllo(dataGridViewScript, "columnScriptFile", "Script",labelStatusScript);
    }
    /// <summary>
    /// Builds baseDirectory\subFolder\fileName from the current row and opens that file with the
    /// shell "edit" verb, waiting for the editor to exit. If the verb raises a Win32Exception,
    /// Notepad is used instead. Only when an editor was reached does the finally block pass
    /// labelErrGrid to datagridChanges.
    /// </summary>
    private void ApriEditorFileSottoControllo(DataGridView grid, string columnName, string subFolder, Label labelErrGrid) {
        // Declared outside the try so the Win32Exception handler can reuse the path; it stays
        // empty if the failure happened before the path was built.
        string fullPath = string.Empty;
        // Gates the finally block, so validation failures and unexpected errors never flag the
        // grid as changed.
        bool editorClosed = false;
        try {
            // Covers both the case where no row is current and the case where the empty
            // placeholder row is current.
            if (grid.CurrentRow == null || grid.CurrentRow.IsNewRow) {
                MessageBox.Show("Please select a row from the grid before clicking Edit.", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                return;
            }
            string fileName = getCellValue(grid.CurrentRow.Cells[columnName]);
            // An empty cell value ends the action without showing a message.
            if (string.IsNullOrEmpty(fileName)) return;

            // configPathDirectory is used unless it is null. An empty string is not null, so it is
            // still used.
            string baseDirectory = configPathDirectory ?? configDir;
            // For example, base C:\cfg with subfolder Script and file a.bat gives
            // C:\cfg\Script\a.bat.
            fullPath = System.IO.Path.Combine(baseDirectory, subFolder, fileName);

            // The file must already exist; this path only edits existing files and never creates
            // one.
            if (!System.IO.File.Exists(fullPath)) {
                MessageBox.Show($"The file '{fileName}' could not be found.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                return;
            }
            LogWriter.LogWrite($"{subFolder}Edit: Opening editor for {fileName}");
            // Launch standard native editor and wait for exit
            using (Process editorProcess = new Process()) {
                editorProcess.StartInfo.FileName = fullPath;
                editorProcess.StartInfo.UseShellExecute = true;
                // The "edit" verb runs the edit command registered for the file's type. A type
                // with no such command makes Start throw a Win32Exception, which leads to the
                // Notepad fallback below.
                editorProcess.StartInfo.Verb = "edit";
                // This blocks the UI thread until the editor exits, so the grid is marked changed
                // only after the user has finished editing. When the file is handed to an editor
                // that is already running, no process is returned and there is nothing to wait on.
                if (editorProcess.Start())
                    editorProcess.WaitForExit();
                editorClosed = true;
            }
            // Logged once an editor has either exited or been handed the file.
            LogWriter.LogWrite($"{subFolder}Edit: Editor closed and save completed for {fileName}");
        } catch (System.ComponentModel.Win32Exception ex) {
            // Windows native fallback if 'edit' verb is unsupported
            LogWriter.LogWrite(LogType.Warning, $"{subFolder}Edit 'edit' verb not supported, using Notepad fallback: {ex.Message}");
            // Nested try so that a failure to start Notepad is logged here and does not escape to
            // the finally block as an unhandled error.
            try {
                if (!string.IsNullOrEmpty(fullPath)) {
                    // The path is wrapped in quotes so that a path containing spaces reaches
                    // Notepad as a single argument.
                    using (Process fallbackProcess = System.Diagnostics.Process.Start("notepad.exe", "\"" + fullPath + "\"")) {
                        // Process.Start can return null; the wait is then skipped, but
                        // editorClosed is still set and the grid is still flagged.
                        fallbackProcess?.WaitForExit();
                        editorClosed = true;
                    }
                }
            } catch (Exception innerEx) {
                // editorClosed is false if Notepad itself could not be started, so the grid is not
                // flagged.
                LogWriter.LogWrite(LogType.Error, subFolder + "Edit fallback error: " + innerEx.ToString());
            }
        } catch (Exception ex) {
            // Any other exception leaves editorClosed false, so the grid is not marked as changed.
            LogWriter.LogWrite(LogType.Error, subFolder + "Edit error: " + ex.ToString());
        } finally {
            if (editorClosed) {
                // Runs after both the normal path and the Notepad path, once the editor has
                // finished.
                datagridChanges(labelErrGrid);
            }
        }
    }
    //*****************************************************     New Configuration Button
    private void RiempiGroupConfigurations() {
        // Fills groupBoxConfigurations with two group boxes borrowed from a new SystemStatusForm.
        // Each checkbox in them is replaced with a pair of gray labels that show its current state
        // as text, and the two boxes are laid out side by side. Any exception is logged and the
        // panel keeps whatever state it had reached.
        try {
            // The form is created only as a source of controls and is never shown; it is disposed
            // on both the early-exit path and the success path.
            SystemStatusForm ssf = new SystemStatusForm();

            // Accesso diretto ai GroupBox di un altro Form oggetto
            GroupBox groupAgent = ssf.groupBoxAgentType;
            GroupBox groupCPU = ssf.groupBox2;

            // Both boxes are needed for the layout below; if either is missing, the form is
            // disposed and the panel is left untouched.
            if (groupAgent == null || groupCPU == null) {
                LogWriter.LogWrite(LogType.Error, "Unable to retrieve groups from SystemStatus form. Check access modifiers.");
                ssf.Dispose();
                return;
            }
            // Reading Handle forces the native window of each box to be created before the box is
            // moved into another container.
            _ = groupAgent.Handle;
            _ = groupCPU.Handle;
            // SOSPENDIAMO IL LAYOUT: Impedisce al container di ricalcolare le dimensioni mentre modifichiamo
            groupBoxConfigurations.SuspendLayout();

            // Remove old controls from the target panel
            groupBoxConfigurations.Controls.Clear();

            // 1. Resetta dock a None per evitare che il framework intercetti la nuova posizione e misuri
            groupAgent.Dock = DockStyle.None;
            // Dock and Anchor are cleared so that explicit Left, Top, Width and Height values
            // below are not overridden by the old container's layout rules.
            groupCPU.Dock = DockStyle.None;
            groupAgent.Anchor = AnchorStyles.None;
            groupCPU.Anchor = AnchorStyles.None;
            // Sblocca le dimensioni fisse dei pannelli originali
            groupAgent.MinimumSize = new Size(0, 0);
            // A Size of 0,0 means no limit for MinimumSize and MaximumSize, so the widths and
            // heights assigned below are not clamped.
            groupAgent.MaximumSize = new Size(0, 0);

            groupCPU.MinimumSize = new Size(0, 0);
            groupCPU.MaximumSize = new Size(0,0);

            // 2. Sostituisce i checkbox con label a simboli
            List<Control> checksAgent = new List<Control>();
            // The checkboxes are collected into a separate list first because removing controls
            // from a Controls collection while enumerating it would change that collection
            // mid-loop.
            foreach (Control ctrl in groupAgent.Controls) { if (ctrl is CheckBox) checksAgent.Add(ctrl); }

            foreach (CheckBox chk in checksAgent) {
                // The symbol freezes the checkbox's state at this moment; later changes to the
                // source have no effect on it.
                string symbol = chk.Checked ? "☑" : "☐";
                // The symbol label sits at the checkbox's position, 2 px higher. The text label
                // sits 26 px to the right and 4 px lower, and is 10 px narrower than the checkbox.
                Label lblStatus = new Label {
                    Text = symbol,
                    Location = new Point(chk.Left, chk.Top - 2),
                    Size = new Size(24, 24),
                    Font = new Font("Segoe UI Symbol", 14),
                    ForeColor = Color.DarkGray,
                    BackColor = Color.Transparent,
                    UseCompatibleTextRendering = true,
                    Enabled = true
                };
                Label lblText = new Label {
                    Text = chk.Text,
                    Location = new Point(chk.Left + 26, chk.Top + 4),
                    Size = new Size(chk.Width - 10, chk.Height),
                    Font = chk.Font,
                    ForeColor = Color.DarkGray,
                    BackColor = Color.Transparent,
                    Enabled = true
                };
                // The checkbox is removed before it is disposed, so the group box no longer refers
                // to a disposed control.
                groupAgent.Controls.Remove(chk);
                groupAgent.Controls.Add(lblStatus);
                groupAgent.Controls.Add(lblText);
                chk.Dispose();
            }
            // Ancora e restringe i TextBox nel groupCPU
            foreach (Control ctrl in groupCPU.Controls) {
                if (ctrl is TextBox tb) {
                    tb.Anchor = AnchorStyles.Top | AnchorStyles.Left;
                    // Only widths above 180 are changed: a width of 200 becomes 150, while 170
                    // stays 170.
                    if (tb.Width > 180)
                        tb.Width = 150;
                }
            }


            List<Control> checksCPU = new List<Control>();
            // Same two-label replacement as for the agent group, again collected first so the
            // collection is not changed during enumeration.
            foreach (Control ctrl in groupCPU.Controls) { if (ctrl is CheckBox) checksCPU.Add(ctrl); }

            foreach (CheckBox chk in checksCPU) {
                string symbol = chk.Checked ? "☑" : "☐";
                Label lblStatus = new Label {
                    Text = symbol,
                    Location = new Point(chk.Left, chk.Top - 2),
                    Size = new Size(24, 24),
                    Font = new Font("Segoe UI Symbol", 14),
                    ForeColor = Color.DarkGray,
                    BackColor = Color.Transparent,
                    UseCompatibleTextRendering = true,
                    Enabled = true
                };
                Label lblText = new Label {
                    Text = chk.Text,
                    Location = new Point(chk.Left + 26, chk.Top + 4),
                    Size = new Size(chk.Width - 10, chk.Height),
                    Font = chk.Font,
                    ForeColor = Color.DarkGray,
                    BackColor = Color.Transparent,
                    Enabled = true
                };
                groupCPU.Controls.Remove(chk);
                groupCPU.Controls.Add(lblStatus);
                groupCPU.Controls.Add(lblText);
                chk.Dispose();
            }

            // 3. LAYOUT ORIZZONTALE
            int margin = 15; // Spazio dai bordi e tra i due gruppi

            // Il primo gruppo ha larghezza fissa di 150px, il secondo occupa lo spazio restante
            int colAgentW = 150;
            // The three margins are left edge, gap and right edge. With a container width of 500,
            // the CPU column is 500 − 150 − 45 = 305.
            int colCPUW = groupBoxConfigurations.Width - colAgentW - margin * 3;

            // Se lo spazio restante è troppo stretto, dividiamo a metà
            if (colCPUW < 100) {
                // With a width of 250, the CPU column would be 250 − 150 − 45 = 55, which is below
                // 100, so both columns become (250 − 45) / 2 = 102.
                colAgentW = (groupBoxConfigurations.Width - margin * 3) / 2;
                colCPUW = colAgentW;
            }

            // Posizionamento gruppo 1 (Agent Type)
            groupAgent.Top = 25;
            groupAgent.Left = margin;
            groupAgent.Width = colAgentW;
            // Both boxes start 25 px from the top and are 40 px shorter than the container.
            groupAgent.Height = groupBoxConfigurations.Height - 40;

            // Posizionamento gruppo 2 (CPU Architecture)
            groupCPU.Top = 25;
            // The CPU box begins one margin to the right of the agent box; with the default widths
            // that is 15 + 150 + 15 = 180.
            groupCPU.Left = groupAgent.Left + groupAgent.Width + margin;
            groupCPU.Width = colCPUW;
            groupCPU.Height = groupBoxConfigurations.Height - 40;

            // Aggiungiamo i gruppi nel container principale
            groupBoxConfigurations.Controls.Add(groupAgent);
            // Adding a control to a new parent removes it from its old parent's collection, so the
            // boxes are no longer children of ssf.
            groupBoxConfigurations.Controls.Add(groupCPU);
            // Called only after the boxes have been moved, so disposing the form does not dispose
            // the controls now shown in the panel.
            ssf.Dispose();

            // Confiniamo gli ancoraggi orizzontali
            groupAgent.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            // Anchors are set after positioning: the agent box keeps its width, and the CPU box
            // stretches horizontally with the container.
            groupCPU.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            // RE-ABILITA la cattura interattiva dei click sulle label popolate
            groupAgent.Enabled = true;
            groupCPU.Enabled = true;

            // RIPRENDENDO IL LAYOUT: Forza Windows a ristamparsi una sola volta pulito
            groupBoxConfigurations.ResumeLayout(true);
            // ResumeLayout(true) applies the pending layout, and the refreshes repaint the
            // container and both boxes right away.
            groupBoxConfigurations.Refresh();
            groupAgent.Refresh();
            groupCPU.Refresh();
        } catch (Exception exp) {
            // Only the message is logged; the panel may be left partly rebuilt.
            LogWriter.LogWrite(LogType.Error, $"Error loading configuration groups: {exp.Message}");
        }
    }
    /// <summary>
    /// Checks canSync, then runs four server sync calls on a pool thread and waits up to 15
    /// seconds. A refused sync, a timeout, any false result or any exception shows a connection
    /// error or is logged, and then closes the console through chiudiConsole.
    /// </summary>
    private void SyncConfigurations() {
        try {
            // 1. Verifica preliminare della possibilità di sincronizzare
            if (!canSync()) {
                MessageBox.Show("Connection error, retry later!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                // When canSync reports false, the console closes before any sync is attempted.
                this.chiudiConsole();
                return;
            }

            // Marks in the log the start of the timed sync, so a later timeout entry can be tied
            // to it.
            LogWriter.LogWrite("Starting full remote synchronization with 15s timeout...");

            // 2. Avvia la transazione asincrona per tutti e quattro i file XML su un thread secondario
            System.Threading.Tasks.Task<bool> syncTask = System.Threading.Tasks.Task.Run(() => {
                try {
                    // The four calls run one after another, each after the previous one has
                    // returned; every result is stored before they are combined, so a false from
                    // one does not stop the rest.
                    bool resContainer = this.syncContainerFileOnServer(serverIp);
                    bool resAgents = this.syncAgentsFileOnServer(serverIp);
                    bool resMenu = this.syncMenuFileOnServer(serverIp);
                    bool resSettings = this.syncSettingsFilesOnServer(serverIp);

                    // Restituisce successo (true) SOLO se tutte e quattro le chiamate hanno funzionato
                    return resContainer && resAgents && resMenu && resSettings;
                } catch (Exception ioEx) {
                    // An exception in any call ends the remaining calls and counts as failure.
                    LogWriter.LogWrite(LogType.Error, "Exception during asynchronous synchronization: " + ioEx.Message);
                    return false;
                }
            });

            // 3. Esegue l'attesa sul thread principale con il limite esatto di 15 secondi (15000 ms)
            bool completedWithinTime = syncTask.Wait(15000);

            // Wait(15000) blocks the calling thread for at most 15 seconds. On timeout the task is
            // not cancelled and keeps running in the background, and its later result is never
            // read.
            if (!completedWithinTime) {
                LogWriter.LogWrite(LogType.Error, "TIMEOUT: Global remote synchronization took more than 15 seconds.");
                MessageBox.Show("Connection error, retry later!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                this.chiudiConsole();
            } else {
                // La sincronizzazione è finita entro i tempi utili!
                // Verifica finalmente il risultato effettivo dell'operazione (true/false)
                bool overallSuccess = syncTask.Result;

                // False if any of the four calls returned false or the task caught an exception.
                if (!overallSuccess) {
                    LogWriter.LogWrite(LogType.Error, "FAILURE: One or more remote synchronization methods (Container/Agents/Menu/Settings) returned false.");
                    MessageBox.Show("Connection error, retry later!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                    this.chiudiConsole();
                } else {
                    // This is the only path that leaves the console open.
                    LogWriter.LogWrite("Synchronization of all files on the server completed successfully within the time limit.");
                }
            }
        } catch (Exception ex) {
            LogWriter.LogWrite(LogType.Error, "General error in SyncConfigurations: " + ex.Message);

            // When called from a non-UI thread, the close is posted to the form's thread with
            // BeginInvoke; otherwise it runs directly.
            if (this.InvokeRequired) {
                this.BeginInvoke(new Action(chiudiConsole));
            } else {
                this.chiudiConsole();
            }
        }
    }
//*************************************         RESTORE CHECKBOXES ****************************
    private void RipristinaSelezioniTutteLeGriglie(bool checkedValue = false) {
        // Sets every selection cell, header value and overlaid master checkbox in every grid on
        // the form to checkedValue, which is false by default. The listed column names are matched
        // ignoring case.
        try {
            // Definiamo le colonne di selezione che vogliamo azzerare
            HashSet<string> columnsToReset = new HashSet<string>(StringComparer.OrdinalIgnoreCase) {
            "ColumnPrtSelect", "ColumnMapSelect", "ODBCSelect",
            "ColumnDrvSetSelect", "ColumnDrvSubstSelect", "columnRegSelect",
            "columnScriptSelect", "ColumnFiletypeSelect"
            };

            // Troviamo tutte le griglie del form
            List<DataGridView> allGrids = TrovaTutteLeDataGridView(this);

            // Each grid has its own try and finally, so an error in one grid is logged and the
            // remaining grids are still processed.
            foreach (DataGridView dgv in allGrids) {
                try {
                    // Layout is suspended while the cells are changed and resumed in the finally
                    // block.
                    dgv.SuspendLayout();
                    // 1. Resetta Checkbox interne delle righe
                    foreach (DataGridViewRow row in dgv.Rows) {
                        // The placeholder new row is skipped so that no value is written into it.
                        if (row.IsNewRow) continue;

                        foreach (DataGridViewColumn col in dgv.Columns) {
                            // Only columns whose name is in the set are touched; other checkbox
                            // columns, such as Enable or RunOnce in the script grid, keep their
                            // values.
                            if (columnsToReset.Contains(col.Name)) {
                                // Forza fisicamente ogni cella interna al valore richiesto.
                                // Fondamentale per intercettare anche le vecchie righe aggiunte in memoria!
                                row.Cells[col.Index].Value = checkedValue;
                            }
                        }
                    }

                    // 2. Resetta Checkbox delle Colonne (Header)
                    foreach (DataGridViewColumn col in dgv.Columns) {
                        if (columnsToReset.Contains(col.Name)) {
                            // Both the header Tag and the header Value are set, so any code that
                            // reads either one sees the same state.
                            col.HeaderCell.Tag = checkedValue;
                            col.HeaderCell.Value = checkedValue;
                        }
                    }

                    // 3. Resetta Checkbox Master esterne sovrapposte alla griglia
                    foreach (Control ctrl in dgv.Controls) {
                        // Only checkboxes placed directly inside the grid's own Controls are
                        // reset, not those on surrounding containers.
                        if (ctrl is CheckBox chk) {
                            chk.Checked = checkedValue;
                        }
                    }
                } catch (Exception ex) {
                    LogWriter.LogWrite(LogType.Error,
                        $"Reset checkbox selector error inside single grid ({dgv.Name}): {ex.ToString()}");
                }
                finally {
                    // EndEdit commits a cell that is still in edit mode so the new values show;
                    // the finally block also makes sure layout resumes after an error.
                    dgv.EndEdit();
                    dgv.ResumeLayout(true);
                    dgv.Refresh();
                }
            }
        } catch (Exception ex) {
            LogWriter.LogWrite(LogType.Error, $"Reset checkbox selector error: {ex.ToString()}");
        }
    }

    // Funzione ricorsiva di supporto
    private List<DataGridView> TrovaTutteLeDataGridView(Control contenitorePadre) {
        // Walks the control tree depth first and returns grids in Controls order. It does not look
        // inside a DataGridView's own children, and returns an empty list for a null container or
        // after a logged error.
        List<DataGridView> lista = new List<DataGridView>();
        try {
            // A null container returns the empty list.
            if (contenitorePadre == null) return lista;

            foreach (Control c in contenitorePadre.Controls) {
                if (c is DataGridView dgv) {
                    lista.Add(dgv);
                } else if (c.HasChildren) {
                    // Only containers that have children are searched recursively.
                    lista.AddRange(TrovaTutteLeDataGridView(c));
                }
            }
        } catch (Exception ex) {
            LogWriter.LogWrite(LogType.Error, $"Error discovering DataGridView components: {ex.ToString()}");
        }
        return lista;
    }
    /// <summary>
    /// Copies the registry file of the selected row, found under the Registry subfolder, to a
    /// location chosen in a Save dialog, replacing any file already there.
    /// </summary>
    private void buttonRegDownload_Click(object sender, EventArgs e) {
        try {
            // Controllo se c'è una riga selezionata nella griglia del registro
            if (dataGridViewReg.CurrentRow == null || dataGridViewReg.CurrentRow.IsNewRow) {
                MessageBox.Show("Seleziona una riga dalla griglia prima di premere Download.", "Avviso", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                return;
            }

            string fileName = getCellValue(dataGridViewReg.CurrentRow.Cells["columnRegFile"]);
            // An empty file-name cell ends the action without a message.
            if (string.IsNullOrEmpty(fileName)) return;

            // Risoluzione percorso assoluto del file sorgente originale
            string baseDirectory = configPathDirectory ?? configDir;
            string sourcePath = System.IO.Path.Combine(baseDirectory, "Registry", fileName);

            // The source must exist before the dialog opens.
            if (!System.IO.File.Exists(sourcePath)) {
                MessageBox.Show($"Il file '{fileName}' non esiste fisicamente sul disco sorgente.", "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                return;
            }

            // Apertura della finestra di dialogo Salva con Nome
            using (SaveFileDialog sfd = new SaveFileDialog()) {
                sfd.FileName = fileName;
                sfd.Title = "Salva File di Registro con nome...";
                sfd.Filter = "File di registro (*.reg)|*.reg|Tutti i file (*.*)|*.*";
                // Estrapola l'estensione originale (es. .reg) per associarla di default
                string ext = System.IO.Path.GetExtension(fileName);
                if (!string.IsNullOrEmpty(ext)) {
                    sfd.DefaultExt = ext.Replace(".", "");
                }

                // Se l'utente preme "Salva" e conferma un percorso destinazione
                if (sfd.ShowDialog() == DialogResult.OK) {
                    LogWriter.LogWrite($"RegistryDownload: Starting file copy from {fileName} to {sfd.FileName}");

                    // Copia fisica del file dalla sorgente verso la destinazione scelta, sovrascrivendo se presente
                    System.IO.File.Copy(sourcePath, sfd.FileName, true);

                    LogWriter.LogWrite($"RegistryDownload: Download successfully completed for {fileName}");
                    MessageBox.Show("Download completed successfully!", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                }
            }
        } catch (Exception ex) {
            LogWriter.LogWrite(LogType.Error, "RegistryDownload error: " + ex.ToString());
            // Any failure from path resolution, the dialog or the copy is logged with its full
            // stack and reported in a dialog.
            MessageBox.Show("An error occurred while downloading the log file.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
        }
    }
    /// <summary>
    /// Works like the registry download, but reads from the Script subfolder, uses a filter list
    /// whose first entry is all files, and logs under ScriptDownload.
    /// </summary>
    private void buttonScriptDownload_Click(object sender, EventArgs e) {
        try {
            // Controllo se c'è una riga selezionata nella griglia degli script
            if (dataGridViewScript.CurrentRow == null || dataGridViewScript.CurrentRow.IsNewRow) {
                MessageBox.Show("Please select a row from the grid before clicking Download.", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                return;
            }

            string fileName = getCellValue(dataGridViewScript.CurrentRow.Cells["columnScriptFile"]);
            if (string.IsNullOrEmpty(fileName)) return;

            // Risoluzione percorso assoluto del file sorgente originale nella sottocartella Script
            string baseDirectory = configPathDirectory ?? configDir;
            // For example, base C:\cfg and file run.ps1 give C:\cfg\Script\run.ps1.
            string sourcePath = System.IO.Path.Combine(baseDirectory, "Script", fileName);

            if (!System.IO.File.Exists(sourcePath)) {
                MessageBox.Show($"The file '{fileName}' does not exist at the source location.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                return;
            }

            // Apertura della finestra di dialogo Salva con Nome
            using (SaveFileDialog sfd = new SaveFileDialog()) {
                sfd.FileName = fileName;
                sfd.Title = "Salva Script con nome...";
                sfd.Filter = "Tutti i file (*.*)|*.*|Script Batch (*.bat;*.cmd)|*.bat;*.cmd|Script PowerShell (*.ps1)|*.ps1|File di testo (*.txt)|*.txt";
                // Estrapola l'estensione originale per associarla di default
                string ext = System.IO.Path.GetExtension(fileName);
                if (!string.IsNullOrEmpty(ext)) {
                    // For a name with no extension the dialog keeps its default DefaultExt.
                    sfd.DefaultExt = ext.Replace(".", "");
                }

                // Se l'utente preme "Salva" e conferma un percorso destinazione
                if (sfd.ShowDialog() == DialogResult.OK) {
                    LogWriter.LogWrite($"ScriptDownload: Starting file copy from {fileName} to {sfd.FileName}");

                    // Copia fisica del file dalla sorgente verso la destinazione scelta, sovrascrivendo se presente
                    System.IO.File.Copy(sourcePath, sfd.FileName, true);

                    LogWriter.LogWrite($"ScriptDownload: Download successfully completed for {fileName}");
                    MessageBox.Show("Download completed successfully!", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                }
            }
        } catch (Exception ex) {
            LogWriter.LogWrite(LogType.Error, "ScriptDownload error: " + ex.ToString());
            MessageBox.Show("An error occurred while downloading the script.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
        }
    }
    /// <summary>
    /// Appends a script row unless a row with the same name, compared ignoring case, already
    /// exists. A new row starts enabled, which differs from loadScriptFile, where a missing Enable
    /// element gives false.
    /// </summary>
    private void AggiungiNuovoFileAllaGrigliaScript(string finalFileName) {
        try {
            if (string.IsNullOrEmpty(finalFileName)) return;

            // Verifica che il file non sia già presente nella griglia per evitare duplicati
            foreach (DataGridViewRow row in dataGridViewScript.Rows) {
                // The placeholder new row is skipped during the duplicate check.
                if (row.IsNewRow) continue;
                // Controlla il valore nella colonna dei nomi file (columnScriptFile)
                string rowFileName = row.Cells["columnScriptFile"]?.Value?.ToString();
                // Unlike the Files variant, there is no fallback to a cell index here; the name is
                // read only from columnScriptFile.
                if (string.Equals(rowFileName, finalFileName, StringComparison.OrdinalIgnoreCase)) return;
            }

            // Determina dinamicamente il valore del Gruppo predefinito (Dominio corrente + \Domain Users)
            string defaultGroup = GetCurrentDomainCONSOLE() + @"\Domain Users";

            // Aggiungi la riga fisicamente in memoria alla griglia con i valori predefiniti:
            // (Select=false, Enable=true, RunOnce=false, RunAsAdmin=false, File=finalFileName, Freccetta="", GroupUtenti=defaultGroup, NotUserGroup=false)
            dataGridViewScript.Rows.Add(new object[] { false, true, false, false, finalFileName, "", defaultGroup, false });

            // The row exists only in the grid until something saves it.
            LogWriter.LogWrite("ScriptAdd UI: Added new row at runtime for " + finalFileName);

        } catch (Exception ex) {
            LogWriter.LogWrite(LogType.Error, "Error adding new script row to grid: " + ex.ToString());
        }
    }
    /// <summary>
    /// Handles a selection made by the user. With no unsaved changes the new id is simply accepted.
    /// Otherwise the old id is put back and the user is asked whether to save; after either answer,
    /// the new id is selected and the views are rebuilt through SelectedIndexChanged.
    /// </summary>
    private void comboBoxConfiguration_SelectionChangeCommitted(object sender, EventArgs e) {
        try {
            // vecchioIdValido holds the last accepted id. It is seeded once from the Tag that
            // SelectedIndexChanged stores, or from the current value if the Tag is null.
            if (vecchioIdValido == null)
                vecchioIdValido = comboBoxConfiguration.Tag ?? comboBoxConfiguration.SelectedValue;

            // Nessuna modifica pendente: accetta direttamente la nuova selezione
            if (!CiSonoModificheNonSalvate()) {
                // Records the accepted id. Loading the views is left to SelectedIndexChanged,
                // which the selection change raises.
                vecchioIdValido = comboBoxConfiguration.SelectedValue;
                return;
            }

            object nuovoId = comboBoxConfiguration.SelectedValue;
            // Choosing the id that is already current does nothing.
            if (object.Equals(nuovoId, vecchioIdValido)) return;

            // Ripristina temporaneamente la selezione precedente finché l'utente non decide
            comboBoxConfiguration.SelectedValue = vecchioIdValido;

            // Restoring the old value above also raises SelectedIndexChanged, which returns at its
            // unsaved-changes check while that check still reports changes.
            DialogResult answer = MessageBox.Show("There are unsaved changes in the current configuration.\nDo you want to save the changes before switching?", "Unsaved Changes", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
            if (answer == DialogResult.Yes) {
                // Yes saves everything through ExecuteSaveAll and then clears the status; No only
                // clears the status, dropping the edits.
                ExecuteSaveAll(null);
                resetStatus(null);
                // Blocks the UI thread for 400 ms after saving and before switching.
                System.Threading.Thread.Sleep(400);
                vecchioIdValido = nuovoId;
                comboBoxConfiguration.SelectedValue = nuovoId;
                // Called directly after setting SelectedValue so the switch runs now that the
                // pending changes have been saved or discarded.
                comboBoxConfiguration_SelectedIndexChanged(sender, e);
            } else if (answer == DialogResult.No) {
                resetStatus(null);
                vecchioIdValido = nuovoId;
                comboBoxConfiguration.SelectedValue = nuovoId;
                comboBoxConfiguration_SelectedIndexChanged(sender, e);
            }
        } catch (Exception ex) {
            LogWriter.LogWrite(LogType.Error, "SelectionChangeCommitted error: " + ex.Message);
        }
    }
    /// <summary>
    /// Rebuilds the menu tree and reloads the XML views for the selected configuration. It is
    /// skipped when there is no selection or data source, when unsaved changes exist, or when the
    /// selection's name looks like a placeholder.
    /// </summary>
    private void comboBoxConfiguration_SelectedIndexChanged(object sender, EventArgs e) {
        if (comboBoxConfiguration.SelectedIndex == -1 || comboBoxConfiguration.DataSource == null) return;
        // While changes are pending, the views are not reloaded, so edits are not lost;
        // SelectionChangeCommitted takes care of the prompt.
        if (CiSonoModificheNonSalvate()) return;

        // Set only once change events have been switched off, so the finally block switches them
        // back on only in that case.
        bool eventsSuspended = false;
        try {
            // Legge il nome della configurazione selezionata
            string configurationName = "Default";
            // With a DataTable source the name is read by position; a row index past the end of
            // the table, or a deleted row, leaves the name "Default".
            if (comboBoxConfiguration.DataSource is DataTable table) {
                if (comboBoxConfiguration.SelectedIndex < table.Rows.Count) {
                    DataRow row = table.Rows[comboBoxConfiguration.SelectedIndex];
                    if (row.RowState != DataRowState.Deleted) {
                        configurationName = row["ConfigurationName"].ToString();
                    }
                }
            } else if (comboBoxConfiguration.SelectedItem is DataRowView drv) {
                configurationName = drv["ConfigurationName"].ToString();
            }

            // For example, "12" is rejected because it parses as an integer, and any text
            // containing DataRowView is rejected, so neither of these triggers a rebuild.
            if (string.IsNullOrEmpty(configurationName) || configurationName.Contains("System.Data.DataRowView") || configurationName.Contains("DataRowView") || int.TryParse(configurationName, out _)) {
                LogWriter.LogWrite("SelectedIndexChanged ignored: detected temporary object or numerical ID: " + configurationName);
                return;
            }

            // Both the Tag and vecchioIdValido record the accepted id, which
            // SelectionChangeCommitted uses as the value to restore.
            comboBoxConfiguration.Tag = comboBoxConfiguration.SelectedValue;
            vecchioIdValido = comboBoxConfiguration.SelectedValue;

            // GestisciEventiModifiche is called with false before the rebuild, and with true in
            // the finally block.
            GestisciEventiModifiche(this, false);
            eventsSuspended = true;

            LogWriter.LogWrite("Switching views to container: " + configurationName);

            // Ricostruisce il menu ad albero
            treeViewMenu.Nodes.Clear();
            // docNode is replaced by a new root named Menu whose Tag is a new AppModel; redrawMenu
            // runs before the root is added to the tree view.
            docNode = new TreeNode("Menu");
            AppModel rootModel = new AppModel("Start Menu");
            docNode.Tag = rootModel;
            redrawMenu();
            treeViewMenu.Nodes.Add(docNode);
            treeViewMenu.Refresh();
            treeViewMenu.ExpandAll();

            // ReadXmlFile loads the configuration's data after the menu has been reset, and
            // resetStatus then clears the status.
            ReadXmlFile();
            resetStatus(null);
        } catch (Exception ex) {
            LogWriter.LogWrite(LogType.Error, "SelectedIndexChanged total exception: " + ex.Message);
        } finally {
            if (eventsSuspended) {
                // Runs even after an exception, so change events are never left switched off.
                GestisciEventiModifiche(this, true);
            }
        }
    }
}
