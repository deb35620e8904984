/*
 * Checks the bus side wired the way the main window wires it. The polling engine is handed the
 * transaction manager's client, so anything queued on the manager is sent by that engine. The
 * constructor runs discovery over serial and Ethernet and waits until every device knows its
 * functions, classes, instances and members. Every test therefore starts from a fully discovered
 * device list. Run then sends one transaction to a named device and waits for its read callback.
 * Dispose stops the polling thread before the manager whose client it uses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Watlow.EZZone.Watbus.Connection;
using Xunit;

namespace ModbusEditor.Tests
{
    /// <summary>
    /// The bus side joined as Form1 joins it: transaction manager, polling engine sharing its
    /// client, discovery service feeding a device list, on the simulated devices.
    /// </summary>
    public class BusTests : IDisposable
    {
        /// <summary>
        /// Shared by every test: Run and the discovery service queue on it, and the polling engine
        /// sends from its client.
        /// </summary>
        readonly TransactionManagerClass manager = new TransactionManagerClass();
        readonly WatbusPollingEngine polling;
        readonly List<DeviceClass> devices = new List<DeviceClass>();

        public BusTests()
        {
            // StartDeviceDiscovery is given the current directory, so it is pointed at the test
            // output folder first.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            WatbusFactory.Init();
            polling = new WatbusPollingEngine();
            // Only through this shared client do requests queued on the manager reach a sending
            // engine.
            polling.Client = manager.WatbusClient;
            DiscoveryServiceClass discovery = new DiscoveryServiceClass();
            discovery.DevicesRef = devices;
            discovery.TransManagerRef = manager;
            discovery.ActionMessages = new Queue<string>();
            // Serial and Ethernet are both enabled, so discovery finds the serial zones and the
            // gateway at 127.0.0.1. The first test tells them apart by ConnectionType.
            PortSettingsClass settings = new PortSettingsClass { UseSerial = true, SerialPort = "COM7", UseEthernet = true };
            discovery.StartDeviceDiscovery(settings, Directory.GetCurrentDirectory());
            // If no device answered, All is true at once and the wait ends immediately. Tests then
            // fail in Device, where Single finds nothing.
            MainWindow.Pump(() => devices.All(d => d.FunctionsKnown && d.ClassesKnown
                && d.DiscoveredClasses.All(c => c.InstancesFound && c.MembersFound)), 30);
        }

        public void Dispose()
        {
            // The engine goes first because it works on the manager's client.
            polling.Terminate();
            manager.Terminate();
        }

        /// <summary>
        /// Single throws when no device, or more than one, of that type was discovered.
        /// </summary>
        DeviceClass Device(string type)
        {
            return devices.Single(d => d.Type == type);
        }

        /// <summary>
        /// Aims the transaction at the device's first connection and queues it on the manager. It
        /// waits up to 10 for the read callback, then returns the same transaction, whose
        /// PointsList the reply has filled.
        /// </summary>
        Transaction Run(Transaction t, DeviceClass device)
        {
            bool done = false;
            t.WatbusDevice = device.WatbusDevice;
            t.Connection = device.WatbusConnections[0];
            t.ReadCallback = x => done = true;
            manager.QueueRequest(t);
            MainWindow.Pump(() => done, 10);
            return t;
        }

        [Fact]
        public void DiscoveryFindsEachDeviceWithItsZoneClassesInstancesAndMembers()
        {
            // Equal compares sequences in order, so this also fixes the discovery order: serial
            // zones 1, 2, 3, then the Ethernet gateway at zone 16.
            Assert.Equal(new[] { "RMC 1 Watbus", "RMH 2 Watbus", "RML 3 Watbus", "RMAP 16 WatbusEthernet" },
                devices.Select(d => d.Type + " " + d.DeviceInfo.Zone + " " + d.ConnectionType));
            Assert.Equal("RMCAAAAAAAAAAAA", Device("RMC").DeviceInfo.ModelNumber);
            Assert.Equal("127.0.0.1", Device("RMAP").DeviceInfo.Location);

            ClassInfoClass input = Device("RMH").DiscoveredClasses.Single(c => c.ClassId == 4);
            Assert.Equal("Analog Input", input.Name);
            // Instance and member lists are byte arrays. This analog input class has instances 1
            // to 4 but only members 1 and 5.
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, input.InstanceList);
            Assert.Equal(new byte[] { 1, 5 }, input.MemberList);
            // Function lists are per device: the RMC offers ReadRandomAny and the RMH does not.
            Assert.Contains("ReadRandomAny", Device("RMC").DiscoveredFunctionsNames);
            Assert.DoesNotContain("ReadRandomAny", Device("RMH").DiscoveredFunctionsNames);
        }

        [Fact]
        public void ReadReturnsTheStoredValueWithItsNameAndType()
        {
            // ReadSingleNames also returns the name. Class 8, member 1, instance 2 of the RMC
            // gives "Set Point", data type 8 (FLOAT in the stub's enum), value 100 and access "1",
            // which is read/write.
            Transaction t = Run(new Transaction { Command = "ReadSingleNames", Class = 8, Member = 1, Instance = 2 }, Device("RMC"));
            CmiPoint point = t.PointsList.Single();
            Assert.Equal("Set Point", point.NameString);
            Assert.Equal(8, point.DataType);
            Assert.Equal(100f, point.FloatValue);
            Assert.Equal("1", point.Access);
        }

        [Fact]
        public void ModelNumberWrittenThroughTheDeviceIsWhatTheNextReadReturns()
        {
            DeviceClass device = Device("RMH");
            // SetModelNumber writes class 1, member 9; a separate ReadSingle of that member must
            // return the new text.
            device.SetModelNumber("RMHBBBBBBBBBBBB");
            Transaction t = Run(new Transaction { Command = "ReadSingle", Class = 1, Member = 9, Instance = 1 }, device);
            Assert.Equal("RMHBBBBBBBBBBBB", t.PointsList.Single().StringValue);
            // Puts back the model number that the other test classes look the RMH up by.
            device.SetModelNumber("RMHAAAAAAAAAAAA");
        }

        [Fact]
        public void WritesReportSuccessAndReadOnlyMembersRefuse()
        {
            DeviceClass gateway = Device("RMAP");
            // Both results arrive asynchronously in OutputConsole, so the test waits for two
            // lines. The save is expected to succeed and the enum write to a read-only member to
            // fail, in that order.
            gateway.SendSaveNonVolatile();
            gateway.GoWriteEnum(102, 11, 1, 106);
            MainWindow.Pump(() => gateway.OutputConsole.Count == 2, 10);
            Assert.Equal(new[] { "  Non-Volatile Save was successfully executed!", "  Enum write failed." }, gateway.OutputConsole);
        }

        [Fact]
        public void PriorityRequestIsSentAheadOfWaitingRequests()
        {
            DeviceClass device = Device("RML");
            // A private engine and client keep other requests out of this queue.
            WatbusPollingEngine engine = new WatbusPollingEngine();
            WatbusClientClass client = new WatbusClientClass();
            Transaction waiting = new Transaction { Command = "ReadSingle", Class = 7, Member = 1, Instance = 1 };
            Transaction priority = new Transaction { Command = "ReadSingle", Class = 7, Member = 1, Instance = 1, PriorityWrite = 1 };
            foreach (Transaction t in new[] { waiting, priority })
            {
                t.WatbusDevice = device.WatbusDevice;
                t.Connection = device.WatbusConnections[0];
            }
            // Both transactions are queued before the engine gets the client, so neither can go
            // out before the other is queued. The front insert therefore decides which is sent
            // first.
            client.AddToTxQueue(waiting);
            client.AddToTxQueueFront(priority);
            engine.Client = client;
            MainWindow.Pump(() => client.RxQueue.Count == 2, 10);
            engine.Terminate();
            // Same checks that the first response is the priority transaction object itself.
            Assert.Same(priority, client.GetNextResponse());
        }

        [Fact]
        public void RequestWaitsWhileItsDeviceHasNoRoomAndIsSentOnceItHas()
        {
            DeviceClass device = Device("RML");
            // SentQueueInfoList and SentQueueList share indexes. The device's queue is found by
            // its name, bus location and zone.
            int index = polling.SentQueueInfoList.FindIndex(i => i.DeviceName == device.WatbusDevice.name
                && i.DeviceLocation == device.WatbusDevice.busLocation && i.DeviceZone == device.WatbusDevice.zone);
            Queue<Transaction> sent = polling.SentQueueList[index];
            // The polling thread uses these queues, so they are changed under the same lock. A
            // hundred placeholder transactions leave the device no room.
            lock (polling.SentQueueList)
            {
                for (int i = 0; i < 100; i++)
                    sent.Enqueue(new Transaction());
            }
            bool done = false;
            manager.QueueRequest(new Transaction { Command = "ReadSingle", Class = 7, Member = 1, Instance = 1,
                WatbusDevice = device.WatbusDevice, Connection = device.WatbusConnections[0], ReadCallback = x => done = true });
            // After 300 ms the read must still be waiting.
            System.Threading.Thread.Sleep(300);
            Assert.False(done);
            lock (polling.SentQueueList)
            {
                // Emptying the queue gives the device room again, and the waiting read must then
                // complete.
                sent.Clear();
            }
            MainWindow.Pump(() => done, 10);
        }

        [Fact]
        public void PollingStoppedBeforeItHasAClientEnds()
        {
            // The engine is stopped without ever receiving a client; its thread must still exit.
            WatbusPollingEngine engine = new WatbusPollingEngine();
            engine.Stop();
            MainWindow.Pump(() => engine.ThreadExitedMetric, 5);
        }

        [Fact]
        public void DiscoveryReachesADeviceBehindMoreThanTwentyOneDiscoveredOnes()
        {
            // 22 devices already know their classes and functions; the 23rd knows neither.
            List<DeviceClass> list = Enumerable.Range(0, 22).Select(i => new DeviceClass { ClassesKnown = true, FunctionsKnown = true }).ToList();
            DeviceClass last = new DeviceClass();
            list.Add(last);
            list.ForEach(d => d.TransManagerRef = manager);
            // Given only the list, the service must still get past the first 22 and request the
            // last one's classes through the manager each device holds.
            new DiscoveryServiceClass { DevicesRef = list };
            MainWindow.Pump(() => last.ClassesRequested, 5);
        }

        [Fact]
        public void ModbusDecoderListIsComputedFromTheDeviceClasses()
        {
            DeviceClass device = Device("RML");
            new OnLineParamEditorClass().GetModbusDecoder(device);
            MainWindow.Pump(() => device.ModbusDiscoveryComplete, 10);
            // The decoder has class 1 at register 0 with 98 registers per instance, and class 7 at
            // register 98 with 4.
            Assert.Equal(new[] { "1 0 98", "7 98 4" }, device.ModbusDecoderList.Select(r => r.ClassId + " " + r.Base + " " + r.Size));
            Assert.Equal(new[] { 1, 7 }, device.ModbusClasses);
        }
    }
}
