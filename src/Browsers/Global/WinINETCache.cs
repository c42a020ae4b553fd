/*
 * Empties the current user's internet cache folder by deleting its files and then its subfolders.
 * Afterwards it starts rundll32 with an InetCpl.cpl ClearMyTracksByProcess call.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace PeldeRen.Browsers.Global
{
    public class WinINETCache
    {
        public static void Clear()
        {
            var path = Environment.GetFolderPath(Environment.SpecialFolder.InternetCache);
            // Mono has no internet cache folder (an empty path) and no rundll32: nothing to clear.
            if (path.Length == 0) return;
            var folder = new DirectoryInfo(path);
            foreach (FileInfo file in folder.GetFiles())
            {
                // Each file and folder is deleted on its own; one that fails, for example because
                // it is in use, is skipped and the rest continue.
                try
                {
                    file.Delete();
                }
                catch (Exception)
                {
                }
            }

            foreach (DirectoryInfo subfolder in folder.GetDirectories())
            {
                try
                {
                    subfolder.Delete(true);
                }
                catch (Exception)
                {
                }
            }
            Process.Start("rundll32.exe", "InetCpl.cpl,ClearMyTracksByProcess 8");
        }
    }
}
