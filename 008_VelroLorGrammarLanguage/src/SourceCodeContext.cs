/*
 * Parsing context for this language, adding typed copying on top of SourceCodeContextBase. Clone
 * creates a fresh instance and passes it, together with this instance, to the base Clone.
 */
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Common.Interface;

namespace VelroLor.Grammar.Language
{
    public class SourceCodeContext : SourceCodeContextBase
    {
        public SourceCodeContext()
            : base()
        { }

        public SourceCodeContext(IParserSettings parserSettings)
            : base(parserSettings)
        { }

        public SourceCodeContext CreateCopy()
        {
            return this.Clone() as SourceCodeContext;
        }

        public override object Clone()
        {
            var newSourceCodeContext = new SourceCodeContext();
            this.Clone(ref newSourceCodeContext, this);
            return newSourceCodeContext;
        }

        protected void Clone(ref SourceCodeContext newSourceCodeContext, SourceCodeContext originalSourceCodeContext)
        {
            // A ref argument must match the parameter type exactly, so the instance goes through a
            // base-typed local and is cast back afterwards. If the base replaces it with an object
            // of another type, the result becomes null.
            SourceCodeContextBase newSourceCodeContextBase = newSourceCodeContext;
            base.Clone(ref newSourceCodeContextBase, originalSourceCodeContext);

            newSourceCodeContext = newSourceCodeContextBase as SourceCodeContext;
        }
    }
}
