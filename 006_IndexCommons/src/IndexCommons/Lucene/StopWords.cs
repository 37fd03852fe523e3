using Lucene.Net.Analysis.De;
using Lucene.Net.Analysis.En;
using Lucene.Net.Analysis.Es;
using Lucene.Net.Analysis.Fr;
using Lucene.Net.Analysis.It;
using Lucene.Net.Analysis.Nl;

namespace IndexCommons.Lucene
{
    /// <summary>
    /// Words too common to make documents similar, for MoreLikeThis.
    /// </summary>
    public static class StopWords
    {
        public static ISet<string> AllStopWords { get; } = new HashSet<string>(
            new[] { EnglishAnalyzer.DefaultStopSet, GermanAnalyzer.DefaultStopSet, FrenchAnalyzer.DefaultStopSet,
                    SpanishAnalyzer.DefaultStopSet, ItalianAnalyzer.DefaultStopSet, DutchAnalyzer.DefaultStopSet }
            .SelectMany(set => set.Select(word => word.ToString())));
    }
}
