using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SymeNix.SyncManager.StudioService.Data
{
    [DataContract(Namespace = "http://syncservice.example/SyncService")]
    public class StudioData
    {

        /// <summary>
        /// Not serialized; the value is bound as the IdStudio parameter for the queries that
        /// follow.
        /// </summary>
        public int IdStudio { get; set; }

        [DataMember]
        public string StudioCode { get; set; }

        [DataMember]
        public DateTime SendTimeStamp { get; set; }

        /// <summary>
        /// Suscription che deve essere messa nella richiesta... viene passate all'engine per poterla scrivere ad ogni giro.
        /// Il motivo è che a differenza del servizio centrale sto servizio non effettua autenticazione quindi posso cambiare
        /// il valore di subscription a piacere.
        /// </summary>
        [DataMember]
        public string SubscriptionID { get; set; }
        
        /// <summary>
        /// The list is assigned after ExtractStudioData. GetXml expects it to be non-null.
        /// </summary>
        [DataMember]
        public List<PatientData> Patients { get; set; }

    }
}
