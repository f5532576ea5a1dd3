SELECT ID_TypeMapping, CLRType, NullableCLRType, SQLType, ORACLEType
FROM TypesMapping
ORDER BY ID_TypeMapping;
