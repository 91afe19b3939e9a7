/*
 * Keeps the list of unfinished downloads, limits how many run at once, and finishes the ones that
 * complete. Tasks come from the database at startup and from the new-task dialog's result message,
 * and each one is wired to DownloadObject_PropertyChanged. When a task completes, that handler
 * saves it, removes it from the list, and merges or renames its file; whenever a task stops, it
 * calls ResumePendingTasks to fill the free slot. DownloadingTasks and _selectedTasks are shared
 * by commands, event handlers and async continuations, and selection, adding, deleting, completion
 * and resuming change them under DownloadingLockObject. A clipboard listener and a network
 * listener feed the same paths: a matching link opens the new-task dialog, and a restored network
 * restarts waiting or failed tasks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using TubeSaver.Models;
using TubeSaver.Utility;

namespace TubeSaver.ViewModels
{
    public class DownloadingTasksPanelViewModel : TabViewModelBase
    {
        /// <summary>
        /// Upper limit on tasks counted as active by DownloadingTasksCount. It is read from the app
        /// config in LoadUnfinishedTasksFromDatabase and stays zero until that load sets it, so
        /// before then no task passes the "count below limit" checks.
        /// </summary>
        private int ParallelDownloadCount;
        /// <summary>
        /// Set when the new-task dialog is opened, whether by the toolbar command or by the
        /// clipboard handler. It is cleared when a null RetrievedVideoInfoMessage arrives. While
        /// set, a newly copied link is only remembered and does not open a second dialog.
        /// </summary>
        private volatile bool _newTaskVMIsShowing;
        public const string DownloadingTasksPropertyName = "DownloadingTasks";
        private RelayCommand<IList> _selectionChangedCommand;

        /// <summary>
        /// Sets and gets the DownloadingTasks property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public ObservableCollection<DownloadObject> DownloadingTasks
        {
            get
            {
                return _downloadingTasks;
            }

            set
            {
                // The check is by reference, so assigning the same collection again raises no
                // PropertyChanged.
                if (_downloadingTasks == value)
                {
                    return;
                }

                _downloadingTasks = value;
                RaisePropertyChanged(DownloadingTasksPropertyName);
            }
        }

        #region 构造

        /// <summary>
        /// Mirror of the grid's current selection, replaced wholesale by SelectionChangedCommand.
        /// Start, pause, delete, open-folder and the toolbar enable flags all read it.
        /// </summary>
        private List<DownloadObject> _selectedTasks = new List<DownloadObject>();
        /// <summary>
        /// Guards DownloadingTasks and _selectedTasks across the selection command, task creation,
        /// deletion, completion and ResumePendingTasks. It is a Monitor lock, so the same thread
        /// may re-enter it.
        /// </summary>
        private readonly object DownloadingLockObject = new object();
        /// <summary>
        /// Last clipboard text that matched a video link pattern. CreateDownloadTask pre-fills the
        /// dialog with it, so a link copied earlier is still offered later.
        /// </summary>
        private string _sourceUrlOnClipboard = string.Empty;
        private ObservableCollection<DownloadObject> _downloadingTasks = new ObservableCollection<DownloadObject>();

        public DownloadingTasksPanelViewModel()
        {
            // Installs this panel's handler into the shared toolbar command slot, so the toolbar's
            // create button opens the new-task dialog from here.
            ToolBarCommands.Default.CreateDownloadTask = new RelayCommand(CreateDownloadTask);

            MessengerInstance.Register<RetrievedVideoInfoMessage>(this, msg => RetrieveVideoCompleted(msg));
            // Both async loaders are started without awaiting, so the constructor returns while
            // config and records are still being read off the UI thread.
            LoadUnfinishedTasksFromDatabase(); //加载未完成任务
            InitMonitor(); //剪贴板监测
            NetworkMonitor.NetworkAvailabilityChanged += NetworkMonitor_NetworkAvailabilityChanged; //记录网络状态变化
        }

        #endregion

        /// <summary>
        /// Created lazily on first access and then reused. The argument is the grid's selected
        /// items; each must be a DownloadObject, or Cast throws while the list is half rebuilt
        /// inside the lock.
        /// </summary>
        public ICommand SelectionChangedCommand => _selectionChangedCommand ?? (_selectionChangedCommand =
                                                       new RelayCommand<IList>(selectedTasks =>
                                                       {
                                                           lock (DownloadingLockObject)
                                                           {
                                                               _selectedTasks.Clear();
                                                               _selectedTasks.AddRange(selectedTasks.Cast<DownloadObject>());
                                                           }
                                                           // Runs after the lock is released, so the toolbar
                                                           // flags are computed from the fully replaced
                                                           // selection.
                                                           UpdateCanExcuteOperationStatus();
                                                       }));

        /// <summary>
        /// 剪贴板监测
        /// </summary>
        private async Task InitMonitor()
        {
            // The handler is attached even when monitoring is off. It rechecks the config on every
            // change, so the stored setting decides whether a copied link acts.
            ClipboardTextMonitor.Default.ClipboardContentChanged += Default_ClipboardContentChanged;
            var appConfig = await Task.Run(() => TubeSaverDdContext.Default.GetAppConfig());
            if (appConfig.IsMonitorClipboard)
            {
                ClipboardTextMonitor.Default.StartListen();
            }
        }

        /// <summary>
        /// 加载未完成的任务
        /// </summary>
        private async Task LoadUnfinishedTasksFromDatabase()
        {
            // Loads the config before the records so that ParallelDownloadCount is set before any
            // auto-start check below uses it.
            var appConfig = await Task.Run(() => TubeSaverDdContext.Default.GetAppConfig());
            ParallelDownloadCount = appConfig.ParallelDownloadCount;
            var result = await Task.Run(() => TubeSaverDdContext.Default.GetUnfinishedItems());
            foreach (var record in result)
            {
                // Every unfinished record becomes a visible task with the status handler attached,
                // whether or not it gets started.
                var dm = new DownloadObject(record);
                dm.PropertyChanged += DownloadObject_PropertyChanged;
                DownloadingTasks.Add(dm);
                if (!appConfig.IsAutoStartUnfinishedTasks)
                {
                    continue;
                }
                // A task started here counts toward the limit only once its status reads
                // Connecting, Downloading or Pausing. Records beyond the limit stay in the list in
                // whatever status they were loaded with.
                if (DownloadingTasksCount() >= ParallelDownloadCount)
                {
                    continue;
                }
                // Zero bytes means nothing was written yet, so the task starts fresh; otherwise it
                // resumes from the bytes already saved.
                if (dm.BytesTransferred == 0)
                {
                    dm.StartAsync();
                }
                else
                {
                    dm.ResumeAsync();
                }
            }
            UpdateCanExcuteOperationStatus();
        }

        /// <summary>
        /// 网络恢复时继续等待中的任务
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NetworkMonitor_NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            LogHelper.PrintLog($"--------------------------Network status {e.IsAvailable}--------------------------");
            // Only the regain of the network acts here; losing it is just logged. Paused tasks are
            // not restarted because ResumePendingTasks is called without the manual flag.
            if (e.IsAvailable)
            {
                ResumePendingTasks(DownloadingTasks);
            }
        }

        #region 添加下载任务

        /// <summary>
        ///     新建任务下载视频链接解析完成，完成下载任务实例化，开始下载
        /// </summary>
        /// <param name="msg"></param>
        private void RetrieveVideoCompleted(RetrievedVideoInfoMessage msg)
        {
            // A null message is taken as the dialog closing without a result, so the flag is
            // cleared and nothing is added.
            if (msg == null)
            {
                _newTaskVMIsShowing = false;
                return;
            }
            var downloadObject = new DownloadObject(msg.Record);
            // Builds a new AuthenticationData from the message's cookie container and headers, so
            // the task keeps the credentials the link was resolved with.
            downloadObject.AuthenticationData = new AuthenticationData
            {
                CookieContainer = msg.AuthenticationData.CookieContainer,
                HttpHeaders = msg.AuthenticationData.HttpHeaders
            };
            // The database insert runs in the background and is not awaited; the task is added and
            // may start before the row exists.
            Task.Run(() => TubeSaverDdContext.Default.AddNewDownloadItem(downloadObject.Record));
            lock (DownloadingLockObject)
            {
                downloadObject.PropertyChanged += DownloadObject_PropertyChanged;
                DownloadingTasks.Add(downloadObject);
                // Adding and the capacity check happen under one lock, so two results arriving
                // together see each other's status. A task beyond the limit is marked Waiting and
                // is picked up later by ResumePendingTasks.
                if (DownloadingTasksCount() < ParallelDownloadCount)
                {
                    downloadObject.StartAsync();
                }
                else
                {
                    downloadObject.DownloadStatus = DownloadStatus.Waiting;
                }
            }
        }

        #endregion

        /// <summary>
        ///     下载任务状态变化：处理删除、完成（合并或改名）后的资源移除，并启动下一下载任务
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void DownloadObject_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any property change refreshes the toolbar, since a status change alters which
            // buttons apply to the selection.
            UpdateCanExcuteOperationStatus();
            var propertyName = e.PropertyName;
            if (propertyName == nameof(DownloadObject.DownloadStatus))
            {
                var downloadObject = sender as DownloadObject;
                // Deletion is handled before any status check. The handler is detached so no later
                // change reaches it, both temp files are removed, and the freed slot is offered to
                // the next pending task.
                if (downloadObject.DeletionStatus == DeletionStatus.Deleted)
                //downloadObject实例状态为被删除
                {
                    downloadObject.PropertyChanged -= DownloadObject_PropertyChanged;

                    DeleteTaskTempFilesAsync(downloadObject.Record.VideoSavePath,
                        downloadObject.Record.AudioSavePath);
                    ResumePendingTasks(DownloadingTasks);
                    return; //已经移除的任务不要再判断其他属性状态
                }
                var status = downloadObject.DownloadStatus;
                // Each of these three states means the task no longer holds a download slot, so
                // all of them end in ResumePendingTasks. Only Completed also runs the finishing
                // steps below.
                if (status == DownloadStatus.Paused || status == DownloadStatus.Completed || status == DownloadStatus.Failed)
                    //downloadObject实例状态为暂停、完成(可能合并文件)、失败
                {
                    if (status == DownloadStatus.Completed)
                    //只有任务完成才进入合并流程，否则只管暂停等待继续下载或者删除
                    {
                        // Detached first so that status changes raised during the finishing steps
                        // do not re-enter this path for the same task.
                        downloadObject.PropertyChanged -= DownloadObject_PropertyChanged;

                        downloadObject.Record.CompletedTime = DateTime.Now;

                        // Sent before the database write, so receivers get the record with its
                        // completion time already set.
                        MessengerInstance.Send(new DownloadTaskCompletedMessage(downloadObject.Record));
                        
                        // The completion info and the stored segment rows are written in the
                        // background, and the task is removed from the list only after both are
                        // done.
                        await Task.Run(() =>
                        {
                            TubeSaverDdContext.Default.UpdateDownloadItemCompletedInfo(downloadObject.Record);
                            TubeSaverDdContext.Default.DeleteDownloadSegments(downloadObject.Record);
                        });

                        //如果需要合并视频和音频则合并，否则将视频改名
                        lock (DownloadingLockObject)
                        {
                            DownloadingTasks.Remove(downloadObject);
                        }
                        var realVideoPath = string.Empty;
                        // A non-empty audio address means video and audio were downloaded
                        // separately and must be merged into the final file. Otherwise the single
                        // video file only needs its temporary suffix dropped.
                        if (!string.IsNullOrEmpty(downloadObject.Record.AudioAddress))
                            //合并任务
                        {
                            // The downloaded file carries a ".us" suffix while it is temporary,
                            // and the final path drops it. For example "clip.mp4.us" becomes
                            // "clip.mp4"; a ".us" elsewhere in the path stays.
                            realVideoPath = Path.ChangeExtension(downloadObject.Record.VideoSavePath, null);
                            // Awaiting here only waits for the merge call to return. The polling
                            // loop below decides whether the output file actually appeared.
                            await Task.Run(() =>
                            {
                                UtilityHelper.MergeVideoAndAudio(downloadObject.Record.VideoSavePath,
                                    downloadObject.Record.AudioSavePath,
                                    realVideoPath);
                            });

                            var isMerged = false;
                            var checkCount = 0;
                            // The merge is treated as done only once the output file exists,
                            // checked once a second. The temp video and audio files are deleted
                            // only at that point, so a merge still in progress never loses its
                            // inputs. After ten checks without the output the merge counts as
                            // failed, the temp files stay and the next task goes on.
                            while (!isMerged && checkCount++ < 10)
                            {
                                await Task.Delay(1000);
                                if (File.Exists(realVideoPath))
                                {
                                    DeleteTaskTempFilesAsync(downloadObject.Record.VideoSavePath,
                                        downloadObject.Record.AudioSavePath);
                                    isMerged = true;
                                }
                            }
                        }
                        else
                        //非合并任务直接改名
                        {
                            realVideoPath = Path.ChangeExtension(downloadObject.Record.VideoSavePath, null);
                            await Task.Run(() =>
                            {
                                try
                                {
                                    // Delete any existing file at the target path first, because
                                    // File.Move throws when the destination already exists. A
                                    // failed delete is ignored here, so the move then decides the
                                    // outcome; a failed move leaves the video under its temporary
                                    // name.
                                    if (File.Exists(realVideoPath))
                                    {
                                        File.Delete(realVideoPath);
                                    }
                                }
                                catch
                                {
                                    // ignored
                                }
                                try
                                {
                                    File.Move(downloadObject.Record.VideoSavePath, realVideoPath);
                                }
                                catch (Exception ex)
                                {
                                    LogHelper.PrintLog($"Rename \"{downloadObject.Record.VideoSavePath}\" failed, exception: \r\n{ex.ToString()}");
                                }
                            });
                        }
                    }
                    // Tasks that were auto-started are ordered by retry count, so a task that
                    // failed often goes after fresher ones.
                    ResumePendingTasks(DownloadingTasks);
                }
            }
        }

        #region 创建新下载任务
        /// <summary>
        ///     创建新下载任务
        /// </summary>
        protected void CreateDownloadTask()
        {
            // Set before the dialog is shown so the clipboard handler does not open a second
            // dialog meanwhile.
            _newTaskVMIsShowing = true;
            var vm = ViewModelLocator.NewTask;
            // An empty remembered URL leaves the dialog's existing SourceURL unchanged.
            if (!string.IsNullOrEmpty(_sourceUrlOnClipboard))
            {
                vm.SourceURL = _sourceUrlOnClipboard;
            }
            ViewModelLocator.Main.ShowModalWindow(ViewModelLocator.NewTask);
        }
        #endregion

        #region 下载任务操作

        /// <summary>
        ///     开始任务
        /// </summary>
        protected override void StarTask()
        {
            // The manual flag lets Paused tasks start too, on top of Waiting and Failed. All are
            // still subject to the parallel limit.
            ResumePendingTasks(_selectedTasks, true);
        }

        /// <summary>
        ///     暂停选定任务
        /// </summary>
        protected override void PuaseDownloadingTask()
        {
            lock (DownloadingLockObject)
            {
                foreach (var downloadObject in _selectedTasks)
                {
                    // Only asks each selected task to pause. The status changes that follow reach
                    // DownloadObject_PropertyChanged, which refills the freed slot.
                    downloadObject.Pause();
                }
            }
        }

        /// <summary>
        ///     删除选定任务
        /// </summary>
        protected override void DeleteTask()
        {
            var records = new List<DownloadRecord>();
            lock (DownloadingLockObject)
            {
                foreach (var downloadObject in _selectedTasks.ToArray()) //使用副本避免修改集合引发异常
                {
                    // Cancelled before being flagged and removed, so its later status change meets
                    // a task already out of the list. Records are collected so that file and
                    // database cleanup can run after the lock is released.
                    downloadObject.Cancel();
                    records.Add(downloadObject.Record) ;
                    downloadObject.DeletionStatus = DeletionStatus.FlagToDeleted;
                    DownloadingTasks.Remove(downloadObject);
                }
                // The selection is emptied because every selected task has just been removed from
                // the list.
                _selectedTasks.Clear();
            }
            records.ForEach(record =>
            {
                DeleteTaskTempFilesAsync(record.AudioSavePath, record.VideoSavePath);
            });

            // Runs in the background and is not awaited; the rows are removed after the tasks have
            // already left the list.
            Task.Run(() => TubeSaverDdContext.Default.DeleteDownloadItems(records));
        }

        /// <summary>
        /// Returns at once and gives the caller nothing to await. Each path is deleted in its own
        /// try block, so a failure on the first file does not skip the second. Null or empty paths
        /// are ignored.
        /// </summary>
        private void DeleteTaskTempFilesAsync(string audioSavePath, string videoSavePath)
        {
            Task.Run(() =>
            {
                try
                    //文件占用需要时间，可能马上文件删除失败（调用File.IsLocked方法并等待可以解决），超过一定时间后文件变为可用，可以删除
                {
                    if (!string.IsNullOrEmpty(audioSavePath))
                    {
                        if (File.Exists(audioSavePath))
                        {
                            File.Delete(audioSavePath);
                        }
                    }
                }
                catch
                {
                    // ignored
                }
                try
                {
                    if (!string.IsNullOrEmpty(videoSavePath))
                    {
                        if (File.Exists(videoSavePath))
                        {
                            File.Delete(videoSavePath);
                        }
                    }
                }
                catch
                {
                    // ignored
                }
            });
        }

        /// <summary>
        ///     打开文件夹
        /// </summary>
        protected override void OpenSavedFolder()
        {
            // Groups the selected tasks by the folder of their video path so each folder opens
            // once. For example, three tasks whose videos sit in two folders open two windows.
            var groupPath = _selectedTasks.GroupBy(st => Path.GetDirectoryName(st.Record.VideoSavePath));
            foreach (var p in groupPath)
            {
                UtilityHelper.OpenFolder(p.Key);
            }
        }

        #endregion

        #region 启动（恢复）下载任务

        /// <summary>
        ///     启动当前操作的任务列表
        /// </summary>
        /// <param name="tasksList"> </param>
        /// <param name="resumeManually"> </param>
        private void ResumePendingTasks(IList<DownloadObject> tasksList, bool resumeManually = false)
        {
            // Held for the whole selection and start loop, so task additions and removals cannot
            // interleave with the capacity checks.
            lock (DownloadingLockObject)
            {
                IEnumerable<DownloadObject> orderTask = null;
                if(resumeManually)
                {
                    // Ascending TriedDownloadCount puts tasks with the fewest attempts first. For
                    // example, tries of 3, 0 and 1 are visited in the order 0, 1, 3.
                    orderTask = tasksList.Where(dv => dv.DownloadStatus == DownloadStatus.Waiting|| dv.DownloadStatus == DownloadStatus.Failed || dv.DownloadStatus == DownloadStatus.Paused)
                     .OrderBy(dv => dv.TriedDownloadCount);
                }
                else
                {
                    orderTask = tasksList.Where(dv => dv.DownloadStatus == DownloadStatus.Waiting || dv.DownloadStatus == DownloadStatus.Failed)//自动启动不能下载暂停的任务
                        .OrderBy(dv => dv.TriedDownloadCount);
                }
                    
                foreach (var downloadObject in orderTask)
                {
                    // Recomputed for every candidate. For example, with a limit of 2 and one task
                    // downloading, the first candidate starts; once its status reads active, the
                    // rest fall to the else branch.
                    if (DownloadingTasksCount() < ParallelDownloadCount)
                        //DownloadingTasks中，下载中的任务个数小于配置值才可以启动/继续下载
                    {
                        if (downloadObject.BytesTransferred == 0)
                        {
                            downloadObject.StartAsync();
                        }
                        else
                        {
                            downloadObject.ResumeAsync();
                        }
                    }
                    else //大于配置值则不下载，状态设为等待，依次查找下一任务是否可以启动/继续下载
                    {
                        // Resetting the count to zero moves a task that could not start to the
                        // front of the next ordering. It is then tried before candidates that have
                        // already been attempted.
                        downloadObject.DownloadStatus = DownloadStatus.Waiting;
                        downloadObject.TriedDownloadCount = 0;
                    }
                }
            }
        }
        #endregion

        /// <summary>
        ///     统计正在下载的任务数量
        /// </summary>
        /// <returns></returns>
        private int DownloadingTasksCount()
        {
            // Pausing still counts as active because the task has not yet released its slot.
            // Waiting, Paused, Failed and Completed tasks do not count.
            return DownloadingTasks.Count(dt =>
                dt.DownloadStatus == DownloadStatus.Connecting ||
                dt.DownloadStatus == DownloadStatus.Downloading || dt.DownloadStatus == DownloadStatus.Pausing);
        }

        public override void UpdateCanExcuteOperationStatus()
        {
            // Only the panel at index 0 drives the shared toolbar. When another tab is selected,
            // this panel leaves the buttons untouched.
            if (ViewModelLocator.Main.SelectedPanelIndex != 0)
            {
                return;
            }
            // Start applies to Paused or Failed selections and Pause to Waiting, Connecting or
            // Downloading. Delete and open-folder need only a selection, and multi-select needs
            // any task in the list.
            ViewModelLocator.Toolbar.StartButtonIsEnable =
                _selectedTasks.Any(task => task.DownloadStatus == DownloadStatus.Paused || task.DownloadStatus == DownloadStatus.Failed);
            ViewModelLocator.Toolbar.PauseButtonIsEnable = _selectedTasks.Any(task => task.DownloadStatus == DownloadStatus.Waiting || task.DownloadStatus == DownloadStatus.Connecting
                 || task.DownloadStatus == DownloadStatus.Downloading);
            ViewModelLocator.Toolbar.DeleteButtonIsEnable = _selectedTasks.Any();
            ViewModelLocator.Toolbar.MultiSelectedButtonIsEnable = DownloadingTasks.Any();
            ViewModelLocator.Toolbar.OpenFolderButtonIsEnable = _selectedTasks.Any();
        }

        private async void Default_ClipboardContentChanged(object sender, ClipboardTextChangedEventArgs e)
        {
            // Reads the config on each clipboard change, so switching monitoring off takes effect
            // without restarting the listener.
            var appConfig = await Task.Run(() => TubeSaverDdContext.Default.GetAppConfig());
            if (!appConfig.IsMonitorClipboard)
            {
                return;
            }
            // Null becomes empty and non-empty text is trimmed, so surrounding whitespace does not
            // stop a prefix match. Empty text matches no branch.
            var content = e.Content ?? string.Empty;
            if(!string.IsNullOrEmpty(content))
            {
                content = content.Trim();
            }
            var hasMatch = false;
            // Each branch pairs a URL prefix with an optional minimum total length. Content longer
            // than the prefix plus N has at least N+1 characters after it. For example, the +20
            // rule needs 21 or more characters after the prefix. Branches are tried in order and
            // the first match wins.
            if (content.StartsWith("https://www.youtube.com/watch?v=") || content.StartsWith("http://www.youtube.com/watch?v=")) //youtube
            {
                hasMatch = true;
            }
            else if (content.StartsWith("https://youtu.be/") || content.StartsWith("http://youtu.be/"))
            {
                hasMatch = true;
            }
            else if (content.StartsWith($"https://vimeo.com/"))//vimeo
            {
                hasMatch = true;
            }
            else if ((content.StartsWith("https://www.facebook.com/") || content.StartsWith("http://www.facebook.com/")) && content.Contains("videos")) //facebook
            {
                hasMatch = true;
            }
            else if ((content.StartsWith("https://www.dailymotion.com/") || content.StartsWith("http://www.dailymotion.com/")) && content.Length > "http://www.dailymotion.com/video/".Length + 15)
            {
                hasMatch = true;
            }
            else if (content.StartsWith("https://www.thumbzilla.com/video/") && content.Length > "https://www.thumbzilla.com/video/".Length + 5)
            {
                hasMatch = true;
            }
            else if (content.StartsWith("http://www.break.com/video/") && content.Length > "http://www.break.com/video/".Length + 10)
            {
                hasMatch = true;
            }
            else if (content.StartsWith("https://www.liveleak.com/view?")) //liveleak
            {
                hasMatch = true;
            }
            else if (content.StartsWith("http://www.metacafe.com/watch/") && content.Length > "http://www.metacafe.com/watch/".Length + 20 ) //metacafe
            {
                hasMatch = true;
            }
            else if (content.StartsWith("http://video.anyclip.com/movies/") && content.Length > "http://video.anyclip.com/movies/".Length + 5) //anyclip
            {
                hasMatch = true;
            }
            else if ((content.StartsWith("http://on.aol.com/video/") || content.StartsWith("http://on.aol.com/partners/") ||
                 content.StartsWith("http://on.aol.com/shows/") || content.StartsWith("https://www.aol.com/video/")) && content.Length > "http://on.aol.com/video/".Length + 10)//aol
            {
                hasMatch = true;
            }
            else if (content.StartsWith("http://www.mofosex.com/videos/") && content.Length > "http://www.mofosex.com/videos/".Length + 10)//mofosex
            {
                hasMatch = true;
            }
            else if (content.StartsWith("https://twitter.com/") && content.Length > "https://twitter.com/".Length + 20) //twitter
            {
                hasMatch = true;
            }
            else if (content.StartsWith("https://vine.co/v/") && content.Length > "https://vine.co/v/".Length + 3)//vine
            {
                hasMatch = true;
            }
            else if ((content.StartsWith("http://www.vevo.com/watch/") || content.StartsWith("https://www.vevo.com/watch/")) && content.Length > "http://www.vevo.com/watch/".Length + 10) //vevo
            {
                hasMatch = true;
            }
            else if ((content.StartsWith("https://www.ted.com/talks/") || content.StartsWith("http://ed.ted.com/lessons/")) && content.Length > "https://www.ted.com/talks/".Length + 5)
            {
                hasMatch = true;
            }
            else if (content.StartsWith("http://www.stupidvideos.com/") && content.Length > "http://www.stupidvideos.com/video/".Length + 10)//stupidvideos
            {
                hasMatch = true;
            }
            else if (content.StartsWith("http://say-move.org/comeplay.php?comeid=") && content.Length >= "http://say-move.org/comeplay.php?comeid=".Length + 5)
            {
                hasMatch = true;
            }
            else if ((content.StartsWith("http://video.fc2.com/") && content.Length >= "http://video.fc2.com/".Length + 10) ||
                                       ((content.StartsWith("http://jinniumovie.be/content/") ||
                                        content.StartsWith("http://jinniumovie.be/a/content/"))
                                        && content.Length >
                                        "http://jinniumovie.be/content/".Length + 5))
            {
                hasMatch = true;
            }
            else if (content.StartsWith("http://9gag.com/tv/p/") || content.StartsWith("https://9gag.com/tv/p/"))
            {
                hasMatch = true;
            }
            else if (content.StartsWith("https://www.instagram.com/p/") && content.Length > "https://www.instagram.com/p/".Length + 10)
            {
                hasMatch = true;
            }
            // Non-matching text leaves any previously remembered URL in place.
            if (!hasMatch)
            {
                return;
            }
            // Stored even while a dialog is showing, so the next CreateDownloadTask can pre-fill
            // this link.
            _sourceUrlOnClipboard = content;
            if (_newTaskVMIsShowing)
            {
                return;
            }
            // Clipboard events may arrive off the UI thread, so the window and dialog work is
            // marshalled to the UI dispatcher. Invoke blocks this handler until that work
            // finishes.
            DispatcherHelper.UIDispatcher.Invoke(() =>
            {
                OpenMainWindow();
                _newTaskVMIsShowing = true;
                var vm = ViewModelLocator.NewTask;
                vm.SourceURL = _sourceUrlOnClipboard;
                ViewModelLocator.Main.ShowModalWindow(vm);
            });
        }

        /// <summary>
        /// Restores the main window and shows it in the taskbar. Briefly setting Topmost around
        /// Show brings the window to the front without leaving it permanently above other windows.
        /// </summary>
        private void OpenMainWindow()
        {
            Application.Current.MainWindow.WindowState = WindowState.Normal;
            Application.Current.MainWindow.ShowInTaskbar = true;
            Application.Current.MainWindow.Topmost = true;
            Application.Current.MainWindow.Show();
            Application.Current.MainWindow.Topmost = false;
        }
    }
}
