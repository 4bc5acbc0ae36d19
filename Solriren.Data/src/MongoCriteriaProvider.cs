/*
 * Builds MongoDB sort and filter definitions from column names given as strings, so callers need
 * no typed field expressions.
 */
using System.Text.RegularExpressions;
using MongoDB.Bson;
using MongoDB.Driver;

namespace Solriren.Data
{
    using Solriren.Shared.Attributes;

    [UnitTestCoverageExclude("Deferring until Jordan Blake can allocate time.")]
    public static class MongoCriteriaProvider<T>
    {
        public static List<SortDefinition<T>> Sort(IEnumerable<(string Column, string Direction)> columns)
        {
            var sort = new List<SortDefinition<T>>();

            foreach(var column in columns)
            {
                var (Column, Direction) = column;
                // Ordinal, case-sensitive comparison: only the exact value "Ascending" sorts
                // ascending, any other value sorts descending, and a null Direction throws.
                if (Direction.Equals("Ascending"))
                {
                    sort.Add(new SortDefinitionBuilder<T>().Ascending(new StringFieldDefinition<T>(Column)));
                }
                else
                {
                    sort.Add(new SortDefinitionBuilder<T>().Descending(new StringFieldDefinition<T>(Column)));
                }
            }

            return sort;
        }

        public static FilterDefinition<T> ContainsText(string field, string text)
        {
            // Regex.Escape makes the text literal. A null text becomes empty, giving ".*.*", which
            // matches any string value. The match is case-sensitive.
            return new FilterDefinitionBuilder<T>().Regex(field, BsonRegularExpression.Create(".*" + Regex.Escape(text ?? string.Empty) + ".*"));
        }
    }
}
