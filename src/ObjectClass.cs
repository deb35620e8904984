/*
 * Plain record of one object table entry: name, CoE index and spacing, class, instance range,
 * access and an active flag.
 */
using System;


namespace ModbusEditor
{
    public class ObjectClass
    {
        public string Name;
        public UInt16 CoeIndex, CoeDistance;
        public Byte Class, FirstInstance, LastInstance;
        public string Access;
        public bool Active;



        /// <summary>
        /// Sets defaults except CoeDistance, which stays 0, and Access, which stays null.
        /// </summary>
        public ObjectClass()
        {
            Name = "";
            Class = 0;
            FirstInstance = 0;
            LastInstance = 0;
            CoeIndex = 0;
            Active = false;
        }

    }
}
