using System.Collections.Generic;

namespace ModbusEditor
{
    /// <summary>
    /// What a member or instance node of the on-line tree stands for, and what a grid row made from
    /// it holds. A value type: the tree builder fills one and hands a copy to each node, and every
    /// change is made on a copy that is written back to the node's Tag.
    /// </summary>
    public struct ModbusGridInfo
    {
        public byte Class;
        public byte Member;
        public byte Instance;
        public byte Zone;
        public byte CipClass;
        public List<byte> Instances;
        public int Bus;
        public int Segment;
        /// <summary>Modbus register; 999999 while unresolved.</summary>
        public int Register;
        /// <summary>The raw DataRepresentation of the value.</summary>
        public int Representation;
        public int WordCount;
        public int RefreshCount;
        /// <summary>Index of the node's class node under its device node.</summary>
        public int ClassTreeIndex;
        public string DataType;
        public string Access;
        public string ValueString;
        public string MemberInfo;
        public string ClassInfo;
        public string DeviceInfo;
        public string FormatInfo;
    }
}
