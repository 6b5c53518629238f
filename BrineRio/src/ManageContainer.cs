/*
 * Lets an administrator edit a table of configurations and a list of agents read from an XML file,
 * then write the agent changes back. The constructor binds the caller's DataTable to the
 * owner-drawn list on top and turns each Agent element into an AgentDisplayItem in a BindingList
 * shown by the grid below. Each item keeps its own XElement, so grid edits and assignments write
 * straight into the loaded XDocument. Configuration names and IDs are resolved against the same
 * DataTable by both the load step and each item's ContainerName property. Nothing reaches disk
 * until Save, which accepts the table's changes, rewrites each agent node and saves the document.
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

public class ManageContainer : Form
{
    private ListBox listBoxConfigs;
    private TextBox textBoxNewName;
    private Button buttonAdd;
    private Button buttonDelete;
    private Button buttonSave;
    private Button buttonCancel;
    private Label labelList;
    private Label labelNew;
    private DataGridView dataGridViewAgents;
    private Label labelAgents;
    private Button buttonAssignContainer;
    private Button buttonClone;
    private Button buttonViewMore;
    private Button buttonRename;
    private Label labelInfoAgents;
    private Button buttonDeleteAgent;

    /// <summary>
    /// Form widths for the collapsed and expanded layouts; buttonViewMore_Click switches between
    /// them and _isExtended records which one is current, starting collapsed.
    /// </summary>
    private readonly int _normalWidth = 600;
    private readonly int _extendedWidth = 1180;
    private bool _isExtended = false;

    // Dizionari interni tracciamento cloni e rinomini agent list configurazioni
    public Dictionary<string, string> ClonedContainers { get; private set; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Both maps compare keys ignoring case and are filled only by clone and rename:
    /// ClonedContainers maps a clone's current name to the name of its source row,
    /// RenamedContainers maps a pre-existing configuration's old name to its new one. Public
    /// getters let code outside the form read them.
    /// </summary>
    public Dictionary<string, string> RenamedContainers { get; private set; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

    private System.ComponentModel.IContainer components = null;
    /// <summary>
    /// The caller's configuration table, held by reference: the list box, every AgentDisplayItem
    /// and every button handler read or change the same rows.
    /// </summary>
    private System.Data.DataTable _dt;
    private string _agentsFilePath;
    /// <summary>
    /// Set only when the agents file exists and parses; it stays null otherwise, and
    /// buttonSave_Click then skips writing the XML.
    /// </summary>
    private System.Xml.Linq.XDocument _docAgents;
    /// <summary>
    /// Built fresh by LoadAgentsData; assignments and agent removals act on this list, and Save
    /// walks it to decide what each agent node gets.
    /// </summary>
    private System.ComponentModel.BindingList<AgentDisplayItem> _agentsBindingList;

    /// <summary>
    /// These match AgentDisplayItem property names, which become the generated column names;
    /// ContainerColumnName also names the XML element that holds a configuration name, so one
    /// constant serves both the grid and the file.
    /// </summary>
    private const string OnlineColumnName = "IsOnline";
    private const string ContainerColumnName = "ContainerName";  

    /// <summary>
    /// _dt must be set before LoadAgentsData runs, because the load builds its name-to-ID map from
    /// it and hands the table to every item.
    /// </summary>
    public ManageContainer(System.Data.DataTable dt, string agentsFilePath)
    {
        InitializeComponent();
        _dt = dt;
        _agentsFilePath = agentsFilePath;

        // Inizializza la grandezza standard della finestra
        this.Width = _normalWidth;
      
        // CellEndEdit copies a finished cell edit from the bound item into its XML node.
        dataGridViewAgents.CellEndEdit += DataGridViewAgents_CellEndEdit;

        AggiungiPulsanteClonazione();

        // Owner drawing with a fixed 18-pixel height lets ListBoxConfigs_DrawItem paint the name
        // on the left and the ID on the right of each row.
        listBoxConfigs.DrawMode = DrawMode.OwnerDrawFixed;
        listBoxConfigs.ItemHeight = 18;
        listBoxConfigs.DrawItem += ListBoxConfigs_DrawItem;
        listBoxConfigs.DataSource = _dt;
        listBoxConfigs.DisplayMember = "ConfigurationName";
      
        // Binding the grid here also generates its columns, which ConfiguraAspettoGriglia then
        // configures before the two handlers below are attached.
        LoadAgentsData();

        dataGridViewAgents.EditingControlShowing += DataGridViewAgents_EditingControlShowing;
        dataGridViewAgents.CurrentCellDirtyStateChanged += DataGridViewAgents_CurrentCellDirtyStateChanged;
    }

    /// <summary>
    /// Each item is a DataRowView over the bound table; rows already deleted or detached are
    /// skipped, because reading the fields of a deleted row throws.
    /// </summary>
    private void ListBoxConfigs_DrawItem(object sender, DrawItemEventArgs e)
    {
        try
        {
            ListBox listBox = (ListBox)sender;
            if (e.Index < 0 || e.Index >= listBox.Items.Count) return;

            DataRowView rowView = (DataRowView)listBox.Items[e.Index];
            if (rowView.Row == null || rowView.Row.RowState == DataRowState.Deleted || rowView.Row.RowState == DataRowState.Detached) return;

            string configName = rowView["ConfigurationName"]?.ToString() ?? "";
            string idText = rowView["ConfigurationId"]?.ToString() ?? "0";
            // A DBNull ID becomes an empty string through ToString, so rows added or cloned in
            // this dialog print "Default" just like ID 0; any other ID prints as, for example,
            // "ID: 7".
            if (idText == "0" || string.IsNullOrEmpty(idText))
            {
                idText = "Default";
            }
            else
            {
                idText = "ID: " + idText;
            }

            e.DrawBackground();
            // Selected rows use the highlight text colour so the text stays readable on the
            // highlight background that DrawBackground has just painted.
            Brush textBrush = (e.State & DrawItemState.Selected) == DrawItemState.Selected ? SystemBrushes.HighlightText : SystemBrushes.ControlText;

            // The font is always 10 points whatever the list box's own font size, and it is
            // disposed after both strings are drawn.
            using (Font itemFont = new Font(e.Font.FontFamily, 10f, e.Font.Style))
            {
                // Nome a sinistra, ID allineato a destra
                e.Graphics.DrawString(configName, itemFont, textBrush, new PointF(5f, e.Bounds.Y + 1));
                StringFormat rightAlign = new StringFormat { Alignment = StringAlignment.Far, LineAlignment = StringAlignment.Center };
                // The ID area spans the whole row minus 10 pixels on the right, so Far alignment
                // places the ID 10 pixels in from the edge, centred vertically.
                RectangleF idArea = new RectangleF(e.Bounds.X, e.Bounds.Y, e.Bounds.Width - 10, e.Bounds.Height);
                e.Graphics.DrawString(idText, itemFont, textBrush, idArea, rightAlign);
            }

            e.DrawFocusRectangle();
        }
        catch (Exception ex)
        {
            MessageBox.Show("Error drawing ListBox items: " + ex.Message, "ERROR");
        }
    }

    /// <summary>
    /// Only for the notes column: turning on Multiline and AcceptsReturn on the editing TextBox
    /// lets Enter insert a line break inside a note instead of ending the edit.
    /// </summary>
    private void DataGridViewAgents_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
    {
        if (dataGridViewAgents.CurrentCell.OwningColumn.Name == "AgentNotes")
        {
            // Le note possono andare a capo
            TextBox notesBox = e.Control as TextBox;
            if (notesBox != null)
            {
                notesBox.Multiline = true;
                notesBox.AcceptsReturn = true;
            }
        }
    }

    /// <summary>
    /// Each time a notes cell becomes dirty, the edit is committed to the bound AgentDisplayItem at
    /// once and the row is resized, so the row grows with the text while the user is still typing
    /// rather than after leaving the cell.
    /// </summary>
    private void DataGridViewAgents_CurrentCellDirtyStateChanged(object sender, EventArgs e)
    {
        if (dataGridViewAgents.CurrentCell.OwningColumn.Name == "AgentNotes")
        {
            dataGridViewAgents.CommitEdit(DataGridViewDataErrorContexts.Commit);
            dataGridViewAgents.AutoResizeRow(dataGridViewAgents.CurrentCell.RowIndex, DataGridViewAutoSizeRowMode.AllCells);
        }
    }

    /// <summary>
    /// Exposes the same list instance the grid is bound to, including any agents removed from it in
    /// the dialog.
    /// </summary>
    public BindingList<AgentDisplayItem> ActiveAgents => _agentsBindingList;

    /// <summary>
    /// Reads every Agent element, resolves which configuration it points to and wraps it in an
    /// AgentDisplayItem. A missing file yields an empty list; a load error shows a message and
    /// keeps whatever items were added before it, and the list is bound in either case.
    /// </summary>
    private void LoadAgentsData()
    {
        _agentsBindingList = new BindingList<AgentDisplayItem>();

        // 1. Caricamento e configurazione della griglia XML
        if (File.Exists(_agentsFilePath))
        {
            try
            {
                _docAgents = XDocument.Parse(File.ReadAllText(_agentsFilePath));
                // The name-to-ID map below uses only live rows that have an ID, comparing names
                // without case; rows added in this dialog have no ID and are left out, and two
                // rows with the same name make ToDictionary throw into the catch below.
                if (_docAgents.Root != null)
                {
                    // Mappa nome configurazione -> ID dal DataTable
                    var ourConfigMapById = _dt.AsEnumerable()
                                              .Where(row => row.RowState != DataRowState.Deleted && row["ConfigurationId"] != DBNull.Value)
                                              .ToDictionary(row => row["ConfigurationName"].ToString(), row => Convert.ToInt32(row["ConfigurationId"]), StringComparer.OrdinalIgnoreCase);

                    // ✅ Lista di tutti gli ID validi presenti nel DataTable per il controllo rapido
                    var validConfigIds = ourConfigMapById.Values.ToList();

                    // --- INIZIO CICLO PRINCIPALE AGENTI ---
                    foreach (var agentNode in _docAgents.Root.Elements("Agent"))
                    {
                        string agentFqdn = agentNode.Element("AgentFqdn")?.Value ?? "Unknown";
                        string agentFqdnManual = agentNode.Element("AgentFqdnManual")?.Value ?? "";
                        string ip = agentNode.Element("AgentIp")?.Value ?? "Unknown IP";
                        string macAddress = agentNode.Element("MacAddress")?.Value ?? "Unknown";
                        string agentNotes = agentNode.Element("AgentNotes")?.Value ?? "";

                        // A missing sync element becomes "Never", which CollegatoNegliUltimi
                        // treats as offline; the grid marks an agent online only if its last sync
                        // is at most one minute old.
                        string lastSyncStr = agentNode.Element("LastSyncRequest")?.Value ?? "Never";
                        bool isOnline = CollegatoNegliUltimi(lastSyncStr, 1.0);

                        // An agent counts as unassigned only when both ContainerId and
                        // ContainerName are missing or blank; a value in either one, even one that
                        // resolves to nothing, keeps it assigned.
                        bool hasContainerInXml = !string.IsNullOrWhiteSpace(agentNode.Element("ContainerId")?.Value);
                        bool hasNameInXml = !string.IsNullOrWhiteSpace(agentNode.Element(ContainerColumnName)?.Value);

                        bool isUnassignedInDb = !hasContainerInXml && !hasNameInXml;

                        int resolvedContainerId = 0;

                        // The ID wins over the name: an element that parses as an integer is used
                        // directly, and only when ContainerId is absent or not a number is the
                        // name looked up, e.g. an empty ContainerId plus ContainerName "office"
                        // matching row "Office" with ID 7 gives 7.
                        if (agentNode.Element("ContainerId") != null && int.TryParse(agentNode.Element("ContainerId").Value, out int parsedId))
                        {
                            resolvedContainerId = parsedId;
                        }
                        else if (agentNode.Element(ContainerColumnName) != null)
                        {
                            string rawNameInXml = agentNode.Element(ContainerColumnName).Value;
                            if (ourConfigMapById.TryGetValue(rawNameInXml, out int parsedId2))
                            {
                                resolvedContainerId = parsedId2;
                            }
                        }

                        // ✅ CONTROLLO FINALE: Se l'ID risolto non appartiene a nessun profilo attuale, torna al profilo di default
                        if (resolvedContainerId != 0 && !validConfigIds.Contains(resolvedContainerId))
                        {
                            // An ID not present in the table, e.g. 42 when only 0, 3 and 7 exist,
                            // falls back to 0; a name that matches no row leaves 0 in place from
                            // the start.
                            resolvedContainerId = 0;
                        }

                        // Aggiunta universale alla lista ordinata
                        _agentsBindingList.Add(new AgentDisplayItem
                        {
                            AgentNode = agentNode,
                            ConfigurationsTable = _dt,
                            ContainerId = resolvedContainerId,
                            IsUnassigned = isUnassignedInDb,
                            Ip = ip,
                            Fqdn = agentFqdn,
                            AgentFqdnManual = agentFqdnManual,
                            IsOnline = isOnline,
                            LastSync = lastSyncStr,
                            MacAddress = macAddress,
                            AgentNotes = agentNotes
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error loading agents XML: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        // 2. Assegna la fonte dati finali alla griglia
        dataGridViewAgents.DataSource = null;
        // Setting the source to null first forces the grid to drop and rebuild its generated
        // columns from AgentDisplayItem's browsable properties.
        dataGridViewAgents.DataSource = _agentsBindingList;

        // 3. Formattazione aspetto della griglia
        ConfiguraAspettoGriglia();
    }

    /// <summary>
    /// Toggles between the compact and detailed layouts; each branch sets window width, grid width,
    /// row height and the visibility of the same four extra columns, so the two branches must be
    /// kept in step.
    /// </summary>
    private void buttonViewMore_Click(object sender, EventArgs e)
    {
        _isExtended = !_isExtended; // Inverte lo stato attuale

        if (_isExtended)
        {
            // ESPANDI TUTTO
            buttonViewMore.Text = "View less";
            this.Width = _extendedWidth;

            // 1. Espandiamo la larghezza fisica dell'intera griglia nello schermo
            dataGridViewAgents.Width = 980;

            // 2. Modifichiamo l'altezza standard del blueprint delle righe
            // Doppia altezza (da 22 a 44 pixel)
            dataGridViewAgents.RowTemplate.Height = 44;

            // Forziamo l'aggiornamento fisico delle righe esistenti
            foreach (DataGridViewRow row in dataGridViewAgents.Rows)
            {
                // RowTemplate only affects rows created later, so rows that already exist are
                // resized one by one.
                row.Height = 44;
            }

            // 3. Rendiamo visibili le colonne aggiuntive
            if (dataGridViewAgents.Columns[OnlineColumnName] != null) dataGridViewAgents.Columns[OnlineColumnName].Visible = true;
            if (dataGridViewAgents.Columns["LastSync"] != null) dataGridViewAgents.Columns["LastSync"].Visible = true;
            if (dataGridViewAgents.Columns["MacAddress"] != null) dataGridViewAgents.Columns["MacAddress"].Visible = true;
            if (dataGridViewAgents.Columns["AgentNotes"] != null) dataGridViewAgents.Columns["AgentNotes"].Visible = true;

            // 4. Attiviamo l'auto-resize delle righe per farle espandere all'infinito se l'utente rimpicciolisce troppo le colonne
            dataGridViewAgents.AutoResizeRows(DataGridViewAutoSizeRowsMode.AllCells);
        }
        else
        {
            // COLLASSA (RIPRISTINA DEFAULT)
            buttonViewMore.Text = "View more";
            // 403 matches the grid width set in the designer, and _normalWidth the starting form
            // width set in the constructor.
            dataGridViewAgents.Width = 403;
            this.Width = _normalWidth;

            // Ripristiniamo l'altezza standard delle righe
            dataGridViewAgents.RowTemplate.Height = 22;
            foreach (DataGridViewRow row in dataGridViewAgents.Rows)
            {
                row.Height = 22;
            }

            // Nascondiamo le colonne extra
            if (dataGridViewAgents.Columns[OnlineColumnName] != null) dataGridViewAgents.Columns[OnlineColumnName].Visible = false;
            if (dataGridViewAgents.Columns["LastSync"] != null) dataGridViewAgents.Columns["LastSync"].Visible = false;
            if (dataGridViewAgents.Columns["MacAddress"] != null) dataGridViewAgents.Columns["MacAddress"].Visible = false;
            if (dataGridViewAgents.Columns["AgentNotes"] != null) dataGridViewAgents.Columns["AgentNotes"].Visible = false;
        }
    }

    /// <summary>
    /// Copies the value just edited on the bound item back into the agent's XML node; columns not
    /// handled here change only the in-memory item.
    /// </summary>
    private void DataGridViewAgents_CellEndEdit(object sender, DataGridViewCellEventArgs e)
    {
        DataGridViewRow row = dataGridViewAgents.Rows[e.RowIndex];
        AgentDisplayItem agentItem = (AgentDisplayItem)row.DataBoundItem;

        // Rows with no item or no XML node have nothing to write back to.
        if (agentItem == null || agentItem.AgentNode == null) return;

        string colName = dataGridViewAgents.Columns[e.ColumnIndex].Name;

        if (colName == "Fqdn")
        {
            string fqdnIntero = agentItem.Fqdn ?? "";
            // Hostname = prima parte dell'FQDN prima del punto
            string hostname = fqdnIntero.Split('.')[0];
            // The Fqdn text is split at the first dot: "pc01.corp.local" stores "pc01" in
            // AgentFqdn and the whole string in AgentFqdnFull; text with no dot stores the same
            // value in both.
            UpdateOrCreateXmlElement(agentItem.AgentNode, "AgentFqdn", hostname);
            UpdateOrCreateXmlElement(agentItem.AgentNode, "AgentFqdnFull", fqdnIntero);
        }
        else if (colName == "AgentFqdnManual")
        {
            // Null values are written as empty text, so an edit never removes its element.
            UpdateOrCreateXmlElement(agentItem.AgentNode, "AgentFqdnManual", agentItem.AgentFqdnManual ?? "");
        }
        else if (colName == "MacAddress")
        {
            UpdateOrCreateXmlElement(agentItem.AgentNode, "MacAddress", agentItem.MacAddress ?? "");
        }
        else if (colName == "AgentNotes")
        {
            UpdateOrCreateXmlElement(agentItem.AgentNode, "AgentNotes", agentItem.AgentNotes ?? "");
        }
    }

    /// <summary>
    /// Needs both a selected agent row and a selected configuration; with either missing it does
    /// nothing.
    /// </summary>
    private void buttonAssignContainer_Click(object sender, EventArgs e)
    {
        if (dataGridViewAgents.CurrentRow == null || listBoxConfigs.SelectedItem == null) return;

        AgentDisplayItem selectedAgent = (AgentDisplayItem)dataGridViewAgents.CurrentRow.DataBoundItem;
        if (selectedAgent == null) return;

        DataRowView selectedDataView = (DataRowView)listBoxConfigs.SelectedItem;
        int selectedIdToAssign = 0;
        if (selectedDataView["ConfigurationId"] != DBNull.Value)
        {
            selectedIdToAssign = Convert.ToInt32(selectedDataView["ConfigurationId"]);
        }
        else
        {
            // A row without an ID, one added or cloned in this dialog, is marked with -1 so the
            // agent is tied to it by name through the ContainerName element.
            selectedIdToAssign = -1;
        }

        string selectedNameToAssign = selectedDataView["ConfigurationName"].ToString();

        // Assigning always clears IsUnassigned, so the "not assigned" formatting stops and Save
        // treats the agent as assigned.
        selectedAgent.ContainerId = selectedIdToAssign;
        selectedAgent.IsUnassigned = false;

        // Configurazione nuova senza ID: si scrive il nome, altrimenti l'ID
        if (selectedAgent.AgentNode != null)
        {
            // Only one of the two elements is kept per agent: the name for an ID-less row, the ID
            // otherwise, e.g. ID 7 writes ContainerId 7 and drops ContainerName.
            if (selectedIdToAssign == -1)
            {
                UpdateOrCreateXmlElement(selectedAgent.AgentNode, ContainerColumnName, selectedNameToAssign);
                selectedAgent.AgentNode.Element("ContainerId")?.Remove();
            }
            else
            {
                UpdateOrCreateXmlElement(selectedAgent.AgentNode, "ContainerId", selectedIdToAssign.ToString()); 
                selectedAgent.AgentNode.Element(ContainerColumnName)?.Remove(); 
            }
        }

        // ContainerName is computed rather than stored, so ResetBindings is what makes the grid
        // read the new name.
        _agentsBindingList.ResetBindings();
    }

    /// <summary>
    /// Sets the child's value, adding the child at the end of the parent when it is missing; when
    /// several children share the name, Element returns the first, so only that one changes.
    /// </summary>
    private void UpdateOrCreateXmlElement(XElement parent, string elementName, string value)
    {
        XElement element = parent.Element(elementName);
        if (element == null)
        {
            parent.Add(new XElement(elementName, value));
        }
        else
        {
            element.Value = value;
        }
    }

    /// <summary>
    /// Paints the Online column itself: the grid paints background and selection colour, then
    /// DrawOnlineIcon draws the icon in place of the default check box, and Handled stops the grid
    /// from painting the cell content on top.
    /// </summary>
    private void DataGridViewAgents_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
    {
        if (e.RowIndex < 0 || e.ColumnIndex < 0) return;

        // Disegno personalizzato solo per la colonna Online
        var column = dataGridViewAgents.Columns[e.ColumnIndex];
        if (column == null || column.Name != OnlineColumnName) return;

        // Disegna sfondo standard della cella
        e.PaintBackground(e.CellBounds, true);

        // Any value that is not a bool, including null, is drawn as offline.
        bool isOnline = e.Value is bool b && b;

        // Disegna l'icona vettoriale (anti-aliasing, scala con la cella, niente emoji a colori)
        DrawOnlineIcon(e.Graphics, e.CellBounds, isOnline);

        e.Handled = true;
    }

    /// <summary>
    /// Two handlers share CellToolTipTextNeeded; each returns unless the cell is in its own column,
    /// so they never overwrite each other's text.
    /// </summary>
    private void DataGridViewAgents_CellToolTipTextNeeded(object sender, DataGridViewCellToolTipTextNeededEventArgs e)
    {
        if (e.RowIndex < 0 || e.ColumnIndex < 0) return;

        var column = dataGridViewAgents.Columns[e.ColumnIndex];
        if (column == null || column.Name != OnlineColumnName) return;

        var val = dataGridViewAgents.Rows[e.RowIndex].Cells[e.ColumnIndex].Value;
        e.ToolTipText = (val is bool b && b) ? "Online" : "Offline";
    }

    /// <summary>
    /// Any failure while creating the help button is swallowed, so the dialog still opens without
    /// it; its position puts it in the right-hand button column below buttonDeleteAgent.
    /// </summary>
    private void AggiungiPulsanteClonazione()
    {
        try
        {
            // 1. Creiamo un nuovo oggetto pulsante
            Button btnInfo = new Button()
            {
                Name = "buttonCloningHelp",
                Text = "About to clone a machine?\r\nRead this first",
                Location = new System.Drawing.Point(424, 310),
                Size = new System.Drawing.Size(148, 40),
                Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right,
                UseVisualStyleBackColor = true,
                TextAlign = System.Drawing.ContentAlignment.MiddleCenter
            };

            // 2. Azione al click: apre la finestra modale di aiuto
            btnInfo.Click += (s, ev) =>
            {
                // Each click builds a new CloningHelpDialog, shows it modally with this form as
                // owner, and disposes it when it closes.
                using (CloningHelpDialog helpDialog = new CloningHelpDialog())
                {
                    helpDialog.ShowDialog(this);
                }
            };

            this.Controls.Add(btnInfo);
            // BringToFront keeps the button above controls added earlier that may cover the same
            // area.
            btnInfo.BringToFront();
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Only for unassigned agents: the bound ContainerName would show the name of the ID 0 row or
    /// "Default", so the text is replaced by "not assigned" in red italics, and FormattingApplied
    /// stops the grid from formatting the value further.
    /// </summary>
    private void DataGridViewAgents_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
    {
        if (e.RowIndex < 0 || e.ColumnIndex < 0) return;

        var column = dataGridViewAgents.Columns[e.ColumnIndex];
        if (column == null || column.Name != ContainerColumnName) return;

        // lo segno solo quando la cella è realmente vuota: se il nome c'è già, resta quello che è!
        if (!(dataGridViewAgents.Rows[e.RowIndex].DataBoundItem is AgentDisplayItem agentItem)) return;
        if (!agentItem.IsUnassigned) return;
        e.Value = "not assigned";

        e.CellStyle.ForeColor = System.Drawing.Color.Firebrick;
        e.CellStyle.Font = new System.Drawing.Font(dataGridViewAgents.Font, System.Drawing.FontStyle.Italic);
        e.FormattingApplied = true;
    }

    /// <summary>
    /// Gives unassigned agents an explanation in the Configuration column; assigned agents get no
    /// tooltip from this handler.
    /// </summary>
    private void DataGridViewAgents_ContainerToolTipNeeded(object sender, DataGridViewCellToolTipTextNeededEventArgs e)
    {
        if (e.RowIndex < 0 || e.ColumnIndex < 0) return;

        var column = dataGridViewAgents.Columns[e.ColumnIndex];
        if (column == null || column.Name != ContainerColumnName) return;

        // solo per i non assegnati!
        if (!(dataGridViewAgents.Rows[e.RowIndex].DataBoundItem is AgentDisplayItem agentItem)) return;
        if (!agentItem.IsUnassigned) return;

        e.ToolTipText = "This agent registered itself and has never been assigned to a container.\r\n" +
                        "Until it is, it keeps using the last container it knew - for a cloned machine, the one its template belonged to.";
    }

    // Online = a small green check mark; Offline = a small red circle + white cross.
    // Sized from the actual cell height + anti-aliased: no more emoji that scale with (or
    // tint) the row, and no pixelated unicode glyph that blows up on high-DPI screens.
    private static void DrawOnlineIcon(Graphics g, Rectangle bounds, bool online)
    {
        // The icon side is the smaller cell dimension minus 6, kept between 9 and 18: a 60x22 cell
        // gives 16, placed 22 pixels in and 3 down; a 44-pixel expanded row gives 38, capped to
        // 18.
        int size = System.Math.Min(bounds.Width, bounds.Height) - 6;
        if (size < 9) size = 9;
        if (size > 18) size = 18;

        Rectangle icon = new Rectangle(
            bounds.X + (bounds.Width - size) / 2,
            bounds.Y + (bounds.Height - size) / 2,
            size,
            size);

        // The previous smoothing mode is restored in finally because the Graphics belongs to the
        // grid and is reused for the cells painted after this one.
        var oldMode = g.SmoothingMode;
        g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
        try
        {
            if (online)
            {
                DrawCheckMark(g, icon, size);
            }
            else
            {
                DrawCrossOnRedCircle(g, icon, size);
            }
        }
        finally
        {
            g.SmoothingMode = oldMode;
        }
    }

    private static void DrawCheckMark(Graphics g, Rectangle icon, int size)
    {
        // The pen width grows with the icon but never goes below 2 pixels: size 16 gives 16 / 6.5
        // = 2.46, size 9 gives 1.38, raised to 2.
        using (var pen = new System.Drawing.Pen(Color.FromArgb(0, 150, 60), System.Math.Max(2f, size / 6.5f)))
        {
            pen.StartCap = System.Drawing.Drawing2D.LineCap.Round;
            pen.EndCap = System.Drawing.Drawing2D.LineCap.Round;
            pen.LineJoin = System.Drawing.Drawing2D.LineJoin.Round;

            // The three points are fractions of the icon box, a short stroke down to b and a long
            // stroke up to c, so the mark keeps its shape at every size.
            PointF a = new PointF(icon.Left + size * 0.14f, icon.Top + size * 0.54f);
            PointF b = new PointF(icon.Left + size * 0.40f, icon.Top + size * 0.80f);
            PointF c = new PointF(icon.Left + size * 0.88f, icon.Top + size * 0.20f);
            g.DrawLines(pen, new[] { a, b, c });
        }
    }

    private static void DrawCrossOnRedCircle(Graphics g, Rectangle icon, int size)
    {
        // red disc
        using (var brush = new System.Drawing.SolidBrush(Color.FromArgb(200, 30, 40)))
        {
            // The disc fills the whole icon square.
            g.FillEllipse(brush, icon);
        }

        // white cross
        using (var pen = new System.Drawing.Pen(Color.White, System.Math.Max(1.6f, size / 7.5f)))
        {
            pen.StartCap = System.Drawing.Drawing2D.LineCap.Round;
            pen.EndCap = System.Drawing.Drawing2D.LineCap.Round;
            // Both diagonals are inset by 30% of the size on each side: for size 16 the inset is
            // 4.8 pixels and the pen is 16 / 7.5 = 2.13 wide.
            float o = size * 0.30f;
            g.DrawLine(pen, icon.Left + o, icon.Top + o, icon.Right - o, icon.Bottom - o);
            g.DrawLine(pen, icon.Right - o, icon.Top + o, icon.Left + o, icon.Bottom - o);
        }
    }

    /// <summary>
    /// Sets visibility, headers, order, widths and editability of the generated columns; binding
    /// creates new column objects with default settings, so this runs after each binding, and it
    /// does nothing when there are no columns.
    /// </summary>
    private void ConfiguraAspettoGriglia()
    {
        if (dataGridViewAgents.Columns.Count == 0) return;

        // 1. RIPULIAMO PRIMA LE COLONNE ESTRANEE
        if (dataGridViewAgents.Columns["AgentFqdnManual"] != null) dataGridViewAgents.Columns["AgentFqdnManual"].Visible = true;
        if (dataGridViewAgents.Columns["Fqdn"] != null) dataGridViewAgents.Columns["Fqdn"].Visible = true;
        if (dataGridViewAgents.Columns["Ip"] != null) dataGridViewAgents.Columns["Ip"].Visible = true;
        if (dataGridViewAgents.Columns[ContainerColumnName] != null) dataGridViewAgents.Columns[ContainerColumnName].Visible = true;

        // Tagliamo completamente dalla vista le colonne tecniche non utili alla gestione clonazione
        if (dataGridViewAgents.Columns["DisplayName"] != null) dataGridViewAgents.Columns["DisplayName"].Visible = false;
        if (dataGridViewAgents.Columns[OnlineColumnName] != null) dataGridViewAgents.Columns[OnlineColumnName].Visible = false;
        if (dataGridViewAgents.Columns["LastSync"] != null) dataGridViewAgents.Columns["LastSync"].Visible = false;
        if (dataGridViewAgents.Columns["MacAddress"] != null) dataGridViewAgents.Columns["MacAddress"].Visible = false;
        if (dataGridViewAgents.Columns["AgentNotes"] != null) dataGridViewAgents.Columns["AgentNotes"].Visible = false;


        // 2. Intestazioni delle colonne
        if (dataGridViewAgents.Columns["AgentFqdnManual"] != null) dataGridViewAgents.Columns["AgentFqdnManual"].HeaderText = "FQDN";
        if (dataGridViewAgents.Columns["Fqdn"] != null) dataGridViewAgents.Columns["Fqdn"].HeaderText = "Hostname";
        if (dataGridViewAgents.Columns["Ip"] != null) dataGridViewAgents.Columns["Ip"].HeaderText = "IP Address";
        if (dataGridViewAgents.Columns[OnlineColumnName] != null) dataGridViewAgents.Columns[OnlineColumnName].HeaderText = "Online";
        if (dataGridViewAgents.Columns["LastSync"] != null) dataGridViewAgents.Columns["LastSync"].HeaderText = "Last Sync";
        if (dataGridViewAgents.Columns[ContainerColumnName] != null) dataGridViewAgents.Columns["ContainerName"].HeaderText = "Configuration";
        if (dataGridViewAgents.Columns["MacAddress"] != null) dataGridViewAgents.Columns["MacAddress"].HeaderText = "MAC Address";
        if (dataGridViewAgents.Columns["AgentNotes"] != null) dataGridViewAgents.Columns["AgentNotes"].HeaderText = "Notes";


        // 3. Ordine visivo delle colonne sinistra -> destra
        string[] ordine = { "AgentFqdnManual", "Fqdn", "Ip", OnlineColumnName, "LastSync", ContainerColumnName, "MacAddress", "AgentNotes" };
        // Each listed column gets the DisplayIndex of its array position, e.g. Ip goes to 2 and
        // AgentNotes to 7; names with no matching column are skipped.
        for (int i = ordine.Length - 1; i >= 0; i--)
        {
            string nome = ordine[i];
            if (dataGridViewAgents.Columns[nome] != null)
            {
                dataGridViewAgents.Columns[nome].DisplayIndex = i;
            }
        }

        // 4. Dimensioni fisse di larghezza in pixel
        dataGridViewAgents.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.None;
        // With column autosizing off the fixed widths below hold, except Notes, whose Fill mode
        // gives it whatever width is left over.
        if (dataGridViewAgents.Columns["AgentFqdnManual"] != null) dataGridViewAgents.Columns["AgentFqdnManual"].Width = 110;
        if (dataGridViewAgents.Columns["Fqdn"] != null) dataGridViewAgents.Columns["Fqdn"].Width = 90;
        if (dataGridViewAgents.Columns["Ip"] != null) dataGridViewAgents.Columns["Ip"].Width = 90;
        if (dataGridViewAgents.Columns[OnlineColumnName] != null) dataGridViewAgents.Columns[OnlineColumnName].Width = 60;
        if (dataGridViewAgents.Columns["LastSync"] != null) dataGridViewAgents.Columns["LastSync"].Width = 120;
        if (dataGridViewAgents.Columns[ContainerColumnName] != null) dataGridViewAgents.Columns[ContainerColumnName].Width = 110;
        if (dataGridViewAgents.Columns["MacAddress"] != null) dataGridViewAgents.Columns["MacAddress"].Width = 110;

        // 5. Espansione colonna Note in caso di conflitti dimensionali con la finestra
        if (dataGridViewAgents.Columns["AgentNotes"] != null)
        {
            // Fill plus wrapping lets long notes run onto more lines, and the AllCells row mode
            // set next makes rows grow to fit them.
            dataGridViewAgents.Columns["AgentNotes"].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            var notesStyle = new DataGridViewCellStyle();
            notesStyle.WrapMode = DataGridViewTriState.True;
            dataGridViewAgents.Columns["AgentNotes"].DefaultCellStyle = notesStyle;
        }

        // 6. Comportamenti dell'utente e restrizioni griglia
        dataGridViewAgents.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
        dataGridViewAgents.AllowUserToAddRows = false;
        dataGridViewAgents.RowHeadersVisible = false;
        dataGridViewAgents.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
        // The designer made the whole grid read-only; turning that off here and setting ReadOnly
        // per column below leaves only the FQDN and Notes columns editable.
        dataGridViewAgents.ReadOnly = false;

        // One style instance is shared by every grey column, so changing it later changes all of
        // them.
        DataGridViewCellStyle grayStyle = new DataGridViewCellStyle();
        grayStyle.BackColor = Color.LightGray;

        if (dataGridViewAgents.Columns["Ip"] != null)
        {
            dataGridViewAgents.Columns["Ip"].ReadOnly = true;
            dataGridViewAgents.Columns["Ip"].DefaultCellStyle = grayStyle;
        }

        if (dataGridViewAgents.Columns["Fqdn"] != null)
        {
            dataGridViewAgents.Columns["Fqdn"].ReadOnly = true;
            dataGridViewAgents.Columns["Fqdn"].DefaultCellStyle = grayStyle;
        }

        if (dataGridViewAgents.Columns[OnlineColumnName] != null)
        {
            // The grey style assigned here is replaced a few lines below by a centred style with
            // the same grey background.
            dataGridViewAgents.Columns[OnlineColumnName].ReadOnly = true;
            dataGridViewAgents.Columns[OnlineColumnName].DefaultCellStyle = grayStyle;

            // Centro assoluto e stile grafico pulito
            var dotCenteredStyle = new DataGridViewCellStyle();
            dotCenteredStyle.Alignment = DataGridViewContentAlignment.MiddleCenter; // Centratura pallino
            dotCenteredStyle.BackColor = Color.LightGray; // Sfondo grigio coerente in tutta la griglia

            // --- ✅ CENTRATURA FORZATA SIA CELLA CHE INTESTAZIONE ---
            dataGridViewAgents.Columns[OnlineColumnName].DefaultCellStyle = dotCenteredStyle;
            dataGridViewAgents.Columns[OnlineColumnName].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;

            // Disabilita l'ordinamento per questa colonna
            dataGridViewAgents.Columns[OnlineColumnName].SortMode = DataGridViewColumnSortMode.NotSortable;

            // Registrazione degli eventi senza duplicati
            dataGridViewAgents.CellPainting -= DataGridViewAgents_CellPainting;
            dataGridViewAgents.CellPainting += DataGridViewAgents_CellPainting;
            dataGridViewAgents.CellToolTipTextNeeded -= DataGridViewAgents_CellToolTipTextNeeded;
            dataGridViewAgents.CellToolTipTextNeeded += DataGridViewAgents_CellToolTipTextNeeded;
        }

        // Each handler is removed before being added, so repeated calls to this method leave
        // exactly one subscription; removing a handler that is not attached does nothing.
        dataGridViewAgents.CellFormatting -= DataGridViewAgents_CellFormatting;
        dataGridViewAgents.CellFormatting += DataGridViewAgents_CellFormatting;
        dataGridViewAgents.CellToolTipTextNeeded -= DataGridViewAgents_ContainerToolTipNeeded;
        dataGridViewAgents.CellToolTipTextNeeded += DataGridViewAgents_ContainerToolTipNeeded;

        if (dataGridViewAgents.Columns["LastSync"] != null)
        {
            dataGridViewAgents.Columns["LastSync"].ReadOnly = true;
            dataGridViewAgents.Columns["LastSync"].DefaultCellStyle = grayStyle;
        }

        if (dataGridViewAgents.Columns[ContainerColumnName] != null)
        {
            dataGridViewAgents.Columns[ContainerColumnName].ReadOnly = true;
            dataGridViewAgents.Columns[ContainerColumnName].DefaultCellStyle = grayStyle;
        }

        if (dataGridViewAgents.Columns["MacAddress"] != null)
        {
            dataGridViewAgents.Columns["MacAddress"].ReadOnly = true;
            dataGridViewAgents.Columns["MacAddress"].DefaultCellStyle = grayStyle;
        }

        // These two stay editable, and DataGridViewAgents_CellEndEdit writes them back into the
        // XML.
        if (dataGridViewAgents.Columns["AgentFqdnManual"] != null) dataGridViewAgents.Columns["AgentFqdnManual"].ReadOnly = false;
        if (dataGridViewAgents.Columns["AgentNotes"] != null) dataGridViewAgents.Columns["AgentNotes"].ReadOnly = false;
    }

    /// <summary>
    /// Adds a row with no ID; the name is trimmed and compared without case against live rows, so "
    /// office " is refused when "Office" exists.
    /// </summary>
    private void buttonAdd_Click(object sender, EventArgs e)
    {
        string newName = textBoxNewName.Text.Trim();
        if (string.IsNullOrEmpty(newName))
        {
            MessageBox.Show("Write a valid configuration name.", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
        }

        bool exists = _dt.AsEnumerable().Where(row => row.RowState != DataRowState.Deleted).Any(row => string.Equals(row.Field<string>("ConfigurationName"), newName, StringComparison.OrdinalIgnoreCase));

        if (exists)
        {
            MessageBox.Show("This configuration already exists.", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
        }

        try
        {
            // NewRow fills any other columns with their defaults, and the added row appears in the
            // bound list box at once.
            DataRow row = _dt.NewRow();
            row["ConfigurationId"] = DBNull.Value;
            row["ConfigurationName"] = newName;
            _dt.Rows.Add(row);
            textBoxNewName.Clear();
        }
        catch (Exception ex)
        {
            MessageBox.Show("Error adding configuration to table: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }


    private void buttonDelete_Click(object sender, EventArgs e)
    {
        // Removes the selected configuration only when its ID is not 0 and no agent in the list
        // points at it.
        if (listBoxConfigs.SelectedItem == null) return;

        DataRowView selectedRow = (DataRowView)listBoxConfigs.SelectedItem;

        // Controllo di sicurezza per i profili principali di sistema
        if (selectedRow["ConfigurationId"] != DBNull.Value && Convert.ToInt32(selectedRow["ConfigurationId"]) == 0)
        {
            MessageBox.Show("This container is the system root profile (ID: 0) and cannot be removed.", "Permission denied", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return;
        }

        string containerName = selectedRow["ConfigurationName"].ToString();

        // 🚨 CONTROLLO LUNGIMIRANTE: Verifica se ci sono agenti assegnati a questo container
        int currentId = selectedRow["ConfigurationId"] != DBNull.Value ? Convert.ToInt32(selectedRow["ConfigurationId"]) : -1;
        int agentsInUse = _agentsBindingList.Count(agent => agent.ContainerId == currentId && (currentId != -1 || string.Equals(agent.ContainerName, containerName, StringComparison.OrdinalIgnoreCase)));

        // A row without an ID is matched as -1, the marker buttonAssignContainer_Click gives to
        // agents assigned by name, and then by that name; otherwise the row's ID is compared
        // with each agent's ContainerId.
        if (agentsInUse > 0)
        {
            MessageBox.Show($"This configuration is currently assigned to {agentsInUse} agent(s).\n\n" +
                            $"You must reassign or clear the agents before you can remove this configuration.",
                            "Configuration in use", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
        }

        // The selection is cleared first so the list box no longer points at the row about to be
        // deleted.
        listBoxConfigs.SelectedIndex = -1;

        // BeginInvoke runs the deletion after this click handler returns, once the selection
        // change has been processed.
        this.BeginInvoke((System.Action)(() =>
        {
            try
            {
                if (selectedRow.Row != null && selectedRow.Row.RowState != DataRowState.Deleted)
                {
                    selectedRow.Row.Delete();
                    if (selectedRow.Row.Table != null)
                    {
                        // AcceptChanges right after Delete removes the row from the table for good
                        // instead of leaving it marked Deleted, and it also accepts every other
                        // pending change in the table.
                        selectedRow.Row.Table.AcceptChanges();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error during asynchronous row deletion: " + ex.Message, LogType.Error);
            }
        }));
    }

    /// <summary>
    /// AcceptChanges runs first and for the table alone, even when there is no XML to write; the
    /// XML part is skipped unless a document was loaded.
    /// </summary>
    private void buttonSave_Click(object sender, EventArgs e)
    {
        // Accetta tutte le modifiche fatte nel DataTable
        _dt.AcceptChanges();

        // Salvataggio delle modifiche fatte nella griglia degli agenti
        if (_docAgents != null && !string.IsNullOrEmpty(_agentsFilePath) && _agentsBindingList != null)
        {
            // Names come from the table as it is now, so renames made in the dialog reach the file
            // through the ID lookup below; rows without an ID are not in this map.
            try
            {
                // STEP 1: Crea una cache Id -> Nome sincronizzata con il DataTable
                var idToNameMap = _dt.AsEnumerable().Where(row => row.RowState != DataRowState.Deleted && row["ConfigurationId"] != DBNull.Value).ToDictionary(row => Convert.ToInt32(row["ConfigurationId"]), row => row["ConfigurationName"].ToString());

                foreach (var item in _agentsBindingList)
                {
                    // Gestione agenti scollegati in griglia (null-safety completa)
                    if (item == null || item.AgentNode == null) continue;

                    XElement xmlNode = item.AgentNode;
                    int currentId = item.ContainerId;

                    // Unassigned agents are written back with only an empty ContainerId element,
                    // the same shape that makes them count as unassigned on load.
                    if (item.IsUnassigned)
                    {
                        // ✅ CLIENTE REGISTRATO MA NON ASSEGNATO: Scrittura SINGOLA per rispettare il config.xml
                        xmlNode.Element(ContainerColumnName)?.Remove();
                        xmlNode.Element("ContainerId")?.Remove();
                        xmlNode.Add(new XElement("ContainerId", ""));
                    }
                    else
                    {
                        // ✅ SCRITTURA SINGOLA: Salviamo direttamente nel tag corretto 🔵
                        if (idToNameMap.TryGetValue(currentId, out string realName))
                        {
                            // Assigned agents whose ID is in the map get the current configuration
                            // name in ContainerName, creating the element when needed.
                            var nameElem = xmlNode.Element(ContainerColumnName);
                            if (nameElem == null) xmlNode.Add(new XElement(ContainerColumnName, realName));
                            else nameElem.Value = realName;
                        }
                        else if (currentId != -1)
                        {
                            // An agent assigned to a configuration added in this dialog (-1) keeps
                            // the ContainerName that ties it to that configuration.
                            xmlNode.Element(ContainerColumnName)?.Remove();
                        }
                    }

                    // ✅ PULIZIA FINALE: Se l'agente è assegnato ad un container normale, rimuoviamo il vecchio fossile numerico dall'XML
                    if (!item.IsUnassigned) xmlNode.Element("ContainerId")?.Remove();

                    // 🗑️ PULIZIA OBBLIGATORIA: Rimuovi qualsiasi duplicato AgentFqdn o LastSyncRequest inquinante dall'XML 🗑️
                    xmlNode.Element("AgentFqdn")?.Remove();
                    // After this loop an assigned agent keeps ContainerName and no ContainerId,
                    // and every saved node has lost AgentFqdn, AgentFqdnFull and LastSyncRequest.
                    xmlNode.Element("AgentFqdnFull")?.Remove();
                    xmlNode.Element("LastSyncRequest")?.Remove();
                }
                // Saves to the same path the document was loaded from, replacing the file.
                _docAgents.Save(_agentsFilePath);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error saving agents configurations to XML: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // On failure the dialog stays open with DialogResult unset, so the user can retry
                // or cancel; the table changes accepted above stay accepted.
                return; // Blocca la chiusura pulita per evitare perdite dati di sistema
            }
        }

        // Setting DialogResult before Close is what lets the caller of ShowDialog see OK.
        DialogResult = DialogResult.OK;
        Close();
    }


    /// <summary>
    /// The designer also gives this button DialogResult Cancel and makes it the form's
    /// CancelButton, so Escape ends here too.
    /// </summary>
    private void buttonCancel_Click(object sender, EventArgs e)
    {
        DialogResult = DialogResult.Cancel;
        Close();
    }

    /// <summary>
    /// Needs a selected source row and a new name typed in the text box.
    /// </summary>
    private void buttonClone_Click(object sender, EventArgs e)
    {
        if (listBoxConfigs.SelectedItem == null) return;

        string newName = textBoxNewName.Text.Trim();
        if (string.IsNullOrEmpty(newName))
        {
            MessageBox.Show("Please enter a name for the new configuration.", "Missing Name", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            textBoxNewName.Focus();
            return;
        }

        DataRowView rowView = (DataRowView)listBoxConfigs.SelectedItem;
        DataRow sourceRow = rowView.Row;
        DataTable table = sourceRow.Table;

        string sourceOriginalName = sourceRow["ConfigurationName"].ToString();

        // Only cloning refuses the name Default, and the check ignores case.
        if (string.Equals(newName, "Default", StringComparison.OrdinalIgnoreCase))
        {
            MessageBox.Show("You cannot name a cloned profile 'Default'.", "Permission denied", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return;
        }

        bool exists = table.AsEnumerable().Where(row => row.RowState != DataRowState.Deleted).Any(row => string.Equals(row.Field<string>("ConfigurationName"), newName, StringComparison.OrdinalIgnoreCase));

        if (exists)
        {
            MessageBox.Show("A configuration named '" + newName + "' already exists.", "Duplicate Name", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
        }

        try
        {
            DataRow newRow = table.NewRow();

            foreach (DataColumn col in table.Columns)
            {
                // Every column is copied from the source except ConfigurationId, which stays
                // DBNull, so the clone lists as Default and agents can be assigned to it only by
                // name.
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
            table.Rows.Add(newRow);

            // The clone is recorded against the source's name at the moment of cloning; the
            // duplicate check above means one name never maps twice.
            ClonedContainers[newName] = sourceOriginalName;
            textBoxNewName.Clear();
        }
        catch (Exception ex)
        {
            MessageBox.Show("Error during cloning procedure: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// Renames the selected row, keeps the two tracking maps consistent and updates agents that
    /// point at the old name.
    /// </summary>
    private void buttonRename_Click(object sender, EventArgs e)
    {
        if (listBoxConfigs.SelectedItem == null) return;

        DataRowView selectedRowView = (DataRowView)listBoxConfigs.SelectedItem;
        string oldName = selectedRowView["ConfigurationName"].ToString();
        string newName = textBoxNewName.Text.Trim();

        if (string.IsNullOrEmpty(newName))
        {
            MessageBox.Show("Please write a new valid name in the textbox to rename this configuration.", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            textBoxNewName.Focus();
            return;
        }

        bool exists = _dt.AsEnumerable().Where(row => row.RowState != DataRowState.Deleted).Any(row => string.Equals(row.Field<string>("ConfigurationName"), newName, StringComparison.OrdinalIgnoreCase));

        if (exists)
        {
            MessageBox.Show("A configuration with this name already exists.", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
        }

        // A configuration cloned in this dialog is re-keyed under its new name: cloning A as B
        // then renaming B to C leaves {C: A} and nothing in RenamedContainers. Any other row is
        // recorded old to new, so renaming X to Y and then Y to Z leaves {X: Y, Y: Z}.
        if (ClonedContainers.ContainsKey(oldName))
        {
            string parentName = ClonedContainers[oldName];
            ClonedContainers.Remove(oldName);
            ClonedContainers[newName] = parentName;
        }
        else
        {
            RenamedContainers[oldName] = newName;
        }

        // Writing through the DataRowView and calling EndEdit commits the new name to the row, so
        // the list box and every ContainerName getter see it.
        selectedRowView["ConfigurationName"] = newName;
        selectedRowView.EndEdit();

        foreach (var agent in _agentsBindingList)
        {
            // Only agents assigned by name (ID -1) need their element changed; agents with a real
            // ID pick up the new name through the table. This comparison is exact and
            // case-sensitive.
            if (agent.ContainerId == -1 &&
                agent.AgentNode != null &&
                agent.AgentNode.Element(ContainerColumnName)?.Value == oldName)
            {
                agent.AgentNode.Element(ContainerColumnName).Value = newName;
            }
        }

        // Refreshes the grid so the computed ContainerName values show the new name.
        _agentsBindingList.ResetBindings();
        textBoxNewName.Clear();
    }

    /// <summary>
    /// True when lastSync parses as a date no more than minuti minutes before now; null, empty,
    /// "Never" or unparsable text give false. Parsing uses the current culture, and a future
    /// timestamp gives a negative gap and counts as online. A sync 3 minutes ago is offline at 1.0
    /// but online at 5.0.
    /// </summary>
    private static bool CollegatoNegliUltimi(string lastSync, double minuti)
    {
        if (!string.IsNullOrEmpty(lastSync) &&
            lastSync != "Never" &&
            DateTime.TryParse(lastSync, out DateTime ultimaSincronizzazione))
        {
            TimeSpan differenzaTempo = DateTime.Now - ultimaSincronizzazione;
            return differenzaTempo.TotalMinutes <= minuti;
        }

        return false;
    }

    /// <summary>
    /// Removes an agent from the grid's list after a selection check, an online check and a
    /// confirmation.
    /// </summary>
    private void buttonDeleteAgent_Click(object sender, EventArgs e)
    {
        try
        {
            // 1. Controllo selezione: è selezionata una riga valida?
            if (dataGridViewAgents.CurrentRow == null || dataGridViewAgents.CurrentRow.IsNewRow)
            {
                MessageBox.Show("Please select an agent from the grid to remove.", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // 2. Estraiamo l'agente collegato alla riga
            AgentDisplayItem selectedAgent = dataGridViewAgents.CurrentRow.DataBoundItem as AgentDisplayItem;
            if (selectedAgent == null)
            {
                MessageBox.Show("Unable to access the agent data structure.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // 3. CONTROLLO DI STATO SINCRONIZZAZIONE
            string lastSyncValue = selectedAgent.AgentNode?.Element("LastSyncRequest")?.Value;

            // Se l'agente ha regolarmente comunicato negli ultimi 5 minuti, ci fermiamo subito
            bool isOnline = CollegatoNegliUltimi(lastSyncValue, 5.0);

            // The threshold here is 5 minutes against 1 minute for the Online column, and the
            // timestamp comes from the XML node rather than the item, so an agent that synced 3
            // minutes ago shows offline yet still cannot be removed.
            if (isOnline)
            {
                MessageBox.Show("This agent is currently Online and cannot be removed.\n\n" +
                                "The agent must be offline before you can delete it from the system.",
                                "Permission denied", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // 4. Messaggio di conferma prima di eliminare
            DialogResult dialog = MessageBox.Show(
                "Are you sure you want to remove the agent '" + selectedAgent.DisplayName + "'?",
                "Confirm", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);

            // The confirmation defaults to No, so only an explicit Yes reaches the removal.
            if (dialog == DialogResult.Yes)
            {
                // 5. Rimuoviamo fisicamente l'elemento dalla sorgente dati della griglia
                var list = dataGridViewAgents.DataSource as System.Collections.IList;
                // Removing the item from the bound BindingList updates the grid; RemoveAt runs
                // only when the data source is not an IList.
                if (list != null)
                {
                    list.Remove(selectedAgent);
                }
                else
                {
                    dataGridViewAgents.Rows.RemoveAt(dataGridViewAgents.CurrentRow.Index);
                }
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show("An error occurred while deleting the agent:\n" + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// Disposes the designer components, then lets the base class dispose the form and its
    /// controls.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null) components.Dispose();
        base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// The designer leaves the grid read-only, which ConfiguraAspettoGriglia later relaxes per
    /// column. Save and Cancel are the form's Accept and Cancel buttons, so Enter saves and closes
    /// unless the focused control takes the key itself.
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
        // listBoxConfigs
        this.listBoxConfigs.FormattingEnabled = true;
        this.listBoxConfigs.Location = new System.Drawing.Point(12, 26);
        this.listBoxConfigs.Name = "listBoxConfigs";
        this.listBoxConfigs.Size = new System.Drawing.Size(403, 134);
        this.listBoxConfigs.TabIndex = 0;
        // textBoxNewName 
        this.textBoxNewName.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
        this.textBoxNewName.Location = new System.Drawing.Point(424, 27);
        this.textBoxNewName.Name = "textBoxNewName";
        this.textBoxNewName.Size = new System.Drawing.Size(148, 20);
        this.textBoxNewName.TabIndex = 1;
        // buttonAdd   
        this.buttonAdd.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
        this.buttonAdd.Location = new System.Drawing.Point(424, 49);
        this.buttonAdd.Name = "buttonAdd";
        this.buttonAdd.Size = new System.Drawing.Size(148, 25);
        this.buttonAdd.TabIndex = 2;
        this.buttonAdd.Text = "Add";
        this.buttonAdd.UseVisualStyleBackColor = true;
        this.buttonAdd.Click += new System.EventHandler(this.buttonAdd_Click);
        // buttonDelete 
        this.buttonDelete.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
        this.buttonDelete.Location = new System.Drawing.Point(423, 83);
        this.buttonDelete.Name = "buttonDelete";
        this.buttonDelete.Size = new System.Drawing.Size(149, 25);
        this.buttonDelete.TabIndex = 3;
        this.buttonDelete.Text = "Remove selected";
        this.buttonDelete.UseVisualStyleBackColor = true;
        this.buttonDelete.Click += new System.EventHandler(this.buttonDelete_Click);
        // buttonSave 
        this.buttonSave.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
        this.buttonSave.Location = new System.Drawing.Point(424, 396);
        this.buttonSave.Name = "buttonSave";
        this.buttonSave.Size = new System.Drawing.Size(149, 25);
        this.buttonSave.TabIndex = 4;
        this.buttonSave.Text = "Save and close";
        this.buttonSave.UseVisualStyleBackColor = true;
        this.buttonSave.Click += new System.EventHandler(this.buttonSave_Click);
        // buttonCancel   
        this.buttonCancel.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
        this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.buttonCancel.Location = new System.Drawing.Point(424, 424);
        this.buttonCancel.Name = "buttonCancel";
        this.buttonCancel.Size = new System.Drawing.Size(149, 25);
        this.buttonCancel.TabIndex = 5;
        this.buttonCancel.Text = "Cancel";
        this.buttonCancel.UseVisualStyleBackColor = true;
        this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
        // labelList      
        this.labelList.AutoSize = true;
        this.labelList.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold);
    
        this.labelList.Location = new System.Drawing.Point(10, 8);
        this.labelList.Name = "labelList";
        this.labelList.Size = new System.Drawing.Size(104, 15);
        this.labelList.TabIndex = 6;
        this.labelList.Text = "Configurations:";
        // labelNew    
        this.labelNew.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
        this.labelNew.AutoSize = true;
        this.labelNew.Location = new System.Drawing.Point(421, 10);
        this.labelNew.Name = "labelNew";
        this.labelNew.Size = new System.Drawing.Size(72, 13);
        this.labelNew.TabIndex = 7;
        this.labelNew.Text = "Configuration:";
        // dataGridViewAgents 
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
        // labelAgents
        this.labelAgents.AutoSize = true;
        this.labelAgents.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.labelAgents.Location = new System.Drawing.Point(9, 177);
        this.labelAgents.Name = "labelAgents";
        this.labelAgents.Size = new System.Drawing.Size(54, 15);
        this.labelAgents.TabIndex = 9;
        this.labelAgents.Text = "Agents:";
        // buttonAssignContainer
        this.buttonAssignContainer.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
        this.buttonAssignContainer.Location = new System.Drawing.Point(424, 195);
        this.buttonAssignContainer.Name = "buttonAssignContainer";
        this.buttonAssignContainer.Size = new System.Drawing.Size(148, 40);
        this.buttonAssignContainer.TabIndex = 10;
        this.buttonAssignContainer.Text = "Assign selected\r\nconfiguration";
        this.buttonAssignContainer.UseVisualStyleBackColor = true;
        this.buttonAssignContainer.Click += new System.EventHandler(this.buttonAssignContainer_Click);
        //  buttonClone
        this.buttonClone.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
        this.buttonClone.Location = new System.Drawing.Point(423, 110);
        this.buttonClone.Name = "buttonClone";
        this.buttonClone.Size = new System.Drawing.Size(149, 25);
        this.buttonClone.TabIndex = 11;
        this.buttonClone.Text = "Clone selected";
        this.buttonClone.UseVisualStyleBackColor = true;
        this.buttonClone.Click += new System.EventHandler(this.buttonClone_Click);
        // buttonViewMore 
        this.buttonViewMore.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
        this.buttonViewMore.Location = new System.Drawing.Point(424, 238);
        this.buttonViewMore.Name = "buttonViewMore";
        this.buttonViewMore.Size = new System.Drawing.Size(148, 30);
        this.buttonViewMore.TabIndex = 12;
        this.buttonViewMore.Text = "View more";
        this.buttonViewMore.UseVisualStyleBackColor = true;
        this.buttonViewMore.Click += new System.EventHandler(this.buttonViewMore_Click);
        //  buttonRename 
        this.buttonRename.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
        this.buttonRename.Location = new System.Drawing.Point(423, 137);
        this.buttonRename.Name = "buttonRename";
        this.buttonRename.Size = new System.Drawing.Size(149, 25);
        this.buttonRename.TabIndex = 13;
        this.buttonRename.Text = "Rename selected";
        this.buttonRename.UseVisualStyleBackColor = true;
        this.buttonRename.Click += new System.EventHandler(this.buttonRename_Click);
        // labelInfoAgents
        this.labelInfoAgents.AutoSize = true;
        this.labelInfoAgents.Location = new System.Drawing.Point(170, 179);
        this.labelInfoAgents.Name = "labelInfoAgents";
        this.labelInfoAgents.Size = new System.Drawing.Size(245, 13);
        this.labelInfoAgents.TabIndex = 14;
        this.labelInfoAgents.Text = "*Hostname is filled using ip address reverse lookup";
        // buttonDeleteAgent   
        this.buttonDeleteAgent.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
        this.buttonDeleteAgent.Location = new System.Drawing.Point(424, 271);
        this.buttonDeleteAgent.Name = "buttonDeleteAgent";
        this.buttonDeleteAgent.Size = new System.Drawing.Size(148, 25);
        this.buttonDeleteAgent.TabIndex = 15;
        this.buttonDeleteAgent.Text = "Remove selected";
        this.buttonDeleteAgent.UseVisualStyleBackColor = true;
        this.buttonDeleteAgent.Click += new System.EventHandler(this.buttonDeleteAgent_Click);
        // ManageContainer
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
    #endregion

    /// <summary>
    /// Row model for the agents grid: its public properties become columns, while the four marked
    /// Browsable(false) carry state the grid never shows.
    /// </summary>
    public class AgentDisplayItem
    {
        [Browsable(false)]
        public XElement AgentNode { get; set; }

        [Browsable(false)]
        public DataTable ConfigurationsTable { get; set; }

        /// <summary>
        /// 0 means the default or unassigned state, -1 means assigned by name to a row without an
        /// ID, and any other value is a ConfigurationId.
        /// </summary>
        [Browsable(false)]
        public int ContainerId { get; set; }

        /// <summary>
        /// Drives the "not assigned" display and how Save writes the container elements; only
        /// buttonAssignContainer_Click sets it back to false.
        /// </summary>
        [Browsable(false)]
        public bool IsUnassigned { get; set; }

        /// <summary>
        /// Filled from the XML at load; only AgentFqdnManual and AgentNotes can be edited in the
        /// grid.
        /// </summary>
        public string AgentFqdnManual { get; set; }
        public string Fqdn { get; set; }
        public string Ip { get; set; }
        public bool IsOnline { get; set; }
        public string LastSync { get; set; }

        // Risolviamo il testo dinamicamente leggendo lo stato fresco del documento XML e della tabella configurazioni
        public string ContainerName
        {
            // Recomputed on every read, so renames, deletions and assignments show after a binding
            // reset. For -1 the name element is read from the XML; otherwise the first live row
            // with a matching ID supplies the name, e.g. ID 7 gives "Office", and no match,
            // including 0 when the table has no ID 0 row, gives "Default".
            get
            {
                if (ContainerId == -1 && AgentNode != null)
                    return AgentNode.Element(ContainerColumnName)?.Value ?? "Default";
                else if (ConfigurationsTable == null)
                    return "Default";
                else
                {
                    DataRow row = ConfigurationsTable.AsEnumerable().FirstOrDefault(r => r.RowState != DataRowState.Deleted && r["ConfigurationId"] != DBNull.Value && Convert.ToInt32(r["ConfigurationId"]) == ContainerId);
                    return row != null ? row["ConfigurationName"].ToString() : "Default";
                }
            }
        }

        public string MacAddress { get; set; }
        public string AgentNotes { get; set; }

        /// <summary>
        /// Picks the first usable label: the manual FQDN, then Fqdn unless it is "Unknown", then Ip
        /// unless it is "Unknown IP", the placeholders LoadAgentsData uses for missing elements.
        /// Its column is hidden; the delete confirmation uses it.
        /// </summary>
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
        /// For example "pc01 -&gt; [Office]".
        /// </summary>
        public override string ToString() => DisplayName + " -> [" + ContainerName + "]";
    }
}
