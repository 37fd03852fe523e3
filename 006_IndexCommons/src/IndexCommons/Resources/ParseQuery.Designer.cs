namespace IndexCommons.Resources {
    using System;

    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class ParseQuery {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal ParseQuery() {
        }

        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("IndexCommons.Resources.ParseQuery", typeof(ParseQuery).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to A search cannot start or end with AND or OR.
        /// </summary>
        internal static string ParseQuery_BoolOperatorStartEnd {
            get {
                return ResourceManager.GetString("ParseQuery_BoolOperatorStartEnd", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to A bracket cannot stand inside a word.
        /// </summary>
        internal static string ParseQuery_BracketInWord {
            get {
                return ResourceManager.GetString("ParseQuery_BracketInWord", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to A bracket is not closed.
        /// </summary>
        internal static string ParseQuery_BracketNotClosed {
            get {
                return ResourceManager.GetString("ParseQuery_BracketNotClosed", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to A range has to start with a bracket.
        /// </summary>
        internal static string ParseQuery_BracketNotFoundAtStartOfRange {
            get {
                return ResourceManager.GetString("ParseQuery_BracketNotFoundAtStartOfRange", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to A closing quotation mark has to be followed by a space.
        /// </summary>
        internal static string ParseQuery_CharacterAfterClosingQuotationMark {
            get {
                return ResourceManager.GetString("ParseQuery_CharacterAfterClosingQuotationMark", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The distance is too large.
        /// </summary>
        internal static string ParseQuery_DistanceTooLarge {
            get {
                return ResourceManager.GetString("ParseQuery_DistanceTooLarge", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The similarity sign ~ is only allowed at the beginning of a word.
        /// </summary>
        internal static string ParseQuery_FuzzyOnlyAtBeginning {
            get {
                return ResourceManager.GetString("ParseQuery_FuzzyOnlyAtBeginning", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to A similarity search needs at least three characters.
        /// </summary>
        internal static string ParseQuery_FuzzySearchAtLeastThreeCharacters {
            get {
                return ResourceManager.GetString("ParseQuery_FuzzySearchAtLeastThreeCharacters", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The number is not valid.
        /// </summary>
        internal static string ParseQuery_IllegalNumber {
            get {
                return ResourceManager.GetString("ParseQuery_IllegalNumber", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to + and - have to be followed directly by a word.
        /// </summary>
        internal static string ParseQuery_IncludeExcludeNeedToFollowChar {
            get {
                return ResourceManager.GetString("ParseQuery_IncludeExcludeNeedToFollowChar", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to + and - are not allowed within quotation marks.
        /// </summary>
        internal static string ParseQuery_IncludeExcludeWithinQuotation {
            get {
                return ResourceManager.GetString("ParseQuery_IncludeExcludeWithinQuotation", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The search could not be processed.
        /// </summary>
        internal static string ParseQuery_InternalError {
            get {
                return ResourceManager.GetString("ParseQuery_InternalError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The search contains a character that is not allowed.
        /// </summary>
        internal static string ParseQuery_InvalidCharacterInSearch {
            get {
                return ResourceManager.GetString("ParseQuery_InvalidCharacterInSearch", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to All words in brackets have to search the same field.
        /// </summary>
        internal static string ParseQuery_MustSameFieldInSpan {
            get {
                return ResourceManager.GetString("ParseQuery_MustSameFieldInSpan", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Brackets are not allowed within quotation marks.
        /// </summary>
        internal static string ParseQuery_NoBracketsInQuotationMarks {
            get {
                return ResourceManager.GetString("ParseQuery_NoBracketsInQuotationMarks", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to A quotation mark is not closed.
        /// </summary>
        internal static string ParseQuery_NoMatchingClosingQuotationMark {
            get {
                return ResourceManager.GetString("ParseQuery_NoMatchingClosingQuotationMark", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to There is no search term in the brackets.
        /// </summary>
        internal static string ParseQuery_NoTermInBrackets {
            get {
                return ResourceManager.GetString("ParseQuery_NoTermInBrackets", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Excluding words is not possible within brackets or quotation marks.
        /// </summary>
        internal static string ParseQuery_NotOperatorNotSupportedInBracketsAndQuotations {
            get {
                return ResourceManager.GetString("ParseQuery_NotOperatorNotSupportedInBracketsAndQuotations", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to A wildcard cannot stand alone.
        /// </summary>
        internal static string ParseQuery_NotWildcardWithoutCharacter {
            get {
                return ResourceManager.GetString("ParseQuery_NotWildcardWithoutCharacter", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to A field name has to be followed by a search term.
        /// </summary>
        internal static string ParseQuery_OnlyFieldWithTerm {
            get {
                return ResourceManager.GetString("ParseQuery_OnlyFieldWithTerm", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The search contains only words that are too common to search for.
        /// </summary>
        internal static string ParseQuery_OnlyStopWords {
            get {
                return ResourceManager.GetString("ParseQuery_OnlyStopWords", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to A search cannot end with AND or OR.
        /// </summary>
        internal static string ParseQuery_SearchTermEndsWithBooleanOperator {
            get {
                return ResourceManager.GetString("ParseQuery_SearchTermEndsWithBooleanOperator", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Similarity and wildcards cannot be used on AND or OR.
        /// </summary>
        internal static string ParseQuery_SimilarityOrWildcardOnBooleanExpression {
            get {
                return ResourceManager.GetString("ParseQuery_SimilarityOrWildcardOnBooleanExpression", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Brackets are only allowed in the advanced search.
        /// </summary>
        internal static string ParseQuery_SimpleBracketsNotAllowed {
            get {
                return ResourceManager.GetString("ParseQuery_SimpleBracketsNotAllowed", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Excluding words is only possible in the advanced search.
        /// </summary>
        internal static string ParseQuery_SimpleExclusionNotAllowed {
            get {
                return ResourceManager.GetString("ParseQuery_SimpleExclusionNotAllowed", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Quotation marks are only allowed in the advanced search.
        /// </summary>
        internal static string ParseQuery_SimpleQuotationNotAllowed {
            get {
                return ResourceManager.GetString("ParseQuery_SimpleQuotationNotAllowed", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Similarity search is only possible in the advanced search.
        /// </summary>
        internal static string ParseQuery_SimpleSimilarityNotAllowed {
            get {
                return ResourceManager.GetString("ParseQuery_SimpleSimilarityNotAllowed", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Wildcards are only allowed in the advanced search.
        /// </summary>
        internal static string ParseQuery_SimpleWildcardNotAllowed {
            get {
                return ResourceManager.GetString("ParseQuery_SimpleWildcardNotAllowed", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to A word cannot use similarity and wildcards at the same time.
        /// </summary>
        internal static string ParseQuery_TermCanNotBeFuzzyAndWildcard {
            get {
                return ResourceManager.GetString("ParseQuery_TermCanNotBeFuzzyAndWildcard", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The field name is unknown.
        /// </summary>
        internal static string ParseQuery_UnknownField {
            get {
                return ResourceManager.GetString("ParseQuery_UnknownField", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The number format is unknown.
        /// </summary>
        internal static string ParseQuery_UnknownNumberFormat {
            get {
                return ResourceManager.GetString("ParseQuery_UnknownNumberFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to A space is not allowed after an opening bracket.
        /// </summary>
        internal static string ParseQuery_WhitespaceAfterBracket {
            get {
                return ResourceManager.GetString("ParseQuery_WhitespaceAfterBracket", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to A wildcard search needs at least two characters.
        /// </summary>
        internal static string ParseQuery_WildcardAtLeastTwoCharacters {
            get {
                return ResourceManager.GetString("ParseQuery_WildcardAtLeastTwoCharacters", resourceCulture);
            }
        }
    }
}
