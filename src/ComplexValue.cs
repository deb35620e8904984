/*
 * Holds one value in several typed views at once: float, byte, UInt16, UInt32, enum code, display
 * string and enum text. Setting one numeric view also updates others, putting 0 into any narrower
 * view the value does not fit. The Byte, UInt16, UInt32 and Enum setters also look the value up in
 * Enums to fill EnumString. The String setter parses text into the float and integer views, the
 * EnumString setter zeroes them, and the CMI point stands apart from all of them.
 */
using System;
using System.Collections.Generic;

namespace ModbusEditor
{
    public class ComplexValue : IComparable
    {
        private float _Float;
        private byte _Byte;
        private ushort _Enum;
        private ushort _UInt16;
        private UInt32 _UInt32;
        private string _String;
        private string _EnumString;
        private SimpleCmiPoint _CMI;
        /// <summary>
        /// Code-to-text table read by the Byte, UInt16, UInt32 and Enum setters; entries added
        /// later do not change EnumString until a value is set again.
        /// </summary>
        public Dictionary<ushort, string> Enums;
        public ComplexValue()
        {
            // A fresh value reads as zero in every numeric view and as empty strings.
            _Float = 0; _Byte = 0; _UInt16 = 0; _UInt32 = 0; _Enum = 0; _String = ""; _EnumString = ""; _CMI = new SimpleCmiPoint();
            Enums = new Dictionary<ushort, string>();
        }
        public float Float
        {
            get
            {
                return _Float;
            }
            set
            {
                // Whole-number views take the truncated value when it is below their maximum, else
                // 0; e.g. 3.7 gives Byte 3, UInt16 3, UInt32 3 and String "3.70". Enum and
                // EnumString keep their previous values.
                _Float = value;
                //Lets try to fill the other values as well.
                if (value < 255)
                    _Byte = (byte)value;
                else
                    _Byte = 0;
                // The bound is exclusive, so exactly 65535 gives UInt16 0, as 255 does for Byte.
                if (value < UInt16.MaxValue)
                    _UInt16 = (UInt16)value;
                else
                    _UInt16 = 0;
                if (value < UInt32.MaxValue)
                    _UInt32 = (UInt32)value;
                else
                    _UInt32 = 0;
                // F2 gives two decimals and uses the current culture's decimal separator.
                _String = value.ToString("F2");

            }
        }
        public byte Byte
        {
            get
            {
                return _Byte;
            }
            set
            {
                // A byte fits every other view, so all are copied without checks; EnumString
                // becomes the matching Enums entry or empty.
                _Byte = value;
                _Float = value;
                _UInt16 = value;
                _UInt32 = value;
                _Enum = value;
                _String = value.ToString();
                //Lookup Enumerations
                if (Enums.ContainsKey(value))
                    _EnumString = Enums[value];
                else
                    _EnumString = "";
            }
        }
        public UInt16 UInt16
        {
            get
            {
                return _UInt16;
            }
            set
            {
                // Values of 255 and above give Byte 0; e.g. 300 leaves Byte 0 while Float, UInt32
                // and Enum hold 300 and String is "300".
                if (value < 255)
                    _Byte = (byte)value;
                else
                    _Byte = 0;
                _UInt16 = value;
                _UInt32 = value;
                _Float = value;
                _Enum = value;
                _String = value.ToString();
                //Lookup Enumerations
                if (Enums.ContainsKey(value))
                    _EnumString = Enums[value];
                else
                    _EnumString = "";
            }
        }
        public UInt32 UInt32
        {
            get
            {
                return _UInt32;
            }
            set
            {
                // e.g. 70000 gives Byte 0, UInt16 0, Enum 0 and an empty EnumString, while Float,
                // UInt32 and String carry 70000.
                if (value < 255)
                    _Byte = (Byte)value;
                else
                    _Byte = 0;
                if (value < UInt16.MaxValue)
                {
                    _UInt16 = (UInt16)value;
                    _Enum = (UInt16)value;
                }
                else
                {
                    _UInt16 = 0;
                    _Enum = 0;
                }
                _UInt32 = value;
                _Float = value;
                _String = value.ToString();
                //Lookup Enumerations
                if (value <= UInt16.MaxValue && Enums.ContainsKey((UInt16)value))
                    _EnumString = Enums[(UInt16)value];
                else
                    _EnumString = "";
            }
        }
        public UInt16 Enum
        {
            get
            {
                return _Enum;
            }
            set
            {
                // Works like the UInt16 setter, except that 65535 sets UInt16 and Enum to 0 while
                // UInt32, Float, String and the enum lookup still use 65535.
                if (value < 255)
                    _Byte = (Byte)value;
                else
                    _Byte = 0;
                if (value < UInt16.MaxValue)
                {
                    _UInt16 = value;
                    _Enum = value;
                }
                else
                {
                    _UInt16 = 0;
                    _Enum = 0;
                }
                _UInt32 = value;
                _Float = value;
                _String = value.ToString();
                //Lookup Enumerations
                if (Enums.ContainsKey(value))
                    _EnumString = Enums[value];
                else
                    _EnumString = "";
            }
        }
        public SimpleCmiPoint CMI
        {
            get
            {
                return _CMI;
            }
            set
            {
                // Setting the point changes no other view.
                _CMI = value;
            }
        }
        public string EnumString
        {
            get
            {
                return _EnumString;
            }
            set
            {
                // Byte, UInt16, UInt32 and Float become 0; Enum and String keep their previous
                // values.
                _Byte = 0;
                _UInt16 = 0;
                _UInt32 = _UInt16;
                _Float = _UInt16;
                _EnumString = value;

            }
        }
        public string String
        {
            get
            {
                return _String;
            }
            set
            {
                // Each view is parsed on its own and gets 0 when its type cannot hold the text;
                // e.g. "300" gives Float 300, Byte 0, UInt16 300, UInt32 300, and with a '.'
                // decimal culture "2.5" gives Float 2.5 and 0 in the integer views. Enum and
                // EnumString are not touched.
                _String = value;

                if (IsFloat(_String) == false)
                {
                    _Float = 0;
                }
                else
                {
                    _Float = Convert.ToSingle(value);
                }
                if (IsByte(_String) == false)
                {
                    _Byte = 0;
                }
                else
                {
                    _Byte = Convert.ToByte(value, 10);
                }
                if (IsUInt16(_String) == false)
                {
                    _UInt16 = 0;
                }
                else
                {
                    _UInt16 = Convert.ToUInt16(value, 10);
                }
                if (IsUInt32(_String) == false)
                {
                    _UInt32 = 0;
                }
                else
                {
                    _UInt32 = Convert.ToUInt32(value, 10);
                }

            }
        }
        /// <summary>
        /// Each helper only reports whether TryParse succeeds; the parsed value is dropped and the
        /// setter converts the text again.
        /// </summary>
        private bool IsFloat(string s)
        {
            float Test = 0;
            return float.TryParse(s, out Test);
        }
        private bool IsByte(string s)
        {
            byte Test = 0;
            return byte.TryParse(s, out Test);
        }
        private bool IsUInt16(string s)
        {

            UInt16 Test = 0;

            return UInt16.TryParse(s, out Test);
        }
        private bool IsUInt32(string s)
        {
            UInt32 Test = 0;
            return UInt32.TryParse(s, out Test);
        }


        public int CompareTo(object obj)
        {
            // A null argument makes this value compare as greater. Any other argument must be a
            // ComplexValue or the cast throws.
            if (obj == null) return 1;
            else
            {
                ComplexValue Temp = (ComplexValue)obj;
                // The argument's Float is compared against this one, reversing the usual order so
                // a sort puts larger Float values first; e.g. this 2 and other 5 gives a positive
                // result.
                return Temp.Float.CompareTo(_Float);
            }
        }
    }

    /// <summary>
    /// Used for holding parameter drop-down enumeration information.
    /// </summary>
    public class EnumEntry
    {
        public UInt16 Value;
        public string Text;

        public EnumEntry()
        {
        }
    }
}
