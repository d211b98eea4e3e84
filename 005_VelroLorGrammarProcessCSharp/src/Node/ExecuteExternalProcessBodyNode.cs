/*
 * Emits no C# for an external process body; GenerateSource returns null, not an empty string.
 */
using VelroLor.Grammar.Common.CodeContext;

namespace VelroLor.Grammar.Process.CSharp.Node {

    public class ExecuteExternalProcessBodyNode : Process.Node.ExecuteExternalProcessBodyNode {

        public override string GenerateSource( SourceCodeContext sourceCodeContext ) {
            return null;
        }
    }
}
