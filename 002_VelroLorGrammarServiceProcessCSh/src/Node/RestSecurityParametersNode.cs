/*
 * Overrides GenerateSource to return null, so REST security parameters add no generated C# text.
 */
using VelroLor.Grammar.ServiceProcess.Node;

namespace VelroLor.Grammar.ServiceProcess.CSharp.Node
{
  public class RestSecurityParametersNode : ServiceProcess.Node.RestSecurityParametersNode 
  {            
    public override string GenerateSource(SourceCodeContext sourceCodeContext)
    {
      return null;
    }
  }
}
