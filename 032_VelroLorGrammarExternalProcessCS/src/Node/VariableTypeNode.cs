/*
 * A C# variable-type node that emits no text itself. It answers type questions by passing its
 * VariableType string to SyntaxReplacer: IsComplexType asks IsAComplexRenravelType, and
 * ConvertVariableType returns PerformKeywordReplacements' result.
 */
namespace VelroLor.Grammar.ExternalProcess.CSharp.Node
{
    public class VariableTypeNode : VelroLor.Grammar.ExternalProcess.Node.VariableTypeNode
    {
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            return null;
        }

        public override bool IsComplexType()
        {
            return SyntaxReplacer.IsAComplexRenravelType(VariableType);
        }

        public override string ConvertVariableType()
        {
            return SyntaxReplacer.PerformKeywordReplacements(VariableType);
        }
    }
}
