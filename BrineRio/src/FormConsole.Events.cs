/*
 * Handles the console form's grid events, its help and license dialogs, its layout on resize, and
 * the setup of its configuration combo box. Group columns keep SIDs as their stored values:
 * PrepareSidDictionary fills two lookups from adArrayList, and the formatting and parsing handlers
 * use them to show names and store SIDs. InitContainer loads or repairs the container XML through
 * OpenConfigurations and migrates old-format settings and menu files by saving everything. It then
 * binds the configurations to the combo and selects the one matching this agent's target id. The
 * owner-draw handler reads the same target id to show that entry in bold.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Xml.Linq;
using System.Windows.Forms;
using System.Data;
using System.IO;

public partial class FormConsole : Form
{
    private void dataGridViewODBC_CellClick(object sender, DataGridViewCellEventArgs e)
    {
        // Header clicks carry RowIndex -1, so only data rows in the
        // dataGridViewColumnSelectUserGroupODBC column open the search dialog.
        if(e.RowIndex < 0 || !(e.ColumnIndex == dataGridViewODBC.Columns["dataGridViewColumnSelectUserGroupODBC"].Index))
            return;
            
        // inDomain separates the two failure cases. It stays false when building the domain
        // PrincipalContext throws, so the catch shows the generic "not in domain" text. Once it is
        // true, errors raised by the dialog are shown with their own message.
        bool inDomain = false;
        try
        {
            // Creating a Domain PrincipalContext works as a domain membership probe; only success
            // matters, so it is disposed at once.
            System.DirectoryServices.AccountManagement.PrincipalContext ctx = new System.DirectoryServices.AccountManagement.PrincipalContext(System.DirectoryServices.AccountManagement.ContextType.Domain);
            ctx.Dispose();
            inDomain = true;
            using(AdSearchForm adSF = new AdSearchForm(adArrayList, LogWriter, wl, currentCfg.theme)) {
                DialogResult result = adSF.ShowDialog();
                if(result == DialogResult.OK) {
                    // Cancel, or a null ReturnName, leaves the clicked row's group cell unchanged.
                    if(adSF.ReturnName != null)
                        this.dataGridViewODBC.Rows[e.RowIndex].Cells["dataGridViewColGroupUserODBC"].Value = adSF.ReturnName;
                }
            }
        }
        catch(Exception exc)
        {
            MessageBox.Show(inDomain ? exc.Message : "You are not in Active Directory domain context", "Warning", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation, System.Windows.Forms.MessageBoxDefaultButton.Button1, System.Windows.Forms.MessageBoxOptions.DefaultDesktopOnly);
            // Once the message box closes, the console is raised above other windows again.
            this.BringToFront();
        }
    }
    
    private void dataGridViewODBC_DataError(object sender, DataGridViewDataErrorEventArgs e)
    {
        try
        {
        }
        catch(Exception)
        {
        }
    }
    
    private void buttonSaveODBC_Click(object sender, EventArgs e)
    {
        // Shares the save-all routine and sends its result messages to the ODBC tab's status
        // label.
        ExecuteSaveAll(labelStatusODBC);
    }
    
        private void tabMenu_Click(object sender, EventArgs e) {
            
        }
    
        private void buttonHelp_Click(object sender, EventArgs e)
        {
            // WM_SYSCOMMAND with SC_CONTEXTHELP, sent to the form's own handle, puts the window
            // into context-help mode, the same as pressing the caption's help button.
            const int WM_SYSCOMMAND = 0x112;
            const int SC_CONTEXTHELP = 0xF180;
            
            SendMessage(this.Handle, WM_SYSCOMMAND, (IntPtr)SC_CONTEXTHELP, IntPtr.Zero);
        }
    
    
        /// <summary>
        /// The three msgGlobal helpers clear the label with resetStatus before setStatus writes the
        /// new text, so no earlier message or color is left behind. They differ only in color:
        /// green for OK, dark orange for warnings, dark red for errors.
        /// </summary>
        void msgGlobalOK(string messageOk, Label label)
        {
            resetStatus(label);
            setStatus(messageOk, Color.Green, label);
        }
    
        void msgGlobalWARN(string messageERR, Label label)
        {
            resetStatus(label);
            setStatus(messageERR, Color.DarkOrange, label);
        }
        
        void msgGlobalERR(string messageERR, Label label)
        {
            resetStatus(label);
            setStatus(messageERR, Color.DarkRed, label);
        }
        
        /// <summary>
        /// Must run before the grids format or parse group cells, since both lookups are rebuilt
        /// here from scratch; items with no SID are skipped. sidLookup lets the last item with a
        /// given SID win, while nameToSidLookup keeps the first SID seen for each name. Example:
        /// items (Sales, S-1-a) then (Sales, S-1-b) map both SIDs to "Sales", but "Sales" parses
        /// back to S-1-a.
        /// </summary>
        private void PrepareSidDictionary()
        {
            sidLookup.Clear();
            nameToSidLookup.Clear();
            
            foreach (MyObject item in adArrayList)
            {
                if (!string.IsNullOrEmpty(item.SID))
                {
                    sidLookup[item.SID] = item.Name; 
                    if(!nameToSidLookup.ContainsKey(item.Name)) {
                        nameToSidLookup[item.Name] = item.SID;
                    }
                }
            }
        }

        /// <summary>
        /// An unknown SID comes back unchanged, so callers detect a miss by comparing the result
        /// with the input.
        /// </summary>
        private string GetNameFromSid(string sid)
        {
            if (sidLookup.TryGetValue(sid, out string name))
            {
                return name;
            }
            return sid; 
        }

        /// <summary>
        /// Display-only conversion for any column whose name contains "Group": a value starting
        /// with "S-1-" that is found in sidLookup is shown as domain\name. Example: a known SID for
        /// "Sales" in domain CORP displays as "CORP\Sales", while the cell value stays the SID.
        /// Unknown SIDs and other text are shown raw. FormattingApplied tells the grid not to
        /// format the value further.
        /// </summary>
        private void dataGridView_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            DataGridView dgv = sender as DataGridView;
            if (dgv == null || e.Value == null) return;

            if (dgv.Columns[e.ColumnIndex].Name.Contains("Group"))
            {
                string valore = e.Value.ToString();
                
                if (valore.StartsWith("S-1-")) 
                {
                    string nome = GetNameFromSid(valore);
                    if (nome != valore)
                    {
                        // The domain is looked up again for every formatted cell; off a domain it
                        // is the machine name.
                        string domain = GetCurrentDomainCONSOLE();
                        e.Value = domain + "\\" + nome;
                        e.FormattingApplied = true;
                    }
                }
            }
        }

        /// <summary>
        /// Reverses CellFormatting when the user commits an edit in a Group column. Text such as
        /// "CORP\Sales" is cut to "Sales" after the last backslash and looked up by bare name, so
        /// the domain part is ignored. A known name is stored as its SID. An unknown name stays as
        /// typed.
        /// </summary>
        private void dataGridView_CellParsing(object sender, DataGridViewCellParsingEventArgs e)
        {
            DataGridView dgv = sender as DataGridView;
            if (dgv == null || e.Value == null) return;

            if (dgv.Columns[e.ColumnIndex].Name.Contains("Group"))
            {
                string valoreInserito = e.Value.ToString();
                string sid;

                if (valoreInserito.Contains("\\"))
                {
                    string[] parts = valoreInserito.Split('\\');
                    valoreInserito = parts[parts.Length - 1];
                }

                if (nameToSidLookup.TryGetValue(valoreInserito, out sid))
                {
                    e.Value = sid; 
                    e.ParsingApplied = true;
                }
            }
        }
        
        private void linkLabelConfigurations_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            OpenVDIConfigurations();
        }
        
        private void linkLabelConfigurations2_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            OpenVDILicense();
        }

        public void OpenVDIConfigurations()
        {
            try
            {
                // Shown modally; any exception raised while creating or showing the form is
                // reported in a plain message box.
                SystemStatusForm vdiConfig = new SystemStatusForm();
                vdiConfig.ShowDialog();
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message);
            }
        }
        
        public void OpenVDILicense()
        {
            try
            {
                LicenceDialogSYSTEM licForm = new LicenceDialogSYSTEM(wl, LogWriter, configDir, serverFileName, portFileName, currentCfg.theme);
                licForm.ShowDialog();
                // Runs after the license dialog closes, so the labels reflect a license installed
                // or replaced there.
                LicenseCheckConsole();
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message);
            }
        }

        /// <summary>
        /// Reads license.lic from configDir and checks the customer name first, then the due date.
        /// Each failure is passed to ProfilerServices.Exit with its reason. The due date is read
        /// from the file twice, once for the comparison and once for the label.
        /// </summary>
        public void LicenseCheckConsole()
        {
            string customer = null;

                try
                {
                    customer = LicenseHelper.readCustomerNameLicense(configDir + "\\license.lic");
                    if(customer != null)
                    {
                        LogWriter.LogWrite("Licensed to " + customer);
                        strCustomer = customer;
                    }
                    else
                    {
                        ProfilerServices.Exit("License missing, exiting...", LogWriter, this);
                    }
                }
                catch (Exception exc)
                {
                    ProfilerServices.Exit("License error: " + exc.Message + ", exiting...", LogWriter, this);
                }
    
                // The comparison uses the current time of day as well as the date against the
                // value read from the file.
                if (DateTime.Now <= LicenseHelper.readDueDateLicense(configDir + "\\license.lic"))
                {
                    // The pattern gives a two-digit day, the full month name and a four-digit
                    // year.
                    labelDueDate.Text = "License expiration: " + LicenseHelper.readDueDateLicense(configDir + "\\license.lic").ToString("dd MMMM yyyy");
                }
                else
                {
                    ProfilerServices.Exit("License expired, you can not make changes. Renewing the license" , LogWriter, this);
                }

                LogWriter.LogWrite("License ok");
                
                // The year shown is the current system year, not a value from the license.
                labelCopyright.Text = "Copyright ®" + wl.GetCopyright + " " + System.DateTime.Now.Year.ToString();
                labelRelease.Text = "Version " + wl.GetVersion;

                labelLicName.Text = "Licensed to " + customer;
        }
    
    private void Form_Resize(object sender, EventArgs e)
    {
        // Both modes size tabConsole to the form less a margin. Container mode leaves room at the
        // top, putting the tab at (2,25) with height minus 60. Classic mode starts at (2,2) with
        // height minus 45 and hides the configuration selector. Example: a 1000x700 form gives
        // 980x640 in container mode and 980x655 in classic.
        if(ISCONTAINER)
        {
            LogWriter.LogWrite(LogType.Warning, "Form resize: CONTAINER");
            Control sndr = (Control)sender;
            int width = this.Width;
            int height = this.Height;
            tabConsole.Size = new System.Drawing.Size(width-20, height-60);
            tabConsole.Location = new System.Drawing.Point(2, 25);
        }
        else
        {
            LogWriter.LogWrite(LogType.Warning, "Form resize: CLASSIC");
            Control sndr = (Control)sender;
            int width = this.Width;
            int height = this.Height;
            tabConsole.Size = new System.Drawing.Size(width-20, height-45);
            tabConsole.Location = new System.Drawing.Point(2, 2);
            
            comboBoxConfiguration.Visible = false;
            buttonManageConfiguration.Visible = false;
            labelConfiguration.Visible = false;
        }
    }   
    
    public void InitContainer()
    {
        try
        {
            // Turned off here and back on in finally, so it is restored even when initialization
            // throws partway.
            GestisciEventiModifiche(this, false);

            string tmp = configDir + "\\" + containerFileName;
            DataTable dtContainers = new DataTable();
            
            OpenConfigurations(tmp, out dtContainers);
            
            // Reached when OpenConfigurations returns no rows, for instance when every
            // Configuration element has an empty name; a single Default row with id "0" is added
            // so the combo always has an item.
            if(dtContainers == null || dtContainers.Rows.Count == 0)
            {
                LogWriter.LogWrite("CONTAINER WARNING: dtContainers is null or empty. Injecting Default row (ID 0).");
                dtContainers = new DataTable();
                dtContainers.Columns.Add("ConfigurationId", typeof(string));
                dtContainers.Columns.Add("ConfigurationName", typeof(string));
                DataRow def = dtContainers.NewRow();
                def["ConfigurationId"] = "0";
                def["ConfigurationName"] = "Default";
                dtContainers.Rows.Add(def);
            }
            
            string settingsPath = System.IO.Path.Combine(configDir, settingsFileName);
            string menuPath = System.IO.Path.Combine(configDir, menuFileName);
            
            // A missing or empty file is never treated as old. If either file is old, the combo is
            // bound before ExecuteSaveAll so the save runs with the configurations loaded. The
            // container file is then read again and the Default fallback applied again.
            bool isSettingsOld = IsSettingsOldFormat(settingsPath);
            bool isMenuOld = IsMenuOldFormat(menuPath);

            if (isMenuOld || isSettingsOld)
            {
                LogWriter.LogWrite("CONTAINER menu file migration STARTED.");
                
                AssociaTabellaAComboBox(dtContainers);
                ExecuteSaveAll(null);
                
                LogWriter.LogWrite("CONTAINER refreshing configurations after migration...");
                OpenConfigurations(tmp, out dtContainers);
                
                if(dtContainers == null || dtContainers.Rows.Count == 0)
                {
                    dtContainers = new DataTable();
                    dtContainers.Columns.Add("ConfigurationId", typeof(string));
                    dtContainers.Columns.Add("ConfigurationName", typeof(string));
                    DataRow def = dtContainers.NewRow();
                    def["ConfigurationId"] = "0";
                    def["ConfigurationName"] = "Default";
                    dtContainers.Rows.Add(def);
                }
                
                LogWriter.LogWrite("CONTAINER menu file migration COMPLETED.");
            }
            
            AssociaTabellaAComboBox(dtContainers);
            
                comboBoxConfiguration.Enabled = true;
                // Tag holds the value selected right after binding, before the target selection
                // below changes it.
                comboBoxConfiguration.Tag = comboBoxConfiguration.SelectedValue;
                
                if(dtContainers.Rows.Count > 0)
                {

                    // The computed id is also stored for ComboBoxConfiguration_DrawItem, which
                    // shows that entry in bold.
                    int calculatedTargetId = TargetContainerId.GetTargetContainerId(configDir, agentsFileName, containerFileName, productName, productVersion, LogWriter);
                    _currentTargetIdOfCurrentAgent = calculatedTargetId;

                    comboBoxConfiguration.DropDownStyle = ComboBoxStyle.DropDownList;
                    comboBoxConfiguration.DrawMode = DrawMode.OwnerDrawFixed;
                    // Removing the handler before adding it keeps a single subscription when
                    // InitContainer runs more than once.
                    comboBoxConfiguration.DrawItem -= new DrawItemEventHandler(ComboBoxConfiguration_DrawItem);
                    comboBoxConfiguration.DrawItem += new DrawItemEventHandler(ComboBoxConfiguration_DrawItem);

                    bool targetFound = false;
                    
                    // Selection order: try SelectedValue with the target id, then scan rows
                    // comparing ConfigurationId converted to int, then the "Default" entry, then
                    // the first item. An id of zero or less goes straight to the fallbacks.
                    if (calculatedTargetId > 0)
                    {
                        comboBoxConfiguration.SelectedValue = calculatedTargetId;
                        
                        if (comboBoxConfiguration.SelectedIndex != -1)
                        {
                            targetFound = true;
                            LogWriter.LogWrite(string.Format("UserCfg - ComboBox item auto-selected via TargetContainerId: {0}", calculatedTargetId));
                        }
                        else
                        {
                            for (int i = 0; i < dtContainers.Rows.Count; i++)
                            {
                                if (dtContainers.Rows[i]["ConfigurationId"] != DBNull.Value && 
                                    Convert.ToInt32(dtContainers.Rows[i]["ConfigurationId"]) == calculatedTargetId)
                                {
                                    comboBoxConfiguration.SelectedIndex = i;
                                    targetFound = true;
                                    LogWriter.LogWrite(string.Format("UserCfg - ComboBox item auto-selected via DataTable index lookup for ID: {0}", calculatedTargetId));
                                    break;
                                }
                            }
                        }
                    }
                    
                    if (!targetFound)
                    {
                        // FindStringExact compares the display text without regard to case.
                        int defaultIndex = comboBoxConfiguration.FindStringExact("Default");
                        if (defaultIndex != -1)
                        {
                            comboBoxConfiguration.SelectedIndex = defaultIndex;
                            LogWriter.LogWrite("UserCfg - Machine not identified or ID not found. Selected 'Default' configuration.");
                        }
                        else
                        {
                            comboBoxConfiguration.SelectedIndex = 0;
                            LogWriter.LogWrite("UserCfg - 'Default' configuration not found. Selected first available item (Index 0).");
                        }
                    }
                }
            
            resetAllStatus();
        }
        catch(Exception exc)
        {
                // Failures are only logged, so the combo can be left bound but without the target
                // selection.
                LogWriter.LogWrite(LogType.Error, "Container init exception: " + exc.Message);
        }
        finally
        {
            GestisciEventiModifiche(this, true);
        }
    }

    private void AssociaTabellaAComboBox(DataTable dt)
    {
        if (comboBoxConfiguration == null) return;
        // Clearing DataSource first makes the combo rebind even when the same table is assigned
        // again; the display and value members are set afterwards.
        comboBoxConfiguration.DataSource = null;
        comboBoxConfiguration.DataSource = dt;
        comboBoxConfiguration.DisplayMember = "ConfigurationName";
        comboBoxConfiguration.ValueMember = "ConfigurationId";
    }
    
    /// <summary>
    /// Draws each combo item, in bold when its ConfigurationId equals
    /// _currentTargetIdOfCurrentAgent; rows with a DBNull id are never bold. Index -1 means there
    /// is no item to draw. Selected items use HighlightText over the highlight that DrawBackground
    /// paints.
    /// </summary>
    private void ComboBoxConfiguration_DrawItem(object sender, DrawItemEventArgs e)
    {
        if (e.Index < 0) return;

        ComboBox cb = (ComboBox)sender;
        e.DrawBackground();

        string itemText = cb.GetItemText(cb.Items[e.Index]);
        bool isBold = false;

        DataRowView drv = cb.Items[e.Index] as DataRowView;
        if (drv != null)
        {
            if (drv["ConfigurationId"] != DBNull.Value && Convert.ToInt32(drv["ConfigurationId"]) == _currentTargetIdOfCurrentAgent)
            {
                isBold = true;
            }
        }

        FontStyle fontStyle = isBold ? FontStyle.Bold : FontStyle.Regular;

        // Font and brush are created for each item and disposed right after drawing it.
        using (Font drawFont = new Font(e.Font, fontStyle))
        {
            Color textColor = (e.State & DrawItemState.Selected) == DrawItemState.Selected ? SystemColors.HighlightText : cb.ForeColor;
            
            using (Brush b = new SolidBrush(textColor))
            {
                Rectangle r = new Rectangle(e.Bounds.X + 1, e.Bounds.Y, e.Bounds.Width, e.Bounds.Height);
                e.Graphics.DrawString(itemText, drawFont, b, r);
            }
        }
        
        e.DrawFocusRectangle();
    }

    /// <summary>
    /// Always returns a table with int ids and string names and repairs the file as needed. A
    /// missing, empty or unparsable file is replaced by an empty root element. A root with no
    /// Configuration elements gains Default with id 0. The file is saved only when something
    /// changed. A failed save is logged, and the table is still built from the repaired in-memory
    /// document.
    /// </summary>
    public void OpenConfigurations(string configFilePath, out DataTable dtElencoConfigNames)
    {
        dtElencoConfigNames = new DataTable("Configurations");
        dtElencoConfigNames.Columns.Add("ConfigurationId", typeof(int));
        dtElencoConfigNames.Columns.Add("ConfigurationName", typeof(string));

        XDocument doc;
        bool modificheEffettuate = false;

        bool exists = File.Exists(configFilePath);
        // Short-circuiting keeps FileInfo.Length from being read for a missing file, which would
        // throw.
        bool isEmpty = exists && new FileInfo(configFilePath).Length == 0;

        if (!exists || isEmpty)
        {
            doc = new XDocument(new XElement("root"));
            modificheEffettuate = true; 
        }
        else
        {
            try
            {
                doc = XDocument.Load(configFilePath);
                
                if (doc.Root == null)
                {
                    doc.Add(new XElement("root"));
                    modificheEffettuate = true;
                }
            }
            catch (System.Xml.XmlException)
            {
                doc = new XDocument(new XElement("root"));
                modificheEffettuate = true;
            }
        }

        XElement root = doc.Root;

        if (!root.Elements("Configuration").Any())
        {
            root.Add(new XElement("Configuration", 
                new XElement("ConfigurationId", 0), 
                new XElement("ConfigurationName", "Default")));
            modificheEffettuate = true;
        }

        // The highest existing id is found first so that new ids continue after it. Example: ids 0
        // and 3 plus two elements without an id give those two elements 4 and 5. Ids that do not
        // parse are ignored here.
        int maxId = 0;
        foreach (var cfg in root.Elements("Configuration"))
        {
            XElement idEl = cfg.Element("ConfigurationId");
            int idVal;
            if (idEl != null && int.TryParse(idEl.Value, out idVal))
            {
                if (idVal > maxId) maxId = idVal;
            }
        }

        foreach (var cfg in root.Elements("Configuration"))
        {
            string nameVal = (string)cfg.Element("ConfigurationName");
            XElement idEl = cfg.Element("ConfigurationId");

            if (idEl == null)
            {
                // The name "Default" in any letter case always gets id 0, and an existing Default
                // id other than 0 is reset below.
                int nextId = string.Equals(nameVal, "Default", StringComparison.OrdinalIgnoreCase) ? 0 : (++maxId);
                cfg.AddFirst(new XElement("ConfigurationId", nextId));
                modificheEffettuate = true;
            }
            else if (string.Equals(nameVal, "Default", StringComparison.OrdinalIgnoreCase) && idEl.Value != "0")
            {
                idEl.Value = "0";
                modificheEffettuate = true;
            }
        }

        if (modificheEffettuate)
        {
            try
            {
                doc.Save(configFilePath);
            }
            catch (Exception exc)
            {
                LogWriter.LogWrite(LogType.Error, "Error updating configuration IDs on file: " + exc.Message);
            }
        }

        // The query runs when enumerated in the loop below. A non-numeric ConfigurationId makes
        // int.Parse throw, and the exception goes to the caller. Elements with a missing or empty
        // name are left out of the table.
        var configurazioni = root.Elements("Configuration")
            .Select(x => new 
            { 
                Id = x.Element("ConfigurationId") != null ? int.Parse(x.Element("ConfigurationId").Value) : 0, 
                Name = (string)x.Element("ConfigurationName") 
            })
            .Where(c => !string.IsNullOrEmpty(c.Name)); 

        foreach (var item in configurazioni)
        {
            dtElencoConfigNames.Rows.Add(item.Id, item.Name);
        }
    }
    
    /// <summary>
    /// Missing or empty files count as current. A file counts as old when it fails to load or its
    /// root is not named "root" in any case. It is also old when any Settings element lacks
    /// containerId or still has a container attribute. IsMenuOldFormat applies the same test to
    /// Menu elements.
    /// </summary>
    private bool IsSettingsOldFormat(string filePath)
    {
        if (!File.Exists(filePath) || new FileInfo(filePath).Length == 0) return false;

        try
        {
            XDocument doc = XDocument.Load(filePath);
            if (doc.Root == null) return true;
            if (!string.Equals(doc.Root.Name.LocalName, "root", StringComparison.OrdinalIgnoreCase)) return true;

            bool hasOldElements = doc.Root.Elements("Settings").Any(x => 
                x.Attribute("containerId") == null || x.Attribute("container") != null
            );

            return hasOldElements;
        }
        catch 
        {
            return true;
        }
    }

    private bool IsMenuOldFormat(string filePath)
    {
        if (!File.Exists(filePath) || new FileInfo(filePath).Length == 0) return false;

        try
        {
            XDocument doc = XDocument.Load(filePath);
            if (doc.Root == null) return true; 
            if (!string.Equals(doc.Root.Name.LocalName, "root", StringComparison.OrdinalIgnoreCase)) return true;

            bool hasOldElements = doc.Root.Elements("Menu").Any(x => 
                x.Attribute("containerId") == null || x.Attribute("container") != null
            );

            return hasOldElements;
        }
        catch 
        {
            return true;
        }
    }
    
    /// <summary>
    /// Returns the Active Directory domain name. Any failure, including a machine outside a domain,
    /// falls back to the machine name, so formatted group cells then read MACHINE\name.
    /// </summary>
    public static string GetCurrentDomainCONSOLE()
    {
        try
        {
            return System.DirectoryServices.ActiveDirectory.Domain.GetCurrentDomain().Name;
        }
        catch (System.DirectoryServices.ActiveDirectory.ActiveDirectoryOperationException)
        {
            return System.Environment.MachineName;
        }
        catch (Exception)
        {
            return System.Environment.MachineName;
        }
    }

    private void buttonManageConfiguration_Click(object sender, EventArgs e)
    {
        GestisciConfigurazione();
    }
}
