/*
 * Declares members for registering a resource manager per language, setting the current culture,
 * translating a key and exposing a replacement table.
 */
using System.Collections.Generic;
using System.Resources;
using System.Globalization;

namespace Utils.Translation
{
    public interface ITranslationProvider
    {
        void AddManager(TranslationProviderLanguage lang, ResourceManager manager);

        /// <summary>
        /// Write-only, so callers cannot read the current culture back through this interface.
        /// </summary>
        CultureInfo CurrentLanguage { set; }
        object Translate(string key);
        IEnumerable<CultureInfo> Languages { get; }
        IList<KeyValuePair<string, string>> ReplacementTable { get; set; }
    }
}
