/*
 * Acts as the main window's view model: it holds the panel view models, the stack of modal dialogs
 * and the update check. Changing SelectedPanelIndex runs BindingDataContext, which fetches that
 * panel's view model from ViewModelLocator and registers its commands. ShowModalWindow and
 * CloseModalWindow keep ModelWindowVM and IsShowModelWidnow matched to the top of
 * _modalWndRepository. The constructor loads the downloading panel, then starts an automatic
 * update check two seconds later. CheckUpgrade sends the running version to the update service and
 * compares it with the version in the reply. It then shows an upgrade dialog, an up-to-date tip or
 * a failure tip.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using TubeSaver.Utility;
using System.Data.SQLite;
using System.Windows;
using TubeSaver.Models;

namespace TubeSaver.ViewModels
{
    /// <summary>
    /// This class contains properties that a View can data bind to.
    /// <para>
    /// See http://www.mvvmlight.net
    /// </para>
    /// </summary>
    public class MainViewModel : TSBaseViewModel
    {
        /// <summary>
        /// Set while CheckUpgrade is running, so a second call made in that time returns at once;
        /// the finally block clears it once the request has started.
        /// </summary>
        private bool _isCheckingUpgrade = false;

        #region Fields

        public const string SelectedPanelIndexPropertyName = "SelectedPanelIndex";
        /// <summary>
        /// Index of the shown panel; BindingDataContext maps 0, 1, 3 and 4 to panel view models and
        /// does nothing for any other value.
        /// </summary>
        private int _selectedPanelIndex = 0;

        public const string DownloadingTasksPanelViewModelPropertyName = "DownloadingTasksPanelViewModel";
        private DownloadingTasksPanelViewModel _downloadingTasksPanelViewModel = null;

        public const string CompletedTasksPanelViewModelPropertyName = "CompletedTasksPanelViewModel";
        private CompletedTasksPanelViewModel _completedTasksPanelViewModel = null;

        public const string SettingsViewModelPropertyName = "SettingsViewModel";
        private SettingsViewModel _settingsViewModel = null;

        public const string AboutViewModelPropertyName = "AboutViewModel";
        private AboutViewModel _aboutViewModel = null;

        public const string IsShowModelWidnowPropertyName = "IsShowModelWidnow";
        /// <summary>
        /// Set true by ShowModalWindow and false by CloseModalWindow once the dialog stack is
        /// empty.
        /// </summary>
        private bool _isShowModelWidnow = false;

        public const string ModelWindowVMPropertyName = "ModelWindowVM";
        /// <summary>
        /// The dialog currently shown; after ShowModalWindow or a CloseModalWindow that leaves
        /// dialogs open, it is the top entry of _modalWndRepository.
        /// </summary>
        private ViewModelBase _modelWindowVM = null;
        #endregion

        #region Properties
        /// <summary>
        /// Gets the SelectedPanelIndex property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public int SelectedPanelIndex
        {
            get { return _selectedPanelIndex; }

            set
            {
                // Selecting the panel that is already selected neither raises PropertyChanged nor
                // re-runs BindingDataContext.
                if (_selectedPanelIndex != value)
                {
                    _selectedPanelIndex = value;
                    RaisePropertyChanged(SelectedPanelIndexPropertyName);
                    // Binding Viewmodel
                    BindingDataContext(_selectedPanelIndex);
                }
            }
        }

        public DownloadingTasksPanelViewModel DownloadingTasksPanelViewModel
        {
            get { return _downloadingTasksPanelViewModel; }
            set
            {
                if (_downloadingTasksPanelViewModel != value)
                {
                    _downloadingTasksPanelViewModel = value;
                    RaisePropertyChanged(DownloadingTasksPanelViewModelPropertyName);
                }
            }
        }

        public CompletedTasksPanelViewModel CompletedTasksPanelViewModel
        {
            get { return _completedTasksPanelViewModel; }

            set
            {
                if (_completedTasksPanelViewModel != value)
                {
                    _completedTasksPanelViewModel = value;
                    RaisePropertyChanged(CompletedTasksPanelViewModelPropertyName);
                }
            }
        }

        public SettingsViewModel SettingsViewModel
        {
            get { return _settingsViewModel; }
            set
            {
                if (_settingsViewModel != value)
                {
                    _settingsViewModel = value;
                    RaisePropertyChanged(SettingsViewModelPropertyName);
                }
            }
        }

        public AboutViewModel AboutViewModel
        {
            get { return _aboutViewModel; }
            set
            {
                if (_aboutViewModel != value)
                {
                    _aboutViewModel = value;
                    RaisePropertyChanged(AboutViewModelPropertyName);
                }
            }
        }

        public bool IsShowModelWidnow
        {
            get { return _isShowModelWidnow; }
            set
            {
                if (_isShowModelWidnow != value)
                {
                    _isShowModelWidnow = value;
                    RaisePropertyChanged(IsShowModelWidnowPropertyName);
                }
            }
        }

        public ViewModelBase ModelWindowVM
        {
            get { return _modelWindowVM; }
            set
            {
                if (_modelWindowVM != value)
                {
                    _modelWindowVM = value;
                    RaisePropertyChanged(ModelWindowVMPropertyName);
                }
            }
        }
        #endregion

        string _downloadUrl = string.Empty;
        /// <summary>
        /// Stack of open dialogs: the top entry is the one shown through ModelWindowVM, and the
        /// ones below wait until those above them are closed.
        /// </summary>
        private ConcurrentStack<TSBaseViewModel> _modalWndRepository = new ConcurrentStack<TSBaseViewModel>();

        public MainViewModel()
        {
            // Index 0 is the starting value, and the SelectedPanelIndex setter only fires on a
            // change, so the first panel is loaded here by hand.
            DownloadingTasksPanelViewModel = ViewModelLocator.DownloadingTasksPanel;
            DownloadingTasksPanelViewModel.RegisterCommand();
            
            // Not awaited, so the constructor returns at once and the automatic check runs later
            // on its own.
            CheckUpgreadCore();
        }

        private RelayCommand _showMainViewCommand;

        public RelayCommand ShowMainViewCommand
        {
            get
            {
                // The command is built on the first get and reused afterwards.
                return _showMainViewCommand ?? (_showMainViewCommand
                    = new RelayCommand(
                        () =>
                        {
                            // Restores a minimized window and puts it back in the taskbar; turning
                            // Topmost on and then off brings it in front of other windows without
                            // keeping it there.
                            Application.Current.MainWindow.WindowState = WindowState.Normal;
                            Application.Current.MainWindow.ShowInTaskbar = true;
                            Application.Current.MainWindow.Topmost = true;
                            Application.Current.MainWindow.Show();
                            Application.Current.MainWindow.Topmost = false;
                        }));
            }
        }

        private RelayCommand _ExitAppCommand;
        public RelayCommand ExitAppCommand
        {
            get
            {
                return _ExitAppCommand ?? (_ExitAppCommand = new RelayCommand(() =>
                {
                    Application.Current.Shutdown();
                }));
            }
        }

        /// <summary>
        /// With isAutoCheck true the check honours the stored check time and stays silent when up
        /// to date or failing; with false it ignores the stored time and always reports its result
        /// in a dialog.
        /// </summary>
        public async Task CheckUpgrade(bool isAutoCheck)
        {
            var lastCheckTime = Properties.Settings.Default.CheckUpdateTime;
            // An automatic check is skipped while the stored CheckUpdateTime is later than or
            // equal to now; a manual check never reads this condition.
            if (isAutoCheck && lastCheckTime >= DateTime.Now)
            {
                return;
            }

            if (_isCheckingUpgrade)
            {
                return;
            }
            _isCheckingUpgrade = true;

            string baseStr = ConstantResource.CheckUpgradeAddress;

            Version currentVersion = Assembly.GetEntryAssembly().GetName().Version;
            string currentVersionStr = currentVersion.ToString();

            UriBuilder builder = new UriBuilder(baseStr);
            builder.Query = string.Format("version_code={0}", currentVersionStr);
            try
            {
                var data = await HttpUtil.GetAsync(builder.ToString());
                var json = JObject.Parse(data);
                // A reply with an "error" key ends the check without any dialog, even for a manual
                // check; finally still clears the flag.
                if (json == null || json["error"] != null)
                {
                    return;
                }

                Version newVersion = new Version(json["version"].ToString());
                // Without a newer version a manual check shows the up-to-date tip, and an automatic
                // check ends quietly.
                if (currentVersion >= newVersion)
                {
                    if (!isAutoCheck)
                    {
                        var viewModel = ViewModelLocator.UpgradeTips;
                        viewModel.ResultTips = UtilityHelper.FindStringResource("UpToDateTip");
                        ShowModalWindow(viewModel);
                    }
                    return;
                }

                var upgradeVM = ViewModelLocator.Upgrade;
                // The upgrade dialog takes its download address from "download_url" and its
                // release note from "memo".
                upgradeVM.DownloadUrl = json["download_url"].ToString();
                upgradeVM.ReleaseNote = json["memo"].ToString();
                ShowModalWindow(upgradeVM);
            }
            catch (Exception ex)
            {
                // Every failure is logged; only a manual check also shows the failure tip.
                LogHelper.PrintLog(string.Format("CheckUpgrade failed, exception: {0}", ex.ToString()));
                if (!isAutoCheck)
                {
                    var viewModel = ViewModelLocator.UpgradeTips;
                    viewModel.ResultTips = UtilityHelper.FindStringResource("CheckUpgradeFailedTip");
                    ShowModalWindow(viewModel);
                }
            }
            finally
            {
                _isCheckingUpgrade = false;
            }
        }

        /// <summary>
        /// A view model already on the stack is not rejected, so pushing it twice gives two
        /// entries, each needing its own CloseModalWindow.
        /// </summary>
        public void ShowModalWindow(TSBaseViewModel viewModel)
        {
            // The new dialog goes on top of the stack and is shown at once; the ones beneath take
            // over again as those above them close.
            ModelWindowVM = viewModel;
            IsShowModelWidnow = true;
            _modalWndRepository.Push(viewModel);
        }

        public void CloseModalWindow(TSBaseViewModel viewModel)
        {
            // Removes whatever is on top: the argument is overwritten by TryPop and never
            // compared, so callers must close the topmost dialog. On an empty stack nothing is
            // removed and the modal layer is hidden.
            _modalWndRepository.TryPop(out viewModel);

            TSBaseViewModel topViewModel = null;
            // If a dialog remains it becomes the shown one; otherwise the modal layer is hidden
            // while ModelWindowVM keeps its last value.
            bool result = _modalWndRepository.TryPeek(out topViewModel);
            if (result)
            {
                ModelWindowVM = topViewModel;
            }
            else
            {
                IsShowModelWidnow = false;
            }
        }

        public bool CheckSpecifyModalWindowIsShowing(TSBaseViewModel viewModel)
        {
            // Matches by ID anywhere in the stack, not only the dialog on top.
            return _modalWndRepository.Any((vm) => { return vm.ID == viewModel.ID; });
        }

        private void BindingDataContext(int selectedPanelIndex)
        {
            // Each selection fetches the view model from ViewModelLocator again and calls
            // RegisterCommand again, so returning to a panel repeats both; index 2 falls to
            // default and changes nothing.
            switch (selectedPanelIndex)
            {
                case 0:
                    {
                        DownloadingTasksPanelViewModel = ViewModelLocator.DownloadingTasksPanel;
                        DownloadingTasksPanelViewModel.RegisterCommand();
                        // Only the two task panels refresh their command availability when
                        // switched to.
                        this.DownloadingTasksPanelViewModel.UpdateCanExcuteOperationStatus();
                    }
                    break;
                case 1:
                    {
                        CompletedTasksPanelViewModel = ViewModelLocator.CompletedTasksPanel;
                        CompletedTasksPanelViewModel.RegisterCommand();
                        this.CompletedTasksPanelViewModel.UpdateCanExcuteOperationStatus();
                    }
                    break;
                case 3:
                    {
                        SettingsViewModel = ViewModelLocator.Settings;
                        SettingsViewModel.RegisterCommand();
                    }
                    break;
                case 4:
                    {
                        AboutViewModel = ViewModelLocator.About;
                        AboutViewModel.RegisterCommand();
                    }
                    break;
                default:
                    break;
            }
        }
        private async void CheckUpgreadCore()
        {
            // Runs as async void, so no caller can await it; CheckUpgrade handles failures of the
            // request and reply inside its own try.
            await Task.Delay(2000);
            await CheckUpgrade(true);
        }
    }
}
