/*
 * Backs the upgrade prompt. ReleaseNote and DownloadUrl are bindable values filled from outside.
 * Two lazily created commands either hand the download address to the updater and quit, or
 * postpone the next update check by a week. Both close the prompt through
 * ViewModelLocator.Main.CloseModalWindow.
 */
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using TubeSaver.Utility;

namespace TubeSaver.ViewModels
{
    public class UpgradeViewModel : TSBaseViewModel
    {
        public const string ReleaseNotePropertyName = "ReleaseNote";
        private string _releaseNote = string.Empty;
        public string ReleaseNote
        {
            get
            {
                return _releaseNote;
            }

            set
            {
                if (_releaseNote == value)
                {
                    return;
                }

                _releaseNote = value;
                RaisePropertyChanged(ReleaseNotePropertyName);
            }
        }

        public const string DownloadUrlPropertyName = "DownloadUrl";
        private string _downloadUrl = string.Empty;
        public string DownloadUrl
        {
            get
            {
                return _downloadUrl;
            }

            set
            {
                if (_downloadUrl == value)
                {
                    return;
                }

                _downloadUrl = value;
                RaisePropertyChanged(DownloadUrlPropertyName);
            }
        }

        private RelayCommand _upgradeNowCommand;
        private RelayCommand _upgradeLaterCommand;

        public UpgradeViewModel()
        {
        }

        public ICommand UpgradeNowCommand
        {
            get
            {
                // Created on first read and then cached, so every binding gets the same command.
                return _upgradeNowCommand ?? (_upgradeNowCommand = new RelayCommand(() =>
                {
                    try
                    {
                        // Runs on the UI dispatcher and waits for it, because Application.Shutdown
                        // must be called on the application's own thread.
                        DispatcherHelper.UIDispatcher.Invoke(() =>
                        {
                            // The updater receives DownloadUrl as its whole argument string.
                            new Process()
                            {
                                StartInfo =
                                {
                                    CreateNoWindow = true,
                                    FileName = ConstantResource.UpdateManagerPath,
                                    Arguments = DownloadUrl
                                }
                            }.Start();

                            // Shutdown runs only if starting the updater succeeded. If it fails,
                            // this step is skipped and the program keeps running.
                            Application.Current.Shutdown();
                        });
                    }
                    catch (Exception ex)
                    {
                        LogHelper.PrintLog("Update software exception: \r\n" + ex.ToString(), allowPrintToFile: true);
                    }
                    finally
                    {
                        // The prompt closes whether or not the update started.
                        ViewModelLocator.Main.CloseModalWindow(this);
                    }
                }));
            }
        }

        public ICommand UpgradeLaterCommand
        {
            get
            {
                return _upgradeLaterCommand ?? (_upgradeLaterCommand = new RelayCommand(() =>
                {
                    // Stores a time seven days from now in the settings and saves it at once, so
                    // the postponement survives a restart.
                    Properties.Settings.Default.CheckUpdateTime = DateTime.Now.Add(TimeSpan.FromDays(7));
                    Properties.Settings.Default.Save();
                    ViewModelLocator.Main.CloseModalWindow(this);
                }));
            }
        }
    }
}
