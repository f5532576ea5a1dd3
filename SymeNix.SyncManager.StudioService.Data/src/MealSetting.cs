/*
 * Time window of one meal slot; IdAna is not serialized and only groups the settings by patient.
 */
using System;
using System.Runtime.Serialization;

namespace SymeNix.SyncManager.StudioService.Data
{
    [DataContract(Namespace = "http://syncservice.example/SyncService")]
    public class MealSetting
    {
        public int IdAna { get; set; }
        [DataMember]
        public MealTypes MealType { get; set; }
        [DataMember]
        public TimeSpan StartTime { get; set; }
        [DataMember]
        public TimeSpan EndTime { get; set; }

        /// <summary>
        /// Prints IdAna first, then type, start and end, separated by tabs.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{3} - {0} \t\t {1} \t\t {2}", MealType, StartTime, EndTime, IdAna);
        }
    }
}
