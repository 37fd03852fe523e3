using System.Collections.Generic;
using System.Linq;

namespace ChatCmd;

/// <summary>
/// Summaries of a document's text or of its page images. Both return the estimated cost and the
/// summary; with a batch id the prompt is queued as a batch and the result is the batch id (the
/// summary is collected later by GetAllFinishedBatchResults under that id).
/// </summary>
public static class Summarize
{
	private const string systemPromptSummary = """You are a helpful assistant. The user provides a document. Summarize it concisely but completely: first the main topic in one or two sentences, then the key points as a list. Do not add facts that are not in the document.""";

	public static (double, string) ProcessDocumentAnalysis(IPrompt prompt, string text, bool simulationOnly, string? targetLanguage, string? batchId) {
		return Process(prompt, [Instruction("text (enclosed in triple quotation marks)", targetLanguage) + "\r\n\"\"\"\r\n" + text + "\r\n\"\"\"\r\n"], simulationOnly, batchId);
	}

	public static (double, string) ProcessImageDocumentAnalysis(IPrompt prompt, byte[][] images, bool simulationOnly, string? targetLanguage, string? batchId) {
		return Process(prompt, [Instruction("document, given as one image per page", targetLanguage), .. images], simulationOnly, batchId);
	}

	private static string Instruction(string what, string? targetLanguage) {
		var language = string.IsNullOrWhiteSpace(targetLanguage) ? "the language of the document" : targetLanguage;
		return $"Summarize the following {what}. Write the summary in {language}.";
	}

	/// <summary>
	/// A cost-only simulation is priced as a direct prompt (the providers set no cost for batches;
	/// callers apply FactorForBatch themselves), so the batch id only counts for real prompts.
	/// </summary>
	private static (double, string) Process(IPrompt prompt, object[] parts, bool simulationOnly, string? batchId) {
		var request = new PromptInfo([
			new ChatElement() { Person = ChatPerson.System, Parts = [systemPromptSummary] },
			new ChatElement() { Person = ChatPerson.User, Parts = parts }
		], 4000, 0.3f);
		request.SimulationOnly = simulationOnly;
		request.UseBatch = batchId != null && !simulationOnly;
		request.BatchIdentifier = batchId;
		prompt.Process(request);

		var result = request.UseBatch ? request.Result : BasePromptQueue.RemoveReasoningTags(request.Result);
		return (request.CostsPlus20Percent, result);
	}
}
