/*
 * Renders one uses statement as an indented C# using-alias directive.
 */
namespace VelroLor.Grammar.ExternalProcess.CSharp.Node
{
    public class UsesStatementNode : VelroLor.Grammar.ExternalProcess.Node.UsesStatementNode
    {
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            var output = new System.IO.StringWriter();

            // Write adds no newline, so the caller must separate lines. For example, indentation
            // 4, Name Map and qualified name Lib.Map give "    using Map = Lib.Map;".
            // UsesStatementType picks which qualified form is used.
            output.Write($"{"".PadLeft(sourceCodeContext.CurrentIndentationAmount)}using {QualifiedNameNode.Name} = {QualifiedNameNode.GetTypeSpecificQualifiedName(UsesStatementType)};");

            return output.ToString();
        }
    }
}
