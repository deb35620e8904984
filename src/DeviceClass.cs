/*
 * Represents one device reached over Watbus. It holds the device's parameter set, its discovery
 * results and its status flags, and it talks to the device by building Transaction objects and
 * queueing them on TransManagerRef. Every request method returns early when TransManagerRef is
 * null, and when a connection exists it uses the first entry in WatbusConnections. Replies come
 * back through callbacks, which update fields on this object or post text to OutputConsole.
 * Discovery runs in steps: the class list comes first, then instance and member lists for each
 * class, and each of those replies looks up the class that ClassListResponse stored earlier.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.IO;
using System.Collections;

namespace ModbusEditor
{
    public class DeviceClass
    {
        /// <summary>
        /// GoReadEnumResponse is the only method here that changes these three mount flags. It sets
        /// them from class 102, member 11, instances 1 to 3.
        /// </summary>
        public bool RMAFlashDriveMounted = false;
        public bool RMANorDriveMounted = false;
        public bool RMARAMDriveMounted = false;
        /// <summary>
        /// These names start empty, and no method in this class assigns them afterwards.
        /// </summary>
        public string FlashDriveName = "";
        public string NorDriveName = "";
        public string RamDriveName = "";
 
        //  Device constructor
        public DeviceClass()
        {
            // The WatbusEventArgs constructor replaces this default DeviceInfo after this
            // constructor finishes.
            DeviceInfo = new DeviceInfoClass();
            // DataClass is given this device as a back-reference, so it is created after the
            // device exists.
            Data = new DataClass(this);
            ParameterSet = new ParameterSetClass();
            Enums = new EnumsClass();
            OutputConsole = new Queue<string>();

            // Initialize custom lists
            DiscoveredClasses = new List<ClassInfoClass>();
            // The lists are created empty so that the response handlers can call Add and the
            // request methods can read WatbusConnections.Count without meeting null.
            DiscoveredModbusClasses = new List<ClassInfoClass>();
            DiscoveredFunctions = new List<byte>();
            DiscoveredFunctionsNames = new List<string>();
            WatbusConnections = new List<Watlow.EZZone.Watbus.Connection.IWatbusComplete>();

            // Every discovery flag starts false. RequestClassList, RequestFunctionList and the
            // response handlers then move discovery forward from this state.
            ClassesKnown = false;
            FunctionsKnown = false;
            AllInstancesKnown = false;
            AllMembersKnown = false;
            AddedToTree = false;
            AllDiscovered = false;
            InstanceMembersPending = false;
            RMAFlashDriveMounted = false;
            RMANorDriveMounted = false;
            RMARAMDriveMounted = false;
            NorDriveName = "";
            FlashDriveName = "";
            RamDriveName = ""; 
            ModbusDiscoveryComplete = false;
        }

        //  Constructor from WatbusDevice
        public DeviceClass(Watlow.EZZone.Watbus.WatbusEventArgs WatbusDevice)
            : this()
        {
            // this() has already run, so all lists exist here. The default DeviceInfo it created
            // is replaced by one built from the event args.
            this.WatbusDevice = WatbusDevice;
            DeviceInfo = new DeviceInfoClass(WatbusDevice);
        }

        /// <summary>
        /// Every request method copies this value onto its Transaction, so it must be set before
        /// requests are made.
        /// </summary>
        public Watlow.EZZone.Watbus.WatbusEventArgs WatbusDevice
        {
            get;
            set;
        }

        /// <summary>
        /// Does a linear search and returns the first parameter whose class, member and instance
        /// all match. It returns null when none match, so callers must check. The argument order is
        /// Class, Member, Instance, which differs from the common class/instance/member order.
        /// </summary>
        public ParameterClass FindParamViaCMI(byte Class, byte Member, byte Instance)
        {
            //  Search Data for a parameter that has the Class/Member/Instance
            foreach (ParameterClass P in ParameterSet.Parameters)
            {
                if (P.Class == Class && P.Member == Member && P.Instance == Instance)
                    return P;
            }

            return null;
        }

        /// <summary>
        /// Does a linear search like FindParamViaCMI, keyed on the CoE index and subindex. It
        /// returns the first match or null.
        /// </summary>
        public ParameterClass FindParamViaCoE(UInt16 CoeIndex, byte SubIndex)
        {
            //  Search Data for a parameter that has the CoE index/subindex
            foreach (ParameterClass P in ParameterSet.Parameters)
            {
                if (P.CoeIndex == CoeIndex && P.CoeSubIndex == SubIndex)
                    return P;
            }

            return null;
        }

        /// <summary>
        /// Queues a write of 106 to class 1, member 49, instance 1 at address 11. With no
        /// connection nothing is queued, so the callback never runs and OutputConsole gets no
        /// message at all.
        /// </summary>
        public void SendSaveNonVolatile()
        {
            Transaction T = new Transaction();
            if (TransManagerRef == null) return;
            //  Write over the watbus
            T.Command = "WriteSingle";
            T.Address = 11;
            T.Class = 1;
            T.Member = 49;
            T.Instance = 1;
            T.WatbusDevice = WatbusDevice;
            if (WatbusConnections.Count > 0)
            {
                T.Connection = WatbusConnections[0];
                T.UWordValue = 106;
                T.DataType = "WideEnum";
                T.WriteCallback = SendSaveNonVolatileResponse;
                T.PriorityWrite = 1;
                TransManagerRef.QueueRequest(T);
            }
        }

        /// <summary>
        /// A null transaction and any State other than "Success" both report that the save did not
        /// happen.
        /// </summary>
        void SendSaveNonVolatileResponse(Transaction Trans)
        {
            if (Trans == null)
            {
                OutputConsole.Enqueue("  Non-Volatile was NOT-saved!");
                return;
            }
            if (Trans.State == "Success")
                OutputConsole.Enqueue("  Non-Volatile Save was successfully executed!");
            else
                OutputConsole.Enqueue("  Non-Volatile was NOT-saved!");
        }
        
        /// <summary>
        /// Differs from GoWriteEnum only in the value field and DataType it sets. Both send their
        /// replies to GoWriteResponse and queue nothing when there is no connection.
        /// </summary>
        public void GoWriteString(byte Class, byte Member, byte Instance, string StringValue)
        {
            Transaction T = new Transaction();
            if (TransManagerRef == null) return;
            //  Write over the watbus
            T.Command = "WriteSingle";
            T.Address = 11;
            T.Class = Class;
            T.Member = Member;
            T.Instance = Instance;
            T.WatbusDevice = WatbusDevice;
            if (WatbusConnections.Count > 0)
            {
                T.Connection = WatbusConnections[0];
                T.StringValue = StringValue;
                T.DataType = "String";
                T.WriteCallback = GoWriteResponse;
                T.PriorityWrite = 1;
                TransManagerRef.QueueRequest(T);
            }
        }

        public void GoWriteEnum(byte Class, byte Member, byte Instance, ushort EnumValue)
        {
            Transaction T = new Transaction();
            if (TransManagerRef == null) return;
            //  Write over the watbus
            T.Command = "WriteSingle";
            T.Address = 11;
            T.Class = Class;
            T.Member = Member;
            T.Instance = Instance;
            T.WatbusDevice = WatbusDevice;
            if (WatbusConnections.Count > 0)
            {
                T.Connection = WatbusConnections[0];
                T.UWordValue = EnumValue;
                T.DataType = "WideEnum";
                T.WriteCallback = GoWriteResponse;
                T.PriorityWrite = 1;
                TransManagerRef.QueueRequest(T);
            }
        }
        
        /// <summary>
        /// Serves as the callback for both GoWriteString and GoWriteEnum. A null transaction and a
        /// non-Success state both log a failure, with slightly different punctuation.
        /// </summary>
        void GoWriteResponse(Transaction Trans)
        {
            if (Trans == null)
            {
                OutputConsole.Enqueue("  Enum write failed!");
                return;
            }

            if (Trans.State == "Success")
                OutputConsole.Enqueue("  Enum write passed");
            else
                OutputConsole.Enqueue("  Enum write failed.");
        }
        /// <summary>
        /// The reply handler is attached as WriteCallback even though this is a read.
        /// GoReadEnumResponse then looks through PointsList for the drive mount states.
        /// </summary>
        public void GoReadEnum(byte Class, byte Member, byte Instance)
        {
            Transaction T = new Transaction();
            if (TransManagerRef == null) return;
            //  Read over the watbus
            T.Command = "ReadSingle";
            T.Address = 11;
            T.Class = Class;
            T.Member = Member;
            T.Instance = Instance;
            T.WatbusDevice = WatbusDevice;
            if (WatbusConnections.Count > 0)
            {
                T.Connection = WatbusConnections[0];

                T.DataType = "WideEnum";
                T.WriteCallback = GoReadEnumResponse;
                T.PriorityWrite = 1;
                TransManagerRef.QueueRequest(T);
            }
        }
        /// <summary>
        /// Member 52 is fixed, so only the class and instance vary. Unlike the write methods above,
        /// this queues the request even when there is no connection and leaves Connection unset.
        /// </summary>
        public void GoReadClass(byte Class, byte Instance)
        {
            if (TransManagerRef == null) return;
            Transaction T = new Transaction();

            //  Read over the watbus
            T.Command = "ReadClass";
            T.Address = 11;
            T.Class = Class;
            T.Member = 52;
            T.Instance = Instance;
            T.WatbusDevice = WatbusDevice;
            if (WatbusConnections.Count > 0)
                T.Connection = WatbusConnections[0];
            // The class read reports through RmzModeResponse, the same handler ReadRmzMode uses;
            // only a read of class 1 sets RmzMode there.
            T.ReadCallback = RmzModeResponse;
            T.PriorityWrite = 1;
            TransManagerRef.QueueRequest(T);
        }
        
        /// <summary>
        /// Only class 102, member 11 points matter here. A flag becomes true exactly when the value
        /// equals 1662 and false for any other value, so a later read can clear a flag that was set
        /// earlier. For example, a point with instance 2 and value 1662 sets RMANorDriveMounted to
        /// true. Points for any other instance are ignored. Trans is not checked for null.
        /// </summary>
        public void GoReadEnumResponse(Transaction Trans)
        {
            foreach (CmiPoint P in Trans.PointsList)
            {
                if (P.Class == 102 && P.Member == 11)
                {
                    if (P.Instance == 1)
                    {
                        RMAFlashDriveMounted = (P.UInt16Value == 1662);
                    }

                    if (P.Instance == 2)
                    {
                        RMANorDriveMounted = (P.UInt16Value == 1662);
                    }
                    if (P.Instance == 3)
                    {
                        RMARAMDriveMounted = (P.UInt16Value == 1662);
                    }


                }
            }
        }

        /// <summary>
        /// Queues three writes in this order: member 15 is set to 0x246d, member 9 gets the string,
        /// then member 15 is set back to 0. The existing comments tie the string write to member
        /// 15's setting, so the sequence only has its intended effect if the writes reach the
        /// device in the order they were queued. Unlike GoWriteString, each write is queued even
        /// with no connection, and none has a callback, so nothing reports the outcome.
        /// </summary>
        public void SetModelNumber(string ModelNumber)
        {
            //  Set ModelNumberOrVersion to correct data type if needed
            if (TransManagerRef == null) return;
            Transaction T = new Transaction();
            T.Command = "WriteSingle";
            T.Address = 11;
            T.Class = 1;
            T.Member = 15;
            T.Instance = 1;
            T.WatbusDevice = WatbusDevice;
            if (WatbusConnections.Count > 0)
                T.Connection = WatbusConnections[0];
            T.UWordValue = 0x246d;            //   9357
            T.DataType = "UWord";
            T.WriteCallback = null;
            T.PriorityWrite = 1;
            TransManagerRef.QueueRequest(T);

            //  Write over the watbus
            T = new Transaction();
            T.Command = "WriteSingle";
            T.Address = 11;
            T.Class = 1;
            T.Member = 9;
            T.Instance = 1;
            T.WatbusDevice = WatbusDevice;
            if (WatbusConnections.Count > 0)
                T.Connection = WatbusConnections[0];
            T.StringValue = ModelNumber;
            T.DataType = "String";
            T.WriteCallback = null;
            T.PriorityWrite = 1;
            TransManagerRef.QueueRequest(T);

            //  Set ModelNumberOrVersion to correct data type
            //  Write over the watbus
            T = new Transaction();
            T.Command = "WriteSingle";
            T.Address = 11;
            T.Class = 1;
            T.Member = 15;
            T.Instance = 1;
            T.WatbusDevice = WatbusDevice;
            if (WatbusConnections.Count > 0)
                T.Connection = WatbusConnections[0];
            T.UWordValue = 0x0000;
            T.DataType = "UWord";
            T.WriteCallback = null;
            T.PriorityWrite = 1;
            TransManagerRef.QueueRequest(T);
        }

        /// <summary>
        /// Writes 0x001F (31) as a WideEnum to class 1, member 13, instance 1. No callback is
        /// attached, so success or failure is never reported to OutputConsole.
        /// </summary>
        public void FullDefaults()
        {
            if (TransManagerRef == null) return;
            Transaction T = new Transaction();
            //  Make custom full defaults call 
            T.Command = "WriteSingle";
            T.Address = 11;
            T.Class = 1;
            T.Member = 13;
            T.Instance = 1;
            T.WatbusDevice = WatbusDevice;
            if (WatbusConnections.Count > 0)
                T.Connection = WatbusConnections[0];
            T.UWordValue = 0x001F;
            T.DataType = "WideEnum";
            T.WriteCallback = null;
            T.PriorityWrite = 1;
            TransManagerRef.QueueRequest(T);
        }

        /// <summary>
        /// Reads class 1, instance 1 with member 52 at address 11. The result arrives in
        /// RmzModeResponse, which fills RmzMode and NewRmzMode.
        /// </summary>
        public void ReadRmzMode()
        {
            if (TransManagerRef == null) return;
            Transaction T = new Transaction();

            //  Read over the watbus
            T.Command = "ReadClass";
            T.Address = 11;
            T.Class = 1;
            T.Member = 52;
            T.Instance = 1;
            T.WatbusDevice = WatbusDevice;
            if (WatbusConnections.Count > 0)
                T.Connection = WatbusConnections[0];
            T.ReadCallback = RmzModeResponse;
            T.PriorityWrite = 1;
            TransManagerRef.QueueRequest(T);
        }

        /// <summary>
        /// Serves as the handler for both ReadRmzMode and GoReadClass. It looks at every point in
        /// the reply, not just the first one.
        /// </summary>
        public void RmzModeResponse(Transaction Trans)
        {
            foreach (CmiPoint P in Trans.PointsList)
            {
                // A class 1 point with member 52 overwrites RmzMode, whatever its instance. The
                // last such point in the list wins. NewRmzMode is set here but never cleared in
                // this class, so the consumer has to reset it.
                if (P.Class == 1 && P.Member == 52) // only this thing matters
                {
                    RmzMode = P.UInt16Value;
                    NewRmzMode = true;
                }
            }
        }

        /// <summary>
        /// Address 16 is kept only when there is no connection. With a connection the address
        /// becomes DeviceInfo.Zone, so zone 3 gives Address 3. The write is queued in both cases
        /// and has no callback.
        /// </summary>
        public void SetRmzMode(UInt16 NewMode)
        {
            if (TransManagerRef == null) return;
            Transaction T = new Transaction();

            //  Write over the watbus
            T.Command = "WriteSingle";
            T.Address = 16;
            T.Class = 1;
            T.Member = 52;
            T.Instance = 1;
            T.WatbusDevice = WatbusDevice;
            if (WatbusConnections.Count > 0)
            {
                T.Connection = WatbusConnections[0];
                T.Address = DeviceInfo.Zone;
            }
            T.UWordValue = NewMode;
            T.DataType = "WideEnum";
            T.WriteCallback = null;
            T.PriorityWrite = 1;
            TransManagerRef.QueueRequest(T);
        }

        /// <summary>
        /// ClassesRequested is set before the request is queued, so it stays true even if the reply
        /// never arrives.
        /// </summary>
        public void RequestClassList()
        {
            if (TransManagerRef == null) return;

            //  Add a transaction
            Transaction T = new Transaction();
            T.Command = "GetClassList";
            T.Address = DeviceInfo.Zone;
            ClassesRequested = true;
            T.WatbusDevice = WatbusDevice;
            if (WatbusConnections.Count > 0)
                T.Connection = WatbusConnections[0];
            T.ReadCallback = ClassListResponse;
            TransManagerRef.QueueRequest(T);
        }

        /// <summary>
        /// A null list returns early and leaves ClassesKnown false. Classes already in
        /// DiscoveredClasses are skipped, so a repeated reply adds no duplicates. An empty list
        /// still sets ClassesKnown to true.
        /// </summary>
        public void ClassListResponse(Transaction Trans)
        {
            if (Trans.ListOfIntegers == null) return;
            //  Loop through the Classes
            foreach (int ClassId in Trans.ListOfIntegers)
            {
                //  Lookup this class in our class info list if it isnt found
                if (null == DiscoveredClasses.Find(C => C.ClassId == ClassId))
                {
                    if (ClassId != 0x05 && ClassId != 0x15)//Excluding Class 5 and 21(value entry and refresh) here
                    {
                        ClassInfoClass Class = new ClassInfoClass();
                        Class.ClassId = (byte)ClassId;
                        // The display name comes from Protocol.ClassToString, using the same
                        // byte-cast id.
                        Class.Name = Protocol.ClassToString((byte)ClassId);
                        DiscoveredClasses.Add(Class);
                    }
                }
            }

            //  Discover the numbers
            ClassesKnown = true;
        }

        /// <summary>
        /// Unlike RequestClassList, this method sets its Requested flag after the callback is
        /// assigned but still before queueing.
        /// </summary>
        public void RequestFunctionList()
        {
            if (TransManagerRef == null) return;
            //  Add a transaction
            Transaction T = new Transaction();
            T.Command = "GetFunctionsList";
            T.Address = DeviceInfo.Zone;
            T.WatbusDevice = WatbusDevice;
            if (WatbusConnections.Count > 0)
                T.Connection = WatbusConnections[0];
            T.ReadCallback = FunctionListResponse;
            FunctionsRequested = true;
            TransManagerRef.QueueRequest(T);
        }

        /// <summary>
        /// There is no duplicate check, so a repeated reply appends the same codes again.
        /// DiscoveredFunctions and DiscoveredFunctionsNames stay parallel by index; for example,
        /// the list [3, 16] puts 3 and its name at index 0 and 16 and its name at index 1. A null
        /// list leaves FunctionsKnown false.
        /// </summary>
        public void FunctionListResponse(Transaction Trans)
        {
            if (Trans.ListOfIntegers == null) return;
            //  Loop through the Functions
            foreach (int FunctionCode in Trans.ListOfIntegers)
            {
                DiscoveredFunctions.Add((byte)FunctionCode);
                DiscoveredFunctionsNames.Add(Protocol.FunctionCodeAsString(FunctionCode));
            }
            //  Discover the numbers
            FunctionsKnown = true;
        }

        /// <summary>
        /// The class id is stored both in T.Class, which ClassInstancesResponse uses to find the
        /// class, and in CmiValue.ClassId.
        /// </summary>
        public void RequestInstanceList(byte ClassId)
        {
            if (TransManagerRef == null) return;
            //  Add a transaction
            Transaction T = new Transaction();
            T.Command = "GetClassInstances";
            T.Address = DeviceInfo.Zone;
            T.Class = ClassId;
            T.CmiValue.ClassId = ClassId;
            T.WatbusDevice = WatbusDevice;
            if (WatbusConnections.Count > 0)
                T.Connection = WatbusConnections[0];
            T.ReadCallback = ClassInstancesResponse;
            TransManagerRef.QueueRequest(T);
        }

        /// <summary>
        /// Has the same shape as RequestInstanceList. Its reply goes to ClassMemberListResponse,
        /// which matches on Trans.Class.
        /// </summary>
        public void RequestMemberList(byte ClassId)
        {
            if (TransManagerRef == null) return;
            //  Add a transaction
            Transaction T = new Transaction();
            T.Command = "DiscoverClassMembers";
            T.Address = DeviceInfo.Zone;
            T.Class = ClassId;
            T.CmiValue.ClassId = ClassId;
            T.WatbusDevice = WatbusDevice;
            if (WatbusConnections.Count > 0)
                T.Connection = WatbusConnections[0];
            T.ReadCallback = ClassMemberListResponse;
            TransManagerRef.QueueRequest(T);
        }

        /// <summary>
        /// Precondition: ClassListResponse must already have added the class to DiscoveredClasses,
        /// because the Find result is used without a null check. Instances are appended without
        /// deduplication, so repeating the request doubles the entries. InstancesFound is set even
        /// for an empty list.
        /// </summary>
        public void ClassInstancesResponse(Transaction Trans)
        {
            if (Trans.ListOfIntegers == null) return;
            //  Find and update class
            ClassInfoClass C = DiscoveredClasses.Find(C1 => C1.ClassId == Trans.Class);

            //  Loop through instances
            foreach (int InstanceId in Trans.ListOfIntegers)
            {
                C.InstanceList.Add((byte)InstanceId);
            }
            //  Update flag
            C.InstancesFound = true;
        }

        /// <summary>
        /// Has the same precondition as ClassInstancesResponse: the class must already be in
        /// DiscoveredClasses. MembersFound is set even when some members were filtered out.
        /// </summary>
        public void ClassMemberListResponse(Transaction Trans)
        {
            if (Trans.ListOfIntegers == null) return;
            //  Find and update class
            ClassInfoClass C = DiscoveredClasses.Find(C1 => C1.ClassId == Trans.Class);
            //  Loop through members
            foreach (int MemberId in Trans.ListOfIntegers)
            {
                // Class 1, member 0x0F is member 15, the same member SetModelNumber writes. Class
                // 3, member 0x15 is member 21. Only these two members depend on the file check.
                if (((Trans.Class == 0x01) && (MemberId == 0x0F)) || ((Trans.Class == 0x03) && (MemberId == 0x15)))
                {
                    // The relative path is resolved against the process's current directory, so
                    // the result depends on where the program was started.
                    if (File.Exists("CustomDeviceName.txt"))
                    {
                        C.MemberList.Add((byte)MemberId);
                    }
                }
                else
                {
                    C.MemberList.Add((byte)MemberId);
                }

            }
            //  Update flag
            C.MembersFound = true;
        }

        public DataClass Data;                          //  Holds all points
        public ObjectsContainer ObjectRef;              //  Holds associations
        public DeviceInfoClass DeviceInfo;              //  Data related to this device
        public ParameterSetClass ParameterSet;//  Data read from file and used by Pm
        public EnumsClass Enums;                        //  List of enums and their names
        public Queue<string> OutputConsole;
        public bool RequestFileViewRefresh;
        /// <summary>
        /// Must be assigned before any request method will do anything, because each of them
        /// returns early while this is null.
        /// </summary>
        public TransactionManagerClass TransManagerRef;
        public string ConnectionType;
        public string Type;
        /// <summary>
        /// RmzModeResponse sets both RmzMode and NewRmzMode. No method here clears NewRmzMode.
        /// </summary>
        public UInt16 RmzMode;
        public bool NewRmzMode;

        /// <summary>
        /// Within this class, the request methods set ClassesRequested and FunctionsRequested, and
        /// the response handlers set ClassesKnown and FunctionsKnown. The remaining flags are only
        /// cleared by the constructor.
        /// </summary>
        public bool ClassesRequested;
        public bool FunctionsRequested;
        public bool ClassesKnown;
        public bool FunctionsKnown;
        public bool AllInstancesKnown;
        public bool AllMembersKnown;
        public bool AddedToTree;
        public bool AllDiscovered;
        public bool InstanceMembersPending;
        //  Doc class infos
        public List<ClassInfoClass> DiscoveredClasses;
        public List<ClassInfoClass> DiscoveredModbusClasses;
        public List<byte> DiscoveredFunctions;
        public List<string> DiscoveredFunctionsNames;
        /// <summary>
        /// The constructor does not create these three lists, so they stay null until something
        /// assigns them.
        /// </summary>
        public List<Watlow.EZZone.Watbus.ModbusListRecord> ModbusDecoderList;
        public List<Watlow.EZZone.Watbus.CipListRecord> CipDecoderList;

        public List<int> ModbusClasses;
        public bool ModbusDiscoveryComplete;

        /// <summary>
        /// Only index 0 is ever used. Each request method checks Count before reading it.
        /// </summary>
        public List<Watlow.EZZone.Watbus.Connection.IWatbusComplete> WatbusConnections;
    }
}
