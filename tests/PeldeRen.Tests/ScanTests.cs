/*
 * Tests scanning through the Scan page call, which returns a JSON array of image file paths.
 * Before each scan a handler is registered for the source dialog that picks flatbed or feeder and
 * sets whether to remember the choice.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json;
using Xunit;

namespace PeldeRen.Tests
{
    /// <summary>
    /// Scanning with the simulated WIA scanner: a flatbed, and a feeder holding three pages.
    /// </summary>
    public class ScanTests
    {
        private static void ChooseSource(string button, bool remember)
        {
            Ui.WhenShown<FormSelectScannerSource>(dialog =>
            {
                Ui.Find<CheckBox>(dialog).Single().Checked = remember;
                Ui.Click(dialog, button);
            });
        }

        private static string[] Scan(FormMain main, int dpi)
        {
            return JsonConvert.DeserializeObject<string[]>(App.Execute(main, "Scan", new { Dpi = dpi }));
        }

        [Fact]
        public void TheFlatbedScansOnePageAtTheResolutionAsked()
        {
            App.WithMain(new TestServer(), (main, server) =>
            {
                ChooseSource("Flatbed scanner", false);
                var pages = Scan(main, 50);
                using (var page = new Bitmap(pages.Single()))
                {
                    // At 50 dpi the page must measure 8.25 by 11.65 inches in pixels: 412.5 and
                    // 582.5 truncate to 412 by 582.
                    Assert.Equal(new Size((int)(8.25 * 50), (int)(11.65 * 50)), page.Size);
                    Assert.Equal(System.Drawing.Imaging.ImageFormat.Jpeg, page.RawFormat);
                }
            });
        }

        [Fact]
        public void TheFeederScansEveryPageAndARememberedChoiceIsNotAskedAgain()
        {
            App.WithMain(new TestServer(), (main, server) =>
            {
                ChooseSource("Automatisch document invoer (ADF)", true);
                // Choosing the feeder with remember checked yields all three pages and stores the
                // source in the settings.
                Assert.Equal(3, Scan(main, 30).Length);
                Assert.Equal(FormSelectScannerSource.ScanSources.AutomaticDocumentFeeder, Settings.Global.RememberScanSource);
                // No handler is registered for this second scan, so it gets through only if the
                // remembered source keeps the dialog from being shown.
                Assert.Equal(3, Scan(main, 30).Length);
            });
        }
    }
}
