/*
 * Runs job-service work on the shared main window, checking what each job adds to the console and
 * what it leaves on the devices. RunJob trims a started job's action sequence so it finishes with
 * "End" rather than the exit state. It then pumps until the job leaves the job list and returns
 * only the console lines added meanwhile. Read gives a device value through the bus connection's
 * callback; it is NaN unless that callback ran before GetValue returned. Parameter files are
 * written to the working folder and deleted afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Watlow.EZZone.Watbus;
using Watlow.EZZone.Watbus.Connection;
using Xunit;

namespace ModbusEditor.Tests
{
    /// <summary>
    /// The window comes from the collection's shared fixture. xUnit does not run tests of one
    /// collection in parallel, and these tests share one window's job list, tabs and console.
    /// </summary>
    [Collection("MainWindow")]
    public class CommandLineTests
    {
        readonly MainWindow window;

        public CommandLineTests(MainWindow window)
        {
            this.window = window;
        }

        /// <summary>Runs the job that start queued until it is removed; returns the console lines it added.</summary>
        string[] RunJob(Action start)
        {
            JobServiceClass service = window.Get<JobServiceClass>("JobService");
            ListBox console = window.Get<ListBox>("listBoxConsole");
            // The count taken before the job starts lets only the new lines be returned.
            int before = console.Items.Count;
            start();
            // Assumes start added exactly one job, at the end of the list.
            JobClass job = service.Jobs.Last();
            // the program ends the process in its last state ("ExitProgram"): stop before it
            string[] steps = job.ActionSequence.ToArray();
            // The queue is emptied and refilled because a Queue cannot drop its last item in
            // place.
            job.ActionSequence.Clear();
            // With an empty sequence, Take(-1) yields nothing and the job holds only "End".
            foreach (string step in steps.Take(steps.Length - 1)) job.ActionSequence.Enqueue(step);
            job.ActionSequence.Enqueue("End");
            // Waits until the job has taken itself off the list, which it does on reaching End.
            MainWindow.Pump(() => !service.Jobs.Contains(job), 30);
            // Removes the job's tab so tabs do not pile up across tests.
            window.Get<TabControl>("tabControlParameterSets").TabPages.Remove(job.MyTab);
            return console.Items.Cast<string>().Skip(before).ToArray();
        }

        float Read(DeviceClass device, int cls, int member, int instance)
        {
            float value = float.NaN;
            // GetValue takes instance before member, the reverse of Read's own parameter order.
            device.WatbusConnections[0].GetValue(device.WatbusDevice.deviceType, device.DeviceInfo.Zone, cls, instance, member,
                eTemperatureUnits.eTemperatureUnits_Celsius, (GetSetValueResponse)((a, s) => value = a.ValueAsFloat), 0);
            return value;
        }

        [Fact]
        public void CommandLineJobDownloadsTheFileToTheNamedDeviceAndVerifiesIt()
        {
            var devices = window.Get<DiscoveryServiceClass>("DiscoveryService").DevicesRef;
            DeviceClass rmc = devices.First(d => d.DeviceInfo.ModelNumber == "RMCAAAAAAAAAAAA");
            DeviceClass rml = devices.First(d => d.DeviceInfo.ModelNumber == "RMLAAAAAAAAAAAA");
            // The RMC offset is kept for restoring in finally. The RML set point is kept to prove
            // the other device was not touched.
            float offset = Read(rmc, 8, 10, 2), rmlSetPoint = Read(rml, 7, 1, 1);
            // Two rows: Offset (class 8, member 0x0A, instance 2, RW) with 7, and Process Value
            // (class 8, member 5, instance 1, read-only) with 3. The expected result is one
            // success, one refusal printed as 3.00, and only the written row verified.
            File.WriteAllLines("My_RMC.csv", new[] { "Name,CoeIndex,CoeSubIndex,Class,Member,Instance,DataType,Access,MaxInstances,CoeIndexDistance,Saveable,Value",
                "Offset,0x0000,0x00,0x08,0x0A,2,INT,RW,1,0,True,7", "Process Value,0x0000,0x00,0x08,0x05,1,REAL,R,1,0,False,3" });
            try
            {
                string[] lines = RunJob(() => window.Get<JobServiceClass>("JobService").CommandLineJob("My_RMC.csv", "RMCAAAAAAAAAAAA"));
                // SkipWhile drops whatever the job printed before it found the device.
                Assert.Equal(new[] { "      Found Device", "      Downloading 2 Parameters", "      Written: Offset = 7",
                    "      Write Failed: Process Value = 3.00", "      Verifying 1 Parameters", "      Download Complete" },
                    lines.SkipWhile(l => l != "      Found Device"));
                Assert.Equal(7, Read(rmc, 8, 10, 2));
                // Only the device named by model number receives the file.
                Assert.Equal(rmlSetPoint, Read(rml, 7, 1, 1));
            }
            finally
            {
                // Restores the original offset even when an assertion fails.
                rmc.WatbusConnections[0].SetValue(rmc.WatbusDevice.deviceType, rmc.DeviceInfo.Zone, 8, 2, 10, offset, eTemperatureUnits.eTemperatureUnits_Celsius, (a, s) => { }, 0);
                File.Delete("My_RMC.csv");
            }
        }

        [Fact]
        public void SavedParameterSetWithACoeDistanceAbove255LoadsBack()
        {
            ParameterSetClass saved = new ParameterSetClass();
            // A CoeDistance of 256 does not fit one byte; it must survive the save and load
            // unchanged.
            saved.Parameters.Add(new ParameterClass { Name = "Offset", Class = 8, Member = 10, Instance = 2, DataType = "INT", Access = "RW", MaxInstance = 2, CoeDistance = 256 });
            saved.SaveToFile("Distance.csv");
            ParameterSetClass loaded = new ParameterSetClass();
            loaded.LoadFromFile("Distance.csv", false);
            File.Delete("Distance.csv");
            Assert.Equal(256, loaded.Parameters.Single().CoeDistance);
        }

        [Fact]
        public void ValueTheDeviceDoesNotKeepIsListedAsNotVerified()
        {
            DeviceClass rml = window.Get<DiscoveryServiceClass>("DiscoveryService").DevicesRef.First(d => d.DeviceInfo.ModelNumber == "RMLAAAAAAAAAAAA");
            // The model number is written with the value the device already holds. Save
            // Non-Volatile (class 1, member 0x31) is write-only and is given 70000.
            File.WriteAllLines("NotKept.csv", new[] { "Name,CoeIndex,CoeSubIndex,Class,Member,Instance,DataType,Access,MaxInstances,CoeIndexDistance,Saveable,Value",
                "Model Number,0x0000,0x00,0x01,0x09,1,STRING,RW,1,0,False,RMLAAAAAAAAAAAA",
                "Save Non-Volatile,0x0000,0x00,0x01,0x31,1,ENUM,W,1,0,False,70000" });
            // Here the device is passed directly instead of being found by model number.
            string[] lines = RunJob(() => window.Get<JobServiceClass>("JobService").LoadFileAndDownloadToDevice("NotKept.csv", "NotKept.csv", rml));
            Assert.Contains("      Written: Model Number = RMLAAAAAAAAAAAA", lines);
            // The device does not keep the written value, so it is listed as not verified. The
            // model number reads back as written and is not listed.
            Assert.Contains("      Not Verified: Save Non-Volatile = 70000", lines);
            Assert.DoesNotContain("      Not Verified: Model Number = RMLAAAAAAAAAAAA", lines);
            File.Delete("NotKept.csv");
        }

        [Fact]
        public void CancelledSaveDialogEndsTheSaveJob()
        {
            JobServiceClass service = window.Get<JobServiceClass>("JobService");
            ListBox console = window.Get<ListBox>("listBoxConsole");
            // cancels the save dialog from within its modal loop
            Timer cancel = new Timer { Interval = 200, Enabled = true };
            cancel.Tick += (s, e) => { foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToArray()) f.Close(); };
            service.Save("RMCAAAAAAAAAAAA", "NewFile", new ParameterSetClass());
            JobClass job = service.Jobs.Last();
            try
            {
                MainWindow.Pump(() => !service.Jobs.Contains(job), 10);
                Assert.Equal("Cancelled", console.Items[console.Items.Count - 1]);
            }
            finally
            {
                // The timer is disposed so it cannot close dialogs in later tests. The job is
                // removed in case it never ended.
                cancel.Dispose();
                service.Jobs.Remove(job);
            }
        }

        [Fact]
        public void FilterTabFiltersTheSelectedTab()
        {
            JobServiceClass service = window.Get<JobServiceClass>("JobService");
            ListBox console = window.Get<ListBox>("listBoxConsole");
            // Empty filter arguments must still end the job with "List Filtered".
            service.FilterTab("", "");
            JobClass job = service.Jobs.Last();
            try
            {
                MainWindow.Pump(() => !service.Jobs.Contains(job), 10);
                Assert.Equal("      List Filtered", console.Items[console.Items.Count - 1]);
            }
            finally
            {
                service.Jobs.Remove(job);
            }
        }
    }
}
