// Stand-in for the devices behind the bus library: a simulated network read from
// SimulatedDevices.txt (in the program's folder). Values are stored per instance, so what is written
// reads back.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Watlow.EZZone.Watbus.Connection;

namespace Watlow.EZZone.Watbus
{
    internal class SimulatedBus
    {
        static SimulatedBus loaded;

        readonly List<SimulatedDevice> devices = new List<SimulatedDevice>();
        readonly List<string> serialPorts = new List<string>();

        internal static SimulatedBus Load()
        {
            lock (typeof(SimulatedBus))
            {
                if (loaded == null)
                    loaded = new SimulatedBus(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SimulatedDevices.txt"));
                return loaded;
            }
        }

        SimulatedBus(string fileName)
        {
            SimulatedDevice device = null;
            SimulatedClass simClass = null;
            foreach (string raw in File.ReadAllLines(fileName))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                string[] f = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                switch (f[0])
                {
                    case "ports":
                        serialPorts.AddRange(f.Skip(1));
                        break;
                    case "device":
                        device = new SimulatedDevice(f);
                        devices.Add(device);
                        break;
                    case "class":
                        simClass = new SimulatedClass(Enumerable.Range(1, int.Parse(f[2])));
                        device.Classes.Add(int.Parse(f[1]), simClass);
                        break;
                    case "member":
                        // the value is the rest of the line, so strings may hold spaces
                        string value = string.Join(" ", f.Skip(6));
                        simClass.Members.Add(int.Parse(f[1]), new SimulatedMember(simClass.Instances, f[2], f[3], f[4], f[5], value));
                        break;
                }
            }
        }

        internal List<InterfaceType> Interfaces()
        {
            List<InterfaceType> list = new List<InterfaceType> { InterfaceType.Serial };
            list.AddRange(devices.Select(d => d.Link).Where(l => l != InterfaceType.Serial).Distinct());
            return list;
        }

        internal List<WatbusLocation> Locations(InterfaceType iface)
        {
            if (iface == InterfaceType.Serial)
                return serialPorts.Select(p => new WatbusLocation(iface, p.TrimStart('C', 'O', 'M'), p, "", "")).ToList();
            if (iface == InterfaceType.UsbAcquire)
                return devices.Where(d => d.Link == iface).Select(d => new WatbusLocation(iface, d.Location, d.Args.partNumber + ":USB:" + d.Args.serialNumber, d.Location, "")).ToList();
            return devices.Where(d => d.Link == iface).Select(d => d.Location).Distinct().Select(l => new WatbusLocation(iface, l, l, l, "")).ToList();
        }

        /// <summary>The serial link carries its devices on whatever port is opened.</summary>
        internal List<SimulatedDevice> DevicesOn(WatbusLocation location)
        {
            List<SimulatedDevice> on = devices.Where(d => d.Link == location.Interface
                && (d.Link == InterfaceType.Serial || d.Location == location.Location)).ToList();
            foreach (SimulatedDevice d in on)
                d.Args.busLocation = d.Link == InterfaceType.Serial ? location.Description : d.Location;
            return on;
        }
    }

    internal class SimulatedClass
    {
        internal SimulatedClass(IEnumerable<int> instances)
        {
            Instances = instances.ToList();
        }

        internal readonly List<int> Instances;
        internal readonly SortedDictionary<int, SimulatedMember> Members = new SortedDictionary<int, SimulatedMember>();
    }

    internal class SimulatedMember
    {
        internal SimulatedMember(List<int> instances, string nameId, string representation, string access, string units, string value)
        {
            NameId = int.Parse(nameId);
            Representation = (DataRepresentation)Enum.Parse(typeof(DataRepresentation), representation);
            Access = access == "R" ? 2 : access == "RW" ? 1 : 0;
            Temperature = units == "C";
            object initial = Convert(value, eTemperatureUnits.eTemperatureUnits_Celsius);
            foreach (int i in instances)
                Values[i] = initial;
        }

        internal readonly int NameId;
        internal readonly DataRepresentation Representation;
        internal readonly int Access;
        internal readonly bool Temperature;
        internal readonly Dictionary<int, object> Values = new Dictionary<int, object>();

        /// <summary>Turns a written value into what this member stores (temperatures in Celsius).</summary>
        internal object Convert(object value, eTemperatureUnits units)
        {
            try
            {
                bool fahrenheit = Temperature && units == eTemperatureUnits.eTemperatureUnits_Fahrenheit;
                switch (Representation)
                {
                    case DataRepresentation.eStringZ:
                        return value.ToString();
                    case DataRepresentation.cmi:
                        if (value is Cmi) return value;
                        string[] p = value.ToString().Split('-');
                        return new Cmi { ClassId = int.Parse(p[0]), MemberId = int.Parse(p[1]), InstanceId = int.Parse(p[2]) };
                    case DataRepresentation.eFloat:
                        float f = System.Convert.ToSingle(value, CultureInfo.InvariantCulture);
                        return fahrenheit ? (f - 32) * 5 / 9 : f;
                    default:
                        long l = System.Convert.ToInt64(value, CultureInfo.InvariantCulture);
                        return fahrenheit ? (long)Math.Round((l - 32) * 5 / 9.0) : l;
                }
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException || e is IndexOutOfRangeException)
            {
                throw new SimulatedDevice.Refused();
            }
        }
    }

    internal class SimulatedDevice
    {
        /// <summary>The device refuses the request (unknown class, member or instance, read-only member, bad value).</summary>
        internal class Refused : Exception
        {
        }

        internal readonly WatbusEventArgs Args;
        internal readonly InterfaceType Link;
        internal readonly string Location;
        internal readonly List<int> Functions;
        internal readonly SortedDictionary<int, SimulatedClass> Classes = new SortedDictionary<int, SimulatedClass>();
        internal List<WatbusAttributes> CustomDefaults = new List<WatbusAttributes>();
        internal readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();

        /// <summary>device link location zone family part serial name r.p.b hardwareId functions...</summary>
        internal SimulatedDevice(string[] f)
        {
            Link = (InterfaceType)Enum.Parse(typeof(InterfaceType), f[1]);
            Location = f[2];
            string[] version = f[8].Split('.');
            Args = new WatbusEventArgs
            {
                zone = int.Parse(f[3]),
                deviceType = (DeviceType)Enum.Parse(typeof(DeviceType), f[4]),
                partNumber = f[5],
                serialNumber = int.Parse(f[6]),
                name = f[7],
                releaseVersion = int.Parse(version[0]),
                prototypeVersion = int.Parse(version[1]),
                buildNumber = int.Parse(version[2]),
                hardwareId = int.Parse(f[9]),
                busInterfaceType = Link,
                busLocation = Location,
            };
            Functions = f.Skip(10).Select(c => System.Convert.ToInt32(c, 16)).ToList();
        }

        internal SimulatedClass Class(int classId)
        {
            SimulatedClass c;
            if (!Classes.TryGetValue(classId, out c)) throw new Refused();
            return c;
        }

        SimulatedMember Member(int classId, int memberId, int instance)
        {
            SimulatedMember m;
            if (!Class(classId).Members.TryGetValue(memberId, out m) || !m.Values.ContainsKey(instance)) throw new Refused();
            return m;
        }

        internal WatbusAttributes Read(int classId, int memberId, int instance, eTemperatureUnits units)
        {
            SimulatedMember m = Member(classId, memberId, instance);
            object value = m.Values[instance];
            bool fahrenheit = m.Temperature && units == eTemperatureUnits.eTemperatureUnits_Fahrenheit;
            WatbusAttributes a = new WatbusAttributes
            {
                ClassId = classId,
                MemberId = memberId,
                Instance = instance,
                Representation = m.Representation,
                NameID = m.NameId,
                Access = m.Access,
                ValueAsString = "",
            };
            if (value is string)
            {
                a.ValueAsString = (string)value;
            }
            else if (value is Cmi)
            {
                Cmi c = (Cmi)value;
                a.ValueAsCmi = c;
                // packed as the program unpacks it: class, member and instance in the low nibbles
                a.ValueAsLong = (c.ClassId & 0x0F) | (c.MemberId & 0x0F) << 4 | (c.InstanceId & 0x0F) << 8;
            }
            else if (value is float)
            {
                a.ValueAsFloat = fahrenheit ? (float)value * 9 / 5 + 32 : (float)value;
                a.ValueAsLong = (long)Math.Round(a.ValueAsFloat);
            }
            else
            {
                a.ValueAsLong = fahrenheit ? (long)Math.Round((long)value * 9 / 5.0 + 32) : (long)value;
                a.ValueAsFloat = a.ValueAsLong;
            }
            return a;
        }

        internal void Write(int classId, int memberId, int instance, object value, eTemperatureUnits units)
        {
            SimulatedMember m = Member(classId, memberId, instance);
            if (m.Access == 2) throw new Refused();
            m.Values[instance] = m.Convert(value, units);
        }

        internal static object ValueOf(WatbusAttributes a)
        {
            switch (a.Representation)
            {
                case DataRepresentation.eFloat: return a.ValueAsFloat;
                case DataRepresentation.eStringZ: return a.ValueAsString;
                case DataRepresentation.cmi: return a.ValueAsCmi;
                default: return a.ValueAsLong;
            }
        }

        /// <summary>One record per class: two registers per member, instances one after another.</summary>
        internal List<ListRecord> ModbusList()
        {
            List<ListRecord> list = new List<ListRecord>();
            int register = 0;
            foreach (KeyValuePair<int, SimulatedClass> c in Classes)
            {
                int size = (c.Value.Members.Count == 0 ? 0 : c.Value.Members.Keys.Max()) * 2;
                list.Add(new ModbusListRecord { ClassId = c.Key, Size = size, Base = register });
                register += size * c.Value.Instances.Count;
            }
            return list;
        }

        internal List<ListRecord> CipList()
        {
            return Classes.Select(c => (ListRecord)new CipListRecord { ClassId = c.Key, Instances = c.Value.Instances.Count, Revision = 1 }).ToList();
        }
    }
}
