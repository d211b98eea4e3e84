/*
 * Emits a gRPC service process through three writers in turn: the service client from the
 * declaration, the client methods from declaration, inputs and outputs, and then the process class
 * from the declaration, the input variable list and the outputs.
 */
using VelroLor.Grammar.Common.Node;
using VelroLor.Grammar.ServiceProcess.CSharp.Writer;

namespace VelroLor.Grammar.ServiceProcess.CSharp.Node
{
  public class GrpcServiceProcessDefinitionNode : ServiceProcess.Node.GrpcServiceProcessDefinitionNode
  {      
    public override string GenerateSource(SourceCodeContext sourceCodeContext)
    {
      GrpcServiceClientWriter.OutputClass( sourceCodeContext, GrpcServiceProcessDeclarationNode );
      GrpcClientMethodWriter.OutputClass( sourceCodeContext, GrpcServiceProcessDeclarationNode, ServiceProcessInputsNode, ServiceProcessOutputsNode );
      GrpcServiceProcessWriter.OutputClass( sourceCodeContext, GrpcServiceProcessDeclarationNode, ServiceProcessInputsNode.VariableDeclarationsNode.VariableDeclarationNodes, ServiceProcessOutputsNode );

      // Returns empty text whatever the writers produced.
      return string.Empty;
    }
  }
}
