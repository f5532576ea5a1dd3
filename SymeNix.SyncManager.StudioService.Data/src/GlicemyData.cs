/*
 * One glucose reading for the XML; IdAna carries no DataMember and only ties the reading to its
 * patient during extraction.
 */
using System;
using System.Runtime.Serialization;

namespace SymeNix.SyncManager.StudioService.Data
{
    [DataContract(Namespace="http://syncservice.example/SyncService")]    
    public class GlicemyData
    {
        public int IdAna { get; set; }
        [DataMember]
        public DateTime Date { get; set; }
        [DataMember]
        public Int32 Value { get; set; }
        [DataMember]
        public Tags Tag { get; set; }
    }
}
