using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace ModbusEditor.Tests
{
    /// <summary>
    /// One main window for the tests of the collection "MainWindow", started as Program starts it
    /// (Tag = the arguments, then shown), on the simulated devices, with serial and Ethernet
    /// discovery on. It is ready once the scan completion has enabled it.
    /// </summary>
    public class MainWindow : IDisposable
    {
        public readonly Form1 Form;

        public MainWindow()
        {
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            WriteSettings(Application.StartupPath, true, true, true);
            Form = new Form1();
            Form.Tag = new string[0];
            Form.Show();
            Pump(() => Form.Enabled, 90);
        }

        public static void WriteSettings(string dir, bool serial, bool ethernet, bool dontShow)
        {
            File.WriteAllLines(Path.Combine(dir, "Settings.txt"), new[]
            {
                "UseSerial=" + serial, "SerialPort=COM3", "UseUSB=False", "USBPort=USB2",
                "UseEthernet=" + ethernet, "EthernetPort=10.0.0.1", "ConfigFiles=ConfigFiles",
                "LogFiles=LogFiles", "LoggingInterval=500", "ParameterAutosave=True",
                "UseLegacyModbusAddresses=False", "DontShowInterfaceConfig=" + dontShow,
            });
        }

        /// <summary>Runs the message loop until the condition holds; fails after the timeout.</summary>
        public static void Pump(Func<bool> until, int seconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!until())
            {
                Assert.True(watch.Elapsed.TotalSeconds < seconds, "timed out waiting");
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
        }

        /// <summary>A private field of the window (its controls and services).</summary>
        public T Get<T>(string field)
        {
            return Field<T>(Form, field);
        }

        /// <summary>A private field of any object (a form's controls, a service's state).</summary>
        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner);
        }

        /// <summary>A mouse button pressed at the centre of an on-line tree node.</summary>
        public void MouseDown(TreeNode node, MouseButtons button)
        {
            node.EnsureVisible();
            Application.DoEvents();
            Rectangle b = node.Bounds;
            Call("treeViewOnLineEdit_MouseDown", node.TreeView, new MouseEventArgs(button, 1, b.X + b.Width / 2, b.Y + b.Height / 2, 0));
        }

        /// <summary>Calls one of the window's own methods (its event handlers).</summary>
        public object Call(string method, params object[] args)
        {
            try
            {
                return typeof(Form1).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(Form, args);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        public void Dispose()
        {
            Form.Dispose();
        }
    }

    [CollectionDefinition("MainWindow")]
    public class MainWindowCollection : ICollectionFixture<MainWindow>
    {
    }
}
