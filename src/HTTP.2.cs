/*
 * Downloads a file over HTTP to local disk, either blocking through the static downloadFile or on
 * a BackgroundWorker through downloadFileAsync, which reports through the three events. Both paths
 * first send a HEAD request to learn the file name, then stream the body with WebClient in 10 KB
 * chunks into a FileStream. The static path writes to a given or temporary path and returns a
 * DownloadInfo. The async path always writes to a temporary file and hands progress, completion or
 * cancellation, and errors to the event handlers. Proxy use comes from Settings.Global.
 */
using System;
using System.Net;
using System.IO;
using System.ComponentModel;

namespace PeldeRen
{
    class HTTP
    {
        public delegate void onDownloadDoneHandler(object sender, EventArgs e, DownloadInfo info);        
        public delegate void onDownloadProgressHandler(object sender, EventArgs e, DownloadInfo info);
        /// <summary>
        /// Error handlers always receive a WebException; the async path wraps any other failure in
        /// one, with the original as inner exception.
        /// </summary>
        public delegate void onDownloadErrorHandler(object sender, EventArgs e, WebException err);

        /// <summary>
        /// In the async path these events are raised from DoWork, which runs on a pool thread, so
        /// UI handlers must marshal back to their own thread.
        /// </summary>
        public event onDownloadProgressHandler onDownloadProgress = null;
        public event onDownloadDoneHandler onDownloadDone = null;
        public event onDownloadErrorHandler onDownloadError = null;

        /// <summary>
        /// One worker per instance, so each HTTP object runs at most one async download at a time.
        /// </summary>
        private BackgroundWorker m_BackgroundWorker;

        /// <summary>
        /// Snapshot of a download; the defaults (busy, not complete, sizes -1) describe one that
        /// has not finished.
        /// </summary>
        public class DownloadInfo
        {
            public double progressPercentage = 0;
            public bool busy = true;
            public bool complete = false;
            public bool canceled = false;
            public string file = "";
            public string fileName = "";
            /// <summary>
            /// -1 means the total size is unknown; finished downloads replace it with the bytes
            /// actually received.
            /// </summary>
            public long size = -1;
            public long sizeDownloaded = -1;
            public string contentType = "";
            public Uri uri = null;
            public TimeSpan duration = new TimeSpan(0);
            /// <summary>
            /// Set only in progress events, where it is the shared read buffer, overwritten by the
            /// next read; only the latest chunk's bytes in it are fresh.
            /// </summary>
            public byte[] fileContent = null;
        }
        public HTTP()
        {
            m_BackgroundWorker = new BackgroundWorker();
            m_BackgroundWorker.WorkerSupportsCancellation = true;
            // Only DoWork is wired; progress and completion go through this class's own events,
            // not the worker's.
            m_BackgroundWorker.DoWork += this.m_BackgroundWorker_DoWork;
        }
        public bool isBusy
        {
            get
            {
                return m_BackgroundWorker.IsBusy;
            }
        }
        /// <summary>
        /// Example: "attachment; filename=\"a.txt\"" splits into "attachment" and "
        /// filename=\"a.txt\"", giving "\"a.txt\"" and then a.txt once the quotes are trimmed.
        /// </summary>
        static public string getFileNameFromResponseHeader(string szHeader)
        {
            string szFilename="";
            if (szHeader != null)
            {
                
                string[] pairs = szHeader.Split(';');
                if (pairs != null)
                {
                    // Only the second segment is examined, so a filename given in a later segment
                    // yields "".
                    if (pairs.Length >= 2)
                    {
                        if (pairs[0].Trim().ToLower() == "attachment" || pairs[0].Trim().ToLower() == "inline")
                        {
                                string szKeyValue = pairs[1].Trim();
                                // IndexOf must be 0, so "filename*=" or any other leading
                                // parameter does not match.
                                if (szKeyValue.ToLower().IndexOf("filename=") == 0)
                                {
                                    szFilename  = szKeyValue.Substring("filename=".Length);
                                }
                        }
                    }
                }
            }
            szFilename = szFilename.Trim(new Char[] { '"' }); // remove leading/training quotes
            return szFilename;
        }
        /// <summary>
        /// Order of precedence: the custom header wins, then Content-Disposition, then the last
        /// part of the URL path. The path is used when Content-Disposition is missing or gives
        /// no file name.
        /// </summary>
        static public string getFileNameFromResponse(HttpWebResponse response)
        {
            string szFilename = "";
            var szX_HybidSaaSHeader = response.Headers.Get("X-Hybid-SaaS-Filename");
            if (szX_HybidSaaSHeader != null)
            {
                return FileSystem.safeFilename(szX_HybidSaaSHeader);
            }
            var szContentDisposition = response.Headers.Get("Content-Disposition");
            if (szContentDisposition != null)
            {
                // Same parsing as getFileNameFromResponseHeader, but surrounding quotes are not
                // trimmed here, so removing them is left to safeFilename.
                string[] pairs = szContentDisposition.Split(';');
                if (pairs != null)
                {
                    if (pairs.Length >= 2)
                    {
                        if (pairs[0].Trim().ToLower() == "attachment" || pairs[0].Trim().ToLower() == "inline")
                        {
                                string szKeyValue = pairs[1].Trim();
                                if (szKeyValue.ToLower().IndexOf("filename=") == 0)
                                {
                                    szFilename  = szKeyValue.Substring("filename=".Length);
                                }
                        }
                    }
                }
            }
            if (szFilename == "")
            {
                // ResponseUri is the address that actually answered, so after redirects the name
                // comes from the final URL.
                FileSystem.FileInfo info = new FileSystem.FileInfo(response.ResponseUri.LocalPath);
                szFilename = info.filename;
            }
            return FileSystem.safeFilename(szFilename);
        }

        public static DownloadInfo downloadFile(Uri url, bool bToTemp)
        {
            // Passes an empty target path, which makes the overload below pick a temporary file
            // named after the server's file name.
            return downloadFile(url, "");
        }
        public static DownloadInfo downloadFile(Uri url, string szDownloadFile)
        {
            TimeSpan NETWORK_TIMEOUT = TimeSpan.FromMinutes(30);

            DateTime dtStarted = DateTime.Now;

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            // 30 minutes is 1,800,000 ms; the timeout and proxy set on this request apply to the
            // HEAD call only, as the WebClient below is set up on its own.
            request.Timeout = (int)NETWORK_TIMEOUT.TotalMilliseconds;
            if (Settings.Global.UseProxy)
            {
                if (Settings.Global.UseSystemProxy)
                {
                    IWebProxy defaultProxy = WebRequest.DefaultWebProxy;
                    defaultProxy.Credentials = CredentialCache.DefaultCredentials;
                    request.Proxy = defaultProxy;
                }
                else
                {
                    // The WebProxy constructor can throw on a bad host; the user is warned and
                    // shown the Proxy tab of the settings, and the download then continues with
                    // the request's proxy left unchanged.
                    try
                    {
                        request.Proxy = new WebProxy(Settings.Global.ProxyHost, Settings.Global.ProxyPort)
                        {
                            Credentials = CredentialCache.DefaultCredentials
                        };
                    }
                    catch (Exception e)
                    {
                        // Can not parse proxy settings
                        System.Windows.Forms.MessageBox.Show(String.Format("De proxy instellingen zijn niet juist: {0}", e.Message), "Waarschuwing", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                        // Show settings dialog
                        using (FormSettings SettingsDialog = new FormSettings())
                        {
                            SettingsDialog.ShowTab = FormSettings.Tab.Proxy;
                            SettingsDialog.ShowDialog();
                        }
                    }
                }
            }

            // HEAD fetches only headers, giving the file name and size before any body is
            // transferred.
            request.Method = "HEAD";
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            response.Close();
            string szFilename = getFileNameFromResponse(response);
            if (szDownloadFile  == "")
            {
                szDownloadFile  = FileSystem.getTempFileUsingFilename(szFilename);
            }
            Int64 iFileSize = response.ContentLength;
            // A "dynamic" size header forces the size to unknown; ContentLength itself is -1 when
            // the server sends no length.
            if (response.Headers["X-Hybid-SaaS-Content-Size"] == "dynamic")
            {
                iFileSize = -1;
            }

            Int64 iFreeSpace = FileSystem.getFreeSpace(szDownloadFile);
            // With an unknown size of -1 this check always passes, so the download starts without
            // a space check.
            if (iFileSize > iFreeSpace)
            {
                throw new Exception("There is not enough free-space to download this file");
            }
            // Existing files are never overwritten; the caller must pick a new path or remove the
            // old file.
            if (FileSystem.exists(szDownloadFile))
            {
                throw new Exception("File '" + szDownloadFile + "' already exists");
            }
            FileSystem.ensureDirectory(FileSystem.getFolderName(szDownloadFile));


            Int64 iDownloadSize = 0;
            int bufferSize = 1024 * 10; // 10Kb             
            // The body is fetched by a second, separate GET request to the same URL.
            using (WebClient client = new WebClient())
            {
                using (Stream inputStream = client.OpenRead(url))
                {
                    using (Stream outputStream = new FileStream(szDownloadFile, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        int readed = 0;
                        byte[] buffer = new byte[bufferSize];
                        while ((readed = inputStream.Read(buffer, 0, bufferSize)) > 0)
                        {
                            outputStream.Write(buffer, 0, readed);
                            iDownloadSize = iDownloadSize + readed;
                        }
                        outputStream.Close();
                    }
                    inputStream.Close();
                }
            }

            DownloadInfo info = new DownloadInfo();
            info.uri = url;
            info.contentType = response.ContentType;
            info.fileName = szFilename;
            info.duration = DateTime.Now.Subtract(dtStarted);
            info.busy = false;
            info.size = iFileSize;
            info.canceled = false;
            // With no size known up front, the byte count actually read becomes the size.
            if (info.size == -1)
            {
                info.size = iDownloadSize;
            }
            info.sizeDownloaded = iDownloadSize;
            info.file = szDownloadFile;

            info.progressPercentage = 100;
            info.complete = true;
            return info;
        }

        /// <summary>
        /// Returns false instead of queuing when a download is running; results arrive only through
        /// the events.
        /// </summary>
        public bool downloadFileAsync(Uri fileToDownload)
        {
            if (m_BackgroundWorker.IsBusy)
            {
                return false;
            }
            m_BackgroundWorker.RunWorkerAsync(fileToDownload);
            return true;
        }
        /// <summary>
        /// Without a subscriber the error is logged to the console and rethrown, so failures are
        /// not silently dropped.
        /// </summary>
        void downloadError(WebException error)
        {
            if (this.onDownloadError == null)
            {
                Console.WriteLine("Exception: " + error.Message);
                throw error;
            }
            EventArgs e = new EventArgs();
            this.onDownloadError(this, e, error);
        }
        void downloadDone(DownloadInfo info)
        {
            if (this.onDownloadDone == null)
            {
                return;
            }
            EventArgs e = new EventArgs();
            this.onDownloadDone(this,e, info);
        }
        void downloadProgress(DownloadInfo info)
        {
            if (this.onDownloadProgress == null)
            {
                return;
            }
            EventArgs e = new EventArgs();
            this.onDownloadProgress(this, e, info);
        }
        /// <summary>
        /// Cancellation is cooperative: DoWork notices it after the next chunk is read, then stops.
        /// </summary>
        public void CancelAsync()
        {
            m_BackgroundWorker.CancelAsync();
        }

        /// <summary>
        /// Runs on the worker thread: HEAD for name and redirect, then GET streamed into a
        /// temporary file, raising progress for each chunk and done for completion or cancel.
        /// </summary>
        private void m_BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            Uri fileToDownload = (Uri)e.Argument;

            DateTime dtStarted = DateTime.Now;
            bool bCanceled = false;

            string szFilename = "";
            string szCurrentFile = "";
            string szContentType = "";
            Int64 iFileSize = -1;
            Int64 iDownloadSize = 0;
            int bufferSize = 1024 * 10; // 10Kb     

            try
            {
                // Only WebException is caught around this HEAD step; other exceptions here leave
                // DoWork without raising any event.
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(fileToDownload);
                if (Settings.Global.UseProxy)
                {
                    if (Settings.Global.UseSystemProxy)
                    {
                        IWebProxy defaultProxy = WebRequest.DefaultWebProxy;
                        defaultProxy.Credentials = CredentialCache.DefaultCredentials;
                        request.Proxy = defaultProxy;
                    }
                    else
                    {
                        request.Proxy = new WebProxy(Settings.Global.ProxyHost, Settings.Global.ProxyPort)
                        {
                            Credentials = CredentialCache.DefaultCredentials
                        };
                    }
                }

                request.Method = "HEAD";
                // Redirects are not followed automatically so the Location header can be read;
                // only this one hop is resolved, and the GET below follows any further ones
                // itself.
                request.AllowAutoRedirect = false;
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                response.Close();
                szFilename = getFileNameFromResponse(response);
                if (response.Headers["Location"] != null) // we have to follow it now
                {
                    // The two-argument Uri constructor resolves a relative Location against the
                    // original address.
                    fileToDownload = new Uri(fileToDownload, response.Headers["Location"]);
                }
            }
            catch (WebException error)
            {
                this.downloadError(error);
                return;
            }

            using (WebClient client = new WebClient())
            {
                try
                {
                    using (Stream inputStream = client.OpenRead(fileToDownload))
                    {
                        if (client.ResponseHeaders["Content-Type"] != null)
                        {
                            szContentType = client.ResponseHeaders["Content-Type"];
                        }
                        // The filename header on the GET response overrides the name found by
                        // HEAD, because it is the response that actually carries the body.
                        string szX_HybidSaaSHeader = client.ResponseHeaders["X-Hybid-SaaS-Filename"];
                        if (szX_HybidSaaSHeader != null)
                        {
                            szFilename = FileSystem.safeFilename(szX_HybidSaaSHeader);
                        }
                        // The async path always saves to a temporary file; the caller gets its
                        // path in the done event's info.file.
                        szCurrentFile = FileSystem.getTempFileUsingFilename(szFilename);
                        if (client.ResponseHeaders["Content-Length"] != null)
                        {
                            Int64 iLength = 0;
                            // An unparsable or non-positive length leaves the size at -1
                            // (unknown), e.g. "0" keeps -1.
                            Int64.TryParse(client.ResponseHeaders["Content-Length"], out iLength);
                            if (iLength > 0)
                            {
                                iFileSize = iLength;
                            }

                            // The free-space check only runs when a Content-Length header is
                            // present.
                            Int64 iFreeSpace = FileSystem.getFreeSpace(szCurrentFile);
                            if (iFileSize > iFreeSpace)
                            {
                                throw new Exception("There is not enough free-space to download this file");
                            }
                        }

                        using (Stream outputStream = new FileStream(szCurrentFile, FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            int readed = 0;
                            byte[] buffer = new byte[bufferSize];
                            while ((readed = inputStream.Read(buffer, 0, bufferSize)) > 0)
                            {
                                // Checked after a read but before writing, so the chunk just read
                                // is discarded on cancel.
                                if (this.m_BackgroundWorker.CancellationPending)
                                {
                                    bCanceled = true;
                                    break;
                                }
                                outputStream.Write(buffer, 0, readed);
                                iDownloadSize = iDownloadSize + readed;

                                double fDownloaded = System.Convert.ToDouble(iDownloadSize);
                                double fTotal = System.Convert.ToDouble(iFileSize);
                                // Example: 20480 of 102400 bytes gives 20. With an unknown size of
                                // -1, 20480 / -1 * 100 is negative and is clamped to 0, so
                                // progress stays 0 until done.
                                double fPercentage = fDownloaded / fTotal * 100;
                                if (fPercentage < 0)
                                {
                                    fPercentage = 0;
                                }

                                DownloadInfo info = new DownloadInfo();
                                info.size = iFileSize;
                                info.sizeDownloaded = iDownloadSize;
                                info.file = szCurrentFile;
                                info.fileName = szFilename;
                                info.uri = fileToDownload;
                                info.contentType = szContentType;
                                info.duration = DateTime.Now.Subtract(dtStarted);
                                info.progressPercentage = fPercentage;
                                info.fileContent = buffer;
                                this.downloadProgress(info);
                            }
                            outputStream.Close();
                        }
                        inputStream.Close();
                    }
                }
                catch (Exception error)
                {
                    // The partial file is removed before reporting the error, so a failed download
                    // leaves no file behind.
                    FileSystem.deleteFile(szCurrentFile);
                    this.downloadError(error as WebException ?? new WebException(error.Message, error));
                    return;
                }
            }
            

            DownloadInfo returnInfo = new DownloadInfo();

            returnInfo.uri = fileToDownload;
            returnInfo.contentType = szContentType;
            returnInfo.fileName = szFilename;
            returnInfo.duration = DateTime.Now.Subtract(dtStarted);
            returnInfo.busy = false;
            returnInfo.size = iFileSize;

            // A canceled result keeps complete false, sizeDownloaded -1 and file "" from the
            // defaults, and its partial file is removed.
            if (bCanceled) // Is download Canceled by the user
            {
                returnInfo.canceled = bCanceled;

                // Delete the (incomplete) file
                FileSystem.deleteFile(szCurrentFile);
            }
            else
            {
                // iFileSize can be unknown
                if (returnInfo.size == -1)
                {
                    returnInfo.size = iDownloadSize;
                }
                returnInfo.sizeDownloaded = iDownloadSize;
                returnInfo.file = szCurrentFile;

                returnInfo.progressPercentage = 100;
                returnInfo.complete = true;


            }
            // Done fires for both a completed and a canceled download; handlers tell them apart by
            // canceled or complete.
            this.downloadDone(returnInfo);
        }
    }
}
