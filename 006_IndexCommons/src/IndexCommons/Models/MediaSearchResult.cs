/*
 * One hit in a media search: the indexed document, its score and document number, excerpts grouped
 * by field, layout positions, and two callbacks that each receive the result they belong to.
 */
using System;
using System.Collections.Generic;

namespace IndexCommons.Models
{
    public class MediaSearchResult
    {
        public double ItemHeight { get; set; }
        public double ItemPos { get; set; }

        public IndexedMediaInformation DocumentInfo { get; set; }
        public float Score { get; set; }
        public int DocNumber { get; set; }

        public List<(string field, SearchResultExcerpt[] excerpts)> Excerpts { get; set; }

        public int ResultPosition { get; set; }
        public int ResultItemPos { get; set; }
        public Action<MediaSearchResult> PrepareData { get; set; }
        public Action<MediaSearchResult> PreparePresentation { get; set; }

        public List<(string fieldName, List<string> excerpt)> RawExcerpts { get; set; }
    }
}
