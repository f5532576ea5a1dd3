INSERT INTO TaskConditions (ID_Task, SourceField, DestinationField, Condition)
VALUES (@ID_Task, @SourceField, @DestinationField, @Condition);
SELECT SCOPE_IDENTITY();
