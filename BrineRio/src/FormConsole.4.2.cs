/*
 * Lets the user edit the set of configuration containers and keeps the files that depend on them
 * consistent: the container list, the per-container Menu and Settings nodes, and the agents file.
 * The combo box's DataTable is the shared state. GestisciConfigurazione diffs it against the
 * dialog's result to find new and deleted containers, then rebinds it. saveMenu reads the selected
 * row to decide which container's Menu node to replace. The container file is written first, and
 * the ids it receives are the ones the menu, settings and agents steps then use. The sync helpers
 * each push one file to a server, and the redraw methods rebuild the tree from the saved menu
 * file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Collections;
using System.Drawing;
using IconExtractor;
using Garnelix;
using System.Xml.Linq;
using System.Data;
using System.DirectoryServices.AccountManagement;

public partial class FormConsole : System.Windows.Forms.Form
{
    /// <summary>
    /// Runs the container dialog on a copy of the combo's table and, only on OK, persists the
    /// result. Any exception not caught by an inner block ends in the outer catch, where it is only
    /// logged.
    /// </summary>
    public void GestisciConfigurazione()
    {
        try
        {
            // --- MANTRA DI SERIALIZZAZIONE PRE-MODIFICA ---
            // 1. Catturiamo la mappatura storica originale dalla UI PRIMA di aprire il manager (guardia avanzata)
            DataTable origDT = comboBoxConfiguration.DataSource as DataTable;
            // Without a DataTable behind the combo there is nothing to diff against, so the method
            // does nothing.
            if (origDT == null) return;
            // Snapshot of name-to-id taken before the dialog edits anything; new containers are
            // later found by diffing names against it, deletions by diffing ids. Names compare
            // case-insensitively, and a duplicate name (ignoring case) among the rows makes
            // ToDictionary throw, which lands in the outer catch and aborts the whole operation.
            Dictionary<string, int> containersBeforeMap = origDT.AsEnumerable()
                                                                .Where(r => r.RowState != DataRowState.Deleted && r["ConfigurationId"] != DBNull.Value)
                                                                .ToDictionary(r => r["ConfigurationName"].ToString(),
                                                                              r => Convert.ToInt32(r["ConfigurationId"]),
                                                                              StringComparer.OrdinalIgnoreCase);

            // Catturiamo il nome del contenitore attualmente selezionato per preservare la selezione
            string selectedConfigName = "Default";
            // When the combo has no ValueMember binding, SelectedValue is the bound DataRowView
            // itself. Otherwise it holds the id, which is matched below against each row's id as
            // text. If neither path finds a row, the remembered name stays "Default".
            DataRowView currentRow = comboBoxConfiguration.SelectedValue as DataRowView;
            if (currentRow != null)
                selectedConfigName = currentRow["ConfigurationName"].ToString();
            else if (comboBoxConfiguration.SelectedValue != null)
            {
                // Both sides are compared as strings, so an id of 3 matches a SelectedValue of 3
                // whether it is boxed as a number or as text.
                DataRow sr = origDT.AsEnumerable().FirstOrDefault(r => r["ConfigurationId"].ToString() == comboBoxConfiguration.SelectedValue.ToString());
                if (sr != null) selectedConfigName = sr["ConfigurationName"].ToString();
            }

            // The dialog edits this copy, so origDT, the snapshot above and the combo stay as they
            // were until the rebinding at the end. A cancelled dialog therefore changes nothing.
            DataTable dt = origDT.Copy();
            // The agents file is both handed to the dialog and loaded and rewritten in step 6, so
            // it must exist before the dialog opens.
            string systemConfigFile = Path.Combine(configDir, agentsFileName);

            if (!File.Exists(systemConfigFile)) return;

            // The dialog edits dt in place. ClonedContainers and ActiveAgents are read from it
            // after it closes, and before it is disposed at the end of this block.
            using (ManageContainer mc = new ManageContainer(dt, systemConfigFile))
            {
                if (mc.ShowDialog() == DialogResult.OK)
                {
                    // --- POST-ELABORAZIONE PERSISTENZA CENTRALIZZATA ---

                    List<string> validContainers = dt.AsEnumerable()
                                                    .Where(r => r.RowState != DataRowState.Deleted)
                                                    .Select(r => r["ConfigurationName"].ToString())
                                                    .ToList();

                    // 2. Convertiamo i rinominati finali in una variabile di chiusura sicura per le lambda
                    Dictionary<string, string> localRenamedMap = mc.RenamedContainers;

                    // --- Calcoliamo le vere eliminazioni reali confrontando il pre-stato ---
                    List<int> deletedContainerIds = containersBeforeMap.Where(kvp => !dt.AsEnumerable().Any(r => r.RowState != DataRowState.Deleted && r["ConfigurationId"] != DBNull.Value && Convert.ToInt32(r["ConfigurationId"]) == kvp.Value))
                                                                       .Select(kvp => kvp.Value)
                                                                       .ToList();

                    // A renamed container shows up here as new under its new name, because this
                    // diff is by name only; it is not among the deletions, which are found by id.
                    List<string> brandNewContainers = validContainers.Where(name => !containersBeforeMap.ContainsKey(name)).ToList();

                    // 3. Save Container File with CREATIVE ASSIGNMENT OF UNIQUE IDs
                    string containerPath = Path.Combine(configDir, containerFileName);
                    // The container file is rebuilt from scratch out of dt, so deleted containers
                    // simply vanish from it. Example: before the dialog Default=0, A=1, B=2. The
                    // user deletes B and adds C. The deletions are [2], the new names are [C], and
                    // C gets id 3.
                    XDocument containerDoc = new XDocument(new XElement("root"));

                    // A. Individuiamo l'ID più grande finora presente nel DataTable to fare da base counter
                    int maxKnownId = Math.Max(0, containersBeforeMap.Values.DefaultIfEmpty(0).Max());
                    // Base for new ids is the highest id known before or after the dialog. An id
                    // freed by a deletion in this session is therefore not reused; e.g. ids 0,1,2
                    // with 2 deleted gives the next new container id 3.
                    foreach (DataRow row in dt.Rows)
                    {
                        // Rows that have no id yet are skipped here and receive one in the next
                        // loop.
                        if (row.RowState != DataRowState.Deleted && row["ConfigurationId"] != DBNull.Value)
                        {
                            int currentId = Convert.ToInt32(row["ConfigurationId"]);
                            if (currentId > maxKnownId) maxKnownId = currentId;
                        }
                    }

                    // B. Scansioniamo il DataTable finale in memoria e assegnamo ID univoci ai nuovi container,
                    // e identifichiamo il bug specifico delle righe residue incomplete che hanno ID '0'
                    foreach (DataRow row in dt.Rows)
                    {
                        // Reading a field of a row in the Deleted state throws, so deleted rows
                        // are skipped here and in the write loop.
                        if (row.RowState == DataRowState.Deleted) continue;

                        string cName = row["ConfigurationName"].ToString();

                        // Caso A: ID Zero o null ma non marcato strutturalmente come clone
                        if (row["ConfigurationId"] != DBNull.Value && Convert.ToInt32(row["ConfigurationId"]) == 0)
                        {
                            // An id that is already 0 is written back as 0, so that row keeps id 0
                            // and is never given a fresh one.
                            row["ConfigurationId"] = 0; // Riconosciuto universalmente come Default 0 silente
                        }
                        // Caso B: Valore Vuoto/Null (Container del Manage appena creato senza clonazione)
                        else if (row["ConfigurationId"] == DBNull.Value)
                        {
                            // New ids are handed out in row order, counting up from maxKnownId.
                            // With a highest id of 4 and two new rows, the first gets 5 and the
                            // second 6.
                            maxKnownId += 1; // Incrementiamo con certezza per dargli un ID univoco diretto!
                            row["ConfigurationId"] = maxKnownId;
                            LogWriter.LogWrite(String.Format("Assigned new unique ConfigurationId [{0}] to container: '{1}'", maxKnownId, cName));
                        }
                    }

                    // C. Ora scriviamo a video l'XML fidandoci ciecamente dei veri ID appena consolidati nel DataTable
                    foreach (DataRow row in dt.Rows)
                    {
                        if (row.RowState == DataRowState.Deleted) continue;

                        // Every non-deleted row now has an id, so this conversion never meets
                        // DBNull.
                        int finalContainerId = Convert.ToInt32(row["ConfigurationId"]);
                        string finalConfigName = row["ConfigurationName"].ToString();

                        // Each container becomes a Configuration element under root, holding
                        // ConfigurationId and ConfigurationName children.
                        containerDoc.Root.Add(new XElement("Configuration",
                                new XElement("ConfigurationId", finalContainerId),
                                new XElement("ConfigurationName", finalConfigName)));
                    }

                    // SCRITTURA FISICA DELL'XML CON SALVATAGGIO DIRETTO SU DISCO
                    try
                    {
                        // A failed save is logged and stops the menu, settings, agents and sync
                        // steps.
                        containerDoc.Save(containerPath);
                    }
                    catch (Exception exC)
                    {
                        LogWriter.LogWrite(LogType.Error, "Error saving Container XML with unique IDs: " + exC.Message);
                        return;
                    }

                    // --- MAPPA LATO CONSUMER: Leggiamo gli ID che abbiamo appena confermato come sicuri su scrittura ---
                    Dictionary<string, int> containersAfterMap = dt.AsEnumerable()
                                                                   .Where(r => r.RowState != DataRowState.Deleted && r["ConfigurationId"] != DBNull.Value)
                                                                   .ToDictionary(r => r["ConfigurationName"].ToString(),
                                                                                 r => Convert.ToInt32(r["ConfigurationId"]),
                                                                                 StringComparer.OrdinalIgnoreCase);

                    // 4. Creazione struttura XML per Menu e Settings SENZA DUPLICARE IL CONTENUTO DEL VECCHIO
                    if (brandNewContainers.Count > 0)
                    {
                        // Usiamo il dizionario dei cloni catturato dal dialog
                        Dictionary<string, string> clonedMap = mc.ClonedContainers;

                        // Menu nodes for new containers are added only when the menu file already
                        // exists. Otherwise this step does nothing.
                        string menuPath = Path.Combine(configDir, menuFileName);
                        if (File.Exists(menuPath))
                        {
                            try
                            {
                                // The document is changed in memory and saved once after the loop.
                                // An exception partway through is logged and leaves the file as it
                                // was, and the settings step still runs.
                                XDocument menuDoc = XDocument.Load(menuPath);

                                foreach (string nCont in brandNewContainers)
                                {
                                    // This lookup cannot miss: each new name comes from a
                                    // non-deleted row, and every such row has an id by now.
                                    int newId = containersAfterMap[nCont];

                                    // Se per qualche motivo il Menu del target esiste già nell'XML, non lo ricreiamo o sovrascriviamo
                                    if (menuDoc.Root.Elements("Menu").Any(m => m.Attribute("containerId") != null && m.Attribute("containerId").Value == newId.ToString()))
                                    {
                                        // An existing Menu node for that id is kept unchanged
                                        // rather than replaced.
                                        continue;
                                    }

                                    // The clone branch needs both a source name from the dialog
                                    // and that source still present after the dialog. A source
                                    // deleted in the same session has no id here, so the new
                                    // container gets an empty Menu.
                                    int sourceIdMenu;
                                    string sourceConfigMenu;

                                    // Se il container è un clone, estraiamo la versione originale e clonalo infilandola nel tree!
                                    if (clonedMap.TryGetValue(nCont, out sourceConfigMenu) && containersAfterMap.TryGetValue(sourceConfigMenu, out sourceIdMenu))
                                    {
                                        // The source's Menu is found by comparing its containerId
                                        // attribute as text, and the first match is used.
                                        XElement originalMenu = menuDoc.Root.Elements("Menu")
                                                                            .FirstOrDefault(m => m.Attribute("containerId") != null && m.Attribute("containerId").Value == sourceIdMenu.ToString());

                                        // Se il vecchio menu è stato trovato, cloniamo l'intero sottoalbero in memoria
                                        if (originalMenu != null)
                                        {
                                            // The XElement copy constructor copies the whole
                                            // subtree, so renumbering the copy leaves the source
                                            // node untouched.
                                            XElement clonedMenu = new XElement(originalMenu);
                                            clonedMenu.SetAttributeValue("containerId", newId);

                                            // Tentativo pulizia eventuale vecchio schema sporco legacy
                                            if (clonedMenu.Attribute("container") != null)
                                            {
                                                // The old attribute must go, because saveMenu
                                                // deletes every Menu node that still carries it.
                                                clonedMenu.Attribute("container").Remove();
                                            }

                                            menuDoc.Root.Add(clonedMenu);
                                            LogWriter.LogWrite(String.Format("Cloned Menu layout from ID '{0}' to ID '{1}'", sourceIdMenu, newId));
                                        }
                                        else
                                        {
                                            // Fallback su nuovo vuoto se il vecchio non era raggiungibile
                                            menuDoc.Root.Add(new XElement("Menu", new XAttribute("containerId", newId)));
                                            // Reached when the source container still exists but
                                            // has no Menu node in the file.
                                            LogWriter.LogWrite(String.Format("Initialized empty Menu layout for new containerId: {0}", newId));
                                        }
                                    }
                                    else
                                    {
                                        // Container Standard Nuovi di pacca --> Crei menu vuoto fresco
                                        menuDoc.Root.Add(new XElement("Menu", new XAttribute("containerId", newId)));
                                        LogWriter.LogWrite(String.Format("Initialized empty Menu layout for new containerId: {0}", newId));
                                    }
                                }
                                // The file is saved even when every new container was skipped
                                // because a node already existed.
                                menuDoc.Save(menuPath);
                            }
                            catch (Exception exM) { LogWriter.LogWrite(LogType.Error, "Error initializing Menu structure: " + exM.Message); }
                        }

                        // Stesse identiche dinamiche per Settings.xml Lato Gestione Variabili/Diritti/Ambienti
                        string settingsPath = Path.Combine(configDir, settingsFileName);
                        // As with the menu, Settings nodes are added only to a settings file that
                        // already exists. A failure is logged and leaves that file unchanged.
                        if (File.Exists(settingsPath))
                        {
                            try
                            {
                                XDocument setDoc = XDocument.Load(settingsPath);

                                foreach (string nCont in brandNewContainers)
                                {
                                    int newId = containersAfterMap[nCont];

                                    // Evitiamo la corruzione di Settings se esiste già
                                    if (setDoc.Root.Elements("Settings").Any(s => s.Attribute("containerId") != null && s.Attribute("containerId").Value == newId.ToString()))
                                    {
                                        continue;
                                    }

                                    int sourceIdSettings;
                                    string sourceConfigSettings;

                                    // Same rule as for menus: the source's Settings are copied
                                    // only when the source survived the dialog and has a Settings
                                    // node. Otherwise the default template is used.
                                    if (clonedMap.TryGetValue(nCont, out sourceConfigSettings) && containersAfterMap.TryGetValue(sourceConfigSettings, out sourceIdSettings))
                                    {
                                        XElement originalSettings = setDoc.Root.Elements("Settings")
                                                                               .FirstOrDefault(s => s.Attribute("containerId") != null && s.Attribute("containerId").Value == sourceIdSettings.ToString());

                                        if (originalSettings != null)
                                        {
                                            // A deep copy of the source's Settings subtree,
                                            // renumbered and stripped of the old container
                                            // attribute just as the menu copy is.
                                            XElement clonedSettings = new XElement(originalSettings);
                                            clonedSettings.SetAttributeValue("containerId", newId);

                                            if (clonedSettings.Attribute("container") != null)
                                            {
                                                clonedSettings.Attribute("container").Remove();
                                            }

                                            setDoc.Root.Add(clonedSettings);
                                            LogWriter.LogWrite(String.Format("Cloned full Settings from ID '{0}' to ID '{1}'", sourceIdSettings, newId));
                                        }
                                        else
                                        {
                                            // Inizializza completo standard se il padre non ritrovato
                                            XElement standardSettings = new XElement("Settings",
                                                    new XAttribute("containerId", newId),
                                                    new XElement("LogsHistory", new XElement("Days", "30")),
                                                    new XElement("PrintSettings", new XElement("Enable", "False"), new XElement("Delay", "30")),
                                                    new XElement("DebugLogon", new XElement("Enable", "False")),
                                                    new XElement("DebugFullVerbose", new XElement("Enable", "False")),
                                                    new XElement("PathStartMenu", new XElement("Value", "")),
                                                    new XElement("DiscMapDrvLogon", new XElement("Enable", "False")),
                                                    new XElement("FirstLogonDetection", new XElement("Enable", "False"), new XElement("Message", "")),
                                                    new XElement("RunForAdministrators", new XElement("Enable", "False")),
                                                    new XElement("DaysBeforeExpiration", new XElement("MessageWarning", ""), new XElement("DaysWarning", "0")),
                                                    new XElement("Theme", new XElement("Value", "Default")));

                                            // The template sets a 30-day log history, printing off
                                            // with a delay of 30, the debug flags off, an empty
                                            // start-menu path and empty messages, zero warning
                                            // days and the Default theme. The non-clone branch
                                            // below builds the same content.
                                            setDoc.Root.Add(standardSettings);
                                            LogWriter.LogWrite(String.Format("Initialized standard parametrized settings for new containerId: {0}", newId));
                                        }
                                    }
                                    else
                                    {
                                        // Creazione standard Default completa per tutti gli altri nuovi container
                                        XElement standardSettings = new XElement("Settings",
                                                new XAttribute("containerId", newId),
                                                new XElement("LogsHistory", new XElement("Days", "30")),
                                                new XElement("PrintSettings", new XElement("Enable", "False"), new XElement("Delay", "30")),
                                                new XElement("DebugLogon", new XElement("Enable", "False")),
                                                new XElement("DebugFullVerbose", new XElement("Enable", "False")),
                                                new XElement("PathStartMenu", new XElement("Value", "")),
                                                new XElement("DiscMapDrvLogon", new XElement("Enable", "False")),
                                                new XElement("FirstLogonDetection", new XElement("Enable", "False"), new XElement("Message", "")),
                                                new XElement("RunForAdministrators", new XElement("Enable", "False")),
                                                new XElement("DaysBeforeExpiration", new XElement("MessageWarning", ""), new XElement("DaysWarning", "0")),
                                                new XElement("Theme", new XElement("Value", "Default")));

                                        setDoc.Root.Add(standardSettings);
                                        LogWriter.LogWrite(String.Format("Initialized standard parametrized settings for new containerId: {0}", newId));
                                    }
                                }
                                setDoc.Save(settingsPath);
                            }
                            catch (Exception exS) { LogWriter.LogWrite(LogType.Error, "Error initializing new Settings structure: " + exS.Message); }
                        }
                    }

                    // 5. RIMOZIONE XML PROATTIVA DEI CONTAINER CANCELLATI
                    if (deletedContainerIds.Count > 0)
                    {
                        // Removal also needs an existing, non-empty menu file. An empty file is
                        // skipped rather than loaded.
                        string menuPath = Path.Combine(configDir, menuFileName);
                        if (File.Exists(menuPath) && new FileInfo(menuPath).Length > 0)
                        {
                            try
                            {
                                XDocument menuDoc = XDocument.Load(menuPath);
                                bool menuChanged = false;
                                foreach (int idToDelete in deletedContainerIds)
                                {
                                    // Only the first Menu node carrying each deleted id is
                                    // removed.
                                    XElement mNode = menuDoc.Root.Elements("Menu").FirstOrDefault(m => m.Attribute("containerId") != null && m.Attribute("containerId").Value == idToDelete.ToString());
                                    if (mNode != null)
                                    {
                                        mNode.Remove();
                                        menuChanged = true;
                                    }
                                }
                                // The file is rewritten only when at least one node was actually
                                // removed.
                                if (menuChanged) menuDoc.Save(menuPath);
                            }
                            catch (Exception exM) { LogWriter.LogWrite(LogType.Error, "Error cleaning removed Menu XML: " + exM.Message); }
                        }
                    }

                    if (deletedContainerIds.Count > 0)
                    {
                        // Settings cleanup follows the menu rules: a non-empty existing file only,
                        // the first matching node per id removed, and a save only when something
                        // changed.
                        string settingsPath = Path.Combine(configDir, settingsFileName);
                        if (File.Exists(settingsPath) && new FileInfo(settingsPath).Length > 0)
                        {
                            try
                            {
                                XDocument setDoc = XDocument.Load(settingsPath);
                                bool setChanged = false;
                                foreach (int idToDelete in deletedContainerIds)
                                {
                                    XElement sNode = setDoc.Root.Elements("Settings").FirstOrDefault(s => s.Attribute("containerId") != null && s.Attribute("containerId").Value == idToDelete.ToString());
                                    if (sNode != null)
                                    {
                                        sNode.Remove();
                                        setChanged = true;
                                    }
                                }
                                if (setChanged) setDoc.Save(settingsPath);
                            }
                            catch (Exception exS) { LogWriter.LogWrite(LogType.Error, "Error cleaning removed Settings XML: " + exS.Message); }
                        }
                    }

                    // 6. Aggiorna il file di configurazione Agent (Map container e posizioni locali agenti)
                    XDocument doc = XDocument.Load(systemConfigFile);
                    // The agents file is loaded just before this try. A failure to load it
                    // therefore falls to the outer catch and skips both the rebinding and
                    // SyncConfigurations. A failure inside this try is logged, and the sync still
                    // runs.
                    try
                    {
                        // Mappatura aggiornata e coerente del DataTable finale esportato dal Dialog
                        Dictionary<string, int> finalDialogMap = dt.AsEnumerable()
                                                                   .Where(r => r.RowState != DataRowState.Deleted && r["ConfigurationId"] != DBNull.Value)
                                                                   .ToDictionary(r => r["ConfigurationName"].ToString(),
                                                                                 r => Convert.ToInt32(r["ConfigurationId"]),
                                                                                 StringComparer.OrdinalIgnoreCase);

                        // These are the ids still in use after the dialog. An agent pointing at
                        // any other id loses its ContainerId element below.
                        List<int> validIds = finalDialogMap.Values.ToList();

                        // --- NUOVA LOGICA ESPLICITA E RESILIENTE: MAC AGENT CHIUSURA DINAMICA ---
                        List<string> activeMacs = new List<string>();
                        // A null ActiveAgents leaves this list empty, and then every agent that
                        // has a MAC address is removed below.
                        if (mc.ActiveAgents != null)
                        {
                            foreach (ManageContainer.AgentDisplayItem agDraw in mc.ActiveAgents)
                            {
                                if (agDraw != null && !String.IsNullOrEmpty(agDraw.MacAddress))
                                {
                                    // Both sides are trimmed, so stray whitespace does not make an
                                    // agent look inactive. The match itself is still
                                    // case-sensitive.
                                    activeMacs.Add(agDraw.MacAddress.Trim());
                                }
                            }
                        }

                        // ToList snapshots the Agent elements so they can be removed while
                        // looping.
                        foreach (var agent in doc.Root.Elements("Agent").ToList())
                        {
                            // An agent with no MacAddress element, or an empty one, is never
                            // removed here and goes on to the container checks.
                            string agentMac = (agent.Element("MacAddress") != null) ? agent.Element("MacAddress").Value.Trim() : "";

                            // PULIZIA CHIAVE A CHIUSURA:
                            // Se l'agente non è elencato a schermo del Manager con quel MAC esatto, si cancella per sempre
                            if (!String.IsNullOrEmpty(agentMac) && !activeMacs.Contains(agentMac))
                            {
                                // A removed agent gets no container remapping.
                                agent.Remove();
                            }
                            // Trasformazione legacy dei vecchi nomi in nuovi ID numerici interi
                            else if (agent.Element("ContainerName") != null)
                            {
                                // The old agent form names its container instead of numbering it.
                                // The name is looked up case-insensitively: "sales" with a
                                // container "Sales" of id 5 becomes ContainerId 5. An unknown name
                                // is dropped with no replacement, which leaves the agent with no
                                // container element at all.
                                string agContName = agent.Element("ContainerName").Value;
                                int mappedId;
                                if (finalDialogMap.TryGetValue(agContName, out mappedId))
                                {
                                    agent.Add(new XElement("ContainerId", mappedId));
                                    agent.Element("ContainerName").Remove();
                                }
                                else
                                {
                                    agent.Element("ContainerName").Remove();
                                }
                            }
                            // Validazione rigida: Se l'agente punta a un ContainerId fisico che non esiste più nella stringa finale, lo orfanizza a 0
                            else if (agent.Element("ContainerId") != null)
                            {
                                int currentAgentContId;
                                // A ContainerId that is not a number is left as it is.
                                if (Int32.TryParse(agent.Element("ContainerId").Value, out currentAgentContId))
                                {
                                    if (!validIds.Contains(currentAgentContId))
                                    {
                                        // Non svuotiamo il nodo a esattamente 0 per ottimizzare l'XML, lo lasciamo vergine (Root originario)
                                        agent.Element("ContainerId").Remove();
                                    }
                                }
                            }
                        }
                        // The agents file is saved even when no agent changed.
                        doc.Save(systemConfigFile);

                        // --- CRITICO: FORZIAMO L'HOT-RELOAD IN MEMORIA SINCRONO ---
                        dt.AcceptChanges();
                        // AcceptChanges, just above, drops the deleted rows and marks the rest
                        // unchanged. The rebound table therefore lists the same rows, in the same
                        // order, as the container file just written. saveMenu relies on that order
                        // matching the combo's indices. Setting DataSource to null first makes the
                        // combo bind to dt afresh.
                        comboBoxConfiguration.DataSource = null;
                        comboBoxConfiguration.DataSource = dt;
                        comboBoxConfiguration.DisplayMember = "ConfigurationName";
                        comboBoxConfiguration.ValueMember = "ConfigurationId";

                        // The check against validContainers is case-sensitive, while
                        // FindStringExact is not. A selected container that was renamed or deleted
                        // falls back to index 0.
                        if (!String.IsNullOrEmpty(selectedConfigName) && validContainers.Contains(selectedConfigName))
                            comboBoxConfiguration.SelectedIndex = comboBoxConfiguration.FindStringExact(selectedConfigName);
                        else
                            comboBoxConfiguration.SelectedIndex = 0;
                    }
                    catch (Exception exA)
                    {
                        LogWriter.LogWrite(LogType.Error, "Error saving Agents XML: " + exA.Message);
                    }

                    // 6. Sincronizzazioni Server-Client Centralizzate
                    SyncConfigurations();
                }
            }
        }
        catch (Exception exM)
        {
            // Also catches a duplicate container name, which makes one of the ToDictionary calls
            // throw.
            LogWriter.LogWrite(LogType.Error, "Exception on GestisciConfigurazione(): " + exM.Message);
        }
    }

    /// <summary>
    /// Pushes the container file to one server through Garnelix.TcpSyncSend and returns the
    /// sender's result. Any exception from building the sender or from sending is logged and
    /// reported as false.
    /// </summary>
    private bool syncContainerFileOnServer(string serverIp)
    {
        try
        {
            Garnelix.TcpSyncSend tSync = new Garnelix.TcpSyncSend(configDir, LogWriter, serverPortInt, serverIp, 10000);
            return tSync.singleSendForConsole(containerFileName, false);
        }
        catch (Exception e)
        {
            LogWriter.LogWrite(LogType.Error, "SYNC CONTAINER FILE ERROR: " + e.Message);
            return false;
        }
    }

    /// <summary>
    /// Same as the container sync, but sends agentsFileName.
    /// </summary>
    private bool syncAgentsFileOnServer(string serverIp)
    {
        try
        {
            Garnelix.TcpSyncSend tSync = new Garnelix.TcpSyncSend(configDir, LogWriter, serverPortInt, serverIp, 10000);
            return tSync.singleSendForConsole(agentsFileName, false);
        }
        catch (Exception e)
        {
            LogWriter.LogWrite(LogType.Error, "SYNC AGENTS FILE ERROR: " + e.Message);
            return false;
        }
    }

    /// <summary>
    /// Same as the container sync, but sends settingsFileName. None of these three helpers sends
    /// the menu file.
    /// </summary>
    private bool syncSettingsFilesOnServer(string serverIp)
    {
        try
        {
            Garnelix.TcpSyncSend tSync = new Garnelix.TcpSyncSend(configDir, LogWriter, serverPortInt, serverIp, 10000);
            return tSync.singleSendForConsole(settingsFileName, false);
        }
        catch (Exception e)
        {
            LogWriter.LogWrite(LogType.Error, "SYNC SETTINGS FILE ERROR: " + e.Message);
            return false;
        }
    }

    /// <summary>
    /// Rewrites the selected container's Menu node from the tree and leaves every other container's
    /// node in the file. It then redraws the tree from the saved file. On any exception it logs,
    /// sets the label to an error text and returns false. On success this method leaves the label
    /// at "Saving...".
    /// </summary>
    private Boolean saveMenu(Label labelMenuAutoSave)
    {
        LogWriter.LogWrite("Save menu: start");
        if (labelMenuAutoSave != null)
        {
            labelMenuAutoSave.Text = "Saving...";
        }
        try
        {
            // --- STEP 1: Identify target container (Supporta fallback automatico in caso di migrazione XML legacy) ---
            int currentContainerId = 0;
            // When set, the Menu node is filled from Applications found in the XML instead of from
            // the tree, and the tree is not redrawn afterwards.
            bool isLegacyUpgradeFlow = false;

            // Both conditions must hold. A bound table with no selection also takes the migration
            // branch below.
            if (comboBoxConfiguration.SelectedIndex != -1 && comboBoxConfiguration.DataSource != null)
            {
                DataTable cfgDataTable = comboBoxConfiguration.DataSource as DataTable;
                if (cfgDataTable != null)
                {
                    if (comboBoxConfiguration.SelectedIndex < cfgDataTable.Rows.Count)
                    {
                        // The row is taken by index into the table, which assumes the combo lists
                        // the table's rows in table order. A deleted row, or one with no id,
                        // leaves the target at 0.
                        DataRow selectedRow = cfgDataTable.Rows[comboBoxConfiguration.SelectedIndex];
                        if (selectedRow.RowState != DataRowState.Deleted && selectedRow["ConfigurationId"] != DBNull.Value)
                        {
                            currentContainerId = Convert.ToInt32(selectedRow["ConfigurationId"]);
                        }
                    }
                }
                else if (comboBoxConfiguration.SelectedValue != null)
                {
                    // For a data source that is not a DataTable, the selected value is parsed
                    // instead. A non-numeric value leaves the target at 0.
                    int idParsed;
                    if (Int32.TryParse(comboBoxConfiguration.SelectedValue.ToString(), out idParsed))
                    {
                        currentContainerId = idParsed;
                    }
                }
            }
            else
            {
                // Flusso iniziale a caldo subito dopo il backup in memoria (la combo non è stata ancora caricata nel Form)
                LogWriter.LogWrite("ComboBox not initialized yet. Defaulting target containerId to 0 for initial migration.");
                currentContainerId = 0;
                isLegacyUpgradeFlow = true;
            }

            LogWriter.LogWrite(String.Format("Target containerId determined for menu saving: {0}", currentContainerId));

            // --- STEP 2: Load existing XML in memory to preserve other untouched containers ---
            string menuPath = Path.Combine(configDir, menuFileName);
            List<XElement> preservedLegacyApps = new List<XElement>();

            XDocument menuDoc;
            // A missing or empty file starts from a fresh root element.
            if (File.Exists(menuPath) && new FileInfo(menuPath).Length > 0)
            {
                try
                {
                    // --- FUNZIONE MIGRAZIONE XML (WORKAROUND LEGACY TEMPORANEO) ---
                    XDocument legacyCheckerDoc = XDocument.Load(menuPath);
                    // A root not named "root" (in any case) is treated as the old layout and
                    // replaced by a new root. Only when the old root is Menu are its Applications
                    // kept, and they are used only in the migration flow. All other old content is
                    // gone once the file is saved.
                    if (legacyCheckerDoc.Root != null && !String.Equals(legacyCheckerDoc.Root.Name.LocalName, "root", StringComparison.OrdinalIgnoreCase))
                    {
                        LogWriter.LogWrite("Old Menu XML layout detected. Migrating historical elements to 'root' structure...");
                        menuDoc = new XDocument(new XElement("root"));
                        if (String.Equals(legacyCheckerDoc.Root.Name.LocalName, "Menu", StringComparison.OrdinalIgnoreCase))
                        {
                            preservedLegacyApps = legacyCheckerDoc.Root.Elements("Applications").ToList();
                        }
                    }
                    else
                    {
                        menuDoc = legacyCheckerDoc;
                    }
                }
                catch (Exception fallbackEx)
                {
                    // An unparsable file is replaced by a fresh root that is saved below, so every
                    // container's menu it held is lost.
                    LogWriter.LogWrite(LogType.Error, "Error loading XML, creating fresh root: " + fallbackEx.Message);
                    menuDoc = new XDocument(new XElement("root"));
                }
            }
            else
            {
                menuDoc = new XDocument(new XElement("root"));
            }

            // --- STEP 2.5: CLEANUP SELETTIVO (LA PUNTINA DA SPILLI) ---
            // Rimuoviamo SOLO i nodi <Menu> sprovvisti di containerId o che riportano il vecchio attributo errato 'container="..."'
            if (menuDoc.Root != null)
            {
                // A node with the container attribute is removed even when it also has a
                // containerId. Cloned nodes in GestisciConfigurazione drop that attribute so they
                // survive this step.
                List<XElement> brokenNodes = menuDoc.Root.Elements("Menu")
                                                         .Where(x => (x.Attribute("containerId") == null || String.IsNullOrEmpty(x.Attribute("containerId").Value)) ||
                                                                     x.Attribute("container") != null)
                                                         .ToList();

                foreach (var brokenNode in brokenNodes)
                {
                    brokenNode.Remove();
                    LogWriter.LogWrite("Cleanup: Removed old or corrupted Menu node from XML.");
                }
            }

            // Now search (or recreate) the structure for the selected, validated container
            XElement currentMenuStructure = menuDoc.Root.Elements("Menu")
                                                        .FirstOrDefault(x => {
                                                            // The id is compared as a number, so an attribute of
                                                            // "03" or " 3 " matches container 3.
                                                            int val;
                                                            return x.Attribute("containerId") != null && Int32.TryParse(x.Attribute("containerId").Value, out val) && val == currentContainerId;
                                                        });

            if (currentMenuStructure != null)
            {
                // In the migration flow, an existing node for container 0 supplies the apps when
                // the old root layout gave none.
                if (isLegacyUpgradeFlow && preservedLegacyApps.Count == 0)
                {
                    preservedLegacyApps = currentMenuStructure.Elements("Applications").ToList();
                }
                // The node is removed and rebuilt rather than edited, so it ends up after every
                // other container's node in the file.
                currentMenuStructure.Remove();
            }

            // --- STEP 3: Create the new node for this container starting from memory data ---
            XElement menuStructure = new XElement("Menu", new XAttribute("containerId", currentContainerId));

            // If the migration flow found no apps anywhere, the tree is written instead, through
            // the else branch.
            if (isLegacyUpgradeFlow && preservedLegacyApps.Count > 0)
            {
                LogWriter.LogWrite(String.Format("Injecting {0} legacy applications directly from XML backup into containerId 0.", preservedLegacyApps.Count));
                foreach (XElement app in preservedLegacyApps)
                {
                    // Copies are added because the preserved elements still have a parent element.
                    menuStructure.Add(new XElement(app));
                }
            }
            else
            {
                // Iterate over tree nodes to find actual applications (isApp == true)
                List<TreeNode> allNodes = this.EnumerateAllTreeNodes<TreeNode>(this.treeViewMenu);

                foreach (TreeNode node in allNodes)
                {
                    // Only nodes with a parent whose AppModel tag is marked isApp become entries.
                    // Top-level nodes, folders and nodes with any other tag are skipped.
                    if (node.Parent != null && (node.Tag as AppModel)?.isApp == true)
                    {
                        AppModel appModel = (AppModel)node.Tag;

                        // STRUCTURE GENERATION: Add one app node per iteration to the current Menu element
                        XElement appNode = new XElement("Applications",
                                new XElement("MenuPath", appModel.menuPath),
                                new XElement("ID", appModel.appID.ToString()),
                                new XElement("Name", appModel.Name),
                                new XElement("Enable", appModel.Enable.ToString()),
                                new XElement("DskShortcut", appModel.DesktopShortcut.ToString()),
                                new XElement("DskShortcutOnce", appModel.DesktopShortcutOnce.ToString()),
                                new XElement("Description", appModel.Description),
                                new XElement("CommandLine", appModel.CommandLine),
                                new XElement("WorkingDir", appModel.WorkingDir),
                                new XElement("Parameters", appModel.Parameters),
                                new XElement("Icon", ImageToString(appModel.Img)),
                                new XElement("Permission", appModel.Permission),
                                new XElement("NotPermission", appModel.NotPermission.ToString())
                                );
                        // Each app becomes one Applications element. Its image is stored inline
                        // through ImageToString, and its Ico, when present, is also written to a
                        // file of its own.
                        menuStructure.Add(appNode);

                        if (appModel.Ico != null)
                        {
                            // Icon files are named after appID under configDir\Icons.
                            // FileMode.Create overwrites an existing file, and icon files of apps
                            // no longer in the tree are not deleted here.
                            string iconFilePath = Path.Combine(configDir, "Icons", string.Format("ICO_{0}.ICO", appModel.appID));
                            string iconDir = Path.GetDirectoryName(iconFilePath);
                            if (!Directory.Exists(iconDir)) Directory.CreateDirectory(iconDir);
                            using (FileStream fs = new FileStream(iconFilePath, FileMode.Create))
                            {
                                appModel.Ico.Save(fs);
                                LogWriter.LogWrite(appModel.Name + " icon saved");
                            }
                        }
                    }
                }
            }
            
            // Add the populated/preserved structure of the current container back to the root
            menuDoc.Root.Add(menuStructure);
            // The whole document is saved, including every other container's node loaded above.
            menuDoc.Save(menuPath);
            LogWriter.LogWrite("Save menu: end");

            if (!isLegacyUpgradeFlow)
            {
                // The tree is rebuilt from the saved file, and the node selected before is
                // assigned again afterwards. Any exception from that is swallowed, so the save
                // still returns true.
                TreeNode previousNode = treeViewMenu.SelectedNode;
                redrawMenu();
                try
                {
                    treeViewMenu.SelectedNode = previousNode;
                    if (treeViewMenu.SelectedNode != null)
                    {
                        treeViewMenu.SelectedNode.EnsureVisible();
                    }
                }
                catch { }
            }

            return true;
        }
        catch (Exception exM)
        {
            LogWriter.LogWrite(LogType.Error, "create xml: " + exM.ToString());
            if (labelMenuAutoSave != null)
            {
                labelMenuAutoSave.Text = "Error on saving menu!";
            }
            return false;
        }
    }

    /// <summary>
    /// Rebuilds the tree from the menu file under configDir.
    /// </summary>
    private void redrawMenu()
    {
        redrawMenuDinamico(Path.Combine(configDir, menuFileName));
    }

    #region UI and Utilities

    /// <summary>
    /// Rebuilds treeViewMenu from the given menu file. The image list is reset to a "Folder" image
    /// and readMenuFile fills the tree. Each top-level non-app node then goes through MoveNode, and
    /// the tree is sorted with NodeSorter and expanded again.
    /// </summary>
    private void redrawMenuDinamico(string fullFilePath)
    {
        LogWriter.LogWrite("Redraw dynamic menu: start");

        // Clearing first drops every image from earlier draws before "Folder" is added back, ahead
        // of readMenuFile.
        imageList.Images.Clear();
        Bitmap bitmapFolder = (Bitmap)new ImageConverter().ConvertFrom(Garnelix.Properties.Resources.OpenFolder);
        imageList.Images.Add("Folder", bitmapFolder);

        readMenuFile(docNode, treeViewMenu, fullFilePath);
        this.treeViewMenu.Refresh();
        this.treeViewMenu.ExpandAll();
        LogWriter.LogWrite("Redraw dynamic menu: file read completed.");

        foreach (TreeNode node in treeViewMenu.Nodes)
        {
            // The cast requires every top-level node to carry an AppModel tag.
            if (!((AppModel)node.Tag).isApp)
            {
                MoveNode(node, true);
            }
        }
        // Sorting runs after the moves, and the tree is refreshed and expanded again afterwards.
        this.treeViewMenu.TreeViewNodeSorter = (IComparer)new FormConsole.NodeSorter();
        this.treeViewMenu.Sort();
        this.treeViewMenu.Refresh();
        this.treeViewMenu.ExpandAll();
        LogWriter.LogWrite("Redraw dynamic menu: end.");
    }
    #endregion
}
