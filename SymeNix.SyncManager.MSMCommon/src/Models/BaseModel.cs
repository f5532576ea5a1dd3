/*
 * Shared model plumbing. BaseModel raises PropertyChanged for derived setters. BaseOutput and its
 * two subclasses carry a status, a message and a typed result as serializable data contracts, and
 * Execution collects insert, update and error totals with a list of ExecutionError entries.
 * SqlFieldInfo describes one column: it stores the name as given and exposes it stripped of
 * brackets, re-bracketed for SQL Server, or upper-cased for Oracle.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
namespace SymeNix.SyncManager.MSMCommon.Models
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Base of the models: each property setter calls OnPropertyChanged with its own name.
    /// </summary>
    public class BaseModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(String PropertyName)
        {
            // Copying the delegate first means a handler removed on another thread after the null
            // check cannot leave a null delegate to invoke.
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(PropertyName));
        }
    }

    [DataContract(Namespace = "http://dataservice.example/SyncService")]
    public class BaseOutput
    {
        [DataMember]
        public Status ResultStatus { get; set; }
        [DataMember]
        public String ResultMessage { get; set; }

        public BaseOutput()
        {
            // A new output reports OK unless some code changes ResultStatus.
            ResultStatus = Status.OK;
        }
    }

    [DataContract(Namespace = "http://dataservice.example/SyncService")]
    public class BaseBooleanOutput : BaseOutput
    {
        [DataMember]
        public Boolean Result { get; set; }
    }

    [DataContract(Namespace = "http://dataservice.example/SyncService")]
    public class BaseStringOutput : BaseOutput
    {
        [DataMember]
        public String Result { get; set; }
    }

    public class Execution
    {
        public Int32 TotalInsert { get; set; }
        public Int32 TotalUpdate { get; set; }
        public Int32 TotalErrors { get; set; }
        public List<ExecutionError> Errors { get; set; }

        public Execution()
        {
            // Errors starts as an empty list so entries can be added without a null check.
            // TotalErrors is a separate count that nothing here keeps equal to Errors.Count.
            Errors = new List<ExecutionError>();
        }
    }

    public class ExecutionError
    {
        public String Error { get; set; }
        public String Details { get; set; }

        public ExecutionError() { }
    }

    public class SqlFieldInfo
    {
        private String m_Name;
        public Int32? PrimaryKeyIndex { get; set; }
        public String Name
        {
            get
            {
                // Removes every [ and ] wherever they appear, so "[Order Id]" becomes "Order Id".
                // Reading Name before it is set throws NullReferenceException, since m_Name is
                // still null.
                return m_Name.Replace("[", String.Empty).Replace("]", String.Empty);
            }
            set
            {
                m_Name = value;
            }
        }
        public String SqlName
        {
            // Built from the stripped Name, so a stored "[Qty]" and a stored "Qty" both give
            // "[Qty]".
            get { return String.Format("[{0}]", Name); }
        }
        public String OracleName
        {
            // "Qty" gives "QTY"; no quoting is added.
            get { return String.Format("{0}", Name.ToUpper()); }
        }
        public Boolean IsIdentity { get; set; }
        public Boolean IsNullable { get; set; }
        public Type ClrType { get; set; }
        public SqlDbType SqlDbType { get; set; }
        public System.Data.OracleClient.OracleType OracleType { get; set; }
        public String ColumnType { get; set; }
        public Int32 ColumnSize { get; set; }

        public SqlFieldInfo() { }
    }
}
