/*
 * Turns a parsed process definition into C#. It first records the process name on the shared
 * context, then hands the definition's parts to writer classes. The process class is always
 * written, gRPC service classes are added when the gRPC endpoint is flagged, and REST controller
 * classes are added when the REST endpoint is flagged.
 */
using VelroLor.Grammar.Process.CSharp.Writer;
using VelroLor.Grammar.Process.Node;
using VelroLor.Grammar.Common.CodeContext;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class ProcessDefinitionNode : VelroLor.Grammar.Process.Node.ProcessDefinitionNode
    {
        public override string GenerateSource( SourceCodeContext sourceCodeContext )
        {
            // This must run before any generation call, because ProcessOutputsNode and
            // RedoProcessDeclarationNode read ProcessName from the context to build class names.
            sourceCodeContext.ProcessName = this.ProcessDeclarationNode.ProcessQualifiedNameNode.ProcessSpecificName;
            
            // Generate the process class
            ProcessWriter.OutputProcessClass( sourceCodeContext, this );

            // Generate the gRPC classes for the process
            if ( this.GrpcServiceEndpointNode.IsServiceEndpoint )
            {
                GrpcServiceWriter.OutputClass( sourceCodeContext, this.ProcessDeclarationNode, this.GrpcServiceEndpointNode );
                GrpcServiceContractWriter.OutputClass( sourceCodeContext, this.ProcessDeclarationNode );
                ServiceProcessWriter.OutputClass( sourceCodeContext, this.ProcessDeclarationNode, this.ProcessInputsNode, this.ProcessOutputsNode );
            }

            // Generate the REST classes for the process
            if ( this.RestServiceEndpointNode.IsServiceEndpoint )
            {
                RestServiceControllerWriter.OutputClass( sourceCodeContext, this.ProcessDeclarationNode, this.RestServiceEndpointNode, this.ProcessInputsNode, this.ProcessOutputsNode );
                ServiceProcessWriter.OutputClass( sourceCodeContext, this.ProcessDeclarationNode, this.ProcessInputsNode, this.ProcessOutputsNode );
            }

            // Nothing is returned here; all code for this node is produced through the writer
            // calls above.
            return string.Empty;     
        }

    }
}
