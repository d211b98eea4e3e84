/*
 * Emits a SOAP service process through three writers in turn: the service client, then the client
 * methods from inputs and outputs, then the process class from the input variable list and the
 * outputs.
 */
using VelroLor.Grammar.Common.Node;
using VelroLor.Grammar.ServiceProcess.CSharp.Writer;

namespace VelroLor.Grammar.ServiceProcess.CSharp.Node
{
  public class SoapServiceProcessDefinitionNode : ServiceProcess.Node.SoapServiceProcessDefinitionNode
  {      
    public override string GenerateSource(SourceCodeContext sourceCodeContext)
    {
      SoapServiceClientWriter.OutputClass( sourceCodeContext, SoapServiceProcessDeclarationNode );
      SoapClientMethodWriter.OutputClass( sourceCodeContext, SoapServiceProcessDeclarationNode, ServiceProcessInputsNode, ServiceProcessOutputsNode );
      SoapServiceProcessWriter.OutputClass( sourceCodeContext, SoapServiceProcessDeclarationNode, ServiceProcessInputsNode.VariableDeclarationsNode.VariableDeclarationNodes, ServiceProcessOutputsNode );

      // Returns empty text whatever the writers produced.
      return string.Empty;
    }
  }
}
