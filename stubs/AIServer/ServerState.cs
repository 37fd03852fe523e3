// Stand-in for the AI providers' servers: the in-memory state (files, batches) and the chat
// completion worked out from each request (see Program.cs).
using System.Text.Json.Nodes;

namespace AIServer;

public class StoredFile(string id, string name, string purpose, byte[] data, long created)
{
    public string Id => id;
    public byte[] Data => data;
    public JsonObject Info() => new()
    {
        ["id"] = id, ["object"] = "file", ["bytes"] = data.Length, ["created_at"] = created,
        ["filename"] = name, ["purpose"] = purpose, ["status"] = "processed"
    };
}

public class ServerState(IEnumerable<string> modelNames)
{
    readonly object sync = new();
    readonly List<string> models = modelNames.ToList();
    readonly List<StoredFile> files = [];
    readonly List<JsonObject> batches = [];
    int nextId;

    public long Started { get; } = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    static long Now => DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    string NewId(string prefix) => prefix + Interlocked.Increment(ref nextId).ToString("D6");

    public static JsonObject Error(string type, string message) =>
        new() { ["error"] = new JsonObject { ["type"] = type, ["message"] = message, ["code"] = null, ["param"] = null } };

    public IEnumerable<string> ModelNames() { lock (sync) return models.ToArray(); }

    /// <summary>Answers one chat completion request from its own content.</summary>
    public JsonObject Complete(JsonNode? body)
    {
        if (body?["messages"] is not JsonArray messages || messages.Count == 0)
            return Error("invalid_request_error", "'messages' must be a non-empty array");
        var model = body["model"]?.GetValue<string>() ?? "";
        // Any model name is accepted and added to the list served by /v1/models and /api/tags,
        // while the OpenAI API rejects a model it does not have.
        lock (sync) if (model != "" && !models.Contains(model)) models.Add(model);

        var roles = new List<string>();
        var images = new List<(int w, int h)>();
        int words = 0;
        string lastUser = "";
        foreach (var message in messages)
        {
            var role = message?["role"]?.GetValue<string>() ?? "user";
            roles.Add(role);
            var texts = new List<string>();
            if (message?["content"] is JsonValue plain) texts.Add(plain.GetValue<string>());
            else if (message?["content"] is JsonArray parts)
                foreach (var part in parts)
                {
                    switch (part?["type"]?.GetValue<string>())
                    {
                        case "text": texts.Add(part["text"]?.GetValue<string>() ?? ""); break;
                        case "image_url":
                            var url = part["image_url"]?["url"]?.GetValue<string>() ?? "";
                            var comma = url.IndexOf(',');
                            // Only base64 data URLs are accepted here; the OpenAI API also takes
                            // http and https image URLs.
                            if (!url.StartsWith("data:") || comma < 0)
                                return Error("invalid_request_error", "image_url must be a base64 data URL");
                            images.Add(ImageSize(Convert.FromBase64String(url[(comma + 1)..])));
                            break;
                        default: return Error("invalid_request_error", "unknown content part type");
                    }
                }
            var text = string.Join("\n", texts);
            words += Words(text).Length;
            if (role == "user") lastUser = text;
        }

        var userWords = Words(lastUser);
        var quote = userWords.Length <= 16 ? string.Join(" ", userWords)
            : string.Join(" ", userWords.Take(8)) + " ... " + string.Join(" ", userWords.TakeLast(8));
        var roleCounts = string.Join(", ", roles.GroupBy(r => r).Select(g => $"{g.Key} {g.Count()}"));
        var imageInfo = images.Count == 0 ? "" : " (" + string.Join(", ", images.Select(i => $"{i.w}x{i.h}")) + ")";
        var reply = $"{quote} [{words} words, {images.Count} images{imageInfo}, {messages.Count} messages: {roleCounts}]";

        var replyWords = Words(reply);
        var max = body["max_completion_tokens"]?.GetValue<int>() ?? body["max_tokens"]?.GetValue<int>() ?? int.MaxValue;
        var finish = "stop";
        if (replyWords.Length > max) { reply = string.Join(" ", replyWords.Take(max)); finish = "length"; }
        int promptTokens = words + images.Sum(i => 85 + 85 * ((i.w + 511) / 512) * ((i.h + 511) / 512));
        int completionTokens = Math.Min(replyWords.Length, max);

        return new JsonObject
        {
            ["id"] = NewId("chatcmpl-"), ["object"] = "chat.completion", ["created"] = Now, ["model"] = model,
            ["choices"] = new JsonArray(new JsonObject
            {
                ["index"] = 0, ["finish_reason"] = finish,
                ["message"] = new JsonObject { ["role"] = "assistant", ["content"] = reply }
            }),
            ["usage"] = new JsonObject
            {
                ["prompt_tokens"] = promptTokens, ["completion_tokens"] = completionTokens, ["total_tokens"] = promptTokens + completionTokens
            }
        };
    }

    static string[] Words(string text) => text.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);

    /// <summary>Pixel size from a JPEG's frame header or a PNG's IHDR; (0, 0) for other data.</summary>
    static (int, int) ImageSize(byte[] d)
    {
        if (d.Length > 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
            return ((d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19], (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23]);
        for (int i = 2; d.Length > 3 && d[0] == 0xFF && d[1] == 0xD8 && i + 9 < d.Length;)
        {
            if (d[i] != 0xFF) { i++; continue; }
            byte marker = d[i + 1];
            if (marker == 0xFF) { i++; continue; }
            if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                return ((d[i + 7] << 8) | d[i + 8], (d[i + 5] << 8) | d[i + 6]);
            i += 2 + ((d[i + 2] << 8) | d[i + 3]);
        }
        return (0, 0);
    }

    public StoredFile AddFile(string name, string purpose, byte[] data)
    {
        var file = new StoredFile(NewId("file-"), name, purpose, data, Now);
        lock (sync) files.Add(file);
        return file;
    }
    public StoredFile[] Files() { lock (sync) return files.ToArray(); }
    public StoredFile? GetFile(string id) { lock (sync) return files.FirstOrDefault(f => f.Id == id); }
    public bool DeleteFile(string id) { lock (sync) return files.RemoveAll(f => f.Id == id) > 0; }

    public JsonObject? CreateBatch(JsonNode? body, out string error)
    {
        error = "";
        var input = GetFile(body?["input_file_id"]?.GetValue<string>() ?? "");
        if (input == null) { error = "input_file_id does not name an uploaded file"; return null; }
        var endpoint = body!["endpoint"]?.GetValue<string>() ?? "";
        // Only chat completion batches are served; the OpenAI API also accepts other batch
        // endpoints such as /v1/embeddings.
        if (endpoint != "/v1/chat/completions") { error = "only /v1/chat/completions batches are served"; return null; }
        var lines = System.Text.Encoding.UTF8.GetString(input.Data).Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        var batch = new JsonObject
        {
            ["id"] = NewId("batch_"), ["object"] = "batch", ["endpoint"] = endpoint, ["errors"] = null,
            ["input_file_id"] = input.Id, ["completion_window"] = body["completion_window"]?.DeepClone(),
            ["status"] = "in_progress", ["output_file_id"] = null, ["error_file_id"] = null,
            ["created_at"] = Now, ["in_progress_at"] = Now,
            ["request_counts"] = new JsonObject { ["total"] = lines.Length, ["completed"] = 0, ["failed"] = 0 },
            ["metadata"] = body["metadata"]?.DeepClone()
        };
        lock (sync) batches.Add(batch);
        return (JsonObject)batch.DeepClone();
    }

    /// <summary>
    /// A batch stays in_progress until it is next looked at (list or get), so it can be cancelled
    /// before; then each input line is answered like a chat completion.
    /// </summary>
    void Run(JsonObject batch)
    {
        if (batch["status"]!.GetValue<string>() != "in_progress") return;
        var input = GetFile(batch["input_file_id"]!.GetValue<string>());
        var output = new List<string>();
        var errors = new JsonArray();
        var lines = input == null ? [] : System.Text.Encoding.UTF8.GetString(input.Data).Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        for (int n = 0; n < lines.Length; n++)
        {
            JsonNode? line = null;
            try { line = JsonNode.Parse(lines[n]); } catch (System.Text.Json.JsonException) { }
            var customId = line?["custom_id"]?.GetValue<string>();
            if (customId == null || line?["url"]?.GetValue<string>() != "/v1/chat/completions")
            {
                errors.Add(new JsonObject { ["code"] = "invalid_request", ["message"] = "line needs custom_id and url /v1/chat/completions", ["line"] = n + 1 });
                continue;
            }
            var answer = Complete(line["body"]);
            var ok = answer["error"] == null;
            output.Add(new JsonObject
            {
                ["id"] = NewId("batch_req_"), ["custom_id"] = customId,
                ["response"] = ok ? new JsonObject { ["status_code"] = 200, ["request_id"] = NewId("req_"), ["body"] = answer } : null,
                ["error"] = ok ? null : answer["error"]!.DeepClone()
            }.ToJsonString());
        }
        var completed = output.Count;
        batch["request_counts"] = new JsonObject { ["total"] = lines.Length, ["completed"] = completed, ["failed"] = lines.Length - completed };
        if (completed == 0)
        {
            batch["status"] = "failed";
            batch["failed_at"] = Now;
            if (errors.Count == 0) errors.Add(new JsonObject { ["code"] = "empty_file", ["message"] = "the input file has no requests" });
            batch["errors"] = new JsonObject { ["object"] = "list", ["data"] = errors };
            return;
        }
        batch["output_file_id"] = AddFile(batch["id"] + "_output.jsonl", "batch_output", System.Text.Encoding.UTF8.GetBytes(string.Join("\n", output) + "\n")).Id;
        batch["status"] = "completed";
        batch["finalizing_at"] = Now;
        batch["completed_at"] = Now;
        if (errors.Count > 0) batch["errors"] = new JsonObject { ["object"] = "list", ["data"] = errors };
    }

    public JsonObject ListBatches(int limit, string? after)
    {
        lock (sync)
        {
            var newestFirst = Enumerable.Reverse(batches).ToList();
            newestFirst.ForEach(Run);
            var start = after == null ? 0 : newestFirst.FindIndex(b => b["id"]!.GetValue<string>() == after) + 1;
            var page = newestFirst.Skip(start).Take(Math.Clamp(limit, 1, 100)).ToList();
            return new JsonObject
            {
                ["object"] = "list",
                ["data"] = new JsonArray(page.Select(b => (JsonNode)b.DeepClone()).ToArray()),
                ["first_id"] = page.FirstOrDefault()?["id"]?.DeepClone(), ["last_id"] = page.LastOrDefault()?["id"]?.DeepClone(),
                ["has_more"] = start + page.Count < newestFirst.Count
            };
        }
    }

    public JsonObject? GetBatch(string id)
    {
        lock (sync)
        {
            var batch = batches.FirstOrDefault(b => b["id"]!.GetValue<string>() == id);
            if (batch != null) Run(batch);
            return (JsonObject?)batch?.DeepClone();
        }
    }

    public JsonObject? CancelBatch(string id)
    {
        lock (sync)
        {
            var batch = batches.FirstOrDefault(b => b["id"]!.GetValue<string>() == id);
            if (batch != null && batch["status"]!.GetValue<string>() == "in_progress")
            {
                // A batch is cancelled at once here, while the OpenAI API first reports a
                // cancelling status before cancelled.
                batch["status"] = "cancelled";
                batch["cancelling_at"] = Now;
                batch["cancelled_at"] = Now;
            }
            return (JsonObject?)batch?.DeepClone();
        }
    }
}
