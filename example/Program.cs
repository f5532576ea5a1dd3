using System;
using SymeNix.SyncManager.MSMCommon.Business;
using SymeNix.SyncManager.MSMCommon.DataAccess;
using SymeNix.SyncManager.StudioService.Data;

namespace SymeNix.SyncManager.Example
{
    /// <summary>
    /// Example of the two libraries against a SQL Server database (or the stand-in in stubs/sqlserver)
    /// holding the clinic tables and MSMCommon's schema; its only argument is the connection string.
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            var connectionString = args[0];

            // 1. All centres (-1) for a date range, with the queries GlicemyExport's MainWindow sets
            //    for SQL Server, written as the XML of StudioEngine.GetXml.
            using (var engine = new StudioEngine(connectionString, DBEngineType.SqlServer))
            {
                engine.SetQuery("CenterData", "SELECT IdCentro, Descrizione as Descrizione, CodiceAMD FROM Centri WHERE IdCentro = COALESCE(@IdCentro,IdCentro)");
                engine.SetQuery("PatientData", "SELECT AnagDati.IdAna, AnagDati.IdAna AS PatientCode, YEAR(DDN) AS YearOfBirth, Sesso AS Gender, Centri.Descrizione AS CenterName,Centri.CodiceAMD, COALESCE(AT.Target1,ATD.Target1) AS MinValuePreMeal, COALESCE(AT.Target2,ATD.Target2) AS MaxValuePreMeal, COALESCE(AT.Target3,ATD.Target3) AS MinValuePostMeal, COALESCE(AT.Target4,ATD.Target4) AS MaxValuePostMeal FROM AnagDati INNER JOIN Centri ON Centri.IdCentro = AnagDati.IdCentro LEFT JOIN AutocontrolloTarget AS AT ON AnagDati.IdAna = AT.IdAna LEFT JOIN AutocontrolloTarget AS ATD ON ATD.IdAna = 0 WHERE Centri.IdCentro = COALESCE(@IdCentro,Centri.IdCentro)");
                engine.SetQuery("MealSetting", "SELECT AutoControlloOrariPasti.IdAna, Pasto0 AS Night ,Pasto1 AS Sunrise ,Pasto2 AS PreBreakfast ,Pasto10 AS PostBreakfast ,Pasto3 AS MorningSnack ,Pasto4 AS PreLunch ,Pasto11 AS PostLunch ,Pasto5 AS AfternoonSnack ,Pasto6 AS PreDinner ,Pasto7 AS PostDinner ,Pasto8 AS Bedtime ,Pasto9 AS Night FROM AutoControlloOrariPasti INNER JOIN AnagDati ON AutoControlloOrariPasti.IdAna = AnagDati.IdAna INNER JOIN (SELECT IdAna,Max(DATA) AS Data FROM AutoControlloOrariPasti Group By IdAna) AS FT ON AutoControlloOrariPasti.IdAna = FT.IdAna AND AutoControlloOrariPasti.Data = FT.Data WHERE AnagDati.IdCentro = COALESCE(@IdCentro,AnagDati.IdCentro)");
                engine.SetQuery("GlicemyData", "SELECT AutocontrolloDati.IdAna, Data AS [Date],Valore AS Value,IDDato AS Tag FROM AutocontrolloDati INNER JOIN AnagDati ON AutocontrolloDati.IdAna = AnagDati.IdAna WHERE AnagDati.IdCentro = COALESCE(@IdCentro,AnagDati.IdCentro) AND IDDato IN (1,2,3,4,5,6,7,8,10,11) AND AutocontrolloDati.Data >= @FromDate AND AutocontrolloDati.Data <= @ToDate");

                var centres = engine.ExtractFromCenter(-1, new DateTime(2024, 3, 1), new DateTime(2024, 3, 31));
                Console.WriteLine(engine.GetXml(centres));
            }

            // 2. One type mapping inserted, TypeMappingLoader loaded from the table, and the mapping
            //    of that SQL Server type read back.
            var dal = new DAL_TypesMapping(connectionString);
            dal.InsertTypesMapping("System.DateTime", "System.Nullable`1[System.DateTime]", "DATETIME", "DATE");
            TypeMappingLoader.LoadMappings(dal.SelectTypesMappingAll());

            var mapping = TypeMappingLoader.GetMapping("datetime", DBEngineType.SqlServer);
            Console.WriteLine("DATETIME -> CLR {0}, nullable {1}, Oracle {2}", mapping.CLRType, mapping.NullableCLRType, mapping.ORACLEType);
        }
    }
}
