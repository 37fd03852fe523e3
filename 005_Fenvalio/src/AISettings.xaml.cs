/*
 * Builds the AI settings panel. It renders an intro text with an optional inline hyperlink, fills
 * a provider drop-down and four provider pages from the stored settings, and writes the controls
 * back in SaveAISettings. The drop-down's SelectionChanged handler maps the chosen display string
 * back to a provider and shows only that provider's page. ProviderToModel links each provider to
 * its drop-down index so the stored provider can be preselected. SetupProviders fills the model
 * lists for the OpenAI, Anthropic and Gemini pages, and runs again when CheckBox_Checked refreshes
 * those lists with AI already on at startup.
 */
using IndexCommons.Models;
using Fenvalio.Helper;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;

namespace Fenvalio
{
    /// <summary>
    /// Interaction logic for AISettings.xaml
    /// </summary>
    public partial class AISettings: UserControl
    {
        /// <summary>
        /// Initializes the window
        /// </summary>
        public AISettings()
        {
            InitializeComponent();

            // Allow for a link
            var aiIntro = Properties.Settings.Settings_AIInformationLink;
            // Splits on the opening tag, and only exactly one tag gives two parts. Example: "Read
            // <link>more</link> now" gives ["Read ", "more</link> now"].
            var arr = aiIntro.Split("<link>", StringSplitOptions.None);
            if (arr.Length != 2)
            {
                // With no tag or more than one, the whole string is shown as plain text, tags
                // included.
                AIIntro.Inlines.Add(new Run(aiIntro));
            }
            else
            {
                // Continuing the example, splitting "more</link> now" on the closing tag gives
                // ["more", " now"], which are the link text and the trailing text.
                var arr2 = arr[1].Split("</link>", StringSplitOptions.None);
                if (arr2.Length != 2)
                {
                    AIIntro.Inlines.Add(new Run(aiIntro));
                }
                else
                {
                    // Clears existing inlines before the text is rebuilt as three parts in order:
                    // leading text, link, trailing text.
                    AIIntro.Inlines.Clear();
                    AIIntro.Inlines.Add(new Run(arr[0]));
                    var link = new Hyperlink(new Run(arr2[0]))
                    {
                        NavigateUri = new Uri("https://www.search-app.example/ai")
                    };
                    // A Hyperlink outside a navigation host does not open its NavigateUri by
                    // itself. This handler passes the URI to the shell so the system's default
                    // handler opens it, then marks the event handled.
                    link.RequestNavigate += (object s, RequestNavigateEventArgs e) =>
                    {
                        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri)
                        { UseShellExecute = true });
                        e.Handled = true;
                    };
                    AIIntro.Inlines.Add(link);
                    AIIntro.Inlines.Add(arr2[1]);
                }
            }

            // Load setttings
            var settings = Settings.Load();
            var aiSettings = settings.AISettings;
            var openaiSettings = aiSettings.OpenAISettings;
            var anthropicSettings = aiSettings.AnthropicSettings;
            var geminiSettings = aiSettings.GeminiSettings;
            var ollamaSettings = aiSettings.OllamaSettings;

            CheckBox.IsChecked = aiSettings.UseAI;
            // Items.Add returns the new item's index, so the map records 0 for OpenAI, 1 for
            // Gemini, 2 for Anthropic and 3 for Ollama. StringToProvider later compares against
            // these same display strings.
            ProviderToModel[AIProviderTypes.OpenAI] = NumSearchResults.Items.Add(Properties.Settings.Settings_OpenAI);
            ProviderToModel[AIProviderTypes.GoogleGemini] = NumSearchResults.Items.Add(Properties.Settings.Settings_GoogleGemini);
            ProviderToModel[AIProviderTypes.Anthropic] = NumSearchResults.Items.Add(Properties.Settings.Settings_Anthropic);
            ProviderToModel[AIProviderTypes.Ollama] = NumSearchResults.Items.Add(Properties.Settings.Settings_Ollama);
            // The handler is attached before SelectedIndex is set, so the assignment below fires
            // it and shows the matching provider page. A stored provider that is missing from the
            // map falls back to OpenAI's index.
            NumSearchResults.SelectionChanged += NumSearchResults_SelectionChanged;
            NumSearchResults.SelectedIndex = ProviderToModel
                .ContainsKey(aiSettings.AIProvider) ? ProviderToModel[aiSettings.AIProvider] : ProviderToModel[AIProviderTypes.OpenAI];

            // Setup openAI
            OpenAIProvider.APIKey.Text = openaiSettings.ApiKey;
            OpenAIProvider.UseRecommendation.IsChecked = openaiSettings.UseRecommendedModel;

            // Setup anthropic
            AnthropicProvider.APIKey.Text = anthropicSettings.ApiKey;
            AnthropicProvider.UseRecommendation.IsChecked = anthropicSettings.UseRecommendedModel;

            // Setup Gemini
            GeminiProvider.APIKey.Text = geminiSettings.ApiKey;
            GeminiProvider.UseRecommendation.IsChecked = geminiSettings.UseRecommendedModel;

            // Setup Ollama
            OllamaProvider.ServerBaseURL.Text = ollamaSettings.BaseURL;
            OllamaProvider.AuthorizationHeaderName.Text = ollamaSettings.AuthorizationHeaderName;
            OllamaProvider.AuthorizationHeaderValue.Text = ollamaSettings.AuthorizationHeaderValue;

            // Uses the settings already loaded above to fill the model lists of the OpenAI,
            // Anthropic and Gemini pages.
            SetupProviders(settings);

            // Update visibility settings
            CheckBox_Checked(null, null);
        }

        /// <summary>
        /// Converts a string name to the corresponding AIProviderTypes enum value.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private AIProviderTypes StringToProvider(string? name)
        {
            // Compares against the localized display strings that were added to the drop-down.
            // Null or an unmatched name yields OpenAI.
            if (name == Properties.Settings.Settings_OpenAI) return AIProviderTypes.OpenAI;
            if (name == Properties.Settings.Settings_GoogleGemini) return AIProviderTypes.GoogleGemini;
            if (name == Properties.Settings.Settings_Anthropic) return AIProviderTypes.Anthropic;
            if (name == Properties.Settings.Settings_Ollama) return AIProviderTypes.Ollama;
            return AIProviderTypes.OpenAI;
        }

        /// <summary>
        /// Converts an AIProviderTypes enum value to its corresponding string name.
        /// </summary>
        /// <param name="provider"></param>
        /// <returns></returns>
        private string ProviderToString(AIProviderTypes provider)
        {
            // Any unlisted enum value maps to the OpenAI name, which matches the fallback in
            // StringToProvider.
            return provider switch
            {
                AIProviderTypes.OpenAI => Properties.Settings.Settings_OpenAI,
                AIProviderTypes.GoogleGemini => Properties.Settings.Settings_GoogleGemini,
                AIProviderTypes.Anthropic => Properties.Settings.Settings_Anthropic,
                AIProviderTypes.Ollama => Properties.Settings.Settings_Ollama,
                _ => Properties.Settings.Settings_OpenAI
            };
        }

        /// <summary>
        /// Collapses all four provider pages and then shows the one for the given provider. A value
        /// outside the four cases leaves every page collapsed.
        /// </summary>
        private void EnableModelPage(AIProviderTypes provider)
        {
            OpenAIProvider.Visibility = Visibility.Collapsed;
            AnthropicProvider.Visibility = Visibility.Collapsed;
            GeminiProvider.Visibility = Visibility.Collapsed;
            OllamaProvider.Visibility = Visibility.Collapsed;
            switch (provider)
            {
                case AIProviderTypes.OpenAI:
                    OpenAIProvider.Visibility = Visibility.Visible;
                    break;
                case AIProviderTypes.GoogleGemini:
                    GeminiProvider.Visibility = Visibility.Visible;
                    break;
                case AIProviderTypes.Anthropic:
                    AnthropicProvider.Visibility = Visibility.Visible;
                    break;
                case AIProviderTypes.Ollama:
                    OllamaProvider.Visibility = Visibility.Visible;
                    break;
            }
        }
        // Add a dictionary for quick access to items
        private Dictionary<AIProviderTypes, int> ProviderToModel = new Dictionary<AIProviderTypes, int>();

        /// <summary>
        /// Save the users AI settings.
        /// </summary>
        public void SaveAISettings()
        {
            // Reloads the settings from storage instead of reusing the ones from construction, so
            // only the fields assigned below change before saving.
            var settings = Settings.Load();
            var aiSettings = settings.AISettings;
            var OpenAISettings = aiSettings.OpenAISettings;
            var AnthropicSettings = aiSettings.AnthropicSettings;
            var GeminiSettings = aiSettings.GeminiSettings;
            var OllamaSettings = aiSettings.OllamaSettings;

            // An unset checkbox state counts as AI off.
            aiSettings.UseAI = CheckBox.IsChecked.GetValueOrDefault();
            // Maps the selected display string back to a provider. With nothing selected,
            // SelectedValue is null and OpenAI is stored.
            aiSettings.AIProvider = StringToProvider(NumSearchResults.SelectedValue as string);

            OpenAISettings.ApiKey = OpenAIProvider.APIKey.Text;
            // An indeterminate recommendation checkbox counts as using the recommended model. The
            // model choice is written only when that flag is off, so otherwise the previously
            // stored model stays.
            OpenAISettings.UseRecommendedModel = OpenAIProvider.UseRecommendation.IsChecked.GetValueOrDefault(true);
            if (!OpenAISettings.UseRecommendedModel) OpenAISettings.Model = OpenAIProvider.GetModelSelection();

            // Follows the OpenAI pattern: the model is written only when the recommended model is
            // not used.
            AnthropicSettings.ApiKey = AnthropicProvider.APIKey.Text;
            AnthropicSettings.UseRecommendedModel = AnthropicProvider.UseRecommendation.IsChecked.GetValueOrDefault(true);
            if (!AnthropicSettings.UseRecommendedModel) AnthropicSettings.Model = AnthropicProvider.GetModelSelection();

            // Follows the same pattern for Gemini.
            GeminiSettings.ApiKey = GeminiProvider.APIKey.Text;
            GeminiSettings.UseRecommendedModel = GeminiProvider.UseRecommendation.IsChecked.GetValueOrDefault(true);
            if (!GeminiSettings.UseRecommendedModel) GeminiSettings.Model = GeminiProvider.GetModelSelection();

            OllamaSettings.BaseURL = OllamaProvider.ServerBaseURL.Text;
            OllamaSettings.AuthorizationHeaderName = OllamaProvider.AuthorizationHeaderName.Text;
            OllamaSettings.AuthorizationHeaderValue = OllamaProvider.AuthorizationHeaderValue.Text;
            // Ollama has no recommended-model flag, so its selected model name is always written.
            OllamaSettings.ModelName = OllamaProvider.SelectedModel;

            settings.Save();
        }

        /// <summary>
        /// Passes each of the OpenAI, Anthropic and Gemini pages its available model list, stored
        /// model and default model name. Ollama is not set up here.
        /// </summary>
        private void SetupProviders(Settings settings)
        {

            // Load setttings
            var aiSettings = settings.AISettings;
            var openaiSettings = aiSettings.OpenAISettings;
            var anthropicSettings = aiSettings.AnthropicSettings;
            var geminiSettings = aiSettings.GeminiSettings;
            var ollamaSettings = aiSettings.OllamaSettings;

            // Setup openAI
            OpenAIProvider.SetModelSelection(aiSettings.OpenAIModels, openaiSettings.Model, aiSettings.OpenAIDefaultModelName);

            // Setup anthropic
            AnthropicProvider.SetModelSelection(aiSettings.AnthropicModels, anthropicSettings.Model, aiSettings.AnthropicDefaultModelName);

            // Setup Gemini
            GeminiProvider.SetModelSelection(aiSettings.GeminiModels, geminiSettings.Model, aiSettings.GeminiDefaultModelName);
        }

        private void NumSearchResults_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Maps the new selection back to a provider. This also runs once during construction,
            // when SelectedIndex is assigned.
            var provider = StringToProvider(NumSearchResults.SelectedValue as string);
            // Load the corresponding model information for that model
            EnableModelPage(provider);
        }

        /// <summary>
        /// Shows or collapses the provider selection area according to the checkbox state.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (CheckBox.IsChecked.GetValueOrDefault())
            {
                AISelection.Visibility = Visibility.Visible;
                // A null sender marks the call from the constructor. Calls with a non-null sender
                // skip the model refresh.
                if(sender == null)
                {
                    // If enabling is called with an automated rise, force an update the models list
                    var settings = Settings.Load();
                    try
                    {
                        // Refreshes the available model lists, saves them at once, and refills the
                        // provider pages with the new lists.
                        settings.AISettings.UpdateModels();
                        settings.Save();
                        SetupProviders(settings);
                    }
                    catch(Exception ex)
                    {
                        // On failure, the error is logged and the pages keep the model lists
                        // filled during construction.
                        Logger.Error(ex, "AISettings", "Not able to update models on enabling AI");
                    }
                }
            }
            else
            {
                AISelection.Visibility = Visibility.Collapsed;
            }
        }
    }
}
