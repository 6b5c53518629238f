namespace BrineRio
{
    partial class AdSearchForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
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
            this.myObjectBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.buttonAdSelect = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.buttonADRefresh = new System.Windows.Forms.Button();
            this.labelADrefresh = new System.Windows.Forms.Label();
            this.nameDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.typeDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.SID = new System.Windows.Forms.DataGridViewTextBoxColumn();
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
            // myObjectBindingSource
            // 
            this.myObjectBindingSource.DataSource = typeof(BrineRio.AdSearchForm.MyObject);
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

        private System.Windows.Forms.TextBox textBoxAdSearch;
        private System.Windows.Forms.Button buttonAdSelect;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.BindingSource myObjectBindingSource;
        public System.Windows.Forms.DataGridView dataGridViewAd;
        private System.Windows.Forms.DataGridViewTextBoxColumn nameDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn typeDataGridViewTextBoxColumn;
        private System.Windows.Forms.Button buttonADRefresh;
        private System.Windows.Forms.DataGridViewTextBoxColumn SID;
        private System.Windows.Forms.Label labelADrefresh;
    }
}
