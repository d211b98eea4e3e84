/*
 * Carries view-compilation state: the current view's id, name and namespace, a library path,
 * element flags, a secure flag and a nested variable-assignment context. Clone builds a separate
 * context that copies the fields and clones the nested context. A copy can therefore change its
 * variable assignments without touching the original's.
 */
using VelroLor.Grammar.Common.CodeContext;

namespace VelroLor.Grammar.View
{
    public class SourceCodeContext : SourceCodeContextBase
    {
        public string CurrentViewId { get; set; }
        public string CurrentViewName { get; set; }
        public string ViewNamespace { get; set; }

        public string LibraryPath { get; set; }

        public bool IsContainerElement { get; set; }
        public bool IsElementPack { get; set; }

        public bool IsSecure { get; set; }

        public VariableAssignmentContext VariableAssignment { get; set; }

        /// <summary>
        /// Both constructors create a VariableAssignmentContext, so Clone can call through it
        /// without a null check.
        /// </summary>
        public SourceCodeContext()
        {
            VariableAssignment = new VariableAssignmentContext();
        }

        public SourceCodeContext(Common.Interface.IParserSettings parserSettings) : base(parserSettings)
        {
            VariableAssignment = new VariableAssignmentContext();
        }

        public SourceCodeContext CreateCopy()
        {
            return (SourceCodeContext)this.Clone();
        }

        /// <summary>
        /// The copy starts from the parameterless constructor, so no parser settings are passed in.
        /// Base-level state reaches the copy only through the base Clone step.
        /// </summary>
        public override object Clone()
        {
            var s = new SourceCodeContext();
            Clone(ref s, this);

            return s;
        }

        protected void Clone(ref SourceCodeContext newSourceCodeContext, SourceCodeContext originalSourceCodeContext)
        {
            newSourceCodeContext.CurrentViewId = originalSourceCodeContext.CurrentViewId;
            newSourceCodeContext.CurrentViewName = originalSourceCodeContext.CurrentViewName;
            newSourceCodeContext.ViewNamespace = originalSourceCodeContext.ViewNamespace;

            newSourceCodeContext.LibraryPath = originalSourceCodeContext.LibraryPath;

            newSourceCodeContext.IsContainerElement = originalSourceCodeContext.IsContainerElement;
            newSourceCodeContext.IsElementPack = originalSourceCodeContext.IsElementPack;

            newSourceCodeContext.IsSecure = originalSourceCodeContext.IsSecure;

            // The nested context is cloned rather than shared. The strings are copied by
            // reference, which is enough because strings cannot be changed in place.
            newSourceCodeContext.VariableAssignment = (VariableAssignmentContext)originalSourceCodeContext.VariableAssignment.Clone();

            // The copy is held in a base-typed local because a ref argument must match the
            // parameter type exactly. The base Clone still works on the same object.
            SourceCodeContextBase baseSourceCodeContext = newSourceCodeContext;
            base.Clone(ref baseSourceCodeContext, originalSourceCodeContext);
        }
    }
}
