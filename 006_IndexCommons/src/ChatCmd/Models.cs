/*
 * Holds the built-in model catalog as mutable static data grouped by provider, plus a table
 * mapping language tags to the providers that support them. The enum behind that table uses the
 * bit values 1, 2 and 4, so each entry ORs providers together: "nl" holds 7 (all three), while
 * "he" holds only Gemini (4). UpdateModels gives every catalog entry a CreateModel factory that
 * builds a provider-specific prompt queue from settings supplied later. SaveModels and LoadModels
 * turn the whole catalog into indented JSON and back through the nested AllModels container.
 * Loading neither replaces the static fields nor wires factories, so a caller must pass loaded
 * entries to UpdateModels itself.
 */
using IndexCommons.Models;

using Newtonsoft.Json;

namespace ChatCmd;

/// <summary>
/// Static field initializers run on first use of the type, so the entries exist with CreateModel
/// unset until UpdateModels has run.
/// </summary>
public class Models
{
	/// <summary>
	/// All Gemini entries share the same image parameters: 4096 slices, 258 tokens per slice and
	/// 2304 (1536 + 768) for both side limits. They differ in prices, input limit and large-input
	/// handling. Only gemini-2.0-flash has a boundary of 0 with factor 1.0. The 2.5 models pair a
	/// 128_000 boundary with factor 2.0, and flash-lite pairs 128_000 with 1.0. No Gemini entry
	/// sets SystemUser and every one has a batch factor of 0.0.
	/// </summary>
	public static ModelInformation[] GeminiModels = [
		new ModelInformation()
		{
			Name = "gemini-2.0-flash",
			DisplayName = "Gemini 2.0 Flash",
			InputTokenLimit = 1000000,
			OutputTokenLimit = 8192,
			// see https://ai.google.dev/gemini-api/docs/pricing
			PromptCost1MTokens = 0.10, // text / image / video
			ResponseCost1MTokens = 0.40,
			
			FactorForLargeSize = 1.0,
			FactorForBatch = 0.0, // currently (2025-03-24) no batch processing possible
			TokenSizeBoundary = 0, // fixed cost
			// see https://ai.google.dev/gemini-api/docs/vision#technical-details-image
			SliceSize = 4096, // in pixels (2048 * 2048)
			SliceTokenCount = 258,
			VisualBaseTokenCount = 0, // fixed cost
			MaxSmallSide = 1536 + 768,
			MaxLargeSide = 1536 + 768,
		},
		new ModelInformation()
		{
			Name = "gemini-2.5-pro",
			DisplayName = "Gemini 2.5 Pro",
			InputTokenLimit = 2000000,
			OutputTokenLimit = 8192,
			// see https://ai.google.dev/gemini-api/docs/pricing
			PromptCost1MTokens = 1.25, // text / image / video
			ResponseCost1MTokens = 10.00,
			
			FactorForLargeSize = 2.0,
			FactorForBatch = 0.0, // currently (2025-03-24) no batch processing possible
			TokenSizeBoundary = 128_000,
			// see https://ai.google.dev/gemini-api/docs/vision#technical-details-image
			SliceSize = 4096, // in pixels (2048 * 2048)
			SliceTokenCount = 258,
			VisualBaseTokenCount = 0, // fixed cost
			MaxSmallSide = 1536 + 768,
			MaxLargeSide = 1536 + 768,
		},
		new ModelInformation()
		{
			Name = "gemini-2.5-flash",
			DisplayName = "Gemini 2.5 Flash",
			InputTokenLimit = 1000000,
			OutputTokenLimit = 8192,
			// see https://ai.google.dev/gemini-api/docs/pricing
			PromptCost1MTokens = 0.30, // text / image / video
			ResponseCost1MTokens = 2.50,
			
			FactorForLargeSize = 2.0,
			FactorForBatch = 0.0, // currently (2025-03-24) no batch processing possible
			TokenSizeBoundary = 128_000,
			// see https://ai.google.dev/gemini-api/docs/vision#technical-details-image
			SliceSize = 4096, // in pixels (2048 * 2048)
			SliceTokenCount = 258,
			VisualBaseTokenCount = 0, // fixed cost
			MaxSmallSide = 1536 + 768,
			MaxLargeSide = 1536 + 768,
		},
		new ModelInformation()
		{
			Name = "gemini-2.0-flash-lite",
			DisplayName = "Gemini 2.0 Flash-Lite",
			InputTokenLimit = 1000000,
			OutputTokenLimit = 8192,
			// see https://ai.google.dev/gemini-api/docs/pricing
			PromptCost1MTokens = 0.075, // text / image / video
			ResponseCost1MTokens = 0.30,
			
			FactorForLargeSize = 1.0,
			FactorForBatch = 0.0, // currently (2025-03-24) no batch processing possible
			TokenSizeBoundary = 128_000,
			// see https://ai.google.dev/gemini-api/docs/vision#technical-details-image
			SliceSize = 4096, // in pixels (2048 * 2048)
			SliceTokenCount = 258,
			VisualBaseTokenCount = 0, // fixed cost
			MaxSmallSide = 1536 + 768,
			MaxLargeSide = 1536 + 768,
		},
	];

	/// <summary>
	/// Every OpenAI entry sets SystemUser to "system", a batch factor of 0.5, MaxSmallSide 768 (512
	/// * 3 / 2, exact in integer math) and MaxLargeSide 2000. The nano and mini entries use
	/// 64-pixel slices at 6 and 5 tokens, with bases of 100 and 0. The gpt-5 entry uses 512-pixel
	/// slices at 140 tokens plus a base of 70.
	/// </summary>
	public static ModelInformation[] OpenAIModels = [
		new ModelInformation()
		{
			Name = "gpt-5-nano",
			DisplayName = "GPT-5 nano",
			InputTokenLimit = 400000,
			OutputTokenLimit = 128000,
			// prices see: https://platform.openai.com/docs/pricing
			PromptCost1MTokens = 0.05,
			ResponseCost1MTokens = 0.4,
			FactorForLargeSize = 1.0,
			FactorForBatch = 0.5,
			TokenSizeBoundary = 0, // fixed cost (no extra cost for large inputs)
			// see https://platform.openai.com/docs/guides/images#calculating-costs
			SliceSize = 64, // in pixels
			SliceTokenCount = 6,
			VisualBaseTokenCount = 100,
			MaxSmallSide = 512 * 3 / 2,
			MaxLargeSide = 2000,
			SystemUser = "system",
		},
		new ModelInformation()
		{
			Name = "gpt-5-mini",
			DisplayName = "GPT-5 mini",
			InputTokenLimit = 400000,
			OutputTokenLimit = 128000,
			// prices see: https://platform.openai.com/docs/pricing
			PromptCost1MTokens = 0.25,
			ResponseCost1MTokens = 2.0,
			FactorForLargeSize = 1.0,
			FactorForBatch = 0.5,
			TokenSizeBoundary = 0, // fixed cost (no extra cost for large inputs)
			// see https://platform.openai.com/docs/guides/images#calculating-costs
			SliceSize = 64, // in pixels
			SliceTokenCount = 5,
			VisualBaseTokenCount = 0,
			MaxSmallSide = 512 * 3 / 2,
			MaxLargeSide = 2000,
			SystemUser = "system",
		},
		new ModelInformation()
		{
			Name = "gpt-5",
			DisplayName = "GPT-5",
			InputTokenLimit = 400000,
			OutputTokenLimit = 128000,
			// prices see: https://platform.openai.com/docs/pricing
			PromptCost1MTokens = 1.25,
			ResponseCost1MTokens = 10.0,
			FactorForLargeSize = 1.0,
			FactorForBatch = 0.5,
			TokenSizeBoundary = 0, // fixed cost (no extra cost for large inputs)
			// see https://platform.openai.com/docs/guides/images#calculating-costs
			SliceSize = 512, // in pixels (512 * 512 is allowed bypassing resizing, anything smaller than that gets rounded up to that)
			SliceTokenCount = 140,
			VisualBaseTokenCount = 70,
			MaxSmallSide = 512 * 3 / 2,
			MaxLargeSide = 2000,
			SystemUser = "system",
		},
		];

	/// <summary>
	/// Anthropic entries leave SystemUser unset and use a batch factor of 0.5. The three newer
	/// entries describe images as 1-pixel slices costing 1 token, with a limit of 1568 on both
	/// sides. claude-3-5-haiku-latest sets every image field to 0. The Opus entry has a 4096 output
	/// limit, against 8192 for the others.
	/// </summary>
	public static ModelInformation[] AnthropicModels = [
		new ModelInformation()
		{
			Name = "claude-3-5-haiku-latest",
			DisplayName = "Claude 3.5 Haiku",
		
			InputTokenLimit = 200000,
			OutputTokenLimit = 8192,
			PromptCost1MTokens = 0.8,
			ResponseCost1MTokens = 4,
			FactorForLargeSize = 1.0,
			FactorForBatch = 0.5,
			TokenSizeBoundary = 0, // fixed cost (no extra cost for large inputs)
			// see: https://docs.anthropic.com/en/docs/build-with-claude/vision#evaluate-image-size
			SliceSize = 0, // no extra costs for (further) large images 
			SliceTokenCount = 0,
			VisualBaseTokenCount = 0, // fixed cost
			MaxSmallSide = 0,
			MaxLargeSide = 0,
		},
		new ModelInformation()
		{
			Name = "claude-3-7-sonnet-latest",
			DisplayName = "Claude 3.7 Sonnet",
			
			InputTokenLimit = 200000,
			OutputTokenLimit = 8192,
			PromptCost1MTokens = 3.0,
			ResponseCost1MTokens = 15,
			FactorForLargeSize = 1.0,
			FactorForBatch = 0.5,
			TokenSizeBoundary = 0, // fixed cost (no extra cost for large inputs)
			// see: https://docs.anthropic.com/en/docs/build-with-claude/vision#evaluate-image-size
			SliceSize = 1,
			SliceTokenCount = 1,
			VisualBaseTokenCount = 0, // fixed cost
			MaxSmallSide = 1568,
			MaxLargeSide = 1568,
		},
		new ModelInformation()
		{
			Name = "claude-4-sonnet-20250514",
			DisplayName = "Claude 4 Sonnet (Preview)",
			
			InputTokenLimit = 200000,
			OutputTokenLimit = 8192,
			PromptCost1MTokens = 3.0,
			ResponseCost1MTokens = 15,
			FactorForLargeSize = 1.0,
			FactorForBatch = 0.5,
			TokenSizeBoundary = 0, // fixed cost (no extra cost for large inputs)
			// see: https://docs.anthropic.com/en/docs/build-with-claude/vision#evaluate-image-size
			SliceSize = 1,
			SliceTokenCount = 1,
			VisualBaseTokenCount = 0, // fixed cost
			MaxSmallSide = 1568,
			MaxLargeSide = 1568,
		},
		new ModelInformation()
		{
			Name = "claude-opus-4-20250514",
			DisplayName = "Claude 4 Opus",
			
			InputTokenLimit = 200000,
			OutputTokenLimit = 4096,
			PromptCost1MTokens = 15.0,
			ResponseCost1MTokens = 75,
			FactorForLargeSize = 1.0,
			FactorForBatch = 0.5,
			TokenSizeBoundary = 0, // fixed cost (no extra cost for large inputs)
			// see: https://docs.anthropic.com/en/docs/build-with-claude/vision#evaluate-image-size
			SliceSize = 1,
			SliceTokenCount = 1,
			VisualBaseTokenCount = 0, // fixed cost
			MaxSmallSide = 1568,
			MaxLargeSide = 1568,
		},
	];

	/// <summary>
	/// This is a single entry rather than an array, because the Ollama model actually addressed
	/// comes from settings in UpdateModels. Every price, factor and image field is 0.
	/// </summary>
	public static ModelInformation OllamaModel = new ModelInformation()
	{
		Name = "ollama",
		DisplayName = "Ollama",

		InputTokenLimit = 128000,
		OutputTokenLimit = 4096,
		PromptCost1MTokens = 0,
		ResponseCost1MTokens = 0,
		FactorForLargeSize = 0,
		FactorForBatch = 0,
		TokenSizeBoundary = 0, // fixed cost (no extra cost for large inputs)
		SliceSize = 0, // no extra costs for (further) large images 
		SliceTokenCount = 0,
		VisualBaseTokenCount = 0, // fixed cost
		MaxSmallSide = 0,
		MaxLargeSide = 0,
		SystemUser = "system",
	};

	/// <summary>
	/// The arrays passed in need not be the static fields, so a catalog returned by LoadModels can
	/// be wired the same way. Each lambda reads its settings section only when it is invoked, not
	/// during this call, so keys or Ollama values changed afterwards still take effect. A second
	/// call simply replaces the earlier factories. A null array, such as one left by JSON missing a
	/// key, makes its foreach throw a NullReferenceException.
	/// </summary>
	public static void UpdateModels(ModelInformation[] geminiModels, ModelInformation[] openAIModels, ModelInformation[] anthropicModels, ModelInformation ollama)
	{
		// A foreach loop variable is fresh for each iteration, so every lambda captures its own
		// entry rather than the last one in the array.
		foreach (var geminiModel in geminiModels)
			geminiModel.CreateModel = settings =>
				new PromptQueueGemini(settings.GeminiSettings.ApiKey,
				                       geminiModel);

		foreach (var openAIModel in openAIModels)
			openAIModel.CreateModel = settings =>
				new PromptQueueOpenAI(settings.OpenAISettings.ApiKey,
				                       openAIModel);

		foreach (var anthropicModel in anthropicModels)
			anthropicModel.CreateModel = settings =>
				new PromptQueueAnthropic(settings.AnthropicSettings.ApiKey,
				                          anthropicModel);

		// Ollama uses the OpenAI queue type through the overload taking a base URL, an
		// authorization header name and value, and a model name, all read from OllamaSettings. The
		// entry's Name therefore does not pick the model.
		ollama.CreateModel = settings =>
			new PromptQueueOpenAI(settings.OllamaSettings.BaseURL,
			                       settings.OllamaSettings.AuthorizationHeaderName,
			                       settings.OllamaSettings.AuthorizationHeaderValue,
			                       settings.OllamaSettings.ModelName,
			                       ollama);
	}

	/// <summary>
	/// This serializes whatever the four static fields hold at call time, including runtime edits
	/// to the arrays or their entries. It only returns the text; nothing is written anywhere.
	/// </summary>
	public static string SaveModels()
	{
		// The container receives the same array and object references as the static fields, not
		// copies.
		AllModels allModels = new AllModels()
		{
			Gemini = GeminiModels,
			OpenAI = OpenAIModels,
			Anthropic = AnthropicModels,
			Ollama = OllamaModel,
		};
		string json = JsonConvert.SerializeObject(allModels, Formatting.Indented);
		return json;
	}

	/// <summary>
	/// These property names become the JSON keys: three arrays and one Ollama object at the top
	/// level.
	/// </summary>
	public class AllModels
	{
		/// <summary>
		/// The null! initializers only silence nullable warnings. When JSON lacks a key, the
		/// property stays null.
		/// </summary>
		public ModelInformation[] Gemini { get; set; } = null!;

		public ModelInformation[] OpenAI { get; set; } = null!;

		public ModelInformation[] Anthropic { get; set; } = null!;

		public ModelInformation Ollama { get; set; } = null!;
	}

	/// <summary>
	/// This returns a new container and leaves GeminiModels, OpenAIModels, AnthropicModels and
	/// OllamaModel unchanged.
	/// </summary>
	public static AllModels LoadModels(string json)
	{
		// Malformed JSON makes Newtonsoft throw. The JSON literal null yields null, despite the
		// non-nullable local.
		AllModels allModels = JsonConvert.DeserializeObject<AllModels>(json);
		return allModels;
	}

	// see https://ai.google.dev/gemini-api/docs/models:
	// language support per model for (business) English, Spanish, Japanese, German, French, Italian
	public enum ModelBusinessSupport { None = 0, OpenAI = 1, Anthropic = 2, Gemini = 4 };

	// to help determining which language are supported by all models
	public static (string Language, ModelBusinessSupport Providers)[] LanguageSupportAnthropic = [
		( Language: "ar",		Providers: Models.ModelBusinessSupport.OpenAI | Models.ModelBusinessSupport.Anthropic ),
		( Language: "bn",		Providers: Models.ModelBusinessSupport.OpenAI | Models.ModelBusinessSupport.Gemini ),
		( Language: "zh-CN",	Providers: Models.ModelBusinessSupport.OpenAI | Models.ModelBusinessSupport.Anthropic ),
		( Language: "zh-TW",	Providers: Models.ModelBusinessSupport.OpenAI | Models.ModelBusinessSupport.Anthropic ),
		( Language: "nl",		Providers: Models.ModelBusinessSupport.OpenAI | Models.ModelBusinessSupport.Anthropic | Models.ModelBusinessSupport.Gemini ),
		( Language: "en-US",	Providers: Models.ModelBusinessSupport.OpenAI | Models.ModelBusinessSupport.Anthropic | Models.ModelBusinessSupport.Gemini ),
		( Language: "en-GB",	Providers: Models.ModelBusinessSupport.OpenAI | Models.ModelBusinessSupport.Anthropic | Models.ModelBusinessSupport.Gemini ),
		( Language: "tl",		Providers: Models.ModelBusinessSupport.OpenAI | Models.ModelBusinessSupport.Gemini ),
		( Language: "fr",		Providers: Models.ModelBusinessSupport.OpenAI | Models.ModelBusinessSupport.Anthropic | Models.ModelBusinessSupport.Gemini ),
		( Language: "de",		Providers: Models.ModelBusinessSupport.OpenAI | Models.ModelBusinessSupport.Anthropic | Models.ModelBusinessSupport.Gemini ),
		( Language: "el",		Providers: Models.ModelBusinessSupport.OpenAI | Models.ModelBusinessSupport.Anthropic | Models.ModelBusinessSupport.Gemini ),
		( Language: "gu",		Providers: Models.ModelBusinessSupport.OpenAI | Models.ModelBusinessSupport.Gemini ),
		( Language: "he",		Providers: Models.ModelBusinessSupport.Gemini ),
		( Language: "hi",		Providers: Models.ModelBusinessSupport.OpenAI | Models.ModelBusinessSupport.Anthropic ),
		( Language: "id",		Providers: Models.ModelBusinessSupport.OpenAI | Models.ModelBusinessSupport.Anthropic | Models.ModelBusinessSupport.Gemini ),
		( Language: "it",		Providers: Models.ModelBusinessSupport.OpenAI | Models.ModelBusinessSupport.Anthropic | Models.ModelBusinessSupport.Gemini ),
		( Language: "ja",		Providers: Models.ModelBusinessSupport.OpenAI | Models.ModelBusinessSupport.Anthropic ),
		( Language: "kn",		Providers: Models.ModelBusinessSupport.Gemini ),
		( Language: "ko",		Providers: Models.ModelBusinessSupport.Gemini ),
		( Language: "ml",		Providers: Models.ModelBusinessSupport.Gemini ),
		( Language: "mr",		Providers: Models.ModelBusinessSupport.Gemini ),
		( Language: "ne",		Providers: Models.ModelBusinessSupport.Gemini ),
		( Language: "fa",		Providers: Models.ModelBusinessSupport.Gemini ),
		( Language: "pl",		Providers: Models.ModelBusinessSupport.OpenAI | Models.ModelBusinessSupport.Anthropic | Models.ModelBusinessSupport.Gemini ),
		( Language: "pt-BR",	Providers: Models.ModelBusinessSupport.OpenAI | Models.ModelBusinessSupport.Anthropic | Models.ModelBusinessSupport.Gemini ),
		( Language: "pt-PT",	Providers: Models.ModelBusinessSupport.OpenAI | Models.ModelBusinessSupport.Anthropic | Models.ModelBusinessSupport.Gemini ),
		( Language: "pa",		Providers: Models.ModelBusinessSupport.Gemini ),
		( Language: "ro",		Providers: Models.ModelBusinessSupport.OpenAI | Models.ModelBusinessSupport.Anthropic | Models.ModelBusinessSupport.Gemini ),
		( Language: "ru",		Providers: Models.ModelBusinessSupport.OpenAI | Models.ModelBusinessSupport.Anthropic | Models.ModelBusinessSupport.Gemini ),
		( Language: "sr",		Providers: Models.ModelBusinessSupport.Gemini ),
		( Language: "es",		Providers: Models.ModelBusinessSupport.OpenAI | Models.ModelBusinessSupport.Anthropic | Models.ModelBusinessSupport.Gemini ),
		( Language: "sv",		Providers: Models.ModelBusinessSupport.OpenAI | Models.ModelBusinessSupport.Anthropic | Models.ModelBusinessSupport.Gemini ),
		( Language: "ta",		Providers: Models.ModelBusinessSupport.Gemini ),
		( Language: "te",		Providers: Models.ModelBusinessSupport.Gemini ),
		( Language: "th",		Providers: Models.ModelBusinessSupport.Gemini ),
		( Language: "tr",		Providers: Models.ModelBusinessSupport.OpenAI | Models.ModelBusinessSupport.Anthropic ),
		( Language: "uk",		Providers: Models.ModelBusinessSupport.OpenAI | Models.ModelBusinessSupport.Anthropic ),
		( Language: "ur",		Providers: Models.ModelBusinessSupport.Gemini ),
		( Language: "vi",		Providers: Models.ModelBusinessSupport.Gemini ),
		( Language: "cs",		Providers: Models.ModelBusinessSupport.OpenAI | Models.ModelBusinessSupport.Anthropic ),
		( Language: "da",		Providers: Models.ModelBusinessSupport.OpenAI | Models.ModelBusinessSupport.Anthropic ),
		( Language: "no",		Providers: Models.ModelBusinessSupport.OpenAI | Models.ModelBusinessSupport.Anthropic ),
		( Language: "fi",		Providers: Models.ModelBusinessSupport.OpenAI | Models.ModelBusinessSupport.Anthropic ),
		( Language: "hu",		Providers: Models.ModelBusinessSupport.OpenAI | Models.ModelBusinessSupport.Anthropic ),
		( Language: "sw",		Providers: Models.ModelBusinessSupport.Gemini ),
		( Language: "af",		Providers: Models.ModelBusinessSupport.OpenAI | Models.ModelBusinessSupport.Anthropic ),
		( Language: "is",		Providers: Models.ModelBusinessSupport.Gemini ),
		( Language: "lv",		Providers: Models.ModelBusinessSupport.Gemini ),
		( Language: "lt",		Providers: Models.ModelBusinessSupport.Gemini ),
		( Language: "et",		Providers: Models.ModelBusinessSupport.Gemini ),
		( Language: "sk",		Providers: Models.ModelBusinessSupport.OpenAI | Models.ModelBusinessSupport.Anthropic ),
		( Language: "sl",		Providers: Models.ModelBusinessSupport.Gemini ),
		( Language: "bg",		Providers: Models.ModelBusinessSupport.OpenAI | Models.ModelBusinessSupport.Anthropic ),
		( Language: "hr",		Providers: Models.ModelBusinessSupport.OpenAI | Models.ModelBusinessSupport.Anthropic ),
		( Language: "ca",		Providers: Models.ModelBusinessSupport.OpenAI | Models.ModelBusinessSupport.Anthropic ),
		( Language: "eu",		Providers: Models.ModelBusinessSupport.Gemini ),
		( Language: "gl",		Providers: Models.ModelBusinessSupport.Gemini ),
		( Language: "mk",		Providers: Models.ModelBusinessSupport.Gemini ),
		( Language: "sq",		Providers: Models.ModelBusinessSupport.Gemini ),
		( Language: "hy",		Providers: Models.ModelBusinessSupport.Gemini ),
		];
}
