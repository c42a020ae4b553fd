/*
 * Drives the printing page calls against the PDF printers and checks each job by the pages of the
 * PDF files that appear in the output folder. PrintedPages is the common wrapper: it snapshots the
 * folder, runs the call, waits for the expected number of new files and returns each file's page
 * count. Tests then compare these counts with the pages of the documents they served. The other
 * tests cover choosing the default printer and the messages shown when Excel or Word cannot be
 * opened.
 */
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace PeldeRen.Tests
{
    /// <summary>
    /// Printing under Mono goes to CUPS: the printers PDF and PDF2 (cups-pdf) write each job as a
    /// PDF file in ~/PDF, whose pages are counted here.
    /// </summary>
    public class PrintingTests
    {
        /// <summary>
        /// Default printer for every job here; the other test printer, PDF2, is used only when
        /// switching the default.
        /// </summary>
        private const string Printer = "PDF";

        private static readonly string Output = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "PDF");

        /// <summary>
        /// The page counts of the jobs that the action printed.
        /// </summary>
        private static int[] PrintedPages(int jobs, Action print)
        {
            Directory.CreateDirectory(Output);
            // Only files missing from this snapshot are counted, so older output in the folder
            // does no harm.
            var before = Directory.GetFiles(Output);
            print();
            string[] printed = null;
            // printed is assigned inside the condition, so the list kept is the one from the poll
            // that met it; it may hold more than jobs files if more turned up.
            Ui.WaitUntil(() => (printed = Directory.GetFiles(Output).Except(before).ToArray()).Length >= jobs, 60000);
            return printed.Select(file =>
            {
                byte[] pdf = null;
                // A PDF can appear before it is fully written, so each file is read until it
                // parses with at least one page and its length matches the file's length at that
                // moment.
                Ui.WaitUntil(() => TestFiles.PageCount(pdf = File.ReadAllBytes(file)) > 0 && pdf.Length == new FileInfo(file).Length);
                return TestFiles.PageCount(pdf);
            }).ToArray();
        }

        [Fact]
        public void PrintPdfPrintsEveryPageOfAPdfAndOfAPdfList()
        {
            // Two inline PDFs of 1 and 3 pages, so the list call must print two jobs with those
            // counts.
            var list = $"<pdf-list><pdf>{System.Convert.ToBase64String(TestFiles.Pdf(1))}</pdf><pdf>{System.Convert.ToBase64String(TestFiles.Pdf(3))}</pdf></pdf-list>";
            using (var server = new TestServer().Add("factuur.pdf", TestFiles.Pdf(2), "application/pdf", fileName: "factuur.pdf")
                       .Add("lijst.xml", System.Text.Encoding.UTF8.GetBytes(list), "text/xml"))
            {
                Ui.Run(() =>
                {
                    var main = App.StartOn(server.Url);
                    try
                    {
                        // The served 2-page PDF, named by its full URL, must come out as one job
                        // of 2 pages.
                        Assert.Equal(new[] { 2 }, PrintedPages(1, () => App.Execute(main, "PrintPdf", new { File = server.Url + "factuur.pdf", PrinterName = Printer })));
                        // The counts are sorted before comparing, because the order in which the
                        // two files are listed is not fixed.
                        Assert.Equal(new[] { 1, 3 }, PrintedPages(2, () => App.Execute(main, "PrintPdf", new { DownloadPdfList = "lijst.xml", PrinterName = Printer })).OrderBy(p => p));
                    }
                    finally
                    {
                        App.Close(main);
                    }
                });
            }
        }

        [Fact]
        public void ImagesArePrintedAlsoAsLabelsAndAsFiles()
        {
            // A 300 by 200 PNG, printed directly and also as the one base64 entry of the labels
            // file.
            var image = TestFiles.Image(300, 200, ImageFormat.Png);
            var labels = $"<files><file>{System.Convert.ToBase64String(File.ReadAllBytes(image))}</file></files>";
            App.WithMain(new TestServer().Add("labels.xml", System.Text.Encoding.UTF8.GetBytes(labels), "text/xml"), (main, server) =>
            {
                Assert.Equal(new[] { 1 }, PrintedPages(1, () => App.Execute(main, "PrintImage", new { File = image, PrinterName = Printer })));
                Assert.Equal(new[] { 1 }, PrintedPages(1, () => App.Execute(main, "PrintImageLabel", new { FileList = "labels.xml", PrinterName = Printer, Width = 400, Height = 200 })));
                // The assertion on the ok field runs inside the action, before the wait; for
                // PrintFile only the arrival of one job is checked, not its page count.
                PrintedPages(1, () => Assert.True((bool)JObject.Parse(App.Execute(main, "PrintFile", new { FileName = image, PrinterName = Printer }))["ok"]));
            });
        }

        [Fact]
        public void TheDefaultPrinterIsSetAndTheInstalledPrintersListed()
        {
            App.WithMain(new TestServer(), (main, server) =>
            {
                var printers = JObject.Parse(App.Execute(main, "GetPrinterList"));
                // PDF2 has to be installed for the switch below to mean anything.
                Assert.Contains("PDF2", printers["printers"].Values<string>());
                App.Execute(main, "SetDefaultPrinter", new { PrinterName = "PDF2" });
                Assert.Equal("\"PDF2\"", App.Execute(main, "GetCurrentPrinter"));
                // The default goes back to PDF so that later jobs print where PrintedPages looks.
                App.Execute(main, "SetDefaultPrinter", new { PrinterName = Printer });
                Assert.Equal("\"PDF\"", App.Execute(main, "GetCurrentPrinter"));
            });
        }

        [Fact]
        public void PrintWordInTheBackgroundPrintsAListOfPdfs()
        {
            App.WithMain(new TestServer().Add("brief.pdf", TestFiles.Pdf(2), "application/pdf", fileName: "brief.pdf"), (main, server) =>
            {
                // The URL list is itself a JSON string inside the request; its Printer property
                // takes its name and its value, PDF, from the constant.
                var urls = JsonConvert.SerializeObject(new[] { new { Url = server.Url + "brief.pdf", Printer, Print = 1, Format = "pdf" } });
                Assert.Equal(new[] { 2 }, PrintedPages(1, () => App.Execute(main, "PrintWord", new { Background = true, Urls = urls })));
            });
        }

        [Fact]
        public void WithoutOfficeWordAndExcelSaySo()
        {
            App.WithMain(new TestServer(), (main, server) =>
            {
                string message = null;
                Ui.WhenMessageBox(text => message = text);
                App.Execute(main, "PrintExcel", new { File = TestFiles.NewPath(".xlsx"), Print = 1 });
                // These exact texts are what the program shows when Excel or Word cannot be
                // started.
                Assert.Equal("Er is een probleem met het openen van Microsoft Excel", message);
                // A handler is registered again before the Word call, which shows its own message
                // box.
                Ui.WhenMessageBox(text => message = text);
                App.Execute(main, "OpenWord", new { File = TestFiles.NewPath(".docx") });
                Assert.Equal("Could not open Microsoft Word", message);
            });
        }
    }
}
