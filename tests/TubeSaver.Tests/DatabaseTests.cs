/*
 * Exercises TubeSaverDdContext.Default through download records, their segments and the single
 * app-config row. Each test calls TestApp.Start first and gives its records GUID-based names, so
 * lookups match only its own rows. A record moves from the unfinished list to the completed list
 * once its completed time is stored, and the tests check which list holds it at each step.
 * Segments are identified by record id, segment id and type, as the updates show: video 0 and
 * audio 0 coexist and change independently.
 */
using System;
using System.Linq;
using TubeSaver.Crawler;
using TubeSaver.Models;
using TubeSaver.Utility;
using Xunit;

namespace TubeSaver.Tests
{
    public class DatabaseTests
    {
        /// <summary>
        /// One context is shared by every test in this class.
        /// </summary>
        private static readonly TubeSaverDdContext Db = TubeSaverDdContext.Default;

        /// <summary>
        /// HistoryId comes from record.Id, so the record must be added first, which is when its id
        /// is assigned.
        /// </summary>
        private static SegmentInfo Segment(DownloadRecord record, long segmentId, long bytes, DownloadObjectType type)
        {
            return new SegmentInfo { HistoryId = record.Id, SegmentId = segmentId, BytesTransferred = bytes, Type = type };
        }

        [Fact]
        public void RecordsAndSegmentsRoundTripFromUnfinishedToCompleted()
        {
            TestApp.Start();
            var record = TestApp.NewRecord("/tmp", "db-" + Guid.NewGuid().ToString("N") + ".webm", "db/v.webm", "db/a.m4a");
            record.Format = VideoFormat.WEBM;
            record.Quality = VideoQuality.VR_1080P;
            // AddNewDownloadItem returns the new id and also writes it back into record.Id.
            var id = Db.AddNewDownloadItem(record);
            Assert.Equal(id, record.Id);
            Assert.True(id > 0);
            // Another job of the same name keeps its own addresses and stays unfinished.
            var twin = TestApp.NewRecord("/tmp", record.Name, "db/twin.webm");
            // This record is checked near the end to show that updating and completing the first
            // record left its addresses untouched.
            Db.AddNewDownloadItem(twin);

            record.TotalBytes = 1234;
            record.VideoAddress = "http://new.test/v.webm";
            Assert.True(Db.UpdateDownloadItemInfo(record));
            // Segment id 0 is used for both Video and Audio; the type keeps them apart.
            Assert.True(Db.AddDownloadSegments(new[] { Segment(record, 0, 10, DownloadObjectType.Video), Segment(record, 1, 20, DownloadObjectType.Video), Segment(record, 0, 30, DownloadObjectType.Audio) }));
            // After this batch, video 1 holds 21 and audio 0 holds 31.
            Assert.True(Db.UpdateDownloadSegments(new[] { Segment(record, 1, 21, DownloadObjectType.Video), Segment(record, 0, 31, DownloadObjectType.Audio) }));
            Assert.True(Db.UpdateDownloadSegment(Segment(record, 0, 11, DownloadObjectType.Video)));
            // No segment 5 exists, so the update reports false.
            Assert.False(Db.UpdateDownloadSegment(Segment(record, 5, 1, DownloadObjectType.Video)));

            // Ordering by Type puts Video before Audio. The final bytes are 11, 21 and 31, which
            // sum to the 63 checked below.
            var segments = Db.GetDownloadSegmentInfos(id).OrderBy(s => s.Type).ThenBy(s => s.SegmentId).ToList();
            Assert.Equal(new long[] { 11, 21, 31 }, segments.Select(s => s.BytesTransferred));
            Assert.Equal("Video,Video,Audio", string.Join(",", segments.Select(s => s.Type)));

            var unfinished = Db.GetUnfinishedItems().Single(r => r.Id == id);
            Assert.Equal(record.Name, unfinished.Name);
            Assert.Equal("http://new.test/v.webm", unfinished.VideoAddress);
            Assert.Equal(record.AudioAddress, unfinished.AudioAddress);
            Assert.Equal(record.AudioSavePath, unfinished.AudioSavePath);
            Assert.Equal(1234, unfinished.TotalBytes);
            Assert.Equal(VideoFormat.WEBM, unfinished.Format);
            Assert.Equal(VideoQuality.VR_1080P, unfinished.Quality);
            // The created time is compared within one second rather than exactly.
            Assert.Equal(record.CreatedTime, unfinished.CreatedTime, TimeSpan.FromSeconds(1));
            Assert.Null(unfinished.CompletedTime);
            Assert.Equal(63, unfinished.Segments.Sum(s => s.BytesTransferred));
            Assert.DoesNotContain(Db.GetCompletedItems(), r => r.Id == id);

            // Storing the completed time moves the record to the completed list; its segments are
            // deleted in a separate call.
            record.CompletedTime = DateTime.Now;
            Assert.True(Db.UpdateDownloadItemCompletedInfo(record));
            Assert.True(Db.DeleteDownloadSegments(record));
            var completed = Db.GetCompletedItems().Single(r => r.Id == id);
            Assert.Equal(record.CompletedTime.Value, completed.CompletedTime.Value, TimeSpan.FromSeconds(1));
            Assert.Empty(completed.Segments);
            Assert.DoesNotContain(Db.GetUnfinishedItems(), r => r.Id == id);
            Assert.Equal(twin.VideoAddress, Db.GetUnfinishedItems().Single(r => r.Id == twin.Id).VideoAddress);
            Db.DeleteDownloadItem(twin);

            Assert.True(Db.DeleteDownloadItem(record));
            Assert.DoesNotContain(Db.GetCompletedItems(), r => r.Id == id);
        }

        [Fact]
        public void DeletingRecordsTakesTheirSegmentsAlong()
        {
            TestApp.Start();
            var first = TestApp.NewRecord("/tmp", "db-" + Guid.NewGuid().ToString("N"), "db/1.mp4");
            var second = TestApp.NewRecord("/tmp", "db-" + Guid.NewGuid().ToString("N"), "db/2.mp4");
            Db.AddNewDownloadItem(first);
            Db.AddNewDownloadItem(second);
            Db.AddDownloadSegments(new[] { Segment(first, 0, 1, DownloadObjectType.Video), Segment(second, 0, 2, DownloadObjectType.Video) });

            // Deleting several records also removes their segments, so neither id has segments
            // left.
            Assert.True(Db.DeleteDownloadItems(new[] { first, second }));
            Assert.Empty(Db.GetDownloadSegmentInfos(first.Id));
            Assert.Empty(Db.GetDownloadSegmentInfos(second.Id));
            Assert.DoesNotContain(Db.GetUnfinishedItems(), r => r.Id == first.Id || r.Id == second.Id);
        }

        [Fact]
        public void AppConfigUpdatesItsOneRow()
        {
            TestApp.Start();
            // The config row has id 1, and both flags start false, which is why the end of this
            // test sets the flag back.
            var config = Db.GetAppConfig();
            Assert.Equal(1, config.Id);
            Assert.False(config.IsMonitorClipboard);
            Assert.False(config.IsAutoStartUnfinishedTasks);

            config.VideoSaveFolder = "/tmp/videos";
            config.IsAutoStartUnfinishedTasks = true;
            Assert.True(Db.UpdateAppConfig(config));
            var read = Db.GetAppConfig();
            Assert.Equal("/tmp/videos", read.VideoSaveFolder);
            Assert.True(read.IsAutoStartUnfinishedTasks);
            // ParallelDownloadCount was not touched, so it reads back as 1.
            Assert.Equal(1, read.ParallelDownloadCount);

            // Restoring the flag keeps the false assertion above true for later runs.
            config.IsAutoStartUnfinishedTasks = false;
            Assert.True(Db.UpdateAppConfig(config));
        }
    }
}
