/*
 * Generates a plain derived process. It stores the process name on the shared context, writes the
 * class through DerivedProcessWriter, and then emits gRPC and/or REST service layers when their
 * endpoint nodes are flagged. All writers share one context, so the name is assigned before any of
 * them run. The caller receives an empty string.
 */
using VelroLor.Grammar.Common.Node;
using VelroLor.Grammar.Process.CSharp.Writer;


namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class DerivedProcessDefinitionNode : Process.Node.DerivedProcessDefinitionNode
    {
        public override string GenerateSource( SourceCodeContext sourceCodeContext )
        {
            // The writers receive this context, so the name must be set first.
            sourceCodeContext.ProcessName = DerivedProcessDeclarationNode.ProcessQualifiedNameNode.ProcessSpecificName;

            DerivedProcessWriter.OutputProcessClass( sourceCodeContext, DerivedProcessDeclarationNode, ProcessInputsNode, ProcessOutputsNode );

            // Expose a service endpoint, if that was specified
            if ( GrpcServiceEndpointNode.IsServiceEndpoint )
            {
                // gRPC exposure emits the service class, its contract and the service process
                // class. Only the service class receives the endpoint node.
                GrpcServiceWriter.OutputClass( sourceCodeContext, DerivedProcessDeclarationNode, GrpcServiceEndpointNode );
                GrpcServiceContractWriter.OutputClass( sourceCodeContext, DerivedProcessDeclarationNode );
                ServiceProcessWriter.OutputClass( sourceCodeContext, DerivedProcessDeclarationNode, ProcessInputsNode, ProcessOutputsNode );
            }

            // Expose a service endpoint, if that was specified
            if ( RestServiceEndpointNode.IsServiceEndpoint )
            {
                RestServiceControllerWriter.OutputClass( sourceCodeContext, DerivedProcessDeclarationNode, RestServiceEndpointNode, ProcessInputsNode, ProcessOutputsNode );
                // The gRPC branch makes this same call, so with both endpoints flagged the service
                // process class is written twice.
                ServiceProcessWriter.OutputClass( sourceCodeContext, DerivedProcessDeclarationNode, ProcessInputsNode, ProcessOutputsNode );
            }

            // An empty string is returned, and no generated text is passed back.
            return string.Empty;
        }
    }
}
