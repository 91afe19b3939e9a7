/*
 * Holds, for data binding, enable flags for the toolbar's start, pause, delete, multi-select and
 * open-folder buttons, plus whether multi-select mode is on. Every property follows one pattern:
 * assigning the current value does nothing, and any other value is stored and announced by name.
 * The flags hold only what callers assign, and nothing in this class derives them.
 */
namespace TubeSaver.ViewModels
{
    public class ToolbarViewModel : TSBaseViewModel
    {
        /// <summary>
        /// Each name constant must match its property's name, because RaisePropertyChanged passes
        /// it on as given and bindings look properties up by that name.
        /// </summary>
        public const string StartButtonIsEnablePropertyName = "StartButtonIsEnable";
        private bool _startButtonIsEnable;
        /// <summary>
        /// Starts false until a caller enables it, as do the other flags.
        /// </summary>
        public bool StartButtonIsEnable
        {
            get
            {
                return _startButtonIsEnable;
            }

            set
            {
                // Skipping equal values keeps bindings from being notified when nothing changed.
                if (_startButtonIsEnable == value)
                {
                    return;
                }

                _startButtonIsEnable = value;
                RaisePropertyChanged(StartButtonIsEnablePropertyName);
            }
        }

        public const string PauseButtonIsEnablePropertyName = "PauseButtonIsEnable";
        private bool _pauseButtonIsEnable;
        public bool PauseButtonIsEnable
        {
            get
            {
                return _pauseButtonIsEnable;
            }

            set
            {
                if (_pauseButtonIsEnable == value)
                {
                    return;
                }

                _pauseButtonIsEnable = value;
                RaisePropertyChanged(PauseButtonIsEnablePropertyName);
            }
        }

        public const string DeleteButtonIsEnablePropertyName = "DeleteButtonIsEnable";
        private bool _deleteButtonIsEnable;
        public bool DeleteButtonIsEnable
        {
            get
            {
                return _deleteButtonIsEnable;
            }

            set
            {
                if (_deleteButtonIsEnable == value)
                {
                    return;
                }

                _deleteButtonIsEnable = value;
                RaisePropertyChanged(DeleteButtonIsEnablePropertyName);
            }
        }

        public const string MultiSelectedButtonIsEnablePropertyName = "MultiSelectedButtonIsEnable";
        private bool _multiSelectedButtonIsEnable;
        public bool MultiSelectedButtonIsEnable
        {
            get
            {
                return _multiSelectedButtonIsEnable;
            }

            set
            {
                if (_multiSelectedButtonIsEnable == value)
                {
                    return;
                }

                _multiSelectedButtonIsEnable = value;
                RaisePropertyChanged(MultiSelectedButtonIsEnablePropertyName);
            }
        }

        public const string OpenFolderButtonIsEnablePropertyName = "OpenFolderButtonIsEnable";
        private bool _OpenFolderButtonIsEnable;
        public bool OpenFolderButtonIsEnable
        {
            get
            {
                return _OpenFolderButtonIsEnable;
            }

            set
            {
                if (_OpenFolderButtonIsEnable == value)
                {
                    return;
                }

                _OpenFolderButtonIsEnable = value;
                RaisePropertyChanged(OpenFolderButtonIsEnablePropertyName);
            }
        }

        public const string IsMultiSelectedModePropertyName = "IsMultiSelectedMode";
        private bool _isMultiSelectedMode;
        /// <summary>
        /// Set by TabViewModelBase.EnableMultiSelectTask when the toolbar's multi-select command
        /// runs.
        /// </summary>
        public bool IsMultiSelectedMode
        {
            get
            {
                return _isMultiSelectedMode;
            }

            set
            {
                if (_isMultiSelectedMode == value)
                {
                    return;
                }

                _isMultiSelectedMode = value;
                RaisePropertyChanged(IsMultiSelectedModePropertyName);
            }
        }

        /// <summary>
        /// Needs no setup, and all flags start false.
        /// </summary>
        public ToolbarViewModel()
        {
        }
    }
}
