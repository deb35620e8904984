namespace ModbusEditor
{
    partial class Form1
    {
        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPageOnLineEdit = new System.Windows.Forms.TabPage();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.lblPleaseWait = new System.Windows.Forms.Label();
            this.lblCurrentValue = new System.Windows.Forms.Label();
            this.lblRowCount = new System.Windows.Forms.Label();
            this.panel27 = new System.Windows.Forms.Panel();
            this.treeViewOnLineEdit = new System.Windows.Forms.TreeView();
            this.panel28 = new System.Windows.Forms.Panel();
            this.dataGridOnLineEdit = new System.Windows.Forms.DataGridView();
            this.CipClass = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.CipInstance = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.CipAttribute = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.CipImplicit = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Register = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Token = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Header = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Format = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Bus = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Segment = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Zone = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Class = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Instance = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Member = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.RefreshCount = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Description = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ClassName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.DeviceName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.DataType = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.RegisterCount = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Key = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.KeyValue = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Access = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Representation = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Value = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.CipSorter = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.contextMenuOnLineEdit = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripOnlineDeleteSelected = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripOnlineEditSelectAllRows = new System.Windows.Forms.ToolStripMenuItem();
            this.renumberSelectedRowsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.addSeparatorAboveCurrentRow = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteSeparatorAboveCurrentRow = new System.Windows.Forms.ToolStripMenuItem();
            this.panel31 = new System.Windows.Forms.Panel();
            this.lblFileFormat = new System.Windows.Forms.Label();
            this.cbCsvFormatSelect = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.cbLocationSelector = new System.Windows.Forms.ComboBox();
            this.lblExportToCSV = new System.Windows.Forms.Label();
            this.tbCSVFileName = new System.Windows.Forms.TextBox();
            this.cbUseDeviceAddresses = new System.Windows.Forms.CheckBox();
            this.cbDisplayUnitsC = new System.Windows.Forms.CheckBox();
            this.cbResetDrivePath = new System.Windows.Forms.CheckBox();
            this.btnExportToFile = new System.Windows.Forms.Button();
            this.btnLoadFromFile = new System.Windows.Forms.Button();
            this.BtnSortOnLineEdit = new System.Windows.Forms.Button();
            this.btnClearGrid = new System.Windows.Forms.Button();
            this.btnMoveRowUp = new System.Windows.Forms.Button();
            this.btnMoveRowDown = new System.Windows.Forms.Button();
            this.btnGenReport = new System.Windows.Forms.Button();
            this.lblReportStatus = new System.Windows.Forms.Label();
            this.btnClearStuckMessage = new System.Windows.Forms.Button();
            this.tbTimeDiscovered = new System.Windows.Forms.TextBox();
            this.panel32 = new System.Windows.Forms.Panel();
            this.lblNorTitle = new System.Windows.Forms.Label();
            this.btnDriveStatus = new System.Windows.Forms.Button();
            this.flpMountButtons = new System.Windows.Forms.FlowLayoutPanel();
            this.lblExportResults = new System.Windows.Forms.Label();
            this.tabPageSettings = new System.Windows.Forms.TabPage();
            this.dataGridViewSetup = new System.Windows.Forms.DataGridView();
            this.ColSetupItem = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColSetupValue = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.buttonSaveSettings = new System.Windows.Forms.Button();
            this.tabDevices = new System.Windows.Forms.TabPage();
            this.tableLayoutPanel7 = new System.Windows.Forms.TableLayoutPanel();
            this.panel8 = new System.Windows.Forms.Panel();
            this.label5 = new System.Windows.Forms.Label();
            this.panel11 = new System.Windows.Forms.Panel();
            this.buttonRescan = new System.Windows.Forms.Button();
            this.buttonFullDefaults = new System.Windows.Forms.Button();
            this.panel23 = new System.Windows.Forms.Panel();
            this.label6 = new System.Windows.Forms.Label();
            this.buttonRefreshFiles = new System.Windows.Forms.Button();
            this.treeViewDevices = new System.Windows.Forms.TreeView();
            this.tabControlParameterSets = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.dataGridViewUploadedSet = new System.Windows.Forms.DataGridView();
            this.colParameter = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colValue = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colCoeObject = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colSubIndex = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colInstance = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.treeViewFiles = new System.Windows.Forms.TreeView();
            this.tableLayoutPanel9 = new System.Windows.Forms.TableLayoutPanel();
            this.listBoxConsole = new System.Windows.Forms.ListBox();
            this.panel13 = new System.Windows.Forms.Panel();
            this.buttonClearActivityConsole = new System.Windows.Forms.Button();
            this.tabPagePortMonitor = new System.Windows.Forms.TabPage();
            this.tableLayoutPanel8 = new System.Windows.Forms.TableLayoutPanel();
            this.panel19 = new System.Windows.Forms.Panel();
            this.label3 = new System.Windows.Forms.Label();
            this.panel20 = new System.Windows.Forms.Panel();
            this.label8 = new System.Windows.Forms.Label();
            this.panel21 = new System.Windows.Forms.Panel();
            this.label7 = new System.Windows.Forms.Label();
            this.listBoxMonitor = new System.Windows.Forms.ListBox();
            this.listBoxLinkLayer = new System.Windows.Forms.ListBox();
            this.listBoxQueue = new System.Windows.Forms.ListBox();
            this.tabPageDebug = new System.Windows.Forms.TabPage();
            this.dataGridViewDebugItems = new System.Windows.Forms.DataGridView();
            this.ColumnDebugItem = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnDebugValue = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.panel22 = new System.Windows.Forms.Panel();
            this.label4 = new System.Windows.Forms.Label();
            this.panel18 = new System.Windows.Forms.Panel();
            this.labelSelectedDevice = new System.Windows.Forms.Label();
            this.listBoxDevices = new System.Windows.Forms.ListBox();
            this.textBoxModelNumber = new System.Windows.Forms.TextBox();
            this.buttonInvokeTest = new System.Windows.Forms.Button();
            this.treeViewTest = new System.Windows.Forms.TreeView();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.version020ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripProgressBar1 = new System.Windows.Forms.ToolStripProgressBar();
            this.contextMeuStripWriteGrid = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.writeValuesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuStripLoader = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
            this.newDirectoryToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuStripNetwork = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.rescanToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuNetworkDevice = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.uploadToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.downloadFromFileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.downloadTabToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.uploadToFileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.nonVolatileSaveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.resetDeviceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.viewParametersToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuLoop = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.startAutoTuneToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.stopAutotuneToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.clearLimitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.clearLoopErrorToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.viewParametersToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuStripSetParameter = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItemWriteSetParameter = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuStripPopEntry = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.referenceSensorToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.internalResistanceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.imageListRMs = new System.Windows.Forms.ImageList(this.components);
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.fileSystemWatcher1 = new System.IO.FileSystemWatcher();
            this.ttCbCsv = new System.Windows.Forms.ToolTip(this.components);
            this.ttParams = new System.Windows.Forms.ToolTip(this.components);
            this.ttDeviceZone = new System.Windows.Forms.ToolTip(this.components);
            this.ttAcquireReportBtn = new System.Windows.Forms.ToolTip(this.components);
            this.tmrDriveMonitor = new System.Windows.Forms.Timer(this.components);
            this.tmrRMAReset = new System.Windows.Forms.Timer(this.components);
            this.tmrModbusAddressFinder = new System.Windows.Forms.Timer(this.components);
            this.doubleClickTimer = new System.Windows.Forms.Timer(this.components);
            this.tmrBlinker = new System.Windows.Forms.Timer(this.components);
            this.timerDebugWatch = new System.Windows.Forms.Timer(this.components);
            this.RefreshRegisters = new System.Windows.Forms.Timer(this.components);
            this.tabControl1.SuspendLayout();
            this.tabPageOnLineEdit.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.panel27.SuspendLayout();
            this.panel28.SuspendLayout();
            this.contextMenuOnLineEdit.SuspendLayout();
            this.panel31.SuspendLayout();
            this.panel32.SuspendLayout();
            this.tabPageSettings.SuspendLayout();
            this.tabDevices.SuspendLayout();
            this.tableLayoutPanel7.SuspendLayout();
            this.panel8.SuspendLayout();
            this.panel11.SuspendLayout();
            this.panel23.SuspendLayout();
            this.tabControlParameterSets.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.tableLayoutPanel9.SuspendLayout();
            this.panel13.SuspendLayout();
            this.tabPagePortMonitor.SuspendLayout();
            this.tableLayoutPanel8.SuspendLayout();
            this.panel19.SuspendLayout();
            this.panel20.SuspendLayout();
            this.panel21.SuspendLayout();
            this.tabPageDebug.SuspendLayout();
            this.panel22.SuspendLayout();
            this.panel18.SuspendLayout();
            this.menuStrip1.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.contextMeuStripWriteGrid.SuspendLayout();
            this.contextMenuStripLoader.SuspendLayout();
            this.contextMenuStripNetwork.SuspendLayout();
            this.contextMenuNetworkDevice.SuspendLayout();
            this.contextMenuLoop.SuspendLayout();
            this.contextMenuStripSetParameter.SuspendLayout();
            this.contextMenuStripPopEntry.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridOnLineEdit)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewSetup)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewUploadedSet)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewDebugItems)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.fileSystemWatcher1)).BeginInit();
            this.SuspendLayout();
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPageOnLineEdit);
            this.tabControl1.Controls.Add(this.tabPageSettings);
            this.tabControl1.Controls.Add(this.tabDevices);
            this.tabControl1.Controls.Add(this.tabPagePortMonitor);
            this.tabControl1.Controls.Add(this.tabPageDebug);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Location = new System.Drawing.Point(0, 24);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.Size = new System.Drawing.Size(1200, 754);
            this.tabControl1.TabIndex = 0;
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.SelectedIndexChanged += new System.EventHandler(this.tabControl1_SelectedIndexChanged);
            // 
            // tabPageOnLineEdit
            // 
            this.tabPageOnLineEdit.Controls.Add(this.tableLayoutPanel1);
            this.tabPageOnLineEdit.Location = new System.Drawing.Point(4, 22);
            this.tabPageOnLineEdit.Name = "tabPageOnLineEdit";
            this.tabPageOnLineEdit.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageOnLineEdit.Size = new System.Drawing.Size(1192, 728);
            this.tabPageOnLineEdit.TabIndex = 0;
            this.tabPageOnLineEdit.Text = "On-line Edit";
            this.tabPageOnLineEdit.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 3;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 27F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 41F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 32F));
            this.tableLayoutPanel1.RowCount = 4;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 26F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 150F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel1.Controls.Add(this.lblPleaseWait, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.lblCurrentValue, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.lblRowCount, 2, 0);
            this.tableLayoutPanel1.Controls.Add(this.panel27, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.panel28, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.panel31, 2, 1);
            this.tableLayoutPanel1.Controls.Add(this.panel32, 2, 2);
            this.tableLayoutPanel1.Controls.Add(this.lblExportResults, 0, 3);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(3, 3);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.Size = new System.Drawing.Size(1186, 722);
            this.tableLayoutPanel1.TabIndex = 0;
            this.tableLayoutPanel1.SetRowSpan(this.panel27, 2);
            this.tableLayoutPanel1.SetRowSpan(this.panel28, 2);
            this.tableLayoutPanel1.SetColumnSpan(this.lblExportResults, 3);
            // 
            // lblPleaseWait
            // 
            this.lblPleaseWait.BackColor = System.Drawing.Color.Yellow;
            this.lblPleaseWait.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblPleaseWait.Location = new System.Drawing.Point(3, 0);
            this.lblPleaseWait.Name = "lblPleaseWait";
            this.lblPleaseWait.Size = new System.Drawing.Size(314, 26);
            this.lblPleaseWait.TabIndex = 0;
            this.lblPleaseWait.Text = "Please wait while loading...";
            this.lblPleaseWait.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblCurrentValue
            // 
            this.lblCurrentValue.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblCurrentValue.Location = new System.Drawing.Point(323, 0);
            this.lblCurrentValue.Name = "lblCurrentValue";
            this.lblCurrentValue.Size = new System.Drawing.Size(480, 26);
            this.lblCurrentValue.TabIndex = 1;
            this.lblCurrentValue.Text = "";
            this.lblCurrentValue.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblRowCount
            // 
            this.lblRowCount.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblRowCount.Location = new System.Drawing.Point(809, 0);
            this.lblRowCount.Name = "lblRowCount";
            this.lblRowCount.Size = new System.Drawing.Size(374, 26);
            this.lblRowCount.TabIndex = 2;
            this.lblRowCount.Text = "Row Count: 0";
            this.lblRowCount.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // panel27
            // 
            this.panel27.Controls.Add(this.treeViewOnLineEdit);
            this.panel27.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel27.Location = new System.Drawing.Point(3, 29);
            this.panel27.Name = "panel27";
            this.panel27.Size = new System.Drawing.Size(314, 660);
            this.panel27.TabIndex = 3;
            // 
            // treeViewOnLineEdit
            // 
            this.treeViewOnLineEdit.AllowDrop = true;
            this.treeViewOnLineEdit.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeViewOnLineEdit.HideSelection = false;
            this.treeViewOnLineEdit.Location = new System.Drawing.Point(0, 0);
            this.treeViewOnLineEdit.Name = "treeViewOnLineEdit";
            this.treeViewOnLineEdit.ShowNodeToolTips = true;
            this.treeViewOnLineEdit.Size = new System.Drawing.Size(314, 660);
            this.treeViewOnLineEdit.TabIndex = 0;
            this.treeViewOnLineEdit.NodeMouseHover += new System.Windows.Forms.TreeNodeMouseHoverEventHandler(this.treeViewOnLineEdit_NodeMouseHover);
            this.treeViewOnLineEdit.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.treeViewOnLineEdit_NodeMouseClick);
            this.treeViewOnLineEdit.DragDrop += new System.Windows.Forms.DragEventHandler(this.treeViewOnLineEdit_DragDrop);
            this.treeViewOnLineEdit.DragEnter += new System.Windows.Forms.DragEventHandler(this.treeViewOnLineEdit_DragEnter);
            this.treeViewOnLineEdit.DragOver += new System.Windows.Forms.DragEventHandler(this.treeViewOnLineEdit_DragOver);
            this.treeViewOnLineEdit.DoubleClick += new System.EventHandler(this.treeViewOnLineEdit_DoubleClick_1);
            this.treeViewOnLineEdit.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.treeViewOnLineEdit_KeyPress);
            this.treeViewOnLineEdit.MouseDown += new System.Windows.Forms.MouseEventHandler(this.treeViewOnLineEdit_MouseDown);
            // 
            // panel28
            // 
            this.panel28.Controls.Add(this.dataGridOnLineEdit);
            this.panel28.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel28.Location = new System.Drawing.Point(323, 29);
            this.panel28.Name = "panel28";
            this.panel28.Size = new System.Drawing.Size(480, 660);
            this.panel28.TabIndex = 4;
            // 
            // dataGridOnLineEdit
            // 
            this.dataGridOnLineEdit.AllowDrop = true;
            this.dataGridOnLineEdit.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridOnLineEdit.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.CipClass,
            this.CipInstance,
            this.CipAttribute,
            this.CipImplicit,
            this.Register,
            this.Token,
            this.Header,
            this.Format,
            this.Bus,
            this.Segment,
            this.Zone,
            this.Class,
            this.Instance,
            this.Member,
            this.RefreshCount,
            this.Description,
            this.ClassName,
            this.DeviceName,
            this.DataType,
            this.RegisterCount,
            this.Key,
            this.KeyValue,
            this.Access,
            this.Representation,
            this.Value,
            this.CipSorter});
            this.dataGridOnLineEdit.ContextMenuStrip = this.contextMenuOnLineEdit;
            this.dataGridOnLineEdit.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGridOnLineEdit.Location = new System.Drawing.Point(0, 0);
            this.dataGridOnLineEdit.Name = "dataGridOnLineEdit";
            this.dataGridOnLineEdit.RowHeadersWidth = 90;
            this.dataGridOnLineEdit.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.RowHeaderSelect;
            this.dataGridOnLineEdit.Size = new System.Drawing.Size(480, 660);
            this.dataGridOnLineEdit.TabIndex = 0;
            this.dataGridOnLineEdit.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridOnLineEdit_CellContentClick);
            this.dataGridOnLineEdit.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridOnLineEdit_CellEndEdit);
            this.dataGridOnLineEdit.RowsAdded += new System.Windows.Forms.DataGridViewRowsAddedEventHandler(this.dataGridOnLineEdit_RowsAdded);
            this.dataGridOnLineEdit.RowsRemoved += new System.Windows.Forms.DataGridViewRowsRemovedEventHandler(this.dataGridOnLineEdit_RowsRemoved);
            this.dataGridOnLineEdit.SortCompare += new System.Windows.Forms.DataGridViewSortCompareEventHandler(this.dataGridOnLineEdit_SortCompare);
            this.dataGridOnLineEdit.DragDrop += new System.Windows.Forms.DragEventHandler(this.dataGridOnlineEdit_DragDrop);
            this.dataGridOnLineEdit.DragOver += new System.Windows.Forms.DragEventHandler(this.dataGridOnlineEdit_DragOver);
            this.dataGridOnLineEdit.MouseDown += new System.Windows.Forms.MouseEventHandler(this.dataGridOnLineEdit_MouseDown);
            this.dataGridOnLineEdit.MouseMove += new System.Windows.Forms.MouseEventHandler(this.dataGridOnLineEdit_MouseMove);
            // 
            // CipClass
            // 
            this.CipClass.HeaderText = "CIP Class";
            this.CipClass.Name = "CipClass";
            this.CipClass.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // CipInstance
            // 
            this.CipInstance.HeaderText = "CIP Instance";
            this.CipInstance.Name = "CipInstance";
            this.CipInstance.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // CipAttribute
            // 
            this.CipAttribute.HeaderText = "CIP Attribute";
            this.CipAttribute.Name = "CipAttribute";
            this.CipAttribute.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // CipImplicit
            // 
            this.CipImplicit.HeaderText = "CIP Implicit";
            this.CipImplicit.Name = "CipImplicit";
            this.CipImplicit.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // Register
            // 
            this.Register.HeaderText = "Register";
            this.Register.Name = "Register";
            this.Register.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // Token
            // 
            this.Token.HeaderText = "Token";
            this.Token.Name = "Token";
            this.Token.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // Header
            // 
            this.Header.HeaderText = "Header";
            this.Header.Name = "Header";
            this.Header.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // Format
            // 
            this.Format.HeaderText = "Format";
            this.Format.Name = "Format";
            this.Format.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // Bus
            // 
            this.Bus.HeaderText = "Bus";
            this.Bus.Name = "Bus";
            this.Bus.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // Segment
            // 
            this.Segment.HeaderText = "Segment";
            this.Segment.Name = "Segment";
            this.Segment.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // Zone
            // 
            this.Zone.HeaderText = "Zone";
            this.Zone.Name = "Zone";
            this.Zone.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // Class
            // 
            this.Class.HeaderText = "Class";
            this.Class.Name = "Class";
            this.Class.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // Instance
            // 
            this.Instance.HeaderText = "Instance";
            this.Instance.Name = "Instance";
            this.Instance.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // Member
            // 
            this.Member.HeaderText = "Member";
            this.Member.Name = "Member";
            this.Member.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // RefreshCount
            // 
            this.RefreshCount.HeaderText = "Refresh Count";
            this.RefreshCount.Name = "RefreshCount";
            this.RefreshCount.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // Description
            // 
            this.Description.HeaderText = "Description";
            this.Description.Name = "Description";
            this.Description.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // ClassName
            // 
            this.ClassName.HeaderText = "Class Name";
            this.ClassName.Name = "ClassName";
            this.ClassName.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // DeviceName
            // 
            this.DeviceName.HeaderText = "Device Name";
            this.DeviceName.Name = "DeviceName";
            this.DeviceName.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // DataType
            // 
            this.DataType.HeaderText = "Data Type";
            this.DataType.Name = "DataType";
            this.DataType.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // RegisterCount
            // 
            this.RegisterCount.HeaderText = "Register Count";
            this.RegisterCount.Name = "RegisterCount";
            this.RegisterCount.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // Key
            // 
            this.Key.HeaderText = "Key";
            this.Key.Name = "Key";
            this.Key.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // KeyValue
            // 
            this.KeyValue.HeaderText = "Key Value";
            this.KeyValue.Name = "KeyValue";
            this.KeyValue.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // Access
            // 
            this.Access.HeaderText = "Access";
            this.Access.Name = "Access";
            this.Access.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // Representation
            // 
            this.Representation.HeaderText = "Representation";
            this.Representation.Name = "Representation";
            this.Representation.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // Value
            // 
            this.Value.HeaderText = "Value";
            this.Value.Name = "Value";
            this.Value.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // CipSorter
            // 
            this.CipSorter.HeaderText = "CIP Sorter";
            this.CipSorter.Name = "CipSorter";
            this.CipSorter.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.CipSorter.Visible = false;
            // 
            // contextMenuOnLineEdit
            // 
            this.contextMenuOnLineEdit.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripOnlineDeleteSelected,
            this.toolStripOnlineEditSelectAllRows,
            this.renumberSelectedRowsToolStripMenuItem,
            this.addSeparatorAboveCurrentRow,
            this.deleteSeparatorAboveCurrentRow});
            this.contextMenuOnLineEdit.Name = "contextMenuOnLineEdit";
            this.contextMenuOnLineEdit.Size = new System.Drawing.Size(241, 114);
            // 
            // toolStripOnlineDeleteSelected
            // 
            this.toolStripOnlineDeleteSelected.Name = "toolStripOnlineDeleteSelected";
            this.toolStripOnlineDeleteSelected.Size = new System.Drawing.Size(240, 22);
            this.toolStripOnlineDeleteSelected.Text = "Delete Selected Rows";
            this.toolStripOnlineDeleteSelected.Click += new System.EventHandler(this.toolStripOnlineDeleteSelected_Click);
            // 
            // toolStripOnlineEditSelectAllRows
            // 
            this.toolStripOnlineEditSelectAllRows.Name = "toolStripOnlineEditSelectAllRows";
            this.toolStripOnlineEditSelectAllRows.Size = new System.Drawing.Size(240, 22);
            this.toolStripOnlineEditSelectAllRows.Text = "Select All Rows";
            this.toolStripOnlineEditSelectAllRows.Click += new System.EventHandler(this.toolStripOnlineEditSelectAllRows_Click);
            // 
            // renumberSelectedRowsToolStripMenuItem
            // 
            this.renumberSelectedRowsToolStripMenuItem.Name = "renumberSelectedRowsToolStripMenuItem";
            this.renumberSelectedRowsToolStripMenuItem.Size = new System.Drawing.Size(240, 22);
            this.renumberSelectedRowsToolStripMenuItem.Text = "Renumber Selected Rows";
            this.renumberSelectedRowsToolStripMenuItem.Click += new System.EventHandler(this.renumberSelectedRowsToolStripMenuItem_Click);
            // 
            // addSeparatorAboveCurrentRow
            // 
            this.addSeparatorAboveCurrentRow.Name = "addSeparatorAboveCurrentRow";
            this.addSeparatorAboveCurrentRow.Size = new System.Drawing.Size(240, 22);
            this.addSeparatorAboveCurrentRow.Text = "Add Separator Above Current Row";
            this.addSeparatorAboveCurrentRow.Click += new System.EventHandler(this.addSeparatorAboveCurrentRow_Click);
            // 
            // deleteSeparatorAboveCurrentRow
            // 
            this.deleteSeparatorAboveCurrentRow.Name = "deleteSeparatorAboveCurrentRow";
            this.deleteSeparatorAboveCurrentRow.Size = new System.Drawing.Size(240, 22);
            this.deleteSeparatorAboveCurrentRow.Text = "Delete Separator Above Current Row";
            this.deleteSeparatorAboveCurrentRow.Click += new System.EventHandler(this.toolStripMenuItem3_Click);
            // 
            // panel31
            // 
            this.panel31.AutoScroll = true;
            this.panel31.Controls.Add(this.lblFileFormat);
            this.panel31.Controls.Add(this.cbCsvFormatSelect);
            this.panel31.Controls.Add(this.label1);
            this.panel31.Controls.Add(this.cbLocationSelector);
            this.panel31.Controls.Add(this.lblExportToCSV);
            this.panel31.Controls.Add(this.tbCSVFileName);
            this.panel31.Controls.Add(this.cbUseDeviceAddresses);
            this.panel31.Controls.Add(this.cbDisplayUnitsC);
            this.panel31.Controls.Add(this.cbResetDrivePath);
            this.panel31.Controls.Add(this.btnExportToFile);
            this.panel31.Controls.Add(this.btnLoadFromFile);
            this.panel31.Controls.Add(this.BtnSortOnLineEdit);
            this.panel31.Controls.Add(this.btnClearGrid);
            this.panel31.Controls.Add(this.btnMoveRowUp);
            this.panel31.Controls.Add(this.btnMoveRowDown);
            this.panel31.Controls.Add(this.btnGenReport);
            this.panel31.Controls.Add(this.lblReportStatus);
            this.panel31.Controls.Add(this.btnClearStuckMessage);
            this.panel31.Controls.Add(this.tbTimeDiscovered);
            this.panel31.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel31.Location = new System.Drawing.Point(809, 29);
            this.panel31.Name = "panel31";
            this.panel31.Size = new System.Drawing.Size(374, 510);
            this.panel31.TabIndex = 5;
            // 
            // lblFileFormat
            // 
            this.lblFileFormat.AutoSize = true;
            this.lblFileFormat.Location = new System.Drawing.Point(5, 9);
            this.lblFileFormat.Name = "lblFileFormat";
            this.lblFileFormat.Size = new System.Drawing.Size(61, 13);
            this.lblFileFormat.TabIndex = 0;
            this.lblFileFormat.Text = "File Format:";
            // 
            // cbCsvFormatSelect
            // 
            this.cbCsvFormatSelect.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cbCsvFormatSelect.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbCsvFormatSelect.FormattingEnabled = true;
            this.cbCsvFormatSelect.Items.AddRange(new object[] {
            "Modbus TCP",
            "Modbus RTU 6",
            "Modbus RTU 7",
            "DeviceNet",
            "Ethernet IP",
            "Data Log",
            "Https",
            "Sys Config",
            "Setup"});
            this.cbCsvFormatSelect.Location = new System.Drawing.Point(100, 5);
            this.cbCsvFormatSelect.Name = "cbCsvFormatSelect";
            this.cbCsvFormatSelect.Size = new System.Drawing.Size(265, 21);
            this.cbCsvFormatSelect.TabIndex = 1;
            this.ttCbCsv.SetToolTip(this.cbCsvFormatSelect, "Select the format of the parameter list file.");
            this.cbCsvFormatSelect.SelectedIndexChanged += new System.EventHandler(this.cbCsvFormatSelect_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(5, 37);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(51, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "Location:";
            // 
            // cbLocationSelector
            // 
            this.cbLocationSelector.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cbLocationSelector.FormattingEnabled = true;
            this.cbLocationSelector.Location = new System.Drawing.Point(100, 33);
            this.cbLocationSelector.Name = "cbLocationSelector";
            this.cbLocationSelector.Size = new System.Drawing.Size(265, 21);
            this.cbLocationSelector.TabIndex = 3;
            this.cbLocationSelector.SelectedIndexChanged += new System.EventHandler(this.cbLocationSelector_SelectedIndexChanged);
            // 
            // lblExportToCSV
            // 
            this.lblExportToCSV.AutoSize = true;
            this.lblExportToCSV.Location = new System.Drawing.Point(5, 65);
            this.lblExportToCSV.Name = "lblExportToCSV";
            this.lblExportToCSV.Size = new System.Drawing.Size(57, 13);
            this.lblExportToCSV.TabIndex = 4;
            this.lblExportToCSV.Text = "File Name:";
            // 
            // tbCSVFileName
            // 
            this.tbCSVFileName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbCSVFileName.Location = new System.Drawing.Point(100, 61);
            this.tbCSVFileName.Name = "tbCSVFileName";
            this.tbCSVFileName.Size = new System.Drawing.Size(265, 20);
            this.tbCSVFileName.TabIndex = 5;
            this.tbCSVFileName.TextChanged += new System.EventHandler(this.tbCSVFileName_TextChanged);
            // 
            // cbUseDeviceAddresses
            // 
            this.cbUseDeviceAddresses.AutoSize = true;
            this.cbUseDeviceAddresses.Location = new System.Drawing.Point(8, 89);
            this.cbUseDeviceAddresses.Name = "cbUseDeviceAddresses";
            this.cbUseDeviceAddresses.Size = new System.Drawing.Size(170, 17);
            this.cbUseDeviceAddresses.TabIndex = 6;
            this.cbUseDeviceAddresses.Text = "Use Device Modbus Addresses";
            this.cbUseDeviceAddresses.UseVisualStyleBackColor = true;
            this.cbUseDeviceAddresses.CheckedChanged += new System.EventHandler(this.cbUseDeviceAddresses_CheckedChanged);
            // 
            // cbDisplayUnitsC
            // 
            this.cbDisplayUnitsC.AutoSize = true;
            this.cbDisplayUnitsC.Location = new System.Drawing.Point(8, 112);
            this.cbDisplayUnitsC.Name = "cbDisplayUnitsC";
            this.cbDisplayUnitsC.Size = new System.Drawing.Size(120, 17);
            this.cbDisplayUnitsC.TabIndex = 7;
            this.cbDisplayUnitsC.Text = "Display Units in °C";
            this.cbDisplayUnitsC.UseVisualStyleBackColor = true;
            // 
            // cbResetDrivePath
            // 
            this.cbResetDrivePath.AutoSize = true;
            this.cbResetDrivePath.Location = new System.Drawing.Point(200, 112);
            this.cbResetDrivePath.Name = "cbResetDrivePath";
            this.cbResetDrivePath.Size = new System.Drawing.Size(110, 17);
            this.cbResetDrivePath.TabIndex = 8;
            this.cbResetDrivePath.Text = "Reset Drive Path";
            this.cbResetDrivePath.UseVisualStyleBackColor = true;
            this.cbResetDrivePath.Visible = false;
            // 
            // btnExportToFile
            // 
            this.btnExportToFile.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.btnExportToFile.Location = new System.Drawing.Point(5, 138);
            this.btnExportToFile.Name = "btnExportToFile";
            this.btnExportToFile.Size = new System.Drawing.Size(360, 28);
            this.btnExportToFile.TabIndex = 9;
            this.btnExportToFile.Text = "Sort and Save To PC";
            this.btnExportToFile.UseVisualStyleBackColor = true;
            this.btnExportToFile.Click += new System.EventHandler(this.btnExportToFile_Click);
            // 
            // btnLoadFromFile
            // 
            this.btnLoadFromFile.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.btnLoadFromFile.Location = new System.Drawing.Point(5, 170);
            this.btnLoadFromFile.Name = "btnLoadFromFile";
            this.btnLoadFromFile.Size = new System.Drawing.Size(360, 28);
            this.btnLoadFromFile.TabIndex = 10;
            this.btnLoadFromFile.Text = "Load From PC";
            this.btnLoadFromFile.UseVisualStyleBackColor = true;
            this.btnLoadFromFile.Click += new System.EventHandler(this.btnLoadFromFile_Click);
            // 
            // BtnSortOnLineEdit
            // 
            this.BtnSortOnLineEdit.Location = new System.Drawing.Point(5, 206);
            this.BtnSortOnLineEdit.Name = "BtnSortOnLineEdit";
            this.BtnSortOnLineEdit.Size = new System.Drawing.Size(175, 26);
            this.BtnSortOnLineEdit.TabIndex = 11;
            this.BtnSortOnLineEdit.Text = "Sort";
            this.BtnSortOnLineEdit.UseVisualStyleBackColor = true;
            this.BtnSortOnLineEdit.Click += new System.EventHandler(this.BtnSortOnLineEdit_Click);
            // 
            // btnClearGrid
            // 
            this.btnClearGrid.Location = new System.Drawing.Point(190, 206);
            this.btnClearGrid.Name = "btnClearGrid";
            this.btnClearGrid.Size = new System.Drawing.Size(175, 26);
            this.btnClearGrid.TabIndex = 12;
            this.btnClearGrid.Text = "Clear Grid";
            this.btnClearGrid.UseVisualStyleBackColor = true;
            this.btnClearGrid.Click += new System.EventHandler(this.btnClearGrid_Click);
            // 
            // btnMoveRowUp
            // 
            this.btnMoveRowUp.Location = new System.Drawing.Point(5, 236);
            this.btnMoveRowUp.Name = "btnMoveRowUp";
            this.btnMoveRowUp.Size = new System.Drawing.Size(175, 26);
            this.btnMoveRowUp.TabIndex = 13;
            this.btnMoveRowUp.Text = "Move Row Up";
            this.btnMoveRowUp.UseVisualStyleBackColor = true;
            this.btnMoveRowUp.Click += new System.EventHandler(this.btnMoveRowUp_Click);
            // 
            // btnMoveRowDown
            // 
            this.btnMoveRowDown.Location = new System.Drawing.Point(190, 236);
            this.btnMoveRowDown.Name = "btnMoveRowDown";
            this.btnMoveRowDown.Size = new System.Drawing.Size(175, 26);
            this.btnMoveRowDown.TabIndex = 14;
            this.btnMoveRowDown.Text = "Move Row Down";
            this.btnMoveRowDown.UseVisualStyleBackColor = true;
            this.btnMoveRowDown.Click += new System.EventHandler(this.btnMoveRowDown_Click);
            // 
            // btnGenReport
            // 
            this.btnGenReport.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.btnGenReport.Location = new System.Drawing.Point(5, 270);
            this.btnGenReport.Name = "btnGenReport";
            this.btnGenReport.Size = new System.Drawing.Size(360, 28);
            this.btnGenReport.TabIndex = 15;
            this.btnGenReport.Text = "Generate Reports";
            this.btnGenReport.UseVisualStyleBackColor = true;
            this.btnGenReport.Click += new System.EventHandler(this.btnGenReport_Click);
            this.ttAcquireReportBtn.SetToolTip(this.btnGenReport, "Check the grid rows against the tree, then click again to build the reports.");
            // 
            // lblReportStatus
            // 
            this.lblReportStatus.AutoSize = true;
            this.lblReportStatus.BackColor = System.Drawing.Color.Yellow;
            this.lblReportStatus.Location = new System.Drawing.Point(5, 303);
            this.lblReportStatus.Name = "lblReportStatus";
            this.lblReportStatus.Size = new System.Drawing.Size(173, 13);
            this.lblReportStatus.TabIndex = 16;
            this.lblReportStatus.Text = "Generating reports. Please wait...";
            this.lblReportStatus.Visible = false;
            // 
            // btnClearStuckMessage
            // 
            this.btnClearStuckMessage.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.btnClearStuckMessage.Location = new System.Drawing.Point(5, 324);
            this.btnClearStuckMessage.Name = "btnClearStuckMessage";
            this.btnClearStuckMessage.Size = new System.Drawing.Size(360, 26);
            this.btnClearStuckMessage.TabIndex = 17;
            this.btnClearStuckMessage.Text = "Clear Stuck Message";
            this.btnClearStuckMessage.UseVisualStyleBackColor = true;
            this.btnClearStuckMessage.Click += new System.EventHandler(this.btnClearStuckMessage_Click);
            this.btnClearStuckMessage.Visible = false;
            // 
            // tbTimeDiscovered
            // 
            this.tbTimeDiscovered.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbTimeDiscovered.Location = new System.Drawing.Point(5, 356);
            this.tbTimeDiscovered.Name = "tbTimeDiscovered";
            this.tbTimeDiscovered.ReadOnly = true;
            this.tbTimeDiscovered.Size = new System.Drawing.Size(360, 20);
            this.tbTimeDiscovered.TabIndex = 18;
            // 
            // panel32
            // 
            this.panel32.Controls.Add(this.flpMountButtons);
            this.panel32.Controls.Add(this.btnDriveStatus);
            this.panel32.Controls.Add(this.lblNorTitle);
            this.panel32.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel32.Location = new System.Drawing.Point(809, 545);
            this.panel32.Name = "panel32";
            this.panel32.Size = new System.Drawing.Size(374, 144);
            this.panel32.TabIndex = 6;
            // 
            // lblNorTitle
            // 
            this.lblNorTitle.AutoSize = true;
            this.lblNorTitle.Location = new System.Drawing.Point(5, 9);
            this.lblNorTitle.Name = "lblNorTitle";
            this.lblNorTitle.Size = new System.Drawing.Size(91, 13);
            this.lblNorTitle.TabIndex = 0;
            this.lblNorTitle.Text = "RMA PLUS Drives:";
            // 
            // btnDriveStatus
            // 
            this.btnDriveStatus.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnDriveStatus.Location = new System.Drawing.Point(265, 2);
            this.btnDriveStatus.Name = "btnDriveStatus";
            this.btnDriveStatus.Size = new System.Drawing.Size(100, 28);
            this.btnDriveStatus.TabIndex = 1;
            this.btnDriveStatus.Text = "Drive Status";
            this.btnDriveStatus.UseVisualStyleBackColor = true;
            this.btnDriveStatus.Click += new System.EventHandler(this.btnDriveStatus_Click);
            this.btnDriveStatus.Paint += new System.Windows.Forms.PaintEventHandler(this.btnDriveStatus_Paint);
            // 
            // flpMountButtons
            // 
            this.flpMountButtons.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.flpMountButtons.AutoScroll = true;
            this.flpMountButtons.Location = new System.Drawing.Point(0, 34);
            this.flpMountButtons.Name = "flpMountButtons";
            this.flpMountButtons.Size = new System.Drawing.Size(374, 110);
            this.flpMountButtons.TabIndex = 2;
            this.flpMountButtons.Scroll += new System.Windows.Forms.ScrollEventHandler(this.flpMountButtons_Scroll);
            // 
            // lblExportResults
            // 
            this.lblExportResults.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblExportResults.Location = new System.Drawing.Point(3, 692);
            this.lblExportResults.Name = "lblExportResults";
            this.lblExportResults.Size = new System.Drawing.Size(1180, 30);
            this.lblExportResults.TabIndex = 7;
            this.lblExportResults.Text = "";
            this.lblExportResults.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // tabPageSettings
            // 
            this.tabPageSettings.Controls.Add(this.dataGridViewSetup);
            this.tabPageSettings.Controls.Add(this.buttonSaveSettings);
            this.tabPageSettings.Location = new System.Drawing.Point(4, 22);
            this.tabPageSettings.Name = "tabPageSettings";
            this.tabPageSettings.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageSettings.Size = new System.Drawing.Size(1192, 728);
            this.tabPageSettings.TabIndex = 1;
            this.tabPageSettings.Text = "Settings";
            this.tabPageSettings.UseVisualStyleBackColor = true;
            // 
            // dataGridViewSetup
            // 
            this.dataGridViewSetup.AllowUserToAddRows = false;
            this.dataGridViewSetup.AllowUserToDeleteRows = false;
            this.dataGridViewSetup.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridViewSetup.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.ColSetupItem,
            this.ColSetupValue});
            this.dataGridViewSetup.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGridViewSetup.Location = new System.Drawing.Point(3, 3);
            this.dataGridViewSetup.Name = "dataGridViewSetup";
            this.dataGridViewSetup.Size = new System.Drawing.Size(1186, 690);
            this.dataGridViewSetup.TabIndex = 0;
            this.dataGridViewSetup.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridViewSetup_CellContentClick);
            // 
            // ColSetupItem
            // 
            this.ColSetupItem.HeaderText = "Item";
            this.ColSetupItem.Name = "ColSetupItem";
            this.ColSetupItem.ReadOnly = true;
            this.ColSetupItem.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.ColSetupItem.Width = 250;
            // 
            // ColSetupValue
            // 
            this.ColSetupValue.HeaderText = "Value";
            this.ColSetupValue.Name = "ColSetupValue";
            this.ColSetupValue.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.ColSetupValue.Width = 250;
            // 
            // buttonSaveSettings
            // 
            this.buttonSaveSettings.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.buttonSaveSettings.Location = new System.Drawing.Point(3, 693);
            this.buttonSaveSettings.Name = "buttonSaveSettings";
            this.buttonSaveSettings.Size = new System.Drawing.Size(1186, 32);
            this.buttonSaveSettings.TabIndex = 1;
            this.buttonSaveSettings.Text = "Save Settings";
            this.buttonSaveSettings.UseVisualStyleBackColor = true;
            this.buttonSaveSettings.Click += new System.EventHandler(this.buttonSaveSettings_Click);
            // 
            // tabDevices
            // 
            this.tabDevices.Controls.Add(this.tableLayoutPanel7);
            this.tabDevices.Location = new System.Drawing.Point(4, 22);
            this.tabDevices.Name = "tabDevices";
            this.tabDevices.Padding = new System.Windows.Forms.Padding(3);
            this.tabDevices.Size = new System.Drawing.Size(1192, 728);
            this.tabDevices.TabIndex = 2;
            this.tabDevices.Text = "Devices";
            this.tabDevices.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanel7
            // 
            this.tableLayoutPanel7.ColumnCount = 3;
            this.tableLayoutPanel7.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 30F));
            this.tableLayoutPanel7.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 40F));
            this.tableLayoutPanel7.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 30F));
            this.tableLayoutPanel7.RowCount = 3;
            this.tableLayoutPanel7.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 34F));
            this.tableLayoutPanel7.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 70F));
            this.tableLayoutPanel7.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 30F));
            this.tableLayoutPanel7.Controls.Add(this.panel8, 0, 0);
            this.tableLayoutPanel7.Controls.Add(this.panel11, 1, 0);
            this.tableLayoutPanel7.Controls.Add(this.panel23, 2, 0);
            this.tableLayoutPanel7.Controls.Add(this.treeViewDevices, 0, 1);
            this.tableLayoutPanel7.Controls.Add(this.tabControlParameterSets, 1, 1);
            this.tableLayoutPanel7.Controls.Add(this.treeViewFiles, 2, 1);
            this.tableLayoutPanel7.Controls.Add(this.tableLayoutPanel9, 0, 2);
            this.tableLayoutPanel7.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel7.Location = new System.Drawing.Point(3, 3);
            this.tableLayoutPanel7.Name = "tableLayoutPanel7";
            this.tableLayoutPanel7.Size = new System.Drawing.Size(1186, 722);
            this.tableLayoutPanel7.TabIndex = 0;
            this.tableLayoutPanel7.SetColumnSpan(this.tableLayoutPanel9, 3);
            // 
            // panel8
            // 
            this.panel8.Controls.Add(this.label5);
            this.panel8.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel8.Location = new System.Drawing.Point(3, 3);
            this.panel8.Name = "panel8";
            this.panel8.Size = new System.Drawing.Size(349, 28);
            this.panel8.TabIndex = 0;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(3, 8);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(86, 13);
            this.label5.TabIndex = 0;
            this.label5.Text = "Network Devices";
            // 
            // panel11
            // 
            this.panel11.Controls.Add(this.buttonFullDefaults);
            this.panel11.Controls.Add(this.buttonRescan);
            this.panel11.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel11.Location = new System.Drawing.Point(358, 3);
            this.panel11.Name = "panel11";
            this.panel11.Size = new System.Drawing.Size(468, 28);
            this.panel11.TabIndex = 1;
            // 
            // buttonRescan
            // 
            this.buttonRescan.Location = new System.Drawing.Point(3, 2);
            this.buttonRescan.Name = "buttonRescan";
            this.buttonRescan.Size = new System.Drawing.Size(100, 24);
            this.buttonRescan.TabIndex = 0;
            this.buttonRescan.Text = "Rescan";
            this.buttonRescan.UseVisualStyleBackColor = true;
            this.buttonRescan.Click += new System.EventHandler(this.buttonRescan_Click_1);
            // 
            // buttonFullDefaults
            // 
            this.buttonFullDefaults.Location = new System.Drawing.Point(109, 2);
            this.buttonFullDefaults.Name = "buttonFullDefaults";
            this.buttonFullDefaults.Size = new System.Drawing.Size(100, 24);
            this.buttonFullDefaults.TabIndex = 1;
            this.buttonFullDefaults.Text = "Full Defaults";
            this.buttonFullDefaults.UseVisualStyleBackColor = true;
            this.buttonFullDefaults.Click += new System.EventHandler(this.buttonFullDefaults_Click);
            // 
            // panel23
            // 
            this.panel23.Controls.Add(this.buttonRefreshFiles);
            this.panel23.Controls.Add(this.label6);
            this.panel23.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel23.Location = new System.Drawing.Point(832, 3);
            this.panel23.Name = "panel23";
            this.panel23.Size = new System.Drawing.Size(351, 28);
            this.panel23.TabIndex = 2;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(3, 8);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(28, 13);
            this.label6.TabIndex = 0;
            this.label6.Text = "Files";
            // 
            // buttonRefreshFiles
            // 
            this.buttonRefreshFiles.Location = new System.Drawing.Point(109, 2);
            this.buttonRefreshFiles.Name = "buttonRefreshFiles";
            this.buttonRefreshFiles.Size = new System.Drawing.Size(100, 24);
            this.buttonRefreshFiles.TabIndex = 1;
            this.buttonRefreshFiles.Text = "Refresh Files";
            this.buttonRefreshFiles.UseVisualStyleBackColor = true;
            this.buttonRefreshFiles.Click += new System.EventHandler(this.buttonRefreshFiles_Click);
            // 
            // treeViewDevices
            // 
            this.treeViewDevices.ContextMenuStrip = this.contextMenuStripNetwork;
            this.treeViewDevices.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeViewDevices.HideSelection = false;
            this.treeViewDevices.ImageIndex = 0;
            this.treeViewDevices.ImageList = this.imageListRMs;
            this.treeViewDevices.Location = new System.Drawing.Point(3, 37);
            this.treeViewDevices.Name = "treeViewDevices";
            this.treeViewDevices.SelectedImageIndex = 0;
            this.treeViewDevices.Size = new System.Drawing.Size(349, 470);
            this.treeViewDevices.TabIndex = 3;
            // 
            // tabControlParameterSets
            // 
            this.tabControlParameterSets.AllowDrop = true;
            this.tabControlParameterSets.Controls.Add(this.tabPage1);
            this.tabControlParameterSets.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControlParameterSets.Location = new System.Drawing.Point(358, 37);
            this.tabControlParameterSets.Name = "tabControlParameterSets";
            this.tabControlParameterSets.Size = new System.Drawing.Size(468, 470);
            this.tabControlParameterSets.TabIndex = 4;
            this.tabControlParameterSets.SelectedIndex = 0;
            this.tabControlParameterSets.DragDrop += new System.Windows.Forms.DragEventHandler(this.tabControlParameterSets_DragDrop);
            this.tabControlParameterSets.DragEnter += new System.Windows.Forms.DragEventHandler(this.tabControlParameterSets_DragEnter);
            this.tabControlParameterSets.DragOver += new System.Windows.Forms.DragEventHandler(this.tabControlParameterSets_DragOver);
            this.tabControlParameterSets.DragLeave += new System.EventHandler(this.tabControlParameterSets_DragLeave);
            this.tabControlParameterSets.MouseDown += new System.Windows.Forms.MouseEventHandler(this.tabControlParameterSets_MouseDown);
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.dataGridViewUploadedSet);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(460, 444);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Parameter Set";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // dataGridViewUploadedSet
            // 
            this.dataGridViewUploadedSet.AllowUserToAddRows = false;
            this.dataGridViewUploadedSet.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridViewUploadedSet.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colParameter,
            this.colValue,
            this.colCoeObject,
            this.colSubIndex,
            this.colInstance});
            this.dataGridViewUploadedSet.ContextMenuStrip = this.contextMenuStripSetParameter;
            this.dataGridViewUploadedSet.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGridViewUploadedSet.Location = new System.Drawing.Point(3, 3);
            this.dataGridViewUploadedSet.Name = "dataGridViewUploadedSet";
            this.dataGridViewUploadedSet.Size = new System.Drawing.Size(454, 438);
            this.dataGridViewUploadedSet.TabIndex = 0;
            this.dataGridViewUploadedSet.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridViewUploadedSet_CellContentClick);
            // 
            // colParameter
            // 
            this.colParameter.HeaderText = "Parameter";
            this.colParameter.Name = "colParameter";
            this.colParameter.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.colParameter.Width = 150;
            // 
            // colValue
            // 
            this.colValue.HeaderText = "Value";
            this.colValue.Name = "colValue";
            this.colValue.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // colCoeObject
            // 
            this.colCoeObject.HeaderText = "CoE Object";
            this.colCoeObject.Name = "colCoeObject";
            this.colCoeObject.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // colSubIndex
            // 
            this.colSubIndex.HeaderText = "Sub Index";
            this.colSubIndex.Name = "colSubIndex";
            this.colSubIndex.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // colInstance
            // 
            this.colInstance.HeaderText = "Instance";
            this.colInstance.Name = "colInstance";
            this.colInstance.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // treeViewFiles
            // 
            this.treeViewFiles.AllowDrop = true;
            this.treeViewFiles.ContextMenuStrip = this.contextMenuStripLoader;
            this.treeViewFiles.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeViewFiles.HideSelection = false;
            this.treeViewFiles.ImageIndex = 0;
            this.treeViewFiles.ImageList = this.imageList1;
            this.treeViewFiles.Location = new System.Drawing.Point(832, 37);
            this.treeViewFiles.Name = "treeViewFiles";
            this.treeViewFiles.SelectedImageIndex = 0;
            this.treeViewFiles.ShowNodeToolTips = true;
            this.treeViewFiles.Size = new System.Drawing.Size(351, 470);
            this.treeViewFiles.TabIndex = 5;
            this.treeViewFiles.DragDrop += new System.Windows.Forms.DragEventHandler(this.treeViewFiles_DragDrop);
            this.treeViewFiles.DragEnter += new System.Windows.Forms.DragEventHandler(this.treeViewFiles_DragEnter);
            this.treeViewFiles.DragOver += new System.Windows.Forms.DragEventHandler(this.treeViewFiles_DragOver);
            this.treeViewFiles.DragLeave += new System.EventHandler(this.treeViewFiles_DragLeave);
            this.treeViewFiles.MouseDown += new System.Windows.Forms.MouseEventHandler(this.treeViewFiles_MouseDown);
            // 
            // tableLayoutPanel9
            // 
            this.tableLayoutPanel9.ColumnCount = 2;
            this.tableLayoutPanel9.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel9.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 150F));
            this.tableLayoutPanel9.RowCount = 1;
            this.tableLayoutPanel9.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel9.Controls.Add(this.listBoxConsole, 0, 0);
            this.tableLayoutPanel9.Controls.Add(this.panel13, 1, 0);
            this.tableLayoutPanel9.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel9.Location = new System.Drawing.Point(3, 513);
            this.tableLayoutPanel9.Name = "tableLayoutPanel9";
            this.tableLayoutPanel9.Size = new System.Drawing.Size(1180, 206);
            this.tableLayoutPanel9.TabIndex = 6;
            // 
            // listBoxConsole
            // 
            this.listBoxConsole.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listBoxConsole.FormattingEnabled = true;
            this.listBoxConsole.HorizontalScrollbar = true;
            this.listBoxConsole.IntegralHeight = false;
            this.listBoxConsole.Location = new System.Drawing.Point(3, 3);
            this.listBoxConsole.Name = "listBoxConsole";
            this.listBoxConsole.Size = new System.Drawing.Size(1024, 200);
            this.listBoxConsole.TabIndex = 0;
            // 
            // panel13
            // 
            this.panel13.Controls.Add(this.buttonClearActivityConsole);
            this.panel13.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel13.Location = new System.Drawing.Point(1033, 3);
            this.panel13.Name = "panel13";
            this.panel13.Size = new System.Drawing.Size(144, 200);
            this.panel13.TabIndex = 1;
            // 
            // buttonClearActivityConsole
            // 
            this.buttonClearActivityConsole.Location = new System.Drawing.Point(3, 3);
            this.buttonClearActivityConsole.Name = "buttonClearActivityConsole";
            this.buttonClearActivityConsole.Size = new System.Drawing.Size(136, 26);
            this.buttonClearActivityConsole.TabIndex = 0;
            this.buttonClearActivityConsole.Text = "Clear Console";
            this.buttonClearActivityConsole.UseVisualStyleBackColor = true;
            this.buttonClearActivityConsole.Click += new System.EventHandler(this.buttonClearActivityConsole_Click);
            // 
            // tabPagePortMonitor
            // 
            this.tabPagePortMonitor.Controls.Add(this.tableLayoutPanel8);
            this.tabPagePortMonitor.Location = new System.Drawing.Point(4, 22);
            this.tabPagePortMonitor.Name = "tabPagePortMonitor";
            this.tabPagePortMonitor.Padding = new System.Windows.Forms.Padding(3);
            this.tabPagePortMonitor.Size = new System.Drawing.Size(1192, 728);
            this.tabPagePortMonitor.TabIndex = 3;
            this.tabPagePortMonitor.Text = "Port Monitor";
            this.tabPagePortMonitor.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanel8
            // 
            this.tableLayoutPanel8.ColumnCount = 3;
            this.tableLayoutPanel8.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
            this.tableLayoutPanel8.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
            this.tableLayoutPanel8.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
            this.tableLayoutPanel8.RowCount = 2;
            this.tableLayoutPanel8.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 28F));
            this.tableLayoutPanel8.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel8.Controls.Add(this.panel19, 0, 0);
            this.tableLayoutPanel8.Controls.Add(this.panel20, 1, 0);
            this.tableLayoutPanel8.Controls.Add(this.panel21, 2, 0);
            this.tableLayoutPanel8.Controls.Add(this.listBoxMonitor, 0, 1);
            this.tableLayoutPanel8.Controls.Add(this.listBoxLinkLayer, 1, 1);
            this.tableLayoutPanel8.Controls.Add(this.listBoxQueue, 2, 1);
            this.tableLayoutPanel8.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel8.Location = new System.Drawing.Point(3, 3);
            this.tableLayoutPanel8.Name = "tableLayoutPanel8";
            this.tableLayoutPanel8.Size = new System.Drawing.Size(1186, 722);
            this.tableLayoutPanel8.TabIndex = 0;
            // 
            // panel19
            // 
            this.panel19.Controls.Add(this.label3);
            this.panel19.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel19.Location = new System.Drawing.Point(3, 3);
            this.panel19.Name = "panel19";
            this.panel19.Size = new System.Drawing.Size(389, 22);
            this.panel19.TabIndex = 0;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(3, 4);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(80, 13);
            this.label3.TabIndex = 0;
            this.label3.Text = "Comms Monitor";
            // 
            // panel20
            // 
            this.panel20.Controls.Add(this.label8);
            this.panel20.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel20.Location = new System.Drawing.Point(398, 3);
            this.panel20.Name = "panel20";
            this.panel20.Size = new System.Drawing.Size(389, 22);
            this.panel20.TabIndex = 1;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(3, 4);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(80, 13);
            this.label8.TabIndex = 0;
            this.label8.Text = "Link Layer";
            // 
            // panel21
            // 
            this.panel21.Controls.Add(this.label7);
            this.panel21.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel21.Location = new System.Drawing.Point(793, 3);
            this.panel21.Name = "panel21";
            this.panel21.Size = new System.Drawing.Size(389, 22);
            this.panel21.TabIndex = 2;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(3, 4);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(80, 13);
            this.label7.TabIndex = 0;
            this.label7.Text = "Transaction Queue";
            // 
            // listBoxMonitor
            // 
            this.listBoxMonitor.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listBoxMonitor.FormattingEnabled = true;
            this.listBoxMonitor.HorizontalScrollbar = true;
            this.listBoxMonitor.IntegralHeight = false;
            this.listBoxMonitor.Location = new System.Drawing.Point(3, 31);
            this.listBoxMonitor.Name = "listBoxMonitor";
            this.listBoxMonitor.Size = new System.Drawing.Size(389, 688);
            this.listBoxMonitor.TabIndex = 3;
            // 
            // listBoxLinkLayer
            // 
            this.listBoxLinkLayer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listBoxLinkLayer.FormattingEnabled = true;
            this.listBoxLinkLayer.HorizontalScrollbar = true;
            this.listBoxLinkLayer.IntegralHeight = false;
            this.listBoxLinkLayer.Location = new System.Drawing.Point(398, 31);
            this.listBoxLinkLayer.Name = "listBoxLinkLayer";
            this.listBoxLinkLayer.Size = new System.Drawing.Size(389, 688);
            this.listBoxLinkLayer.TabIndex = 4;
            // 
            // listBoxQueue
            // 
            this.listBoxQueue.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listBoxQueue.FormattingEnabled = true;
            this.listBoxQueue.HorizontalScrollbar = true;
            this.listBoxQueue.IntegralHeight = false;
            this.listBoxQueue.Location = new System.Drawing.Point(793, 31);
            this.listBoxQueue.Name = "listBoxQueue";
            this.listBoxQueue.Size = new System.Drawing.Size(389, 688);
            this.listBoxQueue.TabIndex = 5;
            // 
            // tabPageDebug
            // 
            this.tabPageDebug.Controls.Add(this.dataGridViewDebugItems);
            this.tabPageDebug.Controls.Add(this.panel18);
            this.tabPageDebug.Controls.Add(this.panel22);
            this.tabPageDebug.Location = new System.Drawing.Point(4, 22);
            this.tabPageDebug.Name = "tabPageDebug";
            this.tabPageDebug.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageDebug.Size = new System.Drawing.Size(1192, 728);
            this.tabPageDebug.TabIndex = 4;
            this.tabPageDebug.Text = "Debug";
            this.tabPageDebug.UseVisualStyleBackColor = true;
            // 
            // dataGridViewDebugItems
            // 
            this.dataGridViewDebugItems.AllowUserToAddRows = false;
            this.dataGridViewDebugItems.AllowUserToDeleteRows = false;
            this.dataGridViewDebugItems.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridViewDebugItems.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.ColumnDebugItem,
            this.ColumnDebugValue});
            this.dataGridViewDebugItems.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGridViewDebugItems.Location = new System.Drawing.Point(3, 31);
            this.dataGridViewDebugItems.Name = "dataGridViewDebugItems";
            this.dataGridViewDebugItems.ReadOnly = true;
            this.dataGridViewDebugItems.Size = new System.Drawing.Size(906, 694);
            this.dataGridViewDebugItems.TabIndex = 0;
            // 
            // ColumnDebugItem
            // 
            this.ColumnDebugItem.HeaderText = "Item";
            this.ColumnDebugItem.Name = "ColumnDebugItem";
            this.ColumnDebugItem.ReadOnly = true;
            this.ColumnDebugItem.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.ColumnDebugItem.Width = 200;
            // 
            // ColumnDebugValue
            // 
            this.ColumnDebugValue.HeaderText = "Value";
            this.ColumnDebugValue.Name = "ColumnDebugValue";
            this.ColumnDebugValue.ReadOnly = true;
            this.ColumnDebugValue.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.ColumnDebugValue.Width = 150;
            // 
            // panel18
            // 
            this.panel18.Controls.Add(this.treeViewTest);
            this.panel18.Controls.Add(this.buttonInvokeTest);
            this.panel18.Controls.Add(this.textBoxModelNumber);
            this.panel18.Controls.Add(this.listBoxDevices);
            this.panel18.Controls.Add(this.labelSelectedDevice);
            this.panel18.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel18.Location = new System.Drawing.Point(909, 31);
            this.panel18.Name = "panel18";
            this.panel18.Size = new System.Drawing.Size(280, 694);
            this.panel18.TabIndex = 1;
            // 
            // labelSelectedDevice
            // 
            this.labelSelectedDevice.AutoSize = true;
            this.labelSelectedDevice.Location = new System.Drawing.Point(5, 5);
            this.labelSelectedDevice.Name = "labelSelectedDevice";
            this.labelSelectedDevice.Size = new System.Drawing.Size(49, 13);
            this.labelSelectedDevice.TabIndex = 0;
            this.labelSelectedDevice.Text = "Devices:";
            // 
            // listBoxDevices
            // 
            this.listBoxDevices.FormattingEnabled = true;
            this.listBoxDevices.Location = new System.Drawing.Point(5, 24);
            this.listBoxDevices.Name = "listBoxDevices";
            this.listBoxDevices.Size = new System.Drawing.Size(268, 134);
            this.listBoxDevices.TabIndex = 1;
            this.listBoxDevices.SelectedIndexChanged += new System.EventHandler(this.listBoxDevices_SelectedIndexChanged);
            // 
            // textBoxModelNumber
            // 
            this.textBoxModelNumber.Location = new System.Drawing.Point(5, 164);
            this.textBoxModelNumber.Name = "textBoxModelNumber";
            this.textBoxModelNumber.Size = new System.Drawing.Size(268, 20);
            this.textBoxModelNumber.TabIndex = 2;
            // 
            // buttonInvokeTest
            // 
            this.buttonInvokeTest.Location = new System.Drawing.Point(5, 192);
            this.buttonInvokeTest.Name = "buttonInvokeTest";
            this.buttonInvokeTest.Size = new System.Drawing.Size(268, 26);
            this.buttonInvokeTest.TabIndex = 3;
            this.buttonInvokeTest.Text = "Invoke Test";
            this.buttonInvokeTest.UseVisualStyleBackColor = true;
            this.buttonInvokeTest.Click += new System.EventHandler(this.buttonInvokeTest_Click);
            // 
            // treeViewTest
            // 
            this.treeViewTest.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.treeViewTest.Location = new System.Drawing.Point(5, 226);
            this.treeViewTest.Name = "treeViewTest";
            this.treeViewTest.Size = new System.Drawing.Size(268, 462);
            this.treeViewTest.TabIndex = 4;
            // 
            // panel22
            // 
            this.panel22.Controls.Add(this.label4);
            this.panel22.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel22.Location = new System.Drawing.Point(3, 3);
            this.panel22.Name = "panel22";
            this.panel22.Size = new System.Drawing.Size(1186, 28);
            this.panel22.TabIndex = 2;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(3, 8);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(84, 13);
            this.label4.TabIndex = 0;
            this.label4.Text = "Polling Counters";
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.aboutToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(1200, 24);
            this.menuStrip1.TabIndex = 1;
            this.menuStrip1.Text = "menuStrip1";
            this.menuStrip1.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.menuStrip1_ItemClicked);
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.version020ToolStripMenuItem});
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            this.aboutToolStripMenuItem.Size = new System.Drawing.Size(240, 22);
            this.aboutToolStripMenuItem.Text = "About";
            // 
            // version020ToolStripMenuItem
            // 
            this.version020ToolStripMenuItem.Name = "version020ToolStripMenuItem";
            this.version020ToolStripMenuItem.Size = new System.Drawing.Size(240, 22);
            this.version020ToolStripMenuItem.Text = "Version 0.20";
            this.version020ToolStripMenuItem.Click += new System.EventHandler(this.version020ToolStripMenuItem_Click);
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel1,
            this.toolStripProgressBar1});
            this.statusStrip1.Location = new System.Drawing.Point(0, 778);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(1200, 22);
            this.statusStrip1.TabIndex = 2;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            this.toolStripStatusLabel1.Size = new System.Drawing.Size(39, 17);
            this.toolStripStatusLabel1.Text = "Ready";
            // 
            // toolStripProgressBar1
            // 
            this.toolStripProgressBar1.Name = "toolStripProgressBar1";
            this.toolStripProgressBar1.Size = new System.Drawing.Size(100, 16);
            // 
            // contextMeuStripWriteGrid
            // 
            this.contextMeuStripWriteGrid.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.writeValuesToolStripMenuItem});
            this.contextMeuStripWriteGrid.Name = "contextMeuStripWriteGrid";
            this.contextMeuStripWriteGrid.Size = new System.Drawing.Size(241, 26);
            this.contextMeuStripWriteGrid.Opening += new System.ComponentModel.CancelEventHandler(this.contextMeuStripWriteGrid_Opening);
            // 
            // writeValuesToolStripMenuItem
            // 
            this.writeValuesToolStripMenuItem.Name = "writeValuesToolStripMenuItem";
            this.writeValuesToolStripMenuItem.Size = new System.Drawing.Size(240, 22);
            this.writeValuesToolStripMenuItem.Text = "Write Values";
            this.writeValuesToolStripMenuItem.Click += new System.EventHandler(this.writeValuesToolStripMenuItem_Click);
            // 
            // contextMenuStripLoader
            // 
            this.contextMenuStripLoader.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem1,
            this.toolStripMenuItem2,
            this.newDirectoryToolStripMenuItem});
            this.contextMenuStripLoader.Name = "contextMenuStripLoader";
            this.contextMenuStripLoader.Size = new System.Drawing.Size(241, 70);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(240, 22);
            this.toolStripMenuItem1.Text = "Load To Tab";
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            this.toolStripMenuItem2.Size = new System.Drawing.Size(240, 22);
            this.toolStripMenuItem2.Text = "Delete File";
            // 
            // newDirectoryToolStripMenuItem
            // 
            this.newDirectoryToolStripMenuItem.Name = "newDirectoryToolStripMenuItem";
            this.newDirectoryToolStripMenuItem.Size = new System.Drawing.Size(240, 22);
            this.newDirectoryToolStripMenuItem.Text = "New Directory";
            // 
            // contextMenuStripNetwork
            // 
            this.contextMenuStripNetwork.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.rescanToolStripMenuItem});
            this.contextMenuStripNetwork.Name = "contextMenuStripNetwork";
            this.contextMenuStripNetwork.Size = new System.Drawing.Size(241, 26);
            // 
            // rescanToolStripMenuItem
            // 
            this.rescanToolStripMenuItem.Name = "rescanToolStripMenuItem";
            this.rescanToolStripMenuItem.Size = new System.Drawing.Size(240, 22);
            this.rescanToolStripMenuItem.Text = "Rescan";
            this.rescanToolStripMenuItem.Click += new System.EventHandler(this.rescanToolStripMenuItem_Click);
            // 
            // contextMenuNetworkDevice
            // 
            this.contextMenuNetworkDevice.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.uploadToolStripMenuItem,
            this.downloadFromFileToolStripMenuItem,
            this.downloadTabToolStripMenuItem,
            this.uploadToFileToolStripMenuItem,
            this.nonVolatileSaveToolStripMenuItem,
            this.resetDeviceToolStripMenuItem,
            this.viewParametersToolStripMenuItem});
            this.contextMenuNetworkDevice.Name = "contextMenuNetworkDevice";
            this.contextMenuNetworkDevice.Size = new System.Drawing.Size(241, 158);
            // 
            // uploadToolStripMenuItem
            // 
            this.uploadToolStripMenuItem.Name = "uploadToolStripMenuItem";
            this.uploadToolStripMenuItem.Size = new System.Drawing.Size(240, 22);
            this.uploadToolStripMenuItem.Text = "Upload";
            this.uploadToolStripMenuItem.Click += new System.EventHandler(this.uploadToolStripMenuItem_Click);
            // 
            // downloadFromFileToolStripMenuItem
            // 
            this.downloadFromFileToolStripMenuItem.Name = "downloadFromFileToolStripMenuItem";
            this.downloadFromFileToolStripMenuItem.Size = new System.Drawing.Size(240, 22);
            this.downloadFromFileToolStripMenuItem.Text = "Download From File";
            // 
            // downloadTabToolStripMenuItem
            // 
            this.downloadTabToolStripMenuItem.Name = "downloadTabToolStripMenuItem";
            this.downloadTabToolStripMenuItem.Size = new System.Drawing.Size(240, 22);
            this.downloadTabToolStripMenuItem.Text = "Download Tab";
            // 
            // uploadToFileToolStripMenuItem
            // 
            this.uploadToFileToolStripMenuItem.Name = "uploadToFileToolStripMenuItem";
            this.uploadToFileToolStripMenuItem.Size = new System.Drawing.Size(240, 22);
            this.uploadToFileToolStripMenuItem.Text = "Upload To File";
            // 
            // nonVolatileSaveToolStripMenuItem
            // 
            this.nonVolatileSaveToolStripMenuItem.Name = "nonVolatileSaveToolStripMenuItem";
            this.nonVolatileSaveToolStripMenuItem.Size = new System.Drawing.Size(240, 22);
            this.nonVolatileSaveToolStripMenuItem.Text = "Non-Volatile Save";
            // 
            // resetDeviceToolStripMenuItem
            // 
            this.resetDeviceToolStripMenuItem.Name = "resetDeviceToolStripMenuItem";
            this.resetDeviceToolStripMenuItem.Size = new System.Drawing.Size(240, 22);
            this.resetDeviceToolStripMenuItem.Text = "Reset Device";
            // 
            // viewParametersToolStripMenuItem
            // 
            this.viewParametersToolStripMenuItem.Name = "viewParametersToolStripMenuItem";
            this.viewParametersToolStripMenuItem.Size = new System.Drawing.Size(240, 22);
            this.viewParametersToolStripMenuItem.Text = "View Parameters";
            // 
            // contextMenuLoop
            // 
            this.contextMenuLoop.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.startAutoTuneToolStripMenuItem,
            this.stopAutotuneToolStripMenuItem,
            this.clearLimitToolStripMenuItem,
            this.clearLoopErrorToolStripMenuItem,
            this.viewParametersToolStripMenuItem1});
            this.contextMenuLoop.Name = "contextMenuLoop";
            this.contextMenuLoop.Size = new System.Drawing.Size(241, 114);
            // 
            // startAutoTuneToolStripMenuItem
            // 
            this.startAutoTuneToolStripMenuItem.Name = "startAutoTuneToolStripMenuItem";
            this.startAutoTuneToolStripMenuItem.Size = new System.Drawing.Size(240, 22);
            this.startAutoTuneToolStripMenuItem.Text = "Start Autotune";
            // 
            // stopAutotuneToolStripMenuItem
            // 
            this.stopAutotuneToolStripMenuItem.Name = "stopAutotuneToolStripMenuItem";
            this.stopAutotuneToolStripMenuItem.Size = new System.Drawing.Size(240, 22);
            this.stopAutotuneToolStripMenuItem.Text = "Stop Autotune";
            // 
            // clearLimitToolStripMenuItem
            // 
            this.clearLimitToolStripMenuItem.Name = "clearLimitToolStripMenuItem";
            this.clearLimitToolStripMenuItem.Size = new System.Drawing.Size(240, 22);
            this.clearLimitToolStripMenuItem.Text = "Clear Limit";
            // 
            // clearLoopErrorToolStripMenuItem
            // 
            this.clearLoopErrorToolStripMenuItem.Name = "clearLoopErrorToolStripMenuItem";
            this.clearLoopErrorToolStripMenuItem.Size = new System.Drawing.Size(240, 22);
            this.clearLoopErrorToolStripMenuItem.Text = "Clear Loop Error";
            // 
            // viewParametersToolStripMenuItem1
            // 
            this.viewParametersToolStripMenuItem1.Name = "viewParametersToolStripMenuItem1";
            this.viewParametersToolStripMenuItem1.Size = new System.Drawing.Size(240, 22);
            this.viewParametersToolStripMenuItem1.Text = "View Parameters";
            // 
            // contextMenuStripSetParameter
            // 
            this.contextMenuStripSetParameter.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemWriteSetParameter});
            this.contextMenuStripSetParameter.Name = "contextMenuStripSetParameter";
            this.contextMenuStripSetParameter.Size = new System.Drawing.Size(241, 26);
            // 
            // toolStripMenuItemWriteSetParameter
            // 
            this.toolStripMenuItemWriteSetParameter.Name = "toolStripMenuItemWriteSetParameter";
            this.toolStripMenuItemWriteSetParameter.Size = new System.Drawing.Size(240, 22);
            this.toolStripMenuItemWriteSetParameter.Text = "Write Parameter";
            this.toolStripMenuItemWriteSetParameter.Click += new System.EventHandler(this.toolStripMenuItemWriteSetParameter_Click);
            // 
            // contextMenuStripPopEntry
            // 
            this.contextMenuStripPopEntry.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.referenceSensorToolStripMenuItem,
            this.internalResistanceToolStripMenuItem});
            this.contextMenuStripPopEntry.Name = "contextMenuStripPopEntry";
            this.contextMenuStripPopEntry.Size = new System.Drawing.Size(241, 48);
            // 
            // referenceSensorToolStripMenuItem
            // 
            this.referenceSensorToolStripMenuItem.Name = "referenceSensorToolStripMenuItem";
            this.referenceSensorToolStripMenuItem.Size = new System.Drawing.Size(240, 22);
            this.referenceSensorToolStripMenuItem.Text = "Reference Sensor";
            // 
            // internalResistanceToolStripMenuItem
            // 
            this.internalResistanceToolStripMenuItem.Name = "internalResistanceToolStripMenuItem";
            this.internalResistanceToolStripMenuItem.Size = new System.Drawing.Size(240, 22);
            this.internalResistanceToolStripMenuItem.Text = "Internal Resistance";
            // 
            // imageList1
            // 
            this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.imageList1.ImageSize = new System.Drawing.Size(16, 16);
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.Add(new System.Drawing.Bitmap(16, 16));
            this.imageList1.Images.Add(new System.Drawing.Bitmap(16, 16));
            this.imageList1.Images.SetKeyName(0, "folder");
            this.imageList1.Images.SetKeyName(1, "file");
            // 
            // imageListRMs
            // 
            this.imageListRMs.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.imageListRMs.ImageSize = new System.Drawing.Size(16, 16);
            this.imageListRMs.TransparentColor = System.Drawing.Color.Transparent;
            this.imageListRMs.Images.Add(new System.Drawing.Bitmap(16, 16));
            this.imageListRMs.Images.Add(new System.Drawing.Bitmap(16, 16));
            this.imageListRMs.Images.Add(new System.Drawing.Bitmap(16, 16));
            this.imageListRMs.Images.Add(new System.Drawing.Bitmap(16, 16));
            this.imageListRMs.Images.Add(new System.Drawing.Bitmap(16, 16));
            this.imageListRMs.Images.Add(new System.Drawing.Bitmap(16, 16));
            this.imageListRMs.Images.Add(new System.Drawing.Bitmap(16, 16));
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.FileName = "openFileDialog1";
            // 
            // fileSystemWatcher1
            // 
            this.fileSystemWatcher1.SynchronizingObject = this;
            // 
            // tmrDriveMonitor
            // 
            this.tmrDriveMonitor.Enabled = true;
            this.tmrDriveMonitor.Interval = 1000;
            this.tmrDriveMonitor.Tick += new System.EventHandler(this.tmrDriveMonitor_Tick);
            // 
            // tmrRMAReset
            // 
            this.tmrRMAReset.Enabled = true;
            this.tmrRMAReset.Interval = 1000;
            this.tmrRMAReset.Tick += new System.EventHandler(this.tmrRMAReset_Tick);
            // 
            // tmrModbusAddressFinder
            // 
            this.tmrModbusAddressFinder.Interval = 1000;
            this.tmrModbusAddressFinder.Tick += new System.EventHandler(this.tmrModbusAddressFinder_Tick);
            // 
            // doubleClickTimer
            // 
            this.doubleClickTimer.Interval = 500;
            this.doubleClickTimer.Tick += new System.EventHandler(this.doubleClickTimer_Tick);
            // 
            // tmrBlinker
            // 
            this.tmrBlinker.Interval = 500;
            this.tmrBlinker.Tick += new System.EventHandler(this.tmrBlinker_Tick);
            // 
            // timerDebugWatch
            // 
            this.timerDebugWatch.Interval = 1000;
            this.timerDebugWatch.Tick += new System.EventHandler(this.timerDebugWatch_Tick);
            // 
            // RefreshRegisters
            // 
            this.RefreshRegisters.Interval = 1000;
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1200, 800);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.menuStrip1);
            this.MainMenuStrip = this.menuStrip1;
            this.MinimumSize = new System.Drawing.Size(900, 600);
            this.Name = "Form1";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "CSV Creator";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Form1_FormClosed);
            this.Load += new System.EventHandler(this.Form1_Load);
            this.Resize += new System.EventHandler(this.Form1_Resize);
            this.tabControl1.ResumeLayout(false);
            this.tabPageOnLineEdit.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.panel27.ResumeLayout(false);
            this.panel28.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridOnLineEdit)).EndInit();
            this.contextMenuOnLineEdit.ResumeLayout(false);
            this.panel31.ResumeLayout(false);
            this.panel31.PerformLayout();
            this.panel32.ResumeLayout(false);
            this.panel32.PerformLayout();
            this.tabPageSettings.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewSetup)).EndInit();
            this.tabDevices.ResumeLayout(false);
            this.tableLayoutPanel7.ResumeLayout(false);
            this.panel8.ResumeLayout(false);
            this.panel8.PerformLayout();
            this.panel11.ResumeLayout(false);
            this.panel23.ResumeLayout(false);
            this.panel23.PerformLayout();
            this.tabControlParameterSets.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewUploadedSet)).EndInit();
            this.tableLayoutPanel9.ResumeLayout(false);
            this.panel13.ResumeLayout(false);
            this.tabPagePortMonitor.ResumeLayout(false);
            this.tableLayoutPanel8.ResumeLayout(false);
            this.panel19.ResumeLayout(false);
            this.panel19.PerformLayout();
            this.panel20.ResumeLayout(false);
            this.panel20.PerformLayout();
            this.panel21.ResumeLayout(false);
            this.panel21.PerformLayout();
            this.tabPageDebug.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewDebugItems)).EndInit();
            this.panel22.ResumeLayout(false);
            this.panel22.PerformLayout();
            this.panel18.ResumeLayout(false);
            this.panel18.PerformLayout();
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.contextMeuStripWriteGrid.ResumeLayout(false);
            this.contextMenuStripLoader.ResumeLayout(false);
            this.contextMenuStripNetwork.ResumeLayout(false);
            this.contextMenuNetworkDevice.ResumeLayout(false);
            this.contextMenuLoop.ResumeLayout(false);
            this.contextMenuStripSetParameter.ResumeLayout(false);
            this.contextMenuStripPopEntry.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.fileSystemWatcher1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
