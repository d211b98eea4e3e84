using VelroLor.Grammar.Common.Grammar;
using VelroLor.Grammar.ServiceProcess.Node;
using Irony.Parsing;

namespace VelroLor.Grammar.ServiceProcess.Grammar
{
    /// <summary>
    /// Specifies the set of non terminals available to the service definition grammar.
    /// </summary>
    public class ServiceProcessNonTerminal : NonTerminalBase
    {
        /// <summary>
        /// The service process grammar which defines soap and rest services in a simplififed form.
        /// </summary>
        /// <remarks>
        /// - The SOAP and REST services have the following basic structure:
        ///     service_soap/rest_process name (inputs outputs)
        ///     {
        ///       body
        ///     }
        /// - And the inputs and outputs have the following syntax:
        ///     {
        ///         service_process_inputs: 
        ///             title: code
        ///             description: code
        ///             order: 1
        ///             input_variable_declarations
        ///         input_variable_declarations: 
        ///         | input_variable_declaration input_variable_declarations
        ///         input_variable_declaration:
        ///             IDENTIFIER: identifier ? data_type ;
        ///             input_variable_modifiers input_variable_declaration
        ///         data_type:
        ///         | primitive_data_type
        ///         | composite_dat_type 
        ///     }
        /// - In addition, the body has the following structure:
        ///     body:
        ///       uses_statements
        ///       variable_declarations
        ///       variable_assignments
        /// - A typical service process would look like:
        /// 
        ///     demographic_soap_service_process
        ///     {
        ///         title("Get the age and sex of a person from their FHIR demographics resource"),
        ///         description("Given the FHIR resource identifier for a Demographic (Patient) resource, return the age and sex of the Person in the resource."),
        ///         input 
        ///         (
        ///             title("Health Data Repository Service"), 
        ///             description("URI of the FHIR resource service conforming to the service health data repository service model. "), 
        ///             cardinality("[1..1]") 
        ///          )
        ///         repository_root_uri: uri optional,
        ///         output(title("Age range class in YMS notation."), description("The YMS age range category that corresponds to the Person."))
        ///         age_range: age optional;
        ///         sex: YMSSex optional;
        ///     }
        ///     {
        ///     }
        ///         
        /// </remarks>      
        public NonTerminal ServiceProcessRoot { get; set; }
        /// <summary>
        /// Each service kind has a Renravel form and a plain form for its definition, declaration,
        /// inputs and outputs; the pairs are kept as separate symbols so rules can differ while
        /// they build the same node types.
        /// </summary>
        public NonTerminal RenravelSoapServiceProcessDefinition { get; set; }
        public NonTerminal SoapServiceProcessDefinition { get; set; }
        public NonTerminal RenravelRestServiceProcessDefinition { get; set; }
        public NonTerminal RestServiceProcessDefinition { get; set; }
        public NonTerminal RenravelSoapServiceProcessDeclaration { get; set; }
        public NonTerminal SoapServiceProcessDeclaration { get; set; }
        public NonTerminal RenravelRestServiceProcessDeclaration { get; set; }
        public NonTerminal RestServiceProcessDeclaration { get; set; }
        public NonTerminal RenravelSoapServiceProcessInputs { get; set; }
        public NonTerminal SoapServiceProcessInputs { get; set; }
        public NonTerminal RenravelRestServiceProcessInputs { get; set; }
        public NonTerminal RestServiceProcessInputs { get; set; }
        /// <summary>
        /// REST inputs are split by where the value is carried: content, form, path, query and
        /// header.
        /// </summary>
        public NonTerminal RenravelRestServiceProcessContentInputs { get; set; }
        public NonTerminal RenravelRestServiceProcessFormInputs { get; set; }
        public NonTerminal RenravelRestServiceProcessPathInputs { get; set; }
        public NonTerminal RenravelRestServiceProcessQueryInputs { get; set; }
        public NonTerminal RenravelRestServiceProcessHeaderInputs { get; set; }
        public NonTerminal RestServiceProcessContentInputs { get; set; }
        public NonTerminal RestServiceProcessFormInputs { get; set; }
        public NonTerminal RestServiceProcessPathInputs { get; set; }
        public NonTerminal RestServiceProcessQueryInputs { get; set; }
        public NonTerminal RestServiceProcessHeaderInputs { get; set; }
        public NonTerminal RenravelSoapServiceProcessOutputs { get; set; }
        public NonTerminal SoapServiceProcessOutputs { get; set; }
        public NonTerminal RenravelRestServiceProcessOutputs { get; set; }
        public NonTerminal RestServiceProcessOutputs { get; set; }
        public NonTerminal SoapServiceProcessBody { get; set; }
        public NonTerminal RestServiceProcessBody { get; set; }
        public NonTerminal UsesStatements { get; set; }
        public NonTerminal UsesStatement { get; set; }
        public NonTerminal VariableAssignments { get; set; }
        public NonTerminal VariableAssignment { get; set; }
        public NonTerminal VariableDeclarations { get; set; }
        public NonTerminal VariableDeclaration { get; set; }
        public NonTerminal GenericList { get; set; }
        /// <summary>
        /// REST security settings are parsed as either API key or basic parameters, declared
        /// through their own variable declarations.
        /// </summary>
        public NonTerminal RestSecurityParameters { get; set; }
        public NonTerminal ApiKeySecurityParameters { get; set; }
        public NonTerminal BasicSecurityParameters { get; set; }
        public NonTerminal RestSecurityVariableDeclarations { get; set; }
        public NonTerminal RestSecurityVariableDeclaration { get; set; }
        public NonTerminal ApiKeyParameterLocation { get; set; }
        public NonTerminal GrpcServiceProcessDeclaration { get; set; }
        public NonTerminal GrpcServiceProcessDefinition { get; set; }
        public NonTerminal GrpcServiceProcessBody { get; set;  }
        public NonTerminal GrpcServiceProcessInputs { get; set;  }
        public NonTerminal GrpcServiceProcessOutputs { get; set; }
        public NonTerminal RenravelGrpcServiceProcessDefinition { get; set; }
        public NonTerminal RenravelGrpcServiceProcessDeclaration { get; set; }
        public NonTerminal RenravelGrpcServiceProcessInputs { get; set; }
        public NonTerminal RenravelGrpcServiceProcessOutputs { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="initialize">Whether the non-terminal symbols are initialised on construction.</param>
        public ServiceProcessNonTerminal(bool initialize)
        {
            if (initialize)
            {
                this.Initialize();
            }
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public ServiceProcessNonTerminal()
        {
            this.Initialize();
        }

        // Public methods

        /// <summary>
        /// Initialises the non-terminal symbols.
        /// </summary>
        public void Initialize()
        {
            // Every symbol is replaced with a new instance, so calling Initialize again after
            // rules have been attached discards those rules; the grammar has to be built only
            // after the last call.
            ServiceProcessRoot = new NonTerminal("service_process_root", typeof(ServiceProcessRootNode));
            RenravelSoapServiceProcessDefinition = new NonTerminal("renravel_soap_service_process_definition", typeof(RenravelSoapServiceProcessDefinitionNode));
            SoapServiceProcessDefinition = new NonTerminal("soap_service_process_definition", typeof(SoapServiceProcessDefinitionNode));
            RenravelRestServiceProcessDefinition = new NonTerminal("renravel_rest_service_process_definition", typeof(RenravelRestServiceProcessDefinitionNode));
            RestServiceProcessDefinition = new NonTerminal("rest_service_process_definition", typeof(RestServiceProcessDefinitionNode));
            RenravelGrpcServiceProcessDefinition = new NonTerminal("renravel_grpc_service_process_definition", typeof(RenravelGrpcServiceProcessDefinitionNode));
            GrpcServiceProcessDefinition = new NonTerminal("grpc_service_process_definition", typeof(GrpcServiceProcessDefinitionNode));
            // The Renravel and plain declarations share one name and one node type, so they appear
            // the same in the parse tree and in parser messages; only the grammar rules attached
            // to each property tell them apart.
            RenravelSoapServiceProcessDeclaration = new NonTerminal("service_soap_process_declaration", typeof(SoapServiceProcessDeclarationNode));
            SoapServiceProcessDeclaration = new NonTerminal("service_soap_process_declaration", typeof(SoapServiceProcessDeclarationNode));
            RenravelRestServiceProcessDeclaration = new NonTerminal("service_rest_process_declaration", typeof(RestServiceProcessDeclarationNode));
            RestServiceProcessDeclaration = new NonTerminal("service_rest_process_declaration", typeof(RestServiceProcessDeclarationNode));
            RenravelGrpcServiceProcessDeclaration = new NonTerminal("service_grpc_process_declaration", typeof(GrpcServiceProcessDeclarationNode));
            GrpcServiceProcessDeclaration = new NonTerminal("service_grpc_process_declaration", typeof(GrpcServiceProcessDeclarationNode));
            // Many inputs symbols below share the name "service_process_inputs" and one node type.
            // Irony keys on the object, not the name, so they stay distinct symbols, but error
            // messages and tree dumps cannot tell them apart.
            RenravelSoapServiceProcessInputs = new NonTerminal("service_process_inputs", typeof(ServiceProcessInputsNode));
            SoapServiceProcessInputs = new NonTerminal("service_process_inputs", typeof(ServiceProcessInputsNode));
            // The REST inputs wrapper has its own name and node type, unlike the per-location
            // inputs that it groups.
            RenravelRestServiceProcessInputs = new NonTerminal("rest_service_process_inputs", typeof(RestServiceProcessInputsNode));
            RestServiceProcessInputs = new NonTerminal("rest_service_process_inputs", typeof(RestServiceProcessInputsNode));
            // The content, form, path, query and header inputs all build the same node type as the
            // SOAP inputs, so any node logic that differs by REST parameter location has to come
            // from the rule structure, not from the node class.
            RenravelRestServiceProcessContentInputs = new NonTerminal("service_process_inputs", typeof(ServiceProcessInputsNode));
            RenravelRestServiceProcessFormInputs = new NonTerminal("service_process_inputs", typeof(ServiceProcessInputsNode));
            RenravelRestServiceProcessPathInputs = new NonTerminal("service_process_inputs", typeof(ServiceProcessInputsNode));
            RenravelRestServiceProcessQueryInputs = new NonTerminal("service_process_inputs", typeof(ServiceProcessInputsNode));
            RenravelRestServiceProcessHeaderInputs = new NonTerminal("service_process_inputs", typeof(ServiceProcessInputsNode));
            RestServiceProcessContentInputs = new NonTerminal("service_process_inputs", typeof(ServiceProcessInputsNode));
            RestServiceProcessFormInputs = new NonTerminal("service_process_inputs", typeof(ServiceProcessInputsNode));
            RestServiceProcessPathInputs = new NonTerminal("service_process_inputs", typeof(ServiceProcessInputsNode));
            RestServiceProcessQueryInputs = new NonTerminal("service_process_inputs", typeof(ServiceProcessInputsNode));
            RestServiceProcessHeaderInputs = new NonTerminal("service_process_inputs", typeof(ServiceProcessInputsNode));
            RenravelGrpcServiceProcessInputs = new NonTerminal("service_process_inputs", typeof(ServiceProcessInputsNode));
            GrpcServiceProcessInputs = new NonTerminal("service_process_inputs", typeof(ServiceProcessInputsNode));
            // Outputs share one name and node type across SOAP, REST and gRPC, both Renravel and
            // plain.
            RenravelSoapServiceProcessOutputs = new NonTerminal("service_process_outputs", typeof(ServiceProcessOutputsNode));
            SoapServiceProcessOutputs = new NonTerminal("service_process_outputs", typeof(ServiceProcessOutputsNode));
            RenravelRestServiceProcessOutputs = new NonTerminal("service_process_outputs", typeof(ServiceProcessOutputsNode));
            RestServiceProcessOutputs = new NonTerminal("service_process_outputs", typeof(ServiceProcessOutputsNode));
            RenravelGrpcServiceProcessOutputs = new NonTerminal("service_process_outputs", typeof(ServiceProcessOutputsNode));
            GrpcServiceProcessOutputs = new NonTerminal("service_process_outputs", typeof(ServiceProcessOutputsNode));
            // Each body kind gets its own name and node type because SOAP, REST and gRPC bodies
            // build different nodes.
            SoapServiceProcessBody = new NonTerminal("soap_service_service_body", typeof(SoapServiceProcessBodyNode));
            RestServiceProcessBody = new NonTerminal("rest_service_service_body", typeof(RestServiceProcessBodyNode));
            GrpcServiceProcessBody = new NonTerminal("grpc_service_service_body", typeof(GrpcServiceProcessBodyNode));
            UsesStatements = new NonTerminal("uses_statements", typeof(UsesStatementsNode));
            UsesStatement = new NonTerminal("uses_statement", typeof(UsesStatementNode));
            VariableAssignments = new NonTerminal("variable_assignments", typeof(VariableAssignmentsNode));
            VariableAssignment = new NonTerminal("variable_assignment", typeof(VariableAssignmentNode));
            VariableDeclarations = new NonTerminal("variable_declarations", typeof(VariableDeclarationsNode));
            VariableDeclaration = new NonTerminal("variable_declaration", typeof(VariableDeclarationNode));
            GenericList = new NonTerminal("generic_list", typeof(GenericListDeclarationNode));
            // These three symbols are declared on the base class and are set here so that a single
            // call to Initialize fills every symbol this grammar uses.
            this.QualifiedName = new NonTerminal("qualified_name", typeof(QualifiedNameNode));
            this.QualifiedNameSegments = new NonTerminal("qualified_name_segments", typeof(QualifiedNameSegmentsNode));
            this.QualifiedNameSegment = new NonTerminal("qualified_name_segment", typeof(QualifiedNameSegmentNode));
            RestSecurityParameters = new NonTerminal("rest_security_parameters", typeof(RestSecurityParametersNode));
            ApiKeySecurityParameters = new NonTerminal("api_key_security_parameters", typeof(ApiKeySecurityParametersNode));
            BasicSecurityParameters = new NonTerminal("basic_security_parameters", typeof(BasicSecurityParametersNode));
            RestSecurityVariableDeclarations = new NonTerminal("rest_security_variable_declarations", typeof(RestSecurityVariableDeclarationsNode));
            RestSecurityVariableDeclaration = new NonTerminal("rest_security_variable_declaration", typeof(RestSecurityVariableDeclarationNode));
            // No node type is given here, so Irony builds no tree node of its own for this symbol;
            // a rule using it must be transient or produce a single child, or AST creation will
            // have no type to instantiate.
            ApiKeyParameterLocation = new NonTerminal("api_key_parameter_location");
        }
    }
}
