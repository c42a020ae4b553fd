/*
 * Downloads a file over HTTP to local disk, either synchronously through DownloadFile or on a
 * BackgroundWorker through DownloadFileAsync. Both paths apply the proxy choice from
 * Settings.Global, send a HEAD request to learn the file name through GetFileNameFromResponse,
 * then stream the body in 10 KB chunks into a FileStream. The async path reports through three
 * events: progress per chunk, done at the end (also after a cancel), and error on failure. The
 * worker is the only state shared between calls, and a second async start is refused while one
 * runs. DownloadInfo is the record both paths fill in.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;

namespace PeldeRen
{
	internal class Http
	{
		public delegate void OnDownloadDoneHandler(object sender, EventArgs e, DownloadInfo info);
		public delegate void OnDownloadErrorHandler(object sender, EventArgs e, WebException err);
		public delegate void OnDownloadProgressHandler(object sender, EventArgs e, DownloadInfo info);

		/// <summary>
		/// Size and SizeDownloaded start at -1, meaning unknown; finished results replace an
		/// unknown Size with the number of bytes actually written.
		/// </summary>
		public class DownloadInfo
		{
			public bool Busy = true;

			public bool Canceled;

			public bool Complete;

			public string ContentType = "";

			public TimeSpan Duration = TimeSpan.Zero;

			public string File = "";

			public byte[] FileContent;

			public string FileName = "";

			public double ProgressPercentage;

			public long Size = -1L;

			public long SizeDownloaded = -1L;

			public Uri Uri;
		}

		/// <summary>
		/// One worker per instance, shared by DownloadFileAsync, CancelAsync and the DoWork
		/// handler, so one instance runs at most one async download at a time.
		/// </summary>
		private readonly BackgroundWorker _mBackgroundWorker;

		public Http()
		{
			_mBackgroundWorker = new BackgroundWorker();
			// Without this flag BackgroundWorker.CancelAsync throws InvalidOperationException
			// instead of setting CancellationPending.
			_mBackgroundWorker.WorkerSupportsCancellation = true;
			_mBackgroundWorker.DoWork += m_BackgroundWorker_DoWork;
		}

		public bool IsBusy => _mBackgroundWorker.IsBusy;

		/// <summary>
		/// The name is chosen in priority order: the custom filename header, then the filename=
		/// part of a Content-Disposition of type attachment or inline, then the name
		/// FileSystem.FileInfo takes from the response URI's local path. Every result passes
		/// through FileSystem.safeFilename. Example: attachment; filename="a.pdf" splits on ';'
		/// into "attachment" and " filename="a.pdf"", which trims, matches and yields a.pdf. Only
		/// the second part is checked, so a filename= in a later part is ignored.
		/// </summary>
		public static string GetFileNameFromResponse(HttpWebResponse response)
		{
			var filename = "";
			var headerFileName = response.Headers.Get("X-Hybid-SaaS-Filename");
			if (headerFileName != null) return FileSystem.safeFilename(headerFileName);
			string[] cdParts = response.Headers.Get("Content-Disposition")?.Split(';');
			if (cdParts != null && cdParts.Length >= 2 &&
				(cdParts[0].Trim().ToLower() == "attachment" || cdParts[0].Trim().ToLower() == "inline"))
			{
				var filePart = cdParts[1].Trim();
				// IndexOf == 0 requires the part to start with filename=, case-insensitively
				// because of ToLower; surrounding quotes are then stripped.
				if (filePart.ToLower().IndexOf("filename=") == 0)
					filename = filePart.Substring("filename=".Length).Trim('"');
			}
			if (filename.Length == 0)
			{
				var fileInfo = new FileSystem.FileInfo(response.ResponseUri.LocalPath);
				filename = fileInfo.filename;
			}

			return FileSystem.safeFilename(filename);
		}

		public static DownloadInfo DownloadFile(Uri url, bool bToTemp)
		{
			return DownloadFile(url, "");
		}

		/// <summary>
		/// An empty szDownloadFile means a temp file named after the server's file name. Throws
		/// when the target already exists or free space is short. The 30-minute timeout is set on
		/// the HEAD request only; the body is fetched through a separate WebClient.
		/// </summary>
		public static DownloadInfo DownloadFile(Uri url, string szDownloadFile)
		{
			var timeout = TimeSpan.FromMinutes(30);
			var startTime = DateTime.Now;
			var req = (HttpWebRequest) WebRequest.Create(url);
			req.Timeout = (int) timeout.TotalMilliseconds;

			if (Settings.Global.UseProxy)
			{
				//set proxy
				if (Settings.Global.UseSystemProxy)
				{
					var proxy = WebRequest.DefaultWebProxy;
					proxy.Credentials = CredentialCache.DefaultCredentials;
					req.Proxy = proxy;
				} 
				else
				{
					// If building the proxy throws, the user is warned and shown the proxy tab of
					// the settings, and the request then goes on without that proxy being set.
					try
					{
						req.Proxy = new WebProxy(Settings.Global.ProxyHost, Settings.Global.ProxyPort)
						{
							Credentials = CredentialCache.DefaultCredentials
						};
					}
					catch (Exception ex)
					{
						System.Windows.Forms.MessageBox.Show($"De proxy instellingen zijn niet juist: {ex.Message}", "Waarschuwing",
							System.Windows.Forms.MessageBoxButtons.OK,
							System.Windows.Forms.MessageBoxIcon.Warning);

						// Open instellingen
						using (FormSettings formSettings = new FormSettings())
						{
							formSettings.ShowTab = FormSettings.Tab.Proxy;
							formSettings.ShowDialog();						
						}
					}
				}
			}

			//get some info first
			req.Method = "HEAD";
			// Only headers are needed, so the response is closed at once to release the
			// connection; its header collection stays readable afterwards.
			var headResponse = (HttpWebResponse) req.GetResponse();
			headResponse.Close();

			var fileName = GetFileNameFromResponse(headResponse);
			if (szDownloadFile == "")
				szDownloadFile = FileSystem.getTempFileUsingFilename(fileName);
			var fileSize = headResponse.ContentLength;
			// A "dynamic" value makes the size unknown (-1); since -1 > freeSpace is false, the
			// free-space check then never fails.
			if (headResponse.Headers["X-Hybid-SaaS-Content-Size"] == "dynamic")
				fileSize = -1;
			//check freespace
			var freeSpace = FileSystem.getFreeSpace(szDownloadFile);
			if (fileSize > freeSpace)
				throw new Exception("There is not enough free-space to download this file");

			//check if the file exists
			if (FileSystem.exists(szDownloadFile))
				throw new Exception("File '" + szDownloadFile + "' already exists");

			//forcing to create the folders
			FileSystem.ensureDirectory(FileSystem.getFolderName(szDownloadFile));

			long downloadedSize = 0;
			var count = 1024*10; //10kb

			//start download
			using (var wc = new WebClient())
			{
				using (var readStream = wc.OpenRead(url))
				{
					using (Stream writeStream = new FileStream(szDownloadFile, FileMode.Create, FileAccess.Write, FileShare.None))
					{
						var readSize = 0;
						var buffer = new byte[count];

						// Copies until Read returns 0; only readSize bytes are written because a
						// read may fill less than the buffer.
						while ((readSize = readStream.Read(buffer, 0, count)) > 0)
						{
							writeStream.Write(buffer, 0, readSize);
							downloadedSize += readSize;
						}
						writeStream.Close();
					}
					readStream.Close();
				}
			}

			var info = new DownloadInfo
			{
				Uri = url,
				ContentType = headResponse.ContentType,
				FileName = fileName,
				Duration = DateTime.Now.Subtract(startTime),
				Busy = false,
				Size = fileSize,
				Canceled = false
			};

			// An unknown size is replaced by the byte count actually received, so callers always
			// get a real size.
			if (info.Size == -1)
				info.Size = downloadedSize;
			info.SizeDownloaded = downloadedSize;
			info.File = szDownloadFile;
			info.ProgressPercentage = 100;
			info.Complete = true;
			return info;
		}

		public event OnDownloadProgressHandler OnDownloadProgress;
		public event OnDownloadDoneHandler OnDownloadDone;
		public event OnDownloadErrorHandler OnDownloadError;

		/// <summary>
		/// Returns false without queuing when a download is running; otherwise the URI reaches the
		/// DoWork handler as e.Argument. Events are raised directly inside DoWork, so handlers run
		/// on the worker thread, not the caller's.
		/// </summary>
		public bool DownloadFileAsync(Uri fileToDownload)
		{
			if (_mBackgroundWorker.IsBusy) return false;
			_mBackgroundWorker.RunWorkerAsync(fileToDownload);
			return true;
		}

		/// <summary>
		/// With no error handler subscribed, the exception is rethrown inside DoWork, where
		/// BackgroundWorker captures it as the worker's completion error.
		/// </summary>
		private void DownloadError(WebException error)
		{
			if (OnDownloadError == null)
			{
				Console.WriteLine("Exception: " + error.Message);
				throw error;
			}
			EventArgs e = new EventArgs();
			OnDownloadError(this, e, error);
		}

		private void DownloadDone(DownloadInfo info)
		{
			if (OnDownloadDone == null) return;
			EventArgs e = new EventArgs();
			OnDownloadDone(this, e, info);
		}

		private void DownloadProgress(DownloadInfo info)
		{
			if (OnDownloadProgress == null) return;
			EventArgs e = new EventArgs();
			OnDownloadProgress(this, e, info);
		}

		/// <summary>
		/// Only sets a flag; the download loop checks it after each read, so the stop happens at
		/// the next chunk, the partial file is deleted and OnDownloadDone fires with Canceled set.
		/// </summary>
		public void CancelAsync()
		{
			_mBackgroundWorker.CancelAsync();
		}

		/// <summary>
		/// Runs the async download: a HEAD request without auto-redirect gives the name and a
		/// possible Location target, then a WebClient GET streams the body to a temp file while
		/// raising progress per chunk. Failures delete the temp file and go to DownloadError;
		/// success or cancel ends with DownloadDone.
		/// </summary>
		private void m_BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			var fileToDownload = (Uri) e.Argument;
			var startTime = DateTime.Now;

			var canceled = false;
			var filename = "";
			var file = "";
			var contentType = "";
			long size = -1;
			long sizeDownloaded = 0;
			var count = 1024*10; //10kb

			try
			{
				//get some info first
				var req = (HttpWebRequest) WebRequest.Create(fileToDownload);
				
				//set proxy
				if (Settings.Global.UseProxy)
				{
					if (Settings.Global.UseSystemProxy)
					{
						var proxy = WebRequest.DefaultWebProxy;
						proxy.Credentials = CredentialCache.DefaultCredentials;
						req.Proxy = proxy;
					}
					else if (Settings.Global.ProxyHost != "")
					{
						req.Proxy = new WebProxy(Settings.Global.ProxyHost, Settings.Global.ProxyPort)
						{
							Credentials = CredentialCache.DefaultCredentials
						};
					}
				}

				req.Method = "HEAD";
				// Turning off auto-redirect lets the Location header be read below and resolved
				// against the original URI.
				req.AllowAutoRedirect = false;
				var headResponse = (HttpWebResponse) req.GetResponse();
				headResponse.Close();

				filename = GetFileNameFromResponse(headResponse);
				if (headResponse.Headers["Location"] != null)
					fileToDownload = new Uri(fileToDownload, headResponse.Headers["Location"]);
			}
			catch (WebException error)
			{
				DownloadError(error);
				return;
			}

			using (var wc = new WebClient())
			{
				//start download
				try
				{
					using (var readStream = wc.OpenRead(fileToDownload))
					{
						if (wc.ResponseHeaders["Content-Type"] != null)
							contentType = wc.ResponseHeaders["Content-Type"];

						// A filename header on the GET response overrides the name found by the
						// HEAD request.
						var tempHeaderFileName = wc.ResponseHeaders["X-Hybid-SaaS-Filename"];
						if (tempHeaderFileName != null)
							filename = FileSystem.safeFilename(tempHeaderFileName);

						file = FileSystem.getTempFileUsingFilename(filename);
						// Size is taken only from a positive Content-Length; a missing, unparsable
						// or zero length leaves size at -1 and the free-space check passes.
						if (wc.ResponseHeaders["Content-Length"] != null)
						{
							long contentLength = 0;
							long.TryParse(wc.ResponseHeaders["Content-Length"], out contentLength);
							if (contentLength > 0)
								size = contentLength;
							var freeSpace = FileSystem.getFreeSpace(file);
							if (size > freeSpace)
								throw new Exception("There is not enough free-space to download this file");
						}
						using (Stream writeStream = new FileStream(file, FileMode.Create, FileAccess.Write, FileShare.None))
						{
							var readSize = 0;
							var buffer = new byte[count];

							while ((readSize = readStream.Read(buffer, 0, count)) > 0)
							{
								// Checked after a read but before writing, so the chunk just read
								// is dropped on cancel.
								if (_mBackgroundWorker.CancellationPending)
								{
									canceled = true;
									readStream.Close();
									writeStream.Close();
									break;
								}
								writeStream.Write(buffer, 0, readSize);
								sizeDownloaded += readSize;
								double percentage = sizeDownloaded;
								// Example: 5120 of 20480 bytes gives 25. With size -1 the result
								// is negative and clamps to 0, so an unknown length reports 0
								// until the end.
								var percentageDownloaded = (percentage/size)*100;
								if (percentageDownloaded < 0) percentageDownloaded = 0;

								// FileContent is the single reused buffer: it holds this chunk
								// only until the next read overwrites it, and its bytes past
								// readSize may be left over from an earlier read.
								DownloadProgress(new DownloadInfo
								{
									Size = size,
									SizeDownloaded = sizeDownloaded,
									File = file,
									FileName = filename,
									Uri = fileToDownload,
									ContentType = contentType,
									Duration = DateTime.Now.Subtract(startTime),
									ProgressPercentage = percentageDownloaded,
									FileContent = buffer
								});
							}
							writeStream.Close();
						}
						readStream.Close();
					}
				}
				catch (Exception error)
				{
					// Any failure here, including the free-space exception, deletes the temp file
					// and is reported as a WebException, wrapping errors of other types.
					FileSystem.deleteFile(file);
					DownloadError(error as WebException ?? new WebException(error.Message, error));
					return;
				}
			}

			var info = new DownloadInfo();
			info.Uri = fileToDownload;
			info.ContentType = contentType;
			info.FileName = filename;
			info.Duration = DateTime.Now.Subtract(startTime);
			info.Busy = false;
			info.Size = size;

			// A canceled result keeps File empty, SizeDownloaded at -1 and Complete false.
			if (canceled)
			{
				info.Canceled = canceled;
				FileSystem.deleteFile(file);
			}
			else
			{
				if (info.Size == -1)
					info.Size = sizeDownloaded;
				info.SizeDownloaded = sizeDownloaded;
				info.File = file;
				info.ProgressPercentage = 100;
				info.Complete = true;
			}

			DownloadDone(info);
		}
	}
}
