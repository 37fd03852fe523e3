namespace IndexCommons.Lucene
{
    /// <summary>
    /// Kind of a node of a parsed query.
    /// </summary>
    public enum OperationType
    {
        Term,
        Wildcard,
        WildCard = Wildcard,
        Similar,
        And,
        Or,
        Not,
        Parenthesis,
        Bracket,
        Quotation
    }
}
