/*
 * Builds the field names and filter clauses that Lucene searches share. FieldNameByDefaultField
 * turns the caller's chosen search scope into an index field name. AddSearchOptions wraps an
 * already built query in an outer BooleanQuery whose every clause is MUST, so a hit has to satisfy
 * the original query and each active filter for modified date, path prefix, size band and file
 * extension. Both methods are static and keep no state between calls.
 */
using System;
using System.Linq;
using IndexCommons.Models;
using IndexCommons.Tools;
using Lucene.Net.Analysis;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.QueryParsers.Classic;
using Lucene.Net.Search;
using Lucene.Net.Util;

namespace IndexCommons.Lucene
{
    public class BaseQueryParser
    {
        private const string ModifiedDateField = "lastwritedate";
        private const string PathField = "path";

        /// <summary>
        /// A null scope and any enum value not listed in the switch both fall back to the combined
        /// "fullcontent" field.
        /// </summary>
        protected static string FieldNameByDefaultField(DefaultSearchField? field)
        {
            if (!field.HasValue)
                return "fullcontent";

            switch (field)
            {
                case DefaultSearchField.Filename:
                    return "filename";
                case DefaultSearchField.Path:
                    return PathField;
                case DefaultSearchField.Metadata:
                    return "metadata";
            }

            return "fullcontent";
        }

        protected static BooleanQuery AddSearchOptions(SearchOptions options, BooleanQuery superordinateBoolQuery)
        {
            // construct wrapping BooleanQuery
            var boolQueryWrapping = new BooleanQuery();
            // The incoming query becomes one MUST clause; with null options the wrapper holds only
            // this clause and so matches the same documents.
            boolQueryWrapping.Add(superordinateBoolQuery, Occur.MUST);

            // add options (path, timespan etc.)
            if (options != null)
            {
                if (options.Start != null || options.End != null)
                {
                    // Either bound may be null, giving an open-ended inclusive range; DateTools at
                    // millisecond resolution yields fixed-width digit strings, so string order in
                    // the term range equals time order.
                    TermRangeQuery trqModifiedDate = new TermRangeQuery(ModifiedDateField,
                        options.Start == null ? null : new BytesRef(DateTools.DateToString(options.Start.Value, DateResolution.MILLISECOND)),
                        options.End == null ? null : new BytesRef(DateTools.DateToString(options.End.Value, DateResolution.MILLISECOND)), true, true);
                    boolQueryWrapping.Add(trqModifiedDate, Occur.MUST);
                }

                if (options.Path != null)
                {
                    // Acts as a case-insensitive prefix match: the range runs from the lowercased
                    // path to that path followed by U+FFFF, which sorts after nearly every other
                    // character, so "/Docs" matches terms such as "/docs/a.txt" and also
                    // "/docsold".
                    TermRangeQuery trqPath = new TermRangeQuery("pathlower",
                        new BytesRef(options.Path.ToLower()),
                        new BytesRef(options.Path.ToLower() + "\uFFFF"), true, true);
                    boolQueryWrapping.Add(trqPath, Occur.MUST);
                }
                // convert file size and file types to bool queries
                long? fizeSizeFrom = null;
                long? fizeSizeTo = null;
                // Bands are in bytes with inclusive bounds and overlap: Tiny up to 70000, Small
                // 30000 to 700000, Medium 300000 to 7000000, Large 3000000 to 70000000, Huge from
                // 30000000; any other value adds no size clause.
                switch (options.FileSize)
                {
                    case Models.FileSize.Tiny:
                        fizeSizeTo = 70000;
                        break;
                    case Models.FileSize.Small:
                        fizeSizeFrom = 30000;
                        fizeSizeTo = 700000;
                        break;
                    case Models.FileSize.Medium:
                        fizeSizeFrom = 300000;
                        fizeSizeTo = 7000000;
                        break;
                    case Models.FileSize.Large:
                        fizeSizeFrom = 3000000;
                        fizeSizeTo = 70000000;
                        break;
                    case Models.FileSize.Huge:
                        fizeSizeFrom = 30000000;
                        break;
                }
                if (fizeSizeFrom != null || fizeSizeTo != null)
                {
                    // Sizes are written as twelve-digit zero-padded strings, e.g. 70000 becomes
                    // "000000070000", so the text comparison of the term range orders them
                    // numerically.
                    var trqFileSize = new TermRangeQuery("filesize", fizeSizeFrom == null ? null : new BytesRef(fizeSizeFrom.Value.ToString("D12")), fizeSizeTo == null ? null : new BytesRef(fizeSizeTo.Value.ToString("D12")), true, true);
                    boolQueryWrapping.Add(trqFileSize, Occur.MUST);
                }

                if (options.FileTypes.Any())
                {
                    // Extensions are SHOULD clauses inside their own BooleanQuery that is added as
                    // MUST, so a document must match at least one listed extension; values are
                    // lowercased before the term lookup.
                    var tmpBQ = new BooleanQuery();
                    foreach (var item in options.FileTypes)
                    {
                        tmpBQ.Add(new BooleanClause(new TermQuery(new Term("extension", item.ToLower())), Occur.SHOULD));
                    }
                    boolQueryWrapping.Add(tmpBQ, Occur.MUST);
                }
            }

            return boolQueryWrapping;
        }

    }
}
