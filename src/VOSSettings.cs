/*
 * Holds the user's add-in settings (principal, license key, init date text, version and a
 * hide-completed flag) as one process-wide instance stored as XML under the local application data
 * folder. GetInstance reads the file through XmlSerializer on first use and, if the file is
 * absent, creates defaults and writes them at once. Setters and ToggleHideCompleted change only
 * memory; Save or UpdateVersion writes the whole object back. XmlSerializer runs the constructor
 * when it deserializes, so the defaults are set first and then replaced by the values in the file.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

namespace TasksAndProjectsOutlookAddin
{
	[Serializable]
	public class VOSSettings
	{
		private static String SETTINGS_DIRECTORY_PATH = "\\CalraDexSuite";
		private static String SETTINGS_FILE_PATH = "\\vos2Settings.xml";
		public static string DATE_FORMAT = "dd/MM/yyyy";
		
		public VOSSettings()
		{
			ResetInit();
			_principal = "";
			_licenseKey = "";
			_version = DataModel.VERSION;
		}

		private String _principal;

		public String Principal
		{
			get { return _principal; }
			set { _principal = value; }
		}

		private String _licenseKey;

		public String LicenseKey
		{
			get { return _licenseKey; }
			set { _licenseKey = value; }
		}

		private String _init;

		public String Init
		{
			get { return _init; }
			set { _init = value; }
		}

		private String _version;

		public String Version
		{
			get { return _version; }
			set { _version = value; }
		}

		public void UpdateVersion()
		{
			Version = DataModel.VERSION;
			Save();
		}

		private bool _hideCompleted;

		public bool HideCompleted
		{
			get { return _hideCompleted; }
			set { _hideCompleted = value; }
		}


		private static VOSSettings _instance;

		/// <summary>
		/// Not synchronized; the first call decides whether the file is read or created. If reading
		/// throws, the exception reaches the caller and _instance stays null.
		/// </summary>
		public static VOSSettings GetInstance()
		{
			if( _instance == null )
			{
				_instance = LoadSettings();
			if( _instance == null )
			{
				_instance = new VOSSettings();
				_instance.Save();
			}
			}
			return _instance;

		}

		private static VOSSettings LoadSettings()
		{
			if(File.Exists(getSettingsFilePath()))
			{
				// Create an XmlSerializer    
				XmlSerializer serializer = new XmlSerializer(typeof(VOSSettings));
				// Open the file containing the data that you want to serialize.
				using (Stream fs = new FileStream(getSettingsFilePath(), FileMode.Open, FileAccess.Read))
				{
					XmlReaderSettings readerSettings = new XmlReaderSettings();
					// DTDs in the file are ignored and no external resources are resolved while
					// reading.
					readerSettings.DtdProcessing = DtdProcessing.Ignore;
					readerSettings.XmlResolver = null;
					XmlReader reader = XmlReader.Create(fs, readerSettings);
					// Deserialize the address information from theXML file. The stream is closed
					// whether or not the read succeeds.
					return (VOSSettings)serializer.Deserialize(reader);
				}
			}
			// Null only when the file is absent, which makes GetInstance create and save defaults.
			return null;
		}

		public void Save()
		{
			// The directory is created first, since FileMode.Create cannot make a missing folder;
			// the existing file is then overwritten.
			initSettingsDirectory();
			//Saving
			// Create an XmlSerializer 
			XmlSerializer serializer = new XmlSerializer(typeof(VOSSettings));
			// Open the file containing the data that you want to serialize.
			using (Stream fs = new FileStream(getSettingsFilePath(), FileMode.Create,FileAccess.Write, FileShare.None))
			{
				// Serialize the address information, and store it in theXML file.
				serializer.Serialize(fs, this);
			}
		}

		public void ResetInit()
		{
			// Stores the current local date as text in DATE_FORMAT, day, month and four-digit
			// year, not as a DateTime.
			_init = String.Format("{0:" + DATE_FORMAT + "}", DateTime.Now);
		}

		private void initSettingsDirectory()
		{
			if (!Directory.Exists(getSettingsDirPath()))
			{
				Directory.CreateDirectory(getSettingsDirPath());
			}
		}

		private static String getSettingsDirPath()
		{
			// The constants carry their own leading backslashes, so plain concatenation builds the
			// folder and file paths.
			return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
				SETTINGS_DIRECTORY_PATH;
		}

		private static String getSettingsFilePath()
		{
			return getSettingsDirPath() + SETTINGS_FILE_PATH;
		}

		internal void ToggleHideCompleted()
		{
			// Flips only the value in memory; Save must follow for it to persist.
			_hideCompleted = !_hideCompleted;
		}
	}
}
