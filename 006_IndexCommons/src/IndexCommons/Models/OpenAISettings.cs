/*
 * Defines per-provider AI settings. The three key-based providers share BaseAISettings, which
 * keeps the model catalog and default name given at construction, stores the API key only in
 * encrypted form and forces Model onto a name from that catalog. OllamaSettings stands alone with
 * an endpoint, a model name and an authorization header whose value is encrypted the same way.
 */
using System;
using System.Linq;
using Newtonsoft.Json;

namespace IndexCommons.Models;

public class BaseAISettings
{
    private ChatCmd.ModelInformation[] models;
    private string defaultModelName;
    private string apiKey;
    private string model;

    public BaseAISettings(ChatCmd.ModelInformation[] m, string defaultModel)
    {
        models = m;
        defaultModelName = defaultModel;
        UseRecommendedModel = true;
    }

    #region property

    /// <summary>
    /// Not serialized; reading decrypts the stored value and yields an empty string when it is
    /// blank or cannot be decrypted, and writing encrypts before storing.
    /// </summary>
    [JsonIgnore]
    public string ApiKey
    {
        get { return Encryptor.Unprotect(apiKey); }
        set { apiKey = Encryptor.Protect(value); }
    }

    /// <summary>
    /// The serialized form of the key, copied as is so saved settings round-trip without
    /// decrypting.
    /// </summary>
    public string EncryptedApiKey
    {
        get { return apiKey; }
        set { apiKey = value; }
    }

    public string Model
    {
        get
        {
            return model;
        }
        // Resolves in order: a catalog name matching value ignoring case, then the default name,
        // then the first catalog entry, then an empty string; the catalog's own spelling is
        // stored, so setting "ABC" with an entry "abc" stores "abc".
        set
        {
            var rec = models.FirstOrDefault(x => x.Name.Equals(value, StringComparison.InvariantCultureIgnoreCase));
            if (rec != null)
            {
                model = rec.Name;
            }
            else
            {
                rec = models.FirstOrDefault(x => x.Name.Equals(defaultModelName, StringComparison.InvariantCultureIgnoreCase));
                if (rec != null)
                {
                    model = rec.Name;
                }
                else 
                {
                    model = models.FirstOrDefault()?.Name ?? "";
                }
            }

        }
    }

    public bool UseRecommendedModel { get; set; }

    #endregion
}

public class OpenAISettings : BaseAISettings
{
    public OpenAISettings(ChatCmd.ModelInformation[] models, string defaultModel) : base(models, defaultModel)
    {
    }
}

public class AnthropicSettings : BaseAISettings
{
    public AnthropicSettings(ChatCmd.ModelInformation[] models, string defaultModel) : base(models, defaultModel)
    {
    }
}

public class GeminiSettings : BaseAISettings
{
    public GeminiSettings(ChatCmd.ModelInformation[] models, string defaultModel) : base(models, defaultModel)
    {
    }
}

public class OllamaSettings
{
    #region property

    private string authorizationHeaderValue;
    public OllamaSettings() : base()
    {
        AuthorizationHeaderName = "Authorization";
        AuthorizationHeaderValue = "Bearer ";
        BaseURL = "http://127.0.0.1:11434/v1";
        ModelName = "";
    }

    public string AuthorizationHeaderName { get; set; }

    public string BaseURL { get; set; }
    public string ModelName { get; set; }
    
    /// <summary>
    /// Works like the API key pair: this property encrypts and decrypts, while
    /// EncryptedAuthorizationHeaderValue is what gets serialized.
    /// </summary>
    [JsonIgnore]
    public string AuthorizationHeaderValue
    {
        get { return Encryptor.Unprotect(authorizationHeaderValue); }
        set { authorizationHeaderValue = Encryptor.Protect(value); }
    }

    public string EncryptedAuthorizationHeaderValue
    {
        get { return authorizationHeaderValue; }
        set { authorizationHeaderValue = value; }
    }

    #endregion
}
