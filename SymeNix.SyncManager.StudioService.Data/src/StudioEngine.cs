/*
 * Reads a study's or a center's patients, meal settings and glucose readings through one DABase
 * connection to SQL Server or Oracle, and turns the result into XML with DataContractSerializer.
 * The caller stores SQL text per entity with SetQuery; each read step sets the shared Query, binds
 * parameters on the shared command and walks a data reader. Parameters bound by one step stay on
 * the command for the next, so the public Extract methods run their steps in a fixed order: study
 * row, patients, meal settings, readings. Lists are read whole and then attached to patients by
 * IdAna.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.OracleClient;
using System.Data.Common;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.IO;
using System.Xml;
using SymeNix.SyncManager.MSMCommon.DataAccess;

namespace SymeNix.SyncManager.StudioService.Data
{
    /// <summary>
    /// L'engine del servizio... viene messo a disposizione un DataAccess (da passare per proprietà) e dei metodi per estrarre i dati richiesti
    /// </summary>
    public class StudioEngine : IDisposable
    {
        #region Members

        /// <summary>
        /// Null after the parameterless constructor, which also leaves m_Queries null; then only
        /// ExtractTestData, the GetXml methods and Dispose can run.
        /// </summary>
        private DABase m_DataAccess;
        /// <summary>
        /// Set by Extract and ExtractTestData, and bound by ExtractStudioData as the StudioCode
        /// parameter, declared there as up to 50 characters.
        /// </summary>
        private string m_StudioCode;

        /// <summary>
        /// Le query sono messe a disposizione dal chiamante perchè variabili in funzione dello studio
        /// </summary>
        private Dictionary<string, string> m_Queries;

        /// <summary>
        /// Built once for StudioData and reused by GetXml(StudioData); the CenterData overload
        /// creates its own serializer.
        /// </summary>
        private DataContractSerializer m_Serializer;
        #endregion

        #region Constructor

        public StudioEngine()
        {
            m_Serializer = new DataContractSerializer(typeof(StudioData));
        }

        /// <summary>
        /// Sets MantainOpenConnection before opening, and opens the connection right here, so one
        /// connection serves every query until Dispose closes it.
        /// </summary>
        public StudioEngine(string ConnectionString, DBEngineType DbType)
        {
            m_Queries = new Dictionary<string, string>();
            m_DataAccess = new DABase(ConnectionString, DbType);
            m_DataAccess.MantainOpenConnection = true;
            m_DataAccess.OpenConnection();
            m_Serializer = new DataContractSerializer(typeof(StudioData));
        }

        #endregion

        /// <summary>
        /// Adds or overwrites the SQL for an entity key. The reads look up StudioData, PatientData,
        /// MealSetting and GlicemyData; an absent key throws KeyNotFoundException when that step
        /// runs.
        /// </summary>
        public void SetQuery(string Entity, string Query)
        {
            if (!m_Queries.ContainsKey(Entity))
                m_Queries.Add(Entity, Query);
            else
                m_Queries[Entity] = Query;
        }

        #region Extract Data

        /// <summary>
        /// Estrae i dati di test cosi il chiamante può testare e capire se vanno bene anche se non ha uno studio di test
        /// </summary>
        /// <param name="StudioCode"></param>
        /// <returns></returns>
        public StudioData ExtractTestData(string StudioCode)
        {
            // Lower bound for the random reading times, which fall between this date and the
            // current time.
            DateTime MinDate = new DateTime(2015, 2, 19);
            m_StudioCode = StudioCode;

            // Created without a seed, so each call yields different genders, reading counts,
            // values and times.
            Random rnd = new Random();

            StudioData retVal = new StudioData();
            retVal.IdStudio = 1;
            retVal.SendTimeStamp = DateTime.Now;
            retVal.StudioCode = StudioCode;
            // Placeholder text; GetXml replaces it in the serialized XML with the SubscriptionID
            // it is given.
            retVal.SubscriptionID = "{SubscriptionID}";

            retVal.Patients = new List<PatientData>();

            // Ten patients with IdAna 0 to 9, codes such as P_{StudioCode}_3 and birth years
            // rising by three: patient 9 gets 1960 + 27 = 1987.
            Enumerable.Range(0, 10).ToList().ForEach(p =>
                {

                    PatientData patient = new PatientData();
                    patient.IdAna = p;
                    patient.Gender = (Gender)rnd.Next(0, 2);
                    patient.PatientCode = String.Format("P_{0}_{1}", StudioCode, p);
                    patient.YearOfBirth = 1960 + (p * 3);

                    patient.MealSettings = new List<MealSetting>();
                    patient.GlicemyDatas = new List<GlicemyData>();

                    // One setting per MealTypes value 0 to 10, each 130 minutes long and back to
                    // back: Night 0:00 to 2:10, Sunrise 2:10 to 4:20, up to Bedtime 21:40 to
                    // 23:50.
                    Enumerable.Range(0, 11).ToList().ForEach(ms =>
                        {
                            MealSetting mealSetting = new MealSetting();
                            mealSetting.MealType = (MealTypes)ms;
                            mealSetting.StartTime = TimeSpan.FromMinutes(ms * 130);
                            mealSetting.EndTime = TimeSpan.FromMinutes((ms + 1) * 130);
                            patient.MealSettings.Add(mealSetting);
                        });

                    // Between 1 and 19 readings per patient, since the upper bound of Next is
                    // exclusive; values run from 60 to 249 and Tag is left at NoTag.
                    Enumerable.Range(0, rnd.Next(1, 20)).ToList().ForEach(g =>
                        {
                            GlicemyData glicemyData = new GlicemyData();
                            glicemyData.Value = rnd.Next(60, 250);
                            // A random whole-second offset from MinDate, below the number of
                            // seconds elapsed until now.
                            glicemyData.Date = MinDate.AddSeconds(rnd.Next(0, (int)DateTime.Now.Subtract(MinDate).TotalSeconds));
                            patient.GlicemyDatas.Add(glicemyData);
                        });
                    // The random times come out unordered, so the list is sorted by date.
                    patient.GlicemyDatas = patient.GlicemyDatas.OrderBy(g => g.Date).ToList();
                    retVal.Patients.Add(patient);
                });

            return retVal;
        }

        /// <summary>
        /// Estrae tutti i dati per lo studio corrente... 
        /// </summary>
        /// <param name="StudioCode"></param>
        /// <returns></returns>
        public StudioData Extract(string StudioCode)
        {
            m_StudioCode = StudioCode;

            // Must run first: it binds StudioCode for the study query and afterwards binds
            // IdStudio for the queries that follow.
            var retVal = ExtractStudioData();

            // Patients before meal settings: ExtractPatientData binds ToDay and
            // ExtractMealSettingsData removes that parameter by name, relying on it being there.
            retVal.Patients = ExtractPatientData();
            var mealSettings = ExtractMealSettingsData();
            // No date parameters are bound, so the GlicemyData query runs with only the parameters
            // left by the steps above.
            var glicemies = ExtractGlicemyData();

            // FindAll gives each patient a new list, empty when nothing matches; settings and
            // readings whose IdAna matches no patient end up nowhere.
            retVal.Patients.ForEach(patient =>
            {
                patient.MealSettings = mealSettings.FindAll(m => m.IdAna == patient.IdAna);
                patient.GlicemyDatas = glicemies.FindAll(g => g.IdAna == patient.IdAna);
            });

            return retVal;
        }

        /// <summary>
        /// Same steps and order as Extract(StudioCode), except that readings are limited to the
        /// whole days from DateFrom to DateTo.
        /// </summary>
        public StudioData Extract(string StudioCode, DateTime DateFrom, DateTime DateTo)
        {
            m_StudioCode = StudioCode;

            var retVal = ExtractStudioData();

            retVal.Patients = ExtractPatientData();
            var mealSettings = ExtractMealSettingsData();
            var glicemies = ExtractGlicemyData(DateFrom, DateTo);

            retVal.Patients.ForEach(patient =>
            {
                patient.MealSettings = mealSettings.FindAll(m => m.IdAna == patient.IdAna);
                patient.GlicemyDatas = glicemies.FindAll(g => g.IdAna == patient.IdAna);
            });

            return retVal;
        }        

        /// <summary>
        /// Reads a center's patients with their meal settings and readings between FromDate and
        /// ToDate, without any study row. IdCentro is bound first and stays bound for the patient
        /// and meal-setting queries; the dates are added afterwards for the readings.
        /// </summary>
        public CenterData ExtractFromCenter(int IdCentro, DateTime FromDate, DateTime ToDate)
        {
            CenterData retVal = new CenterData();
            retVal.SendTimeStamp = DateTime.Now;

            if (m_DataAccess.DBEngineType == DBEngineType.SqlServer)
            {
                // IdCentro -1 is sent as DBNull, so the query receives NULL instead of a center
                // id.
                if (IdCentro == -1)
                    m_DataAccess.AddParameter("@IdCentro", SqlDbType.Int, 4, DBNull.Value);
                else
                    m_DataAccess.AddParameter("@IdCentro", SqlDbType.Int, 4, IdCentro);
            }
            else
            {
                // Parameters left on the command are cleared on this path only, and every engine
                // other than SQL Server takes this branch.
                m_DataAccess.ClearCommandParameters();
                if (IdCentro == -1)
                    m_DataAccess.AddParameter(":IdCentro", OracleType.Int32, 4, DBNull.Value);
                else
                    m_DataAccess.AddParameter(":IdCentro", OracleType.Int32, 4, IdCentro);
            }
            // Runs the PatientData query without a ToDay parameter and also reads CodiceAMD.
            retVal.Patients = ExtractCenterPatientData();

            // The center variant is called directly because no ToDay parameter was added on this
            // path.
            var mealSettings = ExtractCenterMealSettingsData();
            if (m_DataAccess.DBEngineType == DBEngineType.SqlServer)
            {
                // The dates are passed as given, not widened to whole days as in the dated Extract
                // overload; an engine that is neither SQL Server nor Oracle gets no date
                // parameters.
                m_DataAccess.AddParameter("@FromDate", SqlDbType.DateTime, 8, FromDate);
                m_DataAccess.AddParameter("@ToDate", SqlDbType.DateTime, 8, ToDate);
            }
            else if (m_DataAccess.DBEngineType == DBEngineType.Oracle)
            {
                m_DataAccess.AddParameter(":FromDate", OracleType.DateTime, 8, FromDate);
                m_DataAccess.AddParameter(":ToDate", OracleType.DateTime, 8, ToDate);
            }

            // The overload without dates is used, since FromDate and ToDate are already bound.
            var glicemies = ExtractGlicemyData();

            retVal.Patients.ForEach(patient =>
            {
                patient.MealSettings = mealSettings.FindAll(m => m.IdAna == patient.IdAna);
                patient.GlicemyDatas = glicemies.FindAll(g => g.IdAna == patient.IdAna);
            });

            return retVal;
        }        

        /// <summary>
        /// Reads the GlicemyData query with whatever parameters earlier steps left bound;
        /// Convert.ToInt32 and Convert.ToDateTime throw on a NULL IdAna, Date, Value or Tag.
        /// </summary>
        private List<GlicemyData> ExtractGlicemyData()
        {
            var retVal = new List<GlicemyData>();

            m_DataAccess.Query = m_Queries["GlicemyData"];
            using (var dR = m_DataAccess.ExecuteReader())
            {
                while (dR.Read())
                {
                    GlicemyData data = new GlicemyData();
                    data.IdAna = Convert.ToInt32(dR["IdAna"]);
                    data.Date = Convert.ToDateTime(dR["Date"]);
                    data.Value = Convert.ToInt32(dR["Value"]);
                    // Stored tags are one-based: 1 becomes NoTag, 2 Fasting and 11 Night. A stored
                    // 0 casts to -1, which names no member but is still accepted by the enum cast.
                    data.Tag = (Tags)(Convert.ToInt32(dR["Tag"]) - 1);
                    retVal.Add(data);
                }
            }

            return retVal;
        }        

        /// <summary>
        /// Reads the same way as the parameterless overload, after binding date bounds that cover
        /// whole days.
        /// </summary>
        private List<GlicemyData> ExtractGlicemyData(DateTime DateFrom, DateTime DateTo)
        {
            var retVal = new List<GlicemyData>();

            m_DataAccess.Query = m_Queries["GlicemyData"];

            if (m_DataAccess.DBEngineType == DBEngineType.SqlServer)
            {
                // The time part of DateFrom is dropped, so the range starts at midnight of its
                // day.
                m_DataAccess.AddParameter("@DateFrom", SqlDbType.DateTime, DateFrom.Date);
                // Widens DateTo to the last moment of its day that DATETIME holds. For example,
                // 10 March 15:00 becomes 10 March 23:59:59.997, so the whole day is included
                // (.999 would round up to 11 March 00:00).
                m_DataAccess.AddParameter("@DateTo", SqlDbType.DateTime, DateTo.Date.AddDays(1).AddMilliseconds(-3));
            }
            else if (m_DataAccess.DBEngineType == DBEngineType.Oracle)
            {
                // Oracle gets the next midnight minus one millisecond as its end, so 10 March
                // 15:00 becomes 10 March 23:59:59.999; other engines get no date parameters.
                m_DataAccess.AddParameter(":DateFrom", OracleType.DateTime, DateFrom.Date);
                m_DataAccess.AddParameter(":DateTo", OracleType.DateTime, DateTo.Date.AddDays(1).AddMilliseconds(-1));
            }

            using (var dR = m_DataAccess.ExecuteReader())
            {
                while (dR.Read())
                {
                    GlicemyData data = new GlicemyData();
                    data.IdAna = Convert.ToInt32(dR["IdAna"]);
                    data.Date = Convert.ToDateTime(dR["Date"]);
                    data.Value = Convert.ToInt32(dR["Value"]);
                    data.Tag = (Tags)(Convert.ToInt32(dR["Tag"]) - 1);
                    retVal.Add(data);
                }
            }

            return retVal;
        }        

        /// <summary>
        /// Reads the first row of the StudioData query only. With no rows the result keeps IdStudio
        /// 0, a null StudioCode and SubscriptionID and a default SendTimeStamp, and IdStudio 0 is
        /// still bound for the later queries.
        /// </summary>
        private StudioData ExtractStudioData()
        {
            var retVal = new StudioData();

            if (m_DataAccess.DBEngineType == DBEngineType.SqlServer)
            {
                m_DataAccess.AddParameter("@StudioCode", SqlDbType.VarChar, 50, m_StudioCode);
            }
            else if (m_DataAccess.DBEngineType == DBEngineType.Oracle)
            {
                m_DataAccess.AddParameter(":StudioCode", OracleType.VarChar, 50, m_StudioCode);
            }

            m_DataAccess.Query = m_Queries["StudioData"];
            using (var dR = m_DataAccess.ExecuteReader())
            {
                if (dR.HasRows)
                {
                    dR.Read();
                    retVal.IdStudio = Convert.ToInt32(dR["IdStudio"]);
                    // The send time is the current time, not a value read from the database.
                    retVal.SendTimeStamp = DateTime.Now;
                    retVal.StudioCode = dR["StudioCode"].ToString();
                    // Placeholder that GetXml swaps for the real id after serialization.
                    retVal.SubscriptionID = "{SubscriptionID}";
                }
            }

            if (m_DataAccess.DBEngineType == DBEngineType.SqlServer)
            {
                // On SQL Server, IdStudio is added next to the StudioCode parameter, which stays
                // bound.
                m_DataAccess.AddParameter("@IdStudio", SqlDbType.Int, retVal.IdStudio);
            }
            else
            {
                // On Oracle and any other engine, StudioCode is cleared first, so later queries
                // see only IdStudio.
                m_DataAccess.ClearCommandParameters();
                m_DataAccess.AddParameter(":IdStudio", OracleType.Int32, retVal.IdStudio);
            }

            return retVal;
        }

        /// <summary>
        /// Reads one PatientData row per patient; CodiceAMD, MealSettings and GlicemyDatas stay
        /// null here, and Extract fills the two lists afterwards.
        /// </summary>
        private List<PatientData> ExtractPatientData()
        {
            List<PatientData> retVal = new List<PatientData>();

            m_DataAccess.Query = m_Queries["PatientData"];
            if (m_DataAccess.DBEngineType == DBEngineType.SqlServer)
            {
                // ToDay is the current time; within Extract it stays bound until
                // ExtractMealSettingsData removes it.
                m_DataAccess.AddParameter("@ToDay", SqlDbType.DateTime, DateTime.Now);
            }
            else
            {
                m_DataAccess.AddParameter(":ToDay", OracleType.DateTime, DateTime.Now);
            }
            using (var dR = m_DataAccess.ExecuteReader())
            {
                while (dR.Read())
                {
                    var Patient = new PatientData();
                    Patient.IdAna = Convert.ToInt32(dR["IdAna"]);

                    Patient.CenterName = dR["CenterName"].ToString().Trim();
                    // The code is lower-cased, so M and m give Male and F and f give Female; a
                    // NULL column becomes an empty string and, like any other code, gives
                    // NotAvailable.
                    switch (dR["Gender"].ToString().ToLower())
                    {
                        case "m":
                            Patient.Gender = Gender.Male;
                            break;
                        case "f":
                            Patient.Gender = Gender.Female;
                            break;
                        default:
                            Patient.Gender = Gender.NotAvailable;
                            break;
                    }
                    Patient.PatientCode = dR["PatientCode"].ToString();
                    // Convert.ToInt32 throws on NULL, so these five columns need a value in every
                    // row.
                    Patient.YearOfBirth = Convert.ToInt32(dR["YearOfBirth"]);
                    Patient.MinValuePreMeal = Convert.ToInt32(dR["MinValuePreMeal"]);
                    Patient.MaxValuePreMeal = Convert.ToInt32(dR["MaxValuePreMeal"]);
                    Patient.MinValuePostMeal = Convert.ToInt32(dR["MinValuePostMeal"]);
                    Patient.MaxValuePostMeal = Convert.ToInt32(dR["MaxValuePostMeal"]);
                    retVal.Add(Patient);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Runs the PatientData query with the parameters ExtractFromCenter bound, adding none of
        /// its own, and also reads CodiceAMD; the rest mirrors ExtractPatientData.
        /// </summary>
        private List<PatientData> ExtractCenterPatientData()
        {
            List<PatientData> retVal = new List<PatientData>();

            m_DataAccess.Query = m_Queries["PatientData"];

            using (var dR = m_DataAccess.ExecuteReader())
            {
                while (dR.Read())
                {
                    var Patient = new PatientData();
                    Patient.IdAna = Convert.ToInt32(dR["IdAna"]);

                    Patient.CenterName = dR["CenterName"].ToString().Trim();
                    Patient.CodiceAMD = dR["CodiceAMD"].ToString().Trim();
                    switch (dR["Gender"].ToString().ToLower())
                    {
                        case "m":
                            Patient.Gender = Gender.Male;
                            break;
                        case "f":
                            Patient.Gender = Gender.Female;
                            break;
                        default:
                            Patient.Gender = Gender.NotAvailable;
                            break;
                    }
                    Patient.PatientCode = dR["PatientCode"].ToString();
                    Patient.YearOfBirth = Convert.ToInt32(dR["YearOfBirth"]);
                    Patient.MinValuePreMeal = Convert.ToInt32(dR["MinValuePreMeal"]);
                    Patient.MaxValuePreMeal = Convert.ToInt32(dR["MaxValuePreMeal"]);
                    Patient.MinValuePostMeal = Convert.ToInt32(dR["MinValuePostMeal"]);
                    Patient.MaxValuePostMeal = Convert.ToInt32(dR["MaxValuePostMeal"]);
                    retVal.Add(Patient);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Takes ToDay off the shared command so that the MealSetting query does not receive it.
        /// </summary>
        private List<MealSetting> ExtractMealSettingsData()
        {
            if (m_DataAccess.DBEngineType == DBEngineType.SqlServer)
            {
                // The parameter is looked up by name, so this relies on ExtractPatientData having
                // bound @ToDay earlier.
                m_DataAccess.Command.Parameters.Remove(m_DataAccess.Command.Parameters["@ToDay"]);
            }
            else
            {
                m_DataAccess.Command.Parameters.Remove(m_DataAccess.Command.Parameters[":ToDay"]);
            }

            return ExtractCenterMealSettingsData();
        }

        /// <summary>
        /// Reads the settings with the parameters bound on the shared command; ExtractMealSettingsData
        /// removes its ToDay parameter first.
        /// </summary>
        private List<MealSetting> ExtractCenterMealSettingsData()
        {
            // One minute-count column per slot, in daily order; the names must match MealTypes
            // members for Enum.Parse, and the trailing second Night lets Bedtime end at the Night
            // column's value.
            var Keys = new List<string> { "Night", "Sunrise", "PreBreakfast", "PostBreakfast", "MorningSnack", "PreLunch", "PostLunch", "AfternoonSnack", "PreDinner", "PostDinner", "Bedtime", "Night" };
            var MealSettings = new List<MealSetting>();
            Queue<string> FifoKeys = null;
            m_DataAccess.Query = m_Queries["MealSetting"];

            using (var dR = m_DataAccess.ExecuteReader())
            {
                while (dR.Read())
                {
                    // A fresh queue for each row, because the previous row emptied it.
                    FifoKeys = new Queue<string>(Keys);
                    MealSetting ms = null;
                    var curKey = string.Empty;
                    // Each pass yields one setting whose end is the start of the next non-null
                    // slot: Night 0, Sunrise NULL and PreBreakfast 420 give Night from 0 to 420
                    // minutes, then PreBreakfast starting at 420.
                    while (FifoKeys.Count != 0)
                    {
                        var keysLeft = FifoKeys.Count;
                        try
                        {
                            ms = new MealSetting();
                            ms.IdAna = Convert.ToInt32(dR["IdAna"]);
                            // Skips NULL slots at the head; after the first pass the head is
                            // already non-null, because the end lookup below skipped the NULLs.
                            while (dR[FifoKeys.Peek()] == DBNull.Value)
                            {
                                curKey = FifoKeys.Dequeue();
                            }
                            curKey = FifoKeys.Dequeue();
                            ms.MealType = (MealTypes)Enum.Parse(typeof(MealTypes), curKey);
                            // The slot's value is in minutes, so 420 becomes a 7-hour TimeSpan.
                            ms.StartTime = TimeSpan.FromMinutes(Convert.ToInt32(dR[curKey]));
                            while (dR[FifoKeys.Peek()] == DBNull.Value)
                            {
                                curKey = FifoKeys.Dequeue();
                            }
                            // Peek leaves this slot in the queue, so it also starts the next
                            // setting and consecutive settings meet without gaps.
                            curKey = FifoKeys.Peek();
                            ms.EndTime = TimeSpan.FromMinutes(Convert.ToInt32(dR[curKey]));
                            // When the trailing Night becomes the start, Peek on the empty queue
                            // throws. The catch then ends the row because the queue is
                            // empty. A bad value in a column also drops only that setting.
                            MealSettings.Add(ms);
                        }
                        catch (Exception)
                        {
                            // An error before any Dequeue (a null IdAna, a missing column) drops
                            // the key at the head, so the row still ends.
                            if (FifoKeys.Count == keysLeft)
                                FifoKeys.Dequeue();
                        }

                    }
                }
            }

            // Holds the settings of all rows together; callers pick out each patient's by IdAna.
            return MealSettings;
        }
        #endregion

        /// <summary>
        /// Serializes the study to XML and puts SubscriptionID in place of the placeholder. With
        /// DataFrom set, each patient's readings are cut to those at or after DataFrom while
        /// serializing, and the full lists are put back afterwards.
        /// </summary>
        public string GetXml(StudioData Studio, DateTime? DataFrom, string SubscriptionID)
        {
            var x = String.Empty;

            // Keyed by IdAna, so with DataFrom set the patients' IdAna values must be distinct, or
            // Add throws ArgumentException, and every GlicemyDatas list must be non-null.
            Dictionary<int, List<GlicemyData>> backup = new Dictionary<int, List<GlicemyData>>(); 

            if (DataFrom.HasValue)
            {
                Studio.Patients.ForEach(p => 
                    {
                        backup.Add(p.IdAna, p.GlicemyDatas);
                        // FindAll builds a new list, so the original list kept in backup stays
                        // whole.
                        p.GlicemyDatas = p.GlicemyDatas.FindAll(g=> g.Date >= DataFrom.Value);     
                    });
            }
            using (StringWriter sw = new StringWriter())
            {
                using (XmlTextWriter xw = new XmlTextWriter(sw))
                {
                    xw.Formatting = Formatting.Indented;
                    m_Serializer.WriteObject(xw, Studio);

                    x = sw.GetStringBuilder().ToString();

                    // Replaces every occurrence of the placeholder text in the XML with the
                    // SubscriptionID argument.
                    x = x.Replace("{SubscriptionID}", SubscriptionID);
                }
            }

            if (DataFrom.HasValue)
            {
                Studio.Patients.ForEach(p =>
                {
                    // Restores each patient's full list by IdAna, so the caller's object holds the
                    // same readings as before the call.
                    p.GlicemyDatas = backup[p.IdAna];                         
                });
            }

            return x;
        }

        /// <summary>
        /// Builds a new serializer on each call. An OutOfMemoryException, which a very large set of
        /// readings can cause, is rethrown as a plain Exception whose Italian message asks to retry
        /// with a smaller date range.
        /// </summary>
        public string GetXml(CenterData Center)
        {
            try
            {
                string x = String.Empty;

                DataContractSerializer ser = new DataContractSerializer(typeof(CenterData));
                using (StringWriter sw = new StringWriter())
                {
                    using (XmlTextWriter xw = new XmlTextWriter(sw))
                    {
                        xw.Formatting = Formatting.Indented;
                        ser.WriteObject(xw, Center);

                        x = sw.GetStringBuilder().ToString();
                    }
                }

                return x;
            }
            catch (OutOfMemoryException)
            {
                throw new Exception("Numero di misurazioni troppo grande. Ripetere l'operazione con un range di date inferiore.");
            }            
        }

        /// <summary>
        /// Closes the connection opened by the database constructor; after the parameterless
        /// constructor there is no connection and nothing happens.
        /// </summary>
        public void Dispose()
        {
            if (m_DataAccess != null)
                m_DataAccess.CloseConnection();
        }
    }
}
