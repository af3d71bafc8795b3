namespace EVROLIN.Logic
{
    /// <summary>
    /// Names given to raw SQL requests; only the names are used (through nameof).
    /// </summary>
    public enum DataRequestType
    {
        MasterRecordFilter,
        AlreadyRegistered
    }
}
