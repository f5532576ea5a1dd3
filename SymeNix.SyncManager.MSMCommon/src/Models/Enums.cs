using System.Runtime.Serialization;

namespace SymeNix.SyncManager.MSMCommon.Models
{
    /// <summary>
    /// Result of a service call; BaseOutput starts as OK and code that fails sets Error.
    /// </summary>
    [DataContract(Namespace = "http://dataservice.example/SyncService")]
    public enum Status
    {
        [EnumMember]
        OK,
        [EnumMember]
        Error
    }

    /// <summary>
    /// Comparison of a task condition, stored as its position in TaskConditions.Condition.
    /// </summary>
    public enum ConditionsTypes
    {
        Minor,
        MinorEqual,
        Equal,
        MayorEqual,
        Mayor
    }
}
