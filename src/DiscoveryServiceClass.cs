/*
 * Discovers Watbus networks and devices over serial, USB and Ethernet, and fills a shared device
 * list that the caller supplies. Each discovery call opens a connection for a location, subscribes
 * that interface's join handlers, and asks the bus for three device types. Each join handler
 * checks DevicesRef for a device with the same connection type, model and serial number, builds a
 * DeviceClass whose Type is derived from the model number, and appends it under DevicesRef's lock.
 * A WinForms timer then walks DevicesRef every 100 ms and moves each device through its class,
 * function, instance and member requests. DevicesRef, TransManagerRef and ActionMessages are set
 * from outside, and "DeviceTreeRefresh" is queued after listing networks and after each join.
 */
using System;
using System.Collections.Generic;
using Watlow.EZZone.Watbus;
using Watlow.EZZone.Watbus.Connection;
using System.Threading;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows.Forms;

namespace ModbusEditor
{
    public class DiscoveryServiceClass
    {
        /// <summary>
        /// One NetworkClass per Watbus interface, rebuilt from scratch by
        /// DiscoverNetworksAndDevices; the Get*Details methods search it.
        /// </summary>
        public List<NetworkClass> System;
        public ObjectSet ObjectRef;
        /// <summary>
        /// Optional outgoing message queue; every enqueue is guarded by a null check, so leaving it
        /// unset only silences refresh notices.
        /// </summary>
        public Queue<string> ActionMessages;
        public List<WatbusEtherNode> AddNodes;
        /// <summary>
        /// Filter for Ethernet joins: entries containing '*' are part-number patterns, and all
        /// other entries are compared to the device's bus location.
        /// </summary>
        public List<WatbusEtherNode> RemoveNodes;
        /// <summary>
        /// Shared with the rest of the program and never created here; it is also the lock object
        /// for every read and write in this class, so it must not be null once the timer ticks.
        /// </summary>
        public List<DeviceClass> DevicesRef;
        /// <summary>
        /// Handed to each newly created DeviceClass so its requests go through the same transaction
        /// manager.
        /// </summary>
        public TransactionManagerClass TransManagerRef;
        public List<System.Net.NetworkInformation.NetworkInterface> NetworkAdapterList;
        /// <summary>
        /// Extra model-number prefix that is classified as "RMAP", alongside "RMAP", "AT" and
        /// "RMA2".
        /// </summary>
        public string CustomDeviceName = "XXXX";
        /// <summary>
        /// Pairs of (third colon-separated field of a USB location's description, location string);
        /// appended on every USB discovery and never cleared here, so repeated discovery can add
        /// duplicate pairs.
        /// </summary>
        public List<Tuple<string, string>> UsbLocationSerialNumbers;
        /// <summary>
        /// A Forms timer raises Tick on the thread that runs the message loop, so ticks never
        /// overlap one another, but join events may still arrive on other threads, which is why the
        /// tick locks DevicesRef.
        /// </summary>
        private System.Windows.Forms.Timer DetailFinderTimer;

        /// <summary>
        /// The timer is enabled here, before any caller can assign DevicesRef, so DevicesRef has to
        /// be set before the first tick about 100 ms later; lock on a null reference throws.
        /// </summary>
        public DiscoveryServiceClass()
        {
            System = new List<NetworkClass>();
            AddNodes = new List<WatbusEtherNode>();
            RemoveNodes = new List<WatbusEtherNode>();
            NetworkAdapterList = new List<NetworkInterface>();

            //start timer to find all watlow discovered device objects
            DetailFinderTimer = new System.Windows.Forms.Timer();
            DetailFinderTimer.Interval = 100;
            DetailFinderTimer.Tick += new EventHandler(DetailFinderTimer_Tick);
            DetailFinderTimer.Enabled = true;

            UsbLocationSerialNumbers = new List<Tuple<string, string>>();
        }

        /// <summary>
        /// Advances every device one step per tick: first its class list, then its function list,
        /// then, once classes are known, the instance and member lists of each class. Each step
        /// sets a Requested flag, either here or inside the DeviceClass call, so it is sent once
        /// while the reply is pending. A device whose classes were requested but are not yet known,
        /// and whose functions are known or requested, counts toward the limit but gets nothing
        /// sent until its class list arrives.
        /// </summary>
        private void DetailFinderTimer_Tick(object sender, EventArgs e)
        {
            // c counts only devices that still need work; cmax caps the count, as the comment
            // below traces.
            int c = 0;
            int cmax = 20;

            lock (DevicesRef)
            {
                foreach (DeviceClass device in DevicesRef)
                {
                    // Visits at most 21 devices that still have a request to send per tick (c runs
                    // 0 to 21 before the break), so one 100 ms tick only issues a bounded burst of
                    // requests; later devices wait for a tick where earlier ones no longer need
                    // work. Devices with nothing left to request are passed over uncounted.
                    if ((device.ClassesKnown || device.ClassesRequested) && (device.FunctionsKnown || device.FunctionsRequested)
                        && device.DiscoveredClasses.All(i => (i.InstanceList.Count > 0 || i.InstancesRequested) && (i.MemberList.Count > 0 || i.MembersRequested))) continue;
                    if (c++ > cmax) break;
                    // The else-if chain sends at most one of class list or function list per
                    // device per tick, so the function request waits at least one tick after the
                    // class request.
                    if (!device.ClassesKnown && !device.ClassesRequested)
                    {
                        device.RequestClassList();
                    }
                    else if (!device.FunctionsKnown && !device.FunctionsRequested)
                    {
                        device.RequestFunctionList();
                    }
                    else if (device.ClassesKnown)
                    {
                        foreach (ClassInfoClass info in device.DiscoveredClasses)
                        {
                            if (info.InstanceList.Count == 0 && !info.InstancesRequested)
                            {
                                // The flag is set before the request so that the test above treats
                                // the class as handled even if the reply is an empty list; without
                                // it, an empty reply would cause a resend on every tick.
                                info.InstancesRequested = true;
                                // The list is replaced with a fresh empty one, so the reply
                                // handler fills a list that belongs to this request.
                                info.InstanceList = new List<byte>();
                                device.RequestInstanceList(info.ClassId);
                            }

                            // Instances and members are checked independently, so a class can have
                            // both requests sent in the same tick.
                            if (info.MemberList.Count == 0 && !info.MembersRequested)
                            {
                                info.MembersRequested = true;
                                info.MemberList = new List<byte>();
                                device.RequestMemberList(info.ClassId);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears System and adds one NetworkClass for each interface the factory reports, each
        /// holding that interface's available locations; devices are not touched.
        /// </summary>
        public void DiscoverNetworksAndDevices()
        {
            //clear existing device lists
            System.Clear();

            //get list of available interfaces and locations
            List<WatbusInterface> available = WatbusFactory.AvailableInterfaces();

            NetworkClass newNetwork;
            foreach (WatbusInterface wbi in available)
            {
                newNetwork = new NetworkClass();
                newNetwork.Interface = wbi;

                // Locations are read per interface at this moment; a location that appears later
                // is not added until this method runs again.
                newNetwork.Locations = WatbusFactory.AvailableLocations(wbi.Interface);
               
                //ADD network to system list
                System.Add(newNetwork);
            }

            if (ActionMessages != null) ActionMessages.Enqueue("DeviceTreeRefresh");
        }

        /// <summary>
        /// Runs discovery for each interface enabled in Settings, in the order serial, USB,
        /// Ethernet. Devices arrive later through the join handlers, not as a return value.
        /// </summary>
        public void StartDeviceDiscovery(PortSettingsClass Settings, string startingDir)
        {
            if (Settings.UseSerial)
            {
                // TrimStart removes any leading run of the letters C, O and M, not the exact
                // prefix; "COM3" gives "3" as the location, and the full port name is kept as the
                // description.
                WatbusLocation newLocation = new WatbusLocation(InterfaceType.Serial, Settings.SerialPort.TrimStart(new char[] { 'C', 'O', 'M' }), Settings.SerialPort, "", "");
                FindAllSerialDevices(newLocation);
            }

            if (Settings.UseUSB)
            {
                List<WatbusLocation> NewList = WatbusFactory.AvailableLocations(InterfaceType.UsbAcquire);
                if (NewList.Count > 0)
                {
                    foreach (WatbusLocation w in NewList)
                    {
                        try
                        {
                            // Example: a description "A:B: 1234 " splits into three fields, and
                            // fields[2].Trim() gives "1234". A description with fewer than three
                            // fields records nothing, and any exception is swallowed, so USB
                            // discovery still runs for that location.
                            string[] fields = w.Description.Split(':');
                            if (fields.Count() > 2)
                            {
                                Tuple<string, string> DeviceLocation = new Tuple<string, string>(fields[2].Trim(), w.Location);
                                UsbLocationSerialNumbers.Add(DeviceLocation);
                            }
                        }
                        catch
                        {
                        }

                        FindAllUsbDevices(w);
                    }
                }
            }

            if (Settings.UseEthernet)
            {
                List<WatbusLocation> NewList = WatbusFactory.AvailableLocations(InterfaceType.Ethernet); 
                if (NewList.Count > 0)
                {
                    foreach (WatbusLocation w in NewList)
                    {
                        // Ethernet locations are probed with 50 ms between them, then the whole
                        // list is probed again after 2 s; devices that join on both passes are
                        // skipped by EtherNet_DeviceJoinedBus's duplicate check. These sleeps
                        // block the calling thread for at least 2 s.
                        Thread.Sleep(50);
                        FindAllEtherNetDevices(w);
                    }
                }

                Thread.Sleep(2000);
                if (NewList.Count > 0)
                {
                    foreach (WatbusLocation w in NewList)
                    {
                        Thread.Sleep(50);
                        FindAllEtherNetDevices(w);
                    }
                }
            }
        }

        private void ManageEthernetList(string startingDir)
        {
            List<WatbusLocation> NewList = WatbusFactory.AvailableLocations(InterfaceType.Ethernet); 
        }

        /// <summary>
        /// Opens a Watbus connection for a serial location. Handlers are attached and discovery is
        /// started only when the connection reports open; otherwise nothing is subscribed and no
        /// device from this location can join.
        /// </summary>
        public void FindAllSerialDevices(WatbusLocation Location)
        {
            IWatbusData inter = WatbusFactory.GetWatbusConnection(Location);
            if (inter.IsOpen())
            {
                inter.DeviceJoinedBus += new WatbusEventHandler(Serial_DeviceJoinedBus);
                inter.DeviceLeftBus += new WatbusEventHandler(Serial_DeviceLeftBus);
                inter.BusClosed += new WatbusEventHandler(Serial_BusClosed);
                // Handlers are attached before DiscoverDevices, so join events raised during
                // discovery reach Serial_DeviceJoinedBus. Three calls are made, one per device
                // type, each with its own numeric bounds.
                inter.DiscoverDevices(DeviceType.Still, 1, 17);
                inter.DiscoverDevices(DeviceType.Limit, 1, 8);

                inter.DiscoverDevices(DeviceType.Instrument, 1, 4);
            }
            else
            {
                inter = null;
            }
        }

        /// <summary>
        /// Same sequence as FindAllSerialDevices, but the joins go to Usb_DeviceJoinedBus, which
        /// tags devices "WatbusUSB".
        /// </summary>
        public void FindAllUsbDevices(WatbusLocation Location)
        {
            IWatbusData inter = WatbusFactory.GetWatbusConnection(Location);
            if (inter.IsOpen())
            {
                inter.DeviceJoinedBus += new WatbusEventHandler(Usb_DeviceJoinedBus);
                inter.DeviceLeftBus += new WatbusEventHandler(Usb_DeviceLeftBus);
                inter.BusClosed += new WatbusEventHandler(Usb_BusClosed);
                inter.DiscoverDevices(DeviceType.Still, 1, 17);
                inter.DiscoverDevices(DeviceType.Limit, 1, 8);
                inter.DiscoverDevices(DeviceType.Instrument, 1, 4);
            }
            else
            {
                inter = null;
            }
        }

        /// <summary>
        /// Same sequence again for one Ethernet location; the joins go through
        /// EtherNet_DeviceJoinedBus and its remove-list filters.
        /// </summary>
        public void FindAllEtherNetDevices(WatbusLocation Location)
        {
            IWatbusData inter = WatbusFactory.GetWatbusConnection(Location);
            if (inter.IsOpen())
            {
                inter.DeviceJoinedBus += new WatbusEventHandler(EtherNet_DeviceJoinedBus);
                inter.DeviceLeftBus += new WatbusEventHandler(EtherNet_DeviceLeftBus);
                inter.BusClosed += new WatbusEventHandler(EtherNet_BusClosed);
                inter.DiscoverDevices(DeviceType.Still, 1, 17);
                inter.DiscoverDevices(DeviceType.Limit, 1, 8);
                inter.DiscoverDevices(DeviceType.Instrument, 1, 4);
            }
            else
            {
                inter = null;
            }
        }

        /// <summary>
        /// Adds a serial device unless one with connection type "Watbus" and the same model and
        /// serial number is already listed. The lookup and the add use separate lock sections.
        /// </summary>
        private void Serial_DeviceJoinedBus(object o, WatbusEventArgs e)
        {
            bool DeviceFound = false;
            lock (DevicesRef)
            {
                foreach (DeviceClass d in DevicesRef)
                {
                    // Matching needs all three fields, so the same model and serial seen over USB
                    // or Ethernet counts as a different device.
                    if (d.ConnectionType == "Watbus" && d.DeviceInfo.ModelNumber == e.partNumber && d.DeviceInfo.SerialNumber == e.serialNumber.ToString())
                    {
                        DeviceFound = true;
                    }
                }
            }

            if (!DeviceFound)
            {
                DeviceClass device = new DeviceClass();
                device.ConnectionType = "Watbus";
                device.DeviceInfo.ModelNumber = e.partNumber;
                device.DeviceInfo.SerialNumber = e.serialNumber.ToString();
                device.DeviceInfo.Name = e.name;
                device.DeviceInfo.FirmwareVersion = string.Format("{0}.{1}.{2}", e.releaseVersion, e.prototypeVersion, e.buildNumber);
                device.DeviceInfo.Zone = (byte)e.zone;

                // The order of tests matters: "RMAP" and "RMA2" are tested before the plain "RMA"
                // prefix, or they would be typed "RMA". Any model starting with "AT" or
                // CustomDeviceName is also typed "RMAP".
                if (device.DeviceInfo.ModelNumber.StartsWith("RMAP") ||
                    device.DeviceInfo.ModelNumber.StartsWith("AT") ||
                    device.DeviceInfo.ModelNumber.StartsWith(CustomDeviceName) ||
                    device.DeviceInfo.ModelNumber.StartsWith("RMA2"))
                {
                    device.Type = "RMAP";
                }
                else if (device.DeviceInfo.ModelNumber.StartsWith("RMA"))
                {
                    device.Type = "RMA";
                }
                else
                {
                    // Otherwise the first three characters become the Type, e.g. "PM6C1..." gives
                    // "PM6". Substring throws if the model number is shorter than three
                    // characters.
                    device.Type = device.DeviceInfo.ModelNumber.Substring(0, 3);
                }

                // Two-letter families collapse to one type: "PM6" becomes "PMx", and any Type
                // starting with "ST" becomes "STx".
                if (device.Type[0] == 'S' && device.Type[1] == 'T') device.Type = "STx";
                if (device.Type[0] == 'P' && device.Type[1] == 'M') device.Type = "PMx";

                device.WatbusDevice = e;
                // The sending connection is stored through an as-cast, so a sender that does not
                // implement IWatbusComplete adds a null entry.
                device.WatbusConnections.Add(o as IWatbusComplete);
                device.TransManagerRef = TransManagerRef;

                // Leaving ClassesKnown false puts the device at the first step of
                // DetailFinderTimer_Tick's request chain. Unlike the USB and Ethernet handlers,
                // this one does not set Location or FunctionsKnown.
                device.ClassesKnown = false;

                lock (DevicesRef)
                {
                    DevicesRef.Add(device);
                }
            }

            // The refresh notice is queued even when the device was a duplicate and nothing was
            // added.
            if (ActionMessages != null) ActionMessages.Enqueue("DeviceTreeRefresh");
        }
        private void Serial_DeviceLeftBus(object o, WatbusEventArgs e)
        { }
        private void Serial_BusClosed(object o, WatbusEventArgs e)
        { }

        /// <summary>
        /// Same steps as the serial handler, tagged "WatbusUSB"; it also records the bus location
        /// and stops scanning at the first match.
        /// </summary>
        private void Usb_DeviceJoinedBus(object o, WatbusEventArgs e)
        {
            bool DeviceFound = false;
            lock (DevicesRef)
            {
                foreach (DeviceClass d in DevicesRef)
                {
                    if (d.ConnectionType == "WatbusUSB" && d.DeviceInfo.ModelNumber == e.partNumber && d.DeviceInfo.SerialNumber == e.serialNumber.ToString())
                    {
                        DeviceFound = true;
                        break;
                    }
                }
            }

            if (!DeviceFound)
            {
                DeviceClass device = new DeviceClass();
                device.ConnectionType = "WatbusUSB";
                device.DeviceInfo.ModelNumber = e.partNumber;
                device.DeviceInfo.SerialNumber = e.serialNumber.ToString();
                device.DeviceInfo.Name = e.name;
                device.DeviceInfo.FirmwareVersion = string.Format("{0}.{1}.{2}", e.releaseVersion, e.prototypeVersion, e.buildNumber);
                device.DeviceInfo.Zone = (byte)e.zone;
                device.DeviceInfo.Location = e.busLocation;

                if (device.DeviceInfo.ModelNumber.StartsWith("RMAP") ||
                    device.DeviceInfo.ModelNumber.StartsWith("AT") ||
                    device.DeviceInfo.ModelNumber.StartsWith(CustomDeviceName) ||
                    device.DeviceInfo.ModelNumber.StartsWith("RMA2"))
                {
                    device.Type = "RMAP";
                }
                else if (device.DeviceInfo.ModelNumber.StartsWith("RMA"))
                {
                    device.Type = "RMA";
                }
                else
                {
                    device.Type = device.DeviceInfo.ModelNumber.Substring(0, 3);
                }

                if (device.Type[0] == 'S' && device.Type[1] == 'T') device.Type = "STx";
                if (device.Type[0] == 'P' && device.Type[1] == 'M') device.Type = "PMx";

                device.WatbusDevice = e;
                device.WatbusConnections.Add(o as IWatbusComplete);
                device.TransManagerRef = TransManagerRef;

                device.ClassesKnown = false;
                device.FunctionsKnown = false;

                lock (DevicesRef)
                {
                    DevicesRef.Add(device);
                }
            }

            if (ActionMessages != null) ActionMessages.Enqueue("DeviceTreeRefresh");
        }
        private void Usb_DeviceLeftBus(object o, WatbusEventArgs e)
        { }
        private void Usb_BusClosed(object o, WatbusEventArgs e)
        { }

        /// <summary>
        /// Ethernet joins are filtered before the duplicate check: any part number starting with
        /// "F4T", any part number matching a wildcard remove entry, and any bus location listed
        /// exactly in RemoveNodes all return without queuing a refresh.
        /// </summary>
        private void EtherNet_DeviceJoinedBus(object o, WatbusEventArgs e)
        {
            bool DeviceFound = false;

            if (e.partNumber.StartsWith("F4T"))
            {
                return;
            }

            if (IsPartNumberOnRemoveList(e.partNumber))
            {
                //don't add the device if its part number is on the list
                return;
            }

            if (IsIpAddressOnRemoveList(e.busLocation))
            {
                //don't add the device if its ip address is on the list
                return;
            }

            lock (DevicesRef)
            {
                foreach (DeviceClass d in DevicesRef)
                {
                    if (d.ConnectionType == "WatbusEthernet" && d.DeviceInfo.ModelNumber == e.partNumber && d.DeviceInfo.SerialNumber == e.serialNumber.ToString())
                    {
                        DeviceFound = true;
                        break;
                    }
                }
            }

            if (!DeviceFound)
            {
                DeviceClass device = new DeviceClass();
                device.ConnectionType = "WatbusEthernet";
                device.DeviceInfo.ModelNumber = e.partNumber;
                device.DeviceInfo.SerialNumber = e.serialNumber.ToString();
                device.DeviceInfo.Name = e.name;
                device.DeviceInfo.FirmwareVersion = string.Format("{0}.{1}.{2}", e.releaseVersion, e.prototypeVersion, e.buildNumber);
                device.DeviceInfo.Zone = (byte)e.zone;
                device.DeviceInfo.Location = e.busLocation;

                if (device.DeviceInfo.ModelNumber.StartsWith("RMAP") ||
                    device.DeviceInfo.ModelNumber.StartsWith("AT") ||
                    device.DeviceInfo.ModelNumber.StartsWith(CustomDeviceName) ||
                    device.DeviceInfo.ModelNumber.StartsWith("RMA2"))
                {
                    device.Type = "RMAP";
                }
                else if (device.DeviceInfo.ModelNumber.StartsWith("RMA"))
                {
                    device.Type = "RMA";
                }
                else
                {
                    device.Type = device.DeviceInfo.ModelNumber.Substring(0, 3);
                }

                if (device.Type[0] == 'S' && device.Type[1] == 'T') device.Type = "STx";
                if (device.Type[0] == 'P' && device.Type[1] == 'M') device.Type = "PMx";

                device.WatbusDevice = e;
                device.WatbusConnections.Add(o as IWatbusComplete);
                device.TransManagerRef = TransManagerRef;

                device.ClassesKnown = false;
                device.FunctionsKnown = false;

                lock (DevicesRef)
                {
                    DevicesRef.Add(device);
                }
            }

            if (ActionMessages != null) ActionMessages.Enqueue("DeviceTreeRefresh");
        }

        /// <summary>
        /// Only entries containing '*' count here. The stars are removed and the rest must appear
        /// anywhere in the model number, not just at its start: "*PM*" becomes "PM" and matches
        /// "EZPM1". An entry of just "*" becomes "", which every model number contains, so it
        /// blocks all Ethernet devices.
        /// </summary>
        private bool IsPartNumberOnRemoveList(string ModelNumber)
        {
            foreach (WatbusEtherNode w in RemoveNodes)
            {
                if (w.Address.Contains("*"))
                {
                    string TempCheck = w.Address.Replace("*", "");
                    if (ModelNumber.Contains(TempCheck))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// An exact, case-sensitive match of the whole address string; wildcard entries match only
        /// if the address literally equals them.
        /// </summary>
        private bool IsIpAddressOnRemoveList(string IpAddress)
        {
            foreach (WatbusEtherNode w in RemoveNodes)
            {
                if (IpAddress == w.Address)
                {
                    return true;
                }
            }
            return false;
        }

        private void EtherNet_DeviceLeftBus(object o, WatbusEventArgs e)
        { }
        private void EtherNet_BusClosed(object o, WatbusEventArgs e)
        { }

        /// <summary>
        /// Returns the first match in list order, or null when none matches; it takes DevicesRef's
        /// lock, as the join handlers that add to it do.
        /// </summary>
        public DeviceClass FindDeviceByModelNumber(string ModelNumber)
        {
            lock (DevicesRef)
            {
                foreach (DeviceClass d in DevicesRef)
                {
                    if (d.DeviceInfo.ModelNumber == ModelNumber) return d;
                }
            }

            return null;
        }

        /// <summary>
        /// Compares the derived Type such as "STx", "PMx", "RMA" or "RMAP", so any of several
        /// devices of one family may be returned, whichever is first in the list.
        /// </summary>
        public DeviceClass FindDeviceByType(string Type)
        {
            lock (DevicesRef)
            {
                foreach (DeviceClass d in DevicesRef)
                {
                    if (d.Type == Type) return d;
                }
            }

            return null;
        }

        /// <summary>
        /// Connection must be one of the tags set by the join handlers ("Watbus", "WatbusUSB",
        /// "WatbusEthernet") for any match; the zone alone is not unique across interfaces.
        /// </summary>
        public DeviceClass FindDeviceByZone(byte Zone, string Connection)
        {
            lock (DevicesRef)
            {
                foreach (DeviceClass d in DevicesRef)
                {
                    if (d.ConnectionType == Connection && d.DeviceInfo.Zone == Zone) return d;
                }
            }

            return null;
        }
        
        /// <summary>
        /// Each of these three lookups returns the first NetworkClass whose interface type matches,
        /// or null if DiscoverNetworksAndDevices has not run or found none. System is read without
        /// a lock.
        /// </summary>
        public NetworkClass GetSerialDetails()
        {
            foreach (NetworkClass n in System)
            {
                if (n.Interface.Interface == InterfaceType.Serial) return n;
            }

            return null;
        }

        public NetworkClass GetEthernetDetails()
        {
            foreach (NetworkClass n in System)
            {
                if (n.Interface.Interface == InterfaceType.Ethernet) return n;
            }

            return null;
        }

        public NetworkClass GetUSBDetails()
        {
            foreach (NetworkClass n in System)
            {
                if (n.Interface.Interface == InterfaceType.UsbAcquire) return n;
            }

            return null;
        }
    }

    /// <summary>
    /// Identity and addressing data for one device. The join handlers fill it through the
    /// parameterless constructor, so WatbusAddress and HardwareId stay zero on that path.
    /// </summary>
    public class DeviceInfoClass
    {
        public byte Zone;
        public byte WatbusAddress;
        public byte Loops;
        public byte OpticalInputs;
        public string CommPort;
        public string ModelNumber;
        public string SerialNumber;
        public string Name;
        public string FirmwareVersion;
        public string Location;
        public string HardwareIdString;
        public int HardwareId;

        public DeviceInfoClass() { }

        /// <summary>
        /// WatbusAddress is the zone plus a per-type offset: Still adds 15 (zone 1 gives 16) and
        /// Limit adds 3 (zone 1 gives 4). The byte cast wraps, so zone 241 on a Still device gives
        /// 0. Any other device type, including Instrument, throws NotImplementedException.
        /// </summary>
        public DeviceInfoClass(WatbusEventArgs WatbusDevice)
        {
            switch (WatbusDevice.deviceType)
            {
                case DeviceType.Still:
                    WatbusAddress = (byte)(WatbusDevice.zone + 15);
                    break;
                case DeviceType.Limit:
                    WatbusAddress = (byte)(WatbusDevice.zone + 3);
                    break;
                default:
                    throw new NotImplementedException(string.Format("Device type {0} not implemented", WatbusDevice.deviceType));
            }

            ModelNumber = WatbusDevice.partNumber;
            SerialNumber = WatbusDevice.serialNumber.ToString();
            Name = WatbusDevice.name;
            FirmwareVersion = string.Format("{0}.{1}.{2}", WatbusDevice.releaseVersion, WatbusDevice.prototypeVersion, WatbusDevice.buildNumber);
            Zone = (byte)WatbusDevice.zone;
            HardwareId = WatbusDevice.hardwareId;
            HardwareIdString = HardwareId.ToString();
        }
    }

    /// <summary>
    /// Per-class discovery state that DetailFinderTimer_Tick reads and updates. An empty list
    /// together with a false Requested flag means that list still has to be asked for.
    /// </summary>
    public class ClassInfoClass
    {
        public byte ClassId;
        public string Name;
        public bool InstancesRequested;
        public bool InstancesFound;
        public bool MembersRequested;
        public bool MembersFound;
        public List<byte> InstanceList;
        public List<byte> MemberList;
        /// <summary>
        /// Position of the class among its device's classes when the on-line tree was built; the
        /// member nodes carry it as ModbusGridInfo.ClassTreeIndex.
        /// </summary>
        public int WatbusClassTreeIndex;

        /// <summary>
        /// Starting with both flags false and empty lists makes every new class eligible for both
        /// instance and member requests on the next tick.
        /// </summary>
        public ClassInfoClass()
        {
            InstancesRequested = false;
            MembersRequested = false;
            InstanceList = new List<byte>();
            MemberList = new List<byte>();
        }
    }
}
