/*
 * Implements the console form's handlers for the script and filetype grids, the start-menu tree
 * editor, and static helpers that parse configuration values and convert images and icons. Each
 * grid keeps a count of checked row checkboxes alongside a header checkbox placed over the first
 * column header, so that the header shows checked only when every row is checked. The tree
 * handlers locate a node, open a dialog to add, rename, edit, move or delete a folder or
 * application, and then flag the console as modified. Nodes carry an AppModel in their Tag, and
 * its isApp flag decides whether a node is treated as an application or a folder. Most image
 * helpers move between Image objects, base64 strings and ICO data, and log failures rather than
 * letting them propagate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.DirectoryServices.AccountManagement;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Windows.Forms;
using System.Xml.Linq;

public partial class FormConsole : Form
{
    #region Script

    /// <summary>
    /// Keeps ScriptTotalCheckedCheckBoxes within 0..ScriptTotalCheckBoxes after one row checkbox
    /// toggles, then syncs the header checkbox. For example, with 3 rows and 2 checked, checking
    /// the third row raises the count to 3 and checks the header.
    /// </summary>
    private void ScriptRowCheckBoxClick(DataGridViewCheckBoxCell RCheckBox)
    {
        if (RCheckBox != null)
        {
            // A checked value only increments while the count is below the total; every other case
            // decrements, provided the count is still above zero.
            if ((bool)RCheckBox.Value == true && ScriptTotalCheckedCheckBoxes < ScriptTotalCheckBoxes)
                ScriptTotalCheckedCheckBoxes++;
            else if (ScriptTotalCheckedCheckBoxes > 0)
                ScriptTotalCheckedCheckBoxes--;

            // The header is unchecked as soon as any row is unchecked, and checked only when the
            // count equals the total.
            if (ScriptTotalCheckedCheckBoxes < ScriptTotalCheckBoxes)
                ScriptHeaderCheckBox.Checked = false;
            else if (ScriptTotalCheckedCheckBoxes == ScriptTotalCheckBoxes)
                ScriptHeaderCheckBox.Checked = true;
        }
    }
    private void buttonScriptRefresh_Click(object sender, EventArgs e)
    {
        // Reloads the script file, so any unsaved edits shown in the grid are replaced by what the
        // file holds.
        loadScriptFile();
    }

    private void buttonScriptSave_Click(object sender, EventArgs e)
    {
        ExecuteSaveAll(labelStatusScript);
    }

    #endregion

    #region Filetype
    /// <summary>
    /// Opens the group picker when the button column of a data row is clicked, and writes the
    /// chosen name into that row's group cell.
    /// </summary>
    private void dataGridViewFiletype_CellClick(object sender, DataGridViewCellEventArgs e)
    {
        // Check for click on header
        if (e.RowIndex < 0)
            return;

        // The column is found by name, so clicks in any other column, including the checkbox
        // column, do nothing here.
        if (e.ColumnIndex == dataGridViewFiletype.Columns["ColumnFiletypeBtn"].Index)
        {
            try
            {
                // The domain context is created before the dialog opens; outside a domain its
                // constructor throws, and control passes to the catch below, which shows the
                // warning.
                using (PrincipalContext domain = new PrincipalContext(ContextType.Domain))

                using (AdSearchForm formCollect = new AdSearchForm(adArrayList, LogWriter, wl, currentCfg.theme))
                {
                    DialogResult result = formCollect.ShowDialog();
                    {
                        if (result == DialogResult.OK)
                        {
                            // A null ReturnName leaves the existing group value untouched even
                            // when the dialog returns OK.
                            if (formCollect.ReturnName != null)
                                dataGridViewFiletype.Rows[e.RowIndex].Cells["ColumnFiletypeGroup"].Value = formCollect.ReturnName;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.LogWrite(LogType.Error, "Filetype group select: " + ex.ToString());
                // DefaultDesktopOnly shows the box on the default desktop, and BringToFront then
                // raises this form again once the box is closed.
                MessageBox.Show("You are not in Active Directory domain context", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                this.BringToFront();
            }
        }
    }
    /// <summary>
    /// Resets the filetype counters to the current row count with none checked; call it after the
    /// grid rows are loaded so that the header checkbox logic compares against the right total.
    /// </summary>
    private void FiletypeBindGridView()
    {
        FiletypeTotalCheckBoxes = dataGridViewFiletype.RowCount;
        FiletypeTotalCheckedCheckBoxes = 0;
    }
    private void dataGridViewFiletype_CellContentClick(object sender, DataGridViewCellEventArgs e)
    {

    }
    private void FiletypeSelectAll_CellValueChanged(object sender, DataGridViewCellEventArgs e)
    {
    }
    /// <summary>
    /// Committing at once makes a checkbox toggle count as a value change immediately, instead of
    /// only when the cell loses focus.
    /// </summary>
    private void FiletypeSelectAll_CurrentCellDirtyStateChanged(object sender, EventArgs e)
    {
        if (dataGridViewFiletype.CurrentCell is DataGridViewCheckBoxCell)
            dataGridViewFiletype.CommitEdit(DataGridViewDataErrorContexts.Commit);
    }
    private void FiletypeHeaderCheckBox_MouseClick(object sender, MouseEventArgs e)
    {
        FiletypeHeaderCheckBoxClick((CheckBox)sender);
    }
    private void FiletypeHeaderCheckBox_KeyUp(object sender, KeyEventArgs e)
    {
        if (e.KeyCode == Keys.Space)
            FiletypeHeaderCheckBoxClick((CheckBox)sender);
    }
    /// <summary>
    /// Row -1 and column 0 is the header cell of the first column; repositioning on each paint
    /// keeps the header checkbox aligned after scrolling or resizing.
    /// </summary>
    private void FiletypeSelectAll_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
    {
        if (e.RowIndex == -1 && e.ColumnIndex == 0)
            FiletypeResetHeaderCheckBoxLocation(e.ColumnIndex, e.RowIndex);
    }
    private void FiletypeAddHeaderCheckBox()
    {
        // The checkbox is a child control of the grid, so its Location is measured in grid
        // coordinates, the same ones GetCellDisplayRectangle returns.
        FiletypeHeaderCheckBox = new CheckBox();
        FiletypeHeaderCheckBox.Size = new Size(15, 15);
        dataGridViewFiletype.Controls.Add(FiletypeHeaderCheckBox);
    }
    private void FiletypeResetHeaderCheckBoxLocation(int ColumnIndex, int RowIndex)
    {
        //Get the column header cell bounds
        Rectangle rect = this.dataGridViewFiletype.GetCellDisplayRectangle(ColumnIndex, RowIndex, true);

        Point currentCell;
        currentCell = new Point();
        // Centres the 15-pixel box in the header cell, plus one pixel. For example, a cell at X=0
        // with width 50 gives 0 + (50-15)/2 + 1 = 0 + 17 + 1 = 18 with integer division.
        currentCell.X = rect.Location.X + (rect.Width - FiletypeHeaderCheckBox.Width) / 2 + 1;
        currentCell.Y = rect.Location.Y + (rect.Height - FiletypeHeaderCheckBox.Height) / 2 + 1;
        FiletypeHeaderCheckBox.Location = currentCell;

    }
    /// <summary>
    /// Applies the header checkbox state to every row's select cell and sets the checked counter to
    /// match.
    /// </summary>
    private void FiletypeHeaderCheckBoxClick(CheckBox HCheckBox)
    {
        // The flag is raised only while the rows are being set in bulk, and cleared before the
        // method returns.
        FiletypeIsHeaderCheckBoxClicked = true;

        foreach (DataGridViewRow Row in dataGridViewFiletype.Rows)
            ((DataGridViewCheckBoxCell)Row.Cells["ColumnFiletypeSelect"]).Value = HCheckBox.Checked;

        // RefreshEdit makes a cell that is currently being edited show the new value rather than
        // its pending edit.
        dataGridViewFiletype.RefreshEdit();
        // Setting the counter directly avoids counting row by row: it becomes the full total or 0.
        FiletypeTotalCheckedCheckBoxes = HCheckBox.Checked ? FiletypeTotalCheckBoxes : 0;

        FiletypeIsHeaderCheckBoxClicked = false;
    }
    /// <summary>
    /// Mirrors ScriptRowCheckBoxClick for the filetype grid and its own counter and header
    /// checkbox.
    /// </summary>
    private void FiletypeRowCheckBoxClick(DataGridViewCheckBoxCell RCheckBox)
    {
        if (RCheckBox != null)
        {
            //Modifiy Counter;            
            if ((bool)RCheckBox.Value == true && FiletypeTotalCheckedCheckBoxes < FiletypeTotalCheckBoxes)
                FiletypeTotalCheckedCheckBoxes++;
            else if (FiletypeTotalCheckedCheckBoxes > 0)
                FiletypeTotalCheckedCheckBoxes--;

            //Change state of the header CheckBox.
            if (FiletypeTotalCheckedCheckBoxes < FiletypeTotalCheckBoxes)
                FiletypeHeaderCheckBox.Checked = false;
            else if (FiletypeTotalCheckedCheckBoxes == FiletypeTotalCheckBoxes)
                FiletypeHeaderCheckBox.Checked = true;
        }
    }
    private void buttonFiletypeAdd_Click(object sender, EventArgs e)
    {
        // Adds a row of nine cells with the select cell unchecked, and with the group cell
        // defaulting to the current domain followed by "\Domain Users".
        dataGridViewFiletype.Rows.Add(new object[] { false, "", "", false, "", "", "", GetCurrentDomainCONSOLE() + "\\Domain Users", false });
    }
    private void buttonFiletypeSave_Click(object sender, EventArgs e)
    {
        ExecuteSaveAll(labelStatusFiletype);
    }
    /// <summary>
    /// Removes every row whose select cell is checked, and repeats whole passes until a scan finds
    /// none left selected.
    /// </summary>
    private void buttonFiletypeRemove_Click(object sender, EventArgs e)
    {
        try
        {
            bool passed = false;
            // Each pass starts by assuming it is done; a removal, or a selected row that is still
            // present, forces another pass.
            while (passed == false)
            {
                //if nothin found exit from loops
                passed = true;
                foreach (DataGridViewRow Row in dataGridViewFiletype.Rows)
                {
                    if ((bool)((DataGridViewCheckBoxCell)Row.Cells["ColumnFiletypeSelect"]).Value)
                    {
                        dataGridViewFiletype.Rows.Remove(Row);
                        passed = false;
                    }
                }
                // This second scan catches selected rows that the first loop left behind after
                // removals shifted the rows during enumeration.
                foreach (DataGridViewRow Row in dataGridViewFiletype.Rows)
                {
                    if ((bool)((DataGridViewCheckBoxCell)Row.Cells["ColumnFiletypeSelect"]).Value)
                        passed = false;
                }
            }
        }
        catch (Exception exc)
        {
            // Only the exception message is logged, and rows removed before the failure stay
            // removed.
            string task = exc.Message;
            LogWriter.LogWrite(LogType.Error, " Remove row error: " + task);
        }
    }
    #endregion
    #region TreeView

    /// <summary>
    /// Disables the whole control subtree depth first, so children are disabled before their
    /// parent.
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
    /// Re-enables the subtree in the same depth-first order, and ignores a null control.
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
    /// Lazily yields the nodes in preorder, each node followed by all of its descendants before its
    /// next sibling.
    /// </summary>
    IEnumerable<TreeNode> Collect(TreeNodeCollection nodes)
    {
        foreach (TreeNode node in nodes)
        {
            yield return node;
            foreach (TreeNode child in Collect(node.Nodes))
                yield return child;
        }
    }

    private void treeViewMenu_AfterSelect(object sender, TreeViewEventArgs e)
    {

    }

    /// <summary>
    /// Returns every node below parentNode, or every node in the tree when no parent is given. Each
    /// level is listed in full before its descendants, so for A with children B and C, and D under
    /// B, the result is A, B, C, D.
    /// </summary>
    private List<T> EnumerateAllTreeNodes<T>(TreeView tree, T parentNode = null) where T : TreeNode
    {
        if (parentNode != null && parentNode.Nodes.Count == 0)
            return new List<T>();

        TreeNodeCollection tnc = parentNode == null ? tree.Nodes : parentNode.Nodes;
        // Cast<T> throws if a node in the collection is not a T.
        List<T> tmp = tnc.Cast<T>().ToList();

        List<T> result = new List<T>(1024);

        result.AddRange(tmp);
        // The recursion adds each child's subtree after the whole sibling list; 1024 is only the
        // starting capacity, not a limit.
        tmp.ForEach(n => result.AddRange(EnumerateAllTreeNodes(tree, n)));

        return result;
    }

    #region TreeViewNodeMenu

    /// <summary>
    /// Finds the control a context menu was opened on, whether the sender is the menu itself or a
    /// menu item nested at any depth.
    /// </summary>
    private object GetSourceControl(object Sender)
    {
        //look for the starting Control of this context menu if possible…
        if (Sender is ContextMenuStrip)
            return ((ContextMenuStrip)Sender).SourceControl;

        //…otherwise it must be a ToolStripMenuItem:
        ToolStripItem item = Sender as ToolStripItem;
        // Climbs OwnerItem links up to the top-level item, whose Owner is the menu strip.
        for (; item.OwnerItem != null; item = item.OwnerItem) ;

        // Returns null when the top item is not owned by a ContextMenuStrip.
        ContextMenuStrip contextMenu = item.Owner as ContextMenuStrip;
        if (contextMenu != null)
            return contextMenu.SourceControl;
        else
            return null;
    }

    //editAppLabel_Click
    private void editAppLabel_Click(object sender, EventArgs e)
    {
        // get node on click position
        var hitTestInfo = this.treeViewMenu.HitTest(treeViewMenu.PointToClient(new Point(docMenuApplication.Left, docMenuApplication.Top)));        
        // The hit test uses the screen position of the context menu's top-left corner, converted
        // to tree coordinates, so it finds the node the menu was opened over.
        TreeNode tn = hitTestInfo.Node;
        LogWriter.LogWrite("EditClick: Node name: " + tn.Name);
        // Only nodes whose AppModel is marked as an application are edited, and only they mark the
        // console as modified.
        if (((AppModel)tn.Tag).isApp == true)
        {
            LogWriter.LogWrite("EditClick:  Name: '" + tn.Name + "' isApp: '" + ((AppModel)tn.Tag).isApp.ToString() + "' index: " + tn.Index);
            editApplication(tn);
            setModifiedConsole();
        }
        
    }

    //renameFolderLabel_Click
    private void renameFolderLabel_Click(object sender, EventArgs e)
    {
        ToolStripItem NG = sender as ToolStripItem;
        // get node on click position
        var hitTestInfo = this.treeViewMenu.HitTest(treeViewMenu.PointToClient(new Point(docMenuFolder.Left, docMenuFolder.Top)));
        // Same hit test as above, but positioned by the folder menu.
        TreeNode tn = hitTestInfo.Node;
        string fname = "";
        if (tn.Text != null)
            fname = tn.Text;

        LogWriter.LogWrite("RenameLabel: current text " + fname);
        using (FormTextBox formCollect = new FormTextBox(fname, "Rename", LogWriter, wl, currentCfg.theme))
        {
            DialogResult result = formCollect.ShowDialog();
            {
                if (result == DialogResult.OK)
                {
                    string NodeText = formCollect.ReturnName;
                    // Text, Name and the AppModel name are kept equal, because moveAppTo matches
                    // destination folders by Name.
                    tn.Text = NodeText;
                    tn.Name = NodeText;
                    ((AppModel)tn.Tag).Name = NodeText;
                    // Children record their folder by name in menuPath, so each direct child is
                    // relinked to the new name.
                    foreach (TreeNode treeNode in tn.Nodes)
                    {
                        ((AppModel)treeNode.Tag).menuPath = NodeText;    // rename FolderMenu
                    }
                    setModifiedConsole();
                }
            }
        }
    }

    //deleteAppLabel_Click
    private void deleteAppLabel_Click(object sender, EventArgs e)
    {
        // get node on click position
        var hitTestInfo = this.treeViewMenu.HitTest(treeViewMenu.PointToClient(new Point(docMenuApplication.Left, docMenuApplication.Top)));        
        TreeNode tn = hitTestInfo.Node;
        
        // Tag is concatenated into the log line, so what it shows is the AppModel's string form.
        LogWriter.LogWrite("DeleteApp: name: " + tn.Text + " tag: " + tn.Tag + " level: " + tn.Level.ToString());
        try
        {
            DialogResult MsgBoxResult = DialogResult.None;
            MsgBoxResult = MsgBox.Show("Confirm delete '" + tn.Text + "' ?", "Warning", MsgBox.Buttons.OKCancel, MsgBox.Icon.Question);
            if (MsgBoxResult == System.Windows.Forms.DialogResult.OK)
            {
                try 
                {
                    // Removing the node also removes any subtree below it.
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
        // The console is flagged as modified whether the user confirmed, cancelled or hit an
        // error.
        setModifiedConsole();

    }

    //deleteFolderLabel_Click
    private void deleteFolderLabel_Click(object sender, EventArgs e)
    {
        // get node on click position
        var hitTestInfo = this.treeViewMenu.HitTest(treeViewMenu.PointToClient(new Point(docMenuFolder.Left, docMenuFolder.Top)));
        TreeNode tn = hitTestInfo.Node;
        
        List<MenuElement> appElements = new List<MenuElement>();
        // The folder deleted here is the hit-tested node above; it must be non-null.
        LogWriter.LogWrite("DeleteFolder: name: " + tn.Text + " tag: " + tn.Tag + " level: " + tn.Level.ToString());
        try
        {
            
            DialogResult MsgBoxResult = DialogResult.None;
            MsgBoxResult = MsgBox.Show("Confirm delete '" + tn.Text + "' ?", "Warning", MsgBox.Buttons.OKCancel, MsgBox.Icon.Question);
            if (MsgBoxResult == System.Windows.Forms.DialogResult.OK)
            {
                DialogResult MsgBoxResult2 = DialogResult.None;
                // A second confirmation is required because removing the folder node takes all of
                // its child nodes with it.
                MsgBoxResult2 = MsgBox.Show("This also delete all contained applications, are you sure?", "Warning", MsgBox.Buttons.OKCancel, MsgBox.Icon.Question);
                if (MsgBoxResult2 == System.Windows.Forms.DialogResult.OK)
                {
                    LogWriter.LogWrite("DeleteFolder: deleting folder " + tn.Text);
                    tn.Remove();
                }
            }
        }
        catch (Exception ex)
        {
            LogWriter.LogWrite(LogType.Error, "DeleteFolder: " + ex.ToString());
        }
        // As with application delete, this flag is raised even when nothing was removed.
        setModifiedConsole();

    }

    //addFolderLabel_Click
    private void addFolderLabel_Click(object sender, EventArgs e)
    {
        // get node on click position
        var hitTestInfo = this.treeViewMenu.HitTest(treeViewMenu.PointToClient(new Point(docMenuApplication.Left, docMenuApplication.Top)));        
        TreeNode tn = hitTestInfo.Node;


        // "No name" is only logged if the dialog returns OK; otherwise nothing is added.
        string NodeText = "No name";
        using (FormTextBox formCollect = new FormTextBox("", "New folder", LogWriter, wl, currentCfg.theme))
        {
            DialogResult result = formCollect.ShowDialog();
            {
                if (result == DialogResult.OK)
                {
                    NodeText = formCollect.ReturnName;
                    LogWriter.LogWrite("AddFolder: added folder name: " + NodeText);
                    TreeNode moduleNode = new TreeNode(NodeText);
                    AppModel appdefault = new AppModel(NodeText);
                    appdefault.isApp = false;

                    moduleNode.ImageIndex = 0;
                    moduleNode.Name = NodeText;
                    moduleNode.Tag = appdefault;
                    // New folders are always added directly under docNode, whatever node the menu
                    // was opened over.
                    docNode.Nodes.Add(moduleNode);
                }
            }
        }

        // Logs the current menu list after the dialog closes, whether or not a folder was added.
        printMenuList();
    }
    /// <summary>
    /// Right click assigns the context menu that fits the node before it opens: none for the root,
    /// the application menu for apps, and the folder menu for folders.
    /// </summary>
    private void treeViewMenu_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
    {
        // Check that the mouse button is the right one
        if (e.Button == MouseButtons.Right)
        {
            // Check if this is the root node
            if (e.Node.Parent == null)
            {
                LogWriter.LogWrite("NodeMouseClick: root");
                e.Node.ContextMenuStrip = null;
            }
            else
            {
                // Every non-root node is expected to carry an AppModel tag here, because the cast
                // runs before the app/folder choice.
                LogWriter.LogWrite("NodeMouseClick: Name: '" + e.Node.Name + "' isApp: '" + ((AppModel)e.Node.Tag).isApp.ToString() + "' index: " + e.Node.Index);
                if (((AppModel)e.Node.Tag).isApp == true)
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
        // Left click makes the clicked node the selected one, so later handlers that read
        // SelectedNode act on it.
        if (e.Button == MouseButtons.Left)
        {
            // Select node we click
            treeViewMenu.SelectedNode = e.Node;
            LogWriter.LogWrite("Selected:  " + treeViewMenu.SelectedNode.FullPath);
        }
    }

    private void treeViewMenu_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
    {
        LogWriter.LogWrite("Doubleclick");
        if (e.Button == MouseButtons.Left)
        {
            // Select node we click
            treeViewMenu.SelectedNode = e.Node;
            LogWriter.LogWrite("Doubleclick: Node path: " + e.Node.FullPath);
            // Double-clicking an application opens its editor; double-clicking a folder opens the
            // rename dialog with the folder's current text.
            if (((AppModel)treeViewMenu.SelectedNode.Tag).isApp == true)
                editApplication(treeViewMenu.SelectedNode);
            else
            {
                LogWriter.LogWrite("Doubleclick: folder");
                string fname = "";
                if (treeViewMenu.SelectedNode.Text != null)
                    fname = treeViewMenu.SelectedNode.Text;

                using (FormTextBox formCollect = new FormTextBox(fname, "Rename", LogWriter, wl, currentCfg.theme))
                {
                    DialogResult result = formCollect.ShowDialog();
                    {
                        if (result == DialogResult.OK)
                        {
                            string NodeText = formCollect.ReturnName;

                            treeViewMenu.SelectedNode.Text = NodeText;
                            treeViewMenu.SelectedNode.Name = NodeText;
                            ((AppModel)treeViewMenu.SelectedNode.Tag).Name = NodeText;
                        }
                        else
                        {
                            // Cancel was pressed, we dont have to do anything.
                            return;
                        }
                        // Reached only after OK, because the cancel branch returns first; direct
                        // children then get the new folder name as their menuPath.
                        foreach (TreeNode treeNode in treeViewMenu.SelectedNode.Nodes)
                        {
                            ((AppModel)treeNode.Tag).menuPath = formCollect.ReturnName;    // rename FolderMenu
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns one more than the highest appID among application nodes, or 0 when there are none.
    /// For IDs 3, 7, 5: 3 gives 4, 7 gives 8, and 5 is below 8, so the result is 8.
    /// </summary>
    private int getNewAppID()
    {
        try
        {
            int newID = 0;
            List<TreeNode> visitedNodes = EnumerateAllTreeNodes(treeViewMenu);
            foreach (var visitedNode in visitedNodes)
            {
                try
                {
                    // A node whose tag is not an AppModel throws here; it is logged and skipped,
                    // and the scan continues.
                    if (((AppModel)visitedNode.Tag).isApp == true)
                    {
                        if (((AppModel)visitedNode.Tag).appID >= newID)
                        {
                            newID = ((AppModel)visitedNode.Tag).appID;
                            newID++;
                        }
                    }
                }
                catch (Exception ed)
                {
                    LogWriter.LogWrite(LogType.Error, "GetNewAppID: list menuelements: " + ed.ToString());
                }
            }
            return newID;
        }
        catch (Exception e)
        {
            LogWriter.LogWrite(LogType.Error, "GetNewAppID: " + e.ToString());
            // 99999 is returned only if enumerating the tree itself fails.
            return 99999;
        }
    }

    /// <summary>
    /// Opens the application dialog for a node, then applies the returned model: its icon, text,
    /// tag and, when the folder changed, its position in the tree.
    /// </summary>
    private void editApplication(TreeNode tn)
    {
        AppModel formData = new AppModel();
        AppModel myApp = (AppModel)tn.Tag;
        // The folder is captured before the dialog opens, so the move check compares against the
        // value the node had on entry.
        string aOrig = myApp.menuPath;
        
        if(myApp.Name.Length == 0)
            LogWriter.LogWrite("Edit application. New application");
        else
            LogWriter.LogWrite("Edit application. name: " + myApp.Name + " in: '" + myApp.menuPath + "' id: " + myApp.appID);

        ArrayList MenuList = new ArrayList();
        // The folder list offered to the dialog is "Start Menu" followed by the Text of every
        // non-root folder node, in enumeration order.
        MenuList.Add("Start Menu");         // root element
        List<TreeNode> visitedNodes = EnumerateAllTreeNodes(treeViewMenu);
        foreach (var visitedNode in visitedNodes)
        {
            if (visitedNode.Parent != null)
            {
                if (((AppModel)visitedNode.Tag).isApp == false)
                {
                    MenuList.Add(visitedNode.Text);
                }
            }
        }

        
        LogWriter.LogWrite("Edit application. Menulist count: " + MenuList.Count.ToString());
        using (FormApp formCollect = new FormApp((AppModel)tn.Tag, MenuList, adArrayList, LogWriter, wl, util, currentCfg.theme))
        {
            DialogResult result = formCollect.ShowDialog();
            {
                if (result == DialogResult.OK)
                {
                    // The node's ImageIndex selects which imageList slot receives the new icon, so
                    // any other node using the same index shows it too.
                    int iconIndex = tn.ImageIndex;
                    LogWriter.LogWrite("ImageIndex ---> " + iconIndex.ToString());
                    formData = formCollect.ReturnName;

                    //change icon
                    Bitmap smallImage = new Bitmap(formData.Img, new Size(16, 16));
                    // The returned image is scaled to 16 by 16 before it replaces the list entry.
                    imageList.Images[iconIndex] = (Image)smallImage;

                    //return value - full menuelement
                    tn.Tag = formData;
                    tn.Text = formData.Name;
                    // moveAppTo only looks at folders that have a parent, so a menuPath matching
                    // no such folder's Name is logged as an error and the node stays put.
                    if (aOrig != formData.menuPath)
                    {
                        LogWriter.LogWrite("Edit application. Moving application " + formData.Name + " from " + aOrig + " to " + formData.menuPath);
                        moveAppTo(tn, formData.menuPath);
                    }
                    
                    // Image
                    LogWriter.LogWrite("Edit application. Image: " + ImageToString_Short(formData.Img));
                    LogWriter.LogWrite("Edit application. Return app: " + formData.Name + " ID: " + formData.appID);
                    // The edit is reported through datagridChanges with labelStatus.
                    datagridChanges(labelStatus);
                }
                else
                {
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Moves an application node under the non-root folder whose Name equals folder; nothing moves
    /// when no such folder exists or when the node has no parent.
    /// </summary>
    private void moveAppTo(TreeNode tn, string folder)
    {
        bool f = false;
        int i = 0;
        TreeNode target = null;

        List<TreeNode> visitedNodes = EnumerateAllTreeNodes(treeViewMenu);
        foreach (var visitedNode in visitedNodes)
        {
            if (visitedNode.Parent != null)
            {
                if (((AppModel)visitedNode.Tag).isApp == false)
                {
                    // When several folders share the same name, the last one in enumeration order
                    // supplies i and the target.
                    if (visitedNode.Name == folder)
                    {
                        f = true;
                        i = visitedNode.Index;
                        target = visitedNode;
                    }
                }
            }
            
        }
        // f is set only when a matching folder was found, and target is non-null only then.
        if (f == true)
        {
            LogWriter.LogWrite("MoveApplicationToFolder: folder exist " + folder + " index: " + i);
            TreeNode thisNodeParent = tn.Parent;
            if (thisNodeParent != null)
            {
                // Detaching the node from its current parent first is required before it can be
                // added to another collection.
                int nodeIndex = thisNodeParent.Nodes.IndexOf(tn);

                // Any application found in its parent, including the first child, is moved.
                if (nodeIndex >= 0)
                {
                    thisNodeParent.Nodes.RemoveAt(nodeIndex);
                    // The application is appended to the children of the matching folder.
                    target.Nodes.Add(tn);
                }
            }
        }
        else
            LogWriter.LogWrite(LogType.Error, "MoveApplicationToFolder: destination folder not exist: " + folder);
    }

    /// <summary>
    /// Raises the shared tree-changed handler as if the tree itself had changed, so that tree edits
    /// are recorded like other console modifications.
    /// </summary>
    private void setModifiedConsole() /*For changed in treeviewconsole */
    {
        Universal_TreeViewChanged(treeViewMenu, new EventArgs());
    }

    //Save Icon
    public static void SaveIcon(Icon SourceIcon, string IconFilename)
    {
        try
        {
            // FileMode.Create overwrites an existing file; any failure is logged and not rethrown.
            using (System.IO.FileStream FS = new System.IO.FileStream(IconFilename, System.IO.FileMode.Create))
            {
                SourceIcon.Save(FS);
                FS.Close();
            }
        }
        catch (Exception ex)
        {
            LogWriter.LogWrite(LogType.Error, "Create ico file: " + ex.ToString());
        }
    }

    /// <summary>
    /// Swaps a node with its previous or next sibling inside its own collection, or among the
    /// top-level nodes for a root node, and returns early at either end.
    /// </summary>
    public void MoveNode(TreeNode node, bool up)
    {
        if (node.PrevNode == null & up) return;
        if (node.NextNode == null & !up) return;

        // The target index is taken before removal. Moving b down in [a, b, c] gives index 2;
        // after removal the list is [a, c], and inserting at 2 yields [a, c, b].
        int index = up ? node.Index - 1 : node.Index + 1;

        TreeNodeCollection nodes = treeViewMenu.Nodes;

        if (node.Parent != null)
        {
            nodes = node.Parent.Nodes;
        }
        nodes.Remove(node);
        nodes.Insert(index, node);
    }

    #endregion 
    #endregion
    /// <summary>
    /// Parses a configuration flag after lowercasing it: "true", "yes", "t" and "1" give true;
    /// "false", "no", "f" and "0" give false; anything else is logged and gives false.
    /// </summary>
    public static bool ToBoolean(string value)
    {
        switch (value.ToLower())
        {
            case "true":
                return true;
            case "yes":
                return true;
            case "True":
                return true;
            case "TRUE":
                return true;
            case "t":
                return true;
            case "1":
                return true;
            case "0":
                return false;
            case "false":
                return false;
            case "False":
                return false;
            case "FALSE":
                return false;
            case "no":
                return false;
            case "f":
                return false;
            default:
                LogWriter.LogWrite(LogType.Error, "Read from CFG file Error: bool value mismatch for " + value);
                return false;
        }
    }
    /// <summary>
    /// Maps a debug setting to 1 or 2 when the text parses to exactly that value; any other number,
    /// or text that fails to parse as a UInt32 (for example "abc" or "-1"), gives 0.
    /// </summary>
    public static uint ToDebug(string value)
    {
        uint val = 0;
        try
        {
            val = Convert.ToUInt32(value);
            if (val == 1) // console
                return 1;
            else if (val == 2) // file
                return 2;
            else return 0;
        }
        catch (Exception e)
        {
            return 0;
        }
    }

    /// <summary>
    /// Parses the log history length and caps it at 10000, so "25000" becomes 10000; unparsable
    /// text gives 100, while zero or negative numbers pass through unchanged.
    /// </summary>
    public static int ToInt(string value)
    {
        try
        {
            int val = Convert.ToInt32(value);
            if (val > 10000)
            {
                LogWriter.LogWrite(LogType.Error, "Logs history value highly, changed to 10000");
                return 10000;
            }
            else return val;
        }
        catch
        {
            LogWriter.LogWrite(LogType.Error, "Logs history value not valid, changed to 100");
            return 100;
        }
    }

    /// <summary>
    /// Decodes base64 into an image, starting from the image decoded from iconDefault so that a
    /// failure on the given string still returns that default.
    /// </summary>
    public static Image StringToImage(string base64)
    {
        Image img;
        // The default image is decoded first, so this line must succeed for the method to return
        // at all.
        byte[] imageBytes = Convert.FromBase64String(iconDefault);
        using (var ms = new MemoryStream(imageBytes))
        {
            img = Image.FromStream(ms);
        }

        try
        {
            byte[] imageBytes2 = Convert.FromBase64String(base64);
            // The stream stays open for the life of the image, as the image reads from it later.
            var ms2 = new MemoryStream(imageBytes2);
            img = Image.FromStream(ms2);
        }
        catch
        {
            // On failure the default image from above is kept and returned.
            LogWriter.LogWrite(LogType.Error, "Logs history value not valid, changed to 100");
        }
        return img;
    }

    [DllImport("user32.dll", EntryPoint = "DestroyIcon")]
    private static extern bool DestroyExtractedIcon(IntPtr hIcon);

    /// <summary>
    /// Extracts one icon from a file by index, asking for both the large and the small handle and
    /// returning a managed copy of the one requested.
    /// </summary>
    public static Icon Extract(string file, int number, bool largeIcon)
    {
        IntPtr large;
        IntPtr small;
        ExtractIconEx(file, number, out large, out small, 1);
        try
        {
            // Cloning gives the returned Icon its own copy, because both extracted handles are
            // destroyed in the finally block before the caller receives it.
            return (Icon)Icon.FromHandle(largeIcon ? large : small).Clone();
        }
        catch
        {
            return null;
        }
        finally
        {
            // Both handles are released whichever size was returned, and also when cloning fails
            // and null is returned.
            DestroyExtractedIcon(large);
            DestroyExtractedIcon(small);
        }
    }

    /// <summary>
    /// Serializes an image to base64 in its own raw format when that format is recognized, and as
    /// PNG otherwise; it returns null after logging on failure.
    /// </summary>
    private static string ImageToString(Image img)
    {        
        MemoryStream ms = new MemoryStream();
        try
        {
            // A null result means ImageFormatGuidToString does not recognize the format, for
            // example an image built in memory, so it is saved as PNG instead.
            if (ImageFormatGuidToString(img.RawFormat) != null)
                img.Save(ms, img.RawFormat);
            else
                img.Save(ms, System.Drawing.Imaging.ImageFormat.Png);

            byte[] imageBytes = new byte[ms.Length];
            // The stream is rewound before reading, because saving leaves the position at the end
            // of the data.
            ms.Position = 0;
            ms.Read(imageBytes, 0, (int)ms.Length);
            string s = Convert.ToBase64String(imageBytes);
            return s;
        }
        catch (Exception e)
        {
            LogWriter.LogWrite(LogType.Error, "Convert Image to base64 string: " + e.ToString());
            return null;
        }
        finally
        {
            ms.Close();
        }        
    }

    /// <summary>
    /// Produces the same base64 as ImageToString, but abbreviated for logs.
    /// </summary>
    private static string ImageToString_Short(Image img) //doesnt really needed, but ...
    {
        MemoryStream ms = new MemoryStream();
        try
        {
            if (ImageFormatGuidToString(img.RawFormat) != null)
                img.Save(ms, img.RawFormat);
            else
                img.Save(ms, System.Drawing.Imaging.ImageFormat.Png);

            byte[] imageBytes = new byte[ms.Length];
            ms.Position = 0;
            ms.Read(imageBytes, 0, (int)ms.Length);
            string s = Convert.ToBase64String(imageBytes);
            // Keeps the first 20 and last 20 characters with "..." between them, so a
            // 100-character string logs as 43 characters; a string shorter than 20 makes Substring
            // throw, and the method then returns null.
            return UtilityBase.Truncate(s, 20) + "..." + s.Substring(s.Length - 20, 20);
        }
        catch (Exception e)
        {
            LogWriter.LogWrite(LogType.Error, "Convert Image to base64 string: " + e.ToString());
            return null;
        }
        finally
        {
            ms.Close();
        }
    }

    /// <summary>
    /// Logs each key in the list, then each image's index, Tag and abbreviated base64.
    /// </summary>
    private static void printImageList(ImageList il)
    {
        foreach (var key in il.Images.Keys)
        {
            LogWriter.LogWrite("Imagelist " + key);
        }
        for (int i = 0; i < il.Images.Count; i++)
        {
            LogWriter.LogWrite("Imagelist " + i + " " + il.Images[i].Tag + " " + ImageToString_Short(il.Images[i]));
        }
    }

    /// <summary>
    /// Logs the text of every tree node except docNode, in the order EnumerateAllTreeNodes returns
    /// them.
    /// </summary>
    private void printMenuList()
    {
        List<TreeNode> newVisitedNodes = EnumerateAllTreeNodes(treeViewMenu);
        newVisitedNodes.Remove(docNode);
        foreach (var visitedNode in newVisitedNodes)
        {
            LogWriter.LogWrite("MenuList: " + visitedNode.Text);
        }
    }

    /// <summary>
    /// Compares format GUIDs, because a RawFormat instance is a distinct object from the static
    /// ImageFormat properties; formats not listed, such as MemoryBmp, return null.
    /// </summary>
    private static string ImageFormatGuidToString(System.Drawing.Imaging.ImageFormat _format)
    {
        if (_format.Guid == System.Drawing.Imaging.ImageFormat.Bmp.Guid) return "bmp";
        if (_format.Guid == System.Drawing.Imaging.ImageFormat.Gif.Guid) return "gif";
        if (_format.Guid == System.Drawing.Imaging.ImageFormat.Jpeg.Guid) return "jpg";
        if (_format.Guid == System.Drawing.Imaging.ImageFormat.Png.Guid) return "png";
        if (_format.Guid == System.Drawing.Imaging.ImageFormat.Icon.Guid) return "ico";
        if (_format.Guid == System.Drawing.Imaging.ImageFormat.Emf.Guid) return "emf";
        if (_format.Guid == System.Drawing.Imaging.ImageFormat.Exif.Guid) return "exif";
        if (_format.Guid == System.Drawing.Imaging.ImageFormat.Tiff.Guid) return "tiff";
        if (_format.Guid == System.Drawing.Imaging.ImageFormat.Wmf.Guid) return "wmf";
        return null;
    }
    /// <summary>
    /// Wraps the image, re-encoded as PNG, in a single-image ICO container and writes it to file;
    /// errors are logged and not rethrown.
    /// </summary>
    public void convertToIco(System.Drawing.Image img, string file, int size)
    {
        try
        {
            Icon icon;
            using (var msImg = new MemoryStream())
            using (var msIco = new MemoryStream())
            {
                img.Save(msImg, System.Drawing.Imaging.ImageFormat.Png);
                using (var bw = new BinaryWriter(msIco))
                {
                    bw.Write((short)0);            // 0-1 reserved
                    bw.Write((short)1);            // 2-3 image type, 1 = icon, 2 = cursor
                    bw.Write((short)1);            // 4-5 number of images
                    // Width and height are stored as one byte each, so a size of 256 is written as
                    // 0, which the ICO format reads as 256.
                    bw.Write((byte)size);           // 6 image width
                    bw.Write((byte)size);            // 7 image height
                    bw.Write((byte)0);            // 8 number of colors
                    bw.Write((byte)0);            // 9 reserved
                    bw.Write((short)0);            // 10-11 color planes
                    bw.Write((short)32);           // 12-13 bits per pixel
                    bw.Write((int)msImg.Length);  // 14-17 size of image data
                    // The offset is 22 because the 6-byte file header plus one 16-byte directory
                    // entry come before the image data.
                    bw.Write(22);                 // 18-21 offset of image data
                    bw.Write(msImg.ToArray());    // write image data
                    bw.Flush();
                    // The stream is rewound so that the Icon constructor reads the header from the
                    // start.
                    bw.Seek(0, SeekOrigin.Begin);
                    icon = new Icon(msIco);
                }
            }

            // FileMode.Create overwrites any existing file at that path with the icon.
            using (var sw = new FileStream(file, FileMode.Create, FileAccess.Write))
            {
                icon.Save(sw);
            }
        }
        catch (Exception e)
        {
            LogWriter.LogWrite(LogType.Error, "Create icon file: " + e.ToString());
        }
    }

}
