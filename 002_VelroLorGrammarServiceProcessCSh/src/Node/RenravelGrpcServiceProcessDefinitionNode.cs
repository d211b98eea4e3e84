using VelroLor.Grammar.Common.Node;
using VelroLor.Grammar.ServiceProcess.CSharp.Writer;

namespace VelroLor.Grammar.ServiceProcess.CSharp.Node
{
  public class RenravelGrpcServiceProcessDefinitionNode : ServiceProcess.Node.RenravelGrpcServiceProcessDefinitionNode
  {      
    /// <summary>
    /// Writes the gRPC service client, the Renravel client methods and the process wrapper, in that
    /// order; the output goes to files, so it returns an empty string.
    /// </summary>
    public override string GenerateSource(SourceCodeContext sourceCodeContext)
    {
      GrpcServiceClientWriter.OutputClass( sourceCodeContext, GrpcServiceProcessDeclarationNode );
      RenravelGrpcClientMethodWriter.OutputClass( sourceCodeContext, GrpcServiceProcessDeclarationNode, ServiceProcessInputsNode, ServiceProcessOutputsNode );
      // Only the input variable declarations are passed here, while the client method writer gets
      // the whole inputs node.
      RenravelGrpcServiceProcessWriter.OutputClass( sourceCodeContext, GrpcServiceProcessDeclarationNode, ServiceProcessInputsNode.VariableDeclarationsNode.VariableDeclarationNodes, ServiceProcessOutputsNode );

      return string.Empty;
    }
  }
}
