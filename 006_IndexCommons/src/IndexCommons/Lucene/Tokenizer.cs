/*
 * Splits a query string into tokens on demand for the parser. Position indexes into Input, while
 * TotalPosition adds PositionOffset so that a tokenizer built over a sub-query reports positions
 * in the outer query. GetNextToken remembers the last token, which later decides whether digits
 * form a Number. FindSubQuery is a second way to advance: called right after an opening (, [ or "
 * token, it skips the raw enclosed text without producing tokens and returns that text for
 * separate parsing.
 */
using System;

namespace IndexCommons.Lucene
{
    public class Tokenizer
    {
        readonly string Input;
        /// <summary>
        /// Index of the next unread character in Input; everything before it has been consumed.
        /// </summary>
        int Position;
        readonly int Length;
        /// <summary>
        /// Read only to allow Number tokens right after a [ token; FindSubQuery does not update it.
        /// </summary>
        Token LastToken;
        /// <summary>
        /// Where Input starts within the outermost query; zero for a top-level tokenizer.
        /// </summary>
        readonly int PositionOffset;

        /// <summary>
        /// Absolute index in the outermost query; the parser uses it as a sub-query offset and as
        /// Operation positions.
        /// </summary>
        public int TotalPosition { get { return Position + PositionOffset; } }

        public Tokenizer(string input, int positionOffset = 0)
        {
            Input = input;
            Length = input.Length;

            Position = 0;
            LastToken = null;
            PositionOffset = positionOffset;
        }

        public Token GetNextToken()
        {
            Token tok = GetNextTokenInternal();
            // Stored before returning, for the Number rule in GetNextTokenInternal.
            LastToken = tok;

            return tok;
        }

        /// <summary>
        /// Reads Input[Position - 1] as the opening character, so it must be called right after
        /// GetNextToken returned that opener; at Position 0 there is no opener and it throws. The
        /// returned text excludes both delimiters, and Position ends just past the closer.
        /// </summary>
        public string FindSubQuery()
        {
            char last;
            string ret;

            if (Position > 0)
            {
                int start = Position;
                last = Input[Position - 1];

                // Quoteation mode
                if (last == '\"')
                {
                    // Quotes do not nest and have no escape, so the next quote closes; for the
                    // text "a b" c starting at Position 1 it returns a b and leaves Position at 5.
                    while (Position < Length)
                    {
                        if (Input[Position] == '\"')
                        {
                            ret = Input.Substring(start, Position - start);
                            Position++;
                            return ret;
                        }
                        Position++;
                    }
                    throw new QueryParseException(Resources.ParseQuery.ParseQuery_NoMatchingClosingQuotationMark, TotalPosition, QueryParseErrorCode.NoMatchingClosingQuotationMark);
                }

                // parenthesis OR bracket mode
                char end = ' ';
                if (last == '(') end = ')';
                else if (last == '[') end = ']';
                else throw new QueryParseException(Resources.ParseQuery.ParseQuery_InternalError, TotalPosition, QueryParseErrorCode.InternalError);

                // Only the same kind of opener counts for nesting, other delimiters are ignored;
                // for (a (b) c) d starting at Position 1 the count is 2 at index 3, 1 at 5 and 0
                // at 8, giving a (b) c, and Position then moves to 9.
                int braceCount = 1;
                while (Position < Length)
                {
                    if (Input[Position] == last) braceCount++;
                    else if (Input[Position] == end)
                        braceCount--;

                    if (braceCount == 0)
                    {
                        break;
                    }
                    Position++;
                }
                // Reaching the end with a nonzero count means a closer is missing, as in (a (b).
                if (braceCount != 0) throw new QueryParseException(Resources.ParseQuery.ParseQuery_BracketNotClosed, TotalPosition, QueryParseErrorCode.BracketNotClosed);
                ret = Input.Substring(start, Position - start);
                Position++;
                return ret;
            }
            throw new QueryParseException(Resources.ParseQuery.ParseQuery_InternalError, TotalPosition, QueryParseErrorCode.InternalError);
        }

        private Token GetNextTokenInternal()
        {
            SkipWhitespace();

            // Past the end each call returns a new EOF token at the end position, so the parser
            // can keep asking.
            if (Position >= Length)
                return new Token(TokenType.EOF, string.Empty, TotalPosition);

            char ch = Input[Position];

            switch (ch)
            {
                // Single-character tokens report their start as TotalPosition - 1 because Position
                // has already moved past them.
                case '(':
                    Position++;
                    return new Token(TokenType.LParen, "(", TotalPosition - 1);
                case ')':
                    Position++;
                    return new Token(TokenType.RParen, ")", TotalPosition - 1);
                case '[':
                    Position++;
                    return new Token(TokenType.LBracket, "[", TotalPosition - 1);
                case ']':
                    Position++;
                    return new Token(TokenType.RBracket, "]", TotalPosition - 1);
                case '\"':
                    Position++;
                    return new Token(TokenType.Quotation, "\"", TotalPosition - 1);
                case '-':
                    Position++;
                    return new Token(TokenType.Minus, "-", TotalPosition - 1);
                case '~':
                    Position++;
                    return new Token(TokenType.Similar, "~", TotalPosition - 1);
            }

            // alphabet checking is needed for checking AND/OR operation
            // 3 cases to check - bradard index of length
            // (end of string),  (bracket), (space)
            if (IsAlpha(ch))
            {
                // A letter run is an AND or OR operator, in any letter case, only when it ends at
                // the end of input, a plain space or one of ( ) [ ] "; otherwise, as with a tab,
                // colon or digit after it, it falls through to word handling, so or: becomes a
                // field name and AND1 a word. Position is not moved until an operator is
                // confirmed.
                int tokenLength = Position;
                int tokStart = Position;
                while (tokenLength < Length && IsAlpha(Input[tokenLength]))
                {
                    tokenLength++;
                }
                if (tokenLength >= Length || "()[]\" ".Contains(Input[tokenLength]))
                {
                    string val = Input.Substring(tokStart, tokenLength - tokStart);
                    string lower = val.ToLower();
                    if (lower == "and")
                    {
                        Position = tokenLength;
                        return new Token(TokenType.And, val, tokStart + PositionOffset);
                    }
                    else if (lower == "or")
                    {
                        Position = tokenLength;
                        return new Token(TokenType.Or, val, tokStart + PositionOffset);
                    }
                }
            }
            else if (IsDigit(ch) && LastToken != null && LastToken.Type == TokenType.LBracket)
            {
                // tokenize numbers after the bracket only

                int tokenLength = Position;
                // Reached only when the previous token was [, which in the parser's flow is the
                // token right after a bracket group's ]. tokenLength holds the run's start, and
                // the run must end at the end of input, a space or one of ( ) [ ] ", so [a]3x
                // throws here.
                while (Position < Length && IsDigit(Input[Position]))
                {
                    Position++;
                }
                // 3 cases
                // 1. Bracket
                // 2. Space
                // 3. End of string

                if (Position < Length)
                {
                    if (!"()[]\" ".Contains(Input[Position]))
                    {
                        throw new QueryParseException(Resources.ParseQuery.ParseQuery_InvalidCharacterInSearch, TotalPosition, QueryParseErrorCode.InvalidCharacterInSearch);
                    }
                }
                string val = Input.Substring(tokenLength, Position - tokenLength);
                return new Token(TokenType.Number, val, tokenLength +  PositionOffset);
            }

            // only if it is word
            // (continuous string without space),  (bracket), (space), colon, quoatation

            // word ends with end of string, spaces, parentheses, [], colon (:), ~ (similar)
            if (!Char.IsWhiteSpace(ch))
            {
                int tokStart = Position;

                // A word runs to whitespace or any of ( ) : [ ] " ~ -, and may include * and ?,
                // which the parser treats as wildcards.
                while (Position < Length && !Char.IsWhiteSpace(Input[Position]) && !"():[]\"~-".Contains(Input[Position]))
                {
                    Position++;
                }

                String tokVal = Input.Substring(tokStart, Position - tokStart);
                if (Position < Length)
                {
                    // A word cut off by ~ or - is an error, so fuzzy and negation markers are only
                    // valid at a term's start: abc~ and a-b both throw.
                    if (Input[Position] == '~')
                    {
                        // fuzzy only at beginning allowed
                        throw new QueryParseException(Resources.ParseQuery.ParseQuery_FuzzyOnlyAtBeginning, TotalPosition, QueryParseErrorCode.FuzzyOnlyAtBeginning);
                    }
                    if (Input[Position] == '-')
                    {
                        // Invalid
                        throw new QueryParseException(Resources.ParseQuery.ParseQuery_InvalidCharacterInSearch, TotalPosition, QueryParseErrorCode.InvalidCharacterInSearch);
                    }
                }

                // A colon right after the word makes it a field name and is consumed, so fn:abc
                // yields FieldWithColon fn and then Word abc.
                if (Position < Length && Input[Position] == ':')
                {
                    Position++;
                    return new Token(TokenType.FieldWithColon, tokVal, tokStart + PositionOffset);
                }

                return new Token(TokenType.Word, tokVal, tokStart + PositionOffset); 
            }

            // INTERNAL ERROR
            throw new QueryParseException(Resources.ParseQuery.ParseQuery_InternalError, Position, QueryParseErrorCode.InternalError);
        }

        private void SkipWhitespace()
        {
            while (Position < Length && Char.IsWhiteSpace(Input[Position])) Position++;
        }

        /// <summary>
        /// Char.IsLetter and Char.IsDigit accept Unicode letters and decimal digits, not only ASCII
        /// ones.
        /// </summary>
        private bool IsAlpha(char c) { return Char.IsLetter(c); }
        private bool IsDigit(char c) { return Char.IsDigit(c); }
    }
}
