partial class FormConsole
{
    private System.Windows.Forms.Label labelStatus;
    private System.Windows.Forms.ImageList imageList1;
    private System.Windows.Forms.TabPage tabAbout;
    private System.Windows.Forms.LinkLabel linkLabelConfigurations2;
    private System.Windows.Forms.Label labelDueDate;
    private System.Windows.Forms.Label labelRelease;
    private System.Windows.Forms.Label labelLicName;
    private System.Windows.Forms.Label labelCopyright;
    private System.Windows.Forms.PictureBox pictureBoxLogo;
    private System.Windows.Forms.TabPage tabSettings;
    private System.Windows.Forms.Label labelStatusSettings;
    private System.Windows.Forms.Button buttonSaveSettings;
    private System.Windows.Forms.GroupBox groupBox7;
    private System.Windows.Forms.TextBox pathStartMenuTextBox;
    private System.Windows.Forms.GroupBox groupBox6;
    private System.Windows.Forms.CheckBox checkBoxDebugLogon;
    private System.Windows.Forms.CheckBox checkBoxDebugFullVerb;
    private System.Windows.Forms.GroupBox groupBox2;
    private System.Windows.Forms.NumericUpDown numericUpDownLogs;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.GroupBox groupBox5;
    private System.Windows.Forms.Label labelFirstLogonMessage;
    private System.Windows.Forms.TextBox textBoxFirstLoginMsg;
    private System.Windows.Forms.CheckBox checkBoxFirstLogon;
    private System.Windows.Forms.GroupBox groupBox4;
    private System.Windows.Forms.TextBox textBoxPwdRem;
    private System.Windows.Forms.Label label10;
    private System.Windows.Forms.NumericUpDown numericUpDownPwdRem;
    private System.Windows.Forms.Label label8;
    private System.Windows.Forms.GroupBox groupBox3;
    private System.Windows.Forms.CheckBox checkBoxRunForAdmin;
    private System.Windows.Forms.CheckBox checkBoxMapDriveDisconnect;
    private System.Windows.Forms.GroupBox groupBoxPrint;
    private System.Windows.Forms.Label label5;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.CheckBox checkBoxDefPrtEnable;
    private System.Windows.Forms.Label label7;
    private System.Windows.Forms.Label label6;
    private System.Windows.Forms.NumericUpDown numericUpDownPrintDelay;
    private System.Windows.Forms.TabPage tabFiletype;
    private System.Windows.Forms.Label label14;
    private System.Windows.Forms.Label labelStatusFiletype;
    private System.Windows.Forms.Button buttonFiletypeAdd;
    private System.Windows.Forms.Button buttonFiletypeSave;
    private System.Windows.Forms.Button buttonFiletypeRemove;
    private System.Windows.Forms.DataGridView dataGridViewFiletype;
    private System.Windows.Forms.DataGridViewTextBoxColumn ColumnODBCSettings;
    private System.Windows.Forms.DataGridViewTextBoxColumn ColumnODBCConnectionPreview;
    private System.Windows.Forms.DataGridViewButtonColumn ColumnODBCConnectionBtn;
    private System.Windows.Forms.DataGridViewTextBoxColumn ColumnODBCGroup;
    private System.Windows.Forms.DataGridViewCheckBoxColumn ColumnODBCNot;
    private System.Windows.Forms.DataGridViewButtonColumn ColumnODBCBtn;
    private System.Windows.Forms.DataGridViewCheckBoxColumn ColumnODBCSelect;
    private System.Windows.Forms.DataGridViewCheckBoxColumn ColumnFiletypeSelect;
    private System.Windows.Forms.DataGridViewTextBoxColumn ColumnFiletypeExtension;
    private System.Windows.Forms.DataGridViewComboBoxColumn ColumnFiletypeApplication;
    private System.Windows.Forms.DataGridViewCheckBoxColumn ColumnRunOnceFTA;
    private System.Windows.Forms.DataGridViewTextBoxColumn ColumnFiletypeExecutable;
    private System.Windows.Forms.DataGridViewTextBoxColumn ColumnFiletypeCommand;
    private System.Windows.Forms.DataGridViewButtonColumn ColumnFiletypeBtn;
    private System.Windows.Forms.DataGridViewTextBoxColumn ColumnFiletypeGroup;
    private System.Windows.Forms.DataGridViewCheckBoxColumn ColumnFiletypeNot;
    private System.Windows.Forms.TabPage tabScripts;
    private System.Windows.Forms.Label label4;
    private System.Windows.Forms.Button buttonScriptDownload;
    private System.Windows.Forms.Button buttonScriptEdit;
    private System.Windows.Forms.Label labelStatusScript;
    private System.Windows.Forms.Button buttonScriptDelete;
    private System.Windows.Forms.Button buttonScriptAdd;
    private System.Windows.Forms.Button buttonScriptRefresh;
    private System.Windows.Forms.Button buttonScriptSave;
    private System.Windows.Forms.DataGridView dataGridViewScript;
    private System.Windows.Forms.DataGridViewCheckBoxColumn columnScriptSelect;
    private System.Windows.Forms.DataGridViewCheckBoxColumn columnScriptOnce;
    private System.Windows.Forms.DataGridViewCheckBoxColumn columnScriptRunAsAdmin;
    private System.Windows.Forms.DataGridViewTextBoxColumn columnScriptFile;
    private System.Windows.Forms.DataGridViewButtonColumn columnScriptBtn;
    private System.Windows.Forms.DataGridViewTextBoxColumn columnScriptGroup;
    private System.Windows.Forms.DataGridViewCheckBoxColumn ColumnScriptNot;
    private System.Windows.Forms.TabPage tabReg;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.Button buttonRegDownload;
    private System.Windows.Forms.Button buttonRegEdit;
    private System.Windows.Forms.Label labelStatusReg;
    private System.Windows.Forms.Button buttonRegDelete;
    private System.Windows.Forms.Button buttonRegAdd;
    private System.Windows.Forms.Button buttonRegRefresh;
    private System.Windows.Forms.Button buttonRegSave;
    private System.Windows.Forms.DataGridView dataGridViewReg;
    private System.Windows.Forms.DataGridViewCheckBoxColumn columnRegSelect;
    private System.Windows.Forms.DataGridViewCheckBoxColumn columnRegOnce;
    private System.Windows.Forms.DataGridViewTextBoxColumn columnRegFile;
    private System.Windows.Forms.DataGridViewButtonColumn columnRegBtn;
    private System.Windows.Forms.DataGridViewTextBoxColumn columnRegGroup;
    private System.Windows.Forms.DataGridViewCheckBoxColumn ColumnRegNot;
    private System.Windows.Forms.TabPage tabDrvSubst;
    private System.Windows.Forms.Label label9;
    private System.Windows.Forms.Label labelStatusDrvSubst;
    private System.Windows.Forms.DataGridView dataGridViewDrvSubst;
    private System.Windows.Forms.DataGridViewCheckBoxColumn columnDrvSubstSelect;
    private System.Windows.Forms.DataGridViewComboBoxColumn columnDrvSubstLetter;
    private System.Windows.Forms.DataGridViewTextBoxColumn columnDrvSubstPath;
    private System.Windows.Forms.DataGridViewButtonColumn columnDrvSubstBtn;
    private System.Windows.Forms.DataGridViewTextBoxColumn columnDrvSubstGroup;
    private System.Windows.Forms.DataGridViewCheckBoxColumn ColumnDrvSubstNot;
    private System.Windows.Forms.Button buttonDrvSubstAdd;
    private System.Windows.Forms.Button buttonDrvSubstSave;
    private System.Windows.Forms.Button buttonDrvSubstRemove;
    private System.Windows.Forms.TabPage tabDrvSet;
    private System.Windows.Forms.Label label11;
    private System.Windows.Forms.Label labelStatusDrvSet;
    private System.Windows.Forms.Button buttonDrvSettAdd;
    private System.Windows.Forms.Button buttonDrvSetSave;
    private System.Windows.Forms.Button buttonDrvSetRemove;
    private System.Windows.Forms.DataGridView dataGridViewDrvSet;
    private System.Windows.Forms.DataGridViewCheckBoxColumn columnDrvSetSelect;
    private System.Windows.Forms.DataGridViewComboBoxColumn columnDrvSetLetter;
    private System.Windows.Forms.DataGridViewCheckBoxColumn columnDrvSetVisible;
    private System.Windows.Forms.DataGridViewCheckBoxColumn columnDrvSetAccess;
    private System.Windows.Forms.DataGridViewButtonColumn columnDrvSetBtn;
    private System.Windows.Forms.DataGridViewTextBoxColumn columnDrvSetGroup;
    private System.Windows.Forms.DataGridViewCheckBoxColumn ColumnDrvSetNot;
    private System.Windows.Forms.TabPage tabDrvMap;
    private System.Windows.Forms.Label label12;
    private System.Windows.Forms.Label labelStatusMapping;
    private System.Windows.Forms.Button buttonMapAdd;
    private System.Windows.Forms.Button buttonMapSave;
    private System.Windows.Forms.Button buttonMapRemove;
    private System.Windows.Forms.DataGridView dataGridViewMapping;
    private System.Windows.Forms.DataGridViewCheckBoxColumn ColumnMapSelect;
    private System.Windows.Forms.DataGridViewComboBoxColumn ColumnMapLetter;
    private System.Windows.Forms.DataGridViewTextBoxColumn ColumnMapName;
    private System.Windows.Forms.DataGridViewTextBoxColumn ColumnMapPath;
    private System.Windows.Forms.DataGridViewButtonColumn ColumnMapBtn;
    private System.Windows.Forms.DataGridViewTextBoxColumn ColumnMapGroup;
    private System.Windows.Forms.DataGridViewCheckBoxColumn ColumnMapNot;
    private System.Windows.Forms.TabPage tabODBC;
    private System.Windows.Forms.Label labelStatusODBC;
    private System.Windows.Forms.Label labelODBCCompilazione;
    private System.Windows.Forms.Label labelODBCDriver;
    private System.Windows.Forms.ComboBox comboBoxCompilazione;
    private System.Windows.Forms.ComboBox comboBoxDriver;
    private System.Windows.Forms.Button buttonEditOdbc;
    private System.Windows.Forms.DataGridView dataGridViewODBC;
    private System.Windows.Forms.DataGridViewCheckBoxColumn ODBCSelect;
    private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewColDSN;
    private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewColDriver;
    private System.Windows.Forms.DataGridViewComboBoxColumn dataGridViewColPiattaforma;
    private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewColCnnString;
    private System.Windows.Forms.DataGridViewButtonColumn dataGridViewColumnSelectUserGroupODBC;
    private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewColGroupUserODBC;
    private System.Windows.Forms.DataGridViewCheckBoxColumn dataGridViewCheckBoxNot;
    private System.Windows.Forms.Button buttonODBCSave;
    private System.Windows.Forms.Button buttonODBCRemove;
    private System.Windows.Forms.Button buttonODBCAdd;
    private System.Windows.Forms.TabPage tabPrinters;
    private System.Windows.Forms.Label label13;
    private System.Windows.Forms.Label labelStatusPrinters;
    private System.Windows.Forms.Button buttonPrtRemove;
    private System.Windows.Forms.Button buttonPrtSave;
    private System.Windows.Forms.Button buttonPrtAdd;
    private System.Windows.Forms.DataGridView dataGridViewPrinters;
    private System.Windows.Forms.DataGridViewCheckBoxColumn ColumnPrtSelect;
    private System.Windows.Forms.DataGridViewTextBoxColumn ColumnPrtPrinter;
    private System.Windows.Forms.DataGridViewButtonColumn ColumnPrtBtn;
    private System.Windows.Forms.DataGridViewTextBoxColumn ColumnPrtGroup;
    private System.Windows.Forms.DataGridViewCheckBoxColumn ColumnPrtNot;
    private System.Windows.Forms.TabPage tabMenu;
    private System.Windows.Forms.Button buttonMenuImpMenuCfg;
    private System.Windows.Forms.Button buttonSave;
    private System.Windows.Forms.Button buttonMenuImpMenuFolder;
    private System.Windows.Forms.Button buttonMenuRemove;
    private System.Windows.Forms.Button buttonMenuClone;
    private System.Windows.Forms.Button buttonMenuEdit;
    private System.Windows.Forms.Button buttonMenuNewFolder;
    private System.Windows.Forms.Button buttonMenuNewApp;
    private System.Windows.Forms.Label labelMenuAutoSave;
    private System.Windows.Forms.TreeView treeViewMenu;
    private System.Windows.Forms.TabControl tabConsole;
    private System.Windows.Forms.TabPage tabRegDefaults;
    private System.Windows.Forms.Label labelStatusRegDefaults;
    private System.Windows.Forms.Button buttonRegDefSave;
    private System.Windows.Forms.DataGridView dataGridViewRegDefaults;
    private System.Windows.Forms.DataGridViewCheckBoxColumn columnRegDefEnabled;
    private System.Windows.Forms.DataGridViewTextBoxColumn columnRegDefGroup;
    private System.Windows.Forms.DataGridViewTextBoxColumn columnRegDefName;
    private System.Windows.Forms.DataGridViewTextBoxColumn columnRegDefDescription;
    private System.Windows.Forms.DataGridViewTextBoxColumn columnRegDefApplies;
    private System.Windows.Forms.DataGridViewButtonColumn columnRegDefDetail;
    private System.Windows.Forms.TabPage tabFiles;
    private System.Windows.Forms.Label label15;
    private System.Windows.Forms.Label labelStatusFiles;
    private System.Windows.Forms.Button buttonDeleteFiles;
    private System.Windows.Forms.Button buttonAddFiles;
    private System.Windows.Forms.Button buttonRefreshFiles;
    private System.Windows.Forms.Button buttonSaveFiles;
    private System.Windows.Forms.DataGridView dataGridViewFiles;
    private System.Windows.Forms.DataGridViewCheckBoxColumn dgvCheckBox;
    private System.Windows.Forms.DataGridViewTextBoxColumn columnRegFilesFilename;
    private System.Windows.Forms.Panel panelHelpButton;
    private System.Windows.Forms.Button buttonHelp;
    private System.Windows.Forms.Label labelConfiguration;
    private System.Windows.Forms.ComboBox comboBoxConfiguration;
    private System.Windows.Forms.Button buttonManageConfiguration;
    private System.Windows.Forms.GroupBox groupBoxConfigurations;
    private System.Windows.Forms.ComboBox comboBoxTheme;
    private System.Windows.Forms.Label lbTheme;
    private System.Windows.Forms.LinkLabel linkLabelConfigurations;
    private System.Windows.Forms.LinkLabel linkLabelUpdateStatus;
    private System.Windows.Forms.Button buttonCheckUpdates;
    private System.Windows.Forms.CheckBox checkBoxUpdateAutomatically;

    private void InitializeComponent()
    {
        this.components = new System.ComponentModel.Container();
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormConsole));
        System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
        System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
        System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
        System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
        System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle5 = new System.Windows.Forms.DataGridViewCellStyle();
        System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle6 = new System.Windows.Forms.DataGridViewCellStyle();
        System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle7 = new System.Windows.Forms.DataGridViewCellStyle();
        System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle8 = new System.Windows.Forms.DataGridViewCellStyle();
        System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle9 = new System.Windows.Forms.DataGridViewCellStyle();
        System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle10 = new System.Windows.Forms.DataGridViewCellStyle();
        System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle11 = new System.Windows.Forms.DataGridViewCellStyle();
        System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle12 = new System.Windows.Forms.DataGridViewCellStyle();
        System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle13 = new System.Windows.Forms.DataGridViewCellStyle();
        System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle14 = new System.Windows.Forms.DataGridViewCellStyle();
        System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle15 = new System.Windows.Forms.DataGridViewCellStyle();
        System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle16 = new System.Windows.Forms.DataGridViewCellStyle();
        this.labelStatus = new System.Windows.Forms.Label();
        this.imageList1 = new System.Windows.Forms.ImageList(this.components);
        this.ColumnODBCSettings = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.ColumnODBCConnectionPreview = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.ColumnODBCConnectionBtn = new System.Windows.Forms.DataGridViewButtonColumn();
        this.ColumnODBCGroup = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.ColumnODBCNot = new System.Windows.Forms.DataGridViewCheckBoxColumn();
        this.ColumnODBCBtn = new System.Windows.Forms.DataGridViewButtonColumn();
        this.ColumnODBCSelect = new System.Windows.Forms.DataGridViewCheckBoxColumn();
        this.tabAbout = new System.Windows.Forms.TabPage();
        this.linkLabelConfigurations2 = new System.Windows.Forms.LinkLabel();
        this.labelDueDate = new System.Windows.Forms.Label();
        this.labelRelease = new System.Windows.Forms.Label();
        this.labelLicName = new System.Windows.Forms.Label();
        this.labelCopyright = new System.Windows.Forms.Label();
        this.pictureBoxLogo = new System.Windows.Forms.PictureBox();
        this.tabSettings = new System.Windows.Forms.TabPage();
        this.groupBoxConfigurations = new System.Windows.Forms.GroupBox();
        this.linkLabelConfigurations = new System.Windows.Forms.LinkLabel();
        this.lbTheme = new System.Windows.Forms.Label();
        this.comboBoxTheme = new System.Windows.Forms.ComboBox();
        this.labelStatusSettings = new System.Windows.Forms.Label();
        this.buttonSaveSettings = new System.Windows.Forms.Button();
        this.groupBox7 = new System.Windows.Forms.GroupBox();
        this.pathStartMenuTextBox = new System.Windows.Forms.TextBox();
        this.groupBox6 = new System.Windows.Forms.GroupBox();
        this.checkBoxDebugLogon = new System.Windows.Forms.CheckBox();
        this.checkBoxDebugFullVerb = new System.Windows.Forms.CheckBox();
        this.groupBox2 = new System.Windows.Forms.GroupBox();
        this.numericUpDownLogs = new System.Windows.Forms.NumericUpDown();
        this.label2 = new System.Windows.Forms.Label();
        this.groupBox5 = new System.Windows.Forms.GroupBox();
        this.labelFirstLogonMessage = new System.Windows.Forms.Label();
        this.textBoxFirstLoginMsg = new System.Windows.Forms.TextBox();
        this.checkBoxFirstLogon = new System.Windows.Forms.CheckBox();
        this.groupBox4 = new System.Windows.Forms.GroupBox();
        this.textBoxPwdRem = new System.Windows.Forms.TextBox();
        this.label10 = new System.Windows.Forms.Label();
        this.numericUpDownPwdRem = new System.Windows.Forms.NumericUpDown();
        this.label8 = new System.Windows.Forms.Label();
        this.groupBox3 = new System.Windows.Forms.GroupBox();
        this.checkBoxRunForAdmin = new System.Windows.Forms.CheckBox();
        this.checkBoxMapDriveDisconnect = new System.Windows.Forms.CheckBox();
        this.groupBoxPrint = new System.Windows.Forms.GroupBox();
        this.label5 = new System.Windows.Forms.Label();
        this.label1 = new System.Windows.Forms.Label();
        this.checkBoxDefPrtEnable = new System.Windows.Forms.CheckBox();
        this.label7 = new System.Windows.Forms.Label();
        this.label6 = new System.Windows.Forms.Label();
        this.numericUpDownPrintDelay = new System.Windows.Forms.NumericUpDown();
        this.tabFiletype = new System.Windows.Forms.TabPage();
        this.label14 = new System.Windows.Forms.Label();
        this.labelStatusFiletype = new System.Windows.Forms.Label();
        this.buttonFiletypeAdd = new System.Windows.Forms.Button();
        this.buttonFiletypeSave = new System.Windows.Forms.Button();
        this.buttonFiletypeRemove = new System.Windows.Forms.Button();
        this.dataGridViewFiletype = new System.Windows.Forms.DataGridView();
        this.ColumnFiletypeSelect = new System.Windows.Forms.DataGridViewCheckBoxColumn();
        this.ColumnFiletypeExtension = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.ColumnFiletypeApplication = new System.Windows.Forms.DataGridViewComboBoxColumn();
        this.ColumnRunOnceFTA = new System.Windows.Forms.DataGridViewCheckBoxColumn();
        this.ColumnFiletypeExecutable = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.ColumnFiletypeCommand = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.ColumnFiletypeBtn = new System.Windows.Forms.DataGridViewButtonColumn();
        this.ColumnFiletypeGroup = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.ColumnFiletypeNot = new System.Windows.Forms.DataGridViewCheckBoxColumn();
        this.tabScripts = new System.Windows.Forms.TabPage();
        this.label4 = new System.Windows.Forms.Label();
        this.buttonScriptDownload = new System.Windows.Forms.Button();
        this.buttonScriptEdit = new System.Windows.Forms.Button();
        this.labelStatusScript = new System.Windows.Forms.Label();
        this.buttonScriptDelete = new System.Windows.Forms.Button();
        this.buttonScriptAdd = new System.Windows.Forms.Button();
        this.buttonScriptRefresh = new System.Windows.Forms.Button();
        this.buttonScriptSave = new System.Windows.Forms.Button();
        this.dataGridViewScript = new System.Windows.Forms.DataGridView();
        this.columnScriptSelect = new System.Windows.Forms.DataGridViewCheckBoxColumn();
        this.columnScriptOnce = new System.Windows.Forms.DataGridViewCheckBoxColumn();
        this.columnScriptRunAsAdmin = new System.Windows.Forms.DataGridViewCheckBoxColumn();
        this.columnScriptFile = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.columnScriptBtn = new System.Windows.Forms.DataGridViewButtonColumn();
        this.columnScriptGroup = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.ColumnScriptNot = new System.Windows.Forms.DataGridViewCheckBoxColumn();
        this.tabReg = new System.Windows.Forms.TabPage();
        this.label3 = new System.Windows.Forms.Label();
        this.buttonRegDownload = new System.Windows.Forms.Button();
        this.buttonRegEdit = new System.Windows.Forms.Button();
        this.labelStatusReg = new System.Windows.Forms.Label();
        this.buttonRegDelete = new System.Windows.Forms.Button();
        this.buttonRegAdd = new System.Windows.Forms.Button();
        this.buttonRegRefresh = new System.Windows.Forms.Button();
        this.buttonRegSave = new System.Windows.Forms.Button();
        this.dataGridViewReg = new System.Windows.Forms.DataGridView();
        this.columnRegSelect = new System.Windows.Forms.DataGridViewCheckBoxColumn();
        this.columnRegOnce = new System.Windows.Forms.DataGridViewCheckBoxColumn();
        this.columnRegFile = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.columnRegBtn = new System.Windows.Forms.DataGridViewButtonColumn();
        this.columnRegGroup = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.ColumnRegNot = new System.Windows.Forms.DataGridViewCheckBoxColumn();
        this.tabDrvSubst = new System.Windows.Forms.TabPage();
        this.label9 = new System.Windows.Forms.Label();
        this.labelStatusDrvSubst = new System.Windows.Forms.Label();
        this.dataGridViewDrvSubst = new System.Windows.Forms.DataGridView();
        this.columnDrvSubstSelect = new System.Windows.Forms.DataGridViewCheckBoxColumn();
        this.columnDrvSubstLetter = new System.Windows.Forms.DataGridViewComboBoxColumn();
        this.columnDrvSubstPath = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.columnDrvSubstBtn = new System.Windows.Forms.DataGridViewButtonColumn();
        this.columnDrvSubstGroup = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.ColumnDrvSubstNot = new System.Windows.Forms.DataGridViewCheckBoxColumn();
        this.buttonDrvSubstAdd = new System.Windows.Forms.Button();
        this.buttonDrvSubstSave = new System.Windows.Forms.Button();
        this.buttonDrvSubstRemove = new System.Windows.Forms.Button();
        this.tabDrvSet = new System.Windows.Forms.TabPage();
        this.label11 = new System.Windows.Forms.Label();
        this.labelStatusDrvSet = new System.Windows.Forms.Label();
        this.buttonDrvSettAdd = new System.Windows.Forms.Button();
        this.buttonDrvSetSave = new System.Windows.Forms.Button();
        this.buttonDrvSetRemove = new System.Windows.Forms.Button();
        this.dataGridViewDrvSet = new System.Windows.Forms.DataGridView();
        this.columnDrvSetSelect = new System.Windows.Forms.DataGridViewCheckBoxColumn();
        this.columnDrvSetLetter = new System.Windows.Forms.DataGridViewComboBoxColumn();
        this.columnDrvSetVisible = new System.Windows.Forms.DataGridViewCheckBoxColumn();
        this.columnDrvSetAccess = new System.Windows.Forms.DataGridViewCheckBoxColumn();
        this.columnDrvSetBtn = new System.Windows.Forms.DataGridViewButtonColumn();
        this.columnDrvSetGroup = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.ColumnDrvSetNot = new System.Windows.Forms.DataGridViewCheckBoxColumn();
        this.tabDrvMap = new System.Windows.Forms.TabPage();
        this.label12 = new System.Windows.Forms.Label();
        this.labelStatusMapping = new System.Windows.Forms.Label();
        this.buttonMapAdd = new System.Windows.Forms.Button();
        this.buttonMapSave = new System.Windows.Forms.Button();
        this.buttonMapRemove = new System.Windows.Forms.Button();
        this.dataGridViewMapping = new System.Windows.Forms.DataGridView();
        this.ColumnMapSelect = new System.Windows.Forms.DataGridViewCheckBoxColumn();
        this.ColumnMapLetter = new System.Windows.Forms.DataGridViewComboBoxColumn();
        this.ColumnMapName = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.ColumnMapPath = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.ColumnMapBtn = new System.Windows.Forms.DataGridViewButtonColumn();
        this.ColumnMapGroup = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.ColumnMapNot = new System.Windows.Forms.DataGridViewCheckBoxColumn();
        this.tabODBC = new System.Windows.Forms.TabPage();
        this.labelStatusODBC = new System.Windows.Forms.Label();
        this.labelODBCCompilazione = new System.Windows.Forms.Label();
        this.labelODBCDriver = new System.Windows.Forms.Label();
        this.comboBoxCompilazione = new System.Windows.Forms.ComboBox();
        this.comboBoxDriver = new System.Windows.Forms.ComboBox();
        this.buttonEditOdbc = new System.Windows.Forms.Button();
        this.dataGridViewODBC = new System.Windows.Forms.DataGridView();
        this.ODBCSelect = new System.Windows.Forms.DataGridViewCheckBoxColumn();
        this.dataGridViewColDSN = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.dataGridViewColDriver = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.dataGridViewColPiattaforma = new System.Windows.Forms.DataGridViewComboBoxColumn();
        this.dataGridViewColCnnString = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.dataGridViewColumnSelectUserGroupODBC = new System.Windows.Forms.DataGridViewButtonColumn();
        this.dataGridViewColGroupUserODBC = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.dataGridViewCheckBoxNot = new System.Windows.Forms.DataGridViewCheckBoxColumn();
        this.buttonODBCSave = new System.Windows.Forms.Button();
        this.buttonODBCRemove = new System.Windows.Forms.Button();
        this.buttonODBCAdd = new System.Windows.Forms.Button();
        this.tabPrinters = new System.Windows.Forms.TabPage();
        this.label13 = new System.Windows.Forms.Label();
        this.labelStatusPrinters = new System.Windows.Forms.Label();
        this.buttonPrtRemove = new System.Windows.Forms.Button();
        this.buttonPrtSave = new System.Windows.Forms.Button();
        this.buttonPrtAdd = new System.Windows.Forms.Button();
        this.dataGridViewPrinters = new System.Windows.Forms.DataGridView();
        this.ColumnPrtSelect = new System.Windows.Forms.DataGridViewCheckBoxColumn();
        this.ColumnPrtPrinter = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.ColumnPrtBtn = new System.Windows.Forms.DataGridViewButtonColumn();
        this.ColumnPrtGroup = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.ColumnPrtNot = new System.Windows.Forms.DataGridViewCheckBoxColumn();
        this.tabMenu = new System.Windows.Forms.TabPage();
        this.buttonMenuImpMenuCfg = new System.Windows.Forms.Button();
        this.buttonSave = new System.Windows.Forms.Button();
        this.buttonMenuImpMenuFolder = new System.Windows.Forms.Button();
        this.buttonMenuRemove = new System.Windows.Forms.Button();
        this.buttonMenuClone = new System.Windows.Forms.Button();
        this.buttonMenuEdit = new System.Windows.Forms.Button();
        this.buttonMenuNewFolder = new System.Windows.Forms.Button();
        this.buttonMenuNewApp = new System.Windows.Forms.Button();
        this.labelMenuAutoSave = new System.Windows.Forms.Label();
        this.treeViewMenu = new System.Windows.Forms.TreeView();
        this.tabConsole = new System.Windows.Forms.TabControl();
        this.tabRegDefaults = new System.Windows.Forms.TabPage();
        this.labelStatusRegDefaults = new System.Windows.Forms.Label();
        this.buttonRegDefSave = new System.Windows.Forms.Button();
        this.dataGridViewRegDefaults = new System.Windows.Forms.DataGridView();
        this.columnRegDefEnabled = new System.Windows.Forms.DataGridViewCheckBoxColumn();
        this.columnRegDefGroup = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.columnRegDefName = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.columnRegDefDescription = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.columnRegDefApplies = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.columnRegDefDetail = new System.Windows.Forms.DataGridViewButtonColumn();
        this.tabFiles = new System.Windows.Forms.TabPage();
        this.label15 = new System.Windows.Forms.Label();
        this.labelStatusFiles = new System.Windows.Forms.Label();
        this.buttonDeleteFiles = new System.Windows.Forms.Button();
        this.buttonAddFiles = new System.Windows.Forms.Button();
        this.buttonRefreshFiles = new System.Windows.Forms.Button();
        this.buttonSaveFiles = new System.Windows.Forms.Button();
        this.dataGridViewFiles = new System.Windows.Forms.DataGridView();
        this.dgvCheckBox = new System.Windows.Forms.DataGridViewCheckBoxColumn();
        this.columnRegFilesFilename = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.buttonHelp = new System.Windows.Forms.Button();
        this.panelHelpButton = new System.Windows.Forms.Panel();
        this.labelConfiguration = new System.Windows.Forms.Label();
        this.comboBoxConfiguration = new System.Windows.Forms.ComboBox();
        this.buttonManageConfiguration = new System.Windows.Forms.Button();
        this.linkLabelUpdateStatus = new System.Windows.Forms.LinkLabel();
        this.buttonCheckUpdates = new System.Windows.Forms.Button();
        this.checkBoxUpdateAutomatically = new System.Windows.Forms.CheckBox();
        this.tabAbout.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.pictureBoxLogo)).BeginInit();
        this.tabSettings.SuspendLayout();
        this.groupBoxConfigurations.SuspendLayout();
        this.groupBox7.SuspendLayout();
        this.groupBox6.SuspendLayout();
        this.groupBox2.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.numericUpDownLogs)).BeginInit();
        this.groupBox5.SuspendLayout();
        this.groupBox4.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.numericUpDownPwdRem)).BeginInit();
        this.groupBox3.SuspendLayout();
        this.groupBoxPrint.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.numericUpDownPrintDelay)).BeginInit();
        this.tabFiletype.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.dataGridViewFiletype)).BeginInit();
        this.tabScripts.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.dataGridViewScript)).BeginInit();
        this.tabReg.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.dataGridViewReg)).BeginInit();
        this.tabDrvSubst.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.dataGridViewDrvSubst)).BeginInit();
        this.tabDrvSet.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.dataGridViewDrvSet)).BeginInit();
        this.tabDrvMap.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.dataGridViewMapping)).BeginInit();
        this.tabODBC.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.dataGridViewODBC)).BeginInit();
        this.tabPrinters.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.dataGridViewPrinters)).BeginInit();
        this.tabMenu.SuspendLayout();
        this.tabConsole.SuspendLayout();
        this.tabRegDefaults.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.dataGridViewRegDefaults)).BeginInit();
        this.tabFiles.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.dataGridViewFiles)).BeginInit();
        this.panelHelpButton.SuspendLayout();
        this.SuspendLayout();
        // 
        // labelStatus
        // 
        this.labelStatus.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        this.labelStatus.BackColor = System.Drawing.Color.Transparent;
        this.labelStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F);
        this.labelStatus.Location = new System.Drawing.Point(659, 6);
        this.labelStatus.MinimumSize = new System.Drawing.Size(150, 0);
        this.labelStatus.Name = "labelStatus";
        this.labelStatus.RightToLeft = System.Windows.Forms.RightToLeft.No;
        this.labelStatus.Size = new System.Drawing.Size(192, 23);
        this.labelStatus.TabIndex = 0;
        this.labelStatus.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
        // 
        // imageList1
        // 
        this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
        this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
        this.imageList1.Images.SetKeyName(0, "open-folder.png");
        // 
        // ColumnODBCSettings
        // 
        this.ColumnODBCSettings.HeaderText = "";
        this.ColumnODBCSettings.MinimumWidth = 6;
        this.ColumnODBCSettings.Name = "ColumnODBCSettings";
        this.ColumnODBCSettings.ReadOnly = true;
        this.ColumnODBCSettings.Visible = false;
        this.ColumnODBCSettings.Width = 23;
        // 
        // ColumnODBCConnectionPreview
        // 
        this.ColumnODBCConnectionPreview.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
        this.ColumnODBCConnectionPreview.HeaderText = "Connection preview";
        this.ColumnODBCConnectionPreview.MinimumWidth = 420;
        this.ColumnODBCConnectionPreview.Name = "ColumnODBCConnectionPreview";
        this.ColumnODBCConnectionPreview.ReadOnly = true;
        // 
        // ColumnODBCConnectionBtn
        // 
        this.ColumnODBCConnectionBtn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
        this.ColumnODBCConnectionBtn.HeaderText = " ";
        this.ColumnODBCConnectionBtn.MinimumWidth = 100;
        this.ColumnODBCConnectionBtn.Name = "ColumnODBCConnectionBtn";
        this.ColumnODBCConnectionBtn.Resizable = System.Windows.Forms.DataGridViewTriState.False;
        this.ColumnODBCConnectionBtn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
        this.ColumnODBCConnectionBtn.Text = "Edit connection";
        this.ColumnODBCConnectionBtn.UseColumnTextForButtonValue = true;
        this.ColumnODBCConnectionBtn.Width = 125;
        // 
        // ColumnODBCGroup
        // 
        this.ColumnODBCGroup.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.DisplayedCells;
        this.ColumnODBCGroup.HeaderText = "Group/User";
        this.ColumnODBCGroup.MinimumWidth = 240;
        this.ColumnODBCGroup.Name = "ColumnODBCGroup";
        // 
        // ColumnODBCNot
        // 
        this.ColumnODBCNot.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
        this.ColumnODBCNot.HeaderText = "!";
        this.ColumnODBCNot.MinimumWidth = 30;
        this.ColumnODBCNot.Name = "ColumnODBCNot";
        this.ColumnODBCNot.Resizable = System.Windows.Forms.DataGridViewTriState.False;
        this.ColumnODBCNot.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
        this.ColumnODBCNot.ToolTipText = "NOT User/Group";
        this.ColumnODBCNot.Width = 30;
        // 
        // ColumnODBCBtn
        // 
        this.ColumnODBCBtn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
        this.ColumnODBCBtn.HeaderText = "";
        this.ColumnODBCBtn.MinimumWidth = 30;
        this.ColumnODBCBtn.Name = "ColumnODBCBtn";
        this.ColumnODBCBtn.Resizable = System.Windows.Forms.DataGridViewTriState.False;
        this.ColumnODBCBtn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
        this.ColumnODBCBtn.Text = "...";
        this.ColumnODBCBtn.UseColumnTextForButtonValue = true;
        this.ColumnODBCBtn.Width = 30;
        // 
        // ColumnODBCSelect
        // 
        this.ColumnODBCSelect.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
        this.ColumnODBCSelect.DataPropertyName = "IsChecked";
        this.ColumnODBCSelect.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
        this.ColumnODBCSelect.HeaderText = "";
        this.ColumnODBCSelect.MinimumWidth = 30;
        this.ColumnODBCSelect.Name = "ColumnODBCSelect";
        this.ColumnODBCSelect.Resizable = System.Windows.Forms.DataGridViewTriState.False;
        this.ColumnODBCSelect.Width = 30;
        // 
        // tabAbout
        // 
        this.tabAbout.Controls.Add(this.checkBoxUpdateAutomatically);
        this.tabAbout.Controls.Add(this.buttonCheckUpdates);
        this.tabAbout.Controls.Add(this.linkLabelUpdateStatus);
        this.tabAbout.Controls.Add(this.linkLabelConfigurations2);
        this.tabAbout.Controls.Add(this.labelDueDate);
        this.tabAbout.Controls.Add(this.labelRelease);
        this.tabAbout.Controls.Add(this.labelLicName);
        this.tabAbout.Controls.Add(this.labelCopyright);
        this.tabAbout.Controls.Add(this.pictureBoxLogo);
        this.tabAbout.Location = new System.Drawing.Point(4, 24);
        this.tabAbout.Name = "tabAbout";
        this.tabAbout.Size = new System.Drawing.Size(936, 531);
        this.tabAbout.TabIndex = 7;
        this.tabAbout.Text = "About";
        this.tabAbout.UseVisualStyleBackColor = true;
        // 
        // linkLabelConfigurations2
        // 
        this.linkLabelConfigurations2.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
        this.linkLabelConfigurations2.AutoSize = true;
        this.linkLabelConfigurations2.Location = new System.Drawing.Point(14, 512);
        this.linkLabelConfigurations2.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
        this.linkLabelConfigurations2.Name = "linkLabelConfigurations2";
        this.linkLabelConfigurations2.Size = new System.Drawing.Size(66, 13);
        this.linkLabelConfigurations2.TabIndex = 27;
        this.linkLabelConfigurations2.TabStop = true;
        this.linkLabelConfigurations2.Text = "Add License";
        this.linkLabelConfigurations2.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelConfigurations2_LinkClicked);
        // 
        // labelDueDate
        // 
        this.labelDueDate.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        this.labelDueDate.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.labelDueDate.Location = new System.Drawing.Point(0, 406);
        this.labelDueDate.Name = "labelDueDate";
        this.labelDueDate.Size = new System.Drawing.Size(936, 50);
        this.labelDueDate.TabIndex = 6;
        this.labelDueDate.Text = "due date";
        this.labelDueDate.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
        // 
        // labelRelease
        // 
        this.labelRelease.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        this.labelRelease.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.labelRelease.Location = new System.Drawing.Point(0, 245);
        this.labelRelease.Name = "labelRelease";
        this.labelRelease.Size = new System.Drawing.Size(936, 50);
        this.labelRelease.TabIndex = 5;
        this.labelRelease.Text = "release";
        this.labelRelease.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
        // 
        // labelLicName
        // 
        this.labelLicName.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        this.labelLicName.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.labelLicName.Location = new System.Drawing.Point(0, 356);
        this.labelLicName.Name = "labelLicName";
        this.labelLicName.Size = new System.Drawing.Size(936, 50);
        this.labelLicName.TabIndex = 3;
        this.labelLicName.Text = "customer name";
        this.labelLicName.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
        // 
        // labelCopyright
        // 
        this.labelCopyright.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        this.labelCopyright.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.labelCopyright.Location = new System.Drawing.Point(0, 456);
        this.labelCopyright.Name = "labelCopyright";
        this.labelCopyright.Size = new System.Drawing.Size(936, 50);
        this.labelCopyright.TabIndex = 2;
        this.labelCopyright.Text = "copyright";
        this.labelCopyright.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
        // 
        // pictureBoxLogo
        // 
        this.pictureBoxLogo.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        this.pictureBoxLogo.ErrorImage = ((System.Drawing.Image)(resources.GetObject("pictureBoxLogo.ErrorImage")));
        this.pictureBoxLogo.ImageLocation = "";
        this.pictureBoxLogo.InitialImage = ((System.Drawing.Image)(resources.GetObject("pictureBoxLogo.InitialImage")));
        this.pictureBoxLogo.Location = new System.Drawing.Point(288, 26);
        this.pictureBoxLogo.Name = "pictureBoxLogo";
        this.pictureBoxLogo.Size = new System.Drawing.Size(360, 218);
        this.pictureBoxLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
        this.pictureBoxLogo.TabIndex = 0;
        this.pictureBoxLogo.TabStop = false;
        // 
        // tabSettings
        // 
        this.tabSettings.Controls.Add(this.groupBoxConfigurations);
        this.tabSettings.Controls.Add(this.labelStatusSettings);
        this.tabSettings.Controls.Add(this.buttonSaveSettings);
        this.tabSettings.Controls.Add(this.groupBox7);
        this.tabSettings.Controls.Add(this.groupBox6);
        this.tabSettings.Controls.Add(this.groupBox2);
        this.tabSettings.Controls.Add(this.groupBox5);
        this.tabSettings.Controls.Add(this.groupBox4);
        this.tabSettings.Controls.Add(this.groupBox3);
        this.tabSettings.Controls.Add(this.groupBoxPrint);
        this.tabSettings.Location = new System.Drawing.Point(4, 24);
        this.tabSettings.Name = "tabSettings";
        this.tabSettings.Size = new System.Drawing.Size(936, 531);
        this.tabSettings.TabIndex = 10;
        this.tabSettings.Text = "Settings";
        this.tabSettings.UseVisualStyleBackColor = true;
        // 
        // groupBoxConfigurations
        // 
        this.groupBoxConfigurations.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        this.groupBoxConfigurations.Controls.Add(this.linkLabelConfigurations);
        this.groupBoxConfigurations.Controls.Add(this.lbTheme);
        this.groupBoxConfigurations.Controls.Add(this.comboBoxTheme);
        this.groupBoxConfigurations.Enabled = false;
        this.groupBoxConfigurations.Location = new System.Drawing.Point(426, 410);
        this.groupBoxConfigurations.Margin = new System.Windows.Forms.Padding(2);
        this.groupBoxConfigurations.Name = "groupBoxConfigurations";
        this.groupBoxConfigurations.Padding = new System.Windows.Forms.Padding(2);
        this.groupBoxConfigurations.Size = new System.Drawing.Size(502, 123);
        this.groupBoxConfigurations.TabIndex = 26;
        this.groupBoxConfigurations.TabStop = false;
        this.groupBoxConfigurations.Text = "Configurations";
        // 
        // linkLabelConfigurations
        // 
        this.linkLabelConfigurations.AutoSize = true;
        this.linkLabelConfigurations.Location = new System.Drawing.Point(14, 51);
        this.linkLabelConfigurations.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
        this.linkLabelConfigurations.Name = "linkLabelConfigurations";
        this.linkLabelConfigurations.Size = new System.Drawing.Size(99, 13);
        this.linkLabelConfigurations.TabIndex = 26;
        this.linkLabelConfigurations.TabStop = true;
        this.linkLabelConfigurations.Text = "View configurations";
        this.linkLabelConfigurations.Visible = false;
        this.linkLabelConfigurations.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelConfigurations_LinkClicked);
        // 
        // lbTheme
        // 
        this.lbTheme.AutoSize = true;
        this.lbTheme.Location = new System.Drawing.Point(14, 28);
        this.lbTheme.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
        this.lbTheme.Name = "lbTheme";
        this.lbTheme.Size = new System.Drawing.Size(40, 13);
        this.lbTheme.TabIndex = 27;
        this.lbTheme.Text = "Theme";
        this.lbTheme.Visible = false;
        // 
        // comboBoxTheme
        // 
        this.comboBoxTheme.FormattingEnabled = true;
        this.comboBoxTheme.Location = new System.Drawing.Point(60, 25);
        this.comboBoxTheme.Margin = new System.Windows.Forms.Padding(2);
        this.comboBoxTheme.Name = "comboBoxTheme";
        this.comboBoxTheme.Size = new System.Drawing.Size(140, 21);
        this.comboBoxTheme.TabIndex = 28;
        this.comboBoxTheme.Visible = false;
        // 
        // labelStatusSettings
        // 
        this.labelStatusSettings.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        this.labelStatusSettings.Enabled = false;
        this.labelStatusSettings.Location = new System.Drawing.Point(602, 6);
        this.labelStatusSettings.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
        this.labelStatusSettings.Name = "labelStatusSettings";
        this.labelStatusSettings.Size = new System.Drawing.Size(249, 23);
        this.labelStatusSettings.TabIndex = 25;
        this.labelStatusSettings.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
        // 
        // buttonSaveSettings
        // 
        this.buttonSaveSettings.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
        this.buttonSaveSettings.Location = new System.Drawing.Point(856, 6);
        this.buttonSaveSettings.Name = "buttonSaveSettings";
        this.buttonSaveSettings.Size = new System.Drawing.Size(75, 23);
        this.buttonSaveSettings.TabIndex = 24;
        this.buttonSaveSettings.Text = "Save";
        this.buttonSaveSettings.UseVisualStyleBackColor = true;
        this.buttonSaveSettings.Click += new System.EventHandler(this.buttonSaveSettings_Click);
        // 
        // groupBox7
        // 
        this.groupBox7.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        this.groupBox7.Controls.Add(this.pathStartMenuTextBox);
        this.groupBox7.Location = new System.Drawing.Point(6, 337);
        this.groupBox7.Margin = new System.Windows.Forms.Padding(2);
        this.groupBox7.Name = "groupBox7";
        this.groupBox7.Padding = new System.Windows.Forms.Padding(2);
        this.groupBox7.Size = new System.Drawing.Size(922, 67);
        this.groupBox7.TabIndex = 22;
        this.groupBox7.TabStop = false;
        this.groupBox7.Text = "Start menu path";
        // 
        // pathStartMenuTextBox
        // 
        this.pathStartMenuTextBox.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        this.pathStartMenuTextBox.Location = new System.Drawing.Point(10, 26);
        this.pathStartMenuTextBox.Margin = new System.Windows.Forms.Padding(2);
        this.pathStartMenuTextBox.Name = "pathStartMenuTextBox";
        this.pathStartMenuTextBox.Size = new System.Drawing.Size(890, 20);
        this.pathStartMenuTextBox.TabIndex = 0;
        // 
        // groupBox6
        // 
        this.groupBox6.Controls.Add(this.checkBoxDebugLogon);
        this.groupBox6.Controls.Add(this.checkBoxDebugFullVerb);
        this.groupBox6.Location = new System.Drawing.Point(239, 410);
        this.groupBox6.Margin = new System.Windows.Forms.Padding(2);
        this.groupBox6.Name = "groupBox6";
        this.groupBox6.Padding = new System.Windows.Forms.Padding(2);
        this.groupBox6.Size = new System.Drawing.Size(197, 123);
        this.groupBox6.TabIndex = 21;
        this.groupBox6.TabStop = false;
        this.groupBox6.Text = "Debug";
        // 
        // checkBoxDebugLogon
        // 
        this.checkBoxDebugLogon.AutoSize = true;
        this.checkBoxDebugLogon.Location = new System.Drawing.Point(5, 27);
        this.checkBoxDebugLogon.Name = "checkBoxDebugLogon";
        this.checkBoxDebugLogon.RightToLeft = System.Windows.Forms.RightToLeft.No;
        this.checkBoxDebugLogon.Size = new System.Drawing.Size(121, 17);
        this.checkBoxDebugLogon.TabIndex = 8;
        this.checkBoxDebugLogon.Text = "Enable logon debug";
        this.checkBoxDebugLogon.UseVisualStyleBackColor = true;
        // 
        // checkBoxDebugFullVerb
        // 
        this.checkBoxDebugFullVerb.AutoSize = true;
        this.checkBoxDebugFullVerb.Location = new System.Drawing.Point(5, 50);
        this.checkBoxDebugFullVerb.Name = "checkBoxDebugFullVerb";
        this.checkBoxDebugFullVerb.RightToLeft = System.Windows.Forms.RightToLeft.No;
        this.checkBoxDebugFullVerb.Size = new System.Drawing.Size(149, 17);
        this.checkBoxDebugFullVerb.TabIndex = 6;
        this.checkBoxDebugFullVerb.Text = "Enable full verbose debug";
        this.checkBoxDebugFullVerb.UseVisualStyleBackColor = true;
        this.checkBoxDebugFullVerb.CheckedChanged += new System.EventHandler(this.checkBoxDebugFullVerb_CheckedChanged);
        // 
        // groupBox2
        // 
        this.groupBox2.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        this.groupBox2.Controls.Add(this.numericUpDownLogs);
        this.groupBox2.Controls.Add(this.label2);
        this.groupBox2.Location = new System.Drawing.Point(5, 33);
        this.groupBox2.Name = "groupBox2";
        this.groupBox2.Size = new System.Drawing.Size(923, 56);
        this.groupBox2.TabIndex = 15;
        this.groupBox2.TabStop = false;
        this.groupBox2.Text = "Log history";
        // 
        // numericUpDownLogs
        // 
        this.numericUpDownLogs.Location = new System.Drawing.Point(73, 24);
        this.numericUpDownLogs.Name = "numericUpDownLogs";
        this.numericUpDownLogs.Size = new System.Drawing.Size(55, 20);
        this.numericUpDownLogs.TabIndex = 7;
        this.numericUpDownLogs.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
        this.numericUpDownLogs.Value = new decimal(new int[] {
        30,
        0,
        0,
        0});
        // 
        // label2
        // 
        this.label2.AutoSize = true;
        this.label2.Location = new System.Drawing.Point(6, 26);
        this.label2.Name = "label2";
        this.label2.Size = new System.Drawing.Size(31, 13);
        this.label2.TabIndex = 1;
        this.label2.Text = "Days";
        // 
        // groupBox5
        // 
        this.groupBox5.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        this.groupBox5.Controls.Add(this.labelFirstLogonMessage);
        this.groupBox5.Controls.Add(this.textBoxFirstLoginMsg);
        this.groupBox5.Controls.Add(this.checkBoxFirstLogon);
        this.groupBox5.Location = new System.Drawing.Point(5, 261);
        this.groupBox5.Name = "groupBox5";
        this.groupBox5.Size = new System.Drawing.Size(923, 71);
        this.groupBox5.TabIndex = 19;
        this.groupBox5.TabStop = false;
        this.groupBox5.Text = "First logon settings";
        // 
        // labelFirstLogonMessage
        // 
        this.labelFirstLogonMessage.AutoSize = true;
        this.labelFirstLogonMessage.Location = new System.Drawing.Point(9, 32);
        this.labelFirstLogonMessage.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
        this.labelFirstLogonMessage.Name = "labelFirstLogonMessage";
        this.labelFirstLogonMessage.Size = new System.Drawing.Size(100, 13);
        this.labelFirstLogonMessage.TabIndex = 5;
        this.labelFirstLogonMessage.Text = "First logon message";
        // 
        // textBoxFirstLoginMsg
        // 
        this.textBoxFirstLoginMsg.Location = new System.Drawing.Point(120, 30);
        this.textBoxFirstLoginMsg.Name = "textBoxFirstLoginMsg";
        this.textBoxFirstLoginMsg.Size = new System.Drawing.Size(434, 20);
        this.textBoxFirstLoginMsg.TabIndex = 0;
        // 
        // checkBoxFirstLogon
        // 
        this.checkBoxFirstLogon.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
        this.checkBoxFirstLogon.AutoSize = true;
        this.checkBoxFirstLogon.Location = new System.Drawing.Point(602, 32);
        this.checkBoxFirstLogon.Name = "checkBoxFirstLogon";
        this.checkBoxFirstLogon.Size = new System.Drawing.Size(274, 17);
        this.checkBoxFirstLogon.TabIndex = 4;
        this.checkBoxFirstLogon.Text = "First logon detection: it will force a logoff at first logon";
        this.checkBoxFirstLogon.UseVisualStyleBackColor = true;
        // 
        // groupBox4
        // 
        this.groupBox4.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        this.groupBox4.Controls.Add(this.textBoxPwdRem);
        this.groupBox4.Controls.Add(this.label10);
        this.groupBox4.Controls.Add(this.numericUpDownPwdRem);
        this.groupBox4.Controls.Add(this.label8);
        this.groupBox4.Location = new System.Drawing.Point(5, 191);
        this.groupBox4.Name = "groupBox4";
        this.groupBox4.Size = new System.Drawing.Size(923, 61);
        this.groupBox4.TabIndex = 18;
        this.groupBox4.TabStop = false;
        this.groupBox4.Text = "User password expiration message";
        // 
        // textBoxPwdRem
        // 
        this.textBoxPwdRem.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        this.textBoxPwdRem.Location = new System.Drawing.Point(340, 24);
        this.textBoxPwdRem.Name = "textBoxPwdRem";
        this.textBoxPwdRem.Size = new System.Drawing.Size(562, 20);
        this.textBoxPwdRem.TabIndex = 4;
        // 
        // label10
        // 
        this.label10.AutoSize = true;
        this.label10.Location = new System.Drawing.Point(284, 27);
        this.label10.Name = "label10";
        this.label10.Size = new System.Drawing.Size(50, 13);
        this.label10.TabIndex = 3;
        this.label10.Text = "Message";
        // 
        // numericUpDownPwdRem
        // 
        this.numericUpDownPwdRem.Location = new System.Drawing.Point(205, 25);
        this.numericUpDownPwdRem.Name = "numericUpDownPwdRem";
        this.numericUpDownPwdRem.RightToLeft = System.Windows.Forms.RightToLeft.No;
        this.numericUpDownPwdRem.Size = new System.Drawing.Size(55, 20);
        this.numericUpDownPwdRem.TabIndex = 1;
        this.numericUpDownPwdRem.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
        // 
        // label8
        // 
        this.label8.AutoSize = true;
        this.label8.Location = new System.Drawing.Point(9, 27);
        this.label8.Name = "label8";
        this.label8.Size = new System.Drawing.Size(190, 13);
        this.label8.TabIndex = 0;
        this.label8.Text = "No. of days before password expiration";
        // 
        // groupBox3
        // 
        this.groupBox3.Controls.Add(this.checkBoxRunForAdmin);
        this.groupBox3.Controls.Add(this.checkBoxMapDriveDisconnect);
        this.groupBox3.Location = new System.Drawing.Point(5, 410);
        this.groupBox3.Name = "groupBox3";
        this.groupBox3.Size = new System.Drawing.Size(240, 123);
        this.groupBox3.TabIndex = 17;
        this.groupBox3.TabStop = false;
        this.groupBox3.Text = "General settings";
        this.groupBox3.Enter += new System.EventHandler(this.groupBox3_Enter);
        // 
        // checkBoxRunForAdmin
        // 
        this.checkBoxRunForAdmin.AutoSize = true;
        this.checkBoxRunForAdmin.Location = new System.Drawing.Point(11, 50);
        this.checkBoxRunForAdmin.Name = "checkBoxRunForAdmin";
        this.checkBoxRunForAdmin.Size = new System.Drawing.Size(128, 17);
        this.checkBoxRunForAdmin.TabIndex = 5;
        this.checkBoxRunForAdmin.Text = "Run for administrators";
        this.checkBoxRunForAdmin.UseVisualStyleBackColor = true;
        // 
        // checkBoxMapDriveDisconnect
        // 
        this.checkBoxMapDriveDisconnect.AutoSize = true;
        this.checkBoxMapDriveDisconnect.Location = new System.Drawing.Point(11, 27);
        this.checkBoxMapDriveDisconnect.Name = "checkBoxMapDriveDisconnect";
        this.checkBoxMapDriveDisconnect.Size = new System.Drawing.Size(206, 17);
        this.checkBoxMapDriveDisconnect.TabIndex = 3;
        this.checkBoxMapDriveDisconnect.Text = "Disconnect all mapped drives at logon";
        this.checkBoxMapDriveDisconnect.UseVisualStyleBackColor = true;
        // 
        // groupBoxPrint
        // 
        this.groupBoxPrint.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        this.groupBoxPrint.Controls.Add(this.label5);
        this.groupBoxPrint.Controls.Add(this.label1);
        this.groupBoxPrint.Controls.Add(this.checkBoxDefPrtEnable);
        this.groupBoxPrint.Controls.Add(this.label7);
        this.groupBoxPrint.Controls.Add(this.label6);
        this.groupBoxPrint.Controls.Add(this.numericUpDownPrintDelay);
        this.groupBoxPrint.Location = new System.Drawing.Point(5, 98);
        this.groupBoxPrint.Name = "groupBoxPrint";
        this.groupBoxPrint.Size = new System.Drawing.Size(923, 87);
        this.groupBoxPrint.TabIndex = 16;
        this.groupBoxPrint.TabStop = false;
        this.groupBoxPrint.Text = "Default printer";
        // 
        // label5
        // 
        this.label5.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
        this.label5.AutoSize = true;
        this.label5.Location = new System.Drawing.Point(517, 26);
        this.label5.Name = "label5";
        this.label5.Size = new System.Drawing.Size(254, 13);
        this.label5.TabIndex = 6;
        this.label5.Text = "Keeps configured client printer based on client name";
        // 
        // label1
        // 
        this.label1.AutoSize = true;
        this.label1.Location = new System.Drawing.Point(9, 25);
        this.label1.Name = "label1";
        this.label1.Size = new System.Drawing.Size(40, 13);
        this.label1.TabIndex = 5;
        this.label1.Text = "Enable";
        // 
        // checkBoxDefPrtEnable
        // 
        this.checkBoxDefPrtEnable.AutoSize = true;
        this.checkBoxDefPrtEnable.Location = new System.Drawing.Point(73, 25);
        this.checkBoxDefPrtEnable.Name = "checkBoxDefPrtEnable";
        this.checkBoxDefPrtEnable.Size = new System.Drawing.Size(15, 14);
        this.checkBoxDefPrtEnable.TabIndex = 4;
        this.checkBoxDefPrtEnable.UseVisualStyleBackColor = true;
        // 
        // label7
        // 
        this.label7.AutoSize = true;
        this.label7.Location = new System.Drawing.Point(9, 54);
        this.label7.Name = "label7";
        this.label7.Size = new System.Drawing.Size(49, 13);
        this.label7.TabIndex = 3;
        this.label7.Text = "Seconds";
        // 
        // label6
        // 
        this.label6.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
        this.label6.AutoSize = true;
        this.label6.Location = new System.Drawing.Point(517, 54);
        this.label6.Name = "label6";
        this.label6.Size = new System.Drawing.Size(385, 13);
        this.label6.TabIndex = 2;
        this.label6.Text = "Wait time in seconds at the end of the logon process to assign the default printer";
        // 
        // numericUpDownPrintDelay
        // 
        this.numericUpDownPrintDelay.Location = new System.Drawing.Point(73, 52);
        this.numericUpDownPrintDelay.Name = "numericUpDownPrintDelay";
        this.numericUpDownPrintDelay.Size = new System.Drawing.Size(55, 20);
        this.numericUpDownPrintDelay.TabIndex = 1;
        this.numericUpDownPrintDelay.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
        // 
        // tabFiletype
        // 
        this.tabFiletype.Controls.Add(this.label14);
        this.tabFiletype.Controls.Add(this.labelStatusFiletype);
        this.tabFiletype.Controls.Add(this.buttonFiletypeAdd);
        this.tabFiletype.Controls.Add(this.buttonFiletypeSave);
        this.tabFiletype.Controls.Add(this.buttonFiletypeRemove);
        this.tabFiletype.Controls.Add(this.dataGridViewFiletype);
        this.tabFiletype.Location = new System.Drawing.Point(4, 24);
        this.tabFiletype.Name = "tabFiletype";
        this.tabFiletype.Padding = new System.Windows.Forms.Padding(3);
        this.tabFiletype.Size = new System.Drawing.Size(936, 531);
        this.tabFiletype.TabIndex = 8;
        this.tabFiletype.Text = "File type association";
        this.tabFiletype.UseVisualStyleBackColor = true;
        // 
        // label14
        // 
        this.label14.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.25F);
        this.label14.Location = new System.Drawing.Point(455, 6);
        this.label14.Name = "label14";
        this.label14.Size = new System.Drawing.Size(142, 27);
        this.label14.TabIndex = 23;
        this.label14.Text = "Executed top to bottom";
        this.label14.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        // 
        // labelStatusFiletype
        // 
        this.labelStatusFiletype.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        this.labelStatusFiletype.Enabled = false;
        this.labelStatusFiletype.Location = new System.Drawing.Point(602, 6);
        this.labelStatusFiletype.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
        this.labelStatusFiletype.Name = "labelStatusFiletype";
        this.labelStatusFiletype.Size = new System.Drawing.Size(249, 23);
        this.labelStatusFiletype.TabIndex = 12;
        this.labelStatusFiletype.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
        // 
        // buttonFiletypeAdd
        // 
        this.buttonFiletypeAdd.Location = new System.Drawing.Point(3, 6);
        this.buttonFiletypeAdd.Name = "buttonFiletypeAdd";
        this.buttonFiletypeAdd.Size = new System.Drawing.Size(75, 23);
        this.buttonFiletypeAdd.TabIndex = 11;
        this.buttonFiletypeAdd.Text = "Add";
        this.buttonFiletypeAdd.UseVisualStyleBackColor = true;
        this.buttonFiletypeAdd.Click += new System.EventHandler(this.buttonFiletypeAdd_Click);
        // 
        // buttonFiletypeSave
        // 
        this.buttonFiletypeSave.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
        this.buttonFiletypeSave.Location = new System.Drawing.Point(856, 6);
        this.buttonFiletypeSave.Name = "buttonFiletypeSave";
        this.buttonFiletypeSave.Size = new System.Drawing.Size(75, 23);
        this.buttonFiletypeSave.TabIndex = 10;
        this.buttonFiletypeSave.Text = "Save";
        this.buttonFiletypeSave.UseVisualStyleBackColor = true;
        this.buttonFiletypeSave.Click += new System.EventHandler(this.buttonFiletypeSave_Click);
        // 
        // buttonFiletypeRemove
        // 
        this.buttonFiletypeRemove.Location = new System.Drawing.Point(84, 6);
        this.buttonFiletypeRemove.Name = "buttonFiletypeRemove";
        this.buttonFiletypeRemove.Size = new System.Drawing.Size(75, 23);
        this.buttonFiletypeRemove.TabIndex = 9;
        this.buttonFiletypeRemove.Text = "Remove";
        this.buttonFiletypeRemove.UseVisualStyleBackColor = true;
        this.buttonFiletypeRemove.Click += new System.EventHandler(this.buttonFiletypeRemove_Click);
        // 
        // dataGridViewFiletype
        // 
        this.dataGridViewFiletype.AllowUserToAddRows = false;
        this.dataGridViewFiletype.AllowUserToResizeRows = false;
        this.dataGridViewFiletype.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        this.dataGridViewFiletype.BackgroundColor = System.Drawing.SystemColors.Window;
        this.dataGridViewFiletype.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
        this.dataGridViewFiletype.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
        this.ColumnFiletypeSelect,
        this.ColumnFiletypeExtension,
        this.ColumnFiletypeApplication,
        this.ColumnRunOnceFTA,
        this.ColumnFiletypeExecutable,
        this.ColumnFiletypeCommand,
        this.ColumnFiletypeBtn,
        this.ColumnFiletypeGroup,
        this.ColumnFiletypeNot});
        this.dataGridViewFiletype.Location = new System.Drawing.Point(3, 36);
        this.dataGridViewFiletype.Name = "dataGridViewFiletype";
        this.dataGridViewFiletype.RowHeadersVisible = false;
        this.dataGridViewFiletype.RowHeadersWidth = 51;
        this.dataGridViewFiletype.Size = new System.Drawing.Size(928, 492);
        this.dataGridViewFiletype.TabIndex = 6;
        this.dataGridViewFiletype.CellBeginEdit += new System.Windows.Forms.DataGridViewCellCancelEventHandler(this.dataGridViewFiletype_CellBeginEdit);
        this.dataGridViewFiletype.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridViewFiletype_CellClick);
        this.dataGridViewFiletype.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridViewFiletype_CellEndEdit);
        this.dataGridViewFiletype.CellValidating += new System.Windows.Forms.DataGridViewCellValidatingEventHandler(this.dataGridViewFiletype_CellValidating);
        this.dataGridViewFiletype.DataError += new System.Windows.Forms.DataGridViewDataErrorEventHandler(this.dataGridViewFiletype_DataError);
        this.dataGridViewFiletype.EditingControlShowing += new System.Windows.Forms.DataGridViewEditingControlShowingEventHandler(this.dataGridViewFiletype_EditingControlShowing);
        this.dataGridViewFiletype.RowEnter += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridViewFiletype_RowEnter);
        this.dataGridViewFiletype.RowValidated += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridViewFiletype_RowValidated);
        this.dataGridViewFiletype.Click += new System.EventHandler(this.dataGridViewFiletype_Click);
        // 
        // ColumnFiletypeSelect
        // 
        this.ColumnFiletypeSelect.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
        this.ColumnFiletypeSelect.DataPropertyName = "IsChecked";
        this.ColumnFiletypeSelect.HeaderText = "";
        this.ColumnFiletypeSelect.MinimumWidth = 30;
        this.ColumnFiletypeSelect.Name = "ColumnFiletypeSelect";
        this.ColumnFiletypeSelect.Resizable = System.Windows.Forms.DataGridViewTriState.False;
        this.ColumnFiletypeSelect.Width = 30;
        // 
        // ColumnFiletypeExtension
        // 
        this.ColumnFiletypeExtension.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
        this.ColumnFiletypeExtension.HeaderText = "Ext";
        this.ColumnFiletypeExtension.MinimumWidth = 50;
        this.ColumnFiletypeExtension.Name = "ColumnFiletypeExtension";
        this.ColumnFiletypeExtension.Resizable = System.Windows.Forms.DataGridViewTriState.False;
        this.ColumnFiletypeExtension.Width = 50;
        // 
        // ColumnFiletypeApplication
        // 
        this.ColumnFiletypeApplication.AutoComplete = false;
        this.ColumnFiletypeApplication.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
        this.ColumnFiletypeApplication.DisplayStyle = System.Windows.Forms.DataGridViewComboBoxDisplayStyle.ComboBox;
        this.ColumnFiletypeApplication.HeaderText = "Application";
        this.ColumnFiletypeApplication.MinimumWidth = 100;
        this.ColumnFiletypeApplication.Name = "ColumnFiletypeApplication";
        this.ColumnFiletypeApplication.Resizable = System.Windows.Forms.DataGridViewTriState.True;
        this.ColumnFiletypeApplication.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
        // 
        // ColumnRunOnceFTA
        // 
        this.ColumnRunOnceFTA.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
        this.ColumnRunOnceFTA.HeaderText = "Run once";
        this.ColumnRunOnceFTA.MinimumWidth = 65;
        this.ColumnRunOnceFTA.Name = "ColumnRunOnceFTA";
        this.ColumnRunOnceFTA.Width = 65;
        // 
        // ColumnFiletypeExecutable
        // 
        this.ColumnFiletypeExecutable.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
        this.ColumnFiletypeExecutable.HeaderText = "Executable";
        this.ColumnFiletypeExecutable.MinimumWidth = 100;
        this.ColumnFiletypeExecutable.Name = "ColumnFiletypeExecutable";
        this.ColumnFiletypeExecutable.Visible = false;
        // 
        // ColumnFiletypeCommand
        // 
        this.ColumnFiletypeCommand.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
        this.ColumnFiletypeCommand.HeaderText = "Command";
        this.ColumnFiletypeCommand.MinimumWidth = 100;
        this.ColumnFiletypeCommand.Name = "ColumnFiletypeCommand";
        this.ColumnFiletypeCommand.Visible = false;
        // 
        // ColumnFiletypeBtn
        // 
        this.ColumnFiletypeBtn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
        dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
        dataGridViewCellStyle1.Padding = new System.Windows.Forms.Padding(20, 0, 20, 0);
        this.ColumnFiletypeBtn.DefaultCellStyle = dataGridViewCellStyle1;
        this.ColumnFiletypeBtn.HeaderText = "Select User/Group";
        this.ColumnFiletypeBtn.MinimumWidth = 70;
        this.ColumnFiletypeBtn.Name = "ColumnFiletypeBtn";
        this.ColumnFiletypeBtn.Resizable = System.Windows.Forms.DataGridViewTriState.False;
        this.ColumnFiletypeBtn.Text = "...";
        this.ColumnFiletypeBtn.UseColumnTextForButtonValue = true;
        this.ColumnFiletypeBtn.Width = 70;
        // 
        // ColumnFiletypeGroup
        // 
        this.ColumnFiletypeGroup.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.DisplayedCells;
        this.ColumnFiletypeGroup.HeaderText = "User/Group";
        this.ColumnFiletypeGroup.MinimumWidth = 240;
        this.ColumnFiletypeGroup.Name = "ColumnFiletypeGroup";
        this.ColumnFiletypeGroup.Width = 240;
        // 
        // ColumnFiletypeNot
        // 
        this.ColumnFiletypeNot.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
        dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
        this.ColumnFiletypeNot.DefaultCellStyle = dataGridViewCellStyle2;
        this.ColumnFiletypeNot.HeaderText = "Not User/Group";
        this.ColumnFiletypeNot.MinimumWidth = 70;
        this.ColumnFiletypeNot.Name = "ColumnFiletypeNot";
        this.ColumnFiletypeNot.Resizable = System.Windows.Forms.DataGridViewTriState.False;
        this.ColumnFiletypeNot.ToolTipText = "Not User/Group";
        this.ColumnFiletypeNot.Width = 70;
        // 
        // tabScripts
        // 
        this.tabScripts.Controls.Add(this.label4);
        this.tabScripts.Controls.Add(this.buttonScriptDownload);
        this.tabScripts.Controls.Add(this.buttonScriptEdit);
        this.tabScripts.Controls.Add(this.labelStatusScript);
        this.tabScripts.Controls.Add(this.buttonScriptDelete);
        this.tabScripts.Controls.Add(this.buttonScriptAdd);
        this.tabScripts.Controls.Add(this.buttonScriptRefresh);
        this.tabScripts.Controls.Add(this.buttonScriptSave);
        this.tabScripts.Controls.Add(this.dataGridViewScript);
        this.tabScripts.Location = new System.Drawing.Point(4, 24);
        this.tabScripts.Name = "tabScripts";
        this.tabScripts.Padding = new System.Windows.Forms.Padding(3);
        this.tabScripts.Size = new System.Drawing.Size(936, 531);
        this.tabScripts.TabIndex = 6;
        this.tabScripts.Text = "Logon script";
        this.tabScripts.UseVisualStyleBackColor = true;
        // 
        // label4
        // 
        this.label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.25F);
        this.label4.Location = new System.Drawing.Point(455, 6);
        this.label4.Name = "label4";
        this.label4.Size = new System.Drawing.Size(142, 27);
        this.label4.TabIndex = 22;
        this.label4.Text = "Executed top to bottom";
        this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        // 
        // buttonScriptDownload
        // 
        this.buttonScriptDownload.Location = new System.Drawing.Point(246, 6);
        this.buttonScriptDownload.Name = "buttonScriptDownload";
        this.buttonScriptDownload.Size = new System.Drawing.Size(75, 23);
        this.buttonScriptDownload.TabIndex = 19;
        this.buttonScriptDownload.Text = "Download";
        this.buttonScriptDownload.UseVisualStyleBackColor = true;
        this.buttonScriptDownload.Click += new System.EventHandler(this.buttonScriptDownload_Click);
        // 
        // buttonScriptEdit
        // 
        this.buttonScriptEdit.Location = new System.Drawing.Point(84, 6);
        this.buttonScriptEdit.Name = "buttonScriptEdit";
        this.buttonScriptEdit.Size = new System.Drawing.Size(75, 23);
        this.buttonScriptEdit.TabIndex = 18;
        this.buttonScriptEdit.Text = "Edit file";
        this.buttonScriptEdit.UseVisualStyleBackColor = true;
        this.buttonScriptEdit.Click += new System.EventHandler(this.buttonScriptEdit_Click);
        // 
        // labelStatusScript
        // 
        this.labelStatusScript.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        this.labelStatusScript.Enabled = false;
        this.labelStatusScript.Location = new System.Drawing.Point(602, 6);
        this.labelStatusScript.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
        this.labelStatusScript.Name = "labelStatusScript";
        this.labelStatusScript.Size = new System.Drawing.Size(249, 23);
        this.labelStatusScript.TabIndex = 17;
        this.labelStatusScript.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
        // 
        // buttonScriptDelete
        // 
        this.buttonScriptDelete.Location = new System.Drawing.Point(165, 6);
        this.buttonScriptDelete.Name = "buttonScriptDelete";
        this.buttonScriptDelete.Size = new System.Drawing.Size(75, 23);
        this.buttonScriptDelete.TabIndex = 16;
        this.buttonScriptDelete.Text = "Delete";
        this.buttonScriptDelete.UseVisualStyleBackColor = true;
        this.buttonScriptDelete.Click += new System.EventHandler(this.buttonScriptDelete_Click);
        // 
        // buttonScriptAdd
        // 
        this.buttonScriptAdd.Location = new System.Drawing.Point(3, 6);
        this.buttonScriptAdd.Name = "buttonScriptAdd";
        this.buttonScriptAdd.Size = new System.Drawing.Size(75, 23);
        this.buttonScriptAdd.TabIndex = 15;
        this.buttonScriptAdd.Text = "Add file...";
        this.buttonScriptAdd.UseVisualStyleBackColor = true;
        this.buttonScriptAdd.Click += new System.EventHandler(this.buttonScriptAdd_Click);
        // 
        // buttonScriptRefresh
        // 
        this.buttonScriptRefresh.Location = new System.Drawing.Point(246, 6);
        this.buttonScriptRefresh.Name = "buttonScriptRefresh";
        this.buttonScriptRefresh.Size = new System.Drawing.Size(75, 23);
        this.buttonScriptRefresh.TabIndex = 14;
        this.buttonScriptRefresh.Text = "Refresh";
        this.buttonScriptRefresh.UseVisualStyleBackColor = true;
        this.buttonScriptRefresh.Visible = false;
        this.buttonScriptRefresh.Click += new System.EventHandler(this.buttonScriptRefresh_Click);
        // 
        // buttonScriptSave
        // 
        this.buttonScriptSave.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
        this.buttonScriptSave.Location = new System.Drawing.Point(856, 6);
        this.buttonScriptSave.Name = "buttonScriptSave";
        this.buttonScriptSave.Size = new System.Drawing.Size(75, 23);
        this.buttonScriptSave.TabIndex = 13;
        this.buttonScriptSave.Text = "Save";
        this.buttonScriptSave.UseVisualStyleBackColor = true;
        this.buttonScriptSave.Click += new System.EventHandler(this.buttonScriptSave_Click);
        // 
        // dataGridViewScript
        // 
        this.dataGridViewScript.AllowUserToAddRows = false;
        this.dataGridViewScript.AllowUserToResizeRows = false;
        this.dataGridViewScript.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        this.dataGridViewScript.BackgroundColor = System.Drawing.SystemColors.Window;
        this.dataGridViewScript.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
        this.dataGridViewScript.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
        this.columnScriptSelect,
        this.columnScriptOnce,
        this.columnScriptRunAsAdmin,
        this.columnScriptFile,
        this.columnScriptBtn,
        this.columnScriptGroup,
        this.ColumnScriptNot});
        this.dataGridViewScript.Location = new System.Drawing.Point(3, 36);
        this.dataGridViewScript.Name = "dataGridViewScript";
        this.dataGridViewScript.RowHeadersVisible = false;
        this.dataGridViewScript.RowHeadersWidth = 51;
        this.dataGridViewScript.Size = new System.Drawing.Size(928, 492);
        this.dataGridViewScript.TabIndex = 7;
        this.dataGridViewScript.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridViewScript_CellClick);
        // 
        // columnScriptSelect
        // 
        this.columnScriptSelect.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
        this.columnScriptSelect.DataPropertyName = "IsChecked";
        this.columnScriptSelect.HeaderText = "";
        this.columnScriptSelect.MinimumWidth = 30;
        this.columnScriptSelect.Name = "columnScriptSelect";
        this.columnScriptSelect.Resizable = System.Windows.Forms.DataGridViewTriState.False;
        this.columnScriptSelect.Width = 30;
        // 
        // columnScriptOnce
        // 
        this.columnScriptOnce.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
        this.columnScriptOnce.HeaderText = "Run once";
        this.columnScriptOnce.MinimumWidth = 60;
        this.columnScriptOnce.Name = "columnScriptOnce";
        this.columnScriptOnce.Resizable = System.Windows.Forms.DataGridViewTriState.False;
        this.columnScriptOnce.Width = 60;
        // 
        // columnScriptRunAsAdmin
        // 
        this.columnScriptRunAsAdmin.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
        this.columnScriptRunAsAdmin.HeaderText = "Run as Admin";
        this.columnScriptRunAsAdmin.MinimumWidth = 60;
        this.columnScriptRunAsAdmin.Name = "columnScriptRunAsAdmin";
        this.columnScriptRunAsAdmin.Width = 60;
        // 
        // columnScriptFile
        // 
        this.columnScriptFile.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
        this.columnScriptFile.HeaderText = "Script File";
        this.columnScriptFile.MinimumWidth = 200;
        this.columnScriptFile.Name = "columnScriptFile";
        this.columnScriptFile.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
        // 
        // columnScriptBtn
        // 
        this.columnScriptBtn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
        dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
        dataGridViewCellStyle3.Padding = new System.Windows.Forms.Padding(20, 0, 20, 0);
        this.columnScriptBtn.DefaultCellStyle = dataGridViewCellStyle3;
        this.columnScriptBtn.HeaderText = "Select User/Group";
        this.columnScriptBtn.MinimumWidth = 70;
        this.columnScriptBtn.Name = "columnScriptBtn";
        this.columnScriptBtn.Resizable = System.Windows.Forms.DataGridViewTriState.False;
        this.columnScriptBtn.Text = "...";
        this.columnScriptBtn.UseColumnTextForButtonValue = true;
        this.columnScriptBtn.Width = 70;
        // 
        // columnScriptGroup
        // 
        this.columnScriptGroup.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.DisplayedCells;
        this.columnScriptGroup.HeaderText = "User/Group";
        this.columnScriptGroup.MinimumWidth = 240;
        this.columnScriptGroup.Name = "columnScriptGroup";
        this.columnScriptGroup.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
        this.columnScriptGroup.Width = 240;
        // 
        // ColumnScriptNot
        // 
        this.ColumnScriptNot.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
        dataGridViewCellStyle4.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
        this.ColumnScriptNot.DefaultCellStyle = dataGridViewCellStyle4;
        this.ColumnScriptNot.HeaderText = "Not User/Group";
        this.ColumnScriptNot.MinimumWidth = 70;
        this.ColumnScriptNot.Name = "ColumnScriptNot";
        this.ColumnScriptNot.Resizable = System.Windows.Forms.DataGridViewTriState.False;
        this.ColumnScriptNot.ToolTipText = "Not User/Group";
        this.ColumnScriptNot.Width = 70;
        // 
        // tabReg
        // 
        this.tabReg.Controls.Add(this.label3);
        this.tabReg.Controls.Add(this.buttonRegDownload);
        this.tabReg.Controls.Add(this.buttonRegEdit);
        this.tabReg.Controls.Add(this.labelStatusReg);
        this.tabReg.Controls.Add(this.buttonRegDelete);
        this.tabReg.Controls.Add(this.buttonRegAdd);
        this.tabReg.Controls.Add(this.buttonRegRefresh);
        this.tabReg.Controls.Add(this.buttonRegSave);
        this.tabReg.Controls.Add(this.dataGridViewReg);
        this.tabReg.Location = new System.Drawing.Point(4, 24);
        this.tabReg.Name = "tabReg";
        this.tabReg.Padding = new System.Windows.Forms.Padding(3);
        this.tabReg.Size = new System.Drawing.Size(936, 531);
        this.tabReg.TabIndex = 5;
        this.tabReg.Text = "Logon registry";
        this.tabReg.UseVisualStyleBackColor = true;
        // 
        // label3
        // 
        this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.25F);
        this.label3.Location = new System.Drawing.Point(455, 6);
        this.label3.Name = "label3";
        this.label3.Size = new System.Drawing.Size(142, 27);
        this.label3.TabIndex = 23;
        this.label3.Text = "Executed top to bottom";
        this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        // 
        // buttonRegDownload
        // 
        this.buttonRegDownload.Location = new System.Drawing.Point(246, 6);
        this.buttonRegDownload.Name = "buttonRegDownload";
        this.buttonRegDownload.Size = new System.Drawing.Size(75, 23);
        this.buttonRegDownload.TabIndex = 20;
        this.buttonRegDownload.Text = "Download";
        this.buttonRegDownload.UseVisualStyleBackColor = true;
        this.buttonRegDownload.Click += new System.EventHandler(this.buttonRegDownload_Click);
        // 
        // buttonRegEdit
        // 
        this.buttonRegEdit.Location = new System.Drawing.Point(84, 6);
        this.buttonRegEdit.Name = "buttonRegEdit";
        this.buttonRegEdit.Size = new System.Drawing.Size(75, 23);
        this.buttonRegEdit.TabIndex = 15;
        this.buttonRegEdit.Text = "Edit file";
        this.buttonRegEdit.UseVisualStyleBackColor = true;
        this.buttonRegEdit.Click += new System.EventHandler(this.buttonRegEdit_Click);
        // 
        // labelStatusReg
        // 
        this.labelStatusReg.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        this.labelStatusReg.Enabled = false;
        this.labelStatusReg.Location = new System.Drawing.Point(602, 6);
        this.labelStatusReg.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
        this.labelStatusReg.Name = "labelStatusReg";
        this.labelStatusReg.Size = new System.Drawing.Size(249, 23);
        this.labelStatusReg.TabIndex = 14;
        this.labelStatusReg.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
        // 
        // buttonRegDelete
        // 
        this.buttonRegDelete.Location = new System.Drawing.Point(165, 6);
        this.buttonRegDelete.Name = "buttonRegDelete";
        this.buttonRegDelete.Size = new System.Drawing.Size(75, 23);
        this.buttonRegDelete.TabIndex = 13;
        this.buttonRegDelete.Text = "Delete";
        this.buttonRegDelete.UseVisualStyleBackColor = true;
        this.buttonRegDelete.Click += new System.EventHandler(this.buttonRegDelete_Click);
        // 
        // buttonRegAdd
        // 
        this.buttonRegAdd.Location = new System.Drawing.Point(3, 6);
        this.buttonRegAdd.Name = "buttonRegAdd";
        this.buttonRegAdd.Size = new System.Drawing.Size(75, 23);
        this.buttonRegAdd.TabIndex = 12;
        this.buttonRegAdd.Text = "Add file...";
        this.buttonRegAdd.UseVisualStyleBackColor = true;
        this.buttonRegAdd.Click += new System.EventHandler(this.buttonRegAdd_Click);
        // 
        // buttonRegRefresh
        // 
        this.buttonRegRefresh.Location = new System.Drawing.Point(246, 6);
        this.buttonRegRefresh.Name = "buttonRegRefresh";
        this.buttonRegRefresh.Size = new System.Drawing.Size(75, 23);
        this.buttonRegRefresh.TabIndex = 11;
        this.buttonRegRefresh.Text = "Refresh";
        this.buttonRegRefresh.UseVisualStyleBackColor = true;
        this.buttonRegRefresh.Visible = false;
        this.buttonRegRefresh.Click += new System.EventHandler(this.buttonRegRefresh_Click);
        // 
        // buttonRegSave
        // 
        this.buttonRegSave.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
        this.buttonRegSave.Location = new System.Drawing.Point(856, 6);
        this.buttonRegSave.Name = "buttonRegSave";
        this.buttonRegSave.Size = new System.Drawing.Size(75, 23);
        this.buttonRegSave.TabIndex = 10;
        this.buttonRegSave.Text = "Save";
        this.buttonRegSave.UseVisualStyleBackColor = true;
        this.buttonRegSave.Click += new System.EventHandler(this.buttonRegSave_Click);
        // 
        // dataGridViewReg
        // 
        this.dataGridViewReg.AllowUserToAddRows = false;
        this.dataGridViewReg.AllowUserToResizeRows = false;
        this.dataGridViewReg.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        this.dataGridViewReg.BackgroundColor = System.Drawing.SystemColors.Window;
        this.dataGridViewReg.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
        this.dataGridViewReg.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
        this.columnRegSelect,
        this.columnRegOnce,
        this.columnRegFile,
        this.columnRegBtn,
        this.columnRegGroup,
        this.ColumnRegNot});
        this.dataGridViewReg.Location = new System.Drawing.Point(3, 36);
        this.dataGridViewReg.Name = "dataGridViewReg";
        this.dataGridViewReg.RowHeadersVisible = false;
        this.dataGridViewReg.RowHeadersWidth = 51;
        this.dataGridViewReg.Size = new System.Drawing.Size(928, 492);
        this.dataGridViewReg.TabIndex = 6;
        this.dataGridViewReg.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridViewReg_CellClick);
        this.dataGridViewReg.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridViewReg_CellContentClick_1);
        // 
        // columnRegSelect
        // 
        this.columnRegSelect.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
        this.columnRegSelect.DataPropertyName = "IsChecked";
        this.columnRegSelect.HeaderText = "";
        this.columnRegSelect.MinimumWidth = 30;
        this.columnRegSelect.Name = "columnRegSelect";
        this.columnRegSelect.Resizable = System.Windows.Forms.DataGridViewTriState.False;
        this.columnRegSelect.Width = 30;
        // 
        // columnRegOnce
        // 
        this.columnRegOnce.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
        this.columnRegOnce.HeaderText = "Set once";
        this.columnRegOnce.MinimumWidth = 60;
        this.columnRegOnce.Name = "columnRegOnce";
        this.columnRegOnce.Resizable = System.Windows.Forms.DataGridViewTriState.False;
        this.columnRegOnce.Width = 60;
        // 
        // columnRegFile
        // 
        this.columnRegFile.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
        this.columnRegFile.HeaderText = "Registry file";
        this.columnRegFile.MinimumWidth = 200;
        this.columnRegFile.Name = "columnRegFile";
        this.columnRegFile.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
        // 
        // columnRegBtn
        // 
        this.columnRegBtn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
        dataGridViewCellStyle5.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
        dataGridViewCellStyle5.Padding = new System.Windows.Forms.Padding(20, 0, 20, 0);
        this.columnRegBtn.DefaultCellStyle = dataGridViewCellStyle5;
        this.columnRegBtn.HeaderText = "Select User/Group";
        this.columnRegBtn.MinimumWidth = 70;
        this.columnRegBtn.Name = "columnRegBtn";
        this.columnRegBtn.Resizable = System.Windows.Forms.DataGridViewTriState.False;
        this.columnRegBtn.Text = "...";
        this.columnRegBtn.UseColumnTextForButtonValue = true;
        this.columnRegBtn.Width = 70;
        // 
        // columnRegGroup
        // 
        this.columnRegGroup.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.DisplayedCells;
        this.columnRegGroup.HeaderText = "User/Group";
        this.columnRegGroup.MinimumWidth = 240;
        this.columnRegGroup.Name = "columnRegGroup";
        this.columnRegGroup.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
        this.columnRegGroup.Width = 240;
        // 
        // ColumnRegNot
        // 
        this.ColumnRegNot.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
        dataGridViewCellStyle6.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
        this.ColumnRegNot.DefaultCellStyle = dataGridViewCellStyle6;
        this.ColumnRegNot.HeaderText = "Not User/Group";
        this.ColumnRegNot.MinimumWidth = 70;
        this.ColumnRegNot.Name = "ColumnRegNot";
        this.ColumnRegNot.Resizable = System.Windows.Forms.DataGridViewTriState.False;
        this.ColumnRegNot.ToolTipText = "Not User/Group";
        this.ColumnRegNot.Width = 70;
        // 
        // tabDrvSubst
        // 
        this.tabDrvSubst.Controls.Add(this.label9);
        this.tabDrvSubst.Controls.Add(this.labelStatusDrvSubst);
        this.tabDrvSubst.Controls.Add(this.dataGridViewDrvSubst);
        this.tabDrvSubst.Controls.Add(this.buttonDrvSubstAdd);
        this.tabDrvSubst.Controls.Add(this.buttonDrvSubstSave);
        this.tabDrvSubst.Controls.Add(this.buttonDrvSubstRemove);
        this.tabDrvSubst.Location = new System.Drawing.Point(4, 24);
        this.tabDrvSubst.Name = "tabDrvSubst";
        this.tabDrvSubst.Padding = new System.Windows.Forms.Padding(3);
        this.tabDrvSubst.Size = new System.Drawing.Size(936, 531);
        this.tabDrvSubst.TabIndex = 4;
        this.tabDrvSubst.Text = "Drive substitute";
        this.tabDrvSubst.UseVisualStyleBackColor = true;
        // 
        // label9
        // 
        this.label9.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.25F);
        this.label9.Location = new System.Drawing.Point(455, 6);
        this.label9.Name = "label9";
        this.label9.Size = new System.Drawing.Size(142, 27);
        this.label9.TabIndex = 23;
        this.label9.Text = "Executed top to bottom";
        this.label9.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        // 
        // labelStatusDrvSubst
        // 
        this.labelStatusDrvSubst.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        this.labelStatusDrvSubst.Enabled = false;
        this.labelStatusDrvSubst.Location = new System.Drawing.Point(602, 6);
        this.labelStatusDrvSubst.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
        this.labelStatusDrvSubst.Name = "labelStatusDrvSubst";
        this.labelStatusDrvSubst.Size = new System.Drawing.Size(249, 23);
        this.labelStatusDrvSubst.TabIndex = 13;
        this.labelStatusDrvSubst.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
        // 
        // dataGridViewDrvSubst
        // 
        this.dataGridViewDrvSubst.AllowUserToAddRows = false;
        this.dataGridViewDrvSubst.AllowUserToResizeRows = false;
        this.dataGridViewDrvSubst.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        this.dataGridViewDrvSubst.BackgroundColor = System.Drawing.SystemColors.Window;
        this.dataGridViewDrvSubst.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
        this.dataGridViewDrvSubst.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
        this.columnDrvSubstSelect,
        this.columnDrvSubstLetter,
        this.columnDrvSubstPath,
        this.columnDrvSubstBtn,
        this.columnDrvSubstGroup,
        this.ColumnDrvSubstNot});
        this.dataGridViewDrvSubst.Location = new System.Drawing.Point(3, 36);
        this.dataGridViewDrvSubst.Name = "dataGridViewDrvSubst";
        this.dataGridViewDrvSubst.RowHeadersVisible = false;
        this.dataGridViewDrvSubst.RowHeadersWidth = 51;
        this.dataGridViewDrvSubst.Size = new System.Drawing.Size(928, 492);
        this.dataGridViewDrvSubst.TabIndex = 12;
        this.dataGridViewDrvSubst.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridViewDrvSubst_CellClick);
        // 
        // columnDrvSubstSelect
        // 
        this.columnDrvSubstSelect.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
        this.columnDrvSubstSelect.DataPropertyName = "IsChecked";
        this.columnDrvSubstSelect.HeaderText = "";
        this.columnDrvSubstSelect.MinimumWidth = 30;
        this.columnDrvSubstSelect.Name = "columnDrvSubstSelect";
        this.columnDrvSubstSelect.Resizable = System.Windows.Forms.DataGridViewTriState.False;
        this.columnDrvSubstSelect.Width = 30;
        // 
        // columnDrvSubstLetter
        // 
        this.columnDrvSubstLetter.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
        this.columnDrvSubstLetter.HeaderText = "Letter";
        this.columnDrvSubstLetter.Items.AddRange(new object[] {
        "A", "B", "C", "D", "E", "F", "G", "H", "I", "J", "K", "L", "M",
        "N", "O", "P", "Q", "R", "S", "T", "U", "V", "W", "X", "Y", "Z"});
        this.columnDrvSubstLetter.MinimumWidth = 65;
        this.columnDrvSubstLetter.Name = "columnDrvSubstLetter";
        this.columnDrvSubstLetter.Resizable = System.Windows.Forms.DataGridViewTriState.False;
        this.columnDrvSubstLetter.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
        this.columnDrvSubstLetter.Width = 65;
        // 
        // columnDrvSubstPath
        // 
        this.columnDrvSubstPath.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
        this.columnDrvSubstPath.HeaderText = "Path";
        this.columnDrvSubstPath.MinimumWidth = 300;
        this.columnDrvSubstPath.Name = "columnDrvSubstPath";
        // 
        // columnDrvSubstBtn
        // 
        this.columnDrvSubstBtn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
        dataGridViewCellStyle7.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
        dataGridViewCellStyle7.Padding = new System.Windows.Forms.Padding(20, 0, 20, 0);
        this.columnDrvSubstBtn.DefaultCellStyle = dataGridViewCellStyle7;
        this.columnDrvSubstBtn.HeaderText = "Select User/Group";
        this.columnDrvSubstBtn.MinimumWidth = 70;
        this.columnDrvSubstBtn.Name = "columnDrvSubstBtn";
        this.columnDrvSubstBtn.Resizable = System.Windows.Forms.DataGridViewTriState.False;
        this.columnDrvSubstBtn.Text = "...";
        this.columnDrvSubstBtn.UseColumnTextForButtonValue = true;
        this.columnDrvSubstBtn.Width = 70;
        // 
        // columnDrvSubstGroup
        // 
        this.columnDrvSubstGroup.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.DisplayedCells;
        this.columnDrvSubstGroup.HeaderText = "User/Group";
        this.columnDrvSubstGroup.MinimumWidth = 240;
        this.columnDrvSubstGroup.Name = "columnDrvSubstGroup";
        this.columnDrvSubstGroup.Width = 240;
        // 
        // ColumnDrvSubstNot
        // 
        this.ColumnDrvSubstNot.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
        dataGridViewCellStyle8.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
        this.ColumnDrvSubstNot.DefaultCellStyle = dataGridViewCellStyle8;
        this.ColumnDrvSubstNot.HeaderText = "Not User/Group";
        this.ColumnDrvSubstNot.MinimumWidth = 70;
        this.ColumnDrvSubstNot.Name = "ColumnDrvSubstNot";
        this.ColumnDrvSubstNot.Resizable = System.Windows.Forms.DataGridViewTriState.False;
        this.ColumnDrvSubstNot.ToolTipText = "Not User/Group";
        this.ColumnDrvSubstNot.Width = 70;
        // 
        // buttonDrvSubstAdd
        // 
        this.buttonDrvSubstAdd.Location = new System.Drawing.Point(3, 6);
        this.buttonDrvSubstAdd.Name = "buttonDrvSubstAdd";
        this.buttonDrvSubstAdd.Size = new System.Drawing.Size(75, 23);
        this.buttonDrvSubstAdd.TabIndex = 11;
        this.buttonDrvSubstAdd.Text = "Add";
        this.buttonDrvSubstAdd.UseVisualStyleBackColor = true;
        this.buttonDrvSubstAdd.Click += new System.EventHandler(this.buttonDrvSubstAdd_Click);
        // 
        // buttonDrvSubstSave
        // 
        this.buttonDrvSubstSave.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
        this.buttonDrvSubstSave.Location = new System.Drawing.Point(856, 6);
        this.buttonDrvSubstSave.Name = "buttonDrvSubstSave";
        this.buttonDrvSubstSave.Size = new System.Drawing.Size(75, 23);
        this.buttonDrvSubstSave.TabIndex = 10;
        this.buttonDrvSubstSave.Text = "Save";
        this.buttonDrvSubstSave.UseVisualStyleBackColor = true;
        this.buttonDrvSubstSave.Click += new System.EventHandler(this.buttonDrvSubstSave_Click);
        // 
        // buttonDrvSubstRemove
        // 
        this.buttonDrvSubstRemove.Location = new System.Drawing.Point(84, 6);
        this.buttonDrvSubstRemove.Name = "buttonDrvSubstRemove";
        this.buttonDrvSubstRemove.Size = new System.Drawing.Size(75, 23);
        this.buttonDrvSubstRemove.TabIndex = 9;
        this.buttonDrvSubstRemove.Text = "Remove";
        this.buttonDrvSubstRemove.UseVisualStyleBackColor = true;
        this.buttonDrvSubstRemove.Click += new System.EventHandler(this.buttonDrvSubstRemove_Click);
        // 
        // tabDrvSet
        // 
        this.tabDrvSet.Controls.Add(this.label11);
        this.tabDrvSet.Controls.Add(this.labelStatusDrvSet);
        this.tabDrvSet.Controls.Add(this.buttonDrvSettAdd);
        this.tabDrvSet.Controls.Add(this.buttonDrvSetSave);
        this.tabDrvSet.Controls.Add(this.buttonDrvSetRemove);
        this.tabDrvSet.Controls.Add(this.dataGridViewDrvSet);
        this.tabDrvSet.Location = new System.Drawing.Point(4, 24);
        this.tabDrvSet.Name = "tabDrvSet";
        this.tabDrvSet.Padding = new System.Windows.Forms.Padding(3);
        this.tabDrvSet.Size = new System.Drawing.Size(936, 531);
        this.tabDrvSet.TabIndex = 3;
        this.tabDrvSet.Text = "Local drive settings";
        this.tabDrvSet.UseVisualStyleBackColor = true;
        // 
        // label11
        // 
        this.label11.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.25F);
        this.label11.Location = new System.Drawing.Point(455, 6);
        this.label11.Name = "label11";
        this.label11.Size = new System.Drawing.Size(142, 27);
        this.label11.TabIndex = 24;
        this.label11.Text = "Executed top to bottom";
        this.label11.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        // 
        // labelStatusDrvSet
        // 
        this.labelStatusDrvSet.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        this.labelStatusDrvSet.Enabled = false;
        this.labelStatusDrvSet.Location = new System.Drawing.Point(602, 6);
        this.labelStatusDrvSet.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
        this.labelStatusDrvSet.Name = "labelStatusDrvSet";
        this.labelStatusDrvSet.Size = new System.Drawing.Size(249, 23);
        this.labelStatusDrvSet.TabIndex = 12;
        this.labelStatusDrvSet.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
        // 
        // buttonDrvSettAdd
        // 
        this.buttonDrvSettAdd.Location = new System.Drawing.Point(3, 6);
        this.buttonDrvSettAdd.Name = "buttonDrvSettAdd";
        this.buttonDrvSettAdd.Size = new System.Drawing.Size(75, 23);
        this.buttonDrvSettAdd.TabIndex = 11;
        this.buttonDrvSettAdd.Text = "Add";
        this.buttonDrvSettAdd.UseVisualStyleBackColor = true;
        this.buttonDrvSettAdd.Click += new System.EventHandler(this.buttonDrvSetAdd_Click);
        // 
        // buttonDrvSetSave
        // 
        this.buttonDrvSetSave.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
        this.buttonDrvSetSave.Location = new System.Drawing.Point(856, 6);
        this.buttonDrvSetSave.Name = "buttonDrvSetSave";
        this.buttonDrvSetSave.Size = new System.Drawing.Size(75, 23);
        this.buttonDrvSetSave.TabIndex = 10;
        this.buttonDrvSetSave.Text = "Save";
        this.buttonDrvSetSave.UseVisualStyleBackColor = true;
        this.buttonDrvSetSave.Click += new System.EventHandler(this.buttonDrvSetSave_Click);
        // 
        // buttonDrvSetRemove
        // 
        this.buttonDrvSetRemove.Location = new System.Drawing.Point(84, 6);
        this.buttonDrvSetRemove.Name = "buttonDrvSetRemove";
        this.buttonDrvSetRemove.Size = new System.Drawing.Size(75, 23);
        this.buttonDrvSetRemove.TabIndex = 9;
        this.buttonDrvSetRemove.Text = "Remove";
        this.buttonDrvSetRemove.UseVisualStyleBackColor = true;
        this.buttonDrvSetRemove.Click += new System.EventHandler(this.buttonDrvSetRemove_Click);
        // 
        // dataGridViewDrvSet
        // 
        this.dataGridViewDrvSet.AllowUserToAddRows = false;
        this.dataGridViewDrvSet.AllowUserToResizeRows = false;
        this.dataGridViewDrvSet.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        this.dataGridViewDrvSet.BackgroundColor = System.Drawing.SystemColors.Window;
        this.dataGridViewDrvSet.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
        this.dataGridViewDrvSet.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
        this.columnDrvSetSelect,
        this.columnDrvSetLetter,
        this.columnDrvSetVisible,
        this.columnDrvSetAccess,
        this.columnDrvSetBtn,
        this.columnDrvSetGroup,
        this.ColumnDrvSetNot});
        this.dataGridViewDrvSet.Location = new System.Drawing.Point(3, 36);
        this.dataGridViewDrvSet.Name = "dataGridViewDrvSet";
        this.dataGridViewDrvSet.RowHeadersVisible = false;
        this.dataGridViewDrvSet.RowHeadersWidth = 51;
        this.dataGridViewDrvSet.Size = new System.Drawing.Size(928, 492);
        this.dataGridViewDrvSet.TabIndex = 6;
        this.dataGridViewDrvSet.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridViewDrvSet_CellClick);
        // 
        // columnDrvSetSelect
        // 
        this.columnDrvSetSelect.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
        this.columnDrvSetSelect.DataPropertyName = "IsChecked";
        this.columnDrvSetSelect.HeaderText = "";
        this.columnDrvSetSelect.MinimumWidth = 30;
        this.columnDrvSetSelect.Name = "columnDrvSetSelect";
        this.columnDrvSetSelect.Resizable = System.Windows.Forms.DataGridViewTriState.False;
        this.columnDrvSetSelect.Width = 30;
        // 
        // columnDrvSetLetter
        // 
        this.columnDrvSetLetter.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
        this.columnDrvSetLetter.HeaderText = "Letter";
        this.columnDrvSetLetter.Items.AddRange(new object[] {
        "A", "B", "C", "D", "E", "F", "G", "H", "I", "J", "K", "L", "M",
        "N", "O", "P", "Q", "R", "S", "T", "U", "V", "W", "X", "Y", "Z"});
        this.columnDrvSetLetter.MinimumWidth = 65;
        this.columnDrvSetLetter.Name = "columnDrvSetLetter";
        this.columnDrvSetLetter.Resizable = System.Windows.Forms.DataGridViewTriState.False;
        this.columnDrvSetLetter.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
        this.columnDrvSetLetter.Width = 65;
        // 
        // columnDrvSetVisible
        // 
        this.columnDrvSetVisible.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
        this.columnDrvSetVisible.HeaderText = "Visible";
        this.columnDrvSetVisible.MinimumWidth = 65;
        this.columnDrvSetVisible.Name = "columnDrvSetVisible";
        this.columnDrvSetVisible.Resizable = System.Windows.Forms.DataGridViewTriState.False;
        this.columnDrvSetVisible.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
        this.columnDrvSetVisible.Width = 65;
        // 
        // columnDrvSetAccess
        // 
        this.columnDrvSetAccess.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
        this.columnDrvSetAccess.HeaderText = "Access";
        this.columnDrvSetAccess.MinimumWidth = 65;
        this.columnDrvSetAccess.Name = "columnDrvSetAccess";
        this.columnDrvSetAccess.Resizable = System.Windows.Forms.DataGridViewTriState.False;
        this.columnDrvSetAccess.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
        this.columnDrvSetAccess.Width = 65;
        // 
        // columnDrvSetBtn
        // 
        this.columnDrvSetBtn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
        dataGridViewCellStyle9.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
        dataGridViewCellStyle9.Padding = new System.Windows.Forms.Padding(20, 0, 20, 0);
        this.columnDrvSetBtn.DefaultCellStyle = dataGridViewCellStyle9;
        this.columnDrvSetBtn.HeaderText = "Select User/Group";
        this.columnDrvSetBtn.MinimumWidth = 70;
        this.columnDrvSetBtn.Name = "columnDrvSetBtn";
        this.columnDrvSetBtn.Resizable = System.Windows.Forms.DataGridViewTriState.False;
        this.columnDrvSetBtn.Text = "...";
        this.columnDrvSetBtn.UseColumnTextForButtonValue = true;
        this.columnDrvSetBtn.Width = 70;
        // 
        // columnDrvSetGroup
        // 
        this.columnDrvSetGroup.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
        this.columnDrvSetGroup.HeaderText = "User/Group";
        this.columnDrvSetGroup.MinimumWidth = 240;
        this.columnDrvSetGroup.Name = "columnDrvSetGroup";
        // 
        // ColumnDrvSetNot
        // 
        this.ColumnDrvSetNot.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
        dataGridViewCellStyle10.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
        this.ColumnDrvSetNot.DefaultCellStyle = dataGridViewCellStyle10;
        this.ColumnDrvSetNot.HeaderText = "Not User/Group";
        this.ColumnDrvSetNot.MinimumWidth = 70;
        this.ColumnDrvSetNot.Name = "ColumnDrvSetNot";
        this.ColumnDrvSetNot.Resizable = System.Windows.Forms.DataGridViewTriState.False;
        this.ColumnDrvSetNot.ToolTipText = "Not User/Group";
        this.ColumnDrvSetNot.Width = 70;
        // 
        // tabDrvMap
        // 
        this.tabDrvMap.Controls.Add(this.label12);
        this.tabDrvMap.Controls.Add(this.labelStatusMapping);
        this.tabDrvMap.Controls.Add(this.buttonMapAdd);
        this.tabDrvMap.Controls.Add(this.buttonMapSave);
        this.tabDrvMap.Controls.Add(this.buttonMapRemove);
        this.tabDrvMap.Controls.Add(this.dataGridViewMapping);
        this.tabDrvMap.Location = new System.Drawing.Point(4, 24);
        this.tabDrvMap.Name = "tabDrvMap";
        this.tabDrvMap.Padding = new System.Windows.Forms.Padding(3);
        this.tabDrvMap.Size = new System.Drawing.Size(936, 531);
        this.tabDrvMap.TabIndex = 1;
        this.tabDrvMap.Text = "Drive mapping";
        this.tabDrvMap.UseVisualStyleBackColor = true;
        // 
        // label12
        // 
        this.label12.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.25F);
        this.label12.Location = new System.Drawing.Point(455, 6);
        this.label12.Name = "label12";
        this.label12.Size = new System.Drawing.Size(142, 27);
        this.label12.TabIndex = 25;
        this.label12.Text = "Executed top to bottom";
        this.label12.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        // 
        // labelStatusMapping
        // 
        this.labelStatusMapping.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        this.labelStatusMapping.Enabled = false;
        this.labelStatusMapping.Location = new System.Drawing.Point(602, 6);
        this.labelStatusMapping.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
        this.labelStatusMapping.Name = "labelStatusMapping";
        this.labelStatusMapping.Size = new System.Drawing.Size(249, 23);
        this.labelStatusMapping.TabIndex = 9;
        this.labelStatusMapping.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
        // 
        // buttonMapAdd
        // 
        this.buttonMapAdd.Location = new System.Drawing.Point(3, 6);
        this.buttonMapAdd.Name = "buttonMapAdd";
        this.buttonMapAdd.Size = new System.Drawing.Size(75, 23);
        this.buttonMapAdd.TabIndex = 8;
        this.buttonMapAdd.Text = "Add";
        this.buttonMapAdd.UseVisualStyleBackColor = true;
        this.buttonMapAdd.Click += new System.EventHandler(this.buttonMapAdd_Click);
        // 
        // buttonMapSave
        // 
        this.buttonMapSave.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
        this.buttonMapSave.Location = new System.Drawing.Point(856, 6);
        this.buttonMapSave.Name = "buttonMapSave";
        this.buttonMapSave.Size = new System.Drawing.Size(75, 23);
        this.buttonMapSave.TabIndex = 7;
        this.buttonMapSave.Text = "Save";
        this.buttonMapSave.UseVisualStyleBackColor = true;
        this.buttonMapSave.Click += new System.EventHandler(this.buttonMapSave_Click);
        // 
        // buttonMapRemove
        // 
        this.buttonMapRemove.Location = new System.Drawing.Point(84, 6);
        this.buttonMapRemove.Name = "buttonMapRemove";
        this.buttonMapRemove.Size = new System.Drawing.Size(75, 23);
        this.buttonMapRemove.TabIndex = 6;
        this.buttonMapRemove.Text = "Remove";
        this.buttonMapRemove.UseVisualStyleBackColor = true;
        this.buttonMapRemove.Click += new System.EventHandler(this.buttonMapRemove_Click);
        // 
        // dataGridViewMapping
        // 
        this.dataGridViewMapping.AllowUserToAddRows = false;
        this.dataGridViewMapping.AllowUserToResizeRows = false;
        this.dataGridViewMapping.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        this.dataGridViewMapping.BackgroundColor = System.Drawing.SystemColors.Window;
        this.dataGridViewMapping.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
        this.dataGridViewMapping.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
        this.ColumnMapSelect,
        this.ColumnMapLetter,
        this.ColumnMapName,
        this.ColumnMapPath,
        this.ColumnMapBtn,
        this.ColumnMapGroup,
        this.ColumnMapNot});
        this.dataGridViewMapping.Location = new System.Drawing.Point(3, 36);
        this.dataGridViewMapping.Name = "dataGridViewMapping";
        this.dataGridViewMapping.RowHeadersVisible = false;
        this.dataGridViewMapping.RowHeadersWidth = 51;
        this.dataGridViewMapping.Size = new System.Drawing.Size(928, 492);
        this.dataGridViewMapping.TabIndex = 5;
        this.dataGridViewMapping.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridViewMapping_CellClick);
        // 
        // ColumnMapSelect
        // 
        this.ColumnMapSelect.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
        this.ColumnMapSelect.DataPropertyName = "IsChecked";
        this.ColumnMapSelect.HeaderText = "";
        this.ColumnMapSelect.MinimumWidth = 30;
        this.ColumnMapSelect.Name = "ColumnMapSelect";
        this.ColumnMapSelect.Resizable = System.Windows.Forms.DataGridViewTriState.False;
        this.ColumnMapSelect.Width = 30;
        // 
        // ColumnMapLetter
        // 
        this.ColumnMapLetter.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
        this.ColumnMapLetter.HeaderText = "Letter";
        this.ColumnMapLetter.Items.AddRange(new object[] {
        "A", "B", "C", "D", "E", "F", "G", "H", "I", "J", "K", "L", "M",
        "N", "O", "P", "Q", "R", "S", "T", "U", "V", "W", "X", "Y", "Z"});
        this.ColumnMapLetter.MinimumWidth = 65;
        this.ColumnMapLetter.Name = "ColumnMapLetter";
        this.ColumnMapLetter.Resizable = System.Windows.Forms.DataGridViewTriState.False;
        this.ColumnMapLetter.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
        this.ColumnMapLetter.Width = 65;
        // 
        // ColumnMapName
        // 
        this.ColumnMapName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
        this.ColumnMapName.HeaderText = "Name";
        this.ColumnMapName.MinimumWidth = 80;
        this.ColumnMapName.Name = "ColumnMapName";
        this.ColumnMapName.Width = 80;
        // 
        // ColumnMapPath
        // 
        this.ColumnMapPath.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
        this.ColumnMapPath.HeaderText = "Path";
        this.ColumnMapPath.MinimumWidth = 200;
        this.ColumnMapPath.Name = "ColumnMapPath";
        // 
        // ColumnMapBtn
        // 
        this.ColumnMapBtn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
        dataGridViewCellStyle11.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
        dataGridViewCellStyle11.Padding = new System.Windows.Forms.Padding(20, 0, 20, 0);
        this.ColumnMapBtn.DefaultCellStyle = dataGridViewCellStyle11;
        this.ColumnMapBtn.HeaderText = "Select User/Group";
        this.ColumnMapBtn.MinimumWidth = 70;
        this.ColumnMapBtn.Name = "ColumnMapBtn";
        this.ColumnMapBtn.Resizable = System.Windows.Forms.DataGridViewTriState.False;
        this.ColumnMapBtn.Text = "...";
        this.ColumnMapBtn.UseColumnTextForButtonValue = true;
        this.ColumnMapBtn.Width = 70;
        // 
        // ColumnMapGroup
        // 
        this.ColumnMapGroup.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.DisplayedCells;
        this.ColumnMapGroup.HeaderText = "User/Group";
        this.ColumnMapGroup.MinimumWidth = 240;
        this.ColumnMapGroup.Name = "ColumnMapGroup";
        this.ColumnMapGroup.Width = 240;
        // 
        // ColumnMapNot
        // 
        this.ColumnMapNot.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
        dataGridViewCellStyle12.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
        this.ColumnMapNot.DefaultCellStyle = dataGridViewCellStyle12;
        this.ColumnMapNot.HeaderText = "Not User/Group";
        this.ColumnMapNot.MinimumWidth = 70;
        this.ColumnMapNot.Name = "ColumnMapNot";
        this.ColumnMapNot.Resizable = System.Windows.Forms.DataGridViewTriState.False;
        this.ColumnMapNot.ToolTipText = "Not User/Group";
        this.ColumnMapNot.Width = 70;
        // 
        // tabODBC
        // 
        this.tabODBC.Controls.Add(this.labelStatusODBC);
        this.tabODBC.Controls.Add(this.labelODBCCompilazione);
        this.tabODBC.Controls.Add(this.labelODBCDriver);
        this.tabODBC.Controls.Add(this.comboBoxCompilazione);
        this.tabODBC.Controls.Add(this.comboBoxDriver);
        this.tabODBC.Controls.Add(this.buttonEditOdbc);
        this.tabODBC.Controls.Add(this.dataGridViewODBC);
        this.tabODBC.Controls.Add(this.buttonODBCSave);
        this.tabODBC.Controls.Add(this.buttonODBCRemove);
        this.tabODBC.Controls.Add(this.buttonODBCAdd);
        this.tabODBC.Location = new System.Drawing.Point(4, 24);
        this.tabODBC.Name = "tabODBC";
        this.tabODBC.Padding = new System.Windows.Forms.Padding(3);
        this.tabODBC.Size = new System.Drawing.Size(936, 531);
        this.tabODBC.TabIndex = 12;
        this.tabODBC.Text = "ODBC";
        this.tabODBC.UseVisualStyleBackColor = true;
        // 
        // labelStatusODBC
        // 
        this.labelStatusODBC.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        this.labelStatusODBC.Enabled = false;
        this.labelStatusODBC.Location = new System.Drawing.Point(594, 7);
        this.labelStatusODBC.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
        this.labelStatusODBC.Name = "labelStatusODBC";
        this.labelStatusODBC.Size = new System.Drawing.Size(215, 20);
        this.labelStatusODBC.TabIndex = 13;
        this.labelStatusODBC.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
        // 
        // labelODBCCompilazione
        // 
        this.labelODBCCompilazione.AutoSize = true;
        this.labelODBCCompilazione.Location = new System.Drawing.Point(253, 11);
        this.labelODBCCompilazione.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
        this.labelODBCCompilazione.Name = "labelODBCCompilazione";
        this.labelODBCCompilazione.Size = new System.Drawing.Size(45, 13);
        this.labelODBCCompilazione.TabIndex = 11;
        this.labelODBCCompilazione.Text = "Platform";
        // 
        // labelODBCDriver
        // 
        this.labelODBCDriver.AutoSize = true;
        this.labelODBCDriver.Location = new System.Drawing.Point(368, 11);
        this.labelODBCDriver.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
        this.labelODBCDriver.Name = "labelODBCDriver";
        this.labelODBCDriver.Size = new System.Drawing.Size(35, 13);
        this.labelODBCDriver.TabIndex = 10;
        this.labelODBCDriver.Text = "Driver";
        // 
        // comboBoxCompilazione
        // 
        this.comboBoxCompilazione.FormattingEnabled = true;
        this.comboBoxCompilazione.Location = new System.Drawing.Point(299, 8);
        this.comboBoxCompilazione.Margin = new System.Windows.Forms.Padding(2);
        this.comboBoxCompilazione.Name = "comboBoxCompilazione";
        this.comboBoxCompilazione.Size = new System.Drawing.Size(58, 21);
        this.comboBoxCompilazione.TabIndex = 9;
        this.comboBoxCompilazione.SelectedIndexChanged += new System.EventHandler(this.comboBoxCompilazione_SelectedIndexChanged);
        // 
        // comboBoxDriver
        // 
        this.comboBoxDriver.FormattingEnabled = true;
        this.comboBoxDriver.ItemHeight = 13;
        this.comboBoxDriver.Location = new System.Drawing.Point(404, 8);
        this.comboBoxDriver.Margin = new System.Windows.Forms.Padding(2);
        this.comboBoxDriver.Name = "comboBoxDriver";
        this.comboBoxDriver.Size = new System.Drawing.Size(187, 21);
        this.comboBoxDriver.TabIndex = 8;
        // 
        // buttonEditOdbc
        // 
        this.buttonEditOdbc.Location = new System.Drawing.Point(165, 6);
        this.buttonEditOdbc.Name = "buttonEditOdbc";
        this.buttonEditOdbc.Size = new System.Drawing.Size(75, 23);
        this.buttonEditOdbc.TabIndex = 7;
        this.buttonEditOdbc.Text = "Edit";
        this.buttonEditOdbc.UseVisualStyleBackColor = true;
        this.buttonEditOdbc.Click += new System.EventHandler(this.buttonEditOdbc_Click);
        // 
        // dataGridViewODBC
        // 
        this.dataGridViewODBC.AllowUserToAddRows = false;
        this.dataGridViewODBC.AllowUserToResizeRows = false;
        this.dataGridViewODBC.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        this.dataGridViewODBC.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
        this.dataGridViewODBC.BackgroundColor = System.Drawing.SystemColors.Window;
        this.dataGridViewODBC.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
        this.dataGridViewODBC.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
        this.ODBCSelect,
        this.dataGridViewColDSN,
        this.dataGridViewColDriver,
        this.dataGridViewColPiattaforma,
        this.dataGridViewColCnnString,
        this.dataGridViewColumnSelectUserGroupODBC,
        this.dataGridViewColGroupUserODBC,
        this.dataGridViewCheckBoxNot});
        this.dataGridViewODBC.Enabled = false;
        this.dataGridViewODBC.Location = new System.Drawing.Point(3, 36);
        this.dataGridViewODBC.Name = "dataGridViewODBC";
        this.dataGridViewODBC.RowHeadersVisible = false;
        this.dataGridViewODBC.RowHeadersWidth = 51;
        this.dataGridViewODBC.Size = new System.Drawing.Size(928, 492);
        this.dataGridViewODBC.TabIndex = 6;
        this.dataGridViewODBC.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridViewODBC_CellClick);
        this.dataGridViewODBC.DataError += new System.Windows.Forms.DataGridViewDataErrorEventHandler(this.dataGridViewODBC_DataError);
        // 
        // ODBCSelect
        // 
        this.ODBCSelect.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
        this.ODBCSelect.DataPropertyName = "IsChecked";
        this.ODBCSelect.HeaderText = "";
        this.ODBCSelect.MinimumWidth = 30;
        this.ODBCSelect.Name = "ODBCSelect";
        this.ODBCSelect.Resizable = System.Windows.Forms.DataGridViewTriState.False;
        this.ODBCSelect.Width = 30;
        // 
        // dataGridViewColDSN
        // 
        this.dataGridViewColDSN.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
        this.dataGridViewColDSN.HeaderText = "DSN";
        this.dataGridViewColDSN.MinimumWidth = 125;
        this.dataGridViewColDSN.Name = "dataGridViewColDSN";
        this.dataGridViewColDSN.ReadOnly = true;
        // 
        // dataGridViewColDriver
        // 
        this.dataGridViewColDriver.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
        this.dataGridViewColDriver.HeaderText = "Driver";
        this.dataGridViewColDriver.MinimumWidth = 150;
        this.dataGridViewColDriver.Name = "dataGridViewColDriver";
        this.dataGridViewColDriver.ReadOnly = true;
        // 
        // dataGridViewColPiattaforma
        // 
        this.dataGridViewColPiattaforma.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
        this.dataGridViewColPiattaforma.HeaderText = "Piattaforma";
        this.dataGridViewColPiattaforma.MinimumWidth = 100;
        this.dataGridViewColPiattaforma.Name = "dataGridViewColPiattaforma";
        this.dataGridViewColPiattaforma.ReadOnly = true;
        this.dataGridViewColPiattaforma.Resizable = System.Windows.Forms.DataGridViewTriState.True;
        this.dataGridViewColPiattaforma.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
        this.dataGridViewColPiattaforma.Width = 125;
        // 
        // dataGridViewColCnnString
        // 
        this.dataGridViewColCnnString.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
        dataGridViewCellStyle13.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
        this.dataGridViewColCnnString.DefaultCellStyle = dataGridViewCellStyle13;
        this.dataGridViewColCnnString.HeaderText = "Connection string";
        this.dataGridViewColCnnString.MinimumWidth = 200;
        this.dataGridViewColCnnString.Name = "dataGridViewColCnnString";
        this.dataGridViewColCnnString.ReadOnly = true;
        this.dataGridViewColCnnString.Resizable = System.Windows.Forms.DataGridViewTriState.True;
        this.dataGridViewColCnnString.Visible = false;
        // 
        // dataGridViewColumnSelectUserGroupODBC
        // 
        this.dataGridViewColumnSelectUserGroupODBC.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
        dataGridViewCellStyle14.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
        dataGridViewCellStyle14.Padding = new System.Windows.Forms.Padding(20, 0, 20, 0);
        this.dataGridViewColumnSelectUserGroupODBC.DefaultCellStyle = dataGridViewCellStyle14;
        this.dataGridViewColumnSelectUserGroupODBC.HeaderText = "Select User/Group";
        this.dataGridViewColumnSelectUserGroupODBC.MinimumWidth = 70;
        this.dataGridViewColumnSelectUserGroupODBC.Name = "dataGridViewColumnSelectUserGroupODBC";
        this.dataGridViewColumnSelectUserGroupODBC.Resizable = System.Windows.Forms.DataGridViewTriState.False;
        this.dataGridViewColumnSelectUserGroupODBC.Text = "...";
        this.dataGridViewColumnSelectUserGroupODBC.UseColumnTextForButtonValue = true;
        this.dataGridViewColumnSelectUserGroupODBC.Width = 70;
        // 
        // dataGridViewColGroupUserODBC
        // 
        this.dataGridViewColGroupUserODBC.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.DisplayedCells;
        this.dataGridViewColGroupUserODBC.HeaderText = "User/Group";
        this.dataGridViewColGroupUserODBC.MinimumWidth = 240;
        this.dataGridViewColGroupUserODBC.Name = "dataGridViewColGroupUserODBC";
        this.dataGridViewColGroupUserODBC.Width = 240;
        // 
        // dataGridViewCheckBoxNot
        // 
        this.dataGridViewCheckBoxNot.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
        dataGridViewCellStyle15.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
        this.dataGridViewCheckBoxNot.DefaultCellStyle = dataGridViewCellStyle15;
        this.dataGridViewCheckBoxNot.HeaderText = "Not User/Group";
        this.dataGridViewCheckBoxNot.MinimumWidth = 70;
        this.dataGridViewCheckBoxNot.Name = "dataGridViewCheckBoxNot";
        this.dataGridViewCheckBoxNot.Resizable = System.Windows.Forms.DataGridViewTriState.False;
        this.dataGridViewCheckBoxNot.ToolTipText = "Not User/Group";
        this.dataGridViewCheckBoxNot.Width = 70;
        // 
        // buttonODBCSave
        // 
        this.buttonODBCSave.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
        this.buttonODBCSave.Location = new System.Drawing.Point(856, 6);
        this.buttonODBCSave.Name = "buttonODBCSave";
        this.buttonODBCSave.Size = new System.Drawing.Size(75, 23);
        this.buttonODBCSave.TabIndex = 3;
        this.buttonODBCSave.Text = "Save";
        this.buttonODBCSave.UseVisualStyleBackColor = true;
        this.buttonODBCSave.Click += new System.EventHandler(this.buttonODBCSave_Click);
        // 
        // buttonODBCRemove
        // 
        this.buttonODBCRemove.Location = new System.Drawing.Point(84, 6);
        this.buttonODBCRemove.Name = "buttonODBCRemove";
        this.buttonODBCRemove.Size = new System.Drawing.Size(75, 23);
        this.buttonODBCRemove.TabIndex = 2;
        this.buttonODBCRemove.Text = "Remove";
        this.buttonODBCRemove.UseVisualStyleBackColor = true;
        this.buttonODBCRemove.Click += new System.EventHandler(this.buttonODBCRemove_Click);
        // 
        // buttonODBCAdd
        // 
        this.buttonODBCAdd.Location = new System.Drawing.Point(3, 6);
        this.buttonODBCAdd.Name = "buttonODBCAdd";
        this.buttonODBCAdd.Size = new System.Drawing.Size(75, 23);
        this.buttonODBCAdd.TabIndex = 1;
        this.buttonODBCAdd.Text = "Add";
        this.buttonODBCAdd.UseVisualStyleBackColor = true;
        this.buttonODBCAdd.Click += new System.EventHandler(this.buttonODBCAdd_Click);
        // 
        // tabPrinters
        // 
        this.tabPrinters.Controls.Add(this.label13);
        this.tabPrinters.Controls.Add(this.labelStatusPrinters);
        this.tabPrinters.Controls.Add(this.buttonPrtRemove);
        this.tabPrinters.Controls.Add(this.buttonPrtSave);
        this.tabPrinters.Controls.Add(this.buttonPrtAdd);
        this.tabPrinters.Controls.Add(this.dataGridViewPrinters);
        this.tabPrinters.Location = new System.Drawing.Point(4, 24);
        this.tabPrinters.Name = "tabPrinters";
        this.tabPrinters.Padding = new System.Windows.Forms.Padding(3);
        this.tabPrinters.Size = new System.Drawing.Size(936, 531);
        this.tabPrinters.TabIndex = 0;
        this.tabPrinters.Text = "Network printers";
        this.tabPrinters.UseVisualStyleBackColor = true;
        // 
        // label13
        // 
        this.label13.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.25F);
        this.label13.Location = new System.Drawing.Point(455, 6);
        this.label13.Name = "label13";
        this.label13.Size = new System.Drawing.Size(142, 27);
        this.label13.TabIndex = 25;
        this.label13.Text = "Executed top to bottom";
        this.label13.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        // 
        // labelStatusPrinters
        // 
        this.labelStatusPrinters.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        this.labelStatusPrinters.Enabled = false;
        this.labelStatusPrinters.Location = new System.Drawing.Point(602, 6);
        this.labelStatusPrinters.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
        this.labelStatusPrinters.Name = "labelStatusPrinters";
        this.labelStatusPrinters.Size = new System.Drawing.Size(249, 23);
        this.labelStatusPrinters.TabIndex = 7;
        this.labelStatusPrinters.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
        // 
        // buttonPrtRemove
        // 
        this.buttonPrtRemove.Location = new System.Drawing.Point(84, 6);
        this.buttonPrtRemove.Name = "buttonPrtRemove";
        this.buttonPrtRemove.Size = new System.Drawing.Size(75, 23);
        this.buttonPrtRemove.TabIndex = 6;
        this.buttonPrtRemove.Text = "Remove";
        this.buttonPrtRemove.UseVisualStyleBackColor = true;
        this.buttonPrtRemove.Click += new System.EventHandler(this.buttonPrtRemove_Click);
        // 
        // buttonPrtSave
        // 
        this.buttonPrtSave.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
        this.buttonPrtSave.Location = new System.Drawing.Point(856, 6);
        this.buttonPrtSave.Name = "buttonPrtSave";
        this.buttonPrtSave.Size = new System.Drawing.Size(75, 23);
        this.buttonPrtSave.TabIndex = 5;
        this.buttonPrtSave.Text = "Save";
        this.buttonPrtSave.UseVisualStyleBackColor = true;
        this.buttonPrtSave.Click += new System.EventHandler(this.buttonPrtSave_Click);
        // 
        // buttonPrtAdd
        // 
        this.buttonPrtAdd.Location = new System.Drawing.Point(3, 6);
        this.buttonPrtAdd.Name = "buttonPrtAdd";
        this.buttonPrtAdd.Size = new System.Drawing.Size(75, 23);
        this.buttonPrtAdd.TabIndex = 4;
        this.buttonPrtAdd.Text = "Add";
        this.buttonPrtAdd.UseVisualStyleBackColor = true;
        this.buttonPrtAdd.Click += new System.EventHandler(this.buttonPrtAdd_Click);
        // 
        // dataGridViewPrinters
        // 
        this.dataGridViewPrinters.AllowUserToAddRows = false;
        this.dataGridViewPrinters.AllowUserToResizeRows = false;
        this.dataGridViewPrinters.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        this.dataGridViewPrinters.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.AllCells;
        this.dataGridViewPrinters.BackgroundColor = System.Drawing.SystemColors.Window;
        this.dataGridViewPrinters.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
        this.dataGridViewPrinters.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
        this.ColumnPrtSelect,
        this.ColumnPrtPrinter,
        this.ColumnPrtBtn,
        this.ColumnPrtGroup,
        this.ColumnPrtNot});
        this.dataGridViewPrinters.Location = new System.Drawing.Point(3, 36);
        this.dataGridViewPrinters.Name = "dataGridViewPrinters";
        this.dataGridViewPrinters.RowHeadersVisible = false;
        this.dataGridViewPrinters.RowHeadersWidth = 51;
        this.dataGridViewPrinters.Size = new System.Drawing.Size(928, 492);
        this.dataGridViewPrinters.TabIndex = 3;
        this.dataGridViewPrinters.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridViewPrinters_CellClick);
        this.dataGridViewPrinters.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridViewPrinters_CellContentClick);
        this.dataGridViewPrinters.RowHeaderMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.dataGridViewPrinters_RowHeaderMouseClick);
        // 
        // ColumnPrtSelect
        // 
        this.ColumnPrtSelect.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
        this.ColumnPrtSelect.DataPropertyName = "IsChecked";
        this.ColumnPrtSelect.HeaderText = "";
        this.ColumnPrtSelect.MinimumWidth = 30;
        this.ColumnPrtSelect.Name = "ColumnPrtSelect";
        this.ColumnPrtSelect.Resizable = System.Windows.Forms.DataGridViewTriState.False;
        this.ColumnPrtSelect.Width = 30;
        // 
        // ColumnPrtPrinter
        // 
        this.ColumnPrtPrinter.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
        this.ColumnPrtPrinter.HeaderText = "Network printer";
        this.ColumnPrtPrinter.MinimumWidth = 400;
        this.ColumnPrtPrinter.Name = "ColumnPrtPrinter";
        this.ColumnPrtPrinter.Resizable = System.Windows.Forms.DataGridViewTriState.False;
        // 
        // ColumnPrtBtn
        // 
        this.ColumnPrtBtn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
        dataGridViewCellStyle16.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
        dataGridViewCellStyle16.Padding = new System.Windows.Forms.Padding(20, 0, 20, 0);
        this.ColumnPrtBtn.DefaultCellStyle = dataGridViewCellStyle16;
        this.ColumnPrtBtn.HeaderText = "Select User/Group";
        this.ColumnPrtBtn.MinimumWidth = 70;
        this.ColumnPrtBtn.Name = "ColumnPrtBtn";
        this.ColumnPrtBtn.Resizable = System.Windows.Forms.DataGridViewTriState.False;
        this.ColumnPrtBtn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
        this.ColumnPrtBtn.Text = "...";
        this.ColumnPrtBtn.UseColumnTextForButtonValue = true;
        this.ColumnPrtBtn.Width = 70;
        // 
        // ColumnPrtGroup
        // 
        this.ColumnPrtGroup.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.DisplayedCells;
        this.ColumnPrtGroup.HeaderText = "User/Group";
        this.ColumnPrtGroup.MinimumWidth = 240;
        this.ColumnPrtGroup.Name = "ColumnPrtGroup";
        this.ColumnPrtGroup.Width = 240;
        // 
        // ColumnPrtNot
        // 
        this.ColumnPrtNot.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
        this.ColumnPrtNot.HeaderText = "Not User/Group";
        this.ColumnPrtNot.MinimumWidth = 70;
        this.ColumnPrtNot.Name = "ColumnPrtNot";
        this.ColumnPrtNot.Resizable = System.Windows.Forms.DataGridViewTriState.False;
        this.ColumnPrtNot.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
        this.ColumnPrtNot.ToolTipText = "Not User/Group";
        this.ColumnPrtNot.Width = 70;
        // 
        // tabMenu
        // 
        this.tabMenu.Controls.Add(this.labelStatus);
        this.tabMenu.Controls.Add(this.buttonMenuImpMenuCfg);
        this.tabMenu.Controls.Add(this.buttonSave);
        this.tabMenu.Controls.Add(this.buttonMenuImpMenuFolder);
        this.tabMenu.Controls.Add(this.buttonMenuRemove);
        this.tabMenu.Controls.Add(this.buttonMenuClone);
        this.tabMenu.Controls.Add(this.buttonMenuEdit);
        this.tabMenu.Controls.Add(this.buttonMenuNewFolder);
        this.tabMenu.Controls.Add(this.buttonMenuNewApp);
        this.tabMenu.Controls.Add(this.labelMenuAutoSave);
        this.tabMenu.Controls.Add(this.treeViewMenu);
        this.tabMenu.Location = new System.Drawing.Point(4, 24);
        this.tabMenu.Name = "tabMenu";
        this.tabMenu.Padding = new System.Windows.Forms.Padding(3);
        this.tabMenu.Size = new System.Drawing.Size(936, 531);
        this.tabMenu.TabIndex = 11;
        this.tabMenu.Text = "Start menu";
        this.tabMenu.UseVisualStyleBackColor = true;
        this.tabMenu.Click += new System.EventHandler(this.tabMenu_Click);
        // 
        // buttonMenuImpMenuCfg
        // 
        this.buttonMenuImpMenuCfg.Location = new System.Drawing.Point(559, 6);
        this.buttonMenuImpMenuCfg.Name = "buttonMenuImpMenuCfg";
        this.buttonMenuImpMenuCfg.Size = new System.Drawing.Size(94, 23);
        this.buttonMenuImpMenuCfg.TabIndex = 12;
        this.buttonMenuImpMenuCfg.Text = "Import menu cfg";
        this.buttonMenuImpMenuCfg.UseVisualStyleBackColor = true;
        this.buttonMenuImpMenuCfg.Click += new System.EventHandler(this.buttonImportMenuCfg_Click);
        // 
        // buttonSave
        // 
        this.buttonSave.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
        this.buttonSave.Location = new System.Drawing.Point(856, 6);
        this.buttonSave.Name = "buttonSave";
        this.buttonSave.Size = new System.Drawing.Size(75, 23);
        this.buttonSave.TabIndex = 11;
        this.buttonSave.Text = "Save";
        this.buttonSave.UseVisualStyleBackColor = true;
        this.buttonSave.Click += new System.EventHandler(this.buttonSave_Click);
        // 
        // buttonMenuImpMenuFolder
        // 
        this.buttonMenuImpMenuFolder.Location = new System.Drawing.Point(458, 6);
        this.buttonMenuImpMenuFolder.Name = "buttonMenuImpMenuFolder";
        this.buttonMenuImpMenuFolder.Size = new System.Drawing.Size(94, 23);
        this.buttonMenuImpMenuFolder.TabIndex = 10;
        this.buttonMenuImpMenuFolder.Text = "Import menu dir";
        this.buttonMenuImpMenuFolder.UseVisualStyleBackColor = true;
        this.buttonMenuImpMenuFolder.Click += new System.EventHandler(this.buttonMenuImpMenuFolder_Click);
        // 
        // buttonMenuRemove
        // 
        this.buttonMenuRemove.Location = new System.Drawing.Point(374, 6);
        this.buttonMenuRemove.Name = "buttonMenuRemove";
        this.buttonMenuRemove.Size = new System.Drawing.Size(75, 23);
        this.buttonMenuRemove.TabIndex = 8;
        this.buttonMenuRemove.Text = "Remove";
        this.buttonMenuRemove.UseVisualStyleBackColor = true;
        this.buttonMenuRemove.Click += new System.EventHandler(this.buttonMenuRemove_Click);
        // 
        // buttonMenuClone
        // 
        this.buttonMenuClone.Location = new System.Drawing.Point(293, 6);
        this.buttonMenuClone.Name = "buttonMenuClone";
        this.buttonMenuClone.Size = new System.Drawing.Size(75, 23);
        this.buttonMenuClone.TabIndex = 7;
        this.buttonMenuClone.Text = "Clone Application";
        this.buttonMenuClone.UseVisualStyleBackColor = true;
        this.buttonMenuClone.Click += new System.EventHandler(this.buttonMenuClone_Click);
        // 
        // buttonMenuEdit
        // 
        this.buttonMenuEdit.Location = new System.Drawing.Point(212, 6);
        this.buttonMenuEdit.Name = "buttonMenuEdit";
        this.buttonMenuEdit.Size = new System.Drawing.Size(75, 23);
        this.buttonMenuEdit.TabIndex = 6;
        this.buttonMenuEdit.Text = "Edit";
        this.buttonMenuEdit.UseVisualStyleBackColor = true;
        this.buttonMenuEdit.Click += new System.EventHandler(this.buttonMenuEdit_Click);
        // 
        // buttonMenuNewFolder
        // 
        this.buttonMenuNewFolder.Location = new System.Drawing.Point(128, 6);
        this.buttonMenuNewFolder.Name = "buttonMenuNewFolder";
        this.buttonMenuNewFolder.Size = new System.Drawing.Size(75, 23);
        this.buttonMenuNewFolder.TabIndex = 5;
        this.buttonMenuNewFolder.Text = "New Folder";
        this.buttonMenuNewFolder.UseVisualStyleBackColor = true;
        this.buttonMenuNewFolder.Click += new System.EventHandler(this.buttonMenuNewFolder_Click);
        // 
        // buttonMenuNewApp
        // 
        this.buttonMenuNewApp.Location = new System.Drawing.Point(47, 6);
        this.buttonMenuNewApp.Name = "buttonMenuNewApp";
        this.buttonMenuNewApp.Size = new System.Drawing.Size(75, 23);
        this.buttonMenuNewApp.TabIndex = 4;
        this.buttonMenuNewApp.Text = "New Application";
        this.buttonMenuNewApp.UseVisualStyleBackColor = true;
        this.buttonMenuNewApp.Click += new System.EventHandler(this.buttonMenuNewApp_Click);
        // 
        // labelMenuAutoSave
        // 
        this.labelMenuAutoSave.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
        this.labelMenuAutoSave.AutoSize = true;
        this.labelMenuAutoSave.BackColor = System.Drawing.Color.Transparent;
        this.labelMenuAutoSave.Location = new System.Drawing.Point(2, 480);
        this.labelMenuAutoSave.Name = "labelMenuAutoSave";
        this.labelMenuAutoSave.Size = new System.Drawing.Size(0, 13);
        this.labelMenuAutoSave.TabIndex = 2;
        this.labelMenuAutoSave.Visible = false;
        // 
        // treeViewMenu
        // 
        this.treeViewMenu.AllowDrop = true;
        this.treeViewMenu.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        this.treeViewMenu.Location = new System.Drawing.Point(3, 36);
        this.treeViewMenu.Name = "treeViewMenu";
        this.treeViewMenu.Size = new System.Drawing.Size(928, 492);
        this.treeViewMenu.TabIndex = 0;
        this.treeViewMenu.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.treeViewMenu_ItemDrag);
        this.treeViewMenu.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeViewMenu_AfterSelect);
        this.treeViewMenu.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.treeViewMenu_NodeMouseClick);
        this.treeViewMenu.NodeMouseDoubleClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.treeViewMenu_NodeMouseDoubleClick);
        this.treeViewMenu.DragDrop += new System.Windows.Forms.DragEventHandler(this.treeViewMenu_DragDrop);
        this.treeViewMenu.DragEnter += new System.Windows.Forms.DragEventHandler(this.treeViewMenu_DragEnter);
        this.treeViewMenu.DragOver += new System.Windows.Forms.DragEventHandler(this.treeViewMenu_DragOver);
        // 
        // tabConsole
        // 
        this.tabConsole.AccessibleRole = System.Windows.Forms.AccessibleRole.None;
        this.tabConsole.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        this.tabConsole.Controls.Add(this.tabMenu);
        this.tabConsole.Controls.Add(this.tabPrinters);
        this.tabConsole.Controls.Add(this.tabODBC);
        this.tabConsole.Controls.Add(this.tabDrvMap);
        this.tabConsole.Controls.Add(this.tabDrvSet);
        this.tabConsole.Controls.Add(this.tabDrvSubst);
        this.tabConsole.Controls.Add(this.tabReg);
        this.tabConsole.Controls.Add(this.tabRegDefaults);
        this.tabConsole.Controls.Add(this.tabScripts);
        this.tabConsole.Controls.Add(this.tabFiletype);
        this.tabConsole.Controls.Add(this.tabFiles);
        this.tabConsole.Controls.Add(this.tabSettings);
        this.tabConsole.Controls.Add(this.tabAbout);
        this.tabConsole.ImeMode = System.Windows.Forms.ImeMode.Hiragana;
        this.tabConsole.ItemSize = new System.Drawing.Size(350, 20);
        this.tabConsole.Location = new System.Drawing.Point(0, 26);
        this.tabConsole.Name = "tabConsole";
        this.tabConsole.SelectedIndex = 7;
        this.tabConsole.Size = new System.Drawing.Size(944, 559);
        this.tabConsole.TabIndex = 4;
        this.tabConsole.SelectedIndexChanged += new System.EventHandler(this.tabConsole_SelectedIndexChanged);
        // 
        // tabRegDefaults
        // 
        this.tabRegDefaults.Controls.Add(this.labelStatusRegDefaults);
        this.tabRegDefaults.Controls.Add(this.buttonRegDefSave);
        this.tabRegDefaults.Controls.Add(this.dataGridViewRegDefaults);
        this.tabRegDefaults.Location = new System.Drawing.Point(4, 24);
        this.tabRegDefaults.Name = "tabRegDefaults";
        this.tabRegDefaults.Padding = new System.Windows.Forms.Padding(3);
        this.tabRegDefaults.Size = new System.Drawing.Size(936, 531);
        this.tabRegDefaults.TabIndex = 14;
        this.tabRegDefaults.Text = "Registry defaults";
        this.tabRegDefaults.UseVisualStyleBackColor = true;
        // 
        // labelStatusRegDefaults
        // 
        this.labelStatusRegDefaults.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        this.labelStatusRegDefaults.Location = new System.Drawing.Point(602, 6);
        this.labelStatusRegDefaults.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
        this.labelStatusRegDefaults.Name = "labelStatusRegDefaults";
        this.labelStatusRegDefaults.Size = new System.Drawing.Size(249, 23);
        this.labelStatusRegDefaults.TabIndex = 2;
        this.labelStatusRegDefaults.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
        // 
        // buttonRegDefSave
        // 
        this.buttonRegDefSave.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
        this.buttonRegDefSave.Location = new System.Drawing.Point(856, 6);
        this.buttonRegDefSave.Name = "buttonRegDefSave";
        this.buttonRegDefSave.Size = new System.Drawing.Size(75, 23);
        this.buttonRegDefSave.TabIndex = 1;
        this.buttonRegDefSave.Text = "Save";
        this.buttonRegDefSave.UseVisualStyleBackColor = true;
        // 
        // dataGridViewRegDefaults
        // 
        this.dataGridViewRegDefaults.AllowUserToAddRows = false;
        this.dataGridViewRegDefaults.AllowUserToDeleteRows = false;
        this.dataGridViewRegDefaults.AllowUserToOrderColumns = true;
        this.dataGridViewRegDefaults.AllowUserToResizeRows = false;
        this.dataGridViewRegDefaults.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        this.dataGridViewRegDefaults.BackgroundColor = System.Drawing.SystemColors.Window;
        this.dataGridViewRegDefaults.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
        this.dataGridViewRegDefaults.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
        this.columnRegDefEnabled,
        this.columnRegDefGroup,
        this.columnRegDefName,
        this.columnRegDefDescription,
        this.columnRegDefApplies,
        this.columnRegDefDetail});
        this.dataGridViewRegDefaults.GridColor = System.Drawing.SystemColors.ButtonHighlight;
        this.dataGridViewRegDefaults.Location = new System.Drawing.Point(3, 36);
        this.dataGridViewRegDefaults.MultiSelect = false;
        this.dataGridViewRegDefaults.Name = "dataGridViewRegDefaults";
        this.dataGridViewRegDefaults.RowHeadersVisible = false;
        this.dataGridViewRegDefaults.RowHeadersWidth = 51;
        this.dataGridViewRegDefaults.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
        this.dataGridViewRegDefaults.Size = new System.Drawing.Size(928, 492);
        this.dataGridViewRegDefaults.TabIndex = 0;
        // 
        // columnRegDefEnabled
        // 
        this.columnRegDefEnabled.FillWeight = 30F;
        this.columnRegDefEnabled.HeaderText = "";
        this.columnRegDefEnabled.MinimumWidth = 30;
        this.columnRegDefEnabled.Name = "columnRegDefEnabled";
        this.columnRegDefEnabled.Resizable = System.Windows.Forms.DataGridViewTriState.False;
        this.columnRegDefEnabled.Width = 30;
        // 
        // columnRegDefGroup
        // 
        this.columnRegDefGroup.HeaderText = "Group";
        this.columnRegDefGroup.MinimumWidth = 170;
        this.columnRegDefGroup.Name = "columnRegDefGroup";
        this.columnRegDefGroup.ReadOnly = true;
        this.columnRegDefGroup.Width = 170;
        // 
        // columnRegDefName
        // 
        this.columnRegDefName.HeaderText = "Setting";
        this.columnRegDefName.MinimumWidth = 240;
        this.columnRegDefName.Name = "columnRegDefName";
        this.columnRegDefName.ReadOnly = true;
        this.columnRegDefName.Width = 240;
        // 
        // columnRegDefDescription
        // 
        this.columnRegDefDescription.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
        this.columnRegDefDescription.HeaderText = "What it does";
        this.columnRegDefDescription.Name = "columnRegDefDescription";
        this.columnRegDefDescription.ReadOnly = true;
        // 
        // columnRegDefApplies
        // 
        this.columnRegDefApplies.HeaderText = "Applies to";
        this.columnRegDefApplies.MinimumWidth = 110;
        this.columnRegDefApplies.Name = "columnRegDefApplies";
        this.columnRegDefApplies.ReadOnly = true;
        this.columnRegDefApplies.Width = 110;
        // 
        // columnRegDefDetail
        // 
        this.columnRegDefDetail.HeaderText = "";
        this.columnRegDefDetail.MinimumWidth = 34;
        this.columnRegDefDetail.Name = "columnRegDefDetail";
        this.columnRegDefDetail.Resizable = System.Windows.Forms.DataGridViewTriState.False;
        this.columnRegDefDetail.Text = "...";
        this.columnRegDefDetail.UseColumnTextForButtonValue = true;
        this.columnRegDefDetail.Width = 34;
        // 
        // tabFiles
        // 
        this.tabFiles.Controls.Add(this.label15);
        this.tabFiles.Controls.Add(this.labelStatusFiles);
        this.tabFiles.Controls.Add(this.buttonDeleteFiles);
        this.tabFiles.Controls.Add(this.buttonAddFiles);
        this.tabFiles.Controls.Add(this.buttonRefreshFiles);
        this.tabFiles.Controls.Add(this.buttonSaveFiles);
        this.tabFiles.Controls.Add(this.dataGridViewFiles);
        this.tabFiles.Location = new System.Drawing.Point(4, 24);
        this.tabFiles.Margin = new System.Windows.Forms.Padding(2);
        this.tabFiles.Name = "tabFiles";
        this.tabFiles.Size = new System.Drawing.Size(936, 531);
        this.tabFiles.TabIndex = 13;
        this.tabFiles.Text = "Files";
        this.tabFiles.UseVisualStyleBackColor = true;
        // 
        // label15
        // 
        this.label15.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.25F);
        this.label15.Location = new System.Drawing.Point(455, 6);
        this.label15.Name = "label15";
        this.label15.Size = new System.Drawing.Size(142, 27);
        this.label15.TabIndex = 24;
        this.label15.Text = "Executed top to bottom";
        this.label15.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        // 
        // labelStatusFiles
        // 
        this.labelStatusFiles.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        this.labelStatusFiles.Enabled = false;
        this.labelStatusFiles.Location = new System.Drawing.Point(602, 6);
        this.labelStatusFiles.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
        this.labelStatusFiles.Name = "labelStatusFiles";
        this.labelStatusFiles.Size = new System.Drawing.Size(249, 23);
        this.labelStatusFiles.TabIndex = 18;
        this.labelStatusFiles.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
        // 
        // buttonDeleteFiles
        // 
        this.buttonDeleteFiles.Location = new System.Drawing.Point(84, 7);
        this.buttonDeleteFiles.Name = "buttonDeleteFiles";
        this.buttonDeleteFiles.Size = new System.Drawing.Size(75, 23);
        this.buttonDeleteFiles.TabIndex = 17;
        this.buttonDeleteFiles.Text = "Delete";
        this.buttonDeleteFiles.UseVisualStyleBackColor = true;
        this.buttonDeleteFiles.Click += new System.EventHandler(this.buttonDeleteFiles_Click);
        // 
        // buttonAddFiles
        // 
        this.buttonAddFiles.Location = new System.Drawing.Point(165, 7);
        this.buttonAddFiles.Name = "buttonAddFiles";
        this.buttonAddFiles.Size = new System.Drawing.Size(75, 23);
        this.buttonAddFiles.TabIndex = 16;
        this.buttonAddFiles.Text = "Add file...";
        this.buttonAddFiles.UseVisualStyleBackColor = true;
        this.buttonAddFiles.Click += new System.EventHandler(this.buttonAddFiles_Click);
        // 
        // buttonRefreshFiles
        // 
        this.buttonRefreshFiles.Location = new System.Drawing.Point(3, 7);
        this.buttonRefreshFiles.Name = "buttonRefreshFiles";
        this.buttonRefreshFiles.Size = new System.Drawing.Size(75, 23);
        this.buttonRefreshFiles.TabIndex = 15;
        this.buttonRefreshFiles.Text = "Refresh";
        this.buttonRefreshFiles.UseVisualStyleBackColor = true;
        this.buttonRefreshFiles.Click += new System.EventHandler(this.buttonRefreshFiles_Click);
        // 
        // buttonSaveFiles
        // 
        this.buttonSaveFiles.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
        this.buttonSaveFiles.Location = new System.Drawing.Point(856, 6);
        this.buttonSaveFiles.Name = "buttonSaveFiles";
        this.buttonSaveFiles.Size = new System.Drawing.Size(75, 23);
        this.buttonSaveFiles.TabIndex = 14;
        this.buttonSaveFiles.Text = "Save";
        this.buttonSaveFiles.UseVisualStyleBackColor = true;
        this.buttonSaveFiles.Click += new System.EventHandler(this.buttonSaveFiles_Click);
        // 
        // dataGridViewFiles
        // 
        this.dataGridViewFiles.AllowUserToAddRows = false;
        this.dataGridViewFiles.AllowUserToResizeRows = false;
        this.dataGridViewFiles.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        this.dataGridViewFiles.BackgroundColor = System.Drawing.SystemColors.Window;
        this.dataGridViewFiles.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
        this.dataGridViewFiles.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
        this.dgvCheckBox,
        this.columnRegFilesFilename});
        this.dataGridViewFiles.Location = new System.Drawing.Point(3, 37);
        this.dataGridViewFiles.Name = "dataGridViewFiles";
        this.dataGridViewFiles.RowHeadersVisible = false;
        this.dataGridViewFiles.RowHeadersWidth = 51;
        this.dataGridViewFiles.Size = new System.Drawing.Size(928, 491);
        this.dataGridViewFiles.TabIndex = 13;
        // 
        // dgvCheckBox
        // 
        this.dgvCheckBox.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
        this.dgvCheckBox.DataPropertyName = "IsChecked";
        this.dgvCheckBox.HeaderText = "";
        this.dgvCheckBox.MinimumWidth = 30;
        this.dgvCheckBox.Name = "dgvCheckBox";
        this.dgvCheckBox.Resizable = System.Windows.Forms.DataGridViewTriState.False;
        this.dgvCheckBox.Width = 30;
        // 
        // columnRegFilesFilename
        // 
        this.columnRegFilesFilename.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
        this.columnRegFilesFilename.HeaderText = "File";
        this.columnRegFilesFilename.MinimumWidth = 300;
        this.columnRegFilesFilename.Name = "columnRegFilesFilename";
        // 
        // buttonHelp
        // 
        this.buttonHelp.Dock = System.Windows.Forms.DockStyle.Fill;
        this.buttonHelp.Location = new System.Drawing.Point(0, 0);
        this.buttonHelp.Margin = new System.Windows.Forms.Padding(2);
        this.buttonHelp.Name = "buttonHelp";
        this.buttonHelp.Size = new System.Drawing.Size(27, 20);
        this.buttonHelp.TabIndex = 5;
        this.buttonHelp.Text = "?";
        this.buttonHelp.UseVisualStyleBackColor = true;
        this.buttonHelp.Click += new System.EventHandler(this.buttonHelp_Click);
        // 
        // panelHelpButton
        // 
        this.panelHelpButton.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
        this.panelHelpButton.BackColor = System.Drawing.Color.Transparent;
        this.panelHelpButton.Controls.Add(this.buttonHelp);
        this.panelHelpButton.Location = new System.Drawing.Point(906, 1);
        this.panelHelpButton.Margin = new System.Windows.Forms.Padding(2);
        this.panelHelpButton.Name = "panelHelpButton";
        this.panelHelpButton.Size = new System.Drawing.Size(27, 20);
        this.panelHelpButton.TabIndex = 10;
        // 
        // labelConfiguration
        // 
        this.labelConfiguration.AutoSize = true;
        this.labelConfiguration.Location = new System.Drawing.Point(4, 4);
        this.labelConfiguration.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
        this.labelConfiguration.Name = "labelConfiguration";
        this.labelConfiguration.Size = new System.Drawing.Size(69, 13);
        this.labelConfiguration.TabIndex = 11;
        this.labelConfiguration.Text = "Configuration";
        // 
        // comboBoxConfiguration
        // 
        this.comboBoxConfiguration.FormattingEnabled = true;
        this.comboBoxConfiguration.ItemHeight = 13;
        this.comboBoxConfiguration.Location = new System.Drawing.Point(73, 2);
        this.comboBoxConfiguration.Margin = new System.Windows.Forms.Padding(2);
        this.comboBoxConfiguration.Name = "comboBoxConfiguration";
        this.comboBoxConfiguration.Size = new System.Drawing.Size(203, 21);
        this.comboBoxConfiguration.TabIndex = 12;
        this.comboBoxConfiguration.SelectedIndexChanged += new System.EventHandler(this.comboBoxConfiguration_SelectedIndexChanged);
        this.comboBoxConfiguration.SelectionChangeCommitted += new System.EventHandler(this.comboBoxConfiguration_SelectionChangeCommitted);
        // 
        // buttonManageConfiguration
        // 
        this.buttonManageConfiguration.Location = new System.Drawing.Point(284, 2);
        this.buttonManageConfiguration.Name = "buttonManageConfiguration";
        this.buttonManageConfiguration.Size = new System.Drawing.Size(75, 21);
        this.buttonManageConfiguration.TabIndex = 13;
        this.buttonManageConfiguration.Text = "Manage";
        this.buttonManageConfiguration.UseVisualStyleBackColor = true;
        this.buttonManageConfiguration.Click += new System.EventHandler(this.buttonManageConfiguration_Click);
        // 
        // linkLabelUpdateStatus
        // 
        this.linkLabelUpdateStatus.ActiveLinkColor = System.Drawing.Color.Black;
        this.linkLabelUpdateStatus.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        this.linkLabelUpdateStatus.AutoSize = false;
        this.linkLabelUpdateStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.linkLabelUpdateStatus.LinkColor = System.Drawing.Color.Black;
        this.linkLabelUpdateStatus.Location = new System.Drawing.Point(0, 295);
        this.linkLabelUpdateStatus.Name = "linkLabelUpdateStatus";
        this.linkLabelUpdateStatus.Size = new System.Drawing.Size(936, 20);
        this.linkLabelUpdateStatus.TabIndex = 28;
        this.linkLabelUpdateStatus.TabStop = true;
        this.linkLabelUpdateStatus.Text = "";
        this.linkLabelUpdateStatus.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
        // 
        // buttonCheckUpdates
        // 
        this.buttonCheckUpdates.Anchor = System.Windows.Forms.AnchorStyles.Top;
        this.buttonCheckUpdates.Location = new System.Drawing.Point(314, 321);
        this.buttonCheckUpdates.Name = "buttonCheckUpdates";
        this.buttonCheckUpdates.Size = new System.Drawing.Size(116, 23);
        this.buttonCheckUpdates.TabIndex = 29;
        this.buttonCheckUpdates.Text = "Check for updates";
        this.buttonCheckUpdates.UseVisualStyleBackColor = true;
        // 
        // checkBoxUpdateAutomatically
        // 
        this.checkBoxUpdateAutomatically.Anchor = System.Windows.Forms.AnchorStyles.Top;
        this.checkBoxUpdateAutomatically.AutoSize = true;
        this.checkBoxUpdateAutomatically.Location = new System.Drawing.Point(445, 324);
        this.checkBoxUpdateAutomatically.Name = "checkBoxUpdateAutomatically";
        this.checkBoxUpdateAutomatically.Size = new System.Drawing.Size(177, 17);
        this.checkBoxUpdateAutomatically.TabIndex = 30;
        this.checkBoxUpdateAutomatically.Text = "Check for updates automatically";
        this.checkBoxUpdateAutomatically.UseVisualStyleBackColor = true;
        // 
        // FormConsole
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.BackColor = System.Drawing.Color.White;
        this.ClientSize = new System.Drawing.Size(944, 586);
        this.Controls.Add(this.buttonManageConfiguration);
        this.Controls.Add(this.comboBoxConfiguration);
        this.Controls.Add(this.labelConfiguration);
        this.Controls.Add(this.panelHelpButton);
        this.Controls.Add(this.tabConsole);
        this.KeyPreview = true;
        this.MinimumSize = new System.Drawing.Size(960, 623);
        this.Name = "FormConsole";
        this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
        this.HelpButtonClicked += new System.ComponentModel.CancelEventHandler(this.FormConsole_HelpButtonClicked);
        this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FormConsoleClose);
        this.SizeChanged += new System.EventHandler(this.Form_Resize);
        this.tabAbout.ResumeLayout(false);
        this.tabAbout.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)(this.pictureBoxLogo)).EndInit();
        this.tabSettings.ResumeLayout(false);
        this.groupBoxConfigurations.ResumeLayout(false);
        this.groupBoxConfigurations.PerformLayout();
        this.groupBox7.ResumeLayout(false);
        this.groupBox7.PerformLayout();
        this.groupBox6.ResumeLayout(false);
        this.groupBox6.PerformLayout();
        this.groupBox2.ResumeLayout(false);
        this.groupBox2.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)(this.numericUpDownLogs)).EndInit();
        this.groupBox5.ResumeLayout(false);
        this.groupBox5.PerformLayout();
        this.groupBox4.ResumeLayout(false);
        this.groupBox4.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)(this.numericUpDownPwdRem)).EndInit();
        this.groupBox3.ResumeLayout(false);
        this.groupBox3.PerformLayout();
        this.groupBoxPrint.ResumeLayout(false);
        this.groupBoxPrint.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)(this.numericUpDownPrintDelay)).EndInit();
        this.tabFiletype.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)(this.dataGridViewFiletype)).EndInit();
        this.tabScripts.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)(this.dataGridViewScript)).EndInit();
        this.tabReg.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)(this.dataGridViewReg)).EndInit();
        this.tabDrvSubst.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)(this.dataGridViewDrvSubst)).EndInit();
        this.tabDrvSet.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)(this.dataGridViewDrvSet)).EndInit();
        this.tabDrvMap.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)(this.dataGridViewMapping)).EndInit();
        this.tabODBC.ResumeLayout(false);
        this.tabODBC.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)(this.dataGridViewODBC)).EndInit();
        this.tabPrinters.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)(this.dataGridViewPrinters)).EndInit();
        this.tabMenu.ResumeLayout(false);
        this.tabMenu.PerformLayout();
        this.tabConsole.ResumeLayout(false);
        this.tabRegDefaults.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)(this.dataGridViewRegDefaults)).EndInit();
        this.tabFiles.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)(this.dataGridViewFiles)).EndInit();
        this.panelHelpButton.ResumeLayout(false);
        this.ResumeLayout(false);
        this.PerformLayout();
    }
}
