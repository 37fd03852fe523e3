using Lucene.Net.Analysis;
using Lucene.Net.Analysis.TokenAttributes;
using System.Collections.Generic;

namespace IndexCommons.Lucene
{
	/// <summary>
	/// A class to split an expression into single tokens with the analyzer provided
	/// </summary>
	public class LuceneTokenizer
	{
		/// <summary>
		/// Every token stream is read for the "fullcontent" field, so field-specific analyzer rules
		/// apply to that field only.
		/// </summary>
		private Analyzer Analyzer { get; set; }

		/// <summary>
		/// Create a new LuceneTokenizer with an analyzer
		/// </summary>
		/// <param name="analyzer"></param>
		public LuceneTokenizer(Analyzer analyzer)
		{
			this.Analyzer = analyzer;
		}

		/// <summary>
		/// Converts the provided string into single tokens
		/// </summary>
		/// <param name="word"></param>
		/// <returns></returns>
		public string[] TokenizeWord(string word)
		{
			List<string> results = new List<string>();
			TokenStream stream = null;
			try
			{
				stream = Analyzer.GetTokenStream("fullcontent", word);
			}
			catch
			{
				throw;
			}

			ICharTermAttribute termAtt = null;
			// The stream must be reset before the first IncrementToken call, as the Lucene token
			// stream contract requires.
			stream.Reset();
			if (stream.HasAttribute<ICharTermAttribute>()) {
				termAtt = stream.GetAttribute<ICharTermAttribute>();
			}
			// Each call advances to the next token and updates the shared term attribute in place,
			// so the text is copied out with ToString on every pass.
			while (stream.IncrementToken())
			{
				var term = termAtt.ToString();
				results.Add(term);
			}

			// End must come before Dispose so the stream finishes its end-of-input state.
			stream.End();
			stream.Dispose();

			return results.ToArray();
		}
	}
}
