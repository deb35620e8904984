/*
 * Drives the on-line parameter tree of the shared main window through its event handlers and
 * checks what the tree shows once device replies arrive. Helpers find nodes by device prefix and
 * child path, click with the right button, wait for name placeholders to be replaced, and raise
 * hover events directly. Replies come back asynchronously, so every check after a click, hover or
 * command pumps messages until the expected text appears instead of asserting at once. Tests that
 * change the CSV format, the address option or the location selector put them back before
 * returning, because the other tests in the collection see the same window.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace ModbusEditor.Tests
{
    /// <summary>The on-line tree jobs: names, current values, addresses, locations, stuck message, gateway drive commands.</summary>
    [Collection("MainWindow")]
    public class OnLineTreeTests
    {
        /// <summary>
        /// Shared by every test in the "MainWindow" xUnit collection, which run one after another,
        /// so state left on its controls carries into later tests.
        /// </summary>
        readonly MainWindow window;
        readonly TreeView tree;

        public OnLineTreeTests(MainWindow window)
        {
            this.window = window;
            tree = window.Get<TreeView>("treeViewOnLineEdit");
        }

        /// <summary>
        /// Takes the first root whose text starts with the device prefix, then descends by child
        /// index; a prefix that matches no root makes First throw, and a bad index throws from
        /// Nodes.
        /// </summary>
        TreeNode Node(string device, params int[] path)
        {
            TreeNode node = tree.Nodes.Cast<TreeNode>().First(n => n.Text.StartsWith(device));
            foreach (int i in path)
                node = node.Nodes[i];
            return node;
        }

        /// <summary>A right-button mouse down at the node's centre (the left button would also start a drag).</summary>
        void Click(TreeNode node)
        {
            window.MouseDown(node, MouseButtons.Right);
        }

        /// <summary>
        /// Members start with text beginning "---" until their names arrive, so this waits until
        /// none is left.
        /// </summary>
        void ReadNames(TreeNode classNode)
        {
            Click(classNode);
            MainWindow.Pump(() => classNode.Nodes.Cast<TreeNode>().All(m => !m.Text.StartsWith("---")), 10);
        }

        void Hover(TreeNode node)
        {
            // The handler is invoked by name with a built event argument, so no real mouse hover
            // is needed.
            window.Call("treeViewOnLineEdit_NodeMouseHover", tree, new TreeNodeMouseHoverEventArgs(node));
        }

        static ModbusGridInfo Info(TreeNode node)
        {
            // Class nodes carry a DeviceClass in Tag instead, so this cast is only for member and
            // instance nodes.
            return (ModbusGridInfo)node.Tag;
        }

        /// <summary>Runs the checks with a format and "use device addresses", then puts both back.</summary>
        void WithFormat(int format, Action checks)
        {
            ComboBox formats = window.Get<ComboBox>("cbCsvFormatSelect");
            CheckBox useDevice = window.Get<CheckBox>("cbUseDeviceAddresses");
            // Set before the checks so the address and CIP texts are built in this format when the
            // nodes are clicked.
            formats.SelectedIndex = format;
            useDevice.Checked = true;
            try
            {
                checks();
            }
            finally
            {
                // Restores fixed values (format 0, unchecked), not the ones found on entry.
                useDevice.Checked = false;
                formats.SelectedIndex = 0;
            }
        }

        [Fact]
        public void ClassClickReadsNamesTypesAccessAndInitialValues()
        {
            Label wait = window.Get<Label>("lblPleaseWait");
            // RMC lists the batched read ("ReadRandomAny"), RMH does not: one read per instance.
            TreeNode loop = Node("RMC", 3), alarm = Node("RMH", 3);
            foreach (TreeNode classNode in new[] { loop, alarm })
            {
                // The click sets the wait text at once; it becomes a single space when loading
                // finishes.
                Click(classNode);
                Assert.Equal("Please wait while loading...", wait.Text);
                MainWindow.Pump(() => wait.Text == " ", 10);
            }

            Assert.Equal(new[] { "Set Point", "Control Mode", "Heat Power", "Droop", "Source" }, loop.Nodes.Cast<TreeNode>().Select(n => n.Text));
            TreeNode heatPower = loop.Nodes[2];
            Assert.Equal(new[] { "FLOAT", "R" }, new[] { Info(heatPower).DataType, Info(heatPower).Access });
            // An instance node carries its member's initial value both in ValueString and in the
            // tooltip.
            Assert.Equal("0", Info(heatPower.Nodes[1]).ValueString);
            Assert.Equal("Initial value: 0", heatPower.Nodes[1].ToolTipText);
            Assert.Equal("PARAM", Info(loop.Nodes[4]).DataType);

            Assert.Equal(new[] { "Alarm Hysteresis", "Alarm Latching", "Alarm Delay" }, alarm.Nodes.Cast<TreeNode>().Select(n => n.Text));
            Assert.Equal(new[] { "SINT16", "UINT8", "UINT16" }, alarm.Nodes.Cast<TreeNode>().Select(n => Info(n).DataType));
            Assert.All(alarm.Nodes.Cast<TreeNode>().SelectMany(m => m.Nodes.Cast<TreeNode>()), i => Assert.StartsWith("Initial value: ", i.ToolTipText));
        }

        [Fact]
        public void BatchedClassClickSendsOneNameRequestForItsMembersAndEachMemberListsItsOwnInstances()
        {
            // Picks the class whose text ends in ":6"; the wait holds off until its three members
            // are listed and the class reports the batched read, so the click goes through the
            // batch.
            TreeNode output = Node("RMC").Nodes.Cast<TreeNode>().First(n => n.Text.EndsWith(":6"));
            MainWindow.Pump(() => output.Nodes.Count == 3 && ((DeviceClass)output.Tag).DiscoveredFunctionsNames.Contains("ReadRandomAny"), 10);
            TextWriter console = Console.Out;
            StringWriter served = new StringWriter();
            // Request logging reaches Console.Out from other threads, hence the synchronized
            // writer; the previous writer is put back in finally.
            Console.SetOut(TextWriter.Synchronized(served));
            try
            {
                ReadNames(output);
            }
            finally
            {
                Console.SetOut(console);
            }
            // One request names all three members, showing that the batch was used instead of one
            // request per member.
            Assert.Contains(": GetRandomAttributes 6/5/1 6/6/1 6/12/1 -> Successfull", served.ToString());

            // RMC class 1 has one instance, class 6 two
            Assert.Equal(new byte[] { 1 }, Info(Node("RMC", 0, 0)).Instances);
            Assert.Equal(new byte[] { 1, 2 }, Info(output.Nodes[0]).Instances);
        }

        [Fact]
        public void HoverOnInstanceShowsItsCurrentValue()
        {
            Label current = window.Get<Label>("lblCurrentValue");
            TreeNode limitClass = Node("RML", 1);
            ReadNames(limitClass);
            TreeNode state = limitClass.Nodes[1].Nodes[0];

            Hover(state);
            // The label gets the bare value, while the tooltip adds the text for that value.
            MainWindow.Pump(() => current.Text == "63", 10);
            Assert.Equal("Value: 63 On", state.ToolTipText);

            // Hovering a class node, which has no value, empties the label.
            Hover(limitClass);
            Assert.Equal("", current.Text);
        }

        [Fact]
        public void ModbusRegistersAndCipClassesShowInTheTree()
        {
            WithFormat(0, () =>
            {
                // RML list: class 1 base 0 (size 98), class 7 base 98; members two registers apart.
                TreeNode rml = Node("RML");
                Click(rml.Nodes[1]);
                // Clicking class 7 numbers its member 0 from the class base, 98; clicking the
                // device then numbers the rest, member 1 two registers on at 100.
                Assert.Equal("Instance 1 Add: 98", rml.Nodes[1].Nodes[0].Nodes[0].Text);
                Click(rml);
                Assert.Equal("Instance 1 Add: 100", rml.Nodes[1].Nodes[1].Nodes[0].Text);
                Assert.Equal("Instance 1 Add: 96", rml.Nodes[0].Nodes[2].Nodes[0].Text);
                // Register holds the same number that the node text shows.
                Assert.Equal(96, Info(rml.Nodes[0].Nodes[2].Nodes[0]).Register);
            });
            WithFormat(3, () =>
            {
                TreeNode rmh = Node("RMH");
                // In format 3 each class shows a CIP number equal to its class number plus 100, so
                // class 18 gives 118.
                Click(rmh);
                Assert.Equal(new[] { "Device:1 CIP: 101", "Analog Input:4 CIP: 104", "Output:6 CIP: 106", "Alarm:18 CIP: 118" },
                    rmh.Nodes.Cast<TreeNode>().Select(n => n.Text));
            });
        }

        [Fact]
        public void EachDeviceNumbersRegistersFromItsOwnModbusList()
        {
            WithFormat(0, () =>
            {
                // Class 4: RMC base 100, 22 registers per instance; RMH base 104, 10 per instance.
                TreeNode rmcInput = Node("RMC", 1), rmhInput = Node("RMH", 1);
                Click(rmcInput);
                Click(rmhInput);
                // Both are base plus one instance stride plus 8 (100 + 22 + 8 = 130, 104 + 10 + 8
                // = 122), so the same member lands on different registers only through each
                // device's base and stride.
                Assert.Equal("Instance 2 Add: 130", rmcInput.Nodes[1].Nodes[1].Text);
                Assert.Equal("Instance 2 Add: 122", rmhInput.Nodes[1].Nodes[1].Text);

                // a class the device's list does not hold has no register
                int size;
                OnLineParamEditorClass editor = window.Get<OnLineParamEditorClass>("OnLineEditor");
                // The test expects 999999 for a class absent from the list; the device class is
                // taken from the member node's parent.
                Assert.Equal(999999, editor.GetModbusAddress((DeviceClass)rmhInput.Parent.Tag, 8, 1, 1, out size));
            });
        }

        [Fact]
        public void LocationSelectorListsLocationsAndGreysTheOtherDevices()
        {
            ComboBox locations = window.Get<ComboBox>("cbLocationSelector");
            // Kept so the finally block can put back whatever selection was there.
            int was = locations.SelectedIndex;
            Assert.Equal(new object[] { "RMAP SN 2002 USB USB7", "RMAP SN 2001 IP 127.0.0.1", "Serial" }, locations.Items.Cast<object>());
            try
            {
                locations.SelectedIndex = 1;
                // The IP location leaves only the last root black; the Serial location blacks the
                // first three and greys the two gateways.
                Assert.Equal(new[] { "LightGray", "LightGray", "LightGray", "LightGray", "Black" }, tree.Nodes.Cast<TreeNode>().Select(n => n.ForeColor.Name));
                locations.SelectedIndex = 2;
                Assert.Equal(new[] { "Black", "Black", "Black", "LightGray", "LightGray" }, tree.Nodes.Cast<TreeNode>().Select(n => n.ForeColor.Name));
            }
            finally
            {
                locations.SelectedIndex = was;
            }
        }

        [Fact]
        public void ClearStuckMessageButtonShowsWhileLoadingAndClearsIt()
        {
            Label wait = window.Get<Label>("lblPleaseWait");
            Button clear = window.Get<Button>("btnClearStuckMessage");
            // Waits until the editor's wait string is something other than a single space before
            // the label is forced.
            MainWindow.Pump(() => window.Get<OnLineParamEditorClass>("OnLineEditor").WaitString != " ", 5);
            wait.Text = "Please wait while loading...";
            // The button follows the label text only as messages are pumped, so its visibility is
            // awaited, not asserted.
            MainWindow.Pump(() => clear.Visible, 5);
            window.Call("btnClearStuckMessage_Click", clear, EventArgs.Empty);
            // The click empties the label instead of restoring the single-space idle text.
            Assert.Equal("", wait.Text);
            MainWindow.Pump(() => !clear.Visible, 5);
        }

        [Fact]
        public void GatewayDriveCommandsReachTheGatewayAndComeBack()
        {
            ListBox console = window.Get<ListBox>("listBoxConsole");
            TreeNode drive = Node("RMAP", 1);
            DeviceClass gateway = (DeviceClass)drive.Tag;
            // Counts console lines before sending, pumps until a new line appears and returns the
            // first new one, so each assertion sees the reply to its own command.
            Func<Action, string> reply = send =>
            {
                int before = console.Items.Count;
                send();
                MainWindow.Pump(() => console.Items.Count > before, 10);
                return (string)console.Items[before];
            };

            // drive status (member 11) reads 1662 "mounted" for the three drives
            gateway.GoReadEnum(102, 11, 1);
            gateway.GoReadEnum(102, 11, 2);
            gateway.GoReadEnum(102, 11, 3);
            // All three drives must read as mounted before any write is tried.
            MainWindow.Pump(() => gateway.RMAFlashDriveMounted && gateway.RMANorDriveMounted && gateway.RMARAMDriveMounted, 10);

            Assert.Equal("  Enum write passed", reply(() => gateway.GoWriteEnum(102, 17, 2, 106)));
            // The same value written to member 11 instead of 17 is expected to be reported as
            // failed.
            Assert.Equal("  Enum write failed.", reply(() => gateway.GoWriteEnum(102, 11, 2, 106)));
            // A string write is reported with the same "Enum write passed" text.
            Assert.Equal("  Enum write passed", reply(() => gateway.GoWriteString(1, 50, 1, "reset")));

            // the command written to drive 2 reads back
            ReadNames(drive);
            Hover(drive.Nodes[1].Nodes[1]);
            MainWindow.Pump(() => drive.Nodes[1].Nodes[1].ToolTipText == "Value: 106 Yes", 10);
        }
    }
}
