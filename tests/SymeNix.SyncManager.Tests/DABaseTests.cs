/*
 * These xUnit tests exercise DABase against the SQL Server database that StandInFixture starts.
 * The "StandIn" collection shares that one database with the other test classes and runs them one
 * at a time. Each test creates a table with Run, then gets a DABase from Base with its query
 * already set. It binds parameters where needed and checks what the Execute methods,
 * GetTransaction, ResetIdentity and the two entity mappers return. No table is dropped, so every
 * test in this file uses its own table name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using SymeNix.SyncManager.MSMCommon.DataAccess;
using SymeNix.SyncManager.MSMCommon.Models;
using Xunit;

namespace SymeNix.SyncManager.Tests
{
    [Collection("StandIn")]
    public class DABaseTests
    {
        /// <summary>
        /// This class is the mapper target: GetAllEntities fills Id, Name and N from columns of the
        /// same name, and InsertAllEntities reads the properties named in its SqlFieldInfo list.
        /// </summary>
        public class Entity
        {
            public long Id { get; set; }
            public string Name { get; set; }
            public int N { get; set; }
        }

        private readonly StandInFixture m_StandIn;

        public DABaseTests(StandInFixture StandIn)
        {
            m_StandIn = StandIn;
        }

        /// <summary>
        /// Returns a SQL Server DABase whose Query is already set; the caller must dispose it.
        /// </summary>
        private DABase Base(string Query)
        {
            return new DABase(m_StandIn.ConnectionString, DBEngineType.SqlServer) { Query = Query };
        }

        private void Run(string Query)
        {
            // The DABase is disposed as soon as the statements have run.
            using (var db = Base(Query))
                db.ExecuteNoQuery();
        }

        [Fact]
        public void ExecuteReaderBindsTheSqlServerParameterOverloads()
        {
            Run("CREATE TABLE Bound (Name VARCHAR(50), Note VARCHAR(MAX), Amount DECIMAL(10,2), Day DATETIME, Flag BIT)");
            // 9000 characters is more than the 8000 a fixed VARCHAR can hold, so this round trip
            // shows that size -1 binds the parameter as VARCHAR(MAX).
            var note = new string('n', 9000);
            using (var db = Base("INSERT INTO Bound (Name, Note, Amount, Day, Flag) VALUES (@Name, @Note, @Amount, @Day, @Flag); SELECT * FROM Bound WHERE Name = @Name"))
            {
                db.AddParameter("@Name", SqlDbType.VarChar, 50, "first");
                db.AddParameter("@Note", SqlDbType.VarChar, -1, note);
                db.AddParameter("@Amount", SqlDbType.Decimal, 9, 10, 2, 12.34m);
                db.AddParameter("@Day", SqlDbType.DateTime, new DateTime(2024, 3, 10, 15, 30, 0));
                // The parameter is added without a value; SetParameterValue with null must then
                // reach the column as DBNull, which the last assert checks.
                db.AddParameter("@Flag", SqlDbType.Bit);
                db.SetParameterValue("@Flag", null);

                // The batch inserts and then selects, so the reader's first result set is the
                // SELECT, and it holds exactly one row.
                using (var reader = db.ExecuteReader())
                {
                    Assert.True(reader.Read());
                    Assert.Equal("first", reader["Name"]);
                    Assert.Equal(note, reader["Note"]);
                    Assert.Equal(12.34m, reader["Amount"]);
                    Assert.Equal(new DateTime(2024, 3, 10, 15, 30, 0), reader["Day"]);
                    Assert.Equal(DBNull.Value, reader["Flag"]);
                    Assert.False(reader.Read());
                }
            }
        }

        [Fact]
        public void ExecuteNoQueryReturnsTheRowCountAndClosesTheConnectionUnlessKeptOpen()
        {
            Run("CREATE TABLE Counted (N INT)");
            using (var db = Base("INSERT INTO Counted (N) VALUES (1); INSERT INTO Counted (N) VALUES (2)"))
            {
                // Two single-row inserts in one batch give 2, because the count is summed over the
                // statements.
                Assert.Equal(2, db.ExecuteNoQuery());
                Assert.Equal(ConnectionState.Closed, db.ConnectionState);

                db.MantainOpenConnection = true;
                db.Query = "UPDATE Counted SET N = 3";
                // The UPDATE touches both rows inserted above, so the count is 2 again; with
                // MantainOpenConnection set, the connection now stays open after the call.
                Assert.Equal(2, db.ExecuteNoQuery());
                Assert.Equal(ConnectionState.Open, db.ConnectionState);
            }
        }

        [Fact]
        public void ExecuteScalarAndExecuteRetValueReadTheFirstColumn()
        {
            using (var db = Base("SELECT 'x' AS A, 2 AS B"))
            {
                // ExecuteScalar returns the first column of the first row, which is 'x', not B's
                // value.
                Assert.Equal("x", db.ExecuteScalar());
                db.Query = "SELECT 7";
                Assert.Equal(7, db.ExecuteRetValue());
                db.Query = "SELECT 1 WHERE 1 = 0";
                // When the query returns no row, ExecuteRetValue gives 0.
                Assert.Equal(0, db.ExecuteRetValue());
            }
        }

        [Fact]
        public void ExecuteDataSetGivesTheRowsOrNoTable()
        {
            Run("CREATE TABLE Listed (N INT); INSERT INTO Listed (N) VALUES (1); INSERT INTO Listed (N) VALUES (2)");
            using (var db = Base("SELECT N FROM Listed ORDER BY N"))
            {
                var table = db.ExecuteDataSet().Tables.Cast<DataTable>().Single();
                Assert.Equal(new[] { 1, 2 }, table.Rows.Cast<DataRow>().Select(r => (int)r["N"]));

                db.Query = "UPDATE Listed SET N = N + 1";
                // A statement that returns no result set yields a DataSet with no tables, not a
                // DataSet with one empty table.
                Assert.Empty(db.ExecuteDataSet().Tables);
            }
        }

        [Fact]
        public void ASqlErrorReachesTheCallerAsSqlException()
        {
            using (var db = Base("SELECT * FROM Missing"))
            {
                // The error is not wrapped in ThrownException: the SqlException itself, naming the
                // table, reaches the caller.
                var error = Assert.Throws<SqlException>(() => db.ExecuteNoQuery());
                Assert.Contains("Missing", error.Message);
            }
        }

        [Fact]
        public void GetTransactionRollsBackOrCommits()
        {
            Run("CREATE TABLE Kept (N INT)");
            using (var db = Base("INSERT INTO Kept (N) VALUES (1)"))
            {
                // The connection is kept open so that both statements and both transactions run on
                // it; GetTransaction does not attach the transaction, so the test sets it on
                // Command itself.
                db.MantainOpenConnection = true;
                var transaction = db.GetTransaction("first");
                db.Command.Transaction = transaction;
                db.ExecuteNoQuery();
                // This rollback undoes the insert of 1, so the final SELECT finds only the 2
                // committed below.
                transaction.Rollback();

                transaction = db.GetTransaction("second");
                db.Command.Transaction = transaction;
                db.Query = "INSERT INTO Kept (N) VALUES (2)";
                db.ExecuteNoQuery();
                transaction.Commit();
            }
            using (var db = Base("SELECT N FROM Kept"))
                Assert.Equal(new[] { 2 }, db.ExecuteDataSet().Tables[0].Rows.Cast<DataRow>().Select(r => (int)r["N"]));
        }

        [Fact]
        public void ResetIdentityStartsTheKeysAgainAtOne()
        {
            // Deleting the rows does not reset the IDENTITY counter, so without ResetIdentity the
            // next key would be 3.
            Run("CREATE TABLE Numbered (Id BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY, N INT); INSERT INTO Numbered (N) VALUES (1); INSERT INTO Numbered (N) VALUES (2); DELETE FROM Numbered");
            using (var db = Base(string.Empty))
            {
                db.ResetIdentity("Numbered");
                db.Query = "INSERT INTO Numbered (N) VALUES (3); SELECT SCOPE_IDENTITY()";
                // SCOPE_IDENTITY returns the new key as a numeric value, and ExecuteRetValue turns
                // it into the int 1.
                Assert.Equal(1, db.ExecuteRetValue());
            }
        }

        [Fact]
        public void GetAllEntitiesSetsThePropertiesOfTheSameNameAndType()
        {
            Run("CREATE TABLE Entities (Id BIGINT NOT NULL PRIMARY KEY, Name VARCHAR(50), N INT); INSERT INTO Entities VALUES (1, 'one', 5); INSERT INTO Entities VALUES (2, 'two', 6)");
            using (var db = Base("SELECT Id, Name, N FROM Entities ORDER BY Id"))
            {
                // The reader from ExecuteReader is passed to GetAllEntities, which builds one
                // Entity per row in the reader's order.
                var entities = db.GetAllEntities<Entity>(db.ExecuteReader());

                Assert.Equal(new long[] { 1, 2 }, entities.Select(e => e.Id));
                Assert.Equal(new[] { "one", "two" }, entities.Select(e => e.Name));
                Assert.Equal(new[] { 5, 6 }, entities.Select(e => e.N));
            }
            // A BIGINT column, an Int64, for the Int32 property N, or no column for N at all, throws.
            using (var db = Base("SELECT Id, Name, Id AS N FROM Entities"))
                Assert.Throws<ArgumentException>(() => db.GetAllEntities<Entity>(db.ExecuteReader()));
            using (var db = Base("SELECT Id, Name FROM Entities"))
                Assert.Throws<IndexOutOfRangeException>(() => db.GetAllEntities<Entity>(db.ExecuteReader()));
        }

        [Fact]
        public void InsertAllEntitiesCountsInsertsUpdatesAndErrors()
        {
            Run("CREATE TABLE Upserted (Id BIGINT NOT NULL PRIMARY KEY, Name VARCHAR(50) NOT NULL)");
            // A positive value for an insert, a negative one for an update.
            using (var db = Base("UPDATE Upserted SET Name = @Name WHERE Id = @Id; INSERT INTO Upserted (Id, Name) SELECT @Id, @Name WHERE @@ROWCOUNT = 0; SELECT CASE WHEN @@ROWCOUNT = 1 THEN 1 ELSE -1 END"))
            {
                // These parameters are declared once without values; for each entity they are
                // filled from the properties named in fields.
                db.AddParameter("@Id", SqlDbType.BigInt);
                db.AddParameter("@Name", SqlDbType.VarChar, 50, null);
                var fields = new List<SqlFieldInfo> { new SqlFieldInfo { Name = "Id" }, new SqlFieldInfo { Name = "Name" } };

                // Trace: Id 1 "one" is inserted, Id 2 with a null Name fails the NOT NULL column,
                // and Id 1 "uno" updates the first row. That gives 1 insert, 1 update and 1 error,
                // and Continue lets the third entity run after the failure.
                var goneOn = db.InsertAllEntities(fields, new List<Entity> { new Entity { Id = 1, Name = "one" }, new Entity { Id = 2 }, new Entity { Id = 1, Name = "uno" } }, eOnError.Continue);
                Assert.Equal(new[] { 1, 1, 1 }, new[] { goneOn.TotalInsert, goneOn.TotalUpdate, goneOn.TotalErrors });
                // The error's Details hold the failing entity in a JSON-like form that contains
                // "Id":2.
                Assert.Contains("\"Id\":2", goneOn.Errors.Single().Details);

                var stopped = db.InsertAllEntities(fields, new List<Entity> { new Entity { Id = 3 }, new Entity { Id = 4, Name = "four" } }, eOnError.Stop);
                // With Stop, the first entity (Id 3 without a Name) fails and Id 4 is never tried,
                // so nothing is inserted.
                Assert.Equal(new[] { 0, 0, 1 }, new[] { stopped.TotalInsert, stopped.TotalUpdate, stopped.TotalErrors });
            }
        }
    }
}
