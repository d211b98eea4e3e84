namespace Renravel.UI.View.Debugging
{
    #region Using Directives

    using System.Runtime.CompilerServices;
    using global::Debugging;

    #endregion

    /// <summary>
    /// A watch row for a variable with a plain value, shown as text.
    /// </summary>
    public class SimpleObjectPropertyInspectorItem : VariableObjectPropertyInspectorItem
    {
        public string Value { [MethodImpl(MethodImplOptions.NoInlining)] get; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public SimpleObjectPropertyInspectorItem(ObjectInspectorItem parent, Variable variable, string value)
            : base(parent, variable)
        {
            this.Value = value;
        }
    }
}
