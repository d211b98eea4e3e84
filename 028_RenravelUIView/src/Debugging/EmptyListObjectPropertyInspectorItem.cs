/*
 * A variable item type with no members of its own. Unlike the complex item, its constructor adds
 * no loading placeholder and takes no fetch callback.
 */
namespace Renravel.UI.View.Debugging
{
    #region Using Directives

    using System.Runtime.CompilerServices;
    using global::Debugging;

    #endregion

    public class EmptyListObjectPropertyInspectorItem : VariableObjectPropertyInspectorItem
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public EmptyListObjectPropertyInspectorItem(ObjectInspectorItem parent, Variable variable)
            : base(parent, variable)
        {
        }
    }
}
