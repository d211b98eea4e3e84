/*
 * Carries parse state for the external-process grammar, adding the current client name to the base
 * context. Clone makes a new instance and copies the added property. It then has the base Clone
 * copy the base state into that same object.
 */
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Interface;

namespace VelroLor.Grammar.ExternalProcess
{
    public class SourceCodeContext : SourceCodeContextBase
    {
        public SourceCodeContext(){}
        /// <summary>
        /// Passes the parser settings to the base context; Clone uses the parameterless constructor
        /// instead.
        /// </summary>
        public SourceCodeContext(IParserSettings parserSettings) : base(parserSettings){}

        public string CurrentExternalProcessClientName { get; set; }

        /// <summary>
        /// Hides the base CreateCopy with a version typed as this class, so calls made through a
        /// base-typed reference reach the base method instead.
        /// </summary>
        public new SourceCodeContext CreateCopy()
        {
            return (SourceCodeContext) Clone();
        }

        public override object Clone()
        {
            var clone = new SourceCodeContext();
            Clone(ref clone, this);
            return clone;
        }

        protected void Clone(ref SourceCodeContext newSourceCodeContext, SourceCodeContext originalSourceCodeContext)
        {
            newSourceCodeContext.CurrentExternalProcessClientName = originalSourceCodeContext.CurrentExternalProcessClientName;
            // A ref argument must have exactly the parameter's type, so the new instance is passed
            // through a local typed as the base class.
            var newSourceCodeContextRef = (SourceCodeContextBase) newSourceCodeContext;
            base.Clone(ref newSourceCodeContextRef, originalSourceCodeContext);
        }
    }
}
