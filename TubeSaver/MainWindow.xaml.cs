using System.ComponentModel;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using TubeSaver.Models;
using TubeSaver.ViewModels;
using Forms = System.Windows.Forms;

namespace TubeSaver
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml: the tray icon, closing into the tray, and the tips
    /// the program pops up.
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly Forms.NotifyIcon _notifyIcon;

        public MainWindow()
        {
            InitializeComponent();

            var contextMenu = new Forms.ContextMenu();
            contextMenu.MenuItems.Add((string)FindResource("OpenText"), (sender, e) => ViewModelLocator.Main.ShowMainViewCommand.Execute(null));
            contextMenu.MenuItems.Add((string)FindResource("ExitText"), (sender, e) => ViewModelLocator.Main.ExitAppCommand.Execute(null));
            _notifyIcon = new Forms.NotifyIcon
            {
                Icon = System.Drawing.SystemIcons.Application,
                Text = Title,
                ContextMenu = contextMenu,
                Visible = true
            };
            _notifyIcon.DoubleClick += (sender, e) => ViewModelLocator.Main.ShowMainViewCommand.Execute(null);
            Application.Current.Exit += (sender, e) => _notifyIcon.Dispose();

            Messenger.Default.Register<PopupTipMessage>(this, msg =>
                DispatcherHelper.CheckBeginInvokeOnUI(() => MessageBox.Show(this, msg.Tip, Title)));
        }

        /// <summary>
        /// Closing only hides the window into the tray; Exit in the tray menu ends the program.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            e.Cancel = true;
            ShowInTaskbar = false;
            Hide();
            base.OnClosing(e);
        }
    }
}
