/*
 * Builds the accessibility panel. It turns each stored UI language code into a display item,
 * preselects the stored language and font size, and writes both back in SaveAccessibilitySettings.
 * LanguageChanged shows a translator credit taken from the selected language's resources, and it
 * also runs once from the constructor.
 */
using IndexCommons.Models;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace Fenvalio
{
    /// <summary>
    /// Interaction logic for AccessibilitySettings.xaml
    /// </summary>
    public partial class AccessibilitySettings: UserControl
    {
        /// <summary>
        /// Display all available translations in the language selection and starts to enable GUI with correct language.
        /// </summary>
        public AccessibilitySettings()
        {
            InitializeComponent();

            var settings = Settings.Load();

            // Prepare languages
            Languages = settings.AvailableUILanguages
                .Select(languageCode =>
                {
                    // For code "de" under an English UI, the display name reads like "German
                    // (Deutsch)". The stored code is the culture's two-letter language name.
                    var culture = new CultureInfo(languageCode);
                    if (culture == null) return null;

                    return new LanguageItem
                    {
                        DisplayName = CultureInfo.CurrentUICulture.TextInfo.ToTitleCase(culture.DisplayName) + " (" + culture.TextInfo.ToTitleCase(culture.NativeName) + ")",
                        Code = culture.TwoLetterISOLanguageName
                    };
                })
                .Where(x => x != null)
                .ToArray();

            // An anonymous object exposes the private Languages array as a public property that
            // XAML can bind to.
            DataContext = new { Languages };

            // Matches the stored code case-insensitively, and no match leaves nothing selected. If
            // two items share a two-letter code, SingleOrDefault throws.
            var languageSettingCode = Languages.SingleOrDefault(x => x.Code.Equals(settings.UILanguage, StringComparison.InvariantCultureIgnoreCase));
            LanguageSelection.SelectedItem = languageSettingCode;
            SliderControl.Value = settings.FontSize;

            LanguageChanged(null, null);
        }

        private LanguageItem[] Languages { get; set; }

        /// <summary>
        /// Save accessibility settings.
        /// </summary>
        public void SaveAccessibilitySettings()
        {
            var settings = Settings.Load();

            // When no language is selected, the stored UI language is kept.
            if (LanguageSelection.SelectedItem is LanguageItem selectedLanguage)
            {
                settings.UILanguage = selectedLanguage.Code;
            }
            settings.FontSize = SliderControl.Value;
            settings.Save();
        }

        private void LanguageChanged(object? sender, SelectionChangedEventArgs? e)
        {
            var code = (LanguageSelection.SelectedItem as LanguageItem)?.Code;

            if (code != null)
            {
                // Reads the translator name from the selected culture's resources, so the credit
                // follows the chosen language rather than the current UI language.
                var value = Properties.Resources.ResourceManager.GetString("Resources_Translator", new CultureInfo(code));
                TranslatedBy.Text = string.Format(Properties.Resources.Resources_TranslatedBy, value);
            }
        }

        private class LanguageItem
        {
            public string DisplayName { get; set; }
            public string Code { get; set; }
        }
    }
}
