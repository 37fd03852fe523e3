/*
 * Parses e-books that EBookLoader loads from a stream. Each reading-order item becomes one page of
 * plain text taken from its HTML, and the pages joined by spaces form the full text. Package
 * metadata is copied into Metadata under fixed keys: subjects, authors, description, title, first
 * date, publishers, identifiers, rights and contributors. Each key is set only when at least one
 * value is non-blank. The file-name and byte overloads both end in the stream overload, which
 * calls WriteTextCompareResult before returning. A null book or any exception yields null.
 */
using IndexCommons.Models;
using IndexCommons.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VersOne.Epub.Schema;

namespace IndexCommons.Parser
{
    public class EbookFileParser : BaseDocumentParser, IFileParser
    {
        public override FileType FileParserType => FileType.eBook;

        public EbookFileParser()
        {
        }

        public override FileParseResult? ParseFile(string filename)
        {
            using (var stream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                return ParseFile(stream, filename);
            }
        }

        public override FileParseResult? ParseFile(Stream stream, string filename)
        {
            try
            {
                var wordBook = EBookLoader.LoadEBook(stream);
                if (wordBook != null)
                {

                    List<string> resultsPerPage = new List<string>();
                    var pagelist = wordBook.ReadingOrder;
                    foreach (var page in pagelist)
                    {
                        // Pages follow ReadingOrder, so index i of ParseResultsPerPage holds the
                        // text of the i-th reading-order item.
                        HtmlPage htmlPage = new HtmlPage(page.Content);
                        resultsPerPage.Add(htmlPage.InnerText);
                    }
                    // Lower-casing makes the key independent of the name's case, so "Book.EPUB"
                    // and "book.epub" produce the same hash.
                    string filenameHash = (filename.ToLower()).Hash();
                    // The full text joins pages with a space, while WriteTextCompareResult joins
                    // them with no separator, so the two texts it compares differ by those spaces.
                    var result = new FileParseResult
                    {
                        ParseResultsPerPage = resultsPerPage.ToArray(),
                        Metadata = new Dictionary<string, string>(),
                        ParseResultFullDocument = string.Join(" ", resultsPerPage)
                    };
                    EpubMetadata? metadata = wordBook.EpubBook.Schema?.Package?.Metadata;
                    List<string>? subjects = metadata?.Subjects?.Select(x => x.Subject).ToList();

                    // One non-blank subject is enough to pass the check, and the join then takes
                    // every subject, so ["x", ""] gives "x, ".
                    if (subjects != null && subjects.Where(x => !string.IsNullOrWhiteSpace(x)).Any())
                    {
                        result.Metadata["Keywords"] = string.Join(", ", subjects);
                    }
                    if (wordBook.EpubBook.AuthorList != null && wordBook.EpubBook.AuthorList.Where(x => !string.IsNullOrWhiteSpace(x)).Any())
                    {
                        result.Metadata["Author"] = string.Join(", ", wordBook.EpubBook.AuthorList);
                    }

                    if (!string.IsNullOrWhiteSpace(wordBook.EpubBook.Description))
                    {
                        // Entities are decoded first. Break tags in the listed upper- and
                        // lower-case spellings then become newlines, and closing break tags are
                        // removed. Other HTML tags stay in the text.
                        result.Metadata["Description"] = HtmlAgilityPack.HtmlEntity.DeEntitize(wordBook.EpubBook.Description).Replace("<br/>", "\n").Replace("<br />", "\n").Replace("<br>", "\n").Replace("</br>", "").Replace("<BR/>", "\n").Replace("<BR />", "\n").Replace("<BR>", "\n").Replace("</BR>", "");
                    }
                    if (!string.IsNullOrWhiteSpace(wordBook.EpubBook.Title))
                    {
                        result.Metadata["Title"] = HtmlAgilityPack.HtmlEntity.DeEntitize(wordBook.EpubBook.Title);
                    }
                    if (metadata?.Dates != null && metadata?.Dates.Where(x => !string.IsNullOrWhiteSpace(x.Date)).Any() == true)
                    {
                        // Only the first non-blank date is kept, stored as the raw text without
                        // parsing.
                        var date = metadata.Dates.Where(x => !string.IsNullOrWhiteSpace(x.Date)).FirstOrDefault()?.Date;
                        if (date != null)
                            result.Metadata["CreationDate"] = date;
                    }

                    if (metadata?.Publishers != null && metadata?.Publishers.Where(x => !string.IsNullOrWhiteSpace(x.Publisher)).Any() == true)
                    {
                        result.Metadata["Publisher"] = string.Join(", ", metadata.Publishers.Select(x => x.Publisher));
                    }
                    if (metadata?.Identifiers?.Where(x => !string.IsNullOrWhiteSpace(x.Identifier))?.Any() == true)
                    {
                        // Identifiers longer than 20 characters are dropped from the join, so the
                        // value can be empty even though the check found a non-blank identifier.
                        result.Metadata["Identifier"] = string.Join(", ", metadata.Identifiers.Select(x => x.Identifier).Where(x => x.Length <= 20));
                    }
                    if (metadata?.Rights != null && metadata?.Rights.Where(x => !string.IsNullOrWhiteSpace(x.Rights)).Any() == true)
                    {
                        result.Metadata["Rights"] = string.Join(", ", metadata.Rights.Select(x => x.Rights));
                    }
                    if (metadata?.Contributors?.Where(x => !string.IsNullOrWhiteSpace(x.Contributor))?.Any() == true)
                    {
                        result.Metadata["Contributor"] = string.Join(", ", metadata.Contributors.Select(x => x.Contributor));
                    }
                    // This runs after the metadata is filled, but it reads only the page texts and
                    // the full text.
                    WriteTextCompareResult(result, filenameHash);

                    return result;
                }
            }
            catch (Exception)
            {

            }

            return null;
        }

        public override FileParseResult? ParseFile(byte[] data, string filename)
        {
            using (var ms = new MemoryStream(data))
            {
                return ParseFile(ms, filename);
            }
        }
    }
}
