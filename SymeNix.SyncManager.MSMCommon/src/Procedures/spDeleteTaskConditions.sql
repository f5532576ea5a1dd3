DELETE FROM TaskConditions
WHERE ID_TaskCondition = @ID_TaskCondition;
SELECT @@ROWCOUNT;
