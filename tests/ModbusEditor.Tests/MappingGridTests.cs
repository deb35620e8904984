/*
 * Tests the On-line Edit tab of the shared main window by calling its handlers by name and setting
 * its controls, not through real input. Node walks the device tree by text prefixes, and Press
 * makes a class node load its members, then waits out the loading label. Space, RightClick and
 * Drop add grid rows. Reply arms a timer that answers the next modal dialog from inside its loop,
 * so it must be called before the click that opens the dialog. Dispose restores the location,
 * format, report button and an empty grid, and waits out loading. Each test can then assume a
 * fresh tab.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace ModbusEditor.Tests
{
    /// <summary>The mapping grid of the On-line Edit tab: formats, adding, arranging, save, load, report.</summary>
    [Collection("MainWindow")]
    public class MappingGridTests : IDisposable
    {
        /// <summary>
        /// Text shown by the wait label during loading; helpers and Dispose pump until it changes.
        /// </summary>
        const string Loading = "Please wait while loading...";
        /// <summary>
        /// Columns written after each format's own leading columns, by every format except Sys
        /// Config and Setup. Expected headers are built from it.
        /// </summary>
        const string Common = "Bus,Segment,Zone,Class,Instance,Member,RefreshCount,Description";
        readonly MainWindow w;
        readonly TreeView tree;
        readonly DataGridView grid;
        readonly ComboBox format;
        /// <summary>
        /// Kept as a field so Dispose can dispose a timer that never found its dialog.
        /// </summary>
        Timer replier;
        /// <summary>
        /// File name the dialog proposed before Reply typed over it, so tests can check the default
        /// name.
        /// </summary>
        string dialogFileName;

        public MappingGridTests(MainWindow window)
        {
            w = window;
            tree = w.Get<TreeView>("treeViewOnLineEdit");
            grid = w.Get<DataGridView>("dataGridOnLineEdit");
            format = w.Get<ComboBox>("cbCsvFormatSelect");
        }

        public void Dispose()
        {
            // A test may leave the button in its second-click state, which would change how the
            // next test's Generate proceeds.
            w.Get<Button>("btnGenReport").Text = "Generate Reports";
            if (replier != null) replier.Dispose();
            // Back to the first location and format; the grid is then cleared.
            w.Get<ComboBox>("cbLocationSelector").SelectedIndex = 0;
            format.SelectedIndex = 0;
            Click("btnClearGrid");
            // Mono, unlike .NET, keeps a column selected when the grid leaves column selection
            // without clearing it first (the load's catch does so); clear it as .NET would.
            grid.SelectionMode = DataGridViewSelectionMode.FullColumnSelect;
            grid.ClearSelection();
            grid.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
            Label wait = w.Get<Label>("lblPleaseWait");
            // A test may have started a load that is still running. The label is then blanked,
            // since tests also put messages there.
            MainWindow.Pump(() => wait.Text != Loading, 20);
            wait.Text = "";
        }

        // ---- the window's own ways in ----

        void Click(string button) { w.Call(button + "_Click", w.Get<Button>(button), EventArgs.Empty); }

        /// <summary>
        /// Menu handlers are called with no sender.
        /// </summary>
        void Menu(string handler) { w.Call(handler, null, EventArgs.Empty); }

        string Text(string label) { return w.Get<Control>(label).Text; }

        /// <summary>
        /// Each path element picks the first child whose text starts with it, so "Analog Input:4"
        /// selects that class under the device found before. First throws when nothing matches.
        /// </summary>
        TreeNode Node(params string[] path)
        {
            TreeNode node = null;
            TreeNodeCollection nodes = tree.Nodes;
            foreach (string start in path)
            {
                node = nodes.Cast<TreeNode>().First(n => n.Text.StartsWith(start));
                nodes = node.Nodes;
            }
            return node;
        }

        /// <summary>A mouse button pressed on a node (a class node reads its names and values).</summary>
        void Press(TreeNode node, MouseButtons button)
        {
            w.MouseDown(node, button);
            // A press on a class node starts loading its names and values; the wait lasts until
            // the loading text is gone, for up to 20.
            MainWindow.Pump(() => Text("lblPleaseWait") != Loading, 20);
        }

        void RightClick(TreeNode node)
        {
            Press(node, MouseButtons.Right);
            // A right click reaches the tree as a mouse down followed by a node click; both are
            // replayed in that order.
            w.Call("treeViewOnLineEdit_NodeMouseClick", tree, new TreeNodeMouseClickEventArgs(node, MouseButtons.Right, 1, 0, 0));
        }

        void Space(TreeNode node)
        {
            tree.SelectedNode = node;
            // Space on the tree adds the selected node, so the node is selected first.
            w.Call("treeViewOnLineEdit_KeyPress", tree, new KeyPressEventArgs(' '));
        }

        void Drop(object data, Point client)
        {
            // DragEventArgs carries screen coordinates, so the point inside the grid is converted.
            // DragOver runs before DragDrop, as in a real drag.
            Point p = grid.PointToScreen(client);
            DragEventArgs e = new DragEventArgs(new DataObject(data), 0, p.X, p.Y, DragDropEffects.Copy | DragDropEffects.Move, DragDropEffects.None);
            w.Call("dataGridOnlineEdit_DragOver", grid, e);
            w.Call("dataGridOnlineEdit_DragDrop", grid, e);
        }

        /// <summary>
        /// Makes the serial devices the active location. Without it, adding is refused (see the
        /// refusal test).
        /// </summary>
        void UseSerialDevices() { w.Get<ComboBox>("cbLocationSelector").SelectedItem = "Serial"; }

        /// <summary>Answers the next modal question or file dialog with a button (typing a file name first).</summary>
        void Reply(string button, string fileName = null)
        {
            // Polls every 200 ms and stops at the first dialog it finds.
            replier = new Timer { Interval = 200 };
            replier.Tick += (s, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm" || f.GetType().Name == "DialogForm");
                if (dialog == null) return;
                replier.Stop();
                // Only a plain ComboBox in drop-down style is taken as the dialog's file name box;
                // message boxes have none and get only the button click.
                ComboBox name = dialog.Controls.OfType<ComboBox>().FirstOrDefault(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown);
                if (name != null)
                {
                    dialogFileName = name.Text;
                    name.Text = fileName;
                }
                // First throws inside the tick when no button has that text.
                dialog.Controls.OfType<Button>().First(b => b.Text == button).PerformClick();
            };
            replier.Start();
        }

        string[] Cells(int row, params string[] columns)
        {
            // Convert.ToString turns an empty (null) cell into an empty string.
            return columns.Select(c => Convert.ToString(grid.Rows[row].Cells[c].Value)).ToArray();
        }

        string VisibleColumns()
        {
            return string.Join(",", grid.Columns.Cast<DataGridViewColumn>().Where(c => c.Visible).Select(c => c.Name));
        }

        /// <summary>
        /// Leaves out the grid's last row, the blank row for new entries.
        /// </summary>
        int Rows { get { return grid.RowCount - 1; } }

        // ---- CSV formats ----

        [Fact]
        public void EachFormatSetsItsFileNameAndVisibleColumns()
        {
            // All formats but Setup use an absolute path under UserFiles; Setup keeps a relative
            // one.
            string dir = Application.StartupPath + "\\UserFiles\\";
            string named = Common + ",ClassName,DeviceName,DataType";
            var formats = new[]
            {
                new[] { "Modbus TCP", dir + "ModbusTCP.csv", "Register," + named + ",RegisterCount,Access" },
                new[] { "Modbus RTU 6", dir + "ModbusRtu6.csv", "Register," + named + ",RegisterCount,Access" },
                new[] { "Modbus RTU 7", dir + "ModbusRtu7.csv", "Register," + named + ",RegisterCount,Access" },
                new[] { "DeviceNet", dir + "DeviceNet.csv", "CipClass,CipInstance,CipAttribute,CipImplicit," + named + ",RegisterCount,Access" },
                new[] { "Ethernet IP", dir + "EthernetIp.csv", "CipClass,CipInstance,CipAttribute,CipImplicit," + named + ",RegisterCount,Access" },
                new[] { "Data Log", dir + "DataLog.csv", "Header,Format," + named + ",Access" },
                new[] { "Https", dir + "Https.csv", "Token," + named + ",RegisterCount,Access" },
                new[] { "Sys Config", dir + "SysCfg.csv", "Bus,Segment,Zone,Class,Instance,Member,Representation,Value" },
                new[] { "Setup", "UserFiles\\Setup.csv", "Key,KeyValue" },
            };
            // Order matters: the combo box must list the formats exactly as this table does.
            Assert.Equal(formats.Select(f => f[0]), format.Items.Cast<string>());
            // Going backwards makes every selection a change and ends on index 0, the default.
            for (int i = formats.Length - 1; i >= 0; i--)
            {
                format.SelectedIndex = i;
                Assert.Equal(formats[i][1], Text("tbCSVFileName"));
                Assert.Equal(formats[i][2], VisibleColumns());
                // Sorting is allowed only for the first five formats, the Modbus and CIP ones.
                Assert.Equal(i < 5, w.Get<Button>("BtnSortOnLineEdit").Enabled);
            }
        }

        // ---- adding rows from the tree ----

        [Fact]
        public void DragSpaceAndRightClickAddAClassAMemberAndAnInstance()
        {
            UseSerialDevices();
            TreeNode input = Node("RMC", "Analog Input:4");
            Press(input, MouseButtons.Right);
            // Dropping a whole class adds every member and instance: members 1, 5 and 11, each
            // with instances 1 and 2, six rows.
            Drop(input, new Point(20, 40));
            TreeNode remote = Node("RMH", "Analog Input:4");
            Press(remote, MouseButtons.Right);
            // Space on the RMH class's first child adds member 1 for all four of its instances.
            Space(remote.Nodes[0]);
            TreeNode loop = Node("RMC", "Control Loop:8");
            Press(loop, MouseButtons.Right);
            // Right-clicking one instance node adds just that row, Control Loop member 1 instance
            // 2.
            RightClick(loop.Nodes[0].Nodes[1]);

            // Registers continue across all additions in steps of 2, so row n gets 2n and the 11
            // rows end at 20.
            Assert.Equal(new[]
            {
                "1 4 1 1 0 FLOAT R", "1 4 1 2 2 FLOAT R", "1 4 5 1 4 ENUM16 RW", "1 4 5 2 6 ENUM16 RW",
                "1 4 11 1 8 FLOAT RW", "1 4 11 2 10 FLOAT RW",
                "2 4 1 1 12 FLOAT R", "2 4 1 2 14 FLOAT R", "2 4 1 3 16 FLOAT R", "2 4 1 4 18 FLOAT R",
                "1 8 1 2 20 FLOAT RW",
            }, Enumerable.Range(0, Rows).Select(r => string.Join(" ", Cells(r, "Zone", "Class", "Member", "Instance", "Register", "DataType", "Access"))));
            // Row 1 is member 1 instance 2. Its description is the member name followed by the
            // instance.
            Assert.Equal(new[] { "Process Value 2", "Analog Input", "RMCAAAAAAAAAAAA" }, Cells(1, "Description", "ClassName", "DeviceName"));
            Assert.Equal("Row Count: 11", Text("lblRowCount"));
            // The format is locked while the grid has rows; it unlocks once the grid is empty
            // again.
            Assert.False(format.Enabled);
        }

        [Fact]
        public void AddingIsRefusedForSetupAnInactiveLocationStringsInModbusAndWhileLoading()
        {
            TreeNode input = Node("RMC", "Analog Input:4");
            // No location is active yet, so the instance node is refused with this message.
            Space(input.Nodes[0].Nodes[0]);
            Assert.Equal("Please select a parameter from an active Location. Select via the Location menu.", Text("lblExportResults"));

            UseSerialDevices();
            // While the label shows the loading text, Space adds nothing; the zero row count at
            // the end proves it.
            w.Get<Label>("lblPleaseWait").Text = Loading;
            Space(input);
            w.Get<Label>("lblPleaseWait").Text = "";

            // Setup is not a format that takes parameters.
            format.SelectedItem = "Setup";
            Space(input);
            Assert.Equal("Please select a Data Log or Modbus file format to allow adding parameters.", Text("lblExportResults"));
            format.SelectedIndex = 0;

            TreeNode device = Node("RMC", "Device:1");
            Press(device, MouseButtons.Right);
            // Member 9 of the Device class is the model number, a string. Modbus refuses it both
            // as a member node and as one of its instances.
            TreeNode name = device.Nodes.Cast<TreeNode>().First(n => ((ModbusGridInfo)n.Tag).Member == 9);
            Space(name);
            Assert.Equal("Strings not allowed with Modbus.", Text("lblPleaseWait"));
            Space(name.Nodes[0]);

            // A device node adds nothing. No row at all means every attempt above was refused.
            RightClick(Node("RMC"));
            Assert.Equal(0, Rows);
            Assert.True(format.Enabled);
        }

        [Fact]
        public void ARightClickAddsTheClickedNodeWhateverIsSelected()
        {
            // A right click does not select its node; the tree may hold another selection, or none.
            UseSerialDevices();
            TreeNode input = Node("RMC", "Analog Input:4");
            Press(input, MouseButtons.Right);
            TreeNode loop = Node("RMC", "Control Loop:8");
            Press(loop, MouseButtons.Right);
            tree.SelectedNode = null;
            // With nothing selected, the clicked node is still what gets added.
            w.Call("treeViewOnLineEdit_NodeMouseClick", tree, new TreeNodeMouseClickEventArgs(input.Nodes[0].Nodes[1], MouseButtons.Right, 1, 0, 0));
            tree.SelectedNode = input;
            // With another class selected, the clicked node, not the selection, is added.
            w.Call("treeViewOnLineEdit_NodeMouseClick", tree, new TreeNodeMouseClickEventArgs(loop.Nodes[0].Nodes[1], MouseButtons.Right, 1, 0, 0));
            Assert.Equal(new[] { "1 4 1 2", "1 8 1 2" }, Enumerable.Range(0, Rows).Select(r => string.Join(" ", Cells(r, "Zone", "Class", "Member", "Instance"))));
        }

        // ---- arranging rows and registers ----

        string Registers() { return string.Join(",", Enumerable.Range(0, Rows).Select(r => grid.Rows[r].Cells["Register"].Value)); }

        void Select(params int[] rows)
        {
            // Clearing first leaves exactly the given rows selected.
            grid.ClearSelection();
            foreach (int r in rows) grid.Rows[r].Selected = true;
        }

        [Fact]
        public void RowsMoveDragSortSeparateSelectDeleteAndClear()
        {
            UseSerialDevices();
            TreeNode input = Node("RMC", "Analog Input:4");
            Press(input, MouseButtons.Right);
            Space(input);
            // The class adds six rows with registers 0 to 10. Row 2 (register 4) moves up to index
            // 1; registers travel with their rows and are not renumbered.
            Select(2);
            Click("btnMoveRowUp");
            Assert.Equal("0,4,2,6,8,10", Registers());
            // The moved row stays current, so two moves down take register 4 from index 1 to index
            // 3: 0,2,6,4,8,10.
            Click("btnMoveRowDown");
            Click("btnMoveRowDown");
            Assert.Equal("0,2,6,4,8,10", Registers());

            Rectangle from = grid.GetRowDisplayRectangle(0, false), to = grid.GetRowDisplayRectangle(4, false);
            // A mouse down marks row 0 as the dragged row; dropping it on row 4 removes 0 and
            // reinserts it there: 2,6,4,8,0,10.
            w.Call("dataGridOnLineEdit_MouseDown", grid, new MouseEventArgs(MouseButtons.Left, 1, from.X + 40, from.Y + 5, 0));
            Drop(grid.Rows[0], new Point(to.X + 40, to.Y + 5));
            Assert.Equal("2,6,4,8,0,10", Registers());
            // Sorting orders the rows by register.
            Click("BtnSortOnLineEdit");
            Assert.Equal("0,2,4,6,8,10", Registers());

            Select(1);
            Menu("addSeparatorAboveCurrentRow_Click");
            // With row 1 selected, the separator goes above it, which is row 0's divider.
            Assert.Equal(3, grid.Rows[0].DividerHeight);
            Menu("toolStripMenuItem3_Click");
            Assert.Equal(0, grid.Rows[0].DividerHeight);

            Menu("toolStripOnlineEditSelectAllRows_Click");
            Assert.True(grid.Rows.Cast<DataGridViewRow>().All(r => r.Selected));
            // Deleting rows 1 and 3 of 0,2,4,6,8,10 leaves 0,4,8,10.
            Select(1, 3);
            Menu("toolStripOnlineDeleteSelected_Click");
            Assert.Equal("0,4,8,10", Registers());
            Assert.Equal("Row Count: 4", Text("lblRowCount"));

            Click("btnClearGrid");
            Assert.Equal(0, Rows);
            Assert.Equal("Row Count: 0", Text("lblRowCount"));
            Assert.True(format.Enabled);
        }

        [Fact]
        public void RegistersRunOnFromTheLastRowAndRenumberStepsByTwoFromTheFirstSelectedRow()
        {
            UseSerialDevices();
            TreeNode input = Node("RMC", "Analog Input:4");
            Press(input, MouseButtons.Right);
            // One row is added and its register is changed by hand to 100.
            Space(input.Nodes[0].Nodes[0]);
            grid.Rows[0].Cells["Register"].Value = 100;
            Space(input.Nodes[1]);
            Space(input.Nodes[2].Nodes[0]);
            // New rows continue from the last row plus 2: member 5 adds two instances (102, 104),
            // then one more row gets 106.
            Assert.Equal("100,102,104,106", Registers());

            // Renumbering starts from the first selected row's own value, 7, and counts up by 2
            // through the selection (7, 9, 11). Row 0 keeps 100.
            grid.Rows[1].Cells["Register"].Value = 7;
            Select(1, 2, 3);
            Menu("renumberSelectedRowsToolStripMenuItem_Click");
            Assert.Equal("100,7,9,11", Registers());
        }

        // ---- save and load ----

        [Fact]
        public void SaveWritesTheGridAsCsvOfTheChosenFormat()
        {
            UseSerialDevices();
            TreeNode input = Node("RMC", "Analog Input:4");
            Press(input, MouseButtons.Right);
            Space(input.Nodes[1]);
            Select(0);
            Click("btnMoveRowDown");
            string file = Path.Combine(TestFolder.Create(), "saved.csv");
            // The file dialog is modal, so the reply is armed before the click that opens it.
            Reply("Save", file);
            Click("btnExportToFile");
            // The proposed name is the format's file name, ModbusTCP.csv for the default format.
            Assert.Equal("ModbusTCP.csv", dialogFileName);
            // The move put instance 2 first, yet the file lists the rows in register order. Only
            // Register and the common columns are written, not the name, type, count or access
            // columns shown in the grid.
            Assert.Equal(new[] { "Register," + Common, "0,2,1,1,4,1,5,0,Sensor Type 1", "2,2,1,1,4,2,5,0,Sensor Type 2" }, File.ReadAllLines(file));
            Assert.Equal("2 lines of data written to file.", Text("lblExportResults"));
            Assert.True(format.Enabled);
        }

        [Fact]
        public void SaveWritesTheColumnsOfEachFormat()
        {
            UseSerialDevices();
            TreeNode input = Node("RMC", "Analog Input:4");
            Press(input, MouseButtons.Right);
            // Each entry gives a format, its expected header and the expected line for member 5
            // instance 2. Representation 15 is the stub's ENUM16.
            string[][] formats =
            {
                new[] { "DeviceNet", "CipClass,CipInstance,CipAttribute,CipImplicit," + Common, "100,2,5,,2,1,1,4,2,5,0,Sensor Type 2" },
                new[] { "Data Log", "Header,Format," + Common, "Sensor Type 2,,2,1,1,4,2,5,0,Sensor Type 2" },
                new[] { "Https", "Token," + Common, "Z1Ana4SensorType5I2,2,1,1,4,2,5,0,Sensor Type 2" },
                new[] { "Sys Config", "Bus,Segment,Zone,Class,Instance,Member,Representation,Value", "2,1,1,4,2,5,15,95" },
                new[] { "Setup", "Key,KeyValue", "Units,C" },
            };
            foreach (string[] f in formats)
            {
                format.SelectedItem = f[0];
                if (f[0] == "Setup")
                    grid.Rows.Add(Enumerable.Range(0, 26).Select(c => c == 20 ? "Units" : c == 21 ? "C" : null).ToArray());
                else
                    Space(input.Nodes[1].Nodes[1]);
                string file = Path.Combine(TestFolder.Create(), "saved.csv");
                Reply("Save", file);
                Click("btnExportToFile");
                Assert.Equal(new[] { f[1], f[2] }, File.ReadAllLines(file));
            }
        }

        [Fact]
        public void LoadReadsASavedCsvIntoTheGrid()
        {
            string file = Path.Combine(TestFolder.Create(), "ModbusTCP.csv");
            File.WriteAllLines(file, new[] { "Register," + Common, "40,2,1,1,4,1,5,0,Sensor Type 1", "42,2,1,2,4,2,5,0,Sensor Type 2", "44,2,1,3,4,3,5,0,Sensor Type 3" });
            // The open dialog also proposes ModbusTCP.csv, as the save dialog does.
            Reply("Open", file);
            Click("btnLoadFromFile");
            Assert.Equal("ModbusTCP.csv", dialogFileName);
            // The success message starts with a space.
            Assert.Equal(" Data loaded from file.", Text("lblExportResults"));
            Assert.Equal(3, Rows);
            // Row 1 holds the file's second data line, each value in its own column.
            Assert.Equal(new[] { "42", "2", "1", "2", "4", "2", "5", "0", "Sensor Type 2" }, Cells(1, ("Register," + Common).Split(',')));

            // the move buttons act on the row the user clicked, not on a selection the load left
            grid.CurrentCell = grid.Rows[2].Cells["Description"];
            // Moving the current row, index 2, up one gives 40,44,42.
            Click("btnMoveRowUp");
            Assert.Equal("40,44,42", Registers());
        }

        [Fact]
        public void AValueWithACommaOrAQuoteIsSavedInQuotesAndLoadsBack()
        {
            UseSerialDevices();
            TreeNode input = Node("RMC", "Analog Input:4");
            Press(input, MouseButtons.Right);
            Space(input.Nodes[1].Nodes[0]);
            // The description holds both a comma and double quotes.
            grid.Rows[0].Cells["Description"].Value = "Sensor, \"A\"";
            string file = Path.Combine(TestFolder.Create(), "saved.csv");
            Reply("Save", file);
            Click("btnExportToFile");
            // Saved CSV-style, quoted with inner quotes doubled; loading restores the same text.
            Assert.Equal("0,2,1,1,4,1,5,0,\"Sensor, \"\"A\"\"\"", File.ReadAllLines(file)[1]);
            Reply("Open", file);
            Click("btnLoadFromFile");
            Assert.Equal(new[] { "0", "Sensor, \"A\"" }, Cells(0, "Register", "Description"));
        }

        [Fact]
        public void LoadLeavesOutLinesItCannotReadAndSaysHowMany()
        {
            string file = Path.Combine(TestFolder.Create(), "ModbusTCP.csv");
            // Both "x" (not a number) and "44,2,1" (too few fields) are left out and counted. The
            // trailing empty line is neither loaded nor counted, so the message says 2.
            File.WriteAllLines(file, new[] { "Register," + Common, "40,2,1,1,4,1,5,0,Sensor Type 1", "x,2,1,2,4,2,5,0,Sensor Type 2", "44,2,1", "46,2,1,3,4,3,5,0,Sensor Type 3", "" });
            Reply("Open", file);
            Click("btnLoadFromFile");
            Assert.Equal(" Data loaded from file. 2 lines could not be read.", Text("lblExportResults"));
            Assert.Equal("40,46", Registers());
        }

        // ---- reports ----

        string Report(string name)
        {
            // Reports are always read from UserFiles under the startup folder, which is created if
            // missing.
            string dir = Path.Combine(Application.StartupPath, "UserFiles");
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, name);
        }

        void Generate()
        {
            // An existing report triggers an overwrite question on the first round, so Yes is
            // armed before the click. The second-stage click arms nothing.
            if (File.Exists(Report("CsvReport.csv")) && Text("btnGenReport").Contains("Generate")) Reply("Yes");
            Click("btnGenReport");
        }

        [Fact]
        public void TwoClicksOnGenerateWriteTheReportOfTheGridRows()
        {
            UseSerialDevices();
            TreeNode limit = Node("RML", "Limit:7");
            Press(limit, MouseButtons.Right);
            // Adds one row: Limit member 1 instance 1 on the RML.
            RightClick(limit.Nodes[0].Nodes[0]);
            // The first click only arms the button; the second builds the reports.
            Generate();
            Assert.Equal("Click Again To Build Reports", Text("btnGenReport"));
            Generate();
            Assert.Equal("Generate Reports", Text("btnGenReport"));
            Assert.Equal("Reports Generated in .\\UserFiles: CsvReport.html, CsvReport.csv", Text("lblExportResults"));
            string[] lines = File.ReadAllLines(Report("CsvReport.csv"));
            // The report uses captions with spaces and ends every line with a comma. Row 1 begins
            // with register 0, bus 2, segment 1, zone 3, class 7, instance 1, member 1.
            Assert.Equal("Register,Bus,Segment,Zone,Class,Instance,Member,Refresh Count,Description,Class Name,Device Name,Data Type,Register Count,Access,", lines[0]);
            Assert.StartsWith("0,2,1,3,7,1,1,0,", lines[1]);
            Assert.EndsWith(",Limit,RMLAAAAAAAAAAAA,FLOAT,2,RW,", lines[1]);
            Assert.Contains("<td>RMLAAAAAAAAAAAA</td>", File.ReadAllText(Report("CsvReport.html")));
        }

        [Fact]
        public void ReportButtonComesBackAfterAnEmptyGridAndAfterNoToOverwrite()
        {
            Button button = w.Get<Button>("btnGenReport");
            // With an empty grid, nothing is generated and the button stays usable.
            Click("btnGenReport");
            Assert.Equal("Drag Parameters onto Grid, or Load from File to Allow Report Generation.", Text("lblExportResults"));
            Assert.True(button.Enabled);

            // One blank row plus an existing report makes the button ask about overwriting;
            // answering No must restore the button and hide the status label.
            grid.Rows.Add();
            if (!File.Exists(Report("CsvReport.csv"))) File.WriteAllText(Report("CsvReport.csv"), "");
            Reply("No");
            Click("btnGenReport");
            Assert.True(button.Enabled);
            Assert.False(w.Get<Label>("lblReportStatus").Visible);
        }

        [Fact]
        public void AReportFileThatCannotBeOpenedIsToldAndTheButtonComesBack()
        {
            // One row for zone 1, class 4, member 1, instance 1.
            int r = grid.Rows.Add();
            foreach (string c in new[] { "Zone", "Class", "Member", "Instance" }) grid.Rows[r].Cells[c].Value = c == "Class" ? "4" : "1";
            if (!File.Exists(Report("CsvReport.csv"))) File.WriteAllText(Report("CsvReport.csv"), "");
            // Arms the button, answering Yes to the overwrite question.
            Generate();
            // FileShare.None keeps the report open here, so the second click cannot write it.
            using (new FileStream(Report("CsvReport.csv"), FileMode.Open, FileAccess.Read, FileShare.None))
                Generate();
            Assert.Equal("Report File Generation Failed.", Text("lblExportResults"));
            Assert.True(w.Get<Button>("btnGenReport").Enabled);
        }

        [Fact]
        public void ReportMatchesEachRowToItsOwnDeviceZoneAndInstance()
        {
            // Rows: zone 1 class 4 (RMC), zone 2 class 4 (RMH), zone 2 instance 9 (no such
            // instance, so "?" stays), and zone 0 class 102 (the RMAP gateway).
            string[][] rows = { new[] { "1", "4", "1", "1" }, new[] { "2", "4", "1", "1" }, new[] { "2", "4", "1", "9" }, new[] { "0", "102", "17", "2" } };
            foreach (string[] row in rows)
            {
                int r = grid.Rows.Add();
                string[] columns = { "Zone", "Class", "Member", "Instance" };
                for (int c = 0; c < 4; c++) grid.Rows[r].Cells[columns[c]].Value = row[c];
                grid.Rows[r].Cells["DeviceName"].Value = "?";
            }
            // With a CipClass value in a row, the first click does not move the button to its
            // second state.
            grid.Rows[2].Cells["CipClass"].Value = "100";
            Generate();
            Assert.Equal("Generate Reports", Text("btnGenReport"));
            grid.Rows[2].Cells["CipClass"].Value = null;
            // With the cell cleared, two clicks build the report and fill the device names.
            Generate();
            Generate();
            Assert.Equal(new[] { "RMCAAAAAAAAAAAA", "RMHAAAAAAAAAAAA", "?", "RMAPAAAAAAAAAAA" }, Enumerable.Range(0, 4).Select(r => Cells(r, "DeviceName")[0]));
            // The report's third line is grid row 1, the RMH row.
            Assert.Contains(",RMHAAAAAAAAAAAA,", File.ReadAllLines(Report("CsvReport.csv"))[2]);
        }
    }
}
