/*
 * Represents S1, S2 and S3 data records; parsing one from text increments the shared DataCount,
 * while copying one does not.
 */
namespace ModbusEditor.SRecord
{
    public class SRecordDataSequence : AbstractSRecord
    {
        public SRecordDataSequence(string Record) : base(Record) { DataCount++; }
        protected SRecordDataSequence(SRecordDataSequence DataSequence) : base(DataSequence) { }

        public override string ToString() { return "Data Sequence"; }
    }
}
