/*
 * Declares the Irony non-terminal symbols for the process language. These cover the kinds of
 * process definition and declaration, their inputs, outputs and annotations, and the statements,
 * method calls, lookups, expressions and blocks a process body can hold. Each symbol is a public
 * property, and Initialize fills every property declared here with a new NonTerminal that has a
 * display name and, for most symbols, the AST node class Irony builds for it. No Rule is set on
 * any symbol here, and Irony reports a non-terminal whose Rule is still null as a grammar error,
 * so productions have to be attached to these objects before the grammar data is built. The two
 * constructors only decide whether Initialize runs right away.
 */
using System;
using VelroLor.Grammar.Common.Grammar;
using VelroLor.Grammar.Process.Node;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Grammar
{
    /// <summary>
    /// Every property has a public setter, so any code can put a different NonTerminal in its
    /// place. Irony rules hold object references, so rules built before such a swap keep using the
    /// old object, and the new object starts with no productions of its own.
    /// </summary>
    public class ProcessNonTerminal : NonTerminalBase
    {
        #region Process Root

        /// <summary>
        /// The plural annotations symbol builds ProcessAnnotationsNode, while the singular
        /// ProcessAnnotation below is created without a node type. InputAnnotations and
        /// InputAnnotation further down are split the same way.
        /// </summary>
        public NonTerminal ProcessAnnotations { get; set; }
        public NonTerminal ProcessAnnotation { get; set; }
        /// <summary>
        /// ProcessRoot is created first in Initialize, but it has no rule attached here, so nothing
        /// in this class makes it the start symbol of a grammar.
        /// </summary>
        public NonTerminal ProcessRoot { get; set; }
        public NonTerminal ProcessDefinition { get; set; }
        /// <summary>
        /// Five declaration properties are each created as a separate NonTerminal named
        /// "process_declaration" with ProcessDeclarationNode: this one and the Rest, Soap, Grpc and
        /// External data transfer declarations. They build the same node class but stay distinct
        /// symbols, so a rule attached to one does not apply to the others.
        /// </summary>
        public NonTerminal ProcessDeclaration { get; set; }
        public NonTerminal DerivedProcessDefinition { get; set; }
        /// <summary>
        /// The derived forms follow the same pattern. This property and the derived Rest, Soap,
        /// Grpc and External declarations are five separate objects that all carry
        /// "derived_process_declaration" and DerivedProcessDeclarationNode.
        /// </summary>
        public NonTerminal DerivedProcessDeclaration { get; set; }
        public NonTerminal ViewProcessDefinition { get; set; }
        public NonTerminal ViewProcessDeclaration { get; set; }
        /// <summary>
        /// Each data transfer definition gets a name and node class of its own, in both plain and
        /// derived form, for Rest, Soap, Grpc and External. Each matching declaration reuses the
        /// shared plain or derived declaration name and node, so in the built tree only the
        /// definition nodes tell the transports apart.
        /// </summary>
        public NonTerminal RestDataTransferProcessDefinition { get; set; }
        public NonTerminal RestDataTransferProcessDeclaration { get; set; }
        public NonTerminal DerivedRestDataTransferProcessDefinition { get; set; }
        public NonTerminal DerivedRestDataTransferProcessDeclaration { get; set; }
        public NonTerminal SoapDataTransferProcessDefinition { get; set; }
        public NonTerminal SoapDataTransferProcessDeclaration { get; set; }
        public NonTerminal DerivedSoapDataTransferProcessDefinition { get; set; }
        public NonTerminal DerivedSoapDataTransferProcessDeclaration { get; set; }
        public NonTerminal GrpcDataTransferProcessDefinition { get; set; }
        public NonTerminal GrpcDataTransferProcessDeclaration { get; set; }
        public NonTerminal DerivedGrpcDataTransferProcessDefinition { get; set; }
        public NonTerminal DerivedGrpcDataTransferProcessDeclaration { get; set; }
        /// <summary>
        /// ProcessInputs and ProcessOutputs each build their own node. HeaderInputs and QueryInputs
        /// near the end of the list are separate input symbols with node classes of their own.
        /// </summary>
        public NonTerminal ProcessInputs { get; set; }
        public NonTerminal ProcessOutputs { get; set; }
        /// <summary>
        /// The gRPC and REST endpoints are separate symbols with separate node classes, so tree
        /// code can tell the endpoint kind from the node type alone.
        /// </summary>
        public NonTerminal GrpcServiceEndpoint { get; set; }
        public NonTerminal RestServiceEndpoint { get; set; }

        public NonTerminal InputAnnotations { get; set; }
        public NonTerminal InputAnnotation { get; set; }

        /// <summary>
        /// Unlike the data transfer declarations, the redo and reversal definitions and
        /// declarations each have a unique name and a unique node class.
        /// </summary>
        public NonTerminal RedoProcessDefinition { get; set; }
        public NonTerminal RedoProcessDeclaration { get; set; }

        public NonTerminal ReversalProcessDefinition { get; set; }
        public NonTerminal ReversalProcessDeclaration { get; set; }

        // Validation Methods
        public NonTerminal ValidationCheck { get; set; }
        /// <summary>
        /// Together with ValidationCheck above, the validation group holds nine symbols. Only
        /// ValidationResultHandlerLine, ValidationResultMethod and ValidationMethod are created
        /// without a node type; the other six build their own node classes.
        /// </summary>
        public NonTerminal ValidationTestBlock { get; set; }
        public NonTerminal ValidationResultHandler { get; set; }
        public NonTerminal ValidationResultHandlerBlockBody { get; set; }
        public NonTerminal ValidationResultHandlerLine { get; set; }
        public NonTerminal ValidationResultMethodCall { get; set; }
        public NonTerminal ValidationResultMethod { get; set; }
        public NonTerminal ValidationMethodCall { get; set; }
        public NonTerminal ValidationMethod { get; set; }


        /// <summary>
        /// ShapeComment and ProcessDescriptionComment are ordinary non-terminals with node classes.
        /// Any comment text that a rule routes through them therefore ends up as a node in the
        /// tree.
        /// </summary>
        public NonTerminal ShapeComment { get; set; }
        public NonTerminal ProcessDescriptionComment { get; set; }

        /// <summary>
        /// The four variable symbols each build their own node. The qualified-name symbols that
        /// Initialize creates next to them are declared in the base class.
        /// </summary>
        public NonTerminal VariableAssignment { get; set; }
        public NonTerminal VariableAssignments { get; set; }
        public NonTerminal VariableCast { get; set; }
        public NonTerminal LocalVariableAssignment { get; set; }

        /// <summary>
        /// InitializerValue builds its own node. InitializerMethodCall further down is created
        /// without one.
        /// </summary>
        public NonTerminal InitializerValue { get; set; }

        /// <summary>
        /// A URI template is split into a path and a query, and each is a list of particles.
        /// UriAssignment, UriParameter, ParameterValue and SimpleParameterValue also build nodes of
        /// their own.
        /// </summary>
        public NonTerminal UriTemplate { get; set; }
        public NonTerminal UriPath { get; set; }
        public NonTerminal UriPathParticles { get; set; }
        public NonTerminal UriPathParticle { get; set; }
        public NonTerminal UriQuery { get; set; }
        public NonTerminal UriQueryParticles { get; set; }
        public NonTerminal UriQueryParticle { get; set; }
        public NonTerminal UriAssignment { get; set; }
        public NonTerminal UriParameter { get; set; }
        public NonTerminal ParameterValue { get; set; }
        public NonTerminal SimpleParameterValue { get; set; }
        /// <summary>
        /// ProcessBody, BlockBody and ProcessLine each build a node. ProcessStatement is the only
        /// symbol in this run with no node type.
        /// </summary>
        public NonTerminal ProcessBody { get; set; }
        public NonTerminal BlockBody { get; set; }
        public NonTerminal ProcessLine { get; set; }
        public NonTerminal ProcessStatement { get; set; }
        /// <summary>
        /// ExecuteProcessCall builds its own node, separate from the six service call symbols
        /// below. Those six cover a plain and a "renravel" form for each of SOAP, gRPC and REST.
        /// </summary>
        public NonTerminal ExecuteProcessCall { get; set; }
        public NonTerminal ExecuteSoapServiceProcessCall { get; set; }
        public NonTerminal ExecuteRenravelSoapServiceProcessCall { get; set; }
        public NonTerminal ExecuteGrpcServiceProcessCall { get; set; }
        public NonTerminal ExecuteRenravelGrpcServiceProcessCall { get; set; }
        public NonTerminal ExecuteRestServiceProcessCall { get; set; }
        public NonTerminal ExecuteRenravelRestServiceProcessCall { get; set; }
        public NonTerminal ExecuteAttachedProcessCall { get; set; }
        public NonTerminal ExecuteAttachedProcess { get; set; }
        public NonTerminal ExecuteDerivedProcessCall { get; set; }
        public NonTerminal ExecuteDerivedProcess { get; set; }
        /// <summary>
        /// ExecuteProcessBody and ExecuteExternalProcessBody build different node classes, which
        /// keeps the body of an external process call apart from the body of an ordinary one.
        /// </summary>
        public NonTerminal ExecuteProcessBody { get; set; }
        public NonTerminal ExecuteExternalProcessCall { get; set; }
        public NonTerminal ExecuteExternalProcessBody { get; set; }
        public NonTerminal ExternalDataTransferProcessDefinition { get; set; }
        public NonTerminal ExternalDataTransferProcessDeclaration { get; set; }
        public NonTerminal DerivedExternalDataTransferProcessDefinition { get; set; }
        public NonTerminal DerivedExternalDataTransferProcessDeclaration { get; set; }
        /// <summary>
        /// Each event and entity operation in this run is a call symbol that builds its own node.
        /// EventDetailMethod, EntityFactoryMethod, RetrieveHistoryMethod and EventReverseMethod are
        /// the bare partners, created without a node type.
        /// </summary>
        public NonTerminal ExecuteEventMethodCall { get; set; }
        public NonTerminal SaveEntitiesMethodCall { get; set; }
        public NonTerminal DeleteEntitiesMethodCall { get; set; }
        public NonTerminal EventDetailMethodCall { get; set; }
        public NonTerminal EventDetailMethod { get; set; }
        public NonTerminal EntityFactoryMethodCall { get; set; }
        /// <summary>
        /// EntityFactoryParameterValue has no node type, unlike ParameterValue and
        /// SimpleParameterValue, which both build nodes.
        /// </summary>
        public NonTerminal EntityFactoryParameterValue { get; set; }
        public NonTerminal EntityFactoryMethod { get; set; }
        public NonTerminal ScheduleEventMethodCall { get; set; }
        public NonTerminal ExecuteAllScheduledEventsMethodCall { get; set; }
        public NonTerminal LoadResultsMethodCall { get; set; }
        public NonTerminal RetrieveHistoryMethod { get; set; }
        public NonTerminal RetrieveHistoryMethodCall { get; set; }
        public NonTerminal PropertyChangesMethodCall { get; set; }
        public NonTerminal EventReverseMethod { get; set; }
        public NonTerminal EventReverseMethodCall { get; set; }
        /// <summary>
        /// The retrieve and update input parameter calls each build their own node.
        /// InputAssignments builds a list node, while OptionalInputAssignment has none.
        /// </summary>
        public NonTerminal RetrieveInputParameterMethodCall { get; set; }
        public NonTerminal UpdateInputParameterMethodCall { get; set; }
        public NonTerminal InputAssignments { get; set; }
        public NonTerminal OptionalInputAssignment { get; set; }
        /// <summary>
        /// TestAddMethodCall and TestMethodCall are separate symbols with separate nodes, and
        /// TestMethod is the bare partner.
        /// </summary>
        public NonTerminal TestAddMethodCall { get; set; }
        public NonTerminal TestMethodCall { get; set; }
        public NonTerminal TestMethod { get; set; }
        /// <summary>
        /// The three loop kinds each have a node class of their own, so code that walks the tree
        /// can tell foreach, for and while apart by node type.
        /// </summary>
        public NonTerminal ForEachBlock { get; set; }
        public NonTerminal ForBlock { get; set; }
        public NonTerminal WhileBlock { get; set; }
        /// <summary>
        /// BooleanExpression, BooleanValue and BooleanValues build nodes, but BooleanOperator does
        /// not.
        /// </summary>
        public NonTerminal BooleanExpression { get; set; }
        public NonTerminal BooleanOperator { get; set; }
        public NonTerminal BooleanValue { get; set; }
        public NonTerminal BooleanValues { get; set; }
        /// <summary>
        /// The if block, the else block and each else-if block build separate nodes. ElseIfBlocks
        /// builds its own node as the grouping symbol for the else-if blocks.
        /// </summary>
        public NonTerminal IfBlock { get; set; }
        public NonTerminal ElseBlock { get; set; }
        public NonTerminal ElseIfBlock { get; set; }
        public NonTerminal ElseIfBlocks { get; set; }
        /// <summary>
        /// MakeChoice, its body and each option build their own nodes.
        /// </summary>
        public NonTerminal MakeChoice { get; set; }
        public NonTerminal MakeChoiceBody { get; set; }
        public NonTerminal MakeChoiceOption { get; set; }
        /// <summary>
        /// InitializerMethodCall is the one symbol ending in MethodCall that is created without a
        /// node type. Every other MethodCall symbol in this class gets a node class.
        /// </summary>
        public NonTerminal InitializerMethodCall { get; set; }
        /// <summary>
        /// The pairing used throughout the class: the MethodCall symbol carries the node class, and
        /// its bare Method partner has no node type. This holds for every Method/MethodCall pair
        /// declared here.
        /// </summary>
        public NonTerminal TextMethodCall { get; set; }
        public NonTerminal TextMethod { get; set; }
        public NonTerminal ConvertMethodCall { get; set; }
        public NonTerminal ConvertMethod { get; set; }
        public NonTerminal DataLookupMethod { get; set; }
        public NonTerminal DataLookupMethodCall { get; set; }
        /// <summary>
        /// ComplexDataLookupMethodCall sits beside the plain DataLookupMethodCall. The exist,
        /// not-exist, join and columns lookups each have a call symbol with its own node, while
        /// ExistQueries, NotExistQueries and JoinQueries build the grouping nodes.
        /// </summary>
        public NonTerminal ComplexDataLookupMethodCall { get; set; }
        public NonTerminal ExistQueries { get; set; }
        public NonTerminal NotExistQueries { get; set; }
        public NonTerminal ExistQueryLookupMethodCall { get; set; }
        public NonTerminal NotExistQueryLookupMethodCall { get; set; }
        public NonTerminal JoinQueries { get; set; }
        public NonTerminal JoinQuery { get; set; }
        public NonTerminal JoinDataLookupMethodCall { get; set; }
        /// <summary>
        /// Columns and Column form a list-and-item pair, and both build nodes.
        /// </summary>
        public NonTerminal Columns { get; set; }
        public NonTerminal Column { get; set; }
        public NonTerminal ColumnsLookupMethodCall { get; set; }
        public NonTerminal EventLookupMethod { get; set; }
        public NonTerminal EventLookupMethodCall { get; set; }
        /// <summary>
        /// ListLookupMethod is bare and ListLookupMethodCall builds ListLookupMethodCallNode, like
        /// the event lookup pair above it.
        /// </summary>
        public NonTerminal ListLookupMethod { get; set; }
        public NonTerminal ListLookupMethodCall { get; set; }
        /// <summary>
        /// SearchCriteriaExpression and SearchCriteriaExpressions form an item-and-list pair, and
        /// each builds its own node.
        /// </summary>
        public NonTerminal SearchCriteriaExpression { get; set; }
        public NonTerminal SearchCriteriaExpressions { get; set; }
        /// <summary>
        /// The typed helpers (decimal, date, date math, list and boolean here, plus integer and
        /// calendar math further down) each pair a bare method symbol with a call symbol that
        /// builds its own node.
        /// </summary>
        public NonTerminal DecimalMethod { get; set; }
        public NonTerminal DecimalMethodCall { get; set; }
        public NonTerminal DateMethod { get; set; }
        public NonTerminal DateMethodCall { get; set; }
        public NonTerminal DateMathMethod { get; set; }
        public NonTerminal DateMathMethodCall { get; set; }
        public NonTerminal ListMethod { get; set; }
        public NonTerminal ListMethodCall { get; set; }
        /// <summary>
        /// EntityListMethodCall has no bare Method partner, unlike ListMethodCall, which pairs with
        /// ListMethod.
        /// </summary>
        public NonTerminal EntityListMethodCall { get; set; }
        public NonTerminal BooleanMethodCall { get; set; }
        public NonTerminal BooleanMethod { get; set; }
        /// <summary>
        /// GenericList and EntityDeclaration build nodes. Their type symbols, GenericListType and
        /// EntityDeclarationType, do not.
        /// </summary>
        public NonTerminal GenericList { get; set; }
        public NonTerminal GenericListType { get; set; }
        public NonTerminal EntityDeclaration { get; set; }
        public NonTerminal EntityDeclarationType { get; set; }
        /// <summary>
        /// NewInstance and TypeOf each build a node of their own.
        /// </summary>
        public NonTerminal NewInstance { get; set; }
        public NonTerminal TypeOf { get; set; }
        /// <summary>
        /// OptionalInputParameters and InputParameters build separate nodes. ParameterSegments and
        /// ParameterSegment are a further list-and-item pair.
        /// </summary>
        public NonTerminal OptionalInputParameters { get; set; }
        public NonTerminal InputParameters { get; set; }
        public NonTerminal ParameterSegments { get; set; }
        public NonTerminal ParameterSegment { get; set; }
        /// <summary>
        /// VariableType is bare, while VariableDeclaration and VariableDeclarations both build
        /// nodes.
        /// </summary>
        public NonTerminal VariableType { get; set; }
        public NonTerminal VariableDeclaration { get; set; }
        public NonTerminal VariableDeclarations { get; set; }
        /// <summary>
        /// BinaryOperatorExpression, ParenthesizedOperand, ComplexBinaryOperand and BinaryOperand
        /// build nodes. The operator symbols (the general BinaryExpressionOperator and the integer,
        /// decimal and date ones) all have no node type.
        /// </summary>
        public NonTerminal BinaryOperatorExpression { get; set; }
        public NonTerminal ParenthesizedOperand { get; set; }
        public NonTerminal ComplexBinaryOperand { get; set; }
        public NonTerminal BinaryOperand { get; set; }
        public NonTerminal BinaryExpressionOperator { get; set; }
        public NonTerminal IntegerBinaryOperator { get; set; }
        public NonTerminal DecimalBinaryOperator { get; set; }
        public NonTerminal DateBinaryOperator { get; set; }
        /// <summary>
        /// Static and dynamic ordering run in parallel. OrderBy, SortAssignments and
        /// SortAssignment, and DynamicOrderBy, DynamicSortAssignments and DynamicSortAssignment,
        /// each build their own nodes. OrderByDirection is bare and has no dynamic counterpart.
        /// </summary>
        public NonTerminal OrderBy { get; set; }
        public NonTerminal SortAssignments { get; set; }
        public NonTerminal SortAssignment { get; set; }
        public NonTerminal OrderByDirection { get; set; }
        public NonTerminal DynamicOrderBy { get; set; }
        public NonTerminal DynamicSortAssignments { get; set; }
        public NonTerminal DynamicSortAssignment { get; set; }
        /// <summary>
        /// MaximumNumberOfResults and PagingParameters each build their own node.
        /// </summary>
        public NonTerminal MaximumNumberOfResults { get; set; }
        public NonTerminal PagingParameters { get; set; }
        /// <summary>
        /// UsesStatements and UsesStatement are a list-and-item pair, and both build nodes.
        /// </summary>
        public NonTerminal UsesStatements { get; set; }
        public NonTerminal UsesStatement { get; set; }
        /// <summary>
        /// CaseInsensitiveCompareCall builds a node, while CaseInsensitiveCompare is bare.
        /// TextCompareParameterValue builds a node of its own.
        /// </summary>
        public NonTerminal CaseInsensitiveCompareCall { get; set; }
        public NonTerminal CaseInsensitiveCompare { get; set; }
        public NonTerminal TextCompareParameterValue { get; set; }
        public NonTerminal CalendarMathMethod { get; set; }
        public NonTerminal CalendarMathMethodCall { get; set; }
        /// <summary>
        /// Debug has two bare method symbols, DebugMethod and DebugParameterizedMethod, beside the
        /// single call symbol that builds DebugMethodCallNode.
        /// </summary>
        public NonTerminal DebugMethodCall { get; set; }
        public NonTerminal DebugMethod { get; set; }
        public NonTerminal DebugParameterizedMethod { get; set; }
        /// <summary>
        /// Nullable comparison has two call symbols with their own nodes, a general one and a text
        /// one. The three symbols for types and operations are bare.
        /// </summary>
        public NonTerminal NullableCompareMethodCall { get; set; }
        public NonTerminal TextNullableCompareMethodCall { get; set; }
        public NonTerminal TextNullableCompareOperations { get; set; }
        public NonTerminal NullableCompareTypes { get; set; }
        public NonTerminal NullableCompareOperations { get; set; }
        /// <summary>
        /// The data binding call, its assignment list and each assignment build separate nodes.
        /// </summary>
        public NonTerminal DataBindingMethodCall { get; set; }
        public NonTerminal DataBindingVariableAssignments { get; set; }
        public NonTerminal DataBindingVariableAssignment { get; set; }
        /// <summary>
        /// The field map block, its parameter list and each parameter build separate nodes.
        /// </summary>
        public NonTerminal FieldMapBlock { get; set; }
        public NonTerminal FieldMapParameters { get; set; }
        public NonTerminal FieldMapParameter { get; set; }
        /// <summary>
        /// DynamicCreateMethodCall builds a node, and DynamicCreateMethod is bare. The properties
        /// block and the properties list each build their own node.
        /// </summary>
        public NonTerminal DynamicCreateMethodCall { get; set; }
        public NonTerminal DynamicCreateMethod { get; set; }
        public NonTerminal DynamicPropertiesBlock { get; set; }
        public NonTerminal DynamicProperties { get; set; }
        /// <summary>
        /// Retrieving an app setting uses one call symbol with a node and two bare symbols for its
        /// parameters and methods.
        /// </summary>
        public NonTerminal RetrieveAppSettingMethodCall { get; set; }
        public NonTerminal RetrieveAppSettingParameters { get; set; }
        public NonTerminal RetrieveAppSettingMethods { get; set; }
        /// <summary>
        /// ExecuteAsyncMethodCall builds a node, while ExecutionPriorityParameter has no node type.
        /// </summary>
        public NonTerminal ExecuteAsyncMethodCall { get; set; }
        public NonTerminal ExecutionPriorityParameter { get; set; }
        public NonTerminal HeaderInputs { get; set; }
        public NonTerminal QueryInputs { get; set; }
        /// <summary>
        /// Integer, encryption, random and copy each pair a bare method symbol with a call symbol
        /// that builds its own node. Where they sit in this list has no effect, since Initialize
        /// creates them in a different order.
        /// </summary>
        public NonTerminal IntegerMethodCall { get; set; }
        public NonTerminal IntegerMethod { get; set; }
        public NonTerminal EncryptionMethodCall { get; set; }
        public NonTerminal EncryptionMethod { get; set; }
        public NonTerminal RandomMethod { get; set; }
        public NonTerminal RandomMethodCall { get; set; }
        public NonTerminal CopyMethodCall { get; set; }
        public NonTerminal CopyMethod { get; set; }

        #endregion

        /// <summary>
        /// With true, this behaves like the parameterless constructor. With false, every property
        /// declared in this class stays null until Initialize is called; for example, new
        /// ProcessNonTerminal(false).ProcessRoot is null, so any code that reads the properties
        /// before Initialize gets null.
        /// </summary>
        public ProcessNonTerminal(bool initialize)
        {
            if (initialize)
            {
                Initialize();
            }
        }

        /// <summary>
        /// The parameterless form always initializes, so every property declared here refers to a
        /// new NonTerminal once construction returns.
        /// </summary>
        public ProcessNonTerminal()
        {
            Initialize();
        }

        /// <summary>
        /// Assigns a new object to every property declared in this class, plus three properties
        /// from the base class. No statement reads another property, so their order does not
        /// matter. Calling it again replaces every instance: after a second call, ProcessRoot is a
        /// different object from the one any earlier rule captured, and that earlier rule keeps the
        /// old one.
        /// </summary>
        public void Initialize()
        {
            #region Root

            // Irony's NonTerminal(name, nodeType) takes a display name and the AST node class to
            // create for this symbol when the tree is built. Irony tells symbols apart by object,
            // not by this name, which is why several properties below can share a single name.
            ProcessRoot = new NonTerminal("process_root", typeof(ProcessRootNode));
            ProcessDefinition = new NonTerminal("process_definition", typeof(ProcessDefinitionNode));
            ProcessDeclaration = new NonTerminal("process_declaration", typeof(ProcessDeclarationNode));
            DerivedProcessDefinition = new NonTerminal("derived_process_definition", typeof(DerivedProcessDefinitionNode));
            DerivedProcessDeclaration = new NonTerminal("derived_process_declaration", typeof(DerivedProcessDeclarationNode));
            ViewProcessDefinition = new NonTerminal("view_process_definition", typeof(ViewProcessDefinitionNode));
            ViewProcessDeclaration = new NonTerminal("view_process_declaration", typeof(ViewProcessDeclarationNode));
            RestDataTransferProcessDefinition = new NonTerminal("rest_data_transfer_process_definition", typeof(RestDataTransferProcessDefinitionNode));
            RestDataTransferProcessDeclaration = new NonTerminal("process_declaration", typeof(ProcessDeclarationNode));
            DerivedRestDataTransferProcessDefinition = new NonTerminal("derived_rest_data_transfer_process_definition", typeof(DerivedRestDataTransferProcessDefinitionNode));
            DerivedRestDataTransferProcessDeclaration = new NonTerminal("derived_process_declaration", typeof(DerivedProcessDeclarationNode));
            SoapDataTransferProcessDefinition = new NonTerminal("soap_data_transfer_process_definition", typeof(SoapDataTransferProcessDefinitionNode));
            SoapDataTransferProcessDeclaration = new NonTerminal("process_declaration", typeof(ProcessDeclarationNode));
            DerivedSoapDataTransferProcessDefinition = new NonTerminal("derived_soap_data_transfer_process_definition", typeof(DerivedSoapDataTransferProcessDefinitionNode));
            DerivedSoapDataTransferProcessDeclaration = new NonTerminal("derived_process_declaration", typeof(DerivedProcessDeclarationNode));
            GrpcDataTransferProcessDefinition = new NonTerminal("grpc_data_transfer_process_definition", typeof(GrpcDataTransferProcessDefinitionNode));
            GrpcDataTransferProcessDeclaration = new NonTerminal("process_declaration", typeof(ProcessDeclarationNode));
            DerivedGrpcDataTransferProcessDefinition = new NonTerminal("derived_grpc_data_transfer_process_definition", typeof(DerivedGrpcDataTransferProcessDefinitionNode));
            DerivedGrpcDataTransferProcessDeclaration = new NonTerminal("derived_process_declaration", typeof(DerivedProcessDeclarationNode));
            ProcessAnnotations = new NonTerminal("process_annotations", typeof(ProcessAnnotationsNode));
            // The single-argument constructor sets no AST node class. The same holds for every
            // bare symbol created in this method.
            ProcessAnnotation = new NonTerminal("process_annotation");
            ProcessInputs = new NonTerminal("process_inputs", typeof(ProcessInputsNode));
            ProcessOutputs = new NonTerminal("process_outputs", typeof(ProcessOutputsNode));
            GrpcServiceEndpoint = new NonTerminal("grpc_service_endpoint", typeof(GrpcServiceEndpointNode));
            RestServiceEndpoint = new NonTerminal("rest_service_endpoint", typeof(RestServiceEndpointNode));
            InputAnnotations = new NonTerminal("input_annotations", typeof(InputAnnotationsNode));
            InputAnnotation = new NonTerminal("input_annotation");
            RedoProcessDefinition = new NonTerminal("redo_process_definition", typeof(RedoProcessDefinitionNode));
            RedoProcessDeclaration = new NonTerminal("redo_process_declaration", typeof(RedoProcessDeclarationNode));
            ReversalProcessDefinition = new NonTerminal("reversal_process_definition", typeof(ReversalProcessDefinitionNode));
            ReversalProcessDeclaration = new NonTerminal("reversal_process_declaration", typeof(ReversalProcessDeclarationNode));

            // Validation
            ValidationCheck = new NonTerminal("validation_check", typeof(ValidationCheckNode));
            ValidationTestBlock = new NonTerminal("validation_test_block", typeof(ValidationTestBlockNode));
            ValidationResultHandler = new NonTerminal("validation_result_handler", typeof(ValidationResultHandlerNode));
            ValidationResultHandlerBlockBody = new NonTerminal("validation_result_handler_block_body", typeof(ValidationResultHandlerBlockBodyNode));
            ValidationResultHandlerLine = new NonTerminal("validation_result_handler_line");
            ValidationResultMethodCall = new NonTerminal("validation_result_method_call", typeof(ValidationResultMethodCallNode));
            ValidationResultMethod = new NonTerminal("validation_result_method");
            ValidationMethodCall = new NonTerminal("validation_method_call", typeof(ValidationMethodCallNode));
            ValidationMethod = new NonTerminal("validation_method");


            // Comments and documentation

            ShapeComment = new NonTerminal("shape_comment", typeof(ShapeCommentNode));
            ProcessDescriptionComment = new NonTerminal("process_description_comment", typeof(ProcessDescriptionCommentNode));

            VariableAssignment = new NonTerminal("variable_assignment", typeof(VariableAssignmentNode));
            VariableAssignments = new NonTerminal("variable_assignments", typeof(VariableAssignmentsNode));
            VariableCast = new NonTerminal("variable_cast", typeof(VariableCastNode));
            // These three properties are not declared in this class; they come from
            // NonTerminalBase. They are re-created here along with the process symbols, which
            // replaces whatever objects they held before.
            QualifiedName = new NonTerminal("qualified_name", typeof(QualifiedNameNode));
            QualifiedNameSegments = new NonTerminal("qualified_name_segments", typeof(QualifiedNameSegmentsNode));
            QualifiedNameSegment = new NonTerminal("qualified_name_segment", typeof(QualifiedNameSegmentNode));

            LocalVariableAssignment = new NonTerminal("local_variable_assignment", typeof(LocalVariableAssignmentNode));

            InitializerValue = new NonTerminal("initializer_value", typeof(InitializerValueNode));

            UriTemplate = new NonTerminal("uri_template", typeof(UriTemplateNode));
            UriPath = new NonTerminal("uri_path", typeof(UriPathNode));
            UriPathParticles = new NonTerminal("uri_path_particles", typeof(UriPathParticlesNode));
            UriPathParticle = new NonTerminal("uri_path_particle", typeof(UriPathParticleNode));
            UriQuery = new NonTerminal("uri_query", typeof(UriQueryNode));
            // UriQueryParticles is created with the name "uri_query", the same as UriQuery. The
            // two therefore differ only as objects and by node class: UriQueryNode versus
            // UriQueryParticlesNode.
            UriQueryParticles = new NonTerminal("uri_query", typeof(UriQueryParticlesNode));
            UriQueryParticle = new NonTerminal("uri_query_particle", typeof(UriQueryParticleNode));
            UriAssignment = new NonTerminal("uri_assignment", typeof(UriAssignmentNode));
            UriParameter = new NonTerminal("uri_parameter", typeof(UriParameterNode));
            ParameterValue = new NonTerminal("parameter_value", typeof(ParameterValueNode));
            SimpleParameterValue = new NonTerminal("simple_parameter_Value", typeof(SimpleParameterValueNode));
            // ProcessBody is created under the name "process_lines", so anything that reports
            // symbols by name shows that string rather than the property name.
            ProcessBody = new NonTerminal("process_lines", typeof(ProcessBodyNode));
            BlockBody = new NonTerminal("block_body", typeof(BlockBodyNode));
            ProcessLine = new NonTerminal("process_line", typeof(ProcessLineNode));
            ProcessStatement = new NonTerminal("process_statement");
            ExecuteProcessCall = new NonTerminal("execute_process_call", typeof(ExecuteProcessCallNode));
            // The SOAP, REST and gRPC service calls share the name "execute_service_process_call",
            // and their "renravel" forms share "execute_renravel_service_process_call". In each
            // group only the node type tells the protocols apart.
            ExecuteSoapServiceProcessCall = new NonTerminal("execute_service_process_call", typeof(ExecuteSoapServiceProcessCallNode));
            ExecuteRenravelSoapServiceProcessCall = new NonTerminal("execute_renravel_service_process_call", typeof(ExecuteRenravelSoapServiceProcessCallNode));
            ExecuteRestServiceProcessCall = new NonTerminal("execute_service_process_call", typeof(ExecuteRestServiceProcessCallNode));
            ExecuteRenravelRestServiceProcessCall = new NonTerminal("execute_renravel_service_process_call", typeof(ExecuteRenravelRestServiceProcessCallNode));
            ExecuteGrpcServiceProcessCall = new NonTerminal("execute_service_process_call", typeof(ExecuteGrpcServiceProcessCallNode));
            ExecuteRenravelGrpcServiceProcessCall = new NonTerminal("execute_renravel_service_process_call", typeof(ExecuteRenravelGrpcServiceProcessCallNode));
            // ExecuteAttachedProcessCall builds ExecuteAttachedProcessNode. The
            // ExecuteAttachedProcess symbol below has no node type.
            ExecuteAttachedProcessCall = new NonTerminal("execute_attached_process_call", typeof(ExecuteAttachedProcessNode));
            ExecuteAttachedProcess = new NonTerminal("execute_attached_process");
            // The derived process call is named "execute_derived_entity_process_call" and builds
            // ExecuteDerivedProcessNode. Its partner ExecuteDerivedProcess is bare.
            ExecuteDerivedProcessCall = new NonTerminal("execute_derived_entity_process_call", typeof(ExecuteDerivedProcessNode));
            ExecuteDerivedProcess = new NonTerminal("execute_derived_entity_process");
            ExecuteProcessBody = new NonTerminal("execute_process_body", typeof(ExecuteProcessBodyNode));

            // External Process

            ExecuteExternalProcessCall = new NonTerminal("execute_external_process_call", typeof(ExecuteExternalProcessCallNode));
            ExecuteExternalProcessBody = new NonTerminal("execute_external_process_body", typeof(ExecuteExternalProcessBodyNode));

            ExternalDataTransferProcessDefinition = new NonTerminal("external_data_transfer_process_definition", typeof(ExternalDataTransferProcessDefinitionNode));
            ExternalDataTransferProcessDeclaration = new NonTerminal("process_declaration", typeof(ProcessDeclarationNode));
            DerivedExternalDataTransferProcessDefinition = new NonTerminal("derived_external_data_transfer_process_definition", typeof(DerivedExternalDataTransferProcessDefinitionNode));
            DerivedExternalDataTransferProcessDeclaration = new NonTerminal("derived_process_declaration", typeof(DerivedProcessDeclarationNode));


            ExecuteEventMethodCall = new NonTerminal("execute_event_method_call", typeof(ExecuteEventMethodCallNode));
            SaveEntitiesMethodCall = new NonTerminal("save_entities_method_call", typeof(SaveEntitiesMethodCallNode));
            DeleteEntitiesMethodCall = new NonTerminal("delete_entities_method_call", typeof(DeleteEntitiesMethodCallNode));
            EventDetailMethodCall = new NonTerminal("event_detail_method_call", typeof(EventDetailMethodCallNode));
            EventDetailMethod = new NonTerminal("event_detail_method");
            EntityFactoryMethodCall = new NonTerminal("entity_factory_method_call", typeof(EntityFactoryMethodCallNode));
            EntityFactoryParameterValue = new NonTerminal("entity_factory_parameter_value");
            EntityFactoryMethod = new NonTerminal("entity_factory_method");
            ScheduleEventMethodCall = new NonTerminal("schedule_event_method_call", typeof(ScheduleEventMethodCallNode));
            ExecuteAllScheduledEventsMethodCall = new NonTerminal("execute_all_scheduled_events_method_call", typeof(ExecuteAllScheduledEventsMethodCallNode));
            LoadResultsMethodCall = new NonTerminal("load_results_method_call", typeof(LoadResultsMethodCallNode));
            RetrieveHistoryMethod = new NonTerminal("retrieve_history_method");
            RetrieveHistoryMethodCall = new NonTerminal("retrieve_history_method_call", typeof(RetrieveHistoryMethodCallNode));
            PropertyChangesMethodCall = new NonTerminal("property_changes_method_call", typeof(PropertyChangesMethodCallNode));
            EventReverseMethod = new NonTerminal("event_reverse_method");
            EventReverseMethodCall = new NonTerminal("event_reverse_method_call", typeof(EventReverseMethodCallNode));
            RetrieveInputParameterMethodCall = new NonTerminal("retrieve_input_parameter_method_call", typeof(RetrieveInputParameterMethodCallNode));
            UpdateInputParameterMethodCall = new NonTerminal("update_input_parameter_method_call", typeof(UpdateInputParameterMethodCallNode));
            InputAssignments = new NonTerminal("input_assignments", typeof(InputAssignmentsNode));
            // The singular property OptionalInputAssignment is created under the plural name
            // "optional_input_assignments".
            OptionalInputAssignment = new NonTerminal("optional_input_assignments");
            TestAddMethodCall = new NonTerminal("test_add_method_call", typeof(TestAddMethodCallNode));
            TestMethodCall = new NonTerminal("test_method_call", typeof(TestMethodCallNode));
            TestMethod = new NonTerminal("test_method");
            ForEachBlock = new NonTerminal("foreach_block", typeof(ForEachBlockNode));
            ForBlock = new NonTerminal("for_block", typeof(ForBlockNode));
            WhileBlock = new NonTerminal("while_block", typeof(WhileBlockNode));
            BooleanExpression = new NonTerminal("boolean_expression", typeof(BooleanExpressionNode));
            BooleanOperator = new NonTerminal("boolean_operator");
            BooleanValue = new NonTerminal("boolean_value", typeof(BooleanValueNode));
            BooleanValues = new NonTerminal("boolean_values", typeof(BooleanValuesNode));
            IfBlock = new NonTerminal("if_block", typeof(IfBlockNode));
            ElseBlock = new NonTerminal("else_block", typeof(ElseBlockNode));
            ElseIfBlock = new NonTerminal("else_if_block", typeof(ElseIfBlockNode));
            ElseIfBlocks = new NonTerminal("else_if_blocks", typeof(ElseIfBlocksNode));
            MakeChoice = new NonTerminal("make_choice", typeof(MakeChoiceNode));
            MakeChoiceBody = new NonTerminal("make_choice_body", typeof(MakeChoiceBodyNode));
            MakeChoiceOption = new NonTerminal("make_choice_option", typeof(MakeChoiceOptionNode));
            InitializerMethodCall = new NonTerminal("initializer_method_call");
            TextMethodCall = new NonTerminal("text_method_call", typeof(TextMethodCallNode));
            TextMethod = new NonTerminal("text_method");
            ConvertMethodCall = new NonTerminal("convert_method_call", typeof(ConvertMethodCallNode));
            ConvertMethod = new NonTerminal("convert_method");            
            RandomMethodCall = new NonTerminal("random_method_call", typeof(RandomMethodCallNode));
            RandomMethod = new NonTerminal("random_method");
            DataLookupMethod = new NonTerminal("data_lookup_method");
            DataLookupMethodCall = new NonTerminal("data_lookup_method_call", typeof(DataLookupMethodCallNode));
            ComplexDataLookupMethodCall = new NonTerminal("complex_data_lookup_method_call", typeof(ComplexDataLookupMethodCallNode));
            ExistQueries = new NonTerminal("exist_queries", typeof(ExistQueriesNode));
            NotExistQueries = new NonTerminal("not_exist_queries", typeof(NotExistQueriesNode));
            ExistQueryLookupMethodCall = new NonTerminal("exist_query_lookup_method_call", typeof(ExistQueryLookupMethodCallNode));
            NotExistQueryLookupMethodCall = new NonTerminal("not_exist_query_lookup_method_call", typeof(NotExistQueryLookupMethodCallNode));
            JoinQueries = new NonTerminal("join_queries", typeof(JoinQueriesNode));
            JoinQuery = new NonTerminal("join_query", typeof(JoinQueryNode));
            JoinDataLookupMethodCall = new NonTerminal("join_data_lookup_method_call", typeof(JoinDataLookupMethodCallNode));
            Columns = new NonTerminal("columns", typeof(ColumnsNode));
            Column = new NonTerminal("column", typeof(ColumnNode));
            ColumnsLookupMethodCall = new NonTerminal("columns_lookup_method_call", typeof(ColumnsLookupMethodCallNode));
            EventLookupMethod = new NonTerminal("event_lookup_method");
            EventLookupMethodCall = new NonTerminal("event_lookup_method_call", typeof(EventLookupMethodCallNode));
            ListLookupMethod = new NonTerminal("list_lookup_method");
            ListLookupMethodCall = new NonTerminal("list_lookup_method_call", typeof(ListLookupMethodCallNode));
            ListLookupMethodCall = new NonTerminal("list_lookup_method_call", typeof(ListLookupMethodCallNode));
            SearchCriteriaExpression = new NonTerminal("search_criteria_expression", typeof(SearchCriteriaExpressionNode));
            SearchCriteriaExpressions = new NonTerminal("search_criteria_expressions", typeof(SearchCriteriaExpressionsNode));
            DecimalMethod = new NonTerminal("decimal_method");
            DecimalMethodCall = new NonTerminal("decimal_method_call", typeof(DecimalMethodCallNode));
            IntegerMethod = new NonTerminal("integer_method");
            IntegerMethodCall = new NonTerminal("integer_method_call", typeof(IntegerMethodCallNode));
            DateMethod = new NonTerminal("date_method");
            DateMethodCall = new NonTerminal("date_method_call", typeof(DateMethodCallNode));
            DateMathMethod = new NonTerminal("date_math_method");
            DateMathMethodCall = new NonTerminal("date_math_method_call", typeof(DateMathMethodCallNode));
            ListMethod = new NonTerminal("list_method");
            ListMethodCall = new NonTerminal("list_method_call", typeof(ListMethodCallNode));
            EntityListMethodCall = new NonTerminal("entity_list_method_call", typeof(EntityListMethodCallNode));
            BooleanMethodCall = new NonTerminal("boolean_method_call", typeof(BooleanMethodCallNode));
            BooleanMethod = new NonTerminal("boolean_method");
            // GenericList builds GenericListDeclarationNode, a node class whose name differs from
            // the property name.
            GenericList = new NonTerminal("generic_list", typeof(GenericListDeclarationNode));
            GenericListType = new NonTerminal("generic_list_type");
            EntityDeclaration = new NonTerminal("entity_declaration", typeof(EntityDeclarationNode));
            EntityDeclarationType = new NonTerminal("entity_declaration_type");
            NewInstance = new NonTerminal("new_instance", typeof(NewInstanceNode));
            TypeOf = new NonTerminal("type_of", typeof(TypeOfNode));
            OptionalInputParameters = new NonTerminal("optional_input_parameters", typeof(OptionalInputParametersNode));
            InputParameters = new NonTerminal("input_parameters", typeof(InputParametersNode));
            ParameterSegments = new NonTerminal("parameter_segments", typeof(ParameterSegmentsNode));
            ParameterSegment = new NonTerminal("parameter_segment", typeof(ParameterSegmentNode));
            VariableType = new NonTerminal("variable_type");
            VariableDeclaration = new NonTerminal("variable_declaration", typeof(VariableDeclarationNode));
            VariableDeclarations = new NonTerminal("variable_declarations", typeof(VariableDeclarationsNode));
            BinaryOperatorExpression = new NonTerminal("binary_operator_expression", typeof(BinaryOperatorExpressionNode));
            ComplexBinaryOperand = new NonTerminal("complex_binary_operand", typeof(ComplexBinaryOperandNode));
            BinaryExpressionOperator = new NonTerminal("binary_expression_operator");
            BinaryOperand = new NonTerminal("binary_operand", typeof(BinaryOperandNode));
            ParenthesizedOperand = new NonTerminal("parenthesized_operand", typeof(ParenthesizedOperandNode));
            IntegerBinaryOperator = new NonTerminal("integer_binary_operator");
            DecimalBinaryOperator = new NonTerminal("decimal_binary_operator");
            DateBinaryOperator = new NonTerminal("date_binary_operator");
            OrderBy = new NonTerminal("order_by", typeof(OrderByNode));
            SortAssignments = new NonTerminal("sort_assignments", typeof(SortAssignmentsNode));
            SortAssignment = new NonTerminal("sort_assignment", typeof(SortAssignmentNode));
            OrderByDirection = new NonTerminal("order_by_direction");
            DynamicOrderBy = new NonTerminal("dynamic_order_by", typeof(DynamicOrderByNode));
            DynamicSortAssignments = new NonTerminal("dynamic_sort_assignments", typeof(DynamicSortAssignmentsNode));
            DynamicSortAssignment = new NonTerminal("dynamic_sort_assignment", typeof(DynamicSortAssignmentNode));
            MaximumNumberOfResults = new NonTerminal("maximum_number_of_results", typeof(MaximumNumberOfResultsNode));
            PagingParameters = new NonTerminal("paging_parameters", typeof(PagingParametersNode));
            UsesStatements = new NonTerminal("uses_statements", typeof(UsesStatementsNode));
            UsesStatement = new NonTerminal("uses_statement", typeof(UsesStatementNode));
            // The call symbol builds CaseInsensitiveCompareNode, a class whose name has no "Call"
            // in it. The bare CaseInsensitiveCompare created next has no node type.
            CaseInsensitiveCompareCall = new NonTerminal("case_insensitive_compare_call", typeof(CaseInsensitiveCompareNode));
            CaseInsensitiveCompare = new NonTerminal("case_insensitive_compare");
            TextCompareParameterValue = new NonTerminal("text_compare_parameter_value", typeof(TextCompareParameterValueNode));
            CalendarMathMethod = new NonTerminal("calendar_math_method");
            CalendarMathMethodCall = new NonTerminal("calendar_math_method_call", typeof(CalendarMathMethodCallNode));
            DebugMethodCall = new NonTerminal("debug_method_call", typeof(DebugMethodCallNode));
            DebugMethod = new NonTerminal("debug_method");
            DebugParameterizedMethod = new NonTerminal("debug_parameterized_method");
            NullableCompareMethodCall = new NonTerminal("nullable_compare_method_call", typeof(NullableCompareMethodCallNode));
            TextNullableCompareMethodCall = new NonTerminal("text_nullable_compare_method_call", typeof(TextNullableCompareMethodCallNode));
            TextNullableCompareOperations = new NonTerminal("text_nullable_compare_operations");
            NullableCompareTypes = new NonTerminal("nullable_compare_types");
            // NullableCompareOperations is created under the name "nullable_compare_methods".
            NullableCompareOperations = new NonTerminal("nullable_compare_methods");
            DataBindingMethodCall = new NonTerminal("data_binding_method_call", typeof(DataBindingMethodCallNode));
            DataBindingVariableAssignments = new NonTerminal("data_binding_variable_assignments", typeof(DataBindingVariableAssignmentsNode));
            // DataBindingVariableAssignment is created under the name "data_binding_assignment",
            // but it still builds DataBindingVariableAssignmentNode.
            DataBindingVariableAssignment = new NonTerminal("data_binding_assignment", typeof(DataBindingVariableAssignmentNode));
            FieldMapBlock = new NonTerminal("field_map_block", typeof(FieldMapBlockNode));
            FieldMapParameters = new NonTerminal("field_map_parameters", typeof(FieldMapParametersNode));
            FieldMapParameter = new NonTerminal("field_map_parameter", typeof(FieldMapParameterNode));
            // The name for this symbol ends in "_node", unlike the other names created in this
            // method.
            DynamicCreateMethodCall = new NonTerminal("dynamic_create_method_call_node", typeof(DynamicCreateMethodCallNode));
            DynamicCreateMethod = new NonTerminal("dynamic_create_method");
            DynamicPropertiesBlock = new NonTerminal("dynamic_properties_block", typeof(DynamicPropertiesBlockNode));
            DynamicProperties = new NonTerminal("dynamic_properties", typeof(DynamicPropertiesNode));
            RetrieveAppSettingMethodCall = new NonTerminal("retrieve_app_setting_method_call", typeof(RetrieveAppSettingMethodCallNode));
            // RetrieveAppSettingParameters is created under the name
            // "retrieve_app_settings_parameters", with "settings" in the plural.
            RetrieveAppSettingParameters = new NonTerminal("retrieve_app_settings_parameters");
            RetrieveAppSettingMethods = new NonTerminal("retrieve_app_setting_methods");
            ExecuteAsyncMethodCall = new NonTerminal("execute_async_method_call", typeof(ExecuteAsyncMethodCallNode));
            ExecutionPriorityParameter = new NonTerminal("execution_priority_parameter");
            HeaderInputs = new NonTerminal("header_inputs", typeof(HeaderInputsNode));
            QueryInputs = new NonTerminal("query_inputs", typeof(QueryInputsNode));
            EncryptionMethodCall = new NonTerminal("encryption_method_call", typeof(EncryptionMethodCallNode));
            EncryptionMethod = new NonTerminal("encryption_method");
            CopyMethodCall = new NonTerminal("copy_method_call", typeof(CopyMethodCallNode));
            // CopyMethod is created under the plural name "copy_methods" and gets no node type,
            // like the other bare method symbols.
            CopyMethod = new NonTerminal("copy_methods");


            #endregion
        }
    }
}
