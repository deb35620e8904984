/*
 * Checks that settings survive a write and read through SetupPageMgr, that the start dialog shows
 * and saves them, and that the settings tab of the shared window saves a grid edit. The restart
 * test swaps the window's private services for fresh ones through reflection, so stopping them
 * leaves the shared window's own running, and puts the kept ones back afterwards. Every test that
 * touches the working directory, the real settings file or the window's fields restores it in
 * finally.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace ModbusEditor.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void MissingSettingsFileIsCreatedWithDefaultsAndReadBack()
        {
            string dir = TestFolder.Create();
            // Constructing against a folder with no settings file writes one holding the defaults.
            SetupPageMgr first = new SetupPageMgr(dir);
            Assert.True(File.Exists(Path.Combine(dir, "Settings.txt")));

            first.PortSettings.SerialPort = "COM9";
            first.PortSettings.UseEthernet = true;
            first.SaveSettings(dir);

            SetupPageMgr second = new SetupPageMgr(dir);
            Assert.Equal("COM9", second.PortSettings.SerialPort);
            Assert.True(second.PortSettings.UseEthernet);
            // Fields left unchanged keep their defaults through the save, so UseSerial stays true
            // and the interval reads 500.
            Assert.True(second.PortSettings.UseSerial);
            Assert.Equal(500, second.PortSettings.LoggingInterval);
        }

        [Fact]
        public void StartDialogShowsTheSavedSettingsAndContinueWritesTheChange()
        {
            string before = Directory.GetCurrentDirectory();
            string dir = TestFolder.Create();
            try
            {
                // Form3 is given no folder, so the working directory is pointed at the test folder
                // for it to read and write there.
                Directory.SetCurrentDirectory(dir);
                // As the assertions show: serial on, ethernet off, and the last argument the
                // "don't show on start-up" choice.
                MainWindow.WriteSettings(dir, true, false, false);
                Form3 dialog = new Form3();
                dialog.Show();
                Assert.True(dialog.Visible);
                Assert.True(MainWindow.Field<CheckBox>(dialog, "cbSerialSelector").Checked);
                Assert.False(MainWindow.Field<CheckBox>(dialog, "cbEthernetSelector").Checked);
                Assert.Equal("COM3", MainWindow.Field<ComboBox>(dialog, "cbForm3SerialPort").Text);

                MainWindow.Field<CheckBox>(dialog, "cbEthernetSelector").Checked = true;
                // Continue saves the change and hides the dialog; a fresh SetupPageMgr shows it
                // reached the file.
                MainWindow.Field<Button>(dialog, "btn").PerformClick();
                Assert.False(dialog.Visible);
                Assert.True(new SetupPageMgr(dir).PortSettings.UseEthernet);

                // "Don't show this on start-up" saved: the dialog closes itself on the next start.
                MainWindow.WriteSettings(dir, true, false, true);
                dialog = new Form3();
                dialog.Show();
                Assert.False(dialog.Visible);
            }
            finally
            {
                Directory.SetCurrentDirectory(before);
            }
        }
    }

    [Collection("MainWindow")]
    public class SettingsTabTests
    {
        readonly MainWindow window;

        public SettingsTabTests(MainWindow window)
        {
            this.window = window;
        }

        [Fact]
        public void SettingEditedInTheGridIsSavedAndReadBack()
        {
            DataGridView grid = window.Get<DataGridView>("dataGridViewSetup");
            DataGridViewRow port = grid.Rows.Cast<DataGridViewRow>().First(r => "Serial Port".Equals(r.Cells[0].Value));
            Assert.Contains("COM3", ((DataGridViewComboBoxCell)port.Cells[1]).Items.Cast<object>());
            DataGridViewRow ethernet = grid.Rows.Cast<DataGridViewRow>().First(r => "Use Ethernet".Equals(r.Cells[0].Value));
            // The save changes the real settings file, so its text is kept and written back in
            // finally.
            string file = Path.Combine(Application.StartupPath, "Settings.txt");
            string saved = File.ReadAllText(file);
            try
            {
                ethernet.Cells[1].Value = "False";
                // Saving shows a modal message box; the timer answers Cancel there so the handler
                // call returns.
                AnswerNextDialog(DialogResult.Cancel);
                window.Call("buttonSaveSettings_Click", null, EventArgs.Empty);
                Assert.False(new SetupPageMgr(Application.StartupPath).PortSettings.UseEthernet);
            }
            finally
            {
                ethernet.Cells[1].Value = "True";
                File.WriteAllText(file, saved);
            }
        }

        /// <summary>
        /// Application.Restart throws NotSupportedException before it starts or ends anything
        /// where there is no entry assembly, as in this test domain; the window's services are
        /// swapped for fresh ones for the call, so the window keeps its own.
        /// </summary>
        [Fact]
        public void RestartStopsTheServicesBeforeItCallsApplicationRestart()
        {
            // Restart throws as expected only where there is no entry assembly.
            Assert.Null(Assembly.GetEntryAssembly());
            string[] names = { "JobService", "WatbusPolling", "TransactionManager", "lblPleaseWait" };
            object[] kept = names.Select(n => window.Get<object>(n)).ToArray();
            TransactionManagerClass transactions = new TransactionManagerClass();
            WatbusPollingEngine polling = new WatbusPollingEngine { Client = transactions.WatbusClient };
            JobServiceClass jobs = new JobServiceClass();
            // Same order as names, so Swap pairs each field with its replacement.
            object[] fresh = { jobs, polling, transactions, new Label() };
            string before = Directory.GetCurrentDirectory();
            try
            {
                Swap(names, fresh);
                MethodInfo restart = typeof(Form1).GetMethod("DoApplicationRestart", BindingFlags.Instance | BindingFlags.NonPublic);
                Exception e = Assert.Throws<TargetInvocationException>(() => restart.Invoke(window.Form, null)).InnerException;
                Assert.IsType<NotSupportedException>(e);
                Assert.Equal("Restart", e.TargetSite.Name);
                // Each fresh service must already be stopped by the time Restart throws.
                Assert.False(MainWindow.Field<Timer>(jobs, "ActionTimer").Enabled);
                Assert.False(polling.Running);
                Assert.True(MainWindow.Field<bool>(transactions, "Terminated"));
                Form splash = null;
                // The splash runs on a separate background thread, so it is awaited until its
                // handle exists and closed through Invoke on its own thread.
                MainWindow.Pump(() => (splash = Application.OpenForms.OfType<Form2>().FirstOrDefault()) != null && splash.IsHandleCreated, 10);
                Assert.True((bool)splash.Invoke(new Func<bool>(() => System.Threading.Thread.CurrentThread.IsBackground)));
                splash.Invoke(new MethodInvoker(splash.Close));
            }
            finally
            {
                Swap(names, kept);
                // The window is set visible again so later tests find it shown whatever the
                // restart path did.
                window.Form.Visible = true;
                Directory.SetCurrentDirectory(before);
            }
        }

        void Swap(string[] names, object[] values)
        {
            for (int i = 0; i < names.Length; i++)
                typeof(Form1).GetField(names[i], BindingFlags.Instance | BindingFlags.NonPublic).SetValue(window.Form, values[i]);
        }

        /// <summary>Answers the next modal dialog (a MessageBox) from inside its message loop.</summary>
        static void AnswerNextDialog(DialogResult answer)
        {
            // A Windows Forms timer ticks on the UI thread, so it still runs inside the modal
            // dialog's message loop.
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
                // Nothing modal yet: keep ticking until the dialog is open.
                if (dialog == null) return;
                // Disposed first so the answer is given only once.
                timer.Dispose();
                // Setting DialogResult on a modal form closes it and returns that result to its
                // caller.
                dialog.DialogResult = answer;
            };
            timer.Start();
        }
    }
}
