/*
 * Runs the printer, drive-mapping and ODBC tabs of the console form. Each grid has a header check
 * box that ticks every row, a remove button that deletes ticked rows, and a save button that leads
 * into ExecuteSaveAll. Group cells are filled by opening the directory search dialog and writing
 * back the chosen group. ODBC data sources are created or edited through the system ODBC dialogs
 * on this machine, their registry text is copied into the grid, and the local DSN is then deleted.
 * GestisciEventiModifiche walks a control tree and wires the Universal handlers, which set the
 * unsaved-changes status when grid rows or tree content change. Saving runs the menu and settings
 * saves first and goes on to orphan-file cleanup and server sync only when the status label is not
 * coloured as a failure.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices.AccountManagement;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

    public partial class FormConsole
    {
        /// <summary>
        /// Opens the directory search dialog when the group button column of a data row is clicked.
        /// The group it returns is written into the same row's group cell.
        /// </summary>
        private void dataGridViewPrinters_CellClick(object sender, System.Windows.Forms.DataGridViewCellEventArgs e)
        {
            // Header clicks (row -1) and clicks in any other column are ignored, so the dialog
            // only opens from the button cell of a real row.
            if (e.RowIndex < 0 || e.ColumnIndex != dataGridViewPrinters.Columns["ColumnPrtBtn"].Index) return;
            try
            {
                // If creating the domain context or the search dialog throws, the catch below
                // shows the domain warning instead of opening the dialog.
                using (PrincipalContext ctx = new PrincipalContext(ContextType.Domain))
                using (AdSearchForm adSearch = new AdSearchForm(this.adArrayList, LogWriter, wl, currentCfg.theme))
                {
                    DialogResult res = adSearch.ShowDialog();
                    if (res == DialogResult.OK)
                    {
                        // A null group leaves the cell's current value unchanged.
                        string gruppo = GruppoScelto(adSearch);
                        if (gruppo != null) dataGridViewPrinters.Rows[e.RowIndex].Cells["ColumnPrtGroup"].Value = gruppo;
                    }
                }
            }
            catch (Exception)
            {
                MessageBox.Show("You are not in Active Directory domain context", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                // The message box is shown on the default desktop, so the console is brought back
                // in front of other windows afterwards.
                this.BringToFront();
            }

        }
        private void buttonPrtSave_Click(object sender, EventArgs e)
        {
            // Status messages from the shared save sequence go to the printers tab's label.
            ExecuteSaveAll(this.labelStatusPrinters);
        }
        private void buttonPrtRemove_Click(object sender, EventArgs e)
        {
            try
            {
                // Passes repeat until a full scan finds no ticked row. A row removed during a pass
                // can shift the later rows, so the second scan decides whether another pass is
                // needed.
                bool exitFlag = false;
                while (!exitFlag)
                {
                    exitFlag = true;
                    //searching row to remove
                    foreach (DataGridViewRow row in dataGridViewPrinters.Rows.Cast<DataGridViewRow>().ToList())
                    {
                        // A select cell with a null Value counts as not ticked.
                        if (((DataGridViewCheckBoxCell)row.Cells["ColumnPrtSelect"]).Value as bool? == true)
                        {
                            dataGridViewPrinters.Rows.Remove(row);
                            exitFlag = false;
                        }
                    }
                    foreach (DataGridViewRow row in dataGridViewPrinters.Rows)
                    {
                        if (((DataGridViewCheckBoxCell)row.Cells["ColumnPrtSelect"]).Value as bool? == true) exitFlag = false;
                    }
                }
            }
            catch (Exception ex)
            {
                string strErMsg = ex.Message;
                LogWriter.LogWrite(LogType.Error, " Remove row error: " + strErMsg);
            }
        }


        private void PrtBindGridView()
        {
            // Resets the select-all bookkeeping: the total is the grid's current row count and
            // nothing is counted as ticked.
            PrtTotalCheckBoxes = dataGridViewPrinters.RowCount;
            PrtTotalCheckedCheckBoxes = 0;
        }


        private void dataGridViewPrinters_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            if (sender.Equals(dataGridViewPrinters))
            {
            }
        }
        //PartTable
        private void PrtSelectAll_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
        }
        private void PrtSelectAll_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            // Commits only check box edits at once, so a tick becomes the cell value right away
            // instead of when focus leaves the cell.
            if (dataGridViewPrinters.CurrentCell is DataGridViewCheckBoxCell)
                dataGridViewPrinters.CommitEdit(DataGridViewDataErrorContexts.Commit);
        }
        private void PrtHeaderCheckBox_MouseClick(object sender, MouseEventArgs e)
        {
            // Mouse and Space-key toggles of the header box both go to the same routine, so either
            // way sets every row to the header's new state.
            PrtHeaderCheckBoxClick((CheckBox)sender);
        }
        private void PrtHeaderCheckBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Space)
                PrtHeaderCheckBoxClick((CheckBox)sender);
        }
        private void PrtSelectAll_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            // Repositions the header box whenever the header cell of the first column is painted,
            // so it follows column resizes and scrolling.
            if (e.RowIndex == -1 && e.ColumnIndex == 0)
                PrtResetHeaderCheckBoxLocation(e.ColumnIndex, e.RowIndex);
        }
        private void PrtAddHeaderCheckBox()
        {
            PrtHeaderCheckBox = new CheckBox();
            // LockCheckSeconds is used for both width and height, so the box is square.
            PrtHeaderCheckBox.Size = new Size(LockCheckSeconds, LockCheckSeconds);
            // Adding the box to the grid's own Controls makes its Location relative to the grid's
            // client area, which is where GetCellDisplayRectangle measures.
            dataGridViewPrinters.Controls.Add(PrtHeaderCheckBox);
        }
        private void PrtResetHeaderCheckBoxLocation(int ColumnIndex, int RowIndex)
        {
            Rectangle oRectangle = dataGridViewPrinters.GetCellDisplayRectangle(ColumnIndex, RowIndex, true);
            Point oPoint = new Point();

            // Centres the box in the header cell, plus a 1-pixel nudge. For example, a
            // 40-pixel-wide cell and a 15-pixel box give (40 - 15) / 2 + 1 = 13 pixels from the
            // cell's left edge, with integer division dropping the half pixel.
            oPoint.X = oRectangle.Location.X + (oRectangle.Width - PrtHeaderCheckBox.Width) / 2 + 1;
            oPoint.Y = oRectangle.Location.Y + (oRectangle.Height - PrtHeaderCheckBox.Height) / 2 + 1;

            PrtHeaderCheckBox.Location = oPoint;
        }
        private void PrtHeaderCheckBoxClick(CheckBox HCheckBox)
        {
            // The flag is true only while the rows are being set by the header box, then reset at
            // the end.
            PrtIsHeaderCheckBoxClicked = true;
            foreach (DataGridViewRow Row in dataGridViewPrinters.Rows)
                ((DataGridViewCheckBoxCell)Row.Cells["ColumnPrtSelect"]).Value = HCheckBox.Checked;

            // RefreshEdit makes a cell that is being edited show the value just assigned instead
            // of its stale edit state.
            dataGridViewPrinters.RefreshEdit();
            // When the header is checked, every row is ticked, so the counter jumps to the total;
            // otherwise it drops to zero.
            PrtTotalCheckedCheckBoxes = HCheckBox.Checked ? PrtTotalCheckBoxes : 0;
            PrtIsHeaderCheckBoxClicked = false;
        }
        private void dataGridViewPrinters_RowHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            // Switches to row-header selection before selecting, so clicking a row header selects
            // the whole row.
            dataGridViewPrinters.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
            dataGridViewPrinters.Rows[e.RowIndex].Selected = true;
            LogWriter.LogWrite("Select row " + e.RowIndex);

        }

        //end PartTable

        // Universal Switch
        private void Universal_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {

            // The same handler serves every grid wired by GestisciEventiModifiche, so the grid is
            // taken from sender.
            DataGridView dgv = sender as DataGridView;
            if (dgv != null && dgv.IsCurrentCellDirty)
            {
                // Committing the dirty cell at once makes CellValueChanged fire now, so the
                // unsaved status appears on the edit itself and not on a later focus change.
                dgv.CommitEdit(DataGridViewDataErrorContexts.Commit);
            }
        }

        private void Universal_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            // Header cell changes (row -1) are not user data and do not set the unsaved status.
            if (e.RowIndex < 0)
                return;


            datagridChanges(null);
        }


        private void Universal_UserAddedRow(object sender, DataGridViewRowEventArgs e)
        {
            datagridChanges(null);

        }

        private void Universal_UserDeletedRow(object sender, DataGridViewRowEventArgs e)
        {
            datagridChanges(null);

        }

        private void datagridChanges(Label labelErrTab)
        {
            // Every change notification in this file passes null here, so all of them go through
            // setStatus with no tab label given.
            setStatus("Unsaved changes!", Color.Red, labelErrTab);

        }


        /// <summary>
        /// Recursively wires or unwires the change-tracking handlers on every control under
        /// contenitore, choosing events by control type. attiva true subscribes and false only
        /// unsubscribes.
        /// </summary>
        private void GestisciEventiModifiche(Control contenitore, bool attiva)
        {
            foreach (Control ctrl in contenitore.Controls)
            {
                // --- DATAGRIDVIEW ---
                if (ctrl is DataGridView dgv)
                {
                    // Prima rimuoviamo per evitare doppioni (Clean-up)
                    dgv.CurrentCellDirtyStateChanged -= Universal_CurrentCellDirtyStateChanged;
                    // Removing a handler that is not attached does nothing, so removing first and
                    // then adding leaves exactly one subscription even when this runs several
                    // times with attiva true.
                    dgv.CellValueChanged -= Universal_CellValueChanged;
                    dgv.UserAddedRow -= Universal_UserAddedRow;
                    dgv.UserDeletedRow -= Universal_UserDeletedRow;
                    // RowsAdded and RowsRemoved also fire for rows added or removed by code, such
                    // as the ODBC rows and the remove buttons, so those changes set the unsaved
                    // status too.
                    dgv.RowsAdded -= Universal_RowsAdded;
                    dgv.RowsRemoved -= Universal_RowsRemoved;

                    if (attiva)
                    {
                        dgv.CurrentCellDirtyStateChanged += Universal_CurrentCellDirtyStateChanged;
                        dgv.CellValueChanged += Universal_CellValueChanged;
                        dgv.UserAddedRow += Universal_UserAddedRow;
                        dgv.UserDeletedRow += Universal_UserDeletedRow;
                        dgv.RowsAdded += Universal_RowsAdded;
                        dgv.RowsRemoved += Universal_RowsRemoved;
                    }
                }
                // --- TREEVIEW ---
                else if (ctrl is TreeView tv)
                {
                    // For a tree view, label edits and added or removed child controls count as
                    // changes.
                    tv.AfterLabelEdit -= Universal_TreeViewChanged;
                    tv.ControlAdded -= Universal_TreeViewChanged;
                    tv.ControlRemoved -= Universal_TreeViewChanged;

                    if (attiva)
                    {
                        tv.AfterLabelEdit += Universal_TreeViewChanged;
                        tv.ControlAdded += Universal_TreeViewChanged;
                        tv.ControlRemoved += Universal_TreeViewChanged;
                    }
                }
                // --- CONTROLLI STANDARD (TextBox, CheckBox, ComboBox) ---
                else if (ctrl is TextBox txt)
                {
                    // Text boxes, check boxes, combo boxes and radio buttons all share
                    // Universal_ControlValueChanged.
                    txt.TextChanged -= Universal_ControlValueChanged;
                    if (attiva) txt.TextChanged += Universal_ControlValueChanged;
                }
                else if (ctrl is CheckBox chk)
                {
                    chk.CheckedChanged -= Universal_ControlValueChanged;
                    if (attiva) chk.CheckedChanged += Universal_ControlValueChanged;
                }
                else if (ctrl is ComboBox cmb)
                {
                    cmb.SelectedIndexChanged -= Universal_ControlValueChanged;
                    if (attiva) cmb.SelectedIndexChanged += Universal_ControlValueChanged;
                }
                else if (ctrl is RadioButton rb)
                {
                    rb.CheckedChanged -= Universal_ControlValueChanged;
                    if (attiva) rb.CheckedChanged += Universal_ControlValueChanged;
                }


                // --- RECURSIVITÀ ---
                if (ctrl.HasChildren)
                {
                    // Recursion runs for every control with children, including grids and tree
                    // views already handled above, so nested panels and tabs are covered to any
                    // depth.
                    GestisciEventiModifiche(ctrl, attiva);
                }
            }
        }

        /// <summary>
        /// Only writes a log line naming the changed control. Unlike the grid and tree handlers, it
        /// does not set the unsaved status.
        /// </summary>
        private void Universal_ControlValueChanged(object sender, EventArgs e)
        {
            try
            {
                // Log dell'evento per debug
                LogWriter.LogWrite("Modification detected on standard control: " + ((Control)sender).Name);


            }
            catch (Exception ex)
            {
                LogWriter.LogWrite(LogType.Error, "Error in universal control handling: " + ex.Message);
            }
        }

        private void Universal_RowsAdded(object sender, DataGridViewRowsAddedEventArgs e)
        {
            datagridChanges(null);
        }

        private void Universal_RowsRemoved(object sender, DataGridViewRowsRemovedEventArgs e)
        {
            datagridChanges(null);

        }
        private void Universal_TreeViewChanged(object sender, EventArgs e)
        {
            // Se stiamo solo spostando la finestra, lo stato non deve cambiare!
            if (isResizing) return;

            datagridChanges(null);
        }

        /// <summary>
        /// Runs the full save sequence for whichever tab's save button was pressed. Results and
        /// failures are shown on targetLabel.
        /// </summary>
        private void ExecuteSaveAll(Label targetLabel)
        {

            // to prevent wrong data saving
            RipristinaSelezioniTutteLeGriglie(false);

            // 1. SALVA TASTI (PRIMA)
            // Questo ci permette di sapere quali sono le "vere" callback usate
            // A menu that fails its check is not saved: the save stops here, so its message stays
            // on the label and nothing else is written or synced.
            if (!saveMenu(targetLabel)) return;

            // 2. SALVA PRINTERS e ODBC
            saveSettings(targetLabel);

            // SE IL TEST È FALLITO, FERMIAMOCI QUI.
            if (targetLabel != null)
            {
                // The label colour is the only failure signal read here. Dark orange or dark red
                // from the saves stops the sequence before cleanup and sync. With a null label the
                // check is skipped and cleanup and sync always run.
                if (targetLabel.ForeColor == Color.DarkOrange || targetLabel.ForeColor == Color.DarkRed)
                {
                    // Interrompi l'esecuzione qui
                    return;
                }
            }
            // Altrimenti, se il salvataggio è andato a buon fine, proseguiamo!

            // 3. PULIZIA DEI FILE ORFANI
            EseguiPuliziaFileOrfaniDalDisco();

            // 4. SINCRONIZZA SERVER
            syncAllOnServer(targetLabel);
        }

        //MAPPING
        //mapping della tabella dei path aggiuntvi

        private void dataGridViewMapping_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            // The same flow as the printer grid, but the chosen group goes into the mapping grid's
            // group column.
            if (e.RowIndex < 0 || e.ColumnIndex != dataGridViewMapping.Columns["ColumnMapBtn"].Index) return;
            try
            {
                // If the domain context or the dialog throws, the catch shows the domain warning.
                using (PrincipalContext ctx = new PrincipalContext(ContextType.Domain))
                using (AdSearchForm adSearch = new AdSearchForm(this.adArrayList, LogWriter, wl, currentCfg.theme))
                {
                    DialogResult res = adSearch.ShowDialog();
                    if (res == DialogResult.OK)
                    {
                        string gruppo = GruppoScelto(adSearch);
                        if (gruppo != null) dataGridViewMapping.Rows[e.RowIndex].Cells["ColumnMapGroup"].Value = gruppo;
                    }
                }
            }
            catch (Exception)
            {
                MessageBox.Show("You are not in Active Directory domain context", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                this.BringToFront();
            }

        }


        private void MapBindGridView()
        {
            // Resets the mapping select-all bookkeeping to the current row count with nothing
            // counted as ticked.
            MapTotalCheckBoxes = dataGridViewMapping.RowCount;
            MapTotalCheckedCheckBoxes = 0;
        }


        private void dataGridViewMap_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
        }
        //end PartTable
        private void MapSelectAll_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
        }
        private void MapSelectAll_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {

        }

        private void MapHeaderCheckBox_MouseClick(object sender, MouseEventArgs e)
        {
            // Mouse clicks and the Space key on the mapping header box both set every mapping
            // row's select cell.
            MapHeaderCheckBoxClick((CheckBox)sender);
        }
        private void MapHeaderCheckBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Space)
                MapHeaderCheckBoxClick((CheckBox)sender);
        }
        private void MapSelectAll_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            // Keeps the mapping header box centred in the first column's header cell each time
            // that cell is painted.
            if (e.RowIndex == -1 && e.ColumnIndex == 0)
                MapResetHeaderCheckBoxLocation(e.ColumnIndex, e.RowIndex);
        }
        private void MapAddHeaderCheckBox()
        {
            MapHeaderCheckBox = new CheckBox();
            // Square box whose side is LockCheckSeconds, hosted by the mapping grid so its
            // coordinates are grid-relative.
            MapHeaderCheckBox.Size = new Size(LockCheckSeconds, LockCheckSeconds);
            dataGridViewMapping.Controls.Add(MapHeaderCheckBox);
        }
        private void MapResetHeaderCheckBoxLocation(int ColumnIndex, int RowIndex)
        {
            Rectangle oRectangle = dataGridViewMapping.GetCellDisplayRectangle(ColumnIndex, RowIndex, true);
            Point oPoint = new Point();

            // Same centring as the printer grid: half the free space on each axis plus one pixel,
            // using integer division.
            oPoint.X = oRectangle.Location.X + (oRectangle.Width - MapHeaderCheckBox.Width) / 2 + 1;
            oPoint.Y = oRectangle.Location.Y + (oRectangle.Height - MapHeaderCheckBox.Height) / 2 + 1;

            MapHeaderCheckBox.Location = oPoint;
        }
        private void MapHeaderCheckBoxClick(CheckBox HCheckBox)
        {
            MapIsHeaderCheckBoxClicked = true;
            foreach (DataGridViewRow Row in dataGridViewMapping.Rows)
                ((DataGridViewCheckBoxCell)Row.Cells["ColumnMapSelect"]).Value = HCheckBox.Checked;

            // Reassigns every row's tick, then refreshes any cell being edited and sets the
            // counter to the total or zero to match the header.
            dataGridViewMapping.RefreshEdit();
            MapTotalCheckedCheckBoxes = HCheckBox.Checked ? MapTotalCheckBoxes : 0;
            MapIsHeaderCheckBoxClicked = false;
        }
        /// <summary>
        /// Keeps the ticked-row counter and the header box in step after one row's tick changes. A
        /// null cell is ignored.
        /// </summary>
        private void MapRowCheckBoxClick(DataGridViewCheckBoxCell RCheckBox)
        {
            if (RCheckBox != null)
            {
                // For example, with 3 rows and 2 counted, ticking a third row raises the count to
                // 3. That equals the total, so the header box becomes checked. Unticking one then
                // lowers the count to 2 and clears the header.
                if ((Boolean)RCheckBox.Value && MapTotalCheckedCheckBoxes < MapTotalCheckBoxes)
                    MapTotalCheckedCheckBoxes += 1;
                else if (MapTotalCheckedCheckBoxes > 0)
                    MapTotalCheckedCheckBoxes -= 1;

                if (MapTotalCheckedCheckBoxes < MapTotalCheckBoxes)
                    MapHeaderCheckBox.Checked = false;
                else if (MapTotalCheckedCheckBoxes == MapTotalCheckBoxes)
                    MapHeaderCheckBox.Checked = true;
            }
        }

        private void buttonMapSave_Click(object sender, EventArgs e)
        {
            // Status messages from the shared save sequence go to the mapping tab's label.
            ExecuteSaveAll(this.labelStatusMapping);
        }
        private void buttonMapRemove_Click(object sender, EventArgs e)
        {
            try
            {
                // Same repeat-until-clean removal as the printer grid, driven by the
                // ColumnMapSelect cells. A null cell value throws and is only logged.
                bool exitFlag = false;
                while (!exitFlag)
                {
                    exitFlag = true;
                    //searching row to remove
                    foreach (DataGridViewRow row in dataGridViewMapping.Rows.Cast<DataGridViewRow>().ToList())
                    {
                        if ((bool)((DataGridViewCheckBoxCell)row.Cells["ColumnMapSelect"]).Value)
                        {
                            dataGridViewMapping.Rows.Remove(row);
                            exitFlag = false;
                        }
                    }
                    foreach (DataGridViewRow row in dataGridViewMapping.Rows)
                    {
                        if ((bool)((DataGridViewCheckBoxCell)row.Cells["ColumnMapSelect"]).Value) exitFlag = false;
                    }
                }
            }
            catch (Exception ex)
            {
                string strErMsg = ex.Message;
                LogWriter.LogWrite(LogType.Error, " Remove row error: ");
            }
        }
        //END MAPPING


        //odbc in create and edit mode
        private void addOrEditODBC(string driver, string piattaforma, bool creating, string editDSNname)
        {
            //crezione informazioni dsn
            try
            {
                //1. INIZIO: Recupero registro originale
                // The platform text picks the DSN list to read: text containing "32" or "86" uses
                // the 32-bit list, and anything else the 64-bit list. User DSNs of both platforms
                // are stored under the plain path.
                string path32 = "Software\\ODBC\\ODBC.INI";
                string pathEditOdbc = path32;
                // Snapshot of the user DSNs before the dialog runs. Comparing it with the list
                // afterwards is how the created or changed DSN is found.
                List<ODBCDSN> dsnCompleteBefore = (piattaforma.Contains("32") || piattaforma.Contains("86")) ? ODBCManager.GetCurrentUserDSNList32() : ODBCManager.GetCurrentUserDSNList64();
                // 2. AGGIUNTA O MODIFICA REALE

                bool resultAggiunta = false;
                if (creating)
                {
                    // Opens the system add-DSN dialog for the driver. False, such as when the user
                    // cancels, skips everything below.
                    resultAggiunta = createODBC(driver, RequestFlags.ODBC_ADD_DSN, piattaforma, "");
                }
                else
                {
                    resultAggiunta = editODBC(driver, editDSNname, RequestFlags.ODBC_CONFIG_DSN, piattaforma);
                }

                // 3. VERIFICA E RECUPERO CHIAVE
                if (resultAggiunta)
                {
                    //recupero il nuovo registro
                    List<ODBCDSN> dsnListComplete = (piattaforma.Contains("32") || piattaforma.Contains("86")) ? ODBCManager.GetCurrentUserDSNList32() : ODBCManager.GetCurrentUserDSNList64();
                    // A DSN counts as new or changed when no entry in the earlier snapshot has
                    // both the same name and the same ToString text.
                    List<ODBCDSN> dsnDiff = new List<ODBCDSN>();
                    if (creating)
                    {
                        //verifiche e aggiunte nella griglia
                        foreach (ODBCDSN dsnNew in dsnListComplete)
                        {
                            bool exist = dsnCompleteBefore.Any(dsnOld =>
                                                dsnOld.GetDSNName() == dsnNew.GetDSNName() && // Stessa chiave
                            dsnOld.ToString() == dsnNew.ToString());  // Stessi dati

                            if (!exist)
                            {
                                dsnDiff.Add(dsnNew);
                                // break keeps only the first differing DSN, so one creation adds
                                // at most one grid row.
                                break;
                            }

                        }
                        foreach (ODBCDSN dsn in dsnDiff)
                        {
                            //verifica se esiste la riga con la presenza della note
                            string odbcDSN = dsn.GetDSNName();
                            string odbcDriver = dsn.GetDSNDriverName();
                            string regPathComplete = "HKEY_CURRENT_USER\\" + pathEditOdbc + "\\" + odbcDSN;
                            // The DSN's registry key under the current user is exported as text,
                            // and that text is what the grid stores as its connection string.
                            string connectionString = RegistryHelperTOOLS.ExportRegToString(regPathComplete);

                            // The name match is case-insensitive. A row whose DSN cell is null
                            // never matches.
                            DataGridViewRow existingRow = dataGridViewODBC.Rows.Cast<DataGridViewRow>()
                                .FirstOrDefault(r => r.Cells["dataGridViewColDSN"].Value?.ToString().Equals(odbcDSN, StringComparison.OrdinalIgnoreCase) ?? false);

                            if (existingRow != null)
                            {
                                // LOGICA DI MERGE
                                string mexOver = "This ODBC name is already defined in your current list!\n\n" +
                                                    "Are you sure you want to replace the existing configuration with the new one?";

                                // An existing grid row with the same name is replaced only if the
                                // user confirms.
                                DialogResult dr = MessageBox.Show(mexOver, "Confirm Override", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

                                if (dr == DialogResult.Yes)
                                {
                                    // AGGIORNA LA RIGA ESISTENTE (Override funzionale)
                                    existingRow.Cells["dataGridViewColDriver"].Value = odbcDriver;
                                    existingRow.Cells["dataGridViewColPiattaforma"].Value = piattaforma;
                                    // On Yes the driver, platform and exported text are
                                    // overwritten, and the row keeps its other cells, such as its
                                    // groups.
                                    existingRow.Cells["dataGridViewColCnnString"].Value = connectionString;
                                }
                                else
                                {
                                    // SE ANNULLA: Cancellazione immediata dal registro per evitare DSN orfani
                                    try { ODBCManager.RemoveDSNCurrentUser(odbcDSN, pathEditOdbc + "\\"); }
                                    catch (Exception exRem) { LogWriter.LogWrite(LogType.Warning, $"ODBC: the DSN '{odbcDSN}' could not be removed from this machine: {exRem.Message}"); }

                                    // On No the DSN just created is deleted from the local
                                    // registry and the method returns, so the grid is left
                                    // untouched.
                                    return;
                                }
                            }
                            else
                            {
                                // The values follow the grid's column order: unticked select cell,
                                // name, driver, platform, exported text, an empty cell, the
                                // current domain's Domain Users group and two false flags.
                                // columnEnable is then set true on the new row.
                                int i = dataGridViewODBC.Rows.Add(false, odbcDSN, odbcDriver, piattaforma, connectionString, "", GetCurrentDomainCONSOLE() + "\\Domain Users", false, false);
                                dataGridViewODBC.Rows[i].Cells["columnEnable"].Value = true;
                            }
                            //fine verifica riga
                            try { ODBCManager.RemoveDSNCurrentUser(odbcDSN, pathEditOdbc + "\\"); }
                            catch (Exception exRem) { LogWriter.LogWrite(LogType.Warning, $"ODBC: the DSN '{odbcDSN}' could not be removed from this machine: {exRem.Message}"); }
                        }
                    }
                    else
                    {
                        // In edit mode the first DSN that differs from the snapshot is taken as
                        // the edited one, and its name becomes the key when the dialog renamed it.
                        ODBCDSN dsnFound = dsnListComplete.FirstOrDefault(dsnNew =>
                                                    !dsnCompleteBefore.Any(dsnOld =>
                                                dsnOld.GetDSNName() == dsnNew.GetDSNName() && // Stessa chiave
                                                dsnOld.ToString() == dsnNew.ToString()));   // Stessi dati
                        // If nothing differs, the key stays the edited name and the row's text is
                        // still re-exported from the registry below.
                        string key = editDSNname;
                        if (dsnFound != null)
                        {
                            //DSN key after modification
                            key = dsnFound.GetDSNName();
                        }
                        if (key.Contains("DSN="))
                        {
                            // Strips the "DSN=" prefix that editODBC adds, so the key is a bare
                            // DSN name that matches registry keys and grid cells.
                            key = key.Replace("DSN=", "");
                        }

                        //verifica se esiste la riga con la presenza della note
                        // 4. CERCA RIGA ESISTENTE
                        DataGridViewRow existingRow = dataGridViewODBC.Rows.Cast<DataGridViewRow>()
                            .FirstOrDefault(r => r.Cells["dataGridViewColDSN"].Value?.ToString().Equals(editDSNname) ?? false);

                        if (existingRow != null)
                        {
                            // The text is exported from the key under its current name, so a
                            // rename stores the new key's contents.
                            string regPathComplete = "HKEY_CURRENT_USER\\" + pathEditOdbc + "\\" + key;

                            // Recuperiamo la stringa fisica scritta dal driver (senza dati mancanti)
                            string connectionString = RegistryHelperTOOLS.ExportRegToString(regPathComplete);
                            if (key != editDSNname)
                            {
                                //if changed key, apply on the result DSN
                                existingRow.Cells["dataGridViewColDSN"].Value = key;
                            }
                            // Updates only the name and connection string. Driver, platform and
                            // groups in the row stay as they were.
                            existingRow.Cells["dataGridViewColCnnString"].Value = connectionString;

                        }
                        //fine verifica riga

                        try { ODBCManager.RemoveDSNCurrentUser(key, pathEditOdbc + "\\"); }
                        catch (Exception exRem) { LogWriter.LogWrite(LogType.Warning, $"ODBC: the DSN '{key}' could not be removed from this machine: {exRem.Message}"); }
                        // After a rename both the new key and the previous name are deleted, so
                        // neither remains on this machine. For example, editing "Sales" into
                        // "Sales2" renames the row and removes both keys.
                        if (key != editDSNname)
                        {
                            try { ODBCManager.RemoveDSNCurrentUser(editDSNname, pathEditOdbc + "\\"); }
                            catch (Exception exRem) { LogWriter.LogWrite(LogType.Warning, $"ODBC: the previous DSN '{editDSNname}' could not be removed from this machine: {exRem.Message}"); }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in the compare, export or grid update is shown to the user instead
                // of being logged.
                MessageBox.Show(ex.Message);
            }
        }



        /// <summary>
        /// Opens the system add-DSN dialog for the chosen platform: text containing "64" uses the
        /// 64-bit call and anything else the 32-bit one. An empty attribute string means the dialog
        /// starts with no DSN prefilled.
        /// </summary>
        private bool createODBC(string driverCompleteName, RequestFlags ODBC_OPER, string piattaforma, string vuoto)
        {
            if(piattaforma.Contains("64"))
            {
                return ODBC_TOOLS.ConfigureDSN64(this.Handle, ODBC_OPER, driverCompleteName, "");
            }
            else
            {
                return ODBC_TOOLS.ConfigureDSN32(this.Handle, ODBC_OPER, driverCompleteName, "");
            }
        }

        /// <summary>
        /// Rebuilds the DSN on this machine from the stored grid text, then opens the system
        /// configure dialog on it. Returns false on any failure.
        /// </summary>
        private bool editODBC(string driverCompleteName, string DSN, RequestFlags ODBC_OPER, string piattaforma)
        {
            try
            {
                // The connection text and driver come from the grid's current row, not from
                // driverCompleteName, so the rebuilt DSN matches what is saved in the grid.
                string cnnStringToEdit = dataGridViewODBC.Rows[dataGridViewODBC.CurrentRow.Index].Cells["dataGridViewColCnnString"].Value.ToString();
                string driverToEdit = dataGridViewODBC.Rows[dataGridViewODBC.CurrentRow.Index].Cells["dataGridViewColDriver"].Value.ToString();


                // Only platforms containing "64" or "86" are accepted, which the "x64" and "x86"
                // entries from LoadCompilazione both satisfy.
                if (piattaforma.Contains("64") || piattaforma.Contains("86"))
                {

                    // Writes the stored text back under the current user's ODBC.INI key so the
                    // configure dialog has an existing DSN to open.
                    bool esito = ODBCManager.CreateDSNCurrentUserByFileReg(DSN, driverToEdit, cnnStringToEdit, "SOFTWARE\\ODBC\\ODBC.INI\\");
                    if (esito)
                    {
                        // The DSN must also be listed under ODBC Data Sources before the dialog is
                        // opened. Otherwise false is returned and addOrEditODBC does nothing.
                        if (ODBCManager.DSNExistsCurrentUser(DSN, @"SOFTWARE\ODBC\ODBC.INI\ODBC Data Sources\"))
                        {
                            if (!DSN.StartsWith("DSN="))
                            {
                                // The dialog receives attributes in "DSN=name" form, so "Sales" is
                                // passed as "DSN=Sales".
                                DSN = "DSN=" + DSN;
                            }
                            if (piattaforma.Contains("64"))
                            {
                                return ODBC_TOOLS.ConfigureDSN64(this.Handle, ODBC_OPER, driverCompleteName, DSN);

                            }
                            else
                            {
                                return ODBC_TOOLS.ConfigureDSN32(this.Handle, ODBC_OPER, driverCompleteName, DSN);

                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        // False from the registry rebuild is reported as a missing .reg file.
                        MessageBox.Show("File .reg not found!");
                        return false;
                    }
                }
                else
                {
                    MessageBox.Show("Platform not standard!");
                    return false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return false;
            }
        }


        /// <summary>
        /// Starts creation from the driver and platform combo boxes. Both must have non-blank text
        /// before any dialog opens.
        /// </summary>
        private void buttonODBCAdd_Click(object sender, EventArgs e)
        {
            try
            {
                try
                {
                    //crezione informazioni dsn
                    string driver = comboBoxDriver.Text;
                    string piattaforma = comboBoxCompilazione.Text;
                    if (piattaforma.Trim() != "" && driver.Trim() != "")
                    {
                        // Errors inside creation are shown in a message box. The outer catch only
                        // logs anything that escapes the inner one.
                        addOrEditODBC(driver, piattaforma, true, "");
                    }
                    else
                    {
                        MessageBox.Show("Check platform and driver!");
                    }
                }
                catch (Exception exc)
                {
                    MessageBox.Show(exc.Message);
                }
            }
            catch (Exception ex)
            {
                LogWriter.LogWrite(LogType.Error, ex.Message);
            }
        }

        private void buttonEditOdbc_Click(object sender, EventArgs e)
        {
            try
            {
                try
                {
                    // Column index 1 holds the DSN name in the order used by the ODBC Rows.Add
                    // call. A null or non-string value stops the edit with a warning. With no
                    // current row, the property access throws and the message is shown.
                    if (string.IsNullOrEmpty(dataGridViewODBC.Rows[dataGridViewODBC.CurrentRow.Index].Cells[1].Value as string))
                    {
                        MessageBox.Show("Check the selected row!");
                    }
                    else
                    {
                        //crezione informazioni dsn
                        string DSN = dataGridViewODBC.Rows[dataGridViewODBC.CurrentRow.Index].Cells["dataGridViewColDSN"].Value.ToString();
                        string driver = dataGridViewODBC.Rows[dataGridViewODBC.CurrentRow.Index].Cells["dataGridViewColDriver"].Value.ToString();
                        string piattaforma = dataGridViewODBC.Rows[dataGridViewODBC.CurrentRow.Index].Cells["dataGridViewColPiattaforma"].Value.ToString();
                        string connectionString = dataGridViewODBC.Rows[dataGridViewODBC.CurrentRow.Index].Cells["dataGridViewColCnnString"].Value.ToString();


                        // Name, driver and platform must all be non-blank. The edit then runs with
                        // the current name, which addOrEditODBC uses to find the row again
                        // afterwards.
                        if (DSN.Trim() != "" && driver.Trim() != "" && piattaforma.Trim() != "")
                        {
                            addOrEditODBC(driver, piattaforma, false, DSN);
                        }
                        else
                        {
                            MessageBox.Show("Check the selected row values!");
                        }
                    }
                }
                catch (Exception exc)
                {
                    MessageBox.Show(exc.Message);
                }
            }
            catch (Exception ex)
            {
                LogWriter.LogWrite(LogType.Error, ex.Message);
            }
        }

        private void LoadDrivers(ComboBox comboBoxDriverList, ComboBox comboBoxCompilazioneBit)
        {
            // Clears the list and selection before refilling, so switching platform never leaves
            // drivers from the other platform.
            comboBoxDriverList.Items.Clear();
            comboBoxDriverList.SelectedIndex = -1;
            // Platform text containing "64" loads the 64-bit driver list, and anything else the
            // 32-bit list.
            if (comboBoxCompilazioneBit.Text.Contains("64"))
            {
                foreach (var driver in ODBC_TOOLS.GetInstalledDrivers64())
                {
                    comboBoxDriverList.Items.Add(driver);
                }
            }
            else
            {
                foreach (var driver in ODBC_TOOLS.GetInstalledDrivers32())
                {
                    comboBoxDriverList.Items.Add(driver);
                }
            }
            if (comboBoxDriverList.Items.Count > 0)
            {
                // The first driver is selected only when at least one exists. An empty list stays
                // with no selection.
                comboBoxDriverList.SelectedIndex = 0;
            }
        }
        private void LoadCompilazione(ComboBox comboBoxCompilazioneBit)
        {
            comboBoxCompilazioneBit.Items.Clear();
            comboBoxCompilazioneBit.Items.Add("x64");
            comboBoxCompilazioneBit.Items.Add("x86");
            // "x64" becomes the default only when no text is set yet, so a platform already shown
            // is kept.
            if (string.IsNullOrEmpty(comboBoxCompilazioneBit.Text))
            {
                comboBoxCompilazioneBit.SelectedIndex = 0;
            }
            // The grid's platform column gets the same two items, so platform values written into
            // ODBC rows are valid choices for the combo cell.
            dataGridViewColPiattaforma.Items.Clear();
            dataGridViewColPiattaforma.Items.Add("x64");
            dataGridViewColPiattaforma.Items.Add("x86");
        }

        private void buttonODBCSave_Click(object sender, EventArgs e)
        {
            // Status messages from the shared save sequence go to the ODBC tab's label.
            ExecuteSaveAll(this.labelStatusODBC);
        }
        private void buttonODBCRemove_Click(object sender, EventArgs e)
        {
            try
            {
                // Same repeat-until-clean removal as the other grids, driven by the ODBCSelect
                // cells. This removes grid rows only; no DSN on this machine is touched. A null
                // select value throws and is only logged.
                bool exitFlag = false;
                while (!exitFlag)
                {
                    exitFlag = true;
                    //searching row to remove
                    foreach (DataGridViewRow row in dataGridViewODBC.Rows.Cast<DataGridViewRow>().ToList())
                    {
                        if ((bool)((DataGridViewCheckBoxCell)row.Cells["ODBCSelect"]).Value)
                        {
                            dataGridViewODBC.Rows.Remove(row);
                            exitFlag = false;
                        }
                    }
                    foreach (DataGridViewRow row in dataGridViewODBC.Rows)
                    {
                        if ((bool)((DataGridViewCheckBoxCell)row.Cells["ODBCSelect"]).Value) exitFlag = false;
                    }
                }
            }
            catch (Exception ex)
            {
                string strErMsg = ex.Message;
                LogWriter.LogWrite(LogType.Error, " Remove row error: ");
            }
        }

    }
