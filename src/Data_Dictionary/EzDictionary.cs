/*
 * Keeps static per-device dictionaries of classes and their members, loaded once when the type is
 * first used. For each listed device type whose Objects_ file exists in the working directory, the
 * static constructor reads the class rows and then, per class, that class's rows of its
 * Parameters_ file. Each matching row becomes an M_Class with one CmiPoint per instance and an
 * enum table read from Enums.csv. Name and enum lookups consult only the generic device chosen at
 * the end of loading. Calling Init forces this load to happen at a chosen moment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using System.Threading;

namespace ModbusEditor.Data_Dictionary
{
    /// <summary>
    /// One member of a class: id, name, one CmiPoint per instance and the enum table used for text
    /// lookups.
    /// </summary>
    public class M_Class
    {
        public byte Member;
        public string MemberName;
        public List<CmiPoint> InstanceValues;
        public EnumsClass Enums;

        public M_Class()
        {
            InstanceValues = new List<CmiPoint>();
        }
    }
    /// <summary>
    /// ClassNr and MaxInstances come from the object file; M_List is cleared and refilled under a
    /// lock by LoadParameterTemplateFromFile.
    /// </summary>
    public class C_Class
    {
        public byte ClassNr;
        public string ClassName;
        public byte MaxInstances;
        public List<M_Class> M_List;

        public C_Class()
        {
            M_List = new List<M_Class>();
        }
    }
    /// <summary>
    /// File names are relative to the working directory.
    /// </summary>
    public class Dev_Class
    {
        public string DevType;
        public string ClassFile;
        public string ParameterFile;
        public List<C_Class> C_List;

        public Dev_Class()
        {
            C_List = new List<C_Class>();
        }


    }

    public static class EzDictionary
    {
        static Dev_Class GenericDevice;
        static List<Dev_Class> DeviceDictionaries;

        /// <summary>
        /// Runs once, before the first use of any EzDictionary member; if it throws, later uses of
        /// the type fail with TypeInitializationException.
        /// </summary>
        static EzDictionary()
        {
            DeviceDictionaries = new List<Dev_Class>();
            LoadAll();

        }
        /// <summary>
        /// The body is empty: calling it only triggers the static constructor.
        /// </summary>
        public static void Init()
        {
        }

        private static void LoadAll()
        {
            // The call order only sets the order of DeviceDictionaries; a type whose object file
            // is absent is skipped.
            LoadDeviceClasses("RMZ", "Objects_RMZ.csv", "Parameters_RMZ.csv");
            LoadDeviceClasses("RMC", "Objects_RMC.csv", "Parameters_RMC.csv");
            LoadDeviceClasses("RME", "Objects_RME.csv", "Parameters_RME.csv");
            LoadDeviceClasses("RMH", "Objects_RMH.csv", "Parameters_RMH.csv");
            LoadDeviceClasses("RMS", "Objects_RMS.csv", "Parameters_RMS.csv");
            LoadDeviceClasses("RMF", "Objects_RMF.csv", "Parameters_RMF.csv");
            LoadDeviceClasses("RML", "Objects_RML.csv", "Parameters_RML.csv");
            LoadDeviceClasses("STx", "Objects_STx.csv", "Parameters_STx.csv");
            LoadDeviceClasses("PMx", "Objects_PMx.csv", "Parameters_PMx.csv");
            LoadDeviceClasses("BRK", "Objects_BRK.csv", "Parameters_BRK.csv");
            LoadDeviceClasses("RMT", "Objects_RMT.csv", "Parameters_RMT.csv");
            LoadDeviceClasses("RMG", "Objects_RMG.csv", "Parameters_RMG.csv");
            LoadDeviceClasses("RMU", "Objects_RMU.csv", "Parameters_RMU.csv");
            LoadDeviceClasses("EZZ", "Objects_EZZ.csv", "Parameters_EZZ.csv");
            LoadDeviceClasses("PGL", "Objects_PGL.csv", "Parameters_PGL.csv");
            LoadDeviceClasses("ATS", "Objects_ATS.csv", "Parameters_ATS.csv");
            LoadDeviceClasses("RMA", "Objects_RMA.csv", "Parameters_RMA.csv");

            // Lookups use only the "EZZ" device; if its object file is absent GenericDevice is
            // an empty device and the lookups give their "not found" results.
            GenericDevice = DeviceDictionaries.Find(d => d.DevType == "EZZ") ?? new Dev_Class();
        }
        private static void LoadDeviceClasses(string DevType, string DevFileName, string ParameterFile)
        {
            // Only the object file's existence is checked; the parameter file is opened without a
            // check, and the FileStream constructor throws if it is absent.
            if (File.Exists(DevFileName))
            {
                Dev_Class NewDev = new Dev_Class();
                DeviceDictionaries.Add(NewDev);
                NewDev.DevType = DevType;
                NewDev.ClassFile = DevFileName;
                NewDev.ParameterFile = ParameterFile;

                LoadClassesFromFile(DevFileName, NewDev.C_List);
                foreach (C_Class C in NewDev.C_List)
                {
                    // The parameter file is read once per class, each pass keeping only that
                    // class's rows.
                    LoadParameterTemplateFromFile(DevType, ParameterFile, C);
                }
            }
        }
        private static void LoadClassesFromFile(string FileName, List<C_Class> Class_List)
        {
            // FileShare.ReadWrite lets the file be read while another program has it open for
            // writing.
            FileStream fs = new FileStream(FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            StreamReader sr = new StreamReader(fs);
            string line, PlaceHolder;
            List<string> tempList = new List<string>();
            List<string> HeaderList = new List<string>();
            PlaceHolder = sr.ReadLine();
            HeaderList = PlaceHolder.Split(',').ToList();
            int ObjectIndex = HeaderList.IndexOf("Object");
            int CoeIndex = HeaderList.IndexOf("CoeIndex");
            int CoeDistanceIndex = HeaderList.IndexOf("CoeDistance");
            int ClassIndex = HeaderList.IndexOf("Class");
            int F_InstanceIndex = HeaderList.IndexOf("First_Instance");
            int L_InstanceIndex = HeaderList.IndexOf("Last_Instance");
            int TypeIndex = HeaderList.IndexOf("Type");
            int AccessIndex = HeaderList.IndexOf("Access");
            try
            {
                while (!sr.EndOfStream)
                {
                    line = sr.ReadLine();
                    tempList = line.Split(',').ToList();
                    // Rows with an empty Class are skipped; ClassNr is hex and MaxInstances comes
                    // from Last_Instance as decimal, e.g. Class "2" and Last_Instance "4" give
                    // class 2 with 4 instances.
                    if (tempList[ClassIndex] != "")
                    {
                        C_Class NewClass = new C_Class();
                        NewClass.ClassName = tempList[ObjectIndex];
                        NewClass.ClassNr = Convert.ToByte(tempList[ClassIndex], 16);
                        NewClass.MaxInstances = Convert.ToByte(tempList[L_InstanceIndex], 10);
                        Class_List.Add(NewClass);
                    }
                }
            }
            finally
            {
                sr.Close();
            }
        }
        public static void LoadParameterTemplateFromFile(string Type, string ParamFile, C_Class WatbusClass)
        {

            // A Type longer than four characters is cut to its first three.
            if (Type.Length > 4)
            {
                Type = Type.Substring(0, 3);
            }
            string line, PlaceHolder;
            List<string> tempList = new List<string>();
            List<string> HeaderList = new List<string>();
            byte Nr, MaxInstance;
            string MemberName;
            List<string> tempParamList;
            ParameterClass TempParam;
            StreamReader sr;
            FileStream fs;
            // Each call builds a new EnumsClass that reads Enums.csv again; all members built in
            // this call share it.
            EnumsClass TempEnums = new EnumsClass();
            fs = new FileStream(ParamFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            sr = new StreamReader(fs);
            PlaceHolder = sr.ReadLine();
            HeaderList = PlaceHolder.Split(',').ToList();
            int NameIndex = HeaderList.IndexOf("Name");
            int CoeIndex = HeaderList.IndexOf("CoeIndex");
            int CoeSubIndex = HeaderList.IndexOf("CoeSubIndex");
            int CoeDistanceIndex = HeaderList.IndexOf("CoeDistance");
            int ClassIndex = HeaderList.IndexOf("Class");
            int MemberIndex = HeaderList.IndexOf("Member");
            int MaxInstanceIndex = HeaderList.IndexOf("MaxInstance");
            int InstanceIndex = HeaderList.IndexOf("Instance");
            int DataTypeIndex = HeaderList.IndexOf("DataType");
            int AccessIndex = HeaderList.IndexOf("Access");
            int SaveParameterIndex = HeaderList.IndexOf("SaveParameter");
            int OffsetIndex = HeaderList.IndexOf("Offset");
            bool lockTaken=false;
            try
            {
                // The lock on M_List is held while it is cleared and refilled; lockTaken makes
                // sure Exit runs only if Enter succeeded.
                Monitor.Enter(WatbusClass.M_List, ref lockTaken);
                WatbusClass.M_List.Clear();

                while (!sr.EndOfStream)
                {
                    line = sr.ReadLine();
                    tempList = line.Split(',').ToList();
                    // Rows whose Class is empty or a single space are skipped; the others must
                    // parse as hex.
                    if (tempList[ClassIndex] != "" && tempList[ClassIndex] != " ")
                    {
                        Nr = Convert.ToByte(tempList[ClassIndex], 16);
                        if (Nr == WatbusClass.ClassNr)
                        {
                            MaxInstance = Convert.ToByte(tempList[MaxInstanceIndex], 10);
                            MemberName = tempList[NameIndex];
                            byte thisMember = Convert.ToByte(tempList[MemberIndex], 16);

                            // Builds one parameter per instance, numbered 1 to MaxInstance, with
                            // CoE index equal to the base plus (instance - 1) times CoeDistance,
                            // both hex; e.g. base 2000 and distance 10 give 0x2020 for instance 3.
                            for (int i = 1; i <= MaxInstance; i++)
                            {
                                TempParam = new ParameterClass();
                                TempParam.Name = tempList[NameIndex];
                                TempParam.Class = Convert.ToByte(tempList[ClassIndex], 16);
                                TempParam.Member = thisMember;
                                TempParam.CoeDistance = Convert.ToUInt16(tempList[CoeDistanceIndex], 16);
                                TempParam.CoeIndex = (UInt16)(Convert.ToUInt16(tempList[CoeIndex], 16) + (i - 1) * TempParam.CoeDistance);
                                TempParam.CoeSubIndex = Convert.ToByte(tempList[CoeSubIndex],16);
                                TempParam.Instance = (byte)i;
                                TempParam.MaxInstance = MaxInstance;
                                TempParam.Access = tempList[AccessIndex];
                                TempParam.DataType = tempList[DataTypeIndex];
                                // Convert.ToBoolean accepts only "True" or "False" in any letter
                                // case and throws on other text.
                                TempParam.SaveParameter = Convert.ToBoolean(tempList[SaveParameterIndex]);
                                TempParam.ArrayOffset = Convert.ToUInt16(tempList[OffsetIndex], 10);
                                try
                                {
                                    // Only ENUM, USINT and ENUM8 parameters get the class and
                                    // member enum table, and others get an empty one; any
                                    // exception in this block, such as GetDictionary throwing on a
                                    // repeated Value, is ignored.
                                    if (TempParam.DataType == "ENUM" || TempParam.DataType == "USINT" || TempParam.DataType == "ENUM8")
                                    {
                                        TempParam.Value.Enums = TempEnums.GetDictionary(TempParam.Class, TempParam.Member);
                                    }
                                    else
                                    {
                                        TempParam.Value.Enums = new Dictionary<UInt16, string>();
                                    }
                                }
                                catch
                                {

                                }
                            }
                            // One M_Class per matching row, holding MaxInstances CmiPoints taken
                            // from the object file and numbered from 0, whereas the parameters
                            // above are numbered from 1.
                            M_Class M = new M_Class();
                            M.MemberName = MemberName;
                            M.Member = thisMember;
                            M.Enums = TempEnums;
                            for (byte i = 0; i < WatbusClass.MaxInstances; i++)
                            {
                                CmiPoint MyCmi = new CmiPoint();
                                MyCmi.Class = WatbusClass.ClassNr;
                                MyCmi.Member = thisMember;
                                MyCmi.Instance = i;
                                M.InstanceValues.Add(MyCmi);
                            }
                            WatbusClass.M_List.Add(M);

                        }
                    }
                }
            }
            finally
            {
                sr.Close();
                // The lock is released even when a row fails to parse, and M_List then holds only
                // the members added so far.
                if (lockTaken) Monitor.Exit(WatbusClass.M_List);
            }
        }

        public static string GetClassName(Byte ClassNr)
        {
            C_Class Temp;
            Temp = GenericDevice.C_List.Find(x => x.ClassNr == ClassNr);
            // Returns "Class??" when the generic device has no such class.
            if (Temp == null)
                return "Class??";
            return Temp.ClassName;

        }
        public static string GetMemberName(Byte ClassNr, Byte MemberNr)
        {
            C_Class Temp;
            M_Class M ;
            Temp = GenericDevice.C_List.Find(x=>x.ClassNr==ClassNr);
            // Separate placeholders tell a missing class apart from a missing member.
            if (Temp == null)
                return "Class??Member";
            M = Temp.M_List.Find(x=>x.Member == MemberNr);
            if (M == null)
                return "Member??";
            return M.MemberName;
        }
        public static List<string> GetMemberEnumStringList(byte ClassNr, byte MemberNr)
        {
            C_Class Temp;
            M_Class M;
            Temp = GenericDevice.C_List.Find(x => x.ClassNr == ClassNr);
            // Null means the class or member is unknown; otherwise each entry reads "value: text".
            if (Temp == null)
                return null;
            M = Temp.M_List.Find(x => x.Member == MemberNr);
            if (M == null)
                return null;
            // Enums is the table the member was loaded with.
            return M.Enums.StringList(ClassNr, MemberNr);
        }

    }
}
