-- Write-ahead logging: opening a connection and reading do not wait on a writer, so the segment
-- timer's writes may overlap the other reads and writes of the program.
PRAGMA journal_mode = WAL;

CREATE TABLE DownloadHistory (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT,
    OriginalAddress TEXT,
    VideoAddress TEXT,
    AudioAddress TEXT,
    VideoSavePath TEXT,
    AudioSavePath TEXT,
    TotalBytes INTEGER,
    Format TEXT,
    Quality TEXT,
    CreatedTime DATETIME,
    CompletedTime DATETIME,
    TotalDownloadTime INTEGER
);

CREATE TABLE DownloadSegment (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    SegmentId INTEGER,
    BytesTransferred INTEGER,
    HistoryId INTEGER REFERENCES DownloadHistory(Id) ON DELETE CASCADE,
    Type TEXT
);

-- System.Data.SQLite 2.0.4 never applies "foreign keys=true" of the connection string (it only
-- ever sends PRAGMA foreign_keys=OFF), so this trigger does the cascade as well.
CREATE TRIGGER DeleteDownloadSegments AFTER DELETE ON DownloadHistory
BEGIN
    DELETE FROM DownloadSegment WHERE HistoryId = old.Id;
END;

CREATE TABLE AppConfig (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    IsMonitorClipboard BOOLEAN,
    IsAutoStartUnfinishedTasks BOOLEAN,
    LastSaveFolder TEXT,
    ParallelDownloadCount INTEGER
);

INSERT INTO AppConfig VALUES (1, 1, 0, NULL, 5);
