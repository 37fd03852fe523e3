// Stand-in for the AI providers' servers, reached through the self-hosted (Ollama) base URL
// setting: the OpenAI-compatible API as ChatCmd.PromptQueueOpenAI calls it (/v1/chat/completions
// with text and image parts, /v1/models, /v1/files, /v1/batches) and Ollama's /api/tags.
// Every answer is worked out from the request: the reply quotes the first and last words of the
// last user message and counts words, images (with their pixel sizes) and messages per role; the
// token usage is counted from the request (words, 85 tokens per image plus 85 per 512-pixel tile).
// Usage: dotnet AIServer.dll [--port 11434] [--models name1,name2]   (binds 127.0.0.1 only)
using System.Text.Json.Nodes;
using AIServer;

var port = 11434;
var models = new List<string> { "standin" };
for (int i = 0; i + 1 < args.Length; i++)
{
    if (args[i] == "--port") port = int.Parse(args[i + 1]);
    if (args[i] == "--models") models = args[i + 1].Split(',', StringSplitOptions.RemoveEmptyEntries).ToList();
}
var app = AIServerHost.Create(port, models);
await app.StartAsync();
Console.WriteLine("AI stand-in listening on " + string.Join(", ", AIServerHost.Addresses(app)));
await app.WaitForShutdownAsync();

namespace AIServer
{
    using Microsoft.AspNetCore.Hosting.Server;
    using Microsoft.AspNetCore.Hosting.Server.Features;

    public static class AIServerHost
    {
        /// <summary>Builds the server on 127.0.0.1:port (0 picks a free port); start it with StartAsync.</summary>
        public static WebApplication Create(int port, IEnumerable<string>? modelNames = null)
        {
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
            var app = builder.Build();
            var state = new ServerState(modelNames ?? ["standin"]);

            app.MapPost("/v1/chat/completions", async (HttpRequest req) =>
            {
                var body = JsonNode.Parse(await new StreamReader(req.Body).ReadToEndAsync());
                var answer = state.Complete(body);
                return answer["error"] != null ? Results.Json(answer, statusCode: 400) : Results.Json(answer);
            });
            app.MapGet("/v1/models", () => Results.Json(new JsonObject
            {
                ["object"] = "list",
                ["data"] = new JsonArray(state.ModelNames().Select(m => (JsonNode)new JsonObject { ["id"] = m, ["object"] = "model", ["created"] = state.Started, ["owned_by"] = "stand-in" }).ToArray())
            }));
            app.MapGet("/api/tags", () => Results.Json(new JsonObject
            {
                ["models"] = new JsonArray(state.ModelNames().Select(m => (JsonNode)new JsonObject
                {
                    ["name"] = m, ["model"] = m, ["modified_at"] = DateTimeOffset.FromUnixTimeSeconds(state.Started).ToString("o"),
                    ["size"] = 0, ["digest"] = Convert.ToHexStringLower(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(m))),
                    ["details"] = new JsonObject { ["format"] = "none", ["family"] = "stand-in" }
                }).ToArray())
            }));

            app.MapPost("/v1/files", async (HttpRequest req) =>
            {
                var form = await req.ReadFormAsync();
                var file = form.Files["file"];
                if (file == null) return Results.Json(ServerState.Error("invalid_request_error", "no file part"), statusCode: 400);
                using var ms = new MemoryStream();
                await file.CopyToAsync(ms);
                return Results.Json(state.AddFile(file.FileName, form["purpose"].ToString(), ms.ToArray()).Info());
            });
            app.MapGet("/v1/files", () => Results.Json(new JsonObject
            {
                ["object"] = "list", ["has_more"] = false,
                ["data"] = new JsonArray(state.Files().Select(f => (JsonNode)f.Info()).ToArray())
            }));
            app.MapGet("/v1/files/{id}", (string id) => state.GetFile(id) is { } f ? Results.Json(f.Info()) : NotFound("file", id));
            app.MapGet("/v1/files/{id}/content", (string id) => state.GetFile(id) is { } f ? Results.Bytes(f.Data, "application/jsonl") : NotFound("file", id));
            app.MapDelete("/v1/files/{id}", (string id) => state.DeleteFile(id)
                ? Results.Json(new JsonObject { ["id"] = id, ["object"] = "file", ["deleted"] = true }) : NotFound("file", id));

            app.MapPost("/v1/batches", async (HttpRequest req) =>
            {
                var body = JsonNode.Parse(await new StreamReader(req.Body).ReadToEndAsync());
                var batch = state.CreateBatch(body, out var error);
                return batch != null ? Results.Json(batch) : Results.Json(ServerState.Error("invalid_request_error", error), statusCode: 400);
            });
            app.MapGet("/v1/batches", (int? limit, string? after) => Results.Json(state.ListBatches(limit ?? 20, after)));
            app.MapGet("/v1/batches/{id}", (string id) => state.GetBatch(id) is { } b ? Results.Json(b) : NotFound("batch", id));
            app.MapPost("/v1/batches/{id}/cancel", (string id) => state.CancelBatch(id) is { } b ? Results.Json(b) : NotFound("batch", id));
            return app;
        }

        public static IEnumerable<string> Addresses(WebApplication app) =>
            app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses;

        static IResult NotFound(string what, string id) => Results.Json(ServerState.Error("invalid_request_error", $"No {what} with id '{id}'"), statusCode: 404);
    }
}
