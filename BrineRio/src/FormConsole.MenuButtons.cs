/*
 * The three Start menu buttons the Designer wires besides New App, New Folder, Edit and Import
 * menu: Remove deletes the selected application or folder after confirmation, Clone Application
 * puts a copy of the selected application (new id, same settings and icon) right below it, and
 * Import menu dir reads the shortcuts (.lnk) of a Start menu folder, lets the administrator pick
 * them in FormImportMenuFolder and adds the picked ones to the tree under their folder.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

public partial class FormConsole : Form
{
    /// <summary>
    /// Removes the selected node. An application needs one confirmation; a folder that still
    /// holds entries needs a second one, because its applications go with it. The root stays.
    /// </summary>
    private void buttonMenuRemove_Click(object sender, EventArgs e)
    {
        TreeNode tn = treeViewMenu.SelectedNode;
        if (tn == null || tn == docNode) return;

        LogWriter.LogWrite("RemoveMenuItem: name: " + tn.Text + " tag: " + tn.Tag + " level: " + tn.Level);
        try
        {
            if (MsgBox.Show("Confirm delete '" + tn.Text + "' ?", "Warning", MsgBox.Buttons.OKCancel, MsgBox.Icon.Stop) != DialogResult.OK)
                return;

            AppModel model = tn.Tag as AppModel;
            bool isFolder = model != null && !model.isApp;
            if (isFolder && tn.Nodes.Count > 0 &&
                MsgBox.Show("This also delete all contained applications, are you sure?", "Warning", MsgBox.Buttons.OKCancel, MsgBox.Icon.Stop) != DialogResult.OK)
                return;

            tn.Remove();
            LogWriter.LogWrite("RemoveMenuItem: removed " + tn.Text);
            setModifiedConsole();
        }
        catch (Exception ex)
        {
            LogWriter.LogWrite(LogType.Error, "RemoveMenuItem: " + ex.ToString());
        }
    }

    /// <summary>
    /// Copies the selected application: same menu folder, settings, permission and icon, a new
    /// appID, and " - Copy" after the name. The copy is inserted right below the original and
    /// selected, so Edit opens it next.
    /// </summary>
    private void buttonMenuClone_Click(object sender, EventArgs e)
    {
        TreeNode source = treeViewMenu.SelectedNode;
        AppModel app = source == null ? null : source.Tag as AppModel;
        if (app == null || !app.isApp)
        {
            LogWriter.LogWrite("CloneApplication: no application selected");
            return;
        }

        try
        {
            AppModel copy = new AppModel(true, app.menuPath, getNewAppID(), app.Name + " - Copy", app.Enable,
                app.DesktopShortcut, app.DesktopShortcutOnce, app.Description, app.CommandLine, app.WorkingDir,
                app.Parameters, app.Img, app.Permission, app.NotPermission);
            copy.Ico = app.Ico;
            copy.Icons = app.Icons;

            string imageKey = "APP_" + copy.appID.ToString();
            imageList.Images.Add(imageKey, app.Img != null ? app.Img : StringToImage(iconDefault));
            int imageIndex = imageList.Images.IndexOfKey(imageKey);

            TreeNode clone = new TreeNode(copy.Name, imageIndex, imageIndex);
            clone.Name = copy.Name;
            clone.Tag = copy;
            TreeNodeCollection siblings = source.Parent != null ? source.Parent.Nodes : treeViewMenu.Nodes;
            siblings.Insert(source.Index + 1, clone);
            treeViewMenu.SelectedNode = clone;

            LogWriter.LogWrite("CloneApplication: '" + app.Name + "' (ID " + app.appID + ") cloned as '" + copy.Name + "' (ID " + copy.appID + ")");
            setModifiedConsole();
        }
        catch (Exception ex)
        {
            LogWriter.LogWrite(LogType.Error, "CloneApplication: " + ex.ToString());
        }
    }

    /// <summary>
    /// Imports the shortcuts of a Start menu folder (all Users' Programs by default). Every .lnk
    /// below the chosen folder becomes an application whose menu folder is the first subfolder it
    /// sits in (none for the folder itself); the administrator picks which to add.
    /// </summary>
    private void buttonMenuImpMenuFolder_Click(object sender, EventArgs e)
    {
        try
        {
            backupMenuFile();

            string root;
            using (FolderBrowserDialog folderDialog = new FolderBrowserDialog())
            {
                folderDialog.Description = "Select the Start menu folder to import";
                folderDialog.SelectedPath = "C:\\ProgramData\\Microsoft\\Windows\\Start Menu\\Programs";
                if (folderDialog.ShowDialog() != DialogResult.OK) return;
                root = folderDialog.SelectedPath;
            }

            importFolderAppList = new List<AppModel>();
            int nextId = getNewAppID();
            Image fallbackIcon = StringToImage(iconDefault);
            foreach (string shortcut in Directory.GetFiles(root, "*.lnk", SearchOption.AllDirectories))
            {
                AppModel app = getShortcutProperties(shortcut);
                // getShortcutProperties returns an empty model for anything it cannot read.
                if (string.IsNullOrEmpty(app.CommandLine)) continue;

                string relative = Path.GetDirectoryName(shortcut).Substring(root.Length).Trim(Path.DirectorySeparatorChar, '\\');
                string[] folders = relative.Split(new char[] { Path.DirectorySeparatorChar, '\\' }, StringSplitOptions.RemoveEmptyEntries);

                app.isApp = true;
                app.appID = nextId++;
                app.menuPath = folders.Length > 0 ? folders[0] : "";
                app.Enable = true;
                app.Permission = GetCurrentDomainCONSOLE() + "\\Domain Users";
                app.NotPermission = false;
                if (string.IsNullOrEmpty(app.Name)) app.Name = Path.GetFileNameWithoutExtension(shortcut);
                app.Img = fallbackIcon;
                try
                {
                    Icon icon = util.ExtractIconFromFilePath(app.CommandLine);
                    if (icon != null) app.Img = icon.ToBitmap();
                }
                catch (Exception ex)
                {
                    LogWriter.LogWrite(LogType.Warning, "ImportMenuFolder: no icon for " + app.CommandLine + ": " + ex.Message);
                }
                importFolderAppList.Add(app);
            }
            LogWriter.LogWrite("ImportMenuFolder: " + importFolderAppList.Count + " shortcuts found in " + root);

            FormImportMenuFolder.importFolderAppListChecked = new List<AppModel>();
            using (FormImportMenuFolder form = new FormImportMenuFolder(importFolderAppList, LogWriter, wl, currentCfg.theme))
            {
                if (form.ShowDialog() != DialogResult.OK) return;

                List<AppModel> picked = form.ReturnName;
                foreach (AppModel app in picked)
                {
                    imageList.Images.Add("APP_" + app.appID.ToString(), app.Img);
                    int index = imageList.Images.IndexOfKey("APP_" + app.appID.ToString());

                    // Folders are one level deep and keyed by their name, as LoadMenu builds them.
                    TreeNodeCollection target = docNode.Nodes;
                    if (app.menuPath.Length > 0)
                    {
                        if (!docNode.Nodes.ContainsKey(app.menuPath))
                        {
                            AppModel folderApp = new AppModel(app.menuPath);
                            folderApp.isApp = false;
                            docNode.Nodes.Add(app.menuPath, app.menuPath, folderApp, 0, 0);
                        }
                        target = docNode.Nodes[app.menuPath].Nodes;
                    }
                    target.Add(app.Name, app.Name, app, index, index);
                }
                LogWriter.LogWrite("ImportMenuFolder: " + picked.Count + " applications imported");
                MessageBox.Show("Applications imported: " + picked.Count.ToString(), "Import");
                treeViewMenu.ExpandAll();
                setModifiedConsole();
            }
        }
        catch (Exception ex)
        {
            LogWriter.LogWrite(LogType.Error, "ImportMenuFolder: " + ex.Message);
        }
    }
}
