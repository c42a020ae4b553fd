/*
 * Wraps the user32 ShowWindow call; BrowserBase passes SwRestore to restore minimized parent
 * windows.
 */
using System;
using System.Runtime.InteropServices;

namespace PeldeRen.Browsers.Global
{
    public class Window
    {
        public const uint SwRestore = 9;

        [DllImport("user32.dll", EntryPoint = "ShowWindow")]
        public static extern int ShowWindow(IntPtr hWnd, uint Msg);
    }
}
