using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using TubeSaver.Models;
using TubeSaver.Utility;

namespace TubeSaver.ViewModels
{
    public class CompletedTasksPanelViewModel : TabViewModelBase
    {
        public const string CompletedTasksPropertyName = "CompletedTasks";
        private ObservableCollection<DownloadRecord> _completedTasks = new ObservableCollection<DownloadRecord>();
        private List<DownloadRecord> _selectedTasks = new List<DownloadRecord>();
        private RelayCommand<IList> _selectionChangedCommand;

        /// <summary>
        /// Newest first.
        /// </summary>
        public ObservableCollection<DownloadRecord> CompletedTasks
        {
            get
            {
                return _completedTasks;
            }

            set
            {
                if (_completedTasks == value)
                {
                    return;
                }

                _completedTasks = value;
                RaisePropertyChanged(CompletedTasksPropertyName);
            }
        }

        public CompletedTasksPanelViewModel()
        {
            // New completions go in front, keeping the list newest first.
            MessengerInstance.Register<DownloadTaskCompletedMessage>(this, msg => CompletedTasks.Insert(0, msg.Record));
            // Not awaited, so the constructor returns before loading ends. Records inserted by
            // message during the load end up ahead of the loaded ones.
            LoadCompletedTasksFromDatabase();
        }

        /// <summary>
        /// The view passes its current selection, which replaces the old one.
        /// </summary>
        public ICommand SelectionChangedCommand => _selectionChangedCommand ?? (_selectionChangedCommand =
                                                       new RelayCommand<IList>(selectedTasks =>
                                                       {
                                                           _selectedTasks.Clear();
                                                           // Every selected item must be a DownloadRecord, or
                                                           // Cast throws.
                                                           _selectedTasks.AddRange(selectedTasks.Cast<DownloadRecord>());
                                                           UpdateCanExcuteOperationStatus();
                                                       }));

        private async Task LoadCompletedTasksFromDatabase()
        {
            // The query runs off the UI thread; the rest of the method resumes on the UI thread.
            var records = await Task.Run(() => TubeSaverDdContext.Default.GetCompletedItems());
            foreach (var record in records)
            {
                CompletedTasks.Add(record);
            }
            UpdateCanExcuteOperationStatus();
        }

        /// <summary>
        /// Removes the selected records from the list and the history; the video files stay.
        /// </summary>
        protected override void DeleteTask()
        {
            // A copy, because _selectedTasks is cleared before the background deletion runs.
            var records = _selectedTasks.ToList();
            foreach (var record in records)
            {
                CompletedTasks.Remove(record);
            }
            _selectedTasks.Clear();
            UpdateCanExcuteOperationStatus();

            // Not awaited: the list has already changed by the time the database rows are deleted.
            Task.Run(() => TubeSaverDdContext.Default.DeleteDownloadItems(records));
        }

        /// <summary>
        /// Each folder is opened once; the final path drops ".us" as the completion does.
        /// </summary>
        protected override void OpenSavedFolder()
        {
            // ChangeExtension with null drops only the last extension. For example, "d\v.mp4.us"
            // becomes "d\v.mp4", which is in folder "d".
            foreach (var folder in _selectedTasks.GroupBy(record => Path.GetDirectoryName(Path.ChangeExtension(record.VideoSavePath, null))))
            {
                UtilityHelper.OpenFolder(folder.Key);
            }
        }

        public override void UpdateCanExcuteOperationStatus()
        {
            // Only the completed tab, index 1, sets the toolbar; when another tab is selected, the
            // toolbar is left as it is.
            if (ViewModelLocator.Main.SelectedPanelIndex != 1)
            {
                return;
            }
            // Completed records can be neither started nor paused.
            ViewModelLocator.Toolbar.StartButtonIsEnable = false;
            ViewModelLocator.Toolbar.PauseButtonIsEnable = false;
            ViewModelLocator.Toolbar.DeleteButtonIsEnable = _selectedTasks.Any();
            ViewModelLocator.Toolbar.MultiSelectedButtonIsEnable = CompletedTasks.Any();
            ViewModelLocator.Toolbar.OpenFolderButtonIsEnable = _selectedTasks.Any();
        }
    }
}
