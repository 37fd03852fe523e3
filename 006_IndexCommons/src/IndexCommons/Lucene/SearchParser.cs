/*
 * Turns a search query string into a tree of Operation nodes. Parse builds a Tokenizer over the
 * input, and ParseExpression pulls one operation at a time from GetNextOperation until the end of
 * input; the results are joined under an And node unless there is only one. Parentheses, brackets
 * and quotes are not parsed token by token: ParseSubQuery asks the Tokenizer for the raw enclosed
 * text and hands it to a fresh SearchParser whose Tokenizer carries the outer offset, so positions
 * refer to the whole query. Tokenizer and CurrentToken are shared state that the branches advance
 * as they consume input, leaving CurrentToken on the first token not yet consumed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IndexCommons.Lucene
{
    public class SearchParser
    {
        /// <summary>
        /// Replaced on each ParseAndTerms call, so one instance parses one string at a time;
        /// sub-queries get their own SearchParser rather than reusing this one.
        /// </summary>
        private Tokenizer Tokenizer;
        /// <summary>
        /// The lookahead token: the next token that no branch has consumed yet.
        /// </summary>
        private Token CurrentToken;

        /// <summary>
        /// One top-level operation is returned directly and several are wrapped in an And; an empty
        /// or whitespace-only query yields an And with no children.
        /// </summary>
        public Operation Parse(string input)
        {
            List<Operation> children = ParseAndTerms(input);
            return CreateAndOperation(children);
        }

        /// <summary>
        /// posOffset is where input starts within the outermost query and is added to every token
        /// position.
        /// </summary>
        protected List<Operation> ParseAndTerms(string input, int posOffset = 0)
        {
            Tokenizer = new Tokenizer(input, posOffset);

            CurrentToken = Tokenizer.GetNextToken();
            List<Operation> returnList = ParseExpression();

            if (CurrentToken.Type != TokenType.EOF)
            {
                throw new QueryParseException(Resources.ParseQuery.ParseQuery_InternalError, CurrentToken.Position, QueryParseErrorCode.InternalError);
            }

            return returnList;
        }

        /// <summary>
        /// Must run while the opener (, [ or " was the last token read, because the Tokenizer's
        /// position then sits just after it: that position becomes the child's offset, and
        /// FindSubQuery reads the opener to choose the closer. For (a b) c the child parses a b
        /// with offset 1, and CurrentToken then becomes the word c.
        /// </summary>
        private Operation ParseSubQuery()
        {
            SearchParser search = new SearchParser();


            int offset = Tokenizer.TotalPosition;
            string str = Tokenizer.FindSubQuery();
            List<Operation> children = search.ParseAndTerms(str, offset);
            // FindSubQuery moved past the closer without producing a token, so the next token has
            // to be read here.
            CurrentToken = Tokenizer.GetNextToken();

            if (children.Count == 1) {

                return children.Single();
            }
            else
            {
                return CreateAndOperation(children);
            }
        }

        /// <summary>
        /// Null results mean a token was consumed without producing an operation (a bare AND, or ~
        /// not followed by a word) and are skipped. currentField stays null here, so a field prefix
        /// applies only to the single operation parsed in the FieldWithColon branch.
        /// </summary>
        private List<Operation> ParseExpression()
        {
            var returnList = new List<Operation>();

            string currentField = null;
            while (CurrentToken.Type != TokenType.EOF) {
                Operation op = GetNextOperation(returnList, currentField);
                if (op != null) {
                    returnList.Add(op);
                }
            }
            return returnList;
        }

        /// <summary>
        /// Consumes one operation starting at CurrentToken, or returns null when nothing was
        /// produced. andChildren is the list built so far at this level, and only the OR branch
        /// uses it. Recursive calls pass a new empty list, so an OR right after a field prefix, a
        /// minus or another OR has no left operand and fails.
        /// </summary>
        private Operation GetNextOperation(List<Operation> andChildren, string currentField = null)
        {
            if (CurrentToken.Type == TokenType.And)
            {
                // AND is only a separator: ANDed operations are already siblings in the caller's
                // list, so the token is dropped.
                CurrentToken = Tokenizer.GetNextToken();
                return null;
            }
            else if (CurrentToken.Type == TokenType.LParen)
            {
                Operation op = ParseSubQuery();
                Operation parent = new Operation();
                parent.Type = OperationType.Parenthesis;
                parent.Children = new Operation[] { op };
                // Like the other built nodes, Position is read after the following token was
                // fetched, so it is the tokenizer offset past that lookahead token rather than the
                // start of this node.
                parent.Position = Tokenizer.TotalPosition; 
                return parent;
                
            }
            else if (CurrentToken.Type == TokenType.LBracket)
            {
                Operation op = ParseSubQuery();
                // The token after ] is a Number only because FindSubQuery leaves the Tokenizer's
                // LastToken at the [ token, which enables digit tokenizing; for [a b]3 the value
                // is 3, while [a b]x yields a Word and fails here with IllegalNumber.
                ExpectNumberAfterBracket(TokenType.Number);
                string value = CurrentToken.Value;
                int i;
                // Values beyond Int32 range, such as 99999999999, fail TryParse and report
                // UnknownNumberFormat; 0 parses and is rejected below as IllegalNumber.
                if (!Int32.TryParse(value, out i))
                {
                    throw new QueryParseException(Resources.ParseQuery.ParseQuery_UnknownNumberFormat, CurrentToken.Position, QueryParseErrorCode.UnknownNumberFormat);
                }
                if (i <= 0)
                {
                    throw new QueryParseException(Resources.ParseQuery.ParseQuery_IllegalNumber, CurrentToken.Position, QueryParseErrorCode.IllegalNumber);
                }

                CurrentToken = Tokenizer.GetNextToken();
                Operation parent = new Operation();
                parent.Type = OperationType.Bracket;
                // The number stays as text in Term, with the bracketed sub-query as the only
                // child.
                parent.Term = value;
                parent.Children = new Operation[] { op };
                parent.Position = Tokenizer.TotalPosition;
                return parent;
            }
            else if (CurrentToken.Type == TokenType.Quotation)
            {
                // The text up to the next quote, with no nesting, is parsed as a normal sub-query,
                // so operators inside quotes still take effect.
                Operation op = ParseSubQuery();
                Operation parent = new Operation();
                parent.Type = OperationType.Quotation;
                parent.Children = new Operation[] { op };
                parent.Position = Tokenizer.TotalPosition;
                return parent;
            }
            else if (CurrentToken.Type == TokenType.FieldWithColon)
            {
                // field search
                currentField = CurrentToken.Value;
                CurrentToken = Tokenizer.GetNextToken();
                // The raw field name flows into any Term, WildCard or Similar node built by this
                // call and is then replaced by the mapped name below.
                Operation op = GetNextOperation(new List<Operation>(), currentField);

                // Only Term, WildCard and Similar may follow a field prefix; null (end of input),
                // groups, negation and boolean nodes are rejected. This check runs before the
                // field name is validated, so xx:(a) reports OnlyFieldWithTerm, not UnknownField.
                if (!(op != null && op.Type != OperationType.And && op.Type != OperationType.Or && op.Type != OperationType.Parenthesis && op.Type != OperationType.Not && op.Type != OperationType.Bracket) || op.Type == OperationType.Quotation)
                {
                    throw new QueryParseException(Resources.ParseQuery.ParseQuery_OnlyFieldWithTerm, CurrentToken.Position, QueryParseErrorCode.OnlyFieldWithTerm);
                }

                // Field names match in any letter case, and each long name or its short alias maps
                // to one index field, with all and a mapping to fullcontent; for FN:report the
                // Term report gets Field filename.
                string val = currentField.ToLower();
                switch (val)
                {
                    case "path":
                    case "p":
                        currentField = "path";
                        break;
                    case "filename":
                    case "fn":
                        currentField = "filename";
                        break;
                    case "extension":
                    case "ext":
                        currentField = "extension";
                        break;
                    case "metadata":
                    case "md":
                        currentField = "metadata";
                        break;
                    case "all":
                    case "a":
                        currentField = "fullcontent";
                        break;
                    default:
                        throw new QueryParseException(Resources.ParseQuery.ParseQuery_UnknownField, CurrentToken.Position, QueryParseErrorCode.UnknownField);
                }

                op.Field = currentField;

                return op;
            }
            else if (CurrentToken.Type == TokenType.Or)
            {
                // if there are no previous terms or is the last term
                if (andChildren.Count <= 0)
                    throw new QueryParseException(Resources.ParseQuery.ParseQuery_BoolOperatorStartEnd, CurrentToken.Position, QueryParseErrorCode.BoolOperatorStartEnd);

                // The previous sibling becomes the left operand, so OR binds tighter than the
                // implicit AND: a b OR c gives And(a, Or(b, c)), and a OR b OR c gives Or(Or(a,
                // b), c) because the first Or node is the last sibling when the second OR is read.
                Operation previousToken = andChildren.Last();
                andChildren.Remove(previousToken);

                CurrentToken = Tokenizer.GetNextToken();
                Operation op = GetNextOperation(new List<Operation>(), null);

                // The right operand must be a real operation: a OR at the end of input and a OR
                // AND b, where AND yields null, both fail.
                if (!(op != null && op.Type != OperationType.And) || op.Type == OperationType.Or)
                {
                    throw new QueryParseException(Resources.ParseQuery.ParseQuery_BoolOperatorStartEnd, CurrentToken.Position, QueryParseErrorCode.BoolOperatorStartEnd);
                }

                Operation orOp = new Operation();
                orOp.Type = OperationType.Or;
                orOp.Children = new Operation[] { previousToken, op };

                orOp.Position = Tokenizer.TotalPosition;

                return orOp;
            }
            else if (CurrentToken.Type == TokenType.Similar)
            {
                CurrentToken = Tokenizer.GetNextToken();
                // If ~ is not followed by a word, the ~ is dropped and null returned, leaving the
                // next token to the caller's loop.
                if (CurrentToken.Type == TokenType.Word)
                {
                    string val = CurrentToken.Value;

                    if (val.Contains("*") || val.Contains("?"))
                    {
                        throw new QueryParseException(Resources.ParseQuery.ParseQuery_TermCanNotBeFuzzyAndWildcard, CurrentToken.Position, QueryParseErrorCode.TermCanNotBeFuzzyAndWildcard);
                    }

                    // Fuzzy terms need at least three characters: ~ab fails, ~abc passes.
                    if (val.Length < 3)
                    {
                        throw new QueryParseException(Resources.ParseQuery.ParseQuery_FuzzySearchAtLeastThreeCharacters, CurrentToken.Position, QueryParseErrorCode.FuzzySearchAtLeastThreeCharacters);
                    }

                    CurrentToken = Tokenizer.GetNextToken();

                    return new Operation()
                    {
                        Type = OperationType.Similar,
                        Term = val,
                        Field = currentField,
                        Position = Tokenizer.TotalPosition
                    };
                }
                return null;
            }
            else if (CurrentToken.Type == TokenType.Minus)
            {
                // Negation accepts terms, wildcards, groups, brackets, quotes and field-prefixed
                // terms, but not fuzzy terms, another minus or nothing: -~abc, --a and a trailing
                // - all fail.
                CurrentToken = Tokenizer.GetNextToken();
                Operation op = GetNextOperation(new List<Operation>(), null);

                if (!(op != null && op.Type != OperationType.And && op.Type != OperationType.Or && op.Type != OperationType.Not) || op.Type == OperationType.Similar)
                {
                    throw new QueryParseException(Resources.ParseQuery.ParseQuery_IncludeExcludeNeedToFollowChar, CurrentToken.Position, QueryParseErrorCode.IncludeExcludeNeedToFollowChar);
                }
                
                Operation notOp = new Operation();
                notOp.Type = OperationType.Not;
                notOp.Children = new Operation[] { op };
                notOp.Position = Tokenizer.TotalPosition;

                return notOp;
            }
            else if (CurrentToken.Type == TokenType.Word)
            {
                string value = CurrentToken.Value;

                CurrentToken = Tokenizer.GetNextToken();

                // A word containing * or ? becomes a WildCard, any other word a plain Term.
                return new Operation()
                {
                    Type = (value.Contains("*") || value.Contains("?")) ? OperationType.WildCard : OperationType.Term,
                    Term = value,
                    Field = currentField,
                    Position = Tokenizer.TotalPosition
                };
            }
            else if (CurrentToken.Type == TokenType.EOF)
            {
                return null;
            }

            // Tokens with no branch, such as a stray ) or ], end parsing here.
            throw new QueryParseException(Resources.ParseQuery.ParseQuery_InvalidCharacterInSearch, CurrentToken.Position, QueryParseErrorCode.InvalidCharacterInSearch);
        }

        /// <summary>
        /// With zero operations this still builds an And, with an empty Children array.
        /// </summary>
        private Operation CreateAndOperation(List<Operation> operations)
        {
            if (operations.Count == 1) return operations[0];

            return new Operation() { Type = OperationType.And, Children = operations.ToArray(), Position = Tokenizer.TotalPosition };
        }

        private void ExpectNumberAfterBracket(TokenType type)
        {
            if (CurrentToken.Type != type)
            {
                throw new QueryParseException(Resources.ParseQuery.ParseQuery_IllegalNumber, CurrentToken.Position, QueryParseErrorCode.IllegalNumber);
            }
        }
    }
}
