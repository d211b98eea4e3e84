/*
 * Holds the parts of one joined query: a source queryable, an intersection table with its left and
 * right column names, extra join conditions and a data group.
 */
using System.Linq;

namespace VelroLor.Data
{
    public class ComplexQueryDetail
    {
        public IQueryable Queryable { get; set; }
        public string IntersectionTableName { get; set; }
        public string LeftColumnName { get; set; }
        public string RightColumnName { get; set; }
        public System.Collections.Generic.List<string> JoinWhereConditions { get; set; }
        public string DataGroup { get; set; }

        public ComplexQueryDetail()
        {
            // The list starts empty rather than null, so callers can add conditions straight away.
            JoinWhereConditions = new System.Collections.Generic.List<string>();
        }
    }
}
