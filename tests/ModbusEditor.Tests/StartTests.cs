/*
 * Checks the state the shared MainWindow reaches after startup: discovered devices fill the online
 * tree per connection with their class nodes, a standalone device scan still completes, and the
 * mapping grid's columns come in a fixed order. The window is injected through the "MainWindow"
 * collection, so every test sees one startup state and none may rely on a fresh window.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace ModbusEditor.Tests
{
    [Collection("MainWindow")]
    public class StartTests
    {
        readonly MainWindow window;

        public StartTests(MainWindow window)
        {
            this.window = window;
        }

        [Fact]
        public void DiscoveredDevicesAndTheirClassesFillTheOnLineTree()
        {
            TreeView tree = window.Get<TreeView>("treeViewOnLineEdit");
            string[] devices = tree.Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray();
            Assert.Contains("RMCAAAAAAAAAAAA via Serial", devices);
            Assert.Contains("RMLAAAAAAAAAAAA via Serial", devices);
            Assert.Contains("RMAPAAAAAAAAAAA via Ethernet", devices);
            // USB discovery runs although Settings.txt holds UseUSB=False
            Assert.Contains("RMAPAAAAAAAAAAA via USB USB7", devices);
            Assert.Contains("RMAP SN 2002 USB USB7", window.Get<ComboBox>("cbLocationSelector").Items.Cast<string>());

            // First throws if no device node's text starts with "RMC", so this also asserts that
            // such a node exists.
            TreeNode controller = tree.Nodes.Cast<TreeNode>().First(n => n.Text.StartsWith("RMC"));
            // Assert.Equal on sequences compares order, so the class nodes must appear exactly in
            // this order.
            Assert.Equal(new[] { "Device:1", "Analog Input:4", "Output:6", "Control Loop:8" },
                controller.Nodes.Cast<TreeNode>().Select(n => n.Text));
            // Index 1 is "Analog Input:4", given the order asserted above.
            TreeNode input = controller.Nodes[1];
            Assert.Equal(3, input.Nodes.Count);
            Assert.Equal(new[] { "Instance 1", "Instance 2" }, input.Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text));
        }

        [Fact]
        public void DeviceScanCompletesAlsoWhenNoRefreshCameInItsFirstThreeSeconds()
        {
            bool complete = false;
            DeviceTreeViewer viewer = new DeviceTreeViewer(true);
            viewer.MyTreeView = new TreeView();
            // The callback sets the flag that Pump waits on, with 10 as its limit.
            viewer.ScanComplete = () => complete = true;
            MainWindow.Pump(() => complete, 10);
            // Reading the viewer's own flag makes a timed-out wait fail here instead of passing
            // silently.
            Assert.True(viewer.DeviceScanComplete);
        }

        [Fact]
        public void MappingGridHasItsColumnsInTheColumnConstantsOrder()
        {
            DataGridView grid = window.Get<DataGridView>("dataGridOnLineEdit");
            // Column names are compared in order, so adding or moving a column breaks this list.
            Assert.Equal(new[] { "CipClass", "CipInstance", "CipAttribute", "CipImplicit", "Register", "Token", "Header",
                "Format", "Bus", "Segment", "Zone", "Class", "Instance", "Member", "RefreshCount", "Description",
                "ClassName", "DeviceName", "DataType", "RegisterCount", "Key", "KeyValue", "Access", "Representation",
                "Value", "CipSorter" }, grid.Columns.Cast<DataGridViewColumn>().Select(c => c.Name));
        }
    }
}
