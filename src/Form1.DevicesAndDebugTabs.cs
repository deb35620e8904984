/*
 * Wires the main form's device, file and debug tabs to the Watbus device layer and the job and
 * editor services. Grid validation turns typed cell text into a pending write on the
 * ParameterClass held in the cell's Tag. Drag-and-drop between treeViewDevices, treeViewFiles and
 * tabControlParameterSets is routed to JobService to upload, load or save parameter sets; JobId
 * and LastJobId stop a single drag from uploading twice. Bus-join handlers for Ethernet, USB and
 * serial append to the shared Devices list and post "DeviceTreeRefresh" to ActionMessageQueue; the
 * Ethernet and serial handlers also queue a DiscoverInstances transaction. A debug timer copies
 * the transaction and polling counters into a fixed eight-row grid.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using System.IO.Ports;
using System.Management;
using Watlow.EZZone.Watbus;
using Watlow.EZZone.Watbus.Connection;


namespace ModbusEditor
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Blanks every cell waiting in CellClearQueue, then switches the timer off, so each arming
        /// of CellClearTimer clears the queued cells once. If the queue is already empty, the tick
        /// only disables the timer. Cells queued after this tick stay filled until something
        /// enables the timer again.
        /// </summary>
        public void CellClearTimer_Tick(object sender, EventArgs e)
        {
            while (CellClearQueue.Count > 0)
            {
                DataGridViewCell c = CellClearQueue.Dequeue();
                c.Value = "";
            }
            CellClearTimer.Enabled = false;
        }




        private void Form1_Resize(object sender, EventArgs e)
        {
        }

        private void ButtonStart_Click(object sender, EventArgs e)
        {
   
        }

        private void ButtonPause_Click(object sender, EventArgs e)
        {

        }

        private void ButtonStop_Click(object sender, EventArgs e)
        {

        }

        private void ButtonClosedLoop_Click(object sender, EventArgs e)
        {

        }

        private void buttonLogging_Click(object sender, EventArgs e)
        {
            StartStopLogging();
        }

        private void StartStopLogging()
        {
       
        }

        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
          
        }

        private void button1_Click(object sender, EventArgs e)
        {

        }

        private void flashloadToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Clearing FileName first makes the dialog open with no file preselected from an
            // earlier use.
            this.openFileDialog1.FileName = string.Empty;

            // The filter lists only .s19 files in the dialog.
            this.openFileDialog1.Filter = "SREC Files (*.s19)|*.s19";
            DialogResult result = this.openFileDialog1.ShowDialog(); // Show the dialog.
        }

        private void dataGridView1_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {

        }

        /// <summary>
        /// Handles only column 3 and only cells whose Tag is a ParameterClass; every other cell
        /// passes through unchanged. e.Cancel is never set here, so the user can always leave the
        /// cell. Unparsable text blanks the cell and clears WritePending. Parsable text is stored
        /// in the WriteValue field that matches p.DataType.
        /// </summary>
        private void ValidateCell(DataGridView Grid, DataGridViewCellValidatingEventArgs e)
        {
            if (e.ColumnIndex == 3)
            {
                if (Grid.Rows[e.RowIndex].Cells[e.ColumnIndex].Tag is ParameterClass)
                {
                    float f;
                    bool b;
                    ParameterClass p = (ParameterClass)Grid.Rows[e.RowIndex].Cells[e.ColumnIndex].Tag;
                    // Parsing uses the current culture, so the decimal separator follows the
                    // machine's regional settings.
                    b = float.TryParse(e.FormattedValue.ToString(), out f);
                    if (b == false)
                    {
                        Grid.Rows[e.RowIndex].Cells[e.ColumnIndex].Value = "";
                        // RefreshEdit pushes the blanked Value into the active editing control;
                        // without it the rejected text would stay visible in the editor.
                        Grid.RefreshEdit();
                        p.WritePending = false;
                    }
                    else
                    {
                        // Only "Float" and "ULong" set WritePending; a parameter with any other
                        // DataType keeps its previous WritePending state, even though the text
                        // parsed.
                        switch (p.DataType)
                        {
                            case "Float":
                                p.WriteValue.Float = f;
                                p.WritePending = true;
                                break;
                            case "ULong":
                                // The float-to-uint cast drops the fraction, so "12.7" is stored
                                // as 12.
                                p.WriteValue.UInt32 = (uint)f;
                                p.WritePending = true;
                                break;
                        }
                    }
                }
            }
        }

        private void dataGridViewOuter_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
          

        }

        /// <summary>
        /// Walks only the parameters of Devices[0], so Devices must hold at least one entry. For
        /// each parameter with a pending write, it blanks column 3 in every grid row listed in
        /// MyGridRows and then clears WritePending. After that the parameter counts as written, and
        /// a new edit must pass through ValidateCell again to re-arm it.
        /// </summary>
        private void writeValuesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ushort u;
            foreach (ParameterClass pOuter in Devices[0].ParameterSet.Parameters)
            {
                if (pOuter.WritePending == true)
                {
                    if (pOuter.DataType == "Float")
                    {
                    }
                    else if (pOuter.DataType == "ULong")
                    {
                        // Narrowing to ushort keeps only the low 16 bits in an unchecked context:
                        // a WriteValue of 70000 becomes 4464 (70000 − 65536).
                        u = (ushort)pOuter.WriteValue.UInt32;
                    }
                    // MyGridRows can hold several rows for one parameter, so each row's edit cell
                    // is cleared.
                    foreach (DataGridViewRow r in pOuter.MyGridRows)
                    {
                        r.Cells[3].Value = "";
                    }

                    pOuter.WritePending = false;
                }
            }
        }

        private void buttonCustMaxInc_Click(object sender, EventArgs e)
        {
           
        }

        private void buttonCustMaxDec_Click(object sender, EventArgs e)
        {
            
        }

        private void buttonCustMinInc_Click(object sender, EventArgs e)
        {
         
        }

        private void buttonCustMinDec_Click(object sender, EventArgs e)
        {
            
        }

        private void buttonCustTimeInc_Click(object sender, EventArgs e)
        {
        
        }

        private void buttonCustZeroTime_Click(object sender, EventArgs e)
        {
           
        }

        private void dataGridViewInnerCustomer_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
           
        }

        private void dataGridViewOuterCustomer_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
           
        }

        private void buttonIncATS_Click(object sender, EventArgs e)
        {
           
        }

        private void buttonDecATS_Click(object sender, EventArgs e)
        {
          
        }

        private void button2_Click_1(object sender, EventArgs e)
        {

        }

        private void button1_Click_2(object sender, EventArgs e)
        {

        }

        private void menuStrip1_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {

        }
        private void dataGridViewCalibration_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
            
        }

        private void portToolStripMenuItem_Click(object sender, EventArgs e)
        {


        }

        /// <summary>
        /// Only enqueues the row on ParameterSetQueue; the grid itself is not touched here, so
        /// whatever dequeues ParameterSetQueue does the actual redraw.
        /// </summary>
        public void UpdateParameterSetGrid(DataGridViewRow RowToUpdate)
        {
            ParameterSetQueue.Enqueue(RowToUpdate);
        }

        private void uploadToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        private void rescanToolStripMenuItem_Click(object sender, EventArgs e)
        {
            
        }

        private void tabControlParameterSets_MouseDown(object sender, MouseEventArgs e)
        {
            // Each press gets a new JobId before the drag starts; the DragDrop handler compares it
            // with LastJobId so one gesture causes at most one upload.
            JobId++;
            // The tab control is dragged as its own data object, which treeViewFiles_DragOver and
            // treeViewFiles_DragDrop detect through typeof(TabControl). DoDragDrop does not return
            // until the drag ends.
            tabControlParameterSets.DoDragDrop(tabControlParameterSets, DragDropEffects.Copy);
        }

        /// <summary>
        /// Acts only on TreeNode payloads; a TabControl payload dropped back onto the tab control
        /// is ignored. Nodes from treeViewDevices upload a device into a new tab, and nodes from
        /// treeViewFiles load a file into a tab.
        /// </summary>
        private void tabControlParameterSets_DragDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(TreeNode)))
            {
                TreeNode TN = (TreeNode)e.Data.GetData(typeof(TreeNode));
                if (TN.TreeView.Name == "treeViewDevices")
                {
                    // Only level-1 device nodes, one step below a root, start an upload; drops of
                    // roots or deeper nodes do nothing.
                    if (TN.Level == 1)
                    {
                        // Repeated drop events that carry the same JobId pass this check only
                        // once, because LastJobId is set to JobId before the upload runs.
                        if (JobId != LastJobId)
                        {
                            LastJobId = JobId;
                            // The model text and the DeviceClass come from the tree's
                            // SelectedNode, not from the dragged TN. The selected node's Tag must
                            // hold a DeviceClass, or the cast fails.
                            string SelectedDeviceModel = treeViewDevices.SelectedNode.Text;
                            DeviceClass SelectedDevice = (DeviceClass)treeViewDevices.SelectedNode.Tag;                        
                            JobService.UploadDeviceToTab(SelectedDeviceModel, SelectedDevice);
                        }
                    }
                }
                // File nodes get no level check here. The file name comes from the node's Text and
                // the full path from its ToolTipText, so the file tree must store paths in
                // ToolTipText.
                if (TN.TreeView.Name == "treeViewFiles")
                {
                    string FileName = treeViewFiles.SelectedNode.Text;
                    string FilePath = treeViewFiles.SelectedNode.ToolTipText;
                    DeviceClass SelectedDevice = null;
                    JobService.LoadFileToTab(FileName, FilePath);
                }
            }
        }

        private void tabControlParameterSets_DragEnter(object sender, DragEventArgs e)
        {
            // Copy is offered for any payload, so the copy cursor shows over the tab control even
            // for data the DragDrop handler then ignores.
            e.Effect = DragDropEffects.Copy;
        }

        private void tabControlParameterSets_DragOver(object sender, DragEventArgs e)
        {
            e.Effect = DragDropEffects.Copy;
        }

        private void tabControlParameterSets_DragLeave(object sender, EventArgs e)
        {

        }
       
        /// <summary>
        /// Selects the node under the cursor first, so the DragDrop handlers can read it back
        /// through SelectedNode. A press on empty space sets SelectedNode to null and starts no
        /// drag. Only leaf nodes at level 1 or deeper (no children) can be dragged, so the root and
        /// folder nodes stay put.
        /// </summary>
        private void treeViewFiles_MouseDown(object sender, MouseEventArgs e)
        {
            JobId++;
            TreeNode NodeInQuestion = treeViewFiles.GetNodeAt(e.X, e.Y);
            treeViewFiles.SelectedNode = NodeInQuestion;

            // Get Node 
            if (treeViewFiles.SelectedNode != null)
            {
                if (treeViewFiles.SelectedNode.Level >= 1)
                {
                    if (treeViewFiles.SelectedNode.Nodes.Count == 0)
                    {
                        treeViewFiles.DoDragDrop(treeViewFiles.SelectedNode, DragDropEffects.Copy);
                    }
                }
            }
            // base here is the form, so this raises the form's own OnMouseDown with coordinates
            // that are relative to the tree view.
            base.OnMouseDown(e);
        }

        private void treeViewFiles_DragEnter(object sender, DragEventArgs e)
        {

        }

        /// <summary>
        /// Accepts device-tree nodes at level 1 or deeper and any dragged TabControl; everything
        /// else is refused. That includes nodes from treeViewFiles itself, so files cannot be
        /// dropped back onto their own tree.
        /// </summary>
        private void treeViewFiles_DragOver(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(TreeNode)))
            {
                TreeNode TN = (TreeNode)e.Data.GetData(typeof(TreeNode));

                if (TN.TreeView.Name == "treeViewDevices" && TN.Level >= 1)
                {
                    e.Effect = DragDropEffects.Copy;
                }
                else
                {
                    e.Effect = DragDropEffects.None;
                }
            }
            else if (e.Data.GetDataPresent(typeof(TabControl)))
            {                
                // The selected tab is read at this point but plays no part in the decision; any
                // TabControl payload gets Copy.
                TabControl TC = (TabControl)e.Data.GetData(typeof(TabControl));
                TabPage ET = TC.SelectedTab;
                e.Effect = DragDropEffects.Copy;
            }
            else
            {
                e.Effect = DragDropEffects.None;                
            }
        }

        private void treeViewFiles_DragLeave(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Saves into the file tree. A level-1 device node is uploaded from the device and saved as
        /// "NewFile". A dragged tab control saves the parameter set of its selected tab under the
        /// tab's text. Device nodes deeper than level 1 pass DragOver but do nothing here.
        /// </summary>
        private void treeViewFiles_DragDrop(object sender, DragEventArgs e)
        {
            TreeNode TN;
            TabControl TC;
            TabPage ET;
            ParameterTabControlClass PTC;
            if (e.Data.GetDataPresent(typeof(TreeNode)))
            {
                TN = (TreeNode)e.Data.GetData(typeof(TreeNode));
                if (TN.TreeView.Name == "treeViewDevices")
                {
                    if (TN.Level == 1)
                    {
                        // As in the tab-control drop, the DeviceClass comes from the device tree's
                        // SelectedNode Tag, and TN.Text gives the model name passed to
                        // UploadAndSave.
                        DeviceClass SelectedDevice = (DeviceClass)treeViewDevices.SelectedNode.Tag;
                        JobService.UploadAndSave(TN.Text, "NewFile", SelectedDevice);
                    }
                }
             
            }
            else if (e.Data.GetDataPresent(typeof(TabControl)))
            {
                TC = (TabControl)e.Data.GetData(typeof(TabControl));
                ET = TC.SelectedTab;
                // The selected tab must be a ParameterTabControlClass; a plain TabPage, or no
                // selected tab, makes this line throw.
                PTC = (ParameterTabControlClass)ET;
                DeviceClass SelectedDevice = null;
                if (treeViewDevices.SelectedNode != null)
                    SelectedDevice = (DeviceClass)treeViewDevices.SelectedNode.Tag;
                ParameterSetClass SelectedParameterSet = PTC.MyParameterSet;
                // The tab's text becomes the saved set's name, and MyParameterSet supplies the
                // data. The SelectedDevice looked up just above is not passed on.
                JobService.Save(ET.Text, "NewFile", SelectedParameterSet);
            }
        }


        private void buttonClearActivityConsole_Click(object sender, EventArgs e)
        {
            listBoxConsole.Items.Clear();
        }

        private void buttonReScan_Click(object sender, EventArgs e)
        {            
        }

        private void cbxEthernetPort_MouseEnter(object sender, EventArgs e)
        {

        }

        private void cbxEthernetPort_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Runs when a device joins the Ethernet bus: it records the device in Devices, asks for a
        /// device-tree refresh and queues a DiscoverInstances request on class 0x0008. The reply
        /// goes to NumberOfLoopsCallback.
        /// </summary>
        void Ethernet_DeviceJoinedBus(object o, WatbusEventArgs e)
        {

            Devices.Add(new DeviceClass(e));
            // The refresh message is posted only once ActionMessageQueue exists, so devices that
            // join before then are added to Devices without a refresh request.
            if (ActionMessageQueue != null) ActionMessageQueue.Enqueue("DeviceTreeRefresh");

            Transaction T = new Transaction();
            T.Connection = EthernetConnection;
            T.WatbusDevice = e;
            T.Command = "DiscoverInstances";
            T.Class = 0x0008;
            T.ReadCallback = NumberOfLoopsCallback;
            // This request goes straight onto the polling client's transmit queue, not through
            // TransactionManager.QueueRequest as buttonSetThermistor_Click does.
            WatbusPolling.Client.AddToTxQueue(T);

        }

        /// <summary>
        /// This and the other leave, not-on-bus and closed handlers only write to the console;
        /// Devices keeps its entries after a device leaves the bus.
        /// </summary>
        void Ethernet_DeviceLeftBus(object o, WatbusEventArgs e)
        {
            System.Console.WriteLine("Ethernet: Device left bus");
        }

        void Ethernet_DeviceNotOnBus(object o, WatbusEventArgs e)
        {
            System.Console.WriteLine("Ethernet: Device not on bus");
        }

        void Ethernet_BusClosed(object o, WatbusEventArgs e)
        {
            System.Console.WriteLine("Ethernet: Bus closed");
        }


        private void cbxUsbPort_MouseEnter(object sender, EventArgs e)
        {

        }

        private void cbxUsbPort_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// The USB join handler records the device and asks for a refresh, but unlike the Ethernet
        /// and serial handlers it queues no DiscoverInstances request.
        /// </summary>
        void Usb_DeviceJoinedBus(object o, WatbusEventArgs e)
        {
            Devices.Add(new DeviceClass(e));
            if (ActionMessageQueue != null) ActionMessageQueue.Enqueue("DeviceTreeRefresh");
        }

        void Usb_DeviceLeftBus(object o, WatbusEventArgs e)
        {
            System.Console.WriteLine("USB: Device left bus");

        }

        void Usb_DeviceNotOnBus(object o, WatbusEventArgs e)
        {
            System.Console.WriteLine("USB: Device not on bus");
        }

        void Usb_BusClosed(object o, WatbusEventArgs e)
        {
            System.Console.WriteLine("USB: Bus closed");
        }

        private void cbxSerialPort_MouseEnter(object sender, EventArgs e)
        {
        }

        private void cbxSerialPort_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Same sequence as Ethernet_DeviceJoinedBus, except that the discovery request is tied to
        /// SerialConnection.
        /// </summary>
        void Serial_DeviceJoinedBus(object o, WatbusEventArgs e)
        {

            Devices.Add(new DeviceClass(e));
            if (ActionMessageQueue != null) ActionMessageQueue.Enqueue("DeviceTreeRefresh");

            Transaction T = new Transaction();            
            T.Connection = SerialConnection;
            T.WatbusDevice = e;
            T.Command = "DiscoverInstances";
            T.Class = 0x0008;
            T.ReadCallback = NumberOfLoopsCallback;
            WatbusPolling.Client.AddToTxQueue(T);
        }

        void Serial_DeviceLeftBus(object o, WatbusEventArgs e)
        {
            System.Console.WriteLine("Serial: Device left bus");
        }

        void Serial_DeviceNotOnBus(object o, WatbusEventArgs e)
        {
            System.Console.WriteLine("Serial: Device not on bus");
        }

        void Serial_BusClosed(object o, WatbusEventArgs e)
        {
            System.Console.WriteLine("Serial: Bus closed");
        }


        /// <summary>
        /// Receives the replies to the DiscoverInstances requests queued by the Ethernet and serial
        /// join handlers.
        /// </summary>
        private void NumberOfLoopsCallback(Transaction T)
        {
            foreach (DeviceClass d in Devices)
            {
            }
        }

        /// <summary>
        /// Finds the reply's link by comparing Trans.Connection with the three connection fields by
        /// reference, then prints the first point's StringValue, so PointsList must hold at least
        /// one point.
        /// </summary>
        private void TestReadCallback(Transaction Trans)
        {
            if (Trans.Connection == EthernetConnection) Console.WriteLine("Ethernet Response");
            else if (Trans.Connection == UsbConnection) Console.WriteLine("USB Response");
            else if (Trans.Connection == SerialConnection) Console.WriteLine("Serial Response");
            Console.WriteLine(Trans.PointsList[0].StringValue);
         
        }

        private void buttonSaveSettings_Click(object sender, EventArgs e)
        {
            // Settings are saved under startingDir before the question is asked, so choosing
            // Cancel keeps the saved settings and only defers the restart.
            SetupPage.SaveSettings(startingDir);
            DialogResult Dr = MessageBox.Show("Would you like to restart the application to apply the changes? If you need to save your configuration data to a file, select cancel.", "Restart Application", MessageBoxButtons.OKCancel);
            if (Dr == System.Windows.Forms.DialogResult.OK)
            {
                // The half-second sleep runs on the UI thread, so the form stops responding
                // briefly before DoApplicationRestart.
                Thread.Sleep(500);
                DoApplicationRestart();
            }
        }

  
        /// <summary>
        /// Shows live transaction and polling counters. Nothing is drawn until WatbusPolling
        /// exists. The grid is grown to eight rows but never shrunk, and each row holds a fixed
        /// label in column 0 and its current value in column 1.
        /// </summary>
        private void timerDebugWatch_Tick(object sender, EventArgs e)
        {
            int NumberOfRows = 8;
            
            if (WatbusPolling == null) return;
            while (dataGridViewDebugItems.RowCount < NumberOfRows)
            {
                dataGridViewDebugItems.Rows.Add();
            }
            
            dataGridViewDebugItems.Rows[0].Cells[0].Value = "Transaction Tx Queue";
            // TransactionManager is read without a null check; only WatbusPolling is guarded
            // above.
            dataGridViewDebugItems.Rows[0].Cells[1].Value = TransactionManager.WatbusRequestQueue.Count;
            
            dataGridViewDebugItems.Rows[1].Cells[0].Value = "Client Tx Queue";
            dataGridViewDebugItems.Rows[1].Cells[1].Value = TransactionManager.WatbusClient.TxQueue.Count;

            dataGridViewDebugItems.Rows[2].Cells[0].Value = "Client Sent Queue";
            int SentMetric = 0;
            // "Client Sent Queue" adds up the counts of every queue in SentQueueList: queues
            // holding 2, 0 and 3 transactions show "5".
            foreach(Queue<Transaction> Q in WatbusPolling.SentQueueList)
            {
                SentMetric +=Q.Count;
            }

            dataGridViewDebugItems.Rows[2].Cells[1].Value = SentMetric.ToString();
     
            dataGridViewDebugItems.Rows[3].Cells[0].Value = "Tx Sent";
            dataGridViewDebugItems.Rows[3].Cells[1].Value = WatbusPolling.SentMetric;
      
            dataGridViewDebugItems.Rows[4].Cells[0].Value = "Rx Received";
            dataGridViewDebugItems.Rows[4].Cells[1].Value = WatbusPolling.Responses;
      
            dataGridViewDebugItems.Rows[5].Cells[0].Value = "Bad Rx";
            dataGridViewDebugItems.Rows[5].Cells[1].Value = WatbusPolling.BadResponses;
            
            dataGridViewDebugItems.Rows[6].Cells[0].Value = "Busy Holds";
            dataGridViewDebugItems.Rows[6].Cells[1].Value = WatbusPolling.NoRoomMetric;
     
            dataGridViewDebugItems.Rows[7].Cells[0].Value = "Idle";
            dataGridViewDebugItems.Rows[7].Cells[1].Value = WatbusPolling.IdleMetric;
           
        }



        private void buttonRefreshFiles_Click(object sender, EventArgs e)
        {

            FileViewer.RefreshTreeView();
            // Nodes[0] assumes RefreshTreeView leaves at least one root node; the root is expanded
            // so its children show right away.
            treeViewFiles.Nodes[0].Expand();
        }

        /// <summary>
        /// Tabs are looked up by their Name key on every change. IndexOfKey returns -1 for a
        /// missing key, and SelectedIndex is -1 only when nothing is selected, so a missing tab
        /// matches only in that case.
        /// </summary>
        private void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
        {
            int i;
            i = tabControl1.TabPages.IndexOfKey("tabPageSetup");
            if (tabControl1.SelectedIndex == i)
            {

            }
           
            i = tabControl1.TabPages.IndexOfKey("tabPageLiveWatch");
            if (tabControl1.SelectedIndex == i)
            {

            }
           
            i = tabControl1.TabPages.IndexOfKey("tabPageOnLineEdit");
            if (tabControl1.SelectedIndex == i)
            {

            }
            
            i = tabControl1.TabPages.IndexOfKey("tabPageAssemblies");
            if (tabControl1.SelectedIndex == i)
            {
            }

            i = tabControl1.TabPages.IndexOfKey("tabPageIoMap");
            if (tabControl1.SelectedIndex == i)
            {
                foreach (DeviceClass d in Devices)
                {
                    // Devices without DeviceInfo or without a ModelNumber are skipped on the IoMap
                    // tab.
                    if (d.DeviceInfo == null) continue;
                    if (d.DeviceInfo.ModelNumber == null) continue;
                  
                }
            }

            i = tabControl1.TabPages.IndexOfKey("tabPageLineHeatConfig");
            int j = tabControl1.TabPages.IndexOfKey("tabPageOnLineEdit");
            if (tabControl1.SelectedIndex == j)
            {
                
            }

        }

        private void buttonSpecialPID_Click(object sender, EventArgs e)
        {

        }

        private void buttonReadAssembly_Click(object sender, EventArgs e)
        {
         
        }

        private void buttonRefreshAssemblyValues_Click(object sender, EventArgs e)
        {
        
        }


        private void treeView1_AfterSelect(object sender, TreeViewEventArgs e)
        {
        }

        /// <summary>
        /// Column 1 accepts only whole numbers from 0 to 48: "48" passes, while "49", "300", "-1",
        /// text and an empty cell all set e.Cancel. A cancelled cell keeps the focus until the
        /// value is corrected.
        /// </summary>
        private void dataGridViewLiveWatch_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
            int LiveWatpid_columnIndex = 1;
            if (e.ColumnIndex == LiveWatpid_columnIndex)
            {
                Byte t;
                // Byte.TryParse rejects anything outside 0–255, so the lower bound is enforced by
                // the parse and the upper bound of 48 by the check below.
                if(Byte.TryParse(e.FormattedValue.ToString(), out t))
                {
                   if(t > 48)e.Cancel =true;
                }
                else {
                    e.Cancel = true;
                }
            }
        }

        private void buttonRemove_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Finds the device whose ModelNumber equals the text of the list's selected item and gives
        /// the first match the trimmed text from textBoxModelNumber. If none matches, the text box
        /// shows "Device Mismatch" instead. Every device checked must have DeviceInfo, because
        /// there is no null skip as in the IoMap branch.
        /// </summary>
        private void buttonChangeModelNumber_Click(object sender, EventArgs e)
        {
            if (listBoxDevices.SelectedIndex == -1) return;
            foreach (DeviceClass d in Devices)
            {
                if (d.DeviceInfo.ModelNumber == listBoxDevices.SelectedItem.ToString())
                {
                    string NewModelNumber = textBoxModelNumber.Text.Trim();
                    d.SetModelNumber(NewModelNumber);
                    return;
                }
                
            }
            textBoxModelNumber.Text = "Device Mismatch";
        }

        private void buttonFullDefaults_Click(object sender, EventArgs e)
        {
            // Nothing happens without a selection; the selected node's Tag must hold a
            // DeviceClass.
            if (treeViewDevices.SelectedNode == null) return;
            DeviceClass D = (DeviceClass)treeViewDevices.SelectedNode.Tag;           
            D.FullDefaults();       
        }

        private void toolStripMenuItemWriteSetParameter_Click(object sender, EventArgs e)
        {
            ushort u;
                       
            ParameterClass p;
            DataGridViewRow r;
        }

        private void tabControlSetup_SelectedIndexChanged(object sender, EventArgs e)
        {
            
        }

        private void comboBoxParamDevice_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        private void contextMeuStripWriteGrid_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
           
        }

        private void btnWriteNewLiveValue_Click(object sender, EventArgs e)
        {
        }

        private void buttonCommitTables_Click(object sender, EventArgs e)
        {
           
        }

        /// <summary>
        /// Builds a ReadClass request for address 0x01, instance 1, class 0x04, member 1, and sends
        /// it to the device that DiscoveryService finds for zone 1 on "WatbusUSB". That lookup must
        /// return a device, or d.WatbusDevice throws. The connection is set only when the device
        /// has at least one; otherwise Transaction keeps its default.
        /// </summary>
        private void buttonSetThermistor_Click(object sender, EventArgs e)
        {
            Transaction T = new Transaction();
            T.Command = "ReadClass";
            T.Address = 0x01;
            T.Instance = 1;
            T.Class = 0x04;
            T.Member = 1;
            T.ReadCallback = ThermistorResponse;
            DeviceClass d = DiscoveryService.FindDeviceByZone(1, "WatbusUSB");
            T.WatbusDevice = d.WatbusDevice;
            if(d.WatbusConnections.Count>0)T.Connection = d.WatbusConnections[0];
            TransactionManager.QueueRequest(T);
        }

        /// <summary>
        /// Reads points 36, 37 and 38 as float text, so the reply must carry at least 39 points.
        /// </summary>
        void ThermistorResponse(Transaction Trans)
        {
            string STemp = Trans.PointsList[36].FloatValue.ToString();
            string rTemp = Trans.PointsList[37].FloatValue.ToString();
            string xTemp = Trans.PointsList[38].FloatValue.ToString();
        }
       

        private void buttonLineGeneralAutoscale_Click(object sender, EventArgs e)
        {
          
        }

        /// <summary>
        /// Searches the level-1 nodes of every root for text containing "RMZ"; if several match,
        /// the last one found is used. The mode toggles between 0x2767 and 0x2765, and any other
        /// value is left alone. The mode is then read back and a non-volatile save is sent in every
        /// case, in that order: set, read, save.
        /// </summary>
        private void button14_Click(object sender, EventArgs e)
        {
             DeviceClass RmzDevice = null;
             foreach (TreeNode T in treeViewDevices.Nodes)
             {
                 foreach (TreeNode TT in T.Nodes)
                 {
                     if(TT.Text.Contains("RMZ"))RmzDevice = (DeviceClass)TT.Tag;
                 }
             }
             if (RmzDevice == null) return;
             if (RmzDevice.RmzMode == 0x2767) RmzDevice.SetRmzMode(0x2765);
             else if (RmzDevice.RmzMode == 0x2765) RmzDevice.SetRmzMode(0x2767);
             RmzDevice.ReadRmzMode();
             RmzDevice.SendSaveNonVolatile();

        }


        private void buttonStartupLineHeat_Click(object sender, EventArgs e)
        {

        }

        private void buttonRunHeaters_Click(object sender, EventArgs e)
        {
           
        }

        private void buttonIdle_Click(object sender, EventArgs e)
        {
          
        }

        private void buttonStopLine_Click(object sender, EventArgs e)
        {
          
        }

        private void buttonResetFaults_Click(object sender, EventArgs e)
        {

        }

        private void button15_Click(object sender, EventArgs e)
        { 
        }



        private void buttonWriteOnLineValues_Click(object sender, EventArgs e)
        {
            // Both on-line buttons hand their work to OnLineEditor; this one sends the values it
            // holds as pending.
            OnLineEditor.WritePending();
        }

        private void buttonDuplicate_Click(object sender, EventArgs e)
        {
            OnLineEditor.DuplicateWrites();
        }



        private void version020ToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        private void label30_Click(object sender, EventArgs e)
        {

        }

        private void cbxTargetAddress_Click(object sender, EventArgs e)
        {

        }

        private void defaultAllDevicesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Only an explicit Yes continues; No or closing the box leaves every device untouched.
            DialogResult Dr = MessageBox.Show("This will reset all parameters, in all devices on the bus, to factory values.\r\n" +
            "This may including user settable zone addresses.\r\r"+
            "Do you wish to proceed?", "Reset to Factory Default Values", MessageBoxButtons.YesNo);
            if(Dr!= System.Windows.Forms.DialogResult.Yes)return;
            // FullDefaults goes to every entry in Devices, not only the device selected in the
            // tree.
            foreach (DeviceClass d in Devices)
            {
                d.FullDefaults();
                
            }            
        }            
   

        private void clearDataConnectionsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // After a Yes, RemoveConnection is called with false for each device in Devices, one
            // after another.
            DialogResult Dr = MessageBox.Show("This will disconnect all mapped data sources through out the system.\r" +
            "\rDo you wish to proceed?", "Mapping Disconnect",MessageBoxButtons.YesNo);
            if(Dr!= System.Windows.Forms.DialogResult.Yes)return;
            foreach (DeviceClass d in Devices)
            {
                DisconnectService.RemoveConnection(d, false);
            
            }              
          
        }

        private void button7_Click(object sender, EventArgs e)
        {

            // Writes the fixed model number below to whichever DeviceClass sits in the selected
            // device node's Tag.
            if (treeViewDevices.SelectedNode == null) return;
            DeviceClass D = (DeviceClass)treeViewDevices.SelectedNode.Tag;
            string NewModelNumber = "RMZ4-1604-AAHB";
            D.SetModelNumber(NewModelNumber);
        }

       


        private void dataGridViewUploadedSet_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {

        }

        private void buttonWriteLineHeatChanges_Click(object sender, EventArgs e)
        {
        }

    

        private void chartLineHeat_Click(object sender, EventArgs e)
        {

        }

        private void button9_Click(object sender, EventArgs e)
        {

        }

        private void buttonBaselineLineHeat_Click(object sender, EventArgs e)
        {

        }

        private void buttonRescan_Click_1(object sender, EventArgs e)
        {
            // WatbusFactory.Init runs first, then the UI thread blocks for two seconds before
            // discovery restarts with the saved port settings and startingDir.
            WatbusFactory.Init();
            Thread.Sleep(2000);
            DiscoveryService.StartDeviceDiscovery(SetupPage.PortSettings, startingDir);
            
        }

        private void buttonAcceptChanges_Click(object sender, EventArgs e)
        {

        }


        private void buttonWriteAssembly_Click(object sender, EventArgs e)
        {
          

        }

        private void buttonOnLineSaveToNV_Click(object sender, EventArgs e)
        {
            // Delegates the non-volatile save to OnLineEditor.
            OnLineEditor.SaveToNv();            
        }

        private void buttonWriteValuetoAssembly_Click(object sender, EventArgs e)
        {
         
        }

        private void button23_Click(object sender, EventArgs e)
        {

        }

        private void buttonRefreshMappingData_Click(object sender, EventArgs e)
        {

        }

        private void labelSensorInputDevice_Click(object sender, EventArgs e)
        {
         
        }

        private void label54_Click(object sender, EventArgs e)
        {

        }

        private void dataGridView2_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {

        }

        private void label57_Click(object sender, EventArgs e)
        {

        }

        private void listBoxDevices_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Copies the selected entry into textBoxModelNumber, so buttonChangeModelNumber_Click
            // starts from the model number currently held and its comparison uses that same entry.
            if (listBoxDevices.SelectedItem != null) textBoxModelNumber.Text = listBoxDevices.SelectedItem.ToString();
        }

        private void label64_Click(object sender, EventArgs e)
        {

        }

        private void label64_Click_1(object sender, EventArgs e)
        {

        }

        private void panel17_Paint(object sender, PaintEventArgs e)
        {

        }

        private void button28_Click(object sender, EventArgs e)
        {
           
        }

        private void button29_Click(object sender, EventArgs e)
        {
            
        }

        private void button26_Click(object sender, EventArgs e)
        {

        }

        private void button27_Click(object sender, EventArgs e)
        {

        }

        private void button32_Click(object sender, EventArgs e)
        {

        }

        private void buttonPedestalStart_Click(object sender, EventArgs e)
        {
           
        }

        private void buttonWriteNewPedestal_Click(object sender, EventArgs e)
        {

        }

        private void buttonWriteEffortLimit_Click(object sender, EventArgs e)
        {

        }

        private void buttonWritePedSources_Click(object sender, EventArgs e)
        {

        }

        private void buttonPedAtsWrite_Click(object sender, EventArgs e)
        {
            
        }

        private void buttonWritePrint1_Click(object sender, EventArgs e)
        {
           
        }

        private void buttonPrint2_Click(object sender, EventArgs e)
        {

        }

        private void buttonPrint3_Click(object sender, EventArgs e)
        {

        }

        private void buttonPrint4_Click(object sender, EventArgs e)
        {
            
        }

        private void buttonPrint5_Click(object sender, EventArgs e)
        {
            
        }
        private void button51_Click(object sender, EventArgs e)
        {
            
        }

        private void button51_Click_1(object sender, EventArgs e)
        {

        }

        private void button52_Click(object sender, EventArgs e)
        {
          

        }

        private void buttonStartSeqCal_Click(object sender, EventArgs e)
        {
            
        }

        private void button52_Click_1(object sender, EventArgs e)
        {

        }

        private void button53_Click(object sender, EventArgs e)
        {
          

        }

        private void buttonCaptureLow_Click(object sender, EventArgs e)
        {
           
        }

        private void buttonCalculate_Click(object sender, EventArgs e)
        {
          
        }

        private void buttonCommitCal_Click(object sender, EventArgs e)
        {
            
        }

        private void buttonSaveRtoTToFile_Click(object sender, EventArgs e)
        {
            
        }

        private void buttonLoadRtoTfromFile_Click(object sender, EventArgs e)
        {

        }

        private void button52_Click_2(object sender, EventArgs e)
        {

        }

        private void contextMenuStrip1_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {

        }

        private void button55_Click(object sender, EventArgs e)
        {
           
        }

        private void dataGridViewPrint6_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {

        }

        private void buttonLoadAllPrints_Click(object sender, EventArgs e)
        {
            
        }

        private void buttonWriteNewProtection_Click(object sender, EventArgs e)
        {
           
        }

        private void buttonEnableCalibration_Click(object sender, EventArgs e)
        {
           
        }

        private void button107_Click(object sender, EventArgs e)
        {

        }

        private void button116_Click(object sender, EventArgs e)
        {

        }

        private void buttonAtsChartIncMax_Click(object sender, EventArgs e)
        {

        }

        private void buttonAtsChartDecMax_Click(object sender, EventArgs e)
        {

        }

        private void buttonAtsChartIncMin_Click(object sender, EventArgs e)
        {

        }

        private void buttonAtsChartDecMin_Click(object sender, EventArgs e)
        {

        }

        private void buttonAtsChartIncTime_Click(object sender, EventArgs e)
        {

        }

        private void buttonAtsChartDecTime_Click(object sender, EventArgs e)
        {

        }

        private void buttonAtsChartZeroTime_Click(object sender, EventArgs e)
        {

        }

        private void buttonRtoTWrite_Click(object sender, EventArgs e)
        {

        }

        private void button25_Click(object sender, EventArgs e)
        {
            
        }

        private void buttonWriteAutoCal_Click(object sender, EventArgs e)
        {
            
        }


        private void buttonNewCurveInner_Click(object sender, EventArgs e)
        {
            
        }

        private void buttonNewCurveOuter_Click(object sender, EventArgs e)
        {
            
        }

        private void button33_Click(object sender, EventArgs e)
        {
            
        }

        private void button44_Click(object sender, EventArgs e)
        {
            
        }

        private void button35_Click(object sender, EventArgs e)
        {
            
        }

        private void button34_Click(object sender, EventArgs e)
        {

        }

        private void button116_Click_1(object sender, EventArgs e)
        {

        }

        private void button117_Click(object sender, EventArgs e)
        {

        }

        private void button118_Click(object sender, EventArgs e)
        {

        }

        private void button119_Click(object sender, EventArgs e)
        {

        }

        private void tabProtection_Click(object sender, EventArgs e)
        {

        }

        private void buttonCalInstructions_Click(object sender, EventArgs e)
        {
            // The instruction form is shown without blocking, and Left is set only after Show, so
            // the window moves to x = 800 once it is already on screen.
            CalInstructionForm cif = new CalInstructionForm();
            cif.Show();
            cif.Left = 800;
        }

        private void buttonCommitCal2_Click(object sender, EventArgs e)
        {
           
        }


        private void buttonWriteTcr_Click(object sender, EventArgs e)
        {
          
        }

 

        private void buttonResetRtoT2_Click(object sender, EventArgs e)
        {
            

        }

        private void buttonResetRtoT2_Click_1(object sender, EventArgs e)
        {

        }

        private void buttonWriteProtection_Click(object sender, EventArgs e)
        {
           
        }

        private void button120_Click(object sender, EventArgs e)
        {
         
        }

        private void button121_Click(object sender, EventArgs e)
        {
          
        }

        private void buttonInvokeTest_Click(object sender, EventArgs e)
        {
         
        }

        private void button130_Click(object sender, EventArgs e)
        {

        }

        private void button129_Click(object sender, EventArgs e)
        {

        }

        private void button131_Click(object sender, EventArgs e)
        {

        }

 
    }
}
