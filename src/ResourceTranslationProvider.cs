/*
 * Looks up translated strings in ResourceManager lists kept per culture, falls back to a default
 * list, then substitutes placeholders. The constructor binds both the Polish culture's slot and
 * the active list to the same default list, so managers added for Polish also serve as the
 * fallback for every language. Setting CurrentLanguage switches the active list, and Translate
 * searches the active list and then the default one. Each hit passes through ApplyReplacements
 * using ReplacementTable.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Resources;
using Utils.Translation;

/// <summary>
/// Provides translations based on <see cref="ResourceManager"/>, something similar to
/// <see cref="System.Web.HttpContext.GetLocalResourceObject"/> and
/// <see cref="System.Web.HttpContext.GetGlobalResourceObject"/>.
/// </summary>
sealed class ResourceTranslationProvider : ITranslationProvider
{
    private readonly IList<ResourceManager>
        _defaultResources = new List<ResourceManager>();

    private readonly IDictionary<CultureInfo, IList<ResourceManager>>
        _resources = TranslationProviderLanguage.VisibleLanguages.ToDictionary(p => p.GetCulture(),
                                                                               p => (IList<ResourceManager>)new List<ResourceManager>());

    private IList<ResourceManager> _custom;

    private IList<KeyValuePair<string, string>> _replacement;

    public ResourceTranslationProvider()
    {
        _custom = _defaultResources;
        _resources[TranslationProviderLanguage.Polish.GetCulture()] = _defaultResources;
    }

    public void AddManager(TranslationProviderLanguage language, ResourceManager manager)
    {
        // A language whose culture has no entry is ignored silently, and adding the same manager
        // twice has no effect.
        if (!_resources.TryGetValue(language.GetCulture(), out var list))
            return;

        if (!list.Contains(manager))
            list.Add(manager);
    }

    /// <summary>
    /// Sets the current selected language.
    /// </summary>
    public CultureInfo CurrentLanguage
    {
        set
        {
            // An unknown culture leaves the previous selection unchanged.
            if (_resources.TryGetValue(value, out var list))
                _custom = list;
        }
    }

    public object Translate(string str)
    {
        object result;
        if (((result = SearchResource(str, _custom)) == null) &&
            ((result = SearchResource(str, _defaultResources)) == null))
            return null;

        return result;
    }

    private object SearchResource(string name, IEnumerable<ResourceManager> managers)
    {
        if (managers == null)
            return null;

        string result = null;
        // The first manager that returns a non-null string wins, so managers added earlier take
        // precedence.
        foreach (var man in managers)
            if ((result = man.GetString(name)) != null)
                break;

        return ApplyReplacements(result);
    }

    public string ApplyReplacements(string text)
    {
        if ((ReplacementTable != null) && (text != null))
            foreach (var pair in ReplacementTable)
                text = text.Replace("<<" + pair.Key + "<<", pair.Value);

        return text;
    }

    public IEnumerable<ResourceManager> GetManagers()
    {
        return _defaultResources;
    }

    public IEnumerable<CultureInfo> Languages => _resources.Keys;

    public IList<KeyValuePair<string, string>> ReplacementTable
    {
        get => _replacement;
        set => _replacement = value;
    }
}
