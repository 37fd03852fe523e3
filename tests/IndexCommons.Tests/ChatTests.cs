using System.Drawing;
using System.Drawing.Imaging;
using AIServer;
using ChatCmd;
using IndexCommons.Models;
using IndexCommons.Utils;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace IndexCommons.Tests;

/// <summary>
/// Summaries, chat, batches and cost estimates through the self-hosted (Ollama) provider setting,
/// against the AI stand-in server (stubs/AIServer) started on a free 127.0.0.1 port; settings and
/// the AI cache live in the test run's AppData (TestEnvironment).
/// </summary>
public class ChatTests : IDisposable
{
    const string Letter = "Dear Anna, the garden party moves to Saturday because the weather on Friday will be rainy. Please bring the blue chairs. Yours, Tom";

    readonly WebApplication server;
    readonly string baseUrl;

    public ChatTests()
    {
        server = AIServerHost.Create(0);
        server.StartAsync().GetAwaiter().GetResult();
        baseUrl = AIServerHost.Addresses(server).First();
    }

    public void Dispose()
    {
        server.DisposeAsync().AsTask().GetAwaiter().GetResult();
    }

    /// <summary>
    /// The user's settings: AI on, provider self-hosted at the given base URL, and a model table
    /// entry with prices and image limits (as a downloaded model list would give).
    /// </summary>
    static IPrompt Provider(string baseUrl)
    {
        var settings = Settings.Load();
        settings.AISettings.UseAI = true;
        settings.AISettings.AIProvider = AIProviderTypes.Ollama;
        settings.AISettings.OllamaSettings.BaseURL = baseUrl + "/v1";
        settings.AISettings.OllamaModel = new ModelInformation
        {
            Name = "ollama", DisplayName = "Ollama", InputTokenLimit = 128000, OutputTokenLimit = 4096,
            PromptCost1MTokens = 2, ResponseCost1MTokens = 8, FactorForLargeSize = 1, FactorForBatch = 0.5,
            MaxLargeSide = 1024, MaxSmallSide = 768, SystemUser = "system",
        };
        settings.Save();
        settings = Settings.Load();
        return settings.AISettings.GetModelInformation().Model.CreateModel(settings.AISettings);
    }

    [Fact]
    public void SummaryOfTextComesBackWithItsCost()
    {
        var (cost, summary) = Summarize.ProcessDocumentAnalysis(Provider(baseUrl), Letter, false, "German", null);

        Assert.Contains("Summarize the following text", summary);
        Assert.Contains("Please bring the blue chairs. Yours, Tom", summary);
        Assert.Contains("0 images", summary);
        // Under 1000 tokens each way: 1000 prompt tokens at 2 and 1000 completion tokens at 8 per million.
        Assert.Equal(0.01, cost, 6);
    }

    [Fact]
    public void SummaryOfPageImageComesBackWithItsCost()
    {
        using var page = new Bitmap(1240, 1754);
        using (var g = Graphics.FromImage(page))
        {
            g.Clear(Color.White);
            g.FillRectangle(Brushes.Black, 100, 100, 800, 40);
        }
        using var png = new MemoryStream();
        page.Save(png, ImageFormat.Png);

        var (cost, summary) = Summarize.ProcessImageDocumentAnalysis(Provider(baseUrl), [png.ToArray()], false, null, null);

        // Scaled to the model's limits (long side 1024, short side 768) before it is sent.
        Assert.Contains("1 images (724x1024)", summary);
        Assert.Contains("Summarize the following document, given as one image", summary);
        Assert.Equal(0.01, cost, 6);
    }

    [Fact]
    public void ChatKeepsItsHistory()
    {
        var prompt = Provider(baseUrl);
        var cache = new AICache(Settings.Load());
        var history = new ChatHistory();

        history.AddMessage("Who wrote the letter?", TextType.User);
        var (_, first) = Chat.ProcessChat(prompt, Letter, history.Items.ToArray(), false);
        history.AddMessage(first, TextType.Assistant);
        history.AddMessage("Which day is the party?", TextType.User);
        var (cost, second) = Chat.ProcessChat(prompt, Letter, history.Items.ToArray(), false);
        history.AddMessage(second, TextType.Assistant);
        cache.SaveDataToCache(Path.GetFileName(cache.GetFilename(AIType.Chat, "letter.txt", "chatbin", "chatpath")), history);

        Assert.Contains("Who wrote the letter?", first);
        Assert.Contains("system 1, user 1]", first);
        Assert.StartsWith("Which day is the party?", second);
        Assert.Contains("system 1, user 2, assistant 1]", second);
        Assert.True(cost > 0);
        var (stored, file) = cache.GetDataFromCache<ChatHistory>(AIType.Chat, "chatbin", "chatpath");
        Assert.NotNull(file);
        Assert.Equal(new[] { TextType.User, TextType.Assistant, TextType.User, TextType.Assistant }, stored!.Items.Select(x => x.Type));
        Assert.Equal(second, stored.Items[3].Text);
    }

    [Fact]
    public void BatchResultIsCollectedIntoCache()
    {
        var prompt = Provider(baseUrl);
        var cache = new AICache(Settings.Load());
        var batchName = Path.GetFileName(cache.GetFilename(AIType.Summarize, "letter.txt", "binhash", "pathhash"));

        var (_, batchId) = Summarize.ProcessDocumentAnalysis(prompt, Letter, false, null, batchName);
        CurrentBatches.AddBatch(batchName);
        Assert.StartsWith("batch_", batchId);
        Assert.True(CurrentBatches.IsAnyBatchRunning());

        // As the batch timer does: collect, cache each result, drop the batch from the open list.
        var items = prompt.GetAllFinishedBatchResults();
        foreach (var item in items)
        {
            cache.SaveDataToCache(item.Key, item.Value);
            CurrentBatches.RemoveBatch(item.Key);
        }

        Assert.Equal(new[] { batchName }, items.Keys);
        var (summary, file) = cache.GetDataFromCache<string>(AIType.Summary, "binhash", "pathhash");
        Assert.Equal(batchName, Path.GetFileName(file));
        Assert.Contains("Please bring the blue chairs. Yours, Tom", summary);
        Assert.False(CurrentBatches.IsAnyBatchRunning());
        Assert.Empty(prompt.GetAllFinishedBatchResults());
    }

    [Fact]
    public void CostOnlySimulationGivesCostWithoutCallingServer()
    {
        // Nothing listens on port 1: any request would fail.
        var (cost, result) = Summarize.ProcessDocumentAnalysis(Provider("http://127.0.0.1:1"), Letter, true, null, "abc");

        Assert.Equal("Simulated Result", result);
        // Prompt tokens counted locally (under 1000) and the full 4000 completion tokens assumed.
        Assert.Equal(0.002 + 0.032, cost, 6);

        // The hosted providers estimate the same way, without their servers.
        var settings = Settings.Load();
        foreach (var provider in new[] { AIProviderTypes.OpenAI, AIProviderTypes.Anthropic, AIProviderTypes.Gemini })
        {
            settings.AISettings.AIProvider = provider;
            var model = settings.AISettings.GetModelInformation().Model;
            (cost, result) = Summarize.ProcessDocumentAnalysis(model.CreateModel(settings.AISettings), Letter, true, null, null);
            Assert.Equal("Simulated Result", result);
            Assert.Equal((1000 * model.PromptCost1MTokens + 4000 * model.ResponseCost1MTokens) / 1000000, cost, 9);
        }
    }
}
