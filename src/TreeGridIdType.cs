namespace ModbusEditor
{
    /// <summary>
    /// Levels of the on-line tree (device 0, instance 3) and the class id whose presence marks a
    /// device with drive volumes.
    /// </summary>
    public enum TreeGridIdType
    {
        TreeId_Device = 0,
        TreeId_Property = 3,
        TreeId_ClassId = 102
    }
}
