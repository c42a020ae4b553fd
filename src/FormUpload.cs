/*
 * Uploads the files one at a time. Shown calls UploadNext, and each completion of the shared
 * WebClient moves _index on and calls UploadNext again. The call that finds no file left sets
 * UploadOk and closes the window.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Net;
using System.Windows.Forms;

namespace PeldeRen
{
    /// <summary>
    /// Posts each file of FileList in turn, to its own Url or else to Uri, showing which file and
    /// how far, and closes when done. UploadOk is true only when every file went up; a failed
    /// upload shows its error and ends the dialog.
    /// </summary>
    public class FormUpload : Form
    {
        public class FileUploadInfo
        {
            public FileUploadInfo(string path)
            {
                Path = path;
            }

            public string Path { get; }

            public Uri Url { get; set; }
        }

        public List<FileUploadInfo> FileList { get; set; } = new List<FileUploadInfo>();

        public Uri Uri { get; set; }

        public string FileNameDisplay { get; set; }

        public bool UploadOk { get; private set; }

        /// <summary>
        /// A single WebClient serves every file, so only one upload runs at a time; it is disposed
        /// along with the form.
        /// </summary>
        private readonly WebClient _webClient = new WebClient();
        /// <summary>
        /// Position in FileList of the file being sent; when it equals FileList.Count, all files
        /// are done.
        /// </summary>
        private int _index;
        private Label labelFile;
        private ProgressBar progressBar;

        public FormUpload()
        {
            InitializeComponent();
            // Shows the percentage of the current file only; for example, 300 of 1200 bytes gives
            // 25. It shows 0 while the total is unknown.
            _webClient.UploadProgressChanged += (sender, e) => progressBar.Value = e.TotalBytesToSend > 0 ? (int)(e.BytesSent * 100 / e.TotalBytesToSend) : 0;
            _webClient.UploadFileCompleted += WebClient_UploadFileCompleted;
        }

        private void UploadNext()
        {
            // An empty FileList ends at once, with UploadOk true.
            if (_index == FileList.Count)
            {
                UploadOk = true;
                Close();
                return;
            }

            var file = FileList[_index];
            // When FileNameDisplay is set it replaces every file name; the third of five files
            // shows "name (3 van 5)".
            labelFile.Text = $"{FileNameDisplay ?? System.IO.Path.GetFileName(file.Path)} ({_index + 1} van {FileList.Count})";
            progressBar.Value = 0;
            // This call returns at once, and WebClient_UploadFileCompleted carries the chain on
            // when the file is done.
            _webClient.UploadFileAsync(file.Url ?? Uri, "POST", file.Path);
        }

        private void WebClient_UploadFileCompleted(object sender, UploadFileCompletedEventArgs e)
        {
            // UploadOk stays false, and no file after the failed one is sent.
            if (e.Error != null)
            {
                MessageBox.Show(this, e.Error.Message, "Fout bij uploaden", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Close();
                return;
            }

            _index++;
            UploadNext();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _webClient.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            labelFile = new Label { Name = "labelFile", Location = new Point(12, 12), Size = new Size(360, 16), AutoEllipsis = true };
            progressBar = new ProgressBar { Name = "progressBar", Location = new Point(12, 36), Size = new Size(360, 16) };
            Controls.Add(labelFile);
            Controls.Add(progressBar);
            ClientSize = new Size(384, 64);
            ControlBox = false;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Bestanden uploaden";
            Shown += (sender, e) => UploadNext();
        }
    }
}
