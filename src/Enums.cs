/*
 * Enums has no members; EnumClass holds one enum table row: class, member, CoE index, value and
 * text.
 */
using System;

namespace ModbusEditor
{
    public class Enums
    {
        public Enums()
        {
        }
    }

    public class EnumClass
    {
        public Byte Class, Member;
        public UInt16 CoeIndex, Value;
        public string Text;

        public EnumClass()
        {
        }


    }

}
