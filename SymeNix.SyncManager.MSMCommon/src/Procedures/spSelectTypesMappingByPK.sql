SELECT ID_TypeMapping, CLRType, NullableCLRType, SQLType, ORACLEType
FROM TypesMapping
WHERE ID_TypeMapping = @ID_TypeMapping;
