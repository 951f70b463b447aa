// Stand-in for WELNEVEL.SystemEx.Localization (not served): translators over resx resources.
using System;
using System.ComponentModel;
using System.Globalization;
using System.Resources;

namespace WELNEVEL.SystemEx.Localization
{
    public interface ITranslationProvider
    {
        /// <summary>The text of the key, or null when there is none.</summary>
        string Translate(string key);
    }

    public class ResxTranslationProvider : ITranslationProvider
    {
        private readonly ResourceManager _resources;

        /// <param name="resourceType">The class generated from the resx.</param>
        public ResxTranslationProvider(Type resourceType)
        {
            _resources = new ResourceManager(resourceType);
        }

        public string Translate(string key)
        {
            return _resources.GetString(key, CultureInfo.CurrentUICulture);
        }
    }

    public abstract class ATranslator<T> where T : ATranslator<T>, new()
    {
        public abstract ITranslationProvider Provider { get; }
        public abstract string Resource { get; }

        public static string Localise(string key)
        {
            return Translation.Localise(typeof(T), key);
        }
    }

    public class LocalizedDisplayNameAttribute : DisplayNameAttribute
    {
        public LocalizedDisplayNameAttribute(string key, Type translator)
            : base(key)
        {
            Translator = translator;
        }

        public Type Translator { get; private set; }

        public override string DisplayName
        {
            get { return Translation.Localise(Translator, DisplayNameValue); }
        }
    }

    public class LocalizedDescriptionAttribute : DescriptionAttribute
    {
        public LocalizedDescriptionAttribute(string key, Type translator)
            : base(key)
        {
            Translator = translator;
        }

        public Type Translator { get; private set; }

        public override string Description
        {
            get { return Translation.Localise(Translator, DescriptionValue); }
        }
    }

    internal static class Translation
    {
        /// <summary>The text of the key from the translator's provider, or the key itself.</summary>
        public static string Localise(Type translator, string key)
        {
            var provider = (ITranslationProvider)translator.GetProperty("Provider").GetValue(Activator.CreateInstance(translator));
            return (provider != null ? provider.Translate(key) : null) ?? key;
        }
    }
}

namespace WELNEVEL.SystemEx.Localization.XamlMarkupExtension
{
    /// <summary>Bindable translation of a key, for bindings on its Value.</summary>
    public class TranslationData
    {
        private readonly string _key;
        private readonly Type _translator;

        public TranslationData(string key, Type translator)
        {
            _key = key;
            _translator = translator;
        }

        public string Value
        {
            get { return Translation.Localise(_translator, _key); }
        }
    }
}
