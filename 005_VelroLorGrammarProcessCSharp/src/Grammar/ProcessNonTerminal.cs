/*
 * Sets up the C# flavour of the process grammar's symbols. The constructor fills the non-terminal
 * properties inherited from the base process-grammar class, each with a new Irony NonTerminal.
 * Each one gets a display name and, for most, a node class from the C#-specific Node namespace.
 * When Irony builds an abstract syntax tree, it creates an instance of a symbol's bound class for
 * every match, so this file decides which C# node class stands for each construct. Production
 * rules are not attached here. Several symbols deliberately share a name string while remaining
 * separate objects.
 */
using Irony.Parsing;
using System;

using NativeNode = VelroLor.Grammar.Process.CSharp.Node;

namespace VelroLor.Grammar.Process.CSharp.Grammar
{
    /// <summary>
    /// The base class is written with its full namespace because this class has the same simple
    /// name. Inside this namespace an unqualified ProcessNonTerminal would resolve to this class
    /// itself, and a class cannot derive from itself.
    /// </summary>
    public class ProcessNonTerminal : VelroLor.Grammar.Process.Grammar.ProcessNonTerminal
    {
        /// <summary>
        /// The base constructor runs to completion before this body. Any value it leaves in these
        /// inherited properties is then replaced by the objects created below, so after
        /// construction every property assigned here holds a fresh NonTerminal owned by this
        /// instance.
        /// </summary>
        public ProcessNonTerminal() : base(false)
        {
            // Each NonTerminal(name, type) pairs a label, which Irony uses when printing the
            // symbol or reporting parse errors, with the AST node class built for a match. For
            // example, a successful process_root match yields a NativeNode.ProcessRootNode.
            ProcessRoot = new NonTerminal("process_root", typeof(NativeNode.ProcessRootNode));
            ProcessDefinition = new NonTerminal("process_definition", typeof(NativeNode.ProcessDefinitionNode));
            ProcessDeclaration = new NonTerminal("process_declaration", typeof(NativeNode.ProcessDeclarationNode));
            // Derived process definitions and declarations have their own node classes, separate
            // from the plain process pair above. The tree can therefore tell a derived process
            // from an ordinary one by node type alone.
            DerivedProcessDefinition = new NonTerminal("derived_process_definition", typeof(NativeNode.DerivedProcessDefinitionNode));
            DerivedProcessDeclaration = new NonTerminal("derived_process_declaration", typeof(NativeNode.DerivedProcessDeclarationNode));

            // View processes follow the same definition/declaration split as plain processes, each
            // with a dedicated node class.
            ViewProcessDefinition = new NonTerminal("view_process_definition", typeof(NativeNode.ViewProcessDefinitionNode));
            ViewProcessDeclaration = new NonTerminal("view_process_declaration", typeof(NativeNode.ViewProcessDeclarationNode));

            // The REST definition has its own node class, but its declaration is a separate
            // NonTerminal that reuses the "process_declaration" label and ProcessDeclarationNode
            // from ProcessDeclaration. Both declarations therefore produce the same node class in
            // the tree. Because they are distinct objects, each can still be given different
            // productions.
            RestDataTransferProcessDefinition = new NonTerminal("rest_data_transfer_process_definition", typeof(NativeNode.RestDataTransferProcessDefinitionNode));
            RestDataTransferProcessDeclaration = new NonTerminal("process_declaration", typeof(NativeNode.ProcessDeclarationNode));
            // The derived REST pair repeats the pattern one level up. Its definition is specific,
            // while its declaration reuses "derived_process_declaration" and
            // DerivedProcessDeclarationNode, the same as DerivedProcessDeclaration.
            DerivedRestDataTransferProcessDefinition = new NonTerminal("derived_rest_data_transfer_process_definition", typeof(NativeNode.DerivedRestDataTransferProcessDefinitionNode));
            DerivedRestDataTransferProcessDeclaration = new NonTerminal("derived_process_declaration", typeof(NativeNode.DerivedProcessDeclarationNode));
            // SOAP repeats the REST arrangement exactly: a protocol-specific definition node with
            // a shared generic declaration node for both the plain and the derived form.
            SoapDataTransferProcessDefinition = new NonTerminal("soap_data_transfer_process_definition", typeof(NativeNode.SoapDataTransferProcessDefinitionNode));
            SoapDataTransferProcessDeclaration = new NonTerminal("process_declaration", typeof(NativeNode.ProcessDeclarationNode));
            DerivedSoapDataTransferProcessDefinition = new NonTerminal("derived_soap_data_transfer_process_definition", typeof(NativeNode.DerivedSoapDataTransferProcessDefinitionNode));
            DerivedSoapDataTransferProcessDeclaration = new NonTerminal("derived_process_declaration", typeof(NativeNode.DerivedProcessDeclarationNode));
            // gRPC follows the same scheme, so all three protocols and the plain process end up
            // with ProcessDeclarationNode for their declarations. Only the definition node class
            // distinguishes the protocol.
            GrpcDataTransferProcessDefinition = new NonTerminal("grpc_data_transfer_process_definition", typeof(NativeNode.GrpcDataTransferProcessDefinitionNode));
            GrpcDataTransferProcessDeclaration = new NonTerminal("process_declaration", typeof(NativeNode.ProcessDeclarationNode));
            DerivedGrpcDataTransferProcessDefinition = new NonTerminal("derived_grpc_data_transfer_process_definition", typeof(NativeNode.DerivedGrpcDataTransferProcessDefinitionNode));
            DerivedGrpcDataTransferProcessDeclaration = new NonTerminal("derived_process_declaration", typeof(NativeNode.DerivedProcessDeclarationNode));

            // The plural ProcessAnnotations gets a node class, while the single ProcessAnnotation
            // is created with only a name, so no AST class is bound to one annotation here.
            ProcessAnnotations = new NonTerminal("process_annotations", typeof(NativeNode.ProcessAnnotationsNode));
            ProcessAnnotation = new NonTerminal("process_annotation");
            // Inputs and outputs are separate symbols with separate node classes, so each side of
            // a process signature becomes its own subtree.
            ProcessInputs = new NonTerminal("process_inputs", typeof(NativeNode.ProcessInputsNode));
            ProcessOutputs = new NonTerminal("process_outputs", typeof(NativeNode.ProcessOutputsNode));
            // The gRPC and REST service endpoints get distinct node classes, keeping
            // protocol-specific endpoint data in different node types.
            GrpcServiceEndpoint = new NonTerminal("grpc_service_endpoint", typeof(NativeNode.GrpcServiceEndpointNode));
            RestServiceEndpoint = new NonTerminal("rest_service_endpoint", typeof(NativeNode.RestServiceEndpointNode));
            // InputAnnotations and InputAnnotation mirror the process-annotation pair: the list is
            // typed and the single item is created with a name only.
            InputAnnotations = new NonTerminal("input_annotations", typeof(NativeNode.InputAnnotationsNode));
            InputAnnotation = new NonTerminal("input_annotation");

            // Redo and reversal processes get their own declaration node classes. They do not
            // reuse ProcessDeclarationNode the way the data-transfer variants do.
            RedoProcessDefinition = new NonTerminal("redo_process_definition", typeof(NativeNode.RedoProcessDefinitionNode));
            RedoProcessDeclaration = new NonTerminal("redo_process_declaration", typeof(NativeNode.RedoProcessDeclarationNode));
            ReversalProcessDefinition = new NonTerminal("reversal_process_definition", typeof(NativeNode.ReversalProcessDefinitionNode));
            ReversalProcessDeclaration = new NonTerminal("reversal_process_declaration", typeof(NativeNode.ReversalProcessDeclarationNode));
            // The validation symbols form a nested set: a check, a test block, a result handler
            // and its block body each have node classes. The items inside them, such as
            // ValidationResultHandlerLine, are created without one.
            ValidationCheck = new NonTerminal("validation_check", typeof(NativeNode.ValidationCheckNode));
            ValidationTestBlock = new NonTerminal("validation_test_block", typeof(NativeNode.ValidationTestBlockNode));
            ValidationResultHandler = new NonTerminal("validation_result_handler", typeof(NativeNode.ValidationResultHandlerNode));
            ValidationResultHandlerBlockBody = new NonTerminal("validation_result_handler_block_body", typeof(NativeNode.ValidationResultHandlerBlockBodyNode));
            ValidationResultHandlerLine = new NonTerminal("validation_result_handler_line");
            ValidationResultMethodCall = new NonTerminal("validation_result_method_call", typeof(NativeNode.ValidationResultMethodCallNode));
            // ValidationResultMethod and ValidationMethod have labels only, while their
            // ...MethodCall counterparts carry node classes. This selector-plus-call pairing
            // recurs throughout the file.
            ValidationResultMethod = new NonTerminal("validation_result_method");
            ValidationMethodCall = new NonTerminal("validation_method_call", typeof(NativeNode.ValidationMethodCallNode));
            ValidationMethod = new NonTerminal("validation_method");

            // Shape and process-description comments are non-terminals with node classes, so text
            // matched by them becomes nodes in the tree rather than leaving no trace there.
            ShapeComment = new NonTerminal("shape_comment", typeof(NativeNode.ShapeCommentNode));
            ProcessDescriptionComment = new NonTerminal("process_description_comment", typeof(NativeNode.ProcessDescriptionCommentNode));

            // VariableAssignments groups VariableAssignment entries, each with its own node class.
            // VariableCast and LocalVariableAssignment are separate node types rather than
            // variants of VariableAssignment.
            VariableAssignment = new NonTerminal("variable_assignment", typeof(NativeNode.VariableAssignmentNode));
            VariableAssignments = new NonTerminal("variable_assignments", typeof(NativeNode.VariableAssignmentsNode));
            VariableCast = new NonTerminal("variable_cast", typeof(NativeNode.VariableCastNode));
            // Qualified names use three levels, each with a node class: the whole name, its
            // segment list and a single segment. A dotted path such as a.b.c would give one
            // QualifiedNameNode, one segments node and three segment nodes, provided the rules
            // match one segment per dot-separated part.
            QualifiedName = new NonTerminal("qualified_name", typeof(NativeNode.QualifiedNameNode));
            QualifiedNameSegments = new NonTerminal("qualified_name_segments", typeof(NativeNode.QualifiedNameSegmentsNode));
            QualifiedNameSegment = new NonTerminal("qualified_name_segment", typeof(NativeNode.QualifiedNameSegmentNode));
            LocalVariableAssignment = new NonTerminal("local_variable_assignment", typeof(NativeNode.LocalVariableAssignmentNode));

            // InitializerValue has its own node class, separate from the method-call and operand
            // symbols elsewhere in the file.
            InitializerValue = new NonTerminal("initializer_value", typeof(NativeNode.InitializerValueNode));

            //Service Uri Grammar Nodes
            UriTemplate = new NonTerminal("uri_template", typeof(NativeNode.UriTemplateNode));
            // The URI template nests a path and a query, and each of those splits into a particle
            // list and single particles. Every level is bound to its own node class.
            UriPath = new NonTerminal("uri_path", typeof(NativeNode.UriPathNode));
            UriPathParticles = new NonTerminal("uri_path_particles", typeof(NativeNode.UriPathParticlesNode));
            UriPathParticle = new NonTerminal("uri_path_particle", typeof(NativeNode.UriPathParticleNode));
            UriQuery = new NonTerminal("uri_query", typeof(NativeNode.UriQueryNode));
            UriQueryParticles = new NonTerminal("uri_query", typeof(NativeNode.UriQueryParticlesNode));
            UriQueryParticle = new NonTerminal("uri_query_particle", typeof(NativeNode.UriQueryParticleNode));
            // UriAssignment, UriParameter, ParameterValue and SimpleParameterValue each get a node
            // class, so the parts of a URI parameter are kept apart in the tree.
            UriAssignment = new NonTerminal("uri_assignment", typeof(NativeNode.UriAssignmentNode));
            UriParameter = new NonTerminal("uri_parameter", typeof(NativeNode.UriParameterNode));
            ParameterValue = new NonTerminal("parameter_value", typeof(NativeNode.ParameterValueNode));
            SimpleParameterValue = new NonTerminal("simple_parameter_Value", typeof(NativeNode.SimpleParameterValueNode));

            //Process Grammar Nodes
            ProcessBody = new NonTerminal("process_lines", typeof(NativeNode.ProcessBodyNode));
            // BlockBody and ProcessLine are typed, while ProcessStatement gets only a label. A
            // statement therefore has no AST class of its own bound here.
            BlockBody = new NonTerminal("block_body", typeof(NativeNode.BlockBodyNode));
            ProcessLine = new NonTerminal("process_line", typeof(NativeNode.ProcessLineNode));
            ProcessStatement = new NonTerminal("process_statement");

            // ExecuteProcessCall is the only execute call without a protocol or Renravel variant
            // among the service calls below.
            ExecuteProcessCall = new NonTerminal("execute_process_call", typeof(NativeNode.ExecuteProcessCallNode));
            // The plain SOAP, REST and gRPC service calls all carry the label
            // "execute_service_process_call" but each has a protocol-specific node class. In the
            // tree, the node class, not the label, tells them apart.
            ExecuteSoapServiceProcessCall = new NonTerminal("execute_service_process_call", typeof(NativeNode.ExecuteSoapServiceProcessCallNode));
            // The Renravel variants of the three protocols share
            // "execute_renravel_service_process_call" in the same way.
            ExecuteRenravelSoapServiceProcessCall = new NonTerminal("execute_renravel_service_process_call", typeof(NativeNode.ExecuteRenravelSoapServiceProcessCallNode));
            ExecuteRestServiceProcessCall = new NonTerminal("execute_service_process_call", typeof(NativeNode.ExecuteRestServiceProcessCallNode));
            ExecuteRenravelRestServiceProcessCall = new NonTerminal("execute_renravel_service_process_call", typeof(NativeNode.ExecuteRenravelRestServiceProcessCallNode));
            ExecuteGrpcServiceProcessCall = new NonTerminal("execute_service_process_call", typeof(NativeNode.ExecuteGrpcServiceProcessCallNode));
            ExecuteRenravelGrpcServiceProcessCall = new NonTerminal("execute_renravel_service_process_call", typeof(NativeNode.ExecuteRenravelGrpcServiceProcessCallNode));
            // The attached and derived execute calls each pair a typed ...Call symbol with an
            // untyped inner symbol. The node classes named here are ExecuteAttachedProcessNode and
            // ExecuteDerivedProcessNode.
            ExecuteAttachedProcessCall = new NonTerminal("execute_attached_process_call", typeof(NativeNode.ExecuteAttachedProcessNode));
            ExecuteAttachedProcess = new NonTerminal("execute_attached_process");
            ExecuteDerivedProcessCall = new NonTerminal("execute_derived_entity_process_call", typeof(NativeNode.ExecuteDerivedProcessNode));
            ExecuteDerivedProcess = new NonTerminal("execute_derived_entity_process");
            // ExecuteProcessBody and ExecuteExternalProcessBody are separate node types, so
            // internal and external execute calls keep their argument bodies in different classes.
            ExecuteProcessBody = new NonTerminal("execute_process_body", typeof(NativeNode.ExecuteProcessBodyNode));
            ExecuteExternalProcessCall = new NonTerminal("execute_external_process_call", typeof(NativeNode.ExecuteExternalProcessCallNode));
            ExecuteExternalProcessBody = new NonTerminal("execute_external_process_body", typeof(NativeNode.ExecuteExternalProcessBodyNode));
            // External data-transfer processes repeat the REST, SOAP and gRPC arrangement. The
            // definition nodes are specific, while the declarations reuse the shared
            // "process_declaration" and "derived_process_declaration" labels and node classes.
            ExternalDataTransferProcessDefinition = new NonTerminal("external_data_transfer_process_definition", typeof(NativeNode.ExternalDataTransferProcessDefinitionNode));
            ExternalDataTransferProcessDeclaration = new NonTerminal("process_declaration", typeof(NativeNode.ProcessDeclarationNode));
            DerivedExternalDataTransferProcessDefinition = new NonTerminal("derived_external_data_transfer_process_definition", typeof(NativeNode.DerivedExternalDataTransferProcessDefinitionNode));
            DerivedExternalDataTransferProcessDeclaration = new NonTerminal("derived_process_declaration", typeof(NativeNode.DerivedProcessDeclarationNode));
            // Executing an event, saving entities and deleting entities are separate method-call
            // symbols, each with a dedicated node class.
            ExecuteEventMethodCall = new NonTerminal("execute_event_method_call", typeof(NativeNode.ExecuteEventMethodCallNode));
            SaveEntitiesMethodCall = new NonTerminal("save_entities_method_call", typeof(NativeNode.SaveEntitiesMethodCallNode));
            DeleteEntitiesMethodCall = new NonTerminal("delete_entities_method_call", typeof(NativeNode.DeleteEntitiesMethodCallNode));
            // EventDetailMethod only names the choice, while EventDetailMethodCall carries the
            // node class.
            EventDetailMethodCall = new NonTerminal("event_detail_method_call", typeof(NativeNode.EventDetailMethodCallNode));
            EventDetailMethod = new NonTerminal("event_detail_method");
            // EntityFactoryParameterValue and EntityFactoryMethod are label-only helpers around
            // the typed EntityFactoryMethodCall.
            EntityFactoryMethodCall = new NonTerminal("entity_factory_method_call", typeof(NativeNode.EntityFactoryMethodCallNode));
            EntityFactoryParameterValue = new NonTerminal("entity_factory_parameter_value");
            EntityFactoryMethod = new NonTerminal("entity_factory_method");
            // Scheduling a single event and executing all scheduled events are distinct symbols
            // with distinct node classes.
            ScheduleEventMethodCall = new NonTerminal("schedule_event_method_call", typeof(NativeNode.ScheduleEventMethodCallNode));
            ExecuteAllScheduledEventsMethodCall = new NonTerminal("execute_all_scheduled_events_method_call", typeof(NativeNode.ExecuteAllScheduledEventsMethodCallNode));
            LoadResultsMethodCall = new NonTerminal("load_results_method_call", typeof(NativeNode.LoadResultsMethodCallNode));
            // History retrieval and event reversal follow the selector-plus-call pairing:
            // RetrieveHistoryMethod and EventReverseMethod have no node class, while their ...Call
            // symbols do.
            RetrieveHistoryMethod = new NonTerminal("retrieve_history_method");
            RetrieveHistoryMethodCall = new NonTerminal("retrieve_history_method_call", typeof(NativeNode.RetrieveHistoryMethodCallNode));
            PropertyChangesMethodCall = new NonTerminal("property_changes_method_call", typeof(NativeNode.PropertyChangesMethodCallNode));
            EventReverseMethod = new NonTerminal("event_reverse_method");
            EventReverseMethodCall = new NonTerminal("event_reverse_method_call", typeof(NativeNode.EventReverseMethodCallNode));
            // Retrieving and updating an input parameter are separate node types, so a read and a
            // write of an input never share a node class.
            RetrieveInputParameterMethodCall = new NonTerminal("retrieve_input_parameter_method_call", typeof(NativeNode.RetrieveInputParameterMethodCallNode));
            UpdateInputParameterMethodCall = new NonTerminal("update_input_parameter_method_call", typeof(NativeNode.UpdateInputParameterMethodCallNode));
            // InputAssignments has a node class, while OptionalInputAssignment is created with the
            // label "optional_input_assignments" and no node class.
            InputAssignments = new NonTerminal("input_assignments", typeof(NativeNode.InputAssignmentsNode));
            OptionalInputAssignment = new NonTerminal("optional_input_assignments");
            // TestAddMethodCall and TestMethodCall are both typed, and TestMethod is the untyped
            // selector used alongside them.
            TestAddMethodCall = new NonTerminal("test_add_method_call", typeof(NativeNode.TestAddMethodCallNode));
            TestMethodCall = new NonTerminal("test_method_call", typeof(NativeNode.TestMethodCallNode));
            TestMethod = new NonTerminal("test_method");
            // Each loop form (foreach, for and while) maps to its own block node class.
            ForEachBlock = new NonTerminal("foreach_block", typeof(NativeNode.ForEachBlockNode));
            ForBlock = new NonTerminal("for_block", typeof(NativeNode.ForBlockNode));
            WhileBlock = new NonTerminal("while_block", typeof(NativeNode.WhileBlockNode));
            // BooleanExpression, BooleanValue and BooleanValues are typed, while BooleanOperator
            // has a label only.
            BooleanExpression = new NonTerminal("boolean_expression", typeof(NativeNode.BooleanExpressionNode));
            BooleanOperator = new NonTerminal("boolean_operator");
            BooleanValue = new NonTerminal("boolean_value", typeof(NativeNode.BooleanValueNode));
            BooleanValues = new NonTerminal("boolean_values", typeof(NativeNode.BooleanValuesNode));
            // Conditionals are split into the if block, a list of else-if blocks, a single else-if
            // block and an else block, each with its own node class.
            IfBlock = new NonTerminal("if_block", typeof(NativeNode.IfBlockNode));
            ElseBlock = new NonTerminal("else_block", typeof(NativeNode.ElseBlockNode));
            ElseIfBlock = new NonTerminal("else_if_block", typeof(NativeNode.ElseIfBlockNode));
            ElseIfBlocks = new NonTerminal("else_if_blocks", typeof(NativeNode.ElseIfBlocksNode));
            // MakeChoice nests a body that holds options, with a node class at each of the three
            // levels.
            MakeChoice = new NonTerminal("make_choice", typeof(NativeNode.MakeChoiceNode));
            MakeChoiceBody = new NonTerminal("make_choice_body", typeof(NativeNode.MakeChoiceBodyNode));
            MakeChoiceOption = new NonTerminal("make_choice_option", typeof(NativeNode.MakeChoiceOptionNode));
            // InitializerMethodCall has no node class, unlike most symbols ending in _method_call
            // here.
            InitializerMethodCall = new NonTerminal("initializer_method_call");
            // Text, convert and random calls each pair an untyped ...Method selector with a typed
            // ...MethodCall.
            TextMethodCall = new NonTerminal("text_method_call", typeof(NativeNode.TextMethodCallNode));
            TextMethod = new NonTerminal("text_method");
            ConvertMethodCall = new NonTerminal("convert_method_call", typeof(NativeNode.ConvertMethodCallNode));
            ConvertMethod = new NonTerminal("convert_method");
            RandomMethodCall = new NonTerminal("random_method_call", typeof(NativeNode.RandomMethodCallNode));
            RandomMethod = new NonTerminal("random_method");
            // Data lookups come in several typed forms: plain, complex, exist and not-exist
            // queries, joins and column lookups. DataLookupMethod is the only one created without
            // a node class.
            DataLookupMethod = new NonTerminal("data_lookup_method");
            DataLookupMethodCall = new NonTerminal("data_lookup_method_call", typeof(NativeNode.DataLookupMethodCallNode));
            ComplexDataLookupMethodCall = new NonTerminal("complex_data_lookup_method_call", typeof(NativeNode.ComplexDataLookupMethodCallNode));
            ExistQueries = new NonTerminal("exist_queries", typeof(NativeNode.ExistQueriesNode));
            NotExistQueries = new NonTerminal("not_exist_queries", typeof(NativeNode.NotExistQueriesNode));
            ExistQueryLookupMethodCall = new NonTerminal("exist_query_lookup_method_call", typeof(NativeNode.ExistQueryLookupMethodCallNode));
            NotExistQueryLookupMethodCall = new NonTerminal("not_exist_query_lookup_method_call", typeof(NativeNode.NotExistQueryLookupMethodCallNode));
            // JoinQueries holds JoinQuery entries, and Columns holds Column entries. Each list and
            // each item has its own node class.
            JoinQueries = new NonTerminal("join_queries", typeof(NativeNode.JoinQueriesNode));
            JoinQuery = new NonTerminal("join_query", typeof(NativeNode.JoinQueryNode));
            JoinDataLookupMethodCall = new NonTerminal("join_data_lookup_method_call", typeof(NativeNode.JoinDataLookupMethodCallNode));
            Columns = new NonTerminal("columns", typeof(NativeNode.ColumnsNode));
            Column = new NonTerminal("column", typeof(NativeNode.ColumnNode));
            ColumnsLookupMethodCall = new NonTerminal("columns_lookup_method_call", typeof(NativeNode.ColumnsLookupMethodCallNode));
            // Event and list lookups follow the untyped-selector, typed-call pairing.
            EventLookupMethod = new NonTerminal("event_lookup_method");
            EventLookupMethodCall = new NonTerminal("event_lookup_method_call", typeof(NativeNode.EventLookupMethodCallNode));
            ListLookupMethod = new NonTerminal("list_lookup_method");
            ListLookupMethodCall = new NonTerminal("list_lookup_method_call", typeof(NativeNode.ListLookupMethodCallNode));
            ListLookupMethodCall = new NonTerminal("list_lookup_method_call", typeof(NativeNode.ListLookupMethodCallNode));
            // A single search criteria expression and a list of them have separate node classes.
            SearchCriteriaExpression = new NonTerminal("search_criteria_expression", typeof(NativeNode.SearchCriteriaExpressionNode));
            SearchCriteriaExpressions = new NonTerminal("search_criteria_expressions", typeof(NativeNode.SearchCriteriaExpressionsNode));
            // Decimal, integer, date, date-math and list methods all use the same pairing: an
            // untyped ...Method and a ...MethodCall bound to its own node class.
            DecimalMethod = new NonTerminal("decimal_method");
            DecimalMethodCall = new NonTerminal("decimal_method_call", typeof(NativeNode.DecimalMethodCallNode));
            IntegerMethod = new NonTerminal("integer_method");
            IntegerMethodCall = new NonTerminal("integer_method_call", typeof(NativeNode.IntegerMethodCallNode));
            DateMethod = new NonTerminal("date_method");
            DateMethodCall = new NonTerminal("date_method_call", typeof(NativeNode.DateMethodCallNode));
            DateMathMethod = new NonTerminal("date_math_method");
            DateMathMethodCall = new NonTerminal("date_math_method_call", typeof(NativeNode.DateMathMethodCallNode));
            ListMethod = new NonTerminal("list_method");
            ListMethodCall = new NonTerminal("list_method_call", typeof(NativeNode.ListMethodCallNode));
            // EntityListMethodCall is typed with no matching selector symbol. BooleanMethodCall
            // and BooleanMethod return to the usual pairing.
            EntityListMethodCall = new NonTerminal("entity_list_method_call", typeof(NativeNode.EntityListMethodCallNode));
            BooleanMethodCall = new NonTerminal("boolean_method_call", typeof(NativeNode.BooleanMethodCallNode));
            BooleanMethod = new NonTerminal("boolean_method");

            // GenericList is labelled "generic_list" but builds a GenericListDeclarationNode.
            // GenericListType has no node class.
            GenericList = new NonTerminal("generic_list", typeof(NativeNode.GenericListDeclarationNode));
            GenericListType = new NonTerminal("generic_list_type");
            // EntityDeclaration is typed, while EntityDeclarationType gets a label only.
            // NewInstance and TypeOf each have their own node class.
            EntityDeclaration = new NonTerminal("entity_declaration", typeof(NativeNode.EntityDeclarationNode));
            EntityDeclarationType = new NonTerminal("entity_declaration_type");
            NewInstance = new NonTerminal("new_instance", typeof(NativeNode.NewInstanceNode));
            TypeOf = new NonTerminal("type_of", typeof(NativeNode.TypeOfNode));

            // Optional input parameters, input parameters, parameter segments and a single segment
            // form four typed levels.
            OptionalInputParameters = new NonTerminal("optional_input_parameters", typeof(NativeNode.OptionalInputParametersNode));
            InputParameters = new NonTerminal("input_parameters", typeof(NativeNode.InputParametersNode));
            ParameterSegments = new NonTerminal("parameter_segments", typeof(NativeNode.ParameterSegmentsNode));
            ParameterSegment = new NonTerminal("parameter_segment", typeof(NativeNode.ParameterSegmentNode));
            // VariableType is label-only, while single and plural variable declarations each have
            // a node class.
            VariableType = new NonTerminal("variable_type");
            VariableDeclaration = new NonTerminal("variable_declaration", typeof(NativeNode.VariableDeclarationNode));
            VariableDeclarations = new NonTerminal("variable_declarations", typeof(NativeNode.VariableDeclarationsNode));

            // Binary expressions bind node classes to the expression and its operand forms,
            // including ComplexBinaryOperand and ParenthesizedOperand. The operator symbols,
            // general and per type, have no node class.
            BinaryOperatorExpression = new NonTerminal("binary_operator_expression", typeof(NativeNode.BinaryOperatorExpressionNode));
            ComplexBinaryOperand = new NonTerminal("complex_binary_operand", typeof(NativeNode.ComplexBinaryOperandNode));
            BinaryExpressionOperator = new NonTerminal("binary_expression_operator");
            BinaryOperand = new NonTerminal("binary_operand", typeof(NativeNode.BinaryOperandNode));
            ParenthesizedOperand = new NonTerminal("parenthesized_operand", typeof(NativeNode.ParenthesizedOperandNode));
            // Integer, decimal and date operators are separate symbols, so the operator allowed
            // can differ by operand type.
            IntegerBinaryOperator = new NonTerminal("integer_binary_operator");
            DecimalBinaryOperator = new NonTerminal("decimal_binary_operator");
            DateBinaryOperator = new NonTerminal("date_binary_operator");

            // OrderBy holds SortAssignments, which hold SortAssignment entries, all typed.
            // OrderByDirection has a label only.
            OrderBy = new NonTerminal("order_by", typeof(NativeNode.OrderByNode));
            SortAssignments = new NonTerminal("sort_assignments", typeof(NativeNode.SortAssignmentsNode));
            SortAssignment = new NonTerminal("sort_assignment", typeof(NativeNode.SortAssignmentNode));
            OrderByDirection = new NonTerminal("order_by_direction");

            // DynamicOrderBy mirrors OrderBy with its own three node classes, so static and
            // dynamic sorting stay distinct in the tree.
            DynamicOrderBy = new NonTerminal("dynamic_order_by", typeof(NativeNode.DynamicOrderByNode));
            DynamicSortAssignments = new NonTerminal("dynamic_sort_assignments", typeof(NativeNode.DynamicSortAssignmentsNode));
            DynamicSortAssignment = new NonTerminal("dynamic_sort_assignment", typeof(NativeNode.DynamicSortAssignmentNode));
            // MaximumNumberOfResults, PagingParameters and the uses statements each get a node
            // class.
            MaximumNumberOfResults = new NonTerminal("maximum_number_of_results", typeof(NativeNode.MaximumNumberOfResultsNode));
            PagingParameters = new NonTerminal("paging_parameters", typeof(NativeNode.PagingParametersNode));
            UsesStatements = new NonTerminal("uses_statements", typeof(NativeNode.UsesStatementsNode));
            UsesStatement = new NonTerminal("uses_statement", typeof(NativeNode.UsesStatementNode));

            // The case-insensitive compare call is typed, while CaseInsensitiveCompare is the
            // untyped selector. TextCompareParameterValue has its own node class.
            CaseInsensitiveCompareCall = new NonTerminal("case_insensitive_compare_call", typeof(NativeNode.CaseInsensitiveCompareNode));
            CaseInsensitiveCompare = new NonTerminal("case_insensitive_compare");
            TextCompareParameterValue = new NonTerminal("text_compare_parameter_value", typeof(NativeNode.TextCompareParameterValueNode));
            // Calendar math and debug calls are typed. Their selectors, including
            // DebugParameterizedMethod, have no node class.
            CalendarMathMethod = new NonTerminal("calendar_math_method");
            CalendarMathMethodCall = new NonTerminal("calendar_math_method_call", typeof(NativeNode.CalendarMathMethodCallNode));
            DebugMethodCall = new NonTerminal("debug_method_call", typeof(NativeNode.DebugMethodCallNode));
            DebugMethod = new NonTerminal("debug_method");
            DebugParameterizedMethod = new NonTerminal("debug_parameterized_method");
            // Nullable compare has a general and a text form, each with its own node class. The
            // operation and type selectors are label-only.
            NullableCompareMethodCall = new NonTerminal("nullable_compare_method_call", typeof(NativeNode.NullableCompareMethodCallNode));
            TextNullableCompareMethodCall = new NonTerminal("text_nullable_compare_method_call", typeof(NativeNode.TextNullableCompareMethodCallNode));
            TextNullableCompareOperations = new NonTerminal("text_nullable_compare_operations");
            NullableCompareTypes = new NonTerminal("nullable_compare_types");
            NullableCompareOperations = new NonTerminal("nullable_compare_methods");
            // Data binding nests variable assignments and single assignments, each typed.
            DataBindingMethodCall = new NonTerminal("data_binding_method_call", typeof(NativeNode.DataBindingMethodCallNode));
            DataBindingVariableAssignments = new NonTerminal("data_binding_variable_assignments", typeof(NativeNode.DataBindingVariableAssignmentsNode));
            DataBindingVariableAssignment = new NonTerminal("data_binding_assignment", typeof(NativeNode.DataBindingVariableAssignmentNode));
            // A field map block holds parameters, which hold single parameters, with a node class
            // at each level.
            FieldMapBlock = new NonTerminal("field_map_block", typeof(NativeNode.FieldMapBlockNode));
            FieldMapParameters = new NonTerminal("field_map_parameters", typeof(NativeNode.FieldMapParametersNode));
            FieldMapParameter = new NonTerminal("field_map_parameter", typeof(NativeNode.FieldMapParameterNode));
            // DynamicCreateMethodCall is typed and DynamicCreateMethod is its untyped selector.
            // The dynamic properties block and its properties list each have their own node class.
            DynamicCreateMethodCall = new NonTerminal("dynamic_create_method_call_node", typeof(NativeNode.DynamicCreateMethodCallNode));
            DynamicCreateMethod = new NonTerminal("dynamic_create_method");
            DynamicPropertiesBlock = new NonTerminal("dynamic_properties_block", typeof(NativeNode.DynamicPropertiesBlockNode));
            DynamicProperties = new NonTerminal("dynamic_properties", typeof(NativeNode.DynamicPropertiesNode));

            // The app-setting call is typed, while its parameters and method selector have labels
            // only.
            RetrieveAppSettingMethodCall = new NonTerminal("retrieve_app_setting_method_call", typeof(NativeNode.RetrieveAppSettingMethodCallNode));
            RetrieveAppSettingParameters = new NonTerminal("retrieve_app_settings_parameters");
            RetrieveAppSettingMethods = new NonTerminal("retrieve_app_setting_methods");
            // The async execute call is typed, and ExecutionPriorityParameter is created without a
            // node class.
            ExecuteAsyncMethodCall = new NonTerminal("execute_async_method_call", typeof(NativeNode.ExecuteAsyncMethodCallNode));
            ExecutionPriorityParameter = new NonTerminal("execution_priority_parameter");
            // Header and query inputs are separate typed symbols, so each kind of input keeps its
            // own node class.
            HeaderInputs = new NonTerminal("header_inputs", typeof(NativeNode.HeaderInputsNode));
            QueryInputs = new NonTerminal("query_inputs", typeof(NativeNode.QueryInputsNode));
            // Encryption and copy calls each pair a typed ...MethodCall with an untyped selector.
            EncryptionMethodCall = new NonTerminal("encryption_method_call", typeof(NativeNode.EncryptionMethodCallNode));
            EncryptionMethod = new NonTerminal("encryption_method");
            CopyMethodCall = new NonTerminal("copy_method_call", typeof(NativeNode.CopyMethodCallNode));
            CopyMethod = new NonTerminal("copy_methods");
        }
    }
}
