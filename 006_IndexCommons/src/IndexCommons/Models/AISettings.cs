/*
 * Holds the AI configuration: whether AI is on, which provider is active, per-provider credentials
 * and model choices, and each provider's model catalog. The constructor seeds the catalogs from
 * ChatCmd.Models and builds each provider's settings with its catalog, using the catalog's first
 * model name as the default. UpdateModels can later replace the catalogs from a downloaded list.
 * IsAIConfigured and GetModelInformation read the active provider to decide whether AI can be used
 * and which model fits a given input size.
 */
using System;
using System.Linq;
using System.Net;
using Newtonsoft.Json;

namespace IndexCommons.Models;

public class AISettings
{
    #region public property
    /// <summary>
    /// Activate or deactivate AI functionalities
    /// </summary>
    public bool UseAI { get; set; }
    /// <summary>
    /// Current AI provider being used
    /// </summary>
    public AIProviderTypes AIProvider { get; set; }

    public OpenAISettings OpenAISettings { get; set; }

    public AnthropicSettings AnthropicSettings { get; set; }

    public GeminiSettings GeminiSettings { get; set; }

    public OllamaSettings OllamaSettings { get; set; }

    /// <summary>
    /// Derived from the first catalog entry and excluded from JSON; null when the catalog is empty.
    /// </summary>
    [JsonIgnore]
    public string OpenAIDefaultModelName => OpenAIModels.FirstOrDefault()?.Name; 
    public ChatCmd.ModelInformation[] OpenAIModels { get; set; }

    [JsonIgnore]
    public string GeminiDefaultModelName => GeminiModels.FirstOrDefault()?.Name;
    public ChatCmd.ModelInformation[] GeminiModels { get; set; }

    [JsonIgnore]
    public string AnthropicDefaultModelName => AnthropicModels.FirstOrDefault()?.Name;
    public ChatCmd.ModelInformation[] AnthropicModels { get; set; }
    public ChatCmd.ModelInformation OllamaModel { get; set; }
    #endregion

    /// <summary>
    /// Summarize text into another language
    /// </summary>
    public string SummaryLanguage { get; set; } = null;
    #region constructor

    public AISettings() : base()
    {
        OpenAIModels = ChatCmd.Models.OpenAIModels;
        GeminiModels = ChatCmd.Models.GeminiModels;
        AnthropicModels = ChatCmd.Models.AnthropicModels;
        OllamaModel = ChatCmd.Models.OllamaModel;
        // Each settings object receives the catalog array itself plus the default name; its Model
        // setter later checks names against that array.
        OpenAISettings = new OpenAISettings(OpenAIModels, OpenAIDefaultModelName);
        GeminiSettings = new GeminiSettings(GeminiModels, GeminiDefaultModelName);
        AnthropicSettings = new AnthropicSettings(AnthropicModels, AnthropicDefaultModelName);
        OllamaSettings = new OllamaSettings();
        // Model is assigned after construction so the setter runs and stores the catalog's own
        // spelling of the default name.
        GeminiSettings.Model = GeminiDefaultModelName;
        OpenAISettings.Model = OpenAIDefaultModelName;
        AnthropicSettings.Model = AnthropicDefaultModelName;
        UseAI = false;
        AIProvider = AIProviderTypes.OpenAI;
    }
    #endregion

    #region public methods

    /// <summary>
    /// Downloads a JSON model list; a blank response leaves everything unchanged and returns false,
    /// while a network error from WebClient propagates as an exception. On success the three
    /// catalogs and the Ollama model are replaced here and passed back to ChatCmd.Models; the
    /// provider settings objects keep the arrays they were built with.
    /// </summary>
    public bool UpdateModels()
    {
        var wc = new WebClient();
        var result = wc.DownloadString("https://www.models.example/models.json");
        if (!string.IsNullOrWhiteSpace(result))
        {
            var allModels = ChatCmd.Models.LoadModels(result);
            OpenAIModels = allModels.OpenAI;
            GeminiModels = allModels.Gemini;
            AnthropicModels = allModels.Anthropic;
            OllamaModel = allModels.Ollama;
            ChatCmd.Models.UpdateModels(GeminiModels, OpenAIModels, AnthropicModels, OllamaModel);
            return true;
        }
        return false;
    }

    /// <summary>
    /// True only when UseAI is on and the active provider has a non-blank decrypted API key; Ollama
    /// needs no key, so it counts as configured whenever UseAI is on. A key that cannot be
    /// decrypted reads as empty and so counts as not configured.
    /// </summary>
    public bool IsAIConfigured()
    {
        if (UseAI)
        {
            if (AIProvider == AIProviderTypes.OpenAI)
            {
                return !string.IsNullOrWhiteSpace(OpenAISettings.ApiKey);
            }
            else if (AIProvider == AIProviderTypes.Gemini)
            {
                return !string.IsNullOrWhiteSpace(GeminiSettings.ApiKey);
            }
            else if (AIProvider == AIProviderTypes.Anthropic)
            {
                return !string.IsNullOrWhiteSpace(AnthropicSettings.ApiKey);
            }
            else if (AIProvider == AIProviderTypes.Ollama)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// With UseRecommendedModel the first catalog entry is used unless tokens exceeds its
    /// InputTokenLimit; then the first entry in catalog order whose limit fits is taken, or null if
    /// none fits. For example, limits of 128000 and 1000000 with 200000 tokens pick the second
    /// entry. Otherwise the entry whose name matches the stored Model, ignoring case, is returned,
    /// or null. Ollama always yields OllamaModel, and an unlisted provider yields (null, null).
    /// </summary>
    public (ChatCmd.ModelInformation Model, string ProviderName) GetModelInformation(int? tokens = null)
    {
        if (AIProvider == AIProviderTypes.OpenAI)
        {
            if (OpenAISettings.UseRecommendedModel)
            {
                var recommended = OpenAIModels.FirstOrDefault();
                if (tokens.HasValue && tokens.Value > recommended.InputTokenLimit)
                {
                    // find suitable model
                    recommended = OpenAIModels.FirstOrDefault(x => tokens.Value <= x.InputTokenLimit);
                }

                return (recommended, "OpenAI");
            }
            else
            {
                return (OpenAIModels.FirstOrDefault(x => x.Name.Equals(OpenAISettings.Model, StringComparison.InvariantCultureIgnoreCase)), "OpenAI");
            }
        }
        else if (AIProvider == AIProviderTypes.Gemini)
        {
            if (GeminiSettings.UseRecommendedModel)
            {
                var recommended = GeminiModels.FirstOrDefault();
                if (tokens.HasValue && tokens.Value > recommended.InputTokenLimit)
                {
                    // find suitable model
                    recommended = GeminiModels.FirstOrDefault(x => tokens.Value <= x.InputTokenLimit);
                }

                return (recommended, "Google Gemini");
            }
            else
            {
                return (GeminiModels.FirstOrDefault(x => x.Name.Equals(GeminiSettings.Model, StringComparison.InvariantCultureIgnoreCase)), "Google Gemini");
            }
        }
        else if (AIProvider == AIProviderTypes.Anthropic)
        {
            if (AnthropicSettings.UseRecommendedModel)
            {
                var recommended = AnthropicModels.FirstOrDefault();
                if (tokens.HasValue && tokens.Value > recommended.InputTokenLimit)
                {
                    // find suitable model
                    recommended = AnthropicModels.FirstOrDefault(x => tokens.Value <= x.InputTokenLimit);
                }

                return (recommended, "Anthropic");
            }
            else
            {
                return (AnthropicModels.FirstOrDefault(x => x.Name.Equals(AnthropicSettings.Model, StringComparison.InvariantCultureIgnoreCase)), "Anthropic");
            }
        }
        else if (AIProvider == AIProviderTypes.Ollama)
        {
            return (OllamaModel, "Self-Hosted");
        }
        return (null, null);
    }
    #endregion
}
