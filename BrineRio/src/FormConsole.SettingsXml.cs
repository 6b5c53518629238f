/*
 * Writes the settings of the profile selected in comboBoxConfiguration as one <Settings> node in
 * the XML settings file, and leaves the nodes of other profiles in place. saveAllXml loads the
 * file, or starts a fresh <root>, and runs ConfigText.SanitizeXmlText over the values already
 * stored. It then drops legacy Settings nodes and this profile's previous node, and walks every
 * grid and the general-option controls to build a System.Xml element. That element is reparsed
 * into LINQ to XML, appended to the root, and the whole document is saved over the file. Each
 * section has its own try blocks, so a failing row or section is logged and flagged on its tab's
 * status label while the rest is still written.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Data;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Linq;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using System.Drawing;
using System.Text.RegularExpressions;

#region saveAllXml

    public partial class FormConsole : Form
    {
        /// <summary>
        /// Rebuilds and saves the node for the current profile in one pass; nothing is returned.
        /// labelErrTab is the status target for the printers section and for a failure outside the
        /// sections, and every other section reports to its own tab label. The
        /// file on disk changes only if the final Save is reached.
        /// </summary>
        public void saveAllXml(Label labelErrTab)
        {
            LogWriter.LogWrite("Save all settings XML: start");

            // Stays 0 when no usable selection exists. The node is then written, and on the next
            // save replaced, as containerId="0" rather than skipped.
            int currentContainerId = 0;

            try
            {
                // Determine the container currently selected in the combo box
                if (comboBoxConfiguration != null && comboBoxConfiguration.DataSource != null && comboBoxConfiguration.SelectedIndex != -1)
                {
                    // SelectedIndex is used directly as an index into the bound DataTable's rows,
                    // so the combo's item order must match dt.Rows order. A DataSource that is not
                    // a DataTable makes dt null, leaves the id at 0 and skips the log line in the
                    // else branch.
                    System.Data.DataTable dt = comboBoxConfiguration.DataSource as System.Data.DataTable;
                    if (dt != null && comboBoxConfiguration.SelectedIndex < dt.Rows.Count)
                    {
                        DataRow row = dt.Rows[comboBoxConfiguration.SelectedIndex];
                        // RowState is tested first because reading a field of a Deleted row
                        // throws. A deleted row or a DBNull ConfigurationId leaves the id at 0.
                        // Example: SelectedIndex 2 whose row holds ConfigurationId 7 gives
                        // currentContainerId 7 and a node <Settings containerId="7">.
                        if (row.RowState != DataRowState.Deleted && row["ConfigurationId"] != DBNull.Value)
                        {
                            // A ConfigurationId that Convert.ToInt32 cannot convert throws to the
                            // outermost catch, so nothing is written for that save.
                            currentContainerId = Convert.ToInt32(row["ConfigurationId"]);
                        }
                    }
                }
                else
                {
                    // Only reached when the combo, its DataSource or its selection is missing. The
                    // save still goes ahead under id 0.
                    LogWriter.LogWrite("ComboBox empty or not selected. ContainerId will remain 0.");
                }

                LogWriter.LogWrite($"Target containerId determined for saving settings: {currentContainerId}");

                // configDir and settingsFileName are form fields. The same path is used for the
                // load and for the final Save, so the file is rewritten in place.
                string filePath = Path.Combine(configDir, settingsFileName);

                // ==========================================================
                // LOAD EXISTING XML FILE
                // ==========================================================
                XDocument doc;
                // The Length test sends a zero-length file to the fresh-document branch, because
                // XDocument.Load throws on a file with no root element.
                if (File.Exists(filePath) && new FileInfo(filePath).Length > 0)
                {
                    try
                    {
                        // If parsing fails, the catch replaces the document with an empty <root>.
                        // After the Save below, the file then holds only the node built in this
                        // call, and nodes of other profiles from the unreadable file are not
                        // carried over.
                        doc = XDocument.Parse(File.ReadAllText(filePath));
                    }
                    catch
                    {
                        // If the file is corrupted, recreate it
                        doc = new XDocument(new XElement("root"));
                    }
                }
                else
                {
                    doc = new XDocument(new XElement("root"));
                }

                // Clean invalid characters from values already stored in the file before it is rewritten
                int staleCleaned = ConfigText.SanitizeXmlText(doc,
                    detail => LogWriter.LogWrite(LogType.Warning, $"Settings file - sanitized value in {filePath} {detail}"));
                // staleCleaned is the count SanitizeXmlText returns for stored values it changed,
                // and its lambda logs each reported detail as a warning. It covers the whole
                // loaded document, including nodes removed just below, and its edits reach disk
                // only through the final Save.
                if (staleCleaned > 0)
                    LogWriter.LogWrite(LogType.Warning, $"Settings file - {staleCleaned} value(s) already on disk contained invalid characters and were cleaned.");

                // ==========================================================
                // MAINTENANCE OF LEGACY NODES
                // Remove Settings nodes with no containerId, or with a container attribute [DEPRECATED]
                // ==========================================================
                if (doc.Root != null)
                {
                    // Matches direct <Settings> children that either carry a container attribute,
                    // whatever else they hold, or lack containerId entirely. For example,
                    // <Settings container="A" containerId="3"> is removed as well. ToList collects
                    // the matches first, because removing elements while the lazy Elements query
                    // is still being enumerated would disturb the iteration.
                    var x = (from a in doc.Root.Elements("Settings")
                             where a.Attribute("container") != null || a.Attribute("containerId") == null
                             select a).ToList();
                    // These removals apply to every profile's nodes, not only the current one, and
                    // are persisted by the same Save.
                    foreach (var y in x) y.Remove();
                }

                // ==========================================================
                // CLEANING AND PREPARATION FOR SAVING
                // Remove the previous <Settings> node for this specific containerId
                // if it already exists in the changes file (overwrite the node only)
                // ==========================================================
                var existingSettingsElement = doc.Root.Elements("Settings")
                    .FirstOrDefault(x => x.Attribute("containerId") != null && int.TryParse(x.Attribute("containerId").Value, out int cId) && cId == currentContainerId);

                // FirstOrDefault finds only the first <Settings> whose containerId parses to the
                // target, so a second node with the same id would remain beside the new one. A
                // containerId such as "abc" fails int.TryParse, never matches and is kept.
                if (existingSettingsElement != null)
                {
                    // Because the old node is removed and the new one appended at the end, a
                    // profile's node moves to the last position in root after each save, and node
                    // order follows save order.
                    existingSettingsElement.Remove();
                }

                // ==========================================================
                // BUILD THE NEW BLOCK FOR THE TARGET CONTAINER
                // ==========================================================
                XmlDocument configXmlDoc = new XmlDocument();
                // The block is built with XmlDocument elements, which cannot be added to an
                // XDocument directly, and is converted later through its OuterXml. configXmlDoc
                // acts only as the element factory and is never saved itself.
                System.Xml.XmlElement root = configXmlDoc.CreateElement("Settings");
                // This attribute value is what the TryParse lookup above reads on the next save,
                // so it has to stay a plain integer string.
                root.SetAttribute("containerId", currentContainerId.ToString());

                // Write primary MAPPED PRINTERS (Print)
                try
                {
                    // When the grid lets users add rows, Rows.Count includes the blank placeholder
                    // row. This test alone therefore does not prove that data rows exist, and the
                    // IsNewRow skip below handles that case.
                    if (dataGridViewPrinters.Rows.Count != 0)
                    {
                        foreach (DataGridViewRow row in dataGridViewPrinters.Rows)
                        {
                            // Skips the placeholder row, which holds no data and would otherwise
                            // be saved as an empty printer entry.
                            if (row.IsNewRow) continue;

                            try
                            {
                                System.Xml.XmlElement element1 = configXmlDoc.CreateElement("Print");
                                System.Xml.XmlElement name = configXmlDoc.CreateElement("ID");
                                // ID is the row's current position in the grid, not a stored key,
                                // so IDs are renumbered on every save. Three data rows plus the
                                // placeholder give 0, 1, 2, and sorting or deleting rows changes
                                // them.
                                name.InnerText = row.Index.ToString();

                                XmlElement param = configXmlDoc.CreateElement("NotUserGroup");
                                param.InnerText = getCellValue(row.Cells["ColumnPrtNot"]);
                                XmlElement action = configXmlDoc.CreateElement("Group");
                                action.InnerText = getCellValue(row.Cells["ColumnPrtGroup"]) ?? "";
                                XmlElement action2 = configXmlDoc.CreateElement("PrintName");
                                action2.InnerText = getCellValue(row.Cells["ColumnPrtPrinter"]) ?? "";
                                element1.AppendChild(name);
                                element1.AppendChild(param);
                                element1.AppendChild(action);
                                element1.AppendChild(action2);

                                XmlElement status = configXmlDoc.CreateElement("Enable");
                                // A null from getCellValue becomes "false", so a row whose
                                // checkbox was never set is saved as disabled. Each grid is looked
                                // up by the column name columnEnable, and a grid without that
                                // column makes the Cells indexer throw, which drops the row
                                // through the catch below.
                                status.InnerText = getCellValue(row.Cells["columnEnable"]) ?? "false";
                                element1.AppendChild(status);

                                // The row element is attached to root only after all its children
                                // are built, so a row that throws midway adds nothing to the node.
                                root.AppendChild(element1);
                            }
                            catch (Exception ex)
                            {
                                // A failing row is logged and reported on labelErrTab, then the
                                // loop continues with the next row. The rest of the save is not
                                // interrupted.
                                LogWriter.LogWrite(LogType.Error, $"Settings error writing row loop: {ex.Message}");
                                setStatus("There is a file error on save sections in file CFG", Color.DarkRed, labelErrTab);
                            }
                        }
                    }
                    // Logged even when no printer rows exist, because it follows the Rows.Count
                    // test rather than sitting inside it.
                    LogWriter.LogWrite(" Printers prepared for container save");
                }
                catch (Exception ex)
                {
                    // Reached for failures outside a single row, such as enumerating Rows. Printer
                    // elements appended before the failure stay in root and are saved.
                    LogWriter.LogWrite(LogType.Error, " CFG error on printers node build: " + ex.Message);
                    setStatus("There is a file error on save file CFG", Color.DarkRed, labelErrTab);
                }

                // Write primary MAPPED DRIVES (Mapp)
                try
                {
                    // Mapping rows produce Mapp elements whose children are ID, NotUserGroup,
                    // Group, Letter, Name, Path and Enable, in that order.
                    if (dataGridViewMapping.Rows.Count != 0)
                    {
                        foreach (DataGridViewRow row in dataGridViewMapping.Rows)
                        {
                            if (row.IsNewRow) continue;

                            try
                            {
                                System.Xml.XmlElement element1 = configXmlDoc.CreateElement("Mapp");
                                System.Xml.XmlElement name = configXmlDoc.CreateElement("ID");
                                name.InnerText = row.Index.ToString();

                                XmlElement param = configXmlDoc.CreateElement("NotUserGroup");
                                param.InnerText = getCellValue(row.Cells["ColumnMapNot"]);
                                XmlElement action = configXmlDoc.CreateElement("Group");
                                action.InnerText = getCellValue(row.Cells["ColumnMapGroup"]) ?? "";

                                XmlElement action2 = configXmlDoc.CreateElement("Letter");
                                action2.InnerText = getCellValue(row.Cells["ColumnMapLetter"]) ?? "";
                                XmlElement action3 = configXmlDoc.CreateElement("Name");
                                // The null check calls getCellValue twice, and an empty result
                                // becomes an empty Name. This gives the same value as the ?? form
                                // used on the other fields as long as both calls return the same
                                // result.
                                action3.InnerText = getCellValue(row.Cells["ColumnMapName"]) != null ? getCellValue(row.Cells["ColumnMapName"]) : "";
                                XmlElement action4 = configXmlDoc.CreateElement("Path");
                                action4.InnerText = getCellValue(row.Cells["ColumnMapPath"]) != null ? getCellValue(row.Cells["ColumnMapPath"]) : "";
                                element1.AppendChild(name);
                                element1.AppendChild(param);
                                element1.AppendChild(action);

                                element1.AppendChild(action2);
                                element1.AppendChild(action3);
                                element1.AppendChild(action4);

                                XmlElement status = configXmlDoc.CreateElement("Enable");
                                status.InnerText = getCellValue(row.Cells["columnEnable"]) ?? "false";
                                element1.AppendChild(status);

                                root.AppendChild(element1);
                            }
                            catch (Exception ex)
                            {
                                // BringToFront raises the console window before the failure
                                // appears on labelStatusMapping, the Mapping tab's own label,
                                // rather than on labelErrTab.
                                this.BringToFront();
                                LogWriter.LogWrite(LogType.Error, " CFG file error on save sections in file (Mapp loop): " + ex.Message);
                                setStatus("There is a file error on save sections in file CFG", Color.DarkRed, labelStatusMapping);
                            }
                        }
                    }
                    LogWriter.LogWrite(" Mapping prepared for container save");
                }
                catch (Exception ex)
                {
                    this.BringToFront();
                    LogWriter.LogWrite(LogType.Error, " CFG file error on save file (Mapp outer): " + ex.Message);
                    setStatus("There is a file error on save file CFG", Color.DarkRed, labelStatusMapping);
                }

                // Write primary DRIVE SETTINGS (DrvSet)
                try
                {
                    // Drive-settings rows are written as DrvSettings elements: ID, NotUserGroup
                    // and Group, followed by Letter, Visible, Access and Enable.
                    if (dataGridViewDrvSet.Rows.Count != 0)
                    {
                        foreach (DataGridViewRow row in dataGridViewDrvSet.Rows)
                        {
                            if (row.IsNewRow) continue;

                            try
                            {
                                System.Xml.XmlElement element1 = configXmlDoc.CreateElement("DrvSettings");
                                System.Xml.XmlElement name = configXmlDoc.CreateElement("ID");
                                name.InnerText = row.Index.ToString();

                                XmlElement param = configXmlDoc.CreateElement("NotUserGroup");
                                param.InnerText = getCellValue(row.Cells["ColumnDrvSetNot"]);
                                XmlElement action = configXmlDoc.CreateElement("Group");
                                action.InnerText = getCellValue(row.Cells["ColumnDrvSetGroup"]) ?? "";

                                XmlElement action2 = configXmlDoc.CreateElement("Letter");
                                action2.InnerText = getCellValue(row.Cells["ColumnDrvSetLetter"]) ?? "";
                                XmlElement action3 = configXmlDoc.CreateElement("Visible");
                                // Visible and Access fall back to an empty string, not "false",
                                // when getCellValue yields null, so an unset cell is stored as an
                                // empty value rather than a boolean.
                                action3.InnerText = getCellValue(row.Cells["columnDrvSetVisible"]) ?? "";
                                XmlElement action4 = configXmlDoc.CreateElement("Access");
                                action4.InnerText = getCellValue(row.Cells["ColumnDrvSetAccess"]) ?? "";
                                element1.AppendChild(name);
                                element1.AppendChild(param);
                                element1.AppendChild(action);

                                element1.AppendChild(action2);
                                element1.AppendChild(action3);
                                element1.AppendChild(action4);

                                XmlElement status = configXmlDoc.CreateElement("Enable");
                                status.InnerText = getCellValue(row.Cells["columnEnable"]) ?? "false";
                                element1.AppendChild(status);

                                root.AppendChild(element1);
                            }
                            catch (Exception ex)
                            {
                                this.BringToFront();
                                LogWriter.LogWrite(LogType.Error, " CFG file error on save sections in file (DrvSet loop): " + ex.Message);
                                setStatus("There is a file error on save sections in file CFG", Color.DarkRed, labelStatusDrvSet);
                            }
                        }
                    }
                    LogWriter.LogWrite(" drive settings prepared for container save");
                }
                catch (Exception ex)
                {
                    this.BringToFront();
                    LogWriter.LogWrite(LogType.Error, " CFG file error on save file (DrvSet outer): " + ex.Message);
                    setStatus("There is a file error on save file CFG", Color.DarkRed, labelStatusDrvSet);
                }

                // Write primary DRIVE SUBSTITUTE (Substitute)
                try
                {
                    // Substitute rows hold only Letter and Path after the group fields, with
                    // Enable appended last like the other sections.
                    if (dataGridViewDrvSubst.Rows.Count != 0)
                    {
                        foreach (DataGridViewRow row in dataGridViewDrvSubst.Rows)
                        {
                            if (row.IsNewRow) continue;

                            try
                            {
                                System.Xml.XmlElement element1 = configXmlDoc.CreateElement("Substitute");
                                System.Xml.XmlElement name = configXmlDoc.CreateElement("ID");
                                name.InnerText = row.Index.ToString();

                                XmlElement param = configXmlDoc.CreateElement("NotUserGroup");
                                param.InnerText = getCellValue(row.Cells["ColumnDrvSubstNot"]);
                                XmlElement action = configXmlDoc.CreateElement("Group");
                                action.InnerText = getCellValue(row.Cells["ColumnDrvSubstGroup"]) ?? "";

                                XmlElement action2 = configXmlDoc.CreateElement("Letter");
                                action2.InnerText = getCellValue(row.Cells["ColumnDrvSubstLetter"]) ?? "";
                                XmlElement action3 = configXmlDoc.CreateElement("Path");
                                // As with Mapp, the two-call null check leaves Path empty when the
                                // cell has no value.
                                action3.InnerText = getCellValue(row.Cells["ColumnDrvSubstPath"]) != null ? getCellValue(row.Cells["ColumnDrvSubstPath"]) : "";
                                element1.AppendChild(name);
                                element1.AppendChild(param);
                                element1.AppendChild(action);

                                element1.AppendChild(action2);
                                element1.AppendChild(action3);

                                XmlElement status = configXmlDoc.CreateElement("Enable");
                                status.InnerText = getCellValue(row.Cells["columnEnable"]) ?? "false";
                                element1.AppendChild(status);

                                root.AppendChild(element1);
                            }
                            catch (Exception ex)
                            {
                                this.BringToFront();
                                LogWriter.LogWrite(LogType.Error, " CFG file error on save sections in file (Substitute loop): " + ex.Message);
                                setStatus("There is a file error on save sections in file CFG", Color.DarkRed, labelStatusDrvSubst);
                            }
                        }
                    }
                    LogWriter.LogWrite(" drive substitute prepared for container save");
                }
                catch (Exception ex)
                {
                    this.BringToFront();
                    LogWriter.LogWrite(LogType.Error, " CFG file error on save file (Substitute outer): " + ex.Message);
                    setStatus("There is a file error on save file CFG", Color.DarkRed, labelStatusDrvSubst);
                }

                // Write primary REGISTRY (Registry)
                try
                {
                    // Registry rows add RunOnce after Group, and File after that. Cell lookups use
                    // each column's Name as set in the designer, so a renamed column needs the
                    // same change here.
                    if (dataGridViewReg.Rows.Count != 0)
                    {
                        foreach (DataGridViewRow row in dataGridViewReg.Rows)
                        {
                            if (row.IsNewRow) continue;

                            try
                            {
                                System.Xml.XmlElement element1 = configXmlDoc.CreateElement("Registry");
                                System.Xml.XmlElement name = configXmlDoc.CreateElement("ID");
                                name.InnerText = row.Index.ToString();

                                XmlElement param = configXmlDoc.CreateElement("NotUserGroup");
                                param.InnerText = getCellValue(row.Cells["ColumnRegNot"]);
                                XmlElement action = configXmlDoc.CreateElement("Group");
                                action.InnerText = getCellValue(row.Cells["columnRegGroup"]) ?? "";
                                XmlElement action1 = configXmlDoc.CreateElement("RunOnce");
                                // RunOnce defaults to "false", like Enable, when its cell yields
                                // null.
                                action1.InnerText = getCellValue(row.Cells["columnRegOnce"]) ?? "false";
                                XmlElement action2 = configXmlDoc.CreateElement("File");
                                action2.InnerText = getCellValue(row.Cells["columnRegFile"]) ?? "";
                                element1.AppendChild(name);
                                element1.AppendChild(param);
                                element1.AppendChild(action);
                                element1.AppendChild(action1);
                                element1.AppendChild(action2);

                                XmlElement status = configXmlDoc.CreateElement("Enable");
                                status.InnerText = getCellValue(row.Cells["columnEnable"]) ?? "false";
                                element1.AppendChild(status);

                                root.AppendChild(element1);
                            }
                            catch (Exception ex)
                            {
                                this.BringToFront();
                                LogWriter.LogWrite(LogType.Error, " CFG file error on save sections in file (Registry loop): " + ex.Message);
                                setStatus("There is a file error on save sections in file CFG", Color.DarkRed, labelStatusReg);
                            }
                        }
                    }
                    LogWriter.LogWrite(" registry prepared for container save");
                }
                catch (Exception ex)
                {
                    this.BringToFront();
                    LogWriter.LogWrite(LogType.Error, " CFG file error on save file (Registry outer): " + ex.Message);
                    setStatus("There is a file error on save file CFG", Color.DarkRed, labelStatusReg);
                }

                // Write primary SCRIPTS (Script)
                try
                {
                    // Script rows place RunAsAdmin before RunOnce, and both fall back to "false"
                    // when unset.
                    if (dataGridViewScript.Rows.Count != 0)
                    {
                        foreach (DataGridViewRow row in dataGridViewScript.Rows)
                        {
                            if (row.IsNewRow) continue;

                            try
                            {
                                System.Xml.XmlElement element1 = configXmlDoc.CreateElement("Script");
                                System.Xml.XmlElement name = configXmlDoc.CreateElement("ID");
                                name.InnerText = row.Index.ToString();

                                XmlElement param = configXmlDoc.CreateElement("NotUserGroup");
                                param.InnerText = getCellValue(row.Cells["columnScriptNot"]);
                                XmlElement action = configXmlDoc.CreateElement("Group");
                                action.InnerText = getCellValue(row.Cells["columnScriptGroup"]) ?? "";
                                XmlElement action0 = configXmlDoc.CreateElement("RunAsAdmin");
                                action0.InnerText = getCellValue(row.Cells["columnScriptRunAsAdmin"]) ?? "false";
                                XmlElement action1 = configXmlDoc.CreateElement("RunOnce");
                                action1.InnerText = getCellValue(row.Cells["columnScriptOnce"]) ?? "false";
                                XmlElement action2 = configXmlDoc.CreateElement("File");
                                action2.InnerText = getCellValue(row.Cells["columnScriptFile"]) ?? "";
                                element1.AppendChild(name);
                                element1.AppendChild(param);
                                element1.AppendChild(action);
                                element1.AppendChild(action0);
                                element1.AppendChild(action1);
                                element1.AppendChild(action2);

                                XmlElement status = configXmlDoc.CreateElement("Enable");
                                status.InnerText = getCellValue(row.Cells["columnEnable"]) ?? "false";
                                element1.AppendChild(status);

                                root.AppendChild(element1);
                            }
                            catch (Exception ex)
                            {
                                this.BringToFront();
                                LogWriter.LogWrite(LogType.Error, " CFG file error on save sections in file (Script loop): " + ex.Message);
                                setStatus("There is a file error on save sections in file CFG", Color.DarkRed, labelStatusScript);
                            }
                        }
                    }
                    LogWriter.LogWrite(" scripts prepared for container save");
                }
                catch (Exception ex)
                {
                    this.BringToFront();
                    LogWriter.LogWrite(LogType.Error, " CFG file error on save file (Script outer): " + ex.Message);
                    setStatus("There is a file error on save file CFG", Color.DarkRed, labelStatusScript);
                }

                // Write primary FILE ASSOCIATIONS (Filetype)
                try
                {
                    // Children are appended in a different order from the one they are created in.
                    // The result is ID, NotUserGroup, Group, RunOnce, Extension, Application,
                    // Executable, Command, Enable.
                    if (dataGridViewFiletype.Rows.Count != 0)
                    {
                        foreach (DataGridViewRow row in dataGridViewFiletype.Rows)
                        {
                            if (row.IsNewRow) continue;

                            try
                            {
                                System.Xml.XmlElement element1 = configXmlDoc.CreateElement("Filetype");
                                System.Xml.XmlElement name = configXmlDoc.CreateElement("ID");
                                name.InnerText = row.Index.ToString();

                                XmlElement param = configXmlDoc.CreateElement("NotUserGroup");
                                param.InnerText = getCellValue(row.Cells["ColumnFiletypeNot"]);
                                XmlElement action = configXmlDoc.CreateElement("Group");
                                action.InnerText = getCellValue(row.Cells["ColumnFiletypeGroup"]) ?? "";

                                XmlElement action2 = configXmlDoc.CreateElement("Extension");
                                action2.InnerText = getCellValue(row.Cells["ColumnFiletypeExtension"]) ?? "";
                                XmlElement action3 = configXmlDoc.CreateElement("Application");
                                action3.InnerText = getCellValue(row.Cells["ColumnFiletypeApplication"]) ?? "";
                                XmlElement action4 = configXmlDoc.CreateElement("RunOnce");
                                // RunOnce here is read from ColumnRunOnceFTA. That name does not
                                // follow the ColumnFiletype prefix of this grid's other columns.
                                action4.InnerText = getCellValue(row.Cells["ColumnRunOnceFTA"]) ?? "false";
                                XmlElement action5 = configXmlDoc.CreateElement("Executable");
                                action5.InnerText = getCellValue(row.Cells["ColumnFiletypeExecutable"]) != null ? getCellValue(row.Cells["ColumnFiletypeExecutable"]) : "";
                                XmlElement action6 = configXmlDoc.CreateElement("Command");
                                action6.InnerText = getCellValue(row.Cells["ColumnFiletypeCommand"]) != null ? getCellValue(row.Cells["ColumnFiletypeCommand"]) : "";
                                element1.AppendChild(name);
                                element1.AppendChild(param);
                                element1.AppendChild(action);
                                element1.AppendChild(action4);

                                element1.AppendChild(action2);
                                element1.AppendChild(action3);
                                element1.AppendChild(action5);
                                element1.AppendChild(action6);

                                XmlElement status = configXmlDoc.CreateElement("Enable");
                                status.InnerText = getCellValue(row.Cells["columnEnable"]) ?? "false";
                                element1.AppendChild(status);

                                root.AppendChild(element1);
                            }
                            catch (Exception ex)
                            {
                                this.BringToFront();
                                LogWriter.LogWrite(LogType.Error, " CFG file error on save sections in file (Filetype loop): " + ex.Message);
                                setStatus("There is a file error on save sections in file CFG", Color.DarkRed, labelStatusFiletype);
                            }
                        }
                    }
                    LogWriter.LogWrite(" file types prepared for container save");
                }
                catch (Exception ex)
                {
                    this.BringToFront();
                    LogWriter.LogWrite(LogType.Error, " CFG file error on save file (Filetype outer): " + ex.Message);
                    setStatus("There is a file error on save file CFG", Color.DarkRed, labelStatusFiletype);
                }

                // Write group FILES (Files)
                try
                {
                    // Files rows carry no group filter fields, only ID, Enable and File.
                    if (dataGridViewFiles.Rows.Count != 0)
                    {
                        foreach (DataGridViewRow row in dataGridViewFiles.Rows)
                        {
                            if (row.IsNewRow) continue;

                            try
                            {
                                System.Xml.XmlElement element1 = configXmlDoc.CreateElement("Files");
                                System.Xml.XmlElement name = configXmlDoc.CreateElement("ID");
                                name.InnerText = row.Index.ToString();

                                XmlElement action2 = configXmlDoc.CreateElement("File");
                                action2.InnerText = getCellValue(row.Cells["columnRegFilesFilename"]) ?? "";
                                element1.AppendChild(name);

                                XmlElement status = configXmlDoc.CreateElement("Enable");
                                status.InnerText = getCellValue(row.Cells["columnEnable"]) ?? "false";
                                element1.AppendChild(status);

                                // File is appended after Enable, so in this section Enable is not
                                // the last child.
                                element1.AppendChild(action2);

                                root.AppendChild(element1);
                            }
                            catch (Exception ex)
                            {
                                this.BringToFront();
                                LogWriter.LogWrite(LogType.Error, " CFG file error on save sections in file (Files loop): " + ex.Message);
                                setStatus("There is a file error on save sections in file CFG", Color.DarkRed, labelStatusFiles);
                            }
                        }
                    }
                    LogWriter.LogWrite(" files prepared for container save");
                }
                catch (Exception ex)
                {
                    this.BringToFront();
                    LogWriter.LogWrite(LogType.Error, " CFG file error on save file (Files outer): " + ex.Message);
                    setStatus("There is a file error on save file CFG", Color.DarkRed, labelStatusFiles);
                }

                // Write primary ODBC (ODBC)
                try
                {
                    // ODBC rows write the data-source fields DSN, Driver, Platform and CnnString
                    // first, then Group and NotUserGroup, then Enable.
                    if (dataGridViewODBC.Rows.Count != 0)
                    {
                        foreach (DataGridViewRow row in dataGridViewODBC.Rows)
                        {
                            if (row.IsNewRow) continue;

                            try
                            {
                                System.Xml.XmlElement element1 = configXmlDoc.CreateElement("ODBC");
                                System.Xml.XmlElement name = configXmlDoc.CreateElement("ID");
                                name.InnerText = row.Index.ToString();

                                XmlElement param = configXmlDoc.CreateElement("DSN");
                                param.InnerText = getCellValue(row.Cells["dataGridViewColDSN"]) ?? "";
                                XmlElement name2 = configXmlDoc.CreateElement("Driver");
                                name2.InnerText = getCellValue(row.Cells["dataGridViewColDriver"]) ?? "";
                                XmlElement name3 = configXmlDoc.CreateElement("Platform");
                                name3.InnerText = getCellValue(row.Cells["dataGridViewColPiattaforma"]) ?? "";
                                XmlElement name4 = configXmlDoc.CreateElement("CnnString");
                                name4.InnerText = getCellValue(row.Cells["dataGridViewColCnnString"]) ?? "";
                                XmlElement name5 = configXmlDoc.CreateElement("Group");
                                name5.InnerText = getCellValue(row.Cells["dataGridViewColGroupUserODBC"]) ?? "";
                                XmlElement name6 = configXmlDoc.CreateElement("NotUserGroup");
                                // NotUserGroup falls back to an empty string here and comes after
                                // Group, the reverse of the order in the other sections.
                                name6.InnerText = getCellValue(row.Cells["dataGridViewCheckBoxNot"]) ?? "";
                                element1.AppendChild(name);
                                element1.AppendChild(param);
                                element1.AppendChild(name2);
                                element1.AppendChild(name3);
                                element1.AppendChild(name4);
                                element1.AppendChild(name5);
                                element1.AppendChild(name6);

                                XmlElement status = configXmlDoc.CreateElement("Enable");
                                status.InnerText = getCellValue(row.Cells["columnEnable"]) ?? "false";
                                element1.AppendChild(status);

                                root.AppendChild(element1);
                            }
                            catch (Exception ex)
                            {
                                this.BringToFront();
                                LogWriter.LogWrite(LogType.Error, " CFG file error on save sections in odbc: " + ex.Message);
                                setStatus("There is a file error on save sections in odbc CFG", Color.DarkRed, labelStatusODBC);
                            }
                        }
                    }
                    LogWriter.LogWrite(" odbc prepared for container save");
                }
                catch (Exception ex)
                {
                    this.BringToFront();
                    LogWriter.LogWrite(LogType.Error, " CFG file error on save odbc: " + ex.Message);
                    setStatus("There is a file error on save odbc CFG", Color.DarkRed, labelStatusODBC);
                }

                // Write generic SETTINGS (Settings)
                try
                {
                    // ==========================================================
                    // 3. GENERIC SETTINGS
                    // ==========================================================
                    XmlElement logHist = configXmlDoc.CreateElement("LogsHistory");
                    // Value is a decimal formatted with the current culture. A whole number such
                    // as 30 gives "30", but a control with decimal places would write the
                    // culture's decimal separator.
                    XmlElement logDays = configXmlDoc.CreateElement("Days");
                    logDays.InnerText = numericUpDownLogs.Value.ToString();
                    logHist.AppendChild(logDays);
                    root.AppendChild(logHist);

                    XmlElement prtSet = configXmlDoc.CreateElement("PrintSettings");
                    XmlElement prtEn = configXmlDoc.CreateElement("Enable");
                    // Checked.ToString() writes "True" or "False" with a capital letter, while
                    // grid rows default to lowercase "false". bool.Parse accepts both forms.
                    prtEn.InnerText = checkBoxDefPrtEnable.Checked.ToString();
                    XmlElement prtDel = configXmlDoc.CreateElement("Delay");
                    prtDel.InnerText = numericUpDownPrintDelay.Value.ToString();
                    prtSet.AppendChild(prtEn);
                    prtSet.AppendChild(prtDel);
                    root.AppendChild(prtSet);

                    XmlElement dbgLogon = configXmlDoc.CreateElement("DebugLogon");
                    XmlElement dbgLogonEn = configXmlDoc.CreateElement("Enable");
                    dbgLogonEn.InnerText = checkBoxDebugLogon.Checked.ToString();
                    dbgLogon.AppendChild(dbgLogonEn);
                    root.AppendChild(dbgLogon);

                    XmlElement dbgFull = configXmlDoc.CreateElement("DebugFullVerbose");
                    XmlElement dbgFullEn = configXmlDoc.CreateElement("Enable");
                    dbgFullEn.InnerText = checkBoxDebugFullVerb.Checked.ToString();
                    dbgFull.AppendChild(dbgFullEn);
                    root.AppendChild(dbgFull);

                    XmlElement pathStart = configXmlDoc.CreateElement("PathStartMenu");
                    XmlElement pathVal = configXmlDoc.CreateElement("Value");
                    // The free-text boxes go through ConfigText.Sanitize before being stored,
                    // which is the same cleaning applied to values already on disk. Grid cells and
                    // the theme name are not passed through it here.
                    pathVal.InnerText = ConfigText.Sanitize(pathStartMenuTextBox.Text);
                    pathStart.AppendChild(pathVal);
                    root.AppendChild(pathStart);

                    XmlElement discDrv = configXmlDoc.CreateElement("DiscMapDrvLogon");
                    XmlElement discDrvEn = configXmlDoc.CreateElement("Enable");
                    discDrvEn.InnerText = checkBoxMapDriveDisconnect.Checked.ToString();
                    discDrv.AppendChild(discDrvEn);
                    root.AppendChild(discDrv);

                    XmlElement firstLog = configXmlDoc.CreateElement("FirstLogonDetection");
                    XmlElement firstEn = configXmlDoc.CreateElement("Enable");
                    firstEn.InnerText = checkBoxFirstLogon.Checked.ToString();
                    XmlElement firstMsg = configXmlDoc.CreateElement("Message");
                    // The first-logon message is sanitized in the same way, so characters that
                    // Sanitize removes never reach the node.
                    firstMsg.InnerText = ConfigText.Sanitize(textBoxFirstLoginMsg.Text);
                    firstLog.AppendChild(firstEn);
                    firstLog.AppendChild(firstMsg);
                    root.AppendChild(firstLog);

                    XmlElement runAdmin = configXmlDoc.CreateElement("RunForAdministrators");
                    XmlElement runAdminEn = configXmlDoc.CreateElement("Enable");
                    runAdminEn.InnerText = checkBoxRunForAdmin.Checked.ToString();
                    runAdmin.AppendChild(runAdminEn);
                    root.AppendChild(runAdmin);

                    XmlElement pwdWarn = configXmlDoc.CreateElement("DaysBeforeExpiration");
                    XmlElement pwdMsg = configXmlDoc.CreateElement("MessageWarning");
                    // The node DaysBeforeExpiration holds MessageWarning first and then
                    // DaysWarning, the numeric value from numericUpDownPwdRem.
                    pwdMsg.InnerText = ConfigText.Sanitize(textBoxPwdRem.Text);
                    pwdWarn.AppendChild(pwdMsg);
                    XmlElement pwdDays = configXmlDoc.CreateElement("DaysWarning");
                    pwdDays.InnerText = numericUpDownPwdRem.Value.ToString();
                    pwdWarn.AppendChild(pwdDays);
                    root.AppendChild(pwdWarn);

                    XmlElement theme = configXmlDoc.CreateElement("Theme");
                    XmlElement themeVal = configXmlDoc.CreateElement("Value");
                    // The theme name is trimmed but not sanitized, and an empty combo writes an
                    // empty Value.
                    themeVal.InnerText = comboBoxTheme.Text.Trim();
                    theme.AppendChild(themeVal);
                    root.AppendChild(theme);

                    // RegistryDefaults: one entry per row, with the entry Id taken from the row Tag
                    // and the Enable state of the row.
                    XmlElement regDefaults = configXmlDoc.CreateElement("RegistryDefaults");
                    // This loop has no per-row catch. A throw in any row, for example from
                    // IsRegDefaultRowEnabled, ends the generic-settings block, so regDefaults is
                    // never attached while the elements appended before it stay.
                    foreach (DataGridViewRow row in dataGridViewRegDefaults.Rows)
                    {
                        if (row.IsNewRow) continue;
                        // Rows whose Tag is not a non-empty string are skipped, so only rows
                        // tagged with an entry Id are saved. For example, a Tag holding the int 42
                        // makes entryId null and drops the row.
                        string entryId = row.Tag as string;
                        if (string.IsNullOrEmpty(entryId)) continue;
                        XmlElement regEl = configXmlDoc.CreateElement("Reg");
                        XmlElement idEl = configXmlDoc.CreateElement("Id");
                        idEl.InnerText = entryId;
                        regEl.AppendChild(idEl);
                        XmlElement enEl = configXmlDoc.CreateElement("Enable");
                        // The state comes from IsRegDefaultRowEnabled, not from a cell, and its
                        // bool is written as "True" or "False".
                        enEl.InnerText = IsRegDefaultRowEnabled(row).ToString();
                        regEl.AppendChild(enEl);
                        regDefaults.AppendChild(regEl);
                    }
                    // Appended even when no row qualifies, which leaves an empty RegistryDefaults
                    // element in the node.
                    root.AppendChild(regDefaults);

                    LogWriter.LogWrite(" settings prepared for container save");
                }
                catch (Exception ex)
                {
                    this.BringToFront();
                    // A failure in any generic setting leaves the settings after it unwritten, and
                    // the node is still saved with whatever was appended up to that point.
                    LogWriter.LogWrite(LogType.Error, " CFG file error on save settings controls: " + ex.Message);
                    setStatus("There is a file error on save settigns in file CFG", Color.DarkRed, labelStatusSettings);
                }

                try
                {
                    LogWriter.LogWrite(" settings prepared for container save");
                }
                catch (Exception ex)
                {
                    this.BringToFront();
                    LogWriter.LogWrite(LogType.Error, " CFG file error on save settings controls: " + ex.Message);
                    setStatus("There is a file error on save settigns in file CFG", Color.DarkRed, labelStatusSettings);
                }

                // Convert the target container node to an XElement to inject into the file
                XElement targetNode = XElement.Parse(root.OuterXml);

                // ==========================================================
                // SAVE THE FILE (Safe overwrite of the single node)
                // ==========================================================
                if (doc.Root != null)
                {
                    // root.OuterXml is reparsed into an XElement just above, and if that text
                    // fails to parse, the outermost catch logs it and the file keeps its previous
                    // content. The node is added as the last child of root.
                    doc.Root.Add(targetNode);
                    // Save rewrites the whole file, including the sanitizing and legacy removals
                    // done earlier, so all those changes are persisted only when this line runs. A
                    // failure here, such as a locked file, is logged and shown by the outer catch.
                    doc.Save(filePath);
                    LogWriter.LogWrite($"Saving CFG file... Done. Profile ID [{currentContainerId}] replaced successfully.");
                }
            }
            catch (Exception ex)
            {
                // Catches everything not handled per section, such as a failed conversion of
                // ConfigurationId or a failed Save. It writes to the log and sets labelErrTab.
                LogWriter.LogWrite(LogType.Error, "General error in saveAllXml: " + ex.Message);
                setStatus("There is a file error on save file CFG", Color.DarkRed, labelErrTab);
            }
        }
    }

#endregion
