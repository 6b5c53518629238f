/*
 * Applies the edits made in the container manager to the files on disk, in a fixed order.
 * ConsolidaModifichePostForm compares the saved name-to-ID map with the edited table to find
 * deleted and new containers. It gives new rows the next free IDs, rebuilds the container file,
 * then adds or removes the matching Menu and Settings entries by containerId. It then passes the
 * same table to SalvaAgentiStatici, which turns the temporary agent file into the static agent
 * file, and SalvaAgentiDinamici trims the dynamic file against that result. The three sync methods
 * each push one file to a server and report success as a bool.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

public partial class FormConsole : Form
{
    /// <summary>
    /// The table must still carry its row states: every step filters out Deleted rows, and
    /// AcceptChanges near the end discards them, so this runs once per edit session.
    /// containersBeforeMap holds the name-to-ID pairs from before editing, and selectedValueBefore
    /// holds the name selected before editing.
    /// </summary>
    private void ConsolidaModifichePostForm(ManageContainer formManage,
        DataTable dtCopy, // Passiamo la copia della tabella
        Dictionary<string, int> containersBeforeMap,
        string selectedValueBefore,
        string MyStaticAgentsXML,
        string MyDynamicAgentsXML,
        string MyTemporaryMergedXML)
    {
        // 1. CALCOLO E SCRITTURA FILE CONTAINER.XML / MENU.XML / SETTINGS.XML
        LogWriter.LogWrite(">>> [CONSOLIDATE] Starting to write the changes to disk...");

        // Keys are old names and values are new names, as the two checks below read it. A renamed
        // container lands in neither the deleted list nor the new list, so its Menu and Settings
        // entries are left untouched.
        var renamedMap = formManage.RenamedContainers;

        // Leggiamo SOLO i nomi dalla tabella locale
        var validContainers = dtCopy.AsEnumerable()
            .Where(row => row.RowState != DataRowState.Deleted)
            .Select(row => row["ConfigurationName"].ToString()).ToList();

        // Calcoliamo gli ID dei container eliminati
        var idCancellati = containersBeforeMap.Where(kvp =>
            !validContainers.Contains(kvp.Key) &&
            !renamedMap.ContainsKey(kvp.Key) && // <--- Se è stato rinominato, non è un'eliminazione!
            !kvp.Key.Equals("Default", StringComparison.OrdinalIgnoreCase))
            .Select(kvp => kvp.Value).ToList();

        // In the same example, C is absent from the old map and is no rename target, so
        // nuoviContainers is [C]. A2 is skipped because it is the result of a rename.
        var nuoviContainers = validContainers.Where(c =>
            !containersBeforeMap.ContainsKey(c) &&
            !renamedMap.ContainsValue(c) && // <--- Se è il risultato di un rename, non è un nuovo inserimento!
            !c.Equals("Default", StringComparison.OrdinalIgnoreCase)
        ).ToList();

        // 1. SCRITTURA FILE CONTAINER.XML FINALE
        string MyContainerXML = Path.Combine(configDir, containerFileName);
        // The container file is rebuilt from the table rather than edited in place, so rows
        // deleted in the table simply vanish from it.
        XDocument containerXDoc = new XDocument(new XElement("root"));
        // 1. TROVIAMO L'ID PIÙ ALTO PRESENTE NELLA TABELLA PER NON SOVRASCRIVERE NULLA
        int lastAssignedId = 0;
        // The RowState test must come first because reading a column of a Deleted row throws. Only
        // live rows with an ID count toward the maximum.
        foreach (DataRow row in dtCopy.Rows)
        {
            if (row.RowState != DataRowState.Deleted && row["ConfigurationId"] != DBNull.Value)
            {
                int idCurrent = Convert.ToInt32(row["ConfigurationId"]);
                // Example: live IDs 0, 3 and 5 leave lastAssignedId at 5.
                if (idCurrent > lastAssignedId) lastAssignedId = idCurrent;
            }
        }
        // The IDs from before editing count too: a container deleted in this session keeps its
        // Menu and Settings nodes until the removal step below, so a new container given its ID
        // would be left without nodes of its own.
        foreach (int idBefore in containersBeforeMap.Values)
        {
            if (idBefore > lastAssignedId) lastAssignedId = idBefore;
        }

        // 2. GIRO DI ASSEGNAZIONE ID E CLONAZIONI
        foreach (DataRow row in dtCopy.Rows)
        {
            if (row.RowState == DataRowState.Deleted) continue;

            string configName = row["ConfigurationName"].ToString();

            // Se il Default ha ancora 0, glielo confermiamo come 0
            if (row["ConfigurationId"] != DBNull.Value && Convert.ToInt32(row["ConfigurationId"]) == 0)
            {
                // Rows already holding 0 keep it, rows with any other ID keep theirs, and only
                // rows with no ID get a new one.
                row["ConfigurationId"] = 0; // Assicuriamo lo zero
            }
            else if (row["ConfigurationId"] == DBNull.Value)
            {
                // Continuing the example, two rows without an ID receive 6 and 7, in table order.
                lastAssignedId++; // Incrementiamo in modo lineare
                row["ConfigurationId"] = lastAssignedId;
                LogWriter.LogWrite($">>> [ID ASSIGN] Assigned ConfigurationId [{lastAssignedId}] to container: '{configName}'");
            }
        }

        // 3. SCRITTURA FINALE SU XML
        foreach (DataRow row in dtCopy.Rows)
        {
            if (row.RowState == DataRowState.Deleted) continue;

            // Every live row has an ID by now, so Convert.ToInt32 cannot meet DBNull. Entries are
            // written in table order.
            containerXDoc.Root.Add(
                new XElement("Configuration",
                    new XElement("ConfigurationId", Convert.ToInt32(row["ConfigurationId"])),
                    new XElement("ConfigurationName", row["ConfigurationName"].ToString())
                )
            );
        }

        // A failed save is logged and stops the method before the Menu, Settings and agent files
        // are touched.
        try { containerXDoc.Save(MyContainerXML); LogWriter.LogWrite($">>> [SAVE] Container XML saved: '{MyContainerXML}'"); }
        catch (Exception ex) { LogWriter.LogWrite(LogType.Error, "Error saving Container XML: " + ex.Message); return; }

        // This map must be built after ID assignment, because Convert.ToInt32 on DBNull would
        // throw. Lookups ignore case, and two live rows whose names differ only by case make
        // ToDictionary throw, which nothing here catches.
        var containerIdsMap = dtCopy.AsEnumerable().Where(row => row.RowState != DataRowState.Deleted)
                                .ToDictionary(row => row["ConfigurationName"].ToString(), row => Convert.ToInt32(row["ConfigurationId"]), StringComparer.OrdinalIgnoreCase);

        // 1B. GESTIONE AUTOMATICA DEI NUOVI CONTAINER NEI FILE MENU.XML E SETTINGS.XML
        if (nuoviContainers.Count > 0)
        {
            // Maps a new container name to the name it was cloned from. A new container absent
            // from this map gets a skeleton entry instead of a copy.
            var clonedMap = formManage.ClonedContainers;

            // -------------------- LOGICA MENU.XML --------------------
            string menuPath = Path.Combine(configDir, menuFileName);
            // When the menu file is missing, no Menu entry is created for the new containers.
            if (File.Exists(menuPath))
            {
                try
                {
                    // All changes for every new container are made in memory and saved once after
                    // the loop. Any exception drops them all and is only logged.
                    XDocument menuXDoc = XDocument.Parse(File.ReadAllText(menuPath));

                    foreach (string newContName in nuoviContainers)
                    {
                        // This lookup cannot miss, because nuoviContainers comes from the same
                        // live rows the map was built from.
                        int newId = containerIdsMap[newContName];

                        // ==========================================================
                        // CLASSE SICURA: Se per errore l'ID esiste già nel file salvato, SALTIAMO l'inserimento!
                        // .NET Framework 4.8 compatible way to check if a menu item with the same ContainerId already exists
                        bool menuItemExists = menuXDoc.Root.Elements("Menu")
                            .Any(x => x.Attribute("containerId") != null &&
                                      int.TryParse(x.Attribute("containerId").Value, out int id) &&
                                      id == newId);

                        // An entry already carrying this ID is kept as is rather than duplicated.
                        if (menuItemExists)
                        {
                            // Non scrivere niente! L'ID è già lì.
                            continue;
                        }

                        // ==========================================================

                        int sourceIdMenu;
                        // .NET Framework 4.8 compatible way to find a source menu item by ContainerId
                        XElement clonedMenu = clonedMap.TryGetValue(newContName, out string sourceMenuName) &&
                                             containerIdsMap.TryGetValue(sourceMenuName, out sourceIdMenu)
                            ? menuXDoc.Root.Elements("Menu")
                                .FirstOrDefault(x => x.Attribute("containerId") != null &&
                                                   int.TryParse(x.Attribute("containerId").Value, out int id) &&
                                                   id == sourceIdMenu)
                            : null;

                        // The source's ID comes from containerIdsMap, so the source must still be
                        // a live container. New entries are appended to menuXDoc inside this loop,
                        // so a source that is itself new is found only if it comes earlier in the
                        // table. The XElement copy constructor copies all attributes and children;
                        // only containerId changes and the container attribute is dropped.
                        if (clonedMenu != null)
                        {
                            // Creiamo la copia fisica reale (Deep Clone)
                            XElement cloneCopy = new XElement(clonedMenu);

                            // Aggiorniamo l'attributo dell'ID univoco assegnato al nuovo container
                            cloneCopy.SetAttributeValue("containerId", newId);

                            // Spariamo dalla rotta il vecchio campo di testo legacy "container" per pulizia assoluta
                            cloneCopy.Attribute("container")?.Remove();

                            // Aggiungiamo il clone completo al file Menu.xml
                            menuXDoc.Root.Add(cloneCopy);
                        }
                        else
                        {
                            // Se non c'era nessun modello da clonare, inseriamo il nodo scheletro vuoto di default
                            menuXDoc.Root.Add(new XElement("Menu", new XAttribute("containerId", newId)));
                        }
                    }
                    // Written once, only after every new container has been handled.
                    menuXDoc.Save(menuPath);
                }
                catch (Exception ex) { LogWriter.LogWrite(LogType.Error, "Error Menu XML: " + ex.Message); }
            }

            // -------------------- LOGICA SETTINGS.XML --------------------
            string settingsPath = Path.Combine(configDir, settingsFileName);
            // When the settings file is missing, no Settings entry is created.
            if (File.Exists(settingsPath))
            {
                try
                {
                    // Mirrors the menu step with Settings nodes in place of Menu nodes, including
                    // the skip for IDs already present and the single save at the end.
                    XDocument stXDoc = XDocument.Parse(File.ReadAllText(settingsPath));

                    foreach (string newContName in nuoviContainers)
                    {
                        int newId = containerIdsMap[newContName];

                        // ==========================================================
                        // CONTROLLO DUPLICATI SETTINGS
                        // .NET Framework 4.8 compatible way to check if a settings item with the same ContainerId already exists
                        bool settingsExists = stXDoc.Root.Elements("Settings")
                            .Any(x => x.Attribute("containerId") != null &&
                                      int.TryParse(x.Attribute("containerId").Value, out int id) &&
                                      id == newId);

                        if (settingsExists)
                        {
                            continue;
                        }
                        // ==========================================================

                        int sourceIdSettings;
                        // .NET Framework 4.8 compatible way to find a source settings item by ContainerId
                        XElement clonedSet = clonedMap.TryGetValue(newContName, out string sourceContName) &&
                                             containerIdsMap.TryGetValue(sourceContName, out sourceIdSettings)
                            ? stXDoc.Root.Elements("Settings")
                                .FirstOrDefault(x => x.Attribute("containerId") != null &&
                                                   int.TryParse(x.Attribute("containerId").Value, out int id) &&
                                                   id == sourceIdSettings)
                            : null;

                        // Without a clone source, the new container gets a default Settings node
                        // with 30 days of log history and the Default theme, whereas the menu
                        // skeleton is empty.
                        if (clonedSet != null)
                        {
                            // Clone physical Settings node (Deep Clone)
                            XElement cloneCopy = new XElement(clonedSet);

                            // Update to the new Container ID
                            cloneCopy.SetAttributeValue("containerId", newId);
                            cloneCopy.Attribute("container")?.Remove();

                            // Add the fully-formed clone to Settings.xml
                            stXDoc.Root.Add(cloneCopy);
                        }
                        else
                        {
                            // Se non c'era nessun modello da clonare, inseriamo il nodo scheletro vuoto di default
                            XElement newSettingsNode = new XElement("Settings",
                                new XAttribute("containerId", newId),
                                new XElement("LogsHistory", new XElement("Days", "30")),
                                new XElement("Theme", new XElement("Value", "Default"))
                            );
                            stXDoc.Root.Add(newSettingsNode);
                        }
                    }
                    stXDoc.Save(settingsPath);
                }
                catch (Exception ex) { LogWriter.LogWrite(LogType.Error, "Error Settings XML: " + ex.Message); }
            }
        }

        // 2. PULIZIA DEI CONTAINER ELIMINATI DAI FILE MENU.XML E SETTINGS.XML
        if (idCancellati.Count > 0)
        {
            // Removal runs after the additions and reloads each file from disk, so it sees what
            // the block above saved.
            string menuPath = Path.Combine(configDir, menuFileName);
            if (File.Exists(menuPath))
            {
                try
                {
                    var doc = XDocument.Parse(File.ReadAllText(menuPath));
                    // Per ID, only the first element with a matching containerId is removed. An ID
                    // with no entry is skipped by the null-conditional Remove.
                    foreach (int idToDelete in idCancellati)
                    {
                        // compatible way for conditional access in .NET Framework 4.8
                        doc.Root.Elements("Menu")
                            .FirstOrDefault(x => x.Attribute("containerId") != null &&
                                               int.TryParse(x.Attribute("containerId").Value, out int id) &&
                                               id == idToDelete)
                            ?.Remove();
                    }
                    doc.Save(menuPath);
                }
                catch (Exception ex) { LogWriter.LogWrite(LogType.Error, "Removing the deleted containers from the menu file failed: " + ex.Message); }
            }

            string settingsPath = Path.Combine(configDir, settingsFileName);
            if (File.Exists(settingsPath))
            {
                try
                {
                    // Same removal as for the menu, applied to Settings nodes.
                    var doc = XDocument.Parse(File.ReadAllText(settingsPath));
                    foreach (int idToDelete in idCancellati)
                    {
                        // compatible way for conditional access in .NET Framework 4.8
                        doc.Root.Elements("Settings")
                            .FirstOrDefault(x => x.Attribute("containerId") != null &&
                                               int.TryParse(x.Attribute("containerId").Value, out int id) &&
                                               id == idToDelete)
                            ?.Remove();
                    }
                    doc.Save(settingsPath);
                }
                catch (Exception ex) { LogWriter.LogWrite(LogType.Error, "Removing the deleted containers from the settings file failed: " + ex.Message); }
            }
        }

        // 3. IL RUN: SALVATAGGIO DEFINITIVO AGENTI STATICI (Save nativo inglobato alla fine)
        SalvaAgentiStatici(formManage, dtCopy,
            dtCopy.AsEnumerable().Where(r => r.RowState != DataRowState.Deleted && r["ConfigurationId"] != DBNull.Value)
                                 .Select(r => Convert.ToInt32(r["ConfigurationId"])).ToList(),
            MyTemporaryMergedXML, MyStaticAgentsXML);

        // 4. IL RUN: SALVATAGGIO DEFINITIVO AGENTI DINAMICI (Save nativo inglobato alla fine)
        SalvaAgentiDinamici(MyStaticAgentsXML, MyDynamicAgentsXML);

        // 5. AGGIORNAMENTO INTERFACCIA COMBOBOX E PULIZIA UI
        dtCopy.AcceptChanges();


        // By now AcceptChanges has dropped the deleted rows from dtCopy and marked the rest
        // Unchanged. Clearing DataSource first makes the combobox bind to the table afresh.
        comboBoxConfiguration.DataSource = null;
        comboBoxConfiguration.DataSource = dtCopy;
        comboBoxConfiguration.DisplayMember = "ConfigurationName";
        comboBoxConfiguration.ValueMember = "ConfigurationId";

        // The previous selection is restored by name. If that name was deleted or renamed, or none
        // was passed, the first item is selected. List.Contains here is case-sensitive.
        if (!string.IsNullOrEmpty(selectedValueBefore) && validContainers.Contains(selectedValueBefore))
            comboBoxConfiguration.SelectedIndex = comboBoxConfiguration.FindStringExact(selectedValueBefore);
        else
            comboBoxConfiguration.SelectedIndex = 0;

        // 6. FINAL CLEANUP OF TEMPORARY FILES
        try { if (File.Exists(MyTemporaryMergedXML)) File.Delete(MyTemporaryMergedXML); LogWriter.LogWrite(">>> [CLEANUP] Temporary file removed."); }
        catch (Exception ex) { LogWriter.LogWrite(LogType.Warning, ">>> [CLEANUP] The temporary file could not be removed: " + ex.Message); }

        // 7. CHIAMATA ALLA FUNZIONE DI SINCRONIZZAZIONE RECIPROCA
        SyncConfigurations();

        LogWriter.LogWrite(">>> [CONSOLIDATE END] General synchronization finished.");

    }

    // Riceve la lista dei container validi come parametro
    private void SalvaAgentiStatici(ManageContainer formManage, DataTable dtCopy, List<int> currentValidIds, string MyTemporaryMergedXML, string MyStaticAgentsXML)
    {
        // Turns the temporary merged agent file into the static agent file. Agents whose MAC is no
        // longer in the form's active list are dropped, ContainerName values become ContainerId,
        // and ContainerIds that no longer exist are cleared. It must run after container IDs are
        // assigned so that names of new containers resolve, and before SalvaAgentiDinamici, which
        // reads the file saved here.
        LogWriter.LogWrite(">>> [DIAGNOSTIC] Starting inspection and save of the temporary file...");
        // Any exception, including a ToDictionary failure on duplicate names, leaves the static
        // file unwritten and is only logged.
        try
        {
            // Usiamo in modo intercambiabile dtCopy (Container.xml) e currentValidIds
            var dictContainerIds = dtCopy.AsEnumerable()
                .Where(row => row.RowState != DataRowState.Deleted)
                .ToDictionary(
                    row => row["ConfigurationName"].ToString(),
                    row => Convert.ToInt32(row["ConfigurationId"]),
                    StringComparer.OrdinalIgnoreCase
                );

            // Collects the trimmed MACs of the agents still in the form grid, skipping null agents
            // and empty MACs. If ActiveAgents is null, the list stays empty.
            List<string> allMacAddressesFromGrid = new List<string>();
            if (formManage.ActiveAgents != null)
            {
                foreach (var agent in formManage.ActiveAgents)
                {
                    if (agent != null && !string.IsNullOrEmpty(agent.MacAddress))
                        allMacAddressesFromGrid.Add(agent.MacAddress.Trim());
                }
                LogWriter.LogWrite($">>> [DIAGNOSTIC] The form reports {allMacAddressesFromGrid.Count} remaining active agents.");
            }
            else { LogWriter.LogWrite(LogType.Warning, ">>> [DIAGNOSTIC WARNING] formManage.ActiveAgents is NULL! The form is not passing the active agents."); }

            // Without the temporary file nothing is written, and the existing static file stays as
            // it was.
            if (File.Exists(MyTemporaryMergedXML))
            {
                XDocument tempDoc = XDocument.Parse(File.ReadAllText(MyTemporaryMergedXML));
                // A document with no root is not saved either.
                if (tempDoc.Root != null)
                {
                    LogWriter.LogWrite("=================== TEMPORARY FILE DUMP (RECEIVED FROM THE FORM) ===================");
                    // This diagnostic pass only logs; it changes nothing.
                    foreach (var a in tempDoc.Root.Elements("Agent"))
                    {
                        string ip = a.Element("AgentIp")?.Value ?? "MANCANTE";
                        string mac = a.Element("MacAddress")?.Value ?? "MANCANTE";
                        string contId = a.Element("ContainerId")?.Value ?? "NON ASSEGNATO";
                        string contName = a.Element("ContainerName")?.Value ?? "NON PRESENTE (VECCHIO O MAI SELEZIONATO)";
                        LogWriter.LogWrite($">>> AGENT DUMP -> IP: {ip} | MAC: {mac} | ContainerId: {contId} | ContainerName: {contName}");
                    }
                    LogWriter.LogWrite("==================================================================================");

                    int processed = 0;
                    // A list snapshot is iterated because agents are removed from the document
                    // inside the loop.
                    List<XElement> agentsToIterate = tempDoc.Root.Elements("Agent").ToList();

                    foreach (var agent in agentsToIterate)
                    {
                        string currentMac = agent.Element("MacAddress")?.Value?.Trim() ?? "";
                        // Agents with an empty or missing MAC are never removed here. The match is
                        // exact on trimmed strings, so MACs differing only in case do not match.
                        // If the grid list is empty, every agent with a MAC is dropped.
                        if (!string.IsNullOrEmpty(currentMac) && !allMacAddressesFromGrid.Contains(currentMac))
                        {
                            LogWriter.LogWrite($">>> [REMOVAL] Agent MAC {currentMac} removed because it was deleted from the grid.");
                            agent.Remove(); continue;
                        }

                        // Example: ContainerName 'Lab', with the table mapping Lab to 4, gains a
                        // ContainerId element of 4 and loses its ContainerName. The name lookup
                        // ignores case. Only these conversions count toward processed.
                        if (agent.Element("ContainerName") != null)
                        {
                            string containerName = agent.Element("ContainerName").Value;
                            int val; // Dichiarazione esterna compatibile con C# 7.3

                            if (dictContainerIds.TryGetValue(containerName, out val))
                            {
                                agent.Add(new XElement("ContainerId", val));
                                LogWriter.LogWrite($">>> [UPDATE SUCCESS] IP {agent.Element("AgentIp")?.Value}: Converted '{containerName}' into ContainerId: {val}");
                                agent.Element("ContainerName").Remove();
                                processed++;
                            }
                            else
                            {
                                // An unknown name removes only ContainerName; any ContainerId the
                                // agent already has is kept.
                                LogWriter.LogWrite(LogType.Warning, $">>> [MAPPING WARNING] Found ContainerName '{containerName}' but it does not match any valid ID. Removing the association.");
                                agent.Element("ContainerName").Remove();
                            }
                        }
                        else
                        {
                            // An agent without ContainerName keeps its ContainerId only if the
                            // value parses and is in currentValidIds; a non-numeric value is left
                            // alone. Example: with valid IDs [0, 1, 3], a ContainerId of 2 is
                            // removed and the agent ends up with no container.
                            if (agent.Element("ContainerId") != null)
                            {
                                int foundId; // Dichiarazione esterna compatibile
                                if (int.TryParse(agent.Element("ContainerId").Value, out foundId))
                                {
                                    if (!currentValidIds.Contains(foundId))
                                    {
                                        LogWriter.LogWrite($">>> [ID RESET] ID {foundId} is no longer valid. Reset to empty.");
                                        agent.Element("ContainerId")?.Remove();
                                    }
                                }
                            }
                        }
                    }

                    // The edited temporary document overwrites the static agent file.
                    tempDoc.Save(MyStaticAgentsXML);
                    LogWriter.LogWrite($">>> [SAVE SUCCESS] Final file written to disk: '{MyStaticAgentsXML}'. Processed {processed} nodes.");
                }
            }
            else { LogWriter.LogWrite(LogType.Error, $">>> [CRITICAL] The temporary file '{MyTemporaryMergedXML}' does not exist on disk at consolidation time!"); }
        }
        catch (Exception ex) { LogWriter.LogWrite(LogType.Error, ">>> [STATIC ERROR] Critical error in SalvaAgentiStatici: " + ex.Message); }
    }

    /// <summary>
    /// Removes from the dynamic agent file every agent whose trimmed AgentIp is not among the
    /// AgentIp values of the static file just written. Dynamic agents without an AgentIp are always
    /// kept.
    /// </summary>
    private void SalvaAgentiDinamici(string MyStaticAgentsXML, string MyDynamicAgentsXML)
    {
        try
        {
            // A missing or zero-length dynamic file is left untouched; the length check keeps
            // XDocument.Load from throwing on an empty file.
            if (File.Exists(MyDynamicAgentsXML) && new FileInfo(MyDynamicAgentsXML).Length > 0)
            {
                XDocument dynamicDoc = XDocument.Parse(File.ReadAllText(MyDynamicAgentsXML));
                if (dynamicDoc.Root != null)
                {
                    // If the static file is missing or unreadable, Load throws and the catch below
                    // logs it, leaving the dynamic file unchanged.
                    XDocument staticDoc = XDocument.Parse(File.ReadAllText(MyStaticAgentsXML));

                    // Holds the trimmed, non-empty AgentIp values of the static agents. A static
                    // file with no root yields an empty list, which removes every dynamic agent
                    // that has an IP.
                    List<string> staticAgentIps = staticDoc.Root?
                        .Elements("Agent")
                        .Select(x => x.Element("AgentIp")?.Value?.Trim()).Where(ip => !string.IsNullOrEmpty(ip)).ToList() ?? new List<string>();

                    bool modifiedDynamic = false;
                    // Iterates a snapshot because matching agents are removed during the loop.
                    foreach (var dAgent in dynamicDoc.Root.Elements("Agent").ToList())
                    {
                        string ipDynamic = dAgent.Element("AgentIp")?.Value?.Trim() ?? "";
                        if (!string.IsNullOrEmpty(ipDynamic) && !staticAgentIps.Contains(ipDynamic))
                        {
                            dAgent.Remove(); modifiedDynamic = true;
                        }
                    }
                    // The file is rewritten only when at least one agent was removed.
                    if (modifiedDynamic) { dynamicDoc.Save(MyDynamicAgentsXML); LogWriter.LogWrite(">>> [SAVE SUCCESS] Dynamic file aligned and cleaned up."); }
                }
            }
        }
        catch (Exception ex) { LogWriter.LogWrite(LogType.Error, ">>> [DYNAMIC ERROR] Dynamic agent save failed: " + ex.Message); }
    }

    /// <summary>
    /// Pushes the container file to the given server, passing false as pushToServer's third
    /// argument, and returns its result. An exception is logged and reported as false.
    /// </summary>
    private bool syncContainerFileOnServer(string serverIp)
    {
        try
        {
            return pushToServer(serverIp, containerFileName, false);
        }
        catch (Exception ex) { LogWriter.LogWrite(LogType.Error, "SYNC CONTAINER FILE ERROR: " + ex.Message); }
        return false;
    }

    /// <summary>
    /// Same pattern for the agents file: the result of pushToServer is returned, and an exception
    /// gives false.
    /// </summary>
    private bool syncAgentsFileOnServer(string serverIp)
    {
        try
        {
            return pushToServer(serverIp, agentsFileName, false);
        }
        catch (Exception ex) { LogWriter.LogWrite(LogType.Error, "SYNC AGENTS FILE ERROR: " + ex.Message); }
        return false;
    }

    /// <summary>
    /// Same pattern for the settings file. Each of these three methods pushes exactly one file per
    /// call.
    /// </summary>
    private bool syncSettingsFilesOnServer(string serverIp)
    {
        try
        {
            return pushToServer(serverIp, settingsFileName, false);
        }
        catch (Exception ex) { LogWriter.LogWrite(LogType.Error, "SYNC SETTINGS FILE ERROR: " + ex.Message); }
        return false;
    }
}
