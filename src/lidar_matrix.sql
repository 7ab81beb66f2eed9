-- The tables of lidar_matrix that LidarMatrixDBDataContext maps, with their keys. Run it once in
-- a new, empty database, e.g. sqlcmd -S localhost -E -d lidar_matrix -i lidar_matrix.sql

CREATE TABLE dbo.LUC (
    ID UniqueIdentifier NOT NULL,
    URLString Text,
    CreatedAt DateTime NOT NULL,
    latitude Float,
    longitude Float,
    altitude Float,
    Description Text,
    Actived Bit NOT NULL,
    init_sync_date DateTime,
    Remark NVarChar(500),
    CONSTRAINT PK_LUC PRIMARY KEY (ID)
);

CREATE TABLE dbo.LUCAlgrithmParams (
    LUCID UniqueIdentifier NOT NULL,
    XMLParams Text NOT NULL,
    CONSTRAINT PK_LUCAlgrithmParams PRIMARY KEY (LUCID),
    CONSTRAINT FK_LUCAlgrithmParams_LUC FOREIGN KEY (LUCID) REFERENCES dbo.LUC (ID)
);

CREATE TABLE dbo.RawDatas (
    acquiredFrom UniqueIdentifier NOT NULL,
    acquiredAt DateTime NOT NULL,
    A Image NOT NULL,
    B Image NOT NULL,
    heading Float NOT NULL,
    pitch Float NOT NULL,
    latitude Float NOT NULL,
    longitude Float NOT NULL,
    altitude Float NOT NULL,
    energy Float NOT NULL,
    temperature Float NOT NULL,
    numberOfPhoton Int NOT NULL,
    atomPressure Float NOT NULL,
    humidity Float NOT NULL,
    laserTemperature Float NOT NULL,
    innerTemperature Float NOT NULL,
    innerHumidity Float NOT NULL,
    rainRate Float,
    windSpeed Float,
    windDirection Float,
    dewPoint Float,
    resolution Float NOT NULL,
    CONSTRAINT PK_RawDatas PRIMARY KEY (acquiredFrom, acquiredAt)
);

CREATE TABLE dbo.ScanRecord (
    acquiredFrom UniqueIdentifier NOT NULL,
    startAt DateTime NOT NULL,
    endAt DateTime NOT NULL,
    longitude Float NOT NULL,
    latitude Float NOT NULL,
    altitude Float NOT NULL,
    CONSTRAINT PK_ScanRecord PRIMARY KEY (acquiredFrom, startAt)
);

CREATE TABLE dbo.BookMark (
    id UniqueIdentifier NOT NULL,
    luc_id UniqueIdentifier NOT NULL,
    name NChar(255) NOT NULL,
    description NText,
    start_at DateTime NOT NULL,
    days Int NOT NULL,
    snapshot Image NOT NULL,
    create_at DateTime NOT NULL,
    create_by NChar(255),
    CONSTRAINT PK_BookMark PRIMARY KEY (id)
);
