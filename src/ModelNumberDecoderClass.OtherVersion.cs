/*
 * Works out a loop count and an optical input count from a model number string each time
 * ModelNumber is set. The first three characters choose a family: any value starting "ST" or "PM"
 * is grouped as one family each, and the others must match a case exactly. Some families read
 * their counts as digits from fixed positions, while others use fixed numbers. Values of nine
 * characters or fewer, null values and unknown families leave both counts at zero, and a parse
 * error ends decoding without raising it.
 */
using System; using System.IO;


namespace ModbusEditor
{
    public class ModelNumberDecoderClass
    {
        private String _ModelNumber;
        public int NumberOfLoops;
        public int NumberOfOpticalInputs;

        public string ModelNumber
        {
            get { return _ModelNumber; }
            set 
            { 
                // The text is stored before decoding, so the getter returns it even when decoding
                // fails.
                _ModelNumber = value;
                try
                {
                    // Reset first, so a new value never keeps counts from the previous one.
                    NumberOfLoops = 0;
                    NumberOfOpticalInputs = 0;
                    // At least ten characters are needed, so the fixed positions read below, up to
                    // index 8, are always within range.
                    if (_ModelNumber != null && _ModelNumber.Length > 9)
                    {
                        String S = _ModelNumber.Substring(0, 3);
                        // Only the first two characters decide these groups; the third may be
                        // anything.
                        if (S[0] == 'S' && S[1] == 'T') S = "STx";
                        if (S[0] == 'P' && S[1] == 'M') S = "PMx";

                        switch (S)
                        {
                            case "RMF":
                                // The sixth character (index 5) is the count: a value starting
                                // "RMF" with '3' there gives 3 loops and 3 optical inputs.
                                NumberOfLoops = int.Parse(_ModelNumber[5].ToString());
                                NumberOfOpticalInputs = NumberOfLoops;
                                break;
                            case "RMZ":
                                // Two digits at indices 5 and 6 form the loop count, so "1" then
                                // "2" gives 12.
                                NumberOfLoops = int.Parse(_ModelNumber[5].ToString() + _ModelNumber[6].ToString());
                                // An "A" at index 7 or 8 means no optical inputs; otherwise those
                                // two digits give the count.
                                if (_ModelNumber[7].ToString() == "A" || _ModelNumber[8].ToString() == "A")
                                {
                                    NumberOfOpticalInputs = 0;
                                }
                                else
                                {
                                    NumberOfOpticalInputs = int.Parse(_ModelNumber[7].ToString() + _ModelNumber[8].ToString());
                                }
                                break;
                            case "RMC":
                                NumberOfLoops = int.Parse(_ModelNumber[5].ToString());
                                NumberOfOpticalInputs = 0;
                                break;
                            case "RMH":
                            case "RMU":
                                // A non-digit at index 5 makes int.Parse throw, and the catch
                                // leaves both counts at zero.
                                NumberOfLoops = int.Parse(_ModelNumber[5].ToString());
                                NumberOfOpticalInputs = 16;
                                break;
                            case "RMG":
                                NumberOfLoops = 4;
                                NumberOfOpticalInputs = 0;
                                break;
                            case "PED":
                                NumberOfLoops = 1;
                                NumberOfOpticalInputs = 0;
                                break;
                            case "PGL":
                                NumberOfLoops = 2;
                                NumberOfOpticalInputs = 0;
                                break;
                            case "ATS":
                                NumberOfLoops = 1;
                                NumberOfOpticalInputs = 0;
                                break;
                            case "AC4":
                                NumberOfLoops = 4;
                                NumberOfOpticalInputs = 0;
                                break;
                            case "BRK":
                            case "RMT":
                                NumberOfLoops = 6;
                                NumberOfOpticalInputs = 0;
                                break;
                            case "RME":
                                NumberOfLoops = 4;
                                NumberOfOpticalInputs = 0;
                                break;
                            case "RMB":
                                NumberOfLoops = 0;
                                NumberOfOpticalInputs = 0;
                                break;
                            case "RMA":
                            case "RMAP":
                                NumberOfLoops = 0;
                                NumberOfOpticalInputs = 0;
                                break;
                            case "STx":
                                NumberOfLoops = 1;
                                NumberOfOpticalInputs = 0;
                                break;
                            case "PMx":
                                NumberOfLoops = 1;
                                NumberOfOpticalInputs = 0;
                                break;
                        }
                    }
                }
                catch
                {
                }
            }        
        }

    }
}
