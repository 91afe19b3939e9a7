namespace TubeSaverUpdater
{
    using System.Windows;

    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// The installer's address, the only argument TubeSaver starts the updater with. Empty
        /// without one, and the download then fails with its message.
        /// </summary>
        public static string InstallerUrl { get; private set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            InstallerUrl = e.Args.Length > 0 ? e.Args[0] : string.Empty;
            base.OnStartup(e);
        }
    }
}
