/*
 * Operations a list action can apply; values count up from zero in declared order, so Add is 0 and
 * Clear is 8.
 */
using Renravel.Common;
using Renravel.Common.Attribute;
using MiriRa.Expression;
using MiriRa.Project;
using MiriRa.TypeDefinition;
using Mindscape.WpfDiagramming.Foundation;

namespace MiriRa.Process
{
    public enum ListActionType
    {
        Add,
        Count,
        Sum,
        Remove,
        Merge,
        AddRange,
        MergeRange,
        Replace,
        Clear
    }
}
