/*
 * Shapes for reporting an error. ThrownInfo records a method, file name and line as a serializable
 * data contract, and ThrownError gathers a list of them together with the entity, messages, source
 * and stack trace.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using SymeNix.SyncManager.MSMCommon.Models;
using System.Runtime.Serialization;

namespace SymeNix.SyncManager.MSMCommon.Models
{
    [DataContract(Namespace = "http://dataservice.example/SyncService")]
    public class ThrownInfo
    {
        [DataMember]
        public String Method { get; set; }
        [DataMember]
        public String FileName { get; set; }
        [DataMember]
        public Int32 LineNumber { get; set; }
    }

    public class ThrownError
    {
        public List<ThrownInfo> ThrownInfos { get; set; }
        public String Entity { get; set; }
        public List<String> Messages { get; set; }
        public String Source { get; set; }
        public String StackTrace { get; set; }
    }
}
