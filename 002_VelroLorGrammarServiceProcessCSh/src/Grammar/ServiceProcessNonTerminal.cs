/*
 * Builds the C# flavour of the service process grammar's nonterminals by giving each nonterminal
 * property a new Irony NonTerminal that names a term and an AST node class from the CSharp node
 * namespace. The base constructor runs first with false, and the assignments below then replace
 * whatever those properties held. Grammar rules belong to NonTerminal objects, so any rule
 * attached to these properties must be set after this constructor finishes; rules set on earlier
 * objects stay with those objects. When Irony builds an AST, each tree node for a nonterminal
 * becomes an instance of the node type given here.
 */
using System;
using Irony.Parsing;
using VelroLor.Grammar.ServiceProcess.CSharp.Node;

namespace VelroLor.Grammar.ServiceProcess.CSharp.Grammar
{
    /// <summary>
    /// Shares its name with its base class in the language-neutral grammar namespace. The only
    /// thing this subclass changes is which node types the nonterminals produce.
    /// </summary>
    public class ServiceProcessNonTerminal : VelroLor.Grammar.ServiceProcess.Grammar.ServiceProcessNonTerminal
    {
        #region -- Public Functions -----------------------------------------------------------------

        #region ---- Constructor --------------------------------------------------------------------

        /// <summary> Default Constructor </summary>
        public ServiceProcessNonTerminal()
            : base(false)
        {
            // ****************************************************************************************
            // ---- Override InitializeNonTerminals() NonTerminals using CSharp Node ------------------

            // ---- Service Process ------------------------------
            ServiceProcessRoot = new NonTerminal("service_process_root", typeof(ServiceProcessRootNode));

            // Each protocol has a Renravel variant and a plain variant. They are separate
            // nonterminal objects, so the grammar rules can tell them apart, but in the
            // declarations, inputs and outputs below the pairs share a term name and node type.
            // Irony refers to nonterminals by object, so a shared name only affects how terms
            // appear in diagnostics and trees.
            RenravelSoapServiceProcessDefinition = new NonTerminal("renravel_soap_service_process_definition", typeof(RenravelSoapServiceProcessDefinitionNode));
            // The plain SOAP definition gets its own node type, distinct from the Renravel SOAP
            // definition above. So each of the six protocol definitions can produce different
            // code.
            SoapServiceProcessDefinition = new NonTerminal("soap_service_process_definition", typeof(SoapServiceProcessDefinitionNode));
            // The REST and gRPC definitions follow the same pattern: a distinct term name and node
            // type for each variant.
            RenravelRestServiceProcessDefinition = new NonTerminal("renravel_rest_service_process_definition", typeof(RenravelRestServiceProcessDefinitionNode));
            RestServiceProcessDefinition = new NonTerminal("rest_service_process_definition", typeof(RestServiceProcessDefinitionNode));
            RenravelGrpcServiceProcessDefinition = new NonTerminal("renravel_grpc_service_process_definition", typeof(RenravelGrpcServiceProcessDefinitionNode));
            GrpcServiceProcessDefinition = new NonTerminal("grpc_service_process_definition", typeof(GrpcServiceProcessDefinitionNode));

            // ---- Service Signature ----------------------------
            RenravelSoapServiceProcessDeclaration = new NonTerminal("service_soap_process_declaration", typeof(SoapServiceProcessDeclarationNode));
            // This uses the same name and node as the Renravel SOAP declaration above. Changing
            // the node type on one of the pair makes the two variants emit different code.
            SoapServiceProcessDeclaration = new NonTerminal("service_soap_process_declaration", typeof(SoapServiceProcessDeclarationNode));
            // As with SOAP, the REST declaration pair shares one term name and one node type, and
            // so does the gRPC pair below.
            RenravelRestServiceProcessDeclaration = new NonTerminal("service_rest_process_declaration", typeof(RestServiceProcessDeclarationNode));
            RestServiceProcessDeclaration = new NonTerminal("service_rest_process_declaration", typeof(RestServiceProcessDeclarationNode));
            RenravelGrpcServiceProcessDeclaration = new NonTerminal("service_grpc_process_declaration", typeof(GrpcServiceProcessDeclarationNode));
            GrpcServiceProcessDeclaration = new NonTerminal("service_grpc_process_declaration", typeof(GrpcServiceProcessDeclarationNode));

            // ---- Service Signature Inputs/Outputs -------------
            RenravelSoapServiceProcessInputs = new NonTerminal("service_process_inputs", typeof(ServiceProcessInputsNode));
            // SOAP inputs use the generic inputs term and node. REST inputs on the next two lines
            // use a REST-specific node instead, so REST input code can differ from SOAP and gRPC
            // input code.
            SoapServiceProcessInputs = new NonTerminal("service_process_inputs", typeof(ServiceProcessInputsNode));
            RenravelRestServiceProcessInputs = new NonTerminal("rest_service_process_inputs", typeof(RestServiceProcessInputsNode));
            RestServiceProcessInputs = new NonTerminal("rest_service_process_inputs", typeof(RestServiceProcessInputsNode));
            // Each of the five REST input kinds (content, form, path, query, header) has its own
            // nonterminal for each variant. All ten fall back to the generic inputs node, unlike
            // the REST inputs that hold them.
            RenravelRestServiceProcessContentInputs = new NonTerminal("service_process_inputs", typeof(ServiceProcessInputsNode));
            RenravelRestServiceProcessFormInputs = new NonTerminal("service_process_inputs", typeof(ServiceProcessInputsNode));
            RenravelRestServiceProcessPathInputs = new NonTerminal("service_process_inputs", typeof(ServiceProcessInputsNode));
            RenravelRestServiceProcessQueryInputs = new NonTerminal("service_process_inputs", typeof(ServiceProcessInputsNode));
            RenravelRestServiceProcessHeaderInputs = new NonTerminal("service_process_inputs", typeof(ServiceProcessInputsNode));
            RestServiceProcessContentInputs = new NonTerminal("service_process_inputs", typeof(ServiceProcessInputsNode));
            RestServiceProcessFormInputs = new NonTerminal("service_process_inputs", typeof(ServiceProcessInputsNode));
            RestServiceProcessPathInputs = new NonTerminal("service_process_inputs", typeof(ServiceProcessInputsNode));
            // Missing space after the comma only; this line matches its neighbours.
            RestServiceProcessQueryInputs = new NonTerminal("service_process_inputs",typeof(ServiceProcessInputsNode));
            RestServiceProcessHeaderInputs = new NonTerminal("service_process_inputs", typeof(ServiceProcessInputsNode));
            // gRPC inputs for both variants also use the generic inputs node. Of all the inputs,
            // only the two REST input nonterminals above have a protocol-specific node.
            RenravelGrpcServiceProcessInputs = new NonTerminal("service_process_inputs", typeof(ServiceProcessInputsNode));
            GrpcServiceProcessInputs = new NonTerminal("service_process_inputs", typeof(ServiceProcessInputsNode));

            // All six output nonterminals share one term name and one node type. Output code is
            // therefore the same for every protocol and variant unless one of these lines is
            // changed.
            RenravelSoapServiceProcessOutputs = new NonTerminal("service_process_outputs", typeof(ServiceProcessOutputsNode));
            SoapServiceProcessOutputs = new NonTerminal("service_process_outputs", typeof(ServiceProcessOutputsNode));
            RenravelRestServiceProcessOutputs = new NonTerminal("service_process_outputs", typeof(ServiceProcessOutputsNode));
            RestServiceProcessOutputs = new NonTerminal("service_process_outputs", typeof(ServiceProcessOutputsNode));
            RenravelGrpcServiceProcessOutputs = new NonTerminal("service_process_outputs", typeof(ServiceProcessOutputsNode));
            GrpcServiceProcessOutputs = new NonTerminal("service_process_outputs", typeof(ServiceProcessOutputsNode));

            // ---- Service Definitions --------------------------
            SoapServiceProcessBody = new NonTerminal("soap_service_service_body", typeof(SoapServiceProcessBodyNode));
            // Only the plain body nonterminals are reassigned here. Renravel definitions do not
            // get a separate body nonterminal.
            RestServiceProcessBody = new NonTerminal("rest_service_service_body", typeof(RestServiceProcessBodyNode));
            // Each body has a protocol-specific node type. Its term name repeats "service" (for
            // example soap_service_service_body), and that spelling is what appears in parse
            // trees.
            GrpcServiceProcessBody = new NonTerminal("grpc_service_service_body", typeof(GrpcServiceProcessBodyNode));

            // ---- Uses Statements ------------------------------
            UsesStatements = new NonTerminal("uses_statements", typeof(UsesStatementsNode));
            // The list and a single item are separate nonterminals with separate node types. The
            // same list-and-item split is used for variable assignments, variable declarations,
            // qualified name segments and REST security variable declarations.
            UsesStatement = new NonTerminal("uses_statement", typeof(UsesStatementNode));
           
            // ---- Variable Statements  -------------------------
            VariableAssignments = new NonTerminal("variable_assignments", typeof(VariableAssignmentsNode));
            // Assignments and declarations have their own node classes, so each produces its own
            // code.
            VariableAssignment = new NonTerminal("variable_assignment", typeof(VariableAssignmentNode));

            VariableDeclarations = new NonTerminal("variable_declarations", typeof(VariableDeclarationsNode));
            // The item nonterminal for declarations, paired with the list on the line above.
            VariableDeclaration = new NonTerminal("variable_declaration", typeof(VariableDeclarationNode));

            // The term name is generic_list, but the node class is GenericListDeclarationNode.
            GenericList = new NonTerminal("generic_list", typeof(GenericListDeclarationNode));

            // ---- Linked Qualified Name ------------------------
            QualifiedName = new NonTerminal("qualified_name", typeof(QualifiedNameNode));
            // A qualified name has three levels here: the whole name, its segment list and each
            // segment. Each level has its own node type.
            QualifiedNameSegments = new NonTerminal("qualified_name_segments", typeof(QualifiedNameSegmentsNode));
            QualifiedNameSegment = new NonTerminal("qualified_name_segment", typeof(QualifiedNameSegmentNode));

            // ---- Security Parameters/Variables ----------------
            RestSecurityParameters = new NonTerminal("rest_security_parameters", typeof(RestSecurityParametersNode));
            // API key and basic parameters each have a dedicated node next to the REST security
            // parameters node. Changing one of them changes code for that security scheme only.
            ApiKeySecurityParameters = new NonTerminal("api_key_security_parameters", typeof(ApiKeySecurityParametersNode));
            BasicSecurityParameters = new NonTerminal("basic_security_parameters", typeof(BasicSecurityParametersNode));

            // Security variables get their own declaration nodes rather than reusing the general
            // VariableDeclarationsNode and VariableDeclarationNode above.
            RestSecurityVariableDeclarations  = new NonTerminal("rest_security_variable_declarations", typeof(RestSecurityVariableDeclarationsNode));
            // The item nonterminal paired with the security variable declaration list above.
            RestSecurityVariableDeclaration = new NonTerminal("rest_security_variable_declaration", typeof(RestSecurityVariableDeclarationNode));

            // ---- String Conversions ---------------------------
            ApiKeyParameterLocation = new NonTerminal("api_key_parameter_location");




            // ---- End NonTerminals Override with CSharp Node ----------------------------------------
            // ****************************************************************************************
        }

        #endregion ---- Constructor --------------------------------------------------------------------

        #endregion -- Public Functions ---------------------------------------------------------------
    }
}
