// Stand-in for the bus library's connection side (namespace Watlow.EZZone.Watbus.Connection):
// the factory, the interfaces and locations, and the connection that serves the program's
// requests from the simulated devices of SimulatedDevices.txt.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Watlow.EZZone.Watbus.Connection
{
    public enum InterfaceType { Serial, UsbAcquire, Ethernet }

    public delegate void WatbusEventHandler(object sender, WatbusEventArgs e);

    /// <summary>One physical interface of the PC.</summary>
    public class WatbusInterface
    {
        public InterfaceType Interface;
    }

    /// <summary>A port or endpoint of an interface.</summary>
    public class WatbusLocation
    {
        public WatbusLocation(InterfaceType iface, string address, string description, string location, string details)
        {
            Interface = iface;
            Address = address;
            Description = description;
            Location = location;
            Details = details;
        }

        public InterfaceType Interface { get; private set; }
        public string Address { get; private set; }
        public string Description { get; private set; }
        public string Location { get; private set; }
        public string Details { get; private set; }
    }

    public static class WatbusFactory
    {
        static readonly Dictionary<string, WatbusConnection> connections = new Dictionary<string, WatbusConnection>();

        /// <summary>Loads the simulated network once; open connections stay as they are.</summary>
        public static void Init()
        {
            SimulatedBus.Load();
        }

        public static List<WatbusInterface> AvailableInterfaces()
        {
            return SimulatedBus.Load().Interfaces().Select(i => new WatbusInterface { Interface = i }).ToList();
        }

        public static List<WatbusLocation> AvailableLocations(InterfaceType iface)
        {
            return SimulatedBus.Load().Locations(iface);
        }

        /// <summary>Opens the connection of a location, or hands back the one already open.</summary>
        public static IWatbusData GetWatbusConnection(WatbusLocation location)
        {
            string key = location.Interface + ":" + (location.Interface == InterfaceType.Serial ? location.Description : location.Location);
            lock (connections)
            {
                WatbusConnection connection;
                if (!connections.TryGetValue(key, out connection))
                {
                    connection = new WatbusConnection(location, SimulatedBus.Load());
                    connections.Add(key, connection);
                }
                return connection;
            }
        }
    }

    public interface IWatbusComplete
    {
        void DiscoverClasses(DeviceType deviceType, int zone, DeviceClassesResponse response, int uniqueId);
        void DiscoverFunctions(DeviceType deviceType, int zone, DiscoverFunctionsResponse response, int uniqueId);
        void DiscoverInstances(DeviceType deviceType, int zone, int classId, ClassInstanceResponse response, int uniqueId);
        void DiscoverMembers(DeviceType deviceType, int zone, int classId, ClassMembersResponse response, int uniqueId);
        void GetValue(DeviceType deviceType, int zone, int classId, int instance, int member, eTemperatureUnits units, GetSetValueResponse response, int uniqueId);
        void GetValue(DeviceType deviceType, int zone, int classId, int instance, int member, eTemperatureUnits units, GetAllAttributesResponse response, int uniqueId);
        void GetClass(DeviceType deviceType, int zone, int classId, int instance, eTemperatureUnits units, GetAllValueResponse response, int uniqueId);
        void GetRandomAttributes(DeviceType deviceType, int zone, List<Cmi> cmiList, List<AttributeId> attributes, eTemperatureUnits units, GetMultipleAttributesResponse response, int uniqueId);
        void GetList(DeviceType deviceType, int zone, eListId listId, GetListResponse response, int uniqueId);
        void SetValue(DeviceType deviceType, int zone, int classId, int instance, int member, DataRepresentation representation, long value, eTemperatureUnits units, GetSetValueResponse response, int uniqueId);
        void SetValue(DeviceType deviceType, int zone, int classId, int instance, int member, float value, eTemperatureUnits units, GetSetValueResponse response, int uniqueId);
        void SetValue(DeviceType deviceType, int zone, int classId, int instance, int member, string value, eTemperatureUnits units, GetSetValueResponse response, int uniqueId);
        void SetValue(DeviceType deviceType, int zone, int classId, int instance, int member, Cmi value, eTemperatureUnits units, GetSetValueResponse response, int uniqueId);
        void SetRandomValues(DeviceType deviceType, int zone, List<WatbusAttributes> items, eTemperatureUnits units, SetRandomValuesResponse response, int uniqueId);
        void EraseCustomDefaults(DeviceType deviceType, int zone, WriteFileResponse response, int uniqueId);
        void WriteCustomDefaults(DeviceType deviceType, int zone, List<WatbusAttributes> items, WriteFileResponse response, int uniqueId);
        void WriteFile(DeviceType deviceType, int zone, byte fileInstance, byte bankId, ushort fileOffset, ushort fileLength, string fileName, byte[] fileData, WriteFileResponse response, int uniqueId);
    }

    public interface IWatbusData : IWatbusComplete
    {
        bool IsOpen();
        void DiscoverDevices(DeviceType deviceType, int firstZone, int lastZone);
        event WatbusEventHandler DeviceJoinedBus;
        event WatbusEventHandler DeviceLeftBus;
        event WatbusEventHandler BusClosed;
    }

    /// <summary>
    /// One open link. Each request is answered exactly once, before the call returns, so the
    /// replies of a device come in the order of its requests. One line is printed per request.
    /// </summary>
    public class WatbusConnection : IWatbusData
    {
        readonly WatbusLocation location;
        readonly List<SimulatedDevice> devices;
        readonly object busLock = new object();

        internal WatbusConnection(WatbusLocation location, SimulatedBus bus)
        {
            this.location = location;
            devices = bus.DevicesOn(location);
        }

        public event WatbusEventHandler DeviceJoinedBus;
        public event WatbusEventHandler DeviceLeftBus;
        public event WatbusEventHandler BusClosed;

        public bool IsOpen()
        {
            return true;
        }

        public void DiscoverDevices(DeviceType deviceType, int firstZone, int lastZone)
        {
            List<SimulatedDevice> found;
            lock (busLock)
            {
                found = devices.Where(d => d.Args.deviceType == deviceType && d.Args.zone >= firstZone && d.Args.zone <= lastZone).ToList();
                Log(deviceType, 0, "DiscoverDevices " + firstZone + "-" + lastZone, found.Count + " found");
            }
            WatbusEventHandler joined = DeviceJoinedBus;
            if (joined != null)
            {
                foreach (SimulatedDevice d in found)
                    joined(this, d.Args);
            }
        }

        CallbackStatusInfo Status(int uniqueId, CallbackStatus status)
        {
            return new CallbackStatusInfo { UniqueId = uniqueId, Status = status, Connection = this };
        }

        void Log(DeviceType deviceType, int zone, string request, string result)
        {
            Console.WriteLine("watbus {0} {1} zone {2}: {3} -> {4}", location.Interface, location.Interface == InterfaceType.Serial ? location.Description : location.Location, zone, request, result);
        }

        /// <summary>Serves one request: finds the device and runs the work; a missing device
        /// gets NoResponse, a refusal (SimulatedDevice.Refused) gets Refused.</summary>
        void Serve(DeviceType deviceType, int zone, string request, Action<SimulatedDevice> work, Action<CallbackStatus> fail)
        {
            lock (busLock)
            {
                SimulatedDevice device = devices.FirstOrDefault(d => d.Args.deviceType == deviceType && d.Args.zone == zone);
                CallbackStatus status = CallbackStatus.Successfull;
                if (device == null)
                {
                    status = CallbackStatus.NoResponse;
                }
                else
                {
                    try
                    {
                        work(device);
                    }
                    catch (SimulatedDevice.Refused)
                    {
                        status = CallbackStatus.Refused;
                    }
                }
                Log(deviceType, zone, request, status.ToString());
                if (status != CallbackStatus.Successfull)
                    fail(status);
            }
        }

        public void DiscoverClasses(DeviceType deviceType, int zone, DeviceClassesResponse response, int uniqueId)
        {
            Serve(deviceType, zone, "DiscoverClasses",
                d => response(d.Classes.Keys.ToList(), Status(uniqueId, CallbackStatus.Successfull)),
                s => response(new List<int>(), Status(uniqueId, s)));
        }

        public void DiscoverFunctions(DeviceType deviceType, int zone, DiscoverFunctionsResponse response, int uniqueId)
        {
            Serve(deviceType, zone, "DiscoverFunctions",
                d => response(new List<int>(d.Functions), Status(uniqueId, CallbackStatus.Successfull)),
                s => response(new List<int>(), Status(uniqueId, s)));
        }

        public void DiscoverInstances(DeviceType deviceType, int zone, int classId, ClassInstanceResponse response, int uniqueId)
        {
            Serve(deviceType, zone, "DiscoverInstances " + classId,
                d => response(classId, new List<int>(d.Class(classId).Instances), Status(uniqueId, CallbackStatus.Successfull)),
                s => response(classId, new List<int>(), Status(uniqueId, s)));
        }

        public void DiscoverMembers(DeviceType deviceType, int zone, int classId, ClassMembersResponse response, int uniqueId)
        {
            Serve(deviceType, zone, "DiscoverMembers " + classId,
                d => response(classId, d.Class(classId).Members.Keys.ToList(), Status(uniqueId, CallbackStatus.Successfull)),
                s => response(classId, new List<int>(), Status(uniqueId, s)));
        }

        public void GetValue(DeviceType deviceType, int zone, int classId, int instance, int member, eTemperatureUnits units, GetSetValueResponse response, int uniqueId)
        {
            Serve(deviceType, zone, "GetValue " + classId + "/" + member + "/" + instance,
                d => response(d.Read(classId, member, instance, units), Status(uniqueId, CallbackStatus.Successfull)),
                s => response(null, Status(uniqueId, s)));
        }

        public void GetValue(DeviceType deviceType, int zone, int classId, int instance, int member, eTemperatureUnits units, GetAllAttributesResponse response, int uniqueId)
        {
            Serve(deviceType, zone, "GetValue (all attributes) " + classId + "/" + member + "/" + instance,
                d => response(d.Read(classId, member, instance, units), Status(uniqueId, CallbackStatus.Successfull)),
                s => response(null, Status(uniqueId, s)));
        }

        public void GetClass(DeviceType deviceType, int zone, int classId, int instance, eTemperatureUnits units, GetAllValueResponse response, int uniqueId)
        {
            Serve(deviceType, zone, "GetClass " + classId + "/" + instance,
                d =>
                {
                    Dictionary<int, WatbusAttributes> members = new Dictionary<int, WatbusAttributes>();
                    foreach (int member in d.Class(classId).Members.Keys)
                        members.Add(member, d.Read(classId, member, instance, units));
                    response(deviceType, zone, members, Status(uniqueId, CallbackStatus.Successfull));
                },
                s => response(deviceType, zone, new Dictionary<int, WatbusAttributes>(), Status(uniqueId, s)));
        }

        public void GetRandomAttributes(DeviceType deviceType, int zone, List<Cmi> cmiList, List<AttributeId> attributes, eTemperatureUnits units, GetMultipleAttributesResponse response, int uniqueId)
        {
            Serve(deviceType, zone, "GetRandomAttributes " + string.Join(" ", cmiList.Select(c => c.ClassId + "/" + c.MemberId + "/" + c.InstanceId)),
                d =>
                {
                    List<WatbusAttributes> values = new List<WatbusAttributes>();
                    foreach (Cmi c in cmiList)
                    {
                        WatbusAttributes a = d.Read(c.ClassId, c.MemberId, c.InstanceId, units);
                        if (!attributes.Contains(AttributeId.NAME_ID)) a.NameID = 0;
                        if (!attributes.Contains(AttributeId.ACCESS_ID)) a.Access = 0;
                        values.Add(a);
                    }
                    response(values, Status(uniqueId, CallbackStatus.Successfull));
                },
                s => response(new List<WatbusAttributes>(), Status(uniqueId, s)));
        }

        public void GetList(DeviceType deviceType, int zone, eListId listId, GetListResponse response, int uniqueId)
        {
            Serve(deviceType, zone, "GetList " + listId,
                d => response(listId, listId == eListId.list_Modbus ? d.ModbusList() : d.CipList(), Status(uniqueId, CallbackStatus.Successfull)),
                s => response(listId, new List<ListRecord>(), Status(uniqueId, s)));
        }

        void Write(DeviceType deviceType, int zone, int classId, int instance, int member, object value, eTemperatureUnits units, GetSetValueResponse response, int uniqueId)
        {
            Serve(deviceType, zone, "SetValue " + classId + "/" + member + "/" + instance + " = " + value,
                d =>
                {
                    d.Write(classId, member, instance, value, units);
                    response(d.Read(classId, member, instance, units), Status(uniqueId, CallbackStatus.Successfull));
                },
                s => response(null, Status(uniqueId, s)));
        }

        public void SetValue(DeviceType deviceType, int zone, int classId, int instance, int member, DataRepresentation representation, long value, eTemperatureUnits units, GetSetValueResponse response, int uniqueId)
        {
            Write(deviceType, zone, classId, instance, member, value, units, response, uniqueId);
        }

        public void SetValue(DeviceType deviceType, int zone, int classId, int instance, int member, float value, eTemperatureUnits units, GetSetValueResponse response, int uniqueId)
        {
            Write(deviceType, zone, classId, instance, member, value, units, response, uniqueId);
        }

        public void SetValue(DeviceType deviceType, int zone, int classId, int instance, int member, string value, eTemperatureUnits units, GetSetValueResponse response, int uniqueId)
        {
            Write(deviceType, zone, classId, instance, member, value, units, response, uniqueId);
        }

        public void SetValue(DeviceType deviceType, int zone, int classId, int instance, int member, Cmi value, eTemperatureUnits units, GetSetValueResponse response, int uniqueId)
        {
            Write(deviceType, zone, classId, instance, member, value, units, response, uniqueId);
        }

        /// <summary>Writes every item it can; the ones refused come back in the error list and
        /// make the whole reply a failure.</summary>
        public void SetRandomValues(DeviceType deviceType, int zone, List<WatbusAttributes> items, eTemperatureUnits units, SetRandomValuesResponse response, int uniqueId)
        {
            List<Cmi> errors = new List<Cmi>();
            Serve(deviceType, zone, "SetRandomValues " + items.Count + " items",
                d =>
                {
                    foreach (WatbusAttributes a in items)
                    {
                        try
                        {
                            d.Write(a.ClassId, a.MemberId, a.Instance, SimulatedDevice.ValueOf(a), units);
                        }
                        catch (SimulatedDevice.Refused)
                        {
                            errors.Add(new Cmi { ClassId = a.ClassId, MemberId = a.MemberId, InstanceId = a.Instance });
                        }
                    }
                    if (errors.Count > 0) throw new SimulatedDevice.Refused();
                    response(errors, Status(uniqueId, CallbackStatus.Successfull));
                },
                s => response(errors, Status(uniqueId, s)));
        }

        public void EraseCustomDefaults(DeviceType deviceType, int zone, WriteFileResponse response, int uniqueId)
        {
            Serve(deviceType, zone, "EraseCustomDefaults",
                d =>
                {
                    d.CustomDefaults.Clear();
                    response(0, 0, 0, 0, "", Status(uniqueId, CallbackStatus.Successfull));
                },
                s => response(0, 0, 0, 0, "", Status(uniqueId, s)));
        }

        public void WriteCustomDefaults(DeviceType deviceType, int zone, List<WatbusAttributes> items, WriteFileResponse response, int uniqueId)
        {
            Serve(deviceType, zone, "WriteCustomDefaults " + items.Count + " items",
                d =>
                {
                    d.CustomDefaults = new List<WatbusAttributes>(items);
                    response(0, 0, 0, 0, "", Status(uniqueId, CallbackStatus.Successfull));
                },
                s => response(0, 0, 0, 0, "", Status(uniqueId, s)));
        }

        public void WriteFile(DeviceType deviceType, int zone, byte fileInstance, byte bankId, ushort fileOffset, ushort fileLength, string fileName, byte[] fileData, WriteFileResponse response, int uniqueId)
        {
            Serve(deviceType, zone, "WriteFile " + fileName,
                d =>
                {
                    d.Files[fileName] = fileData;
                    response(fileInstance, bankId, fileOffset, fileLength, fileName, Status(uniqueId, CallbackStatus.Successfull));
                },
                s => response(fileInstance, bankId, fileOffset, fileLength, fileName, Status(uniqueId, s)));
        }
    }
}
