DELETE FROM TypesMapping
WHERE ID_TypeMapping = @ID_TypeMapping;
SELECT @@ROWCOUNT;
