/*
 * Carries one chat request and its outcome: the message elements, generation limits, batch and
 * simulation flags, processing times, token counts, cost and result. CountTokens uses a single
 * shared gpt-4o tokenizer whatever model is targeted.
 */
using System;

using SharpToken;

namespace ChatCmd;

public class PromptInfo
{
	static GptEncoding encoding = GptEncoding.GetEncodingForModel("gpt-4o");

	public ChatElement[] ChatElements { get; set; }
	public bool SimulationOnly { get; set; }
	public bool UseBatch { get; set; }
	public string? BatchIdentifier { get; set; }

	public int MaxTokens { get; set; }
	public float Temperature { get; set; }

	public DateTime? StartOfProcessing { get; set; }
	public DateTime? EndOfProcessing { get; set; }

	/// <summary>
	/// This never returns null. A missing start becomes DateTime.MinValue and a missing end becomes
	/// start plus 3 minutes, and the later of the two wins; a start at 10:00 with no end gives
	/// 10:03.
	/// </summary>
	public DateTime? LatestDateOfProcessing { get
		{
			var begin = StartOfProcessing  ?? DateTime.MinValue;
			var end = EndOfProcessing ?? begin.AddMinutes(3);

			return begin > end ? begin : end;
		}
	}

	/// <summary>
	/// This uses PromptTokens alone when set, else CompletionTokens, else 0, in integer math: 1000
	/// gives 1200 and 7 gives 8.
	/// </summary>
	public int TotalTokensPlus20Percent => ((PromptTokens ?? CompletionTokens) ?? 0) * 12 / 10;
	public double CostsPlus20Percent { get; set; }

	public static int CountTokens(string text)
	{
		var tokens = encoding.Encode(text);
		return tokens.Count;
	}

	public int? PromptTokens { get; set; }
	public int? CompletionTokens { get; set; }

	public string? Result { get; set; }

	public PromptInfo(ChatElement[] elements, int maxTokens, float temperature)
	{
		ChatElements = elements;
		MaxTokens = maxTokens;
		Temperature = temperature;
	}
}

public class ChatElement
{
	public ChatPerson Person { get; set; }
	public object[] Parts { get; set; }
}
