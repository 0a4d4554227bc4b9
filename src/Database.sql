-- The tables FileInspection reads and writes in its SQL Server database, each column named as the
-- program's own statements name it. Plain types that SQL Server and SQLite both accept.

CREATE TABLE SETTINGS (
    ID varchar(50) PRIMARY KEY,
    NAME varchar(500)
);

CREATE TABLE PDistributor (
    DistributorId varchar(15) PRIMARY KEY,
    ERPCODE varchar(50),
    Distributor varchar(200),
    IsActive int,
    UPCFromTextFile bit,
    UnitFromVolume bit
);

CREATE TABLE FileTypeMaster (
    Id int PRIMARY KEY,
    ControlId varchar(20)
);

CREATE TABLE DistributorFileTypeSettings (
    DistributorId varchar(15),
    FileType int,
    FileExtension int,
    FileSequence varchar(500),
    NamingConvension varchar(5),
    NoOfFiles int,
    DateFormat varchar(20)
);

-- Column order is the order of the program's "insert into FileWiseHashCode values (...)".
CREATE TABLE FileWiseHashCode (
    FileName varchar(200),
    HashCode varchar(50),
    DistributorId varchar(15),
    LastImportDate datetime,
    FileType varchar(20),
    FileSize varchar(50),
    LM_DBSale float,
    CM_DBSale float,
    LM_FileSale float,
    CM_FileSale float,
    MinDate datetime,
    MaxDate datetime,
    Approved bit,
    Rejected bit,
    WinAppImportTime datetime,
    ApprovalTime datetime,
    IsReSent bit,
    HasPostDatedData bit
);

-- The sales tables read by the first-time split (FIRSTSPLITIMP=True), with the items they link to.
CREATE TABLE PItem (
    ItemId int PRIMARY KEY,
    bpc int,
    Volume float
);

CREATE TABLE PItemCompetition (
    ItemId int PRIMARY KEY,
    bpc int,
    Volume float
);

CREATE TABLE ItemLink (
    DistributorId varchar(15),
    Code varchar(50),
    TargetId int,
    Status varchar(1),
    UnitFromVolume bit,
    QuantityInCase bit
);

CREATE TABLE Sales (
    DistributorId varchar(15),
    ItemId int,
    ItemCode varchar(50),
    Vouchernumber varchar(50),
    VoucherDate datetime,
    CustomerCode varchar(50),
    SaleQuantity float,
    FreeQuantity float,
    ChalanNumber varchar(50),
    ChalanDate datetime,
    txtBPC int,
    PriceToStockiest float
);

CREATE TABLE CompetitionSales (
    DistributorId varchar(15),
    ItemId int,
    ItemCode varchar(50),
    Vouchernumber varchar(50),
    VoucherDate datetime,
    CustomerCode varchar(50),
    SaleQuantity float,
    FreeQuantity float,
    ChalanNumber varchar(50),
    ChalanDate datetime,
    txtBPC int,
    PriceToStockiest float
);

CREATE TABLE Purchases (
    DistributorId varchar(15),
    ItemId int,
    ItemCode varchar(50),
    Vouchernumber varchar(50),
    VoucherDate datetime,
    SupplierCode varchar(50),
    PurchaseQuantity float,
    FreeQuantity float,
    BillNumber varchar(50),
    BillDate datetime,
    txtBPC int,
    PriceToStockiest float
);

CREATE TABLE CompetitionPurchases (
    DistributorId varchar(15),
    ItemId int,
    ItemCode varchar(50),
    Vouchernumber varchar(50),
    VoucherDate datetime,
    SupplierCode varchar(50),
    PurchaseQuantity float,
    FreeQuantity float,
    BillNumber varchar(50),
    BillDate datetime,
    txtBPC int,
    PriceToStockiest float
);

CREATE TABLE OtherTransaction (
    DistributorId varchar(15),
    ItemId int,
    ItemCode varchar(50),
    Vouchernumber varchar(50),
    VoucherDate datetime,
    CustomerCode varchar(50),
    SaleQuantity float,
    FreeQuantity float,
    ChalanNumber varchar(50),
    ChalanDate datetime,
    txtBPC int,
    PriceToStockiest float
);

CREATE TABLE CompetitionOtherTransaction (
    DistributorId varchar(15),
    ItemId int,
    ItemCode varchar(50),
    Vouchernumber varchar(50),
    VoucherDate datetime,
    CustomerCode varchar(50),
    SaleQuantity float,
    FreeQuantity float,
    ChalanNumber varchar(50),
    ChalanDate datetime,
    txtBPC int,
    PriceToStockiest float
);

CREATE TABLE SPLITFILEINFO (
    DistributorId varchar(15),
    FileName varchar(200),
    HashCode varchar(50),
    SplitDate datetime
);

INSERT INTO FileTypeMaster VALUES (1, 'TXT');
INSERT INTO FileTypeMaster VALUES (2, 'CSV');
INSERT INTO FileTypeMaster VALUES (3, 'txt');
INSERT INTO FileTypeMaster VALUES (4, 'csv');
INSERT INTO FileTypeMaster VALUES (5, 'UNKNOWN');
