/*
 * Covers the program's side services: the upgrade check and its modal dialog, settings that write
 * the config and the Windows Run value, the mapping from host to crawler, log output, gzip round
 * trips and SecurityManager encryption. The upgrade test swaps a public static address by
 * reflection and puts it back in finally. Each test calls TestApp.Start first, except the gzip
 * one, which needs only a folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Win32;
using TubeSaver.Crawler;
using TubeSaver.Utility;
using TubeSaver.ViewModels;
using Xunit;

namespace TubeSaver.Tests
{
    public class ProgramTests
    {
        [Fact]
        public async Task UpgradeIsOfferedOnAManualCheckAndPostponedBySevenDays()
        {
            TestApp.Start();
            var main = ViewModelLocator.Main;
            var settings = Properties.Settings.Default;
            // GetField with no binding flags finds only a public static field. It is pointed at a
            // JSON file on the local server and restored in finally.
            var address = typeof(ConstantResource).GetField("CheckUpgradeAddress");
            var hidden = address.GetValue(null);
            address.SetValue(null, Web.Write("upgrade/version", Encoding.UTF8.GetBytes(
                "{\"version\":\"99.0.0.0\",\"download_url\":\"http://installer.test/TubeSaverSetup.exe\",\"memo\":\"Faster downloads\"}")));
            try
            {
                await main.CheckUpgrade(false);
                var upgrade = ViewModelLocator.Upgrade;
                Assert.True(main.IsShowModelWidnow);
                Assert.Same(upgrade, main.ModelWindowVM);
                Assert.Equal("http://installer.test/TubeSaverSetup.exe", upgrade.DownloadUrl);
                Assert.Equal("Faster downloads", upgrade.ReleaseNote);

                upgrade.UpgradeLaterCommand.Execute(null);
                Assert.False(main.IsShowModelWidnow);
                // Later pushes the next automatic check seven days ahead, within a minute.
                Assert.Equal(DateTime.Now.AddDays(7), settings.CheckUpdateTime, TimeSpan.FromMinutes(1));

                var asked = Web.Count("upgrade/version");
                // An automatic check before that time sends no request at all, which the unchanged
                // request count shows.
                await main.CheckUpgrade(true);
                Assert.False(main.IsShowModelWidnow);
                Assert.Equal(asked, Web.Count("upgrade/version"));

                // Offered over another dialog, the upgrade is shown on top; closing it shows the other again.
                var tips = ViewModelLocator.UpgradeTips;
                main.ShowModalWindow(tips);
                // Moving the check time into the past lets the automatic check run.
                settings.CheckUpdateTime = DateTime.Now.AddMinutes(-1);
                await main.CheckUpgrade(true);
                Assert.Same(upgrade, main.ModelWindowVM);
                // Closing the upgrade dialog brings back the dialog it covered.
                main.CloseModalWindow(upgrade);
                Assert.Same(tips, main.ModelWindowVM);
                main.CloseModalWindow(tips);

                // An automatic check that finds no newer version shows nothing.
                Web.Write("upgrade/version", Encoding.UTF8.GetBytes("{\"version\":\"0.0.0.1\",\"download_url\":\"http://installer.test/old.exe\",\"memo\":\"Old\"}"));
                await main.CheckUpgrade(true);
                Assert.False(main.IsShowModelWidnow);
            }
            finally
            {
                address.SetValue(null, hidden);
                // Leaves automatic checks a day away, as TestApp.Start does.
                settings.CheckUpdateTime = DateTime.Now.AddDays(1);
            }
        }

        [Fact]
        public async Task SettingsWriteTheConfigAndTheRunValue()
        {
            TestApp.Start();
            var settings = ViewModelLocator.Settings;
            // The settings view model loads its values asynchronously and writes them the same
            // way, so each value is polled.
            await TestApp.WaitUntil(() => settings.ParallelDownloadCount == 1);

            settings.IsAutoStartUnfinishedTasks = true;
            await TestApp.WaitUntil(() => TubeSaverDdContext.Default.GetAppConfig().IsAutoStartUnfinishedTasks);
            settings.IsAutoStartUnfinishedTasks = false;
            await TestApp.WaitUntil(() => !TubeSaverDdContext.Default.GetAppConfig().IsAutoStartUnfinishedTasks);
            settings.ParallelDownloadCount = 4;
            await TestApp.WaitUntil(() => TubeSaverDdContext.Default.GetAppConfig().ParallelDownloadCount == 4);
            settings.ParallelDownloadCount = 1;
            await TestApp.WaitUntil(() => TubeSaverDdContext.Default.GetAppConfig().ParallelDownloadCount == 1);

            settings.IsStartWithWindows = true;
            settings.IsMinimizeToSystemTray = true;
            // The pair reads start with Windows first and minimize second.
            Assert.Equal(Tuple.Create(true, true), UtilityHelper.IsStartWithWindows());
            var command = (string)Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run").GetValue("TubeSaver");
            // The Run value quotes the assembly path and adds both switches.
            Assert.Equal("\"" + typeof(UtilityHelper).Assembly.Location + "\" -autostart -minimize", command);

            settings.IsStartWithWindows = false;
            // Turning off start with Windows also clears minimize to tray.
            Assert.False(settings.IsMinimizeToSystemTray);
            Assert.Equal(Tuple.Create(false, false), UtilityHelper.IsStartWithWindows());
        }

        [Fact]
        public void CrawlerFactoryMapsEachHostToItsCrawler()
        {
            TestApp.Start();
            var crawlers = new Dictionary<string, Type>
            {
                { "www.youtube.com", typeof(YouTubeCrawler) }, { "youtu.be", typeof(YouTubeCrawler) }, { "youtube.com", typeof(YouTubeCrawler) },
                { "vimeo.com", typeof(VimeoCrawler) }, { "www.facebook.com", typeof(FacebookCrawler) }, { "www.dailymotion.com", typeof(DailymotionCrawler) },
                { "www.break.com", typeof(BreakCrawler) }, { "www.liveleak.com", typeof(LiveLeakCrawler) }, { "www.metacafe.com", typeof(MetacafeCrawler) },
                { "video.anyclip.com", typeof(AnyclipCrawler) }, { "on.aol.com", typeof(AolOnCrawler) }, { "www.aol.com", typeof(AolOnCrawler) },
                { "twitter.com", typeof(TwitterCrawler) }, { "vine.co", typeof(VineCrawler) }, { "www.vevo.com", typeof(VevoCrawler) },
                { "www.ted.com", typeof(TedCrawler) }, { "ed.ted.com", typeof(TedCrawler) }, { "www.stupidvideos.com", typeof(StupidVideosCrawler) },
                { "say-move.org", typeof(SaymovieCrawler) }, { "video.fc2.com", typeof(FC2VideoCrawler) }, { "jinniumovie.be", typeof(FC2VideoCrawler) },
                { "9gag.com", typeof(_9GAGCrawler) }, { "www.instagram.com", typeof(InstagramCrawler) },
            };
            foreach (var crawler in crawlers)
            {
                // Hosts are sent in upper case over https, so the factory must match the host
                // regardless of case and scheme.
                Assert.IsType(crawler.Value, CrawlerFactory.CreateWebCrawler("https://" + crawler.Key.ToUpperInvariant() + "/watch?v=1"));
            }
            // An unknown host gives null, and text that is not an address throws
            // UriFormatException.
            Assert.Null(CrawlerFactory.CreateWebCrawler("http://www.example.com/video/1"));
            Assert.Throws<UriFormatException>(() => CrawlerFactory.CreateWebCrawler("not an address"));
        }

        [Fact]
        public void LogLinesReachTheLogFile()
        {
            TestApp.Start();
            var marker = Guid.NewGuid().ToString();
            LogHelper.PrintLog(marker, consoleLog: false);
            // FileShare.ReadWrite lets the read open the file while the logger may still hold it
            // open for writing.
            using (var log = new StreamReader(new FileStream(ConstantResource.LogFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                Assert.Contains(marker, log.ReadToEnd());
            }
        }

        [Fact]
        public void GZipAndSecurityManagerRoundTrip()
        {
            var folder = TestApp.NewFolder();
            var file = Path.Combine(folder, "log.txt");
            File.WriteAllText(file, "Tube Saver log line\r\n");
            GZipHelper.Compress(file, file + ".gz");
            File.Delete(file);
            GZipHelper.Decompress(new FileInfo(file + ".gz"));
            Assert.Equal("Tube Saver log line\r\n", File.ReadAllText(file));
            // A file that is compressed already is left alone.
            GZipHelper.Compress(file + ".gz", file + ".gz.gz");
            Assert.False(File.Exists(file + ".gz.gz"));

            var security = new SecurityManager("8bytekey", "8byte_iv");
            var secret = security.Encrypt("licence 42");
            Assert.NotEqual("licence 42", secret);
            Assert.Equal("licence 42", security.Decrypt(secret));
            // Input that is not valid Base64 decrypts to null instead of throwing.
            Assert.Null(security.Decrypt("not base64!"));
        }
    }
}
