/*
 * Sends chat prompts to the Anthropic Messages API, either as one blocking request or as a message
 * batch holding a single request, and collects finished batch results later. Process sends a
 * PromptInfo down the normal path or the batch path. Both paths build the request body with
 * CreatePromptMessage, which turns chat elements into a top-level system text plus user and
 * assistant messages made of text parts and base64 JPEG image parts. The normal path writes the
 * reply text and token usage back into the PromptInfo, while the batch path stores only the new
 * batch id in Result. GetAllFinishedBatchResults later pages through the batch list, reads every
 * batch that has ended, and deletes each one once its result is recorded. Each HTTP helper opens
 * its own HttpClient and adds the version and key headers, and simulation mode skips the network
 * and estimates the prompt tokens locally.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace ChatCmd
{
    /// <summary>
    /// Implements IPrompt on top of BasePromptQueue, which provides Model (name, image size limits
    /// and per-image token figures) and SetPromptCost.
    /// </summary>
    public class PromptQueueAnthropic : BasePromptQueue, IPrompt
    {
        /// <summary>
        /// Sent as the x-api-key header on every request and set only by the constructor.
        /// </summary>
        private string APIKey { get; set; }
        public PromptQueueAnthropic(string apikey, ModelInformation model) :
              base(model)
        {
            this.APIKey = apikey;
        }

        /// <summary>
        /// Fire off an HTTP request to get back text according to a given prompt.
        /// </summary>
        public void Process(PromptInfo promptInfo)
        {
            // On the batch path the method returns right after submission, so the model's text
            // must be fetched later through GetAllFinishedBatchResults.
            if (promptInfo.UseBatch)
                ProcessBatch(promptInfo);
            else
                ProcessNormal(promptInfo);
        }

        /// <summary>
        /// Blocks on the async request, then copies the first content block's text and the input
        /// and output token counts into promptInfo before SetPromptCost runs, so the cost comes
        /// from the real usage or, in simulation, from the estimate.
        /// </summary>
        private void ProcessNormal(PromptInfo promptInfo)
        {
            promptInfo.StartOfProcessing = DateTime.Now;

            Console.WriteLine("Sending Request");

            if (promptInfo.SimulationOnly)
            {
                CalculateSimulatedPromptCost(promptInfo, isBatch: false);
                Console.WriteLine("Done Fetching");
            }
            else
            {
                // Use the prompt string in the API request
                var result = GetChatCompletions(promptInfo).GetAwaiter().GetResult();

                Console.WriteLine(result.stop_reason);

                // Reads only the first content block; any further blocks in the reply are ignored.
                var txt = result.content[0].text;

                promptInfo.Result = txt;

                promptInfo.EndOfProcessing = DateTime.Now;
                promptInfo.PromptTokens = result.usage.input_tokens;
                promptInfo.CompletionTokens = result.usage.output_tokens;
            }

            promptInfo.EndOfProcessing = DateTime.Now;
            // Both branches reach this point, so a simulated prompt is priced from its estimated
            // counts just like a real one.
            SetPromptCost(promptInfo);

            Console.WriteLine("Done Fetching");
        }

        /// <summary>
        /// Submits the prompt as a batch of one request and returns without waiting for it; no
        /// token counts or cost are set here, and Result holds the batch id rather than model
        /// output.
        /// </summary>
        private void ProcessBatch(PromptInfo promptInfo)
        {
            promptInfo.StartOfProcessing = DateTime.Now;

            Console.WriteLine("Sending Request");

            if (promptInfo.SimulationOnly)
            {
                CalculateSimulatedPromptCost(promptInfo, isBatch: false);
                Console.WriteLine("Done Fetching");
            }
            else
            {
                // Use the prompt string in the API request
                var result = SubmitBatchRequest(promptInfo).GetAwaiter().GetResult();

                // The text for this prompt comes back later keyed by BatchIdentifier, not by this
                // batch id.
                promptInfo.Result = result.id;
            }

            promptInfo.EndOfProcessing = DateTime.Now;
        }

        /// <summary>
        /// Estimates tokens without calling the API: text parts are counted with
        /// PromptInfo.CountTokens, image parts are priced from their size after conversion, and the
        /// completion count is set to the full MaxTokens budget.
        /// </summary>
        protected void CalculateSimulatedPromptCost(PromptInfo promptInfo, bool isBatch)
        {
            int tokenCount = 0;

            foreach (var chatElement in promptInfo.ChatElements)
            {
                foreach (var part in chatElement.Parts)
                {
                    if (part is string)
                    {
                        tokenCount += PromptInfo.CountTokens(part as string);
                        continue;
                    }
                    if (part is byte[])
                    {
                        // Takes the image dimensions after conversion under the model's
                        // MaxLargeSide and MaxSmallSide limits, not the raw image size.
                        var (width, height) = ImageConverter.GetConvertedDimensions(part as byte[], Model.MaxLargeSide, Model.MaxSmallSide);

                        // https://docs.anthropic.com/en/docs/build-with-claude/vision#how-to-get-the-most-out-of-it
                        int imageToken = (width * height) / 750;
                        // Example: a 1000x750 image gives 1000*750/750 = 1000 image tokens, which
                        // are multiplied by SliceTokenCount and then increased by
                        // VisualBaseTokenCount; integer division drops any remainder.
                        int tokensImageCost = (imageToken) * Model.SliceTokenCount + Model.VisualBaseTokenCount;
                        tokenCount += tokensImageCost;

                        continue;
                    }

                    // Parts must be string or byte[]; any other type aborts the estimate.
                    throw new ArgumentException("Message part is neither text nor image");
                }
            }

            promptInfo.PromptTokens = tokenCount;
            promptInfo.Result = "Simulated Result";

            promptInfo.EndOfProcessing = DateTime.Now;
            // Using the whole MaxTokens budget gives an upper bound for the completion count.
            promptInfo.CompletionTokens = promptInfo.MaxTokens;
        }

        /// <summary>
        /// High level overview of anthropic api: https://docs.anthropic.com/en/api/getting-started#two-ways-to-use-the-api
        /// Documentation of anthropic configuration: https://docs.anthropic.com/en/api/messages
        /// List of models from anthropic: https://docs.anthropic.com/en/docs/about-claude/models
        /// </summary>
        private async Task<AnthropicResponse> GetChatCompletions(PromptInfo promptInfo)
        {
            // Posts the whole conversation in one request. A success status is deserialized as
            // AnthropicResponse, and every other status ends in AIException.
            string url = "https://api.anthropic.com/v1/messages";

            using (var client = new HttpClient())
            {
                // Both headers go on every call; each helper in this class adds them to its own
                // new HttpClient.
                client.DefaultRequestHeaders.Add("anthropic-version", "2023-06-01");
                client.DefaultRequestHeaders.Add("x-api-key", APIKey);

                var input = CreatePromptMessage(promptInfo);
                var inputData = JsonConvert.SerializeObject(input);
                var response = await client.PostAsync(url, new StringContent(inputData, Encoding.UTF8, "application/json"));
                var responseBody = await response.Content.ReadAsStringAsync();

                if (response.IsSuccessStatusCode)
                {
                    var respobj = JsonConvert.DeserializeObject<AnthropicResponse>(responseBody);
                    return respobj;
                }
                else
                {
                    // On an error status the body is first read as a structured error so the
                    // exception can carry the error type and message. A parse failure, or a null
                    // result, is caught by the filter and falls through to the AIException with
                    // the raw body below, while AIExceptions thrown inside pass the filter
                    // unchanged.
                    try
                    {
                        var respobj = JsonConvert.DeserializeObject<AnthropicResponse>(responseBody);
                        Console.WriteLine("Batch submission failed: " + responseBody);
                        if (respobj.type == "error")
                        {
                            throw new AIException(respobj.error.type + ": " + respobj.error.message);
                        }
                        throw new AIException(responseBody);
                    }
                    catch (Exception ex) when (!(ex is AIException))
                    {
                        // parsing issue.
                    }
                    throw new AIException(responseBody);
                }
            }
        }

        /// <summary>
        /// Pages through the batch list by passing the previous page's last_id as after_id,
        /// stopping when has_more is false or after 20 pages. A non-success status on any page
        /// aborts the whole listing with AIException, and pages already read are discarded.
        /// </summary>
        private async Task<AnthropicBatchInfo[]> GetListBatches()
        {
            string after = "";
            List<AnthropicBatchInfo> res = new List<AnthropicBatchInfo>();

            for (int c = 0; c < 20; c++)
            {
                string url = "https://api.anthropic.com/v1/messages/batches";

                // The first request has no cursor; each later request continues after the last id
                // already read.
                if (!string.IsNullOrWhiteSpace(after))
                    url += "?after_id=" + after;

                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Add("anthropic-version", "2023-06-01");
                    client.DefaultRequestHeaders.Add("x-api-key", APIKey);

                    var response = await client.GetAsync(url);
                    var responseBody = await response.Content.ReadAsStringAsync();

                    if (response.IsSuccessStatusCode)
                    {
                        var respobj = JsonConvert.DeserializeObject<AnthropicBatchList>(responseBody);
                        after = respobj.last_id;
                        res.AddRange(respobj.data);

                        if (!respobj.has_more)
                        {
                            break;
                        }
                    }
                    else
                    {
                        Console.WriteLine("Batch submission failed: " + responseBody);
                        throw new AIException(responseBody);
                    }
                }
            }

            return res.ToArray();
        }

        /// <summary>
        /// Requests cancellation of the given batch with an empty JSON body and blocks until the
        /// response arrives. The call returns normally whatever status comes back.
        /// </summary>
        public void CancelBatch(string batchId)
        {
            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Add("anthropic-version", "2023-06-01");
                client.DefaultRequestHeaders.Add("x-api-key", APIKey);

                var response = client.PostAsync("https://api.anthropic.com/v1/messages/batches/" + batchId + "/cancel",
                    new StringContent("", Encoding.UTF8, "application/json")).GetAwaiter().GetResult();
                var responseBody = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// Called by GetAllFinishedBatchResults only after the batch's result has been added to its
        /// map.
        /// </summary>
        private async Task DeleteBatch(string batchId)
        {
            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Add("anthropic-version", "2023-06-01");
                client.DefaultRequestHeaders.Add("x-api-key", APIKey);

                var response = await client.DeleteAsync("https://api.anthropic.com/v1/messages/batches/" + batchId);
                var responseBody = await response.Content.ReadAsStringAsync();
            }
        }

        /// <summary>
        /// Downloads the results of one batch and reads the body as a single AnthropicBatchResult,
        /// in line with the one request that each batch from SubmitBatchRequest holds.
        /// </summary>
        private async Task<AnthropicBatchResult> GetBatchResult(string batchId)
        {
            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Add("anthropic-version", "2023-06-01");
                client.DefaultRequestHeaders.Add("x-api-key", APIKey);

                var response = await client.GetAsync("https://api.anthropic.com/v1/messages/batches/" + batchId + "/results");
                var responseBody = await response.Content.ReadAsStringAsync();

                if (response.IsSuccessStatusCode)
                {
                    var respobj = JsonConvert.DeserializeObject<AnthropicBatchResult>(responseBody);
                    return respobj;
                }
                else
                {
                    Console.WriteLine("Batch submission failed: " + responseBody);
                    throw new AIException(responseBody.ToString());
                }
            }
        }

        /// <summary>
        /// Maps BatchIdentifier to result text for each ended batch whose custom_id carries the
        /// prefix set in SubmitBatchRequest. Errored results map to "type: message", results
        /// without a message map to their result type, and all others map to the first content
        /// block's text. Each recorded batch is then deleted, so a later call does not return it
        /// again.
        /// </summary>
        public Dictionary<string, string> GetAllFinishedBatchResults()
        {
            Dictionary<string, string> res = new Dictionary<string, string>();

            var allBatches = GetListBatches().GetAwaiter().GetResult();

            foreach (var b in allBatches)
            {
                // Batches that have not ended are left alone and are picked up by a later call.
                if (b.processing_status == "ended")
                {
                    // A failure on one batch is logged and skipped, and that batch is kept for the
                    // next call.
                    try
                    {
                        var batchRes = GetBatchResult(b.id).GetAwaiter().GetResult();
                        // A batch whose custom_id lacks the prefix is neither added to the map nor
                        // deleted.
                        if (batchRes.custom_id.StartsWith("fenvalio-"))
                        {
                            // Example: custom_id "fenvalio-42" yields the key "42", which is the
                            // BatchIdentifier given at submission.
                            var id = batchRes.custom_id.Substring("fenvalio-".Length);
                            if (batchRes.result.type == "errored")
                            {
                                res.Add(id, batchRes.result.error.error.type + ": " + batchRes.result.error.error.message);
                            }
                            else if (batchRes.result.message == null)
                            {
                                // Canceled or expired results carry no message; report the type.
                                res.Add(id, batchRes.result.type);
                            }
                            else
                            {
                                res.Add(id, batchRes.result.message.content[0].text);
                            }
                            // Deletion runs only after Add succeeds. A duplicate key makes Add
                            // throw, which skips the delete and lands in the catch below.
                            DeleteBatch(b.id).GetAwaiter().GetResult();
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Exception on fetching batch results " + ex.Message);
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Wraps the normal message body in a batch of one request and tags it with the prefixed
        /// BatchIdentifier, so GetAllFinishedBatchResults can match the result back to its prompt.
        /// Errors are handled the same way as in GetChatCompletions.
        /// </summary>
        private async Task<AnthropicBatchResponse> SubmitBatchRequest(PromptInfo promptInfo)
        {
            var url = "https://api.anthropic.com/v1/messages/batches";

            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Add("anthropic-version", "2023-06-01");
                client.DefaultRequestHeaders.Add("x-api-key", APIKey);
                
                var input = CreatePromptMessage(promptInfo);
                var inputBatch = new AnthropicBatchRequest()
                {
                    requests = new AnthropicBatchParams[] {
                        new AnthropicBatchParams()
                        {
                            custom_id = "fenvalio-"+promptInfo.BatchIdentifier ,
                            @params = input
                        }
                    }
                };
                var inputData = JsonConvert.SerializeObject(inputBatch);
                var response = await client.PostAsync(url, new StringContent(inputData, Encoding.UTF8, "application/json"));
                var responseBody = await response.Content.ReadAsStringAsync();

                if (response.IsSuccessStatusCode)
                {
                    var respobj = JsonConvert.DeserializeObject<AnthropicBatchResponse>(responseBody);
                    return respobj;
                }
                else
                {
                    try
                    {
                        var respobj = JsonConvert.DeserializeObject<AnthropicBatchResponse>(responseBody);
                        Console.WriteLine("Batch submission failed: " + responseBody);
                        if (respobj.type == "error")
                        {
                            throw new AIException(respobj.error.type + ": " + respobj.error.message);
                        }
                        throw new AIException(responseBody);
                    }
                    catch (Exception ex) when (!(ex is AIException))
                    {
                        // parsing issue.
                    }
                    throw new AIException(responseBody);
                }
            }
        }

        /// <summary>
        /// Builds the request body. One System element, holding a single text part, becomes the
        /// top-level system field. Every other element becomes one message, with role assistant for
        /// Assistant and user for any other person, in the original order. byte[] parts are
        /// re-encoded as JPEG at quality 90 within the model's size limits and sent as base64,
        /// strings become text parts, and any other part type throws.
        /// </summary>
        private AnthropicInput CreatePromptMessage(PromptInfo promptInfo)
        {
            string systemInput = "";

            List<AnthropicContent> messages = new List<AnthropicContent>();

            foreach (var chatElement in promptInfo.ChatElements)
            {
                if (chatElement.Person == ChatPerson.System)
                {
                    // Rejects a System element with several parts or a non-text part, and a second
                    // System element once systemInput already holds text.
                    if (
                        chatElement.Parts.Length != 1 ||
                        (!(chatElement.Parts[0] is string)) ||
                        !string.IsNullOrEmpty(systemInput)
                        )
                        throw new ArgumentException("System argument can only be text and only one entry");

                    systemInput = chatElement.Parts[0] as string;
                    continue;
                }
                List<object> partList = new List<object>();

                foreach (var part in chatElement.Parts)
                {
                    if (part is byte[])
                    {
                        var (jpgBytes, width, height) = ImageConverter.ConvertToJpg(part as byte[], quality: 90, Model.MaxLargeSide, Model.MaxSmallSide);
                        var base64 = Convert.ToBase64String(jpgBytes);
                        
                        var la = new AnthropicImageContent()
                        {
                            source = new AnthropicImageSource() {  data = base64 }                            
                        };
                        partList.Add(la);
                        continue;
                    }
                    if (part is string)
                    {
                        partList.Add(new AnthropicTextContent
                        {
                            text = part as string
                        });
                        continue;
                    }

                    throw new ArgumentException("Message part is neither text nor image");
                }

                messages.Add(new AnthropicContent { content = partList, role = chatElement.Person == ChatPerson.Assistant ? "assistant" : "user" });
            }

            // Blank system text becomes null, and the ItemNullValueHandling setting on
            // AnthropicInput then leaves it out of the JSON.
            return new AnthropicInput
            {
                messages = messages.ToArray(),
                model = Model.Name,
                temperature = promptInfo.Temperature,
                max_tokens = promptInfo.MaxTokens,
                system = String.IsNullOrWhiteSpace(systemInput) ? null : systemInput
            };
        }

        /// <summary>
        /// Listing Ollama models is not offered by this class, so the call always throws.
        /// </summary>
        PromptQueueOpenAI.OllamaAvailableModels IPrompt.GetAvailableOllamaModels()
        {
            throw new NotSupportedException();
        }
    }

    // Define classes for JSON deserialization
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class AnthropicInput
    {
        public int max_tokens { get; set; }
        public AnthropicContent[] messages { get; set; }
        public string model { get; set; }
        /// <summary>
        /// A non-nullable double, so a temperature value is always serialized, even when it is
        /// zero.
        /// </summary>
        public double temperature { get; set; } //optional
        public string system { get; set; } //optional
    }
    public class AnthropicContent
    {
        /// <summary>
        /// Holds AnthropicTextContent and AnthropicImageContent objects; typing them as object lets
        /// each serialize with its own fields.
        /// </summary>
        public List<object> content { get; set; } // either text or image
        public string role { get; set; } = "user";
    }

    public class AnthropicTextContent
    {
        public string text { get; set; }
        public string type { get; set; } = "text";
    }

    public class AnthropicImageContent
    {
        public AnthropicImageSource source { get; set; }
        public string type { get; set; } = "image";
    }

    public class AnthropicImageSource
    {
        public string data { get; set; }
        /// <summary>
        /// Fixed to base64 JPEG, which matches the ConvertToJpg output that CreatePromptMessage
        /// puts in data.
        /// </summary>
        public string type { get; set; } = "base64";
        public string media_type { get; set; } = "image/jpeg";
    }

    public class AnthropicResponse
    {
        public string id { get; set; }
        public string type { get; set; }
        public string role { get; set; }
        public string model { get; set; }
        public AnthropicContentResponse[] content { get; set; }
        public string stop_reason { get; set; }
        public object stop_sequence { get; set; }
        public AnthropicUsage usage { get; set; }
        /// <summary>
        /// Filled only in error bodies; GetChatCompletions reads it when type is "error".
        /// </summary>
        public AnthropicError error { get; set; }
    }

    public class AnthropicUsage
    {
        public int input_tokens { get; set; }
        public int cache_creation_input_tokens { get; set; } //4xcost
        public int cache_read_input_tokens { get; set; } //0.1xcost
        public int output_tokens { get; set; }
    }
    public class AnthropicContentResponse
    {
        public string type { get; set; }
        public string text { get; set; }
    }

    public class AnthropicBatchRequest
    {
        public AnthropicBatchParams[] requests { get; set; }
    }

    public class AnthropicBatchParams
    {
        public string custom_id { get; set; }
        /// <summary>
        /// The @ escapes the C# keyword so that the JSON field name is params.
        /// </summary>
        public AnthropicInput @params { get; set; }
    }

    public class AnthropicBatchResponse
    {
        public string id { get; set; }
        public string type { get; set; }
        public string processing_status { get; set; }
        public AnthropicRequestCounts request_counts { get; set; }
        public object ended_at { get; set; }
        public DateTime? created_at { get; set; }
        public DateTime? expires_at { get; set; }
        public object archived_at { get; set; }
        public object cancel_initiated_at { get; set; }
        public object results_url { get; set; }
        public AnthropicBatchErrorDetail error { get; set; }
    }

    public class AnthropicRequestCounts
    {
        public int processing { get; set; }
        public int succeeded { get; set; }
        public int errored { get; set; }
        public int canceled { get; set; }
        public int expired { get; set; }
    }

    public class AnthropicBatchList
    {
        public AnthropicBatchInfo[] data { get; set; }
        public bool has_more { get; set; }
        public string first_id { get; set; }
        /// <summary>
        /// GetListBatches sends this value back as after_id to fetch the next page.
        /// </summary>
        public string last_id { get; set; }
    }

    public class AnthropicBatchInfo
    {
        public string id { get; set; }
        public string type { get; set; }
        public string processing_status { get; set; }
        public AnthropicRequestCounts request_counts { get; set; }
        public DateTime? ended_at { get; set; }
        public DateTime? created_at { get; set; }
        public DateTime? expires_at { get; set; }
        public DateTime? archived_at { get; set; }
        public DateTime? cancel_initiated_at { get; set; }
        public string results_url { get; set; }
    }

    public class AnthropicBatchResult
    {
        public string custom_id { get; set; }
        public AnthropicBatchSingleResult result { get; set; }
    }

    public class AnthropicBatchError
    {
        public string type { get; set; }
        public AnthropicBatchErrorDetail error { get; set; }
    }

    public class AnthropicBatchErrorDetail
    {
        public object details { get; set; }  // sometimes type entity, sometimes type unkown
        public string type { get; set; }
        public string message { get; set; }
    }

    public class AnthropicBatchSingleResult
    {
        public string type { get; set; }
        public AnthropicResponse message { get; set; }
        /// <summary>
        /// The error is nested twice, so GetAllFinishedBatchResults reads result.error.error.type
        /// and message.
        /// </summary>
        public AnthropicBatchError error { get; set; }
    }

    public class AnthropicError
    {
        public string type { get; set; }
        public string message { get; set; }
    }
}
