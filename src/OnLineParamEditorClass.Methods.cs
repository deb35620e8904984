/*
 * Runs an online parameter editor that reads and writes device parameters through a transaction
 * manager and shows the results in a TreeView and a DataGridView. Request methods build
 * Transaction objects and store the tree nodes a reply must fill in TreeNodeListList. They carry
 * that list's index in the transaction and queue it on the device's TransManagerRef. Read
 * callbacks tag the transaction's StringValue and put it on TransResponseQueue under a lock; the
 * 40 ms QueueTimer drains that queue on the UI thread in HandleResponses, which either updates
 * tree nodes or adds grid rows. Values typed into the grid go out through WritePending, and a
 * write reply arms a countdown that ReadbackTimer turns into a fresh read of the written
 * parameter. BuildTreeView and AppendTreeView lay out device, class, member and instance nodes
 * with placeholder text that later name and value replies replace.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Collections.Generic;
using Watlow.EZZone.Watbus;



namespace ModbusEditor
{
    /// <summary>
    /// Holds the editor's shared state: the device list, the tree and grid it fills, the response
    /// queue and the node lists that replies are matched against. Controls are changed only from
    /// timer ticks, so callbacks from the transaction manager never touch them directly.
    /// </summary>
    internal class OnLineParamEditorClass
    {
        /// <summary>
        /// Set by the caller; SaveToNv and LoadThisTreeView read it without a null check, while
        /// FindDevice returns null when it is null.
        /// </summary>
        public System.Collections.Generic.List<DeviceClass> Devices;
        /// <summary>
        /// Created empty in the constructor and searched by GetSetByName on ProductType.
        /// </summary>
        public System.Collections.Generic.List<ParameterSetClass> ParameterSets;
        public ParameterSetClass ParameterSet;
        public ObjectSet ClassObjects;

        /// <summary>
        /// Must be assigned before BuildTreeView or AppendTreeView runs, and before any reply is
        /// drained, because HandleResponses calls Tree.BeginUpdate whenever the queue is not empty.
        /// </summary>
        public TreeView Tree = null;
        /// <summary>
        /// Rows carry the device in Row.Tag and the parameter in the instance cell's Tag;
        /// WritePending and the grid branch of HandleResponses both rely on that layout.
        /// </summary>
        public DataGridView GridView;

        /// <summary>
        /// Most request methods replace this with the target device's own manager before queuing;
        /// ReadParam and WriteParam use whatever it already holds, so it must have been set by the
        /// caller or by an earlier request.
        /// </summary>
        public TransactionManagerClass TransManagerRef;
        public DiscoveryServiceClass DiscoveryServiceRef;

        /// <summary>
        /// Device count seen by the last LoadThisTreeView rebuild; starting at 0 means an empty
        /// Devices list causes no rebuild.
        /// </summary>
        int LastDevCount = 0;

        /// <summary>
        /// Hand-off between the transaction manager's callbacks and the UI thread; every access is
        /// made inside lock (TransResponseQueue).
        /// </summary>
        Queue<Transaction> TransResponseQueue;

        /// <summary>
        /// WinForms timers raise Tick on the UI thread, which is why tree and grid changes are made
        /// from this timer rather than from the callbacks.
        /// </summary>
        System.Windows.Forms.Timer QueueTimer;
        /// <summary>
        /// Counts DelayedReadback down after a write reply and then re-reads the written parameter.
        /// </summary>
        System.Windows.Forms.Timer ReadbackTimer;
        /// <summary>
        /// Set by SelectionMovedHandler when it sends a read and cleared at the start of every
        /// HandleResponses call, so further selections are ignored only until the next QueueTimer
        /// tick.
        /// </summary>
        bool WaitingForData;

        /// <summary>
        /// Grid column positions.
        /// </summary>
        const int COLUMN_INSTANCE = 0;
        const int COLUMN_NAME = 1;
        const int COLUMN_VALUE = 2;
        /// <summary>
        /// The only column the user edits; WritePending and DuplicateWrites read it, and sent
        /// values are emptied from it.
        /// </summary>
        const int COLUMN_NEW_VALUE = 3;
        /// <summary>
        /// Filled only for enum-type parameters, with text looked up in the device's enum table.
        /// </summary>
        const int COLUMN_ENUM_VALUE = 4;

        /// <summary>
        /// Public status fields for the form; HandleResponses sets WaitColor to LightGray and
        /// WaitString to a single space each time a name or value reply has been applied to the
        /// tree.
        /// </summary>
        public Color WaitColor;
        /// <summary>
        /// Holds the last value string from a ReadSingleInstance reply, as text for the caller to
        /// show.
        /// </summary>
        public string lblCurrentValue;
        /// <summary>
        /// Set true in the constructor; nothing else in this class changes it.
        /// </summary>
        bool ReadNamesComplete;
        /// <summary>
        /// Maps an integer enum value to display text loaded from WatlowText.csv; used for the
        /// tooltips of ENUM8 and ENUM16 nodes.
        /// </summary>
        public Dictionary<int, string> WatlowTextDictionary;

        /// <summary>
        /// Lets write code ask for a grid clear that QueueTimer_Tick performs on the UI thread
        /// before draining replies, so read-back rows land in an empty grid.
        /// </summary>
        bool RequestGridClear = false;
        public string WaitString = "";
        /// <summary>
        /// Units of the temperatures the name and instance reads ask for, from the caller's
        /// "display units C" choice.
        /// </summary>
        eTemperatureUnits ReadUnits = eTemperatureUnits.eTemperatureUnits_Celsius;
        /// <summary>
        /// Caches the last Modbus decoder record that GetModbusAddress matched. Repeated lookups
        /// for the same class of the same device then skip the search for the class.
        /// </summary>
        public ModbusListRecord LastMbRecord = null;
        #region constructor
        /// <summary>
        /// Creates the queue and starts both timers, then loads WatlowText.csv; File.ReadAllLines
        /// throws if the file cannot be read, so construction fails without it.
        /// </summary>
        public OnLineParamEditorClass()
        {
            ParameterSets = new List<ParameterSetClass>();
            ClassObjects = new ObjectSet();
            TransResponseQueue = new Queue<Transaction>();


            QueueTimer = new System.Windows.Forms.Timer();
            // 40 ms between drains of the response queue.
            QueueTimer.Interval = 40;
            QueueTimer.Tick += new System.EventHandler(QueueTimer_Tick);
            QueueTimer.Enabled = true;
            WaitingForData = false;

            ReadbackTimer = new System.Windows.Forms.Timer();
            // 50 ms per step of the DelayedReadback countdown.
            ReadbackTimer.Interval = 50;
            ReadbackTimer.Tick += new System.EventHandler(ReadbackTimer_Tick);
            ReadbackTimer.Enabled = true;

            // TreeNodeList is created here; TreeNodeListList stays null until the first tree read
            // request creates it.
            TreeNodeList = new List<TreeNode>();
            ReadNamesComplete = true;

            string[] lines;
            // A relative path, resolved against the process's current working directory.
            lines = File.ReadAllLines( "WatlowText.csv");
     

        
            WatlowTextDictionary = new Dictionary<int, string>();  
     

            // Each line is read as 'key,text' with a decimal integer key, and text after a second
            // comma is dropped. A line with no comma, a non-numeric key or a repeated key throws
            // inside the try and is skipped, so the first entry for a key wins. Example: '12,Off'
            // maps 12 to 'Off'.
            foreach (string S in lines)
            {
                try
                {
                    string[] parts;
                    parts = S.Split(',');
                    int Key = Int32.Parse(parts[0]);

                    string Text;
                    Text = parts[1];

                    WatlowTextDictionary.Add(Key, Text);
          
                }
                catch { }
            }

            
        }

        /// <summary>
        /// Runs on the UI thread every 40 ms. The grid clear comes before draining so that rows
        /// added by HandleResponses in the same tick are not wiped.
        /// </summary>
        private void QueueTimer_Tick(object sender, EventArgs e)
        {
            if (this.RequestGridClear)
            {
                this.GridView.Rows.Clear();
                this.RequestGridClear = false;
            }

            HandleResponses();
        }

        public void GUI_Tick()
        {
        }

        /// <summary>
        /// Replaces the contents of Parameters with one entry per data row of a comma-separated
        /// file whose first line names the columns. Columns are found by header name, so their
        /// order may vary, but every named column must exist: a missing one gives index -1 and the
        /// first data row then throws. The file is opened with FileShare.ReadWrite so it can be
        /// read while another program holds it open for writing.
        /// </summary>
        public void LoadMembers(List<ParameterClass> Parameters, string FileName)
        {
            string rec;
            List<string> header;

            // Open the file
            FileStream fs = new FileStream(FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

            // Create a StreamReader from FileStream object
            var SourceFile = new StreamReader(fs);

            // The first line must be the header; an empty file leaves rec null and Split throws
            // before Parameters is touched.
            rec = SourceFile.ReadLine(); // header line
            header = rec.Split(',').ToList();

            int nameInx = header.IndexOf("Name");
            int indexInx = header.IndexOf("CoeIndex");
            int subInx = header.IndexOf("CoeSubIndex");
            int distanceInx = header.IndexOf("CoeDistance");
            int classInx = header.IndexOf("Class");
            int memberInx = header.IndexOf("Member");
            int maxInstanceInx = header.IndexOf("MaxInstance");
            int instanceInx = header.IndexOf("Instance");
            int dataTypeInx = header.IndexOf("DataType");
            int accessInx = header.IndexOf("Access");
            int saveParameterInx = header.IndexOf("SaveParameter");

            // Cleared only once the file is open and the header parsed, so a failure up to this
            // point leaves the old list intact.
            Parameters.Clear();


            while (!SourceFile.EndOfStream)
            {

                // Split on every comma with no quoting, so no field may itself contain a comma.
                rec = SourceFile.ReadLine();
                var items = rec.Split(',').ToList();

                // Rows whose Class field is empty or a single space add nothing.
                if ((items[classInx] != "") && (items[classInx] != " "))
                {
                    // MaxInstance is read as decimal while Class, Member and the Coe fields are
                    // hexadecimal: '10' in MaxInstance is 10, but '10' in Class is 16.
                    byte MaxInstance = Convert.ToByte(items[maxInstanceInx], 10);

                    ParameterClass P = new ParameterClass();

                    P.Name = items[nameInx];
                    P.Class = Convert.ToByte(items[classInx], 16);
                    P.Member = Convert.ToByte(items[memberInx], 16);
                    P.CoeDistance = Convert.ToUInt16(items[distanceInx], 16);
                    P.CoeIndex = Convert.ToUInt16(items[indexInx], 16);
                    P.CoeSubIndex = Convert.ToByte(items[subInx], 16);
                    // Every loaded parameter starts at instance 1; ReadParamAllInstances sets
                    // other instances on shallow copies.
                    P.Instance = 1;
                    P.MaxInstance = MaxInstance;
                    P.Access = items[accessInx];
                    P.DataType = items[dataTypeInx];
                    // Convert.ToBoolean accepts 'True' or 'False' in any letter case; other text
                    // throws FormatException and stops the load.
                    P.SaveParameter = Convert.ToBoolean(items[saveParameterInx]);

                    Parameters.Add(P);  // add the member to the array
                }
            }

            SourceFile.Close();

            // Sorted with ParameterClass's own comparison once all rows are in.
            Parameters.Sort();
        }

        /// <summary>
        /// Acts only when the number of devices differs from the last call; it then clears the tree
        /// and records the new count.
        /// </summary>
        public void LoadThisTreeView()
        {


            if (Devices.Count == LastDevCount) return;

            Tree.Nodes.Clear();

            LastDevCount = Devices.Count;

            foreach (DeviceClass D in Devices)
            {
            }
        }

        /// <summary>
        /// Gathers every grid row with text in the new-value column into one list of
        /// WatbusAttributes and sends them as a single WriteRandom. Device and Param are
        /// overwritten by each row in turn, so the request goes to the device and parameter of the
        /// last edited row. A parse error from Byte.Parse, Single.Parse or long.Parse leaves the
        /// method before anything is sent.
        /// </summary>
        public void WritePending()
        {
            DeviceClass Device = null;
            ParameterClass Param = null;
            List<WatbusAttributes> WriteItemsList = new List<WatbusAttributes>();
            List<DataGridViewRow> SentRows = new List<DataGridViewRow>();
            WatbusAttributes WriteItem;

            foreach (DataGridViewRow Row in GridView.Rows)
            {

                if (Row.Cells[COLUMN_NEW_VALUE].Value != null)
                {

                    // Rows with a null or empty new-value cell are left out, so untouched rows are
                    // never written.
                    if (Row.Cells[COLUMN_NEW_VALUE].Value.ToString() != "")
                    {

                        // Row.Tag holds the DeviceClass and the instance cell's Tag the
                        // ParameterClass, both placed there by the grid branch of HandleResponses.
                        Device = (DeviceClass)Row.Tag;
                        Param = (ParameterClass)Row.Cells[COLUMN_INSTANCE].Tag;
                        WriteItem = new WatbusAttributes();

                        WriteItem.ClassId = Param.Class;
                        WriteItem.MemberId = Param.Member;
                        // The instance cell holds the number HandleResponses wrote there; text
                        // above 255 makes Byte.Parse throw.
                        WriteItem.Instance = Byte.Parse(Row.Cells[COLUMN_INSTANCE].Value.ToString());

                        // Maps the grid's type names to a wire representation and parses the text
                        // to match. Example: a REAL row with '12.5' becomes FLOAT 12.5, and an
                        // ENUM8 row with '3' becomes UINT8 3. Single.Parse follows the current
                        // culture's decimal separator.
                        switch (Param.DataType)
                        {
                            case "REAL":
                            case "EXP":
                                WriteItem.Representation = DataRepresentation.FLOAT;
                                WriteItem.ValueAsFloat = Single.Parse(Row.Cells[COLUMN_NEW_VALUE].Value.ToString());
                                break;
                            case "ENUM8":
                            case "BOOL":
                            case "USINT":
                                WriteItem.Representation = DataRepresentation.UINT8;
                                WriteItem.ValueAsLong = long.Parse(Row.Cells[COLUMN_NEW_VALUE].Value.ToString()); 
                                break;
                            case "ENUM":
                            case "UINT":
                                WriteItem.Representation = DataRepresentation.UINT16;
                                WriteItem.ValueAsLong = long.Parse(Row.Cells[COLUMN_NEW_VALUE].Value.ToString());
                                break;
                            case "STRING":
                                WriteItem.Representation = DataRepresentation.STRING;
                                WriteItem.ValueAsString = Row.Cells[COLUMN_NEW_VALUE].Value.ToString();
                                break;
                            case "DINT":
                            case "LONG":
                                WriteItem.Representation = DataRepresentation.SINT32;
                                WriteItem.ValueAsLong = long.Parse(Row.Cells[COLUMN_NEW_VALUE].Value.ToString());
                                break;
                            case "UDINT":
                            case "ULONG":
                                WriteItem.Representation = DataRepresentation.UINT32;
                                WriteItem.ValueAsLong = long.Parse(Row.Cells[COLUMN_NEW_VALUE].Value.ToString());
                                break;
                            // Any other type name is sent with representation NC and an integer
                            // parse of the text.
                            default:
                                WriteItem.Representation = DataRepresentation.NC;
                                WriteItem.ValueAsLong = long.Parse(Row.Cells[COLUMN_NEW_VALUE].Value.ToString());
                                break;

                        }


                        WriteItemsList.Add(WriteItem);


                        // Emptied once every row has parsed, so a second call does not resend the
                        // same value and a bad value loses none.
                        SentRows.Add(Row);
                    }
                }
            }
            foreach (DataGridViewRow Row in SentRows) Row.Cells[COLUMN_NEW_VALUE].Value = "";

            // Nothing is sent when no row had a new value, since Device and Param then stay null.
            if (Device != null && WriteItemsList != null && Param != null) WriteAllRandom(Device, WriteItemsList, Param);

            // Set even when nothing was sent, so the grid clears on the next QueueTimer tick
            // either way; rows come back only through the delayed read-back after a write reply.
            RequestGridClear = true;

        }

        /// <summary>
        /// Sends one WriteSingle per edited row instead of one combined request. The text is always
        /// parsed as a float into WriteValue.Float, and SetWriteValue then picks the field to send
        /// from the parameter's DataType. Each row's cell is emptied right after its request is
        /// queued, so a parse error stops the loop with earlier rows already sent and emptied.
        /// </summary>
        public void WritePendingOldway()
        {
            byte Instance;
            DeviceClass Device = null;
            ParameterClass Param = null;

            foreach (DataGridViewRow Row in GridView.Rows)
            {

                if (Row.Cells[COLUMN_NEW_VALUE].Value != null)
                {


                    if (Row.Cells[COLUMN_NEW_VALUE].Value.ToString() != "")
                    {

                        Device = (DeviceClass)Row.Tag;
                        Param = (ParameterClass)Row.Cells[COLUMN_INSTANCE].Tag;
                        // Rows from one read share one ParameterClass object, and the next row may
                        // overwrite WriteValue; the queued transaction is unaffected because
                        // SetWriteValue has already copied the value into its own fields.
                        Param.WriteValue.Float = Single.Parse(Row.Cells[COLUMN_NEW_VALUE].Value.ToString());
                        Instance = Byte.Parse(Row.Cells[COLUMN_INSTANCE].Value.ToString());
                        WriteParam(Device, Param, Instance);
                        Row.Cells[COLUMN_NEW_VALUE].Value = "";
                    }
                }
            }
        }


        /// <summary>
        /// Asks every device in Devices, not only the selected one, to save to non-volatile memory;
        /// a null Devices list throws.
        /// </summary>
        public void SaveToNv()
        {

            foreach (DeviceClass D in Devices)
            {

                D.SendSaveNonVolatile();
            }
        }

        /// <summary>
        /// Fills down the new-value column: each empty or null cell takes the last non-empty value
        /// above it, and cells above the first value get an empty string. Example: '5', '', null,
        /// '7', '' becomes '5', '5', '5', '7', '7'. Followed by WritePending, this writes one value
        /// to many instances.
        /// </summary>
        public void DuplicateWrites()
        {
            string old_data = "";
            foreach (DataGridViewRow Row in GridView.Rows)
            {

                if (Row.Cells[COLUMN_NEW_VALUE].Value != null)
                {

                    if (Row.Cells[COLUMN_NEW_VALUE].Value.ToString() != "")
                    {
                        old_data = Row.Cells[COLUMN_NEW_VALUE].Value.ToString();
                    }
                    else Row.Cells[COLUMN_NEW_VALUE].Value = old_data;
                }
                else Row.Cells[COLUMN_NEW_VALUE].Value = old_data;
            }

        }



        /// <summary>
        /// Linear search by ProductType; returns the first match or null, so a repeated product
        /// type hides all but its first set.
        /// </summary>
        public ParameterSetClass GetSetByName(string DeviceType)
        {
            foreach (ParameterSetClass S in ParameterSets)
            {
                if (S.ProductType == DeviceType) return S;
            }
            return null;
        }

        #endregion

        #region TreeView callback
        /// <summary>
        /// Hooked to Tree.AfterSelect by BuildTreeView. Selecting a node tagged with a
        /// ParameterClass clears the grid and requests that parameter for every discovered
        /// instance; the rows are added when the reply is drained. Expand, collapse, empty text and
        /// untagged nodes do nothing.
        /// </summary>
        void SelectionMovedHandler(object sender, System.Windows.Forms.TreeViewEventArgs e)
        {
            if (e.Action == TreeViewAction.Expand || e.Action == TreeViewAction.Collapse)
            {

            }
            else
            {

                if (e.Node.Text == "") return;
                if (e.Node.Tag == null) return;

                if (e.Node.Tag.GetType() != typeof(ParameterClass))
                {
                    // TreeView.nodes can only be the following types DeviceClass, ClassInfoClass, or ParameterClass
                }
                else
                {
                    if (WaitingForData) return;


                    ParameterClass Param;

                    TreeNode ClassNode;
                    TreeNode DevNode;

                    Param = (ParameterClass)e.Node.Tag;
                    ClassNode = e.Node.Parent;
                    // Assumes the parameter node sits two levels below a node whose Tag is a
                    // DeviceClass; any other shape throws on the cast or on a null parent.
                    DevNode = ClassNode.Parent;
                    DeviceClass targetDev = (DeviceClass)DevNode.Tag;

                    // Set before sending so that further selections are dropped until
                    // HandleResponses runs.
                    WaitingForData = true;

                    // Cleared here rather than when the reply arrives, so the old rows disappear
                    // at once.
                    GridView.Rows.Clear();

                    ReadParamAllInstancesRandom(targetDev, Param);


                }
            }
        }
        #endregion


        #region reads
        /// <summary>
        /// Queues one ReadSingle per instance from 1 to Param.MaxInstance. Each request gets its
        /// own shallow copy with its own Instance, because the transaction keeps the ParameterClass
        /// it was given and later reads Name and DataType from it.
        /// </summary>
        void ReadParamAllInstances(DeviceClass Dev, ParameterClass Param)
        {

            for (byte inst = 1; inst <= Param.MaxInstance; inst++)
            {

                ParameterClass Copy = Param.ShallowCopy();

                Copy.Instance = inst;

                ReadParam(Dev, Copy);
            }
        }




        /// <summary>
        /// Queues a ReadSingle for one parameter instance on TransManagerRef as it stands, or
        /// nothing when Dev is null. ReadSingleResponse queues the reply untagged, which sends it
        /// to the grid branch of HandleResponses.
        /// </summary>
        void ReadParam(DeviceClass Dev, ParameterClass Param)
        {
            Transaction Trans;

            Trans = new Transaction();
            if (Dev == null) return;

            Trans.WatbusDevice = Dev.WatbusDevice;

            // With no connection in the device's list, Connection is left unset.
            if (Dev.WatbusConnections.Count > 0) Trans.Connection = Dev.WatbusConnections[0];
            Trans.Address = Dev.DeviceInfo.Zone;
            Trans.Param = Param; 
            Trans.Device = Dev;

            Trans.Command = "ReadSingle";
            Trans.Instance = Param.Instance;
            Trans.Class = Param.Class;
            Trans.Member = Param.Member;
            // The CoE index advances by 16 for each instance after the first: CoeIndex 100 at
            // instance 3 gives 100 + 2 * 16 = 132. The UInt16 cast wraps past 65535.
            Trans.CoeIndex = (UInt16)(Param.CoeIndex + ((Param.Instance - 1) * 16));
            Trans.CoeSubIndex = Param.CoeSubIndex;
            Trans.ReadCallback = new Callback(this.ReadSingleResponse);
            TransManagerRef.QueueRequest(Trans);
        }

        /// <summary>
        /// Reads Param's class and member for every instance the device reported for that class, in
        /// one ReadRandom request asking only for NAME_ID. Returns without a request when the class
        /// was not discovered or has no instances, which leaves the grid empty. Serves both tree
        /// selections and the read-back after writes.
        /// </summary>
        void ReadParamAllInstancesRandom(DeviceClass Dev, ParameterClass Param)
        {
            List<AttributeId> ReadList = new List<AttributeId>();
            List<Cmi> RequestList = new List<Cmi>();
            ClassInfoClass ClassObj;
            Cmi newCmi;
       

            ReadList = new List<AttributeId>();

            
            ReadList.Add(AttributeId.NAME_ID);

            RequestList = new List<Cmi>();

            // The class must appear in the device's DiscoveredClasses; the parameter set is not
            // consulted.
            ClassObj = Dev.DiscoveredClasses.Find(C => C.ClassId == Param.Class);

            if (ClassObj == null) return;  // not there don't crash


            if (ClassObj.InstanceList.Count < 1) return;

            // Instances come from discovery, not from Param.MaxInstance as in
            // ReadParamAllInstances.
            foreach (byte inst in ClassObj.InstanceList)
            {
                newCmi = new Cmi();

                newCmi.ClassId = Param.Class;
                newCmi.MemberId = Param.Member;
                newCmi.InstanceId = inst;

                RequestList.Add(newCmi);
            }

            ReadAllRandom(Dev, RequestList, ReadList, Param);

        }

        /// <summary>
        /// Wraps a prepared list of class, member and instance entries and their attributes in a
        /// ReadRandom transaction. TransManagerRef is replaced by the device's own manager, which
        /// later ReadParam and WriteParam calls then use. ReadRandomResponse queues the reply
        /// untagged, so HandleResponses turns its points into grid rows.
        /// </summary>
        void ReadAllRandom(DeviceClass TargetDevice, List<Cmi> RequestList, List<AttributeId> AttributeList , ParameterClass Param)
        {

            Transaction Trans;

            Trans = new Transaction();
            if (TargetDevice == null) return;
            TransManagerRef = TargetDevice.TransManagerRef;


            Trans.Command = "ReadRandom";
            Trans.ReadRandomRequestList = RequestList;
            Trans.ReadRandomAttributesList = AttributeList;
            Trans.Param = Param;
        

            Trans.ReadCallback = new Callback(this.ReadRandomResponse);
            Trans.CoeIndex = 0;
            Trans.Device = TargetDevice;
            Trans.Address = TargetDevice.DeviceInfo.Zone;
            Trans.WatbusDevice = TargetDevice.WatbusDevice;
            // Only devices with a WatbusDevice get a connection, and WatbusConnections[0] must
            // then exist.
            if (Trans.WatbusDevice != null)
            {
                Trans.Connection = TargetDevice.WatbusConnections[0];
            }
            TransManagerRef.QueueRequest(Trans);


        }

        /// <summary>
        /// Queues a ReadInstances request for the data type, access, value and name of the listed
        /// entries, to be applied to the given tree nodes. The node list is copied, so the caller
        /// may reuse or clear its own list, and the copy's position in TreeNodeListList travels in
        /// EcatAddress. RequestList must hold at least one entry because its first entry sets the
        /// transaction's class, member and instance.
        /// </summary>
        public bool GetAllInstanceValues(DeviceClass TargetDevice, List<Cmi> RequestList, List<TreeNode> MemberNodeList)
        {
            Transaction Trans;

            Trans = new Transaction();
            if (TargetDevice == null) return false;
            TransManagerRef = TargetDevice.TransManagerRef;

            Trans.Class = (byte)RequestList[0].ClassId;
            Trans.Member = (byte)RequestList[0].MemberId;
            Trans.Instance = (byte )RequestList[0].InstanceId;

            Trans.Command = "ReadInstances";
            Trans.TemperatureUnits = ReadUnits;
            Trans.ReadRandomRequestList = new List<Cmi>();
            Trans.ReadRandomAttributesList = new List<AttributeId>();


            List<TreeNode> AddList = new List<TreeNode>();
            
            //copy list not a reference
            foreach (TreeNode item in MemberNodeList)
            {
                AddList.Add(item);
            }
            
            //since this is starting a new unique read create a new list index
            if (TreeNodeListList == null)
            {
                TreeNodeListList = new List<List<TreeNode>>();
            }
            
            // Entries are only ever appended, so an index handed out earlier still names its own
            // list when the reply arrives.
            TreeNodeListList.Add(AddList);


            //save off the TreeNode list index
            Trans.EcatAddress = (UInt16)(TreeNodeListList.Count-1);



            // The reply's points must come back in request order, one per entry, because
            // HandleResponses pairs the nth point with the nth node of the copied list.
            foreach (Cmi item in RequestList)
            {
                Trans.ReadRandomRequestList.Add(item);
            }
            
            
            Trans.ReadRandomAttributesList.Add(AttributeId.DATA_TYPE_ID);
            Trans.ReadRandomAttributesList.Add(AttributeId.ACCESS_ID);
            Trans.ReadRandomAttributesList.Add(AttributeId.VALUE_ID);
            Trans.ReadRandomAttributesList.Add(AttributeId.NAME_ID);


            // GetInstanceResponse tags the reply 'ReadSingleInstanceValue', which HandleResponses
            // treats as an instance value update.
            Trans.ReadCallback = new Callback(this.GetInstanceResponse);
            Trans.CoeIndex = 0;
            Trans.Device = TargetDevice;
            Trans.Address = TargetDevice.DeviceInfo.Zone;
            Trans.WatbusDevice = TargetDevice.WatbusDevice;
            if (Trans.WatbusDevice != null)
            {
                Trans.Connection = TargetDevice.WatbusConnections[0];
            }
            TransManagerRef.QueueRequest(Trans);

            return true;
        }

        /// <summary>
        /// Same as GetAllInstanceValues but sent as ReadRandomInstances with Member and Instance
        /// zeroed; the reply is tagged 'ReadInstanceValues'. GetRandomNames sends its batches of up
        /// to 15 entries through here.
        /// </summary>
        public bool GetRandomAllInstanceValues(DeviceClass TargetDevice, List<Cmi> RequestList, List<TreeNode> MemberNodeList)
        {
            Transaction Trans;

            Trans = new Transaction();
            if (TargetDevice == null) return false;
            TransManagerRef = TargetDevice.TransManagerRef;

            Trans.Member = 0;
            Trans.Instance = 0;
            Trans.Command = "ReadRandomInstances";
            Trans.TemperatureUnits = ReadUnits;
            Trans.ReadRandomRequestList = new List<Cmi>();
            Trans.ReadRandomAttributesList = new List<AttributeId>();

            List<TreeNode> AddList = new List<TreeNode>();


            //copy list not a reference
            foreach (TreeNode item in MemberNodeList)
            {
                AddList.Add(item );
            }
            
            //since this is starting a new unique read create a new list index
            if (TreeNodeListList == null)
            {
                TreeNodeListList = new List<List<TreeNode>>();
            }
           
            TreeNodeListList.Add(AddList);


            //save off the TreeNode list index
            Trans.Class = (byte)(TreeNodeListList.Count -1);
            // The index goes in both fields; the byte in Class wraps after 256 lists, while
            // HandleResponses reads the wider EcatAddress for these replies.
            Trans.EcatAddress =  (UInt16) (TreeNodeListList.Count - 1);

            foreach (Cmi item in RequestList)
            {
                Trans.ReadRandomRequestList.Add(item);
            }

            Trans.ReadRandomAttributesList.Add(AttributeId.DATA_TYPE_ID);
            Trans.ReadRandomAttributesList.Add(AttributeId.ACCESS_ID);
            Trans.ReadRandomAttributesList.Add(AttributeId.VALUE_ID);
            Trans.ReadRandomAttributesList.Add(AttributeId.NAME_ID);



            Trans.ReadCallback = new Callback(this.GetRandomInstanceResponse);
            Trans.CoeIndex = 0;
            Trans.Device = TargetDevice;
            Trans.Address = TargetDevice.DeviceInfo.Zone;
            Trans.WatbusDevice = TargetDevice.WatbusDevice;
            if (Trans.WatbusDevice != null)
            {
                Trans.Connection = TargetDevice.WatbusConnections[0];
            }
            TransManagerRef.QueueRequest(Trans);

            return true;

        }


        /// <summary>
        /// Reads names for a set of member nodes in one request, then reads the values of each
        /// member's instance nodes. The names reply is tagged 'ReadNames' and renames the listed
        /// nodes; the instance reads are tagged 'ReadInstanceValues' and fill in tooltips and
        /// member info.
        /// </summary>
        public bool GetRandomNames(DeviceClass TargetDevice, List<Cmi> RequestList, List<AttributeId> AttributeList, ParameterClass Param, List<TreeNode> MemberNodeList, bool DisplayUnitsC)
        {
            // Stored in ReadUnits so the batched instance reads below use the same units.
            ReadUnits = DisplayUnitsC ? eTemperatureUnits.eTemperatureUnits_Celsius : eTemperatureUnits.eTemperatureUnits_Fahrenheit;
            List<TreeNode> AddList = new List<TreeNode>();
            List<Cmi> ReadList = new List<Cmi>();
            Transaction Trans;

            Trans = new Transaction();
            if (TargetDevice == null) return false;
           
            TransManagerRef = TargetDevice.TransManagerRef;

            Trans.Member = 0;
            Trans.Instance = 0;
            Trans.Command = "ReadRandomNames";
            Trans.TemperatureUnits = ReadUnits;
            Trans.ReadRandomRequestList = new List<Cmi>();
            Trans.ReadRandomAttributesList = new List<AttributeId>();


            List<TreeNode> CopyList = new List<TreeNode>();
            
            //copy list not a reference
            foreach (TreeNode item in MemberNodeList)
            {
                CopyList.Add(item);
            }
            
            //since this is starting a new unique read create a new list index
            if (TreeNodeListList == null)
            {
                TreeNodeListList = new List<List<TreeNode>>();
            }

            TreeNodeListList.Add(CopyList);


            //save off the TreeNode list index
            Trans.Class = (byte)(TreeNodeListList.Count-1);
            Trans.EcatAddress = (UInt16)(TreeNodeListList.Count-1);

            foreach (Cmi item in RequestList)
            {
                Trans.ReadRandomRequestList.Add(item);
            }

            foreach (AttributeId item in AttributeList)
            {
                Trans.ReadRandomAttributesList.Add(item);
            }



            Trans.Param = Param;
            Trans.ReadCallback = new Callback(this.GetRandomNamesResponse);
            Trans.CoeIndex = 0;
            Trans.Device = TargetDevice;
            Trans.Address = TargetDevice.DeviceInfo.Zone;
            Trans.CmiValue.ClassId = 0;
            Trans.CmiValue.InstanceId = 0;
            Trans.CmiValue.MemberId = 0;
            Trans.WatbusDevice = TargetDevice.WatbusDevice;
            if (Trans.WatbusDevice != null)
            {
                Trans.Connection = TargetDevice.WatbusConnections[0];
            }
            TransManagerRef.QueueRequest(Trans);

            // loop through all the tree view items and end if there are instances then send bask all the instance values



            for (int x = 0; x < MemberNodeList.Count; x++)
            {
                int nodeCount = 0;
                int count = 0;

                // loop through all the items that belong to a member 
                foreach (TreeNode item in MemberNodeList[x].Nodes)
                {
              
                    Cmi NewCmi = new Cmi();
                    // Instance nodes must carry a ModbusGridInfo in Tag, as BuildTreeView and
                    // AppendTreeView give them; any other Tag throws on the cast.
                    NewCmi.ClassId = ((ModbusGridInfo)item.Tag).Class;
                    NewCmi.MemberId = ((ModbusGridInfo)item.Tag).Member; 
                    NewCmi.InstanceId = ((ModbusGridInfo)item.Tag).Instance;
                    ReadList.Add(NewCmi);
                    AddList.Add(item);
                    nodeCount++;  // this will only group 15 nodes together
                    count++;

                    if ((count >= 15))
                    {
                        // Copies are passed because ReadList and AddList are cleared right after
                        // and reused for the next batch.
                        List<Cmi> SendList = new List<Cmi>(ReadList);
                        List<TreeNode> GoList = new List<TreeNode>(AddList);
                        GetRandomAllInstanceValues(TargetDevice, SendList, GoList);
                        
                        ReadList.Clear();
                        AddList.Clear();
                        count = 0;
                    }
                }

                if (ReadList.Count > 0)
                {
                
                    List<Cmi> SendList = new List<Cmi>(ReadList);
                    List<TreeNode> GoList = new List<TreeNode>(AddList);
                    GetRandomAllInstanceValues(TargetDevice, SendList, GoList);

                    ReadList.Clear();
                    AddList.Clear();
                    count = 0;
                }
                AddList.Clear();
                ReadList.Clear();
                count = 0;
            }
            return true;

            

        }

        /// <summary>
        /// Reads for one member node. With ReadInstance true it queues one ReadSingleInstance for
        /// the class, member and instance in Request, whose reply sets the value tooltip on
        /// MemberNode. With ReadInstance false the prepared transaction is not queued; instead each
        /// child of MemberNode gets its own GetAllInstanceValues request with a single entry.
        /// DisplayUnitsC sets the temperature units as in GetRandomNames.
        /// </summary>
        public bool GetSingleNames(DeviceClass TargetDevice, Cmi Request, List<AttributeId> AttributeList, ParameterClass Param, TreeNode MemberNode,bool ReadInstance, bool DisplayUnitsC)
        {
            ReadUnits = DisplayUnitsC ? eTemperatureUnits.eTemperatureUnits_Celsius : eTemperatureUnits.eTemperatureUnits_Fahrenheit;
            Transaction Trans;
            
            List<TreeNode> AddList = new List<TreeNode>();
            List<Cmi> ReadList = new List<Cmi>();

            Trans = new Transaction();
            if (TargetDevice == null) return false;
            TransManagerRef = TargetDevice.TransManagerRef;

            Trans.Member = 0;
            Trans.Instance = 0;
            if (ReadInstance == false)
            {
                Trans.Command = "ReadSingleNames";
                Trans.TemperatureUnits = ReadUnits;
                Trans.ReadCallback = new Callback(this.GetSingleNamesResponse);
            }
            else
            {
                Trans.Command = "ReadSingleInstance";
                Trans.TemperatureUnits = ReadUnits;
                Trans.ReadCallback = new Callback(this.GetSingleInstanceResponse);
            }
            Trans.ReadRandomRequestList = new List<Cmi>();
            Trans.ReadRandomAttributesList = new List<AttributeId>();

            foreach (AttributeId item in AttributeList)
            {
                Trans.ReadRandomAttributesList.Add(item);
            }


            Trans.Param = Param;
       
            Trans.CoeIndex = 0;
            Trans.Device = TargetDevice;
            Trans.Address = TargetDevice.DeviceInfo.Zone;
            Trans.CmiValue.ClassId = 0;
            Trans.CmiValue.InstanceId = 0;
            Trans.CmiValue.MemberId = 0;
            Trans.WatbusDevice = TargetDevice.WatbusDevice;
            if (Trans.WatbusDevice != null)
            {
                Trans.Connection = TargetDevice.WatbusConnections[0];
            }



            List<TreeNode> AddMember = new List<TreeNode>();

            //copy list not a reference

            AddMember.Add(MemberNode);


            //since this is starting a new unique read create a new list index
            if (TreeNodeListList == null)
            {
                TreeNodeListList = new List<List<TreeNode>>();
            }

            // The list holds only MemberNode, so the ReadSingleInstance branch of HandleResponses
            // applies the first point to it.
            TreeNodeListList.Add(AddMember); 
            

            //save off the TreeNode list index
            Trans.EcatAddress = (UInt16)(TreeNodeListList.Count - 1);


            Trans.Class = (byte)Request.ClassId;
            Trans.Member = (byte)Request.MemberId;
            Trans.Instance = (byte)Request.InstanceId;
            if (ReadInstance == true)
                TransManagerRef.QueueRequest(Trans);


            // loop through all the tree view items and end if there are instances then send bask all the instance values

            if (ReadInstance == false)
            {
                {
                    {
                        int nodeCount = 0;
                        int count = 0;

                        // loop through all the items that belong to a member
                    
                        foreach (TreeNode item in MemberNode.Nodes)
                        {

                            Cmi NewCmi = new Cmi();
                            NewCmi.ClassId = ((ModbusGridInfo)item.Tag).Class;
                            NewCmi.MemberId = ((ModbusGridInfo)item.Tag).Member;
                            NewCmi.InstanceId = ((ModbusGridInfo)item.Tag).Instance;
                            ReadList.Add(NewCmi);
                            AddList.Add(item);
                            nodeCount++;
                            count++;

                            List<Cmi> SendList = new List<Cmi>(ReadList);
                            List<TreeNode> GoList = new List<TreeNode>(AddList);
                            GetAllInstanceValues(TargetDevice, SendList, GoList);

                            ReadList.Clear();
                            AddList.Clear();
                            count = 0;
                        }
                    }
                }

            }
          

            return true;



        }

        /// <summary>
        /// Queues a GetModbusDecoder request for the device. Its reply callback takes no action, so
        /// the transaction never reaches the response queue; GetModbusAddress reads
        /// Device.ModbusDecoderList directly.
        /// </summary>
        public bool GetModbusDecoder(DeviceClass TargetDevice)
        {
            Transaction Trans;

            Trans = new Transaction();
            if (TargetDevice == null) return false;
            TransManagerRef = TargetDevice.TransManagerRef;

            Trans.Command = "GetModbusDecoder";
            Trans.StringValue = "GetModbusDecoder"; 
            Trans.ReadCallback = new Callback(this.GetModbusDecoderResponse);
            Trans.Device = TargetDevice;
            Trans.Address = TargetDevice.DeviceInfo.Zone;
            Trans.WatbusDevice = TargetDevice.WatbusDevice;
            if (Trans.WatbusDevice != null)
            {
                Trans.Connection = TargetDevice.WatbusConnections[0];
            }
            
            TransManagerRef.QueueRequest(Trans);

            return true;

        }

        /// <summary>
        /// Queues a GetCipDecoder request the same way; GetCipDecoderResponse takes no action, and
        /// GetCipAddress reads Device.CipDecoderList directly.
        /// </summary>
        public bool GetCipDecoder(DeviceClass TargetDevice)
        {
            Transaction Trans;

            Trans = new Transaction();
            if (TargetDevice == null) return false;
            TransManagerRef = TargetDevice.TransManagerRef;

            Trans.Command = "GetCipDecoder";
            Trans.StringValue = "GetCipDecoder";
            Trans.ReadCallback = new Callback(this.GetCipDecoderResponse);
            Trans.Device = TargetDevice;
            Trans.Address = TargetDevice.DeviceInfo.Zone;
            Trans.WatbusDevice = TargetDevice.WatbusDevice;
            if (Trans.WatbusDevice != null)
            {
                Trans.Connection = TargetDevice.WatbusConnections[0];
            }
            TransManagerRef.QueueRequest(Trans);

            return true;

        }

        void GetModbusDecoderResponse(Transaction Trans)
        {
        }

        void GetCipDecoderResponse(Transaction Trans)
        {
        }

        #endregion

        #region writes
        /// <summary>
        /// Sends a list of attribute writes as one WriteRandom transaction. Param goes with it so
        /// that the read-back armed by WriteRandomResponse re-reads that parameter when
        /// ReadbackTimer's countdown ends.
        /// </summary>
        void WriteAllRandom(DeviceClass TargetDevice, List<WatbusAttributes> WriteItemsList, ParameterClass Param)
        {
            Transaction Trans;

            Trans = new Transaction();
            if (TargetDevice == null) return;
            TransManagerRef = TargetDevice.TransManagerRef;

            Trans.Command = "WriteRandom";
            Trans.WriteRandomItemsList = WriteItemsList;
            Trans.Param = Param;
            Trans.ReadCallback = new Callback(this.WriteRandomResponse);
            Trans.CoeIndex = 0;
            Trans.Device = TargetDevice;
            Trans.Address = TargetDevice.DeviceInfo.Zone;
            Trans.WatbusDevice = TargetDevice.WatbusDevice;
            if (Trans.WatbusDevice != null)
            {
                Trans.Connection = TargetDevice.WatbusConnections[0];
            }
            TransManagerRef.QueueRequest(Trans);


        }
        #endregion

        #region Callbacks
        /// <summary>
        /// Returns the first device whose zone equals Zone, or null when Devices is null or nothing
        /// matches; two devices on the same zone number cannot be told apart here.
        /// </summary>
        private DeviceClass FindDevice(byte Zone)
        {

            if (Devices == null) return null;

            foreach (DeviceClass D in Devices)
            {

                if (D.DeviceInfo.Zone == Zone)
                {
                    return D;
                }
            }

            return null;
        }

        /// <summary>
        /// Queues the reply untagged, so HandleResponses adds grid rows from it.
        /// </summary>
        void ReadSingleResponse(Transaction Trans)
        {
            //do not mess with the GUI here. Elements in this call back are not created on the GUI thread

            lock (TransResponseQueue)
            {
                TransResponseQueue.Enqueue(Trans);

            }

        }

        /// <summary>
        /// The tag picks HandleResponses' tree-update branch, in which each point renames the node
        /// at the same position in the listed nodes.
        /// </summary>
        void GetRandomNamesResponse(Transaction Trans)
        {
            Trans.StringValue = "ReadNames";
            lock (TransResponseQueue)
            {
                TransResponseQueue.Enqueue(Trans);

            }


        }

        /// <summary>
        /// 'ReadSingleInstanceValue' goes to the tree-update branch, where values set tooltips
        /// instead of renaming nodes.
        /// </summary>
        void GetInstanceResponse(Transaction Trans)
        {
            Trans.StringValue = "ReadSingleInstanceValue";
            lock (TransResponseQueue)
            {
                TransResponseQueue.Enqueue(Trans);

            }


        }

        /// <summary>
        /// 'ReadInstanceValues' is handled like 'ReadSingleInstanceValue': instance tooltips are
        /// set and a placeholder member node takes the reply's name and type.
        /// </summary>
        void GetRandomInstanceResponse(Transaction Trans)
        {
            Trans.StringValue = "ReadInstanceValues";
            lock (TransResponseQueue)
            {
                TransResponseQueue.Enqueue(Trans);

            }


        }
        /// <summary>
        /// 'ReadSingleNames' is handled like 'ReadNames'.
        /// </summary>
        void GetSingleNamesResponse(Transaction Trans)
        {
            Trans.StringValue = "ReadSingleNames";
            lock (TransResponseQueue)
            {
                TransResponseQueue.Enqueue(Trans);

            }


        }

        /// <summary>
        /// 'ReadSingleInstance' has its own branch in HandleResponses that sets the value tooltip
        /// on the first listed node.
        /// </summary>
        void GetSingleInstanceResponse(Transaction Trans)
        {
            Trans.StringValue = "ReadSingleInstance";
            lock (TransResponseQueue)
            {
                TransResponseQueue.Enqueue(Trans);

            }


        }

        /// <summary>
        /// Untagged like ReadSingleResponse, so the points become grid rows.
        /// </summary>
        void ReadRandomResponse(Transaction Trans)
        {

            lock (TransResponseQueue)
            {
                TransResponseQueue.Enqueue(Trans);

            }

        }

        /// <summary>
        /// Runs on the UI thread from QueueTimer_Tick. It reads the queue length once, then
        /// dequeues at most that many transactions while holding the lock, so callbacks arriving
        /// meanwhile wait and are handled on the next tick. Each transaction is routed by its
        /// StringValue tag: ReadSingleInstance sets a value tooltip, the four name and value tags
        /// update tree nodes, and anything else becomes grid rows unless it is a WriteRandom reply.
        /// </summary>
        void HandleResponses()
        {
            int queueLen = 0;
            lock (TransResponseQueue)
            {
                queueLen = TransResponseQueue.Count;
            }

            Transaction Trans;

            int UnitRow;
            int i;
            int RowIncrement = 0;

            bool firstu = false;
            int offset = 0;
            int addressSum = 0;
            TreeNode FirstTreeNode = null;

            ModbusGridInfo ItemInfo;
            List<TreeNode> ModNodeList;

            // Cleared on every tick, even when the queue is empty.
            WaitingForData = false;

            if (queueLen == 0) return;
            
            // Suspends tree redraw while many node texts and colors change; EndUpdate at the end
            // repaints once.
            Tree.BeginUpdate();

            lock (TransResponseQueue)
            {
                for (i = 0; i < queueLen; i++)
                {
                    if (this.TransResponseQueue.Count < 1)
                    {
                        continue;
                    }

                    Trans = TransResponseQueue.Dequeue();



                    if (Trans.StringValue == "GetModbusDecoder")
                    {
                        RowIncrement = 0;
                        ModNodeList = TreeNodeListList[ Trans.Class ];

                        
                        foreach (CmiPoint point in Trans.PointsList)
                        {
                        }
                    }

                    if (Trans.StringValue == "GetCipDecoder")
                    {
                        RowIncrement = 0;
                        ModNodeList = TreeNodeListList[Trans.Class];


                        foreach (CmiPoint point in Trans.PointsList)
                        {
                        }
                    }


                    // ModNodeList is the single-node list from GetSingleNames; the nth point is
                    // paired with the nth node, and its data type is read from that node's parent
                    // Tag.
                    if (Trans.StringValue == "ReadSingleInstance")
                    {

                        RowIncrement = 0;
                        ModNodeList = TreeNodeListList[Trans.EcatAddress];

                            foreach (CmiPoint point in Trans.PointsList)
                            {
                                CmiPoint P = point;

                                // put the information into the nodes we are seeing if to see if this is a new type of object we have not seen before
                                ModbusGridInfo ClassInfo = (ModbusGridInfo)ModNodeList[RowIncrement].Parent.Tag;
                                ModbusGridInfo InstanceInfo = (ModbusGridInfo)ModNodeList[RowIncrement].Tag;




                                // The labels match the names from GetTypeName and ConvertDataType,
                                // so a parent still holding the '99' placeholder type gives
                                // 'UNKNOWN'.
                                switch (ClassInfo.DataType.ToUpper())
                                {
                                    case "UINT8":
                                    case "SINT8":
                                        InstanceInfo.ValueString = P.ByteValue.ToString();
                                        break;
                                    case "UINT16":
                                        InstanceInfo.ValueString = P.UInt16Value.ToString();
                                        break;
                                    case "SINT16":
                                        InstanceInfo.ValueString = P.Int16Value.ToString();
                                        break;
                                    case "UINT32":
                                        InstanceInfo.ValueString = P.UInt32Value.ToString();
                                        break;
                                    case "SINT32":
                                        InstanceInfo.ValueString = P.Int32Value.ToString();
                                        break;
                                    case "ENUM8":
                                        InstanceInfo.ValueString = P.ByteValue.ToString();
                                        break;
                                    case "FLOAT":
                                        InstanceInfo.ValueString = P.FloatValue.ToString();
                                        break;
                                    case "ENUM16":
                                        InstanceInfo.ValueString = P.Int16Value.ToString();
                                        break;
                                    case "STRING":
                                        InstanceInfo.ValueString = P.StringValue;
                                        break;
                                    case "PARAM":
                                        InstanceInfo.ValueString = P.CmiValue.ToString();
                                        break;
                                    default:
                                        InstanceInfo.ValueString = "UNKNOWN";
                                        break;

                                }
                                string strPoint = "";
                                
                                try
                                {
                                    FirstTreeNode = ModNodeList[0];  
                                }
                                catch
                                {
                                    continue;
                                }



                                // The value goes into the first node's tooltip and
                                // lblCurrentValue, and the updated info is stored back into Tag at
                                // the current position.
                                if (FirstTreeNode != null)
                                {
                                    FirstTreeNode.ToolTipText = "Value: " + InstanceInfo.ValueString;
                                    lblCurrentValue = InstanceInfo.ValueString;
                                    ItemInfo = (ModbusGridInfo)FirstTreeNode.Tag;
                                    ItemInfo.ValueString = InstanceInfo.ValueString;
                                    ModNodeList[RowIncrement].Tag = ItemInfo;

                                }

                                ModbusGridInfo ItemInfo2 = (ModbusGridInfo)FirstTreeNode.Tag;
                

                                // Enum values get their display text from WatlowTextDictionary
                                // appended, or 'Unknown' when the key is absent; a value that is
                                // not an integer throws in Int32.Parse and is left without text.
                                if ((ClassInfo.DataType.ToUpper() == "ENUM8") || (ClassInfo.DataType.ToUpper() == "ENUM16"))
                                {
                                    try
                                    {



                                        if (!WatlowTextDictionary.TryGetValue(Int32.Parse(InstanceInfo.ValueString), out strPoint))
                                        {
                                            strPoint = "Unknown";
                                        }
                                        FirstTreeNode.ToolTipText = FirstTreeNode.ToolTipText + " " + strPoint;
                                       
                                    }
                                    catch { };
                                }

                                RowIncrement ++;
                            }

                    }//"ReadSingleInstance"
                    
                    else if ((Trans.StringValue == "ReadNames") || (Trans.StringValue == "ReadSingleNames") || (Trans.StringValue == "ReadInstanceValues") || (Trans.StringValue == "ReadSingleInstanceValue")) //Tree View update
                    {
                        // Tree-update branch: points are paired with nodes by position, in the
                        // order the request listed them.
                        RowIncrement = 0;
                        ModNodeList = TreeNodeListList[Trans.EcatAddress];

                        foreach (CmiPoint point in Trans.PointsList)
                        {
                            CmiPoint P = point;

                            // Name replies rename the nodes themselves; names containing 'Analog
                            // Input Value' get an extra tooltip sentence, and names starting with
                            // 'Filtered' get a BlanchedAlmond background.
                            if ((Trans.StringValue != "ReadInstanceValues") && (Trans.StringValue != "ReadSingleInstanceValue"))
                            {
                                ModNodeList[RowIncrement].Text = P.NameString;

                                if (ModNodeList[RowIncrement].Text.Contains("Analog Input Value") == true) ModNodeList[RowIncrement].ToolTipText +=
                                   " Filtered Process Value is Preferred Over Analog Input Value.";


                                if (ModNodeList[RowIncrement].Text.StartsWith("Filtered"))  ModNodeList[RowIncrement].BackColor = Color.BlanchedAlmond;

                               

                                firstu = true;

                            }
                            // put the information into the nodes we are seeing if to see if this is a new type of object we have not seen before
                            else
                            {
                                // Value replies list instance nodes, whose parent is the member
                                // node. While the member still shows the '---' placeholder from
                                // BuildTreeView or AppendTreeView, the reply's name, access, type
                                // and word count are copied to it; once renamed, later batches for
                                // that member skip this step.
                                if (ModNodeList[RowIncrement].Parent.Text.StartsWith("---"))
                                {


                                    ModNodeList[RowIncrement].Parent.Text = P.NameString;


                                    if (ModNodeList[RowIncrement].Parent.Text.Contains("Analog Input Value") == true) ModNodeList[RowIncrement].Parent.ToolTipText +=
                                        " Filtered Process Value is Preferred Over Analog Input Value.";


                                    if (ModNodeList[RowIncrement].Parent.Text.Contains("Filtered Process Value is Pref") == true) ModNodeList[RowIncrement].Parent.BackColor = Color.BlanchedAlmond;
                                    firstu = true;

                                    // we have a different, class so we are going to update all the "sub nodes of the class"
                                    ModbusGridInfo ClassInfo = (ModbusGridInfo)ModNodeList[RowIncrement].Tag;

                                    ClassInfo.MemberInfo = P.NameString;
                                    // Access codes map '0' to W, '1' to RW, '2' to R, and anything
                                    // else to '?'.
                                    ClassInfo.Access = P.Access == "0" ? "W" : P.Access == "1" ? "RW" : P.Access == "2" ? "R" : "?";
                                    // GetTypeName turns the numeric representation into the names
                                    // the value switch expects.
                                    ClassInfo.DataType = GetTypeName(P.DataType);
                                    ClassInfo.Representation = P.DataType;

                                    if (ClassInfo.DataType.ToUpper() == "STRING")
                                        ModNodeList[RowIncrement].Parent.ForeColor = Color.LightGray;
                                    else
                                        ModNodeList[RowIncrement].Parent.ForeColor = Color.Black;

                                    //UINT32 = EXP, LONG, FLOAT
                                    if ((ClassInfo.DataType.ToUpper().Contains("REAL") == true) ||
                                       (ClassInfo.DataType.ToUpper().Contains("FLOAT")) ||
                                       (ClassInfo.DataType.ToUpper().Contains("LONG")) ||
                                       ClassInfo.DataType.ToUpper().Contains("INT32"))
                                    {
                                        // Two 16-bit words for types whose name contains REAL,
                                        // FLOAT, LONG or INT32, so UINT32 and SINT32 give 2 and
                                        // UINT16 gives 1.
                                        ClassInfo.WordCount = 2;
                                    }
                                    else
                                    {
                                        ClassInfo.WordCount = 1;
                                    }
                                    ModNodeList[RowIncrement].Parent.Tag = ClassInfo;
                                }
                                
                            }

                            // Every point, name or value, refreshes the listed node's own info
                            // from the reply.
                            ItemInfo = (ModbusGridInfo)ModNodeList[RowIncrement].Tag;

                            ItemInfo.MemberInfo = P.NameString;
                            ItemInfo.Access = P.Access == "0" ? "W" : P.Access == "1" ? "RW" : P.Access == "2" ? "R" : "?";
                            ItemInfo.DataType = GetTypeName(P.DataType);
                           
                            ItemInfo.Representation = P.DataType;
                            // STRING nodes are drawn in light gray and all others in black.
                            if (ItemInfo.DataType.ToUpper() == "STRING")
                                ModNodeList[RowIncrement].ForeColor = Color.LightGray;
                            else
                                ModNodeList[RowIncrement].ForeColor = Color.Black;

                            if ((ItemInfo.DataType.ToUpper().Contains("REAL") == true) ||
                               (ItemInfo.DataType.ToUpper().Contains("FLOAT")) ||
                               (ItemInfo.DataType.ToUpper().Contains("LONG")) ||
                               ItemInfo.DataType.ToUpper().Contains("INT32"))
                            {
                                ItemInfo.WordCount = 2;
                            }
                            else
                            {
                                ItemInfo.WordCount = 1;
                            }

                            switch (ItemInfo.DataType.ToUpper())
                            {
                                case "UINT8":
                                case "SINT8":
                                    ItemInfo.ValueString = P.ByteValue.ToString();
                                    break;
                                case "UINT16":
                                     
                                    ItemInfo.ValueString = P.UInt16Value.ToString();
                                    break;
                                case "SINT16":
                                    ItemInfo.ValueString = P.Int16Value.ToString();
                                    break;
                                case "UINT32":
                                    ItemInfo.ValueString = P.UInt32Value.ToString();
                                    break;
                                case "SINT32":
                                    ItemInfo.ValueString = P.Int32Value.ToString();
                                    break;
                                case "ENUM8":
                                    ItemInfo.ValueString = P.ByteValue.ToString();
                                    break;
                                case "FLOAT":
                                    ItemInfo.ValueString = P.FloatValue.ToString();
                                    break;
                                case "ENUM16":
                                    ItemInfo.ValueString = P.Int16Value.ToString();
                                    break;
                                case "STRING":
                                    ItemInfo.ValueString = P.StringValue;
                                    break;
                                case "PARAM":
                                    ItemInfo.ValueString = P.CmiValue.ToString();
                                    break;
                                default:
                                    ItemInfo.ValueString = "UNKNOWN";
                                    break;

                            }


                        

                            string strPoint = "";
                            int j = 0;
                            offset = 0;
                            // Value replies put the initial value in the listed instance node's
                            // tooltip; name replies put it on the member's first instance node,
                            // the one with j equal to 0.
                            if ((Trans.StringValue == "ReadInstanceValues") || (Trans.StringValue == "ReadSingleInstanceValue"))
                            {
                                ModNodeList[RowIncrement].ToolTipText = "Initial value: " + ItemInfo.ValueString;
                                if ((ItemInfo.DataType.ToUpper() == "ENUM8") || (ItemInfo.DataType.ToUpper() == "ENUM16"))
                                {
                                    try
                                    {
                                        if (!WatlowTextDictionary.TryGetValue(Int32.Parse(ItemInfo.ValueString), out strPoint))
                                        {
                                            strPoint = "Unknown";
                                        }
                                        ModNodeList[RowIncrement].ToolTipText = ModNodeList[RowIncrement].ToolTipText + " " + strPoint;
                                        ModNodeList[RowIncrement].ToolTipText = ModNodeList[RowIncrement].ToolTipText ?? "";
                                    }
                                    catch {
                                        // A value that is not an integer skips the text lookup and
                                        // leaves the tooltip as it was.
                                        strPoint = "WatlowText.csv_Missing";
                                    };
                                }
                                
                            }
                            else
                            {
                                foreach (TreeNode item in ModNodeList[RowIncrement].Nodes)
                                {
                                    ModbusGridInfo Info = (ModbusGridInfo)item.Tag;

                                    if (j == 0)
                                    {
                                        item.ToolTipText = "Initial value: " + ItemInfo.ValueString;

                                        if ((ItemInfo.DataType.ToUpper() == "ENUM8") || (ItemInfo.DataType.ToUpper() == "ENUM16"))
                                        {
                                            try
                                            {
                                                if (!WatlowTextDictionary.TryGetValue(Int32.Parse(ItemInfo.ValueString), out strPoint))
                                                {
                                                    strPoint = "Unknown";
                                                }
                                                item.ToolTipText = item.ToolTipText + " " + strPoint;
                                              
                                                ModNodeList[RowIncrement].ToolTipText = ModNodeList[RowIncrement].ToolTipText ?? "";
                                            }
                                            catch {
                                                strPoint = "WatlowText.csv_Missing";
                                            };
                                        }
                                    }

                                    addressSum += offset;
                                    j++;
                                }
                            }

                            // If this is a float, lreal or time it occupies 2 DwORDS.  We need to make sure the next Member is aligned with the modbus address and not the customer mapping address incrementally
                            if ((ItemInfo.DataType.ToUpper().Contains("REAL") == true) ||
                                (ItemInfo.DataType.ToUpper().Contains("FLOAT")) ||
                                (ItemInfo.DataType.ToUpper().Contains("LONG")) ||
                                ItemInfo.DataType.ToUpper().Contains("INT32"))
                            {
                                ItemInfo.WordCount = 2;
                            }
                            else
                            {
                                ItemInfo.WordCount = 1;
                            }

                            // Stored back so the node keeps the updated info.
                            ModNodeList[RowIncrement].Tag = ItemInfo;

                            RowIncrement++;



                        }

                        // Resets the public wait indicator after each tree update.
                        WaitString = " ";
                        WaitColor = Color.LightGray;
                    }//END LABEL TREEVIEW UPDATE
                    else  //This is where the grid gets filled
                    {
                        // Write replies carry no points to show; the rows return through the
                        // ReadbackTimer read-back instead.
                        if (Trans.Command == "WriteRandom")  // we do not need the a read back when we wrote values
                        {
                            continue;

                        }
                        else
                        {
                            foreach (CmiPoint point in Trans.PointsList)
                            {
                                // Every row from one reply gets the same ParameterClass object,
                                // whose Instance ends as the last point's; each row's own instance
                                // is in the instance cell, which is where WritePending reads it.
                                Trans.Param.Instance = point.Instance;
                                // One row per point; the index returned by Rows.Add addresses that
                                // row's cells.
                                UnitRow = GridView.Rows.Add();
                                GridView.Rows[UnitRow].Tag = Trans.Device;
                                GridView.Rows[UnitRow].Cells[COLUMN_INSTANCE].Tag = Trans.Param;
                                GridView.Rows[UnitRow].Cells[COLUMN_INSTANCE].Value = point.Instance;   // <-- the instance
                                GridView.Rows[UnitRow].Cells[COLUMN_NAME].Value = Trans.Param.Name;
                                GridView.Rows[UnitRow].Cells[COLUMN_NEW_VALUE].ToolTipText = "Enter new values in this column";
                                if (Trans.PointsList.Count > 0)
                                {
                                    // Formatting follows the parameter's DataType from the
                                    // parameter file: REAL shows three decimals (12.3456 as
                                    // '12.346'), EXP the default float text, and CMI
                                    // class-member-instance such as '4-1-2'. The enum types also
                                    // fill the enum column and a tooltip listing every entry as
                                    // 'text value', one per line. Types not listed leave the value
                                    // cell empty.
                                    switch (Trans.Param.DataType)
                                    {
                                        case "REAL":
                                            GridView.Rows[UnitRow].Cells[COLUMN_VALUE].Value = point.FloatValue.ToString("F3");
                                            break;
                                        case "EXP":
                                            GridView.Rows[UnitRow].Cells[COLUMN_VALUE].Value = point.FloatValue.ToString();
                                            break;
                                        case "USINT":
                                            GridView.Rows[UnitRow].Cells[COLUMN_VALUE].Value = point.ByteValue;
                                            GridView.Rows[UnitRow].Cells[COLUMN_ENUM_VALUE].Value = Trans.Device.Enums.Lookup(point.Class, point.Member, point.ByteValue);
                                            GridView.Rows[UnitRow].Cells[COLUMN_ENUM_VALUE].ToolTipText = "";
                                            List<EnumEntry> Enums = Trans.Device.Enums.GetList(point.Class, point.Member);
                                            foreach (EnumEntry Entry in Enums)
                                            {
                                                GridView.Rows[UnitRow].Cells[COLUMN_ENUM_VALUE].ToolTipText += Entry.Text + " " + Entry.Value + "\r\n";
                                            }
                                            GridView.Rows[UnitRow].Cells[COLUMN_VALUE].ToolTipText = GridView.Rows[UnitRow].Cells[COLUMN_ENUM_VALUE].ToolTipText;
                                            break;
                                        case "WORD":
                                            GridView.Rows[UnitRow].Cells[COLUMN_VALUE].Value = point.UInt16Value;
                                            break;
                                        case "UINT":
                                            GridView.Rows[UnitRow].Cells[COLUMN_VALUE].Value = point.UInt16Value;
                                            break;
                                        case "UDINT":
                                            GridView.Rows[UnitRow].Cells[COLUMN_VALUE].Value = point.UInt32Value;
                                            break;
                                        case "DINT":
                                            GridView.Rows[UnitRow].Cells[COLUMN_VALUE].Value = point.Int32Value;
                                            break;
                                        case "LONG":
                                            GridView.Rows[UnitRow].Cells[COLUMN_VALUE].Value = point.Int32Value;
                                            break;
                                        case "ULONG":
                                            GridView.Rows[UnitRow].Cells[COLUMN_VALUE].Value = point.UInt32Value;
                                            break;
                                        case "BOOL":
                                            GridView.Rows[UnitRow].Cells[COLUMN_VALUE].Value = point.ByteValue;
                                            break;
                                        case "STRING":
                                            GridView.Rows[UnitRow].Cells[COLUMN_VALUE].Value = point.StringValue;
                                            break;
                                        case "CMI":
                                            GridView.Rows[UnitRow].Cells[COLUMN_VALUE].Value = point.CmiValue.ClassId.ToString() + "-" + point.CmiValue.MemberId.ToString() + "-" + point.CmiValue.InstanceId.ToString();
                                            break;
                                        case "ENUM8":
                                            GridView.Rows[UnitRow].Cells[COLUMN_VALUE].Value = point.ByteValue;
                                            GridView.Rows[UnitRow].Cells[COLUMN_ENUM_VALUE].Value = Trans.Device.Enums.Lookup(point.Class, point.Member, point.ByteValue);
                                            GridView.Rows[UnitRow].Cells[COLUMN_ENUM_VALUE].ToolTipText = "";
                                            List<EnumEntry> Enums2 = Trans.Device.Enums.GetList(point.Class, point.Member);
                                            foreach (EnumEntry Entry in Enums2)
                                            {
                                                GridView.Rows[UnitRow].Cells[COLUMN_ENUM_VALUE].ToolTipText += Entry.Text + " " + Entry.Value + "\r\n";
                                            }
                                            GridView.Rows[UnitRow].Cells[COLUMN_VALUE].ToolTipText = GridView.Rows[UnitRow].Cells[COLUMN_ENUM_VALUE].ToolTipText;
                                            break;
                                        case "ENUM":
                                            GridView.Rows[UnitRow].Cells[COLUMN_VALUE].Value = point.UInt16Value;
                                            GridView.Rows[UnitRow].Cells[COLUMN_ENUM_VALUE].Value = Trans.Device.Enums.Lookup(point.Class, point.Member, point.UInt16Value);
                                            GridView.Rows[UnitRow].Cells[COLUMN_ENUM_VALUE].ToolTipText = "";
                                            List<EnumEntry> Enums3 = Trans.Device.Enums.GetList(point.Class, point.Member);
                                            foreach (EnumEntry Entry in Enums3)
                                            {
                                                GridView.Rows[UnitRow].Cells[COLUMN_ENUM_VALUE].ToolTipText += Entry.Text + " " + Entry.Value + "\r\n";
                                            }
                                            GridView.Rows[UnitRow].Cells[COLUMN_VALUE].ToolTipText = GridView.Rows[UnitRow].Cells[COLUMN_ENUM_VALUE].ToolTipText;
                                            break;
                                        default:
                                            break;
                                    }
                                }
                            }
                        }
                    }

                }
            }

            Tree.EndUpdate();

            return;
        }

        /// <summary>
        /// Maps a DataRepresentation number to the type names HandleResponses switches on; CMI
        /// becomes 'PARAM' and any unlisted value becomes 'UINT8'.
        /// </summary>
        string GetTypeName(int type)
        {
            string name;

            switch ((DataRepresentation)type)
            {
                case DataRepresentation.UINT8: name = "UINT8"; break;
                case DataRepresentation.SINT8: name = "SINT8"; break;
                case DataRepresentation.UINT16: name = "UINT16"; break;
                case DataRepresentation.SINT16: name = "SINT16"; break;
                case DataRepresentation.UINT32: name = "UINT32"; break;
                case DataRepresentation.SINT32: name = "SINT32"; break;
                case DataRepresentation.FLOAT: name = "FLOAT"; break;
                case DataRepresentation.STRING: name = "STRING"; break;
                case DataRepresentation.ENUM8: name = "ENUM8"; break;
                case DataRepresentation.ENUM16: name = "ENUM16"; break;
                case DataRepresentation.CMI: name = "PARAM"; break;
                default: name = "UINT8"; break;

            }
            return name;

        }
        #endregion

        #region Write Operations
        /// <summary>
        /// Queues a WriteSingle for one instance using TransManagerRef as it stands, then asks for
        /// a grid clear. The reply arms a six-step read-back in WriteSingleResponse.
        /// </summary>
        void WriteParam(DeviceClass Dev, ParameterClass Param, byte Instance)
        {
            Transaction Trans;

            Trans = new Transaction();
            if (Dev == null) return;

            Trans.Address = Dev.DeviceInfo.Zone;
            Trans.Device = Dev;
            Trans.WatbusDevice = Dev.WatbusDevice;
            if (Trans.WatbusDevice != null) Trans.Connection = Dev.WatbusConnections[0];
            Trans.Param = Param;

            Trans.Command = "WriteSingle";
            SetWriteValue(Trans, Param);
            Trans.Instance = Instance;
            Trans.Class = Param.Class;
            Trans.Member = Param.Member;
            // The CoE index is stepped from Param.Instance with the same 16-per-instance rule as
            // ReadParam; the Instance argument sets only Trans.Instance.
            Trans.CoeIndex = (UInt16)(Param.CoeIndex + ((Param.Instance - 1) * 16));
            Trans.CoeSubIndex = Param.CoeSubIndex;
            Trans.ReadCallback = new Callback(this.WriteSingleResponse);
            TransManagerRef.QueueRequest(Trans);

            RequestGridClear = true;
        }

        /// <summary>
        /// Sets the transaction's DataType and the value field that matches the parameter's type,
        /// from WriteValue; the job service's downloads use it too.
        /// </summary>
        internal static void SetWriteValue(Transaction Trans, ParameterClass Param)
        {
            if (Param.DataType == "REAL" || Param.DataType == "EXP")
            {
                Trans.DataType = "Float";
                Trans.FloatValue = Param.WriteValue.Float;
            }
            else if (Param.DataType == "ENUM8")
            {
                Trans.DataType = "Enum";
                Trans.ByteValue = Param.WriteValue.Byte;
            }
            else if (Param.DataType == "ENUM")
            {
                Trans.DataType = "WideEnum";
                Trans.UWordValue = Param.WriteValue.UInt16;
            }
            else if (Param.DataType == "USINT")
            {
                Trans.DataType = "UByte";
                // Only the low byte of the UInt16 is kept: 300 becomes 44.
                Trans.ByteValue = (Byte)Param.WriteValue.UInt16;
            }
            else if (Param.DataType == "UINT")
            {
                Trans.DataType = "UWord";
                Trans.UWordValue = Param.WriteValue.UInt16;
            }
            else if (Param.DataType == "DINT")
            {
                Trans.DataType = "Long";
                // In the default unchecked context the UInt32 is reinterpreted as signed:
                // 4294967295 becomes -1.
                Trans.LongValue = (Int32)Param.WriteValue.UInt32;
            }
            else if (Param.DataType == "UDINT")
            {
                Trans.DataType = "ULong";
                Trans.ULongValue = Param.WriteValue.UInt32;
            }
            else if (Param.DataType == "BOOL")
            {
                Trans.DataType = "UByte";
                Trans.ByteValue = (Byte)Param.WriteValue.UInt16;
            }
            else if (Param.DataType == "STRING")
            {
                Trans.DataType = "String";
                // Here StringValue carries the text to write; write replies never pass through the
                // response queue, so it is never read there as a routing tag.
                Trans.StringValue = Param.WriteValue.String;
            }
            else
            {
                // Any other type is written as an unsigned 16-bit word.
                Trans.DataType = "UWord";
                Trans.UWordValue = Param.WriteValue.UInt16;
            }
        }
        #endregion

        /// <summary>
        /// Arms the read-back: ReadbackTimer takes 6 down to 1 over five ticks and reads on the
        /// sixth, about 300 ms at the 50 ms interval.
        /// </summary>
        void WriteSingleResponse(Transaction Trans)
        {
            DelayedReadback = 6;
            DelayedReadbackTransaction = Trans;
        }

        /// <summary>
        /// A shorter countdown than a single write: 3 steps down to 1 in two ticks and reads on the
        /// third, about 150 ms.
        /// </summary>
        void WriteRandomResponse(Transaction Trans)
        {
            DelayedReadback = 3;
            DelayedReadbackTransaction = Trans;
        }

        /// <summary>
        /// Ticks left before the read-back, with 0 meaning none pending. A newer write reply
        /// replaces both the countdown and the transaction, so only the last write is read back.
        /// </summary>
        int DelayedReadback;
        Transaction DelayedReadbackTransaction;

        /// <summary>
        /// Fires when the countdown reaches 1, re-reading every discovered instance of the written
        /// parameter on the same device, then sets the count to 0 so it does not repeat. The rows
        /// land in the grid that RequestGridClear emptied.
        /// </summary>
        void ReadbackTimer_Tick(object sender, System.EventArgs e)
        {
                if(DelayedReadback > 1)
                {
                    DelayedReadback--;
                }     
                else if (DelayedReadback == 1)
                {
                    if (DelayedReadbackTransaction != null)
                    {
                        ReadParamAllInstancesRandom(DelayedReadbackTransaction.Device, DelayedReadbackTransaction.Param);
                    
                        DelayedReadback = 0;
                    
                    }
                    
                }
        }
        #region treeview 
        /// <summary>
        /// Created in the constructor; nothing in this class adds to it.
        /// </summary>
        public System.Collections.Generic.List<TreeNode> TreeNodeList = null;
        /// <summary>
        /// One copied node list per tree read request; a reply's EcatAddress, or Class for the
        /// decoder tags, is its index here. It grows by one entry per request.
        /// </summary>
        public System.Collections.Generic.List<List<TreeNode>> TreeNodeListList = null;


        /// <summary>
        /// Adds one device node, under it one node per discovered class, under each class one node
        /// per member, and under each member one node per instance. Member nodes start as
        /// '---:member' with data type '99', and later name and value replies replace their text
        /// and info. Also hooks SelectionMovedHandler to AfterSelect, before the early return for a
        /// device with no model number.
        /// </summary>
        public void BuildTreeView(DeviceClass Device)
        {
            TreeNode DeviceNode = null;
            TreeNode ClassNode;
            TreeNode ItemNode = null;
            TreeNode InstanceNode = null;
            byte LastClass = 0;

            ModbusGridInfo ItemInfo;
            ItemInfo = new ModbusGridInfo();

            ItemInfo.Instances = new List<byte>();

            Tree.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.SelectionMovedHandler);

            if (Device.DeviceInfo.ModelNumber == null)
            {
                return;
            }


            ParameterSetClass P2 = new ParameterSetClass();


            LastClass = 0;
            ClassNode = null;
            DeviceNode = new TreeNode();

            if (Device.ConnectionType == "Watbus")
            {
                // 'Watbus' is shown as 'Serial', and other connection types lose the 'Watbus'
                // prefix, so 'WatbusUsb' reads 'via Usb'.
                DeviceNode.Text = Device.DeviceInfo.ModelNumber + " via " + Device.ConnectionType.Replace("Watbus", "Serial");
            }
            else
            {
                DeviceNode.Text = Device.DeviceInfo.ModelNumber + " via " + Device.ConnectionType.Replace("Watbus", "");
            }

            if (DeviceNode.Text.Contains("USB") && Device.DeviceInfo.Location != null)
            {
                DeviceNode.Text += " " + Device.DeviceInfo.Location;
            }

            DeviceNode.Tag = Device;
            // Zone location on the tree view node.
            if (Device.DeviceInfo.Location != null && Device.DeviceInfo.Location.Contains(".")) 
                DeviceNode.ToolTipText = "Zone: " + Device.DeviceInfo.Zone.ToString() + " IP " + Device.DeviceInfo.Location + " SN " + Device.DeviceInfo.SerialNumber;
            else if(Device.DeviceInfo.Location != null && Device.ConnectionType == "WatbusUsb")
             DeviceNode.ToolTipText = "Zone: " + Device.DeviceInfo.Zone.ToString() + "USB " + Device.DeviceInfo.Location + " SN " + Device.DeviceInfo.SerialNumber;
            else
                DeviceNode.ToolTipText = "Zone: " + Device.DeviceInfo.Zone.ToString() + " SN " + Device.DeviceInfo.SerialNumber;

            Tree.Nodes.Add(DeviceNode);
    
            // Tree.Tag flags the build: false while nodes are added, true once finished.
            Tree.Tag = false;
            int ClassTreeIndex = 0;
            foreach (ClassInfoClass Data in Device.DiscoveredClasses)
            {
            
                ClassNode = new TreeNode();
                ClassNode.Tag = DeviceNode.Tag;
                ClassNode.Text = Data.Name + ":" + Data.ClassId.ToString();
                // The ordinal of the class among DiscoveredClasses, also stored as each member's
                // ClassTreeIndex.
                Data.WatbusClassTreeIndex = ClassTreeIndex;

          
                DeviceNode.Nodes.Add(ClassNode);

                // Classes lacking either an instance or a member list get a node but no children.
                if (Data.InstancesFound && Data.MembersFound)
                {
                    // The parameter set is searched with the first instance only; all instances of
                    // a member share that lookup.
                    byte Instance = Data.InstanceList[0];

                
                    foreach (byte member in Data.MemberList)
                    {

     
                        ParameterClass Param = Device.ParameterSet.FindParamViaCMI(Data.ClassId, member, Instance);

                        ItemNode = new TreeNode();

                        // Both branches give the same placeholder text and type '99', so
                        // ConvertDataType returns '99' and WordCount starts at 1 until a reply
                        // supplies the real type.
                        if (Param == null)
                        {
                            Param = new ParameterClass();
                            Param.Class = Data.ClassId;
                            Param.Member = member;
                            Param.Instance = Instance;

                            ItemNode.Text = "---:" + member.ToString();
                            Param.DataType = "99";


                        }
                        else
                        {


                            ItemNode.Text = "---:" + member.ToString();
                            Param.DataType = "99";
                        }


                        // 999999 marks the register as unresolved, the same value GetModbusAddress
                        // returns when no address is found.
                        ItemInfo.Register = 999999;  //So we know it is not good

                        // Segment follows the device type, but a non-serial bus then resets it to
                        // 0 with Bus 1; a serial bus uses Bus 2 and keeps the segment.
                        if (Device.WatbusDevice.deviceType == DeviceType.EZ_ZONE_PM)
                        {
                            ItemInfo.Segment = 4;
                        }
                        else if (Device.WatbusDevice.deviceType == DeviceType.EZ_ZONE_PM_X2)
                        {
                            ItemInfo.Segment = 3;
                        }
                        else if (Device.WatbusDevice.deviceType == DeviceType.EZ_ZONE_EM)
                        {
                            ItemInfo.Segment = 2;
                        }
                        else   //it must be an EtherCAT device and always address 1
                        {
                            ItemInfo.Segment = 1;
                        }

                        if (Device.WatbusDevice.busInterfaceType.ToString() == "Serial") ItemInfo.Bus = 2;
                        else
                        {
                            ItemInfo.Bus = 1;
                            ItemInfo.Segment = 0;
                        }
                        
                        ItemInfo.Zone = Device.DeviceInfo.Zone;


                        ItemInfo.Class = Data.ClassId;
                        ItemInfo.ClassTreeIndex = ClassTreeIndex;
                        ItemInfo.Member = member;
                        ItemInfo.RefreshCount = 0;
                        ItemInfo.FormatInfo = "";
                        ItemInfo.Instances = new List<byte>();

                        ItemInfo.MemberInfo = ItemNode.Text;
                        ItemInfo.ClassInfo = ClassNode.Text;
                        ItemInfo.DataType = ConvertDataType(Param.DataType);
                        ItemInfo.Access = Param.Access;

                        //UINT32 = EXP, LONG, FLOAT
                        if ((Param.DataType.ToUpper().Contains("REAL") == true) ||
                           (Param.DataType.ToUpper().Contains("FLOAT")) ||
                           (Param.DataType.ToUpper().Contains("LONG")))
                        {
                            ItemInfo.WordCount = 2;
                        }
                        else
                        {
                            ItemInfo.WordCount = 1;
                        }

                        try
                        {
                            // The device name is the node text before ' via'; without it IndexOf
                            // returns -1, Substring throws and the whole text is used.
                            ItemInfo.DeviceInfo = DeviceNode.Text.Substring(0, DeviceNode.Text.IndexOf(" via"));
                        }
                        catch
                        {
                            ItemInfo.DeviceInfo = DeviceNode.Text;
                        }


                        // Each instance node gets its own copy of ItemInfo with its Instance; the
                        // member's Instances list is shared by its instance nodes.
                        foreach (byte InstanceId in Data.InstanceList)
                        {
                            InstanceNode = new TreeNode();
                            InstanceNode.ToolTipText = "";
                            ItemInfo.Instance = InstanceId;
                            InstanceNode.Tag = ItemInfo;
                            InstanceNode.Text = "Instance " + InstanceId;
                            ItemNode.Nodes.Add(InstanceNode);
                            ItemInfo.Instances.Add(InstanceId);
                        }

                        ItemNode.Tag = ItemInfo;
                        ClassNode.Nodes.Add(ItemNode);

                    }

                }
                LastClass = Data.ClassId;
                ClassTreeIndex++;
            }
     
            Tree.Tag = true;



        }

        /// <summary>
        /// Adds to an existing device node the classes listed in Device.DiscoveredModbusClasses.
        /// The device node is matched by serial number, model number (the text before ' via') and
        /// location; with no match nothing is added. Each new class is appended to
        /// Device.DiscoveredClasses, and its node is inserted in ascending class order.
        /// </summary>
        public void AppendTreeView(DeviceClass Device)
        {
            bool Found = false;

            TreeNode DeviceNode = null;
            TreeNode ClassNode;
            TreeNode ItemNode;
            TreeNode InstanceNode;

            // first find the device we are looking for 
            if (Device.DeviceInfo.ModelNumber == null)
            {
                return;
            }

            ModbusGridInfo ItemInfo;
            ItemInfo = new ModbusGridInfo();

            ItemInfo.Instances = new List<byte>();

            foreach (TreeNode T in Tree.Nodes)
            {

                // Every top-level node must carry a DeviceClass in Tag and contain ' via' in its
                // text, as BuildTreeView makes them.
                if ((((DeviceClass)T.Tag).DeviceInfo.SerialNumber == Device.DeviceInfo.SerialNumber)  && (T.Text.Substring(0, T.Text.IndexOf(" via")) == Device.DeviceInfo.ModelNumber) && (((DeviceClass)T.Tag).DeviceInfo.Location == Device.DeviceInfo.Location)) 
                {
                    Found = true;
                    DeviceNode = T;
                    break;
                }

            }

            if (Found == false) return;

            ClassNode =null;
            
            // so now that we have the node what classes are missing in the device from the disc service?
            
            
            foreach (ClassInfoClass C in Device.DiscoveredModbusClasses)
            {
            
                // The class's tree index is its new position in DiscoveredClasses.
                Device.DiscoveredClasses.Add(C);
                C.WatbusClassTreeIndex = Device.DiscoveredClasses.Count - 1;
                int x = 0;

                //this might add an extra class to our list of classes SO add it to our device so we know about it.


                while (((C.InstancesFound == false) || (C.MembersFound == false)) && (x < 20))
                {
                    // Instance and member lists are requested at most once each, then polled every
                    // 100 ms up to 20 times, so one class can hold the calling thread for about 2
                    // seconds.
                    if (C.InstancesRequested == false)
                    {
                        C.InstancesRequested = true;
                        C.InstanceList = new List<byte>();
                        Device.RequestInstanceList(C.ClassId);
                    }

                    if (C.MembersRequested == false)
                    {
                        C.MembersRequested = true;
                        C.MemberList = new List<byte>();
                        Device.RequestMemberList(C.ClassId);
                    }

                    System.Threading.Thread.Sleep(100);
                    x += 1;
                }

                // Classes still incomplete after polling, or with no instances, get no node.
                if (C.InstancesFound && C.MembersFound && C.InstanceList.Count > 0)
                {
                    ClassNode = new TreeNode();
                    ClassNode.Tag = DeviceNode.Tag;
                    ClassNode.Text = C.Name + ":" + C.ClassId.ToString();
                    // This clas item needs to be added in the correct position so we do not append wrongly

                    
                    byte pos = 0;
                    bool foundOne = false;
                    byte searchClass = 0;
                    // Finds the first existing class node whose number, parsed from the text after
                    // ':', is larger, and inserts before it; otherwise appends. Example: class
                    // nodes 3, 6 and 9 with new class 7 insert at position 2, before 9. Text after
                    // ':' that is not a byte counts as 200, and a node without ':' keeps the
                    // previous node's number.
                    foreach (TreeNode node in DeviceNode.Nodes)
                    {

                        string[] s1 = node.Text.Split(':');
                        
                        if (s1.Count() > 1)
                          if  (!byte.TryParse(s1[1], out searchClass)) searchClass = 200;
                        
                        

                        if (searchClass > C.ClassId)
                        {

                            foundOne = true;
                            DeviceNode.Nodes.Insert(pos, ClassNode);
                            break;
                        }
                        pos ++;
                    }
                    if (foundOne == false)
                    {
                        DeviceNode.Nodes.Add(ClassNode);
                    }


                    byte Instance = C.InstanceList[0];


                    foreach (byte member in C.MemberList)
                    {


                        ParameterClass Param = Device.ParameterSet.FindParamViaCMI(C.ClassId, member, Instance);

                        ItemNode = new TreeNode();

                        if (Param == null)
                        {
                            Param = new ParameterClass();
                            Param.Class = C.ClassId;
                            Param.Member = member;
                            Param.Instance = Instance;

                            ItemNode.Text = "---:" + member.ToString();
                            Param.DataType = "99";


                        }
                        else
                        {


                            ItemNode.Text = "---:" + member.ToString();
                            Param.DataType = "99";
                        }


                        ItemInfo.Register = 999999;  //So we know it is not good

                        if (Device.WatbusDevice.deviceType == DeviceType.EZ_ZONE_PM)
                        {
                            ItemInfo.Segment = 4;
                        }
                        else if (Device.WatbusDevice.deviceType == DeviceType.EZ_ZONE_PM_X2)
                        {
                            ItemInfo.Segment = 3;
                        }
                        else if (Device.WatbusDevice.deviceType == DeviceType.EZ_ZONE_EM)
                        {
                            ItemInfo.Segment = 2;
                        }
                        else
                        {
                            ItemInfo.Segment = 1;
                        }


                        if (Device.WatbusDevice.busInterfaceType.ToString() == "Serial") ItemInfo.Bus = 2;
                        else
                        {
                            ItemInfo.Bus = 1;
                            ItemInfo.Segment = 0;
                        }



                        ItemInfo.Zone = Device.DeviceInfo.Zone;


                        ItemInfo.Class = C.ClassId;
                        // The index is the class's position in DiscoveredClasses as set above, not
                        // its position among the tree's class nodes.
                        ItemInfo.ClassTreeIndex = C.WatbusClassTreeIndex;
                        ItemInfo.Member = member;
                        ItemInfo.RefreshCount = 0;
                        ItemInfo.FormatInfo = "";
                        ItemInfo.Instances = new List<byte>();

                        ItemInfo.MemberInfo = ItemNode.Text;
                        ItemInfo.ClassInfo = ClassNode.Text;
                        ItemInfo.DataType = ConvertDataType(Param.DataType);
                        ItemInfo.Access = Param.Access;

                        //UINT32 = EXP, LONG, FLOAT
                        if ((Param.DataType.ToUpper().Contains("REAL") == true) ||
                           (Param.DataType.ToUpper().Contains("FLOAT")) ||
                           (Param.DataType.ToUpper().Contains("LONG")))
                        {
                            ItemInfo.WordCount = 2;
                        }
                        else
                        {
                            ItemInfo.WordCount = 1;
                        }


                        try
                        {
                            ItemInfo.DeviceInfo = DeviceNode.Text.Substring(0, DeviceNode.Text.IndexOf(" via"));
                        }
                        catch
                        {
                            ItemInfo.DeviceInfo = DeviceNode.Text;
                        }


                        foreach (byte InstanceId in C.InstanceList)
                        {
                            InstanceNode = new TreeNode();
                            InstanceNode.ToolTipText = "";
                            ItemInfo.Instance = InstanceId;
                            InstanceNode.Tag = ItemInfo;
                            InstanceNode.Text = "Instance " + InstanceId;
                            ItemNode.Nodes.Add(InstanceNode);
                            ItemInfo.Instances.Add(InstanceId);

                        }

                        ItemNode.Tag = ItemInfo;
                        ClassNode.Nodes.Add(ItemNode);


                    }


                }
            }
        }

        /// <summary>
        /// Computes a Modbus register address from the device's decoder list and returns the
        /// per-instance stride in InstanceOffset. Address = (instance - 1) * Size + Base + (member
        /// - 1) * 2. Example: Base 1000, Size 80, instance 2, member 3 gives 1080 + 4 = 1084 with
        /// InstanceOffset 80. Returns 999999 with InstanceOffset 0 when there is no decoder list,
        /// the class is not in ModbusClasses, or no record matches.
        /// </summary>
        public int GetModbusAddress(DeviceClass Device, byte ClassId, byte MemberId, byte InstanceId, out int InstanceOffset)
        {
            int Address = 999999;
            InstanceOffset = 0;

            if (Device.ModbusDecoderList == null) return Address;
            //Some classes have instance 0 in Modbus and some do not.
            if (!Device.ModbusClasses.Contains(ClassId))
            {
                return Address;  // If the class is not in this list it should have instance zero
            }

            // Repeat lookups for one class of the same device reuse the cached record. A changed
            // decoder list is not picked up for that class until a different class is looked up.
            if ((LastMbRecord != null) && (LastMbRecord.ClassId == ClassId) && Device.ModbusDecoderList.Contains(LastMbRecord))
            {
                Address = (InstanceId - 1) * LastMbRecord.Size + LastMbRecord.Base;
                // Each member takes two registers; shifting by 1 doubles (member - 1).
                Address += (MemberId - 1) << 1;
                InstanceOffset = LastMbRecord.Size;
                return Address;
            }



            foreach (ModbusListRecord R in Device.ModbusDecoderList)
            {

                if (R.ClassId == ClassId)
                {
                    Address = (InstanceId - 1) * R.Size + R.Base;
                    Address += (MemberId - 1) << 1;
                    InstanceOffset = R.Size;

                    LastMbRecord = R;
                    return Address;
                }

            }

            return 999999;
        }

        /// <summary>
        /// Returns ClassId + 100 when the device's CIP decoder list has a record for the class, for
        /// example 104 for class 4, and 0 when it has none or the list is null. Only the record's
        /// presence is checked.
        /// </summary>
        public int GetCipAddress(DeviceClass Device, byte ClassId)
        {
            int Address = 0;

            if (Device.CipDecoderList == null) return Address;

            foreach (CipListRecord R in Device.CipDecoderList)
            {

                if (R.ClassId == ClassId)
                {
                    Address = ClassId + 100;
                    return Address;
                }

            }

            return 0;
        }

        /// <summary>
        /// Maps parameter-file type names, in any letter case, onto the names GetTypeName uses, so
        /// nodes built from the file and from replies share one set. The '99' placeholder passes
        /// through and anything unlisted becomes 'UNKNOWN'. Example: 'uword' and 'UINT' both give
        /// 'UINT16', 'ENUM' gives 'ENUM8' and 'WIDEENUM' gives 'ENUM16'.
        /// </summary>
        public string ConvertDataType(string inputString)
        {



            switch (inputString.ToUpper())
            {

                case "UBYTE":
                case "USINT":
                    return "UINT8";
                case "SINT":
                case "BYTE":
                    return "SINT8";
                case "UWORD":
                case "UINT":
                    return "UINT16";
                case "INT":
                case "WORD":
                    return "SINT16";
                case "UDINT":
                case "ULONG":
                    return "UINT32";
                case "LONG":
                    return "SINT32";
                case "ENUM":
                    return "ENUM8";
                case "FLOAT":
                case "REAL":
                    return "FLOAT";
                case "WIDEENUM":
                    return "ENUM16";
                case "STRING":
                    return "STRING";
                case "CMI":
                    return "PARAM";
                case "99":
                    return "99";  //unable to resolve from the list of .csv parameters
                default:
                    return "UNKNOWN";
            }



        }


       
        #endregion
    }
}
