/*
 * Represents an S0 header record, whose data bytes are read as ASCII text and shown as the file
 * name in DataString.
 */
using System.Text;

namespace ModbusEditor.SRecord
{
    public class SRecordBlockHeader : AbstractSRecord
    {
        public SRecordBlockHeader(string Record) : base(Record) { }

        public string FileName
        {
            get
            {
                // This block is ASCII character encoded for the file name
                // Return the name
                System.Text.ASCIIEncoding AsciiEncoding = new System.Text.ASCIIEncoding();
                // Each data byte becomes one character, so an S0 record with a byte count of 3
                // (address and checksum only) yields an empty name.
                return AsciiEncoding.GetString(Data);
            }
        }

        public override string DataString
        {
            get { return "File Name: " + FileName; }
        }

        public override string ToString()
        {
            return "Block Header";
        }
    }
}
