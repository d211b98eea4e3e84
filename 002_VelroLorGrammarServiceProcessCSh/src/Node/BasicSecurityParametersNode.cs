/*
 * Overrides GenerateSource to return null, so basic security parameters contribute no generated C#
 * text.
 */
using VelroLor.Grammar.ServiceProcess.Node;

namespace VelroLor.Grammar.ServiceProcess.CSharp.Node
{
  public class BasicSecurityParametersNode : ServiceProcess.Node.BasicSecurityParametersNode 
  {            
    public override string GenerateSource(SourceCodeContext sourceCodeContext)
    {
      return null;
    }
  }
}
