/*
 * Defines the JSON shapes of the Gemini generateContent request and response that
 * PromptQueueGemini serializes and reads with Newtonsoft.Json. Property names match the wire
 * fields exactly. Classes marked with ItemNullValueHandling.Ignore drop null properties, so unset
 * optional settings in GeminiConfig and a missing system_instruction never appear in the request.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ChatCmd
{
    // Define classes for JSON deserialization of Gemini
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class GeminiContent
    {
        /// <summary>
        /// Holds GeminiTextContent and GeminiPartInlineData objects, each serialized with its own
        /// fields.
        /// </summary>
        public List<object> parts { get; set; }
        /// <summary>
        /// Either "user" or "model" for conversation turns; left null for system_instruction, where
        /// the null is omitted.
        /// </summary>
        public string role { get; set; }
    }

    public class GeminiTextContent
    {
        public string text { get; set; }
    }


    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class GeminiConfig
    {
        public string[] stopSequences { get; set; }
        public string responseMimeType { get; set; }
        public object responseSchema { get; set; }
        public int? candidateCount { get; set; }
        /// <summary>
        /// The settings are nullable so that only the values CreatePromptMessage assigns,
        /// temperature and maxOutputTokens, are sent.
        /// </summary>
        public int? maxOutputTokens { get; set; }
        public double? temperature { get; set; }
        public double? topP { get; set; }
        public int? topK { get; set; }
        public double? presencePenalty { get; set; }
        public double? frequencyPenalty { get; set; }
        public bool? responseLogprobs { get; set; }
        public int? logprobs { get; set; }
        public bool? enableEnhancedCivicAnswers { get; set; }
    }

    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class GeminiThinkingConfig
    {
        public int? thinkingBudget { get; set; } = 0;
    }

    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class GeminiInput
    {
        public GeminiContent[] contents { get; set; }
        public GeminiConfig generationConfig { get; set; }
        public GeminiContent system_instruction { get; set; }
    }

    public class GeminiPartInlineData
    {
        /// <summary>
        /// Wraps the image under the inline_data key that a part needs, next to text parts in the
        /// same list.
        /// </summary>
        public GeminiInlineData inline_data { get; set; }
    }

    public class GeminiInlineData
    {
        public string mime_type { get; set; }
        public string data { get; set; }
    }



    public class GeminiResponse
    {
        public GeminiCandidate[] candidates { get; set; }
        public GeminiUsageMetadata usageMetadata { get; set; }
        public string modelVersion { get; set; }
        /// <summary>
        /// Present in error bodies; GetChatCompletions builds its exception message from status and
        /// message.
        /// </summary>
        public GeminiError error { get; set; }
    }

    public class GeminiError
    {
        public int code { get; set; }
        public string message { get; set; }
        public string status { get; set; }
        public GeminiErrorDetail[] details { get; set; }
    }

    public class GeminiErrorDetail
    {
        public string type { get; set; }
        public GeminiFieldViolation[] fieldViolations { get; set; }
    }

    public class GeminiFieldViolation
    {
        public string field { get; set; }
        public string description { get; set; }
    }

    public class GeminiUsageMetadata
    {
        public int promptTokenCount { get; set; }
        /// <summary>
        /// Read as the completion token count for cost calculation.
        /// </summary>
        public int candidatesTokenCount { get; set; }
        public int totalTokenCount { get; set; }
    }

    public class GeminiCandidate
    {
        public GeminiResponseContent content { get; set; }
        /// <summary>
        /// Process prints this value for the first candidate.
        /// </summary>
        public string finishReason { get; set; }
        public GeminiSafetyRating[] safetyRatings { get; set; }
        public float avgLogprobs { get; set; }
    }

    public class GeminiResponseContent
    {
        /// <summary>
        /// Process joins the text of these parts; either this array or content itself may be null.
        /// </summary>
        public GeminiPart[] parts { get; set; }
        public string role { get; set; }
    }

    public class GeminiPart
    {
        public string text { get; set; }
    }

    public class GeminiSafetyRating
    {
        public string category { get; set; }
        public string probability { get; set; }
    }

}
