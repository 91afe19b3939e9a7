/*
 * Exercises the download pipeline end to end against the local web server that the Web class runs
 * and proxies every request through. Some tests drive a DownloadObject directly with StartAsync,
 * Pause, ResumeAsync or Cancel. Others hand records to the downloading panel by sending
 * RetrievedVideoInfoMessage and then poll the disk and the database with TestApp.WaitUntil. Every
 * test shares the one database context and the panels held by ViewModelLocator. Temporary files
 * end in ".us", and FinalPath gives the name a finished task is renamed to.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;
using TubeSaver.Models;
using TubeSaver.Utility;
using TubeSaver.ViewModels;
using Xunit;

namespace TubeSaver.Tests
{
    public class DownloadTests
    {
        /// <summary>
        /// The same default context the program uses, so rows written by downloads can be read back
        /// and removed here.
        /// </summary>
        private static readonly TubeSaverDdContext Db = TubeSaverDdContext.Default;

        /// <summary>
        /// Gives each test a file name no earlier run can collide with: the name, a dash, the first
        /// 8 hex digits of a GUID and ".mp4", e.g. "large" becomes "large-1a2b3c4d.mp4".
        /// </summary>
        private static string Unique(string name)
        {
            return name + "-" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".mp4";
        }

        /// <summary>
        /// Adds the record to the database before wrapping it, so tests can later look up its
        /// segment rows by Id and delete it again.
        /// </summary>
        private static DownloadObject Stored(DownloadRecord record)
        {
            Db.AddNewDownloadItem(record);
            return new DownloadObject(record);
        }

        /// <summary>
        /// Strips ".us" from the save path, e.g. "folder/next-1a2b3c4d.mp4.us" becomes
        /// "folder/next-1a2b3c4d.mp4", the name the panel gives a finished video.
        /// </summary>
        private static string FinalPath(DownloadRecord record)
        {
            return record.VideoSavePath.Replace(".us", "");
        }

        [Fact]
        public async Task APastedAddressIsCrawledDownloadedAndListedAsCompleted()
        {
            TestApp.Start();
            var completedPanel = ViewModelLocator.CompletedTasksPanel;
            // 300000 bytes, seeded by their size, served at a fixed host that the proxy answers
            // from the server's folder.
            var content = TestApp.Serve("ig.test/job.mp4", 300000);
            // Written as index.html under the host folder so the proxied request for the page
            // address gets this HTML; its title holds a slash that must not reach the file name.
            Web.Write("www.instagram.com/p/job/index.html", Encoding.UTF8.GetBytes(
                "<html><head><meta property=\"og:title\" content=\"Main job/clip\"><meta property=\"og:video\" content=\"http://ig.test/job.mp4\"></head></html>"));
            Web.Write("www.facebook.com/v/other/index.html", Encoding.UTF8.GetBytes(
                "<html><head><title id=\"pageTitle\">Other</title></head><body><script>v({videoData: [{hd_src: \"http://fb.test/o.mp4\", sd_src: \"http://fb.test/o2.mp4\"}], minQuality: 1});</script></body></html>"));
            var folder = TestApp.NewFolder();

            var dialog = ViewModelLocator.NewTask;
            // Until a task is added, the locator keeps handing out the same dialog.
            Assert.Same(dialog, ViewModelLocator.NewTask);
            // The dialog fills in its default folder on its own, so the test waits for that before
            // putting in its own folder.
            await TestApp.WaitUntil(() => dialog.SaveDirectory != string.Empty);
            dialog.SaveDirectory = folder;
            // Another address in the same dialog replaces the formats and qualities of the first one.
            dialog.SourceURL = "http://www.facebook.com/v/other/";
            // The second page lists an hd and an sd source, hence two qualities.
            await TestApp.WaitUntil(() => dialog.Name == "Other" && !dialog.IsAnalyzingSourceURL);
            Assert.Equal(2, dialog.SupportedQualities.Count);
            dialog.SourceURL = "http://www.instagram.com/p/job/";
            // The slash in the page title comes back as an underscore in the name.
            await TestApp.WaitUntil(() => dialog.Name == "Main job_clip" && !dialog.IsAnalyzingSourceURL);
            Assert.Equal(Crawler.VideoFormat.MP4, dialog.SourceFormats.Single());
            Assert.Equal(Crawler.VideoQuality.VR_720P, dialog.SupportedQualities.Single());
            dialog.AddToDownloadListCommand.Execute(null);
            // Adding the task leaves the locator with a new, empty dialog.
            Assert.NotSame(dialog, ViewModelLocator.NewTask);

            var final = Path.Combine(folder, "Main job_clip.mp4");
            // Waiting for the ".us" file to vanish as well ensures the rename has finished, not
            // just begun.
            await TestApp.WaitUntil(() => File.Exists(final) && !File.Exists(final + ".us"));
            Assert.True(content.SequenceEqual(File.ReadAllBytes(final)));
            // The just-finished record is expected at the head of the completed list.
            var record = completedPanel.CompletedTasks.First();
            Assert.Equal("Main job_clip.mp4", record.Name);
            Assert.NotNull(record.CompletedTime);
            Assert.Contains(Db.GetCompletedItems(), r => r.Id == record.Id);

            // Deleting it from the completed panel forgets the record and keeps the video.
            ViewModelLocator.Main.SelectedPanelIndex = 1;
            // The completed panel takes its selection as a list of records; the toolbar only
            // enables Delete once something is selected.
            completedPanel.SelectionChangedCommand.Execute(new List<DownloadRecord> { record });
            Assert.True(ViewModelLocator.Toolbar.DeleteButtonIsEnable);
            ToolBarCommands.Default.DeleteTask.Execute(null);
            ViewModelLocator.Main.SelectedPanelIndex = 0;
            Assert.DoesNotContain(record, completedPanel.CompletedTasks);
            // The database row goes away later than the list entry, so it is polled.
            await TestApp.WaitUntil(() => Db.GetCompletedItems().All(r => r.Id != record.Id));
            Assert.True(File.Exists(final));
        }

        [Fact]
        public async Task ALargeFileComesDownInFiveSegmentsByteForByte()
        {
            TestApp.Start();
            // 21 MiB plus 3 bytes, 22020099 in all, which the download is expected to split into
            // five segments.
            var content = TestApp.Serve("files/large.bin", 21 * 1048576 + 3);
            var download = Stored(TestApp.NewRecord(TestApp.NewFolder(), Unique("large"), "files/large.bin"));

            // Started directly rather than through the panel, the finished file stays at
            // VideoSavePath; tests that go through the panel read FinalPath instead.
            await download.StartAsync();
            Assert.Equal(DownloadStatus.Completed, download.DownloadStatus);
            Assert.Equal(100, download.ProgressPercentage);
            Assert.True(content.SequenceEqual(File.ReadAllBytes(download.Record.VideoSavePath)));
            Assert.Equal(5, download.Record.Segments.Count);
            // Segment rows are saved asynchronously, so their count is polled rather than read
            // once.
            await TestApp.WaitUntil(() => Db.GetDownloadSegmentInfos(download.Record.Id).Count == 5);
            Db.DeleteDownloadItem(download.Record);
        }

        [Fact]
        public async Task APausedDownloadResumesFromItsStoredSegments()
        {
            TestApp.Start();
            var content = TestApp.Serve("files/paused.bin", 2 * 1048576);
            // Video is 2 MiB and audio 1536 KiB, each with its own segment row.
            var audio = TestApp.Serve("files/paused-audio.bin", 1536 * 1024);
            var download = Stored(TestApp.NewRecord(TestApp.NewFolder(), Unique("paused"), "files/paused.bin", "files/paused-audio.bin"));
            var id = download.Record.Id;

            // At 300 KiB a second the 2 MiB video takes about 7 seconds, long enough to pause it
            // midway.
            await TestApp.Slowly(async () =>
            {
                var running = download.StartAsync();
                // Pausing only after the stored video segment shows progress makes sure there is
                // something to resume from.
                await TestApp.WaitUntil(() => Db.GetDownloadSegmentInfos(id).Any(s => s.Type == DownloadObjectType.Video && s.BytesTransferred > 0));
                download.Pause();
                await running;
            });
            Assert.Equal(DownloadStatus.Paused, download.DownloadStatus);
            // Between 1 and length minus 1: neither untouched nor complete.
            Assert.InRange(Db.GetDownloadSegmentInfos(id).Single(s => s.Type == DownloadObjectType.Video).BytesTransferred, 1, content.Length - 1);

            // Resumes at full speed from the stored byte counts.
            await download.ResumeAsync();
            Assert.Equal(DownloadStatus.Completed, download.DownloadStatus);
            Assert.True(content.SequenceEqual(File.ReadAllBytes(download.Record.VideoSavePath)));
            Assert.True(audio.SequenceEqual(File.ReadAllBytes(download.Record.AudioSavePath)));
            // Going on from the stored count adds only what was missing, and the record counts both tracks.
            Assert.Equal(content.Length, download.Record.Segments.Single(s => s.Type == DownloadObjectType.Video).BytesTransferred);
            Assert.Equal(audio.Length, download.Record.Segments.Single(s => s.Type == DownloadObjectType.Audio).BytesTransferred);
            Db.DeleteDownloadItem(download.Record);
        }

        [Fact]
        public async Task CancellingATaskFlaggedForDeletionEndsDeleted()
        {
            TestApp.Start();
            TestApp.Serve("files/cancelled.bin", 2 * 1048576);
            var download = Stored(TestApp.NewRecord(TestApp.NewFolder(), Unique("cancelled"), "files/cancelled.bin"));

            await TestApp.Slowly(async () =>
            {
                var running = download.StartAsync();
                // Cancelling only after some bytes have arrived tests a transfer that has really
                // begun.
                await TestApp.WaitUntil(() => download.Record.Segments.Sum(s => s.BytesTransferred) > 0);
                download.Cancel();
                // The deletion flag is set after Cancel but before the run ends, and the run ends
                // in Deleted rather than Cancelled.
                download.DeletionStatus = DeletionStatus.FlagToDeleted;
                await running;
            });
            Assert.Equal(DeletionStatus.Deleted, download.DeletionStatus);
            Db.DeleteDownloadItem(download.Record);
        }

        [Fact]
        public async Task AnAddressWhoseSizeCannotBeReadFailsAfterCrawlingAgain()
        {
            TestApp.Start();
            // Written without a trailing slash so the proxied request for the original address
            // matches this file.
            Web.Write("www.instagram.com/p/gone", Encoding.UTF8.GetBytes(
                "<html><head><meta property=\"og:title\" content=\"Gone\"><meta property=\"og:video\" content=\"http://ig.test/gone.mp4\"></head></html>"));
            // Nothing is served at files/missing.bin or at the crawled video address, so the size
            // cannot be read at either. This record is never stored in the database.
            var record = TestApp.NewRecord(TestApp.NewFolder(), Unique("gone"), "files/missing.bin");
            record.OriginalAddress = "http://www.instagram.com/p/gone";
            var download = new DownloadObject(record);

            await download.StartAsync();
            Assert.Equal(DownloadStatus.Failed, download.DownloadStatus);
            // The crawled address is asked for exactly once before the task gives up.
            Assert.Equal(1, Web.Count("http://ig.test/gone.mp4"));
            Assert.False(File.Exists(record.VideoSavePath));
        }

        [Fact]
        public async Task AnExpiredAddressBehind9GagIsCrawledAgainWithTheSignatureDeciphered()
        {
            TestApp.Start();
            // The post page points at a watch page on the local server; crawling it again yields a
            // fresh video address whose signature must be deciphered.
            Web.Write("9gag.com/gag/protected", Encoding.UTF8.GetBytes(
                "<script>app.PostView({post: {\"sourceUrl\": \"" + Web.Url("youtube/cipher/watch?v=xyz") + "\"}, posts: []});</script>"));
            var content = TestApp.Serve("yt.test/videoplayback", 300000);
            var record = TestApp.NewRecord(TestApp.NewFolder(), Unique("protected"), "files/expired.bin");
            record.OriginalAddress = "http://9gag.com/gag/protected";
            var download = Stored(record);

            await download.StartAsync();
            Assert.Equal(DownloadStatus.Completed, download.DownloadStatus);
            // The record's VideoAddress is rewritten to the newly crawled address.
            Assert.Equal("http://yt.test/videoplayback?itag=22&id=1&signature=HGFEACBD", record.VideoAddress);
            Assert.True(content.SequenceEqual(File.ReadAllBytes(record.VideoSavePath)));
            Db.DeleteDownloadItem(record);
        }

        [Fact]
        public async Task TheParallelLimitKeepsTheNextTaskWaitingUntilASlotFrees()
        {
            TestApp.Start();
            var folder = TestApp.NewFolder();
            var first = TestApp.NewRecord(folder, Unique("first"), "files/first.bin");
            var second = TestApp.NewRecord(folder, Unique("second"), "files/second.bin");
            var firstContent = TestApp.Serve("files/first.bin", 400000);
            var secondContent = TestApp.Serve("files/second.bin", 500000);

            // Messenger.Send delivers synchronously, so the panel's statuses can be asserted on
            // the next line. TestApp limits the panel to one download at a time.
            Messenger.Default.Send(new RetrievedVideoInfoMessage(first, new AuthenticationData()));
            Messenger.Default.Send(new RetrievedVideoInfoMessage(second, new AuthenticationData()));
            Assert.Equal(DownloadStatus.Connecting, TestApp.Panel.DownloadingTasks.Single(t => t.Record == first).DownloadStatus);
            Assert.Equal(DownloadStatus.Waiting, TestApp.Panel.DownloadingTasks.Single(t => t.Record == second).DownloadStatus);

            // The second task only starts after the first frees the single slot, so waiting for
            // the second file covers both.
            await TestApp.WaitUntil(() => File.Exists(FinalPath(second)));
            Assert.True(firstContent.SequenceEqual(File.ReadAllBytes(FinalPath(first))));
            Assert.True(secondContent.SequenceEqual(File.ReadAllBytes(FinalPath(second))));
            Assert.True(first.CompletedTime < second.CompletedTime);
            // Finished tasks leave the downloading list.
            Assert.DoesNotContain(TestApp.Panel.DownloadingTasks, t => t.Record == first || t.Record == second);
        }

        [Fact]
        public async Task AVideoThatCannotTakeItsFinalNameKeepsItsTemporaryOneAndTheQueueGoesOn()
        {
            TestApp.Start();
            var folder = TestApp.NewFolder();
            var blocked = TestApp.NewRecord(folder, Unique("blocked"), "files/blocked.bin");
            var next = TestApp.NewRecord(folder, Unique("next"), "files/next.bin");
            var blockedContent = TestApp.Serve("files/blocked.bin", 100000);
            TestApp.Serve("files/next.bin", 100001);
            // A folder with the video's final name stands in the way of the rename.
            Directory.CreateDirectory(FinalPath(blocked));

            // The blocked task is sent first, so the next one only gets the single slot after the
            // failed rename.
            Messenger.Default.Send(new RetrievedVideoInfoMessage(blocked, new AuthenticationData()));
            Messenger.Default.Send(new RetrievedVideoInfoMessage(next, new AuthenticationData()));
            await TestApp.WaitUntil(() => File.Exists(FinalPath(next)));
            // The blocked video is complete but keeps its ".us" name.
            Assert.True(blockedContent.SequenceEqual(File.ReadAllBytes(blocked.VideoSavePath)));
        }

        [Fact]
        public async Task AWaitingTaskPausesWithoutHoldingASlotAndStartsLater()
        {
            TestApp.Start();
            var folder = TestApp.NewFolder();
            var first = TestApp.NewRecord(folder, Unique("running"), "files/running.bin");
            var second = TestApp.NewRecord(folder, Unique("held"), "files/held.bin");
            TestApp.Serve("files/running.bin", 600000);
            var secondContent = TestApp.Serve("files/held.bin", 200000);
            var panel = TestApp.Panel;
            // Wires up the toolbar commands used below to this panel.
            panel.RegisterCommand();

            await TestApp.Slowly(async () =>
            {
                Messenger.Default.Send(new RetrievedVideoInfoMessage(first, new AuthenticationData()));
                Messenger.Default.Send(new RetrievedVideoInfoMessage(second, new AuthenticationData()));
                var waiting = panel.DownloadingTasks.Single(t => t.Record == second);
                Assert.Equal(DownloadStatus.Waiting, waiting.DownloadStatus);
                // Selecting the waiting task and pausing it moves it straight from Waiting to
                // Paused, with the first task still holding the slot.
                panel.SelectionChangedCommand.Execute(new List<DownloadObject> { waiting });
                ToolBarCommands.Default.PauseDownloadingTask.Execute(null);
                Assert.Equal(DownloadStatus.Paused, waiting.DownloadStatus);
                Assert.True(ViewModelLocator.Toolbar.StartButtonIsEnable);
                // About 2 seconds for 600000 bytes at the slowed rate.
                await TestApp.WaitUntil(() => File.Exists(FinalPath(first)));
            });

            // The running task finished and the paused one was left alone; Start takes the free slot.
            var task = panel.DownloadingTasks.Single(t => t.Record == second);
            // The freed slot was not handed to the paused task.
            Assert.Equal(DownloadStatus.Paused, task.DownloadStatus);
            ToolBarCommands.Default.StartTask.Execute(null);
            // With a free slot, Start does not put the task back in the queue.
            Assert.NotEqual(DownloadStatus.Waiting, task.DownloadStatus);
            await TestApp.WaitUntil(() => File.Exists(FinalPath(second)));
            Assert.True(secondContent.SequenceEqual(File.ReadAllBytes(FinalPath(second))));
        }

        [Fact]
        public async Task DeletingADownloadingTaskRemovesItsEntryRowsAndTempFiles()
        {
            TestApp.Start();
            var record = TestApp.NewRecord(TestApp.NewFolder(), Unique("deleted"), "files/deleted.bin");
            TestApp.Serve("files/deleted.bin", 2 * 1048576);
            var panel = TestApp.Panel;

            await TestApp.Slowly(async () =>
            {
                Messenger.Default.Send(new RetrievedVideoInfoMessage(record, new AuthenticationData()));
                var task = panel.DownloadingTasks.Single(t => t.Record == record);
                // Deleting only once a segment row exists means there are rows and a temp file to
                // clean up.
                await TestApp.WaitUntil(() => task.DownloadStatus == DownloadStatus.Downloading && Db.GetDownloadSegmentInfos(record.Id).Count == 1);

                panel.RegisterCommand();
                panel.SelectionChangedCommand.Execute(new List<DownloadObject> { task });
                ToolBarCommands.Default.DeleteTask.Execute(null);
                // The list entry goes at once, while the file and the rows are removed in the
                // background.
                Assert.DoesNotContain(task, panel.DownloadingTasks);
                await TestApp.WaitUntil(() => !File.Exists(record.VideoSavePath) && task.DeletionStatus == DeletionStatus.Deleted);
            });
            await TestApp.WaitUntil(() => Db.GetUnfinishedItems().All(r => r.Id != record.Id));
            Assert.Empty(Db.GetDownloadSegmentInfos(record.Id));
        }

        [Fact]
        public async Task UnfinishedRecordsComeBackAtStartAndResumeWhenAutoStartIsOn()
        {
            TestApp.Start();
            var folder = TestApp.NewFolder();
            var fresh = TestApp.NewRecord(folder, Unique("fresh"), "files/fresh.bin");
            // The partial task has a stored segment of 100000 bytes out of 310000, and a temp file
            // with those bytes followed by zeros up to the full length.
            var partial = TestApp.NewRecord(folder, Unique("partial"), "files/partial.bin");
            var freshContent = TestApp.Serve("files/fresh.bin", 300000);
            var partialContent = TestApp.Serve("files/partial.bin", 310000);
            partial.TotalBytes = partialContent.Length;
            Db.AddNewDownloadItem(fresh);
            Db.AddNewDownloadItem(partial);
            Db.AddDownloadSegments(new[] { new SegmentInfo { HistoryId = partial.Id, SegmentId = 0, BytesTransferred = 100000, Type = DownloadObjectType.Video } });
            File.WriteAllBytes(partial.VideoSavePath, partialContent.Take(100000).Concat(new byte[partialContent.Length - 100000]).ToArray());

            // Auto start on and five slots let both restored tasks run together in the new panel.
            var config = Db.GetAppConfig();
            config.IsAutoStartUnfinishedTasks = true;
            config.ParallelDownloadCount = 5;
            Db.UpdateAppConfig(config);
            // The toolbar's create command is saved before the second panel exists and put back in
            // finally.
            var createCommand = ToolBarCommands.Default.CreateDownloadTask;
            var panel = new DownloadingTasksPanelViewModel();
            var restored = new ConcurrentQueue<DownloadObject>();
            // New items are collected as the panel loads unfinished records.
            panel.DownloadingTasks.CollectionChanged += (sender, e) => (e.NewItems ?? new DownloadObject[0]).Cast<DownloadObject>().ToList().ForEach(restored.Enqueue);
            try
            {
                await TestApp.WaitUntil(() => File.Exists(FinalPath(fresh)) && File.Exists(FinalPath(partial)));
                Assert.Contains(restored, t => t.Name == fresh.Name);
                var resumed = restored.Single(t => t.Name == partial.Name);
                Assert.True(freshContent.SequenceEqual(File.ReadAllBytes(FinalPath(fresh))));
                Assert.True(partialContent.SequenceEqual(File.ReadAllBytes(FinalPath(partial))));
                // The count went on from the stored 100000 up to 310000.
                Assert.Equal(partialContent.Length, resumed.Record.Segments.Single().BytesTransferred);
            }
            finally
            {
                panel.Cleanup();
                ToolBarCommands.Default.CreateDownloadTask = createCommand;
                // Puts back the settings TestApp set up: no auto start and one download at a time.
                config.IsAutoStartUnfinishedTasks = false;
                config.ParallelDownloadCount = 1;
                Db.UpdateAppConfig(config);
            }
        }

        /// <summary>
        /// Starts the tool without the shell and reads all of its standard output before waiting
        /// for it to exit, then returns that output.
        /// </summary>
        private static string Run(string program, string arguments)
        {
            var startInfo = new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true };
            using (var process = Process.Start(startInfo))
            {
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        [Fact]
        public async Task AVideoWithAnAudioAddressIsMergedWithFfmpeg()
        {
            TestApp.Start();
            var media = Path.Combine(Web.Server.RootFolder, "files");
            Directory.CreateDirectory(media);
            // Makes a one-second 64x48 test picture at 5 frames a second, and in the next line a
            // one-second sine tone, both under the server's files folder.
            Run("ffmpeg", string.Format("-y -loglevel error -f lavfi -i testsrc=duration=1:size=64x48:rate=5 -c:v mpeg4 \"{0}/video.mp4\"", media));
            Run("ffmpeg", string.Format("-y -loglevel error -f lavfi -i sine=duration=1 -c:a aac \"{0}/audio.m4a\"", media));
            var record = TestApp.NewRecord(TestApp.NewFolder(), Unique("merged"), "files/video.mp4", "files/audio.m4a");

            Messenger.Default.Send(new RetrievedVideoInfoMessage(record, new AuthenticationData()));
            // Merging is done once the final file exists and both temp inputs are gone.
            await TestApp.WaitUntil(() => File.Exists(FinalPath(record)) && !File.Exists(record.VideoSavePath) && !File.Exists(record.AudioSavePath));
            // ffprobe lists stream types one per line, so a merged file gives a video line and
            // then an audio line.
            Assert.Equal("video\naudio", Run("ffprobe", "-v error -show_entries stream=codec_type -of csv=p=0 \"" + FinalPath(record) + "\"").Trim());
        }
    }
}
