/*
 * Implements the console form's configuration tasks: removing file rows, importing applications
 * from a menu file, taking the startup lock, creating config folders, and driving the editable
 * Filetype grid. Removing a file row logs whether its physical file is still referenced, by
 * counting matching entries in the settings XML. Menu import parses "Applications" elements into
 * importFolderAppList, shows them in an import dialog and adds the chosen ones as tree nodes with
 * icons from imageList. The startup lock runs on a worker task that the caller waits on for up to
 * 15 seconds; any failure closes the console. The Filetype grid's application combo lists are
 * rebuilt from the registry on edit, row and tab events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;

public partial class FormConsole
{
    /// <summary>
    /// Removes every checked row from dataGridViewFiles and, for each one, logs whether its
    /// physical file under configDir\Files is still used by another configuration in the settings
    /// XML. The physical-file branch only writes log entries. An error in one row's file check is
    /// logged and the loop goes on. An error outside that check ends the whole loop, and rows
    /// already removed stay removed.
    /// </summary>
    private void buttonDeleteFiles_Click(object sender, EventArgs e)
    {
        try
        {
            string settingsFilePath = Path.Combine(configDir, settingsFileName);
            XmlDocument configSettings = new XmlDocument();

            // Loading a zero-length file would throw, so a missing or empty settings file is
            // skipped. The document then has no DocumentElement and every usage count stays 0.
            if (File.Exists(settingsFilePath) && new FileInfo(settingsFilePath).Length > 0)
            {
                configSettings.Load(settingsFilePath);
            }

            // Walks from the last row to the first so that RemoveAt does not shift the indices of
            // rows not yet visited.
            for (int i = dataGridViewFiles.Rows.Count - 1; i >= 0; i--)
            {
                DataGridViewRow row = dataGridViewFiles.Rows[i];
                // The new-row placeholder at the bottom of the grid holds no file and must not be
                // removed.
                if (row.IsNewRow) continue;

                DataGridViewCheckBoxCell chk = row.Cells["dgvCheckBox"] as DataGridViewCheckBoxCell;
                // A check box that was never touched has a null Value, which the null test guards
                // against before the value is unboxed as bool.
                if (chk != null && chk.Value != null && (bool)chk.Value)
                {
                    // Read before the row is removed, since the row's cells are the only source of
                    // the name.
                    string fileToDelete = getCellValue(row.Cells["columnRegFilesFilename"]);

                    LogWriter.LogWrite("Configuration file removal request: " + fileToDelete);

                    // 1. Remove from the DataGridView UI
                    dataGridViewFiles.Rows.RemoveAt(i);

                    // 2. Check whether the physical file is still in use
                    if (!string.IsNullOrEmpty(fileToDelete))
                    {
                        try
                        {
                            int fileUsageCount = 0;

                            // Check against all configurations in the settings file
                            if (configSettings.DocumentElement != null)
                            {
                                // XPath 1.0 string literals have no escape character, so the
                                // delimiter is picked to avoid the name's own quote. For example,
                                // O'Brien.txt becomes "O'Brien.txt", while report.txt becomes
                                // 'report.txt'.
                                string fileLiteral = fileToDelete.Contains("'") ? "\"" + fileToDelete + "\"" : "'" + fileToDelete + "'";
                                // Selects each Files element at any depth that has a File child
                                // whose text equals the name. The count is therefore the number of
                                // configurations that reference the file, including the one being
                                // removed.
                                XmlNodeList usageNodes = configSettings.DocumentElement.SelectNodes($".//Files[File={fileLiteral}]");
                                if (usageNodes != null)
                                {
                                    fileUsageCount = usageNodes.Count;
                                }
                            }


                            // Schedule deletion only if at most 1 configuration uses the file
                            // (which is the one we are currently deleting)
                            if (fileUsageCount <= 1)
                            {
                                FileInfo fileObj = new FileInfo(Path.Combine(configDir + "\\Files\\", fileToDelete));
                                if (fileObj.Exists)
                                {
                                    LogWriter.LogWrite($"FilesDelete: PHYSICAL FILE SCHEDULED FOR DELETION because it is not used by other configurations: {fileObj.Name}");
                                }
                            }
                            else
                            {
                                // One is subtracted because one of the matches is the
                                // configuration being removed.
                                LogWriter.LogWrite($"FilesDelete: Physical file KEPT on disk. It is referenced in {fileUsageCount - 1} other configurations. File: {fileToDelete}");
                            }
                        }
                        catch (Exception exFile)
                        {
                            LogWriter.LogWrite(LogType.Error, $"FilesDelete: file delete error for: {fileToDelete} : {exFile.ToString()}");
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            LogWriter.LogWrite(LogType.Error, " Remove row error: " + ex.ToString());
        }
    }


    /// <summary>
    /// Saves everything and reports progress on the Files tab's status label.
    /// </summary>
    private void buttonSaveFiles_Click(object sender, EventArgs e)
    {
        ExecuteSaveAll(labelStatusFiles);
    }

    /// <summary>
    /// Backs up the current menu file, then lets the user choose a .cfg menu file and import some
    /// of its applications into the document tree. Errors from the backup are caught by the outer
    /// handler, which only logs them. Errors while reading or importing the file are logged and
    /// also shown to the user.
    /// </summary>
    private void buttonImportMenuCfg_Click(object sender, EventArgs e)
    {
        try
        {
           
                backupMenuFile();



            // The using statement covers the try block below, so the dialog is disposed whether
            // the import finishes or throws.
            using (OpenFileDialog dlg = new OpenFileDialog()
            {
                FileName = "Select menu file",
                Filter = "File (*.cfg)|*.cfg",
                Title = "Open menu file",
                Multiselect = false
            })

            try
            {
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    // Started fresh because reloadFolderAppListByXML appends to this list rather
                    // than replacing it.
                    importFolderAppList = new List<AppModel>();
                    XDocument xdoc = XDocument.Load(dlg.FileName);

                    // Every "Applications" element at any depth below the root is treated as one
                    // application entry.
                    IEnumerable<XElement> xml = xdoc.Root.Descendants("Applications");

                    reloadFolderAppListByXML(xml);

                    // A static list on the import form, reset here before the dialog is created.
                    FormImportMenuFolder.importFolderAppListChecked = new List<AppModel>();

                    using (var dlgImport = new FormImportMenuFolder(importFolderAppList, LogWriter, wl, currentCfg.theme))
                    {
                  

                        LogWriter.LogWrite("Apps found: " + importFolderAppList.Count.ToString());

                        DialogResult dlgImportProcess = dlgImport.ShowDialog();

                        // Only an OK result imports anything. ReturnName holds the applications
                        // the user kept.
                        if (dlgImport.DialogResult == DialogResult.OK)
                        {
                            List<AppModel> res = dlgImport.ReturnName;
                            MessageBox.Show("Applications imported: " + res.Count.ToString(), "Import");

                            foreach (AppModel currentApp in res)
                            {

                                // Each icon is stored under the key "APP_" plus the app ID, and
                                // the node's image index is looked up by that key.
                                imageList.Images.Add("APP_" + (currentApp.appID).ToString(), currentApp.Img);
                                int currentImgIndex=imageList.Images.IndexOfKey("APP_" + (currentApp.appID).ToString());
                                // The application name serves as both the node key and its text,
                                // and the same index is used for the normal and the selected
                                // image.
                                TreeNode trNd = docNode.Nodes.Add(currentApp.Name,currentApp.Name, currentApp,currentImgIndex, currentImgIndex);
                                LogWriter.LogWrite("ImageIndex ---> " + trNd.ImageIndex.ToString());

                            }
                            // Marks the console as changed after a successful import.
                            setModifiedConsole();
                        }
                    }

                }

            }
            catch (Exception ex)
            {
                LogWriter.LogWrite(LogType.Error,  "Error on reading menu file: " + ex.ToString());
                MessageBox.Show("Menu import failed: " + ex.Message, "Import", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        catch (Exception er)
        {
            LogWriter.LogWrite(LogType.Error, "Error on import menu.cfg: " + er.Message);
        }
    }

    /// <summary>
    /// Runs the startup lock sequence on a worker task and blocks the caller for up to 15 seconds.
    /// In order, the task checks the lock file, reads the server IP and port, checks the
    /// replication service, syncs files, checks the lock again and then locks on the server and
    /// locally. Each failing step logs and closes the console, then returns, so later steps run
    /// only if every earlier one succeeded.
    /// </summary>
    private void readWriteLockFile()
    {
        LogWriter.LogWrite("Start execution of readWriteLockFile with 15s timeout...");

        // The token is not passed to Task.Run. It is checked only right before the lock step, so a
        // timeout stops the sequence only if it fires before that point.
        var cts = new System.Threading.CancellationTokenSource();
        var readLockTask = Task.Run(() =>
        {
            try
            {

                // The local IP is the identity written to and compared against the lock file.
                string myIp = TCPSync.GetLocalIPAddress().Trim();
                checkConsoleIsAlreadyOpened(myIp); // check if console is running
                // checkConsoleIsAlreadyOpened sets this flag and has already started closing the
                // form, so the task only needs to stop.
                if (lockedByOtherAgent) return;

                try
                {
                    string serverFilePath = configDir + @"\" + serverFileName;
                    // serverIp and serverPortInt are shared fields that startloopSend reads next.
                    // A missing file or a non-numeric port throws, and the handler below closes
                    // the console.
                    serverIp = File.ReadAllText(serverFilePath).Trim();

                    string serverPortFilePath = configDir + @"\" + portFileName;
                    serverPortInt = int.Parse(File.ReadAllText(serverPortFilePath));
                }
                catch (Exception ex)
                {
                    LogWriter.LogWrite(LogType.Error, "Reading server info error: " + ex.Message);
                    InviaAChiudiConsoleDallesterno();
                    return;
                }

                try
                {
                    ProfilerServicesSetup norviToService = new ProfilerServicesSetup(installDir);
                    // Any status text other than exactly "Running" is treated as the service being
                    // down.
                    string statusReplication = norviToService.CheckServiceREPLICATION();
                    if (statusReplication != "Running")
                    {
                        LogWriter.LogWrite(LogType.Error, "TCP Service is not running: " + statusReplication);
                        InviaAChiudiConsoleDallesterno();
                        return;
                    }


                }
                catch (Exception ex)
                {
                    LogWriter.LogWrite(LogType.Error, "TCP Service read exception: " + ex.Message);
                    InviaAChiudiConsoleDallesterno();
                    return;
                }


                bool resyncOK = false;
                resyncOK = startloopSend();
                if (!resyncOK)
                {
                    // This code runs on a worker thread with no owner window, so the box is shown
                    // on the default desktop. Closing the form is then marshalled to the UI thread
                    // with BeginInvoke.
                    MessageBox.Show("Local VDI session not synced. Please try again later.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                    BeginInvoke(new Action(() =>
                    {
                        this.BringToFront();
                        chiudiConsole();
                    }));

                    return;

                }
                // The sync can take long enough for another agent to take the lock in the
                // meantime, so ownership is checked again before locking.
                checkConsoleIsAlreadyOpened(myIp); // recheck because in the meantime too long time is passed...
                if (lockedByOtherAgent) return;


                // An empty server file leaves serverIp empty, which is treated as an invalid
                // server.
                if (serverIp.Trim() != "")
                {
                    if (cts.IsCancellationRequested) return;
                    bool lockFile = lockFileAndServer(myIp, serverIp); // start lock file on server and local and get it result
                    if (lockFile)
                    {
                        LogWriter.LogWrite("Locking file... completed");
                    }
                    else
                    {
                        LogWriter.LogWrite(LogType.Error, "CANNOT LOCK FILE");
                        MessageBox.Show("Connection error, retry later!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                        InviaAChiudiConsoleDallesterno();
                        return;
                    }
                }
                else
                {
                    LogWriter.LogWrite(LogType.Error, "INVALID SERVER!");
                    InviaAChiudiConsoleDallesterno();
                    return;
                }



            }
            catch (Exception ex)
            {
                LogWriter.LogWrite(LogType.Error, "Lock file read/write error: " + ex.Message);
                InviaAChiudiConsoleDallesterno();
            }

        });

        // Wait max 15 seconds
        bool isComplete = readLockTask.Wait(15000);

        if (!isComplete)
        {
            // Setting the token only affects the one check before the lock step.
            cts.Cancel();
            LogWriter.LogWrite(LogType.Error, "TIMEOUT: Operations took longer than 15 seconds. Closing.");
            MessageBox.Show("Connection error, retry later!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
            chiudiConsole();
            return;
        }
    }

    /// <summary>
    /// Set to true by checkConsoleIsAlreadyOpened on the worker task and read by that task after
    /// each check. It is volatile so the write is visible to any thread that reads it.
    /// </summary>
    private volatile bool lockedByOtherAgent;

    /// <summary>
    /// Reads the lock file in configDir. A missing or empty file means nobody holds the lock. A
    /// file holding this machine's IP is treated as a stale lock left by this machine and only
    /// logged, so startup continues. Any other content is treated as another agent's IP, which is
    /// reported before the console closes. Errors are only logged, and the flag stays unchanged.
    /// </summary>
    private void checkConsoleIsAlreadyOpened(string machineMyIp)
    {
        try
        {
            string filePath = configDir + @"\" + lockFileName;
            if (File.Exists(filePath))
            {
                string strTxt = File.ReadAllText(filePath).Trim();
                if (strTxt != "")
                {
                    if (strTxt == machineMyIp)
                    {
                        LogWriter.LogWrite(LogType.Warning, "Locked by me: " + strTxt + ". File locked by this machine (crash for example)");
                    }
                    else
                    {
                        LogWriter.LogWrite(LogType.Warning, "Locked by agent: " + strTxt);
                        MessageBox.Show("Console is opened by agent: " + strTxt, "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                        // The flag lets readWriteLockFile stop after this returns; the close runs
                        // on the UI thread.
                        lockedByOtherAgent = true;
                        // Called from the worker task in readWriteLockFile, so the close is
                        // marshalled to the UI thread when needed.
                        if (InvokeRequired) BeginInvoke(new Action(() => chiudiConsole()));
                        else chiudiConsole();
                    }
                }
            }
        }
        catch (Exception ex) { LogWriter.LogWrite(LogType.Error, ex.Message); }
    }


    /// <summary>
    /// Pulls the files and folders in listSYNCFileOnSPLASH and listSYNCDirsOnSPLASH from the server
    /// into configDir. It needs serverIp and serverPortInt to be filled in first, as
    /// readWriteLockFile does. It returns the client's result, or false if anything throws.
    /// </summary>
    public bool startloopSend()
    {
        try
        {

            LogWriter.LogWrite("SYNC RECEIVE...");
            TcpSyncSend tcpClient = new TcpSyncSend(configDir, LogWriter, serverPortInt, serverIp,0);
            bool res = tcpClient.startSyncFileOrDirForConsole(configDir, serverPortInt, serverIp, true, listSYNCFileOnSPLASH, listSYNCDirsOnSPLASH);
            return res;

        }
        catch (Exception ex)
        {
            LogWriter.LogWrite("SYNC RECEIVE EXCEPTION: " + ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Ensures the Script, Registry and Icons folders exist under configDir, in that order. Each
    /// folder is checked again after creation, and the next one is attempted only if the previous
    /// one exists. The first folder still missing is reported once with a message box, and any
    /// later folders are skipped.
    /// </summary>
    private void checkConfigVars()
    {
        string scriptDir = configDir + @"\Script";
        bool exist = Directory.Exists(scriptDir);
        if (!exist)
        {
            Directory.CreateDirectory(scriptDir);
        }
        exist = Directory.Exists(scriptDir);
        if (!exist)
        {
            MessageBox.Show("Check config permission to create 'Script' directory.");
        }
        else
        {
            string regDir = configDir + @"\Registry";
            exist = Directory.Exists(regDir);
            if (!exist)
            {
                Directory.CreateDirectory(regDir);
            }
            exist = Directory.Exists(regDir);
            if (!exist)
            {
                MessageBox.Show("Check config permission to create 'Registry' directory.");
            }
            else
            {
                string iconDir = configDir + @"\Icons";
                exist = Directory.Exists(iconDir);
                if (!exist)
                {
                    Directory.CreateDirectory(iconDir);
                }
                exist = Directory.Exists(iconDir);
                if (!exist)
                {
                    MessageBox.Show("Check config permission to create 'Icons' directory.");
                }
            }

        }


    }

    /// <summary>
    /// Makes each listed column unsortable and sets its header alignment: "Not" and button columns
    /// to the left, flag columns such as Visible, Access, Enable, Once and RunAsAdmin to the
    /// centre. A column name that is not in its grid returns null and throws. The remaining
    /// settings are then skipped and the error is logged.
    /// </summary>
    private void setAlignHeaderCheckBoxColumnsCenter()
    {
        try
        {

            dataGridViewPrinters.Columns["ColumnPrtNot"].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleLeft;
            dataGridViewPrinters.Columns["ColumnPrtNot"].SortMode = DataGridViewColumnSortMode.NotSortable;
            dataGridViewODBC.Columns["dataGridViewCheckBoxNot"].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleLeft;
            dataGridViewODBC.Columns["dataGridViewCheckBoxNot"].SortMode = DataGridViewColumnSortMode.NotSortable;

            dataGridViewMapping.Columns["ColumnMapNot"].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleLeft;
            dataGridViewMapping.Columns["ColumnMapNot"].SortMode = DataGridViewColumnSortMode.NotSortable;
            dataGridViewDrvSet.Columns["ColumnDrvSetNot"].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleLeft;
            dataGridViewDrvSet.Columns["ColumnDrvSetNot"].SortMode = DataGridViewColumnSortMode.NotSortable;

            dataGridViewDrvSet.Columns["columnDrvSetVisible"].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            dataGridViewDrvSet.Columns["columnDrvSetVisible"].SortMode = DataGridViewColumnSortMode.NotSortable;
            dataGridViewDrvSet.Columns["columnDrvSetAccess"].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            dataGridViewDrvSet.Columns["columnDrvSetAccess"].SortMode = DataGridViewColumnSortMode.NotSortable;

            dataGridViewDrvSubst.Columns["ColumnDrvSubstNot"].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleLeft;
            dataGridViewDrvSubst.Columns["ColumnDrvSubstNot"].SortMode = DataGridViewColumnSortMode.NotSortable;
            dataGridViewReg.Columns["ColumnRegNot"].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleLeft;
            dataGridViewReg.Columns["ColumnRegNot"].SortMode = DataGridViewColumnSortMode.NotSortable;

            dataGridViewReg.Columns["columnRegEnable"].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            dataGridViewReg.Columns["columnRegEnable"].SortMode = DataGridViewColumnSortMode.NotSortable;
            dataGridViewReg.Columns["columnRegOnce"].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            dataGridViewReg.Columns["columnRegOnce"].SortMode = DataGridViewColumnSortMode.NotSortable;

            dataGridViewScript.Columns["ColumnScriptNot"].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleLeft;
            dataGridViewScript.Columns["ColumnScriptNot"].SortMode = DataGridViewColumnSortMode.NotSortable;

            dataGridViewScript.Columns["columnScriptRunAsAdmin"].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            dataGridViewScript.Columns["columnScriptRunAsAdmin"].SortMode = DataGridViewColumnSortMode.NotSortable;

            dataGridViewScript.Columns["columnScriptEnable"].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            dataGridViewScript.Columns["columnScriptEnable"].SortMode = DataGridViewColumnSortMode.NotSortable;
            dataGridViewScript.Columns["columnScriptOnce"].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            dataGridViewScript.Columns["columnScriptOnce"].SortMode = DataGridViewColumnSortMode.NotSortable;
            dataGridViewFiletype.Columns["ColumnFiletypeNot"].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleLeft;
            dataGridViewFiletype.Columns["ColumnFiletypeNot"].SortMode = DataGridViewColumnSortMode.NotSortable;

            dataGridViewPrinters.Columns["ColumnPrtBtn"].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleLeft;
            dataGridViewPrinters.Columns["ColumnPrtBtn"].SortMode = DataGridViewColumnSortMode.NotSortable;
            dataGridViewODBC.Columns["ODBCSelect"].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleLeft;
            dataGridViewODBC.Columns["ODBCSelect"].SortMode = DataGridViewColumnSortMode.NotSortable;

            dataGridViewDrvSet.Columns["columnDrvSetBtn"].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleLeft;
            dataGridViewDrvSet.Columns["columnDrvSetBtn"].SortMode = DataGridViewColumnSortMode.NotSortable;
            dataGridViewDrvSubst.Columns["columnDrvSubstBtn"].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleLeft;
            dataGridViewDrvSubst.Columns["columnDrvSubstBtn"].SortMode = DataGridViewColumnSortMode.NotSortable;
            dataGridViewReg.Columns["columnRegBtn"].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleLeft;
            dataGridViewReg.Columns["columnRegBtn"].SortMode = DataGridViewColumnSortMode.NotSortable;
            dataGridViewScript.Columns["columnScriptBtn"].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleLeft;
            dataGridViewScript.Columns["columnScriptBtn"].SortMode = DataGridViewColumnSortMode.NotSortable;
            dataGridViewFiletype.Columns["ColumnFiletypeBtn"].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleLeft;
            dataGridViewFiletype.Columns["ColumnFiletypeBtn"].SortMode = DataGridViewColumnSortMode.NotSortable;
        }
        catch (Exception ex)
        {
            LogWriter.LogWrite(LogType.Error, "Error on set header align: " + ex.Message);
        }
    }

    private void setVisibleOfTabPages()
    {
        try
        {
            // Hides the Files tab by removing it from the tab control and makes the Files grid's
            // second column read-only.
            tabConsole.TabPages.Remove(tabFiles);
            dataGridViewFiles.Columns[1].ReadOnly = true;
        }
        catch (Exception ex)
        {
            LogWriter.LogWrite(LogType.Error, "Error on setVisibleOfTabPages: " + ex.Message);
        }
    }
    private void checkBoxDebugFullVerb_CheckedChanged(object sender, EventArgs e)
    {
        // Turning on full verbose debug also turns on logon debug. Unchecking it leaves logon
        // debug as it is.
        if (checkBoxDebugFullVerb.Checked)
        {
            if (!checkBoxDebugLogon.Checked)
            {
                checkBoxDebugLogon.Checked = true;
            }
        }
    }
    private void buttonSaveSettings_Click(object sender, EventArgs e)
    {
        ExecuteSaveAll(labelStatusSettings);
    }
    private void FormConsole_HelpButtonClicked(object sender, System.ComponentModel.CancelEventArgs e)
    {
        // Cancelling stops the form from entering its built-in help-cursor mode and opens the help
        // page instead.
        e.Cancel = true;
        Help.ShowHelp(this, "https://help.example/");
    }

    /// <summary>
    /// Turns each "Applications" element into an AppModel and appends it to importFolderAppList,
    /// adding its icon to imageList under "APP_" plus the ID. Each child element is read in its own
    /// try. A missing element makes Element return null, which throws on .Value. That error is
    /// logged and the default above is kept, so one bad field does not drop the whole entry.
    /// </summary>
    private void reloadFolderAppListByXML(IEnumerable<XElement> eMenu)
    {
        foreach (XElement content in eMenu)
        {
            LogWriter.LogWrite("START ICON");

            // Variables with default values
            string menuPath = null;
            int appID = 0;
            string appName = "Application name";
            bool appEnable = false;
            bool dskShortcut = false;
            bool dskShortcutOnce = false;
            string appDesc = "Description";
            string appCmdLine = "Command line";
            string appWorkDir = "Working directory";
            string appParametes = "Command line parameters";
            Image appIcon = defaultIcon;
            // The default permission is the Domain Users group of the domain returned by
            // GetCurrentDomainCONSOLE.
            string appPermission = $"{GetCurrentDomainCONSOLE()}\\Domain Users";
            bool appNotPermission = false;

            try { menuPath = content.Element("MenuPath").Value; }
            catch (Exception ex) { LogWriter.LogWrite(LogType.Error, "ReadXML: menuPath: " + ex.ToString()); }

            try { appID = ToInt(content.Element("ID").Value); }
            catch (Exception ex) { LogWriter.LogWrite(LogType.Error, "ReadXML: appID: " + ex.ToString()); }

            try { appName = content.Element("Name").Value; }
            catch (Exception ex) { LogWriter.LogWrite(LogType.Error, "ReadXML: name: " + ex.ToString()); }

            try { appEnable = ToBoolean(content.Element("Enable").Value); }
            catch (Exception ex) { LogWriter.LogWrite(LogType.Error, "ReadXML: enable: " + ex.ToString()); }

            try { dskShortcut = ToBoolean(content.Element("DskShortcut").Value); }
            catch (Exception ex) { LogWriter.LogWrite(LogType.Error, "ReadXML: dskShortcut: " + ex.ToString()); }

            try { dskShortcutOnce = ToBoolean(content.Element("DskShortcutOnce").Value); }
            catch (Exception ex) { LogWriter.LogWrite(LogType.Error, "ReadXML: dskShortcutOnce: " + ex.ToString()); }

            try { appDesc = content.Element("Description").Value; }
            catch (Exception ex) { LogWriter.LogWrite(LogType.Error, "ReadXML: desc: " + ex.ToString()); }

            try { appCmdLine = content.Element("CommandLine").Value; }
            catch (Exception ex) { LogWriter.LogWrite(LogType.Error, "ReadXML: cmd: " + ex.ToString()); }

            try { appWorkDir = content.Element("WorkingDir").Value; }
            catch (Exception ex) { LogWriter.LogWrite(LogType.Error, "ReadXML: wrkdir: " + ex.ToString()); }

            try { appParametes = content.Element("Parameters").Value; }
            catch (Exception ex) { LogWriter.LogWrite(LogType.Error, "ReadXML: param: " + ex.ToString()); }

            try { appIcon = StringToImage(content.Element("Icon").Value); }
            catch (Exception ex) { LogWriter.LogWrite(LogType.Error, "ReadXML: icon: " + ex.ToString()); }

            try { appPermission = content.Element("Permission").Value; }
            catch (Exception ex) { LogWriter.LogWrite(LogType.Error, "ReadXML: permission: " + ex.ToString()); }

            try { appNotPermission = ToBoolean(content.Element("NotPermission").Value); }
            catch (Exception ex) { LogWriter.LogWrite(LogType.Error, "ReadXML: notpermission: " + ex.ToString()); }


            AppModel ret = new AppModel(menuPath);
            ret.isApp = false;

            imageList.Images.Add("APP_" + (appID).ToString(), appIcon);
            // --- VOCE DI CONTROLLO: ImageIndex ---
            int receivedAppIndex = imageList.Images.IndexOfKey("APP_" + (appID).ToString());
            int receivedDocIndex = imageList.Images.IndexOfKey("APP_" + (appID).ToString());
            // -------------------------------------

            AppModel content2 = new AppModel(true, menuPath, appID, appName, appEnable, dskShortcut, dskShortcutOnce, appDesc, appCmdLine, appWorkDir, appParametes, appIcon, appPermission, appNotPermission);

            LogWriter.LogWrite("END ICON");
            importFolderAppList.Add(content2);
        }
    }

    private void dataGridViewFiletype_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
    {
        validateComboBoxValue(e);
    }

    // Consolidated method for validation (valid for both typed and chosen)
    private void validateComboBoxValue(DataGridViewCellValidatingEventArgs e)
    {
        // Combo cells reject values that are not in their Items, so a typed application is added
        // to the column's list before the cell is committed. This happens only when the cell's
        // stored value is non-empty, which CellBeginEdit ensures by seeding "Default Value". For
        // example, typing NewApp.exe then adds NewApp.exe to the list. A null stored value throws
        // and is shown in a message box.
        try
        {
            if (dataGridViewFiletype.CurrentCell.ColumnIndex == ColumnFiletypeApplication.Index)
            {
                // Get the typed value
                DataGridViewCell dcc = dataGridViewFiletype.CurrentCell;
                string val = dcc.Value.ToString().Trim();

                if (!string.IsNullOrEmpty(val))
                {
                    // Get the value entered by the user
                    var currentValue = e.FormattedValue;
                    if (!ColumnFiletypeApplication.Items.Contains(currentValue))
                    {
                        ColumnFiletypeApplication.Items.Add(currentValue);
                        dataGridViewFiletype.Rows[e.RowIndex].Cells[e.ColumnIndex].Value = currentValue;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show("Error on CellValidating: " + ex.Message);
        }
    }

    // Method to intercept the enablement of the edit control (and the typing started)
    private void dataGridViewFiletype_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
    {
        // Lets the application column's editor accept free text instead of only list items.
        try
        {
            if (dataGridViewFiletype.CurrentCell.ColumnIndex == ColumnFiletypeApplication.Index)
            {
                if (e.Control is ComboBox comboBox)
                {
                    // Force style so that the control accepts free typing
                    comboBox.DropDownStyle = ComboBoxStyle.DropDown;
                    comboBox.AutoCompleteMode = AutoCompleteMode.None;
                }
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show("Error on EditingControl: " + ex.Message);
        }
    }

    // Process command key (Enter key handling)
    protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
    {
        // Pressing Enter in the application column commits the combo's text and moves on. rIdx
        // holds the next column index and rCol the current row index. If a next column exists,
        // focus moves there and all rows are recalculated. In the last column, focus moves to the
        // first column of the next row, or stays put on the last row. Returning true consumes the
        // key.
        if ((keyData & Keys.KeyCode) == Keys.Return)
        {
            // We check that the focus is on the grid or that we are editing
            if (dataGridViewFiletype.Focused || dataGridViewFiletype.EditingControl != null)
            {
                DataGridViewCell currentCell = dataGridViewFiletype.CurrentCell;
                if (currentCell != null && currentCell.ColumnIndex == ColumnFiletypeApplication.Index)
                {
                    // Force current cell value intake
                    if (dataGridViewFiletype.EditingControl is ComboBox cb)
                    {
                        currentCell.Value = cb.Text.Trim();
                    }

                    // CRUCIAL COMMIT:
                    dataGridViewFiletype.EndEdit();

                    // Navigation (Move to the next cell)
                    int rIdx = currentCell.ColumnIndex + 1;
                    int rCol = currentCell.RowIndex;
                    if (rIdx < dataGridViewFiletype.Columns.Count)
                    {
                        dataGridViewFiletype.CurrentCell = dataGridViewFiletype[rIdx, rCol];
                        // Calling global recalculation because the value has been committed
                        EseguiRicalcoloGlobale();
                    }
                    else
                    {
                        if (rCol < dataGridViewFiletype.Rows.Count - 1)
                        {
                            dataGridViewFiletype.CurrentCell = dataGridViewFiletype[0, rCol + 1];
                        }
                    }

                    return true; // Indicates that we have handled the key, preventing the sound
                }
            }
        }
        return base.ProcessCmdKey(ref msg, keyData);
    }

    private void dataGridViewFiletype_RowValidated(object sender, DataGridViewCellEventArgs e)
    {
        // The event can report an index outside the rows or the placeholder row, and neither holds
        // data to recalculate.
        if (e.RowIndex < 0 || e.RowIndex >= dataGridViewFiletype.Rows.Count) return;
        if (dataGridViewFiletype.Rows[e.RowIndex].IsNewRow) return;

        // SYNCHRONIZATION: If you have finished editing (e.g. Click on other row/button), forces the recalculation
        if (dataGridViewFiletype.IsCurrentCellInEditMode)
        {
            // Commits a pending edit so the recalculation sees the new value.
            dataGridViewFiletype.EndEdit();
        }

        EseguiRicalcoloGlobale();
    }

    // Helper method for global recalculation
    private void EseguiRicalcoloGlobale()
    {
        // Rebuilds the application list of every non-new row. An error in one row is logged and
        // does not stop the rest.
        try
        {
            foreach (DataGridViewRow row in dataGridViewFiletype.Rows)
            {
                if (row.IsNewRow) continue;

                try
                {
                    // Recalculate the list of applications for each row (regardless of what is focused)
                    setValueList(row.Cells["ColumnFiletypeApplication"]);
                }
                catch (Exception exR)
                {
                    LogWriter.LogWrite(LogType.Error, "Row validation error in global recalculation: " + exR.Message);
                }
            }
        }
        catch (Exception ex)
        {
            LogWriter.LogWrite(LogType.Error, "General error in the recalculation cycle: " + ex.Message);
        }
    }

    /// <summary>
    /// Handling this event stops the grid from showing its default error dialog, for example when a
    /// cell value is not in its combo list.
    /// </summary>
    private void dataGridViewFiletype_DataError(object sender, DataGridViewDataErrorEventArgs e)
    {
        // Prevents the DataGridView from throwing the exception blocking execution.
        // Instead of a MessageBox (which would block the synchronization), we intercept it in silence.
        try
        {
            // If it happens, it means that a value has slipped.
            // e.g. Cell.Value = "NewApp.exe" (not in the list).
            // Ignoring the exception allows the following code to be executed.
        }
        catch (Exception)
        {
            // Cattura totale per evitare crash secondari
        }
    }

    // Method to fill the ComboBox applications list by selecting the Registry extension
    private void setValueList(DataGridViewCell dcc)
    {
        // Only acts on cells in the application column. It reads the row's extension and current
        // application and, when the extension is non-empty, has RegistryHelper fill the combo
        // cell's list. An empty extension leaves the list unchanged. A cell that is not a combo
        // cell fails the cast, and the error is shown in a message box.
        try
        {
            if (dcc != null)
            {
                // Check if we are editing the column of the applications list
                if (dcc.ColumnIndex == dataGridViewFiletype.Columns["ColumnFiletypeApplication"].Index)
                {
                    DataGridViewRow selectedRow = dataGridViewFiletype.Rows[dcc.RowIndex];

                    // Use defensive conversion to avoid errors if Value is null
                    string extension = Convert.ToString(selectedRow.Cells["ColumnFiletypeExtension"].Value);
                    string appName = Convert.ToString(selectedRow.Cells["ColumnFiletypeApplication"].Value);

                    if (!string.IsNullOrEmpty(extension))
                    {
                        RegistryHelper regHelp = new RegistryHelper(LogWriter);
                        // Cast to combobox cell to pass to the helper
                        DataGridViewComboBoxCell dgcb = (DataGridViewComboBoxCell)dcc;

                        regHelp.setValueList(extension, dgcb, appName);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show("Error on setValueList(): " + ex.Message);
        }
    }

    /// <summary>
    /// Refreshes whatever the selected tab depends on. On the Filetype tab, each non-new row's list
    /// is rebuilt, and a row error is shown before moving to the next row. On the ODBC tab, the
    /// compilation and driver lists are loaded when comboBoxCompilazione has no selected text.
    /// </summary>
    private void foreachRowsetValueList()
    {
        try
        {
            // If the Filetype tab is visible, we recalculate the filetype associations
            if (tabConsole.SelectedTab == tabFiletype)
            {
                foreach (DataGridViewRow row in dataGridViewFiletype.Rows)
                {
                    if (row.IsNewRow) continue;

                    try
                    {
                        DataGridViewCell cell = row.Cells["ColumnFiletypeApplication"];

                        // Every non-new row ends up calling setValueList once, whichever branch it
                        // takes.
                        if (cell.Value != null && !string.IsNullOrEmpty(cell.Value.ToString()))
                        {
                            if (dataGridViewFiletype.CurrentRow != null && row.Index != dataGridViewFiletype.CurrentRow.Index)
                            {
                                setValueList(cell);
                                continue;
                            }
                        }

                        setValueList(cell);
                    }
                    catch (Exception exRow)
                    {
                        MessageBox.Show("SelectedIndexChanged, Row error: " + exRow.Message);
                    }
                }
            }
            // If the ODBC tab is visible, we refresh combobox
            else if (tabConsole.SelectedTab == tabODBC)
            {
                if (string.IsNullOrEmpty(comboBoxCompilazione.SelectedText))
                {
                    LoadCompilazione(comboBoxCompilazione);
                    LoadDrivers(comboBoxDriver, comboBoxCompilazione);
                }
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show("SelectedIndexChanged: " + ex.Message);
        }
    }

    private void dataGridViewFiletype_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
    {
        // Check that it is the Filetype table (use the correct column index)
        if (e.ColumnIndex == ColumnFiletypeApplication.Index)
        {
            // An empty application cell is seeded with "Default Value" before editing. The item is
            // added to the column's list only once.
            if (dataGridViewFiletype[e.ColumnIndex, e.RowIndex].Value == null || dataGridViewFiletype[e.ColumnIndex, e.RowIndex].Value.ToString() == "")
            {
                if (!ColumnFiletypeApplication.Items.Contains("Default Value"))
                    ColumnFiletypeApplication.Items.Add("Default Value");
                dataGridViewFiletype[e.ColumnIndex, e.RowIndex].Value = "Default Value";
            }

        }

        // Runs whenever editing starts in any column, so all rows are refreshed before the edit.
        foreachRowsetValueList();
    }

    private void dataGridViewFiletype_CellEndEdit(object sender, DataGridViewCellEventArgs e)
    {
        // Rebuilds the lists after each edit so they reflect the committed value.
        foreachRowsetValueList();
    }

    /// <summary>
    /// No action on a grid click.
    /// </summary>
    private void dataGridViewFiletype_Click(object sender, EventArgs e)
    {

    }

    private void dataGridViewFiletype_RowEnter(object sender, DataGridViewCellEventArgs e)
    {
        // Rebuilds the lists whenever the selection moves to a row.
        foreachRowsetValueList();
    }

    private void tabConsole_SelectedIndexChanged(object sender, EventArgs e)
    {
        // Switching tabs refreshes the newly selected tab's lists.
        foreachRowsetValueList();
    }

    private void comboBoxCompilazione_SelectedIndexChanged(object sender, EventArgs e)
    {
        // Reloads the driver list for the newly selected compilation.
        LoadDrivers(comboBoxDriver, comboBoxCompilazione);
    }
}
