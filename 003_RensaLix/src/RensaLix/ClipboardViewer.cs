/*
 * Declares the two clipboard chain messages and the user32 calls that join the viewer chain, leave
 * it, and pass a message on to the next window.
 */
using System;
using System.Runtime.InteropServices;

namespace CSWPFClipboardViewer
{
    /// <summary>
    /// The user32 clipboard viewer chain calls that MainControl's clipboard watcher uses.
    /// </summary>
    internal static class Win32
    {
        internal const int WM_DRAWCLIPBOARD = 0x0308;
        internal const int WM_CHANGECBCHAIN = 0x030D;

        /// <summary>
        /// Returns the window that was next in the chain, which a viewer keeps so it can forward
        /// these messages.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        internal static extern IntPtr SetClipboardViewer(IntPtr hWndNewViewer);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        internal static extern bool ChangeClipboardChain(IntPtr hWndRemove, IntPtr hWndNewNext);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        internal static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);
    }
}
