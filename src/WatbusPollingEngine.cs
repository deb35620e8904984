/*
 * Drives Watbus traffic for one client. A background thread takes transactions from the client's
 * priority transmit queue first, then from its normal one, and starts the library request each one
 * names. Every target device, told apart by name, bus location and zone, gets a FIFO of
 * transactions awaiting replies, paired by index with a RequestInfo whose UniqueId travels with
 * each request. The library's reply callbacks use that id to find the device queue under a lock on
 * SentQueueList, take the oldest transaction as the one answered, fill in results and state, and
 * most pass it to the client's RxQueue. Client must be set before anything is sent, and Stop or
 * Terminate ends the loop.
 */
namespace ModbusEditor
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Threading;
    using System.IO;
    using Watlow.EZZone.Watbus;
    using Watlow.EZZone.Watbus.Connection;
    using System.Windows.Forms;
    using System.Resources;


    /// <summary>
    /// One instance serves one WatbusClientClass, reached through Client. It reads that client's
    /// PriorityTxQueue and TxQueue and writes finished transactions to its RxQueue. Its state,
    /// counters included, is kept in public fields that callers read directly, and nothing here
    /// resets the counters.
    /// </summary>
    public class WatbusPollingEngine
    {
        /// <summary>
        /// Most transactions one device may have waiting for replies. When a device's queue holds
        /// 100, the polling thread leaves the next request for it at the head of its transmit queue
        /// and retries every 20 ms. Because that item stays at the head, requests for other devices
        /// queued behind it wait as well.
        /// </summary>
        const int cSENT_QUEUE_MAX = 100;

        /// <summary>
        /// Key of one device queue: a device matches only when name, bus location and zone are all
        /// equal. UniqueId is the queue's position plus one, so the third device seen gets index 2
        /// and id 3.
        /// </summary>
        public struct RequestInfo
        {
            public int UniqueId;
            public string DeviceName;
            public string DeviceLocation;
            public int DeviceZone;
        }

        /// <summary>
        /// One FIFO per device of transactions sent and not yet answered. Index i here and in
        /// SentQueueInfoList describe the same device, because both lists are appended together.
        /// This list is also the object that every lock in the class uses.
        /// </summary>
        public List<Queue<Transaction>> SentQueueList;

        /// <summary>
        /// Null until the first device queue is created. Only the polling thread adds to it; the
        /// callbacks only search it.
        /// </summary>
        public List<RequestInfo> SentQueueInfoList;
        
        /// <summary>
        /// Rises once per loop pass that found an item in either transmit queue.
        /// </summary>
        public int SentMetric = 0;
        
        /// <summary>
        /// Passes in which the head item could not be sent because its device queue was full. Each
        /// such pass also sleeps 20 ms.
        /// </summary>
        public int NoRoomMetric = 0;

        /// <summary>
        /// Passes in which both transmit queues were empty. Each one sleeps 20 ms, so there are at
        /// most about 50 idle passes a second.
        /// </summary>
        public int IdleMetric = 0;

        /// <summary>
        /// Replies with a failing status. It also counts GetClassListResponse id mismatches and
        /// GetClassInstanceResponse class mismatches.
        /// </summary>
        public int BadResponses = 0;

        /// <summary>
        /// Raised by most reply callbacks on success. The two discovery callbacks also raise it
        /// once before they check the status.
        /// </summary>
        public int Responses = 0;

        /// <summary>
        /// Matched replies, good or bad, counted by the class, list, names and multi-attribute
        /// callbacks.
        /// </summary>
        public int Metrics_ClassReadResponses = 0;

        /// <summary>
        /// Failed replies or null queue entries in those same callbacks, plus failed function-list
        /// and class-instance replies.
        /// </summary>
        public int Metrics_BadClassReadResponses = 0;

        /// <summary>
        /// Times the WriteCustomDefaults library call threw. Any exception counts, whatever its
        /// cause.
        /// </summary>
        public int Metrics_WriteCustomDefaultsTooLarge = 0;

        /// <summary>
        /// Set true by the polling thread as its last act, so readers can tell that the loop has
        /// ended after Stop or Terminate.
        /// </summary>
        public bool ThreadExitedMetric = false;

        /// <summary>
        /// Replaced, not appended to, each time GetClassListResponse sees a reply whose id differs
        /// from its transaction's.
        /// </summary>
        public string ErrorInfoString = "";

        

        /// <summary>
        /// Maps a parameter name id to its display name. It is loaded from ParameterNames.csv and
        /// read by the names callbacks.
        /// </summary>
        public Dictionary<int, string> ParameterNamesDictionary;


        /// <summary>
        /// The polling thread starts before the parameter file is read. It only waits for Client to
        /// be set (or for Stop), so it does not depend on the dictionary. A missing
        /// ParameterNames.csv makes File.ReadAllLines throw out of the constructor, even though the
        /// thread is already running; it is a background thread, so it does not keep the process
        /// alive.
        /// </summary>
        public WatbusPollingEngine()
        {
            // Created before the thread starts, because the thread and every send use it.
            // SentQueueInfoList stays null until the first device is seen.
            this.SentQueueList = new List<Queue<Transaction>>();

            // Must be true before Start. Otherwise the thread's wait loop and main loop would both
            // fall through at once and it would exit.
            this.Running = true;

            // Start processing thread
            Thread thread = new Thread(this.Polling_Thread)
            {
                Priority = ThreadPriority.AboveNormal,
                IsBackground = true
            };
            thread.Start();

            
            // Read parameter names file into a dictionary
            // ParameterNames.csv - format is id,name

            string[] nameLines = File.ReadAllLines("ParameterNames.csv");
            // Each line is split on every comma. The first field must parse as an int and the
            // second becomes the name, so a name containing a comma is cut at it. The empty catch
            // skips a line that does not parse, lacks a second field or repeats an id, so the
            // first entry for an id wins.
            this.ParameterNamesDictionary = new Dictionary<int, string>();
            foreach (string line in nameLines)
            {
                try
                {
                    // split the parameter id from its name
                    string[] items = line.Split(',');

                    // try to interpret as number
                    int key = Int32.Parse(items[0]);

                    // finally, add to collection
                    this.ParameterNamesDictionary.Add(key, items[1]);
                }
                catch
                {
                }
            }

            return;
        }

        /// <summary>
        /// Finalizer: clears Running so a loop still going ends on its next pass, and empties the
        /// list of device queues.
        /// </summary>
        ~WatbusPollingEngine()
        {
            this.Running = false;

            this.SentQueueList.Clear();

            return;

        }

        /// <summary>
        /// Read by the polling thread on every pass. Only the constructor, Stop, Terminate and the
        /// finalizer set it.
        /// </summary>
        bool _Running;
        public bool Running
        {
            get
            {
                return this._Running;
            }

            private set
            {
                this._Running = value;
            }
        }

        private WatbusClientClass _Client;

        /// <summary>
        /// The polling thread checks this every 50 ms until it is non-null. After that it reads
        /// this property on each pass, and the callbacks use it to reach RxQueue.
        /// </summary>
        public WatbusClientClass Client
        {
            get
            {
                return this._Client;
            }

            set
            {
                this._Client = value;
            }
        }
        
        /// <summary>
        /// Only clears Running. The loop sees the change on its next pass, after any send in
        /// progress, and nothing waits for the thread to finish.
        /// </summary>
        public void Stop()
        {
            this.Running = false;
        }

        /// <summary>
        /// Same effect as Stop.
        /// </summary>
        public void Terminate()
        {
            this.Running = false;
        }

        /// <summary>
        /// Each pass sends at most one item. The normal queue is looked at only in passes where the
        /// priority queue is empty, so a steady flow of priority items holds back timed polls.
        /// </summary>
        private void Polling_Thread()
        {
            this.ThreadExitedMetric = false;

            // If Running turns false while Client is still null, the thread skips the main loop
            // and goes straight to setting ThreadExitedMetric.
            while (this.Client == null && this.Running)
            {
                Thread.Sleep(50);
            }

            // Client is read again on each pass, so once it is set it must stay non-null; nothing
            // below checks it again.
            while (this.Running)
            {
                Transaction TItem;
                int QueueIndex;
                
                // Process priority items first, allows writes to process immediately
                if (this.Client.PriorityTxQueue.Count > 0)
                {
                    // Counted before the item is looked at, so this counts attempts, including
                    // items that are left waiting for lack of room.
                    this.SentMetric++;

                    // The item is only taken off the queue once its device has room, so a full
                    // device queue holds it back (in order) instead of losing it.
                    if (this.Client.PriorityTxQueue.TryPeek(out TItem))
                    {
                        if (TItem != null)
                        {
                            // find which sent queue matches the destination device, if any
                            QueueIndex = this.FindRequestQueue(TItem);

                            // if update item doesn't have a queue or queue is full don't send
                            if ((QueueIndex != 999) && (this.SentQueueList[QueueIndex].Count < cSENT_QUEUE_MAX))
                            {
                                this.Client.PriorityTxQueue.TryDequeue(out TItem);
                                // SendRequest puts the item on its device queue before calling the
                                // library, and that device queue is what the next room check
                                // counts.
                                this.SendRequest(TItem);
                            }
                            else
                            {
                                this.NoRoomMetric++;
                                // Sleeps before retrying the same head item. Items for other
                                // devices behind it are not looked at in the meantime.
                                Thread.Sleep(20);
                            }
                        }
                    }

                }
                else
                {
                    // then normal timer driven poll requests
                    if (this.Client.TxQueue.Count > 0)
                    {
                        this.SentMetric++;

                        if (this.Client.TxQueue.TryPeek(out TItem))
                        {
                            if (TItem != null)
                            {
                                // find which sent queue matches the destination device, if none then create a new queue
                                QueueIndex = this.FindRequestQueue(TItem);

                                // if update item doesn't have a queue or queue is full don't send
                                if ((QueueIndex != 999) && (this.SentQueueList[QueueIndex].Count < cSENT_QUEUE_MAX))
                                {
                                    // Same order as the priority branch: peek, find or create the
                                    // device queue, check for room, and only then dequeue and
                                    // send.
                                    this.Client.TxQueue.TryDequeue(out TItem);
                                    this.SendRequest(TItem);
                                }
                                else    // no room in queue so back up and wait
                                {
                                    this.NoRoomMetric++;
                                    Thread.Sleep(20);
                                }
                            }
                        }

                    }

                    // Delay if no transactions were processed above
                    else
                    {
                        // Reached only when both transmit queues were empty at the checks above.
                        Thread.Sleep(20);
                        this.IdleMetric++;
                    }
                }

            }

            // signal thread exit
            this.ThreadExitedMetric = true;
        }
        

        // try to locate a queue to hold responses from this device
        int FindRequestQueue(Transaction T)
        {
            int index;


            // The position is counted while walking SentQueueInfoList, so the returned index also
            // addresses the matching queue in SentQueueList.
            index = 0;
            // The list is null before any device queue exists. In that case the search is skipped
            // and a queue is created.
            if ( null != this.SentQueueInfoList)
            {
                foreach (RequestInfo InfoObject in this.SentQueueInfoList)
                {
                    if ((InfoObject.DeviceName == T.WatbusDevice.name)
                    &&  (InfoObject.DeviceLocation == T.WatbusDevice.busLocation)
                    &&  (InfoObject.DeviceZone == T.WatbusDevice.zone))
                    {
                        return index;
                    }

                    index++;
                }
            }

            // With no match, a new queue is made and T takes its id. The new queue is last in the
            // list, so Count - 1 is its index. This means the returned index always names an
            // existing queue.
            T.UniqueId = this.CreateNewSentQueue(T);
            return SentQueueList.Count - 1;

        }

        // used to locate a queue to hold responses from a given transaction, used by poll thread on responses
        int FindExistingSentQueue(int compareValue)
        {
            int index;

            index = 0;
            // Callers hold the SentQueueList lock during this search. It matches on UniqueId
            // alone; since ids are position plus one, id 3 is found at index 2.
            foreach (RequestInfo InfoObject in this.SentQueueInfoList)
            {

                if (InfoObject.UniqueId == compareValue)
                {
                    return index;
                }

                index++;
            }

            // 999 is the not-found value that every callback tests for.
            return 999;    // no device found
        }


        // Create a new holding queue for responses and for transaction identification
        int CreateNewSentQueue(Transaction T)
        {
            RequestInfo info;

            info = new RequestInfo();



            // The device key is copied from the transaction's WatbusDevice, so later transactions
            // with equal name, location and zone share this queue.
            info.DeviceName = T.WatbusDevice.name;
            info.DeviceLocation = T.WatbusDevice.busLocation;
            info.DeviceZone = T.WatbusDevice.zone;

            // The id is the queue's position counted from 1, so each device's queue has its own
            // id however quickly the queues are created.
            info.UniqueId = this.SentQueueList.Count + 1;

            // enqueue on both first so that response can be expected; under the lock the
            // callbacks take, since they walk these lists on the library's threads
            lock (this.SentQueueList)
            {
                // Created lazily for the first device, inside the lock that the callbacks also
                // hold, so they do not see the lists mid-change.
                if (null == this.SentQueueInfoList)
                {
                    this.SentQueueInfoList = new List<RequestInfo>();
                }
                this.SentQueueInfoList.Add(info);


                // create a new queue to hold sent transactions for this device
                Queue<Transaction> queue = new Queue<Transaction>();

                // Added right after its RequestInfo, which keeps the two lists the same length and
                // in step.
                this.SentQueueList.Add(queue);
            }

            // Returns the id, not the index. Callers that need the index use SentQueueList.Count -
            // 1 instead.
            return info.UniqueId;

        }

        
        /// <summary>
        /// Puts T on its device queue, marks it Sent, then starts the library request named by
        /// T.Command, passing T.UniqueId so the callback can find the queue again. The callback is
        /// not tied to T itself: it takes whichever transaction is oldest in that device's queue,
        /// so replies for one device are taken to arrive in the order the requests were sent.
        /// </summary>
        void SendRequest( Transaction T )
        {

            WatbusEventArgs Args;
            DataRepresentation Format;
            IWatbusComplete Connection;
            Int32 Index;
            bool Found;

            Index = 0;
            Found = false;
            if (null != this.SentQueueInfoList)
            {
                if (this.SentQueueInfoList.Count > 0)
                {
                    // When called from the polling loop, FindRequestQueue has already made a queue
                    // for T's device, so this search finds it. The not-found branch below covers
                    // the case where no queue exists.
                    foreach (RequestInfo InfoObject in this.SentQueueInfoList)
                    {
                        // add transactions to existing queue
                        if ((InfoObject.DeviceLocation == T.WatbusDevice.busLocation)
                        &&  (InfoObject.DeviceName == T.WatbusDevice.name)
                        &&  (InfoObject.DeviceZone == T.WatbusDevice.zone))
                        {
                            // The enqueue must happen before the library call, or a quick callback
                            // would find the queue empty and drop the reply. Callbacks dequeue on
                            // the library's threads, so both sides take the list's lock.
                            lock (this.SentQueueList)
                            {
                                this.SentQueueList[Index].Enqueue(T);    // puts on actual queue to hold transaction until response is received
                            }
                            Found = true;

                            // FindRequestQueue sets T.UniqueId only when it creates a queue, so
                            // this is where a transaction for a known device gets its id.
                            T.UniqueId = InfoObject.UniqueId;

                            break;
                        }
                        
                        Index++;
                    }
                }
            }

            if (!Found)
            {
                T.UniqueId = this.CreateNewSentQueue(T);

                // CreateNewSentQueue appends, so the new queue is the last one.
                Index = this.SentQueueList.Count - 1;

                lock (this.SentQueueList)
                {
                    this.SentQueueList[Index].Enqueue(T);
                }
            }

            // delay to allow the transaction to display in graph
            Thread.Sleep(2);


            // call library functions to send request here
            // callback tells us how it went...

            T.State = "Sent";


            // Both the connection and the device addressing come from the transaction itself; this
            // class holds no connection of its own.
            Connection = T.Connection;
            Args = T.WatbusDevice;

            // Format is used only by the WriteSingle calls. Any DataType not listed, such as
            // Float, REAL or String, falls to uint8; the WriteSingle calls for those types use
            // overloads that take no format.
            switch (T.DataType)
            {
                case "UByte": Format = DataRepresentation.uint8; break;
                // Byte and UByte both map to uint8. The char representation is chosen only by
                // _Byte.
                case "Byte": Format = DataRepresentation.uint8; break;
                case "_Byte": Format = DataRepresentation._char; break;

                case "UWord": Format = DataRepresentation.ushort_; break;
                case "Word": Format = DataRepresentation.short_; break;

                case "ULong": Format = DataRepresentation.uint_; break;
                case "Long": Format = DataRepresentation.int_; break;


                case "Enum": Format = DataRepresentation.enum_; break;
                case "WideEnum": Format = DataRepresentation.eWideEnum; break;

                case "CMI": Format = DataRepresentation.cmi; break;

                default: Format = DataRepresentation.uint8; break;
            }

            // Each case passes T.UniqueId as its last argument, and the callback reads it back as
            // statusInfo.UniqueId. A Command with no case makes no library call, and T stays in
            // its device queue.
            switch (T.Command)
            {
                case "DiscoverInstances":
                    //TYPE_DISCOVER_INSTANCE = 0x0502,  //  void DiscoverInstances(byte timeToLive, byte destZone, int classId, ClassInstanceResponse responseCallback)

                    Connection.DiscoverInstances(Args.deviceType, Args.zone, T.Class, new ClassInstanceResponse(this.ClassInstanceResponse), T.UniqueId);
                    break;

                case "DiscoverClassMembers":
                    //TYPE_DISCOVER_MEMBER = 0x0503,    //  void DiscoverMembers(byte timeToLive, byte destZone, int classId, ClassMembersResponse responseCallback)
                    Connection.DiscoverMembers(Args.deviceType, Args.zone, T.Class, new ClassMembersResponse(this.ClassMemberResponse), T.UniqueId);
                    break;

                case "ReadSingle":
                    // SingleValueResponse
                    Connection.GetValue(Args.deviceType, Args.zone, T.Class, T.Instance, T.Member, T.TemperatureUnits, new GetSetValueResponse(this.GetValueResponse), T.UniqueId);
                    break;

                // ReadSingleNames, ReadSingleInstance and ReadInstances all issue the same
                // GetValue call with the same callback. Only ReadSingle uses GetValueResponse.
                case "ReadSingleNames":
                    // SingleNamesValueResponse
                    Connection.GetValue(Args.deviceType, Args.zone, T.Class, T.Instance, T.Member, T.TemperatureUnits, new GetAllAttributesResponse(this.ReadSingleNamesResponse), T.UniqueId);
                    break;

                case "ReadSingleInstance":
                    // SingleInstanceResponse
                    Connection.GetValue(Args.deviceType, Args.zone, T.Class, T.Instance, T.Member, T.TemperatureUnits, new GetAllAttributesResponse(this.ReadSingleNamesResponse), T.UniqueId);
                    break;

                case "ReadInstances":
                    // SingleInstanceResponse
                    Connection.GetValue(Args.deviceType, Args.zone, T.Class, T.Instance, T.Member, T.TemperatureUnits, new GetAllAttributesResponse(this.ReadSingleNamesResponse), T.UniqueId);
                    break;

                case "ReadClass":
                    //TYPE_GET_CLASS = 0x0319,   //  void GetClass(byte timeToLive, byte destZone, int classId, int instance, eTemperatureUnits tempUnits,  GetAllValueResponse responseCallback)
                    Connection.GetClass(Args.deviceType, Args.zone, T.Class, T.Instance, T.TemperatureUnits, new GetAllValueResponse(this.GetClassResponse), T.UniqueId);
                    break;
                    
                case "ReadRandom":
                    //TYPE_GET_ATTRIBUTES = 0x0313,       //   void GetRandomAttributes(byte timeToLive, byte destZone, List<TreeNode> nodeList, List<WatbusAttributes> attributeList, eTemperatureUnits tempUnits, GetMultipleAttributesResponse responseCallback)
                    Connection.GetRandomAttributes(Args.deviceType, Args.zone, T.ReadRandomRequestList, T.ReadRandomAttributesList, T.TemperatureUnits, new GetMultipleAttributesResponse(this.GetMultipleResponse), T.UniqueId);
                    break;

                // The list replies do not reach RxQueue. GetModbusListResponse writes its result
                // into the transaction's Device instead.
                case "GetModbusDecoder":
                    Connection.GetList(Args.deviceType, Args.zone, eListId.list_Modbus, new GetListResponse(this.GetModbusListResponse), T.UniqueId);
                    break;

                case "GetCipDecoder":
                    Connection.GetList(Args.deviceType, Args.zone, eListId.list_CipClassId, new GetListResponse(this.GetCipListResponse), T.UniqueId);
                    break;

                // ReadRandom gets typed values through GetMultipleResponse, while
                // ReadRandomInstances and ReadRandomNames share GetMultipleNamesResponse, which
                // also fills in names.
                case "ReadRandomInstances":
                    //TYPE_GET_ATTRIBUTES = 0x0313,       //   void GetRandomAttributes(byte timeToLive, byte destZone, List<TreeNode> nodeList, List<WatbusAttributes> attributeList, eTemperatureUnits tempUnits, GetMultipleAttributesResponse responseCallback)
                    Connection.GetRandomAttributes(Args.deviceType, Args.zone, T.ReadRandomRequestList, T.ReadRandomAttributesList, T.TemperatureUnits, new GetMultipleAttributesResponse(this.GetMultipleNamesResponse), T.UniqueId);
                    break;

                case "ReadRandomNames":
                    //TYPE_GET_ATTRIBUTES = 0x0313,       //   void GetRandomAttributes(byte timeToLive, byte destZone, List<TreeNode> nodeList, List<WatbusAttributes> attributeList, eTemperatureUnits tempUnits, GetMultipleAttributesResponse responseCallback)
                    Connection.GetRandomAttributes(Args.deviceType, Args.zone, T.ReadRandomRequestList, T.ReadRandomAttributesList, T.TemperatureUnits, new GetMultipleAttributesResponse(this.GetMultipleNamesResponse), T.UniqueId);
                    break;

                case "WriteRandom":
                    //TYPE_SET_RANDOM = 0x0311,    //     void SetRandomValues(byte timeToLive, byte destZone, List<CMI> cmiList, eTemperatureUnits tempUnits, SetRandomValuesResponse responseCallback)
                    Connection.SetRandomValues(Args.deviceType, Args.zone, T.WriteRandomItemsList, T.TemperatureUnits, new SetRandomValuesResponse(this.WriteMultipleResponse), T.UniqueId);
                    break;

                case "EraseCustomDefaults":
                    //TYPE_WRITE_FILE = 0x1107,            // void WriteFile(byte timeToLive, byte destZone, byte fileInstance, byte bankId, ushort fileOffset, ushort fileLength, string fileName, byte[] fileData, WriteFileResponse responseCallback)
                    //to destroy the custom defaults file:
                    //Write a file with byte ID_FILE_INSTANCE = 0
                    //Bank ID (byte bankId ) is 0 for the startup file
                    //FileOffset is 0
                    //FileLength is 0
                    //File Data is empty
                    Connection.EraseCustomDefaults(Args.deviceType, Args.zone, new WriteFileResponse(this.WriteFileResponse), T.UniqueId);
                    break;

                // If the library throws, T is marked Failed and taken out of its device queue;
                // the requests sent before it stay queued for their replies.
                case "WriteCustomDefaults":
                    //TYPE_WRITE_FILE = 0x1107,            // void WriteFile(byte timeToLive, byte destZone, byte fileInstance, byte bankId, ushort fileOffset, ushort fileLength, string fileName, byte[] fileData, WriteFileResponse responseCallback)
                    try
                    {
                        Connection.WriteCustomDefaults(Args.deviceType, Args.zone, T.WriteRandomItemsList, new WriteFileResponse(this.WriteFileResponse), T.UniqueId);
                    }
                    catch
                    {
                        this.Metrics_WriteCustomDefaultsTooLarge++;

                        T.State = "Failed";

                        lock (this.SentQueueList)
                        {
                            // Index is the device queue found above. It is checked against the
                            // list length before use.
                            if (Index < this.SentQueueList.Count)
                            {
                                if (this.SentQueueList[Index].Count > 0)
                                {
                                    // Rebuilds the queue without T, keeping the other transactions
                                    // in their order. The new queue is stored at the same index,
                                    // so it stays paired with its RequestInfo.
                                    this.SentQueueList[Index] = new Queue<Transaction>(this.SentQueueList[Index].Where(x => x != T));

                                }
                            }
                        }
                    }
                    break;

                case "WriteFile":
                    //TYPE_WRITE_FILE = 0x1107,            // void WriteFile(byte timeToLive, byte destZone, byte fileInstance, byte bankId, ushort fileOffset, ushort fileLength, string fileName, byte[] fileData, WriteFileResponse responseCallback)
                    Byte[] Data;

                    Data = new Byte[110];

                    Connection.WriteFile(Args.deviceType, Args.zone, 0, 0, 0, (ushort)SentQueueList.Count, "junk.txt", Data, new WriteFileResponse(this.WriteFileResponse), T.UniqueId);


                    break;

                case "GetClassList":
                    // DeviceClasses
                    //TYPE_CLASS_INFO = 0x0505,    // void DiscoverClasses(byte timeToLive, byte destZone, DeviceClassesResponse responseCallback)
                    Connection.DiscoverClasses(Args.deviceType, Args.zone, new DeviceClassesResponse(this.GetClassListResponse), T.UniqueId);
                    break;

                case "GetFunctionList":
                    // DeviceFunctions
                    //TYPE_FUNCTION_INFO = 0x0506,    // void DiscoverFunctions(byte timeToLive, byte destZone, DiscoverFunctionsResponse responseCallback)
                    Connection.DiscoverFunctions( Args.deviceType, Args.zone, new DiscoverFunctionsResponse(this.GetFunctionsListResponse), T.UniqueId);
                    break;

                // GetFunctionList and GetFunctionsList are two names for the same request.
                case "GetFunctionsList":
                    // DeviceFunctions
                    //TYPE_FUNCTION_INFO = 0x0506,    // void DiscoverFunctions(byte timeToLive, byte destZone, DiscoverFunctionsResponse responseCallback)
                    Connection.DiscoverFunctions(Args.deviceType, Args.zone, new DiscoverFunctionsResponse(this.GetFunctionsListResponse), T.UniqueId);
                    break;

                // Same DiscoverInstances request as the DiscoverInstances command, but answered by
                // GetClassInstanceResponse, which also checks the class in the reply.
                case "GetClassInstances":                                           // Get Instances for class  (includes Functions!)
                    // retrieve instances for a class
                    //TYPE_DISCOVER_INSTANCE = 0x0502,  //  void DiscoverInstances(byte timeToLive, byte destZone, int classId, ClassInstanceResponse responseCallback)

                    Connection.DiscoverInstances(Args.deviceType, Args.zone, T.Class, new ClassInstanceResponse(this.GetClassInstanceResponse), T.UniqueId);
                    break;

                case "WriteSingle":                
                    //TYPE_SET_VALUE = 0x0325,     // non-random void SetValue(byte timeToLive, byte destZone, byte classId, byte instance, byte memberId, DataRepresentation tempRep, long val, eTemperatureUnits tempUnits,  GetSetValueResponse responseCallback)
                    
                    switch (T.DataType)
                    {
                        // Enum is sent from ByteValue, WideEnum from UWordValue, and Format tells
                        // the library the width.
                        case "UByte":
                        case "Byte":
                        case "_Byte":
                        case "Enum":
                            Connection.SetValue(Args.deviceType, Args.zone, T.Class, T.Instance, T.Member, Format, T.ByteValue, T.TemperatureUnits, new GetSetValueResponse(this.SetValueResponse), T.UniqueId);
                            break;

                        case "UWord":
                        case "WideEnum":
                            Connection.SetValue(Args.deviceType, Args.zone, T.Class, T.Instance, T.Member, Format, T.UWordValue, T.TemperatureUnits, new GetSetValueResponse(this.SetValueResponse), T.UniqueId);
                            break;

                        case "ULong":
                            Connection.SetValue(Args.deviceType, Args.zone, T.Class, T.Instance, T.Member, Format, T.ULongValue, T.TemperatureUnits, new GetSetValueResponse(this.SetValueResponse), T.UniqueId);
                            break;

                        // Word and Long both send LongValue; Format, short_ or int_, tells the
                        // library how wide to write it.
                        case "Word":
                        case "Long":
                            Connection.SetValue(Args.deviceType, Args.zone, T.Class, T.Instance, T.Member, Format, T.LongValue, T.TemperatureUnits, new GetSetValueResponse(this.SetValueResponse), T.UniqueId);
                            break;

                        // These overloads take no DataRepresentation, so Format plays no part
                        // here.
                        case "Float":
                        case "REAL":
                            Connection.SetValue(Args.deviceType, Args.zone, T.Class, T.Instance, T.Member, T.FloatValue, T.TemperatureUnits, new GetSetValueResponse(this.SetValueResponse), T.UniqueId);
                            break;


                        case "String":
                            Connection.SetValue(Args.deviceType, Args.zone, T.Class, T.Instance, T.Member, T.StringValue, T.TemperatureUnits, new GetSetValueResponse(this.SetValueResponse), T.UniqueId);
                            break;

                        case "CMI":
                            Connection.SetValue(Args.deviceType, Args.zone, T.Class, T.Instance, T.Member, T.CmiValue, T.TemperatureUnits, new GetSetValueResponse(this.SetValueResponse), T.UniqueId);
                            break;

                        default:
                            // By the time this throws, T is already in its device queue and marked
                            // Sent. The exception leaves SendRequest and Polling_Thread, neither
                            // of which catches it.
                            throw new System.NotImplementedException(String.Format("Data type {0} not implemented", T.DataType));
                    }
                    break;
            }
        }

        // ClassInstanceResponse - called back by Watlow library when Class Scan Response is received

        void ClassInstanceResponse(int classId, List<int> instanceList, CallbackStatusInfo statusInfo)
        {
            Transaction TItem;
            Int32 queueIndex;

            // Lookup and dequeue stay inside one lock. That way two callbacks for the same device
            // cannot take the same transaction, and the polling thread cannot add a queue during
            // the search.
            lock (this.SentQueueList)
            {
                queueIndex = this.FindExistingSentQueue(statusInfo.UniqueId);


                // An unknown id, or a queue that is already empty, means no transaction is
                // waiting. The reply is then dropped without touching any counter.
                if ( (queueIndex == 999)   // response not found now, so ignore
                  || (this.SentQueueList[queueIndex].Count < 1))   // already has response - ignore
                {
                    return;
                }

                // The oldest outstanding transaction for this device is taken as the one this
                // reply answers.
                TItem = this.SentQueueList[queueIndex].Dequeue();
            }

            this.Responses++;

            // On failure the transaction is already off its device queue, so it is dropped. It is
            // neither retried nor passed to RxQueue, and its State stays Sent.
            if (statusInfo.Status != CallbackStatus.Successfull)
            {
                this.BadResponses++;
                return;
            }

            TItem.ListOfIntegers = instanceList;

            TItem.Class = (Byte)classId;

            this.Responses++;

            TItem.State = "Success";

            // Hands the finished transaction to the client's receive queue, where the client reads
            // its results.
            this.Client.RxQueue.Enqueue(TItem);


            return;
        }

        // Class Member Response
        void ClassMemberResponse(int classId, List<int> memberList, CallbackStatusInfo statusInfo)
        {
            Transaction TItem;
            Int32 queueIndex;

            // Same match-and-dequeue as ClassInstanceResponse. Here the reply fills ListOfIntegers
            // with member ids.
            lock (this.SentQueueList)
            {
                queueIndex = this.FindExistingSentQueue(statusInfo.UniqueId);


                if ((queueIndex == 999)   // response not found now, so ignore
                  || (this.SentQueueList[queueIndex].Count < 1))   // already has response - ignore
                {
                    return;
                }


                TItem = this.SentQueueList[queueIndex].Dequeue();
            }

            this.Responses++;

            if (statusInfo.Status != CallbackStatus.Successfull)
            {
                this.BadResponses++;
                return;
            }

            TItem.ListOfIntegers = memberList;

            TItem.Class = (Byte)classId;

            this.Responses++;

            TItem.State = "Success";

            this.Client.RxQueue.Enqueue(TItem);


            return;

        }


        // SingleValueResponse

        void GetValueResponse(WatbusAttributes memberAttributes, CallbackStatusInfo statusInfo)
        {
            Transaction TItem;

            Int32 queueIndex;

            lock (this.SentQueueList)
            {
                // Unlike the two discovery callbacks, this one raises Responses only on success.
                queueIndex = this.FindExistingSentQueue(statusInfo.UniqueId);


                if ((queueIndex == 999)   // response not found now, so ignore
                  || (this.SentQueueList[queueIndex].Count < 1))   // already has response - ignore
                {
                    return;
                }


                TItem = this.SentQueueList[queueIndex].Dequeue();
            }

            if (statusInfo.Status != CallbackStatus.Successfull)
            {
                this.BadResponses++;
                return;
            }

            // A new list replaces any earlier points and holds one point for the single member
            // read.
            TItem.PointsList = new List<CmiPoint>();

            CmiPoint point = new CmiPoint();


            // write values into point

            point.Class = (Byte) memberAttributes.ClassId;
            point.Instance = (Byte) memberAttributes.Instance;
            point.Member = (Byte) memberAttributes.MemberId;

        
            // ParseValue sets DataType and fills only the field that matches the reply's
            // representation.
            ParseValue(memberAttributes, point);

            TItem.PointsList.Add(point);

            this.Responses++;

            TItem.State = "Success";

            this.Client.RxQueue.Enqueue(TItem);


            return;
        }


        // GetClass Response 

        void GetClassResponse(DeviceType deviceType, Int32 zone, Dictionary<Int32, WatbusAttributes> memberCollection, CallbackStatusInfo statusInfo)
        {
            Transaction TItem;

            CmiPoint point;

            int queueIndex;

            lock (this.SentQueueList)
            {
                queueIndex = this.FindExistingSentQueue(statusInfo.UniqueId);


                if ((queueIndex == 999)   // response not found now, so ignore
                  || (this.SentQueueList[queueIndex].Count < 1))   // already has response - ignore
                {
                    return;
                }


                TItem = this.SentQueueList[queueIndex].Dequeue();
            }

            // Counted for every matched reply, good or bad.
            this.Metrics_ClassReadResponses++;

            if (statusInfo.Status != CallbackStatus.Successfull)
            {
                this.Metrics_BadClassReadResponses++;
                this.BadResponses++;
                return;
            }


            TItem.PointsList = new List<CmiPoint>();

            // One point per member. The member id comes from the dictionary key, while class and
            // instance come from the attributes.
            foreach (KeyValuePair<Int32, WatbusAttributes> keyPair in memberCollection)
            {
                point = new CmiPoint();

                point.Class = (Byte)keyPair.Value.ClassId;
                point.Instance = (Byte)keyPair.Value.Instance;
                point.Member = (Byte)keyPair.Key;


                ParseValue(keyPair.Value, point);


                TItem.PointsList.Add(point);
            }

            TItem.State = "Success";

            this.Responses++;

            this.Client.RxQueue.Enqueue(TItem);


            return;
        }



        // WriteFile Response, some are for WriteUserData operation

        void WriteFileResponse(Byte FileInstance, Byte BankId, UInt16 FileOffset, UInt16 FileLength, String FileName, CallbackStatusInfo statusInfo)
        {
            Transaction TItem;
            Int32 queueIndex;

            lock (this.SentQueueList)
            {
                queueIndex = this.FindExistingSentQueue(statusInfo.UniqueId);


                if ((queueIndex == 999)   // response not found now, so ignore
                  || (this.SentQueueList[queueIndex].Count < 1))   // already has response - ignore
                {
                    return;
                }


                TItem = this.SentQueueList[queueIndex].Dequeue();
            }

            // The file fields in the reply are not read. Only the status decides between dropping
            // the transaction and passing it on as Success.
            if (statusInfo.Status != CallbackStatus.Successfull)
            {
                this.BadResponses++;
                return;
            }


            TItem.State = "Success";

            this.Responses++;

            this.Client.RxQueue.Enqueue(TItem);

            return;
        }


        // Modbus Get List response

        void GetModbusListResponse(eListId ListId, List<ListRecord> ListOfRecords, CallbackStatusInfo statusInfo)
        {
            Int32 queueIndex;

            Transaction TItem;

            lock (this.SentQueueList)
            {
                queueIndex = this.FindExistingSentQueue(statusInfo.UniqueId);


                if ((queueIndex == 999)   // response not found now, so ignore
                  || (this.SentQueueList[queueIndex].Count < 1))   // already has response - ignore
                {
                    return;
                }


                TItem = this.SentQueueList[queueIndex].Dequeue();
            }


            // Device no longer is part of the list...  can't update!
            if (TItem == null)
            {
                // A null entry taken from the device queue is counted as a bad class read, and
                // nothing else happens.
                this.Metrics_BadClassReadResponses += 1;

                return;
            }

            // The reply is written into the device object that the transaction carries, not into
            // the transaction, and nothing is put on RxQueue.
            DeviceClass Device = TItem.Device;


            this.Metrics_ClassReadResponses += 1;

            if (statusInfo.Status != CallbackStatus.Successfull)
            {
                this.Metrics_BadClassReadResponses++;

                this.BadResponses++;

                // The flag is set even on failure, so anything waiting on ModbusDiscoveryComplete
                // is released with whatever decoder list the device already has.
                Device.ModbusDiscoveryComplete = true;

                return;
            }


            Watlow.EZZone.Watbus.ModbusListRecord NewRecord;

            // The foreach casts each record to ModbusListRecord. A record of another type would
            // throw InvalidCastException inside this callback.
            foreach (ModbusListRecord currentRecord in ListOfRecords)
            {
                NewRecord = new Watlow.EZZone.Watbus.ModbusListRecord();
                NewRecord.ClassId = currentRecord.ClassId;
                NewRecord.Size = currentRecord.Size;
                NewRecord.Base = currentRecord.Base;

                // Both lists are created together for the first record. A device whose decoder
                // list already exists keeps adding to it, so a repeated reply appends its records
                // again.
                if (Device.ModbusDecoderList == null)
                {
                    Device.ModbusDecoderList = new List<Watlow.EZZone.Watbus.ModbusListRecord>();
                    Device.ModbusClasses = new List<int>();
                }

                Device.ModbusDecoderList.Add(NewRecord);

                // ModbusClasses keeps each class id once, while ModbusDecoderList keeps every
                // record. Two records for one class therefore give two decoder entries but one
                // class id.
                if ( !Device.ModbusClasses.Contains(currentRecord.ClassId) )
                {
                    Device.ModbusClasses.Add(currentRecord.ClassId);
                }

                // The check is against DiscoveredClasses, so a class already found by general
                // discovery is skipped. A class not found there is added to
                // DiscoveredModbusClasses once for each record that names it, and ids 5 and 21 are
                // never added.
                if (Device.DiscoveredClasses.Find(c => c.ClassId == currentRecord.ClassId) == null)
                {
                    if ((currentRecord.ClassId != 5) && (currentRecord.ClassId != 21))
                    {
                        ClassInfoClass I = new ClassInfoClass();
                        I.ClassId = (Byte)currentRecord.ClassId;
                        I.Name = Protocol.ClassToString(I.ClassId);

                        Device.DiscoveredModbusClasses.Add(I);
                    }
                }
            }



            TItem.State = "Success";

            // Set last, after every record has been stored.
            Device.ModbusDiscoveryComplete = true;

            return;
        }


        // Cip Get List response (not used at this time during read)

        void GetCipListResponse(eListId ListId, List<ListRecord> ListOfRecords, CallbackStatusInfo statusInfo)
        {
            Int32 queueIndex;

            Transaction TItem;

            lock (this.SentQueueList)
            {
                queueIndex = this.FindExistingSentQueue(statusInfo.UniqueId);


                if ((queueIndex == 999)   // response not found now, so ignore
                  || (this.SentQueueList[queueIndex].Count < 1))   // already has response - ignore
                {
                    return;
                }


                TItem = this.SentQueueList[queueIndex].Dequeue();
            }

            if (TItem == null)
            {
                this.Metrics_BadClassReadResponses += 1;

                return;
            }

            // Like the Modbus list reply, results go into TItem.Device. This one sets no
            // completion flag, and nothing goes to RxQueue.
            DeviceClass Device = TItem.Device;


            this.Metrics_ClassReadResponses += 1;

            if (statusInfo.Status != CallbackStatus.Successfull)
            {
                this.Metrics_BadClassReadResponses++;

                this.BadResponses++;

                return;
            }


            Watlow.EZZone.Watbus.CipListRecord newRecord;

            // Each record is cast to CipListRecord, copied field by field into a new record, and
            // appended to CipDecoderList, which is created on first use.
            foreach (CipListRecord currentRecord in ListOfRecords)
            {
                newRecord = new Watlow.EZZone.Watbus.CipListRecord();
                newRecord.ClassId = currentRecord.ClassId;
                newRecord.Instances = currentRecord.Instances;
                newRecord.Revision = currentRecord.Revision;

                if (Device.CipDecoderList == null)
                {
                    Device.CipDecoderList = new List<Watlow.EZZone.Watbus.CipListRecord>();
                }

                Device.CipDecoderList.Add(newRecord);

            }



            TItem.State = "Success";

            return;

        }

        
        /// <summary>
        /// Answers ReadSingleNames, ReadSingleInstance and ReadInstances with one point. The point
        /// carries every typed view of the value, the name id, access, representation and display
        /// name.
        /// </summary>
        void ReadSingleNamesResponse(WatbusAttributes memberAttributes, CallbackStatusInfo statusInfo)
        {
            Transaction TItem;

            CmiPoint point;

            int queueIndex;


            lock (this.SentQueueList)
            {
                queueIndex = this.FindExistingSentQueue(statusInfo.UniqueId);


                if ((queueIndex == 999)   // response not found now, so ignore
                  || (this.SentQueueList[queueIndex].Count < 1))   // already has response - ignore
                {
                    return;
                }


                TItem = this.SentQueueList[queueIndex].Dequeue();
            }


            if (TItem == null)
            {
                this.Metrics_BadClassReadResponses += 1;

                return;
            }


            this.Metrics_ClassReadResponses += 1;

            if (statusInfo.Status != CallbackStatus.Successfull)
            {
                // On failure the transaction gets an empty point list but is not passed on.
                TItem.PointsList = new List<CmiPoint>();

                this.Metrics_BadClassReadResponses++;
                this.BadResponses++;
                return;

            }


            TItem.PointsList = new List<CmiPoint>();

            point = new CmiPoint();

            point.Class = (Byte)memberAttributes.ClassId;
            point.Instance = (Byte)memberAttributes.Instance;
            point.Member = (Byte)memberAttributes.MemberId;

            // Each field holds the same value cut to that field's width. With ValueAsLong
            // 0x12345678, ByteValue is 0x78, while UInt16Value and Int16Value are both 0x5678.
            point.UInt32Value = (UInt32)memberAttributes.ValueAsLong;
            point.Int32Value = (Int32)memberAttributes.ValueAsLong;
            point.Int16Value = (Int16)memberAttributes.ValueAsLong;
            point.IntValue = (Int32)memberAttributes.ValueAsLong;
            point.StringValue = memberAttributes.ValueAsString;
            point.UInt16Value = (UInt16)memberAttributes.ValueAsLong;
            point.ByteValue = (Byte)memberAttributes.ValueAsLong;

            // Cmi properties (int4) - InstanceId, MemberId, ClassID
            point.CmiValue.ClassId = (((Int32)memberAttributes.ValueAsLong) & 0x0F);
            // Splits the low three 4-bit groups: a value of 0x321 gives ClassId 1, MemberId 2 and
            // InstanceId 3.
            point.CmiValue.MemberId = (((Int32)memberAttributes.ValueAsLong) & 0xF0) >> 4;
            point.CmiValue.InstanceId = (((Int32)memberAttributes.ValueAsLong) & 0xF00) >> 8;
            point.FloatValue = memberAttributes.ValueAsFloat;

            point.NameID = memberAttributes.NameID;
            point.StringValue = memberAttributes.ValueAsString;

            point.Access = memberAttributes.Access.ToString();

            // Cast straight from the DataRepresentation enum, rather than mapped through the code
            // table in ParseValue.
            point.DataType = (Byte)memberAttributes.Representation;

            // look up the parameter name
            try
            {
                // TryGetValue writes the name straight into the point, and an unknown id gives
                // N/Av. A null dictionary makes the call throw, and the catch then gives the
                // missing-file label.
                if (!this.ParameterNamesDictionary.TryGetValue(memberAttributes.NameID, out point.NameString))
                {
                    point.NameString = "N/Av";
                }
            }
            catch
            {
                point.NameString = "ParameterNames.csv_Missing";
            }

            TItem.PointsList.Add(point);

            this.Responses++;

            TItem.State = "Success";

            this.Client.RxQueue.Enqueue(TItem); 

            return;
        }

        // GetMultipleNamesResponse

        void GetMultipleNamesResponse(List<WatbusAttributes> memberAttributes, CallbackStatusInfo statusInfo)
        {
            Transaction TItem;

            int queueIndex;

            CmiPoint point;


            lock (this.SentQueueList)
            {
                queueIndex = this.FindExistingSentQueue(statusInfo.UniqueId);


                if ((queueIndex == 999)   // response not found now, so ignore
                  || (this.SentQueueList[queueIndex].Count < 1))   // already has response - ignore
                {
                    return;
                }


                TItem = this.SentQueueList[queueIndex].Dequeue();
            }


            if (TItem == null)
            {
                this.Metrics_BadClassReadResponses += 1;

                return;
            }


            this.Metrics_ClassReadResponses += 1;

            if (statusInfo.Status != CallbackStatus.Successfull)
            {
                TItem.PointsList = new List<CmiPoint>();

                this.Metrics_BadClassReadResponses++;
                this.BadResponses++;
                return;


            }


            TItem.PointsList = new List<CmiPoint>();


            // One point per attribute, filled the same way as in ReadSingleNamesResponse.
            foreach (WatbusAttributes attribute in memberAttributes)
            {
                point = new CmiPoint();

                point.Class = (Byte)attribute.ClassId;
                point.Instance = (Byte)attribute.Instance;
                point.Member = (Byte)attribute.MemberId;

                point.UInt32Value = (UInt32)attribute.ValueAsLong;
                point.Int32Value = (Int32)attribute.ValueAsLong;
                point.Int16Value = (Int16)attribute.ValueAsLong;
                point.IntValue = (Int32)attribute.ValueAsLong;
                point.StringValue = attribute.ValueAsString;
                point.UInt16Value = (UInt16)attribute.ValueAsLong;
                point.ByteValue = (Byte)attribute.ValueAsLong;

                // Cmi properties (int4) - InstanceId, MemberId, ClassID
                point.CmiValue.ClassId = (((Int32)attribute.ValueAsLong   ) & 0x0F);
                // Shifting before masking gives the same nibbles as the mask-then-shift form in
                // ReadSingleNamesResponse; for 0x321 the results are again 1, 2 and 3.
                point.CmiValue.MemberId = (((Int32)attribute.ValueAsLong >> 4 ) & 0x0f);
                point.CmiValue.InstanceId = (((Int32)attribute.ValueAsLong >> 8 ) & 0x0f);


                point.NameID = attribute.NameID;
                point.StringValue = attribute.ValueAsString;
                point.FloatValue = attribute.ValueAsFloat;

                point.Access = attribute.Access.ToString();

                point.DataType = (Byte)attribute.Representation;

                // look up the parameter name
                try
                {
                    if (!this.ParameterNamesDictionary.TryGetValue(attribute.NameID, out point.NameString))
                    {
                        point.NameString = "N/Av";
                    }
                }
                catch
                {
                    point.NameString = "ParameterNames.csv_Missing";
                }


                TItem.PointsList.Add(point);
            }

            this.Responses++;

            TItem.State = "Success";

            this.Client.RxQueue.Enqueue(TItem); 

            return;
        }


        // GetMultipleResponse
        void GetMultipleResponse(List<WatbusAttributes> memberAttributes, CallbackStatusInfo statusInfo)
        {
            Int32 queueIndex;
            Transaction TItem;
            CmiPoint point;

            lock (this.SentQueueList)
            {
                queueIndex = this.FindExistingSentQueue(statusInfo.UniqueId);


                if ((queueIndex == 999)   // response not found now, so ignore
                  || (this.SentQueueList[queueIndex].Count < 1))   // already has response - ignore
                {
                    return;
                }


                TItem = this.SentQueueList[queueIndex].Dequeue();
            }
            
            if (TItem == null)
            {
                this.Metrics_BadClassReadResponses += 1;

                return;
            }


            this.Metrics_ClassReadResponses += 1;

            if (statusInfo.Status != CallbackStatus.Successfull)
            {
                TItem.PointsList = new List<CmiPoint>();


                this.Metrics_BadClassReadResponses++;
                this.BadResponses++;
                return;

            }


            TItem.PointsList = new List<CmiPoint>();


            foreach (WatbusAttributes attribute in memberAttributes)
            {
                point = new CmiPoint();

                point.Class = (Byte)attribute.ClassId;
                point.Instance = (Byte)attribute.Instance;
                point.Member = (Byte)attribute.MemberId;


                // Only the field that matches the representation is set, together with a type
                // code. Here uint8 and _char both give 2, while ParseValue gives uint8 the code 1;
                // eCmi copies the whole Cmi.
                switch (attribute.Representation)
                {
                    case Watlow.EZZone.Watbus.DataRepresentation.uint8:
                        point.ByteValue = (Byte)attribute.ValueAsLong;
                        point.DataType = 2;  // Char
                        break;

                    case Watlow.EZZone.Watbus.DataRepresentation._char:
                        point.ByteValue = (Byte)attribute.ValueAsLong;
                        point.DataType = 2;  // Char
                        break;

                    case Watlow.EZZone.Watbus.DataRepresentation.ushort_:
                        point.UInt16Value = (UInt16)attribute.ValueAsLong;
                        point.DataType = 3;  // UShort
                        break;

                    case Watlow.EZZone.Watbus.DataRepresentation.short_:
                        point.Int16Value = (Int16)attribute.ValueAsLong;
                        point.DataType = 4;  // Short
                        break;

                    case Watlow.EZZone.Watbus.DataRepresentation.uint_:
                        point.UInt32Value = (UInt32)attribute.ValueAsLong;
                        point.DataType = 5;  // UInt32
                        break;
                    case Watlow.EZZone.Watbus.DataRepresentation.int_:
                        point.Int32Value = (Int32)attribute.ValueAsLong;
                        point.DataType = 6;  // Int32
                        break;

                    case Watlow.EZZone.Watbus.DataRepresentation.eCmi:
                        point.CmiValue = attribute.ValueAsCmi;
                        point.DataType = 12;  // Cmi
                        break;

                    case Watlow.EZZone.Watbus.DataRepresentation.eFloat:
                        point.FloatValue = attribute.ValueAsFloat;
                        point.DataType = 8;  // Float
                        break;

                    case Watlow.EZZone.Watbus.DataRepresentation.eWideEnum:
                        point.UInt16Value = (UInt16)attribute.ValueAsLong;
                        point.DataType = 15;  // WideEnum
                        break;

                    case Watlow.EZZone.Watbus.DataRepresentation.eStringZ:
                        point.StringValue = attribute.ValueAsString;
                        point.DataType = 9;  // String
                        break;

                    // Any other representation, enum_ among them, leaves the value and DataType as
                    // a new CmiPoint has them.
                    default:
                        break;
                }


                TItem.PointsList.Add(point);
            }

            this.Responses++;

            TItem.State = "Success";

            this.Client.RxQueue.Enqueue(TItem); 

            return;
        }

        // WriteMultipleResponse

        void WriteMultipleResponse(List<Cmi> ListOfErrors, CallbackStatusInfo statusInfo)
        {
            Transaction TItem;
            Int32 queueIndex;
            
            lock (this.SentQueueList)
            {
                queueIndex = this.FindExistingSentQueue(statusInfo.UniqueId);


                if ((queueIndex == 999)   // response not found now, so ignore
                  || (this.SentQueueList[queueIndex].Count < 1))   // already has response - ignore
                {
                    return;
                }

                TItem = this.SentQueueList[queueIndex].Dequeue();
            }

            // Unlike the read callbacks, a failed write still reaches RxQueue, marked Exception,
            // so the client sees the outcome. The list of failed items in the reply is not read.
            if (statusInfo.Status != CallbackStatus.Successfull)
            {
                this.BadResponses++;
                TItem.State = "Exception";
            }
            else
            {
                this.Responses++;
                TItem.State = "Success";
            }

            this.Client.RxQueue.Enqueue(TItem);

            return;
        }


        // SetValueResponse

        void SetValueResponse(WatbusAttributes memberAttributes, CallbackStatusInfo statusInfo)
        {
            Transaction TItem;

            Int32 queueIndex;

            lock (this.SentQueueList)
            {
                queueIndex = this.FindExistingSentQueue(statusInfo.UniqueId);


                if ((queueIndex == 999)   // response not found now, so ignore
                  || (this.SentQueueList[queueIndex].Count < 1))   // already has response - ignore
                {
                    return;
                }


                TItem = this.SentQueueList[queueIndex].Dequeue();
            }

            // Works like WriteMultipleResponse: a failure passes the transaction on as Exception
            // and a success as Success. The echoed attributes are not read.
            if (statusInfo.Status != CallbackStatus.Successfull)
            {
                this.BadResponses++;
                TItem.State = "Exception";
            }
            else
            {
                this.Responses++;
                TItem.State = "Success";
            }
            this.Client.RxQueue.Enqueue(TItem);

            return;
        }

            
        /// <summary>
        /// Sets Point's DataType code and the one value field that matches the reply's
        /// representation. GetValueResponse and GetClassResponse use it.
        /// </summary>
        private void ParseValue(WatbusAttributes Value, CmiPoint Point)
        {
            switch (Value.Representation)
            {
                case Watlow.EZZone.Watbus.DataRepresentation.uint8:
                    Point.DataType = 1;
                    Point.ByteValue = (Byte)Value.ValueAsLong;
                    break;

                // The char value goes into IntValue, not ByteValue.
                case Watlow.EZZone.Watbus.DataRepresentation._char:
                    Point.DataType = 2;
                    Point.IntValue = (Int32)Value.ValueAsLong;
                    break;

                case Watlow.EZZone.Watbus.DataRepresentation.ushort_:
                    Point.DataType = 3;
                    Point.UInt16Value = (UInt16)Value.ValueAsLong;
                    break;

                case Watlow.EZZone.Watbus.DataRepresentation.short_:
                    Point.DataType = 4;
                    Point.Int16Value = (Int16)Value.ValueAsLong;
                    break;


                case Watlow.EZZone.Watbus.DataRepresentation.uint_:
                    Point.DataType = 5;
                    Point.UInt32Value = (UInt32)Value.ValueAsLong;
                    break;

                case Watlow.EZZone.Watbus.DataRepresentation.int_:
                    Point.DataType = 6;
                    Point.Int32Value = (Int32)Value.ValueAsLong;
                    break;

                case Watlow.EZZone.Watbus.DataRepresentation.eFloat:
                    Point.DataType = 8;
                    Point.FloatValue = Value.ValueAsFloat;
                    break;

                case Watlow.EZZone.Watbus.DataRepresentation.eStringZ:
                    Point.DataType = 9;
                    Point.StringValue = Value.ValueAsString;
                    break;

                // enum_ gets code 7 and ByteValue; eWideEnum gets code 15 and UInt16Value.
                case Watlow.EZZone.Watbus.DataRepresentation.enum_:
                    Point.DataType = 7;
                    Point.ByteValue = (Byte)Value.ValueAsLong;
                    break;

                case Watlow.EZZone.Watbus.DataRepresentation.eWideEnum:
                    Point.DataType = 15;
                    Point.UInt16Value = (UInt16)Value.ValueAsLong;
                    break;

                // The three cmi parts are copied one by one into the point's existing CmiValue.
                case Watlow.EZZone.Watbus.DataRepresentation.cmi:
                    Point.DataType = 12;
                    Point.CmiValue.ClassId = Value.ValueAsCmi.ClassId;
                    Point.CmiValue.MemberId = Value.ValueAsCmi.MemberId;
                    Point.CmiValue.InstanceId = Value.ValueAsCmi.InstanceId;
                    break;

                // An unknown representation keeps the raw value in IntValue with code 0.
                default:
                    Point.DataType = 0;  // reserved
                    Point.IntValue = (Int32)Value.ValueAsLong;
                    break;
            }

        }


        /// <summary>
        /// Answers GetClassList. Besides the usual queue match, it compares the reply's id with the
        /// dequeued transaction's own UniqueId. On a mismatch the class list is recorded in
        /// ErrorInfoString and the transaction is dropped.
        /// </summary>
        void GetClassListResponse(List<int> classList, CallbackStatusInfo statusInfo)
        {
            Transaction TItem;

            WatbusConnection SomeConnection;
            
            int queueIndex;


            // The cast runs before the lock. A Connection that is not a WatbusConnection throws
            // here, before any transaction is dequeued.
            SomeConnection = (WatbusConnection)statusInfo.Connection;


            lock (this.SentQueueList)
            {
                queueIndex = this.FindExistingSentQueue(statusInfo.UniqueId);


                if ((queueIndex == 999)   // response not found now, so ignore
                  || (this.SentQueueList[queueIndex].Count < 1))   // already has response - ignore
                {
                    return;
                }


                TItem = this.SentQueueList[queueIndex].Dequeue();
            }

            // A null entry is dropped without being counted.
            if (TItem == null)
            {
                return;
            }

            if (statusInfo.Status != CallbackStatus.Successfull)
            {
                this.BadResponses++;

                return;
            }


            if (statusInfo.UniqueId != TItem.UniqueId)
            {
                // The text becomes the part number followed by each class id, each followed by a
                // space, and it replaces the previous text.
                this.ErrorInfoString = TItem.WatbusDevice.partNumber.ToString()+ " ";
                foreach( int myInt in classList) 
                {
                    this.ErrorInfoString += myInt.ToString() + " ";
                }
                this.BadResponses++;
            }
            else
            {
                TItem.ListOfIntegers = classList;
                TItem.State = "Success";
                this.Responses++;
                this.Client.RxQueue.Enqueue(TItem);
            }

            return;
        }

        /// <summary>
        /// Answers both GetFunctionList and GetFunctionsList. On success it passes the function ids
        /// on in ListOfIntegers without raising Responses; on failure it raises only
        /// Metrics_BadClassReadResponses.
        /// </summary>
        void GetFunctionsListResponse(List<int> functionList, CallbackStatusInfo statusInfo)
        {
            Transaction TItem;

            int queueIndex;
            
            lock (this.SentQueueList)
            {
                queueIndex = this.FindExistingSentQueue(statusInfo.UniqueId);

                if ((queueIndex == 999)   // response not found now, so ignore
                  || (this.SentQueueList[queueIndex].Count < 1))   // already has response - ignore
                {
                    return;
                }

                TItem = this.SentQueueList[queueIndex].Dequeue();
            }

            if (TItem == null)
            {
                return;
            }

 
            if (statusInfo.Status != CallbackStatus.Successfull)
            {
                this.Metrics_BadClassReadResponses++;
                return;
            }


            TItem.ListOfIntegers = functionList;

            TItem.State = "Success";
            this.Client.RxQueue.Enqueue(TItem);


            return;
        }

        //GetClassInstanceResponse
        void GetClassInstanceResponse(int classId, List<int> InstanceList, CallbackStatusInfo statusInfo)
        {
            Transaction TItem;

            Int32 queueIndex;

            lock (this.SentQueueList)
            {
                queueIndex = this.FindExistingSentQueue(statusInfo.UniqueId);

                if ((queueIndex == 999)   // response not found now, so ignore
                  || (this.SentQueueList[queueIndex].Count < 1))   // already has response - ignore
                {
                    return;
                }


                TItem = this.SentQueueList[queueIndex].Dequeue();
            }
            
            if (TItem == null)
            {
                return;
            }

            // The class check comes first, so a reply for another class is marked Misaligned even
            // if it also failed. A misaligned transaction is not passed to RxQueue.
            if (classId != TItem.Class)
            {
                this.BadResponses++;
                TItem.State = "Misaligned";
            }
            else if (statusInfo.Status != CallbackStatus.Successfull)
            {
                this.Metrics_BadClassReadResponses++;
                this.BadResponses++;
                return;
            }
            else
            {
                // Only a reply for the requested class with a good status delivers its instance
                // list.
                TItem.ListOfIntegers = InstanceList;
                TItem.State = "Success";

                // poll response to count correct responses
                this.Responses++;

                this.Client.RxQueue.Enqueue(TItem);
            }




            return;
        }
    }
}
