/*
 * Builds a SQL SELECT statement as a string from a LINQ queryable and a tree of nested
 * ComplexQuery objects. GetQueryText translates Detail.Queryable through the CustomQueryProvider,
 * optionally joins it to an intersection table and wraps it under PrincipleTableAlias. It then
 * appends EXISTS and NOT EXISTS subqueries, a join query and free-text criteria, in that order.
 * Each subquery is a ComplexQuery whose aliases and counters the parent sets just before calling
 * its GetQueryText, so the whole tree renders recursively. HasWhereClause and the two index
 * counters are mutable state carried across these steps, and the final text is wrapped in a
 * ROW_NUMBER page when paging applies.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace VelroLor.Data
{
    public class ComplexQuery
    {
        /// <summary>
        /// Alias wrapped around the translated query. The value "MainQuery" marks the top-level
        /// query, and both AddAndClause and IsPagingQuery test for exactly that value.
        /// </summary>
        public string PrincipleTableAlias { get; set; }
        public List<string> CrossQueryCriteriaExpressions { get; set; }
        public List<string> OrderByColumns { get; set; }
        public List<ComplexQuery> ExistQueries { get; set; }
        public List<ComplexQuery> NotExistQueries { get; set; }
        public List<string> CrossJoinQueryCriteriaExpressions { get; set; }
        public List<string> ColumnList { get; set; }
        public List<ComplexQuery> JoinQueries { get; set; }
        public bool HasWhereClause { get; set; }
        /// <summary>
        /// Next number used in ExistQuery aliases. It starts at 1 and is raised to the child's
        /// value after each child renders, so nested subqueries, which advance their own counter,
        /// never reuse an alias.
        /// </summary>
        public int ExistQueryIndex { get; set; }
        public int NotExistQueryIndex { get; set; }
        /// <summary>
        /// Alias of the enclosing query, set by the parent and substituted for "$$Outer$$". It
        /// stays null on the top-level query, in which case String.Replace removes the placeholder.
        /// </summary>
        public string OuterTableAlias { get; set; }
        public int PageNumber { get; set; }
        public int PageSize { get; set; }
        public ComplexQueryDetail Detail { get; set; }

        /// <summary>
        /// Only the top-level query pages, because subqueries are renamed before they render and so
        /// never get a ROW_NUMBER wrapper.
        /// </summary>
        public bool IsPagingQuery => (PageNumber > 0) && (PageSize > 0) && (PrincipleTableAlias == "MainQuery");

        public ComplexQuery()
        {
            ExistQueryIndex = 1;
            NotExistQueryIndex = 1;
            PrincipleTableAlias = "MainQuery";
            Detail = new ComplexQueryDetail();
            ExistQueries = new List<ComplexQuery>();
            NotExistQueries = new List<ComplexQuery>();
            OrderByColumns = new List<string>();
            CrossQueryCriteriaExpressions = new List<string>();
            JoinQueries = new List<ComplexQuery>();
            CrossJoinQueryCriteriaExpressions = new List<string>();
            ColumnList = new List<string>();
        }

        public string GetQueryText()
        {
            // Reset so that each render emits at most one WHERE, which the exists, not-exists and
            // cross-criteria steps all share.
            HasWhereClause = false;

            string queryText = string.Empty;
            if (Detail.Queryable != null)
            {
                queryText = GetQueryText(Detail.Queryable);
            }

            // Needs translated text. The intersection join puts Detail.LeftColumnName beside every
            // right-hand column, matched on RightTable.Id.
            if (!string.IsNullOrEmpty(Detail.IntersectionTableName) && !string.IsNullOrEmpty(queryText))
            {
                queryText = $"SELECT IntersectionTable.{Detail.LeftColumnName}, RightTable.* FROM ( {queryText} ) RightTable";
                queryText = $"{queryText} JOIN {Detail.IntersectionTableName} IntersectionTable ON IntersectionTable.{Detail.RightColumnName} = RightTable.Id";
            }

            var expressionQueryText = string.Empty;

            // When Detail.Queryable is null the text stays empty, and the later steps append onto
            // an empty string.
            if (!string.IsNullOrEmpty(queryText))
            {
                expressionQueryText = $"SELECT * FROM ( {queryText} ) {PrincipleTableAlias}";
            }

            expressionQueryText = AddExistQueries(expressionQueryText);
            expressionQueryText = AddNotExistQueries(expressionQueryText);
            expressionQueryText = AddJoinQuery(expressionQueryText);
            expressionQueryText = AddCrossQueryCriteria(expressionQueryText);
            // Placeholders are replaced after subqueries are embedded; each child has already
            // replaced its own, with $$Outer$$ bound to this query's alias.
            expressionQueryText = expressionQueryText.Replace("$$Inner$$", PrincipleTableAlias);
            expressionQueryText = expressionQueryText.Replace("$$Outer$$", OuterTableAlias);

            if (IsPagingQuery)
            {
                expressionQueryText = BuildPagingQueryText(expressionQueryText);
            }

            return expressionQueryText;
        }

        private string BuildPagingQueryText(string innerQuery)
        {
            // Simplifies to (PageNumber - 1) * PageSize + 1; for page 3 with a page size of 10
            // this gives rows 21 to 30.
            var firstRow = ((PageNumber - 1) * PageSize) + PageSize - (PageSize - 1);
            var lastRow = PageNumber * PageSize;

            var orderByString = BuildOrderByString();

            // Row numbers follow BuildOrderByString, so when OrderByColumns is empty the pages are
            // ordered by ID.
            return $@"SELECT * FROM ( SELECT ROW_NUMBER() OVER({orderByString}) AS ROW, MainQuery.* FROM ( {innerQuery} ) {PrincipleTableAlias} ) PageSourceQuery WHERE ROW BETWEEN {firstRow} AND {lastRow}";
        }

        private string BuildOrderByString()
        {
            // Example: OrderByColumns ["Name DESC", "Id"] yields "ORDER BY Name DESC, Id", and an
            // empty list yields "ORDER BY ID ASC".
            var orderByString = "ORDER BY";

            if (OrderByColumns.Count == 0)
            {
                orderByString = $"{orderByString} ID ASC";
            }
            else
            {
                var hasValues = false;
                foreach (var value in OrderByColumns)
                {
                    if (hasValues)
                    {
                        orderByString = $"{orderByString},";
                    }
                    else
                    {
                        hasValues = true;
                    }

                    orderByString = $"{orderByString} {value}";
                }
            }
            return orderByString;
        }

        private static string GetQueryText(IQueryable queryable)
        {
            // The cast throws InvalidCastException unless the queryable's provider is a
            // CustomQueryProvider.
            var provider = (CustomQueryProvider)queryable.Provider;
            return provider.GetQueryText(CustomExpressionEvaluator.PartialEval(queryable.Expression));
        }

        private string AddExistQueries(string queryText)
        {
            queryText = AddWhereClause(queryText);
            var hasCriteria = false;
            foreach (var existQuery in ExistQueries)
            {
                if (hasCriteria)
                {
                    queryText = AddAndClause(queryText);
                }

                // Trace: with the parent index at 1, the first child gets index 2 and alias
                // ExistQuery1. If that child holds one exist query of its own, the nested one gets
                // alias ExistQuery2 and raises the child's index to 3. The parent copies that 3,
                // so the next sibling gets ExistQuery3.
                existQuery.ExistQueryIndex = ExistQueryIndex + 1;
                existQuery.OuterTableAlias = PrincipleTableAlias;
                existQuery.PrincipleTableAlias = $"ExistQuery{ExistQueryIndex}";
                // AddQuery appends " EXISTS ( subquery )". The child's GetQueryText runs here,
                // after its aliases are set.
                queryText = AddQuery(queryText, $" EXISTS ( {existQuery.GetQueryText()}");
                hasCriteria = true;
                ExistQueryIndex = existQuery.ExistQueryIndex;
            }
            return queryText;
        }

        private string AddNotExistQueries(string queryText)
        {
            queryText = AddWhereClause(queryText);
            // Starts true when exists clauses were written, so the first NOT EXISTS is joined with
            // AND.
            var hasCriteria = ExistQueries.Count > 0;
            foreach (var notExistQuery in NotExistQueries)
            {
                if (hasCriteria)
                {
                    queryText = AddAndClause(queryText);
                }

                // Uses the same numbering scheme as the exists queries but a separate counter; the
                // prefix keeps the two sets of aliases apart.
                notExistQuery.NotExistQueryIndex = NotExistQueryIndex + 1;
                notExistQuery.OuterTableAlias = PrincipleTableAlias;
                notExistQuery.PrincipleTableAlias = $"NotExistQuery{NotExistQueryIndex}";
                queryText = AddQuery(queryText, $" NOT EXISTS ( {notExistQuery.GetQueryText()}");
                hasCriteria = true;
                NotExistQueryIndex = notExistQuery.NotExistQueryIndex;
            }
            return queryText;
        }

        private string AddCrossQueryCriteria(string queryText)
        {
            queryText = AddWhereClause(queryText);
            // Only empty strings are skipped, both here and in AddWhereClause, so the WHERE
            // decision and this loop agree.
            var hasCriteria = ExistQueries.Count > 0 || NotExistQueries.Count > 0;
            foreach (var criteriaExpression in CrossQueryCriteriaExpressions.Where(criteriaExpression => criteriaExpression != string.Empty))
            {
                if (hasCriteria)
                {
                    queryText = $"{queryText} AND";
                }

                queryText = $"{queryText} {EscapeEmbeddedQuotes(criteriaExpression)}";
                hasCriteria = true;
            }
            return queryText;
        }

        private string AddWhereClause(string queryText)
        {
            // Three steps call this method. The flag ensures WHERE is appended only once, and only
            // when at least one exists query, not-exists query or non-empty criterion is present.
            if (!HasWhereClause)
            {
                if (ExistQueries.Count > 0 || NotExistQueries.Count > 0 || CrossQueryCriteriaExpressions.Any(criteriaExpression => criteriaExpression != string.Empty))
                {
                    HasWhereClause = true;
                    queryText = $"{queryText} WHERE";
                }
            }
            return queryText;
        }

        private string AddAndClause(string queryText)
        {
            // Outside the top-level query, a closing parenthesis is written before AND.
            if (PrincipleTableAlias == "MainQuery")
            {
                return $"{queryText} AND";
            }
            return $"{queryText} ) AND";
        }

        private static string EscapeEmbeddedQuotes(string originalString)
        {
            var firstQuote = originalString.IndexOf("'", StringComparison.Ordinal);
            // An even number of quotes means the literals are already closed and their embedded
            // quotes doubled, as the generated criteria write them, so only an odd count is escaped.
            if (firstQuote >= 0 && originalString.Count(character => character == '\'') % 2 == 1)
            {
                // Example: "Name = 'O'Brien'" has three quotes, and the text between the first and
                // last quote, "O'Brien", becomes "O''Brien". A lone quote makes first and last
                // equal, so the string is returned unchanged. Replace changes every occurrence of
                // the quoted text in the string.
                var lastQuote = originalString.LastIndexOf("'", StringComparison.Ordinal);
                if (lastQuote - firstQuote > 1)
                {
                    var quotedText = originalString.Substring(firstQuote + 1, lastQuote - firstQuote - 1);
                    var escapedText = quotedText.Replace("'", "''");
                    return originalString.Replace(quotedText, escapedText);
                }
            }
            return originalString;
        }

        private static string AddQuery(string existingQueryText, string queryTextToAdd)
        {
            return $"{existingQueryText} {queryTextToAdd} )";
        }

        private string AddColumnList(string queryText)
        {
            var columnWriter = new StringWriter();
            var columnNumber = 1;
            foreach (var column in ColumnList)
            {
                // Double quotes are stripped from each column name and the columns are
                // comma-separated; an empty list leaves only spaces.
                columnWriter.Write(column.Replace("\"", string.Empty));
                if (columnNumber < ColumnList.Count)
                {
                    columnWriter.Write(", ");
                }
                columnNumber++;
            }
            return $"{queryText} {columnWriter} ";
        }

        private string AddJoinQuery(string queryText)
        {
            // Appends "SELECT columns FROM DataGroup", then one JOIN per join query, then
            // Detail.JoinWhereConditions, after whatever this query has already built.
            if (JoinQueries.Any())
            {
                queryText = $"{queryText} SELECT ";
                queryText = AddColumnList(queryText);
                queryText = $"{queryText} FROM {Detail.DataGroup}";
                queryText = AddJoinQueries(queryText);
                queryText = AddJoinWhereConditions(queryText);
            }
            return queryText;
        }

        private string AddJoinQueries(string queryText)
        {
            foreach (var joinQuery in JoinQueries)
            {
                var dataGroup = joinQuery.Detail.DataGroup;
                // Each join query contributes only its DataGroup and its
                // CrossJoinQueryCriteriaExpressions; its own GetQueryText is not called.
                queryText = $"{queryText} JOIN {dataGroup} ";
                queryText = AddCrossJoinQueryCriteriaExpressions(queryText, joinQuery);
            }
            return queryText;
        }

        private string AddCrossJoinQueryCriteriaExpressions(string queryText, ComplexQuery joinQuery)
        {
            // Criteria are joined with AND in list order, and an empty list leaves ON with no
            // condition after it.
            queryText = $"{queryText} ON ";
            var hasCriteria = false;
            foreach (var criteriaExpression in joinQuery.CrossJoinQueryCriteriaExpressions)
            {
                if (hasCriteria)
                {
                    queryText = $"{queryText} AND ";
                }

                queryText = $"{queryText} {criteriaExpression}";
                hasCriteria = true;
            }
            return queryText;
        }

        private string AddJoinWhereConditions(string queryText)
        {
            // Conditions are joined with AND in list order.
            if (Detail.JoinWhereConditions.Any())
            {
                queryText = $"{queryText} WHERE ";
                var hasConditions = false;
                foreach (var condition in Detail.JoinWhereConditions)
                {
                    if (hasConditions)
                    {
                        queryText = $"{queryText} AND ";
                    }

                    queryText = $"{queryText} {condition}";
                    hasConditions = true;
                }
            }
            return queryText;
        }
    }
}
