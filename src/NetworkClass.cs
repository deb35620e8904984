/*
 * Groups a Watbus interface with the list of its locations.
 */
using System.Collections.Generic;
using Watlow.EZZone.Watbus.Connection;

namespace ModbusEditor
{
    public class NetworkClass
    {
        public WatbusInterface Interface;
        public List<WatbusLocation> Locations;
    }
}
