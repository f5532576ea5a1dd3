-- Tables read by DAL_TaskConditions and DAL_TypesMapping (T-SQL). NOT NULL where BuildEntity
-- cannot take a NULL: Convert.ToInt64 and Convert.ToInt16 throw on DBNull.
CREATE TABLE TaskConditions (
    ID_TaskCondition BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ID_Task BIGINT NOT NULL,
    SourceField VARCHAR(50) NULL,
    DestinationField VARCHAR(50) NULL,
    Condition SMALLINT NOT NULL
);

CREATE TABLE TypesMapping (
    ID_TypeMapping BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    CLRType VARCHAR(50) NULL,
    NullableCLRType VARCHAR(50) NULL,
    SQLType VARCHAR(50) NULL,
    ORACLEType VARCHAR(50) NULL
);
