/*
 * Turns raw bytes into text by detecting their character encoding with UtfUnknown. The text is
 * returned both as the whole document and as a single page, with empty metadata.
 */
using IndexCommons;
using IndexCommons.Models;
using IndexCommons.Utils;
using System;
using System.Collections.Generic;
using System.Text;
using System.IO.Compression;
using UtfUnknown;

namespace IndexCommons.Parser
{
    public class TextFileParser : BaseDocumentParser, IFileParser
    {
        public static string ConvertTextFile(byte[] data)
        {
            var result = CharsetDetector.DetectFromBytes(data);

            return result.Detected.Encoding.GetString(data);
        }

        public override FileType FileParserType => FileType.Text;

        public override FileParseResult ParseFile(byte[] data, string filename)
        {
            try
            {
                string textFromFile = ConvertTextFile(data);
                
                return new FileParseResult()
                {
                    ParseResultFullDocument = textFromFile,
                    ParseResultsPerPage = new string[] { textFromFile },
                    Metadata = new Dictionary<string, string>()
                };
            }
            catch (Exception)
            {
            }

            // Any failure during detection or decoding gives null instead of an exception.
            return null;
        }
    }
}
