using SymeNix.SyncManager.MSMCommon.DataAccess;
using SymeNix.SyncManager.MSMCommon.Models;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Common;
using System.Linq;

namespace SymeNix.SyncManager.MSMCommon.Business
{
    /// <summary>
    /// Static cache of column type mappings shared by the whole process; it is filled on first read
    /// of Types or by an explicit LoadMappings call.
    /// </summary>
    public static class TypeMappingLoader
    {
        public static string ConnectionString;
        private static List<TypeMappingEx> m_Types;
        public static List<TypeMappingEx> Types
        {
            get
            {
                // Lazy load with no locking, so two threads reading Types for the first time can
                // both query the database and the last assignment wins.
                if (m_Types == null)
                    LoadMappings();

                return m_Types;
            }
        }

        /// <summary>
        /// Matching is case-insensitive on the engine's own type name; an engine other than SqlServer
        /// or Oracle, or a name with no match, yields null.
        /// </summary>
        public static TypeMappingEx GetMapping(String Type, DBEngineType DbType)
        {
            if (DbType == DBEngineType.SqlServer)
                return Types.Find(t => t.SQLType.ToUpper() == Type.ToUpper());
            else if (DbType == DBEngineType.Oracle)
                return Types.Find(t => t.ORACLEType.ToUpper() == Type.ToUpper());
            else
                return null;
        }

        private static void LoadMappings()
        {
            // Reads the static ConnectionString field or, where it is not set, the
            // "MSMConnectionString" entry from configuration; a missing entry then throws a
            // NullReferenceException here.
            var dal = new DAL_TypesMapping(ConnectionString ?? ConfigurationManager.ConnectionStrings["MSMConnectionString"].ConnectionString);
            var list = dal.SelectTypesMappingAll();

            LoadMappings(list);
        }

        /// <summary>
        /// Replaces the whole cache, so callers can inject mappings without touching the database.
        /// </summary>
        public static void LoadMappings(List<TypesMapping> mappings)
        {
            m_Types = mappings.Select(t => new TypeMappingEx(t)).ToList();
        }
    }
}
