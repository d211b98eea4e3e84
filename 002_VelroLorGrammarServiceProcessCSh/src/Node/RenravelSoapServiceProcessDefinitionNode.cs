using VelroLor.Grammar.Common.Node;
using VelroLor.Grammar.ServiceProcess.CSharp.Writer;

namespace VelroLor.Grammar.ServiceProcess.CSharp.Node
{
  public class RenravelSoapServiceProcessDefinitionNode : ServiceProcess.Node.RenravelSoapServiceProcessDefinitionNode
  {      
    public override string GenerateSource(SourceCodeContext sourceCodeContext)
    {
      // Writes the SOAP service client, the Renravel client methods and the process wrapper; the
      // output goes to files, so the returned string is empty.
      SoapServiceClientWriter.OutputClass( sourceCodeContext, SoapServiceProcessDeclarationNode );
      RenravelSoapClientMethodWriter.OutputClass( sourceCodeContext, SoapServiceProcessDeclarationNode, ServiceProcessInputsNode, ServiceProcessOutputsNode );
      RenravelSoapServiceProcessWriter.OutputClass( sourceCodeContext, SoapServiceProcessDeclarationNode, ServiceProcessInputsNode.VariableDeclarationsNode.VariableDeclarationNodes, ServiceProcessOutputsNode );

      return string.Empty;
    }
  }
}
