/*
 * Loads the script and file lists for the configuration chosen in comboBoxConfiguration from the
 * settings XML, opens or downloads the registry and script files that grid rows point to, and
 * moves a read-only copy of the status groups into groupBoxConfigurations. It also pushes
 * configuration files to the server with a bounded wait and clears selection check boxes in every
 * grid on the form. The load methods and the combo handlers share the selected configuration id,
 * and vecchioIdValido holds the last accepted one. When the user switches configuration,
 * SelectionChangeCommitted first saves or discards pending changes. Only then does
 * SelectedIndexChanged reload the data, with change-tracking events turned off while it runs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;

public partial class FormConsole : System.Windows.Forms.Form
{
    /// <summary>
    /// Fills dataGridViewScript from the Settings element whose containerId equals the selected
    /// configuration id, one row per Script element. Any exception is only logged, so the grid can
    /// be left cleared and partly filled.
    /// </summary>
    private void loadScriptFile()
    {
        try
        {
            string xmlPath = Path.Combine(configDir, settingsFileName);
            // A missing or zero-length settings file returns before the grid is cleared, so the
            // previous rows stay visible.
            if (!File.Exists(xmlPath) || new FileInfo(xmlPath).Length == 0) return;

            // Resolves the container id. "0" is used when nothing is selected. SelectedValue can
            // be a whole DataRowView rather than the value member, so the ConfigurationId column
            // is read from it in that case; otherwise its text is used, e.g. "3" gives the XPath
            // Settings[@containerId='3'].
            string targetContainerId = "0";
            if (comboBoxConfiguration.SelectedIndex != -1 && comboBoxConfiguration.SelectedValue != null)
            {
                DataRowView rowView = comboBoxConfiguration.SelectedValue as DataRowView;
                if (rowView != null)
                    targetContainerId = rowView["ConfigurationId"].ToString();
                else
                    targetContainerId = comboBoxConfiguration.SelectedValue.ToString();
            }
            // DataRowView.ToString yields its type name, so text holding "DataRowView" is not a
            // real id and falls back to "0", like an empty id.
            if (string.IsNullOrEmpty(targetContainerId) || targetContainerId.Contains("DataRowView"))
                targetContainerId = "0";

            string xmlContent = File.ReadAllText(xmlPath);
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xmlContent);

            // The DataSource is detached first because Rows.Clear throws on a data-bound grid.
            dataGridViewScript.DataSource = null;
            dataGridViewScript.Rows.Clear();

            // Only Settings elements that are direct children of the root element are matched. A
            // missing root or no matching container leaves scriptNodes null, and the grid stays
            // empty.
            XmlNode settingsNode = doc.DocumentElement?.SelectSingleNode($"Settings[@containerId='{targetContainerId}']");
            // ".//Script" matches Script elements at any depth under the chosen Settings element.
            XmlNodeList scriptNodes = settingsNode?.SelectNodes($".//Script");

            if (scriptNodes != null)
            {
                foreach (XmlNode scriptNode in scriptNodes)
                {
                    // Entries with a missing or blank File element are skipped entirely.
                    string filePath = scriptNode["File"]?.InnerText.Trim() ?? "";
                    if (string.IsNullOrEmpty(filePath)) continue;
                    
                    string groupName = scriptNode["Group"]?.InnerText.Trim() ?? "";
                    // A missing or blank Group defaults to the current domain followed by \Domain
                    // Users.
                    if (groupName == "") groupName = GetCurrentDomainCONSOLE() + "\\Domain Users";

                    bool runAsAdmin = false;
                    // bool.TryParse accepts only "true" or "false" in any letter case and sets the
                    // value to false on anything else, so "1" here reads as false.
                    bool.TryParse(scriptNode["RunAsAdmin"]?.InnerText.Trim() ?? "false", out runAsAdmin);
                    bool notUserGroup = false;
                    bool.TryParse(scriptNode["NotUserGroup"]?.InnerText.Trim() ?? "false", out notUserGroup);

                    bool enable = false;
                    bool.TryParse(scriptNode["Enable"]?.InnerText.Trim() ?? "false", out enable);

                    bool runOnce = false;
                    bool.TryParse(scriptNode["RunOnce"]?.InnerText.Trim() ?? "false", out runOnce);

                    // The values are positional and must follow the grid's column order: select,
                    // RunOnce, RunAsAdmin, File, an always-blank column, Group, NotUserGroup,
                    // Enable. The select flag always starts unchecked.
                    dataGridViewScript.Rows.Add(false, runOnce, runAsAdmin, filePath, "", groupName, notUserGroup, enable);
                }
            }

            // Normalizzazione di sicurezza a Runtime (Fallback)
            string defaultGroup = GetCurrentDomainCONSOLE() + "\\Domain Users";
            // This second pass over every grid row finds the group cell by column name and fills
            // any that is still null or blank with the same domain default.
            foreach (DataGridViewRow row in dataGridViewScript.Rows)
            {
                if (row.Cells["columnScriptGroup"].Value == null || row.Cells["columnScriptGroup"].Value.ToString().Trim() == "")
                {
                    row.Cells["columnScriptGroup"].Value = defaultGroup;
                }
            }
        }
        catch (Exception ex) { LogWriter.LogWrite(LogType.Error, $" Read Script XML error: {ex.Message}"); }
    }



    /// <summary>
    /// Fills dataGridViewFiles from the Files elements of the selected container. It uses the same
    /// id resolution, early return and clearing as loadScriptFile, and its columns are select, File
    /// and Enable.
    /// </summary>
    private void loadFilesCfg()
    {
        try
        {
            string xmlPath = Path.Combine(configDir, settingsFileName);
            // An empty or missing settings file leaves the current rows in place.
            if (!File.Exists(xmlPath) || new FileInfo(xmlPath).Length == 0) return;

            string targetContainerId = "0";
            if (comboBoxConfiguration.SelectedIndex != -1 && comboBoxConfiguration.SelectedValue != null)
            {
                DataRowView rowView = comboBoxConfiguration.SelectedValue as DataRowView;
                if (rowView != null)
                    targetContainerId = rowView["ConfigurationId"].ToString();
                else
                    targetContainerId = comboBoxConfiguration.SelectedValue.ToString();
            }
            // Any id carrying the DataRowView type name is replaced with "0", the same as in
            // loadScriptFile.
            if (string.IsNullOrEmpty(targetContainerId) || targetContainerId.Contains("DataRowView"))
                targetContainerId = "0";

            string xmlContent = File.ReadAllText(xmlPath);
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xmlContent);

            dataGridViewFiles.DataSource = null;
            dataGridViewFiles.Rows.Clear();

            // If no Settings element matches the id, fileNodes is null and the grid stays empty.
            XmlNode settingsNode = doc.DocumentElement?.SelectSingleNode($"Settings[@containerId='{targetContainerId}']");
            XmlNodeList fileNodes = settingsNode?.SelectNodes($".//Files");

            if (fileNodes != null)
            {
                foreach (XmlNode fileNode in fileNodes)
                {
                    string filePath = fileNode["File"]?.InnerText.Trim() ?? "";
                    if (string.IsNullOrEmpty(filePath)) continue;

                    // Enable is lowercased and compared by hand, so "TRUE" and "1" both enable the
                    // row while "yes" or a missing element give false. This differs from the
                    // bool.TryParse used for scripts.
                    string enableStr = fileNode["Enable"]?.InnerText?.Trim()?.ToLower() ?? "false";
                    bool enable = (enableStr == "true" || enableStr == "1");

                    // The select flag starts unchecked, and the file path goes into the second
                    // column.
                    dataGridViewFiles.Rows.Add(false, filePath, enable);
                }
            }
        }
        catch (Exception ex) { LogWriter.LogWrite(LogType.Error, $" Read Files XML error: {ex.Message}"); }
    }
    /// <summary>
    /// Adds a row for finalFileName unless a row with the same name already exists, ignoring letter
    /// case. A null or empty name adds nothing.
    /// </summary>
    private void AggiungiNuovoFileAllaGrigliaFiles(string finalFileName)
    {
        try
        {
            if (string.IsNullOrEmpty(finalFileName)) return;

            foreach (DataGridViewRow row in dataGridViewFiles.Rows)
            {
                // The placeholder row for user entry has no data and is skipped.
                if (row.IsNewRow) continue;
                
                // The file is looked up by column name. When that cell's value is null, the code
                // falls back to index 1, the file column in loadFilesCfg's order.
                string existingPath = row.Cells["columnRegFilesFilename"]?.Value?.ToString() 
                                      ?? row.Cells[1].Value?.ToString(); // Fallback posizionale se il valore per nome è vuoto
                
                // Comparison ignores case, so "A.reg" and "a.reg" count as the same entry.
                if (string.Equals(existingPath, finalFileName, StringComparison.OrdinalIgnoreCase))
                {
                    return; // Già presente in griglia
                }
            }

            // Nuova riga abilitata per default
            int newIndex = dataGridViewFiles.Rows.Add(false, finalFileName, false);
            // The row is added with Enable false and then switched on through the columnEnable
            // cell by name, so a new file always ends up enabled.
            dataGridViewFiles.Rows[newIndex].Cells["columnEnable"].Value = true;

            LogWriter.LogWrite($"FilesAdd UI: Added new row at runtime for {finalFileName}");
        }
        catch (Exception ex)
        {
            LogWriter.LogWrite(LogType.Error, $"Error adding new file row to grid: {ex.ToString()}");
        }
    }
    /// <summary>
    /// Edits the registry file of the current row: the column columnRegFile, under the Registry
    /// subfolder, with labelStatusReg as the change indicator.
    /// </summary>
    private void buttonRegEdit_Click(object sender, EventArgs e)
    {
        ApriEditorFileSottoControllo(dataGridViewReg, "columnRegFile", "Registry", labelStatusReg);
    }

    /// <summary>
    /// Same as the registry edit, but for scripts, using columnScriptFile, the Script subfolder and
    /// labelStatusScript.
    /// </summary>
    private void buttonScriptEdit_Click(object sender, EventArgs e)
    {
        ApriEditorFileSottoControllo(dataGridViewScript, "columnScriptFile", "Script", labelStatusScript);
    }

    /// <summary>
    /// Opens the file named in the current row and blocks until the editor process exits. The file
    /// path is base directory + subFolder + file name. It first tries the shell "edit" verb and
    /// falls back to Notepad when that verb fails. Only after an editor has closed does the finally
    /// block call datagridChanges on labelErrGrid, whether or not the file was actually changed.
    /// </summary>
    private void ApriEditorFileSottoControllo(DataGridView grid, string columnName, string subFolder, Label labelErrGrid)
    {
        string fullPath = string.Empty;
        bool salvataggioAvvenuto = false; 

        try
        {
            // Both a missing current row and the new-entry placeholder row show a warning and
            // stop.
            if (grid.CurrentRow == null || grid.CurrentRow.IsNewRow)
            {
                MessageBox.Show("Please select a row from the grid before clicking Edit.", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                return;
            }

            string fileName = getCellValue(grid.CurrentRow.Cells[columnName]);
            if (string.IsNullOrEmpty(fileName)) return;

            // configPathDirectory wins whenever it is not null; configDir is used only when it is
            // null. For example, a null configPathDirectory with subFolder "Script" and file
            // "a.bat" gives configDir\Script\a.bat.
            string baseDir = (configPathDirectory) ?? configDir;
            fullPath = System.IO.Path.Combine(baseDir, subFolder, fileName);

            if (!System.IO.File.Exists(fullPath))
            {
                MessageBox.Show($"The file '{fileName}' could not be found.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                return;
            }

            LogWriter.LogWrite($"{subFolder}Edit: Opening editor for {fileName}");

            // UseShellExecute with Verb "edit" hands the file to whatever program is registered to
            // edit that extension.
            using (Process editor = new System.Diagnostics.Process())
            {
                editor.StartInfo.FileName = fullPath;
                editor.StartInfo.UseShellExecute = true;
                editor.StartInfo.Verb = "edit";
                // WaitForExit blocks the UI thread until the editor closes, so the grid is marked
                // changed only after editing finishes. An editor already running takes the file
                // without a new process, and there is nothing to wait on.
                if (editor.Start())
                    editor.WaitForExit();
                
                salvataggioAvvenuto = true;
            }

            LogWriter.LogWrite($"{subFolder}Edit: Editor closed and save completed for {fileName}");
        }
        catch (System.ComponentModel.Win32Exception w32ex)
        {
            // A Win32Exception comes from Start when the shell cannot run the verb. fullPath is
            // already set at that point, so the Notepad fallback can open the same file.
            LogWriter.LogWrite(LogType.Warning, $"{subFolder}Edit 'edit' verb not supported, using Notepad fallback: {w32ex.Message}");
            try
            {
                if (!string.IsNullOrEmpty(fullPath))
                {
                    using (var p = System.Diagnostics.Process.Start("notepad.exe", $"\"{fullPath}\""))
                    {
                        // Process.Start can return null, which p?. tolerates. The save flag is set
                        // even then.
                        p?.WaitForExit();
                        salvataggioAvvenuto = true;
                    }
                }
            }
            catch (Exception ioex)
            {
                LogWriter.LogWrite(LogType.Error, $"{subFolder}Edit fallback error: {ioex.ToString()}");
            }
        }
        catch (Exception ex)
        {
            LogWriter.LogWrite(LogType.Error, $"{subFolder}Edit error: {ex.ToString()}");
        }
        finally
        {
            // This runs on every exit path, including the early returns, but the flag is true only
            // once an editor has closed.
            if (salvataggioAvvenuto)
            {
                datagridChanges(labelErrGrid);
            }
        }
    }
    /// <summary>
    /// Creates a SystemStatusForm that is never shown, takes its groupBoxAgentType and groupBox2,
    /// and turns every CheckBox in them into two gray labels. The checked state is therefore shown
    /// but cannot be changed. The two groups are then re-parented into groupBoxConfigurations side
    /// by side. Adding a control to a new parent removes it from the old one.
    /// </summary>
    private void RiempiGroupConfigurations()
    {
        SystemStatusForm ss = null;
        try
        {
            ss = new SystemStatusForm();
            GroupBox agentGroup = ss.groupBoxAgentType;
            GroupBox containerGroup = ss.groupBox2;

            if (agentGroup == null || containerGroup == null)
            {
                LogWriter.LogWrite(LogType.Error, "Unable to retrieve groups from SystemStatus form. Check access modifiers.");
                return;
            }

            // Reading Handle forces each group box's native window to be created before the boxes
            // are moved.
            _ = agentGroup.Handle;
            _ = containerGroup.Handle;

            groupBoxConfigurations.SuspendLayout();
            // Clearing first keeps repeated calls from stacking groups. Cleared controls are
            // removed but not disposed.
            groupBoxConfigurations.Controls.Clear();

            // Docking and anchoring are turned off so that the explicit Top, Left, Width and
            // Height set below apply without layout rules carried over from the old parent.
            agentGroup.Dock = DockStyle.None; 
            containerGroup.Dock = DockStyle.None; 
            
            agentGroup.Anchor = AnchorStyles.None;
            containerGroup.Anchor = AnchorStyles.None;

            // A size of 0,0 means no limit for both MinimumSize and MaximumSize, so the new
            // dimensions are never clamped.
            agentGroup.MinimumSize = new Size(0, 0);
            agentGroup.MaximumSize = new Size(0, 0);
            containerGroup.MinimumSize = new Size(0, 0);
            containerGroup.MaximumSize = new Size(0, 0);

            // The check boxes are collected first, because removing them from Controls while
            // enumerating it would throw.
            List<Control> ctrlToRemoveAgent = new List<Control>();
            foreach (Control c in agentGroup.Controls)
            {
                if (c is CheckBox) ctrlToRemoveAgent.Add(c);
            }
            foreach (CheckBox chk in ctrlToRemoveAgent)
            {
                // The symbol freezes the box's checked state at the moment of copying; later
                // changes on the source form are not reflected.
                string stateSymbol = chk.Checked ? "☑" : "☐";
                // The symbol sits 2px above the box's top, and the text label goes 26px to the
                // right and 4px lower. Together they take the box's old place.
                Label symbolLbl = new Label()
                {
                    Text = stateSymbol,
                    Location = new Point(chk.Left, chk.Top - 2),
                    Size = new Size(24, 24),
                    Font = new Font("Segoe UI Symbol", 14, FontStyle.Regular),
                    ForeColor = Color.DarkGray,
                    BackColor = Color.Transparent,
                    UseCompatibleTextRendering = true,
                    Enabled = true
                };

                Label textLbl = new Label()
                {
                    Text = chk.Text,
                    Location = new Point(chk.Left + 26, chk.Top + 4),
                    Size = new Size(chk.Width - 10, chk.Height),
                    Font = chk.Font,
                    ForeColor = Color.DarkGray,
                    BackColor = Color.Transparent,
                    Enabled = true
                };

                // The original box is removed and disposed once its two replacement labels are in
                // place.
                agentGroup.Controls.Remove(chk);
                agentGroup.Controls.Add(symbolLbl);
                agentGroup.Controls.Add(textLbl);
                chk.Dispose();
            }

            // Text boxes are pinned top-left so that resizing does not stretch them. Any box wider
            // than 180 is cut to 150, e.g. 200 becomes 150, while 170 is left as is.
            foreach (Control c in containerGroup.Controls)
            {
                TextBox tb = c as TextBox;
                if (tb != null)
                {
                    tb.Anchor = AnchorStyles.Top | AnchorStyles.Left;
                    if (tb.Width > 180) { tb.Width = 150; } 
                }
            }

            // The container group gets the same collect-then-replace treatment as the agent group.
            List<Control> ctrlToRemoveContainer = new List<Control>();
            foreach (Control c in containerGroup.Controls)
            {
                if (c is CheckBox) ctrlToRemoveContainer.Add(c);
            }
            foreach (CheckBox chk in ctrlToRemoveContainer)
            {
                string stateSymbol = chk.Checked ? "☑" : "☐";
                Label symbolLbl = new Label()
                {
                    Text = stateSymbol,
                    Location = new Point(chk.Left, chk.Top - 2),
                    Size = new Size(24, 24),
                    Font = new Font("Segoe UI Symbol", 14, FontStyle.Regular),
                    ForeColor = Color.DarkGray,
                    BackColor = Color.Transparent,
                    UseCompatibleTextRendering = true,
                    Enabled = true
                };

                Label textLbl = new Label()
                {
                    Text = chk.Text,
                    Location = new Point(chk.Left + 26, chk.Top + 4),
                    Size = new Size(chk.Width - 10, chk.Height),
                    Font = chk.Font,
                    ForeColor = Color.DarkGray,
                    BackColor = Color.Transparent,
                    Enabled = true
                };

                containerGroup.Controls.Remove(chk);
                containerGroup.Controls.Add(symbolLbl);
                containerGroup.Controls.Add(textLbl);
                chk.Dispose();
            }

            // The padding is counted three times: at the left edge, between the groups, and at the
            // right edge.
            int paddingLeft = 15; 

            int agentWidth = agentGroup.Width;
            // The container group takes whatever width is left. For example, a parent 800 wide
            // with an agent group 300 wide gives 800 - 300 - 45 = 455.
            int containerWidth = groupBoxConfigurations.Width - agentWidth - (paddingLeft * 3);

            // Below 100 the space is split evenly instead. For a parent 400 wide, 400 - 300 - 45 =
            // 55, so each group gets (400 - 45) / 2 = 177 using integer division.
            if (containerWidth < 100)
            {
                agentWidth = (groupBoxConfigurations.Width - (paddingLeft * 3)) / 2;
                containerWidth = agentWidth;
            }

            // Both groups start 25px from the parent's top and are 40px shorter than the parent.
            agentGroup.Top = 25;
            agentGroup.Left = paddingLeft;
            agentGroup.Width = agentWidth;
            agentGroup.Height = groupBoxConfigurations.Height - 40;

            containerGroup.Top = 25;
            // The container group starts right after the agent group, plus one padding gap.
            containerGroup.Left = agentGroup.Left + agentGroup.Width + paddingLeft;
            containerGroup.Width = containerWidth;
            containerGroup.Height = groupBoxConfigurations.Height - 40;

            groupBoxConfigurations.Controls.Add(agentGroup);
            groupBoxConfigurations.Controls.Add(containerGroup);

            // Sblocco proporzionale per i clic dell'utente e ridimensionamenti finestra
            agentGroup.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            // The anchors are set only after the groups are added and sized, so they act relative
            // to the new parent. The agent group stretches only vertically, while the container
            // group also takes up width changes.
            containerGroup.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

            agentGroup.Enabled = true;
            containerGroup.Enabled = true;

            // ResumeLayout(true) applies the layout deferred by SuspendLayout, and the Refresh
            // calls repaint the moved groups at once.
            groupBoxConfigurations.ResumeLayout(true);
            groupBoxConfigurations.Refresh();
            agentGroup.Refresh();
            containerGroup.Refresh();
        }
        catch (Exception ex)
        {
            LogWriter.LogWrite(LogType.Error, $"Error loading configuration groups: {ex.Message}");
        }
        finally
        {
            // The hidden source form is released once its groups have been moved out of it.
            if (ss != null) ss.Dispose();
        }
    }
    /// <summary>
    /// Pushes the container, agents, menu and settings files to serverIp on a worker task and waits
    /// up to LockCheckSeconds seconds. A failed pre-check, a timeout, any false result or an
    /// exception all end in chiudiConsole.
    /// </summary>
    private void SyncConfigurations()
    {
        try
        {
            // When canSync returns false, no sync is attempted and the console closes right after
            // the message.
            if (!canSync())
            {
                MessageBox.Show("Connection error, retry later!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                chiudiConsole();
                return;
            }

            LogWriter.LogWrite("Starting full remote synchronization with 15s timeout...");

            // Lancia la sincronizzazione su un thread isolato separato
            var syncTask = System.Threading.Tasks.Task.Run(() => {
                try {
                    // Each result is stored before the results are combined, so all four sync
                    // calls run even when an earlier one returns false.
                    bool c1 = syncContainerFileOnServer(serverIp);
                    bool c2 = syncAgentsFileOnServer(serverIp);
                    bool c3 = syncMenuFileOnServer(serverIp);
                    bool c4 = syncSettingsFilesOnServer(serverIp);
                    return c1 && c2 && c3 && c4;
                } catch (Exception ex) {
                    LogWriter.LogWrite(LogType.Error, "Exception during asynchronous synchronization: " + ex.Message);
                    return false;
                }
            });

            // Imposta un Timeout Massimo Tassativo di 15 Secondi
            int timeoutMs = LockCheckSeconds * 1000;
            // Wait blocks the calling thread for at most timeoutMs, e.g. LockCheckSeconds 15 gives
            // 15000 ms. A timeout returns false but does not stop the task, so the sync calls may
            // still be running when the console closes.
            bool completedInTime = syncTask.Wait(timeoutMs);

            // Result is read only after a successful Wait, so it never blocks again.
            if (!completedInTime)
            {
                // Timeout scaduto! La condivisione è troppo lenta o offline.
                LogWriter.LogWrite(LogType.Error, "TIMEOUT: Global remote synchronization took more than 15 seconds.");
                MessageBox.Show("Connection error, retry later!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                chiudiConsole();
            }
            else if (!syncTask.Result)
            {
                // Il task è terminato prima del timeout, ma con esito negativo
                LogWriter.LogWrite(LogType.Error, "FAILURE: One or more remote synchronization methods (Container/Agents/Menu/Settings) returned false.");
                MessageBox.Show("Connection error, retry later!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                chiudiConsole();
            }
            else
            {
                LogWriter.LogWrite("Synchronization of all files on the server completed successfully within the time limit.");
            }
        }
        catch (Exception ex)
        {
            LogWriter.LogWrite(LogType.Error, "General error in SyncConfigurations: " + ex.Message);
            // In caso di errore grave non gestito
            if (this.InvokeRequired) {
                this.BeginInvoke(new Action(chiudiConsole));
            } else {
                chiudiConsole();
            }
        }
    }

    /// <summary>
    /// Sets every cell in the named selection columns of every DataGridView on the form to
    /// checkedValue. The header cells' Tag and Value and any CheckBox hosted inside a grid get the
    /// same value. The default false clears all selections. Each grid has its own try block, so one
    /// failure does not stop the others.
    /// </summary>
    private void RipristinaSelezioniTutteLeGriglie(bool checkedValue = false)
    {
        try
        {
            // Nomi tassativi delle colonne di selezione multipla da sbiancare
            HashSet<string> checkboxColumnNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            {
                "ColumnPrtSelect", 
                "ColumnMapSelect", 
                "ODBCSelect", 
                "ColumnDrvSetSelect", 
                "ColumnDrvSubstSelect", 
                "columnRegSelect", 
                "columnScriptSelect", 
                "ColumnFiletypeSelect"
            };

            // 1. Trova dinamicamente tutte le DataGridView all'interno del form corrente
            List<DataGridView> listaGriglie = TrovaTutteLeDataGridView(this);

            // 2. Elaborazione indipendente e sicura per ogni tabella trovata
            foreach (DataGridView grid in listaGriglie)
            {
                // Layout for this grid stays suspended while its values change; the finally block
                // always resumes it.
                try
                {
                    // Sospende il layout della griglia corrente durante l'aggiornamento
                    grid.SuspendLayout();

                    foreach (DataGridViewRow row in grid.Rows)
                    {
                        // The placeholder new row is left alone because it holds no committed
                        // data.
                        if (row.IsNewRow) continue;

                        foreach (DataGridViewColumn col in grid.Columns)
                        {
                            if (checkboxColumnNames.Contains(col.Name))
                            {
                                row.Cells[col.Index].Value = checkedValue;
                            }
                        }
                    }

                    foreach (DataGridViewColumn col in grid.Columns)
                    {
                        if (checkboxColumnNames.Contains(col.Name))
                        {
                            // Both Tag and Value of the header cell are set, keeping header state
                            // in step with the cells.
                            col.HeaderCell.Tag = checkedValue;
                            col.HeaderCell.Value = checkedValue;
                        }
                    }

                    foreach (Control ctrl in grid.Controls)
                    {
                        CheckBox headerCheckBox = ctrl as CheckBox;
                        if (headerCheckBox != null)
                        {
                            // Setting Checked raises that box's CheckedChanged handlers whenever
                            // the value actually changes.
                            headerCheckBox.Checked = checkedValue;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogWriter.LogWrite(LogType.Error, $"Reset checkbox selector error inside single grid ({grid.Name}): {ex.ToString()}");
                }
                finally
                {
                    // EndEdit commits any cell still in edit mode before the grid is relaid out
                    // and repainted.
                    grid.EndEdit();
                    // FORZA lo sblocco del rendering e rinfresca visivamente i quadratini sbiancati
                    grid.ResumeLayout(true);
                    grid.Refresh();
                }
            }
        }
        catch (Exception ex)
        {
            LogWriter.LogWrite(LogType.Error, $"Reset checkbox selector error: {ex.ToString()}");
        }
    }

    // Metodo di supporto per trovare ricorsivamente tutte le DataGridView annidate nei contenitori del Form
    private List<DataGridView> TrovaTutteLeDataGridView(Control contenitorePadre)
    {
        // Searches depth-first in Controls order and returns grids in the order found. It does not
        // look inside a DataGridView. An exception is logged and the grids found so far are
        // returned.
        List<DataGridView> risultati = new List<DataGridView>();

        try
        {
            // A null container gives an empty list rather than an exception.
            if (contenitorePadre == null) return risultati;

            foreach (Control ctrl in contenitorePadre.Controls)
            {
                DataGridView grid = ctrl as DataGridView;
                if (grid != null)
                {
                    risultati.Add(grid);
                }
                else if (ctrl.HasChildren)
                {
                    // Se il controllo attuale è un contenitore (es. TabControl, Panel, TabPage), 
                    // cerca ricorsivamente al suo interno
                    risultati.AddRange(TrovaTutteLeDataGridView(ctrl));
                }
            }
        }
        catch (Exception ex)
        {
            LogWriter.LogWrite(LogType.Error, $"Error discovering DataGridView components: {ex.ToString()}");
        }

        return risultati;
    }

    /// <summary>
    /// Copies the registry file of the current row from base directory\Registry to a path the user
    /// picks. The file path comes from the same base-directory rule as the editor.
    /// </summary>
    private void buttonRegDownload_Click(object sender, EventArgs e)
    {
        try
        {
            if (dataGridViewReg.CurrentRow == null || dataGridViewReg.CurrentRow.IsNewRow)
            {
                MessageBox.Show("Seleziona una riga dalla griglia prima di premere Download.", "Avviso", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                return;
            }

            string fileName = getCellValue(dataGridViewReg.CurrentRow.Cells["columnRegFile"]);
            if (string.IsNullOrEmpty(fileName)) return;

            string baseDir = (configPathDirectory) ?? configDir;
            // configPathDirectory is used when it is not null, configDir otherwise.
            string sourcePath = System.IO.Path.Combine(baseDir, "Registry", fileName);

            if (!System.IO.File.Exists(sourcePath))
            {
                MessageBox.Show($"Il file '{fileName}' non esiste fisicamente sul disco sorgente.", "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                return;
            }

            using (System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog())
            {
                saveFileDialog.FileName = fileName;
                saveFileDialog.Title = "Salva File di Registro con nome...";
                saveFileDialog.Filter = "File di registro (*.reg)|*.reg|Tutti i file (*.*)|*.*";
                
                // DefaultExt is stored without the dot, e.g. ".reg" becomes "reg", and is left
                // unset when the file has no extension.
                string extension = System.IO.Path.GetExtension(fileName);
                if (!string.IsNullOrEmpty(extension)) {
                    saveFileDialog.DefaultExt = extension.Replace(".", "");
                }

                if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    LogWriter.LogWrite($"RegistryDownload: Starting file copy from {fileName} to {saveFileDialog.FileName}");
                    // Overwriting is allowed here because SaveFileDialog already asks for
                    // confirmation before returning an existing path.
                    System.IO.File.Copy(sourcePath, saveFileDialog.FileName, true);
                    LogWriter.LogWrite($"RegistryDownload: Download successfully completed for {fileName}");
                    MessageBox.Show("Download completed successfully!", "Information", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                }
            }
        }
        catch (Exception ex)
        {
            // Both a copy error and a dialog error land here and are logged with the full
            // exception text.
            LogWriter.LogWrite(LogType.Error, $"RegistryDownload error: {ex.ToString()}");
            MessageBox.Show("An error occurred while downloading the log file.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
        }
    }

    /// <summary>
    /// Does the same as the registry download, but for the script file under base directory\Script.
    /// Its filter list starts with all files.
    /// </summary>
    private void buttonScriptDownload_Click(object sender, EventArgs e)
    {
        try
        {
            if (dataGridViewScript.CurrentRow == null || dataGridViewScript.CurrentRow.IsNewRow)
            {
                MessageBox.Show("Please select a row from the grid before clicking Download.", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                return;
            }

            string fileName = getCellValue(dataGridViewScript.CurrentRow.Cells["columnScriptFile"]);
            if (string.IsNullOrEmpty(fileName)) return;

            string baseDir = (configPathDirectory) ?? configDir;
            string sourcePath = System.IO.Path.Combine(baseDir, "Script", fileName);

            if (!System.IO.File.Exists(sourcePath))
            {
                MessageBox.Show($"The file '{fileName}' does not exist at the source location.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                return;
            }

            using (System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog())
            {
                saveFileDialog.FileName = fileName;
                saveFileDialog.Title = "Salva Script con nome...";
                saveFileDialog.Filter = "Tutti i file (*.*)|*.*|Script Batch (*.bat;*.cmd)|*.bat;*.cmd|Script PowerShell (*.ps1)|*.ps1|File di testo (*.txt)|*.txt";
                
                // An extension such as ".ps1" becomes the default "ps1" in the save dialog.
                string extension = System.IO.Path.GetExtension(fileName);
                if (!string.IsNullOrEmpty(extension)) {
                    saveFileDialog.DefaultExt = extension.Replace(".", "");
                }

                if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    LogWriter.LogWrite($"ScriptDownload: Starting file copy from {fileName} to {saveFileDialog.FileName}");
                    // Cancelling the dialog skips the copy, and no message is shown.
                    System.IO.File.Copy(sourcePath, saveFileDialog.FileName, true);
                    LogWriter.LogWrite($"ScriptDownload: Download successfully completed for {fileName}");
                    MessageBox.Show("Download completed successfully!", "Information", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                }
            }
        }
        catch (Exception ex)
        {
            LogWriter.LogWrite(LogType.Error, $"ScriptDownload error: {ex.ToString()}");
            MessageBox.Show("An error occurred while downloading the script.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
        }
    }
    /// <summary>
    /// Adds a script row for finalFileName unless the column columnScriptFile already holds it,
    /// ignoring letter case. The new row uses loadScriptFile's column order with the domain default
    /// group, is enabled, and has every other flag off.
    /// </summary>
    private void AggiungiNuovoFileAllaGrigliaScript(string finalFileName)
    {
        try
        {
            if (string.IsNullOrEmpty(finalFileName)) return;

            foreach (DataGridViewRow row in dataGridViewScript.Rows)
            {
                // The user-entry placeholder row is skipped during the duplicate check.
                if (row.IsNewRow) continue;
                string existingPath = row.Cells["columnScriptFile"]?.Value?.ToString();
                if (string.Equals(existingPath, finalFileName, StringComparison.OrdinalIgnoreCase))
                {
                    return; // Già presente in griglia
                }
            }

            // Stesso ordine di colonne usato in loadScriptFile
            string defaultGroup = GetCurrentDomainCONSOLE() + "\\Domain Users";
            // The values are positional, so they must stay in step with the column order that
            // loadScriptFile uses.
            dataGridViewScript.Rows.Add(
                false,
                false,                   // RunOnce
                false,                   // RunAsAdmin
                finalFileName,           // File
                "",
                defaultGroup,            // Gruppo
                false,                   // NotUserGroup
                true                     // Enable
            );

            LogWriter.LogWrite($"ScriptAdd UI: Added new row at runtime for {finalFileName}");
        }
        catch (Exception ex)
        {
            LogWriter.LogWrite(LogType.Error, $"Error adding new script row to grid: {ex.ToString()}");
        }
    }
    /// <summary>
    /// Guards a configuration switch by the user. vecchioIdValido holds the last accepted
    /// configuration id. With no unsaved changes, the new id is simply accepted. Otherwise the
    /// combo is put back to the old id, and the user chooses to save or to discard before the new
    /// configuration loads.
    /// </summary>
    private void comboBoxConfiguration_SelectionChangeCommitted(object sender, EventArgs e)
    {
        try
        {
            // Inizializza il valore storico se non ancora impostato
            if (vecchioIdValido == null) vecchioIdValido = comboBoxConfiguration.Tag ?? comboBoxConfiguration.SelectedValue;

            // Nessuna modifica pendente: allinea lo storico e prosegui
            if (!CiSonoModificheNonSalvate())
            {
                vecchioIdValido = comboBoxConfiguration.SelectedValue;
                return;
            }

            object nuovaSelezione = comboBoxConfiguration.SelectedValue;
            // Picking the configuration already in use needs neither a prompt nor a reload.
            if (object.Equals(nuovaSelezione, vecchioIdValido)) return;

            // Setting SelectedValue in code raises SelectedIndexChanged, but that handler returns
            // early while changes are pending, so no reload happens yet.
            comboBoxConfiguration.SelectedValue = vecchioIdValido;

            DialogResult dialog = MessageBox.Show(
                "There are unsaved changes in the current configuration.\nDo you want to save the changes before switching?",
                "Unsaved Changes", 
                MessageBoxButtons.YesNo, 
                MessageBoxIcon.Exclamation, 
                MessageBoxDefaultButton.Button1, 
                MessageBoxOptions.DefaultDesktopOnly
            );

            if (dialog == DialogResult.Yes)
            {
                // Saves everything and resets the change status. It then pauses the UI thread for
                // 400 ms before accepting the new id.
                ExecuteSaveAll(null); 
                resetStatus(null);
                System.Threading.Thread.Sleep(400);

                // Blocca l'ID corrente come nuovo storico
                vecchioIdValido = nuovaSelezione;
                comboBoxConfiguration.SelectedValue = nuovaSelezione;

                // Carica i dati della nuova configurazione
                comboBoxConfiguration_SelectedIndexChanged(sender, e);
            }
            else if (dialog == DialogResult.No)
            {
                // Resets the change status without saving, then accepts and loads the new
                // configuration the same way the save branch does.
                resetStatus(null);    // Scarta le modifiche

                vecchioIdValido = nuovaSelezione;
                comboBoxConfiguration.SelectedValue = nuovaSelezione;

                comboBoxConfiguration_SelectedIndexChanged(sender, e);
            }
        }
        catch (Exception ex)
        {
            LogWriter.LogWrite(LogType.Error, $"SelectionChangeCommitted error: {ex.Message}");
        }
    }

    /// <summary>
    /// Reloads the menu tree and the XML-backed data for the selected configuration. It runs only
    /// when nothing is pending and the selected name is a real name. Change-tracking events are
    /// turned off during the reload and turned back on in finally.
    /// </summary>
    private void comboBoxConfiguration_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (comboBoxConfiguration.SelectedIndex == -1 || comboBoxConfiguration.DataSource == null) return;

        // Blocco di sicurezza: SelectedIndexChanged deve operare solo DOPO la conferma di pulizia
        if (CiSonoModificheNonSalvate()) return; 

        // The flag makes sure the finally block turns events back on only if they were actually
        // turned off. Early returns before that point leave them as they were.
        bool eventiRiabilitati = false; 

        try
        {
            string selectedName = "Default";
            DataTable configTable = comboBoxConfiguration.DataSource as DataTable;
            if (configTable != null)
            {
                // With a DataTable source, the name is read from the table row at SelectedIndex;
                // the bounds check prevents an out-of-range read.
                if (comboBoxConfiguration.SelectedIndex < configTable.Rows.Count)
                {
                    DataRow selectedRow = configTable.Rows[comboBoxConfiguration.SelectedIndex];
                    // Deleted rows cannot be read, so they leave the name at "Default".
                    if (selectedRow.RowState != DataRowState.Deleted)
                    {
                        selectedName = selectedRow["ConfigurationName"].ToString();
                    }
                }
            }
            else
            {
                DataRowView selectedRowView = comboBoxConfiguration.SelectedItem as DataRowView;
                if (selectedRowView != null)
                {
                    selectedName = selectedRowView["ConfigurationName"].ToString();
                }
            }

            int tempId;
            // Placeholder text or a purely numeric name means the combo is showing an id or a
            // temporary object, not a real name. For example, "12" or "System.Data.DataRowView" is
            // ignored, while "Default" goes ahead.
            if (string.IsNullOrEmpty(selectedName) || selectedName.Contains("System.Data.DataRowView") || selectedName.Contains("DataRowView") || int.TryParse(selectedName, out tempId))
            {
                LogWriter.LogWrite($"SelectedIndexChanged ignored: detected temporary object or numerical ID: {selectedName}");
                return; 
            }

            // Memorizza la selezione corrente prima di ridipingere
            comboBoxConfiguration.Tag = comboBoxConfiguration.SelectedValue;
            vecchioIdValido = comboBoxConfiguration.SelectedValue;

            GestisciEventiModifiche(this, false);
            eventiRiabilitati = true;

            LogWriter.LogWrite($"Switching views to container: {selectedName}");

            // The tree is rebuilt from a fresh root named Menu, tagged with a new AppModel.
            // redrawMenu runs before the root is added to the tree.
            treeViewMenu.Nodes.Clear();
            docNode = new TreeNode("Menu");
            docNode.Tag = new AppModel("Start Menu");
            
            redrawMenu();
            treeViewMenu.Nodes.Add(docNode);
            treeViewMenu.Refresh();
            treeViewMenu.ExpandAll();

            // The configuration's data is read while change tracking is off. resetStatus then
            // makes the freshly loaded state the unchanged baseline.
            ReadXmlFile(); 
            resetStatus(null); // Pulizia snapshot puliti
        }
        catch (Exception ex)
        {
            LogWriter.LogWrite(LogType.Error, $"SelectedIndexChanged total exception: {ex.Message}");
        }
        finally
        {
            // Change events are turned back on even when the reload threw, but only if they were
            // turned off above.
            if (eventiRiabilitati)
            {
                GestisciEventiModifiche(this, true);
            }
        }
    }
}
