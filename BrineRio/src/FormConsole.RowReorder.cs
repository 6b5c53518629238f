/*
 * Backs the editable configuration grids: it renames the script, file and registry entries behind
 * grid cells on disk, removes stored files that the settings XML no longer lists, and lets users
 * reorder rows. Reordering can be done by dragging the grip column, by the hidden up/down button
 * columns, by an external toolbar, or by the Esterno buttons. Every route ends in SpostaRiga,
 * which detaches dataGridView_CellEndEdit while rows move, then renumbers the ID column through
 * AggiornaIDProgressivi. Drag state is shared through rowIndexFromMouseDown, set on mouse down,
 * and _previewDropRowIndex, which DragOver sets, RowPostPaint draws, and DragLeave and DragDrop
 * reset to -1.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;
using Garnelix;
using System.Xml.Linq;
using System.Data.SqlClient;
using System.Drawing.Drawing2D;
using System.Data.Odbc;
using System.DirectoryServices;
    public partial class FormConsole : Form 
    {
        /// <summary>
        /// Shared CellEndEdit handler for the script, registry and files grids. The cell's Tag
        /// holds the last name known to be on disk, and the new name is compared against it. When
        /// the Tag is empty, the old name is recovered from the settings XML by row position. On a
        /// real rename, the old file is copied to the new name, or an empty file is created. The
        /// old file is left in place, so only EseguiPuliziaFileOrfaniDalDisco removes it, and only
        /// once it is no longer listed.
        /// </summary>
        private void dataGridView_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            DataGridView grid = (DataGridView)sender;
            bool isScript = grid.Name.Equals("dataGridViewScript", StringComparison.OrdinalIgnoreCase);
            bool isRegistry = grid.Name.Equals("dataGridViewReg", StringComparison.OrdinalIgnoreCase);

            string fileColumnName = "columnRegFilesFilename";
            if (isScript)
                fileColumnName = "columnScriptFile";
            else if (isRegistry)
                fileColumnName = "columnRegFile";

            // Only an edit of the grid's file-name column renames (column 1 of the script and
            // registry grids is their "run once" tick).
            if (grid.Columns[e.ColumnIndex].Name != fileColumnName)
                return;
            if (e.RowIndex < 0 || e.RowIndex >= grid.Rows.Count)
                return;

            DataGridViewCell cell = grid.Rows[e.RowIndex].Cells[e.ColumnIndex];
            if (cell.Value == null)
                return;

            string newName = cell.Value.ToString().Trim();
            if (string.IsNullOrEmpty(newName))
                return;

            // A null Tag becomes a null oldName. A new or never-tagged row then falls into the XML
            // lookup below.
            string oldName = cell.Tag?.ToString();
            if (string.Equals(oldName, newName, StringComparison.OrdinalIgnoreCase))
                return;

            bool noPreviousName = string.IsNullOrEmpty(oldName);

            try
            {
                string section = isScript ? "Script" : isRegistry ? "Registry" : "Files";

                // The configuration id is needed for the XPath lookup and for the suffix of a
                // conflict rename. It falls back to "0" whenever no usable selection exists.
                string configurationId = "0";
                if (comboBoxConfiguration.SelectedIndex != -1 && comboBoxConfiguration.SelectedValue != null)
                {
                    // SelectedValue can be a whole DataRowView rather than a scalar. In that case
                    // the id is read from its ConfigurationId column.
                    DataRowView selectedRow = comboBoxConfiguration.SelectedValue as DataRowView;
                    if (selectedRow != null)
                        configurationId = selectedRow["ConfigurationId"].ToString();
                    else
                        configurationId = comboBoxConfiguration.SelectedValue.ToString();
                }
                // If ToString produced the DataRowView type name instead of an id, it is discarded
                // in the same way as an empty value.
                if (string.IsNullOrEmpty(configurationId) || configurationId.Contains("DataRowView"))
                    configurationId = "0";

                // With no Tag, the row index is matched positionally against the section's File
                // nodes under the selected configuration's Settings element. For example, editing
                // row 2 takes the third File node's text. A missing or empty settings file, or a
                // row beyond the node count, leaves oldName unchanged.
                if (noPreviousName)
                {
                    string settingsPath = Path.Combine(configDir, settingsFileName);
                    if (File.Exists(settingsPath) && new FileInfo(settingsPath).Length > 0)
                    {
                        XmlDocument document = new XmlDocument();
                        document.LoadXml(File.ReadAllText(settingsPath));
                        XmlNode settingsNode = document.DocumentElement?.SelectSingleNode("Settings[@containerId='" + configurationId + "']");
                        if (settingsNode != null)
                        {
                            XmlNodeList fileNodes = settingsNode.SelectNodes(".//" + section + "/File");
                            if (fileNodes != null && e.RowIndex < fileNodes.Count)
                                oldName = fileNodes[e.RowIndex].InnerText;
                        }
                    }
                    // If nothing was found, oldName equals newName. The check below then only
                    // stores the Tag and performs no disk work.
                    if (string.IsNullOrEmpty(oldName))
                        oldName = newName;
                }

                if (string.Equals(oldName, newName, StringComparison.OrdinalIgnoreCase))
                {
                    cell.Tag = newName;
                    return;
                }

                // File paths resolve under configPathDirectory when it is set. The settings XML,
                // however, is always read from configDir.
                string baseDirectory = configPathDirectory ?? configDir;
                string sectionDirectory = Path.Combine(baseDirectory, section);
                string oldPath = Path.Combine(sectionDirectory, oldName);
                string newPath = Path.Combine(sectionDirectory, newName);

                // Registry files too: the row must name a file on disk once the old one, no longer
                // listed, is cleaned up after the save.
                {
                    if (!Directory.Exists(sectionDirectory))
                        Directory.CreateDirectory(sectionDirectory);

                    // On a name collision, the user chooses between overwriting and a suffixed
                    // name. For example, "logon.cmd" under configuration 7 becomes "logon_7.cmd".
                    // The suffixed path is not checked again for existence.
                    if (File.Exists(newPath))
                    {
                        string alternativeName = Path.GetFileNameWithoutExtension(newName) + "_" + configurationId + Path.GetExtension(newName);
                        DialogResult answer = MessageBox.Show(
                            "A file with the same name ('" + newName + "') already exists in one of the current configurations.\n\nDo you want to overwrite it?\n\nIf you choose NO, the file will be renamed to: '" + alternativeName + "'",
                            "Warning - Existing " + section,
                            MessageBoxButtons.YesNo,
                            MessageBoxIcon.Exclamation,
                            MessageBoxDefaultButton.Button2,
                            MessageBoxOptions.DefaultDesktopOnly);
                        if (answer == DialogResult.No)
                        {
                            newName = alternativeName;
                            newPath = Path.Combine(sectionDirectory, newName);
                        }
                    }

                    // File.Copy is called with overwrite set to true, so a Yes answer replaces the
                    // existing target. When no old file exists, an empty placeholder is written so
                    // the entry always has a file.
                    if (File.Exists(oldPath))
                        File.Copy(oldPath, newPath, true);
                    else
                        File.WriteAllText(newPath, "");
                }

                // The cell is rewritten only when the name differs. This happens after a suffix
                // rename or trimming, and it avoids re-editing an unchanged value.
                if (cell.Value?.ToString() != newName)
                    cell.Value = newName;
                cell.Tag = newName;

                LogWriter.LogWrite(section + "Edit UI: New file successfully inserted/copied to disk as " + newName);
            }
            catch (Exception ex)
            {
                LogWriter.LogWrite(LogType.Error, "Centralized grid Edit error: " + ex.ToString());
                MessageBox.Show("Errore durante la modifica: " + ex.Message, "Errore", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                // On any failure, the error is logged and shown, and the cell reverts to oldName.
                // The Tag keeps its previous value.
                cell.Value = oldName;
            }
        }

        /// <summary>
        /// Deletes every file directly inside the Files, Script and Registry folders whose name is
        /// not listed as a File entry in any configuration of the settings XML. Subfolders are not
        /// visited. A missing or zero-length settings file returns before anything is deleted.
        /// </summary>
        private void EseguiPuliziaFileOrfaniDalDisco()
        {
            try
            {
                string settingsPath = Path.Combine(configDir, settingsFileName);
                if (!File.Exists(settingsPath) || new FileInfo(settingsPath).Length == 0)
                    return;

                XmlDocument document = new XmlDocument();
                document.LoadXml(File.ReadAllText(settingsPath));

                // Name matching ignores case, and listed names are trimmed. For example, "
                // Logon.CMD " in the XML keeps logon.cmd on disk.
                HashSet<string> knownFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                HashSet<string> knownScripts = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                HashSet<string> knownRegistryFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

                // The "//" XPath gathers names from every Settings element, not just the selected
                // configuration. A file stays on disk if any configuration still lists it.
                XmlNodeList fileNodes = document.SelectNodes("//Files/File");
                if (fileNodes != null)
                {
                    foreach (XmlNode node in fileNodes)
                    {
                        if (!string.IsNullOrEmpty(node.InnerText))
                            knownFiles.Add(node.InnerText.Trim());
                    }
                }

                XmlNodeList scriptNodes = document.SelectNodes("//Script/File");
                if (scriptNodes != null)
                {
                    foreach (XmlNode node in scriptNodes)
                    {
                        if (!string.IsNullOrEmpty(node.InnerText))
                            knownScripts.Add(node.InnerText.Trim());
                    }
                }

                XmlNodeList registryNodes = document.SelectNodes("//Registry/File");
                if (registryNodes != null)
                {
                    foreach (XmlNode node in registryNodes)
                    {
                        if (!string.IsNullOrEmpty(node.InnerText))
                            knownRegistryFiles.Add(node.InnerText.Trim());
                    }
                }

                // The same base-directory choice as the rename handler, so cleanup scans the
                // folders that renames write into.
                string baseDirectory = configPathDirectory ?? configDir;

                string filesDirectory = Path.Combine(baseDirectory, "Files");
                if (Directory.Exists(filesDirectory))
                {
                    foreach (string path in Directory.GetFiles(filesDirectory))
                    {
                        string fileName = Path.GetFileName(path);
                        if (!knownFiles.Contains(fileName))
                        {
                            File.Delete(path);
                            LogWriter.LogWrite(LogType.Warning, "Files Cleanup: Orphaned file deleted from disk (not present in XML) -> " + fileName);
                        }
                    }
                }

                string scriptDirectory = Path.Combine(baseDirectory, "Script");
                if (Directory.Exists(scriptDirectory))
                {
                    foreach (string path in Directory.GetFiles(scriptDirectory))
                    {
                        string fileName = Path.GetFileName(path);
                        if (!knownScripts.Contains(fileName))
                        {
                            File.Delete(path);
                            LogWriter.LogWrite(LogType.Warning, "Script Cleanup: Orphaned script deleted from disk (not present in XML) -> " + fileName);
                        }
                    }
                }

                string registryDirectory = Path.Combine(baseDirectory, "Registry");
                if (Directory.Exists(registryDirectory))
                {
                    foreach (string path in Directory.GetFiles(registryDirectory))
                    {
                        string fileName = Path.GetFileName(path);
                        if (!knownRegistryFiles.Contains(fileName))
                        {
                            File.Delete(path);
                            LogWriter.LogWrite(LogType.Warning, "Registry Cleanup: Orphaned registry file deleted from disk (not present in XML) -> " + fileName);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure stops the remaining deletions and is only logged. Files already
                // deleted in this pass stay deleted.
                LogWriter.LogWrite(LogType.Error, "Error during global cleanup of orphaned files: " + ex.ToString());
            }
        }

        /// <summary>
        /// Rewrites the ID column of every data row with its current zero-based index. For example,
        /// after row 3 moves to 0, the IDs read 0,1,2,3 again in display order. The grip glyph is
        /// also reassigned to each row. The placeholder new row is skipped.
        /// </summary>
        private void AggiornaIDProgressivi(DataGridView dgv, string nomeColonnaID)
        {
            foreach (DataGridViewRow row in dgv.Rows)
            {
                if (row.IsNewRow)
                    continue;

                if (dgv.Columns.Contains("columnGrip"))
                    row.Cells["columnGrip"].Value = "⋮⋮";

                if (dgv.Columns.Contains(nomeColonnaID))
                    row.Cells[nomeColonnaID].Value = row.Index.ToString();
            }
        }

        /// <summary>
        /// Computes which row the drop-indicator line belongs to while dragging. The grid is
        /// repainted only when that row changes, to avoid invalidating on every mouse movement.
        /// </summary>
        private void DataGridView_DragOver(object sender, DragEventArgs e)
        {
            DataGridView grid = sender as DataGridView;
            if (grid == null)
                return;

            e.Effect = DragDropEffects.Move;

            // Drag event coordinates are in screen space and must be converted to client space
            // before hit testing.
            Point clientPoint = grid.PointToClient(new Point(e.X, e.Y));
            DataGridView.HitTestInfo hit = grid.HitTest(clientPoint.X, clientPoint.Y);

            int targetIndex = -1;
            if (hit.Type == DataGridViewHitTestType.Cell || hit.Type == DataGridViewHitTestType.RowHeader)
            {
                targetIndex = hit.RowIndex;
            }
            else if (clientPoint.Y > grid.ColumnHeadersHeight)
            {
                int lastIndex = grid.AllowUserToAddRows ? grid.Rows.Count - 2 : grid.Rows.Count - 1;
                if (lastIndex >= 0)
                    targetIndex = lastIndex;
            }

            if (_previewDropRowIndex != targetIndex)
            {
                _previewDropRowIndex = targetIndex;
                grid.Invalidate();
            }
        }

        private void DataGridView_DragLeave(object sender, EventArgs e)
        {
            DataGridView grid = sender as DataGridView;
            if (grid == null)
                return;

            _previewDropRowIndex = -1;
            grid.Invalidate();
        }

        /// <summary>
        /// Completes a drag by moving the row recorded at mouse down to the row under the cursor.
        /// Unlike the preview, a drop over empty space gives a hit RowIndex of -1 and is ignored.
        /// The finally block always clears the preview line, even on errors or early returns.
        /// </summary>
        private void DataGridView_DragDrop(object sender, DragEventArgs e)
        {
            DataGridView grid = sender as DataGridView;
            if (grid == null)
                return;

            try
            {
                Point clientPoint = grid.PointToClient(new Point(e.X, e.Y));
                int targetIndex = grid.HitTest(clientPoint.X, clientPoint.Y).RowIndex;
                int lastIndex = grid.AllowUserToAddRows ? grid.Rows.Count - 2 : grid.Rows.Count - 1;

                if (targetIndex >= 0 && targetIndex <= lastIndex && rowIndexFromMouseDown != targetIndex)
                {
                    // The payload must be the DataGridViewRow passed to DoDragDrop. Other drag
                    // data is rejected.
                    DataGridViewRow draggedRow = e.Data.GetData(typeof(DataGridViewRow)) as DataGridViewRow;
                    if (draggedRow == null)
                        return;

                    string idColumn = OttieniColonnaID(grid);
                    SpostaRiga(grid, rowIndexFromMouseDown, targetIndex, idColumn);
                    LogWriter.LogWrite("[Centralized grid] Drag & Drop completed on '" + grid.Name + "'.");
                }
            }
            catch (Exception ex)
            {
                LogWriter.LogWrite(LogType.Error, "[Centralized grid] Unhandled error in DragDrop of grid '" + grid.Name + "': " + ex.ToString());
            }
            finally
            {
                _previewDropRowIndex = -1;
                grid.Invalidate();
            }
        }

        /// <summary>
        /// Draws the drop indicator as a 2.5-pixel line along the top edge of the preview row. It
        /// runs from the right edge of the row headers, or from 0 when they are hidden, to the
        /// grid's full width.
        /// </summary>
        private void DataGridView_RowPostPaint(object sender, DataGridViewRowPostPaintEventArgs e)
        {
            DataGridView grid = sender as DataGridView;
            if (grid == null || _previewDropRowIndex == -1)
                return;

            if (e.RowIndex != _previewDropRowIndex)
                return;

            using (Pen pen = new Pen(SystemColors.Highlight, 2.5f))
            {
                int y = e.RowBounds.Top;
                int startX = grid.RowHeadersVisible ? grid.RowHeadersWidth : 0;
                e.Graphics.DrawLine(pen, startX, y, grid.Width, y);
            }
        }

        /// <summary>
        /// Starts a drag only from the grip column with the left mouse button, and only on data
        /// rows. rowLimit excludes the new-row placeholder. The source index is stored in
        /// rowIndexFromMouseDown for DataGridView_DragDrop, and the row itself becomes the drag
        /// payload.
        /// </summary>
        private void DataGridView_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
        {
            DataGridView grid = sender as DataGridView;
            if (grid == null)
                return;

            int rowLimit = grid.AllowUserToAddRows ? grid.Rows.Count - 1 : grid.Rows.Count;
            if (e.RowIndex < 0 || e.RowIndex >= rowLimit || e.ColumnIndex < 0)
                return;

            if (grid.Columns[e.ColumnIndex].Name == "columnGrip" && e.Button == MouseButtons.Left)
            {
                rowIndexFromMouseDown = e.RowIndex;
                grid.ClearSelection();
                grid.Rows[e.RowIndex].Selected = true;
                grid.DoDragDrop(grid.Rows[e.RowIndex], DragDropEffects.Move);
            }
        }

        /// <summary>
        /// Handles clicks in the up and down button columns. The clicked row is first made the
        /// current row, because SpostaRigaSu and SpostaRigaGiu move CurrentRow, not the row index
        /// passed in the event. Clicks on other editable columns open the editor without selecting
        /// all of its text.
        /// </summary>
        private void DataGridView_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            DataGridView grid = sender as DataGridView;
            if (grid == null)
                return;
            if (e.RowIndex < 0 || e.ColumnIndex < 0)
                return;

            string columnName = grid.Columns[e.ColumnIndex].Name;
            string idColumn = OttieniColonnaID(grid);

            if (columnName == "columnButtonUp" || columnName == "columnButtonDown")
            {
                grid.Focus();
                grid.CurrentCell = grid.Rows[e.RowIndex].Cells[e.ColumnIndex];
                grid.ClearSelection();
                grid.Rows[e.RowIndex].Selected = true;

                if (columnName == "columnButtonUp")
                    SpostaRigaSu(grid, idColumn);
                else
                    SpostaRigaGiu(grid, idColumn);
            }
            else if (!grid.Columns[e.ColumnIndex].ReadOnly)
            {
                grid.BeginEdit(false);
            }
        }

        /// <summary>
        /// Central row move used by all reordering paths. Indices outside the data rows, or equal
        /// indices, are ignored. For example, with 5 data rows, moving 1 to 3 removes row 1 and
        /// reinserts it so it ends at index 3.
        /// </summary>
        private void SpostaRiga(DataGridView dgv, int daIndice, int aIndice, string colonnaID)
        {
            int lastIndex = dgv.AllowUserToAddRows ? dgv.Rows.Count - 2 : dgv.Rows.Count - 1;
            if (daIndice < 0 || daIndice > lastIndex || aIndice < 0 || aIndice > lastIndex || daIndice == aIndice)
                return;

            // Pending edits are committed first, so a value being typed is not lost when its row
            // is removed.
            if (dgv.IsCurrentCellInEditMode)
                dgv.EndEdit(DataGridViewDataErrorContexts.Commit);

            // The focused column is remembered, and the current cell is released before the rows
            // change.
            int colonnaFocusIndex = dgv.CurrentCell != null ? dgv.CurrentCell.ColumnIndex : 0;
            dgv.CurrentCell = null;

            // A hidden column, such as the invisible up and down button columns, cannot hold the
            // current cell. In that case the first visible column is used instead.
            if (!dgv.Columns[colonnaFocusIndex].Visible)
            {
                for (int i = 0; i < dgv.Columns.Count; i++)
                {
                    if (dgv.Columns[i].Visible)
                    {
                        colonnaFocusIndex = i;
                        break;
                    }
                }
            }

            DataGridView[] editableGrids =
            {
                dataGridViewScript, dataGridViewFiles, dataGridViewReg,
                dataGridViewMapping, dataGridViewDrvSet, dataGridViewDrvSubst,
                dataGridViewFiletype, dataGridViewPrinters, dataGridViewODBC
            };

            try
            {
                // CellEndEdit is detached from all editable grids during the remove and insert.
                // This prevents the rename handler from firing and touching files while the row
                // moves. The finally block reattaches it even if the move throws.
                foreach (DataGridView grid in editableGrids)
                    grid.CellEndEdit -= dataGridView_CellEndEdit;

                DataGridViewRow movedRow = dgv.Rows[daIndice];
                dgv.Rows.RemoveAt(daIndice);
                dgv.Rows.Insert(aIndice, movedRow);
            }
            finally
            {
                foreach (DataGridView grid in editableGrids)
                    grid.CellEndEdit += dataGridView_CellEndEdit;
            }

            // Focus and selection are restored after pending messages are processed, once the grid
            // has settled after the move. The guard covers a grid that is disposed or has shrunk
            // in the meantime.
            BeginInvoke(new Action(() =>
            {
                if (dgv != null && !dgv.IsDisposed && aIndice < dgv.Rows.Count)
                {
                    dgv.Focus();
                    dgv.CurrentCell = null;
                    dgv.ClearSelection();
                    dgv.CurrentCell = dgv.Rows[aIndice].Cells[colonnaFocusIndex];
                    dgv.Rows[aIndice].Selected = true;
                }
            }));

            AggiornaIDProgressivi(dgv, colonnaID);
            LogWriter.LogWrite(string.Format("[Centralized grid] Row successfully moved from index {0} to {1} on '{2}'", daIndice, aIndice, dgv.Name));
        }

        /// <summary>
        /// Moves the current row up one position. On the first row the target is -1, which
        /// SpostaRiga rejects.
        /// </summary>
        private void SpostaRigaSu(DataGridView dgv, string colonnaID)
        {
            if (dgv.CurrentRow == null)
                return;

            int currentIndex = dgv.CurrentRow.Index;
            SpostaRiga(dgv, currentIndex, currentIndex - 1, colonnaID);
        }

        /// <summary>
        /// Moves the current row down one position. On the last data row the target is past
        /// lastIndex, so SpostaRiga ignores it.
        /// </summary>
        private void SpostaRigaGiu(DataGridView dgv, string colonnaID)
        {
            if (dgv.CurrentRow == null)
                return;

            int currentIndex = dgv.CurrentRow.Index;
            SpostaRiga(dgv, currentIndex, currentIndex + 1, colonnaID);
        }

        /// <summary>
        /// Adds the grip column and the hidden up and down button columns to a grid. The grip check
        /// makes repeated calls harmless. DisplayIndex is set after AddRange so the three columns
        /// show first regardless of the grid's existing columns.
        /// </summary>
        private void ConfiguraColonneSpostamento(DataGridView dgv)
        {
            if (dgv.Columns.Contains("columnGrip"))
                return;

            DataGridViewTextBoxColumn gripColumn = new DataGridViewTextBoxColumn();
            gripColumn.Name = "columnGrip";
            gripColumn.HeaderText = "";
            // NullValue makes the grip glyph appear even on rows whose cell value was never set.
            gripColumn.DefaultCellStyle.NullValue = "⋮⋮";
            gripColumn.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            gripColumn.Width = 20;
            gripColumn.ReadOnly = true;
            gripColumn.SortMode = DataGridViewColumnSortMode.NotSortable;

            DataGridViewButtonColumn upColumn = new DataGridViewButtonColumn();
            upColumn.Name = "columnButtonUp";
            upColumn.HeaderText = "";
            upColumn.Text = "▲";
            upColumn.UseColumnTextForButtonValue = true;
            upColumn.Width = 30;
            upColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
            upColumn.Visible = false;

            DataGridViewButtonColumn downColumn = new DataGridViewButtonColumn();
            downColumn.Name = "columnButtonDown";
            downColumn.HeaderText = "";
            downColumn.Text = "▼";
            downColumn.UseColumnTextForButtonValue = true;
            downColumn.Width = 30;
            downColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
            downColumn.Visible = false;

            dgv.Columns.AddRange(new DataGridViewColumn[] { gripColumn, upColumn, downColumn });
            gripColumn.DisplayIndex = 0;
            upColumn.DisplayIndex = 1;
            downColumn.DisplayIndex = 2;
        }

        /// <summary>
        /// Shows the move cursor only over grip cells of data rows, and resets it everywhere else.
        /// </summary>
        private void DataGridView_MouseMove(object sender, MouseEventArgs e)
        {
            DataGridView grid = sender as DataGridView;
            if (grid == null)
                return;

            DataGridView.HitTestInfo hit = grid.HitTest(e.X, e.Y);
            int rowLimit = grid.AllowUserToAddRows ? grid.Rows.Count - 1 : grid.Rows.Count;

            if (hit.Type == DataGridViewHitTestType.Cell && hit.RowIndex >= 0 && hit.RowIndex < rowLimit && hit.ColumnIndex >= 0
                && grid.Columns[hit.ColumnIndex].Name == "columnGrip")
            {
                grid.Cursor = Cursors.SizeAll;
                return;
            }

            grid.Cursor = Cursors.Default;
        }

        /// <summary>
        /// The external button handlers act on whichever grid holds focus, and do nothing when none
        /// does.
        /// </summary>
        private void ButtonEsternoUp_Click(object sender, EventArgs e)
        {
            DataGridView grid = OttieniGrigliaAttiva();
            if (grid == null || grid.CurrentRow == null)
                return;

            string idColumn = OttieniColonnaID(grid);
            int currentIndex = grid.CurrentRow.Index;
            grid.ClearSelection();
            grid.Rows[currentIndex].Selected = true;
            SpostaRigaSu(grid, idColumn);
        }

        private void ButtonEsternoDown_Click(object sender, EventArgs e)
        {
            DataGridView grid = OttieniGrigliaAttiva();
            if (grid == null || grid.CurrentRow == null)
                return;

            string idColumn = OttieniColonnaID(grid);
            int currentIndex = grid.CurrentRow.Index;
            grid.ClearSelection();
            grid.Rows[currentIndex].Selected = true;
            SpostaRigaGiu(grid, idColumn);
        }

        /// <summary>
        /// Moves the current row straight to index 0 in a single SpostaRiga call, rather than by
        /// repeated single steps.
        /// </summary>
        private void ButtonEsternoUpAll_Click(object sender, EventArgs e)
        {
            DataGridView grid = OttieniGrigliaAttiva();
            if (grid == null || grid.CurrentRow == null)
                return;

            int firstIndex = 0;
            if (grid.CurrentRow.Index == firstIndex)
                return;

            string idColumn = OttieniColonnaID(grid);
            SpostaRiga(grid, grid.CurrentRow.Index, firstIndex, idColumn);
        }

        /// <summary>
        /// Moves the current row to the last data row. It does nothing when there are no data rows
        /// or the row is already last.
        /// </summary>
        private void ButtonEsternoDownAll_Click(object sender, EventArgs e)
        {
            DataGridView grid = OttieniGrigliaAttiva();
            if (grid == null || grid.CurrentRow == null)
                return;

            int lastIndex = grid.AllowUserToAddRows ? grid.Rows.Count - 2 : grid.Rows.Count - 1;
            if (lastIndex < 0 || grid.CurrentRow.Index >= lastIndex)
                return;

            string idColumn = OttieniColonnaID(grid);
            SpostaRiga(grid, grid.CurrentRow.Index, lastIndex, idColumn);
        }

        /// <summary>
        /// Returns the first grid, in this fixed order, whose ContainsFocus is true. It returns
        /// null when focus is outside all of them.
        /// </summary>
        private DataGridView OttieniGrigliaAttiva()
        {
            if (dataGridViewScript.ContainsFocus) return dataGridViewScript;
            if (dataGridViewFiles.ContainsFocus) return dataGridViewFiles;
            if (dataGridViewReg.ContainsFocus) return dataGridViewReg;
            if (dataGridViewMapping.ContainsFocus) return dataGridViewMapping;
            if (dataGridViewDrvSet.ContainsFocus) return dataGridViewDrvSet;
            if (dataGridViewDrvSubst.ContainsFocus) return dataGridViewDrvSubst;
            if (dataGridViewFiletype.ContainsFocus) return dataGridViewFiletype;
            if (dataGridViewPrinters.ContainsFocus) return dataGridViewPrinters;
            if (dataGridViewODBC.ContainsFocus) return dataGridViewODBC;
            return null;
        }

        /// <summary>
        /// Maps a grid to the name of its ID column. A null grid, dataGridViewScript and any
        /// unlisted grid all get columnScriptID.
        /// </summary>
        private string OttieniColonnaID(DataGridView dgv)
        {
            if (dgv == null) return "columnScriptID";
            if (dgv.Name.Equals("dataGridViewReg", StringComparison.OrdinalIgnoreCase)) return "columnRegID";
            if (dgv.Name.Equals("dataGridViewFiles", StringComparison.OrdinalIgnoreCase)) return "columnFilesID";
            if (dgv.Name.Equals("dataGridViewMapping", StringComparison.OrdinalIgnoreCase)) return "columnMappingID";
            if (dgv.Name.Equals("dataGridViewDrvSet", StringComparison.OrdinalIgnoreCase)) return "columnDrvSetID";
            if (dgv.Name.Equals("dataGridViewDrvSubst", StringComparison.OrdinalIgnoreCase)) return "columnDrvSubstID";
            if (dgv.Name.Equals("dataGridViewFiletype", StringComparison.OrdinalIgnoreCase)) return "columnFiletypeID";
            if (dgv.Name.Equals("dataGridViewPrinters", StringComparison.OrdinalIgnoreCase)) return "columnPrintersID";
            if (dgv.Name.Equals("dataGridViewODBC", StringComparison.OrdinalIgnoreCase)) return "columnODBCID";
            return "columnScriptID";
        }

        /// <summary>
        /// Builds a top/up/down/bottom toolbar above a grid and adds it to the grid's parent. The
        /// grid is stored in the toolbar's Tag, and each button's Tag string is read by
        /// PulsantiDirezionali_Click. For example, a grid at (10, 60) that is 800 wide gets a
        /// 470-wide strip placed at (335, 30).
        /// </summary>
        private void InizializzaBarraComandiAutomatica(DataGridView dgv)
        {
            if (dgv == null || dgv.Parent == null)
                return;

            Control container = dgv.Parent;
            int gridTop = dgv.Location.Y;

            ToolStrip toolStrip = new ToolStrip();
            toolStrip.Dock = DockStyle.None;
            toolStrip.GripStyle = ToolStripGripStyle.Hidden;
            toolStrip.BackColor = SystemColors.Control;
            toolStrip.Height = 25;
            toolStrip.Width = dgv.Width - 330;
            toolStrip.Anchor = dgv.Anchor;
            toolStrip.Tag = dgv;
            toolStrip.Renderer = new SpostamentoRigheRenderer();

            ToolStripButton buttonTop = new ToolStripButton { Tag = "UPALL", ToolTipText = "Move Top" };
            ToolStripButton buttonUp = new ToolStripButton { Tag = "UP", ToolTipText = "Move Up" };
            ToolStripButton buttonDown = new ToolStripButton { Tag = "DOWN", ToolTipText = "Move Down" };
            ToolStripButton buttonBottom = new ToolStripButton { Tag = "DOWNALL", ToolTipText = "Move Bottom" };

            foreach (ToolStripButton button in new[] { buttonTop, buttonUp, buttonDown, buttonBottom })
            {
                button.AutoSize = false;
                button.Size = new Size(24, 23);
                button.Margin = new Padding(1, 0, 1, 0);
                button.Click += PulsantiDirezionali_Click;
            }

            toolStrip.Items.AddRange(new ToolStripItem[] { buttonTop, buttonUp, new ToolStripSeparator(), buttonDown, buttonBottom });
            toolStrip.Location = new Point(dgv.Location.X + 325, gridTop - 30);

            container.Controls.Add(toolStrip);
            toolStrip.BringToFront();

            // Entering the grid records it in _grigliaSelezionata.
            dgv.Enter += (s, e) => { _grigliaSelezionata = dgv; };
        }

        /// <summary>
        /// Draws an up or down arrow centred in the clip bounds, optionally with a bar across its
        /// tip for the move-to-top and move-to-bottom variants. For a 24×23 clip, the centre is
        /// (11.5, 11.0). An up arrow with a bar shifts the arrow down by 1: the shaft runs from
        /// y=16 to y=8, the arrowhead wings end at y=12, and the bar sits at y=4.
        /// </summary>
        private void DisegnaFrecciaVettoriale(Graphics graphics, Size size, bool versoAlto, bool conSbarra)
        {
            graphics.SmoothingMode = SmoothingMode.AntiAlias;

            using (Pen pen = new Pen(Color.FromArgb(30, 30, 30), 2f))
            {
                pen.StartCap = LineCap.Round;
                pen.EndCap = LineCap.Round;
                pen.LineJoin = LineJoin.Round;

                float centerX = graphics.ClipBounds.Width / 2f - 0.5f;
                float centerY = graphics.ClipBounds.Height / 2f - 0.5f;

                if (versoAlto)
                {
                    float offset = conSbarra ? 1f : 0f;
                    graphics.DrawLine(pen, centerX, centerY + 4f + offset, centerX, centerY - 4f + offset);
                    graphics.DrawLine(pen, centerX, centerY - 4f + offset, centerX - 4f, centerY + offset);
                    graphics.DrawLine(pen, centerX, centerY - 4f + offset, centerX + 4f, centerY + offset);
                    if (conSbarra)
                        graphics.DrawLine(pen, centerX - 5f, centerY - 7f, centerX + 5f, centerY - 7f);
                }
                else
                {
                    // The down arrow mirrors the up case. The offset of -1 lifts the arrow,
                    // leaving room for the bar at centreY + 7.
                    float offset = conSbarra ? -1f : 0f;
                    graphics.DrawLine(pen, centerX, centerY - 4f + offset, centerX, centerY + 4f + offset);
                    graphics.DrawLine(pen, centerX, centerY + 4f + offset, centerX - 4f, centerY + offset);
                    graphics.DrawLine(pen, centerX, centerY + 4f + offset, centerX + 4f, centerY + offset);
                    if (conSbarra)
                        graphics.DrawLine(pen, centerX - 5f, centerY + 7f, centerX + 5f, centerY + 7f);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
