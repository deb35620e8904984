/*
 * Loads Enums.csv from the working directory on construction and answers queries over its rows by
 * class and member. Lookup gives one text, GetList the matching value and text pairs, StringList
 * and AllAsString format those pairs, and GetDictionary maps value to text. Each query scans the
 * full list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace ModbusEditor
{
    public class EnumsClass
    {
        private string HeaderString;
        private List<string> HeaderList;
        public List<EnumClass> Enum;

        public EnumsClass()
        {
            Enum = new List<EnumClass>();

            LoadFromFile();

        }
        /* Enum Filter Methods
         * 
         */

        public string Lookup(byte Class, byte Member, UInt16 Value)
        {
            EnumClass Temp;
            // If rows repeat, the first match wins; "" is returned when none matches.
            Temp = Enum.Find(x => x.Class == Class && x.Member == Member && x.Value == Value);
            if (Temp == null)
                return "";
            else
                return Temp.Text;
                
        }
        public List<EnumEntry> GetList(byte Class, byte Member)
        {

            List<EnumClass> TempList;
            List<EnumEntry> RetList;
            EnumEntry Temp;
            TempList = new List<EnumClass> ();
            RetList = new List<EnumEntry>();
            // FindAll gives an empty list when nothing matches, so the result is then an empty
            // list.
            TempList = Enum.FindAll(x=>x.Class == Class && x.Member == Member);
            if (TempList == null)
                return null;
            foreach (EnumClass E in TempList)
            {
                Temp = new EnumEntry();
                Temp.Value = E.Value;
                Temp.Text = E.Text;
                RetList.Add(Temp);    
            }
            return RetList;
        }

        public List<string> StringList(byte Class, byte Member)
        {
            List<string> ListOfStrings = new List<string>();
            List<EnumEntry> ListOfValues=GetList(Class, Member);
            foreach (EnumEntry E in ListOfValues)
            {
                // Each entry is "value: text", e.g. value 3 and text "Off" give "3: Off".
                ListOfStrings.Add(E.Value.ToString() + ": " + E.Text);
            }
            return ListOfStrings;
        }
        public string AllAsString(byte Class, byte Member)
        {
            List<EnumEntry> TempList;
            string ret="";
            TempList = GetList(Class,Member);
            foreach (EnumEntry E in TempList)
            {
                // Each pair ends with CRLF, so the result has a trailing line break and is "" when
                // nothing matches.
                ret = ret + E.Value.ToString() + ": " + E.Text + "\r\n";
            }
            return ret;
        }
        public Dictionary<UInt16, string> GetDictionary(byte Class, byte Member)
        {
            List<EnumClass> TempList;
            Dictionary<UInt16, string> ReturnDictionary;

            TempList = new List<EnumClass>();
            ReturnDictionary = new Dictionary<UInt16, string>();
            TempList = Enum.FindAll(delegate(EnumClass x) { return x.Class == Class && x.Member == Member; });
            if (TempList == null)
                return null;
            foreach (EnumClass E in TempList)
            {
                // Dictionary.Add throws ArgumentException if two rows for the same class and
                // member share a Value.
                ReturnDictionary.Add(E.Value, E.Text);

            }
            return ReturnDictionary;
        }

        private void LoadFromFile()
        {
            // The file must exist in the working directory or the FileStream constructor throws;
            // FileShare.ReadWrite allows it to be open elsewhere.
            FileStream Reader = new FileStream("Enums.csv", FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            StreamReader R = new StreamReader(Reader);

            // The header fixes the column positions; each name is looked up again for every row.
            HeaderString = R.ReadLine();
            HeaderList = HeaderString.Split(',').ToList();
            string line;
            List<string> tempList;
            EnumClass tempEnum;

            try
            {
                while (!R.EndOfStream)
                {
                    line = R.ReadLine();
                    tempList = line.Split(',').ToList();
                    // Rows with an empty Class are skipped; Class, CoeIndex and Member are hex and
                    // Value is decimal.
                    if (tempList[HeaderList.IndexOf("Class")] != "")
                    {
                        tempEnum = new EnumClass();
                        tempEnum.Class = Convert.ToByte(tempList[HeaderList.IndexOf("Class")], 16);
                        tempEnum.CoeIndex = Convert.ToUInt16(tempList[HeaderList.IndexOf("CoeIndex")],16);
                        tempEnum.Member = Convert.ToByte(tempList[HeaderList.IndexOf("Member")], 16);
                        tempEnum.Value = Convert.ToUInt16(tempList[HeaderList.IndexOf("Value")], 10);
                        tempEnum.Text = tempList[HeaderList.IndexOf("EnumText")];
                        Enum.Add(tempEnum);
                    }

                }
            }
            finally
            {
                // Closing in finally releases the file even when a row fails to parse.
                R.Close();
            }

        }

    }
}
