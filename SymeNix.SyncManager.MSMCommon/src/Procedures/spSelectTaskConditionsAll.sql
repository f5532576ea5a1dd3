SELECT ID_TaskCondition, ID_Task, SourceField, DestinationField, Condition
FROM TaskConditions
ORDER BY ID_TaskCondition;
