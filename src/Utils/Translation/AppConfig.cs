/*
 * Holds the process-wide application settings (a visual style flag, a language code and a shared
 * files folder) as an XML-serialized singleton. The first read of Instance calls CheckOrCreate.
 * That method deserializes the settings file under the common application data PLASMA folder. If
 * the file is missing or unreadable, it instead builds defaults from an install-folder language
 * file or the UI culture. Either path then imports SharedFilesLocation from a leftover
 * ServiceConfig file and deletes that file. SaveAppConfig writes the current state back to the
 * same path.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace Utils.Translation
{
	[XmlRoot("AppConfig")]
	public class AppConfig
	{
		static AppConfig _instance;

		bool _useRichVisualStyles;
		string _languageCode;
		string _sharedFilesLocation;

		/// <summary>
		/// Computed once at type initialization, and both loading and saving use it, so changing it
		/// moves where settings are read and written.
		/// </summary>
		static string AppConfigFilePath = Path.Combine(
			string.Format("{0}\\PLASMA", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)),
			Files.AppConfigFile);

		/// <summary>
		/// Defaults used when no settings file loads: rich styles off, the language from the
		/// install folder's language file if present and otherwise the UI culture's two-letter
		/// code, and the shared PLASMA folder.
		/// </summary>
		AppConfig()
		{
			UseRichVisualStyles = false;

			// Read from local file
			var localPath = new Uri(System.Reflection.Assembly.GetExecutingAssembly().CodeBase).LocalPath;
			// CodeBase is a URI; its unescaped local path gets Windows separators before it is
			// combined.
			var installPath = Path.GetDirectoryName(Path.GetDirectoryName(localPath)).Replace("/", "\\");
			// The directory two levels above the executing assembly's file is taken as the install
			// folder, and the whole file text becomes the code without trimming.
			if (installPath != null && File.Exists(Path.Combine(installPath, Files.UserLanguageCode)))
			{
				LanguageCode = File.ReadAllText(Path.Combine(installPath, Files.UserLanguageCode));
			}
			else
			{
				LanguageCode = System.Threading.Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;
			}

			SharedFilesLocation = string.Format(@"{0}\PLASMA", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
		}

		public bool UseRichVisualStyles
		{
			get
			{
				return _useRichVisualStyles;
			}
			set
			{
				_useRichVisualStyles = value;
			}
		}

		public string LanguageCode
		{
			get
			{
				return _languageCode;
			}
			set
			{
				_languageCode = value;
			}
		}

		public string SharedFilesLocation
		{
			get
			{
				return _sharedFilesLocation;
			}
			set
			{
				_sharedFilesLocation = value;
			}
		}

		/// <summary>
		/// A visible language's two-letter code gives that language's culture ("fr" gives fr-FR).
		/// Returns null when LanguageCode is unset or not a culture name the framework accepts, so
		/// callers must handle null.
		/// </summary>
		public CultureInfo GetCultureInfo()
		{
			CultureInfo cultureInfo;

			if (LanguageCode == null)
			{
				return null;
			}

			// Matching is on two-letter names, so a stored "de" resolves to de-DE, while a full
			// code such as "en-US" matches nothing here and falls through to the CultureInfo
			// constructor.
			var visible = TranslationProviderLanguage.VisibleLanguages.FirstOrDefault(l => l.GetCulture().TwoLetterISOLanguageName == LanguageCode);
			if (visible != null)
			{
				return visible.GetCulture();
			}

			// Any constructor failure, such as an unknown culture name, becomes a null result
			// instead of propagating.
			try
			{
				cultureInfo = new CultureInfo(LanguageCode);
			}
			catch
			{
				cultureInfo = null;
			}

			return cultureInfo;
		}

		/// <summary>
		/// Only the two-letter name is kept, so de-AT stores "de", which GetCultureInfo later
		/// resolves to de-DE.
		/// </summary>
		public void SetCultureInfo(CultureInfo info)
		{
			LanguageCode = info.TwoLetterISOLanguageName;
		}

		public static AppConfig Instance
		{
			get
			{
				// Creation is deferred to the first access, and later reads return the same
				// object.
				if (_instance == null)
				{
					CheckOrCreate();
				}

				return _instance;
			}
		}

		static void CheckOrCreate()
		{
			try
			{
				if (File.Exists(AppConfigFilePath))
				{
					// FileShare.None makes the open fail if another handle already has the file.
					// That exception lands in the catch below, and defaults are used instead.
					using (Stream stream = new FileStream(AppConfigFilePath, FileMode.Open, FileAccess.Read, FileShare.None))
					{
						XmlSerializer serializer = new XmlSerializer(typeof(AppConfig));
						_instance = (AppConfig)serializer.Deserialize(stream);
					}

					// Runs only after a successful deserialize; the fallback paths reach it
					// through CreateAppConfig.
					UpdateExistingAppConfigFile();
				}
				else
				{
					CreateAppConfig();
				}
			}
			catch (Exception)
			{
				CreateAppConfig();
			}

			// default language code is set to English if the language from the language file is not visible anymore
			if (TranslationProviderLanguage.VisibleLanguages.All(l => l.GetCulture().TwoLetterISOLanguageName != _instance.LanguageCode))
			{
				// Comparison is against two-letter names, so "fr" survives while "en-US" or
				// "fr-FR" is rewritten to "en-US" on every load. GetCultureInfo then resolves
				// "en-US" through the CultureInfo constructor.
				_instance.LanguageCode = "en-US";
			}
		}

		/// <summary>
		/// Migrates one value: if a ServiceConfig file exists in the PLASMA folder, its
		/// SharedFilesLocation overwrites the instance's. The file is then deleted, so the import
		/// happens at most once. _instance must already be set.
		/// </summary>
		static void UpdateExistingAppConfigFile()
		{
			var path = string.Format(@"{0}\PLASMA", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
			var filePath = Path.Combine(path, Files.ServiceConfigFile);
			if (!File.Exists(filePath))
				return;

			using (Stream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.None))
			{
				XmlSerializer serializer = new XmlSerializer(typeof(ServiceConfig));
				ServiceConfig config = (ServiceConfig)serializer.Deserialize(stream);
				_instance.SharedFilesLocation = config.SharedFilesLocation;
			}
			// Runs only after a successful read; a read failure propagates and leaves the file for
			// the next attempt.
			File.Delete(filePath);
		}

		static void CreateAppConfig()
		{
			_instance = new AppConfig();
			UpdateExistingAppConfigFile();
		}

		public void SaveAppConfig()
		{
			try
			{
				// FileMode.Create truncates any existing file, and WriteThrough asks the OS to
				// bypass its write cache. Failures are only logged, so callers get no signal that
				// the save did not happen.
				using (Stream stream = new FileStream(AppConfigFilePath, FileMode.Create, FileAccess.Write, FileShare.None, 4096, FileOptions.WriteThrough))
				{
					XmlSerializer serializer = new XmlSerializer(typeof(AppConfig));
					serializer.Serialize(stream, this);
				}
			}
			catch (Exception ex)
			{
				Logger.WriteException(ex);
			}
		}
	}
}
