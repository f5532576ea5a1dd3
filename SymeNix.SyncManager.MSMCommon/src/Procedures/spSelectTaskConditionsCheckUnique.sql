-- The number of (ID_Task, SourceField, DestinationField) combinations held by more than one
-- task condition: 0 when each is unique.
SELECT COUNT(*)
FROM (SELECT ID_Task, SourceField, DestinationField
      FROM TaskConditions
      GROUP BY ID_Task, SourceField, DestinationField
      HAVING COUNT(*) > 1) AS Duplicates;
