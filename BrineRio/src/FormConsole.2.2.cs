/*
 * Implements part of the console window: a shared lock so that one machine at a time holds the
 * configuration, TCP pushes of files to the server, the printer and mapping grid handlers, change
 * tracking, and creation or editing of user ODBC data sources. Opening goes through
 * lockFileAndServer, which writes this machine's IP into the lock file once the sync file is free
 * and pushes that file to the server. unlockFileAndServer reverses this: it clears the lock,
 * pushes it again and empties the sync file. Saving runs ExecuteSaveAll, which saves, stops if the
 * status label shows an error colour, then cleans orphaned files and syncs. Grid and tree edits
 * reach the status label through handlers that GestisciEventiModifiche attaches, and ODBC sources
 * are created in the system dialog, copied into the grid as exported registry text, then deleted
 * from the user's registry.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Diagnostics;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.DirectoryServices.ActiveDirectory;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Microsoft.VisualBasic;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Threading;
using System.Drawing.Drawing2D;
using System.Data.Odbc;
using System.Runtime.ConstrainedExecution;

public partial class FormConsole : System.Windows.Forms.Form
{
    private string GetSidFromSamName(string samName)
    {
        if (string.IsNullOrWhiteSpace(samName)) return samName;

        try
        {
            // Rimuove il prefisso del dominio
            string u = samName.Contains("\\") ? samName.Split('\\').Last() : samName;
            string sid;
            // The cache is keyed by the bare name after the domain prefix is removed, and a hit
            // skips the Windows translation entirely.
            if (nameToSidLookup.TryGetValue(u, out sid))
            {
                return sid;
            }

            // Only the bare name is translated, so the stripped domain plays no part in which
            // account is found.
            NTAccount nt = new NTAccount(u);
            SecurityIdentifier si = (SecurityIdentifier)nt.Translate(typeof(SecurityIdentifier));
            return si.Value; // Restituisce es. S-1-5-21-...
        }
        catch (Exception ex)
        {
            // Se l'utente è locale o non trovato, restituiamo il nome originale
            return samName;
        }
    }
    /// <summary>
    /// Shuts the application down: the message loops are asked to stop and the process then ends
    /// with exit code 0.
    /// </summary>
    private void chiudiConsole()
    {
        Application.Exit();
        Application.ExitThread();
        Environment.Exit(0);
        base.Dispose();
        this.Close();
    }
    /// <summary>
    /// Closes the console from any thread. Off the UI thread the shutdown is queued with
    /// BeginInvoke so it runs on the thread that owns the form, and the caller does not wait for
    /// it.
    /// </summary>
    private void InviaAChiudiConsoleDallesterno()
    {
        if (this.InvokeRequired)
        {
            this.BeginInvoke(new Action(this.chiudiConsole));
        }
        else
        {
            this.chiudiConsole();
        }
    }
    /// <summary>
    /// Takes the edit lock for this machine. If CheckIsOpenedButErroredConsole approves, no new
    /// lock is written. Otherwise it waits for the sync file, writes this machine's IP as the whole
    /// content of the lock file, waits for that file, and returns whether pushing it to the server
    /// succeeded. Any exception logs its message and closes the console.
    /// </summary>
    private bool lockFileAndServer(string machineMyIp, string serverIp)
    {
        try
        {
            if (CheckIsOpenedButErroredConsole(machineMyIp))
            {
                LogWriter.LogWrite(LogType.Warning, "[LOCK] The previous Console closed unexpectedly, but opening is allowed. Forcing approval (return true).");
                return true;
            }

            bool syncfree = WaitFile.WaitForSync(configDir + "\\" + syncFileName, true);
            // The lock file is written only after the sync file is reported free. Otherwise
            // nothing is changed on disk and false is returned.
            if (syncfree)
            {
                LogWriter.LogWrite("Locking Lock file from: " + machineMyIp + " on " + lockFileName);
                // WriteAllText replaces the whole file, so any IP written earlier is overwritten.
                File.WriteAllText(configDir + "\\" + lockFileName, machineMyIp);
                WaitFile.WaitForFile(configDir + "\\" + lockFileName, false);
                // The server push decides the result, so a local write whose upload fails still
                // returns false while the local file keeps this IP.
                bool lockserver = syncLockFileOnServer(serverIp);
                return lockserver;
            }
            LogWriter.LogWrite(LogType.Info, "CANNOT SYNC, FILE SYNC IS LOCKED...");
            return false;
        }
        catch (Exception ex)
        {
            LogWriter.LogWrite(LogType.Error, ex.Message);
            this.chiudiConsole();
            return false;
        }
    }
    /// <summary>
    /// Returns true when opening may go ahead without taking a new lock: the lock already carries
    /// this machine's IP. Returns false for a second local process, which also closes the console,
    /// when the control files cannot be read, and for the normal case where neither applies.
    /// </summary>
    private bool CheckIsOpenedButErroredConsole(string machineMyIp)
    {
        try
        {
            Process currentProcess = Process.GetCurrentProcess();
            // GetProcessesByName searches every process on the machine under this executable's
            // name, so a copy started in another session also counts.
            Process[] processes = Process.GetProcessesByName(currentProcess.ProcessName);

            // --- CONTROLLO 1: Istanza doppia fisica da utente ---
            // Se process.length è maggiore di 1, significa che la console è stata lanciata una seconda volta
            // in locale da qualcuno, bloccando la visuale Terminal Server.
            if (processes.Length > 1)
            {
                LogWriter.LogWrite(LogType.Warning, "[SKIP] Application process '" + currentProcess.ProcessName + "' is already running. Skipping execution.");
                MessageBox.Show("Cannot open the console because another user on this machine is already using it.", "Console Access Denied", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                // The close is requested through InviaAChiudiConsoleDallesterno, so it works
                // whichever thread runs this check.
                InviaAChiudiConsoleDallesterno();
                return false;
            }


            string syncPath = configDir + "\\" + syncFileName;
            string lockPath = configDir + "\\" + lockFileName;

            // --- CONTROLLO 2: Blocco Orfano / Mismatch di Stato ---
            // Se il file di SYNC dice "SENDING" e il LOCK contiene il nostro IP,
            // significa che una chiusura brutale ha lasciato i file bloccati: l'apertura viene consentita.
            bool isSyncStuck = false;
            if (File.Exists(syncPath))
            {
                // The content is trimmed and compared ignoring case, so "sending" followed by a
                // line break still counts as SENDING.
                string syncContent = File.ReadAllText(syncPath).Trim();
                if (syncContent.Equals("SENDING", StringComparison.OrdinalIgnoreCase))
                {
                    isSyncStuck = true;
                }
            }

            bool isLockOwnedByMe = false;
            if (File.Exists(lockPath))
            {
                string lockContent = File.ReadAllText(lockPath).Trim();
                // The lock counts as ours only when its whole trimmed content equals this
                // machine's IP. An empty lock or one holding another IP falls through to the final
                // false.
                if (lockContent.Equals(machineMyIp, StringComparison.OrdinalIgnoreCase))
                {
                    LogWriter.LogWrite(LogType.Warning, "[CheckConsole] Console is already opened by me.");
                    isLockOwnedByMe = true;
                    return true;
                }
            }
            // Caso A: Il file è bloccato a vita (SENDING) e il lock è nostro
            if (isSyncStuck && isLockOwnedByMe)
            {
                LogWriter.LogWrite(LogType.Warning, "[CheckConsole] Detected orphaned state: " + syncFileName + " is 'SENDING' and " + lockFileName + " contains IP " + machineMyIp + ", but no process is active.");
                return true;
            }
        }
        catch (IOException ioEx)
        {
            // Se il file è fisicamente bloccato a livello di sistema operativo (handle di scrittura o condivisione aperti),
            // significa che un'altra console Windows sta scrivendo in modo esclusivo in questo istante.
            LogWriter.LogWrite(LogType.Warning, "[CheckConsole] Cannot read control files because they are locked. Skipping for safety.");
            // A sharing violation does not count as permission to open, so the caller goes on to
            // wait for the sync file.
            return false;
        }
        catch (Exception ex)
        {
            LogWriter.LogWrite(LogType.Error, "[CheckConsole] Unexpected error during check: " + ex.Message);
            // Any other failure is also not treated as permission to open.
            return false;
        }

        return false; // Nessuna doppia copia trovata, procedi normalmente
    }

    /// <summary>
    /// Releases the edit lock held by this machine. After the sync file is unlocked, the lock file
    /// is emptied only if it still holds this IP. The empty lock is then pushed to the server and
    /// the sync file is emptied locally. The result is that of the server push, and any exception,
    /// including a missing lock file, returns false.
    /// </summary>
    private bool unlockFileAndServer(string machineMyIp, string serverIp)
    {
        try
        {
            string lockPath = configDir + "\\" + lockFileName;
            string syncPath = configDir + "\\" + syncFileName;
            bool syncfree = WaitFile.UnlockForSync(syncPath);
            if (syncfree)
            {
                LogWriter.LogWrite("LOCK FILE PATH: " + lockPath);
                var content = File.ReadAllText(lockPath).Trim();
                LogWriter.LogWrite("LOCK FILE CONTENT: " + content);
                // An empty lock, or one holding another IP, is left untouched and reported as held
                // by another agent.
                if (content != "" && content == machineMyIp)
                {
                    LogWriter.LogWrite("UN-LOCKING LOCK file from: " + machineMyIp);
                    File.WriteAllText(lockPath, "");
                    WaitFile.WaitForFile(lockPath, false);
                    bool unlockserver = syncLockFileOnServer(serverIp);
                    // The sync file is cleared after the push whatever the push returned, so the
                    // local marker is released even when the server did not accept the change.
                    File.WriteAllText(syncPath, "");
                    WaitFile.WaitForFile(syncPath, false);
                    return (unlockserver);
                }
                LogWriter.LogWrite(LogType.Error, "LOCK FILE IS ALREADY LOCKED BY ANOTHER AGENT");
                return false;
            }
            LogWriter.LogWrite(LogType.Error, "SYNC FILE IS ALREADY LOCKED BY ME");
            return false;
        }
        catch (Exception ex)
        {
            LogWriter.LogWrite(LogType.Error, ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Sends with an empty name and the flag set. The lock and menu pushes pass one file name with
    /// the flag cleared, and the icons push passes the icons folder with the flag set. Each push
    /// builds a new sender from the same folder, logger, port and timeout argument, and any
    /// exception is logged and returned as false.
    /// </summary>
    private bool syncAllFilesOnServer(string serverIp)
    {
        try
        {
            TcpSyncSend syncObj = new TcpSyncSend(configDir, LogWriter, serverPortInt, serverIp, 10000);
            bool exit = syncObj.singleSendForConsole("", true);
            return exit;
        }
        catch (Exception ex)
        {
            LogWriter.LogWrite(LogType.Error, "SYNC ALL FILES ERROR: " + ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Sends only the lock file. Both locking and unlocking take their result from this call.
    /// </summary>
    private bool syncLockFileOnServer(string serverIp)
    {
        try
        {
            TcpSyncSend syncObj = new TcpSyncSend(configDir, LogWriter, serverPortInt, serverIp, 10000);
            bool exit = syncObj.singleSendForConsole(lockFileName, false);
            return exit;
        }
        catch (Exception ex)
        {
            LogWriter.LogWrite(LogType.Error, "SYNC LOCK FILE ERROR: " + ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Sends only the menu file, with the same construction and error handling as the lock push.
    /// </summary>
    private bool syncMenuFileOnServer(string serverIp)
    {
        try
        {
            TcpSyncSend syncObj = new TcpSyncSend(configDir, LogWriter, serverPortInt, serverIp, 10000);
            bool exit = syncObj.singleSendForConsole(menuFileName, false);
            return exit;
        }
        catch (Exception ex)
        {
            LogWriter.LogWrite(LogType.Error, "SYNC MENU FILE ERROR: " + ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Sends the icons folder with the flag set. Errors are logged under the same text as the menu
    /// push.
    /// </summary>
    private bool syncIconsOnServer(string serverIp)
    {
        try
        {
            TcpSyncSend syncObj = new TcpSyncSend(configDir, LogWriter, serverPortInt, serverIp, 10000);
            bool exit = syncObj.singleSendForConsole(iconsDir, true);
            return exit;
        }
        catch (Exception ex)
        {
            LogWriter.LogWrite(LogType.Error, "SYNC MENU FILE ERROR: " + ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Reports whether the server answers on the configured port, using the serverIp field. Any
    /// exception counts as unreachable.
    /// </summary>
    private bool canSync()
    {
        try
        {
            bool exit = ReachServer.ServerIsReachable(serverIp, serverPortInt);
            return exit;
        }
        catch (Exception ex)
        {
            return false;
        }

    }

    // FINE OPERAZIONI DI BLOCCO
    // -------------------------

    //======================= PRINTER TAB FUNCTIONS =======================================

    private void dataGridViewPrinters_CellClick(object sender, DataGridViewCellEventArgs e)
    {
        if (e.RowIndex < 0) return; // Ignora clic sull'intestazione
        // Only the group button column opens the search, and clicks elsewhere in a row do nothing.
        if (e.ColumnIndex == dataGridViewPrinters.Columns["ColumnPrtBtn"].Index)
        {
            try
            {
                // Creating a domain context fails on a machine outside a domain. That failure
                // lands in the catch and shows the warning, and the context is not used otherwise.
                using (PrincipalContext adServer = new PrincipalContext(ContextType.Domain))
                using (var form = new AdSearchForm(adArrayList, LogWriter, wl, currentCfg.theme))
                {
                    var result = form.ShowDialog();
                    // The chosen name replaces the group cell only when the dialog ends with OK
                    // and returns a name. Cancelling keeps the old value.
                    if (result == DialogResult.OK) // Restituisce False per utente Annulla
                    {
                        if (form.ReturnName != null) // Restituisce Null per utente Annulla
                            dataGridViewPrinters.Rows[e.RowIndex].Cells["ColumnPrtGroup"].Value = form.ReturnName;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("You are not in Active Directory domain context", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                BringToFront();
            }
        }
    }

    private void buttonPrtAdd_Click(System.Object sender, System.EventArgs e)
    {
        // New rows get placeholder values in column order: an unchecked selection, a sample share
        // path, an empty field, the current domain's Domain Users group, and false in the last
        // column.
        this.dataGridViewPrinters.Rows.Add(false, "\\\\computer\\shared printer name", "", GetCurrentDomainCONSOLE() + "\\Domain Users", false);
    }

    private void buttonPrtSave_Click(System.Object sender, System.EventArgs e)
    {
        // Saving from this tab saves everything and reports into the printer tab's status label.
        this.ExecuteSaveAll(this.labelStatusPrinters);
    }

    private void buttonPrtRemove_Click(object sender, EventArgs e)
    {
        try
        {
            bool conferma = false;
            // Removes every row whose selection cell holds true. Each pass removes what it finds
            // and then rescans, and the loop ends only when a full scan finds no selected row. Any
            // exception during removal is logged, and rows removed before it stay removed.
            while (conferma == false)
            {
                conferma = true;
                foreach (DataGridViewRow item in dataGridViewPrinters.Rows)
                {
                    // Only a selection cell holding true counts; a null value is treated as not
                    // selected.
                    if (true.Equals(((DataGridViewCheckBoxCell)(item.Cells["ColumnPrtSelect"])).Value))
                    {
                        dataGridViewPrinters.Rows.Remove(item);
                        conferma = false;
                    }
                }
                foreach (DataGridViewRow item in dataGridViewPrinters.Rows)
                {
                    if (true.Equals(((DataGridViewCheckBoxCell)(item.Cells["ColumnPrtSelect"])).Value))
                        conferma = false; // Ripete il ciclo perché è cambiato il numero delle righe a disposizione
                }
            }
        }
        catch (Exception ex)
        {
            string errore = ex.Message;
            LogWriter.LogWrite(LogType.Error, " Remove row error: " + errore);
        }
    }



    //----------- HEADER ROW SELECT DESELECT (CHECKBOXES)

    void PrtBindGridView()
    {
        // Resets the header check box counters. The total is the current row count, which includes
        // the new-row placeholder when the grid allows adding rows.
        PrtTotalCheckBoxes = dataGridViewPrinters.RowCount;
        PrtTotalCheckedCheckBoxes = 0;
    }
    private void dataGridViewPrinters_CellContentClick(System.Object sender, System.Windows.Forms.DataGridViewCellEventArgs e)
    {
        if (sender.Equals(this.dataGridViewPrinters))
        {
        }
    }
    private void PrtSelectAll_CellValueChanged(object sender, DataGridViewCellEventArgs e)
    {
    }
    private void PrtSelectAll_CurrentCellDirtyStateChanged(object sender, EventArgs e)
    {
        // A check box change is only pending until its edit is committed. Committing as soon as
        // the cell becomes dirty makes the new value visible to value-changed handlers without
        // waiting for the cell to lose focus.
        if (this.dataGridViewPrinters.CurrentCell is System.Windows.Forms.DataGridViewCheckBoxCell)
            this.dataGridViewPrinters.CommitEdit(System.Windows.Forms.DataGridViewDataErrorContexts.Commit);
    }
    private void PrtHeaderCheckBox_MouseClick(System.Object sender, System.Windows.Forms.MouseEventArgs e)
    {
        PrtHeaderCheckBoxClick((CheckBox)sender);
    }

    private void PrtHeaderCheckBox_KeyUp(object sender, KeyEventArgs e)
    {
        if (e.KeyCode == Keys.Space)
            PrtHeaderCheckBoxClick((CheckBox)sender);
    }
    private void PrtSelectAll_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
    {
        // Repositions the header check box each time the first column's header cell is painted, so
        // the box follows column resizing and scrolling.
        if (e.RowIndex == -1 && e.ColumnIndex == 0)
            PrtResetHeaderCheckBoxLocation(e.ColumnIndex, e.RowIndex);
    }
    private void PrtAddHeaderCheckBox()
    {
        // A plain 15 by 15 check box added to the grid's own control collection serves as the
        // select-all box over the first column header.
        PrtHeaderCheckBox = new CheckBox();
        PrtHeaderCheckBox.Size = new Size(15, 15);

        //Add the CheckBox into the DataGridView
        dataGridViewPrinters.Controls.Add(PrtHeaderCheckBox);
    }

    private void PrtResetHeaderCheckBoxLocation(int ColumnIndex, int RowIndex)
    {
        //Get the column header cell bounds
        Rectangle oRectangle = dataGridViewPrinters.GetCellDisplayRectangle(ColumnIndex, RowIndex, true);
        Point oPoint = new Point();
        // Centres the box in the header cell using integer division plus one pixel. For a
        // 100-pixel-wide cell, X = left + (100 - 15) / 2 + 1 = left + 43.
        oPoint.X = oRectangle.Location.X + (oRectangle.Width - PrtHeaderCheckBox.Width) / 2 + 1;
        oPoint.Y = oRectangle.Location.Y + (oRectangle.Height - PrtHeaderCheckBox.Height) / 2 + 1;
        PrtHeaderCheckBox.Location = oPoint;
    }

    private void PrtHeaderCheckBoxClick(CheckBox HCheckBox)
    {
        // Writes the header's state into every row's selection cell, then sets the checked counter
        // to all rows or to zero to match.
        PrtIsHeaderCheckBoxClicked = true;

        foreach (DataGridViewRow Row in (IEnumerable)dataGridViewPrinters.Rows)
            ((DataGridViewCheckBoxCell)Row.Cells["ColumnPrtSelect"]).Value = HCheckBox.Checked;

        // RefreshEdit makes a cell that is in edit mode show the value just written, discarding
        // its pending edit.
        dataGridViewPrinters.RefreshEdit();
        PrtTotalCheckedCheckBoxes = HCheckBox.Checked ? PrtTotalCheckBoxes : 0;
        PrtIsHeaderCheckBoxClicked = false;
    }

    private void dataGridViewPrinters_RowHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
    {
        // Switches to row-header selection before selecting the clicked row, so that clicking a
        // header selects the whole row.
        dataGridViewPrinters.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
        dataGridViewPrinters.Rows[e.RowIndex].Selected = true;
        LogWriter.LogWrite("Select row " + e.RowIndex.ToString());
    }

    //----------- FUNZIONI GLOBALI PER GRID E TREEVIEW
    private void Universal_CurrentCellDirtyStateChanged(object sender, EventArgs e)
    {
        // Cerca se la cella cliccata appartiene ad un DataGridView
        DataGridView grid = sender as DataGridView;
        // Check box and combo cells report a change only after their edit is committed. Committing
        // on dirty raises CellValueChanged at once, which marks the tab unsaved.
        if (grid != null && grid.IsCurrentCellDirty)
        {
            // Forza il salvataggio immediato del click della checkbox/combo
            grid.CommitEdit(DataGridViewDataErrorContexts.Commit);
        }
    }

    private void Universal_CellValueChanged(object sender, DataGridViewCellEventArgs e)
    {
        // Segnala la modifica solo per le celle reali, non per l'header
        if (e.RowIndex < 0) return;

        // Any real cell change sets the shared red unsaved status. Passing null leaves the choice
        // of label to setStatus.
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
        // All grid and tree change notifications funnel here, and every caller in this file passes
        // null.
        setStatus("Unsaved changes!", Color.Red, labelErrTab);

    }

    //**************** ATTIVA/DISATTIVA I GESTORI INTERNI USATI PER INTERCETTARE LE MODIFICHE NEI CONTROLLI MyGroups

    private void GestisciEventiModifiche(Control contenitore, bool attiva)
    {
        // Walks the container tree and attaches the change handlers, or only detaches them when
        // attiva is false. Each handler is removed before it is added, so repeated calls never
        // subscribe twice and a false call fully unhooks the subtree.
        foreach (Control ctrl in contenitore.Controls)
        {
            // 1. GESTIONE DATAGRIDVIEW (SENZA TOCCARE I COMBOBOX INTERNI)
            if (ctrl is DataGridView)
            {
                DataGridView grid = (DataGridView)ctrl;
                // Rimuove preventivamente gli iscritti locali
                grid.CurrentCellDirtyStateChanged -= this.Universal_CurrentCellDirtyStateChanged;
                grid.CellValueChanged -= this.Universal_CellValueChanged;
                grid.UserAddedRow -= this.Universal_UserAddedRow;
                grid.UserDeletedRow -= this.Universal_UserDeletedRow;
                grid.RowsAdded -= this.Universal_RowsAdded;
                grid.RowsRemoved -= this.Universal_RowsRemoved;

                // RowsAdded and RowsRemoved are also raised when rows are changed from code.
                // Filling a grid while these handlers are attached therefore marks it unsaved, so
                // detach them before loading data.
                if (attiva)
                {
                    // Agganciamo gli eventi globali UNA SOLA VOLTA alla griglia
                    grid.CurrentCellDirtyStateChanged += this.Universal_CurrentCellDirtyStateChanged;
                    grid.CellValueChanged += this.Universal_CellValueChanged;
                    grid.UserAddedRow += this.Universal_UserAddedRow;
                    grid.UserDeletedRow += this.Universal_UserDeletedRow;
                    grid.RowsAdded += this.Universal_RowsAdded;
                    grid.RowsRemoved += this.Universal_RowsRemoved;
                }
            }

            // 2. GESTIONE TREEVIEW
            else if (ctrl is TreeView)
            {
                TreeView tree = (TreeView)ctrl;
                // Label edits and child controls added or removed mark the tree unsaved. Adding
                // nodes in code raises none of these events.
                tree.AfterLabelEdit -= this.Universal_TreeViewChanged;
                tree.ControlAdded -= this.Universal_TreeViewChanged;
                tree.ControlRemoved -= this.Universal_TreeViewChanged;

                if (attiva)
                {
                    tree.AfterLabelEdit += this.Universal_TreeViewChanged;
                    tree.ControlAdded += this.Universal_TreeViewChanged;
                    tree.ControlRemoved += this.Universal_TreeViewChanged;
                }
            }

            // 3. GESTIONE TEXTBOX
            else if (ctrl is TextBox)
            {
                ((TextBox)ctrl).TextChanged -= this.Universal_ControlValueChanged;
                // Text boxes, check boxes, combo boxes and radio buttons are routed to
                // Universal_ControlValueChanged, which only logs and leaves the status unchanged.
                if (attiva) { ((TextBox)ctrl).TextChanged += this.Universal_ControlValueChanged; }
            }

            // 4. GESTIONE CHECKBOX
            else if (ctrl is CheckBox)
            {
                ((CheckBox)ctrl).CheckedChanged -= this.Universal_ControlValueChanged;
                if (attiva) { ((CheckBox)ctrl).CheckedChanged += this.Universal_ControlValueChanged; }
            }

            // 5. GESTIONE COMBOBOX NORMALE (Fuori dalle griglie)
            else if (ctrl is ComboBox)
            {
                ((ComboBox)ctrl).SelectedIndexChanged -= this.Universal_ControlValueChanged;
                if (attiva) { ((ComboBox)ctrl).SelectedIndexChanged += this.Universal_ControlValueChanged; }
            }

            // 6. GESTIONE RADIOBUTTON
            else if (ctrl is RadioButton)
            {
                ((RadioButton)ctrl).CheckedChanged -= this.Universal_ControlValueChanged;
                if (attiva) { ((RadioButton)ctrl).CheckedChanged += this.Universal_ControlValueChanged; }
            }

            // RICORSIONE ESTERNA
            if (ctrl.HasChildren)
            {
                // Recursion runs for any control that has children, grids included. Controls
                // placed inside a grid, such as the header select-all boxes, are therefore hooked
                // as check boxes too.
                GestisciEventiModifiche(ctrl, attiva);
            }
        }
    }
    // Gestore universale finale: registra nel log la modifica del controllo
    private void Universal_ControlValueChanged(object sender, EventArgs e)
    {
        try
        {
            // Only logs the control's name. Unlike grid and tree changes, it does not set the
            // unsaved status.
            LogWriter.LogWrite("Modification detected on standard control: " + ((Control)sender).Name);
        }
        catch (Exception ex)
        {
            LogWriter.LogWrite(LogType.Error, "Errore nella gestione universale dei controlli: " + ex.Message);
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

    // Funzione generica di intercettazione modifiche TreeView
    private void Universal_TreeViewChanged(object sender, EventArgs e)
    {
        // Changes raised while isResizing is set are ignored, so layout work is not mistaken for
        // an edit.
        if (isResizing) return; // IGNORA TUTTO SE E' RESIZE
        datagridChanges(null); // Attivata solo in caso di modifiche
    }


    /// <summary>
    /// Runs the save in a fixed order: restore grid colours, save the menu and then the settings.
    /// Unless the status label ends up DarkOrange or DarkRed, it then removes orphaned files from
    /// disk and syncs everything to the server. With a null label the colour check is skipped, so
    /// cleanup and sync always run.
    /// </summary>
    private void ExecuteSaveAll(Label targetLabel)
    {
        // 1. Color recovery (grid/Node)
        this.RipristinaSelezioniTutteLeGriglie(false);

        // 2. Save in Memory and in XML
        saveMenu(targetLabel);
        saveSettings(targetLabel);



        // 3. Message / Check status
        if (targetLabel != null)
        {
            // The label colour is the only error signal read here. Either colour stops the run
            // before any file is deleted or sent.
            if (targetLabel.ForeColor == System.Drawing.Color.DarkOrange || targetLabel.ForeColor == System.Drawing.Color.DarkRed)
            {
                return;
            }
        }



        // 4. file cleaning
        this.EseguiPuliziaFileOrfaniDalDisco();

        // 5. Sync
        this.syncAllOnServer(targetLabel);
    }



    //======================= MAPPING TAB FUNCTIONS =======================================


    private void dataGridViewMapping_CellClick(object sender, DataGridViewCellEventArgs e)
    {
        if (e.RowIndex < 0) return; // Ignora clic sull'intestazione
        // Same group picker as the printer grid, writing into the mapping group cell instead.
        if (e.ColumnIndex == dataGridViewMapping.Columns["ColumnMapBtn"].Index)
        {
            try
            {
                using (PrincipalContext adServer1 = new PrincipalContext(ContextType.Domain))
                using (var form = new AdSearchForm(adArrayList, LogWriter, wl, currentCfg.theme))
                {
                    var result = form.ShowDialog();
                    if (result == DialogResult.OK) // Restituisce False per utente Annulla
                    {
                        if (form.ReturnName != null) // Restituisce Null per utente Annulla
                            dataGridViewMapping.Rows[e.RowIndex].Cells["ColumnMapGroup"].Value = form.ReturnName;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("You are not in Active Directory domain context", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                BringToFront();
            }
        }
    }

    void MapBindGridView()
    {
        // Same counter reset as the printer grid, applied to the mapping grid.
        MapTotalCheckBoxes = dataGridViewMapping.RowCount;
        MapTotalCheckedCheckBoxes = 0;
    }

    private void dataGridViewMap_CellContentClick(Object sender, DataGridViewCellEventArgs e)
    {

    }
    private void MapSelectAll_CellValueChanged(object sender, DataGridViewCellEventArgs e)
    {
    }
    private void MapSelectAll_CurrentCellDirtyStateChanged(object sender, EventArgs e)
    {
    }
    private void MapHeaderCheckBox_MouseClick(System.Object sender, System.Windows.Forms.MouseEventArgs e)
    {
        MapHeaderCheckBoxClick((CheckBox)sender);
    }

    private void MapHeaderCheckBox_KeyUp(object sender, KeyEventArgs e)
    {
        if (e.KeyCode == Keys.Space)
            MapHeaderCheckBoxClick((CheckBox)sender);
    }
    private void MapSelectAll_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
    {
        if (e.RowIndex == -1 && e.ColumnIndex == 0)
            MapResetHeaderCheckBoxLocation(e.ColumnIndex, e.RowIndex);
    }
    private void MapAddHeaderCheckBox()
    {
        MapHeaderCheckBox = new CheckBox();
        MapHeaderCheckBox.Size = new Size(15, 15);

        //Add the CheckBox into the DataGridView
        dataGridViewMapping.Controls.Add(MapHeaderCheckBox);
    }

    private void MapResetHeaderCheckBoxLocation(int ColumnIndex, int RowIndex)
    {
        //Get the column header cell bounds
        Rectangle oRectangle = dataGridViewMapping.GetCellDisplayRectangle(ColumnIndex, RowIndex, true);
        Point oPoint = new Point();
        // Centred the same way as the printer header box.
        oPoint.X = oRectangle.Location.X + (oRectangle.Width - MapHeaderCheckBox.Width) / 2 + 1;
        oPoint.Y = oRectangle.Location.Y + (oRectangle.Height - MapHeaderCheckBox.Height) / 2 + 1;
        MapHeaderCheckBox.Location = oPoint;
    }

    private void MapHeaderCheckBoxClick(CheckBox HCheckBox)
    {
        MapIsHeaderCheckBoxClicked = true;

        foreach (DataGridViewRow Row in (IEnumerable)dataGridViewMapping.Rows)
            ((DataGridViewCheckBoxCell)Row.Cells["ColumnMapSelect"]).Value = HCheckBox.Checked;

        dataGridViewMapping.RefreshEdit();
        MapTotalCheckedCheckBoxes = HCheckBox.Checked ? MapTotalCheckBoxes : 0;
        MapIsHeaderCheckBoxClicked = false;
    }

    /// <summary>
    /// Keeps the checked counter and the header box in step after one row's box changes. With three
    /// rows and two counted, checking one raises the counter to 3 and ticks the header. Unchecking
    /// one from 3 lowers it to 2 and clears the header. A null cell value makes the bool cast
    /// throw.
    /// </summary>
    private void MapRowCheckBoxClick(DataGridViewCheckBoxCell RCheckBox)
    {
        if (RCheckBox != null)
        {
            // Modify total number of checked checkboxes
            if ((bool)RCheckBox.Value && MapTotalCheckedCheckBoxes < MapTotalCheckBoxes)
                MapTotalCheckedCheckBoxes++;
            else if (MapTotalCheckedCheckBoxes > 0)
                MapTotalCheckedCheckBoxes--;
            // Change state of the header CheckBox.
            if (MapTotalCheckedCheckBoxes < MapTotalCheckBoxes)
                MapHeaderCheckBox.Checked = false;
            else if (MapTotalCheckedCheckBoxes == MapTotalCheckBoxes)
                MapHeaderCheckBox.Checked = true;
        }
    }
    private void buttonMapAdd_Click(System.Object sender, System.EventArgs e)
    {
        // New mapping rows start with placeholder values in column order, including "A" in the
        // second column and the current domain's Domain Users group in the sixth.
        this.dataGridViewMapping.Rows.Add(false, "A", "", "", "", GetCurrentDomainCONSOLE() + "\\Domain Users", false);
    }

    private void buttonMapSave_Click(System.Object sender, System.EventArgs e)
    {
        // Saving from this tab runs the same full save, reporting into the mapping tab's status
        // label.
        ExecuteSaveAll(this.labelStatusMapping);
    }

    private void buttonMapRemove_Click(object sender, EventArgs e)
    {
        try
        {
            // Same repeat-until-clean removal as the printer grid, applied to the ColumnMapSelect
            // cells.
            bool conferma = false;
            while (conferma == false)
            {
                conferma = true;
                foreach (DataGridViewRow item in dataGridViewMapping.Rows)
                {
                    if (true.Equals(((DataGridViewCheckBoxCell)(item.Cells["ColumnMapSelect"])).Value))
                    {
                        dataGridViewMapping.Rows.Remove(item);
                        conferma = false;
                    }
                }
                foreach (DataGridViewRow item in dataGridViewMapping.Rows)
                {
                    if (true.Equals(((DataGridViewCheckBoxCell)(item.Cells["ColumnMapSelect"])).Value))
                        conferma = false; // Ripete il ciclo perché è cambiato il numero delle righe a disposizione
                }
            }
        }
        catch (Exception ex)
        {
            string errore = ex.Message;
            LogWriter.LogWrite(LogType.Error, " Remove row error: " + errore);
        }
    }


    //===================OPERAZIONI ODBC

    private void addOrEditODBC(string driver, string piattaforma, bool creating, string editDSNname)
    {
        // Creates a DSN through the ODBC dialog, or reopens one from the grid, and copies the
        // result into dataGridViewODBC. On success, the user DSNs are compared with the snapshot
        // taken before the dialog, and every difference is exported from the current user's
        // registry as text. Any exception, including no matching grid row, is shown in a message
        // box.
        try
        {

            List<ODBCDSN> originalODBC = new List<ODBCDSN>();
            // The snapshot is taken before editODBC writes the DSN back into the registry. In edit
            // mode the diff therefore contains the DSN under whatever name it has after the
            // dialog.
            originalODBC = ODBC_TOOLS.GetAllUserODBC();
            bool result = false;
            if (creating == true)
            {
                result = createODBC(driver, RequestFlags.ODBC_ADD_DSN, piattaforma);
            }
            else
            {
                result = editODBC(driver, editDSNname, RequestFlags.ODBC_CONFIG_DSN, piattaforma);
            }
            if (result == true)
            {
                if (creating == true)
                {
                    List<ODBCDSN> currentODBC = ODBC_TOOLS.GetAllUserODBC();
                    List<ODBCDSN> diff = ODBC_TOOLS.GetAllDifferencesODBC(originalODBC, currentODBC);
                    // Each DSN that exists now but not before becomes a new grid row holding its
                    // exported registry text. It is then deleted from the current user's registry,
                    // so afterwards it exists only in the grid.
                    foreach (ODBCDSN odbc in diff)
                    {
                        string curDSN = odbc.GetDSNName();
                        string curDriver = odbc.GetDSNDriverName();

                        //GET the ODBC string from REG

                        string regKey = @"HKEY_CURRENT_USER\SOFTWARE\ODBC\ODBC.INI\" + curDSN;
                        string sanitizedResult = RegistryHelperTOOLS.ExportRegToString(regKey);
                        this.dataGridViewODBC.Rows.Add(false, curDSN, curDriver, piattaforma, sanitizedResult, "", GetCurrentDomainCONSOLE() + "\\Domain Users", false);
                        ODBCManager.RemoveDSNCurrentUser(curDSN, @"SOFTWARE\ODBC\ODBC.INI\");
                    }
                }
                else
                {
                    List<ODBCDSN> currentODBC = ODBC_TOOLS.GetAllUserODBC();
                    List<ODBCDSN> diff = ODBC_TOOLS.GetAllDifferencesODBC(originalODBC, currentODBC);
                    string editDSNnameLocal = editDSNname;
                    // When several DSNs appear, the last one wins. When none appear, the original
                    // name is kept.
                    foreach (ODBCDSN odbc in diff)
                    {
                        string curDSN = odbc.GetDSNName();
                        editDSNnameLocal = curDSN;
                    }
                    //read from registry the new value - normale se si aspetta read
                    Thread.Sleep(5);
                    // The name may carry the DSN= prefix added for the dialog, so the prefix is
                    // stripped before the registry path is built.
                    if (editDSNnameLocal.Contains("DSN="))
                    {
                        editDSNnameLocal = editDSNnameLocal.Replace("DSN=", "");
                    }
                    // The row is found by the name before the edit. First throws when no row
                    // matches, and that ends in the catch's message box.
                    DataGridViewRow row = dataGridViewODBC.Rows.Cast<DataGridViewRow>().Where(r => r.Cells["dataGridViewColDSN"].Value.ToString().Equals(editDSNname)).First();
                    string regKey = @"HKEY_CURRENT_USER\SOFTWARE\ODBC\ODBC.INI\" + editDSNnameLocal;
                    string sanitizedResult = RegistryHelperTOOLS.ExportRegToString(regKey);
                    // A renamed DSN updates the name cell, and the connection text is always
                    // refreshed from the registry.
                    if (editDSNnameLocal != editDSNname)
                    {
                        row.Cells["dataGridViewColDSN"].Value = editDSNnameLocal;
                    }
                    row.Cells["dataGridViewColCnnString"].Value = sanitizedResult;
                    //Remove server ODBC anyway
                    ODBCManager.RemoveDSNCurrentUser(editDSNnameLocal, @"SOFTWARE\ODBC\ODBC.INI\");
                }
            }
        }
        catch (Exception e)
        {
            MessageBox.Show(e.Message);
        }

    }

    private bool createODBC(string driverCompleteName, RequestFlags ODBC_OPER, string piattaforma)
    {
        // A platform text containing "64" opens the 64-bit configuration and anything else opens
        // the 32-bit one. The empty last argument starts a blank DSN.
        if (piattaforma.Contains("64"))
        {
            return ODBC_TOOLS.ConfigureDSN64(this.Handle, ODBC_OPER, driverCompleteName, "");
        }
        else
        {
            return ODBC_TOOLS.ConfigureDSN32(this.Handle, ODBC_OPER, driverCompleteName, "");
        }
    }
    private bool editODBC(string driverCompleteName, string DSN, RequestFlags ODBC_OPER, string piattaforma)
    {
        // Rebuilds the DSN from the grid, then opens it in the dialog. The driver and connection
        // text come from the grid's current row, so that row must be the one being edited. Only
        // platforms containing "64" or "86" pass, so "x86" uses the 32-bit tool and "x64" the
        // 64-bit one. Every failure shows a message and returns false.
        try
        {
            //get for the DSN the driver + ODBC Connect String
            string odbccnnstring = this.dataGridViewODBC.Rows[this.dataGridViewODBC.CurrentRow.Index].Cells["dataGridViewColCnnString"].Value.ToString();
            string odbcdriver = this.dataGridViewODBC.Rows[this.dataGridViewODBC.CurrentRow.Index].Cells["dataGridViewColDriver"].Value.ToString();
            if (piattaforma.Contains("64") || piattaforma.Contains("86"))
            {
                bool creation = ODBCManager.CreateDSNCurrentUserByFileReg(DSN, odbcdriver, odbccnnstring, @"SOFTWARE\ODBC\ODBC.INI\");
                if (creation == true)
                {
                    //check if exists
                    if (ODBCManager.DSNExistsCurrentUser(DSN, @"SOFTWARE\ODBC\ODBC.INI\ODBC Data Sources\"))
                    {
                        //To correctly call the utility
                        if (!DSN.StartsWith("DSN="))
                        {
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
                    else { return false; }
                }
                else
                {
                    // A failed write from the stored text is reported to the user as a missing
                    // .reg file.
                    System.Windows.Forms.MessageBox.Show("File .reg not found!");
                    return false;
                }
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("Platform not standard!");
                return false;
            }
        }
        catch (Exception e)
        {
            System.Windows.Forms.MessageBox.Show(e.Message);
            return false;
        }

    }


}
