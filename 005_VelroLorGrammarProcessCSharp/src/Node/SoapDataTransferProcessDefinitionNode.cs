/*
 * Generates a SOAP data-transfer process definition through writers. It sets the process name,
 * writes the process class with the SOAP writer, then adds gRPC service classes and a REST
 * controller when the matching endpoint nodes report a service endpoint.
 */
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Process.CSharp.Writer;

namespace VelroLor.Grammar.Process.CSharp.Node {
  public class SoapDataTransferProcessDefinitionNode : VelroLor.Grammar.Process.Node.SoapDataTransferProcessDefinitionNode {
    public override string GenerateSource( SourceCodeContext sourceCodeContext ) {
      // Set ProcessName, this gets put into the SourceCodeContextBase
      // and is used when doing Method Source Replacements inside of Processes.
      sourceCodeContext.ProcessName = ProcessDeclarationNode.ProcessQualifiedNameNode.ProcessSpecificName;

      // ProcessName is assigned before this call, so every writer receives the context with the
      // name already set.
      SoapDataTransferProcessWriter.OutputProcessClass( sourceCodeContext, this );

      if ( GrpcServiceEndpointNode.IsServiceEndpoint ) {

        GrpcServiceWriter.OutputClass( sourceCodeContext, ProcessDeclarationNode, GrpcServiceEndpointNode );

        GrpcServiceContractWriter.OutputClass( sourceCodeContext, ProcessDeclarationNode );

        ServiceProcessWriter.OutputClass( sourceCodeContext, ProcessDeclarationNode, ProcessInputsNode, ProcessOutputsNode );

      }

      // This check is independent of the gRPC one, so a process can get both kinds of endpoint
      // output.
      if ( RestServiceEndpointNode.IsServiceEndpoint ) {

        RestServiceControllerWriter.OutputClass( sourceCodeContext, ProcessDeclarationNode, RestServiceEndpointNode, ProcessInputsNode, ProcessOutputsNode );

        ServiceProcessWriter.OutputClass( sourceCodeContext, ProcessDeclarationNode, ProcessInputsNode, ProcessOutputsNode );

      }

      // All output has gone through the writers, so nothing is returned.
      return string.Empty;

    }

  }

}
