-- Schema of the bundled database Resources\zenratec_win.sqlite, as shipped (user_version 0).
-- zenratec_win.sqlite beside this file is made from it: sqlite3 zenratec_win.sqlite < zenratec_win.sql
-- NASEntryProperties has no Qtoken column yet: CheckDBVersion adds it at the first start and
-- sets user_version 1 (RepositoryBase.UpdateUserVersion).
PRAGMA page_size = 1024;
PRAGMA user_version = 0;

CREATE TABLE QID (
    ID INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
    QID TEXT,
    AccessToken TEXT,
    RefreshToken TEXT,
    CreatedAt NUMERIC
);

CREATE TABLE NASEntry (
    ID INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
    NASEntryType INTEGER NOT NULL DEFAULT 0,
    AssociatedQID INTEGER,
    Name TEXT,
    IPAddress TEXT,
    CloudDeviceId TEXT,
    MACAddress TEXT,
    ModelName TEXT,
    DisplayModelName TEXT,
    IconPath TEXT,
    IsVPNEnabled INTEGER,
    VPNPort INTEGER,
    Country TEXT,
    CountryCode TEXT,
    Latitude NUMERIC,
    Longitude NUMERIC,
    Latency NUMERIC,
    LastConnected INTEGER
);

CREATE TABLE NASEntryProperties (
    ID INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
    AssociatedNAS INTEGER NOT NULL,
    UserName TEXT,
    Password TEXT,
    IsUserOverriden INTEGER,
    CreatedAt INTEGER,
    UpdatedAt NUMERIC,
    VPNType INTEGER,
    Authentication INTEGER,
    Encryption INTEGER,
    PreSharedKey TEXT,
    LANPort INTEGER,
    LANSecurePort INTEGER,
    InternetPort INTEGER,
    InternetSecurePort INTEGER,
    LANPortUser INTEGER,
    InternetPortUser INTEGER,
    VPNPortUser INTEGER,
    DetectPortAutomatically INTEGER,
    SecureSignIn INTEGER,
    StaySignedIn INTEGER
);

CREATE TABLE ConnectionLog (
    ID INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
    NASID INTEGER,
    NASName TEXT,
    IP TEXT,
    Port INTEGER,
    Type INTEGER,
    Location TEXT,
    Duration NUMERIC,
    Description TEXT,
    CreatedDate INTEGER,
    IsDebug INTEGER NOT NULL DEFAULT 0,
    IsLive INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE QuadrantLog (
    Id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
    RxAvgSpeed NUMERIC,
    TxAvgSpeed NUMERIC,
    NasCount INTEGER,
    TimeStamp INTEGER
);

CREATE TABLE SpeedLog (
    Id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
    NasEntryId INTEGER,
    NasName TEXT,
    IpAddress TEXT,
    VpnType INTEGER,
    TimeStamp INTEGER,
    TimeStampOfConnection INTEGER,
    RxAvgSpeed NUMERIC,
    TxAvgSpeed NUMERIC,
    QuadrantLogId INTEGER
);
