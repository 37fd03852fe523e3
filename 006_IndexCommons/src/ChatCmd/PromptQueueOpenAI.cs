/*
 * Sends chat prompts to an OpenAI-style HTTP API, either as one blocking chat-completion request
 * or as a batch job that is submitted now and collected later, and can also estimate a prompt's
 * token count without sending anything. Process is the entry point and picks the batch or normal
 * path; both paths turn the prompt's chat elements into the JSON request shape through
 * ConvertPrompts and ConvertParts. The batch path uploads a one-line JSONL file, submits a batch
 * tagged with metadata, and stores the batch id as the prompt's result. GetAllFinishedBatchResults
 * later lists batches, reads the finished ones, deletes their files and records their ids in a
 * static set shared by every instance. The second constructor targets another compatible server
 * with a custom header and model name, which turns on message merging; the public methods block on
 * the async HTTP helpers, each of which gets its client from CreateHttpClientWithAuthorization.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SharpToken;
using static ChatCmd.BasePromptQueue;

namespace ChatCmd
{
    public class PromptQueueOpenAI : BasePromptQueue, IPrompt
    {
        /// <summary>
        /// Static, so it is shared by every instance in the process and lives only as long as the
        /// process. It holds ids of batches that GetAllFinishedBatchResults has already handled, so
        /// a later call does not report the same batch twice.
        /// </summary>
        static HashSet<string> BatchIDsOfProcessedBatches = [];

        /// <summary>
        /// Base address that every request path is appended to, such as "/chat/completions" or
        /// "/files"; ListOllamaModels strips "/v1" from it.
        /// </summary>
        string OpenAIURL { set; get; } = "https://api.openai.com/v1";
        /// <summary>
        /// Set only by the first constructor; when not null it is sent as a Bearer token by
        /// CreateHttpClientWithAuthorization.
        /// </summary>
        string APIKey { set; get; } = null;
        /// <summary>
        /// Set only by the second constructor; when not null it names an extra request header whose
        /// value is AuthorizationHeaderValue.
        /// </summary>
        string AuthorizationHeaderKey { set; get; } = null;
        string AuthorizationHeaderValue { set; get; } = null;
        /// <summary>
        /// When non-blank it replaces Model.Name in the request body, and it also makes
        /// GetAllFinishedBatchResults return an empty dictionary.
        /// </summary>
        string ModelNameOverride { set; get; } = null;
        /// <summary>
        /// False only after the second constructor; in that case ConvertPrompts merges consecutive
        /// messages and sets stream to false.
        /// </summary>
        bool IsOpenAI { set; get; } = true;

        public PromptQueueOpenAI(string apiKey, ModelInformation model) : base(model)
        {
            APIKey = apiKey;
        }

        public PromptQueueOpenAI(string url, string authorizationHeaderKey, string authorizationHeaderValue, string modelNameOverride, ModelInformation model) : base(model)
        {
            AuthorizationHeaderKey = authorizationHeaderKey;
            AuthorizationHeaderValue = authorizationHeaderValue;
            ModelNameOverride = modelNameOverride;
            OpenAIURL = url;
            IsOpenAI = false;
        }

        public void Process(PromptInfo promptInfo)
        {
            // Models flagged this way accept only temperature 1, so the caller's value is
            // overwritten before either path builds the request.
            if (Model.OnlyTemperature1)
            {
                promptInfo.Temperature = 1;
            }
            if (promptInfo.UseBatch)
                ProcessBatch(promptInfo);
            else
                ProcessNormal(promptInfo);
        }

        void ProcessNormal(PromptInfo promptInfo)
        {
            // The timestamps bracket the whole request, including image conversion and, on the
            // normal path, the blocking HTTP round trip.
            promptInfo.StartOfProcessing = DateTime.Now;
            Console.WriteLine("Sending Request");
            if (promptInfo.SimulationOnly)
            {
                // In simulation mode nothing is sent; the token count is estimated locally and the
                // result is set to a placeholder string.
                CalculateSimulatedPromptCost(promptInfo, false);
            }
            else
            {
                var prompt = ConvertPrompts(promptInfo);
                // Blocks until the server answers; failures surface as AIException from
                // SendChatCompletionAPIMessage and propagate to the caller.
                var result = SendChatCompletionAPIMessage(prompt).GetAwaiter().GetResult();
                CopyResultToDTO(promptInfo, result);
            }
            // Runs for both real and simulated prompts, so cost is derived from whichever token
            // counts were just written into promptInfo.
            SetPromptCost(promptInfo);
            promptInfo.EndOfProcessing = DateTime.Now;
        }

        /// <summary>
        /// Unlike ProcessNormal, this path does not fill token counts or cost for real requests;
        /// the result it stores is the batch id, and the answer is collected later by
        /// GetAllFinishedBatchResults under the BatchIdentifier key.
        /// </summary>
        void ProcessBatch(PromptInfo promptInfo)
        {
            promptInfo.StartOfProcessing = DateTime.Now;
            Console.WriteLine("Sending Request");
            if (promptInfo.SimulationOnly)
            {
                CalculateSimulatedPromptCost(promptInfo, true);
            }
            else
            {
                var prompt = ConvertPrompts(promptInfo);

                // The custom id and the uploaded file name both carry the "fenvalio" prefix;
                // CleanupBatches relies on that prefix to find stale files, and
                // GetAllFinishedBatchResults relies on the metadata creator of the same value.
                string promptLine = CreateBatchData(prompt, "fenvalio-" + promptInfo.BatchIdentifier);
                // The whole batch file is this single JSONL line, so each batch carries exactly
                // one request.
                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(promptLine);

                var upload = new OpenAIFileUpload
                {
                    Data = bytes,
                    FileName = "prompt.jsonl",
                    MediaType = "application/json",
                    Purpose = "batch"
                };

                var uploads = new[]
                {
                    upload
                };

                // UploadFile throws on any failed upload, so in practice this returns one file id;
                // if the array came back empty, promptInfo.Result would be left unchanged.
                var uploadResults = UploadFile(uploads).GetAwaiter().GetResult();
                if (uploadResults != null && uploadResults.Length > 0)
                {
                    // The un-prefixed BatchIdentifier goes into the batch metadata as externalid,
                    // which becomes the dictionary key when results are collected.
                    var result = SubmitBatchRequest(uploadResults.First(), promptInfo.BatchIdentifier).GetAwaiter().GetResult();
                    promptInfo.Result = result;
                }
            }
            promptInfo.EndOfProcessing = DateTime.Now;
        }

        bool IsEqualRole(string r1, string? r2)
        {
            // Plain ordinal string equality; a null r2 matches only a null r1.
            if (r1 == r2 ) return true;
            return false;
        }

        /// <summary>
        /// Used only for non-default servers. First it folds runs of messages with the same role
        /// into one message by appending their content arrays. Then, inside each message, it joins
        /// adjacent text parts with a newline. Example: system "A", user "B", user "C" becomes
        /// system "A" and user with the single text "B" + newline + "C". The message objects from
        /// the input list are reused and changed in place.
        /// </summary>
        private List<OpenAIUserMessage> CombineMessages(List<OpenAIUserMessage> messages)
        {

            var resultList = new List<OpenAIUserMessage>();
            // Starting from an empty role means the first message always opens a new entry,
            // because ConvertPrompts gives every message a non-empty role unless Model.SystemUser
            // is empty.
            string currentRole = "";

            foreach (var message in messages)
            {
                if (!IsEqualRole(message.role, currentRole))
                {
                    resultList.Add(message);
                    currentRole = message.role;
                }
                else
                {
                    var currentMessage = resultList.LastOrDefault();
                    if (currentMessage != null)
                    {
                        // Appends the later message's parts after the earlier ones, keeping their
                        // order; the later message itself is dropped.
                        currentMessage.content = currentMessage.content.Concat(message.content).ToArray();
                    }
                }
            }

            foreach (var resultMessage in resultList)
            {
                bool loopAgain = true;

                // After a merge the array shrinks while i keeps advancing, so the part just merged
                // is not compared with its new neighbour in the same pass; repeating the pass
                // until nothing merges catches that case. Example: texts A, B, C give [A+B, C] on
                // the first pass and [A+B+C] on the second.
                while(loopAgain)
                {
                    loopAgain = false;

                    for (int i = 0; i < resultMessage.content.Length - 1; i++)
                    {

                        if (resultMessage.content[i] is OpenAITextContent ocon && resultMessage.content[i+1] is OpenAITextContent next)
                        {
                            ocon.text = ocon.text + Environment.NewLine + next.text;

                            var contlist = resultMessage.content.ToList();
                            contlist.RemoveAt(i + 1);
                            // A system-role message whose text parts were merged is sent as "user"
                            // instead; system messages with only a single text part, or with text
                            // parts split by images, keep their role.
                            if (resultMessage.role == Model.SystemUser)
                            {
                                resultMessage.role = "user";
                            }
                            resultMessage.content = contlist.ToArray();

                            loopAgain = true;
                        }
                    }
                }
            }

            return resultList;
        }

        /// <summary>
        /// Maps each chat element to a message by speaker: system uses Model.SystemUser as its
        /// role, user keeps the default "user" role, assistant uses "assistant". Elements with any
        /// other speaker are left out. The method then fills the model name, token limit and
        /// temperature.
        /// </summary>
        private OpenAIChatMessages ConvertPrompts(PromptInfo promptInfo)
        {
            var messages = new List<OpenAIUserMessage>();

            foreach (var message in promptInfo.ChatElements)
            {
                var parts = ConvertParts(message.Parts, Model);
                if (message.Person == ChatPerson.System)
                {
                    messages.Add(new OpenAIUserMessage()
                    {
                        role = Model.SystemUser,
                        content = parts
                    });
                }
                else if (message.Person == ChatPerson.User)
                {
                    messages.Add(new OpenAIUserMessage()
                    {
                        content = parts
                    });
                }
                else if (message.Person == ChatPerson.Assistant)
                {
                    messages.Add(new OpenAIUserMessage()
                    {
                        role = "assistant",
                        content = parts
                    });
                }
            }

            if (!IsOpenAI)
            {
                messages = CombineMessages(messages);
            }
            
            var result = new
                OpenAIChatMessages
            {
                max_completion_tokens = promptInfo.MaxTokens,
                temperature = promptInfo.Temperature,
                model = string.IsNullOrWhiteSpace(ModelNameOverride) ? Model.Name : ModelNameOverride,
                messages = messages.ToArray()
            };

  
            if (!IsOpenAI)
            {
                // Left null for the default API, and the class attribute drops null members when
                // serializing, so the stream field is sent only to other servers.
                result.stream = false;
            }
            return result;
        }

        /// <summary>
        /// Strings become text parts and byte arrays become inline JPEG data URLs, keeping the
        /// original order; any other part type throws ArgumentException, and that aborts the whole
        /// prompt.
        /// </summary>
        private static OpenAIContent[] ConvertParts(object[] parts, ModelInformation info)
        {
            var ret = new List<OpenAIContent>();
            foreach (var part in parts)
            {
                if (part is string)
                {
                    ret.Add(new OpenAITextContent(part as string));
                }
                else if (part is byte[])
                {
                    // Re-encodes the image as JPEG, scaled by the model's limits for its longer
                    // and shorter side, before embedding it.
                    byte[] imageBytes = ImageConverter.ConvertToJpg(part as byte[], 96, info.MaxLargeSide, info.MaxSmallSide).bytes;
                    string base64String = Convert.ToBase64String(imageBytes);
                    var url = "data:image/jpeg;base64," + base64String;
                    ret.Add(new OpenAIImageContent(url));
                }
                else
                {
                    throw new ArgumentException("Message part is neither text nor image");
                }
            }
            return ret.ToArray();
        }

        /// <summary>
        /// Only the first choice is used; with no choices the result becomes null. This reads
        /// response.usage without a null check, so the token fields depend on the server returning
        /// usage.
        /// </summary>
        static void CopyResultToDTO(PromptInfo promptInfo, OpenAIChatResponse response)
        {
            Console.WriteLine(response.choices.FirstOrDefault()?.finish_reason);
            var resStr = response.choices.FirstOrDefault()?.message.content;

            promptInfo.Result = resStr;
            promptInfo.EndOfProcessing = DateTime.Now;
            promptInfo.PromptTokens = response.usage.prompt_tokens;
            promptInfo.CompletionTokens = response.usage.completion_tokens;
            Console.WriteLine("Done Fetching");
        }
        /// <summary>
        /// Uploads each item as multipart form data with a "file" part and a "purpose" field, and
        /// returns the server's file ids in input order. A new client is created for every item.
        /// </summary>
        async Task<string[]> UploadFile(IEnumerable<OpenAIFileUpload> data)
        {
            var result = new List<string>();

            try
            {

                foreach (var item in data)
                {
                    using var httpClient = CreateHttpClientWithAuthorization();

                    using var formData = new MultipartFormDataContent();

                    using var ms = new MemoryStream(item.Data);
                    var fileContent = new StreamContent(ms);
                    fileContent.Headers.ContentType = new MediaTypeHeaderValue(item.MediaType);
                    // The stored file name gets the fixed prefix that CleanupBatches later matches
                    // when it deletes old files.
                    formData.Add(fileContent, "file", "fenvalio-" + item.FileName);
                    formData.Add(new StringContent(item.Purpose), "purpose");

                    var response = await httpClient.PostAsync(OpenAIURL + "/files", formData);
                    var responseBody = await response.Content.ReadAsStringAsync();

                    if (response.IsSuccessStatusCode)
                    {
                        var fileId = JsonConvert.DeserializeObject<OpenAIUploadFileResponse>(responseBody);
                        result.Add(fileId.id);
                    }
                    else
                    {
                        try
                        {
                            var resp = JsonConvert.DeserializeObject<OpenAIUploadFileResponse>(responseBody);
                            Console.WriteLine("Upload failed: " + responseBody);
                            throw new AIException(resp.error.type + ": " + resp.error.message);
                        }
                        catch
                        {
                            // The inner try also catches the AIException thrown just above, so the
                            // exception that leaves this block carries the raw response body as
                            // its message.
                            throw new AIException(responseBody);
                        }
                    }
                }
                return result.ToArray();
            }
            catch (Exception )
            {
                // Any failure deletes the files already uploaded in this call and then rethrows;
                // DeleteFiles swallows its own errors, so the original exception is the one that
                // propagates.
                await DeleteFiles(result);
                throw;
            }
        }

        /// <summary>
        /// Creates a batch over the uploaded JSONL file for the chat-completions endpoint with a
        /// 24-hour window, and returns the batch id. The metadata creator value is what
        /// GetAllFinishedBatchResults filters on, and externalid carries customId back as the
        /// result key.
        /// </summary>
        async Task<string> SubmitBatchRequest(string jsonlFileId, string customId)
        {
            using var httpClient = CreateHttpClientWithAuthorization();

            var requestData = new
            {
                input_file_id = jsonlFileId,
                endpoint = "/v1/chat/completions",
                completion_window = "24h",
                metadata = new { creator = "fenvalio", externalid = customId }
            };

            var response = await httpClient.PostAsync(OpenAIURL + "/batches", new StringContent(JsonConvert.SerializeObject(requestData), System.Text.Encoding.UTF8, "application/json"));
            var responseBody = await response.Content.ReadAsStringAsync();

            if (response.IsSuccessStatusCode)
            {
                var resp = JsonConvert.DeserializeObject<OpenAIBatchInfo>(responseBody);
                return resp.id;
            }
            else
            {
                try
                {
                    var resp = JsonConvert.DeserializeObject<OpenAIBatchInfo>(responseBody);
                    // As in UploadFile, this exception is caught by the surrounding catch, which
                    // rethrows with the raw body.
                    throw new AIException(resp.errors.data[0].type + ": " + resp.errors.data[0].message);
                }
                catch
                {
                    throw new AIException(responseBody);
                }
            }
        }

        /// <summary>
        /// Pages through the batch list 100 at a time, passing the last id of each page as the
        /// "after" cursor. The loop stops after 16 pages, so at most 1600 batches are returned.
        /// GetStringAsync throws on a non-success status.
        /// </summary>
        async Task<OpenAIBatchInfo[]> ListBatches()
        {
            var result = new List<OpenAIBatchInfo>();
            using var httpClient = CreateHttpClientWithAuthorization();
          
            var start = "";
            for(int i = 0; i < 16; i++)
            {
                var response = await httpClient.GetStringAsync(OpenAIURL + "/batches?limit=100" + start);
                var res = JsonConvert.DeserializeObject<OpenAIBatchList>(response);
                result.AddRange(res.data);
                if (!res.has_more)
                {
                    break;
                }
                start = "&after=" + res.last_id;
            }
            return result.ToArray();
        }

        async Task<OpenAIBatchResult> GetBatchResult(string id)
        {
            using var httpClient = CreateHttpClientWithAuthorization();
            // The output file is deserialized as one JSON object; that works because each
            // submitted batch file holds a single request line.
            var response = await httpClient.GetStringAsync(OpenAIURL + "/files/" + id + "/content");
            var res = JsonConvert.DeserializeObject<OpenAIBatchResult>(response);
            return res;
        }
        /// <summary>
        /// Any status other than 404, including other errors, counts as existing.
        /// </summary>
        async Task<bool> FileExists(string fileid)
        {
            using var httpClient = CreateHttpClientWithAuthorization();
            var response = await httpClient.GetAsync(OpenAIURL + "/files/" + fileid);
            return response.StatusCode != HttpStatusCode.NotFound;
        }

        /// <summary>
        /// Posts an empty JSON body to the batch's cancel endpoint and blocks until the reply is
        /// read.
        /// </summary>
        public void CancelBatch(string batchId)
        {
            using var httpClient = CreateHttpClientWithAuthorization();

            var response = httpClient.PostAsync(OpenAIURL + "/batches/" + batchId + "/cancel",  new StringContent("", System.Text.Encoding.UTF8, "application/json")).GetAwaiter().GetResult();
            var responseBody = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();

        }
        /// <summary>
        /// Returns answers of finished batches keyed by their externalid, or "dummy" when it is
        /// missing; for failed batches the value is the first error message. Only batches tagged
        /// with the expected creator and in a terminal state are looked at. Handled batches have
        /// their files deleted and their ids recorded in the static set. Cancelled and expired
        /// batches, and batches whose input file is gone, are recorded without an entry. Old
        /// prefixed files are cleaned up at the end.
        /// </summary>
        public Dictionary<string,string> GetAllFinishedBatchResults()
        {

            // With a model name override the method reports nothing and does not even list
            // batches.
            if(!string.IsNullOrWhiteSpace(ModelNameOverride))
                return new Dictionary<string,string>();
           
            var donebatches = new List<string>();
            var result = new Dictionary<string, string>();

            var batchList = ListBatches().GetAwaiter().GetResult();
            foreach (var batch in batchList)
            {
                if(batch == null ||  batch.id == null )
                    continue;
                if(BatchIDsOfProcessedBatches.Contains(batch.id) )
                    continue;

                // Only batches whose metadata creator matches the value written by
                // SubmitBatchRequest are considered.
                if (batch?.metadata?.creator == "fenvalio" )
                {

                    if (batch.status == "completed" || batch.status == "failed" || batch.status == "cancelled" || batch.status == "expired")
                    {
                        try
                        {
                            if(batch.status == "completed" && batch.output_file_id != null)
                            { 
                                var customid = batch?.metadata?.externalid;
                                // A missing input file means the files of this batch were already
                                // deleted, for example by an earlier collection or by
                                // CleanupBatches, so no entry is added.
                                bool exists = FileExists(batch.input_file_id!).GetAwaiter().GetResult();
                                if(exists)
                                {
                                    var outid = batch.output_file_id!;
                                    
                                    var res = GetBatchResult(outid).GetAwaiter().GetResult();                          
                                    // Reads the first choice of the single response; Add throws on
                                    // a key already present, such as two batches without
                                    // externalid, and the outer catch then skips marking this
                                    // batch, so it is tried again on a later call.
                                    result.Add(customid ?? "dummy", res.response.body.choices[0].message.content);
                                    var ids = new[] { batch.input_file_id, batch.output_file_id }.Where(x => x != null).ToArray();
                                    // Both the input and output files are removed after reading;
                                    // the null filter matters only when output_file_id is absent.
                                    DeleteFiles(ids!).GetAwaiter().GetResult();
                                }
                            }
                            else if( batch.status == "failed" )
                            {
                                try
                                {
                                    var customid = batch?.metadata?.externalid;
                                    bool exists = FileExists(batch.input_file_id!).GetAwaiter().GetResult();
                                    if (exists)
                                    {
                                        // Failed batches report their first error message as the
                                        // value, so callers get a string under the key either way.
                                        result.Add(customid ?? "dummy", batch.errors.data[0].message);
                                        var ids = new[] { batch.input_file_id, batch.output_file_id }.Where(x => x != null).ToArray();
                                        DeleteFiles(ids!).GetAwaiter().GetResult();
                                    }
                                }
                                catch
                                {
                                    
                                }
                            }
                            // Reached only when no exception escaped, so batches that threw are
                            // not recorded and are retried on the next call.
                            donebatches.Add(batch.id);
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("Exception on fetching batch results " + ex.Message);
                        }
                    }                  
                }
            }
            // Runs on every call after collection; CleanupBatches logs and swallows its own
            // errors.
            CleanupBatches().GetAwaiter().GetResult();

            foreach(var batch in donebatches)
            {
                // Ids are added only after the whole list has been processed.
                BatchIDsOfProcessedBatches.Add(batch);
            }
            return result;
        }

        /// <summary>
        /// Deletes files one by one, each with a new client, and does not check the response
        /// status. An exception stops the loop, so files after a failing one are not tried; the
        /// error is written to the console and not rethrown.
        /// </summary>
        async Task DeleteFiles(IEnumerable<string> fileIds)
        {
            try
            {
                foreach (var fileId in fileIds)
                {
                    using var httpClient = CreateHttpClientWithAuthorization();
                    var response = await httpClient.DeleteAsync(OpenAIURL + "/files/" + fileId);
                    var responseBody = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Deletion failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Fetches the file listing with a single request; unlike ListBatches it sends no paging
        /// parameters. Errors are logged and rethrown.
        /// </summary>
        async Task<OpenAIFileList> ListFiles()
        {
            try
            {
                using var httpClient = CreateHttpClientWithAuthorization();
                var response = await httpClient.GetStringAsync(OpenAIURL + "/files");
                var resp = JsonConvert.DeserializeObject<OpenAIFileList>(response);
                return resp;
            }
            catch (Exception ex)
            {
                Console.WriteLine("List files failed: " + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Public wrapper that adds one more console message before rethrowing whatever
        /// ListOllamaModels throws, so a failure is logged twice.
        /// </summary>
        public OllamaAvailableModels GetAvailableOllamaModels()
        {
            try
            {
                var resp = ListOllamaModels();
                return resp;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Retrieving available models: " + ex.Message);
                throw;
            }
        }

        OllamaAvailableModels ListOllamaModels()
        {
            try
            {
                using var httpClient = CreateHttpClientWithAuthorization();
                // Every "/v1" in the base address is removed, and the tags listing is requested
                // from the server root.
                var response = httpClient.GetStringAsync(OpenAIURL.Replace("/v1","") + "/api/tags").GetAwaiter().GetResult();
                var resp = JsonConvert.DeserializeObject<OllamaAvailableModels>(response);
                return resp;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Retrieving available models: " + ex.Message);
                throw;
            }
        }
        /// <summary>
        /// Returns a new client that the caller must dispose. The custom header and the Bearer
        /// token are each added only when set; neither constructor sets both.
        /// </summary>
        HttpClient CreateHttpClientWithAuthorization()
        {
            var result = new HttpClient();
            if(AuthorizationHeaderKey != null)
            {
                result.DefaultRequestHeaders.Add(AuthorizationHeaderKey, AuthorizationHeaderValue);
            }
            if(APIKey != null)
            {
                result.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", APIKey);


            }
            return result;
        }
        /// <summary>
        /// Deletes every listed file whose name carries the fixed upload prefix and was created
        /// more than two days ago, which also removes leftovers of batches that were never
        /// collected. Errors, including a failing listing, are logged and not rethrown.
        /// </summary>
        async Task CleanupBatches()
        {
            try
            {
                var files = await ListFiles();
                DateTime now = DateTime.Now;
                foreach (var f in files.data)
                {
                    // created_at is seconds since the Unix epoch, converted here so it can be
                    // compared with the local clock.
                    DateTime dt = UnixEpoch(f.created_at);
                    // Only files whose name starts with "fenvalio" and that are older than two days
                    // are deleted, which leaves time for batches with a 24-hour window to finish
                    // and be collected.
                    if (f.filename.StartsWith("fenvalio") && (now - dt).TotalDays > 2)
                        await DeleteFiles([f.id]);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Can not clean up batch " + ex.Message);
            }
        }

        /// <summary>
        /// Wraps the request body in one JSONL batch line with custom_id, method and url;
        /// Formatting.None keeps it on a single line, which the JSONL format needs.
        /// </summary>
        string CreateBatchData(object data, string id)
        {
            var dok = new OpenAIBatchData
            {
                body = data,
                custom_id = id
            };

            string jsonString = JsonConvert.SerializeObject(dok
, Formatting.None);
            return jsonString;
        }
        /// <summary>
        /// Posts the chat request and returns the parsed response. On a non-success status it
        /// throws AIException with the server's error type and message, or with the raw body when
        /// the body is not valid JSON. The finally block disposes the client on every path.
        /// </summary>
        async Task<OpenAIChatResponse> SendChatCompletionAPIMessage(OpenAIChatMessages msg)
        {
            HttpClient client = CreateHttpClientWithAuthorization();
            try
            {


                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                // Set timeout to 10 mins in case queue is backed up
                client.Timeout = TimeSpan.FromSeconds(600);
          
                string body = JsonConvert.SerializeObject(msg);

                var content = new StringContent(body, System.Text.Encoding.UTF8, "application/json");

                var response = await client.PostAsync(OpenAIURL + "/chat/completions", content);

                var resultStr = await response.Content.ReadAsStringAsync();
                if (response.IsSuccessStatusCode)
                {
                    return JsonConvert.DeserializeObject<OpenAIChatResponse>(resultStr);
                }
                else
                {
                    OpenAIChatResponse resp;
                    try
                    {
                        resp = JsonConvert.DeserializeObject<OpenAIChatResponse>(resultStr);
                    }
                    catch
                    {
                        throw new AIException(resultStr);
                    }
                    throw new AIException(resp.error.type + ": " + resp.error.message);
                }
            }
            finally
            {
                client.Dispose();
            }
        }

        /// <summary>
        /// Estimates prompt tokens without any request: text parts are counted with the token
        /// counter, images by 512-pixel tiles of their converted size. Example: a 1024x768 result
        /// gives (1024+511)/512 = 2 by (768+511)/512 = 2 tiles, so 4 * SliceTokenCount +
        /// VisualBaseTokenCount. Completion tokens are set to MaxTokens, the largest possible
        /// answer.
        /// </summary>
        protected void CalculateSimulatedPromptCost(PromptInfo promptInfo, bool isBatch)
        {
            int count = 0;

            foreach (var message in promptInfo.ChatElements)
            {
                foreach (var part in message.Parts)
                {
                    if (part is string)
                    {
                        count += PromptInfo.CountTokens(part as string);
                    }
                    else if (part is byte[])
                    {
                        (int convertedWidth, int convertedHeight) = ImageConverter.GetConvertedDimensions(part as byte[], Model.MaxLargeSide, Model.MaxSmallSide);
                        // Integer division rounds up, so 512 gives one tile and 513 gives two.
                        int tilesWidth = (convertedWidth + 511) / 512;
                        int tilesHeight = (convertedHeight + 511) / 512;
                        int numImageTokens = (tilesWidth * tilesHeight * Model.SliceTokenCount) + Model.VisualBaseTokenCount;
                        count += numImageTokens;

                    }
                    else
                    {
                        // Unlike ConvertParts, this throws before any token count is written into
                        // promptInfo.
                        throw new ArgumentException("Message part is neither text nor image");
                    }
                }
            }
            promptInfo.PromptTokens = count;
            promptInfo.Result = "Simulated Result";
            promptInfo.EndOfProcessing = DateTime.Now;
            promptInfo.CompletionTokens = promptInfo.MaxTokens;

        }

        /// <summary>
        /// One file to upload: its bytes, the name before the prefix is added, the content type of
        /// the file part and the purpose form field.
        /// </summary>
        class OpenAIFileUpload
        {
            public byte[] Data { set; get; }
            public string FileName { set; get; }
            public string MediaType { set; get; }
            public string Purpose { set; get; }
        }

        /// <summary>
        /// Null members such as temperature and stream are left out of the JSON, so the server sees
        /// them only when they are set.
        /// </summary>
        [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
        class OpenAIChatMessages
        {
            public string model { set;get;}
            public OpenAIUserMessage[] messages { get; set; }
            public int max_completion_tokens { set;get;}
            public double? temperature { set; get; }
            public bool? stream { set; get; }
        }

        class OpenAIUserMessage
        {
            /// <summary>
            /// Messages built without an explicit role, as for user elements in ConvertPrompts, are
            /// sent as "user".
            /// </summary>
            public string role { set; get; } = "user";
            public OpenAIContent[] content { get; set; }
        }

        /// <summary>
        /// Base of the content parts; type says which JSON shape follows, and Newtonsoft serializes
        /// the runtime subclass members as well.
        /// </summary>
        class OpenAIContent
        {
            public string type { set; get; }
        }

        class OpenAITextContent: OpenAIContent 
        {
            public string text { set; get; }
            public OpenAITextContent(string txt)
            {
                this.text = txt;
                this.type = "text";
            }
        }

        class OpenAIImageContent : OpenAIContent
        {
            public OpenAIURLDef image_url { get; set; }
            public OpenAIImageContent(string iurl)
            {
                this.image_url = new OpenAIURLDef { url = iurl };
                this.type = "image_url";
            }
        }

        class OpenAIURLDef
        {
            public string url { get; set; }
            /// <summary>
            /// Every image is sent with this detail level unless changed after construction.
            /// </summary>
            public string? detail {  set; get; } = "high";
        }

        /// <summary>
        /// One JSONL line of a batch input file; method and url default to a POST to chat
        /// completions, and body holds the serialized OpenAIChatMessages.
        /// </summary>
        class OpenAIBatchData
        {
            public string custom_id { get; set; }
            public string? method { set; get; } = "POST";
            public string? url { set; get; } = "/v1/chat/completions";
            public object body { set; get; }
        }
        // Class to represent the request data
        class OpenAIBatchRequest
        {
            public OpenAIBatchRequest(string file_id)
            {
                input_file_id = file_id;
              
            }
            public string input_file_id { set; get; }
            public string? endpoint { set; get; } = "/v1/chat/completions";
            public string? completion_window { set; get; } = "24h";
        }

        // Class to represent the response data for a chat completion
        class OpenAIChatResponse
        {
            public string id { get; set; }
            public long created { get; set; }
            public string model { get; set; }
            public OpenAIChoice[] choices { get; set; }
            public OpenAIUsage usage { get; set; }
            public string service_tier { get; set; }
            public string system_fingerprint { get; set; }
            /// <summary>
            /// Filled on error replies; SendChatCompletionAPIMessage reads its type and message for
            /// the exception text.
            /// </summary>
            public OpenAIErrorData error { get; set; }
        }

        class OpenAIUploadFileResponse
        {
            public string _object { get; set; }
            public string id { get; set; }
            public string purpose { get; set; }
            public string filename { get; set; }
            public int bytes { get; set; }
            public int created_at { get; set; }
            public string? status { get; set; }
            public object? status_details { get; set; }
            /// <summary>
            /// Read by UploadFile when the upload fails.
            /// </summary>
            public OpenAIErrorData? error { get; set; }
        }

        class OpenAIUsage
        {
            public int prompt_tokens { get; set; }
            public int completion_tokens { get; set; }
            public int total_tokens { get; set; }
            public OpenAIPromptTokensDetails prompt_tokens_details { get; set; }
            public OpenAICompletionTokensDetails completion_tokens_details { get; set; }
        }

        class OpenAIPromptTokensDetails
        {
            public int cached_tokens { get; set; }
        }

        class OpenAICompletionTokensDetails
        {
            public int reasoning_tokens { get; set; }
            public int accepted_prediction_tokens { get; set; }
            public int rejected_prediction_tokens { get; set; }
        }
        class OpenAIChoice
        {
            public int index { get; set; }
            public OpenAIMessage message { get; set; }
            public object logprobs { get; set; } // Null if not requested
            public string finish_reason { get; set; }
        }
        class OpenAIMessage
        {
            public string role { get; set; }
            public string content { get; set; }
            public string refusal { get; set; }
        }

        class OpenAIBatchList
        {
            public string _object { get; set; }
            public OpenAIBatchInfo[] data { get; set; }
            public string first_id { get; set; }
            public string last_id { get; set; }
            public bool has_more { get; set; }
        }
        /// <summary>
        /// Status, file ids and metadata are what GetAllFinishedBatchResults uses; the time fields
        /// are Unix seconds and are not read in this class.
        /// </summary>
        class OpenAIBatchInfo
        {
            public string id { get; set; }
            public string _object { get; set; }
            public string endpoint { get; set; }
            /// <summary>
            /// On failed batches GetAllFinishedBatchResults reports the first entry's message, and
            /// SubmitBatchRequest reads it on rejected submissions.
            /// </summary>
            public OpenAIErrors errors { get; set; }
            public string input_file_id { get; set; }
            public string completion_window { get; set; }
            public string status { get; set; }
            public string output_file_id { get; set; }
            public string error_file_id { get; set; }
            public long created_at { get; set; }
            public long? in_progress_at { get; set; }
            public long? expires_at { get; set; }
            public long? finalizing_at { get; set; }
            public long? completed_at { get; set; }
            public long? failed_at { get; set; }
            public long? expired_at { get; set; }
            public long? cancelling_at { get; set; }
            public long? cancelled_at { get; set; }
            public OpenAIRequestCounts request_counts { get; set; }
            /// <summary>
            /// Carries back the creator and externalid values set by SubmitBatchRequest.
            /// </summary>
            public OpenAIMetadata metadata { get; set; }
        }

        class OpenAIErrors
        {
            public string _object { get; set; }
            public OpenAIErrorData[] data { get; set; }
        }
        class OpenAIErrorData
        {
            public string code { get; set; }
            public string message { get; set; }
            public string param { get; set; }
            public string type { get; set; }
            public int? line { get; set; }
        }

        class OpenAIRequestCounts
        {
            public int total { get; set; }
            public int completed { get; set; }
            public int failed { get; set; }
        }
        class OpenAIMetadata
        {
            public string? creator { get; set; }
            public string? externalid { get; set; }
        }

        /// <summary>
        /// One line of a batch output file; response.body holds the same shape as a direct chat
        /// completion.
        /// </summary>
        class OpenAIBatchResult
        {
            public string id { get; set; }
            public string custom_id { get; set; }
            public OpenAIResponse response { get; set; }
            public object? error { get; set; }
        }
        class OpenAIResponse
        {
            public int status_code { get; set; }
            public string request_id { get; set; }
            public OpenAIChatResponse body { get; set; }
        }

        /// <summary>
        /// Only data is read, by CleanupBatches; the paging fields are not used here.
        /// </summary>
        class OpenAIFileList
        {
            public OpenAIFile[] data { get; set; }
            public bool has_more { get; set; }
            public string first_id { get; set; }
            public string last_id { get; set; }
        }

        class OpenAIFile
        {
            public string id { get; set; }
            public string purpose { get; set; }
            public string filename { get; set; }
            public int bytes { get; set; }
            /// <summary>
            /// Unix seconds of the upload, compared by CleanupBatches against the two-day limit.
            /// </summary>
            public int created_at { get; set; }
            public string? status { get; set; }
            public object? status_details { get; set; }
        }

        /// <summary>
        /// Shape of the tags listing returned to callers of GetAvailableOllamaModels.
        /// </summary>
        public class OllamaAvailableModels
        {
            public OllamaModel[] models { get; set; }
        }

        public class OllamaModel
        {
            public string name { get; set; }
            public string model { get; set; }
            public DateTime modified_at { get; set; }
            public long size { get; set; }
            public string digest { get; set; }
            public Details details { get; set; }
        }

        public class Details
        {
            public string? parent_model { get; set; }
            public string? format { get; set; }
            public string? family { get; set; }
            public string[]? families { get; set; }
            public string? parameter_size { get; set; }
            public string? quantization_level { get; set; }
        }
    }
}
