/*
 * Starts the program from a settings file written for the test, from a command-line URL or from a
 * backup of the settings. The tests check the URL the main window opens or, when it opens none,
 * the text of the tray balloon. Each test runs inside Ui.Run and closes the main window in finally
 * so the next one starts without it.
 */
using System;
using System.IO;
using Xunit;

namespace PeldeRen.Tests
{
    public class StartTests
    {
        [Fact]
        public void TheOneEnvironmentOfSettingsJsonIsOpened()
        {
            using (var server = new TestServer())
            {
                Ui.Run(() =>
                {
                    var url = server.Url + "index.html";
                    // The one environment comes with DisableProxy set to 0, and after start the
                    // proxy must be off.
                    App.WriteSettings(new { Environments = new[] { new { Url = url, DisplayName = "Test", DisableProxy = 0 } } });
                    var main = App.Start();
                    try
                    {
                        Ui.WaitUntil(() => main.GetUrl() != null);
                        // WebBrowserUrl and the URL the browser control reports must both equal
                        // the environment's URL.
                        Assert.Equal(new Uri(url), main.WebBrowserUrl);
                        Assert.Equal(new Uri(url), main.GetUrl());
                        Assert.False(Settings.Global.UseProxy);
                    }
                    finally
                    {
                        App.Close(main);
                    }
                });
            }
        }

        [Fact]
        public void ARelativeUrlIsNotOpened()
        {
            Ui.Run(() =>
            {
                App.DeleteSettings();
                // The URL comes from the /URL= argument; a relative URL such as index.html is
                // refused, nothing is opened and the balloon quotes the value.
                var main = App.Start("/URL=index.html");
                try
                {
                    Assert.Null(main.WebBrowserUrl);
                    Ui.WaitUntil(() => Ui.Balloon() == "PeldeRen: Ongeldige url 'index.html'");
                }
                finally
                {
                    App.Close(main);
                }
            });
        }

        [Fact]
        public void AnEnvironmentWithoutUrlIsNotOpened()
        {
            Ui.Run(() =>
            {
                // An environment with only a display name, so there is no URL to open.
                App.WriteSettings(new { Environments = new[] { new { DisplayName = "Leeg" } } });
                var main = App.Start();
                try
                {
                    Assert.Null(main.WebBrowserUrl);
                    Ui.WaitUntil(() => Ui.Balloon() == "PeldeRen: Er is geen URL ingesteld");
                }
                finally
                {
                    App.Close(main);
                }
            });
        }

        [Fact]
        public void WithoutSettingsTheBackupIsRestored()
        {
            using (var server = new TestServer())
            {
                Ui.Run(() =>
                {
                    var url = server.Url + "index.html";
                    App.WriteSettings(new { Environments = new[] { new { Url = url } } });
                    // Only the .bak copy is left, so the program has to restore the settings from
                    // it.
                    File.Move(App.SettingsFile, App.SettingsFile + ".bak");
                    var main = App.Start();
                    try
                    {
                        // After start the settings file exists again and the URL from the backup
                        // is open.
                        Assert.True(File.Exists(App.SettingsFile));
                        Assert.Equal(new Uri(url), main.WebBrowserUrl);
                    }
                    finally
                    {
                        App.Close(main);
                    }
                });
            }
        }
    }
}
