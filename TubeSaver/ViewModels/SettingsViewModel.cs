/*
 * Exposes application settings for data binding and stores each change as it is made. Each setter
 * ignores an unchanged value and raises the change notification. It then either copies the value
 * into the shared _appConfig and saves it to the database on a thread-pool task, or updates the
 * Windows start-up registration through UtilityHelper. InitSettings loads the stored values once,
 * in the background, and applies them through the same setters, so loading also triggers the
 * setters' side effects.
 */
using GalaSoft.MvvmLight.Command;
using System;
using System.Threading.Tasks;
using TubeSaver.Models;
using TubeSaver.Utility;

namespace TubeSaver.ViewModels
{
    public class SettingsViewModel : TabViewModelBase
    {
        /// <summary>
        /// Stays null until InitSettings has loaded it. The setters that write to it need that load
        /// to have finished.
        /// </summary>
        private AppConfig _appConfig;

        public const string IsStartWithWindowsPropertyName = "IsStartWithWindows";
        private bool _isStartWithWindows = true;
        public bool IsStartWithWindows
        {
            get
            {
                return _isStartWithWindows;
            }

            set
            {
                if (_isStartWithWindows == value)
                {
                    return;
                }

                _isStartWithWindows = value;
                RaisePropertyChanged(IsStartWithWindowsPropertyName);

                // Turning start-up off also turns tray minimizing off. That setter already calls
                // StartWithWindows(false, false), and the call below repeats it.
                if (!_isStartWithWindows)
                {
                    IsMinimizeToSystemTray = false;
                }

                // The value is also mirrored into _appConfig. InitSettings reads the start-up
                // state back from UtilityHelper, not from the config.
                _appConfig.IsStartWithWindows = _isStartWithWindows;
                UtilityHelper.StartWithWindows(_isStartWithWindows, IsMinimizeToSystemTray);
            }
        }

        public const string IsMinimizeToSystemTrayPropertyName = "IsMinimizeToSystemTray";
        private bool _isMinimizeToSystemTray = true;
        public bool IsMinimizeToSystemTray
        {
            get
            {
                return _isMinimizeToSystemTray;
            }

            set
            {
                if (_isMinimizeToSystemTray == value)
                {
                    return;
                }

                _isMinimizeToSystemTray = value;
                RaisePropertyChanged(IsMinimizeToSystemTrayPropertyName);

                UtilityHelper.StartWithWindows(_isStartWithWindows, IsMinimizeToSystemTray);
            }
        }

        public const string IsMonitorClipboardPropertyName = "IsMonitorClipboard";
        private bool _isMonitorClipboard = true;
        public bool IsMonitorClipboard
        {
            get
            {
                return _isMonitorClipboard;
            }

            set
            {
                if (_isMonitorClipboard == value)
                {
                    return;
                }

                _isMonitorClipboard = value;
                RaisePropertyChanged(IsMonitorClipboardPropertyName);

                _appConfig.IsMonitorClipboard = _isMonitorClipboard;
                // Each save sends the whole shared config object, so it also stores the current
                // values of the other settings.
                Task.Run(() => TubeSaverDdContext.Default.UpdateAppConfig(_appConfig));

                // Turning this option on or off starts or stops the shared clipboard text poller.
                if (_isMonitorClipboard)
                {
                    ClipboardTextMonitor.Default.StartListen();
                }
                else
                {
                    ClipboardTextMonitor.Default.StopListen();
                }
            }
        }

        public const string IsAutoStartUnfinishedTasksPropertyName = "IsAutoStartUnfinishedTasks";
        private bool _isAutoStartUnfinishedTasks;
        public bool IsAutoStartUnfinishedTasks
        {
            get
            {
                return _isAutoStartUnfinishedTasks;
            }

            set
            {
                if (_isAutoStartUnfinishedTasks == value)
                {
                    return;
                }

                _isAutoStartUnfinishedTasks = value;
                RaisePropertyChanged(IsAutoStartUnfinishedTasksPropertyName);

                _appConfig.IsAutoStartUnfinishedTasks = _isAutoStartUnfinishedTasks;
                Task.Run(() => TubeSaverDdContext.Default.UpdateAppConfig(_appConfig));
            }
        }

        public const string ParallelDownloadCountPropertyName = "ParallelDownloadCount";
        private int _parallelDownloadCount;
        public int ParallelDownloadCount
        {
            get
            {
                return _parallelDownloadCount;
            }

            set
            {
                if (_parallelDownloadCount == value)
                {
                    return;
                }

                _parallelDownloadCount = value;
                RaisePropertyChanged(ParallelDownloadCountPropertyName);

                _appConfig.ParallelDownloadCount = _parallelDownloadCount;
                Task.Run(() => TubeSaverDdContext.Default.UpdateAppConfig(_appConfig));
            }
        }

        public SettingsViewModel()
        {
            InitSettings();
        }

        /// <summary>
        /// Because this is async void, the constructor returns before loading finishes, and the
        /// properties keep their field defaults until then.
        /// </summary>
        private async void InitSettings()
        {
            _appConfig = await Task.Run(() => TubeSaverDdContext.Default.GetAppConfig());

            IsMonitorClipboard = _appConfig.IsMonitorClipboard;
            IsAutoStartUnfinishedTasks = _appConfig.IsAutoStartUnfinishedTasks;

            // Item1 feeds IsStartWithWindows and Item2 feeds IsMinimizeToSystemTray. They are set
            // in that order, so a false Item1 first forces tray minimizing off, and Item2 is then
            // applied.
            var isAndMin = UtilityHelper.IsStartWithWindows();
            IsStartWithWindows = isAndMin.Item1;
            IsMinimizeToSystemTray = isAndMin.Item2;

            ParallelDownloadCount = _appConfig.ParallelDownloadCount;
        }
    }
}
