using VelroLor.Grammar.Common.Node;

namespace VelroLor.Grammar.ServiceProcess.CSharp.Node
{
  public class ServiceProcessRootNode : ServiceProcess.Node.ServiceProcessRootNode
  {          
    /// <summary>
    /// Generates every definition kind that is present, in a fixed order: SOAP, Renravel SOAP,
    /// Renravel REST, REST, Renravel gRPC, gRPC. Each one writes its own files, so the returned
    /// string is always empty.
    /// </summary>
    public override string GenerateSource(SourceCodeContext sourceCodeContext)
    {
      if ( SoapServiceProcessDefinitionNode is not null )
        SoapServiceProcessDefinitionNode.GenerateSource( sourceCodeContext );

      if ( RenravelSoapServiceProcessDefinitionNode is not null )
        RenravelSoapServiceProcessDefinitionNode.GenerateSource( sourceCodeContext );

      if ( RenravelRestServiceProcessDefinitionNode is not null )
        RenravelRestServiceProcessDefinitionNode.GenerateSource( sourceCodeContext );

      if ( RestServiceProcessDefinitionNode is not null )
        RestServiceProcessDefinitionNode.GenerateSource( sourceCodeContext );

      if ( RenravelGrpcServiceProcessDefinitionNode is not null )
        RenravelGrpcServiceProcessDefinitionNode.GenerateSource( sourceCodeContext );

      if ( GrpcServiceProcessDefinitionNode is not null )
        GrpcServiceProcessDefinitionNode.GenerateSource( sourceCodeContext );

      return string.Empty;
    }
  }
}
