/*
 * Builds an in-memory model of a device's classes, instances and members from CSV files under
 * DeviceData. The constructor first reads Objects.csv into the master class list, then builds the
 * "RMH" template. DevicesFiles.csv gives that type's device file, each row of which names a class
 * and its instance count, and every instance gets members read from the member file found through
 * the master list. The master list must be loaded first because class lookups search it. Missing
 * Objects, device-list or device files are reported in a message box; a missing member file just
 * leaves instances without members.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.IO;

namespace ModbusEditor
{
    //Instance Variables
    public class MembersClass
    {
        public byte MemberId;
        public string Name;
        public string Access;
        public string DataType;
        /// <summary>
        /// Read from the member file's Level column as a decimal byte, so 0 to 255.
        /// </summary>
        public int DisplayLevel;
        /// <summary>
        /// Each member gets its own ComplexValue, starting at zero.
        /// </summary>
        public ComplexValue Value;

        public MembersClass()
        {
        }
    }
    public class InstanceClass
    {
        public byte InstanceId;
        public List<MembersClass> Members;
        public InstanceClass()
        {
            Members = new List<MembersClass>();
        }
    }
    public class WatbusClassesClass
    {
        public byte ClassId;
        public string ClassName;
        public string MemberFileName;
        /// <summary>
        /// Decimal count from the device file; instances are created with ids 1 up to this count.
        /// </summary>
        public byte NumberOfInstance;
        public List<InstanceClass> Instances;
        public WatbusClassesClass()
        {
            Instances = new List<InstanceClass>();
        }
    }
    public class IdClass
    {
        public byte ClassId;
        public string Name;
        /// <summary>
        /// Read as decimal and left 0 when the column does not parse.
        /// </summary>
        public UInt16 CoeIndex;
        /// <summary>
        /// Member CSV name under DeviceData, copied into each class built from the device file.
        /// </summary>
        public string MemberFileName;
        public IdClass()
        {
        }

    }

    /// <summary>
    /// Class that is responsible for collecting device data and pulling device data.
    /// </summary>
    public class DataClass
    {
        //Our Class Object
        private DeviceClass Parent;
        public List<byte> Functions;
        //Our Instances
        public List<WatbusClassesClass> Classes;

        //Private Variables 
        string DeviceFile;

        /// <summary>
        /// Master class list from Objects.csv, searched by FindMasterClassById.
        /// </summary>
        List<IdClass> ClassIds;

        //Constructor
        public DataClass(DeviceClass MyParent)
        {
            Parent = MyParent;
            Classes = new List<WatbusClassesClass>();
            Functions = new List<byte>();
            ClassIds = new List<IdClass>();
            // Must run before the template is built so class ids can be resolved; the template
            // type is fixed to "RMH".
            LoadMasterClassInfoFromFile();
            ConstructFromTemplate("RMH");
        }
        
        //Method loads device parameters from the device itself.
        public void ConstructFromDevice()
        {
        }
        public void ConstructFromTemplate(string DeviceType)
        {
            DeviceFile = GetDeviceFile(DeviceType);

        // Empty means the type was not listed or the list file was missing.
        if (DeviceFile == "")
                return;
            //Get constructed Objects from the device file type
            GetDeviceObjectsFromFile(DeviceFile);
        }
        /// <summary>
        /// Gets the device file name from the device type string
        /// </summary>
        /// <param name="DeviceType">Type of device being accessed (RMC, RMx, ect.)</param>
        /// <returns>string object with file name</returns>
        private string GetDeviceFile(string DeviceType)
        {
            string path = "DeviceData/DevicesFiles.csv";
            if (File.Exists(path))
            {
                StreamReader sr = new StreamReader(path);
                string line, PlaceHolder;
                string[] fileArray;
                while (!sr.EndOfStream)
                {
                    line = sr.ReadLine();
                    fileArray = line.Split(',');
                    // Takes the second column of the first line whose first column equals
                    // DeviceType; the header line is compared like any other, and a matching line
                    // needs a second column.
                    if (fileArray[0] == DeviceType)
                   {
                        sr.Close();
                        return fileArray[1];
                    }
                }
                sr.Close();
                // No line matched.
                return ""; 
            }
            else
            {
                MessageBox.Show("Couldn't find file: " + path);
                return "";
                }
        }
        /// <summary>
        /// Gets the objects associated with the device from thel device csv file
        /// </summary>
        /// <param name="DeviceFile">device file name</param>
        private void GetDeviceObjectsFromFile(string DeviceFile)
        {
            string path = "DeviceData/" + DeviceFile;
            string line, PlaceHolder;
            List<string> tempList = new List<string>();
            List<string> HeadersList = new List<string>();
            if (!File.Exists(path))
            {
                MessageBox.Show("There is an issue find file " + path);
            }
            else
            {
                StreamReader sr = new StreamReader(path);
                // The header row names the columns, so their order may vary, but Class, Object and
                // Instances must be present; a missing one gives index -1 and indexing with it
                // throws.
                PlaceHolder = sr.ReadLine();
                HeadersList = PlaceHolder.Split(',').ToList();
                int ClassIndex = HeadersList.IndexOf("Class");
                int ObjectIndex = HeadersList.IndexOf("Object");
                int InstanceIndex = HeadersList.IndexOf("Instances");
                #region Read Data from file
                while (!sr.EndOfStream)
                {
                    line = sr.ReadLine();
                    tempList = line.Split(',').ToList();
                    WatbusClassesClass temp = new WatbusClassesClass();
                    // Class ids are hex, e.g. "1A" is 26.
                    temp.ClassId = Convert.ToByte(tempList[ClassIndex], 16);
                    temp.ClassName = tempList[ObjectIndex];
                    IdClass MasterClassById=FindMasterClassById(temp.ClassId);
                    if (MasterClassById != null)
                    {
                        temp.MemberFileName = MasterClassById.MemberFileName;
                    }
                    else
                    {
                        // The class is still added; with no member file name its instances end up
                        // with no members.
                        MessageBox.Show("No members defined for class " + temp.ClassName);
                    }
                    if (MasterClassById != null && temp.ClassName != MasterClassById.Name)
                    {
                        // The master list's name replaces the device file's Object text.
                        temp.ClassName = MasterClassById.Name;
                    }
                    temp.NumberOfInstance = Convert.ToByte(tempList[InstanceIndex],10);
                    for (int i = 0; i < temp.NumberOfInstance; i++)
                    {
                        
                        InstanceClass tempInstance = new InstanceClass();
                        tempInstance.InstanceId =(byte) (i+1);
                        // The member file is read again for each instance, so every instance owns
                        // separate member objects and values.
                        AddMembersToInstance(temp.MemberFileName, tempInstance);
                        temp.Instances.Add(tempInstance);
                    }
                    Classes.Add(temp);
                }

                #endregion 
                sr.Close();
            }
        }

        /// <summary>
        /// Method fills out the class members.
        /// </summary>
        /// <param name="MemberFileName"></param>
        /// <param name="NewInstance"></param>
        private void AddMembersToInstance(string MemberFileName, InstanceClass NewInstance)
        {
            string path = "DeviceData/" + MemberFileName;
            string line, PlaceHolder;
            List<string> tempList = new List<string>();
            List<string> HeadersList = new List<string>();
            if (!File.Exists(path))
            {
                // A missing member file leaves the instance with no members and shows no message.
                return;
            }
            else
            {
                StreamReader sr = new StreamReader(path);
                // An empty file has no header to read.
                if (sr.EndOfStream)
                {
                    sr.Close();
                    return;
                }
                PlaceHolder = sr.ReadLine();
                HeadersList = PlaceHolder.Split(',').ToList();
                int NameIndex = HeadersList.IndexOf("Name");
                int MemberIndex = HeadersList.IndexOf("Member");
                int DataTypeIndex = HeadersList.IndexOf("DataType");
                int AccessIndex = HeadersList.IndexOf("Access");
                int LevelIndex = HeadersList.IndexOf("Level");
                while (!sr.EndOfStream)
                {
                    line = sr.ReadLine();
                    // Lines starting with '/' are comments; a blank line splits into one empty
                    // field and is skipped by the checks below.
                    if (line.Length > 0 && line[0] == '/')
                        continue;
                    tempList = line.Split(',').ToList();
                    if (tempList.Count == 0)
                        continue;
                    if (tempList[0] == "")
                        continue;
                    MembersClass temp = new MembersClass();
                    // Member ids are hex and levels decimal bytes; the header must contain Name,
                    // Member, DataType, Access and Level.
                    temp.MemberId = Convert.ToByte(tempList[MemberIndex],16);
                    temp.Name = tempList[NameIndex];
                    temp.Access = tempList[AccessIndex];
                    temp.DataType = tempList[DataTypeIndex];
                    temp.Value = new ComplexValue();
                    temp.DisplayLevel = Convert.ToByte(tempList[LevelIndex],10);
                    NewInstance.Members.Add(temp);
                }
  
                sr.Close();
            }
        }

        public void LoadValuesFromDevice()
        {

        }

        /// <summary>
        /// Method Loads a Master Class file for all of the possible objects in
        /// Watbus.
        /// </summary>
        public void LoadMasterClassInfoFromFile()
        {

            string path = "DeviceData/Objects.csv";
            if (!File.Exists(path))
            {
                MessageBox.Show("There is an issue find file " + path);
                return;
            }
            else
            {
                StreamReader sr = new StreamReader(path);
                string line, PlaceHolder;
                List<string> tempList = new List<string>();
                List<string> HeaderList = new List<string>();
                PlaceHolder = sr.ReadLine();
                HeaderList = PlaceHolder.Split(',').ToList();
                int ClassIdIndex = HeaderList.IndexOf("ClassId");
                int NameIndex = HeaderList.IndexOf("Name");
                int CoeIndex = HeaderList.IndexOf("CoeIndex");
                int FileIndex = HeaderList.IndexOf("MemberFile");
                while (!sr.EndOfStream)
                {
                    line = sr.ReadLine();
                    tempList = line.Split(',').ToList();
                    IdClass tempIdClass = new IdClass();
                    // ClassId is hex. Rows are appended, so a second call adds duplicates that
                    // FindMasterClassById never returns, since it takes the first match.
                    tempIdClass.ClassId = Convert.ToByte(tempList[ClassIdIndex], 16);
                    tempIdClass.Name = tempList[NameIndex];
                    tempIdClass.MemberFileName = tempList[FileIndex];
                    UInt16.TryParse(tempList[CoeIndex], out tempIdClass.CoeIndex);
                    ClassIds.Add(tempIdClass);
                }

                sr.Close();
     
            }
        }
        public IdClass FindMasterClassById(byte IdNumber)
        {
            // Returns the first entry with that id, or null.
            return ClassIds.Find(delegate(IdClass C) { return C.ClassId == IdNumber; });
        }


    }
}
