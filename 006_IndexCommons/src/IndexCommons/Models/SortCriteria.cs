namespace IndexCommons.Models
{
    /// <summary>
    /// Order of the search results.
    /// </summary>
    public enum SortCriteria
    {
        BestResult,
        DateLatestFirst,
        DateLatesFirst = DateLatestFirst,
        DateOldestFirst,
        FilenameAZ,
        NameAZ = FilenameAZ,
        FilenameZA,
        NameZA = FilenameZA,
        FolderAZ,
        PathAZ = FolderAZ,
        FolderZA,
        PathZA = FolderZA,
        SizeLargestFirst,
        SizeBiggestFirst = SizeLargestFirst,
        SizeSmallestFirst
    }
}
