/*
 * Drives the console's main form. The file-type grid rebuilds each row's application drop-down
 * through RegistryHelper whenever a cell, a row or the tab changes. The group columns show group
 * names while the cells keep SIDs, using two dictionaries built from adArrayList. InitContainer
 * loads the configuration list through OpenConfigurations, migrates older settings and menu files
 * when needed, and selects the configuration assigned to this machine. GestisciConfigurazione
 * merges the static and dynamic agent files into a temporary file for the ManageContainer dialog
 * and then passes its changes on. The licence check reads license.lic from configDir and shuts the
 * console through ProfilerServices.Exit when the licence is missing, unreadable or past its due
 * date.
 */
using System;
using System.Data;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

public partial class FormConsole : Form
{


    #region Configurazione ODBC


    /// <summary>
    /// 
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void dataGridViewFiletype_DataError(object sender, DataGridViewDataErrorEventArgs e)
    {
        // Because a handler is attached, the grid does not show its own error dialog for a value
        // it cannot display, such as an assigned application that is not among the cell's combo
        // box items. Nothing else is done here.
        try
        {
        }
        catch
        {
            //ignore
        }
    }
    /// <summary>
    /// 
    /// </summary>
    /// <param name="dcc"></param>
    private void setValueList(DataGridViewCell dcc)
    {
        // Refreshes the drop-down list of one application cell. Cells from any other column are
        // ignored. A row whose extension is not set yet gets no list.
        try
        {

            if (dcc != null)
            {
                // The column index is looked up by name on every call, so the check depends on the
                // column's Name and not on its position in the grid.
                int columFiletypeApp = dataGridViewFiletype.Columns["ColumnFiletypeApplication"].Index;

                if (dcc.ColumnIndex == columFiletypeApp)
                {
                    // The extension and the currently assigned application come from the same row
                    // as the cell being refreshed.
                    DataGridViewRow dr = dataGridViewFiletype.Rows[dcc.RowIndex];

                    string Extension = Convert.ToString(dr.Cells["ColumnFiletypeExtension"].Value);
                    string AssignedApp = Convert.ToString(dr.Cells["ColumnFiletypeApplication"].Value);

                    // Evita null ref se la prima cella è vuota
                    if (!string.IsNullOrEmpty(Extension))
                    {
                        // A new helper is created for each cell, and it shares the form's
                        // LogWriter.
                        RegistryHelper regHelper = new RegistryHelper(LogWriter);
                        // The application column is a combo box column, since CellBeginEdit adds
                        // to its Items list, so cells that pass the column check can be cast.
                        DataGridViewComboBoxCell cell = (DataGridViewComboBoxCell)dcc;
                        // The helper fills the cell's item list for this extension and is given
                        // the assigned application so the current value can be kept.
                        regHelper.setValueList(Extension, cell, AssignedApp); // Gestionine <Nessuna>
                    }
                }
            }
        }
        catch (Exception err)
        {
            MessageBox.Show("Error on setValueList(): " + err.Message);
        }
    }

    /// <summary>
    /// 
    /// </summary>
    private void foreachRowsetValueList()
    {
        // The work depends on the active tab. On the file-type tab, every existing row gets its
        // application list rebuilt. On the ODBC tab, the compilation and driver lists are reloaded
        // while nothing is selected in the compilation box.
        try
        {
            if (tabConsole.SelectedTab == tabFiletype)
            {
                // The template new row at the bottom has no data, so it is skipped before any cell
                // is read.
                foreach (DataGridViewRow dgvr in dataGridViewFiletype.Rows)
                {
                    // Salta la row New
                    if (dgvr.IsNewRow) continue;

                    // Processa tutte le righe
                    try
                    {

                        // Both branches below end in exactly one setValueList call per row. The
                        // condition only decides whether that call is reached through the early
                        // continue.
                        DataGridViewCell dcc = dgvr.Cells["ColumnFiletypeApplication"];
                        // Aggiorna la dcc su MOUSE DEL PRECEDENTE SOLO SE NON NULL
                        if ((dcc.Value != null) && !string.IsNullOrEmpty(dcc.Value.ToString()))
                        {
                            // This covers rows with a non-empty application that are not the
                            // current row. The current row, and rows with an empty application,
                            // fall through to the call after the if.
                            if (((dataGridViewFiletype.CurrentRow != null)) && (dgvr.Index != dataGridViewFiletype.CurrentRow.Index))
                            {
                                setValueList(dcc);
                                continue;
                            }
                        }
                        // Aggiorna la nuova dcc
                        setValueList(dcc);
                    }
                    catch (Exception err) { MessageBox.Show("SelectedIndexChanged, Row error: " + err.Message); }
                }
            }
            else if (tabConsole.SelectedTab == tabODBC)
            {

                // LoadCompilazione runs first because LoadDrivers is given comboBoxCompilazione
                // and builds the driver list from its contents.
                if (string.IsNullOrEmpty(comboBoxCompilazione.SelectedText))
                {
                    LoadCompilazione(comboBoxCompilazione);
                    LoadDrivers(comboBoxDriver, comboBoxCompilazione);
                }

            }
        }
        catch (Exception err)
        {
            // A failure outside the per-row try, for example in the tab checks or the ODBC
            // loaders, ends the whole refresh with this message.
            MessageBox.Show("SelectedIndexChanged: " + err.Message);
        }
    }

    #endregion

    #region Eventi controllo direttive

    /// <summary>
    /// When an application cell starts editing with no value, "Default Value" is appended to the
    /// column's Items before it is assigned. This way the new cell value is among the combo box
    /// items. The entry is appended on each such edit.
    /// </summary>
    private void dataGridViewFiletype_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
    {
        // Inizio la modifica di una cella

        if (e.ColumnIndex == ColumnFiletypeApplication.Index)
        {
            // The condition covers both a null Value and a Value whose text is empty.
            if ((dataGridViewFiletype[e.ColumnIndex, e.RowIndex].Value == null) || (dataGridViewFiletype[e.ColumnIndex, e.RowIndex].Value.ToString() == ""))
            {
                if (!ColumnFiletypeApplication.Items.Contains("Default Value"))
                    ColumnFiletypeApplication.Items.Add("Default Value");
                dataGridViewFiletype[e.ColumnIndex, e.RowIndex].Value = "Default Value";
            }
        }

        // Popola ogni nuova cella con i possibili valori dalle app installate
        foreachRowsetValueList();
    }

    /// <summary>
    /// Rebuilding after the edit lets the other rows' lists follow the value that was just
    /// committed.
    /// </summary>
    private void dataGridViewFiletype_CellEndEdit(object sender, DataGridViewCellEventArgs e)
    {
        // Termino la modifica di una cella

        // Popola ogni nuova cella con i possibili valori dalle app installate
        foreachRowsetValueList();
    }
    /// <summary>
    /// 
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void dataGridViewFiletype_Click(object sender, EventArgs e)
    {
  
    }
    /// <summary>
    /// 
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void dataGridViewFiletype_RowEnter(object sender, DataGridViewCellEventArgs e)
    {
        // Popola ogni nuova cella con i possibili valori dalle app installate
        foreachRowsetValueList();
    }

    /// <summary>
    /// The same routine handles the tab switch. Entering the file-type tab rebuilds the lists, and
    /// entering the ODBC tab fills the compilation and driver combo boxes.
    /// </summary>
    private void tabConsole_SelectedIndexChanged(object sender, EventArgs e)
    {
        // Popola ogni nuova cella con i possibili valori dalle app installate
        foreachRowsetValueList();
    }

    /// <summary>
    /// The driver list follows the chosen compilation, so it is reloaded on every change of
    /// selection.
    /// </summary>
    private void comboBoxCompilazione_SelectedIndexChanged(object sender, EventArgs e)
    {
        LoadDrivers(comboBoxDriver, comboBoxCompilazione);
    }

    /// <summary>
    /// GRUPPI SELECTCELL ODBC CONFIGURATION
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void dataGridViewODBC_CellClick(object sender, DataGridViewCellEventArgs e)
    {
        // Header clicks arrive with RowIndex -1. These, and clicks outside the group-selection
        // column, return without opening the search.
        if (e.RowIndex < 0 || e.ColumnIndex != dataGridViewODBC.Columns["dataGridViewColumnSelectUserGroupODBC"].Index)
            return;

        try
        {
            // Creating a domain PrincipalContext throws when no domain can be reached. Control
            // then goes to the warning below and the search dialog never opens.
            using (PrincipalContext principalContextDomain = new PrincipalContext(ContextType.Domain))
            // The search dialog is built from the form's adArrayList, logger, wl object and
            // current theme, and is disposed when the block ends.
            using (AdSearchForm frmAD = new AdSearchForm(adArrayList, LogWriter, wl, currentCfg.theme))
            {
                var result = frmAD.ShowDialog();

                if (result == DialogResult.OK)
                {
                    // GruppoScelto reads the choice from the closed dialog. A null result leaves
                    // the row's group cell as it was.
                    string gruppo = GruppoScelto(frmAD);
                    if (gruppo != null)
                        dataGridViewODBC.Rows[e.RowIndex].Cells["dataGridViewColGroupUserODBC"].Value = gruppo;
                }
            }
        }
        catch (Exception ex)
        {
            LogWriter.LogWrite(LogType.Error, "ODBC group select: " + ex.ToString());
            // DefaultDesktopOnly shows the box on the active desktop. BringToFront then returns
            // the console to the foreground once it is dismissed.
            MessageBox.Show("You are not in Active Directory domain context", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
            this.BringToFront();
        }

    }

    /// <summary>
    /// As with the file-type grid, handling the event stops the grid's default error dialog, and
    /// nothing else is done.
    /// </summary>
    private void dataGridViewODBC_DataError(object sender, DataGridViewDataErrorEventArgs e)
    {
        try
        {
        }
        catch
        {
            // Ignora
        }
    }

    #endregion

    #region Eventi controllo direttive End

    private void tabMenu_Click(object sender, EventArgs e)
    {

    }

    /// <summary>
    /// Sending WM_SYSCOMMAND with SC_CONTEXTHELP to the form's own handle puts it into context-help
    /// mode, the same state the caption help button starts.
    /// </summary>
    private void buttonHelp_Click(object sender, EventArgs e)
    {
        SendMessage(this.Handle, WM_SYSCOMMAND, (IntPtr)SC_CONTEXTHELP, IntPtr.Zero);
    }
    #endregion
    #region Messaggi

    /// <summary>
    /// The three message helpers clear the label first and then write the text in one colour each:
    /// green for success, dark orange for warnings and dark red for errors.
    /// </summary>
    private void msgGlobalOK(string messageOk, Label label)
    {
        resetStatus(label);
        setStatus(messageOk, Color.Green, label);
    }
    private void msgGlobalWARN(string messageERR, Label label)
    {
        resetStatus(label);
        setStatus(messageERR, Color.DarkOrange, label);
    }
    private void msgGlobalERR(string messageERR, Label label)
    {
        resetStatus(label);
        setStatus(messageERR, Color.DarkRed, label);
    }

    /// <summary>
    /// Rebuilds both lookup tables from adArrayList, starting from empty ones. Entries without a
    /// SID are skipped. A repeated SID keeps the last name seen, because the indexer overwrites it.
    /// A repeated name keeps the first SID, because of the ContainsKey check. For example, two
    /// entries named "Sales" with SIDs A and B give nameToSidLookup["Sales"] = A, while sidLookup
    /// holds both A and B.
    /// </summary>
    private void PrepareSidDictionary()
    {
        sidLookup.Clear();
        nameToSidLookup.Clear();

        foreach (AdSearchForm.MyObject item in adArrayList)
        {
            if (!string.IsNullOrEmpty(item.SID))
            {
                // Mappatura SID -> Nome (per la visualizzazione della griglia)
                sidLookup[item.SID] = item.Name;

                // Mappatura Nome -> SID (per il salvataggio su file)
                // Se ci sono duplicati di nome (improbabile ma possibile), prendiamo il primo
                if (!nameToSidLookup.ContainsKey(item.Name))
                {
                    nameToSidLookup[item.Name] = item.SID;
                }
            }
        }
    }

    /// <summary>
    /// An unknown SID is returned unchanged. Callers compare the result with the input to tell
    /// whether a name was found.
    /// </summary>
    private string GetNameFromSid(string sid)
    {
        // Usa il dizionario precaricato (molto più veloce di chiamare AD ogni volta)
        if (sidLookup.TryGetValue(sid, out string name))
        {
            return name;
        }
        return sid; // Se non trovato, restituisce il SID originale
    }

    /// <summary>
    /// Only changes what the grid shows. The cell value stays a SID. A group-column value that
    /// starts with "S-1-" and is known to sidLookup is shown as the current domain, a backslash and
    /// the name, for example "corp.local\Sales". Unknown SIDs and plain text are shown as they are.
    /// </summary>
    private void dataGridView_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
    {
        // Casting sicuro: evita crash se sender non è il tipo atteso
        if (!(sender is DataGridView dgv) || e.Value == null) return;

        // Contains: così 'ApplicationAccessGroup' e 'SystemAccessGroup' vengono analizzati
        if (dgv.Columns[e.ColumnIndex].Name.Contains("Group"))
        {
            string sidToCheck = e.Value.ToString();

            if (sidToCheck.StartsWith("S-1-"))
            {
                string humanName = GetNameFromSid(sidToCheck);

                // Se la traduzione restituisce qualcosa di diverso (cioè un nome reale, non un altro SID)
                if (humanName != sidToCheck)
                {
                    // The prefix comes from GetCurrentDomainCONSOLE, so on a machine outside a
                    // domain it is the computer name.
                    string currentDomain = GetCurrentDomainCONSOLE();
                    // Formato: Dominio\Nome
                    e.Value = currentDomain + "\\" + humanName;
                    e.FormattingApplied = true;
                }
            }
        }
    }

    /// <summary>
    /// Reverses the formatting when the user commits a typed value. Any domain prefix is dropped,
    /// and the remaining name is swapped for its SID when nameToSidLookup knows it. For example,
    /// "corp.local\Sales" becomes "Sales" and is then stored as Sales' SID. A name that is not
    /// known is stored as the text that is left.
    /// </summary>
    private void dataGridView_CellParsing(object sender, DataGridViewCellParsingEventArgs e)
    {
        if (!(sender is DataGridView dgv) || e.Value == null) return;

        // Contains: così 'ApplicationAccessGroup' e 'SystemAccessGroup' vengono analizzati
        if (dgv.Columns[e.ColumnIndex].Name.Contains("Group"))
        {
            string textValue = e.Value.ToString();

            if (textValue.Contains("\\"))
            {
                string[] parts = textValue.Split('\\');
                // Only the part after the last backslash is kept, so "a\b\Sales" also reduces to
                // "Sales".
                textValue = parts[parts.Length - 1];
            }

            // If the lookup misses, ParsingApplied stays false and the grid applies its normal
            // parsing to the value.
            if (nameToSidLookup.TryGetValue(textValue, out string sid))
            {
                e.Value = sid;
                e.ParsingApplied = true;
            }
        }
    }
    #endregion

    /// <summary>
    /// Opens the system status window as a modal dialog. Any exception while opening it is shown to
    /// the user and ends the call.
    /// </summary>
    public void OpenVDIConfigurations()
    {
        try
        {
            Form frmStatus = new SystemStatusForm();
            frmStatus.ShowDialog();
        }
        catch (Exception err)
        {
            MessageBox.Show(err.Message);
            return;
        }
    }

    /// <summary>
    /// Opens the licence dialog with the paths, file names and theme it needs. After it closes, the
    /// licence is checked again, so a licence changed in the dialog takes effect straight away.
    /// </summary>
    public void OpenVDILicense()
    {
        try
        {
            Form licforma = new LicenceDialogSYSTEM(wl, LogWriter, configDir, serverFileName, portFileName, currentCfg.theme);
            licforma.ShowDialog();

            // forza la verifica della licenza
            LicenseCheckConsole();
        }
        catch (Exception err)
        {
            MessageBox.Show(err.Message);
            return;
        }
    }

    /// <summary>
    /// Controlla la licenza
    /// </summary>
    public void LicenseCheckConsole()
    {
        // Checks the licence in three stages. The customer name is read from license.lic, and the
        // console exits if it is null or the read throws. The due date is then compared with now,
        // and the console exits once it has passed. Finally the header labels and the updates area
        // are filled in. dtFirstActivation holds the value returned by readCustomerNameLicense and
        // is used for both the log and labelLicName.
        string dtFirstActivation = null;

        // Verifico integrità licenza
        try
        {
            // The licence file is always configDir followed by "\license.lic", the same path used
            // for the due-date reads below.
            dtFirstActivation = LicenseHelper.readCustomerNameLicense(Path.Combine(configDir, "license.lic"));
            if (dtFirstActivation != null) { LogWriter.LogWrite("Licensed to " + dtFirstActivation); }
            else
            {
                // Esco per violazione di sicurezza
                ProfilerServices.Exit("License missing, exiting...", LogWriter, this);
            }
        }
        catch (Exception e)
        {
            // Esco per violazione di sicurezza
            ProfilerServices.Exit("License error: " + e.Message + ", exiting...", LogWriter, this);
        }
        // Verifico data scadenza 

        if (DateTime.Now <= LicenseHelper.readDueDateLicense(Path.Combine(configDir, "license.lic")))
        {
            // The due date is read from the file again here, only to format it for the label shown
            // while the licence is still valid.
            labelDueDate.Text = "License expiration: " + LicenseHelper.readDueDateLicense(Path.Combine(configDir, "license.lic")).ToString("dd MMMM yyyy");
        }
        else ProfilerServices.Exit("License expired, you can not make changes. Renewing the license", LogWriter, this);

        // This line is reached when neither of the exit calls above stops the method.
        LogWriter.LogWrite("License ok");

        // Intestazione
        labelCopyright.Text = "Copyright ®" + wl.GetCopyright + " " + DateTime.Now.Year;
        // The version text from wl is used both for this label and for SetupUpdatesUi below.
        labelRelease.Text = "Version " + wl.GetVersion;
        labelLicName.Text = "Licensed to " + dtFirstActivation;

        // The updates area is prepared with the current version once the licence labels are set.
        SetupUpdatesUi(wl.GetVersion);
    }

    #region Macchina a Stati
    /// <summary>
    /// RESIZE AUTOMATICO ALLA FORM
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Form_Resize(object sender, EventArgs e)
    {
        // Lays out the tab control to fit the form. In container mode the tabs start at y 25,
        // below the configuration bar, and are 60 pixels shorter than the form. In classic mode
        // they start at y 2, are 45 pixels shorter, and the configuration controls are hidden. For
        // example, a 1000x700 form gives 980x640 tabs in container mode and 980x655 tabs in
        // classic mode.
        if (ISCONTAINER)
        {
            LogWriter.LogWrite(LogType.Warning, "Form resize: CONTAINER");

            //aggiusto la posizione e la dimensione dei controlli
            Control control = ((Control)sender);
            int formwidth = Width;
            int formheight = Height;
            /// CONTAINERS
            tabConsole.Size = new System.Drawing.Size(formwidth - 20, formheight - 60);
            tabConsole.Location = new Point(2, 25);

        }
        else
        {
            LogWriter.LogWrite(LogType.Warning, "Form resize: CLASSIC");

            //aggiusto la posizione e la dimensione dei controlli
            Control control = ((Control)sender);
            int formwidth = Width;
            int formheight = Height;
            /// CONTAINERS
            tabConsole.Size = new System.Drawing.Size(formwidth - 20, formheight - 45);
            tabConsole.Location = new Point(2, 2);
            // Configurazione (container)
            comboBoxConfiguration.Visible = false;
            buttonManageConfiguration.Visible = false;
            labelConfiguration.Visible = false;
        }

    }
    #endregion

    #region CTRL DATAGRIDVIEW GROUPS

    /// <summary>
    /// Both link labels go through the public methods, so the links and any other caller open the
    /// same dialogs.
    /// </summary>
    private void linkLabelConfigurations_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
        // Open VDI configurations
        OpenVDIConfigurations();
    }

    private void linkLabelConfigurations2_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
        // Open VDI license
        OpenVDILicense();
    }
    #endregion
    #region Container

    /// <summary>
    /// Inizializza il container
    /// </summary>
    public void InitContainer()
    {
        // Loads the configuration list and selects the one for this machine, with the
        // change-tracking events turned off. The steps are: load the list, run the migration if an
        // old-format settings or menu file is found, bind the list to the combo box, and pick the
        // machine's configuration, falling back to "Default" or the first item. The finally block
        // turns the events back on even when a step throws, so the form is never left with them
        // detached.
        try
        {
            try
            {
                // 1. SBLOCCO EVENTI: Sospendiamo i controlli durante il load
                GestisciEventiModifiche(this, false);

                // OpenConfigurations may create or rewrite this file while it reads it. See that
                // method.
                string filePathConfigurations = Path.Combine(configDir, containerFileName);
                OpenConfigurations(filePathConfigurations, out DataTable dtContainers);

                // Inject Default if file is missing/new
                // Se non ci sono container, iniettiamo un Default "virtuale" senza salvare su file.
                if (dtContainers == null || dtContainers.Rows.Count == 0)
                {
                    // The fallback row is only added to the in-memory table and is never written
                    // to the file. Its ID column holds strings, unlike the int column
                    // OpenConfigurations builds.
                    LogWriter.LogWrite("CONTAINER WARNING: dtContainers is null or empty. Injecting Default row (ID 0).");
                    dtContainers = new DataTable();
                    dtContainers.Columns.Add("ConfigurationId", typeof(string));
                    dtContainers.Columns.Add("ConfigurationName", typeof(string));
                    DataRow defaultRow = dtContainers.NewRow();
                    defaultRow["ConfigurationId"] = "0";
                    defaultRow["ConfigurationName"] = "Default";
                    dtContainers.Rows.Add(defaultRow);
                }

                // Migration in CONTAINER ----------------------
                string settingsFile = Path.Combine(configDir, settingsFileName);
                string menuFile = Path.Combine(configDir, menuFileName);
                bool isSettingsOldFormat = IsSettingsOldFormat(settingsFile);
                bool isMenuOldFormat = IsMenuOldFormat(menuFile);

                if (isMenuOldFormat || isSettingsOldFormat)
                {
                    LogWriter.LogWrite("CONTAINER menu file migration STARTED.");
                    // The list is bound before ExecuteSaveAll(null) runs, so the combo box already
                    // holds the configurations during the save that follows.
                    AssociaTabellaAComboBox(dtContainers);
                    ExecuteSaveAll(null);

                    // ✨ AGGIORNA IL DATATABLE subito
                    LogWriter.LogWrite("CONTAINER refreshing configurations after migration...");
                    // The list is read again so the table reflects whatever the migration save
                    // left in the configurations file.
                    OpenConfigurations(filePathConfigurations, out dtContainers);
                    // Se dopo la migrazione la lista è ancora vuota, inietta Default virtuale
                    if (dtContainers == null || dtContainers.Rows.Count == 0)
                    {
                        dtContainers = new DataTable();
                        dtContainers.Columns.Add("ConfigurationId", typeof(string));
                        dtContainers.Columns.Add("ConfigurationName", typeof(string));
                        DataRow defaultRow = dtContainers.NewRow();
                        defaultRow["ConfigurationId"] = "0";
                        defaultRow["ConfigurationName"] = "Default";
                        dtContainers.Rows.Add(defaultRow);
                    }
                    LogWriter.LogWrite("CONTAINER menu file migration COMPLETED.");
                }

                //---------------------- End Migration -------------

                // ASSOCIAZIONE CORRETTA CHIAMANDO IL METODO DEDICATO
                AssociaTabellaAComboBox(dtContainers);

                comboBoxConfiguration.Enabled = true;
                // The combo box's Tag holds the selected value as it stands right after binding.
                comboBoxConfiguration.Tag = comboBoxConfiguration.SelectedValue;

                if (dtContainers.Rows.Count > 0)
                {
                    // Recupera l'ID configurazione associato a questa macchina tramite agents.xml
                    int targetId = TargetContainerId.GetTargetContainerId(configDir, agentsFileName, containerFileName,   productName, productVersion, LogWriter);
                    // The ID is stored for ComboBoxConfiguration_DrawItem, which draws the
                    // matching item in bold.
                    _currentTargetIdOfCurrentAgent = targetId;
                    comboBoxConfiguration.DropDownStyle = ComboBoxStyle.DropDownList;
                    comboBoxConfiguration.DrawMode = DrawMode.OwnerDrawFixed;
                    // The handler is removed before it is added, so calling InitContainer more
                    // than once still leaves a single DrawItem subscription.
                    comboBoxConfiguration.DrawItem -= new DrawItemEventHandler(ComboBoxConfiguration_DrawItem);
                    comboBoxConfiguration.DrawItem += new DrawItemEventHandler(ComboBoxConfiguration_DrawItem);

                    bool machineConfigLoaded = false;

                    // Selezione pulita basata sull'ID associato alla macchina
                    if (targetId > 0)
                    {
                        // SelectedValue is matched against the ConfigurationId values.
                        // SelectedIndex is checked next to learn whether an item actually matched.
                        comboBoxConfiguration.SelectedValue = targetId;

                        if (comboBoxConfiguration.SelectedIndex != -1)
                        {
                            machineConfigLoaded = true;
                            LogWriter.LogWrite($"UserCfg - ComboBox item auto-selected via TargetContainerId: {targetId}");
                        }
                        else
                        {
                            // Cerca l'ID target nel DataTable originale evitando i null type crash
                            for (int idx = 0; idx < dtContainers.Rows.Count; idx++)
                            {
                                // This second search compares through Convert.ToInt32, so it also
                                // matches when the ID column holds strings, as in the injected
                                // Default table, where the int targetId would not equal a value
                                // such as "5". The row index can be used as the combo box index
                                // because the table is bound directly, without sorting.
                                if (dtContainers.Rows[idx]["ConfigurationId"] != DBNull.Value &&
                                    Convert.ToInt32(dtContainers.Rows[idx]["ConfigurationId"]) == targetId)
                                {
                                    comboBoxConfiguration.SelectedIndex = idx;
                                    machineConfigLoaded = true;
                                    LogWriter.LogWrite($"UserCfg - ComboBox item auto-selected via DataTable index lookup for ID: {targetId}");
                                    break;
                                }
                            }
                        }
                    }

                    // FALLBACK SICUREZZA: Se non abbiamo caricato la config della macchina (targetId = 0, ID non trovato nel file),
                    // caricando la Default. Ripristina la prima configurazione (solitamente quella Default) 
                    // per far ripartire correttamente il ciclo di popolamento delle sezioni e delle 4 griglie.
                    // carichiamo la configurazione "Default" per garantire il popolamento delle 4 griglie
                    if (!machineConfigLoaded)
                    {
                        // FindStringExact searches the displayed names, so this finds the
                        // configuration shown as "Default".
                        int defaultIndex = comboBoxConfiguration.FindStringExact("Default");
                        if (defaultIndex != -1)
                        {
                            // Seleziona la Default. Questo scatenerà comboBoxConfiguration_SelectedIndexChanged
                            comboBoxConfiguration.SelectedIndex = defaultIndex;
                            LogWriter.LogWrite("UserCfg - Machine not identified or ID not found. Selected 'Default' configuration.");
                        }
                        else
                        {
                            // Se non c'è un nome "Default", prende la prima riga disponibile (Indice 0)
                            comboBoxConfiguration.SelectedIndex = 0;
                            // Index 0 exists here because this branch only runs when the table has
                            // at least one row.
                            LogWriter.LogWrite("UserCfg - 'Default' configuration not found. Selected first available item (Index 0).");
                        }
                    }
                }

                // The status labels are cleared once loading has finished without an exception.
                resetAllStatus();
            }
            catch (Exception exc)
            {
                // Usa il Writer dedicato
                LogWriter.LogWrite(LogType.Error, "Container init exception: " + exc.Message);
            }
        }
        finally
        {
            // 2. RIPRISTINO GARANTITO: Rilasciamo i controlli al termine del processo visivo di caricamento
            GestisciEventiModifiche(this, true);
        }
    }

    /// <summary>
    /// Associa il DataTable alle proprietà del ComboBox (DisplayMember, ValueMember e DataSource)
    /// </summary>
    /// <param name="dt">La tabella delle configurazioni da caricare</param>
    private void AssociaTabellaAComboBox(DataTable dt)
    {
        // Rebinds the configuration combo box to a new table. Setting DataSource to null first
        // drops the old binding before the new one is attached. Names are displayed, and the ID
        // becomes SelectedValue.
        if (comboBoxConfiguration == null) return;

        // 1. Svuota la datasource per evitare duplicazioni o residui della configurazione precedente
        comboBoxConfiguration.DataSource = null;

        // 2. Aggancia la nuova tabella visualizzando i nomi e tenendo nascosto l'ID
        comboBoxConfiguration.DataSource = dt;
        comboBoxConfiguration.DisplayMember = "ConfigurationName";
        comboBoxConfiguration.ValueMember = "ConfigurationId";
    }

    /// <summary>
    /// Disegna gli elementi della ComboBox in grassetto se appartengono alla macchina corrente
    /// </summary>
    private void ComboBoxConfiguration_DrawItem(object sender, DrawItemEventArgs e)
    {
        // Se l'indice non è selezionabile interrompe
        if (e.Index < 0) return;

        // The combo box is bound to a DataTable, so each item is a DataRowView. Its displayed text
        // comes from GetItemText, which uses DisplayMember.
        ComboBox cb = (ComboBox)sender;

        // Sfondo standard del controllo WinForms (gestisce automaticamente lo stato di selezione/colore sistema)
        e.DrawBackground();

        // Recupero il testo da stampare
        string itemText = cb.GetItemText(cb.Items[e.Index]);

        // Controllo se il Nome corrisponde alla macchina corrente 
        bool isTargetMachine = false;
        var checkRow = cb.Items[e.Index] as System.Data.DataRowView;

        // Items that are not DataRowView, or that have a null ID, are never bold.
        if (checkRow != null)
        {
            // Verifica se l'ID sulla riga corrisponde all'ID salvato e attivo sulla macchina
            if (checkRow["ConfigurationId"] != DBNull.Value &&
                Convert.ToInt32(checkRow["ConfigurationId"]) == _currentTargetIdOfCurrentAgent)
            {
                isTargetMachine = true;
            }
        }

        // Only the item whose ID equals the ID InitContainer stored for this machine is bold.
        var fstyle = (isTargetMachine ? FontStyle.Bold : FontStyle.Regular);

        // Selezione del font (Bold se è la macchina corrente, altrimenti quello di default dell'UI)
        using (Font itemFont = new Font(e.Font, fstyle))
        {
            // Usa il colore testo del sistema se l'item è evidenziato per garantire la leggibilità, 
            // altrimenti usa il ForeColor della ComboBox
            Color textColor = (e.State & DrawItemState.Selected) == DrawItemState.Selected
                              ? SystemColors.HighlightText
                              : cb.ForeColor;

            // The brush and the derived font are disposed after each draw, because the event runs
            // once for every visible item.
            using (Brush textBrush = new SolidBrush(textColor))
            {
                // Margine leggero a sinistra per non attaccare il testo al bordo
                Rectangle textRect = new Rectangle(e.Bounds.X + 1, e.Bounds.Y, e.Bounds.Width, e.Bounds.Height);
                // The text is shifted one pixel right of the item bounds so it does not touch the
                // left border.
                e.Graphics.DrawString(itemText, itemFont, textBrush, textRect);
            }
        }

        // Disegna il riquadro tratteggiato standard se l'item è in focus da tastiera
        e.DrawFocusRectangle();
    }
 
    /// <summary>
    /// Returns the configuration list as (int ID, name) rows and repairs the file on the way. A
    /// missing, empty or unreadable file is replaced by a new "root". A "Default" entry with ID 0
    /// is added when there are no Configuration elements. Entries without an ID get the next number
    /// after the highest existing one, and "Default" is forced to ID 0. The file is saved only if
    /// something changed. For example, entries Default (no ID), Office (3) and Lab (no ID) become
    /// 0, 3 and 4.
    /// </summary>
    public void OpenConfigurations(string configFilePath, out DataTable dtElencoConfigNames)
    {
        // 1. Inizializza la tabella di output con uno schema fisso e ordinato [id, name]
        dtElencoConfigNames = new DataTable("Configurations");
        dtElencoConfigNames.Columns.Add("ConfigurationId", typeof(int));
        dtElencoConfigNames.Columns.Add("ConfigurationName", typeof(string));

        XDocument xdoc;
        bool isModified = false;

        // 2. Apertura e validazione del file fisico XML
        bool fileExists = File.Exists(configFilePath);
        // A zero-length file is treated like a missing one, since loading it as XML would throw.
        bool fileIsEmpty = (fileExists && new FileInfo(configFilePath).Length == 0);

        if (!fileExists || fileIsEmpty)
        {
            xdoc = new XDocument(new XElement("root"));
            isModified = true;
        }
        else
        {
            try
            {
                xdoc = XDocument.Parse(File.ReadAllText(configFilePath));
                if (xdoc.Root == null)
                {
                    xdoc.Add(new XElement("root"));
                    isModified = true;
                }
            }
            catch (System.Xml.XmlException)
            {
                // Unreadable XML is replaced by an empty root and isModified is set, so the save
                // below overwrites the file with the new document.
                xdoc = new XDocument(new XElement("root"));
                isModified = true;
            }
        }

        var root = xdoc.Root;

        // Assicura l'esistenza del nodo obbligatorio di default con ID fisso "0"
        if (!root.Elements("Configuration").Any())
        {
            // The Default entry is added only when there are no Configuration elements at all. A
            // file that has other entries but no Default does not get one.
            root.Add(new XElement("Configuration",
                new XElement("ConfigurationId", 0),
                new XElement("ConfigurationName", "Default")
            ));
            isModified = true;
        }

        // 3. Calcolo dell'ID massimo presente nel file
        int maxId = 0;
        // IDs that do not parse as int are ignored when finding the maximum. Such a value is left
        // in place and makes the int.Parse below throw, which propagates to the caller.
        foreach (var cfg in root.Elements("Configuration"))
        {
            var idNode = cfg.Element("ConfigurationId");
            if (idNode != null && int.TryParse(idNode.Value, out int currentId))
            {
                if (currentId > maxId) maxId = currentId;
            }
        }

        // 4. Migrazione dinamica: Assegnazione ID sequenziali alle righe vecchie e sanitizzazione del Default
        foreach (var cfgNode in root.Elements("Configuration"))
        {
            string name = (string)cfgNode.Element("ConfigurationName");
            var idNode = cfgNode.Element("ConfigurationId");

            if (idNode == null)
            {
                // SE MANCA L'ID: Il nodo è vecchio. Gli assegniamo l'ID anteponendolo.
                // Se NON È IL DEFAULT, calcoliamo l'ID. Se È IL DEFAULT, gli diamo l'ID 0.
                int newId = !string.Equals(name, "Default", StringComparison.OrdinalIgnoreCase) ? ++maxId : 0;

                // Inserisce l'elemento in cima per replicare lo stile d'ordine dei nodi originali
                cfgNode.AddFirst(new XElement("ConfigurationId", newId));
                isModified = true;
            }
            else if (string.Equals(name, "Default", StringComparison.OrdinalIgnoreCase) && idNode.Value != "0")
            {
                // SANITIZZAZIONE FORZATA: Se presente un nodo Default sbagliato, forza l'ID a "0"
                idNode.Value = "0";
                isModified = true;
            }
        }

        // Salva su file solo se sono avvenute modifiche strutturali per rispettare il dirty flag
        if (isModified)
        {
            // A failed save is only logged, and the list is still returned from the in-memory
            // document.
            try { xdoc.Save(configFilePath); }
            catch (Exception ex) { LogWriter.LogWrite(LogType.Error, "Error updating configuration IDs on file: " + ex.Message); }
        }

        // 5. Estrazione pulita dei dati: Columns[0] è l'ID, Columns[1] è il Nome
        var items = root.Elements("Configuration")
                    .Select(x => new
                    {
                        Id = x.Element("ConfigurationId") != null ? int.Parse(x.Element("ConfigurationId").Value) : 0,
                        Name = (string)x.Element("ConfigurationName")
                    })
                    .Where(c => !string.IsNullOrEmpty(c.Name));

        // Popolamento della proprietà di uscita
        foreach (var item in items)
        {
            dtElencoConfigNames.Rows.Add(item.Id, item.Name);
        }
    }

    // Metodo di appoggio per la forma vecchia
    private bool IsSettingsOldFormat(string filePath)
    {
        // Decides whether the settings file needs the container migration. A missing or empty file
        // gives false, since there is nothing to migrate. Unreadable XML, or a root not named
        // "root", gives true. Otherwise the result is true when any Settings element lacks a
        // containerId attribute or still has a container attribute.
        if (!File.Exists(filePath) || new FileInfo(filePath).Length == 0)
            return false;

        try
        {
            XDocument doc = XDocument.Parse(File.ReadAllText(filePath));
            if (doc.Root == null) return true;
            if (!string.Equals(doc.Root.Name.LocalName, "root", StringComparison.OrdinalIgnoreCase)) return true;

            return doc.Root.Elements("Settings").Any(x => x.Attribute("containerId") == null || x.Attribute("container") != null);
        }
        catch { return true; }
    }

    // Metodo di appoggio per la forma vecchia
    private bool IsMenuOldFormat(string filePath)
    {
        // Applies the same rules as the settings check, but to Menu elements in the menu file.
        if (!File.Exists(filePath) || new FileInfo(filePath).Length == 0)
            return false;

        try
        {
            XDocument doc = XDocument.Parse(File.ReadAllText(filePath));
            if (doc.Root == null) return true;
            if (!string.Equals(doc.Root.Name.LocalName, "root", StringComparison.OrdinalIgnoreCase)) return true;

            return doc.Root.Elements("Menu").Any(x => x.Attribute("containerId") == null || x.Attribute("container") != null);
        }
        catch { return true; }
    }



    /// <summary>
/// Recupera il nome del dominio corrente o restituisce il nome del computer se non è in dominio
/// </summary>
/// <returns>Stringa contenente il nome del dominio o il nome della macchina</returns>
public static string GetCurrentDomainCONSOLE()
    {
        // Returns the current domain's name. Any exception, including the one raised when the
        // machine is not in a domain, falls back to the computer name, so callers always get a
        // string.
        try
        {
            // Tenta di recuperare il contesto del dominio corrente
            using (System.DirectoryServices.ActiveDirectory.Domain domain = System.DirectoryServices.ActiveDirectory.Domain.GetCurrentDomain())
                return domain.Name;
        }
        catch (System.DirectoryServices.ActiveDirectory.ActiveDirectoryOperationException)
        {
            // Caso specifico: la macchina non è membro attivo di un dominio
            return Environment.MachineName;
        }
        catch (Exception)
        {
            // Fallback per qualsiasi altra eccezione imprevista
            return Environment.MachineName;
        }
    }
        

#endregion

    private void buttonManageConfiguration_Click(object sender, EventArgs e)
    {
        // The button only forwards to the public method, which can also be called on its own.
        GestisciConfigurazione();
    }

    

    #region Metodi Configurazione

    /// <summary>
    /// Runs a whole edit of the configuration list. The bound table is copied for the dialog, and
    /// the original names and the current selection are recorded. The static and dynamic agent
    /// files are merged into a temporary file, and ManageContainer is shown with the copy. Only
    /// when it closes with OK are the changes passed to ConsolidaModifichePostForm. Any exception
    /// is logged, and the dialog's changes are not applied.
    /// </summary>
    public void GestisciConfigurazione()
    {
        LogWriter.LogWrite(">>> [START] Entered GestisciConfigurazione().");

        try
        {
            // Estraiamo la DataTable originale referenziata dal ComboBox
            DataTable dtOriginal_ = comboBoxConfiguration.DataSource as DataTable;
            // Once the table is usable, its names are recorded as name-to-ID pairs ignoring case.
            // Two names that differ only in case make ToDictionary throw, which the outer catch
            // logs before the dialog ever opens.
            if (dtOriginal_ == null)
            {
                LogWriter.LogWrite(LogType.Warning, ">>> [ABORT] ComboBox DataSource is null or not valid.");
                return;
            }

            // ─── BACKUP NOMI ORIGINALI (Ottimizzazione Rename) ───────────────
            // Congela i nomi attuali prima di passarli alla finestra di gestione,
            // così da distinguere una vera rinomina da una riga nuova.
            var originalNames_ = dtOriginal_.AsEnumerable()
                .Where(row => row.RowState != DataRowState.Deleted)
                .ToDictionary(
                    row => row["ConfigurationName"].ToString(),
                    row => Convert.ToInt32(row["ConfigurationId"]),
                    StringComparer.OrdinalIgnoreCase);

            // The starting name is "Default". A DataRowView SelectedValue supplies its name
            // directly. Otherwise SelectedValue is taken as the ID and matched as text against the
            // table, and the name stays "Default" if no row matches.
            string currentConfigName = "Default";
            if (comboBoxConfiguration.SelectedValue is DataRowView drv)
                currentConfigName = drv["ConfigurationName"].ToString();
            else if (comboBoxConfiguration.SelectedValue != null)
            {
                var matchingRow = dtOriginal_.AsEnumerable()
                    .FirstOrDefault(r => r["ConfigurationId"].ToString() == comboBoxConfiguration.SelectedValue.ToString());
                if (matchingRow != null) currentConfigName = matchingRow["ConfigurationName"].ToString();
            }

            // Copia per lavorare in grid senza toccare immediatamente il memory binding della UI
            DataTable dtToManage_ = dtOriginal_.Copy();

            string staticAgentsPath_ = Path.Combine(configDir, agentsFileName);
            string dynamicAgentsPath_ = Path.Combine(configDir, agentsDynamicFileName);
            // The temporary file has a fixed name in the user's temp folder and is replaced on
            // every call.
            string tempAgentsPath_ = Path.Combine(Path.GetTempPath(), "Agents_Merged_Temp.xml");

            LogWriter.LogWrite($">>> [FILE CHECK] Static: '{staticAgentsPath_}', Dynamic: '{dynamicAgentsPath_}'");

            // The static agents file is required. The dynamic one is optional, and the merge goes
            // on without it.
            if (!File.Exists(staticAgentsPath_))
            {
                LogWriter.LogWrite(LogType.Error, ">>> [ABORT] The base static file does not exist on disk: " + staticAgentsPath_);
                return;
            }

            // Crea il file temporaneo che fonde i due file e viene passato al Form
            EseguiMergeTemporaneoAgenti(staticAgentsPath_, dynamicAgentsPath_, tempAgentsPath_);

            LogWriter.LogWrite(">>> [UI] Opening the ManageContainer form with temporary file: '" + tempAgentsPath_ + "'");
            // The dialog gets the copied table and the merged temporary file, never the original
            // agent files.
            using (ManageContainer manageForm_ = new ManageContainer(dtToManage_, tempAgentsPath_))
            {
                DialogResult userResult_ = manageForm_.ShowDialog();
                LogWriter.LogWrite($">>> [UI] Form closed with result: {userResult_}");

                if (userResult_ == DialogResult.OK)
                {
                    // The accepted dialog, the edited copy, the recorded names, the starting
                    // configuration name and all three agent paths are passed on so the changes
                    // can be applied.
                    ConsolidaModifichePostForm(manageForm_, dtToManage_, originalNames_, currentConfigName, staticAgentsPath_, dynamicAgentsPath_, tempAgentsPath_);
                }
                else
                {
                    LogWriter.LogWrite(">>> [UI] Save cancelled by the user (Cancel or X pressed).");
                }
            }
        }
        catch (Exception err)
        {
            LogWriter.LogWrite(LogType.Error, ">>> [CRITICAL EXCEPTION] Error in GestisciConfigurazione: " + err.Message);
        }

        LogWriter.LogWrite(">>> [END] Exited GestisciConfigurazione().");
    }

    /// <summary>
    /// Merge temporaneo per caricare la griglia: unisce in memoria i dati statici e dinamici dei sensori
    /// </summary>
    private void EseguiMergeTemporaneoAgenti(string staticPath, string dynamicPath, string tempPath)
    {
        // Writes to tempPath a copy of the static agents document with the dynamic FQDN and
        // last-sync values added, matching agents by IP. Values are appended as new child
        // elements, and any element of the same name already in the static node stays beside them.
        // If anything fails, the static file is copied to tempPath unchanged.
        LogWriter.LogWrite(">>> [MERGE] Starting the data merge for the grid...");
        try
        {
            // Only the loaded copy is changed. The static file on disk is never written by this
            // method.
            XDocument staticDoc = XDocument.Parse(File.ReadAllText(staticPath));
            int initialCount = staticDoc.Root?.Elements("Agent").Count() ?? 0;
            LogWriter.LogWrite($">>> [MERGE] Static file loaded. Found {initialCount} agents.");

            if (File.Exists(dynamicPath) && new FileInfo(dynamicPath).Length > 0)
            {
                XDocument dynDoc = XDocument.Parse(File.ReadAllText(dynamicPath));
                // Dynamic agents are keyed by their trimmed IP, ignoring case. Agents without an
                // IP are skipped. Two dynamic agents with the same IP make ToDictionary throw,
                // which leads to the fallback copy.
                if (staticDoc.Root != null && dynDoc.Root != null)
                {
                    // Associa gli agenti dinamici in base all'IP della macchina
                    var dynAgentsMap = dynDoc.Root.Elements("Agent")
                        .Where(x => x.Element("AgentIp") != null)
                        .ToDictionary(
                            x => x.Element("AgentIp").Value.Trim(),
                            x => x,
                            StringComparer.OrdinalIgnoreCase
                        );

                    LogWriter.LogWrite($">>> [MERGE] Dynamic file loaded. Found {dynAgentsMap.Count} IP matches.");

                    int mergedCount = 0;
                    // Inietta i valori dinamici AGGIORNATI negli elementi del file temporaneo
                    foreach (var staticAgent in staticDoc.Root.Elements("Agent"))
                    {
                        // A static agent without an IP becomes an empty string and is never
                        // matched.
                        string sIp = staticAgent.Element("AgentIp")?.Value?.Trim() ?? "";
                        if (!string.IsNullOrEmpty(sIp) && dynAgentsMap.TryGetValue(sIp, out XElement dynAgent))
                        {
                            // Fields that are missing or empty in the dynamic agent are not added,
                            // so an existing static value is never joined by an empty one.
                            string newFqdn = dynAgent.Element("AgentFqdn")?.Value ?? "";
                            string newFqdnFull = dynAgent.Element("AgentFqdnFull")?.Value ?? "";
                            string syncTime = dynAgent.Element("LastSyncRequest")?.Value ?? "";

                            // Aggiunge i campi non vuoti all'albero in memoria
                            if (!string.IsNullOrEmpty(newFqdn))
                                staticAgent.Add(new XElement("AgentFqdn", newFqdn));
                            if (!string.IsNullOrEmpty(newFqdnFull))
                                staticAgent.Add(new XElement("AgentFqdnFull", newFqdnFull));
                            if (!string.IsNullOrEmpty(syncTime))
                                staticAgent.Add(new XElement("LastSyncRequest", syncTime));

                            // The count covers agents whose IP matched, even when none of their
                            // three fields had a value to add.
                            mergedCount++;
                        }
                    }
                    LogWriter.LogWrite($">>> [MERGE] Injected dynamic data into {mergedCount} in-memory nodes.");
                }
            }
            else
            {
                // With no usable dynamic file, the static document is saved to tempPath as it is.
                LogWriter.LogWrite(">>> [MERGE] Dynamic file missing or empty. Skipping the injection of temporary data.");
            }

            // Salva il file temporaneo per trasferire i dati alla grid
            staticDoc.Save(tempPath);
            LogWriter.LogWrite(">>> [MERGE SUCCESS] Merged temporary file saved to: '" + tempPath + "'");
        }
        catch (Exception err)
        {
            // The copy overwrites any earlier temporary file. If it fails too, the error is logged
            // and tempPath keeps whatever it held before.
            LogWriter.LogWrite(LogType.Error, ">>> [MERGE ERROR] Failed. Falling back to the pure static file. Error: " + err.Message);
            try { File.Copy(staticPath, tempPath, true); }
            catch (Exception exCopy) { LogWriter.LogWrite(LogType.Error, ">>> [MERGE ERROR] The fallback copy failed too: " + exCopy.Message); }
        }
    }

    #endregion

}
