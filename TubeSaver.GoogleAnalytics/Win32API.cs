/*
 * Declares the three native calls used to read the desktop resolution: getting a screen device
 * context, querying its capabilities, and releasing it.
 */
using System;
using System.Runtime.InteropServices;

namespace TubeSaver.GoogleAnalytics
{
    class Win32API
    {
        [DllImport("User32.dll", EntryPoint = "GetDC")]
		internal static extern IntPtr GetDC(IntPtr hwnd);

        [DllImport("User32.dll", EntryPoint = "ReleaseDC")]
        internal static extern int ReleaseDC(IntPtr hwnd, IntPtr dc);

        [DllImport("gdi32.dll", EntryPoint = "GetDeviceCaps")]
        internal static extern int GetDeviceCaps(IntPtr hdc, int nIndex);
    }
}
