using Lucene.Net.Search;

namespace IndexCommons.Models
{
    /// <summary>
    /// Turns a search text into a Lucene query.
    /// </summary>
    public interface ICustomQueryParser
    {
        Query ParseQuery(string term, SearchOptions options = null, DefaultSearchField? field = null);
    }
}
