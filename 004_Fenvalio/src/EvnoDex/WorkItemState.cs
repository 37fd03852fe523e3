namespace EvnoDex
{
    /// <summary>
    /// Where a queued PDF stands: waiting, being converted, or finished (with or without error).
    /// </summary>
    public enum WorkItemState
    {
        Queued,
        InProgress,
        Done
    }
}
