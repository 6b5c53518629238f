/*
 * Runs a modal dialog that edits two things side by side: a configurations DataTable passed in by
 * the caller, and an agents XML file loaded into memory. The list box is bound straight to the
 * caller's table, so adding, cloning, renaming and deleting rows change that table at once. Each
 * agent in the grid is an AgentDisplayItem that keeps a reference to its own XElement, and edits,
 * assignments and removals are written into that in-memory XDocument as they happen. The XML file
 * is only written to disk by Save. Clone and rename also record name mappings in two public
 * dictionaries, which the caller can read after the dialog closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

namespace BrineRio
{
    /// <summary>
    /// Dialog that manages configurations and assigns agents to them. A configuration row with a
    /// null ConfigurationId has not been given an id yet. Agents assigned to such a row hold
    /// ContainerId -1 and refer to it by name instead.
    /// </summary>
    public class ManageContainer : Form
    {
        /// <summary>
        /// Form width in collapsed mode. buttonViewMore_Click toggles between this width and
        /// _extendedWidth.
        /// </summary>
        private readonly int _normalWidth = 600;
        /// <summary>
        /// Form width in expanded mode, when the grid is widened to 980 and the extra agent columns
        /// are shown.
        /// </summary>
        private readonly int _extendedWidth = 1180;
        /// <summary>
        /// True while the extra columns are shown. buttonViewMore_Click flips it before it reads
        /// it.
        /// </summary>
        private bool _isExtended = false;

        /// <summary>
        /// The caller's configurations table, used here by reference and not copied. Every row
        /// change made in this dialog lands directly in it, including when the dialog is cancelled.
        /// </summary>
        private System.Data.DataTable _dt;
        /// <summary>
        /// Maps a cloned configuration's new name to the name of the row it was copied from,
        /// compared without regard to case. buttonRename_Click moves the key when a clone is
        /// renamed, so an entry always carries the clone's latest name.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, string> ClonedContainers { get; private set; } = new System.Collections.Generic.Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Maps an existing configuration's old name to its new name, without regard to case.
        /// Renaming X to Y and then Y to Z leaves two entries, X→Y and Y→Z, and does not merge them
        /// into one.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, string> RenamedContainers { get; private set; } = new System.Collections.Generic.Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private string _agentsFilePath;
        /// <summary>
        /// Stays null when the agents file does not exist or fails to load. In that case
        /// buttonSave_Click skips writing XML.
        /// </summary>
        private XDocument _docAgents;
        /// <summary>
        /// The grid's data source. Deleting configurations checks it for assigned agents, and
        /// renaming walks it to update name-based assignments.
        /// </summary>
        private BindingList<AgentDisplayItem> _agentsBindingList;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ListBox listBoxConfigs;
        private System.Windows.Forms.TextBox textBoxNewName;
        private System.Windows.Forms.Button buttonAdd;
        private System.Windows.Forms.Button buttonDelete;
        private System.Windows.Forms.Button buttonSave;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Label labelList;
        private System.Windows.Forms.Label labelNew;
        private System.Windows.Forms.DataGridView dataGridViewAgents;
        private System.Windows.Forms.Label labelAgents;
        private System.Windows.Forms.Button buttonAssignContainer;
        private System.Windows.Forms.Button buttonClone;
        private System.Windows.Forms.Button buttonViewMore;
        private System.Windows.Forms.Button buttonRename;
        private System.Windows.Forms.Label labelInfoAgents;
        private System.Windows.Forms.Button buttonDeleteAgent;

        /// <summary>
        /// InitializeComponent must run first because every later line uses its controls. _dt must
        /// be set before LoadAgentsData, which reads valid names and ids from it.
        /// </summary>
        public ManageContainer(System.Data.DataTable dt, string agentsFilePath)
        {
            this.InitializeComponent();
            this._dt = dt;
            this._agentsFilePath = agentsFilePath;

            this.Width = _normalWidth;

            // Writes each finished cell edit back into the agent's XML node.
            this.dataGridViewAgents.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.DataGridViewAgents_CellEndEdit);
            // Owner-draw mode with a fixed 18-pixel row lets ListBoxConfigs_DrawItem put the name
            // on the left and the id on the right of each row.
            this.listBoxConfigs.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.listBoxConfigs.ItemHeight = 18;
            this.listBoxConfigs.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.ListBoxConfigs_DrawItem);

            // Link ListBox directly to the master DataTable
            this.listBoxConfigs.DataSource = this._dt;
            // Because the source is a DataTable, each list item is a DataRowView. The handlers
            // below cast SelectedItem to that type.
            this.listBoxConfigs.DisplayMember = "ConfigurationName";

            // Builds the binding list and sets up the grid columns. The editing handlers are
            // attached afterwards, once the columns exist.
            LoadAgentsData();

            this.dataGridViewAgents.EditingControlShowing += new System.Windows.Forms.DataGridViewEditingControlShowingEventHandler(this.DataGridViewAgents_EditingControlShowing);
            this.dataGridViewAgents.CurrentCellDirtyStateChanged += new System.EventHandler(this.DataGridViewAgents_CurrentCellDirtyStateChanged);
        }

        /// <summary>
        /// Paints one configuration row: the name at the left, and a right-aligned tag at the right
        /// that reads "Default" or "ID: n". Any exception is shown in a message box rather than
        /// thrown out of the paint path.
        /// </summary>
        private void ListBoxConfigs_DrawItem(object sender, System.Windows.Forms.DrawItemEventArgs e)
        {
            try
            {
                // Owner-draw can ask for index -1, for example in an empty list. That index, and
                // any index past the end, draws nothing.
                if (e.Index < 0 || e.Index >= ((System.Windows.Forms.ListBox)sender).Items.Count) return;

                System.Windows.Forms.ListBox lb = (System.Windows.Forms.ListBox)sender;
                System.Data.DataRowView rowView = (System.Data.DataRowView)lb.Items[e.Index];

                // Ignore deleted or detached rows to keep the UI clean
                if (rowView.Row == null || rowView.Row.RowState == System.Data.DataRowState.Deleted || rowView.Row.RowState == System.Data.DataRowState.Detached)
                {
                    return;
                }

                string name = rowView["ConfigurationName"]?.ToString() ?? "";
                // A null id is a DBNull value whose ToString gives an empty string. Both that case
                // and an id of 0 are labelled "Default" by the check below. For example, an id of
                // 12 is shown as "ID: 12", while a newly added row with no id also shows
                // "Default".
                string idObj = rowView["ConfigurationId"]?.ToString() ?? "0";

                if (idObj == "0" || string.IsNullOrEmpty(idObj))
                {
                    idObj = "Default";
                }
                else
                {
                    idObj = $"ID: {idObj}";
                }

                e.DrawBackground();

                // Selected rows use the highlight text colour so the text stays readable on the
                // highlight background that DrawBackground paints.
                System.Drawing.Brush textBrush = (e.State & System.Windows.Forms.DrawItemState.Selected) == System.Windows.Forms.DrawItemState.Selected ? System.Drawing.SystemBrushes.HighlightText : System.Drawing.SystemBrushes.ControlText;

                // Both strings are drawn in a 10-point font built from the item's font family. The
                // using block disposes that font after each item is painted.
                using (System.Drawing.Font customFont = new System.Drawing.Font(e.Font.FontFamily, 10f, e.Font.Style))
                {
                    // 1. Dibujar el nombre de la configuración
                    e.Graphics.DrawString(name, customFont, textBrush, new System.Drawing.PointF(5, e.Bounds.Y + 1));

                    // 2. Dibujar el ID alineado a la derecha
                    System.Drawing.StringFormat format = new System.Drawing.StringFormat
                    {
                        Alignment = System.Drawing.StringAlignment.Far,
                        LineAlignment = System.Drawing.StringAlignment.Center
                    };

                    // The rectangle is 10 pixels narrower than the item, so the right-aligned id
                    // keeps a small margin from the edge.
                    System.Drawing.RectangleF idBounds = new System.Drawing.RectangleF(e.Bounds.X, e.Bounds.Y, e.Bounds.Width - 10, e.Bounds.Height);
                    e.Graphics.DrawString(idObj, customFont, textBrush, idBounds, format);
                }

                // Draws the focus rectangle only when the item has focus, as DrawItemEventArgs
                // decides.
                e.DrawFocusRectangle();
            }
            catch (System.Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Error drawing ListBox items: " + ex.Message, "ERROR");
            }
        }

        /// <summary>
        /// Only the notes column gets a multiline editor that accepts Return, so Enter adds a line
        /// break there instead of ending the edit.
        /// </summary>
        private void DataGridViewAgents_EditingControlShowing(object sender, System.Windows.Forms.DataGridViewEditingControlShowingEventArgs e)
        {
            if (this.dataGridViewAgents.CurrentCell.OwningColumn.Name == "AgentNotes")
            {
                if (e.Control is System.Windows.Forms.TextBox tb)
                {
                    tb.Multiline = true;
                    tb.AcceptsReturn = true;
                }
            }
        }

        /// <summary>
        /// For the notes column, each change is committed as it is typed and the row is then
        /// resized. This makes wrapped notes grow in height while the user is still typing.
        /// </summary>
        private void DataGridViewAgents_CurrentCellDirtyStateChanged(object sender, System.EventArgs e)
        {
            if (this.dataGridViewAgents.CurrentCell.OwningColumn.Name == "AgentNotes")
            {
                this.dataGridViewAgents.CommitEdit(System.Windows.Forms.DataGridViewDataErrorContexts.Commit);
                this.dataGridViewAgents.AutoResizeRow(this.dataGridViewAgents.CurrentCell.RowIndex, System.Windows.Forms.DataGridViewAutoSizeRowMode.AllCells);
            }
        }

        /// <summary>
        /// Gives the caller the agent items after the dialog closes, including any ContainerId
        /// changes made here.
        /// </summary>
        public BindingList<AgentDisplayItem> ActiveAgents
        {
            get { return _agentsBindingList; }
        }

        /// <summary>
        /// Rebuilds the agent list from the XML file. For each Agent element it reads the fields,
        /// works out whether the agent is online, and resolves its configuration id against _dt. A
        /// missing file gives an empty grid. An error while loading is shown in a message box, and
        /// the grid is still bound to whatever was added before the error.
        /// </summary>
        private void LoadAgentsData()
        {
            this._agentsBindingList = new BindingList<AgentDisplayItem>();

            if (File.Exists(_agentsFilePath))
            {
                try
                {
                    this._docAgents = XDocument.Load(_agentsFilePath);
                    if (this._docAgents.Root != null)
                    {
                        // Builds a name-to-id lookup that covers only rows which are not deleted
                        // and have a real id. Two such rows whose names differ only in case make
                        // ToDictionary throw; the catch below then reports the error and the list
                        // stays empty.
                        var validNamesDict = this._dt.AsEnumerable()
                            .Where(row => row.RowState != System.Data.DataRowState.Deleted && row["ConfigurationId"] != System.DBNull.Value)
                            .ToDictionary(
                                row => row["ConfigurationName"].ToString(),
                                row => Convert.ToInt32(row["ConfigurationId"]),
                                StringComparer.OrdinalIgnoreCase
                            );

                        var validIdsList = validNamesDict.Values.ToList();

                        foreach (var agentNode in this._docAgents.Root.Elements("Agent"))
                        {
                            // Missing elements fall back to fixed placeholder strings. DisplayName
                            // later treats "Unknown" and "Unknown IP" as having no value.
                            string ip = agentNode.Element("AgentIp")?.Value ?? "Unknown IP";
                            string fqdn = agentNode.Element("AgentFqdn")?.Value ?? "Unknown";
                            string fqdnManual = agentNode.Element("AgentFqdnManual")?.Value ?? "";
                            string mac = agentNode.Element("MacAddress")?.Value ?? "Unknown";
                            string notes = agentNode.Element("AgentNotes")?.Value ?? "";
                            string lastSync = agentNode.Element("LastSyncRequest")?.Value ?? "Never";

                            bool isOnline = false;
                            if (agentNode.Element("IsOnline") != null)
                            {
                                bool.TryParse(agentNode.Element("IsOnline").Value, out isOnline);
                            }

                            // A stored online flag only counts if the last sync is at most 5
                            // minutes old. For example, a sync at 10:00 checked at 10:07 gives 7
                            // minutes, so the agent is shown as offline. An unparseable sync time
                            // leaves the stored flag as it is.
                            if (isOnline && lastSync != "Never")
                            {
                                if (DateTime.TryParse(lastSync, out DateTime syncTime))
                                {
                                    if ((DateTime.Now - syncTime).TotalMinutes > 5)
                                    {
                                        isOnline = false;
                                    }
                                }
                            }

                            int containerId = 0;
                            // A ContainerId element takes priority. The name is only used when
                            // there is no parseable id, and it is looked up among rows that
                            // already have ids. An unknown name leaves the id at 0.
                            if (agentNode.Element("ContainerId") != null && int.TryParse(agentNode.Element("ContainerId").Value, out int parsedId))
                            {
                                containerId = parsedId;
                            }
                            else if (agentNode.Element("ContainerName") != null)
                            {
                                string oldName = agentNode.Element("ContainerName").Value;
                                if (validNamesDict.TryGetValue(oldName, out int mappedId))
                                {
                                    containerId = mappedId;
                                }
                            }

                            // An id that no longer exists in the table is reset to 0. For example,
                            // ContainerId 7 with no row whose id is 7 becomes 0. This resets the
                            // value shown in the grid only; the XML node keeps 7 until it is
                            // reassigned.
                            if (containerId != 0 && !validIdsList.Contains(containerId))
                            {
                                containerId = 0;
                            }

                            this._agentsBindingList.Add(new AgentDisplayItem
                            {
                                AgentNode = agentNode,
                                ConfigurationsTable = this._dt,
                                ContainerId = containerId,
                                Ip = ip,
                                Fqdn = fqdn,
                                AgentFqdnManual = fqdnManual,
                                IsOnline = isOnline,
                                LastSync = lastSync,
                                MacAddress = mac,
                                AgentNotes = notes
                            });
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error loading agents XML: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }

            // Clearing the data source before setting it again makes the grid regenerate its
            // columns from AgentDisplayItem's browsable properties. The layout code that follows
            // depends on those columns.
            this.dataGridViewAgents.DataSource = null;
            this.dataGridViewAgents.DataSource = this._agentsBindingList;
            ConfiguraAspettoGriglia();
        }

        /// <summary>
        /// Switches between the compact view and the detailed view. The detailed view widens the
        /// form and the grid, doubles the row height from 22 to 44, and shows the online, last
        /// sync, MAC and notes columns. The compact view reverses all of these.
        /// </summary>
        private void buttonViewMore_Click(object sender, EventArgs e)
        {
            _isExtended = !_isExtended;

            if (_isExtended)
            {
                this.buttonViewMore.Text = "View less";
                this.Width = _extendedWidth;
                this.dataGridViewAgents.Width = 980;

                this.dataGridViewAgents.RowTemplate.Height = 44;
                // Setting RowTemplate.Height only affects rows created later, so the rows that
                // already exist are resized one by one.
                foreach (DataGridViewRow row in this.dataGridViewAgents.Rows)
                {
                    row.Height = 44;
                }

                if (this.dataGridViewAgents.Columns["IsOnline"] != null) this.dataGridViewAgents.Columns["IsOnline"].Visible = true;
                if (this.dataGridViewAgents.Columns["LastSync"] != null) this.dataGridViewAgents.Columns["LastSync"].Visible = true;
                if (this.dataGridViewAgents.Columns["MacAddress"] != null) this.dataGridViewAgents.Columns["MacAddress"].Visible = true;
                if (this.dataGridViewAgents.Columns["AgentNotes"] != null) this.dataGridViewAgents.Columns["AgentNotes"].Visible = true;

                // After the fixed 44-pixel height, rows whose notes need more space are grown to
                // fit all their cells.
                this.dataGridViewAgents.AutoResizeRows(DataGridViewAutoSizeRowsMode.AllCells);
            }
            else
            {
                this.buttonViewMore.Text = "View more";
                this.dataGridViewAgents.Width = 403;
                this.Width = _normalWidth;

                this.dataGridViewAgents.RowTemplate.Height = 22;
                foreach (DataGridViewRow row in this.dataGridViewAgents.Rows)
                {
                    row.Height = 22;
                }

                if (this.dataGridViewAgents.Columns["IsOnline"] != null) this.dataGridViewAgents.Columns["IsOnline"].Visible = false;
                if (this.dataGridViewAgents.Columns["LastSync"] != null) this.dataGridViewAgents.Columns["LastSync"].Visible = false;
                if (this.dataGridViewAgents.Columns["MacAddress"] != null) this.dataGridViewAgents.Columns["MacAddress"].Visible = false;
                if (this.dataGridViewAgents.Columns["AgentNotes"] != null) this.dataGridViewAgents.Columns["AgentNotes"].Visible = false;
            }
        }

        /// <summary>
        /// Copies the edited value from the bound item into the agent's XML node. It relies on the
        /// grid having already pushed the edit into the item. Columns not listed in the switch
        /// change only the in-memory item.
        /// </summary>
        private void DataGridViewAgents_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            var row = this.dataGridViewAgents.Rows[e.RowIndex];
            var item = (AgentDisplayItem)row.DataBoundItem;

            if (item == null || item.AgentNode == null) return;

            string editedColumn = this.dataGridViewAgents.Columns[e.ColumnIndex].Name;

            switch (editedColumn)
            {
                case "AgentFqdnManual":
                    UpdateOrCreateXmlElement(item.AgentNode, "AgentFqdnManual", item.AgentFqdnManual ?? "");
                    break;
                case "Fqdn":
                    // An edited hostname is stored twice: the full text as AgentFqdnFull, and the
                    // part before the first dot as AgentFqdn. For example, "srv01.corp.local"
                    // stores "srv01" and "srv01.corp.local". A value with no dot is stored the
                    // same in both.
                    string newFull = item.Fqdn ?? "";
                    string newShort = newFull.Split('.')[0];
                    UpdateOrCreateXmlElement(item.AgentNode, "AgentFqdn", newShort);
                    UpdateOrCreateXmlElement(item.AgentNode, "AgentFqdnFull", newFull);
                    break;
                case "MacAddress":
                    UpdateOrCreateXmlElement(item.AgentNode, "MacAddress", item.MacAddress ?? "");
                    break;
                case "AgentNotes":
                    UpdateOrCreateXmlElement(item.AgentNode, "AgentNotes", item.AgentNotes ?? "");
                    break;
            }
        }

        /// <summary>
        /// Assigns the configuration selected in the list box to the agent on the grid's current
        /// row. Nothing happens unless both an agent and a configuration are selected.
        /// </summary>
        private void buttonAssignContainer_Click(object sender, EventArgs e)
        {
            if (this.dataGridViewAgents.CurrentRow == null || this.listBoxConfigs.SelectedItem == null) return;

            AgentDisplayItem item = (AgentDisplayItem)this.dataGridViewAgents.CurrentRow.DataBoundItem;
            if (item == null) return;

            DataRowView selectedRow = (DataRowView)this.listBoxConfigs.SelectedItem;

            int containerId = 0;
            if (selectedRow["ConfigurationId"] != DBNull.Value)
            {
                containerId = Convert.ToInt32(selectedRow["ConfigurationId"]);
            }
            else
            {
                // A row with no id yet cannot be referenced by id, so -1 marks that the agent
                // refers to the configuration by name.
                containerId = -1;
            }

            string containerName = selectedRow["ConfigurationName"].ToString();

            item.ContainerId = containerId;

            if (item.AgentNode != null)
            {
                // Exactly one of ContainerId or ContainerName is kept on the node. LoadAgentsData
                // reads ContainerId first, so a leftover id element would override a name
                // assignment when the file is loaded again.
                if (containerId == -1)
                {
                    UpdateOrCreateXmlElement(item.AgentNode, "ContainerName", containerName);
                    item.AgentNode.Element("ContainerId")?.Remove();
                }
                else
                {
                    UpdateOrCreateXmlElement(item.AgentNode, "ContainerId", containerId.ToString());
                    item.AgentNode.Element("ContainerName")?.Remove();
                }
            }

            // Refreshes the grid so the computed ContainerName column shows the new assignment.
            this._agentsBindingList.ResetBindings();
        }

        /// <summary>
        /// Sets the text of the first child element with the given name, or appends a new child if
        /// there is none. Only that first matching child is ever touched.
        /// </summary>
        private void UpdateOrCreateXmlElement(System.Xml.Linq.XElement parent, string elementName, string value)
        {
            var element = parent.Element(elementName);
            if (element == null)
            {
                parent.Add(new System.Xml.Linq.XElement(elementName, value));
            }
            else
            {
                element.Value = value;
            }
        }

        private void ConfiguraAspettoGriglia()
        {
            if (this.dataGridViewAgents.Columns.Count == 0) return;

            // Visibilità iniziale delle colonne
            if (this.dataGridViewAgents.Columns["AgentFqdnManual"] != null) this.dataGridViewAgents.Columns["AgentFqdnManual"].Visible = true;
            if (this.dataGridViewAgents.Columns["Fqdn"] != null) this.dataGridViewAgents.Columns["Fqdn"].Visible = true;
            if (this.dataGridViewAgents.Columns["Ip"] != null) this.dataGridViewAgents.Columns["Ip"].Visible = true;
            if (this.dataGridViewAgents.Columns["ContainerName"] != null) this.dataGridViewAgents.Columns["ContainerName"].Visible = true;

            if (this.dataGridViewAgents.Columns["DisplayName"] != null) this.dataGridViewAgents.Columns["DisplayName"].Visible = false;
            if (this.dataGridViewAgents.Columns["IsOnline"] != null) this.dataGridViewAgents.Columns["IsOnline"].Visible = false;
            if (this.dataGridViewAgents.Columns["LastSync"] != null) this.dataGridViewAgents.Columns["LastSync"].Visible = false;
            if (this.dataGridViewAgents.Columns["MacAddress"] != null) this.dataGridViewAgents.Columns["MacAddress"].Visible = false;
            if (this.dataGridViewAgents.Columns["AgentNotes"] != null) this.dataGridViewAgents.Columns["AgentNotes"].Visible = false;

            if (this.dataGridViewAgents.Columns["AgentFqdnManual"] != null) this.dataGridViewAgents.Columns["AgentFqdnManual"].HeaderText = "FQDN";
            if (this.dataGridViewAgents.Columns["Fqdn"] != null) this.dataGridViewAgents.Columns["Fqdn"].HeaderText = "Hostname";
            if (this.dataGridViewAgents.Columns["Ip"] != null) this.dataGridViewAgents.Columns["Ip"].HeaderText = "IP Address";
            if (this.dataGridViewAgents.Columns["IsOnline"] != null) this.dataGridViewAgents.Columns["IsOnline"].HeaderText = "Online";
            if (this.dataGridViewAgents.Columns["LastSync"] != null) this.dataGridViewAgents.Columns["LastSync"].HeaderText = "Last Sync";
            if (this.dataGridViewAgents.Columns["ContainerName"] != null) this.dataGridViewAgents.Columns["ContainerName"].HeaderText = "Configuration";
            if (this.dataGridViewAgents.Columns["MacAddress"] != null) this.dataGridViewAgents.Columns["MacAddress"].HeaderText = "MAC Address";
            if (this.dataGridViewAgents.Columns["AgentNotes"] != null) this.dataGridViewAgents.Columns["AgentNotes"].HeaderText = "Notes";

            // The display order of the columns. Each column that exists is given its position in
            // this array as its DisplayIndex.
            string[] order = { "AgentFqdnManual", "Fqdn", "Ip", "IsOnline", "LastSync", "ContainerName", "MacAddress", "AgentNotes" };
            for (int i = order.Length - 1; i >= 0; i--)
            {
                string colName = order[i];
                if (this.dataGridViewAgents.Columns[colName] != null)
                {
                    this.dataGridViewAgents.Columns[colName].DisplayIndex = i;
                }
            }

            this.dataGridViewAgents.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.None;

            if (this.dataGridViewAgents.Columns["AgentFqdnManual"] != null) this.dataGridViewAgents.Columns["AgentFqdnManual"].Width = 110;
            if (this.dataGridViewAgents.Columns["Fqdn"] != null) this.dataGridViewAgents.Columns["Fqdn"].Width = 90;
            if (this.dataGridViewAgents.Columns["Ip"] != null) this.dataGridViewAgents.Columns["Ip"].Width = 90;
            if (this.dataGridViewAgents.Columns["IsOnline"] != null) this.dataGridViewAgents.Columns["IsOnline"].Width = 60;
            if (this.dataGridViewAgents.Columns["LastSync"] != null) this.dataGridViewAgents.Columns["LastSync"].Width = 120;
            if (this.dataGridViewAgents.Columns["ContainerName"] != null) this.dataGridViewAgents.Columns["ContainerName"].Width = 110;
            if (this.dataGridViewAgents.Columns["MacAddress"] != null) this.dataGridViewAgents.Columns["MacAddress"].Width = 110;

            if (this.dataGridViewAgents.Columns["AgentNotes"] != null)
            {
                // Notes take whatever width is left and wrap their text. Together with
                // AutoSizeRowsMode AllCells this lets long notes make their row taller.
                this.dataGridViewAgents.Columns["AgentNotes"].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                this.dataGridViewAgents.Columns["AgentNotes"].DefaultCellStyle = new DataGridViewCellStyle { WrapMode = DataGridViewTriState.True };
            }

            this.dataGridViewAgents.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;

            this.dataGridViewAgents.AllowUserToAddRows = false;
            this.dataGridViewAgents.RowHeadersVisible = false;
            this.dataGridViewAgents.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            // This overrides the read-only flag set in InitializeComponent for the whole grid. The
            // lines below then lock individual columns. Only the manual FQDN and notes columns
            // stay editable. ContainerName and DisplayName have no setters, so they are read-only
            // anyway.
            this.dataGridViewAgents.ReadOnly = false;

            DataGridViewCellStyle readOnlyStyle = new DataGridViewCellStyle { BackColor = System.Drawing.Color.LightGray };

            if (this.dataGridViewAgents.Columns["Ip"] != null)
            {
                this.dataGridViewAgents.Columns["Ip"].ReadOnly = true;
                this.dataGridViewAgents.Columns["Ip"].DefaultCellStyle = readOnlyStyle;
            }
            if (this.dataGridViewAgents.Columns["Fqdn"] != null)
            {
                this.dataGridViewAgents.Columns["Fqdn"].ReadOnly = true;
                this.dataGridViewAgents.Columns["Fqdn"].DefaultCellStyle = readOnlyStyle;
            }
            if (this.dataGridViewAgents.Columns["IsOnline"] != null)
            {
                this.dataGridViewAgents.Columns["IsOnline"].ReadOnly = true;
                this.dataGridViewAgents.Columns["IsOnline"].DefaultCellStyle = readOnlyStyle;
                // This second assignment replaces the style set on the line above. The final style
                // centres the content and keeps the light grey background.
                this.dataGridViewAgents.Columns["IsOnline"].DefaultCellStyle = new DataGridViewCellStyle
                {
                    Alignment = DataGridViewContentAlignment.MiddleCenter,
                    BackColor = System.Drawing.Color.LightGray
                };

                this.dataGridViewAgents.Columns["IsOnline"].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
                this.dataGridViewAgents.Columns["IsOnline"].SortMode = DataGridViewColumnSortMode.NotSortable;
            }
            if (this.dataGridViewAgents.Columns["LastSync"] != null)
            {
                this.dataGridViewAgents.Columns["LastSync"].ReadOnly = true;
                this.dataGridViewAgents.Columns["LastSync"].DefaultCellStyle = readOnlyStyle;
            }
            if (this.dataGridViewAgents.Columns["ContainerName"] != null)
            {
                this.dataGridViewAgents.Columns["ContainerName"].ReadOnly = true;
                this.dataGridViewAgents.Columns["ContainerName"].DefaultCellStyle = readOnlyStyle;
            }
            if (this.dataGridViewAgents.Columns["MacAddress"] != null)
            {
                this.dataGridViewAgents.Columns["MacAddress"].ReadOnly = true;
                this.dataGridViewAgents.Columns["MacAddress"].DefaultCellStyle = readOnlyStyle;
            }

            if (this.dataGridViewAgents.Columns["AgentFqdnManual"] != null) this.dataGridViewAgents.Columns["AgentFqdnManual"].ReadOnly = false;
            if (this.dataGridViewAgents.Columns["AgentNotes"] != null) this.dataGridViewAgents.Columns["AgentNotes"].ReadOnly = false;
        }

        /// <summary>
        /// Adds a configuration row with a null id, using the trimmed name from the text box. Empty
        /// names are rejected, and so are names that match a row which is not deleted, compared
        /// without regard to case.
        /// </summary>
        private void buttonAdd_Click(object sender, System.EventArgs e)
        {
            string newName = this.textBoxNewName.Text.Trim();

            if (string.IsNullOrEmpty(newName))
            {
                System.Windows.Forms.MessageBox.Show("Write a valid configuration name.", "Warning", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                return;
            }

            // Field<string> returns null when a name is DBNull. string.Equals handles that null,
            // so such rows simply never match.
            bool exists = this._dt.AsEnumerable()
                                  .Where(row => row.RowState != System.Data.DataRowState.Deleted)
                                  .Any(row => string.Equals(row.Field<string>("ConfigurationName"), newName, System.StringComparison.OrdinalIgnoreCase));

            if (exists)
            {
                System.Windows.Forms.MessageBox.Show("This configuration already exists.", "Warning", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                return;
            }

            try
            {
                System.Data.DataRow newRow = this._dt.NewRow();

                // Assign an explicit null id for new rows
                newRow["ConfigurationId"] = System.DBNull.Value;
                newRow["ConfigurationName"] = newName;

                this._dt.Rows.Add(newRow);

                this.textBoxNewName.Clear();
            }
            catch (System.Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Error adding configuration to table: " + ex.Message, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Removes the selected configuration. The root row with id 0 is refused, and so is any row
        /// still assigned to an agent. Rows with no id count as -1 for this check.
        /// </summary>
        private void buttonDelete_Click(object sender, System.EventArgs e)
        {
            if (this.listBoxConfigs.SelectedItem == null) return;

            System.Data.DataRowView selectedRow = (System.Data.DataRowView)this.listBoxConfigs.SelectedItem;

            if (selectedRow["ConfigurationId"] != DBNull.Value && Convert.ToInt32(selectedRow["ConfigurationId"]) == 0)
            {
                System.Windows.Forms.MessageBox.Show("This container is the system root profile (ID: 0) and cannot be removed.", "Permission denied", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Stop);
                return;
            }

            string name = selectedRow["ConfigurationName"].ToString();
            int currentId = selectedRow["ConfigurationId"] != DBNull.Value ? Convert.ToInt32(selectedRow["ConfigurationId"]) : -1;

            // For a real id, the name test is skipped because the OR is already true. For a row
            // with no id, an agent must have ContainerId -1 and a matching ContainerName as well.
            // For example, with two agents both on id 4, deleting the row with id 4 reports 2
            // agents.
            int assignedCount = this._agentsBindingList.Count(agent => agent.ContainerId == currentId && (currentId != -1 || string.Equals(agent.ContainerName, name, StringComparison.OrdinalIgnoreCase)));

            if (assignedCount > 0)
            {
                System.Windows.Forms.MessageBox.Show(
                    $"This configuration is currently assigned to {assignedCount} agent(s).\n\n" +
                    "You must reassign or clear the agents before you can remove this configuration.",
                    "Configuration in use",
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Warning);
                return;
            }

            // Clear the selection and delete the row after the current event has finished
            this.listBoxConfigs.SelectedIndex = -1;

            // Clearing the selection and deferring the deletion with BeginInvoke lets the current
            // event finish before the bound row disappears from the list.
            this.BeginInvoke(new System.Action(() =>
            {
                try
                {
                    if (selectedRow.Row != null && selectedRow.Row.RowState != DataRowState.Deleted)
                    {
                        selectedRow.Row.Delete();

                        // Fisicamente elimina la fila morta
                        if (selectedRow.Row.Table != null)
                        {
                            // AcceptChanges runs on the whole table. It removes the deleted row
                            // for good, and it also marks every other pending addition or edit in
                            // the table as accepted.
                            selectedRow.Row.Table.AcceptChanges();
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show("Error during asynchronous row deletion: " + ex.Message, LogType.Error);
                }
            }));
        }

        /// <summary>
        /// Accepts all pending changes in the table, writes the XML document back to its file, and
        /// closes with OK. If the XML save fails, the error is shown and the dialog stays open. By
        /// then the table changes have already been accepted.
        /// </summary>
        private void buttonSave_Click(object sender, System.EventArgs e)
        {
            this._dt.AcceptChanges();

            if (this._docAgents != null && !string.IsNullOrEmpty(this._agentsFilePath))
            {
                try
                {
                    this._docAgents.Save(this._agentsFilePath);
                }
                catch (System.Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show("Error saving agents configurations to XML: " + ex.Message, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    return;
                }
            }

            this.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// Closes with Cancel. Changes already made to the shared table and to the in-memory XML
        /// document are not undone here.
        /// </summary>
        private void buttonCancel_Click(object sender, System.EventArgs e)
        {
            this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.Close();
        }

        /// <summary>
        /// Copies the selected configuration under the name typed in the text box. The name must
        /// not be empty, must not be "Default", and must not already be used, compared without
        /// regard to case.
        /// </summary>
        private void buttonClone_Click(object sender, EventArgs e)
        {
            if (this.listBoxConfigs.SelectedItem == null) return;

            string newName = this.textBoxNewName.Text.Trim();

            if (string.IsNullOrEmpty(newName))
            {
                MessageBox.Show("Please enter a name for the new configuration.", "Missing Name", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                this.textBoxNewName.Focus();
                return;
            }

            DataRowView selectedRow = (DataRowView)this.listBoxConfigs.SelectedItem;
            DataRow sourceRow = selectedRow.Row;
            DataTable dt = sourceRow.Table;

            string originalName = sourceRow["ConfigurationName"].ToString();

            if (string.Equals(newName, "Default", StringComparison.OrdinalIgnoreCase))
            {
                System.Windows.Forms.MessageBox.Show("You cannot name a cloned profile 'Default'.", "Permission denied", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Stop);
                return;
            }

            bool nameExists = dt.AsEnumerable()
                .Where(row => row.RowState != DataRowState.Deleted)
                .Any(row => string.Equals(row.Field<string>("ConfigurationName"), newName, StringComparison.OrdinalIgnoreCase));

            if (nameExists)
            {
                MessageBox.Show($"A configuration named '{newName}' already exists.", "Duplicate Name", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            try
            {
                DataRow newRow = dt.NewRow();

                // Every column is copied from the source row except the id, which is set to null.
                // The clone therefore starts out as a configuration with no id.
                foreach (DataColumn col in dt.Columns)
                {
                    if (string.Equals(col.ColumnName, "ConfigurationId", StringComparison.OrdinalIgnoreCase))
                    {
                        newRow[col.ColumnName] = DBNull.Value;
                    }
                    else
                    {
                        newRow[col.ColumnName] = sourceRow[col.ColumnName];
                    }
                }

                newRow["ConfigurationName"] = newName;

                dt.Rows.Add(newRow);

                // Records which row the clone came from, keyed by the clone's name.
                this.ClonedContainers[newName] = originalName;
                this.textBoxNewName.Clear();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error during cloning procedure: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Renames the selected configuration to the trimmed text in the text box, after checking
        /// that the name is not empty and not already used. It updates the tracking dictionaries
        /// and any agents that refer to the row by name.
        /// </summary>
        private void buttonRename_Click(object sender, EventArgs e)
        {
            if (this.listBoxConfigs.SelectedItem == null) return;

            System.Data.DataRowView selectedRow = (System.Data.DataRowView)this.listBoxConfigs.SelectedItem;
            string oldName = selectedRow["ConfigurationName"].ToString();
            string newName = this.textBoxNewName.Text.Trim();

            if (string.IsNullOrEmpty(newName))
            {
                System.Windows.Forms.MessageBox.Show("Please write a new valid name in the textbox to rename this configuration.", "Warning", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                this.textBoxNewName.Focus();
                return;
            }

            bool exists = this._dt.AsEnumerable()
                                  .Where(row => row.RowState != System.Data.DataRowState.Deleted)
                                  .Any(row => string.Equals(row.Field<string>("ConfigurationName"), newName, System.StringComparison.OrdinalIgnoreCase));

            if (exists)
            {
                System.Windows.Forms.MessageBox.Show("A configuration with this name already exists.", "Warning", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                return;
            }

            // Maintain tracking states synced if it was a cloned row pending execution saving
            if (this.ClonedContainers.ContainsKey(oldName))
            {
                string originalSource = this.ClonedContainers[oldName];
                this.ClonedContainers.Remove(oldName);
                this.ClonedContainers[newName] = originalSource;
            }
            else
            {
                this.RenamedContainers[oldName] = newName;
            }

            selectedRow["ConfigurationName"] = newName;
            // EndEdit commits the change through the DataRowView, so the list box shows the new
            // name.
            selectedRow.EndEdit();

            // Only agents bound by name, with ContainerId -1, need their XML changed. Agents bound
            // by id get the new name through the ContainerName lookup in the table. This name
            // comparison is case-sensitive.
            foreach (var agent in this._agentsBindingList)
            {
                if (agent.ContainerId == -1 && agent.AgentNode != null && agent.AgentNode.Element("ContainerName")?.Value == oldName)
                {
                    agent.AgentNode.Element("ContainerName").Value = newName;
                }
            }

            this._agentsBindingList.ResetBindings();
            this.textBoxNewName.Clear();
        }

        /// <summary>
        /// Removes the selected agent from the grid and from the XML document once the user
        /// confirms. An agent that counts as online is refused. Any error is reported in a message
        /// box.
        /// </summary>
        private void buttonDeleteAgent_Click(object sender, EventArgs e)
        {
            try
            {
                if (this.dataGridViewAgents.CurrentRow == null || this.dataGridViewAgents.CurrentRow.IsNewRow)
                {
                    System.Windows.Forms.MessageBox.Show(
                        $"Please select an agent from the grid to remove.",
                        "Warning",
                        System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Warning);
                    return;
                }

                dynamic boundItem = this.dataGridViewAgents.CurrentRow.DataBoundItem;

                if (boundItem == null)
                {
                    System.Windows.Forms.MessageBox.Show("Unable to access the agent data structure.", "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    return;
                }

                // Online status is worked out again from the XML, with the same 5-minute rule that
                // LoadAgentsData uses. The item's IsOnline value is only read when there is no XML
                // node.
                bool isOnline = false;
                string lastSync = "Never";

                System.Xml.Linq.XElement agentNode = null;
                // The bound item is dynamic, so any failure to read AgentNode is swallowed and
                // treated as having no node.
                try { agentNode = boundItem.AgentNode as System.Xml.Linq.XElement; } catch { }

                if (agentNode != null)
                {
                    lastSync = agentNode.Element("LastSyncRequest")?.Value ?? "Never";
                    if (agentNode.Element("IsOnline") != null)
                    {
                        bool.TryParse(agentNode.Element("IsOnline").Value, out isOnline);
                    }

                    if (isOnline && lastSync != "Never")
                    {
                        if (DateTime.TryParse(lastSync, out DateTime syncTime))
                        {
                            if ((DateTime.Now - syncTime).TotalMinutes > 5)
                            {
                                isOnline = false;
                            }
                        }
                    }
                }
                else
                {
                    try { isOnline = (bool)boundItem.IsOnline; } catch { }
                }

                if (isOnline)
                {
                    System.Windows.Forms.MessageBox.Show(
                        $"This agent is currently Online and cannot be removed.\n\nThe agent must be offline before you can delete it from the system.",
                        "Permission denied",
                        System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Stop);
                    return;
                }

                string targetIdentifier = "Selected Agent";
                try { targetIdentifier = boundItem.AgentName.ToString(); } catch { }

                // The default button is No (Button2), so pressing Enter does not delete the agent.
                var result = System.Windows.Forms.MessageBox.Show(
                    $"Are you sure you want to remove the selected agent?",
                    "Confirm",
                    System.Windows.Forms.MessageBoxButtons.YesNo,
                    System.Windows.Forms.MessageBoxIcon.Warning,
                    System.Windows.Forms.MessageBoxDefaultButton.Button2);

                if (result == System.Windows.Forms.DialogResult.Yes)
                {
                    // Removing the item from the bound list takes it off the grid. Its XML
                    // node is removed from the document too, so saving drops the agent.
                    agentNode?.Remove();
                    // Both the node removal and the list removal stay in memory until
                    // buttonSave_Click writes the document. If the data source is not an IList,
                    // the grid row is removed directly instead.
                    var bindingList = this.dataGridViewAgents.DataSource as System.Collections.IList;

                    if (bindingList != null)
                    {
                        bindingList.Remove(boundItem);
                    }
                    else
                    {
                        this.dataGridViewAgents.Rows.RemoveAt(this.dataGridViewAgents.CurrentRow.Index);
                    }
                }
            }
            catch (System.Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("An error occurred while deleting the agent:\n" + ex.Message, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Disposes the components container when the form is disposed, then lets the base Form
        /// dispose itself and its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and positions the dialog's controls and wires the button Click handlers. Some
        /// grid settings made here, such as ReadOnly, are changed afterwards by
        /// ConfiguraAspettoGriglia.
        /// </summary>
        private void InitializeComponent()
        {
            this.listBoxConfigs = new System.Windows.Forms.ListBox();
            this.textBoxNewName = new System.Windows.Forms.TextBox();
            this.buttonAdd = new System.Windows.Forms.Button();
            this.buttonDelete = new System.Windows.Forms.Button();
            this.buttonSave = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.labelList = new System.Windows.Forms.Label();
            this.labelNew = new System.Windows.Forms.Label();
            this.dataGridViewAgents = new System.Windows.Forms.DataGridView();
            this.labelAgents = new System.Windows.Forms.Label();
            this.buttonAssignContainer = new System.Windows.Forms.Button();
            this.buttonClone = new System.Windows.Forms.Button();
            this.buttonViewMore = new System.Windows.Forms.Button();
            this.buttonRename = new System.Windows.Forms.Button();
            this.labelInfoAgents = new System.Windows.Forms.Label();
            this.buttonDeleteAgent = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewAgents)).BeginInit();
            this.SuspendLayout();
            // 
            // listBoxConfigs
            // 
            this.listBoxConfigs.FormattingEnabled = true;
            this.listBoxConfigs.Location = new System.Drawing.Point(12, 26);
            this.listBoxConfigs.Name = "listBoxConfigs";
            this.listBoxConfigs.Size = new System.Drawing.Size(403, 134);
            this.listBoxConfigs.TabIndex = 0;
            // 
            // textBoxNewName
            // 
            this.textBoxNewName.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.textBoxNewName.Location = new System.Drawing.Point(424, 27);
            this.textBoxNewName.Name = "textBoxNewName";
            this.textBoxNewName.Size = new System.Drawing.Size(148, 20);
            this.textBoxNewName.TabIndex = 1;
            // 
            // buttonAdd
            // 
            this.buttonAdd.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.buttonAdd.Location = new System.Drawing.Point(424, 49);
            this.buttonAdd.Name = "buttonAdd";
            this.buttonAdd.Size = new System.Drawing.Size(148, 25);
            this.buttonAdd.TabIndex = 2;
            this.buttonAdd.Text = "Add";
            this.buttonAdd.UseVisualStyleBackColor = true;
            this.buttonAdd.Click += new System.EventHandler(this.buttonAdd_Click);
            // 
            // buttonDelete
            // 
            this.buttonDelete.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.buttonDelete.Location = new System.Drawing.Point(423, 83);
            this.buttonDelete.Name = "buttonDelete";
            this.buttonDelete.Size = new System.Drawing.Size(149, 25);
            this.buttonDelete.TabIndex = 3;
            this.buttonDelete.Text = "Remove selected";
            this.buttonDelete.UseVisualStyleBackColor = true;
            this.buttonDelete.Click += new System.EventHandler(this.buttonDelete_Click);
            // 
            // buttonSave
            // 
            this.buttonSave.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.buttonSave.Location = new System.Drawing.Point(424, 396);
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Size = new System.Drawing.Size(149, 25);
            this.buttonSave.TabIndex = 4;
            this.buttonSave.Text = "Save and close";
            this.buttonSave.UseVisualStyleBackColor = true;
            this.buttonSave.Click += new System.EventHandler(this.buttonSave_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(424, 424);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(149, 25);
            this.buttonCancel.TabIndex = 5;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // labelList
            // 
            this.labelList.AutoSize = true;
            this.labelList.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold);
            this.labelList.Location = new System.Drawing.Point(10, 8);
            this.labelList.Name = "labelList";
            this.labelList.Size = new System.Drawing.Size(104, 15);
            this.labelList.TabIndex = 6;
            this.labelList.Text = "Configurations:";
            // 
            // labelNew
            // 
            this.labelNew.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.labelNew.AutoSize = true;
            this.labelNew.Location = new System.Drawing.Point(421, 10);
            this.labelNew.Name = "labelNew";
            this.labelNew.Size = new System.Drawing.Size(72, 13);
            this.labelNew.TabIndex = 7;
            this.labelNew.Text = "Configuration:";
            // 
            // dataGridViewAgents
            // 
            this.dataGridViewAgents.AllowUserToAddRows = false;
            this.dataGridViewAgents.AllowUserToDeleteRows = false;
            this.dataGridViewAgents.AllowUserToResizeRows = false;
            this.dataGridViewAgents.BackgroundColor = System.Drawing.SystemColors.Window;
            this.dataGridViewAgents.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.dataGridViewAgents.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridViewAgents.Location = new System.Drawing.Point(12, 195);
            this.dataGridViewAgents.MultiSelect = false;
            this.dataGridViewAgents.Name = "dataGridViewAgents";
            this.dataGridViewAgents.ReadOnly = true;
            this.dataGridViewAgents.RowHeadersVisible = false;
            this.dataGridViewAgents.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dataGridViewAgents.Size = new System.Drawing.Size(403, 253);
            this.dataGridViewAgents.TabIndex = 8;
            // 
            // labelAgents
            // 
            this.labelAgents.AutoSize = true;
            this.labelAgents.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            this.labelAgents.Location = new System.Drawing.Point(9, 177);
            this.labelAgents.Name = "labelAgents";
            this.labelAgents.Size = new System.Drawing.Size(54, 15);
            this.labelAgents.TabIndex = 9;
            this.labelAgents.Text = "Agents:";
            // 
            // buttonAssignContainer
            // 
            this.buttonAssignContainer.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.buttonAssignContainer.Location = new System.Drawing.Point(424, 195);
            this.buttonAssignContainer.Name = "buttonAssignContainer";
            this.buttonAssignContainer.Size = new System.Drawing.Size(148, 40);
            this.buttonAssignContainer.TabIndex = 10;
            this.buttonAssignContainer.Text = "Assign selected\r\nconfiguration";
            this.buttonAssignContainer.UseVisualStyleBackColor = true;
            this.buttonAssignContainer.Click += new System.EventHandler(this.buttonAssignContainer_Click);
            // 
            // buttonClone
            // 
            this.buttonClone.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.buttonClone.Location = new System.Drawing.Point(423, 110);
            this.buttonClone.Name = "buttonClone";
            this.buttonClone.Size = new System.Drawing.Size(149, 25);
            this.buttonClone.TabIndex = 11;
            this.buttonClone.Text = "Clone selected";
            this.buttonClone.UseVisualStyleBackColor = true;
            this.buttonClone.Click += new System.EventHandler(this.buttonClone_Click);
            // 
            // buttonViewMore
            // 
            this.buttonViewMore.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.buttonViewMore.Location = new System.Drawing.Point(424, 238);
            this.buttonViewMore.Name = "buttonViewMore";
            this.buttonViewMore.Size = new System.Drawing.Size(148, 30);
            this.buttonViewMore.TabIndex = 12;
            this.buttonViewMore.Text = "View more";
            this.buttonViewMore.UseVisualStyleBackColor = true;
            this.buttonViewMore.Click += new System.EventHandler(this.buttonViewMore_Click);
            // 
            // buttonRename
            // 
            this.buttonRename.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.buttonRename.Location = new System.Drawing.Point(423, 137);
            this.buttonRename.Name = "buttonRename";
            this.buttonRename.Size = new System.Drawing.Size(149, 25);
            this.buttonRename.TabIndex = 13;
            this.buttonRename.Text = "Rename selected";
            this.buttonRename.UseVisualStyleBackColor = true;
            this.buttonRename.Click += new System.EventHandler(this.buttonRename_Click);
            // 
            // labelInfoAgents
            // 
            this.labelInfoAgents.AutoSize = true;
            this.labelInfoAgents.Location = new System.Drawing.Point(170, 179);
            this.labelInfoAgents.Name = "labelInfoAgents";
            this.labelInfoAgents.Size = new System.Drawing.Size(245, 13);
            this.labelInfoAgents.TabIndex = 14;
            this.labelInfoAgents.Text = "*Hostname is filled using ip address reverse lookup";
            // 
            // buttonDeleteAgent
            // 
            this.buttonDeleteAgent.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.buttonDeleteAgent.Location = new System.Drawing.Point(424, 271);
            this.buttonDeleteAgent.Name = "buttonDeleteAgent";
            this.buttonDeleteAgent.Size = new System.Drawing.Size(148, 25);
            this.buttonDeleteAgent.TabIndex = 15;
            this.buttonDeleteAgent.Text = "Remove selected";
            this.buttonDeleteAgent.UseVisualStyleBackColor = true;
            this.buttonDeleteAgent.Click += new System.EventHandler(this.buttonDeleteAgent_Click);
            // 
            // ManageContainer
            // 
            this.AcceptButton = this.buttonSave;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(585, 460);
            this.Controls.Add(this.buttonDeleteAgent);
            this.Controls.Add(this.labelInfoAgents);
            this.Controls.Add(this.buttonRename);
            this.Controls.Add(this.buttonViewMore);
            this.Controls.Add(this.buttonClone);
            this.Controls.Add(this.buttonAssignContainer);
            this.Controls.Add(this.labelAgents);
            this.Controls.Add(this.dataGridViewAgents);
            this.Controls.Add(this.labelNew);
            this.Controls.Add(this.labelList);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonSave);
            this.Controls.Add(this.buttonDelete);
            this.Controls.Add(this.buttonAdd);
            this.Controls.Add(this.textBoxNewName);
            this.Controls.Add(this.listBoxConfigs);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(2);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ManageContainer";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Manage configuration";
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewAgents)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Wraps one agent's XML node for the grid. The three properties marked non-browsable get
        /// no generated columns. ContainerName and DisplayName are worked out each time they are
        /// read.
        /// </summary>
        public class AgentDisplayItem
        {
            /// <summary>
            /// The XML element this item was built from. Edits and assignments write to it
            /// directly.
            /// </summary>
            [Browsable(false)]
            public System.Xml.Linq.XElement AgentNode { get; set; }

            /// <summary>
            /// The configurations table that ContainerName reads to turn ContainerId into a name.
            /// </summary>
            [Browsable(false)]
            public System.Data.DataTable ConfigurationsTable { get; set; }

            /// <summary>
            /// 0 means default or unassigned, -1 means bound by name through ContainerName, and any
            /// other value is a ConfigurationId in the table.
            /// </summary>
            [Browsable(false)]
            public int ContainerId { get; set; }

            public string AgentFqdnManual { get; set; }

            public string Fqdn { get; set; }

            public string Ip { get; set; }

            public bool IsOnline { get; set; }

            public string LastSync { get; set; }

            /// <summary>
            /// For ContainerId -1 it reads the name stored in the XML node. Otherwise it looks for
            /// a row that is not deleted and has the matching id, and falls back to "Default" when
            /// there is none. For example, an id of 0 with no row whose id is 0 shows "Default".
            /// </summary>
            public string ContainerName
            {
                get
                {
                    if (ContainerId == -1 && AgentNode != null)
                    {
                        return AgentNode.Element("ContainerName")?.Value ?? "Default";
                    }

                    if (ConfigurationsTable == null)
                    {
                        return "Default";
                    }

                    DataRow match = ConfigurationsTable.AsEnumerable()
                        .FirstOrDefault(r => r.RowState != DataRowState.Deleted
                                             && r["ConfigurationId"] != DBNull.Value
                                             && Convert.ToInt32(r["ConfigurationId"]) == ContainerId);

                    return match != null ? match["ConfigurationName"].ToString() : "Default";
                }
            }

            public string MacAddress { get; set; }

            public string AgentNotes { get; set; }

            public string DisplayName
            {
                get
                {
                    if (!string.IsNullOrEmpty(AgentFqdnManual)) return AgentFqdnManual;
                    if (!string.IsNullOrEmpty(Fqdn) && !string.Equals(Fqdn, "Unknown", StringComparison.OrdinalIgnoreCase)) return Fqdn;
                    if (!string.IsNullOrEmpty(Ip) && !string.Equals(Ip, "Unknown IP", StringComparison.OrdinalIgnoreCase)) return Ip;
                    return "Unknown";
                }
            }

            /// <summary>
            /// Produces text such as "srv01 -&gt; [Default]", combining the display name with the
            /// configuration name.
            /// </summary>
            public override string ToString()
            {
                return DisplayName + " -> [" + ContainerName + "]";
            }
        }
    }
}
