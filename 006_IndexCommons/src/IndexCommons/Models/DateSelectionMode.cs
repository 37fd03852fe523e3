namespace IndexCommons.Models
{
    /// <summary>
    /// Date range selected in the search filter.
    /// </summary>
    public enum DateSelectionMode
    {
        All,
        None,
        Selected,
        Custom = Selected,
        Week1,
        Week2,
        Month1,
        Month6,
        Year1
    }
}
