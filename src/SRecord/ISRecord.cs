namespace ModbusEditor.SRecord
{
    /// <summary>
    /// What every parsed S-record offers, whatever its type.
    /// </summary>
    public interface ISRecord
    {
        string Record { get; }
        string RecordTypeString { get; }
        uint Address { get; }
        byte[] Data { get; }
        byte Checksum { get; }
        AbstractSRecord Next { get; set; }
    }
}
