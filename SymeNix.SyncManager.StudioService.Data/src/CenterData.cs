/*
 * Data contract holding a send timestamp and the patient list that StudioEngine.ExtractFromCenter
 * fills and GetXml(CenterData) serializes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SymeNix.SyncManager.StudioService.Data
{
    [DataContract(Namespace = "http://syncservice.example/SyncService")]
    public class CenterData
    {

        [DataMember]
        public DateTime SendTimeStamp { get; set; }

        [DataMember]
        public List<PatientData> Patients { get; set; }

    }
}
