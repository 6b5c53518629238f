/*
 * Copies user-chosen files into a Files folder next to the settings and removes Files-grid rows,
 * counting how many configurations still reference each file. Imports start-menu applications from
 * a .cfg XML through a selection dialog into the tree, and runs the startup sequence: check the
 * lock file, read the server address and port, check the replication service, sync over TCP, check
 * the lock again and take the server lock. That sequence runs on a worker task that the calling
 * thread waits on for at most 15 seconds. Every failure path ends in a close routine, and
 * startupAlreadyDecided_ stops the timeout path from closing a second time, and the task from
 * going on once a close is decided. The rest creates the
 * config subfolders, aligns grid headers and lets the file-type grid's application combo column
 * accept typed values, recomputing rows through EseguiRicalcoloGlobale.
 */
using Garnelix;
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Xml.Schema;
using System.Drawing.Imaging;
using System.Threading;
using System.Drawing;
using System.Windows.Forms;
using System.Data;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.DirectoryServices.AccountManagement;
using System.DirectoryServices;
using System.Collections;
using System.ComponentModel;
using SearchOption = System.IO.SearchOption;

public partial class FormConsole : Form {

    #region Files

    /// <summary>
    /// Copies each selected file into the Files folder and adds it to the grid. Nothing is copied
    /// unless the settings file exists, is not empty and has a Settings element for the selected
    /// configuration. In any of those cases the handler returns silently after the dialog.
    /// </summary>
    private void buttonAddFiles_Click(object sender, EventArgs e) {

        // Multiselect lets one dialog pass several files; the loop below handles each one on its
        // own.
        var openFileDialog = new OpenFileDialog() {
            FileName = "Select a file",
            Filter = "File max. size 10 MB (*.*)|*.*",
            Title = "Open file",
            Multiselect = true
        };

        // Any failure in the dialog, the settings load or the final save is caught here, and only
        // its message is logged.
        try {
            if (openFileDialog.ShowDialog() == DialogResult.OK) {

                // ---------------- UPDATING REGISTRY ---------------------- //

                string containerId = "0";
                // A row bound from a DataTable arrives as a DataRowView, so the id is read from
                // its ConfigurationId column. Any other selected value is used as its string. With
                // no selection the id stays "0".
                if (comboBoxConfiguration.SelectedIndex != -1 && comboBoxConfiguration.SelectedValue != null) {
                    if (comboBoxConfiguration.SelectedValue is System.Data.DataRowView)
                        containerId = ((System.Data.DataRowView)comboBoxConfiguration.SelectedValue)["ConfigurationId"].ToString();
                    else
                        containerId = comboBoxConfiguration.SelectedValue.ToString();
                }
                // DataRowView.ToString returns its type name when no value member is set. An id
                // containing "DataRowView", or an empty one, falls back to "0" so the XPath below
                // never gets a type name.
                if (string.IsNullOrEmpty(containerId) || containerId.Contains("DataRowView")) containerId = "0";

                string pathSettingsFile = Path.Combine(configDir, settingsFileName);
                XmlDocument xmldoc = new XmlDocument();

                // A missing or zero-length settings file ends the handler before any folder is
                // created or file copied.
                if (File.Exists(pathSettingsFile) && new FileInfo(pathSettingsFile).Length > 0) xmldoc.LoadXml(File.ReadAllText(pathSettingsFile));
                else return;

                // Seleziono ignorando la config utente,
                var node = xmldoc.DocumentElement?.SelectSingleNode($"Settings[@containerId='{containerId}']");
                // The id is placed inside the XPath literal, so only a Settings element whose
                // containerId attribute equals it exactly is found. No match means no files are
                // added for this configuration.
                if (node == null) return;

                // ---------------- UPDATING FILE ---------------------- //
                string basePath = configPathDirectory ?? configDir;
                // Files live under configPathDirectory when it is set, otherwise under configDir.
                // The folder is created on first use.
                string fileDirPath = Path.Combine(basePath, "Files");
                if (!Directory.Exists(fileDirPath)) Directory.CreateDirectory(fileDirPath);

                // Each file has its own try, so a file that fails to copy is logged and the
                // remaining files are still processed.
                foreach (string srcPath in openFileDialog.FileNames) {
                    try {
                        FileInfo f = new FileInfo(srcPath);

                        // Size limit
                        if (f.Length > 110000000) {
                            // Files larger than 110,000,000 bytes are refused with a message box
                            // and a warning log entry, and the loop moves on to the next file.
                            MessageBox.Show("Unable to add the file '" + f.Name + "'.\n\nThe file size exceeds the maximum limit allowed by the system.", "Error - File Too Large", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            LogWriter.LogWrite(LogType.Warning, string.Format("RegistryAdd: File '{0}' skipped because it exceeds the 105MB limit ({1} bytes).", f.Name, f.Length));
                            continue;
                        }

                        // The copy keeps the source file's own name unless the user picks the
                        // renamed option below.
                        string finalFileName = f.Name; // lascio il nome con cui viene trovato in locale
                        // Files from every configuration share this one folder, so an existing
                        // name here may belong to another configuration.
                        string destPath = Path.Combine(fileDirPath, finalFileName);

                        // CHECK FOR DUPLICATES
                        if (File.Exists(destPath)) {
                            // Generate an alternative name in case the user decides not to overwrite
                            string nameOnly = Path.GetFileNameWithoutExtension(f.Name);
                            // The extension is kept apart so the suffix goes before it.
                            string extension = Path.GetExtension(f.Name);
                            // The configuration id is appended to the base name. For example,
                            // "report.pdf" with containerId "3" becomes "report_3.pdf".
                            string suggestedName = nameOnly + "_" + containerId + extension; // e.g. plink_003.exe

                            // Button2 (No, rename) is the default answer. DefaultDesktopOnly shows
                            // the box on the default desktop rather than owned by this form.
                            var result = MessageBox.Show(
                                "A file with the same name ('" + f.Name + "') already exists in one of the current configurations.\n\n" +
                                "Do you want to replace it?\n\n" +
                                "If you choose NO, the file will be renamed to: '" + suggestedName + "'",
                                "Warning - File already exists",
                                MessageBoxButtons.YesNo,
                                MessageBoxIcon.Warning,
                                MessageBoxDefaultButton.Button2,
                                MessageBoxOptions.DefaultDesktopOnly);

                            // No switches the destination to the suffixed name. Yes keeps the
                            // original path, and the overwrite flag on the copy then replaces the
                            // existing file.
                            if (result == DialogResult.No) {
                                // User chose NO: Do not overwrite, proceed with copying using the alternative name
                                finalFileName = suggestedName;
                                destPath = Path.Combine(fileDirPath, finalFileName);
                            }
                            // If User chose YES: We proceed with copying, which will overwrite the existing file.
                        }

                        // --- COPIA DEL FILE ---
                        File.Copy(f.FullName, destPath, true);

                        // --- UI UPDATE ---
                        AggiungiNuovoFileAllaGrigliaFiles(finalFileName);

                    } catch (Exception exf) {
                        // The full exception text is logged for the failed file, then the next
                        // file is tried.
                        LogWriter.LogWrite(LogType.Error, "FilesAdd error: " + exf.ToString());
                    }
                }

                // The settings document is written back to the same path once every selected file
                // has been handled.
                xmldoc.Save(pathSettingsFile);
            }
        } catch (Exception ex) {
            // Only the exception message is logged here, without the stack.
            LogWriter.LogWrite(LogType.Error, "FilesAdd general error: " + ex.Message);
        }
    }

    /// <summary>
    /// Removes every checked row of the Files grid. For each removed file name it counts the Files
    /// sections in the settings that reference it, then logs whether the physical file is still
    /// referenced by other configurations or is no longer used.
    /// </summary>
    private void buttonDeleteFiles_Click(object sender, EventArgs e) {
        try {
            // Load settings file for verification
            string pathSettingsFile = Path.Combine(configDir, settingsFileName);
            // If the settings file is missing or empty, the document stays empty, DocumentElement
            // is null and every reference count below is 0.
            XmlDocument xmldoc = new XmlDocument();

            // Loading only when the file has content avoids an XML parse exception on an empty
            // file.
            if (File.Exists(pathSettingsFile) && new FileInfo(pathSettingsFile).Length > 0) {
                xmldoc.LoadXml(File.ReadAllText(pathSettingsFile));
            }

            // Iterate backwards because of removal
            for (int i = dataGridViewFiles.Rows.Count - 1; i >= 0; i--) {
                // The loop runs from the last row to the first so that RemoveAt(i) only shifts
                // rows that have already been visited.
                DataGridViewRow row = dataGridViewFiles.Rows[i];

                // Skip new row placeholder
                if (row.IsNewRow) continue;

                // Check if checkbox is checked
                DataGridViewCheckBoxCell chkCell = row.Cells["dgvCheckBox"] as DataGridViewCheckBoxCell;

                // A null checkbox value counts as unchecked. Otherwise the value is cast to bool.
                if (chkCell != null && chkCell.Value != null && (bool)chkCell.Value) {
                    // The file name is read before the row is removed, because the row is gone
                    // after RemoveAt.
                    string fileName = getCellValue(row.Cells["columnRegFilesFilename"]);

                    // Each removal request is logged with its file name, even when the name is
                    // empty.
                    LogWriter.LogWrite("Configuration file removal request: " + fileName);

                    // We don't do physic delete here, but from root delete handle
                    dataGridViewFiles.Rows.RemoveAt(i);

                    // --- PHYSICAL FILE DELETION: avoid FTO ---
                    if (!string.IsNullOrEmpty(fileName)) {
                        // Reference counting has its own try, so an XPath or path error for one
                        // file is logged and the loop continues with the other rows.
                        try {
                            // 1. Check how many configuration files reference this physical file name
                            int referenceCount = 0;
                            // With no root element there is nothing to search, and the count stays
                            // 0.
                            if (xmldoc.DocumentElement != null) {
                                // Cerchiamo in tutte le sezioni <Files> di tutte le configurazioni
                                XmlNodeList allRefs = xmldoc.DocumentElement.SelectNodes($".//Files[File='{fileName}']");
                                // The XPath matches every Files element, at any depth, that has a
                                // File child whose text equals the name. For example, a name
                                // listed in configurations 1 and 2 gives a count of 2.
                                if (allRefs != null) {
                                    // The count includes the configuration whose row was just
                                    // removed from the grid. That is why 1 or less means no other
                                    // configuration uses the file.
                                    referenceCount = allRefs.Count;
                                }
                            }

                            // 2. FTO (File Under Use) Prevention: schedule the physical file for deletion ONLY if no other config is using it
                            if (referenceCount <= 1) {
                                // The file is looked up in the Files folder under configDir.
                                FileInfo file = new FileInfo(Path.Combine(configDir, "Files", fileName));
                                if (file.Exists) {
                                    // In this branch the file is only logged. The grid row removal
                                    // is the only change this method makes for it.
                                    LogWriter.LogWrite("FilesDelete: PHYSICAL FILE SCHEDULED FOR DELETION because it is not used by other configurations: " + file.Name);
                                }
                            } else {
                                // Safe abort at OS level
                                LogWriter.LogWrite(string.Format("FilesDelete: Physical file KEPT on disk. It is referenced in {0} other configurations. File: {1}", referenceCount - 1, fileName));
                            }
                        } catch (Exception exDeletePath) {
                            // The full exception text is logged together with the file name that
                            // caused it.
                            LogWriter.LogWrite(LogType.Error, "FilesDelete: file delete error for: " + fileName + " : " + exDeletePath.ToString());
                        }
                    }
                }
            }
        } catch (Exception ex) {
            // A failure outside the per-file try, such as loading the settings, ends the loop, and
            // rows already removed stay removed.
            LogWriter.LogWrite(LogType.Error, " Remove row error: " + ex.ToString());
        }
    }

    /// <summary>
    /// Saving from the Files tab uses the same save routine as the other tabs, reporting to this
    /// tab's status label.
    /// </summary>
    private void buttonSaveFiles_Click(object sender, EventArgs e) {
        // The label passed in tells ExecuteSaveAll where to show its status for this tab.
        ExecuteSaveAll(labelStatusFiles);
    }

    #endregion

    /// <summary>
    /// Imports applications from a .cfg XML file. backupMenuFile runs first, then the file is read
    /// into importFolderAppList, the user picks entries in FormImportMenuFolder, and each picked
    /// app becomes a tree node under docNode with its icon in imageList.
    /// </summary>
    private void buttonImportMenuCfg_Click(object sender, EventArgs e) {
        try {
            backupMenuFile();

            // ===== APERTURA FILE .CFG =====
            using (OpenFileDialog openFileDialog = new OpenFileDialog() {
                FileName = "Select menu file",
                Filter = "File (*.cfg)|*.cfg",
                Title = "Open menu file",
                Multiselect = false
            })

            // Load, parse and dialog errors are logged and shown here. A failure in
            // backupMenuFile reaches the outer catch instead.
            try {
                // A cancelled file dialog leaves the tree and the list of apps unchanged.
                if (openFileDialog.ShowDialog() == DialogResult.OK) {

                    // Inizializza lista app e controllo input
                    importFolderAppList = new List<AppModel>();

                    // Lettura file
                    var xdoc = XDocument.Parse(File.ReadAllText(openFileDialog.FileName));
                    // Each Applications element anywhere below the root is treated as one app
                    // entry. A document without a root makes Root null, and the exception goes to
                    // the inner catch.
                    var items = xdoc.Root.Descendants("Applications");

                    // Caricamento lista app da xml
                    reloadFolderAppListByXML(items);

                    // Reset lista app da inserire
                    FormImportMenuFolder.importFolderAppListChecked = new List<AppModel>();

                    // Apertura maschera per selezione
                    using (FormImportMenuFolder form = new FormImportMenuFolder(importFolderAppList, LogWriter, wl, currentCfg.theme)) {
                        // The count logged is the number of entries parsed from the file, before
                        // the user makes any selection.
                        LogWriter.LogWrite("Apps found: " + importFolderAppList.Count.ToString());
                        // Only form.DialogResult is checked below; the returned value dr is not
                        // read.
                        DialogResult dr = form.ShowDialog();
                        // Nodes are added only when the dialog closes with OK. Any other result
                        // leaves the tree unchanged.
                        if (form.DialogResult == DialogResult.OK) {
                            // ReturnName is cast to a list of AppModel. Another type would throw
                            // and land in the inner catch.
                            List<AppModel> returnName = form.ReturnName;
                            // The message reports how many apps the dialog returned, before any
                            // node is added.
                            MessageBox.Show("Applications imported: " + returnName.Count.ToString(), "Import");

                            foreach (AppModel app in returnName) {
                                // Each icon is stored under the key "APP_" plus the app id. For
                                // example, id 12 gives "APP_12".
                                imageList.Images.Add("APP_" + app.appID.ToString(), app.Img);
                                // The key lookup gives the image's position, which is what the
                                // tree node needs as its image index.
                                int index = imageList.Images.IndexOfKey("APP_" + app.appID.ToString());
                                // The node uses the app name as both key and text, carries the
                                // AppModel, and uses the same image index for both slots.
                                var node = docNode.Nodes.Add(app.Name, app.Name, app, index, index);

                                // The logged index shows which image the new node actually uses.
                                LogWriter.LogWrite("ImageIndex ---> " + node.ImageIndex.ToString());
                            }

                            // The console is marked as modified only after a confirmed import, not
                            // on cancel.
                            setModifiedConsole();
                        }
                    }
                }
            } catch (Exception ex) {
                LogWriter.LogWrite(LogType.Error, "Error on reading menu file: " + ex.ToString());
                MessageBox.Show("Menu import failed: " + ex.Message, "Import", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        } catch (Exception ex) {
            LogWriter.LogWrite(LogType.Error, "Error on import menu.cfg: " + ex.Message);
        }
    }

    /// <summary>
    /// Runs the startup checks on a worker task and blocks the calling thread until the task
    /// finishes or 15 seconds pass. Order matters: lock check, server address and port, service
    /// status, sync, second lock check, then the server lock. Each failure closes the console and
    /// returns, so later steps never run after a failure.
    /// </summary>
    private void readWriteLockFile() {
        LogWriter.LogWrite("Start execution of readWriteLockFile with 15s timeout...");

        // The work runs off the calling thread so the 15-second Wait below can give up on it.
        // Because of this, UI work from inside the task has to be marshalled.
        Task task = Task.Run(() => {
            try {
                // The local IP, not the machine name, identifies this console as the holder of the
                // lock.
                string machineMyIp = TCPSync.GetLocalIPAddress().Trim();

                // First check, then check again after the sync; a close decided by either stops
                // the startup.
                checkConsoleIsAlreadyOpened(machineMyIp);
                if (startupAlreadyDecided_) return;

                // --- FAST IP PREFETCH ---
                try {
                    // The server address file is read from configDir and trimmed. It must be read
                    // before the sync, which connects to it.
                    string serverFileFullPath = Path.Combine(configDir, serverFileName);
                    // serverIp is shared with startloopSend and the lock step below, so it has to
                    // be set before either runs.
                    serverIp = File.ReadAllText(serverFileFullPath).Trim();

                    string portFileFullPath = Path.Combine(configDir, portFileName);
                    // Int32.Parse accepts surrounding whitespace but throws on any other
                    // non-numeric content or a missing file. Either way the catch below closes the
                    // console.
                    serverPortInt = Int32.Parse(File.ReadAllText(portFileFullPath));
                } catch (Exception exSrv) {
                    // A server or port read failure is logged and ends the startup with a close.
                    LogWriter.LogWrite(LogType.Error, "Reading server info error: " + exSrv.Message);
                    InviaAChiudiConsoleDallesterno();
                    return;
                }
                // --- END FAST IP PREFETCH ---

                // Before attempts to execute code to get a response.                
                try {
                    // The replication service status is checked before any network work, so a
                    // stopped service fails fast instead of waiting on the sync.
                    ProfilerServicesSetup p = new ProfilerServicesSetup(installDir);
                    string status = p.CheckServiceREPLICATION();
                    // Only the exact string "Running" lets startup continue. Any other status is
                    // logged and closes the console.
                    if (status != "Running") {
                        LogWriter.LogWrite(LogType.Error, "TCP Service is not running: " + status);
                        InviaAChiudiConsoleDallesterno();
                        return;
                    }
                } catch (Exception exServ) {
                    // An exception while querying the service also closes the console.
                    LogWriter.LogWrite(LogType.Error, "TCP Service read exception: " + exServ.Message);
                    InviaAChiudiConsoleDallesterno();
                    return;
                }

                // isSync is false unless startloopSend reports a successful sync.
                bool isSync = false;

                // A failed or throwing sync returns false, which is handled just below.
                isSync = startloopSend(); //start loop per verificare sincronizzazione file dei registri. Una volta avuta la sincronizzazione avvio il controllo isAlreadyOpened

                // If the client does not connect, it closes automatically (instead of remaining open and indefinitely blocking).
                if (!isSync) {

                    // The flag is set before the blocking message box. The box can keep this task
                    // running past 15 seconds, and the flag stops the timeout path from also
                    // showing its message and closing.
                    startupAlreadyDecided_ = true;

                    // DefaultDesktopOnly lets this box show from the worker thread without an
                    // owner form.
                    MessageBox.Show("Local VDI session not synced. Please try again later.",
                        "Error", MessageBoxButtons.OK,
                        MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1,
                        MessageBoxOptions.DefaultDesktopOnly);

                    // Closing touches the form, so it is marshalled to the UI thread with
                    // BeginInvoke.
                    this.BeginInvoke((Action)(() => {
                        this.BringToFront();
                        chiudiConsole();
                    }));
                    // After a failed sync the lock step is never reached.
                    return;
                }

                // SYNC COMPLETED. Final check to avoid double instances during the sync wait time
                checkConsoleIsAlreadyOpened(machineMyIp);
                if (startupAlreadyDecided_) return;

                // final check      
                if (serverIp.Trim() != "") {
                    // The server lock is attempted only with a non-empty address. A false result
                    // means the lock was not obtained.
                    bool flagLock = lockFileAndServer(machineMyIp, serverIp);
                    // A true result lets startup finish with the console open.
                    if (flagLock) {
                        LogWriter.LogWrite("Locking file... completed");
                    } else {
                        // The failure is logged before the reason is chosen.
                        LogWriter.LogWrite(LogType.Error, "CANNOT LOCK FILE");

                        // The status message calculated by the server (due to a lock by another device
                        // or "already locked by you") is used as the reason.
                        string reason = string.IsNullOrEmpty(lockFailureMessage_) ? "Connection error, retry later!" : lockFailureMessage_;
                        // The server's own failure text is used when one is set. Otherwise a
                        // generic connection message is shown.
                        closeWithReason(reason, "Error", MessageBoxIcon.Error);
                        return;
                    }
                } else {
                    // An empty server address closes the console without any lock attempt.
                    LogWriter.LogWrite(LogType.Error, "INVALID SERVER!");
                    InviaAChiudiConsoleDallesterno();
                    return;
                }
            } catch (Exception ex) {
                // Any other exception in the task is logged and closes the console.
                LogWriter.LogWrite(LogType.Error, "Lock file read/write error: " + ex.Message);
                InviaAChiudiConsoleDallesterno();
            }
        });

        // Aspetta max 15 secondi. Se i server hanno problemi di risposta, chiude la finestra da sola.
        if (!task.Wait(LockCheckSeconds * 1000) && !startupAlreadyDecided_) {

            // Reached when the task has not finished within 15,000 ms and no failure path has
            // already taken over the close. Wait does not stop the task, which keeps running in
            // the background.
            LogWriter.LogWrite(LogType.Error, "TIMEOUT: Operations took longer than 15 seconds. Closing.");
            MessageBox.Show("The console took too long to sync with the server and was closed.\r\n\r\nPlease try again in a moment.",
                "Startup timed out", MessageBoxButtons.OK, MessageBoxIcon.Error,
                MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);

            // Here the close runs directly on the thread that called this method; the task, still
            // running, then stops before it takes the lock.
            startupAlreadyDecided_ = true;
            chiudiConsole();
        }
    }

    /// <summary>
    /// Reads the lock file, if one exists, and closes the console only when another address holds
    /// an unexpired lock. A free lock, a lock held by this IP, or an expired lock only log and
    /// return. A missing file means no check at all.
    /// </summary>
    private void checkConsoleIsAlreadyOpened(string machineMyIp) {
        try {
            // The lock file lives directly in configDir.
            string lockFileFullPath = Path.Combine(configDir, lockFileName);
            if (System.IO.File.Exists(lockFileFullPath)) {

                // The lock text is parsed into a holder, which answers the free, owner and expiry
                // questions below.
                var holder = SyncLock.Read(File.ReadAllText(lockFileFullPath));
                // One UTC timestamp is used for the expiry test, the description and the remaining
                // time, so all three agree.
                DateTime nowUtc = DateTime.UtcNow;

                if (holder.IsFree)
                    return;

                // Holder per IP e non per nome macchina: la console del server e
                // quella di un agent sulla stessa macchina coincidono per nome.
                if (holder.IsHeldBy(machineMyIp)) {
                    // A lock held by this IP is logged as a warning only, and startup continues.
                    LogWriter.LogWrite(LogType.Warning, "Locked by me: " + holder.Describe(nowUtc) + ". File locked by this machine (crash for example)");
                } else if (holder.IsExpired(nowUtc)) {
                    // Console with a crashed or forgotten lock, no expiration is applied
                    // if there is no dead man's switch.
                    LogWriter.LogWrite(LogType.Warning, "The lock held by " + holder.Describe(nowUtc) + " has expired and can be taken over");
                } else {
                    // Held by another address and still valid: the console is closed with a
                    // message.
                    LogWriter.LogWrite(LogType.Warning, "Locked by agent: " + holder.Describe(nowUtc));

                    // Indication only: tells whoever sees the message when the lock
                    // will be released if the owner crashes. See EventProcessor.checkTimerIfIsVDISessionCached.
                    int minutesLeft = (int)Math.Ceiling(holder.Remaining(nowUtc).TotalMinutes);
                    // The remaining time is rounded up to whole minutes. For example, 90 seconds
                    // left gives 1.5, rounded to 2 and shown as "2 minutes"; 40 seconds gives 1
                    // and the singular "1 minute".
                    closeWithReason(
                        "The console is open on " + holder.Address + ".\r\n\r\n" +
                        "If that machine does not renew it, the lock is released in about " +
                        minutesLeft.ToString() + " minute" + (minutesLeft == 1 ? "" : "s") + ".",
                        "Console already open", MessageBoxIcon.Warning);
                }
            }
        } catch (Exception ex) {
            // Only the exception message is logged. An exception here does not close the console.
            LogWriter.LogWrite(LogType.Error, ex.Message);
        }
    }

    //versione con nuova struttura al posto di startloop
    public bool startloopSend() {
        // Syncs the listed files and directories with the server using serverIp and serverPortInt,
        // so both must be set first. It returns the sync result, and any exception becomes false.
        try {
            // Logged before the connection so a hang can be told apart from a failure.
            LogWriter.LogWrite("SYNC RECEIVE...");
            //Utilizzo la versione 'sincrona' per console asincrona
            TcpSyncSend tcpSyncSend = new TcpSyncSend(configDir, LogWriter, serverPortInt, serverIp, 0);
            // The same configDir, port and address are passed again together with the file and
            // directory lists to sync.
            return tcpSyncSend.startSyncFileOrDirForConsole(configDir, serverPortInt, serverIp, false, listSYNCFileOnSPLASH, listSYNCDirsOnSPLASH);
        } catch (Exception exStSync) {
            // A sync exception is logged and reported to the caller as not synced.
            LogWriter.LogWrite("SYNC RECEIVE EXCEPTION: " + exStSync.Message);
            return false;
        }
    }

    #region Icons

    /// <summary>
    /// Creates Script, Registry and Icons under configDir in that order. Each folder is created
    /// only when the one before it exists after its creation attempt, so a permission message stops
    /// the remaining folders from being created.
    /// </summary>
    private void checkConfigVars() {
        string scriptDirFullPath = Path.Combine(configDir, "Script");
        // Existence is checked again after creating, so a creation that did not take effect shows
        // the permission message.
        bool isDir = System.IO.Directory.Exists(scriptDirFullPath);
        if (!isDir) {
            System.IO.Directory.CreateDirectory(scriptDirFullPath);
        }
        isDir = System.IO.Directory.Exists(scriptDirFullPath);
        if (!isDir) {
            MessageBox.Show("Check config permission to create 'Script' directory.");
        } else {
            string registryDirFullPath = Path.Combine(configDir, "Registry");
            isDir = System.IO.Directory.Exists(registryDirFullPath);
            if (!isDir) {
                System.IO.Directory.CreateDirectory(registryDirFullPath);
            }
            isDir = System.IO.Directory.Exists(registryDirFullPath);
            if (!isDir) {
                MessageBox.Show("Check config permission to create 'Registry' directory.");
            } else {
                string iconsDirFullPath = Path.Combine(configDir, "Icons");
                isDir = System.IO.Directory.Exists(iconsDirFullPath);
                if (!isDir) {
                    System.IO.Directory.CreateDirectory(iconsDirFullPath);
                }
                isDir = System.IO.Directory.Exists(iconsDirFullPath);
                if (!isDir) {
                    MessageBox.Show("Check config permission to create 'Icons' directory.");
                }
            }
        }
    }
    #endregion

    #region Datagridview set align
    /// <summary>
    /// Left-aligns the headers of the checkbox and button columns, centres the other flag columns,
    /// and makes them all unsortable. A column name missing from a grid makes the indexer return
    /// null, and the exception skips every line after it.
    /// </summary>
    private void setAlignHeaderCheckBoxColumnsCenter() {
        try {

            // align headers checkbox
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
            dataGridViewReg.Columns["columnRegOnce"].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            dataGridViewReg.Columns["columnRegOnce"].SortMode = DataGridViewColumnSortMode.NotSortable;
            dataGridViewScript.Columns["ColumnScriptNot"].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleLeft;
            dataGridViewScript.Columns["ColumnScriptNot"].SortMode = DataGridViewColumnSortMode.NotSortable;
            dataGridViewScript.Columns["columnScriptRunAsAdmin"].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            dataGridViewScript.Columns["columnScriptRunAsAdmin"].SortMode = DataGridViewColumnSortMode.NotSortable;
            dataGridViewScript.Columns["columnScriptOnce"].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            dataGridViewScript.Columns["columnScriptOnce"].SortMode = DataGridViewColumnSortMode.NotSortable;
            dataGridViewFiletype.Columns["ColumnFiletypeNot"].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleLeft;
            dataGridViewFiletype.Columns["ColumnFiletypeNot"].SortMode = DataGridViewColumnSortMode.NotSortable;

            // align headers filtro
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

            // columnEnable is handled only in grids that contain it, so grids without that column
            // are skipped without error.
            DataGridView[] dgvs = { dataGridViewPrinters, dataGridViewODBC, dataGridViewMapping, dataGridViewDrvSet, dataGridViewDrvSubst, dataGridViewReg, dataGridViewScript, dataGridViewFiletype };
            foreach (var g in dgvs) {
                if (g != null && g.Columns.Contains("columnEnable")) {
                    g.Columns["columnEnable"].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
                    g.Columns["columnEnable"].SortMode = DataGridViewColumnSortMode.NotSortable;
                }
            }
        } catch (Exception ex) {
            LogWriter.LogWrite(LogType.Error, "Error on set header align: " + ex.Message);
        }
    }
    #endregion

    #region Initialization
    /// <summary>
    /// Removes the Files tab from the tab control and makes the second column of the Files grid
    /// read-only.
    /// </summary>
    private void setVisibleOfTabPages() {
        try {
            // Only the page's place in the tab control is removed; the grid itself is still set up
            // on the next line.
            tabConsole.TabPages.Remove(tabFiles);

            // set read only from GUI
            dataGridViewFiles.Columns[1].ReadOnly = true;
        } catch (Exception ex) {
            LogWriter.LogWrite(LogType.Error, "Error on setVisibleOfTabPages: " + ex.Message);
        }
    }
    #endregion

    /// <summary>
    /// Turning on full-verbosity debug also turns on logon debug. Turning it off leaves logon debug
    /// as it is.
    /// </summary>
    private void checkBoxDebugFullVerb_CheckedChanged(object sender, EventArgs e) {
        if (checkBoxDebugFullVerb.Checked) {
            if (!checkBoxDebugLogon.Checked) {
                checkBoxDebugLogon.Checked = true;
            }
        }
    }

    #region BUTTON CLICK
    /// <summary>
    /// Saving from the settings tab uses the shared save routine with this tab's status label.
    /// </summary>
    private void buttonSaveSettings_Click(object sender, EventArgs e) {
        ExecuteSaveAll(labelStatusSettings);
    }
    #endregion

    #region HELP

    /// <summary>
    /// Cancelling the event suppresses the form's built-in help mode, and the fixed help address is
    /// opened instead.
    /// </summary>
    private void FormConsole_HelpButtonClicked(object sender, CancelEventArgs e) {
        e.Cancel = true;
        Help.ShowHelp(this, "https://vdiprofiler.example/");
    }

    #endregion

    #region Functions

    /// <summary>
    /// Builds one AppModel per XML element and appends it to importFolderAppList, which the caller
    /// must have created beforehand. Each field is read in its own try: a missing element makes
    /// Element return null, and the exception is logged while the default value stays.
    /// </summary>
    private void reloadFolderAppListByXML(IEnumerable<XElement> eMenu) {
        foreach (XElement e in eMenu) {
            LogWriter.LogWrite("START ICON");

            //variabili
            int appID = 0;
            // These defaults are what an app gets when its element lacks the matching child.
            bool appInEvidence = false;
            string menuPath = null; bool enable = false; bool dskShortcut = false;
            bool dskShortcutOnce = false; string Name = "Application name";
            string Desc = "Description"; string CmdLine = "Command line";
            string WorkingDir = "Working directory"; string Parameters = "Command line parameters";

            // defaultIcon stays when there is no Icon element or its text cannot be turned into an
            // image.
            Image img = defaultIcon;
            // The default permission is the Domain Users group of the console's current domain.
            string Permission = GetCurrentDomainCONSOLE() + "\\Domain Users";
            bool NotPermission = false;
            //lettura elementi xml

            //la prima applicazione deve essere il nodo principale, che non avrà altri campi utili
            try { menuPath = e.Element("MenuPath").Value; } catch (Exception ex) { LogWriter.LogWrite(LogType.Error, "ReadXML: menuPath: " + ex.ToString()); }
            // The ID text is converted with ToInt. A missing ID leaves 0, so every such app shares
            // the image key "APP_0".
            try { appID = ToInt(e.Element("ID").Value); } catch (Exception ex) { LogWriter.LogWrite(LogType.Error, "ReadXML: appID: " + ex.ToString()); }
            try { Name = e.Element("Name").Value; } catch (Exception ex) { LogWriter.LogWrite(LogType.Error, "ReadXML: name: " + ex.ToString()); }
            try { enable = util.ToBoolean(e.Element("Enable").Value); } catch (Exception ex) { LogWriter.LogWrite(LogType.Error, "ReadXML: enable: " + ex.ToString()); }
            try { dskShortcut = util.ToBoolean(e.Element("DskShortcut").Value); } catch (Exception ex) { LogWriter.LogWrite(LogType.Error, "ReadXML: dskShortcut: " + ex.ToString()); }
            try { dskShortcutOnce = util.ToBoolean(e.Element("DskShortcutOnce").Value); } catch (Exception ex) { LogWriter.LogWrite(LogType.Error, "ReadXML: dskShortcutOnce: " + ex.ToString()); }
            try { Desc = e.Element("Description").Value; } catch (Exception ex) { LogWriter.LogWrite(LogType.Error, "ReadXML: desc: " + ex.ToString()); }
            try { CmdLine = e.Element("CommandLine").Value; } catch (Exception ex) { LogWriter.LogWrite(LogType.Error, "ReadXML: cmd: " + ex.ToString()); }
            try { WorkingDir = e.Element("WorkingDir").Value; } catch (Exception ex) { LogWriter.LogWrite(LogType.Error, "ReadXML: wrkdir: " + ex.ToString()); }
            try { Parameters = e.Element("Parameters").Value; } catch (Exception ex) { LogWriter.LogWrite(LogType.Error, "ReadXML: param: " + ex.ToString()); }
            // The Icon text is turned into an image by StringToImage. A failure keeps the default
            // icon.
            try { img = StringToImage(e.Element("Icon").Value); } catch (Exception ex) { LogWriter.LogWrite(LogType.Error, "ReadXML: icon: " + ex.ToString()); }
            try { Permission = (e.Element("Permission").Value); } catch (Exception ex) { LogWriter.LogWrite(LogType.Error, "ReadXML: permission: " + ex.ToString()); }
            try { NotPermission = util.ToBoolean(e.Element("NotPermission").Value); } catch (Exception ex) { LogWriter.LogWrite(LogType.Error, "ReadXML: notpermission: " + ex.ToString()); }



            AppModel folderApp = new AppModel(menuPath); folderApp.isApp = false;
            // The icon is registered under the same "APP_" plus id key that the import step uses
            // for tree nodes.
            imageList.Images.Add("APP_" + appID.ToString(), img);
            int index = imageList.Images.IndexOfKey("APP_" + appID.ToString());
            int zero = imageList.Images.IndexOfKey("APP_" + appID.ToString());
            // The true first argument and all the fields read above go into the model that is
            // returned in the list.
            AppModel app = new AppModel(true, menuPath, appID, Name, enable, dskShortcut, dskShortcutOnce, Desc, CmdLine, WorkingDir, Parameters, img, Permission, NotPermission);

            // The start and end markers show which app entry a logged error belongs to.
            LogWriter.LogWrite("END ICON");
            // Only this model is appended to the shared list.
            importFolderAppList.Add(app);
        }

    }

    #endregion

    /// <summary>
    /// Cell validation for the file-type grid goes to the combo check.
    /// </summary>
    private void dataGridViewFiletype_CellValidating(object sender, DataGridViewCellValidatingEventArgs e) {
        validateComboBoxValue(e);
    }

    /// <summary>
    /// When the current cell is in the application column, a non-empty typed value that is not in
    /// the column's list is added to the list and written to the cell. A combo
    /// cell's value must be one of its items, so this keeps free-text entries from being refused.
    /// </summary>
    private void validateComboBoxValue(DataGridViewCellValidatingEventArgs e) {
        try {
            if (dataGridViewFiletype.CurrentCell.ColumnIndex == ColumnFiletypeApplication.Index) {
                DataGridViewCell currentCell = dataGridViewFiletype.CurrentCell;
                string dataGridCombo = e.FormattedValue?.ToString().Trim();
                if (!string.IsNullOrEmpty(dataGridCombo)) {
                    object formattedValue = e.FormattedValue;
                    // Contains compares the formatted value as an object, so a value differing
                    // only in case or spacing is added as a new item.
                    if (!ColumnFiletypeApplication.Items.Contains(formattedValue)) {
                        ColumnFiletypeApplication.Items.Add(formattedValue);
                        dataGridViewFiletype.Rows[e.RowIndex].Cells[e.ColumnIndex].Value = formattedValue;
                    }
                }
            }
        } catch (Exception ex) {
            // Errors here are shown to the user in a message box instead of being logged.
            MessageBox.Show("Error on CellValidating: " + ex.Message);
        }
    }

    /// <summary>
    /// Sets up the combo editor of the application column so that the user can type text.
    /// </summary>
    private void dataGridViewFiletype_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e) {
        try {
            if (dataGridViewFiletype.CurrentCell.ColumnIndex == ColumnFiletypeApplication.Index) {
                if (e.Control is ComboBox cb) {
                    // DropDown makes the combo editable, and autocomplete is off so typed text is
                    // not changed while typing.
                    cb.DropDownStyle = ComboBoxStyle.DropDown;
                    cb.AutoCompleteMode = AutoCompleteMode.None;
                }
            }
        } catch (Exception ex) {
            MessageBox.Show("Error on EditingControl: " + ex.Message);
        }
    }

    /// <summary>
    /// Handles Enter in the file-type grid's application column: it commits the combo text, ends
    /// editing and moves to the next column, recalculating every row, or on the last column moves
    /// to the first cell of the next row. For example, Enter in column 2 of a 5-column grid moves
    /// to column 3.
    /// </summary>
    protected override bool ProcessCmdKey(ref Message msg, Keys keyData) {
        // Verifica se il tasto premuto è INVIO
        if ((keyData & Keys.KeyCode) == Keys.Return) {
            // While a cell is being edited, focus is on the editing control rather than on the
            // grid, so both cases are checked.
            if (dataGridViewFiletype.Focused || dataGridViewFiletype.EditingControl != null) {
                DataGridViewCell currentCell = dataGridViewFiletype.CurrentCell;

                // INVIO ENTRO LA SOLA COLONNA COMBO BOX ApplicationCombo (terzo campo)
                if (currentCell != null && currentCell.ColumnIndex == ColumnFiletypeApplication.Index) {
                    // The trimmed typed text is written before EndEdit so that a value not yet in
                    // the list is not lost.
                    if (dataGridViewFiletype.EditingControl is ComboBox cb) {
                        // Fix custom values
                        currentCell.Value = cb.Text.Trim();
                    }

                    // Editing is ended before the current cell moves.
                    dataGridViewFiletype.EndEdit();

                    // The current cell's column and row are captured before the move changes which
                    // cell is current.
                    int nextCol = currentCell.ColumnIndex + 1;
                    int curRow = currentCell.RowIndex;

                    // The recalculation runs only when there is a next column to move to.
                    if (nextCol < dataGridViewFiletype.Columns.Count) {
                        dataGridViewFiletype.CurrentCell = dataGridViewFiletype[nextCol, curRow];
                        // calcolo globale celle
                        EseguiRicalcoloGlobale();
                    } else {
                        // On the last column of the last row the selection stays where it is.
                        if (curRow < dataGridViewFiletype.Rows.Count - 1) {
                            dataGridViewFiletype.CurrentCell = dataGridViewFiletype[0, curRow + 1];
                        }
                    }

                    // Returning true consumes Enter, so the grid's default move down one row does
                    // not happen as well.
                    return true;
                }
            }
        }

        // Every other key, and Enter outside this column, gets the default handling.
        return base.ProcessCmdKey(ref msg, keyData);
    }

    // metodo che valida anche quando l'utente usa il tasto INVIO, lo usiamo senza più gestirlo sopra e richiamando
    // il curre ql metodo da ogni tabella: sopprattutto in Registry.cs:dataGridViewReg_CellEndEdit
    private void dataGridViewFiletype_RowValidated(object sender, DataGridViewCellEventArgs e) {
        // Guards against a row index outside the grid.
        if (e.RowIndex < 0 || e.RowIndex >= dataGridViewFiletype.Rows.Count) return;
        // The placeholder row for new entries is skipped.
        if (dataGridViewFiletype.Rows[e.RowIndex].IsNewRow) return;

        // FIX VISUALE: Se l'utente sta premendo Enter adesso, forza l'uscita immediata dalla modalità edit
        // per non mandare a schermo la scritta residua nella cella prima che il refresh parta
        if (dataGridViewFiletype.IsCurrentCellInEditMode) {
            // Ending the edit first makes the recalculation below work on committed values.
            dataGridViewFiletype.EndEdit();
        }

        // Ricalcoliamo TUTTE le righe della griglia ogni volta che una riga esce dallo stato di "modifica"
        EseguiRicalcoloGlobale();
    }

    /// <summary>
    /// Calls setValueList on the application cell of every real row. Each row has its own try, so
    /// one failing row is logged and the rest are still processed.
    /// </summary>
    private void EseguiRicalcoloGlobale() {
        try {
            // Scansioniamo tutte le righe presenti nella griglia
            foreach (DataGridViewRow row in dataGridViewFiletype.Rows) {
                // The new-entry placeholder row is skipped.
                if (row.IsNewRow) continue;

                try {
                    // The cell is looked up by column name, so the recalculation does not depend
                    // on the column's position.
                    setValueList(row.Cells["ColumnFiletypeApplication"]);
                } catch (Exception exRow) {
                    // A failing row is logged with its message, and the scan goes on to the next
                    // row.
                    LogWriter.LogWrite(LogType.Error, "Row validation error in global recalculation: " + exRow.Message);
                }
            }
        } catch (Exception ex) {
            // An error in the scan itself is logged, and the remaining rows are not processed.
            LogWriter.LogWrite(LogType.Error, "General error in the recalculation cycle: " + ex.Message);
        }
    }
}
