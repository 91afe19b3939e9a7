using System;
using System.Runtime.InteropServices;

namespace TubeSaver.Utility
{
    /// <summary>
    /// The user32 calls of the clipboard viewer chain.
    /// </summary>
    static class Win32
    {
        /// <summary>
        /// A window added with SetClipboardViewer must later be removed with ChangeClipboardChain,
        /// passing the next viewer that SetClipboardViewer returned.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        internal static extern IntPtr SetClipboardViewer(IntPtr hWndNewViewer);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        internal static extern bool ChangeClipboardChain(IntPtr hWndRemove, IntPtr hWndNewNext);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        internal static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);
    }

    static class WinINET
    {
        /// <summary>
        /// Returns false when there is no connection; lpdwFlags receives the connection flags.
        /// </summary>
        [DllImport("wininet.dll")]
        internal static extern bool InternetGetConnectedState(out int lpdwFlags, int dwReserved);
    }
}
