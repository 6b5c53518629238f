using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

partial class FormLicense
{
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private IContainer components = null;

    private Button buttonLicSave;
    private TextBox textBoxLicName;
    private TextBox textBoxLicPath;
    private Label label1;
    private Label label2;
    private Button buttonLicBrowse;
    private GroupBox groupBox1;
    private GroupBox groupBox2;
    private Button buttonLicRead;
    private Label label10;
    private Label label9;
    private Label label8;
    private GroupBox groupBox3;
    private NumericUpDown numericUpDownYear;
    private NumericUpDown numericUpDownMonth;
    private NumericUpDown numericUpDownDay;

    /// <summary>
    /// Clean up any resources being used.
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

    private void InitializeComponent()
    {
        ComponentResourceManager resources = new ComponentResourceManager(typeof(FormLicense));
        this.buttonLicSave = new Button();
        this.textBoxLicName = new TextBox();
        this.textBoxLicPath = new TextBox();
        this.label1 = new Label();
        this.label2 = new Label();
        this.buttonLicBrowse = new Button();
        this.groupBox1 = new GroupBox();
        this.groupBox2 = new GroupBox();
        this.buttonLicRead = new Button();
        this.label10 = new Label();
        this.label9 = new Label();
        this.label8 = new Label();
        this.groupBox3 = new GroupBox();
        this.numericUpDownYear = new NumericUpDown();
        this.numericUpDownMonth = new NumericUpDown();
        this.numericUpDownDay = new NumericUpDown();
        this.groupBox1.SuspendLayout();
        this.groupBox2.SuspendLayout();
        this.groupBox3.SuspendLayout();
        ((ISupportInitialize)(this.numericUpDownYear)).BeginInit();
        ((ISupportInitialize)(this.numericUpDownMonth)).BeginInit();
        ((ISupportInitialize)(this.numericUpDownDay)).BeginInit();
        this.SuspendLayout();
        // 
        // buttonLicSave
        // 
        this.buttonLicSave.Location = new Point(371, 465);
        this.buttonLicSave.Margin = new Padding(4);
        this.buttonLicSave.Name = "buttonLicSave";
        this.buttonLicSave.Size = new Size(100, 28);
        this.buttonLicSave.TabIndex = 0;
        this.buttonLicSave.Text = "Save";
        this.buttonLicSave.UseVisualStyleBackColor = true;
        this.buttonLicSave.Click += new System.EventHandler(this.buttonLicSave_Click);
        // 
        // textBoxLicName
        // 
        this.textBoxLicName.Location = new Point(12, 68);
        this.textBoxLicName.Margin = new Padding(4);
        this.textBoxLicName.Name = "textBoxLicName";
        this.textBoxLicName.Size = new Size(441, 22);
        this.textBoxLicName.TabIndex = 1;
        // 
        // textBoxLicPath
        // 
        this.textBoxLicPath.Location = new Point(52, 70);
        this.textBoxLicPath.Margin = new Padding(4);
        this.textBoxLicPath.Name = "textBoxLicPath";
        this.textBoxLicPath.Size = new Size(401, 22);
        this.textBoxLicPath.TabIndex = 2;
        // 
        // label1
        // 
        this.label1.AutoSize = true;
        this.label1.Location = new Point(8, 36);
        this.label1.Margin = new Padding(4, 0, 4, 0);
        this.label1.Name = "label1";
        this.label1.Size = new Size(47, 16);
        this.label1.TabIndex = 3;
        this.label1.Text = "Name:";
        // 
        // label2
        // 
        this.label2.AutoSize = true;
        this.label2.Location = new Point(8, 39);
        this.label2.Margin = new Padding(4, 0, 4, 0);
        this.label2.Name = "label2";
        this.label2.Size = new Size(37, 16);
        this.label2.TabIndex = 4;
        this.label2.Text = "Path:";
        // 
        // buttonLicBrowse
        // 
        this.buttonLicBrowse.Location = new Point(12, 70);
        this.buttonLicBrowse.Margin = new Padding(4);
        this.buttonLicBrowse.Name = "buttonLicBrowse";
        this.buttonLicBrowse.Size = new Size(32, 25);
        this.buttonLicBrowse.TabIndex = 5;
        this.buttonLicBrowse.Text = "...";
        this.buttonLicBrowse.UseVisualStyleBackColor = true;
        this.buttonLicBrowse.Click += new System.EventHandler(this.buttonLicBrowse_Click);
        // 
        // groupBox1
        // 
        this.groupBox1.Controls.Add(this.label1);
        this.groupBox1.Controls.Add(this.textBoxLicName);
        this.groupBox1.Location = new Point(16, 15);
        this.groupBox1.Margin = new Padding(4);
        this.groupBox1.Name = "groupBox1";
        this.groupBox1.Padding = new Padding(4);
        this.groupBox1.Size = new Size(465, 121);
        this.groupBox1.TabIndex = 6;
        this.groupBox1.TabStop = false;
        this.groupBox1.Text = "Customer";
        // 
        // groupBox2
        // 
        this.groupBox2.Controls.Add(this.label2);
        this.groupBox2.Controls.Add(this.textBoxLicPath);
        this.groupBox2.Controls.Add(this.buttonLicBrowse);
        this.groupBox2.Location = new Point(16, 292);
        this.groupBox2.Margin = new Padding(4);
        this.groupBox2.Name = "groupBox2";
        this.groupBox2.Padding = new Padding(4);
        this.groupBox2.Size = new Size(465, 154);
        this.groupBox2.TabIndex = 7;
        this.groupBox2.TabStop = false;
        this.groupBox2.Text = "License File";
        // 
        // buttonLicRead
        // 
        this.buttonLicRead.Location = new Point(28, 464);
        this.buttonLicRead.Margin = new Padding(4);
        this.buttonLicRead.Name = "buttonLicRead";
        this.buttonLicRead.Size = new Size(100, 28);
        this.buttonLicRead.TabIndex = 8;
        this.buttonLicRead.Text = "Read";
        this.buttonLicRead.UseVisualStyleBackColor = true;
        this.buttonLicRead.Click += new System.EventHandler(this.buttonLicRead_Click);
        // 
        // label10
        // 
        this.label10.AutoSize = true;
        this.label10.Location = new Point(305, 39);
        this.label10.Margin = new Padding(4, 0, 4, 0);
        this.label10.Name = "label10";
        this.label10.Size = new Size(36, 16);
        this.label10.TabIndex = 35;
        this.label10.Text = "Year";
        // 
        // label9
        // 
        this.label9.AutoSize = true;
        this.label9.Location = new Point(149, 39);
        this.label9.Margin = new Padding(4, 0, 4, 0);
        this.label9.Name = "label9";
        this.label9.Size = new Size(43, 16);
        this.label9.TabIndex = 34;
        this.label9.Text = "Month";
        // 
        // label8
        // 
        this.label8.AutoSize = true;
        this.label8.Location = new Point(7, 39);
        this.label8.Margin = new Padding(4, 0, 4, 0);
        this.label8.Name = "label8";
        this.label8.Size = new Size(32, 16);
        this.label8.TabIndex = 32;
        this.label8.Text = "Day";
        // 
        // groupBox3
        // 
        this.groupBox3.Controls.Add(this.numericUpDownYear);
        this.groupBox3.Controls.Add(this.numericUpDownMonth);
        this.groupBox3.Controls.Add(this.numericUpDownDay);
        this.groupBox3.Controls.Add(this.label10);
        this.groupBox3.Controls.Add(this.label9);
        this.groupBox3.Controls.Add(this.label8);
        this.groupBox3.Location = new Point(17, 155);
        this.groupBox3.Margin = new Padding(4);
        this.groupBox3.Name = "groupBox3";
        this.groupBox3.Padding = new Padding(4);
        this.groupBox3.Size = new Size(464, 123);
        this.groupBox3.TabIndex = 36;
        this.groupBox3.TabStop = false;
        this.groupBox3.Text = "Expiration date";
        // 
        // numericUpDownYear
        // 
        this.numericUpDownYear.Location = new Point(309, 69);
        this.numericUpDownYear.Margin = new Padding(4);
        this.numericUpDownYear.Maximum = new decimal(new int[] { 10000, 0, 0, 0 });
        this.numericUpDownYear.Name = "numericUpDownYear";
        this.numericUpDownYear.Size = new Size(100, 22);
        this.numericUpDownYear.TabIndex = 38;
        // 
        // numericUpDownMonth
        // 
        this.numericUpDownMonth.Location = new Point(153, 69);
        this.numericUpDownMonth.Margin = new Padding(4);
        this.numericUpDownMonth.Maximum = new decimal(new int[] { 12, 0, 0, 0 });
        this.numericUpDownMonth.Name = "numericUpDownMonth";
        this.numericUpDownMonth.Size = new Size(59, 22);
        this.numericUpDownMonth.TabIndex = 37;
        // 
        // numericUpDownDay
        // 
        this.numericUpDownDay.Location = new Point(8, 70);
        this.numericUpDownDay.Margin = new Padding(4);
        this.numericUpDownDay.Maximum = new decimal(new int[] { 31, 0, 0, 0 });
        this.numericUpDownDay.Name = "numericUpDownDay";
        this.numericUpDownDay.Size = new Size(55, 22);
        this.numericUpDownDay.TabIndex = 36;
        // 
        // FormLicense
        // 
        this.AutoScaleDimensions = new SizeF(8F, 16F);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.ClientSize = new Size(496, 507);
        this.Controls.Add(this.groupBox3);
        this.Controls.Add(this.buttonLicRead);
        this.Controls.Add(this.groupBox2);
        this.Controls.Add(this.groupBox1);
        this.Controls.Add(this.buttonLicSave);
        this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
        this.Margin = new Padding(4);
        this.Name = "FormLicense";
        this.Text = "License Manager";
        this.FormClosed += new FormClosedEventHandler(this.FormLicense_FormClosed);
        this.groupBox1.ResumeLayout(false);
        this.groupBox1.PerformLayout();
        this.groupBox2.ResumeLayout(false);
        this.groupBox2.PerformLayout();
        this.groupBox3.ResumeLayout(false);
        this.groupBox3.PerformLayout();
        ((ISupportInitialize)(this.numericUpDownYear)).EndInit();
        ((ISupportInitialize)(this.numericUpDownMonth)).EndInit();
        ((ISupportInitialize)(this.numericUpDownDay)).EndInit();
        this.ResumeLayout(false);
    }

    #endregion
}
