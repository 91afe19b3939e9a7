using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using TubeSaver.GoogleAnalytics;
using TubeSaver.Models;
using TubeSaver.Utility;
using TubeSaver.ViewModels;
using Xunit;

namespace TubeSaver.Tests
{
    /// <summary>
    /// Starts the program's non-WPF parts once, as App.OnStartup does: a fresh database from the
    /// shipped schema, the log, the tracker. The clipboard monitor is switched off before any view
    /// model reads the settings (its timer needs WPF), one download runs at a time, and automatic
    /// upgrade checks wait.
    /// </summary>
    public static class TestApp
    {
        static TestApp()
        {
            File.Delete(ConstantResource.DatabaseFilePath);
            StartupHelper.CreateDatabaseIfMissing();
            StartupHelper.InitLogger();
            TubeSaverGAHitsTracker.Instance.Initialize("1.0.0.0");
            Properties.Settings.Default.CheckUpdateTime = DateTime.Now.AddDays(1);

            var config = TubeSaverDdContext.Default.GetAppConfig();
            config.IsMonitorClipboard = false;
            config.ParallelDownloadCount = 1;
            TubeSaverDdContext.Default.UpdateAppConfig(config);

            var panel = ViewModelLocator.Main.DownloadingTasksPanelViewModel;
            WaitUntil(() => ParallelDownloadCountOf(panel) == 1).Wait();
        }

        /// <summary>
        /// Runs the start above once; every test of the program calls it first.
        /// </summary>
        public static void Start()
        {
        }

        public static int ParallelDownloadCountOf(DownloadingTasksPanelViewModel panel)
        {
            return (int)typeof(DownloadingTasksPanelViewModel).GetField("ParallelDownloadCount", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(panel);
        }

        public static DownloadingTasksPanelViewModel Panel
        {
            get { return ViewModelLocator.DownloadingTasksPanel; }
        }

        public static async Task WaitUntil(Func<bool> condition, int seconds = 60)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "Timed out waiting.");
                await Task.Delay(50);
            }
        }

        /// <summary>
        /// Runs the action while the stand-in answers slowly enough to catch a transfer midway.
        /// </summary>
        public static async Task Slowly(Func<Task> action)
        {
            Web.Server.BytesPerSecond = 300 * 1024;
            try
            {
                await action();
            }
            finally
            {
                Web.Server.BytesPerSecond = 0;
            }
        }

        public static string NewFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "tubesaver-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Serves size random bytes at a new address and gives them back.
        /// </summary>
        public static byte[] Serve(string path, int size)
        {
            var content = new byte[size];
            new Random(size).NextBytes(content);
            Web.Write(path, content);
            return content;
        }

        /// <summary>
        /// A record as the new-task dialog builds it, saving to name.us in the folder.
        /// </summary>
        public static DownloadRecord NewRecord(string folder, string name, string videoPath, string audioPath = null)
        {
            var record = new DownloadRecord
            {
                Name = name,
                OriginalAddress = Web.Url(videoPath),
                VideoAddress = Web.Url(videoPath),
                VideoSavePath = Path.Combine(folder, name + ".us"),
                Format = Crawler.VideoFormat.MP4,
                Quality = Crawler.VideoQuality.VR_720P,
                CreatedTime = DateTime.Now
            };
            if (audioPath != null)
            {
                record.AudioAddress = Web.Url(audioPath);
                record.AudioSavePath = record.VideoSavePath + ".audio";
            }
            return record;
        }
    }
}
