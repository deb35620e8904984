using System;
using System.Collections.Generic;
using Watlow.EZZone.Watbus;
using System.Windows.Forms.DataVisualization.Charting;
using System.Windows.Forms;

namespace ModbusEditor
{
    /// <summary>
    /// Describes one parameter and holds its current, written and reference values, its write and
    /// verify results, and the chart series and grid rows that show it.
    /// </summary>
    public class ParameterClass : IComparable
    {
        public String Name;
        public String DataType;
        public String Units;
        public String Access;
        public byte Class;
        public byte Member;
        public byte Instance;
        public byte MaxInstance;
        public ushort CoeIndex;
        public ushort CoeDistance;
        public byte CoeSubIndex;
        public ushort ModbusRegister;
        public ushort ArrayOffset;
        public bool  SaveParameter;
        public bool DataLog;
        public bool  SupportedByModelNumber;
        public bool PartOfConfigSave;
        public byte Zone;
        public float Precision;
        public byte Address;
        public UInt16 EtherCatAddress;
        public ObjectClass Object;
        public ComplexValue Value;
        public ComplexValue WriteValue;
        public Boolean WritePending;
        /// <summary>
        /// Starts as ""; the job callbacks set it to "Yes" or "Failed" (Verified works the same
        /// way).
        /// </summary>
        public String Written;
        public String Verified ;
        public ComplexValue ReferenceValue;
        public List<Series> MyChartSeries;
        public List<DataGridViewRow> MyGridRows;

        public ParameterClass()
        {
            MyChartSeries = new List<Series>();
            MyGridRows = new List<DataGridViewRow>();
            // Default step of 0.1 until a loaded definition sets another.
            Precision = 0.1F;
            DataType = "Unknown";
            Access = "R";
            DataLog = true;
            Address = 1;
            Value = new ComplexValue();
            WriteValue = new ComplexValue();
            WritePending = false;
            Written = "";
            Verified = "";
            ReferenceValue = new ComplexValue();
        }

        #region Comparable
        /// <summary>
        /// Sorts by Class, then Instance, then Member, each ascending; parameters that match on all
        /// three compare as equal.
        /// </summary>
        public int CompareTo(Object obj)
        {
            ParameterClass Entry2 = obj as ParameterClass;
            if (Entry2.Class < Class) return 1;
            if (Entry2.Class > Class) return -1;
            if (Entry2.Instance > Instance) return -1;
            if (Entry2.Instance < Instance) return 1;
            if (Entry2.Member > Member) return -1;
            if (Entry2.Member < Member) return 1;
            return 0;
        }
        #endregion

        public ParameterClass ShallowCopy()
        {
            // MemberwiseClone copies field by field, so the copy shares the Value objects, the
            // lists of series and rows, and Object with the original.
            return (ParameterClass)this.MemberwiseClone();
        }
    }
}
