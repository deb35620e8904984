/*
 * Finds the drive letters Windows assigned to the storage disks of connected devices and keeps a
 * flow panel of mount, unmount and reset buttons in step with them. populatePGButtons and
 * populateRMAPButtons query every WMI disk drive and pair a disk with a controller when its model
 * name matches exactly and both serials fall in the same block of ten. They then follow partitions
 * to logical disks to read the letters, store them on the DeviceClass, and relabel buttons found
 * by Name and tagged serial. GetDriveStatus2 registers qualifying tree devices in PGUSBDevice and
 * builds their button row once per serial, which it remembers in mountedDevSerialNumbers. The
 * remaining code computes Modbus register addresses for tree nodes, waits on a bool held in the
 * tree's Tag before appending to the tree, and handles tree, grid, drag and menu events.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using System.Threading;
using Microsoft.Win32;
using System.Management;
using System.Reflection;
using System.Linq;
using System.Text;


namespace ModbusEditor
{
    public partial class Form1 : Form
    {
        // get the volume GUID from the drive name
        private static string GetVolumeGuidPath(string mountPoint)
        {
            // The buffer holds 50 characters and is passed with that same size to
            // GetVolumeNameForVolumeMountPoint. The call's return value is not checked, so the
            // caller gets whatever text the buffer holds afterwards.
            StringBuilder VolumeGUID = new StringBuilder(50);
            GetVolumeNameForVolumeMountPoint(mountPoint, VolumeGUID, 50);
            return VolumeGUID.ToString();
        }

        /// <summary>
        /// Rescans every device in PGUSBDevice when myUsbDeviceIn is null, otherwise just that
        /// device. For each device it searches all disks for its NOR and RAM disk models and saves
        /// their letters on the device. It adds a button row when AddButton is set and a disk
        /// matched, then enables and relabels the pgram and pgnor buttons tagged with the same
        /// serial. The string returned is always empty.
        /// </summary>
        string populatePGButtons(DeviceClass myUsbDeviceIn, int PGCount, bool AddButton)
        {
            bool foundNorDrive = false;
            bool foundRamDrive = false;
            int serNum = 3333;
            // found records that some disk matched; it is cleared only after a button row has been
            // added, not at the start of each device.
            bool found = false;
            string driveLetter = "";
            string RamdriveLetter = "";



            List<DeviceClass> myUSBDeviceList = new List<DeviceClass>();
            // Assigning the list reference means the shared PGUSBDevice list itself is iterated,
            // so it must not be added to or removed from while this loop runs.
            if (myUsbDeviceIn == null)
                myUSBDeviceList = PGUSBDevice;
            else
                myUSBDeviceList.Add(myUsbDeviceIn);

            foreach (DeviceClass myUsbDevice in myUSBDeviceList)
            {
                // Cleared per device so a device with no matching disk gets empty names and Mount
                // labels instead of the previous device's letters.
                driveLetter = "";
                RamdriveLetter = "";

                try
                {
                    // A serial that is null, not numeric or too large for an int throws here, and
                    // 8888 is used instead, which places such devices in block 888.
                    serNum = int.Parse(myUsbDevice.DeviceInfo.SerialNumber);
                }
                catch
                {
                    serNum = 8888;
                }
                // Any exception from WMI or from building the button row ends this device's scan
                // silently and may leave the stored names unchanged. The relabelling loop after it
                // still runs with the letters found before the failure.
                try
                {
                    // All physical disks are listed once for each device, so every device costs a
                    // full disk enumeration plus partition and logical-disk queries for the disks
                    // that match it.
                    ObjectQuery DV = new ObjectQuery("SELECT * FROM Win32_DiskDrive");

                    ManagementObjectSearcher surferNew = new ManagementObjectSearcher(DV);

                    foreach (ManagementObject NewDV in surferNew.Get())
                    {
                        foundNorDrive = false; // start false each assume none port to start
                        foundRamDrive = false;

                        string devID = (string)NewDV.Properties["DeviceID"].Value;

                        // The doubled braces emit literal braces around the disk's relative WMI
                        // path, the form an ASSOCIATORS OF query needs; this searcher only runs
                        // when the disk matches.
                        string PartQuery = String.Format(
                                "associators of {{{0}}} where AssocClass = Win32_DiskDriveToDiskPartition",
                                NewDV.Path.RelativePath);
                        ManagementObjectSearcher PartSurfer = new ManagementObjectSearcher(PartQuery);

                        string caption = (string)NewDV.Properties["Caption"].Value;


                        string Model = Convert.ToString(NewDV.Properties["Model"].Value);
                        string SerialNumber = (string)NewDV.Properties["SerialNumber"].Value;
                        // Disks that are not Talvevan keep this placeholder. They can never match,
                        // because the checks below require exact Talvevan model names.
                        int deviceSerNum = 4444;
                        // if the device is made by Talvevan,  then we should find the driver tied to it, account for splits on zone assembly devices (using divide by 10)
                        if (Model.ToString().Contains("Talvevan"))
                        {
                            try
                            {
                                // A missing serial property throws on ToString and a non-numeric
                                // one on Parse. Both give 2222, which sits in block 222 and
                                // matches only a controller whose serial is between 2220 and 2229.
                                deviceSerNum = int.Parse(NewDV.Properties["SerialNumber"].Value.ToString());
                            }
                            catch
                            {
                                deviceSerNum = 2222;
                            }
                        }
                        // if Model = Talvevan NOR FLASH USB Device, then that's the POWERGLIDE NOR Drive
                        if (Model.ToString() == "Talvevan NOR FLASH USB Device" && (serNum / 10 == deviceSerNum / 10))
                            foundNorDrive = true;
                        // Serials are compared by integer division, so a disk belongs to a
                        // controller when both serials fall in the same block of ten. For
                        // example, with a divisor of 10, 1234 and 1237 both give 123 and match,
                        // while 1234 and 1241 do not.
                        if (Model.ToString() == "Talvevan RAM DISK USB Device" && (serNum / 10 == deviceSerNum / 10))
                            foundRamDrive = true;

                        // if foundNorDrive is true, then we need to discover the logical drive letter 
                        // and we know that both the RAM drive and the NOR drive are mounted in Windoze
                        if (foundNorDrive || foundRamDrive)
                        {
                            // found is set as soon as the model and block match, even if the disk
                            // has no partition or letter, so a row can still be added with empty
                            // names.
                            found = true;
                            // Each partition leads to its logical disks; if several are found, the
                            // last Name read, in a form such as E:, is the one kept.
                            foreach (ManagementObject PartNew in PartSurfer.Get())
                            {

                                string LDQuery = String.Format(
                                        "associators of {{{0}}} where AssocClass = Win32_LogicalDiskToPartition",
                                        PartNew.Path.RelativePath);
                                ManagementObjectSearcher LDSurfer = new ManagementObjectSearcher(LDQuery);

                                foreach (ManagementObject LDNew in LDSurfer.Get())
                                {
                                    // A disk has a single model string, so at most one of these
                                    // flags is true and the letter lands in only one variable.
                                    if (foundNorDrive)
                                        driveLetter = Convert.ToString(LDNew.Properties["Name"].Value);
                                    if (foundRamDrive)
                                        RamdriveLetter = Convert.ToString(LDNew.Properties["Name"].Value);
                                }
                            }
                        }

                    }

                    // These are written after all disks are checked, so a second matching disk of
                    // the same kind overwrites the first. FlashDriveName is blanked because this
                    // scan has no SD model.
                    myUsbDevice.NorDriveName = driveLetter;
                    myUsbDevice.RamDriveName = RamdriveLetter;
                    myUsbDevice.FlashDriveName = "";

                    // With AddButton false, as in the final refresh pass of GetDriveStatus2, only
                    // the stored names and the labels change.
                    if (found && AddButton)
                    {
                        AddRowOfPGButtons(driveLetter, RamdriveLetter, myUsbDevice);
                        found = false;
                    }
                }
                catch
                {
                }
                // let's try to find our two buttons with this device, and change the Text associated
                // and activate the button

                foreach (Button mButton in flpMountButtons.Controls)
                {
                    // The conditions short-circuit, so only buttons named pgram or pgnor need a
                    // DeviceClass in Tag. Every control in flpMountButtons must still be a Button,
                    // or the foreach cast throws.
                    if (mButton.Name == "pgram" && ((DeviceClass)mButton.Tag).DeviceInfo.SerialNumber == myUsbDevice.DeviceInfo.SerialNumber)
                    {
                        mButton.Enabled = true;
                        // An empty letter is read as not mounted and offers Mount; the label then
                        // shows two spaces where the letter would be.
                        if (RamdriveLetter != "")
                        {
                            mButton.Text = "Unmount POWERGLIDE RAM " + RamdriveLetter + " " + myUsbDevice.DeviceInfo.SerialNumber;
                        }
                        else
                        {
                            mButton.Text = "Mount POWERGLIDE RAM " + RamdriveLetter + " " + myUsbDevice.DeviceInfo.SerialNumber;
                        }

                    }
                    if (mButton.Name == "pgnor" && ((DeviceClass)mButton.Tag).DeviceInfo.SerialNumber == myUsbDevice.DeviceInfo.SerialNumber)
                    {
                        mButton.Enabled = true;
                        if (driveLetter != "")
                        {
                            mButton.Text = "Unmount POWERGLIDE NOR " + driveLetter + " " + myUsbDevice.DeviceInfo.SerialNumber;
                        }
                        else
                        {
                            mButton.Text = "Mount POWERGLIDE NOR " + driveLetter + " " + myUsbDevice.DeviceInfo.SerialNumber;
                        }
                    }
                }

            }
            return "";
        }
        /// <summary>
        /// Runs the same scan as populatePGButtons for RMAUSBDevice, with a third model, the micro
        /// SD disk, whose letter goes to FlashDriveName and the sd button. Its relabelling loop
        /// reads the names back from the device. It also refreshes location highlighting through
        /// UpdateValidDevicesList whenever a nor button matches. The string returned is always
        /// empty.
        /// </summary>
        string populateRMAPButtons(DeviceClass myUsbDeviceIn, int RMAPCount, bool AddButton)
        {
            int serNum = 3333;
            bool foundSDDrive = false;
            bool foundNorDrive = false;
            bool foundRamDrive = false;
            bool found = false;
            string driveLetter = "";
            string RamSDdriveLetter = "";
            string RamdriveLetter = "";

            List<DeviceClass> myUSBDeviceList = new List<DeviceClass>();
            if (myUsbDeviceIn == null)
                myUSBDeviceList = RMAUSBDevice;
            else
                myUSBDeviceList.Add(myUsbDeviceIn);

            foreach (DeviceClass myUsbDevice in myUSBDeviceList)
            {
                driveLetter = "";
                RamSDdriveLetter = "";
                RamdriveLetter = "";

                try
                {
                    // As in populatePGButtons, an unparsable controller serial becomes 8888.
                    serNum = int.Parse(myUsbDevice.DeviceInfo.SerialNumber);
                }
                catch
                {
                    serNum = 8888;
                }
                // An exception anywhere in the disk scan is swallowed, and the button loop below
                // still runs.
                try
                {
                    ObjectQuery DV = new ObjectQuery("SELECT * FROM Win32_DiskDrive");

                    ManagementObjectSearcher surferNew = new ManagementObjectSearcher(DV);

                    foreach (ManagementObject NewDV in surferNew.Get())
                    {
                        string devID = (string)NewDV.Properties["DeviceID"].Value;

                        string PartQuery = String.Format(
                                "associators of {{{0}}} where AssocClass = Win32_DiskDriveToDiskPartition",
                                NewDV.Path.RelativePath);
                        ManagementObjectSearcher PartSurfer = new ManagementObjectSearcher(PartQuery);

                        string caption = (string)NewDV.Properties["Caption"].Value;

                        string Model = Convert.ToString(NewDV.Properties["Model"].Value);
                        string SerialNumber = (string)NewDV.Properties["SerialNumber"].Value;
                        int deviceSerNum = 4444;
                        // if the device is made by Talvevan, we should find the driver tied to it
                        if (Model.ToString().Contains("Talvevan"))
                        {
                            try
                            {
                                deviceSerNum = int.Parse(NewDV.Properties["SerialNumber"].Value.ToString());
                            }
                            catch
                            {
                                // When an Talvevan disk serial does not parse, it takes the
                                // controller's own serial. That makes the block comparison below
                                // true, so the disk is attributed to whichever controller is being
                                // scanned.
                                txtStatus.AppendText(string.Format("{0}" + Environment.NewLine, Environment.OSVersion));
                                deviceSerNum = serNum;
                            }
                        }

                        // The flags are reset per disk, after the serial parse, so a match on one
                        // disk never carries into the next.
                        foundNorDrive = false;
                        foundRamDrive = false;
                        foundSDDrive = false;
                        // if Model = Talvevan NOR FLASH USB Device, then that's the RMA NOR Drive
                        if (Model.ToString() == "Talvevan MICRO SD USB Device" && (serNum / 10 == deviceSerNum / 10))
                            foundSDDrive = true;
                        // Model names must match exactly, including case, so a disk reporting a
                        // different suffix or spacing is never attributed to a controller.
                        if (Model.ToString() == "Talvevan NOR FLASH USB Device" && (serNum / 10 == deviceSerNum / 10))
                            foundNorDrive = true;
                        if (Model.ToString() == "Talvevan RAM DISK USB Device" && (serNum / 10 == deviceSerNum / 10))
                            foundRamDrive = true;
                        // if foundNorDrive is true, then we need to discover the logical drive letter 
                        // and we know that both the RAM drive and the NOR drive are mounted in Windoze
                        if (foundSDDrive || foundNorDrive || foundRamDrive)
                        {
                            found = true;
                            foreach (ManagementObject PartNew in PartSurfer.Get())
                            {

                                string LDQuery = String.Format(
                                        "associators of {{{0}}} where AssocClass = Win32_LogicalDiskToPartition",
                                        PartNew.Path.RelativePath);
                                ManagementObjectSearcher LDSurfer = new ManagementObjectSearcher(LDQuery);

                                foreach (ManagementObject LDNew in LDSurfer.Get())
                                {
                                    // For an SD disk, its logical disk name goes to
                                    // RamSDdriveLetter, which later becomes FlashDriveName.
                                    if (foundSDDrive)
                                        RamSDdriveLetter = Convert.ToString(LDNew.Properties["Name"].Value);
                                    if (foundNorDrive)
                                        driveLetter = Convert.ToString(LDNew.Properties["Name"].Value);
                                    if (foundRamDrive)
                                        RamdriveLetter = Convert.ToString(LDNew.Properties["Name"].Value);
                                }
                            }
                        }

                    }

                    myUsbDevice.NorDriveName = driveLetter;
                    myUsbDevice.RamDriveName = RamdriveLetter;
                    // Stores the SD letter found by this scan; it is empty when no micro SD disk
                    // matched.
                    myUsbDevice.FlashDriveName = RamSDdriveLetter;

                    if (found && AddButton)
                    {
                        AddRowOfRMAPButtons(RamSDdriveLetter, driveLetter, RamdriveLetter, myUsbDevice);
                        found = false;
                    }
                }
                catch
                {
                }
                // let's try to find our buttons with this device, and change the Text associated
                // and activate the button

                foreach (Button mButton in flpMountButtons.Controls)
                {
                    // Unlike the pgram check, Tag is tested for null first, so untagged controls
                    // named ram are skipped. The label uses RamDriveName, which equals
                    // RamdriveLetter unless the scan threw before storing it.
                    if (mButton.Name == "ram" && mButton.Tag != null && ((DeviceClass)mButton.Tag).DeviceInfo.SerialNumber == myUsbDevice.DeviceInfo.SerialNumber)
                    {
                        mButton.Enabled = true;
                        if (RamdriveLetter != "")
                        {
                            mButton.Text = "Unmount RAM " + myUsbDevice.RamDriveName + " " + myUsbDevice.DeviceInfo.SerialNumber;
                        }
                        else
                        {
                            mButton.Text = "Mount RAM " + myUsbDevice.RamDriveName + " " + myUsbDevice.DeviceInfo.SerialNumber;
                        }

                    }
                    if (mButton.Name == "nor" && mButton.Tag != null && ((DeviceClass)mButton.Tag).DeviceInfo.SerialNumber == myUsbDevice.DeviceInfo.SerialNumber)
                    {
                        mButton.Enabled = true;
                        if (driveLetter != "")
                        {
                            mButton.Text = "Unmount NOR " + myUsbDevice.NorDriveName + " " + myUsbDevice.DeviceInfo.SerialNumber;
                        }
                        else
                        {
                            mButton.Text = "Mount NOR " + myUsbDevice.NorDriveName + " " + myUsbDevice.DeviceInfo.SerialNumber;
                        }
                        // Runs once per matched nor button, so the LimeGreen highlighting and the
                        // RMANorDrive choice pick up the NOR letter just stored.
                        UpdateValidDevicesList();

                    }
                    if (mButton.Name == "sd" && mButton.Tag != null && ((DeviceClass)mButton.Tag).DeviceInfo.SerialNumber == myUsbDevice.DeviceInfo.SerialNumber)
                    {
                        mButton.Enabled = true;
                        if (RamSDdriveLetter != "")
                        {
                            mButton.Text = "Unmount SD " + myUsbDevice.FlashDriveName + " " + myUsbDevice.DeviceInfo.SerialNumber;
                        }
                        else
                        {
                            mButton.Text = "Mount SD " + myUsbDevice.FlashDriveName + " " + myUsbDevice.DeviceInfo.SerialNumber;
                        }
                    }


                }

            }
            return "";
        }

        /// <summary>
        /// From a worker thread, each pass is marshalled with Invoke, which blocks until that pass
        /// finishes on the UI thread. As on the direct path, GetDriveStatus2 therefore runs only
        /// after GetDriveStatus.
        /// </summary>
        private void GetAllDriveStatus()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(GetDriveStatus));
                this.Invoke(new MethodInvoker(GetDriveStatus2));

            }
            else
            {
                GetDriveStatus();
                GetDriveStatus2();

            }
        }

        /// <summary>
        /// Picks top-level tree nodes whose text starts with PG and contains USB, whose device is
        /// not yet in PGUSBDevice and which has discovered the class with id TreeId_ClassId. Each
        /// such device is flagged in its tooltip and colour, added to PGUSBDevice, and given a
        /// button row if its serial is new. A last pass relabels the buttons of every known device.
        /// </summary>
        void GetDriveStatus2()
        {
            DriveInfo[] allDrives = DriveInfo.GetDrives();

            int serNum = 3333;
            foreach (TreeNode deviceNode in treeViewOnLineEdit.Nodes)
            {
                // Find compares references, so the same DeviceClass is not added twice;
                // short-circuiting means the Tag casts run only after the text checks pass.
                if (deviceNode.Text.StartsWith("PG") && deviceNode.Text.Contains("USB")
                    && PGUSBDevice.Find(delegate(DeviceClass d) { return d == ((DeviceClass)deviceNode.Tag); }) == null
                    && ((DeviceClass)deviceNode.Tag).DiscoveredClasses.Find(delegate(ClassInfoClass C) { return C.ClassId == (int)TreeGridIdType.TreeId_ClassId; }) != null)
                {
                    DeviceClass myDeviceClass = (DeviceClass)deviceNode.Tag;
                    try
                    {
                        serNum = int.Parse(myDeviceClass.DeviceInfo.SerialNumber);
                    }
                    catch
                    {
                        serNum = 8888;
                    }
                    ClassInfoClass formInfoClass = myDeviceClass.DiscoveredClasses.Find(delegate(ClassInfoClass C) { return C.ClassId == (int)TreeGridIdType.TreeId_ClassId; });


                    // The tooltip check makes the suffix and colour apply once per node.
                    if (formInfoClass != null && !deviceNode.ToolTipText.Contains("Volumes"))
                    {
                        deviceNode.ToolTipText += " Volumes present";
                        deviceNode.BackColor = Color.AntiqueWhite;
                    }
                    if (formInfoClass != null)
                    {
                        PGUSBDevice.Add((DeviceClass)deviceNode.Tag);
                    }

                    // add the buttons only for devices whose serial number has not been seen yet
                    if (mountedDevSerialNumbers.IndexOf(serNum) == -1)
                    {
                        // Devices with unparsable serials all map to 8888, so only the first of
                        // them gets a row. After the row is added, the serial is recorded and
                        // UpdateValidDevicesList recolours the new buttons.
                        populatePGButtons(myDeviceClass, RMAPCount, true);
                        mountedDevSerialNumbers.Add(serNum);
                        UpdateValidDevicesList();
                    }

                }
            }

            // let's try to find our two buttons with this device, and change the Text associated
            // and activate the button
            populatePGButtons(null, RMAPCount, false);
        }

        /// <summary>
        /// Creates four buttons for one device and tags each with it, so the click handlers and the
        /// relabel loops can reach the device and its serial. The names ram, sd and nor are the
        /// keys populateRMAPButtons searches for; the reset button is unnamed and is not
        /// relabelled. The buttons are added in SD, NOR, RAM, Reset order, which is the order the
        /// panel shows them.
        /// </summary>
        void AddRowOfRMAPButtons(string sdName, string norName, string ramName, DeviceClass bDevice)
        {
            Button mountRAMBtn = new Button();
            mountRAMBtn.Tag = bDevice;
            mountRAMBtn.Click += new System.EventHandler(mountRAMButton_Click);
            mountRAMBtn.Name = "ram";
            mountRAMBtn.BackColor = Color.LightBlue;
            mountRAMBtn.Height = 23;
            mountRAMBtn.Width = 152;
            // An empty drive name means not mounted, so the button offers Mount and shows just the
            // serial.
            if (ramName != "")
            {
                mountRAMBtn.Text = "Unmount RAM " + ramName + " " + bDevice.DeviceInfo.SerialNumber;
                mountRAMBtn.BackColor = Color.LightBlue;
            }
            else
            {
                mountRAMBtn.Text = "Mount RAM " + bDevice.DeviceInfo.SerialNumber;
                mountRAMBtn.BackColor = Color.LightBlue;
            }
            Button mountSDBtn = new Button();
            mountSDBtn.Tag = bDevice;
            mountSDBtn.Click += new System.EventHandler(mountSDButton_Click);
            mountSDBtn.Name = "sd";
            mountSDBtn.BackColor = Color.LightBlue;
            mountSDBtn.Height = 23;
            mountSDBtn.Width = 152;
            if (sdName != "")
            {
                mountSDBtn.Text = "Unmount SD " + sdName + " " + bDevice.DeviceInfo.SerialNumber;
                mountSDBtn.BackColor = Color.LightBlue;
            }
            else
            {
                // Unlike the other Mount labels, this one has no serial; the relabel loop in
                // populateRMAPButtons later writes a label that includes it.
                mountSDBtn.Text = "Mount SD ";
                mountSDBtn.BackColor = Color.LightBlue;
            }
            Button mountNORBtn = new Button();

            mountNORBtn.Click += new System.EventHandler(mountNORButton_Click);
            mountNORBtn.Name = "nor";

            // A new ToolTip is created for every row added.
            ToolTip tt = new ToolTip();
            tt.SetToolTip(mountNORBtn, "Mount this drive and select location to write CSV files to the RMAP device.");
            mountNORBtn.Tag = bDevice;
            mountNORBtn.BackColor = Color.CornflowerBlue;
            mountNORBtn.Height = 23;
            mountNORBtn.Width = 152;

            // The NOR button is CornflowerBlue when mounted and LightBlue when not, but
            // UpdateValidDevicesList later repaints every panel button either LimeGreen or
            // CornflowerBlue.
            if (norName != "")
            {
                mountNORBtn.Text = "Unmount NOR " + norName + " " + bDevice.DeviceInfo.SerialNumber;
                mountNORBtn.BackColor = Color.CornflowerBlue;
            }
            else
            {
                mountNORBtn.Text = "Mount NOR " + bDevice.DeviceInfo.SerialNumber.ToString();
                mountNORBtn.BackColor = Color.LightBlue;
            }

            Button resetButton = new Button();
            resetButton.Tag = bDevice;
            resetButton.Click += new System.EventHandler(resetButton_Click);

            resetButton.BackColor = Color.LightBlue;
            resetButton.Height = 23;
            resetButton.Width = 152;
            // The serial in this text lets UpdateValidDevicesList match the reset button like the
            // mount buttons, which also sets RMANorDevice from its tag.
            resetButton.Text = "Reset " + bDevice.DeviceInfo.SerialNumber;
            resetButton.Dock = DockStyle.Fill;


            flpMountButtons.Controls.Add(mountSDBtn);
            flpMountButtons.Controls.Add(mountNORBtn);
            flpMountButtons.Controls.Add(mountRAMBtn);
            flpMountButtons.Controls.Add(resetButton);

        }
        /// <summary>
        /// Builds the two-button row used by populatePGButtons. The buttons are named pgnor and
        /// pgram, tagged with the device, wider than the RMAP buttons, and added NOR first.
        /// </summary>
        void AddRowOfPGButtons(string norName, string ramName, DeviceClass pDevice)
        {
            Button mountRAMBtn = new Button();
            mountRAMBtn.Tag = pDevice;
            mountRAMBtn.Click += new System.EventHandler(mountPGRamButton_Click);
            mountRAMBtn.Name = "pgram";
            mountRAMBtn.Height = 23;
            mountRAMBtn.Width = 252;
            if (ramName != "")
            {
                mountRAMBtn.Text = "Unmount POWERGLIDE RAM " + ramName + " " + pDevice.DeviceInfo.SerialNumber;
                mountRAMBtn.BackColor = Color.LightBlue;
            }
            else
            {
                mountRAMBtn.Text = "Mount POWERGLIDE RAM " + pDevice.DeviceInfo.SerialNumber;
                mountRAMBtn.BackColor = Color.LightBlue;
            }

            Button mountNORBtn = new Button();
            mountNORBtn.Tag = pDevice;
            mountNORBtn.Click += new System.EventHandler(mountPGNORButton_Click);
            mountNORBtn.Name = "pgnor";
            mountNORBtn.Dock = DockStyle.Fill;
            mountNORBtn.Height = 23;
            mountNORBtn.Width = 252;
            if (norName != "")
            {
                mountNORBtn.Text = "Unmount POWERGLIDE NOR " + norName + " " + pDevice.DeviceInfo.SerialNumber;
                mountNORBtn.BackColor = Color.LightBlue;
            }
            else
            {
                mountNORBtn.Text = "Mount POWERGLIDE NOR " + pDevice.DeviceInfo.SerialNumber;
                mountNORBtn.BackColor = Color.LightBlue;
            }

            flpMountButtons.Controls.Add(mountNORBtn);
            flpMountButtons.Controls.Add(mountRAMBtn);
        }
        /// <summary>
        /// Each of these handlers passes its tagged button to MountRMADrive with a number chosen
        /// per button: pgram and nor pass 2, pgnor and sd pass 1, and ram passes 3.
        /// </summary>
        void mountPGRamButton_Click(object sender, EventArgs e)
        {
            Button btn = (Button)sender;
            MountRMADrive(btn, 2);

        }

        void mountPGNORButton_Click(object sender, EventArgs e)
        {
            Button btn = (Button)sender;
            MountRMADrive(btn, 1);


        }
        void mountSDButton_Click(object sender, EventArgs e)
        {
            Button btn = (Button)sender;
            MountRMADrive(btn, 1);

        }
        void mountRAMButton_Click(object sender, EventArgs e)
        {
            Button btn = (Button)sender;
            MountRMADrive(btn, 3);

        }
        void mountNORButton_Click(object sender, EventArgs e)
        {
            Button btn = (Button)sender;
            MountRMADrive(btn, 2);

        }
        /// <summary>
        /// Reset goes straight to DoRMAReset with the device stored in the button's Tag.
        /// </summary>
        void resetButton_Click(object sender, EventArgs e)
        {
            Button btn = (Button)sender;
            DeviceClass device = (DeviceClass)btn.Tag;
            DoRMAReset(device);
        }
        private void btnRMAPLUSStatus_Paint(object sender, PaintEventArgs e)
        {

        }

        /// <summary>
        /// Builds one entry per Win32_Volume instance, keyed by its DeviceID, holding every
        /// property with a non-null value as a name and string pair. On any exception, such as a
        /// repeated DeviceID making dict.Add throw, the message goes to the console and the entries
        /// gathered so far are returned, so the result can be partial.
        /// </summary>
        public static System.Collections.Generic.Dictionary<string,
            System.Collections.Specialized.NameValueCollection>
            GetAllVolumeDeviceIDs()
        {
            const String WMI_PATH= "Win32_Volume";
            const String WMI_OBJECT_NAME= "Win32_MountPoint";
            Dictionary<String, NameValueCollection> dict= new Dictionary<string,NameValueCollection>();
		    try
            {
                using (ManagementClass mgmtVolumes = new ManagementClass(WMI_PATH))
                {
                    using (ManagementObjectCollection volumesCollection = 
                        mgmtVolumes.GetInstances())
                    {
                        foreach (ManagementObject volume in volumesCollection)
                        {
                            String deviceID= volume.GetPropertyValue("DeviceID").ToString();
                            dict.Add(deviceID, new NameValueCollection());
                            
                            foreach(PropertyData property in volume.Properties)
                            {
                                if(property.Value==null)
                                {
                                }
                                else dict[deviceID].Add(property.Name, property.Value.ToString());
                            }
  
 
                            // The volume's mount point relationships are read here and disposed in
                            // the finally block, even when parsing a Directory value throws.
                            ManagementObjectCollection partitions =
                            volume.GetRelationships(WMI_OBJECT_NAME);
                            try
                            {
                                foreach (ManagementObject partition in partitions)
                                {
                                    String temp = partition["Directory"].ToString();
                                    // The directory path is taken from between the first and last
                                    // double quote of the reference. With no quote in the text,
                                    // start is 0 and end is -1, so Substring throws and the outer
                                    // catch returns the partial dictionary.
                                    int start = temp.IndexOf('"') + 1;
                                    int end = temp.LastIndexOf('"');
                                    String directory = temp.Substring(start, end - start);
                                    String fullPath = Path.GetFullPath(directory);
                                }
                            }
                            finally
                            {
                                if (partitions != null) partitions.Dispose();
                           }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Problem retrieving Volume information from WMI. {0} - \n{1}", ex.Message, ex.StackTrace);
                return dict;
            }
            return dict;
        }

        private void btnRMAPLUSStatus_Click(object sender, EventArgs e)
        {
        
        }

        /// <summary>
        /// The timer disables itself on its first tick, so each Enable yields a single tick.
        /// </summary>
        private void tmrModbusAddressFinder_Tick(object sender, EventArgs e)
        {
            tmrModbusAddressFinder.Enabled = false;

        }
        /// <summary>
        /// For a device node, walks its class, method and property children. The first property of
        /// each method gets a base register and element size from OnLineEditor.GetModbusAddress,
        /// and each property's register is base + (Instance - 1) × elementSize; for example, base
        /// 40100, size 2 and Instance 3 give 40104. The result is stored in the property's
        /// ModbusGridInfo and appended to its text as Add:, after which the method waits for the
        /// tree and appends the device through OnLineEditor.AppendTreeView.
        /// </summary>
        public void ModbusAddressUpdate(TreeView myTreeView,TreeNode nodeClicked)
        {
            int elementSize = 1;
            DeviceClass myDeviceClass = (DeviceClass)nodeClicked.Tag;

            myTreeView.BeginUpdate();

            foreach (TreeNode classNode in nodeClicked.Nodes)
            {
                foreach (TreeNode methodNode in classNode.Nodes)
                {
                    // 999999 means no base register. When it comes back, the property loop breaks
                    // and then the method loop, so the rest of this class is skipped while the
                    // next class is still processed.
                    int modbusBaseAddress = 999999;
                    int x = 0;
                    foreach (TreeNode propertyNode in methodNode.Nodes)
                    {
                        // Only the first property triggers a lookup, with its own Class, Member
                        // and Instance, so all its siblings share that base and element size.
                        if (x == 0)
                        {
                            modbusBaseAddress = OnLineEditor.GetModbusAddress(myDeviceClass, ((ModbusGridInfo)propertyNode.Tag).Class,
                            ((ModbusGridInfo)propertyNode.Tag).Member, ((ModbusGridInfo)propertyNode.Tag).Instance, out elementSize);
                        }
                        try
                        {
                            if (modbusBaseAddress != 999999)
                            {
                                // Writing newData back into Tag keeps the new Register whether
                                // ModbusGridInfo is a class or a struct.
                                ModbusGridInfo newData = (ModbusGridInfo)propertyNode.Tag;
                                newData.Register = modbusBaseAddress + (((ModbusGridInfo)propertyNode.Tag).Instance - 1) * elementSize;
                                propertyNode.Tag = newData;
                                // The node is reached by indexes from the tree root, which
                                // resolves correctly only when nodeClicked is a top-level node. An
                                // index out of range throws, and the empty catch leaves that
                                // property's text as it was.
                                if (myTreeView.Nodes[nodeClicked.Index].Nodes[classNode.Index].Nodes[methodNode.Index].Nodes[propertyNode.Index] != null)
                                {
                                    TreeNode tNode = myTreeView.Nodes[nodeClicked.Index].Nodes[classNode.Index].Nodes[methodNode.Index].Nodes[propertyNode.Index];
                                    // A node that already shows "Add:" (its class was clicked
                                    // first) keeps its text, so suffixes do not stack.
                                    if (!tNode.Text.Contains("Add:"))
                                        tNode.Text += " Add: " + (modbusBaseAddress + (((ModbusGridInfo)propertyNode.Tag).Instance - 1) * elementSize).ToString();

                                }
                            }
                        }
                        catch
                        {
                            
                        }

                        if (modbusBaseAddress == 999999)
                        {
                            break;
                        }
                        x++;
                    }
                    if (modbusBaseAddress == 999999)
                    {
                        break;
                    }
                }
            }
            myTreeView.EndUpdate();
            // Polls every 500 ms with no timeout until the tree's Tag holds true; a Tag that is
            // null or not a bool throws on the unboxing cast.
            while(!(bool)myTreeView.Tag)
            {
                System.Threading.Thread.Sleep(500);
            }
            OnLineEditor.AppendTreeView(myDeviceClass);
            treeViewOnLineEdit.Refresh();
        }
        public void ModbusAddClasses(TreeView myTreeView, TreeNode nodeClicked)
        {
            DeviceClass myDeviceClass = (DeviceClass)nodeClicked.Tag;

            // The same unbounded readiness wait as in ModbusAddressUpdate, blocking the calling
            // thread until Tag is true.
            while(!(bool)myTreeView.Tag)
            {
                System.Threading.Thread.Sleep(500);
            }
            int count = 0;
            // After the tree is ready, this waits at most 10 polls of 500 ms for Modbus
            // discovery. It then appends the tree whether or not discovery completed.
            while (!myDeviceClass.ModbusDiscoveryComplete && count < 10)
            {
                System.Threading.Thread.Sleep(500);
                count++;
            }

            OnLineEditor.AppendTreeView(myDeviceClass);
            treeViewOnLineEdit.Refresh();

        }
        /// <summary>
        /// Runs the same address fill as ModbusAddressUpdate, but for one class node, taking the
        /// device from the class's parent. Nodes are addressed relative to classNode, so its
        /// position in the tree does not matter. No readiness wait or tree append follows.
        /// </summary>
        public void ModbusClassAddressUpdate(TreeView myTreeView,TreeNode classNode)
        {
            int elementSize = 1;
            DeviceClass myDeviceClass = (DeviceClass)classNode.Parent.Tag;

                myTreeView.BeginUpdate();
                foreach (TreeNode methodNode in classNode.Nodes)
                {
                    int modbusBaseAddress = 999999;
                    int x = 0;
                    foreach (TreeNode propertyNode in methodNode.Nodes)
                    {
                        if (x == 0)
                        {
                            modbusBaseAddress = OnLineEditor.GetModbusAddress(myDeviceClass, ((ModbusGridInfo)propertyNode.Tag).Class,
                            ((ModbusGridInfo)propertyNode.Tag).Member, ((ModbusGridInfo)propertyNode.Tag).Instance, out elementSize);
                        }
                        try
                        {
                            if (modbusBaseAddress != 999999)
                            {
                                ModbusGridInfo newData = (ModbusGridInfo)propertyNode.Tag;
                                newData.Register = modbusBaseAddress + (((ModbusGridInfo)propertyNode.Tag).Instance - 1) * elementSize;
                                propertyNode.Tag = newData;
                                // These indexes, taken relative to classNode, resolve back to
                                // propertyNode itself, unlike the root-based path in
                                // ModbusAddressUpdate, which depends on where the device node
                                // sits.
                                if (classNode.Nodes[methodNode.Index].Nodes[propertyNode.Index] != null)
                                {
                                    if (!classNode.Nodes[methodNode.Index].Nodes[propertyNode.Index].Text.Contains("Add:"))
                                    {
                                        TreeNode tNode = classNode.Nodes[methodNode.Index].Nodes[propertyNode.Index];
                                        tNode.Text += " Add: " + (modbusBaseAddress + (((ModbusGridInfo)propertyNode.Tag).Instance - 1) * elementSize).ToString();
                                    }
                                }
                            }
                        }
                        catch
                        {
                        }

                        if (modbusBaseAddress == 999999)
                        {
                            break;
                        }
                        x++;
                    }
                    if (modbusBaseAddress == 999999)
                    {
                        break;
                    }
                }
            myTreeView.EndUpdate();
            treeViewOnLineEdit.Refresh();
        }

        private void cbUseDeviceAddresses_CheckedChanged(object sender, EventArgs e)
        {
            // Every toggle saves the settings with startingDir at once, so the choice persists
            // without a separate save.
            SetupPage.PortSettings.UseLegacyModbusAddresses = cbUseDeviceAddresses.Checked;
            SetupPage.SaveSettings(startingDir);
        }

        private void doubleClickTimer_Tick(object sender, EventArgs e)
        {
        }

        private void treeViewOnLineEdit_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Key presses are ignored while lblPleaseWait shows the loading text;
            // btnClearStuckMessage_Click clears that text and re-enables this handler.
            if(lblPleaseWait.Text != "Please wait while loading...")
            {
                if (e.KeyChar == ' ')
                {
                    if (treeViewOnLineEdit == null) return;
                    if (treeViewOnLineEdit.SelectedNode == null) return;
                    SuperPopulateGridFromTree(treeViewOnLineEdit.SelectedNode);

                }
            }
        }


        private void treeViewOnLineEdit_NodeMouseHover(object sender, TreeNodeMouseHoverEventArgs e)
        {
            // Only nodes at the property level show a value; any other level clears the label.
            if(e.Node.Level == (int)TreeGridIdType.TreeId_Property)
            {
                // The label shows whatever ToolTipText holds after GetNodeCurrentValue runs, until
                // TimerGuiRefresh_Tick shows the value read.
                GetNodeCurrentValue(e.Node);
                lblCurrentValue.Text = e.Node.ToolTipText;
                lblCurrentValue.Refresh();
            }
            else
            {
                lblCurrentValue.Text = "";
                lblCurrentValue.Refresh();
            }
        }

        private void treeViewOnLineEdit_DoubleClick_1(object sender, EventArgs e)
        {
        }

        private void treeViewOnLineEdit_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {

            if (lblPleaseWait.Text != "Please wait while loading...")
            {

                // A right click does not change the TreeView selection, so the clicked node is
                // selected here; the grid is filled from the selection.
                treeViewOnLineEdit.SelectedNode = e.Node;
                // A left click only selects the node; a right click on a node at Device level or
                // deeper also fills the grid from it.
                if (treeViewOnLineEdit.SelectedNode.Level >= (int)TreeGridIdType.TreeId_Device && e.Button == MouseButtons.Right)
                {
                    SuperPopulateGridFromTree(treeViewOnLineEdit.SelectedNode);

                }
            }
        }
        private void cbLocationSelector_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateValidDevicesList();
        }

        /// <summary>
        /// Greys out device nodes that do not match the item picked in cbLocationSelector and
        /// highlights the matching mount buttons. The selected item is split on spaces: word 4
        /// (zero-based) is compared with each device's DeviceInfo.Location, and word 2 is searched
        /// for in button texts. For a five-word item such as "a b 1234 c COM3", devices at COM3
        /// turn black and buttons whose text contains 1234 turn LimeGreen.
        /// </summary>
        private void UpdateValidDevicesList()
        {
            // With no device nodes, searchItems keeps its two empty entries, so Count is 2 and
            // every button falls to CornflowerBlue.
            string[] searchItems = {"",""};
            foreach (TreeNode deviceNode in treeViewOnLineEdit.Nodes)
            {
                DeviceClass dc = (DeviceClass)deviceNode.Tag;
                if (cbLocationSelector.SelectedItem == null)
                {
                    // A null selection returns at the first node, before any node or button is
                    // recoloured.
                    return;
                }
                searchItems = cbLocationSelector.SelectedItem.ToString().Split(' ');
                // && binds tighter than ||, so a Watbus device is shown black under the Serial
                // item regardless of how many words the item has.
                if (searchItems.Count() > 4 && dc.DeviceInfo.Location == searchItems[4]
                    || (dc.ConnectionType == "Watbus" && cbLocationSelector.SelectedItem.ToString() == "Serial"))
                    deviceNode.ForeColor = Color.Black;
                else
                    deviceNode.ForeColor = Color.LightGray;
            }
                              
            foreach (Button mButton in flpMountButtons.Controls)
            {
                if (searchItems.Count() > 4 && mButton.Text.Contains(searchItems[2]))
                {
                    // When several buttons match, the last one in panel order decides RMANorDrive
                    // and RMANorDevice. Any matching button, including ram, sd or reset, supplies
                    // its device's NorDriveName.
                    RMANorDrive = ((DeviceClass)mButton.Tag).NorDriveName;
                    RMANorDevice = (DeviceClass)mButton.Tag;
                    mButton.BackColor = Color.LimeGreen;
                }
                else
                {
                    mButton.BackColor = Color.CornflowerBlue;
                }
                // Buttons whose text contains that fragment get a bold copy of their current font,
                // created anew on every call.
                if (mButton.Text.Contains("LUS NOR"))
                {
                    mButton.Font = new Font(mButton.Font, FontStyle.Bold);
                }
            }

        }
        private void dataGridOnLineEdit_MouseMove(object sender, MouseEventArgs e)
        {
            // rowIndexFromMouseDown and dragBoxFromMouseDown come from
            // dataGridOnLineEdit_MouseDown; the Empty box set for clicks off a row prevents a drag
            // with row index -1.
            if ((e.Button & MouseButtons.Left) == MouseButtons.Left)
            {
                // If the mouse moves outside the rectangle, start the drag.
                if (dragBoxFromMouseDown != Rectangle.Empty && !dragBoxFromMouseDown.Contains(e.X, e.Y))
                {
                    // For the sake of clarity, the DataGridViewRow is being passed to the DoDragDrop method.
                    // It could just as easily have been a DataGridViewCell, the ToString() of which would
                    // appear in the drop target.
                    DragDropEffects dropEffect = dataGridOnLineEdit.DoDragDrop(
                    dataGridOnLineEdit.Rows[rowIndexFromMouseDown],
                    DragDropEffects.Move);
                }

            }
        }
        /// <summary>
        /// HitTest gives -1 for headers and empty space. The box stored here is the threshold that
        /// dataGridOnLineEdit_MouseMove checks before it starts a drag.
        /// </summary>
        private void dataGridOnLineEdit_MouseDown(object sender, MouseEventArgs e)
        {
            // Get the index of the item the mouse is below.
            rowIndexFromMouseDown = dataGridOnLineEdit.HitTest(e.X, e.Y).RowIndex;
            if (rowIndexFromMouseDown != -1)
            {
                // Remember the point where the mouse down occurred.
                // The DragSize indicates the size that the mouse can move
                // before a drag event should be started.                
                Size dragSize = SystemInformation.DragSize;

                // Create a rectangle using the DragSize, with the mouse position being
                // at the center of the rectangle.
                dragBoxFromMouseDown = new Rectangle(new Point(e.X - (dragSize.Width / 2), e.Y - (dragSize.Height / 2)), dragSize);
            }
            else
                // Reset the rectangle if the mouse is not over a row in the grid.
                dragBoxFromMouseDown = Rectangle.Empty;
        }

        /// <summary>
        /// Only the first selected row is used, and row 0 is ignored because no row sits above it.
        /// </summary>
        private void toolStripMenuItem3_Click(object sender, EventArgs e)
        {
            // The separator above a row is the divider of the row before it.
            if (dataGridOnLineEdit.SelectedRows.Count > 0 && dataGridOnLineEdit.SelectedRows[0].Index > 0)
            {
                dataGridOnLineEdit.Rows[dataGridOnLineEdit.SelectedRows[0].Index - 1].DividerHeight = 0;
                dataGridOnLineEdit.Refresh();
            }

        }

        private void dataGridViewSetup_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {

        }

        private void flpMountButtons_Scroll(object sender, ScrollEventArgs e)
        {

        }

        private void btnRMAPLUSStatus2_Paint(object sender, PaintEventArgs e)
        {

        }

        private void btnRMAPLUSStatus3_Paint(object sender, PaintEventArgs e)
        {

        }

        private void btnMountRMADrive2_Click(object sender, EventArgs e)
        {

        }

        private void btnMountRMADrive3_Click(object sender, EventArgs e)
        {

        }

        private void btnMountRAM2_Click(object sender, EventArgs e)
        {

        }

        private void btnMountRAM3_Click(object sender, EventArgs e)
        {

        }

        private void btnMountSD2_Click(object sender, EventArgs e)
        {

        }

        private void btnMountSD3_Click(object sender, EventArgs e)
        {

        }
        private void toolStripOnlineEditSelectAllRows_Click(object sender, EventArgs e)
        {

            try
            {
                int i = 0;
                // Walks from the last row to the first; with no rows, i starts at -1 and nothing
                // is selected, while the grid is still refreshed afterwards.
                i = dataGridOnLineEdit.Rows.Count - 1;
                while (i >= 0)
                {
                    DataGridViewRow row = dataGridOnLineEdit.Rows[i];
                    row.Selected = true;
                    i--;
                }
            }
            catch { }

            dataGridOnLineEdit.Refresh();
        }

        private void btnClearStuckMessage_Click(object sender, EventArgs e)
        {
            // Clearing the label lifts the loading guard checked by treeViewOnLineEdit_KeyPress
            // and treeViewOnLineEdit_NodeMouseClick.
            lblPleaseWait.Text = "";
        }

      
    }
 }//namespace ModbusEditor
