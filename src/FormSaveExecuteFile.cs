/*
 * Shows a modal choice dialog for a file named by a URI. A local file is described at once, while
 * any other URI is fetched through Http, whose progress, done and error events are marshalled onto
 * the UI thread before they update the name, type icon and size labels. Open, Save and Open with
 * act at once when the file is complete; while it still downloads, a click only marks a pending
 * choice in nCurrentButton, which DownloadDone carries out when the data arrives. Most paths that
 * end the dialog set bKill before Close so FormClosing lets them through, and any other close goes
 * through fnCancel, which stops a busy download. The hide flags must be set before Load and the
 * auto-download mode before the download completes, since those are the points where they are
 * read.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.ComponentModel;
using System.Diagnostics;

namespace PeldeRen
{
    public class FormSaveExecuteFile : System.Windows.Forms.Form
	{
        /// <summary>
        /// Turning the mode on also sets both hide flags, so Load hides every action button;
        /// turning it off leaves the flags as they were. Writing m_bAutoDownloadMode directly skips
        /// this hiding.
        /// </summary>
        public bool autoDownloadMode
        {
            get
            {
                return this.m_bAutoDownloadMode;
            }
            set
            {
                this.m_bAutoDownloadMode = value;
                if (this.m_bAutoDownloadMode)
                {
                    this.hideOpenButton = true;
                    this.hideSaveButton = true;
                }
            }
        }
        /// <summary>
        /// True once the file is fully on disk at m_szLocalfile; from then on a button click runs
        /// its action at once instead of only marking it.
        /// </summary>
        private bool m_bComplete;
		/// <summary>
		/// True when the URI was a local file, so Save copies it without deleting the source.
		/// </summary>
		private bool m_bLocalfile = false;
		private Http m_http;
		/// <summary>
		/// Path of the file on disk: either the original local path or the path Http reports when
		/// the download is done.
		/// </summary>
		private string m_szLocalfile = "";
		/// <summary>
		/// Name shown in the dialog and offered by Save; while it is empty, the first progress
		/// report fills it in.
		/// </summary>
		private string m_szFilename = "";
		public bool m_bAutoDownloadMode = false;
		public bool hideOpenButton;
		public bool hideSaveButton;
		private System.Uri m_uriFileToOpen;
		public const int SW_NORMAL = 1;
		/// <summary>
		/// Flag value passed in fMask for the openas call in OpenAs.
		/// </summary>
		private const uint SEE_MASK_INVOKEIDLIST = 0xc;

		/// <summary>
		/// Managed copy of the Win32 SHELLEXECUTEINFO structure, passed by reference in sequential
		/// layout, so the fields must keep this order and these types; cbSize tells the shell which
		/// layout it received.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
		public struct SHELLEXECUTEINFO
		{
			public int cbSize;
			public uint fMask;
			public IntPtr hwnd;
			[MarshalAs(UnmanagedType.LPTStr)]
			public string lpVerb;
			[MarshalAs(UnmanagedType.LPTStr)]
			public string lpFile;
			[MarshalAs(UnmanagedType.LPTStr)]
			public string lpParameters;
			[MarshalAs(UnmanagedType.LPTStr)]
			public string lpDirectory;
			public int nShow;
			public IntPtr hInstApp;
			public IntPtr lpIDList;
			[MarshalAs(UnmanagedType.LPTStr)]
			public string lpClass;
			public IntPtr hkeyClass;
			public uint dwHotKey;
			public IntPtr hIcon;
			public IntPtr hProcess;
		}
		[DllImport("shell32.dll", CharSet=CharSet.Auto)]
		private static extern bool ShellExecuteEx(ref SHELLEXECUTEINFO lpExecInfo);

		public FormSaveExecuteFile(System.Uri uriFileToOpen)
		{
			// Handlers are attached before any download starts, which happens only in the Shown
			// handler, so no Http event can be missed.
			this.m_http = new Http();
			// Set up delegates for Http (communication module)
			this.m_http.OnDownloadProgress += new Http.OnDownloadProgressHandler(this.m_http_onDownloadProgress);
			this.m_http.OnDownloadDone += new Http.OnDownloadDoneHandler(this.m_http_onDownloadDone);
			this.m_http.OnDownloadError += new Http.OnDownloadErrorHandler(this.m_http_onDownloadError);
			this.m_uriFileToOpen = uriFileToOpen;
			// Continue with normal construction..
			this.InitializeComponent();
		}

		/// <summary>
		/// Raised by Http, possibly off the UI thread; DownloadError marshals it.
		/// </summary>
		private void m_http_onDownloadError(object sender, EventArgs e, System.Net.WebException err)
		{
			this.DownloadError(err);
		}


		/// <summary>
		/// Runs before Shown, so callers must set the hide flags before showing the dialog. Hiding
		/// Open also hides Open with.
		/// </summary>
		private void FormSaveExecuteFile_Load(object sender, System.EventArgs e)
		{
			// Check if Open/Save buttons need to be hidden
			if (this.hideOpenButton)
			{
				this.buttonOpen.Visible = false;
				this.buttonOpenWith.Visible = false;
				this.Text = "File download";
				this.labelAction.Text = "File download";
			}
			if (this.hideSaveButton)
			{
				this.buttonSave.Visible = false;
				this.Text = "File download";
				this.labelAction.Text = "File download";
			}
		}

		/// <summary>
		/// Asks the shell to run the openas verb on szFile; cbSize must be set to the marshalled
		/// struct size, as ShellExecuteEx requires.
		/// </summary>
		private static void OpenAs(string szFile)
		{
			FormSaveExecuteFile.SHELLEXECUTEINFO info = new FormSaveExecuteFile.SHELLEXECUTEINFO();
			info.cbSize = Marshal.SizeOf(info);
			info.lpVerb = "openas";
			info.lpFile = szFile;
			info.fMask = FormSaveExecuteFile.SEE_MASK_INVOKEIDLIST;
			info.nShow = FormSaveExecuteFile.SW_NORMAL;
			FormSaveExecuteFile.ShellExecuteEx(ref info);
		}

		/// <summary>
		/// Runs only after the file is complete; it sets bKill so the following Close is not turned
		/// into a cancel by FormClosing.
		/// </summary>
		private void fnOpenWith()
		{
			// Open with..
			FormSaveExecuteFile.OpenAs(this.m_szLocalfile);
			this.bKill = true;
			this.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.Close();
		}

		/// <summary>
		/// Starts explorer.exe with the path so the shell opens the file with its associated
		/// program; the quotes keep a path with spaces as one argument. Disposing the Process
		/// object releases only its handle, not the started program.
		/// </summary>
		private void fnOpen()
		{
			// Open
			using (Process process = new Process())
			{
				process.StartInfo.FileName = "explorer.exe";
				process.StartInfo.Arguments = "\"" + this.m_szLocalfile + "\"";
				process.StartInfo.UseShellExecute = false;
				process.Start();
			}
			this.bKill = true;
			this.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.Close();
		}

		public string downloadedFile
		{
			get
			{
				return this.m_szLocalfile;
			}
		}

		public string fileName
		{
			get
			{
				return this.m_szFilename;
			}
		}

		/// <summary>
		/// Offers a save dialog filtered on the file's extension. For a name like report.pdf, the
		/// filter is the shell's description plus " (*.pdf)|*.pdf", followed by an all-files entry.
		/// On OK the file is copied with overwrite, and a downloaded copy is removed while a local
		/// source stays.
		/// </summary>
		private void fnSave()
		{
			// Set before DialogResult, which under Mono raises FormClosing at once.
			this.bKill = true;
			// Open window, save, copy file, and finish
			SaveFileDialog saveFileDialog = new SaveFileDialog();
			saveFileDialog.Title = "Save a file";
			// Setup filter
			FileSystem.FileInfo info = new FileSystem.FileInfo(this.m_szFilename);
			string filter = Shell.getFileDescription(this.m_szLocalfile) + " (*." + info.extension + ")|*." + info.extension;
			filter = filter + "|All files (*.*)|*.*";
			saveFileDialog.Filter = filter;
			saveFileDialog.FileName = info.filename;
			saveFileDialog.OverwritePrompt = true;
			if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				FileSystem.copyFile(this.m_szLocalfile, saveFileDialog.FileName, true);
				if (!this.m_bLocalfile)
				{
					FileSystem.deleteFile(this.m_szLocalfile);
				}
				this.DialogResult = System.Windows.Forms.DialogResult.OK;
			}
			else
			{
				this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			}
			saveFileDialog.Dispose();
			this.bKill = true;
			this.Close();
		}

		/// <summary>
		/// Cancels the download only when Http reports it busy, then closes with a Cancel result.
		/// It returns true in every case, so FormClosing never keeps the form open.
		/// </summary>
		private bool fnCancel()
		{
			// Cancel download when busy
			if (this.m_http.IsBusy)
			{
				this.m_http.CancelAsync();
			}
			this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.bKill = true;
			this.Close();
			return true;
		}

		/// <summary>
		/// Closes that did not come through an action path (bKill still false), such as the title
		/// bar close box or the Close calls in DownloadDone, are routed through fnCancel so a
		/// running download is stopped.
		/// </summary>
		private void FormSaveExecuteFile_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			if (this.bKill)
			{
				return;
			}
			if (!this.fnCancel())
			{
				e.Cancel = true;
			}
		}

		/// <summary>
		/// Before the file is complete, a click only marks Open as the pending choice: the
		/// previously marked button returns to system colors, Open turns steel blue, and
		/// nCurrentButton becomes 1 for DownloadDone to act on. After completion the click runs the
		/// action at once, and after any action it does nothing.
		/// </summary>
		private void buttonOpen_Click(object sender, System.EventArgs e)
		{
			// File already choosen?
			if (this.m_bChoosen)
			{
				return;
			}
			// File already downloaded? Open immeadiately..
			else if (this.m_bComplete)
			{
				this.ActionFired();
				this.fnOpen();
				return;
			}
			switch (this.nCurrentButton)
			{
				// Remove focus from other buttons
				case 1:
					break;
				case 2:
					this.buttonSave.BackColor = System.Drawing.SystemColors.Control;
					this.buttonSave.ForeColor = System.Drawing.SystemColors.ControlText;
					break;
				case 3:
					this.buttonOpenWith.BackColor = System.Drawing.SystemColors.Control;
					this.buttonOpenWith.ForeColor = System.Drawing.SystemColors.ControlText;
					break;
			}
			// Set focus to open
			this.buttonOpen.BackColor = System.Drawing.Color.SteelBlue;
			this.buttonOpen.ForeColor = System.Drawing.Color.White;
			this.nCurrentButton = 1;
		}

		/// <summary>
		/// Same pattern as buttonOpen_Click, with Save as choice 2.
		/// </summary>
		private void buttonSave_Click(object sender, System.EventArgs e)
		{
			// Bestand al gekozen?
			if (this.m_bChoosen)
			{
				return;
			}
			// Bestand al gedownload? Open meteen..
			else if (this.m_bComplete)
			{
				this.ActionFired();
				this.fnSave();
				return;
			}
			switch (this.nCurrentButton)
			{
				// Focus van andere knoppen afhalen
				case 1:
					this.buttonOpen.BackColor = System.Drawing.SystemColors.Control;
					this.buttonOpen.ForeColor = System.Drawing.SystemColors.ControlText;
					break;
				case 2:
					break;
				case 3:
					this.buttonOpenWith.BackColor = System.Drawing.SystemColors.Control;
					this.buttonOpenWith.ForeColor = System.Drawing.SystemColors.ControlText;
					break;
			}
			// Focus bij de knop zetten
			this.buttonSave.BackColor = System.Drawing.Color.SteelBlue;
			this.buttonSave.ForeColor = System.Drawing.Color.White;
			this.nCurrentButton = 2;
		}

		private void buttonCancel_Click(object sender, System.EventArgs e)
		{
			this.fnCancel();
		}

		/// <summary>
		/// Releases the icon bitmap and detaches the Http handlers so later events from m_http no
		/// longer reach this closed form. Removing with a fresh delegate works because delegates
		/// compare equal by target and method.
		/// </summary>
		private void FormSaveExecuteFile_FormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
		{
			try
			{
				if (this.pictureBox1.Image != null)
				{
					// Dispose image if necessary
					this.pictureBox1.Image.Dispose();
				}
			}
			catch
			{
			}
			this.pictureBox1.Image = null;
			// Destroy event handles
			this.m_http.OnDownloadProgress -= new Http.OnDownloadProgressHandler(this.m_http_onDownloadProgress);
			this.m_http.OnDownloadDone -= new Http.OnDownloadDoneHandler(this.m_http_onDownloadDone);
			this.m_http.OnDownloadError -= new Http.OnDownloadErrorHandler(this.m_http_onDownloadError);
		}

		/// <summary>
		/// Escape cancels the dialog; KeyUp below does the same, so either event ends it.
		/// </summary>
		private void FormSaveExecuteFile_PreviewKeyDown(object sender, System.Windows.Forms.PreviewKeyDownEventArgs e)
		{
			if (e.KeyCode == (System.Windows.Forms.Keys.Escape))
			{
				this.fnCancel();
			}
		}

		private void FormSaveExecuteFile_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (e.KeyCode == System.Windows.Forms.Keys.Escape)
			{
				this.fnCancel();
			}
		}

		/// <summary>
		/// Starts the work only once the form is visible. A file URI is treated as already
		/// complete, while any other URI starts an asynchronous download whose events drive the
		/// rest.
		/// </summary>
		private void FormSaveExecuteFile_Shown(object sender, System.EventArgs e)
		{
			// Clear focus
			this.buttonOpen.BackColor = System.Drawing.SystemColors.Control;
			this.buttonOpen.ForeColor = System.Drawing.SystemColors.ControlText;
			this.buttonSave.BackColor = System.Drawing.SystemColors.Control;
			this.buttonSave.ForeColor = System.Drawing.SystemColors.ControlText;
			// URI to Local file?
			if (this.m_uriFileToOpen.IsFile)
			{
				// Now open the local file..
				this.m_bLocalfile = true;
				this.m_szLocalfile = this.m_uriFileToOpen.LocalPath;
				this.m_bComplete = true;
				long nSize = FileSystem.getSize(this.m_uriFileToOpen.LocalPath);
				this.m_szFilename = this.m_uriFileToOpen.LocalPath;
				// Get the show image of the file
				string szTempFile = FileSystem.getTempFile(FileSystem.getExtension(this.m_szFilename));
				FileSystem.createFile(szTempFile);
				try
				{
					using (System.Drawing.Icon icon = Shell.getShellIconLarge(szTempFile))
					{
						if (icon != null)
						{
							this.pictureBox1.Image = icon.ToBitmap();
						}
					}
				}
				catch (Exception)
				{
					// A failed icon lookup leaves the picture empty instead of failing the dialog.
					try
					{
						if (this.pictureBox1.Image != null)
						{
							// Dispose image if necessary
							this.pictureBox1.Image.Dispose();
						}
					}
					catch (Exception)
					{
					}
					this.pictureBox1.Image = null;
				}
				FileSystem.FileInfo info = new FileSystem.FileInfo(this.m_szFilename);
				this.labelFilename.Text = info.filename;
				this.labelType.Text = Shell.getFileDescription(szTempFile);
				FileSystem.deleteFile(szTempFile);
				this.labelSize.Text = Convert.toByteString(info.size);
				// The local file is complete at once: auto-download mode and hidden buttons end the
				// dialog as a finished download does.
				this.DownloadDone(new Http.DownloadInfo { File = this.m_szLocalfile, Size = nSize, Complete = true });
				return;
			}
			// Download URI
			this.m_http.DownloadFileAsync(this.m_uriFileToOpen);
		}

		private void m_http_onDownloadDone(object sender, System.EventArgs e, Http.DownloadInfo info)
		{
			this.DownloadDone(info);
		}

		private void m_http_onDownloadProgress(object sender, System.EventArgs e, Http.DownloadInfo info)
		{
			this.DownloadProgress(info);
		}

		/// <summary>
		/// Disables all four buttons and sets m_bChoosen so no second action can start.
		/// </summary>
		private void ActionFired()
		{
			// Mark action taken
			this.m_bChoosen = true;
			this.buttonOpen.Enabled = false;
			this.buttonOpenWith.Enabled = false;
			this.buttonSave.Enabled = false;
			this.buttonCancel.Enabled = false;
		}

        private delegate void DownloadDoneDelegate(PeldeRen.Http.DownloadInfo info);
        /// <summary>
        /// Runs on the UI thread, re-posting itself with BeginInvoke when called from another
        /// thread. A null or incomplete result closes the dialog, which FormClosing turns into a
        /// cancel. A complete result stores the file and carries out the pending choice. With no
        /// choice made, it closes with OK in auto-download mode, opens the file when both Open and
        /// Save are hidden, or otherwise leaves the dialog open with buttons that now act at once.
        /// </summary>
        private void DownloadDone(Http.DownloadInfo info)
		{
            // Force delegate?
            if (this.InvokeRequired == true)
            {
                BeginInvoke(new DownloadDoneDelegate(this.DownloadDone), new object[] { info });
                return;
            }
            this.progressBar.Visible = false;
			// Height without the progress bar row; DownloadProgress grows it to 218 while the bar
			// is shown.
			this.Height = 189;   // Reset height
			if (info == null)
			{
				this.Close();
				return;
			}
			else if (!info.Complete)
			{
				this.Close();
				return;
			}
			this.labelSize.Text = Convert.toByteString(info.Size);
			this.m_szLocalfile = info.File;
			this.m_bComplete = true;
			switch (this.nCurrentButton)
			{
				case 1:
					// Action open
					this.fnOpen();
					this.ActionFired();
					return;
				case 2:
					// Action save
					this.fnSave();
					this.ActionFired();
					return;
				case 3:
					// Action open with
					this.fnOpenWith();
					this.ActionFired();
					return;
				default:
					// Geen keuze gemaakt!
					if (this.m_bAutoDownloadMode)
					{
						// Lees-modus, sluit scherm
						this.bKill = true;
						this.DialogResult = System.Windows.Forms.DialogResult.OK;
						this.Close();
						return;
					}
					else if (this.hideOpenButton && this.hideSaveButton)
					{
						// No buttons available. Auto-open.
						this.fnOpen();
					}
					break;
			}
		}

        private delegate void DownloadProgessDelegate(PeldeRen.Http.DownloadInfo info);
        /// <summary>
        /// Also marshalled onto the UI thread. On the first report, the name from Http fills
        /// m_szFilename and the icon and type labels; every report then updates the size label. A
        /// Size of -1 means the total is unknown, so the bar stays hidden and only the downloaded
        /// amount is shown.
        /// </summary>
        private void DownloadProgress(Http.DownloadInfo info)
		{
            // Force delegate?
            if (this.InvokeRequired == true)
            {
                BeginInvoke(new DownloadProgessDelegate(this.DownloadProgress), new object[] { info });
                return;
            }
            if (this.m_szFilename == "")
			{
				// Get filename from direct download
				this.m_szFilename = info.FileName;
				// Get the show image of the file
				string szTempFile = FileSystem.getTempFile(FileSystem.getExtension(this.m_szFilename));
				FileSystem.createFile(szTempFile);
				try
				{
					using (System.Drawing.Icon icon = Shell.getShellIconLarge(szTempFile))
					{
						// There is no null check here: a null icon throws inside the try, and the
						// catch leaves the picture empty.
						this.pictureBox1.Image = icon.ToBitmap();
					}
				}
				catch (Exception)
				{
					try
					{
						if (this.pictureBox1.Image != null)
						{
							// Dispose image if necessary
							this.pictureBox1.Image.Dispose();
						}
					}
					catch (Exception)
					{
					}
					this.pictureBox1.Image = null;
				}
				FileSystem.FileInfo fileInfo = new FileSystem.FileInfo(this.m_szFilename);
				this.labelFilename.Text = fileInfo.filename;
				this.labelType.Text = Shell.getFileDescription(szTempFile);
				FileSystem.deleteFile(szTempFile);
			}
			// Show progressbar
			if ((this.progressBar.Visible == false) && info.ProgressPercentage < 100 && info.Size != -1)
			{
				this.Height = 218;
				this.progressBar.Visible = true;
			}
			if (info.Size != -1)
			{
				// ProgressPercentage must lie within the bar's range, 0 to 100 by default, or the
				// assignment throws.
				this.progressBar.Value = (int)info.ProgressPercentage;
				this.labelSize.Text = Convert.toByteString(info.SizeDownloaded) + " van " + Convert.toByteString(info.Size);
			}
			else
			{
				this.labelSize.Text = Convert.toByteString(info.SizeDownloaded) + " (grootte onbekend)";
			}
		}

        private delegate void DownloadErrorDelegate(System.Net.WebException err);
        /// <summary>
        /// Marshalled like the other handlers; shows the WebException status and message, then ends
        /// the dialog with Cancel, setting bKill so FormClosing does not cancel again.
        /// </summary>
        private void DownloadError(System.Net.WebException err)
		{
			// Force delegate?
			if (this.InvokeRequired == true)
			{
				BeginInvoke(new DownloadErrorDelegate(this.DownloadError), new object[] { err });
				return;
			}
			MessageBox.Show("An error " + err.Status + " occured while downloading the file:\n\n" + err.Message, "Error while downloading", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			this.bKill = true;
			this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.Close();
		}

		private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
		{
		}

		/// <summary>
		/// Same pattern as buttonOpen_Click, with Open with as choice 3.
		/// </summary>
		private void buttonOpenWith_Click(object sender, System.EventArgs e)
		{
			// Bestand al gekozen?
			if (this.m_bChoosen)
			{
				return;
			}
			// Bestand al gedownload? Open meteen..
			else if (this.m_bComplete)
			{
				this.ActionFired();
				this.fnOpenWith();
				return;
			}
			switch (this.nCurrentButton)
			{
				// Focus van andere knoppen afhalen
				case 1:
					this.buttonOpen.BackColor = System.Drawing.SystemColors.Control;
					this.buttonOpen.ForeColor = System.Drawing.SystemColors.ControlText;
					break;
				case 2:
					this.buttonSave.BackColor = System.Drawing.SystemColors.Control;
					this.buttonSave.ForeColor = System.Drawing.SystemColors.ControlText;
					break;
				case 3:
					break;
			}
			// Focus bij de knop zetten
			this.buttonOpenWith.BackColor = System.Drawing.Color.SteelBlue;
			this.buttonOpenWith.ForeColor = System.Drawing.Color.White;
			this.nCurrentButton = 3;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Designer components are released only on an explicit dispose, not from the finalizer
			// path.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.labelAction = new System.Windows.Forms.Label();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.label2 = new System.Windows.Forms.Label();
			this.labelFilename = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.labelType = new System.Windows.Forms.Label();
			this.buttonOpen = new System.Windows.Forms.Button();
			this.buttonSave = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.buttonOpenWith = new System.Windows.Forms.Button();
			this.labelSize = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.progressBar = new System.Windows.Forms.ProgressBar();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.SuspendLayout();
			// 
			// labelAction
			// 
			this.labelAction.AutoSize = true;
			this.labelAction.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.labelAction.Location = new System.Drawing.Point(13, 16);
			this.labelAction.Name = "labelAction";
			this.labelAction.Size = new System.Drawing.Size(223, 13);
			this.labelAction.TabIndex = 0;
			this.labelAction.Text = "Do you want to open or save this file?";
			// 
			// pictureBox1
			// 
			this.pictureBox1.Location = new System.Drawing.Point(16, 50);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(32, 32);
			this.pictureBox1.TabIndex = 1;
			this.pictureBox1.TabStop = false;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(78, 50);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(38, 13);
			this.label2.TabIndex = 2;
			this.label2.Text = "Name:";
			this.label2.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// labelFilename
			// 
			this.labelFilename.AutoEllipsis = true;
			this.labelFilename.Location = new System.Drawing.Point(127, 50);
			this.labelFilename.Name = "labelFilename";
			this.labelFilename.Size = new System.Drawing.Size(253, 19);
			this.labelFilename.TabIndex = 3;
			this.labelFilename.Text = "Loading...";
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(82, 69);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(34, 13);
			this.label4.TabIndex = 4;
			this.label4.Text = "Type:";
			this.label4.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// labelType
			// 
			this.labelType.AutoEllipsis = true;
			this.labelType.Location = new System.Drawing.Point(127, 69);
			this.labelType.Name = "labelType";
			this.labelType.Size = new System.Drawing.Size(253, 13);
			this.labelType.TabIndex = 5;
			this.labelType.Text = "Loading...";
			// 
			// buttonOpen
			// 
			this.buttonOpen.Location = new System.Drawing.Point(142, 131);
			this.buttonOpen.Name = "buttonOpen";
			this.buttonOpen.Size = new System.Drawing.Size(75, 23);
			this.buttonOpen.TabIndex = 6;
			this.buttonOpen.Text = "&Open";
			this.buttonOpen.UseVisualStyleBackColor = true;
			this.buttonOpen.Click += new System.EventHandler(this.buttonOpen_Click);
			// 
			// buttonSave
			// 
			this.buttonSave.Location = new System.Drawing.Point(223, 131);
			this.buttonSave.Name = "buttonSave";
			this.buttonSave.Size = new System.Drawing.Size(75, 23);
			this.buttonSave.TabIndex = 7;
			this.buttonSave.Text = "&Save";
			this.buttonSave.UseVisualStyleBackColor = true;
			this.buttonSave.Click += new System.EventHandler(this.buttonSave_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.Location = new System.Drawing.Point(304, 131);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.TabIndex = 8;
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.UseVisualStyleBackColor = true;
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			// 
			// buttonOpenWith
			// 
			this.buttonOpenWith.Location = new System.Drawing.Point(12, 131);
			this.buttonOpenWith.Name = "buttonOpenWith";
			this.buttonOpenWith.Size = new System.Drawing.Size(75, 23);
			this.buttonOpenWith.TabIndex = 9;
			this.buttonOpenWith.Text = "Open &with";
			this.buttonOpenWith.UseVisualStyleBackColor = true;
			this.buttonOpenWith.Click += new System.EventHandler(this.buttonOpenWith_Click);
			// 
			// labelSize
			// 
			this.labelSize.AutoEllipsis = true;
			this.labelSize.Location = new System.Drawing.Point(127, 89);
			this.labelSize.Name = "labelSize";
			this.labelSize.Size = new System.Drawing.Size(253, 13);
			this.labelSize.TabIndex = 11;
			this.labelSize.Text = "Loading...";
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(86, 89);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(30, 13);
			this.label5.TabIndex = 10;
			this.label5.Text = "Size:";
			this.label5.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// progressBar
			// 
			this.progressBar.Location = new System.Drawing.Point(12, 170);
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new System.Drawing.Size(367, 14);
			this.progressBar.TabIndex = 12;
			this.progressBar.Visible = false;
			// 
			// FormSaveExecuteFile
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoSize = true;
			this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.ClientSize = new System.Drawing.Size(394, 163);
			this.Controls.Add(this.progressBar);
			this.Controls.Add(this.labelSize);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.buttonOpenWith);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonSave);
			this.Controls.Add(this.buttonOpen);
			this.Controls.Add(this.labelType);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.labelFilename);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.pictureBox1);
			this.Controls.Add(this.labelAction);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.KeyPreview = true;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormSaveExecuteFile";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Choose your action";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormSaveExecuteFile_FormClosing);
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FormSaveExecuteFile_FormClosed);
			this.Load += new System.EventHandler(this.FormSaveExecuteFile_Load);
			this.Shown += new System.EventHandler(this.FormSaveExecuteFile_Shown);
			this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.FormSaveExecuteFile_KeyUp);
			this.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.FormSaveExecuteFile_PreviewKeyDown);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
        System.Windows.Forms.Label labelAction;
        System.Windows.Forms.PictureBox pictureBox1;
        System.Windows.Forms.Label label2;
        System.Windows.Forms.Label labelFilename;
        System.Windows.Forms.Label label4;
        System.Windows.Forms.Label labelType;
        System.Windows.Forms.Button buttonOpen;
        System.Windows.Forms.Button buttonSave;
        System.Windows.Forms.Button buttonCancel;
        System.Windows.Forms.Button buttonOpenWith;
        System.Windows.Forms.Label labelSize;
        System.Windows.Forms.Label label5;
        /// <summary>
        /// Set by the action, error and cancel paths so FormClosing lets the close through without
        /// calling fnCancel.
        /// </summary>
        bool bKill = false;
        /// <summary>
        /// Set by ActionFired; once true, all three action buttons ignore clicks.
        /// </summary>
        bool m_bChoosen;
        System.Windows.Forms.ProgressBar progressBar;
        /// <summary>
        /// Pending choice: 0 none, 1 Open, 2 Save, 3 Open with. DownloadDone reads it when the file
        /// arrives.
        /// </summary>
        int nCurrentButton;
        System.ComponentModel.IContainer components = null;
    }
}
