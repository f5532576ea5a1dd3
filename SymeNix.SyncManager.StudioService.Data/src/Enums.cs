/*
 * Enumerations for reading tags, meal slots and patient gender, each member serialized by its
 * name.
 */
using System.Runtime.Serialization;

namespace SymeNix.SyncManager.StudioService.Data
{
    /// <summary>
    /// Member order sets the values that StudioEngine maps from stored tags, which are one-based: a
    /// stored 1 gives NoTag and a stored 11 gives Night.
    /// </summary>
    public enum Tags
    {
        [EnumMember]
        NoTag,
        [EnumMember]
        Fasting,
        [EnumMember]
        PreBreakfast,
        [EnumMember]
        PostBreakfast,
        [EnumMember]
        PreLunch,
        [EnumMember]
        PostLunch,
        [EnumMember]
        PreDinner,
        [EnumMember]
        PostDinner,
        [EnumMember]
        Unknown,
        [EnumMember]
        Bedtime,
        [EnumMember]
        Night
    }

    /// <summary>
    /// Names must equal the meal-setting column keys that StudioEngine parses with Enum.Parse, and
    /// ExtractTestData casts 0 to 10 onto this order.
    /// </summary>
    [DataContract(Namespace = "http://syncservice.example/SyncService")]
    public enum MealTypes
    {
        [EnumMember]
        Night,
        [EnumMember]
        Sunrise,
        [EnumMember]
        PreBreakfast,
        [EnumMember]
        PostBreakfast,
        [EnumMember]
        MorningSnack,
        [EnumMember]
        PreLunch,
        [EnumMember]
        PostLunch,
        [EnumMember]
        AfternoonSnack,
        [EnumMember]
        PreDinner,
        [EnumMember]
        PostDinner,
        [EnumMember]
        Bedtime
    }
    
    /// <summary>
    /// NotAvailable is the default value and is used for any stored gender code other than m or f.
    /// </summary>
    [DataContract(Namespace = "http://syncservice.example/SyncService")]
    public enum Gender
    {
        [EnumMember]
        NotAvailable,
        [EnumMember]
        Male,
        [EnumMember]
        Female
    }
}
