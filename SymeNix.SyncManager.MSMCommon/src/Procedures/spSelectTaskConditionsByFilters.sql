-- A NULL parameter puts no filter on its column.
SELECT ID_TaskCondition, ID_Task, SourceField, DestinationField, Condition
FROM TaskConditions
WHERE (@ID_Task IS NULL OR ID_Task = @ID_Task)
  AND (@SourceField IS NULL OR SourceField = @SourceField)
  AND (@DestinationField IS NULL OR DestinationField = @DestinationField)
  AND (@Condition IS NULL OR Condition = @Condition)
ORDER BY ID_TaskCondition;
