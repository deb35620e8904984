/*
 * Discovers online devices, turns them into the online editor tree, and lets the user read
 * parameter names and drag nodes out of it. DeviceScanComplete runs a 45-pass loop calling
 * SuperReloadDeviceTree and SuperFindSerialClasses, which poll flags on each DeviceClass
 * (ClassesRequested, ClassesKnown, AddedToTree, AllDiscovered) and build a device's nodes once its
 * lists are in. It then marks producer members and fills the location drop-down. The mouse-down
 * handlers read names for unnamed member nodes in batches of up to ten, and the drag handlers
 * accept drops only on class nodes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using System.Management;
using Talvevan.EZZone.Services;
using Talvevan.EZZone.Tracker;
using Talvevan.EZZone.Watbus;

namespace ModbusEditor
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Runs after discovery and blocks the calling thread while it scans. Each of the loop's
        /// passes may itself wait on every device inside SuperReloadDeviceTree. When Devices is
        /// empty it returns at once, before the labels, the tree or this.Enabled are touched. The
        /// tree is then walked as device (level 0), class (level 1) and member (level 2) nodes.
        /// </summary>
        private void DeviceScanComplete()
        {
            // SerialFoundFirstPass is true only on the first loop pass. SerialReadActive counts
            // the passes that add a 300 ms wait, and SerialFoundSecondPass is an extra reason to
            // keep looping while that count is below 30.
            bool SerialFoundFirstPass = true;
            int SerialReadActive = 0;
            bool SerialFoundSecondPass = false;

            if (Devices.Count < 1) return; //No devices discovered?

            // Rebuilt from the model numbers of the devices found so far; devices whose
            // ModelNumber is still null are left out.
            listBoxDevices.Items.Clear();
            foreach (DeviceClass m in Devices)
            {
                if (m.DeviceInfo.ModelNumber != null) listBoxDevices.Items.Add(m.DeviceInfo.ModelNumber);
            }
            string ScanMessage = "";
            // Builds the transport wording of the wait message; when neither USB nor Ethernet is
            // enabled the text stays empty.
            if (SetupPage.PortSettings.UseUSB && !SetupPage.PortSettings.UseEthernet)
            {
                ScanMessage += "USB";
            }
            else if (SetupPage.PortSettings.UseUSB && SetupPage.PortSettings.UseEthernet)
            {
                ScanMessage += "USB and Ethernet";
            }
            else if (!SetupPage.PortSettings.UseUSB && SetupPage.PortSettings.UseEthernet)
            {
                ScanMessage += "Ethernet";
            }
            lblExportResults.Text = "Please wait while discovering " + ScanMessage + " devices...";
            lblExportResults.BackColor = Color.Yellow;
            // Refresh repaints the label at once, so the message shows before the blocking loop
            // starts.
            lblExportResults.Refresh();

            // The first pass overwrites this 30 with 0, so it does not affect the count below.
            SerialReadActive = 30;
            int ScanLoops = 0;      //Limit total overall searches
            // Runs exactly 45 passes. SerialReadActive climbs from 0 to 30 over passes 1 to 30,
            // each with a 300 ms sleep. On pass 31 SerialFoundSecondPass turns false, long before
            // ScanLoops reaches 45, so the second condition never lengthens the loop.
            while (ScanLoops < (25 + 20) || SerialFoundSecondPass)
            {
                // Each pass retries devices not yet in the tree, and SuperFindSerialClasses below
                // handles Watbus serial devices, so a device whose lists arrive late can still be
                // added on a later pass.
                SuperReloadDeviceTree();
                Thread.Sleep(10);
                // On the first pass only, the serial wait count is reset and, when serial scanning
                // is on, the status switches to the serial message.
                if (SerialFoundFirstPass)
                {
                    SerialReadActive = 0;
                    SerialFoundFirstPass = false;
                    if (SetupPage.PortSettings.UseSerial)
                    {
                        lblExportResults.Text = "Please wait while discovering serial devices (This may take a few seconds)...";
                        lblExportResults.BackColor = Color.Yellow;
                        lblExportResults.Refresh();
                    }
                }
                if (SerialReadActive < 30)   //Extend device scan a total of 300 x 30 = 9 seconds. Gives serial a chance to add back in.
                {
                    SerialFoundSecondPass = true;
                    SerialReadActive++;
                    Thread.Sleep(300);
                }
                else SerialFoundSecondPass = false;

                SuperFindSerialClasses();
                ScanLoops ++;
           }

            //Read latest Id names and toubleshooting numbers
            foreach (DeviceClass m in Devices)
            {
                // Decoders are read only for devices that report a model number, the same filter
                // used for listBoxDevices.
                if (m.DeviceInfo.ModelNumber != null)
                {
                    OnLineEditor.GetModbusDecoder(m);

                    OnLineEditor.GetCipDecoder(m); 
                }
            }

            //Check for producers and change the color in the tree
            treeViewOnLineEdit.BeginUpdate();
            // Walks device, class and member nodes. Every member node's Tag must be a
            // ModbusGridInfo, or an exception is thrown.
            foreach (TreeNode DeviceNode in treeViewOnLineEdit.Nodes)   //Step through Devices Nodes
            {
                foreach (TreeNode ClassNode in DeviceNode.Nodes)
                {
                    foreach (TreeNode Node in ClassNode.Nodes)
                    {
                        // A new ToolTipClass per member holds the search key, and its match method
                        // is the predicate handed to Producers.Any.
                        ToolTipClass ToolTipTest = new ToolTipClass();
                        Node.ToolTipText = "Member " + ((ModbusGridInfo)Node.Tag).Member;
                        // The key is the trimmed class and member joined by a comma and space, so
                        // class 4 member 1 gives "4, 1".
                        ToolTipTest.searchString = ((ModbusGridInfo)Node.Tag).Class.ToString().Trim() + ", " + ((ModbusGridInfo)Node.Tag).Member.ToString().Trim();

                        //Populate ToolTip with a "Producer" TroubleShooting number
                        if (Producers.Any(ToolTipTest.match))
                        {
                            // Matching members get " Producer" appended to the tooltip and a light
                            // green background; the rest keep the plain "Member n" tooltip.
                            Node.ToolTipText += " Producer";
                            Node.BackColor = Color.LightGreen;
                        }
                    }
                }
            }
            
            //Build device location strings
            bool WatbusPresent = false;
            // Second walk over the device nodes, which appends entries to cbLocationSelector; each
            // device node's Tag must be its DeviceClass.
            foreach (TreeNode DeviceNode in treeViewOnLineEdit.Nodes)
            {
                DeviceClass MyDevice = (DeviceClass)DeviceNode.Tag;
                // RMAP devices reached over the network (neither Watbus nor WatbusUSB) get an "IP"
                // entry. Models starting with "AT" are labelled AT instead of by Type.
                if ((MyDevice.Type == "RMAP") && (MyDevice.ConnectionType != "WatbusUSB") && (MyDevice.ConnectionType != "Watbus"))
                {
                    if (MyDevice.DeviceInfo.ModelNumber.StartsWith("AT"))
                    {
                        cbLocationSelector.Items.Add("AT SN " + MyDevice.DeviceInfo.SerialNumber + " IP " + MyDevice.DeviceInfo.Location);
                    }
                    else
                    {
                        cbLocationSelector.Items.Add(MyDevice.Type + " SN " + MyDevice.DeviceInfo.SerialNumber + " IP " + MyDevice.DeviceInfo.Location);
                    }
                }

                //Check if RMAP is from a USB connect device. If so, add it to the valid device dropdown
                bool IsUsbFound = false;
                // A device counts as USB only if some UsbLocationSerialNumbers entry has Item2
                // equal to its location and Item1 containing its serial number. The loop stops at
                // the first hit.
                for (int counter = 0; counter < DiscoveryService.UsbLocationSerialNumbers.Count; counter++)
                {
                    if (DiscoveryService.UsbLocationSerialNumbers[counter].Item2.Equals(MyDevice.DeviceInfo.Location) && DiscoveryService.UsbLocationSerialNumbers[counter].Item1.Contains(MyDevice.DeviceInfo.SerialNumber))
                    {
                        IsUsbFound = true;
                        break;
                    }
                }
                // USB entries are made for RMAP devices, or for devices whose Type equals the
                // first three characters of CustomDeviceName. They are made only when the device
                // is connected as WatbusUSB and was matched above.
                if (((MyDevice.Type == "RMAP" || (MyDevice.Type == CustomDeviceName.Substring(0, 3))) && (MyDevice.ConnectionType == "WatbusUSB") && (IsUsbFound) == true))
                {
                    if (MyDevice.DeviceInfo.ModelNumber.StartsWith("AT"))
                    {
                        cbLocationSelector.Items.Add("AT SN " + MyDevice.DeviceInfo.SerialNumber + " USB " + MyDevice.DeviceInfo.Location);
                    }
                    else
                    {
                        cbLocationSelector.Items.Add(MyDevice.Type + " SN " + MyDevice.DeviceInfo.SerialNumber + " USB " + MyDevice.DeviceInfo.Location);
                    }
                }

                // One Watbus device anywhere in the tree is enough for the single "Serial" entry
                // added after the loop.
                if (MyDevice.ConnectionType == "Watbus") WatbusPresent = true;  //Ok to add "Serial"

                // Every device node is dimmed here, whatever its type.
                DeviceNode.ForeColor = Color.LightGray; //Dim all nodes. Restore online results
            }
            if (WatbusPresent)    //Add if Watbus node is in tree
            {
                cbLocationSelector.Items.Add("Serial");
            }
            treeViewOnLineEdit.EndUpdate();

            //Display All Online RMA PLUS and RMA MAX devices in device location selection drop-down
            if (cbLocationSelector.Items.Count > 0)
            {
                // With at least one entry, the first is selected before UpdateValidDevicesList
                // runs; with none, the combo text shows a message instead.
                cbLocationSelector.SelectedIndex = 0;
                UpdateValidDevicesList(); // Populate listBoxDevices.Items              
            }
            else
            {
                cbLocationSelector.Text = "No USB-Connected RMA PLUS Found.";
            }
            // Turns the form back on; reached only when at least one device was found.
            this.Enabled = true;
        }


        /// <summary>
        /// Handles only Watbus serial devices, and none when serial use is off. A device whose
        /// class list is unknown and not yet requested gets a request, which also sets SerialFound
        /// and clears AddedToTree so it can be built again. Once its classes are known,
        /// SuperGetSerialMemberInstances is called on every pass. Any exception ends the pass
        /// silently, and DeviceScanComplete calls again on its next pass.
        /// </summary>
        private void SuperFindSerialClasses()
        {
            try
            {
                // Indexes Devices with the count of DeviceTreeView.MyDevicesReference, so Devices
                // must hold at least that many entries; otherwise the pass ends in the catch.
                for (int j = 0; j < DeviceTreeView.MyDevicesReference.Count; j++)
                {
                    DeviceClass MyDevice = Devices[j];

                    if (!SetupPage.PortSettings.UseSerial && MyDevice.ConnectionType == "Watbus") continue;

                    if (MyDevice.ConnectionType != "Watbus") continue; //Skip if not a Watbus device

                    if (MyDevice.ConnectionType != null && MyDevice.ClassesKnown == false)
                    {
                        if (MyDevice.ClassesRequested == false)
                        {
                            MyDevice.RequestClassList();
                            SerialFound = true;                      // Release hold on serial
                            MyDevice.AddedToTree = false;           //Let it be added to tree again
                        }
                    }
                    if (MyDevice.ClassesKnown) SuperGetSerialMemberInstances(MyDevice);
                }

                // Set on every pass, so on the first scan pass these lime instructions replace the
                // yellow wait messages set by DeviceScanComplete; lblPleaseWait is cleared too.
                lblExportResults.Text = "To add to table: Drag, space bar, or right-click for Class, Member or Instance.";
                lblExportResults.BackColor = Color.Lime;
                treeViewOnLineEdit.Enabled = true;
                lblPleaseWait.Text = "";
                lblPleaseWait.BackColor = Color.LightGray;
            }
            catch
            {
                //Ignore errors
            }
        }

        /// <summary>
        /// Blocks the UI thread. Each class is polled at most 20 times with a 10 ms
        /// sleep between polls, so the worst case is classes x 20 x 10 ms.
        /// </summary>
        private void SuperGetSerialMemberInstances(DeviceClass Device)
        {
            // Marks the device busy while its classes are polled. InstancesRequested and
            // MembersRequested make each request go out once per class, and each list is reset to
            // empty just before its request.
            Device.InstanceMembersPending = true;
            foreach (ClassInfoClass DiscoveredClass in Device.DiscoveredClasses)
            {
                int FindCounts = 0;
                while ((DiscoveredClass.InstancesFound == false || DiscoveredClass.MembersFound == false) && FindCounts < 20)
                {
                    if (DiscoveredClass.InstancesRequested == false)
                    {
                        DiscoveredClass.InstancesRequested = true;
                        DiscoveredClass.InstanceList = new List<byte>();
                        Device.RequestInstanceList(DiscoveredClass.ClassId);
                    }

                    if (DiscoveredClass.MembersRequested == false)
                    {
                        DiscoveredClass.MembersRequested = true;
                        DiscoveredClass.MemberList = new List<byte>();
                        Device.RequestMemberList(DiscoveredClass.ClassId);
                    }
                    Thread.Sleep(10);
                    FindCounts++;
                }
            }

            // Both flags are set true even if a class did not answer within its 20 polls, so the
            // tree below is built from whatever lists have arrived.
            Device.InstanceMembersPending = false;
            Device.AllInstancesKnown = true;
            Device.AllMembersKnown = true;

            // Builds the nodes only if they are not already there. SuperFindSerialClasses cleared
            // AddedToTree when it requested the class list, so a serial device is built once its
            // classes are known.
            if (Device.ClassesKnown && Device.AddedToTree == false)
            {
                Device.AllDiscovered = true;
                OnLineEditor.BuildTreeView(Device);
                Device.AddedToTree = true;
                treeViewOnLineEdit.Refresh();
            }
        }

        /// <summary>
        /// Builds nodes for devices not yet in the tree, one device at a time, blocking throughout.
        /// Per device it waits up to 100 x 50 ms = 5 s for the class list, then runs up to 10
        /// rounds over its classes at up to 20 x 10 ms per class. With 8 silent classes that is 5 s
        /// + 10 x 8 x 200 ms = 21 s for one device. Errors are swallowed.
        /// </summary>
        private void SuperReloadDeviceTree()
        {
            try
            {
                for (int j = 0; j < DeviceTreeView.MyDevicesReference.Count; j++)
                {
                    DeviceClass MyDevice = Devices[j];

                    // OnLine tab serial drop-down = "No" do not included serial
                    if (!SetupPage.PortSettings.UseSerial && MyDevice.ConnectionType == "Watbus") continue;

                    // Tree nodes for this device were already added
                    if (MyDevice.AddedToTree) continue;
                    // F4T devices never get nodes from this method.
                    if (MyDevice.Type == "F4T") continue;

                    // If not an RMA Plus, it is already in the discovered device list, but may not be on the RMA network
                    if (MyDevice.Type != "RMAP" && MyDevice.ConnectionType != "WatbusUSB" && MyDevice.ConnectionType != "Watbus" && DeviceNotOnRMAIp(MyDevice)) continue;

                    // The class list request goes out once, guarded by ClassesRequested.
                    // ClassesKnown is then polled every 50 ms until Timeout polls have run, after
                    // which the device is left out for this pass. Devices with a null
                    // ConnectionType skip the wait.
                    const int Timeout = 100;
                    int TimeOutCountInstance = Timeout;
                    while (MyDevice.ConnectionType != null && (MyDevice.ClassesKnown == false) && TimeOutCountInstance > 0)
                    {
                        if (MyDevice.ClassesRequested == false)
                        {
                            MyDevice.ClassesRequested = true;
                            MyDevice.RequestClassList();
                        }
                        Thread.Sleep(50);
                        TimeOutCountInstance --;
                    }

                    int ScanInstanceCount = 0;
                    // Devices whose ConnectionType is "Serial" skip instance and member polling,
                    // so they reach the tree below only if both All flags were already true.
                    if (MyDevice.ClassesKnown && MyDevice.ConnectionType != "Serial")
                    {
                        // Both flags are set to true at the start of each round and cleared by any
                        // class still missing, so the loop keeps going until every class has
                        // answered or 10 rounds have run.
                        while ((!MyDevice.AllInstancesKnown || !MyDevice.AllMembersKnown) && ScanInstanceCount < 10)
                        {
                            MyDevice.AllMembersKnown = true;
                            MyDevice.AllInstancesKnown = true;
                            foreach (ClassInfoClass DiscoveredClass in MyDevice.DiscoveredClasses)
                            {
                                // Each class is polled at most 20 x 10 ms per round. Requests are
                                // sent only once, so later rounds just wait again for replies.
                                int Find = 0;
                                while ((!DiscoveredClass.InstancesFound || !DiscoveredClass.MembersFound) && Find < 20)
                                {
                                    if (DiscoveredClass.InstancesRequested == false)
                                    {
                                        DiscoveredClass.InstancesRequested = true;
                                        DiscoveredClass.InstanceList = new List<byte>();
                                        MyDevice.RequestInstanceList(DiscoveredClass.ClassId);
                                    }
                                    if (DiscoveredClass.MembersRequested == false)
                                    {
                                        DiscoveredClass.MembersRequested = true;
                                        DiscoveredClass.MemberList = new List<byte>();
                                        MyDevice.RequestMemberList(DiscoveredClass.ClassId);
                                    }
                                    Thread.Sleep(10);
                                    Find++;
                                }

                                if (DiscoveredClass.InstancesFound == false) MyDevice.AllInstancesKnown = false;
                                if (DiscoveredClass.MembersFound == false) MyDevice.AllMembersKnown = false;
                            }
                            ScanInstanceCount++;
                        }
                    }
                    // AllDiscovered is set before BuildTreeView so this method builds a device at
                    // most once, and AddedToTree keeps it out of later passes.
                    if (MyDevice.ClassesKnown && MyDevice.AllInstancesKnown &&
                        MyDevice.AllMembersKnown && (MyDevice.AddedToTree == false) && (MyDevice.AllDiscovered == false))
                    {
                        MyDevice.AllDiscovered = true;
                        OnLineEditor.BuildTreeView(MyDevice);
                        MyDevice.AddedToTree = true;
                        treeViewOnLineEdit.Refresh();
                    }
                }
                // Reached after every device was tried, so a pass that ends without an exception
                // restores the lime instructions and enables the tree.
                lblExportResults.Text = "To add to table: Drag, space bar, or right-click for Class, Member or Instance.";
                lblExportResults.BackColor = Color.Lime;
                treeViewOnLineEdit.Enabled = true;
            }
            catch
            {
                //Ignore errors
            }
        }

        /// <summary>
        /// Handles at most one queued message per call, and an unknown string is dequeued and
        /// dropped. The grid cases use the selected parameter tab's text as the key.
        /// </summary>
        private void HandleActionMessages()
        {
            if (ActionMessageQueue.Count > 0)
            {
                string message = ActionMessageQueue.Dequeue();
                switch (message)
                {
                    case "DeviceTreeRefresh":
                        DeviceTreeView.RequestRefresh();    //Tell What thread to update with thread safe invoke 
                        DeviceTreeView.Refresh();
                        break;
                    case "GridViewRefresh":
                        ParameterTabs.RefreshTab(tabControlParameterSets.SelectedTab.Text);
                        break;
                    case "GridViewBuild":
                        ParameterTabs.BuildPage(tabControlParameterSets.SelectedTab.Text);
                        break;
                }
            }
        }

        /// <summary>
        /// Runs on every mouse press in the online tree (level 0 device, 1 class, 2 member, 3
        /// instance). It first sets up address or CIP data for the clicked part. For a class node
        /// it then reads names for members whose text still starts with "---". Finally it starts a
        /// copy drag.
        /// </summary>
        private void treeViewOnLineEdit_MouseDown(object sender, MouseEventArgs e)
        {
            JobId++; //Restarts GetName check for button pushes

            // Index of the member being visited, counted for every member whether or not it needs
            // a read; it shows when the last member is reached.
            int counter = 0;

            // Lets the please-wait label be set once per click, on the first member that needs a
            // read.
            bool DeviceMessage = true;

            TreeNode nodeClicked = treeViewOnLineEdit.GetNodeAt(e.X, e.Y);

            if (nodeClicked == null) return;    //Just indenting the blob of code following

            if (nodeClicked.Level == 0 && (nodeClicked.Checked == false)) //Add data structures on device connection before singles are clicked
            {
                // Checked serves as a done marker: it is set before the Modbus address or class
                // setup runs, so each device is set up once while it stays checked.
                // cbUseDeviceAddresses decides which of the two runs.
                if (cbUseDeviceAddresses.Checked && cbCsvFormatSelect.SelectedItem.ToString().ToUpper().Contains("MODBUS"))
                {
                    nodeClicked.Checked = true;
                    ModbusAddressUpdate(treeViewOnLineEdit, nodeClicked);
                }
                if (cbUseDeviceAddresses.Checked == false && cbCsvFormatSelect.SelectedItem.ToString().ToUpper().Contains("MODBUS"))
                {
                    nodeClicked.Checked = true;
                    ModbusAddClasses(treeViewOnLineEdit, nodeClicked);
                }
            }
            //Add new addresses when a change from one type of mapping to DeviceNet or CIP strings. (only want new ids when changing format)
            if (cbUseDeviceAddresses.Checked && (cbCsvFormatSelect.SelectedItem.ToString().ToUpper().Contains("DEVICENET") || cbCsvFormatSelect.SelectedItem.ToString().ToUpper().Contains("ETHERNET IP")))
            {
                treeViewOnLineEdit.BeginUpdate();
                // Whatever level was clicked, the class node at or above it gets its CIP text; a
                // device click covers all its classes. SetCipString skips nodes that already carry
                // one.
                if (nodeClicked.Level == 0)
                {
                    foreach (TreeNode ClassNode in nodeClicked.Nodes)
                    {
                        SetCipString(ClassNode);
                    }
                }
                if (nodeClicked.Level == 1)
                {
                    SetCipString(nodeClicked);
                }
                if (nodeClicked.Level == 2)
                {
                    SetCipString(nodeClicked.Parent);
                }
                if (nodeClicked.Level == 3)
                {
                    SetCipString(nodeClicked.Parent.Parent);
                }
                treeViewOnLineEdit.EndUpdate();
            }

            // If device selected or de-selected, update Foundation map addresses
            if (nodeClicked.Level == 1 && nodeClicked.Checked == false)
            {
                // Class nodes get the same once-only Checked treatment before their Modbus
                // addresses are updated.
                if (cbUseDeviceAddresses.Checked && cbCsvFormatSelect.SelectedItem.ToString().ToUpper().Contains("MODBUS"))
                {
                    nodeClicked.Checked = true;
                    ModbusClassAddressUpdate(treeViewOnLineEdit, nodeClicked);
                }
            }

            // The rest of the method works from SelectedNode, so it is set to the clicked node
            // first.
            treeViewOnLineEdit.SelectedNode = nodeClicked;
            List<Talvevan.EZZone.Watbus.Cmi> Cmis = new List<Talvevan.EZZone.Watbus.Cmi>();
            List<TreeNode> Nodes = new List<TreeNode>();

            // Each name read asks for value, TSM id, id type and id name.
            List<AttributeId> MyAttributeCollection = new List<AttributeId>();
            MyAttributeCollection.Add(AttributeId.Value);
            MyAttributeCollection.Add(AttributeId.TsmId);
            MyAttributeCollection.Add(AttributeId.IdType);
            MyAttributeCollection.Add(AttributeId.IdName);

            //Get names for specific level instance nodes Can give detailed info. that a regular drag misses
            if (treeViewOnLineEdit.SelectedNode.Level == 1)
            {
                foreach (TreeNode node in treeViewOnLineEdit.SelectedNode.Nodes)
                {
                    // A member whose text starts with "---" has no name yet. Its request uses the
                    // instance of its first child, so it needs at least one child whose Tag is a
                    // ModbusGridInfo.
                    if (node.Text.StartsWith("---"))
                    {
                        if (DeviceMessage)
                        {
                            DeviceMessage = false;
                            lblPleaseWait.Text = "Please wait while loading...";
                            lblPleaseWait.BackColor = Color.Yellow;
                        }
                        Talvevan.EZZone.Watbus.Cmi MyCmi = new Talvevan.EZZone.Watbus.Cmi();
                        MyCmi.ClassId = ((ModbusGridInfo)node.Tag).Class;
                        MyCmi.MemberId = ((ModbusGridInfo)node.Tag).Member;
                        MyCmi.InstanceId = ((ModbusGridInfo)node.Nodes[0].Tag).Instance;
                        Cmis.Add(MyCmi);    //Very first values in the list
                        Nodes.Add(node);
                    }
                    // A batch is sent once 10 requests have been collected or the last
                    // member has been reached. For example, with 10 members the check passes when
                    // counter reaches 9.
                    while (Cmis.Count >= 10 || counter >= treeViewOnLineEdit.SelectedNode.Nodes.Count-1) //Last node = number of nodes - 1 
                    {
                        // Built from the member now being visited. That is the last one added to
                        // the batch or, on the last member, possibly one that needed no read. It
                        // reads node.Nodes[0] too, so any member reaching here needs a child.
                        ParameterClass MyParameterCmi = new ParameterClass();

                        MyParameterCmi.Class = ((ModbusGridInfo)node.Tag).Class;
                        MyParameterCmi.Member = ((ModbusGridInfo)node.Tag).Member;
                        MyParameterCmi.Instance = ((ModbusGridInfo)node.Nodes[0].Tag).Instance;

                        // On the last member the loop comes round again after the batch is
                        // cleared, and the empty list then takes the break, which ends it.
                        if (Cmis.Count > 0)
                        {
                            // The device is the member's grandparent, the class node's parent.
                            DeviceClass MyDevice = (DeviceClass)node.Parent.Parent.Tag;
                            if (MyDevice.DiscoveredFunctionsNames.Contains("ReadRandomAny"))   //If random Is available we can ignore the next code segment
                            {
                                treeViewOnLineEdit.BeginUpdate();
                                // When the call fails, the batch is cleared after a sleep, as
                                // for single reads; its members keep "---" and are read again on
                                // the next click.
                                if (OnLineEditor.GetRandomNames(MyDevice, Cmis, MyAttributeCollection, MyParameterCmi, Nodes))
                                {
                                    Cmis.Clear();
                                    Nodes.Clear();
                                }
                                else
                                {
                                    Thread.Sleep(10);
                                    Cmis.Clear();
                                    Nodes.Clear();
                                }
                                treeViewOnLineEdit.EndUpdate();
                            }
                            else
                            {
                                treeViewOnLineEdit.BeginUpdate();
                                // Without random reads each collected member is read alone. A
                                // failed read only adds a 10 ms pause before the next member, and
                                // the batch is cleared afterwards either way.
                                for (int i = 0; i < Cmis.Count; i++)
                                {
                                    if (OnLineEditor.GetSingleNames(MyDevice, Cmis[i], MyAttributeCollection, MyParameterCmi, Nodes[i], false)) //For onLine tab
                                    {
                                    }
                                    else
                                    {
                                        Thread.Sleep(10);
                                    }
                                }
                                treeViewOnLineEdit.EndUpdate();

                                Cmis.Clear();
                                Nodes.Clear();
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                    counter++;
                }
            }
            // Only class, member and instance nodes are dragged, and only with the left button;
            // DoDragDrop does not return until the drag ends. The event is then passed to the
            // form's OnMouseDown.
            if (treeViewOnLineEdit.SelectedNode != null && treeViewOnLineEdit.SelectedNode.Level >= 1 && e.Button == MouseButtons.Left)
            {
                treeViewOnLineEdit.DoDragDrop(treeViewOnLineEdit.SelectedNode, DragDropEffects.Copy);
            }
            base.OnMouseDown(e);
        }

        /// <summary>
        /// Performs the same setup and batched name reads as treeViewOnLineEdit_MouseDown, for a
        /// node the caller passes. It has no hit test, no drag and no OnMouseDown call. A null node
        /// returns after JobId has already been incremented.
        /// </summary>
        private void treeViewOnLineEdit_SimulateMouseDown(TreeNode nodeClicked)
        {
            JobId++; //Restarts GetName check for button pushes

            int counter = 0;

            bool DeviceMessage = true;

            if (nodeClicked == null) return;    //Just indenting the blob of code following

            if (nodeClicked.Level == 0 && (nodeClicked.Checked == false)) //Add data structures on device connection before singles are clicked
            {
                if (cbUseDeviceAddresses.Checked && cbCsvFormatSelect.SelectedItem.ToString().ToUpper().Contains("MODBUS"))
                {
                    nodeClicked.Checked = true;
                    ModbusAddressUpdate(treeViewOnLineEdit, nodeClicked);
                }
                if (cbUseDeviceAddresses.Checked == false && cbCsvFormatSelect.SelectedItem.ToString().ToUpper().Contains("MODBUS"))
                {
                    nodeClicked.Checked = true;
                    ModbusAddClasses(treeViewOnLineEdit, nodeClicked);
                }
            }
            //Add new addresses when a change from one type of mapping to DeviceNet or CIP strings. (only want new ids when changing format)
            if (cbUseDeviceAddresses.Checked && (cbCsvFormatSelect.SelectedItem.ToString().ToUpper().Contains("DEVICENET") || cbCsvFormatSelect.SelectedItem.ToString().ToUpper().Contains("ETHERNET IP")))
            {
                treeViewOnLineEdit.BeginUpdate();
                if (nodeClicked.Level == 0)
                {
                    foreach (TreeNode ClassNode in nodeClicked.Nodes)
                    {
                        SetCipString(ClassNode);
                    }
                }
                if (nodeClicked.Level == 1)
                {
                    SetCipString(nodeClicked);
                }
                if (nodeClicked.Level == 2)
                {
                    SetCipString(nodeClicked.Parent);
                }
                if (nodeClicked.Level == 3)
                {
                    SetCipString(nodeClicked.Parent.Parent);
                }
                treeViewOnLineEdit.EndUpdate();
            }

            // If device selected or de-selected, update Foundation map addresses
            if (nodeClicked.Level == 1 && nodeClicked.Checked == false)
            {
                if (cbUseDeviceAddresses.Checked && cbCsvFormatSelect.SelectedItem.ToString().ToUpper().Contains("MODBUS"))
                {
                    nodeClicked.Checked = true;
                    ModbusClassAddressUpdate(treeViewOnLineEdit, nodeClicked);
                }
            }

            treeViewOnLineEdit.SelectedNode = nodeClicked;
            List<Talvevan.EZZone.Watbus.Cmi> Cmis = new List<Talvevan.EZZone.Watbus.Cmi>();
            List<TreeNode> Nodes = new List<TreeNode>();

            List<AttributeId> MyAttributeCollection = new List<AttributeId>();
            MyAttributeCollection.Add(AttributeId.Value);
            MyAttributeCollection.Add(AttributeId.TsmId);
            MyAttributeCollection.Add(AttributeId.IdType);
            MyAttributeCollection.Add(AttributeId.IdName);

            //Get names for specific level instance nodes Can give detailed info. that a regular drag misses
            if (treeViewOnLineEdit.SelectedNode.Level == 1)
            {
                foreach (TreeNode node in treeViewOnLineEdit.SelectedNode.Nodes)
                {
                    if (node.Text.StartsWith("---"))
                    {
                        if (DeviceMessage)
                        {
                            DeviceMessage = false;
                            lblPleaseWait.Text = "Please wait while loading...";
                            lblPleaseWait.BackColor = Color.Yellow;
                        }
                        Talvevan.EZZone.Watbus.Cmi MyCmi = new Talvevan.EZZone.Watbus.Cmi();
                        MyCmi.ClassId = ((ModbusGridInfo)node.Tag).Class;
                        MyCmi.MemberId = ((ModbusGridInfo)node.Tag).Member;
                        MyCmi.InstanceId = ((ModbusGridInfo)node.Nodes[0].Tag).Instance;
                        Cmis.Add(MyCmi);    //Very first values in the list
                        Nodes.Add(node);
                    }
                    // This uses the same batching rule and the same failure handling as in the
                    // mouse-down handler.
                    while (Cmis.Count >= 10 || counter >= treeViewOnLineEdit.SelectedNode.Nodes.Count-1) //Last node = number of nodes - 1 
                    {
                        ParameterClass MyParameterCmi = new ParameterClass();

                        MyParameterCmi.Class = ((ModbusGridInfo)node.Tag).Class;
                        MyParameterCmi.Member = ((ModbusGridInfo)node.Tag).Member;
                        MyParameterCmi.Instance = ((ModbusGridInfo)node.Nodes[0].Tag).Instance;

                        if (Cmis.Count > 0)
                        {
                            DeviceClass MyDevice = (DeviceClass)node.Parent.Parent.Tag;
                            if (MyDevice.DiscoveredFunctionsNames.Contains("ReadRandomAny"))   //If random Is available we can ignore the next code segment
                            {
                                treeViewOnLineEdit.BeginUpdate();
                                if (OnLineEditor.GetRandomNames(MyDevice, Cmis, MyAttributeCollection, MyParameterCmi, Nodes)) //For onLine tab
                                {
                                    Cmis.Clear();
                                    Nodes.Clear();
                                }
                                else
                                {
                                    Thread.Sleep(10);
                                    Cmis.Clear();
                                    Nodes.Clear();
                                }
                                treeViewOnLineEdit.EndUpdate();
                            }
                            else
                            {
                                treeViewOnLineEdit.BeginUpdate();
                                for (int i = 0; i < Cmis.Count; i++)
                                {
                                    if (OnLineEditor.GetSingleNames(MyDevice, Cmis[i], MyAttributeCollection, MyParameterCmi, Nodes[i], false)) //For onLine tab
                                    {
                                    }
                                    else
                                    {
                                        Thread.Sleep(10);
                                    }
                                }
                                treeViewOnLineEdit.EndUpdate();

                                Cmis.Clear();
                                Nodes.Clear();
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                    counter++;
                }
            }
        }

        /// <summary>
        /// Appends a CIP class number to a class node's text once, using "CIP:" as the guard. A
        /// class with no CIP record gets an empty suffix, so it is looked up again on each call.
        /// The device comes from the parent node's Tag and the class id from the first child's tag,
        /// which also stores the CIP byte (0 when none).
        /// </summary>
        public void SetCipString(TreeNode nodeClicked)
        {
            if (!nodeClicked.Text.Contains("CIP:"))
            {
                byte Cip;
                nodeClicked.Text = nodeClicked.Text + GetCipClassString((DeviceClass)nodeClicked.Parent.Tag, ((ModbusGridInfo)nodeClicked.Nodes[0].Tag).Class, out Cip);
                ModbusGridInfo CIP = (ModbusGridInfo)nodeClicked.Nodes[0].Tag;
                CIP.CipClass = Cip;
                // Assigning the tag back keeps the CipClass change even when ModbusGridInfo is a
                // value type.
                nodeClicked.Nodes[0].Tag = CIP;
            }
        }

        /// <summary>
        /// Returns " CIP: n" with n = class + 100, and the same value masked to a byte. It returns
        /// an empty string and 0 when the device has no CIP decoder list, no record matches, or an
        /// exception is thrown. Example: class 56 maps to 4, and if a record with ValueId 4 exists
        /// the results are " CIP: 104" and 104.
        /// </summary>
        public string GetCipClassString(DeviceClass Device, byte Class, out byte CipClassByte)
        {
            CipListRecord MyCipClass = null; //Loop variable DiscoveredClass
            CipClassByte = 0;
            if (Device.CipDecoderList == null) return "";
            try
            {


                int ClassInt = Class;

                //Special handing for rma 30,40 and 50 voltage classes
                ClassInt = (ClassInt == 55 || ClassInt == 56 || ClassInt == 57) ? 4 : ClassInt;
                // Classes 62 to 64 likewise collapse to 6 before the lookup, so three classes
                // share one CIP class.
                ClassInt = (ClassInt == 62 || ClassInt == 63 || ClassInt == 64) ? 6 : ClassInt;
                MyCipClass = Device.CipDecoderList.Find(x => x.ValueId == ClassInt);  //First record in consumer cip table Instance

                if (MyCipClass == null)
                {
                    return ""; //No CIP
                }
                // The byte is masked to 8 bits while the text is not: class 200 gives " CIP: 300"
                // and a byte of 44.
                CipClassByte = (byte)((ClassInt + 100) & 0xFF);
                return (" CIP: " + (ClassInt + 100).ToString());

            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Reads value and names for one instance node (level 3) in a single read, passing true
        /// where the online tab passes false. The device is the node's great-grandparent.
        /// </summary>
        private void GetNodeCurrentValue(TreeNode InstanceNode)
        {
            List<Talvevan.EZZone.Watbus.Cmi> Cmis = new List<Talvevan.EZZone.Watbus.Cmi>();
            List<TreeNode> Nodes = new List<TreeNode>();

            List<AttributeId> MyAttributeCollection = new List<AttributeId>();
            MyAttributeCollection.Add(AttributeId.Value);
            MyAttributeCollection.Add(AttributeId.TsmId);
            MyAttributeCollection.Add(AttributeId.IdType);
            MyAttributeCollection.Add(AttributeId.IdName);

            Talvevan.EZZone.Watbus.Cmi MyCmi = new Talvevan.EZZone.Watbus.Cmi();
            MyCmi.ClassId = ((ModbusGridInfo)InstanceNode.Tag).Class;
            MyCmi.MemberId = ((ModbusGridInfo)InstanceNode.Tag).Member;
            MyCmi.InstanceId = ((ModbusGridInfo)InstanceNode.Tag).Instance;
            Cmis.Add(MyCmi);    //Very first values in the list
            Nodes.Add(InstanceNode);

            ParameterClass MyParameterCmi = new ParameterClass();
            MyParameterCmi.Class = ((ModbusGridInfo)InstanceNode.Tag).Class;
            MyParameterCmi.Member = ((ModbusGridInfo)InstanceNode.Tag).Member;
            MyParameterCmi.Instance = ((ModbusGridInfo)InstanceNode.Tag).Instance;

            if (Cmis.Count > 0)
            {
                DeviceClass MyDevice = (DeviceClass)InstanceNode.Parent.Parent.Parent.Tag;
                OnLineEditor.GetSingleNames(MyDevice, Cmis[0], MyAttributeCollection, MyParameterCmi, Nodes[0], true);    //For wfsCsvMaker
                Cmis.Clear();
            }
        }
        /// <summary>
        /// Accepts any drag on entry; DragOver then narrows the effect to allowed sources and
        /// targets.
        /// </summary>
        private void treeViewOnLineEdit_DragEnter(object sender, DragEventArgs e)
        {
            e.Effect = DragDropEffects.Copy;
        }
        /// <summary>
        /// Allows a copy only onto a class node (level 1), for a class or deeper node from this
        /// same tree or for a TabControl. The target turns light blue and its visible neighbours
        /// white. Off-target, every device and class node is reset to white, which leaves deeper
        /// nodes' colours as they are.
        /// </summary>
        private void treeViewOnLineEdit_DragOver(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(TreeNode)))
            {
                TreeNode SourceNode = (TreeNode)e.Data.GetData(typeof(TreeNode));

                // Nodes from another tree, and device nodes from this one, are refused.
                if ((SourceNode.TreeView.Name == "treeViewOnLineEdit") && (SourceNode.Level >= 1))
                {
                    // DragEventArgs gives screen coordinates, so they are converted to client
                    // coordinates before the hit test.
                    Point pt = treeViewOnLineEdit.PointToClient(new Point(e.X, e.Y));
                    TreeNode DestinationNode = treeViewOnLineEdit.GetNodeAt(pt.X, pt.Y);

                    if (DestinationNode != null && DestinationNode.Level == 1)
                    {
                        e.Effect = DragDropEffects.Copy;

                        if (DestinationNode.PrevVisibleNode != null)
                        {
                            DestinationNode.PrevVisibleNode.BackColor = Color.White;
                        }
                        if (DestinationNode.NextVisibleNode != null)
                        {
                            DestinationNode.NextVisibleNode.BackColor = Color.White;
                        }

                        DestinationNode.BackColor = Color.LightBlue;

                    }
                    else
                    {
                        e.Effect = DragDropEffects.None;

                        foreach (TreeNode device in treeViewOnLineEdit.Nodes)
                        {
                            device.BackColor = Color.White;
                            foreach (TreeNode clas in device.Nodes)
                            {
                                clas.BackColor = Color.White;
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
                TabControl tabControl = (TabControl)e.Data.GetData(typeof(TabControl));

                // The dragged TabControl's selected tab must be a ParameterTabControlClass for
                // this cast.
                ParameterTabControlClass tabPage = (ParameterTabControlClass)tabControl.SelectedTab;

                Point pt = treeViewOnLineEdit.PointToClient(new Point(e.X, e.Y));
                TreeNode DestinationNode = treeViewOnLineEdit.GetNodeAt(pt.X, pt.Y);

                if (DestinationNode != null && DestinationNode.Level == 1)
                {
                    e.Effect = DragDropEffects.Copy;

                    if (DestinationNode.PrevVisibleNode != null)
                    {
                        DestinationNode.PrevVisibleNode.BackColor = Color.White;
                    }
                    if (DestinationNode.NextVisibleNode != null)
                    {
                        DestinationNode.NextVisibleNode.BackColor = Color.White;
                    }

                    DestinationNode.BackColor = Color.LightBlue;

                }
                else
                {
                    e.Effect = DragDropEffects.None;

                    foreach (TreeNode device in treeViewOnLineEdit.Nodes)
                    {
                        device.BackColor = Color.White;
                        foreach (TreeNode clas in device.Nodes)
                        {
                            clas.BackColor = Color.White;
                        }
                    }
                }
            }
            else
            {
                // Any other data format is refused.
                e.Effect = DragDropEffects.None;
            }
        }
    }
}
