// Stand-in for the bus library (namespace Watlow.EZZone.Watbus): only the types and members the
// program calls, shaped by its call sites. The devices behind it are simulated (SimulatedBus.cs).
using System;
using System.Collections.Generic;
using Watlow.EZZone.Watbus.Connection;

namespace Watlow.EZZone.Watbus
{
    /// <summary>One device that answered discovery; the program routes every request by it.</summary>
    public class WatbusEventArgs : EventArgs
    {
        public string name;
        public string partNumber;
        public int serialNumber;
        public int releaseVersion;
        public int prototypeVersion;
        public int buildNumber;
        public int zone;
        public DeviceType deviceType;
        public string busLocation;
        public int hardwareId;
        public InterfaceType busInterfaceType;
    }

    public enum DeviceType { Still, Limit, Instrument, EZ_ZONE_PM, EZ_ZONE_PM_X2, EZ_ZONE_EM }

    /// <summary>A class/member/instance address.</summary>
    public struct Cmi
    {
        public int ClassId;
        public int MemberId;
        public int InstanceId;

        public override string ToString()
        {
            return ClassId + "-" + MemberId + "-" + InstanceId;
        }
    }

    /// <summary>Attributes a read asks for; the second spelling names the same four.</summary>
    public enum AttributeId
    {
        DATA_TYPE_ID = 1, ACCESS_ID = 2, VALUE_ID = 3, NAME_ID = 4,
        UiLabel = DATA_TYPE_ID, Min = ACCESS_ID, RamMemmap = VALUE_ID, Name = NAME_ID
    }

    /// <summary>How a value is encoded; both spellings name the same representations.</summary>
    public enum DataRepresentation : byte
    {
        NC = 0,
        uint8 = 1, UINT8 = uint8,
        _char = 2, SINT8 = _char,
        ushort_ = 3, UINT16 = ushort_,
        short_ = 4, SINT16 = short_,
        uint_ = 5, UINT32 = uint_,
        int_ = 6, SINT32 = int_,
        enum_ = 7, ENUM8 = enum_,
        eFloat = 8, FLOAT = eFloat,
        eStringZ = 9, STRING = eStringZ,
        cmi = 12, eCmi = cmi, CMI = cmi,
        eWideEnum = 15, ENUM16 = eWideEnum
    }

    /// <summary>One parameter value with its attributes.</summary>
    public class WatbusAttributes
    {
        public int ClassId;
        public int MemberId;
        public int Instance;
        public DataRepresentation Representation;
        public long ValueAsLong;
        public float ValueAsFloat;
        public string ValueAsString;
        public Cmi ValueAsCmi;
        public int NameID;
        /// <summary>0 write only, 1 read/write, 2 read only.</summary>
        public int Access;
    }

    public enum CallbackStatus { Successfull, Refused, NoResponse }

    public class CallbackStatusInfo
    {
        public int UniqueId;
        public CallbackStatus Status;
        public IWatbusComplete Connection;
    }

    public enum eTemperatureUnits { eTemperatureUnits_Celsius, eTemperatureUnits_Fahrenheit }

    public enum eListId { list_Modbus, list_CipClassId }

    public class ListRecord
    {
    }

    public class ModbusListRecord : ListRecord
    {
        public int ClassId;
        /// <summary>Registers per instance.</summary>
        public int Size;
        /// <summary>Register of member 1, instance 1.</summary>
        public int Base;
    }

    public class CipListRecord : ListRecord
    {
        public int ClassId;
        public int Instances;
        public int Revision;

        public int Class
        {
            get { return ClassId; }
            set { ClassId = value; }
        }
    }

    public delegate void ClassInstanceResponse(int classId, List<int> instanceList, CallbackStatusInfo statusInfo);
    public delegate void ClassMembersResponse(int classId, List<int> memberList, CallbackStatusInfo statusInfo);
    public delegate void GetSetValueResponse(WatbusAttributes memberAttributes, CallbackStatusInfo statusInfo);
    public delegate void GetAllAttributesResponse(WatbusAttributes memberAttributes, CallbackStatusInfo statusInfo);
    public delegate void GetAllValueResponse(DeviceType deviceType, int zone, Dictionary<int, WatbusAttributes> memberCollection, CallbackStatusInfo statusInfo);
    public delegate void GetMultipleAttributesResponse(List<WatbusAttributes> memberAttributes, CallbackStatusInfo statusInfo);
    public delegate void GetListResponse(eListId listId, List<ListRecord> listOfRecords, CallbackStatusInfo statusInfo);
    public delegate void SetRandomValuesResponse(List<Cmi> listOfErrors, CallbackStatusInfo statusInfo);
    public delegate void WriteFileResponse(byte fileInstance, byte bankId, ushort fileOffset, ushort fileLength, string fileName, CallbackStatusInfo statusInfo);
    public delegate void DeviceClassesResponse(List<int> classList, CallbackStatusInfo statusInfo);
    public delegate void DiscoverFunctionsResponse(List<int> functionList, CallbackStatusInfo statusInfo);
}
