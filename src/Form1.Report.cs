/*
 * Builds a parameter report from the rows of the online edit grid over two clicks of one button.
 * The first click looks up each row's tree node with TreeNodeFindNode, which also selects and
 * expands the matching class node. It arms the button only when every row with a non-blank CIP
 * class cell was found. The second click copies device fields from each found node's
 * ModbusGridInfo into the grid, joins every row's visible cells into comma lines after a header
 * line, and hands them to ExportHtml, which writes CsvReport.csv and CsvReport.html under
 * UserFiles. Both clicks share the one-row lookup cache that TreeNodeFindNode keeps in ReportInfo.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.IO;


namespace ModbusEditor
{
    public partial class Form1 : System.Windows.Forms.Form
    {
        /// <summary>
        /// The button text carries the state between clicks. Text containing "Generate" runs the
        /// check pass; any other text, such as "Click Again To Build Reports" set below, runs the
        /// build pass.
        /// </summary>
        private void btnGenReport_Click(object sender, System.EventArgs e)
        {
            lblExportResults.Text = "";
            lblExportResults.BackColor = Color.Yellow;
            List<string> RowStringList = new List<string>();
            List<string> HeaderList = new List<string>();
            TreeNode tn = null;
            string[] classInfoArray = null;

            if (btnGenReport.Text.Contains("Generate"))
            {
                btnGenReport.Enabled = false;
                // A count of 1 means the grid holds only its blank entry row, so there is nothing
                // to report and the button is re-enabled at once.
                if (dataGridOnLineEdit.Rows.Count == 1)
                {
                    lblExportResults.Text = "Drag Parameters onto Grid, or Load from File to Allow Report Generation.";
                    lblExportResults.BackColor = Color.Red;
                    btnGenReport.Enabled = true;
                }
                else
                {
                    // Only the CSV path is checked, though both files are rewritten; declining
                    // leaves both files untouched and the button usable. This path matches the
                    // name ExportHtml derives from "CsvReport.html".
                    if (File.Exists(Application.StartupPath + @"\UserFiles\CsvReport.csv"))
                    {
                        DialogResult result = MessageBox.Show("Report files exist. Overwrite?",
                            "Overwrite?", MessageBoxButtons.YesNo);
                        if (result != DialogResult.Yes)
                        {
                            btnGenReport.Enabled = true;
                            return;
                        }
                    }

                    // Refresh paints the status label now, because the lookups below run on the UI
                    // thread and would otherwise delay the repaint until the handler returns.
                    lblReportStatus.Visible = true;
                    lblReportStatus.Refresh();

                    bool result1 = true;
                    // Each row is looked up with BuildTree true, so each found row moves the tree
                    // selection to its class node. A row counts as missing only when no node is
                    // found and its CIP class cell holds non-blank text. Rows with a blank CIP
                    // class, such as the empty last row, never block the report.
                    foreach (DataGridViewRow reportRow in dataGridOnLineEdit.Rows)
                    {
                        tn = TreeNodeFindNode(reportRow, true);
                        if (tn == null && reportRow.Cells[CIP_CLASS_COL].Value != null && reportRow.Cells[CIP_CLASS_COL].Value.ToString().Trim() != "") //last row is null
                            result1 = false;
                    }
                    // The green button and new text arm the second pass. If any row is missing,
                    // the button returns to its start text and colour, and the next click runs
                    // this check again.
                    if (result1)
                    {
                        lblReportStatus.Visible = false;
                        btnGenReport.BackColor = Color.LimeGreen;
                        btnGenReport.Text = "Click Again To Build Reports";
                        btnGenReport.Enabled = true;

                    }
                    else
                    {
                        lblReportStatus.Visible = false;
                        btnGenReport.BackColor = SystemColors.Control;
                        btnGenReport.Text = "Generate Reports";
                        btnGenReport.Enabled = true;
                    }
                }
            }
            else
            {

                lblReportStatus.Visible = true;
                lblReportStatus.Refresh();
                btnGenReport.BackColor = Color.LimeGreen;
                btnGenReport.Enabled = false;

                //build HeaderList
                string hold = "";
                // Header collection stops at the first column whose header is null or empty,
                // whether or not that column is visible, so no later column reaches the report.
                // Each kept header gets a trailing comma: headers Zone and Class give
                // "Zone,Class,".
                foreach (DataGridViewColumn column in dataGridOnLineEdit.Columns)
                {

                    if (column.HeaderCell.Value == null || column.HeaderCell.Value.ToString() == "")
                        break;
                    if (column.HeaderCell.Visible)
                    {
                        HeaderList.Add(column.HeaderCell.Value.ToString());
                        hold += column.HeaderCell.Value.ToString() + ",";
                    }
                }
                // This header line is the first entry of RowStringList. ExportHtml writes it only
                // to the CSV and builds the HTML header from HeaderList instead. If no header was
                // kept, this line is empty and ExportHtml stops at it, writing no data rows.
                RowStringList.Add(hold);


                foreach (DataGridViewRow reportRow in dataGridOnLineEdit.Rows)
                {
                    // BuildTree is false here, so the lookup leaves the tree selection alone.
                    tn = TreeNodeFindNode(reportRow, false);
                    if (tn != null)
                    {
                        string temp = "";
                        classInfoArray = null;
                        // The class name is the text before the first colon, so ClassInfo
                        // "Flow:Rate" puts "Flow" in the class name cell. A null ClassInfo throws
                        // on Split and is caught, which leaves a one-element array holding null,
                        // so the cell is set to null.
                        try
                        {
                            classInfoArray = ((ModbusGridInfo)tn.Tag).ClassInfo.Split(':');
                        }
                        catch
                        {
                            classInfoArray = new string[] { ((ModbusGridInfo)tn.Tag).ClassInfo };
                        }
                        if ((classInfoArray != null) && (classInfoArray.Count() > 0))
                        {
                            dataGridOnLineEdit.Rows[reportRow.Index].Cells[CLASS_NAME_COL].Value = classInfoArray[0];
                        }
                        // These writes change the grid itself before the row is read below, so the
                        // report and the grid both show the node's device name, data type,
                        // register count and access.
                        dataGridOnLineEdit.Rows[reportRow.Index].Cells[DEVICE_NAME_COL].Value = ((ModbusGridInfo)tn.Tag).DeviceInfo;
                        dataGridOnLineEdit.Rows[reportRow.Index].Cells[DATA_TYPE_COL].Value = ((ModbusGridInfo)tn.Tag).DataType;
                        dataGridOnLineEdit.Rows[reportRow.Index].Cells[REGISTER_COUNT_COL].Value = ((ModbusGridInfo)tn.Tag).WordCount;
                        dataGridOnLineEdit.Rows[reportRow.Index].Cells[ACCESS_COL].Value = ((ModbusGridInfo)tn.Tag).Access;
                        // Each visible cell adds one field and a comma, so every line ends with a
                        // trailing comma and keeps one field per visible column even when cells
                        // are blank.
                        foreach (DataGridViewCell cell in reportRow.Cells)
                        {
                            if (cell.OwningColumn.Visible) //Only copy visable columns
                            {
                                // A value holding a comma or a quote is written in quotes, so it
                                // stays one column in the CSV and in the HTML table.
                                if (cell.Value == null || cell.Value.ToString() == "")
                                {
                                    temp += ",";
                                } else {
                                    temp += CsvText.Field(cell.Value) + ",";
                                }
                            }
                        }
                        RowStringList.Add(temp);
                    }
                    else
                    {
                        // Rows with no matching node, including the blank entry row, are written
                        // as they stand. A row whose visible cells are all blank becomes a line of
                        // commas only, and ExportHtml still writes it because it is not blank
                        // after trimming.
                        string temp = "";
                        foreach (DataGridViewCell cell in reportRow.Cells)
                        {
                            if (cell.OwningColumn.Visible) //Only copy visable columns
                            {
                                if (cell.Value == null || cell.Value.ToString() == "")
                                    temp += ",";
                                else
                                    temp += CsvText.Field(cell.Value) + ",";
                            }
                        }
                        RowStringList.Add(temp);
                    }
                }
                // ExportHtml sets lblExportResults on both success and failure; the button is
                // reset afterwards either way.
                ExportHtml(@"CsvReport.html", HeaderList, RowStringList);
                btnGenReport.Enabled = true;
                btnGenReport.BackColor = SystemColors.ButtonFace;
                btnGenReport.Text = "Generate Reports";
                lblReportStatus.Visible = false;
                lblReportStatus.Refresh();

            }
        }

        /// <summary>
        /// Finds the unit node for a grid row by walking the zone, class and member levels of the
        /// tree, and returns null when nothing matches. With BuildTree true it also selects and
        /// expands the class node that holds the match and passes that node to
        /// treeViewOnLineEdit_SimulateMouseDown.
        /// </summary>
        private TreeNode TreeNodeFindNode(DataGridViewRow reportRow, bool BuildTree)
        {
            // This is a one-entry cache. A row with the same zone, class, member and instance as
            // the last looked-up row gets the last node back without a search.
            if ((reportRow.Cells[CLASS_COL].Value != null) && (reportRow.Cells[MEMBER_COL].Value != null) && (ReportInfo.LastRow != null) &&
                (ReportInfo.LastRow.Cells[CLASS_COL].Value.ToString().Trim() == reportRow.Cells[CLASS_COL].Value.ToString().Trim()) &&
                (ReportInfo.LastRow.Cells[MEMBER_COL].Value.ToString().Trim() == reportRow.Cells[MEMBER_COL].Value.ToString().Trim()) &&
                Equals(ReportInfo.LastRow.Cells[ZONE_COL].Value, reportRow.Cells[ZONE_COL].Value) && Equals(ReportInfo.LastRow.Cells[INSTANCE_COL].Value, reportRow.Cells[INSTANCE_COL].Value))
            {
                // A cached row whose last search found nothing has LastNode null, so it falls
                // through and searches again.
                if (ReportInfo.LastNode != null)
                    return ReportInfo.LastNode;
            }

            if ((reportRow.Cells[CLASS_COL].Value != null) && (reportRow.Cells[MEMBER_COL].Value != null))
            {
                // LastRow holds the row object itself, not copies of its values, so the next cache
                // check reads whatever that row's cells hold at that time.
                ReportInfo.LastRow = reportRow;
            }

            // A row whose zone, class, member or instance is not a number from 0 to 255 matches no
            // node, and the next row searches again.
            if (new[] { ZONE_COL, CLASS_COL, MEMBER_COL, INSTANCE_COL }.Any(c => !byte.TryParse(Convert.ToString(reportRow.Cells[c].Value), out _)))
            {
                ReportInfo.LastNode = null;
                return null;
            }

            // BeginUpdate stops tree repaints during the scan. Every return path below calls
            // EndUpdate, so the tree does not stay frozen.
            treeViewOnLineEdit.BeginUpdate();

            foreach (TreeNode zoneNode in treeViewOnLineEdit.Nodes)
            {
                // The row matches a zone node whose device zone equals it. A row zone of 0 matches
                // every node of type RMAP.
                if ((((reportRow.Cells[ZONE_COL].Value != null) && (((DeviceClass)zoneNode.Tag).DeviceInfo.Zone == (byte.Parse(reportRow.Cells[ZONE_COL].Value.ToString())))) ||//Field Zone
                            (((reportRow.Cells[ZONE_COL].Value != null) && (byte.Parse(reportRow.Cells[ZONE_COL].Value.ToString()) == 0)) && (((DeviceClass)zoneNode.Tag).Type == "RMAP"))))  //Factory Zone
                #region - process zone equal to zone in row
                {
                    // process zone equal to zone in row
                    foreach (TreeNode classNode in zoneNode.Nodes)
                    {
                        foreach (TreeNode memberNode in classNode.Nodes)
                        {
                            // Classes 55 to 57 are grouped as 4 and classes 62 to 64 as 6 before
                            // comparing, so a node and a row whose classes fall in the same group
                            // match. For example, node class 55 and row class 57 both become 4.
                            byte class1 = ((ModbusGridInfo)memberNode.Tag).Class;
                            byte class2 = byte.Parse(reportRow.Cells[CLASS_COL].Value.ToString());
                            byte tag1 = (class1 == 55 || class1 == 56 || class1 == 57) ? (byte)4 : ((class1 == 62 || class1 == 63 || class1 == 64) ? (byte)6 : class1);
                            byte tag2 = (class2 == 55 || class2 == 56 || class2 == 57) ? (byte)4 : ((class2 == 62 || class2 == 63 || class2 == 64) ? (byte)6 : class2);

                            // The member scan of a class node ends at the first member whose
                            // grouped class differs from the row's. The rest of that class node is
                            // skipped and the next class node is tried.
                            if (tag1 != tag2) break;

                            if (tag1 == tag2 && 
                                (((ModbusGridInfo)memberNode.Tag).Member == byte.Parse(reportRow.Cells[MEMBER_COL].Value.ToString())))

                            {
                                //found base FT, now find units if applicable
                                TreeNode unitNode = memberNode.Nodes.Cast<TreeNode>().FirstOrDefault(n => ((ModbusGridInfo)n.Tag).Instance == byte.Parse(reportRow.Cells[INSTANCE_COL].Value.ToString()));
                                // The unit node is the first child of the member whose Instance
                                // equals the row's instance. If there is none, the search
                                // continues through the remaining members, class nodes and zones.
                                if (unitNode != null)
                                {
                                    treeViewOnLineEdit.EndUpdate();
                                    dataGridOnLineEdit.Refresh();

                                    // unitNode.Parent.Parent is the class node; the tree gets
                                    // focus before that node is selected, expanded and passed on.
                                    if (BuildTree == true)  //show the class node
                                    {
                                        treeViewOnLineEdit.Focus();
                                        treeViewOnLineEdit.Select();
                                        unitNode.Parent.Parent.EnsureVisible();
                                        treeViewOnLineEdit.SelectedNode = unitNode.Parent.Parent;
                                        unitNode.Parent.Parent.Expand();
                                        this.ActiveControl = treeViewOnLineEdit;
                                        treeViewOnLineEdit_SimulateMouseDown(unitNode.Parent.Parent);
                                    }
                                    ReportInfo.LastNode = unitNode;
                                    return unitNode;
                                }
                            }
                        }
                    }
                }
                #endregion
            }
            treeViewOnLineEdit.EndUpdate();
            dataGridOnLineEdit.Refresh();
            // LastNode is cleared while LastRow keeps this row, so an identical next row misses
            // the cache and searches again.
            ReportInfo.LastNode = null;
            return null;
        }
        /// <summary>
        /// Writes the row lines to a CSV file and the same rows as an HTML table, both in UserFiles
        /// under the application folder, and reports the result in lblExportResults. The CSV name
        /// is the HTML name with ".html" replaced by ".csv".
        /// </summary>
        public void ExportHtml(string FileName, List<string> HeaderList, List<string> RowList)
        {
            string hold;
            List<string> retList = new List<string>();
            // Only the file name part is kept, so any folder in FileName is dropped and both files
            // land in UserFiles.
            FileName = Path.GetFileName(FileName);

            retList.Add("<html>");
            retList.Add("<title>" + FileName + "</title>");
            retList.Add("<body>");
            retList.Add("<font face=\"Arial\" size=4>");

            retList.Add("<p>");
            retList.Add("<b>File Name:</b> " + FileName + "<br>");
            // DateTime.Now is written in the current culture's default format.
            retList.Add("<b>Date:</b> " + DateTime.Now + "<br>");
            retList.Add("<table border=\"1\" cellpadding=\"3\" style=\"font-size:small;\">");

            hold = "<tr bgcolor=\"#CCCCCC\">";
            foreach (string row in HeaderList)
            {
                hold += "<th>" + row + "</th>";
            }
            hold += "</tr>";


            //export .csv version do to problems with quotation marks
            StreamWriter sw;
            try
            {
                // If the CSV file cannot be opened, the method returns before the HTML file is
                // written, and any earlier HTML file stays as it was.
                sw = new StreamWriter(Application.StartupPath + @"\UserFiles\" + FileName.Replace(".html", ".csv"));
            }
            catch
            {
                lblExportResults.Text = "Report File Generation Failed.";
                lblExportResults.BackColor = Color.Red;
                return;
            }
            retList.Add(hold);
            bool first = true;
            foreach (string row in RowList)
            {
                // The first null or blank line ends the export, so no later line is written to
                // either file.
                if (row == null || row.Trim() == "")
                    break;

                sw.WriteLine(row);
                #region - Html output
                // Each line is written to the CSV before this check, so the header line is in the
                // CSV but is not repeated as a table row.
                if (first)   //skip first row because it's a header that has already been written out
                {
                    first = false;
                    continue;
                }
                hold = "<tr>";
                string[] tokens = null;
                try
                {
                    // If CsvText.Split throws on a line, that line becomes an empty table row
                    // instead of stopping the export.
                    tokens = CsvText.Split(row);
                }
                catch
                { tokens = null; }
                if (tokens != null)
                {
                    foreach (string token in tokens)
                    {
                        hold += "<td>" + token + "</td>";
                    }
                }
                hold += "</tr>";
                retList.Add(hold);
                #endregion
            }
            // The CSV is closed before the HTML file is written, so a failure while writing the
            // HTML still leaves a complete CSV.
            sw.Close();
            retList.Add("</table>");
            retList.Add("</font>");
            retList.Add("</body>");
            retList.Add("</html>");
            //End CSV version

            try
            {
                sw = new StreamWriter(Application.StartupPath + @"\UserFiles\" + FileName);
                foreach (string str in retList)
                {
                    sw.WriteLine(str);
                }
                sw.Close();
                // Success is reported only when the HTML file exists after writing, and the
                // message lists both file names.
                if (File.Exists(Application.StartupPath + @"\UserFiles\" + FileName))
                {
                    lblExportResults.Text = "Reports Generated in .\\UserFiles: " + FileName + ", " + FileName.Replace(".html", ".csv");
                    lblExportResults.BackColor = Color.Yellow;
                }
                else
                {
                    lblExportResults.Text = "Report File Generation Failed.";
                    lblExportResults.BackColor = Color.Red;
                }

            }
            catch
            {
                lblExportResults.Text = "Report File Generation Failed.";
                lblExportResults.BackColor = Color.Red;

            }
        }
        private void tmrBlinker_Tick(object sender, System.EventArgs e)
        {
        }


        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Components are released only on an explicit dispose, when disposing is true;
            // base.Dispose runs in both cases.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
