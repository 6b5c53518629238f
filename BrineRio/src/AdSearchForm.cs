/*
 * Loads the domain's users and groups into MyObject rows (name, type, SID) and binds them to a
 * read-only grid. Rows whose name lacks the search text are hidden. Select, a double-click or
 * Return passes the chosen row back through ReturnName (the SID) and ReturnDisplayName, with
 * DialogResult OK. The first constructor queries the domain itself while a WaitForm runs on
 * another thread, and the second binds a list the caller already holds. Refresh rebuilds the
 * entries through LeggiDirectory, which also appends the built-in groups, and refills the same
 * ArrayList instance the grid is bound to.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Drawing;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;

public class AdSearchForm : Form
{
    private TextBox textBoxAdSearch;
    private Button buttonAdSelect;
    private Label label1;
    private BindingSource myObjectBindingSource;
    private Button buttonADRefresh;
    private Label labelADrefresh;
    public DataGridView dataGridViewAd;
    private DataGridViewTextBoxColumn nameDataGridViewTextBoxColumn;
    private DataGridViewTextBoxColumn typeDataGridViewTextBoxColumn;
    /// <summary>
    /// Hidden column bound to MyObject.SID; returnResult finds it by column object to read the
    /// value that goes into ReturnName.
    /// </summary>
    private DataGridViewTextBoxColumn SID;

    /// <summary>
    /// Holds the selected row's SID, not its name, and is null when no row could be read as the
    /// dialog closed.
    /// </summary>
    public string ReturnName { get; set; }

    public string ReturnDisplayName { get; set; }

    /// <summary>
    /// Static, set by either constructor from the Whitelabel program name and used as the caption
    /// of the refresh error message box.
    /// </summary>
    private static string productName = "";

    public string ReturnValue2 { get; set; }


    /// <summary>
    /// Row type bound to the grid; AutoGenerateColumns is off, so the columns' DataPropertyName
    /// values Name, Type and SID must match these property names exactly.
    /// </summary>
    public class MyObject
    {
        private string _Name;

        private string _Type;

        private string _SID;

        public MyObject(string Name, string Type, string SID)
        {
            _Name       =  Name;
            _Type       =  Type;
            _SID        =  SID;

        }

        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        public string Type
        {
            get { return _Type; }
            set { _Type = value; }
        }

        public string SID
        {
            get { return _SID; }
            set { _SID = value; }
        }

    }


    /// <summary>
    /// Gruppi built-in predefiniti con i loro SID noti.
    /// </summary>
    public static List<MyObject> GruppiPredefiniti() => new List<MyObject>
    {
        new MyObject("Administrators",        "Group", "S-1-5-32-544"),
        new MyObject("Users",                 "Group", "S-1-5-32-545"),
        new MyObject("Guests",                "Group", "S-1-5-32-546"),
        new MyObject("Everyone",              "Group", "S-1-1-0"),
        new MyObject("Authenticated Users",   "Group", "S-1-5-11"),
    };

    /// <summary>
    /// Aggiunge i gruppi predefiniti a una lista, saltando gli SID che ci sono già.
    /// Ritorna quanti ne ha aggiunti davvero.
    /// </summary>
    public static int AggiungiGruppiPredefiniti(System.Collections.ArrayList elenco)
    {
        // Collects the SIDs already present, ignoring case; items that are not MyObject or carry
        // an empty SID are skipped, so they never stop a built-in group being added.
        var gia = new System.Collections.Generic.HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var o in elenco)
        {
            if (o is MyObject m && !string.IsNullOrEmpty(m.SID)) gia.Add(m.SID);
        }

        int aggiunti = 0;
        foreach (var g in GruppiPredefiniti())
        {
            // Example: a list that already holds S-1-5-32-544 gets the other four built-in groups
            // and the method returns 4, while an empty list gets all five and returns 5.
            if (gia.Contains(g.SID)) continue;
            elenco.Add(g);
            aggiunti++;
        }
        return aggiunti;
    }


    /// <summary>
    /// List behind the grid; refresh clears and refills this same instance instead of replacing it,
    /// so a list handed in through the second constructor also receives the reloaded entries.
    /// </summary>
    private System.Collections.ArrayList arrayList = new System.Collections.ArrayList();

    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Static, so each constructor replaces the writer for every open instance as well as for this
    /// class's static members.
    /// </summary>
    public static LogWriter LogWriter = new LogWriter();

    public AdSearchForm(LogWriter _LogWriter, Whitelabel wl,string configTheme)
    {

        productName = wl.GetProgramName;

        LogWriter                = _LogWriter;

        InitializeComponent();
        ProfilerServices.setProgramIcon(LogWriter, wl);
        ProfilerServices.setConsoleAllImages(wl, LogWriter, this,null);

        ThemeModeWinForms.LoadThemeToWinForm(LogWriter,configTheme,null,this);


        LogWriter.LogWrite("AdSearchForm()");
        StartPosition   = System.Windows.Forms.FormStartPosition.CenterParent;
        // The WaitForm runs its own message loop on this thread, so it keeps painting while the
        // domain queries below block the UI thread; it is started only on the domain path.
        Thread workerThread = new Thread(delegate () { new WaitForm(LogWriter).ShowDialog(); });


        if (arrayList.Capacity != 0)
        {
            dataGridViewAd.DataSource = arrayList;
        }
        else
        {
            /////carica utenti e gruppi da active directory
            try
            {

                // establish domain context
                PrincipalContext prc = new PrincipalContext(ContextType.Domain);
                int i = 1;
                // instantiate a UserPrincipal class specifying the domain context

                workerThread.Start();

              
                // ctx and prc are the same object, so it is disposed once the user search ends,
                // and the group search below opens a fresh context.
                using (PrincipalContext ctx = prc)
                {
                    using (PrincipalSearcher ps = new PrincipalSearcher(new UserPrincipal(prc)))
                    {
                        // search the user
                        foreach (Principal result in ps.FindAll())
                        {
                            DirectoryEntry directoryEntry = result.GetUnderlyingObject() as DirectoryEntry;

                            // objectSid is expected as a byte array; ObjectToByteArray yields null
                            // for anything else, and such a user is left out of the list rather
                            // than added without a SID.
                            byte[] bytes = ObjectToByteArray(directoryEntry.Properties["objectSid"].Value);

                            if (bytes != null)
                            {
                                string sid = new SecurityIdentifier(bytes, 0).ToString();
                                arrayList.Add(new MyObject(directoryEntry.Properties["samAccountName"].Value.ToString(), "User", sid));
                            }
                            i++;
                        }
                    }
                }

                using (PrincipalContext prc1 = new PrincipalContext(ContextType.Domain))
                using (GroupPrincipal groupsSet = new GroupPrincipal(prc1))
                using (PrincipalSearcher searchGroup = new PrincipalSearcher(groupsSet))
                using (PrincipalSearchResult<Principal> gruppi = searchGroup.FindAll())
                {
                foreach (Principal p in gruppi)
                {
                    // Groups take the SID from the principal first and read the raw objectSid only
                    // when that is missing; if both are absent the group is still added, with an
                    // empty or null SID.
                    string sid = p.Sid?.Value;
                    if (string.IsNullOrEmpty(sid))
                    {
                        DirectoryEntry dirEntry = p.GetUnderlyingObject() as DirectoryEntry;
                        if (dirEntry.Properties.Contains("objectSid"))
                        {
                            byte[] bytes = (byte[])dirEntry.Properties["objectSid"].Value;
                            sid = new SecurityIdentifier(bytes, 0).ToString();
                        }
                    }
                    arrayList.Add(new MyObject(p.SamAccountName, "Group", sid));

                    i++;
                }
                }

                // Reached only when both searches finish; on an exception the catch below binds
                // the rows gathered so far instead.
                dataGridViewAd.DataSource = arrayList;
                workerThread.Abort();
                workerThread.DisableComObjectEagerCleanup();
            }
            catch (System.Exception ex)
            {
                // No valid domain, no need to get AD Info
                LogWriter.LogWrite(LogType.Warning, "Could not load users and groups: " + ex.ToString());
                dataGridViewAd.DataSource = arrayList;
                workerThread.Abort();
                workerThread.DisableComObjectEagerCleanup();
            }
        }
    }

    public AdSearchForm(System.Collections.ArrayList arrayList,LogWriter _LogWriter, Whitelabel wl,string configTheme)
    {

        productName = wl.GetProgramName;

        LogWriter                = _LogWriter;

        InitializeComponent();
        ProfilerServices.setProgramIcon(LogWriter, wl);
        ProfilerServices.setConsoleAllImages(wl, LogWriter, this,null);

        ThemeModeWinForms.LoadThemeToWinForm(LogWriter,configTheme,null,this);


        LogWriter.LogWrite("AdSearchForm()");
        StartPosition   = System.Windows.Forms.FormStartPosition.CenterParent;

        // The caller's list is bound as it is, not copied, and a null argument becomes an empty
        // list so the grid always has a data source.
        this.arrayList = arrayList ?? new System.Collections.ArrayList();
        dataGridViewAd.DataSource = this.arrayList;
    }

    /// <summary>
    /// Lettura utenti/gruppi da Active Directory in un ArrayList, con in piu' i
    /// gruppi predefiniti; usata dal pulsante Refresh.
    /// </summary>
    private ArrayList LeggiDirectory()
    {
        // Everything is read into a fresh list, so a failure part way through leaves the grid's
        // current list untouched; the click handler swaps entries in only on success.
        var nuovi = new ArrayList();

        {
            LogWriter.LogWrite("Loading users and groups from the domain...");
            var prc = new PrincipalContext(ContextType.Domain);
            int i = 1;
            using (prc)
            using (var ps = new PrincipalSearcher(new UserPrincipal(prc)))
            {
                foreach (Principal result in ps.FindAll())
                {
                    var directoryEntry = result.GetUnderlyingObject() as DirectoryEntry;
                    // Same rule as the first constructor: a user whose objectSid is not a byte
                    // array is left out.
                    byte[] bytes = ObjectToByteArray(directoryEntry.Properties["objectSid"].Value);
                    if (bytes != null)
                    {
                        string sid = new SecurityIdentifier(bytes, 0).ToString();
                        nuovi.Add(new MyObject(directoryEntry.Properties["samAccountName"].Value.ToString(), "User", sid));
                    }
                    i++;
                }
            }

            using (var prc1 = new PrincipalContext(ContextType.Domain))
            using (var searchGroup = new PrincipalSearcher(new GroupPrincipal(prc1)))
            using (var gruppi = searchGroup.FindAll())
            {
            foreach (Principal p in gruppi)
            {
                string sid = p.Sid?.Value;
                if (string.IsNullOrEmpty(sid))
                {
                    var dirEntry = p.GetUnderlyingObject() as DirectoryEntry;
                    if (dirEntry.Properties.Contains("objectSid"))
                    {
                        byte[] bytes = (byte[])dirEntry.Properties["objectSid"].Value;
                        sid = new SecurityIdentifier(bytes, 0).ToString();
                    }
                }
                nuovi.Add(new MyObject(p.SamAccountName, "Group", sid));
                i++;
            }
            }
            // Only this path adds the built-in groups, skipping any SID the domain search already
            // returned; a list loaded by the first constructor shows them after the first refresh.
            AggiungiGruppiPredefiniti(nuovi);
        }

        return nuovi;
    }

    /// <summary>
    /// Returns the object only when it already is a byte array; null and every other type give
    /// null, which both callers treat as having no SID.
    /// </summary>
    public Byte[] ObjectToByteArray(Object obj)
    {
        if (obj == null)
            return null;
        byte[] result= obj as byte[];
        if (result != null)
        {
            return result;
        }
        else
        {
            return null;
        }
    }
    
    private void textBox1_TextChanged(object sender, System.EventArgs e)
    {

        // The CurrencyManager of the grid's data source; binding is suspended around each Visible
        // change because the grid refuses to hide the row at the manager's current position.
        System.Windows.Forms.CurrencyManager currencyManager1 = (System.Windows.Forms.CurrencyManager)this.BindingContext[this.dataGridViewAd.DataSource];


        for (int i = 0; i < dataGridViewAd.Rows.Count; i++)
        {
            DataGridViewRow row = dataGridViewAd.Rows[i];
            // Case-insensitive substring match on the Name cell: typing adm keeps Administrators
            // visible, and empty text shows every row because IndexOf of an empty string returns
            // 0.
            if (row.Cells[0].Value.ToString().IndexOf(this.textBoxAdSearch.Text, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                currencyManager1.SuspendBinding();
                row.Selected = false;
                row.Visible = true;
                currencyManager1.ResumeBinding();
            }
            else
            {
                currencyManager1.SuspendBinding();
                row.Selected = false;
                row.Visible = false;
                currencyManager1.ResumeBinding();
            }
        }
    }

    private void buttonAdSelect_Click(object sender, System.EventArgs e)
    {
        returnResult();
    }

    private void dataGridViewAd_CellDoubleClick(object sender, System.Windows.Forms.DataGridViewCellEventArgs e)
    {
        if (IsDisposed || Disposing)
            return;
        returnResult();
    }

    /// <summary>
    /// Ricarica la lista di utenti e gruppi dal dominio sullo stesso ArrayList a cui
    /// e' legata la griglia, senza chiudere la finestra.
    /// </summary>
    private void buttonADRefresh_Click(object sender, System.EventArgs e)
    {
        try
        {
            // labelADrefresh is docked to fill the whole client area, so once brought to front it
            // covers every other control while the load runs.
            labelADrefresh.Text = "Loading users and groups...";
            labelADrefresh.Visible = true;
            labelADrefresh.BringToFront();
            // Forces the overlay to paint now, since LeggiDirectory runs on the UI thread and no
            // paint messages are handled until it returns.
            labelADrefresh.Refresh();
            UseWaitCursor = true;
            // Disabled so a second click cannot start another load; the finally block enables it
            // again.
            buttonADRefresh.Enabled = false;

            ArrayList nuovi = LeggiDirectory();

            // ArrayList raises no change notifications, so the grid picks up the new contents only
            // when DataSource is set again after the list is refilled.
            dataGridViewAd.DataSource = null;
            arrayList.Clear();
            arrayList.AddRange(nuovi);
            dataGridViewAd.DataSource = arrayList;
            LogWriter.LogWrite("Users and groups reloaded: " + arrayList.Count + " entries.");
        }
        catch (Exception ex)
        {
            // The full exception goes to the log, and only its message is shown to the user; the
            // previous entries stay bound.
            LogWriter.LogWrite(LogType.Error, "Could not reload users and groups: " + ex.ToString());
            MessageBox.Show(this,
                "Could not read users and groups from the domain.\r\n\r\n" + ex.Message +
                "\r\n\r\nThe list already loaded is still usable.",
                productName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }
        finally
        {
            // Ripristino della finestra anche in caso di errore.
            try
            {
                // The restore steps have their own try, so an error here is logged as a warning
                // instead of escaping the click handler.
                UseWaitCursor = false;
                buttonADRefresh.Enabled = true;
                labelADrefresh.Visible = false;
                labelADrefresh.SendToBack();
            }
            catch (Exception exUi)
            {
                LogWriter.LogWrite(LogType.Warning, "Could not restore the window after the refresh: " + exUi.Message);
            }
        }
    }

    private void dataGridViewAd_KeyPress(object sender, KeyPressEventArgs e)
    {
        
    }

    private void dataGridViewAd_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
    {
        // Return on the grid behaves like the Select button.
        if (e.KeyCode == Keys.Return)
        {
            returnResult();
        }
    }

    public void returnResult()
    {
        try
        {
            // The current cell, not a row's Selected flag, decides which row is returned; with no
            // current cell this throws and lands in the catch.
            int rowIndex=dataGridViewAd.CurrentCell.RowIndex;
            // Columns are looked up by object, so reordering them does not break the reads; the
            // SID column is hidden, but its cells still hold the bound value.
            int SIDIndex=dataGridViewAd.Columns.IndexOf(SID);
            ReturnName = dataGridViewAd.Rows[rowIndex].Cells[SIDIndex].Value.ToString();
            // Nome visualizzato (Nome colonna) — il valore salvato resta il SID sopra.
            int nameIndex = dataGridViewAd.Columns.IndexOf(nameDataGridViewTextBoxColumn);
            // IndexOf gives -1 for a column not in the grid, and ReturnDisplayName then keeps
            // whatever value it had before.
            if (nameIndex >= 0)
                ReturnDisplayName = dataGridViewAd.Rows[rowIndex].Cells[nameIndex].Value?.ToString();
        }
        catch (System.Exception)
        {
            // ReturnDisplayName is not cleared here and the dialog still closes with OK, so
            // callers must test ReturnName for null.
            ReturnName = null;
        }

        DialogResult = DialogResult.OK;
        this.Dispose();
        Close();
    }


    /// <summary>
    /// components is the designer container that owns myObjectBindingSource, so disposing it
    /// releases the binding source too.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AdSearchForm));
            this.textBoxAdSearch = new System.Windows.Forms.TextBox();
            this.dataGridViewAd = new System.Windows.Forms.DataGridView();
            this.nameDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.typeDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.SID = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.myObjectBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.buttonAdSelect = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.buttonADRefresh = new System.Windows.Forms.Button();
            this.labelADrefresh = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewAd)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.myObjectBindingSource)).BeginInit();
            this.SuspendLayout();
            // 
            // textBoxAdSearch
            // 
            this.textBoxAdSearch.Location = new System.Drawing.Point(79, 15);
            this.textBoxAdSearch.Margin = new System.Windows.Forms.Padding(4);
            this.textBoxAdSearch.Name = "textBoxAdSearch";
            this.textBoxAdSearch.Size = new System.Drawing.Size(656, 22);
            this.textBoxAdSearch.TabIndex = 0;
            this.textBoxAdSearch.TextChanged += new System.EventHandler(this.textBox1_TextChanged);
            // 
            // dataGridViewAd
            // 
            this.dataGridViewAd.AllowUserToAddRows = false;
            this.dataGridViewAd.AllowUserToDeleteRows = false;
            this.dataGridViewAd.AllowUserToResizeRows = false;
            this.dataGridViewAd.AutoGenerateColumns = false;
            this.dataGridViewAd.BackgroundColor = System.Drawing.SystemColors.Window;
            this.dataGridViewAd.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridViewAd.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.nameDataGridViewTextBoxColumn,
            this.typeDataGridViewTextBoxColumn,
            this.SID});
            this.dataGridViewAd.DataSource = this.myObjectBindingSource;
            this.dataGridViewAd.Location = new System.Drawing.Point(16, 47);
            this.dataGridViewAd.Margin = new System.Windows.Forms.Padding(4);
            this.dataGridViewAd.MultiSelect = false;
            this.dataGridViewAd.Name = "dataGridViewAd";
            this.dataGridViewAd.ReadOnly = true;
            this.dataGridViewAd.RowHeadersVisible = false;
            this.dataGridViewAd.RowHeadersWidth = 51;
            this.dataGridViewAd.Size = new System.Drawing.Size(720, 567);
            this.dataGridViewAd.TabIndex = 1;
            this.dataGridViewAd.CellContentDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridViewAd_CellDoubleClick);
            this.dataGridViewAd.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridViewAd_CellDoubleClick);
            this.dataGridViewAd.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.dataGridViewAd_KeyPress);
            this.dataGridViewAd.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.dataGridViewAd_PreviewKeyDown);
            // 
            // nameDataGridViewTextBoxColumn
            // 
            this.nameDataGridViewTextBoxColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.nameDataGridViewTextBoxColumn.DataPropertyName = "Name";
            this.nameDataGridViewTextBoxColumn.HeaderText = "Name";
            this.nameDataGridViewTextBoxColumn.MinimumWidth = 200;
            this.nameDataGridViewTextBoxColumn.Name = "nameDataGridViewTextBoxColumn";
            this.nameDataGridViewTextBoxColumn.ReadOnly = true;
            // 
            // typeDataGridViewTextBoxColumn
            // 
            this.typeDataGridViewTextBoxColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.typeDataGridViewTextBoxColumn.DataPropertyName = "Type";
            this.typeDataGridViewTextBoxColumn.HeaderText = "Type";
            this.typeDataGridViewTextBoxColumn.MinimumWidth = 60;
            this.typeDataGridViewTextBoxColumn.Name = "typeDataGridViewTextBoxColumn";
            this.typeDataGridViewTextBoxColumn.ReadOnly = true;
            this.typeDataGridViewTextBoxColumn.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.typeDataGridViewTextBoxColumn.Width = 60;
            // 
            // SID
            // 
            this.SID.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.SID.DataPropertyName = "SID";
            this.SID.HeaderText = "SID";
            this.SID.MinimumWidth = 6;
            this.SID.Name = "SID";
            this.SID.ReadOnly = true;
            this.SID.Visible = false;
            this.SID.Width = 125;
            // 
            // myObjectBindingSource
            // 
            this.myObjectBindingSource.DataSource = typeof(AdSearchForm.MyObject);
            // 
            // buttonAdSelect
            // 
            this.buttonAdSelect.Location = new System.Drawing.Point(636, 622);
            this.buttonAdSelect.Margin = new System.Windows.Forms.Padding(4);
            this.buttonAdSelect.Name = "buttonAdSelect";
            this.buttonAdSelect.Size = new System.Drawing.Size(100, 28);
            this.buttonAdSelect.TabIndex = 2;
            this.buttonAdSelect.Text = "Select";
            this.buttonAdSelect.UseVisualStyleBackColor = true;
            this.buttonAdSelect.Click += new System.EventHandler(this.buttonAdSelect_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 18);
            this.label1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(53, 16);
            this.label1.TabIndex = 3;
            this.label1.Text = "Search:";
            // 
            // buttonADRefresh
            // 
            this.buttonADRefresh.Location = new System.Drawing.Point(16, 622);
            this.buttonADRefresh.Margin = new System.Windows.Forms.Padding(4);
            this.buttonADRefresh.Name = "buttonADRefresh";
            this.buttonADRefresh.Size = new System.Drawing.Size(100, 28);
            this.buttonADRefresh.TabIndex = 4;
            this.buttonADRefresh.Text = "Refresh";
            this.buttonADRefresh.UseVisualStyleBackColor = true;
            this.buttonADRefresh.Click += new System.EventHandler(this.buttonADRefresh_Click);
            // 
            // labelADrefresh
            // 
            this.labelADrefresh.BackColor = System.Drawing.SystemColors.ScrollBar;
            this.labelADrefresh.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.labelADrefresh.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelADrefresh.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelADrefresh.ForeColor = System.Drawing.SystemColors.WindowText;
            this.labelADrefresh.Location = new System.Drawing.Point(0, 0);
            this.labelADrefresh.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelADrefresh.Name = "labelADrefresh";
            this.labelADrefresh.Size = new System.Drawing.Size(752, 661);
            this.labelADrefresh.TabIndex = 0;
            this.labelADrefresh.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.labelADrefresh.Visible = false;
            // 
            // AdSearchForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(752, 661);
            this.Controls.Add(this.buttonADRefresh);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.buttonAdSelect);
            this.Controls.Add(this.dataGridViewAd);
            this.Controls.Add(this.textBoxAdSearch);
            this.Controls.Add(this.labelADrefresh);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "AdSearchForm";
            this.Text = "Active Directory Search";
            this.TopMost = true;
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewAd)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.myObjectBindingSource)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

    }
    
    #endregion
}
