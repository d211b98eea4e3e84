/*
 * Base for parse nodes that declare a variable in generated code. Derived classes write the
 * declaration, its initializer and the security code to a TextWriter, using the name, type and
 * view identifier held here.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Parsing;
using System.IO;

namespace VelroLor.Grammar.View.Node
{
    public abstract class VariableDeclarationAstNode : AstNodeBase<SourceCodeContext>
    {
        public abstract void WriteVariableDeclaration(SourceCodeContext sourceCodeContext, TextWriter textWriter);
        public abstract void WriteVariableInitializer(SourceCodeContext sourceCodeContext, TextWriter textWriter);

        /// <summary>
        /// Only the security writer takes the extra groupBaseClassName argument; the other two
        /// writers get just the context and the writer.
        /// </summary>
        public abstract void WriteApplySecurity(SourceCodeContext sourceCodeContext, TextWriter textWriter, string groupBaseClassName);

        public string VariableName { get; set; }
        public string VariableType { get; set; }
        public ViewIdentifierNode ViewIdentifierNode { get; set; }

    }
}
