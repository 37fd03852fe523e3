/*
 * Holds one search hit: the indexed document, its score, number and excerpts, height and position
 * values, and two callbacks. Each callback takes this result as its argument and is set by the
 * caller.
 */
using System.Collections.Generic;
using System;

namespace IndexCommons.Models
{
    public class DocumentSearchResult
    {
        public double ItemHeight { get; set; }

        public double ItemPos { get; set; }

        public IndexedTextInformation DocumentInfo { get; set; }

        public float Score { get; set; }

        public int DocNumber { get; set; }

        public List<SearchResultExcerpt> Excerpts { get; set; }

        public int ResultPosition { get; set; }

        public int ResultItemPos { get; set; }

        public Action<DocumentSearchResult> PrepareData { get; set; }

        public Action<DocumentSearchResult> PreparePresentation { get; set; }

        public List<string> RawExcerpts { get; set; }
    }
}
