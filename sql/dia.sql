-- Schema of the spectrometer's "dia" database, in its plainest form, as the add-in's queries
-- read it (SQLite stands in for SQL Server; the stand-in attaches the file as "dia").
-- Type 1 headers are the samples' results; Type 0 headers are their repeat measurements, with
-- the sample's DIADateTime and lower AnalysisNo. Status holds the codes of EvleVo.Data.Status.
CREATE TABLE ANALYSISHEADER (
    AnalysisNo INT NOT NULL PRIMARY KEY,
    SampleNo NVARCHAR(50),
    DIADateTime DATETIME,
    Methode NVARCHAR(50),
    Status SMALLINT,
    Instr NVARCHAR(50),
    Quality NVARCHAR(50),
    QualiVer NVARCHAR(10),
    QualiChk NVARCHAR(10),
    QualiOk NVARCHAR(10),
    CreateDa DATETIME,
    ModDate DATETIME,
    Type SMALLINT NOT NULL
);

CREATE TABLE ANALYSISVALUES (
    AnalysisNo INT NOT NULL,
    ItemName NVARCHAR(20) NOT NULL,
    ItemValue FLOAT,
    Dimension NVARCHAR(10),
    Instrument NVARCHAR(50),
    CalibrationFlag NVARCHAR(5) NOT NULL DEFAULT '',
    QualityFlag NVARCHAR(5) NOT NULL DEFAULT '',
    PRIMARY KEY (AnalysisNo, ItemName)
);

-- A display per method (DisplayName = Methode); its element rows (Typ 'E') give the order.
CREATE TABLE DISPLAYHEADER (
    DisplayNo INT NOT NULL PRIMARY KEY,
    DisplayName NVARCHAR(50)
);

CREATE TABLE DISPLAYDETAIL (
    DisplayNo INT NOT NULL,
    ItemName NVARCHAR(20) NOT NULL,
    Typ NVARCHAR(1),
    LfdNummer INT
);

CREATE TABLE ANALYSISIDENT (
    AnalysisNo INT NOT NULL,
    IdentName NVARCHAR(50) NOT NULL,
    IdentValue NVARCHAR(100)
);
