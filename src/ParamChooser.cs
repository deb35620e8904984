/*
 * Builds product parameter lists from per-product CSV templates and from saved parameter files,
 * and shows them in a tree. At construction, ParamChooserClass loads every template CSV present in
 * the working directory into its own ParameterSetClass. LoadThisTreeView then fills a TreeView
 * with one node per set, grouped by class. ParameterSetClass holds one product's list:
 * LoadParameterTemplateFromFile expands a template into one entry per instance, LoadFromFile
 * merges saved values onto whatever list is present by class, member and instance, and SaveToFile
 * writes the list back in the layout LoadFromFile reads. The two lookups search the same list that
 * the loaders replace or extend.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.IO;

namespace ModbusEditor
{
    class ParamChooserClass
    {
        /// <summary>
        /// Read only by BuildTreeByDeviceType, which takes its first entry, so it must be filled
        /// before that call.
        /// </summary>
        public List<DeviceClass> Devices;
        public List<ParameterSetClass> ParameterSets;
        /// <summary>
        /// Reused as a scratch reference while the constructor loads each file, so afterwards it
        /// points at the last set added.
        /// </summary>
        public ParameterSetClass ParameterSet;
        public ObjectSet ClassObjects;
        /// <summary>
        /// BuildTreeByDeviceType and BuildTreeView add nodes here, so LoadThisTreeView must have
        /// stored a tree before they run.
        /// </summary>
        public TreeView Tree;

        /// <summary>
        /// Each product code is tried in a fixed order and only files present in the working
        /// directory are loaded, so the order of ParameterSets, and of the tree built from it,
        /// follows these blocks. A file that exists but fails to parse throws out of the
        /// constructor. Classes is looked up in ClassObjects by the product code.
        /// </summary>
        public ParamChooserClass()
        {
            ParameterSets = new List<ParameterSetClass>();
            ClassObjects = new ObjectSet();
             
            if (File.Exists("Parameters_RMZ.csv"))
            {
                ParameterSet = new ParameterSetClass();
                LoadMembers(ParameterSet.Parameters, "Parameters_RMZ.csv");
                ParameterSet.ProductType = "RMZ";
                ParameterSet.Classes = ClassObjects.FindByName(ParameterSet.ProductType);
                ParameterSets.Add(ParameterSet);
            }

            if (File.Exists("Parameters_RMF.csv"))
            {
                ParameterSet = new ParameterSetClass();
                LoadMembers(ParameterSet.Parameters, "Parameters_RMF.csv");
                ParameterSet.ProductType = "RMF";
                ParameterSet.Classes = ClassObjects.FindByName(ParameterSet.ProductType);
                ParameterSets.Add(ParameterSet);
            }

            if (File.Exists("Parameters_RMG.csv"))
            {
                ParameterSet = new ParameterSetClass();
                LoadMembers(ParameterSet.Parameters, "Parameters_RMG.csv");
                ParameterSet.ProductType = "RMG";
                ParameterSet.Classes = ClassObjects.FindByName(ParameterSet.ProductType);
                ParameterSets.Add(ParameterSet);
            }

            if (File.Exists("Parameters_PED.csv"))
            {
                ParameterSet = new ParameterSetClass();
                LoadMembers(ParameterSet.Parameters, "Parameters_PED.csv");
                ParameterSet.ProductType = "PED";
                ParameterSet.Classes = ClassObjects.FindByName(ParameterSet.ProductType);
                ParameterSets.Add(ParameterSet);
            }

            if (File.Exists("Parameters_PGL.csv"))
            {
                ParameterSet = new ParameterSetClass();
                LoadMembers(ParameterSet.Parameters, "Parameters_PGL.csv");
                ParameterSet.ProductType = "PGL";
                ParameterSet.Classes = ClassObjects.FindByName(ParameterSet.ProductType);
                ParameterSets.Add(ParameterSet);
            }

            if (File.Exists("Parameters_ATS.csv"))
            {
                ParameterSet = new ParameterSetClass();
                LoadMembers(ParameterSet.Parameters, "Parameters_ATS.csv");
                ParameterSet.ProductType = "ATS";
                ParameterSet.Classes = ClassObjects.FindByName(ParameterSet.ProductType);
                ParameterSets.Add(ParameterSet);
            }

            if (File.Exists("Parameters_AC4.csv"))
            {
                ParameterSet = new ParameterSetClass();
                LoadMembers(ParameterSet.Parameters, "Parameters_AC4.csv");
                ParameterSet.ProductType = "AC4";
                ParameterSet.Classes = ClassObjects.FindByName(ParameterSet.ProductType);
                ParameterSets.Add(ParameterSet);
            }

            if (File.Exists("Parameters_BRK.csv"))
            {
                ParameterSet = new ParameterSetClass();
                LoadMembers(ParameterSet.Parameters, "Parameters_BRK.csv");
                ParameterSet.ProductType = "BRK";
                ParameterSet.Classes = ClassObjects.FindByName(ParameterSet.ProductType);
                ParameterSets.Add(ParameterSet);
            }

            if (File.Exists("Parameters_RMT.csv"))
            {
                ParameterSet = new ParameterSetClass();
                LoadMembers(ParameterSet.Parameters, "Parameters_RMT.csv");
                ParameterSet.ProductType = "RMT";
                ParameterSet.Classes = ClassObjects.FindByName(ParameterSet.ProductType);
                ParameterSets.Add(ParameterSet);
            }

            if (File.Exists("Parameters_RMC.csv"))
            {
                ParameterSet = new ParameterSetClass();
                LoadMembers(ParameterSet.Parameters, "Parameters_RMC.csv");
                ParameterSet.ProductType = "RMC";
                ParameterSet.Classes = ClassObjects.FindByName(ParameterSet.ProductType);
                ParameterSets.Add(ParameterSet);
            }

            if (File.Exists("Parameters_RMH.csv"))
            {
                ParameterSet = new ParameterSetClass();
                LoadMembers(ParameterSet.Parameters, "Parameters_RMH.csv");
                ParameterSet.ProductType = "RMH";
                ParameterSet.Classes = ClassObjects.FindByName(ParameterSet.ProductType);
                ParameterSets.Add(ParameterSet);
            }

            if (File.Exists("Parameters_RMA.csv"))
            {
                ParameterSet = new ParameterSetClass();
                LoadMembers(ParameterSet.Parameters, "Parameters_RMA.csv");
                ParameterSet.ProductType = "RMA";
                ParameterSet.Classes = ClassObjects.FindByName(ParameterSet.ProductType);
                ParameterSets.Add(ParameterSet);
            }

            if (File.Exists("Parameters_RMU.csv"))
            {
                ParameterSet = new ParameterSetClass();
                LoadMembers(ParameterSet.Parameters, "Parameters_RMU.csv");
                ParameterSet.ProductType = "RMU";
                ParameterSet.Classes = ClassObjects.FindByName(ParameterSet.ProductType);
                ParameterSets.Add(ParameterSet);
            }

            if (File.Exists("Parameters_RME.csv"))
            {
                ParameterSet = new ParameterSetClass();
                LoadMembers(ParameterSet.Parameters, "Parameters_RME.csv");
                ParameterSet.ProductType = "RME";
                ParameterSet.Classes = ClassObjects.FindByName(ParameterSet.ProductType);
                ParameterSets.Add(ParameterSet);
            }

            if (File.Exists("Parameters_RML.csv"))
            {
                ParameterSet = new ParameterSetClass();
                LoadMembers(ParameterSet.Parameters, "Parameters_RML.csv");
                ParameterSet.ProductType = "RML";
                ParameterSet.Classes = ClassObjects.FindByName(ParameterSet.ProductType);
                ParameterSets.Add(ParameterSet);
            }

            if (File.Exists("Parameters_RMB.csv"))
            {
                ParameterSet = new ParameterSetClass();
                LoadMembers(ParameterSet.Parameters, "Parameters_RMB.csv");
                ParameterSet.ProductType = "RMB";
                ParameterSet.Classes = ClassObjects.FindByName(ParameterSet.ProductType);
                ParameterSets.Add(ParameterSet);
            }

            if (File.Exists("Parameters_RMS.csv"))
            {
                ParameterSet = new ParameterSetClass();
                LoadMembers(ParameterSet.Parameters, "Parameters_RMS.csv");
                ParameterSet.ProductType = "RMS";
                ParameterSet.Classes = ClassObjects.FindByName(ParameterSet.ProductType);
                ParameterSets.Add(ParameterSet);
            }

            if (File.Exists("Parameters_STx.csv"))
            {
                ParameterSet = new ParameterSetClass();
                LoadMembers(ParameterSet.Parameters, "Parameters_STx.csv");
                ParameterSet.ProductType = "STx";
                ParameterSet.Classes = ClassObjects.FindByName(ParameterSet.ProductType);
                ParameterSets.Add(ParameterSet);
            }

            if (File.Exists("Parameters_PMx.csv"))
            {
                ParameterSet = new ParameterSetClass();
                LoadMembers(ParameterSet.Parameters, "Parameters_PMx.csv");
                ParameterSet.ProductType = "PMx";
                ParameterSet.Classes = ClassObjects.FindByName(ParameterSet.ProductType);
                ParameterSets.Add(ParameterSet);
            }
        }
        
        // **************************************************************************
        // This loads a specific product type parameter list.
        // **************************************************************************
        //
        public void LoadMembers(List<ParameterClass> Parameters, string FileName)
        {
            string Line;
            List<string> temp;

            // FileShare.ReadWrite lets the template be read while another program has it open for
            // writing.
            FileStream fs = new FileStream(FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            StreamReader sr = new StreamReader(fs);
            // The first line is the header, and each column is located by name, so columns may
            // come in any order. A name that is not found gives -1, and any row access with that
            // index throws ArgumentOutOfRangeException.
            Line = sr.ReadLine();
            temp = Line.Split(',').ToList();
            int NameIndex = temp.IndexOf("Name");
            int CoeIndex = temp.IndexOf("CoeIndex");
            int CoeSubIndex = temp.IndexOf("CoeSubIndex");
            int CoeDistIndex = temp.IndexOf("CoeDistance");
            int ClassIndex = temp.IndexOf("Class");
            int MemberIndex = temp.IndexOf("Member");
            int MaxInstanceIndex = temp.IndexOf("MaxInstance");
            int InstanceIndex = temp.IndexOf("Instance");
            int DataTypeIndex = temp.IndexOf("DataType");
            int AccessIndex = temp.IndexOf("Access");
            int SaveParameterIndex = temp.IndexOf("SaveParameter");
            
            // The list is cleared only after the header is read. If a later row fails to convert,
            // the list keeps just the rows added before it.
            Parameters.Clear();
            
            while (!sr.EndOfStream)
            {
                Line = sr.ReadLine();
                temp = Line.Split(',').ToList();

                // Rows with an empty or single-space Class cell are skipped, so blank or separator
                // lines in the CSV add nothing.
                if (temp[ClassIndex] != "" && temp[ClassIndex] != " ")
                {
                    byte MaxInst;
                    
                    // MaxInstance is decimal, while Class, Member, CoeIndex, CoeSubIndex and
                    // CoeDistance are hex. Convert with base 16 also accepts a 0x prefix, so "1A"
                    // and "0x1A" both give 26. A value above 255 for a byte field throws
                    // OverflowException.
                    MaxInst = Convert.ToByte(temp[MaxInstanceIndex], 10);
                    
                    ParameterClass pc = new ParameterClass();
                    pc.Name = temp[NameIndex];
                    pc.Class = Convert.ToByte(temp[ClassIndex], 16);
                    pc.Member = Convert.ToByte(temp[MemberIndex], 16);
                    pc.CoeDistance = Convert.ToUInt16(temp[CoeDistIndex], 16);
                    pc.CoeIndex = Convert.ToUInt16(temp[CoeIndex], 16);
                    pc.CoeSubIndex = Convert.ToByte(temp[CoeSubIndex], 16);
                    // Only one entry is made per row, fixed at instance 1. The per-instance
                    // expansion happens in ParameterSetClass.LoadParameterTemplateFromFile, which
                    // reads the same files.
                    pc.Instance = 1;
                    pc.MaxInstance = MaxInst;
                    pc.Access = temp[AccessIndex];
                    pc.DataType = temp[DataTypeIndex];
                    // Convert.ToBoolean accepts only "True" or "False" in any letter case; other
                    // text throws FormatException.
                    pc.SaveParameter = Convert.ToBoolean(temp[SaveParameterIndex]);
                    
                    Parameters.Add(pc);
                }
            }
            sr.Close();
            // Sort uses ParameterClass's default comparer. BuildTreeView needs the resulting order
            // to keep each class contiguous.
            Parameters.Sort();
        }

        // ************************************************************
        // This loads the Parameter Chooser List with all products
        // ************************************************************
        //
        public void LoadThisTreeView(TreeView TreeToLoad)
        {
            // A null tree leaves both the stored Tree and its nodes unchanged.
            if (TreeToLoad == null) return;
            Tree = TreeToLoad;
            // Existing nodes are removed first, so repeated calls rebuild the tree instead of
            // appending duplicate product nodes.
            Tree.Nodes.Clear();

            foreach (ParameterSetClass ps in ParameterSets)
            {
                BuildTreeView(ps);
            }
        }

        // ************************************************************
        // Reloads the Parameter Chooser List with all products.
        // ************************************************************
        //
        public void BuildTreeByDeviceType(string DeviceType)
        {
            // Tree must already have been set by LoadThisTreeView. Devices must be non-null and
            // hold at least one entry, or the indexing throws after the tree has already been
            // cleared. The rebuild is the same loop LoadThisTreeView runs.
            Tree.Nodes.Clear();
            DeviceClass Dc = Devices[0];
            foreach (ParameterSetClass ps in ParameterSets)
            {
                BuildTreeView(ps);
            }
        }
        
        // ************************************************************
        // Builds the Module Named node, and seperates out the Node to 
        // show it's class (or category) structure.
        // ************************************************************
        //
        private void BuildTreeView(ParameterSetClass ParamSet)
        {
            // Null sets, empty model numbers and model numbers starting with "RMB" add no node.
            // Substring needs at least three characters, so a one- or two-character model number
            // throws here.
            if (ParamSet == null) return;

            if (ParamSet.ModelNumber == "") return;
            if (ParamSet.ModelNumber.Substring(0, 3) == "RMB") return;    // We're not authorized to do this

            TreeNode MainNode, TempClassNode, Temp;
            byte Current_Class = 0;

            TempClassNode = null;
            // When the name lookup left Classes empty, every container is scanned for a matching
            // DeviceType. If several match, the last one wins; if none match, Classes stays empty.
            if (ParamSet.Classes.Items.Count == 0)
            {
                foreach (ObjectsContainer oc in ClassObjects.Objects)
                {
                    if (oc.DeviceType == ParamSet.ProductType) ParamSet.Classes = oc;
                }
            }

            // There is one top node per set, labelled with its model number. Class nodes hang
            // below it, and parameter nodes below those.
            MainNode = new TreeNode();
            MainNode.Text = ParamSet.ModelNumber;
            Tree.Nodes.Add(MainNode);
            
            foreach (ParameterClass pc in ParamSet.Parameters)
            {
                // A new class node starts whenever Class changes, so the list must already be
                // grouped by Class. Parameters with Class 0 that come first start the first class
                // node too.
                if (pc.Class != Current_Class || TempClassNode == null)
                {
                    TempClassNode = new TreeNode();
                    // The label takes CoeIndex from the first parameter of the group. For example,
                    // Class 5 with CoeIndex 0x2000 gives "0x05/0x2000   " followed by the class
                    // name found in Classes.
                    TempClassNode.Text = "0x" + pc.Class.ToString("X2") + "/0x" + pc.CoeIndex.ToString("X4") + "   " + ParamSet.Classes.FindClassNameByClassNumber(pc.Class); 
                    MainNode.Nodes.Add(TempClassNode);
                    Current_Class = pc.Class;
                }
                
                Temp = new TreeNode();
                // Tag holds the ParameterClass object itself, so a leaf node leads straight back
                // to the entry in the set's list.
                Temp.Tag = pc;
                Temp.Text = pc.Name;
                TempClassNode.Nodes.Add(Temp);
            }
        }
    }


    /// <summary>
    /// Holds one product's parameter list together with the metadata read from, or written to, a
    /// parameter file.
    /// </summary>
    public class ParameterSetClass
    {
        /// <summary>
        /// Also serves as the lock object for LoadParameterTemplateFromFile and FindParamViaCMI.
        /// </summary>
        public List<ParameterClass> Parameters;
        public ObjectsContainer Classes;
        public EnumsClass AllEnums;
        public string LoadedFileName;
        public string TemplateName;
        public string FormatVersion;
        public string IdNumber;
        public string ProductType;
        public byte ActiveLoopCount;
        /// <summary>
        /// The backing field is public; writing it directly skips the ActiveLoopCount update that
        /// the ModelNumber setter performs.
        /// </summary>
        public string _ModelNumber;
        public string ModelNumber
        {
            get
            {
                return _ModelNumber;
            }
            // Every assignment re-derives ActiveLoopCount from the NumberOfLoops that
            // ModelNumberDecoderClass reports for the new model number.
            set
            {
                _ModelNumber = value;
                ModelNumberDecoderClass mndc = new ModelNumberDecoderClass();
                mndc.ModelNumber = _ModelNumber;
                ActiveLoopCount = (byte)mndc.NumberOfLoops;
            }
        }

        public ParameterSetClass()
        {
            Parameters = new List<ParameterClass>();
            Classes = new ObjectsContainer();
            AllEnums = new EnumsClass();
            LoadedFileName = "";
            TemplateName = "";
            FormatVersion = "";
            // Assigning ModelNumber here runs the setter, which sets ActiveLoopCount. The explicit
            // 1 must come after this line so that 1 is the value left in place.
            ModelNumber = "";
            ActiveLoopCount = 1;
            ProductType = "";
        }

        // *******************************************************
        // this reads a parameter file that has been generated
        // by a Controller.
        // *******************************************************
        //
        public void LoadFromFile(string FileName, bool ReferenceLoad)
        {
            List<string> temp;
            string Line;
            List<string> words;
            ParameterClass pc;
            int NameIndex = 0;
            int CoeIndexIndex = 0;
            int CoeSubIndex = 0;
            int CoeIndexDistance = 0;
            int ClassIndex = 0;
            int MemberIndex = 0;
            int MaxInstancesIndex = 0;
            int InstanceIndex = 0;
            int DataTypeIndex = 0;
            int AccessIndex = 0;
            int ValueIndex = 0;
            int SaveableIndex = 0;
            int ArrayOffsetIndex = 0;

            // A missing file returns with nothing changed, not even LoadedFileName.
            if (!File.Exists(FileName)) return;

            StreamReader sr = new StreamReader(FileName);
            while (!sr.EndOfStream)
            {                
                Line = sr.ReadLine();
                words = Line.Split(',').ToList();

                // Lines whose first cell is empty or a single space are skipped, so blank lines in
                // the file add nothing.
                if (Line == null || words.Count == 0 || words[0] == "" || words[0] == " ") continue;

                // This is set on every non-blank line, so it changes only when the file has at
                // least one.
                LoadedFileName = FileName;
                // Each metadata line takes its second cell. A line such as "#Model" with no comma
                // has no words[1] and throws.
                if (Line.StartsWith("#Format"))
                {
                    FormatVersion = words[1];
                    continue;
                }
                if (Line.StartsWith("#Model"))
                {
                    // This goes through the setter, so ActiveLoopCount follows the model number.
                    // Parameter 1/9/1, if present, overrides this value after the loop.
                    ModelNumber = words[1];
                    continue;
                }
                if (Line.StartsWith("#Template"))
                {
                    TemplateName = words[1];
                    continue;
                }
                if (Line.StartsWith("#IdNumber"))
                {
                    IdNumber = words[1];
                    continue;
                }
                // Other comment lines, including the #DateTime line that SaveToFile writes, are
                // ignored.
                if (Line.StartsWith("#")) continue;
                // The column header must come before any data row. Until it is seen every index is
                // 0, so an earlier row would parse its first cell for every field. "Offset" is
                // optional here; without it ArrayOffsetIndex is -1.
                if (Line.StartsWith("Name,CoeIndex"))
                {
                    temp = Line.Split(',').ToList();
                    NameIndex = temp.IndexOf("Name");
                    CoeIndexIndex = temp.IndexOf("CoeIndex");
                    CoeSubIndex = temp.IndexOf("CoeSubIndex");
                    CoeIndexDistance = temp.IndexOf("CoeIndexDistance");
                    ClassIndex = temp.IndexOf("Class");
                    MemberIndex = temp.IndexOf("Member");
                    MaxInstancesIndex = temp.IndexOf("MaxInstances");
                    InstanceIndex = temp.IndexOf("Instance");
                    DataTypeIndex = temp.IndexOf("DataType");
                    AccessIndex = temp.IndexOf("Access");
                    ValueIndex = temp.IndexOf("Value");
                    SaveableIndex = temp.IndexOf("Saveable");
                    ArrayOffsetIndex = temp.IndexOf("Offset");
                    continue;
                }

                // Class and Member are hex and Instance is decimal, matching SaveToFile: "0x01",
                // "0x09" and "1" give 1, 9 and 1.
                byte C = Convert.ToByte(words[ClassIndex], 16);
                byte M = Convert.ToByte(words[MemberIndex], 16);
                byte I = Convert.ToByte(words[InstanceIndex], 10);
                // An entry already in the list with the same class, member and instance is updated
                // in place; otherwise a new one is appended. Loading onto a template therefore
                // keeps the template's entries that the file does not mention.
                pc = FindParamViaCMI(C, M, I);

                if (pc == null)
                {
                    pc = new ParameterClass();
                    Parameters.Add(pc);
                }

                pc.Name = words[NameIndex];
                pc.Class = C;
                pc.Member = M;
                pc.Instance = I;
                // DataType is upper-cased so the switch below matches whatever letter case the
                // file uses.
                pc.DataType = words[DataTypeIndex].ToUpper();
                // CoeDistance is read as decimal here because SaveToFile writes it without hex
                // formatting, while the template loaders read it as hex. A distance of 16 is saved
                // and read back as "16" but appears as "10" in a template.
                pc.CoeDistance = Convert.ToUInt16(words[CoeIndexDistance], 10);
                pc.CoeIndex = Convert.ToUInt16(words[CoeIndexIndex], 16);
                pc.CoeSubIndex = Convert.ToByte(words[CoeSubIndex], 16);
                pc.MaxInstance = Convert.ToByte(words[MaxInstancesIndex], 10);
                pc.CoeIndex = Convert.ToUInt16(words[CoeIndexIndex], 16);
                pc.Access = words[AccessIndex];
                pc.SaveParameter = Convert.ToBoolean(words[SaveableIndex]);
                // Files written by SaveToFile have no Offset column, so for them ArrayOffset is
                // left as it was.
                if(ArrayOffsetIndex >= 0) pc.ArrayOffset = Convert.ToUInt16(words[ArrayOffsetIndex], 10);
                // Both slots get the enum names for this class and member, whichever slot the
                // value ends up in.
                pc.Value.Enums = AllEnums.GetDictionary(pc.Class, pc.Member);
                pc.ReferenceValue.Enums = AllEnums.GetDictionary(pc.Class, pc.Member);

                // An empty Value cell stores nothing, so an updated entry keeps its existing
                // value.
                if (words[ValueIndex] != "")
                {
                    switch (pc.DataType)
                    {
                        case "STRING":
                            if (ReferenceLoad)
                                pc.ReferenceValue.String = words[ValueIndex];
                            else
                                pc.Value.String = words[ValueIndex];
                            break;

                        case "REAL":
                        case "FLOAT":
                        case "EXP":
                            // Convert.ToSingle parses with the current culture, as does the
                            // formatting SaveToFile applies to REAL values.
                            if (ReferenceLoad)
                                pc.ReferenceValue.Float = Convert.ToSingle(words[ValueIndex]);
                            else
                                pc.Value.Float = Convert.ToSingle(words[ValueIndex]);
                            break;

                        case "BOOL":
                        case "BYTE":
                        case "INT":
                        case "UINT":
                        case "USINT":
                        case "WORD":
                        case "LONG":
                        case "ENUM":
                        case "ENUM8":
                            {
                                // The text is parsed as a float and truncated toward zero into the
                                // uint slot: "12.7" stores 12 and "3.0" stores 3.
                                float TempFloat;
                                if (words[ValueIndex] == "") TempFloat = 0;
                                else TempFloat = Convert.ToSingle(words[ValueIndex]);

                                if (ReferenceLoad)
                                    pc.ReferenceValue.UInt32 = (uint)TempFloat;
                                else
                                    pc.Value.UInt32 = (uint)TempFloat;
                            }
                            break;

                        case "CMI":
                            // Only the reference slot is zeroed, whether or not ReferenceLoad is
                            // set. The class|member|instance text that SaveToFile writes for CMI
                            // is not parsed back.
                            pc.ReferenceValue.UInt32 = 0;   // Because it crashes on non-defined CMI's
                            break;

                        default:
                            // Text that is not a whole number, such as "1.5", throws
                            // FormatException here, unlike the numeric types handled above.
                            if (ReferenceLoad)
                                pc.ReferenceValue.UInt32 = (uint)Convert.ToInt32(words[ValueIndex]);
                            else
                                pc.Value.UInt32 = (uint)Convert.ToInt32(words[ValueIndex]);
                            break;
                    }
                }
            }

            sr.Close();

            // After all lines are read, parameter 1/9/1 supplies the model number from its Value
            // string, overriding any #Model line. Without that entry, the #Model value stays.
            pc = FindParamViaCMI(1, 9, 1);
            
            if (pc != null) ModelNumber = pc.Value.String;
        }

        // ********************************************************************
        // This loads a parameter list based upon ProductType
        // ********************************************************************
        //
        public void LoadParameterTemplateFromFile(string Type)
        {
            // A null ModelNumber stops the load. Type itself is not checked, so a null Type throws
            // on Length.
            if (ModelNumber == null) return;
            // Codes longer than four characters are cut to their first three: "RMC-123" becomes
            // "RMC". A four-character code is kept whole, matches no case and falls to the default
            // file.
            if (Type.Length > 4) 
            {
                Type = Type.Substring(0, 3);
            }
            
            List<string> temp;
            string Line;
            List<string> words;
            FileStream fs;
            StreamReader sr;

            // Each code opens its own template in the working directory. "STP" reads
            // Parameters_STx.csv, and any code without a case, such as "PMx", reads
            // Parameters_RMC.csv while ProductType is still set to the code given. A missing file
            // throws from the FileStream constructor.
            switch (Type)
            {
                case "RMC":
                    fs = new FileStream("Parameters_RMC.csv", FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    sr = new StreamReader(fs);
                    break;
                case "RME":
                    fs = new FileStream("Parameters_RME.csv", FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    sr = new StreamReader(fs);
                    break;
                case "RMF":
                    fs = new FileStream("Parameters_RMF.csv", FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    sr = new StreamReader(fs);
                    break;
                case "RMH":
                    fs = new FileStream("Parameters_RMH.csv", FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    sr = new StreamReader(fs);
                    break;
                case "RMA":
                    fs = new FileStream("Parameters_RMA.csv", FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    sr = new StreamReader(fs);
                    break;
                case "RMU":
                    fs = new FileStream("Parameters_RMU.csv", FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    sr = new StreamReader(fs);
                    break;
                case "RMS":
                    fs = new FileStream("Parameters_RMS.csv", FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    sr = new StreamReader(fs);
                    break;
                case "RML":
                    fs = new FileStream("Parameters_RML.csv", FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    sr = new StreamReader(fs);
                    break;
                case "RMZ":
                    fs = new FileStream("Parameters_RMZ.csv", FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    sr = new StreamReader(fs);
                    break;
                case "RMG":
                    fs = new FileStream("Parameters_RMG.csv", FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    sr = new StreamReader(fs);
                    break;
                case "PED":
                    fs = new FileStream("Parameters_PED.csv", FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    sr = new StreamReader(fs);
                    break;
                case "PGL":
                    fs = new FileStream("Parameters_PGL.csv", FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    sr = new StreamReader(fs);
                    break;
                case "ATS":
                    fs = new FileStream("Parameters_ATS.csv", FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    sr = new StreamReader(fs);
                    break;
                case "AC4":
                    fs = new FileStream("Parameters_AC4.csv", FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    sr = new StreamReader(fs);
                    break;
                case "BRK":
                    fs = new FileStream("Parameters_BRK.csv", FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    sr = new StreamReader(fs);
                    break;
                case "RMT":
                    fs = new FileStream("Parameters_RMT.csv", FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    sr = new StreamReader(fs);
                    break;
                case "RMB":
                    fs = new FileStream("Parameters_RMB.csv", FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    sr = new StreamReader(fs);
                    break;
                case "STP":
                    fs = new FileStream("Parameters_STx.csv", FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    sr = new StreamReader(fs);
                    break;
                default:
                    fs = new FileStream("Parameters_RMC.csv", FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    sr = new StreamReader(fs);
                    break;                    
            }
            
            // The template header uses the names CoeDistance, MaxInstance and SaveParameter, not
            // the CoeIndexDistance, MaxInstances and Saveable of saved files, so the two formats
            // cannot be swapped. "Offset" is required here, since its index is used without a
            // check.
            Line = sr.ReadLine();
            temp = Line.Split(',').ToList();
            int NameIndex = temp.IndexOf("Name");
            int CoeIndexIndex = temp.IndexOf("CoeIndex");
            int CoeSubIndex = temp.IndexOf("CoeSubIndex");
            int CoeIndexDistance = temp.IndexOf("CoeDistance");
            int ClassIndex = temp.IndexOf("Class");
            int MemberIndex = temp.IndexOf("Member");
            int MaxInstancesIndex = temp.IndexOf("MaxInstance");
            int InstanceIndex = temp.IndexOf("Instance");
            int DataTypeIndex = temp.IndexOf("DataType");
            int AccessIndex = temp.IndexOf("Access");
            int SaveableIndex = temp.IndexOf("SaveParameter");
            int ArrayOffsetIndex = temp.IndexOf("Offset");


            // Holding the same lock as FindParamViaCMI makes lookups wait for the whole reload
            // instead of seeing a half-filled list.
            lock(Parameters)
            {
                Parameters.Clear();

                while (!sr.EndOfStream)
                {
                    Line = sr.ReadLine();
                    words = Line.Split(',').ToList();

                    // Rows with an empty or single-space Class cell are skipped.
                    if (words[ClassIndex] != "" && words[ClassIndex] != " ")
                    {
                        byte MaxInst = Convert.ToByte(words[MaxInstancesIndex], 10);
                        int i = 1;

                        // MaxInst of 0 creates no entries; 255 creates instances 1 to 255.
                        for (; i <= MaxInst; i++)
                        {
                            ParameterClass pc = new ParameterClass();
                            pc.Name = words[NameIndex];
                            pc.Class = Convert.ToByte(words[ClassIndex], 16);
                            pc.Member = Convert.ToByte(words[MemberIndex], 16);
                            pc.CoeDistance = Convert.ToUInt16(words[CoeIndexDistance], 16);
                            // Each instance gets its own CoE index, spaced by CoeDistance. For
                            // example, base 0x2000, distance 0x10 and three instances give 0x2000,
                            // 0x2010 and 0x2020.
                            pc.CoeIndex = (ushort)(Convert.ToUInt16(words[CoeIndexIndex], 16) + ((i - 1) * pc.CoeDistance));
                            pc.CoeSubIndex = Convert.ToByte(words[CoeSubIndex], 16);
                            pc.Instance = (byte)i;
                            pc.MaxInstance = MaxInst;
                            pc.Access = words[AccessIndex];
                            pc.DataType = words[DataTypeIndex];
                            pc.SaveParameter = Convert.ToBoolean(words[SaveableIndex]);
                            pc.ArrayOffset = Convert.ToUInt16(words[ArrayOffsetIndex], 10);

                            // Only ENUM, USINT and ENUM8 get enum names, compared case-sensitively
                            // since DataType is not upper-cased here. Every other type gets an
                            // empty dictionary.
                            if (pc.DataType == "ENUM" || pc.DataType == "USINT" || pc.DataType == "ENUM8")
                            {
                                pc.Value.Enums = AllEnums.GetDictionary(pc.Class, pc.Member);
                            }
                            else
                            {
                                pc.Value.Enums = new Dictionary<ushort, string>();
                            }

                            Parameters.Add(pc);
                        }
                    }
                }

                sr.Close();
                // ProductType is set only after every row has been read, so it keeps its old value
                // if a row throws, even though the list was already cleared.
                ProductType = Type;
                Parameters.Sort();
            }
        }

        // *********************************************************************
        // This saves a parameter file in the project directory structure
        // *********************************************************************
        //
        public void SaveToFile(string FileName)
        {
            string Line;
            string Data;

            StreamWriter sw;
            
            // Creating a StreamWriter from a path replaces any existing file of that name.
            sw = new StreamWriter(FileName);

            sw.WriteLine("#Format,1");
            sw.WriteLine("#Model," + ModelNumber);
            sw.WriteLine("#Template,Template.csv");

            // The Id is the low 24 bits of the current tick count, a number from 0 to 16777215.
            // Nothing checks it for uniqueness.
            long Id = DateTime.Now.Ticks & 0xFFFFFF;
            sw.WriteLine("#IdNumber," + Id.ToString());

            sw.WriteLine("#DateTime," + DateTime.Now.ToString());

            // These column names match what LoadFromFile looks up by name; there is no Offset
            // column.
            Line = "Name,CoeIndex,CoeSubIndex,Class,Member,Instance,DataType,Access,MaxInstances,CoeIndexDistance,Saveable,Value";
            sw.WriteLine(Line);

            foreach (ParameterClass pc in Parameters)
            {
                // No quoting is applied, so a comma inside a name or value becomes an extra cell
                // when LoadFromFile splits the line.
                Data = pc.Name.ToString() + ",";
                // Hex fields carry a 0x prefix, which the base-16 Convert calls in LoadFromFile
                // accept. Instance, MaxInstance and CoeDistance stay decimal.
                Data += "0x" + pc.CoeIndex.ToString("X4") + ",";
                Data += "0x" + pc.CoeSubIndex.ToString("X2") + ",";
                Data += "0x" + pc.Class.ToString("X2") + ",";
                Data += "0x" + pc.Member.ToString("X2") + ",";
                Data += pc.Instance.ToString() + ",";
                Data += pc.DataType + ",";
                Data += pc.Access + ",";
                Data += pc.MaxInstance + ",";
                Data += pc.CoeDistance + ",";
                Data += pc.SaveParameter.ToString() + ",";
                // Only "REAL" is written from Float, with four decimals (1.5 becomes "1.5000");
                // FLOAT and EXP go through Value.String. CMI values are written as
                // class|member|instance in decimal.
                if (pc.DataType == "REAL")
                    Data += pc.Value.Float.ToString("F4");
                else if (pc.DataType == "CMI")
                    Data += pc.Value.CMI.Class + "|" + pc.Value.CMI.Member + "|" + pc.Value.CMI.Instance;
                else
                    Data += pc.Value.String;

                sw.WriteLine(Data);
            }

            sw.Close();
        }

        // *********************************************************************
        // Finds a parameter in the list, based upon the Class, Member, Instance
        // *********************************************************************
        //
        public ParameterClass FindParamViaCMI(byte Class, byte Member, byte Instance)
        {
            int i;
            ParameterClass pc;

            // This is a linear search under the Parameters lock that returns the first match, or
            // null if none is found. The lock makes it wait while LoadParameterTemplateFromFile
            // rebuilds the list.
            lock (Parameters)
                for (i = 0; i < Parameters.Count; i++)
                {
                    pc = Parameters[i];
                    if (pc.Class == Class)
                        if (pc.Member == Member)
                            if (pc.Instance == Instance) return pc;

                }
            return null;
        }

        // *******************************************************************
        // Finds a parameter in the parameter list that corresponds to the
        // index and subindex
        // *******************************************************************
        //
        public ParameterClass FindParamViaCoE(ushort CoeIndex, byte SubIndex)
        {
            // Returns the first entry with this index and subindex, or null. Instances expanded
            // with a CoeDistance of 0 share one index, so only the earliest of them in the list
            // can be found this way.
            foreach (ParameterClass pc in Parameters)
            {
                if (pc.CoeIndex == CoeIndex && pc.CoeSubIndex == SubIndex)
                {
                    return pc;
                }
            }
            return null;
        }
    }
}
