using System.Collections.Generic;

namespace ChatCmd;

/// <summary>
/// One AI provider queue: sends prompts, collects finished batches and (for self-hosted servers)
/// lists the models offered.
/// </summary>
public interface IPrompt
{
	ModelInformation Model { get; }
	void Process(PromptInfo promptInfo);
	Dictionary<string, string> GetAllFinishedBatchResults();
	void CancelBatch(string batchId);
	PromptQueueOpenAI.OllamaAvailableModels GetAvailableOllamaModels();
}
