namespace Renravel.UI.View.Debugging
{
    #region Using Directives

    using global::Debugging;

    #endregion

    /// <summary>
    /// A watch row that shows one debugger variable.
    /// </summary>
    public class VariableObjectPropertyInspectorItem : ObjectInspectorItem
    {
        public Variable Variable { get; }

        public override string Name => this.Variable.Name;

        public override string TypeName => this.Variable.Value is TypeReference typeReference ? typeReference.TypeName : this.Variable.Value?.GetType().Name;

        public VariableObjectPropertyInspectorItem(ObjectInspectorItem parent, Variable variable)
            : base(parent)
        {
            this.Variable = variable;
        }
    }
}
