/*
 * Base for media parsers. It reports the Media index type and registers the Syncfusion license in
 * its static constructor. The base ParseFile overloads and the FileParserType getter throw
 * NotImplementedException, so a parser that works overrides them and returns a nullable
 * MediaParseResult.
 */
using IndexCommons.Models;
using IndexCommons.Utils;
using Syncfusion.Licensing;
using System;

namespace IndexCommons.Parser
{
    public class BaseMediaParser : IFileParser
    {
        static BaseMediaParser()
        {
            SyncfusionLicenseProvider.RegisterLicense(
                "YOUR-SYNCFUSION-LICENSE-KEY");
        }
        public virtual ApplicationType ApplicationType => ApplicationType.Default;
        public IndexType ParserIndexType => IndexType.Media;
        /// <summary>
        /// The setter discards its value, so only an override can change what FileParserType
        /// returns.
        /// </summary>
        public virtual FileType FileParserType { get => throw new NotImplementedException(); set { } }

        public virtual BaseIndexInformation CreateInstance()
        {
            return new TextIndexInformation();
        }

        public virtual MediaParseResult? ParseFile(string filename)
        {
            throw new NotImplementedException();
        }

        public virtual MediaParseResult? ParseFile(byte[] data, string filename)
        {
            throw new NotImplementedException();
        }

        public virtual MediaParseResult? ParseFile(System.IO.Stream stream, string filename)
        {
            throw new NotImplementedException();
        }
    }
}
