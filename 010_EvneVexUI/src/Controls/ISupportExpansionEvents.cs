/*
 * Two parameterless hooks, BeforeExpand and AfterCollapse, placed around changes to a node's
 * expansion.
 */
using EvneVex.UI.Controls;
using System.Diagnostics.CodeAnalysis;

namespace EvneVex.UI.Controls
{
    public interface ISupportExpansionEvents
    {
        void AfterCollapse();
        void BeforeExpand();
    }
}
