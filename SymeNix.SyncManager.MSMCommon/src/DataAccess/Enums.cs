namespace SymeNix.SyncManager.MSMCommon.DataAccess
{
    /// <summary>
    /// The two engines DABase serves. Callers name them in several ways (MSSQL, SQL and SqlServer;
    /// ORACLE and Oracle); the names of one engine share one value, so they pick the same branch.
    /// </summary>
    public enum DBEngineType
    {
        MSSQL = 0,
        SQL = MSSQL,
        SqlServer = MSSQL,
        ORACLE = 1,
        Oracle = ORACLE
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
