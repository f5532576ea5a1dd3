-- A NULL parameter puts no filter on its column.
SELECT ID_TypeMapping, CLRType, NullableCLRType, SQLType, ORACLEType
FROM TypesMapping
WHERE (@CLRType IS NULL OR CLRType = @CLRType)
  AND (@NullableCLRType IS NULL OR NullableCLRType = @NullableCLRType)
  AND (@SQLType IS NULL OR SQLType = @SQLType)
  AND (@ORACLEType IS NULL OR ORACLEType = @ORACLEType)
ORDER BY ID_TypeMapping;
