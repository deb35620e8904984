/*
 * Exports the on-line edit grid to a CSV file, manages the grid's row-count labels and Modbus
 * register renumbering, and handles mounting, unmounting and resetting RMA PLUS drives, including
 * restarting the application. For Modbus and CIP formats, the export sorts the rows first. It then
 * chooses which columns to write by selecting whole grid columns for the chosen CSV format, so the
 * clipboard copy, the header line and each data line all use the same selected columns.
 * tmrDriveMonitor_Tick puts RMANorDevice into btnExportToFile.Tag when an RMA PLUS drive is in
 * use, and the export handler reads that Tag back from its sender to pass to DoRMAReset.
 * MountRMADrive and DoRMAReset only set cbResetDrivePath; the next drive-monitor tick rebuilds the
 * drive path and clears the flag. GetDriveStatus, run by tmrRMAReset_Tick, keeps RMAUSBDevice and
 * mountedDevSerialNumbers so that each USB RMA device node is handled once and each serial number
 * gets its buttons once.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using Watlow.EZZone.Watbus;
using System.Threading;
using System.Management;
using System.Security.Cryptography;

namespace ModbusEditor
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Prepares the grid, writes the selected columns to a user-chosen CSV file, and checks the
        /// written line count. If the file went to an RMA PLUS drive, it offers to reset the
        /// device. Any exception inside the main try, including the line-count mismatch thrown
        /// below, ends in the shared catch that reports "File not written".
        /// </summary>
        private void btnExportToFile_Click(object sender, EventArgs e)
        {
            int intClass = 0;
            int intInstance = 0;
            int intMember = 0;
            int actualLineCount = 0;
            DataGridViewColumn dc;

            if (cbCsvFormatSelect.SelectedItem.ToString().ToUpper().Contains("MODBUS"))
            {
                try
                {
                    // Sorts ascending on the column at index 4. If the sort throws, only a message
                    // is shown and the export goes on with rows in their current order.
                    dataGridOnLineEdit.Columns[4].ValueType = typeof(int);
                    dc = dataGridOnLineEdit.Columns[4];
                    dataGridOnLineEdit.Sort(dc, ListSortDirection.Ascending);
                }
                catch (Exception)
                {
                    MessageBox.Show("Grid sort error.  Please verify csv file contents are ordered correctly.");
                }
            }
            if ((cbCsvFormatSelect.SelectedItem.ToString().ToUpper().Contains("DEVICENET")) || (cbCsvFormatSelect.SelectedItem.ToString().ToUpper().Contains("ETHERNET IP")))
            {
                // Builds one integer sort key per row from the first three cells, so rows order by
                // class, then instance, then member.
                foreach (DataGridViewRow dgvr in dataGridOnLineEdit.Rows)
                {
                    try
                    {
                        // A cell that does not parse falls back to 100 for the class (giving a
                        // class part of 0) and to 0 for the instance and member. A null cell
                        // throws, which lands in the catch below and sets the whole key to 0.
                        if (!int.TryParse(dgvr.Cells[0].Value.ToString(), out intClass))
                            intClass = 100;
                        if (!int.TryParse(dgvr.Cells[1].Value.ToString(), out intInstance))
                            intInstance = 0;
                        if (!int.TryParse(dgvr.Cells[2].Value.ToString(), out intMember))
                            intMember = 0;
                        // Example: class 101, instance 2, member 5 gives (101-100)*65536 + 2*256 +
                        // 5 = 66053. The key stays in order only while instance and member are
                        // below 256.
                        dgvr.Cells[CIP_SORTER_COL].Value =  (intClass - 100) * 65536 + intInstance * 256 + intMember;
                    }
                    catch (Exception)
                    {
                        dgvr.Cells[CIP_SORTER_COL].Value = 0;
                    }
                }
                dc = dataGridOnLineEdit.Columns[CIP_SORTER_COL];
                dataGridOnLineEdit.Sort(dc, ListSortDirection.Ascending);   // this is here just to put it back into some kind of order
            }
            
            // Blocks the UI thread for half a second before the drive path is rebuilt.
            System.Threading.Thread.Sleep(500);
            GenerateDrivePath();
            
            cbCsvFormatSelect.Enabled = true;
            cbLocationSelector.Enabled = true;
            lblExportResults.Text = "";
            lblExportResults.BackColor = SystemColors.AppWorkspace;
            dataGridOnLineEdit.ClipboardCopyMode = DataGridViewClipboardCopyMode.EnableWithAutoHeaderText;
            // ClearSelection leaves every column deselected, so in the branches below only the
            // columns set to true end up exported. The false assignments restate that.
            dataGridOnLineEdit.ClearSelection();
            // Column Selected can only be set while the grid is in a column selection mode, so
            // this must come before the assignments below.
            dataGridOnLineEdit.SelectionMode = DataGridViewSelectionMode.FullColumnSelect;
            dataGridOnLineEdit.Columns["CipSorter"].Selected = false;
            // These comparisons use the exact combo text. A format whose text differs in case,
            // apart from the upper-cased ETHERNET IP test, falls through to the last else branch.
            if(cbCsvFormatSelect.Text == "Sys Config")
            {
                dataGridOnLineEdit.Columns["CipClass"].Selected         = false;
                dataGridOnLineEdit.Columns["CipInstance"].Selected      = false;
                dataGridOnLineEdit.Columns["CipAttribute"].Selected     = false;
                dataGridOnLineEdit.Columns["CipImplicit"].Selected      = false;
                dataGridOnLineEdit.Columns["Token"].Selected            = false;
                dataGridOnLineEdit.Columns["Key"].Selected              = false;
                dataGridOnLineEdit.Columns["KeyValue"].Selected         = false;
                dataGridOnLineEdit.Columns["Format"].Selected           = false;
                dataGridOnLineEdit.Columns["Header"].Selected           = false;
                dataGridOnLineEdit.Columns["Register"].Selected         = false;
                // Sys Config exports the bus, segment, zone, class, instance and member addressing
                // plus Representation and Value.
                dataGridOnLineEdit.Columns["Bus"].Selected              = true;
                dataGridOnLineEdit.Columns["Segment"].Selected          = true;
                dataGridOnLineEdit.Columns["Zone"].Selected             = true;
                dataGridOnLineEdit.Columns["Class"].Selected            = true;
                dataGridOnLineEdit.Columns["Instance"].Selected         = true;
                dataGridOnLineEdit.Columns["Member"].Selected           = true;
                dataGridOnLineEdit.Columns["RefreshCount"].Selected     = false;
                dataGridOnLineEdit.Columns["Description"].Selected     = false;
                dataGridOnLineEdit.Columns["ClassName"].Selected        = false;
                dataGridOnLineEdit.Columns["DeviceName"].Selected       = false;
                dataGridOnLineEdit.Columns["DataType"].Selected         = false;
                dataGridOnLineEdit.Columns["RegisterCount"].Selected    = false;
                dataGridOnLineEdit.Columns["Representation"].Selected   = true;
                dataGridOnLineEdit.Columns["Value"].Selected            = true;
            }
            else if(cbCsvFormatSelect.Text == "Setup")
            {
                dataGridOnLineEdit.Columns["CipClass"].Selected         = false;
                dataGridOnLineEdit.Columns["CipInstance"].Selected      = false;
                dataGridOnLineEdit.Columns["CipAttribute"].Selected     = false;
                dataGridOnLineEdit.Columns["CipImplicit"].Selected      = false;
                dataGridOnLineEdit.Columns["Token"].Selected            = false;
                // Setup exports only Key and KeyValue.
                dataGridOnLineEdit.Columns["Key"].Selected              = true;
                dataGridOnLineEdit.Columns["KeyValue"].Selected         = true;
                dataGridOnLineEdit.Columns["Format"].Selected           = false;
                dataGridOnLineEdit.Columns["Header"].Selected           = false;
                dataGridOnLineEdit.Columns["Register"].Selected         = false;
                dataGridOnLineEdit.Columns["Bus"].Selected              = false;
                dataGridOnLineEdit.Columns["Segment"].Selected          = false;
                dataGridOnLineEdit.Columns["Zone"].Selected             = false;
                dataGridOnLineEdit.Columns["Class"].Selected            = false;
                dataGridOnLineEdit.Columns["Instance"].Selected         = false;
                dataGridOnLineEdit.Columns["Member"].Selected           = false;
                dataGridOnLineEdit.Columns["RefreshCount"].Selected     = false;
                dataGridOnLineEdit.Columns["Description"].Selected      = false;
                dataGridOnLineEdit.Columns["ClassName"].Selected        = false;
                dataGridOnLineEdit.Columns["DeviceName"].Selected       = false;
                dataGridOnLineEdit.Columns["DataType"].Selected         = false;
                dataGridOnLineEdit.Columns["RegisterCount"].Selected    = false;
                dataGridOnLineEdit.Columns["Representation"].Selected   = false;
                dataGridOnLineEdit.Columns["Value"].Selected            = false;
            }
            else
            {
                // Every format other than Sys Config and Setup reaches the shared block after this
                // if-chain. That block adds the addressing columns plus RefreshCount and
                // Description to whichever format-specific columns this chain selects.
                if(cbCsvFormatSelect.Text == "Data Log" )
                {
                    dataGridOnLineEdit.Columns["CipClass"].Selected         = false;
                    dataGridOnLineEdit.Columns["CipInstance"].Selected      = false;
                    dataGridOnLineEdit.Columns["CipAttribute"].Selected     = false;
                    dataGridOnLineEdit.Columns["CipImplicit"].Selected      = false;
                    dataGridOnLineEdit.Columns["Format"].Selected           = true;
                    dataGridOnLineEdit.Columns["Header"].Selected           = true;
                    dataGridOnLineEdit.Columns["Register"].Selected         = false;
                    dataGridOnLineEdit.Columns["Token"].Selected            = false;
                }
                else if(cbCsvFormatSelect.Text == "Https" )
                {
                    dataGridOnLineEdit.Columns["CipClass"].Selected         = false;
                    dataGridOnLineEdit.Columns["CipInstance"].Selected      = false;
                    dataGridOnLineEdit.Columns["CipAttribute"].Selected     = false;
                    dataGridOnLineEdit.Columns["CipImplicit"].Selected      = false;
                    dataGridOnLineEdit.Columns["Format"].Selected           = false;
                    dataGridOnLineEdit.Columns["Header"].Selected           = false;
                    dataGridOnLineEdit.Columns["Register"].Selected         = false;
                    dataGridOnLineEdit.Columns["Token"].Selected            = true;
                }
                else if(cbCsvFormatSelect.Text == "DeviceNet" || cbCsvFormatSelect.Text.ToUpper() == "ETHERNET IP")
                {
                    dataGridOnLineEdit.Columns["CipClass"].Selected         = true;
                    dataGridOnLineEdit.Columns["CipInstance"].Selected      = true;
                    dataGridOnLineEdit.Columns["CipAttribute"].Selected     = true;
                    dataGridOnLineEdit.Columns["CipImplicit"].Selected      = true;
                    dataGridOnLineEdit.Columns["Format"].Selected           = false;
                    dataGridOnLineEdit.Columns["Header"].Selected           = false;
                    dataGridOnLineEdit.Columns["Register"].Selected         = false;
                    dataGridOnLineEdit.Columns["Token"].Selected            = false;
                }
                else
                {
                    // Any other format, Modbus included, adds the Register column.
                    dataGridOnLineEdit.Columns["CipClass"].Selected         = false;
                    dataGridOnLineEdit.Columns["CipInstance"].Selected      = false;
                    dataGridOnLineEdit.Columns["CipAttribute"].Selected     = false;
                    dataGridOnLineEdit.Columns["CipImplicit"].Selected      = false;
                    dataGridOnLineEdit.Columns["Token"].Selected            = false;
                    dataGridOnLineEdit.Columns["Format"].Selected           = false;
                    dataGridOnLineEdit.Columns["Register"].Selected         = true;
                    dataGridOnLineEdit.Columns["Header"].Selected           = false;
                }
                dataGridOnLineEdit.Columns["Representation"].Selected = false;
                dataGridOnLineEdit.Columns["Value"].Selected = false;
                dataGridOnLineEdit.Columns["Key"].Selected = false;
                dataGridOnLineEdit.Columns["KeyValue"].Selected = false;
                dataGridOnLineEdit.Columns["Bus"].Selected = true;
                dataGridOnLineEdit.Columns["Segment"].Selected = true;
                dataGridOnLineEdit.Columns["Zone"].Selected = true;
                dataGridOnLineEdit.Columns["Class"].Selected = true;
                dataGridOnLineEdit.Columns["Instance"].Selected = true;
                dataGridOnLineEdit.Columns["Member"].Selected = true;
                dataGridOnLineEdit.Columns["RefreshCount"].Selected = true;
                dataGridOnLineEdit.Columns["Description"].Selected = true;
                dataGridOnLineEdit.Columns["ClassName"].Selected = false;
                dataGridOnLineEdit.Columns["DeviceName"].Selected = false;
                dataGridOnLineEdit.Columns["DataType"].Selected = false;
                dataGridOnLineEdit.Columns["RegisterCount"].Selected = false;
                dataGridOnLineEdit.Columns["Access"].Selected = false;
            }
            // Puts the selected columns on the clipboard, with header text because of the copy
            // mode set above, before the save dialog opens.
            Clipboard.SetDataObject(dataGridOnLineEdit.GetClipboardContent());
            try
            {
                using (SaveFileDialog sfd = new SaveFileDialog())
                {
                    string sDir = string.Empty;
                    string searchString = string.Empty;
                    sfd.ShowHelp = true;                        // enable help to appear on Save As dialogue
                    sfd.CheckFileExists = false;
                    sfd.Filter = "Csv Files | *.csv";
                    sfd.DefaultExt = "csv";
                    // An empty RMANorDrive means no RMA PLUS drive path is active, so the dialog
                    // title says PC.
                    if (RMANorDrive == "")
                        sfd.Title = "Save To PC";
                    else
                        sfd.Title = "Save to RMA PLUS";

                    string input = tbCSVFileName.Text;
                    // Splits the stored path into a folder and a file name. For example,
                    // "C:\data\list.csv" gives the initial directory "C:\data\" and the file name
                    // "list.csv". Text with no backslash gives an empty directory and uses the
                    // whole text as the file name.
                    string[] items = input.Split('\\');    
                    int i = 0;

                    for (i = 0; i < items.Count() - 1; i++)
                    {
                        searchString = searchString + items[i] + "\\";
                    }

                    sfd.InitialDirectory = searchString;
                    sfd.FileName = items[items.Count() - 1];

                    // On cancel, the selection mode is restored here because returning skips the
                    // restore at the end of the method.
                    if (sfd.ShowDialog() == DialogResult.Cancel)
                    {
						dataGridOnLineEdit.ClearSelection();
			            dataGridOnLineEdit.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
                        return;
                    }

                    string headerText = "";
                    // The false argument overwrites any existing file instead of appending.
                    using (StreamWriter swObj = new StreamWriter(sfd.FileName,false))
                    {
                        lblExportResults.Text = " Writing data to file. Please wait...";
                        lblExportResults.BackColor = Color.Yellow;

                        // The header holds the names of the selected columns in column index
                        // order. The row loop below walks cells in the same index order, so fields
                        // line up with the header.
                        foreach (DataGridViewColumn col in dataGridOnLineEdit.Columns)
                        {
                            if (col.Selected)
                            {
                                headerText = headerText + col.Name + ",";
                            }
                        }
                        swObj.WriteLine(headerText.TrimEnd(','));

                        foreach (DataGridViewRow drObj in dataGridOnLineEdit.Rows)
                        {
                            // Despite its name, this flag goes false once any selected cell holds
                            // a value, and only such rows are written.
                            bool bRowHasValue = true;
                            headerText = "";
                            foreach (DataGridViewCell cell in drObj.Cells )
                            {
                                if (dataGridOnLineEdit.Columns[cell.ColumnIndex].Selected)
                                {
                                    // A null cell still adds an empty field, which keeps later
                                    // fields in their columns.
                                    if (cell.Value == null)
                                    {
                                        headerText = headerText + ",";
                                    }
                                    else
                                    {
                                        bRowHasValue      = false;
                                        // A value holding a comma, a quote or a line break is
                                        // written in quotes, so it stays one column.
                                        headerText = headerText + CsvText.Field(cell.Value) + ",";
                                    }
                                }
                            }
                            if (!bRowHasValue)  // if there weren't any entries in this row don't write it to the file
                            {
                                swObj.WriteLine(headerText.TrimEnd(','));
                                // the row count is checked below against the written file.
                            }
                        }
                    }
                    // The reported count is RowCount minus one, whether or not rows were skipped
                    // as empty.
                    lblExportResults.Text = (dataGridOnLineEdit.RowCount - 1).ToString() + " lines of data written to file.";
                    lblExportResults.BackColor = Color.Lime;
                    cbCsvFormatSelect.Enabled = true;
                    cbLocationSelector.Enabled = true;
                    System.Threading.Thread.Sleep(500);
                    // Reads the file back after a half-second pause and counts its lines, header
                    // included.
                    actualLineCount = File.ReadLines(sfd.FileName).Count();

                }
                // The file holds one header line plus one line per written row. It matches
                // RowCount only when exactly RowCount - 1 rows were written, so a skipped empty
                // row also leads to this mismatch.
                if (actualLineCount != dataGridOnLineEdit.RowCount)
                {
                    MessageBox.Show(" File line count mismatch.  Expected " + (dataGridOnLineEdit.RowCount - 1).ToString()
                                                 + " Actual " + (actualLineCount - 1).ToString());
                    // This exception is caught by the catch below, which shows the generic "File
                    // not written" message and disables the location selector.
                    throw new Exception("File line count mismatch");
                }

                if (RMANorDrive != "") //    Issue the reboot request  
                {
                    // The sender's Tag holds the device that tmrDriveMonitor_Tick stored on
                    // btnExportToFile. A null Tag makes DoRMAReset report that no RMA devices were
                    // found.
                    Button SaveButton = (Button)sender;
                    DeviceClass RMANorDevice = (DeviceClass)SaveButton.Tag;
                    if (MessageBox.Show("Would you like to reset your updated RMA PLUS device, and restart the application to apply the changes? This will take approximately 20 seconds.",
                                "Reset RMA PLUS Device", MessageBoxButtons.OKCancel) ==  DialogResult.OK)
                    {
                        DoRMAReset(RMANorDevice);
                    }
                }
            }
            catch (Exception ex)
            {
                dataGridOnLineEdit.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
                // Checks the exception text for a disk-full message so that case gets its own
                // label and shows the system's own message.
                if (ex.Message.Contains("enough space"))
                {
                    lblExportResults.Text = "File not written. Please make sure you have enough disk space.";
                    lblExportResults.BackColor = Color.Red;
                    MessageBox.Show(ex.Message);
                }
                else
                {
                    lblExportResults.Text = "File not written. Please make sure you have a valid filename and the file is not open in another application.";
                    lblExportResults.BackColor = Color.Red;
                    MessageBox.Show("File not written. Please make sure you have a valid filename and the file is not open in another application.");
                }
                // After any failed export, the location selector stays disabled until another
                // handler re-enables it.
                cbLocationSelector.Enabled = false;
            }
			dataGridOnLineEdit.ClearSelection();
			dataGridOnLineEdit.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
        }

        private void btnClearGrid_Click(object sender, EventArgs e)
        {
            dataGridOnLineEdit.Rows.Clear();
            // Sets the label to 0 directly rather than using the RowCount - 1 formula of the row
            // events.
            lblRowCount.Text = "Row Count: 0";
            cbCsvFormatSelect.Enabled = true;
            cbLocationSelector.Enabled = true;
            lblExportResults.Text = "";
        }

        private void dataGridOnLineEdit_RowsAdded(object sender, DataGridViewRowsAddedEventArgs e)
        {
            // Subtracts one from RowCount, matching the row figure the export reports.
            lblRowCount.Text = "Row Count: " + (dataGridOnLineEdit.RowCount - 1).ToString();
        }

        private void dataGridOnLineEdit_RowsRemoved(object sender, DataGridViewRowsRemovedEventArgs e)
        {
            lblRowCount.Text = "Row Count: " + (dataGridOnLineEdit.RowCount - 1).ToString();
        }

        private void btnMountRMADrive_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Reads the device from the button's Tag and sends one enum write that names the chosen
        /// drive instance. A button with no device in its Tag does nothing.
        /// </summary>
        private void MountRMADrive(Button button, byte driveInstance)
        {
            DeviceClass rmaDevice = (DeviceClass)button.Tag;
            if (rmaDevice != null)
            {
                rmaDevice.GoWriteEnum(102, 17, (byte)driveInstance, 106);

                // Setting this flag makes the next tmrDriveMonitor_Tick rebuild the drive path.
                // The button stays disabled after the request.
                cbResetDrivePath.Checked = true;
                button.Enabled = false;
            }
        }

        private void btnDriveStatus_Click(object sender, EventArgs e)
        {
         }

        private void btnDriveStatus_Paint(object sender, PaintEventArgs e)
        {
            System.Drawing.Drawing2D.GraphicsPath gp = new System.Drawing.Drawing2D.GraphicsPath();

            // Draws an outline inset 4 pixels from the edges, then clips the button to a rectangle
            // inset 3 pixels, so the outline sits just inside the visible area.
            Rectangle r = btnDriveStatus.ClientRectangle;
            r.Inflate(-4, -4);
            e.Graphics.DrawRectangle(Pens.Black, r);
            r.Inflate(1, 1);
            gp.AddRectangle(r);
            // The Region is set once: setting it repaints the button, and the size is fixed.
            if (btnDriveStatus.Region == null) btnDriveStatus.Region = new Region(gp);
            gp.Dispose();
        }

        /// <summary>
        /// Runs on each timer tick. It rebuilds the drive path once per request flag, enables row
        /// renumbering only for Modbus formats, and relabels the load and save buttons for either
        /// the PC or the active RMA PLUS device.
        /// </summary>
        private void tmrDriveMonitor_Tick(object sender, EventArgs e)
        {
            if (cbResetDrivePath.Checked)
            {
                GenerateDrivePath();
                cbResetDrivePath.Checked = false;
            }
            if (!cbCsvFormatSelect.SelectedItem.ToString().ToUpper().Contains("MODBUS"))
            {
                renumberSelectedRowsToolStripMenuItem.Enabled = false;
            }
            else
            {
                renumberSelectedRowsToolStripMenuItem.Enabled = true;
            }
            
 
           if (RMANorDrive == "")
            {
                ttCbCsv.SetToolTip(btnLoadFromFile, "Load the parameter list from a file on the PC.");
                // Formats other than Modbus, DeviceNet and Ethernet IP are not sorted on export,
                // so the button text leaves out "Sort".
                if ((!cbCsvFormatSelect.SelectedItem.ToString().ToUpper().Contains("MODBUS")) &&
                    (!cbCsvFormatSelect.SelectedItem.ToString().ToUpper().Contains("DEVICENET")) &&
                    (!cbCsvFormatSelect.SelectedItem.ToString().ToUpper().Contains("ETHERNET IP")))
                {
                    btnExportToFile.Text = "Save To PC";
                    // A null Tag here tells the export handler that no device reset is to be
                    // offered.
                    btnExportToFile.Tag = null;
                                   
                    ttCbCsv.SetToolTip(btnExportToFile, "Save the parameter list to a file on the PC.");
                }
                else
                {
                    ttCbCsv.SetToolTip(btnExportToFile, "Sort and save the parameter list to a file on the PC.");
                    btnExportToFile.Text = "Sort and Save To PC";
                    btnExportToFile.Tag = null;
                }
                btnLoadFromFile.Text = "Load From PC";
            }
            else if (RMANorDevice != null)
            {
                ttCbCsv.SetToolTip(btnLoadFromFile, "Load the parameter list from a file on the RMA PLUS.");
                if ((!cbCsvFormatSelect.SelectedItem.ToString().ToUpper().Contains("MODBUS")) &&
                    (!cbCsvFormatSelect.SelectedItem.ToString().ToUpper().Contains("DEVICENET")) &&
                     (!cbCsvFormatSelect.SelectedItem.ToString().ToUpper().Contains("ETHERNET IP")))
                {
                    btnExportToFile.Text = "Save To RMA PLUS " + RMANorDevice.DeviceInfo.SerialNumber;
                    // The device stored here is what the export handler casts from its sender to
                    // decide which device to reset.
                    btnExportToFile.Tag = RMANorDevice; 
                    ttCbCsv.SetToolTip(btnExportToFile, "Save the parameter list to a file on the RMA PLUS.");
                }
                else
                {
                    btnExportToFile.Text = "Sort and Save To RMA PLUS " + RMANorDevice.DeviceInfo.SerialNumber;
                    btnExportToFile.Tag = RMANorDevice; 
                    ttCbCsv.SetToolTip(btnExportToFile, "Sort and save the parameter list to a file on the RMA PLUS.");
                }
                btnLoadFromFile.Text = "Load From RMA PLUS " + RMANorDevice.DeviceInfo.SerialNumber;
                btnLoadFromFile.Tag = RMANorDevice; 
            }

            // A WaitString of a single space is a one-shot request. The label takes the string and
            // colour, then WaitString is cleared so later ticks leave the label alone.
            if (OnLineEditor.WaitString == " ")
            {
                lblPleaseWait.Text = OnLineEditor.WaitString;
                lblPleaseWait.BackColor = OnLineEditor.WaitColor;
                OnLineEditor.WaitString = "";
            }

        }

        private void tbCSVFileName_TextChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Renumbers the Register cell of the selected rows at steps of 2. It starts from the
        /// Register value of the row at the highest index in SelectedRows and walks the collection
        /// from there down to index 0.
        /// </summary>
        private void renumberSelectedRowsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                int idx;
                int startRegister = 0;
                int i = 0;

                if (!cbCsvFormatSelect.SelectedItem.ToString().ToUpper().Contains("MODBUS"))
                {
                    MessageBox.Show("The renumber function only works for modbus data.");
                    return;
                }

                for (idx = dataGridOnLineEdit.SelectedRows.Count - 1; idx >= 0; idx--)
                {
                    DataGridViewRow row = dataGridOnLineEdit.SelectedRows[idx];
                    // The start value is read only from the first row visited. For example, if
                    // that row holds 40, three selected rows get 40, 42 and 44 in visiting order.
                    if(idx == dataGridOnLineEdit.SelectedRows.Count-1)
                    {
                        startRegister = int.Parse(row.Cells["Register"].Value.ToString());
                    }
                    row.Cells["Register"].Value = (i * 2)+startRegister;
                    row.Cells["Register"].ValueType = typeof(Int32);
                    i++;
                }
            }
            catch
            {
            }
            dataGridOnLineEdit.Refresh();
        }

        private void addSeparatorAboveCurrentRow_Click(object sender, EventArgs e)
        {
            // A divider is drawn along a row's bottom edge, so the separator above a row is the
            // divider of the row before it.
            if (dataGridOnLineEdit.SelectedRows.Count > 0 && dataGridOnLineEdit.SelectedRows[0].Index > 0)
            {
                // Only the first entry of SelectedRows is used. A selection at row 0 gets no
                // separator because it has no row above it.
                dataGridOnLineEdit.Rows[dataGridOnLineEdit.SelectedRows[0].Index - 1].DividerHeight = 3;
            }
        }

        /// <summary>
        /// Hides this form, shows Form2 on its own thread, shuts down the communication services,
        /// and then restarts the application.
        /// </summary>
        private void DoApplicationRestart()
        {
            this.Visible = false;
            // The new thread needs STA apartment state to run a Windows Forms message loop. It
            // also sets the working directory itself, because the directory is set for the whole
            // process.
            Thread backgroundFormThread = new Thread(
                () =>
                {
                    Directory.SetCurrentDirectory(startingDir);
                    Application.Run(new Form2(imageName));
                }
            );
            backgroundFormThread.SetApartmentState(ApartmentState.STA);
            backgroundFormThread.Start();
            lblPleaseWait.Text = "";
            lblPleaseWait.BackColor = Color.LightGray;

            // The response queue is cleared both before and after polling is stopped, so responses
            // that arrive while polling winds down are dropped before TransactionManager
            // terminates.
            TransactionManager.ResponseQueue.Clear();
            JobService.Stop();
            WatbusPolling.Terminate();
            Thread.Sleep(50);
            TransactionManager.ResponseQueue.Clear();
            TransactionManager.Terminate();
            Thread.Sleep(1000);
            Directory.SetCurrentDirectory(startingDir);
            // Restart this application - actually start it:
            Application.Restart();
        }

        /// <summary>
        /// Unmounts every RMA drive the device reports as mounted, waits up to about ten seconds
        /// for all three to show as unmounted, and then either reports failure or sends the reset
        /// command and restarts the application. All waits block the UI thread.
        /// </summary>
        private void DoRMAReset(DeviceClass DeviceToReset)
        {
            DriveInfo[] allDrives = DriveInfo.GetDrives();
            watcher.Stop(); // this is used to look for USB devices being added or removed.

            if (DeviceToReset != null)
            {
                // Each mounted drive gets an unmount write for its own instance: 1 for the flash
                // drive, 2 for the Nor drive and 3 for the RAM disk, as the read comments below
                // name them.
                if (DeviceToReset.RMAFlashDriveMounted)
                    DeviceToReset.GoWriteEnum(102, 17, 1, 106);
                if (DeviceToReset.RMANorDriveMounted)
                {
                    DeviceToReset.GoWriteEnum(102, 17, 2, 106);
                    // Unmounting the Nor drive means its path must be rebuilt, so this sets the
                    // flag that tmrDriveMonitor_Tick acts on.
                    cbResetDrivePath.Checked = true;
                }
                if (DeviceToReset.RMARAMDriveMounted)
                    DeviceToReset.GoWriteEnum(102, 17, 3, 106);
            }
            int retry = 0;
            if (DeviceToReset != null)
            {
                // Re-reads all three drive states up to 5 times with 2 seconds between reads. The
                // loop ends early only when these reads leave all three mount flags false.
                while ((DeviceToReset.RMAFlashDriveMounted || DeviceToReset.RMANorDriveMounted || DeviceToReset.RMARAMDriveMounted) && retry < 5)
                {
                    DeviceToReset.GoReadEnum(102, 11, 1); // "RMA Flash Drive"
                    DeviceToReset.GoReadEnum(102, 11, 2); //"RMA Nor Flash Drive"
                    DeviceToReset.GoReadEnum(102, 11, 3); //"RMA RAM Disk Drive"
                    Thread.Sleep(2000);
                    retry++;
                }
            }

            // If any drive still shows as mounted after the retries, the reset is not sent and the
            // user is asked to close open files.
            if (DeviceToReset != null && (DeviceToReset.RMAFlashDriveMounted || DeviceToReset.RMANorDriveMounted || DeviceToReset.RMARAMDriveMounted))
            {
                lblPleaseWait.Text = "Unable to unmount the RMA PLUS drives from USB. Please close any open files.";
            }
            else
            {
                if (DeviceToReset != null)
                {
                    lblExportResults.Text = "Please wait 15 seconds while resetting the RMA PLUS via USB, and restarting the application...";
                    lblExportResults.BackColor = Color.Yellow;
                    // Refresh paints the message at once, because the sleeps below block the UI
                    // thread before it could repaint.
                    lblExportResults.Refresh();
                    DeviceToReset.GoWriteString(1, 50, 1, "reset");
                }
                if (DeviceToReset == null)
                {
                    lblExportResults.Text = "No RMA devices found.";
                    lblExportResults.BackColor = Color.LightGray;
                }
                else
                {
                    this.Visible = false;
                    Thread backgroundFormThread = new Thread(
                        () =>
                        {
                            Directory.SetCurrentDirectory(startingDir);
                            Application.Run(new Form2(imageName));
                        }
                    );
                    backgroundFormThread.SetApartmentState(ApartmentState.STA);
                    backgroundFormThread.Start();
                    // Waits 6 seconds after sending the reset, then shuts down the services in the
                    // same order as DoApplicationRestart. It waits 17 more seconds before
                    // restarting, far longer than the 1-second wait there.
                    Thread.Sleep(6000);
                    lblPleaseWait.Text = "";
                    lblPleaseWait.BackColor = Color.LightGray;

                    TransactionManager.ResponseQueue.Clear();
                    JobService.Stop();
                    WatbusPolling.Terminate();
                    Thread.Sleep(50);
                    TransactionManager.ResponseQueue.Clear();
                    TransactionManager.Terminate();
                    Thread.Sleep(17000);
                    Directory.SetCurrentDirectory(startingDir);
                // Restart this application - actually start it:
                    Application.Restart();
                }
            }
            // Rebuilds the drive path after the failure and no-device branches, once the drive
            // flags have been changed above.
            GenerateDrivePath();
        }

        /// <summary>
        /// Each tick refreshes drive status twice and counts ticks. Once startUpCount passes 15,
        /// the timer disables itself.
        /// </summary>
        private void tmrRMAReset_Tick(object sender, EventArgs e)
        {
            GetDriveStatus();
            GetDriveStatus2();
            startUpCount++;
            if (startUpCount > 15)
                tmrRMAReset.Enabled = false;
        }

        /// <summary>
        /// Walks the top-level tree nodes to find USB RMA devices not seen before. It records each
        /// one in RMAUSBDevice and sets up buttons for each new serial number in the slot given by
        /// RMAPCount.
        /// </summary>
        private void GetDriveStatus()
        {

            DriveInfo[] allDrives = DriveInfo.GetDrives();
            foreach (TreeNode deviceNode in treeViewOnLineEdit.Nodes)
            {
                // A node qualifies when its text starts with one of the listed prefixes or
                // CustomDeviceName and contains "USB". Its device must also be absent from
                // RMAUSBDevice and must have discovered class 102.
                if ((deviceNode.Text.StartsWith("RMAP") || 
                    (deviceNode.Text.StartsWith("AT")) || 
                    (deviceNode.Text.StartsWith(CustomDeviceName)) ||
                    (deviceNode.Text.StartsWith("RMA2"))) &&
                    (deviceNode.Text.Contains("USB")) && 
                    (RMAUSBDevice.Find(dc => dc == deviceNode.Tag) == null) &&
                    (((DeviceClass)deviceNode.Tag).DiscoveredClasses.Find(C => C.ClassId == 102) != null))
                {
                    DeviceClass rmaDevice = (DeviceClass)deviceNode.Tag;
                    int dSN;
                    try
                    {
                        // A serial number that does not parse is recorded as 8888. Several such
                        // devices therefore share one entry, and only the first of them gets
                        // buttons.
                        dSN = Int32.Parse(rmaDevice.DeviceInfo.SerialNumber);
                    }
                    catch
                    {
                        dSN = 8888;
                    }
                    // Adding the device here keeps the node from qualifying again on later calls.
                    RMAUSBDevice.Add((DeviceClass)deviceNode.Tag);
                    
                    if (mountedDevSerialNumbers.IndexOf(dSN) == -1)
                    {
                        populateRMAPButtons(rmaDevice, RMAPCount, true);
                        mountedDevSerialNumbers.Add(dSN);
                        UpdateValidDevicesList();
                    }
                    // RMAPCount grows for each newly qualifying device, even when its serial
                    // number was already recorded and no buttons were set up.
                    RMAPCount++;
                }
            }
            populateRMAPButtons(null, RMAPCount, false);   // this is in place to turn off the buttons for disconnected devices.
        }
    }
}
