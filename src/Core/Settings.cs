/*
 * Holds the program's options as one shared instance, built on first use from an XML file in the
 * local application data folder, with default values when loading fails. Save writes an instance
 * back to that file.
 */
namespace AutoHistory.Core
{
	using System;
	using System.Xml.Serialization;
	using System.IO;

	[Serializable]
	public class Settings
	{
		static Settings instance;

		#region Public properties

		public int MaxHistoryFiles { get; set; }

		public int Language { get; set; }

		public bool UseGlobalHistoryLocation { get; set; }

		public string GlobalHistoryLocation { get; set; }

		public bool IsPaneVisible { get; set; }

		#endregion Public properties

		#region Constructor

		/// <summary>
		/// XmlSerializer needs this public parameterless constructor to create instances.
		/// </summary>
		public Settings()
		{
		}

		#endregion Constructor

		#region Public methods

		public static Settings Instance
		{
			get
			{
				if (instance == null)
					instance = Load();

				// Load returns null on any error, such as a missing or malformed file; the
				// defaults then are zero, false and null.
				if (instance == null)
					instance = new Settings();

				return instance;
			}
		}

		static string GetSettingsFile()
		{
			string localData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
			localData = Path.Combine(localData, "AutoHistory");
			if (!Directory.Exists(localData))
				Directory.CreateDirectory(localData);

			localData = Path.Combine(localData, "Settings.xml");
			return localData;
		}

		public void Save()
		{
			try
			{
				XmlSerializer serializer = new XmlSerializer(typeof(Settings));
				// FileMode.Create truncates an existing file, so no old XML is left after the new
				// content.
				using (Stream stream = new FileStream(GetSettingsFile(), FileMode.Create))
				{
					serializer.Serialize(stream, this);
				}
			}
			catch
			{
				throw;
			}
		}

		#endregion Public methods

		#region Private methods

		static Settings Load()
		{
			try
			{
				Settings settings = null;
				XmlSerializer serializer = new XmlSerializer(typeof(Settings));
				using (Stream stream = new FileStream(GetSettingsFile(), FileMode.Open))
				{
					settings = (Settings)serializer.Deserialize(stream);
				}

				return settings;
			}
			catch (Exception)
			{
				return null;
			}
		}

		#endregion Private methods
	}
}
