namespace IndexCommons.Models
{
    /// <summary>
    /// The AI providers that can be configured.
    /// </summary>
    public enum AIProviderTypes
    {
        OpenAI,
        Gemini,
        GoogleGemini = Gemini,
        Google = Gemini,
        Anthropic,
        Ollama,
        MistralAI
    }
}
