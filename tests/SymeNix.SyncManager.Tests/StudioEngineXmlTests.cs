/*
 * Checks StudioEngine.GetXml in two forms. For a studio, the sample data gains a reading older
 * than the cutoff, and XPath over the output confirms three things: only later readings are
 * written, the studio's own lists keep their size, and the subscription ID fills its placeholder.
 * For a center, the XML is read back with DataContractSerializer and its fields are compared.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using SymeNix.SyncManager.StudioService.Data;
using Xunit;

namespace SymeNix.SyncManager.Tests
{
    public class StudioEngineXmlTests
    {
        [Fact]
        public void GetXmlOfStudioLeavesOutEarlierReadingsAndWritesTheSubscription()
        {
            var engine = new StudioEngine();
            var studio = engine.ExtractTestData("ST1");
            var from = new DateTime(2020, 1, 1);
            // A reading one day before the cutoff ensures at least one reading must be dropped,
            // whatever dates the sample data holds.
            studio.Patients[0].GlicemyDatas.Insert(0, new GlicemyData { Date = from.AddDays(-1), Value = 99 });
            // Taken before GetXml so the check below shows that filtering does not remove readings
            // from the studio object itself.
            var counts = studio.Patients.Select(p => p.GlicemyDatas.Count).ToList();

            var xml = engine.GetXml(studio, from, "SUB-1");

            var doc = new XmlDocument();
            doc.LoadXml(xml);
            var ns = new XmlNamespaceManager(doc.NameTable);
            // The prefix is needed because XPath cannot match names in a default namespace without
            // one.
            ns.AddNamespace("s", "http://syncservice.example/SyncService");
            // Unspecified mode parses the dates without time-zone conversion, so they compare
            // directly with the local cutoff.
            var dates = doc.SelectNodes("//s:GlicemyData/s:Date", ns).Cast<XmlNode>().Select(n => XmlConvert.ToDateTime(n.InnerText, XmlDateTimeSerializationMode.Unspecified)).ToList();
            Assert.All(dates, d => Assert.True(d >= from));
            // The expected count sums readings dated at or after the cutoff, so the inserted
            // reading, one day early, is excluded.
            Assert.Equal(studio.Patients.Sum(p => p.GlicemyDatas.Count(g => g.Date >= from)), dates.Count);
            Assert.Equal(counts, studio.Patients.Select(p => p.GlicemyDatas.Count).ToList());
            Assert.Equal("SUB-1", doc.SelectSingleNode("//s:SubscriptionID", ns).InnerText);
            Assert.DoesNotContain("{SubscriptionID}", xml);
        }

        [Fact]
        public void GetXmlOfCenterReadsBack()
        {
            var center = new CenterData
            {
                SendTimeStamp = new DateTime(2024, 5, 1, 10, 0, 0),
                Patients = new List<PatientData>
                {
                    new PatientData
                    {
                        PatientCode = "7", CodiceAMD = "AMD1", Gender = Gender.Female, YearOfBirth = 1970,
                        MealSettings = new List<MealSetting> { new MealSetting { MealType = MealTypes.PreLunch, StartTime = TimeSpan.FromMinutes(720), EndTime = TimeSpan.FromMinutes(780) } },
                        GlicemyDatas = new List<GlicemyData> { new GlicemyData { Date = new DateTime(2024, 4, 30, 8, 0, 0), Value = 110, Tag = Tags.PreBreakfast } }
                    }
                }
            };

            var xml = new StudioEngine().GetXml(center);

            // Reading back with DataContractSerializer shows the output is valid data-contract XML
            // for CenterData.
            var read = (CenterData)new DataContractSerializer(typeof(CenterData)).ReadObject(XmlReader.Create(new StringReader(xml)));
            var patient = read.Patients.Single();
            Assert.Equal("AMD1", patient.CodiceAMD);
            Assert.Equal(Gender.Female, patient.Gender);
            Assert.Equal(MealTypes.PreLunch, patient.MealSettings.Single().MealType);
            // 780 minutes is 13:00, which checks that the TimeSpan survives the round trip.
            Assert.Equal(TimeSpan.FromMinutes(780), patient.MealSettings.Single().EndTime);
            Assert.Equal(Tags.PreBreakfast, patient.GlicemyDatas.Single().Tag);
            Assert.Equal(110, patient.GlicemyDatas.Single().Value);
        }
    }
}
