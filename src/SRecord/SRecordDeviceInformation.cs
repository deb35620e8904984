/*
 * Reads a data record found at the metadata start address as a device information block, with
 * fields at fixed offsets in Data: a checksum, an end address, one-byte identifiers and versions,
 * and a length-prefixed ASCII model number.
 */
using System;
using System.Text;

namespace ModbusEditor.SRecord
{
    public class SRecordDeviceInformation : SRecordDataSequence
    {
        public SRecordDeviceInformation(SRecordDataSequence DataSequence) : base(DataSequence) { }

        public ushort ApplicationImageChecksum
        {
            get
            {
                // Copy the checksum bytes, convert them to a little endian short
                byte[] temp = new byte[2];
                Array.Copy(Data, 0, temp, 0, temp.Length);
                return BitConverter.ToUInt16(temp, 0);
            }
        }

        public uint EndAddress
        {
            get
            {
                // Copy the bytes, convert them to a little endian int
                byte[] temp = new byte[4];
                // The end address occupies Data bytes 2 through 5, right after the two checksum
                // bytes.
                Array.Copy(Data, 2, temp, 0, temp.Length);
                return BitConverter.ToUInt32(temp, 0);
            }
        }

        public byte HardwareId { get { return Data[6]; } }
        public byte ReleaseVersion { get { return Data[7]; } }
        public byte PrototypeVersion { get { return Data[8]; } }
        public byte BuildVersion { get { return Data[9]; } }
        public byte SoftwareId { get { return Data[10]; } }
        public byte BranchVersion { get { return Data[11]; } }
        public byte DefaultModelNumberSizeBytes { get { return Data[12]; } }

        public string DefaultModelNumber
        {
            get
            {
                System.Text.ASCIIEncoding AsciiEncoding = new System.Text.ASCIIEncoding();
                // The length byte at Data[12] counts one more than the characters read, so a value
                // of 5 returns the four characters at Data[13] through Data[16].
                return AsciiEncoding.GetString(Data, 13, DefaultModelNumberSizeBytes - 1);
            }
        }

        public override string ToString()
        {
            return base.ToString();
        }
    }
}
