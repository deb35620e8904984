/*
 * Queues a fixed set of one-byte parameter writes to a device, with the set chosen by the device's
 * Type string. RemoveConnection picks a Clear method for the type, and each Clear method loops
 * over instances and calls Write for each class/member/value triple. Write builds a
 * ParameterClass, and WriteParam turns it into a "WriteSingle" Transaction. That transaction is
 * queued on TransManagerRef with a callback that does nothing with the reply. Nothing is sent here
 * directly, so TransManagerRef must be assigned before any Clear method that writes.
 */
using System;
using Watlow.EZZone.Watbus.Connection;
using System.Windows.Forms;

namespace ModbusEditor.Services
{
    class DisconnectServiceClass
    {
        /// <summary>
        /// Must be set by the owner before use; WriteParam queues every request through it.
        /// </summary>
        public TransactionManagerClass TransManagerRef;
        public void RemoveConnection(DeviceClass Device, bool RMZToo)
        {
            // A device with no model number gets no writes at all.
            if (Device.DeviceInfo.ModelNumber == null)
                return;
            // Types not listed here, such as BRK and RMT, fall through without queuing anything.
            switch (Device.Type)
            {
                case "RMZ":
                    {
                        // RMZ devices are cleared only when the caller passes RMZToo as true.
                        if(RMZToo)
                            ClearRMZ(Device);
                        break;
                    }
                case "RME":
                    {
                        ClearRME(Device);
                        break;
                    }
                case "RMG":
                    {
                        ClearRMG(Device);
                        break;
                    }
                case "RMU":
                    {
                        ClearRMUH(Device);
                        break;
                    }
                case "RMC":
                    {
                        ClearRMC(Device);
                        break;
                    }
                case "RMS":
                    {
                        ClearRMS(Device);
                        break;
                    }
                case "RMH":
                    {
                        ClearRMH(Device);
                        break;
                    }
                case "PED":
                    {
                        ClearPED(Device);
                        break;
                    }
                case "ATS":
                    {
                        ClearATS(Device);
                        break;
                    }
                // AC4 uses the same routine as ATS.
                case "AC4":
                    {
                        ClearATS(Device);
                        break;
                    }
                case "BRK":
                    {
                        break;
                    }
                case "RMT":
                    {
                        break;
                    }
            }
        }
        public void ClearRMZ(DeviceClass Device)
        {
            // Instances 0 to 3. Each gets class 6 members 5, 6 and 12 written with 61, 1 and 0, so
            // 12 writes are queued.
            for (byte i = 0; i < 4;i++)
            {
                Write(Device, 6, 5, i, 61);
                Write(Device, 6, 6, i, 1);
                Write(Device, 6, 12, i, 0);
            }
        }
        /// <summary>
        /// Queues the same 12 writes as ClearRMZ.
        /// </summary>
        public void ClearRMG(DeviceClass Device)
        {
            for (byte i = 0; i < 4; i++)
            {
                Write(Device, 6, 5, i, 61);
                Write(Device, 6, 6, i, 1);
                Write(Device, 6, 12, i, 0);
            }
        }
        public void ClearPED(DeviceClass Device)
        {
            for (byte i = 0; i < 4; i++)
            {
            }
        }
        public void ClearATS(DeviceClass Device)
        {
            for (byte i = 0; i < 4; i++)
            {
            }
        }

        public void ClearRMUH(DeviceClass Device)
        {
            for (byte i = 0; i < 4; i++)
            {
            }
        }

        public void ClearRME(DeviceClass Device)
        {
            // Instances 0 to 23. Each gets the three class 6 writes plus class 18 members 2, 4 and
            // 19 with 61, 1 and 0, so 144 writes are queued per device.
            for (byte i = 0; i < 24; i++)
            {
                Write(Device, 6, 5, i, 61);
                Write(Device, 6, 6, i, 1);
                Write(Device, 6, 12, i, 0);
                Write(Device, 18, 2, i, 61);
                Write(Device, 18, 4, i, 1);
                Write(Device, 18, 19, i, 0);
            }
        }

        /// <summary>
        /// Queues the same 144-write sequence as ClearRME.
        /// </summary>
        public void ClearRMC(DeviceClass Device)
        {
            for (byte i = 0; i < 24; i++)
            {
                Write(Device, 6, 5, i, 61);
                Write(Device, 6, 6, i, 1);
                Write(Device, 6, 12, i, 0);
                Write(Device, 18, 2, i, 61);
                Write(Device, 18, 4, i, 1);
                Write(Device, 18, 19, i, 0);
            }
        }

        /// <summary>
        /// Queues the same 144-write sequence as ClearRME.
        /// </summary>
        public void ClearRMS(DeviceClass Device)
        {
            for (byte i = 0; i < 24; i++)
            {
                Write(Device, 6, 5, i, 61);
                Write(Device, 6, 6, i, 1);
                Write(Device, 6, 12, i, 0);
                Write(Device, 18, 2, i, 61);
                Write(Device, 18, 4, i, 1);
                Write(Device, 18, 19, i, 0);
            }
        }

        /// <summary>
        /// Queues the same 144-write sequence as ClearRME.
        /// </summary>
        public void ClearRMH(DeviceClass Device)
        {
            for (byte i = 0; i < 24; i++)
            {
                Write(Device, 6, 5, i, 61);
                Write(Device, 6, 6, i, 1);
                Write(Device, 6, 12, i, 0);
                Write(Device, 18, 2, i, 61);
                Write(Device, 18, 4, i, 1);
                Write(Device, 18, 19, i, 0);
            }
        }
        private void Write(DeviceClass Dev, byte Class, byte Member, byte Instance, byte Value)
        {
            ParameterClass Param = new ParameterClass();
            Param.Class = Class;
            Param.Member = Member;
            Param.Instance = Instance;
            Param.WriteValue.Byte = Value;
            // WriteParam matches none of its DataType names against "UByte", so it takes the final
            // branch and sends UInt16 as a UWord. That is why the value is copied into UInt16 as
            // well as Byte.
            Param.WriteValue.UInt16 = Value;
            Param.DataType = "UByte";
            WriteParam(Dev, Param);
        }
        private void WriteParam(DeviceClass Dev, ParameterClass Param)
        {
            Transaction Trans = new Transaction();
            // A null device returns here without queuing anything.
            if (Dev == null)
                return;
            Trans.Address = Dev.DeviceInfo.Zone;
            Trans.WatbusDevice = Dev.WatbusDevice;
            // A connection is taken from the first WatbusConnections entry only when the device
            // has a WatbusDevice.
            if (Trans.WatbusDevice != null)
                Trans.Connection = Dev.WatbusConnections[0];
            Trans.Param = Param;
            Trans.Command = "WriteSingle";
            // Maps the parameter's type name to the transaction's type and picks the matching
            // WriteValue field. USINT and BOOL narrow UInt16 to a byte, and any other name is sent
            // as a UWord.
            if (Param.DataType == "REAL")
            {
                Trans.DataType = "Float";
                Trans.FloatValue = Param.WriteValue.Float;
            }
            else if (Param.DataType == "ENUM")
            {
                Trans.DataType = "WideEnum";
                Trans.UWordValue = Param.WriteValue.UInt16;
            }
            else if (Param.DataType == "ENUM8")
            {
                Trans.DataType = "Enum";
                Trans.ByteValue = Param.WriteValue.Byte;
            }
            else if (Param.DataType == "USINT")
            {
                Trans.DataType = "UByte";
                Trans.ByteValue = (byte)Param.WriteValue.UInt16;
            }
            else if (Param.DataType == "UINT")
            {
                Trans.DataType = "UWord";
                Trans.UWordValue = Param.WriteValue.UInt16;
            }
            else if (Param.DataType == "UDINT")
            {
                Trans.DataType = "ULong";
                Trans.ULongValue = Param.WriteValue.UInt32;
            }
            else if (Param.DataType == "BOOL")
            {
                Trans.DataType = "UByte";
                Trans.ByteValue = (byte)Param.WriteValue.UInt16;
            }
            else
            {
                Trans.DataType = "UWord";
                Trans.UWordValue = Param.WriteValue.UInt16;
            }
            Trans.Instance = Param.Instance;
            Trans.Class = Param.Class;
            Trans.Member = Param.Member;
            // Each instance step adds 16 to the base: instance 3 with a CoeIndex of 0x2000 gives
            // 0x2020.
            Trans.CoeIndex = (ushort)(Param.CoeIndex + ((Param.Instance - 1) * 16));
            Trans.CoeSubIndex = Param.CoeSubIndex;
            // The reply comes back to WriteSingleResponse, which ignores it.
            Trans.ReadCallback = new Callback(WriteSingleResponse);
            Trans.PriorityWrite = 1;
            TransManagerRef.QueueRequest(Trans);
        }

        private void WriteSingleResponse(Transaction Trans)
        {
            
        }
    }
}
