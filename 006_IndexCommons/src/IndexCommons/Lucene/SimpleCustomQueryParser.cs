/*
 * Turns a plain search string without operators into a Lucene query in which every word must
 * match, either exactly or as a prefix. The input is checked character by character. Brackets,
 * quotes, wildcards, similarity marks, misplaced hyphens and unknown symbols raise
 * QueryParseException with the offending position. Words are cut at whitespace and hyphens, and
 * each becomes an exact-or-prefix group. All groups are joined with MUST before the inherited
 * search options are applied.
 */
using IndexCommons.Models;
using Lucene.Net.Analysis.Util;
using Lucene.Net.Index;
using Lucene.Net.Search;
using Lucene.Net.Search.Spans;
using System;
using System.Collections.Generic;

namespace IndexCommons.Lucene
{
	/// <summary>
	/// Parses queries without logical operators, individual words and phrases are concatenated with AND
	/// </summary>
	public class SimpleCustomQueryParser : BaseQueryParser, ICustomQueryParser
	{
		/// <summary>
		/// Replaces punctuation with spaces. Four halving passes then collapse runs of up to 16
		/// spaces into one, e.g. "a,;b" becomes "a b".
		/// </summary>
		public static string CleanSearchTerm(string searchTerm) {
			return searchTerm.Replace(",", " ").Replace(";", " ").Replace("=", " ").Replace(":", " ").Replace("!", " ")
				.Replace("<", " ").Replace(">", " ").Replace(".", " ").Replace("?", " ").Replace("_", " ")
				.Replace("  ", " ").Replace("  ", " ").Replace("  ", " ").Replace("  ", " ").Trim();
		}

		public Query ParseQuery(string searchTerm, SearchOptions options = null, DefaultSearchField? field = null) {
			return StaticParseQuery(searchTerm, options, field);
		}

		public static Query StaticParseQuery(string searchTerm, SearchOptions options = null, DefaultSearchField? field = null)
		{
			// This first pass runs on the raw input only so that errors carry positions in the
			// text as typed. Its result is discarded, and the tokenized term is parsed again.
			ParseQuery(searchTerm, 0, options, field);

			var cleanSearchTerm = CustomQueryParser.TokenizeTerm(searchTerm, false, 0);

			return ParseQuery(cleanSearchTerm, 0, options, field);
		}

		private static Query ParseQuery(string term, int textOffset, SearchOptions options = null, DefaultSearchField? field = null)
		{
			string searchField = FieldNameByDefaultField(field);

			// True while inside a word; it decides whether the current character is appended or
			// the word is closed.
			bool readingProhibitedStuff = false;
			// Null or empty input yields null rather than an empty query.
			if (string.IsNullOrEmpty(term)) return null;

			string currentWord = "";
			List<Query> words = new List<Query>();
			for (int i = 0; i < term.Length; i++)
			{
				if (term[i] == '(' || term[i] == ')')
				{
					throw new QueryParseException(Resources.ParseQuery.ParseQuery_SimpleBracketsNotAllowed, textOffset + i, QueryParseErrorCode.SimpleBracketNotAllowed);
				}
				else if (term[i] == '"')
				{
					throw new QueryParseException(Resources.ParseQuery.ParseQuery_SimpleQuotationNotAllowed, textOffset + i, QueryParseErrorCode.SimpleQuotationNotAllowed);
				}
				else if (term[i] == '-')
				{
					// A hyphen right after a word character ends the word, so "e-mail" becomes "e"
					// and "mail". A hyphen at the start, after a space or after another hyphen is
					// rejected.
					if (!readingProhibitedStuff) {
						throw new QueryParseException(Resources.ParseQuery.ParseQuery_SimpleExclusionNotAllowed, textOffset + i, QueryParseErrorCode.SimpleExclusionNotAllowed);
					} else {
						readingProhibitedStuff = false;
					}
				}
				else if (term[i] == '*' || term[i] == '?')
				{
					throw new QueryParseException(Resources.ParseQuery.ParseQuery_SimpleWildcardNotAllowed, textOffset + i, QueryParseErrorCode.SimpleWildcardNotAllowed);
				}
				else if (term[i] == '~') {
					throw new QueryParseException(Resources.ParseQuery.ParseQuery_SimpleSimilarityNotAllowed, textOffset + i, QueryParseErrorCode.SimpleSimilarityNotAllowed);
				}
				else if (char.IsLetterOrDigit(term[i]) || IsTextCharacter(term[i]))
				{
					readingProhibitedStuff = true;
				}
				else if (char.IsWhiteSpace(term[i]))
				{
					readingProhibitedStuff = false;
				}
				else
				{
					throw new QueryParseException(string.Format(Resources.ParseQuery.ParseQuery_InvalidCharacterInSearch, term[i]), textOffset + i, QueryParseErrorCode.InvalidCharacterInSearch);
				}

				if (readingProhibitedStuff)
				{
					currentWord += term[i];
				}
				else
				{
					if (!string.IsNullOrWhiteSpace(currentWord))
					{
						currentWord = currentWord.Trim('.');
						// The start position is the current index minus the word length, e.g. "ab
						// cd" reports "ab" at 0 and, after the loop, "cd" at 3.
						words.Add(ConvertWordToQuery(currentWord, textOffset + i - currentWord.Length, searchField));
						currentWord = "";
					}
				}
			}

			if (!string.IsNullOrWhiteSpace(currentWord))
			{
				currentWord = currentWord.Trim('.');
				words.Add(ConvertWordToQuery(currentWord, textOffset + term.Length - currentWord.Length, searchField));
			}


			BooleanQuery result = new BooleanQuery();
			foreach (Query word in words)
			{
				// Each word query is a BooleanQuery here, so its MUST clause is lifted into the
				// result, giving one flat AND over all words.
				if (word is BooleanQuery)
				{
					var clauses =(word as BooleanQuery).Clauses;
					foreach (var clause in clauses) result.Add(clause);
				}
				else
				{
					result.Add(word, Occur.MUST);
				}
			}

			BooleanQuery bq2 = AddSearchOptions(options, result);

			return bq2;
		}

		private static BooleanQuery ConvertWordToQuery(string word, int wordStartPos, string searchField)
		{
			// Wildcard characters were rejected earlier, so this term matches the word exactly.
			// The second term adds the prefix form, and either one may satisfy the word.
			SpanNearQuery plain = new SpanNearQuery(new SpanQuery[]
				{
					new SpanMultiTermQueryWrapper<WildcardQuery>(
						new WildcardQuery(new Term(searchField, word))
						)
				}, 0, true);

			SpanNearQuery wildcard = new SpanNearQuery(new SpanQuery[]
				{
					new SpanMultiTermQueryWrapper<WildcardQuery>(
						new WildcardQuery(new Term(searchField, word+"*"))
						)
				}, 0, true);

			BooleanQuery inner = new BooleanQuery();
			inner.Add(plain, Occur.SHOULD);
			inner.Add(wildcard, Occur.SHOULD);

			BooleanQuery result = new BooleanQuery();
			result.Add(inner, Occur.MUST);
			return result;
		}

		/// <summary>
		/// These characters count as part of a word, together with letters and digits.
		/// </summary>
		private static bool IsTextCharacter(char c)
		{
			return c == '.'
				|| c == '@'
				|| c == '\''
				|| c == '´'
				|| c == '`'
				|| c == '_';
		}
	}
}
