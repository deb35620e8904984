using System;
using System.Globalization;
using System.Linq;

namespace ModbusEditor.SRecord
{
    /// <summary>
    /// An SRecord is a text representation of a block of target code with it's associated data.
    /// 
    /// For a description of the SRecord, visit this webpage:
    /// http://en.wikipedia.org/wiki/SREC_(file_format)
    /// </summary>
    public abstract class AbstractSRecord : ISRecord
    {
        #region Private Constants
        /// <summary>
        /// This is the first character in each SRecord 
        /// </summary>
        private const char cVALID_START_CODE = 'S';

        /// <summary>
        /// This is the index of the record type(0x0, 0x1, 0x2, 0x3, 0x5, 0x7, 0x8, 0x9)
        /// </summary>
        private const int cINDEX_OF_RECORD_TYPE = 1;

        /// <summary>
        /// The start code held by a record before it has been parsed.
        /// </summary>
        private const char cUNICODE_NULL_CHARACTER = '\0';

        /// <summary>
        /// The type of SRecord represented by this base class.  S-Record format is invalid until assigned a different type.
        /// </summary>
        private enum eRecordType
        {
            /// <summary>
            /// The other values equal the ASCII codes of the type digit, so the character after 'S'
            /// can be cast straight to this enum.
            /// </summary>
            eRECORD_TYPE_INVALID = 0,
            eRECORD_TYPE_S0_BLOCK_HEADER = 0x30,
            eRECORD_TYPE_S1_DATA_SEQUENCE = 0x31,
            eRECORD_TYPE_S2_DATA_SEQUENCE = 0x32,
            eRECORD_TYPE_S3_DATA_SEQUENCE = 0x33,
            eRECORD_TYPE_S5_RECORD_COUNT = 0x35,
            eRECORD_TYPE_S7_END_OF_BLOCK = 0x37,
            eRECORD_TYPE_S8_END_OF_BLOCK = 0x38,
            eRECORD_TYPE_S9_END_OF_BLOCK = 0x39,
        }
        #endregion

        #region Private Static Variables
        /// <summary>
        /// This variable contains the number of records that have been generated since the last reset.
        /// </summary>
        private static uint recordCount;

        /// <summary>
        /// Keeps track of the number of SRecordDataSequence records generated since the last reset.
        /// </summary>
        private static uint dataCount;
        #endregion

        #region Private Variables
        /// <summary>
        /// Give each record a unique identifier.
        /// </summary>
        private uint identifier;

        /// <summary>
        /// This string contains the S-Record from which this object is instantiated.
        /// </summary>
        private string record;

        /// <summary>
        /// S-Records are seperated into two parts with the start code delimiting the two.
        /// </summary>
        private char startCode;

        /// <summary>
        /// This identifies the type of S-Record being dealt with.
        /// SRecordHeader = 0x30, SRecordDataSequence = 0x31, 0x32, 0x33
        /// SRecordCount = 0x35, SRecordEndOfBlock = 0x37, 0x38, 0x39
        /// </summary>
        private eRecordType recordType;

        /// <summary>
        /// This value stores the total number of bytes contained in both Address and Data segments of the SRecord
        /// </summary>
        private byte byteCount;

        /// <summary>
        /// This value holds the Address of either the Data contained in this record, or the starting address for an End of Block record.
        /// </summary>
        private UInt32 address;

        /// <summary>
        /// This value holds the bytes of Data contained in the record.
        /// </summary>
        private byte[] data;

        /// <summary>
        /// This value holds the Checksum of the SRecord, used to identify communication errors.
        /// </summary>
        private byte checksum;

        /// <summary>
        /// If an exception is encountered during the construction of this object, it will be stored here.
        /// </summary>
        private System.Exception exceptionStatus;

        /// <summary>
        /// A reference to the next SRecord after this one.
        /// </summary>
        private AbstractSRecord next;
        #endregion

        #region Constructors

        /// <summary>
        /// The counts are static and shared by every record, so they must be reset before a new
        /// file is read or they include the previous one.
        /// </summary>
        static AbstractSRecord()
        {
            // Initialize SRecord static variables
            ResetCount();
        }

        /// <summary>
        /// Record must have at least two characters or the type lookup throws here. A data record
        /// whose address equals StartOfMetaData is re-wrapped as a device information record.
        /// </summary>
        public static AbstractSRecord ConstructSRecord(string Record, uint StartOfMetaData)
        {
            // Determine the type of record to construct
            char RecordType = Record[cINDEX_OF_RECORD_TYPE];
            
            switch (RecordType)
            {
                case (char)eRecordType.eRECORD_TYPE_S0_BLOCK_HEADER: return new SRecordBlockHeader(Record);
                case (char)eRecordType.eRECORD_TYPE_S1_DATA_SEQUENCE:
                case (char)eRecordType.eRECORD_TYPE_S2_DATA_SEQUENCE:
                case (char)eRecordType.eRECORD_TYPE_S3_DATA_SEQUENCE:
                    SRecordDataSequence DataRecord = new SRecordDataSequence(Record);

                    // The re-wrap copies the fields, so DataCount is counted once for this record,
                    // not twice.
                    if (DataRecord.Address == StartOfMetaData)
                        DataRecord = new SRecordDeviceInformation(DataRecord);

                    return DataRecord;
                case (char)eRecordType.eRECORD_TYPE_S5_RECORD_COUNT: return new SRecordCount(Record);
                case (char)eRecordType.eRECORD_TYPE_S7_END_OF_BLOCK:
                case (char)eRecordType.eRECORD_TYPE_S8_END_OF_BLOCK:
                case (char)eRecordType.eRECORD_TYPE_S9_END_OF_BLOCK: return new SRecordEndOfBlock(Record);

                // Unknown types throw from here, unlike parse errors, which are stored in
                // ExceptionStatus.
                default: throw new System.Exception("Invalid record type: " + RecordType);
            }
        }

        public static void ResetCount()
        {
            RecordCount = 0;
            DataCount = 0;
        }

        #endregion

        #region Static Properties
        /// <summary>
        /// This property returns the count of the number of S-Records that have been generated since the last time the static count was reset.
        /// </summary>
        public static uint RecordCount { get { return recordCount; } private set { recordCount = value; } }
        #endregion

        #region Static Methods
        /// <summary>
        /// This property returns the count of the number of Data records that have been imported since the last time the static count was reset.
        /// </summary>
        public static uint DataCount { get { return dataCount; } protected set { dataCount = value; } }
        #endregion

        #region Protected Constructors and Methods
        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="SRecord"></param>
        protected AbstractSRecord(AbstractSRecord SRecord)
        {
            // Copy the old record into this new record
            Identifier = SRecord.Identifier;
            // Arrays and the Next link are shared with the source record, not copied.
            Record = SRecord.Record;
            StartCode = SRecord.StartCode;
            RecordType = SRecord.RecordType;
            ByteCount = SRecord.ByteCount;
            Address = SRecord.Address;
            Checksum = SRecord.Checksum;
            Data = SRecord.Data;
            ExceptionStatus = SRecord.ExceptionStatus;
            Next = SRecord.Next;
        }

        /// <summary>
        /// Convert a string containing an S-Record into an S-Record object.
        /// </summary>
        /// <param name="Record">String containing the S-Record</param>
        protected AbstractSRecord(string Record)
        {
            // Increment the reference count
            Identifier = ++RecordCount;

            // Store the record
            this.Record = Record;

            // Set up default values for the new record
            StartCode = cUNICODE_NULL_CHARACTER;
            // Defaults are set first so that a record whose parse fails part way still has known
            // values in the fields it did not reach.
            RecordType = eRecordType.eRECORD_TYPE_INVALID;
            ByteCount = 0;
            Address = 0;
            Checksum = 0;
            Data = null;
            ExceptionStatus = null;
            Next = null;

            // Decode the S-Record
            Parse(Record);
        }
        #endregion

        #region Private Static Methods
        #endregion

        #region Public Properties
        /// <summary>
        /// The identifier for this unique SRecord instance.
        /// </summary>
        public uint Identifier { get { return identifier; } private set { identifier = value; } }

        /// <summary>
        /// This property contains the SRecord from which this object was generated.
        /// </summary>
        public string Record { get { return record; } private set { record = value; } }

        /// <summary>
        /// This property contains the start code of the SRecord
        /// </summary>
        public char StartCode { get { return startCode; } private set { startCode = value; } }

        /// <summary>
        /// This property contains the record type of the SRecord
        /// </summary>
        private eRecordType RecordType { get { return recordType; } set { recordType = value; } }

        /// <summary>
        /// This property contains the record type as a string.
        /// </summary>
        public string RecordTypeString { get { return this.ToString(); } }

        /// <summary>
        /// This property contains the number of bytes contained in the Address and Data segments of the SRecord
        /// </summary>
        public byte ByteCount { get { return byteCount; } private set { byteCount = value; } }

        /// <summary>
        /// This property contains the starting address of where Data should be written.
        /// For an S0 record, it is 0000
        /// For S1, S2, S3 records, it is actually the addres of where the Data should begin.
        /// For an S5 record, it is the number of Data Records in the block being defined
        /// For S7, S8, S9 records, it is the starting address for execution of the code in this block.
        /// </summary>
        public uint Address { get { return address; } private set { address = value; } }
        
        /// <summary>
        /// This property contains the Address encoded into a string format.
        /// </summary>
        public string AddressString { get { return "0x" + Address.ToString(string.Format("X{0}", AddressSizeChars)); } }
        
        /// <summary>
        /// Address width in bytes from the record type; 0 marks an unknown type, which Validate
        /// rejects.
        /// </summary>
        public byte AddressSizeBytes
        {
            get 
            {
                switch (RecordType)
                {
                    case eRecordType.eRECORD_TYPE_S0_BLOCK_HEADER:
                    case eRecordType.eRECORD_TYPE_S1_DATA_SEQUENCE:
                    case eRecordType.eRECORD_TYPE_S5_RECORD_COUNT:
                    case eRecordType.eRECORD_TYPE_S9_END_OF_BLOCK: return 2;
                    
                    case eRecordType.eRECORD_TYPE_S2_DATA_SEQUENCE:
                    case eRecordType.eRECORD_TYPE_S8_END_OF_BLOCK: return 3;
                    
                    case eRecordType.eRECORD_TYPE_S3_DATA_SEQUENCE:
                    case eRecordType.eRECORD_TYPE_S7_END_OF_BLOCK: return 4;

                    default: return 0;
                }                
            } 
        }

        /// <summary>
        /// This property contains the maximum number of ASCII characters that the address will require when displayed in hex.
        /// </summary>
        protected byte AddressSizeChars { get { return (byte)(AddressSizeBytes * 2); } }

        /// <summary>
        /// This property contains the Data to write at the Address location.  For an S0 record, it is the File Name.  
        /// For and S7, S8, or S9 record it is ignored.  For S5 records, it is the 16 bit count of S1, S2, or S3 
        /// records in the block.
        /// </summary>
        public byte[] Data { get { return data; } private set { data = value; } }

        /// <summary>
        /// This property contains the Data to write at the Address location transformed into a string.
        /// </summary>
        public virtual string DataString
        {
            get
            {
                string Result = string.Empty;

                // Throws if Data is null, which is the case when parsing failed before the data
                // was read.
                foreach (byte b in Data)
                    Result += b.ToString("X2") + " ";

                return Result;
            }
        }

        /// <summary>
        /// This property contains the checksum of the SRecord.
        /// </summary>
        public byte Checksum { get { return checksum; } private set { checksum = value; } }

        /// <summary>
        /// This property contains the checksum of the SRecord in string form.
        /// </summary>
        public string ChecksumString { get { return "0x" + Checksum.ToString("X2"); } }

        /// <summary>
        /// If an exception is encountered when the S-Record is being interpreted,
        /// the exception will be stored here.
        /// </summary>
        public System.Exception ExceptionStatus { get { return exceptionStatus; } private set { exceptionStatus = value; } }

        /// <summary>
        /// The next SRecord in the series.
        /// </summary>
        public AbstractSRecord Next { get { return next; } set { next = value; } }
        #endregion

        #region Private Methods
        /// <summary>
        /// Break down the string containing an S-Record into a structure with useful values.
        /// </summary>
        /// <param name="Record">A string containing an S-Record</param>
        private void Parse(string Record)
        {
            // Layout: 'S', type digit, two hex byte count, address, data, checksum. For example S1
            // with count 0x13 has a 2-byte address, 16 data bytes and 1 checksum byte.
            try
            {
                int index = 0;

                // Note the start code
                StartCode = Record[index++];

                // Note the record type
                RecordType = (eRecordType)Record[index++];

                // Note the byte count, use it to verify the checksum
                ByteCount = byte.Parse(Record.Substring(index, 2), NumberStyles.HexNumber);
                // The checksum covers the count, address and data bytes, so summing starts with
                // the count; byte addition wraps modulo 256.
                byte CalculatedChecksum = ByteCount;
                index = index + 2;

                // Note the starting address
                Address = uint.Parse(Record.Substring(index, AddressSizeChars), NumberStyles.HexNumber);

                // The address is read again one byte at a time, because the checksum sums bytes,
                // not the whole value.
                for (int i = 0; i < AddressSizeBytes; ++i, index = index + 2)
                    CalculatedChecksum += byte.Parse(Record.Substring(index, 2), NumberStyles.HexNumber);

                // Note the Data
                Data = new byte[ByteCount - AddressSizeBytes - 1];

                for (int i = 0; i < Data.Length; ++i, index = index + 2)
                {
                    Data[i] = byte.Parse(Record.Substring(index, 2), NumberStyles.HexNumber);
                    CalculatedChecksum += Data[i];
                }

                // Note the Checksum.
                // The record contains the value of the sum of all the previous bytes.
                Checksum = byte.Parse(Record.Substring(index, 2), NumberStyles.HexNumber);

                // Take the 1's complement of the CalculatedChecksum
                CalculatedChecksum = (byte)~CalculatedChecksum;

                // Verify
                Validate(CalculatedChecksum);
            }
            catch (System.Exception e)
            {
                // Any failure, including a short string or bad hex, is kept here and never
                // rethrown.
                ExceptionStatus = e;
            }
        }

        /// <summary>
        /// Validate that the record is well-formed and the checksum is correct.
        /// A record which fails validation may be missing characters or otherwise incomplete.
        /// There may have been an error in mapping characters during transport.
        /// There may have been an error in communication.
        /// <list type="error conditions">
        /// <item>
        /// <term>start code</term>
        /// <description>Should only contain the literal 'S'.</description>
        /// </item>
        /// <item>
        /// <term>record type</term>
        /// <description>Should only contain valid S-Record Types.</description>
        /// </item>
        /// <item>
        /// <term>byte count</term>
        /// <description>Should be at least three (address + checksum + 1)</description>
        /// </item>
        /// <item>
        /// <term>checksum</term>
        /// <description>Should match the calculated checksum.</description>
        /// </item>
        /// </list>
        /// </summary>
        /// <param name="CalculatedChecksum">This is passed in by the parser function.</param>
        private void Validate(byte CalculatedChecksum)
        {
            // Validate the start code
            if (StartCode != cVALID_START_CODE)
                throw new System.Exception("Invalid start code: " + StartCode);

            // Validate the record type - do not allow invalid types
            if (AddressSizeBytes == 0)
                throw new System.Exception("Invalid record type: " + (char)RecordType);

            // Validate that the number of bytes passed is at least enough to hold the address and checksum
            if (ByteCount < 3)
                throw new System.Exception("Invalid byte count: " + ByteCount);

            // Validate that the checksum matches
            if (CalculatedChecksum != Checksum)
                throw new System.Exception("Invalid checksum: " + Checksum + " != " + CalculatedChecksum);
        }

        /// <summary>
        /// Return the raw string that was originally loaded into this object.
        /// </summary>
        /// <returns>The original S-Record</returns>
        public override string ToString() { return Record; }
        #endregion
    }
}
