using System;
using System.Collections.Generic;
using System.Linq;
using Watlow.EZZone.Watbus;
using Watlow.EZZone.Watbus.Connection;

namespace ModbusEditor
{
    /// <summary>
    /// this class contains public variables for a transaction from the Watbus Client Class.
    /// </summary>
    public class Transaction
    {
        
        #region Publicly Available Variables
        /// <summary>
        /// Command and State are free-form strings. The values set here are "None", "New" and
        /// "InQueue", so checks against them must match the exact spelling.
        /// </summary>
        public string Command;
        public string State;
        public byte Address;
        public byte Class;
        public byte Instance;
        public byte Member;
        public ushort EcatAddress;
        public ushort CoeIndex;
        public byte CoeSubIndex;
        public ParameterClass Param;
        public ObjectClass Object;
        public DeviceClass Device;
        public Callback ReadCallback;
        public Callback WriteCallback;
        /// <summary>
        /// A list of the read attributes being requested in this transaction
        /// </summary>
        public List<Cmi> ReadRandomRequestList;
        /// <summary>
        /// A list of the read attributes being requested in this transaction
        /// </summary>
        public List<AttributeId> ReadRandomAttributesList;
        /// <summary>
        /// A list of items being requested in this transaction
        /// </summary>
        public List<WatbusAttributes> WriteRandomItemsList;
        /// <summary>
        /// A list of the points being requested in this transaction
        /// </summary>
        public List<CmiPoint> PointsList;
        /// <summary>
        /// This is the type of data that is being returned in from the device
        /// </summary>
        public string DataType;
        /// <summary>
        /// represents the type in a float. This only useful when reading a particular type
        /// </summary>
        public float FloatValue;
        /// <summary>
        /// represents the type in an Int32. This only useful when reading a particular type
        /// </summary>
        public int LongValue;
        /// <summary>
        /// represents the type in an UInt32. This only useful when reading a particular type
        /// </summary>
        public uint ULongValue;
        /// <summary>
        /// represents the type in an UInt16. This only useful when reading a particular type
        /// </summary>
        public ushort UWordValue;
        /// <summary>
        /// represents the type in a byte. This only useful when reading a particular type
        /// </summary>
        public byte ByteValue;
        /// <summary>
        /// represents the type in a string. This only useful when reading a particular type
        /// The string is embedded in a CMI. This string will be populated upon reading and CMI<Action> return type
        /// </summary>
        public string StringValue;
        /// <summary>
        /// the Cmi value contained in the transaction
        /// </summary>
        public Cmi CmiValue;
        /// <summary>
        /// the units temperatures are read and written in (Celsius unless a reader asks otherwise)
        /// </summary>
        public eTemperatureUnits TemperatureUnits;
        /// <summary>
        /// DateTime fields stay DateTime.MinValue and TimeSpan fields stay TimeSpan.Zero until
        /// something stamps them. AddToTxQueue stamps PutInQueueTime with local time.
        /// </summary>
        public DateTime ActivityTime;
        public TimeSpan TimeoutTime;
        public byte RetryNumber;
        public byte MaxRetries;
        public int PriorityWrite;
        public DateTime PutInQueueTime;
        public DateTime SentTime;
        public DateTime RxTime;
        public TimeSpan TotalTime;
        public TimeSpan TimeInQueue;
        public TimeSpan TimeOnWire;
        public int UniqueId;
        public object Tag;
       
        #endregion

        #region Private fields
        
        /// <summary>
        /// Backing fields for the properties below. They stay null until assigned, and the setters
        /// accept null.
        /// </summary>
        private IWatbusComplete connection;
        private WatbusEventArgs watbusDevice;
        private List<int> listOfIntegers;
        /// <summary>
        /// the IWatbusConnection object used by the ezZone.Watbus.ConnectionLibrary
        /// </summary>
        public IWatbusComplete Connection
        {
            get { return connection; }
            set { connection = value; }
        }
        /// <summary>
        /// The WatbusEventArgs class, contains the Address, DisruptedSend, payload, Error string and MessageType
        /// </summary>
        public WatbusEventArgs WatbusDevice
        {
            get { return watbusDevice; }
            set { watbusDevice = value; }
        }
        /// <summary>
        /// A list of the objects for a single point event used in pasting
        /// </summary>
        public List<int> ListOfIntegers
        {
            get { return listOfIntegers; }
            set { listOfIntegers = value; }
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// the constructor of the Transaction class
        /// </summary>
        public Transaction()
        {
            // RetryNumber counts up from 0 toward MaxRetries, which defaults to 2.
            MaxRetries = 2;
            RetryNumber = 0;
            // The arguments are days, hours, minutes, seconds and milliseconds, so the default
            // timeout is 300 ms.
            TimeoutTime = new TimeSpan(0, 0, 0, 0, 300);
            State = "New";
            Address = 0x0;
            Command = "None";
            // DataType starts empty rather than null, so it can be compared without a null check
            // before any reply fills it.
            DataType = "";
            Class = 0x0;
            Member = 0x0;
            Instance = 0x0;
            // CmiValue is non-null from construction, while the request lists and callbacks are
            // left null.
            CmiValue = new Cmi();
            Tag = null;
            PriorityWrite = 0;
        }
        #endregion
    
    }
}
