/*
 * Base for tab view models that drive the shared toolbar. RegisterCommand points each shared
 * ToolBarCommands command at this instance's virtual handlers, so the tab that called it last
 * receives the toolbar actions. The handlers do nothing unless overridden, except multi-select,
 * which sets the toolbar's IsMultiSelectedMode.
 */
using GalaSoft.MvvmLight.Command;
using TubeSaver.Models;

namespace TubeSaver.ViewModels
{
    public class TabViewModelBase : TSBaseViewModel
    {
        public virtual void RegisterCommand()
        {
            ToolBarCommands.Default.StartTask = new RelayCommand(StarTask);
            ToolBarCommands.Default.PauseDownloadingTask = new RelayCommand(PuaseDownloadingTask);
            ToolBarCommands.Default.DeleteTask = new RelayCommand(DeleteTask);
            // The command's parameter is the new multi-select state.
            ToolBarCommands.Default.MultiSelectTask = new RelayCommand<bool>((isEnable) =>
            {
                EnableMultiSelectTask(isEnable);
            });
            ToolBarCommands.Default.OpenSavedFolder = new RelayCommand(OpenSavedFolder);
        }

        protected virtual void OpenSavedFolder()
        { }

        protected virtual void EnableMultiSelectTask(bool isEnable)
        {
            ViewModelLocator.Toolbar.IsMultiSelectedMode = isEnable;
        }

        protected virtual void DeleteTask()
        { }

        protected virtual void PuaseDownloadingTask()
        { }

        protected virtual void StarTask()
        { }

        public virtual void UpdateCanExcuteOperationStatus()
        { }
    }
}
