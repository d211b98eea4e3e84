/*
 * Picks which kind of process definition the parsed root holds and returns the C# generated for
 * it. The eleven definition nodes are tested for null in a fixed order, and the first one found
 * produces the whole result. If more than one were set, only the earliest in this order is
 * generated. When none is set, the result is an empty string.
 */
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Process.Node;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class ProcessRootNode : VelroLor.Grammar.Process.Node.ProcessRootNode
    {
        public override string GenerateSource( SourceCodeContext sourceCodeContext )
        {
            if ( this.ProcessDefinitionNode != null )
            {
                // The plain process definition writes its code through writer classes and returns
                // an empty string, so this branch yields an empty result even though code was
                // produced.
                return this.ProcessDefinitionNode.GenerateSource( sourceCodeContext );
            }
            if ( this.RestDataTransferProcessDefinitionNode != null )
            {
                return this.RestDataTransferProcessDefinitionNode.GenerateSource( sourceCodeContext );
            }
            if ( this.SoapDataTransferProcessDefinitionNode != null )
            {
                return this.SoapDataTransferProcessDefinitionNode.GenerateSource( sourceCodeContext );
            }
            if ( this.GrpcDataTransferProcessDefinitionNode != null )
            {
                return this.GrpcDataTransferProcessDefinitionNode.GenerateSource( sourceCodeContext );
            }
            if ( this.ViewProcessDefinitionNode != null )
            {
                return this.ViewProcessDefinitionNode.GenerateSource( sourceCodeContext );
            }
            if ( this.DerivedProcessDefinitionNode != null )
            {
                return this.DerivedProcessDefinitionNode.GenerateSource( sourceCodeContext );
            }
            if ( this.DerivedRestDataTransferProcessDefinitionNode != null )
            {
                return this.DerivedRestDataTransferProcessDefinitionNode.GenerateSource( sourceCodeContext );
            }
            if ( this.DerivedSoapDataTransferProcessDefinitionNode != null )
            {
                return this.DerivedSoapDataTransferProcessDefinitionNode.GenerateSource( sourceCodeContext );
            }
            if ( this.DerivedGrpcDataTransferProcessDefinitionNode != null )
            {
                return this.DerivedGrpcDataTransferProcessDefinitionNode.GenerateSource( sourceCodeContext );
            }
            if ( this.ExternalDataTransferProcessDefinitionNode != null )
            {
                return this.ExternalDataTransferProcessDefinitionNode.GenerateSource( sourceCodeContext );
            }
            if ( this.DerivedExternalDataTransferProcessDefinitionNode != null )
            {
                return this.DerivedExternalDataTransferProcessDefinitionNode.GenerateSource( sourceCodeContext );
            }
            // This is reached only when all eleven definition nodes are null.
            return string.Empty;
        }
    }
}
