/*
 * Works out which container this machine belongs to and builds the logon configuration for that
 * container. It matches the host name, FQDN or IP address against the agents file, turns a
 * container ID into a name through the container list, and falls back to the value kept in
 * container.last or to Default. ReadXMLconfig then turns that name into an ID, picks one Settings
 * block of the main config file, and fills a ConfigSettings with per-entry lists and single-valued
 * options. ReadDebugNode reads one debug flag chosen by the caller's code, and ReadXmlComplete
 * runs both in turn. Notices from container resolution are buffered and logged only when they
 * differ from the last call's.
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
/// Apart from the lock-guarded notice memory below and the container.last file on disk, the class
/// keeps no state. The reading methods reload their XML files from disk on every call, so an edited
/// file takes effect on the next call.
/// </summary>
public static class XMLConfigReader
{
    /// <summary>
    /// ReadLastKnownContainer and RememberContainer both build this file's path from this name. The
    /// file holds either a numeric ConfigurationId or, when the list had no ID for the name, the
    /// name itself.
    /// </summary>
    private const string LastContainerFileName = "container.last";

    // The container's own name, never its ID.  One constant instead of a
    // dozen spellings of the same string "Default".
    private const string DefaultContainerName = "Default";

    /// <summary>
    /// Guards ultimaSituazione_, which EmitIfChanged and DimenticaSituazione may read and write
    /// from different threads.
    /// </summary>
    private static readonly object situazioneLock_ = new object();
    /// <summary>
    /// The joined text of the notices last emitted. The empty string is both the starting value and
    /// the reset value, so a call that produces no notices matches it and logs nothing.
    /// </summary>
    private static string ultimaSituazione_ = "";

    /// <summary>
    /// Returns true once the config file is loaded and parsed, even if reading the settings inside
    /// it stopped part way. It returns false only when something outside the inner try throws, such
    /// as a missing or malformed config file. The out value is set on both paths, to whatever
    /// ConfigSettings had been filled by then.
    /// </summary>
    public static bool ReadXMLconfig(string productName, string productVersion, string logDirectory, string logFileName, LogWriter LogWriter,
        string configDirectory, string configFileName, string agentsFileName, string containerFileName, out ConfigSettings inoutcurrentCfg)
    {
        // This Utility instance supplies the ToBoolean, ToInt, getBoolXML and getStringXML calls
        // used below. It is built per call from the same directories and writer.
        Utility Utility = new Utility(productName, productVersion, configDirectory, logDirectory, logFileName, LogWriter);
        LogWriter.LogWrite("Read .config... Start");
        // Created before the try so that the success path and the outer catch both hand the same
        // object back through the out parameter.
        ConfigSettings currentCfg = new ConfigSettings();

        try
        {
            // There is one list per repeating section. Each list is assigned to currentCfg only
            // after its section is read, so when no Settings block is found these fields are never
            // touched and the ConfigSettings defaults stand.
            ArrayList myPrintersList = new ArrayList();
            ArrayList myMappingList = new ArrayList();
            ArrayList myDrivesList = new ArrayList();
            ArrayList myRegistryList = new ArrayList();
            ArrayList mySubstList = new ArrayList();
            ArrayList myFiletypeList = new ArrayList();
            ArrayList myScriptList = new ArrayList();
            ArrayList myDefBrowserList = new ArrayList();
            ArrayList myODBCList = new ArrayList();

            // Resolved first because both the ID lookup and the Settings selection below depend on
            // the name. On the paths shown it always yields a name, with Default as the last
            // fallback.
            string containerNodeName = GetContainerNameForCurrentMachine(
                Path.Combine(configDirectory, agentsFileName),
                Path.Combine(configDirectory, containerFileName), LogWriter);

            // Stays 0 unless the container list holds an entry whose ConfigurationName equals the
            // resolved name. A name missing from the list therefore ends up with the same ID as an
            // explicit containerId 0.
            int containerId = 0;

            string containerCfgPath = Path.Combine(configDirectory, containerFileName);
            if (File.Exists(containerCfgPath))
            {
                try
                {
                    // Compares the raw element text with the resolved name, ignoring case. If
                    // several entries share the name, the first one wins.
                    XDocument containerDoc = XDocument.Parse(File.ReadAllText(containerCfgPath));
                    var containerNode = containerDoc.Root?.Elements("Configuration")
                        .FirstOrDefault(x => string.Equals((string)x.Element("ConfigurationName"), containerNodeName, StringComparison.OrdinalIgnoreCase));

                    if (containerNode != null && containerNode.Element("ConfigurationId") != null)
                    {
                        // A ConfigurationId that is not an integer throws here. The catch just
                        // below logs a warning and containerId stays 0.
                        containerId = int.Parse(containerNode.Element("ConfigurationId").Value);
                    }
                }
                catch (Exception ex)
                {
                    LogWriter.LogWrite(LogType.Warning, "Error resolving containerId from container.cfg: " + ex.Message);
                }
            }

            // The file is read as text and then parsed with LoadXml. A missing file or malformed
            // XML throws out to the outer catch, and the method returns false.
            string configFilePath = Path.Combine(configDirectory, configFileName);
            LogWriter.LogWrite("Read .config from file name: " + configFilePath + " for Container ID: " + containerId);

            string rawXmlContent = File.ReadAllText(configFilePath);
            XmlDocument xDoc = new XmlDocument();
            xDoc.LoadXml(rawXmlContent);

            // The whole document goes to ConfigText.SanitizeXmlText before any setting is read.
            // The callback turns each reported detail into a warning, and a returned count above
            // zero adds one summary line.
            int sanitizedValues = ConfigText.SanitizeXmlText(xDoc, (string detail) =>
                LogWriter.LogWrite(LogType.Warning, "CFG Read - tampered value in " + configFilePath + " " + detail));
            if (sanitizedValues > 0)
            {
                LogWriter.LogWrite(LogType.Warning, string.Format(
                    "CFG Read - {0} value(s) in '{1}' contained invalid characters and were sanitized before use.",
                    sanitizedValues, configFilePath));
            }

            // The ?? chain takes the first Settings element under root in this order: containerId
            // equal to the resolved ID, then a container attribute equal to the resolved name,
            // then containerId 0, then container Default. Example: name Sales with ID 7, no block
            // for 7 but one for 0, uses a container='Sales' block if one exists. When the ID is 0,
            // the first and third queries are the same.
            try
            {
                // Cerco il nodo relativo al container:
                XmlNode settingsNode = xDoc.SelectSingleNode($"/root/Settings[@containerId='{containerId}']") ??
                                       xDoc.SelectSingleNode($"/root/Settings[@container='{containerNodeName}']") ??
                                       xDoc.SelectSingleNode($"/root/Settings[@containerId='0']") ??
                                       xDoc.SelectSingleNode($"/root/Settings[@container='Default']");

                // Se settingsNode è null, semplicemente il blocco non viene eseguito e usa quelli di default.
                if (settingsNode != null)
                {
                    #region DEBUG SETTINGS
                    // The descendant search finds DebugLogon at any depth under the chosen block.
                    // When it appears more than once, each Enable overwrites the last, so the
                    // final one in document order wins. With none, the ConfigSettings default is
                    // kept.
                    XmlNodeList DebugLogon = settingsNode.SelectNodes(".//DebugLogon");
                    foreach (XmlNode xnDebugLogon in DebugLogon)
                    {
                        if (xnDebugLogon["Enable"] != null)
                        {
                            currentCfg.debugLogon = Utility.ToBoolean(xnDebugLogon["Enable"].InnerText.Trim());
                        }
                    }
                    LogWriter.LogWrite("Read .config: Debug logon mode: " + currentCfg.debugLogon.ToString());

                    // Follows the same last-one-wins rule as DebugLogon. ReadDebugNode reads these
                    // two flags again, but from the whole file rather than from this block.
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
                    // Stored here as a plain string and again further down as a MyStartMenu built
                    // from the same PathStartMenu elements, so both fields end up with the last
                    // Value found.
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
                    // A Print entry produces an item only when it has a PrintName. Entries without
                    // one are skipped without a log line.
                    XmlNodeList PrintersSettings = settingsNode.SelectNodes(".//Print");
                    foreach (XmlNode xnPrintersSettings in PrintersSettings)
                    {
                        // Each entry is read into its own state, so the flags of
                        // one entry never carry over to the next.
                        bool GroupFlag = false;
                        string GroupName = string.Empty;
                        bool ProductFlag = true;

                        try
                        {
                            // NotUserGroup and Enable go through Utility.ToBoolean, and Group is
                            // kept as trimmed text. If any of these throws, the values already set
                            // are kept and the rest stay at their starting values: GroupFlag
                            // false, no group, enabled.
                            if (xnPrintersSettings["NotUserGroup"] != null) { GroupFlag = Utility.ToBoolean(xnPrintersSettings["NotUserGroup"].InnerText.Trim()); }
                            if (xnPrintersSettings["Group"] != null) { GroupName = xnPrintersSettings["Group"].InnerText.Trim(); }
                            // A missing Enable means enabled, so only an explicit Enable can
                            // switch an entry off.
                            if (xnPrintersSettings["Enable"] != null) { ProductFlag = Utility.ToBoolean(xnPrintersSettings["Enable"].InnerText); }
                            else { ProductFlag = true; }
                        }
                        catch (Exception ex) { LogWriter.LogWrite(LogType.Warning, "Settings: cannot read the Group/Enable flags of a <" + xnPrintersSettings.Name + "> entry, using the defaults: " + ex.Message); }

                        if (xnPrintersSettings["PrintName"] != null)
                        {
                            string PrintName = xnPrintersSettings["PrintName"].InnerText.Trim();
                            // An empty or absent Group selects the group-less constructor, which
                            // takes neither GroupFlag nor a group name, so NotUserGroup is dropped
                            // for such entries. The log line uses printEmptyGroup to match.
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
                    // Assigned even when empty, so a chosen block without Print entries replaces
                    // the field with an empty list.
                    currentCfg.printers = myPrintersList;
                    #endregion

                    #region MAPP SETTINGS
                    // See the PRINTERS SETTINGS block above.
                    XmlNodeList MappingSettings = settingsNode.SelectNodes(".//Mapp");
                    // A Mapp entry is kept only when Letter, Name and Path are all present. If any
                    // one is missing, the entry is dropped without a log line.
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

                        if (xnMappingSettings["Letter"] != null && xnMappingSettings["Name"] != null && xnMappingSettings["Path"] != null)
                        {
                            string MappingLetter = xnMappingSettings["Letter"].InnerText.Trim();
                            string MappingName = xnMappingSettings["Name"].InnerText.Trim();
                            string MappingPath = xnMappingSettings["Path"].InnerText.Trim();

                            // Example: Group Accounting with NotUserGroup true builds the grouped
                            // MyMapping carrying both values. The same entry with an empty Group
                            // builds the group-less one, and NotUserGroup is not passed.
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
                    // As with printers, the mapping list replaces the field even when no Mapp
                    // entry qualified.
                    currentCfg.mapping = myMappingList;
                    #endregion

                    #region DRIVE SETTINGS
                    // See the PRINTERS SETTINGS block above.
                    XmlNodeList DrvSettings = settingsNode.SelectNodes(".//DrvSettings");
                    // A DrvSettings entry needs Letter, Visible and Access. Visible and Access are
                    // converted after the per-entry flag try, so if either conversion throws, the
                    // section-wide catch stops all remaining sections.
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
                    // Drive entries keep the order in which the descendant search met them, which
                    // is document order.
                    currentCfg.drives = myDrivesList;
                    #endregion

                    #region SUBSTITUTE SETTINGS
                    // See the PRINTERS SETTINGS block above.
                    XmlNodeList SubstSettings = settingsNode.SelectNodes(".//Substitute");
                    // Substitute entries need Letter and Path. Unlike Mapp, no Name is required.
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
                    // See the PRINTERS SETTINGS block above.
                    XmlNodeList RegistrySettings = settingsNode.SelectNodes(".//Registry");
                    // Registry entries carry RunOnce and File. MyRegistry takes ProductFlag before
                    // RunOnce and File, an argument order that differs from the other entry types.
                    foreach (XmlNode xnRegistrySettings in RegistrySettings)
                    {
                        bool GroupFlag = false;
                        string GroupName = string.Empty;
                        bool ProductFlag = true;

                        try
                        {
                            if (xnRegistrySettings["NotUserGroup"] != null) { GroupFlag = Utility.ToBoolean(xnRegistrySettings["NotUserGroup"].InnerText.Trim()); }
                            if (xnRegistrySettings["Group"] != null) { GroupName = xnRegistrySettings["Group"].InnerText.Trim(); }
                            // There is no else branch here. ProductFlag already starts true for
                            // each entry, so a missing Enable still means enabled.
                            if (xnRegistrySettings["Enable"] != null) { ProductFlag = Utility.ToBoolean(xnRegistrySettings["Enable"].InnerText.Trim()); }
                        }
                        catch (Exception ex) { LogWriter.LogWrite(LogType.Warning, "Settings: cannot read the Group/Enable flags of a <" + xnRegistrySettings.Name + "> entry, using the defaults: " + ex.Message); }

                        // RunOnce is converted outside the flag try, so a conversion failure here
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
                    // See the PRINTERS SETTINGS block above.
                    XmlNodeList ScriptSettings = settingsNode.SelectNodes(".//Script");
                    // Every Script entry is added, whatever child elements it has. Enable,
                    // RunOnce, File and RunAsAdmin are read through Utility.getBoolXML and
                    // getStringXML, and this section keeps no ProductFlag local.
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

                        // As in the other sections, a non-empty Group selects the constructor that
                        // also takes GroupFlag and the group name.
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
                    // See the PRINTERS SETTINGS block above.
                    XmlNodeList FiletypeSettings = settingsNode.SelectNodes(".//Filetype");
                    // A Filetype entry is kept only when all five of Extension, Application,
                    // Executable, Command and RunOnce are present. If any is missing, the entry is
                    // dropped.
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

                        if (xnFiletypeSettings["Extension"] != null && xnFiletypeSettings["Application"] != null && xnFiletypeSettings["Executable"] != null && xnFiletypeSettings["Command"] != null && xnFiletypeSettings["RunOnce"] != null)
                        {
                            string Extension = xnFiletypeSettings["Extension"].InnerText.Trim();
                            string Application = xnFiletypeSettings["Application"].InnerText.Trim();
                            string Executable = xnFiletypeSettings["Executable"].InnerText.Trim();
                            string Command = xnFiletypeSettings["Command"].InnerText.Trim();
                            // RunOnce is converted after the flag try, so a failure here stops the
                            // remaining sections instead of only this entry.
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
                    // See the PRINTERS SETTINGS block above.
                    XmlNodeList DefBrowseSettings = settingsNode.SelectNodes(".//DefBrowser");
                    // DefBrowser entries need Application and RunOnce. Every qualifying entry is
                    // kept, in document order, rather than only the last one.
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
                    // See the PRINTERS SETTINGS block above.
                    XmlNodeList ODBCSettings = settingsNode.SelectNodes(".//ODBC");
                    // ODBC entries need DSN, Driver, Platform and CnnString. All four are stored
                    // as trimmed text, with no further checks here.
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
                    // A second pass over the PathStartMenu elements read at the top. Each one with
                    // a Value builds a MyStartMenu and replaces currentCfg.startMenu, so the last
                    // one wins, and every one is logged.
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
                    // Days goes through Utility.ToInt. With several LogsHistory elements, the last
                    // one that has Days replaces the earlier ones.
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
                    // Taken only when both Delay and Enable exist. Delay is parsed with int.Parse,
                    // so text that is not an integer throws to the section-wide catch, and the
                    // sections after this one are not read.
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
                    // Without any DiscMapDrvLogon element that has Enable, discMapDrvLogon keeps
                    // its ConfigSettings default.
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
                        // Enable and Message must both be present. One without the other leaves
                        // both fields untouched.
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
                    // The last RunForAdministrators with Enable wins, as with the debug flags.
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
                        // DaysWarning is stored as a string and not parsed, so any text is
                        // accepted here. DaysWarning and MessageWarning are required together.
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
                    // The Theme value is stored trimmed, exactly as given. The last Theme with a
                    // Value wins.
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
                    // Per-container list of registry tweaks with their Enable
                    // state.  An unknown Id is carried anyway.
                    Dictionary<string, bool> enabledTweaks =
                        new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
                    // The path matches Reg elements that are direct children of a RegistryDefaults
                    // element at any depth under the block.
                    XmlNodeList RegistryDefaults = settingsNode.SelectNodes(".//RegistryDefaults/Reg");
                    foreach (XmlNode xnRegDef in RegistryDefaults)
                    {
                        // Reg entries with no Id element are skipped, and so are entries whose Id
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
                        // Here a missing Enable means false. That is the opposite of the per-entry
                        // lists above, where a missing Enable means enabled.
                        bool tweakEnabled = xnRegDef["Enable"] != null &&
                            Utility.ToBoolean(xnRegDef["Enable"].InnerText.Trim());
                        // Assigning through the indexer lets a repeated Id replace the earlier
                        // value. With the case-insensitive comparer, Id Foo after foo overwrites
                        // it instead of adding a second key.
                        enabledTweaks[tweakId] = tweakEnabled;
                    }
                    // Assigned even when empty, so the field always reflects the chosen block.
                    currentCfg.registryDefaults = enabledTweaks;
                    // The two counts come from ConfigSettings.enabledRegistryDefaultIds and
                    // RegistryTweakCatalog.All; neither is computed in this method.
                    LogWriter.LogWrite("Read .config: Registry defaults: " +
                        currentCfg.enabledRegistryDefaultIds().Count.ToString() +
                        " enabled of " + RegistryTweakCatalog.All.Count.ToString() + " in catalog");
                    #endregion

                    LogWriter.LogWrite("Read .config... Done.");

                }
                else
                {
                    // Reached only when none of the four Settings queries matched. No list was
                    // assigned, so ConfigSettings keeps all its defaults and the method still
                    // returns true.
                    LogWriter.LogWrite(LogType.Warning, "CFG Read - Container '" + containerNodeName + "' and Default not found.");
                }
            }
            catch (Exception ex)
            {
                // Any failure while reading settings lands here. The sections already read stay in
                // currentCfg, later sections are not read, and the method still returns true.
                LogWriter.LogWrite(LogType.Warning, "CFG Read - Error reading xml configuration parameters: " + ex.Message);
            }

            LogWriter.LogWrite("Read .config... Done.");
            // The out value is set before returning, on this path and in the outer catch.
            inoutcurrentCfg = currentCfg;
            return true;
        }
        catch (Exception ex)
        {
            // Logs the full exception text, stack trace included, whereas the inner catch logs
            // only the message.
            LogWriter.LogWrite(LogType.Warning, "Read .config error: " + ex.ToString());
            inoutcurrentCfg = currentCfg;
            return false;
        }
    }

    /// <summary>
    /// Returns one debug flag for the calling executable, looked up by tag name across the whole
    /// config file rather than inside a container's Settings block. The result starts as true and
    /// is kept on every failure path, so a missing file, an empty execName or a read error all give
    /// true.
    /// </summary>
    public static bool ReadDebugNode(string productName, string productVersion, string logDirectory, string logFileName, LogWriter LogWriter,
        string configDirectory, string configFileName, string execName)
    {
        Utility Utility = new Utility(productName, productVersion, configDirectory, logDirectory, logFileName, LogWriter);
        // Returned whenever no Enable value could be read.
        bool DebugEnabled = true;

        try
        {
            string configFilePath = Path.Combine(configDirectory, configFileName);
            LogWriter.LogWrite("Reading CFG debug param from file name: " + configFilePath);

            string text = File.ReadAllText(configFilePath);
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(text);

            string NodeSearched = "";

            // A whitespace-only execName returns the starting value before any lookup.
            if (execName.Trim() != "")
            {
                // SRV, TCP, CSL, LIC, STT and CTX read DebugFullVerbose; USR, LGN, SSN and PRT
                // read DebugLogon. The switch compares the untrimmed execName exactly and with
                // case, so " USR" or "usr" matches nothing, and any code not listed leaves
                // NodeSearched empty.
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
                // GetElementsByTagName searches the whole document, so matching elements in every
                // Settings block count. Each Enable overwrites the last, and the last element in
                // document order wins. Example: DebugLogon Enable true in the Default block
                // followed by false in a later block returns false.
                XmlNodeList nodeList = xmlDocument.GetElementsByTagName(NodeSearched);
                foreach (XmlNode xmlNode in nodeList)
                {
                    // An element with no Enable child makes the indexer return null, and reading
                    // InnerText on it throws. The catch below turns that into a warning and keeps
                    // the value read so far.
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
    /// Runs the settings read and then the debug read against the same config file, so the file is
    /// parsed twice. The return value is the settings result alone; the debug flag goes only to its
    /// out parameter.
    /// </summary>
    public static bool ReadXmlComplete(string productName, string productVersion, string logDirectory, string logFileName, LogWriter LogWriter,
        string configDirectory, string configFileName, string execName, string agentsFileName, string containerFileName,
        out ConfigSettings inoutCurrentCfg, out bool inoutDebugEnabled)
    {
        try
        {
            ConfigSettings mySettings;
            // Container resolution, and the emitting of its notices, happens inside this call,
            // before the debug flag is read.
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
                // If the debug read throws, the flag is set to false here, whereas ReadDebugNode's
                // own failure paths return true.
                LogWriter.LogWrite(LogType.Error, "Error: Reading CFG debug param from configuration: " + ex.Message);
                inoutDebugEnabled = false;
                return SettingsResult;
            }
        }
        catch (Exception ex)
        {
            // On a failure outside both reads, both out parameters get fresh defaults and false is
            // returned.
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
        // Resolution writes some log lines directly as it goes. Only the notices list is held
        // back, and it is emitted after the name is known.
        string resolved = ResolveForCurrentMachine(agentsXmlPath, containerXmlPath, LogWriter, notices);
        EmitIfChanged(notices, LogWriter);
        return resolved;
    }

    private static void EmitIfChanged(List<KeyValuePair<string, string>> notices, LogWriter LogWriter)
    {
        // Only the messages form the comparison key, so the same text at a different level still
        // counts as unchanged.
        string description = string.Join("\n", notices.Select(a => a.Value));
        lock (situazioneLock_)
        {
            // The check and the update happen together under the lock, so when two threads bring
            // the same new situation only one logs it. The writes themselves run outside the lock.
            // Example: a first call with the no-matching-agent notice logs it; an identical second
            // call logs nothing; a call with no notices resets the key to empty, after which the
            // same problem is logged again.
            if (description == ultimaSituazione_) return;
            ultimaSituazione_ = description;
        }
        foreach (KeyValuePair<string, string> notice in notices)
        {
            LogWriter.LogWrite(notice.Key, notice.Value);
        }
    }

    /// <summary>
    /// Clears the remembered situation, so the next non-empty set of notices is logged even if it
    /// repeats the last one.
    /// </summary>
    public static void DimenticaSituazione()
    {
        lock (situazioneLock_)
        {
            ultimaSituazione_ = "";
        }
    }

    /// <summary>
    /// Resolution order is the agents file, then the value stored in container.last, then Default.
    /// A name found in the agents file is recorded, but a name restored from container.last is not
    /// written back.
    /// </summary>
    private static string ResolveForCurrentMachine(string agentsXmlPath, string containerXmlPath, LogWriter LogWriter,
        List<KeyValuePair<string, string>> notices)
    {
        string nodeContainerName = ResolveContainerFromAgents(agentsXmlPath, containerXmlPath, LogWriter, notices);

        // The last container is kept in the directory of the agents file.
        string configDirectory = "";
        try
        {
            // For an agents path such as C:\cfg\agents.cfg this gives C:\cfg. An invalid path
            // throws and leaves the directory empty, and a null or empty directory makes both the
            // read and the write of container.last do nothing.
            configDirectory = Path.GetDirectoryName(agentsXmlPath);
        }
        catch (Exception ex)
        {
            LogWriter.LogWrite(LogType.Warning, "Cannot derive the configuration folder: " + ex.Message);
        }

        // Any non-empty name from the agents file is used and recorded as is. It is not checked
        // against the container list here.
        if (!string.IsNullOrEmpty(nodeContainerName))
        {
            RememberContainer(configDirectory, containerXmlPath, nodeContainerName, LogWriter);
            return nodeContainerName;
        }

        // Reached only when the agents file gave no name: the file is missing, no agent matches,
        // the matched agent has no usable container data, or an error occurred.
        string lastKnownContainer = ReadLastKnownContainer(configDirectory, LogWriter);
        if (!string.IsNullOrEmpty(lastKnownContainer))
        {
            // A numeric value is looked up as a ConfigurationId and any other value as a name.
            // Either way, it must still exist in the container list to be used.
            string restored = ResolveRememberedContainer(containerXmlPath, lastKnownContainer, LogWriter);
            if (restored != null)
            {
                // A restored Default gets a different warning from a restored named container,
                // though both branches return the restored name.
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

            // The stored value is neither cleared nor replaced here. These two notices are
            // produced on every call until the agents file yields a name, but EmitIfChanged logs
            // them only once per change.
            notices.Add(new KeyValuePair<string, string>(LogType.Warning,
                "The last known container " + DescribeRemembered(lastKnownContainer) + " no longer exists. Falling back to Default."));
            notices.Add(new KeyValuePair<string, string>(LogType.Error,
                "Unable to resolve the container for this machine. Using fallback value: 'Default'. The user will receive the Default configuration instead of the assigned one."));
            return DefaultContainerName;
        }

        // Machines that were never assigned, datastores and servers included.
        notices.Add(new KeyValuePair<string, string>(LogType.Warning,
            "This machine has no container in the agents file and has never been assigned to one: using 'Default'. If it should receive a profile, assign it from the console; if it is not a profiled agent - a datastore, for instance - this is expected."));
        // No agent matched and nothing was stored, so this is a warning rather than an error.
        return DefaultContainerName;
    }

    /// <summary>
    /// Returns a container name or null. Null covers a missing agents file, no matching agent, a
    /// match whose container data leads nowhere, and any exception. Only the no-match and
    /// unresolved-ID cases add notices; the others log directly, so they repeat on every call.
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

            // Example: host PC01 in domain corp.example gives currentFqdn PC01.corp.example. With
            // no domain name, the FQDN equals the host name.
            string currentHostName = Dns.GetHostName();
            string domainName = IPGlobalProperties.GetIPGlobalProperties().DomainName;
            string currentFqdn = !string.IsNullOrEmpty(domainName) ? currentHostName + "." + domainName : currentHostName;

            // Every address the host name resolves to is compared in the IP step. A resolution
            // failure here throws to the final catch, and the method returns null.
            IPAddress[] hostAddresses = Dns.GetHostAddresses(currentHostName);

            LogWriter.LogWrite(string.Format("Current machine details - Host: {0}, FQDN: {1}, Detected IPs: {2}", currentHostName, currentFqdn, hostAddresses.Length));

            XmlDocument doc = new XmlDocument();
            // Read as text first, like the config file: the path is a file name, not a URI.
            doc.LoadXml(File.ReadAllText(agentsXmlPath));

            // The same sanitizing pass as for the config file, applied before any agent value is
            // compared.
            int sanitizedValues = ConfigText.SanitizeXmlText(doc, (string detail) =>
                LogWriter.LogWrite(LogType.Warning, "Agents file - tampered value in " + agentsXmlPath + " " + detail));
            if (sanitizedValues > 0)
            {
                LogWriter.LogWrite(LogType.Warning, string.Format(
                    "Agents file - {0} value(s) in '{1}' contained invalid characters and were sanitized before use.",
                    sanitizedValues, agentsXmlPath));
            }

            // Matches Agent elements at any depth, in document order. Each of the three steps
            // below walks this list again from the start.
            XmlNodeList agents = doc.GetElementsByTagName("Agent");

            XmlNode matchedAgentNode = null;
            string matchMethod = string.Empty;

            // Un agente senza container viene usato solo se nessun agente con
            // container corrisponde a questa macchina.
            XmlNode unassignedMatch = null;
            string unassignedMethod = string.Empty;

            // STEP 1: Try to match by Manual FQDN
            foreach (XmlNode agentNode in agents)
            {
                // The manual FQDN is compared, ignoring case, with both the machine's FQDN and its
                // bare host name. An empty value never matches.
                string agentFqdnManual = agentNode.SelectSingleNode("AgentFqdnManual")?.InnerText?.Trim();
                if (!string.IsNullOrEmpty(agentFqdnManual) &&
                    (string.Equals(agentFqdnManual, currentFqdn, StringComparison.OrdinalIgnoreCase) ||
                     string.Equals(agentFqdnManual, currentHostName, StringComparison.OrdinalIgnoreCase)))
                {
                    string method = "FQDN Manual (" + agentFqdnManual + ")";
                    // An agent with container data ends the search at once. A matching agent
                    // without it is held only as a fallback, and the first such agent across all
                    // steps is the one kept.
                    if (HasContainerInfo(agentNode))
                    {
                        matchedAgentNode = agentNode;
                        matchMethod = method;
                        break;
                    }
                    if (unassignedMatch == null) { unassignedMatch = agentNode; unassignedMethod = method; }
                }
            }

            // STEP 2: Try to match by Automatic FQDN
            if (matchedAgentNode == null)
            {
                foreach (XmlNode agentNode in agents)
                {
                    // A missing AgentFqdnFull or AgentFqdn gives null, which never equals the
                    // non-null host values, so such agents simply fail this step.
                    string agentFqdnFull = agentNode.SelectSingleNode("AgentFqdnFull")?.InnerText?.Trim();
                    string agentFqdnShort = agentNode.SelectSingleNode("AgentFqdn")?.InnerText?.Trim();

                    // Three tests: full FQDN against the machine's FQDN, short name against the
                    // host name, and full FQDN against the bare host name, which covers agents
                    // recorded without a domain.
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

            // STEP 3: Try to match by IP Address
            if (matchedAgentNode == null)
            {
                foreach (XmlNode agentNode in agents)
                {
                    // Compared as text against each address string. An agent IP written
                    // differently from IPAddress.ToString, for example with leading zeros in an
                    // octet, does not match.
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
                                // Stops scanning this agent's addresses at the first equal one,
                                // whether or not the agent has container data. The outer loop
                                // stops only if an agent with container data was found.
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

            // Reached only when no step found an agent with container data. The first unassigned
            // match, in step order, takes its place.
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

                // ContainerId takes precedence over ContainerName. A valid ID is looked up first,
                // and ContainerName is used only when that lookup returns nothing.
                string containerIdStr = matchedAgentNode.SelectSingleNode("ContainerId")?.InnerText?.Trim();
                if (!string.IsNullOrEmpty(containerIdStr) && int.TryParse(containerIdStr, out int targetId))
                {
                    LogWriter.LogWrite(string.Format("Searching ContainerId '{0}' in file {1}", targetId, containerXmlPath));
                    if (File.Exists(containerXmlPath))
                    {
                        XDocument containerDoc = XDocument.Parse(File.ReadAllText(containerXmlPath));
                        // Takes the first Configuration whose ID equals targetId. A
                        // ConfigurationId that is not an integer is skipped.
                        var configNode = containerDoc.Root?.Elements("Configuration")
                            .FirstOrDefault(x => x.Element("ConfigurationId") != null && int.TryParse(x.Element("ConfigurationId").Value, out int cfgId) && cfgId == targetId);

                        if (configNode != null && configNode.Element("ConfigurationName") != null)
                        {
                            // The container name is sanitized before use; the
                            // reason for a replaced value stays in the log.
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

                // Reached when the agent has no ID, the ID is not a number, the container file is
                // missing, or the ID is not in that file.
                string directName = matchedAgentNode.SelectSingleNode("ContainerName")?.InnerText?.Trim();
                if (!string.IsNullOrEmpty(directName))
                {
                    LogWriter.LogWrite("Using direct ContainerName found in agent: '" + directName + "'");
                    return directName;
                }

                // An agent with neither an ID nor a name only logs a line. A non-empty
                // ContainerId, whether it failed to parse or was not found, adds an error notice
                // when no ContainerName stood in for it.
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
                // This is the only notice for an agents file that lacks this machine.
                // EmitIfChanged keeps it from being logged again while the situation stays the
                // same.
                notices.Add(new KeyValuePair<string, string>(LogType.Warning, "No matching agent found in the XML file for this machine."));
            }
        }
        catch (Exception ex)
        {
            // Failures in host lookups, file loads and parsing all end here, with a null result
            // and no notice.
            LogWriter.LogWrite(LogType.Error, "Error reading agents file. Error: " + ex.Message);
        }

        return null;
    }

    // Checks that a container name exists in the container.cfg (ConfigurationName).
    private static bool ContainerExists(string containerXmlPath, string containerName, LogWriter LogWriter)
    {
        try
        {
            if (!File.Exists(containerXmlPath)) return false;
            XDocument containerDoc = XDocument.Parse(File.ReadAllText(containerXmlPath));
            // Both names are trimmed and compared ignoring case, after sanitizing the list side,
            // so " sales " matches Sales.
            return containerDoc.Root != null &&
                containerDoc.Root.Elements("Configuration").Any(x =>
                    x.Element("ConfigurationName") != null &&
                    string.Equals(ConfigText.Sanitize(x.Element("ConfigurationName").Value).Trim(),
                        containerName.Trim(), StringComparison.OrdinalIgnoreCase));
        }
        catch (Exception ex)
        {
            // Any read or parse failure counts as not existing, which makes a stored name unusable
            // for that call.
            LogWriter.LogWrite(LogType.Warning, "Cannot check the container list: " + ex.Message);
            return false;
        }
    }

    // The remembered value is either a container ID or, when no ID was
    // found, a container name.
    private static string ResolveRememberedContainer(string containerXmlPath, string remembered, LogWriter LogWriter)
    {
        int id;
        // NumberStyles.None accepts digits only, with no sign or surrounding spaces. So "12" is
        // looked up as ID 12, while "-3" or Sales is checked as a name.
        if (int.TryParse(remembered, NumberStyles.None, CultureInfo.InvariantCulture, out id))
        {
            return ContainerNameById(containerXmlPath, id, LogWriter);
        }
        // Once the list confirms the name exists, it is returned as stored, not as spelled in the
        // list.
        return ContainerExists(containerXmlPath, remembered, LogWriter) ? remembered : null;
    }

    /// <summary>
    /// Formats the stored value for the warning, using the same digits-only test as
    /// ResolveRememberedContainer. Example: "12" becomes (ID 12) and Sales becomes 'Sales'.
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
    /// to id. Entries missing either element, or with a non-numeric ID, are skipped. A missing
    /// file, an empty document or a read error gives null.
    /// </summary>
    private static string ContainerNameById(string containerXmlPath, int id, LogWriter LogWriter)
    {
        try
        {
            if (!File.Exists(containerXmlPath)) return null;
            XDocument containerDoc = XDocument.Parse(File.ReadAllText(containerXmlPath));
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

    // "Default" yields 0 without consulting the list.  A name that is not in
    // the list also falls back to 0, and that case is logged.
    public static int ContainerIdOrDefault(string containerXmlPath, string containerName, LogWriter LogWriter)
    {
        // Blank input is treated like Default, and the Default test ignores case and surrounding
        // spaces, so " default " also gives 0.
        if (string.IsNullOrWhiteSpace(containerName) ||
            string.Equals(containerName.Trim(), DefaultContainerName, StringComparison.OrdinalIgnoreCase))
        {
            return 0;
        }
        // Matches names the same way ContainerExists does: sanitized, trimmed and compared
        // ignoring case.
        int? id = ContainerIdByName(containerXmlPath, containerName, LogWriter);
        if (id.HasValue) return id.Value;
        LogWriter.LogWrite(LogType.Warning,
            "The container '" + containerName + "' is not in the container list: using Default (ID 0).");
        return 0;
    }

    // The ConfigurationId of the container the list holds under this name, or
    // null when it has none.
    private static int? ContainerIdByName(string containerXmlPath, string containerName, LogWriter LogWriter)
    {
        try
        {
            // The empty-path test comes before File.Exists, so an empty path returns null
            // directly.
            if (string.IsNullOrEmpty(containerXmlPath) || !File.Exists(containerXmlPath)) return null;
            XDocument containerDoc = XDocument.Parse(File.ReadAllText(containerXmlPath));
            if (containerDoc.Root == null) return null;
            foreach (XElement configNode in containerDoc.Root.Elements("Configuration"))
            {
                if (configNode.Element("ConfigurationId") == null || configNode.Element("ConfigurationName") == null)
                {
                    continue;
                }
                // A name match whose ConfigurationId does not parse is skipped and the search goes
                // on, so a later entry with the same name and a valid ID can still be returned.
                if (!string.Equals(ConfigText.Sanitize(configNode.Element("ConfigurationName").Value).Trim(),
                    containerName.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                int id;
                if (int.TryParse(configNode.Element("ConfigurationId").Value.Trim(), out id)) return id;
            }
        }
        catch (Exception ex)
        {
            LogWriter.LogWrite(LogType.Warning, "Cannot read the container list: " + ex.Message);
        }
        return null;
    }

    // The container recorded by the last resolution, so that a machine with no
    // agents.cfg entry keeps being treated as a member of the container it was
    // assigned to rather than falling back to Default.
    private static string ReadLastKnownContainer(string configDirectory, LogWriter LogWriter)
    {
        try
        {
            if (string.IsNullOrEmpty(configDirectory)) return null;
            string path = Path.Combine(configDirectory, LastContainerFileName);
            if (!File.Exists(path)) return null;
            // The content is trimmed after sanitizing, and an empty result is reported as null, so
            // a file holding only whitespace counts as no stored value.
            string remembered = ConfigText.Sanitize(File.ReadAllText(path)).Trim();
            return string.IsNullOrEmpty(remembered) ? null : remembered;
        }
        catch (Exception ex)
        {
            LogWriter.LogWrite(LogType.Warning, "Cannot read the last known container: " + ex.Message);
            return null;
        }
    }

    // Only written on a change.  The ID is recorded when the container list
    // has one for the name, otherwise the name itself.
    private static void RememberContainer(string configDirectory, string containerXmlPath, string containerName, LogWriter LogWriter)
    {
        try
        {
            // Nothing is recorded without a directory to write into or a name to write.
            if (string.IsNullOrEmpty(configDirectory) || string.IsNullOrEmpty(containerName)) return;
            string path = Path.Combine(configDirectory, LastContainerFileName);
            // Example: Sales with ConfigurationId 7 in the list is recorded as 7. A name the list
            // lacks is recorded as its trimmed text.
            int? containerId = ContainerIdByName(containerXmlPath, containerName, LogWriter);
            string recorded = containerId.HasValue
                ? containerId.Value.ToString(CultureInfo.InvariantCulture)
                : containerName.Trim();

            if (File.Exists(path))
            {
                // The existing content is compared trimmed and ignoring case, so Sales already
                // stored as SALES is not rewritten.
                string current = File.ReadAllText(path).Trim();
                if (string.Equals(current, recorded, StringComparison.OrdinalIgnoreCase)) return;
            }
            // Replaces the whole file. Any write failure is only logged as a warning, and the
            // caller still uses the resolved name.
            File.WriteAllText(path, recorded);
            LogWriter.LogWrite("Container for this machine recorded as '" + containerName.Trim() + "'" +
                (containerId.HasValue ? " (ID " + recorded + ")." : ", by name: its ID was not found in the container list."));
        }
        catch (Exception ex)
        {
            LogWriter.LogWrite(LogType.Warning, "Cannot record the container for this machine: " + ex.Message);
        }
    }

    // Checks whether an agent node has usable container information.
    private static bool HasContainerInfo(XmlNode agentNode)
    {
        // An ID counts only if it parses as an int; otherwise a non-empty ContainerName is enough.
        // Example: ContainerId abc with no ContainerName gives false, so that agent can only serve
        // as an unassigned fallback.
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
