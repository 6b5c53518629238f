/*
 * Resolves the container this machine belongs to and reads the logon configuration for it from
 * XML. Container resolution tries manual FQDN, automatic FQDN and IP matches against the agents
 * file, preferring agents that carry container data. It maps an ID to a name through the container
 * list and otherwise falls back to container.last or Default. ReadXMLconfig uses that name to
 * choose a Settings block and fill a ConfigSettings. ReadDebugNode reads one file-wide debug flag
 * picked by the caller's code, and ReadXmlComplete chains the two. Resolution notices are logged
 * only when they change, tracked in a lock-guarded static string.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using System.Net.NetworkInformation;

/// <summary>
/// Besides the notice memory and the container.last file, nothing persists between calls. Every
/// reading method loads its XML from disk again each time.
/// </summary>
public static class XMLConfigReader
{
    /// <summary>
    /// Name of the file, next to the agents file, that keeps the last resolved container as a
    /// ConfigurationId or, lacking one, as a name.
    /// </summary>
    private const string LastContainerFileName = "container.last";

    // The container's own name, never its ID.  One constant instead of a
    // dozen spellings of the same string "Default".
    private const string DefaultContainerName = "Default";

    /// <summary>
    /// Returns true once the config file has been parsed, even if a section failed later, and false
    /// only on errors outside the inner try, such as a missing or malformed file. The out parameter
    /// always receives the ConfigSettings filled so far.
    /// </summary>
    public static bool ReadXMLconfig(string productName, string productVersion, string logDirectory, string logFileName, LogWriter LogWriter,
        string configDirectory, string configFileName, string agentsFileName, string containerFileName, out ConfigSettings inoutcurrentCfg)
    {
        // Provides the ToBoolean, ToInt, getBoolXML and getStringXML calls used below. It is built
        // per call from the same directories and writer.
        Utility Utility = new Utility(productName, productVersion, configDirectory, logDirectory, logFileName, LogWriter);
        LogWriter.LogWrite("Read .config... Start");
        // Declared before the try so that both exits return this same object.
        ConfigSettings currentCfg = new ConfigSettings();

        try
        {
            // Each list replaces its ConfigSettings field only after its section is read. If no
            // Settings block is found, none of them is assigned.
            ArrayList myPrintersList = new ArrayList();
            ArrayList myMappingList = new ArrayList();
            ArrayList myDrivesList = new ArrayList();
            ArrayList myRegistryList = new ArrayList();
            ArrayList mySubstList = new ArrayList();
            ArrayList myFiletypeList = new ArrayList();
            ArrayList myScriptList = new ArrayList();
            ArrayList myDefBrowserList = new ArrayList();
            ArrayList myODBCList = new ArrayList();

            // Must run first, since both the ID lookup and the block selection need the name. The
            // shown paths always return a name, Default at worst.
            string containerNodeName = GetContainerNameForCurrentMachine(
                configDirectory + @"\" + agentsFileName,
                configDirectory + @"\" + containerFileName, LogWriter);

            // Remains 0 unless a container-list entry carries the resolved name, so an unlisted
            // name selects the same block as containerId 0.
            int containerId = 0;

            string containerCfgPath = configDirectory + @"\" + containerFileName;
            if (File.Exists(containerCfgPath))
            {
                try
                {
                    // The first Configuration whose raw ConfigurationName equals the resolved
                    // name, ignoring case, supplies the ID.
                    XDocument containerDoc = XDocument.Load(containerCfgPath);
                    var containerNode = containerDoc.Root?.Elements("Configuration")
                        .FirstOrDefault(x => string.Equals((string)x.Element("ConfigurationName"), containerNodeName, StringComparison.OrdinalIgnoreCase));

                    if (containerNode != null && containerNode.Element("ConfigurationId") != null)
                    {
                        // A non-integer ConfigurationId throws into the catch below, which logs a
                        // warning and keeps containerId at 0.
                        containerId = int.Parse(containerNode.Element("ConfigurationId").Value);
                    }
                }
                catch (Exception ex)
                {
                    LogWriter.LogWrite(LogType.Warning, "Error resolving containerId from container.cfg: " + ex.Message);
                }
            }

            // A missing file, or XML that LoadXml rejects, throws to the outer catch, which
            // returns false.
            string configFilePath = configDirectory + @"\" + configFileName;
            LogWriter.LogWrite("Read .config from file name: " + configFilePath + " for Container ID: " + containerId);

            string rawXmlContent = File.ReadAllText(configFilePath);
            XmlDocument xDoc = new XmlDocument();
            xDoc.LoadXml(rawXmlContent);

            // The document passes through ConfigText.SanitizeXmlText before any value is read.
            // Each reported detail becomes a warning, and a count above zero adds a summary line.
            int sanitizedValues = ConfigText.SanitizeXmlText(xDoc, (string detail) =>
                LogWriter.LogWrite(LogType.Warning, "CFG Read - tampered value in " + configFilePath + " " + detail));
            if (sanitizedValues > 0)
            {
                LogWriter.LogWrite(LogType.Warning, string.Format(
                    "CFG Read - {0} value(s) in '{1}' contained invalid characters and were sanitized before use.",
                    sanitizedValues, configFilePath));
            }

            // Exceptions raised while reading sections are caught at the end of this block.
            // Sections already read stay in currentCfg, later ones are skipped, and the method
            // still returns true.
            try
            {
                // The first match wins, in this order: containerId equal to the resolved ID,
                // container attribute equal to the resolved name, containerId 0, container
                // attribute Default. Example: ID 7 with no block for 7 takes a container='Sales'
                // block before the 0 block. When the ID is 0, the third query repeats the first.
                XmlNode settingsNode = xDoc.SelectSingleNode($"/root/Settings[@containerId='{containerId}']") ??
                                       xDoc.SelectSingleNode($"/root/Settings[@container='{containerNodeName}']") ??
                                       xDoc.SelectSingleNode($"/root/Settings[@containerId='0']") ??
                                       xDoc.SelectSingleNode($"/root/Settings[@container='Default']");

                // With no block found, the sections are skipped and ConfigSettings keeps its
                // defaults.
                if (settingsNode != null)
                {
                    #region DEBUG SETTINGS
                    // Found at any depth under the block. When there are several, each Enable
                    // overwrites the previous one and the last in document order wins; with none,
                    // the default stays.
                    XmlNodeList DebugLogon = settingsNode.SelectNodes(".//DebugLogon");
                    foreach (XmlNode xnDebugLogon in DebugLogon)
                    {
                        if (xnDebugLogon["Enable"] != null)
                        {
                            currentCfg.debugLogon = Utility.ToBoolean(xnDebugLogon["Enable"].InnerText.Trim());
                        }
                    }
                    LogWriter.LogWrite("Read .config: Debug logon mode: " + currentCfg.debugLogon.ToString());

                    // Same rule as DebugLogon. ReadDebugNode reads these flags again across the
                    // whole file, not only in this block.
                    XmlNodeList DebugFullVerbose = settingsNode.SelectNodes(".//DebugFullVerbose");
                    foreach (XmlNode xnDebugFullVerbose in DebugFullVerbose)
                    {
                        if (xnDebugFullVerbose["Enable"] != null)
                        {
                            currentCfg.debugFullVerbose = Utility.ToBoolean(xnDebugFullVerbose["Enable"].InnerText.Trim());
                        }
                    }
                    LogWriter.LogWrite("Read .config: Debug full verbose: " + currentCfg.debugFullVerbose.ToString());
                    #endregion

                    #region PATH STARTMENU SETTINGS (Specifico per il Container)
                    // The same PathStartMenu elements are read again further down into a
                    // MyStartMenu, so both fields end with the last Value.
                    XmlNodeList PathStartMenu = settingsNode.SelectNodes(".//PathStartMenu");
                    foreach (XmlNode xnPathStartMenu in PathStartMenu)
                    {
                        if (xnPathStartMenu["Value"] != null)
                        {
                            currentCfg.pathStartMenu = xnPathStartMenu["Value"].InnerText.Trim();
                        }
                    }
                    LogWriter.LogWrite("Read .config: Path start menu: " + currentCfg.pathStartMenu.ToString());
                    #endregion


                    #region PRINTERS SETTINGS
                    // Entries without PrintName produce nothing and log nothing.
                    XmlNodeList PrintersSettings = settingsNode.SelectNodes(".//Print");
                    foreach (XmlNode xnPrintersSettings in PrintersSettings)
                    {
                        // Each entry starts from its own defaults: not a NotUserGroup entry, no
                        // group, enabled. Flags therefore never carry over from the previous
                        // entry.
                        bool GroupFlag = false;
                        string GroupName = string.Empty;
                        bool ProductFlag = true;

                        try
                        {
                            // If a conversion here throws, the values already set stay and the
                            // catch logs a warning naming the element. The entry is still added if
                            // its required fields exist.
                            if (xnPrintersSettings["NotUserGroup"] != null) { GroupFlag = Utility.ToBoolean(xnPrintersSettings["NotUserGroup"].InnerText.Trim()); }
                            if (xnPrintersSettings["Group"] != null) { GroupName = xnPrintersSettings["Group"].InnerText.Trim(); }
                            // Only an explicit Enable can switch an entry off; a missing one
                            // leaves it enabled.
                            if (xnPrintersSettings["Enable"] != null) { ProductFlag = Utility.ToBoolean(xnPrintersSettings["Enable"].InnerText); }
                            else { ProductFlag = true; }
                        }
                        catch (Exception ex) { LogWriter.LogWrite(LogType.Warning, "Settings: cannot read the Group/Enable flags of a <" + xnPrintersSettings.Name + "> entry, using the defaults: " + ex.Message); }

                        if (xnPrintersSettings["PrintName"] != null)
                        {
                            string PrintName = xnPrintersSettings["PrintName"].InnerText.Trim();
                            // With an empty Group, the constructor without GroupFlag and group
                            // name is used, so NotUserGroup is not carried. Such entries are
                            // logged through printEmptyGroup.
                            if (GroupName != string.Empty)
                            {
                                Objects.MyPrinters myprt = new Objects.MyPrinters(GroupFlag, GroupName, PrintName, ProductFlag);
                                myPrintersList.Add(myprt);
                                LogWriter.LogWrite("Read .config: " + myprt.print());
                            }
                            else
                            {
                                Objects.MyPrinters myprt = new Objects.MyPrinters(PrintName, ProductFlag);
                                myPrintersList.Add(myprt);
                                LogWriter.LogWrite("Read .config with EmptyGroup value: " + myprt.printEmptyGroup());
                            }
                        }
                    }
                    // The field is replaced even when the list is empty.
                    currentCfg.printers = myPrintersList;
                    #endregion

                    #region MAPP SETTINGS
                    // Each Mapp entry is read the same way as a Print entry: fresh flags, a
                    // guarded flag read, and a grouped or group-less constructor.
                    XmlNodeList MappingSettings = settingsNode.SelectNodes(".//Mapp");
                    foreach (XmlNode xnMappingSettings in MappingSettings)
                    {
                        bool GroupFlag = false;
                        string GroupName = string.Empty;
                        bool ProductFlag = true;

                        try
                        {
                            if (xnMappingSettings["NotUserGroup"] != null) { GroupFlag = Utility.ToBoolean(xnMappingSettings["NotUserGroup"].InnerText.Trim()); }
                            if (xnMappingSettings["Group"] != null) { GroupName = xnMappingSettings["Group"].InnerText.Trim(); }
                            if (xnMappingSettings["Enable"] != null) { ProductFlag = Utility.ToBoolean(xnMappingSettings["Enable"].InnerText); }
                            else { ProductFlag = true; }
                        }
                        catch (Exception ex) { LogWriter.LogWrite(LogType.Warning, "Settings: cannot read the Group/Enable flags of a <" + xnMappingSettings.Name + "> entry, using the defaults: " + ex.Message); }

                        // Letter, Name and Path must all be present, or the entry is dropped
                        // silently.
                        if (xnMappingSettings["Letter"] != null && xnMappingSettings["Name"] != null && xnMappingSettings["Path"] != null)
                        {
                            string MappingLetter = xnMappingSettings["Letter"].InnerText.Trim();
                            string MappingName = xnMappingSettings["Name"].InnerText.Trim();
                            string MappingPath = xnMappingSettings["Path"].InnerText.Trim();

                            // Example: Group Accounting with NotUserGroup true gives the grouped
                            // MyMapping with both values; an empty Group gives the group-less one
                            // and NotUserGroup is lost.
                            if (GroupName != string.Empty)
                            {
                                Objects.MyMapping mymapp = new Objects.MyMapping(GroupFlag, GroupName, MappingLetter, MappingName, MappingPath, ProductFlag);
                                myMappingList.Add(mymapp);
                                LogWriter.LogWrite("Read .config: " + mymapp.print());
                            }
                            else
                            {
                                Objects.MyMapping mymapp = new Objects.MyMapping(MappingLetter, MappingName, MappingPath, ProductFlag);
                                myMappingList.Add(mymapp);
                                LogWriter.LogWrite("Read .config with EmptyGroup value: " + mymapp.printEmptyGroup());
                            }
                        }
                    }
                    currentCfg.mapping = myMappingList;
                    #endregion

                    #region DRIVE SETTINGS
                    // Same per-entry pattern as the printers.
                    XmlNodeList DrvSettings = settingsNode.SelectNodes(".//DrvSettings");
                    foreach (XmlNode xnDrvSettings in DrvSettings)
                    {
                        bool GroupFlag = false;
                        string GroupName = string.Empty;
                        bool ProductFlag = true;

                        try
                        {
                            if (xnDrvSettings["NotUserGroup"] != null) { GroupFlag = Utility.ToBoolean(xnDrvSettings["NotUserGroup"].InnerText.Trim()); }
                            if (xnDrvSettings["Group"] != null) { GroupName = xnDrvSettings["Group"].InnerText.Trim(); }
                            if (xnDrvSettings["Enable"] != null) { ProductFlag = Utility.ToBoolean(xnDrvSettings["Enable"].InnerText); }
                            else { ProductFlag = true; }
                        }
                        catch (Exception ex) { LogWriter.LogWrite(LogType.Warning, "Settings: cannot read the Group/Enable flags of a <" + xnDrvSettings.Name + "> entry, using the defaults: " + ex.Message); }

                        // Visible and Access are converted after the guarded flag read, so if
                        // either conversion throws, the section-wide catch stops every remaining
                        // section.
                        if (xnDrvSettings["Letter"] != null && xnDrvSettings["Visible"] != null && xnDrvSettings["Access"] != null)
                        {
                            string DriveLetter = xnDrvSettings["Letter"].InnerText.Trim();
                            bool DriveVisible = Utility.ToBoolean(xnDrvSettings["Visible"].InnerText.Trim());
                            bool DriveAccess = Utility.ToBoolean(xnDrvSettings["Access"].InnerText.Trim());

                            if (GroupName != string.Empty)
                            {
                                Objects.MyDrive mydrv = new Objects.MyDrive(GroupFlag, GroupName, DriveLetter, DriveVisible, DriveAccess, ProductFlag);
                                myDrivesList.Add(mydrv);
                                LogWriter.LogWrite("Read .config: " + mydrv.print());
                            }
                            else
                            {
                                Objects.MyDrive mydrv = new Objects.MyDrive(DriveLetter, DriveVisible, DriveAccess, ProductFlag);
                                myDrivesList.Add(mydrv);
                                LogWriter.LogWrite("Read .config with EmptyGroup value: " + mydrv.printEmptyGroup());
                            }
                        }
                    }
                    currentCfg.drives = myDrivesList;
                    #endregion

                    #region SUBSTITUTE SETTINGS
                    // Same per-entry pattern. Letter and Path are required; no Name is needed
                    // here.
                    XmlNodeList SubstSettings = settingsNode.SelectNodes(".//Substitute");
                    foreach (XmlNode xnSubstSettings in SubstSettings)
                    {
                        bool GroupFlag = false;
                        string GroupName = string.Empty;
                        bool ProductFlag = true;

                        try
                        {
                            if (xnSubstSettings["NotUserGroup"] != null) { GroupFlag = Utility.ToBoolean(xnSubstSettings["NotUserGroup"].InnerText.Trim()); }
                            if (xnSubstSettings["Group"] != null) { GroupName = xnSubstSettings["Group"].InnerText.Trim(); }
                            if (xnSubstSettings["Enable"] != null) { ProductFlag = Utility.ToBoolean(xnSubstSettings["Enable"].InnerText); }
                            else { ProductFlag = true; }
                        }
                        catch (Exception ex) { LogWriter.LogWrite(LogType.Warning, "Settings: cannot read the Group/Enable flags of a <" + xnSubstSettings.Name + "> entry, using the defaults: " + ex.Message); }

                        if (xnSubstSettings["Letter"] != null && xnSubstSettings["Path"] != null)
                        {
                            string SubstLetter = xnSubstSettings["Letter"].InnerText.Trim();
                            string SubstPath = xnSubstSettings["Path"].InnerText.Trim();

                            if (GroupName != string.Empty)
                            {
                                Objects.MySubst substPath = new Objects.MySubst(GroupFlag, GroupName, SubstLetter, SubstPath, ProductFlag);
                                mySubstList.Add(substPath);
                                LogWriter.LogWrite("Read .config: " + substPath.print());
                            }
                            else
                            {
                                Objects.MySubst substPath = new Objects.MySubst(SubstLetter, SubstPath, ProductFlag);
                                mySubstList.Add(substPath);
                                LogWriter.LogWrite("Read .config with EmptyGroup value: " + substPath.printEmptyGroup());
                            }
                        }
                    }
                    currentCfg.subst = mySubstList;
                    #endregion

                    #region REGISTRY SETTINGS
                    // Same per-entry pattern. MyRegistry takes ProductFlag before RunOnce and
                    // File, an argument order unlike the other entry types.
                    XmlNodeList RegistrySettings = settingsNode.SelectNodes(".//Registry");
                    foreach (XmlNode xnRegistrySettings in RegistrySettings)
                    {
                        bool GroupFlag = false;
                        string GroupName = string.Empty;
                        bool ProductFlag = true;

                        try
                        {
                            if (xnRegistrySettings["NotUserGroup"] != null) { GroupFlag = Utility.ToBoolean(xnRegistrySettings["NotUserGroup"].InnerText.Trim()); }
                            if (xnRegistrySettings["Group"] != null) { GroupName = xnRegistrySettings["Group"].InnerText.Trim(); }
                            // With no else branch, the starting value true still stands when
                            // Enable is missing.
                            if (xnRegistrySettings["Enable"] != null) { ProductFlag = Utility.ToBoolean(xnRegistrySettings["Enable"].InnerText.Trim()); }
                        }
                        catch (Exception ex) { LogWriter.LogWrite(LogType.Warning, "Settings: cannot read the Group/Enable flags of a <" + xnRegistrySettings.Name + "> entry, using the defaults: " + ex.Message); }

                        // RunOnce is converted outside the guarded flag read, so a failure here
                        // reaches the section-wide catch.
                        if (xnRegistrySettings["RunOnce"] != null && xnRegistrySettings["File"] != null)
                        {
                            bool RegistryRunOnce = Utility.ToBoolean(xnRegistrySettings["RunOnce"].InnerText.Trim());
                            string RegistryFile = xnRegistrySettings["File"].InnerText.Trim();

                            if (GroupName != string.Empty)
                            {
                                Objects.MyRegistry registry = new Objects.MyRegistry(GroupFlag, GroupName, ProductFlag, RegistryRunOnce, RegistryFile);
                                myRegistryList.Add(registry);
                                LogWriter.LogWrite("Read .config: " + registry.print());
                            }
                            else
                            {
                                Objects.MyRegistry registry = new Objects.MyRegistry(ProductFlag, RegistryRunOnce, RegistryFile);
                                myRegistryList.Add(registry);
                                LogWriter.LogWrite("Read .config with EmptyGroup value: " + registry.print());
                            }
                        }
                    }
                    currentCfg.registry = myRegistryList;
                    #endregion

                    #region SCRIPT SETTINGS
                    // Every Script element is added, with no required child elements checked.
                    // Enable, RunOnce, File and RunAsAdmin come from Utility.getBoolXML and
                    // getStringXML, and no ProductFlag local is kept.
                    XmlNodeList ScriptSettings = settingsNode.SelectNodes(".//Script");
                    foreach (XmlNode xnScriptSettings in ScriptSettings)
                    {
                        bool GroupFlag = false;
                        string GroupName = string.Empty;

                        try
                        {
                            if (xnScriptSettings["NotUserGroup"] != null) { GroupFlag = Utility.ToBoolean(xnScriptSettings["NotUserGroup"].InnerText.Trim()); }
                            if (xnScriptSettings["Group"] != null) { GroupName = xnScriptSettings["Group"].InnerText.Trim(); }
                        }
                        catch (Exception ex) { LogWriter.LogWrite(LogType.Warning, "Settings: cannot read the Group/Enable flags of a <" + xnScriptSettings.Name + "> entry, using the defaults: " + ex.Message); }

                        // A non-empty Group selects the constructor that also takes GroupFlag and
                        // the group name.
                        if (GroupName != string.Empty)
                        {
                            Objects.MyScripts script = new Objects.MyScripts(GroupFlag, GroupName, Utility.getBoolXML(xnScriptSettings, "Enable"), Utility.getBoolXML(xnScriptSettings, "RunOnce"), Utility.getStringXML(xnScriptSettings, "File"), Utility.getBoolXML(xnScriptSettings, "RunAsAdmin"));
                            myScriptList.Add(script);
                            LogWriter.LogWrite("Read .config: " + script.print());
                        }
                        else
                        {
                            Objects.MyScripts script = new Objects.MyScripts(Utility.getBoolXML(xnScriptSettings, "Enable"), Utility.getBoolXML(xnScriptSettings, "RunOnce"), Utility.getStringXML(xnScriptSettings, "File"), Utility.getBoolXML(xnScriptSettings, "RunAsAdmin"));
                            myScriptList.Add(script);
                            LogWriter.LogWrite("Read .config with EmptyGroup value: " + script.printEmptyGroup());
                        }
                    }
                    currentCfg.script = myScriptList;
                    #endregion

                    #region FILETYPE SETTINGS
                    // Same per-entry pattern as the printers.
                    XmlNodeList FiletypeSettings = settingsNode.SelectNodes(".//Filetype");
                    foreach (XmlNode xnFiletypeSettings in FiletypeSettings)
                    {
                        bool GroupFlag = false;
                        string GroupName = string.Empty;
                        bool ProductFlag = true;

                        try
                        {
                            if (xnFiletypeSettings["NotUserGroup"] != null) { GroupFlag = Utility.ToBoolean(xnFiletypeSettings["NotUserGroup"].InnerText.Trim()); }
                            if (xnFiletypeSettings["Group"] != null) { GroupName = xnFiletypeSettings["Group"].InnerText.Trim(); }
                            if (xnFiletypeSettings["Enable"] != null) { ProductFlag = Utility.ToBoolean(xnFiletypeSettings["Enable"].InnerText.Trim()); }
                            else { ProductFlag = true; }
                        }
                        catch (Exception ex) { LogWriter.LogWrite(LogType.Warning, "Settings: cannot read the Group/Enable flags of a <" + xnFiletypeSettings.Name + "> entry, using the defaults: " + ex.Message); }

                        // All five of Extension, Application, Executable, Command and RunOnce are
                        // required; an entry missing any of them is skipped.
                        if (xnFiletypeSettings["Extension"] != null && xnFiletypeSettings["Application"] != null && xnFiletypeSettings["Executable"] != null && xnFiletypeSettings["Command"] != null && xnFiletypeSettings["RunOnce"] != null)
                        {
                            string Extension = xnFiletypeSettings["Extension"].InnerText.Trim();
                            string Application = xnFiletypeSettings["Application"].InnerText.Trim();
                            string Executable = xnFiletypeSettings["Executable"].InnerText.Trim();
                            string Command = xnFiletypeSettings["Command"].InnerText.Trim();
                            bool RunOnce = Utility.ToBoolean(xnFiletypeSettings["RunOnce"].InnerText.Trim());

                            if (GroupName != string.Empty)
                            {
                                Objects.MyFiletype filetype = new Objects.MyFiletype(GroupFlag, GroupName, Extension, Application, Executable, Command, RunOnce, ProductFlag);
                                myFiletypeList.Add(filetype);
                                LogWriter.LogWrite("Read .config: " + filetype.print());
                            }
                            else
                            {
                                Objects.MyFiletype filetype = new Objects.MyFiletype(Extension, Application, Executable, Command, RunOnce, ProductFlag);
                                myFiletypeList.Add(filetype);
                                LogWriter.LogWrite("Read .config with EmptyGroup value: " + filetype.printEmptyGroup());
                            }
                        }
                    }
                    currentCfg.fileType = myFiletypeList;
                    #endregion

                    #region DEFAULT BROWSER SETTINGS
                    // Same per-entry pattern. Every qualifying DefBrowser entry is kept, in
                    // document order.
                    XmlNodeList DefBrowseSettings = settingsNode.SelectNodes(".//DefBrowser");
                    foreach (XmlNode xnDefBrowseSettings in DefBrowseSettings)
                    {
                        bool GroupFlag = false;
                        string GroupName = string.Empty;
                        bool ProductFlag = true;

                        try
                        {
                            if (xnDefBrowseSettings["NotUserGroup"] != null) { GroupFlag = Utility.ToBoolean(xnDefBrowseSettings["NotUserGroup"].InnerText.Trim()); }
                            if (xnDefBrowseSettings["Group"] != null) { GroupName = xnDefBrowseSettings["Group"].InnerText.Trim(); }
                            if (xnDefBrowseSettings["Enable"] != null) { ProductFlag = Utility.ToBoolean(xnDefBrowseSettings["Enable"].InnerText.Trim()); }
                            else { ProductFlag = true; }
                        }
                        catch (Exception ex) { LogWriter.LogWrite(LogType.Warning, "Settings: cannot read the Group/Enable flags of a <" + xnDefBrowseSettings.Name + "> entry, using the defaults: " + ex.Message); }

                        if (xnDefBrowseSettings["Application"] != null && xnDefBrowseSettings["RunOnce"] != null)
                        {
                            string Application = xnDefBrowseSettings["Application"].InnerText.Trim();
                            bool RunOnce = Utility.ToBoolean(xnDefBrowseSettings["RunOnce"].InnerText.Trim());

                            if (GroupName != string.Empty)
                            {
                                Objects.MyDefBrowser defbrowser = new Objects.MyDefBrowser(GroupFlag, GroupName, Application, RunOnce, ProductFlag);
                                myDefBrowserList.Add(defbrowser);
                                LogWriter.LogWrite("Read .config: " + defbrowser.print());
                            }
                            else
                            {
                                Objects.MyDefBrowser defbrowser = new Objects.MyDefBrowser(Application, RunOnce, ProductFlag);
                                myDefBrowserList.Add(defbrowser);
                                LogWriter.LogWrite("Read .config with EmptyGroup value: " + defbrowser.printEmptyGroup());
                            }
                        }
                    }
                    currentCfg.defBrowser = myDefBrowserList;
                    #endregion

                    #region OLE DB SETTINGS
                    // Same per-entry pattern as the printers.
                    XmlNodeList ODBCSettings = settingsNode.SelectNodes(".//ODBC");
                    foreach (XmlNode xnODBCSettings in ODBCSettings)
                    {
                        bool GroupFlag = false;
                        string GroupName = string.Empty;
                        bool ProductFlag = true;

                        try
                        {
                            if (xnODBCSettings["NotUserGroup"] != null) { GroupFlag = Utility.ToBoolean(xnODBCSettings["NotUserGroup"].InnerText.Trim()); }
                            if (xnODBCSettings["Group"] != null) { GroupName = xnODBCSettings["Group"].InnerText.Trim(); }
                            if (xnODBCSettings["Enable"] != null) { ProductFlag = Utility.ToBoolean(xnODBCSettings["Enable"].InnerText.Trim()); }
                            else { ProductFlag = true; }
                        }
                        catch (Exception ex) { LogWriter.LogWrite(LogType.Warning, "Settings: cannot read the Group/Enable flags of a <" + xnODBCSettings.Name + "> entry, using the defaults: " + ex.Message); }

                        // DSN, Driver, Platform and CnnString are all required and stored as
                        // trimmed text.
                        if (xnODBCSettings["DSN"] != null && xnODBCSettings["Driver"] != null && xnODBCSettings["Platform"] != null && xnODBCSettings["CnnString"] != null)
                        {
                            string DSN = xnODBCSettings["DSN"].InnerText.Trim();
                            string Driver = xnODBCSettings["Driver"].InnerText.Trim();
                            string Platform = xnODBCSettings["Platform"].InnerText.Trim();
                            string CnnString = xnODBCSettings["CnnString"].InnerText.Trim();

                            if (GroupName != string.Empty)
                            {
                                Objects.MyODBC myodbc = new Objects.MyODBC(GroupFlag, GroupName, DSN, Driver, Platform, CnnString, ProductFlag);
                                myODBCList.Add(myodbc);
                                LogWriter.LogWrite("Read .config: " + myodbc.print());
                            }
                            else
                            {
                                Objects.MyODBC myodbc = new Objects.MyODBC(DSN, Driver, Platform, CnnString, ProductFlag);
                                myODBCList.Add(myodbc);
                                LogWriter.LogWrite("Read .config with EmptyGroup value: " + myodbc.printEmptyGroup());
                            }
                        }
                    }
                    currentCfg.odbc = myODBCList;
                    #endregion

                    #region STARTMENU (USER SETTINGS)
                    // Builds a MyStartMenu for each PathStartMenu with a Value. Each one replaces
                    // the last and is logged, so the final one is kept.
                    XmlNodeList startMenuSettings = settingsNode.SelectNodes(".//PathStartMenu");
                    foreach (XmlNode xnSstartMenuSettings in startMenuSettings)
                    {
                        if (xnSstartMenuSettings["Value"] != null)
                        {
                            Objects.MyStartMenu startMenu = new Objects.MyStartMenu(xnSstartMenuSettings["Value"].InnerText.Trim());
                            currentCfg.startMenu = startMenu;
                            LogWriter.LogWrite("Read .config: " + startMenu.print());
                        }
                    }
                    #endregion

                    #region DELETE LOG HISTORY (USER SETTINGS)
                    // The last LogsHistory with Days wins. Its value goes through Utility.ToInt.
                    XmlNodeList LogDaysSettings = settingsNode.SelectNodes(".//LogsHistory");
                    foreach (XmlNode xnLogDaysSettings in LogDaysSettings)
                    {
                        if (xnLogDaysSettings["Days"] != null)
                        {
                            Objects.MyLogsHistory LogsHistory = new Objects.MyLogsHistory(Utility.ToInt(xnLogDaysSettings["Days"].InnerText.Trim()));
                            currentCfg.logHistory = LogsHistory;
                            LogWriter.LogWrite("Read .config: " + LogsHistory.print());
                        }
                    }
                    #endregion

                    #region PRINTERS DELAY  (USER SETTINGS)
                    // Needs both Delay and Enable. Delay uses int.Parse, so non-integer text
                    // throws to the section-wide catch and the sections after it are not read.
                    XmlNodeList PrintDelaySettings = settingsNode.SelectNodes(".//PrintSettings");
                    foreach (XmlNode xnPrintDelaySettings in PrintDelaySettings)
                    {
                        if (xnPrintDelaySettings["Delay"] != null && xnPrintDelaySettings["Enable"] != null)
                        {
                            Objects.MyPrintDelay PrintDelay = new Objects.MyPrintDelay(int.Parse(xnPrintDelaySettings["Delay"].InnerText.Trim()), Utility.ToBoolean(xnPrintDelaySettings["Enable"].InnerText.Trim()));
                            currentCfg.printDelay = PrintDelay;
                            LogWriter.LogWrite("Read .config: " + PrintDelay.print());
                        }
                    }
                    #endregion

                    #region DISCONNECT MAP DRIVE AT LOGON (USER SETTINGS)
                    // If no DiscMapDrvLogon element has Enable, the ConfigSettings default is
                    // kept.
                    XmlNodeList DiscMapDrvLogon = settingsNode.SelectNodes(".//DiscMapDrvLogon");
                    foreach (XmlNode xnDiscMapDrvLogon in DiscMapDrvLogon)
                    {
                        if (xnDiscMapDrvLogon["Enable"] != null)
                        {
                            bool IsToEnableDrvLogon = Utility.ToBoolean(xnDiscMapDrvLogon["Enable"].InnerText.Trim());
                            currentCfg.discMapDrvLogon = IsToEnableDrvLogon;
                            LogWriter.LogWrite("Read .config: Disconnect map drive at logon - enable: " + IsToEnableDrvLogon.ToString());
                        }
                    }
                    #endregion

                    #region FIRST LOGON DETECTION (USER SETTINGS)
                    XmlNodeList FirstLogonDetection = settingsNode.SelectNodes(".//FirstLogonDetection");
                    foreach (XmlNode xnFirstLogonDetection in FirstLogonDetection)
                    {
                        // Enable and Message are required together; with only one, both fields
                        // stay unchanged.
                        if (xnFirstLogonDetection["Enable"] != null && xnFirstLogonDetection["Message"] != null)
                        {
                            bool FlEnable = Utility.ToBoolean(xnFirstLogonDetection["Enable"].InnerText.Trim());
                            string Message = xnFirstLogonDetection["Message"].InnerText.Trim();
                            currentCfg.firtLogonDetection = FlEnable;
                            currentCfg.firtLogonMessage = Message;
                            LogWriter.LogWrite("Read .config: Firt logon detection - enable: " + FlEnable.ToString() + " - message: " + Message);
                        }
                    }
                    #endregion

                    #region RUN FOR ADMINISTRATORS (USER SETTINGS)
                    // The last RunForAdministrators with Enable decides the flag.
                    XmlNodeList RunForAdministrators = settingsNode.SelectNodes(".//RunForAdministrators");
                    foreach (XmlNode xnRunForAdministrators in RunForAdministrators)
                    {
                        if (xnRunForAdministrators["Enable"] != null)
                        {
                            bool RunForAdministratorsFlag = Utility.ToBoolean(xnRunForAdministrators["Enable"].InnerText.Trim());
                            currentCfg.runForAdministrators = RunForAdministratorsFlag;
                            LogWriter.LogWrite("Read .config: Run for administrator - enable: " + RunForAdministratorsFlag.ToString());
                        }
                    }
                    #endregion

                    #region DAYS BEFORE EXPIRATION (USER SETTINGS)
                    XmlNodeList DaysBeforeExpiration = settingsNode.SelectNodes(".//DaysBeforeExpiration");
                    foreach (XmlNode xnDaysBeforeExpiration in DaysBeforeExpiration)
                    {
                        // Both elements are required. DaysWarning is kept as text, not parsed, so
                        // any value passes here.
                        if (xnDaysBeforeExpiration["DaysWarning"] != null && xnDaysBeforeExpiration["MessageWarning"] != null)
                        {
                            string daysPass = xnDaysBeforeExpiration["DaysWarning"].InnerText.Trim();
                            currentCfg.daysPasswordExpiring = daysPass;
                            string passExpiredMessage = xnDaysBeforeExpiration["MessageWarning"].InnerText.Trim();
                            currentCfg.messagePasswordExpiring = passExpiredMessage;
                            LogWriter.LogWrite("Read .config: daysBeforeExpiration - daysWarning: " + daysPass.ToString() + " - messageWarning " + passExpiredMessage.ToString());
                        }
                    }
                    #endregion

                    #region THEME (USER SETTINGS)
                    // The last Theme with a Value wins, stored trimmed.
                    XmlNodeList Theme = settingsNode.SelectNodes(".//Theme");
                    foreach (XmlNode xnTheme in Theme)
                    {
                        if (xnTheme["Value"] != null)
                        {
                            string theme = xnTheme["Value"].InnerText.Trim();
                            currentCfg.theme = theme;
                            LogWriter.LogWrite("Read .config: Theme - value: " + theme);
                        }
                    }
                    #endregion

                    #region REGISTRY DEFAULTS (USER SETTINGS)
                    // Holds each tweak Id with its Enable state for this block. The comparer
                    // ignores case, so Foo and foo are one key, and Ids are kept whether or not
                    // the catalog knows them.
                    Dictionary<string, bool> enabledTweaks =
                        new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
                    // Matches Reg elements that sit directly under a RegistryDefaults element at
                    // any depth in the block.
                    XmlNodeList RegistryDefaults = settingsNode.SelectNodes(".//RegistryDefaults/Reg");
                    foreach (XmlNode xnRegDef in RegistryDefaults)
                    {
                        // Entries without an Id element are skipped, and so are entries whose Id
                        // is blank after trimming.
                        if (xnRegDef["Id"] == null)
                        {
                            continue;
                        }
                        string tweakId = xnRegDef["Id"].InnerText.Trim();
                        if (tweakId.Length == 0)
                        {
                            continue;
                        }
                        // A missing Enable means false here, unlike the entry lists above, where
                        // it means enabled.
                        bool tweakEnabled = xnRegDef["Enable"] != null &&
                            Utility.ToBoolean(xnRegDef["Enable"].InnerText.Trim());
                        // The indexer overwrites, so the last entry for an Id, in any casing,
                        // decides its state.
                        enabledTweaks[tweakId] = tweakEnabled;
                    }
                    // Assigned even when empty, replacing any default dictionary.
                    currentCfg.registryDefaults = enabledTweaks;
                    // Both counts come from ConfigSettings.enabledRegistryDefaultIds and
                    // RegistryTweakCatalog.All, not from this method.
                    LogWriter.LogWrite("Read .config: Registry defaults: " +
                        currentCfg.enabledRegistryDefaultIds().Count.ToString() +
                        " enabled of " + RegistryTweakCatalog.All.Count.ToString() + " in catalog");
                    #endregion

                    LogWriter.LogWrite("Read .config... Done.");

                }
                else
                {
                    // No Settings query matched. The method still returns true, with every field
                    // at its default.
                    LogWriter.LogWrite(LogType.Warning, "CFG Read - Container '" + containerNodeName + "' and Default not found.");
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged here; the outer catch logs the full exception text.
                LogWriter.LogWrite(LogType.Warning, "CFG Read - Error reading xml configuration parameters: " + ex.Message);
            }

            LogWriter.LogWrite("Read .config... Done.");
            // Both exits assign the out parameter before returning.
            inoutcurrentCfg = currentCfg;
            return true;
        }
        catch (Exception ex)
        {
            LogWriter.LogWrite(LogType.Warning, "Read .config error: " + ex.ToString());
            inoutcurrentCfg = currentCfg;
            return false;
        }
    }

    /// <summary>
    /// Reads one debug flag for the caller, chosen by execName, from every matching element in the
    /// file regardless of container. The result starts as true and every failure path returns the
    /// value held at that point, so a missing file gives true.
    /// </summary>
    public static bool ReadDebugNode(string productName, string productVersion, string logDirectory, string logFileName, LogWriter LogWriter,
        string configDirectory, string configFileName, string execName)
    {
        Utility Utility = new Utility(productName, productVersion, configDirectory, logDirectory, logFileName, LogWriter);
        // This starting value is what the caller receives when no Enable could be read.
        bool DebugEnabled = true;

        try
        {
            string configFilePath = configDirectory + @"\" + configFileName;
            LogWriter.LogWrite("Reading CFG debug param from file name: " + configFilePath);

            string text = File.ReadAllText(configFilePath);
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(text);

            string NodeSearched = "";

            // Blank execName returns true at once. A null execName throws on Trim and reaches the
            // outer catch, which also returns true.
            if (execName.Trim() != "")
            {
                // Server-side codes SRV, TCP, CSL, LIC, STT and CTX map to DebugFullVerbose, and
                // USR, LGN, SSN and PRT map to DebugLogon. The comparison is exact, case-sensitive
                // and on the untrimmed value, and any other code leaves NodeSearched empty.
                switch (execName)
                {
                    case "SRV":
                        NodeSearched = "DebugFullVerbose";
                        break;
                    case "TCP":
                        NodeSearched = "DebugFullVerbose";
                        break;
                    case "CSL":
                        NodeSearched = "DebugFullVerbose";
                        break;
                    case "LIC":
                        NodeSearched = "DebugFullVerbose";
                        break;
                    case "STT":
                        NodeSearched = "DebugFullVerbose";
                        break;
                    case "USR":
                        NodeSearched = "DebugLogon";
                        break;
                    case "LGN":
                        NodeSearched = "DebugLogon";
                        break;
                    case "SSN":
                        NodeSearched = "DebugLogon";
                        break;
                    case "PRT":
                        NodeSearched = "DebugLogon";
                        break;
                    case "CTX":
                        NodeSearched = "DebugFullVerbose";
                        break;
                }
            }
            else
            {
                LogWriter.LogWrite(LogType.Warning, "Reading CFG debug param with value: Not found xml debug param");
                return DebugEnabled;
            }

            try
            {
                // Searches the whole document, so the same tag in other Settings blocks also
                // counts. Example: Enable true in one block and false in a later one gives false,
                // since the last element in document order wins.
                XmlNodeList nodeList = xmlDocument.GetElementsByTagName(NodeSearched);
                foreach (XmlNode xmlNode in nodeList)
                {
                    // An element without an Enable child throws here, and the catch keeps the
                    // value read so far.
                    DebugEnabled = Utility.ToBoolean(xmlNode["Enable"].InnerText.Trim());
                }

                LogWriter.LogWrite("Reading CFG debug param FOUND with value: " + DebugEnabled.ToString());
            }
            catch (Exception)
            {
                LogWriter.LogWrite(LogType.Warning, "Reading CFG debug param: NOT FOUND from config file! Setting default value!");
            }

            return DebugEnabled;
        }
        catch (Exception ex)
        {
            LogWriter.LogWrite(LogType.Warning, "Reading CFG debug param error: " + ex.ToString());
            return DebugEnabled;
        }
    }

    /// <summary>
    /// Calls ReadXMLconfig and then ReadDebugNode on the same file, parsing it twice. The return
    /// value reflects only the settings read.
    /// </summary>
    public static bool ReadXmlComplete(string productName, string productVersion, string logDirectory, string logFileName, LogWriter LogWriter,
        string configDirectory, string configFileName, string execName, string agentsFileName, string containerFileName,
        out ConfigSettings inoutCurrentCfg, out bool inoutDebugEnabled)
    {
        try
        {
            ConfigSettings mySettings;
            // Container resolution and its notices happen inside this call.
            bool SettingsResult = ReadXMLconfig(productName, productVersion, logDirectory, logFileName, LogWriter, configDirectory,
                configFileName, agentsFileName, containerFileName, out mySettings);
            inoutCurrentCfg = mySettings;

            try
            {
                bool DebugEnabled = ReadDebugNode(productName, productVersion, logDirectory, logFileName, LogWriter, configDirectory, configFileName, execName);
                inoutDebugEnabled = DebugEnabled;
                return SettingsResult;
            }
            catch (Exception ex)
            {
                // A debug read that throws sets the flag to false here, while ReadDebugNode's own
                // catches return true.
                LogWriter.LogWrite(LogType.Error, "Error: Reading CFG debug param from configuration: " + ex.Message);
                inoutDebugEnabled = false;
                return SettingsResult;
            }
        }
        catch (Exception ex)
        {
            // If anything outside both reads throws, both out parameters get fresh defaults and
            // the method returns false.
            ConfigSettings myDefaultSettings = new ConfigSettings();
            inoutCurrentCfg = myDefaultSettings;
            inoutDebugEnabled = false;
            LogWriter.LogWrite(LogType.Error, "Error reading .config: " + ex.Message);
            return false;
        }
    }

    // Container name for this machine; "Default" when it could not be resolved.
    public static string GetContainerNameForCurrentMachine(string agentsXmlPath, string containerXmlPath, LogWriter LogWriter)
    {
        // The notices are collected and logged only when the situation changes.
        List<KeyValuePair<string, string>> notices = new List<KeyValuePair<string, string>>();
        // Direct log lines are written during resolution. The notices list is held back and passed
        // on only after the name is known.
        string resolved = ResolveForCurrentMachine(agentsXmlPath, containerXmlPath, LogWriter, notices);
        // Logs the notices only if they differ from those of the previous call, so a machine that
        // stays unresolved does not repeat its warnings at every logon.
        EmitIfChanged(notices, LogWriter);
        return resolved;
    }

    /// <summary>
    /// Guards ultimaSituazione_ across threads.
    /// </summary>
    private static readonly object situazioneLock_ = new object();
    /// <summary>
    /// The joined text of the last emitted notices. Empty is the starting and reset state, so a
    /// call with no notices leaves nothing to log.
    /// </summary>
    private static string ultimaSituazione_ = "";

    private static void EmitIfChanged(List<KeyValuePair<string, string>> notices, LogWriter LogWriter)
    {
        // The key is built from the messages only, so a notice repeated at another level still
        // counts as unchanged.
        string description = string.Join("\n", notices.Select(a => a.Value));
        lock (situazioneLock_)
        {
            // The comparison and the update happen together under the lock, so of two threads
            // bringing the same new situation only one logs it; logging itself runs outside the
            // lock. Example: the no-match notice logs on the first call, not on an identical
            // second call, and again after a call with no notices has emptied the key.
            if (description == ultimaSituazione_) return;
            ultimaSituazione_ = description;
        }
        foreach (KeyValuePair<string, string> notice in notices)
        {
            LogWriter.LogWrite(notice.Key, notice.Value);
        }
    }

    /// <summary>
    /// Empties the stored key so the next non-empty notices are logged even if unchanged.
    /// </summary>
    public static void DimenticaSituazione()
    {
        lock (situazioneLock_)
        {
            ultimaSituazione_ = "";
        }
    }

    /// <summary>
    /// Tries the agents file, then the stored container.last value, then Default. Only a name from
    /// the agents file is recorded, and a restored name is not written back.
    /// </summary>
    private static string ResolveForCurrentMachine(string agentsXmlPath, string containerXmlPath, LogWriter LogWriter,
        List<KeyValuePair<string, string>> notices)
    {
        string nodeContainerName = ResolveContainerFromAgents(agentsXmlPath, containerXmlPath, LogWriter, notices);

        // container.last lives in the directory of the agents file; an empty value here disables
        // both reading and recording it.
        string configDirectory = "";
        try
        {
            // C:\cfg\agents.cfg gives C:\cfg. An invalid path throws into the catch, and a root
            // path yields null; either way the directory stays unusable.
            configDirectory = Path.GetDirectoryName(agentsXmlPath);
        }
        catch (Exception ex)
        {
            LogWriter.LogWrite(LogType.Warning, "Cannot derive the configuration folder: " + ex.Message);
        }

        // A non-empty name from the agents file is used as is, without checking it against the
        // container list.
        if (!string.IsNullOrEmpty(nodeContainerName))
        {
            RememberContainer(configDirectory, containerXmlPath, nodeContainerName, LogWriter);
            return nodeContainerName;
        }

        // Reached when the agents file gave no name, whether from a missing file, no match, an
        // agent without container data, or an error.
        string lastKnownContainer = ReadLastKnownContainer(configDirectory, LogWriter);
        if (!string.IsNullOrEmpty(lastKnownContainer))
        {
            // A digits-only value is looked up as an ID, anything else as a name. Either must
            // still be present in the container list.
            string restored = ResolveRememberedContainer(containerXmlPath, lastKnownContainer, LogWriter);
            if (restored != null)
            {
                // A restored Default gets its own warning text; both branches return the restored
                // name.
                if (string.Equals(restored, DefaultContainerName, StringComparison.OrdinalIgnoreCase))
                {
                    notices.Add(new KeyValuePair<string, string>(LogType.Warning,
                        "This machine has no container in the agents file, and the last one it belonged to was Default: it keeps using Default. Assign it to a container from the console."));
                }
                else
                {
                    notices.Add(new KeyValuePair<string, string>(LogType.Warning,
                        "This machine has no container in the agents file. Using the last container it belonged to, '" + restored + "', instead of Default. This is provisional: assign the machine to a container from the console."));
                }
                return restored;
            }

            // The stored value is left as it is, so these two notices recur on every call until
            // the agents file yields a name, though EmitIfChanged logs them only once per change.
            notices.Add(new KeyValuePair<string, string>(LogType.Warning,
                "The last known container " + DescribeRemembered(lastKnownContainer) + " no longer exists. Falling back to Default."));
            notices.Add(new KeyValuePair<string, string>(LogType.Error,
                "Unable to resolve the container for this machine. Using fallback value: 'Default'. The user will receive the Default configuration instead of the assigned one."));
            return DefaultContainerName;
        }

        // Covers machines that were never assigned, such as datastores and servers. It is a
        // warning, not an error.
        notices.Add(new KeyValuePair<string, string>(LogType.Warning,
            "This machine has no container in the agents file and has never been assigned to one: using 'Default'. If it should receive a profile, assign it from the console; if it is not a profiled agent - a datastore, for instance - this is expected."));
        return DefaultContainerName;
    }

    /// <summary>
    /// Returns a container name or null. Only the no-match and unresolved-ID cases add deferred
    /// notices; a missing file, an agent without data and exceptions log directly on every call.
    /// </summary>
    private static string ResolveContainerFromAgents(string agentsXmlPath, string containerXmlPath, LogWriter LogWriter,
        List<KeyValuePair<string, string>> notices)
    {
        try
        {
            if (!File.Exists(agentsXmlPath))
            {
                LogWriter.LogWrite("Agents file not found at '" + agentsXmlPath + "'.");
                return null;
            }

            // Example: host PC01 in domain corp.example gives PC01.corp.example. Without a domain,
            // the FQDN is just the host name.
            string currentHostName = Dns.GetHostName();
            string domainName = IPGlobalProperties.GetIPGlobalProperties().DomainName;
            string currentFqdn = !string.IsNullOrEmpty(domainName) ? currentHostName + "." + domainName : currentHostName;

            // Every resolved address is tried in the IP step. A lookup failure throws to the final
            // catch, and the result is null.
            IPAddress[] hostAddresses = Dns.GetHostAddresses(currentHostName);

            LogWriter.LogWrite(string.Format("Current machine details - Host: {0}, FQDN: {1}, Detected IPs: {2}", currentHostName, currentFqdn, hostAddresses.Length));

            XmlDocument doc = new XmlDocument();
            doc.Load(agentsXmlPath);

            // Sanitized the same way as the config file, before any agent value is compared.
            int sanitizedValues = ConfigText.SanitizeXmlText(doc, (string detail) =>
                LogWriter.LogWrite(LogType.Warning, "Agents file - tampered value in " + agentsXmlPath + " " + detail));
            if (sanitizedValues > 0)
            {
                LogWriter.LogWrite(LogType.Warning, string.Format(
                    "Agents file - {0} value(s) in '{1}' contained invalid characters and were sanitized before use.",
                    sanitizedValues, agentsXmlPath));
            }

            // Every Agent element at any depth, in document order. Each of the three steps walks
            // this list again from the start.
            XmlNodeList agents = doc.GetElementsByTagName("Agent");

            // The first agent found with container data, which stops the search.
            XmlNode matchedAgentNode = null;
            string matchMethod = string.Empty;

            // The first matching agent without container data, across all steps in order. It is
            // used only when no step finds an agent with data.
            XmlNode unassignedMatch = null;
            string unassignedMethod = string.Empty;

            // Step one compares the manual FQDN, ignoring case, with the machine's FQDN and its
            // bare host name. Empty values never match.
            foreach (XmlNode agentNode in agents)
            {
                string agentFqdnManual = agentNode.SelectSingleNode("AgentFqdnManual")?.InnerText?.Trim();
                if (!string.IsNullOrEmpty(agentFqdnManual) &&
                    (string.Equals(agentFqdnManual, currentFqdn, StringComparison.OrdinalIgnoreCase) ||
                     string.Equals(agentFqdnManual, currentHostName, StringComparison.OrdinalIgnoreCase)))
                {
                    string method = "FQDN Manual (" + agentFqdnManual + ")";
                    // An agent with container data ends the search. One without it is only held as
                    // the fallback, and only if no fallback is held yet.
                    if (HasContainerInfo(agentNode))
                    {
                        matchedAgentNode = agentNode;
                        matchMethod = method;
                        break;
                    }
                    if (unassignedMatch == null) { unassignedMatch = agentNode; unassignedMethod = method; }
                }
            }

            // Step two, automatic FQDN, runs only if step one found no agent with container data.
            if (matchedAgentNode == null)
            {
                foreach (XmlNode agentNode in agents)
                {
                    string agentFqdnFull = agentNode.SelectSingleNode("AgentFqdnFull")?.InnerText?.Trim();
                    // A missing element gives null, which never equals the non-null host strings,
                    // so such agents fail this step.
                    string agentFqdnShort = agentNode.SelectSingleNode("AgentFqdn")?.InnerText?.Trim();

                    // The full name is checked against both the FQDN and the bare host name,
                    // covering agents recorded without a domain. The short name is checked against
                    // the host name.
                    if (string.Equals(agentFqdnFull, currentFqdn, StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(agentFqdnShort, currentHostName, StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(agentFqdnFull, currentHostName, StringComparison.OrdinalIgnoreCase))
                    {
                        string method = "FQDN Auto (Full: " + agentFqdnFull + ", Short: " + agentFqdnShort + ")";
                        if (HasContainerInfo(agentNode))
                        {
                            matchedAgentNode = agentNode;
                            matchMethod = method;
                            break;
                        }
                        if (unassignedMatch == null) { unassignedMatch = agentNode; unassignedMethod = method; }
                    }
                }
            }

            // Step three compares the agent IP text with each of this host's addresses.
            if (matchedAgentNode == null)
            {
                foreach (XmlNode agentNode in agents)
                {
                    // The text must equal IPAddress.ToString exactly, so an address written with
                    // leading zeros does not match.
                    string agentIp = agentNode.SelectSingleNode("AgentIp")?.InnerText?.Trim();
                    if (!string.IsNullOrEmpty(agentIp))
                    {
                        foreach (IPAddress ip in hostAddresses)
                        {
                            string ipString = ip.ToString();
                            if (string.Equals(agentIp, ipString, StringComparison.OrdinalIgnoreCase))
                            {
                                string method = "IP Address (" + agentIp + ")";
                                if (HasContainerInfo(agentNode))
                                {
                                    matchedAgentNode = agentNode;
                                    matchMethod = method;
                                }
                                else if (unassignedMatch == null) { unassignedMatch = agentNode; unassignedMethod = method; }
                                // Stops at the first equal address for this agent. The outer loop
                                // breaks only when that agent had container data.
                                break;
                            }
                        }
                    }
                    if (matchedAgentNode != null)
                    {
                        break;
                    }
                }
            }

            // No agent with container data was found, so the first unassigned match takes its
            // place.
            if (matchedAgentNode == null && unassignedMatch != null)
            {
                matchedAgentNode = unassignedMatch;
                matchMethod = unassignedMethod;
                LogWriter.LogWrite("This machine is in the agents file without a container: not assigned yet.");
            }

            if (matchedAgentNode != null)
            {
                string agentName = matchedAgentNode.SelectSingleNode("AgentName")?.InnerText?.Trim() ?? "Unknown";
                LogWriter.LogWrite("Matching agent found for this machine. Criterion: " + matchMethod + ". Agent Name: " + agentName);

                // A valid ContainerId is resolved through the container list first. ContainerName
                // is consulted only if that lookup returns nothing.
                string containerIdStr = matchedAgentNode.SelectSingleNode("ContainerId")?.InnerText?.Trim();
                if (!string.IsNullOrEmpty(containerIdStr) && int.TryParse(containerIdStr, out int targetId))
                {
                    LogWriter.LogWrite(string.Format("Searching ContainerId '{0}' in file {1}", targetId, containerXmlPath));
                    if (File.Exists(containerXmlPath))
                    {
                        XDocument containerDoc = XDocument.Load(containerXmlPath);
                        // The first Configuration whose ID equals targetId. Entries whose
                        // ConfigurationId is not an integer are skipped.
                        var configNode = containerDoc.Root?.Elements("Configuration")
                            .FirstOrDefault(x => x.Element("ConfigurationId") != null && int.TryParse(x.Element("ConfigurationId").Value, out int nodeId) && nodeId == targetId);

                        if (configNode != null && configNode.Element("ConfigurationName") != null)
                        {
                            // Set when ConfigText.Sanitize reports a replaced value. The reason is
                            // then logged as a warning, and the sanitized name is still returned.
                            string nameTampering;
                            string resolvedName = ConfigText.Sanitize(
                                configNode.Element("ConfigurationName").Value, out nameTampering);
                            if (nameTampering != null)
                            {
                                LogWriter.LogWrite(LogType.Warning, "Container file - tampered ConfigurationName in " + containerXmlPath + ": " + nameTampering);
                            }
                            LogWriter.LogWrite(string.Format("Container found via ID '{0}'. Name: '{1}'", targetId, resolvedName));
                            return resolvedName;
                        }
                        else
                        {
                            LogWriter.LogWrite(string.Format("No configuration found for ConfigurationId '{0}' in {1}", targetId, containerXmlPath));
                        }
                    }
                    else
                    {
                        LogWriter.LogWrite("Configuration file not found at '" + containerXmlPath + "'. Unable to resolve ID.");
                    }
                }

                // Reached when there is no ID, the ID is not a number, the container file is
                // missing, or the ID is not listed in it.
                string directName = matchedAgentNode.SelectSingleNode("ContainerName")?.InnerText?.Trim();
                if (!string.IsNullOrEmpty(directName))
                {
                    LogWriter.LogWrite("Using direct ContainerName found in agent: '" + directName + "'");
                    return directName;
                }

                // An agent with neither field only logs a line. A non-empty ContainerId that led
                // nowhere, with no ContainerName to stand in, adds an error notice.
                if (string.IsNullOrEmpty(containerIdStr))
                {
                    LogWriter.LogWrite("Agent found, but not assigned to a container yet.");
                }
                else
                {
                    notices.Add(new KeyValuePair<string, string>(LogType.Error,
                        "This machine is assigned to container ID '" + containerIdStr + "', which does not exist in " + containerXmlPath + "."));
                }
            }
            else
            {
                // The single notice for an unmatched machine. It repeats in the log only when the
                // situation changes.
                notices.Add(new KeyValuePair<string, string>(LogType.Warning, "No matching agent found in the XML file for this machine."));
            }
        }
        catch (Exception ex)
        {
            // Any failure in host lookup, file loading or parsing ends here with null and no
            // notice.
            LogWriter.LogWrite(LogType.Error, "Error reading agents file. Error: " + ex.Message);
        }

        return null;
    }

    /// <summary>
    /// True when some Configuration's sanitized, trimmed name equals the trimmed argument, ignoring
    /// case; " sales " matches Sales. A missing file or a read error gives false.
    /// </summary>
    private static bool ContainerExists(string containerXmlPath, string containerName, LogWriter LogWriter)
    {
        try
        {
            if (!File.Exists(containerXmlPath)) return false;
            XDocument containerDoc = XDocument.Load(containerXmlPath);
            return containerDoc.Root != null &&
                containerDoc.Root.Elements("Configuration").Any(x =>
                    x.Element("ConfigurationName") != null &&
                    string.Equals(ConfigText.Sanitize(x.Element("ConfigurationName").Value).Trim(),
                        containerName.Trim(), StringComparison.OrdinalIgnoreCase));
        }
        catch (Exception ex)
        {
            LogWriter.LogWrite(LogType.Warning, "Cannot check the container list: " + ex.Message);
            return false;
        }
    }

    /// <summary>
    /// The stored value is an ID when it is digits only, otherwise a name. A name is returned as
    /// stored once the list confirms it.
    /// </summary>
    private static string ResolveRememberedContainer(string containerXmlPath, string remembered, LogWriter LogWriter)
    {
        int id;
        // NumberStyles.None rejects signs and spaces: "12" is treated as ID 12, while "-3" is
        // checked as a name.
        if (int.TryParse(remembered, NumberStyles.None, CultureInfo.InvariantCulture, out id))
        {
            return ContainerNameById(containerXmlPath, id, LogWriter);
        }
        return ContainerExists(containerXmlPath, remembered, LogWriter) ? remembered : null;
    }

    /// <summary>
    /// Formats the stored value for a warning with the same digits-only test: "12" gives (ID 12)
    /// and Sales gives 'Sales'.
    /// </summary>
    private static string DescribeRemembered(string remembered)
    {
        int id;
        return int.TryParse(remembered, NumberStyles.None, CultureInfo.InvariantCulture, out id)
            ? "(ID " + id.ToString() + ")"
            : "'" + remembered + "'";
    }

    /// <summary>
    /// Returns the sanitized, trimmed name of the first Configuration whose ConfigurationId parses
    /// to id. Entries missing either element, or with a non-numeric ID, are skipped.
    /// </summary>
    private static string ContainerNameById(string containerXmlPath, int id, LogWriter LogWriter)
    {
        try
        {
            if (!File.Exists(containerXmlPath)) return null;
            XDocument containerDoc = XDocument.Load(containerXmlPath);
            if (containerDoc.Root == null) return null;
            foreach (XElement configNode in containerDoc.Root.Elements("Configuration"))
            {
                if (configNode.Element("ConfigurationId") == null || configNode.Element("ConfigurationName") == null)
                {
                    continue;
                }
                int nodeId;
                if (!int.TryParse(configNode.Element("ConfigurationId").Value.Trim(), out nodeId) || nodeId != id)
                {
                    continue;
                }
                return ConfigText.Sanitize(configNode.Element("ConfigurationName").Value).Trim();
            }
        }
        catch (Exception ex)
        {
            LogWriter.LogWrite(LogType.Warning, "Cannot read the container list: " + ex.Message);
        }
        return null;
    }

    /// <summary>
    /// Gives the ConfigurationId for a container name. Blank input and Default, in any casing and
    /// with surrounding spaces, give 0 without reading the list. A name the list lacks also gives
    /// 0, with a warning.
    /// </summary>
    public static int ContainerIdOrDefault(string containerXmlPath, string containerName, LogWriter LogWriter)
    {
        if (string.IsNullOrWhiteSpace(containerName) ||
            string.Equals(containerName.Trim(), DefaultContainerName, StringComparison.OrdinalIgnoreCase))
        {
            return 0;
        }
        int? id = ContainerIdByName(containerXmlPath, containerName, LogWriter);
        if (id.HasValue) return id.Value;
        LogWriter.LogWrite(LogType.Warning,
            "The container '" + containerName + "' is not in the container list: using Default (ID 0).");
        return 0;
    }

    /// <summary>
    /// Returns the first parseable ConfigurationId whose sanitized, trimmed name matches, ignoring
    /// case. It gives null when there is no such entry, the path is empty or missing, or reading
    /// fails.
    /// </summary>
    private static int? ContainerIdByName(string containerXmlPath, string containerName, LogWriter LogWriter)
    {
        try
        {
            if (string.IsNullOrEmpty(containerXmlPath) || !File.Exists(containerXmlPath)) return null;
            XDocument containerDoc = XDocument.Load(containerXmlPath);
            if (containerDoc.Root == null) return null;
            foreach (XElement configNode in containerDoc.Root.Elements("Configuration"))
            {
                if (configNode.Element("ConfigurationId") == null || configNode.Element("ConfigurationName") == null)
                {
                    continue;
                }
                if (!string.Equals(ConfigText.Sanitize(configNode.Element("ConfigurationName").Value).Trim(),
                    containerName.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                int id;
                // A match with a non-numeric ID is passed over and the search continues, so a
                // later entry with the same name can still supply an ID.
                if (int.TryParse(configNode.Element("ConfigurationId").Value.Trim(), out id)) return id;
            }
        }
        catch (Exception ex)
        {
            LogWriter.LogWrite(LogType.Warning, "Cannot read the container list: " + ex.Message);
        }
        return null;
    }

    /// <summary>
    /// Returns the stored value, or null when the directory is empty, the file is missing, its
    /// content is blank after trimming, or reading fails.
    /// </summary>
    private static string ReadLastKnownContainer(string configDirectory, LogWriter LogWriter)
    {
        try
        {
            if (string.IsNullOrEmpty(configDirectory)) return null;
            string path = Path.Combine(configDirectory, LastContainerFileName);
            if (!File.Exists(path)) return null;
            // Sanitized and then trimmed, so whitespace-only content counts as no stored value.
            string remembered = ConfigText.Sanitize(File.ReadAllText(path)).Trim();
            return string.IsNullOrEmpty(remembered) ? null : remembered;
        }
        catch (Exception ex)
        {
            LogWriter.LogWrite(LogType.Warning, "Cannot read the last known container: " + ex.Message);
            return null;
        }
    }

    /// <summary>
    /// Writes container.last only when the value changes, and logs each write. Nothing happens
    /// without a directory or a name.
    /// </summary>
    private static void RememberContainer(string configDirectory, string containerXmlPath, string containerName, LogWriter LogWriter)
    {
        try
        {
            if (string.IsNullOrEmpty(configDirectory) || string.IsNullOrEmpty(containerName)) return;
            string path = Path.Combine(configDirectory, LastContainerFileName);
            // Example: Sales listed with ConfigurationId 7 is stored as 7. A name the list lacks
            // is stored as its trimmed text.
            int? containerId = ContainerIdByName(containerXmlPath, containerName, LogWriter);
            string recorded = containerId.HasValue
                ? containerId.Value.ToString(CultureInfo.InvariantCulture)
                : containerName.Trim();

            if (File.Exists(path))
            {
                // Compared trimmed and ignoring case, so SALES already stored is not rewritten as
                // Sales.
                string current = File.ReadAllText(path).Trim();
                if (string.Equals(current, recorded, StringComparison.OrdinalIgnoreCase)) return;
            }
            // Replaces the file's content. A failure is logged as a warning and does not change
            // the name returned to the caller.
            File.WriteAllText(path, recorded);
            LogWriter.LogWrite("Container for this machine recorded as '" + containerName.Trim() + "'" +
                (containerId.HasValue ? " (ID " + recorded + ")." : ", by name: its ID was not found in the container list."));
        }
        catch (Exception ex)
        {
            LogWriter.LogWrite(LogType.Warning, "Cannot record the container for this machine: " + ex.Message);
        }
    }

    /// <summary>
    /// True when the agent has an integer ContainerId or a non-empty ContainerName. Only such
    /// agents can end a matching step; the others serve as unassigned fallbacks.
    /// </summary>
    private static bool HasContainerInfo(XmlNode agentNode)
    {
        // Example: ContainerId abc and no ContainerName gives false, while ContainerId 3 gives
        // true even if 3 is not in the container list.
        string containerId = agentNode.SelectSingleNode("ContainerId")?.InnerText?.Trim();
        int targetId;
        if (!string.IsNullOrEmpty(containerId) && int.TryParse(containerId, out targetId))
        {
            return true;
        }

        string containerName = agentNode.SelectSingleNode("ContainerName")?.InnerText?.Trim();
        return !string.IsNullOrEmpty(containerName);
    }
}
