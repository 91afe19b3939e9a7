using System;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using TubeSaver.Models;

namespace TubeSaver.ViewModels
{
    /// <summary>
    /// This class contains static references to all the view models in the application and
    /// provides an entry point for the bindings. Each view model is one instance for the whole run,
    /// except the new-task dialog, which starts fresh once the last one closed.
    /// </summary>
    public class ViewModelLocator
    {
        /// <summary>
        /// The key of the open new-task dialog; a new key gives a new instance.
        /// </summary>
        private static string _newTaskKey = Guid.NewGuid().ToString();

        static ViewModelLocator()
        {
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);

            SimpleIoc.Default.Register<MainViewModel>();
            SimpleIoc.Default.Register<ToolbarViewModel>();
            SimpleIoc.Default.Register<DownloadingTasksPanelViewModel>();
            SimpleIoc.Default.Register<CompletedTasksPanelViewModel>();
            SimpleIoc.Default.Register<SettingsViewModel>();
            SimpleIoc.Default.Register<AboutViewModel>();
            SimpleIoc.Default.Register<NewTaskViewModel>();
            SimpleIoc.Default.Register<UpgradeViewModel>();
            SimpleIoc.Default.Register<UpgradeTipsViewModel>();

            // The dialog sends a null message when it closes, added task or not.
            Messenger.Default.Register<RetrievedVideoInfoMessage>(typeof(ViewModelLocator), msg =>
            {
                if (msg == null)
                {
                    SimpleIoc.Default.Unregister<NewTaskViewModel>(_newTaskKey);
                    _newTaskKey = Guid.NewGuid().ToString();
                }
            });
        }

        public static MainViewModel Main
        {
            get { return ServiceLocator.Current.GetInstance<MainViewModel>(); }
        }

        public static ToolbarViewModel Toolbar
        {
            get { return ServiceLocator.Current.GetInstance<ToolbarViewModel>(); }
        }

        public static DownloadingTasksPanelViewModel DownloadingTasksPanel
        {
            get { return ServiceLocator.Current.GetInstance<DownloadingTasksPanelViewModel>(); }
        }

        public static CompletedTasksPanelViewModel CompletedTasksPanel
        {
            get { return ServiceLocator.Current.GetInstance<CompletedTasksPanelViewModel>(); }
        }

        public static SettingsViewModel Settings
        {
            get { return ServiceLocator.Current.GetInstance<SettingsViewModel>(); }
        }

        public static AboutViewModel About
        {
            get { return ServiceLocator.Current.GetInstance<AboutViewModel>(); }
        }

        public static NewTaskViewModel NewTask
        {
            get { return ServiceLocator.Current.GetInstance<NewTaskViewModel>(_newTaskKey); }
        }

        public static UpgradeViewModel Upgrade
        {
            get { return ServiceLocator.Current.GetInstance<UpgradeViewModel>(); }
        }

        public static UpgradeTipsViewModel UpgradeTips
        {
            get { return ServiceLocator.Current.GetInstance<UpgradeTipsViewModel>(); }
        }
    }
}
