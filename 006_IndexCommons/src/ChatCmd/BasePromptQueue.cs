/*
 * Holds a model's pricing and limits and offers static helpers that strip reasoning-tag blocks
 * from text. It also estimates a prompt's cost and writes the result back into the prompt info.
 */
using IndexCommons.Models;
using System;
using System.Text.RegularExpressions;

namespace ChatCmd;
public class BasePromptQueue
{
	public ModelInformation Model { get; set; }

	public BasePromptQueue(ModelInformation model)
	{
		this.Model = model;
	}

	public static string RemoveTagFromString(string input, string tag) {
		if (string.IsNullOrEmpty(input) || string.IsNullOrEmpty(tag)) return input;

		// Because of [^<]*, only blocks whose content holds no '<' are removed; nested or unclosed
		// tags stay in the text.
		var pattern = $"<{tag}>[^<]*</{tag}>";
		return System.Text.RegularExpressions.Regex.Replace(input, pattern, "", RegexOptions.IgnoreCase);
	}

	public static string RemoveReasoningTags(string input) {
		// The three tags are stripped in sequence and the result is then trimmed, so removed
		// blocks leave no outer whitespace.
		string cleaned = RemoveTagFromString(input, "think");
		cleaned = RemoveTagFromString(cleaned, "thinking");
		cleaned = RemoveTagFromString(cleaned, "reasoning").Trim();

		return cleaned;
	}

	public void SetPromptCost(PromptInfo info)
	{
		var tokenCount = info.TotalTokensPlus20Percent;
		var factorForBatch = info.UseBatch ? Model.FactorForBatch : 1.0;
		// The large-size factor is chosen from the padded total token count, compared with >=
		// against the model's boundary.
		var factorForLargeSize = tokenCount >= Model.TokenSizeBoundary ? Model.FactorForLargeSize : 1.0;

		var cost = RoundToNext1000(info.PromptTokens.GetValueOrDefault()) * Model.PromptCost1MTokens / 1000000 * factorForBatch * factorForLargeSize
			+ RoundToNext1000(info.CompletionTokens.GetValueOrDefault()) * Model.ResponseCost1MTokens / 1000000 * factorForBatch * factorForLargeSize;

		info.CostsPlus20Percent = cost;
	}

	private static int RoundToNext1000(int number) {
		// Rounds up to a multiple of 1000, e.g. 1 and 1000 give 1000, and 1001 gives 2000.
		return ((number - 1) / 1000 + 1) * 1000;
	}

	public static DateTime UnixEpoch(long time)
	{
		return DateTime.UnixEpoch.AddSeconds(time);
	}
}
