SELECT ID_TaskCondition, ID_Task, SourceField, DestinationField, Condition
FROM TaskConditions
WHERE ID_TaskCondition = @ID_TaskCondition;
