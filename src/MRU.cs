/*
 * Registers a file path with the Windows shell's recent-documents list through SHAddToRecentDocs.
 */
using System;
using System.Runtime.InteropServices;

namespace PeldeRen
{
    public partial class Shell
    {
        #region MRU

        public class MRU
        {
            [DllImport("shell32.dll", CharSet = CharSet.Ansi)]

            public static extern void SHAddToRecentDocs(ShellAddToRecentDocsFlags flag, string path);
            [DllImport("shell32.dll")]
            public static extern void SHAddToRecentDocs(ShellAddToRecentDocsFlags flag, IntPtr pidl);

            public enum ShellAddToRecentDocsFlags
            {
                Pidl = 0x001,
                Path = 0x002
            }

            public static void AddToRecentDocs(string path)
            {
                // The Path flag tells the shell the second argument is a path string, which this
                // overload marshals as ANSI.
                SHAddToRecentDocs(ShellAddToRecentDocsFlags.Path, path);
            }
        }

        #endregion
    }
}
