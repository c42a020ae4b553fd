using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Xunit;

namespace PeldeRen.Tests
{
    public class UploadTests
    {
        /// <summary>
        /// The main window, keeping the events that it hands to its page.
        /// </summary>
        private class PageEvents : FormMain
        {
            public readonly ConcurrentQueue<Tuple<string, object>> Fired = new ConcurrentQueue<Tuple<string, object>>();

            public PageEvents(string[] args) : base(args)
            {
            }

            public override void FireEventBackground(string name, object value)
            {
                Fired.Enqueue(Tuple.Create(name, value));
                // The base call still runs, so the page gets the event as well.
                base.FireEventBackground(name, value);
            }
        }

        /// <summary>
        /// The "event" of each end of an upload that the page was told of.
        /// </summary>
        private static string[] UploadEnds(FormMain main)
        {
            // Only "uploadProgress" events are taken. Their value must be a Dictionary<string,
            // object> with an "event" key, or the cast throws.
            return ((PageEvents)main).Fired.Where(e => e.Item1 == "uploadProgress").Select(e => (string)((System.Collections.Generic.Dictionary<string, object>)e.Item2)["event"]).ToArray();
        }

        private static string NewFile(string content)
        {
            var path = TestFiles.NewPath(".txt");
            File.WriteAllText(path, content);
            return path;
        }

        private static bool Posted(TestServer server, string path, string content)
        {
            // The body is matched with Contains because the file content arrives wrapped in the
            // posted form. The path must match exactly, including the leading slash.
            return server.Requests.Any(r => r.Method == "POST" && r.Path == "/" + path && Encoding.UTF8.GetString(r.Body).Contains(content));
        }

        [Fact]
        public void UploadAndMultiUploadPutTheFilesOnTheServer()
        {
            // Every target path is registered. An unregistered one answers 404 and fails the
            // upload.
            App.WithMain(new TestServer().Add("upload", new byte[0]).Add("eerste", new byte[0]).Add("tweede", new byte[0]), (main, server) =>
            {
                Assert.Equal("true", App.Execute(main, "Upload", new { File = NewFile("bestand-een"), Url = "upload" }));
                Assert.True(Posted(server, "upload", "bestand-een"));

                // The list is separated by "\r\n". The async test uses "\n", so both are accepted.
                Assert.Equal("true", App.Execute(main, "Upload", new { Files = NewFile("lijst-een") + "\r\n" + NewFile("lijst-twee"), Url = "upload", Title = "Uploaden" }));
                Assert.True(Posted(server, "upload", "lijst-een") && Posted(server, "upload", "lijst-twee"));

                var files = new[] { new { Path = NewFile("multi-een"), Url = "eerste" }, new { Path = NewFile("multi-twee"), Url = "tweede" } };
                Assert.Equal("true", App.Execute(main, "MultiUpload", new { Files = files }));
                Assert.True(Posted(server, "eerste", "multi-een") && Posted(server, "tweede", "multi-twee"));
            });
        }

        [Fact]
        public void AServerErrorIsShownAndAnsweredFalse()
        {
            App.WithMain(new TestServer().Add("upload", new byte[0], status: 500), (main, server) =>
            {
                string error = null;
                // The handler is registered before the call, so the box that the failing upload
                // shows is caught.
                Ui.WhenMessageBox(text => error = text);
                Assert.Equal("false", App.Execute(main, "Upload", new { File = NewFile("inhoud"), Url = "upload" }));
                Assert.Contains("500", error);
            });
        }

        [Fact]
        public void AMissingFileIsNotFound()
        {
            App.WithMain(new TestServer(), (main, server) =>
            {
                var missing = TestFiles.NewPath(".txt");
                var thrown = Assert.Throws<TargetInvocationException>(() => App.Execute(main, "Upload", new { File = missing, Url = "upload" }));
                // The error arrives wrapped, so the message is read from the inner exception.
                Assert.Equal(missing + " is not found", thrown.InnerException.Message);
            });
        }

        [Fact]
        public void AnAsyncUploadGoesOnInTheBackgroundAndReportsToThePage()
        {
            App.WithMain(new TestServer().Add("upload", new byte[0]), (main, server) =>
            {
                LogSink.Start();
                Assert.Equal("true", App.Execute(main, "Upload", new { File = NewFile("op-de-achtergrond"), Url = "upload", Async = true }));
                // A null WebClient marks the background upload as finished.
                Ui.WaitUntil(() => main.WebClient == null);
                Assert.True(Posted(server, "upload", "op-de-achtergrond"));
                Assert.Contains(LogSink.Messages, m => m.Contains("Fire background event") && m.Contains("uploadProgress"));
            });
        }

        [Fact]
        public void AnAsyncUploadTakesTheListGivenAndReportsAFailure()
        {
            App.WithMain(new TestServer().Add("upload", new byte[0]).Add("fout", new byte[0], status: 500), (main, server) =>
            {
                Assert.Equal("true", App.Execute(main, "Upload", new { Files = NewFile("async-een") + "\n" + NewFile("async-twee"), Url = "upload", Async = true }));
                // Waits for both ends before checking the server.
                Ui.WaitUntil(() => UploadEnds(main).Length == 2);
                Assert.True(Posted(server, "upload", "async-een") && Posted(server, "upload", "async-twee"));

                // A missing file in the list throws at once and adds no upload end. The count goes
                // from 2 to 3 only through the next upload.
                Assert.Throws<TargetInvocationException>(() => App.Execute(main, "Upload", new { Files = TestFiles.NewPath(".txt"), Url = "upload", Async = true }));
                Assert.Equal("true", App.Execute(main, "Upload", new { File = NewFile("naar-een-fout"), Url = "fout", Async = true }));
                Ui.WaitUntil(() => UploadEnds(main).Length == 3);
                Assert.Equal(new[] { "complete", "complete", "error" }, UploadEnds(main));
            }, create: args => new PageEvents(args));
        }
    }
}
