namespace VelroLor.Grammar.DataTransfer
{
    using Common.CodeContext;
    using Common.Interface;

    /// <summary>
    /// Defines the base source code context.
    /// </summary>
    public class SourceCodeContext : SourceCodeContextBase
    {
        /// <summary>
        /// Intialize namespace with default values.
        /// </summary>
        public SourceCodeContext()
            : base()
        {
        }

        /// <summary>
        /// Initialize namespace with parser settings.
        /// </summary>
        /// <param name="parserSettings"></param>
        public SourceCodeContext(IParserSettings parserSettings)
            : base(parserSettings)
        {
        }

        /// <summary>
        /// Copy method that will create a brand new copy of itself.
        /// </summary>
        /// <returns></returns>
        public SourceCodeContext CreateCopy()
        {
            // The as-cast yields null rather than throwing if Clone ever returns a type that is
            // not a SourceCodeContext.
            return Clone() as SourceCodeContext;
        }

        /// <summary>
        /// Clone method used by the interface.
        /// Here we are going to use the overloaded clone
        /// method that passes a source code context.
        /// </summary>
        /// <returns></returns>
        public override object Clone()
        {
            // A fresh default instance is filled in place by the protected Clone, so a subclass
            // can reuse the same copy path for its own fields.
            var tempSourceCodeContext = new SourceCodeContext();
            // The new instance is passed by ref first and the source second; swapping them would
            // copy the empty defaults over this object.
            Clone(ref tempSourceCodeContext, this);
            return tempSourceCodeContext;
        }

        /// <summary>
        /// Clone method used for all cloning the values and triggering up the inheritance
        /// chain of the source code context.
        /// </summary>
        /// <param name="newSourceCodeContext"></param>
        /// <param name="originalSourceCodeContext"></param>
        protected void Clone(ref SourceCodeContext newSourceCodeContext,
            SourceCodeContext originalSourceCodeContext)
        {
            // We want to call our parent's Clone method to clone all of our parent's properties.
            // In other words, we want to clone ourselves from the bottom up of our inheritance tree.
            var tempSourceCodeContextBase = newSourceCodeContext as SourceCodeContextBase;
            // Copying runs up the inheritance chain, so the base class copies its own properties;
            // any field added in this class would need copying here as well.
            base.Clone(ref tempSourceCodeContextBase, originalSourceCodeContext);
        }
    }
}
