/*
 * Asks the Windows shell for a file's large icon and type description through SHGetFileInfo, and
 * looks up MIME types by extension in the registry's classes root. The extension-based icon call
 * creates a temporary file only so the shell has a real path to examine, then deletes it.
 */
using System.Runtime.InteropServices;
using System.Drawing;
using System;
using Microsoft.Win32;
using System.IO;

namespace PeldeRen
{
    public partial class Shell
    {

        #region " Icon "

        [StructLayout(LayoutKind.Sequential)]
        private struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        };

        #region " Flags "

        private const uint SHGFI_ICON = 0x000000100;     // get icon
        private const uint SHGFI_LARGEICON = 0x000000000;     // get large icon
        private const uint SHGFI_SMALLICON = 0x000000001;     // get small icon

        private const uint SHGFI_TYPENAME = 0x000000400;

        #endregion

        [DllImport("shell32.dll")]
        private static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbSizeFileInfo, uint uFlags);

        [DllImport("user32.dll")]
        private static extern bool DestroyIcon(IntPtr hIcon);

        public static Icon getShellIconLargeByExtension(string szExtension)
        {
            string szTempFile = FileSystem.getTempFile(FileSystem.safeFilename(szExtension));
            Icon icon = getShellIconLarge(szTempFile);
            // The file is deleted only after the icon has been cloned, so the returned Icon does
            // not depend on it.
            FileSystem.deleteFile(szTempFile);
            return icon;
        }

        public static Icon getShellIconLarge(string szFile)
        {
            SHFILEINFO shinfo = new SHFILEINFO();
            // Only SHGFI_ICON is passed; SHGFI_LARGEICON is zero, so large size is what the shell
            // returns. A zero return means failure and yields null.
            if (SHGetFileInfo(szFile, 0, ref shinfo, (uint)
                Marshal.SizeOf(shinfo), SHGFI_ICON) == IntPtr.Zero)
            { return null; }
            // Icon.FromHandle does not own the native handle, so a copy is returned and the
            // handle destroyed.
            Icon icon = (Icon)Icon.FromHandle(shinfo.hIcon).Clone();
            DestroyIcon(shinfo.hIcon);
            return icon;
        }

        public static string getFileDescription(string szFile)
        {
            SHFILEINFO shinfo = new SHFILEINFO();
            // The return value is not checked; the type name is whatever the call left in the
            // structure.
            SHGetFileInfo(szFile, 0, ref shinfo, (uint)Marshal.SizeOf(shinfo), SHGFI_TYPENAME);
            return shinfo.szTypeName;
        }
        #endregion

        public static string getFileMimeTypeByFilename(string szFilename)
        {
            // The extension is lowercased before lookup; a name with no extension yields an empty
            // string, which becomes the key ".".
            return getFileMimeTypeByExtension(Path.GetExtension(szFilename).ToLower());
        }

        public static string getFileMimeTypeByExtension(string szExtension)
        {

            // A dot is added unless the text starts with one, so "pdf" and ".pdf" both look up the
            // .pdf key.
            if (szExtension.IndexOf('.') != 0)
            {
                szExtension = "." + szExtension;
            }
            string ans = "application/unknown";
            // When the key or its Content Type value is missing, application/unknown is returned.
            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(szExtension))
            if (key != null && key.GetValue("Content Type") != null)
            {
                ans = key.GetValue("Content Type").ToString();
            }

            return ans;
        }
    }
}
