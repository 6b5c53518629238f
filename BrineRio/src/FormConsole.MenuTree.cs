/*
 * Implements the start-menu tree and file-type grid handlers of the console form, plus static
 * helpers that convert, save and log icon images. Each tree node carries an AppModel in Tag, and
 * its isApp flag separates application entries from folders. Context menus, double-click and
 * toolbar buttons send edits through FormTextBox or FormApp dialogs and then mostly to
 * setModifiedConsole. Most lookups walk the whole tree through EnumerateAllTreeNodes and match
 * folders by node Name or Text. Images reach nodes through imageList keys of the form APP_<appID>,
 * and StringToImage, ImageToString and convertToIco move images between base64, GDI+ images and
 * .ico files.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Garnelix;


public partial class FormConsole : Form
{
    /// <summary>
    /// Sets every row's select cell to the header checkbox state and then moves the checked-row
    /// counter straight to all or zero, so FiletypeRowCheckBoxClick starts counting from a
    /// consistent total.
    /// </summary>
    private void FiletypeHeaderCheckBoxClick(CheckBox HCheckBox)
    {
        // The flag is true only while the header pushes its value into the rows, so anything that
        // reads it during that span can tell bulk changes from single clicks.
        FiletypeIsHeaderCheckBoxClicked = true;
        foreach (DataGridViewRow Row in dataGridViewFiletype.Rows) ((DataGridViewCheckBoxCell)Row.Cells["ColumnFiletypeSelect"]).Value = HCheckBox.Checked;
        // RefreshEdit makes a cell that is being edited show the new value instead of its pending
        // edit.
        dataGridViewFiletype.RefreshEdit();
        FiletypeTotalCheckedCheckBoxes = HCheckBox.Checked ? FiletypeTotalCheckBoxes : 0;
        FiletypeIsHeaderCheckBoxClicked = false;
    }

    /// <summary>
    /// Keeps FiletypeTotalCheckedCheckBoxes in step with one row toggle and syncs the header. With
    /// 3 rows and 2 checked, checking the third raises the count to 3, which equals the total, so
    /// the header becomes checked. Unchecking any row then lowers it to 2 and clears the header.
    /// </summary>
    private void FiletypeRowCheckBoxClick(DataGridViewCheckBoxCell RCheckBox)
    {
        if (RCheckBox != null)
        {
            // The guards keep the counter within 0..FiletypeTotalCheckBoxes even if toggles arrive
            // after the header has already set it to a bound.
            if ((bool)RCheckBox.Value && FiletypeTotalCheckedCheckBoxes < FiletypeTotalCheckBoxes) FiletypeTotalCheckedCheckBoxes++;
            else if (FiletypeTotalCheckedCheckBoxes > 0) FiletypeTotalCheckedCheckBoxes--;
            if (FiletypeTotalCheckedCheckBoxes < FiletypeTotalCheckBoxes) FiletypeHeaderCheckBox.Checked = false;
            else if (FiletypeTotalCheckedCheckBoxes == FiletypeTotalCheckBoxes) FiletypeHeaderCheckBox.Checked = true;
        }
    }

    private void buttonFiletypeSave_Click(object sender, EventArgs e)
    {
        ExecuteSaveAll(labelStatusFiletype);
    }

    /// <summary>
    /// Removes every row whose select cell is checked, repeating passes until a full scan finds
    /// none left; any exception stops the removal and is only logged.
    /// </summary>
    private void buttonFiletypeRemove_Click(object sender, EventArgs e)
    {
        try
        {
            bool finished = false;
            while (!finished)
            {
                finished = true;
                foreach (DataGridViewRow Row in dataGridViewFiletype.Rows.Cast<DataGridViewRow>().ToList())
                {
                    if ((bool)((DataGridViewCheckBoxCell)Row.Cells["ColumnFiletypeSelect"]).Value)
                    {
                        dataGridViewFiletype.Rows.Remove(Row);
                        finished = false;
                    }
                }
                // The second scan decides whether another pass is needed, so rows still checked
                // after the first loop are picked up on the next iteration.
                foreach (DataGridViewRow Row in dataGridViewFiletype.Rows)
                {
                    if ((bool)((DataGridViewCheckBoxCell)Row.Cells["ColumnFiletypeSelect"]).Value) finished = false;
                }
            }
        }
        catch (Exception ex)
        {
            string x = ex.Message;
            LogWriter.LogWrite(
                        LogType.Error,
                        " Remove row error: "
                    );
        }
    }


    /// <summary>
    /// Recurses into children before disabling the container itself, so the whole subtree ends up
    /// disabled.
    /// </summary>
    private void DisableControls(Control con)
    {
        foreach (Control c in con.Controls)
        {
            DisableControls(c);
        }
        con.Enabled = false;

    }


    /// <summary>
    /// Same recursion as DisableControls but enables the subtree; a null control is ignored.
    /// </summary>
    private void EnableControls(Control con)
    {
        if (con != null)
        {
            foreach (Control c in con.Controls)
            {
                EnableControls(c);
            }
            con.Enabled = true;
        }


    }

    /// <summary>
    /// Lazy pre-order walk: each node is yielded before its descendants, recursing one iterator per
    /// level.
    /// </summary>
    private IEnumerable<TreeNode> Collect(TreeNodeCollection nodes)
    {
        foreach (TreeNode node in nodes)
        {
            yield return node;
            foreach (var child in Collect(node.Nodes)) yield return child;
        }
    }



    private void treeViewMenu_AfterSelect(object sender, TreeViewEventArgs e)
    {

    }

    /// <summary>
    /// Returns every node below parentNode, or below the tree's top level when parentNode is null.
    /// Each level is added in full before recursing, so for a tree A → (B → D, C) the result is A,
    /// B, C, D. Cast&lt;T&gt; throws if a node is not a T.
    /// </summary>
    List<T> EnumerateAllTreeNodes<T>(TreeView tree, T parentNode = null) where T : TreeNode
    {
        // A leaf parent ends the recursion with an empty list.
        if (parentNode != null && parentNode.Nodes.Count == 0) return new List<T>();
        TreeNodeCollection coll = (parentNode != null) ? parentNode.Nodes : tree.Nodes;
        List<T> children = coll.Cast<T>().ToList();
        List<T> result = new List<T>(1024); // Heuristic
        result.AddRange(children);
        children.ForEach(n => result.AddRange(EnumerateAllTreeNodes(tree, n)));
        return result;
    }

    /// <summary>
    /// Finds the control a context menu was opened on: for a menu item it climbs OwnerItem to the
    /// top-level item and reads its owning ContextMenuStrip's SourceControl, returning null when
    /// that owner is not a ContextMenuStrip.
    /// </summary>
    private object GetSourceControl(object Sender)
    {
        if (Sender is ContextMenuStrip)
        {
            // For a ContextMenuStrip sender this reads the form's own ContextMenuStrip, not the
            // sender.
            return this.ContextMenuStrip.SourceControl;
        }

        var item = (Sender as ToolStripItem);
        while (item.OwnerItem != null)
        {
            item = item.OwnerItem;
        }

        var ownerMenu = (item.Owner as ContextMenuStrip);
        if (ownerMenu != null)
        {
            return ownerMenu.SourceControl;
        }

        return null;
    }


    private void editAppLabel_Click(object sender, EventArgs e)
    {
        // Hit-tests the tree at the context menu's top-left screen corner, converted to tree
        // client coordinates, to find the node the application menu was opened over.
        TreeViewHitTestInfo info = treeViewMenu.HitTest(
            treeViewMenu.PointToClient(
                new Point(
                    docMenuApplication.Left,
                    docMenuApplication.Top
                )
            )
        );

        TreeNode tn = info.Node;
        LogWriter.LogWrite("EditClick: Node name: " + tn.Name);
        // Only application nodes are edited; a folder under the menu is ignored.
        if (((AppModel)tn.Tag).isApp)
        {
            LogWriter.LogWrite("EditClick:  Name: '" + tn.Name + "' isApp: '" + ((AppModel)tn.Tag).isApp.ToString() + "' index: " + tn.Index.ToString());
            editApplication(tn);
            setModifiedConsole();
        }

    }

    /// <summary>
    /// Renames the folder under the context menu, or else the selected node, which NodeMouseClick
    /// sets only on left click. As the double-click rename does, Text, Name and the AppModel name
    /// change together, and the direct children's menuPath follows, since saveMenu writes each
    /// application's folder from its menuPath.
    /// </summary>
    private void renameFolderLabel_Click(object sender, EventArgs e)
    {
        ToolStripItem item = sender as ToolStripItem;
        TreeNode folderNode = treeViewMenu.HitTest(treeViewMenu.PointToClient(new Point(docMenuFolder.Left, docMenuFolder.Top))).Node ?? treeViewMenu.SelectedNode;

        string txt = "";

        if (folderNode.Text != null) txt = folderNode.Text;

        LogWriter.LogWrite("RenameLabel: current text " + txt);
        using (FormTextBox n = new FormTextBox(txt, "Rename", LogWriter, wl, currentCfg.theme))
        {
            DialogResult dr = n.ShowDialog();
            if (dr == DialogResult.OK)
            {
                string newName = n.ReturnName;
                folderNode.Text = newName;
                folderNode.Name = newName;
                ((AppModel)folderNode.Tag).Name = newName;
                // The root's applications stay in no folder.
                if (folderNode.Parent != null)
                    foreach (TreeNode child in folderNode.Nodes) ((AppModel)child.Tag).menuPath = newName;
                setModifiedConsole();
            }
        }

    }

    private void deleteAppLabel_Click(object sender, EventArgs e)
    {

        // Same hit-test as editAppLabel_Click to find the node under the application context menu.
        TreeViewHitTestInfo info = treeViewMenu.HitTest(
            treeViewMenu.PointToClient(
                new Point(
                    docMenuApplication.Left,
                    docMenuApplication.Top
                )
            )
        );

        TreeNode tn = info.Node;

        LogWriter.LogWrite("DeleteApp: name: " + tn.Text + " tag: " + tn.Tag + " level: " + tn.Level);
        try
        {
            DialogResult dr = DialogResult.None;
            dr = MsgBox.Show("Confirm delete '" + tn.Text + "' ?", "Warning", MsgBox.Buttons.OKCancel, MsgBox.Icon.Stop);
            if (dr == DialogResult.OK)
            {
                try
                {
                    // TreeNode.Remove detaches the node together with its whole subtree.
                    tn.Remove();
                }
                catch (Exception ex)
                {
                    LogWriter.LogWrite(LogType.Error, "DeleteApp remove: " + ex.ToString());
                }
            }
        }
        catch (Exception ex)
        {
            LogWriter.LogWrite(LogType.Error, "DeleteApp: " + ex.ToString());
        }
        // Runs whether the delete was confirmed, cancelled or failed.
        setModifiedConsole();
    }

    /// <summary>
    /// Deletes the selected folder after two confirmations; removing the node removes every
    /// application under it as well.
    /// </summary>
    private void deleteFolderLabel_Click(object sender, EventArgs e)
    {
        TreeViewHitTestInfo info = treeViewMenu.HitTest(
           treeViewMenu.PointToClient(
               new Point(
                   docMenuApplication.Left,
                   docMenuApplication.Top
               )
           )
       );

        TreeNode tn = info.Node;


        LogWriter.LogWrite("DeleteFolder: name: " + treeViewMenu.SelectedNode.Text + " tag: " + treeViewMenu.SelectedNode.Tag + " level: " + treeViewMenu.SelectedNode.Level);
        try
        {
            DialogResult dr = DialogResult.None;
            dr = MsgBox.Show("Confirm delete '" + treeViewMenu.SelectedNode.Text + "' ?", "Warning", MsgBox.Buttons.OKCancel, MsgBox.Icon.Stop);
            if (dr == DialogResult.OK)
            {

                DialogResult dr1 = DialogResult.None;
                dr1 = MsgBox.Show("This also delete all contained applications, are you sure?", "Warning", MsgBox.Buttons.OKCancel, MsgBox.Icon.Stop);
                if (dr1 == DialogResult.OK)
                {
                    LogWriter.LogWrite("DeleteFolder: deleting folder " + treeViewMenu.SelectedNode.Text);
                    // Only this line changes the tree; the warnings above only gate it.
                    treeViewMenu.SelectedNode.Remove();
                }
            }
        }
        catch (Exception ex)
        {
            LogWriter.LogWrite(LogType.Error, "DeleteFolder: " + ex.ToString());
        }
        setModifiedConsole();
    }

    /// <summary>
    /// Asks for a name and adds a new folder node directly under docNode, whatever node the menu
    /// was opened on. The folder gets image index 0 and a Name equal to its text, so keyed lookups
    /// such as docNode.Nodes[name] can find it.
    /// </summary>
    private void addFolderLabel_Click(object sender, EventArgs e)
    {
        TreeViewHitTestInfo info = treeViewMenu.HitTest(
               treeViewMenu.PointToClient(
                   new Point(
                       docMenuApplication.Left,
                       docMenuApplication.Top
                   )
               )
           );

        TreeNode tn = info.Node;
        string newFolder = "No name";
        using (FormTextBox form = new FormTextBox("", "New folder", LogWriter, wl, currentCfg.theme))
        {

            DialogResult resultFolder = form.ShowDialog();
            if (resultFolder == DialogResult.OK)
            {
                newFolder = form.ReturnName;
                LogWriter.LogWrite("AddFolder: added folder name: " + newFolder);
                TreeNode newChild = new TreeNode(newFolder);
                AppModel newApp = new AppModel(newFolder);
                newApp.isApp = false;
                newChild.ImageIndex = 0;
                newChild.Name = newFolder;
                newChild.Tag = newApp;



                docNode.Nodes.Add(newChild);
            }
        }
        // Logs the resulting node list; this handler does not call setModifiedConsole.
        printMenuList();
    }

    /// <summary>
    /// Assigns the context menu on right-click according to the node kind: the root gets none,
    /// applications get docMenuApplication and folders docMenuFolder. Left click selects the node;
    /// right click leaves SelectedNode unchanged.
    /// </summary>
    private void treeViewMenu_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
    {
        if (e.Button == MouseButtons.Right)
        {
            if (e.Node.Parent == null)
            {
                LogWriter.LogWrite("NodeMouseClick: root");
                e.Node.ContextMenuStrip = null;
            }
            else
            {
                // Casting Tag to AppModel assumes every non-root node carries one.
                LogWriter.LogWrite("NodeMouseClick: Name: '" + e.Node.Name + "' isApp: '" + ((AppModel)e.Node.Tag).isApp.ToString() + "' index: " + e.Node.Index.ToString());
                if (((AppModel)e.Node.Tag).isApp)
                {

                    LogWriter.LogWrite("NodeMouseClick: app");
                    e.Node.ContextMenuStrip = docMenuApplication;
                }
                else
                {
                    LogWriter.LogWrite("NodeMouseClick: folder");
                    e.Node.ContextMenuStrip = docMenuFolder;
                }
            }
        }
        if (e.Button == MouseButtons.Left)
        {
            treeViewMenu.SelectedNode = e.Node;
            LogWriter.LogWrite("Selected:  " + treeViewMenu.SelectedNode.FullPath);
        }


    }

    /// <summary>
    /// Double-click opens the application editor for apps; for folders it renames the node,
    /// updating Text, Name and the AppModel name together.
    /// </summary>
    private void treeViewMenu_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
    {
        LogWriter.LogWrite("Doubleclick");

        if (e.Button == MouseButtons.Left)
        {
            treeViewMenu.SelectedNode = e.Node;
            LogWriter.LogWrite("Doubleclick: Node path: " + e.Node.FullPath);
            if (((AppModel)treeViewMenu.SelectedNode.Tag).isApp)
            {
                editApplication(treeViewMenu.SelectedNode);
            }
            else
            {
                LogWriter.LogWrite("Doubleclick: folder");
                string txt = "";
                if (treeViewMenu.SelectedNode.Text != null) txt = treeViewMenu.SelectedNode.Text;
                using (FormTextBox n = new FormTextBox(txt, "Rename", LogWriter, wl, currentCfg.theme))
                {
                    DialogResult dr = n.ShowDialog();
                    if (dr == DialogResult.OK)
                    {
                        string newName = n.ReturnName;
                        treeViewMenu.SelectedNode.Text = newName;
                        treeViewMenu.SelectedNode.Name = newName;
                        ((AppModel)treeViewMenu.SelectedNode.Tag).Name = newName;
                    }
                    else { return; }

                    // After a rename, each direct child's menuPath is set to the new folder name
                    // so it matches the folder list built in editApplication. Cancel returns
                    // before this point, so children keep their paths.
                    foreach (TreeNode child in treeViewMenu.SelectedNode.Nodes)
                    {
                        ((AppModel)child.Tag).menuPath = n.ReturnName;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns one more than the largest appID among application nodes, or 0 when there are none.
    /// For IDs 3, 7, 5 the running value becomes 4, then 8, and 5 &lt; 8 is skipped, giving 8. A
    /// node whose Tag cast fails is logged and skipped; an outer failure returns 99999.
    /// </summary>
    private int getNewAppID()
    {   //return max appID+1
        try
        {
            int id = 0;
            List<TreeNode> AllNodes = EnumerateAllTreeNodes<TreeNode>(treeViewMenu);
            foreach (var node in AllNodes)
            {
                try
                {
                    if (((AppModel)node.Tag).isApp)
                    {
                        if (((AppModel)node.Tag).appID >= id)
                        {
                            id = ((AppModel)node.Tag).appID;
                            id++;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogWriter.LogWrite(
                        LogType.Error,
                        "GetNewAppID: list menuelements: " + ex.ToString()
                    );
                }
            }
            return id;
        }
        catch (Exception ex)
        {
            LogWriter.LogWrite(
                        LogType.Error,
                        "GetNewAppID: " + ex.ToString()
                    );
            return 99999;
        }
    }

    /// <summary>
    /// Opens FormApp on the node's AppModel with the list of folder names. On OK it stores the
    /// returned model in Tag, updates the text, resizes the image into the node's imageList slot
    /// and moves the node when menuPath changed. Cancel leaves the node as it was.
    /// </summary>
    private void editApplication(TreeNode tn)
    {
        AppModel HiddenApp = new AppModel(); //dummy
        AppModel editApp = (AppModel)tn.Tag;
        // Captured before the dialog so the later comparison is against the path the node had on
        // entry.
        string parentName = editApp.menuPath;

        if (editApp.Name.Length == 0) LogWriter.LogWrite("Edit application. New application");
        else LogWriter.LogWrite("Edit application. name: " + editApp.Name + " in: '" + editApp.menuPath + "' id: "  + editApp.appID);


        ArrayList arrayNames = new ArrayList();
        // "Start Menu" stands for the root and heads the list, followed by the Text of every
        // non-root folder in tree order.
        arrayNames.Add("Start Menu");
        List<TreeNode> AllNodes = EnumerateAllTreeNodes<TreeNode>(treeViewMenu);
        foreach (var node in AllNodes)
        {
            if (node.Parent != null)
            {
                if (!((AppModel)node.Tag).isApp)
                {

                    arrayNames.Add(node.Text);
                }
            }


        }
        LogWriter.LogWrite("Edit application. Menulist count: " + arrayNames.Count);
        using (FormApp formApp = new FormApp((AppModel)tn.Tag, arrayNames, adArrayList, LogWriter, wl, util, currentCfg.theme))
        {

            DialogResult dr = formApp.ShowDialog();
            if (dr == DialogResult.OK)
            {
                int ind = tn.ImageIndex;
                LogWriter.LogWrite("ImageIndex ---> " + ind);
                HiddenApp = formApp.ReturnName;
                // The returned image is scaled to 16x16 and written over the slot at the node's
                // current ImageIndex, so every node that uses that index shows the new image.
                imageList.Images[ind] = new Bitmap(HiddenApp.Img, new Size(16, 16));

                tn.Tag = HiddenApp;
                tn.Text = HiddenApp.Name;
                if (parentName != HiddenApp.menuPath)
                {
                    LogWriter.LogWrite("Edit application. Moving application " + HiddenApp.Name + " from " + parentName + " to " + HiddenApp.menuPath);
                    moveAppTo(tn, HiddenApp.menuPath);
                }
                LogWriter.LogWrite("Edit application. Image: " + ImageToString_Short(HiddenApp.Img));
                LogWriter.LogWrite("Edit application. Return app: " + HiddenApp.Name + " ID: " + HiddenApp.appID);
                datagridChanges(this.labelStatus);

            }
            else { return; }
        }
    }

    /// <summary>
    /// Looks for a non-root folder whose Name equals folder; if several match, the last one in
    /// enumeration order wins. It then removes tn from its own parent collection and appends it to
    /// that folder's children. A node without a parent is not moved. If no folder matches, an
    /// error is logged.
    /// </summary>
    private void moveAppTo(TreeNode tn, string folder)
    {
        TreeNode target = null;
        List<TreeNode> AllNodes = EnumerateAllTreeNodes<TreeNode>(treeViewMenu);
        foreach (var node in AllNodes)
        {
            if (node.Parent != null)
            {
                if (!((AppModel)node.Tag).isApp)
                {
                    if (node.Name == folder)
                    {
                        target = node;
                    }
                }
            }
        }
        if (target != null)
        {
            LogWriter.LogWrite("MoveApplicationToFolder: folder exist " + folder + " index: " + target.Index);
            TreeNode parentNode = tn.Parent;
            if (parentNode != null)
            {
                int index = parentNode.Nodes.IndexOf(tn);
                if (index >= 0)
                {
                    parentNode.Nodes.RemoveAt(index);
                    target.Nodes.Add(tn);
                }
            }
        }
        else LogWriter.LogWrite(LogType.Error, "MoveApplicationToFolder: destination folder not exist: " + folder);

    }

    /// <summary>
    /// Reports the tree as changed by calling Universal_TreeViewChanged as if the tree had raised
    /// it.
    /// </summary>
    private void setModifiedConsole()
    {
        Universal_TreeViewChanged(this.treeViewMenu, new EventArgs());
    }

    // This will Create an .ico file from an Icon Object
    public static void SaveIcon(Icon SourceIcon, string IconFilename)
    {
        // Writes the icon in .ico format to the given path, creating or overwriting the file; any
        // failure is logged and not rethrown.
        try
        {
            FileStream fs = new FileStream(IconFilename, FileMode.Create);
            // Save the icon to the File Stream
            SourceIcon.Save(fs);
            fs.Close();
        }
        catch (Exception ex)
        {
            LogWriter.LogWrite(
                                    LogType.Error,
                                    "Create ico file: " + ex.ToString()
                                );
        }
    }

    /// <summary>
    /// Swaps the node with its previous or next sibling inside the same collection, using the
    /// tree's top level when it has no parent. For a node at index 2 moving up, it is removed and
    /// reinserted at 1. Nothing happens at either end of the list.
    /// </summary>
    public void MoveNode(TreeNode node, bool up)
    {
        if (node.PrevNode == null & up)
        {
            // Can't move up, no higher node than this one
        }
        else if (node.NextNode == null & !up)
        {
            // Can't move down, no lower node than this one
        }
        else
        {
            // Move the node
            var newIndex = up ? (node.Index - 1) : (node.Index + 1);
            TreeNodeCollection nodes = treeViewMenu.Nodes;
            if (node.Parent != null)
            {
                nodes = node.Parent.Nodes;
            }
            nodes.Remove(node);
            nodes.Insert(newIndex, node);
        }
    }

    /// <summary>
    /// Parses a debug level: only 1 and 2 pass through, and anything else, including larger
    /// numbers, negative or non-numeric text and overflow, yields 0. Null text converts to 0 as
    /// well.
    /// </summary>
    public static uint ToDebug(string value)
    {
        uint cast;

        try
        {

            // cast to int
            cast = System.Convert.ToUInt32(value);

            if (cast == 1)
            {
                return 1;
            }
            else if (cast == 2)
            {
                return 2;
            }
            else
            {
                return 0;
            }


        }
        catch (Exception ex)
        {
            // return default Int value
            return 0;

        }

    }

    /// <summary>
    /// Parses a log-history count and caps it at 10000: "25000" gives 10000 and "abc" gives 100.
    /// Negative values pass through unchanged. A null string converts to 0.
    /// </summary>
    public static int ToInt(string value)
    {
        // return safe int value

        try
        {

            // cast to int
            int cast = System.Convert.ToInt32(value);

            // Check if value is too high
            if (cast > 10000)
            {
                LogWriter.LogWrite(LogType.Error, "Logs history value highly, changed to 10000");
                return 10000;
            }
            else
            {
                return cast;
            }

        }
        catch
        {
            LogWriter.LogWrite(LogType.Error, "Logs history value not valid, changed to 100");
            // Return default Int value
            return 100;

        }
    }

    /// <summary>
    /// Decodes a base64 image, starting from iconDefault as a fallback. If the argument fails to
    /// decode or load, the fallback image is returned instead, so a non-null image comes back
    /// whenever iconDefault itself decodes.
    /// </summary>
    public static Image StringToImage(string base64)
    {
        Image img;
        // convert base64 string to byte[]
        byte[] imageBytes = Convert.FromBase64String(iconDefault);
        // Convert byte[] to Image; the image reads its stream for as long as it lives
        img = Image.FromStream(new MemoryStream(imageBytes));
        try
        {
            // convert base64 string to byte[]
            byte[] imageBytes2 = Convert.FromBase64String(base64);
            // Convert byte[] to Image
            img = Image.FromStream(new MemoryStream(imageBytes2));
        }
        catch
        {
            LogWriter.LogWrite(LogType.Error, "Logs history value not valid, changed to 100");
            return img;
        }
        return img;
    }

    /// <summary>
    /// Wraps the image as a PNG inside a single-entry .ico built in memory, loads that as an Icon
    /// and saves it to file. Failures are logged, not thrown.
    /// </summary>
    public void convertToIco(System.Drawing.Image img, string file, int size)
    {

        try
        {
            System.Drawing.Icon icon;

            using (MemoryStream inputStream = new MemoryStream())
            {
                using (MemoryStream outputStream = new MemoryStream())
                {

                    img.Save(inputStream, System.Drawing.Imaging.ImageFormat.Png);

                    using (BinaryWriter iconWriter = new BinaryWriter(outputStream))
                    {
                        // The header is the 6-byte icon directory (reserved, type, count) followed
                        // by one 16-byte directory entry, so the PNG data starts at byte 22, which
                        // is the offset written below.
                        iconWriter.Write((short)0); // Reserved
                        iconWriter.Write((short)1); // Type (1 = Ico)
                        iconWriter.Write((short)1); // Count

                        // Width and height are single bytes: a size of 256 wraps to 0 through the
                        // byte cast, and the icon format reads 0 as 256. Sizes above 256 also
                        // wrap, so a size of 300 would be stored as 44.
                        iconWriter.Write((byte)size); // Width, 0 is actually 256 but why?
                        iconWriter.Write((byte)size); // Height, 0 is actually 256 but why?
                        iconWriter.Write((byte)0); // Color Count
                        iconWriter.Write((byte)0); // Reserved
                        iconWriter.Write((short)0); // Planes
                        iconWriter.Write((short)32); // Bits per pixel
                        iconWriter.Write((int)inputStream.Length); // Image data length
                        iconWriter.Write(22); // Offset
                        iconWriter.Write(inputStream.ToArray());
                        iconWriter.Flush();
                        // Rewinds the stream so the Icon constructor reads the header from the
                        // start.
                        iconWriter.Seek(0, SeekOrigin.Begin);

                        icon = new System.Drawing.Icon(outputStream);
                    }
                }
            }

            using (FileStream fileStream = new FileStream(file, FileMode.Create, FileAccess.Write))
            {
                icon.Save(fileStream);
            }

        }
        catch (Exception ex)
        {
            LogWriter.LogWrite(
                                    LogType.Error,
                                    "Create icon file: " + ex.ToString()
                                );
        }
    }

    /// <summary>
    /// Encodes the image as base64 in its own format when ImageFormatGuidToString recognises it,
    /// otherwise as PNG. In-memory bitmaps report MemoryBmp, which is not in that list, so they are
    /// saved as PNG. Returns null on failure.
    /// </summary>
    private static string ImageToString(Image img)
    {
        MemoryStream ms = new MemoryStream();

        try
        {
            if (ImageFormatGuidToString(img.RawFormat) == null)
            {

                img.Save(ms, System.Drawing.Imaging.ImageFormat.Png);

            }
            else
            {
                img.Save(ms, img.RawFormat);
            }
            byte[] imageBytes = new byte[ms.Length];
            ms.Position = 0;
            ms.Read(imageBytes, 0, (int)ms.Length);

            return Convert.ToBase64String(imageBytes);
        }
        catch (Exception ex)
        {
            LogWriter.LogWrite(
                LogType.Error,
                "Convert Image to base64 string: " + ex.ToString()
            );
            return null;
        }
        finally
        {
            ms.Close();
        }
    }

    /// <summary>
    /// Same encoding as ImageToString, shortened for log lines: the result of Truncate for 20
    /// characters, then "...", then the last 20 characters of the base64 text.
    /// </summary>
    private static string ImageToString_Short(Image img)
    {
        MemoryStream ms = new MemoryStream();

        try
        {
            if (ImageFormatGuidToString(img.RawFormat) == null)
            {
                img.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
            }
            else
            {
                img.Save(ms, img.RawFormat);

            }
            byte[] imageBytes = new byte[ms.Length];
            ms.Position = 0;
            ms.Read(imageBytes, 0, (int)ms.Length);

            string base64 = Convert.ToBase64String(imageBytes);
            // A base64 string shorter than 20 characters makes Substring throw, so the method
            // returns null through the catch.
            return UtilityBase.Truncate(base64, 20) + "..." + base64.Substring(base64.Length - 20, 20);
        }
        catch (Exception ex)
        {
            LogWriter.LogWrite(
                LogType.Error,
                "Convert Image to base64 string: " + ex.ToString()
            );
            return null;
        }
        finally
        {
            ms.Close();
        }
    }

    // Extracts an icon from a file
    public static Icon Extract(string file, int number, bool largeIcon)
    {
        // Asks ExtractIconEx for one large and one small icon handle at position number in the
        // file and wraps the chosen handle. If FromHandle throws, null is returned.
        IntPtr large;
        IntPtr small;

        ExtractIconEx(file, number, out large, out small, 1);
        try
        {
            return Icon.FromHandle(largeIcon ? large : small);
        }
        catch
        {
            return null;
        }
    }


    /// <summary>
    /// Logs every image key, then each image's index, Tag and shortened base64.
    /// </summary>
    private static void printImageList(ImageList il)
    {
        foreach (string imagename in il.Images.Keys)
        {
            LogWriter.LogWrite("Imagelist " + imagename);
        }
        for (int i = 0; i < il.Images.Count; i++)
        {
            LogWriter.LogWrite("Imagelist " + i + " " + il.Images[i].Tag + " " + ImageToString_Short(il.Images[i]));
        }
    }

    /// <summary>
    /// Logs the text of every node except the root, in EnumerateAllTreeNodes order.
    /// </summary>
    private void printMenuList()
    {



        List<TreeNode> AllNodes = EnumerateAllTreeNodes<TreeNode>(treeViewMenu);
        AllNodes.Remove(docNode); //remove root
        foreach (var node in AllNodes)
        {
            LogWriter.LogWrite("MenuList: " + node.Text);
        }

    }

    /// <summary>
    /// Maps a raw format to a short extension by comparing Guids; unknown formats, including
    /// MemoryBmp, return null, which callers take as a cue to save as PNG.
    /// </summary>
    private static string ImageFormatGuidToString(ImageFormat _format)
    {
        // Bitmap = MemoryBmp
        if (_format.Guid == ImageFormat.Bmp.Guid)
        {
            return "bmp";
        }
        // Gif
        else if (_format.Guid == ImageFormat.Gif.Guid)
        {
            return "gif";
        }
        // JPEG
        else if (_format.Guid == ImageFormat.Jpeg.Guid)
        {
            return "jpg";
        }
        // PNG
        else if (_format.Guid == ImageFormat.Png.Guid)
        {
            return "png";
        }
        // Icon = Windows Icon
        else if (_format.Guid == ImageFormat.Icon.Guid)
        {
            return "ico";
        }
        // EMF = Enhanced Metafile
        else if (_format.Guid == ImageFormat.Emf.Guid)
        {
            return "emf";
        }
        // Exif
        else if (_format.Guid == ImageFormat.Exif.Guid)
        {
            return "exif";
        }
        // TIFF = Tagged Image File Format
        else if (_format.Guid == ImageFormat.Tiff.Guid)
        {
            return "tiff";
        }
        // WMF = Windows Metafile
        else if (_format.Guid == ImageFormat.Wmf.Guid)
        {
            return "wmf";
        }
        else
        {
            return null;
        }
    }


    /// <summary>
    /// Creates an application node, defaulting its menu path to the selected node's text or the
    /// root's. Its appID comes from getNewAppID and its image is stored under imageList key
    /// APP_&lt;appID&gt;.
    /// </summary>
    private void buttonMenuNewApp_Click(object sender, EventArgs e)
    {

        try
        {
            string selectedNode = docNode.Text;
            if (treeViewMenu.SelectedNode != null)
            {
                selectedNode = treeViewMenu.SelectedNode.Text;
            }
            LogWriter.LogWrite("New application. " + selectedNode);


            defaultIcon = StringToImage(iconDefault);
            // The default icon is added under APP_DEFAULT on every call; ImageList allows
            // duplicate keys, and IndexOfKey returns the first match.
            imageList.Images.Add("APP_DEFAULT", defaultIcon);
            int a = imageList.Images.IndexOfKey("APP_DEFAULT");
            AppModel HiddenApp = new AppModel(true, selectedNode, getNewAppID(), "", true, false, false, "", "", "", "", defaultIcon, GetCurrentDomainCONSOLE() + "\\Domain Users", false);
            AppModel EditApp = new AppModel(); //dummy

            ArrayList arrayNames = new ArrayList();
            arrayNames.Add("Start Menu");
            List<TreeNode> AllNodes = EnumerateAllTreeNodes<TreeNode>(treeViewMenu);
            foreach (var node in AllNodes)
            {
                if (node.Parent != null)
                {
                    if (!((AppModel)node.Tag).isApp)
                    {

                        arrayNames.Add(node.Text);
                    }
                }


            }
            LogWriter.LogWrite("Edit application. Menulist count: " + arrayNames.Count);

            using (FormApp formApp = new FormApp(HiddenApp, arrayNames, adArrayList, LogWriter, wl, util, currentCfg.theme))
            {
                DialogResult dr = formApp.ShowDialog();
                if (dr == DialogResult.OK)
                {
                    EditApp = formApp.ReturnName;

                    // Both ImageIndex and SelectedImageIndex point at the newly added key, so the
                    // icon does not change when the node is selected.
                    imageList.Images.Add("APP_" + EditApp.appID.ToString(), EditApp.Img);
                    TreeNode newChild = new TreeNode();
                    newChild.Tag = EditApp;
                    newChild.Text = EditApp.Name;
                    newChild.ImageIndex = imageList.Images.IndexOfKey("APP_" + EditApp.appID.ToString());
                    newChild.SelectedImageIndex = imageList.Images.IndexOfKey("APP_" + EditApp.appID.ToString());

                    LogWriter.LogWrite("AppAfter.menuPath: " + EditApp.menuPath);
                    // Logs each existing top-level child as a warning, whether or not its name
                    // matches the new entry.
                    foreach (TreeNode Child in docNode.Nodes)
                    {
                        LogWriter.LogWrite(LogType.Warning, "Node already exists with Name: '" + Child.Name + "' and Text: '" + Child.Text + "'");
                    }

                    try
                    {
                        // Placement reads HiddenApp.menuPath, the model handed to the dialog, not
                        // the returned EditApp. Only direct children of docNode are searched by
                        // Name; when none matches, the entry goes under the root.
                        if (HiddenApp.menuPath == "Start Menu" || HiddenApp.menuPath == "")
                        {
                            docNode.Nodes.Add(newChild);
                        }
                        else
                        {
                            TreeNode foundNode = docNode.Nodes[HiddenApp.menuPath.Trim()];

                            if (foundNode != null)
                            {
                                foundNode.Nodes.Add(newChild);
                            }
                            else
                            {
                                LogWriter.LogWrite(LogType.Error, "ERROR: Node '" + selectedNode + "' not found among the children of " + docNode.Text + ". Adding it to the root.");
                                docNode.Nodes.Add(newChild);
                            }



                        }
                    }
                    catch (Exception ex)
                    {
                        LogWriter.LogWrite(LogType.Error, "Setting application menu. ERROR: " + ex.Message);
                    }
                    LogWriter.LogWrite("Edit application. Image: " + ImageToString_Short(EditApp.Img));
                    LogWriter.LogWrite("Edit application. Return app: " + EditApp.Name + " ID: " + EditApp.appID);


                }
                // Runs after the dialog closes, whether it returned OK or not.
                setModifiedConsole();
            }
        }
        catch (Exception ex)
        {
            LogWriter.LogWrite(LogType.Error, "Edit application. ERROR: " + ex.Message);
        }
    }

    /// <summary>
    /// Same folder creation as addFolderLabel_Click, but it refreshes and expands the whole tree
    /// afterwards and does not call setModifiedConsole.
    /// </summary>
    private void buttonMenuNewFolder_Click(object sender, EventArgs e)
    {
        string newFolder = "No name";
        using (FormTextBox form = new FormTextBox("", "Create new folder", LogWriter, wl, currentCfg.theme))
        {

            DialogResult resultFolder = form.ShowDialog();
            if (resultFolder == DialogResult.OK)
            {
                newFolder = form.ReturnName;
                LogWriter.LogWrite("AddFolder: added folder name: " + newFolder);
                TreeNode newChild = new TreeNode(newFolder);
                AppModel newApp = new AppModel(newFolder);
                newApp.isApp = false;
                newChild.ImageIndex = 0;
                newChild.Name = newFolder;
                newChild.Tag = newApp;
                docNode.Nodes.Add(newChild);

            }
        }
        treeViewMenu.Refresh();
        treeViewMenu.ExpandAll();
    }

    /// <summary>
    /// Edits the selected node: nothing happens when nothing is selected or the root is selected.
    /// An app opens editApplication, and a folder is renamed as by renameFolderLabel_Click.
    /// </summary>
    private void buttonMenuEdit_Click(object sender, EventArgs e)
    {
        TreeNode LeftMenuSelectedNode = null;
        if (treeViewMenu.SelectedNode != null)
        {
            LeftMenuSelectedNode = treeViewMenu.SelectedNode;
        }
        else
        {
            return;
        }
        if (LeftMenuSelectedNode == docNode) return;
        if (((AppModel)LeftMenuSelectedNode.Tag).isApp)
        {
            editApplication(LeftMenuSelectedNode);
            setModifiedConsole();
        }
        else
        {
            string txt = "";
            if (LeftMenuSelectedNode.Text != null) txt = LeftMenuSelectedNode.Text;
            LogWriter.LogWrite("RenameLabel: current text " + txt);
            using (FormTextBox form = new FormTextBox(txt, "Rename", LogWriter, wl, currentCfg.theme))
            {
                DialogResult dr = form.ShowDialog();
                if (dr == DialogResult.OK)
                {
                    string newName = form.ReturnName;
                    LeftMenuSelectedNode.Text = newName;
                    LeftMenuSelectedNode.Name = newName;
                    ((AppModel)LeftMenuSelectedNode.Tag).Name = newName;
                    foreach (TreeNode child in LeftMenuSelectedNode.Nodes) ((AppModel)child.Tag).menuPath = newName;
                    setModifiedConsole();
                }
            }

        }
    }
}
