/*
 * Validates, backs up and writes the console's settings, syncs them to a server, and loads one
 * container block of the settings XML into the form's grids and options. saveSettings rejects
 * blank required cells, copies the settings file to a .BAK, calls saveAllXml, and runs the stop
 * and start calls when a debug check box differs from its cached field. ReadXmlFile picks the
 * container ID, rewrites older layouts as root/Settings with containerId 0, fills the controls,
 * then calls the registry, script and files loaders. Loading sets _debugLogon and
 * _debugFullVerbose, the baseline saveSettings compares against.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.DirectoryServices;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

public partial class FormConsole : Form
{
    /// <summary>
    /// The grids are checked in a fixed order: printers, mapping, drive settings, substitute,
    /// registry, scripts, file type, files. The first grid with a blank required cell gets the
    /// warning on its own status label and its tab is selected. The method then returns before the
    /// backup or write, so the settings file is untouched. labelErrTab only receives the
    /// "Saving..." status and the error messages.
    /// </summary>
    private void saveSettings(Label labelErrTab)
    {
        setStatus("Saving...", Color.OrangeRed, labelErrTab);
        LogWriter.LogWrite("Saving...");

        LogWriter.LogWrite("Check for empty items");
        DisableControls(this);
        try
        {
            // One flag is reused for every grid. A set flag always ends in a return, so each reset
            // below only restores false before the next grid is scanned.
            bool checkEmptyValue = false;

            // Every row is scanned before the flag is tested, so one blank cell anywhere is
            // enough. For example, a printer row with a group but no printer name sets the flag,
            // the warning goes to labelStatusPrinters and tabPrinters is shown.
            foreach (DataGridViewRow row in dataGridViewPrinters.Rows)
            {
                if (cellIsEmpty(row.Cells["ColumnPrtGroup"]))
                    checkEmptyValue = true;
                if (cellIsEmpty(row.Cells["ColumnPrtPrinter"]))
                    checkEmptyValue = true;
            }
            if (checkEmptyValue)
            {
                // The warning goes to the printers tab's own label, not labelErrTab, so it appears
                // next to the grid that needs editing.
                msgGlobalWARN("There is an empty value, cannot save data", labelStatusPrinters);
                LogWriter.LogWrite(" Empty value detected in tab Printers");
                tabConsole.SelectedTab = tabConsole.TabPages["tabPrinters"];
                return;
            }

            checkEmptyValue = false;

            foreach (DataGridViewRow row in dataGridViewMapping.Rows)
            {
                if (cellIsEmpty(row.Cells["ColumnMapGroup"]))
                    checkEmptyValue = true;
                if (cellIsEmpty(row.Cells["ColumnMapLetter"]))
                    checkEmptyValue = true;
            }
            if (checkEmptyValue)
            {
                msgGlobalWARN("There is an empty value, cannot save data", labelStatusMapping);
                LogWriter.LogWrite(" Empty value detected in tab Mappimg");
                tabConsole.SelectedTab = tabConsole.TabPages["tabDrvMap"];
                return;
            }

            checkEmptyValue = false;

            // Drive settings rows need a group and a letter. Visible and Access are not checked.
            foreach (DataGridViewRow row in dataGridViewDrvSet.Rows)
            {
                if (cellIsEmpty(row.Cells["ColumnDrvSetGroup"]))
                    checkEmptyValue = true;
                if (cellIsEmpty(row.Cells["ColumnDrvSetLetter"]))
                    checkEmptyValue = true;
            }
            if (checkEmptyValue)
            {
                msgGlobalWARN("There is an empty value, cannot save data", labelStatusDrvSet);
                LogWriter.LogWrite(" Empty value detected in tab Drive Settings");
                tabConsole.SelectedTab = tabConsole.TabPages["tabDrvSet"];
                return;
            }

            checkEmptyValue = false;

            // Substitute rows are the only rows here that also need a path, so three cells are
            // tested per row.
            foreach (DataGridViewRow row in dataGridViewDrvSubst.Rows)
            {
                if (cellIsEmpty(row.Cells["ColumnDrvSubstGroup"]))
                    checkEmptyValue = true;
                if (cellIsEmpty(row.Cells["ColumnDrvSubstLetter"]))
                    checkEmptyValue = true;
                if (cellIsEmpty(row.Cells["ColumnDrvSubstPath"]))
                    checkEmptyValue = true;
            }
            if (checkEmptyValue)
            {
                msgGlobalWARN("There is an empty value, cannot save data", labelStatusDrvSubst);
                LogWriter.LogWrite(" Empty value detected in tab Substitute");
                tabConsole.SelectedTab = tabConsole.TabPages["tabDrvSubst"];
                return;
            }

            checkEmptyValue = false;
            // Registry rows are only required to have a group when Enable or RunOnce is ticked. A
            // row with both unticked may be saved with an empty group.
            foreach (DataGridViewRow row in dataGridViewReg.Rows)
            {
                // Convert.ToBoolean on a null cell value returns false, so a check box cell that
                // was never set counts as unticked. For example, Enable null and RunOnce true
                // still requires columnRegGroup.
                if (Convert.ToBoolean(row.Cells["columnRegEnable"].Value) || Convert.ToBoolean(row.Cells["columnRegOnce"].Value))
                {
                    if (cellIsEmpty(row.Cells["columnRegGroup"]))
                        checkEmptyValue = true;
                }
            }
            if (checkEmptyValue)
            {
                msgGlobalWARN("There is an empty value, cannot save data", labelStatusReg);
                LogWriter.LogWrite(" Empty value detected in tab Registry");
                tabConsole.SelectedTab = tabConsole.TabPages["tabReg"];
                return;
            }

            checkEmptyValue = false;
            // Scripts follow the same rule as registry rows: the group is only required when the
            // script is enabled or marked to run once.
            foreach (DataGridViewRow row in dataGridViewScript.Rows)
            {
                if (Convert.ToBoolean(row.Cells["columnScriptEnable"].Value) || Convert.ToBoolean(row.Cells["columnScriptOnce"].Value))
                {
                    if (cellIsEmpty(row.Cells["columnScriptGroup"]))
                        checkEmptyValue = true;
                }
            }
            if (checkEmptyValue)
            {
                msgGlobalWARN("There is an empty value, cannot save data", labelStatusScript);
                LogWriter.LogWrite(" Empty value detected in tab Scripts");
                tabConsole.SelectedTab = tabConsole.TabPages["tabScripts"];
                return;
            }

            checkEmptyValue = false;

            // File type rows need a group, an extension and an application. The executable and
            // command columns may stay blank.
            foreach (DataGridViewRow row in dataGridViewFiletype.Rows)
            {
                if (cellIsEmpty(row.Cells["ColumnFiletypeGroup"]))
                    checkEmptyValue = true;
                if (cellIsEmpty(row.Cells["ColumnFiletypeExtension"]))
                    checkEmptyValue = true;
                if (cellIsEmpty(row.Cells["ColumnFiletypeApplication"]))
                    checkEmptyValue = true;
            }
            if (checkEmptyValue)
            {
                msgGlobalWARN("There is an empty value, cannot save data", labelStatusFiletype);
                LogWriter.LogWrite(" Empty value detected in tab File Type");
                tabConsole.SelectedTab = tabConsole.TabPages["tabFiletype"];
                return;
            }

            checkEmptyValue = false;
            // For the files grid only the file name column is required.
            foreach (DataGridViewRow row in dataGridViewFiles.Rows)
            {
                if (cellIsEmpty(row.Cells["columnRegFilesFilename"]))
                    checkEmptyValue = true;
            }
            if (checkEmptyValue)
            {
                msgGlobalWARN("There is an empty value, cannot save data", labelStatusFiles);
                LogWriter.LogWrite(" Empty value detected in tab Files");
                tabConsole.SelectedTab = tabConsole.TabPages["tabFiles"];
                return;
            }
        }
        catch (Exception ex)
        {
            // Any exception during the checks also aborts the save before the backup. For example,
            // a column name that is missing from a grid's Cells collection throws here.
            msgGlobalERR("Save error!", labelErrTab);
            LogWriter.LogWrite(LogType.Error, " Error checking empty textbox: " + ex.Message);
            return;
        }
        LogWriter.LogWrite(" Finish check empty values");

        // ==========================================================
        // BACKUP OF THE SETTINGS FILE
        // ==========================================================
        string settingsFile = Path.Combine(configDir, settingsFileName);
        // The backup is the settings path with ".BAK" appended, kept in the same configDir folder.
        string bakFile = settingsFile + ".BAK";

        // Step 1: Delete the old backup
        if (File.Exists(bakFile))
        {
            // A failed delete is only reported and the save continues. The copy below overwrites,
            // so it can still replace an old backup that could not be deleted.
            try
            {
                File.Delete(bakFile);
            }
            catch (Exception ex)
            {
                LogWriter.LogWrite(LogType.Error, "unable to delete BAK settings file: " + ex.Message);
                setStatus("Unable to delete BAK settings file: " + ex.Message, Color.DarkRed, labelErrTab);
            }
        }

        // Step 2: Copy the current settings to the backup
        if (File.Exists(settingsFile))
        {
            // This step is skipped when no settings file exists yet, so a first save writes
            // without any backup.
            try
            {
                // Overwrite is true, so the copy replaces a .BAK that survived the failed delete
                // above. If the copy throws, the return below keeps saveAllXml from rewriting the
                // file while no fresh backup exists.
                File.Copy(settingsFile, bakFile, true);
                LogWriter.LogWrite("Safe multi-container backup created successfully (.BAK).");
            }
            catch (Exception ex)
            {
                LogWriter.LogWrite(LogType.Error, "unable to create backup of settings file: " + ex.Message);
                setStatus("Unable to backup settings file: " + ex.Message, Color.DarkRed, labelErrTab);

                // If backup failed, abort save to prevent data corruption
                return;
            }
        }
        // saveAllXml receives the same label, so its own errors are reported on the tab that
        // started the save.
        saveAllXml(labelErrTab);

        // Debug logon, debug full verbose backup current value
        if (!(_debugLogon == checkBoxDebugLogon.Checked) || !(_debugFullVerbose == checkBoxDebugFullVerb.Checked))
        {
            // This runs only when at least one debug check box no longer matches the value last
            // loaded or applied. It calls stop on one instance, pauses 100 ms, then calls start on
            // a second instance built on the same installDir. Example: a container loaded with
            // DebugLogon false whose box is now ticked triggers the calls, and _debugLogon becomes
            // true. A second save with no further change then skips them.
            ProfilerServicesSetup s = new ProfilerServicesSetup(installDir);
            s.StopAllMessageBoxResult(false);
            Thread.Sleep(100);
            ProfilerServicesSetup p = new ProfilerServicesSetup(installDir);
            p.StartAllMessageBoxResult(false, false);
            // Both cached fields end up equal to their check boxes. The inner tests only skip
            // assignments that would change nothing.
            if (!(_debugLogon == checkBoxDebugLogon.Checked))
            {
                _debugLogon = checkBoxDebugLogon.Checked;
            }
            if (!(_debugFullVerbose == checkBoxDebugFullVerb.Checked))
            {
                _debugFullVerbose = checkBoxDebugFullVerb.Checked;
            }
        }
    }

    /// <summary>
    /// Each path ends by hiding labelErrTab when it is non-null. The null checks let callers pass
    /// no label, while setStatus and msgGlobalOK receive whatever was passed. Exceptions from
    /// canSync or the sync itself are caught and shown as a "Sync failed:" status with the
    /// exception message.
    /// </summary>
    public void syncAllOnServer(Label labelErrTab)
    {
        try
        {
            if (canSync())
            {
                // syncAllFilesOnServer reports success as a bool. Only true leads to the green
                // "Saved" status and msgGlobalOK.
                bool done = syncAllFilesOnServer(serverIp);
                if (done)
                {
                    setStatus("Saved", Color.Green, labelErrTab);
                    if (labelErrTab != null)
                    {
                        labelErrTab.Visible = false;
                    }
                    msgGlobalOK("Saved", labelErrTab);

                }
                else
                {
                    // This message is for a sync that ran and returned false. The slightly
                    // different text below is for canSync refusing before any sync is tried.
                    setStatus("Sync failed (Server not reachable)", Color.DarkRed, labelErrTab);

                    if (labelErrTab != null)
                    {
                        labelErrTab.Visible = false;
                    }
                }

            }
            else
            {
                setStatus("Sync failed (Server is not reachable)", Color.DarkRed, labelErrTab);
                if (labelErrTab != null)
                {
                    labelErrTab.Visible = false;
                }
            }
        }
        catch (Exception ex)
        {
            setStatus("Sync failed: " + ex.Message, Color.DarkRed, labelErrTab);
            if (labelErrTab != null)
            {
                labelErrTab.Visible = false;
            }
        }
    }

    /// <summary>
    /// The inner try covers reading the settings file. Its catch lets the registry, script and
    /// files loaders still run after a parse or read error. The outer try catches anything thrown
    /// by those loaders.
    /// </summary>
    public void ReadXmlFile()
    {
        try
        {
            LogWriter.LogWrite("ReadXmlFile: start reading settings...");
            try
            {
                // A missing or zero-length file returns from the whole method, not only from the
                // inner try. The grids then keep their current rows, and the registry, script and
                // files loaders below are not called either.
                string settingsFile = Path.Combine(configDir, settingsFileName);

                // 1. Controllo se il file esiste fisicamente sul disco
                if (!File.Exists(settingsFile) || new FileInfo(settingsFile).Length == 0)
                    return;

                // 2. Identify selected container ID dynamically 
                // Defaults to "0" (Default) if the user list has not been populated yet
                int containerId = 0;
                // The combo index is used directly as a position in dtContainer.Rows, so it relies
                // on the combo listing the table's rows in table order. A deleted row or a DBNull
                // ConfigurationId leaves containerId at 0. Example: index 2 with a third table row
                // holding ConfigurationId 5 gives containerId 5.
                if (comboBoxConfiguration.SelectedIndex != -1)
                {
                    DataTable dtContainer = comboBoxConfiguration.DataSource as DataTable;
                    if (dtContainer != null)
                    {
                        if (comboBoxConfiguration.SelectedIndex < dtContainer.Rows.Count)
                        {
                            DataRow row = dtContainer.Rows[comboBoxConfiguration.SelectedIndex];
                            if (row.RowState != DataRowState.Deleted && row["ConfigurationId"] != DBNull.Value)
                            {
                                containerId = Convert.ToInt32(row["ConfigurationId"]);
                            }
                        }
                    }
                    else
                    {
                        // When the data source is not a DataTable, SelectedValue is parsed as
                        // text. A non-numeric value such as "abc" leaves containerId at 0.
                        if (comboBoxConfiguration.SelectedValue != null && Int32.TryParse(comboBoxConfiguration.SelectedValue.ToString(), out int val))
                        {
                            containerId = val;
                        }
                    }
                }


                // 1. Carica il documento XML per analizzarne la struttura
                XDocument doc = XDocument.Load(settingsFile);

                // MIGRAZIONE OBBLIGATORIA GARANTITA DI FORMATO XDOCUMENT E CONTROLLO LATO-SERVER LEGACY
                bool isOldLegacyFormat = doc.Root != null && !string.Equals(doc.Root.Name.LocalName, "root", StringComparison.OrdinalIgnoreCase);
                // Three layouts are told apart. A root not named "root" (any case) is the old
                // format. A "root" with no Settings children is the legacy server format. A "root"
                // that has Settings children is current and is left alone. Example: a root holding
                // only Print and Mapp children counts as legacy server format.
                bool isLegacyServer = doc.Root != null && string.Equals(doc.Root.Name.LocalName, "root", StringComparison.OrdinalIgnoreCase) && !doc.Root.Elements("Settings").Any();

                if (isOldLegacyFormat || isLegacyServer)
                {
                    LogWriter.LogWrite("Old Settings layout detected. Migrating historical elements to containerId '0' (Default)...");

                    List<XElement> oldNodes;
                    XDocument newDoc = new XDocument(new XElement("root"));

                    if (isOldLegacyFormat)
                    {
                        // The name test here is case-sensitive, unlike the root test above. A root
                        // named exactly "Settings" has its children moved into the new block,
                        // while any other root name, including "settings", is moved whole as one
                        // child. Example: old Settings holding Print and Mapp becomes root, then
                        // Settings with containerId 0, then Print and Mapp.
                        oldNodes = (doc.Root.Name.LocalName != "Settings")
                            ? new List<XElement> { doc.Root }
                            : doc.Root.Elements().ToList();
                    }
                    else
                    {
                        // FORMATO SERVER: Prendiamo i figli diretti (Print, Mapp, DrvSettings...) sotto <root>
                        oldNodes = doc.Root.Elements().ToList();
                    }

                    // Creazione del nuovo blocco standard multi-contenitore
                    XElement containerElement = new XElement("Settings",
                        new XAttribute("containerId", 0),
                        oldNodes
                    );

                    containerElement.Attribute("container")?.Remove(); // Rimozione attributi vecchi
                    // The migrated document replaces the settings file on disk at once. It always
                    // receives containerId 0, whichever container is selected, and no backup is
                    // taken here. The file is read back from disk below, so the parse sees the
                    // migrated layout.
                    newDoc.Root.Add(containerElement);

                    // Salva il file convertito automaticamente
                    newDoc.Save(settingsFile);
                    LogWriter.LogWrite("Settings XML successfully migrated to multi-container layout with containerId='0'.");
                }

                // 3. Read the raw formatted text from disk
                string xmlContent = File.ReadAllText(settingsFile);

                // 4. Parse the text
                XmlDocument xmlDoc = new XmlDocument();
                // With XmlResolver set to null, the parser does not fetch external resources such
                // as DTDs or external entities named in the file.
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(xmlContent);



                // clear datagridview
                dataGridViewPrinters.Rows.Clear();
                // The grids are cleared only after LoadXml succeeded, so a parse error leaves
                // their previous rows in place. Registry rows are cleared by loadRegistryFile
                // instead, and the script and files grids are left to their own loaders.
                dataGridViewMapping.Rows.Clear();
                dataGridViewDrvSet.Rows.Clear();
                dataGridViewDrvSubst.Rows.Clear();
                dataGridViewFiletype.Rows.Clear();
                dataGridViewODBC.Rows.Clear();

                // 5. Filter nodes belonging exclusively to our container block
                XmlNode activeContainerNode = null;
                if (xmlDoc.DocumentElement != null)
                {
                    if (string.Equals(xmlDoc.DocumentElement.Name, "root", StringComparison.OrdinalIgnoreCase))
                    {
                        // Only a document whose element is "root" is searched. The XPath takes the
                        // first Settings child whose containerId attribute text equals the number.
                        // Example: containerId 3 matches containerId="3" but not "03".
                        activeContainerNode = xmlDoc.DocumentElement.SelectSingleNode($"Settings[@containerId='{containerId}']");
                    }
                }

                // The placeholder is not attached to xmlDoc. Each SelectNodes below therefore
                // finds nothing, and every option takes its else-branch default.
                if (activeContainerNode == null)
                {
                    LogWriter.LogWrite($"No configuration settings found in XML for containerId: {containerId}");
                    // An empty block is used here, so the option defaults below are applied and the
                    // registry, script and files loaders after the outer try still run.
                    activeContainerNode = xmlDoc.CreateElement("Settings");
                }

                LogWriter.LogWrite($"Loading settings elements for container profile ID: [{containerId}]");

                // 6. Read all child elements strictly inside the container
                try
                {
                    // ".//Print" matches Print elements at any depth inside the block, not only
                    // direct children. A missing child element becomes an empty string. Rows.Add
                    // fills columns by position: an unticked first cell, the printer name, an
                    // empty filler cell, then the group and the NotUserGroup text.
                    XmlNodeList nodePrinter = activeContainerNode.SelectNodes(".//Print");
                    if (nodePrinter != null)
                    {
                        foreach (XmlNode node in nodePrinter)
                        {
                            string UnselGroup = node["NotUserGroup"]?.InnerText?.Trim() ?? "";
                            string Group = node["Group"]?.InnerText?.Trim() ?? "";
                            string Printer = node["PrintName"]?.InnerText?.Trim() ?? "";
                            dataGridViewPrinters.Rows.Add(false, Printer, "", Group, UnselGroup);
                        }
                    }
                }
                catch (Exception e)
                {
                    LogWriter.LogWrite(LogType.Error, "Read printer node: " + e.ToString());
                }

                try
                {
                    // Each section has its own try, so a failure while reading mappings is logged
                    // and the later sections still load. The seven values follow the mapping
                    // grid's column order.
                    XmlNodeList nodeMap = activeContainerNode.SelectNodes(".//Mapp");
                    if (nodeMap != null)
                    {
                        foreach (XmlNode node in nodeMap)
                        {
                            string UnselGroup = node["NotUserGroup"]?.InnerText?.Trim() ?? "";
                            string Group = node["Group"]?.InnerText?.Trim() ?? "";
                            string Letter = node["Letter"]?.InnerText?.Trim() ?? "";
                            string Name = node["Name"]?.InnerText?.Trim() ?? "";
                            string Path = node["Path"]?.InnerText?.Trim() ?? "";
                            dataGridViewMapping.Rows.Add(false, Letter, Name, Path, "", Group, UnselGroup);
                        }
                    }
                }
                catch (Exception e)
                {
                    LogWriter.LogWrite(LogType.Error, "Read map node: " + e.ToString());
                }

                try
                {
                    // Visible and Access are kept as raw text and are not parsed, so values like
                    // "true" or "1" reach the grid exactly as written.
                    XmlNodeList nodeDrvSet = activeContainerNode.SelectNodes(".//DrvSettings");
                    if (nodeDrvSet != null)
                    {
                        foreach (XmlNode node in nodeDrvSet)
                        {
                            string UnselGroup = node["NotUserGroup"]?.InnerText?.Trim() ?? "";
                            string Group = node["Group"]?.InnerText?.Trim() ?? "";
                            string Letter = node["Letter"]?.InnerText?.Trim() ?? "";
                            string Visible = node["Visible"]?.InnerText?.Trim() ?? "";
                            string Access = node["Access"]?.InnerText?.Trim() ?? "";
                            dataGridViewDrvSet.Rows.Add(false, Letter, Visible, Access, "", Group, UnselGroup);
                        }
                    }
                }
                catch (Exception e)
                {
                    LogWriter.LogWrite(LogType.Error, "Read drive settings node: " + e.ToString());
                }

                try
                {
                    // Substitute rows carry only a letter and a path besides the group fields,
                    // giving six values in grid column order.
                    XmlNodeList nodeSubst = activeContainerNode.SelectNodes(".//Substitute");
                    if (nodeSubst != null)
                    {
                        foreach (XmlNode node in nodeSubst)
                        {
                            string UnselGroup = node["NotUserGroup"]?.InnerText?.Trim() ?? "";
                            string Group = node["Group"]?.InnerText?.Trim() ?? "";
                            string Letter = node["Letter"]?.InnerText?.Trim() ?? "";
                            string Path = node["Path"]?.InnerText?.Trim() ?? "";
                            dataGridViewDrvSubst.Rows.Add(false, Letter, Path, "", Group, UnselGroup);
                        }
                    }
                }
                catch (Exception e)
                {
                    LogWriter.LogWrite(LogType.Error, "Read subst node: " + e.ToString());
                }

                try
                {
                    // RunOnce is converted only when the element exists, otherwise the box stays
                    // unticked. NotUserGroup stays text here, while the ODBC grid below stores it
                    // as a bool.
                    XmlNodeList nodeFiletype = activeContainerNode.SelectNodes(".//Filetype");
                    if (nodeFiletype != null)
                    {
                        foreach (XmlNode node in nodeFiletype)
                        {
                            string UnselGroup = node["NotUserGroup"]?.InnerText?.Trim() ?? "";
                            string Group = node["Group"]?.InnerText?.Trim() ?? "";
                            string Extension = node["Extension"]?.InnerText?.Trim() ?? "";
                            string Application = node["Application"]?.InnerText?.Trim() ?? "";
                            string Executable = node["Executable"]?.InnerText?.Trim() ?? "";
                            string Command = node["Command"]?.InnerText?.Trim() ?? "";
                            bool RunOnce = false;
                            if (node["RunOnce"] != null)
                            {
                                RunOnce = util.ToBoolean(node["RunOnce"].InnerText.Trim());
                            }
                            dataGridViewFiletype.Rows.Add(false, Extension, Application, RunOnce, Executable, Command, "", Group, UnselGroup);
                        }
                    }
                }
                catch (Exception e)
                {
                    LogWriter.LogWrite(LogType.Error, "Read filetype node: " + e.ToString());
                }

                // Legge il DataGridView ODBC
                try
                {
                    // Unlike the grids above, ODBC rows do not read a NotUserGroup group name.
                    // They parse NotUserGroup into a bool placed in the last column after the
                    // group.
                    XmlNodeList nodeODBC = activeContainerNode.SelectNodes(".//ODBC");
                    if (nodeODBC != null)
                    {
                        foreach (XmlNode node in nodeODBC)
                        {
                            string DSN = node["DSN"]?.InnerText?.Trim() ?? "";
                            string Driver = node["Driver"]?.InnerText?.Trim() ?? "";
                            string Platform = node["Platform"]?.InnerText?.Trim() ?? "";
                            string CnnStg = node["CnnString"]?.InnerText?.Trim() ?? "";
                            string Group = node["Group"]?.InnerText?.Trim() ?? "";

                            bool NotUserGroup = false;
                            if (node["NotUserGroup"] != null)
                            {
                                NotUserGroup = util.ToBoolean(node["NotUserGroup"].InnerText.Trim());
                            }

                            dataGridViewODBC.Rows.Add(false, DSN, Driver, Platform, CnnStg, "", Group, NotUserGroup);
                        }
                    }
                }
                catch (Exception e)
                {
                    LogWriter.LogWrite(LogType.Error, "Read ODBC node: " + e.ToString());
                }

                // 7. Apply UI Controls state & Preferences bound to current active block
                findLogHistory = false;
                findPrintDelay = false;
                try
                {
                    XmlNodeList nodeLogs = activeContainerNode.SelectNodes(".//LogsHistory");
                    if (nodeLogs != null && nodeLogs.Count > 0)
                    {
                        foreach (XmlNode node in nodeLogs)
                        {
                            // When several LogsHistory nodes exist, the last one with a parsable
                            // Days value wins. Example: Days "45" sets 45 and the flag. Days "abc"
                            // fails TryParse, so the flag stays false. Setting a NumericUpDown
                            // value outside its Minimum and Maximum throws, which lands in this
                            // section's catch.
                            string days = node["Days"]?.InnerText?.Trim() ?? "30";
                            if (int.TryParse(days, out int result))
                            {
                                numericUpDownLogs.Value = result;
                                findLogHistory = true;
                            }
                        }
                    }
                    else
                    {
                        numericUpDownLogs.Value = 30;
                    }
                }
                catch (Exception e)
                {
                    LogWriter.LogWrite(LogType.Error, "Read log node: " + e.ToString());
                }

                try
                {
                    XmlNodeList nodePrintSettings = activeContainerNode.SelectNodes(".//PrintSettings");
                    if (nodePrintSettings != null && nodePrintSettings.Count > 0)
                    {
                        foreach (XmlNode node in nodePrintSettings)
                        {
                            string delaySettings = node["Delay"]?.InnerText?.Trim() ?? "0";
                            string enableSettings = node["Enable"]?.InnerText?.Trim() ?? "false";

                            // Both values must parse before either is applied. Example: Delay "10"
                            // with Enable "True" sets 10 and ticks the box. Enable "yes" fails
                            // bool.TryParse, so neither control changes and the flag stays false.
                            if (int.TryParse(delaySettings, out int resDelay) && bool.TryParse(enableSettings, out bool resEnable))
                            {
                                numericUpDownPrintDelay.Value = resDelay;
                                findPrintDelay = true;
                                checkBoxDefPrtEnable.Checked = resEnable;
                            }
                        }
                    }
                    else
                    {
                        numericUpDownPrintDelay.Value = 0;
                        checkBoxDefPrtEnable.Checked = false;
                    }
                }
                catch (Exception e)
                {
                    LogWriter.LogWrite(LogType.Error, "Read print settings node: " + e.ToString());
                }

                try
                {
                    // _debugLogon is set together with the check box. This gives saveSettings the
                    // loaded value to compare against when deciding whether to run the stop and
                    // start calls. An unparsable Enable leaves both as they were before this load.
                    XmlNodeList nodeDebugLogon = activeContainerNode.SelectNodes(".//DebugLogon");
                    if (nodeDebugLogon != null && nodeDebugLogon.Count > 0)
                    {
                        foreach (XmlNode node in nodeDebugLogon)
                        {
                            string enable = node["Enable"]?.InnerText?.Trim() ?? "false";
                            if (bool.TryParse(enable, out bool result))
                            {
                                checkBoxDebugLogon.Checked = result;
                                _debugLogon = result;
                            }
                        }
                    }
                    else
                    {
                        checkBoxDebugLogon.Checked = false;
                        _debugLogon = false;
                    }
                }
                catch (Exception e)
                {
                    LogWriter.LogWrite(LogType.Error, "Read debug Logon node: " + e.ToString());
                }

                try
                {
                    // This mirrors DebugLogon for the full-verbose box and the _debugFullVerbose
                    // field, which saveSettings compares in the same way.
                    XmlNodeList nodeDebugFullVerbose = activeContainerNode.SelectNodes(".//DebugFullVerbose");
                    if (nodeDebugFullVerbose != null && nodeDebugFullVerbose.Count > 0)
                    {
                        foreach (XmlNode node in nodeDebugFullVerbose)
                        {
                            string enable = node["Enable"]?.InnerText?.Trim() ?? "false";
                            if (bool.TryParse(enable, out bool result))
                            {
                                checkBoxDebugFullVerb.Checked = result;
                                _debugFullVerbose = result;
                            }
                        }
                    }
                    else
                    {
                        checkBoxDebugFullVerb.Checked = false;
                        _debugFullVerbose = false;
                    }
                }
                catch (Exception e)
                {
                    LogWriter.LogWrite(LogType.Error, "Read debug full verbose node: " + e.ToString());
                }

                try
                {
                    // The last PathStartMenu node wins. A node without a Value child writes an
                    // empty string, so it clears the box just like a missing node does.
                    XmlNodeList nodePathStart = activeContainerNode.SelectNodes(".//PathStartMenu");
                    if (nodePathStart != null && nodePathStart.Count > 0)
                    {
                        foreach (XmlNode node in nodePathStart)
                        {
                            string value = node["Value"]?.InnerText?.Trim() ?? "";
                            pathStartMenuTextBox.Text = value;
                        }
                    }
                    else
                    {
                        pathStartMenuTextBox.Clear();
                    }
                }
                catch (Exception e)
                {
                    LogWriter.LogWrite(LogType.Error, "Read Path start menu node: " + e.ToString());
                }

                try
                {
                    // Only the check box is set here; no cached field is kept for this option.
                    XmlNodeList nodeMapDrvLogon = activeContainerNode.SelectNodes(".//DiscMapDrvLogon");
                    if (nodeMapDrvLogon != null && nodeMapDrvLogon.Count > 0)
                    {
                        foreach (XmlNode node in nodeMapDrvLogon)
                        {
                            string enable = node["Enable"]?.InnerText?.Trim() ?? "false";
                            if (bool.TryParse(enable, out bool result))
                            {
                                checkBoxMapDriveDisconnect.Checked = result;
                            }
                        }
                    }
                    else
                    {
                        checkBoxMapDriveDisconnect.Checked = false;
                    }
                }
                catch (Exception e)
                {
                    LogWriter.LogWrite(LogType.Error, "Read disconnect drive at logon node: " + e.ToString());
                }

                try
                {
                    // The message is applied even when Enable fails to parse. A node without a
                    // Message child clears the text box.
                    XmlNodeList nodeFirstLogonDetection = activeContainerNode.SelectNodes(".//FirstLogonDetection");
                    if (nodeFirstLogonDetection != null && nodeFirstLogonDetection.Count > 0)
                    {
                        foreach (XmlNode node in nodeFirstLogonDetection)
                        {
                            string enable = node["Enable"]?.InnerText?.Trim() ?? "false";
                            if (bool.TryParse(enable, out bool result))
                            {
                                firtLogonDetection = result;
                                checkBoxFirstLogon.Checked = firtLogonDetection;
                            }
                            string message = node["Message"]?.InnerText?.Trim() ?? "";
                            textBoxFirstLoginMsg.Text = message;
                        }
                    }
                    else
                    {
                        firtLogonDetection = false;
                        checkBoxFirstLogon.Checked = false;
                        textBoxFirstLoginMsg.Clear();
                    }
                }
                catch (Exception e)
                {
                    LogWriter.LogWrite(LogType.Error, "Read first logon detection node: " + e.ToString());
                }

                try
                {
                    // runForAdministrators always mirrors the check box after a successful parse
                    // or a missing node. An unparsable Enable leaves both unchanged.
                    XmlNodeList nodeRunForAdministrators = activeContainerNode.SelectNodes(".//RunForAdministrators");
                    if (nodeRunForAdministrators != null && nodeRunForAdministrators.Count > 0)
                    {
                        foreach (XmlNode node in nodeRunForAdministrators)
                        {
                            string enable = node["Enable"]?.InnerText?.Trim() ?? "false";
                            if (bool.TryParse(enable, out bool result))
                            {
                                runForAdministrators = result;
                                checkBoxRunForAdmin.Checked = runForAdministrators;
                            }
                        }
                    }
                    else
                    {
                        runForAdministrators = false;
                        checkBoxRunForAdmin.Checked = false;
                    }
                }
                catch (Exception e)
                {
                    LogWriter.LogWrite(LogType.Error, "Read run for admins node: " + e.ToString());
                }

                try
                {
                    // DaysWarning goes through util.ToInt rather than TryParse. A node without it
                    // uses "0", and a missing node resets both the count and the message.
                    XmlNodeList nodePwdEx = activeContainerNode.SelectNodes(".//DaysBeforeExpiration");
                    if (nodePwdEx != null && nodePwdEx.Count > 0)
                    {
                        foreach (XmlNode node in nodePwdEx)
                        {
                            string days = node["DaysWarning"]?.InnerText?.Trim() ?? "0";
                            string messagewarning = node["MessageWarning"]?.InnerText?.Trim() ?? "";

                            numericUpDownPwdRem.Value = util.ToInt(days);
                            textBoxPwdRem.Text = messagewarning;
                        }
                    }
                    else
                    {
                        numericUpDownPwdRem.Value = 0;
                        textBoxPwdRem.Clear();
                    }
                }
                catch (Exception e)
                {
                    LogWriter.LogWrite(LogType.Error, "Read days before expiration node: " + e.ToString());
                }

                try
                {
                    // FindStringExact matches a whole item ignoring case, so "default" selects the
                    // "Default" item. A theme not in the list is written into the combo's text
                    // instead. Example: "Dark" with no such item sets Text to "Dark".
                    XmlNodeList nodeTheme = activeContainerNode.SelectNodes(".//Theme");
                    if (nodeTheme != null && nodeTheme.Count > 0)
                    {
                        foreach (XmlNode node in nodeTheme)
                        {
                            string theme = node["Value"]?.InnerText?.Trim() ?? "Default";
                            int indexThemeCombo = comboBoxTheme.FindStringExact(theme);
                            if (indexThemeCombo != -1) comboBoxTheme.SelectedIndex = indexThemeCombo;
                            else comboBoxTheme.Text = theme;
                        }
                    }
                    else
                    {
                        int indexThemeCombo = comboBoxTheme.FindStringExact("Default");
                        if (indexThemeCombo != -1) comboBoxTheme.SelectedIndex = indexThemeCombo;
                        else comboBoxTheme.Text = "Default";
                    }
                }
                catch (Exception e)
                {
                    // After any exception in this section the combo text falls back to "Default".
                    comboBoxTheme.Text = "Default";
                    LogWriter.LogWrite(LogType.Error, "Read Theme node: " + e.ToString());
                }

                // A block with LogsHistory nodes but no parsable Days value ends with 30 here.
                if (!findLogHistory) numericUpDownLogs.Value = 30;
                if (!findPrintDelay) numericUpDownPrintDelay.Value = 30;

                xmlDoc = null;
            }
            catch (Exception ex)
            {
                // Only the message is logged. Execution continues to the loaders below, which load
                // their rows from the file independently.
                LogWriter.LogWrite(LogType.Error, " Read XML file error: " + ex.Message);
            }


            LogWriter.LogWrite("Load registry files...");
            // The loaders run after both a successful read and a caught read error, but not after
            // the early return for a missing or empty file.
            loadRegistryFile();

            LogWriter.LogWrite("Load script files...");
            loadScriptFile();

            loadFilesCfg();
        }
        catch (Exception ex)
        {
            // This catches anything escaping the loaders. loadRegistryFile already catches and
            // logs its own errors.
            LogWriter.LogWrite(LogType.Error, " Generical Read XML file error: " + ex.Message);
        }
    }

    /// <summary>
    /// The file is read and parsed again here so this loader works on its own. The container ID is
    /// resolved differently from ReadXmlFile. When SelectedValue is a DataRowView, its
    /// ConfigurationId column is used; otherwise its text. Example: SelectedValue 4 gives "4". Text
    /// containing "DataRowView" or an empty value falls back to "0".
    /// </summary>
    private void loadRegistryFile()
    {
        try
        {
            string settingsFile = Path.Combine(configDir, settingsFileName);

            // 1. Controllo se il file esiste fisicamente sul disco
            if (!File.Exists(settingsFile) || new FileInfo(settingsFile).Length == 0)
                return;

            // Get active container ID selection from ComboBox
            string containerId = "0";
            if (comboBoxConfiguration.SelectedIndex != -1 && comboBoxConfiguration.SelectedValue != null)
            {
                DataRowView drv = comboBoxConfiguration.SelectedValue as DataRowView;
                if (drv != null)
                    containerId = drv["ConfigurationId"].ToString();
                else
                    containerId = comboBoxConfiguration.SelectedValue.ToString();
            }

            if (string.IsNullOrEmpty(containerId) || containerId.Contains("DataRowView"))
                containerId = "0";


            // Read raw text
            string xmlContent = File.ReadAllText(settingsFile);

            // Parse the text
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(xmlContent);



            // The data source is detached first because Rows.Clear cannot be used on a data-bound
            // grid. Marking the columns not sortable keeps the rows in file order even when a
            // header is clicked.
            dataGridViewReg.DataSource = null;
            dataGridViewReg.Rows.Clear();
            foreach (DataGridViewColumn col in dataGridViewReg.Columns)
                col.SortMode = DataGridViewColumnSortMode.NotSortable;


            // Filter nodes by containerId belonging exclusively to the active block
            XmlNode containerNode = xmlDoc.DocumentElement?.SelectSingleNode("Settings[@containerId='" + containerId + "']");
            // The null-conditional chain handles a document without an element or a block for this
            // ID. regNodes is then null and the grid stays empty after the clear above.
            XmlNodeList regNodes = containerNode?.SelectNodes(".//Registry");

            if (regNodes != null)
            {
                dataGridViewReg.SuspendLayout();

                foreach (XmlNode node in regNodes)
                {
                    // A Registry node without a File element becomes "" and is skipped. Rows
                    // therefore always have a file name.
                    string fileName = node["File"]?.InnerText.Trim() ?? "";
                    if (string.IsNullOrEmpty(fileName)) continue;

                    bool enableReg = false;
                    // bool.TryParse of a missing element's null text returns false, as does any
                    // text other than true or false in any case. Example: "True" gives true, "1"
                    // gives false.
                    bool.TryParse(node["Enable"]?.InnerText, out enableReg);

                    bool runOnce = false;
                    bool.TryParse(node["RunOnce"]?.InnerText, out runOnce);

                    string group = node["Group"]?.InnerText.Trim() ?? "";
                    // An empty group is filled with the current domain's Domain Users group, the
                    // same default the later loop over the grid applies.
                    if (string.IsNullOrEmpty(group)) group = GetCurrentDomainCONSOLE() + "\\Domain Users";

                    bool notUserGroup = false;
                    bool.TryParse(node["NotUserGroup"]?.InnerText, out notUserGroup);

                    // The values are in the same order that AggiungiNuovoFileAllaGrigliaRegistry
                    // uses. Both must follow the grid's column order.
                    dataGridViewReg.Rows.Add(false, enableReg, runOnce, fileName, "", group, notUserGroup);
                }
                dataGridViewReg.ResumeLayout();
            }

            string domainName = GetCurrentDomainCONSOLE();
            string currentGroupW = domainName + "\\Domain Users";

            // space to empty group
            foreach (DataGridViewRow row in dataGridViewReg.Rows)
            {
                // A cell counts as empty when its value is null or its text is "". A group made
                // only of spaces is kept as it is.
                if (row.Cells["columnRegGroup"].Value == null || row.Cells["columnRegGroup"].Value.ToString() == "")
                {
                    row.Cells["columnRegGroup"].Value = currentGroupW;
                }
            }
        }
        catch (Exception ex)
        {
            // Only the message is logged, and the grid keeps whatever rows were added before the
            // failure.
            LogWriter.LogWrite(LogType.Error, " Read Registry XML error: " + ex.Message);
        }
    }
    /// <summary>
    /// Duplicates are matched on the file column ignoring case, so adding "policy.REG" when
    /// "Policy.reg" is listed does nothing. A null or empty name also returns without a row.
    /// </summary>
    private void AggiungiNuovoFileAllaGrigliaRegistry(string finalFileName)
    {
        try
        {
            if (string.IsNullOrEmpty(finalFileName)) return;

            // 1. Controllo Duplicati: evita di aggiungere lo stesso file più volte
            foreach (DataGridViewRow row in dataGridViewReg.Rows)
            {
                // The placeholder row for new entries is skipped, since it holds no file name to
                // compare.
                if (row.IsNewRow) continue;

                // Cerchiamo il nome del file dentro la colonna File della griglia
                string existingFile = row.Cells["columnRegFile"]?.Value?.ToString();
                if (string.Equals(existingFile, finalFileName, StringComparison.OrdinalIgnoreCase))
                {
                    return; // Il file è già visibile nella griglia, non facciamo nulla
                }
            }

            // 2. Risolviamo il Gruppo di Default dal dominio corrente
            string domainName = GetCurrentDomainCONSOLE();
            string currentGroupR = domainName + "\\Domain Users";

            // 3. Aggiungiamo la riga alla griglia
            // Ordine colonne: [0] Deleted, [1] Enable, [2] RunOnce, [3] File, [4] Filter(Actions), [5] Group, [6] UnselGroup
            dataGridViewReg.Rows.Add(false, true, false, finalFileName, "", currentGroupR, false);

            LogWriter.LogWrite("RegistryAdd UI: Added new row at runtime for " + finalFileName);
        }
        catch (Exception ex)
        {
            LogWriter.LogWrite(LogType.Error, "Error adding new registry row to grid: " + ex.ToString());
        }
    }
}
