using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using GalaSoft.MvvmLight.Threading;
using TubeSaver.GoogleAnalytics;
using TubeSaver.Utility;

namespace TubeSaver
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private bool _isSessionEnding;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // The database and the logger are set up before the handlers below, which log through
            // LogHelper.
            StartupHelper.CreateDatabaseIfMissing();
            StartupHelper.InitLogger();
            // Captures the dispatcher of the startup thread, which is the UI thread.
            DispatcherHelper.Initialize();

            DispatcherUnhandledException += (sender, args) =>
            {
                ReportUnhandledException(args.Exception);
                // Marked handled, so an exception on the UI thread is reported and the app keeps
                // running.
                args.Handled = true;
            };
            // Exceptions on other threads cannot be handled here, only reported. A thrown object
            // that is not an Exception becomes null and is ignored.
            AppDomain.CurrentDomain.UnhandledException += (sender, args) => ReportUnhandledException(args.ExceptionObject as Exception);

            TubeSaverGAHitsTracker.Instance.Initialize(Assembly.GetEntryAssembly().GetName().Version.ToString());
            // The start-with-Windows command carries the auto-start argument.
            if (e.Args.Contains(UtilityHelper.AutoStartArgument))
            {
                TubeSaverGAHitsTracker.Instance.SendStartWithAutoBootHitAsync();
            }
            else
            {
                TubeSaverGAHitsTracker.Instance.SendStartWithManualHitAsync();
            }

            MainWindow = new MainWindow();
            // With the minimize argument, the window is created but not shown.
            if (!e.Args.Contains(UtilityHelper.MinimizeArgument))
            {
                MainWindow.Show();
            }
        }

        protected override void OnSessionEnding(SessionEndingCancelEventArgs e)
        {
            // Set before OnExit runs, so the exit hit can tell a shutdown of Windows from a manual
            // exit.
            _isSessionEnding = true;
            base.OnSessionEnding(e);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // Sent from the pool and waited for a little, so the hit leaves before the process ends.
            Task.Run(() => _isSessionEnding
                ? TubeSaverGAHitsTracker.Instance.SendExitWithClosingComputerHitAsync()
                : TubeSaverGAHitsTracker.Instance.SendExitWithManualHitAsync()).Wait(TimeSpan.FromSeconds(2));
            // Wait gives up after two seconds even if the hit has not gone out.
            base.OnExit(e);
        }

        private static void ReportUnhandledException(Exception exception)
        {
            if (exception == null)
            {
                return;
            }

            LogHelper.LogFatal("Unhandled exception.", exception);
            TubeSaverGAHitsTracker.Instance.SendExceptionHitAsync(exception.ToString());
        }
    }
}
