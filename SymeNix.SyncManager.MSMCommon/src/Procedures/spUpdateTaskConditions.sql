UPDATE TaskConditions
SET ID_Task = @ID_Task, SourceField = @SourceField, DestinationField = @DestinationField, Condition = @Condition
WHERE ID_TaskCondition = @ID_TaskCondition;
SELECT @@ROWCOUNT;
