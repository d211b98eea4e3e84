/*
 * Declares the rule names for the service-process grammar as string constants, on top of
 * NonTerminalNameBase. Many constants share one value, so several names resolve to a single rule:
 * the Renravel and plain SOAP, REST and gRPC definitions each keep distinct values, but their
 * declarations, most inputs and all outputs collapse onto shared strings. Because these are const
 * fields, their values are compiled into any assembly that uses them, so a changed value only
 * reaches a caller once that caller is rebuilt.
 */
using VelroLor.Grammar.Common.Grammar;

namespace VelroLor.Grammar.ServiceProcess.Grammar
{
    public class NonTerminalName : NonTerminalNameBase
    {
        /// <summary>
        /// Name of the top rule under which every service-process definition below sits.
        /// </summary>
        public const string ServiceProcessRoot = "service_process_root";
        /// <summary>
        /// Unlike the declaration, input and output constants, each Renravel definition differs
        /// from its plain counterpart, e.g. "renravel_soap_service_process_definition" against
        /// "soap_service_process_definition".
        /// </summary>
        public const string RenravelSoapServiceProcessDefinition = "renravel_soap_service_process_definition";
        public const string SoapServiceProcessDefinition = "soap_service_process_definition";
        public const string RenravelRestServiceProcessDefinition = "renravel_rest_service_process_definition";
        public const string RestServiceProcessDefinition = "rest_service_process_definition";
        public const string RenravelGrpcServiceProcessDefinition = "renravel_grpc_service_process_definition";
        public const string GrpcServiceProcessDefinition = "grpc_service_process_definition";

        /// <summary>
        /// The Renravel and plain declaration constants have equal values, so each pair names a
        /// single rule.
        /// </summary>
        public const string RenravelSoapServiceProcessDeclaration = "service_soap_process_declaration";
        public const string SoapServiceProcessDeclaration = "service_soap_process_declaration";
        public const string RenravelRestServiceProcessDeclaration = "service_rest_process_declaration";
        public const string RestServiceProcessDeclaration  = "service_rest_process_declaration";
        public const string RenravelGrpcServiceProcessDeclaration = "service_grpc_process_declaration";
        public const string GrpcServiceProcessDeclaration = "service_grpc_process_declaration";

        /// <summary>
        /// SOAP and gRPC inputs, Renravel or plain, all share "service_process_inputs"; only the
        /// REST pair uses "rest_service_process_inputs".
        /// </summary>
        public const string RenravelSoapServiceProcessInputs = "service_process_inputs";
        public const string SoapServiceProcessInputs = "service_process_inputs";
        public const string RenravelRestServiceProcessInputs = "rest_service_process_inputs";
        public const string RestServiceProcessInputs = "rest_service_process_inputs";
        public const string RenravelGrpcServiceProcessInputs = "service_process_inputs";
        public const string GrpcServiceProcessInputs = "service_process_inputs";

        /// <summary>
        /// All ten REST content, form, path, query and header input names hold
        /// "service_process_inputs", the value of the SOAP and gRPC inputs rather than that of
        /// RestServiceProcessInputs.
        /// </summary>
        public const string RenravelRestServiceProcessContentInputs = "service_process_inputs";
        public const string RenravelRestServiceProcessFormInputs = "service_process_inputs";
        public const string RenravelRestServiceProcessPathInputs = "service_process_inputs";
        public const string RenravelRestServiceProcessQueryInputs = "service_process_inputs";
        public const string RenravelRestServiceProcessHeaderInputs = "service_process_inputs";
        public const string RestServiceProcessContentInputs = "service_process_inputs";
        public const string RestServiceProcessFormInputs = "service_process_inputs";
        public const string RestServiceProcessPathInputs = "service_process_inputs";
        public const string RestServiceProcessQueryInputs = "service_process_inputs";
        public const string RestServiceProcessHeaderInputs = "service_process_inputs";

        /// <summary>
        /// Outputs have one value for all six names, whatever the protocol or Renravel prefix.
        /// </summary>
        public const string RenravelSoapServiceProcessOutputs = "service_process_outputs";
        public const string SoapServiceProcessOutputs = "service_process_outputs";
        public const string RenravelGrpcServiceProcessOutputs = "service_process_outputs";
        public const string GrpcServiceProcessOutputs = "service_process_outputs";
        public const string RenravelRestServiceProcessOutputs = "service_process_outputs";
        public const string RestServiceProcessOutputs = "service_process_outputs";

        /// <summary>
        /// Bodies exist only per protocol, with no Renravel variants.
        /// </summary>
        public const string SoapServiceProcessBody = "soap_service_service_body";
        public const string RestServiceProcessBody = "rest_service_service_body";
        public const string GrpcServiceProcessBody = "grpc_service_service_body";

        /// <summary>
        /// Each plural name is paired with a singular one, such as "uses_statements" and
        /// "uses_statement".
        /// </summary>
        public const string UsesStatements = "uses_statements";
        public const string UsesStatement = "uses_statement";
        public const string VariableAssignments = "variable_assignments";
        public const string VariableAssignment = "variable_assignment";
        public const string VariableDeclarations = "variable_declarations";
        public const string VariableDeclaration = "variable_declaration";
        public const string GenericList = "generic_list";
        public const string QualifiedNameSegments = "qualified_name_segments";

        // --- REST Security

        public const string RestSecurityParameters = "rest_security_parameters";
        /// <summary>
        /// API-key and basic parameter sets are the two kinds named under the REST security
        /// parameters.
        /// </summary>
        public const string ApiKeySecurityParameters = "api_key_security_parameters";
        public const string BasicSecurityParameters = "basic_security_parameters";

        public const string RestSecurityVariableDeclarations = "rest_security_variable_declarations";
        public const string RestSecurityVariableDeclaration = "rest_security_variable_declaration";
        /// <summary>
        /// Names the rule for where an API key is placed.
        /// </summary>
        public const string ApiKeyParameterLocation = "api_key_parameter_location";
    }
}
