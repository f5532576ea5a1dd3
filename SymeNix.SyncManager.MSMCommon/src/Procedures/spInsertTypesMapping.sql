INSERT INTO TypesMapping (CLRType, NullableCLRType, SQLType, ORACLEType)
VALUES (@CLRType, @NullableCLRType, @SQLType, @ORACLEType);
SELECT SCOPE_IDENTITY();
