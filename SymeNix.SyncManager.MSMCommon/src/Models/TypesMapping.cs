/*
 * A TypesMapping is one row of the TypesMapping table: a CLR type name, its nullable form, and the
 * names SQL Server and Oracle give that type, keyed by ID_TypeMapping. Every setter stores the
 * value and then calls BaseModel's OnPropertyChanged with the property's own name. TypeMappingEx
 * builds a new instance from an existing mapping through those same setters.
 */
using System;

namespace SymeNix.SyncManager.MSMCommon.Models
{
    /// <summary>
    /// One CLR type with the names SQL Server and Oracle give it.
    /// </summary>
    public class TypesMapping : BaseModel
    {
        private Int64 m_ID_TypeMapping;
        private String m_CLRType;
        /// <summary>
        /// This field stays null when a type has no nullable form, as the String row in
        /// DataAccessTests shows.
        /// </summary>
        private String m_NullableCLRType;
        private String m_SQLType;
        private String m_ORACLEType;

        public Int64 ID_TypeMapping
        {
            get
            {
                return m_ID_TypeMapping;
            }
            set
            {
                m_ID_TypeMapping = value;
                OnPropertyChanged("ID_TypeMapping");
            }
        }
        public String CLRType
        {
            get
            {
                return m_CLRType;
            }
            set
            {
                m_CLRType = value;
                OnPropertyChanged("CLRType");
            }
        }
        public String NullableCLRType
        {
            get
            {
                return m_NullableCLRType;
            }
            set
            {
                m_NullableCLRType = value;
                OnPropertyChanged("NullableCLRType");
            }
        }
        public String SQLType
        {
            get
            {
                return m_SQLType;
            }
            set
            {
                m_SQLType = value;
                OnPropertyChanged("SQLType");
            }
        }
        /// <summary>
        /// TypeMappingLoader.GetMapping matches against this name when it is asked for
        /// DBEngineType.Oracle.
        /// </summary>
        public String ORACLEType
        {
            get
            {
                return m_ORACLEType;
            }
            set
            {
                m_ORACLEType = value;
                OnPropertyChanged("ORACLEType");
            }
        }
    }

    public class TypeMappingEx : TypesMapping
    {
        public TypeMappingEx() { }

        /// <summary>
        /// Each value goes through its setter, so the copy raises a change notification for all
        /// five properties.
        /// </summary>
        public TypeMappingEx(TypesMapping Mapping)
        {
            this.CLRType = Mapping.CLRType;
            this.ID_TypeMapping = Mapping.ID_TypeMapping;
            this.NullableCLRType = Mapping.NullableCLRType;
            this.ORACLEType = Mapping.ORACLEType;
            this.SQLType = Mapping.SQLType;
        }
    }
}
