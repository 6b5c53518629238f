/*
 * Small modal dialog that asks for a single name, used for renaming and for new folders or models.
 * Both constructors build the controls, then apply the white-label program icon and images and the
 * configured theme. The second constructor also sets the title and pre-fills the current text. Ok,
 * or Enter in the text box, trims the text into ReturnName and returns OK when something was
 * typed. Otherwise it returns Abort, and Cancel returns Cancel.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;

    public partial class FormTextBox : Form
    {
        private Button buttonOk;
        private TextBox textBoxName;
        private Button buttonCancel;
        private Label label1;
        public string ReturnName { get; set; }

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Static fields are shared by every instance, and each constructor overwrites them, so all
        /// open dialogs use the logger and program name passed to the most recent one.
        /// </summary>
        public static LogWriter LogWriter = new LogWriter();
        private static string productName = "";



        public FormTextBox(LogWriter _LogWriter, Whitelabel wl, string configTheme)
        {

            productName = wl.GetProgramName;
            LogWriter = _LogWriter;
            // Must run before the icon, image and theme calls, because those work on the controls
            // created here.
            InitializeComponent();

            ProfilerServices.setProgramIcon(LogWriter, wl);
            // Called with this form and a null picture box.
            ProfilerServices.setConsoleAllImages(wl, LogWriter, this, null); // pictureConsole =null
            ThemeModeWinForms.LoadThemeToWinForm(LogWriter, configTheme, null, this);


            textBoxName.GotFocus += new System.EventHandler(this.textBoxName_Focus);
         
        }

        // -------------------------------------------- NEW MODEL DIALOG--
        public FormTextBox(string currentText, string title, LogWriter _LogWriter, Whitelabel wl, string configTheme)
        {

            productName = wl.GetProgramName;
            LogWriter = _LogWriter;
            InitializeComponent();
            ProfilerServices.setProgramIcon(LogWriter, wl);
            ProfilerServices.setConsoleAllImages(wl, LogWriter, this, null); // pictureConsole =null
            ThemeModeWinForms.LoadThemeToWinForm(LogWriter, configTheme, null, this);



            // A null title keeps the default "Rename" caption.
            if (title != null) this.Text = title;
            else this.Text = "Rename";


            textBoxName.Text = "";
            textBoxName.GotFocus += new System.EventHandler(this.textBoxName_Focus);
            // A null currentText leaves the box empty. Otherwise the text is shown in black.
            if (currentText != null)
            {
                textBoxName.Text = currentText;
                textBoxName.ForeColor = Color.Black;
                this.Refresh();
            }

           
        }

        // --------------------------------------------

        // ANNULLA
        private void buttonCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            this.Dispose(); // elimina form
            Close();
        }

        // FOCUS - su textbox
        protected void textBoxName_Focus(object sender, EventArgs e)
        {
        }


     

        // OK - conferma nuova cartella
        private void buttonOk_Click(object sender, EventArgs e)
        {
            // The check looks at the trimmed text: " Docs " passes and is trimmed to "Docs" for
            // ReturnName, while an empty or blank box ends with Abort and leaves ReturnName unset.
            if (textBoxName.Text.Trim().Length >= 1)
            {
                ReturnName = textBoxName.Text.Trim();
                DialogResult = DialogResult.OK;
                this.Dispose(); // elimina form
                Close();
            }   
            else
            {
                DialogResult = DialogResult.Abort;
                this.Dispose(); // elimina form
                Close();
            }
        }


        // Enter = Ok
        private void textBoxName_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter runs the same path as clicking Ok, including its validation and close.
            if (e.KeyCode == Keys.Return) buttonOk.PerformClick();

        }

        private void textBoxName_TextChanged(object sender, EventArgs e)
        {
          
        }

        // check if only alphanumberic input
        private void textBoxName_KeyPressed(object sender, KeyPressEventArgs e)
        {
            // The character class matches ASCII letters, digits and the comma, but the result of
            // the test has no effect here. Every key press is written to the log with the current
            // text.
            Regex regex = new Regex("[A-Z,a-z,0-9]");
            if (!regex.IsMatch(e.KeyChar.ToString()))
            {
                
            }
            LogWriter.LogWrite("error "+ textBoxName.Text);
        }

        public bool IsAlphaNumeric(string inputString)
        {
            Regex regex = new Regex("[A-Z,a-z,0-9]");
            // IsMatch searches anywhere in the string, so a single letter, digit or comma anywhere
            // gives true, for example "a!" returns true while "!?" and "" return false.
            if (!regex.IsMatch(inputString))
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Disposes the designer's component container, if one was created, before the base
            // form releases its own resources.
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormTextBox));
            this.buttonOk = new System.Windows.Forms.Button();
            this.textBoxName = new System.Windows.Forms.TextBox();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // buttonOk
            // 
            this.buttonOk.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonOk.Location = new System.Drawing.Point(111, 64);
            this.buttonOk.MaximumSize = new System.Drawing.Size(75, 23);
            this.buttonOk.MinimumSize = new System.Drawing.Size(75, 23);
            this.buttonOk.Name = "buttonOk";
            this.buttonOk.Size = new System.Drawing.Size(75, 23);
            this.buttonOk.TabIndex = 1;
            this.buttonOk.Text = "Ok";
            this.buttonOk.UseVisualStyleBackColor = true;
            this.buttonOk.Click += new System.EventHandler(this.buttonOk_Click);
            // 
            // textBoxName
            // 
            this.textBoxName.Location = new System.Drawing.Point(12, 26);
            this.textBoxName.Name = "textBoxName";
            this.textBoxName.Size = new System.Drawing.Size(174, 20);
            this.textBoxName.TabIndex = 0;
            this.textBoxName.TextChanged += new System.EventHandler(this.textBoxName_TextChanged);
            this.textBoxName.KeyDown += new KeyEventHandler(this.textBoxName_KeyDown);
            this.textBoxName.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBoxName_KeyPressed);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Location = new System.Drawing.Point(12, 64);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 2;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // label1
            //
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(9, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(68, 13);
            this.label1.TabIndex = 3;
            this.label1.Text = "Folder name:";
            // 
            // FormTextBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(198, 99);
            this.ControlBox = false;
            this.Controls.Add(this.label1);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.textBoxName);
            this.Controls.Add(this.buttonOk);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Name = "FormTextBox";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Rename";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
