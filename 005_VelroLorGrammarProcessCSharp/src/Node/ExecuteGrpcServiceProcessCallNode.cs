/*
 * Hands all generation to the shared service call writer, passing this node and its gRPC service
 * reference qualified name.
 */
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Process.CSharp.Writer;

namespace VelroLor.Grammar.Process.CSharp.Node {

    public class ExecuteGrpcServiceProcessCallNode : VelroLor.Grammar.Process.Node.ExecuteGrpcServiceProcessCallNode {

        public override string GenerateSource( SourceCodeContext sourceCodeContext ) {
            return ExecuteServiceProcessCallWriter.GenerateSource( sourceCodeContext, this, QualifiedNameNode.GrpcServiceReferenceQualifiedName );
        }
    }
}
