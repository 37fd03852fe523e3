/*
 * Extracts text and metadata from HTML documents using HtmlAgilityPack. The page text comes from
 * HtmlPage, and the title and meta name/content pairs come from the head element. The result is
 * null when the text has fewer than 3 non-whitespace characters or when any exception occurs.
 * Before returning, the result and a hash of the lowercased filename are passed to
 * WriteTextCompareResult.
 */
using HtmlAgilityPack;
using IndexCommons.Models;
using IndexCommons.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace IndexCommons.Parser
{
    public class HtmlFileParser : BaseDocumentParser, IFileParser
    {
        public override FileType FileParserType => FileType.Html;
        public HtmlFileParser()
        {


        }

        public override FileParseResult ParseFile(string filename)
        {
            using (var fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                return ParseFile(fs, filename);
            }
        }
        public override FileParseResult ParseFile(Stream stream, string filename)
        {
            try
            {
                var ext = Path.GetExtension(filename);

                var doc = new HtmlDocument();
                doc.Load(stream);

                // UseWebUtility is a static setting, so it applies to every HtmlEntity.DeEntitize
                // call in the process and not just this parse.
                HtmlEntity.UseWebUtility = true;
                // A document without a head element has no title and no metadata.
                var header = doc.DocumentNode.SelectSingleNode("//head");

                // Takes the first title child of head, or an empty string when it is missing.
                var title = HtmlEntity.DeEntitize(header?.ChildNodes.FirstOrDefault(x => x.Name == "title")?.InnerText ?? "").Trim();


                var metadata = header?.ChildNodes.Where(x => x.Name == "meta") ?? Enumerable.Empty<HtmlNode>();
                // A meta tag counts only when it has both a name and a content attribute.
                var validProps = metadata.Where(x => x.Attributes.Any(y => y.Name == "name") && x.Attributes.Any(y => y.Name == "content"));

                // Meta names are case-sensitive keys here, so only lowercase "author", "keywords"
                // and "description" match below. Of meta tags with the same name the first counts.
                var selectedMetadata = validProps.DistinctBy(x => x.Attributes.FirstOrDefault(y => y.Name == "name")?.Value?.Trim()).ToDictionary(
                    x => x.Attributes.FirstOrDefault(y => y.Name == "name")?.Value?.Trim(),
                    x => x.Attributes.FirstOrDefault(y => y.Name == "content")?.Value?.Trim()
                );

                var results = new List<string>();
                // results holds exactly one entry, so ParseResultsPerPage has one element and the
                // full-document text equals it.
                var htmlPage = new HtmlPage(doc.Text);
                results.Add(htmlPage.InnerText);

                // "a b" shrinks to "ab" (length 2) and is rejected, while "a b c" shrinks to "abc"
                // (length 3) and is kept.
                if (htmlPage.InnerText.RemoveAllWhitespaces().Length < 3)
                {
                    return null;
                }

                var hashValue = filename.ToLower().Hash();
                var fileParseResult = new FileParseResult()
                {
                    ParseResultsPerPage = results.ToArray(),
                    Metadata = new Dictionary<string, string>(),
                    ParseResultFullDocument = string.Join(" ", results)
                };


                // Each metadata value needs at least 3 non-whitespace characters. The value is
                // de-entitized and trimmed before it is stored under a capitalised key.
                if (selectedMetadata.ContainsKey("author") && selectedMetadata["author"].RemoveAllWhitespaces().Length >= 3)
                {
                    fileParseResult.Metadata["Author"] = HtmlEntity.DeEntitize(selectedMetadata["author"]).Trim();
                }

                if (selectedMetadata.ContainsKey("keywords") && selectedMetadata["keywords"].RemoveAllWhitespaces().Length >= 3)
                {
                    fileParseResult.Metadata["Keywords"] = HtmlEntity.DeEntitize(selectedMetadata["keywords"]).Trim();
                }

                if (selectedMetadata.ContainsKey("description") && selectedMetadata["description"].RemoveAllWhitespaces().Length >= 3)
                {
                    fileParseResult.Metadata["Description"] = HtmlEntity.DeEntitize(selectedMetadata["description"]).Trim();
                }

                // Having more than 2 characters is the same threshold as the at-least-3 rule used
                // for the meta values.
                if (title.RemoveAllWhitespaces().Length > 2)
                {
                    fileParseResult.Metadata["Title"] = HtmlEntity.DeEntitize(title).Trim();
                }

                this.WriteTextCompareResult(fileParseResult, hashValue);

                return fileParseResult;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Wraps the bytes in a MemoryStream and delegates, so both overloads apply the same rules.
        /// </summary>
        public override FileParseResult ParseFile(byte[] data, string filename)
        {
            using (var ms = new MemoryStream(data))
            {
                return ParseFile(ms, filename);
            }
        }
    }
}
