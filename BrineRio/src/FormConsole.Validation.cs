/*
 * Holds the console form's shared editing state and the helpers that surround a save.
 * AddEnableColumnToGrids adds an Enable checkbox column to each settings grid, and getADentries
 * loads directory users and groups with their SIDs. Every status message goes to all tab labels at
 * once, and CiSonoModificheNonSalvate reads those labels back. Before saving, grid cells, the
 * Start menu text box and menu-tree items are sanitized and validated, and ReportConfigProblems
 * decides whether the save may go on. lockFileAndServer takes the sync marker and then the lock
 * before editing starts, and unlockFileAndServer gives both back and pushes the freed lock file to
 * the server.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using Microsoft.Win32;
using Garnelix;
using System.Linq;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Security.Principal;
using GARNELIX.TcpSyncFile;



    public partial class FormConsole : Form
    {
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Adds a fresh "columnEnable" checkbox column to each non-null grid and hooks formatting,
        /// data-error and row-added handlers. The row-added handler defaults missing values to true
        /// and colours each cell by its state: light yellow when enabled, light grey when disabled.
        /// A null sequence or a null grid is skipped silently.
        /// </summary>
        public void AddEnableColumnToGrids(IEnumerable<DataGridView> grids)
        {
            if (grids == null) return;

            foreach (var dgv in grids)
            {
                if (dgv == null) continue;

                dgv.CellFormatting += dataGridView_CellFormatting;
                // Handling DataError and clearing ThrowException stops a value that can't be
                // formatted or parsed, such as a non-boolean in the Enable column, from raising an
                // exception or the default error dialog.
                dgv.DataError += (s, e) => { e.ThrowException = false; };

                // 1. Remove existing column with the same name, if present
                if (dgv.Columns.Contains("columnEnable"))
                {
                    // Removing any earlier column first means a re-run leaves exactly one column
                    // with this name. The name-based cell lookups in the RowsAdded handler then
                    // reach the new column.
                    dgv.Columns.Remove("columnEnable");
                }

                // 2. Create and configure the checkbox column
                var enableColumn = new DataGridViewCheckBoxColumn
                {
                    Name = "columnEnable",
                    HeaderText = "Enable",
                    Width = 48,
                    Resizable = DataGridViewTriState.False,
                    FlatStyle = FlatStyle.Standard,
                    ValueType = typeof(bool),
                    TrueValue = true,
                    FalseValue = false,
                    ThreeState = false
                };

                // 3. Align header to center
                enableColumn.HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;

                // 4. Disable column sorting
                enableColumn.SortMode = DataGridViewColumnSortMode.NotSortable;

                // 5. Add the column
                dgv.Columns.Add(enableColumn);

                // 6. Enforce fixed width
                enableColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;

                // 7. Initialize the column with TRUE for new rows
                dgv.RowsAdded += (s, e) =>
                {
                    // RowsAdded reports a block of rows starting at e.RowIndex. For example,
                    // binding three rows at index 0 gives RowCount 3, so rows 0, 1 and 2 are
                    // visited.
                    for (int i = e.RowIndex; i < e.RowIndex + e.RowCount; i++)
                    {
                        if (i < 0 || i >= dgv.Rows.Count) continue;

                        var row = dgv.Rows[i];
                        // The placeholder row for new entries is skipped so that it doesn't get a
                        // value and look edited.
                        if (row.IsNewRow) continue;

                        // A missing value counts as enabled and is set to true. Existing values
                        // are compared through ToString, so both a bool and the strings
                        // "True"/"False" are handled. bool.ToString gives exactly "True" or
                        // "False".
                        if (row.Cells["columnEnable"].Value == null || row.Cells["columnEnable"].Value == DBNull.Value)
                        {
                            row.Cells["columnEnable"].Value = true;
                            row.Cells["columnEnable"].Style.BackColor = Color.LightYellow;
                        }
                        else if (row.Cells["columnEnable"].Value.ToString() == "False")
                        {
                            row.Cells["columnEnable"].Style.BackColor = Color.FromArgb(240, 240, 240);
                        }
                        else if (row.Cells["columnEnable"].Value.ToString() == "True")
                        {
                            row.Cells["columnEnable"].Style.BackColor = Color.LightYellow;
                        }
                    }
                };
            }
        }
        //Backup old menu definition file
        private void backupMenuFile()
        {
            // Keeps one backup of the menu file as ".BAK" next to it. The old backup is deleted
            // first because File.Copy without overwrite throws when the target already exists.
            string menuFilePath = Path.Combine(configDir, menuFileName);
            if (System.IO.File.Exists(menuFilePath + ".BAK"))
            {
                try
                {
                    System.IO.File.Delete(menuFilePath + ".BAK");
                    LogWriter.LogWrite("Save menu: create BAK file");
                }
                catch (Exception ex)
                {
                    LogWriter.LogWrite(LogType.Error, "unable to delete BAK menu file: " + menuFilePath.ToString() + ".BAK " + ex.Message);
                    setStatus("Unable to delete BAK menu file: " + menuFilePath.ToString() + ".BAK " + ex.Message, Color.DarkRed, labelStatus);
                }
            }
            try
            {
                // If the delete above failed, this copy throws and is only logged and shown in the
                // status bar. The method never throws, so its caller carries on without a fresh
                // backup.
                System.IO.File.Copy(menuFilePath, menuFilePath + ".BAK");
            }
            catch (Exception ex)
            {
                LogWriter.LogWrite(LogType.Error, "unable to rename menu file: " + menuFilePath + " " + ex.Message);
                setStatus("Unable to rename menu file: " + menuFilePath + " " + ex.Message, Color.DarkRed, labelStatus);
            }
        }

        /// <summary>
        /// Setting TopMost to true and then back to false raises the window above the others once,
        /// without leaving it pinned on top.
        /// </summary>
        public static void ShowToFront(Form form)
        {
            form.TopMost = true;
            form.Show();
            form.WindowState = FormWindowState.Normal;
            form.BringToFront();
            form.TopLevel = true;
            form.Focus();
            form.TopMost = false;

        }
        /// <summary>
        /// Collects every domain user, then every domain group, as MyObject entries holding name,
        /// kind and SID string, and then appends the built-in groups. On any failure the entries
        /// gathered so far stay in the list. The user either continues with them plus the built-in
        /// groups, or the process ends.
        /// </summary>
        private ArrayList getADentries()
        {
            try
            {

                PrincipalContext domainContext = new System.DirectoryServices.AccountManagement.PrincipalContext(ContextType.Domain);
                using (PrincipalContext context = domainContext)
                {
                    using (PrincipalSearcher searcher = new PrincipalSearcher(new UserPrincipal(context)))
                    {
                        foreach (Principal user in searcher.FindAll())
                        {
                            DirectoryEntry directoryEntry = user.GetUnderlyingObject() as DirectoryEntry;
                            // objectSid is binary. ObjectToByteArray returns null for anything
                            // that isn't a byte array, so users without a usable SID are left out
                            // of the list.
                            byte[] sidBytes = ObjectToByteArray(directoryEntry.Properties["objectSid"].Value);
                            if (sidBytes != null)
                            {
                                string sid = new SecurityIdentifier(sidBytes, 0).ToString();
                                adArrayList.Add(new AdSearchForm.MyObject(directoryEntry.Properties["samAccountName"].Value.ToString(), "User", sid));
                            }
                        }
                    }
                }

                // List groups
                using (PrincipalContext domainContext2 = new System.DirectoryServices.AccountManagement.PrincipalContext(ContextType.Domain))
                using (GroupPrincipal query = new GroupPrincipal(domainContext2))
                using (PrincipalSearcher searcher2 = new PrincipalSearcher(query))
                using (PrincipalSearchResult<Principal> groupResults = searcher2.FindAll())
                foreach (Principal result in groupResults)
                {
                    // For groups the Sid property is tried first, and the raw objectSid attribute
                    // is the fallback. If neither is present, the sid stays empty and the group is
                    // still added.
                    string sid = result.Sid?.Value;
                    if (string.IsNullOrEmpty(sid))
                    {
                        var directoryEntry = result.GetUnderlyingObject() as DirectoryEntry;
                        if (directoryEntry.Properties.Contains("objectSid"))
                        {
                            byte[] sidBytes = (byte[])directoryEntry.Properties["objectSid"].Value;
                            sid = new SecurityIdentifier(sidBytes, 0).ToString();
                        }
                    }

                    adArrayList.Add(new AdSearchForm.MyObject(result.SamAccountName, "Group", sid));
                }
                // The built-in groups are appended after the directory entries, and the returned
                // count is only used in the log line.
                int builtInAdded = AdSearchForm.AggiungiGruppiPredefiniti(adArrayList);
                LogWriter.LogWrite("Loading completed! " + adArrayList.Count.ToString() + " entries, of which " + builtInAdded.ToString() + " built-in groups added.");
                return adArrayList;
            }
            catch (Exception ex)
            {
                LogWriter.LogWrite(LogType.Error, "Error reading AD entries: " + ex.Message);
                DialogResult dialogResult = MessageBox.Show("Error reading AD entries: " + ex.Message + "\nConsole is usable in a limited way, do you still want to proceed?", "Confirm", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                if (dialogResult == DialogResult.Yes)
                {
                    // append hardcoded entries even in fallback case
                    AdSearchForm.AggiungiGruppiPredefiniti(adArrayList);
                }
                else
                {
                    this.BringToFront();
                    // chiudiConsole ends the process through Environment.Exit, so in this branch
                    // the return below is not reached.
                    chiudiConsole();
                }
                return adArrayList;
            }
        }
        /// <summary>
        /// Passes a byte array through unchanged. null and every other type give null.
        /// </summary>
        public byte[] ObjectToByteArray(Object obj)
        {
            if (obj == null) return null;
            if (obj is byte[] b) { return b; }

            return null;
        }

        /// <summary>
        /// Builds the list of status labels once, on first use. Every status helper calls this
        /// first, so the order in which they run doesn't matter.
        /// </summary>
        private void InizializzaListaLabel()
        {
            if (statusLabels == null)
            {
                statusLabels = new System.Collections.Generic.List<System.Windows.Forms.Label>
                {
                 labelStatus,labelStatusPrinters,labelStatusODBC,labelStatusMapping,labelStatusDrvSet,
                 labelStatusDrvSubst,labelStatusReg,labelStatusScript,labelStatusFiletype,
                 labelStatusFiles,labelStatusSettings ,labelStatusRegDefaults
                };
            }
        }

        /// <summary>
        /// Writes the same message to every tab's status label so that it shows whatever tab is
        /// open. Refresh repaints right away, which keeps the text visible even when a long
        /// operation on the UI thread follows.
        /// </summary>
        private void setGlobalStatus(string message, Color color)
        {
            InizializzaListaLabel();


            foreach (var lbl in statusLabels)
            {
                if (lbl == null) continue;

                lbl.Text = message;
                lbl.ForeColor = color;
                lbl.Visible = true;
                lbl.BringToFront();
                lbl.Refresh();
            }
        }

        /// <summary>
        /// The label argument is not used for routing: every status message goes to all labels
        /// through setGlobalStatus.
        /// </summary>
        private void setStatus(string s, Color c, Label labelTab)
        {
            setGlobalStatus(s, c);
        }

        /// <summary>
        /// Hiding and clearing every label also removes any red text that CiSonoModificheNonSalvate
        /// checks for.
        /// </summary>
        private void resetAllStatus()
        {
            InizializzaListaLabel();

            foreach (var lbl in statusLabels)
            {
                lbl.Text = "";
                lbl.Visible = false;
                lbl.Refresh();
            }
        }
        /// <summary>
        /// Clears all status labels and then re-enables the form's controls through EnableControls.
        /// </summary>
        private void resetStatus(Label label)
        {
            resetAllStatus();
            EnableControls(this);
        }

        /// <summary>
        /// Reports unsaved changes only when a visible label has text in Color.Red. Color equality
        /// also compares whether a colour is named, so the DarkRed errors set in this file don't
        /// count.
        /// </summary>
        private bool CiSonoModificheNonSalvate()
        {
            InizializzaListaLabel();

            foreach (var lbl in statusLabels)
            {
                if (lbl.Visible &&
                    !string.IsNullOrEmpty(lbl.Text) &&
                    lbl.ForeColor == Color.Red)
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// null, DBNull and the empty string count as empty, but whitespace-only text does not. If
        /// reading the cell throws, the error is logged and the cell is treated as not empty.
        /// </summary>
        private bool cellIsEmpty(DataGridViewCell c)
        {
            try
            {
                if (c.Value == null || c.Value == DBNull.Value) return true;
                if (c.Value.ToString().Length == 0) return true;

                return false;
            }
            catch
            {
                LogWriter.LogWrite(LogType.Error, "Error on check cell value of " + c.DataGridView.Name);
                return false;
            }
        }
        /// <summary>
        /// Turns a cell into the string that gets saved. null, DBNull and whitespace become "". The
        /// text is then sanitized, using the multiline rules for listed columns. Finally, columns
        /// whose header contains USER/GROUP are translated from account name to SID. Any exception
        /// is logged and gives "".
        /// </summary>
        private string getCellValue(DataGridViewCell c)
        {
            try
            {
                if (c.Value == null || c.Value == DBNull.Value) return "";
                String returnValue = c.Value.ToString();
                if (string.IsNullOrWhiteSpace(returnValue)) return "";

                // Sanitize the value before it is used at all.
                string cleanReason = null;
                // A non-null cleanReason means the sanitizer changed the text. Only the returned
                // value changes here; the grid cell keeps what was typed.
                returnValue = IsMultilineConfigColumn(c.OwningColumn)
                    ? ConfigText.SanitizeMultiline(returnValue, out cleanReason)
                    : ConfigText.Sanitize(returnValue, out cleanReason);
                if (cleanReason != null)
                {
                    LogWriter.LogWrite(LogType.Warning, string.Format(
                        "Sanitized value in {0}, column '{1}', row {2}: {3}",
                        c.DataGridView != null ? c.DataGridView.Name : "unknown grid",
                        c.OwningColumn != null ? c.OwningColumn.Name : "unknown column",
                        c.RowIndex,
                        cleanReason));
                }
                if (returnValue.Length == 0) return "";

                // The header is upper-cased first, so "User/Group" matches too. An account name
                // that can't be resolved comes back unchanged from GetSidFromSamName.
                if (c.OwningColumn.HeaderText.ToUpper().Contains("USER/GROUP"))
                {
                    return GetSidFromSamName(returnValue);
                }
                return returnValue;
            }
            catch (Exception)
            {
                LogWriter.LogWrite(LogType.Error, "Error on check cell value of " + c.DataGridView.Name);
                return "";
            }
        }

        /// <summary>
        /// Matches on the column's Name, unlike the USER/GROUP check in getCellValue, which looks
        /// at the header text.
        /// </summary>
        private static bool IsMultilineConfigColumn(DataGridViewColumn column)
        {
            return column != null && MultilineConfigColumns.Contains(column.Name);
        }

        /// <summary>
        /// Builds a label that users can read, for example "Printers - Port" for a column with
        /// header "Port" on a tab titled "Printers". It falls back to the column name when the
        /// header is blank, and to the bare header when the grid isn't on a tab.
        /// </summary>
        private static string DescribeFieldForUser(DataGridView grid, DataGridViewColumn column)
        {
            string headerText = column == null ? null : column.HeaderText;
            if (string.IsNullOrWhiteSpace(headerText) && column != null) headerText = column.Name;

            string tabName = GetContainingTabName(grid);
            if (string.IsNullOrWhiteSpace(tabName)) return headerText;
            return tabName + " - " + headerText;
        }

        private static string GetContainingTabName(Control control)
        {
            // Walks from the control itself up the Parent chain, so the nearest enclosing TabPage
            // wins and null means the control is on no tab.
            for (Control c = control; c != null; c = c.Parent)
            {
                TabPage page = c as TabPage;
                if (page != null)
                {
                    return page.Text;
                }
            }
            return null;
        }

        /// <summary>
        /// Only the grids listed here are checked by ValidateConfigGrids at save. A null entry in
        /// the array is skipped.
        /// </summary>
        private DataGridView[] GetConfigGrids()
        {
            return new DataGridView[]
            {
                dataGridViewPrinters,
                dataGridViewMapping,
                dataGridViewDrvSet,
                dataGridViewDrvSubst,
                dataGridViewReg,
                dataGridViewScript,
                dataGridViewFiletype,
                dataGridViewFiles,
                dataGridViewODBC
            };
        }

        // Checks every configuration grid cell (Printers, Drive Mappings,
        // Pre/Post Execute Scripts, Registry, ...) against the allow-list
        // declared for its column. Values that need sanitizing are replaced
        // in the grid; invalid cells are highlighted in place so the
        // administrator can see, per tab, exactly which value is the problem.
        private System.Collections.Generic.List<ConfigFieldProblem> ValidateConfigGrids()
        {
            // Problems are collected in grid, row and column order, so the first blocking one is
            // the top-most in the earliest grid of GetConfigGrids.
            var problems = new System.Collections.Generic.List<ConfigFieldProblem>();

            foreach (DataGridView grid in GetConfigGrids())
            {
                if (grid == null) continue;

                foreach (DataGridViewRow row in grid.Rows)
                {
                    if (row.IsNewRow) continue;

                    foreach (DataGridViewCell cell in row.Cells)
                    {
                        if (cell.OwningColumn == null) continue;

                        // The old error text is cleared before the column-kind lookup. A cell
                        // fixed since the last save loses its error icon even if its column is not
                        // validated.
                        cell.ErrorText = string.Empty;

                        string columnName = cell.OwningColumn.Name;
                        // Only string values are sanitized. Non-string values, such as the Enable
                        // booleans, skip this step and are seen below through ToString.
                        string value = cell.Value as string;
                        if (!string.IsNullOrEmpty(value))
                        {
                            // Sanitize the stored value before it is validated.
                            string cleanReason = null;
                            string clean = IsMultilineConfigColumn(cell.OwningColumn)
                                ? ConfigText.SanitizeMultiline(value, out cleanReason)
                                : ConfigText.Sanitize(value, out cleanReason);
                            if (cleanReason != null)
                            {
                                // The sanitized text is written back into the grid so that the
                                // screen shows what will be saved. Row numbers in the log are
                                // 1-based.
                                cell.Value = clean;
                                LogWriter.LogWrite(LogType.Warning, string.Format(
                                    "Sanitized value in {0}, column '{1}', row {2}: {3}",
                                    grid.Name, columnName, row.Index + 1, cleanReason));
                            }
                        }

                        // The blocking table is consulted first, so a column listed in both tables
                        // is blocking. Columns in neither table are not validated at all.
                        bool blocking = true;
                        ConfigText.FieldKind kind;
                        if (!ConfigColumnKinds.TryGetValue(columnName, out kind))
                        {
                            if (!ConfigColumnKindsWarnOnly.TryGetValue(columnName, out kind))
                            {
                                continue; // not a column that feeds an agent script
                            }
                            blocking = false;
                        }

                        // Validation runs on cell.Value, which now holds the sanitized text when
                        // sanitizing changed it.
                        if (cell.Value == null || cell.Value == DBNull.Value) continue;
                        string raw = cell.Value.ToString();
                        if (string.IsNullOrWhiteSpace(raw)) continue;

                        string reason;
                        if (ConfigText.TryValidate(raw, kind, out reason)) continue;

                        // Warn-only problems are collected for logging but get no error icon on
                        // the cell, and they never stop the save.
                        if (blocking)
                        {
                            cell.ErrorText = reason;
                        }
                        problems.Add(new ConfigFieldProblem
                        {
                            Cell = cell,
                            GridName = grid.Name,
                            ColumnName = columnName,
                            DisplayName = DescribeFieldForUser(grid, cell.OwningColumn),
                            RowNumber = row.Index + 1,
                            Value = raw,
                            Reason = reason,
                            Blocking = blocking
                        });
                    }
                }
            }

            return problems;
        }

        // The "Settings" tab's Start menu path box goes through the same
        // validation as the grid cells.
        private System.Collections.Generic.List<ConfigFieldProblem> ValidateConfigTextBoxes()
        {
            var problems = new System.Collections.Generic.List<ConfigFieldProblem>();
            AddTextBoxProblem(problems, this.pathStartMenuTextBox, "Start menu path", ConfigText.FieldKind.Path);
            return problems;
        }

        /// <summary>
        /// Blank text is skipped. The sanitized text is validated but not written back to the box.
        /// A problem found here is always blocking. It has no Cell and RowNumber 0, so
        /// ReportConfigProblems can't select it.
        /// </summary>
        private void AddTextBoxProblem(System.Collections.Generic.List<ConfigFieldProblem> problems, TextBox textBox, string fieldLabel, ConfigText.FieldKind kind)
        {
            if (textBox == null) return;
            if (string.IsNullOrWhiteSpace(textBox.Text)) return;

            string clean = ConfigText.Sanitize(textBox.Text);
            string reason;
            if (ConfigText.TryValidate(clean, kind, out reason)) return;

            problems.Add(new ConfigFieldProblem
            {
                Cell = null,
                GridName = "Settings",
                ColumnName = fieldLabel,
                DisplayName = (GetContainingTabName(textBox) ?? "Settings") + " - " + fieldLabel,
                RowNumber = 0,
                Value = clean,
                Reason = reason,
                Blocking = true
            });
        }

        // Validates every configuration grid and text box before the
        // configuration is saved.
        private bool ConfigGridsAreValidForSave(Label labelErrTab)
        {
            // Grid problems come before text-box problems, so a grid error is reported as the
            // first one even when the Start menu path is also invalid. This check opens a dialog
            // when it fails.
            var problems = ValidateConfigGrids();
            problems.AddRange(ValidateConfigTextBoxes());
            return ReportConfigProblems(problems, labelErrTab, true);
        }

        // Checks the fields of every application node of the menu tree.
        private bool MenuItemsAreValidForSave(System.Collections.Generic.List<TreeNode> nodes, Label labelErrTab)
        {
            var problems = new System.Collections.Generic.List<ConfigFieldProblem>();

            foreach (TreeNode node in nodes)
            {
                AppModel appModel = node.Tag as AppModel;
                // Root nodes, nodes without an AppModel tag and entries whose isApp is false are
                // not checked. Only application items under a folder are.
                if (node.Parent == null || appModel == null || !appModel.isApp) continue;

                string itemLabel = string.IsNullOrEmpty(appModel.Name) ? "(unnamed)" : appModel.Name;
                AddMenuProblem(problems, itemLabel, "name", appModel.Name, ConfigText.FieldKind.MenuItemName, true);
                AddMenuProblem(problems, itemLabel, "command line", appModel.CommandLine, ConfigText.FieldKind.CommandLine, true);
                AddMenuProblem(problems, itemLabel, "working folder", appModel.WorkingDir, ConfigText.FieldKind.Path, true);
                AddMenuProblem(problems, itemLabel, "parameters", appModel.Parameters, ConfigText.FieldKind.Parameters, true);
                AddMenuProblem(problems, itemLabel, "description", appModel.Description, ConfigText.FieldKind.FreeText, true);
                // An invalid user/group value only gives a warning and never blocks the save.
                AddMenuProblem(problems, itemLabel, "user/group", appModel.Permission, ConfigText.FieldKind.UserOrGroup, false);

                if (!string.IsNullOrWhiteSpace(appModel.menuPath))
                {
                    // Every segment of the menu folder path is checked on its own.
                    string[] segments = ConfigText.Sanitize(appModel.menuPath).Split(new char[] { '\\', '/' });
                    foreach (string segment in segments)
                    {
                        if (segment.Length == 0) continue;
                        AddMenuProblem(problems, itemLabel, "menu folder", segment, ConfigText.FieldKind.MenuItemName, true);
                    }
                }
            }

            return ReportConfigProblems(problems, labelErrTab, false);
        }

        /// <summary>
        /// Same pattern as AddTextBoxProblem: blank values are ignored, and the sanitized value is
        /// validated and then reported under the menu item's label.
        /// </summary>
        private void AddMenuProblem(System.Collections.Generic.List<ConfigFieldProblem> problems, string itemLabel, string fieldName, string value, ConfigText.FieldKind kind, bool blocking)
        {
            if (string.IsNullOrWhiteSpace(value)) return;

            string clean = ConfigText.Sanitize(value);
            string reason;
            if (ConfigText.TryValidate(clean, kind, out reason)) return;

            problems.Add(new ConfigFieldProblem
            {
                Cell = null,
                GridName = "Menu item '" + itemLabel + "'",
                ColumnName = fieldName,
                DisplayName = "Start menu - " + itemLabel + " - " + fieldName,
                RowNumber = 0,
                Value = clean,
                Reason = reason,
                Blocking = blocking
            });
        }

        // Shared reporting for every save-time check: logs every problem
        // (blocking and non-blocking), moves the user to the first blocking
        // one, highlights it in the status bar, and optionally opens an
        // explanatory dialog. Returns true when the save may proceed (no
        // blocking problem), false when it must be aborted.
        private bool ReportConfigProblems(System.Collections.Generic.List<ConfigFieldProblem> problems, Label labelErrTab, bool showDialog)
        {
            // An empty list returns true without logging anything.
            if (problems.Count == 0) return true;

            ConfigFieldProblem firstBlocking = null;
            foreach (ConfigFieldProblem problem in problems)
            {
                if (problem.Blocking)
                {
                    LogWriter.LogWrite(LogType.Error, "Invalid configuration field. " + problem.Describe());
                    if (firstBlocking == null) firstBlocking = problem;
                }
                else
                {
                    LogWriter.LogWrite(LogType.Warning, "Suspicious configuration field. " + problem.Describe());
                }
            }

            if (firstBlocking == null) return true;

            // The count decides the summary wording. For example, three blocking problems give "3
            // invalid values. First one: ...".
            int blockingCount = 0;
            foreach (ConfigFieldProblem problem in problems)
            {
                if (problem.Blocking) blockingCount++;
            }

            LogWriter.LogWrite(LogType.Error, string.Format(
                "Save aborted: {0} invalid field(s) found. Nothing has been written to the configuration files.",
                blockingCount));

            // Only grid problems carry a Cell. Setting CurrentCell can throw, for example for a
            // cell in a hidden column, so a failure is logged as a warning and reporting goes on.
            if (firstBlocking.Cell != null)
            {
                try
                {
                    DataGridView firstGrid = firstBlocking.Cell.DataGridView;
                    if (firstGrid != null)
                    {
                        firstGrid.CurrentCell = firstBlocking.Cell;
                        firstBlocking.Cell.Selected = true;
                    }
                }
                catch (Exception ex)
                {
                    LogWriter.LogWrite(LogType.Warning, "Unable to select the first invalid cell: " + ex.Message);
                }
            }

            string summary = blockingCount == 1
                ? "1 invalid value. " + firstBlocking.DescribeForUser()
                : blockingCount + " invalid values. First one: " + firstBlocking.DescribeForUser();

            // DarkRed marks an error, so CiSonoModificheNonSalvate does not count it as an unsaved
            // change.
            setStatus(summary, Color.DarkRed, labelErrTab);

            if (showDialog)
            {
                MessageBox.Show(
                    "The configuration has NOT been saved." + Environment.NewLine + Environment.NewLine + summary,
                    "Invalid configuration value",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
            }
            // false tells the caller to stop the save before anything is written.
            return false;
        }

        // Resolves an account name shown in the grid to its SID.
        private string GetSidFromSamName(string samName)
        {
            // Drops any domain prefix: "DOMAIN\Staff" becomes "Staff". The cache is then checked
            // for that bare name. Otherwise NTAccount.Translate resolves it, and the result is not
            // added to the cache. If resolution throws, for example for an unknown account, the
            // original text is returned, domain prefix included.
            if (string.IsNullOrWhiteSpace(samName)) return samName;

            try
            {
                // Format: DOMAIN\User or just User
                string cleanName = samName.Contains("\\")
                    ? samName.Split(new[] { '\\' }).Last()
                    : samName;

                // Look up the cached SID first.
                string cachedSid;
                if (nameToSidLookup.TryGetValue(cleanName, out cachedSid))
                {
                    return cachedSid;
                }

                // Fallback: single resolution via native Windows API
                var nt = new System.Security.Principal.NTAccount(cleanName);
                var sid = (System.Security.Principal.SecurityIdentifier)nt.Translate(typeof(System.Security.Principal.SecurityIdentifier));
                return sid.Value;
            }
            catch (Exception)
            {
                return samName;
            }
        }
        /// <summary>
        /// Environment.Exit ends the process with code 0 whatever happened during Application.Exit.
        /// It is used both for a user's choice to quit and after a lock failure.
        /// </summary>
        private void chiudiConsole()
        {
            System.Windows.Forms.Application.Exit();
            System.Windows.Forms.Application.ExitThread();
            System.Environment.Exit(0);
            this.Dispose();
            this.Close();
        }

        /// <summary>
        /// From a background thread, BeginInvoke queues chiudiConsole on the UI thread and returns
        /// at once, so the caller keeps running until the exit happens.
        /// </summary>
        private void InviaAChiudiConsoleDallesterno()
        {
            if (this.InvokeRequired)
            {
                // Se siamo su un thread secondario, interroga la UI via Messaggio (Asincrono)
                this.BeginInvoke(new Action(chiudiConsole));
            }
            else
            {
                // Se siamo già sul thread della UI, esegui normalmente
                chiudiConsole();
            }
        }
        /// <summary>
        /// Takes the sync marker and then the lock file before editing. The release callback is
        /// registered first, so an unexpected exit runs unlockFileAndServer even when nothing was
        /// taken yet. That method handles this case through lockTakenUtc_. Any exception here ends
        /// the process.
        /// </summary>
        private bool lockFileAndServer(string machineMyIp, string serverIp)
        {
            try
            {
                // Release path registered for an unexpected exit
                ProfilerServices.ReleaseBeforeExit = () => unlockFileAndServer(machineMyIp, serverIp);

                // When this machine's console apparently closed without cleaning up, the marker is
                // renewed by force instead of waited for. The lock is then attempted even if the
                // renewal failed.
                if (CheckIsOpenedButErroredConsole(machineMyIp))
                {
                    LogWriter.LogWrite(LogType.Warning, "[LOCK] The previous Console closed unexpectedly, but opening is allowed. Forcing approval (return true).");

                    syncMarkerOwner_ = SyncMarker.NewOwner();
                    syncMarkerHeld_ = WaitFile.RenewSync(Path.Combine(configDir, syncFileName), true, syncMarkerOwner_);
                    if (!syncMarkerHeld_)
                    {
                        LogWriter.LogWrite(LogType.Error,
                            "[SYNC] cannot take " + syncFileName + ": this machine will keep replicating while the console is open, and may overwrite what you change");
                    }
                    return acquireLock(machineMyIp, serverIp);
                }

                // reading the state of the file of synchronized files and setting to "SENDING"
                syncMarkerOwner_ = SyncMarker.NewOwner();
                // Normal path: the lock is attempted only after the marker has been obtained.
                // Otherwise the method returns false without touching the lock file.
                bool retvalue = WaitFile.WaitForSync(Path.Combine(configDir, syncFileName), true, LogWriter, syncMarkerOwner_);
                syncMarkerHeld_ = retvalue;
                if (retvalue == true)
                {
                    // reading lock file
                    LogWriter.LogWrite("Locking Lock file from: " + machineMyIp + " on " + lockFileName);
                    return acquireLock(machineMyIp, serverIp);
                }
                else
                {
                    LogWriter.LogWrite(LogType.Info, "CANNOT SYNC, FILE SYNC IS LOCKED...");
                    return false;
                }
            }
            catch (Exception ex) { LogWriter.LogWrite(LogType.Error, ex.Message); chiudiConsole(); return false; }
        }
        /// <summary>
        /// Returns true when opening should go ahead with a forced marker renewal. That happens for
        /// leftover lock state from this IP. Returns false when no leftover state is found, when
        /// the control files can't be read, or when another process with the same name is
        /// running; in that case a message is shown and an exit is queued.
        /// </summary>
        private bool CheckIsOpenedButErroredConsole(string machineMyIp)
        {
            try
            {
                // --- STEP 1: Check 1 (OS-level Process Check) ---
                var currentProcess = Process.GetCurrentProcess();
                // Processes are matched by name across the whole machine, so a copy running in
                // another user session counts too.
                var instances = Process.GetProcessesByName(currentProcess.ProcessName);

                if (instances.Length > 1)
                {
                    LogWriter.LogWrite(LogType.Warning, $"[SKIP] Application process '{currentProcess.ProcessName}' is already running. Skipping execution.");
                    MessageBox.Show("Cannot open the console because another user on this machine is already using it.", "Console Access Denied",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning,
                    MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                    InviaAChiudiConsoleDallesterno();
                    return false;
                }

                // --- STEP 2: Check 2 (File Marker Based Status) ---
                string syncPath = Path.Combine(configDir, syncFileName);
                string lockPath = Path.Combine(configDir, lockFileName);

                bool isSyncStale = false;
                if (System.IO.File.Exists(syncPath))
                {
                    SyncMarker.Holder syncState = SyncMarker.Read(System.IO.File.ReadAllText(syncPath));
                    if (syncState.IsEditing)
                    {
                        isSyncStale = true;
                    }
                }

                bool isLockStale = false;
                if (System.IO.File.Exists(lockPath))
                {
                    SyncLock.Holder lockState = SyncLock.Read(System.IO.File.ReadAllText(lockPath));
                    // A lock already recorded for this machine's IP returns true at once, before
                    // the combined check below.
                    if (lockState.IsHeldBy(machineMyIp))
                    {
                        LogWriter.LogWrite(LogType.Warning, "[CheckConsole] Console is already opened by me.");
                        isLockStale = true;
                        return true;
                    }
                }

                if ((isSyncStale) & (isLockStale))
                {
                    LogWriter.LogWrite(LogType.Warning, $"[CheckConsole] Detected orphaned state: {syncFileName} is 'SENDING' and {lockFileName} contains IP {machineMyIp}, but no process is active.");
                    return true;
                }
            }
            catch (IOException)
            {
                LogWriter.LogWrite(LogType.Warning, $"[CheckConsole] Cannot read control files because they are locked. Skipping for safety.");
                return false;
            }
            catch (Exception ex)
            {
                LogWriter.LogWrite(LogType.Error, $"[CheckConsole] Unexpected error during check: {ex.Message}");
                return false;
            }

            return false;
        }

        /// <summary>
        /// Releases in order: clear the held flag, free the sync marker, and stop if the lock was
        /// never taken. Otherwise it reads the lock file, frees it only if this IP holds it, pushes
        /// it to the server and releases the marker again. Exceptions, such as a missing lock file,
        /// give false.
        /// </summary>
        private bool unlockFileAndServer(string machineMyIp, string serverIp)
        {
            try
            {
                string syncPath = Path.Combine(configDir, syncFileName);

                // clearing the state of the file of synchronized files
                syncMarkerHeld_ = false;
                // A failure to clear the marker is only logged, and the release of the lock goes
                // on anyway.
                if (!WaitFile.UnlockForSync(syncPath))
                {
                    LogWriter.LogWrite(LogType.Error, "Could not clear " + syncFileName + ": replication on this machine stays suspended until the marker expires, in at most 2 minutes");
                }

                if (lockTakenUtc_ == DateTime.MinValue)
                {
                    // never acquired: nothing to give back
                    LogWriter.LogWrite("[LOCK] nothing to release: this console never held it");
                    return true;
                }

                string lockPath = Path.Combine(configDir, lockFileName);
                LogWriter.LogWrite("LOCK FILE PATH: " + lockPath);

                SyncLock.Holder locker = SyncLock.Read(System.IO.File.ReadAllText(lockPath));
                LogWriter.LogWrite("LOCK FILE CONTENT: " + locker.Describe(DateTime.UtcNow));

                // A lock that expired and was taken by someone else is left untouched and reported
                // as not released.
                if (locker.IsHeldBy(machineMyIp))
                {
                    LogWriter.LogWrite("UN-LOCKING LOCK file from: " + machineMyIp);
                    System.IO.File.WriteAllText(lockPath, SyncLock.Free);
                    WaitFile.WaitForFile(lockPath, false);
                    bool lockFileSynced = syncLockFileOnServer(serverIp);

                    // finally turns off the lock
                    WaitFile.UnlockForSync(syncPath);
                    WaitFile.WaitForFile(syncPath, false);

                    // The result reflects only whether the freed lock file reached the server.
                    return lockFileSynced;
                }
                else
                {
                    // expired and taken by someone else while we were editing: nothing belongs to us
                    LogWriter.LogWrite(LogType.Warning, "[LOCK] not released: it is now held by " + locker.Describe(DateTime.UtcNow));
                    return false;
                }
            }
            catch (Exception ex) { LogWriter.LogWrite(LogType.Error, ex.Message); return false; }
        }
        /// <summary>
        /// This helper and the menu and icon helpers wrap pushToServer. An exception is logged and
        /// turned into false.
        /// </summary>
        private bool syncAllFilesOnServer(string serverIp)
        {
            try
            {
                return pushToServer(serverIp, "", true);
            }
            catch (Exception exSend) { LogWriter.LogWrite(LogType.Error, "SYNC ALL FILES ERROR: " + exSend.Message); return false; }

        }
        /// <summary>
        /// Sends only the lock file, through its own TcpSyncSend sender instead of pushToServer.
        /// </summary>
        private bool syncLockFileOnServer(string serverIp)
        {
            try
            {
                var sender = new TcpSyncSend(configDir, LogWriter, serverPortInt, serverIp, 10000);
                return sender.singleSendForConsole(lockFileName, false);
            }
            catch (Exception exSend) { LogWriter.LogWrite(LogType.Error, "SYNC LOCK FILE ERROR: " + exSend.Message); return false; }

        }
        private bool syncMenuFileOnServer(string serverIp)
        {
            try
            {
                return pushToServer(serverIp, menuFileName, false);
            }
            catch (Exception exSend) { LogWriter.LogWrite(LogType.Error, "SYNC MENU FILE ERROR: " + exSend.Message); return false; }

        }
        private bool syncIconsOnServer(string serverIp)
        {
            try
            {
                return pushToServer(serverIp, iconsDir, true);
            }
            catch (Exception exSend) { LogWriter.LogWrite(LogType.Error, "SYNC MENU FILE ERROR: " + exSend.Message); return false; }
        }
        /// <summary>
        /// Reachability check against the serverIp field and serverPortInt. Any exception counts as
        /// unreachable.
        /// </summary>
        private bool canSync()
        {
            try
            {
                return ReachServer.ServerIsReachable(serverIp, serverPortInt);
            }
            catch (Exception) { return false; }
        }
    }
