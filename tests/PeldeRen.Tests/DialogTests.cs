/*
 * Tests of dialogs that the page API opens, each on a fresh main window. Ui.WhenShown sets a
 * handler before the App.Execute call that shows the dialog. The handler works the dialog as a
 * user would, and the call's JSON result is checked afterwards.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json;
using PeldeRen.Packages;
using Xunit;

namespace PeldeRen.Tests
{
    /// <summary>
    /// The colour picker, the folder dialog and the screenshot for support.
    /// </summary>
    public class DialogTests
    {
        [Fact]
        public void AClickedSwatchIsTheChosenColourAndEscapeChoosesNone()
        {
            App.WithMain(new TestServer(), (main, server) =>
            {
                // The swatch is found by its back colour in HTML notation; the picker then returns
                // that colour as a JSON string.
                Ui.WhenShown<ColorPanel>(panel => Ui.Find<Button>(panel).First(b => ColorTranslator.ToHtml(b.BackColor) == "#993300").PerformClick());
                Assert.Equal("\"#993300\"", App.Execute(main, "ShowColorPicker", new { Left = 10, Top = 10 }));

                Ui.WhenShown<ColorPanel>(panel => panel.Close());
                // Closing the panel without clicking a swatch makes the call return null rather
                // than a JSON string.
                Assert.Null(App.Execute(main, "ShowColorPicker", new { Left = 10, Top = 10 }));
            });
        }

        [Fact]
        public void ATypedPathComesBackFromBrowseFolderDialog()
        {
            App.WithMain(new TestServer(), (main, server) =>
            {
                var folder = Path.Combine(TestFiles.Folder, "gekozen");
                Ui.WhenShown<FolderBrowserDialogEx>(dialog =>
                {
                    Assert.Equal("Kies een map", Ui.Find<Label>(dialog).Single().Text);
                    Ui.Find<TextBox>(dialog).Single().Text = folder;
                    // The label shows the Title passed in, and the typed path is what the call
                    // returns.
                    Ui.Click(dialog, "OK");
                });
                Assert.Equal(folder, JsonConvert.DeserializeObject<string>(App.Execute(main, "BrowseFolderDialog", new { Title = "Kies een map", InitialFolder = TestFiles.Folder })));
            });
        }

        [Fact]
        public void TheScreenshotOfTheTrayMenuIsOnTheClipboard()
        {
            App.WithMain(new TestServer(), (main, server) =>
            {
                Clipboard.Clear();
                App.ClickMenu(main, "Maak screenshot");
                Assert.True(Clipboard.ContainsImage());
                // The image on the clipboard has the size of the primary screen's bounds.
                Assert.Equal(Screen.PrimaryScreen.Bounds.Size, Ui.ClipboardImage().Size);
            });
        }
    }
}
