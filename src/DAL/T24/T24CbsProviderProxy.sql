-- Schema of the proxy database (SQLite): the tables that T24CbsProviderProxyEntities and
-- MBLCBSAccountEntities map. Run it once on a new database file.
CREATE TABLE T24CbsRequestEvent (
    RequestId INTEGER PRIMARY KEY AUTOINCREMENT,
    RequestDate DATETIME NOT NULL,
    RequestType TINYINT NOT NULL,
    TraceId NVARCHAR(50),
    IsSucessful BIT NOT NULL,
    Args NVARCHAR(200)
);

CREATE TABLE CbsProxySetting (
    LookupKey NVARCHAR(100) NOT NULL PRIMARY KEY,
    Value NVARCHAR(500)
);

CREATE TABLE T24CbsTraceIdWiseTransactionProfile (
    TraceId NVARCHAR(50) NOT NULL PRIMARY KEY,
    CbsFtTxNo NVARCHAR(50),
    CbsAuthorizationTxNo NVARCHAR(50),
    CbsOutwardCollectionTxNo NVARCHAR(50),
    CbsOutwardCollectionAuthorizationTxNo NVARCHAR(50),
    Status TINYINT NOT NULL,
    LastErrorCode NVARCHAR(50),
    LastErrorMessage NVARCHAR(100),
    InsertDate DATETIME NOT NULL,
    LastProcessDate DATETIME NOT NULL,
    CbsOutwardCCNo NVARCHAR(50)
);

CREATE TABLE AccountMapper (
    RoutingNumber NVARCHAR(20) NOT NULL,
    ChequeAccount NVARCHAR(50) NOT NULL,
    CbsAccount NVARCHAR(50),
    PRIMARY KEY (RoutingNumber, ChequeAccount)
);
