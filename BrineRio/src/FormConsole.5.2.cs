/*
 * Builds the form's application menu tree from an XML file. readMenuFile loads the document, takes
 * the container id from the selected configuration row, and passes it to reloadMenuByXml.
 * reloadMenuByXml adds one node per Applications element, each under a single-level folder node
 * named by its MenuPath. It also stores each application in appList and its icon in imageList
 * under the key "APP_<ID>". ReloadFolderImages then gives folder nodes the "Folder" image.
 * Failures are logged rather than thrown, so a bad file leaves a partial or empty tree.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.DirectoryServices.AccountManagement;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

public partial class FormConsole : Form
{
    /// <summary>
    /// Returns true in every case, including when loading throws. If XDocument.Load fails, the
    /// catch is reached before rootNode is cleared, so the existing nodes stay in place.
    /// </summary>
    private bool readMenuFile(TreeNode rootNode, TreeView tv, string filePath)
    {
        LogWriter.LogWrite("Read Menu file: start");

        XDocument xml;
        int containerId = 0;

        try
        {
            xml = XDocument.Load(filePath);

            rootNode.Nodes.Clear();
            tv.ImageList = imageList;

            containerId = 0;
            // The id stays 0 when nothing is selected or the data source is not a DataTable. It
            // also stays 0 when the index is past the last row, the row is deleted, or
            // ConfigurationId is DBNull.
            if (comboBoxConfiguration.SelectedIndex != -1 && comboBoxConfiguration.DataSource is DataTable configTable)
            {
                if (comboBoxConfiguration.SelectedIndex < configTable.Rows.Count)
                {
                    DataRow row = configTable.Rows[comboBoxConfiguration.SelectedIndex];
                    if (row.RowState != DataRowState.Deleted && row["ConfigurationId"] != System.DBNull.Value)
                    {
                        containerId = Convert.ToInt32(row["ConfigurationId"]);
                    }
                }
            }

            LogWriter.LogWrite($"Reading layout for containerId: {containerId}");

            // The id is compared as text against the containerId attribute, so a ConfigurationId
            // of 12 matches only containerId="12".
            reloadMenuByXml(xml, rootNode, containerId.ToString());

            ReloadFolderImages(rootNode.Nodes);

            tv.ImageList = imageList;
        }
        catch (Exception ex)
        {
            LogWriter.LogWrite(LogType.Error, "ReadXML: " + ex.ToString());
        }

        LogWriter.LogWrite("Read Menu file: end.");
        return true;
    }

    private void reloadMenuByXml(XDocument xml, TreeNode rootNode, string targetContainerIdStr)
    {
        IEnumerable<XElement> xmlnodes = null;

        // Two root layouts are accepted. A root named "Menu" is used only for container "0". A
        // root named "root" holds Menu children keyed by containerId, and the first one whose
        // attribute matches is used. Any other root yields nothing.
        if (xml.Root != null && string.Equals(xml.Root.Name.LocalName, "Menu", StringComparison.OrdinalIgnoreCase))
        {
            if (targetContainerIdStr == "0")
            {
                // Descendants finds Applications elements at any depth, not only direct children.
                xmlnodes = xml.Root.Descendants("Applications");
                LogWriter.LogWrite("Legacy layout detected. Loaded historical applications for containerId 0.");
            }
        }
        else if (xml.Root != null && string.Equals(xml.Root.Name.LocalName, "root", StringComparison.OrdinalIgnoreCase))
        {
            XElement containerNode = xml.Root.Elements("Menu")
                .FirstOrDefault(x => x.Attribute("containerId") != null &&
                                     string.Equals(x.Attribute("containerId").Value, targetContainerIdStr, StringComparison.OrdinalIgnoreCase));

            if (containerNode != null)
            {
                xmlnodes = containerNode.Descendants("Applications");
            }
        }

        // Because readMenuFile already cleared rootNode, this leaves the menu empty.
        if (xmlnodes == null)
        {
            LogWriter.LogWrite("No applications found for containerId: " + targetContainerIdStr);
            return;
        }

        foreach (var xmlnode in xmlnodes)
        {
            try
            {
                // Each field is read in its own try. A missing element makes Element return null,
                // so reading .Value throws. That error is logged and the default below is kept,
                // while the other fields are still read.
                string menuPath = null;
                int id = 0;
                string name = "Application name";
                bool enable = false;
                bool dskShortcut = false;
                bool dskShortcutOnce = false;
                string desc = "Description";
                string cmd = "Command line";
                string wrkdir = "Working directory";
                string param = "Command line parameters";
                Image ico = defaultIcon;
                // With no Permission element, the permission defaults to the current domain's
                // Domain Users group.
                string permission = GetCurrentDomainCONSOLE() + "\\Domain Users";
                bool notpermission = false;

                try { menuPath = xmlnode.Element("MenuPath").Value; } catch (Exception e) { LogWriter.LogWrite(LogType.Error, "ReadXML: menuPath: " + e.ToString()); }
                try { id = ToInt(xmlnode.Element("ID").Value); } catch (Exception e) { LogWriter.LogWrite(LogType.Error, "ReadXML: appID: " + e.ToString()); }
                try { name = xmlnode.Element("Name").Value; } catch (Exception e) { LogWriter.LogWrite(LogType.Error, "ReadXML: name: " + e.ToString()); }
                try { enable = ToBoolean(xmlnode.Element("Enable").Value); } catch (Exception e) { LogWriter.LogWrite(LogType.Error, "ReadXML: enable: " + e.ToString()); }
                try { dskShortcut = ToBoolean(xmlnode.Element("DskShortcut").Value); } catch (Exception e) { LogWriter.LogWrite(LogType.Error, "ReadXML: dskShortcut: " + e.ToString()); }
                try { dskShortcutOnce = ToBoolean(xmlnode.Element("DskShortcutOnce").Value); } catch (Exception e) { LogWriter.LogWrite(LogType.Error, "ReadXML: dskShortcutOnce: " + e.ToString()); }
                try { desc = xmlnode.Element("Description").Value; } catch (Exception e) { LogWriter.LogWrite(LogType.Error, "ReadXML: desc: " + e.ToString()); }
                try { cmd = xmlnode.Element("CommandLine").Value; } catch (Exception e) { LogWriter.LogWrite(LogType.Error, "ReadXML: cmd: " + e.ToString()); }
                try { wrkdir = xmlnode.Element("WorkingDir").Value; } catch (Exception e) { LogWriter.LogWrite(LogType.Error, "ReadXML: wrkdir: " + e.ToString()); }
                try { param = xmlnode.Element("Parameters").Value; } catch (Exception e) { LogWriter.LogWrite(LogType.Error, "ReadXML: param: " + e.ToString()); }
                try { ico = StringToImage(xmlnode.Element("Icon").Value); } catch (Exception e) { LogWriter.LogWrite(LogType.Error, "ReadXML: icon: " + e.ToString()); }
                try { permission = xmlnode.Element("Permission").Value; } catch (Exception e) { LogWriter.LogWrite(LogType.Error, "ReadXML: permission: " + e.ToString()); }
                try { notpermission = ToBoolean(xmlnode.Element("NotPermission").Value); } catch (Exception e) { LogWriter.LogWrite(LogType.Error, "ReadXML: notpermission: " + e.ToString()); }

                // This folder model is only attached to the tree when this MenuPath has no folder
                // node yet.
                AppModel curMenu = new AppModel(menuPath);
                curMenu.isApp = false;

                // imgid and aimgid look up the same key, so the application node uses one image
                // both when normal and when selected.
                imageList.Images.Add("APP_" + id.ToString(), ico);
                int imgid = imageList.Images.IndexOfKey("APP_" + id.ToString());
                int aimgid = imageList.Images.IndexOfKey("APP_" + id.ToString());

                // Every application that gets this far is added to appList, whether or not it is
                // enabled.
                var appModel = new AppModel(true, menuPath, id, name, enable, dskShortcut, dskShortcutOnce, desc, cmd, wrkdir, param, ico, permission, notpermission);
                appList.Add(appModel);

                // A missing MenuPath leaves menuPath null, which is treated like an empty path and
                // places the application at the root.
                if (string.IsNullOrEmpty(menuPath))
                {
                    var newItm = rootNode.Nodes.Add(appModel.Name, appModel.Name, appModel, aimgid, imgid);
                }
                else
                {
                    // Folders are matched by node key at the top level only. A path such as
                    // "Tools\Admin" becomes one folder with that literal name, not two nested
                    // folders.
                    if (rootNode.Nodes.ContainsKey(menuPath))
                    {
                        TreeNode newItm = rootNode.Nodes[menuPath].Nodes.Add(appModel.Name, appModel.Name, appModel, aimgid, imgid);
                    }
                    else
                    {
                        curMenu.menuPath = menuPath;
                        // The folder starts on image index 0. ReloadFolderImages switches it to
                        // the "Folder" key after all applications are added.
                        rootNode.Nodes.Add(menuPath, menuPath, curMenu, 0, 0);
                        TreeNode newItm = rootNode.Nodes[menuPath].Nodes.Add(appModel.Name, appModel.Name, appModel, aimgid, imgid);
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.LogWrite(LogType.Error, "ReadXML element: " + ex.ToString());
            }
        }
    }

    private void ReloadFolderImages(TreeNodeCollection nodes)
    {
        // Walks the whole tree depth-first. Children are visited even when a node's Tag is not an
        // AppModel.
        foreach (TreeNode node in nodes)
        {
            var nodemodel = node.Tag as AppModel;
            if (nodemodel is not null)
            {
                // Only folder models, built with a path alone and isApp false, get the folder
                // image. Application nodes keep their "APP_<ID>" icon.
                if (!nodemodel.isApp)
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

    private void LoadMenu()
    {
        try
        {
            // The root node's model is a folder named "Start Menu", so ReloadFolderImages would
            // treat the root as a folder too.
            var appModel = new AppModel("Start Menu");
            docNode.Tag = appModel;
            redrawMenu();
            // docNode is added to the tree view only after redrawMenu returns. If that call
            // throws, docNode is not added, and only the exception message is logged.
            treeViewMenu.Nodes.Add(docNode);
        }
        catch (Exception ex)
        {
            LogWriter.LogWrite(LogType.Error, "LoadMenu error: " + ex.Message);
        }
    }
}
