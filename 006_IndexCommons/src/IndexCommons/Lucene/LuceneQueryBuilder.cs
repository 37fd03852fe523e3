using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using Lucene.Net.Index;
using Lucene.Net.Queries;
using Lucene.Net.Search;
using Lucene.Net.Search.Spans;
using IndexCommons.Resources;

namespace IndexCommons.Lucene
{
    /// <summary>
    /// Maps an Operation tree to Lucene queries: plain boolean queries at top level and span
    /// queries inside brackets and quotations, where positions matter.
    /// </summary>
    public class LuceneQueryBuilder
    {
        private string DefaultField = "fullcontent";
        public LuceneQueryBuilder(string defaultField)
        {
            DefaultField = defaultField;
        }

        /// <summary>
        /// Build Lucene query
        /// </summary>
        /// <param name="operation">Operation object of the parsed search query</param>
        /// <returns>Lucene query</returns>
        public Query BuildQuery(Operation operation)
        {
            return ConvertToQuery(operation);
        }

        /// <summary>
        /// Convert Operation object to Lucene query
        /// </summary>
        /// <param name="op">Operation object</param>
        /// <returns>Lucene query</returns>
        private Query ConvertToQuery(Operation op)
        {
            switch (op.Type)
            {
                case OperationType.Term:
                    return CreateTermQuery(op);
                case OperationType.Wildcard:
                    return CreateWildcardQuery(op);
                case OperationType.Similar:
                    return CreateFuzzyQuery(op);
                case OperationType.And:
                    return CreateBooleanQuery(op, Occur.MUST);
                case OperationType.Or:
                    return CreateBooleanQuery(op, Occur.SHOULD);
                case OperationType.Not:
                    return CreateBooleanNotQuery(op);
                case OperationType.Parenthesis:
                    // Grouping adds no query of its own; exactly one child is required and is
                    // converted in its place, so an empty pair of parentheses becomes
                    // NoTermInBrackets.
                    if (op.Children.Length != 1)
                    {
                        throw new QueryParseException(
                            IndexCommons.Resources.ParseQuery.ParseQuery_NoTermInBrackets,
                            op.Position,
                            QueryParseErrorCode.NoTermInBrackets);
                    }
                    return ConvertToQuery(op.Children[0]);
                case OperationType.Bracket:
                    return CreateSpanNearQuery(op, false);
                case OperationType.Quotation:
                    return CreateSpanNearQuery(op,true);
                default:
                    throw new QueryParseException(
                        IndexCommons.Resources.ParseQuery.ParseQuery_InternalError,
                        op.Position,
                        QueryParseErrorCode.InternalError);
            }
        }

        /// <summary>
        /// Create Lucene query for type "Term"
        /// </summary>
        /// <param name="op">Operation data object</param>
        /// <returns>Lucene query</returns>
        private Query CreateTermQuery(Operation op)
        {
            // A missing or empty field falls back to the field given to the constructor; the same
            // rule is used by every term-level builder.
            var fieldName = string.IsNullOrEmpty(op.Field) ? DefaultField : op.Field;
            Term term = new Term(fieldName, op.Term);
            return new TermQuery(term);
        }

        /// <summary>
        /// Create Lucene query for type "Wildcard"
        /// </summary>
        /// <param name="op">Operation data object</param>
        /// <returns>Lucene query</returns>
        private Query CreateWildcardQuery(Operation op)
        {
            var fieldName = string.IsNullOrEmpty(op.Field) ? DefaultField : op.Field;
            Term term = new Term(fieldName, op.Term);
            return new WildcardQuery(term);
        }

        /// <summary>
        /// Create Lucene query for type "Similar"
        /// </summary>
        /// <param name="op">Operation data object</param>
        /// <returns>Lucene query</returns>
        private Query CreateFuzzyQuery(Operation op)
        {
            var fieldName = string.IsNullOrEmpty(op.Field) ? DefaultField : op.Field;
            Term term = new Term(fieldName, op.Term);
            // Two is the largest edit distance FuzzyQuery accepts; the span form in
            // CreateSpanFuzzyQuery uses FuzzyQuery's default instead of this value.
            int maxEditDistance = 2;
            return new FuzzyQuery(term, maxEditDistance);
        }

        /// <summary>
        /// Create Lucene query for type "And" or "Or" boolean
        /// </summary>
        /// <param name="op">Operation data object</param>
        /// <param name="occur">Boolean operation type</param>
        /// <returns>Lucene query</returns>
        private Query CreateBooleanQuery(Operation op, Occur occur)
        {
            // Every child gets the same occur, so AND makes all clauses required and OR makes them
            // optional, where at least one must match when no required clause is present. A child
            // that is itself a NOT arrives as its own MatchAll/MUST_NOT query, so it works inside
            // either.
            BooleanQuery booleanQuery = new BooleanQuery();
            foreach (Operation child in op.Children)
            {
                Query query = ConvertToQuery(child);
                booleanQuery.Add(query, occur);
            }

            return booleanQuery;
        }

        /// <summary>
        /// Create Lucene query for type "NOT" boolean
        /// </summary>
        /// <param name="op">Operation data object</param>
        /// <returns>New NOT query</returns>
        private Query CreateBooleanNotQuery(Operation op)
        {
            // Never be this condition.
            if (op.Children == null || op.Children.Length != 1)
            {
                throw new QueryParseException(
                    IndexCommons.Resources.ParseQuery.ParseQuery_InternalError,
                    op.Position,
                    QueryParseErrorCode.InternalError);
            }

            Query notQuery = ConvertToQuery(op.Children[0]);

            // In Lucene builder, firstly create a new MatchAllDocsQuery to target all documents. 然后从所有document中进行not query
            // NOT query never can operation query itself
            BooleanQuery parentQuery = new BooleanQuery
           {
               {new MatchAllDocsQuery(), Occur.MUST},
               {notQuery, Occur.MUST_NOT}
           };

            return parentQuery;
        }

        /// <summary>
        /// Create Lucene span near query. Includes type "Multiple match" and "Exact match"
        /// </summary>
        /// <param name="op">Operation data object</param>
        /// <param name="isOrdered">True if exact match otherwise false</param>
        private SpanQuery CreateSpanNearQuery(Operation op, bool isOrdered)
        {
            // Check whether the multiple match is a digit
            int slop = 1;
            // Only Bracket carries a slop in op.Term; Quotation keeps slop 1 and is ordered, so "a
            // b" also matches a and b with one position between them. Bracket is unordered, so [3
            // a b] matches a and b in either order within three positions.
            if (op.Type == OperationType.Bracket)
            {
                if (!int.TryParse(op.Term, out slop))
                {
                    throw new QueryParseException(
                        IndexCommons.Resources.ParseQuery.ParseQuery_UnknownNumberFormat,
                        op.Position,
                        QueryParseErrorCode.UnknownNumberFormat);
                }

                // Zero and negatives are rejected even though parsing succeeded, so a bracket slop
                // is always at least 1.
                if (slop <= 0)
                {
                    throw new QueryParseException(
                        IndexCommons.Resources.ParseQuery.ParseQuery_IllegalNumber,
                        op.Position,
                        QueryParseErrorCode.IllegalNumber);
                }
            }


            // Create SpanNearQuery if exact match or multiple match
            List<SpanQuery> termsInSpan = new List<SpanQuery>();

            //不能直接"_[_5[_AI_市场_OR_AI_based_OR_AI时代_]_]_"，必须增加外括号，加上"_([_5[_AI_市场_OR_AI_based_OR_AI时代_]_])_"
            var children = op.Children;
            if (children.Length == 1 && children[0].Type == OperationType.And)
            {
                children = children[0].Children;
            }
            foreach (Operation child in children)
            {
                SpanQuery spanQuery = ConvertToSpanQuery(child,true);
                termsInSpan.Add(spanQuery);
            }

            // An empty bracket or quotation, or a single And with no children, leaves no terms and
            // is reported as NoTermInBrackets instead of building an empty span.
            if (!termsInSpan.Any())
            {
                throw new QueryParseException(
                    IndexCommons.Resources.ParseQuery.ParseQuery_NoTermInBrackets,
                    op.Position,
                    QueryParseErrorCode.NoTermInBrackets);
            }

            // SpanNearQuery requires all clauses to use one field, and reports a mix as
            // ArgumentException; that case is mapped to a parse error at this operation's
            // position. Any other exception type passes through unchanged.
            try
            {
                return new SpanNearQuery(termsInSpan.ToArray(), slop, isOrdered);
            }
            catch (ArgumentException ex)
            {
                throw new QueryParseException(
                        IndexCommons.Resources.ParseQuery.ParseQuery_MustSameFieldInSpan,
                        op.Position,
                        QueryParseErrorCode.MustSameFieldInSpan);
            }
        }


        private SpanQuery ConvertToSpanQuery(Operation op, bool isWithinSpanContext=false)
        {
            switch (op.Type)
            {
                case OperationType.Term:
                    return CreateSpanTermQuery(op);
                case OperationType.Wildcard:
                    return CreateSpanWildcardQuery(op);
                case OperationType.Similar:
                    return CreateSpanFuzzyQuery(op);
                // Inside a span, AND becomes an unordered SpanNearQuery with slop 0, so both
                // operands must sit next to each other in either order rather than merely appear
                // in the same document.
                case OperationType.And:
                    return CreateSpanBooleanQuery(op, Occur.MUST, isWithinSpanContext);
                case OperationType.Or:
                    return CreateSpanBooleanQuery(op, Occur.SHOULD, isWithinSpanContext);
                // NOT has no span form here: inside brackets or quotations it is reported with its
                // own error code, and outside them CreateSpanNotQuery rejects it as well, so a
                // span tree never contains a negation.
                case OperationType.Not:
                    if (isWithinSpanContext)
                    {
                        throw new QueryParseException(
                            IndexCommons.Resources.ParseQuery.ParseQuery_NotOperatorNotSupportedInBracketsAndQuotations,
                            op.Position,
                            QueryParseErrorCode.NotOperatorNotSupportedInBracketsAndQuotations);
                    }
                    // CreateSpanNotQuery throws in every case, so this return never yields a
                    // value.
                    return CreateSpanNotQuery(op); // Not support. Exception will throw in this function.
                case OperationType.Parenthesis:
                    // Unlike ConvertToQuery, no child count is checked here, so a Parenthesis
                    // without children fails on the index rather than with NoTermInBrackets.
                    return  ConvertToSpanQuery(op.Children[0], isWithinSpanContext);
                case OperationType.Bracket:
                    return CreateSpanNearQuery(op, false); // Convert into a SpanNearQuery (not ordered)
                case OperationType.Quotation:
                    return CreateSpanNearQuery(op, true); // Convert into a SpanNearQuery with default value(ordered)
                default:
                    throw new QueryParseException(
                        IndexCommons.Resources.ParseQuery.ParseQuery_InternalError,
                        op.Position, 
                        QueryParseErrorCode.InternalError);
            }
        }

        /// <summary>
        /// Create Lucene span term query
        /// </summary>
        /// <param name="op">Operation data structure</param>
        private SpanTermQuery CreateSpanTermQuery(Operation op)
        {
            var fieldName = string.IsNullOrEmpty(op.Field) ? DefaultField : op.Field;
            Term term = new Term(fieldName, op.Term);
            return new SpanTermQuery(term);
        }
        /// <summary>
        /// Create span wildcard query
        /// </summary>
        /// <param name="op">Operation data object</param>
        /// <returns>Span query</returns>
        private SpanQuery CreateSpanWildcardQuery(Operation op)
        {
            var fieldName = string.IsNullOrEmpty(op.Field) ? DefaultField : op.Field;
            var wildcardQuery=new WildcardQuery(new Term(fieldName, op.Term));
            // The wrapper lets wildcard matches take part in span positions, expanding the pattern
            // to the index terms it matches when the query is rewritten.
            var spanQuery = new SpanMultiTermQueryWrapper<WildcardQuery>(wildcardQuery);
            return spanQuery;
        }
        /// <summary>
        /// Create span fuzzy query
        /// </summary>
        /// <param name="op">Operation data object</param>
        /// <returns>Span query</returns>
        private SpanQuery CreateSpanFuzzyQuery(Operation op)
        {
            var fieldName = string.IsNullOrEmpty(op.Field) ? DefaultField : op.Field;
            var fuzzyQuery = new FuzzyQuery(new Term(fieldName, op.Term));
            var spanQuery = new SpanMultiTermQueryWrapper<FuzzyQuery>(fuzzyQuery);
            return spanQuery;
        }

        /// <summary>
        /// Create Lucene span boolean query
        /// </summary>
        /// <param name="op">Operation data structure</param>
        /// <param name="occur">Boolean operation type</param>
        /// <param name="isWithinSpanContext">True if inside brackets or quotations</param>
        private SpanQuery CreateSpanBooleanQuery(Operation op, Occur occur, bool isWithinSpanContext)
        {
            // Only MUST and SHOULD reach this method; any other occur value is treated as an
            // internal error.
            if (occur == Occur.SHOULD) // "OR" boolean
            {
                SpanQuery[] spanQuery = op.Children.Select(child => ConvertToSpanQuery(child, isWithinSpanContext)).ToArray();

                // SpanOrQuery if 'OR' boolean
                return new SpanOrQuery(spanQuery);
            }
            else if (occur == Occur.MUST) // "AND" boolean
            {
                SpanQuery[] spanQuery = op.Children.Select(child => ConvertToSpanQuery(child, isWithinSpanContext)).ToArray();

                // SpanNearQuery with ordered false if 'AND' boolean
                return new SpanNearQuery(spanQuery, 0, false);
            }
            else
            {
                throw new QueryParseException(
                        IndexCommons.Resources.ParseQuery.ParseQuery_InternalError,
                        op.Position,
                        QueryParseErrorCode.InternalError);
            }
        }

        /// <summary>
        /// Create Lucene span not query
        /// </summary>
        /// <param name="op">Operation data structure</param>
        private SpanQuery CreateSpanNotQuery(Operation op)
        {
            // Never be this condition.
            if (op.Children == null || op.Children.Length != 1)
            {
                throw new QueryParseException(
                    IndexCommons.Resources.ParseQuery.ParseQuery_InternalError,
                    op.Position,
                    QueryParseErrorCode.InternalError);
            }

            // The child is converted first, so an error inside it is reported before the NOT
            // error, at the child's position.
            SpanQuery notQuery = ConvertToSpanQuery(op.Children[0]);

            throw new QueryParseException(
                IndexCommons.Resources.ParseQuery.ParseQuery_NotOperatorNotSupportedInBracketsAndQuotations,
                op.Position,
                QueryParseErrorCode.NotOperatorNotSupportedInBracketsAndQuotations);
        }
    }
}
