/*
 * Sets up a Serilog log of Information and above, written to a file in the Logs folder under
 * Settings.SettingsFolder that starts anew each day, then runs FormMain on the command-line
 * arguments and flushes the log once its message loop ends, even by an exception.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Serilog;

namespace PeldeRen
{
    internal static class Program
    {
        /// <summary>
        /// Logs go to the Logs folder beside the executable, the folder that Shift+F6 opens.
        /// </summary>
        [STAThread]
        private static void Main(string[] args)
        {
            Log.Logger = new LoggerConfiguration()
                .MinimumLevel.Information()
                .WriteTo.File(Path.Combine(Settings.SettingsFolder, "Logs", "PeldeRen-.log"), rollingInterval: RollingInterval.Day)
                .CreateLogger();

            try
            {
                Application.EnableVisualStyles();
                // WinForms throws if this is called after the first window has been created.
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new FormMain(args));
            }
            finally
            {
                Log.CloseAndFlush();
            }
        }
    }
}
