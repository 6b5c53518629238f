/*
 * Shows a list of AppModel entries in a grid bound to that list, with an unbound checkbox column
 * in front, and returns the ticked entries when OK is pressed. The list constructor stores the
 * list in a static field, binds it, then hides, relabels or resizes bound columns by name. The OK
 * handler rebuilds the static checked list from the checkbox cells, copies it into ReturnName,
 * sets DialogResult and closes. The list, checked list and LogWriter are static, so each new form
 * replaces what an earlier instance left in them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

    public class FormImportMenuFolder : Form
    {
        /// <summary>
        /// Set only by the OK handler, as a new list copied from the static checked list, so a
        /// later Clear of that list does not change it; after Cancel on a fresh form it stays null.
        /// </summary>
        public List<AppModel> ReturnName { get; set; }

        private DataGridView dataGridViewShortcutList;
        private Button buttonFormImpFolderOK;
        private Button buttonFormImpFolderCancel;
        private Button buttonFormImpFolderCheckAll;
        private Button buttonFormImpFolderDisableAll;

        /// <summary>
        /// The OK handler indexes this list by grid row index, which matches only because the grid
        /// is bound to this same list.
        /// </summary>
        private static List<AppModel> importFolderAppList = new List<AppModel>();
        /// <summary>
        /// Static, so it is shared by every instance of the form; each OK click clears it before
        /// adding its own selections.
        /// </summary>
        public static List<AppModel> importFolderAppListChecked = new List<AppModel>();
        private DataGridViewCheckBoxColumn ColumnMenuImportCheck;
        private static string productName = "";

        public Label labelSelectedFolder;

        // The component manager for resources and disposal.
        private System.ComponentModel.IContainer components = null;
        // Log Writer interface instance
        public static LogWriter LogWriter = new LogWriter();

        /// <summary>
        /// Leaves the grid unbound, so it shows just the checkbox column with no data rows and OK
        /// returns an empty list.
        /// </summary>
        public FormImportMenuFolder(LogWriter _LogWriter, Whitelabel wl, string configTheme)
        {
            productName = wl.GetProgramName;

            // Overwrites the static writer, so every instance logs through the writer of the form
            // built last.
            LogWriter = _LogWriter;
            InitializeComponent();

            ProfilerServices.setProgramIcon(LogWriter, wl);
            ProfilerServices.setConsoleAllImages(wl, LogWriter, this, null);
            
            ThemeModeWinForms.LoadThemeToWinForm(LogWriter, configTheme, null, this); ;
        }

        /// <summary>
        /// Building App List
        /// </summary>
        /// <param name="l">List of Apps</param>
        public FormImportMenuFolder(List<AppModel> l, LogWriter _LogWriter, Whitelabel wl, string configTheme)
        {
            productName = wl.GetProgramName;

            LogWriter = _LogWriter;
            InitializeComponent();

            ProfilerServices.setProgramIcon(LogWriter, wl);
            ProfilerServices.setConsoleAllImages(wl, LogWriter, this, null);

            ThemeModeWinForms.LoadThemeToWinForm(LogWriter, configTheme, null, this); ;

            dataGridViewShortcutList.RowHeadersVisible = false;

            importFolderAppList = l;
            // Binding adds the generated columns after the checkbox column from
            // InitializeComponent, so that column keeps index 0.
            dataGridViewShortcutList.DataSource = importFolderAppList;
            try
            {
                // Columns[name] yields null for a property the model lacks, and the
                // NullReferenceException is swallowed, so each step is wrapped on its own and one
                // missing column does not stop the others.
                try
                {
                    dataGridViewShortcutList.Columns["Name"].AutoSizeMode = DataGridViewAutoSizeColumnMode.DisplayedCells;
                }
                catch { }
                try
                {
                    dataGridViewShortcutList.Columns["CommandLine"].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                }
                catch { }
                try
                {
                    dataGridViewShortcutList.Columns["CommandLine"].HeaderText = "Command line";
                }
                catch { }
                try
                {
                    dataGridViewShortcutList.Columns["DesktopShortcut"].HeaderText = "Create desktop shortcut";
                }
                catch { }
                try
                {
                    dataGridViewShortcutList.Columns["DesktopShortcutOnce"].Visible = false;
                }
                catch { }
                try
                {
                    dataGridViewShortcutList.Columns["isApp"].Visible = false;
                }
                catch { }
                try
                {
                    dataGridViewShortcutList.Columns["menuPath"].Visible = false;
                }
                catch { }
                try
                {
                    dataGridViewShortcutList.Columns["appID"].Visible = false;
                }
                catch { }
                try
                {
                    dataGridViewShortcutList.Columns["Permission"].Visible = false;
                }
                catch { }
                try
                {
                    dataGridViewShortcutList.Columns["NotPermission"].Visible = false;
                }
                catch { }
                try
                {
                    dataGridViewShortcutList.Columns["Icon"].Visible = false;
                }
                catch { }
                try
                {
                    dataGridViewShortcutList.Columns["Ico"].Visible = false;
                }
                catch { }
                try
                {
                    dataGridViewShortcutList.Columns["IsApp"].Width = 30;
                }
                catch { }
                try
                {
                    dataGridViewShortcutList.Columns["Enable"].Width = 50;
                }
                catch { }
                try
                {
                    dataGridViewShortcutList.Columns["WorkingDir"].Visible = false;
                }
                catch { }
                try
                {
                    dataGridViewShortcutList.Columns["Parameters"].Visible = false;
                }
                catch { }
                try
                {
                    dataGridViewShortcutList.Columns["Img"].HeaderText = "Icon";
                }
                catch { }
                try
                {
                    dataGridViewShortcutList.Columns["Img"].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
                }
                catch { }
                try
                {
                    dataGridViewShortcutList.RowTemplate.Height = 30;
                }
                catch { }
            }
            catch { }
        }

        /// <summary>
        /// Toggles each row on its own rather than setting one state: null or false becomes true
        /// and true becomes false, so ticks [true, null, false] become [false, true, true]. Any
        /// failure, such as a cell that is not a checkbox, is silently ignored.
        /// </summary>
        private void buttonFormImpFolderCheckAll_Click(object sender, EventArgs e)
        {
            try
            {
                foreach (DataGridViewRow row in this.dataGridViewShortcutList.Rows)
                {
                    DataGridViewCheckBoxCell checkCell = (DataGridViewCheckBoxCell)row.Cells[0];
                    checkCell.Value = checkCell.Value == null || !(bool)checkCell.Value;
                }
            }
            catch { }
        }

        private void buttonFormImpFolderDisableAll_Click(object sender, EventArgs e)
        {
            try
            {
                // The Enable column is found by name; if it is absent the null dereference is
                // caught and logged, and no row changes.
                int colIndex = dataGridViewShortcutList.Columns["Enable"].Index;
                foreach (DataGridViewRow row in this.dataGridViewShortcutList.Rows)
                {
                    DataGridViewCheckBoxCell checkCell = (DataGridViewCheckBoxCell)row.Cells[colIndex];
                    // Same per-row toggle as the check-all handler, applied to the Enable value,
                    // which writes through the binding into each AppModel.
                    checkCell.Value = checkCell.Value == null || !(bool)checkCell.Value;
                }
            }
            catch (Exception err) { LogWriter.LogWrite(LogType.Error, err.ToString()); }
        }

        /// <summary>
        /// Leaves ReturnName and the static checked list untouched, so the caller must read
        /// DialogResult before using them.
        /// </summary>
        private void buttonFormImpFolderCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Dispose();
            Close();
        }

        private void buttonFormImpFolderOK_Click(object sender, EventArgs e)
        {
            // Cleared first so selections made in an earlier instance, which share this static
            // list, do not carry into this result.
            importFolderAppListChecked.Clear();
            try
            {
                foreach (DataGridViewRow row in this.dataGridViewShortcutList.Rows)
                {
                    DataGridViewCheckBoxCell checkCell = (DataGridViewCheckBoxCell)row.Cells[0];
                    // A cell never clicked holds null and counts as unticked.
                    if (checkCell.Value != null && (bool)checkCell.Value)
                    {
                        // If checked, add to the list
                        importFolderAppListChecked.Add(importFolderAppList[row.Index]);
                    }

                }
            }
            catch (Exception err) { LogWriter.LogWrite(LogType.Error, err.ToString()); }

            // Returns a copy of the shared static list.
            ReturnName = new List<AppModel>(importFolderAppListChecked);
            // Writes one log line per selected app name.
            foreach (AppModel app in importFolderAppListChecked)
                LogWriter.LogWrite("App: " + app.Name);
            // Set before closing so the caller of ShowDialog receives OK.
            DialogResult = DialogResult.OK;
            Dispose();
            Close();
        }

        private void FormImportMenuFolder_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Logs index, name and header text of every column, which shows the names the
        /// constructor's lookups must match.
        /// </summary>
        private void listAllColumns()
        {
            foreach (DataGridViewColumn column in dataGridViewShortcutList.Columns)
            {
                LogWriter.LogWrite("- Columns index " + column.Index + " - Name " + column.Name + " - Header text " + column.HeaderText);
            }
        }

        /// <summary>
        /// Releases the designer component container only on explicit disposal, then lets the base
        /// form dispose its controls.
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
        /// Adds the checkbox column to the grid before any data binding, which places it at index 0
        /// where the OK and check-all handlers read Cells[0]. The grid is anchored on all sides and
        /// the buttons to the bottom, so resizing the form grows the grid.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormImportMenuFolder));
            this.dataGridViewShortcutList = new System.Windows.Forms.DataGridView();
            this.ColumnMenuImportCheck = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.buttonFormImpFolderOK = new System.Windows.Forms.Button();
            this.buttonFormImpFolderCancel = new System.Windows.Forms.Button();
            this.buttonFormImpFolderCheckAll = new System.Windows.Forms.Button();
            this.buttonFormImpFolderDisableAll = new System.Windows.Forms.Button();
            this.labelSelectedFolder = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewShortcutList)).BeginInit();
            this.SuspendLayout();
            // 
            // dataGridViewShortcutList
            // 
            this.dataGridViewShortcutList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dataGridViewShortcutList.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridViewShortcutList.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.ColumnMenuImportCheck});
            this.dataGridViewShortcutList.Location = new System.Drawing.Point(5, 4);
            this.dataGridViewShortcutList.Name = "dataGridViewShortcutList";
            this.dataGridViewShortcutList.Size = new System.Drawing.Size(961, 501);
            this.dataGridViewShortcutList.TabIndex = 0;
            // 
            // ColumnMenuImportCheck
            // 
            this.ColumnMenuImportCheck.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            this.ColumnMenuImportCheck.HeaderText = "";
            this.ColumnMenuImportCheck.MinimumWidth = 20;
            this.ColumnMenuImportCheck.Name = "ColumnMenuImportCheck";
            this.ColumnMenuImportCheck.Width = 20;
            // 
            // buttonFormImpFolderOK
            // 
            this.buttonFormImpFolderOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonFormImpFolderOK.Location = new System.Drawing.Point(891, 511);
            this.buttonFormImpFolderOK.Name = "buttonFormImpFolderOK";
            this.buttonFormImpFolderOK.Size = new System.Drawing.Size(75, 23);
            this.buttonFormImpFolderOK.TabIndex = 1;
            this.buttonFormImpFolderOK.Text = "OK";
            this.buttonFormImpFolderOK.UseVisualStyleBackColor = true;
            this.buttonFormImpFolderOK.Click += new System.EventHandler(this.buttonFormImpFolderOK_Click);
            // 
            // buttonFormImpFolderCancel
            // 
            this.buttonFormImpFolderCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonFormImpFolderCancel.Location = new System.Drawing.Point(810, 511);
            this.buttonFormImpFolderCancel.Name = "buttonFormImpFolderCancel";
            this.buttonFormImpFolderCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonFormImpFolderCancel.TabIndex = 2;
            this.buttonFormImpFolderCancel.Text = "Cancel";
            this.buttonFormImpFolderCancel.UseVisualStyleBackColor = true;
            this.buttonFormImpFolderCancel.Click += new System.EventHandler(this.buttonFormImpFolderCancel_Click);
            // 
            // buttonFormImpFolderCheckAll
            // 
            this.buttonFormImpFolderCheckAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonFormImpFolderCheckAll.Location = new System.Drawing.Point(5, 511);
            this.buttonFormImpFolderCheckAll.Name = "buttonFormImpFolderCheckAll";
            this.buttonFormImpFolderCheckAll.Size = new System.Drawing.Size(127, 23);
            this.buttonFormImpFolderCheckAll.TabIndex = 3;
            this.buttonFormImpFolderCheckAll.Text = "Check/Uncheck all";
            this.buttonFormImpFolderCheckAll.UseVisualStyleBackColor = true;
            this.buttonFormImpFolderCheckAll.Click += new System.EventHandler(this.buttonFormImpFolderCheckAll_Click);
            // 
            // buttonFormImpFolderDisableAll
            // 
            this.buttonFormImpFolderDisableAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonFormImpFolderDisableAll.Location = new System.Drawing.Point(138, 511);
            this.buttonFormImpFolderDisableAll.Name = "buttonFormImpFolderDisableAll";
            this.buttonFormImpFolderDisableAll.Size = new System.Drawing.Size(127, 23);
            this.buttonFormImpFolderDisableAll.TabIndex = 4;
            this.buttonFormImpFolderDisableAll.Text = "Enable/Disable all";
            this.buttonFormImpFolderDisableAll.UseVisualStyleBackColor = true;
            this.buttonFormImpFolderDisableAll.Click += new System.EventHandler(this.buttonFormImpFolderDisableAll_Click);
            // 
            // labelSelectedFolder
            // 
            this.labelSelectedFolder.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelSelectedFolder.ForeColor = System.Drawing.Color.Red;
            this.labelSelectedFolder.Location = new System.Drawing.Point(283, 511);
            this.labelSelectedFolder.Name = "labelSelectedFolder";
            this.labelSelectedFolder.Size = new System.Drawing.Size(214, 23);
            this.labelSelectedFolder.TabIndex = 5;
            this.labelSelectedFolder.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // FormImportMenuFolder
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(970, 537);
            this.Controls.Add(this.labelSelectedFolder);
            this.Controls.Add(this.buttonFormImpFolderDisableAll);
            this.Controls.Add(this.buttonFormImpFolderCheckAll);
            this.Controls.Add(this.buttonFormImpFolderCancel);
            this.Controls.Add(this.buttonFormImpFolderOK);
            this.Controls.Add(this.dataGridViewShortcutList);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FormImportMenuFolder";
            this.Text = "Applications selection";
            this.Load += new System.EventHandler(this.FormImportMenuFolder_Load);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewShortcutList)).EndInit();
            this.ResumeLayout(false);

        }
    }
