/*
 * Saves and reloads the start menu for the configuration selected in comboBoxConfiguration, using
 * one XML file that holds one <Menu containerId="N"> element per configuration under a <root>
 * element. On save, saveMenu loads the file, converts an older layout whose root is <Menu>, cleans
 * stored text and drops malformed containers. It then replaces the selected container with
 * <Applications> entries built from the tree's AppModel tags, and redraws the tree from the file
 * just written. On reload, redrawMenuDinamico resets the image list, readMenuFile and
 * reloadMenuByXml rebuild the nodes under docNode, and SortNodesManuallyRecursive orders them. The
 * shared state is docNode, treeViewMenu, imageList and appList, and LoadMenu must run once to
 * attach docNode to the tree.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

public partial class FormConsole : Form
{
    /// <summary>
    /// Writes the selected configuration's menu to the file and returns true on success; it returns
    /// false when validation fails or any exception occurs, and in the exception case the label
    /// shows an error text. labelMenuAutoSave may be null.
    /// </summary>
    private bool saveMenu(Label labelMenuAutoSave)
    {
        LogWriter.LogWrite("Save menu: start");

        // flag has two uses: it first marks an initial migration, when the combo box has no
        // selection or no data source, and at the end it holds the value returned.
        bool	       flag	   = false;
        
        
        
        if (labelMenuAutoSave != null)
            labelMenuAutoSave.Text	       = "Saving...";
        
        
        try
        {
            // The container id stays 0 whenever the selected row is missing, deleted or has a null
            // ConfigurationId.
            int currentContainerId      = 0;
            flag = false;

            if (comboBoxConfiguration.SelectedIndex != -1 && comboBoxConfiguration.DataSource != null)
            {
                DataTable dt            = comboBoxConfiguration.DataSource as DataTable;
                if (dt != null)
                {
                    // The selected index is checked against the row count because it may point
                    // past the rows of a table that has just changed.
                    if (comboBoxConfiguration.SelectedIndex < dt.Rows.Count)
                    {
                        DataRow drConfig    = dt.Rows[comboBoxConfiguration.SelectedIndex];
                        if (drConfig.RowState != DataRowState.Deleted && drConfig["ConfigurationId"] != DBNull.Value)
                        {
                            currentContainerId		       = Convert.ToInt32(drConfig["ConfigurationId"]);
                        }
                    }
                }
                else if (comboBoxConfiguration.SelectedValue != null && int.TryParse(comboBoxConfiguration.SelectedValue.ToString(), out int configId))
                {
                    // This case applies when the data source is not a DataTable, so the id comes
                    // from SelectedValue, and only if that value parses as an integer.
                    currentContainerId		       = configId;
                }
            }
            else
            {
                // ComboBox is not initialized yet; treat as default (0) for initial migration
                LogWriter.LogWrite("ComboBox not initialized yet. Defaulting target containerId to 0 for initial migration.");
                currentContainerId		       = 0;
                flag		       = true; // initial migration: take legacy applications from the file
            }

            LogWriter.LogWrite($"Target containerId determined for menu saving: {currentContainerId}");

            // configDir and menuFileName fix the single file that holds the menus of every
            // configuration.
            string filePath         = Path.Combine(configDir, menuFileName);

            XDocument xDoc;

            // Stays empty unless the loaded file uses the old layout or the migration takes its
            // entries from an existing container 0.
            List<XElement> legacyApps   = new List<XElement>();

            // Read existing file or create fresh root
            if (File.Exists(filePath) && new System.IO.FileInfo(filePath).Length > 0)
            {
                try
                {
                    var loadedDoc       = XDocument.Parse(File.ReadAllText(filePath));

                    // Migration logic: If we encounter old schema where root element is directly <Menu> or other types
                    if (loadedDoc.Root != null && !string.Equals(loadedDoc.Root.Name.LocalName, "root", StringComparison.OrdinalIgnoreCase))
                    {
                        LogWriter.LogWrite("Old Menu XML layout detected. Migrating historical elements to 'root' structure...");

                        // Any root other than <root> is replaced by an empty <root>; only the
                        // <Applications> children of a <Menu> root are carried over, and other
                        // content is not copied into the new document.
                        xDoc        = new XDocument(new XElement("root"));

                        // Preserve applications if the root is directly <Menu>
                        if (string.Equals(loadedDoc.Root.Name.LocalName, "Menu", StringComparison.OrdinalIgnoreCase))
                            legacyApps  = loadedDoc.Root.Elements("Applications").ToList();
                    }
                    else
                    {
                        xDoc        = loadedDoc;
                    }
                }
                catch (Exception ex)
                {
                    // If the file cannot be parsed it is rebuilt from an empty root, so the save
                    // below overwrites it with only the selected container.
                    LogWriter.LogWrite(LogType.Error, "Error loading XML, creating fresh root: " + ex.Message);
                    xDoc        = new XDocument(new XElement("root"));
                }
            }
            else
            {
                xDoc        = new XDocument(new XElement("root"));
            }

            // Defensive sanitization: clean any value already on disk that could make
            // parsing/saving fail (e.g. control characters from a GPO profile import).
            int sanitized       = ConfigText.SanitizeXmlText(xDoc, detail => LogWriter.LogWrite(LogType.Warning, "Menu file - sanitized value in " + filePath + " " + detail));
            if (sanitized > 0)
                LogWriter.LogWrite(LogType.Warning, string.Format("Menu file - {0} value(s) already on disk contained invalid characters and were cleaned.", sanitized));

            // Cleanup: Remove any Menu element that lacks a containerId OR uses the old 'container' name
            if (xDoc.Root != null)
            {
                // Menu elements with a missing or empty containerId, or with a 'container'
                // attribute, are removed; a non-numeric containerId is kept, but it never matches
                // the lookup below.
                var malformed       = xDoc.Root.Elements("Menu")
                                      .Where(x => x.Attribute("containerId") == null || string.IsNullOrEmpty(x.Attribute("containerId").Value) || x.Attribute("container") != null)
                                      .ToList();

                foreach (var m in malformed)
                {
                    m.Remove();
                    LogWriter.LogWrite("Cleanup: Removed old or corrupted Menu node from XML.");
                }
            }

            // Locate the exact names-matched container node
            XElement menuElement        = xDoc.Root.Elements("Menu").FirstOrDefault(x =>
            {
                int nodeCid;
                return x.Attribute("containerId") != null && int.TryParse(x.Attribute("containerId").Value, out nodeCid) && nodeCid == currentContainerId;
            });

            // The matching container is removed and rebuilt from scratch, so each save replaces it
            // whole and leaves the other configurations' <Menu> elements untouched. For example,
            // saving id 3 in a file with containers 0 and 3 keeps 0 and writes a fresh 3 at the
            // end.
            if (menuElement != null)
            {
                // If we are creating container 0 and didn't capture legacy apps yet, do so now before removal
                if (flag && legacyApps.Count == 0)
                    legacyApps  = menuElement.Elements("Applications").ToList();

                menuElement.Remove();
            }

            // The new container is appended after all others, so container order in the file
            // follows save order.
            XElement newMenu        = new XElement("Menu", new XAttribute("containerId", currentContainerId));

            // RETRIEVE APPLICATIONS FROM THE UI TREE (AppModel Tag objects), but preserving legacy fallback!
            if (flag && legacyApps.Count > 0)
            {
                LogWriter.LogWrite($"Injecting {legacyApps.Count} legacy applications directly from XML backup into containerId 0.");
                // Each legacy element is deep-copied with new XElement(app) before it is added.
                // Example: an old <Menu> root with 3 entries, saved before the combo box is set
                // up, becomes <root><Menu containerId="0"> with those 3 entries.
                foreach (XElement app in legacyApps)
                {
                    newMenu.Add(new XElement(app));
                }
            }
            else
            {
                // When the migration finds no legacy entries, the current tree is written instead,
                // and at startup that tree may be empty.
                List<TreeNode> allNodes = EnumerateAllTreeNodes<TreeNode>(treeViewMenu, null);
                // Returning here leaves the file on disk unchanged, because nothing has been saved
                // yet.
                if (!MenuItemsAreValidForSave(allNodes, labelMenuAutoSave))
                {
                    LogWriter.LogWrite("Save menu: aborted, invalid menu fields");
                    return false;
                }

                foreach (TreeNode node in allNodes)
                {
                    // Only nodes tagged as applications are written; folder nodes are not stored,
                    // since each entry carries its folder in MenuPath.
                    if (node.Parent != null && node.Tag is AppModel myApp && myApp.isApp)
                    {
                        // Sanitize all free-text values to defend the save against control characters
                        // that would break future parsing of the menu file.
                        XElement el         = new XElement("Applications",
                                                new XElement("MenuPath", ConfigText.Sanitize(myApp.menuPath)),
                                                new XElement("ID", myApp.appID.ToString()),
                                                new XElement("Name", ConfigText.Sanitize(myApp.Name)),
                                                new XElement("Enable", myApp.Enable.ToString()),
                                                new XElement("DskShortcut", myApp.DesktopShortcut.ToString()),
                                                new XElement("DskShortcutOnce", myApp.DesktopShortcutOnce.ToString()),
                                                new XElement("Description", ConfigText.Sanitize(myApp.Description)),
                                                new XElement("CommandLine", ConfigText.Sanitize(myApp.CommandLine)),
                                                new XElement("WorkingDir", ConfigText.Sanitize(myApp.WorkingDir)),
                                                new XElement("Parameters", ConfigText.Sanitize(myApp.Parameters)),
                                                new XElement("Icon", ImageToString(myApp.Img)),
                                                new XElement("Permission", ConfigText.Sanitize(myApp.Permission)),
                                                new XElement("NotPermission", myApp.NotPermission.ToString()));

                        newMenu.Add(el);

                        // Save icon
                        if (myApp.Ico != null)
                        {
                            // Icons are written as separate files named by appID under
                            // configDir\Icons, so two entries with the same appID write to the
                            // same file.
                            string icoPath      = Path.Combine(configDir, "Icons", string.Format("ICO_{0}.ICO", myApp.appID));
                            string icoDir       = Path.GetDirectoryName(icoPath);
                            if (!Directory.Exists(icoDir)) Directory.CreateDirectory(icoDir);
                            using (FileStream fs = new FileStream(icoPath, FileMode.Create))
                            {
                                myApp.Ico.Save(fs);
                                LogWriter.LogWrite(myApp.Name + " icon saved");
                            }
                        }
                    }
                }
            }

            // The document is saved only after the new container is complete, so an exception
            // earlier in the method leaves the previous file as it was.
            xDoc.Root.Add(newMenu);
            xDoc.Save(filePath);

            LogWriter.LogWrite("Save menu: end");

            // Avoid refreshing treeview if we are just bootstrapping menu right now
            if (!flag)
            {
                // redrawMenu rebuilds every node, so the old node reference is reassigned
                // afterward; the catch logs the case where it can no longer be selected.
                TreeNode oldSelectedNode            = treeViewMenu.SelectedNode;
                redrawMenu();

                try
                {
                    treeViewMenu.SelectedNode      = oldSelectedNode;

                    if (treeViewMenu.SelectedNode != null)
                        treeViewMenu.SelectedNode.EnsureVisible();
                }
                catch (Exception ex)
                {
                    LogWriter.LogWrite(LogType.Warning, "The menu node that was selected could not be selected again: " + ex.Message);
                }
            }
            // Reaching this point means the file was written, so flag now becomes the success
            // result whatever its migration meaning was.
            flag    = true;
        }
        catch (Exception ex)
        {
            LogWriter.LogWrite(LogType.Error, "create xml: " + ex.ToString());
            if (labelMenuAutoSave != null) labelMenuAutoSave.Text	       = "Error on saving menu!";
            flag    = false;
        }

        return flag;
    }

    /// <summary>
    /// Reloads the tree from the shared menu file in configDir.
    /// </summary>
    private void redrawMenu()
    {
        redrawMenuDinamico(Path.Combine(configDir, menuFileName));
    }

    /// <summary>
    /// Rebuilds the image list and the nodes under docNode from the file, then re-sorts them; a
    /// failed read is only logged by readMenuFile.
    /// </summary>
    private void redrawMenuDinamico(string fullFilePath)
    {
        LogWriter.LogWrite("Redraw dynamic menu: start");
        // Clearing before "Folder" is added makes "Folder" the first image, index 0, which
        // reloadMenuByXml gives to new folder nodes.
        imageList.Images.Clear();

        Bitmap folderImage          = (Bitmap)new ImageConverter().ConvertFrom(Garnelix.Properties.Resources.OpenFolder);
        imageList.Images.Add("Folder", folderImage);

        // Application icons are added to imageList during this read, after "Folder".
        readMenuFile(docNode, treeViewMenu, fullFilePath);

        treeViewMenu.Refresh();
        treeViewMenu.ExpandAll();
        LogWriter.LogWrite("Redraw dynamic menu: file read completed.");

        // Bring the folders back to the top
        foreach (TreeNode node in treeViewMenu.Nodes)
        {
            // The cast expects every top-level node to carry an AppModel tag, as LoadMenu gives
            // docNode.
            if (!((AppModel)node.Tag).isApp)
            {
                MoveNode(node, true);
            }
        }

        // With the sorter cleared, the TreeView does not re-sort on its own, and the order set by
        // the manual sort below stays as it is.
        treeViewMenu.TreeViewNodeSorter        = null;
        SortNodesManuallyRecursive(docNode.Nodes);

        treeViewMenu.Refresh();
        treeViewMenu.ExpandAll();

        LogWriter.LogWrite("Redraw dynamic menu: end.");
    }

    /// <summary>
    /// Sorts a node collection in place and then each subtree, ordering applications before folders
    /// and then by name, ignoring case.
    /// </summary>
    private void SortNodesManuallyRecursive(TreeNodeCollection nodes)
    {
        // Empty or single-item collections need no sorting, which also ends the recursion.
        if (nodes == null || nodes.Count <= 1) return;

        var list        = new List<TreeNode>();
        foreach (TreeNode n in nodes)
        {
            list.Add(n);
        }

        // Untagged nodes compare by their text. Example: siblings app "Zeta", folder "Office" and
        // app "alpha" sort to alpha, Zeta, Office.
        list.Sort((x, y) =>
        {
            var aX = x.Tag as AppModel;
            var aY = y.Tag as AppModel;
            if (aX == null || aY == null)
            {
                return string.Compare(x.Text, y.Text, StringComparison.OrdinalIgnoreCase);
            }

            // Applications are placed before folders
            if (aX.isApp && !aY.isApp) return -1;
            if (!aX.isApp && aY.isApp) return 1;

            // Applications sort by Name and folders by menuPath, and the node text is used when
            // that value is null or empty.
            string nameX        = aX.isApp ? aX.Name : aX.menuPath;
            string nameY        = aY.isApp ? aY.Name : aY.menuPath;

            if (string.IsNullOrEmpty(nameX)) nameX = x.Text;
            if (string.IsNullOrEmpty(nameY)) nameY = y.Text;

            return string.Compare(nameX, nameY, StringComparison.OrdinalIgnoreCase);
        });

        // Rearrange the nodes
        foreach (TreeNode n in list)
        {
            // Each node is detached from its parent before it is added back in sorted order.
            n.Remove();
        }

        // The collection is cleared and refilled from the sorted list, so each node is added once
        // in its new position.
        nodes.Clear();
        foreach (TreeNode n in list)
        {
            nodes.Add(n);
            // Recursively sort children
            if (n.Nodes.Count > 0)
            {
                SortNodesManuallyRecursive(n.Nodes);
            }
        }
    }

    /// <summary>
    /// Loads the file, clears rootNode and appList and refills them with the selected
    /// configuration's entries. It always returns true because errors are only logged.
    /// </summary>
    private bool readMenuFile(TreeNode rootNode, TreeView tv, string filePath)
    {
        LogWriter.LogWrite("Read Menu file: start");

        try
        {
            // The load comes before the clear, so a missing or unreadable file leaves the existing
            // nodes in place.
            XDocument xml        = XDocument.Parse(File.ReadAllText(filePath));
            rootNode.Nodes.Clear();
            appList.Clear();
            tv.ImageList           = imageList;

            // The container id is found the same way as in saveMenu, including the SelectedValue
            // fallback when the data source is not a DataTable.
            int currentContainerId      = 0;
            if (comboBoxConfiguration.SelectedIndex != -1)
            {
                DataTable dt            = comboBoxConfiguration.DataSource as DataTable;
                if (dt != null)
                {
                    if (comboBoxConfiguration.SelectedIndex < dt.Rows.Count)
                    {
                        DataRow drConfig    = dt.Rows[comboBoxConfiguration.SelectedIndex];
                        if (drConfig.RowState != DataRowState.Deleted && drConfig["ConfigurationId"] != DBNull.Value)
                        {
                            currentContainerId      = Convert.ToInt32(drConfig["ConfigurationId"]);
                        }
                    }
                }
                else if (comboBoxConfiguration.SelectedValue != null && int.TryParse(comboBoxConfiguration.SelectedValue.ToString(), out int configId))
                {
                    currentContainerId      = configId;
                }
            }

            LogWriter.LogWrite($"Reading layout for containerId: {currentContainerId}");
            // The id is passed as text and matched against the attribute string as it is, so an
            // attribute such as "07" does not match id 7.
            reloadMenuByXml(xml, rootNode, currentContainerId.ToString());
            ReloadFolderImages(rootNode.Nodes);
            tv.ImageList       = imageList;
        }
        catch (Exception ex)
        {
            LogWriter.LogWrite(LogType.Error, "ReadXML: " + ex.ToString());
        }

        LogWriter.LogWrite("Read Menu file: end.");
        // Callers get true even after a load error, so the return value does not show whether the
        // read succeeded.
        return true;
    }

    /// <summary>
    /// Adds tree nodes for the &lt;Applications&gt; elements of one container, accepting both the
    /// old &lt;Menu&gt; root and the &lt;root&gt; layout.
    /// </summary>
    private void reloadMenuByXml(XDocument xml, TreeNode rootNode, string targetContainerIdStr)
    {
        IEnumerable<XElement> appsToLoad = null;

        // In the old layout all entries belong to container 0, so any other id loads nothing.
        if (xml.Root != null && string.Equals(xml.Root.Name.LocalName, "Menu", StringComparison.OrdinalIgnoreCase))
        {
            // LEGACY SCHEMA DETECTED
            if (targetContainerIdStr == "0")
            {
                // Descendants also finds <Applications> elements nested at any depth below the
                // root.
                appsToLoad = xml.Root.Descendants("Applications");
                LogWriter.LogWrite("Legacy layout detected. Loaded historical applications for containerId 0.");
            }
        }
        else if (xml.Root != null && string.Equals(xml.Root.Name.LocalName, "root", StringComparison.OrdinalIgnoreCase))
        {
            // NEW MULTI-CONTAINER SCHEMA (<root><Menu containerId="X">)
            XElement targetNode = xml.Root.Elements("Menu").FirstOrDefault(x => x.Attribute("containerId") != null && string.Equals(x.Attribute("containerId").Value, targetContainerIdStr, StringComparison.OrdinalIgnoreCase));

            // When no container has the id, appsToLoad stays null and the method returns without
            // adding nodes.
            if (targetNode != null)
            {
                appsToLoad = targetNode.Descendants("Applications");
            }
        }

        if (appsToLoad == null)
        {
            LogWriter.LogWrite("No applications found for containerId: " + targetContainerIdStr);
            return;
        }
        
        foreach (var c in appsToLoad)
        {
            try
            {
                // Each field starts with a default that is used when its element is missing or
                // cannot be converted. menuPath has no default and stays null when MenuPath is
                // absent.
                string menuPath        = null;
                int appId                     = 0;
                string appName                = "Application name";
                bool enable                   = false;
                bool dskShortcut              = false;
                bool dskShortcutOnce          = false;
                string description            = "Description";
                string cmdLine                = "Command line";
                string wrkdir                 = "Working directory";
                string param                  = "Command line parameters";
                Image icon                    = defaultIcon;
                string permission             = GetCurrentDomainCONSOLE() + "\\Domain Users";
                bool notPermission            = false;

                // Each field is read in its own try, so a missing element raises
                // NullReferenceException for that field only, which is logged while the other
                // fields still load.
                try { menuPath = c.Element("MenuPath").Value; } catch (Exception ex) { LogWriter.LogWrite(LogType.Error, "ReadXML: menuPath: " + ex.ToString()); }
                try { appId    = ToInt(c.Element("ID").Value); } catch (Exception ex) { LogWriter.LogWrite(LogType.Error, "ReadXML: appID: " + ex.ToString()); }
                try { appName  = c.Element("Name").Value; } catch (Exception ex) { LogWriter.LogWrite(LogType.Error, "ReadXML: name: " + ex.ToString()); }
                try { enable   = util.ToBoolean(c.Element("Enable").Value); } catch (Exception ex) { LogWriter.LogWrite(LogType.Error, "ReadXML: enable: " + ex.ToString()); }
                try { dskShortcut = util.ToBoolean(c.Element("DskShortcut").Value); } catch (Exception ex) { LogWriter.LogWrite(LogType.Error, "ReadXML: dskShortcut: " + ex.ToString()); }
                try { dskShortcutOnce = util.ToBoolean(c.Element("DskShortcutOnce").Value); } catch (Exception ex) { LogWriter.LogWrite(LogType.Error, "ReadXML: dskShortcutOnce: " + ex.ToString()); }
                try { description = c.Element("Description").Value; } catch (Exception ex) { LogWriter.LogWrite(LogType.Error, "ReadXML: desc: " + ex.ToString()); }
                try { cmdLine = c.Element("CommandLine").Value; } catch (Exception ex) { LogWriter.LogWrite(LogType.Error, "ReadXML: cmd: " + ex.ToString()); }
                try { wrkdir = c.Element("WorkingDir").Value; } catch (Exception ex) { LogWriter.LogWrite(LogType.Error, "ReadXML: wrkdir: " + ex.ToString()); }
                try { param  = c.Element("Parameters").Value; } catch (Exception ex) { LogWriter.LogWrite(LogType.Error, "ReadXML: param: " + ex.ToString()); }
                try { icon   = StringToImage(c.Element("Icon").Value); } catch (Exception ex) { LogWriter.LogWrite(LogType.Error, "ReadXML: icon: " + ex.ToString()); }
                try { permission = c.Element("Permission").Value; } catch (Exception ex) { LogWriter.LogWrite(LogType.Error, "ReadXML: permission: " + ex.ToString()); }
                try { notPermission = util.ToBoolean(c.Element("NotPermission").Value); } catch (Exception ex) { LogWriter.LogWrite(LogType.Error, "ReadXML: notpermission: " + ex.ToString()); }


                // Folder/node
                AppModel folderApp = new AppModel(menuPath) { isApp = false };

                // Images are keyed by "APP_" plus the appId, and the same index serves as both the
                // normal and the selected image.
                imageList.Images.Add("APP_" + appId.ToString(), icon);
                int imgKey     = imageList.Images.IndexOfKey("APP_" + appId.ToString());
                int selImgKey  = imageList.Images.IndexOfKey("APP_" + appId.ToString());

                // The entry goes into appList before the node is built, so it stays in the list
                // even if building the node throws.
                AppModel appInfo = new AppModel(true, menuPath, appId, appName, enable, dskShortcut, dskShortcutOnce, description, cmdLine, wrkdir, param, icon, permission, notPermission);
                appList.Add(appInfo);

                // An element without MenuPath goes to the root, as one with an empty MenuPath.
                if (!string.IsNullOrEmpty(menuPath))
                {
                    // Folders are one level deep and keyed by the full menuPath. Example: two
                    // entries with MenuPath "Office" give one "Office" folder, created by the
                    // first entry, with both apps under it.
                    if (rootNode.Nodes.ContainsKey(menuPath))
                    {
                        // parent already added
                        TreeNode newAppNode = rootNode.Nodes[menuPath].Nodes.Add(appInfo.Name, appInfo.Name, appInfo, selImgKey, imgKey);
                    }
                    else
                    {
                        // folderApp is used only here, when the folder node is first created with
                        // image index 0, which is the "Folder" image.
                        folderApp.menuPath = menuPath;
                        rootNode.Nodes.Add(menuPath, menuPath, folderApp, 0, 0);
                        TreeNode newAppNode = rootNode.Nodes[menuPath].Nodes.Add(appInfo.Name, appInfo.Name, appInfo, selImgKey, imgKey);
                    }
                }
                else
                {
                    // An empty menuPath puts the application directly under rootNode, beside the
                    // folders.
                    TreeNode newAppNode = rootNode.Nodes.Add(appInfo.Name, appInfo.Name, appInfo, selImgKey, imgKey);

                }
            }
            catch (Exception ex)
            {
                LogWriter.LogWrite(LogType.Error, "ReadXML element: " + ex.ToString());
            }
        }
    }

    /// <summary>
    /// Sets the "Folder" image key on every node, at any depth, whose AppModel tag is not an
    /// application; other nodes keep their images.
    /// </summary>
    private void ReloadFolderImages(TreeNodeCollection nodes)
    {
        foreach (TreeNode node in nodes)
        {
            var am = node.Tag as AppModel;
            if (am != null)
            {
                if (!am.isApp)
                {
                    node.ImageKey = "Folder";
                    node.SelectedImageKey = "Folder";
                }
            }
            if (node.Nodes.Count > 0)
            {
                ReloadFolderImages(node.Nodes);
            }
        }
    }

    /// <summary>
    /// Tags docNode as "Start Menu", fills it from the file and only then adds it to treeViewMenu;
    /// errors are logged and not rethrown.
    /// </summary>
    private void LoadMenu()
    {
        try
        {
            docNode.Tag           = new AppModel("Start Menu");
            // When the tree is still empty this redraw runs before docNode is attached, so the
            // top-level loop in redrawMenuDinamico has no nodes to visit.
            redrawMenu();
            treeViewMenu.Nodes.Add(docNode);
        }
        catch (Exception ex)
        {
            LogWriter.LogWrite(LogType.Error, "LoadMenu error: " + ex.Message);
        }
    }
}
