namespace ModbusEditor
{
    /// <summary>
    /// Display names for the bus's class ids and function codes. Class names never hold a ':',
    /// because the trees show a class as "Name:id" and split that text on ':'.
    /// </summary>
    public static class Protocol
    {
        public static string ClassToString(byte ClassId)
        {
            switch (ClassId)
            {
                case 1: return "Device";
                case 4: return "Analog Input";
                case 6: return "Output";
                case 7: return "Limit";
                case 8: return "Control Loop";
                case 18: return "Alarm";
                case 102: return "Drive";
                default: return "Class";
            }
        }

        /// <summary>
        /// Function codes are the message types a device lists; "ReadRandomAny" (the batched
        /// read of any class, member and instance) decides how the on-line editor reads names.
        /// </summary>
        public static string FunctionCodeAsString(int FunctionCode)
        {
            switch (FunctionCode)
            {
                case 0x0311: return "WriteRandom";
                case 0x0313: return "ReadRandomAny";
                case 0x0319: return "ReadClass";
                case 0x0325: return "WriteSingle";
                case 0x0502: return "DiscoverInstances";
                case 0x0503: return "DiscoverMembers";
                case 0x0505: return "ClassInfo";
                case 0x0506: return "FunctionInfo";
                case 0x1107: return "WriteFile";
                default: return "Unknown";
            }
        }
    }
}
