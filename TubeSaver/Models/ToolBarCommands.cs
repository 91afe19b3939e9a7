using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace TubeSaver.Models
{
    /// <summary>
    /// The commands behind the shared toolbar buttons. Every tab puts its own commands here when it
    /// is selected, so each setter raises a change for the buttons to rebind.
    /// </summary>
    public class ToolBarCommands : ObservableObject
    {
        /// <summary>
        /// One shared instance, which the toolbar binds to through Default.
        /// </summary>
        private static readonly ToolBarCommands _default = new ToolBarCommands();

        public static ToolBarCommands Default
        {
            get { return _default; }
        }

        /// <summary>
        /// Each constant is the name raised when its command changes and must match its property
        /// name.
        /// </summary>
        public const string CreateDownloadTaskPropertyName = "CreateDownloadTask";
        private RelayCommand _createDownloadTask;
        public RelayCommand CreateDownloadTask
        {
            get { return _createDownloadTask; }
            set
            {
                // Setting the same command again raises nothing, so the buttons rebind only when a
                // different command arrives.
                if (_createDownloadTask != value)
                {
                    _createDownloadTask = value;
                    RaisePropertyChanged(CreateDownloadTaskPropertyName);
                }
            }
        }

        public const string StartTaskPropertyName = "StartTask";
        private RelayCommand _startTask;
        public RelayCommand StartTask
        {
            get { return _startTask; }
            set
            {
                if (_startTask != value)
                {
                    _startTask = value;
                    RaisePropertyChanged(StartTaskPropertyName);
                }
            }
        }

        public const string PauseDownloadingTaskPropertyName = "PauseDownloadingTask";
        private RelayCommand _pauseDownloadingTask;
        public RelayCommand PauseDownloadingTask
        {
            get { return _pauseDownloadingTask; }
            set
            {
                if (_pauseDownloadingTask != value)
                {
                    _pauseDownloadingTask = value;
                    RaisePropertyChanged(PauseDownloadingTaskPropertyName);
                }
            }
        }

        public const string DeleteTaskPropertyName = "DeleteTask";
        private RelayCommand _deleteTask;
        public RelayCommand DeleteTask
        {
            get { return _deleteTask; }
            set
            {
                if (_deleteTask != value)
                {
                    _deleteTask = value;
                    RaisePropertyChanged(DeleteTaskPropertyName);
                }
            }
        }

        public const string MultiSelectTaskPropertyName = "MultiSelectTask";
        /// <summary>
        /// Unlike the other commands, this one takes a bool parameter from the view.
        /// </summary>
        private RelayCommand<bool> _multiSelectTask;
        public RelayCommand<bool> MultiSelectTask
        {
            get { return _multiSelectTask; }
            set
            {
                if (_multiSelectTask != value)
                {
                    _multiSelectTask = value;
                    RaisePropertyChanged(MultiSelectTaskPropertyName);
                }
            }
        }

        public const string OpenSavedFolderPropertyName = "OpenSavedFolder";
        private RelayCommand _openSavedFolder;
        public RelayCommand OpenSavedFolder
        {
            get { return _openSavedFolder; }
            set
            {
                if (_openSavedFolder != value)
                {
                    _openSavedFolder = value;
                    RaisePropertyChanged(OpenSavedFolderPropertyName);
                }
            }
        }
    }
}
