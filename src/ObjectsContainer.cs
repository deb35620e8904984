/*
 * Loads per-device object tables from CSV files in the working directory and answers lookups
 * against them. ObjectSet builds one ObjectsContainer per file it finds. Each container's
 * LoadFromFile locates columns by header name and turns every row with a non-empty Class cell into
 * an ObjectClass. Lookups go from a model number to a container by its first three characters, or
 * from a class number to a name by scanning containers in load order. CmiPoint and SimpleCmiPoint
 * hold a class, member and instance address, and CmiPoint also carries typed value fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Forms;

namespace ModbusEditor
{
    public class ObjectSet
    {
        /// <summary>
        /// Dev is only a scratch reference reused for each container while the constructor runs;
        /// afterwards it points at the last container loaded.
        /// </summary>
        ObjectsContainer Dev;
        public List<ObjectsContainer> Objects;

        public ObjectSet()
        {
            Objects = new List<ObjectsContainer>();
            // Each file is looked up relative to the current working directory, and a missing file
            // just skips that device type. The order of these checks fixes the order of Objects,
            // which decides which container answers first in FindClassNameByNumber.
            if (File.Exists("Objects_RMZ.csv")) { Dev = new ObjectsContainer(); Dev.DeviceType = "RMZ"; Dev.LoadFromFile("Objects_RMZ.csv"); Objects.Add(Dev); }
            if (File.Exists("Objects_RMC.csv")) { Dev = new ObjectsContainer(); Dev.DeviceType = "RMC"; Dev.LoadFromFile("Objects_RMC.csv"); Objects.Add(Dev); }
            if (File.Exists("Objects_RME.csv")) { Dev = new ObjectsContainer(); Dev.DeviceType = "RME"; Dev.LoadFromFile("Objects_RME.csv"); Objects.Add(Dev); }
            if (File.Exists("Objects_RMF.csv")) { Dev = new ObjectsContainer(); Dev.DeviceType = "RMF"; Dev.LoadFromFile("Objects_RMF.csv"); Objects.Add(Dev); }
            if (File.Exists("Objects_RMG.csv")) { Dev = new ObjectsContainer(); Dev.DeviceType = "RMG"; Dev.LoadFromFile("Objects_RMG.csv"); Objects.Add(Dev); }
            if (File.Exists("Objects_PED.csv")) { Dev = new ObjectsContainer(); Dev.DeviceType = "PED"; Dev.LoadFromFile("Objects_PED.csv"); Objects.Add(Dev); }
            if (File.Exists("Objects_PGL.csv")) { Dev = new ObjectsContainer(); Dev.DeviceType = "PGL"; Dev.LoadFromFile("Objects_PGL.csv"); Objects.Add(Dev); }
            if (File.Exists("Objects_ATS.csv")) { Dev = new ObjectsContainer(); Dev.DeviceType = "ATS"; Dev.LoadFromFile("Objects_ATS.csv"); Objects.Add(Dev); }
            if (File.Exists("Objects_AC4.csv")) { Dev = new ObjectsContainer(); Dev.DeviceType = "AC4"; Dev.LoadFromFile("Objects_AC4.csv"); Objects.Add(Dev); }
            if (File.Exists("Objects_BRK.csv")) { Dev = new ObjectsContainer(); Dev.DeviceType = "BRK"; Dev.LoadFromFile("Objects_BRK.csv"); Objects.Add(Dev); }
            if (File.Exists("Objects_RMT.csv")) { Dev = new ObjectsContainer(); Dev.DeviceType = "RMT"; Dev.LoadFromFile("Objects_RMT.csv"); Objects.Add(Dev); }
            if (File.Exists("Objects_RMH.csv")) { Dev = new ObjectsContainer(); Dev.DeviceType = "RMH"; Dev.LoadFromFile("Objects_RMH.csv"); Objects.Add(Dev); }
            if (File.Exists("Objects_RMA.csv")) { Dev = new ObjectsContainer(); Dev.DeviceType = "RMA"; Dev.LoadFromFile("Objects_RMA.csv"); Objects.Add(Dev); }
            if (File.Exists("Objects_STx.csv")) { Dev = new ObjectsContainer(); Dev.DeviceType = "STx"; Dev.LoadFromFile("Objects_STx.csv"); Objects.Add(Dev); }
            if (File.Exists("Objects_PMx.csv")) { Dev = new ObjectsContainer(); Dev.DeviceType = "PMx"; Dev.LoadFromFile("Objects_PMx.csv"); Objects.Add(Dev); }
            if (File.Exists("Objects_RMU.csv")) { Dev = new ObjectsContainer(); Dev.DeviceType = "RMU"; Dev.LoadFromFile("Objects_RMU.csv"); Objects.Add(Dev); }
            if (File.Exists("Objects_RMS.csv")) { Dev = new ObjectsContainer(); Dev.DeviceType = "RMS"; Dev.LoadFromFile("Objects_RMS.csv"); Objects.Add(Dev); }
            if (File.Exists("Objects_RML.csv")) { Dev = new ObjectsContainer(); Dev.DeviceType = "RML"; Dev.LoadFromFile("Objects_RML.csv"); Objects.Add(Dev); }
            if (File.Exists("Objects_RMB.csv")) { Dev = new ObjectsContainer(); Dev.DeviceType = "RMB"; Dev.LoadFromFile("Objects_RMB.csv"); Objects.Add(Dev); }
        }

        public ObjectsContainer FindByName(string ModelNumber)
        {
            for (int f = 0; f < Objects.Count; f++)
            {
                // Substring(0, 3) throws if ModelNumber is shorter than three characters. For
                // example, "RMC1234" compares "RMC" against each DeviceType, and the first match
                // is returned.
                if (Objects[f].DeviceType == ModelNumber.Substring(0, 3)) return Objects[f];
            }
            return null;
        }


        public string FindClassNameByNumber(byte Number)
        {
            for (int f = 0; f < Objects.Count; f++)
            {
                // Containers are searched in Objects order, and the first one that knows the class
                // number supplies the name; on a hit the lookup runs twice. If no container knows
                // it, null is returned rather than the "???" marker the container uses.
                if (Objects[f].FindClassNameByClassNumber(Number) != "???") return Objects[f].FindClassNameByClassNumber(Number);
            }
            return null;
        }
    }

    public class ObjectsContainer 
    {
        public string DeviceType;
        string HeaderString;
        List<string> HeaderList;
        public List<ObjectClass> Items;

        public ObjectsContainer()
        {
            Items = new List<ObjectClass>();
        }

        public void LoadFromFile(string FileName)
        {
			System.IO.StreamReader Sr;
			string Line;
            List<string> StrList;
            ObjectClass ClassItem;


			// FileShare.ReadWrite lets the file be read while another process still has it open
			// for writing.
			FileStream fileStream = new FileStream(FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
			Sr = new StreamReader(fileStream);
            HeaderString = Sr.ReadLine();
            HeaderList = HeaderString.Split(',').ToList();
            // Columns are found by header name, so their order in the file may vary. A missing
            // header gives -1, and indexing with it throws once a data row is parsed.
            int iObject = HeaderList.IndexOf("Object");
            int iCoeIndex = HeaderList.IndexOf("CoeIndex");
            int iCoeDistance = HeaderList.IndexOf("CoeDistance");
            int iClass = HeaderList.IndexOf("Class");
            int iFirstInstance=HeaderList.IndexOf("First_Instance");
            int iLastInstance=HeaderList.IndexOf("Last_Instance");
            int iType = HeaderList.IndexOf("Type");
            int iAccess = HeaderList.IndexOf("Access");
            try
            {
                while (Sr.EndOfStream == false)
                {
                    Line = Sr.ReadLine();
                    StrList = Line.Split(',').ToList();
                    // Rows with an empty Class cell are skipped. A row with too few cells for the
                    // highest column index throws and stops the load, leaving the rows read so far
                    // in Items.
                    if (StrList[iClass] != "")
                    {
                        ClassItem = new ObjectClass();
                        ClassItem.Name = StrList[iObject];
                        // Class, CoeIndex and CoeDistance are parsed as hexadecimal, so "1A"
                        // becomes 26. The instance bounds are decimal and must fit in a byte.
                        ClassItem.Class = Convert.ToByte(StrList[iClass], 16);
                        ClassItem.CoeIndex = Convert.ToUInt16(StrList[iCoeIndex], 16);
                        ClassItem.CoeDistance = Convert.ToUInt16(StrList[iCoeDistance], 16);
                        ClassItem.FirstInstance = Convert.ToByte(StrList[iFirstInstance],10);
                        ClassItem.LastInstance = Convert.ToByte(StrList[iLastInstance], 10);
                        ClassItem.Access = StrList[iAccess];
                        Items.Add(ClassItem);
                    }
                }
            }
            finally
            {
                // Closing the reader here runs even when a parse error escapes the loop.
                Sr.Close();
            }
        }

        /// <summary>
        /// Returns the name of the first item with this class number, or "???" when none matches;
        /// ObjectSet relies on that exact string to move on to the next container.
        /// </summary>
        public string FindClassNameByClassNumber(byte ClassNumber)
        {
            for (int f = 0; f < Items.Count; f++)
            {
                if (Items[f].Class == ClassNumber)
                    return Items[f].Name;
            }

            return "???";
        }
    }

    /// <summary>
    /// Holds only a class, member and instance address, with no value.
    /// </summary>
    public class SimpleCmiPoint
    {
        public byte Class;
        public byte Member;
        public byte Instance;
    }


    /// <summary>
    /// Pairs an address with a data type byte and one field per value type; the constructors set
    /// only the address and FloatValue, and every other field keeps its default.
    /// </summary>
    public class CmiPoint
    {
        public byte Class;
        public byte Member;
        public byte Instance;
        public byte DataType;

        public float FloatValue;
        public byte ByteValue;
        public int IntValue;

        public UInt16 UInt16Value;
        public Int16 Int16Value;
        public UInt32 UInt32Value;
        public Int32 Int32Value;

        public string StringValue;
        public Watlow.EZZone.Watbus.Cmi CmiValue;

        public string Access;
        public int NameID;
        public string NameString;


        public CmiPoint() { }

        public CmiPoint(byte c, byte m, byte i)
        {
            Class = c;
            Member = m;
            Instance = i;
        }

        /// <summary>
        /// Sets the address and FloatValue; DataType stays 0.
        /// </summary>
        public CmiPoint(byte c, byte m, byte i, float v)
        {
            Class = c;
            Member = m;
            Instance = i;
            FloatValue = v;
        }
    }
}
