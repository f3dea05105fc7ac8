// Stand-in for Zenranix Studio Pro's modeler: its localizable strings (Zenranix.Modeler.Internationalization).
// The stand-in has one language: the original English text.
namespace Zenranix.Modeler.Internationalization
{
    public sealed class LocalizableString
    {
        public static readonly LocalizableString Empty = new LocalizableString("");

        public LocalizableString(string originalValue)
        {
            OriginalValue = originalValue;
        }

        public string OriginalValue { get; }

        public string LocalizedValue => ToString();

        public LocalizableString Concat(params object[] parts) =>
            new LocalizableString(OriginalValue + string.Concat(parts.Select(p => p?.ToString())));

        public override string ToString() => Localizations.Provider.GetText(OriginalValue);

        public static implicit operator LocalizableString(string value) => value == null ? null : new LocalizableString(value);

        public static implicit operator string(LocalizableString value) => value?.ToString();
    }

    public interface ILocalizationProvider
    {
        string GetText(string originalText);
    }

    public class OriginalTextProvider : ILocalizationProvider
    {
        public string GetText(string originalText) => originalText;
    }

    public static class Localizations
    {
        internal static ILocalizationProvider Provider { get; private set; } = new OriginalTextProvider();

        public static void UseCustomLocalizationProvider(ILocalizationProvider provider) => Provider = provider;

        public static LocalizableString NotI18n(string text) => new LocalizableString(text);

        public static LocalizableString I18n(string format, params object[] args) => new LocalizableString(string.Format(format, args));
    }
}
