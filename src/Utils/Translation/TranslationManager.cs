/*
 * Provides a lazily created singleton that owns a resource-based translation provider and the
 * current UI language. On construction it takes the language from AppConfig and pushes it to the
 * provider. Later assignments do the same and raise LanguageChanged, but only when the culture
 * differs. Lookups go through Translate, which returns the provider's value or the key wrapped in
 * "!!" marks. TranslationProviderLanguage fixes the four cultures the application offers.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;

namespace Utils.Translation
{
	public class TranslationManager
	{
		#region Fields

		readonly ITranslationProvider _provider = new ResourceTranslationProvider();
		CultureInfo _currentLanguage;

		#endregion

		#region Singleton

		static TranslationManager _instance;

		TranslationManager()
		{
			// Read from local file
			CurrentLanguage = AppConfig.Instance.GetCultureInfo();
		}

		#endregion

		#region Events

		public event EventHandler LanguageChanged;

		void OnLanguageChanged()
		{
			if (LanguageChanged != null)
				LanguageChanged(this, EventArgs.Empty);
		}

		#endregion

		#region Methods

		public CultureInfo CurrentLanguage
		{
			get
			{
				return _currentLanguage;
			}
			set
			{
				// Assigning an equal culture does nothing: there is no provider update and no
				// event.
				if (!value.Equals(_currentLanguage))
				{
					_currentLanguage = value;
					TranslationProvider.CurrentLanguage = value;
					OnLanguageChanged();
				}
			}
		}

		public IEnumerable<CultureInfo> Languages
		{
			get
			{
				return TranslationProvider.Languages;
			}
		}

		public static TranslationManager Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new TranslationManager();
				}
				return _instance;
			}
		}

		public ITranslationProvider TranslationProvider
		{
			get
			{
				return _provider;
			}
		}

		public static string GetString(string key)
		{
			// ToString turns non-string resources into text; a missing key comes back as its
			// marked placeholder.
			return Instance.Translate(key).ToString();
		}

		public object Translate(string key)
		{
			if (TranslationProvider != null)
			{
				object o = TranslationProvider.Translate(key);
				if (o != null)
					return o;
			}
			// Reached when the provider returns null, so a missing key "Save" gives "!!Save!!".
			return string.Format("!!{0}!!", key);
		}

		#endregion
	}

	/// <summary>
	/// Fixed catalogue of offered languages, built once by the static constructor. VisibleLanguages
	/// holds pl-PL, en-US, fr-FR and de-DE, and drives both AppConfig's culture lookup and its
	/// fallback check.
	/// </summary>
	public sealed class TranslationProviderLanguage
	{
		#region Fields

		public static TranslationProviderLanguage Polish;
		public static TranslationProviderLanguage English;
		public static TranslationProviderLanguage French;
		public static TranslationProviderLanguage German;

		public static List<TranslationProviderLanguage> VisibleLanguages;
		CultureInfo _cultureInfo;

		#endregion

		#region Constructors

		static TranslationProviderLanguage()
		{
			Polish = new TranslationProviderLanguage();
			Polish.SetCultureInfo(new CultureInfo("pl-PL"));

			English = new TranslationProviderLanguage();
			English.SetCultureInfo(new CultureInfo("en-US"));

			French = new TranslationProviderLanguage();
			French.SetCultureInfo(new CultureInfo("fr-FR"));

			German = new TranslationProviderLanguage();
			German.SetCultureInfo(new CultureInfo("de-DE"));

			VisibleLanguages = new List<TranslationProviderLanguage> { Polish, English, French, German };
		}

		#endregion

		#region Members

		internal CultureInfo GetCulture()
		{
			return _cultureInfo;
		}

		void SetCultureInfo(CultureInfo c)
		{
			_cultureInfo = c;
		}

		#endregion
	}
}
