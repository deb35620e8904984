/*
 * Main window of the editor. The constructor builds one TransactionManager, a polling engine that
 * shares its client, and a discovery service. It hands the same device list, object set and queues
 * to each page helper, and removes tabs that the feature flags turn off. Form1_Load handles
 * command-line switches and an optional custom device name, then starts a WMI disk-drive watcher
 * that calls GetAllDriveStatus. A 100 ms UI timer moves messages that other code queues onto the
 * list boxes, and FormClosed stops the engines in a fixed order before exiting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.IO;
using System.IO.Ports;
using System.Management;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using System.Text;

using ModbusEditor.Control;
using ModbusEditor.Data_Dictionary;
using ModbusEditor.Read_Write_Values;
using Watlow.EZZone.Watbus.Connection;

namespace ModbusEditor
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Numerically equal to the four CIP columns (indices 0 to 3) that come before
        /// REGISTER_COL.
        /// </summary>
        private const int CIP_OFFSET = 4;

        /// <summary>
        /// Positional indices into dataGridOnLineEdit's columns. The CIP columns come first; if the
        /// grid's column order changes, these numbers must change with it.
        /// </summary>
        private const int CIP_CLASS_COL = 0;
        private const int CIP_INSTANCE_COL = 1;
        private const int CIP_ATTRIBUTE_COL = 2;
        private const int CIP_IMPLICIT_COL = 3;

        /// <summary>
        /// The non-CIP columns start at 4, right after the four CIP columns.
        /// </summary>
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
        /// <summary>
        /// Last column index, 25. The constructor gives this column and REGISTER_COL an int value
        /// type.
        /// </summary>
        private const int CIP_SORTER_COL = 25;


        #region Private Member Variables

        /// <summary>
        /// Created in the constructor with Client set to TransactionManager.WatbusClient. On close
        /// it is terminated before the transaction manager is.
        /// </summary>
        private WatbusPollingEngine WatbusPolling;

        private Queue<DataGridViewCell> CellClearQueue;  // Green result cleared from this cell after n seconds.
        private System.Windows.Forms.Timer CellClearTimer;                    // Fires each n seconds.
        /// <summary>
        /// The GUI timer empties this queue under a lock on each tick and throws the contents away.
        /// </summary>
        private Queue<string> FlashConsoleQueue;
        /// <summary>
        /// Drained into listBoxMonitor by the GUI timer, with each message inserted at the top.
        /// Writers must lock the queue, as the reader does.
        /// </summary>
        private Queue<string> CommsMonitorQueue;
        /// <summary>
        /// Drained into listBoxLinkLayer under a lock, newest entries on top.
        /// </summary>
        private Queue<string> LinkLayerMonitorQueue;
        private Queue<string> TransactionMonitorQueue;
        /// <summary>
        /// Passed to DiscoveryService as its ActionMessages, so both share the same queue object.
        /// </summary>
        private Queue<string> ActionMessageQueue;
        private Queue<DataGridViewRow> ParameterSetQueue;    // For on line parameter set.

        /// <summary>
        /// One instance, shared by reference with DiscoveryService.ObjectRef and
        /// OnLineEditor.ClassObjects.
        /// </summary>
        private ObjectSet ClassObjects;
        // One and only comms client.
        private TransactionManagerClass TransactionManager;
        // Do all your comms here.
        private DiscoveryServiceClass DiscoveryService;
        // Job service thread.
        private JobServiceClass JobService;
        // On line page.
        private OnLineParamEditorClass OnLineEditor;
        // Disconnect service.
        private ModbusEditor.Services.DisconnectServiceClass DisconnectService;


        /// <summary>
        /// Built from the startup directory. It owns dataGridViewSetup, and its PortSettings drive
        /// device discovery and the legacy-address checkbox.
        /// </summary>
        SetupPageMgr SetupPage;
        // GUI refresh.
        private System.Windows.Forms.Timer TimerGuiRefresh;
        // For device tree view.
        private DeviceTreeViewer DeviceTreeView;
        // For Setup Tabs.
        private ParameterTabsClass ParameterTabs;
        // Job id that we are sleeping on.
        private int JobId;
        private int LastJobId;

        /// <summary>
        /// Advanced on every GUI tick. Because the test uses the value before the increment, it
        /// counts through 0..501 and resets on the 502nd tick, about 50 s at the nominal 100 ms
        /// interval.
        /// </summary>
        private int CleaningCounter = 0;

        // To view in-line log files.
        private FileViewerClass FileViewer;

        /// <summary>
        /// Lines of Producers.csv, one entry per line. If the read fails for any reason, the list
        /// is empty.
        /// </summary>
        private readonly List<string> Producers;
        //Device list.
        private List<DeviceClass> Devices;
        /// <summary>
        /// Created empty in the constructor, as is PGUSBDevice below.
        /// </summary>
        private List<DeviceClass> RMAUSBDevice;
        private List<DeviceClass> PGUSBDevice;

        //List of mounted device serial numbers
        List<int> mountedDevSerialNumbers;

        //Collect Command line args
        public string[] CommandLineArgs;

        //WMI watcher 
        ManagementEventWatcher watcher;

       //Bool used to determine if the serial number was found by drive label.
        private bool SerialFound = false;

        public string RMANorDrive = "";

        public DeviceClass RMANorDevice = null;

        //See was a csv file saved.
        public bool glblCsvFileSaved = false;

        IWatbusData EthernetConnection =null;
        IWatbusData UsbConnection =null;
        IWatbusData SerialConnection =null;

        // Row drag and drop.
        private Rectangle dragBoxFromMouseDown;
        private int rowIndexFromMouseDown;
        private int rowIndexOfItemUnderMouseToDrop;

        /// <summary>
        /// Set in the constructor to the startup directory plus "\\image.jpg".
        /// </summary>
        private string imageName = "";
        /// <summary>
        /// Application.StartupPath, captured in the constructor and passed to SetupPageMgr and to
        /// StartDeviceDiscovery.
        /// </summary>
        private string startingDir = "";
        private string firstClickText = "nothing";
        private int PGCount = 0;
        private int RMAPCount = 0;
        private int startUpCount = 0;
        /// <summary>
        /// Default name of four characters. Form1_Load replaces it only with a first line of
        /// CustomDeviceName.txt that is exactly four characters long.
        /// </summary>
        private string CustomDeviceName = "XXXX";

        #endregion

        #region Controls

        /// <summary>
        /// Designer container for components. The controls below are created by
        /// InitializeComponent, which the constructor calls first.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPagePortMonitor;
        private System.Windows.Forms.Timer RefreshRegisters;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ContextMenuStrip contextMeuStripWriteGrid;
        private System.Windows.Forms.ToolStripMenuItem writeValuesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem version020ToolStripMenuItem;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private System.Windows.Forms.TabPage tabDevices;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel7;
        private System.Windows.Forms.ContextMenuStrip contextMenuStripLoader;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem2;
        private System.Windows.Forms.ContextMenuStrip contextMenuStripNetwork;
        private System.Windows.Forms.ToolStripMenuItem rescanToolStripMenuItem;
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.ContextMenuStrip contextMenuNetworkDevice;
        private System.Windows.Forms.ToolStripMenuItem uploadToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem downloadFromFileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem downloadTabToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem uploadToFileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem nonVolatileSaveToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem resetDeviceToolStripMenuItem;
        private System.Windows.Forms.ContextMenuStrip contextMenuLoop;
        private System.Windows.Forms.ToolStripMenuItem startAutoTuneToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem stopAutotuneToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem clearLimitToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem clearLoopErrorToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem viewParametersToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem viewParametersToolStripMenuItem;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel8;
        private System.Windows.Forms.ListBox listBoxLinkLayer;
        private System.Windows.Forms.ListBox listBoxQueue;
        private System.Windows.Forms.ListBox listBoxMonitor;
        private System.Windows.Forms.Panel panel18;
        private System.Windows.Forms.Panel panel19;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Panel panel20;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Panel panel13;
        private System.Windows.Forms.Panel panel11;
        private System.Windows.Forms.Panel panel21;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Panel panel22;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.ToolStripMenuItem newDirectoryToolStripMenuItem;
        private System.Windows.Forms.TabControl tabControlParameterSets;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
        private System.Windows.Forms.ToolStripProgressBar toolStripProgressBar1;
        private System.Windows.Forms.DataGridView dataGridViewUploadedSet;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel9;
        private System.Windows.Forms.Panel panel8;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TreeView treeViewFiles;
        private System.Windows.Forms.TreeView treeViewDevices;
        private System.Windows.Forms.Panel panel23;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.ListBox listBoxConsole;
        private System.Windows.Forms.Button buttonClearActivityConsole;
        private System.Windows.Forms.Button buttonRefreshFiles;
        private System.Windows.Forms.TabPage tabPageSettings;
        private System.Windows.Forms.DataGridView dataGridViewSetup;
        private System.Windows.Forms.Button buttonSaveSettings;
        private System.Windows.Forms.Timer timerDebugWatch;
        private System.Windows.Forms.TabPage tabPageDebug;
        private System.Windows.Forms.DataGridView dataGridViewDebugItems;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColumnDebugItem;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColumnDebugValue;
        private System.Windows.Forms.Button buttonFullDefaults;
        private System.Windows.Forms.TextBox textBoxModelNumber;
        private System.Windows.Forms.ContextMenuStrip contextMenuStripSetParameter;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemWriteSetParameter;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColSetupItem;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColSetupValue;
        private System.Windows.Forms.TabPage tabPageOnLineEdit;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Panel panel27;
        private System.Windows.Forms.TreeView treeViewOnLineEdit;
        private System.Windows.Forms.Panel panel28;
        private System.Windows.Forms.DataGridView dataGridOnLineEdit;
        private System.Windows.Forms.Panel panel31;
        private System.Windows.Forms.Panel panel32;
        private System.Windows.Forms.DataGridViewTextBoxColumn colParameter;
        private System.Windows.Forms.DataGridViewTextBoxColumn colValue;
        private System.Windows.Forms.DataGridViewTextBoxColumn colCoeObject;
        private System.Windows.Forms.DataGridViewTextBoxColumn colSubIndex;
        private System.Windows.Forms.DataGridViewTextBoxColumn colInstance;
        private System.Windows.Forms.Button buttonRescan;
        private System.Windows.Forms.ImageList imageListRMs;
        private System.Windows.Forms.Label labelSelectedDevice;
        private System.Windows.Forms.ListBox listBoxDevices;
        private System.Windows.Forms.ContextMenuStrip contextMenuStripPopEntry;
        private System.Windows.Forms.ToolStripMenuItem referenceSensorToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem internalResistanceToolStripMenuItem;
        private System.Windows.Forms.Button buttonInvokeTest;
        private System.Windows.Forms.TreeView treeViewTest;
        private System.Windows.Forms.ContextMenuStrip contextMenuOnLineEdit;
        private System.Windows.Forms.ToolStripMenuItem toolStripOnlineDeleteSelected;
        private System.Windows.Forms.Label lblExportResults;
        private System.Windows.Forms.TextBox tbCSVFileName;
        private System.Windows.Forms.Label lblExportToCSV;
        private System.Windows.Forms.Button btnMoveRowUp;
        private System.Windows.Forms.Button btnMoveRowDown;
        private System.Windows.Forms.Button BtnSortOnLineEdit;
        private System.Windows.Forms.ComboBox cbCsvFormatSelect;
        private System.Windows.Forms.Label lblFileFormat;
        private System.Windows.Forms.Button btnLoadFromFile;
        private System.Windows.Forms.Button btnExportToFile;
        private System.Windows.Forms.Button btnClearGrid;
        private System.Windows.Forms.Label lblRowCount;
        private System.Windows.Forms.Button btnDriveStatus;
        private System.Windows.Forms.Timer tmrDriveMonitor;
        private System.Windows.Forms.ToolStripMenuItem renumberSelectedRowsToolStripMenuItem;
        private System.Windows.Forms.CheckBox cbResetDrivePath;
        private System.Windows.Forms.ToolTip ttCbCsv;
        private System.Windows.Forms.ToolTip ttParams;
        private System.Windows.Forms.ToolStripMenuItem addSeparatorAboveCurrentRow;
        private System.Windows.Forms.Label lblPleaseWait;
        private System.Windows.Forms.TextBox tbTimeDiscovered;
        private System.Windows.Forms.Timer tmrRMAReset;
        private System.Windows.Forms.CheckBox cbUseDeviceAddresses;
        private System.Windows.Forms.Timer tmrModbusAddressFinder;
        private System.Windows.Forms.Timer doubleClickTimer;
        private System.Windows.Forms.ToolTip ttDeviceZone;
        private System.IO.FileSystemWatcher fileSystemWatcher1;
        private System.Windows.Forms.Label lblCurrentValue;
        private System.Windows.Forms.ComboBox cbLocationSelector;
        private System.Windows.Forms.Label label1;
        /// <summary>
        /// Column objects of the on-line edit grid. The *_COL constants address them by position,
        /// not by these field names.
        /// </summary>
        private System.Windows.Forms.DataGridViewTextBoxColumn CipClass;
        private System.Windows.Forms.DataGridViewTextBoxColumn CipInstance;
        private System.Windows.Forms.DataGridViewTextBoxColumn CipAttribute;
        private System.Windows.Forms.DataGridViewTextBoxColumn CipImplicit;
        private System.Windows.Forms.DataGridViewTextBoxColumn Register;
        private System.Windows.Forms.DataGridViewTextBoxColumn Token;
        private System.Windows.Forms.DataGridViewTextBoxColumn Header;
        private System.Windows.Forms.DataGridViewTextBoxColumn Format;
        private System.Windows.Forms.DataGridViewTextBoxColumn Bus;
        private System.Windows.Forms.DataGridViewTextBoxColumn Segment;
        private System.Windows.Forms.DataGridViewTextBoxColumn Zone;
        private System.Windows.Forms.DataGridViewTextBoxColumn Class;
        private System.Windows.Forms.DataGridViewTextBoxColumn Instance;
        private System.Windows.Forms.DataGridViewTextBoxColumn Member;
        private System.Windows.Forms.DataGridViewTextBoxColumn RefreshCount;
        private System.Windows.Forms.DataGridViewTextBoxColumn Description;
        private System.Windows.Forms.DataGridViewTextBoxColumn ClassName;
        private System.Windows.Forms.DataGridViewTextBoxColumn DeviceName;
        private System.Windows.Forms.DataGridViewTextBoxColumn DataType;
        private System.Windows.Forms.DataGridViewTextBoxColumn RegisterCount;
        private System.Windows.Forms.DataGridViewTextBoxColumn Key;
        private System.Windows.Forms.DataGridViewTextBoxColumn KeyValue;
        private System.Windows.Forms.DataGridViewTextBoxColumn Access;
        private System.Windows.Forms.DataGridViewTextBoxColumn Representation;
        private System.Windows.Forms.DataGridViewTextBoxColumn Value;
        private System.Windows.Forms.DataGridViewTextBoxColumn CipSorter;
        private System.Windows.Forms.ToolStripMenuItem deleteSeparatorAboveCurrentRow;
        private System.Windows.Forms.FlowLayoutPanel flpMountButtons;
        private System.Windows.Forms.Label lblNorTitle;
        private System.Windows.Forms.ToolStripMenuItem toolStripOnlineEditSelectAllRows;
        private System.Windows.Forms.Button btnClearStuckMessage;
        private System.Windows.Forms.Button btnGenReport;
        private System.Windows.Forms.ToolTip ttAcquireReportBtn;

        #endregion

        #region Methods

        //get serial number by name, value method copied from kernel32.dll
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        static extern bool GetVolumeInformation(string Volume,
                                                StringBuilder VolumeName, uint VolumeNameSize,
                                                out uint SerialNumber, out uint SerialNumberLength,
                                                out uint flags, StringBuilder fs, uint fs_size);

        //get drive label by drive name
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GetVolumeNameForVolumeMountPoint(string lpszVolumeMountPoint, [Out] StringBuilder lpszVolumeName, int cchBufferLength);

        #endregion


        #region Construction/Destruction
        /// <summary>
        /// Runs on the UI thread before the message loop starts. It wires every service to shared
        /// objects, and the list and queues it creates are handed out by reference, not copied.
        /// </summary>
        public Form1()
        {

            // Read first because imageName and SetupPageMgr both depend on it.
            startingDir = Application.StartupPath;
            imageName = startingDir + "\\image.jpg";

            // Has to come before any control is used: listBoxConsole, tabControl1, the grids and
            // the labels are all created here.
            InitializeComponent();

            RMAUSBDevice = new List<DeviceClass>();
            PGUSBDevice = new List<DeviceClass>();

            // Called before the transaction manager and the polling engine are created below.
            WatbusFactory.Init();

            // First of five fixed pauses in this constructor: 500 + 500 + 500 + 100 + 100 = 1700
            // ms, during which the UI thread is blocked.
            Thread.Sleep(500);

            // Set the priority of the thread to "Highest"
            Thread.CurrentThread.Priority = System.Threading.ThreadPriority.Highest;
            // Set the priority of the process to "Real-Time"
            System.Diagnostics.Process.GetCurrentProcess().PriorityClass = System.Diagnostics.ProcessPriorityClass.RealTime;

            // Setup the GUI timer.
            TimerGuiRefresh = new System.Windows.Forms.Timer();
            // Every 100 ms the tick drains the message queues and refreshes the tree view, on the
            // UI thread.
            TimerGuiRefresh.Interval = 100;
            TimerGuiRefresh.Tick += new System.EventHandler(TimerGuiRefresh_Tick);
            TimerGuiRefresh.Enabled = true;

            // Queues that connect to the GUI.
            FlashConsoleQueue = new Queue<string>();
            // These queues are filled by non-UI code and read only by TimerGuiRefresh_Tick, which
            // locks each one while draining it.
            CommsMonitorQueue = new Queue<string>();
            LinkLayerMonitorQueue = new Queue<string>();
            TransactionMonitorQueue = new Queue<string>();
            ActionMessageQueue = new Queue<string>();
            ParameterSetQueue = new Queue<DataGridViewRow>();

            // Clear all grids and queues.
            listBoxConsole.Items.Clear();

            // Get our summary view data from a csv file.
            EzDictionary.Init();

            // Get our producers list
            try
            {
                // The relative path resolves against the process working directory, not
                // startingDir. Any exception, such as a missing file, falls through to the empty
                // list below.
                Producers = new List<string>(File.ReadAllLines("Producers.csv"));
            }
            catch
            {
                Producers = new List<string>();
            }

            //Remove unused tabs so we don't see them.
            tabControl1.TabPages.RemoveByKey("tabDevices");
            // These keys are removed no matter which feature flags are set. RemoveByKey does
            // nothing when the key is absent, so the repeat removals of the same keys further down
            // have no further effect.
            tabControl1.TabPages.RemoveByKey("tabPageRate");
            tabControl1.TabPages.RemoveByKey("tabPagePower");
            tabControl1.TabPages.RemoveByKey("tabPagePortMonitor");

            tabControl1.TabPages.RemoveByKey("tabPageLineHeatEng");  //Line Heat tab
            tabControl1.TabPages.RemoveByKey("tabPageLineDiag");  //Line Heat tab
            tabControl1.TabPages.RemoveByKey("tabPageCompare");
            tabControl1.TabPages.RemoveByKey("tabPageLiveWatch");
            tabControl1.TabPages.RemoveByKey("tabPageAssemblies");
            tabControl1.TabPages.RemoveByKey("tabPageDebug");

            // Relative to the working directory. CreateDirectory does nothing if Datalogs already
            // exists.
            if (Services.FeatureSet.DataLogging)
               Directory.CreateDirectory("Datalogs");

            // Only show the probe calibration tabs if the feature is enabled.
            if (!Services.FeatureSet.ProbeCal)
            {
                // Probe calibration and production pages are shown only when ProbeCal is on.
                tabControl1.TabPages.RemoveByKey("tabPageProbeCalibration");
                tabControl1.TabPages.RemoveByKey("tabPageProbeProduction");
            }

            // Only show the Debug tab if the feature is enabled.
            if (!Services.FeatureSet.Debug)
                tabControl1.TabPages.RemoveByKey("tabPageDebug");

            // Deselect the LiveWatch tab if not chosen by normal feature selection system.
            if (!Services.FeatureSet.LiveWatch)
                tabControl1.TabPages.RemoveByKey("tabPageLiveWatch");

            // Each flag below hides the page or pages that belong to that feature.
            if (!Services.FeatureSet.FingerPrinting)
                tabControl1.TabPages.RemoveByKey("tabPageFingerPrint");

            if (!Services.FeatureSet.PowerGlide)
            {
                tabControl1.TabPages.RemoveByKey("tabPagePowerGlide");
                tabControl1.TabPages.RemoveByKey("tabPagePedestal");
            }

            if (!Services.FeatureSet.LineBrick)
                tabControl1.TabPages.RemoveByKey("tabPageLineBrick");
            
            // When Setup is off, every setup-related page goes, including two that are already
            // removed above.
            if (!Services.FeatureSet.Setup)
            {
                tabControl1.TabPages.RemoveByKey("tabPageSetup");
                tabControl1.TabPages.RemoveByKey("tabPageAlarmSetup");
                tabControl1.TabPages.RemoveByKey("tabPageIOMap");
                tabControl1.TabPages.RemoveByKey("tabPageParameterTree");
                tabControl1.TabPages.RemoveByKey("tabPageTune");
                tabControl1.TabPages.RemoveByKey("tabPageLimits");
                tabControl1.TabPages.RemoveByKey("tabPageCompare");
                tabControl1.TabPages.RemoveByKey("tabPageAssemblies");                
            }

            // When LineHeating is off, all four line-heat pages are removed.
            if (!Services.FeatureSet.LineHeating)
            {
                tabControl1.TabPages.RemoveByKey("tabPageLineHeating");
                tabControl1.TabPages.RemoveByKey("tabPageLineHeatSetup");
                tabControl1.TabPages.RemoveByKey("tabPageLineHeatEng");  //Line Heat tab
                tabControl1.TabPages.RemoveByKey("tabPageLineHeatConfig");  //Line Heat tab
            }

            // Our global object describing protocol.
            ClassObjects = new ObjectSet();

            // The place to receive device info.
            Devices = new List<DeviceClass>();

            // Start comm engine.
            TransactionManager = new TransactionManagerClass();

            // Start watbus polling engine, link to comm client.
            WatbusPolling = new WatbusPollingEngine();
            // The polling engine sends through the transaction manager's own client. That is why
            // FormClosed terminates polling before the transaction manager.
            WatbusPolling.Client = TransactionManager.WatbusClient;

            // Start discover service.
            DiscoveryService = new DiscoveryServiceClass();
            // Lists and queues are passed as references, so devices that discovery adds to Devices
            // are the same objects that the tree view, ParameterTabs, OnLineEditor and the GUI
            // timer read.
            DiscoveryService.ObjectRef = ClassObjects;
            DiscoveryService.ActionMessages = ActionMessageQueue;
            DiscoveryService.DevicesRef = Devices;
            DiscoveryService.TransManagerRef = TransactionManager;

            // Initialize our Setup Page manager.
            SetupPage = new SetupPageMgr(startingDir);
            // Binds the setup grid and gives the page access to discovery. RefreshSetupTab is
            // called later, after discovery has been started.
            SetupPage.MyGrid = dataGridViewSetup;
            SetupPage.DiscoveryRef = DiscoveryService;
            cbUseDeviceAddresses.Checked = SetupPage.PortSettings.UseLegacyModbusAddresses;  // Doing this twice causes different defaults.  Fine.

            // Device Tree Viewer
            DeviceTreeView = new DeviceTreeViewer(true);
            // MyDevicesReference is DiscoveryService.DevicesRef, which is the same Devices list
            // created above.
            DeviceTreeView.MyTreeView = treeViewDevices;
            DeviceTreeView.MyDevicesReference = DiscoveryService.DevicesRef;
            DeviceTreeView.PopUpMenu = contextMenuNetworkDevice;
            // Asks for a rebuild and then runs Refresh right away. The GUI timer also calls
            // Refresh on every tick.
            DeviceTreeView.RequestRefresh();
            DeviceTreeView.Refresh();

            // Pause to let the tree get built.
            Thread.Sleep(500);

            // Discover network and devices.
            DiscoveryService.StartDeviceDiscovery(SetupPage.PortSettings, startingDir);
            // Pause to let the tree get built.
            Thread.Sleep(500);
            // Tree view for file viewer.
            FileViewer = new FileViewerClass(treeViewFiles);
            // Populate the tree viewer with the directory names and files.
            FileViewer.PopulateTreeView();
            // Expand the root directory.
            treeViewFiles.Nodes[0].Expand();
            // Initialize param tabs and structures.
            ParameterTabs = new ParameterTabsClass();
            // Gets the shared Devices list and the parameter tab control before Initialize runs.
            ParameterTabs.Devices = Devices;
            ParameterTabs.MyTabs = tabControlParameterSets;
            ParameterTabs.Initialize();

            // Job service
            JobService = new JobServiceClass();
            // Uses ParameterTabs, the activity console and discovery. FormClosed stops it.
            JobService.ParameterTabs = ParameterTabs;
            JobService.Console = listBoxConsole;
            JobService.DiscoveryService = DiscoveryService;

            //Timer to clear green 'passed' cells
            CellClearQueue = new Queue<DataGridViewCell>();
            // Ticks every 1000 ms to clear the green result cells queued in CellClearQueue.
            CellClearTimer = new System.Windows.Forms.Timer();
            CellClearTimer.Interval = 1000;  // One second intervals.
            CellClearTimer.Enabled = true;
            CellClearTimer.Tick += CellClearTimer_Tick;

            // Pause to allow device discovery
            Thread.Sleep(100);

            // Called after StartDeviceDiscovery. The 100 ms pauses on either side are fixed delays
            // only.
            DiscoveryService.DiscoverNetworksAndDevices();

            // Pause to allow device discovery to complete
            Thread.Sleep(100);

            // Status of SetUp Page.
            SetupPage.RefreshSetupTab();

            // Grid for online edit page
            OnLineEditor = new OnLineParamEditorClass();
            // The on-line editor shares the device list, class objects and transaction manager.
            // The GUI timer calls its GUI_Tick on each tick.
            OnLineEditor.Tree = treeViewOnLineEdit;
            OnLineEditor.Devices = Devices;
            OnLineEditor.ClassObjects = ClassObjects;
            OnLineEditor.GridView = dataGridOnLineEdit;
            OnLineEditor.TransManagerRef = TransactionManager;
            // Copies the label's designer text and colour so the editor can restore the "please
            // wait" look.
            OnLineEditor.WaitString = lblPleaseWait.Text;
            OnLineEditor.WaitColor = lblPleaseWait.BackColor;

            // The label text is taken from the editor rather than set in the designer.
            lblCurrentValue.Text = OnLineEditor.lblCurrentValue;

            // Disconnect Service
            DisconnectService = new ModbusEditor.Services.DisconnectServiceClass();
            // Shares the single transaction manager with the other services.
            DisconnectService.TransManagerRef = TransactionManager;
            // Inform tree viewer of the ScanCompleted Method to call when done.
            DeviceTreeView.ScanComplete = DeviceScanComplete;

            // Caption shown in the grid's row-header corner.
            dataGridOnLineEdit.TopLeftHeaderCell.Value = "Row Select";

            // Requires the combo box to have at least one item; setting index 0 on an empty list
            // throws.
            cbCsvFormatSelect.SelectedIndex = 0;

            // Grid edits are parsed to int for these two columns. Ints compare numerically, so 9
            // sorts before 10, whereas as strings "10" would come first.
            dataGridOnLineEdit.Columns[CIP_SORTER_COL].ValueType = typeof(int);
            dataGridOnLineEdit.Columns[REGISTER_COL].ValueType = typeof(int);
        }
        #endregion

        #region Form Event

        /// <summary>
        /// Command-line arguments arrive through Tag as a string array; a Tag of any other non-null
        /// type would fail the cast.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            CommandLineArgs = (string[])this.Tag;

            // With a null Tag the method returns here. The custom name, drive path, form lock and
            // USB watcher below are then all skipped.
            if (CommandLineArgs == null) return;

            // Needs at least two arguments: the first is the action and the second is the file.
            // For example, "upload x.csv" calls CommandLineJob("upload", "x.csv").
            if (CommandLineArgs.Length > 1)
            {
                string action = CommandLineArgs[0];
                string file = CommandLineArgs[1];

                JobService.CommandLineJob(action, file);
            }

            // Both are posted to run after Load: the show that follows Load would undo a Hide() here.
            if (CommandLineArgs.Contains("-h"))
            {
                // Contains is an exact, case-sensitive element match, so "-H" does not count.
                BeginInvoke(new MethodInvoker(Hide));
            }

            // Checked after "-h". If both switches are given, Hide is posted first and Show
            // second, so the window ends up visible.
            if (CommandLineArgs.Contains("-s"))
            {
                BeginInvoke(new MethodInvoker(Show));
            }

            // Relative to the working directory. Only the first line is read, because the loop
            // always breaks after one pass; an empty file leaves "XXXX" unchanged.
            if (System.IO.File.Exists("CustomDeviceName.txt"))
            {
                StreamReader rdr = new StreamReader("CustomDeviceName.txt");
                while (!rdr.EndOfStream)
                {
                    string cdn = rdr.ReadLine();
                    // "ABCD" is accepted. "ABC" or "ABCDE" shows the message and keeps the current
                    // name.
                    if (cdn.Length != 4)
                    {
                        MessageBox.Show("CustomDeviceName.txt must only contain 4 characters.");
                    }
                    else
                    {
                        CustomDeviceName = cdn;
                        // Discovery keeps its own copy of the string, so later changes to
                        // CustomDeviceName do not reach it.
                        DiscoveryService.CustomDeviceName = CustomDeviceName;
                    }
                    break;
                }
                rdr.Close();
            }

            cbCsvFormatSelect.Enabled = true;
            cbLocationSelector.Enabled = true;
            // Checked before GenerateDrivePath runs, so that call sees the checkbox already set.
            cbResetDrivePath.Checked = true;
            GenerateDrivePath();

            //Lock the form while NOR loads
            this.Enabled = false;

            

            //List of mounted devices
            mountedDevSerialNumbers = new List<int>();

            //Set up triggers for events
            WqlEventQuery query = new WqlEventQuery();
            // WMI namespace that holds the Win32 hardware classes.
            ManagementScope scope = new ManagementScope("root\\CIMV2");

            //Set quiery for USB events
            query.EventClassName = "__InstanceOperationEvent";
            // WMI polls for disk-drive instance changes at this 3 s interval, so a plug or unplug
            // can be reported up to about 3 s late.
            query.WithinInterval = new TimeSpan(0, 0, 3);
            // Only disk-drive instances raise events, covering creation, deletion and
            // modification, because the event class is __InstanceOperationEvent.
            query.Condition = @"TargetInstance ISA 'Win32_DiskDrive' ";

            // The handler is attached before Start, so the first event is not missed.
            watcher = new ManagementEventWatcher(scope, query);

            //Set USB event watcher
            watcher.EventArrived += new EventArrivedEventHandler(Watcher_EventArrived);


            // The same query object that was given to the constructor.
            watcher.Query = query;
            // ManagementEventWatcher raises EventArrived on a background thread, not the UI
            // thread, so GetAllDriveStatus runs off the UI thread.
            watcher.Start();
        }

        /// <summary>
        /// Any plug, unplug or property change of a disk drive triggers a full rescan with
        /// GetAllDriveStatus.
        /// </summary>
        private void Watcher_EventArrived(object sender, EventArrivedEventArgs e)
        {
            ManagementBaseObject obj = e.NewEvent;

            // These are the three subclasses of __InstanceOperationEvent, so any event delivered
            // by the query above passes this test.
            if (obj.ClassPath.ClassName.Equals("__InstanceCreationEvent") ||
                obj.ClassPath.ClassName.Equals("__InstanceDeletionEvent") ||
                obj.ClassPath.ClassName.Equals("__InstanceModificationEvent"))
            {
                GetAllDriveStatus();
            }
        }

        /// <summary>
        /// Shutdown order matters: jobs stop first, polling is terminated and given 50 ms to drain,
        /// then pending responses are cleared again. The transaction manager's link thread is ended
        /// last, with 20 ms for the port to close, and Application.Exit ends the message loop.
        /// </summary>
        private void Form1_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Clear the transmit queue.
            TransactionManager.ResponseQueue.Clear();
            // Stop the job engine.
            JobService.Stop();
            // Stop the polling engine.
            WatbusPolling.Terminate();
            // Give polling engine some time to process the remaining commands.
            Thread.Sleep(50);
            // Clear the transmit queue to stop wasting time.
            TransactionManager.ResponseQueue.Clear();
            // Stop the link layer thread.
            TransactionManager.Terminate();
            // Sleep to give it time to close the port.
            Thread.Sleep(20);
            // Kill this program
            Application.Exit();
        }

        #endregion Form Event

        #region GUI Timer

        /// <summary>
        /// Runs every 100 ms on the UI thread. It empties queues that other threads fill, refreshes
        /// the device tree, and moves each device's console output to the activity list.
        /// </summary>
        private void TimerGuiRefresh_Tick(object sender, EventArgs e)
        {

            // Evaluated on every tick, so the button appears as soon as the label shows the
            // loading text and hides again once the text changes.
            if (lblPleaseWait.Text.StartsWith("Please wait while loading"))
            {
                btnClearStuckMessage.Visible = true;
            }
            else
            {
                btnClearStuckMessage.Visible = false;
            }

            // Clean up monitor output.
            if (listBoxMonitor.Items.Count > 300)
            {
                // Trim with hysteresis: it starts only above 300 and stops at 200. For example,
                // 301 items lose the last 101, which are the oldest because new items go in at
                // index 0. Trimming happens before this tick's inserts, so the list can briefly
                // hold more than 300.
                while (listBoxMonitor.Items.Count > 200)
                {
                    listBoxMonitor.Items.RemoveAt(listBoxMonitor.Items.Count - 1);
                }
            }
            // Display new activity messages.
            lock (CommsMonitorQueue)
            {
                // Items are dequeued oldest first and each is inserted at index 0. A batch A, B
                // therefore shows B above A, so the newest is on top.
                while (CommsMonitorQueue.Count > 0)
                {
                    listBoxMonitor.Items.Insert(0, CommsMonitorQueue.Dequeue());
                }
            }

            // Same top-insert pattern as the monitor list, but this list is never trimmed.
            lock (LinkLayerMonitorQueue)
            {
                while (LinkLayerMonitorQueue.Count > 0)
                {
                    listBoxLinkLayer.Items.Insert(0, LinkLayerMonitorQueue.Dequeue());
                }
            }

            // Contents are discarded, which keeps the queue from growing.
            lock (FlashConsoleQueue)
            {
                while (FlashConsoleQueue.Count > 0)
                {
                    FlashConsoleQueue.Dequeue();
                }
            }

            // OK. Make sure it gets rebuilt.
            if (DeviceTreeView != null)
            {
                // Rebuilds the device tree view on every tick.
                DeviceTreeView.Refresh();
            }

            // Show everything
            HandleActionMessages();

            // The null check guards the call until OnLineEditor exists.
            if (OnLineEditor != null)
                OnLineEditor.GUI_Tick();

            //Check for setup page request
            foreach (DeviceClass dev in Devices)
            {
                // Check for file view refresh.
                bool FileViewBuildRequired = false;
                // The request flag is cleared before the rebuild, so one request causes one
                // rebuild.
                if (dev.RequestFileViewRefresh == true)
                {
                    dev.RequestFileViewRefresh = false;
                    FileViewBuildRequired = true;
                }
                // The flag is per device, so if two devices request a refresh in the same tick,
                // the file tree is rebuilt twice.
                if (FileViewBuildRequired == true)
                {
                    // Move all processing to the tree view class.
                    FileViewer.PopulateTreeView();
                    FileViewer.MyTreeView.Nodes[0].Expand();
                }

                //Process local outputs
                while (dev.OutputConsole.Count > 0)
                {
                    // Appended at the bottom, unlike the monitor lists. This queue is read without
                    // a lock.
                    string dout = dev.OutputConsole.Dequeue();
                    listBoxConsole.Items.Add(dout);
                }

            }

            // Clean
            if (CleaningCounter++ > 500)
            {
                // Resetting the counter is the only action taken when it reaches its limit.
                CleaningCounter = 0;
            }
        }
        #endregion GUI Timer

        #region Methods

        /// <summary>
        /// Shows only the lowest set fault bit: 1 is Shift High, 2 Shift Low, 4 Spec High, 8 Spec
        /// Low. For example, FaultFlags 6 (bits 2 and 4) shows "Shift Low". Higher bits alone, such
        /// as 16, show a lime "OK".
        /// </summary>
        private void SignalAlarm(uint FaultFlags, Button Btn)
        {
            if ((FaultFlags & 1u) != 0)
            {
                Btn.Text = "Shift High";
                Btn.BackColor = Color.Red;
            }
            else if ((FaultFlags & 2u) != 0)
            {
                Btn.Text = "Shift Low";
                Btn.BackColor = Color.Red;
            }
            else if ((FaultFlags & 4u) != 0)
            {
                Btn.Text = "Spec High";
                Btn.BackColor = Color.Red;
            }
            else if ((FaultFlags & 8u) != 0)
            {
                Btn.Text = "Spec Low";
                Btn.BackColor = Color.Red;
            }
            else
            {
                Btn.Text = "OK";
                Btn.BackColor = Color.Lime;
            }
        }

        /// <summary>
        /// Returns false as soon as any device in Devices is an "RMAP" on "WatbusEthernet" at the
        /// same DeviceInfo.Location. It returns true otherwise, including when Devices is empty.
        /// </summary>
        private bool DeviceNotOnRMAIp(DeviceClass Device)
        {
            //Check list of Devices to see if an IP address has been discovered
            foreach (DeviceClass dev in Devices)
            {
                // Plain string equality, which is ordinal and case-sensitive. If Device is itself
                // in Devices and matches all three tests, the method returns false for it.
                if (dev.Type == "RMAP" &&
                    dev.ConnectionType == "WatbusEthernet" &&
                    dev.DeviceInfo.Location == Device.DeviceInfo.Location)
                {
                    return false;
                }
            }
            return true;
        }

        #endregion
    }     
}
