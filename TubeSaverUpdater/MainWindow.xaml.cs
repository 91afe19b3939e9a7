/*
 * Runs a one-shot updater in a topmost window at the bottom-right of the screen, and the user
 * cannot close the window. On load it makes sure the update folder exists and removes any earlier
 * installer. It then downloads the installer from App.InstallerUrl, and each received chunk moves
 * the progress bar. When the download finishes, it starts the installer elevated with silent
 * arguments. The application shuts itself down whether or not these steps succeed.
 */
namespace TubeSaverUpdater
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Net.Http;
    using System.Net.Http.Handlers;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The folder sits under the all-users application data folder, and MainWindow_Loaded
        /// creates it before any download.
        /// </summary>
        private static string UpdateInstallerSaveFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Tube Saver", "Update");
        /// <summary>
        /// The installer is always saved to this one path, so each run replaces the previous
        /// download.
        /// </summary>
        private static string UpdateInstallerFilePath = Path.Combine(UpdateInstallerSaveFolderPath, "TubeSaver.exe");
        
        public MainWindow()
        {
            this.InitializeComponent();

            this.Topmost = true;

            this.Loaded += this.MainWindow_Loaded;
        }

        /// <summary>
        /// Every close request is cancelled, so the window stays open until UpdateCoreAsync calls
        /// Application.Current.Shutdown.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
        }

        private async void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            var workingArea = SystemParameters.WorkArea;
            // For example, with a work area 1920 wide and a window 300 wide, Left becomes 1615,
            // which leaves a 5-pixel margin on the right.
            this.Left = workingArea.Width - this.Width - 5;
            this.Top = workingArea.Height - this.Height - 5;

            try
            {
                // Failures here are swallowed. If the folder is still missing, the FileStream in
                // UpdateCoreAsync throws and the user sees the failure message.
                if (!Directory.Exists(UpdateInstallerSaveFolderPath))
                {
                    Directory.CreateDirectory(UpdateInstallerSaveFolderPath);
                }
            }
            catch
            {
                /* Swallow exception */
            }

			try
			{
				// A failed delete is ignored, because FileMode.Create later truncates the file
				// anyway.
				if (File.Exists(UpdateInstallerFilePath))
				{
					File.Delete(UpdateInstallerFilePath);
				}
			}
			catch
			{
				/* Swallow exception */
			}

			await this.UpdateCoreAsync();
		}

        private async Task UpdateCoreAsync()
        {
            try
            {
                var progressHandler = new ProgressMessageHandler(new HttpClientHandler());

                progressHandler.HttpReceiveProgress += this.ProgressMsgHandler_HttpReceiveProgress;
                using (var httpClient = new HttpClient(progressHandler))
                {
                    var request = new HttpRequestMessage(HttpMethod.Get, App.InstallerUrl);
                    // ResponseHeadersRead returns once the headers arrive, so the body streams
                    // through the progress handler as it is copied instead of being buffered
                    // first.
                    var response = await httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead);
                    response.EnsureSuccessStatusCode();

                    using (var contentStream = await response.Content.ReadAsStreamAsync())
                    {
                        // Each read on the download stream may wait up to 60 seconds.
                        contentStream.ReadTimeout = 60000;

                        using (var fs = new FileStream(UpdateInstallerFilePath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite, 8192 * 10, true))
                        {
                            fs.Position = 0;
                            await contentStream.CopyToAsync(fs, 8192 * 10);
                        }
                    }
                }

                // The installer starts only after the file stream is disposed, so it runs from a
                // complete, closed file.
                await this.InstallCoreAsync();
            }
            catch (Exception)
            {
				MessageBox.Show("Update failed, please try it again.");
            }
            finally
            {
                // Shutdown runs after success and failure alike. The installer process is started
                // but not awaited, so the updater exits while it keeps running.
                Application.Current.Shutdown();
            }
        }

        private async Task InstallCoreAsync()
        {
            // Task.Run keeps Process.Start off the UI thread. If elevation is declined or the file
            // can't be started, Start throws.
            await Task.Run(() =>
            {
                try
                {
                    var p = new Process
                    {
                        StartInfo = new ProcessStartInfo
                        {
                            CreateNoWindow = true,
                            // The runas verb, which asks for elevation, needs the shell.
                            UseShellExecute = true,
                            Verb = "runas",
                            WindowStyle = ProcessWindowStyle.Minimized,
                            FileName = UpdateInstallerFilePath,
                            Arguments = "/VERYSILENT /SUPPRESSMSGBOXES /NORESTART",
                        }
                    };

                    p.Start();
                }
                catch
                {
                    /* Handed on, so that UpdateCoreAsync tells the user the update failed. */
                    throw;
                }
            });
        }

        /// <summary>
        /// Each call raises the bar by one until it reaches 100, then holds it there. The
        /// Dispatcher is needed because timer callbacks come on a thread-pool thread.
        /// </summary>
        private void TimerCallback(object state)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (this.pbUpdateProgress.Value < 100)
                {
                    this.pbUpdateProgress.Value++;
                }
                else
                {
                    this.pbUpdateProgress.Value = 100;
                }

                this.tbUpdateProgress.Text = this.pbUpdateProgress.Value.ToString();
            });
        }

        private void ProgressMsgHandler_HttpReceiveProgress(object sender, HttpProgressEventArgs e)
        {
            // The progress event is raised off the UI thread, so the bar and its text are updated
            // through the Dispatcher.
            Application.Current.Dispatcher.Invoke(() =>
            {
                this.pbUpdateProgress.Value = e.ProgressPercentage;

                this.tbUpdateProgress.Text = this.pbUpdateProgress.Value.ToString();
            });
        }
    }
}
