/*
 * Discovers devices, fills the on-line parameter tree and handles clicks and drags on it.
 * DeviceScanComplete repeatedly calls SuperReloadDeviceTree and SuperFindSerialClasses, which poll
 * each device for its class list and then each class's instance and member lists before passing
 * the device to OnLineEditor.BuildTreeView. Afterwards it marks producer members, fills the
 * location selector and re-enables the form. A click on a node, real or simulated, reads names for
 * class children still shown as "---" and can append CIP class numbers to class nodes. Flags on
 * devices and classes, such as ClassesRequested, InstancesRequested and AddedToTree, stop requests
 * and tree builds from repeating; every wait here is a Thread.Sleep.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using Watlow.EZZone.Watbus;

namespace ModbusEditor
{
    public partial class Form1 : Form
    {
        #region Event methods

        /// <summary>
        /// Returns false when any device of type RMAP over WatbusEthernet has the same Location as
        /// the given device, and true otherwise, including when Devices is empty.
        /// SuperReloadDeviceTree uses it so that a non-RMAP device on another connection is loaded
        /// into the tree only when it shares an RMAP's address.
        /// </summary>
        private bool DeviceNotOnRMAIp(DeviceClass Device)
        {
            foreach (DeviceClass dev in Devices)
            {
                if (dev.Type == "RMAP" && dev.ConnectionType == "WatbusEthernet" && dev.DeviceInfo.Location == Device.DeviceInfo.Location)
                {
                    return false;
                }
            }
            return true;
        }
       

        /// <summary>
        /// Polls the known devices into the tree, then decorates the tree and fills the location
        /// selector. It returns at once when Devices is empty, so the rest, including setting
        /// Enabled back to true, runs only when at least one device exists.
        /// </summary>
        void DeviceScanComplete()
        {
            // FirstTime, DelayCounter and ExtendingScan only shape the timing of the scan loop
            // below; Counter counts its passes.
            bool FirstTime = true;
            int DelayCounter = 0;
            bool ExtendingScan = false;
            int Counter = 0; 
            //add device names to device list
            if (Devices.Count < 1)
                return;

            // The list is rebuilt from scratch, and devices whose model number is still null are
            // left out.
            listBoxDevices.Items.Clear();
      
            foreach (DeviceClass Device in Devices)
            {
              
                if (Device.DeviceInfo.ModelNumber != null)
                    listBoxDevices.Items.Add(Device.DeviceInfo.ModelNumber);
            }

            // When neither USB nor Ethernet is enabled, the string stays empty, and only the
            // serial message set on the first pass names a connection type.
            string strConnectionType = "";
            if (SetupPage.PortSettings.UseUSB && !SetupPage.PortSettings.UseEthernet)
            {
                strConnectionType += "USB";
            }
            else if (SetupPage.PortSettings.UseUSB && SetupPage.PortSettings.UseEthernet)
            {
                strConnectionType += "USB and Ethernet";
            }
            else if (!SetupPage.PortSettings.UseUSB && SetupPage.PortSettings.UseEthernet)
            {
                strConnectionType += "Ethernet";
            }

            lblExportResults.Text = "Please wait while discovering " + strConnectionType + " devices...";
            lblExportResults.BackColor = Color.Yellow;
            lblExportResults.Refresh();   //can't use Update()!
            //*************************find serial devices
            DelayCounter = 30;
            // This runs exactly 45 passes. The first pass sets DelayCounter to 0, so passes 1 to
            // 30 each add a 300 ms sleep, about 9 s in all, on top of the 10 ms sleep. ExtendingScan
            // goes false on pass 31 and never keeps the loop past Counter 45. The UI thread is
            // blocked throughout, so labels are repainted with Refresh.
            while (Counter < 45 || ExtendingScan)
            {
                // Each pass retries both loaders. Their flags skip devices that are already in the
                // tree, so later passes add devices whose lists arrived after an earlier pass.
                SuperReloadDeviceTree();
                Thread.Sleep(10);
                if (FirstTime)
                {
                    DelayCounter = 0;
                    FirstTime = false;
                    // The serial message replaces the USB/Ethernet one once, on the first pass,
                    // and only when serial scanning is enabled.
                    if (SetupPage.PortSettings.UseSerial)
                    {
                        lblExportResults.Text = "Please wait while discovering serial devices (This may take a few seconds)...";
                        lblExportResults.BackColor = Color.Yellow;
                        lblExportResults.Refresh();   //can't use Update()!
                    }
                }
                if (DelayCounter < 30)
                {
                    ExtendingScan = true;
                    DelayCounter++;
                    Thread.Sleep(300);
                }
                else
                    ExtendingScan = false;

                SuperFindSerialClasses();
                Counter++;
            }
          
            // Decoders are fetched only for devices with a model number, the same filter the
            // device list above uses.
            foreach (DeviceClass Device in Devices)
            {
                if (Device.DeviceInfo.ModelNumber != null)
                {
                    OnLineEditor.GetModbusDecoder(Device);
                    OnLineEditor.GetCipDecoder(Device);
                }
            }

            // add class member instance names and highlight producer prameters  
            //using all parameters in a specific list

            treeViewOnLineEdit.BeginUpdate();
            // Walks the device, class and member levels. Each member tag is cast to
            // ModbusGridInfo, so every level-2 node must carry one.
            foreach (TreeNode DeviceNode in treeViewOnLineEdit.Nodes)
            {
                foreach (TreeNode ClassNode in DeviceNode.Nodes)
                {
                    foreach (TreeNode MemberNode in ClassNode.Nodes)
                    {
                        MemberNode.ToolTipText = "Member " + ((ModbusGridInfo)MemberNode.Tag).Member;
                        // The key is class and member joined by a comma and a space: class 4,
                        // member 1 gives "4, 1", which must match a Producers entry exactly.
                        string searchString = ((ModbusGridInfo)MemberNode.Tag).Class.ToString().Trim() + ", " + ((ModbusGridInfo)MemberNode.Tag).Member.ToString().Trim();
                        if (Producers.Any( x => x ==  searchString))
                        {
                            MemberNode.ToolTipText += " Producer";
                            MemberNode.BackColor = Color.LightGreen;
                        }
                    }
                
                }
            }
            //************end add info to treeViewOnLineEdit  using producer list


            //********************************************device location combo box setup
            Boolean WatbusPresent = false;
            // Each root node's Tag is cast to DeviceClass, so every top-level node must hold one.
            foreach (TreeNode DeviceNode in treeViewOnLineEdit.Nodes)
            {
                DeviceClass Device = (DeviceClass)DeviceNode.Tag;

                // RMAP devices on any connection other than USB or serial Watbus get an IP entry.
                // Model numbers starting with "AT" are labelled "AT" instead of by type.
                if (Device.Type == "RMAP" && Device.ConnectionType != "WatbusUSB" && Device.ConnectionType != "Watbus")
                {
                    if (Device.DeviceInfo.ModelNumber.StartsWith("AT"))
                    {
                        cbLocationSelector.Items.Add("AT SN " + Device.DeviceInfo.SerialNumber + " IP " + Device.DeviceInfo.Location);
                    }
                    else
                        cbLocationSelector.Items.Add(Device.Type + " SN " + Device.DeviceInfo.SerialNumber + " IP " + Device.DeviceInfo.Location);
                }

                // A USB device is listed only if discovery saw a USB location equal to its
                // Location whose serial-number string contains the device's serial number.
                Boolean IsUsbFound = false;
                for (int i = 0; i < DiscoveryService.UsbLocationSerialNumbers.Count; i++)
                {
                    if (DiscoveryService.UsbLocationSerialNumbers[i].Item2.Equals(Device.DeviceInfo.Location)
                        && DiscoveryService.UsbLocationSerialNumbers[i].Item1.Contains(Device.DeviceInfo.SerialNumber))//USB
                    {
                        IsUsbFound = true;
                        break;
                    }
                }


                // USB entries also accept a type equal to the first three characters of
                // CustomDeviceName, which therefore must be at least three characters long.
                if (((Device.Type == "RMAP" || Device.Type == CustomDeviceName.Substring(0, 3)) && Device.ConnectionType == "WatbusUSB") && IsUsbFound == true)
                {
                    if (Device.DeviceInfo.ModelNumber.StartsWith("AT"))
                    {
                        cbLocationSelector.Items.Add("AT SN " + Device.DeviceInfo.SerialNumber + " USB " + Device.DeviceInfo.Location);
                    }
                    else
                        cbLocationSelector.Items.Add(Device.Type + " SN " + Device.DeviceInfo.SerialNumber + " USB " + Device.DeviceInfo.Location);
                }
                //add to serial locations
                if (Device.ConnectionType == "Watbus")
                    WatbusPresent = true;
                // Every device node is drawn light gray once the scan is done.
                DeviceNode.ForeColor = Color.LightGray;
                
            }
            //***************************end add node locations to dropdown list
            if (WatbusPresent)
            {
                // One "Serial" entry stands for all serial Watbus devices and is added after the
                // per-device IP and USB entries.
                cbLocationSelector.Items.Add("Serial");
            }
            treeViewOnLineEdit.EndUpdate();

            // The first entry is selected and the valid-device list refreshed only when some
            // location was found; otherwise the combo box just shows a message.
            if (cbLocationSelector.Items.Count > 0)
            {
                cbLocationSelector.SelectedIndex = 0;
                UpdateValidDevicesList();
            }
            else
            {
                cbLocationSelector.Text = "No USB-Connected RMA PLUS Found.";
            }
            this.Enabled = true;
            // Mono keeps the window itself disabled when the form was disabled while its window was
            // being created (Form1_Load), and its controls then get no mouse input.
            Type monoPlatform = typeof(Form).Assembly.GetType("System.Windows.Forms.XplatUI");
            // GetType returns null when the Forms assembly has no such type, so the EnableWindow
            // call through reflection is made only on a platform that provides it.
            if (monoPlatform != null)
                monoPlatform.GetMethod("EnableWindow", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).Invoke(null, new object[] { Handle, true });
        }

        /// <summary>
        /// Handles serial Watbus devices on each scan pass. It asks for a device's class list, and
        /// once classes are known it fetches each class's instance and member lists through
        /// SuperGetSerialMemberInstances. Serial devices are skipped entirely when serial is
        /// disabled in the port settings, and devices on other connections are left to
        /// SuperReloadDeviceTree.
        /// </summary>
        private void SuperFindSerialClasses()
        {
            try
            {
                for (int y = 0; y < DeviceTreeView.MyDevicesReference.Count; y++)
                {
                    DeviceClass Device = Devices[y];
                    if (!SetupPage.PortSettings.UseSerial && Device.ConnectionType == "Watbus")
                        continue;

                    if (Device.ConnectionType == "Watbus")
                    {
                        //If ENUM ... all clear
                        if (Device.ConnectionType != null)//If no ENUM ... request a retry
                        {
                            if (!Device.ClassesKnown)
                            {
                                // Sending a class-list request marks the device as not yet in the
                                // tree, so a later pass can build it once the lists arrive.
                                // SerialFound records that a serial device was found.
                                if (!Device.ClassesRequested)
                                {
                                    Device.RequestClassList();
                                    SerialFound = true;
                                    Device.AddedToTree = false;
                                }
                            }
                        }
                        //******************get intances for classes if comm ok      
                        if (Device.ClassesKnown)
                            SuperGetSerialMemberInstances(Device);

                    }
                }//end for looping through devices

                // These status updates run only after a loop that finished without an exception.
                // An exception anywhere in the loop is swallowed and leaves the labels as they
                // were.
                lblExportResults.Text = "To add to table: Drag, space bar, or right-click for Class, Member or Instance.";
                lblExportResults.BackColor = Color.Lime;
                treeViewOnLineEdit.Enabled = true;
                lblPleaseWait.Text = "";
                lblPleaseWait.BackColor = Color.LightGray;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Polls each discovered class until both its instance and member lists are found or 20
        /// tries pass. It then marks the device's instances and members as all known and builds the
        /// device's tree branch if it is not there yet.
        /// </summary>
        private void SuperGetSerialMemberInstances(DeviceClass Device)
        {
            // InstanceMembersPending is true only while this method is polling.
            Device.InstanceMembersPending = true;
            int IRetries = 0;
            foreach (ClassInfoClass C in Device.DiscoveredClasses)
            {
                // The try counter restarts for each class, so the limit is 20 tries per class, not
                // per device.
                IRetries = 0;

                // This blocks the UI thread for up to 20 × 10 ms per class. Each list
                // is requested at most once per class.
                while ((!C.InstancesFound || !C.MembersFound) && IRetries < 20)
                {
                    if (!C.InstancesRequested)
                    {
                        C.InstancesRequested = true;
                        // Each list is reset to empty just before its request is sent.
                        C.InstanceList = new List<byte>();
                        Device.RequestInstanceList(C.ClassId);
                    }
                    if (!C.MembersRequested)
                    {
                        C.MembersRequested = true;
                        C.MemberList = new List<byte>();
                        Device.RequestMemberList(C.ClassId);
                    }
                    Thread.Sleep(10);
                    IRetries++;
                }
            }
            // These flags are set even when a class timed out, so the tree is built from whatever
            // lists arrived.
            Device.InstanceMembersPending = false;
            Device.AllInstancesKnown = true;
            Device.AllMembersKnown = true;
            //******add class member instance names to nodes and highlight producer nodes if class members known
            if (Device.ClassesKnown && !Device.AddedToTree )
            {
                // AddedToTree keeps later scan passes from building this device again.
                // AllDiscovered also stops SuperReloadDeviceTree from building it.
                Device.AllDiscovered = true;
                OnLineEditor.BuildTreeView(Device);
                Device.AddedToTree = true;
                treeViewOnLineEdit.Refresh();
            }
        }

        /// <summary>
        /// Loads devices into the tree, serial ones only when serial is enabled. For each device it
        /// waits for the class list, then for the instance and member lists of every class, and
        /// builds the branch once all are known. It skips devices already added, F4T devices, and
        /// non-RMAP devices that are neither USB nor serial Watbus and do not share an RMAP's
        /// address.
        /// </summary>
        private void SuperReloadDeviceTree()
        {
            try
            {
                
                for (int y = 0; y < DeviceTreeView.MyDevicesReference.Count; y++)
                {
                    DeviceClass Device = Devices[y];
                    if (!SetupPage.PortSettings.UseSerial && Device.ConnectionType == "Watbus")
                        continue;
                    if (Device.AddedToTree) 
                    { 
                        continue;
                    }
                    if (Device.Type == "F4T")
                    {
                        continue;//skip adding to tree
                    }

                    //*****************don't memory map devices on RMAP Ip address
                    if (Device.Type != "RMAP" && Device.ConnectionType != "WatbusUSB" 
                        && Device.ConnectionType != "Watbus" && DeviceNotOnRMAIp(Device))
                    {
                        continue;
                    }
                    //If ENUM ... all clear
                    int Retries = 100;
                    // The class list is requested once and polled for up to 100 × 50 ms, 5 s per
                    // device. A device with a null ConnectionType skips the wait.
                    while (Device.ConnectionType != null && !Device.ClassesKnown && Retries > 0) //If no ENUM ... request a retry
                    {
                        if (!Device.ClassesRequested)
                        {
                            Device.ClassesRequested = true;
                            Device.RequestClassList();
                        }
                        Thread.Sleep(50);
                        Retries--;
                    }
                    //******************get intances for classes if comm ok          
                    int SubRetries = 0;
                    // Instance and member lists are fetched only once classes are known and the
                    // connection is not "Serial".
                    if (Device.ClassesKnown && Device.ConnectionType != "Serial")
                    {


                        // Each round first assumes everything is known, then clears the flags for
                        // any class still missing its lists. The Requested flags stop requests
                        // from being resent, so later rounds only wait. The worst case is 10
                        // rounds × classes × 20 × 10 ms.
                        while ((!Device.AllInstancesKnown || !Device.AllMembersKnown) && SubRetries < 10)
                        {
                            Device.AllMembersKnown = true;
                            Device.AllInstancesKnown = true;
                            foreach (ClassInfoClass C in Device.DiscoveredClasses)
                            {
                                int nStopCounter = 0;
                                while ((!C.InstancesFound || !C.MembersFound) && nStopCounter < 20)
                                {
                                    if (!C.InstancesRequested)
                                    {
                                        C.InstancesRequested = true;
                                        C.InstanceList = new List<byte>();
                                        Device.RequestInstanceList(C.ClassId);
                                    }

                                    if (!C.MembersRequested)
                                    {
                                        C.MembersRequested = true;
                                        C.MemberList = new List<byte>();
                                        Device.RequestMemberList(C.ClassId);
                                    }

                                    Thread.Sleep(10);
                                    nStopCounter++;
                                }
                                if (!C.InstancesFound)
                                    Device.AllInstancesKnown = false;

                                if (!C.MembersFound)
                                    Device.AllMembersKnown = false;
                            }
                            SubRetries++;
                        }
                    }                   
                
                    //******add class member instance names to nodes and highlight producer nodes if class members known
                    if (Device.ClassesKnown && Device.AllInstancesKnown && Device.AllMembersKnown && !Device.AddedToTree && !Device.AllDiscovered)
                    {
                        // The tree is built only when every class returned both lists. A device
                        // that timed out keeps AddedToTree false, so the next pass waits for it
                        // again.
                        Device.AllDiscovered = true;
                        OnLineEditor.BuildTreeView(Device);
                        Device.AddedToTree = true;
                        treeViewOnLineEdit.Refresh();
                    }
                            
                }//end outer for loop through devices
                // As in SuperFindSerialClasses, the status label and the tree are enabled only
                // when the whole loop ran without an exception.
                lblExportResults.Text = "To add to table: Drag, space bar, or right-click for Class, Member or Instance.";
                lblExportResults.BackColor = Color.Lime;
                treeViewOnLineEdit.Enabled = true;
            }
            catch
            {
            }

        }


      

      

        /// <summary>
        /// Handles at most one queued message per call. Messages other than the three names below
        /// are dequeued and dropped.
        /// </summary>
        private void HandleActionMessages()
        {
            if (ActionMessageQueue.Count > 0)
            {
                string Message = ActionMessageQueue.Dequeue();
                switch (Message)
                {
                    case "DeviceTreeRefresh":  //updates device tree on params instructions page
                        DeviceTreeView.RequestRefresh();
                        DeviceTreeView.Refresh();
                        break;

                    case "GridViewRefresh":
                        // Both grid messages act on the parameter page named by the selected tab's
                        // caption.
                        ParameterTabs.RefreshTab(tabControlParameterSets.SelectedTab.Text);
                        break;

                    case "GridViewBuild":
                       
                        ParameterTabs.BuildPage(tabControlParameterSets.SelectedTab.Text);
                        break;


                }
            }

        }


        /// <summary>
        /// Handles a click on the on-line tree. Depending on the selected format it prepares Modbus
        /// addresses or CIP class labels, then loads names for a class node's unread children. A
        /// left click on any node below device level starts a copy drag.
        /// </summary>
        private void treeViewOnLineEdit_MouseDown(object sender, MouseEventArgs e)
        {
            // JobId is incremented on every click, before the hit test.
            JobId++;
            int Ctr = 0;
            // FirstPull makes the loading message appear once per click, and only if some child
            // still needs reading.
            bool FirstPull = true;

           
            
                //check mouse click coordinates to see if user clicked on node name
            TreeNode SelectedNode = treeViewOnLineEdit.GetNodeAt(e.X, e.Y);
            if (SelectedNode == null)
            {
                return;
            }


                // Checked marks a device node as already prepared, so each device is processed
                // once until it is unchecked.
                if (SelectedNode.Level == 0 && !SelectedNode.Checked)
                {

                    if (cbUseDeviceAddresses.Checked && cbCsvFormatSelect.SelectedItem.ToString().ToUpper().Contains("MODBUS"))
                    {
                        SelectedNode.Checked = true;
                        ModbusAddressUpdate(treeViewOnLineEdit, SelectedNode);
                    }

                    if (!cbUseDeviceAddresses.Checked && cbCsvFormatSelect.SelectedItem.ToString().ToUpper().Contains("MODBUS"))
                    {
                        SelectedNode.Checked = true;
                        ModbusAddClasses(treeViewOnLineEdit, SelectedNode);
                    }

                }
               
                // For CIP formats the label goes on the class node whatever level was clicked:
                // every class for a device, the node itself for a class, the parent for a member
                // and the grandparent for an instance. SetCipString skips nodes that already have
                // a label.
                if (cbUseDeviceAddresses.Checked && (cbCsvFormatSelect.SelectedItem.ToString().ToUpper().Contains("DEVICENET") || cbCsvFormatSelect.SelectedItem.ToString().ToUpper().Contains("ETHERNET IP")))
                {
                    treeViewOnLineEdit.BeginUpdate();
                    if (SelectedNode.Level == 0)
                    {
                        foreach (TreeNode LevelOneNode in SelectedNode.Nodes)
                        {
                            SetCipString(LevelOneNode);
                        }
                    }

                    if (SelectedNode.Level == 1)
                    {
                        SetCipString(SelectedNode);
                    }

                    if (SelectedNode.Level == 2)
                    {
                        SetCipString(SelectedNode.Parent);
                    }

                    if (SelectedNode.Level == 3)
                    {
                        SetCipString(SelectedNode.Parent.Parent);
                    }
                    treeViewOnLineEdit.EndUpdate();
                }


                // Class nodes get their Modbus addresses once, again using Checked as the marker.
                if (SelectedNode.Level == 1 && !SelectedNode.Checked)
                {

                    if (cbUseDeviceAddresses.Checked && cbCsvFormatSelect.SelectedItem.ToString().ToUpper().Contains("MODBUS"))
                    {
                        SelectedNode.Checked = true;
                        ModbusClassAddressUpdate(treeViewOnLineEdit, SelectedNode);
                    }
                }
             
                treeViewOnLineEdit.SelectedNode = SelectedNode;
                // The four attributes read for each child are the same four that
                // GetNodeCurrentValue reads.
                List<Cmi> GenericWatbusCmiList = new List<Cmi>();
                List<TreeNode> PullSubNodes = new List<TreeNode>();
                List<AttributeId> GenericWatbusCmiAttributeList = new List<AttributeId>();
                GenericWatbusCmiAttributeList.Add(AttributeId.Name);
                GenericWatbusCmiAttributeList.Add(AttributeId.UiLabel);
                GenericWatbusCmiAttributeList.Add(AttributeId.RamMemmap);
                GenericWatbusCmiAttributeList.Add(AttributeId.Min);
                // Name loading runs only when the clicked node is a class node.
                if (treeViewOnLineEdit.SelectedNode.Level == 1)
                {
                    foreach (TreeNode InstanceNode in treeViewOnLineEdit.SelectedNode.Nodes)
                    {
                        // Children whose text still starts with "---" have not been read yet; all
                        // others are skipped.
                        if (InstanceNode.Text.StartsWith("---"))
                        {
                            if (FirstPull)
                            {
                                FirstPull = false;
                                lblPleaseWait.Text = "Please wait while loading...";
                                lblPleaseWait.BackColor = Color.Yellow;
                            }
                            Cmi GenericWatbusCmi = new Cmi();
                            GenericWatbusCmi.ClassId = ((ModbusGridInfo)InstanceNode.Tag).Class;
                            GenericWatbusCmi.MemberId = ((ModbusGridInfo)InstanceNode.Tag).Member;
                            // The instance id comes from the first grandchild, so each queued
                            // child must have at least one child node.
                            GenericWatbusCmi.InstanceId = ((ModbusGridInfo)InstanceNode.Nodes[0].Tag).Instance;
                            //model # not supported!
                            GenericWatbusCmiList.Add(GenericWatbusCmi);
                            PullSubNodes.Add(InstanceNode);
                        }

                        // A batch is read when 10 entries are queued, or on the last child,
                        // when Ctr equals Nodes.Count - 1. With 5 children, that is when Ctr
                        // reaches 4. An empty list breaks out, and that is the only exit once the
                        // condition holds.
                        while (GenericWatbusCmiList.Count >= 10 || Ctr >= treeViewOnLineEdit.SelectedNode.Nodes.Count - 1)
                        {
                            // The Parameter is built from the child that closed the batch, not
                            // from each queued entry.
                            ParameterClass Parameter = new ParameterClass();
                            Parameter.Class = ((ModbusGridInfo)InstanceNode.Tag).Class;
                            Parameter.Member = ((ModbusGridInfo)InstanceNode.Tag).Member;
                            Parameter.Instance = ((ModbusGridInfo)InstanceNode.Nodes[0].Tag).Instance;
                            if (GenericWatbusCmiList.Count > 0)
                            {
                                // The device is the tag of the root node two levels above the
                                // child.
                                DeviceClass Device = (DeviceClass)InstanceNode.Parent.Parent.Tag;
                                // Devices that report ReadRandomAny get one read for the whole
                                // batch; all others get one read per entry.
                                if (Device.DiscoveredFunctionsNames.Contains("ReadRandomAny"))
                                {
                                    treeViewOnLineEdit.BeginUpdate();
                                    // A failed batch read waits 10 ms and, like the single
                                    // reads, is cleared; its children keep "---" and are read
                                    // again on the next click.
                                    if (OnLineEditor.GetRandomNames(Device, GenericWatbusCmiList, GenericWatbusCmiAttributeList, Parameter
                                        , PullSubNodes, cbDisplayUnitsC.Checked))
                                    {
                                        GenericWatbusCmiList.Clear();
                                        PullSubNodes.Clear();
                                    }
                                    else
                                    {
                                        Thread.Sleep(10);
                                        GenericWatbusCmiList.Clear();
                                        PullSubNodes.Clear();
                                    }
                                    treeViewOnLineEdit.EndUpdate();
                                }
                                else
                                {
                                    treeViewOnLineEdit.BeginUpdate();

                                    // Single reads are not retried. A failed read only waits
                                    // 10 ms, and the list is cleared afterwards whatever the
                                    // results were.
                                    for (int k = 0; k < GenericWatbusCmiList.Count; k++)
                                    {
                                        if (OnLineEditor.GetSingleNames(Device, GenericWatbusCmiList[k], GenericWatbusCmiAttributeList,
                                            Parameter, PullSubNodes[k], false, cbDisplayUnitsC.Checked))
                                        {

                                        }
                                        else
                                        {
                                            Thread.Sleep(10);
                                        }
                                    }
                                    treeViewOnLineEdit.EndUpdate();
                                    GenericWatbusCmiList.Clear();
                                    PullSubNodes.Clear();
                                }
                            }
                            else
                            {
                                break;
                            }
                        }
                        // Ctr counts every child, read or not. The final batch is still read when
                        // the last child is already named. For example, with 25 unread children
                        // the reads happen at the 10th, 20th and 25th.
                        Ctr++;
                    }
                }
         


          
            // A drag starts only on a left click on a class, member or instance node; device nodes
            // can't be dragged.
            if (treeViewOnLineEdit.SelectedNode != null && treeViewOnLineEdit.SelectedNode.Level >= 1)
            {
                
                if (e.Button == MouseButtons.Left)
                {
                    // DoDragDrop returns only when the drag has finished, so the base call below
                    // runs after the drop.
                    treeViewOnLineEdit.DoDragDrop(treeViewOnLineEdit.SelectedNode, DragDropEffects.Copy);
                }
            }
            
            base.OnMouseDown(e);
        }

        /// <summary>
        /// Does the same preparation and name loading as treeViewOnLineEdit_MouseDown for a given
        /// node, without the hit test and without starting a drag. A null node does nothing.
        /// </summary>
        private void treeViewOnLineEdit_SimulateMouseDown(TreeNode nodeClicked)
        {
            
            JobId++;
            int Ctr = 0;
            bool FirstPull = true;

            TreeNode SelectedNode = nodeClicked;
            if (SelectedNode == null)
            {
                return;
            }


            if (SelectedNode.Level == 0 && !SelectedNode.Checked)
            {

                if (cbUseDeviceAddresses.Checked && cbCsvFormatSelect.SelectedItem.ToString().ToUpper().Contains("MODBUS"))
                {
                    SelectedNode.Checked = true;
                    ModbusAddressUpdate(treeViewOnLineEdit, SelectedNode);
                }

                if (!cbUseDeviceAddresses.Checked && cbCsvFormatSelect.SelectedItem.ToString().ToUpper().Contains("MODBUS"))
                {
                    SelectedNode.Checked = true;
                    ModbusAddClasses(treeViewOnLineEdit, SelectedNode);
                }
            }

            if (cbUseDeviceAddresses.Checked && (cbCsvFormatSelect.SelectedItem.ToString().ToUpper().Contains("DEVICENET") 
                || cbCsvFormatSelect.SelectedItem.ToString().ToUpper().Contains("ETHERNET IP")))
            {
                treeViewOnLineEdit.BeginUpdate();
                if (SelectedNode.Level == 0)
                {
                    foreach (TreeNode LevelOneNode in SelectedNode.Nodes)
                    {
                        SetCipString(LevelOneNode);
                    }
                }

                if (SelectedNode.Level == 1)
                {
                    SetCipString(SelectedNode);
                }

                if (SelectedNode.Level == 2)
                {
                    SetCipString(SelectedNode.Parent);
                }

                if (SelectedNode.Level == 3)
                {
                    SetCipString(SelectedNode.Parent.Parent);
                }
                treeViewOnLineEdit.EndUpdate();
            }


            if (SelectedNode.Level == 1 && !SelectedNode.Checked)
            {

                if (cbUseDeviceAddresses.Checked && cbCsvFormatSelect.SelectedItem.ToString().ToUpper().Contains("MODBUS"))
                {
                    SelectedNode.Checked = true;
                    ModbusClassAddressUpdate(treeViewOnLineEdit, SelectedNode);
                }
            }

            treeViewOnLineEdit.SelectedNode = SelectedNode;
            List<Cmi> GenericWatbusCmiList = new List<Cmi>();
            List<TreeNode> PullSubNodes = new List<TreeNode>();
            List<AttributeId> GenericWatbusCmiAttributeList = new List<AttributeId>();
            GenericWatbusCmiAttributeList.Add(AttributeId.Name);
            GenericWatbusCmiAttributeList.Add(AttributeId.UiLabel);
            GenericWatbusCmiAttributeList.Add(AttributeId.RamMemmap);
            GenericWatbusCmiAttributeList.Add(AttributeId.Min);
            if (treeViewOnLineEdit.SelectedNode.Level == 1)
            {
                foreach (TreeNode InstanceNode in treeViewOnLineEdit.SelectedNode.Nodes)
                {
                    if (InstanceNode.Text.StartsWith("---"))
                    {
                        if (FirstPull)
                        {
                            FirstPull = false;
                            lblPleaseWait.Text = "Please wait while loading...";
                            lblPleaseWait.BackColor = Color.Yellow;
                        }
                        Cmi GenericWatbusCmi = new Cmi();
                        GenericWatbusCmi.ClassId = ((ModbusGridInfo)InstanceNode.Tag).Class;
                        GenericWatbusCmi.MemberId = ((ModbusGridInfo)InstanceNode.Tag).Member;
                        GenericWatbusCmi.InstanceId = ((ModbusGridInfo)InstanceNode.Nodes[0].Tag).Instance;
                        //model # not supported!
                        GenericWatbusCmiList.Add(GenericWatbusCmi);
                        PullSubNodes.Add(InstanceNode);
                    }

                    // Batching works as in the mouse handler: a read happens when 10 children are
                    // queued or at the last child, and an empty list ends the loop.
                    while (GenericWatbusCmiList.Count >= 10 || Ctr >= treeViewOnLineEdit.SelectedNode.Nodes.Count - 1)
                    {
                        ParameterClass Parameter = new ParameterClass();
                        Parameter.Class = ((ModbusGridInfo)InstanceNode.Tag).Class;
                        Parameter.Member = ((ModbusGridInfo)InstanceNode.Tag).Member;
                        Parameter.Instance = ((ModbusGridInfo)InstanceNode.Nodes[0].Tag).Instance;
                        if (GenericWatbusCmiList.Count > 0)
                        {
                            DeviceClass Device = (DeviceClass)InstanceNode.Parent.Parent.Tag;
                            if (Device.DiscoveredFunctionsNames.Contains("ReadRandomAny"))
                            {
                                treeViewOnLineEdit.BeginUpdate();
                                if (OnLineEditor.GetRandomNames(Device, GenericWatbusCmiList, GenericWatbusCmiAttributeList, Parameter
                                , PullSubNodes, cbDisplayUnitsC.Checked))
                                {
                                    GenericWatbusCmiList.Clear();
                                    PullSubNodes.Clear();
                                }
                                else
                                {
                                    Thread.Sleep(10);
                                    GenericWatbusCmiList.Clear();
                                    PullSubNodes.Clear();
                                }
                                treeViewOnLineEdit.EndUpdate();
                            }
                            else
                            {
                                treeViewOnLineEdit.BeginUpdate();
                                for (int k = 0; k < GenericWatbusCmiList.Count; k++)
                                {
                                    if (OnLineEditor.GetSingleNames(Device, GenericWatbusCmiList[k], GenericWatbusCmiAttributeList,
                                        Parameter, PullSubNodes[k], false, cbDisplayUnitsC.Checked))
                                    {

                                    }
                                    else
                                    {
                                        Thread.Sleep(10);
                                    }
                                }
                                treeViewOnLineEdit.EndUpdate();
                                GenericWatbusCmiList.Clear();
                                PullSubNodes.Clear();
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                    Ctr++;
                }
            }
        }




        /// <summary>
        /// Appends the CIP class text to a class node once, using the "CIP:" marker to detect that
        /// it is already there, and stores the CIP class byte in the first child's tag. When no CIP
        /// class is found, the text stays unchanged and byte 0 is stored, so the next click tries
        /// again.
        /// </summary>
        public void SetCipString(TreeNode nodeClicked)
        {
            if (!nodeClicked.Text.Contains("CIP:"))
            {
                byte CipClassByte;
                nodeClicked.Text = nodeClicked.Text + GetCipClassString(
                    (DeviceClass)nodeClicked.Parent.Tag, ((ModbusGridInfo)nodeClicked.Nodes[0].Tag).Class, out CipClassByte);
                ModbusGridInfo MGI = (ModbusGridInfo)nodeClicked.Nodes[0].Tag;
                MGI.CipClass = CipClassByte;
                // Writing the tag back keeps the change if ModbusGridInfo is a value type; for a
                // reference type it is the same object.
                nodeClicked.Nodes[0].Tag = MGI;
            }
        }





        /// <summary>
        /// Maps a device class to a CIP class number, the class plus 100, only when the device's
        /// CIP decoder list has a record for that class. Otherwise it returns an empty string with
        /// byte 0, including on a null list or an exception.
        /// </summary>
        public string GetCipClassString(DeviceClass Device, byte Class, out byte CipClassByte)
        {
            CipListRecord CipRecord = null;
            CipClassByte = 0;
            if (Device.CipDecoderList == null)
            {
                return "";
            }
            try
            {
                int CipClass = Class;
                // Classes 55 to 57 use the record of class 4, and 62 to 64 use that of class 6. So
                // class 56 gives " CIP: 104" and byte 104.
                if (CipClass == 55 || CipClass == 56 || CipClass == 57)
                {
                    CipClass = 4;
                }

                if (CipClass == 62 || CipClass == 63 || CipClass == 64)
                {
                    CipClass = 6;
                }

                CipRecord = Device.CipDecoderList.Find(x => x.Class == CipClass);
                if (CipRecord == null)
                {
                    return "";
                }
                // The mask keeps the sum within a byte; class 6 gives byte 106.
                CipClassByte = (byte)((CipClass + 100) & 0xFF);
                return " CIP: " + (CipClass + 100).ToString();
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Reads the name attributes of one instance node, using the node's own tag for class,
        /// member and instance. It passes true where the click handlers pass false.
        /// </summary>
        private void GetNodeCurrentValue(TreeNode InstanceNode)
        {
            List<Cmi> GenericWatbusCmiList = new List<Cmi>();
            List<TreeNode> PullSubNodes = new List<TreeNode>();
            List<AttributeId> GenericWatbusCmiAttributeList = new List<AttributeId>();
            GenericWatbusCmiAttributeList.Add(AttributeId.Name);
            GenericWatbusCmiAttributeList.Add(AttributeId.UiLabel);
            GenericWatbusCmiAttributeList.Add(AttributeId.RamMemmap);
            GenericWatbusCmiAttributeList.Add(AttributeId.Min);
            Cmi GenericWatbusCmi = new Cmi();
            GenericWatbusCmi.ClassId = ((ModbusGridInfo)InstanceNode.Tag).Class;
            GenericWatbusCmi.MemberId = ((ModbusGridInfo)InstanceNode.Tag).Member;
            GenericWatbusCmi.InstanceId = ((ModbusGridInfo)InstanceNode.Tag).Instance;
            //model # not supported!
            GenericWatbusCmiList.Add(GenericWatbusCmi);
            PullSubNodes.Add(InstanceNode);
            ParameterClass Parameter = new ParameterClass();
            Parameter.Class = ((ModbusGridInfo)InstanceNode.Tag).Class;
            Parameter.Member = ((ModbusGridInfo)InstanceNode.Tag).Member;
            Parameter.Instance = ((ModbusGridInfo)InstanceNode.Tag).Instance;



                if (GenericWatbusCmiList.Count > 0)
            {
                // Instance nodes sit three levels below the device node, whose tag holds the
                // DeviceClass.
                DeviceClass Device = (DeviceClass)InstanceNode.Parent.Parent.Parent.Tag;
                OnLineEditor.GetSingleNames(Device, GenericWatbusCmiList[0], GenericWatbusCmiAttributeList,
                                        Parameter, PullSubNodes[0], true, cbDisplayUnitsC.Checked);
                GenericWatbusCmiList.Clear();
            }
        }

        /// <summary>
        /// Every drag that enters the tree starts as a copy; DragOver then narrows the effect by
        /// source and target.
        /// </summary>
        private void treeViewOnLineEdit_DragEnter(object sender, DragEventArgs e)
        {
            e.Effect = DragDropEffects.Copy;

        }

        private void treeViewOnLineEdit_DragOver(object sender, DragEventArgs e)
        {

            // Only drags that carry a tree node or a tab control are accepted; anything else gets
            // no effect.
            if (e.Data.GetDataPresent(typeof(TreeNode)))
            {
                TreeNode Node = (TreeNode)e.Data.GetData(typeof(TreeNode));

                // Tree nodes are accepted only from this tree, matched by control name, and only
                // from below device level.
                if (Node.TreeView.Name == "treeViewOnLineEdit" && Node.Level >= 1)
                {

                    Point p = treeViewOnLineEdit.PointToClient(new Point(e.X, e.Y));
                    TreeNode node = treeViewOnLineEdit.GetNodeAt(p.X, p.Y);

                    // Only class nodes are drop targets. The target turns light blue and its
                    // visible neighbours turn white, which clears the highlight left by the
                    // previous pointer position.
                    if (node != null && node.Level == 1)
                    {
                        e.Effect = DragDropEffects.Copy;
                        if (node.PrevVisibleNode != null)
                        {
                            node.PrevVisibleNode.BackColor = Color.White;
                        }
                        if (node.NextVisibleNode != null)
                        {
                            node.NextVisibleNode.BackColor = Color.White;
                        }
                        node.BackColor = Color.LightBlue;
                    }
                    else
                    {
                        e.Effect = DragDropEffects.None;

                        // Away from a target, every root and class node is reset to white; the
                        // loop variable named LevelOneNode holds root nodes.
                        foreach (TreeNode LevelOneNode in treeViewOnLineEdit.Nodes)
                        {
                            LevelOneNode.BackColor = Color.White;
                            foreach (TreeNode LevelTwoNode in LevelOneNode.Nodes)
                            {
                                LevelTwoNode.BackColor = Color.White;
                            }
                        }
                    }

                }
                else
                {
                    e.Effect = DragDropEffects.None;
                }
            }
            else if (e.Data.GetDataPresent(typeof(TabControl)))
            {
                TabControl tabCtrl = (TabControl)e.Data.GetData(typeof(TabControl));
                // The dragged tab control's selected tab must be a ParameterTabControlClass, or
                // the cast throws.
                ParameterTabControlClass Tab = (ParameterTabControlClass)tabCtrl.SelectedTab;

                Point p = treeViewOnLineEdit.PointToClient(new Point(e.X, e.Y));
                TreeNode node = treeViewOnLineEdit.GetNodeAt(p.X, p.Y);
                // Tab drags use the same class-node target rule and highlighting as node drags.
                if (node != null && node.Level == 1)
                {
                    e.Effect = DragDropEffects.Copy;
                    if (node.PrevVisibleNode != null)
                    {
                        node.PrevVisibleNode.BackColor = Color.White;
                    }
                    if (node.NextVisibleNode != null)
                    {
                        node.NextVisibleNode.BackColor = Color.White;
                    }
                    node.BackColor = Color.LightBlue;

                }

                else
                {
                    e.Effect = DragDropEffects.None;

                    foreach (TreeNode LevelOneNode in treeViewOnLineEdit.Nodes)
                    {
                        LevelOneNode.BackColor = Color.White;
                        foreach (TreeNode LevelTwoNode in LevelOneNode.Nodes)
                        {
                            LevelTwoNode.BackColor = Color.White;
                        }
                    }
                }

            }
            else
            {
                e.Effect = DragDropEffects.None;
            }

        }

        #endregion
    }


    
}
