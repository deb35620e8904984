/*
 * Sets up and runs the editor's main window. The constructor builds the shared queues, timers and
 * service objects, and gives each service the same Devices list, ObjectSet and TransactionManager.
 * It then starts device discovery before the form is shown. Form1_Load handles command-line
 * arguments, reads an optional four-character custom device name and starts a WMI watcher for
 * disk-drive changes. A 100 ms timer moves queued text into list boxes and lets the device tree
 * and online editor update on the UI thread. Closing the form stops the job service, polling
 * engine and transaction manager in that order, then exits.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using Watlow.EZZone.Watbus.Connection;
using ModbusEditor.Data_Dictionary;
using Microsoft.VisualBasic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;


using System.Management;
using ModbusEditor.Services;


namespace ModbusEditor
{
	public partial class Form1 : Form
    {
        private const int CIP_OFFSET = 4;
        /// <summary>
        /// These indexes address dataGridOnLineEdit.Columns and follow the declaration order of the
        /// column fields CipClass through CipSorter (0 to 25). If the grid's columns are reordered
        /// or inserted, these constants must move with them.
        /// </summary>
        private const int CIP_CLASS_COL = 0;
        private const int CIP_INSTANCE_COL = 1;
        private const int CIP_ATTRIBUTE_COL = 2;
        private const int CIP_IMPLICIT_COL = 3;
        private const int REGISTER_COL = 4;
        private const int TOKEN_COL = 5;
        private const int HEADER_COL = 6;
        private const int FORMAT_COL = 7;
        private const int BUS_COL = 8;
        private const int SEGMENT_COL = 9;
        private const int ZONE_COL = 10;
        private const int CLASS_COL = 11;
        private const int INSTANCE_COL = 12;
        private const int MEMBER_COL = 13;
        private const int REFRESH_COL = 14;
        private const int DESCRIPTION_COL = 15;
        private const int CLASS_NAME_COL = 16;
        private const int DEVICE_NAME_COL = 17;
        private const int DATA_TYPE_COL = 18;
        private const int REGISTER_COUNT_COL = 19;
        private const int KEY_COL = 20;
        private const int KEYVALUE_COL = 21;
        private const int ACCESS_COL = 22;
        private const int REPR_COL = 23;
        private const int VALUE_COL = 24;
        private const int CIP_SORTER_COL = 25;
        /// <summary>
        /// Its Client is set to the TransactionManager's WatbusClient in the constructor, so
        /// polling and transactions share one client. It is terminated before the
        /// TransactionManager when the form closes.
        /// </summary>
        private WatbusPollingEngine WatbusPolling;
        /// <summary>
        /// Paired with CellClearTimer, which is created in the constructor with a 1000 ms interval
        /// and ticks into CellClearTimer_Tick.
        /// </summary>
        private Queue<DataGridViewCell> CellClearQueue;
        private System.Windows.Forms.Timer CellClearTimer;
        /// <summary>
        /// Drained on every GUI tick and its contents discarded; nothing from it reaches a control.
        /// </summary>
        private Queue<string> FlashConsoleQueue;

        /// <summary>
        /// These monitor queues are locked while they are drained in TimerGuiRefresh_Tick. Their
        /// entries are inserted at the top of listBoxMonitor and listBoxLinkLayer respectively.
        /// </summary>
        private Queue<string> CommsMonitorQueue;
        private Queue<string> LinkLayerMonitorQueue;
        private Queue<string> TransactionMonitorQueue;
        /// <summary>
        /// Handed to DiscoveryService.ActionMessages in the constructor; HandleActionMessages is
        /// called on every GUI tick.
        /// </summary>
        private Queue<string> ActionMessageQueue;
        private Queue<DataGridViewRow> ParameterSetQueue;

        /// <summary>
        /// These service objects are wired to each other in the constructor, and the order of
        /// construction matters because later services take references from earlier ones.
        /// </summary>
        private ObjectSet ClassObjects;
        private TransactionManagerClass TransactionManager;
        private DiscoveryServiceClass DiscoveryService;
        private JobServiceClass JobService;
        private OnLineParamEditorClass OnLineEditor;
        private DisconnectServiceClass DisconnectService;
        private SetupPageMgr SetupPage;
        private DeviceTreeViewer DeviceTreeView;
        private ParameterTabsClass ParameterTabs;
        private FileViewerClass FileViewer;
        private System.Windows.Forms.Timer TimerGuiRefresh;
        private int JobId;
        private int LastJobId;
        /// <summary>
        /// Incremented on every GUI tick and reset after it passes 500; with a 100 ms tick one
        /// cycle takes about 50 seconds.
        /// </summary>
        private int CleaningCounter;


        /// <summary>
        /// One entry per line of Producers.csv; an empty list if the file can't be read for any
        /// reason.
        /// </summary>
        private readonly List<string> Producers;
        /// <summary>
        /// This same list instance is given to DiscoveryService, DeviceTreeView, ParameterTabs and
        /// OnLineEditor. Replacing it with a new list would leave those objects holding the old
        /// one.
        /// </summary>
        private List<DeviceClass> Devices;
        private List<DeviceClass> RMAUSBDevice;
        private List<DeviceClass> PGUSBDevice;

        private bool SerialFound = false;
        public string RMANorDrive = "";
        public DeviceClass RMANorDevice = null;
        public bool glblCsvFileSaved = false;

        
        /// <summary>
        /// Created in Form1_Load, so it is null until the form has loaded.
        /// </summary>
        private List<int> mountedDevSerialNumbers;
        /// <summary>
        /// Taken from the form's Tag in Form1_Load; the code that creates the form must place a
        /// string array there.
        /// </summary>
        public string[] CommandLineArgs;

        /// <summary>
        /// Created and started in Form1_Load; left null where WMI throws NotImplementedException.
        /// </summary>
        ManagementEventWatcher watcher;
        /// <summary>
        /// Full path of image.jpg in the application's startup folder, built in the constructor.
        /// </summary>
        private string imageName = "";
        
        private string startingDir = "";

        private TextBox txtStatus;
        private IWatbusData EthernetConnection;
        private IWatbusData UsbConnection;
        private IWatbusData SerialConnection;

        private Rectangle dragBoxFromMouseDown;
        private int rowIndexFromMouseDown;
        private int rowIndexOfItemUnderMouseToDrop;
        private string firstClickText = "nothing";
        private int PGCount=0;
        private int RMAPCount = 0;
        private int startUpCount = 0;
        /// <summary>
        /// The default is four characters, the same length Form1_Load demands of a value read from
        /// CustomDeviceName.txt.
        /// </summary>
        private string CustomDeviceName = "XXXX";

        private TabControl tabControl1;
        private TabPage tabPagePortMonitor;
        private System.Windows.Forms.Timer RefreshRegisters;
        private MenuStrip menuStrip1;
        private ContextMenuStrip contextMeuStripWriteGrid;
        private ToolStripMenuItem writeValuesToolStripMenuItem;
        private ToolStripMenuItem aboutToolStripMenuItem;
        private ToolStripMenuItem version020ToolStripMenuItem;
        private OpenFileDialog openFileDialog1;
        private TabPage tabDevices;
        private TableLayoutPanel tableLayoutPanel7;
        private ContextMenuStrip contextMenuStripLoader;
        private ToolStripMenuItem toolStripMenuItem1;
        private ToolStripMenuItem toolStripMenuItem2;
        private ContextMenuStrip contextMenuStripNetwork;
        private ToolStripMenuItem rescanToolStripMenuItem;
        private ImageList imageList1;
        private ContextMenuStrip contextMenuNetworkDevice;
        private ToolStripMenuItem uploadToolStripMenuItem;
        private ToolStripMenuItem downloadFromFileToolStripMenuItem;
        private ToolStripMenuItem downloadTabToolStripMenuItem;
        private ToolStripMenuItem uploadToFileToolStripMenuItem;
        private ToolStripMenuItem nonVolatileSaveToolStripMenuItem;
        private ToolStripMenuItem resetDeviceToolStripMenuItem;
        private ContextMenuStrip contextMenuLoop;
        private ToolStripMenuItem startAutoTuneToolStripMenuItem;
        private ToolStripMenuItem stopAutotuneToolStripMenuItem;
        private ToolStripMenuItem clearLimitToolStripMenuItem;
        private ToolStripMenuItem clearLoopErrorToolStripMenuItem;
        private ToolStripMenuItem viewParametersToolStripMenuItem1;
        private ToolStripMenuItem viewParametersToolStripMenuItem;
        private TableLayoutPanel tableLayoutPanel8;
        private ListBox listBoxLinkLayer;
        private ListBox listBoxQueue;
        private ListBox listBoxMonitor;
        private Panel panel18;
        private Panel panel19;
        private Label label3;
        private Panel panel20;
        private Label label8;
        private Panel panel13;
        private Panel panel11;
        private Panel panel21;
        private Label label7;
        private Panel panel22;
        private Label label4;
        private ToolStripMenuItem newDirectoryToolStripMenuItem;
        private TabControl tabControlParameterSets;
        private TabPage tabPage1;
        private StatusStrip statusStrip1;
        private ToolStripStatusLabel toolStripStatusLabel1;
        private ToolStripProgressBar toolStripProgressBar1;
        private DataGridView dataGridViewUploadedSet;
        private TableLayoutPanel tableLayoutPanel9;
        private Panel panel8;
        private Label label5;
        private TreeView treeViewFiles;
        private TreeView treeViewDevices;
        private Panel panel23;
        private Label label6;
        private ListBox listBoxConsole;
        private Button buttonClearActivityConsole;
        private Button buttonRefreshFiles;
        private TabPage tabPageSettings;
        private DataGridView dataGridViewSetup;
        private Button buttonSaveSettings;
        private System.Windows.Forms.Timer timerDebugWatch;
        private TabPage tabPageDebug;
        private DataGridView dataGridViewDebugItems;
        private DataGridViewTextBoxColumn ColumnDebugItem;
        private DataGridViewTextBoxColumn ColumnDebugValue;
        private Button buttonFullDefaults;
        private TextBox textBoxModelNumber;
        private ContextMenuStrip contextMenuStripSetParameter;
        private ToolStripMenuItem toolStripMenuItemWriteSetParameter;
        private DataGridViewTextBoxColumn ColSetupItem;
        private DataGridViewTextBoxColumn ColSetupValue;
        private TabPage tabPageOnLineEdit;
        private TableLayoutPanel tableLayoutPanel1;
        private Panel panel27;
        private TreeView treeViewOnLineEdit;
        private Panel panel28;
        private DataGridView dataGridOnLineEdit;
        private Panel panel31;
        private Panel panel32;
        private DataGridViewTextBoxColumn colParameter;
        private DataGridViewTextBoxColumn colValue;
        private DataGridViewTextBoxColumn colCoeObject;
        private DataGridViewTextBoxColumn colSubIndex;
        private DataGridViewTextBoxColumn colInstance;
        private Button buttonRescan;
        private ImageList imageListRMs;
        private Label labelSelectedDevice;
        private ListBox listBoxDevices;
        private ContextMenuStrip contextMenuStripPopEntry;
        private ToolStripMenuItem referenceSensorToolStripMenuItem;
        private ToolStripMenuItem internalResistanceToolStripMenuItem;
        private Button buttonInvokeTest;
        private TreeView treeViewTest;
        private ContextMenuStrip contextMenuOnLineEdit;
        private ToolStripMenuItem toolStripOnlineDeleteSelected;
        private Label lblExportResults;
        private TextBox tbCSVFileName;
        private Label lblExportToCSV;
        private Button btnMoveRowUp;
        private Button btnMoveRowDown;
        private Button BtnSortOnLineEdit;
        private ComboBox cbCsvFormatSelect;
        private Label lblFileFormat;
        private Button btnLoadFromFile;
        private Button btnExportToFile;
        private Button btnClearGrid;
        private Label lblRowCount;
        private Button btnDriveStatus;
        private System.Windows.Forms.Timer tmrDriveMonitor;
        private ToolStripMenuItem renumberSelectedRowsToolStripMenuItem;
        private CheckBox cbResetDrivePath;
        private ToolTip ttCbCsv;
        private ToolTip ttParams;
        private ToolStripMenuItem addSeparatorAboveCurrentRow;
        private Label lblPleaseWait;
        private TextBox tbTimeDiscovered;
        private System.Windows.Forms.Timer tmrRMAReset;
        private CheckBox cbUseDeviceAddresses;
        private System.Windows.Forms.Timer tmrModbusAddressFinder;
        private System.Windows.Forms.Timer doubleClickTimer;
        private ToolTip ttDeviceZone;
        private FileSystemWatcher fileSystemWatcher1;
        private Label lblCurrentValue;
        private ComboBox cbLocationSelector;
        private Label label1;
        private DataGridViewTextBoxColumn CipClass;
        private DataGridViewTextBoxColumn CipInstance;
        private DataGridViewTextBoxColumn CipAttribute;
        private DataGridViewTextBoxColumn CipImplicit;
        private DataGridViewTextBoxColumn Register;
        private DataGridViewTextBoxColumn Token;
        private DataGridViewTextBoxColumn Header;
        private DataGridViewTextBoxColumn Format;
        private DataGridViewTextBoxColumn Bus;
        private DataGridViewTextBoxColumn Segment;
        private DataGridViewTextBoxColumn Zone;
        private DataGridViewTextBoxColumn Class;
        private DataGridViewTextBoxColumn Instance;
        private DataGridViewTextBoxColumn Member;
        private DataGridViewTextBoxColumn RefreshCount;
        private DataGridViewTextBoxColumn Description;
        private DataGridViewTextBoxColumn ClassName;
        private DataGridViewTextBoxColumn DeviceName;
        private DataGridViewTextBoxColumn DataType;
        private DataGridViewTextBoxColumn RegisterCount;
        private DataGridViewTextBoxColumn Key;
        private DataGridViewTextBoxColumn KeyValue;
        private DataGridViewTextBoxColumn Access;
        private DataGridViewTextBoxColumn Representation;
        private DataGridViewTextBoxColumn Value;
        private DataGridViewTextBoxColumn CipSorter;
        private ToolStripMenuItem deleteSeparatorAboveCurrentRow;
        private FlowLayoutPanel flpMountButtons;
        private Label lblNorTitle;
        private ToolStripMenuItem toolStripOnlineEditSelectAllRows;
        private Button btnClearStuckMessage;
        private Button btnGenReport;
        private ToolTip ttAcquireReportBtn;
        private Label lblReportStatus;
        private System.Windows.Forms.Timer tmrBlinker;
        private CheckBox cbDisplayUnitsC;

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Win32 call that returns a volume's label, serial number, flags and file-system name for
        /// a root path such as "E:\\".
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetVolumeInformation", CharSet = CharSet.Auto)]
        private static extern bool GetVolumeInformation(string Volume, StringBuilder VolumeName, uint VolumeNameSize, out uint SerialNumber, out uint SerialNumberLength, out uint flags, StringBuilder fs, uint fs_size);

        /// <summary>
        /// Win32 call that maps a mount point such as "E:\\" to its volume GUID path. SetLastError
        /// lets Marshal.GetLastWin32Error report why it failed.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetVolumeNameForVolumeMountPoint", SetLastError = true)]
        private static extern bool GetVolumeNameForVolumeMountPoint(string lpszVolumeMountPoint, [Out] StringBuilder lpszVolumeName, int cchBufferLength);

        /// <summary>
        /// Builds every service and control binding before the message loop starts.
        /// </summary>
        public Form1() {
            startingDir = Application.StartupPath;
            imageName = startingDir + "\\image.jpg";

            // Must run before any designer control such as listBoxConsole or tabControl1 is
            // touched below.
            InitializeComponent();

            RMAUSBDevice=new List<DeviceClass> ();
            PGUSBDevice = new List<DeviceClass>();
            // Initialises the Watbus layer first and pauses, then raises the UI thread's priority
            // and asks for the RealTime process priority class.
            WatbusFactory.Init();
            Thread.Sleep(500);
            Thread.CurrentThread.Priority = ThreadPriority.Highest;
            Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.RealTime;

            // set up the refresh timer
            TimerGuiRefresh = new System.Windows.Forms.Timer();
            // 100 ms means ten refreshes per second. Enabling the timer before the queues below
            // exist is safe because a WinForms timer only ticks from the message loop, after this
            // constructor returns.
            TimerGuiRefresh.Interval = 100;
            TimerGuiRefresh.Tick += new EventHandler(TimerGuiRefresh_Tick);
            TimerGuiRefresh.Enabled = true;

            FlashConsoleQueue = new Queue<string>();
            CommsMonitorQueue = new Queue<string>();
            LinkLayerMonitorQueue = new Queue<string>();
            TransactionMonitorQueue = new Queue<string>();
            ActionMessageQueue = new Queue<string>();
            ParameterSetQueue = new Queue<DataGridViewRow>();

            listBoxConsole.Items.Clear();
            // Loads the parameter IDs used when scanning devices during setup.
            EzDictionary.Init(); // Pull in parameters IDs for set up scanning

            // The relative path resolves against the current working directory, not startingDir.
            // Any read failure, including a missing file, leaves Producers empty instead of
            // stopping start-up.
            try {
                Producers = new List<string>(System.IO.File.ReadAllLines("Producers.csv"));
            } catch {
                Producers = new List<string>();
            }

            // RemoveByKey does nothing when no page has that key. Removing a page here and again
            // under a feature flag below, as with tabPageDebug and tabPageCompare, is therefore
            // harmless.
            tabControl1.TabPages.RemoveByKey("tabDevices"); // not using this tab for now;
            tabControl1.TabPages.RemoveByKey("tabPageRate");
            tabControl1.TabPages.RemoveByKey("tabPagePower");
            tabControl1.TabPages.RemoveByKey("tabPagePortMonitor");
            tabControl1.TabPages.RemoveByKey("tabPageLineHeatEng");
            tabControl1.TabPages.RemoveByKey("tabPageLineDiag");
            tabControl1.TabPages.RemoveByKey("tabPageCompare");
            tabControl1.TabPages.RemoveByKey("tabPageLiveWatch");
            tabControl1.TabPages.RemoveByKey("tabPageAssemblies");
            tabControl1.TabPages.RemoveByKey("tabPageDebug");

            // Created relative to the working directory; CreateDirectory does nothing if the
            // folder already exists.
            if(FeatureSet.DataLogging)
                System.IO.Directory.CreateDirectory("Datalogs");

            if (FeatureSet.ProbeCal == false) {
                tabControl1.TabPages.RemoveByKey("tabPageProbeCalibration");
                tabControl1.TabPages.RemoveByKey("tabPageProbeProduction");
            }

            if (FeatureSet.Debug == false)
                tabControl1.TabPages.RemoveByKey("tabPageDebug");

            if (FeatureSet.LiveWatch == false)
                tabControl1.TabPages.RemoveByKey("tabPageLiveWatch");

            if (FeatureSet.FingerPrinting == false)
                tabControl1.TabPages.RemoveByKey("tabPageFingerPrint");

            if (FeatureSet.PowerGlide == false) {
                tabControl1.TabPages.RemoveByKey("tabPagePowerGlide");
                tabControl1.TabPages.RemoveByKey("tabPagePedestal");
            }

            if (FeatureSet.LineBrick == false)
                tabControl1.TabPages.RemoveByKey("tabPageLineBrick");

            if (FeatureSet.Setup == false) {
                tabControl1.TabPages.RemoveByKey("tabPageSetup");
                tabControl1.TabPages.RemoveByKey("tabPageAlarmSetup");
                tabControl1.TabPages.RemoveByKey("tabPageIOMap");
                tabControl1.TabPages.RemoveByKey("tabPageParameterTree");
                tabControl1.TabPages.RemoveByKey("tabPageTune");
                tabControl1.TabPages.RemoveByKey("tabPageLimits");
                tabControl1.TabPages.RemoveByKey("tabPageCompare");
                tabControl1.TabPages.RemoveByKey("tabPageAssemblies");
            }
                
            if (FeatureSet.LineHeating == false) {
                tabControl1.TabPages.RemoveByKey("tabPageLineHeating");
                tabControl1.TabPages.RemoveByKey("tabPageLineHeatSetup");
                tabControl1.TabPages.RemoveByKey("tabPageLineHeatEng");
                tabControl1.TabPages.RemoveByKey("tabPageLineHeatConfig");
            }

            ClassObjects = new ObjectSet();                                                 // must do this before parameters are displayed, 
            Devices = new List<DeviceClass>();                                              // this holds the connected devices
            TransactionManager = new TransactionManagerClass();
            WatbusPolling = new WatbusPollingEngine();
            WatbusPolling.Client = TransactionManager.WatbusClient;
            DiscoveryService = new DiscoveryServiceClass();
            // DiscoveryService receives the object set, action queue, device list and transaction
            // manager before discovery is started below.
            DiscoveryService.ObjectRef = ClassObjects;
            DiscoveryService.ActionMessages = ActionMessageQueue;
            DiscoveryService.DevicesRef = Devices;
            DiscoveryService.TransManagerRef = TransactionManager;              

            // SetupPage loads PortSettings from the startup folder. Those settings drive both the
            // legacy-address checkbox and the discovery call further down.
            SetupPage = new SetupPageMgr(startingDir);
            SetupPage.MyGrid = dataGridViewSetup;
            SetupPage.DiscoveryRef = DiscoveryService;
            cbUseDeviceAddresses.Checked = SetupPage.PortSettings.UseLegacyModbusAddresses;

            // DevicesRef is the same list as Devices, so devices added by discovery appear in this
            // tree on its next refresh.
            DeviceTreeView = new DeviceTreeViewer(true);
            DeviceTreeView.MyTreeView = treeViewDevices; // link the controls to the object.
            DeviceTreeView.MyDevicesReference = DiscoveryService.DevicesRef;
            DeviceTreeView.PopUpMenu = contextMenuNetworkDevice;
            DeviceTreeView.RequestRefresh();
            DeviceTreeView.Refresh();
                                    
            Thread.Sleep(500);
            // Discovery must start after DeviceTreeView exists, because the tree is refreshed from
            // the same device list on each GUI tick.
            DiscoveryService.StartDeviceDiscovery(SetupPage.PortSettings, startingDir);          // start discovery process
            

            Thread.Sleep(500);
            // Expanding Nodes[0] relies on PopulateTreeView having produced at least one root
            // node; indexing an empty collection throws.
            FileViewer = new FileViewerClass(treeViewFiles);
            FileViewer.PopulateTreeView();
            treeViewFiles.Nodes[0].Expand();
            

            // ParameterTabs needs the Devices list and the tab control before Initialize is
            // called.
            ParameterTabs = new ParameterTabsClass();
            ParameterTabs.Devices = Devices;							// we need to know about the devices
            ParameterTabs.MyTabs = tabControlParameterSets;			// and what tab control to update for them
            ParameterTabs.Initialize();

            // JobService uses ParameterTabs, the console list box and DiscoveryService. Form1_Load
            // depends on it for command-line jobs, so it must exist before the form loads.
            JobService = new JobServiceClass();
            JobService.ParameterTabs = ParameterTabs;                         // for downloading, uploading
            JobService.Console = listBoxConsole;                                          // for displaying results
            JobService.DiscoveryService = DiscoveryService;

            

            CellClearQueue = new Queue<DataGridViewCell>();
            CellClearTimer = new System.Windows.Forms.Timer();
            CellClearTimer.Interval = 1000;
            CellClearTimer.Enabled = true;
            CellClearTimer.Tick += new EventHandler(CellClearTimer_Tick);
            Thread.Sleep(100);
            // Network and device discovery runs after StartDeviceDiscovery has been given the port
            // settings; the setup tab is refreshed only after that.
            DiscoveryService.DiscoverNetworksAndDevices();
            Thread.Sleep(100);
            SetupPage.RefreshSetupTab();                            

            // The online editor copies the "please wait" label's text and colour as they are at
            // this point, so later designer changes to that label don't reach it.
            OnLineEditor = new OnLineParamEditorClass();
            OnLineEditor.Tree = treeViewOnLineEdit;
            OnLineEditor.Devices = Devices;
            OnLineEditor.ClassObjects = ClassObjects;
            OnLineEditor.GridView = dataGridOnLineEdit;
            OnLineEditor.TransManagerRef = TransactionManager;
            OnLineEditor.WaitString = this.lblPleaseWait.Text;
            OnLineEditor.WaitColor = this.lblPleaseWait.BackColor;
            lblCurrentValue.Text = OnLineEditor.lblCurrentValue;

            DisconnectService = new DisconnectServiceClass();
            DisconnectService.TransManagerRef = TransactionManager;

            // When a device scan finishes, DeviceScanComplete is invoked; the online editor is
            // rebuilt at that point.
            DeviceTreeView.ScanComplete = DeviceScanComplete;                         // online editor gets rebuilt when scan is done

            dataGridOnLineEdit.TopLeftHeaderCell.Value = "Row Select";
            cbCsvFormatSelect.SelectedIndex = 0;

            // Typing these columns as int makes edited values parse to numbers. Sorting then
            // orders them numerically, for example 9 before 10, instead of as text where "10"
            // precedes "9".
            dataGridOnLineEdit.Columns[CIP_SORTER_COL].ValueType = typeof(int);
            dataGridOnLineEdit.Columns[REGISTER_COL].ValueType = typeof(int);

            
            // Configured as a read-only, scrollable multiline box 350 by 300 docked to the left.
            txtStatus = new TextBox();
            txtStatus.Multiline = true;
            txtStatus.ReadOnly = true;
            txtStatus.Width = 350;
            txtStatus.Height = 300;
            txtStatus.Location = new Point(4, 512);
            txtStatus.ScrollBars = ScrollBars.Both;
            txtStatus.Dock = DockStyle.Left;        
        }

        /// <summary>
        /// Runs once when the form loads: command-line jobs, window visibility, custom device name,
        /// drive path and drive watch.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e) {
            // check command line at this point and asked for required operation.
            CommandLineArgs = (string[])Tag;
            if (CommandLineArgs == null)
                return;

            // A job needs at least two arguments: the first names the job type and the second the
            // data file, and both are passed unchanged to JobService.CommandLineJob. With a single
            // argument no job runs, but the switch checks below still apply.
            if (CommandLineArgs.Length > 1) {
                string jobType = CommandLineArgs[0];
                string jobDataFile = CommandLineArgs[1];
                JobService.CommandLineJob(jobType, jobDataFile);
            }

            // Both switches are checked in turn, so when "-h" and "-s" are given together "-s" is
            // applied last and the form ends up shown. Both are posted to run after Load: the show
            // that follows Load would undo a Hide() here.
            if (CommandLineArgs.Contains("-h")) {
                this.BeginInvoke(new MethodInvoker(this.Hide));
            }

            if (CommandLineArgs.Contains("-s")) {
                this.BeginInvoke(new MethodInvoker(this.Show));
            }

            // Only the first line is used because of the break. A line of exactly four characters
            // replaces "XXXX" here and in DiscoveryService; any other length, such as "ABC", shows
            // the message and keeps the default. An empty file skips the loop entirely.
            if (File.Exists("CustomDeviceName.txt")) {
                using (StreamReader srCustomDeviceName = new StreamReader("CustomDeviceName.txt")) {
                    while (!srCustomDeviceName.EndOfStream) {
                        String DeviceName = srCustomDeviceName.ReadLine();
                        if (DeviceName.Length != 4) {
                            MessageBox.Show("CustomDeviceName.txt must only contain 4 characters.");
                        } else {
                            CustomDeviceName = DeviceName;
                            DiscoveryService.CustomDeviceName = CustomDeviceName;
                        }
                        break;
                    }
                }
            }

            cbCsvFormatSelect.Enabled = true;
            cbLocationSelector.Enabled = true;

            // Checking cbResetDrivePath before GenerateDrivePath makes the drive path get
            // generated from a reset state.
            cbResetDrivePath.Checked = true;
            GenerateDrivePath();
            // The whole form is left disabled here; user input is blocked until Enabled is set
            // back to true.
            this.Enabled = false;

            mountedDevSerialNumbers = new List<int>();

            // Winform API USB detection. Where WMI is missing (Mono), the drive watch stays off.
            try {
                // The query asks WMI every 3 seconds for any create, delete or modify event on a
                // Win32_DiskDrive instance, so a plugged-in drive can be reported up to about 3
                // seconds late.
                WqlEventQuery query = new WqlEventQuery();
                ManagementScope scope = new ManagementScope("root\\CIMV2");
                query.EventClassName = "__InstanceOperationEvent";
                query.WithinInterval = new TimeSpan(0, 0, 3);
                query.Condition = @"TargetInstance ISA 'Win32_DiskDrive' ";
                watcher = new ManagementEventWatcher(scope, query);
                watcher.EventArrived += new EventArrivedEventHandler(Watcher_EventArrived);
                watcher.Query = query;
                // EventArrived is raised on a background thread, so Watcher_EventArrived and the
                // GetAllDriveStatus call it makes do not run on the UI thread.
                watcher.Start();
            } catch (NotImplementedException) {
            }
        }

        /// <summary>
        /// A subscription to __InstanceOperationEvent delivers its subclasses. The class-name check
        /// therefore lets creation, deletion and modification of a disk drive all trigger a
        /// drive-status refresh.
        /// </summary>
        private void Watcher_EventArrived(object sender, EventArrivedEventArgs e) {
            ManagementBaseObject instance = e.NewEvent;

            // Is this a creation, deletion or modification?
            if (instance.ClassPath.ClassName.Equals("__InstanceCreationEvent") ||
                (instance.ClassPath.ClassName.Equals("__InstanceDeletionEvent")) ||
                (instance.ClassPath.ClassName.Equals("__InstanceModificationEvent"))) {

                GetAllDriveStatus();
            }
        }

        /// <summary>
        /// Shutdown order: drop pending responses, stop jobs, stop polling, pause, drop any
        /// responses that arrived meanwhile, then stop the transaction manager before exiting the
        /// application.
        /// </summary>
        private void Form1_FormClosed(object sender, FormClosedEventArgs e) {
			// shut down the comm threads
            TransactionManager.ResponseQueue.Clear();
            JobService.Stop();
            WatbusPolling.Terminate();
            Thread.Sleep(50);
            TransactionManager.ResponseQueue.Clear();
            TransactionManager.Terminate();
            Thread.Sleep(20);
            Application.Exit();
        }                                        

        private void TimerGuiRefresh_Tick(object sender, EventArgs e) {
            // The stuck-message button is shown only while the wait label still reads "Please wait
            // while loading", giving the user a way out if loading never clears it.
            if(lblPleaseWait.Text.StartsWith("Please wait while loading")){
                btnClearStuckMessage.Visible = true;
            } else {
                btnClearStuckMessage.Visible = false;
            }
            //Check the listbox size. It is already populated.
            if (listBoxMonitor.Items.Count > 300) {  //Limiting the size of the viewed items
                while (listBoxMonitor.Items.Count > 200) {
                    listBoxMonitor.Items.RemoveAt(listBoxMonitor.Items.Count - 1);
                }           
            }

            // Each queue is locked for the whole drain, so a producer locking the same queue
            // object can't enqueue in the middle of the loop.
            lock (CommsMonitorQueue) {
                while (CommsMonitorQueue.Count > 0)
                    listBoxMonitor.Items.Insert(0, CommsMonitorQueue.Dequeue());
            }
            lock (LinkLayerMonitorQueue) {
                while (LinkLayerMonitorQueue.Count > 0)
                    listBoxLinkLayer.Items.Insert(0, LinkLayerMonitorQueue.Dequeue());
            }

            // Emptied without display, which keeps the queue from growing without bound.
            lock (FlashConsoleQueue) {
                while (FlashConsoleQueue.Count > 0)
                    FlashConsoleQueue.Dequeue();
            }

            if (DeviceTreeView != null) {
                DeviceTreeView.Refresh();                           // this will cause it to refresh the TreeView List
            }

            // Action messages are handled on the UI thread here, after the device tree refresh and
            // before the online editor's tick.
            HandleActionMessages();
            
			if(OnLineEditor != null)
                OnLineEditor.GUI_Tick();

            // The value read for a hovered instance node is shown once it arrives.
            if (OnLineEditor != null && OnLineEditor.lblCurrentValue != null)
            {
                lblCurrentValue.Text = OnLineEditor.lblCurrentValue;
                // Clearing the field after copying means each new reading updates the label once;
                // the label keeps its text until another value arrives.
                OnLineEditor.lblCurrentValue = null;
            }

            // Each device's flags and console queue are polled here because device objects are not
            // touched from this thread in any other way.
            foreach (DeviceClass d in Devices) {
                bool Refresh = false;

                if (d.RequestFileViewRefresh) {
                    d.RequestFileViewRefresh = false;
                    Refresh = true;
                }

                // The file tree is rebuilt once for each device whose flag was set, so two flagged
                // devices in one tick rebuild it twice.
                if (Refresh) {
                    FileViewer.PopulateTreeView();
                    FileViewer.MyTreeView.Nodes[0].Expand(); // populate the file view tree. Redundant if using the File menu option.
                }

                // Device console output is appended at the bottom, oldest first, unlike the
                // monitor boxes, which insert at the top.
                while (d.OutputConsole.Count > 0)
                    listBoxConsole.Items.Add(d.OutputConsole.Dequeue());
            }

            // The comparison uses the value before the increment. At 501 the test passes, the
            // counter briefly becomes 502 and is then reset to 0, so one cycle spans 502 ticks.
            if (CleaningCounter++ > 500) {
                CleaningCounter = 0;
            }
        }
        /// <summary>
        /// Tests the fault bits in a fixed priority order and shows only the first one set. For
        /// example, 0x000A (bits 0x2 and 0x8) shows "Shift Low" in red. Flags with none of the low
        /// four bits set, such as 0x0010, show "OK" in lime.
        /// </summary>
        private void SignalAlarm(uint FaultFlags, Button Btn) {

            if ((FaultFlags & 0x0001) != 0) {
                Btn.Text = "Shift High";
                Btn.BackColor = Color.Red;
            } else
                if ((FaultFlags & 0x0002) != 0) {
                    Btn.Text = "Shift Low";
                    Btn.BackColor = Color.Red;
                } else
                    if ((FaultFlags & 0x0004) != 0) {
                        Btn.Text = "Spec High";
                        Btn.BackColor = Color.Red;
                    } else
                        if ((FaultFlags & 0x0008) != 0) {
                            Btn.Text = "Spec Low";
                            Btn.BackColor = Color.Red;
                        } else {
                            Btn.Text = "OK";
                            Btn.BackColor = Color.Lime;
                        }
        }
	}
}
