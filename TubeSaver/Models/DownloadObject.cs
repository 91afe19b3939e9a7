/*
 * Manages one video download, optionally with a separate audio stream, as an observable model. It
 * resolves or refreshes the download address through a crawler, measures the size with an HTTP
 * HEAD request, preallocates the target files and splits each into byte ranges that
 * DownloadSegment workers download concurrently. StartAsync and ResumeAsync each create a fresh
 * cancellation source and then run the fresh-download or resume path. Each path awaits all segment
 * tasks and then derives a final status from the segments. Pause and Cancel change status directly
 * only for a Waiting item; otherwise they cancel the source, Pause also marking Pausing, and the
 * running path settles the final status. While segments run, a timer sums segment progress from
 * Record.Segments into the bound progress, speed and remaining-time properties, and at times
 * persists it through TubeSaverDdContext.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using TubeSaver.Crawler;
using TubeSaver.Utility;

namespace TubeSaver.Models
{
    /// <summary>
    /// Segment progress lives in the SegmentInfo objects held by Record.Segments. The download
    /// paths, the timer, the database writes and the resume logic all share that list.
    /// </summary>
    public class DownloadObject : ObservableObject, IDownloader
    {
        #region Field
        /// <summary>
        /// Progress timer, created by InitTimer once segment tasks are started and disposed by
        /// DisposeTimer at completion or on failure.
        /// </summary>
        private Timer _timer;
        /// <summary>
        /// Byte total seen at the previous tick; its difference to the current total is the
        /// per-tick speed sample.
        /// </summary>
        private long _lastBytesTransferred;
        /// <summary>
        /// Segment workers of the current run; UpdateCompletedDownloadStatus reads their statuses
        /// to decide the final result and then clears the list.
        /// </summary>
        private List<DownloadSegment> _downloadSegments = new List<DownloadSegment>();
        /// <summary>
        /// Per-tick byte deltas that are averaged into DownloadSpeed.
        /// </summary>
        private FixedSizeQueue<long> _recentSpeedQueue = new FixedSizeQueue<long>(3);
        /// <summary>
        /// Tasks of all running segments, audio and video, awaited together; cleared only by
        /// UpdateCompletedDownloadStatus.
        /// </summary>
        private List<Task> _downloadTaskQueue = new List<Task>();
        /// <summary>
        /// Replaced on every StartAsync and ResumeAsync, and its token goes to each segment task.
        /// It stays null until the first start, hence the null checks in Pause and Cancel.
        /// </summary>
        private CancellationTokenSource _cts;

        /// <summary>
        /// Property name constants passed to RaisePropertyChanged by the matching setters.
        /// </summary>
        public const string NamePropertyName = "Name";
        private string _name = string.Empty;

        public const string BytesTransferredPropertyName = "BytesTransferred";
        private long _bytesTransferred = default(long);

        public const string TotalBytesPropertyName = "TotalBytes";
        private long _TotalBytes = default(long);

        public const string ProgressPercentagePropertyName = "ProgressPercentage";
        private int _progressPercentage = default(int);

        public const string DownloadSpeedPropertyName = "DownloadSpeed";
        private long _downloadSpeed = default(long);

        public const string RemainingTimePropertyName = "RemainingTime";
        private TimeSpan _remainingTime = TimeSpan.Zero;

        public const string DownloadStatusPropertyName = "DownloadStatus";
        /// <summary>
        /// A new item starts as Paused until StartAsync or ResumeAsync moves it to Connecting.
        /// </summary>
        private DownloadStatus _downloadStatus = DownloadStatus.Paused;
        #endregion

        #region Properties

        /// <summary>
        /// Each observable property below stores the new value and raises PropertyChanged only when
        /// it differs from the current one, so timer ticks that repeat a value notify nothing.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    RaisePropertyChanged(NamePropertyName);
                }
            }
        }

        public long BytesTransferred
        {
            get { return _bytesTransferred; }
            set
            {
                if (_bytesTransferred != value)
                {
                    _bytesTransferred = value;
                    RaisePropertyChanged(BytesTransferredPropertyName);
                }
            }
        }

        public long TotalBytes
        {
            get { return _TotalBytes; }
            set
            {
                if (_TotalBytes != value)
                {
                    _TotalBytes = value;
                    RaisePropertyChanged(TotalBytesPropertyName);
                }
            }
        }

        /// <summary>
        /// Whole percent, truncated by integer division; set by the timer and forced to 100 on
        /// completion.
        /// </summary>
        public int ProgressPercentage
        {
            get { return _progressPercentage; }
            set
            {
                if (_progressPercentage != value)
                {
                    _progressPercentage = value;
                    RaisePropertyChanged(ProgressPercentagePropertyName);
                }
            }
        }

        /// <summary>
        /// Average bytes per 1.5 second timer tick, not per second; zero when nothing is running.
        /// </summary>
        public long DownloadSpeed
        {
            get { return _downloadSpeed; }
            set
            {
                if (_downloadSpeed != value)
                {
                    _downloadSpeed = value;
                    RaisePropertyChanged(DownloadSpeedPropertyName);
                }
            }
        }

        public TimeSpan RemainingTime
        {
            get { return _remainingTime; }
            set
            {
                if (_remainingTime != value)
                {
                    _remainingTime = value;
                    RaisePropertyChanged(RemainingTimePropertyName);
                }
            }
        }

        public DownloadStatus DownloadStatus
        {
            get { return _downloadStatus; }
            set
            {
                if (_downloadStatus != value)
                {
                    _downloadStatus = value;
                    RaisePropertyChanged(DownloadStatusPropertyName);
                }
            }
        }

        /// <summary>
        /// Persisted description of the download: addresses, save paths, sizes and segment
        /// progress.
        /// </summary>
        public DownloadRecord Record { get; set; }

        /// <summary>
        /// Counts attempts: raised by StartAsync and ResumeAsync, lowered again by Pause for a
        /// running item, and reset to zero by Cancel.
        /// </summary>
        public int TriedDownloadCount { get; set; }

        /// <summary>
        /// Cookies and headers used for HEAD size requests and handed to every segment; replaced
        /// when a fresh address is crawled.
        /// </summary>
        public AuthenticationData AuthenticationData { get; set; }

        /// <summary>
        /// Read and written by the download paths: a FlagToDeleted value set from outside is turned
        /// into Deleted once the run stops.
        /// </summary>
        public DeletionStatus DeletionStatus { get; set; }
        #endregion

        #region Ctor
        /// <summary>
        /// Rejects a null record, then restores name, size and progress from it, so a persisted
        /// item shows its earlier progress before any download starts.
        /// </summary>
        public DownloadObject(DownloadRecord record)
        {
            if (record == null)
            {
                throw new ArgumentNullException("record");
            }

            DeletionStatus = DeletionStatus.Normal;
            TriedDownloadCount = 0;
            Record = record;
            AuthenticationData = new AuthenticationData();

            LoadInitializedState();
        }
        #endregion

        #region Method
        #region IDownload Implementation
        /// <summary>
        /// Each start gets a new cancellation source before the download path runs, because that
        /// path checks it and passes its token to every segment.
        /// </summary>
        public async Task StartAsync()
        {
            TriedDownloadCount += 1;

            _cts = new CancellationTokenSource();

            await DowloadAsync();
        }

        public void Pause()
        {
            // A Waiting item has no running tasks yet, so only its status changes and there is
            // nothing to cancel.
            if (DownloadStatus == DownloadStatus.Waiting)
            {
                DownloadStatus = DownloadStatus.Paused;
            }
            else
            {
                // Undoes the attempt counted by StartAsync or ResumeAsync, so a pause does not use
                // up an attempt.
                TriedDownloadCount -= 1;
                // Pausing is the marker that UpdateCompletedDownloadStatus turns into Paused once
                // the cancelled segment tasks finish.
                DownloadStatus = DownloadStatus.Pausing;

                if (_cts != null)
                {
                    _cts.Cancel();
                }
            }
        }

        /// <summary>
        /// Same as StartAsync but runs the resume path, which continues from stored segment
        /// progress.
        /// </summary>
        public async Task ResumeAsync()
        {
            TriedDownloadCount += 1;

            _cts = new CancellationTokenSource();

            await ResumeDownloadAsync();
        }

        public void Cancel()
        {
            if (DownloadStatus == DownloadStatus.Waiting)
            {
                // A waiting item is marked Deleted at once. A running item is instead cancelled
                // and settles its status when its tasks finish.
                DeletionStatus = Models.DeletionStatus.Deleted;
                DownloadStatus = DownloadStatus.Paused;
                return;
            }
            else
            {
                // Cancelling clears the attempt count. DeletionStatus is left for the caller to
                // set, and the download paths turn FlagToDeleted into Deleted when they stop.
                TriedDownloadCount = 0;

                // The IsCancellationRequested check keeps a second Cancel from signalling again; a
                // null source means nothing has started.
                if (_cts != null && !_cts.IsCancellationRequested)
                {
                    _cts.Cancel();
                }
            }

            // Reached only for an item that was not Waiting, since that branch returns.
            LogHelper.PrintLog($"Remove download \"{Name}\"");
        }
        #endregion

        /// <summary>
        /// Copies display values from the record; BytesTransferred is the sum of all stored segment
        /// progress, audio and video.
        /// </summary>
        private void LoadInitializedState()
        {
            Name = Record.Name;

            TotalBytes = Record.TotalBytes;

            BytesTransferred = Record.Segments.Sum(s => s.BytesTransferred);
            // Seeding the previous total keeps the first timer tick from counting the restored
            // bytes as new speed.
            _lastBytesTransferred = BytesTransferred;

            // Multiplying before dividing keeps precision in long arithmetic: 50,000 of 200,000
            // bytes gives 5,000,000 / 200,000 = 25. A zero TotalBytes leaves the percentage
            // unchanged instead of dividing by zero.
            if (TotalBytes != 0)
                ProgressPercentage = (int)(BytesTransferred * 100 / TotalBytes);
        }

        /// <summary>
        /// Fresh download path: refresh the address and size, persist them, check the disk, create
        /// the files and segment queues, run them, then settle the status. Any exception lands in
        /// the catch and marks the item Failed, including one from a segment task surfaced by
        /// Task.WhenAll.
        /// </summary>
        private async Task DowloadAsync()
        {
            LogHelper.PrintLog($"Start downloading \"{Name}\"");
            DownloadStatus = DownloadStatus.Connecting;

            try
            {
                // With a DecryptObject the stored addresses are deciphered first. The current
                // address is placed on the object, the crawler's result replaces it, and the same
                // object is reused for the audio address.
                if (Record.DecryptObject != null)
                {
                    IWebCrawler crawler = CrawlerFactory.CreateWebCrawler(Record.OriginalAddress);
                    Record.DecryptObject.DownloadUrl = Record.VideoAddress;
                    Record.VideoAddress = await Task.Run(() =>
                    {
                        return crawler.DeciphererDownloadUrl(Record.DecryptObject);
                    });
                    if (!string.IsNullOrEmpty(Record.AudioAddress))
                    {
                        Record.DecryptObject.DownloadUrl = Record.AudioAddress;
                        Record.AudioAddress = await Task.Run(() =>
                        {
                            return crawler.DeciphererDownloadUrl(Record.DecryptObject);
                        });
                    }
                }

                // RetrieveFileSizeAsync
                long videoSize = await RetrieveFileSizeAsync(Record.VideoAddress);
                // if the address is expired
                if (videoSize == 0)
                {
                    // Zero is the value RetrieveFileSizeAsync returns for any failed lookup. The
                    // crawler is asked again for the same format and quality, and only the first
                    // metadata entry is used.
                    IWebCrawler crawler = CrawlerFactory.CreateWebCrawler(Record.OriginalAddress);
                    // crawl new download address based on original url
                    VideoInfo videoInfo = await Task.Run(() =>
                    {
                        return crawler.RetrieveSpecifyVideoInfo(Record.OriginalAddress, Record.Format, Record.Quality);
                    });
                    if (videoInfo != null)
                    {
                        string downloadAddress = videoInfo.DownloadMetadatas[0].VideoAddress;
                        // get video size
                        videoSize = await RetrieveFileSizeAsync(downloadAddress);
                        // The stored addresses are replaced only when the new video address
                        // answers with a size, while authentication data is replaced whenever the
                        // crawler returned info.
                        if (videoSize != 0)
                        {
                            Record.VideoAddress = downloadAddress;
                            Record.AudioAddress = videoInfo.DownloadMetadatas[0].AudioAddress;
                        }

                        AuthenticationData = new AuthenticationData
                        {
                            CookieContainer = videoInfo.DownloadMetadatas[0].CookieContainer,
                            HttpHeaders = videoInfo.DownloadMetadatas[0].HttpHeaders
                        };
                    }
                }

                // if video size == 0, failed.
                if (videoSize == 0)
                {
                    DownloadStatus = DownloadStatus.Failed;
                    return;
                }

                // retreieve audio file size if need
                long audioSize = 0;
                // Audio is counted only when an audio save path exists, so TotalBytes covers both
                // files; for example, 80 MiB of video plus 5 MiB of audio gives 85 MiB.
                if (!string.IsNullOrEmpty(Record.AudioSavePath))
                {
                    audioSize = await RetrieveFileSizeAsync(Record.AudioAddress);
                    Record.TotalBytes = videoSize + audioSize;
                }
                else
                {
                    Record.TotalBytes = videoSize;
                }

                TotalBytes = Record.TotalBytes;
                LogHelper.PrintLog($"The total size of file \"{Name}\" is {TotalBytes}");

                // The refreshed addresses and size are stored before any file is created, so a
                // later resume reads them back.
                await Task.Run(() =>
                {
                    return TubeSaverDdContext.Default.UpdateDownloadItemInfo(Record);
                });

                // The combined size is checked against the free space on the drive holding the
                // video file. A failure shows a tip through the messenger and leaves the item
                // Paused rather than Failed.
                bool result = CheckDiskSizeIsEnough(TotalBytes, Record.VideoSavePath);
                if (!result)
                {
                    string tip = String.Format(UtilityHelper.FindStringResource("DiskSpaceIsNotEnoughTip"),
                        Path.GetPathRoot(Record.VideoSavePath));
                    Messenger.Default.Send(new PopupTipMessage(tip));
                    DownloadStatus = DownloadStatus.Paused;
                    return;
                }

                // A pause or cancel during the connecting phase stops here before any file is
                // touched; no segment has run, so the status is set directly.
                if (_cts.IsCancellationRequested)
                {
                    if (DeletionStatus == DeletionStatus.FlagToDeleted)
                    {
                        DeletionStatus = DeletionStatus.Deleted;
                    }
                    DownloadStatus = DownloadStatus.Paused;
                    return;
                }

                DownloadStatus = DownloadStatus.Downloading;

                // generate seek
                if (!Directory.Exists(Path.GetDirectoryName(Record.VideoSavePath)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(Record.VideoSavePath));
                }
                // Any earlier file at the save path is deleted and a new one is created with its
                // full length set, so the file already has its final size before the segments
                // start.
                if (File.Exists(Record.VideoSavePath))
                {
                    File.Delete(Record.VideoSavePath);
                }
                using (FileStream fs = File.Create(Record.VideoSavePath))
                {
                    fs.SetLength(videoSize);
                }

                if (!string.IsNullOrEmpty(Record.AudioSavePath))
                {
                    if (File.Exists(Record.AudioSavePath))
                    {
                        File.Delete(Record.AudioSavePath);
                    }
                    using (FileStream fsAudio = File.Create(Record.AudioSavePath))
                    {
                        fsAudio.SetLength(audioSize);
                    }
                    // The audio queue is created before the video queue, so audio segments come
                    // first in Record.Segments and in the task list.
                    CreateDownloadQueue(audioSize, Record.AudioAddress, Record.AudioSavePath, DownloadObjectType.Audio);
                }
                CreateDownloadQueue(videoSize, Record.VideoAddress, Record.VideoSavePath, DownloadObjectType.Video);

                // The timer starts only after all segment tasks exist; it is disposed in
                // UpdateCompletedDownloadStatus or in the catch.
                InitTimer();
                // Waits for every segment, including those that end early because the token was
                // cancelled.
                await Task.WhenAll(_downloadTaskQueue);

                UpdateCompletedDownloadStatus();

                LogHelper.PrintLog($"Download \"{Name}\" {DownloadStatus.ToString().ToLower()}");
            }
            catch (Exception ex)
            {
                DisposeTimer();
                DownloadStatus = DownloadStatus.Failed;
                LogHelper.PrintLog($"Dowload \"{Name}\" failed, exception: \r\n{ex.ToString()}");
            }
        }

        /// <summary>
        /// Returns false when the size reaches or exceeds the free space available to the current
        /// user on the drive of savePath; for example, 10 GB needed with exactly 10 GB free fails.
        /// </summary>
        private bool CheckDiskSizeIsEnough(long fileSize, string savePath)
        {
            DriveInfo drive = new DriveInfo(Path.GetPathRoot(savePath));
            if (fileSize >= drive.AvailableFreeSpace)
                return false;
            return true;
        }

        /// <summary>
        /// Picks one of three SegmentNumber counts by size, with 1048576 bytes per MiB: up to and
        /// including 20 MiB, over 20 but under 100 MiB, and 100 MiB or more. A file of exactly 100
        /// MiB takes the last count. The result is a double so CreateDownloadQueue divides without
        /// integer truncation.
        /// </summary>
        private double GenerateNumberOfDownloadSegments(long totalSize)
        {
            if (totalSize <= 20 * 1048576)
            {
                return SegmentNumber.SingleSegments;
            }
            else if (totalSize < 100 * 1048576)
            {
                return SegmentNumber.FiveSegments;
            }
            else
            {
                return SegmentNumber.TenSegments;
            }
        }

        /// <summary>
        /// Resume path: if the temp files are gone it falls back to a full fresh download.
        /// Otherwise it confirms the address still answers, rebuilds the segment queues from stored
        /// progress and runs them like the fresh path.
        /// </summary>
        private async Task ResumeDownloadAsync()
        {
            LogHelper.PrintLog($"Resume download \"{Name}\"");
            DownloadStatus = DownloadStatus.Connecting;

            try
            {
                // The audio file is required only when the record has an audio address; a missing
                // directory, video file or required audio file restarts from zero.
                if (!Directory.Exists(Path.GetDirectoryName(Record.VideoSavePath)) || !File.Exists(Record.VideoSavePath)
                    || (!string.IsNullOrEmpty(Record.AudioAddress) && !File.Exists(Record.AudioSavePath)))
                {
                    LogHelper.PrintLog($"Video or audio temp files of \"{Name}\" have been delete, try download it again.");

                    //initialize download records
                    foreach (SegmentInfo si in Record.Segments)
                    {
                        si.BytesTransferred = 0;
                    }
                    // Stored segments are deleted so the fresh path can add a new set; the fresh
                    // path has its own catch, so its errors are handled there.
                    await Task.Run(() =>
                    {
                        return TubeSaverDdContext.Default.DeleteDownloadSegments(Record);
                    });

                    await DowloadAsync();
                    return;
                }

                // Unlike the fresh path there is no decipher step: the stored address is probed as
                // is and recrawled on a zero size. A missing crawl result or a zero size for the
                // new address fails the resume.
                long videoSize = await RetrieveFileSizeAsync(Record.VideoAddress);
                if (videoSize == 0)
                {
                    IWebCrawler crawler = CrawlerFactory.CreateWebCrawler(Record.OriginalAddress);
                    VideoInfo videoInfo = await Task.Run(() =>
                    {
                        return crawler.RetrieveSpecifyVideoInfo(Record.OriginalAddress, Record.Format, Record.Quality);
                    });
                    if (videoInfo == null)
                    {
                        DownloadStatus = DownloadStatus.Failed;
                        return;
                    }
                    string downloadAddress = videoInfo.DownloadMetadatas[0].VideoAddress;
                    videoSize = await RetrieveFileSizeAsync(downloadAddress);
                    if (videoSize == 0)
                    {
                        DownloadStatus = DownloadStatus.Failed;
                        return;
                    }

                    Record.VideoAddress = downloadAddress;
                    Record.AudioAddress = videoInfo.DownloadMetadatas[0].AudioAddress;
                    AuthenticationData = new AuthenticationData
                    {
                        CookieContainer = videoInfo.DownloadMetadatas[0].CookieContainer,
                        HttpHeaders = videoInfo.DownloadMetadatas[0].HttpHeaders
                    };

                    // New addresses and authentication are persisted only when a recrawl happened.
                    await Task.Run(() =>
                    {
                        return TubeSaverDdContext.Default.UpdateDownloadItemInfo(Record);
                    });
                }

                // TotalBytes comes from the record, not from the sizes just fetched.
                TotalBytes = Record.TotalBytes;

                if (_cts.IsCancellationRequested)
                {
                    if (DeletionStatus == DeletionStatus.FlagToDeleted)
                    {
                        DeletionStatus = DeletionStatus.Deleted;
                    }
                    DownloadStatus = DownloadStatus.Paused;
                    return;
                }

                DownloadStatus = DownloadStatus.Downloading;

                // The audio size is fetched again on every resume and passed with its address so
                // the audio ranges can be recomputed.
                if (!string.IsNullOrEmpty(Record.AudioAddress))
                {
                    long audioSize = await RetrieveFileSizeAsync(Record.AudioAddress);
                    await CreateResumeDownloadQueue(audioSize, Record.AudioAddress, Record.AudioSavePath, DownloadObjectType.Audio);
                }
                await CreateResumeDownloadQueue(videoSize, Record.VideoAddress, Record.VideoSavePath, DownloadObjectType.Video);

                InitTimer();
                await Task.WhenAll(_downloadTaskQueue);

                UpdateCompletedDownloadStatus();

                LogHelper.PrintLog($"Resume download \"{Name}\" {DownloadStatus.ToString().ToLower()}");
            }
            catch (Exception ex)
            {
                DisposeTimer();
                DownloadStatus = DownloadStatus.Failed;
                LogHelper.PrintLog($"Resume dowload \"{Name}\" failed, exception: \r\n{ex.ToString()}");
            }
        }

        /// <summary>
        /// Fires first after 2 seconds and then every 1.5 seconds on a thread-pool thread, while
        /// segments update their SegmentInfo objects concurrently. A tick in any status other than
        /// Downloading does nothing.
        /// </summary>
        private void InitTimer()
        {
            _timer = new Timer((state) =>
            {
                if (DownloadStatus == DownloadStatus.Downloading)
                {
                    // Progress is recomputed from the segment list on each tick, so audio and
                    // video segments both count.
                    BytesTransferred = Record.Segments.Sum(s => s.BytesTransferred);
                    if (TotalBytes != 0)
                        ProgressPercentage = (int)(BytesTransferred * 100 / TotalBytes);

                    //update progress data
                    long newBytesTransferred = BytesTransferred - _lastBytesTransferred;
                    _recentSpeedQueue.Enqueue(newBytesTransferred);
                    // The speed is the average byte delta over the last three ticks at most, which
                    // smooths out single spikes. The unit is bytes per 1.5 s tick, so the remaining
                    // ticks are turned into seconds.
                    DownloadSpeed = _recentSpeedQueue.Sum() / _recentSpeedQueue.Count;
                    long remainingBytes = TotalBytes - BytesTransferred;
                    // A zero average, such as a stall across the whole window, shows zero
                    // remaining time instead of dividing by zero.
                    if (DownloadSpeed != 0)
                    {
                        // Example: 3,000,000 bytes left at 300,000 bytes per tick is 10 ticks,
                        // which is 15 seconds.
                        RemainingTime = TimeSpan.FromSeconds(remainingBytes * 1.5 / DownloadSpeed);
                    }
                    else
                    {
                        RemainingTime = TimeSpan.Zero;
                    }

                    _lastBytesTransferred = BytesTransferred;

                    // Segment progress is written to the database only on ticks where the average
                    // exceeds 100 * 1024 bytes per tick. The write is not awaited, so the tick
                    // does not wait for it.
                    if (DownloadSpeed > 100 * 1024)
                    {
                        Task.Run(() =>
                        {
                            return TubeSaverDdContext.Default.UpdateDownloadSegments(Record.Segments);
                        });
                    }
                }
            }, null, 2000, 1500);
        }

        /// <summary>
        /// Disposes and clears the timer; a second call finds null and does nothing, which lets
        /// both the completion and failure paths call it.
        /// </summary>
        private void DisposeTimer()
        {
            if (_timer != null)
            {
                _timer.Dispose();
                _timer = null;
            }
        }

        /// <summary>
        /// 从Web服务器资源一个资源
        /// </summary>
        /// <param name="uri">资源Uri</param>
        /// <returns>该资源的长度，如果为0，资源不可下载</returns>
        private async Task<long> RetrieveFileSizeAsync(string uri)
        {
            // Returns the Content-Length of a HEAD request sent with the current
            // AuthenticationData. A non-success status makes EnsureSuccessStatusCode throw into
            // the catch, a success other than 200 returns zero, and a missing Content-Length also
            // gives zero.
            try
            {
                using (var httpClient = HttpUtil.CreateHttpClient(AuthenticationData.CookieContainer, AuthenticationData.HttpHeaders))
                {
                    var reqMessage = new HttpRequestMessage(HttpMethod.Head, uri);

                    var response = await httpClient.SendAsync(reqMessage,
                        HttpCompletionOption.ResponseHeadersRead);
                    response.EnsureSuccessStatusCode();

                    if (response.StatusCode != System.Net.HttpStatusCode.OK)
                    {
                        LogHelper.PrintLog($"Retrieve \"{Name}\" size failed. No exception.");
                        return 0;
                    }

                    var dataSize = response.Content.Headers.ContentLength ?? 0;

                    LogHelper.PrintLog($"Retrieve \"{Name}\" size sucessfully. size: {dataSize}");

                    return dataSize;
                }
            }
            catch (Exception ex)
            {
                LogHelper.PrintLog($"Retrieve \"{Name}\" size failed. Exception: \r\n{ex.ToString()}");
            }

            return 0;
        }

        /// <summary>
        /// Splits totalBytes into consecutive ranges, records a new SegmentInfo for each and starts
        /// one DownloadSegment per range. Each range is the ceiling of totalBytes / count, and the
        /// last range ends at totalBytes - 1. For example, 10 bytes in 4 segments gives 3 per
        /// segment: 0-2, 3-5, 6-8 and 9-9.
        /// </summary>
        private void CreateDownloadQueue(long totalBytes, string downloadAddress, string savePath, DownloadObjectType type)
        {
            double numberOfSegments = GenerateNumberOfDownloadSegments(totalBytes);
            long bytesPerSegment = (long)Math.Ceiling(totalBytes / numberOfSegments);

            List<SegmentInfo> segments = new List<SegmentInfo>();
            for (int i = 0; i < numberOfSegments; i++)
            {
                long fromPosition = i * bytesPerSegment;
                long toPosition = 0;
                if (i == numberOfSegments - 1)
                {
                    toPosition = totalBytes - 1;
                }
                else
                {
                    toPosition = (i + 1) * bytesPerSegment - 1;
                }
                LogHelper.PrintLog($"Create segment {i} of \"{Name}\", {fromPosition} -{toPosition} = {toPosition - fromPosition + 1}");

                // Progress starts at 0, and SegmentId is the range index that the resume path uses
                // to recompute the same range.
                SegmentInfo info = new SegmentInfo
                {
                    HistoryId = Record.Id,
                    SegmentId = i,
                    BytesTransferred = 0,
                    Type = type,
                };
                segments.Add(info);
                // The segment goes into the local list for the database insert and into
                // Record.Segments so the timer sums its progress.
                Record.Segments.Add(info);

                DownloadSegment ds = new DownloadSegment(info, downloadAddress, savePath);
                // Every segment shares this object's AuthenticationData instance.
                ds.AuthenticationData = AuthenticationData;
                _downloadSegments.Add(ds);
                // The segment task starts here with the shared token and is collected for
                // Task.WhenAll.
                Task retrieveFile = ds.DownloadAsync(fromPosition, toPosition, _cts.Token);
                _downloadTaskQueue.Add(retrieveFile);
            }
            // The new segments are inserted without awaiting, so the download does not wait for
            // the insert.
            Task.Run(() =>
            {
                return TubeSaverDdContext.Default.AddDownloadSegments(segments);
            });

            LogHelper.PrintLog($"Create \"{Name}\" download queue sucessfully, queue count {numberOfSegments}.");
        }

        /// <summary>
        /// Rebuilds the ranges of one stream from stored segments and restarts only the unfinished
        /// part of each.
        /// </summary>
        private async Task CreateResumeDownloadQueue(long totalBytes, string downloadAddress, string savePath, DownloadObjectType type)
        {
            List<SegmentInfo> downloadSegments = null;
            // The first queue of a resume, audio when there is one, replaces Record.Segments with
            // what is stored in the database; the video queue after it takes its segments from the
            // same list, so the timer counts and saves both. Any in-memory segment progress that
            // was never persisted is dropped here.
            if (type == DownloadObjectType.Audio || string.IsNullOrEmpty(Record.AudioAddress))
            {
                await Task.Run(() =>
                {
                    return Record.Segments = TubeSaverDdContext.Default.GetDownloadSegmentInfos(Record.Id);
                });
            }
            // With no stored segments the ranges cannot be rebuilt; the exception is caught by
            // ResumeDownloadAsync and marks the item Failed.
            if (Record.Segments.Count == 0)
            {
                throw new Exception("Read record faild, there is no segments informaion.");
            }
            if (type == DownloadObjectType.Video)
            {
                // Ordering by SegmentId puts the segments back in range order, so index i matches
                // the i-th range.
                downloadSegments = Record.Segments.Where(si => si.Type == DownloadObjectType.Video).OrderBy(si => si.SegmentId).ToList();
            }
            else
            {
                downloadSegments = Record.Segments.Where(si => si.Type == DownloadObjectType.Audio).OrderBy(si => si.SegmentId).ToList();
            }

            int numberOfSegments = downloadSegments.Count;
            // The double cast makes the division fractional before the ceiling; integer division
            // would truncate and shrink every range but the last.
            long bytesPerSegment = (long)Math.Ceiling((double)totalBytes / numberOfSegments);
            for (int i = 0; i < numberOfSegments; i++)
            {
                // Each range restarts after the bytes already stored for it, which matches the
                // original ranges only while totalBytes and the segment count equal those used
                // when the queue was created. Example: 10 bytes in 4 segments gives 3 per segment,
                // so segment 1 with 2 bytes stored resumes at 5 and ends at 5.
                long fromPosition = i * bytesPerSegment + downloadSegments[i].BytesTransferred;
                long toPosition = 0;
                if (i == numberOfSegments - 1)
                {
                    toPosition = totalBytes - 1;
                }
                else
                {
                    toPosition = (i + 1) * bytesPerSegment - 1;
                }
                LogHelper.PrintLog($"Resume segment {i} of \"{Name}\", {fromPosition} - {toPosition} = {toPosition - fromPosition + 1}");

                // A range whose stored progress already reaches its end has a length below 1 and
                // gets no task, so finished segments are not downloaded again.
                if ((toPosition - fromPosition + 1) >= 1)
                {
                    DownloadSegment ds = new DownloadSegment(downloadSegments[i], downloadAddress, savePath);
                    ds.AuthenticationData = AuthenticationData;
                    _downloadSegments.Add(ds);
                    Task retrieveFile = ds.DownloadAsync(fromPosition, toPosition, _cts.Token);
                    _downloadTaskQueue.Add(retrieveFile);
                }
            }

            LogHelper.PrintLog($"Resume \"{Name}\" download queue sucessfully, queue count {numberOfSegments}.", ConsoleColor.Red);
        }

        /// <summary>
        /// Runs after all segment tasks finish. Disposing the timer first stops further ticks, and
        /// speed and remaining time are zeroed because nothing is running.
        /// </summary>
        private void UpdateCompletedDownloadStatus()
        {
            LogHelper.PrintLog($"Update download status, previous status: {DownloadStatus.ToString().ToLower()}");

            DisposeTimer();
            _downloadTaskQueue.Clear();
            DownloadSpeed = 0;
            RemainingTime = TimeSpan.Zero;

            // A download flagged for deletion becomes Deleted and Failed before the checks below,
            // which may still change its status.
            if (DeletionStatus == DeletionStatus.FlagToDeleted)
            {
                DeletionStatus = DeletionStatus.Deleted;
                DownloadStatus = DownloadStatus.Failed;
            }

            // Pausing takes precedence over segment results. Otherwise one failed segment fails
            // the whole download, and only when every segment is Completed is the download
            // Completed. If none of these applies, the status set so far is kept.
            if (DownloadStatus == DownloadStatus.Pausing)
            {
                DownloadStatus = DownloadStatus.Paused;
            }
            else if (_downloadSegments.Any(ds => ds.DownloadStatus == DownloadStatus.Failed))
            {
                DownloadStatus = DownloadStatus.Failed;
            }
            else if (_downloadSegments.All(ds => ds.DownloadStatus == DownloadStatus.Completed))
            {
                // Set directly because the last timer tick may have run before the final bytes
                // arrived.
                ProgressPercentage = 100;
                DownloadStatus = DownloadStatus.Completed;
            }

            // Clearing the workers lets the next StartAsync or ResumeAsync build a new set.
            _downloadSegments.Clear();
        }
        #endregion
    }
}
