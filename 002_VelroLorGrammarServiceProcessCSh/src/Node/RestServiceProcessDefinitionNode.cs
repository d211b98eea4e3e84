/*
 * Emits a REST service process through three writers in turn. Unlike the SOAP and gRPC
 * definitions, the client-method writer also receives RestSecurityParametersNode.
 */
using VelroLor.Grammar.Common.Node;
using VelroLor.Grammar.ServiceProcess.CSharp.Writer;

namespace VelroLor.Grammar.ServiceProcess.CSharp.Node
{
  public class RestServiceProcessDefinitionNode : ServiceProcess.Node.RestServiceProcessDefinitionNode
  {      
    public override string GenerateSource(SourceCodeContext sourceCodeContext)
    {
      RestServiceClientWriter.OutputClass( sourceCodeContext, RestServiceProcessDeclarationNode );
      RestClientMethodWriter.OutputClass( sourceCodeContext, RestServiceProcessDeclarationNode, RestServiceProcessInputsNode, ServiceProcessOutputsNode, RestSecurityParametersNode );
      // REST inputs hold VariableDeclarationNodes directly, with no VariableDeclarationsNode level
      // in between.
      RestServiceProcessWriter.OutputClass( sourceCodeContext, RestServiceProcessDeclarationNode, RestServiceProcessInputsNode.VariableDeclarationNodes, ServiceProcessOutputsNode );

      return string.Empty;
    }
  }
}
