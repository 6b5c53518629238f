/*
 * Saves the settings shown in the console form's tabs into one XML file, keyed by the
 * configuration chosen in the configuration combobox. saveAllXml reads the selected row's
 * ConfigurationId and loads the existing file or starts a new root. It drops nodes that lack a
 * containerId or carry a container attribute, and removes the node for the current id. It then
 * builds a fresh Settings element from each grid and from the scalar controls of the settings tab,
 * converts it to an XElement, appends it to the root and writes the file back. An error in one
 * grid is logged and shown on that tab's status label, and the rest of the save goes on.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;

public partial class FormConsole : Form
{
    /// <summary>
    /// Replaces the stored Settings node for the current configuration with one built from the
    /// form's controls; nodes for other configurations stay in the file. labelErrTab receives the
    /// status for general and printer errors, while the other sections report to their own tab
    /// labels.
    /// </summary>
    public void saveAllXml(Label labelErrTab)
    {
        LogWriter.LogWrite("Save all settings XML: start");

        // 1. Cerca il ContainerId corretto dalla combobox (ComboBoxProvider)
        int currentContainerId = 0;
        // The id stays 0 unless every check below passes: a bound combobox with a selection, a
        // DataTable source, a DataRowView item, a row not marked Deleted, and a non-null
        // ConfigurationId. If any check fails the id stays 0, and the save then targets the node
        // whose containerId is 0.
        try
        {
            // The checks run in order, so DataSource is tested before it is cast and SelectedIndex
            // before SelectedItem is read.
            if (comboBoxConfiguration != null && comboBoxConfiguration.DataSource != null
                && comboBoxConfiguration.SelectedIndex != -1)
            {
                // as returns null instead of throwing when the source is some other list type, and
                // the null check then skips the lookup without logging.
                DataTable dtData = comboBoxConfiguration.DataSource as DataTable;
                if (dtData != null)
                {
                    // The selected item is the row view the combobox shows, so the row read here
                    // matches the selection whatever sorting or filtering the view applies.
                    if (comboBoxConfiguration.SelectedItem is DataRowView)
                    {
                        DataRow rowData = ((DataRowView)comboBoxConfiguration.SelectedItem).Row;
                        // Reading a field of a row marked Deleted throws, so this check guards the
                        // indexer below.
                        if (rowData.RowState != DataRowState.Deleted)
                        {
                            if (rowData["ConfigurationId"] != DBNull.Value)
                            {
                                // Convert.ToInt32 accepts any numeric column type. A value that
                                // does not fit an int or is not numeric throws and lands in the
                                // outer catch, so nothing is saved.
                                currentContainerId = Convert.ToInt32(rowData["ConfigurationId"]);
                            }
                        }
                    }
                }
            }
            else
            {
                // Reached only when the combobox is missing, unbound or has no selection; the save
                // still goes on, against containerId 0.
                LogWriter.LogWrite("ComboBox empty or not selected. ContainerId will remain 0.");
            }

            LogWriter.LogWrite(string.Format("Target containerId determined for saving settings: {0}", currentContainerId));

            // 2. Gestsce il File Locale "Settings.xml"
            string filePath = Path.Combine(configDir, settingsFileName);
            XDocument xmlDoc;

            // A zero-length file is treated like a missing one, because loading it would fail for
            // lack of a root element. Either way a new document with an empty root is used, and
            // the file is created on save.
            if (File.Exists(filePath) && new FileInfo(filePath).Length > 0)
            {
                try
                {
                    // If the existing file cannot be parsed, the error is passed on and the file
                    // is left as it is, so entries saved for other configurations are kept.
                    xmlDoc = XDocument.Load(filePath);
                }
                catch
                {
                    throw;
                }
            }
            else
            {
                xmlDoc = new XDocument(new XElement("root"));
            }

            // 3. MIRGRAZIONE AUTOMATICA & PULIZIA VECCHI NODI (Fondamentale!):
            // Cancella eventuali vecchi nodi <Settings> sprovvisti di containerId
            if (xmlDoc.Root != null)
            {
                // Removes any Settings element that has a container attribute, even one that also
                // has containerId, and any that has no containerId. Example: <Settings
                // container="x" containerId="3"> and <Settings> are both dropped, while <Settings
                // containerId="3"> stays. ToList takes a snapshot first, because removing nodes
                // while the lazy query walks the same children can skip nodes.
                var nodesToDelete = xmlDoc.Root.Elements("Settings")
                                               .Where(x => x.Attribute("container") != null || x.Attribute("containerId") == null)
                                               .ToList();
                foreach (var node in nodesToDelete) node.Remove();
            }

            // Recupera e rimuove eventuali vecchi nodi con lo stesso containerId
            XElement existingNode = xmlDoc.Root.Elements("Settings")
                                               .FirstOrDefault(x =>
                                                   x.Attribute("containerId") != null &&
                                                   int.TryParse(x.Attribute("containerId").Value, out int cId) &&
                                                   cId == currentContainerId);

            // Only the first node whose containerId parses to the current id is found and removed.
            // Values that are not integers, such as containerId="abc", never match and stay in the
            // file.
            if (existingNode != null)
            {
                existingNode.Remove();
            }

            // 3. Raccoglie i dati del TAB corrente e costruisce il nodo XML
            XmlDocument tempXmlDoc = new XmlDocument();
            // The new node is built with the System.Xml XmlDocument API and only converted to LINQ
            // to XML at the end. tempXmlDoc is never saved itself; it only owns the created
            // elements.
            XmlElement settingsEl = tempXmlDoc.CreateElement("Settings");
            // The attribute holds the id as decimal text, e.g. "5", which is what the TryParse
            // lookup above matches on the next save.
            settingsEl.SetAttribute("containerId", currentContainerId.ToString());

            // ====================================================================
            //START PRINTERS
            // Esportazione Stampanti
            try
            {
                // Each grid section has the same shape: skip the placeholder new row, build one
                // child element per row, and catch per row so that a bad row is logged and skipped
                // while the rest are kept. An empty grid writes no elements of that kind, and
                // since the old node was already removed, saving empties that list for this
                // configuration.
                if (dataGridViewPrinters.Rows.Count != 0)
                {
                    foreach (DataGridViewRow row in dataGridViewPrinters.Rows)
                    {
                        // The editing placeholder row at the bottom of the grid carries no data
                        // and is never written.
                        if (!row.IsNewRow)
                        {
                            // A failing printer row reports through labelErrTab, the same label
                            // used for general errors, whereas the later grids report to their own
                            // tab labels and also bring the form to the front.
                            try
                            {
                                // Each printer row becomes a Print element with ID, NotUserGroup,
                                // Group and PrintName children, appended in that order.
                                XmlElement printEl = tempXmlDoc.CreateElement("Print");

                                // ID is the row's current position in the grid, not a stored key,
                                // so ids are renumbered on every save. Example: rows A, B, C plus
                                // the new row give 0, 1, 2; delete B and save, and C is written as
                                // 1.
                                XmlElement idEl = tempXmlDoc.CreateElement("ID"); idEl.InnerText = row.Index.ToString();
                                XmlElement notEl = tempXmlDoc.CreateElement("NotUserGroup"); notEl.InnerText = getCellValue(row.Cells["ColumnPrtNot"]);
                                // A cell with no value is written as empty text; the NotUserGroup
                                // line above takes getCellValue's result as it is.
                                XmlElement groupEl = tempXmlDoc.CreateElement("Group"); groupEl.InnerText = getCellValue(row.Cells["ColumnPrtGroup"]) ?? "";
                                XmlElement nameEl = tempXmlDoc.CreateElement("PrintName"); nameEl.InnerText = getCellValue(row.Cells["ColumnPrtPrinter"]) ?? "";

                                printEl.AppendChild(idEl);
                                printEl.AppendChild(notEl);
                                printEl.AppendChild(groupEl);
                                printEl.AppendChild(nameEl);

                                settingsEl.AppendChild(printEl);
                            }
                            catch (Exception ex) { LogWriter.LogWrite(LogType.Error, "Settings error writing row loop: " + ex.Message); setStatus("There is a file error on save sections in file CFG", Color.DarkRed, labelErrTab); }
                        }
                    }
                }
                // Logged after the loop even when some rows failed, so this line does not mean
                // every row was written.
                LogWriter.LogWrite(" Printers prepared for container save");
            }
            catch (Exception ex) { LogWriter.LogWrite(LogType.Error, " CFG error on printers node build: " + ex.Message); setStatus("There is a file error on save file CFG", Color.DarkRed, labelErrTab); }

            // ====================================================================
            //start Esportazione Mappature
            try
            {
                // Mapping rows add Letter, Name and Path after the shared ID, NotUserGroup and
                // Group children, and a row error reports to labelStatusMapping.
                if (dataGridViewMapping.Rows.Count != 0)
                {
                    foreach (DataGridViewRow row in dataGridViewMapping.Rows)
                    {
                        if (!row.IsNewRow)
                        {
                            try
                            {
                                XmlElement mapEl = tempXmlDoc.CreateElement("Mapp");

                                XmlElement idEl = tempXmlDoc.CreateElement("ID"); idEl.InnerText = row.Index.ToString();
                                XmlElement notEl = tempXmlDoc.CreateElement("NotUserGroup"); notEl.InnerText = getCellValue(row.Cells["ColumnMapNot"]);
                                XmlElement groupEl = tempXmlDoc.CreateElement("Group"); groupEl.InnerText = getCellValue(row.Cells["ColumnMapGroup"]) ?? "";
                                XmlElement letEl = tempXmlDoc.CreateElement("Letter"); letEl.InnerText = getCellValue(row.Cells["ColumnMapLetter"]) ?? "";
                                // Calling getCellValue twice behind a null check gives the same
                                // result as the ?? "" form used elsewhere: a cell with no value
                                // becomes empty text.
                                XmlElement nameEl = tempXmlDoc.CreateElement("Name"); if (getCellValue(row.Cells["ColumnMapName"]) != null) { nameEl.InnerText = getCellValue(row.Cells["ColumnMapName"]); } else { nameEl.InnerText = ""; }
                                XmlElement pathEl = tempXmlDoc.CreateElement("Path"); if (getCellValue(row.Cells["ColumnMapPath"]) != null) { pathEl.InnerText = getCellValue(row.Cells["ColumnMapPath"]); } else { pathEl.InnerText = ""; }

                                mapEl.AppendChild(idEl);
                                mapEl.AppendChild(notEl);
                                mapEl.AppendChild(groupEl);
                                mapEl.AppendChild(letEl);
                                mapEl.AppendChild(nameEl);
                                mapEl.AppendChild(pathEl);

                                settingsEl.AppendChild(mapEl);
                            }
                            catch (Exception ex) { this.BringToFront(); LogWriter.LogWrite(LogType.Error, " CFG file error on save sections in file (Mapp loop): " + ex.Message); setStatus("There is a file error on save sections in file CFG", Color.DarkRed, labelStatusMapping); }
                        }
                    }
                }
                LogWriter.LogWrite(" Mapping prepared for container save");
            }
            catch (Exception ex) { this.BringToFront(); LogWriter.LogWrite(LogType.Error, " CFG file error on save file (Mapp outer): " + ex.Message); setStatus("There is a file error on save file CFG", Color.DarkRed, labelStatusMapping); }

            // ====================================================================
            //end Esportazione Mappature

            // ====================================================================
            //start Esportazione impostazioni unita
            try
            {
                // Drive settings rows write Letter, Visible and Access. Visible and Access fall
                // back to empty text, not to "false" as the registry and script flags do.
                if (dataGridViewDrvSet.Rows.Count != 0)
                {
                    foreach (DataGridViewRow row in dataGridViewDrvSet.Rows)
                    {
                        if (!row.IsNewRow)
                        {
                            try
                            {
                                XmlElement drvEl = tempXmlDoc.CreateElement("DrvSettings");

                                XmlElement idEl = tempXmlDoc.CreateElement("ID"); idEl.InnerText = row.Index.ToString();
                                XmlElement notEl = tempXmlDoc.CreateElement("NotUserGroup"); notEl.InnerText = getCellValue(row.Cells["ColumnDrvSetNot"]);
                                XmlElement groupEl = tempXmlDoc.CreateElement("Group"); groupEl.InnerText = getCellValue(row.Cells["ColumnDrvSetGroup"]) ?? "";
                                XmlElement letEl = tempXmlDoc.CreateElement("Letter"); letEl.InnerText = getCellValue(row.Cells["ColumnDrvSetLetter"]) ?? "";
                                XmlElement visEl = tempXmlDoc.CreateElement("Visible"); visEl.InnerText = getCellValue(row.Cells["columnDrvSetVisible"]) ?? "";
                                XmlElement accEl = tempXmlDoc.CreateElement("Access"); accEl.InnerText = getCellValue(row.Cells["ColumnDrvSetAccess"]) ?? "";

                                drvEl.AppendChild(idEl);
                                drvEl.AppendChild(notEl);
                                drvEl.AppendChild(groupEl);
                                drvEl.AppendChild(letEl);
                                drvEl.AppendChild(visEl);
                                drvEl.AppendChild(accEl);

                                settingsEl.AppendChild(drvEl);
                            }
                            catch (Exception ex) { this.BringToFront(); LogWriter.LogWrite(LogType.Error, " CFG file error on save sections in file (DrvSet loop): " + ex.Message); setStatus("There is a file error on save sections in file CFG", Color.DarkRed, labelStatusDrvSet); }
                        }
                    }
                }
                LogWriter.LogWrite(" drive settings prepared for container save");
            }
            catch (Exception ex) { this.BringToFront(); LogWriter.LogWrite(LogType.Error, " CFG file error on save file (DrvSet outer): " + ex.Message); setStatus("There is a file error on save file CFG", Color.DarkRed, labelStatusDrvSet); }

            // ====================================================================
            //end Esportazione impostazioni unita

            // ====================================================================
            //start Esportazione sostituzione unita
            try
            {
                // Substitute rows write Letter and Path, with Path using the same double-call null
                // check as the mapping Name and Path.
                if (dataGridViewDrvSubst.Rows.Count != 0)
                {
                    foreach (DataGridViewRow row in dataGridViewDrvSubst.Rows)
                    {
                        if (!row.IsNewRow)
                        {
                            try
                            {
                                XmlElement substEl = tempXmlDoc.CreateElement("Substitute");

                                XmlElement idEl = tempXmlDoc.CreateElement("ID"); idEl.InnerText = row.Index.ToString();
                                XmlElement notEl = tempXmlDoc.CreateElement("NotUserGroup"); notEl.InnerText = getCellValue(row.Cells["ColumnDrvSubstNot"]);
                                XmlElement groupEl = tempXmlDoc.CreateElement("Group"); groupEl.InnerText = getCellValue(row.Cells["ColumnDrvSubstGroup"]) ?? "";
                                XmlElement letEl = tempXmlDoc.CreateElement("Letter"); letEl.InnerText = getCellValue(row.Cells["ColumnDrvSubstLetter"]) ?? "";
                                XmlElement pathEl = tempXmlDoc.CreateElement("Path"); if (getCellValue(row.Cells["ColumnDrvSubstPath"]) != null) { pathEl.InnerText = getCellValue(row.Cells["ColumnDrvSubstPath"]); } else { pathEl.InnerText = ""; }

                                substEl.AppendChild(idEl);
                                substEl.AppendChild(notEl);
                                substEl.AppendChild(groupEl);
                                substEl.AppendChild(letEl);
                                substEl.AppendChild(pathEl);

                                settingsEl.AppendChild(substEl);
                            }
                            catch (Exception ex) { this.BringToFront(); LogWriter.LogWrite(LogType.Error, " CFG file error on save sections in file (Substitute loop): " + ex.Message); setStatus("There is a file error on save sections in file CFG", Color.DarkRed, labelStatusDrvSubst); }
                        }
                    }
                }
                LogWriter.LogWrite(" drive substitute prepared for container save");
            }
            catch (Exception ex) { this.BringToFront(); LogWriter.LogWrite(LogType.Error, " CFG file error on save file (Substitute outer): " + ex.Message); setStatus("There is a file error on save file CFG", Color.DarkRed, labelStatusDrvSubst); }
            // ====================================================================
            //end Esportazione sostituzione unita

            // ====================================================================
            //start Esportazione registro
            try
            {
                // Each column name here must match the grid's column name exactly, including the
                // lower-case "column" prefixes, or the Cells indexer throws and the row is skipped
                // by the per-row catch.
                if (dataGridViewReg.Rows.Count != 0)
                {
                    foreach (DataGridViewRow row in dataGridViewReg.Rows)
                    {
                        if (!row.IsNewRow)
                        {
                            try
                            {
                                XmlElement regEl = tempXmlDoc.CreateElement("Registry");

                                XmlElement idEl = tempXmlDoc.CreateElement("ID"); idEl.InnerText = row.Index.ToString();
                                XmlElement notEl = tempXmlDoc.CreateElement("NotUserGroup"); notEl.InnerText = getCellValue(row.Cells["ColumnRegNot"]);
                                XmlElement groupEl = tempXmlDoc.CreateElement("Group"); groupEl.InnerText = getCellValue(row.Cells["columnRegGroup"]) ?? "";
                                // Enable and RunOnce fall back to the text "false" when the cell
                                // has no value, so a reader finds a boolean string instead of
                                // empty text.
                                XmlElement enableEl = tempXmlDoc.CreateElement("Enable"); enableEl.InnerText = getCellValue(row.Cells["columnRegEnable"]) ?? "false";
                                XmlElement runOnceEl = tempXmlDoc.CreateElement("RunOnce"); runOnceEl.InnerText = getCellValue(row.Cells["columnRegOnce"]) ?? "false";
                                XmlElement fileEl = tempXmlDoc.CreateElement("File"); fileEl.InnerText = getCellValue(row.Cells["columnRegFile"]) ?? "";

                                regEl.AppendChild(idEl);
                                regEl.AppendChild(notEl);
                                regEl.AppendChild(groupEl);
                                regEl.AppendChild(enableEl);
                                regEl.AppendChild(runOnceEl);
                                regEl.AppendChild(fileEl);

                                settingsEl.AppendChild(regEl);
                            }
                            catch (Exception ex) { this.BringToFront(); LogWriter.LogWrite(LogType.Error, " CFG file error on save sections in file (Registry loop): " + ex.Message); setStatus("There is a file error on save sections in file CFG", Color.DarkRed, labelStatusReg); }
                        }
                    }
                }
                LogWriter.LogWrite(" registry prepared for container save");
            }
            catch (Exception ex) { this.BringToFront(); LogWriter.LogWrite(LogType.Error, " CFG file error on save file (Registry outer): " + ex.Message); setStatus("There is a file error on save file CFG", Color.DarkRed, labelStatusReg); }
            // ====================================================================
            //end Esportazione registro

            // ====================================================================
            //start Esportazione script
            try
            {
                // Script rows use the registry layout with RunAsAdmin added, placed before Enable
                // and RunOnce.
                if (dataGridViewScript.Rows.Count != 0)
                {
                    foreach (DataGridViewRow row in dataGridViewScript.Rows)
                    {
                        if (!row.IsNewRow)
                        {
                            try
                            {
                                XmlElement scriptEl = tempXmlDoc.CreateElement("Script");

                                XmlElement idEl = tempXmlDoc.CreateElement("ID"); idEl.InnerText = row.Index.ToString();
                                XmlElement notEl = tempXmlDoc.CreateElement("NotUserGroup"); notEl.InnerText = getCellValue(row.Cells["columnScriptNot"]);
                                XmlElement groupEl = tempXmlDoc.CreateElement("Group"); groupEl.InnerText = getCellValue(row.Cells["columnScriptGroup"]) ?? "";
                                // All three flags in a script row fall back to "false" for a cell
                                // with no value.
                                XmlElement runAsAdminEl = tempXmlDoc.CreateElement("RunAsAdmin"); runAsAdminEl.InnerText = getCellValue(row.Cells["columnScriptRunAsAdmin"]) ?? "false";
                                XmlElement enableEl = tempXmlDoc.CreateElement("Enable"); enableEl.InnerText = getCellValue(row.Cells["columnScriptEnable"]) ?? "false";
                                XmlElement runOnceEl = tempXmlDoc.CreateElement("RunOnce"); runOnceEl.InnerText = getCellValue(row.Cells["columnScriptOnce"]) ?? "false";
                                XmlElement fileEl = tempXmlDoc.CreateElement("File"); fileEl.InnerText = getCellValue(row.Cells["columnScriptFile"]) ?? "";

                                scriptEl.AppendChild(idEl);
                                scriptEl.AppendChild(notEl);
                                scriptEl.AppendChild(groupEl);
                                scriptEl.AppendChild(runAsAdminEl);
                                scriptEl.AppendChild(enableEl);
                                scriptEl.AppendChild(runOnceEl);
                                scriptEl.AppendChild(fileEl);

                                settingsEl.AppendChild(scriptEl);
                            }
                            catch (Exception ex) { this.BringToFront(); LogWriter.LogWrite(LogType.Error, " CFG file error on save sections in file (Script loop): " + ex.Message); setStatus("There is a file error on save sections in file CFG", Color.DarkRed, labelStatusScript); }
                        }
                    }
                }
                LogWriter.LogWrite(" scripts prepared for container save");
            }
            catch (Exception ex) { this.BringToFront(); LogWriter.LogWrite(LogType.Error, " CFG file error on save file (Script outer): " + ex.Message); setStatus("There is a file error on save file CFG", Color.DarkRed, labelStatusScript); }
            // ====================================================================
            //end Esportazione Script

            // ====================================================================
            //start Esportazione FileType
            try
            {
                if (dataGridViewFiletype.Rows.Count != 0)
                {
                    foreach (DataGridViewRow row in dataGridViewFiletype.Rows)
                    {
                        if (!row.IsNewRow)
                        {
                            try
                            {
                                XmlElement ftaEl = tempXmlDoc.CreateElement("Filetype");

                                XmlElement idEl = tempXmlDoc.CreateElement("ID"); idEl.InnerText = row.Index.ToString();
                                XmlElement notEl = tempXmlDoc.CreateElement("NotUserGroup"); notEl.InnerText = getCellValue(row.Cells["ColumnFiletypeNot"]);
                                XmlElement groupEl = tempXmlDoc.CreateElement("Group"); groupEl.InnerText = getCellValue(row.Cells["ColumnFiletypeGroup"]) ?? "";
                                XmlElement extEl = tempXmlDoc.CreateElement("Extension"); extEl.InnerText = getCellValue(row.Cells["ColumnFiletypeExtension"]) ?? "";
                                XmlElement appEl = tempXmlDoc.CreateElement("Application"); appEl.InnerText = getCellValue(row.Cells["ColumnFiletypeApplication"]) ?? "";
                                XmlElement runOnceEl = tempXmlDoc.CreateElement("RunOnce"); runOnceEl.InnerText = getCellValue(row.Cells["ColumnRunOnceFTA"]) ?? "false";
                                XmlElement execEl = tempXmlDoc.CreateElement("Executable"); if (getCellValue(row.Cells["ColumnFiletypeExecutable"]) != null) { execEl.InnerText = getCellValue(row.Cells["ColumnFiletypeExecutable"]); } else { execEl.InnerText = ""; }
                                XmlElement cmdEl = tempXmlDoc.CreateElement("Command"); if (getCellValue(row.Cells["ColumnFiletypeCommand"]) != null) { cmdEl.InnerText = getCellValue(row.Cells["ColumnFiletypeCommand"]); } else { cmdEl.InnerText = ""; }

                                // Children go into the file in the order of these AppendChild
                                // calls: ID, NotUserGroup, Group, RunOnce, Extension, Application,
                                // Executable, Command. This puts RunOnce ahead of Extension,
                                // unlike the order in which the elements were created above.
                                ftaEl.AppendChild(idEl);
                                ftaEl.AppendChild(notEl);
                                ftaEl.AppendChild(groupEl);
                                ftaEl.AppendChild(runOnceEl);
                                ftaEl.AppendChild(extEl);
                                ftaEl.AppendChild(appEl);
                                ftaEl.AppendChild(execEl);
                                ftaEl.AppendChild(cmdEl);

                                settingsEl.AppendChild(ftaEl);
                            }
                            catch (Exception ex) { this.BringToFront(); LogWriter.LogWrite(LogType.Error, " CFG file error on save sections in file (Filetype loop): " + ex.Message); setStatus("There is a file error on save sections in file CFG", Color.DarkRed, labelStatusFiletype); }
                        }
                    }
                }
                LogWriter.LogWrite(" file types prepared for container save");
            }
            catch (Exception ex) { this.BringToFront(); LogWriter.LogWrite(LogType.Error, " CFG file error on save file (Filetype outer): " + ex.Message); setStatus("There is a file error on save file CFG", Color.DarkRed, labelStatusFiletype); }
            // ====================================================================
            //end Esportazione FileType

            // ====================================================================
            //start Esportazione Registro files
            try
            {
                // Files rows carry only ID and File, with no NotUserGroup or Group children.
                if (dataGridViewFiles.Rows.Count != 0)
                {
                    foreach (DataGridViewRow row in dataGridViewFiles.Rows)
                    {
                        if (!row.IsNewRow)
                        {
                            try
                            {
                                XmlElement filesEl = tempXmlDoc.CreateElement("Files");

                                XmlElement idEl = tempXmlDoc.CreateElement("ID"); idEl.InnerText = row.Index.ToString();
                                XmlElement fileEl = tempXmlDoc.CreateElement("File"); fileEl.InnerText = getCellValue(row.Cells["columnRegFilesFilename"]) ?? "";

                                filesEl.AppendChild(idEl);
                                filesEl.AppendChild(fileEl);

                                settingsEl.AppendChild(filesEl);
                            }
                            catch (Exception ex) { this.BringToFront(); LogWriter.LogWrite(LogType.Error, " CFG file error on save sections in file (Files loop): " + ex.Message); setStatus("There is a file error on save sections in file CFG", Color.DarkRed, labelStatusFiles); }
                        }
                    }
                }
                LogWriter.LogWrite(" files prepared for container save");
            }
            catch (Exception ex) { this.BringToFront(); LogWriter.LogWrite(LogType.Error, " CFG file error on save file (Files outer): " + ex.Message); setStatus("There is a file error on save file CFG", Color.DarkRed, labelStatusFiles); }
            // ====================================================================
            //end Esportazione Registro files

            // ====================================================================
            //start Esportazione ODBC
            try
            {
                // ODBC rows put NotUserGroup last, after DSN, Driver, Platform, CnnString and
                // Group. Unlike the other grids, its NotUserGroup defaults to empty text when the
                // cell has no value.
                if (dataGridViewODBC.Rows.Count != 0)
                {
                    foreach (DataGridViewRow row in dataGridViewODBC.Rows)
                    {
                        if (!row.IsNewRow)
                        {
                            try
                            {
                                XmlElement odbcEl = tempXmlDoc.CreateElement("ODBC");

                                XmlElement idEl = tempXmlDoc.CreateElement("ID"); idEl.InnerText = row.Index.ToString();
                                XmlElement dsnEl = tempXmlDoc.CreateElement("DSN"); dsnEl.InnerText = getCellValue(row.Cells["dataGridViewColDSN"]) ?? "";
                                XmlElement driverEl = tempXmlDoc.CreateElement("Driver"); driverEl.InnerText = getCellValue(row.Cells["dataGridViewColDriver"]) ?? "";
                                XmlElement platformEl = tempXmlDoc.CreateElement("Platform"); platformEl.InnerText = getCellValue(row.Cells["dataGridViewColPiattaforma"]) ?? "";
                                XmlElement cnnEl = tempXmlDoc.CreateElement("CnnString"); cnnEl.InnerText = getCellValue(row.Cells["dataGridViewColCnnString"]) ?? "";
                                XmlElement groupUserEl = tempXmlDoc.CreateElement("Group"); groupUserEl.InnerText = getCellValue(row.Cells["dataGridViewColGroupUserODBC"]) ?? "";
                                XmlElement notEl = tempXmlDoc.CreateElement("NotUserGroup"); notEl.InnerText = getCellValue(row.Cells["dataGridViewCheckBoxNot"]) ?? "";

                                odbcEl.AppendChild(idEl);
                                odbcEl.AppendChild(dsnEl);
                                odbcEl.AppendChild(driverEl);
                                odbcEl.AppendChild(platformEl);
                                odbcEl.AppendChild(cnnEl);
                                odbcEl.AppendChild(groupUserEl);
                                odbcEl.AppendChild(notEl);

                                settingsEl.AppendChild(odbcEl);
                            }
                            catch (Exception ex) { this.BringToFront(); LogWriter.LogWrite(LogType.Error, " CFG file error on save sections in odbc: " + ex.Message); setStatus("There is a file error on save sections in odbc CFG", Color.DarkRed, labelStatusODBC); }
                        }
                    }
                }
                LogWriter.LogWrite(" odbc prepared for container save");
            }
            catch (Exception ex) { this.BringToFront(); LogWriter.LogWrite(LogType.Error, " CFG file error on save odbc: " + ex.Message); setStatus("There is a file error on save odbc CFG", Color.DarkRed, labelStatusODBC); }
            // ====================================================================
            //end Esportazione ODBC

            // ====================================================================
            //START IMPOSTAZIONI
            // storico log:
            try
            {
                // The scalar settings share one try block. An exception on any control stops the
                // elements after it from being added, while those already appended stay in the
                // node and are saved.
                XmlElement logsHistEl = tempXmlDoc.CreateElement("LogsHistory");
                // Numeric boxes store their decimal Value through ToString, which follows the
                // current culture.
                XmlElement daysEl = tempXmlDoc.CreateElement("Days"); daysEl.InnerText = numericUpDownLogs.Value.ToString();
                logsHistEl.AppendChild(daysEl);
                settingsEl.AppendChild(logsHistEl);

                // default Printer & delay
                XmlElement prtSetEl = tempXmlDoc.CreateElement("PrintSettings");
                // Checkbox states are written by bool.ToString as "True" or "False", capitalised,
                // unlike the lower-case "false" fallbacks in the grids.
                XmlElement enableEl = tempXmlDoc.CreateElement("Enable"); enableEl.InnerText = checkBoxDefPrtEnable.Checked.ToString();
                XmlElement delayEl = tempXmlDoc.CreateElement("Delay"); delayEl.InnerText = numericUpDownPrintDelay.Value.ToString();
                prtSetEl.AppendChild(enableEl);
                prtSetEl.AppendChild(delayEl);
                settingsEl.AppendChild(prtSetEl);

                // DebugLogon
                XmlElement debugLgEl = tempXmlDoc.CreateElement("DebugLogon");
                XmlElement enDl = tempXmlDoc.CreateElement("Enable"); enDl.InnerText = checkBoxDebugLogon.Checked.ToString();
                debugLgEl.AppendChild(enDl);
                settingsEl.AppendChild(debugLgEl);

                //Debug Full Verbose
                XmlElement debugFVverb = tempXmlDoc.CreateElement("DebugFullVerbose");
                XmlElement enDFV = tempXmlDoc.CreateElement("Enable"); enDFV.InnerText = checkBoxDebugFullVerb.Checked.ToString();
                debugFVverb.AppendChild(enDFV);
                settingsEl.AppendChild(debugFVverb);

                // PathStartMenu
                XmlElement pathMenuEl = tempXmlDoc.CreateElement("PathStartMenu");
                // Free-text boxes are trimmed, so leading or trailing spaces typed in them are not
                // saved.
                XmlElement valMenuEl = tempXmlDoc.CreateElement("Value"); valMenuEl.InnerText = pathStartMenuTextBox.Text.Trim();
                pathMenuEl.AppendChild(valMenuEl);
                settingsEl.AppendChild(pathMenuEl);

                // Disconnecting mapped drives on user logon
                XmlElement discEl = tempXmlDoc.CreateElement("DiscMapDrvLogon");
                XmlElement valDiscEl = tempXmlDoc.CreateElement("Enable"); valDiscEl.InnerText = checkBoxMapDriveDisconnect.Checked.ToString();
                discEl.AppendChild(valDiscEl);
                settingsEl.AppendChild(discEl);

                // FirstLogonDetection
                XmlElement fldEl = tempXmlDoc.CreateElement("FirstLogonDetection");
                XmlElement valFldEl = tempXmlDoc.CreateElement("Enable"); valFldEl.InnerText = checkBoxFirstLogon.Checked.ToString();
                fldEl.AppendChild(valFldEl);
                XmlElement msgFldEl = tempXmlDoc.CreateElement("Message"); msgFldEl.InnerText = textBoxFirstLoginMsg.Text.Trim();
                fldEl.AppendChild(msgFldEl);
                settingsEl.AppendChild(fldEl);

                // RunForAdministrator
                XmlElement decorateEl = tempXmlDoc.CreateElement("RunForAdministrators");
                XmlElement valDecEl = tempXmlDoc.CreateElement("Enable"); valDecEl.InnerText = checkBoxRunForAdmin.Checked.ToString();
                decorateEl.AppendChild(valDecEl);
                settingsEl.AppendChild(decorateEl);

                // DaysBeforeExpiration
                XmlElement pwdRemEl = tempXmlDoc.CreateElement("DaysBeforeExpiration");
                // DaysBeforeExpiration stores the warning text first and the day count second,
                // both taken from the password reminder controls.
                XmlElement msgPwdEl = tempXmlDoc.CreateElement("MessageWarning"); msgPwdEl.InnerText = textBoxPwdRem.Text.Trim();
                pwdRemEl.AppendChild(msgPwdEl);
                XmlElement daysPwdEl = tempXmlDoc.CreateElement("DaysWarning"); daysPwdEl.InnerText = numericUpDownPwdRem.Value.ToString();
                pwdRemEl.AppendChild(daysPwdEl);
                settingsEl.AppendChild(pwdRemEl);

                //Theme
                XmlElement themeEl = tempXmlDoc.CreateElement("Theme");
                // The theme is saved as the combobox's displayed text, not as its selected index
                // or value.
                XmlElement valThemEl = tempXmlDoc.CreateElement("Value"); valThemEl.InnerText = comboBoxTheme.Text.Trim();
                themeEl.AppendChild(valThemEl);
                settingsEl.AppendChild(themeEl);

                LogWriter.LogWrite(" settings prepared for container save");
            }
            catch (Exception ex)
            {
                this.BringToFront();
                LogWriter.LogWrite(LogType.Error, " CFG file error on save settings controls: " + ex.Message);
                setStatus("There is a file error on save settigns in file CFG", Color.DarkRed, labelStatusSettings);
            }
            // ====================================================================
            //END IMPOSTAZIONI

            // ====================================================================
            //START CFGPATH

            try
            {
                LogWriter.LogWrite(" settings prepared for container save");
            }
            catch (Exception ex)
            {
                this.BringToFront(); LogWriter.LogWrite(LogType.Error, " CFG file error on save settings controls: " + ex.Message);
                setStatus("There is a file error on save settigns in file CFG", Color.DarkRed, labelStatusSettings);
            }
            //======================================
            //END CFG PATH


            // 4. Parsing del nodo XMLDocument in XElement di LINQ e appendimento al XDocument locale
            XElement newXElement = XElement.Parse(settingsEl.OuterXml);
            // The built XmlElement is turned into an XElement by reparsing its OuterXml string,
            // since the two XML APIs do not share node types. The root is present here, because
            // the document was either loaded from a parsable file or created with one.
            if (xmlDoc.Root != null)
            {
                // Add places the node last, so each save moves this configuration to the end of
                // the file. Example: nodes for ids 1, 2, 3; saving id 1 leaves the order 2, 3, 1.
                xmlDoc.Root.Add(newXElement);
                // Save rewrites the whole file, so the migration removals above also become
                // permanent here, and other configurations' nodes are written back as loaded. A
                // section whose grid block failed is saved with only the rows that succeeded.
                xmlDoc.Save(filePath);
                LogWriter.LogWrite(string.Format("Saving CFG file... Done. Profile ID [{0}] replaced successfully.", currentContainerId));
            }

        }
        catch (Exception ex)
        {
            // Errors are logged and shown to the user, not passed on to the caller. The caller
            // cannot tell from this method whether the save happened.
            LogWriter.LogWrite(LogType.Error, "General error in saveAllXml: " + ex.Message);
            // Raises the form before showing the error so the status label is visible.
            this.BringToFront();
            setStatus("There is a file error on save file CFG", Color.DarkRed, labelErrTab);
        }
    }
}
