using VelroLor.Grammar.Common.Grammar;

namespace VelroLor.Grammar.DataTransfer.Grammar
{
    /// <summary>
    /// Contains constants representing the names of the non-terminals in the <see cref="DataTransferGrammar{TNonTerminal,TTerminal}"/>.
    /// </summary>
    public class NonTerminalName : NonTerminalNameBase
    {
        /// <summary>
        /// "base_process_map".
        /// </summary>
        public const string BaseProcessMap = "base_process_map";

        /// <summary>
        /// "data_transfer_body".
        /// </summary>
        public const string DataTransferBody = "data_transfer_body";

        /// <summary>
        /// "data_transfer_body_line".
        /// </summary>
        public const string DataTransferBodyLine = "data_transfer_body_line";

        /// <summary>
        /// "data_transfer_definition".
        /// </summary>
        public const string DataTransferDefinition = "data_transfer_definition";

        /// <summary>
        /// "derived_process_map".
        /// </summary>
        public const string DerivedProcessMap = "derived_process_map";

        /// <summary>
        /// "external_process_data_transfer_declaration".
        /// </summary>
        public const string ExternalProcessDataTransferDeclaration = "external_process_data_transfer_declaration";
        
        /// <summary>
        /// "generic_list_declaration".
        /// </summary>
        public const string GenericListDeclaration = "generic_list_declaration";

        /// <summary>
        /// "generic_list_type".
        /// </summary>
        public const string GenericListType = "generic_list_type";

        /// <summary>
        /// "process_map".
        /// </summary>
        public const string ProcessMap = "process_map";

        /// <summary>
        /// "rest_service_data_transfer_declaration".
        /// </summary>
        public const string RestServiceDataTransferDeclaration = "rest_service_data_transfer_declaration";

        /// <summary>
        /// "soap_service_data_transfer_declaration".
        /// </summary>
        public const string SoapServiceDataTransferDeclaration = "soap_service_data_transfer_declaration";

        /// <summary>
        /// "grpc_service_data_transfer_declaration".
        /// </summary>
        public const string GrpcServiceDataTransferDeclaration = "grpc_service_data_transfer_declaration";

        /// <summary>
        /// "uses_statement".
        /// </summary>
        public const string UsesStatement = "uses_statement";

        /// <summary>
        /// "variable_assignment".
        /// </summary>
        public const string VariableAssignment = "variable_assignment";

        /// <summary>
        /// "variable_declaration".
        /// </summary>
        public const string VariableDeclaration = "variable_declaration";
    }
}
