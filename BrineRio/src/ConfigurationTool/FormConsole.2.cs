/*
 * Collects the settings of the profile chosen in comboBoxConfiguration into a single <Settings>
 * node and writes it into the XML settings file, leaving other profiles' nodes untouched.
 * saveAllXml reads the file, or starts from an empty <root>, cleans stored values with
 * ConfigText.SanitizeXmlText, and removes legacy Settings nodes and the previous node for this
 * containerId. It then turns every grid row and general-option control into System.Xml elements
 * under one root. That root is reparsed into LINQ to XML, appended and saved over the file, and
 * each section's try blocks keep one failure from stopping the others.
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

#region NAMESPACE ConfigurationTool

namespace ConfigurationTool
{
    public partial class FormConsole : Form
    {
        /// <summary>
        /// Runs the full load, clean, rebuild and save cycle for the current profile and returns
        /// nothing. labelErrTab receives status for printer failures and for errors outside the
        /// sections, while every other section writes to its own tab label. The file changes on
        /// disk only if the final Save runs.
        /// </summary>
        public void saveAllXml(Label labelErrTab)
        {
            LogWriter.LogWrite("Save all settings XML: start");

            // Remains 0 without a usable selection. The profile is then saved, and later replaced,
            // under containerId="0".
            int currentContainerId = 0;

            try
            {
                // 1. Determina il container attualmente selezionato nella combo
                if (comboBoxConfiguration != null && comboBoxConfiguration.DataSource != null && comboBoxConfiguration.SelectedIndex != -1)
                {
                    // The selected index is applied straight to dt.Rows, so the combo must list
                    // items in the same order as the DataTable. If DataSource is some other type,
                    // dt is null and the id stays 0 without the log line in the else branch.
                    System.Data.DataTable dt = comboBoxConfiguration.DataSource as System.Data.DataTable;
                    if (dt != null && comboBoxConfiguration.SelectedIndex < dt.Rows.Count)
                    {
                        DataRow row = dt.Rows[comboBoxConfiguration.SelectedIndex];
                        // RowState is checked before the field because reading a Deleted row
                        // throws. Example: selection index 1 pointing at a row with
                        // ConfigurationId 12 yields <Settings containerId="12">, while a deleted
                        // row or a DBNull value keeps 0.
                        if (row.RowState != DataRowState.Deleted && row["ConfigurationId"] != DBNull.Value)
                        {
                            // A value Convert.ToInt32 cannot handle throws to the outermost catch,
                            // and the file is then left unwritten.
                            currentContainerId = Convert.ToInt32(row["ConfigurationId"]);
                        }
                    }
                }
                else
                {
                    // Only reached when the combo, its DataSource or its selection is missing. The
                    // save then continues with id 0.
                    LogWriter.LogWrite("ComboBox empty or not selected. ContainerId will remain 0.");
                }

                LogWriter.LogWrite($"Target containerId determined for saving settings: {currentContainerId}");

                // The path is built from the form fields configDir and settingsFileName and serves
                // both as the load source and as the Save target.
                string filePath = Path.Combine(configDir, settingsFileName);

                // ==========================================================
                // CARICAMENTO DEL FILE XML ESISTENTE
                // ==========================================================
                XDocument doc;
                // A zero-length file goes to the fresh-document branch because XDocument.Load
                // throws when no root element is present.
                if (File.Exists(filePath) && new FileInfo(filePath).Length > 0)
                {
                    try
                    {
                        // If this load fails, the save stops and the unreadable file is left
                        // as it is, so the other profiles it holds are not overwritten.
                        doc = XDocument.Load(filePath);
                    }
                    catch (Exception ex)
                    {
                        // Se il file è corrotto, non lo sovrascriviamo
                        LogWriter.LogWrite(LogType.Error, "Settings file could not be read, save aborted: " + ex.Message);
                        setStatus("There is a file error on save file CFG", Color.DarkRed, labelErrTab);
                        return;
                    }
                }
                else
                {
                    doc = new XDocument(new XElement("root"));
                }

                // Pulisce i caratteri non validi nei valori già presenti nel file prima di riscriverlo
                int staleCleaned = ConfigText.SanitizeXmlText(doc,
                    detail => LogWriter.LogWrite(LogType.Warning, $"Settings file - sanitized value in {filePath} {detail}"));
                // SanitizeXmlText returns how many stored values it changed, and its lambda logs
                // each detail it reports as a warning. It sees the whole loaded document,
                // including nodes dropped below, and its edits are written only by the final Save.
                if (staleCleaned > 0)
                    LogWriter.LogWrite(LogType.Warning, $"Settings file - {staleCleaned} value(s) already on disk contained invalid characters and were cleaned.");

                // ==========================================================
                // MANUTENZIONE NODI LEGACY
                // Rimuove eventuali nodi Settings senza containerId o con attributo container [DEPRECATED]
                // ==========================================================
                if (doc.Root != null)
                {
                    // Matches every <Settings> child that has a container attribute, regardless of
                    // containerId, or has no containerId at all. A node such as <Settings
                    // container="B" containerId="5"> is therefore dropped too.
                    var x = (from a in doc.Root.Elements("Settings") where a.Attribute("container") != null || a.Attribute("containerId") == null select a).ToList();
                    // The query was materialised by ToList so that removing nodes does not disturb
                    // the enumeration. These removals affect all profiles and are persisted
                    // together with the new node.
                    foreach (var y in x) y.Remove();
                }

                // ==========================================================
                // PULIZIA E PREPARAZIONE AL SALVATAGGIO
                // Rimuove il precedente nodo <Settings> di questo specifico containerId
                // se presente nel file di modifiche (sovrascrivere solo nodo)
                // ==========================================================
                var existingSettingsElement = doc.Root.Elements("Settings")
                    .FirstOrDefault(x => x.Attribute("containerId") != null && int.TryParse(x.Attribute("containerId").Value, out int cId) && cId == currentContainerId);

                // Only the first node whose containerId parses to the target is removed, so a
                // duplicate with the same id would stay next to the new node. Non-integer ids such
                // as "x1" fail TryParse and are never removed here.
                if (existingSettingsElement != null)
                {
                    // After this removal the new node is appended at the end of root, so the saved
                    // profile always moves to the last position in the file.
                    existingSettingsElement.Remove();
                }

                // ==========================================================
                // COSTRUZIONE DEL NUOVO BLOCCO PER IL CONTAINER DESTINATARIO
                // ==========================================================
                XmlDocument configXmlDoc = new XmlDocument();
                // XmlDocument serves only to create the elements of the new block. Its root is
                // converted to an XElement through OuterXml before being added, since XmlElement
                // nodes cannot join an XDocument directly.
                System.Xml.XmlElement root = configXmlDoc.CreateElement("Settings");
                // The id text written here is what the TryParse match reads on the next save, so
                // it must remain an integer string.
                root.SetAttribute("containerId", currentContainerId.ToString());

                // Writes primary MAPPED PRINTERS (Print)
                try
                {
                    // Rows.Count counts the placeholder row when adding rows is allowed, so a grid
                    // showing no data can still pass this test. The IsNewRow check inside the loop
                    // covers that case.
                    if (dataGridViewPrinters.Rows.Count != 0)
                    {
                        foreach (DataGridViewRow row in dataGridViewPrinters.Rows)
                        {
                            // The placeholder row carries no data and is left out, so it never
                            // produces an empty Print element.
                            if (row.IsNewRow) continue;

                            try
                            {
                                System.Xml.XmlElement element1 = configXmlDoc.CreateElement("Print");
                                System.Xml.XmlElement name = configXmlDoc.CreateElement("ID");
                                // The ID is the row's position at save time, so values are
                                // renumbered on each save. Rows A, B and C give 0, 1 and 2, and
                                // deleting B turns C into 1.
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
                                // An unset checkbox gives null, which is stored as "false". Every
                                // grid must have a column named columnEnable, because a missing
                                // column makes the Cells indexer throw and the row is dropped
                                // through the catch.
                                status.InnerText = getCellValue(row.Cells["columnEnable"]) ?? "false";
                                element1.AppendChild(status);

                                // The element is attached only after all its children exist, so a
                                // row that throws partway contributes nothing to the node.
                                root.AppendChild(element1);
                            }
                            catch (Exception ex)
                            {
                                // The row's error is logged and shown on labelErrTab, and the loop
                                // carries on with the following row.
                                LogWriter.LogWrite(LogType.Error, $"Settings error writing row loop: {ex.Message}");
                                setStatus("There is a file error on save sections in file CFG", Color.DarkRed, labelErrTab);
                            }
                        }
                    }
                    // Logged whether or not any printer rows were found.
                    LogWriter.LogWrite(" Printers prepared for container save");
                }
                catch (Exception ex)
                {
                    // Handles failures outside the per-row try, such as enumerating Rows. Print
                    // elements appended earlier remain in root and are saved.
                    LogWriter.LogWrite(LogType.Error, " CFG error on printers node build: " + ex.Message);
                    setStatus("There is a file error on save file CFG", Color.DarkRed, labelErrTab);
                }

                // Writes primary MAPPED DRIVES (Mapp)
                try
                {
                    // Each mapping row becomes a Mapp element with ID, NotUserGroup, Group,
                    // Letter, Name, Path and Enable, in that order.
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
                                // getCellValue is evaluated twice, and a null result gives an
                                // empty Name. The outcome matches the ?? fallback used elsewhere
                                // when both calls return the same value.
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
                                // The window is brought forward before the error is shown on
                                // labelStatusMapping, the Mapping tab's label, not on labelErrTab.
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

                // Writes primary DRIVE SETTINGS (DrvSet)
                try
                {
                    // Drive-settings rows are stored as DrvSettings elements: ID, NotUserGroup,
                    // Group, Letter, Visible, Access, then Enable.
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
                                // Unlike Enable, Visible and Access default to an empty string
                                // when the cell yields null, so an unset value is saved empty.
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

                // Writes primary DRIVE SUBSTITUTE (Substitute)
                try
                {
                    // Substitute rows hold Letter and Path after the group fields, and Enable
                    // closes each element.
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
                                // When the path cell has no value, this check writes an empty
                                // Path.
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

                // Writes primary REGISTRY (Registry)
                try
                {
                    // Registry rows write RunOnce and then File after Group. The cells are found
                    // by column Name, so renaming a column in the designer requires the matching
                    // change here.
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
                                // RunOnce is stored as "false" when its cell yields null.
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

                // Writes primary SCRIPTS (Script)
                try
                {
                    // Script rows put RunAsAdmin ahead of RunOnce, and each falls back to "false"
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
                                // RunAsAdmin is read from columnScriptRunAsAdmin, and a null value
                                // gives "false".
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

                // Writes primary FILE ASSOCIATIONS (Filetype)
                try
                {
                    // Creation order and append order differ here. The saved children are ID,
                    // NotUserGroup, Group, RunOnce, Extension, Application, Executable, Command,
                    // Enable.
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
                                // RunOnce comes from ColumnRunOnceFTA, whose name does not share
                                // the ColumnFiletype prefix of the other columns in this grid.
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

                // Writes group FILES (Files)
                try
                {
                    // Files rows have no group filter: each element holds only ID, Enable and
                    // File.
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

                                // File is appended after Enable, so Enable is not the last child
                                // in this section.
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

                // Writes primary ODBC (ODBC)
                try
                {
                    // ODBC elements list DSN, Driver, Platform and CnnString, then Group and
                    // NotUserGroup, then Enable.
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
                                // NotUserGroup defaults to an empty string here and follows Group,
                                // the reverse of its position in the other sections.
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

                // Writes generic SETTINGS (Settings)
                try
                {
                    // ==========================================================
                    // 3. IMPOSTAZIONI GENERALI (SETTINGS)
                    // ==========================================================
                    XmlElement logHist = configXmlDoc.CreateElement("LogsHistory");
                    // The decimal Value is formatted with the current culture. Whole numbers such
                    // as 14 give "14", while fractional values would use the culture's separator.
                    XmlElement logDays = configXmlDoc.CreateElement("Days");
                    logDays.InnerText = numericUpDownLogs.Value.ToString();
                    logHist.AppendChild(logDays);
                    root.AppendChild(logHist);

                    XmlElement prtSet = configXmlDoc.CreateElement("PrintSettings");
                    XmlElement prtEn = configXmlDoc.CreateElement("Enable");
                    // bool.ToString writes "True" or "False", capitalised, whereas grid rows
                    // default to lowercase "false". bool.Parse accepts either form.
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
                    // Text typed into the start-menu path box goes through ConfigText.Sanitize,
                    // the same cleaning applied to stored values. Grid cells and the theme do not
                    // pass through it here.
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
                    // Both free-text messages are sanitized. DaysBeforeExpiration holds the
                    // warning text first and the day count from numericUpDownPwdRem second.
                    pwdMsg.InnerText = ConfigText.Sanitize(textBoxPwdRem.Text);
                    pwdWarn.AppendChild(pwdMsg);
                    XmlElement pwdDays = configXmlDoc.CreateElement("DaysWarning");
                    pwdDays.InnerText = numericUpDownPwdRem.Value.ToString();
                    pwdWarn.AppendChild(pwdDays);
                    root.AppendChild(pwdWarn);

                    XmlElement theme = configXmlDoc.CreateElement("Theme");
                    XmlElement themeVal = configXmlDoc.CreateElement("Value");
                    // The theme text is trimmed only, and an empty combo saves an empty Value.
                    themeVal.InnerText = comboBoxTheme.Text.Trim();
                    theme.AppendChild(themeVal);
                    root.AppendChild(theme);

                    // RegistryDefaults: una voce per riga, con l'Id preso dal Tag della riga e lo stato Enable
                    XmlElement regDefaults = configXmlDoc.CreateElement("RegistryDefaults");
                    // No per-row catch exists here. One failing row, for example inside
                    // IsRegDefaultRowEnabled, ends the whole generic block and leaves regDefaults
                    // unattached.
                    foreach (DataGridViewRow row in dataGridViewRegDefaults.Rows)
                    {
                        if (row.IsNewRow) continue;
                        // Only rows whose Tag is a non-empty string are kept. A Tag of another
                        // type, such as an int, makes the as-cast return null and the row is
                        // skipped.
                        string entryId = row.Tag as string;
                        if (string.IsNullOrEmpty(entryId)) continue;
                        XmlElement regEl = configXmlDoc.CreateElement("Reg");
                        XmlElement idEl = configXmlDoc.CreateElement("Id");
                        idEl.InnerText = entryId;
                        regEl.AppendChild(idEl);
                        XmlElement enEl = configXmlDoc.CreateElement("Enable");
                        // The enable state is taken from IsRegDefaultRowEnabled rather than from a
                        // cell, and is written as "True" or "False".
                        enEl.InnerText = IsRegDefaultRowEnabled(row).ToString();
                        regEl.AppendChild(enEl);
                        regDefaults.AppendChild(regEl);
                    }
                    // Attached even when no row qualified, producing an empty RegistryDefaults
                    // element.
                    root.AppendChild(regDefaults);

                    LogWriter.LogWrite(" settings prepared for container save");
                }
                catch (Exception ex)
                {
                    this.BringToFront();
                    // Settings after the failing control are not written, but the node is still
                    // saved with everything appended before it.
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

                // Convert to XElement the node to type in the file
                XElement targetNode = XElement.Parse(root.OuterXml);

                // ==========================================================
                // SAVE THE FILE (Sovrascrittura Sicura del Nodo Singolo)
                // ==========================================================
                if (doc.Root != null)
                {
                    // root.OuterXml was reparsed into an XElement just above, and a parse failure
                    // goes to the outermost catch with the file left as it was. The node is then
                    // added as the last child of root.
                    doc.Root.Add(targetNode);
                    // This single Save rewrites the file with the sanitized values, the legacy
                    // removals and the new node together. A locked or unwritable file is reported
                    // in the log and on labelErrTab.
                    doc.Save(filePath);
                    LogWriter.LogWrite($"Saving CFG file... Done. Profile ID [{currentContainerId}] replaced successfully.");
                }
            }
            catch (Exception ex)
            {
                // Handles anything the section blocks did not catch, such as a failed id
                // conversion or a failed Save. It writes to the log and sets labelErrTab.
                LogWriter.LogWrite(LogType.Error, "General error in saveAllXml: " + ex.Message);
                setStatus("There is a file error on save file CFG", Color.DarkRed, labelErrTab);
            }
        }
    }
}
#endregion
