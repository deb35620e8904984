/*
 * Plain holder pairing an Address string with a Name string.
 */
namespace ModbusEditor
{
    public class WatbusEtherNode
    {
        public string Address;
        public string Name;
    }
}
