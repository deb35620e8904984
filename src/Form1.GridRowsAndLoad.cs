/*
 * Drives the online edit grid: the format chosen in cbCsvFormatSelect decides the default CSV
 * path, which grid columns show, how loaded lines are split into cells and how the sort button
 * orders rows. A format change clears the grid and calls GenerateDrivePath. Loading calls it again
 * before opening the file dialog, so the path box and columns match the current format when the
 * dialog opens. RMANorDrive is shared state: when it is empty, files live under
 * startingDir\UserFiles on the PC, otherwise under that drive. Other handlers move, delete and
 * sort rows in place, and look for a removable volume labelled NOR FLASH.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Windows.Forms;
using Timer = System.Threading.Timer;
using System.Management;

#endregion

namespace ModbusEditor
{
    public partial class Form1 : Form
    {
        #region Methods

        #region Event Handling

        private void button52_Click_3(object sender, EventArgs e)
        {
        }

        private void button132_Click(object sender, EventArgs e)
        {
        }

        private void dataGridViewMetrologyMetrics_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
        }

        private void textBox1_TextChanged_2(object sender, EventArgs e)
        {
        }

        private void dataGridOnLineEdit_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
        }

        private void dataGridOnLineEdit_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
        }

        /// <summary>
        /// Removes each selected row by its current index and tracks the lowest index removed, then
        /// works out the row just above it. Any exception ends the work silently, and the rows
        /// already removed stay removed.
        /// </summary>
        private void toolStripOnlineDeleteSelected_Click(object sender, EventArgs e)
        {
            int intSelectedRow = 0;
            // Starts above any real row index so the first selected row always lowers it; removing
            // rows 4 and 2 leaves 2.
            int intStaticRow = 9999;
            try
            {
                foreach (DataGridViewRow dgr in dataGridOnLineEdit.SelectedRows)
                {
                    intStaticRow = dgr.Index < intStaticRow ? dgr.Index : intStaticRow;
                    dataGridOnLineEdit.Rows.RemoveAt(dgr.Index);
                }
                // Row above the lowest removed one: with rows 2 and 4 removed this gives 1, and
                // removing row 0 gives 0 rather than -1.
                intSelectedRow = intStaticRow == 0 ? 0 : intStaticRow - 1;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Moves the row of the first selected cell one place up by taking it out and inserting it
        /// at the index above. It then selects that row again, so repeated clicks keep moving the
        /// same row.
        /// </summary>
        private void btnMoveRowUp_Click(object sender, EventArgs e)
        {
            try
            {
                int totalrows = dataGridOnLineEdit.Rows.Count;
                // SelectedCells[0] throws when nothing is selected; the empty catch turns that
                // into a click that does nothing.
                int rowindex = dataGridOnLineEdit.SelectedCells[0].OwningRow.Index;
                // The top row has nowhere to move to.
                if (rowindex == 0)
                    return;
                int columnindex = dataGridOnLineEdit.SelectedCells[0].OwningColumn.Index;
                DataGridViewRow selectedRow = dataGridOnLineEdit.Rows[rowindex];
                // The same row object is removed and reinserted, so its cell values travel with
                // it; the row at 3 ends at 2 and the old row 2 shifts to 3.
                dataGridOnLineEdit.Rows.Remove(selectedRow);
                dataGridOnLineEdit.Rows.Insert(rowindex - 1, selectedRow);
                // Clearing first leaves only the moved row selected, so the next click reads its
                // new index from SelectedCells[0].
                dataGridOnLineEdit.ClearSelection();
                dataGridOnLineEdit.Rows[rowindex - 1].Selected = true;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Mirror of btnMoveRowUp_Click, moving the row of the first selected cell one place down
        /// and selecting it again.
        /// </summary>
        private void btnMoveRowDown_Click(object sender, EventArgs e)
        {
            try
            {
                int totalrows = dataGridOnLineEdit.Rows.Count;
                int rowindex = dataGridOnLineEdit.SelectedCells[0].OwningRow.Index;
                // The last two indexes are never moved down: with Rows.Count 6, rows 4 and 5 stay,
                // and row 3 is the lowest that can move, ending at 4.
                if (rowindex >= dataGridOnLineEdit.Rows.Count - 2)
                    return;
                int columnindex = dataGridOnLineEdit.SelectedCells[0].OwningColumn.Index;
                DataGridViewRow selectedRow = dataGridOnLineEdit.Rows[rowindex];
                dataGridOnLineEdit.Rows.Remove(selectedRow);
                dataGridOnLineEdit.Rows.Insert(rowindex + 1, selectedRow);
                dataGridOnLineEdit.ClearSelection();
                dataGridOnLineEdit.Rows[rowindex + 1].Selected = true;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Sorts the grid for the formats that carry an address to order by. DeviceNet and Ethernet
        /// IP first write a numeric key into CIP_SORTER_COL for each row and sort on it; any other
        /// format sorts on REGISTER_COL.
        /// </summary>
        private void BtnSortOnLineEdit_Click(object sender, EventArgs e)
        {
            int higherCip;
            int mediumCip ;
            int lowerCip;
            // Same text test as cbCsvFormatSelect_SelectedIndexChanged uses, so DeviceNet and
            // Ethernet IP share the CIP ordering.
            if (cbCsvFormatSelect.SelectedItem.ToString().ToUpper().Contains("DEVICENET") || cbCsvFormatSelect.SelectedItem.ToString().ToUpper().Contains("ETHERNET IP"))
            {
                foreach (DataGridViewRow dgvr in dataGridOnLineEdit.Rows)
                {
                    try
                    {
                        // A class that isn't a number counts as 100, which adds nothing to the
                        // key; an instance or attribute that isn't a number counts as 0.
                        if (!Int32.TryParse(dgvr.Cells[CIP_CLASS_COL].Value.ToString(), out higherCip))
                            higherCip = 100;
                        if (!Int32.TryParse(dgvr.Cells[CIP_INSTANCE_COL].Value.ToString(), out mediumCip))
                            mediumCip = 0;
                        if (!Int32.TryParse(dgvr.Cells[CIP_ATTRIBUTE_COL].Value.ToString(), out lowerCip))
                            lowerCip = 0;
                        // Packs class, instance and attribute into one int: class 101, instance 2,
                        // attribute 3 gives 1*65536 + 2*256 + 3 = 66051. Rows therefore order by
                        // class, then instance, then attribute while instance and attribute stay
                        // within 0 to 255. A class below 100 gives a negative key and sorts first.
                        dgvr.Cells[CIP_SORTER_COL].Value = (higherCip-100)*65536 + mediumCip*256 + lowerCip;
                    }
                    catch
                    {
                        // A cell with no value makes ToString throw; such a row gets key 0, the
                        // same as class 100, instance 0, attribute 0.
                        dgvr.Cells[CIP_SORTER_COL].Value = 0;
                    }
                }

                DataGridViewColumn column = dataGridOnLineEdit.Columns[CIP_SORTER_COL];
                // Sorting on the key column moves whole rows, so each row's CIP cells stay
                // together.
                dataGridOnLineEdit.Sort(column, ListSortDirection.Ascending);
            }
            else //modbus
            {
                // Register cells filled by btnLoadFromFile_Click hold ints, so those rows compare
                // by number rather than as text.
                DataGridViewColumn column = dataGridOnLineEdit.Columns[REGISTER_COL];   //register
                dataGridOnLineEdit.Sort(column, ListSortDirection.Ascending);
            }
        }

        /// <summary>
        /// Takes over comparison only for the CIP class column, comparing both cells as unsigned
        /// numbers so 9 sorts before 10, where text order would put "10" first. Other columns, the
        /// sort-key column included, keep the grid's own comparison.
        /// </summary>
        private void dataGridOnLineEdit_SortCompare(object sender, DataGridViewSortCompareEventArgs e)
        {
            if (e.Column.Index == CIP_CLASS_COL)
            {
                try
                {
                    // Handled is set before parsing, so even when a cell isn't a number the grid
                    // takes this handler's result instead of comparing on its own.
                    e.Handled = true;
                    e.SortResult = uint.Parse(e.CellValue1.ToString()).CompareTo(uint.Parse(e.CellValue2.ToString()));
                }
                catch
                {
                    // An empty, negative or non-numeric class lands here, and the message goes to
                    // the export status label.
                    lblExportResults.Text = "Export failed. Please make sure the first column only contains numbers.";
                    lblExportResults.BackColor = Color.IndianRed;
                }
            }
        }

        /// <summary>
        /// Checks that a listed device is attached over USB, then scans the removable drives for
        /// one labelled NOR FLASH, reading the drive list up to three times.
        /// </summary>
        private void btnFindVolumes_Click(object sender, EventArgs e)
        {
            DriveInfo[] allDrives = DriveInfo.GetDrives();

            var ix = 0;
            var usbAvailable = false;
            var foundNorVolume = false;

            foreach (TreeNode dev in treeViewOnLineEdit.Nodes)
            {
                // A node counts when its text starts with one of these prefixes or
                // CustomDeviceName and contains USB anywhere in it; the first match is enough.
                if ((dev.Text.StartsWith("RMAP") || dev.Text.StartsWith("AT") || dev.Text.StartsWith(CustomDeviceName) || dev.Text.StartsWith("RMA2")) && dev.Text.Contains("USB"))
                {
                    usbAvailable = true;
                    break;
                }
            }

            if (!usbAvailable)
            {
                MessageBox.Show(
                    "Please ensure your RMA PLUS is connected via USB to allow mounting the internal drives.");
            }

            else
            {
                IEnumerable<DirectoryInfo> availableDirectories = null;

                // Looks for the volume on at most three passes, stopping once a volume labelled
                // "NOR FLASH" is found. The drives are read again on each pass, so a drive mounted
                // meanwhile is seen.
                while (!foundNorVolume && ix < 3)
                {
                    allDrives = DriveInfo.GetDrives();
                    foreach (var drive in allDrives)
                    {
                        // IsReady is tested before VolumeLabel because reading the label of a
                        // drive that isn't ready throws an IOException.
                        if (drive.DriveType == DriveType.Removable && drive.IsReady)
                            if (drive.VolumeLabel == "NOR FLASH")

                            {
                                // When more than one drive carries the label, the last one seen in
                                // the pass wins, since the loop doesn't stop at the first.
                                availableDirectories = drive.RootDirectory.EnumerateDirectories();
                                foundNorVolume = true;
                            }
                    }

                    // The device is null when no device node is selected in treeViewDevices.
                    var device = treeViewDevices.SelectedNode == null ? null : (DeviceClass) treeViewDevices.SelectedNode.Tag;
                    var parameterClass = new ParameterClass();
                    parameterClass.WriteValue.Enum = 106;
                    // Counts the pass; after three passes the loop ends whether or not the volume
                    // was found.
                    ix++;
                }
            }
        }
        /// <summary>
        /// Switching format discards the grid rows, so rows read in one layout don't stay under
        /// another format's columns. It then sets the path and columns for the new format.
        /// </summary>
        private void cbCsvFormatSelect_SelectedIndexChanged(object sender, EventArgs e)
        {
            dataGridOnLineEdit.Rows.Clear();
            GenerateDrivePath();

            // These are the formats the sort button handles; for them, string members are shown
            // greyed in the tree.
            if (cbCsvFormatSelect.SelectedItem.ToString().ToUpper().Contains("MODBUS") ||
                cbCsvFormatSelect.SelectedItem.ToString().ToUpper().Contains("DEVICENET") ||
                cbCsvFormatSelect.SelectedItem.ToString().ToUpper().Contains("ETHERNET IP"))

            {
                BtnSortOnLineEdit.Enabled = true;
                // The tooltip mentions sorting only for the formats where the sort button is
                // enabled.
                ttCbCsv.SetToolTip(btnExportToFile, "Sort and save the parameter list to a file on the RMA PLUS or PC.");
                treeViewOnLineEdit.BeginUpdate();
                // The tree is walked three levels deep (device, class, member). Each member node's
                // Tag must be a ModbusGridInfo with a DataType, or the cast or ToUpper throws.
                foreach (TreeNode deviceNode in treeViewOnLineEdit.Nodes)
                    foreach (TreeNode classNode in deviceNode.Nodes)
                        foreach (TreeNode memberNode in classNode.Nodes)
                            if (((ModbusGridInfo) memberNode.Tag).DataType.ToUpper() == "STRING")
                            {
                                memberNode.ForeColor = Color.LightGray;
                            }
                // BeginUpdate and EndUpdate keep the tree from repainting after each colour
                // change.
                treeViewOnLineEdit.EndUpdate();
            }
            else
            {
                BtnSortOnLineEdit.Enabled = false;
                ttCbCsv.SetToolTip(btnExportToFile, "Save the parameter list to a file on the RMA PLUS or PC.");
                treeViewOnLineEdit.BeginUpdate();
                foreach (TreeNode deviceNode in treeViewOnLineEdit.Nodes)
                    foreach (TreeNode classNode in deviceNode.Nodes)
                        foreach (TreeNode memberNode in classNode.Nodes)
                            if (((ModbusGridInfo) memberNode.Tag).DataType.ToUpper() == "STRING")
                            {
                                // Restores the normal colour, so switching away from a Modbus or
                                // CIP format undoes the grey.
                                memberNode.ForeColor = Color.Black;
                            }
                treeViewOnLineEdit.EndUpdate();
            }
        }

        /// <summary>
        /// Sets the default file path for the chosen format and decides which grid columns show. A
        /// PC path is built under startingDir\UserFiles and a device path under
        /// RMANorDrive\Gateway; RMANorDrive "E:" with DeviceNet gives E:\Gateway\DeviceNet.csv.
        /// Format text that matches none of these names leaves the path box unchanged.
        /// </summary>
        private void GenerateDrivePath()
        {
            // Names are compared exactly, case included, so these blocks match only the combo's
            // own item text.
            if (cbCsvFormatSelect.Text == "Sys Config")
            {
                tbCSVFileName.Text = (RMANorDrive == "") ? (startingDir + "\\UserFiles\\SysCfg.csv") : (RMANorDrive + "\\Gateway\\SysCfg.csv");
            }

            if (cbCsvFormatSelect.Text == "Data Log")
            {
                tbCSVFileName.Text = (RMANorDrive == "") ? (startingDir + "\\UserFiles\\DataLog.csv") : RMANorDrive + "\\Gateway\\DataLog.csv";
            }

            if (cbCsvFormatSelect.Text == "DeviceNet")
            {
                tbCSVFileName.Text = (RMANorDrive == "") ? (startingDir + "\\UserFiles\\DeviceNet.csv") : RMANorDrive + "\\Gateway\\DeviceNet.csv";
            }

            if (cbCsvFormatSelect.Text == "Ethernet IP")
            {
                tbCSVFileName.Text = (RMANorDrive == "") ? (startingDir + "\\UserFiles\\EthernetIp.csv") : RMANorDrive + "\\Gateway\\EthernetIp.csv";
            }

            if (cbCsvFormatSelect.Text == "Modbus TCP")
            {
                tbCSVFileName.Text = (RMANorDrive == "") ? (startingDir + "\\UserFiles\\ModbusTCP.csv") : RMANorDrive + "\\Gateway\\ModbusTcp.csv";
            }

            if (cbCsvFormatSelect.Text == "Https")
            {
                tbCSVFileName.Text = (RMANorDrive == "") ? (startingDir + "\\UserFiles\\Https.csv") : RMANorDrive + "\\Gateway\\Https.csv";
            }

            if (cbCsvFormatSelect.Text == "Modbus RTU 6")
            {
                tbCSVFileName.Text = (RMANorDrive == "") ? (startingDir + "\\UserFiles\\ModbusRtu6.csv") : RMANorDrive + "\\Gateway\\ModbusRtu6.csv";
            }

            if (cbCsvFormatSelect.Text == "Modbus RTU 7")
            {
                tbCSVFileName.Text = (RMANorDrive == "") ? (startingDir + "\\UserFiles\\ModbusRtu7.csv") : RMANorDrive + "\\Gateway\\ModbusRtu7.csv";
            }

            // Setup shows only the key and its value. Its path differs from the others: no Gateway
            // folder on the device, and a relative path on the PC rather than one under
            // startingDir.
            if (cbCsvFormatSelect.Text == "Setup")
            {
                dataGridOnLineEdit.Columns["CipClass"].Visible = false;
                dataGridOnLineEdit.Columns["CipInstance"].Visible = false;
                dataGridOnLineEdit.Columns["CipAttribute"].Visible = false;
                dataGridOnLineEdit.Columns["CipImplicit"].Visible = false;
                dataGridOnLineEdit.Columns["Token"].Visible = false;
                dataGridOnLineEdit.Columns["Format"].Visible = false;
                dataGridOnLineEdit.Columns["Register"].Visible = false;
                dataGridOnLineEdit.Columns["Header"].Visible = false;

                dataGridOnLineEdit.Columns["Key"].Visible = true;
                dataGridOnLineEdit.Columns["KeyValue"].Visible = true;

                dataGridOnLineEdit.Columns["Bus"].Visible = false;
                dataGridOnLineEdit.Columns["Segment"].Visible = false;
                dataGridOnLineEdit.Columns["Zone"].Visible = false;
                dataGridOnLineEdit.Columns["Class"].Visible = false;
                dataGridOnLineEdit.Columns["Instance"].Visible = false;
                dataGridOnLineEdit.Columns["Member"].Visible = false;
                dataGridOnLineEdit.Columns["RefreshCount"].Visible = false;
                dataGridOnLineEdit.Columns["Description"].Visible = false;
                dataGridOnLineEdit.Columns["ClassName"].Visible = false;
                dataGridOnLineEdit.Columns["DeviceName"].Visible = false;
                dataGridOnLineEdit.Columns["DataType"].Visible = false;
                dataGridOnLineEdit.Columns["RegisterCount"].Visible = false;
                dataGridOnLineEdit.Columns["Access"].Visible = false;
                dataGridOnLineEdit.Columns["Representation"].Visible = false;
                dataGridOnLineEdit.Columns["Value"].Visible = false;

                tbCSVFileName.Text = (RMANorDrive == "") ? "UserFiles\\Setup.csv" : RMANorDrive + "\\Setup.csv";
            }
            else if (cbCsvFormatSelect.Text == "Sys Config")
            {
                dataGridOnLineEdit.Columns["CipClass"].Visible = false;
                dataGridOnLineEdit.Columns["CipInstance"].Visible = false;
                dataGridOnLineEdit.Columns["CipAttribute"].Visible = false;
                dataGridOnLineEdit.Columns["CipImplicit"].Visible = false;
                dataGridOnLineEdit.Columns["Token"].Visible = false;
                dataGridOnLineEdit.Columns["Format"].Visible = false;
                dataGridOnLineEdit.Columns["Register"].Visible = false;
                dataGridOnLineEdit.Columns["Header"].Visible = false;

                dataGridOnLineEdit.Columns["Key"].Visible = false;
                dataGridOnLineEdit.Columns["KeyValue"].Visible = false;

                dataGridOnLineEdit.Columns["Bus"].Visible = true;
                dataGridOnLineEdit.Columns["Segment"].Visible = true;
                dataGridOnLineEdit.Columns["Zone"].Visible = true;
                dataGridOnLineEdit.Columns["Class"].Visible = true;
                dataGridOnLineEdit.Columns["Instance"].Visible = true;
                dataGridOnLineEdit.Columns["Member"].Visible = true;
                dataGridOnLineEdit.Columns["RefreshCount"].Visible = false;
                dataGridOnLineEdit.Columns["Description"].Visible = false;
                dataGridOnLineEdit.Columns["ClassName"].Visible = false;
                dataGridOnLineEdit.Columns["DeviceName"].Visible = false;
                dataGridOnLineEdit.Columns["DataType"].Visible = false;
                dataGridOnLineEdit.Columns["RegisterCount"].Visible = false;
                dataGridOnLineEdit.Columns["Access"].Visible = false;
                dataGridOnLineEdit.Columns["Representation"].Visible = true;
                dataGridOnLineEdit.Columns["Value"].Visible = true;
            }
            else
            {
                // For every other format, the eight protocol columns are set by whichever block
                // below matches, then the shared address and description columns are shown. Text
                // matching none of the blocks leaves those eight columns as they were.
                if (cbCsvFormatSelect.Text == "Data Log")
                {
                    dataGridOnLineEdit.Columns["CipClass"].Visible = false;
                    dataGridOnLineEdit.Columns["CipInstance"].Visible = false;
                    dataGridOnLineEdit.Columns["CipAttribute"].Visible = false;
                    dataGridOnLineEdit.Columns["CipImplicit"].Visible = false;
                    dataGridOnLineEdit.Columns["Token"].Visible = false;
                    dataGridOnLineEdit.Columns["Format"].Visible = true;
                    dataGridOnLineEdit.Columns["Register"].Visible = false;
                    dataGridOnLineEdit.Columns["Header"].Visible = true;
                }

                // Contains matches Modbus TCP, Modbus RTU 6 and Modbus RTU 7 alike.
                if (cbCsvFormatSelect.Text.ToUpper().Contains("MODBUS"))
                {
                    dataGridOnLineEdit.Columns["CipClass"].Visible = false;
                    dataGridOnLineEdit.Columns["CipInstance"].Visible = false;
                    dataGridOnLineEdit.Columns["CipAttribute"].Visible = false;
                    dataGridOnLineEdit.Columns["CipImplicit"].Visible = false;
                    dataGridOnLineEdit.Columns["Token"].Visible = false;
                    dataGridOnLineEdit.Columns["Format"].Visible = false;
                    dataGridOnLineEdit.Columns["Register"].Visible = true;
                    dataGridOnLineEdit.Columns["Header"].Visible = false;
                }

                if (cbCsvFormatSelect.Text.ToUpper().Contains("HTTPS"))
                {
                    dataGridOnLineEdit.Columns["CipClass"].Visible = false;
                    dataGridOnLineEdit.Columns["CipInstance"].Visible = false;
                    dataGridOnLineEdit.Columns["CipAttribute"].Visible = false;
                    dataGridOnLineEdit.Columns["CipImplicit"].Visible = false;
                    dataGridOnLineEdit.Columns["Token"].Visible = true;
                    dataGridOnLineEdit.Columns["Format"].Visible = false;
                    dataGridOnLineEdit.Columns["Register"].Visible = false;
                    dataGridOnLineEdit.Columns["Header"].Visible = false;
                }
                if (cbCsvFormatSelect.Text.ToUpper().Contains("DEVICENET") || cbCsvFormatSelect.Text.ToUpper().Contains("ETHERNET IP"))
                {
                    dataGridOnLineEdit.Columns["CipClass"].Visible = true;
                    dataGridOnLineEdit.Columns["CipInstance"].Visible = true;
                    dataGridOnLineEdit.Columns["CipAttribute"].Visible = true;
                    dataGridOnLineEdit.Columns["CipImplicit"].Visible = true;
                    dataGridOnLineEdit.Columns["Token"].Visible = false;
                    dataGridOnLineEdit.Columns["Format"].Visible = false;
                    dataGridOnLineEdit.Columns["Register"].Visible = false;
                    dataGridOnLineEdit.Columns["Header"].Visible = false;
                }
                dataGridOnLineEdit.Columns["Key"].Visible = false;
                dataGridOnLineEdit.Columns["KeyValue"].Visible = false;  
                dataGridOnLineEdit.Columns["Bus"].Visible = true;
                dataGridOnLineEdit.Columns["Segment"].Visible = true;
                dataGridOnLineEdit.Columns["Zone"].Visible = true;
                dataGridOnLineEdit.Columns["Class"].Visible = true;
                dataGridOnLineEdit.Columns["Instance"].Visible = true;
                dataGridOnLineEdit.Columns["Member"].Visible = true;
                dataGridOnLineEdit.Columns["RefreshCount"].Visible = true;
                dataGridOnLineEdit.Columns["Description"].Visible = true;
                dataGridOnLineEdit.Columns["ClassName"].Visible = true;
                dataGridOnLineEdit.Columns["DeviceName"].Visible = true;
                dataGridOnLineEdit.Columns["DataType"].Visible = true;
                // Data Log lines still fill RegisterCount when loaded; only the column is hidden.
                if (cbCsvFormatSelect.Text == "Data Log")
                    dataGridOnLineEdit.Columns["RegisterCount"].Visible = false;
                else
                    dataGridOnLineEdit.Columns["RegisterCount"].Visible = true;                
                dataGridOnLineEdit.Columns["Access"].Visible = true;
                dataGridOnLineEdit.Columns["Representation"].Visible = false;
                dataGridOnLineEdit.Columns["Value"].Visible = false;
            }
            dataGridOnLineEdit.Refresh();
        }


        /// <summary>
        /// Asks for a CSV file, starting from the path in tbCSVFileName, and fills the grid from it
        /// in the field order of the chosen format. Lines that can't be read are dropped and
        /// counted, and the status label reports the count.
        /// </summary>
        private void btnLoadFromFile_Click(object sender, EventArgs e)
        {
            GenerateDrivePath(); //resets file name in case user picked a selection from dropdown

            var data = new[] {""};

            try
            {
                using (var openFileDialog1 = new OpenFileDialog())
                {
                    string sFile = "";
                    string sPath = "";
                    string[] spath;

                    // An empty RMANorDrive means the file is on the PC. The title is the only
                    // difference here; the folder comes from the path box.
                    if (RMANorDrive == "")
                        openFileDialog1.Title = "Load From PC File";
                    else
                        openFileDialog1.Title = "Load From RMA File";

                    openFileDialog1.ShowHelp = true;
                    openFileDialog1.Filter = @"Csv Files | *.csv";
                    openFileDialog1.DefaultExt = "csv";

                    // Splits the path at backslashes. Every part but the last, each followed by a
                    // backslash, makes the starting folder, and the last part is the file name.
                    // E:\Gateway\DeviceNet.csv gives folder E:\Gateway\ and name DeviceNet.csv; a
                    // path with no backslash gives an empty folder.
                    spath = tbCSVFileName.Text.Split('\\');
                    int x = 0;
                    while (x < spath.Count() - 1)
                    {
                        sPath = sPath + spath[x] + "\\";
                        x++;
                    }
                    openFileDialog1.InitialDirectory = sPath;
                    openFileDialog1.FileName = spath[spath.Count() - 1];

                    // Cancelling leaves the grid rows as they were; only the selection is reset.
                    if (openFileDialog1.ShowDialog() == DialogResult.Cancel)
                    {
                        dataGridOnLineEdit.ClearSelection();
                        //clear selection before exiting load file
                        dataGridOnLineEdit.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
                        return;
                    }
                    // Reading the whole file inside the try sends a missing or locked file to the
                    // message below before the grid is touched.
                    data = File.ReadAllLines(openFileDialog1.FileName);
                }
            }
            catch
            {
                MessageBox.Show(
                    "File not found, or the file is open in another application. Please verify the file exists, and is not open in another application.");
                // A failure in the dialog or the read also leaves the grid rows untouched.
                dataGridOnLineEdit.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect; //clear selection
                return;
            }

            //seems we have a file to read, so load it up
            lblExportResults.Text = " Loading data from file. Please wait...";
            lblExportResults.BackColor = Color.Yellow;
            // From here on the old rows are gone, even if no line of the file loads.
            dataGridOnLineEdit.Rows.Clear();
            dataGridOnLineEdit.ClearSelection(); //clear selection
            // Full column selection holds only while loading; the end of the load sets
            // RowHeaderSelect again.
            dataGridOnLineEdit.SelectionMode = DataGridViewSelectionMode.FullColumnSelect;
            bool FirstLineisLabels = true;
            int progress = 0;
            int cellcounter = 0;
            int row = 0;
            int unread = 0;

            foreach (var a in data)
            {
                cellcounter = 0;
                try
                {
                    // The first line of the file is always treated as labels and skipped, even
                    // when it holds data.
                    if (FirstLineisLabels)
                    {
                        FirstLineisLabels = false;
                        var labels = a.Split();
                        continue;
                    }
                    // A field in quotes, as the save writes a value holding a comma or a quote,
                    // is read as one field.
                    var values = CsvText.Split(a);
                    // The row is added before its fields are read. If a field is missing, the
                    // catch below decides whether the partly filled row stays.
                    row = dataGridOnLineEdit.Rows.Add();
                    // A Sys Config line holds eight fields: bus, segment, zone, class, instance,
                    // member, representation and value.
                    if (cbCsvFormatSelect.Text == "Sys Config")
                    {
                        dataGridOnLineEdit.Rows[row].Cells[BUS_COL].Value = values[cellcounter++]; //bus
                        dataGridOnLineEdit.Rows[row].Cells[SEGMENT_COL].Value = values[cellcounter++]; //seg
                        dataGridOnLineEdit.Rows[row].Cells[ZONE_COL].Value = values[cellcounter++];
                        dataGridOnLineEdit.Rows[row].Cells[CLASS_COL].Value = values[cellcounter++];
                        dataGridOnLineEdit.Rows[row].Cells[INSTANCE_COL].Value = values[cellcounter++];
                        dataGridOnLineEdit.Rows[row].Cells[MEMBER_COL].Value = values[cellcounter++];
                        dataGridOnLineEdit.Rows[row].Cells[REPR_COL].Value = values[cellcounter++];
                        dataGridOnLineEdit.Rows[row].Cells[VALUE_COL].Value = values[cellcounter++];
                    }

                    // A Setup line holds the key, then its value. This if/else chain is separate
                    // from the Sys Config test above, and Sys Config matches none of its names.
                    if (cbCsvFormatSelect.Text == "Setup")
                    {
                        dataGridOnLineEdit.Rows[row].Cells[KEY_COL].Value = values[cellcounter++];
                        dataGridOnLineEdit.Rows[row].Cells[KEYVALUE_COL].Value = values[cellcounter++];
                    }
                    else if (cbCsvFormatSelect.Text == "Data Log")
                    {
                        dataGridOnLineEdit.Rows[row].Cells[HEADER_COL].Value = values[cellcounter++];
                        dataGridOnLineEdit.Rows[row].Cells[FORMAT_COL].Value = values[cellcounter++];
                    }
                    else if (cbCsvFormatSelect.Text == "Https")
                    {
                        dataGridOnLineEdit.Rows[row].Cells[TOKEN_COL].Value = values[cellcounter++];
                    }
                    else if (cbCsvFormatSelect.Text.ToUpper().Contains("MODBUS"))
                    {
                        // The Modbus register is stored as an int so the sort on column 4 orders
                        // by number. A value that isn't a number throws, and the line is not loaded.
                        dataGridOnLineEdit.Rows[row].Cells[REGISTER_COL].Value = int.Parse(values[cellcounter++]);
                    }

                    // Every format besides Setup and Sys Config ends with the same thirteen
                    // fields, bus through access, after its own leading fields. A DeviceNet line
                    // thus has 4 CIP fields then those 13, 17 in all, and a Modbus line has the
                    // register then the 13.
                    if (cbCsvFormatSelect.Text != "Setup" && cbCsvFormatSelect.Text != "Sys Config")
                    {
                        if (cbCsvFormatSelect.Text == "DeviceNet" || cbCsvFormatSelect.Text == "Ethernet IP")
                        {
                            dataGridOnLineEdit.Rows[row].Cells[CIP_CLASS_COL].Value = values[cellcounter++];
                            dataGridOnLineEdit.Rows[row].Cells[CIP_INSTANCE_COL].Value = values[cellcounter++];
                            dataGridOnLineEdit.Rows[row].Cells[CIP_ATTRIBUTE_COL].Value = values[cellcounter++];
                            dataGridOnLineEdit.Rows[row].Cells[CIP_IMPLICIT_COL].Value = values[cellcounter++];
                        }
                        dataGridOnLineEdit.Rows[row].Cells[BUS_COL].Value = values[cellcounter++]; //bus
                        dataGridOnLineEdit.Rows[row].Cells[SEGMENT_COL].Value = values[cellcounter++]; //seg
                        dataGridOnLineEdit.Rows[row].Cells[ZONE_COL].Value = values[cellcounter++];
                        dataGridOnLineEdit.Rows[row].Cells[CLASS_COL].Value = values[cellcounter++];
                        dataGridOnLineEdit.Rows[row].Cells[INSTANCE_COL].Value = values[cellcounter++];
                        dataGridOnLineEdit.Rows[row].Cells[MEMBER_COL].Value = values[cellcounter++];
                        dataGridOnLineEdit.Rows[row].Cells[REFRESH_COL].Value = values[cellcounter++];
                        dataGridOnLineEdit.Rows[row].Cells[DESCRIPTION_COL].Value = values[cellcounter++];
                        dataGridOnLineEdit.Rows[row].Cells[CLASS_NAME_COL].Value = values[cellcounter++];
                        dataGridOnLineEdit.Rows[row].Cells[DEVICE_NAME_COL].Value = values[cellcounter++];
                        dataGridOnLineEdit.Rows[row].Cells[DATA_TYPE_COL].Value = values[cellcounter++];
                        dataGridOnLineEdit.Rows[row].Cells[REGISTER_COUNT_COL].Value = values[cellcounter++];
                        dataGridOnLineEdit.Rows[row].Cells[ACCESS_COL].Value = values[cellcounter++];
                    }
                }
                catch
                {
                    // A line that ends before the member (the key in Setup), such as a blank line,
                    // a line with too few fields or a register that isn't a number, loads no row;
                    // fields missing after it stay empty, as the save leaves out empty trailing ones.
                    if (Convert.ToString(dataGridOnLineEdit.Rows[row].Cells[cbCsvFormatSelect.Text == "Setup" ? KEY_COL : MEMBER_COL].Value) == "")
                    {
                        // Convert.ToString turns a null cell into an empty string, so a row whose
                        // member (or key) was never filled is removed. A DeviceNet line with 9
                        // fields stops before the member and is dropped.
                        dataGridOnLineEdit.Rows.RemoveAt(row);
                        // Blank lines are dropped without being counted as unread.
                        if (a.Trim() != "") unread++;
                    }
                    dataGridOnLineEdit.ClearSelection();
                    dataGridOnLineEdit.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect; //clear selection 
                }
                progress++;
            }
            dataGridOnLineEdit.ClearSelection(); //clear selection 
            dataGridOnLineEdit.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect; //clear selection 
            // Two dropped lines give " Data loaded from file. 2 lines could not be read." on red;
            // none gives the plain message on lime.
            lblExportResults.Text = " Data loaded from file." + (unread == 0 ? "" : " " + unread + " lines could not be read.");
            lblExportResults.BackColor = unread == 0 ? Color.Lime : Color.Red;
        }

        #endregion Event Handling
        #endregion Methods
    }
}
