/*
 * Carries a parser's output: text per page, text for the whole document, a metadata dictionary and
 * an ExtendWidth that defaults to zero.
 */
using System;
using System.Collections.Generic;

namespace IndexCommons.Models
{
    [Serializable]
    public class FileParseResult
    {
        public int ExtendWidth { get; set; } = 0;

        public string[] ParseResultsPerPage { get; set; }

        public string ParseResultFullDocument { get; set; }

        public Dictionary<string, string> Metadata { get; set; }
    }
}
