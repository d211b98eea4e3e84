/*
 * A variable item type with no members of its own. Its constructor only passes the parent and
 * variable to the base item.
 */
namespace Renravel.UI.View.Debugging
{
    #region Using Directives

    using System.Runtime.CompilerServices;
    using global::Debugging;

    #endregion

    public class NullObjectPropertyInspectorItem : VariableObjectPropertyInspectorItem
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public NullObjectPropertyInspectorItem(ObjectInspectorItem parent, Variable variable)
            : base(parent, variable)
        {
        }
    }
}
