/*
 * Holds connection and option settings as public fields, a flag and a string for each of serial,
 * USB and Ethernet plus file, interval and flag options, with only type defaults.
 */
using System;

namespace ModbusEditor
{
    public class PortSettingsClass
    {
        public bool UseSerial;
        public string SerialPort;
        public bool UseUSB;
        public string USBPort;
        public bool UseEthernet;
        public string EthernetPort;
        public string ConfigFiles;
        public string LogFiles;
        public UInt16 LoggingInterval;
        public bool ParameterAutosave;
        public bool UseLegacyModbusAddresses;
        public bool DontShowInterfaceConfig;

        public PortSettingsClass()
        {

        }
    }
}
