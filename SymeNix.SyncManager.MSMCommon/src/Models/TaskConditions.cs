/*
 * Holds one task condition row and turns it into a SQL predicate. TaskConditions stores two IDs,
 * two field names and a numeric Condition, and each setter raises PropertyChanged.
 * TaskConditionsEx copies those values and reads Condition as a ConditionsTypes value. It then
 * formats the row as a comparison between the source column and a parameter named after the
 * destination field.
 */
using System;

namespace SymeNix.SyncManager.MSMCommon.Models
{
    public class TaskConditions : BaseModel
    {
        private Int64 m_ID_TaskCondition;
        private Int64 m_ID_Task;
        private String m_SourceField;
        private String m_DestinationField;
        private Int16 m_Condition;

        public Int64 ID_TaskCondition
        {
            get
            {
                return m_ID_TaskCondition;
            }
            set
            {
                m_ID_TaskCondition = value;
                OnPropertyChanged("ID_TaskCondition");
            }
        }
        public Int64 ID_Task
        {
            get
            {
                return m_ID_Task;
            }
            set
            {
                m_ID_Task = value;
                OnPropertyChanged("ID_Task");
            }
        }
        public String SourceField
        {
            get
            {
                return m_SourceField;
            }
            set
            {
                m_SourceField = value;
                OnPropertyChanged("SourceField");
            }
        }
        public String DestinationField
        {
            get
            {
                return m_DestinationField;
            }
            set
            {
                m_DestinationField = value;
                OnPropertyChanged("DestinationField");
            }
        }
        public Int16 Condition
        {
            get
            {
                return m_Condition;
            }
            set
            {
                m_Condition = value;
                OnPropertyChanged("Condition");
            }
        }
    }

    public class TaskConditionsEx : TaskConditions
    {
        public TaskConditionsEx() { }

        /// <summary>
        /// The copy goes through the setters, so each assignment raises PropertyChanged, but no
        /// handler can be attached to an object still under construction.
        /// </summary>
        public TaskConditionsEx(TaskConditions Condition)
        {
            this.Condition = Condition.Condition;
            this.DestinationField = Condition.DestinationField;
            this.ID_Task = Condition.ID_Task;
            this.ID_TaskCondition = Condition.ID_TaskCondition;
            this.SourceField = Condition.SourceField;
        }

        public ConditionsTypes ConditionType
        {
            get
            {
                // A plain cast, so a number with no named ConditionsTypes member converts without
                // error and matches no case in ToString.
                return (ConditionsTypes)Condition;
            }
        }

        public override string ToString()
        {
            // Stays empty when ConditionType matches none of the five cases, leaving the predicate
            // with no operator between the two names.
            var cond = String.Empty;

            switch (ConditionType)
            {
                case ConditionsTypes.Minor:
                    cond = "<";
                    break;
                case ConditionsTypes.MinorEqual:
                    cond = "<=";
                    break;
                case ConditionsTypes.Equal:
                    cond = "=";
                    break;
                case ConditionsTypes.MayorEqual:
                    cond = ">=";
                    break;
                case ConditionsTypes.Mayor:
                    cond = ">";
                    break;
            }


            // For SourceField Price, Minor and DestinationField NewPrice this gives "(Price <
            // @NewPrice OR (Price IS NULL AND @NewPrice IS NOT NULL))". The second branch exists
            // because a comparison with NULL is never true in SQL, so a null source column would
            // otherwise never match a non-null parameter. Both names are inserted as given,
            // without brackets.
            return String.Format("({0} {1} @{2} OR ({0} IS NULL AND @{2} IS NOT NULL))", SourceField, cond, DestinationField);
        }
    }
}
