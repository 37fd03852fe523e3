namespace IndexWorkerService
{
    /// <summary>One batch of files for the consumers: index them (Create forces it) or remove them from an index.</summary>
    public record IndexerAction(string[] Files, IndexMode Mode);
}
