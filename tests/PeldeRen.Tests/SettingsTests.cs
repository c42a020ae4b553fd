/*
 * Tests the settings dialogs as a user would fill them in: choosing among several environments at
 * start, adding the first environment when there are no settings, forgetting a stored password and
 * correcting proxy settings that do not work. Each dialog is answered by a handler that
 * Ui.WhenShown registers before the step that opens it. Results are checked through the opened
 * URL, Settings.Global and the saved settings file.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Newtonsoft.Json;
using Xunit;

namespace PeldeRen.Tests
{
    public class SettingsTests
    {
        private static void Type(Form form, string name, string text)
        {
            // Single with the name condition fails unless exactly one text box has that name.
            Ui.Find<TextBox>(form).Single(t => t.Name == name).Text = text;
        }

        [Fact]
        public void OfSeveralEnvironmentsTheChosenOneIsOpened()
        {
            using (var server = new TestServer().Page("b.html", "B"))
            {
                Ui.Run(() =>
                {
                    // With two environments the settings form is shown at start; the handler picks
                    // the second entry, B.
                    App.WriteSettings(new { Environments = new[] { new { Url = server.Url + "index.html", DisplayName = "A" }, new { Url = server.Url + "b.html", DisplayName = "B" } } });
                    Ui.WhenShown<FormSettings>(settings =>
                    {
                        Ui.Find<ListBox>(settings).Single().SelectedIndex = 1;
                        Ui.Click(settings, "Openen");
                    });
                    var main = App.Start();
                    try
                    {
                        // Navigation has finished only once a URL is reported, so the test waits
                        // for it before comparing.
                        Ui.WaitUntil(() => main.GetUrl() != null);
                        Assert.Equal(new Uri(server.Url + "b.html"), main.GetUrl());
                    }
                    finally
                    {
                        App.Close(main);
                    }
                });
            }
        }

        [Fact]
        public void AtTheFirstStartAnEnvironmentIsAddedSavedAndOpened()
        {
            using (var server = new TestServer())
            {
                Ui.Run(() =>
                {
                    // With no settings file, the form shown at start is where the first
                    // environment gets entered.
                    App.DeleteSettings();
                    Ui.WhenShown<FormSettings>(settings =>
                    {
                        Type(settings, "textBoxUrl", server.Url + "index.html");
                        Type(settings, "textBoxDisplayName", "Test");
                        // Toevoegen comes before Openen, so the list holds the new entry when it
                        // is opened.
                        Ui.Click(settings, "Toevoegen");
                        Ui.Click(settings, "Openen");
                    });
                    var main = App.Start();
                    try
                    {
                        Ui.WaitUntil(() => main.GetUrl() != null);
                        Assert.Equal(new Uri(server.Url + "index.html"), main.GetUrl());
                        // Reading the file back shows that the new environment was saved, not only
                        // held in memory.
                        var saved = JsonConvert.DeserializeObject<Settings>(File.ReadAllText(App.SettingsFile));
                        Assert.Equal("Test", saved.Environments.Single().DisplayName);
                    }
                    finally
                    {
                        App.Close(main);
                    }
                });
            }
        }

        [Fact]
        public void TheEnvironmentSettingsOfTheSystemMenuForgetTheStoredPassword()
        {
            App.WithMain(new TestServer(), (main, server) =>
            {
                App.Execute(main, "SetSystemSetting", new { Setting = "password", Value = "geheim" });
                // The system command below opens this form; checking its only checkbox and
                // clicking OK must drop the stored password.
                Ui.WhenShown<FormEnvironmentSettings>(settings =>
                {
                    Ui.Find<CheckBox>(settings).Single().Checked = true;
                    Ui.Click(settings, "OK");
                });
                Ui.SystemCommand(main, 3);
                Assert.Null(Settings.Global.GetUrlSettings(main.GetUrl()).Password);
                // The password now reads back as an empty JSON string.
                Assert.Equal("\"\"", App.Execute(main, "GetSystemSetting", new { Setting = "password" }));
            });
        }

        [Fact]
        public void WrongProxySettingsOpenTheProxyTabBeforeADownload()
        {
            App.WithMain(new TestServer().Add("bestand.txt", Encoding.UTF8.GetBytes("inhoud"), fileName: "bestand.txt"), (main, server) =>
            {
                Settings.Global.UseProxy = true;
                // A host with a space in it, so the proxy settings are wrong while the proxy is
                // on.
                Settings.Global.ProxyHost = "geen host";
                Settings.Global.ProxyPort = 8080;
                // The message box has to explain the problem before the settings form opens.
                Ui.WhenMessageBox(text => Assert.StartsWith("De proxy instellingen zijn niet juist", text));
                Ui.WhenShown<FormSettings>(settings =>
                {
                    // The form must open on its Proxy tab; the handler unchecks the proxy and
                    // leaves with Annuleren.
                    Assert.Equal("Proxy", Ui.Find<TabControl>(settings).Single().SelectedTab.Text);
                    Ui.Find<CheckBox>(settings).Single(c => c.Name == "checkBoxUseProxy").Checked = false;
                    Ui.Click(settings, "Annuleren");
                });
                // The test expects the download to go through without the proxy and UseProxy to
                // end up false.
                var file = JsonConvert.DeserializeObject<string>(App.Execute(main, "DownloadToTemp", new { Url = "bestand.txt" }));
                Assert.Equal("inhoud", File.ReadAllText(file));
                Assert.False(Settings.Global.UseProxy);
            });
        }
    }
}
