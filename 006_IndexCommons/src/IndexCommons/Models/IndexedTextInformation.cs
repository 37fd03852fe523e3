/*
 * Extends the indexed record with an origin, a page count, page contents and an ExtendWidth value.
 */
namespace IndexCommons.Models
{
    public class IndexedTextInformation : IndexedBaseInformation
    {
        public string Origin { get; set; }

        public int NumPages { get; set; }

        public string PageContents { get; set; }

        public int ExtendWidth { get; set; }
    }
}
