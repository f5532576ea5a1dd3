namespace SymeNix.SyncManager.MSMCommon.DataAccess
{
    /// <summary>
    /// The two engines DABase serves.
    /// </summary>
    public enum DBEngineType
    {
        SqlServer = 0,
        Oracle = 1
    }

    /// <summary>
    /// What InsertAllEntities does after an entity fails: Continue goes on with the next one, Stop
    /// ends at the first error.
    /// </summary>
    public enum eOnError
    {
        Continue,
        Stop
    }
}
