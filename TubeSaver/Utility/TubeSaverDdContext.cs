/*
 * Stores and reads download history records, the per-download segment progress and the app
 * settings row in a SQLite database file, and exposes them through one shared instance returned by
 * Default. Every method opens its own connection from the static connection string inside a using
 * block, so no connection or command is kept between calls. Writes to DownloadHistory and
 * DownloadSegment run in a transaction that commits on success and rolls back on any exception,
 * while the AppConfig update runs without one. Failures are logged and turned into false, an empty
 * list or default settings, except when adding a download record, which rethrows. A history row
 * counts as unfinished while its CompletedTime is NULL, so UpdateDownloadItemCompletedInfo moves a
 * record from GetUnfinishedItems to GetCompletedItems.
 */
namespace TubeSaver.Utility
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Data.SQLite;
    using System.Linq;
    using System.Text;
    using TubeSaver.Crawler;
    using TubeSaver.Models;

    /// <summary>
    /// Data access class; callers reach it only through Default, because the instance constructor
    /// is private.
    /// </summary>
    public class TubeSaverDdContext
    {
        /// <summary>
        /// Runs once before the first use of the type and fills both readonly static fields. The
        /// instance constructor does nothing, so creating the instance before the connection string
        /// is built does no harm.
        /// </summary>
        static TubeSaverDdContext()
        {
            _dbContext = new TubeSaverDdContext();
            // FailIfMissing=true makes Open throw when the database file does not exist, instead
            // of creating an empty file without tables. Pooling=true lets the many short-lived
            // connections opened below reuse pooled handles. Synchronous=Off skips waiting for
            // writes to reach disk, and foreign keys=true turns on enforcement of any foreign key
            // constraints the schema defines.
            _connectionString = string.Format("Data Source={0};Pooling=true;FailIfMissing=true;Synchronous=Off;foreign keys=true", ConstantResource.DatabaseFilePath);
        }

        private TubeSaverDdContext()
        {
        }

        /// <summary>
        /// The one shared instance built by the static constructor; every caller gets the same
        /// object.
        /// </summary>
        public static TubeSaverDdContext Default
        {
            get { return _dbContext; }
        }

        /// <summary>
        /// Inserts a new history row and returns the rowid SQLite assigned, also writing it back
        /// into item.Id. Unlike the other write methods, a failure is rolled back, logged and
        /// rethrown rather than turned into a return value, so callers must catch it.
        /// </summary>
        public long AddNewDownloadItem(DownloadRecord item)
        {
            using (var conn = new SQLiteConnection(_connectionString))
            {
                conn.Open();
                using (var command = new SQLiteCommand())
                {
                    command.Connection = conn;
                    var tran = conn.BeginTransaction();
                    try
                    {
                        // The insert lists no columns, so the thirteen parameters must stay in the
                        // table's column order. The appended select returns the rowid of this
                        // insert on the same connection, and that rowid becomes the record Id.
                        command.CommandText = "insert into DownloadHistory values(@Id,@Name, @OriginalAddress,@VideoAddress,@AudioAddress,@VideoSavePath,@AudioSavePath,@TotalBytes,@Format,@Quality,@CreatedTime,@CompletedTime,@TotalDownloadTime);select last_insert_rowid();";
                        command.Prepare();
                        command.Parameters.AddRange(new[] 
                        {
                            new SQLiteParameter("@Id", null), 
                            new SQLiteParameter("@Name", item.Name), 
                            new SQLiteParameter("@OriginalAddress", item.OriginalAddress), 
                            new SQLiteParameter("@VideoAddress", item.VideoAddress),
                            new SQLiteParameter("@AudioAddress", item.AudioAddress), 
                            new SQLiteParameter("@VideoSavePath", item.VideoSavePath),
                            new SQLiteParameter("@AudioSavePath", item.AudioSavePath),
                            new SQLiteParameter("@TotalBytes", item.TotalBytes),
                            new SQLiteParameter("@Format", item.Format),
                            new SQLiteParameter("@Quality", item.Quality),
                            new SQLiteParameter("@CreatedTime", item.CreatedTime),
                            new SQLiteParameter("@CompletedTime", item.CompletedTime),
                            new SQLiteParameter("@TotalDownloadTime", item.TotalDownloadTime)});
                        // ExecuteScalar yields the value of the select last_insert_rowid()
                        // statement. SQLite returns integers as Int64, which is why the cast to
                        // long is used.
                        item.Id = (long)command.ExecuteScalar();
                        tran.Commit();

                        return item.Id;
                    }
                    catch (Exception ex)
                    {
                        // Undoes the partial insert before logging, so a failed add leaves no
                        // half-written history row behind.
                        tran.Rollback();
                        LogHelper.PrintLog(string.Format("Add new download task {0} failed. Exception: \r\n{1}", item.Name, ex.ToString()), consoleLog: true);
                        throw ex;
                    }
                }

            }
        }

        #region Update download item

        /// <summary>
        /// Changes only TotalBytes, VideoAddress and AudioAddress; name, paths, format, quality and
        /// times keep their stored values. A database error and an Id with no matching row both
        /// give false, so callers cannot tell them apart.
        /// </summary>
        public bool UpdateDownloadItemInfo(DownloadRecord item)
        {
            using (var conn = new SQLiteConnection(_connectionString))
            {
                conn.Open();
                using (var command = new SQLiteCommand())
                {
                    command.Connection = conn;
                    var tran = conn.BeginTransaction();
                    try
                    {
                        // Rows are matched by Id, so jobs that share a name keep their own values.
                        command.CommandText = "update DownloadHistory set " +
                            "TotalBytes=@TotalBytes, VideoAddress=@VideoAddress, AudioAddress=@AudioAddress where Id=@Id";
                        command.Prepare();
                        command.Parameters.AddRange(new[] 
                        {
                            new SQLiteParameter("@VideoAddress", item.VideoAddress), 
                            new SQLiteParameter("@AudioAddress", item.AudioAddress), 
                            new SQLiteParameter("@TotalBytes", item.TotalBytes),
                            new SQLiteParameter("@Id", item.Id)});

                        var result = command.ExecuteNonQuery();
                        tran.Commit();

                        // True only when exactly one row changed. Zero rows, meaning no job with
                        // that Id, gives false.
                        return (result == 1);
                    }
                    catch (Exception ex)
                    {
                        tran.Rollback();
                        LogHelper.PrintLog(string.Format("Update download task failed. Exception: \r\n{0}", ex.ToString()), consoleLog: true);
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Writes only CompletedTime. A non-null value makes the row match the completed query in
        /// GetDownloadingItemsCore, and a null value puts it back among the unfinished items.
        /// </summary>
        public bool UpdateDownloadItemCompletedInfo(DownloadRecord item)
        {
            using (var conn = new SQLiteConnection(_connectionString))
            {
                conn.Open();
                using (var command = new SQLiteCommand())
                {
                    command.Connection = conn;
                    var tran = conn.BeginTransaction();
                    try
                    {
                        // Matched by Id, like the info update, so another job with the same name
                        // stays unfinished.
                        command.CommandText = "update DownloadHistory set CompletedTime=@CompletedTime where Id=@Id";
                        command.Prepare();
                        command.Parameters.AddRange(new[] 
                        {
                            new SQLiteParameter("@CompletedTime", item.CompletedTime),
                            new SQLiteParameter("@Id", item.Id)});

                        var result = command.ExecuteNonQuery();
                        tran.Commit();

                        return (result == 1);
                    }
                    catch (Exception ex)
                    {
                        tran.Rollback();
                        LogHelper.PrintLog(string.Format("Update download task failed. Exception: \r\n{0}", ex.ToString()), consoleLog: true);
                        return false;
                    }
                }
            }
        }

        #endregion

        #region Delete download item

        /// <summary>
        /// Deletes the history row with item.Id and returns true after commit even when no row had
        /// that Id; only an exception gives false. Segment rows for the record are removed
        /// separately by DeleteDownloadSegments.
        /// </summary>
        public bool DeleteDownloadItem(DownloadRecord item)
        {
            using (var conn = new SQLiteConnection(_connectionString))
            {
                conn.Open();
                using (var command = new SQLiteCommand())
                {
                    command.Connection = conn;
                    var tran = conn.BeginTransaction();
                    try
                    {
                        command.CommandText = "DELETE FROM DownloadHistory WHERE DownloadHistory.Id=@Id";
                        command.Prepare();
                        command.Parameters.Add(new SQLiteParameter("@Id", item.Id));
                        command.ExecuteNonQuery();
                        tran.Commit();

                        return true;
                    }
                    catch (Exception ex)
                    {
                        tran.Rollback();
                        LogHelper.PrintLog(string.Format("Delete download task failed. Exception: \r\n{0}", ex.ToString()), consoleLog: true);
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Deletes every listed record inside one transaction, so an exception on any item rolls
        /// back the deletes already run for earlier items in the list. An empty list commits
        /// nothing and still returns true.
        /// </summary>
        public bool DeleteDownloadItems(IList<DownloadRecord> items)
        {
            using (var conn = new SQLiteConnection(_connectionString))
            {
                conn.Open();
                using (var command = new SQLiteCommand())
                {
                    command.Connection = conn;
                    var tran = conn.BeginTransaction();
                    try
                    {
                        command.CommandText = "DELETE FROM DownloadHistory WHERE DownloadHistory.Id=@Id";
                        command.Prepare();
                        foreach (var downloadItem in items)
                        {
                            command.Parameters.Add(new SQLiteParameter("@Id", downloadItem.Id));
                            command.ExecuteNonQuery();
                        }

                        tran.Commit();

                        return true;
                    }
                    catch (Exception ex)
                    {
                        tran.Rollback();
                        LogHelper.PrintLog(string.Format("Delete download task failed. Exception: \r\n{0}", ex.ToString()), consoleLog: true);
                        return false;
                    }
                }
            }
        }

        #endregion

        #region Download segments operation

        public bool AddDownloadSegments(IEnumerable<SegmentInfo> segments)
        {
            using (var conn = new SQLiteConnection(_connectionString))
            {
                conn.Open();
                using (var command = new SQLiteCommand())
                {
                    command.Connection = conn;
                    var tran = conn.BeginTransaction();
                    try
                    {
                        // Positional insert like the history insert: the five values must match
                        // the DownloadSegment column order, which GetDownloadSegmentInfos and
                        // GetDownloadingItemsCore depend on when they read columns by index.
                        command.CommandText = "insert into DownloadSegment values(@Id,@SegmentId, @BytesTransferred,@HistoryId,@Type)";
                        command.Prepare();
                        foreach (var item in segments)
                        {
                            command.Parameters.AddRange(new[] 
                            {
                                new SQLiteParameter("@Id", null), 
                                new SQLiteParameter("@SegmentId", item.SegmentId), 
                                new SQLiteParameter("@BytesTransferred", item.BytesTransferred), 
                                new SQLiteParameter("@HistoryId", item.HistoryId),
                                new SQLiteParameter("@Type", item.Type)});
                            command.ExecuteNonQuery();
                        }
                        tran.Commit();

                        return true;
                    }
                    catch (Exception ex)
                    {
                        tran.Rollback();
                        LogHelper.PrintLog(string.Format("Add download segments failed. Exception: \r\n{0}", ex.ToString()), consoleLog: true);
                        return false;
                    }
                }

            }
        }

        /// <summary>
        /// Writes progress for many segments in one transaction. A segment is found by the
        /// HistoryId, SegmentId and Type trio, and a segment with no stored row changes nothing
        /// without raising an error, so the result is still true.
        /// </summary>
        public bool UpdateDownloadSegments(IEnumerable<SegmentInfo> segments)
        {
            using (var conn = new SQLiteConnection(_connectionString))
            {
                conn.Open();
                using (var command = new SQLiteCommand())
                {
                    command.Connection = conn;
                    var tran = conn.BeginTransaction();
                    try
                    {
                        command.CommandText = "update DownloadSegment set BytesTransferred=@BytesTransferred where HistoryId=@HistoryId and SegmentId=@SegmentId and Type=@Type";
                        command.Prepare();
                        foreach (var item in segments)
                        {
                            command.Parameters.AddRange(new[] 
                            {
                                new SQLiteParameter("@BytesTransferred", item.BytesTransferred), 
                                new SQLiteParameter("@HistoryId", item.HistoryId),
                                new SQLiteParameter("@SegmentId", item.SegmentId),
                                new SQLiteParameter("@Type", item.Type)});

                            command.ExecuteNonQuery();
                        }
                        tran.Commit();

                        return true;
                    }
                    catch (Exception ex)
                    {
                        tran.Rollback();
                        // When the exception wraps another one, only the inner exception is
                        // logged; otherwise the exception itself is logged.
                        if (ex.InnerException != null)
                        {
                            LogHelper.PrintLog(string.Format("UpdateDownloadSegment failed. Exception: \r\n{0}", ex.InnerException.ToString()), consoleLog: true);
                        }
                        else
                        {
                            LogHelper.PrintLog(string.Format("Update download segments failed. Exception: \r\n{0}", ex.ToString()), consoleLog: true);
                        }
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Removes every segment row whose HistoryId equals item.Id, in one statement. It returns
        /// true even when the record had no segments.
        /// </summary>
        public bool DeleteDownloadSegments(DownloadRecord item)
        {
            using (var conn = new SQLiteConnection(_connectionString))
            {
                conn.Open();
                using (var command = new SQLiteCommand())
                {
                    command.Connection = conn;
                    var tran = conn.BeginTransaction();
                    try
                    {
                        command.CommandText = "delete from DownloadSegment where HistoryId=@HistoryId";
                        command.Prepare();

                        command.Parameters.AddRange(new[] { new SQLiteParameter("@HistoryId", item.Id) });
                        command.ExecuteNonQuery();

                        tran.Commit();

                        return true;
                    }
                    catch (Exception ex)
                    {
                        tran.Rollback();
                        LogHelper.PrintLog(string.Format("Delete download segments failed. Exception: \r\n{0}", ex.ToString()), consoleLog: true);
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Single-segment form of UpdateDownloadSegments with the same three-column key. Here the
        /// row count is checked, so a segment with no stored row gives false instead of true.
        /// </summary>
        public bool UpdateDownloadSegment(SegmentInfo segment)
        {
            using (var conn = new SQLiteConnection(_connectionString))
            {
                conn.Open();
                using (var command = new SQLiteCommand())
                {
                    command.Connection = conn;
                    var tran = conn.BeginTransaction();
                    try
                    {
                        command.CommandText = "update DownloadSegment set BytesTransferred=@BytesTransferred where HistoryId=@HistoryId and SegmentId=@SegmentId and Type=@Type";
                        command.Prepare();
                        command.Parameters.AddRange(new[] 
                        {
                            new SQLiteParameter("@BytesTransferred", segment.BytesTransferred), 
                            new SQLiteParameter("@HistoryId", segment.HistoryId),
                            new SQLiteParameter("@SegmentId", segment.SegmentId),
                            new SQLiteParameter("@Type", segment.Type)});

                        var result = command.ExecuteNonQuery();
                        tran.Commit();

                        return (result == 1);
                    }
                    catch (Exception ex)
                    {
                        tran.Rollback();
                        LogHelper.PrintLog(string.Format("Update single download segment failed. Exception: \r\n{0}", ex.ToString()), consoleLog: true);
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Reads without a transaction and returns one SegmentInfo per stored row for the given
        /// history id, or an empty list when there are none. Any exception, including a Type text
        /// that is not a DownloadObjectType name, is logged and also gives an empty list, so a
        /// single unreadable row empties the whole result.
        /// </summary>
        public List<SegmentInfo> GetDownloadSegmentInfos(long historyId)
        {
            try
            {
                using (var conn = new SQLiteConnection(_connectionString))
                {
                    conn.Open();
                    using (var command = new SQLiteCommand())
                    {
                        command.Connection = conn;
                        command.CommandText = "select * from DownloadSegment where HistoryId=@HistoryId";
                        command.Prepare();
                        command.Parameters.Add(new SQLiteParameter("@HistoryId", historyId));

                        using (var reader = command.ExecuteReader())
                        {
                            var segments = new List<SegmentInfo>();
                            while (reader.Read())
                            {
                                // Columns are read by position following the insert order (Id,
                                // SegmentId, BytesTransferred, HistoryId, Type). HistoryId is
                                // taken from the argument rather than from column 3, and Type is
                                // stored as text and parsed back into the enum.
                                segments.Add(new SegmentInfo()
                                {
                                    HistoryId = historyId,
                                    SegmentId = reader.GetInt32(1),
                                    BytesTransferred = reader.GetInt64(2),
                                    Type = (DownloadObjectType)Enum.Parse(typeof(DownloadObjectType), reader.GetString(4))
                                });
                            }
                            return segments;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.PrintLog(string.Format("Get download segments info failed. Exception: \r\n{0}", ex.ToString()), consoleLog: true);

                return new List<SegmentInfo>();
            }
        }

        #endregion

        /// <summary>
        /// Records whose CompletedTime is NULL, newest first, with no row limit.
        /// </summary>
        public IEnumerable<DownloadRecord> GetUnfinishedItems()
        {
            return GetDownloadingItemsCore(false);
        }

        /// <summary>
        /// Records whose CompletedTime is set, newest first, capped by the query's LIMIT.
        /// </summary>
        public IEnumerable<DownloadRecord> GetCompletedItems()
        {
            return GetDownloadingItemsCore(true);
        }

        /// <summary>
        /// 获取下载记录
        /// </summary>
        /// <param name="getCompletedItems">true:获取已完成的任务; false: 获取未完成的任务</param>
        /// <returns></returns>
        public IEnumerable<DownloadRecord> GetDownloadingItemsCore(bool getCompletedItems)
        {
            // One joined query loads each history record together with its segments, so no extra
            // query per record is needed. On any failure the log goes only to the log output
            // (consoleLog false), and the caller gets an empty list.
            try
            {
                using (var conn = new SQLiteConnection(_connectionString))
                {
                    conn.Open();
                    using (var command = new SQLiteCommand())
                    {
                        command.Connection = conn;
                        var sqlString = string.Empty;
                        if (getCompletedItems)
                        {
                            // LIMIT 1000 counts joined rows, not records, so a record with many
                            // segments uses up several of the 1000 rows.
                            sqlString = @"select * from DownloadHistory LEFT OUTER JOIN DownloadSegment ON DownloadHistory.Id = DownloadSegment.HistoryId " +
                                "WHERE DownloadHistory.CompletedTime IS NOT NULL ORDER BY Id DESC LIMIT 1000";
                        }
                        else
                        {
                            // ORDER BY Id DESC keeps all joined rows of one history record next to
                            // each other, and the grouping loop below relies on that.
                            sqlString = @"select * from DownloadHistory LEFT OUTER JOIN DownloadSegment ON DownloadHistory.Id = DownloadSegment.HistoryId " +
                                "WHERE DownloadHistory.CompletedTime IS NULL ORDER BY Id DESC";
                        }
                        
                        command.CommandText = sqlString;
                        command.Prepare();
                        using (var reader = command.ExecuteReader())
                        {
                            var records = new List<DownloadRecord>();
                            // Sentinel with Id -1, so the first row read always differs from it
                            // and starts a new record.
                            var record = new DownloadRecord() { Id = -1 };
                            while (reader.Read())
                            {
                                var id = reader.GetInt64(0);
                                // Starts a new record only when the history Id changes; later rows
                                // with the same Id add segments to the record already in the list.
                                // For example, rows (7, segment A), (7, segment B), (5, no
                                // segment) give two records: 7 with two segments and 5 with none.
                                if (record.Id != id)
                                {
                                    record = new DownloadRecord() { Id = -1 };
                                    record.Id = reader.GetInt64(0);
                                    record.Name = reader.GetString(1);
                                    record.OriginalAddress = reader.GetString(2);
                                    record.VideoAddress = reader.GetString(3);
                                    // AudioAddress and AudioSavePath can be NULL; GetValue returns
                                    // DBNull for them, and the as string cast turns that into null
                                    // instead of throwing the way GetString would.
                                    record.AudioAddress = reader.GetValue(4) as string;
                                    record.VideoSavePath = reader.GetString(5);
                                    record.AudioSavePath = reader.GetValue(6) as string;
                                    record.TotalBytes = reader.GetInt64(7);
                                    // Format and Quality are stored as enum name text and parsed
                                    // back. Text that is not a member name throws, which sends the
                                    // whole query to the catch and the empty list.
                                    record.Format = (VideoFormat)Enum.Parse(typeof(VideoFormat), reader.GetString(8));
                                    record.Quality = (VideoQuality)Enum.Parse(typeof(VideoQuality), reader.GetString(9));
                                    record.CreatedTime = reader.GetDateTime(10);
                                    // NULL for unfinished records, because DBNull is not a
                                    // DateTime and the as cast gives null. Column 12,
                                    // TotalDownloadTime in the insert order, is not read back.
                                    record.CompletedTime = reader.GetValue(11) as DateTime?;

                                    records.Add(record);
                                }

                                // Column 13 is the first DownloadSegment column. With the left
                                // outer join it is NULL for a record that has no segments, and in
                                // that case no segment is added.
                                var segmentHistoryId = reader.GetValue(13) as long?;

                                if (segmentHistoryId.HasValue)
                                {
                                    // Segment columns are offset by the thirteen history columns:
                                    // SegmentId at 14, BytesTransferred at 15 and Type text at 17.
                                    // HistoryId is taken from the record, not from column 16.
                                    record.Segments.Add(new SegmentInfo()
                                    {
                                        HistoryId = record.Id,
                                        SegmentId = reader.GetInt64(14),
                                        BytesTransferred = reader.GetInt64(15),
                                        Type = (DownloadObjectType)Enum.Parse(typeof(DownloadObjectType), reader.GetString(17)),
                                    });
                                }
                            }
                            return records;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.PrintLog(string.Format("Get downloading items failed. Exception: \r\n{0}", ex.ToString()), consoleLog: false);
                return new List<DownloadRecord>();
            }
        }

        #region Update and query app config

        /// <summary>
        /// Writes the settings row that matches config.Id, without a transaction. VideoSaveFolder
        /// is stored in the LastSaveFolder column, and IsStartWithWindows is not written. It
        /// returns true only when exactly one row changed, so an Id that matches no row gives
        /// false.
        /// </summary>
        public bool UpdateAppConfig(AppConfig config)
        {
            try
            {
                using (var conn = new SQLiteConnection(_connectionString))
                {
                    conn.Open();
                    using (var command = new SQLiteCommand())
                    {
                        command.Connection = conn;
                        command.CommandText = "update AppConfig set IsMonitorClipboard=@IsMonitorClipboard, IsAutoStartUnfinishedTasks=@IsAutoStartUnfinishedTasks, LastSaveFolder=@LastSaveFolder, " +
                            "ParallelDownloadCount=@ParallelDownloadCount where Id=@Id";
                        command.Prepare();
                        command.Parameters.AddRange(new[] 
                        {
                            new SQLiteParameter("@IsMonitorClipboard", config.IsMonitorClipboard), 
                            new SQLiteParameter("@IsAutoStartUnfinishedTasks", config.IsAutoStartUnfinishedTasks), 
                            new SQLiteParameter("@LastSaveFolder", config.VideoSaveFolder), 
                            new SQLiteParameter("@ParallelDownloadCount", config.ParallelDownloadCount),
                            new SQLiteParameter("@Id", config.Id)});

                        var result = command.ExecuteNonQuery();
                        return (result == 1);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.PrintLog(string.Format("Update app config failed. Exception: \r\n{0}", ex.ToString()), consoleLog: true);
                return false;
            }
        }

        /// <summary>
        /// Reads only the first AppConfig row. An empty table gives an AppConfig with only its
        /// default property values, while an exception gives the fixed defaults in the catch block,
        /// so the two cases can return different settings.
        /// </summary>
        public AppConfig GetAppConfig()
        {
            try
            {
                using (var conn = new SQLiteConnection(_connectionString))
                {
                    conn.Open();
                    using (var command = new SQLiteCommand())
                    {
                        command.Connection = conn;
                        command.CommandText = "select * from AppConfig";
                        command.Prepare();
                        using (var reader = command.ExecuteReader())
                        {
                            var config = new AppConfig();
                            if (reader.Read())
                            {
                                config.Id = reader.GetInt64(0);
                                config.IsMonitorClipboard = reader.GetBoolean(1);
                                config.IsAutoStartUnfinishedTasks = reader.GetBoolean(2);
                                // A NULL save folder becomes an empty string, so callers never get
                                // null from this column.
                                if (reader.IsDBNull(3))
                                {
                                    config.VideoSaveFolder = string.Empty;
                                }
                                else
                                {
                                    config.VideoSaveFolder = reader.GetString(3);
                                }

                                config.ParallelDownloadCount = reader.GetInt32(4);
                            }
                            return config;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.PrintLog(string.Format("Get app config failed. Exception: \r\n{0}", ex.ToString()), consoleLog: true);

                // Fallback settings used when the database cannot be read: start with Windows,
                // clipboard monitoring on, no auto-start of unfinished tasks, and five parallel
                // downloads.
                return new AppConfig { IsStartWithWindows = true, IsMonitorClipboard = true, IsAutoStartUnfinishedTasks = false, ParallelDownloadCount = 5 };
            }
        }

        #endregion

        /// <summary>
        /// Set once by the static constructor and returned by Default.
        /// </summary>
        private static readonly TubeSaverDdContext _dbContext;
        /// <summary>
        /// Built once by the static constructor from ConstantResource.DatabaseFilePath; every
        /// method opens its connections with it.
        /// </summary>
        private static readonly string _connectionString;
    }
}
