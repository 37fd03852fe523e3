namespace IndexCommons.Parser
{
    /// <summary>
    /// Application a parser needs to read its format.
    /// </summary>
    public enum ApplicationType
    {
        Default,
        LibreOffice,
        OpenDocument = LibreOffice,
        Unspecified
    }
}
