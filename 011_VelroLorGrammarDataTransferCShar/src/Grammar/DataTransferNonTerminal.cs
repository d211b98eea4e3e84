/*
 * Builds the C#-targeted set of grammar nonterminals for the data transfer language. The
 * constructor creates each Irony NonTerminal with its rule name. For every rule except the body
 * line, it also gives the C# node class that Irony instantiates as the AST node for that rule.
 * DataTransferParser passes this class as a type argument to DataTransferGrammar, so parsing a
 * file yields these C# node subclasses, whose GenerateSource overrides produce the emitted C#
 * text.
 */
using Irony.Parsing;
using VelroLor.Grammar.DataTransfer.CSharp.Node;
using DataTransferNonTerminalBase = VelroLor.Grammar.DataTransfer.Grammar.DataTransferNonTerminal;

namespace VelroLor.Grammar.DataTransfer.CSharp.Grammar
{
    public class DataTransferNonTerminal : DataTransferNonTerminalBase
    {
        public DataTransferNonTerminal()
        : base(false)
        {
            DataTransferDefinition = new NonTerminal("data_transfer_definition", typeof(DataTransferDefinitionNode));
	        RestServiceDataTransferDeclaration = new NonTerminal("rest_service_data_transfer_declaration", typeof(RestServiceDataTransferDeclarationNode));
	        SoapServiceDataTransferDeclaration = new NonTerminal("soap_service_data_transfer_declaration", typeof(SoapServiceDataTransferDeclarationNode));
	        GrpcServiceDataTransferDeclaration = new NonTerminal("grpc_service_data_transfer_declaration", typeof(GrpcServiceDataTransferDeclarationNode));
	        ExternalProcessDataTransferDeclaration = new NonTerminal("external_process_data_transfer_declaration", typeof(ExternalProcessDataTransferDeclarationNode));

	        DataTransferBody = new NonTerminal("data_transfer_body", typeof(DataTransferBodyNode));
	        // Unlike every other rule here, the body line gets no node type, so no C# node class
	        // is bound to it.
	        DataTransferBodyLine = new NonTerminal("data_transfer_body_line");

	        UsesStatement = new NonTerminal("uses_statement", typeof(UsesStatementNode));

	        ProcessMap = new NonTerminal("process_map", typeof(ProcessMapNode));
	        BaseProcessMap = new NonTerminal("base_process_map", typeof(BaseProcessMapNode));
	        DerivedProcessMap = new NonTerminal("derived_process_map", typeof(DerivedProcessMapNode));

	        VariableAssignment = new NonTerminal("variable_assignment", typeof(VariableAssignmentNode));
	        VariableDeclaration = new NonTerminal("variable_declaration", typeof(VariableDeclarationNode));

	        GenericListDeclaration = new NonTerminal("generic_list_declaration", typeof(GenericListDeclarationNode));
	        GenericListType = new NonTerminal("generic_list_type", typeof(GenericListTypeNode));

	        QualifiedName = new NonTerminal("qualified_name", typeof(QualifiedNameNode));
	        QualifiedNameSegments = new NonTerminal("qualified_name_segments", typeof(QualifiedNameSegmentsNode));
	        QualifiedNameSegment = new NonTerminal("qualified_name_segment", typeof(QualifiedNameSegmentNode));
        }
    }
}
