/*
 * Maps a device model number to a loop count, chosen by its first three characters. Some families
 * read the count from fixed character positions, others return a fixed count, and null, empty or
 * unknown prefixes give 0.
 */
using System;

namespace ModbusEditor
{
    public static class DeviceAnalyzer 
    {

        #region Model Number Info

        public static byte ModelNumberToLoops( String ModelNumber)
        {
            if (ModelNumber == null ) return 0;
            if (ModelNumber == "") return 0;

            // Non-empty input needs at least three characters, and the RMZ and RMF cases also read
            // index 5, so shorter strings throw instead of returning 0.
            switch (  ModelNumber.Substring(0,3) ) // first 3 characters
            {
                case "RMZ":
                    string RMZloops;
                    // Indices 5 and 6 form a two-digit count: '0' then '8' gives 8, "AA" stands
                    // for 16, and other non-digit pairs make Byte.Parse throw.
                    RMZloops = ModelNumber[5].ToString() + ModelNumber[6].ToString();
                    if (RMZloops == "AA") return 16;
                    return Byte.Parse(RMZloops);
                    
                case "RMF": //Powersine
                    string Loops;
                    Loops = ModelNumber[5].ToString();
                    // Only index 5 is read: "A" gives 0, and a digit such as '3' gives 3.
                    if (Loops == "A") return 0;
                    else return Byte.Parse(Loops);

                case "RMU":
                case "RMH":
                case "RMS":
                    string UHSloops;
                    UHSloops = ModelNumber[5].ToString();
                    return 16;

                case "RMC":
                case "RME":
                case "RMG":
                    string Eloops;
                    Eloops = ModelNumber[5].ToString();
                    return 4;
                    
                case "RMB":
                    string Bloops;
                    Bloops = ModelNumber[5].ToString();
                    return 0;
                    

                case "RMA":
                case "RMAP":
                    return 0;
                    
                    
                case "PED":
                    return 1;

                case "PGL":
                    return 2;

                case "BRK":
                case "RMT":
                    return 6;

                case "PMx":
                    return 1;

                case "STx":
                    return 1;
                default:
                    return 0;
            }


        }

        #endregion





    }
}
