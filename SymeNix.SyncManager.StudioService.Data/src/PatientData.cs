/*
 * Patient record for the XML: demographics, pre- and post-meal value limits, meal settings and
 * glucose readings. IdAna is not serialized; StudioEngine uses it to attach settings and readings
 * to the right patient.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SymeNix.SyncManager.StudioService.Data
{
    [DataContract(Namespace = "http://syncservice.example/SyncService")]
    public class PatientData
    {
        public int IdAna { get; set; }
        [DataMember]
        public string PatientCode {get; set;}
        [DataMember]
        public int YearOfBirth { get; set; }
        [DataMember]
        public Gender Gender { get; set; }
        [DataMember]
        public string CenterName { get; set; }
        /// <summary>
        /// Filled only on the center path; ExtractPatientData leaves it null.
        /// </summary>
        [DataMember]
        public string CodiceAMD { get; set; }
        [DataMember]
        public int MinValuePreMeal { get; set; }
        [DataMember]
        public int MaxValuePreMeal { get; set; }
        [DataMember]
        public int MinValuePostMeal { get; set; }
        [DataMember]
        public int MaxValuePostMeal { get; set; }
        [DataMember]
        public List<MealSetting> MealSettings { get; set; }
        [DataMember]
        public List<GlicemyData> GlicemyDatas { get; set; }

    }
}
