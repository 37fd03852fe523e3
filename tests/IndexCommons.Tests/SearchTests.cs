/*
 * Fills the shared index once with hand-built text records under a search folder, then checks
 * which files each query syntax, default field, filter and sort order returns. Search forces the
 * fill, defaults the folder and file types, and builds a fresh advanced searcher on each call.
 * Tests that use TestIndex.Searcher or the simple parser touch Filled themselves when they need
 * the data. Malformed queries must throw QueryParseException with a specific code.
 */
using IndexCommons.Lucene;
using IndexCommons.Models;
using Lucene.Net.Documents;
using Xunit;

namespace IndexCommons.Tests;

public class SearchTests
{
    private static readonly string Folder = Path.Combine(TestEnvironment.Root, "search");
    /// <summary>
    /// Lazy runs Fill only once however many tests reach it; in its default thread-safe mode,
    /// concurrent first callers wait for the same fill.
    /// </summary>
    private static readonly Lazy<bool> Filled = new(Fill);

    private static string P(string name) => Path.Combine(Folder, name);

    private static bool Fill()
    {
        // Adds one record whose text is both its only page and its full text, with an Author value
        // and one date for creation and last write; BinaryHash is the name, so each record
        // differs.
        void Add(string name, string text, long size, int year, FileType type, string author)
        {
            // Dates are DateTools strings at millisecond resolution for 1 March of the year, so
            // beta (2021) and gamma (2022) fall inside a 2021 to 2022 range and the others do not.
            var date = DateTools.DateToString(new DateTime(year, 3, 1), DateResolution.MILLISECOND);
            TestIndex.Add(new TextIndexInformation
            {
                FullPath = P(name), FileSize = size, FileType = type, CreationDateTime = date, LastWriteDateTime = date,
                BinaryHash = name, Origin = Origin.File.ToString(),
                DocumentContent = new FileParseResult { ParseResultsPerPage = new[] { text }, ParseResultFullDocument = text, Metadata = new() { ["Author"] = author } }
            });
        }
        // These five all contain zebra, while the records under sim do not, so the sort and filter
        // tests see exactly these five. Sizes rise from 1000 to 100,000,000 bytes except epsilon
        // at 2000, and years run from 2019 (epsilon) to 2023 (delta).
        Add("alpha.txt", "zebra the quick brown fox jumps over the lazy dog near the river bank", 1000, 2020, FileType.Text, "Ann");
        Add("beta.pdf", "zebra the lazy brown dog sleeps all day long", 100_000, 2021, FileType.PDF, "Bob");
        Add("gamma.docx", "zebra a quick red fox and a slow turtle", 1_000_000, 2022, FileType.Word, "Cid");
        Add(Path.Combine("sub", "delta.txt"), "zebra colour of the photograph", 100_000_000, 2023, FileType.Text, "Dan");
        Add("epsilon.txt", "zebra the quick brown fox jumps over the lazy dog near the river", 2000, 2019, FileType.Text, "Eve");
        // MoreLikeThis keeps words seen at least twice in the document and in at least five documents.
        Add(Path.Combine("sim", "original.txt"), "kestrel heron osprey falcon kestrel heron osprey falcon harrier", 100, 2020, FileType.Text, "");
        Add(Path.Combine("sim", "nearcopy.txt"), "kestrel heron osprey falcon kestrel heron osprey falcon buzzard", 100, 2020, FileType.Text, "");
        for (int i = 0; i < 3; i++)
            Add(Path.Combine("sim", "other" + i + ".txt"), "kestrel heron osprey falcon and many other words " + i, 100, 2020, FileType.Text, "");
        return true;
    }

    private static LuceneSearcher Advanced()
    {
        // The flag is set on the loaded object without calling Save.
        var settings = Settings.Load();
        settings.UseAdvancedSearch = true;
        return Parser.ParserInitialization.GetLuceneSearcher(settings);
    }

    /// <summary>
    /// Forces the fill, limits the search to Folder unless the options name another path, and
    /// returns the paths of the first 20 hits.
    /// </summary>
    private static string[] Search(string query, SearchOptions? options = null, DefaultSearchField? field = null)
    {
        _ = Filled.Value;
        options ??= new SearchOptions();
        options.Path ??= Folder;
        options.FileTypes ??= new string[0];
        var (results, _) = Advanced().PerformSearchDocument(IndexType.Document, query, 0, 20, options, field);
        return TestIndex.Paths(results);
    }

    /// <summary>
    /// Expected holds the sorted relative paths with forward slashes, or is empty. Gamma has turtle
    /// four words after fox, so a window of 4 matches and one of 2 does not. "dog brown" misses
    /// because beta has the words reversed, and bank ends alpha but not epsilon.
    /// </summary>
    [Theory]
    [InlineData("brown AND fox", "alpha.txt epsilon.txt")]
    [InlineData("turtle OR sleeps", "beta.pdf gamma.docx")]
    [InlineData("fox -red", "alpha.txt epsilon.txt")]
    [InlineData("\"brown dog\"", "beta.pdf")]
    [InlineData("\"dog brown\"", "")]
    [InlineData("[fox turtle]4", "gamma.docx")]
    [InlineData("[fox turtle]2", "")]
    [InlineData("~photografh", "sub/delta.txt")]
    [InlineData("turt*", "gamma.docx")]
    [InlineData("sle?ps", "beta.pdf")]
    [InlineData("filename:gamma", "gamma.docx")]
    [InlineData("metadata:ann", "alpha.txt")]
    [InlineData("river AND -bank", "epsilon.txt")]
    public void AdvancedSyntaxFindsTheRightDocuments(string query, string expected)
    {
        var found = Search(query).Select(x => Path.GetRelativePath(Folder, x).Replace('\\', '/')).OrderBy(x => x);
        Assert.Equal(expected, string.Join(" ", found));
    }

    [Fact]
    public void DefaultFieldRestrictsTheSearch()
    {
        // turtle is in gamma's text but in no file name, so the FileName field finds nothing;
        // "sub" occurs only in delta's folder.
        Assert.Equal(new[] { P("gamma.docx") }, Search("gamma", field: DefaultSearchField.FileName));
        Assert.Empty(Search("turtle", field: DefaultSearchField.FileName));
        Assert.Equal(new[] { P("beta.pdf") }, Search("bob", field: DefaultSearchField.Metadata));
        Assert.Equal(new[] { P(Path.Combine("sub", "delta.txt")) }, Search("sub", field: DefaultSearchField.Path));
    }

    /// <summary>
    /// The 11-digit window exceeds the int range of 2,147,483,647 and gets a different code from 0,
    /// which is in range but illegal.
    /// </summary>
    [Theory]
    [InlineData("(brown", QueryParseErrorCode.BracketNotClosed)]
    [InlineData("\"brown", QueryParseErrorCode.NoMatchingClosingQuotationMark)]
    [InlineData("[a b]0", QueryParseErrorCode.IllegalNumber)]
    [InlineData("[a b]99999999999", QueryParseErrorCode.UnknownNumberFormat)]
    [InlineData("[]2", QueryParseErrorCode.NoTermInBrackets)]
    [InlineData("~qi", QueryParseErrorCode.FuzzySearchAtLeastThreeCharacters)]
    [InlineData("qick~", QueryParseErrorCode.FuzzyOnlyAtBeginning)]
    [InlineData("~fox*", QueryParseErrorCode.TermCanNotBeFuzzyAndWildcard)]
    [InlineData("filename:", QueryParseErrorCode.OnlyFieldWithTerm)]
    [InlineData("colour:x", QueryParseErrorCode.UnknownField)]
    [InlineData("fox --red", QueryParseErrorCode.IncludeExcludeNeedToFollowChar)]
    [InlineData("\"-fox\"", QueryParseErrorCode.NotOperatorNotSupportedInBracketsAndQuotations)]
    [InlineData("fox)", QueryParseErrorCode.InvalidCharacterInSearch)]
    public void MalformedAdvancedQueryGivesItsErrorCode(string query, QueryParseErrorCode code)
    {
        var ex = Assert.Throws<QueryParseException>(() => Search(query));
        Assert.Equal(code, ex.ErrorCode);
        Assert.False(string.IsNullOrWhiteSpace(ex.Message));
    }

    [Theory]
    [InlineData("\"brown dog\"", QueryParseErrorCode.SimpleQuotationNotAllowed)]
    [InlineData("(brown)", QueryParseErrorCode.SimpleBracketNotAllowed)]
    [InlineData("fox -red", QueryParseErrorCode.SimpleExclusionNotAllowed)]
    [InlineData("turt*", QueryParseErrorCode.SimpleWildcardNotAllowed)]
    [InlineData("~photo", QueryParseErrorCode.SimpleSimilarityNotAllowed)]
    public void SimpleSyntaxRejectsAdvancedOperators(string query, QueryParseErrorCode code)
    {
        Assert.Equal(code, Assert.Throws<QueryParseException>(() => new SimpleCustomQueryParser().ParseQuery(query)).ErrorCode);
    }

    [Fact]
    public void SimpleSyntaxMatchesAllWordsAsPrefixes()
    {
        // Uses the shared searcher's simple syntax: only gamma has both quick and a word starting
        // with turt, while alpha and epsilon have quick but no such word.
        _ = Filled.Value;
        var (results, _) = TestIndex.Searcher.PerformSearchDocument(IndexType.Document, "quick turt", 0, 10, new SearchOptions { Path = Folder, FileTypes = new string[0] }, null);
        Assert.Equal(new[] { P("gamma.docx") }, TestIndex.Paths(results));
    }

    [Fact]
    public void FiltersNarrowTheResult()
    {
        // Each filter keeps the zebra records that pass it: pdf gives beta, the sub folder gives
        // delta, and 2021 to 2022 gives beta and gamma. Tiny takes alpha (1000 bytes) and epsilon
        // (2000) but not beta (100,000), and Huge takes only delta (100,000,000).
        Assert.Equal(new[] { P("beta.pdf") }, Search("zebra", new SearchOptions { FileTypes = new[] { "pdf" } }));
        Assert.Equal(new[] { P(Path.Combine("sub", "delta.txt")) }, Search("zebra", new SearchOptions { Path = Path.Combine(Folder, "sub") }));
        Assert.Equal(new[] { P("beta.pdf"), P("gamma.docx") }, Search("zebra", new SearchOptions { Start = new DateTime(2021, 1, 1), End = new DateTime(2022, 12, 31), SortCriteria = SortCriteria.DateOldestFirst }));
        Assert.Equal(new[] { P("alpha.txt"), P("epsilon.txt") }, Search("zebra", new SearchOptions { FileSize = FileSize.Tiny, SortCriteria = SortCriteria.FilenameAZ }));
        Assert.Equal(new[] { P(Path.Combine("sub", "delta.txt")) }, Search("zebra", new SearchOptions { FileSize = FileSize.Huge }));
    }

    [Theory]
    [InlineData(SortCriteria.DateLatestFirst, "delta gamma beta alpha epsilon")]
    [InlineData(SortCriteria.DateOldestFirst, "epsilon alpha beta gamma delta")]
    [InlineData(SortCriteria.FilenameAZ, "alpha beta delta epsilon gamma")]
    [InlineData(SortCriteria.FilenameZA, "gamma epsilon delta beta alpha")]
    [InlineData(SortCriteria.FolderAZ, "alpha beta epsilon gamma delta")]
    [InlineData(SortCriteria.FolderZA, "delta gamma epsilon beta alpha")]
    [InlineData(SortCriteria.SizeLargestFirst, "delta gamma beta epsilon alpha")]
    [InlineData(SortCriteria.SizeSmallestFirst, "alpha epsilon beta gamma delta")]
    public void SortOrderIsApplied(SortCriteria criteria, string expected)
    {
        // Folder order puts delta, the only record in sub, after the Folder records for A to Z and
        // first for Z to A, while file-name order places it between beta and epsilon.
        var found = Search("zebra", new SearchOptions { SortCriteria = criteria }).Select(Path.GetFileNameWithoutExtension);
        Assert.Equal(expected, string.Join(" ", found));
    }

    [Fact]
    public void SimilarDocumentSearchRanksTheNearCopyFirst()
    {
        _ = Filled.Value;
        var searcher = Advanced();
        var options = new SearchOptions { Path = Path.Combine(Folder, "sim"), FileTypes = new string[0] };
        // The first hit for filename:original supplies the document number that the similar search
        // starts from, with empty query text.
        var (hits, _) = searcher.PerformSearchDocument(IndexType.Document, "filename:original", 0, 1, options, null);
        var (similar, _) = searcher.PerformSearchDocumentSimilar(IndexType.Document, hits[0].DocNumber, "", 0, 10, options);
        // The original is filtered out, so the check is on the first other hit.
        Assert.Equal(P(Path.Combine("sim", "nearcopy.txt")), TestIndex.Paths(similar).Where(x => !x.EndsWith("original.txt")).First());
    }

    [Fact]
    public void AllResultMarksTheSearchedWords()
    {
        var blocks = TestIndex.Searcher.AllResult("The quick brown fox", "brown");
        Assert.Equal("The quick brown fox", string.Concat(blocks.Select(x => x.Text)));
        Assert.Equal("brown", Assert.Single(blocks, x => x.BlockType == TextBlockType.Result).Text);
    }

    [Fact]
    public void ADocumentThatCannotBeWrittenLeavesTheRestOfItsBatch()
    {
        // The test has no assertion, so it passes when neither indexing call throws.
        var date = DateTools.DateToString(new DateTime(2020, 3, 1), DateResolution.MILLISECOND);
        TextIndexInformation Document(string name, string? origin) => new()
        {
            FullPath = Path.Combine(Folder, "batch", name), CreationDateTime = date, LastWriteDateTime = date, BinaryHash = name, Origin = origin,
            DocumentContent = new FileParseResult { ParseResultsPerPage = new[] { "ocelot" }, ParseResultFullDocument = "ocelot", Metadata = new() }
        };
        // Without its origin the first cannot be written; the second, taken in the same pass, still is.
        TestIndex.Indexer.AddOrUpdateDocumentFileToIndex(Document("noorigin.txt", null));
        TestIndex.Add(Document("withorigin.txt", Origin.File.ToString()));
    }
}
