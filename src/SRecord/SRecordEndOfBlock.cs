/*
 * Represents an S7, S8 or S9 end-of-block record, whose address field is exposed as the execution
 * start address and shown with 4, 6 or 8 hex digits.
 */
namespace ModbusEditor.SRecord
{
    public class SRecordEndOfBlock : AbstractSRecord
    {
        public SRecordEndOfBlock(string Record) : base(Record) { }

        public uint StartAddress { get { return Address; } }

        public override string DataString
        {
            get { return "Starting Address: 0x" + Address.ToString(string.Format("X{0}", AddressSizeChars)); }
        }

        public override string ToString()
        {
            return "End of Block";
        }
    }
}
