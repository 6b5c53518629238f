/*
 * Supports several features of the console form, all sharing the form's fields. It reads a Windows
 * shortcut into an AppModel through the Shell COM object, lets the user reorder treeViewMenu nodes
 * by drag and drop, draws the tab headers itself, and copies registry, script and other files into
 * shared folders or removes them from their grids. Drag and drop has two phases: DragOver turns
 * the cursor position into a pipe-separated index path kept in NodeMap and draws an insertion
 * marker, and DragDrop then follows that path to place a copy of the dragged node. Before copying
 * anything, the add handlers resolve the current container id from comboBoxConfiguration and
 * require the settings XML and its matching Settings element.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using TCPReplication;
using VDIConsole;
using static VDIConsole.CmdDLLLoader;
using Path = System.IO.Path;
using Logging;
using VDIProfilerAgent;
using Garnelix;
using Image = System.Drawing.Image;
using Shell32;
namespace BrineRio
{
    public partial class FormConsole : System.Windows.Forms.Form
    {
        // Funzione per leggere le proprietà del file .lnk
        AppModel getShortcutProperties(string full_name)
        {
            // Every return path below, including the catch, hands back this same object, so
            // callers get a non-null AppModel whose properties stay empty when the shortcut could
            // not be read.
            AppModel shortcut = new AppModel();
            string short_name = "";
            string target = "";
            string description = "";
            string arguments = "";
            string mydocuments = "";

            try
            {
                // Crea il Windows shell object
                Shell32.Shell shell;
                Type typeShell;
                // The Shell automation object is created late-bound: GetTypeFromCLSID resolves the
                // COM class from this CLSID at run time, Activator.CreateInstance builds it, and
                // the result is cast to the Shell32 Shell interface.
                System.Guid CLSID_Shell = new Guid("13709620-C279-11CE-A49E-444553540000");
                // Get an instance of the Shell class using reflection
                typeShell = System.Runtime.InteropServices.Marshal.GetTypeFromCLSID(CLSID_Shell);
                shell = (Shell)Activator.CreateInstance(typeShell);

                // Separa i dati 
                string dir = full_name.Substring(0, full_name.LastIndexOf("\\"));
                // The full path is split at its last backslash, so C:\Apps\Tool gives folder
                // C:\Apps and file Tool, which becomes Tool.lnk below. A path with no backslash
                // makes LastIndexOf return -1, Substring then throws, and the catch returns the
                // empty model.
                string file_name = full_name.Substring(full_name.LastIndexOf("\\") + 1);

                // Gestisce il nome del file potrebbe essere senza estenzione
                if (!file_name.EndsWith(".lnk"))
                    file_name += ".lnk";

                // Ottiene l'object folder
                Shell32.Folder folder = shell.NameSpace(dir);

                // Ottiene il FolderItem 
                Shell32.FolderItem folderItem = folder.Items().Item(file_name);

                // Controllo se non ci sono errori
                if (folderItem == null)
                {
                    // A null FolderItem means the name was not found in that shell folder; the
                    // empty model is returned after logging.
                    LogWriter.LogWrite(LogType.Error, "GetShortcutPropertie: file null");
                    return shortcut;
                }

                // Controlla che il file sia un collegamento .lnk
                if (!folderItem.IsLink)
                {
                    // Only shortcut items can have GetLink cast to a ShellLinkObject, so non-links
                    // are rejected here before the cast is attempted.
                    LogWriter.LogWrite(LogType.Error, "GetShortcutPropertie: file is not a link");
                    return shortcut;
                }

                // Otteniamo al termine lo ShellLinkObject
                Shell32.ShellLinkObject link = (Shell32.ShellLinkObject)folderItem.GetLink;

                // Leggiamo le proprietà 
                short_name = folderItem.Name;
                description = link.Description;
                target = link.Path;
                arguments = link.Arguments;
                mydocuments = link.WorkingDirectory;

                // The link target goes to CommandLine and its arguments to Parameters as separate
                // fields; the working directory goes to WorkingDir and the shell display name to
                // Name.
                shortcut.Name = short_name;
                shortcut.Description = description;
                shortcut.CommandLine = target;
                shortcut.WorkingDir = mydocuments;
                shortcut.Parameters = arguments;

                return shortcut;
            }
            catch (Exception exp)
            {
                // Any COM, path or cast error is logged with its message and not propagated, so a
                // bad shortcut never stops the caller.
                LogWriter.LogWrite(LogType.Error, "GetShortcutPropertie: " + exp.Message);
                return shortcut;
            }
        }

        // Folderview
        private void treeViewMenu_MouseDown(object sender, MouseEventArgs e)
        {
            // Seleziona il TreeNode che si trova sotto il puntatore del mouse.
            treeViewMenu.SelectedNode = treeViewMenu.GetNodeAt(e.X, e.Y);
        }

        /// <summary>
        /// Starts a Move drag that carries the TreeNode itself as data; DragOver and DragDrop read
        /// it back under the TreeNode type name.
        /// </summary>
        private void treeViewMenu_ItemDrag(object sender, ItemDragEventArgs e)
        {
            this.DoDragDrop(e.Item, DragDropEffects.Move);
        }

        /// <summary>
        /// Every drag entering the tree is accepted as a move. Whether a drop actually changes
        /// anything is decided later by NodeMap in DragDrop.
        /// </summary>
        private void treeViewMenu_DragEnter(object sender, DragEventArgs e)
        {
            e.Effect = DragDropEffects.Move;
        }

        /// <summary>
        /// Commits the position that DragOver computed. It acts only when the data is a TreeNode
        /// and NodeMap is non-empty; DragOver clears NodeMap when the target lies inside the
        /// dragged node's own subtree.
        /// </summary>
        private void treeViewMenu_DragDrop(object sender, DragEventArgs e)
        {
            // Solo spostamento di item interni al TreeView
            if (e.Data.GetDataPresent("System.Windows.Forms.TreeNode", false) && NodeMap != "")
            {
                TreeNode trvNodetoMove = (TreeNode)e.Data.GetData("System.Windows.Forms.TreeNode");
                // Il metodo split restituisce le sequenze di caratteri
                // delimitate dal carattere "|" salvandole in un array di stringhe
                // Nel NodeMap sono memorizzate le posizioni della gerarchia
                // fino alla root, es. "0|2|1|4":
                // gli elementi iniziali indicano i nodi padre,
                // l'ultimo la posizione da inserire

                string[] TreeViewEvolutionPath = NodeMap.Split('|');
                // All path entries except the last are indices into successive Nodes collections
                // starting at the root. For "0|2|1" the loop reaches Nodes[0].Nodes[2].Nodes, and
                // the node is then inserted there at index 1.
                TreeNodeCollection tncNodeCollection = treeViewMenu.Nodes;
                // Gerarchia scelta
                for (int i = 0; i <= TreeViewEvolutionPath.Length - 2; i++)
                {
                    tncNodeCollection =
                     tncNodeCollection[int.Parse(TreeViewEvolutionPath[i])].Nodes;
                }
                // A clone is inserted at the target index and selected by reading back that same
                // index. Only afterwards is the dragged original removed from its old place.
                if ((tncNodeCollection != null))
                {
                    // Insert item
                    tncNodeCollection.Insert(int.Parse(TreeViewEvolutionPath
                              [TreeViewEvolutionPath.Length - 1]),
                              (TreeNode)trvNodetoMove.Clone());
                    // Selezione del nuovo item
                    treeViewMenu.SelectedNode = tncNodeCollection[int.Parse(
                               TreeViewEvolutionPath[TreeViewEvolutionPath.Length - 1])];
                    // Cancellazione del precedente
                    trvNodetoMove.Remove();
                }
            }
        }

        /// <summary>
        /// Runs repeatedly while the user drags. It finds the node under the cursor, decides
        /// whether the drop goes before it, after it or inside it, and builds that as NewNodeMap.
        /// Only when the path differs from NodeMap does it repaint the tree and draw a marker.
        /// </summary>
        private void treeViewMenu_DragOver(object sender, DragEventArgs e)
        {
            // Restituiamo in questo Event il TreeNode
            // sul quale si trova il ptr del mouse
            TreeNode NodeOver = this.treeViewMenu.GetNodeAt(
                  treeViewMenu.PointToClient(System.Windows.Forms.Cursor.Position));
            // The hovered node is handled if it differs from the dragged node. It is also handled
            // when it is the dragged node itself but is the last child of a parent, so a node
            // hovered over itself can still be moved out below its folder.
            TreeNode NodeMoving = (TreeNode)e.Data.GetData("System.Windows.Forms.TreeNode");
            // Assicuriamoci che il nodo sotto il mouse
            // non sia uguale al nodo trascinato
            if (NodeOver != null && (!NodeOver.Equals(NodeMoving) ||
              NodeOver.Parent != null && NodeOver.Index ==
              NodeOver.Parent.Nodes.Count - 1))
            {
                // NowMousePosition            : posizione corrente del mouse
                // NodeOverImageWidth          : larghezza dell'immagine del nodo
                int NowMousePosition =
                  treeViewMenu.PointToClient(System.Windows.Forms.Cursor.Position).Y - NodeOver.Bounds.Top;
                int NodeOverImageWidth =
                  treeViewMenu.ImageList.Images[NodeOver.ImageIndex].Size.Width + 8;

                Graphics g = treeViewMenu.CreateGraphics();
                g.Dispose();

                // Only "leaves" can be inserted between
                if (NodeOver.ImageIndex == 1)
                {
                    // ImageIndex 1 marks a leaf, which has two zones. In the upper half of its row
                    // the drop goes before the leaf, taking its index; in the lower half it goes
                    // after it.
                    if (NowMousePosition < (NodeOver.Bounds.Height / 2))
                    {
                        // Controlla se si sta cercando di inserire uno dei nodi padre in uno dei suoi figli
                        for (TreeNode tnTemp = NodeOver; tnTemp.Parent != null;
                        tnTemp = tnTemp.Parent)
                        {
                            // The loop climbs from the hovered node toward the root. If the
                            // dragged node is any ancestor, the drop would nest a node inside
                            // itself, so NodeMap is cleared and DragDrop will ignore the drop.
                            if (tnTemp.Parent == NodeMoving)
                            {
                                NodeMap = "";
                                return;
                            }
                        }
                        // false makes the path end with the hovered leaf's own index, so the moved
                        // node takes that slot and the leaf shifts down by one.
                        SetNewNodeMap(NodeOver, false);
                        // SetMapsEqual returns true when the target is the same as on the previous
                        // DragOver, so nothing is repainted on every small mouse move. Otherwise
                        // it has already stored the new path, and the marker is redrawn.
                        if (SetMapsEqual())
                        {
                            return;
                        }
                        else
                        {
                            // The previous marker was painted straight onto the control, so
                            // Refresh must erase it before the new marker is drawn.
                            this.Refresh();
                            DrawLeafTopPlaceholders(NodeOver);
                        }
                    }
                    else
                    {
                        // Controlla se si sta cercando di inserire uno dei nodi padre in uno dei suoi figli
                        for (TreeNode tnTemp = NodeOver; tnTemp.Parent != null;
                        tnTemp = tnTemp.Parent)
                        {
                            if (tnTemp.Parent == NodeMoving)
                            {
                                NodeMap = "";
                                return;
                            }
                        }
                        // ParentDragDrop stays null unless the cursor is left of a leaf that is
                        // its parent's last child. Then the drop moves out to the parent's level,
                        // or to the grandparent's level when the cursor is further left and a
                        // grandparent exists.
                        TreeNode ParentDragDrop = null;
                        // Se l'ultimo elemento viene trascinato in un'altra gerarchia di
                        // cartelle, consente il trascinamento
                        if (NodeOver.Parent != null && NodeOver.Index ==
                            NodeOver.Parent.Nodes.Count - 1)
                        {
                            int pos_x =
                               treeViewMenu.PointToClient(System.Windows.Forms.Cursor.Position).X;
                            // Example with 16-pixel icons, a last child whose text starts at x 60
                            // and a parent starting at x 40. A cursor at x 50 targets the parent's
                            // level; a cursor at x 20, below 40 - 16 = 24, targets the
                            // grandparent's level.
                            if (pos_x < NodeOver.Bounds.Left)
                            {
                                ParentDragDrop = NodeOver.Parent;
                                if (pos_x < ParentDragDrop.Bounds.Left -
                                  treeViewMenu.ImageList.Images[ParentDragDrop.ImageIndex].Size.Width)
                                {
                                    if (ParentDragDrop.Parent != null)
                                    {
                                        ParentDragDrop = ParentDragDrop.Parent;
                                    }
                                }
                            }
                        }
                        // true makes the path end with index + 1, i.e. just after the chosen node.
                        // That node is either the hovered leaf or the ancestor picked above, and
                        // the ancestors' own indices stay unchanged.
                        SetNewNodeMap(ParentDragDrop != null ?
                                    ParentDragDrop : NodeOver, true);
                        if (SetMapsEqual())
                        {
                            return;
                        }
                        else
                        {
                            this.Refresh();
                            // The bottom marker gets ParentDragDrop so its left end sits at the
                            // indentation of the level the node will join.
                            DrawLeafBottomPlaceholders(NodeOver, ParentDragDrop);
                        }
                    }
                }
                else
                {
                    // For folders and other non-leaf nodes, the top third of the row means the
                    // drop goes before the node, at its index.
                    if (NowMousePosition < (NodeOver.Bounds.Height / 3))
                    {
                        // Controlla se si sta cercando di inserire uno dei nodi padre in uno dei suoi figli
                        for (TreeNode tnTemp = NodeOver; tnTemp.Parent != null;
                        tnTemp = tnTemp.Parent)
                        {
                            if (tnTemp.Parent == NodeMoving)
                            {
                                NodeMap = "";
                                return;
                            }
                        }
                        SetNewNodeMap(NodeOver, false);
                        if (SetMapsEqual())
                        {
                            return;
                        }
                        else
                        {
                            this.Refresh();
                            DrawFolderTopPlaceholders(NodeOver);
                        }
                    }
                    else if (NodeOver.Parent != null && NodeOver.Index == 0 &&
                      NowMousePosition > (NodeOver.Bounds.Height -
                      (NodeOver.Bounds.Height / 3)))
                    {
                        // Controlla se si sta cercando di inserire uno dei nodi padre in uno dei suoi figli
                        for (TreeNode tnTemp = NodeOver; tnTemp.Parent != null;
                        tnTemp = tnTemp.Parent)
                        {
                            if (tnTemp.Parent == NodeMoving)
                            {
                                NodeMap = "";
                                return;
                            }
                        }
                        // In the bottom third of a folder that is the first child of a parent, the
                        // path ends with the folder's index + 1, i.e. just after it at the same
                        // level.
                        SetNewNodeMap(NodeOver, true);
                        if (SetMapsEqual())
                        {
                            return;
                        }
                        else
                        {
                            this.Refresh();
                            DrawFolderTopPlaceholders(NodeOver);
                        }
                    }
                    else
                    {
                        // In the middle zone, a folder with children is only expanded so the user
                        // can aim at a child; no new path is recorded, and NodeMap keeps its
                        // previous value.
                        if (NodeOver.Nodes.Count > 0)
                        {
                            NodeOver.Expand();
                        }
                        else
                        {
                            // Rendo impossibile droppare nello stesso Node
                            if (NodeMoving == NodeOver)
                            {
                                // Hovering over the dragged node itself records no new target.
                                return;
                            }
                            // Prima di inserire il node si cicla su tutti gli item
                            // per verificare che non vengono fatte infrazioni sulla
                            // gragicità delle gerarchie
                            for (TreeNode tnTemp = NodeOver; tnTemp.Parent != null;
                                  tnTemp = tnTemp.Parent)
                            {
                                if (tnTemp.Parent == NodeMoving)
                                {
                                    NodeMap = "";
                                    return;
                                }
                            }
                            SetNewNodeMap(NodeOver, false);
                            // Appending "|0" turns the folder's own path into its first child
                            // slot. For example "1|3" becomes "1|3|0", so DragDrop descends into
                            // the folder and inserts at index 0.
                            NewNodeMap = NewNodeMap.Insert(NewNodeMap.Length, "|0");
                            if (SetMapsEqual())
                            {
                                return;
                            }
                            else
                            {
                                this.Refresh();
                                DrawAddToFolderPlaceholder(NodeOver);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws the insertion marker on the top edge of a leaf. A filled arrowhead sits at the
        /// left end, a mirrored one 4 pixels from the tree's right edge, and a 2-pixel line joins
        /// them.
        /// </summary>
        private void DrawLeafTopPlaceholders(TreeNode NodeOver)
        {
            Graphics g = treeViewMenu.CreateGraphics();
            int NodeOverImageWidth =
              treeViewMenu.ImageList.Images[NodeOver.ImageIndex].Size.Width + 8;
            // The left end sits one icon width plus 8 pixels left of the node text. With a
            // 16-pixel icon and text starting at x 40, Pos is 40 - (16 + 8) = 16.
            int Pos = NodeOver.Bounds.Left - NodeOverImageWidth;
            int RightPos = treeViewMenu.Width - 4;
            // Le variabili sotto definiscono il punto inserimento:
            // Es.: UpNode= vista la punta della freccia
            Point[] UpNode = {new Point(Pos,NodeOver.Bounds.Top-4),
                            new Point(Pos,NodeOver.Bounds.Top+4),
                            new Point(Pos+4,NodeOver.Bounds.Y),
                            new Point(Pos+4,NodeOver.Bounds.Top-1),
                            new Point(Pos,NodeOver.Bounds.Top-5)};
            // Mirror of UpNode: the same five points with x offsets reversed around the right end
            // of the line, making a matching arrowhead that points inward.
            Point[] DownNode = {new Point(RightPos,NodeOver.Bounds.Top-4),
                            new Point(RightPos,NodeOver.Bounds.Top+4),
                            new Point(RightPos-4,NodeOver.Bounds.Y),
                            new Point(RightPos-4,NodeOver.Bounds.Top-1),
                            new Point(RightPos,NodeOver.Bounds.Top-5)};
            // Disegniamo:
            g.FillPolygon(System.Drawing.Brushes.Black, UpNode);
            g.FillPolygon(System.Drawing.Brushes.Black, DownNode);
            using (Pen pen = new Pen(Color.Black, 2))
                g.DrawLine(pen, new Point(Pos, NodeOver.Bounds.Top),
                         new Point(RightPos, NodeOver.Bounds.Top));
            g.Dispose();
        }

        /// <summary>
        /// Same marker as the top variant but drawn on the bottom edge of the hovered node. When
        /// ParentDragDrop is set, the left end moves out to that ancestor's indentation, using the
        /// ancestor's own icon width plus 8.
        /// </summary>
        private void DrawLeafBottomPlaceholders(TreeNode NodeOver,
                                              TreeNode ParentDragDrop)
        {
            Graphics g = treeViewMenu.CreateGraphics();
            int NodeOverImageWidth =
              treeViewMenu.ImageList.Images[NodeOver.ImageIndex].Size.Width + 8;
            int Pos;
            if (ParentDragDrop != null)
            {
                // Only the left end depends on ParentDragDrop. The vertical position always
                // follows the hovered node's bottom edge, because the drop sits right below that
                // row.
                Pos = ParentDragDrop.Bounds.Left - (treeViewMenu.ImageList.Images[
                                     ParentDragDrop.ImageIndex].Size.Width + 8);
            }
            else
            {
                Pos = NodeOver.Bounds.Left - NodeOverImageWidth;
            }
            int RightPos = treeViewMenu.Width - 4;
            // Le variabili sotto definiscono il punto inserimento:
            // Es.: UpNode= vista la punta della freccia
            Point[] UpNode = {new Point(Pos,NodeOver.Bounds.Bottom-4),
                            new Point(Pos,NodeOver.Bounds.Bottom+4),
                            new Point(Pos+4,NodeOver.Bounds.Bottom),
                            new Point(Pos+4,NodeOver.Bounds.Bottom-1),
                            new Point(Pos,NodeOver.Bounds.Bottom-5)};
            Point[] DownNode = {new Point(RightPos,NodeOver.Bounds.Bottom-4),
                            new Point(RightPos,NodeOver.Bounds.Bottom+4),
                            new Point(RightPos-4,NodeOver.Bounds.Bottom),
                            new Point(RightPos-4,NodeOver.Bounds.Bottom-1),
                            new Point(RightPos,NodeOver.Bounds.Bottom-5)};
            // Disegniamo:
            g.FillPolygon(System.Drawing.Brushes.Black, UpNode);
            g.FillPolygon(System.Drawing.Brushes.Black, DownNode);
            g.DrawLine(new Pen(Color.Black, 2), new Point(Pos, NodeOver.Bounds.Bottom),
                     new Point(RightPos, NodeOver.Bounds.Bottom));
        }

        /// <summary>
        /// Top-edge marker for non-leaf nodes, drawn with the same geometry as
        /// DrawLeafTopPlaceholders. It is used both for the top-third case and for the first-child
        /// bottom-third case.
        /// </summary>
        private void DrawFolderTopPlaceholders(TreeNode NodeOver)
        {
            Graphics g = treeViewMenu.CreateGraphics();
            int NodeOverImageWidth = treeViewMenu.ImageList.Images[NodeOver.ImageIndex].Size.Width + 8;
            int Pos = NodeOver.Bounds.Left - NodeOverImageWidth;
            int RightPos = treeViewMenu.Width - 4;

            // Le variabili sotto definiscono il punto inserimento:
            // Es.: UpNode= vista la punta della freccia.
            Point[] UpNode = {new Point(Pos,NodeOver.Bounds.Top-4),
                            new Point(Pos,NodeOver.Bounds.Top+4),
                            new Point(Pos+4,NodeOver.Bounds.Y),
                            new Point(Pos+4,NodeOver.Bounds.Top-1),
                            new Point(Pos,NodeOver.Bounds.Top-5)};
            Point[] DownNode = {new Point(RightPos,NodeOver.Bounds.Top-4),
                            new Point(RightPos,NodeOver.Bounds.Top+4),
                            new Point(RightPos-4,NodeOver.Bounds.Y),
                            new Point(RightPos-4,NodeOver.Bounds.Top-1),
                            new Point(RightPos,NodeOver.Bounds.Top-5)};
            // Disegniamo:
            g.FillPolygon(System.Drawing.Brushes.Black, UpNode);
            g.FillPolygon(System.Drawing.Brushes.Black, DownNode);
            g.DrawLine(new Pen(Color.Black, 2), new Point(Pos, NodeOver.Bounds.Top),
                       new Point(RightPos, NodeOver.Bounds.Top));
        }

        /// <summary>
        /// Marks a drop into an empty folder with a single arrowhead pointing at the folder text
        /// from 6 pixels to its right, centred vertically on the row.
        /// </summary>
        private void DrawAddToFolderPlaceholder(TreeNode NodeOver)
        {
            Graphics g = treeViewMenu.CreateGraphics();
            int Pos = NodeOver.Bounds.Right + 6;
            // Le variabili sotto definiscono il punto inserimento:
            // Es.: RightNode= vista la punta della freccia.
            Point[] RightNode = { new Point(Pos ,NodeOver.Bounds.Y+NodeOver.Bounds.Height/2+4),
                              new Point(Pos ,NodeOver.Bounds.Y+NodeOver.Bounds.Height/2+4),
                              new Point(Pos-4,NodeOver.Bounds.Y+NodeOver.Bounds.Height/2),
                              new Point(Pos-4,NodeOver.Bounds.Y+NodeOver.Bounds.Height/2-1),
                              new Point(Pos,NodeOver.Bounds.Y+NodeOver.Bounds.Height/2-5)};
            // The tree is repainted after the graphics object is created but before the arrow is
            // filled, so the arrow lands on a freshly cleared control.
            this.Refresh();
            g.FillPolygon(System.Drawing.Brushes.Black, RightNode);
        }

        /// <summary>
        /// Builds NewNodeMap as root-first indices joined by '|', with the last entry as the
        /// insertion index. For a node at index 2 under a parent at index 1 under root node 0,
        /// false gives "0|1|2" and true gives "0|1|3".
        /// </summary>
        private void SetNewNodeMap(TreeNode tnNode, bool boolBelowNode)
        // Viene memorizzata la gerarchia dell'item, la posizione da inserire
        // prima o sotto e fin sopra la node superiore (parent) fino alla root.
        {
            // NewNodeMap is reused between calls and is emptied first. Only the final index is
            // shifted for a below insertion, since the buffer is never empty once the loop runs
            // and every ancestor is written with its own index.
            NewNodeMap.Length = 0;
            if (boolBelowNode)
            {
                NewNodeMap.Insert(0, tnNode.Index + 1);
            }
            else
            {
                NewNodeMap.Insert(0, tnNode.Index);
            }
            TreeNode tnCurrentNode = tnNode;
            // Each ancestor's index plus '|' is prepended, so the string grows to the left until a
            // root-level node is reached.
            while (tnCurrentNode.Parent != null)
            {
                tnCurrentNode = tnCurrentNode.Parent;
                if ((NewNodeMap.Length == 0) && (boolBelowNode == true))
                {
                    NewNodeMap.Insert(0, (tnCurrentNode.Index + 1) + "|");
                }
                else
                {
                    NewNodeMap.Insert(0, tnCurrentNode.Index + "|");
                }
            }
        }


        /// <summary>
        /// Compares the newly built path with the stored one. On a change it copies the new path
        /// into NodeMap, which DragDrop reads when the drop happens.
        /// </summary>
        private bool SetMapsEqual()
        {
            if (NewNodeMap.ToString() == NodeMap)
            {
                return true;
            }
            else
            {
                NodeMap = NewNodeMap.ToString();
                return false;
            }
        }

        /// <summary>
        /// Draws each tab header itself. The selected tab gets a gray fill and red text; the others
        /// get the default background and their ForeColor. All headers use bold 10-pixel Arial
        /// centred in the tab rectangle.
        /// </summary>
        private void tabConsole_DrawItem(object sender, DrawItemEventArgs e)
        {
            // Disegna il testo dei tab con colore e font customizzato
            Graphics g = e.Graphics;
            Brush _textBrush;

            // Get the item from the collection.
            TabPage _tabPage = tabConsole.TabPages[e.Index];

            // Get the real bounds for the tab rectangle.
            Rectangle _tabBounds = tabConsole.GetTabRect(e.Index);

            // Compared with ==, so the selected style applies only when State equals Selected with
            // no other flag set.
            if (e.State == DrawItemState.Selected)
            {
                // Draw a different background color, and don't paint a focus rectangle.
                _textBrush = new SolidBrush(System.Drawing.Color.Red);
                g.FillRectangle(System.Drawing.Brushes.Gray, e.Bounds);
            }
            else
            {
                _textBrush = new SolidBrush(e.ForeColor);
                e.DrawBackground();
            }

            // Use our own font.
            Font _tabFont = new Font("Arial", 10.0f, FontStyle.Bold, GraphicsUnit.Pixel);
            StringFormat _stringFlags = new StringFormat();

            _stringFlags.Alignment = StringAlignment.Center;
            _stringFlags.LineAlignment = StringAlignment.Center;

            using (StringFormat _drawFlags = new StringFormat(_stringFlags))
                g.DrawString(_tabPage.Text, _tabFont, _textBrush, _tabBounds, _drawFlags);
            _stringFlags.Dispose();
            _tabFont.Dispose();
            _textBrush.Dispose();
        }

        private void dataGridViewReg_CellContentClick_1(object sender, DataGridViewCellEventArgs e)
        {

        }

        /// <summary>
        /// Lets the user pick one or more .reg files, copies each into the shared Registry folder
        /// and adds its final name to the registry grid.
        /// </summary>
        private void buttonRegAdd_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFileDialog1 = new OpenFileDialog()
            {
                FileName = "Select a registry file",
                Filter = "Registry (*.reg)|*.reg",
                Title = "Open registry file",
                Multiselect = true
            };

            try
            {
                if (openFileDialog1.ShowDialog() == DialogResult.OK)
                {
                    // 1. ID del container corrente con il quale caricare
                    string currentContainerId = "0";
                    // When the combo box is bound to a table, SelectedValue can be a DataRowView,
                    // and the ConfigurationId column is read from it. Otherwise the value's string
                    // form is used as the id.
                    if (comboBoxConfiguration.SelectedIndex != -1 && comboBoxConfiguration.SelectedValue != null)
                    {
                        var dataRow = comboBoxConfiguration.SelectedValue as System.Data.DataRowView;
                        if (dataRow != null)
                            currentContainerId = dataRow["ConfigurationId"].ToString();
                        else
                            currentContainerId = comboBoxConfiguration.SelectedValue.ToString();
                    }
                    // Falls back to container "0" when no id was found or when the text is only a
                    // DataRowView type name rather than an id.
                    if (string.IsNullOrEmpty(currentContainerId) || currentContainerId.Contains("DataRowView"))
                        currentContainerId = "0";

                    // 2. Carica l'XML esistente
                    string xmlPath = System.IO.Path.Combine(configDir, settingsFileName);
                    XmlDocument xmlDoc = new XmlDocument();
                    // A missing or zero-length settings file stops the whole operation before any
                    // file is copied.
                    if (System.IO.File.Exists(xmlPath) && new System.IO.FileInfo(xmlPath).Length > 0)
                    {
                        xmlDoc.Load(xmlPath);
                    }
                    else
                    {
                        LogWriter.LogWrite(LogType.Error, "RegistryAdd: XML settings file missing.");
                        return;
                    }

                    // 3. Individua il <Settings>
                    XmlNode setNode = xmlDoc.DocumentElement?.SelectSingleNode($"Settings[@containerId='{currentContainerId}']");
                    // The XPath picks a Settings child of the root whose containerId attribute
                    // equals the id, e.g. Settings[@containerId='3']. If none matches, nothing is
                    // copied.
                    if (setNode == null)
                    {
                        LogWriter.LogWrite(LogType.Error, $"RegistryAdd: Container ID [{currentContainerId}] not found in XML.");
                        return;
                    }

                    // 4. Directory di destinazione condivisa (Path01/Registry)
                    string basePath = configPathDirectory ?? configDir;
                    // configPathDirectory wins when it is non-null, otherwise configDir is used.
                    // The Registry subfolder is created the first time it is needed.
                    string destDir = System.IO.Path.Combine(basePath, "Registry");
                    if (!System.IO.Directory.Exists(destDir))
                        System.IO.Directory.CreateDirectory(destDir);

                    foreach (var filePath in openFileDialog1.FileNames)
                    {
                        try
                        {
                            System.IO.FileInfo fi = new System.IO.FileInfo(filePath);
                            // Files larger than 110,000,000 bytes are skipped without a message or
                            // log entry.
                            if (fi.Length > 110000000) // Oltre 110 MB
                            {
                                continue;
                            }

                            // The extension test ignores case, so .REG files are accepted as well.
                            if (fi.Extension.Equals(".reg", StringComparison.OrdinalIgnoreCase))
                            {
                                string regFile = fi.Name;
                                string destRegFile = System.IO.Path.Combine(destDir, regFile);

                                // GLI ".reg" devono continuare ad essere rinominati
                                if (System.IO.File.Exists(destRegFile))
                                {
                                    // On a name clash the user decides. Yes overwrites the
                                    // existing copy; No, the default button, appends the container
                                    // id, so setup.reg for container 3 becomes setup_3.reg.
                                    string baseName = System.IO.Path.GetFileNameWithoutExtension(fi.Name);
                                    string extension = System.IO.Path.GetExtension(fi.Name);
                                    string renamedFileName = baseName + "_" + currentContainerId + extension;
                                    
                                    // DefaultDesktopOnly shows the message box on the active
                                    // desktop.
                                    DialogResult userChoice = System.Windows.Forms.MessageBox.Show(
                                        $"Esiste già un file con lo stesso nome ('{fi.Name}') in una delle configurazioni presenti.\n\n" +
                                        $"Vuoi sostituirlo?\n\n" +
                                        $"Se rispondi NO, il file verrà rinominato in: '{renamedFileName}'", 
                                        "Attenzione - File Esistente", 
                                        MessageBoxButtons.YesNo,
                                        MessageBoxIcon.Warning, 
                                        MessageBoxDefaultButton.Button2, 
                                        MessageBoxOptions.DefaultDesktopOnly);

                                    if (userChoice == DialogResult.No)
                                    {
                                        regFile = renamedFileName;
                                        destRegFile = System.IO.Path.Combine(destDir, regFile);
                                    }
                                }

                                // Copy is called with overwrite set, so a Yes answer replaces the
                                // file. A renamed target that already exists is replaced too.
                                System.IO.File.Copy(fi.FullName, destRegFile, true);

                                // Aggiorna la Griglia in tempo reale
                                AggiungiNuovoFileAllaGrigliaRegistry(regFile);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Each file has its own try/catch: a failing file is logged with its
                            // path and full exception, and the remaining selections are still
                            // processed.
                            LogWriter.LogWrite(LogType.Error, "RegistryAdd: file copy/XML error for: " + filePath + " : " + ex.ToString());
                        }
                    }

                    // 6. Salva il documento
                    xmlDoc.Save(xmlPath);
                }
            }
            catch (Exception ex)
            {
                // Errors outside the per-file loop, e.g. from loading the settings XML, end the
                // whole operation and are only logged with their message.
                LogWriter.LogWrite(LogType.Error, "RegistryAdd: general error: " + ex.Message);
            }
        }

/// <summary>
/// Script version of the registry add. It offers .ps1, .cmd, .bat and .vbs files, copies them into
/// the shared Script folder and adds each final name to the script grid.
/// </summary>
private void buttonScriptAdd_Click(object sender, EventArgs e)
{
    OpenFileDialog openFileDialog1 = new OpenFileDialog()
    {
        FileName = "Select a script file",
        Filter = "Scripts (*.ps1;*.cmd;*.bat;*.vbs)|*.ps1;*.cmd;*.bat;*.vbs",
        Title = "Open script file",
        Multiselect = true
    };

    try
    {
        if (openFileDialog1.ShowDialog() == DialogResult.OK)
        {
            // 1. ID del container corrente
            string currentContainerId = "0";
            if (comboBoxConfiguration.SelectedIndex != -1 && comboBoxConfiguration.SelectedValue != null)
            {
                var dataRow = comboBoxConfiguration.SelectedValue as System.Data.DataRowView;
                if (dataRow != null)
                    currentContainerId = dataRow["ConfigurationId"].ToString();
                else
                    currentContainerId = comboBoxConfiguration.SelectedValue.ToString();
            }
            if (string.IsNullOrEmpty(currentContainerId) || currentContainerId.Contains("DataRowView"))
                currentContainerId = "0";

            // 2. Caricamento XML
            string xmlPath = System.IO.Path.Combine(configDir, settingsFileName);
            XmlDocument xmlDoc = new XmlDocument();
            // A missing settings file or Settings element returns here without logging, unlike the
            // registry add.
            if (System.IO.File.Exists(xmlPath) && new System.IO.FileInfo(xmlPath).Length > 0)
                xmlDoc.Load(xmlPath);
            else
                return;

            // 3. Individua il nodo sotto <Settings> per questo Container
            XmlNode setNode = xmlDoc.DocumentElement?.SelectSingleNode($"Settings[@containerId='{currentContainerId}']");
            if (setNode == null)
                return;

            // 4. Destina file alla cartella condivisa (Path01/Script)
            string basePath = configPathDirectory ?? configDir;
            string destDir = System.IO.Path.Combine(basePath, "Script");
            if (!System.IO.Directory.Exists(destDir))
                System.IO.Directory.CreateDirectory(destDir);

            foreach (var filePath in openFileDialog1.FileNames)
            {
                try
                {
                    System.IO.FileInfo fi = new System.IO.FileInfo(filePath);
                    // Same 110,000,000-byte limit as the other add handlers. There is no extension
                    // check here, so every file the dialog returns is copied.
                    if (fi.Length > 110000000)
                    {
                        continue;
                    }

                    string scriptFile = fi.Name;
                    string destScriptFile = System.IO.Path.Combine(destDir, scriptFile);

                    // Se esiste già, sostituisce o rinomina lo script
                    if (System.IO.File.Exists(destScriptFile))
                    {
                        string baseName = System.IO.Path.GetFileNameWithoutExtension(fi.Name);
                        string extension = System.IO.Path.GetExtension(fi.Name);
                        // The clash rule matches the registry add: No renames to
                        // name_containerId.ext, so init.ps1 for container 2 becomes init_2.ps1,
                        // and Yes overwrites.
                        string renamedFileName = baseName + "_" + currentContainerId + extension;

                        DialogResult userChoice = System.Windows.Forms.MessageBox.Show(
                            "Esiste già un file con lo stesso nome ('" + fi.Name + "') in una delle configurazioni presenti.\n\n" +
                            "Vuoi sostituirlo?\n\n" +
                            "Se rispondi NO, il file verrà rinominato in: '" + renamedFileName + "'",
                            "Attenzione - Script Esistente",
                            MessageBoxButtons.YesNo,
                            MessageBoxIcon.Warning,
                            MessageBoxDefaultButton.Button2,
                            MessageBoxOptions.DefaultDesktopOnly);

                        if (userChoice == DialogResult.No)
                        {
                            scriptFile = renamedFileName;
                            destScriptFile = System.IO.Path.Combine(destDir, scriptFile);
                        }
                    }

                    // The copy overwrites whatever sits at the chosen target before the name is
                    // added to the grid.
                    System.IO.File.Copy(fi.FullName, destScriptFile, true);

                    // Aggiunta in tempo reale
                    AggiungiNuovoFileAllaGrigliaScript(scriptFile);
                }
                catch (Exception ex)
                {
                    LogWriter.LogWrite(LogType.Error, "ScriptAdd error: " + ex.ToString());
                }
            }
            xmlDoc.Save(xmlPath);
        }
    }
    catch (Exception ex)
    {
        LogWriter.LogWrite(LogType.Error, "ScriptAdd general error: " + ex.Message);
    }
}

        /// <summary>
        /// Removes every ticked row from the script grid. For each one it counts the Script entries
        /// with that File value in the settings XML on disk and logs whether the physical file is
        /// still used by other configurations.
        /// </summary>
        private void buttonScriptDelete_Click(object sender, EventArgs e)
        {
            try
            {
                string xmlPath = System.IO.Path.Combine(configDir, settingsFileName);
                XmlDocument doc = new XmlDocument();

                // Carica documento all'inizio
                if (System.IO.File.Exists(xmlPath) && new System.IO.FileInfo(xmlPath).Length > 0)
                {
                    doc.Load(xmlPath);
                }

                // iterazione con cancellazione
                for (int y = dataGridViewScript.Rows.Count - 1; y >= 0; y--)
                {
                    // Rows are walked from last to first, so RemoveAt does not shift rows that
                    // have not been visited yet. The grid's new-row placeholder is skipped.
                    if (dataGridViewScript.Rows[y].IsNewRow) continue;

                    var rowScript = dataGridViewScript.Rows[y];
                    var checkCell = rowScript.Cells["columnScriptSelect"] as DataGridViewCheckBoxCell;

                    // A cell whose Value is null counts as unticked; a non-null value is cast to
                    // bool.
                    if (checkCell != null && checkCell.Value != null && (bool)checkCell.Value)
                    {
                        string scriptFile = getCellValue(rowScript.Cells["columnScriptFile"]);
                        LogWriter.LogWrite("Script removal request: " + scriptFile);

                        // Removes the row in the grid
                        dataGridViewScript.Rows.RemoveAt(y);

                        if (!string.IsNullOrEmpty(scriptFile))
                        {
                            try
                            {
                                // Checks how many other active XML configurations use the same script
                                int usageCount = 0;
                                if (doc.DocumentElement != null)
                                {
                                    // Counts Script elements anywhere in the document whose File
                                    // child equals the name. The XML comes from disk, so the
                                    // configuration whose row was just removed still adds one
                                    // reference.
                                    var refs = doc.DocumentElement.SelectNodes($".//Script[File='{scriptFile}']");
                                    if (refs != null) usageCount = refs.Count;
                                }

                                // At most one reference means no other configuration uses the
                                // file. A missing or empty settings file leaves the count at 0 and
                                // also takes this branch.
                                if (usageCount <= 1)
                                {
                                    System.IO.FileInfo fi = new System.IO.FileInfo(Path.Combine(configDir + "\\Script\\", scriptFile));
                                    if (fi.Exists)
                                    {
                                        LogWriter.LogWrite("ScriptDelete: PHYSICAL FILE SCHEDULED FOR DELETION because it is not used by other configurations: " + fi.Name);
                                    }
                                }
                                else
                                {
                                    // usageCount - 1 leaves out the current configuration's own
                                    // reference from the number reported.
                                    LogWriter.LogWrite($"ScriptDelete: Physical file KEPT on disk. It is referenced in {usageCount - 1} other configurations. File: {scriptFile}");
                                }
                            }
                            catch (Exception ex)
                            {
                                LogWriter.LogWrite(LogType.Error, "ScriptDelete: file delete error for: " + scriptFile + " : " + ex.ToString());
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

        /// <summary>
        /// Registry version of the script delete. It uses the same backwards walk over ticked rows
        /// and the same count-and-log logic, here over Registry elements and the Registry folder
        /// under configDir.
        /// </summary>
        private void buttonRegDelete_Click(object sender, EventArgs e)
        {
            try
            {
                string xmlPath = System.IO.Path.Combine(configDir, settingsFileName);
                XmlDocument doc = new XmlDocument();

                // Carica documento all'inizio
                if (System.IO.File.Exists(xmlPath) && new System.IO.FileInfo(xmlPath).Length > 0)
                {
                    doc.Load(xmlPath);
                }

                // Itera con cancellazione
                for (int y = dataGridViewReg.Rows.Count - 1; y >= 0; y--)
                {
                    if (dataGridViewReg.Rows[y].IsNewRow) continue;

                    var rowReg = dataGridViewReg.Rows[y];
                    var checkCell = rowReg.Cells["columnRegSelect"] as DataGridViewCheckBoxCell;

                    if (checkCell != null && checkCell.Value != null && (bool)checkCell.Value)
                    {
                        string regFile = getCellValue(rowReg.Cells["columnRegFile"]);
                        LogWriter.LogWrite("Richiesta rimozione registro: " + regFile);

                        // Rimuove la riga dalla griglia
                        dataGridViewReg.Rows.RemoveAt(y);

                        if (!string.IsNullOrEmpty(regFile))
                        {
                            try
                            {
                                // Verifica se il file fisico è referenziato da altre configurazioni nell'XML documento globale
                                int usageCount = 0;
                                if (doc.DocumentElement != null)
                                {
                                    // Counts Registry elements whose File child matches, anywhere
                                    // in the on-disk document; the configuration being edited is
                                    // still included in that count.
                                    var refs = doc.DocumentElement.SelectNodes($".//Registry[File='{regFile}']");
                                    if (refs != null) usageCount = refs.Count;
                                }

                                // Se il file esiste referenziato anche in altri container diversi, non consente l'eliminazione fisica
                                if (usageCount <= 1)
                                {
                                    System.IO.FileInfo fi = new System.IO.FileInfo(Path.Combine(configDir + "\\Registry\\", regFile));
                                    if (fi.Exists)
                                    {
                                        LogWriter.LogWrite("RegistryDelete: PHYSICAL FILE SCHEDULED FOR DELETION because it is not used by other configurations: " + fi.Name);
                                    }
                                }
                                else
                                {
                                    LogWriter.LogWrite($"RegistryDelete: Physical file KEPT on disk. It is referenced in {usageCount - 1} other configurations. File: {regFile}");
                                }
                            }
                            catch (Exception ex)
                            {
                                LogWriter.LogWrite(LogType.Error, "ScriptAdd: file delete error for: " + regFile + " : " + ex.ToString());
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

        /// <summary>
        /// Saving is delegated to ExecuteSaveAll, which receives labelStatus.
        /// </summary>
        private void buttonSave_Click(object sender, EventArgs e)
        {
            ExecuteSaveAll(this.labelStatus);
        }
        /// <summary>
        /// On close, releases the lock for this client by passing the trimmed local IP from TCPSync
        /// and serverIp to unlockFileAndServer. Any failure is logged so closing the form is not
        /// interrupted.
        /// </summary>
        private void FormConsoleClose(object sender, FormClosedEventArgs e)
        {
            try
            {
                string clientIp = TCPSync.GetLocalIPAddress().Trim();
                unlockFileAndServer(clientIp, serverIp);
            }
            catch (Exception ex)
            {
                LogWriter.LogWrite(LogType.Error, $"Un-Lock Lock file write error: {ex.Message}");
            }
        }

        private void buttonRefreshFiles_Click(object sender, EventArgs e)
        {
            // Reloads the files configuration through loadFilesCfg.
            loadFilesCfg();
        }

        /// <summary>
        /// General-file version of the registry and script adds. It accepts any file type, copies
        /// each into the shared Files folder and adds its final name to the files grid.
        /// </summary>
        private void buttonAddFiles_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFileDialog1 = new OpenFileDialog()
            {
                FileName = "Select a file",
                Filter = "File max. size 10 MB (*.*)|*.*",
                Title = "Open file",
                Multiselect = true
            };

            try
            {
                if (openFileDialog1.ShowDialog() == DialogResult.OK)
                {
                    // 1. Ottiene l'ID del container corrente
                    string currentContainerId = "0";
                    if (comboBoxConfiguration.SelectedIndex != -1 && comboBoxConfiguration.SelectedValue != null)
                    {
                        var dataRow = comboBoxConfiguration.SelectedValue as System.Data.DataRowView;
                        if (dataRow != null)
                            currentContainerId = dataRow["ConfigurationId"].ToString();
                        else
                            currentContainerId = comboBoxConfiguration.SelectedValue.ToString();
                    }
                    if (string.IsNullOrEmpty(currentContainerId) || currentContainerId.Contains("DataRowView"))
                        currentContainerId = "0";

                    // 2. Carica l'XML esistente
                    string xmlPath = System.IO.Path.Combine(configDir, settingsFileName);
                    XmlDocument xmlDoc = new XmlDocument();
                    if (System.IO.File.Exists(xmlPath) && new System.IO.FileInfo(xmlPath).Length > 0)
                    {
                        xmlDoc.Load(xmlPath);
                    }
                    else
                    {
                        return;
                    }

                    // 3. Individua il <Settings> per il Container ID specificato
                    XmlNode setNode = xmlDoc.DocumentElement?.SelectSingleNode($"Settings[@containerId='{currentContainerId}']");
                    if (setNode == null)
                    {
                        return;
                    }

                    // 4. Directory di destinazione condivisa
                    string basePath = configPathDirectory ?? configDir;
                    string destDir = System.IO.Path.Combine(basePath, "Files");
                    if (!System.IO.Directory.Exists(destDir))
                        System.IO.Directory.CreateDirectory(destDir);

                    foreach (var filePath in openFileDialog1.FileNames)
                    {
                        try
                        {
                            System.IO.FileInfo fi = new System.IO.FileInfo(filePath);
                            // Files above 110,000,000 bytes are skipped silently, as in the
                            // registry and script adds.
                            if (fi.Length > 110000000) // Oltre 110 MB
                            {
                                continue;
                            }

                            string shortFileName = fi.Name;
                            string destFilePath = System.IO.Path.Combine(destDir, shortFileName);

                            // Gestione dei conflitti sui file (nessuna sovrascrittura silente)
                            if (System.IO.File.Exists(destFilePath))
                            {
                                string baseName = System.IO.Path.GetFileNameWithoutExtension(fi.Name);
                                string extension = System.IO.Path.GetExtension(fi.Name);
                                // No existing file is replaced without asking. On a clash, No
                                // stores the copy as name_containerId.ext, e.g. notes.txt for
                                // container 5 becomes notes_5.txt, while Yes overwrites.
                                string renamedFileName = baseName + "_" + currentContainerId + extension;

                                DialogResult userChoice = System.Windows.Forms.MessageBox.Show(
                                    "Esiste già un file con lo stesso nome ('" + fi.Name + "') in una delle configurazioni presenti.\n\n" +
                                    "Vuoi sostituirlo?\n\n" +
                                    "Se rispondi NO, il file verrà rinominato in: '" + renamedFileName + "'",
                                    "Attenzione - File Esistente",
                                    MessageBoxButtons.YesNo,
                                    MessageBoxIcon.Warning,
                                    MessageBoxDefaultButton.Button2,
                                    MessageBoxOptions.DefaultDesktopOnly);

                                if (userChoice == DialogResult.No)
                                {
                                    shortFileName = renamedFileName;
                                    destFilePath = System.IO.Path.Combine(destDir, shortFileName);
                                }
                            }

                            // The copy overwrites its target, and the grid gets the stored name,
                            // which may be the renamed one.
                            System.IO.File.Copy(fi.FullName, destFilePath, true);

                            // 7. Aggiunta in tempo reale
                            AggiungiNuovoFileAllaGrigliaFiles(shortFileName);
                        }
                        catch (Exception ex)
                        {
                            // A failure on one file is logged with its full exception, and the
                            // loop moves on to the next selection.
                            LogWriter.LogWrite(LogType.Error, "FilesAdd error: " + ex.ToString());
                        }
                    }

                    // 8. Salva il documento
                    xmlDoc.Save(xmlPath);
                }
            }
            catch (Exception ex)
            {
                // Errors around the loop, such as a settings file that fails to load, abort the
                // operation and are logged with their message only.
                LogWriter.LogWrite(LogType.Error, "FilesAdd general error: " + ex.Message);
            }
        }
    }
}
