/*
 * Describes one device parameter: its addresses on the different buses, type, units, access and
 * precision. It also holds the current, pending-write and reference values, plus the grid rows and
 * chart series that display it. Parameters sort by Class, then Instance, then Member, and
 * ShallowCopy clones one field by field.
 */
using System;
using System.Collections.Generic;
using Watlow.EZZone.Watbus;
using System.Windows.Forms.DataVisualization;
using System.Windows.Forms.DataVisualization.Charting;
using System.Windows.Forms;

namespace ModbusEditor
{
    public class ParameterClass : IComparable
    {
        public List<Series> MyChartSeries;
        public List<DataGridViewRow> MyGridRows;
        public string Name;
        public string DataType;
        public string Units;
        public string Access;
        public Byte Class;
        public Byte Member;
        public Byte Instance;
        public Byte MaxInstance;
        public UInt16 CoeIndex;
        public UInt16 CoeDistance;
        public Byte CoeSubIndex;
        public UInt16 ModbusRegister;
        public UInt16 ArrayOffset;
        public bool SaveParameter;
        public bool DataLog;
        public bool SupportedByModelNumber;
        public bool PartOfConfigSave;
        public Byte Zone;
        public float Precision;
        public Byte Address;
        public UInt16 EtherCatAddress;
        public ObjectClass Object;
        public ComplexValue Value;
        public ComplexValue WriteValue;
        public ComplexValue ReferenceValue;
        public bool WritePending;
        public string Written;
        public string Verified;
        
        /// <summary>
        /// Defaults are access "R", precision 0.1, address 1 and data logging on. All three value
        /// objects are created here, so none starts out null.
        /// </summary>
        public ParameterClass()
        {
            MyChartSeries = new List<Series>();
            MyGridRows = new List<DataGridViewRow>();
            Precision = 0.1f;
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

        /// <summary>
        /// Sorts ascending by Class, then Instance, then Member. For example, Class 4 Instance 1
        /// Member 5 comes before Class 4 Instance 2 Member 1; the result is 0 only when all three
        /// match.
        /// </summary>
        public int CompareTo(object obj)
        {
            ParameterClass P = obj as ParameterClass;
            if (P.Class < this.Class)
            {
                return 1;
            }
            else if (P.Class > this.Class)
            {
                return -1;
            }
            else
            {
                if (P.Instance > this.Instance)
                {
                    return -1;
                }
                else if( P.Instance < this.Instance)
                {
                    return 1;
                }
                else
                {
                    if (P.Member > this.Member)
                    {
                        return -1;
                    }
                    else if (P.Member < this.Member)
                    {
                        return 1;
                    }
                    else
                        return 0;
                }
            }
        }
        /// <summary>
        /// MemberwiseClone copies field by field, so the copy and the original share the same
        /// MyChartSeries and MyGridRows list instances.
        /// </summary>
        public ParameterClass ShallowCopy()
        {
            return (ParameterClass)this.MemberwiseClone();
        }
    }
}
