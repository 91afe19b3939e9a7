using System.Windows.Input;
using GalaSoft.MvvmLight.Command;

namespace TubeSaver.ViewModels
{
    /// <summary>
    /// Tells the result of a manual upgrade check that offers no upgrade.
    /// </summary>
    public class UpgradeTipsViewModel : TSBaseViewModel
    {
        public const string ResultTipsPropertyName = "ResultTips";
        /// <summary>
        /// Starts empty rather than null, so the view has a string to bind to before any result is
        /// set.
        /// </summary>
        private string _resultTips = string.Empty;
        public string ResultTips
        {
            get
            {
                return _resultTips;
            }

            set
            {
                // Setting the same text raises no change.
                if (_resultTips == value)
                {
                    return;
                }

                _resultTips = value;
                RaisePropertyChanged(ResultTipsPropertyName);
            }
        }

        private RelayCommand _closeCommand;

        public ICommand CloseCommand
        {
            get
            {
                return _closeCommand ?? (_closeCommand = new RelayCommand(() =>
                {
                    // The main view model holds the modal window, so closing goes through it.
                    ViewModelLocator.Main.CloseModalWindow(this);
                }));
            }
        }
    }
}
