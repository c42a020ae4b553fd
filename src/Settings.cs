/*
 * Holds the application settings, loaded from and saved to settings.json beside the executable
 * with Newtonsoft.Json, and keeps settings.json.bak as a fallback copy. Load replaces the static
 * Global instance, then fills any null collections so callers can use them directly. Per-site
 * values live in UrlSettings, keyed by host name, and GetUrlSettings creates each one on first
 * request. Save serializes the instance it is called on.
 */
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace PeldeRen {

    public class Settings {
        public bool UseSystemProxy { get; set; }

        public UrlSetting GetUrlSettings(Uri uri) {
            UrlSetting s;
            if (UrlSettings.TryGetValue(uri.DnsSafeHost, out s)) return s;

            UrlSettings[uri.DnsSafeHost] = s = new UrlSetting();
            return s;
        }

        public UrlSetting GetUrlSettings(Browsers.BrowserBase browser) {
            return GetUrlSettings(browser.GetUrl());
        }

        /// <summary>
        /// Built from the static SettingsFolder when each instance is created.
        /// </summary>
        private readonly string _settingsFile = SettingsFolder + @"\settings.json";
        public void Save() {
            // The old backup is removed, the current file is copied to the backup, and then the
            // new JSON is written. If the written file turns out empty, it is replaced by the
            // backup copy made just before.
            if (File.Exists(_settingsFile + ".bak")) File.Delete(_settingsFile + ".bak");
            if (File.Exists(_settingsFile)) File.Copy(_settingsFile, _settingsFile + ".bak");
            File.WriteAllText(_settingsFile, JsonConvert.SerializeObject(this, Formatting.Indented));
            if (File.ReadAllBytes(_settingsFile).Length == 0) {
                File.Delete(_settingsFile);
                File.Copy(_settingsFile + ".bak", _settingsFile);
            }
        }

        public bool Exists() { return File.Exists(_settingsFile); }

        public bool Load() {
            // Returns false only when no settings file exists; otherwise, once it finishes, it
            // returns true even if reading or parsing failed.
            if (!Exists()) return false;

            Log.Information("Reading settings from {0}", _settingsFile);

            string data = null;

            try {
                data = File.ReadAllText(_settingsFile);
                Log.Verbose("Settings content length {0}", data.Length);
                // An empty file is replaced by its backup, if there is one, and read again. If
                // the backup is empty or missing too, the user is told below.
                if (string.IsNullOrEmpty(data) && File.Exists(_settingsFile + ".bak")) {
                    File.Delete(_settingsFile);
                    File.Copy(_settingsFile + ".bak", _settingsFile);
                    data = File.ReadAllText(_settingsFile);
                }
                if (string.IsNullOrEmpty(data))
                    MessageBox.Show(
                        string.Format(
                            "De configuratie is gevonden, maar het bestand '{0}' is leeg. Dat kan voorkomen indien de harde schijf recent is volgelopen", _settingsFile),
                        "Fout bij opstarten", MessageBoxButtons.OK, MessageBoxIcon.Error);

            }
            catch (Exception ex) {
                MessageBox.Show(
                    string.Format(
                        "De configuratie is gevonden, alleen was er een fout bij het benaderen van het bestand '{0}', {1}",
                        _settingsFile, ex), "Fout bij opstarten", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            // Global is replaced only when parsing succeeds; on empty data or a parse error it
            // keeps the instance it held before.
            if (!string.IsNullOrEmpty(data)) {
                try {
                    Global = JsonConvert.DeserializeObject<Settings>(data);
                }
                catch (Exception ex) {
                    MessageBox.Show(
                        string.Format(
                            "De configuratie is gevonden, alleen is de indeling niet geldig: '{0}', {1}", _settingsFile,
                            ex), "Fout bij opstarten", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }

            // Makes sure a backup exists after the first load by copying the current file as it
            // is.
            if (!File.Exists(_settingsFile + ".bak")) File.Copy(_settingsFile, _settingsFile + ".bak");

            // The JSON may omit these values or hold explicit nulls for them, so defaults are put
            // back here.
            if (Global == null) Global = new Settings();
            if (Global.UrlSettings == null) Global.UrlSettings = new Dictionary<string, UrlSetting>();
            if (Global.Scanners == null) Global.Scanners = new List<Scanner>();
            return true;
        }

        /// <summary>
        /// The shared instance used across the application; Load replaces it.
        /// </summary>
        public static Settings Global = new Settings();

        /// <summary>
        /// The directory of the executing assembly, so the settings file sits beside the program
        /// rather than in a user profile.
        /// </summary>
        public static string SettingsFolder => Path.GetDirectoryName(
            Assembly.GetExecutingAssembly().Location);

        /// <summary>
        /// Creates the PeldeRen\Temp folder under local application data whenever it is missing,
        /// and returns its path on each access.
        /// </summary>
        public static string TempFolder {
            get {
                string fullPathToTempFolder = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "PeldeRen", "Temp");
                if(!Directory.Exists(fullPathToTempFolder)){
                    Directory.CreateDirectory(fullPathToTempFolder);
                }
                return fullPathToTempFolder;
            }
        }

        public bool UseProxy { get; set; }
        public string ProxyHost { get; set; }
        public int ProxyPort { get; set; }
        public List<Environment> Environments { get; set; } = new List<Environment>();
        public bool ShowInTaskBar { get; set; } = true;

        public bool DebugMode { get; set; }
        public bool SuppressQuitQuestion { get; set; }

        public List<Scanner> Scanners { get; set; } = new List<Scanner>();

        public FormSelectScannerSource.ScanSources RememberScanSource { get; set; }

        /// <summary>
        /// Host keys in this initial dictionary compare case-insensitively under the invariant
        /// culture.
        /// </summary>
        public Dictionary<string, UrlSetting> UrlSettings { get; set; } = new Dictionary<string, UrlSetting>(StringComparer.InvariantCultureIgnoreCase);

        public class Environment {
            public string Url { get; set; }
            public string DisplayName { get; set; }
            public int DisableProxy { get; set; }
        }

        public class UrlSetting {
            public string LoginName { get; set; }
            public byte[] Password { get; set; }
            public string Color { get; set; }
            public int BuildNumber { get; set; }
        }

        public class Scanner {
            public string DeviceId { get; set; }
            public double Height { get; set; }
            public double Width { get; set; }
            public int Dpi { get; set; }
        }
    }

}
