using System.Windows.Forms;
using Xunit;
using Xunit.Abstractions;

namespace PeldeRen.Tests
{
    public class SmokeTests
    {
        private readonly ITestOutputHelper _output;
        public SmokeTests(ITestOutputHelper output) { _output = output; }

        [Fact]
        public void Runs()
        {
            Ui.Run(() =>
            {
                var main = new FormMain(new[] { "/URL=http://127.0.0.1:8080/" });
                main.Show();
                try { Ui.WaitUntil(() => main.GetUrl() != null, 5000); } catch { }
                _output.WriteLine("url " + main.GetUrl() + " wb.Url " + main.controlWebbrowser.webBrowser.Url + " doc " + (main.controlWebbrowser.webBrowser.Document != null) + " text " + main.Text + " state " + main.controlWebbrowser.webBrowser.ReadyState);
                main.Close();
            });
        }
    }
}
