UPDATE TypesMapping
SET CLRType = @CLRType, NullableCLRType = @NullableCLRType, SQLType = @SQLType, ORACLEType = @ORACLEType
WHERE ID_TypeMapping = @ID_TypeMapping;
SELECT @@ROWCOUNT;
