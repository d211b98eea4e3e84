/*
 * Generates a view process through writer calls and always returns an empty string. It first
 * stores the process-specific name in the passed context, not a copy, so every writer call below
 * sees it. The process class is always written. Service classes are added for each endpoint
 * flagged as a service endpoint.
 */
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Process.CSharp.Writer;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class ViewProcessDefinitionNode : Process.Node.ViewProcessDefinitionNode
    {
        public override string GenerateSource( SourceCodeContext sourceCodeContext )
        {
            // Must run before the writer calls, which receive this same context.
            sourceCodeContext.ProcessName = ViewProcessDeclarationNode.ProcessQualifiedNameNode.ProcessSpecificName;

            ViewProcessWriter.OutputProcessClass( sourceCodeContext, ViewProcessDeclarationNode, ProcessInputsNode, ProcessOutputsNode );

            if ( GrpcServiceEndpointNode.IsServiceEndpoint == true )
            {
                GrpcServiceWriter.OutputClass(sourceCodeContext, ViewProcessDeclarationNode, GrpcServiceEndpointNode);                
                GrpcServiceContractWriter.OutputClass(sourceCodeContext, ViewProcessDeclarationNode );
                // ServiceProcessWriter runs once for each enabled endpoint kind, so it is called
                // twice when both gRPC and REST are enabled.
                ServiceProcessWriter.OutputClass( sourceCodeContext, ViewProcessDeclarationNode, ProcessInputsNode, ProcessOutputsNode );
            }

            if ( RestServiceEndpointNode.IsServiceEndpoint == true )
            {
                RestServiceControllerWriter.OutputClass( sourceCodeContext, ViewProcessDeclarationNode, RestServiceEndpointNode, base.ProcessInputsNode, base.ProcessOutputsNode );
                ServiceProcessWriter.OutputClass( sourceCodeContext, ViewProcessDeclarationNode, ProcessInputsNode, ProcessOutputsNode );
            }

            return string.Empty;
        }
    }
}
