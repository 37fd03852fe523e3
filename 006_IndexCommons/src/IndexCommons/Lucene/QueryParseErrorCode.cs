namespace IndexCommons.Lucene
{
    /// <summary>
    /// Platform-independent code of a query syntax error.
    /// </summary>
    public enum QueryParseErrorCode
    {
        BoolOperatorStartEnd,
        BracketInWord,
        BracketNotClosed,
        BracketNotFoundAtStartOfRange,
        CharacterAfterClosingQuotationMark,
        DistanceTooLarge,
        FuzzyOnlyAtBeginning,
        FuzzySearchAtLeastThreeCharacters,
        IllegalNumber,
        IncludeExcludeNeedToFollowChar,
        IncludeExcludeWithinQuotation,
        InternalError,
        InvalidCharacterInSearch,
        MustSameFieldInSpan,
        NoBracketsInQuotationMarks,
        NoMatchingClosingQuotationMark,
        NoTermInBrackets,
        NotOperatorNotSupportedInBracketsAndQuotations,
        NotWildcardWithoutCharacter,
        OnlyFieldWithTerm,
        OnlyStopWords,
        SearchTermEndsWithBooleanOperator,
        SimilarityOrWildcardOnBooleanExpression,
        SimpleBracketNotAllowed,
        SimpleExclusionNotAllowed,
        SimpleQuotationNotAllowed,
        SimpleSimilarityNotAllowed,
        SimpleWildcardNotAllowed,
        TermCanNotBeFuzzyAndWildcard,
        UnknownField,
        UnknownNumberFormat,
        WhitespaceAfterBracket,
        WildcardAtLeastTwoCharacters
    }
}
