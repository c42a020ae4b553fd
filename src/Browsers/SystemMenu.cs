/*
 * Holds Win32 menu flag constants and user32 P/Invoke declarations for a window's system menu.
 * GetSystemMenu is called first and returns a menu handle; the other calls take that handle to
 * count, read, insert, remove, enable or grey items. SetLastError on most imports lets callers
 * read the Win32 error code through Marshal.GetLastWin32Error after a failure.
 */
using System;
using System.Runtime.InteropServices;

namespace PeldeRen.Browsers
{
    public static class SystemMenu
    {
        /// <summary>
        /// MfEnabled, MfString and MfBycommand are all zero, so they are the defaults, and OR-ing
        /// them into a flag set changes nothing.
        /// </summary>
        public const int MfEnabled = 0x00000000;
        public const int MfGreyed = 0x00000001;
        public const int MfString = 0x00000000;
        public const int MfSeparator = 0x00000800;
        /// <summary>
        /// With this flag set, the position argument counts items from zero instead of naming a
        /// command ID.
        /// </summary>
        public const int MfByposition = 0x00000400;
        private const int MfBycommand = 0x00000000;

        [DllImport("user32")]
        public static extern int EnableMenuItem(IntPtr hWndMenu, int itemId, int enable);

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern bool AppendMenu(IntPtr hMenu, int uFlags, int uIdNewItem, string lpNewItem);

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool InsertMenu(IntPtr hMenu, int uPosition, int uFlags, int uIdNewItem, string lpNewItem);

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool RemoveMenu(IntPtr hMenu, int uPosition, int uFlags);

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int GetMenuItemCount(IntPtr hMenu);

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int GetMenuItemID(IntPtr hMenu, int uPosition);
    }
}
