namespace ModbusEditor
{
    /// <summary>
    /// Levels of the on-line tree (TreeId_Device: the first level below the device node, the
    /// lowest a right click adds to the grid; instance 3) and the class id whose presence marks a
    /// device with drive volumes.
    /// </summary>
    public enum TreeGridIdType
    {
        TreeId_Device = 1,
        TreeId_Property = 3,
        TreeId_ClassId = 102
    }
}
