namespace IndexCommons.Lucene
{
    /// <summary>
    /// Kind of a token of the advanced query syntax.
    /// </summary>
    public enum TokenType
    {
        EOF,
        Word,
        FieldWithColon,
        Number,
        And,
        Or,
        LParen,
        RParen,
        LBracket,
        RBracket,
        Quotation,
        Minus,
        Similar
    }
}
