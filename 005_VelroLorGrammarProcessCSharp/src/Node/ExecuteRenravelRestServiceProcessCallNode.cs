using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Process.CSharp.Writer;

namespace VelroLor.Grammar.Process.CSharp.Node {

    public class ExecuteRenravelRestServiceProcessCallNode : VelroLor.Grammar.Process.Node.ExecuteRenravelRestServiceProcessCallNode {

        /// <summary>
        /// Generation is shared with the other Renravel service calls through one writer.
        /// </summary>
        public override string GenerateSource( SourceCodeContext sourceCodeContext ) {
            return ExecuteRenravelServiceProcessCallWriter.GenerateSource( sourceCodeContext, this );
        }
    }
}
