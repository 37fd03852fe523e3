/*
 * Turns a document and a running conversation into one prompt. The prompt holds a fixed system
 * instruction, then a user message that embeds the document between triple quotes, then each
 * earlier turn as a user or AI message. The prompt is handed to an IPrompt, and its cost and
 * result are read back afterwards.
 */
using IndexCommons.Models;
using System.Collections.Generic;

namespace ChatCmd;

public class Chat
{
	private const string chatInitPrompt = """I would like to chat with you about the following text (which is enclosed in triple quotation marks)""";
	private const string systemPromptSummary = """You are a helpful assistent. The user provides a text and then asks questions about that text. Answer the questions of the user concisely but completely. Your answer will always be in the language of the question, e.g. if the user asks a question in English, your answer will also be in English, if the question is in German, your answer will also be in German, and so on. It is possible that the user changes language, then always use the language used in the last question.""";

	public static (double, string) ProcessChat(IPrompt prompt, string document, ChatText[] textInput, bool simulationOnly) {
		var request = GetChatTextPrompt(document, textInput);
		request.SimulationOnly = simulationOnly;
		// The returned tuple is read from the request after this call, so it reflects whatever
		// Process stored there.
		prompt.Process(request);

		return (request.CostsPlus20Percent, request.Result);
	}

	private static PromptInfo GetChatTextPrompt(string document, ChatText[] textInput) {

		var elements = new List<ChatElement>();
		elements.Add(new ChatElement() {
			Person = ChatPerson.System,
			Parts = [systemPromptSummary]
		});
		List<object> texts = new();
		texts.Add(chatInitPrompt + "\r\n\"\"\"\r\n" + document + "\r\n\"\"\"\r\n");
		elements.Add(new ChatElement() {
			Person = ChatPerson.User,
			Parts = texts.ToArray()
		});

		// Any type other than User is sent as an AI turn, and the order of the input array is
		// kept.
		foreach (var ti in textInput) {
			elements.Add(new ChatElement() {
				Person = ti.Type == TextType.User ? ChatPerson.User : ChatPerson.AI,
				Parts = [ti.Text]
			});
		}

		return new PromptInfo(elements.ToArray(), 4000, 0.5f);
	}
}
