/*
 * Turns search text into a Lucene query on one default field. StaticParseQuery, which the instance
 * ParseQuery forwards to, first parses the raw text with SearchParser and LuceneQueryBuilder so
 * its errors surface. It then rewrites the text with TokenizeTerm, parses that again, and adds the
 * SearchOptions filters. TokenizeTerm sends each word through a StandardAnalyzer-based
 * LuceneTokenizer and copies brackets, quotes, colons, prefixes and wildcards around the result. A
 * private recursive scanner, the other ParseQuery overload, builds span queries directly: adjacent
 * words in order, bracket groups as proximity, OR as a span union. Malformed input is reported as
 * a QueryParseException with a character position and an error code.
 */
using IndexCommons.Extensions;
using IndexCommons.Models;
using IndexCommons.Helpers;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.QueryParsers.Classic;
using Lucene.Net.Search;
using Lucene.Net.Search.Spans;
using Lucene.Net.Util;
using J2N.Collections.Generic.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using IndexCommons.Lucene.Helpers;

namespace IndexCommons.Lucene
{
    /// <summary>
    /// Implements ICustomQueryParser by forwarding to static members; the state this class declares
    /// is one static read-only table.
    /// </summary>
    public class CustomQueryParser : BaseQueryParser, ICustomQueryParser
    {
        /// <summary>
        /// Maps each supported opening bracket to its closer. FindMatchingBracket looks the closer
        /// up here, so only '(' and '[' may be passed to it; any other key makes the dictionary
        /// indexer throw KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<char, char> ClosingBracket = new Dictionary<char, char>() { { '(', ')' }, { '[', ']' } };

        /// <summary>
        /// Returns the index of the closing bracket that matches the opening bracket at start.
        /// Nested brackets of the same kind raise additionalBrackets, and each inner closing
        /// bracket lowers it again, so only the outer closing bracket is matched.
        /// </summary>
        private static int FindMatchingBracket(string term, int start, int textOffset, char openingbracket)
        {
            var closingBracket = ClosingBracket[openingbracket];
            var additionalBrackets = 0;
            // The caller must point start at the opening bracket itself. textOffset only shifts
            // reported positions, so errors refer to the whole search string rather than to this
            // substring.
            if (term[start] != openingbracket)
            {
                throw new QueryParseException(Resources.ParseQuery.ParseQuery_BracketNotFoundAtStartOfRange, textOffset + start, QueryParseErrorCode.BracketNotFoundAtStartOfRange);
            }
            start++;
            // Example: for "[a [b] c]" with start 0, the '[' at index 3 raises the count to 1, the
            // ']' at 5 lowers it to 0, and the ']' at 8 is returned. A bracket of the other kind
            // is ignored, so "(a ])" matches at index 4.
            while (start < term.Length)
            {
                if (term[start] == openingbracket) additionalBrackets++;
                if (term[start] == closingBracket)
                {
                    if (additionalBrackets == 0) return start;
                    additionalBrackets--;
                }
                start++;
            }
            // The scan reached the end without finding a match, so the error is reported at the
            // end of the term.
            throw new QueryParseException(Resources.ParseQuery.ParseQuery_BracketNotClosed, textOffset + term.Length, QueryParseErrorCode.BracketNotClosed);
        }

        /// <summary>
        /// replaces punctuation with whitespaces, so searches can contain commata etc. as well
        /// </summary>
        /// <param name="searchTerm">the search term</param>
        /// <returns>the cleaned search term</returns>
        public static string CleanSearchTerm(string searchTerm)
        {
            // Each listed mark becomes a space, and four passes then shrink double spaces. Each
            // pass roughly halves a run of spaces, so runs of up to 16 spaces end as one, while
            // longer runs keep more. Example: "a.b, c" becomes "a b  c" and then "a b c". Tabs and
            // other whitespace change only where Trim removes them at the ends.
            return searchTerm
                .Replace(",", " ")
                .Replace(";", " ")
                .Replace("=", " ")
                .Replace("!", " ")
                .Replace("<", " ")
                .Replace(">", " ")
                .Replace(".", " ")
                .Replace("_", " ")
                .Replace("  ", " ")
                .Replace("  ", " ")
                .Replace("  ", " ")
                .Replace("  ", " ")
                .Trim();
        }

        public Query ParseQuery(string searchTerm, SearchOptions options = null, DefaultSearchField? field = null)
        {
            return StaticParseQuery(searchTerm, options, field);
        }

        public static Query StaticParseQuery(string searchTerm, SearchOptions options = null, DefaultSearchField? field = null)
        {
            // Resolves the optional DefaultSearchField, null included, to the field name handed to
            // the parse below.
            var searchField = FieldNameByDefaultField(field);

            // test first pass parsing for exceptions
            DoParse(searchTerm, searchField);

            // The raw parse result above is discarded, so the query returned always comes from the
            // rewritten text. For example, a word the tokenizer splits into two tokens is
            // rewritten as a quoted phrase before this second parse.
            var tokenized = TokenizeTerm(searchTerm, false, 0);
            var query = DoParse(tokenized, searchField);

            return AddOptionQueries(query, options);
        }

        private static Query DoParse(string searchTerm, string defaultField)
        {
            // A new parser and builder are created on every call. The parser turns the text into
            // an operation, and the builder maps it to Lucene clauses on defaultField.
            var parser = new SearchParser();
            var builder = new LuceneQueryBuilder(defaultField);


            var operation = parser.Parse(searchTerm);
            var query = builder.BuildQuery(operation);

            return query;
        }


        /// <summary>
        /// extends the given base lucene query with additional filter queries based on the SearchOptions
        /// </summary>
        /// <param name="searchQuery">the original lucene search query which should be extended</param>
        /// <param name="options">the search options defined in the SearchOptions class</param>
        /// <returns>a new lucene query filter instance</returns>
        private static Query AddOptionQueries(Query searchQuery, SearchOptions options)
        {

            // With no options the parsed query is returned as it is, without the extra
            // BooleanQuery wrapper.
            if (options == null) return searchQuery;

            // The parsed query becomes a required clause of a new BooleanQuery, so the query
            // object passed in is not modified here. Whatever AddSearchOptions returns for this
            // wrapper is the final result.
            var luceneSearchQuery = new BooleanQuery();
            luceneSearchQuery.Add(searchQuery, Occur.MUST);

            var finalSearchQuery = BaseQueryParser.AddSearchOptions(options, luceneSearchQuery);



            return finalSearchQuery;
        }
        /// <summary>
        /// Parses the text query and creates a corresponding lucene expression for the query
        /// </summary>
        /// <param name="term">the searched term</param>
        /// <returns>an instance of lucene Query</returns>
        /// <exception cref="QueryParseException">in case the search query is not parseable, the query parser will throw an exception</exception>
        private static Query ParseQuery(string term, bool isNegative, bool inQuotation, int textOffset, string searchField, SearchOptions options = null)
        {
            // blockStarted is true while inside a word and decides whether the current character
            // joins searchQuery. lastIsNegative marks a word preceded by '-'. wildCardOrFuzzyUsed
            // records a '~' in the current word, so a later '*' or '?' is refused.
            bool lastIsNegative = false;
            bool blockStarted = false;
            bool wildCardOrFuzzyUsed = false;

            // Empty input yields null. The group and quote branches skip null results, so "()" or
            // an empty quoted pair adds no item.
            if (string.IsNullOrEmpty(term))
                return null;

            var searchQuery = "";
            List<Query> items = new List<Query>();
            // The switch classifies each character. The shared tail after it then either extends
            // the current word or, when a word has just ended, converts that word into a query
            // item.
            for (var c = 0; c < term.Length; c++)
            {
                switch (term[c])
                {
                    case '(':
                    case '[':
                        // A bracket must begin a new token: "ab(c)" fails because blockStarted is
                        // still set from "ab".
                        if (blockStarted)
                        {
                            throw new QueryParseException(Resources.ParseQuery.ParseQuery_BracketInWord, textOffset + c, QueryParseErrorCode.BracketInWord);
                        }

                        if (inQuotation)
                        {
                            throw new QueryParseException(Resources.ParseQuery.ParseQuery_NoBracketsInQuotationMarks, textOffset + c, QueryParseErrorCode.NoBracketsInQuotationMarks);
                        }

                        var matchingClosingBracket = FindMatchingBracket(term, c, textOffset, term[c]);
                        if (matchingClosingBracket < c + 1)
                        {
                            throw new QueryParseException(Resources.ParseQuery.ParseQuery_BracketNotClosed, textOffset + term.Length, QueryParseErrorCode.BracketNotClosed);
                        }

                        // subterm is the text strictly between the brackets; for "(a b)" at c = 0
                        // it is "a b".
                        var subterm = term.Substring(c + 1, matchingClosingBracket - (c + 1));

                        // remove leading and trailing whitespace
                        var trimmedsubterm = subterm.Trim();
                        var distance = -1;

                        if (term[c] == '[')
                        {

                            // For '[' groups, the digits right after ']' give the proximity slop.
                            // Moving matchingClosingBracket onto the last digit makes the loop
                            // resume after them. Example: "[a b]12" gives distance 12, and "[a b]"
                            // gives 0.
                            var distanceStr = "";
                            while (matchingClosingBracket + 1 < term.Length && char.IsDigit(term[matchingClosingBracket + 1]))
                            {
                                distanceStr += term[matchingClosingBracket + 1];
                                matchingClosingBracket++;
                            }

                            if (distanceStr.Length <= 0)
                            {
                                distance = 0;
                            }
                            else
                            {
                                // Nine digits always fit in an int (at most 999,999,999), so
                                // longer numbers are rejected before parsing is tried.
                                if (distanceStr.Length > 9)
                                {
                                    throw new QueryParseException(Resources.ParseQuery.ParseQuery_DistanceTooLarge, matchingClosingBracket + 1 + textOffset,
                                        QueryParseErrorCode.DistanceTooLarge);
                                }

                                // char.IsDigit also accepts non-ASCII decimal digits, which
                                // int.TryParse does not parse. Such digits are reported as an
                                // unknown number format.
                                if (!int.TryParse(distanceStr, out distance))
                                {
                                    throw new QueryParseException(Resources.ParseQuery.ParseQuery_UnknownNumberFormat, matchingClosingBracket + 1 + textOffset,
                                        QueryParseErrorCode.UnknownNumberFormat);
                                }
                            }
                        }

                        if (term[c] == '(')
                        {
                            // A '(' group is parsed recursively as its own word sequence. The
                            // offset is moved past the bracket so error positions still refer to
                            // the whole text. lastIsNegative is then cleared, so a '-' before a
                            // group is not applied to it.
                            var query = ParseQuery(trimmedsubterm, false, false, textOffset + c + 1 + subterm.Length - trimmedsubterm.Length, searchField);
                            if (query != null)
                            {
                                items.Add(query);
                            }

                            lastIsNegative = false;
                        }
                        else
                        {
                            if (distance < 0)
                            {
                                throw new QueryParseException(Resources.ParseQuery.ParseQuery_IllegalNumber, matchingClosingBracket + 1 + textOffset,
                                    QueryParseErrorCode.IllegalNumber);
                            }
                            var boolQuery = new BooleanQuery();

                            
                            // Each word inside the square brackets becomes one span clause.
                            // SpanNearQuery with inOrder false lets them match within distance
                            // positions in any order, so "[a b]2" finds b before or after a with a
                            // slop of up to two.
                            var spans = SpanQueries(trimmedsubterm, textOffset, c, searchField);
                            var nearRow = new SpanNearQuery(spans.ToArray(), distance, false);
                            items.Add(nearRow);
                            lastIsNegative = false;
                        }


                        // A group must be followed by whitespace or the end of the term: both
                        // "(a)b" and "[a b]2x" fail here.
                        if (matchingClosingBracket + 1 < term.Length)
                        {
                            //checks, if there is another word or bracket after the bracket ends
                            if (!char.IsWhiteSpace(term[matchingClosingBracket + 1]))
                            {
                                throw new QueryParseException(Resources.ParseQuery.ParseQuery_WhitespaceAfterBracket, matchingClosingBracket + 1 + textOffset, QueryParseErrorCode.WhitespaceAfterBracket);
                            }
                        }

                        // Jumping c to the closing bracket, or to the last slop digit, lets the
                        // loop increment skip the whole group. Because blockStarted is false and
                        // the word buffer is empty, the tail does nothing this round.
                        c = matchingClosingBracket;
                        blockStarted = false;
                        break;
                    case '"':
                        // The quoted part runs to the next quotation mark. IndexOf returns -1 when
                        // there is none, and that fails the check below.
                        int closingQuotationMark = term.IndexOf('"', c + 1); ;
                        if (closingQuotationMark < c + 1)
                        {
                            throw new QueryParseException(Resources.ParseQuery.ParseQuery_NoMatchingClosingQuotationMark, textOffset + term.Length, QueryParseErrorCode.NoMatchingClosingQuotationMark);
                        }

                        var @subquery = new List<SpanQuery>();
                        var quotedTerm = term.Substring(c + 1, closingQuotationMark - (c + 1));
                        // remove leading and trailing whitespace
                        var trimmedquotedterm = quotedTerm.Trim();

                        // The quoted text is parsed recursively like a group, so a quoted "a b"
                        // adds one nested in-order near query of a and b.
                        var subQuery = ParseQuery(trimmedquotedterm, false, false, textOffset + c + 1 + quotedTerm.Length - trimmedquotedterm.Length, searchField);
                        if (subQuery != null)
                        {
                            items.Add(subQuery);
                        }

                        lastIsNegative = false;

                        // As with brackets, the closing mark must be followed by whitespace or the
                        // end of the term.
                        if (closingQuotationMark + 1 < term.Length)
                        {
                            if (!char.IsWhiteSpace(term[closingQuotationMark + 1]))
                            {
                                throw new QueryParseException(Resources.ParseQuery.ParseQuery_CharacterAfterClosingQuotationMark, textOffset + closingQuotationMark + 1, QueryParseErrorCode.CharacterAfterClosingQuotationMark);
                            }
                        }

                        c = closingQuotationMark;
                        blockStarted = false;
                        break;
                    case '-':
                        // A '-' at the start of a token marks the next word as negated. Inside a
                        // word it only ends the word and is not kept, so "foo-bar" splits into foo
                        // and bar.
                        if (blockStarted == false)
                        {
                            if (inQuotation)
                            {
                                throw new QueryParseException(Resources.ParseQuery.ParseQuery_IncludeExcludeWithinQuotation, textOffset + c, QueryParseErrorCode.IncludeExcludeWithinQuotation);
                        }

                        if (c + 1 >= term.Length)
                        {
                            throw new QueryParseException(Resources.ParseQuery.ParseQuery_IncludeExcludeNeedToFollowChar, textOffset + c, QueryParseErrorCode.IncludeExcludeNeedToFollowChar);
                        }

                            char nextChar = term[c + 1];
                            // The negated item must start with a word character, a group, a '~' or
                            // a quote. "- a" and a trailing "-" are both rejected.
                            if (!char.IsLetterOrDigit(nextChar) && !IsTextCharacter(nextChar) && nextChar != '(' && nextChar != '~' && nextChar != '"')
                            {
                                throw new QueryParseException(Resources.ParseQuery.ParseQuery_IncludeExcludeNeedToFollowChar, textOffset + c, QueryParseErrorCode.IncludeExcludeNeedToFollowChar);

                            }

                            // This flag reaches only a following plain word, and
                            // ConvertWordToQuery throws for a negated word. The group and quote
                            // branches clear the flag instead.
                            lastIsNegative = (term[c] == '-');
                    }
                        else
                        {
                            blockStarted = false;
                        }
                        break;

                    case '*':
                    case '?':
                        // A '*' or '?' is refused after a '~' in the same word. It must also touch
                        // a letter or digit on at least one side: "a*" and "*a" pass this check,
                        // while a lone "*" or "* " fails.
                        if (wildCardOrFuzzyUsed) {
                            throw new QueryParseException(Resources.ParseQuery.ParseQuery_TermCanNotBeFuzzyAndWildcard, textOffset + c, QueryParseErrorCode.TermCanNotBeFuzzyAndWildcard);
                        }
                        if ((c <= 0 || !char.IsLetterOrDigit(term[c - 1])) && (c + 1 >= term.Length || !char.IsLetterOrDigit(term[c + 1])))
                        {
                            throw new QueryParseException(Resources.ParseQuery.ParseQuery_NotWildcardWithoutCharacter, textOffset + c, QueryParseErrorCode.NotWildcardWithoutCharacter);
                        }

                        blockStarted = true;
                        break;
                    case '~':
                        // '~' may only open a word and must be followed by a word character;
                        // "ab~c" and a trailing "~" both fail.
                        if (blockStarted)
                        {
                            throw new QueryParseException(Resources.ParseQuery.ParseQuery_FuzzyOnlyAtBeginning, c + textOffset, QueryParseErrorCode.FuzzyOnlyAtBeginning);
                        }

                        if (!(c + 1 < term.Length))
                        {
                            throw new QueryParseException(Resources.ParseQuery.ParseQuery_FuzzySearchAtLeastThreeCharacters, c + textOffset, QueryParseErrorCode.FuzzySearchAtLeastThreeCharacters);
                        }

                        char nextFuzzyChar = term[c + 1];
                        if (!char.IsLetterOrDigit(nextFuzzyChar) && !IsTextCharacter(nextFuzzyChar))
                        {
                            throw new QueryParseException(Resources.ParseQuery.ParseQuery_FuzzyOnlyAtBeginning, c + textOffset, QueryParseErrorCode.FuzzyOnlyAtBeginning);
                        }

                        wildCardOrFuzzyUsed = true;
                        blockStarted = true;
                            break;
                    default:
                        // Word characters include the marks accepted by IsTextCharacter, such as
                        // '.', '@' and apostrophes. Whitespace ends a word, and anything else,
                        // such as ',' or ':', is rejected.
                        if (char.IsLetterOrDigit(term[c]) || IsTextCharacter(term[c]))
                        {
                            blockStarted = true;
                        }
                        else if (char.IsWhiteSpace(term[c]))
                        {
                            blockStarted = false;
                        }
                        else
                        {
                            throw new QueryParseException(string.Format(Resources.ParseQuery.ParseQuery_InvalidCharacterInSearch, term[c]), c + textOffset, QueryParseErrorCode.InvalidCharacterInSearch);
                        }
                        break;
                }

                // While a word is open, its characters accumulate. The first character that closes
                // it (whitespace, a mid-word '-', or the end of a group or quote) sends the
                // collected word to conversion.
                if (blockStarted)
                {
                    searchQuery += term[c];
                }
                else
                {
                    if (!string.IsNullOrWhiteSpace(searchQuery))
                    {
                        if (!inQuotation)
                        {
                            // Dots at either end are dropped, so "end." becomes "end", while inner
                            // dots as in "file.pdf" stay.
                            searchQuery = searchQuery.Trim('.');
                            // OR has the lowest precedence. All items so far become one in-order
                            // near query, the text after the operator is parsed recursively as the
                            // other alternative, and SpanOrQuery joins the two. So "a b OR c d"
                            // matches "a b" or "c d". A '-' or '~' on the operator itself, as in
                            // "-OR", is rejected.
                            if (searchQuery.Equals("OR", StringComparison.InvariantCultureIgnoreCase))
                            {
                                if (lastIsNegative)
                                {
                                    throw new QueryParseException(Resources.ParseQuery.ParseQuery_SimilarityOrWildcardOnBooleanExpression, textOffset + c - searchQuery.Length, QueryParseErrorCode.SimilarityOrWildcardOnBooleanExpression);
                                }
                                if (wildCardOrFuzzyUsed)
                                {
                                    throw new QueryParseException(Resources.ParseQuery.ParseQuery_SimilarityOrWildcardOnBooleanExpression, textOffset + c - searchQuery.Length, QueryParseErrorCode.SimilarityOrWildcardOnBooleanExpression);
                                }
                                // OR operator has been found. Terms on the right hand side are only optional then.
                                var tmpQuery = term.Substring(c);
                                var trimmedsubquery = tmpQuery.Trim(); 
                                var subquery = ParseQuery(trimmedsubquery, false, false, textOffset + c + tmpQuery.Length - trimmedsubquery.Length, searchField);

                                var orItems = new List<Query>();
                                orItems.Add(new SpanOrQuery(new SpanQuery[] { new SpanNearQuery(items.Select(x => x as SpanQuery).ToArray(), 1, true), subquery as SpanQuery }));
                                items = orItems;
                                // The remainder was consumed by the recursive call, so setting c
                                // to term.Length ends the scan.
                                c = term.Length;
                            }
                            else if (searchQuery.Equals("AND", StringComparison.InvariantCultureIgnoreCase))
                            {
                                if (lastIsNegative)
                                {
                                    throw new QueryParseException(Resources.ParseQuery.ParseQuery_SimilarityOrWildcardOnBooleanExpression, textOffset + c - searchQuery.Length, QueryParseErrorCode.SimilarityOrWildcardOnBooleanExpression);
                                }
                                if (wildCardOrFuzzyUsed)
                                {
                                    throw new QueryParseException(Resources.ParseQuery.ParseQuery_SimilarityOrWildcardOnBooleanExpression, textOffset + c - searchQuery.Length, QueryParseErrorCode.SimilarityOrWildcardOnBooleanExpression);
                                }
                                // AND operator is not required, because separate words will be expected
                            }
                            else
                            {
                                // Any other word becomes its own item. Its start is c minus the
                                // word length, because c points at the character that ended the
                                // word.
                                items.Add(ConvertWordToQuery(searchQuery, lastIsNegative, textOffset + c - searchQuery.Length, searchField));
                            }
                        }
                        else
                        {
                            throw new Exception();
                        }

                        // Resetting after each word keeps a '-' or '~' from carrying over into the
                        // next word.
                        searchQuery = "";
                        wildCardOrFuzzyUsed = false;
                        lastIsNegative = false;
                    }
                }
            }

            // A word is converted only when a later character ends it, so a word that runs to the
            // end of the term is handled here. A trailing OR or AND has no right-hand side and is
            // rejected.
            if (!string.IsNullOrWhiteSpace(searchQuery))
            {
                searchQuery = searchQuery.Trim('.');
                if (searchQuery.Equals("OR", StringComparison.InvariantCultureIgnoreCase) || searchQuery.Equals("AND", StringComparison.InvariantCultureIgnoreCase))
                {
                    throw new QueryParseException((Resources.ParseQuery.ParseQuery_SearchTermEndsWithBooleanOperator), textOffset + term.Length, QueryParseErrorCode.SearchTermEndsWithBooleanOperator);
                }
                items.Add(ConvertWordToQuery(searchQuery, lastIsNegative, textOffset + term.Length - searchQuery.Length, searchField));
            }

            // All items are combined in order with a slop of 1. For "a b c" this is a near query
            // needing a, b and c in that order within that slop.
            return new SpanNearQuery(items.Select(x => x as SpanQuery).ToArray(), 1, true);

        }

        private static List<SpanQuery> SpanQueries(string subterm, int textOffset, int t, string searchField)
        {
            // t is the index of the '[' within term, so subOffset places errors from
            // SplitOnWhitespaces in the whole search text.
            var subOffset = textOffset + t;

            var subSplit = SplitOnWhitespaces(subterm, subOffset);
            var spans = new List<SpanQuery>();


            foreach (var sub in subSplit)
            {
                // Each proximity word is checked in turn. '~' may appear only as the first
                // character, "~" needs at least three more characters, a word with '*' must be
                // longer than two characters, and '~' never combines with '*'. Example: "~ab"
                // fails, and "~abc" passes.
                if ((sub.Item1.Substring(1).Contains("~")))
                {
                    throw new QueryParseException(Resources.ParseQuery.ParseQuery_FuzzyOnlyAtBeginning, textOffset + sub.Item2, QueryParseErrorCode.FuzzyOnlyAtBeginning);
                }

                if (sub.Item1.StartsWith("~") && !(sub.Item1.Length > 3))
                {
                    throw new QueryParseException(Resources.ParseQuery.ParseQuery_FuzzySearchAtLeastThreeCharacters, textOffset + sub.Item2, QueryParseErrorCode.FuzzySearchAtLeastThreeCharacters);
                }

                if (sub.Item1.Contains("*") && !(sub.Item1.Length > 2))
                {
                    throw new QueryParseException(Resources.ParseQuery.ParseQuery_WildcardAtLeastTwoCharacters, textOffset + sub.Item2, QueryParseErrorCode.WildcardAtLeastTwoCharacters);
                }
                if ((sub.Item1.Contains("~") && sub.Item1.Contains("*")))
                {
                    throw new QueryParseException(Resources.ParseQuery.ParseQuery_TermCanNotBeFuzzyAndWildcard, textOffset + sub.Item2, QueryParseErrorCode.TermCanNotBeFuzzyAndWildcard);
                }

                // Words starting with '~' become fuzzy clauses on the text after the mark. Every
                // other word, with or without wildcards, becomes a WildcardQuery, which for a word
                // without '*' or '?' matches just that term.
                if (sub.Item1.StartsWith("~"))
                {
                    spans.Add(new SpanMultiTermQueryWrapper<FuzzyQuery>(new FuzzyQuery(
                        new Term(searchField, sub.Item1.Substring(1)))));
                }
                else
                {
                    spans.Add(new SpanMultiTermQueryWrapper<WildcardQuery>(new WildcardQuery(
                        new Term(searchField, sub.Item1))));
                }
            }

            return spans;
        }

        public static string TokenizeTerm(string term, bool inQuotation, int textOffset)
        {
            // Each plain word is rewritten by a LuceneTokenizer built on a Lucene 4.8
            // StandardAnalyzer. Brackets, quotes and colons are copied around the rewritten words,
            // so the output keeps the query's structure.
            var tokenizer = new LuceneTokenizer(new StandardAnalyzer(LuceneVersion.LUCENE_48));

            var tokenized = "";
            // Here wildCardOrFuzzyUsed is true while a word is being collected: letters, word
            // marks, '*', '?', '-' and '~' all set it. underWhitespaceBreak asks the flush to add
            // one space after the word, so whitespace runs shrink to a single space.
            bool wildCardOrFuzzyUsed = false;
            bool underWhitespaceBreak = false;

            if (string.IsNullOrEmpty(term))
                return "";

            var searchQuery = "";

            for (var c = 0; c < term.Length; c++)
            {
                switch (term[c])
                {
                    // Brackets, quotes and ':' end the current word with no space after it and are
                    // then copied through; ')' also gets a following space.
                    case '(':
                        tokenized += AddTokenToResult(searchQuery, inQuotation, false, tokenizer);
                        wildCardOrFuzzyUsed = false;
                        searchQuery = "";
                        tokenized += "(";
                        break;
                    case ')':
                        tokenized += AddTokenToResult(searchQuery, inQuotation, false, tokenizer);
                        wildCardOrFuzzyUsed = false;
                        searchQuery = "";
                        tokenized += ") ";
                        break;
                    case '[':
                        tokenized += AddTokenToResult(searchQuery, inQuotation, false, tokenizer);
                        wildCardOrFuzzyUsed = false;
                        searchQuery = "";
                        tokenized += "[";
                        break;
                    case ']':
                        tokenized += AddTokenToResult(searchQuery, inQuotation, false, tokenizer);
                        wildCardOrFuzzyUsed = false;
                        searchQuery = "";
                        tokenized += "]";
                        break;
                    case '"':
                        tokenized += AddTokenToResult(searchQuery, inQuotation, false, tokenizer);
                        // An opening quote is written bare and a closing one with a space after
                        // it. inQuotation toggles here, and while it is set, AddTokenToResult does
                        // not add further quotes around multi-token words.
                        tokenized += inQuotation ? "\" " : "\"";
                        inQuotation = !inQuotation;
                        wildCardOrFuzzyUsed = false;
                        searchQuery = "";
                        break;
                    case ':':
                        tokenized += AddTokenToResult(searchQuery, inQuotation, false, tokenizer);
                        wildCardOrFuzzyUsed = false;
                        searchQuery = "";
                        tokenized += ":";
                        break;
                    case '*':
                    // '-' stays inside a word here, so "ab-cd" reaches the tokenizer as one word.
                    // Only a '~' that follows another character of the same word is refused, as in
                    // "ab~c" or "*~".
                    case '-':
                    case '?':
                    case '~':
                        if (term[c] == '~' & wildCardOrFuzzyUsed)
                        {
                            throw new QueryParseException(Resources.ParseQuery.ParseQuery_FuzzyOnlyAtBeginning, c + textOffset, QueryParseErrorCode.FuzzyOnlyAtBeginning);
                        }

                        wildCardOrFuzzyUsed = true;
                        break;
                    default:
                        if (char.IsLetterOrDigit(term[c]) || IsTextCharacter(term[c]))
                        {
                            wildCardOrFuzzyUsed = true;
                        }
                        else if (char.IsWhiteSpace(term[c]))
                        {
                            underWhitespaceBreak = true;
                            wildCardOrFuzzyUsed = false;
                        }
                        else
                        {
                            throw new QueryParseException(string.Format(Resources.ParseQuery.ParseQuery_InvalidCharacterInSearch, term[c]), c + textOffset, QueryParseErrorCode.InvalidCharacterInSearch);
                        }
                        break;
                }

                // Characters that keep the flag set join the current word. Otherwise the word so
                // far is flushed; whitespace is not copied, and brackets and quotes were already
                // written in their own case.
                if (wildCardOrFuzzyUsed)
                {
                    searchQuery += term[c];
                }
                else
                {
                    tokenized += AddTokenToResult(searchQuery, inQuotation, underWhitespaceBreak, tokenizer);
                    searchQuery = "";
                    underWhitespaceBreak = false;
                }
            }

            {
                // The last word has no character after it to end it, so it is flushed after the
                // loop. Trim then removes a trailing space left by ')' or a closing quote.
                tokenized += AddTokenToResult(searchQuery, inQuotation, false, tokenizer);
            }

            return tokenized.Trim();
        }

        private static string AddTokenToResult(string word, bool inQuotation, bool addWhitespace, LuceneTokenizer tokenizer)
        {
            var whitespace = addWhitespace ? " " : "";

            // A blank word produces nothing, so the empty flushes between syntax characters add no
            // text.
            if (!string.IsNullOrWhiteSpace(word))
            {
                // Dots and spaces are trimmed from both ends, and a word made only of dots, such
                // as "...", disappears.
                word = word.Trim('.').Trim();
                if (word.Length == 0)
                    return "";

                // OR and AND are returned verbatim, bypassing the tokenizer, so the parser still
                // sees the operators.
                if (word.Equals("OR", StringComparison.InvariantCultureIgnoreCase) || word.Equals("AND", StringComparison.InvariantCultureIgnoreCase))
                {
                    return word + whitespace;
                }

                var prefix = "";
                // A single leading '*', '?', '-' or '~' is set aside and placed again in front of
                // the rewritten word; "-word" is tokenized as "word" and returned with "-" before
                // its tokens.
                if ((word[0] == '*' || word[0] == '?' || word[0] == '-') || word[0] == '~')
                {
                    prefix += word[0];
                    word = word.Substring(1);
                }

                var results = prefix;

                List<string> tokenWildcardedWords = new List<string>();
                var split = SplitWildcards(word);
                // Without '*' or '?', the whole word is tokenized. Outside quotes, several tokens
                // become a quoted phrase: tokens t1 and t2 give "t1 t2" within quotation marks.
                // Inside quotes they are only joined by spaces. If no tokens come back, only the
                // prefix and whitespace remain.
                if (split.Length <= 1)
                {
                    var tokenized = tokenizer.TokenizeWord(word);
                    if (tokenized.Length > 1 && !inQuotation)
                    {
                        return prefix + "\"" + string.Join(" ", tokenized) + "\"" + whitespace;
                    }
                    else
                    {
                        return prefix + string.Join(" ", tokenized) + whitespace;
                    }
                }
                else
                {
                    // With wildcards, each text piece between the marks is tokenized on its own,
                    // and the pieces are joined back with the marks. "Ab*cd" becomes the tokens of
                    // "Ab", then '*', then the tokens of "cd". A piece that yields no tokens is
                    // kept in lower case instead.
                    bool wasTokenized = false;
                    foreach (var str in split)
                    {
                        if (str != "*" && str != "?")
                        {
                            var tokenized = tokenizer.TokenizeWord(str);

                            if (!tokenized.Any())
                                tokenized = new[] { str.ToLower() };

                            tokenWildcardedWords.Add(string.Join(" ", tokenized));
                            if (tokenized.Length > 1)
                                wasTokenized = true;
                        }
                        else
                        {
                            tokenWildcardedWords.Add(str);
                        }
                    }
                    {
                        // If any piece produced more than one token outside quotes, the whole
                        // rewritten word is quoted and followed by a space, before any requested
                        // whitespace.
                        if (wasTokenized && !inQuotation)
                        {
                            results += "\"" + string.Join("", tokenWildcardedWords) + "\" ";
                        }
                        else
                        {
                            results += string.Join("", tokenWildcardedWords);
                        }
                        results += whitespace;

                        return results;
                    }
                }
            }

            return "";
        }

        /// <summary>
        /// Converts an encountered word to a lucene query, or -expression with multiple words which are expected next to each
        /// other, or concatenated with wildcards or fuzzy parts
        /// </summary>
        /// <param name="word">the word that was encountered</param>
        /// <param name="isNegative">whether the word was negated; negated words are rejected with an exception</param>
        /// <returns>if the word is simple, the return value will be a lucene span term query. If wildcards or the fuzzy modifier is used, a span query will be returned</returns>
        /// <exception cref="QueryParseException">in case the search query is not parseable, the query parser will throw an exception</exception>
        private static Query ConvertWordToQuery(string word, bool isNegative, int wordStartPos, string searchField)
        {
            // The checks run in order. A word with '*' must be longer than two characters ("ab*"
            // passes, "a*" fails), and '~' cannot be mixed with '*' or '?'. A fuzzy word needs at
            // least three characters after '~', and a negated word always fails.
            if (word.Contains("*") && !(word.Length > 2))
            {
                throw new QueryParseException(Resources.ParseQuery.ParseQuery_NotWildcardWithoutCharacter, wordStartPos, QueryParseErrorCode.NotWildcardWithoutCharacter);
            }

            if (word.Contains("~") && (word.Contains("*") || word.Contains("?")))
            {
                throw new QueryParseException(Resources.ParseQuery.ParseQuery_TermCanNotBeFuzzyAndWildcard, wordStartPos, QueryParseErrorCode.TermCanNotBeFuzzyAndWildcard);
            }

            //3 chars minimum for fuzzy search
            if (word.StartsWith("~") && !(word.Length > 3))
            {
                throw new QueryParseException(Resources.ParseQuery.ParseQuery_FuzzySearchAtLeastThreeCharacters, wordStartPos, QueryParseErrorCode.FuzzySearchAtLeastThreeCharacters);
            }

            if (isNegative)
            {
                throw new QueryParseException(Resources.ParseQuery.ParseQuery_FuzzySearchAtLeastThreeCharacters, wordStartPos, QueryParseErrorCode.FuzzySearchAtLeastThreeCharacters);
            }

            BooleanQuery boolQuery = new BooleanQuery();

            if (word.Contains("*") || word.Contains("?"))
            {
                // A trailing wildcard is OR-ed with the same word stripped of trailing '*' and
                // then '?'. So "haus?" matches "haus" plus one character, or "haus" itself. Each
                // side is a one-clause SpanNearQuery.
                if (word.EndsWith("*") || word.EndsWith("?"))
                {
                    var wildcardExtensionQuery = new SpanNearQuery(new SpanQuery[] {
                    new SpanMultiTermQueryWrapper<WildcardQuery>(new WildcardQuery(
                        new Term(searchField,  word)))
                }, 0, true);

                    var trimmedWildcardQuery = new SpanNearQuery(new SpanQuery[] {
                    new SpanMultiTermQueryWrapper<WildcardQuery>(new WildcardQuery(
                        new Term(searchField,  word.TrimEnd('*').TrimEnd('?'))))
                }, 0, true);

                    return new SpanOrQuery(new SpanQuery[] { wildcardExtensionQuery, trimmedWildcardQuery });
                }
                else
                {
                    // A wildcard only inside the word, as in "ha*s", gives a single wildcard
                    // clause.
                    var wildcardQuery = new SpanNearQuery(new SpanQuery[] {
                        new SpanMultiTermQueryWrapper<WildcardQuery>(new WildcardQuery(
                            new Term(searchField, word)))
                    }, 0, true);

                    return wildcardQuery;
                }
            }
            else if (word.StartsWith("~"))
            {
                // The fuzzy form drops the '~' and relies on the FuzzyQuery constructor's default
                // edit distance.
                var fuzzyQuery = new SpanNearQuery(new SpanQuery[] { new SpanMultiTermQueryWrapper<FuzzyQuery>(new FuzzyQuery(new Term(searchField, word.Substring(1)))) }, 0, true);
                return fuzzyQuery;
            }
            else
            {
                // A plain word becomes an exact span term on the field; no analyzer is applied to
                // it here.
                var noWildcardQuery = new SpanTermQuery(new Term(searchField, word));
                return noWildcardQuery;
            }
        }

        /// <summary>
        /// splits a given text into single words separated by whitespaces or dashes.
        /// If the text contains special characters which are not the first character of a word,
        /// an exception is thrown.
        /// </summary>
        /// <param name="text">the text that should be split along its whitespaces and dashes</param>
        /// <param name="offset">the offset of the text within the whole search string, i.e. the position where the string starts</param>
        /// <returns>a list of string tupels with the single words and their respective character position within the original text</returns>
        /// <exception cref="QueryParseException">in case a special character is found within a word</exception>
        private static (string, int)[] SplitOnWhitespaces(string text, int offset)
        {
            var words = new List<(string, int)>();
            var buffer = "";
            // wordStartPos stays -1 between words and records where a word's first character is,
            // counted within text rather than the whole search string.
            int wordStartPos = -1;
            for (var i = 0; i < text.Length; i++)
            {
                // '-' separates words just like whitespace, so "foo-bar" yields ("foo", 0) and
                // ("bar", 4).
                if (char.IsWhiteSpace(text[i]) || text[i] == '-')
                {
                    if (!string.IsNullOrWhiteSpace(buffer))
                    {
                        words.Add((buffer.Trim(), wordStartPos));
                    }

                    wordStartPos = -1;
                    buffer = "";
                }
                else if (char.IsLetterOrDigit(text[i]) || IsTextCharacter(text[i]))
                {
                    buffer += text[i];
                    //track the word start
                    if (wordStartPos < 0)
                        wordStartPos = i;
                }
                else
                {
                    // The error position adds offset to the index, placing it in the whole search
                    // text.
                    throw new QueryParseException(string.Format(Resources.ParseQuery.ParseQuery_InvalidCharacterInSearch, text[i]), offset + i, QueryParseErrorCode.InvalidCharacterInSearch);
                }
            }

            // A word that runs to the end of text has no separator after it, so it is added here.
            if (!string.IsNullOrWhiteSpace(buffer))
            {
                words.Add((buffer.Trim(), wordStartPos));
            }

            return words.ToArray();
        }

        /// <summary>
        /// Shared word-character test for the scanner, TokenizeTerm and SplitOnWhitespaces. It
        /// admits '~', '*' and '?', so those marks count as part of a word wherever this test is
        /// used.
        /// </summary>
        private static bool IsTextCharacter(char c)
        {
            return (c == '~' //or fuzziness searches
                || c == '*' //or wildcard searches
                || c == '?' //or wildcard searches

                || c == '.' //extensions (*.pdf) or ending of sentences e.g. consistency.
                || c == '@' //email
                 || c == '\'' || c == '´' || c == '`' //apostrophes and accents

                || c == '_' //some email addresses contain underscores
                );
        }

        private static string[] SplitWildcards(string word)
        {
            var regexResults = new List<string>();

            // The word is split on '*' first, with a "*" element put between the pieces; each
            // piece is then split on '?' the same way. Order is kept: "a*b?c" gives a, *, b, ?, c,
            // and "ab*" gives ab, *, and an empty last piece.
            var splits = word.Split("*".ToCharArray());
            for (int i = 0; i < splits.Length; i++)
            {
                if (i > 0)
                    regexResults.Add("*");
                regexResults.Add(splits[i]);
            }

            var results = new List<string>();
            foreach (var r in regexResults)
            {
                var subSplits = r.Split("?".ToCharArray());
                for (int i = 0; i < subSplits.Length; i++)
                {
                    if (i > 0)
                        results.Add("?");
                    results.Add(subSplits[i]);
                }
            }

            return results.ToArray();
        }
    }
}
