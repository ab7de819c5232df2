/*
 * Keeps the user's options in one lazily created shared instance, stored as XML at
 * "AutoHistory\Settings.xml" under the local application data folder. The first read of Instance
 * tries to deserialize that file. If reading fails for any reason, it falls back to a new object
 * holding type defaults. Callers change properties on Instance and then call Save, which rewrites
 * the whole file from the current object.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace AutoHistory
{
    /// <summary>
    /// Class with all settings for Auto History.
    /// Saves and loads settings to %LocalApplicationData%\AutoHistory\Settings.xml
    /// </summary>
    [Serializable()]
    public class Settings
    {
        #region private class variables

        /// <summary>
        /// Cached object shared by every caller; stays null until Instance is first read.
        /// </summary>
        static Settings instance;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor for the user settings class
        /// </summary>
        public Settings()
        {
        }

        #endregion

        #region Public Static Interfaces

        public static Settings Instance
        {
            get
            {
                if (Settings.instance == null)
                    Settings.instance = Load();

                // Load returns null for a missing or unreadable file, so defaults apply:
                // MaxHistoryFiles 0, which makes HistoryManager cleanup keep every copy, and
                // UseGlobalHistoryLocation false. Once this default is cached, Load is not tried
                // again.
                if (Settings.instance == null)
                    Settings.instance = new Settings();

                return Settings.instance;
            }
        }

        #endregion

        #region Private static methods

        #region Get the right settings file for Windows XP and Windows 7
        private static string GetSettingsFile()
        {
            string settingsDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "AutoHistory");

            // Creating the folder here lets Save succeed on first run, when no settings have been
            // written yet.
            if (!Directory.Exists(settingsDirectory))
            {
                Directory.CreateDirectory(settingsDirectory);
            }

            return Path.Combine(settingsDirectory, "Settings.xml");
        }
        #endregion

        #endregion

        #region Private methods

        /// <summary>
        /// Save the user settings for this user
        /// </summary>
        public void Save()
        {
            try
            {
                XmlSerializer xs = new XmlSerializer(typeof(Settings));
                // FileMode.Create truncates an existing file, so no trailing XML from a longer
                // earlier save survives.
                using (FileStream f = new FileStream(GetSettingsFile(), FileMode.Create))
                {
                    xs.Serialize(f, this);
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Load the user settings for this user
        /// </summary>
        /// <returns></returns>
        private static Settings Load()
        {
            try
            {
                Settings set = null;
                XmlSerializer xs = new XmlSerializer(typeof(Settings));
                // FileMode.Open throws when the file doesn't exist; the catch below turns that
                // into null.
                using (FileStream f = new FileStream(GetSettingsFile(), FileMode.Open))
                {
                    set = (Settings)xs.Deserialize(f);
                }
                return set;
            }
            catch (Exception)
            {
                return null;
            }
        }

        #endregion

        #region public interfaces

        public int MaxHistoryFiles
        {
            get { return this.maxHistoryFiles; }
            set { this.maxHistoryFiles = value; }
        }
        /// <summary>
        /// XmlSerializer writes the public read-write properties, not these private backing fields.
        /// </summary>
        int maxHistoryFiles;

        public int Language
        {
            get { return this.language; }
            set { this.language = value; }
        }
        int language;

        public bool UseGlobalHistoryLocation
        {
            get { return this.useGlobalHistoryLocation; }
            set { this.useGlobalHistoryLocation = value; }
        }
        /// <summary>
        /// When true, HistoryManager builds history paths under GlobalHistoryLocation instead of a
        /// hidden ".AutoHistory" folder beside each file.
        /// </summary>
        bool useGlobalHistoryLocation;

        public string GlobalHistoryLocation
        {
            get { return this.globalHistoryLocation; }
            set { this.globalHistoryLocation = value; }
        }
        /// <summary>
        /// Null by default, so global history needs this set before use.
        /// </summary>
        string globalHistoryLocation;

        /// <summary>
        /// Gets or sets a value indicating whether the revision pane is visible.
        /// </summary>
        /// <value>
        /// <c>true</c> if the revision pane is visible; otherwise, <c>false</c>.
        /// </value>
        public bool IsPaneVisible
        {
            get { return this.isPaneVisible; }
            set { this.isPaneVisible = value; }
        }
        bool isPaneVisible;

        #endregion
    }
}
