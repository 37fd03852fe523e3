/*
 * Sends a chat prompt to the Gemini generateContent endpoint in one blocking request and writes
 * the reply text and token usage back into the PromptInfo. CreatePromptMessage maps chat elements
 * to contents with user and model roles, moves a single text System element into
 * system_instruction, and re-encodes images as base64 JPEG inline data. Process then calls
 * GetChatCompletions, or in simulation mode estimates prompt tokens from text and image tiles, and
 * in both cases lets SetPromptCost price the request. No batch API is used here: finished batch
 * results always come back empty and cancelling a batch throws.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace ChatCmd
{
    class PromptQueueGemini : BasePromptQueue, IPrompt
    {
        /// <summary>
        /// Passed as the key query parameter of the request URL rather than as a header.
        /// </summary>
        private string APIKey { get; set; }
        public PromptQueueGemini(string apiKey, ModelInformation model) : base(model)
        {
            this.APIKey = apiKey;
        }

        public void Process(PromptInfo promptInfo)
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

                Console.WriteLine(result.candidates[0].finishReason);

                // Joins the text of every part of the first candidate with spaces; a candidate
                // without content or parts yields an empty string instead of throwing.
                var txt = string.Join(" ", result.candidates[0].content?.parts?.Select(x => x.text) ?? Enumerable.Empty<string>());

                promptInfo.Result = txt;

                promptInfo.EndOfProcessing = DateTime.Now;
                // promptTokenCount and candidatesTokenCount become the prompt and completion
                // counts that SetPromptCost uses below.
                promptInfo.PromptTokens = result.usageMetadata.promptTokenCount;
                promptInfo.CompletionTokens = result.usageMetadata.candidatesTokenCount;
            }

            promptInfo.EndOfProcessing = DateTime.Now;
            SetPromptCost(promptInfo);

            Console.WriteLine("Done Fetching");
        }

        /// <summary>
        /// Same estimate scheme as the Anthropic queue, except that images are priced by 768-pixel
        /// tiles instead of by area.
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
                        var (width, height) = ImageConverter.GetConvertedDimensions(part as byte[], Model.MaxLargeSide, Model.MaxSmallSide);
                        // each 768x768 px tile consumes a fixed number of tokens
                        int expectedTilesX = (width + 768 - 1) / 768; // Ceiling of width/tileSize 
                        int expectedTilesY = (height + 768 - 1) / 768; // Ceiling of height/tileSize 

                        // Example: a 1600x900 image needs ceil(1600/768) = 3 by ceil(900/768) = 2
                        // tiles, so 6 tiles, giving 6 * SliceTokenCount + VisualBaseTokenCount
                        // tokens.
                        int visualToken = (expectedTilesX * expectedTilesY);

                        int tokensImageCost = visualToken * Model.SliceTokenCount + Model.VisualBaseTokenCount;
                        tokenCount += tokensImageCost;
                        continue;
                    }

                    throw new ArgumentException("Message part is neither text nor image");
                }
            }

            promptInfo.PromptTokens = tokenCount;
            promptInfo.Result = "Simulated Result";

            promptInfo.EndOfProcessing = DateTime.Now;
            // Assumes the reply fills the whole MaxTokens budget, which gives an upper bound.
            promptInfo.CompletionTokens = promptInfo.MaxTokens;
        }

        /// <summary>
        /// No batch support, so this always returns an empty map.
        /// </summary>
        public Dictionary<string, string> GetAllFinishedBatchResults()
        {
            Dictionary<string, string> res = new Dictionary<string, string>();
            return res;
        }

        /// <summary>
        /// Fire off an HTTP request to get back text according to a given prompt.
        /// </summary>
        private async Task<GeminiResponse> GetChatCompletions(PromptInfo promptInfo)
        {
            // The model name is part of the path and the key travels in the query string.
            string url = "https://generativelanguage.googleapis.com/v1beta/models/" + Model.Name + ":generateContent?key=" + APIKey;

            using (var client = new HttpClient())
            {
                var input = CreatePromptMessage(promptInfo);
                var inputData = JsonConvert.SerializeObject(input);
                var response = await client.PostAsync(url, new StringContent(inputData, Encoding.UTF8, "application/json"));
                var responseBody = await response.Content.ReadAsStringAsync();

                if (response.IsSuccessStatusCode)
                {
                    var respobj = JsonConvert.DeserializeObject<GeminiResponse>(responseBody);               
                    return respobj;
                }
                else
                {
                    // Error bodies become "status: message" when they parse with an error object.
                    // When parsing fails, the filter rethrows the raw body as AIException straight
                    // away.
                    try
                    {
                        var respobj = JsonConvert.DeserializeObject<GeminiResponse>(responseBody);
                        if (respobj.error != null)
                        {
                            throw new AIException(respobj.error.status + ": " + respobj.error.message);
                        }
                        throw new AIException(responseBody);
                    }
                    catch (Exception ex) when (!(ex is AIException))
                    {
                        throw new AIException(responseBody);
                    }
                }
            }
        }

        /// <summary>
        /// Same mapping rules as the Anthropic queue, except that Assistant maps to role "model"
        /// and the system text goes into a separate GeminiContent with no role.
        /// </summary>
        private GeminiInput CreatePromptMessage(PromptInfo promptInfo)
        {
            List<GeminiContent> contents = new List<GeminiContent>();
            string systmemInput = "";

            foreach (var chatElement in promptInfo.ChatElements)
            {
                if (chatElement.Person == ChatPerson.System)
                {
                    if (
                        chatElement.Parts.Length != 1 ||
                        (!(chatElement.Parts[0] is string)) ||
                        !string.IsNullOrEmpty(systmemInput)
                        )
                        throw new ArgumentException("System argument can only be text and only one entry");

                    systmemInput = chatElement.Parts[0] as string;
                    continue;
                }


                List<object> parts = new List<object>();

                foreach (var part in chatElement.Parts)
                {
                    if (part is byte[])
                    {
                        // Images are re-encoded at JPEG quality 84 within the model's size limits.
                        var (jpgBytes, width, height) = ImageConverter.ConvertToJpg(part as byte[], 84, Model.MaxLargeSide, Model.MaxSmallSide);
                        var base64 = Convert.ToBase64String(jpgBytes);
                        var imageContent = new GeminiInlineData()
                        {
                            mime_type = "image/jpeg",
                            data = base64
                        };
                        parts.Add(new GeminiPartInlineData()
                        {
                            inline_data = imageContent
                        });
                        continue;
                    }
                    if (part is string)
                    {
                        parts.Add(new GeminiTextContent()
                        {
                            text = part as string
                        });
                        continue;
                    }

                    throw new ArgumentException("Message part is neither text nor image");
                }

                contents.Add(new GeminiContent()
                {
                    parts = parts,
                    role = chatElement.Person == ChatPerson.Assistant ? "model" : "user"
                });
            }


            GeminiContent systemContent = null;
            // system_instruction stays null for blank system text, and ItemNullValueHandling on
            // GeminiInput omits it from the JSON.
            if (!string.IsNullOrWhiteSpace(systmemInput))
            {
                systemContent = new GeminiContent()
                {
                    parts = new List<object>()
                    {
                        new GeminiTextContent()
                        {
                            text = systmemInput
                        }
                    }
                };

            }

            return new GeminiInput
            {
                system_instruction = systemContent,
                contents = contents.ToArray(),
                generationConfig = new GeminiConfig()
                {
                    temperature = promptInfo.Temperature,
                    maxOutputTokens = promptInfo.MaxTokens
                }
            };
        }


        /// <summary>
        /// Gemini batches are not supported, so this always throws.
        /// </summary>
        public void CancelBatch(string batchId)
        {
            throw new NotSupportedException();
        }

        PromptQueueOpenAI.OllamaAvailableModels IPrompt.GetAvailableOllamaModels()
        {
            throw new NotSupportedException();
        }
    }
}
