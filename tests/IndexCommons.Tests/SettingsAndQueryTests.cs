/*
 * Checks three things: that settings survive a save-and-load round trip, that added format entries
 * resolve extensions to parsers, and that the custom query parser selects the right document from
 * a small in-memory Lucene index. A query with an unclosed bracket must also raise a coded error
 * whose message comes from resources. Settings.Load works against the AppData folder that
 * TestEnvironment prepares.
 */
using IndexCommons.Lucene;
using IndexCommons.Models;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.Search;
using Lucene.Net.Store;
using Lucene.Net.Util;
using Xunit;

namespace IndexCommons.Tests;

public class SettingsAndQueryTests
{
    [Fact]
    public void SettingsAreSavedAndLoadedBack()
    {
        var settings = Settings.Load();
        Assert.Equal(Path.Combine(TestEnvironment.AppData, "Fenvalio"), settings.IndexBasePath);
        settings.FoldersToIndex = new List<FolderWithSettings> { new FolderWithSettings("/data/books") };
        settings.NumberOfSearchResultsPerPage = 25;
        // Extensions written with a leading dot, an extra one and a built-in one.
        settings.FormatConfig.Add(new FormatConfig { Extension = ".log", Active = true });
        settings.FormatConfig.Add(new FormatConfig { Extension = ".pdf", Active = true });
        settings.Save();

        var loaded = Settings.Load();
        Assert.Equal("/data/books", Assert.Single(loaded.FoldersToIndex).Folder);
        Assert.Equal(25, loaded.NumberOfSearchResultsPerPage);
        // The lookup keys carry no leading dot, so ".log" is found as "log".
        var formats = Parser.ParserInitialization.CreateFormatsWithParserConfiguration();
        Assert.IsType<Parser.TextFileParser>(formats["log"]);
        Assert.IsType<Parser.PDFFileParser>(formats["pdf"]);
    }

    [Theory]
    [InlineData("brown AND -dog")]
    [InlineData("quick ... fox")]
    public void AdvancedQueryFindsTheRightDocument(string search)
    {
        using var directory = new RAMDirectory();
        // Disposing the writer at the end of this block commits both documents before
        // DirectoryReader.Open reads them.
        using (var writer = new IndexWriter(directory, new IndexWriterConfig(LuceneVersion.LUCENE_48, new StandardAnalyzer(LuceneVersion.LUCENE_48))))
        {
            // Document a holds quick, brown and fox, while b holds brown and dog, so each query
            // form must match a alone.
            foreach (var (id, text) in new[] { ("a", "the quick brown fox"), ("b", "the lazy brown dog") })
                writer.AddDocument(new Document { new StringField("id", id, Field.Store.YES), new TextField("fullcontent", text, Field.Store.NO) });
        }
        var query = new CustomQueryParser().ParseQuery(search);
        using var reader = DirectoryReader.Open(directory);
        var hits = new IndexSearcher(reader).Search(query, 10).ScoreDocs;
        Assert.Equal("a", reader.Document(Assert.Single(hits).Doc).Get("id"));
    }

    [Fact]
    public void UnclosedBracketGivesItsErrorCodeAndText()
    {
        var ex = Assert.Throws<QueryParseException>(() => new CustomQueryParser().ParseQuery("(brown fox"));
        Assert.Equal(QueryParseErrorCode.BracketNotClosed, ex.ErrorCode);
        // The message must equal the resource text for the current culture.
        Assert.Equal(Resources.ParseQuery.ResourceManager.GetString("ParseQuery_BracketNotClosed"), ex.Message);
    }
}
