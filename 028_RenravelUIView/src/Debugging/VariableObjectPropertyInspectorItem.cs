/*
 * A watch row that takes its name and type name from the Variable it wraps. Subclasses add how the
 * value is shown.
 */
namespace Renravel.UI.View.Debugging
{
    #region Using Directives

    using System.Runtime.CompilerServices;
    using global::Debugging;

    #endregion

    /// <summary>
    /// A watch row that shows one debugger variable.
    /// </summary>
    public class VariableObjectPropertyInspectorItem : ObjectInspectorItem
    {
        public Variable Variable { [MethodImpl(MethodImplOptions.NoInlining)] get; }

        public override string Name
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Variable must not be null, because Name and TypeName read it without a check.
                return this.Variable.Name;
            }
        }

        public override string TypeName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // A TypeReference value reports its own TypeName. Any other value reports the
                // short name of its runtime type, so a boxed int gives "Int32". A null value gives
                // a null type name.
                return this.Variable.Value is TypeReference typeReference ? typeReference.TypeName : this.Variable.Value?.GetType().Name;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public VariableObjectPropertyInspectorItem(ObjectInspectorItem parent, Variable variable)
            : base(parent)
        {
            this.Variable = variable;
        }
    }
}
