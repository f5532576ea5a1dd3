/*
 * These tests check StudioEngine's two extraction paths, ExtractFromCenter by centre id and
 * Extract by studio code, against the rows in the shared database. MainWindowQueries reads the SQL
 * Server SetQuery calls straight out of MainWindow.xaml.cs, so the tests run exactly the query
 * texts the export window sets. Engine registers one query set on a fresh StudioEngine. Each test
 * checks patients, targets, meal settings and readings. It also runs a meal-setting query with the
 * Bedtime column removed, which must still finish within 20 seconds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using SymeNix.SyncManager.MSMCommon.DataAccess;
using SymeNix.SyncManager.StudioService.Data;
using Xunit;

namespace SymeNix.SyncManager.Tests
{
    [Collection("StandIn")]
    public class StudioEngineExtractTests
    {
        private readonly StandInFixture m_StandIn;

        public StudioEngineExtractTests(StandInFixture StandIn)
        {
            m_StandIn = StandIn;
        }

        /// <summary>
        /// The very query texts that MainWindow.GetFromDb sets for SQL Server, read from its source.
        /// </summary>
        private static Dictionary<string, string> MainWindowQueries()
        {
            var source = File.ReadAllText(StandInFixture.RootPath("SymeNix.SyncManager.GlicemyExport/src/MainWindow.xaml.cs"));
            // The SQL Server block runs from the first "DBEngineType.SqlServer" to the next
            // "DBEngineType.Oracle"; if either text is absent, IndexOf returns -1 and Substring
            // throws.
            var start = source.IndexOf("DBEngineType.SqlServer");
            var sqlServer = source.Substring(start, source.IndexOf("DBEngineType.Oracle", start) - start);
            // The pattern captures each SetQuery("Name", "text") pair; a query text containing a
            // double quote would not match, and a repeated name makes ToDictionary throw.
            return Regex.Matches(sqlServer, "SetQuery\\(\"(\\w+)\", \"([^\"]*)\"\\)").Cast<Match>().ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value);
        }

        private StudioEngine Engine(Dictionary<string, string> Queries)
        {
            // Each call returns a new engine, so queries set for one extraction do not carry over;
            // the caller disposes it.
            var engine = new StudioEngine(m_StandIn.ConnectionString, DBEngineType.SqlServer);
            foreach (var query in Queries)
                engine.SetQuery(query.Key, query.Value);
            return engine;
        }

        [Fact]
        public async Task ExtractFromCenterReadsOneCentreOrAllWithMainWindowsQueries()
        {
            var from = new DateTime(2024, 3, 1);
            var to = new DateTime(2024, 3, 31);
            CenterData nord, all;
            using (var engine = Engine(MainWindowQueries()))
                nord = engine.ExtractFromCenter(1, from, to);
            using (var engine = Engine(MainWindowQueries()))
                all = engine.ExtractFromCenter(-1, from, to);

            Assert.Equal(new[] { "10", "11" }, nord.Patients.Select(p => p.PatientCode).OrderBy(c => c));
            var p10 = nord.Patients.Single(p => p.IdAna == 10);
            var p11 = nord.Patients.Single(p => p.IdAna == 11);
            Assert.Equal(new object[] { Gender.Male, 1950, "AMD-N01", "Centro Nord" }, new object[] { p10.Gender, p10.YearOfBirth, p10.CodiceAMD, p10.CenterName });
            Assert.Equal(Gender.Female, p11.Gender);
            // Patient 10 has targets of its own, patient 11 takes those of IdAna 0.
            Assert.Equal(new[] { 80, 120, 100, 160 }, new[] { p10.MinValuePreMeal, p10.MaxValuePreMeal, p10.MinValuePostMeal, p10.MaxValuePostMeal });
            Assert.Equal(new[] { 70, 130, 90, 180 }, new[] { p11.MinValuePreMeal, p11.MaxValuePreMeal, p11.MinValuePostMeal, p11.MaxValuePostMeal });

            // The latest meal-setting row, its NULL slots skipped: each setting ends where the next begins.
            Assert.Equal(new[] { MealTypes.Night, MealTypes.PreBreakfast, MealTypes.PostBreakfast, MealTypes.PreLunch, MealTypes.PostLunch, MealTypes.PreDinner, MealTypes.PostDinner, MealTypes.Bedtime },
                p10.MealSettings.Select(m => m.MealType).ToArray());
            // Trace: each StartTime is the slot's time in minutes (450 is 07:30), and each EndTime
            // is the next slot's start. Bedtime at 1350 ends at 0, which is where Night begins.
            Assert.Equal(new[] { 0, 450, 510, 750, 810, 1170, 1230, 1350 }, p10.MealSettings.Select(m => (int)m.StartTime.TotalMinutes));
            Assert.Equal(new[] { 450, 510, 750, 810, 1170, 1230, 1350, 0 }, p10.MealSettings.Select(m => (int)m.EndTime.TotalMinutes));
            // Patient 11 has no meal-setting row, so its list is empty rather than null.
            Assert.Empty(p11.MealSettings);

            // Readings inside the range only, code 9 left out, Tag = code - 1.
            Assert.Equal(new[] { 95, 160 }, p10.GlicemyDatas.OrderBy(g => g.Date).Select(g => g.Value));
            Assert.Equal(new[] { Tags.PreBreakfast, Tags.PostBreakfast }, p10.GlicemyDatas.OrderBy(g => g.Date).Select(g => g.Tag).ToArray());
            Assert.Equal(Tags.Bedtime, p11.GlicemyDatas.Single().Tag);

            Assert.Equal(3, all.Patients.Count);
            var p20 = all.Patients.Single(p => p.IdAna == 20);
            // CodiceAMD comes back as an empty string, not as null.
            Assert.Equal(new object[] { Gender.NotAvailable, string.Empty, "Centro Sud" }, new object[] { p20.Gender, p20.CodiceAMD, p20.CenterName });
            Assert.Equal(11, p20.MealSettings.Count);
            Assert.Equal(Tags.Night, p20.GlicemyDatas.Single().Tag);

            // A meal-setting query without the Bedtime column still ends; PostDinner, which ends there, is dropped.
            var noBedtime = MainWindowQueries();
            noBedtime["MealSetting"] = noBedtime["MealSetting"].Replace(" ,Pasto8 AS Bedtime", string.Empty);
            // The extraction runs on a task raced against a 20-second delay, so a loop that never
            // ends fails the test instead of hanging the run.
            var extraction = Task.Run(() => { using (var engine = Engine(noBedtime)) return engine.ExtractFromCenter(1, from, to); });
            Assert.Same(extraction, await Task.WhenAny(extraction, Task.Delay(TimeSpan.FromSeconds(20))));
            // Without the Bedtime column, both Bedtime and PostDinner (which ended at Bedtime) are
            // gone, so 8 settings become 6.
            Assert.Equal(6, (await extraction).Patients.Single(p => p.IdAna == 10).MealSettings.Count);
        }

        [Fact]
        public async Task ExtractFindsTheStudioByItsCodeAndTakesWholeDays()
        {
            // Extract works per studio: the StudioData query turns a CodiceAMD into IdStudio, and
            // the centre queries are reused with @IdCentro renamed to @IdStudio.
            var centre = MainWindowQueries();
            var queries = new Dictionary<string, string>
            {
                { "StudioData", "SELECT IdCentro AS IdStudio, CodiceAMD AS StudioCode FROM Centri WHERE CodiceAMD = @StudioCode" },
                { "PatientData", centre["PatientData"].Replace("@IdCentro", "@IdStudio") },
                { "MealSetting", centre["MealSetting"].Replace("@IdCentro", "@IdStudio") },
                { "GlicemyData", "SELECT IdAna, Data AS [Date], Valore AS Value, IDDato AS Tag FROM AutocontrolloDati WHERE IdAna IN (SELECT IdAna FROM AnagDati WHERE IdCentro = @IdStudio)" }
            };
            StudioData whole, days;
            using (var engine = Engine(queries))
                whole = engine.Extract("AMD-N01");
            // Only the dated extraction needs @DateFrom and @DateTo in the readings query; the
            // first extraction runs without them.
            queries["GlicemyData"] += " AND Data >= @DateFrom AND Data <= @DateTo";
            using (var engine = Engine(queries))
                days = engine.Extract("AMD-N01", new DateTime(2024, 3, 5, 15, 0, 0), new DateTime(2024, 3, 6, 9, 0, 0));

            // IdStudio and StudioCode come from the aliases in the StudioData query.
            Assert.Equal(new object[] { 1, "AMD-N01" }, new object[] { whole.IdStudio, whole.StudioCode });
            Assert.Equal(new[] { 10, 11 }, whole.Patients.Select(p => p.IdAna).OrderBy(i => i));
            // This GlicemyData query filters neither dates nor codes, so all 5 of patient 10's
            // readings are read.
            Assert.Equal(5, whole.Patients.Single(p => p.IdAna == 10).GlicemyDatas.Count);
            Assert.Equal(130, whole.Patients.Single(p => p.IdAna == 11).GlicemyDatas.Single().Value);
            Assert.Equal(8, whole.Patients.Single(p => p.IdAna == 10).MealSettings.Count);

            // From the start of 5 March to the end of 6 March, whatever the hours given.
            Assert.Equal(new[] { 95, 160, 140 }, days.Patients.Single(p => p.IdAna == 10).GlicemyDatas.OrderBy(g => g.Date).Select(g => g.Value));
            // Patient 11's only reading, 130, falls outside 5 to 6 March.
            Assert.Empty(days.Patients.Single(p => p.IdAna == 11).GlicemyDatas);

            // The same for a studio's meal settings without the Bedtime column.
            queries["MealSetting"] = queries["MealSetting"].Replace(" ,Pasto8 AS Bedtime", string.Empty);
            // Here the dates are plain midnights, and the same 20-second race guards against an
            // extraction that never ends.
            var extraction = Task.Run(() => { using (var engine = Engine(queries)) return engine.Extract("AMD-N01", new DateTime(2024, 3, 5), new DateTime(2024, 3, 6)); });
            Assert.Same(extraction, await Task.WhenAny(extraction, Task.Delay(TimeSpan.FromSeconds(20))));
            Assert.Equal(6, (await extraction).Patients.Single(p => p.IdAna == 10).MealSettings.Count);
        }
    }
}
