/*
 * Backs the dialog that turns a pasted video address into a queued download. Setting SourceURL
 * starts StartRetrieveVideoInfo, which picks a crawler for the address, runs it on the thread pool
 * and fills the name and format list. Picking a format rebuilds the quality list from the same
 * result. AddToDownloadListCommand closes the dialog and builds a DownloadRecord with a file name
 * free on disk and in the download queue. It then sends the record and the session data in a
 * RetrievedVideoInfoMessage. CancelDownloadCommand marks the lookup as cancelled and closes the
 * dialog; both commands end by sending a null message.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

using CommonServiceLocator;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;

using System.IO;
using TubeSaver.Crawler;
using TubeSaver.Models;
using TubeSaver.Utility;
using System.Windows.Forms;

namespace TubeSaver.ViewModels
{
    /// <summary>
    /// This class contains properties that a View can data bind to.
    /// <para>
    /// See http://www.mvvmlight.net
    /// </para>
    /// </summary>
    public class NewTaskViewModel : TSBaseViewModel
    {
        /// <summary>
        /// Result of the last lookup; AddNewTask and GenerateQualitiesList read its
        /// DownloadMetadatas, so they rely on a lookup having succeeded.
        /// </summary>
        VideoInfo _videoInfo = null;
        /// <summary>
        /// Filled by InitSettings in the background; AddNewTask reads and updates it, so it relies
        /// on that load having finished.
        /// </summary>
        AppConfig _appConfig = null;

        private RelayCommand _browserFolderCommand;
        private RelayCommand _cancelDownloadCommand;
        private RelayCommand _addToDownloadListCommand;

        public const string SourceURLPropertyName = "SourceURL";
        public string SourceURL
        {
            get { return _sourceURL; }
            set
            {
                // Setting the same text again does not restart the lookup; the lookup is started
                // without await, so the setter returns while it runs.
                if (_sourceURL != value)
                {
                    _sourceURL = value;
                    RaisePropertyChanged(SourceURLPropertyName);
                    //if url is not empty, start to retrieve video information from webpage
                    if (!string.IsNullOrEmpty(value))
                    {
                        StartRetrieveVideoInfo();
                    }
                }
            }
        }

        public const string NamePropertyName = "Name";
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

        public const string SaveDirectoryPropertyName = "SaveDirectory";
        public string SaveDirectory
        {
            get { return _saveDirectory; }
            set
            {
                if (_saveDirectory != value)
                {
                    _saveDirectory = value;
                    RaisePropertyChanged(SaveDirectoryPropertyName);
                }
            }
        }

        public const string SelectedSourceFormatPropertyName = "SelectedSourceFormat";
        public VideoFormat SelectedSourceFormat
        {
            get { return _selectedSourceFormat; }
            set
            {
                if (_selectedSourceFormat != value)
                {
                    _selectedSourceFormat = value;
                    RaisePropertyChanged(SelectedSourceFormatPropertyName);
                    // Selecting M3U8FORMAT_VIDEO_ONLY leaves the quality list as it is; any other
                    // format rebuilds it from _videoInfo.
                    if (_selectedSourceFormat != VideoFormat.M3U8FORMAT_VIDEO_ONLY)
                    {
                        GenerateQualitiesList();
                    }
                }
            }
        }

        public const string SourceFormatsPropertyName = "SourceFormats";
        public ObservableCollection<VideoFormat> SourceFormats
        {
            get { return _sourceFormats; }
            set
            {
                if (_sourceFormats != value)
                {
                    _sourceFormats = value;
                    RaisePropertyChanged(SourceFormatsPropertyName);
                }
            }
        }

        public const string SelectedQualityPropertyName = "SelectedQuality";
        public VideoQuality SelectedQuality
        {
            get { return _selectedQuality; }
            set
            {
                if (_selectedQuality != value)
                {
                    _selectedQuality = value;
                    RaisePropertyChanged(SelectedQualityPropertyName);
                }
            }
        }

        public const string SupportedQualitiesPropertyName = "SupportedQualities";
        public ObservableCollection<VideoQuality> SupportedQualities
        {
            get { return _supportedQualities; }
            set
            {
                if (_supportedQualities != value)
                {
                    _supportedQualities = value;
                    RaisePropertyChanged(SupportedQualitiesPropertyName);
                }
            }
        }

        public const string IsAnalyzingSourceURLPropertyName = "IsAnalyzingSourceURL";
        private bool _isAnalyzingSourceURL;
        public bool IsAnalyzingSourceURL
        {
            get { return _isAnalyzingSourceURL; }
            set
            {
                if (_isAnalyzingSourceURL != value)
                {
                    _isAnalyzingSourceURL = value;
                    RaisePropertyChanged(IsAnalyzingSourceURLPropertyName);
                }
            }
        }

        public const string RetrieveVideoSuccessfulPropertyName = "RetrieveVideoSuccessful";
        private bool _retrieveVideoSuccessful;
        public bool RetrieveVideoSuccessful
        {
            get { return _retrieveVideoSuccessful; }
            set
            {
                if (_retrieveVideoSuccessful != value)
                {
                    _retrieveVideoSuccessful = value;
                    RaisePropertyChanged(RetrieveVideoSuccessfulPropertyName);
                }
            }
        }

        public const string IsShowFailedTipsPropertyName = "IsShowFailedTips";
        private bool _isShowFailedTips;
        public bool IsShowFailedTips
        {
            get { return _isShowFailedTips; }
            set
            {
                if (_isShowFailedTips != value)
                {
                    _isShowFailedTips = value;
                    RaisePropertyChanged(IsShowFailedTipsPropertyName);
                }
            }
        }

        string _sourceURL = string.Empty;
        string _name = string.Empty;
        string _saveDirectory = string.Empty;
        /// <summary>
        /// Starts at the value the setter skips, so no quality list is built before a lookup has
        /// filled _videoInfo.
        /// </summary>
        VideoFormat _selectedSourceFormat = VideoFormat.M3U8FORMAT_VIDEO_ONLY;
        ObservableCollection<VideoFormat> _sourceFormats = new ObservableCollection<VideoFormat>();
        VideoQuality _selectedQuality = VideoQuality.SOURCE;
        ObservableCollection<VideoQuality> _supportedQualities = new ObservableCollection<VideoQuality>();

        public NewTaskViewModel()
        {
            // Not awaited: SaveDirectory is filled in only when the configuration read completes.
            InitSettings();
        }


        public ICommand BrowserFolderCommand
        {
            get
            {
                return _browserFolderCommand ?? (_browserFolderCommand
                        = new RelayCommand(() =>
                        {
                            BrowserFolder();
                        }));
            }
        }

        private void BrowserFolder()
        {
            // Only OK changes SaveDirectory; cancelling the dialog leaves the folder as it was.
            FolderBrowserDialog folderBrowserDlg = new FolderBrowserDialog();
            var result = folderBrowserDlg.ShowDialog();
            if (result == DialogResult.OK)
            {
                this.SaveDirectory = folderBrowserDlg.SelectedPath;
            }
        }
        /// <summary>
        /// Set by CancelDownloadCommand; StartRetrieveVideoInfo reads it after the crawl returns
        /// and then drops the result.
        /// </summary>
        volatile bool _isCancelledRetrieveVideoInfo = false;
        public ICommand CancelDownloadCommand
        {
            get
            {
                return _cancelDownloadCommand ?? (_cancelDownloadCommand
                                    = new RelayCommand(() =>
                                    {
                                        // The flag is set first so a lookup finishing later stops
                                        // instead of filling the form.
                                        _isCancelledRetrieveVideoInfo = true;
                                        ViewModelLocator.Main.CloseModalWindow(this);
                                        MessengerInstance.Send<RetrievedVideoInfoMessage>(null);
                                    }));
            }
        }
        public ICommand AddToDownloadListCommand
        {
            get
            {
                return _addToDownloadListCommand ?? (_addToDownloadListCommand
                                    = new RelayCommand(() =>
                                    {
                                        // The dialog closes before the task is built; the message
                                        // with the record goes out before the null message, and if
                                        // the folder cannot be created only the popup and the null
                                        // message are sent.
                                        ViewModelLocator.Main.CloseModalWindow(this);
                                        AddNewTask();
                                        MessengerInstance.Send<RetrievedVideoInfoMessage>(null);
                                    }));
            }
        }

        async Task InitSettings()
        {
            this._appConfig = await Task.Run(() => { return TubeSaverDdContext.Default.GetAppConfig(); });
            // An empty or null stored folder falls back to the default save path.
            if (string.IsNullOrEmpty(_appConfig.VideoSaveFolder))
            {
                SaveDirectory = ConstantResource.DefaultVideoSavePath;
            }
            else
            {
                SaveDirectory = _appConfig.VideoSaveFolder;
            }
        }

        /// <summary>
        /// retrieve video title and studios
        /// </summary>
        public async Task StartRetrieveVideoInfo()
        {
            // A null or empty address returns without touching the busy or tip flags.
            if (string.IsNullOrEmpty(SourceURL))
            {
                return;
            }
            IsAnalyzingSourceURL = true;

            try
            {
                SourceURL = SourceURL.Replace("http://youtube.com", "https://youtube.com");
                Uri uri = new Uri(SourceURL);
                
                // The factory chooses a crawler from the address; null means none handles it.
                IWebCrawler crawler = CrawlerFactory.CreateWebCrawler(SourceURL);
                if(crawler == null)
                {
                    ShowFailedMessageTips();
                    return;
                }

                // The crawl runs on the thread pool; after the await the properties are set back
                // in the calling context.
                this._videoInfo = await Task.Run(() => { return crawler.RetrieveVideoInfo(SourceURL, false); });
                // Cancellation, no result and a result with no download entries all end with the
                // failure tip, which runs for two seconds without being awaited.
                if (_isCancelledRetrieveVideoInfo || _videoInfo == null || _videoInfo.DownloadMetadatas.Count == 0)
                {
                    ShowFailedMessageTips();
                    return;
                }
                // The name is cleaned here because AddNewTask uses it as a file name.
                _videoInfo.Name = UtilityHelper.ReplaceInvalidFileNameChars(_videoInfo.Name);

                RetrieveVideoSuccessful = true;
            }
            catch (Exception ex)
            {
                // Any exception, including a malformed address or a crawler error, shows the tip
                // and is logged with its details.
                ShowFailedMessageTips();
                LogHelper.PrintLog(string.Format("StartRetrieveVideoInfo failed, Exception:\r\n {0}", ex.ToString()));
                return;
            }

            // A lookup cancelled after it succeeded only clears the busy flag and leaves the form
            // untouched.
            if (_isCancelledRetrieveVideoInfo)
            {
                IsAnalyzingSourceURL = false;
                return;
            }
            this.Name = _videoInfo.Name;
            // One entry is added for each distinct format. A repeat lookup on this instance starts
            // from the placeholder format and an empty list, so the selection below always rebuilds
            // the quality list from this video.
            this.SelectedSourceFormat = VideoFormat.M3U8FORMAT_VIDEO_ONLY;
            this.SourceFormats.Clear();
            // GroupBy keeps the order in which formats first appear: entries with formats X, Y, X
            // give the list X, Y.
            _videoInfo.DownloadMetadatas.GroupBy(dm => dm.Format)
                .ToList()
                .ForEach(group=>
                {
                    this.SourceFormats.Add(group.Key);
                });
            // M3U8FORMAT is preferred when present, else the first format; First cannot fail here
            // since a result without entries returned earlier.
            if (this.SourceFormats.Contains(VideoFormat.M3U8FORMAT))
            {
                this.SelectedSourceFormat = VideoFormat.M3U8FORMAT;
            }
            else
            {
                this.SelectedSourceFormat = this.SourceFormats.First();
            }
            IsAnalyzingSourceURL = false;
        }

        void AddNewTask()
        {
            try
            {
                // An existing folder is left as it is; a missing one is created along with any
                // missing parent folders.
                if (!Directory.Exists(SaveDirectory))
                {
                    Directory.CreateDirectory(SaveDirectory);
                }
            }
            catch (Exception ex)
            {
                LogHelper.PrintLog(string.Format("StartDownloadVideo create save directory failed, Exception:\r\n {0}",
                    ex.ToString()));
                // When the folder cannot be created a popup tip is shown and no task is added.
                MessengerInstance.Send(new PopupTipMessage(UtilityHelper.FindStringResource("CreateFolderFailedTip")));
                return;
            }

            // A changed folder is saved as the new default on a background task that is not
            // awaited.
            if (SaveDirectory != _appConfig.VideoSaveFolder)
            {
                _appConfig.VideoSaveFolder = SaveDirectory;
                Task.Run(() =>{ return TubeSaverDdContext.Default.UpdateAppConfig(_appConfig); });
            }

            // Takes the first entry whose format and quality match the current selections.
            DownloadMetadata metadata = _videoInfo.DownloadMetadatas.First(
                dm => (dm.Format == SelectedSourceFormat && dm.Quality == SelectedQuality));

            //Normal video download
            DownloadRecord record = new DownloadRecord()
            {
                Name = string.Format("{0}{1}", Name, UtilityHelper.ConvertVideoFormatToFileExtension(SelectedSourceFormat)),
                OriginalAddress = SourceURL,
                VideoAddress = metadata.VideoAddress,
                TotalBytes = 0,
                Format = metadata.Format,

                Quality = metadata.Quality,//the quality type
                DecryptObject = metadata.DecryptObject,//config to decrypt the video (only certain amount of website need to decode)
                AudioAddress = metadata.AudioAddress,
                CreatedTime = DateTime.Now
            };

            string fileExtension = UtilityHelper.ConvertVideoFormatToFileExtension(SelectedSourceFormat);
            string tempName = string.Format("{0}{1}", Name, fileExtension);
            int counter = 1;
            var tasks = ViewModelLocator.DownloadingTasksPanel.DownloadingTasks;
            var files = Directory.GetFiles(this.SaveDirectory, "*.*", SearchOption.TopDirectoryOnly)
                .Select(dv => Path.GetFileName(dv));
            // The second loop also checks the files on disk, so a name picked to avoid a queued
            // task never matches an existing file.
            while (files.Any(fn => (fn == tempName)))
            {
                // Example with Name "Clip" and an extension ".mp4": if "Clip.mp4" is on disk the
                // name becomes "Clip(1).mp4", and if a queued task already uses that, the second
                // loop moves on to "Clip(2).mp4".
                tempName = string.Format("{0}({1}){2}", Name, counter++, fileExtension);
            }
            while (tasks.Any(dv => (dv.Name == tempName)) || files.Any(fn => (fn == tempName)))
            {
                tempName = string.Format("{0}({1}){2}", Name, counter++, fileExtension);
            }
            record.Name = tempName;

            // The video is written to "<name>.us" in SaveDirectory, e.g. "Clip(1).mp4.us"; the
            // audio path appends ".audio" to it and is set only when the entry has a separate
            // audio address.
            record.VideoSavePath = Path.Combine(SaveDirectory, string.Format("{0}.us", tempName));
            if (!string.IsNullOrEmpty(metadata.AudioAddress))
            {
                record.AudioSavePath = string.Format("{0}.audio", record.VideoSavePath);
            }

            // The cookies and headers of the chosen entry travel with the record in the message.
            var authData = new AuthenticationData()
            {
                CookieContainer = metadata.CookieContainer,
                HttpHeaders = metadata.HttpHeaders
            };
            MessengerInstance.Send<RetrievedVideoInfoMessage>(new RetrievedVideoInfoMessage(record, authData));
        }

        /// <summary>
        /// Clears the busy flag, then shows the failure tip for two seconds; callers do not await
        /// it, so they return while the tip is still showing.
        /// </summary>
        private async Task ShowFailedMessageTips()
        {
            IsAnalyzingSourceURL = false;
            IsShowFailedTips = true;
            await Task.Delay(2000);
            IsShowFailedTips = false;
        }

        void GenerateQualitiesList()
        {
            // The selection is reset, then the list is rebuilt from the entries of the chosen
            // format sorted by quality enum value; each entry adds one item, so two entries with
            // the same quality show up twice.
            SelectedQuality = VideoQuality.SOURCE;
            SupportedQualities.Clear();
            var downloadMetadatas = _videoInfo.DownloadMetadatas
                .Where(md => md.Format == SelectedSourceFormat)
                .OrderBy(md => md.Quality);

            downloadMetadatas.ToList().ForEach(md =>
            {
                SupportedQualities.Add(md.Quality);
            });
            // The quality with the smallest enum value in the list becomes the selection.
            SelectedQuality = SupportedQualities.First();
        }
    }
}
