/*
 * Generates the C# output for a REST data-transfer process definition. It works by handing the
 * node to writer classes rather than building a string itself. The process class is always
 * written. gRPC service classes and a REST controller are added only when the matching endpoint
 * node reports that it is a service endpoint.
 */
using System;
using System.Runtime.InteropServices;
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Process.CSharp.Writer;

namespace VelroLor.Grammar.Process.CSharp.Node {

  [Guid( "4EF84300-81A3-449F-9934-5D5F8702DD46" )]
  public class RestDataTransferProcessDefinitionNode : VelroLor.Grammar.Process.Node.RestDataTransferProcessDefinitionNode {

    public override string GenerateSource( SourceCodeContext sourceCodeContext ) {
      // Set ProcessName, this gets put into the SourceCodeContextBase
      // and is used when doing Method Source Replacements inside of Processes.
      sourceCodeContext.ProcessName = ProcessDeclarationNode.ProcessQualifiedNameNode.ProcessSpecificName;

      // ProcessName is assigned above before any writer runs, so every writer receives a context
      // that already carries the name.
      RestDataTransferProcessWriter.OutputProcessClass( sourceCodeContext, this );

      // A gRPC endpoint needs three classes: the service, its contract, and a service process
      // class built from the inputs and outputs nodes.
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

      // All output has gone through the writers, so the returned text is empty.
      return string.Empty;

    }

  }

}
