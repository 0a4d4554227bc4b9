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
    IsActive int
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
    DateFormat varchar(20),
    UPCFromTextFile bit,
    UnitFromVolume bit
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
