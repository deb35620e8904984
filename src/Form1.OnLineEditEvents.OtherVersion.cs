/*
 * Finds the disk volumes that USB controllers in the online-edit tree expose, and builds rows of
 * mount, unmount and reset buttons for them. It also numbers Modbus registers in the tree and
 * handles mouse and key input for the tree and grid. GetDriveStatus2 picks new PG devices from the
 * tree, records them in PGUSBDevice and mountedDevSerialNumbers, and calls populatePGButtons. That
 * method queries WMI disk drives, follows each matching drive to its partitions and logical disks,
 * stores the drive letters on the device, and then either adds a button row or updates existing
 * buttons found by Name and Tag. populateRMAPButtons does the same for RMAUSBDevice with three
 * drive kinds, and every button carries its DeviceClass in Tag for the click handlers and
 * UpdateValidDevicesList to read back.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Drawing;
using System.Diagnostics;
using System.Threading;
using System.Security.Cryptography;
using System.Reflection;
using System.Management;



namespace ModbusEditor
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// When myUsbDeviceIn is null, the loop runs over the PGUSBDevice list itself rather than a
        /// copy, so that list must not change during the call; otherwise only the given device is
        /// scanned. Every device in the loop repeats the full WMI drive scan, and the method
        /// returns an empty string whenever it returns.
        /// </summary>
        private string populatePGButtons(DeviceClass myUsbDeviceIn, int PGCount, bool AddButton)
        {
            bool NorDriveGood = false;
            bool RamDriveGood = false;
            int mySerial = 3333;
            // Set when any drive of a device matches and cleared only after a row is added, so
            // with AddButton false it stays set for the later devices in the loop.
            bool DevicesExist = false;
            string PG90NorDrive = "";
            string PG90RamDrive = "";
            List<DeviceClass> pgArray= new List<DeviceClass>();
            if (myUsbDeviceIn == null) pgArray = PGUSBDevice; else pgArray.Add(myUsbDeviceIn);
            foreach (DeviceClass rm in pgArray)
            {
                PG90NorDrive = "";
                PG90RamDrive = "";
                try
                {
                    // The serial must parse as a decimal Int32; text with letters or spaces, or a
                    // value outside the Int32 range, falls back to 8888. Example: "1234" gives
                    // 1234, which matches drive serials 1230 through 1239, because both divide to
                    // 123.
                    mySerial = Int32.Parse(rm.DeviceInfo.SerialNumber);
                }
                catch { mySerial = 8888; }
                try
                {
                    // Every disk drive on the machine is listed on each pass, and drives are tied
                    // to this controller only by model string and serial block, not by their USB
                    // path.
                    ObjectQuery wmiQuery  = new ObjectQuery("SELECT * FROM Win32_DiskDrive");
                    ManagementObjectSearcher searcher = new ManagementObjectSearcher(wmiQuery);
                    foreach (ManagementObject disk in searcher.Get())
                    {
                        // The flags are cleared for each disk so a match on one drive does not
                        // mark the next drive as matching.
                        NorDriveGood = false;
                        RamDriveGood = false;
                        var devID = disk.Properties["DeviceID"].Value;
                        // Building the searcher does not run the query; Get runs it later, and
                        // only for a matching drive. This query goes from disk to partitions, and
                        // the inner query below goes from each partition to its logical disks.
                        string queryString = "associators of {" + disk.Path.RelativePath + "} " +
                               "where AssocClass = Win32_DiskDriveToDiskPartition";
                        ManagementObjectSearcher partitionSearcher = new
                               ManagementObjectSearcher(queryString);

                        var caption = disk.Properties["Caption"].Value;
                        // Convert.ToString turns a null Model into an empty string, so the
                        // Contains and equality tests below cannot throw on a drive with no model.
                        var model = Convert.ToString(disk.Properties["Model"].Value);
                        var serial = disk.Properties["SerialNumber"].Value;
                        Int32 thisSerial = 4444;
                        // Only drives whose model contains "Talvevan" have their serial parsed. Any
                        // other drive keeps 4444, and a serial that fails to parse becomes 2222.
                        if (model.ToString().Contains("Talvevan"))
                        {
                            try
                            {
                                thisSerial = Int32.Parse(disk.Properties["SerialNumber"].Value.ToString());
                            }
                            catch { thisSerial = 2222; }
                        }

                        // A disk belongs to this controller when both serials give the same
                        // quotient after integer division by 10, so one controller can claim
                        // several drives whose serials fall in the same block. The fallback
                        // serials 8888, 2222 and 4444 take part in the same comparison.
                        if (model.ToString() == "Talvevan NOR FLASH USB Device" && mySerial / 10 == thisSerial / 10)
                        {
                            NorDriveGood = true;
                        }

                        if (model.ToString() == "Talvevan RAM DISK USB Device" && mySerial / 10 == thisSerial / 10)
                        {
                            RamDriveGood = true;
                        }

                        if (NorDriveGood || RamDriveGood)
                        {
                            DevicesExist = true;
                            foreach (ManagementObject partition in partitionSearcher.Get())
                            {
                                queryString = "associators of {" + partition.Path.RelativePath + "} " +
                                       "where AssocClass = Win32_LogicalDiskToPartition";

                                ManagementObjectSearcher logicalDiskSearcher = new
                                       ManagementObjectSearcher(queryString);

                                // Each logical disk overwrites the name, so for a drive with
                                // several partitions or volumes the last one enumerated is kept. A
                                // matching drive with no logical disk leaves the name empty, such
                                // as an unmounted volume, whereas a mounted one gives a name like
                                // "E:".
                                foreach (ManagementObject ld in logicalDiskSearcher.Get())
                                {
                                    if (NorDriveGood) PG90NorDrive = Convert.ToString(ld.Properties["Name"].Value);
                                    if (RamDriveGood) PG90RamDrive = Convert.ToString(ld.Properties["Name"].Value);
                                }
                            }
                        }
                    }
                    // These assignments sit inside the try, so a WMI failure skips them and leaves
                    // the device's earlier names in place. FlashDriveName is cleared because PG
                    // rows have no SD button.
                    rm.NorDriveName = PG90NorDrive;
                    rm.RamDriveName = PG90RamDrive;
                    rm.FlashDriveName = "";
                    // A row is added only when the caller asks for one and at least one drive
                    // matched; resetting the flag makes the next device in the loop match on its
                    // own.
                    if (DevicesExist && AddButton)
                    {
                        AddRowOfPGButtons(PG90NorDrive, PG90RamDrive, rm);
                        DevicesExist = false;
                    }
                }
                catch
                {
                }
                // Existing buttons are found by Name and by the serial of the DeviceClass in their
                // Tag, so a row added just above is refreshed here too. The text shows Unmount
                // with the drive letter when one was found, and Mount otherwise.
                foreach(Button btn in flpMountButtons.Controls)
                {
                    if (btn.Name == "pgram" && ((DeviceClass)btn.Tag).DeviceInfo.SerialNumber == rm.DeviceInfo.SerialNumber)
                    {
                        btn.Enabled = true;
                        if (PG90RamDrive != "")
                        {
                            btn.Text = "Unmount POWERGLIDE RAM " + PG90RamDrive + " " + rm.DeviceInfo.SerialNumber;
                        }
                        else
                        {
                            btn.Text = "Mount POWERGLIDE RAM " + PG90RamDrive + " " + rm.DeviceInfo.SerialNumber;
                        }
                    }
                    if (btn.Name == "pgnor" && ((DeviceClass)btn.Tag).DeviceInfo.SerialNumber == rm.DeviceInfo.SerialNumber)
                    {
                        btn.Enabled = true;
                        if (PG90NorDrive != "")
                        {
                            btn.Text = "Unmount POWERGLIDE NOR " + PG90NorDrive + " " + rm.DeviceInfo.SerialNumber;
                        }
                        else
                        {
                            btn.Text = "Mount POWERGLIDE NOR " + PG90NorDrive + " " + rm.DeviceInfo.SerialNumber;
                        }
                    }
                }
            }
            return "";
        }
        /// <summary>
        /// Works like populatePGButtons, but over RMAUSBDevice and with three drive kinds: SD, NOR
        /// and RAM. The SD letter is stored as the device's FlashDriveName, and each time the
        /// button pass meets this device's NOR button it calls UpdateValidDevicesList so the
        /// highlight follows the new text.
        /// </summary>
        private string populateRMAPButtons(DeviceClass myUsbDeviceIn, int RMAPCount, bool AddButton)
        {
            int mySerial = 3333;
            bool NorDriveGood = false;
            bool SDDriveGood = false;
            bool RamDriveGood = false;
            bool DevicesExist = false;
            string RMANorDrive = "";
            string RMASDDrive = "";
            string RMARamDrive = "";
            List<DeviceClass> pplArray = new List<DeviceClass>();

            if (myUsbDeviceIn == null) pplArray = RMAUSBDevice; else pplArray.Add(myUsbDeviceIn);
            foreach (DeviceClass rm in pplArray)
            {
                // The names are cleared for each controller so one device's drive letters do not
                // carry over to the next, as in the PG variant.
                RMANorDrive = "";
                RMASDDrive = "";
                RMARamDrive = "";
                try
                {
                    // Same parse and fallback as the PG variant: a serial that is not numeric
                    // becomes 8888, which matches only drives whose serial parses to 8880 through
                    // 8889.
                    mySerial = Int32.Parse(rm.DeviceInfo.SerialNumber);
                }
                catch { mySerial = 8888; }
                try
                {
                    ObjectQuery wmiQuery = new ObjectQuery("SELECT * FROM Win32_DiskDrive");
                    ManagementObjectSearcher searcher = new ManagementObjectSearcher(wmiQuery);
                    foreach (ManagementObject disk in searcher.Get())
                    {
                        var devID = disk.Properties["DeviceID"].Value;
                        string queryString = "associators of {" + disk.Path.RelativePath + "} " +
                               "where AssocClass = Win32_DiskDriveToDiskPartition";
                        ManagementObjectSearcher partitionSearcher = new
                               ManagementObjectSearcher(queryString);

                        var caption = disk.Properties["Caption"].Value;
                        var model = Convert.ToString(disk.Properties["Model"].Value);
                        var serial = disk.Properties["SerialNumber"].Value;
                        Int32 thisSerial = 4444;
                        if (model.ToString().Contains("Talvevan"))
                        {
                            try
                            {
                                thisSerial = Int32.Parse(disk.Properties["SerialNumber"].Value.ToString());
                            }
                            catch { thisSerial = 2222; }
                        }

                        NorDriveGood = false;
                        SDDriveGood = false;
                        RamDriveGood = false;
                        // The drive is matched by its exact WMI Model string plus the
                        // serial block of ten. A model that is close but not equal never sets a flag.
                        if (model.ToString() == "Talvevan MICRO SD USB Device" && mySerial / 10 == thisSerial / 10)
                        {
                            SDDriveGood = true;
                        }

                        if (model.ToString() == "Talvevan NOR FLASH USB Device" && mySerial/10 == thisSerial/10)
                        {
                            NorDriveGood = true;
                        }

                        if (model.ToString() == "Talvevan RAM DISK USB Device" && mySerial / 10 == thisSerial / 10)
                        {
                            RamDriveGood = true;
                        }

                        if (SDDriveGood || NorDriveGood || RamDriveGood)
                        {
                            DevicesExist = true;
                            // Partitions are enumerated only for a drive that matched, so
                            // non-matching disks cost one model and serial read each.
                            foreach (ManagementObject partition in partitionSearcher.Get())
                            {
                                queryString = "associators of {" + partition.Path.RelativePath + "} " +
                                       "where AssocClass = Win32_LogicalDiskToPartition";

                                ManagementObjectSearcher logicalDiskSearcher = new
                                       ManagementObjectSearcher(queryString);

                                // A drive has a single model, so at most one of the three flags is
                                // set per drive, and only that kind's name is overwritten by each
                                // logical disk.
                                foreach (ManagementObject ld in logicalDiskSearcher.Get())
                                {
                                    if (SDDriveGood) RMASDDrive = Convert.ToString(ld.Properties["Name"].Value);
                                    if (NorDriveGood) RMANorDrive = Convert.ToString(ld.Properties["Name"].Value);
                                    if (RamDriveGood) RMARamDrive = Convert.ToString(ld.Properties["Name"].Value);
                                }
                            }
                        }
                    }
                    // These assignments run only when the whole scan finished without an
                    // exception.
                    rm.NorDriveName = RMANorDrive;
                    rm.RamDriveName = RMARamDrive;
                    rm.FlashDriveName = RMASDDrive;
                    if (DevicesExist && AddButton)
                    {
                        AddRowOfRMAPButtons(RMASDDrive, RMANorDrive, RMARamDrive, rm);
                        DevicesExist = false;
                    }
                }
                catch
                {
                }
                // The label text takes the drive names from the rm properties set above, while the
                // Mount or Unmount choice uses the local names. The Tag null check lets buttons
                // with no device pass by.
                foreach(Button btn in flpMountButtons.Controls)
                {
                    if (btn.Name == "ram" && btn.Tag != null && ((DeviceClass)btn.Tag).DeviceInfo.SerialNumber == rm.DeviceInfo.SerialNumber)
                    {
                        btn.Enabled = true;
                        if (RMARamDrive != "")
                        {
                            btn.Text = "Unmount RAM " + rm.RamDriveName + " " + rm.DeviceInfo.SerialNumber;
                        }
                        else
                        {
                            btn.Text = "Mount RAM " + rm.RamDriveName + " " + rm.DeviceInfo.SerialNumber;
                        }

                    }
                    if (btn.Name == "nor" && btn.Tag != null && ((DeviceClass)btn.Tag).DeviceInfo.SerialNumber == rm.DeviceInfo.SerialNumber)
                    {
                        btn.Enabled = true;
                        if (RMANorDrive != "")
                        {
                            btn.Text = "Unmount NOR " + rm.NorDriveName + " " + rm.DeviceInfo.SerialNumber;
                        }
                        else
                        {
                            btn.Text = "Mount NOR " + rm.NorDriveName + " " + rm.DeviceInfo.SerialNumber;
                        }
                        // Runs once for each NOR button of this device, so the location highlight
                        // and the RMANorDrive field pick up the NOR text just written.
                        UpdateValidDevicesList();
                    }
                    if (btn.Name == "sd" && btn.Tag != null && ((DeviceClass)btn.Tag).DeviceInfo.SerialNumber == rm.DeviceInfo.SerialNumber)
                    {
                        btn.Enabled = true;
                        if (RMASDDrive != "")
                        {
                            btn.Text = "Unmount SD " + rm.FlashDriveName + " " + rm.DeviceInfo.SerialNumber;
                        }
                        else
                        {
                            btn.Text = "Mount SD " + rm.FlashDriveName + " " + rm.DeviceInfo.SerialNumber;
                        }
                    }
                }
            }
            return "";
        }
        private void GetAllDriveStatus()
        {
            // Check if we are asked to execute in a cross-thread manner
            if (this.InvokeRequired)
            {
                // Invoke blocks until the delegate has run on the UI thread, so in both branches
                // GetDriveStatus finishes before GetDriveStatus2 starts.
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
        /// Adds to PGUSBDevice each root node whose text starts with "PG" and contains "USB", whose
        /// device is not yet listed, and whose discovered classes include class id 102. A device
        /// gets a new button row only the first time its parsed serial is seen, and the closing
        /// call refreshes the labels of all listed PG devices without adding rows.
        /// </summary>
        private void GetDriveStatus2()
        {
            int mySerial = 3333;

            DriveInfo[] allDrives = DriveInfo.GetDrives();
            DeviceClass myUsbDevice;
            ClassInfoClass logicalDiskInfo;

            foreach (TreeNode deviceNode in treeViewOnLineEdit.Nodes)
            {
                // The Tag of a root node that passes both text tests must hold a DeviceClass, or
                // the cast throws.
                if (deviceNode.Text.StartsWith("PG") && deviceNode.Text.Contains("USB") && PGUSBDevice.Find(C => C == (DeviceClass)deviceNode.Tag) == null && ((DeviceClass)deviceNode.Tag).DiscoveredClasses.Find(C => C.ClassId == 102) != null)
                {

                    myUsbDevice = (DeviceClass)deviceNode.Tag;
                    try
                    {
                        mySerial = Int32.Parse(myUsbDevice.DeviceInfo.SerialNumber);
                    }
                    catch { mySerial = 8888; }
                    logicalDiskInfo = myUsbDevice.DiscoveredClasses.Find(C => C.ClassId == (uint)102);
                    // The Contains test keeps the " Volumes present" suffix from being appended
                    // again on later scans.
                    if (logicalDiskInfo != null && !deviceNode.ToolTipText.Contains("Volumes"))
                    {
                        deviceNode.ToolTipText = deviceNode.ToolTipText + " Volumes present";
                        deviceNode.BackColor = Color.AntiqueWhite;
                    }
                    if (logicalDiskInfo != null)
                    {

                        // Once the device is listed here, the Find test above skips the same node
                        // on later calls.
                        PGUSBDevice.Add((DeviceClass)deviceNode.Tag);
                    }
                    // The check is keyed by the parsed serial, so two devices whose serials both
                    // fail to parse share 8888, and only the first of them gets a row.
                    if (mountedDevSerialNumbers.IndexOf(mySerial) == -1)
                    {
                        populatePGButtons(myUsbDevice, RMAPCount, true);
                        mountedDevSerialNumbers.Add(mySerial);
                        UpdateValidDevicesList();
                    }
                    else
                    {
                    }



                }
            }

            // With a null device, every listed PG device is rescanned and only existing buttons
            // are updated, so new and older rows both get current drive letters.
            populatePGButtons(null, RMAPCount, false);


        }

        /// <summary>
        /// Builds one row of four 152-pixel buttons for bDevice and adds them to flpMountButtons in
        /// the order SD, NOR, RAM, Reset. Each button holds bDevice in Tag. The Names "sd", "nor"
        /// and "ram" are what populateRMAPButtons searches for, and the Reset button has no Name,
        /// so those searches pass over it.
        /// </summary>
        private void AddRowOfRMAPButtons(string sdName, string norName, string ramName, DeviceClass bDevice)
        {
            Button devBut = new Button();
            devBut.Tag = bDevice;
            devBut.Click += new System.EventHandler(this.mountRAMButton_Click);
            devBut.Name = "ram";
            devBut.BackColor = Color.LightBlue;
            // All four buttons in a row share the height 23. The Reset button also fills its
            // cell.
            devBut.Height = 23;
            devBut.Width = 152;
            if (ramName != "")
            {
                devBut.Text = "Unmount RAM " + ramName + " " + bDevice.DeviceInfo.SerialNumber;
                devBut.BackColor = Color.LightBlue;
            }
            else
            {
                devBut.Text = "Mount RAM " + bDevice.DeviceInfo.SerialNumber;
                devBut.BackColor = Color.LightBlue;
            }

            Button devBut1 = new Button();
            devBut1.Tag = bDevice;
            devBut1.Click += new System.EventHandler(this.mountSDButton_Click);
            devBut1.Name = "sd";
            devBut1.BackColor = Color.LightBlue;
            devBut1.Height = 23;
            devBut1.Width = 152;
            if (sdName != "")
            {
                devBut1.Text = "Unmount SD " + sdName + " " + bDevice.DeviceInfo.SerialNumber;
                devBut1.BackColor = Color.LightBlue;
            }
            else
            {
                // This text carries no serial; the button pass that follows in populateRMAPButtons
                // rewrites it with the serial when it matches this button by Name and Tag.
                devBut1.Text = "Mount SD ";
                devBut1.BackColor = Color.LightBlue;
            }


            Button norBut = new Button();
            norBut.Click += new System.EventHandler(this.mountNORButton_Click);
            norBut.Name = "nor";
            ToolTip toolTip1 = new ToolTip();
            // Set up the ToolTip text for the Button.
            toolTip1.SetToolTip(norBut, "Mount this drive and select location to write CSV files to the RMAP device.");
            norBut.Tag = bDevice;
            // Of the four buttons, only NOR changes color with its mount state here, and
            // UpdateValidDevicesList later overwrites every button's color with LimeGreen or
            // CornflowerBlue anyway.
            if (norName != "")
            {
                norBut.Text = "Unmount NOR " + norName + " " + bDevice.DeviceInfo.SerialNumber;
                norBut.BackColor = Color.CornflowerBlue;
            }
            else
            {
                norBut.Text = "Mount NOR " + bDevice.DeviceInfo.SerialNumber.ToString();
                norBut.BackColor = Color.LightBlue;
            }
            norBut.Height = 23;
            norBut.Width = 152;


            Button devBut2 = new Button();
            devBut2.Tag = bDevice;
            devBut2.Click += new System.EventHandler(this.resetButton_Click);

            devBut2.BackColor = Color.LightBlue;
            devBut2.Height = 23;
            devBut2.Width = 152;
            devBut2.Text = "Reset " + bDevice.DeviceInfo.SerialNumber;
            devBut2.Dock = DockStyle.Fill;
            flpMountButtons.Controls.Add(devBut1);
            flpMountButtons.Controls.Add(norBut);
            flpMountButtons.Controls.Add(devBut);
            flpMountButtons.Controls.Add(devBut2);
        }
        /// <summary>
        /// Adds a NOR button then a RAM button, each 252 pixels wide and tagged with pDevice. The
        /// Names "pgnor" and "pgram" are the keys populatePGButtons uses to refresh them. A PG row
        /// has no Reset button.
        /// </summary>
        private void AddRowOfPGButtons(string norName, string ramName, DeviceClass pDevice)
        {
                Button devBut = new Button();
                devBut.Tag = pDevice;
                devBut.Click += new System.EventHandler(this.mountPGRamButton_Click);
                devBut.Name = "pgram";
                devBut.Height = 23;
                devBut.Width = 252;
                if (ramName != "")
                {
                    devBut.Text = "Unmount POWERGLIDE RAM " + ramName  + " " + pDevice.DeviceInfo.SerialNumber;
                    devBut.BackColor = Color.LightBlue;
                }
                else
                {
                    devBut.Text = "Mount POWERGLIDE RAM " + pDevice.DeviceInfo.SerialNumber;
                    devBut.BackColor = Color.LightBlue;
                }

                Button devBut1 = new Button();
                devBut1.Tag = pDevice;
                devBut1.Click += new System.EventHandler(this.mountPGNORButton_Click);
                devBut1.Name = "pgnor";
                devBut1.Dock = DockStyle.Fill;
                devBut1.Height = 23;
                devBut1.Width = 252;
                if (norName != "")
                {
                    devBut1.Text = "Unmount POWERGLIDE NOR " + norName + " " + pDevice.DeviceInfo.SerialNumber;
                    devBut1.BackColor = Color.LightBlue;
                }
                else
                {
                    devBut1.Text = "Mount POWERGLIDE NOR " + pDevice.DeviceInfo.SerialNumber;
                    devBut1.BackColor = Color.LightBlue;
                }

                flpMountButtons.Controls.Add(devBut1);
                flpMountButtons.Controls.Add(devBut);
        }
        /// <summary>
        /// Each mount handler hands the clicked button, whose Tag holds its device, to
        /// MountRMADrive with a fixed number; that number is the only thing that differs between
        /// the handlers.
        /// </summary>
        private void mountPGRamButton_Click(object sender, EventArgs e)
        {
            Button btn = (Button)sender;
            MountRMADrive(btn, 2);
        }
        private void mountPGNORButton_Click(object sender, EventArgs e)
        {
            Button btn = (Button)sender;
            MountRMADrive(btn, 1);
        }
        private void mountSDButton_Click(object sender, EventArgs e)
        {
            Button btn = (Button)sender;
            MountRMADrive(btn, 1);
        }
        private void mountRAMButton_Click(object sender, EventArgs e)
        {
            Button btn = (Button)sender;
            MountRMADrive(btn, 3);
        }
        private void mountNORButton_Click(object sender, EventArgs e)
        {
            Button btn = (Button)sender;
            MountRMADrive(btn, 2);
        }
        /// <summary>
        /// The cast relies on the DeviceClass that AddRowOfRMAPButtons put in Tag; any other Tag
        /// makes it throw.
        /// </summary>
        private void resetButton_Click(object sender, EventArgs e)
        {
            Button btn = (Button)sender;
            DeviceClass bDevice = (DeviceClass)btn.Tag;
            DoRMAReset(bDevice);
        }
        private void btnRMAPLUSStatus_Paint(object sender, PaintEventArgs e)
        {
        }
        /// <summary>
        /// The capacity passed to the call matches the builder's capacity of 50 characters, and the
        /// result is read from the builder without checking the call's return value.
        /// </summary>
        private static string GetVolumeGuidPath(string mountPoint)
        {
            StringBuilder sb = new StringBuilder(50);
            GetVolumeNameForVolumeMountPoint(mountPoint, sb, 50);
            return sb.ToString();
        }
        /// <summary>
        /// Maps each Win32_Volume DeviceID to a collection of that volume's non-null properties,
        /// with every value turned into a string. Any exception ends the scan and returns the
        /// volumes read so far, including the one Add throws for a repeated DeviceID.
        /// </summary>
        public static Dictionary<string, NameValueCollection> GetAllVolumeDeviceIDs()
        {
            var attributesByDeviceIDCollection = new Dictionary<string, NameValueCollection>();

            try
            {
                using (ManagementClass volumes = new ManagementClass("Win32_Volume"))
                {
                    using (ManagementObjectCollection volumeAttributes = volumes.GetInstances())
                    {
                        foreach (ManagementObject volume_attributes in volumeAttributes)
                        {
                            var DeviceIDKey = volume_attributes.GetPropertyValue("DeviceID").ToString();
                            attributesByDeviceIDCollection.Add(DeviceIDKey, new NameValueCollection());

                            foreach (PropertyData attribute in volume_attributes.Properties)
                            {
                                if (attribute.Value != null)
                                {
                                    attributesByDeviceIDCollection[DeviceIDKey].Add(attribute.Name, attribute.Value.ToString());
                                }
                            }
                            using (ManagementObjectCollection pathsReleatedToVolume = volume_attributes.GetRelationships("Win32_MountPoint"))
                            {
                                foreach (ManagementObject relatedPath in pathsReleatedToVolume)
                                {
                                    var path = relatedPath["Directory"].ToString();

                                    // The Directory reference holds the path between its first and
                                    // last double quote. Example: with quotes at positions 20 and
                                    // 27, the substring starts at 21 and is 6 characters long.
                                    var firstIndex = path.IndexOf('"') + 1;
                                    var lastIndex = path.LastIndexOf('"');
                                    var pathWithoutQuotes = path.Substring(firstIndex, lastIndex - firstIndex);
                                    var absolutePath = Path.GetFullPath(pathWithoutQuotes);

                                }
                            }

                        }
                    }

                }
            }
            catch (Exception x)
            {
                Console.WriteLine("Problem retrieving Volume information from WMI. {0} - \n{1}", x.Message, x.StackTrace);
                return attributesByDeviceIDCollection;
            }


            return attributesByDeviceIDCollection;

        }

        private void btnRMAPLUSStatus_Click(object sender, EventArgs e)
        {
        }

        private void tmrModbusAddressFinder_Tick(object sender, EventArgs e)
        {
            // The timer turns itself off on its first tick, so each enabling yields a single tick.
            tmrModbusAddressFinder.Enabled = false;
        }

        /// <summary>
        /// Gives each node three levels below nodeClicked a register number. The first node of each
        /// group asks GetModbusAddress for a base address and class size, and its siblings reuse
        /// both. The method then waits for the tree's Tag flag and appends the device's tree.
        /// </summary>
        public void ModbusAddressUpdate(TreeView myTreeView, TreeNode nodeClicked)
        {
            Int32 ClassSize = 1;

            DeviceClass bDevice = (DeviceClass)nodeClicked.Tag;

            myTreeView.BeginUpdate();
            foreach (TreeNode i in nodeClicked.Nodes)
            {
                foreach (TreeNode j in i.Nodes)
                {
                    // Starts each group at the value this code treats as no address, so a group
                    // with no children leaves it unchanged and ends the walk over i's remaining
                    // groups.
                    Int32 FirstAddress = 999999;
                    Int32 ptCtr = 0;

                    foreach (TreeNode par in j.Nodes)
                    {
                        // Only the first node calls GetModbusAddress, and the ClassSize from that
                        // call is reused for every sibling in the group.
                        if (ptCtr == 0) FirstAddress = OnLineEditor.GetModbusAddress(bDevice, ((ModbusGridInfo)par.Tag).Class, ((ModbusGridInfo)par.Tag).Member, ((ModbusGridInfo)par.Tag).Instance, out ClassSize);

                        try
                        {
                            if (FirstAddress != 999999)
                            {
                                ModbusGridInfo tag = (ModbusGridInfo)par.Tag;
                                // Example: FirstAddress 100, ClassSize 4 and Instance 3 give 100 +
                                // (3 - 1) * 4 = 108; instance 1 gets the base address itself.
                                tag.Register = FirstAddress + (((ModbusGridInfo)par.Tag).Instance - 1) * ClassSize;
                                par.Tag = tag;

                                // The index chain reaches par only when nodeClicked is a root of
                                // myTreeView. A lookup that throws is caught, and that node keeps
                                // its old text while its Tag already holds the new register.
                                if (myTreeView.Nodes[nodeClicked.Index].Nodes[i.Index].Nodes[j.Index].Nodes[par.Index] != null)
                                {
                                    // A node that already shows "Add:" keeps its text, as in the
                                    // class-level version below, so suffixes do not stack.
                                    if (!myTreeView.Nodes[nodeClicked.Index].Nodes[i.Index].Nodes[j.Index].Nodes[par.Index].Text.Contains("Add:"))
                                        myTreeView.Nodes[nodeClicked.Index].Nodes[i.Index].Nodes[j.Index].Nodes[par.Index].Text += " Add: " + (FirstAddress + (((ModbusGridInfo)par.Tag).Instance - 1) * ClassSize).ToString();
                                }
                            }
                        }
                        catch
                        {

                        }
                        // A failed first lookup ends this group at once, and the check after the
                        // loop then skips the remaining groups under the same second-level node.
                        if (FirstAddress == 999999)
                        {
                            break;
                        }
                        ptCtr++;
                    }
                    if (FirstAddress == 999999)
                    {
                        break;
                    }

                }
            }
            myTreeView.EndUpdate();
            // Blocks the calling thread in 500 ms steps, with no time limit, until myTreeView.Tag
            // holds true. The Tag must be a boxed bool, or the cast throws.
            while (!(bool)myTreeView.Tag)
            {
                Thread.Sleep(500);
            }

            OnLineEditor.AppendTreeView(bDevice);
            treeViewOnLineEdit.Refresh();
        }

        /// <summary>
        /// Waits without limit for the tree's Tag flag, then for at most ten 500 ms sleeps, 5
        /// seconds in all, for the device's Modbus discovery. It appends the tree whether or not
        /// discovery finished.
        /// </summary>
        public void ModbusAddClasses(TreeView myTreeView, TreeNode nodeClicked)
        {
            DeviceClass bDevice = (DeviceClass)nodeClicked.Tag;
            while (!(bool)myTreeView.Tag)
            {
                Thread.Sleep(500);
            }
            Int32 ctr = 0;
            while (!bDevice.ModbusDiscoveryComplete && ctr < 10)
            {
                Thread.Sleep(500);
                ctr++;
            }
            OnLineEditor.AppendTreeView(bDevice);
            treeViewOnLineEdit.Refresh();
        }
        /// <summary>
        /// Numbers registers the same way as ModbusAddressUpdate, but for one class node whose
        /// parent's Tag holds the device. Here a failed or empty group stops the whole walk, and no
        /// wait follows EndUpdate.
        /// </summary>
        public void ModbusClassAddressUpdate(TreeView myTreeView, TreeNode classNode)
        {
            Int32 ClassSize = 1;

            DeviceClass bDevice = (DeviceClass)classNode.Parent.Tag;
            Int32 FirstAddress = 999999;

            myTreeView.BeginUpdate();
            foreach (TreeNode i in classNode.Nodes)
            {
                FirstAddress = 999999;
                int parCtr = 0;
                foreach (TreeNode parNode in i.Nodes)
                {
                    if (parCtr == 0) FirstAddress = OnLineEditor.GetModbusAddress(bDevice, ((ModbusGridInfo)parNode.Tag).Class, ((ModbusGridInfo)parNode.Tag).Member, ((ModbusGridInfo)parNode.Tag).Instance, out ClassSize);

                    try
                    {
                        if (FirstAddress != 999999)
                        {
                            ModbusGridInfo tag = (ModbusGridInfo)parNode.Tag;
                            tag.Register = FirstAddress + (((ModbusGridInfo)parNode.Tag).Instance - 1) * ClassSize;
                            parNode.Tag = tag;

                            if (classNode.Nodes[i.Index].Nodes[parNode.Index] != null)
                            {
                                if (!classNode.Nodes[i.Index].Nodes[parNode.Index].Text.Contains("Add:"))
                                {
                                    classNode.Nodes[i.Index].Nodes[parNode.Index].Text += " Add: " + (FirstAddress + (((ModbusGridInfo)parNode.Tag).Instance - 1) * ClassSize).ToString();
                                }
                            }
                        }
                    }
                    catch
                    {

                    }
                    if (FirstAddress == 999999)
                    {
                        break;
                    }
                    parCtr++;
                }
                if (FirstAddress == 999999)
                {
                    break;
                }

            }
            myTreeView.EndUpdate();
            treeViewOnLineEdit.Refresh();
        }

        /// <summary>
        /// Each toggle is saved at once through SaveSettings into startingDir.
        /// </summary>
        private void cbUseDeviceAddresses_CheckedChanged(object sender, EventArgs e)
        {
            SetupPage.PortSettings.UseLegacyModbusAddresses = cbUseDeviceAddresses.Checked;
            SetupPage.SaveSettings(startingDir);
        }

        private void doubleClickTimer_Tick(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// The space key fills the grid from the selected node, as a right click does; both are
        /// ignored while lblPleaseWait shows the loading text.
        /// </summary>
        private void treeViewOnLineEdit_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (lblPleaseWait.Text != "Please wait while loading...")
            {
                if (e.KeyChar == 32)
                {
                    if (treeViewOnLineEdit == null) return;
                    if (treeViewOnLineEdit.SelectedNode == null) return;
                    SuperPopulateGridFromTree(treeViewOnLineEdit.SelectedNode);
                }
            }
        }

        /// <summary>
        /// Only level-3 nodes, the parameter level the address walks above fill, show a value.
        /// GetNodeCurrentValue runs first, and the label then copies the node's tooltip text.
        /// </summary>
        private void treeViewOnLineEdit_NodeMouseHover(object sender, TreeNodeMouseHoverEventArgs e)
        {
            if (e.Node.Level == 3)
            {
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
                // The click does not change the selection, so the clicked node is selected
                // first; the grid is filled from the selection.
                treeViewOnLineEdit.SelectedNode = e.Node;
                // Only a right click on a non-root node fills the grid; a left click just changes
                // the selection.
                if (treeViewOnLineEdit.SelectedNode.Level >= 1 && e.Button == MouseButtons.Right)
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
        /// Splits the selected location entry on spaces and greys out every root node whose device
        /// location differs from the fifth word, except Watbus devices when the entry is exactly
        /// "Serial". Buttons whose text contains the third word turn LimeGreen, and the last such
        /// button sets RMANorDrive and RMANorDevice; all others turn CornflowerBlue.
        /// </summary>
        private void UpdateValidDevicesList()
        {
            DeviceClass myUsbDevice;
            string[] nArray = { "", "" };
            
            foreach (TreeNode deviceNode in treeViewOnLineEdit.Nodes)
            {
                myUsbDevice = (DeviceClass)deviceNode.Tag;
                // With no selection the method returns before recoloring any button. With an empty
                // tree it does reach the buttons, but nArray keeps its two empty strings, fails
                // the length test, and every button turns CornflowerBlue.
                if (cbLocationSelector.SelectedItem == null)
                {
                    return;
                }
                nArray = cbLocationSelector.SelectedItem.ToString().Split(' ');

                // && binds tighter than ||, so a node stays black either when the entry has five
                // or more words and the fifth equals the device location, or when a Watbus device
                // meets the "Serial" entry. Example: "a b c d X" gives nArray[4] = "X".
                if (nArray.Count() > 4 && myUsbDevice.DeviceInfo.Location == nArray[4] || (myUsbDevice.ConnectionType == "Watbus" && cbLocationSelector.SelectedItem.ToString() == "Serial"))
                {
                    deviceNode.ForeColor = Color.Black;
                }
                else
                {
                    deviceNode.ForeColor = Color.LightGray;
                }
            }
            foreach(Button btn in flpMountButtons.Controls)
            {
                if (nArray.Count() > 4 && btn.Text.Contains(nArray[2]))
                {
                    RMANorDrive = ((DeviceClass)btn.Tag).NorDriveName;
                    RMANorDevice = ((DeviceClass)btn.Tag);
                    btn.BackColor = Color.LimeGreen;
                }
                else
                {
                    btn.BackColor = Color.CornflowerBlue;
                }

                if (btn.Text.Contains("LUS NOR"))
                {
                    btn.Font = new Font(btn.Font, FontStyle.Bold);
                }
            }
        }

        /// <summary>
        /// A drag starts only after a left-button press over a row moves the pointer outside the
        /// box set in MouseDown. The data dragged is the pressed row itself.
        /// </summary>
        private void dataGridOnLineEdit_MouseMove(object sender, MouseEventArgs e)
        {
            if ((e.Button & MouseButtons.Left) == MouseButtons.Left)
            {
                if (dragBoxFromMouseDown != Rectangle.Empty && !dragBoxFromMouseDown.Contains(e.X, e.Y))
                {
                    DragDropEffects dropEffect = dataGridOnLineEdit.DoDragDrop(dataGridOnLineEdit.Rows[rowIndexFromMouseDown], DragDropEffects.Move);
                }
            }
        }

        /// <summary>
        /// Example: with a system drag size of 4 by 4 and a press at (100, 50), the box spans 98 to
        /// 102 across and 48 to 52 down, so smaller moves do not start a drag.
        /// </summary>
        private void dataGridOnLineEdit_MouseDown(object sender, MouseEventArgs e)
        {
            rowIndexFromMouseDown = dataGridOnLineEdit.HitTest(e.X, e.Y).RowIndex;
            if (rowIndexFromMouseDown != -1)
            {
                Size dragSize = SystemInformation.DragSize;
                dragBoxFromMouseDown = new Rectangle(new Point(e.X - (dragSize.Width / 2), e.Y - (dragSize.Height / 2)), dragSize);
            }
            else
            {
                // Reset the rectangle if the mouse is not over a row in the grid.
                dragBoxFromMouseDown = Rectangle.Empty;
            }
        }

        private void toolStripMenuItem3_Click(object sender, EventArgs e)
        {
            // The separator above a row is the divider of the row before it.
            if (dataGridOnLineEdit.SelectedRows.Count > 0 && dataGridOnLineEdit.SelectedRows[0].Index > 0)
            {
                dataGridOnLineEdit.Rows[dataGridOnLineEdit.SelectedRows[0].Index - 1].DividerHeight = 0;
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

        /// <summary>
        /// Selects rows from last to first. An exception stops the loop early, and the grid is
        /// refreshed either way.
        /// </summary>
        private void toolStripOnlineEditSelectAllRows_Click(object sender, System.EventArgs e)
        {
            try
            {
                int i = 0;
                for(i = dataGridOnLineEdit.Rows.Count-1; i >=0; i--)
                {
                    DataGridViewRow hr = dataGridOnLineEdit.Rows[i];
                    hr.Selected = true;
                }
            }
            catch { }
            dataGridOnLineEdit.Refresh();
        }

        /// <summary>
        /// Clearing the label lets the tree key and click handlers that test for the loading text
        /// run again.
        /// </summary>
        private void btnClearStuckMessage_Click(object sender, EventArgs e)
        {
            lblPleaseWait.Text = "";
        }
    }
}
