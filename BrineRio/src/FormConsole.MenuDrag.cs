/*
 * Handles the console form's interactive parts: reading a shortcut through Shell32, moving menu
 * tree nodes by drag and drop, owner-drawing the tab headers, and adding or removing registry and
 * script files for the selected configuration. During a drag, DragOver turns the pointer position
 * into a pipe-separated index path kept in NodeMap and draws an insertion marker straight onto the
 * tree. DragDrop later walks that path to place a copy of the dragged node. The add handlers copy
 * the chosen files into a Registry or Script folder and add grid rows, while the delete handlers
 * remove checked rows and count references in the settings XML across all configurations.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;

public partial class FormConsole : Form
{
    /// <summary>
    /// Splits full_name at its last directory separator into a folder and a file name, adds .lnk
    /// when it is missing, and asks the Shell32 namespace of that folder for the item. Every exit,
    /// the catch included, returns the AppModel created on the first line, so callers never get
    /// null. A path with no separator makes LastIndexOf return -1, Substring then throws, and the
    /// catch logs the message.
    /// </summary>
    private AppModel getShortcutProperties(string full_name)
    {
        AppModel appModel = new AppModel();
        string ShorcutName = "";
        string ShorcutPath = "";
        string ShorcutDescription = "";
        string ShorcutWorkingDirectory = "";
        string ShorcutArguments = "";

        try
        {
            Shell32.Shell shell = new Shell32.Shell();
            string dir = full_name.Substring(0, full_name.LastIndexOf(Path.DirectorySeparatorChar));
            string filename = full_name.Substring(full_name.LastIndexOf(Path.DirectorySeparatorChar) + 1);
            if (!filename.EndsWith(".lnk")) filename += ".lnk";
            // NameSpace returns null for a folder that does not exist, so the Items call throws
            // and the failure ends up in the catch below.
            Shell32.Folder objFolder = shell.NameSpace(dir);
            // Items().Item(name) gives null when the folder has no entry with that exact name,
            // which the next check turns into a logged early return.
            Shell32.FolderItem item = objFolder.Items().Item(filename);
            if (item == null)
            {
                FormConsole.LogWriter.LogWrite(LogType.Error, "GetShortcutPropertie: file null");
                return appModel;
            }
            // Only shell links carry the link properties read below, so any other file is logged
            // and rejected here.
            if (!item.IsLink)
            {
                FormConsole.LogWriter.LogWrite(LogType.Error, "GetShortcutPropertie: file is not a link");
                return appModel;
            }
            // GetLink exposes the ShellLinkObject whose Description, Path, WorkingDirectory and
            // Arguments are read into the locals next to the item's display name.
            Shell32.ShellLinkObject link = (Shell32.ShellLinkObject)item.GetLink;

            ShorcutName = item.Name;
            ShorcutDescription = link.Description;
            ShorcutPath = link.Path;
            ShorcutWorkingDirectory = link.WorkingDirectory;
            ShorcutArguments = link.Arguments;

            appModel.Name = ShorcutName;
            appModel.Description = ShorcutDescription;
            appModel.CommandLine = ShorcutPath;
            appModel.WorkingDir = ShorcutWorkingDirectory;
            appModel.Parameters = ShorcutArguments;
            return appModel;
        }
        catch (Exception ex)
        {
            FormConsole.LogWriter.LogWrite(LogType.Error, "GetShortcutPropertie: " + ex.Message);
            return appModel;
        }
    }

    /// <summary>
    /// Selects the node under the pointer on any button press, so a node that is then dragged is
    /// also the selected one; a press on empty space selects nothing.
    /// </summary>
    private void treeViewMenu_MouseDown(object sender, MouseEventArgs e)
    {
        treeViewMenu.SelectedNode = treeViewMenu.GetNodeAt(e.X, e.Y);
    }
    
    /// <summary>
    /// Starts a move-only drag that carries the TreeNode itself; DragOver and DragDrop read it back
    /// under the TreeNode type name.
    /// </summary>
    private void treeViewMenu_ItemDrag(object sender, ItemDragEventArgs e)
    {
        DoDragDrop(e.Item, DragDropEffects.Move);
    }

    /// <summary>
    /// Accepts every drag that enters the tree as a move; whether the drop actually changes
    /// anything is decided later from NodeMap.
    /// </summary>
    private void treeViewMenu_DragEnter(object sender, DragEventArgs e)
    {
        e.Effect = DragDropEffects.Move;
    }

    /// <summary>
    /// Places the dragged node where DragOver last pointed, using NodeMap, a pipe-separated list of
    /// child indexes from the root. Every index except the last walks one level down through the
    /// Nodes collections, and the last one is the insertion index. For example '2|0|3' walks
    /// treeViewMenu.Nodes[2].Nodes[0].Nodes and inserts at index 3.
    /// </summary>
    private void treeViewMenu_DragDrop(object sender, DragEventArgs e)
    {
        if (e.Data.GetDataPresent("System.Windows.Forms.TreeNode", false) == true)
        {
            // An empty NodeMap means DragOver rejected the target because it lies inside the
            // dragged node's own subtree, so the drop is ignored.
            if (NodeMap != "")
            {
                TreeNode NewNode;
                NewNode = (TreeNode)e.Data.GetData("System.Windows.Forms.TreeNode");
                string[] NodeIndexes = NodeMap.Split('|');
                TreeNodeCollection InsertCollection = treeViewMenu.Nodes;
                for (int i = 0; i < NodeIndexes.Length - 1; ++i)
                {
                    InsertCollection = InsertCollection[int.Parse(NodeIndexes[i])].Nodes;
                }
                if (InsertCollection != null)
                {
                    // A clone, which carries the node's children with it, is inserted before the
                    // original is removed. The insertion index was computed while the original was
                    // still in the tree, so removing first could shift the sibling indexes and put
                    // the node one slot off.
                    InsertCollection.Insert(int.Parse(NodeIndexes[NodeIndexes.Length - 1]), (TreeNode)NewNode.Clone());
                    // Selects the new clone by reading it back from the slot it was just inserted
                    // into.
                    treeViewMenu.SelectedNode = InsertCollection[int.Parse(NodeIndexes[NodeIndexes.Length - 1])];
                    NewNode.Remove();
                    // saveMenu writes an application's folder from its menuPath: the moved
                    // application takes the folder it was dropped in (none under the root).
                    AppModel moved = (AppModel)treeViewMenu.SelectedNode.Tag;
                    TreeNode folder = treeViewMenu.SelectedNode.Parent;
                    if (moved.isApp) moved.menuPath = folder == null || folder == docNode ? "" : folder.Text;

                }
            }
        }
    }

    /// <summary>
    /// Runs over and over while a drag moves across the tree. It takes the node under the pointer
    /// and the pointer's offset inside it, picks an insertion slot, records the slot through
    /// SetNewNodeMap and SetMapsEqual, and draws a marker for it. Nodes with ImageIndex 1 count as
    /// leaves and are split into an upper and a lower half. All others count as folders and are
    /// split into thirds. The tree is only repainted when the computed path changes.
    /// </summary>
    private void treeViewMenu_DragOver(object sender, DragEventArgs e)
    {
        // The pointer is read from Cursor.Position and turned into client coordinates, because the
        // X and Y of DragEventArgs are screen coordinates.
        TreeNode NodeOver = treeViewMenu.GetNodeAt(treeViewMenu.PointToClient(Cursor.Position));
        // The dragged node is taken back from the drag data so it can be compared with the hovered
        // node and its ancestors.
        TreeNode Node = (TreeNode)e.Data.GetData("System.Windows.Forms.TreeNode");

        // The dragged node itself is skipped as a target, except when it is the last child of a
        // parent, so it can still be dropped below itself and moved out of its folder.
        if (NodeOver != null && (NodeOver != Node || (NodeOver.Parent != null && NodeOver.Index == NodeOver.Parent.Nodes.Count - 1)))
        {
            // OffsetY is the pointer's distance below the top edge of the hovered node; it decides
            // whether the drop goes before the node, after it or into it.
            int OffsetY = treeViewMenu.PointToClient(Cursor.Position).Y - NodeOver.Bounds.Top;
            int NodeOverImageWidth = treeViewMenu.ImageList.Images[NodeOver.ImageIndex].Size.Width + 8;
            var Graphics = treeViewMenu.CreateGraphics();

            if (NodeOver.ImageIndex == 1)
            {
                // Drop over a leaf
                if (OffsetY < (NodeOver.Bounds.Height / 2))
                {
                    // Drop above leaf
                    for (TreeNode ParentNode = NodeOver; ParentNode.Parent != null; ParentNode = ParentNode.Parent)
                    {
                        // Climbs from the hovered node toward the root. If any ancestor is the
                        // dragged node, the target lies inside the dragged subtree, so NodeMap is
                        // cleared and DragDrop ignores the drop instead of moving a node into its
                        // own descendant.
                        if (ParentNode.Parent == Node)
                        {
                            NodeMap = "";
                            return;
                        }
                    }

                    // Inserting above a leaf uses the leaf's own index, so the dragged node takes
                    // that slot and the leaf moves down by one.
                    SetNewNodeMap(NodeOver, false);
                    // An unchanged path means the marker for this spot is already on screen, so
                    // the event ends without repainting, which avoids flicker on repeated events.
                    if (SetMapsEqual())
                        return;
                    // Refresh repaints the tree and wipes the previous marker before the new one
                    // is drawn directly on the control surface.
                    Refresh();

                    DrawLeafTopPlaceholders(NodeOver);
                }
                else
                {
                    // Drop below leaf
                    for (TreeNode ParentNode = NodeOver; ParentNode.Parent != null; ParentNode = ParentNode.Parent)
                    {
                        if (ParentNode.Parent == Node)
                        {
                            NodeMap = "";
                            return;
                        }
                    }

                    // ParentDragDrop stays null for a plain drop below the leaf. It is set only
                    // when the leaf is the last child and the pointer has moved left of it, which
                    // means the node should leave the folder.
                    TreeNode ParentDragDrop = null;
                    if ((NodeOver.Parent != null) && (NodeOver.Index == NodeOver.Parent.Nodes.Count - 1))
                    {
                        // Parent node not null and leaf is last in node
                        int OffsetX = treeViewMenu.PointToClient(Cursor.Position).X;
                        // Moving left of the leaf's label targets the folder itself, so the node
                        // goes right after that folder at the folder's level. Moving further left
                        // than the folder's icon targets the grandparent, which allows at most two
                        // levels of outdent. For example, with the last leaf of a folder at root
                        // index 2 and the pointer left of it, the path becomes '3'.
                        if (OffsetX < NodeOver.Bounds.Left)
                        {
                            // If above node
                            ParentDragDrop = NodeOver.Parent;

                            // Move to left to see if it's above higher level node
                            if (OffsetX < ParentDragDrop.Bounds.Left - treeViewMenu.ImageList.Images[ParentDragDrop.ImageIndex].Size.Width)
                            {
                                // A root-level folder has no parent, so the far-left case then
                                // stays at the folder.
                                if (ParentDragDrop.Parent != null)
                                    ParentDragDrop = ParentDragDrop.Parent;
                            }
                        }
                    }

                    // Every below-case inserts at index + 1 of the chosen node, which is either
                    // the leaf itself or the ancestor picked above.
                    SetNewNodeMap((ParentDragDrop == null) ? NodeOver : ParentDragDrop, true);
                    if (SetMapsEqual())
                        return;
                    Refresh();

                    // The ancestor is passed in so the marker starts at the indentation of the
                    // level where the node will land.
                    DrawLeafBottomPlaceholders(NodeOver, ParentDragDrop);
                }
            }
            else
            {
                // Drop over a non empty folder
                if (OffsetY < (NodeOver.Bounds.Height / 3))
                {
                    // Top of folder
                    // Check if we're not the node we drag obver i.e. move backwards with the dragged node 
                    for (TreeNode ParentNode = NodeOver; ParentNode.Parent != null; ParentNode = ParentNode.Parent)
                    {
                        if (ParentNode.Parent == Node)
                        {
                            NodeMap = "";
                            return;
                        }
                    }

                    // The top third of a folder inserts the node before the folder, at the
                    // folder's own index.
                    SetNewNodeMap(NodeOver, false);
                    if (SetMapsEqual())
                        return;
                    Refresh();

                    DrawFolderTopPlaceholders(NodeOver);
                }
                else if ((NodeOver.Parent != null) && (NodeOver.Index == 0) && OffsetY > (NodeOver.Bounds.Height - (NodeOver.Bounds.Height / 3)))
                {
                    // On bottom of first node within folder 
                    // Check if we're not the node we drag obver i.e. move backwards with the dragged node 
                    for (TreeNode ParentNode = NodeOver; ParentNode.Parent != null; ParentNode = ParentNode.Parent)
                    {
                        if (ParentNode.Parent == Node)
                        {
                            NodeMap = "";
                            return;
                        }
                    }

                    // For a folder that is the first child of its parent, the bottom third inserts
                    // the node after the folder at index + 1. Root-level folders, and folders that
                    // are not first in their parent, treat the bottom third like the middle.
                    SetNewNodeMap(NodeOver, true);
                    if (SetMapsEqual())
                        return;
                    Refresh();

                    DrawFolderTopPlaceholders(NodeOver);
                }
                else
                {
                    // In middle of folder
                    if (NodeOver.Nodes.Count > 0)
                    {
                        // Expand node if it has children
                        NodeOver.Expand();
                    }
                    else
                    {
                        // In the middle zone, a folder with children is only expanded, and NodeMap
                        // keeps the value from the previous event so the user can move onto a
                        // child. An empty folder becomes a target unless it is the dragged node
                        // itself.
                        if (Node == NodeOver)
                            return;

                        // Check if we're not the node we drag obver i.e. move backwards with the dragged node 
                        for (TreeNode ParentNode = NodeOver; ParentNode.Parent != null; ParentNode = ParentNode.Parent)
                        {
                            if (ParentNode.Parent == Node)
                            {
                                NodeMap = "";
                                return;
                            }
                        }

                        SetNewNodeMap(NodeOver, false);
                        // Appends '|0' to the folder's own path so the node becomes the folder's
                        // first child; a folder at '1|4' gives '1|4|0'.
                        NewNodeMap.Insert(NewNodeMap.Length, "|" + "0");
                        if (SetMapsEqual())
                            return;
                        Refresh();

                        // Place it in an empty folder
                        DrawAddToFolderPlaceholder(NodeOver);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Draws an insertion marker on the top edge of the hovered node: a 2-pixel black line from
    /// under the node's icon to 4 pixels short of the tree's right edge, with a small filled
    /// arrowhead at each end pointing inward. Left is the label's left edge minus the icon width
    /// plus 8, so a 16-pixel icon and a label at x = 40 start the line at x = 16. Because it is
    /// drawn straight onto the control, the next Refresh erases it.
    /// </summary>
    private void DrawLeafTopPlaceholders(TreeNode NodeOver)
    {
        var Graphics = treeViewMenu.CreateGraphics();

        int NodeOverImageWidth = treeViewMenu.ImageList.Images[NodeOver.ImageIndex].Size.Width + 8;
        var Left = NodeOver.Bounds.Left - NodeOverImageWidth;
        var Right = treeViewMenu.Width - 4;
        // R1 to R5 outline the left arrowhead: a vertical edge at Left from 5 pixels above the
        // line to 4 below it, with the tip 4 pixels to the right.
        var R1 = new Point(Left, NodeOver.Bounds.Top - 4);
        var R2 = new Point(Left, NodeOver.Bounds.Top + 4);
        var R3 = new Point(Left + 4, NodeOver.Bounds.Y);
        var R4 = new Point(Left + 4, NodeOver.Bounds.Top - 1);
        var R5 = new Point(Left, NodeOver.Bounds.Top - 5);

        // The a-points mirror the same shape at the right end, with the tip 4 pixels to the left.
        var R1a = new Point(Right, NodeOver.Bounds.Top - 4);
        var R2a = new Point(Right, NodeOver.Bounds.Top + 4);
        var R3a = new Point(Right - 4, NodeOver.Bounds.Y);
        var R4a = new Point(Right - 4, NodeOver.Bounds.Top - 1);
        var R5a = new Point(Right, NodeOver.Bounds.Top - 5);

        Graphics.FillPolygon(System.Drawing.Brushes.Black, new[] { R1, R2, R3, R4, R5 });
        Graphics.FillPolygon(System.Drawing.Brushes.Black, new[] { R1a, R2a, R3a, R4a, R5a });
        Graphics.DrawLine(new System.Drawing.Pen(System.Drawing.Color.Black, 2), new Point(Left, NodeOver.Bounds.Top), new Point(Right, NodeOver.Bounds.Top));
    }

    /// <summary>
    /// Draws the same marker as the top variant, but on the hovered node's bottom edge, where the
    /// new slot opens. When ParentDragDrop is set, the left end comes from that ancestor's label
    /// and icon, so the shorter indent shows that the node is leaving the folder. The vertical
    /// position still follows the hovered leaf.
    /// </summary>
    private void DrawLeafBottomPlaceholders(TreeNode NodeOver, TreeNode ParentDragDrop)
    {
        var Graphics = treeViewMenu.CreateGraphics();

        int NodeOverImageWidth = treeViewMenu.ImageList.Images[NodeOver.ImageIndex].Size.Width + 8;
        var Left = (ParentDragDrop != null) ? ParentDragDrop.Bounds.Left - (treeViewMenu.ImageList.Images[ParentDragDrop.ImageIndex].Size.Width + 8) : NodeOver.Bounds.Left - NodeOverImageWidth;
        var Right = treeViewMenu.Width - 4;

        var R1 = new Point(Left, NodeOver.Bounds.Bottom - 4);
        var R2 = new Point(Left, NodeOver.Bounds.Bottom + 4);
        var R3 = new Point(Left + 4, NodeOver.Bounds.Bottom);
        var R4 = new Point(Left + 4, NodeOver.Bounds.Bottom - 1);
        var R5 = new Point(Left, NodeOver.Bounds.Bottom - 5);

        var R1a = new Point(Right, NodeOver.Bounds.Bottom - 4);
        var R2a = new Point(Right, NodeOver.Bounds.Bottom + 4);
        var R3a = new Point(Right - 4, NodeOver.Bounds.Bottom);
        var R4a = new Point(Right - 4, NodeOver.Bounds.Bottom - 1);
        var R5a = new Point(Right, NodeOver.Bounds.Bottom - 5);

        Graphics.FillPolygon(System.Drawing.Brushes.Black, new[] { R1, R2, R3, R4, R5 });
        Graphics.FillPolygon(System.Drawing.Brushes.Black, new[] { R1a, R2a, R3a, R4a, R5a });
        Graphics.DrawLine(new System.Drawing.Pen(System.Drawing.Color.Black, 2), new Point(Left, NodeOver.Bounds.Bottom), new Point(Right, NodeOver.Bounds.Bottom));
    }
    /// <summary>
    /// Draws the same top-edge marker as DrawLeafTopPlaceholders, measured from the folder's own
    /// icon; DragOver uses it for both folder edge cases.
    /// </summary>
    private void DrawFolderTopPlaceholders(TreeNode NodeOver)
    {
        var Graphics = treeViewMenu.CreateGraphics();

        int NodeOverImageWidth = treeViewMenu.ImageList.Images[NodeOver.ImageIndex].Size.Width + 8;
        var Left = NodeOver.Bounds.Left - NodeOverImageWidth;
        var Right = treeViewMenu.Width - 4;
        var R1 = new Point(Left, NodeOver.Bounds.Top - 4);
        var R2 = new Point(Left, NodeOver.Bounds.Top + 4);
        var R3 = new Point(Left + 4, NodeOver.Bounds.Y);
        var R4 = new Point(Left + 4, NodeOver.Bounds.Top - 1);
        var R5 = new Point(Left, NodeOver.Bounds.Top - 5);

        var R1a = new Point(Right, NodeOver.Bounds.Top - 4);
        var R2a = new Point(Right, NodeOver.Bounds.Top + 4);
        var R3a = new Point(Right - 4, NodeOver.Bounds.Y);
        var R4a = new Point(Right - 4, NodeOver.Bounds.Top - 1);
        var R5a = new Point(Right, NodeOver.Bounds.Top - 5);

        Graphics.FillPolygon(System.Drawing.Brushes.Black, new[] { R1, R2, R3, R4, R5 });
        Graphics.FillPolygon(System.Drawing.Brushes.Black, new[] { R1a, R2a, R3a, R4a, R5a });
        Graphics.DrawLine(new System.Drawing.Pen(System.Drawing.Color.Black, 2), new Point(Left, NodeOver.Bounds.Top), new Point(Right, NodeOver.Bounds.Top));
    }
    /// <summary>
    /// Marks a drop into an empty folder with a single arrowhead 6 pixels to the right of the
    /// folder's label. The tip points back at the label and sits on its vertical middle. Unlike the
    /// other markers, this one repaints the tree itself before drawing.
    /// </summary>
    private void DrawAddToFolderPlaceholder(TreeNode NodeOver)
    {
        var Graphics = treeViewMenu.CreateGraphics();

        var Left = NodeOver.Bounds.Right + 6;
        var R1 = new Point(Left, NodeOver.Bounds.Y + (NodeOver.Bounds.Height / 2) + 4);
        var R2 = new Point(Left, NodeOver.Bounds.Y + (NodeOver.Bounds.Height / 2) + 4);
        var R3 = new Point(Left - 4, NodeOver.Bounds.Y + (NodeOver.Bounds.Height / 2));
        var R4 = new Point(Left - 4, NodeOver.Bounds.Y + (NodeOver.Bounds.Height / 2) - 1);
        var R5 = new Point(Left, NodeOver.Bounds.Y + (NodeOver.Bounds.Height / 2) - 5);

        Refresh();

        Graphics.FillPolygon(System.Drawing.Brushes.Black, new[] { R1, R2, R3, R4, R5 });
    }

    /// <summary>
    /// Rebuilds NewNodeMap as the index path to a slot next to tnNode. The last part is the node's
    /// own index for a slot before it, or index + 1 for a slot after it, and the index of every
    /// ancestor up to the root is put in front. For example, a node at index 2 inside a folder at
    /// index 1 under root node 0 gives '0|1|3' when boolBelowNode is true. Ancestor indexes are
    /// kept unchanged.
    /// </summary>
    private void SetNewNodeMap(TreeNode tnNode, bool boolBelowNode)
    {
        // Setting Length to 0 empties the path before it is built again from the end toward the
        // root.
        NewNodeMap.Length = 0;
        if (boolBelowNode)
            NewNodeMap.Insert(0, tnNode.Index + 1);
        else
            NewNodeMap.Insert(0, tnNode.Index);

        TreeNode ParentNode = tnNode;
        while (ParentNode.Parent != null)
        {
            ParentNode = ParentNode.Parent;
            if (NewNodeMap.Length == 0 && boolBelowNode)
            {
                NewNodeMap.Insert(0, (ParentNode.Index + 1).ToString() + "|");
            }
            else
            {
                NewNodeMap.Insert(0, ParentNode.Index.ToString() + "|");
            }
        }
    }

    /// <summary>
    /// Compares the path just built with the stored one. It returns true when nothing changed.
    /// Otherwise it stores the new path in NodeMap, which DragDrop reads, and returns false so the
    /// caller repaints the marker.
    /// </summary>
    private bool SetMapsEqual()
    {
        if (NewNodeMap.ToString() == NodeMap)
            return true;

        NodeMap = NewNodeMap.ToString();
        return false;
    }

    /// <summary>
    /// Owner-draws one tab header. The selected tab gets a gray fill with red text, and the others
    /// get the default background with the item's fore colour. In both cases the page text is
    /// centred in 10-pixel bold Arial. The text rectangle comes from GetTabRect for the same index,
    /// while the gray fill uses e.Bounds.
    /// </summary>
    private void tabConsole_DrawItem(object sender, DrawItemEventArgs e)
    {
        Graphics g = e.Graphics;
        Brush _textBrush;

        // Get the item from the collection.
        TabPage _tabPage = tabConsole.TabPages[e.Index];

        // Get the real bounds for the tab rectangle.
        Rectangle _tabBounds = tabConsole.GetTabRect(e.Index);

        if (e.State == DrawItemState.Selected)
        {
            // Draw a different background color, and don't paint a focus rectangle.
            _textBrush = new SolidBrush(Color.Red);
            g.FillRectangle(Brushes.Gray, e.Bounds);
        }
        else
        {
            _textBrush = new SolidBrush(e.ForeColor);
            e.DrawBackground();
        }

        // Use our own font.
        Font _tabFont = new Font("Arial", 10.0f, FontStyle.Bold, GraphicsUnit.Pixel);

        // Draw string. Center the text.
        StringFormat _stringFlags = new StringFormat();
        _stringFlags.Alignment = StringAlignment.Center;
        _stringFlags.LineAlignment = StringAlignment.Center;
        g.DrawString(_tabPage.Text, _tabFont, _textBrush, _tabBounds, new StringFormat(_stringFlags));

    }

    private void dataGridViewReg_CellContentClick_1(object sender, DataGridViewCellEventArgs e)
    {

    }


    // ADD REGISTRY
    private void buttonRegAdd_Click(object sender, EventArgs e)
    {
        // Lets the operator pick one or more .reg files and checks that the settings XML has a
        // Settings element for the selected configuration. It then copies each file into the
        // Registry folder and adds a grid row with the name stored on disk. A problem with one
        // file is logged and the loop moves on to the next. A missing or empty settings file, or
        // an unknown container, stops the handler before any file is copied.
        OpenFileDialog _fileDialog = new OpenFileDialog()
        {
            FileName = "Select a registry file",
            Filter = "Registry (*.reg)|*.reg",
            Title = "Open registry file",
            Multiselect = true
        };

        try
        {
            if (_fileDialog.ShowDialog() == DialogResult.OK)
            {
                // Recuperiamo il container corrente
                string currentContainerValue = "0";
                // The configuration id comes from the combo's SelectedValue: from its
                // ConfigurationId column when the value is a DataRowView, and otherwise from the
                // value's own text.
                if (comboBoxConfiguration.SelectedIndex != -1 && comboBoxConfiguration.SelectedValue != null)
                {
                    var rowView = comboBoxConfiguration.SelectedValue as DataRowView;
                    if (rowView != null)
                        currentContainerValue = rowView["ConfigurationId"].ToString();
                    else
                        currentContainerValue = comboBoxConfiguration.SelectedValue.ToString();
                }

                // A DataRowView's ToString gives its type name rather than an id, so that text,
                // like an empty value, falls back to container '0'.
                if (string.IsNullOrEmpty(currentContainerValue) || currentContainerValue.Contains("DataRowView"))
                    currentContainerValue = "0";

                // Carichiamo l'XML
                string fullPathXml = System.IO.Path.Combine(configDir, settingsFileName);
                XmlDocument doc = new XmlDocument();
                if (System.IO.File.Exists(fullPathXml) && new FileInfo(fullPathXml).Length > 0)
                {
                    doc.LoadXml(File.ReadAllText(fullPathXml));
                }
                else
                {
                    LogWriter.LogWrite(LogType.Error, "RegistryAdd: XML settings file missing.");
                    return;
                }

                // Cerchiamo il nodo corrente
                XmlNode containerNode = doc.DocumentElement?.SelectSingleNode("Settings[@containerId='" + currentContainerValue + "']");
                // The query matches a Settings child of the root whose containerId attribute
                // equals the id. With no root element, the ?. also yields null, and in either case
                // the add stops with a log entry.
                if (containerNode == null)
                {
                    LogWriter.LogWrite(LogType.Error, "RegistryAdd: Container ID [" + currentContainerValue + "] not found in XML.");
                    return;
                }

                // Files go under configPathDirectory when it is set, or else under configDir, in a
                // Registry subfolder that is created on first use.
                string basePath = configPathDirectory ?? configDir;
                string targetDir = System.IO.Path.Combine(basePath, "Registry");
                if (!System.IO.Directory.Exists(targetDir))
                    System.IO.Directory.CreateDirectory(targetDir);

                foreach (var file in _fileDialog.FileNames)
                {
                    try
                    {
                        var fileInfo = new FileInfo(file);
                        // The limit is 110,000,000 bytes. A larger file is reported in a message
                        // box, logged as a warning and skipped, while the remaining files are
                        // still processed.
                        if (fileInfo.Length > 110000000)
                        {
                            MessageBox.Show("Unable to add the file '" + fileInfo.Name + "'.\n\n" +
                                "The file size exceeds the maximum limit allowed by the system.",
                                "Error - File Too Large", MessageBoxButtons.OK, MessageBoxIcon.Error);

                            LogWriter.LogWrite(LogType.Warning,
                                string.Format("RegistryAdd: File '{0}' skipped because it exceeds the 105MB limit ({1} bytes).",
                                fileInfo.Name, fileInfo.Length));
                            continue;
                        }

                         // Only files whose extension is .reg, in any letter case, are copied; any
                         // other file is skipped without a message.
                         if (fileInfo.Extension.Equals(".reg", StringComparison.OrdinalIgnoreCase))
                        {
                            // --- GESTIONE UNIVOCITÀ NOME FILE ---
                            string originalName = fileInfo.Name;
                            string destinationName = originalName;

                            // Controlliamo se il file di destinazione esiste GIÀ nella cartella fisica
                            string potentialDestPath = System.IO.Path.Combine(targetDir, destinationName);
                            // A name clash is checked only against files already in the target
                            // folder. Yes keeps the name and overwrites the file. No, which is the
                            // default button, adds the container id, so 'policy.reg' for container
                            // '3' is stored as 'policy_3.reg'.
                            if (System.IO.File.Exists(potentialDestPath))
                            {
                                string nameWithoutExt = System.IO.Path.GetFileNameWithoutExtension(fileInfo.Name);
                                string extension = System.IO.Path.GetExtension(fileInfo.Name);
                                string suggestedName = nameWithoutExt + "_" + currentContainerValue + extension;

                                var result = MessageBox.Show(
                                    "A file with the same name ('" + fileInfo.Name + "') already exists in one of the current configurations.\n\n" +
                                    "Do you want to replace it?\n\n" +
                                    "If you choose NO, the file will be renamed to: '" + suggestedName + "'",
                                    "Warning - Registry already exists",  MessageBoxButtons.YesNo, MessageBoxIcon.Warning,
                                    MessageBoxDefaultButton.Button2, MessageBoxOptions.DefaultDesktopOnly );

                                if (result == DialogResult.No)
                                {
                                    destinationName = suggestedName;
                                    potentialDestPath = System.IO.Path.Combine(targetDir, destinationName);
                                }
                            }
                            // Copy overwrites, so a file already at the final path is replaced in
                            // either branch. The grid row then gets the name actually used on
                            // disk.
                            System.IO.File.Copy(fileInfo.FullName, potentialDestPath, true);
                            AggiungiNuovoFileAllaGrigliaRegistry(destinationName);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogWriter.LogWrite(LogType.Error, "RegistryAdd: file copy/XML error for: " + file + " : " + ex.ToString());
                    }
                }
                
                // Salvataggio finale del documento XML
                doc.Save(fullPathXml);
            }
        }
        catch (Exception ex)
        {
            // Errors outside the per-file loop, such as a malformed settings file that fails to
            // load, arrive here and are only logged.
            LogWriter.LogWrite(LogType.Error, "RegistryAdd: general error: " + ex.Message);
        }
    }

    // ADD SCRIPT
    private void buttonScriptAdd_Click(object sender, EventArgs e)
    {
        // Works like the registry add, but for .ps1, .cmd, .bat and .vbs files copied into a
        // Script subfolder. There is no extension check after the dialog, and a missing settings
        // file or unknown container returns without a log entry.
        OpenFileDialog _fileDialog = new OpenFileDialog()
        {
            FileName = "Select a script file",
            Filter = "Scripts (*.ps1;*.cmd;*.bat;*.vbs)|*.ps1;*.cmd;*.bat;*.vbs",
            Title = "Open script file",
            Multiselect = true
        };

        try
        {
            if (_fileDialog.ShowDialog() == DialogResult.OK)
            {
                // Recuperiamo il container corrente
                string currentContainerValue = "0";
                if (comboBoxConfiguration.SelectedIndex != -1 && comboBoxConfiguration.SelectedValue != null)
                {
                    var rowView = comboBoxConfiguration.SelectedValue as DataRowView;
                    if (rowView != null)
                        currentContainerValue = rowView["ConfigurationId"].ToString();
                    else
                        currentContainerValue = comboBoxConfiguration.SelectedValue.ToString();
                }

                if (string.IsNullOrEmpty(currentContainerValue) || currentContainerValue.Contains("DataRowView"))
                    currentContainerValue = "0";

                // Carichiamo l'XML
                string fullPathXml = System.IO.Path.Combine(configDir, settingsFileName);
                XmlDocument doc = new XmlDocument();
                if (System.IO.File.Exists(fullPathXml) && new FileInfo(fullPathXml).Length > 0)
                    doc.LoadXml(File.ReadAllText(fullPathXml));
                else
                    return;

                // Cerchiamo il nodo corrente
                XmlNode containerNode = doc.DocumentElement?.SelectSingleNode("Settings[@containerId='" + currentContainerValue + "']");
                if (containerNode == null)
                    return;

                string basePath = configPathDirectory ?? configDir;
                string targetDir = System.IO.Path.Combine(basePath, "Script");
                if (!System.IO.Directory.Exists(targetDir))
                    System.IO.Directory.CreateDirectory(targetDir);

                foreach (var file in _fileDialog.FileNames)
                {
                    try
                    {
                        var fileInfo = new FileInfo(file);
                        // Scripts share the 110,000,000-byte limit; an oversized file is reported
                        // and skipped while the loop continues.
                        if (fileInfo.Length > 110000000)
                        {
                            MessageBox.Show("Unable to add the file '" + fileInfo.Name + "'.\n\n" +
                                "The file size exceeds the maximum limit allowed by the system.",
                                "Error - File Too Large", MessageBoxButtons.OK, MessageBoxIcon.Error);

                            LogWriter.LogWrite(LogType.Warning,
                                string.Format("RegistryAdd: File '{0}' skipped because it exceeds the 105MB limit ({1} bytes).",
                                fileInfo.Name, fileInfo.Length));
                            continue;
                        }
                        
                        // --- GESTIONE UNIVOCITÀ NOME FILE ---
                        string originalName = fileInfo.Name;
                        string destinationName = originalName;

                        // Controlliamo se il file di destinazione esiste GIÀ nella cartella fisica
                        string potentialDestPath = System.IO.Path.Combine(targetDir, destinationName);
                        // A clash is resolved the same way: keep the name and overwrite, or store
                        // the file as name_containerId, so 'logon.ps1' for container '5' becomes
                        // 'logon_5.ps1'.
                        if (System.IO.File.Exists(potentialDestPath))
                        {
                            string nameWithoutExt = System.IO.Path.GetFileNameWithoutExtension(fileInfo.Name);
                            string extension = System.IO.Path.GetExtension(fileInfo.Name);
                            string suggestedName = nameWithoutExt + "_" + currentContainerValue + extension;

                            var result = MessageBox.Show(
                                    "A file with the same name ('" + fileInfo.Name + "') already exists in one of the current configurations.\n\n" +
                                    "Do you want to replace it?\n\n" +
                                    "If you choose NO, the file will be renamed to: '" + suggestedName + "'",
                                     "Warning - Script already exists", MessageBoxButtons.YesNo, MessageBoxIcon.Warning,
                                    MessageBoxDefaultButton.Button2, MessageBoxOptions.DefaultDesktopOnly);

                            if (result == DialogResult.No)
                            {
                                destinationName = suggestedName;
                                potentialDestPath = System.IO.Path.Combine(targetDir, destinationName);
                            }
                        }
                        // The row added to the script grid carries the final file name, whether it
                        // was renamed or not.
                        System.IO.File.Copy(fileInfo.FullName, potentialDestPath, true);
                        AggiungiNuovoFileAllaGrigliaScript(destinationName);
                        
                    }
                    catch (Exception ex)
                    {
                        LogWriter.LogWrite(LogType.Error, "ScriptAdd error: " + ex.ToString());
                    }
                }
                // The document is written back to the same path only after every chosen file has
                // been handled.
                doc.Save(fullPathXml);
            }
        }
        catch (Exception ex)
        {
            // Failures outside the per-file loop, including a settings file that cannot be parsed,
            // are logged and the handler ends.
            LogWriter.LogWrite(LogType.Error, "ScriptAdd general error: " + ex.Message);
        }
    }

    // DELETE SCRIPT
    private void buttonScriptDelete_Click(object sender, EventArgs e)
    {
        // Removes every checked row from the script grid. For each removed file name, it counts
        // how many Script entries in the saved settings XML, across all configurations, name that
        // file. The XML is read as saved, so the current configuration's own entry normally counts
        // as one reference. When the file is missing or empty, the document stays empty and every
        // count is zero.
        try
        {
            // Carichiamo il documento XML per sapere se il file è usato altrove
            string fullPathXml = System.IO.Path.Combine(configDir, settingsFileName);
            XmlDocument doc = new XmlDocument();
            if (System.IO.File.Exists(fullPathXml) && new FileInfo(fullPathXml).Length > 0)
            {
                doc.LoadXml(File.ReadAllText(fullPathXml));
            }

            // Rimozione di tutte le righe evidenziate
            for (int i = dataGridViewScript.Rows.Count - 1; i >= 0; i--)
            {
                // Rows are walked from last to first so that RemoveAt does not shift the indexes
                // still to be visited.
                DataGridViewRow dgr = dataGridViewScript.Rows[i];
                // The grid's new-row placeholder is not a real entry and is never removed.
                if (dgr.IsNewRow)
                    continue;

                // Only rows whose select checkbox holds true are removed; a null value counts as
                // unchecked.
                if (dgr.Cells["columnScriptSelect"] is DataGridViewCheckBoxCell csCell &&
                             csCell.Value != null && (bool)csCell.Value)
                {
                    // Recuperiamo il nome del file prima di cancellare la riga
                    string fileNameToDelete = getCellValue(dgr.Cells["columnScriptFile"]);

                    LogWriter.LogWrite("Script removal request: " + fileNameToDelete);
                    // The row leaves the grid before the reference check, so an error in that
                    // check is logged but does not bring the row back.
                    dataGridViewScript.Rows.RemoveAt(i);

                    if (!string.IsNullOrEmpty(fileNameToDelete))
                    {
                        try
                        {
                            // --- LOGICA DI PROTEZIONE MULTI-CONFIGURAZIONE ---
                            int referenceCount = 0;
                            // The './/Script[File=...]' query matches Script elements at any depth
                            // whose File child has exactly that text, so entries under every
                            // Settings element are counted.
                            if (doc.DocumentElement != null)
                            {
                                // Conta quanti script all'interno dell'intero XML hanno il nome del file corrente
                                XmlNodeList allReferences = doc.DocumentElement.SelectNodes(".//Script[File='" + fileNameToDelete + "']");
                                if (allReferences != null)
                                {
                                    referenceCount = allReferences.Count;
                                }
                            }

                            if (referenceCount <= 1) // file non utilizzato o esiste solo 1 riferimento con quel nome script
                            {
                                FileInfo fI = new FileInfo(System.IO.Path.Combine(configDir, "Script", fileNameToDelete));
                                if (fI.Exists)
                                {
                                    LogWriter.LogWrite("ScriptDelete: PHYSICAL FILE SCHEDULED FOR DELETION because it is not used by other configurations: " + fI.Name);
                                }
                            }
                            else
                            {
                                // A count of 3 means two other entries still name the file, so it
                                // stays on disk and the log reports 2 other configurations.
                                LogWriter.LogWrite(string.Format(
                                    "ScriptDelete: Physical file KEPT on disk. It is referenced in {0} other configurations. File: {1}",
                                    referenceCount - 1, fileNameToDelete));
                            }
                        }
                        catch (Exception ex2)
                        {
                            // An error for one file is logged, and the loop continues with the
                            // remaining checked rows.
                            LogWriter.LogWrite(LogType.Error, "ScriptDelete: file delete error for: " + fileNameToDelete + " : " + ex2.ToString());
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            LogWriter.LogWrite(LogType.Error, " Remove row error: " + ex.ToString());
        }
    }


    // DELETE REGISTRY
    private void buttonRegDelete_Click(object sender, EventArgs e)
    {
        // Does the same removal as the script delete, but on the registry grid, its
        // columnRegSelect and columnRegFile cells, and the Registry entries of the settings XML. A
        // file named by more than one Registry entry is kept on disk.
        try
        {
            // Carichiamo il documento XML per sapere se il file è usato altrove
            string fullPathXml = System.IO.Path.Combine(configDir, settingsFileName);
            XmlDocument doc = new XmlDocument();
            if (System.IO.File.Exists(fullPathXml) && new FileInfo(fullPathXml).Length > 0)
            {
                doc.LoadXml(File.ReadAllText(fullPathXml));
            }

            // Rimozione di tutte le righe evidenziate
            for (int i = dataGridViewReg.Rows.Count - 1; i >= 0; i--)
            {
                // Walking backwards keeps the indexes still to be visited valid while checked rows
                // are removed.
                DataGridViewRow dgr = dataGridViewReg.Rows[i];
                if (dgr.IsNewRow)
                    continue;

                if (dgr.Cells["columnRegSelect"] is DataGridViewCheckBoxCell csCell &&
                             csCell.Value != null && (bool)csCell.Value)
                {
                    // Recuperiamo il nome del file prima di cancellare la riga
                    string fileNameToDelete = getCellValue(dgr.Cells["columnRegFile"]);
                    
                    LogWriter.LogWrite("Registry removal requested: " + fileNameToDelete);
                    dataGridViewReg.Rows.RemoveAt(i);

                    if (!string.IsNullOrEmpty(fileNameToDelete))
                    {
                        try
                        {
                            // --- LOGICA DI PROTEZIONE MULTI-CONFIGURAZIONE ---
                            int referenceCount = 0;
                            if (doc.DocumentElement != null)
                            {
                                // Conta quanti registry all'interno dell'intero XML hanno il nome del file corrente
                                XmlNodeList allReferences = doc.DocumentElement.SelectNodes(".//Registry[File='" + fileNameToDelete + "']");
                                if (allReferences != null)
                                {
                                    referenceCount = allReferences.Count;
                                }
                            }

                            if (referenceCount <= 1) // file non utilizzato o esiste solo 1 riferimento con quel nome
                            {
                                FileInfo fI = new FileInfo(System.IO.Path.Combine(configDir, "Registry", fileNameToDelete));
                                if (fI.Exists)
                                {
                                    LogWriter.LogWrite("RegistryDelete: PHYSICAL FILE SCHEDULED FOR DELETION because it is not used by other configurations: " + fI.Name);
                                }
                            }
                            else
                            {
                                // With a count above one, the log subtracts the current entry and
                                // reports how many other configurations still use the file.
                                LogWriter.LogWrite(string.Format(
                                    "RegistryDelete: Physical file KEPT on disk. It is referenced in {0} other configurations. File: {1}",
                                    referenceCount - 1, fileNameToDelete));
                            }
                        }
                        catch (Exception ex2)
                        {
                            LogWriter.LogWrite(LogType.Error, "ScriptAdd: file delete error for: " + fileNameToDelete + " : " + ex2.ToString());
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            LogWriter.LogWrite(LogType.Error, " Remove row error: " + ex.ToString());
        }
    }

    private void groupBox3_Enter(object sender, EventArgs e)
    {

    }
    
    private void buttonSave_Click(object sender, EventArgs e)
    {
        // Saves everything through ExecuteSaveAll and passes it the status label of the form.
        ExecuteSaveAll(labelStatus);
    }

    /// <summary>
    /// Runs after the form has closed. It releases the lock using this machine's trimmed local IP
    /// and the stored server address, and any failure is only logged, so closing is never
    /// interrupted.
    /// </summary>
    private void FormConsoleClose(object sender, FormClosedEventArgs e)
    {
        try
        {
            string ipLoc = TCPSync.GetLocalIPAddress().Trim();
            unlockFileAndServer(ipLoc, serverIp);
        }
        catch (Exception ex)
        {
            LogWriter.LogWrite(LogType.Error, "Un-Lock Lock file write error: " + ex.Message);
        }
    }

    private void buttonRefreshFiles_Click(object sender, EventArgs e)
    {
        // Reloads the configuration files through loadFilesCfg when the operator asks for it.
        loadFilesCfg();
    }
}
