/*
 * Wraps one ADO.NET connection and one command for SQL Server or Oracle, picked by the engine type
 * given to the constructor, so callers set Query and CommandType, add parameters, then call one
 * execute method. ExecuteNoQuery, ExecuteScalar and ExecuteRetValue open the connection on demand
 * and close it afterwards unless MantainOpenConnection is set. ExecuteReader leaves the connection
 * open and keeps the reader in a field until the next reader, CloseConnection or Dispose ends it.
 * SqlException, and OracleException outside ExecuteReader, pass through unchanged, while other
 * failures are mostly wrapped in ThrownException with the connection string or command text.
 * Reflection helpers copy reader columns into properties by name, and InsertAllEntities reruns one
 * prepared command per entity, refilling its named parameters and tallying outcomes.
 */
using SymeNix.SyncManager.MSMCommon.Models;
using SymeNix.SyncManager.MSMCommon.Utility;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OracleClient;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace SymeNix.SyncManager.MSMCommon.DataAccess
{
    /// <summary>
    /// Each instance owns one connection, one command bound to it and at most one open reader. The
    /// command is reused across executions, so its text and parameters persist until they are
    /// changed or ClearCommandParameters is called.
    /// </summary>
    public class DABase : IDisposable
    {
        /// <summary>
        /// Created by the constructor for the chosen engine and opened on demand by the execute
        /// methods and OpenConnection.
        /// </summary>
        private DbConnection m_Connection;
        private DbCommand m_Command;
        /// <summary>
        /// Holds the latest reader from ExecuteReader so that the next ExecuteReader call and
        /// Dispose can close it.
        /// </summary>
        private DbDataReader m_Reader;
        /// <summary>
        /// Defaults to false, so the non-reader execute methods close the connection after each
        /// call. Closing a connection rolls back a pending local transaction, so this must stay
        /// true while a transaction from GetTransaction is in use.
        /// </summary>
        private bool m_MantainOpenConnection;

        public string ConnectionString
        {
            // Reads from whichever connection object is current, so it reflects a replacement made
            // through the Connection setter.
            get { return m_Connection.ConnectionString; }
            set
            {
                m_Connection.ConnectionString = value;
                if (this.Connection != null)
                    this.Connection.ConnectionString = value;
            }
        }

        /// <summary>
        /// Maps straight onto the shared command's text; setting a new query does not remove
        /// parameters added for the previous one.
        /// </summary>
        public string Query
        {
            get
            {
                return m_Command.CommandText;
            }
            set
            {
                m_Command.CommandText = value;
            }
        }

        /// <summary>
        /// The constructor starts every command as Text; set StoredProcedure here before executing
        /// a procedure name.
        /// </summary>
        public CommandType CommandType
        {
            get
            {
                return m_Command.CommandType;
            }
            set
            {
                m_Command.CommandType = value;
            }
        }

        public ConnectionState ConnectionState
        {
            get { return m_Connection.State; }
        }

        public DbConnection Connection
        {
            get
            {
                return m_Connection;
            }
            // Replacing the connection does not rebind Command, which keeps the connection it was
            // created with.
            set
            {
                m_Connection = value;
            }
        }

        public DbCommand Command
        {
            get
            {
                return m_Command;
            }
            set
            {
                m_Command = value;
            }
        }

        public DbDataReader Reader
        {
            get
            {
                return m_Reader;
            }
            set
            {
                m_Reader = value;
            }
        }

        /// <summary>
        /// Fixed at construction; the engine-specific branches for casts, adapters and parameter
        /// prefixes all test this value.
        /// </summary>
        public DBEngineType DBEngineType { get; private set; }

        /// <summary>
        /// Informa se a Connection que depende DAL deve ser mantida aberta após execuções do comando. Não altera nada em relação a Reader.
        /// </summary>
        public bool MantainOpenConnection
        {
            get
            {
                return m_MantainOpenConnection;
            }
            set
            {
                m_MantainOpenConnection = value;
            }
        }

        /// <summary>
        /// Returns a transaction on the instance's connection. It is not attached to Command, and
        /// SqlClient rejects a command run on a connection with a pending local transaction unless
        /// Command.Transaction is set to it.
        /// </summary>
        public DbTransaction GetTransaction(String Name)
        {
            // BeginTransaction needs an open connection, so the connection is opened first.
            OpenConnection();
            if (this.DBEngineType == DBEngineType.SqlServer)
            {
                // Only the SQL Server call passes Name; the Oracle branch ignores it.
                return ((SqlConnection)m_Connection).BeginTransaction(Name);
            }
            else if (this.DBEngineType == DBEngineType.Oracle)
            {
                return ((OracleConnection)m_Connection).BeginTransaction();
            }
            // Any other engine gets null, although the connection has already been opened above.
            return null;
        }

        /// <summary>
        /// For an engine other than SqlServer or Oracle, neither connection nor command is created, so
        /// later calls fail on the null command or connection.
        /// </summary>
        public DABase(string ConnectionString, DBEngineType DbType)
        {
            this.DBEngineType = DbType;
            try
            {
                if (this.DBEngineType == DBEngineType.SqlServer)
                {
                    Connection = new SqlConnection(ConnectionString);
                    // The command starts with empty text, bound to the new connection; callers
                    // must set Query before executing.
                    Command = new SqlCommand(string.Empty, (SqlConnection)Connection);
                    Command.CommandType = CommandType.Text;
                }
                else if (this.DBEngineType == DBEngineType.Oracle)
                {
                    Connection = new OracleConnection(ConnectionString);
                    Command = new OracleCommand(string.Empty, (OracleConnection)Connection);
                    Command.CommandType = CommandType.Text;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns a live reader over the command's results. The connection stays open afterwards
        /// whatever MantainOpenConnection says, because the reader needs it.
        /// </summary>
        public DbDataReader ExecuteReader()
        {
            try
            {
                if (Command == null)
                    throw new Exception(SymeNix.SyncManager.MSMCommon.Properties.Resources.DABASE0001);


                try
                {
                    // Opens only when not already open, so a connection kept open for a
                    // transaction or by MantainOpenConnection is reused.
                    if (this.m_Connection.State != System.Data.ConnectionState.Open)
                        this.m_Connection.Open();
                }
                catch (Exception ex)
                {
                    // An open failure carries the connection string as extra context in the
                    // ThrownException.
                    throw new ThrownException(ex.Message, ex, this.m_Connection.ConnectionString);
                }

                // A connection without multiple active result sets allows one open reader, so the
                // previous one is closed before the new command runs; anyone still holding that
                // earlier reader can no longer read from it.
                if (m_Reader != null)
                    m_Reader.Close();
                try
                {
                    // Only SqlException passes through unchanged here; an OracleException falls to
                    // the general catch and comes back wrapped in a ThrownException.
                    m_Reader = Command.ExecuteReader();
                }
                catch (SqlException Ex)
                {
                    throw GetSqlException(Ex);
                }
                catch (Exception ex)
                {
                    throw new ThrownException(ex.Message, ex);
                }

                return m_Reader;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Buffers every result set of the command into a DataSet, one table per set returned.
        /// </summary>
        public DataSet ExecuteDataSet()
        {
            try
            {
                if (Command == null)
                    throw new Exception(SymeNix.SyncManager.MSMCommon.Properties.Resources.DABASE0001);

                DbDataAdapter Adapter = null;
                // Any engine that is not SqlServer takes the Oracle branch, and the cast fails if the
                // command is not an OracleCommand.
                if (this.DBEngineType == DBEngineType.SqlServer)
                    Adapter = new SqlDataAdapter((SqlCommand)Command);
                else
                    Adapter = new OracleDataAdapter((OracleCommand)Command);

                DataSet Ds = new DataSet();
                try
                {
                    // The adapter opens a closed connection for the fill and closes it again, and
                    // it leaves an already open connection open. That is why this method has no
                    // explicit open or close.
                    Adapter.Fill(Ds);
                }
                catch (SqlException Ex)
                {
                    throw GetSqlException(Ex);
                }
                catch (OracleException Ex)
                {
                    throw GetOracleException(Ex);
                }
                catch (Exception ex)
                {
                    throw new ThrownException(ex.Message, ex);
                }

                // A batch that returns no result set fills no tables; either branch hands back a
                // non-null, table-less DataSet in that case.
                if (Ds.Tables.Count != 0)
                    return Ds;
                else
                    return new DataSet();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns ExecuteNonQuery's rows-affected count; for statements that affect no rows,
        /// SqlClient returns -1.
        /// </summary>
        public int ExecuteNoQuery()
        {
            try
            {
                if (Command == null)
                    throw new Exception(SymeNix.SyncManager.MSMCommon.Properties.Resources.DABASE0001);
                try
                {
                    if (this.m_Connection.State != System.Data.ConnectionState.Open)
                        this.m_Connection.Open();
                }
                catch (Exception ex)
                {
                    throw new ThrownException(ex.Message, ex, this.m_Connection.ConnectionString);
                }

                int ReturnValue;
                try
                {
                    ReturnValue = Command.ExecuteNonQuery();
                }
                catch (SqlException Ex)
                {
                    throw GetSqlException(Ex);
                }
                catch (OracleException Ex)
                {
                    throw GetOracleException(Ex);
                }
                catch (Exception ex)
                {
                    // Failures that are neither SqlException nor OracleException are wrapped with
                    // the command text as context.
                    throw new ThrownException(ex.Message, ex, this.m_Command.CommandText);
                }

                // The connection is closed only after a successful run, and only when it is not
                // being held open.
                if (!m_MantainOpenConnection)
                    m_Connection.Close();

                return ReturnValue;
            }
            catch (Exception)
            {
                // On any failure the connection is also closed unless it is being held open, so an
                // error does not leave it open between calls.
                if (Connection.State == ConnectionState.Open && !this.MantainOpenConnection)
                    Connection.Close();

                throw;
            }
        }

        /// <summary>
        /// Returns the first column of the first row: null when no rows come back, and DBNull.Value
        /// when that cell is SQL NULL.
        /// </summary>
        public object ExecuteScalar()
        {
            try
            {
                if (Command == null)
                    throw new Exception(SymeNix.SyncManager.MSMCommon.Properties.Resources.DABASE0001);
                try
                {
                    if (this.m_Connection.State != System.Data.ConnectionState.Open)
                        this.m_Connection.Open();
                }
                catch (Exception ex)
                {
                    throw new ThrownException(ex.Message, ex, this.m_Connection.ConnectionString);
                }

                object ReturnValue;
                try
                {
                    ReturnValue = Command.ExecuteScalar();
                }
                catch (SqlException Ex)
                {
                    throw GetSqlException(Ex);
                }
                catch (OracleException Ex)
                {
                    throw GetOracleException(Ex);
                }
                catch (Exception ex)
                {
                    // Non-driver failures are rethrown as a plain Exception whose message is the
                    // DABASE0006 resource formatted with the command text.
                    throw new Exception(string.Format(SymeNix.SyncManager.MSMCommon.Properties.Resources.DABASE0006, Command.CommandText), ex);
                }

                if (!m_MantainOpenConnection)
                    m_Connection.Close();

                return ReturnValue;
            }
            catch (Exception)
            {
                if (Connection.State == ConnectionState.Open && !this.MantainOpenConnection)
                    Connection.Close();

                throw;
            }
        }

        /// <summary>
        /// Runs the command as a scalar and reads it as an int. InsertAllEntities relies on this to
        /// classify each row as an insert or an update.
        /// </summary>
        public int ExecuteRetValue()
        {
            try
            {
                if (Command == null)
                    throw new Exception(SymeNix.SyncManager.MSMCommon.Properties.Resources.DABASE0001);

                try
                {
                    if (this.m_Connection.State != System.Data.ConnectionState.Open)
                        this.m_Connection.Open();
                }
                catch (Exception ex)
                {
                    throw new ThrownException(ex.Message, ex, this.m_Connection.ConnectionString);
                }

                int ReturnValue = 0;
                try
                {
                    // Convert.ToInt32 turns a null result (no rows) into 0, so a scalar of 7L
                    // yields 7 and an empty result yields 0. A DBNull result fails the conversion
                    // and lands in the general catch below.
                    ReturnValue = Convert.ToInt32(Command.ExecuteScalar());
                }
                catch (SqlException Ex)
                {
                    throw GetSqlException(Ex);
                }
                catch (OracleException Ex)
                {
                    throw GetOracleException(Ex);
                }
                catch (Exception ex)
                {
                    throw new ThrownException(ex.Message, ex, Command.CommandText);
                }

                if (!m_MantainOpenConnection)
                    m_Connection.Close();

                return ReturnValue;
            }
            catch (System.Data.SqlClient.SqlException)
            {
                if (Connection.State == ConnectionState.Open && !this.MantainOpenConnection)
                    Connection.Close();

                throw;
            }
            catch (Exception)
            {
                if (Connection.State == ConnectionState.Open && !this.MantainOpenConnection)
                    Connection.Close();

                throw;
            }
        }

        /// <summary>
        /// Unlike the open inside the execute methods, a failure here is wrapped without the
        /// connection string.
        /// </summary>
        public void OpenConnection()
        {
            if (Connection == null)
                throw new Exception(SymeNix.SyncManager.MSMCommon.Properties.Resources.DABASE0000);

            try
            {
                if (Connection.State != ConnectionState.Open)
                    Connection.Open();
            }
            catch (Exception Ex)
            {
                throw new ThrownException(Ex.Message, Ex);
            }
        }

        /// <summary>
        /// Closes even when MantainOpenConnection is true; this is the explicit way to release a
        /// connection that was held open or left open by ExecuteReader.
        /// </summary>
        public void CloseConnection()
        {
            if (Connection == null)
                throw new Exception(SymeNix.SyncManager.MSMCommon.Properties.Resources.DABASE0000);

            try
            {
                m_Connection.Close();
            }
            catch (Exception Ex)
            {
                throw new ThrownException(Ex.Message, Ex);
            }
        }

        /// <summary>
        /// Reads an embedded .sql resource as text. QueryName must be the full manifest resource
        /// name without the extension, for example "My.Namespace.Queries.SelectAll" for
        /// "My.Namespace.Queries.SelectAll.sql".
        /// </summary>
        public string LoadQueryFromContent(String QueryName)
        {
            // The resource is looked up in the assembly of the method that called
            // LoadQueryFromContent, not in this library.
            var assembly = System.Reflection.Assembly.GetCallingAssembly();
            string resourceName = QueryName + ".sql";
            string SQL = string.Empty;

            // When no resource has that name the stream is null, and constructing the StreamReader
            // then throws ArgumentNullException.
            using (Stream queryStream = assembly.GetManifestResourceStream(resourceName))
                using (var reader = new StreamReader(queryStream))
                {
                    SQL = reader.ReadToEnd();
                }

            return SQL;
        }

        /// <summary>
        /// Redefine o Identity de um campo como 0 na tabela informada.
        /// </summary>
        /// <param name="tableName"></param>
        public void ResetIdentity(string tableName)
        {
            try
            {
                this.CommandType = System.Data.CommandType.Text;
                // Single quotes in the table name are doubled so the name stays inside the string
                // literal; for example, a name such as ab'c becomes 'ab''c'. A null name becomes
                // an empty literal.
                if (this.DBEngineType == DBEngineType.SqlServer)
                    this.Query = string.Format("DBCC Checkident ('{0}', reseed, 0)", (tableName ?? string.Empty).Replace("'", "''"));
                else
                    this.Query = "TODO ORACLE";

                // Runs through ExecuteNoQuery, so the connection is closed afterwards unless it is
                // being held open.
                this.ExecuteNoQuery();
            }
            catch (Exception ex)
            {
                // Any failure is rewrapped with the DABASE0003 message formatted with the table
                // name, and the original exception is kept as the inner exception.
                throw new Exception(string.Format(SymeNix.SyncManager.MSMCommon.Properties.Resources.DABASE0003, tableName), ex);
            }
        }

        /// <summary>
        /// Assigns columns by property name without converting; a value whose type does not match,
        /// or a property with no matching column, throws.
        /// </summary>
        public T GetEntity<T>(DbDataReader Reader, T Destination, List<PropertyInfo> Properties)
        {
            try
            {
                Properties.ForEach(prop =>
                {
                    // DBNull columns are skipped, so the property keeps whatever value Destination
                    // already had, for example one set by its constructor.
                    if (Reader[prop.Name] != DBNull.Value)
                        prop.SetValue(Destination, Reader[prop.Name], null);
                });
                return Destination;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Like the generic overload, but each value is converted to the property's type first, so
        /// a column type that differs from the property type can still be assigned when the
        /// conversion is possible.
        /// </summary>
        public object GetEntity(DbDataReader Reader, object Destination, List<PropertyInfo> Properties)
        {
            try
            {
                Properties.ForEach(prop =>
                {
                    if (Reader[prop.Name] != DBNull.Value)
                    {
                        System.Type t = prop.PropertyType;

                        // Check whether a property is nullable 
                        if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Nullable<>))
                        {
                            // For a Nullable<T> property the conversion targets the underlying T,
                            // because Convert.ChangeType cannot target Nullable<T> itself. For
                            // example, a long column holding 5 is converted to int 5 before being
                            // stored in an int? property.
                            t = prop.PropertyType.GetGenericArguments()[0];
                        }

                        prop.SetValue(Destination, Convert.ChangeType(Reader[prop.Name], t), null);
                    }
                });
                return Destination;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Maps every remaining row of Reader to a new T and returns the list. The reader is read
        /// to the end but not closed.
        /// </summary>
        public List<T> GetAllEntities<T>(DbDataReader Reader)
        {
            try
            {
                List<T> toReturn = new List<T>();

                System.Type type = typeof(T);
                // All public properties of T are mapped, so each one needs a same-named column in
                // the result, as the generic GetEntity requires.
                List<PropertyInfo> properties = type.GetProperties().ToList();
                // T needs a public parameterless constructor; without one this is null and the
                // first Invoke throws.
                ConstructorInfo constructor = type.GetConstructor(new Type[] { });

                while (Reader.Read())
                {
                    // The no-conversion GetEntity<T> is used here, so each column's runtime type
                    // must already match its property's type.
                    toReturn.Add(GetEntity<T>(Reader, (T)constructor.Invoke(new object[] { }), properties));
                }

                return toReturn;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Runs the already prepared command once for each entity, filling its parameters from the
        /// entity's properties named in Fields. Parameters must already exist on Command, for
        /// example added by the value-less AddParameter overloads.
        /// </summary>
        public Execution InsertAllEntities(List<SqlFieldInfo> Fields, IList Entities, eOnError OnError)
        {
            var execution = new Execution();

            // An empty list returns zero counts without touching the database.
            if (Entities.Count == 0) return execution;

            try
            {
                var type = Entities[0].GetType();
                var properties = type.GetProperties().ToList();
                // Resolves each field to the same-named property of the first entity's type. A
                // field with no matching property makes First throw here, outside the per-entity
                // catch, so the whole call fails.
                var propertiesFromDB = Fields.Select(f => properties.First(p => p.Name == f.Name)).ToList();

                foreach (object entity in Entities)
                {
                    try
                    {
                        //Insere os parametros do tipo certo
                        if (this.DBEngineType == DBEngineType.SqlServer)
                            propertiesFromDB.ForEach(f => { this.SetParameterValue(String.Format("@{0}", f.Name), f.GetValue(entity)); });
                        else if (this.DBEngineType == DBEngineType.Oracle)
                            propertiesFromDB.ForEach(f => { this.SetParameterValue(String.Format(":{0}", f.Name), f.GetValue(entity)); });

                        // The command's scalar decides the tally: 1 counts as an insert, -1 as an
                        // update, and 0 counts as neither.
                        var returnValue = this.ExecuteRetValue();
                        if (returnValue > 0)
                            execution.TotalInsert++;
                        else if (returnValue < 0)
                            execution.TotalUpdate++;
                    }
                    catch (Exception ex)
                    {
                        // A failed entity is recorded with its error messages and the entity
                        // serialized as JSON, then OnError decides whether the loop moves on or
                        // stops.
                        execution.TotalErrors++;

                        execution.Errors.Add(new ExecutionError
                        {
                            Error = string.Format("{0}\r\n{1}\r\n", ex.Message, (ex.InnerException != null ? ex.InnerException.Message : string.Empty)),
                            Details = JsonConvert.SerializeObject(entity)
                        });

                        // Continue moves on to the next entity; any other eOnError value stops the
                        // loop and returns the counts gathered so far.
                        if (OnError == eOnError.Continue)
                            continue;
                        else
                            break;
                    }
                }
            }
            catch (Exception)
            {

                throw;
            }

            return execution;
        }

        /// <summary>
        /// Both this hook and the Oracle one below return the driver exception unchanged, so
        /// callers see the original SqlException or OracleException.
        /// </summary>
        private Exception GetSqlException(SqlException ex)
        {
            return ex;
        }

        private Exception GetOracleException(OracleException ex)
        {
            return ex;
        }

        /// <summary>
        /// AddParameter appends to the same collection, so this must run before reusing the command
        /// for a query with a different parameter set.
        /// </summary>
        public void ClearCommandParameters()
        {
            try
            {
                if (Command != null)
                    Command.Parameters.Clear();
                else
                    throw new Exception(SymeNix.SyncManager.MSMCommon.Properties.Resources.DABASE0001);
            }
            catch (Exception Ex)
            {
                throw new ThrownException(Ex.Message, Ex);
            }
        }

        /// <summary>
        /// Sets the value of a parameter that already exists; Name must include the engine prefix,
        /// "@" for SQL Server or ":" for Oracle. An unknown name makes the collection indexer
        /// throw, and a null value is stored as DBNull.Value.
        /// </summary>
        public virtual void SetParameterValue(string Name, object Value)
        {
            if (this.DBEngineType == DBEngineType.SqlServer)
                ((SqlCommand)Command).Parameters[Name].Value = Value != null ? Value : DBNull.Value;
            else if (this.DBEngineType == DBEngineType.Oracle)
                ((OracleCommand)Command).Parameters[Name].Value = Value != null ? Value : DBNull.Value;
        }
        #region Parameters Definitions
        /// <summary>
        /// Adiciona um parametro com tamanho inteiro.
        /// </summary>
        /// <param name="Name"></param>
        /// <param name="Type"></param>
        /// <param name="Size"></param>
        /// <param name="Value"></param>
        public virtual void AddParameter(String Name, System.Data.SqlDbType Type, int Size, object Value)
        {
            try
            {
                SqlParameter Parm = new SqlParameter();
                Parm.ParameterName = Name;
                Parm.SqlDbType = Type;
                // Text and NText get the largest size so long values are not cut to Size; every
                // other type uses Size as given.
                if (Type != SqlDbType.Text && Type != SqlDbType.NText)
                    Parm.Size = Size;
                else
                    Parm.Size = int.MaxValue;

                Parm.Value = Value;
                // A parameter whose Value is null counts as not supplied in ADO.NET, so null is
                // stored as DBNull.Value to send SQL NULL instead.
                if (Value == null)
                    Parm.Value = DBNull.Value;

                // A SqlParameter can only be added to a SqlCommand's collection; on an Oracle
                // instance this Add throws and comes back as a ThrownException.
                if (Command != null)
                    Command.Parameters.Add(Parm);
                else
                    throw new Exception(SymeNix.SyncManager.MSMCommon.Properties.Resources.DABASE0001);
            }
            catch (Exception ex)
            {
                throw new ThrownException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Adiciona um parametro com tamanho inteiro.
        /// </summary>
        /// <param name="Name"></param>
        /// <param name="Type"></param>
        /// <param name="Size"></param>
        /// <param name="Value"></param>
        public virtual void AddParameter(String Name, OracleType Type, int Size, object Value)
        {
            try
            {
                OracleParameter Parm = new OracleParameter();
                Parm.ParameterName = Name;
                Parm.OracleType = Type;
                switch (Type)
                {
                    // CLOB and NCLOB values get the largest size so long text is not cut; every
                    // other type uses Size as given.
                    case OracleType.Clob:
                    case OracleType.NClob:
                        Parm.Size = int.MaxValue;
                        break;
                    default:
                        Parm.Size = Size;
                        break;
                }

                Parm.Value = Value;
                if (Value == null)
                    Parm.Value = DBNull.Value;

                if (Command != null)
                    Command.Parameters.Add(Parm);
                else
                    throw new Exception(SymeNix.SyncManager.MSMCommon.Properties.Resources.DABASE0001);
            }
            catch (Exception ex)
            {
                throw new ThrownException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Adiciona um parametro com valor variantil e tamanho calculado.
        /// </summary>
        /// <param name="Name"></param>
        /// <param name="Type"></param>
        /// <param name="Value"></param>
        public virtual void AddParameter(String Name, SqlDbType Type, object Value)
        {
            try
            {
                SqlParameter Parm = new SqlParameter();
                Parm.ParameterName = Name;
                // No size is set, so the provider infers it from the value.
                Parm.SqlDbType = Type;

                Parm.Value = Value;
                if (Value == null)
                    Parm.Value = DBNull.Value;

                if (Command != null)
                    Command.Parameters.Add(Parm);
                else
                    throw new Exception(SymeNix.SyncManager.MSMCommon.Properties.Resources.DABASE0001);
            }
            catch (Exception ex)
            {
                throw new ThrownException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Adiciona um parametro com valor variantil e tamanho calculado.
        /// </summary>
        /// <param name="Name"></param>
        /// <param name="Type"></param>
        /// <param name="Value"></param>
        public virtual void AddParameter(String Name, OracleType Type, object Value)
        {
            try
            {
                OracleParameter Parm = new OracleParameter();
                Parm.ParameterName = Name;
                Parm.OracleType = Type;

                Parm.Value = Value;
                if (Value == null)
                    Parm.Value = DBNull.Value;

                if (Command != null)
                    Command.Parameters.Add(Parm);
                else
                    throw new Exception(SymeNix.SyncManager.MSMCommon.Properties.Resources.DABASE0001);
            }
            catch (Exception ex)
            {
                throw new ThrownException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Adiciona um parametro com tamanho calculado.
        /// </summary>
        /// <param name="Name"></param>
        /// <param name="Type"></param>
        public virtual void AddParameter(String Name, SqlDbType Type)
        {
            // Declares a parameter with no value for SetParameterValue to fill later, as
            // InsertAllEntities does for each entity.
            try
            {
                SqlParameter Parm = new SqlParameter();
                Parm.ParameterName = Name;
                Parm.SqlDbType = Type;

                if (Command != null)
                    Command.Parameters.Add(Parm);
                else
                    throw new Exception(SymeNix.SyncManager.MSMCommon.Properties.Resources.DABASE0001);
            }
            catch (Exception ex)
            {
                throw new ThrownException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Adiciona um parametro com tamanho calculado.
        /// </summary>
        /// <param name="Name"></param>
        /// <param name="Type"></param>
        public virtual void AddParameter(String Name, OracleType Type)
        {
            try
            {
                OracleParameter Parm = new OracleParameter();
                Parm.ParameterName = Name;
                Parm.OracleType = Type;

                if (Command != null)
                    Command.Parameters.Add(Parm);
                else
                    throw new Exception(SymeNix.SyncManager.MSMCommon.Properties.Resources.DABASE0001);
            }
            catch (Exception ex)
            {
                throw new ThrownException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Adiciona um parametro moeda com precisão e escala configurável e tamanho inteiro.
        /// </summary>
        /// <param name="Name"></param>
        /// <param name="Type"></param>
        /// <param name="Size"></param>
        /// <param name="Precision"></param>
        /// <param name="Scale"></param>
        /// <param name="Value"></param>
        public virtual void AddParameter(String Name, SqlDbType Type, int Size, byte Precision, byte Scale, object Value)
        {
            try
            {
                SqlParameter Parm = new SqlParameter();
                Parm.ParameterName = Name;
                Parm.SqlDbType = Type;
                Parm.Size = Size;

                Parm.Value = Value;
                if (Value == null)
                    Parm.Value = DBNull.Value;

                // Precision and Scale apply to decimal-type values, for example precision 18 and
                // scale 2 for amounts such as 12345.67.
                Parm.Precision = Precision;
                Parm.Scale = Scale;
                if (Command != null)
                    Command.Parameters.Add(Parm);
                else
                    throw new Exception(SymeNix.SyncManager.MSMCommon.Properties.Resources.DABASE0001);
            }
            catch (Exception ex)
            {
                throw new ThrownException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Adiciona um parametro moeda com tamanho inteiro.
        /// </summary>
        /// <param name="Name"></param>
        /// <param name="Type"></param>
        /// <param name="Size"></param>
        /// <param name="Precision"></param>
        /// <param name="Scale"></param>
        /// <param name="Value"></param>
        public virtual void AddParameter(String Name, OracleType Type, int Size, byte Precision, byte Scale, object Value)
        {
            try
            {
                OracleParameter Parm = new OracleParameter();
                Parm.ParameterName = Name;
                Parm.OracleType = Type;
                Parm.Size = Size;

                Parm.Value = Value;
                if (Value == null)
                    Parm.Value = DBNull.Value;

                if (Command != null)
                    Command.Parameters.Add(Parm);
                else
                    throw new Exception(SymeNix.SyncManager.MSMCommon.Properties.Resources.DABASE0001);
            }
            catch (Exception ex)
            {
                throw new ThrownException(ex.Message, ex);
            }
        }
        #endregion

        #region Dispose
        /// <summary>
        /// Closes the reader first and then the connection; a connection that is already closed is
        /// left alone.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (m_Reader != null)
                    m_Reader.Close();

                if (this.Connection != null && this.Connection.State != System.Data.ConnectionState.Closed)
                    this.Connection.Close();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region Encryption

        private string EncryptData(string Password)
        {
            // Encrypts with TripleDES and returns Base64 text. DecryptData uses the same key and
            // IV, so it reverses this method.
            TripleDESCryptoServiceProvider cryptProvider = new TripleDESCryptoServiceProvider();
            //Unicod encoding to store dot net special characters
            UTF8Encoding utf8 = new UTF8Encoding();
            byte[] key = System.Text.Encoding.UTF8.GetBytes("PLACEHOLDER_KEY0");
            byte[] iv = System.Text.Encoding.UTF8.GetBytes("PLACEHOLDER_KEY0");
            // The UTF-8 text is encrypted, so DecryptData must decode the result back with UTF-8.
            byte[] input = utf8.GetBytes(Password);
            byte[] encode = Transform(input, cryptProvider.CreateEncryptor(key, iv));
            return Convert.ToBase64String(encode);
        }

        /// <summary>
        /// Reverses EncryptData: Base64 text is decoded, decrypted with the same key and IV, and
        /// read back as UTF-8. Input that is not valid Base64 makes FromBase64String throw.
        /// </summary>
        private string DecryptData(string Password)
        {
            TripleDESCryptoServiceProvider cryptProvider = new TripleDESCryptoServiceProvider();

            //Unicod encoding to store dot net special characters
            UTF8Encoding utf8 = new UTF8Encoding();
            byte[] key = System.Text.Encoding.UTF8.GetBytes("PLACEHOLDER_KEY0");
            byte[] iv = System.Text.Encoding.UTF8.GetBytes("PLACEHOLDER_KEY0");
            byte[] input = Convert.FromBase64String(Password);
            byte[] decode = Transform(input, cryptProvider.CreateDecryptor(key, iv));
            return utf8.GetString(decode);
        }

        /// <summary>
        /// Pushes the whole input through the given encryptor or decryptor and returns the bytes
        /// collected in memory.
        /// </summary>
        private byte[] Transform(byte[] input, ICryptoTransform cryptoTransform)
        {
            // create the stream
            MemoryStream mStream = new MemoryStream();
            CryptoStream cStream = new CryptoStream(mStream, cryptoTransform, CryptoStreamMode.Write);
            //write data in the crypto stream
            cStream.Write(input, 0, input.Length);
            // FlushFinalBlock processes the last partial block, adding padding when encrypting and
            // removing it when decrypting; without it the final block's bytes would be missing
            // from the result.
            cStream.FlushFinalBlock();
            //taking back the crypted data from the memory
            mStream.Position = 0;
            byte[] returnValue = mStream.ToArray();
            //close the streams
            mStream.Close();
            cStream.Close();
            return returnValue;
        }
        #endregion
    }
}
