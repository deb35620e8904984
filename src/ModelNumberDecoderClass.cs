/*
 * Derives a controller's loop count and optical-input count from its model number each time
 * ModelNumber is set. The setter resets both counts to zero, then picks a case from the first
 * three characters. Depending on the case, it either reads digits at fixed positions or uses fixed
 * values for that prefix. Any parse error is caught and ignored, so the counts keep whatever was
 * assigned before the failure.
 */
namespace ModbusEditor
{
    public class ModelNumberDecoderClass
    {
        private string _ModelNumber; 
        /// <summary>
        /// Set only by the ModelNumber setter; they stay zero until a model number is assigned.
        /// </summary>
        public int NumberOfLoops;
        public int NumberOfOpticalInputs;
        public ModelNumberDecoderClass()
        {
        }
        public  string ModelNumber 
        {
            get
            {
                return _ModelNumber;
            }
            set 
            {
                _ModelNumber = value;
                
                try
                {
                    // Both counts are reset first, so values from an earlier model number never
                    // carry over. A null string, one of nine characters or fewer, or an unknown
                    // prefix leaves both at zero.
                    NumberOfLoops = 0;
                    NumberOfOpticalInputs = 0;
                    if(_ModelNumber!=null && _ModelNumber.Length>9)
                    {
                        string ModelType = _ModelNumber.Substring(0, 3);
                    
                        // Any model number starting with ST or PM falls into one case, whatever
                        // its third character.
                        if (ModelType[0] == 'S' && ModelType[1] == 'T')
                            ModelType = "STx";
                        if (ModelType[0] == 'P' && ModelType[1] == 'M')
                            ModelType = "PMx";
                        switch (ModelType)
                        {
                            case "RMF":
                                // Index 5 is the sixth character. A non-digit there makes
                                // int.Parse throw, and the catch leaves both counts at zero.
                                NumberOfLoops = int.Parse(_ModelNumber[5].ToString());
                                NumberOfOpticalInputs = NumberOfLoops;
                                break;
                            case "RMZ":
                                // Reads two digits at indexes 5 and 6, so '1','2' gives 12 loops.
                                // If indexes 7 and 8 are '0','8', the optical count is 8, while an
                                // 'A' in either gives 0. If the loop digits parse but the optical
                                // ones do not, loops stay at 12 and optical stays at 0.
                                NumberOfLoops = int.Parse(_ModelNumber[5].ToString() + _ModelNumber[6].ToString());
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
                            // Both prefixes share this branch: one digit for loops and a fixed
                            // optical count.
                            case "RMU":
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
                                NumberOfLoops =6;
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
                            default:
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
