/*
 * Builds a tab page that shows one device's parameters in a grid, with a file-name strip and an
 * upload/download progress strip above it, and hides grid rows by object range, read-only access
 * and instance. The constructor assembles the layout through the Build methods while
 * BuildInProgress holds off filtering. Check-list changes only set FilterRequested. A 500 ms timer
 * then runs RefreshGridPerFilter and clears the flag, so a burst of changes costs one pass.
 * Filtering relies on each row's Tag holding a ParameterClass, which ParameterTabsClass.BuildPage
 * sets when it fills the grid.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace ModbusEditor
{
    /// <summary>
    /// One page per device: the grid rows mirror the parameters of MyParameterSet, and the filter
    /// check lists decide which of those rows are visible.
    /// </summary>
    public class ParameterTabControlClass : TabPage
    {
        /// <summary>
        /// The device that the save-to-non-volatile click sends its command to; it must be assigned
        /// before that button handler runs, as ParameterTabsClass.Initialize does.
        /// </summary>
        public DeviceClass MyDevice;
        /// <summary>
        /// Source of the grid rows and of the file name shown in labelFileName;
        /// ParameterTabsClass.BuildPage reads it without a null check, so it must be set before a
        /// build.
        /// </summary>
        public ParameterSetClass MyParameterSet;

        public TableLayoutPanel LayoutPanel;
        public DataGridView Grid;

        public TableLayoutPanel StatusStripPanel;
        public Panel ButtonStrip;
        public Label labelFileName;
        public Button SaveNvButton;
        public Button ResetDeviceButton;

        public TableLayoutPanel RightSidePanel;
        public CheckedListBox ObjectsCheckList;
        public CheckedListBox InstancesCheckList;
        public Button ApplyFilterButton;
        public Label UploadStatusLabel;
        public Label DownloadStatusLabel;
        public Label DownloadProgressLabel;
        public Label UploadProgressLabel;
        public ProgressBar UploadProgressBar;
        public ProgressBar DownloadProgressBar;
        public ModelNumberDecoderClass ModelNumberDecoder;
        /// <summary>
        /// Polls FilterRequested every 500 ms, so filtering runs on the UI thread and not inside
        /// the check-list events.
        /// </summary>
        Timer RefreshTimer;

        /// <summary>
        /// Index of the last clicked object item, used to detect a second click on the same item;
        /// -1 means no click yet.
        /// </summary>
        int LastObjectClickIndex = -1;
        int LastInstanceClickIndex = -1;

        /// <summary>
        /// While true, RefreshGridPerFilter returns at once; the constructor sets it during layout
        /// so no filter pass runs on half-built controls.
        /// </summary>
        public bool BuildInProgress;
        /// <summary>
        /// Set by the ItemCheck handlers and cleared by the timer after a filter pass; setting it
        /// again before a tick still leads to only one pass.
        /// </summary>
        public bool FilterRequested;

        public ParameterTabControlClass()
        {
            // Filtering stays blocked until the last line of the constructor clears this flag.
            BuildInProgress = true;
            RefreshTimer = new Timer();
            RefreshTimer.Interval = 500;
            RefreshTimer.Tick+=new EventHandler(RefreshTimer_Tick);
            RefreshTimer.Enabled = true;

            ModelNumberDecoder = new ModelNumberDecoderClass();
            LayoutPanel = new TableLayoutPanel();
            this.Controls.Add(LayoutPanel);
            LayoutPanel.Dock = DockStyle.Fill;
            LayoutPanel.AllowDrop = true;
            // Three rows: 25 px for the file-name strip, 20 px for the progress strip, and the
            // rest for the grid, matching the cell positions used below.
            LayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 25)); 
            LayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 20)); 
            LayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100));

            LayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));

            // The controls must exist before they are placed in the layout cells below, so the
            // Build calls come first.
            BuildStatusStrip();
            BuildGridControl();
            BuildButtonStrip();
            
            LayoutPanel.Controls.Add(ButtonStrip, 0, 0);
            LayoutPanel.Controls.Add(StatusStripPanel, 0, 1);
            LayoutPanel.Controls.Add(Grid, 0, 2);

            BuildInProgress = false;
            FilterRequested = false;
        }

        public void RefreshFilterSettings()
        {
        }


        /// <summary>
        /// Shows a row only when its instance is checked, its CoE index falls in a checked object
        /// range, and it is not hidden as read-only. Rows without a ParameterClass tag are always
        /// hidden. It reads ObjectsCheckList and InstancesCheckList, which BuildFilterBox creates.
        /// </summary>
        void RefreshGridPerFilter()
        {
            if (this.BuildInProgress)
                return;
            ParameterClass MyParameter;
            bool Instance;
            bool Object;
            bool Visible;
            // The loop stops one short of Rows.Count, which skips the last row; with the grid's
            // default AllowUserToAddRows that row is the empty new-row placeholder.
            for (int i = 0; i < Grid.Rows.Count-1; i++)
            {
                DataGridViewRow MyRow = Grid.Rows[i];
                if (MyRow.Tag is ParameterClass)
                {
                    MyParameter = (ParameterClass)MyRow.Tag;
                    // Instances are 1-based and list items 0-based: instance 3 reads item index 2,
                    // labelled "3". An instance outside 1 to 48 has no item, so GetItemCheckState
                    // throws.
                    if (InstancesCheckList.GetItemCheckState(MyParameter.Instance - 1) == CheckState.Checked)
                        Instance = true;
                    else
                        Instance = false;
                    // Only an exact Access of "R" is hidden; "RW" stays visible. The label strings
                    // in this method must match the item texts in BuildFilterBox exactly, or the
                    // filter never matches.
                    if (ObjectsCheckList.CheckedItems.Contains("Hide Read Only (R)") && MyParameter.Access=="R")
                        Visible = false;
                    else
                        Visible = true;
                    // Masking with 0xF000 keeps the top hex digit: 0x2A05 & 0xF000 = 0x2000, so it
                    // falls under Vendor Inputs. The chain stops at the first match, so together
                    // the tests act as an OR over the checked ranges. Indexes in no listed range,
                    // such as 0x9000 or 0x5123, never show.
                    if (ObjectsCheckList.CheckedItems.Contains("0x1000 Device Info") && ((MyParameter.CoeIndex & 0xF000) == 0x1000))
                        Object = true;
                    else if (ObjectsCheckList.CheckedItems.Contains("0x2000 Vendor Inputs") && ((MyParameter.CoeIndex & 0xF000) == 0x2000))
                        Object = true;
                    else if (ObjectsCheckList.CheckedItems.Contains("0x3000 Vendor Output") && ((MyParameter.CoeIndex & 0xF000) == 0x3000))
                        Object = true;
                    else if (ObjectsCheckList.CheckedItems.Contains("0x4000 Talvevan Mapping") && ((MyParameter.CoeIndex & 0xF001) == 0x4000))
                        Object = true;
                    else if (ObjectsCheckList.CheckedItems.Contains("0x4001 Talvevan Config") && ((MyParameter.CoeIndex&0xF001) == 0x4001))
                        Object = true;
                    else if (ObjectsCheckList.CheckedItems.Contains("0x5F00 Alarm Groups") && ((MyParameter.CoeIndex & 0xFFFF) == 0x5F00))
                        Object = true;
                    else if (ObjectsCheckList.CheckedItems.Contains("0x5F0X Alarm Picks") && ((MyParameter.CoeIndex & 0xFFF0) == 0x5F00))
                        Object = true;
                    else if (ObjectsCheckList.CheckedItems.Contains("0x5F10 Optical Calibration") && ((MyParameter.CoeIndex & 0xFFFF) == 0x5F10))
                        Object = true;
                    else if (ObjectsCheckList.CheckedItems.Contains("0x6000 SDP Inputs") && ((MyParameter.CoeIndex & 0xF000) == 0x6000))
                        Object = true;
                    else if (ObjectsCheckList.CheckedItems.Contains("0x7000 SDP Outputs") && ((MyParameter.CoeIndex & 0xF000) == 0x7000))
                        Object = true;
                    else if (ObjectsCheckList.CheckedItems.Contains("0x8000 SDP Config") && ((MyParameter.CoeIndex & 0xF000) == 0x8000))
                        Object = true;
                    else
                        Object = false;


                }
                else
                {
                    // A row with no ParameterClass tag fails all three tests and is hidden.
                    Instance = false;
                    Object = false;
                    Visible = false;
                }
                if (Instance && Object && Visible)
                    MyRow.Visible = true;
                else
                    MyRow.Visible = false;
            }
        }

        /// <summary>
        /// ItemCheck fires before the new check state is stored, so reading CheckedItems here would
        /// see the old state; the timer tick reads it later, after the change has been stored.
        /// </summary>
        private void InstancesCheckList_ItemCheck(object Sender, ItemCheckEventArgs e)
        {
            FilterRequested = true;
        }


        private void ObjectsCheckList_ItemCheck(object Sender, ItemCheckEventArgs e)
        {
            FilterRequested = true;
        }

        /// <summary>
        /// Runs one filter pass per tick at most, and only when a change was requested since the
        /// last pass.
        /// </summary>
        private void RefreshTimer_Tick(object Sender, EventArgs e)
        {
            if (FilterRequested)
            {
                RefreshGridPerFilter();
                FilterRequested = false;
            }
        }

        void BuildStatusStrip()
        {
            StatusStripPanel = new TableLayoutPanel();
            StatusStripPanel.Dock = DockStyle.Fill;
            StatusStripPanel.Margin = new Padding(1);

            // Six columns hold label, bar and count for upload, then the same three for download;
            // the two 50% columns split the spare width between the bars.
            StatusStripPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 45)); 

            StatusStripPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 60));
            StatusStripPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
            StatusStripPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 80));
            StatusStripPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 81));
            StatusStripPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
            StatusStripPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 80));
            UploadStatusLabel = new Label();
            UploadStatusLabel.Text = "Upload";
            StatusStripPanel.Controls.Add(UploadStatusLabel,0,0);

            UploadProgressBar = new ProgressBar();
            UploadProgressBar.AutoSize = false;
            UploadProgressBar.Style = ProgressBarStyle.Continuous;
            UploadProgressBar.Maximum = 100;
            UploadProgressBar.Value = 0;
            UploadProgressBar.Step = 1;
            UploadProgressBar.Height = 17;
            UploadProgressBar.Dock = DockStyle.Top;
            UploadProgressBar.Margin = new Padding(1);
            // The bar sits in a filling panel and docks to its top at height 17, so it keeps a
            // fixed height instead of stretching to the cell.
            Panel tempPanel = new Panel();
            tempPanel.Margin = new Padding(1);
            tempPanel.Dock = DockStyle.Fill;
            tempPanel.Controls.Add(UploadProgressBar);
            StatusStripPanel.Controls.Add(tempPanel, 1, 0);
            
            UploadProgressLabel = new Label();
            // Text for a done/total count, starting at "0/0".
            UploadProgressLabel.Text = "0/0";
            StatusStripPanel.Controls.Add(UploadProgressLabel,2,0);

            DownloadStatusLabel = new Label();
            DownloadStatusLabel.Text = "  Download";
            StatusStripPanel.Controls.Add(DownloadStatusLabel,3,0);
            
            DownloadProgressBar = new ProgressBar();
            DownloadProgressBar.AutoSize = false;
            DownloadProgressBar.Width = 200;
            DownloadProgressBar.Style = ProgressBarStyle.Continuous;
            DownloadProgressBar.Maximum = 100;
            DownloadProgressBar.Value = 0;
            DownloadProgressBar.Step = 1;
            DownloadProgressBar.Height = 17;
            DownloadProgressBar.Dock = DockStyle.Top;
            DownloadProgressBar.Margin = new Padding(1);
            Panel tempPanel2 = new Panel();
            tempPanel2.Margin = new Padding(1);
            tempPanel2.Dock = DockStyle.Fill;
            tempPanel2.Controls.Add(DownloadProgressBar);
            StatusStripPanel.Controls.Add(tempPanel2, 4, 0);
            
            DownloadProgressLabel = new Label();
            DownloadProgressLabel.Text = "0/0";
            StatusStripPanel.Controls.Add(DownloadProgressLabel,5,0);

        }


        /// <summary>
        /// Creates the object and instance filter lists in a four-row panel: an object label row,
        /// the object list at 30%, a loop label row and the instance list at 70%. The defaults show
        /// device info, mapping, config, alarm, calibration and SDP config ranges, hide read-only
        /// entries, and show all 48 instances.
        /// </summary>
        void BuildFilterBox()
        {
            RightSidePanel = new TableLayoutPanel();
            this.Controls.Add(RightSidePanel);
            RightSidePanel.Dock = DockStyle.Fill;
            RightSidePanel.AllowDrop = true;
            RightSidePanel.Margin = new Padding(1);
            RightSidePanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            RightSidePanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 20));
            RightSidePanel.RowStyles.Add(new RowStyle(SizeType.Percent, 30));
            RightSidePanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 20));
            RightSidePanel.RowStyles.Add(new RowStyle(SizeType.Percent, 70));

            Label ObjectFilterLabel = new Label();
            ObjectFilterLabel.Text = "Filter Objects";
            ObjectFilterLabel.Font = new Font("Arial", 12);

            ObjectsCheckList = new CheckedListBox();
            ObjectsCheckList.Dock = DockStyle.Fill;
            ObjectsCheckList.MouseClick += new MouseEventHandler(CheckBoxObjects_MouseClick);
            ObjectsCheckList.Margin = new Padding(1);
            ObjectsCheckList.Name = "ComboInstance";
            // These item texts are the keys RefreshGridPerFilter looks up in CheckedItems;
            // renaming one here without the same change there silently turns that filter off.
            ObjectsCheckList.Items.Add("0x1000 Device Info", CheckState.Checked); 
            ObjectsCheckList.Items.Add("0x2000 Vendor Inputs", CheckState.Unchecked);
            ObjectsCheckList.Items.Add("0x3000 Vendor Output", CheckState.Unchecked);
            ObjectsCheckList.Items.Add("0x4000 Talvevan Mapping", CheckState.Checked);
            ObjectsCheckList.Items.Add("0x4001 Talvevan Config", CheckState.Checked);
            ObjectsCheckList.Items.Add("0x5F00 Alarm Groups", CheckState.Checked);
            ObjectsCheckList.Items.Add("0x5F0X Alarm Picks", CheckState.Checked);
            ObjectsCheckList.Items.Add("0x5F10 Optical Calibration", CheckState.Checked);
            ObjectsCheckList.Items.Add("0x6000 SDP Inputs", CheckState.Unchecked);
            ObjectsCheckList.Items.Add("0x7000 SDP Outputs", CheckState.Unchecked);
            ObjectsCheckList.Items.Add("0x8000 SDP Config", CheckState.Checked);
            // This item does not select a range: when checked it hides rows whose Access is "R".
            ObjectsCheckList.Items.Add("Hide Read Only (R)", CheckState.Checked);
            ObjectsCheckList.ItemCheck += new ItemCheckEventHandler(ObjectsCheckList_ItemCheck);

            Label LoopFilterLabel = new Label();
            LoopFilterLabel.Text = "Filter Loops";
            LoopFilterLabel.Font = new Font("Arial", 12);
            LoopFilterLabel.AutoSize = true;

            InstancesCheckList = new CheckedListBox();
            InstancesCheckList.Dock = DockStyle.Fill;
            InstancesCheckList.Margin = new Padding(1);
            InstancesCheckList.MouseClick += new MouseEventHandler(CheckBoxInstance_MouseClick);
            InstancesCheckList.Name = "ComboInstance";
            // Items 1 to 48 map to parameter instances 1 to 48 through the Instance - 1 lookup in
            // RefreshGridPerFilter.
            for (int i = 1; i <= 48; i++)
            {
                InstancesCheckList.Items.Add(i.ToString(),CheckState.Checked);
            }
            InstancesCheckList.ItemCheck += new ItemCheckEventHandler(InstancesCheckList_ItemCheck);
            
            RightSidePanel.Controls.Add(ObjectFilterLabel, 0, 0);
            RightSidePanel.Controls.Add(ObjectsCheckList, 0, 1);
            RightSidePanel.Controls.Add(LoopFilterLabel, 0, 2);
            RightSidePanel.Controls.Add(InstancesCheckList, 0, 3);
        }


        /// <summary>
        /// Each click toggles the selected item once. A second click on the same index as the last
        /// click toggles twice, so this handler leaves that item's state as it was. Each toggle
        /// raises ItemCheck and so requests a filter pass.
        /// </summary>
        void CheckBoxObjects_MouseClick(object sender, MouseEventArgs e)
        {
            CheckedListBox CLB = (CheckedListBox)sender;
            CheckBoxToggle(CLB);
            // LastObjectClickIndex starts at -1, so the first click on a real item always passes
            // through a single toggle.
            if(LastObjectClickIndex==CLB.SelectedIndex)
                CheckBoxToggle(CLB);
            LastObjectClickIndex = CLB.SelectedIndex;
        }


        /// <summary>
        /// Same two-toggle logic as the object list, tracked separately in LastInstanceClickIndex.
        /// </summary>
        void CheckBoxInstance_MouseClick(object sender, MouseEventArgs e)
        {
            CheckedListBox CLB = (CheckedListBox)sender;
            CheckBoxToggle(CLB);
            if(LastInstanceClickIndex==CLB.SelectedIndex)
                CheckBoxToggle(CLB);
            LastInstanceClickIndex = CLB.SelectedIndex;
        }

        /// <summary>
        /// Toggles the selected item; with no item selected (SelectedIndex -1) nothing changes.
        /// </summary>
        void CheckBoxToggle(CheckedListBox clb)
        {
            if (clb.SelectedIndex < 0) return;
            clb.SetItemChecked(clb.SelectedIndex, !clb.GetItemChecked(clb.SelectedIndex));
        }

        
        /// <summary>
        /// The strip holds only the data-source label at a fixed position; BuildPage replaces its
        /// text with the loaded file name.
        /// </summary>
        void BuildButtonStrip()
        {
            ButtonStrip = new Panel();
            ButtonStrip.Dock = DockStyle.Fill;
            ButtonStrip.Margin = new Padding(1);
    
            labelFileName = new Label();
            labelFileName.Left = 2;
            labelFileName.Top = 3;
            labelFileName.Width = 600;
            labelFileName.AutoSize = false;
            labelFileName.Text = "Data Source";
            ButtonStrip.Controls.Add(labelFileName);
        }

        void SaveNvButton_Click(object sender, EventArgs e)
        {
            // Sends the save to the device in MyDevice, which must already be assigned.
            MyDevice.SendSaveNonVolatile();
        }

        void ResetDeviceButton_Click(object sender, EventArgs e)
        {
        }

        void ApplyFilterButton_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Creates twelve text columns. BuildPage and RefreshTab write Cells[0] to Cells[11] by
        /// position, so adding, removing or reordering a column here shifts every value they write.
        /// </summary>
        void BuildGridControl()
        {
            Grid = new DataGridView();
            Grid.Top = 25;
            Grid.Dock = DockStyle.Fill;
            Grid.AllowDrop = true;
            // Row headers are off, so the first visible column is the parameter name.
            Grid.RowHeadersVisible = false;
            Grid.Font=new Font("Arial",11);

            DataGridViewColumn tempColumn;
            tempColumn = new DataGridViewColumn();
            tempColumn.Width = 250;
            tempColumn.HeaderText = "Parameter";
            tempColumn.CellTemplate = new DataGridViewTextBoxCell();
            Grid.Columns.Add(tempColumn);
            tempColumn = new DataGridViewColumn();
            tempColumn.Width = 150;
            tempColumn.HeaderText = "Value";
            tempColumn.CellTemplate = new DataGridViewTextBoxCell();
            Grid.Columns.Add(tempColumn);
            tempColumn = new DataGridViewColumn();
            tempColumn.Width = 150;
            tempColumn.HeaderText = "Enum";
            tempColumn.CellTemplate = new DataGridViewTextBoxCell();
            Grid.Columns.Add(tempColumn);
            tempColumn = new DataGridViewColumn();
            tempColumn.Width = 70;
            tempColumn.HeaderText = "Instance";
            tempColumn.CellTemplate = new DataGridViewTextBoxCell();
            Grid.Columns.Add(tempColumn);
            tempColumn = new DataGridViewColumn();
            tempColumn.Width = 70;
            tempColumn.HeaderText = "Access";
            tempColumn.CellTemplate = new DataGridViewTextBoxCell();
            Grid.Columns.Add(tempColumn);
            tempColumn = new DataGridViewColumn();
            tempColumn.Width = 60;
            tempColumn.HeaderText = "Class";
            tempColumn.CellTemplate = new DataGridViewTextBoxCell();
            Grid.Columns.Add(tempColumn);
            tempColumn = new DataGridViewColumn();
            tempColumn.Width = 70;
            tempColumn.HeaderText = "Member";
            tempColumn.CellTemplate = new DataGridViewTextBoxCell();
            Grid.Columns.Add(tempColumn);
            tempColumn = new DataGridViewColumn();
            tempColumn.Width = 70;
            tempColumn.HeaderText = "CoE Index";
            tempColumn.CellTemplate = new DataGridViewTextBoxCell();
            Grid.Columns.Add(tempColumn);
            tempColumn = new DataGridViewColumn();
            tempColumn.Width = 65;
            tempColumn.HeaderText = "CoE SI";
            tempColumn.CellTemplate = new DataGridViewTextBoxCell();
            Grid.Columns.Add(tempColumn);
            tempColumn = new DataGridViewColumn();
            tempColumn.Width = 72;
            tempColumn.HeaderText = "Saveable";
            tempColumn.CellTemplate = new DataGridViewTextBoxCell();
            Grid.Columns.Add(tempColumn);
            tempColumn = new DataGridViewColumn();
            tempColumn.Width = 65;
            tempColumn.HeaderText = "Written";
            tempColumn.CellTemplate = new DataGridViewTextBoxCell();
            Grid.Columns.Add(tempColumn);
            tempColumn = new DataGridViewColumn();
            tempColumn.Width = 65;
            tempColumn.HeaderText = "Verified";
            tempColumn.CellTemplate = new DataGridViewTextBoxCell();
            Grid.Columns.Add(tempColumn);
            

        }
    }
}
