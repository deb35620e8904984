/*
 * Exports the editor grid to a CSV file, keeps the grid's row-count label current, and tracks
 * USB-attached devices and their drives through two timers. The save handler first sorts the rows
 * when the format calls for it, selects the columns that the chosen format writes, and then writes
 * those columns as CSV. When the save location is a device drive, it can go on to unmount that
 * device's drives, reset the device and restart the application. The `cbResetDrivePath` check box
 * acts as a one-shot flag between the handlers that set it and `tmrDriveMonitor_Tick`, which acts
 * on it and then clears it. The same timer sets the export and load buttons' `Tag` to the current
 * device, and the save handler later reads that device back from its sender.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Management;
using System.Resources;
using System.Threading;
using System.Windows.Forms;

namespace ModbusEditor
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Sorts and exports the grid to a CSV file whose name the user picks, then checks the line
        /// count of the written file against the grid and, for a device drive, offers a reset.
        /// Columns are chosen by selecting them in full-column mode, so the clipboard copy and the
        /// CSV writer share one set of selection flags. Every exit path puts the grid back into
        /// row-header selection mode.
        /// </summary>
        private void btnExportToFile_Click(object sender, EventArgs e)
        {
            int cipClass;
            int cipInstance;
            int cipAttribute;
            int numLines = 0;
            DataGridViewColumn sortColumn;

            // The format test matches a substring of the upper-cased item text, so any format
            // whose name contains MODBUS takes this sort path.
            if(cbCsvFormatSelect.SelectedItem.ToString().ToUpper().Contains("MODBUS"))
            {
                try
                {
                    // If the sort throws, the user gets a message and the export still goes ahead
                    // with the rows in their current order.
                    dataGridOnLineEdit.Columns[REGISTER_COL].ValueType = typeof(Int32);
                    sortColumn = dataGridOnLineEdit.Columns[REGISTER_COL];
                    dataGridOnLineEdit.Sort(sortColumn, ListSortDirection.Ascending);
                }
                catch (Exception)
                {
                    MessageBox.Show("Grid sort error.  Please verify csv file contents are ordered correctly.");
                }
            }

            // For the DEVICENET and ETHERNET IP formats, each row gets a single numeric key in the
            // sorter column, so that one ascending sort orders the rows by class, then instance,
            // then attribute.
            if (cbCsvFormatSelect.SelectedItem.ToString().ToUpper().Contains("DEVICENET") || cbCsvFormatSelect.SelectedItem.ToString().ToUpper().Contains("ETHERNET IP"))
            {
                foreach (DataGridViewRow Row in dataGridOnLineEdit.Rows)
                {
                    try
                    {
                        // An unparseable class falls back to 100, so its part of the key is zero.
                        // Unparseable instance and attribute values fall back to zero.
                        if (!Int32.TryParse(Row.Cells[CIP_CLASS_COL].Value.ToString(), out cipClass)) cipClass = 100;
                        if (!Int32.TryParse(Row.Cells[CIP_INSTANCE_COL].Value.ToString(), out cipInstance)) cipInstance = 0;
                        if (!Int32.TryParse(Row.Cells[CIP_ATTRIBUTE_COL].Value.ToString(), out cipAttribute)) cipAttribute = 0;
                        // Example: class 101, instance 2, attribute 3 gives 1 * 65536 + 2 * 256 +
                        // 3 = 66051. The key keeps class-major order only while instance and
                        // attribute each stay below 256.
                        Row.Cells[CIP_SORTER_COL].Value = ((cipClass - 100) * 65536 + cipInstance * 256 + cipAttribute);
                    }
                    catch
                    {
                        // A row whose cell values throw here, such as a null Value on ToString,
                        // gets key 0, which sorts it ahead of rows with any higher key.
                        Row.Cells[CIP_SORTER_COL].Value = 0;
                    }
                }

                // Sorting uses the key just written, so the key has to be filled in for every row
                // before this call.
                sortColumn = dataGridOnLineEdit.Columns[CIP_SORTER_COL];
                dataGridOnLineEdit.Sort(sortColumn, ListSortDirection.Ascending);
            }

            Thread.Sleep(500);//We give it a second just to make sure the drive is updated before the operation starts.

            // Recomputes the drive path before the save location and the dialog title are read
            // from it.
            GenerateDrivePath();//just to be safe.
            cbCsvFormatSelect.Enabled = true;
            cbLocationSelector.Enabled = true;
            lblExportResults.Text = "";
            lblExportResults.BackColor = SystemColors.AppWorkspace;
            // With auto header text, the clipboard copy made further down includes the selected
            // columns' header text.
            dataGridOnLineEdit.ClipboardCopyMode = DataGridViewClipboardCopyMode.EnableWithAutoHeaderText;
            // Clearing first leaves every column that the branches below do not touch unselected,
            // which matters for columns such as Access that only the last branch names.
            dataGridOnLineEdit.ClearSelection();
            dataGridOnLineEdit.SelectionMode = DataGridViewSelectionMode.FullColumnSelect;
            // The sorter column only orders rows, so it is never part of the output.
            dataGridOnLineEdit.Columns["CipSorter"].Selected = false;
            //Setup the columns based on the .csv select
            if (cbCsvFormatSelect.Text == "Sys Config")
            {
                // Sys Config writes the location columns Bus, Segment, Zone, Class, Instance and
                // Member, followed by Representation and Value.
                dataGridOnLineEdit.Columns["CipClass"].Selected = false;
                dataGridOnLineEdit.Columns["CipInstance"].Selected = false;
                dataGridOnLineEdit.Columns["CipAttribute"].Selected = false;
                dataGridOnLineEdit.Columns["CipImplicit"].Selected = false;
                dataGridOnLineEdit.Columns["Token"].Selected = false;
                dataGridOnLineEdit.Columns["Key"].Selected = false;
                dataGridOnLineEdit.Columns["KeyValue"].Selected = false;
                dataGridOnLineEdit.Columns["Format"].Selected = false;
                dataGridOnLineEdit.Columns["Header"].Selected = false;
                dataGridOnLineEdit.Columns["Register"].Selected = false;
                dataGridOnLineEdit.Columns["Bus"].Selected = true;
                dataGridOnLineEdit.Columns["Segment"].Selected = true;
                dataGridOnLineEdit.Columns["Zone"].Selected = true;
                dataGridOnLineEdit.Columns["Class"].Selected = true;
                dataGridOnLineEdit.Columns["Instance"].Selected = true;
                dataGridOnLineEdit.Columns["Member"].Selected = true;
                dataGridOnLineEdit.Columns["RefreshCount"].Selected = false;
                dataGridOnLineEdit.Columns["Description"].Selected = false;
                dataGridOnLineEdit.Columns["ClassName"].Selected = false;
                dataGridOnLineEdit.Columns["DeviceName"].Selected = false;
                dataGridOnLineEdit.Columns["DataType"].Selected = false;
                dataGridOnLineEdit.Columns["RegisterCount"].Selected = false;
                dataGridOnLineEdit.Columns["Representation"].Selected = true;
                dataGridOnLineEdit.Columns["Value"].Selected = true;
            } else if (cbCsvFormatSelect.Text == "Setup")
            {
                // Setup writes only the Key and KeyValue columns.
                dataGridOnLineEdit.Columns["CipClass"].Selected = false;
                dataGridOnLineEdit.Columns["CipInstance"].Selected = false;
                dataGridOnLineEdit.Columns["CipAttribute"].Selected = false;
                dataGridOnLineEdit.Columns["CipImplicit"].Selected = false;
                dataGridOnLineEdit.Columns["Token"].Selected = false;
                dataGridOnLineEdit.Columns["Key"].Selected = true;
                dataGridOnLineEdit.Columns["KeyValue"].Selected = true;
                dataGridOnLineEdit.Columns["Format"].Selected = false;
                dataGridOnLineEdit.Columns["Header"].Selected = false;
                dataGridOnLineEdit.Columns["Register"].Selected = false;
                dataGridOnLineEdit.Columns["Bus"].Selected = false;
                dataGridOnLineEdit.Columns["Segment"].Selected = false;
                dataGridOnLineEdit.Columns["Zone"].Selected = false;
                dataGridOnLineEdit.Columns["Class"].Selected = false;
                dataGridOnLineEdit.Columns["Instance"].Selected = false;
                dataGridOnLineEdit.Columns["Member"].Selected = false;
                dataGridOnLineEdit.Columns["RefreshCount"].Selected = false;
                dataGridOnLineEdit.Columns["Description"].Selected = false;
                dataGridOnLineEdit.Columns["ClassName"].Selected = false;
                dataGridOnLineEdit.Columns["DeviceName"].Selected = false;
                dataGridOnLineEdit.Columns["DataType"].Selected = false;
                dataGridOnLineEdit.Columns["RegisterCount"].Selected = false;
                dataGridOnLineEdit.Columns["Representation"].Selected = false;
                dataGridOnLineEdit.Columns["Value"].Selected = false;
                
            } else
            {
                // The remaining formats share the column settings after this inner if-chain. Each
                // branch only picks its own format columns: Format and Header, Token, the four CIP
                // columns, or Register.
                if (cbCsvFormatSelect.Text == "Data Log")
                {
                    dataGridOnLineEdit.Columns["CipClass"].Selected = false;
                    dataGridOnLineEdit.Columns["CipInstance"].Selected = false;
                    dataGridOnLineEdit.Columns["CipAttribute"].Selected = false;
                    dataGridOnLineEdit.Columns["CipImplicit"].Selected = false;
                    dataGridOnLineEdit.Columns["Format"].Selected = true;
                    dataGridOnLineEdit.Columns["Header"].Selected = true;
                    dataGridOnLineEdit.Columns["Register"].Selected = false;
                    dataGridOnLineEdit.Columns["Token"].Selected = false;
                    
                } else if (cbCsvFormatSelect.Text == "Https")
                {
                    dataGridOnLineEdit.Columns["CipClass"].Selected = false;
                    dataGridOnLineEdit.Columns["CipInstance"].Selected = false;
                    dataGridOnLineEdit.Columns["CipAttribute"].Selected = false;
                    dataGridOnLineEdit.Columns["CipImplicit"].Selected = false;
                    dataGridOnLineEdit.Columns["Format"].Selected = false;
                    dataGridOnLineEdit.Columns["Header"].Selected = false;
                    dataGridOnLineEdit.Columns["Register"].Selected = false;
                    dataGridOnLineEdit.Columns["Token"].Selected = true;
                     
                } else if (cbCsvFormatSelect.Text == "DeviceNet" || cbCsvFormatSelect.Text.ToUpper() == "ETHERNET IP" )
                {
                    // This test compares whole text, so it is case-sensitive for DeviceNet, while
                    // the sort above matched both names as substrings.
                    dataGridOnLineEdit.Columns["CipClass"].Selected = true;
                    dataGridOnLineEdit.Columns["CipInstance"].Selected = true;
                    dataGridOnLineEdit.Columns["CipAttribute"].Selected = true;
                    dataGridOnLineEdit.Columns["CipImplicit"].Selected = true;
                    dataGridOnLineEdit.Columns["Format"].Selected = false;
                    dataGridOnLineEdit.Columns["Header"].Selected = false;
                    dataGridOnLineEdit.Columns["Register"].Selected = false;
                    dataGridOnLineEdit.Columns["Token"].Selected = false; 
                }
                else //"Modbus"
                {
                    dataGridOnLineEdit.Columns["CipClass"].Selected = false;
                    dataGridOnLineEdit.Columns["CipInstance"].Selected = false;
                    dataGridOnLineEdit.Columns["CipAttribute"].Selected = false;
                    dataGridOnLineEdit.Columns["CipImplicit"].Selected = false;
                    dataGridOnLineEdit.Columns["Token"].Selected = false;
                    dataGridOnLineEdit.Columns["Format"].Selected = false;
                    dataGridOnLineEdit.Columns["Register"].Selected = true;
                    dataGridOnLineEdit.Columns["Header"].Selected = false;
                }
                // All of these formats write the location columns plus RefreshCount and
                // Description, and leave out the value and key columns.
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
            // The selected columns are put on the clipboard before the file dialog opens, so a
            // copy is made even if the save is cancelled.
            Clipboard.SetDataObject(dataGridOnLineEdit.GetClipboardContent());

            try
            {
                using (SaveFileDialog saveFileDialog = new SaveFileDialog())
                {
                    string fileNameOnly = String.Empty;
                    String directory = String.Empty;
                    String csvLine;
                    String filePath;
                    // The file does not need to exist, because the dialog is being used to choose
                    // the target of a new write.
                    saveFileDialog.ShowHelp = true;
                    saveFileDialog.CheckFileExists = false;
                    saveFileDialog.Filter = "Csv Files | *.csv";
                    saveFileDialog.DefaultExt = "csv";
                    // An empty drive path means the file is being saved on the PC, and the dialog
                    // title follows that choice.
                    if (RMANorDrive == "") saveFileDialog.Title = "Save To PC";
                    else saveFileDialog.Title = "Save to RMA PLUS";
                    filePath = tbCSVFileName.Text;

                    // The path is split on backslashes, every segment except the last is joined
                    // back with a trailing backslash to give the start folder, and the last
                    // segment is the proposed name. Example: C:\data\list.csv gives folder
                    // C:\data\ and name list.csv. Text with no backslash gives an empty folder and
                    // the whole text as the name.
                    string[] dir = filePath.Split('\\');
                    for (int countDir = 0; countDir < dir.Count() - 1; countDir++)
                    {
                        directory = directory + dir[countDir] + "\\";
                    }
                    saveFileDialog.InitialDirectory = directory;
                    saveFileDialog.FileName = dir[dir.Count() - 1];

                    // On cancel, the selection mode has to be restored here, because this return
                    // skips the reset at the end of the method.
                    if (saveFileDialog.ShowDialog() == DialogResult.Cancel)
                    {
                        dataGridOnLineEdit.ClearSelection();
                        dataGridOnLineEdit.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
                        return;
                    }
                    csvLine = "";
                    
                    // Passing false truncates any existing file, so the file holds only this
                    // export.
                    using (StreamWriter file = new System.IO.StreamWriter(saveFileDialog.FileName, false))
                    {
                        lblExportResults.Text = " Writing data to file. Please wait...";
                        lblExportResults.BackColor = System.Drawing.Color.Yellow;

                        // Columns are visited in collection order, so the header lists selected
                        // column names in the same order the cells are written below.
                        foreach (DataGridViewColumn col in dataGridOnLineEdit.Columns)
                        {
                            if (col.Selected)
                            {
                                csvLine = csvLine + col.Name + ",";
                            }
                        }
                        file.WriteLine(csvLine.TrimEnd(','));
                        foreach (DataGridViewRow row in dataGridOnLineEdit.Rows)
                        {
                            // A row is written only if at least one selected cell is non-null.
                            // Rows where every selected cell is null, such as a blank row, are
                            // skipped.
                            bool AllCellsNull = true;
                            csvLine = "";
                            foreach (DataGridViewCell cell in row.Cells)
                            {
                                if (dataGridOnLineEdit.Columns[cell.ColumnIndex].Selected)
                                {
                                    // A null cell still writes a comma, so later fields stay in
                                    // their columns.
                                    if (cell.Value == null)
                                    {
                                        csvLine = csvLine + ",";
                                    }
                                    else
                                    {
                                        AllCellsNull = false;
                                        // Each non-null value goes through CsvText.Field before
                                        // its trailing comma is added, and only the final trailing
                                        // comma of the line is trimmed.
                                        csvLine = csvLine + CsvText.Field(cell.Value) + ",";
                                    }

                                }
                            }
                            if(!AllCellsNull)file.WriteLine(csvLine.TrimEnd(','));

                        }
                        file.Flush();
                        file.Close();
                    }
                    // The count shown assumes exactly one grid row is not data. It is computed
                    // from the grid, not from what the loop above wrote.
                    lblExportResults.Text = (dataGridOnLineEdit.RowCount-1).ToString() + " lines of data written to file.";
                    lblExportResults.BackColor = Color.Lime;
                    cbCsvFormatSelect.Enabled = true;
                    cbLocationSelector.Enabled = true;
                    Thread.Sleep(500);//We give it a second just to make sure the drive is updated before the operation starts.
                    // The written file is read back to count its lines, including the header line.
                    numLines = File.ReadLines(saveFileDialog.FileName).Count();
                }
                // Equality means the header plus RowCount - 1 data lines. Example: 11 grid rows
                // with one all-null row give 1 + 10 = 11 lines, so the check passes. A second
                // skipped row, or any other difference, ends up in the catch below.
                if (numLines != dataGridOnLineEdit.RowCount)
                {
                    MessageBox.Show(" File line count mismatch.  Expected " + (dataGridOnLineEdit.RowCount - 1).ToString() + " Actual " + (numLines - 1).ToString());
                    // Throwing here sends the mismatch to the catch below, so the failure label is
                    // set and the reset prompt is skipped.
                    throw new System.Exception("File line count mismatch");
                }

                if (RMANorDrive != "")
                {
                    // The button's Tag holds the device set by tmrDriveMonitor_Tick. If that Tag
                    // is null, DoRMAReset gets null and only reports that no device was found.
                    Button button = (Button)sender;
                    DeviceClass DeviceToReset = (DeviceClass)button.Tag;
                        if (MessageBox.Show("Would you like to reset your updated RMA PLUS device, and restart the application to apply the changes? This will take approximately 20 seconds.", "Reset RMA PLUS Device", MessageBoxButtons.OKCancel) == DialogResult.OK) DoRMAReset(DeviceToReset);
                }
            }
            catch(Exception Er)
            {
                // The selection mode is restored first, because the failure labels below do not
                // depend on it.
                dataGridOnLineEdit.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
                // Only an exception message that contains "enough space" gets the disk-space
                // wording. Every other failure, including the line-count mismatch, gets the
                // generic filename message.
                if (Er.Message.Contains("enough space"))
                {
                    lblExportResults.Text = "File not written. Please make sure you have enough disk space.";
                    lblExportResults.BackColor = Color.Red;
                    MessageBox.Show(Er.Message);
                }
                else
                {
                    lblExportResults.Text = "File not written. Please make sure you have a valid filename and the file is not open in another application.";
                    lblExportResults.BackColor = Color.Red;
                    MessageBox.Show("File not written. Please make sure you have a valid filename and the file is not open in another application.");
                }
                // After a failed write the location selector stays disabled until something else
                // enables it again, for example a grid clear or a later successful export.
                cbLocationSelector.Enabled = false;
            }
            dataGridOnLineEdit.ClearSelection();
            dataGridOnLineEdit.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
        }

        /// <summary>
        /// Empties the grid and resets the count label and result label, and re-enables both
        /// selectors, so a new load or format can be chosen.
        /// </summary>
        private void btnClearGrid_Click(object sender, EventArgs e)
        {
            dataGridOnLineEdit.Rows.Clear();
            lblRowCount.Text = "Row Count: 0";
            cbCsvFormatSelect.Enabled = true;
            cbLocationSelector.Enabled = true;
            lblExportResults.Text = "";
        }

        /// <summary>
        /// The label shows RowCount minus one, the same row the export count leaves out. The
        /// removed-rows handler below uses the same formula.
        /// </summary>
        private void dataGridOnLineEdit_RowsAdded(object sender, DataGridViewRowsAddedEventArgs e)
        {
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
        /// Sends a write for the given drive instance to the device held in the button's Tag. It
        /// then raises the drive-path reset flag for the monitor timer and disables the button so
        /// it cannot be pressed twice. Nothing happens when the Tag holds no device.
        /// </summary>
        private void MountRMADrive(Button button, byte driveInstance)
        {
            DeviceClass DeviceToReset = (DeviceClass)button.Tag;

            if (DeviceToReset != null)
            {
                DeviceToReset.GoWriteEnum(102, 17, driveInstance, 106);
                cbResetDrivePath.Checked = true;
                button.Enabled = false;
            }
        }
      
        private void btnDriveStatus_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Draws a black border inset 4 pixels and clips the button to a rectangle inset 3 pixels.
        /// Example: a 100x40 client area gets a border at (4,4) sized 92x32 and a region at (3,3)
        /// sized 94x34.
        /// </summary>
        private void btnDriveStatus_Paint(object sender, PaintEventArgs e)
        {
            System.Drawing.Drawing2D.GraphicsPath GraphicsPath = new System.Drawing.Drawing2D.GraphicsPath();
            System.Drawing.Rectangle Rectangle = btnDriveStatus.ClientRectangle;
            Rectangle.Inflate(-4, -4);

            e.Graphics.DrawRectangle(System.Drawing.Pens.Black, Rectangle);
            // Growing the rectangle by one before building the region keeps the border just drawn
            // inside the clipped area, so the border is not cut off.
            Rectangle.Inflate(1, 1);

            GraphicsPath.AddRectangle(Rectangle);
            // The Region is set once: setting it repaints the button, and the size is fixed.
            if (btnDriveStatus.Region == null) btnDriveStatus.Region = new System.Drawing.Region(GraphicsPath);
            GraphicsPath.Dispose();
        }

        /// <summary>
        /// Polls the shared UI state on each tick. It consumes the drive-path reset flag, enables
        /// renumbering only for formats that contain MODBUS, and relabels the save and load buttons
        /// for the current location.
        /// </summary>
        private void tmrDriveMonitor_Tick(object sender, EventArgs e)
        {
            // The flag is cleared right after use, so the path is rebuilt once for each request
            // raised by MountRMADrive or DoRMAReset.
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
            // An empty drive path means the PC is the location, and the export button's Tag is
            // cleared so that a save does not pick up a device.
            if (RMANorDrive == "")
            {
                ttCbCsv.SetToolTip(btnLoadFromFile, "Load the parameter list from a file on the PC.");
                if (!cbCsvFormatSelect.SelectedItem.ToString().ToUpper().Contains("MODBUS") && !cbCsvFormatSelect.SelectedItem.ToString().ToUpper().Contains("DEVICENET") && !cbCsvFormatSelect.SelectedItem.ToString().ToUpper().Contains("ETHERNET IP"))
                {
                    btnExportToFile.Text = "Save To PC";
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
                // When a drive path is set but no device is known, neither branch runs and the
                // buttons keep their earlier text and Tag.
                ttCbCsv.SetToolTip(btnLoadFromFile, "Load the parameter list from a file on the RMA PLUS.");
                if (!cbCsvFormatSelect.SelectedItem.ToString().ToUpper().Contains("MODBUS") && !cbCsvFormatSelect.SelectedItem.ToString().ToUpper().Contains("DEVICENET") && !cbCsvFormatSelect.SelectedItem.ToString().ToUpper().Contains("ETHERNET IP"))
                {
                    btnExportToFile.Text = "Save To RMA PLUS " + RMANorDevice.DeviceInfo.SerialNumber;
                    // The export button's Tag is what btnExportToFile_Click later casts back to
                    // the device it offers to reset.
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

            // A wait string of a single space is a one-shot signal: the text and colour are copied
            // to the label once, then the string is cleared so later ticks skip this block.
            if(OnLineEditor.WaitString == " ")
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
        /// Renumbers the selected rows' Register values in steps of two, starting from the register
        /// of the last entry in SelectedRows. Only formats that contain MODBUS are accepted.
        /// </summary>
        private void renumberSelectedRowsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                int row;
                int lastRegister = 0;
                int registerCounter = 0;
                if (!cbCsvFormatSelect.SelectedItem.ToString().ToUpper().Contains("MODBUS"))
                {
                    MessageBox.Show("The renumber function only works for modbus data.");
                    return;
                }
                // The loop walks SelectedRows from its highest index down to zero. Example: with a
                // starting register of 40, the entries get 40, 42 and 44 in that order.
                for (row = dataGridOnLineEdit.SelectedRows.Count - 1; row >= 0; row--)
                {
                    DataGridViewRow selectedRow = dataGridOnLineEdit.SelectedRows[row];
                    // Only the first entry processed supplies the base value. If it does not
                    // parse, the catch below ends the method before any row has changed.
                    if (row == dataGridOnLineEdit.SelectedRows.Count - 1)
                    {
                        lastRegister = int.Parse(selectedRow.Cells["Register"].Value.ToString());
                    }
                    selectedRow.Cells["Register"].Value = (registerCounter * 2) + lastRegister;
                    // If a later row throws, the empty catch leaves the rows renumbered so far
                    // with their new values, and the refresh below still runs.
                    selectedRow.Cells["Register"].ValueType = typeof(int);
                    registerCounter++;
                }
            }
            catch { }
            dataGridOnLineEdit.Refresh();
        }

        private void addSeparatorAboveCurrentRow_Click(object sender, EventArgs e)
        {
            // Nothing happens without a selected row or on the first row, and only the first entry
            // of SelectedRows counts. A divider is drawn along a row's bottom edge, so the
            // separator above it is the thicker divider of the row before it.
            if (dataGridOnLineEdit.SelectedRows.Count > 0 && dataGridOnLineEdit.SelectedRows[0].Index > 0)
            {
                dataGridOnLineEdit.Rows[dataGridOnLineEdit.SelectedRows[0].Index - 1].DividerHeight = 3;
                dataGridOnLineEdit.Refresh();
            }
        }
        /// <summary>
        /// Shows the Form2 splash on its own STA thread, shuts down the communication services, and
        /// restarts the application.
        /// </summary>
        private void DoApplicationRestart()
        {
            Visible = false;
            Thread thread = new Thread(() =>
            {
                Directory.SetCurrentDirectory(startingDir);
                Application.Run(new Form2(imageName));
            });
            // A single-threaded apartment is set before Start, because the apartment state of a
            // thread can only be set before it starts running.
            thread.SetApartmentState(ApartmentState.STA);
            // Background, so the splash does not keep this process alive once Restart has started
            // the new one (Mono's Application.Exit ends only the calling thread's message loop).
            thread.IsBackground = true;
            thread.Start();
            lblPleaseWait.Text = "";
            lblPleaseWait.BackColor = System.Drawing.Color.LightGray;
            // The response queue is cleared both before and after the polling shutdown, because
            // responses can still arrive while the services stop.
            TransactionManager.ResponseQueue.Clear();
            JobService.Stop();
            WatbusPolling.Terminate();
            Thread.Sleep(50);
            TransactionManager.ResponseQueue.Clear();
            TransactionManager.Terminate();
            // The pause lets the terminated services wind down before the working directory is
            // restored and the restart begins.
            Thread.Sleep(1000);
            Directory.SetCurrentDirectory(startingDir);
            Application.Restart();
        }

        /// <summary>
        /// Unmounts every drive the device reports as mounted, polls until none are left, then
        /// either reports a failure or sends a reset string and restarts the application. Every
        /// wait runs on the calling thread, so the form stops responding for the whole sequence.
        /// </summary>
        private void DoRMAReset(DeviceClass DeviceToReset)
        {
            DriveInfo[] drives;
            int MountTimer;
            drives = DriveInfo.GetDrives();
            // The watcher is stopped before the drives go away.
            watcher.Stop();
            Thread.Sleep(2000);
            if (DeviceToReset != null)
            {
                // Reads the state of drive instances 1, 2 and 3, which the checks below read back
                // as the flash, NOR and RAM mounted flags. The pause gives those replies time to
                // arrive.
                DeviceToReset.GoReadEnum(102, 11, 1);
                DeviceToReset.GoReadEnum(102, 11, 2);
                DeviceToReset.GoReadEnum(102, 11, 3);
                Thread.Sleep(1000);
                if (DeviceToReset.RMAFlashDriveMounted)
                {
                    DeviceToReset.GoWriteEnum(102, 17, 1, 106);
                }
                // Only the NOR drive sets the reset flag, so the monitor timer rebuilds the drive
                // path after it goes away.
                if (DeviceToReset.RMANorDriveMounted)
                {
                    DeviceToReset.GoWriteEnum(102, 17, 2, 106);
                    cbResetDrivePath.Checked = true;
                }
                if (DeviceToReset.RMARAMDriveMounted)
                {
                    DeviceToReset.GoWriteEnum(102, 17, 3, 106);
                }
            }
            MountTimer = 0;
            if (DeviceToReset != null)
            {
                // Polls up to five times at two-second intervals, which is about ten seconds, and
                // stops early once all three mounted flags are clear.
                while ((DeviceToReset.RMAFlashDriveMounted || DeviceToReset.RMANorDriveMounted || DeviceToReset.RMARAMDriveMounted) && MountTimer < 5)
                {
                    DeviceToReset.GoReadEnum(102, 11, 1);
                    DeviceToReset.GoReadEnum(102, 11, 2);
                    DeviceToReset.GoReadEnum(102, 11, 3);
                    Thread.Sleep(2000);
                    MountTimer++;
                }
            }
            Thread.Sleep(2000);//We give it a second just to make sure the drive is updated before the operation starts.
            // Any drive still mounted after polling stops the reset, and the user is asked to
            // close open files instead.
            if (DeviceToReset != null && (DeviceToReset.RMAFlashDriveMounted || DeviceToReset.RMANorDriveMounted || DeviceToReset.RMARAMDriveMounted))
            {
                lblPleaseWait.Text = "Unable to unmount the RMA PLUS drives from USB. Please close any open files.";
            }
            else
            {
                if (DeviceToReset != null)
                {
                    lblExportResults.Text = "Please wait 15 seconds while resetting the RMA PLUS via USB, and restarting the application...";
                    lblExportResults.BackColor = System.Drawing.Color.Yellow;
                    lblExportResults.Refresh();
                    // The reset string is sent only after every drive reports unmounted.
                    DeviceToReset.GoWriteString(1, 50, 1, "reset");
                }
                if (DeviceToReset == null)
                {
                    lblExportResults.Text = "No RMA devices found.";
                    lblExportResults.BackColor = System.Drawing.Color.LightGray;
                }
                else
                {
                    // The same shutdown as DoApplicationRestart, except that the splash thread is
                    // not a background thread. The waits are much longer here, six and seventeen
                    // seconds, which covers the device reset time given in the label above.
                    Visible = false;
                    Thread thread = new Thread(() =>
                    {
                        Directory.SetCurrentDirectory(startingDir);
                        Application.Run(new Form2(imageName));
                    });
                    thread.SetApartmentState(ApartmentState.STA);
                    thread.Start();
                    Thread.Sleep(6000);
                    lblPleaseWait.Text = "";
                    lblPleaseWait.BackColor = System.Drawing.Color.LightGray;
                    TransactionManager.ResponseQueue.Clear();
                    JobService.Stop();
                    WatbusPolling.Terminate();
                    Thread.Sleep(50);
                    TransactionManager.ResponseQueue.Clear();
                    TransactionManager.Terminate();
                    Thread.Sleep(17000);
                    Directory.SetCurrentDirectory(startingDir);
                    Application.Restart();
                }
            }
            // This is reached on the failure and no-device paths, so the drive path is rebuilt
            // there as well.
            GenerateDrivePath();
        }
        /// <summary>
        /// Runs both drive-status scans on each tick and disables itself once startUpCount passes
        /// 15, so discovery happens only during a limited window.
        /// </summary>
        private void tmrRMAReset_Tick(object sender, EventArgs e)
        {
            GetDriveStatus();
            GetDriveStatus2();
            ++startUpCount;
            if (startUpCount > 15) tmrRMAReset.Enabled = false;
        }
        /// <summary>
        /// Scans the device tree for USB nodes whose text starts with one of the accepted prefixes,
        /// and whose device exposes class 102, and creates a button for each new one. RMAUSBDevice
        /// records the devices already handled, so later ticks skip them.
        /// </summary>
        private void GetDriveStatus()
        {
            DriveInfo[] drives;
            drives = DriveInfo.GetDrives();
            foreach (TreeNode deviceNode in treeViewOnLineEdit.Nodes)
            {
               
                // The node's Tag is cast to DeviceClass before DiscoveredClasses is read, so a
                // matching node is expected to carry a device in its Tag.
                if ((deviceNode.Text.StartsWith("RMAP") || deviceNode.Text.StartsWith("AT") || deviceNode.Text.StartsWith(CustomDeviceName) || deviceNode.Text.StartsWith("RMA2")) && deviceNode.Text.Contains("USB") && RMAUSBDevice.Find(dc => dc == (DeviceClass)deviceNode.Tag) == null && ((DeviceClass)deviceNode.Tag).DiscoveredClasses.Find(C => C.ClassId == 102) != null)
                {
                    DeviceClass dev = (DeviceClass)deviceNode.Tag;
                    int serial = 0;
                    try
                    {
                        // A serial number that does not parse is replaced by a fixed fallback, so
                        // every such device shares one entry in the serial list.
                        serial = int.Parse(dev.DeviceInfo.SerialNumber);
                    }
                    catch
                    {
                        serial = 8888;
                    }
                    // A device is recorded even when its serial is already known, so it is not
                    // matched again on later ticks.
                    RMAUSBDevice.Add((DeviceClass)deviceNode.Tag);
                    // A button is created and the valid-device list is updated only for a serial
                    // not seen before. Duplicate serials add nothing new to the form.
                    if (mountedDevSerialNumbers.IndexOf(serial) == -1)
                    {
                        populateRMAPButtons(dev, RMAPCount, true);
                        mountedDevSerialNumbers.Add(serial);
                        UpdateValidDevicesList();
                    }
                    // The counter goes up for every newly matched device, whether or not a button
                    // was created, and it never resets here. Each scan therefore places the
                    // no-device button at a position one past every device counted so far.
                    RMAPCount++;//create another button for this device
                }
            }
            populateRMAPButtons(null, RMAPCount, false);//create a button for no device
        }
    }
}
