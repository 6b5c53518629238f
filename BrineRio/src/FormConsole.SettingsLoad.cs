/*
 * Loads one configuration's settings from the XML settings file into the console's grids and
 * controls. If the file still uses an older layout, it first rewrites it as a root element holding
 * a Settings element with containerId 0. ReadXmlFile takes the container id from the configuration
 * combo box, migrates and saves the file if needed, then reads it again. It fills each section
 * inside its own try block, so a failing section is logged and the rest still load. It then calls
 * loadRegistryFile, which reads the file once more for the same container's Registry entries,
 * followed by loadScriptFile and loadFilesCfg. AggiungiNuovoFileAllaGrigliaRegistry appends a
 * single registry file row at runtime, using the same seven-value row layout as loadRegistryFile.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

public partial class FormConsole : Form
{
    /// <summary>
    /// Both early exits inside the inner try (a missing or empty file, and no Settings node for the
    /// container) return from the whole method. In those cases loadRegistryFile, loadScriptFile and
    /// loadFilesCfg are not called. They run only when the inner block completes or ends in an
    /// exception caught by its handler.
    /// </summary>
    public void ReadXmlFile()
    {
        try
        {
            LogWriter.LogWrite("ReadXmlFile: start reading settings...");
            findLogHistory = false;
            findPrintDelay = false;

            try
            {
                String SettingsPath = Path.Combine(configDir, settingsFileName);
                // A missing or zero-length file returns before any grid is cleared, so grids and
                // controls keep whatever an earlier load left in them.
                if (!System.IO.File.Exists(SettingsPath) || new System.IO.FileInfo(SettingsPath).Length == 0) return;

                // Container 0 is used when nothing is selected or the selected row yields no id.
                // It is also the id under which a migrated file's settings are stored.
                int currentContainerId = 0;
                if (comboBoxConfiguration.SelectedIndex != -1)
                {
                    // When the combo is bound to a DataTable, the id comes from the Rows entry at
                    // SelectedIndex rather than from SelectedValue.
                    DataTable dt_grid = comboBoxConfiguration.DataSource as DataTable;
                    if (dt_grid != null)
                    {
                        // Safe index check to prevent out-of-range/stale-index exceptions
                        if (comboBoxConfiguration.SelectedIndex < dt_grid.Rows.Count)
                        {
                            DataRow dr = dt_grid.Rows[comboBoxConfiguration.SelectedIndex];
                            // Reading a field of a deleted DataRow throws, so the row state is
                            // checked first. A DBNull ConfigurationId leaves the fallback id 0.
                            if (dr.RowState != DataRowState.Deleted && dr["ConfigurationId"] != DBNull.Value)
                            {
                                currentContainerId = Convert.ToInt32(dr["ConfigurationId"]);
                            }
                        }
                    }
                    else if (comboBoxConfiguration.SelectedValue != null && int.TryParse(comboBoxConfiguration.SelectedValue.ToString(), out int intVal))
                    {
                        // Without a DataTable source, SelectedValue is parsed as an integer. A
                        // non-numeric value such as a display name keeps the id at 0.
                        currentContainerId = intVal;
                    }
                }

                // --- MIGRATION OF OLD FLAT XML LAYOUT TO MULTI-CONTAINER LAYOUT ---
                System.Xml.Linq.XDocument orgDoc = System.Xml.Linq.XDocument.Parse(File.ReadAllText(SettingsPath));
                // First old layout: the root element has any name other than root, compared
                // ignoring case, for example a Settings element at the top of the file.
                bool isOldFlatTag = orgDoc.Root != null && !string.Equals(orgDoc.Root.Name.LocalName, "root", StringComparison.OrdinalIgnoreCase);
                // Second old layout: the root is already named root but has no Settings child, so
                // the entries sit directly under it.
                bool isOldContainerTag = orgDoc.Root != null && string.Equals(orgDoc.Root.Name.LocalName, "root", StringComparison.OrdinalIgnoreCase) && !orgDoc.Root.Elements("Settings").Any();

                // Both old layouts are rebuilt as a root element holding one Settings element with
                // containerId 0, and the result is saved over the file. Later reads therefore see
                // the new layout, and the migration does not repeat.
                if (isOldFlatTag || isOldContainerTag)
                {
                    LogWriter.LogWrite("Old Settings layout detected. Migrating historical elements to containerId '0' (Default)...");
                    System.Xml.Linq.XDocument newDoc = new System.Xml.Linq.XDocument(new System.Xml.Linq.XElement("root"));

                    List<System.Xml.Linq.XElement> existingSettings;
                    if (isOldFlatTag)
                    {
                        // This comparison is case-sensitive. A root named exactly Settings has its
                        // children moved into the new Settings element. Any other name, including
                        // settings in lower case, is kept whole as one child element. In both
                        // cases the section readers below still find entries, because they search
                        // all descendants.
                        if (orgDoc.Root.Name.LocalName != "Settings")
                            existingSettings = new List<System.Xml.Linq.XElement> { orgDoc.Root };
                        else
                            existingSettings = orgDoc.Root.Elements().ToList();
                    }
                    else
                    {
                        // In the second case the old root's direct children become the direct
                        // children of the new Settings element.
                        existingSettings = orgDoc.Root.Elements().ToList();
                    }

                    // LINQ to XML clones content that already has a parent when it is added to a
                    // new element, so orgDoc itself is not altered; only newDoc is written to
                    // disk.
                    System.Xml.Linq.XElement defaultSettings = new System.Xml.Linq.XElement("Settings",
                        new System.Xml.Linq.XAttribute("containerId", 0),
                        existingSettings
                    );
                    defaultSettings.Attribute("container")?.Remove();
                    newDoc.Root.Add(defaultSettings);
                    // The original file is overwritten in place. If the save fails, the inner
                    // catch logs the error and every section is skipped, but the registry, script
                    // and file loaders still run.
                    newDoc.Save(SettingsPath);
                    LogWriter.LogWrite("Settings XML successfully migrated to multi-container layout with containerId='0'.");
                }

                // The file is read again from disk instead of reusing newDoc, so migrated and
                // untouched files go through the same load path.
                string content = System.IO.File.ReadAllText(SettingsPath);
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                doc.LoadXml(content);

                // CLEAR GRIDS BEFORE POPULATION
                dataGridViewPrinters.Rows.Clear();
                dataGridViewMapping.Rows.Clear();
                dataGridViewDrvSet.Rows.Clear();
                dataGridViewDrvSubst.Rows.Clear();
                dataGridViewFiletype.Rows.Clear();
                // The registry grid is not cleared here; loadRegistryFile clears and refills it on
                // its own.
                dataGridViewODBC.Rows.Clear();

                XmlNode settingsNode = null;
                // Only a document whose root is named root, in any case, is searched. Otherwise
                // settingsNode stays null and the early exit below applies.
                if (doc.DocumentElement != null && string.Equals(doc.DocumentElement.Name, "root", StringComparison.OrdinalIgnoreCase))
                {
                    // The XPath selects the first Settings child whose containerId attribute text
                    // equals the id. For example, id 3 builds Settings[@containerId='3']. A second
                    // Settings element with the same id is ignored.
                    settingsNode = doc.DocumentElement.SelectSingleNode(string.Format("Settings[@containerId='{0}']", currentContainerId));
                }

                if (settingsNode == null)
                {
                    LogWriter.LogWrite(string.Format("No configuration settings found in XML for containerId: {0}", currentContainerId));
                    // With no matching section an empty one is read: the grids stay empty, the other
                    // controls get their defaults and the registry, script and file loaders run.
                    settingsNode = doc.CreateElement("Settings");
                }

                LogWriter.LogWrite(string.Format("Loading settings elements for container profile ID: [{0}]", currentContainerId));

                // --- Read Printers ---
                try
                {
                    // The descendant search matches only elements named exactly Print, so
                    // PrintSettings nodes are not read as printers.
                    XmlNodeList printNodes = settingsNode.SelectNodes(".//Print");
                    if (printNodes != null)
                    {
                        // The Enable checkbox column is added to this grid only once. The Contains
                        // check stops repeated loads from appending another copy.
                        if (!dataGridViewPrinters.Columns.Contains("columnEnable"))
                        {
                            DataGridViewCheckBoxColumn chkCol = new DataGridViewCheckBoxColumn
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
                            chkCol.HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
                            chkCol.SortMode = DataGridViewColumnSortMode.NotSortable;
                            // Insert at the end so CheckBox shows at the very end of the grid layout
                            dataGridViewPrinters.Columns.Add(chkCol);
                        }

                        foreach (XmlNode printerNode in printNodes)
                        {
                            string notUserGroup = printerNode["NotUserGroup"]?.InnerText?.Trim() ?? "";
                            string group = printerNode["Group"]?.InnerText?.Trim() ?? "";
                            string printName = printerNode["PrintName"]?.InnerText?.Trim() ?? "";

                            // A missing Enable element means enabled. When it is present, only
                            // true or 1 count, after trimming and lowering case; values such as
                            // Yes or on give false.
                            bool enable = true;
                            if (printerNode["Enable"] != null)
                            {
                                string val = printerNode["Enable"].InnerText.Trim().ToLower();
                                enable = (val == "true" || val == "1");
                            }

                            // Values are placed by column position: an unchecked first column, the
                            // printer name, an empty column, Group, NotUserGroup as text, and
                            // Enable.
                            int rowIdx = dataGridViewPrinters.Rows.Add(false, printName, "", group, notUserGroup, enable);
                            // The flag is written again by column name, so it lands in
                            // columnEnable even if the positional list and the grid's column count
                            // do not line up.
                            dataGridViewPrinters.Rows[rowIdx].Cells["columnEnable"].Value = enable;
                        }
                    }
                }
                catch (Exception err) { LogWriter.LogWrite(LogType.Error, "Read printer node: " + err.ToString()); }

                // --- Read Mappings ---
                try
                {
                    XmlNodeList mapNodes = settingsNode.SelectNodes(".//Mapp");
                    if (mapNodes != null)
                    {
                        if (!dataGridViewMapping.Columns.Contains("columnEnable"))
                        {
                            DataGridViewCheckBoxColumn chkCol = new DataGridViewCheckBoxColumn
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
                            chkCol.HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
                            chkCol.SortMode = DataGridViewColumnSortMode.NotSortable;
                            // Insert at the end so CheckBox shows at the very end of the grid layout
                            dataGridViewMapping.Columns.Add(chkCol);
                        }

                        foreach (XmlNode mapNode in mapNodes)
                        {
                            string notUserGroup = mapNode["NotUserGroup"]?.InnerText?.Trim() ?? "";
                            string group = mapNode["Group"]?.InnerText?.Trim() ?? "";
                            string letter = mapNode["Letter"]?.InnerText?.Trim() ?? "";
                            string name = mapNode["Name"]?.InnerText?.Trim() ?? "";
                            string path = mapNode["Path"]?.InnerText?.Trim() ?? "";

                            bool enable = true;
                            if (mapNode["Enable"] != null)
                            {
                                string val = mapNode["Enable"].InnerText.Trim().ToLower();
                                enable = (val == "true" || val == "1");
                            }

                            // Mapping rows put Letter, Name and Path before the empty column. Any
                            // missing child element becomes an empty string rather than null.
                            int rowIdx = dataGridViewMapping.Rows.Add(false, letter, name, path, "", group, notUserGroup, enable);
                            dataGridViewMapping.Rows[rowIdx].Cells["columnEnable"].Value = enable;
                        }
                    }
                }
                catch (Exception err) { LogWriter.LogWrite(LogType.Error, "Read map node: " + err.ToString()); }

                // --- Read DrvSettings (Drives) ---
                try
                {
                    XmlNodeList drvSetNodes = settingsNode.SelectNodes(".//DrvSettings");
                    if (drvSetNodes != null)
                    {
                        if (!dataGridViewDrvSet.Columns.Contains("columnEnable"))
                        {
                            DataGridViewCheckBoxColumn chkCol = new DataGridViewCheckBoxColumn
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
                            chkCol.HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
                            chkCol.SortMode = DataGridViewColumnSortMode.NotSortable;
                            // Insert at the end so CheckBox shows at the very end of the grid layout
                            dataGridViewDrvSet.Columns.Add(chkCol);
                        }

                        foreach (XmlNode drvNode in drvSetNodes)
                        {
                            string notUserGroup = drvNode["NotUserGroup"]?.InnerText?.Trim() ?? "";
                            string group = drvNode["Group"]?.InnerText?.Trim() ?? "";
                            string letter = drvNode["Letter"]?.InnerText?.Trim() ?? "";
                            string visible = drvNode["Visible"]?.InnerText?.Trim() ?? "";
                            string access = drvNode["Access"]?.InnerText?.Trim() ?? "";

                            bool enable = true;
                            if (drvNode["Enable"] != null)
                            {
                                string val = drvNode["Enable"].InnerText.Trim().ToLower();
                                enable = (val == "true" || val == "1");
                            }

                            // Visible and Access are kept as trimmed raw text and are not
                            // converted to booleans for these cells.
                            int rowIdx = dataGridViewDrvSet.Rows.Add(false, letter, visible, access, "", group, notUserGroup, enable);
                            dataGridViewDrvSet.Rows[rowIdx].Cells["columnEnable"].Value = enable;
                        }
                    }
                }
                catch (Exception err) { LogWriter.LogWrite(LogType.Error, "Read drive settings node: " + err.ToString()); }

                // --- Read Substitute Drives ---
                try
                {
                    XmlNodeList subNodes = settingsNode.SelectNodes(".//Substitute");
                    if (subNodes != null)
                    {
                        if (!dataGridViewDrvSubst.Columns.Contains("columnEnable"))
                        {
                            DataGridViewCheckBoxColumn chkCol = new DataGridViewCheckBoxColumn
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
                            chkCol.HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
                            chkCol.SortMode = DataGridViewColumnSortMode.NotSortable;
                            // Insert at the end so CheckBox shows at the very end of the grid layout
                            dataGridViewDrvSubst.Columns.Add(chkCol);
                        }

                        foreach (XmlNode subNode in subNodes)
                        {
                            string notUserGroup = subNode["NotUserGroup"]?.InnerText?.Trim() ?? "";
                            string group = subNode["Group"]?.InnerText?.Trim() ?? "";
                            string letter = subNode["Letter"]?.InnerText?.Trim() ?? "";
                            string path = subNode["Path"]?.InnerText?.Trim() ?? "";

                            bool enable = true;
                            if (subNode["Enable"] != null)
                            {
                                string val = subNode["Enable"].InnerText.Trim().ToLower();
                                enable = (val == "true" || val == "1");
                            }

                            // Substitute rows hold only Letter and Path before the empty column,
                            // so this row has one value fewer than a mapping row.
                            int rowIdx = dataGridViewDrvSubst.Rows.Add(false, letter, path, "", group, notUserGroup, enable);
                            dataGridViewDrvSubst.Rows[rowIdx].Cells["columnEnable"].Value = enable;
                        }
                    }
                }
                catch (Exception err) { LogWriter.LogWrite(LogType.Error, "Read subst node: " + err.ToString()); }

                // --- Read Filetypes ---
                try
                {
                    XmlNodeList ftNodes = settingsNode.SelectNodes(".//Filetype");
                    if (ftNodes != null)
                    {
                        if (!dataGridViewFiletype.Columns.Contains("columnEnable"))
                        {
                            DataGridViewCheckBoxColumn chkCol = new DataGridViewCheckBoxColumn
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
                            chkCol.HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
                            chkCol.SortMode = DataGridViewColumnSortMode.NotSortable;
                            // Insert at the end so CheckBox shows at the very end of the grid layout
                            dataGridViewFiletype.Columns.Add(chkCol);
                        }

                        foreach (XmlNode ftNode in ftNodes)
                        {
                            string notUserGroup = ftNode["NotUserGroup"]?.InnerText?.Trim() ?? "";
                            string group = ftNode["Group"]?.InnerText?.Trim() ?? "";
                            string extension = ftNode["Extension"]?.InnerText?.Trim() ?? "";
                            string application = ftNode["Application"]?.InnerText?.Trim() ?? "";
                            string executable = ftNode["Executable"]?.InnerText?.Trim() ?? "";
                            string command = ftNode["Command"]?.InnerText?.Trim() ?? "";

                            bool runOnce = false;
                            if (ftNode["RunOnce"] != null)
                            {
                                // Filetype flags are converted with util.ToBoolean instead of the
                                // true-or-1 test used by the earlier grids. RunOnce defaults to
                                // false and Enable to true when the element is absent.
                                runOnce = util.ToBoolean(ftNode["RunOnce"].InnerText.Trim());
                            }

                            bool enable = true;
                            if (ftNode["Enable"] != null)
                            {
                                enable = util.ToBoolean(ftNode["Enable"].InnerText.Trim());
                            }

                            // RunOnce goes in as a bool in the fourth position, right after
                            // Extension and Application.
                            int rowIdx = dataGridViewFiletype.Rows.Add(false, extension, application, runOnce, executable, command, "", group, notUserGroup, enable);
                            dataGridViewFiletype.Rows[rowIdx].Cells["columnEnable"].Value = enable;
                        }
                    }
                }
                catch (Exception err) { LogWriter.LogWrite(LogType.Error, "Read filetype node: " + err.ToString()); }

                // --- Read ODBC Entries ---
                try
                {
                    XmlNodeList odbcNodes = settingsNode.SelectNodes(".//ODBC");
                    if (odbcNodes != null)
                    {
                        if (!dataGridViewODBC.Columns.Contains("columnEnable"))
                        {
                            DataGridViewCheckBoxColumn chkCol = new DataGridViewCheckBoxColumn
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
                            chkCol.HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
                            chkCol.SortMode = DataGridViewColumnSortMode.NotSortable;
                            // Insert at the end so CheckBox shows at the very end of the grid layout
                            dataGridViewODBC.Columns.Add(chkCol);
                        }

                        foreach (XmlNode odbcNode in odbcNodes)
                        {
                            string dsn = odbcNode["DSN"]?.InnerText?.Trim() ?? "";
                            string driver = odbcNode["Driver"]?.InnerText?.Trim() ?? "";
                            string platform = odbcNode["Platform"]?.InnerText?.Trim() ?? "";
                            string cnn = odbcNode["CnnString"]?.InnerText?.Trim() ?? "";
                            string group = odbcNode["Group"]?.InnerText?.Trim() ?? "";

                            // Unlike the other grids, ODBC reads NotUserGroup as a boolean that
                            // defaults to false, so that cell receives a bool instead of text.
                            bool notUserGroup = false;
                            if (odbcNode["NotUserGroup"] != null)
                            {
                                notUserGroup = util.ToBoolean(odbcNode["NotUserGroup"].InnerText.Trim());
                            }

                            bool enable = true;
                            if (odbcNode["Enable"] != null)
                            {
                                enable = util.ToBoolean(odbcNode["Enable"].InnerText.Trim());
                            }

                            // DSN, Driver, Platform and CnnString come before the empty column,
                            // followed by Group, NotUserGroup and Enable.
                            int rowIdx = dataGridViewODBC.Rows.Add(false, dsn, driver, platform, cnn, "", group, notUserGroup, enable);
                            dataGridViewODBC.Rows[rowIdx].Cells["columnEnable"].Value = enable;
                        }
                    }
                }
                catch (Exception err) { LogWriter.LogWrite(LogType.Error, "Read ODBC node: " + err.ToString()); }

                // --- Read Logs History ---
                try
                {
                    XmlNodeList logNodes = settingsNode.SelectNodes(".//LogsHistory");
                    if (logNodes != null && logNodes.Count > 0)
                    {
                        foreach (XmlNode logNode in logNodes)
                        {
                            // If there are several LogsHistory nodes, the last one that parses
                            // wins. A missing Days child falls back to the text 30, while a
                            // non-numeric value leaves both the control and findLogHistory
                            // unchanged.
                            string daysStr = logNode["Days"]?.InnerText?.Trim() ?? "30";
                            if (int.TryParse(daysStr, out int daysVal))
                            {
                                // NumericUpDown throws when the value lies outside its Minimum to
                                // Maximum range. That lands in the catch below before
                                // findLogHistory is set.
                                numericUpDownLogs.Value = daysVal;
                                findLogHistory = true;
                            }
                        }
                    }
                    else
                    {
                        // This default of 30 matches the value forced at the end of the method
                        // when findLogHistory is false.
                        numericUpDownLogs.Value = 30; // Default
                    }
                }
                catch (Exception err) { LogWriter.LogWrite(LogType.Error, "Read log node: " + err.ToString()); }


                try
                {
                    XmlNodeList printNodes = settingsNode.SelectNodes(".//PrintSettings");
                    if (printNodes != null && printNodes.Count > 0)
                    {
                        foreach (XmlNode printNode in printNodes)
                        {
                            string daysStr = printNode["Delay"]?.InnerText?.Trim() ?? "0";
                            string enableStr = printNode["Enable"]?.InnerText?.Trim() ?? "false";
                            // Both values must parse for either to be applied. bool.TryParse
                            // accepts only true or false in any case, so an Enable of 1 discards
                            // the whole node, including its Delay.
                            if (int.TryParse(daysStr, out int daysVal) && bool.TryParse(enableStr, out bool enable))
                            {
                                this.numericUpDownPrintDelay.Value = daysVal;
                                findPrintDelay = true;
                                checkBoxDefPrtEnable.Checked = enable;
                            }
                        }
                    }
                    else
                    {
                        // When findPrintDelay is false, this 0 is replaced by 30 at the end of the
                        // method. An absent PrintSettings section therefore ends with a delay of
                        // 30.
                        numericUpDownPrintDelay.Value = 0; // Default
                        checkBoxDefPrtEnable.Checked = false;
                    }
                }
                catch (Exception err) { LogWriter.LogWrite(LogType.Error, "Read print settings node: " + err.ToString()); }

                // --- Read Debug logon ---
                try
                {
                    XmlNodeList debugNodes = settingsNode.SelectNodes(".//DebugLogon");
                    if (debugNodes != null && debugNodes.Count > 0)
                    {
                        foreach (XmlNode debugNode in debugNodes)
                        {
                            string enableStr = debugNode["Enable"]?.InnerText?.Trim() ?? "false";
                            // The _debugLogon field mirrors the checkbox. An Enable value that
                            // does not parse leaves both at their previous values.
                            if (bool.TryParse(enableStr, out bool enable))
                            {
                                this.checkBoxDebugLogon.Checked = enable;
                                _debugLogon = enable;
                            }
                        }
                    }
                    else
                    {
                        checkBoxDebugLogon.Checked = false; // Default
                        _debugLogon = false;
                        
                    }
                }
                catch (Exception err) { LogWriter.LogWrite(LogType.Error, "Read debug Logon node: " + err.ToString()); }

                // --- Read Debug Verbose ---
                try
                {
                    XmlNodeList debugNodes = settingsNode.SelectNodes(".//DebugFullVerbose");
                    if (debugNodes != null && debugNodes.Count > 0)
                    {
                        foreach (XmlNode debugNode in debugNodes)
                        {
                            string enableStr = debugNode["Enable"]?.InnerText?.Trim() ?? "false";
                            if (bool.TryParse(enableStr, out bool enable))
                            {
                                this.checkBoxDebugFullVerb.Checked = enable;
                                // _debugFullVerbose follows the same pattern: it is set together
                                // with its checkbox, and only when Enable parses as a boolean.
                                _debugFullVerbose = enable;
                            }
                        }
                    }
                    else
                    {
                        checkBoxDebugFullVerb.Checked = false; // Default
                        _debugFullVerbose = false;
                    }
                }
                catch (Exception err) { LogWriter.LogWrite(LogType.Error, "Read debug full verbose node: " + err.ToString()); }

                // --- Read PathStartMenu ---         
                try
                {
                    XmlNodeList startMenuNodes = settingsNode.SelectNodes(".//PathStartMenu");
                    if (startMenuNodes != null && startMenuNodes.Count > 0)
                    {
                        foreach (XmlNode startMenuNode in startMenuNodes)
                        {
                            string value = startMenuNode["Value"]?.InnerText?.Trim() ?? "";
                            // Each node overwrites the text box, so only the last PathStartMenu
                            // value stays. A node without a Value child sets the text to empty.
                            this.pathStartMenuTextBox.Text = value;
                        }
                    }
                    else
                    {
                        pathStartMenuTextBox.Clear();
                    }
                }
                catch (Exception err) { LogWriter.LogWrite(LogType.Error, "Read Path start menu node: " + err.ToString()); }


                // --- Read disconnect drive at logon ---
                try
                {
                    XmlNodeList mapNodes = settingsNode.SelectNodes(".//DiscMapDrvLogon");
                    if (mapNodes != null && mapNodes.Count > 0)
                    {
                        foreach (XmlNode mapNode in mapNodes)
                        {
                            string enableStr = mapNode["Enable"]?.InnerText?.Trim() ?? "false";
                            // A node whose Enable does not parse as true or false leaves the
                            // checkbox at its previous state.
                            if (bool.TryParse(enableStr, out bool enable))
                            {
                                this.checkBoxMapDriveDisconnect.Checked = enable;
                            }
                        }
                    }
                    else
                    {
                        checkBoxMapDriveDisconnect.Checked = false; // Default
                    }
                }
                catch (Exception err) { LogWriter.LogWrite(LogType.Error, "Read disconnect drive at logon node: " + err.ToString()); }


                // --- Read first logon detection ---
                try
                {
                    XmlNodeList firstLogonsNodes = settingsNode.SelectNodes(".//FirstLogonDetection");
                    if (firstLogonsNodes != null && firstLogonsNodes.Count > 0)
                    {
                        foreach (XmlNode firstLogonsNode in firstLogonsNodes)
                        {
                            string enableStr = firstLogonsNode["Enable"]?.InnerText?.Trim() ?? "false";
                            if (bool.TryParse(enableStr, out bool enable))
                            {
                                firtLogonDetection = enable;
                                checkBoxFirstLogon.Checked = firtLogonDetection;
                            }
                            // The message is applied even when Enable fails to parse. A node with
                            // a bad Enable therefore still updates the text box, while the flag
                            // keeps its earlier value.
                            string value = firstLogonsNode["Message"]?.InnerText?.Trim() ?? "";
                            textBoxFirstLoginMsg.Text = value;
                        }
                    }
                    else
                    {
                        firtLogonDetection = false; // Default
                        checkBoxFirstLogon.Checked = false;
                        textBoxFirstLoginMsg.Clear();
                    }
                }
                catch (Exception err) { LogWriter.LogWrite(LogType.Error, "Read first logon detection node: " + err.ToString()); }


                // --- Read run for administrators ---
                try
                {
                    XmlNodeList adminsNodes = settingsNode.SelectNodes(".//RunForAdministrators");
                    if (adminsNodes != null && adminsNodes.Count > 0)
                    {
                        foreach (XmlNode adminsNode in adminsNodes)
                        {
                            string enableStr = adminsNode["Enable"]?.InnerText?.Trim() ?? "false";
                            if (bool.TryParse(enableStr, out bool enable))
                            {
                                // The field is assigned first and the checkbox copies it, so
                                // runForAdministrators and the control always end with the same
                                // value here.
                                runForAdministrators = enable;
                                checkBoxRunForAdmin.Checked = runForAdministrators;
                            }
                        }
                    }
                    else
                    {
                        runForAdministrators = false; // Default
                        checkBoxRunForAdmin.Checked = false;
                    }
                }
                catch (Exception err) { LogWriter.LogWrite(LogType.Error, "Read run for admins node: " + err.ToString()); }



                // --- Read days before expiration message ---
                try
                {
                    XmlNodeList expirationNodes = settingsNode.SelectNodes(".//DaysBeforeExpiration");
                    if (expirationNodes != null && expirationNodes.Count > 0)
                    {
                        foreach (XmlNode expirationNode in expirationNodes)
                        {
                            string value = expirationNode["DaysWarning"]?.InnerText?.Trim() ?? "0";
                            string text = expirationNode["MessageWarning"]?.InnerText?.Trim() ?? "";
                            // DaysWarning defaults to the text 0 before util.ToInt converts it. A
                            // result outside the control's range throws and is logged by the catch
                            // below, which also leaves the message text unset.
                            this.numericUpDownPwdRem.Value = util.ToInt(value);
                            this.textBoxPwdRem.Text = text;
                        }
                    }
                    else
                    {
                        numericUpDownPwdRem.Value = 0; // Default
                        textBoxPwdRem.Clear();
                    }
                }
                catch (Exception err) { LogWriter.LogWrite(LogType.Error, "Read days before expiration node: " + err.ToString()); }

                // --- Read Theme ---
                try
                {
                    XmlNodeList themeNodes = settingsNode.SelectNodes(".//Theme");
                    if (themeNodes != null && themeNodes.Count > 0)
                    {
                        foreach (XmlNode themeNode in themeNodes)
                        {
                            string value = themeNode["Value"]?.InnerText?.Trim() ?? "Default";
                            // FindStringExact ignores case, so a stored value of default selects
                            // the Default item. A value that is not in the list is written to Text
                            // instead.
                            int idx = comboBoxTheme.FindStringExact(value);
                            if (idx != -1)
                                comboBoxTheme.SelectedIndex = idx;
                            else
                                comboBoxTheme.Text = value;
                        }
                    }
                    else
                    {
                        int defIdx = comboBoxTheme.FindStringExact("Default");
                        if (defIdx != -1)
                            comboBoxTheme.SelectedIndex = defIdx;
                        else
                            comboBoxTheme.Text = "Default";
                    }
                }
                catch (Exception err)
                {
                    // On any error here, the combo text is set to Default before the error is
                    // logged.
                    comboBoxTheme.Text = "Default";
                    LogWriter.LogWrite(LogType.Error, "Read Theme node: " + err.ToString());
                }

                // --- Read Registry Defaults (like OemInfo) ---
                try
                {
                    // Ids are compared ignoring case, so a repeated Id keeps the Enable value of
                    // the last matching entry read.
                    Dictionary<string, bool> savedDefaults = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
                    XmlNodeList regDefaultsNodes = settingsNode.SelectNodes(".//RegistryDefaults/Reg");
                    if (regDefaultsNodes != null)
                    {
                        foreach (XmlNode n in regDefaultsNodes)
                        {
                            if (n["Id"] == null) continue; // Skip entries without an Id
                            string id = n["Id"].InnerText.Trim();
                            if (id.Length == 0) continue;

                            bool enabled;
                            // A missing Enable is treated as the text false. A value that does not
                            // parse also yields false, because TryParse sets its out value to
                            // false on failure.
                            bool.TryParse(n["Enable"] != null ? n["Enable"].InnerText.Trim() : "false", out enabled);
                            savedDefaults[id] = enabled;
                        }
                    }
                    // This is called even when no Reg nodes exist, passing an empty dictionary,
                    // which gives every entry its catalogue default.
                    PopulateRegistryDefaultsGrid(savedDefaults);
                }
                catch (Exception err)
                {
                    LogWriter.LogWrite(LogType.Error, "Read registry defaults node: " + err.ToString());
                    msgGlobalERR("Registry defaults could not be loaded, see the log", labelStatusRegDefaults);
                }

                // RESET DEFAULT VALUES TO 30 IF TAGS NOT FOUND IN NEW XML
                if (!findLogHistory)
                {
                    numericUpDownLogs.Value = 30;
                }
                if (!findPrintDelay)
                {
                    // This replaces the 0 written in the PrintSettings else branch above.
                    numericUpDownPrintDelay.Value = 30;
                }
                doc = null;
            }
            catch (Exception err)
            {
                // Only the message is logged here, not the full exception text that the section
                // handlers record.
                LogWriter.LogWrite(LogType.Error, " Read XML file error: " + err.Message);
            }

            // These loaders run after any exception caught by the inner handler, but not after the
            // early returns.
            LogWriter.LogWrite("Load registry files...");
            loadRegistryFile();
            LogWriter.LogWrite("Load script files...");
            loadScriptFile();
            loadFilesCfg();
        }
        catch (Exception err)
        {
            LogWriter.LogWrite(LogType.Error, " Generical Read XML file error: " + err.Message);
        }
    }

    /// <summary>
    /// Rebuilds dataGridViewReg from the Registry entries of the selected container. It reads the
    /// settings file on its own and shares no document with ReadXmlFile.
    /// </summary>
    private void loadRegistryFile()
    {
        try
        {
            string settingsPath = Path.Combine(configDir, settingsFileName);
            if (!System.IO.File.Exists(settingsPath) || new System.IO.FileInfo(settingsPath).Length == 0) return;

            // ComboBox selected container ID
            string selectedContainerId = "0";
            // The container id is taken from SelectedValue here, not from the row at SelectedIndex
            // as in ReadXmlFile. It is kept as a string and placed directly into the XPath.
            if (comboBoxConfiguration.SelectedIndex != -1 && comboBoxConfiguration.SelectedValue != null)
            {
                if (comboBoxConfiguration.SelectedValue is DataRowView drv)
                    selectedContainerId = drv["ConfigurationId"].ToString();
                else
                    selectedContainerId = comboBoxConfiguration.SelectedValue.ToString();
            }

            // A string containing DataRowView means SelectedValue produced a row object's type
            // name instead of an id. That case, like an empty value, falls back to container 0.
            if (string.IsNullOrEmpty(selectedContainerId) || selectedContainerId.Contains("DataRowView"))
                selectedContainerId = "0";

            // Read XML
            string content = System.IO.File.ReadAllText(settingsPath);
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            doc.LoadXml(content);

            // Clear grid to prevent duplication
            dataGridViewReg.DataSource = null;
            // DataSource is cleared first because DataGridView throws when Rows.Clear is called on
            // a data-bound grid.
            dataGridViewReg.Rows.Clear();
            // Sorting is disabled on every column, so rows stay in the order of the Registry
            // entries in the file.
            foreach (DataGridViewColumn col in dataGridViewReg.Columns)
                col.SortMode = DataGridViewColumnSortMode.NotSortable;
            // A missing root or no matching Settings element leaves regNodes null, and the grid
            // then stays empty.
            var targetSettings = doc.DocumentElement?.SelectSingleNode("Settings[@containerId='" + selectedContainerId + "']");
            var regNodes = targetSettings?.SelectNodes(".//Registry");

            if (regNodes != null)
            {
                // disable refresh to avoid UI slowdown while loading
                dataGridViewReg.SuspendLayout();

                // scan through registry library nodes
                foreach (System.Xml.XmlNode node in regNodes)
                {
                    string file = node["File"]?.InnerText.Trim() ?? "";
                    if (string.IsNullOrEmpty(file)) continue; // Skip rows with no file name in XML

                    bool enabled = false;
                    // Enable defaults to false here, unlike the ReadXmlFile grids, where an absent
                    // Enable means enabled. bool.TryParse of a null string returns false.
                    bool.TryParse(node["Enable"]?.InnerText, out enabled);

                    bool runOnce = false;
                    bool.TryParse(node["RunOnce"]?.InnerText, out runOnce);

                    // An empty group is given the domain's Domain Users by the loop below the grid.
                    string group = node["Group"]?.InnerText.Trim() ?? "";

                    bool notUserGroup = false;
                    bool.TryParse(node["NotUserGroup"]?.InnerText, out notUserGroup);

                    // add a new row (7 columns)
                    dataGridViewReg.Rows.Add(false, runOnce, file, "", group, notUserGroup, enabled);
                }

                // enable refresh
                dataGridViewReg.ResumeLayout();
            }

            // Apply domain default name if group is missing
            string defaultGroup = GetCurrentDomainCONSOLE() + "\\Domain Users";
            // Every grid row is scanned, and any group cell that is null or an empty string
            // receives the Domain Users group.
            foreach (System.Windows.Forms.DataGridViewRow row in dataGridViewReg.Rows)
            {
                if (row.Cells["columnRegGroup"].Value == null || row.Cells["columnRegGroup"].Value.ToString() == "")
                {
                    row.Cells["columnRegGroup"].Value = defaultGroup;
                }
            }
        }
        catch (Exception err) 
        { 
            // Only the message is logged. Rows added before the failure remain in the grid.
            LogWriter.LogWrite(LogType.Error, " Read Registry XML error: " + err.Message); 
        }
    }

    /// <summary>
    /// Appends one registry file row at runtime, unless a row with the same file name already
    /// exists. Unlike rows loaded from XML, a new row starts enabled and not run-once, with the
    /// Domain Users group rather than the current account name.
    /// </summary>
    private void AggiungiNuovoFileAllaGrigliaRegistry(string finalFileName)
    {
        try
        {
            if (string.IsNullOrEmpty(finalFileName))
                return;

            // 1. Prevent Duplicates 
            foreach (DataGridViewRow r in dataGridViewReg.Rows)
            {
                // The placeholder row used for user entry holds no file name, so it is skipped.
                if (r.IsNewRow) continue;
                // columnRegFile is the third column (Index 2)
                string cellFileName = r.Cells["columnRegFile"]?.Value?.ToString();
                // Names match ignoring case, so App.reg and app.REG count as the same file, and
                // the second one is not added.
                if (string.Equals(cellFileName, finalFileName, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
            }

            // 2. Prepare default data mirroring loadRegistryFile()
            string defaultGroup = GetCurrentDomainCONSOLE() + "\\Domain Users";

            // 3. Add new row to the grid
            // Values: selection(bool), RunOnce(bool), File(string), empty(string), Group(string), NotUserGroup(bool), Enable(bool)
            dataGridViewReg.Rows.Add(false, false, finalFileName, "", defaultGroup, false, true);

            LogWriter.LogWrite("RegistryAdd UI: Added new row at runtime for " + finalFileName);
        }
        catch (Exception err)
        {
            // The full exception text, including the stack trace, is logged. The grid keeps
            // whatever rows it already had.
            LogWriter.LogWrite(LogType.Error, "Error adding new registry row to grid: " + err.ToString());
        }
    }
}
