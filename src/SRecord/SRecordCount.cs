/*
 * Represents an S5 record, whose address field carries the count of data sequence records and is
 * shown in DataString.
 */
namespace ModbusEditor.SRecord
{
    public class SRecordCount : AbstractSRecord
    {
        public SRecordCount(string Record) : base(Record) { }

        public new ushort RecordCount { get { return (ushort)Address; } }

        public override string DataString
        {
            get { return RecordCount.ToString() + " Data Sequence Records"; }
        }

        public override string ToString()
        {
            return "Record Count";
        }
    }
}
