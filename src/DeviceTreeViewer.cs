using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using System.Drawing;



namespace ModbusEditor
    {
    /// <summary>
    /// Builds the device tree from MyDevicesReference, grouped into a Standard Bus, an Ethernet and
    /// a USB branch. MyTreeView must be assigned before Refresh is called.
    /// </summary>
    class DeviceTreeViewer
        {
        // class variables
        public TreeView MyTreeView;
        public List<DeviceClass> MyDevicesReference;
        public ContextMenuStrip PopUpMenu;
        public bool RefreshNeeded;
        public bool DeviceScanComplete;
        public bool ShowDetails;
        /// <summary>
        /// Invoked once the joining notice is removed from the tree by NotificationTimer.
        /// </summary>
        public ScanCompleteDelegate ScanComplete;
        
        // stuff that needs to be created at object creation
        private System.Windows.Forms.Timer NotificationTimer;
        private System.Windows.Forms.Timer SendingDoneTimer;

        // constants
        const Byte dImageIndexTalvevan = 3;
        const Byte dImageIndexEtherCat = 4;
        const Byte dImageIndexEthernet = 5;
        const Byte dImageIndexUSB = 6;
        /// <summary>
        /// Matched by exact text in MyTreeView_MouseDown; the node reads "Sending..." for the
        /// second after a click (or until another save node is clicked), so clicks on it
        /// meanwhile do nothing.
        /// </summary>
        const String SaveToken = "<Right Click> Save to Non-Volatile";
        const String EtherCatStateToken = "<Right Click> EtherCAT State: ";



        // constructors =================================================================

        public DeviceTreeViewer()
            {
            CreateObjects();
            }

        public DeviceTreeViewer(Boolean ShowClassDetails)
            {
            CreateObjects();
            ShowDetails = ShowClassDetails;
            }

        private void CreateObjects()
            {
            NotificationTimer = new System.Windows.Forms.Timer();
            // The joining notice stays for 3000 ms after this viewer is created, not after the
            // most recent refresh.
            NotificationTimer.Interval = 3000;
            NotificationTimer.Enabled = true;
            NotificationTimer.Tick += new EventHandler(NotificationTimer_Tick);

            SendingDoneTimer = new System.Windows.Forms.Timer();
            SendingDoneTimer.Interval = 1000;
            SendingDoneTimer.Enabled = false;
            SendingDoneTimer.Tick += new EventHandler(SendingDoneTimer_Tick);
            }

        // events and C# tickmarks ======================================================

        public delegate void ScanCompleteDelegate();





        // public methods ===============================================================

        // Called by the parent regularly so that the list can be refreshed as needed.
        public void Refresh()
            {
            // Rebuilding is skipped unless RequestRefresh has been called since the last rebuild.
            if (!RefreshNeeded)
                return;     // nothing to do.



            // Cleared before the rebuild, so the this.Refresh() calls made by the Add*Nodes
            // methods return at once and do not recurse.
            RefreshNeeded = false;

            // stop and draw, then allow to draw.
            MyTreeView.BeginUpdate();
                
            MyTreeView.Nodes.Clear();
            AddWatbusNodes();   // populate the list with stuff.
            AddEthernetNodes();   // populate the list with stuff.
            AddUsbNodes();   // populate the list with stuff.
            
            // Removing before adding keeps one handler on the tree whatever the number of
            // refreshes; without it each refresh would send save once more per click.
            MyTreeView.MouseDown -= new System.Windows.Forms.MouseEventHandler(this.MyTreeView_MouseDown);
            MyTreeView.MouseDown += new System.Windows.Forms.MouseEventHandler(this.MyTreeView_MouseDown);
            // The notice is added again only while the timer runs; once it has fired, later
            // rebuilds leave it out.
            if(NotificationTimer.Enabled)
                AddNotification();

            MyTreeView.EndUpdate();
            }


        // Something has changed.  Request a refresh next time the parent calls the 
        // tree viewer.
        public void RequestRefresh()
            {
            RefreshNeeded = true;
            }



        // Event Handlers ===============================================================


        // Special Task: Implements the right mouse button selection option.
        private void MyTreeView_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
            {
            if (e.Button != System.Windows.Forms.MouseButtons.Right)
                return;

            TreeNode n = MyTreeView.GetNodeAt(e.X, e.Y);

            if (n == null)
                return;


            if (n.Text == SaveToken)
                {
                // The save node sits directly under the model-number node, whose Tag holds the
                // DeviceClass.
                DeviceClass dev = (DeviceClass) n.Parent.Tag;

                dev.SendSaveNonVolatile();

                n.Text = "Sending...";

                // The node goes in Tag so the tick can restore its text; a second click before the
                // tick restores the earlier node's text at once before its own node is stored.
                if (SendingDoneTimer.Enabled)
                    ((TreeNode)SendingDoneTimer.Tag).Text = SaveToken;
                SendingDoneTimer.Tag = n;
                SendingDoneTimer.Enabled = true;
                }
                
            return;
            }

        private void SendingDoneTimer_Tick(object sender, EventArgs e)
            {
            SendingDoneTimer.Enabled = false;

            TreeNode n = (TreeNode)SendingDoneTimer.Tag;

            // If a refresh has since cleared the tree, this updates a node no longer shown.
            n.Text = SaveToken;
            }


        /// <summary>
        /// Lists devices with ConnectionType "Watbus", showing their Watbus address; devices
        /// without a model number are left out.
        /// </summary>
        private void AddWatbusNodes()
            {
            // Draw a top-level node for this category
            TreeNode t;
            t = MyTreeView.Nodes.Add("Standard Bus Devices");
            t.ImageIndex = dImageIndexTalvevan;
            t.SelectedImageIndex = dImageIndexTalvevan;

            // Step through all Devices of this type that we have on record
            // Do not do anything if there are no devices that we have found yet

            if (MyDevicesReference != null)
                for (int m = 0; m < MyDevicesReference.Count; m++)
                    {
                    DeviceClass myDevice = MyDevicesReference[m];

                    // sanity check
                    if (myDevice == null)
                        continue;



                    // now for some real work.

                    if (myDevice.ConnectionType != "Watbus")
                        continue;

                    DeviceInfoClass dinfo = myDevice.DeviceInfo;

                    // if the device does not have a model number, we should not be working with it yet.
                    if (dinfo.ModelNumber == null)
                        continue;

                    // top level node is a devices model number.

                    TreeNode tnow;
                    tnow = t.Nodes.Add(dinfo.ModelNumber);
                    tnow.ContextMenuStrip = PopUpMenu;
                    tnow.Tag = myDevice;
                    
                    // conditional sub-level node for save operation.
                    if (myDevice.Type == "RMZ")
                        {
                        TreeNode saveNode;
                        saveNode = tnow.Nodes.Add(SaveToken);
                        // Index 100 lies past any likely image list, so these nodes show no image
                        // of their own.
                        saveNode.ImageIndex = 100;
                        saveNode.SelectedImageIndex = 100;
                        saveNode.NodeFont = new System.Drawing.Font("Arial", 10, FontStyle.Underline);
                        saveNode.ForeColor = Color.Blue;

                        }



                    // second level: Zone
                    TreeNode p;
                    p = tnow.Nodes.Add("Zone " + dinfo.Zone);
                    p.ImageIndex = 100;
                    p.SelectedImageIndex = 100;
                    p.NodeFont = new System.Drawing.Font("Arial", 10);

                    // second level: Watbus Address
                    p = tnow.Nodes.Add("Watbus Address " + dinfo.WatbusAddress);
                    p.ImageIndex = 100;
                    p.SelectedImageIndex = 100;
                    p.NodeFont = new System.Drawing.Font("Arial", 10);

                    // second level: Name
                    p = tnow.Nodes.Add("Name " + dinfo.Name);
                    p.ImageIndex = 100;
                    p.SelectedImageIndex = 100;
                    p.NodeFont = new System.Drawing.Font("Arial", 10);

                    // second level: SerialNumber
                    p = tnow.Nodes.Add("SN " + dinfo.SerialNumber);
                    p.ImageIndex = 100;
                    p.SelectedImageIndex = 100;
                    p.NodeFont = new System.Drawing.Font("Arial", 10);

                    // second level: Revision
                    p = tnow.Nodes.Add("Revision " + dinfo.FirmwareVersion);
                    p.ImageIndex = 100;
                    p.SelectedImageIndex = 100;
                    p.NodeFont = new System.Drawing.Font("Arial", 10);


                    // third level: Discovered Classes
                    if (myDevice.ClassesKnown)
                        {
                        // Builds the Classes subtree beneath the model-number node.
                        AddClassInfo(tnow, myDevice, myDevice.DiscoveredClasses);
                        this.Refresh();
                        }

                    }

            // Only the category node is expanded; device nodes stay collapsed.
            t.Expand();


            return;

            }

        /// <summary>
        /// Same layout as AddWatbusNodes for "WatbusEthernet" devices, with IP Address taken from
        /// dinfo.Location in place of the Watbus address.
        /// </summary>
        private void AddEthernetNodes()
            {
            // Draw a top-level node for this category
            TreeNode t;
            t = MyTreeView.Nodes.Add("Ethernet Devices");
            t.ImageIndex = dImageIndexEthernet;
            t.SelectedImageIndex = dImageIndexEthernet;

            // Step through all Devices of this type that we have on record
            // Do not do anything if there are no devices that we have found yet

            if (MyDevicesReference != null)
                for (int m = 0; m < MyDevicesReference.Count; m++)
                    {
                    DeviceClass myDevice = MyDevicesReference[m];

                    // sanity check
                    if (myDevice == null)
                        continue;

                    // now for some real work.

                    if (myDevice.ConnectionType != "WatbusEthernet")
                        continue;

                    DeviceInfoClass dinfo = myDevice.DeviceInfo;

                    // if the device does not have a model number, we should not be working with it yet.
                    if (dinfo.ModelNumber == null)
                        continue;

                    // top level node is a devices model number.

                    TreeNode tnow;
                    tnow = t.Nodes.Add(dinfo.ModelNumber);
                    tnow.ContextMenuStrip = PopUpMenu;
                    tnow.Tag = myDevice;

                    // conditional sub-level node for save operation.
                    if (myDevice.Type == "RMZ")
                        {
                        TreeNode saveNode;
                        saveNode = tnow.Nodes.Add(SaveToken);
                        saveNode.ImageIndex = 100;
                        saveNode.SelectedImageIndex = 100;
                        saveNode.NodeFont = new System.Drawing.Font("Arial", 10, FontStyle.Underline);
                        saveNode.ForeColor = Color.Blue;

                        }

                    // second level: Zone
                    TreeNode p;
                    p = tnow.Nodes.Add("Zone " + dinfo.Zone);
                    p.ImageIndex = 100;
                    p.SelectedImageIndex = 100;
                    p.NodeFont = new System.Drawing.Font("Arial", 10);


                    // second level: Name
                    p = tnow.Nodes.Add("Name " + dinfo.Name);
                    p.ImageIndex = 100;
                    p.SelectedImageIndex = 100;
                    p.NodeFont = new System.Drawing.Font("Arial", 10);

                    // second level: SerialNumber
                    p = tnow.Nodes.Add("SN " + dinfo.SerialNumber);
                    p.ImageIndex = 100;
                    p.SelectedImageIndex = 100;
                    p.NodeFont = new System.Drawing.Font("Arial", 10);

                    // second level: Revision
                    p = tnow.Nodes.Add("Revision " + dinfo.FirmwareVersion);
                    p.ImageIndex = 100;
                    p.SelectedImageIndex = 100;
                    p.NodeFont = new System.Drawing.Font("Arial", 10);

                    // second level: IP Address
                    p = tnow.Nodes.Add("IP Address " + dinfo.Location);
                    p.ImageIndex = 100;
                    p.SelectedImageIndex = 100;
                    p.NodeFont = new System.Drawing.Font("Arial", 10);


                    // third level: Discovered Classes
                    if (myDevice.ClassesKnown)
                        {
                        AddClassInfo(tnow, myDevice, myDevice.DiscoveredClasses);
                        this.Refresh();
                        }


                    }

            t.Expand();


            return;

            }

        /// <summary>
        /// Same layout for "WatbusUSB" devices, with no address row.
        /// </summary>
        private void AddUsbNodes()
            {
            // Draw a top-level node for this category
            TreeNode t; 
            t = MyTreeView.Nodes.Add("USB Devices");
            t.ImageIndex = dImageIndexUSB;
            t.SelectedImageIndex = dImageIndexUSB;

            // Step through all Devices of this type that we have on record
            // Do not do anything if there are no devices that we have found yet

            if (MyDevicesReference != null)
                for (int m = 0; m < MyDevicesReference.Count; m++)
                    {
                    DeviceClass myDevice = MyDevicesReference[m];

                    // sanity check
                    if (myDevice == null)
                        continue;



                    // now for some real work.

                    if (myDevice.ConnectionType != "WatbusUSB")
                        continue;

                    DeviceInfoClass dinfo = myDevice.DeviceInfo;

                    // if the device does not have a model number, we should not be working with it yet.
                    if (dinfo.ModelNumber == null)
                        continue;

                    // top level node is a devices model number.
                    TreeNode tnow;
                    tnow = t.Nodes.Add(dinfo.ModelNumber);
                    tnow.ContextMenuStrip = PopUpMenu;
                    tnow.Tag = myDevice;

                    // conditional sub-level node for save operation.
                    if (myDevice.Type == "RMZ")
                        {
                        TreeNode saveNode;
                        saveNode = tnow.Nodes.Add(SaveToken);
                        saveNode.ImageIndex = 100;
                        saveNode.SelectedImageIndex = 100;
                        saveNode.NodeFont = new System.Drawing.Font("Arial", 10, FontStyle.Underline);
                        saveNode.ForeColor = Color.Blue;

                        }

                    // second level: Zone
                    TreeNode p;
                    p = tnow.Nodes.Add("Zone " + dinfo.Zone);
                    p.ImageIndex = 100;
                    p.SelectedImageIndex = 100;
                    p.NodeFont = new System.Drawing.Font("Arial", 10);


                    // second level: Name
                    p = tnow.Nodes.Add("Name " + dinfo.Name);
                    p.ImageIndex = 100;
                    p.SelectedImageIndex = 100;
                    p.NodeFont = new System.Drawing.Font("Arial", 10);

                    // second level: SerialNumber
                    p = tnow.Nodes.Add("SN " + dinfo.SerialNumber);
                    p.ImageIndex = 100;
                    p.SelectedImageIndex = 100;
                    p.NodeFont = new System.Drawing.Font("Arial", 10);

                    // second level: Revision
                    p = tnow.Nodes.Add("Revision " + dinfo.FirmwareVersion);
                    p.ImageIndex = 100;
                    p.SelectedImageIndex = 100;
                    p.NodeFont = new System.Drawing.Font("Arial", 10);


                    // third level: Discovered Classes
                    if (myDevice.ClassesKnown)
                        {
                        AddClassInfo(tnow, myDevice, myDevice.DiscoveredClasses);
                        this.Refresh();
                        }

                    }

            t.Expand();


            return;

            }


        /// <summary>
        /// Adds a "Classes" node with one "Name:ClassId" child per class, and beneath each child a
        /// list of its instances.
        /// </summary>
        public void AddClassInfo(TreeNode Node, DeviceClass Dev, List<ClassInfoClass> DiscoveredClasses)
            {
            TreeNode t = Node.Nodes.Add("Classes");
            t.ImageIndex = 100;
            t.SelectedImageIndex = 100;
            t.NodeFont = new System.Drawing.Font("Arial", 10);

            // DiscoveredClasses must not be null once ClassesKnown is true, or the foreach throws.
            foreach (ClassInfoClass c in DiscoveredClasses)
                {
                // Add a node directly underneath the "Classes"
                TreeNode d = t.Nodes.Add(c.Name + ":" + c.ClassId );
                d.ImageIndex = 100;
                d.SelectedImageIndex = 100;
                d.NodeFont = new System.Drawing.Font("Arial", 10);

                // if there are active instances, show them as a comma separated list
                if (c.InstanceList != null)
                    {
                    String s = "";
                    // Concatenate the instance list into a single string
                    foreach(Byte b in c.InstanceList)
                        {
                        // For instances 1, 2 and 5 this gives "1,2,5," before the trailing comma
                        // is cut.
                        s = s + b + ",";
                        }
                    // if the last character is a comma, whack it.
                    if (s.Length > 1)
                        s = s.Remove(s.Length -1);

                    // Add to the tree and style it just like the class name above it.
                    TreeNode i = d.Nodes.Add( s );
                    i.ImageIndex = 100;
                    i.SelectedImageIndex = 100;
                    i.NodeFont = new System.Drawing.Font("Arial", 10);
                    }
                }

            }

        private void AddNotification()
            {
            TreeNode t = MyTreeView.Nodes.Add("...Device are joining the network...");
            
            t.ImageIndex = 0;
            t.SelectedImageIndex = 0;

            // The tick uses this node to find and remove the notice; a later rebuild creates a new
            // node, and the stored one is always the latest.
            NotificationTimer.Tag = t;
            }

        private void NotificationTimer_Tick(Object sender, EventArgs e)
            {
            // Runs once: after the first tick the timer stays off, so the notice never comes back
            // and ScanComplete fires only once.
            NotificationTimer.Enabled = false;

            // If no refresh ran within the first 3 seconds, Tag is null and there is no notice to
            // remove, but the scan is still marked complete.
            if (NotificationTimer.Tag != null)
                {
                TreeNode t = (TreeNode)NotificationTimer.Tag;
                MyTreeView.Nodes.Remove(t);
                }

            DeviceScanComplete = true;
            // tell anything waiting for the scan that it is complete
            if (ScanComplete != null)
                ScanComplete();
            }

        


        }
    }
