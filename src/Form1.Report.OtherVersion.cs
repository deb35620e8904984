/*
 * Builds a CSV and an HTML report of the online-edit grid's rows, matching each row against the
 * device tree. The report button works in two clicks. The first click checks that every non-blank
 * row matches a tree node through TreeNodeFindNode, and only then relabels the button so the next
 * click builds. The build pass looks each row up again, copies values from the node's
 * ModbusGridInfo into the row, and joins the visible cells into comma-separated lines. ExportHtml
 * writes those lines to a .csv file and an HTML table in the UserFiles folder and shows the
 * outcome in lblExportResults.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using System.Linq;

namespace ModbusEditor
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Runs the check or the build, depending on the button's current text; the check pass is
        /// what sets the text that leads to the build pass.
        /// </summary>
        private void btnGenReport_Click(object sender, EventArgs e)
        {
            lblExportResults.Text = "";
            lblExportResults.BackColor = Color.Yellow;
            List<string> RowList = new List<string>();
            List<string> HeaderList = new List<string>();
            TreeNode foundNode = null;
            string[] classInfoArray = null;
            DialogResult btn;
            bool correctReportN;
            TreeNode reportNode;
            string ColumnVal;
            string CellVal;

            // Any text containing "Generate" runs the check; the "Click Again To Build Reports"
            // text set below has no "Generate", so the next click builds.
            if (btnGenReport.Text.Contains("Generate"))
            {
                // A grid with a single row counts as holding no parameters, so at least two rows
                // are needed before checking starts.
                if (dataGridOnLineEdit.Rows.Count == 1)
                {
                    lblExportResults.Text = "Drag Parameters onto Grid, or Load from File to Allow Report Generation.";
                    lblExportResults.BackColor = Color.Red;
                }
                else
                {
                    // Only the CSV file's existence is asked about, though the HTML file is
                    // overwritten as well; answering No leaves the button unchanged.
                    if (File.Exists(Application.StartupPath + "\\UserFiles\\CsvReport.csv"))
                    {
                        btn = MessageBox.Show("Report files exist. Overwrite?", "Overwrite?", MessageBoxButtons.YesNo);
                        if (btn != DialogResult.Yes)
                            return;
                    }

                    //Check Report Tags here
                    correctReportN = true;
                    foreach (DataGridViewRow reportRow in dataGridOnLineEdit.Rows)
                    {
                        // Passing true also selects and expands the class node of each matched
                        // row, so the tree ends up showing the last matched row. A row whose first
                        // cell is blank never fails the check, even if nothing matches.
                        reportNode = TreeNodeFindNode(reportRow, true); 
                        if (reportNode == null && reportRow.Cells[0].Value != null && reportRow.Cells[0].Value.ToString().Trim() != "")
                            correctReportN = false;
                    }

                    // The button turns green and arms the build only when every checked row
                    // passed.
                    if (correctReportN)
                    {
                        btnGenReport.BackColor = Color.LimeGreen;
                        btnGenReport.Text = "Click Again To Build Reports";
                    }
                    else
                    {
                        btnGenReport.BackColor = SystemColors.Control;
                        btnGenReport.Text = "Generate Reports";
                    }
                }
            }
            else
            {
                //Do Work Here
                btnGenReport.BackColor = Color.LimeGreen;
                ColumnVal = "";
                // Hidden columns are skipped, and the loop stops at the first column with a blank
                // header, so later columns never reach the header even if visible. Headers "Zone"
                // and "Class" give "Zone,Class," with a trailing comma.
                foreach (DataGridViewColumn gridCol in dataGridOnLineEdit.Columns)
                {
                    if (gridCol.HeaderCell.Value == null || gridCol.HeaderCell.Value.ToString() == "")
                        break;
                    if (gridCol.HeaderCell.Visible)
                    {
                        HeaderList.Add(gridCol.HeaderCell.Value.ToString());
                        ColumnVal += gridCol.HeaderCell.Value.ToString() + ",";
                    }
                }
                // The header line must be the first entry, because ExportHtml writes it to the CSV
                // but leaves it out of the HTML body. If the first column's header is blank, this
                // line is "" and ExportHtml stops on it, so no rows are written at all.
                RowList.Add(ColumnVal);

                foreach (DataGridViewRow reportRow in dataGridOnLineEdit.Rows)
                {
                    // Passing false leaves the tree selection alone; rows with no matching node
                    // are left out of the report entirely.
                    foundNode = TreeNodeFindNode(reportRow, false);

                    if (foundNode != null)
                    {
                        CellVal = "";
                        classInfoArray = null;

                        //Split ClassInfo to get Class and Instance. 
                        try
                        {
                            // A ClassInfo of "4:2" splits into "4" and "2", and column 16 receives
                            // "4".
                            classInfoArray = ((ModbusGridInfo)foundNode.Tag).ClassInfo.Split(':');
                        }
                        catch
                        {
                            // If Split throws, the fallback wraps the ClassInfo value itself, so
                            // column 16 receives that whole value.
                            classInfoArray = new string[] { ((ModbusGridInfo)foundNode.Tag).ClassInfo };
                        }
                        if (classInfoArray != null && classInfoArray.Count() > 0)
                        {
                            dataGridOnLineEdit.Rows[reportRow.Index].Cells[16].Value = classInfoArray[0];
                        }

                        // These cells are filled before the row is read below, so the CSV line
                        // carries the tree's values rather than whatever the grid held.
                        dataGridOnLineEdit.Rows[reportRow.Index].Cells[DEVICE_NAME_COL].Value = ((ModbusGridInfo)foundNode.Tag).DeviceInfo;
                        dataGridOnLineEdit.Rows[reportRow.Index].Cells[DATA_TYPE_COL].Value = ((ModbusGridInfo)foundNode.Tag).DataType;
                        dataGridOnLineEdit.Rows[reportRow.Index].Cells[REGISTER_COUNT_COL].Value = ((ModbusGridInfo)foundNode.Tag).WordCount;
                        dataGridOnLineEdit.Rows[reportRow.Index].Cells[ACCESS_COL].Value = ((ModbusGridInfo)foundNode.Tag).Access;

                        // The row is read after the tree values are written into it, so device
                        // name, data type, register count and access appear in the report. Every
                        // visible cell adds a trailing comma, including empty ones, and a value
                        // holding a comma or a quote is written in quotes.
                        foreach (DataGridViewCell reportCell in reportRow.Cells)
                        {
                            if (reportCell.OwningColumn.Visible)
                            {
                                if (reportCell.Value == null || reportCell.Value.ToString() == "")
                                    CellVal += ",";
                                else
                                    CellVal += CsvText.Field(reportCell.Value) + ",";
                            }
                        }
                        RowList.Add(CellVal);
                    }
                }

                // The file names are fixed, so each build replaces the previous CsvReport.csv and
                // CsvReport.html.
                ExportHtml("CsvReport.html", HeaderList, RowList);
                btnGenReport.BackColor = SystemColors.ButtonFace;
                btnGenReport.Text = "Generate Reports";
            }
        }

        /// <summary>
        /// Returns the instance node matching the row's zone, class, member and instance, or null.
        /// With BuildTree true it also selects, expands and simulates a mouse-down on the matched
        /// class node. The first match in tree order wins.
        /// </summary>
        private TreeNode TreeNodeFindNode(DataGridViewRow reportRow, bool BuildTree)
        {
            // A row whose zone, class, member or instance is not a number from 0 to 255 matches no
            // node.
            if (new[] { ZONE_COL, CLASS_COL, MEMBER_COL, INSTANCE_COL }.Any(c => !byte.TryParse(Convert.ToString(reportRow.Cells[c].Value), out _)))
                return null;
            // The parse check returns before BeginUpdate, and every path after it calls EndUpdate
            // before returning, so updates are never left suspended.
            treeViewOnLineEdit.BeginUpdate(); 
            byte classType, gridClassType;
            foreach (TreeNode zoneNode in treeViewOnLineEdit.Nodes)
            {
                // A zone matches its own number. Zone 0 in the grid also matches any zone node
                // whose Type is "RMAP".
                if ( ((reportRow.Cells[ZONE_COL].Value != null && ((DeviceClass)zoneNode.Tag).DeviceInfo.Zone == byte.Parse(reportRow.Cells[ZONE_COL].Value.ToString())) ||
                     (reportRow.Cells[ZONE_COL].Value != null && byte.Parse(reportRow.Cells[ZONE_COL].Value.ToString()) == 0) && ((DeviceClass)zoneNode.Tag).Type == "RMAP") )
                {
                    // The tree is nested zone, class, member, instance; zone Tags are cast to
                    // DeviceClass and deeper Tags to ModbusGridInfo, so any other Tag type throws.
                    foreach (TreeNode classNode in zoneNode.Nodes) //Device
                    {
                        foreach (TreeNode memberNode in classNode.Nodes) //Member
                        {
                            classType = ((ModbusGridInfo)memberNode.Tag).Class;
                            gridClassType = byte.Parse(reportRow.Cells[CLASS_COL].Value.ToString());
                            // Classes 55 to 57 count as 4 and 62 to 64 as 6 on both sides. A grid
                            // class of 56 therefore matches a node of class 4, and 63 matches 64.
                            classType = classType == 55 || classType == 56 || classType == 57 ? (byte)4 : classType == 62 || classType == 63 || classType == 64 ? (byte)6 : classType;
                            gridClassType = gridClassType == 55 || gridClassType == 56 || gridClassType == 57 ? (byte)4 : gridClassType == 62 || gridClassType == 63 || gridClassType == 64 ? (byte)6 : gridClassType;
                            // Scanning of this class node's members stops at the first member
                            // whose class differs from the grid's, and the search moves on to the
                            // next class node.
                            if (classType != gridClassType)
                                break;
                            if (classType == gridClassType &&
                                ((ModbusGridInfo)memberNode.Tag).Member == byte.Parse(reportRow.Cells[MEMBER_COL].Value.ToString()))
                            {
                                foreach (TreeNode instanceNode in memberNode.Nodes) //Instance
                                {
                                    if (((ModbusGridInfo)instanceNode.Tag).Instance == byte.Parse(reportRow.Cells[INSTANCE_COL].Value.ToString()))
                                    {
                                        treeViewOnLineEdit.EndUpdate();
                                        dataGridOnLineEdit.Refresh();
                                        if (BuildTree)
                                        {
                                            treeViewOnLineEdit.Focus();
                                            treeViewOnLineEdit.Select();
                                            // Parent.Parent is the class node under the zone; that
                                            // node, not the instance, is what gets shown,
                                            // selected, expanded and passed on.
                                            instanceNode.Parent.Parent.EnsureVisible();
                                            treeViewOnLineEdit.SelectedNode = instanceNode.Parent.Parent;
                                            instanceNode.Parent.Parent.Expand();
                                            this.ActiveControl = treeViewOnLineEdit;
                                            treeViewOnLineEdit_SimulateMouseDown(instanceNode.Parent.Parent);
                                        }
                                        return instanceNode;
                                    }
                                }
                            }
                        }
                    }                    
                }
            }
            treeViewOnLineEdit.EndUpdate();
            dataGridOnLineEdit.Refresh();
            return null;
        }

        /// <summary>
        /// Writes RowList as CSV and as an HTML table, both in UserFiles. The directory in FileName
        /// is dropped, and the CSV name replaces ".html" with ".csv". For a name without ".html"
        /// both paths are the same, so the HTML written last replaces the CSV.
        /// </summary>
        public void ExportHtml(string FileName, List<string> HeaderList, List<string> RowList)
        {
            string myString, reportName;
            List<string> reportList = new List<string>();

            reportName = Path.GetFileName(FileName);
            reportList.Add("<html>");
            reportList.Add("<title>" + reportName + "</title>");
            reportList.Add("<body>");
            reportList.Add("<font face=\"Arial\" size=4>");

            reportList.Add("<p>");
            reportList.Add("<b>File Name:</b> " + reportName + "<br>");
            // DateTime.Now is written in the current culture's default format.
            reportList.Add("<b>Date:</b> " + DateTime.Now + "<br>");
            reportList.Add("<table border=\"1\" cellpadding=\"3\" style=\"font-size:small;\">" );
            myString = "<tr bgcolor=\"#CCCCCC\">";
            foreach (string rowHeader in HeaderList)
            {
                myString += "<th>" + rowHeader + "</th>";
            }
            myString += "</tr>";

            StreamWriter w;
            try
            {
                // If the CSV cannot be opened, the label turns red and no HTML is written either.
                w = new StreamWriter(Application.StartupPath + "\\UserFiles\\" + reportName.Replace(".html", ".csv"));
            }
            catch
            {
                lblExportResults.Text = "Report File Generation Failed.";
                lblExportResults.BackColor = Color.Red;
                return;
            }

            reportList.Add(myString);
            bool skipFirstLine = true;
            string[] headerRowArray;
            foreach (string rowValue in RowList)
            {
                // Rows after the first blank line are dropped from both files.
                if (rowValue == null || rowValue.Trim() == "")
                    break;
                //Write CSV file
                w.WriteLine(rowValue);
                // The first line is the header, already written as <th> cells above, so it only
                // goes to the CSV.
                if (skipFirstLine)
                {
                    skipFirstLine = false;
                    continue;
                }
                //Write HTML File
                myString = "<tr>";
                headerRowArray = null;
                try
                {
                    // Fields go into <td> cells as split, with no HTML encoding. If splitting
                    // throws, the row becomes an empty <tr>, so the table keeps one row per CSV
                    // line.
                    headerRowArray = CsvText.Split(rowValue);
                }
                catch
                {
                    headerRowArray = null;
                }
                if (headerRowArray != null)
                {
                    foreach (string colHeader in headerRowArray)
                    {
                        myString += "<td>" + colHeader + "</td>";
                    }
                }
                myString += "</tr>";
                reportList.Add(myString);
            }
            // The CSV is closed before the HTML is written, so a later HTML failure leaves the
            // finished CSV in place.
            w.Close();
            reportList.Add("</table>");
            reportList.Add("</font>");
            reportList.Add("</body>");
            reportList.Add("</html>");

            StreamWriter sw;
            bool fileExists;

            try
            {
                sw = new StreamWriter(Application.StartupPath + "\\UserFiles\\" + reportName);
                foreach (string outStrings in reportList)
                {
                    sw.WriteLine(outStrings); 
                }
                sw.Close();

                // Success is reported only if the HTML file is found after writing; the label
                // names both files.
                fileExists = File.Exists(Application.StartupPath + "\\UserFiles\\" + reportName);
                if (fileExists)
                {
                    lblExportResults.Text = "Reports Generated in .\\UserFiles: " + reportName + ", " + reportName.Replace(".html", ".csv");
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

        /// <summary>
        /// Disposes the designer's component container when called with disposing true, then lets
        /// the base form release its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
