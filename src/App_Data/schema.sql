-- Users, stores and tasks are entered by the office; the service reads them and writes the rest.
CREATE TABLE Users (
    UserId INTEGER PRIMARY KEY,
    FirstName TEXT,
    LastName TEXT,
    Email TEXT,
    UserName TEXT NOT NULL UNIQUE,
    PasswordHash TEXT, -- SHA-256 of the password, lower-case hex
    DeviceId TEXT
);

CREATE TABLE Stores (
    StoreId INTEGER PRIMARY KEY,
    StoreName TEXT NOT NULL,
    Latitude REAL NOT NULL,
    Longitude REAL NOT NULL,
    AddressLine1 TEXT,
    AddressLine2 TEXT,
    District TEXT,
    City TEXT,
    Provience TEXT
);

CREATE TABLE Tasks (
    TaskId INTEGER PRIMARY KEY,
    UserId INTEGER NOT NULL REFERENCES Users (UserId),
    StoreId INTEGER NOT NULL REFERENCES Stores (StoreId),
    Description TEXT
);

CREATE TABLE RegularCheckIns (
    CheckInId INTEGER PRIMARY KEY,
    UserId INTEGER NOT NULL,
    Latitude REAL NOT NULL,
    Longitude REAL NOT NULL,
    CreatedAt DATETIME NOT NULL
);

CREATE TABLE TaskCheckIns (
    CheckInId INTEGER PRIMARY KEY,
    TaskId INTEGER NOT NULL,
    CheckedInAt DATETIME NOT NULL,
    CheckedOutAt DATETIME,
    Notes TEXT
);

CREATE TABLE StoreCheckIns (
    CheckInId INTEGER PRIMARY KEY,
    StoreId INTEGER NOT NULL,
    StoreName TEXT,
    UserId INTEGER NOT NULL,
    Latitude REAL NOT NULL,
    Longitude REAL NOT NULL,
    CheckedInAt DATETIME NOT NULL
);

CREATE TABLE Issues (
    IssueId INTEGER PRIMARY KEY,
    IssueType TEXT NOT NULL,
    UserId INTEGER NOT NULL,
    StoreId INTEGER NOT NULL,
    StoreName TEXT,
    TaskId INTEGER NOT NULL,
    Latitude REAL NOT NULL,
    Longitude REAL NOT NULL,
    CreatedAt DATETIME NOT NULL
);

CREATE TABLE Photos (
    PhotoId INTEGER PRIMARY KEY,
    StoreId INTEGER NOT NULL,
    UserId INTEGER NOT NULL,
    DevicePhotoId INTEGER NOT NULL,
    Latitude REAL NOT NULL,
    Longitude REAL NOT NULL,
    CreatedAt DATETIME NOT NULL
);
