/*
 * Extends the base code context with four display-wide settings: path prefix, default locale,
 * default theme and print theme. Clone creates a new instance, copies these four strings, then
 * passes the same object to the base Clone for the base state. CreateCopy wraps this, so callers
 * get a separate context they can change without touching the original.
 */
using VelroLor.Grammar.Common.CodeContext;

namespace VelroLor.Grammar.Display
{
    public class SourceCodeContext : SourceCodeContextBase
    {
        public string PathPrefix { get; set; }
        public string DefaultLocale { get; set; }
        public string DefaultTheme { get; set; }
        public string PrintTheme { get; set; }

        /// <summary>
        /// Parameterless constructor needed for CreateCopy
        /// </summary>
        public SourceCodeContext() { ; }

        public SourceCodeContext(Common.Interface.IParserSettings parserSettings) : base(parserSettings)
        {
            ;
        }

        /// <summary>
        /// Spares callers the cast from the object that Clone returns.
        /// </summary>
        public SourceCodeContext CreateCopy()
        {
            return (SourceCodeContext) Clone();
        }

        public override object Clone()
        {
            var newSourceCodeContext = new SourceCodeContext();
            Clone(ref newSourceCodeContext, this);
            return newSourceCodeContext;
        }

        /// <summary>
        /// The target is passed by ref, but only its properties are set here; the reference itself
        /// is never replaced.
        /// </summary>
        protected void Clone(ref SourceCodeContext newSourceCodeContext, SourceCodeContext originalSourceCodeContext)
        {
            newSourceCodeContext.PathPrefix = originalSourceCodeContext.PathPrefix;
            newSourceCodeContext.DefaultLocale = originalSourceCodeContext.DefaultLocale;
            newSourceCodeContext.DefaultTheme = originalSourceCodeContext.DefaultTheme;
            newSourceCodeContext.PrintTheme = originalSourceCodeContext.PrintTheme;

            // The base overload's ref parameter is typed SourceCodeContextBase, and C# won't pass
            // a ref to a derived-type variable there, so this local points at the same object
            // instead.
            SourceCodeContextBase sourceCodeContextBase = newSourceCodeContext;
            base.Clone(ref sourceCodeContextBase, originalSourceCodeContext);
        }        
    }
}
