/*
 * Reads and writes rows of a table that maps CLR type names to SQL Server and Oracle type names,
 * always through stored procedures whose text is loaded from embedded resources. Every public
 * method follows the same order: it clears the shared Command's parameters, loads the procedure
 * text, adds typed parameters, and then runs ExecuteReader or ExecuteRetValue from DABase. Reader
 * results pass through BuildEntity to become TypesMapping models. The model overloads send the
 * same parameters as the argument overloads, but read them from a TypesMapping object.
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
  /// <summary>
  /// Data access for the table that maps CLR types to SQL Server and Oracle type names; it follows
  /// the same shared-Command and connection rules as DAL_TaskConditions.
  /// </summary>
  public class DAL_TypesMapping : DABase
  {
    /// <summary>
    /// The engine is SQL Server whatever the connection string says, which matches the SqlDbType
    /// values passed to AddParameter throughout.
    /// </summary>
    public DAL_TypesMapping(string ConnectionString) : base(ConnectionString, DBEngineType.SqlServer) { }

    #region private methods

    /// <summary>
    /// Every column except CLRType may be DBNull, and those become null; CLRType DBNull becomes an
    /// empty string through Convert.
    /// </summary>
    private TypesMapping BuildEntity(DbDataReader reader)
    {
      // All five columns are read by name, so the result set of each select procedure used here
      // must expose every one of them.
      return new TypesMapping()
      {
        ID_TypeMapping = Convert.ToInt64(reader["ID_TypeMapping"]),
        CLRType = Convert.ToString(reader["CLRType"]),
        NullableCLRType = reader["NullableCLRType"] != DBNull.Value ? Convert.ToString(reader["NullableCLRType"]) : null,
        SQLType = reader["SQLType"] != DBNull.Value ? Convert.ToString(reader["SQLType"]) : null,
        ORACLEType = reader["ORACLEType"] != DBNull.Value ? Convert.ToString(reader["ORACLEType"]) : null
      };
    }
    #endregion

    #region public methods
    /// <summary>
    /// Returns null instead of an empty list when there are no mappings.
    /// </summary>
    public List<TypesMapping> SelectTypesMappingAll()
    {

      // This procedure takes no parameters, so without the clear, parameters left by an earlier
      // call such as SelectTypesMappingByFilters would still be attached.
      Command.Parameters.Clear();
      // The literal, brackets included, is the key LoadQueryFromContent looks up, so renaming the
      // procedure's resource means changing every copy of this string in the class.
      Command.CommandText = LoadQueryFromContent( "SymeNix.SyncManager.MSMCommon.Procedures.[dbo].[spSelectTypesMappingAll]");

      try
      {
        // The using block disposes the reader as the method returns, before finally runs, so the
        // connection is closed only after the reader is done with it.
        using (DbDataReader dr = ExecuteReader())
        {
          // Checking HasRows before any Read is what turns an empty result into null instead of an
          // empty list.
          if (dr.HasRows)
          {
            List<TypesMapping> lst = new List<TypesMapping>();
            // BuildEntity reads the current row, so it runs only after Read has returned true; the
            // loop ends when Read returns false after the last row.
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
        // Errors from ExecuteReader or from BuildEntity both reach the caller, and the finally
        // block still runs before they do.
        throw e;
      }
      finally
      {
        // When MantainOpenConnection is set, the caller decides when the connection closes,
        // typically after a series of calls.
        if (Connection.State == System.Data.ConnectionState.Open && !this.MantainOpenConnection)
          Connection.Close();
      }
    }
    
    
    /// <summary>
    /// Returns the first matching row, or null when there is none.
    /// </summary>
    public TypesMapping SelectTypesMappingByPK(Int64 ID_TypeMapping)
    {

      Command.Parameters.Clear();
      Command.CommandText = LoadQueryFromContent( "SymeNix.SyncManager.MSMCommon.Procedures.[dbo].[spSelectTypesMappingByPK]");
      // The Int64 key is sent as an 8-byte BigInt.
      AddParameter("@ID_TypeMapping", SqlDbType.BigInt, 8, ID_TypeMapping);      

      try
      {
        using (DbDataReader dr = ExecuteReader())
        {
          if (dr.HasRows)
          {
            // If the procedure returns more than one row, only the first is built, and disposing
            // the reader discards the rest.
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
    
      
    /// <summary>
    /// A null argument is sent as a null parameter; what that does to the match is up to the
    /// procedure.
    /// </summary>
    public List<TypesMapping> SelectTypesMappingByFilters(String CLRType, String NullableCLRType, String SQLType, String ORACLEType)
    {

      Command.Parameters.Clear();
      // The four filters are sent in a fixed set, so the procedure always receives all four,
      // whether or not each one holds a value.
      Command.CommandText = LoadQueryFromContent( "SymeNix.SyncManager.MSMCommon.Procedures.[dbo].[spSelectTypesMappingByFilters]");
      // All type names are sized to VarChar(50).
      AddParameter("@CLRType", SqlDbType.VarChar, 50, CLRType);      
      AddParameter("@NullableCLRType", SqlDbType.VarChar, 50, NullableCLRType);      
      AddParameter("@SQLType", SqlDbType.VarChar, 50, SQLType);      
      AddParameter("@ORACLEType", SqlDbType.VarChar, 50, ORACLEType);      

      try
      {
        using (DbDataReader dr = ExecuteReader())
        {
          if (dr.HasRows)
          {
            List<TypesMapping> lst = new List<TypesMapping>();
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
    /// Returns the value of ExecuteRetValue as the procedure sets it.
    /// </summary>
    public Int32 InsertTypesMapping(String CLRType, String NullableCLRType, String SQLType, String ORACLEType)
    {

      Command.Parameters.Clear();
      Command.CommandText = LoadQueryFromContent( "SymeNix.SyncManager.MSMCommon.Procedures.[dbo].[spInsertTypesMapping]");
      AddParameter("@CLRType", SqlDbType.VarChar, 50, CLRType);      
      AddParameter("@NullableCLRType", SqlDbType.VarChar, 50, NullableCLRType);      
      AddParameter("@SQLType", SqlDbType.VarChar, 50, SQLType);      
      AddParameter("@ORACLEType", SqlDbType.VarChar, 50, ORACLEType);      

      try
      {
        // The value from ExecuteRetValue is computed before finally runs, so closing the
        // connection cannot affect what is returned.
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
      
    /// <summary>
    /// Every column is replaced, so a null argument stores null rather than keeping the old value.
    /// </summary>
    public Int32 UpdateTypesMapping(Int64 ID_TypeMapping, String CLRType, String NullableCLRType, String SQLType, String ORACLEType)
    {

      Command.Parameters.Clear();
      Command.CommandText = LoadQueryFromContent( "SymeNix.SyncManager.MSMCommon.Procedures.[dbo].[spUpdateTypesMapping]");
      // The key goes first, but parameters are matched by name, so their order here carries no
      // meaning.
      AddParameter("@ID_TypeMapping", SqlDbType.BigInt, 8, ID_TypeMapping);      
      AddParameter("@CLRType", SqlDbType.VarChar, 50, CLRType);      
      AddParameter("@NullableCLRType", SqlDbType.VarChar, 50, NullableCLRType);      
      AddParameter("@SQLType", SqlDbType.VarChar, 50, SQLType);      
      AddParameter("@ORACLEType", SqlDbType.VarChar, 50, ORACLEType);      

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
    
    /// <summary>
    /// Deletes by key and returns the procedure's value.
    /// </summary>
    public Int32 DeleteTypesMapping(Int64 ID_TypeMapping)
    {

      Command.Parameters.Clear();
      Command.CommandText = LoadQueryFromContent( "SymeNix.SyncManager.MSMCommon.Procedures.[dbo].[spDeleteTypesMapping]");
      // Only the key is sent, so exactly the row with this ID_TypeMapping is targeted.
      AddParameter("@ID_TypeMapping", SqlDbType.BigInt, 8, ID_TypeMapping);      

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
    public TypesMapping SelectTypesMappingByPK( TypesMapping objTypesMapping)
    {

      // Only ID_TypeMapping is read from the model, so a model with just its key set is enough. A
      // null model throws when the parameter is added, before any query runs.
      Command.Parameters.Clear();
      Command.CommandText = LoadQueryFromContent( "SymeNix.SyncManager.MSMCommon.Procedures.[dbo].[spSelectTypesMappingByPK]");
      AddParameter("@ID_TypeMapping", SqlDbType.BigInt, 8, objTypesMapping.ID_TypeMapping);

      try
      {
        using (DbDataReader dr = ExecuteReader())
        {
          if (dr.HasRows)
          {
            dr.Read();
            // A new TypesMapping is returned, and the model that was passed in is left unchanged.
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
    
    /// <summary>
    /// ID_TypeMapping on the model is not sent; the key comes from the database.
    /// </summary>
    public Int32 InsertTypesMapping(TypesMapping objTypesMapping)
    {

      Command.Parameters.Clear();
      Command.CommandText = LoadQueryFromContent( "SymeNix.SyncManager.MSMCommon.Procedures.[dbo].[spInsertTypesMapping]");
      // The model's name fields are sent as they are; NullableCLRType, SQLType and ORACLEType may
      // be null, as BuildEntity also allows on the way back.
      AddParameter("@CLRType", SqlDbType.VarChar, 50, objTypesMapping.CLRType);
      AddParameter("@NullableCLRType", SqlDbType.VarChar, 50, objTypesMapping.NullableCLRType);
      AddParameter("@SQLType", SqlDbType.VarChar, 50, objTypesMapping.SQLType);
      AddParameter("@ORACLEType", SqlDbType.VarChar, 50, objTypesMapping.ORACLEType);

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
      
    /// <summary>
    /// ID_TypeMapping selects the row; a null name on the model clears that column.
    /// </summary>
    public Int32 UpdateTypesMapping(TypesMapping objTypesMapping)
    {

      Command.Parameters.Clear();
      Command.CommandText = LoadQueryFromContent( "SymeNix.SyncManager.MSMCommon.Procedures.[dbo].[spUpdateTypesMapping]");
      // A model obtained from SelectTypesMappingByPK can be edited and passed here directly, since
      // it carries the key and every column.
      AddParameter("@ID_TypeMapping", SqlDbType.BigInt, 8, objTypesMapping.ID_TypeMapping);      
      AddParameter("@CLRType", SqlDbType.VarChar, 50, objTypesMapping.CLRType);      
      AddParameter("@NullableCLRType", SqlDbType.VarChar, 50, objTypesMapping.NullableCLRType);      
      AddParameter("@SQLType", SqlDbType.VarChar, 50, objTypesMapping.SQLType);      
      AddParameter("@ORACLEType", SqlDbType.VarChar, 50, objTypesMapping.ORACLEType);      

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
    
    /// <summary>
    /// Only ID_TypeMapping is read from the model.
    /// </summary>
    public Int32 DeleteTypesMapping(TypesMapping objTypesMapping)
    {

      Command.Parameters.Clear();
      Command.CommandText = LoadQueryFromContent( "SymeNix.SyncManager.MSMCommon.Procedures.[dbo].[spDeleteTypesMapping]");
      // With MantainOpenConnection set, several model deletes can share one open connection.
      AddParameter("@ID_TypeMapping", SqlDbType.BigInt, 8, objTypesMapping.ID_TypeMapping);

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
