CREATE TABLE [Transactions] (
    [TransactionID] bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [UserCode] varchar(50) NULL,
    [ItemCode] varchar(50) NULL,
    [DateTimeStamp] datetime NULL,
    [TransactionType] smallint NULL,
    [IsSent] bit NULL,
    [IsError] bit NULL,
    [TransactionTypeName] varchar(50) NULL
)
