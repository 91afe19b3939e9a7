using System.Reflection;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;

namespace TubeSaver.ViewModels
{
    public class AboutViewModel : TabViewModelBase
    {
        private RelayCommand _checkUpgradeCommand;

        public string Version
        {
            // The version of the entry assembly, which is the running program.
            get { return Assembly.GetEntryAssembly().GetName().Version.ToString(); }
        }

        /// <summary>
        /// A manual check: it always runs and tells the user its result.
        /// </summary>
        public ICommand CheckUpgradeCommand
        {
            get
            {
                // Created on first read and reused after that.
                return _checkUpgradeCommand ?? (_checkUpgradeCommand = new RelayCommand(async () =>
                {
                    // Awaited, so the command ends only after the check has told its result.
                    await ViewModelLocator.Main.CheckUpgrade(false);
                }));
            }
        }
    }
}
