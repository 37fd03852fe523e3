/*
 * Search parameters: optional start and end dates, file-type and path filters, sort order and size
 * class. An excerpt is held as an array of text blocks.
 */
using System;

namespace IndexCommons.Models
{
    public class SearchOptions
    {
        public DateTime? Start { get; set; }
        public DateTime? End { get; set; }

        public string[] FileTypes { get; set; }
        public string Path { get; set; }
        public SortCriteria SortCriteria { get; set; }
        public FileSize FileSize { get; set; }
    }

    public class SearchResultExcerpt
    {
        public TextBlock[] Excerpt { get; set; }
    }
}
