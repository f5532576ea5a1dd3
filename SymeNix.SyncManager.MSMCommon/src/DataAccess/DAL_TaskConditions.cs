/*
 * Reads and writes TaskConditions rows through the Command and Connection members inherited from
 * DABase, with the engine fixed to SQL Server by the constructor. Every public method follows the
 * same order. It clears leftover parameters, sets CommandText from LoadQueryFromContent with a
 * procedure key and adds typed parameters. It then runs either ExecuteReader, with rows mapped
 * through BuildEntity, or ExecuteRetValue for an Int32 result. Each method closes the connection
 * in its finally block unless MantainOpenConnection is set, so a caller can keep one connection
 * open across several calls. Most operations come as two overloads, one taking loose values and
 * one reading the same values from a TaskConditions object.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Security.Cryptography;
using SymeNix.SyncManager.MSMCommon.DataAccess;
using SymeNix.SyncManager.MSMCommon.Models;

using System.Collections.Generic;

namespace SymeNix.SyncManager.MSMCommon.DataAccess
{
  public class DAL_TaskConditions : DABase
  {
    /// <summary>
    /// Only the connection string varies; the engine type is always SqlServer, consistent with the
    /// SqlDbType parameter types declared below.
    /// </summary>
    public DAL_TaskConditions(string ConnectionString) : base(ConnectionString, DBEngineType.SqlServer) { }

    #region private methods

    /// <summary>
    /// Maps the reader's current row to a new TaskConditions by column name, so Read must already
    /// have been called and the result set must carry all five named columns. A DBNull in either ID
    /// column or in Condition makes Convert throw InvalidCastException, while a DBNull text column
    /// becomes String.Empty. A Condition value outside -32768..32767 throws OverflowException.
    /// </summary>
    private TaskConditions BuildEntity(DbDataReader reader)
    {
      return new TaskConditions()
      {
        ID_TaskCondition = Convert.ToInt64(reader["ID_TaskCondition"]),
        ID_Task = Convert.ToInt64(reader["ID_Task"]),
        SourceField = Convert.ToString(reader["SourceField"]),
        DestinationField = Convert.ToString(reader["DestinationField"]),
        Condition = Convert.ToInt16(reader["Condition"])
      };
    }
    #endregion

    #region public methods
    public List<TaskConditions> SelectTaskConditionsAll()
    {

      // Command may still hold parameters from an earlier call on this instance; clearing first
      // means only the parameters added below are sent.
      Command.Parameters.Clear();
      // CommandText becomes whatever LoadQueryFromContent returns for this procedure key.
      Command.CommandText = LoadQueryFromContent( "SymeNix.SyncManager.MSMCommon.Procedures.[dbo].[spSelectTaskConditionsAll]");

      try
      {
        using (DbDataReader dr = ExecuteReader())
        {
          // An empty result returns null rather than an empty list, so callers must test for null
          // before iterating; the other list-returning methods behave the same way.
          if (dr.HasRows)
          {
            List<TaskConditions> lst = new List<TaskConditions>();
            // Each Read advances one row, and BuildEntity maps the row the reader now sits on.
            while (dr.Read())
              lst.Add(BuildEntity(dr));
            return lst;
          }
          else
          {
            return null;
          }
        }

      }
      catch (Exception e)
      {
        // Any error still reaches the caller, and the finally block runs on the way out in every
        // case.
        throw e;
      }
      finally
      {
        // Runs after the using block has disposed the reader, so the reader is closed before the
        // connection. With MantainOpenConnection set, the connection stays open for the next call
        // on the same instance.
        if (Connection.State == System.Data.ConnectionState.Open && !this.MantainOpenConnection)
          Connection.Close();
      }
    }
    
    
    public TaskConditions SelectTaskConditionsByPK(Int64 ID_TaskCondition)
    {

      Command.Parameters.Clear();
      Command.CommandText = LoadQueryFromContent( "SymeNix.SyncManager.MSMCommon.Procedures.[dbo].[spSelectTaskConditionsByPK]");
      // BigInt is declared with size 8, matching its 8-byte width.
      AddParameter("@ID_TaskCondition", SqlDbType.BigInt, 8, ID_TaskCondition);      

      try
      {
        using (DbDataReader dr = ExecuteReader())
        {
          if (dr.HasRows)
          {
            // Only the first row is mapped; any further rows returned for the key are ignored.
            dr.Read();
            return BuildEntity(dr);
          }
          else return null;
        }
      }
      catch (Exception e)
      {
        throw e;
      }
      finally
      {
        if (Connection.State == System.Data.ConnectionState.Open && !this.MantainOpenConnection)
          Connection.Close();
      }
    }
    
      
    public List<TaskConditions> SelectTaskConditionsByFilters(Int64? ID_Task, String SourceField, String DestinationField, Int16? Condition)
    {

      Command.Parameters.Clear();
      Command.CommandText = LoadQueryFromContent( "SymeNix.SyncManager.MSMCommon.Procedures.[dbo].[spSelectTaskConditionsByFilters]");
      // Nullable arguments are handed to AddParameter as they are, null included.
      AddParameter("@ID_Task", SqlDbType.BigInt, 8, ID_Task);      
      // VarChar parameters are declared with size 50 and SmallInt with size 2.
      AddParameter("@SourceField", SqlDbType.VarChar, 50, SourceField);      
      AddParameter("@DestinationField", SqlDbType.VarChar, 50, DestinationField);      
      AddParameter("@Condition", SqlDbType.SmallInt, 2, Condition);      

      try
      {
        using (DbDataReader dr = ExecuteReader())
        {
          if (dr.HasRows)
          {
            List<TaskConditions> lst = new List<TaskConditions>();
            while (dr.Read())
              lst.Add(BuildEntity(dr));
            return lst;
          }
          else return null;
        }
      }
      catch (Exception e)
      {
        throw e;
      }
      finally
      {
        if (Connection.State == System.Data.ConnectionState.Open && !this.MantainOpenConnection)
          Connection.Close();
      }
    }
      
    /// <summary>
    /// No ID_TaskCondition is sent on insert; the Int32 returned is whatever ExecuteRetValue
    /// produces for this procedure.
    /// </summary>
    public Int32 InsertTaskConditions(Int64 ID_Task, String SourceField, String DestinationField, Int16 Condition)
    {

      Command.Parameters.Clear();
      Command.CommandText = LoadQueryFromContent( "SymeNix.SyncManager.MSMCommon.Procedures.[dbo].[spInsertTaskConditions]");
      AddParameter("@ID_Task", SqlDbType.BigInt, 8, ID_Task);      
      AddParameter("@SourceField", SqlDbType.VarChar, 50, SourceField);      
      AddParameter("@DestinationField", SqlDbType.VarChar, 50, DestinationField);      
      AddParameter("@Condition", SqlDbType.SmallInt, 2, Condition);      

      try
      {
        return ExecuteRetValue();
      }
      catch (Exception e)
      {
        throw e;
      }
      finally
      {
        if (Connection.State == System.Data.ConnectionState.Open && !this.MantainOpenConnection)
          Connection.Close();
      }
    }
      
    public Int32 UpdateTaskConditions(Int64 ID_TaskCondition, Int64 ID_Task, String SourceField, String DestinationField, Int16 Condition)
    {

      Command.Parameters.Clear();
      Command.CommandText = LoadQueryFromContent( "SymeNix.SyncManager.MSMCommon.Procedures.[dbo].[spUpdateTaskConditions]");
      // The key goes first, followed by all four columns, so there is no way to send only the
      // changed columns.
      AddParameter("@ID_TaskCondition", SqlDbType.BigInt, 8, ID_TaskCondition);      
      AddParameter("@ID_Task", SqlDbType.BigInt, 8, ID_Task);      
      AddParameter("@SourceField", SqlDbType.VarChar, 50, SourceField);      
      AddParameter("@DestinationField", SqlDbType.VarChar, 50, DestinationField);      
      AddParameter("@Condition", SqlDbType.SmallInt, 2, Condition);      

      try
      {
        return ExecuteRetValue();
      }
      catch (Exception e)
      {
        throw e;
      }
      finally
      {
        if (Connection.State == System.Data.ConnectionState.Open && !this.MantainOpenConnection)
          Connection.Close();
      }
    }
    
    public Int32 DeleteTaskConditions(Int64 ID_TaskCondition)
    {

      Command.Parameters.Clear();
      Command.CommandText = LoadQueryFromContent( "SymeNix.SyncManager.MSMCommon.Procedures.[dbo].[spDeleteTaskConditions]");
      // Only the key identifies the row to delete.
      AddParameter("@ID_TaskCondition", SqlDbType.BigInt, 8, ID_TaskCondition);      

      try
      {
        return ExecuteRetValue();
      }
      catch (Exception e)
      {
        throw e;
      }
      finally
      {
        if (Connection.State == System.Data.ConnectionState.Open && !this.MantainOpenConnection)
          Connection.Close();
      }
    }
      
    public Int32 SelectTaskConditionsCheckUnique()
    {

      Command.Parameters.Clear();
      // No parameters are added, so the procedure behind this key receives no input from the
      // caller.
      Command.CommandText = LoadQueryFromContent( "SymeNix.SyncManager.MSMCommon.Procedures.[dbo].[spSelectTaskConditionsCheckUnique]");
      
      try
      {
        return ExecuteRetValue();
      }
      catch (Exception e)
      {
        throw e;
      }
      finally
      {
        if (Connection.State == System.Data.ConnectionState.Open && !this.MantainOpenConnection)
          Connection.Close();
      }
    }
    
      


    //Operations with model
    public TaskConditions SelectTaskConditionsByPK( TaskConditions objTaskConditions)
    {

      Command.Parameters.Clear();
      Command.CommandText = LoadQueryFromContent( "SymeNix.SyncManager.MSMCommon.Procedures.[dbo].[spSelectTaskConditionsByPK]");
      // Only ID_TaskCondition is read from the object. A null objTaskConditions throws
      // NullReferenceException here, before any command runs.
      AddParameter("@ID_TaskCondition", SqlDbType.BigInt, 8, objTaskConditions.ID_TaskCondition);

      try
      {
        using (DbDataReader dr = ExecuteReader())
        {
          if (dr.HasRows)
          {
            dr.Read();
            return BuildEntity(dr);
          }
          else return null;
        }
      }
      catch (Exception e)
      {
        throw e;
      }
      finally
      {
        if (Connection.State == System.Data.ConnectionState.Open && !this.MantainOpenConnection)
          Connection.Close();
      }
    }
    

    public List<TaskConditions> SelectTaskConditionsByFilters(TaskConditions objTaskConditions)
    {
      
      Command.Parameters.Clear();
      Command.CommandText = LoadQueryFromContent( "SymeNix.SyncManager.MSMCommon.Procedures.[dbo].[spSelectTaskConditionsByFilters]");
      // The object's ID_Task and Condition are non-nullable, so this overload always sends a value
      // for them, unlike the loose overload. A default 0 left in the object is therefore sent as a
      // filter value of 0.
      AddParameter("@ID_Task", SqlDbType.BigInt, 8, objTaskConditions.ID_Task);      
      AddParameter("@SourceField", SqlDbType.VarChar, 50, objTaskConditions.SourceField);      
      AddParameter("@DestinationField", SqlDbType.VarChar, 50, objTaskConditions.DestinationField);      
      AddParameter("@Condition", SqlDbType.SmallInt, 2, objTaskConditions.Condition);      

    try
      {
        using (DbDataReader dr = ExecuteReader())
          {
              if (dr.HasRows)
              {
                List<TaskConditions> lst = new List<TaskConditions>();
                while (dr.Read())
                  lst.Add(BuildEntity(dr));
                return lst;
              }
            else return null;
          }
      }
      catch (Exception e)
      {
        throw e;
      }
      finally
      {
        if (Connection.State == System.Data.ConnectionState.Open && !this.MantainOpenConnection)
          Connection.Close();
      }
    }
    
    public Int32 InsertTaskConditions(TaskConditions objTaskConditions)
    {

      Command.Parameters.Clear();
      Command.CommandText = LoadQueryFromContent( "SymeNix.SyncManager.MSMCommon.Procedures.[dbo].[spInsertTaskConditions]");
      // Any ID_TaskCondition held by the object is ignored and not sent.
      AddParameter("@ID_Task", SqlDbType.BigInt, 8, objTaskConditions.ID_Task);
      AddParameter("@SourceField", SqlDbType.VarChar, 50, objTaskConditions.SourceField);
      AddParameter("@DestinationField", SqlDbType.VarChar, 50, objTaskConditions.DestinationField);
      AddParameter("@Condition", SqlDbType.SmallInt, 2, objTaskConditions.Condition);

      try
      {
        return ExecuteRetValue();
      }
      catch (Exception e)
      {
        throw e;
      }
      finally
      {
        if (Connection.State == System.Data.ConnectionState.Open && !this.MantainOpenConnection)
          Connection.Close();
      }
    }
      
    public Int32 UpdateTaskConditions(TaskConditions objTaskConditions)
    {

      Command.Parameters.Clear();
      Command.CommandText = LoadQueryFromContent( "SymeNix.SyncManager.MSMCommon.Procedures.[dbo].[spUpdateTaskConditions]");
      // All five properties are sent, so unset properties on the object go out with their defaults
      // (0 or null).
      AddParameter("@ID_TaskCondition", SqlDbType.BigInt, 8, objTaskConditions.ID_TaskCondition);      
      AddParameter("@ID_Task", SqlDbType.BigInt, 8, objTaskConditions.ID_Task);      
      AddParameter("@SourceField", SqlDbType.VarChar, 50, objTaskConditions.SourceField);      
      AddParameter("@DestinationField", SqlDbType.VarChar, 50, objTaskConditions.DestinationField);      
      AddParameter("@Condition", SqlDbType.SmallInt, 2, objTaskConditions.Condition);      

      try
      {
        return ExecuteRetValue();
      }
      catch (Exception e)
      {
        throw e;
      }
      finally
      {
        if (Connection.State == System.Data.ConnectionState.Open && !this.MantainOpenConnection)
          Connection.Close();
      }
    }
    
    public Int32 DeleteTaskConditions(TaskConditions objTaskConditions)
    {

      Command.Parameters.Clear();
      Command.CommandText = LoadQueryFromContent( "SymeNix.SyncManager.MSMCommon.Procedures.[dbo].[spDeleteTaskConditions]");
      // Only the key is taken from the object; the other properties are not used.
      AddParameter("@ID_TaskCondition", SqlDbType.BigInt, 8, objTaskConditions.ID_TaskCondition);

      try
      {
        return ExecuteRetValue();
      }
      catch (Exception e)
      {
        throw e;
      }
      finally
      {
        if (Connection.State == System.Data.ConnectionState.Open && !this.MantainOpenConnection)
          Connection.Close();
      }
    }
      
    #endregion
  }
}
