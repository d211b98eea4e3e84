using VelroLor.Grammar.Common.Node;
using VelroLor.Grammar.ServiceProcess.CSharp.Writer;
using VelroLor.Grammar.ServiceProcess.Node;

namespace VelroLor.Grammar.ServiceProcess.CSharp.Node
{
  public class RenravelRestServiceProcessDefinitionNode : ServiceProcess.Node.RenravelRestServiceProcessDefinitionNode
  {      
    public override string GenerateSource(SourceCodeContext sourceCodeContext)
    {
      // Writes the REST service client, the Renravel client methods and the process wrapper; REST
      // inputs expose VariableDeclarationNodes directly, with no VariableDeclarationsNode level.
      RestServiceClientWriter.OutputClass( sourceCodeContext, RestServiceProcessDeclarationNode );
      RenravelRestClientMethodWriter.OutputClass( sourceCodeContext, RestServiceProcessDeclarationNode, RestServiceProcessInputsNode, ServiceProcessOutputsNode );
      RenravelRestServiceProcessWriter.OutputClass( sourceCodeContext, RestServiceProcessDeclarationNode, RestServiceProcessInputsNode.VariableDeclarationNodes, ServiceProcessOutputsNode );

      return string.Empty;
    }
  }
}
