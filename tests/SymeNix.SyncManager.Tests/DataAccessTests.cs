/*
 * These tests cover the DAL classes for TaskConditions and TypesMapping, plus the static
 * TypeMappingLoader, on the database shared by the "StandIn" collection. Every test first empties
 * its table through Empty, because rows left by other tests would change the counts and lookups.
 */
using System.Collections.Generic;
using System.Linq;
using SymeNix.SyncManager.MSMCommon.Business;
using SymeNix.SyncManager.MSMCommon.DataAccess;
using SymeNix.SyncManager.MSMCommon.Models;
using Xunit;

namespace SymeNix.SyncManager.Tests
{
    [Collection("StandIn")]
    public class DataAccessTests
    {
        private readonly StandInFixture m_StandIn;

        public DataAccessTests(StandInFixture StandIn)
        {
            m_StandIn = StandIn;
        }

        /// <summary>
        /// Empty runs a DELETE through the DAL's own DABase, so it needs no connection of its own.
        /// </summary>
        private static void Empty(DABase Dal, string Table)
        {
            Dal.Query = "DELETE FROM " + Table;
            Dal.ExecuteNoQuery();
        }

        [Fact]
        public void TaskConditionsAreInsertedReadUpdatedAndDeleted()
        {
            var dal = new DAL_TaskConditions(m_StandIn.ConnectionString);
            Empty(dal, "TaskConditions");
            // An empty table gives null, not an empty list.
            Assert.Null(dal.SelectTaskConditionsAll());

            var id = dal.InsertTaskConditions(7, "A", "B", (short)ConditionsTypes.Mayor);
            var read = dal.SelectTaskConditionsByPK(id);
            // Condition holds the position of the value in ConditionsTypes, so Mayor reads back as
            // 4.
            Assert.Equal(new object[] { 7L, "A", "B", (short)4 }, new object[] { read.ID_Task, read.SourceField, read.DestinationField, read.Condition });

            var other = dal.InsertTaskConditions(8, "A", "B", 0);
            // Keys are generated by the database, and a later insert gets a larger one.
            Assert.True(other > id);
            Assert.Equal(new long[] { id }, dal.SelectTaskConditionsByFilters(7, null, null, null).Select(c => c.ID_TaskCondition));
            // Rows (7, A, B) and (8, A, B) repeat nothing, so the check gives 0. The row added
            // next repeats ID_Task 7, SourceField A and DestinationField B, which makes it 1 even
            // though its Condition differs.
            Assert.Equal(0, dal.SelectTaskConditionsCheckUnique());
            dal.InsertTaskConditions(new TaskConditions { ID_Task = 7, SourceField = "A", DestinationField = "B", Condition = 2 });
            Assert.Equal(1, dal.SelectTaskConditionsCheckUnique());

            // Update and Delete both return the number of rows affected, which is 1 for an
            // existing key.
            Assert.Equal(1, dal.UpdateTaskConditions(id, 9, "C", "D", 1));
            Assert.Equal("C", dal.SelectTaskConditionsByPK(id).SourceField);
            Assert.Equal(1, dal.DeleteTaskConditions(id));
            Assert.Null(dal.SelectTaskConditionsByPK(id));
        }

        [Fact]
        public void TypesMappingKeepsItsNullTextColumns()
        {
            var dal = new DAL_TypesMapping(m_StandIn.ConnectionString);
            Empty(dal, "TypesMapping");
            Assert.Null(dal.SelectTypesMappingAll());

            // Null text arguments are stored as NULL and read back as null, not as empty strings.
            var id = dal.InsertTypesMapping("System.String", null, "VARCHAR", null);
            var read = dal.SelectTypesMappingByPK(id);
            Assert.Equal("VARCHAR", read.SQLType);
            Assert.Null(read.NullableCLRType);
            Assert.Null(read.ORACLEType);
            // Null filter arguments are not applied, so only SQLType VARCHAR narrows the result.
            Assert.Equal(new long[] { id }, dal.SelectTypesMappingByFilters(null, null, "VARCHAR", null).Select(t => t.ID_TypeMapping));

            Assert.Equal(1, dal.UpdateTypesMapping(id, "System.String", null, "NVARCHAR", "NVARCHAR2"));
            Assert.Equal("NVARCHAR2", dal.SelectTypesMappingAll().Single().ORACLEType);
            Assert.Equal(1, dal.DeleteTypesMapping(id));
            Assert.Null(dal.SelectTypesMappingByPK(id));
        }

        [Fact]
        public void TypeMappingLoaderReadsTheDatabaseOnceAndCanBeReplaced()
        {
            var dal = new DAL_TypesMapping(m_StandIn.ConnectionString);
            Empty(dal, "TypesMapping");
            dal.InsertTypesMapping("System.Int32", "System.Nullable`1[System.Int32]", "INT", "NUMBER(10)");
            dal.InsertTypesMapping("System.String", null, "VARCHAR", "VARCHAR2");

            // The first use of Types fills it from the TypesMapping table, so it holds the two
            // rows inserted just above.
            Assert.Equal(2, TypeMappingLoader.Types.Count);
            Assert.Equal("System.Int32", TypeMappingLoader.GetMapping("int", DBEngineType.SqlServer).CLRType);
            // The lookup ignores case, and the engine type chooses the column to match: "Varchar2"
            // is matched against ORACLEType.
            Assert.Equal("System.String", TypeMappingLoader.GetMapping("Varchar2", DBEngineType.Oracle).CLRType);
            // A type name with no mapping gives null.
            Assert.Null(TypeMappingLoader.GetMapping("xml", DBEngineType.SqlServer));

            // LoadMappings replaces the whole set rather than adding to it, so afterwards only the
            // Guid mapping remains.
            TypeMappingLoader.LoadMappings(new List<TypesMapping> { new TypesMapping { CLRType = "System.Guid", SQLType = "UNIQUEIDENTIFIER", ORACLEType = "RAW(16)" } });
            Assert.Equal("System.Guid", TypeMappingLoader.Types.Single().CLRType);
        }
    }
}
