using VelroLor.Grammar.Common.CodeContext;

namespace VelroLor.Grammar.Common.Generator
{
    /// <summary>
    /// Represents a base class for a generator
    /// </summary>
    public abstract class GeneratorBase<TSourceCodeContext> where TSourceCodeContext : SourceCodeContextBase
    {
        /// <summary>
        /// Genrates the source code for the passed in AST node type being a base class
        /// </summary>
        /// <param name="sourceCodeContext">The source code context to use in generation</param>
        /// <param name="astNodeBase">The AST node base class</param>
        /// <returns>The string representing the generated source code</returns>
        public abstract string GenerateSource(TSourceCodeContext sourceCodeContext, object astNodeBase);
    }
}
