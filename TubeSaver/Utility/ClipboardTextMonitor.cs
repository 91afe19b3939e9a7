using System;
using System.Threading;
using System.Windows;
using System.Windows.Interop;

namespace TubeSaver.Utility
{
    /// <summary>
    /// Watches for text by polling the clipboard rather than through the viewer chain.
    /// </summary>
    public sealed class ClipboardTextMonitor
    {
        private static readonly ClipboardTextMonitor _monitor;
        public static ClipboardTextMonitor Default { get { return _monitor; } }

        public event EventHandler<ClipboardTextChangedEventArgs> ClipboardContentChanged;

        private Timer _timer;
        private string _lastRecordText;
        private readonly object _lastRecordTextLock = new object();

        private void OnClipboardContentChanged(ClipboardTextChangedEventArgs args)
        {
            EventHandler<ClipboardTextChangedEventArgs> eh = ClipboardContentChanged;
            if (eh != null)
            {
                eh(this, args);
            }
        }

        static ClipboardTextMonitor()
        {
            _monitor = new ClipboardTextMonitor();
        }

        private ClipboardTextMonitor()
        {
        }

        public void StartListen()
        {
            _timer = new Timer(ClipboardMonitorTimerCallback);
            // First check after 1000 ms, then every 500 ms on a thread-pool thread.
            _timer.Change(1000, 500);
        }

        private void ClipboardMonitorTimerCallback(object state)
        {
            try
            {
                // The clipboard needs the UI thread's single-threaded apartment, so the text is
                // checked and read on the UI dispatcher. Invoke waits for it, so a busy UI thread
                // delays this tick.
                var clipboardContent = Application.Current.Dispatcher.Invoke(() =>
                {
                    return Clipboard.ContainsText() ? Clipboard.GetText() : null;
                });

                // The same text is reported only once, also when ticks overlap, and empty text is
                // never reported.
                lock (_lastRecordTextLock)
                {
                    if (clipboardContent == _lastRecordText || string.IsNullOrEmpty(clipboardContent))
                        return;

                    _lastRecordText = clipboardContent;
                }

                var clipboardArgs = new ClipboardTextChangedEventArgs(_lastRecordText);
                // The event is raised on the timer thread, so handlers that touch the UI must
                // marshal to it.
                OnClipboardContentChanged(clipboardArgs);
            }
            catch { }
        }

        public void StopListen()
        {
            // The last seen text is kept, so after a restart the same text is not reported again.
            if (_timer != null)
                _timer.Dispose();
        }
    }

    public class ClipboardTextChangedEventArgs : EventArgs
    {
        public string Content { get; private set; }

        public ClipboardTextChangedEventArgs(string content)
        {
            Content = content;
        }
    }
}
