/*
 * Watches the system clipboard by joining the Win32 clipboard viewer chain through a WPF window's
 * HwndSource, and raises ClipboardContentChanged with the new data object. Callers take the single
 * instance from Default, give it a window with SetClipboardMonitorViewer, then call StartListen
 * and later StopListen. WinProc handles the chain messages: it reports changes, and it keeps
 * _hwndNextViewer current so the next viewer in the chain also gets each message.
 */
using System;
using System.Windows;
using System.Windows.Interop;

namespace TubeSaver.Utility
{
    public sealed class ClipboardMonitor
    {
        private static readonly ClipboardMonitor _monitor;
        public static ClipboardMonitor Default { get { return _monitor; } }

        public event EventHandler<ClipboardContentChangedEventArgs> ClipboardContentChanged;
        /// <summary>
        /// Next window in the viewer chain. Chain messages this window receives are passed on to
        /// it.
        /// </summary>
        private IntPtr _hwndNextViewer;
        private HwndSource _hwndSource;

        private void OnClipboardContentChanged(ClipboardContentChangedEventArgs args)
        {
            EventHandler<ClipboardContentChangedEventArgs> eh = ClipboardContentChanged;
            if (eh != null)
            {
                eh(this, args);
            }
        }

        static ClipboardMonitor()
        {
            _monitor = new ClipboardMonitor();
        }

        private ClipboardMonitor()
        {
        }

        /// <summary>
        /// Must run before StartListen or StopListen, because both use _hwndSource.
        /// </summary>
        public void SetClipboardMonitorViewer(HwndSource hWndSource)
        {
            _hwndSource = hWndSource;
        }

        public void StartListen()
        {
            // The hook is added first so that messages sent as soon as the window joins the chain
            // already reach WinProc.
            _hwndSource.AddHook(WinProc);
            _hwndNextViewer = Win32.SetClipboardViewer(_hwndSource.Handle);
        }

        public void StopListen()
        {
            // Leaves the chain so that the previous viewer is linked to _hwndNextViewer. The hook
            // is removed only after that.
            Win32.ChangeClipboardChain(_hwndSource.Handle, _hwndNextViewer);
            _hwndNextViewer = IntPtr.Zero;
            _hwndSource.RemoveHook(WinProc);
        }

        private IntPtr WinProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)

        {
            const int WM_DRAWCLIPBOARD = 0x308;
            const int WM_CHANGECBCHAIN = 0x030D;

            switch (msg)
            {
                case WM_DRAWCLIPBOARD:
                    try
                    {
                        // Exceptions thrown by subscribers are also caught here and logged as a
                        // read failure.
                        var clipboardArgs = new ClipboardContentChangedEventArgs(Clipboard.GetDataObject());
                        OnClipboardContentChanged(clipboardArgs);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.PrintLog(string.Format("Retrieve data from clipboard failed. Exception {0}", ex.ToString()), allowPrintToFile: true);
                    }
                    finally
                    {
                        // Forwarding sits in finally so the next viewer is notified even when
                        // reading or a handler fails.
                        Win32.SendMessage(_hwndNextViewer, msg, wParam, lParam);
                    }

                    break;

                // wParam is the window leaving the chain, and lParam is the window after it.
                case WM_CHANGECBCHAIN:
                    if (wParam == _hwndNextViewer) // clipboard viewer chain changed, need to fix it. 
                    {
                        _hwndNextViewer = lParam;
                    }
                    else if (_hwndNextViewer != IntPtr.Zero) // pass the message to the next viewer. 
                    {
                        Win32.SendMessage(_hwndNextViewer, msg, wParam, lParam);
                    }
                    break;
            }

            // handled is never set, so WPF still processes the message after this hook.
            return IntPtr.Zero;
        }
    }

    public class ClipboardContentChangedEventArgs : EventArgs
    {
        public IDataObject Content { get; private set; }

        public ClipboardContentChangedEventArgs(IDataObject content)
        {
            Content = content;
        }
    }
}
