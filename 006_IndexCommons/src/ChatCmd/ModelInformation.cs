using IndexCommons.Models;
using Newtonsoft.Json;
using System;

namespace ChatCmd;

public class ModelInformation
{
	/// <summary>
	/// The name of the model
	/// </summary>
	public string Name { get; set; }

	/// <summary>
	/// Name shown to the user, kept apart from the model name.
	/// </summary>
	public string DisplayName { get; set; }

	/// <summary>
	/// The maximum number of input tokens the model can handle
	/// </summary>
	public int InputTokenLimit { get; set; }

	/// <summary>
	/// The maximum number of output tokens the model can generate
	/// </summary>
	public int OutputTokenLimit { get; set; }

	/// <summary>
	/// Once the padded token count reaches this value, FactorForLargeSize multiplies the whole
	/// cost.
	/// </summary>
	public int TokenSizeBoundary { get; set; }
	/// <summary>
	/// Both cost values are prices per one million tokens.
	/// </summary>
	public double PromptCost1MTokens { get; set; }
	public double ResponseCost1MTokens { get; set; }
	public double FactorForLargeSize { get; set; }
	/// <summary>
	/// Multiplier applied when a prompt is sent as a batch; 1.0 means no change.
	/// </summary>
	public double FactorForBatch { get; set; }

	/// <summary>
	/// Size of slices (pages or audio blocks (e.g. 30 seconds) ) which are sent together in a prompt
	/// </summary>
	public int SliceSize { get; set; }

	/// <summary>
	/// The number of tokens a single page or single audio block requires as input token
	/// </summary>
	public int SliceTokenCount { get; set; }

	/// <summary>
	/// The number of tokens a basic image requires as input token. Each "visual block" of an image in addition to this
	/// </summary>
	public int VisualBaseTokenCount { get; set; }
	/// <summary>
	/// The maximum length of the shorter side of an image (should be the longer side of the picture) in Pixel. Should be provided as power of 2 minus 1, e.g. 63, 255, 1023, 2047, 65535
	/// </summary>
	public int MaxSmallSide { get; set; }
	/// <summary>
	/// The maximum length of the longer side of an image (should be the shorter side of the picture) in Pixel. Should be provided as power of 2 minus 1, e.g. 63, 255, 1023, 2047, 65535
	/// </summary>
	public int MaxLargeSide { get; set; }
	/// <summary>
	/// Text used for the system role of this model.
	/// </summary>
	public string SystemUser { get; set; }

	/// <summary>
	/// Indicates whether the limitation where the model does not allow temperature other than 1 is set.
	/// </summary>
	public bool OnlyTemperature1 { get; set; } = false;

	/// <summary>
	/// Left out of JSON because a delegate cannot be serialized; it must be set again in code after
	/// loading.
	/// </summary>
	[JsonIgnore]
	public Func<AISettings, IPrompt> CreateModel { get; set; }
}
