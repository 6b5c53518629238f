/*
 * Keeps three DataGridView grids (Script, Registry, Files) in step with the files of a shared
 * repository folder, and lets the user reorder their rows. When a file-name cell edit ends, the
 * file is copied under its new name into the folder given by configPathDirectory or configDir,
 * with a prompt before an existing file is overwritten. A separate cleanup deletes each file that
 * no Settings node in the settings XML lists. Row reordering has four entry points (grip drag and
 * drop, the hidden arrow button columns, external buttons and a generated toolbar), and all of
 * them end in SpostaRiga, which moves the row and renumbers the ID column by position. The drag
 * preview index, the drag source index and _grigliaSelezionata are form state shared between these
 * handlers.
 */
using Microsoft.VisualBasic;
using System;
using System.ComponentModel;
using System.Data;
using System.DirectoryServices.AccountManagement;
using System.IO;
using System.Linq;
using System.Resources;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Windows.Forms;
using System.Xml;
using System.Drawing;
using System.Collections.Generic;
using Vdip.Managers;
using Vdip.Utils;
using Vdip.Settings;
using Vdip.LoginForm;
using Vdip.ComputerSystem;
using Vdip.ProfileRepository;
using Vdip.App;
using Garnelix;


public partial class FormConsole : System.Windows.Forms.Form
{
    /// <summary>
    /// Gestisce automaticamente la rinomina e l'inserimento dei file per le griglie Script, Registry e Files.
    /// Applica la logica di protezione unificata ai file legati alle configurazioni.
    /// </summary>
    private void dataGridView_CellEndEdit(object sender, DataGridViewCellEventArgs e)
    {
        // The handler is shared by the three grids. The grid's Name decides which folder and XML
        // element are used, and any name other than the Script and Registry grids is treated as
        // the Files grid.
        System.Windows.Forms.DataGridView grid = (System.Windows.Forms.DataGridView)sender;

        // Identifica il tipo di griglia e il nome univoco dell'intestazione della colonna
        bool isScriptGrid = grid.Name.Equals("dataGridViewScript", StringComparison.OrdinalIgnoreCase);
        bool isRegGrid = grid.Name.Equals("dataGridViewReg", StringComparison.OrdinalIgnoreCase);
        string columnName = !isScriptGrid && !isRegGrid ? "columnRegFilesFilename" : (isScriptGrid ? "columnScriptFile" : (isRegGrid ? "columnRegFile" : "columnRegFilesFilename"));

        // Indice della colonna filename
        int filenameColIndex = 1;

        // The edit is handled when the column has the expected name or sits at collection index 1.
        // The handler leaves only when both tests fail.
        if (grid.Columns[e.ColumnIndex].Name != columnName && e.ColumnIndex != filenameColIndex)
            return;

        if (e.RowIndex < 0 || e.RowIndex >= grid.Rows.Count)
            return;

        DataGridViewCell cell = grid.Rows[e.RowIndex].Cells[e.ColumnIndex];
        if (cell.Value == null) return;

        // Whitespace is trimmed before comparing, so an edit that only adds spaces around an
        // unchanged name counts as unchanged.
        string editedValue = cell.Value.ToString().Trim();
        if (string.IsNullOrEmpty(editedValue)) return;

        // The cell Tag holds the name last accepted for this cell, and an empty Tag marks a row
        // with no recorded name yet. The comparison ignores case, so changing only letter case
        // does nothing.
        string originalValue = cell.Tag?.ToString();
        if (string.Equals(originalValue, editedValue, StringComparison.OrdinalIgnoreCase))
            return;

        bool isNew = string.IsNullOrEmpty(originalValue);

        try
        {
            // tipoStr labels the log entries and the dialog. subFolder names both the disk folder
            // and the XML element that lists files of this kind.
            string tipoStr = isScriptGrid ? "Script" : (isRegGrid ? "Registry" : "Files");
            string subFolder = isScriptGrid ? "Script" : (isRegGrid ? "Registry" : "Files");

            // Recuperiamo l'ID della configurazione in modo sicuro e pulito
            string containerId = "0";
            // containerId stays "0" when nothing is selected. A bound DataRowView gives its
            // ConfigurationId column; any other selected value is used through its text.
            if (comboBoxConfiguration.SelectedIndex != -1 && comboBoxConfiguration.SelectedValue != null)
            {
                if (comboBoxConfiguration.SelectedValue is System.Data.DataRowView dataView)
                    containerId = dataView["ConfigurationId"].ToString();
                else
                    containerId = comboBoxConfiguration.SelectedValue.ToString();
            }

            // Blocco di sicurezza per prevenire ID non validi
            if (string.IsNullOrEmpty(containerId) || containerId.Contains("DataRowView"))
            {
                // An empty id, or one whose text contains DataRowView, becomes "0". The id is used
                // later in the XPath lookup and in the rename suffix.
                containerId = "0";
            }

            // Se il valore originale è nullo, tentiamo un ripristino avanzato tramite lookup diretto di riga e ID in XML
            if (isNew)
            {
                // With no Tag, the previous name is looked up in the settings XML. The lookup
                // takes the Settings element whose containerId attribute matches, then the File at
                // the same position as the edited row under its Script, Registry or Files element.
                // A missing or empty XML file, or a row index beyond the listed files, skips the
                // lookup.
                string xmlFullPath = System.IO.Path.Combine(configDir, settingsFileName);
                if (System.IO.File.Exists(xmlFullPath) && new System.IO.FileInfo(xmlFullPath).Length > 0)
                {
                    System.Xml.XmlDocument docRestore = new System.Xml.XmlDocument();
                    docRestore.Load(xmlFullPath);
                    System.Xml.XmlNode cNode = docRestore.DocumentElement?.SelectSingleNode($"Settings[@containerId='{containerId}']");
                    if (cNode != null)
                    {
                        System.Xml.XmlNodeList fileNodes = cNode.SelectNodes($".//{subFolder}/File");
                        if (fileNodes != null && e.RowIndex < fileNodes.Count)
                        {
                            originalValue = fileNodes[e.RowIndex].InnerText;
                        }
                    }
                }

                // No recorded name was found, so the edited name itself becomes the original, and
                // the check below then only stores it in the Tag. For example, typing a.ps1 in a
                // new Script row with no matching XML entry creates or copies no file.
                if (string.IsNullOrEmpty(originalValue))
                {
                    originalValue = editedValue;
                }
            }

            if (string.Equals(originalValue, editedValue, StringComparison.OrdinalIgnoreCase))
            {
                cell.Tag = editedValue;
                return;
            }

            // Il percorso "Files" dentro ConfigPath contiene la repository condivisa canonica per TUTTE le configurazioni
            string logicalConfigDir = configPathDirectory ?? configDir;
            // The folder is the shared repository when configPathDirectory is set, otherwise
            // configDir, plus the subfolder for this kind. It does not depend on containerId, so
            // names from different configurations land in the same folder.
            string configFolderPath = System.IO.Path.Combine(logicalConfigDir, subFolder);
            string oldFilePath = System.IO.Path.Combine(configFolderPath, originalValue);
            string newFilePath = System.IO.Path.Combine(configFolderPath, editedValue);

            // Registry grid edits skip every disk step below and only update the cell, its Tag and
            // the log.
            if (!isRegGrid)
            {
                if (!System.IO.Directory.Exists(configFolderPath))
                    System.IO.Directory.CreateDirectory(configFolderPath);

                // Protezione unificata per i file legati alle configurazioni
                if (System.IO.File.Exists(newFilePath))
                {
                    // On a name clash the suffixed alternative is built by inserting an underscore
                    // and the container id before the extension. For example, setup.ps1 with
                    // container 7 becomes setup_7.ps1.
                    string fileNameNoExt = System.IO.Path.GetFileNameWithoutExtension(editedValue);
                    string ext = System.IO.Path.GetExtension(editedValue);

                    // In caso di rinomina si aggiunge sempre il suffisso _ID
                    string genericBasedName = fileNameNoExt + "_" + containerId + ext;
                    // The dialog defaults to No (Button2), so pressing Enter keeps the existing
                    // file and takes the suffixed name.
                    System.Windows.Forms.DialogResult dr = System.Windows.Forms.MessageBox.Show(
                        "A file with the same name ('" + editedValue + "') already exists in one of the current configurations.\n\n" +
                        "Do you want to overwrite it?\n\n" +
                        "If you choose NO, the file will be renamed to: '" + genericBasedName + "'",
                        "Warning - Existing " + tipoStr,
                        MessageBoxButtons.YesNo,
                        MessageBoxIcon.Exclamation,
                        MessageBoxDefaultButton.Button2,
                        MessageBoxOptions.DefaultDesktopOnly);

                    // Yes leaves editedValue and newFilePath unchanged, and the overwriting copy
                    // below replaces the existing file. The suffixed name chosen by No is not
                    // checked again before the copy.
                    if (dr == System.Windows.Forms.DialogResult.No)
                    {
                        editedValue = genericBasedName;
                        newFilePath = System.IO.Path.Combine(configFolderPath, editedValue);
                    }
                }

                // Operazioni fisiche di file sul disco
                if (System.IO.File.Exists(oldFilePath))
                {
                    // The file is copied, not moved, so the old name stays on disk until
                    // EseguiPuliziaFileOrfaniDalDisco deletes it once the XML no longer lists it.
                    // When the old file is missing, an empty file is written under the new name
                    // instead.
                    System.IO.File.Copy(oldFilePath, newFilePath, true);
                }
                else
                {
                    // Crea un file vuoto se l'originale non esiste
                    System.IO.File.WriteAllText(newFilePath, "");
                }
            }

            // The cell text differs from editedValue only when a suffix was added above. The Tag
            // then records the final name, so a later edit compares against it.
            if (cell.Value?.ToString() != editedValue)
            {
                cell.Value = editedValue;
            }
            cell.Tag = editedValue;
            LogWriter.LogWrite(tipoStr + "Edit UI: New file successfully inserted/copied to disk as " + editedValue);
        }
        catch (Exception ex)
        {
            LogWriter.LogWrite(LogType.Error, "Centralized grid Edit error: " + ex.ToString());
            MessageBox.Show("Errore durante la modifica: " + ex.Message, "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
            // On any failure the cell goes back to originalValue. In the new-row case this is the
            // name found in the XML or the edited text itself. The Tag is not reset here.
            cell.Value = originalValue;
        }
    }

    /// <summary>
    /// Pulisce la cartella ConfigPath eliminando fisicamente i file non presenti nell'XML delle impostazioni
    /// </summary>
    private void EseguiPuliziaFileOrfaniDalDisco()
    {
        try
        {
            string xmlFilePath = System.IO.Path.Combine(configDir, settingsFileName);
            // Without a non-empty settings file, no file is deleted.
            if (!System.IO.File.Exists(xmlFilePath) || new System.IO.FileInfo(xmlFilePath).Length == 0) return;

            System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
            xmlDoc.Load(xmlFilePath);

            // Raccolta dei nomi dei file contemporaneamente utilizzati in tutto l'XML (in qualsiasi Setting)
            HashSet<string> validFilesNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            HashSet<string> validScriptsNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            HashSet<string> validRegNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            // The // paths match File elements at any depth, so every Settings node contributes,
            // not only the selected configuration. Names are trimmed and the sets ignore case, so
            // Setup.PS1 on disk is kept when setup.ps1 is listed.
            System.Xml.XmlNodeList versionFileNodes = xmlDoc.SelectNodes("//Files/File");
            if (versionFileNodes != null)
                foreach (System.Xml.XmlNode node in versionFileNodes) if (!string.IsNullOrEmpty(node.InnerText)) validFilesNames.Add(node.InnerText.Trim());

            System.Xml.XmlNodeList versionScriptNodes = xmlDoc.SelectNodes("//Script/File");
            if (versionScriptNodes != null)
                foreach (System.Xml.XmlNode node in versionScriptNodes) if (!string.IsNullOrEmpty(node.InnerText)) validScriptsNames.Add(node.InnerText.Trim());

            System.Xml.XmlNodeList versionRegNodes = xmlDoc.SelectNodes("//Registry/File");
            if (versionRegNodes != null)
                foreach (System.Xml.XmlNode node in versionRegNodes) if (!string.IsNullOrEmpty(node.InnerText)) validRegNames.Add(node.InnerText.Trim());

            // Trova il percorso base canonico di salvataggio fisico repository
            string logicalConfigDir = configPathDirectory ?? configDir;

            // 1. Pulisce fisicamente la cartella ConfigPath\Files
            string filesFolder = System.IO.Path.Combine(logicalConfigDir, "Files");
            // Each top-level file in the Files folder whose name is not in its set is deleted;
            // subfolders are not scanned. If the XML lists no Files entries, every file in that
            // folder is deleted.
            if (System.IO.Directory.Exists(filesFolder))
            {
                string[] filesOnDisk = System.IO.Directory.GetFiles(filesFolder);
                foreach (string fp in filesOnDisk)
                {
                    string fn = System.IO.Path.GetFileName(fp);
                    if (!validFilesNames.Contains(fn))
                    {
                        System.IO.File.Delete(fp);
                        LogWriter.LogWrite(LogType.Warning, "Files Cleanup: Orphaned file deleted from disk (not present in XML) -> " + fn);
                    }
                }
            }

            // 2. Pulisce fisicamente la cartella ConfigPath\Script
            string scriptFolder = System.IO.Path.Combine(logicalConfigDir, "Script");
            // The Script folder is checked only against Script entries, so a name listed under
            // Files does not keep a file here.
            if (System.IO.Directory.Exists(scriptFolder))
            {
                string[] filesOnDisk = System.IO.Directory.GetFiles(scriptFolder);
                foreach (string fp in filesOnDisk)
                {
                    string fn = System.IO.Path.GetFileName(fp);
                    if (!validScriptsNames.Contains(fn))
                    {
                        System.IO.File.Delete(fp);
                        LogWriter.LogWrite(LogType.Warning, "Script Cleanup: Orphaned script deleted from disk (not present in XML) -> " + fn);
                    }
                }
            }

            // 3. Pulisce fisicamente la cartella ConfigPath\Registry
            string regFolder = System.IO.Path.Combine(logicalConfigDir, "Registry");
            // Registry files are kept only when listed under a Registry element.
            if (System.IO.Directory.Exists(regFolder))
            {
                string[] filesOnDisk = System.IO.Directory.GetFiles(regFolder);
                foreach (string fp in filesOnDisk)
                {
                    string fn = System.IO.Path.GetFileName(fp);
                    if (!validRegNames.Contains(fn))
                    {
                        System.IO.File.Delete(fp);
                        LogWriter.LogWrite(LogType.Warning, "Registry Cleanup: Orphaned registry file deleted from disk (not present in XML) -> " + fn);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // One exception, such as a locked file, ends the whole pass. Files not yet visited in
            // this folder and in the later folders stay on disk, and the error is only logged.
            LogWriter.LogWrite(LogType.Error, "Error during global cleanup of orphaned files: " + ex.ToString());
        }
    }

    /// <summary>
    /// Aggiorna fisicamente il numero intero progressivo ID di ciascuna riga della griglia
    /// basandosi sulla posizione attuale.
    /// </summary>
    private void AggiornaIDProgressivi(System.Windows.Forms.DataGridView dgv, string nomeColonnaID)
    {
        // IDs are the zero-based row positions stored as text. After the row at index 3 moves to
        // the top, the four rows read 0, 1, 2, 3 in their new order. The placeholder row for new
        // rows is skipped, and the ID is written only when the grid has the named column.
        foreach (System.Windows.Forms.DataGridViewRow row in dgv.Rows)
        {
            if (row.IsNewRow) continue;

            if (dgv.Columns.Contains("columnGrip"))
            {
                // The grip glyph is written on each row too, the same text as the column's
                // NullValue set in ConfiguraColonneSpostamento.
                row.Cells["columnGrip"].Value = "⋮⋮"; // Mantiene fissa la maniglia visiva
            }

            if (dgv.Columns.Contains(nomeColonnaID))
            {
                row.Cells[nomeColonnaID].Value = row.Index.ToString();
            }
        }
    }

    #region Supporto Drag & Drop e Frecce vettoriali (3 Griglie)
    /// <summary>
    /// Rileva la presenza di drag sopra la griglia e pilota l'indicatore visivo di previsualizzazione dell'inserimento.
    /// </summary>
    private void DataGridView_DragOver(object sender, DragEventArgs e)
    {
        DataGridView dgv = sender as DataGridView;
        if (dgv == null) return;

        // Move is allowed over the whole grid, whatever data is being dragged.
        e.Effect = DragDropEffects.Move;

        // Calcola dinamicamente il target basandosi sulla coordinata X, Y attuale rispetto alla griglia
        Point clientPoint = dgv.PointToClient(new Point(e.X, e.Y));
        DataGridView.HitTestInfo hit = dgv.HitTest(clientPoint.X, clientPoint.Y);

        int targetIndex = -1;
        // Over a cell or row header, the target is that row. Below the rows, the target becomes
        // the last real row: with AllowUserToAddRows and five rows counted, that is index 3, since
        // index 4 is the placeholder for new rows.
        if (hit.Type == DataGridViewHitTestType.Cell || hit.Type == DataGridViewHitTestType.RowHeader)
        {
            targetIndex = hit.RowIndex;
        }
        else if (clientPoint.Y > dgv.ColumnHeadersHeight)
        {
            // Se il mouse è in coda alla griglia al di fuori delle righe, determina l'ultima riga reale
            int lastRowIndex = dgv.AllowUserToAddRows ? dgv.Rows.Count - 2 : dgv.Rows.Count - 1;
            if (lastRowIndex >= 0)
                targetIndex = lastRowIndex;
        }

        // The grid is invalidated only when the target changes, not on every DragOver event.
        // RowPostPaint draws the line from _previewDropRowIndex.
        if (_previewDropRowIndex != targetIndex)
        {
            _previewDropRowIndex = targetIndex;
            dgv.Invalidate(); // Forza la ripassata del RowPostPaint per mostrare la linea highlight dinamica
        }
    }

    /// <summary>
    /// Annulla la previsualizzazione quando il mouse abbandona la griglia
    /// senza completare il rilascio del drop.
    /// </summary>
    private void DataGridView_DragLeave(object sender, EventArgs e)
    {
        DataGridView dgv = sender as DataGridView;
        if (dgv == null) return;

        // -1 is the no-drag value that RowPostPaint tests for, so the line disappears on the next
        // paint.
        _previewDropRowIndex = -1;
        dgv.Invalidate();
    }


    /// <summary>
    /// Gestisce il rilascio del drag riordinando le righe tramite la variabile d'istanza rowIndexFromMouseDown.
    /// </summary>
    private void DataGridView_DragDrop(object sender, DragEventArgs e)
    {
        DataGridView dgv = sender as DataGridView;
        if (dgv == null) return;

        try
        {
            Point clientPoint = dgv.PointToClient(new Point(e.X, e.Y));
            // Only the row under the pointer counts here. A drop below the rows or on the headers
            // gives -1 and leaves the order unchanged, even where DragOver showed the last row as
            // target.
            int rowIndexOfItemUnderMouse = dgv.HitTest(clientPoint.X, clientPoint.Y).RowIndex;

            int lastRowIndex = dgv.AllowUserToAddRows ? dgv.Rows.Count - 2 : dgv.Rows.Count - 1;

            if (rowIndexOfItemUnderMouse >= 0 &&
                rowIndexOfItemUnderMouse <= lastRowIndex &&
                rowIndexFromMouseDown != rowIndexOfItemUnderMouse)
            {
                // The dropped row only confirms that a DataGridViewRow was dragged. The source
                // position comes from rowIndexFromMouseDown, which CellMouseDown sets.
                DataGridViewRow draggedRow = e.Data.GetData(typeof(DataGridViewRow)) as DataGridViewRow;
                if (draggedRow == null) return;

                // The ID column is picked from the grid name, with the Script column as default,
                // the same mapping as OttieniColonnaID.
                string colonnaID = "columnScriptID";
                if (dgv.Name.Equals("dataGridViewReg", StringComparison.OrdinalIgnoreCase)) colonnaID = "columnRegID";
                else if (dgv.Name.Equals("dataGridViewFiles", StringComparison.OrdinalIgnoreCase)) colonnaID = "columnFilesID";

                SpostaRiga(dgv, rowIndexFromMouseDown, rowIndexOfItemUnderMouse, colonnaID);
                LogWriter.LogWrite("[Centralized grid] Drag & Drop completed on '" + dgv.Name + "'.");
            }
        }
        catch (Exception ex)
        {
            LogWriter.LogWrite(LogType.Error, "[Centralized grid] Unhandled error in DragDrop of grid '" + dgv.Name + "': " + ex.ToString());
        }
        finally
        {
            // Cancella la previsualizzazione al termine del processo, a prescindere dal risultato
            _previewDropRowIndex = -1;
            dgv.Invalidate();
        }
    }

    /// <summary>
    /// Evento del DataGridView che disegna una linea sottile sul bordo superiore della riga designata
    /// qualora essa sia il target del drag & drop previsto.
    /// </summary>
    private void DataGridView_RowPostPaint(object sender, DataGridViewRowPostPaintEventArgs e)
    {
        DataGridView dgv = sender as DataGridView;
        if (dgv == null) return;

        // Se non vi è alcun drag in corso, esce immediatamente
        if (_previewDropRowIndex == -1) return;

        // The line is drawn on the top edge of the target row, marking a place above it. It starts
        // after the row headers when they are shown and runs to the grid's full width.
        if (e.RowIndex == _previewDropRowIndex)
        {
            using (Pen pen = new Pen(System.Drawing.SystemColors.Highlight, 2.5f))
            {
                int lineY = e.RowBounds.Top;
                int startX = dgv.RowHeadersVisible ? dgv.RowHeadersWidth : 0;
                int endX = dgv.Width;
                e.Graphics.DrawLine(pen, startX, lineY, endX, lineY);
            }
        }
    }

    /// <summary>
    /// Inizializza l'avvio di drag & drop catturando l'indice della riga sorgente al click sul grip.
    /// </summary>
    private void DataGridView_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
    {
        DataGridView dgv = sender as DataGridView;
        if (dgv == null) return;

        // This bound is exclusive, so the placeholder row for new rows is never a drag source. For
        // example, 4 rows with AllowUserToAddRows allow indices 0 to 2.
        int lastValidRowIndex = dgv.AllowUserToAddRows ? dgv.Rows.Count - 1 : dgv.Rows.Count;

        if (e.RowIndex >= 0 && e.RowIndex < lastValidRowIndex && e.ColumnIndex >= 0)
        {
            if (dgv.Columns[e.ColumnIndex].Name == "columnGrip" && e.Button == MouseButtons.Left)
            {
                // The source index is stored before the drag starts, because DataGridView_DragDrop
                // reads it instead of the dropped data.
                rowIndexFromMouseDown = e.RowIndex;

                // Forza la riga sorgente come l'unica attiva
                dgv.ClearSelection();
                dgv.Rows[e.RowIndex].Selected = true;

                // DoDragDrop does not return until the drag ends, so the DragOver, DragDrop and
                // RowPostPaint handlers run while this call is still waiting.
                dgv.DoDragDrop(dgv.Rows[e.RowIndex], DragDropEffects.Move);
            }
        }
    }

    /// <summary>
    /// Gestisce I clic dei pulsanti freccia integrati direttamente nel DataGridView.
    /// </summary>
    private void DataGridView_CellContentClick(object sender, DataGridViewCellEventArgs e)
    {
        DataGridView dgv = sender as DataGridView;
        if (dgv == null) return;

        if (e.RowIndex < 0 || e.ColumnIndex < 0) return;

        string colonnaNome = dgv.Columns[e.ColumnIndex].Name;
        string colonnaID = "columnScriptID";
        if (dgv.Name.Equals("dataGridViewReg", StringComparison.OrdinalIgnoreCase)) colonnaID = "columnRegID";
        else if (dgv.Name.Equals("dataGridViewFiles", StringComparison.OrdinalIgnoreCase)) colonnaID = "columnFilesID";

        if (colonnaNome == "columnButtonUp" || colonnaNome == "columnButtonDown")
        {
            // The clicked row is made current and selected before moving, because SpostaRigaSu and
            // SpostaRigaGiu move dgv.CurrentRow rather than the clicked index.
            dgv.Focus();
            dgv.CurrentCell = dgv.Rows[e.RowIndex].Cells[e.ColumnIndex];

            dgv.ClearSelection();
            dgv.Rows[e.RowIndex].Selected = true;

            if (colonnaNome == "columnButtonUp")
            {
                SpostaRigaSu(dgv, colonnaID);
            }
            else if (colonnaNome == "columnButtonDown")
            {
                SpostaRigaGiu(dgv, colonnaID);
            }
        }
        else
        {
            // Avvia la modifica solo se la colonna cliccata non è in sola lettura
            if (!dgv.Columns[e.ColumnIndex].ReadOnly)
            {
                // Any other editable cell enters edit mode on the first click. false leaves its
                // text unselected.
                dgv.BeginEdit(false);
            }
        }
    }

    /// <summary>
    /// Moves one row from daIndice to aIndice and renumbers the ID column. Both indices must lie
    /// between 0 and the last real row and differ; otherwise nothing happens, which makes Up on the
    /// first row or Down on the last row harmless for every caller.
    /// </summary>
    private void SpostaRiga(DataGridView dgv, int daIndice, int aIndice, string colonnaID)
    {
        int ultimoIndiceValido = dgv.AllowUserToAddRows ? dgv.Rows.Count - 2 : dgv.Rows.Count - 1;

        if (!(daIndice >= 0 && daIndice <= ultimoIndiceValido &&
              aIndice >= 0 && aIndice <= ultimoIndiceValido &&
              daIndice != aIndice)) return;

        // A pending edit is committed first, so the moved row carries the edited value.
        if (dgv.IsCurrentCellInEditMode)
        {
            dgv.EndEdit(DataGridViewDataErrorContexts.Commit);
        }

        // The current column is remembered for restoring focus after the move. The current cell is
        // then cleared so the row being removed is not the current one.
        int colonnaFocusIndex = dgv.CurrentCell?.ColumnIndex ?? 0;
        dgv.CurrentCell = null;

        // A hidden column cannot hold the current cell, so the first visible column is used
        // instead.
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

        try
        {
            // The edit handler is detached from all three grids while the row is removed and
            // reinserted, so cell changes during the move do not run the file rename logic. The
            // finally block adds it back to each grid even when the move throws.
            dataGridViewScript.CellEndEdit -= dataGridView_CellEndEdit;
            dataGridViewFiles.CellEndEdit -= dataGridView_CellEndEdit;
            dataGridViewReg.CellEndEdit -= dataGridView_CellEndEdit;

            var rigaSpostata = dgv.Rows[daIndice];
            // After RemoveAt the later rows shift up, so inserting at aIndice leaves the row at
            // that final position. For example, A,B,C,D with a move from 0 to 2 gives B,C,A,D.
            dgv.Rows.RemoveAt(daIndice);
            dgv.Rows.Insert(aIndice, rigaSpostata);
        }
        finally
        {
            dataGridViewScript.CellEndEdit += dataGridView_CellEndEdit;
            dataGridViewFiles.CellEndEdit += dataGridView_CellEndEdit;
            dataGridViewReg.CellEndEdit += dataGridView_CellEndEdit;
        }

        // Focus and selection are restored through BeginInvoke, so they run after the current
        // event finishes. The check covers a grid that was disposed or lost rows in the meantime.
        this.BeginInvoke((Action)(() =>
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

        // Renumbering runs immediately, before the posted selection update.
        AggiornaIDProgressivi(dgv, colonnaID);
        LogWriter.LogWrite(string.Format("[Centralized grid] Row successfully moved from index {0} to {1} on '{2}'", daIndice, aIndice, dgv.Name));
    }

    private void SpostaRigaSu(DataGridView dgv, string colonnaID)
    {
        if (dgv.CurrentRow == null) return;
        int indiceAttuale = dgv.CurrentRow.Index;
        // On the first row the target is -1, which SpostaRiga rejects.
        int nuovoIndice = indiceAttuale - 1;
        SpostaRiga(dgv, indiceAttuale, nuovoIndice, colonnaID);
    }

    private void SpostaRigaGiu(DataGridView dgv, string colonnaID)
    {
        if (dgv.CurrentRow == null) return;
        int indiceAttuale = dgv.CurrentRow.Index;
        // On the last real row the target passes the last valid index, which SpostaRiga rejects.
        int nuovoIndice = indiceAttuale + 1;
        SpostaRiga(dgv, indiceAttuale, nuovoIndice, colonnaID);
    }

    private void ConfiguraColonneSpostamento(DataGridView dgv)
    {
        // The existence check means repeated calls add the three columns only once.
        if (dgv.Columns.Contains("columnGrip")) return;

        // Creazione colonna maniglia standard a sfondo piatto senza animazione hover
        DataGridViewTextBoxColumn gripCol = new DataGridViewTextBoxColumn();
        gripCol.Name = "columnGrip";
        gripCol.HeaderText = "";
        // NullValue shows the grip glyph even in rows whose cell was never given a value.
        gripCol.DefaultCellStyle.NullValue = "⋮⋮";
        gripCol.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
        gripCol.Width = 20;
        gripCol.ReadOnly = true;
        gripCol.SortMode = DataGridViewColumnSortMode.NotSortable;

        DataGridViewButtonColumn upBtn = new DataGridViewButtonColumn();
        upBtn.Name = "columnButtonUp";
        upBtn.HeaderText = "";
        upBtn.Text = "▲";
        upBtn.UseColumnTextForButtonValue = true;
        upBtn.Width = 30;
        upBtn.SortMode = DataGridViewColumnSortMode.NotSortable;
        upBtn.Visible = false; // Nasconde visivamente la colonna pulsanti interna rimpiazzata funzionalmente dalla toolbar

        DataGridViewButtonColumn downBtn = new DataGridViewButtonColumn();
        downBtn.Name = "columnButtonDown";
        downBtn.HeaderText = "";
        downBtn.Text = "▼";
        downBtn.UseColumnTextForButtonValue = true;
        downBtn.Width = 30;
        downBtn.SortMode = DataGridViewColumnSortMode.NotSortable;
        downBtn.Visible = false; // Nasconde visivamente la colonna pulsanti interna rimpiazzata funzionalmente dalla toolbar

        // The columns are added at the end of the collection, so their collection indices follow
        // the existing columns. DisplayIndex only moves them to the left side of the view.
        dgv.Columns.AddRange(new DataGridViewColumn[] { gripCol, upBtn, downBtn });
        gripCol.DisplayIndex = 0;
        upBtn.DisplayIndex = 1;
        downBtn.DisplayIndex = 2;
    }

    private void DataGridView_MouseMove(object sender, MouseEventArgs e)
    {
        DataGridView dgv = sender as DataGridView;
        if (dgv == null) return;

        DataGridView.HitTestInfo hit = dgv.HitTest(e.X, e.Y);
        // The bound is exclusive, as in CellMouseDown. The SizeAll cursor appears only on grip
        // cells of real rows, and every other mouse move sets the default cursor back.
        int ultimoIndiceVisibile = dgv.AllowUserToAddRows ? dgv.Rows.Count - 1 : dgv.Rows.Count;

        if (hit.Type == DataGridViewHitTestType.Cell && hit.RowIndex >= 0 && hit.RowIndex < ultimoIndiceVisibile && hit.ColumnIndex >= 0)
        {
            if (dgv.Columns[hit.ColumnIndex].Name == "columnGrip")
            {
                // Impostazione visiva statica e più semplice del cursore trascinabile/spostabile multidirezionale
                dgv.Cursor = Cursors.SizeAll;
                return;
            }
        }
        dgv.Cursor = Cursors.Default;
    }


    // --- EVENT HANDLERS ESTERNI ---
    private void ButtonEsternoUp_Click(object sender, EventArgs e)
    {
        // The grid is the one holding focus, checked in the order Script, Files, Registry. With
        // none focused, the click does nothing.
        DataGridView dgvAttiva = OttieniGrigliaAttiva();
        if (dgvAttiva == null || dgvAttiva.CurrentRow == null) return;
        string colonnaID = OttieniColonnaID(dgvAttiva);

        // Forza visualmente la maschera di selezione della riga attiva attuale
        int indiceRigaAttuale = dgvAttiva.CurrentRow.Index;
        dgvAttiva.ClearSelection();
        dgvAttiva.Rows[indiceRigaAttuale].Selected = true;

        SpostaRigaSu(dgvAttiva, colonnaID);
    }

    private void ButtonEsternoDown_Click(object sender, EventArgs e)
    {
        // Works like the Up handler, but moves one place down.
        DataGridView dgvAttiva = OttieniGrigliaAttiva();
        if (dgvAttiva == null || dgvAttiva.CurrentRow == null) return;
        string colonnaID = OttieniColonnaID(dgvAttiva);

        // Forza visualmente la maschera di selezione della riga attiva attuale
        int indiceRigaAttuale = dgvAttiva.CurrentRow.Index;
        dgvAttiva.ClearSelection();
        dgvAttiva.Rows[indiceRigaAttuale].Selected = true;

        SpostaRigaGiu(dgvAttiva, colonnaID);
    }

    private void ButtonEsternoUpAll_Click(object sender, EventArgs e)
    {
        DataGridView dgvAttiva = OttieniGrigliaAttiva();
        if (dgvAttiva == null || dgvAttiva.CurrentRow == null) return;

        int rowMin = 0;
        // A single SpostaRiga call sends the row straight to index 0, and every row above it moves
        // down by one. For example, row 3 of A,B,C,D gives D,A,B,C.
        if (dgvAttiva.CurrentRow.Index == rowMin) return;

        string colonnaID = OttieniColonnaID(dgvAttiva);
        // The row is moved straight to the top in a single move.
        if (dgvAttiva.CurrentRow != null && dgvAttiva.CurrentRow.Index > rowMin)
        {
            SpostaRiga(dgvAttiva, dgvAttiva.CurrentRow.Index, rowMin, colonnaID);
        }
    }

    private void ButtonEsternoDownAll_Click(object sender, EventArgs e)
    {
        DataGridView dgvAttiva = OttieniGrigliaAttiva();
        if (dgvAttiva == null || dgvAttiva.CurrentRow == null) return;

        // rowMax is the last real row, skipping the placeholder for new rows. An empty grid gives
        // -1, and the click is ignored.
        int rowMax = dgvAttiva.AllowUserToAddRows ? dgvAttiva.Rows.Count - 2 : dgvAttiva.Rows.Count - 1;
        if (rowMax < 0 || dgvAttiva.CurrentRow.Index >= rowMax) return;

        string colonnaID = OttieniColonnaID(dgvAttiva);
        if (dgvAttiva.CurrentRow != null && dgvAttiva.CurrentRow.Index < rowMax)
        {
            SpostaRiga(dgvAttiva, dgvAttiva.CurrentRow.Index, rowMax, colonnaID);
        }
    }

    private System.Windows.Forms.DataGridView OttieniGrigliaAttiva()
    {
        // ContainsFocus is also true when a child control, such as a cell editing box, has focus.
        if (dataGridViewScript.ContainsFocus) return dataGridViewScript;
        if (dataGridViewFiles.ContainsFocus) return dataGridViewFiles;
        if (dataGridViewReg.ContainsFocus) return dataGridViewReg;

        return null; // Nessuna griglia in focus
    }

    private string OttieniColonnaID(System.Windows.Forms.DataGridView dgv)
    {
        if (dgv.Name.Equals("dataGridViewReg", StringComparison.OrdinalIgnoreCase)) return "columnRegID";
        if (dgv.Name.Equals("dataGridViewFiles", StringComparison.OrdinalIgnoreCase)) return "columnFilesID";
        // Any grid name other than the Registry and Files grids maps to the Script ID column.
        return "columnScriptID";
    }

    private void InizializzaBarraComandiAutomatica(DataGridView dgv)
    {
        // A grid without a parent gets no toolbar, since the strip is added to the parent's
        // controls.
        if (dgv == null || dgv.Parent == null) return;

        // Contenitore che ospita la griglia
        System.Windows.Forms.Control contenitoreParent = dgv.Parent;

        // La barra degli strumenti viene posizionata sopra la griglia
        int yToolBar = dgv.Location.Y;

        ToolStrip toolStrip = new ToolStrip();
        toolStrip.Dock = DockStyle.None;
        toolStrip.GripStyle = ToolStripGripStyle.Hidden;
        toolStrip.BackColor = System.Drawing.SystemColors.Control;
        toolStrip.Height = 25;
        // The width is the grid width minus 330. With the strip placed 325 pixels right of the
        // grid's left edge, it ends 5 pixels inside the grid's right edge.
        toolStrip.Width = dgv.Width - 330;
        // Copying the grid's Anchor makes the strip follow form resizing the same way the grid
        // does.
        toolStrip.Anchor = dgv.Anchor;
        // Tag keeps the grid, so PulsantiDirezionali_Click can find which grid a button belongs
        // to.
        toolStrip.Tag = dgv;

        // Assegnazione del renderizzatore personalizzato per le frecce vettoriali a tutte le griglie
        toolStrip.Renderer = new SpostamentoRigheRenderer();

        // The Tag strings select the move in PulsantiDirezionali_Click. The buttons get no Text or
        // Image here.
        ToolStripButton btnUpAll = new ToolStripButton() { Tag = "UPALL", ToolTipText = "Move Top" };
        ToolStripButton btnUp = new ToolStripButton() { Tag = "UP", ToolTipText = "Move Up" };
        ToolStripButton btnDown = new ToolStripButton() { Tag = "DOWN", ToolTipText = "Move Down" };
        ToolStripButton btnDownAll = new ToolStripButton() { Tag = "DOWNALL", ToolTipText = "Move Bottom" };

        btnUp.AutoSize = btnDown.AutoSize = btnDownAll.AutoSize = btnUpAll.AutoSize = false;
        btnUp.Size = btnDown.Size = btnDownAll.Size = btnUpAll.Size = new Size(24, 23);
        btnUp.Margin = btnDown.Margin = btnDownAll.Margin = btnUpAll.Margin = new Padding(1, 0, 1, 0);

        btnUp.Click += PulsantiDirezionali_Click;
        btnUpAll.Click += PulsantiDirezionali_Click;
        btnDown.Click += PulsantiDirezionali_Click;
        btnDownAll.Click += PulsantiDirezionali_Click;

        toolStrip.Items.Add(btnUpAll);
        toolStrip.Items.Add(btnUp);
        toolStrip.Items.Add(new ToolStripSeparator());
        toolStrip.Items.Add(btnDown);
        toolStrip.Items.Add(btnDownAll);

        // The strip sits 30 pixels above the grid's top edge, inside the same parent.
        toolStrip.Location = new Point(dgv.Location.X + 325, yToolBar - 30);
        contenitoreParent.Controls.Add(toolStrip);
        toolStrip.BringToFront();

        // Entering the grid records it in _grigliaSelezionata, the fallback used when a button's
        // strip has no grid in its Tag.
        dgv.Enter += (s, e) =>
        {
            _grigliaSelezionata = dgv;
        };
    }

    private void DisegnaFrecciaVettoriale(Graphics g, Size size, bool versoAlto, bool conSbarra)
    {
        g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

        // Colore grigio scuro uniforme con lo stile Windows standard
        using (Pen blackPen = new Pen(Color.FromArgb(30, 30, 30), 2.0f))
        {
            blackPen.StartCap = System.Drawing.Drawing2D.LineCap.Round;
            blackPen.EndCap = System.Drawing.Drawing2D.LineCap.Round;
            blackPen.LineJoin = System.Drawing.Drawing2D.LineJoin.Round;

            // Calcolo del centro in base all'area di disegno del pulsante
            float cx = g.ClipBounds.Width / 2.0f - 0.5f;
            float centroY = g.ClipBounds.Height / 2.0f - 0.5f;

            if (versoAlto)
            {
                // Freccia Su centrata + sbarretta superiore
                float flechaShiftY = conSbarra ? 1.0f : 0.0f;
                // The shaft is 8 pixels long, and each wing goes 4 pixels sideways and 4 back.
                // When the bar is drawn, the arrow moves 1 pixel away from it to leave a gap.
                g.DrawLine(blackPen, cx, (centroY + 4.0f) + flechaShiftY, cx, (centroY - 4.0f) + flechaShiftY);   // Asta verticale
                g.DrawLine(blackPen, cx, (centroY - 4.0f) + flechaShiftY, (cx - 4.0f), (centroY - 0.0f) + flechaShiftY);  // Freccia sinistra
                g.DrawLine(blackPen, cx, (centroY - 4.0f) + flechaShiftY, (cx + 4.0f), (centroY - 0.0f) + flechaShiftY);  // Freccia destra

                if (conSbarra)
                    g.DrawLine(blackPen, cx - 5.0f, (centroY - 7.0f), cx + 5.0f, (centroY - 7.0f)); // Sbarretta top
            }
            else
            {
                // Freccia Giù centrata + sbarretta inferiore
                float flechaShiftY = conSbarra ? -1.0f : 0.0f;
                // Mirror of the up arrow: the head points down, the bar sits 7 pixels below
                // centre, and the arrow shifts 1 pixel up when the bar is drawn.
                g.DrawLine(blackPen, cx, (centroY - 4.0f) + flechaShiftY, cx, (centroY + 4.0f) + flechaShiftY);   // Asta verticale
                g.DrawLine(blackPen, cx, (centroY + 4.0f) + flechaShiftY, (cx - 4.0f), (centroY + 0.0f) + flechaShiftY);  // Freccia sinistra
                g.DrawLine(blackPen, cx, (centroY + 4.0f) + flechaShiftY, (cx + 4.0f), (centroY + 0.0f) + flechaShiftY);  // Freccia destra

                if (conSbarra)
                    g.DrawLine(blackPen, cx - 5.0f, (centroY + 7.0f), cx + 5.0f, (centroY + 7.0f)); // Sbarretta down
            }
        }
    }

    private void PulsantiDirezionali_Click(object sender, EventArgs e)
    {
        ToolStripItem senderItem = sender as ToolStripItem;
        if (senderItem == null || senderItem.Tag == null) return;

        ToolStrip ownerStrip = senderItem.Owner;
        // The strip's Tag takes priority over the stored grid, so each toolbar moves rows only in
        // its own grid.
        if (ownerStrip != null && ownerStrip.Tag is System.Windows.Forms.DataGridView dgvAssociata)
        {
            _grigliaSelezionata = dgvAssociata;
        }

        if (_grigliaSelezionata == null) return;

        // With no current row but some rows present, the first row becomes current on the first
        // visible column. This lets the first click on a fresh grid act on row 0.
        if (_grigliaSelezionata.CurrentRow == null && _grigliaSelezionata.Rows.Count > 0)
        {
            _grigliaSelezionata.Focus();
            int primaColonnaVisibile = 0;
            for (int i = 0; i < _grigliaSelezionata.Columns.Count; i++)
            {
                if (_grigliaSelezionata.Columns[i].Visible) { primaColonnaVisibile = i; break; }
            }
            _grigliaSelezionata.CurrentCell = _grigliaSelezionata.Rows[0].Cells[primaColonnaVisibile];
        }

        if (_grigliaSelezionata.CurrentRow == null) return;

        int indiceCorrente = _grigliaSelezionata.CurrentRow.Index;
        int indiceTarget = indiceCorrente;

        // Last real row, used as the DOWNALL target.
        int ultimaRigaValida = _grigliaSelezionata.AllowUserToAddRows ? _grigliaSelezionata.Rows.Count - 2 : _grigliaSelezionata.Rows.Count - 1;

        // Tags are compared in upper case. An unknown Tag leaves the target equal to the current
        // row, which SpostaRiga ignores. UP on row 0 and DOWN on the last row also fall outside
        // the range SpostaRiga accepts.
        switch (senderItem.Tag.ToString().ToUpper())
        {
            case "UP":
                indiceTarget = indiceCorrente - 1;
                break;
            case "DOWN":
                indiceTarget = indiceCorrente + 1;
                break;
            case "UPALL":
                indiceTarget = 0;
                break;
            case "DOWNALL":
                indiceTarget = ultimaRigaValida;
                break;
        }

        string colonnaID = "columnScriptID";
        if (_grigliaSelezionata.Name.Equals("dataGridViewReg", StringComparison.OrdinalIgnoreCase)) colonnaID = "columnRegID";
        else if (_grigliaSelezionata.Name.Equals("dataGridViewFiles", StringComparison.OrdinalIgnoreCase)) colonnaID = "columnFilesID";

        SpostaRiga(_grigliaSelezionata, indiceCorrente, indiceTarget, colonnaID);
    }
    #endregion

}
