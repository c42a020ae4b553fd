/*
 * Tests of the page API on files, processes, images, the clipboard, the registry and downloads,
 * each run on a fresh main window with a local test server. Every call goes through App.Execute
 * with an anonymous parameter object and returns JSON text: strings come back quoted, booleans as
 * "true" or "false", and missing results as null. Text unwraps the quoted strings, and
 * DownloadFile parses the download result object. The download tests serve their files under
 * "stukken/" and open the main window there, so a relative Url such as "brief.txt" is fetched from
 * /stukken/brief.txt.
 */
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace PeldeRen.Tests
{
    /// <summary>
    /// The page API on files, processes, images, the clipboard, the registry and downloads.
    /// </summary>
    public class FileApiTests
    {
        /// <summary>
        /// Unwraps a JSON string result: "\"a.txt\"" becomes a.txt.
        /// </summary>
        private static string Text(string json) => JsonConvert.DeserializeObject<string>(json);

        /// <summary>
        /// Returns the download result as an object; the tests read its ok, fileName and
        /// downloadedFile keys.
        /// </summary>
        private static JObject DownloadFile(FormMain main, string url)
        {
            return JObject.Parse(App.Execute(main, "DownloadFile", new { Url = url }));
        }

        [Fact]
        public void FilesAndFoldersAreCreatedCopiedMovedAndDeleted()
        {
            App.WithMain(new TestServer(), (main, server) =>
            {
                // A fresh folder name for each run, so files left by earlier runs cannot get in
                // the way.
                var folder = Path.Combine(TestFiles.Folder, System.Guid.NewGuid().ToString("N"));
                string File(string name) => Path.Combine(folder, name);
                App.Execute(main, "CreateDirectory", new { Directory = folder });
                Assert.Equal("true", App.Execute(main, "DirectoryExists", new { Directory = folder }));
                App.Execute(main, "WriteFile", new { Path = File("a.txt"), Data = "inhoud" });
                Assert.Equal("true", App.Execute(main, "FileExists", new { File = File("a.txt") }));
                App.Execute(main, "CopyFile", new { From = File("a.txt"), To = File("b.txt") });
                System.IO.File.WriteAllText(File("c.txt"), "oud");
                // Replace = true lets the move overwrite c.txt, which holds "oud". Afterwards
                // b.txt is gone and c.txt holds the copied "inhoud".
                App.Execute(main, "MoveFile", new { From = File("b.txt"), To = File("c.txt"), Replace = true });
                Assert.False(System.IO.File.Exists(File("b.txt")));
                Assert.Equal("inhoud", System.IO.File.ReadAllText(File("c.txt")));

                var copy = Text(App.Execute(main, "CopyFileToTemp", new { File = File("a.txt") }));
                // The copy lands in Settings.TempFolder under the source's name. The comparison
                // drops "(1)", so a copy named a(1).txt also matches a.txt.
                Assert.Equal(Path.Combine(Settings.TempFolder, "a.txt"), copy.Replace("(1)", ""));
                Assert.Equal("inhoud", System.IO.File.ReadAllText(copy));
                App.Execute(main, "DeleteFile", new { File = File("a.txt") });
                Assert.Equal("false", App.Execute(main, "FileExists", new { File = File("a.txt") }));

                // This call passes an empty parameter object, which serializes to "{}", while
                // GetTempFile below passes no parameters at all.
                Assert.True(Directory.Exists(Text(App.Execute(main, "CreateTempDirectory", new { }))));
                Assert.StartsWith(Settings.TempFolder, Text(App.Execute(main, "GetTempFile")));
                Assert.EndsWith(".pdf", Text(App.Execute(main, "GetTempFileExtension", new { Extension = "pdf" })));

                // No other handle is open on the file, so the call returns "true" within the 1000
                // ms.
                Assert.Equal("true", App.Execute(main, "WaitForFileLockRelease", new { File = File("c.txt"), TimeInMs = 1000 }));
                using (System.IO.File.Open(File("c.txt"), FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    // While the test holds c.txt with FileShare.None, the call gives up after 300
                    // ms and returns "false".
                    Assert.Equal("false", App.Execute(main, "WaitForFileLockRelease", new { File = File("c.txt"), TimeInMs = 300 }));
                }
            });
        }

        [Fact]
        public void StartProcessStartsAProgramWithItsArguments()
        {
            App.WithMain(new TestServer(), (main, server) =>
            {
                var file = TestFiles.NewPath(".txt");
                // Going through /bin/sh lets the echo's redirection write the file. The process
                // runs on its own, so the test waits for the file to appear.
                App.Execute(main, "StartProcess", new { Filename = "/bin/sh", Arguments = $"-c \"echo gestart > {file}\"" });
                Ui.WaitUntil(() => File.Exists(file) && File.ReadAllText(file).Trim() == "gestart");
                // Without a Filename the call fails, and the failure reaches the test as a
                // TargetInvocationException.
                Assert.Throws<TargetInvocationException>(() => App.Execute(main, "StartProcess", new { Arguments = "x" }));
            });
        }

        [Fact]
        public void ImagesAreResizedRotatedSavedAndDescribed()
        {
            App.WithMain(new TestServer(), (main, server) =>
            {
                var image = TestFiles.Image(300, 200, ImageFormat.Png);
                var resized = TestFiles.NewPath(".png");
                // The size is kept within the 150 by 150 box with the proportions unchanged: 300
                // by 200 scales by the smaller of 150/300 and 150/200, which is 0.5, giving 150 by
                // 100.
                var sizes = JObject.Parse(App.Execute(main, "ResizeImage", new { Input = image, Width = 150, Height = 150, Output = resized }));
                Assert.Equal(300, (int)sizes["original"]["width"]);
                Assert.Equal(100, (int)sizes["resized"]["height"]);
                using (var bitmap = new Bitmap(resized))
                {
                    Assert.Equal(new Size(150, 100), bitmap.Size);
                }

                var rotated = TestFiles.NewPath(".png");
                Assert.Equal("true", App.Execute(main, "RotateImage", new { Input = image, Output = rotated, Angle = 90, Encoder = "image/png" }));
                // An angle of 90 is accepted, but 45 makes the call throw.
                Assert.Throws<TargetInvocationException>(() => App.Execute(main, "RotateImage", new { Input = image, Output = rotated, Angle = 45, Encoder = "image/png" }));

                var jpeg = TestFiles.NewPath(".jpg");
                // The source is the rotated PNG. No format is passed, yet the saved file reads
                // back as image/jpeg.
                App.Execute(main, "SaveImage", new { Source = rotated, Output = jpeg });
                var info = JObject.Parse(App.Execute(main, "GetImageInfo", new { Path = jpeg }));
                Assert.Equal("image/jpeg", (string)info["type"]);
                Assert.Equal(200, (int)info["width"]);
                // The 90 degree rotation has swapped the sides, so the 300 by 200 image is now 200
                // wide and 300 high.
                Assert.Equal(300, (int)info["height"]);
            });
        }

        [Fact]
        public void TheClipboardIsWrittenAndReadAsThePageAsks()
        {
            App.WithMain(new TestServer(), (main, server) =>
            {
                var image = TestFiles.Image(30, 20, ImageFormat.Png);
                App.Execute(main, "CopyImageToClipboard", new { Input = image });
                // Each clipboard write replaces the one before it, so the type follows the latest:
                // "image", then "filelist", then "text".
                Assert.Equal("\"image\"", App.Execute(main, "GetClipboardType"));
                Assert.Equal(new Size(30, 20), Ui.ClipboardImage().Size);

                Clipboard.SetFileDropList(new StringCollection { image });
                Assert.Equal("\"filelist\"", App.Execute(main, "GetClipboardType"));
                Assert.Equal(new[] { image }, JsonConvert.DeserializeObject<string[]>(App.Execute(main, "GetClipboardFileList")));

                Clipboard.SetText("tekst");
                Assert.Equal("\"text\"", App.Execute(main, "GetClipboardType"));
                // With text on the clipboard there is no file list, and the call returns null.
                Assert.Null(App.Execute(main, "GetClipboardFileList"));

                // A colour with a known name gives that name; any other colour comes back as the
                // same hex string.
                Assert.Equal("\"Red\"", App.Execute(main, "GetColorName", new { Color = "#FF0000" }));
                Assert.Equal("\"#123456\"", App.Execute(main, "GetColorName", new { Color = "#123456" }));
            });
        }

        [Fact]
        public void RegistryValuesAreWrittenAndReadUnderTheirKeys()
        {
            App.WithMain(new TestServer(), (main, server) =>
            {
                // Removes whatever earlier runs left under the test key; false means no error if
                // the key is missing. The subkey list below then holds only what this test writes.
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\PeldeRenApi", false);
                // Mono's registry keeps key names in lower case.
                Assert.Equal(@"HKEY_CURRENT_USER\Software\PeldeRen", Text(App.Execute(main, "GetRegistryRootCurrentUser")), ignoreCase: true);
                // The last segment, Naam, is the value name: the subkeys of PeldeRenApi come back
                // as only ["klant"].
                App.Execute(main, "SetRegistryValue", new { Key = @"HKCU\Software\PeldeRenApi\Klant\Naam", Value = "Jansen" });
                // Reading works with the long root name and forward slashes as well as with HKCU
                // and backslashes.
                Assert.Equal("\"Jansen\"", App.Execute(main, "GetRegistryValue", new { Key = "HKEY_CURRENT_USER/Software/PeldeRenApi/Klant/Naam" }));
                Assert.Equal("true", App.Execute(main, "GetRegistryKeyExists", new { Key = @"HKCU\Software\PeldeRenApi\Klant" }));
                Assert.Equal("false", App.Execute(main, "GetRegistryKeyExists", new { Key = @"HKCU\Software\PeldeRenApi\Leverancier" }));
                Assert.Equal("[\"klant\"]", App.Execute(main, "GetRegistrySubkeys", new { Key = @"HKCU\Software\PeldeRenApi" }), ignoreCase: true);
                // A key without a root part gives null.
                Assert.Null(App.Execute(main, "GetRegistryValue", new { Key = @"Software\PeldeRenApi\Klant\Naam" }));
            });
        }

        [Fact]
        public void DownloadsComeFromTheAddressOfThePage()
        {
            // The wav file is only requested, never read back, so its bytes are all zero.
            var server = new TestServer().Add("stukken/brief.txt", Encoding.UTF8.GetBytes("brief"), fileName: "brief.txt")
                .Add("stukken/logo.gif", Encoding.UTF8.GetBytes("logo")).Add("stukken/bel.wav", new byte[44]);
            App.WithMain(server, (main, _) =>
            {
                // DownloadToTemp returns the local path of the downloaded copy.
                Assert.Equal("brief", File.ReadAllText(Text(App.Execute(main, "DownloadToTemp", new { Url = "brief.txt" }))));

                var download = DownloadFile(main, "brief.txt");
                Assert.True((bool)download["ok"]);
                Assert.Equal("brief.txt", (string)download["fileName"]);
                Assert.Equal("brief", File.ReadAllText((string)download["downloadedFile"]));

                // logo.gif is downloaded to a local file whose name ends in logo.png; its content
                // stays unchanged as "logo".
                var local = Text(App.Execute(main, "EnsureLocalUrlExtension", new { Url = "logo.gif", Extension = "png" }));
                Assert.EndsWith("logo.png", local);
                Assert.Equal("logo", File.ReadAllText(local));
                var spaced = Path.Combine(TestFiles.Folder, "met spatie.txt");
                File.WriteAllText(spaced, "lokaal");
                // A file URI, whose space is encoded in AbsoluteUri, comes back as the plain local
                // path.
                Assert.Equal(spaced, Text(App.Execute(main, "EnsureLocalUrlExtension", new { Url = new System.Uri(spaced).AbsoluteUri })));

                var saved = TestFiles.NewPath(".txt");
                // The nested handler for the file dialog is set once the choice form shows, before
                // "&Save" is clicked on it. The dialog's name box starts as "brief.txt" and is
                // replaced with the target path.
                Ui.WhenShown<FormSaveExecuteFile>(choice =>
                {
                    Ui.WhenShown(dialog => dialog.Text == "Save a file", dialog =>
                    {
                        Ui.Find<ComboBox>(dialog).Single(box => box.Text == "brief.txt").Text = saved;
                        Ui.Click(dialog, "Save");
                    });
                    Ui.Click(choice, "&Save");
                });
                Assert.Equal("true", App.Execute(main, "SaveExecuteFile", new { Url = "brief.txt" }));
                Assert.Equal("brief", File.ReadAllText(saved));

                App.Execute(main, "PlaySound", new { Url = "bel.wav" });
                // Only the request is checked: the sound was fetched from the page's folder.
                Assert.Contains(server.Requests, r => r.Path == "/stukken/bel.wav");
            }, "stukken/");
        }

        [Fact]
        public void ADownloadTakesItsNameRedirectAndProxyAsTheServerAndSettingsGiveThem()
        {
            var brief = Encoding.UTF8.GetBytes("brief");
            var proxy = new TestServer(proxy: true).Add("stukken/brief.txt", brief);
            // The last entry answers with status 302 and a Location on /stukken/brief.txt, so that
            // download has to follow the redirect.
            var server = new TestServer().Add("stukken/brief.txt", brief).Add("stukken/rapport", brief, fileName: "rapport")
                .Add("stukken/verhuisd", new byte[0], status: 302, location: "/stukken/brief.txt");
            App.WithMain(server, (main, _) =>
            {
                // A download with no extension keeps the bare name "rapport".
                Assert.Equal("rapport", (string)DownloadFile(main, "rapport")["fileName"]);
                Assert.Equal("brief", File.ReadAllText((string)DownloadFile(main, "verhuisd")["downloadedFile"]));

                var local = Path.Combine(TestFiles.Folder, "lokaal.txt");
                File.WriteAllText(local, "lokaal");
                // A file URI is not copied: downloadedFile is the local path itself.
                var download = DownloadFile(main, new System.Uri(local).AbsoluteUri);
                Assert.True((bool)download["ok"]);
                Assert.Equal(local, (string)download["downloadedFile"]);

                using (proxy)
                {
                    // The settings change on the running Settings.Global and count for the next
                    // download. App.Fresh gives the next test a new Settings.Global, so they do
                    // not carry over.
                    Settings.Global.UseProxy = true;
                    Settings.Global.ProxyHost = "127.0.0.1";
                    Settings.Global.ProxyPort = new System.Uri(proxy.Url).Port;
                    // Only the proxy knows this host (Mono sends no loopback address through a proxy).
                    Assert.Equal("brief", File.ReadAllText((string)DownloadFile(main, "http://archief.example/stukken/brief.txt")["downloadedFile"]));
                    // The proxy received a GET for the file's path on that host.
                    Assert.Contains(proxy.Requests, r => r.Method == "GET" && r.Path == "/stukken/brief.txt");
                }
            }, "stukken/");
        }

        [Fact]
        public void ADownloadThatCannotBeWrittenIsShownAsAnError()
        {
            App.WithMain(new TestServer().Add("bezet.txt", Encoding.UTF8.GetBytes("bezet"), fileName: "bezet.txt"), (main, server) =>
            {
                // A folder where the download's file would go.
                var folder = Path.Combine(Settings.TempFolder, "bezet.txt");
                // A directory takes the place where the download's file would be written, so
                // writing it fails.
                Directory.CreateDirectory(folder);
                try
                {
                    string error = null;
                    // Catches the text of the message box that the failed download shows.
                    Ui.WhenMessageBox(text => error = text);
                    Assert.False((bool)DownloadFile(main, "bezet.txt")["ok"]);
                    Assert.StartsWith("An error", error);
                }
                finally
                {
                    // Removes the directory even when an assertion fails, so later tests can write
                    // bezet.txt to the temp folder.
                    Directory.Delete(folder);
                }
            });
        }

        [Fact]
        public void OpenFileHandsTheDownloadedFileToTheDesktopsProgram()
        {
            // This machine has no program to open files with: a recording xdg-open goes first on PATH.
            var opener = Path.Combine(TestFiles.Folder, System.Guid.NewGuid().ToString("N"));
            var opened = Path.Combine(opener, "geopend");
            Directory.CreateDirectory(opener);
            // The script writes its first argument, the path it was asked to open, into the file
            // "geopend".
            File.WriteAllText(Path.Combine(opener, "xdg-open"), $"#!/bin/sh\nprintf '%s' \"$1\" > {opened}\n");
            System.Diagnostics.Process.Start("chmod", $"+x {opener}/xdg-open").WaitForExit();
            var path = System.Environment.GetEnvironmentVariable("PATH");
            // Prepending the folder makes this xdg-open found before any other; the finally block
            // puts the old PATH back.
            System.Environment.SetEnvironmentVariable("PATH", opener + ":" + path);
            try
            {
                App.WithMain(new TestServer().Add("brief.txt", Encoding.UTF8.GetBytes("brief"), fileName: "brief.txt"), (main, server) =>
                {
                    Assert.Equal("true", App.Execute(main, "OpenFile", new { Url = "brief.txt" }));
                    Ui.WaitUntil(() => File.Exists(opened));
                    // "geopend" holds the path that was handed to xdg-open, and reading that path
                    // gives the downloaded content "brief".
                    Assert.Equal("brief", File.ReadAllText(File.ReadAllText(opened)));
                });
            }
            finally
            {
                System.Environment.SetEnvironmentVariable("PATH", path);
            }
        }
    }
}
