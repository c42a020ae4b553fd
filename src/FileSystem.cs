using System;
using System.IO;
using System.Threading;
using System.Text.RegularExpressions;

namespace PeldeRen
{
	public class FileSystem {

		public class FileInfo {
			private Uri m_uri;
			private string m_szOriginal;
			private string m_szFilename;
			private string m_szExtension;
			private string m_szBasename;

			public FileInfo(Uri uri) {
				m_uri = uri;
				// AbsolutePath leaves out query and fragment and stays percent-encoded. "my
				// file.pdf" in a URI yields "my%20file.pdf". original stays null here, so size
				// returns 0 and exists returns false.
				m_szFilename = FileSystem.getFileName(uri.AbsolutePath);
				m_szExtension = FileSystem.getExtension(uri.AbsolutePath);
				m_szBasename = FileSystem.getBaseName(uri.AbsolutePath);
			}

			public FileInfo(String szFile) {
				m_szOriginal = szFile;

				m_szFilename = FileSystem.getFileName(szFile);
				m_szExtension = FileSystem.getExtension(szFile);
				m_szBasename = FileSystem.getBaseName(szFile);
			}

			/// <summary>
			/// Reads the disk on every access. Any error gives 0.
			/// </summary>
			public long size {
				get {
					try {
						System.IO.FileInfo fi = new System.IO.FileInfo(m_szOriginal);
						return fi.Length;
					}
					catch (Exception) {
						return 0;
					}
				}
			}

			public bool exists {
				get {
					try {
						System.IO.FileInfo fi = new System.IO.FileInfo(m_szOriginal);
						return fi.Exists;
					}
					catch (Exception) {
						return false;
					}
				}
			}

			public Uri uri {
				get {
					return m_uri;
				}
			}

			public string original {
				get {
					return m_szOriginal;
				}
			}

			public string filename {
				get {
					return m_szFilename;
				}
			}

			public string extension {
				get {
					return m_szExtension;
				}
			}

			public string basename {
				get {
					return m_szBasename;
				}
			}
		}

		public FileSystem()
		{
		}

		/// <summary>
		/// Erstellt ein Verzeichnis im Windows Temp Ordner.
		/// </summary>
		/// <param name="szDir">Name des neuen Verzeichnisses</param>
		/// <returns>Name des erstellten Verzeichnisses</returns>
		public static String ensureTempDirectory(string szDir) {
			// szDir must contain something other than separators, or Substring(0,1) throws.
			// Leading separators are stripped because GetTempPath already ends with one.
			szDir = szDir.Replace('/','\\');

			while (szDir.Substring(0,1)=="\\")
				szDir = szDir.Substring(1);

			string szTempDir = System.IO.Path.GetTempPath() + szDir;

			if (!Directory.Exists(szTempDir))
				Directory.CreateDirectory(szTempDir);

			return szTempDir;
		}

        /// <summary>
        /// Erstellt eine Datei mit dem gegebenen Namen
        /// </summary>
        /// <param name="szFile">Name der erstellten Datei</param>
        /// <returns>true</returns>
        public static bool createFile(string szFile) {
            // CreateText overwrites an existing file. Close releases the handle so the file can be
            // opened again at once.
            System.IO.File.CreateText(szFile).Close();
            return true;
        }

        /// <summary>
        /// Stellt sicher, dass ein Verzeichnis existiert. Sollte das Verzeichnis nicht existieren,
        /// so wird es erstellt.
        /// </summary>
        /// <param name="directory">Verzeichnis</param>
        /// <returns>Ob das Verzeichnis erstellt wurde</returns>
		public static bool ensureDirectory(string directory) {
			if (!directoryExists(directory)) {
				createDirectory(directory);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Stellt fest, ob das übergebene Verzeichnis existiert.
		/// </summary>
		/// <param name="szDirectory">Name des Verzeichnisses</param>
		/// <returns>true, wenn ein Verzeichnis mit dem Namen existiert</returns>
		public static bool directoryExists(string szDirectory) {
			return Directory.Exists(szDirectory);
		}

		public static bool fileExists(string szFile) {
			System.IO.FileInfo fi = new System.IO.FileInfo(szFile);
			return fi.Exists;
		}

		public static string getFolderName(string szFile) {
			szFile = szFile.Replace("/","\\");
			int iIndex = szFile.LastIndexOf("\\");

			if (iIndex != -1)
				return szFile.Substring(0, iIndex);
			return null;
		}

		public static string getFileName(string szFile) {
			szFile = szFile.Replace("/", "\\");

			string[] stack = szFile.Split("\\".ToCharArray());

			if (stack != null)
				return stack[stack.Length-1];
			return "";
		}

		/// <summary>
		/// Returns the basename (filename without extension) of a given file
		/// </summary>
		public static string getBaseName(string szFile) {
			szFile = FileSystem.getFileName(szFile);

			if (szFile.Length == 0)
				return "";

			string ext = FileSystem.getExtension(szFile);

			// getExtension returns the whole name when it has no dot. So a name without an
			// extension is its own basename. "a.tar.gz" gives "a.tar".
			if (ext == szFile)
				return szFile;

			return szFile.Substring(0, szFile.Length - ext.Length - 1);
		}


		/// <summary>
		/// Splits on every dot of the full input, so only the text after the last dot is returned.
		/// Input without a dot is returned whole.
		/// </summary>
		public static string getExtension(string szFile) {
			string[] stack = szFile.Split(".".ToCharArray());

			if (stack != null)
				return stack[stack.Length-1];
      return "";
		}



		/// <summary>
		/// Retrieves a filename from a command line that might contain arguments
		/// </summary>
		public static string clearFilenameFromArguments(string szFile) {

			// Example: "rundll32.exe shell32.dll,Control_RunDLL" becomes "shell32.dll". Everything
			// from the first comma on is dropped.
			if (szFile.StartsWith("rundll32.exe ")) {
				szFile = szFile.Remove(0, "rundll32.exe ".Length);
				if (szFile.IndexOf(",") != -1)
					szFile = szFile.Remove(szFile.IndexOf(","));
			}


			// Removes placeholders such as %1, together with their quotes when quoted. So
			// "\"C:\Program Files\App\app.exe\" \"%1\"" ends as C:\Program Files\App\app.exe after
			// the quote steps below.
			Regex regex = new Regex(@"(%\d+)|(""%\d+"")", RegexOptions.ExplicitCapture);
			szFile = regex.Replace(szFile, "").Trim();

			if (szFile.IndexOf('"') != -1)
				szFile = szFile.Remove(szFile.LastIndexOf('"'));

			// Anything after the first '/' is treated as a switch. "app.exe /open" becomes
			// "app.exe".
			if (szFile.IndexOf("/") != -1)
				szFile = szFile.Split(new char[]{'/'})[0];

			szFile = szFile.Trim(new char[]{' '}).Trim(new char[]{'\"'});


			return szFile;
		}


		/// <summary>
		/// Prüft ob die gegebene Datei existiert.
		/// </summary>
		/// <param name="szFile">Name der Datei</param>
		/// <returns></returns>
		public static bool exists(string szFile) {
			return File.Exists(szFile);
		}

		/// <summary>
		/// Deletes files within the given directory but may leave the directory itself.
		/// </summary>
		public static bool deleteDirectoryRecursive(string directory, bool bLeaveParent) {
			// Subdirectories are removed completely, while only files are removed from the top
			// directory. Returns false if the directory is missing or anything could not be
			// removed. It carries on past failures.
			if (!bLeaveParent)
				return deleteDirectoryRecursive(directory);

			bool bRet = false;

			try {
				if (!Directory.Exists(directory)) {
					bRet = false;
				}
				else {
					bRet = true;

					foreach (string szFile in Directory.GetFiles(directory)) {
						bool b = false;
						// Each file gets up to 3 attempts 100 ms apart, so about 300 ms at worst
						// per locked file. The read-only attribute is cleared first because
						// File.Delete refuses read-only files.
						for (int i = 0; i < 3; i++) {
							try {
								File.SetAttributes(szFile,System.IO.FileAttributes.Normal);
								File.Delete(szFile);
								b = false;
								break;
							}
							catch (Exception) {
								b = true;
								Thread.Sleep(100);
							}
						}
						// wenns nicht klappt, return false
						if (b)
							bRet = false;
					}

					foreach (string szDir in Directory.GetDirectories(directory)) {
						bool bSubRet = deleteDirectoryRecursive(szDir);
						if (!bSubRet)
							bRet = bSubRet;
					}
				}
			}
			catch (Exception) {
				bRet = false;
			}

			return bRet;
		}

		public static bool deleteDirectoryRecursive(string directory) {
			bool bRet = false;

			try {
				if (!Directory.Exists(directory)) {
					bRet = false;
				}
				else {
					bRet = true;

					bool b = false;

					foreach (string szFile in Directory.GetFiles(directory)) {
						b = false;
						for (int i = 0; i < 3; i++) {
							try {
								File.SetAttributes(szFile,System.IO.FileAttributes.Normal);
								File.Delete(szFile);
								b = false;
								break;
							}
							catch (Exception) {
								b = true;
								Thread.Sleep(100);
							}
						}

						// wenns nicht klappt, return false
						if (b)
							bRet = false;
					}

					foreach (string szDir in Directory.GetDirectories(directory)) {
						bool bSubRet = deleteDirectoryRecursive(szDir);
						if (!bSubRet)
							bRet = bSubRet;
					}

					// The directory is removed only after its contents, because Directory.Delete
					// without recursion fails on a non-empty directory.
					b = false;
					for (int i = 0; i < 3; i++) {
						try {
							Directory.Delete(directory);
							b = false;
							break;
						}
						catch (Exception) {
							b = true;
							Thread.Sleep(100);
						}
					}

					// wenns nicht klappt, return false
					if (b)
						bRet = false;
				}
			}
			catch (Exception) {
				bRet = false;
			}

			return bRet;
		}

		/// <summary>
		/// Empties Settings.TempFolder but keeps the folder itself.
		/// </summary>
		public static void clearTemp() {
			FileSystem.deleteDirectoryRecursive(Settings.TempFolder, true);
		}


		public static String getTempFileUsingUri(Uri uri) {
			FileSystem.FileInfo fi = new FileSystem.FileInfo(uri);
			return getTempFileUsingFilename(fi.filename);
		}

		/// <summary>
		/// A null or empty extension keeps the URI's own file name. Otherwise the URI's extension
		/// is replaced.
		/// </summary>
		public static String getTempFileUsingUri(Uri uri, string szExtension) {

			if (szExtension == null || szExtension == "")
				return getTempFileUsingUri(uri);

			FileSystem.FileInfo fi = new FileSystem.FileInfo(uri);
			return getTempFileUsingFilename(fi.basename + "." + szExtension);
		}

		public static String getSystemTempPath() {
			return System.IO.Path.GetTempPath();
		}
		
		
		/// <summary>
		/// GetTempFileName creates a zero-byte file to reserve a unique name. Deleting it leaves a
		/// name that does not exist but was unique when it was made.
		/// </summary>
		public static string getSystemTempFile() {
			string szTempFile = System.IO.Path.GetTempFileName();
			deleteFile(szTempFile);
			return szTempFile;
		}



		public static String getTempFileUsingFilename(string szFilename) {
			FileSystem.FileInfo fi = new FileSystem.FileInfo(szFilename);

			string szTempPath = Settings.TempFolder + Path.DirectorySeparatorChar;
			string szTempFile = szTempPath;

			// An empty filename, for example from a URI ending in '/', gets a random name with
			// ".tmp".
			if (fi.filename.Length == 0) {
				string szRandom = System.IO.Path.GetRandomFileName().Replace(".","");
				szTempFile += szRandom + ".tmp";
				fi = new FileSystem.FileInfo(szTempFile);
			}
			else
				szTempFile += fi.filename;
				
			// Name clashes get a counter: "report.pdf" becomes "report(1).pdf", "report(2).pdf"
			// and so on, up to 9999. The file is not created, so the name is only free at the
			// moment of the check.
			if (File.Exists(szTempFile)) {
				for(int i=1;i<10000;i++) {
					szTempFile = szTempPath + fi.basename + "(" + i.ToString() +")" + fi.filename.Substring(fi.basename.Length);
					if (File.Exists(szTempFile) == false)
						break;
				}

			}
			return szTempFile;
		}
		/// <summary>
		/// Gets a temporary file using a certain extension
		/// </summary>
		/// <param name="szExtension">Extension without '.'</param>
		/// <returns>Path to temorary file + extension</returns>
		public static string getTempFile(string szExtension) {
			return GetTempFile(szExtension);
		}

		/// <summary>
		/// Returns the size of the given file in bytes.
		/// </summary>
		public static long getSize(string szFile) {
			System.IO.FileInfo fi = new System.IO.FileInfo(szFile);
			return fi.Length;
		}

		/// <summary>
		/// GetTempDirectorySystem: gets a temporary directory using the Win32 temporary path
		/// </summary>
		/// <returns></returns>
		public static string getTempDirectorySystem() {
			string szTempDir = System.IO.Path.GetTempPath();
			string szRandomFile = System.IO.Path.GetRandomFileName().Replace(".","");

			// Only the name is chosen here; the directory is not created, so another process can
			// take it before the caller does.
			while (System.IO.Directory.Exists(szTempDir + szRandomFile)) {
				szRandomFile = System.IO.Path.GetRandomFileName().Replace(".","");
			}
			return szTempDir + szRandomFile;
		}

		/// <summary>
		/// Gets a path of a temporary directory that will not exist when returned from here!
		/// You will have to create the directory.
		/// </summary>
		/// <returns></returns>
		public static String getTempDirectory() {
			string szTempDir = Settings.TempFolder + Path.DirectorySeparatorChar;
			string szRandomFile = System.IO.Path.GetRandomFileName().Replace(".","");

			while (System.IO.Directory.Exists(szTempDir + szRandomFile)) {
				szRandomFile = System.IO.Path.GetRandomFileName().Replace(".","");
			}
			return szTempDir + szRandomFile;
		}

		public static void createDirectory(string szDir) {
			System.IO.Directory.CreateDirectory(szDir);
		}

		/// <summary>
		/// Creates a temporary directory in Settings.TempFolder and returns the full path
		/// to the new directory.
		/// </summary>
		public static string createTempDirectory() {
			string szTempDir = getTempDirectory();
			System.IO.Directory.CreateDirectory(szTempDir);
			return szTempDir;
		}


		/// <summary>
		/// Creates a temporary directory in the systems temporary folder and returns the full path
		/// to the new directory.
		/// </summary>
		public static string createSystemTempDirectory() {
			string szTempDir = getTempDirectorySystem();
			System.IO.Directory.CreateDirectory(szTempDir);
			return szTempDir;
		}


		/// <summary>
		/// Gets a temporary file path inside Settings.TempFolder. The file will not exist.
		/// </summary>
		/// <returns>A new temporary filename with full path</returns>
		public static String getTempFile() {
			return GetTempFile(null);
		}

		/// <summary>
		/// Returns the path combination making sure not to allow climbing above szPath1.
		/// Prevents directory entries like "..\" in szPath2.
		/// </summary>
		public static String safeCombinePath(String szPath1, String szPath2) {
			string szCombined = System.IO.Path.Combine(szPath1, szPath2);

			// Path.Combine returns szPath2 unchanged when it is rooted, so the StartsWith test
			// rejects absolute second parts outside szPath1, "C:\data2\x" too. The ".." test
			// catches relative climbing: "C:\data" + "..\x" gives "C:\data\..\x", which still
			// starts with "C:\data\".
			if (!(szCombined + Path.DirectorySeparatorChar).StartsWith(szPath1.TrimEnd('\\', '/') + Path.DirectorySeparatorChar) || Array.IndexOf(szPath2.Split('\\', '/'), "..") != -1)
				throw new Exception("No safe path, so go to hell");

			return szCombined;
		}

		/// <summary>
		/// This function will only strip bad char's out of the szFile parameter, but won't limit
		/// its length to 160 chars as safeFileName would do.
		/// </summary>
		public static string stripFileName(string szFile) {
			// Trim runs before characters are removed, so spaces next to removed characters stay.
			string szRet = szFile.Trim();

			foreach (char c in System.IO.Path.GetInvalidFileNameChars()) {
				szRet = szRet.Replace(c.ToString(), "");
			}

			foreach (char c in System.IO.Path.GetInvalidPathChars()) {
				szRet = szRet.Replace(c.ToString(), "");
			}

			return szRet;
		}

		/// <summary>
		/// Gets a filename that is safe to use in Windows filesystem
		/// </summary>
		public static string safeFilename(string szFile) {

			string ret = szFile.Trim();

			foreach (char c in System.IO.Path.GetInvalidFileNameChars()) {
				ret = ret.Replace(c.ToString(), "");
			}

			foreach (char c in System.IO.Path.GetInvalidPathChars()) {
				ret = ret.Replace(c.ToString(), "");
			}


			// A name without a dot keeps no extension.
			string szExtension = ret.IndexOf('.') == -1 ? "" : "." + FileSystem.getExtension(ret);
			ret = getBaseName(ret);

			// Basenames longer than 160 characters are cut to 156. The extension is not counted or
			// shortened.
			if (ret.Length > 160)
				ret = ret.Remove(156);

			return ret + szExtension;
		}

		
		private static string GetTempFile(string szExtension) {
			string szTempDir = Settings.TempFolder + Path.DirectorySeparatorChar;
			string szRandomFile = System.IO.Path.GetRandomFileName().Replace(".","");

			while (exists(szTempDir + szRandomFile)) {
				szRandomFile = System.IO.Path.GetRandomFileName().Replace(".","");
			}

			string szFile = szTempDir + szRandomFile;

			if (szExtension != null)
				szFile += "." + szExtension.TrimStart(new char[]{'.'});

			return szFile;
		}


		/// <summary>
		/// Moves a file from szFile to szTarget.
		/// </summary>
		/// <param name="szFile">Original File</param>
		/// <param name="szTarget">New location</param>
		public static void moveFile(String szFile, String szTarget) {
			moveFile(szFile, szTarget, false);
		}


		/// <summary>
		/// Moves a file from szFile to szTarget
		/// </summary>
		/// <param name="szFile">Original File</param>
		/// <param name="szTarget">New Location</param>
		/// <param name="bOverwrite">Whether an existing file should be overwritten</param>
		public static void moveFile(String szFile, String szTarget, bool bOverwrite) {
			// File.Move throws if the target exists, so overwriting needs the delete first.
			// deleteFile swallows its own errors; a failed delete shows up as the Move exception.
			if (bOverwrite) {
				if (exists(szTarget))
					deleteFile(szTarget);
			}

			System.IO.File.Move(szFile, szTarget);
		}


		public static void copyRecursive(string sourceDir, string targetDir) {
			copyRecursive(sourceDir, targetDir, false);
		}

		/// <summary>
		/// Copies a complete directory to the wished location
		/// </summary>
		public static void copyRecursive(string sourceDir, string targetDir, bool overwrite) {
			System.IO.DirectoryInfo directory = new System.IO.DirectoryInfo(sourceDir);
			System.IO.FileInfo[] files = directory.GetFiles();
			System.IO.DirectoryInfo[] directories = directory.GetDirectories();

			// Target paths put targetDir in place of sourceDir at the start of each file path.
			// Any exception ends the copy and goes on to the caller.
			foreach (string szFile in System.IO.Directory.GetFiles(sourceDir)) {
				System.IO.FileInfo fi = new System.IO.FileInfo(szFile);
				System.IO.FileInfo targetFile = new System.IO.FileInfo(targetDir + szFile.Substring(sourceDir.Length));

				ensureDirectory(getFolderName(targetFile.FullName));
				System.IO.File.Copy(fi.FullName, targetFile.FullName, overwrite);
			}

			for (int i = 0; i < directories.Length; i++) {
				createDirectory(targetDir + "\\" + directories[i].Name);
				copyRecursive(directories[i].FullName, targetDir + "\\" + directories[i].Name, overwrite);
			}
		}


		/// <summary>
		/// Copies a file
		/// </summary>
		/// <param name="szFile">File to copy</param>
		/// <param name="szTarget">Target</param>
		public static void copyFile(String szFile, String szTarget) {
			System.IO.File.Copy(szFile, szTarget);
		}


		/// <summary>
		/// Copies a file
		/// </summary>
		/// <param name="szFile">Original file</param>
		/// <param name="szTarget">Copy</param>
		/// <param name="bOverwrite">Overwrite an existing file</param>
		public static void copyFile(String szFile, string szTarget, bool bOverwrite) {
			System.IO.File.Copy(szFile, szTarget, bOverwrite);
		}


		public static bool deleteFile(String szFile) {
			try {
				System.IO.File.Delete(szFile);
			}
			catch (Exception) {
				return false;
			}
			return true;
		}

		/// <summary>
		/// Prüft, ob eine Datei gelockt ist
		/// </summary>
		/// <param name="szFile">Dateiname</param>
		/// <returns>True, wenn die Datei gelockt ist</returns>
		public static bool isFileLocked(string szFile) {
			try
			{
				// Any failure counts as locked, including a missing file or denied access.
				System.IO.FileStream fs = System.IO.File.Open(szFile, System.IO.FileMode.Open, System.IO.FileAccess.ReadWrite, System.IO.FileShare.None);
				fs.Close();
			}
			catch (Exception) {
				return true;
			}

			return false;
		}


		public static void saveStreamToFile(System.IO.Stream stream, String szFile) {
			saveFile(szFile, getStream(stream));
		}




		public static byte[] streamToByteArray(System.IO.Stream stream) {
			return getStream(stream);
		}




		private static byte[] getStream(System.IO.Stream stream) {
			return getStream(stream, 0);
		}


		public static byte[] streamToByteArray(System.IO.Stream stream, int initialLength) {
			return getStream(stream, initialLength);
		}

		/// <summary>
		/// Always reads from position 0, so the stream must be seekable. The buffer doubles when
		/// full. Example: with initialLength 4 and a 10-byte stream, the buffer grows 4 -&gt; 8
		/// -&gt; 16 and is then shrunk to 10. An empty stream yields an empty array.
		/// </summary>
		private static byte[] getStream(System.IO.Stream stream, int initialLength)
		{
			// Reset stream
			stream.Position = 0;

			if( initialLength < 1 )
			{
				// Read data in as blocks. By default, read 32K at once.
				initialLength = 32768;
			}

			byte[] buffer = new byte[initialLength];
			int read=0;

			int chunk;
			while( ( chunk = stream.Read( buffer, read, buffer.Length-read ) ) > 0 )
			{
				read += chunk;

				// When the buffer is exactly full, one byte is probed before growing. If the
				// length hint was exact, the buffer is returned as is, with no reallocation and no
				// final copy.
				if ( read == buffer.Length )
				{
					int nextByte = stream.ReadByte();


					// End of stream?
					if( nextByte == -1 )
					{
						return buffer;
					}

					// Nope. Resize buffer, put byte in.
					byte[] newBuffer = new byte[buffer.Length*2];
					Array.Copy( buffer, newBuffer, buffer.Length );
					newBuffer[read]=(byte)nextByte;
					buffer = newBuffer;
					read++;
				}
			}
			// Buffer is now too big. Shrink it.
			byte[] ret = new byte[read];
			Array.Copy( buffer, ret, read );
			return ret;
		}





		/// <summary>
		/// Gets a file and returns it as byte[]
		/// </summary>
		/// <param name="szPath"></param>
		/// <returns></returns>
		public static byte[] getFile(string szPath) {
			if (!File.Exists(szPath))
				throw new FileNotFoundException();
			using (System.IO.FileStream fs = File.OpenRead(szPath)) {
				// Passing the file length as the hint lets a file be read into a single buffer. A
				// zero-length file gives hint 0, so getStream falls back to 32768 and returns an
				// empty array.
				return getStream(fs, (int)fs.Length);
			}
		}

		/// <summary>
		/// Saves data into a file.
		/// </summary>
		/// <param name="szFile">File to create</param>
		/// <param name="data">Data to save into file</param>
		/// <returns>true, if the operation succeeded, false otherwise</returns>
		public static bool saveFile(string szFile, byte[] data) {
			bool bRet = false;
			try {
				// FileMode.Create truncates an existing file. Errors go to the console and are
				// reported only through the false result.
				using (System.IO.BinaryWriter bw = new BinaryWriter(new FileStream(szFile, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite)))
					bw.Write(data);
				bRet = true;
			}
			catch(Exception ex) {
				Console.WriteLine(ex.Message);
			}
			return bRet;
		}


		public static void writeFile(string szFile, string szText)
		{
			// Appends, and creates the file if it does not exist.
			System.IO.StreamWriter sw = System.IO.File.AppendText(szFile);
			sw.Write(szText);
			sw.Close();
		}


		public static void log(string szFile, string szMessage)
		{
			bool bWrite = false;
			int iTrys = 0;
			// Up to 8 attempts 250 ms apart, about 2 s in total. After that the message is dropped
			// without an error.
			while (!bWrite && iTrys < 8) {
				try {
					using (System.IO.StreamWriter sw = System.IO.File.AppendText(szFile))
						sw.Write(szMessage + sw.NewLine);
					bWrite = true;
				}
				catch (Exception) {
					// failed to lock
					iTrys++;

					Thread.Sleep(250);
				}
			}
		}


		public static string getExtensionByMime(string szMime) {

			using (Microsoft.Win32.RegistryKey hkey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(@"MIME\Database\Content type"))
			// Returns "" when the key or the value is missing. A leading dot is removed from the
			// result.
			if (hkey != null) {
				string szRet = (string)hkey.GetValue(szMime);

				if (szRet != null)
					return szRet.TrimStart(new char[]{'.'});
			}


			return "";
		}

		/// <summary>
		/// Gets the directory's free space
		/// </summary>
		public static long getFreeSpace(string szPath) {
			// DriveInfo accepts a drive letter or root and rejects UNC paths. A drive that is not
			// ready, such as an empty removable drive, reports 0.
			DriveInfo drive = new DriveInfo(szPath);
			if (drive.IsReady) {
				return drive.AvailableFreeSpace;
			}

			return 0;
		}


		/// <summary>
		/// Determines whether the specified file is locked
		/// </summary>
		/// <param name="file">The file.</param>
		/// <returns>
		/// 	<c>true</c> if the specified file is locked; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsFileLocked(System.IO.FileInfo file) {
			System.IO.FileStream stream = null;
			try {
				// Only IOException counts as locked. FileNotFoundException is one, so a missing
				// file also reports true. UnauthorizedAccessException propagates to the caller.
				stream = file.Open(System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.None);
			}
			catch (System.IO.IOException) {
				return true;
			}
			finally {
				if (stream != null)
					stream.Close();
			}

			return false;
		}
	}
}
