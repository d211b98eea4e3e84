using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    /// <summary>
    /// This node represents the AST of an initializer_value rule in the grammar.
    /// </summary>
    public abstract class InitializerValueNode : AstNodeBase<SourceCodeContext>
    {
        /// <summary>
        /// Gets or sets a convenience string value. This is used across different scenarios, including
        /// to store the included or inner most text.
        /// </summary>
        public string StringValue { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this initializer value is a string literal.
        /// </summary>
        public bool IsLiteral { get; set; }
        /// <summary>
        /// Gets or sets the fully qualified name in this value. This is typically a Namespace.Entity.Attribute
        /// set or Namespace.Entity or just a local variable.
        /// </summary>
        public QualifiedNameNode QualifiedNameNode { get; set; }
        /// <summary>
        /// Gets or sets a binary operator expression in the initializer value. This is typically
        /// of the format "VariableName . Operator . Value" (e.g. "SalePrice + Amount").
        /// </summary>
        public BinaryOperatorExpressionNode BinaryOperatorExpressionNode { get; set; }
        /// <summary>
        /// Gets or sets a data lookup method call in this value.
        /// </summary>
        public DataLookupMethodCallNode DataLookupMethodCallNode { get; set; }
        /// <summary>
        /// Gets or sets a complex data lookup method call in this value.
        /// </summary>
        public ComplexDataLookupMethodCallNode ComplexDataLookupMethodCallNode { get; set; }
        /// <summary>
        /// Gets or sets a join data lookup method call in this value.
        /// </summary>
        public JoinDataLookupMethodCallNode JoinDataLookupMethodCallNode { get; set; }
        /// <summary>
        /// Gets or sets an event lookup method call in this value. These are primarily for database interaction.
        /// </summary>
        public EventLookupMethodCallNode EventLookupMethodCallNode { get; set; }
        /// <summary>
        /// Gets or sets a list lookup method call in this value.
        /// </summary>
        public ListLookupMethodCallNode ListLookupMethodCallNode { get; set; }
        /// <summary>
        /// Gets or sets a date method call in this value.
        /// </summary>
        public DateMethodCallNode DateMethodCallNode { get; set; }
        /// <summary>
        /// Gets or sets a decimal method call in this value.
        /// </summary>
        public DecimalMethodCallNode DecimalMethodCallNode { get; set; }
        /// <summary>
        /// Gets or sets an integer method call in this value.
        /// </summary>
        public IntegerMethodCallNode IntegerMethodCallNode { get; set; }
        /// <summary>
        /// Gets or sets a list method call in this value.
        /// </summary>
        public ListMethodCallNode ListMethodCallNode { get; set; }
        /// <summary>
        /// Gets or sets a date math method call in this value.
        /// </summary>
        public DateMathMethodCallNode DateMathMethodCallNode { get; set; }
        /// <summary>
        /// Gets or sets a text method call in this value.
        /// </summary>
        public TextMethodCallNode TextMethodCallNode { get; set; }
        /// <summary>
        /// Gets or sets a value indicating if the TextMethodCallNode is a ConvertToIdString method call.
        /// This convenience property is used in duplicate checking to determine whether to exclude from consideration.
        /// </summary>
        public bool IsConvertToIdString { get; set; }
        /// <summary>
        /// Gets or sets a new instance method call node in this value.
        /// </summary>
        public NewInstanceNode NewInstanceNode { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this instance constructs a new instance.
        /// </summary>
        public bool IsNewInstance { get; set; }
        /// <summary>
        /// Gets or sets an entity factory method call node.
        /// </summary>
        public EntityFactoryMethodCallNode EntityFactoryMethodCallNode { get; set; }

        /// <summary>
        /// Gets or sets the type of node if this initializer value is a type of keyword.
        /// </summary>
        public TypeOfNode TypeOfNode { get; set; }

        /// <summary>
        /// Gets or sets the method call node for LoadResults.
        /// </summary>
        public LoadResultsMethodCallNode LoadResultsMethodCallNode { get; set; }

        /// <summary>
        /// Gets or sets the method call to retrieve an input parameter.
        /// </summary>
        public RetrieveInputParameterMethodCallNode RetrieveInputParameterMethodCallNode { get; set; }

        /// <summary>
        /// Gets or sets the method call to retrieve history.
        /// </summary>
        public RetrieveHistoryMethodCallNode RetrieveHistoryMethodCallNode { get; set; }

        /// <summary>
        /// Gets or sets a method to retrieve event detail information.
        /// </summary>
        public EventDetailMethodCallNode EventDetailMethodCallNode { get; set; }

        /// <summary>
        /// Gets or sets a method to retrieve property changes from the incoming event.
        /// </summary>
        public PropertyChangesMethodCallNode PropertyChangesMethodCallNode { get; set; }

        /// <summary>
        /// Gets or sets a method for calendar math.
        /// </summary>
        public CalendarMathMethodCallNode CalendarMathMethodCallNode { get; set; }

        /// <summary>
        /// Gets or sets a method for data binding to UI entities.
        /// </summary>
        public DataBindingMethodCallNode DataBindingMethodCallNode { get; set; }

        /// <summary>
        /// Gets or sets a dynamic object creation node.
        /// </summary>
        public DynamicCreateMethodCallNode DynamicCreateMethodCallNode { get; set; }

        /// <summary>
        /// Gets or sets a retrieve application setting node for retrieving values from a Web.config (or application settings file).
        /// </summary>
        public RetrieveAppSettingMethodCallNode RetrieveAppSettingMethodCallNode { get; set; }

        /// <summary>
        /// Gets or sets an external process execution node.
        /// </summary>
        public ExecuteExternalProcessCallNode ExecuteExternalProcessCallNode { get; set; }

        /// <summary>
        /// Gets or sets a convert method call node.
        /// </summary>
        public ConvertMethodCallNode ConvertMethodCallNode { get; set; }

        /// <summary>
        /// Gets or sets the encryption method call (encrypt or decrypt) node.
        /// </summary>
        public EncryptionMethodCallNode EncryptionMethodCallNode { get; set; }

        /// <summary>
        /// Gets or sets a random method call node.
        /// </summary>
        public RandomMethodCallNode RandomMethodCallNode { get; set; }

        /// <summary>
        /// Gets or sets a copy method call node.
        /// </summary>
        public CopyMethodCallNode CopyMethodCallNode { get; set; }

        /// <inheritdoc />
        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            // Only the first child's term name decides which single property is filled; all the
            // other node properties stay null.
            string ruleName = treeNode.ChildNodes[0].Term.Name;

            switch (ruleName)
            {
                // These first setoff cases are added as separate child nodes because we want to automatically
                // generate variables, where necessary for them (calling code does the step of determining
                // which ones in this rule requires this step).
                case "qualified_name":
                    QualifiedNameNode = (QualifiedNameNode)AddChild("Qualified Name", treeNode.ChildNodes[0]);
                    break;

                case "calendar_math_method_call":
                    CalendarMathMethodCallNode = (CalendarMathMethodCallNode)AddChild("Calendar Math Method Call", treeNode.ChildNodes[0]);
                    break;

                case "date_math_method_call":
                    DateMathMethodCallNode = (DateMathMethodCallNode)AddChild("Date Math Method Call", treeNode.ChildNodes[0]);
                    break;

                case "list_method_call":
                    ListMethodCallNode = (ListMethodCallNode)AddChild("List Method Call", treeNode.ChildNodes[0]);
                    break;

                case "data_lookup_method_call":
                    DataLookupMethodCallNode = (DataLookupMethodCallNode)AddChild("Data Lookup Method Call", treeNode.ChildNodes[0]);
                    break;

                case "complex_data_lookup_method_call":
                    ComplexDataLookupMethodCallNode = (ComplexDataLookupMethodCallNode)AddChild("Complex Data Lookup Method Call", treeNode.ChildNodes[0]);
                    break;

                case "join_data_lookup_method_call":
                    JoinDataLookupMethodCallNode = (JoinDataLookupMethodCallNode)AddChild("Join Data Lookup Method Call", treeNode.ChildNodes[0]);
                    break;

                case "event_lookup_method_call":
                    EventLookupMethodCallNode = (EventLookupMethodCallNode)AddChild("Event Lookup Method Call", treeNode.ChildNodes[0]);
                    break;

                case "list_lookup_method_call":
                    ListLookupMethodCallNode = (ListLookupMethodCallNode) AddChild("List Lookup Method Call", treeNode.ChildNodes[0]);
                    break;

                case "date_method_call":
                    DateMethodCallNode = (DateMethodCallNode)AddChild("Date Method Call", treeNode.ChildNodes[0]);
                    break;

                case "decimal_method_call":
                    DecimalMethodCallNode = (DecimalMethodCallNode)AddChild("Decimal Method Call", treeNode.ChildNodes[0]);
                    break;

                case "integer_method_call":
                    IntegerMethodCallNode = (IntegerMethodCallNode)AddChild("Integer Method Call", treeNode.ChildNodes[0]);
                    break;

                // These keyword prefixes are joined with the next token's text, for example
                // "Process" and "Approve" give "Process.Approve", and no child node is added.
                case "LookupType":
                case "Process":
                case "Event":
                    // This reads the second child, so these rules must have at least two children.
                    StringValue = $"{ruleName}.{treeNode.ChildNodes[1].FindTokenAndGetText()}";
                    break;

                case "binary_operator_expression":
                    BinaryOperatorExpressionNode = (BinaryOperatorExpressionNode)AddChild("Binary Operator Expression", treeNode.ChildNodes[0]);
                    break;

                case "new_instance":
                    NewInstanceNode = (NewInstanceNode)AddChild("New Instance", treeNode.ChildNodes[0]);
                    // IsNewInstance is set together with NewInstanceNode so callers can test a
                    // flag instead of checking for null.
                    IsNewInstance = true;
                    break;

                case "type_of":
                    TypeOfNode = (TypeOfNode)AddChild("Type Of", treeNode.ChildNodes[0]);
                    break;

                case "text_method_call":
                    TextMethodCallNode = (TextMethodCallNode)AddChild("Text Method", treeNode.ChildNodes[0]);
                    // The ConvertToIdString and literal flags are copied up from the text method
                    // so duplicate checking can read them at this level.
                    IsConvertToIdString = TextMethodCallNode.IsConvertToIdString;
                    IsLiteral = TextMethodCallNode.IsLiteral;
                    break;

                case "entity_factory_method_call":
                    EntityFactoryMethodCallNode = (EntityFactoryMethodCallNode)AddChild("Entity Factory Method", treeNode.ChildNodes[0]);
                    break;

                // A literal keeps only its token text and adds no child node.
                case "literal":
                    StringValue = treeNode.ChildNodes[0].FindTokenAndGetText();
                    IsLiteral = true;
                    break;

                case "load_results_method_call":
                    LoadResultsMethodCallNode = (LoadResultsMethodCallNode)AddChild("Load Results Method", treeNode.ChildNodes[0]);
                    break;

                case "retrieve_input_parameter_method_call":
                    RetrieveInputParameterMethodCallNode = (RetrieveInputParameterMethodCallNode)AddChild("Retrieve Input Parameter Method", treeNode.ChildNodes[0]);
                    break;

                case "retrieve_history_method_call":
                    RetrieveHistoryMethodCallNode = (RetrieveHistoryMethodCallNode)AddChild("Retrieve History Method", treeNode.ChildNodes[0]);
                    break;

                case "event_detail_method_call":
                    EventDetailMethodCallNode = (EventDetailMethodCallNode)AddChild("Event Detail Method", treeNode.ChildNodes[0]);
                    break;

                case "property_changes_method_call":
                    PropertyChangesMethodCallNode = (PropertyChangesMethodCallNode) AddChild("Property Changes Method", treeNode.ChildNodes[0]);
                    break;

                case "data_binding_method_call":
                    DataBindingMethodCallNode = (DataBindingMethodCallNode)AddChild("Data Binding Method Call", treeNode.ChildNodes[0]);
                    break;

                // This case name has a "_node" suffix unlike the other method call rules, so it
                // must match the grammar term exactly as spelled.
                case "dynamic_create_method_call_node":
                    DynamicCreateMethodCallNode = (DynamicCreateMethodCallNode) AddChild("Dynamic Create Method Call", treeNode.ChildNodes[0]);
                    break;

                case "retrieve_app_setting_method_call":
                    RetrieveAppSettingMethodCallNode = (RetrieveAppSettingMethodCallNode) AddChild("Retrieve App Setting Method Call", treeNode.ChildNodes[0]);
                    break;

                case "execute_external_process_call":
                    ExecuteExternalProcessCallNode = (ExecuteExternalProcessCallNode) AddChild("Execute External Process Call", treeNode.ChildNodes[0]);
                    break;

                case "convert_method_call":
                    ConvertMethodCallNode = (ConvertMethodCallNode)AddChild("Convert Method Call", treeNode.ChildNodes[0]);
                    break;

                case "encryption_method_call":
                    EncryptionMethodCallNode = (EncryptionMethodCallNode)AddChild("Encryption Method Call", treeNode.ChildNodes[0]);
                    break;

                case "random_method_call":
                    RandomMethodCallNode = (RandomMethodCallNode)AddChild("Random Method Call", treeNode.ChildNodes[0]);
                    break;

                case "copy_method_call":
                    CopyMethodCallNode = (CopyMethodCallNode)AddChild("Copy Method Call", treeNode.ChildNodes[0]);
                    break;

                // Any unlisted rule is treated as plain text from its first token, with IsLiteral
                // left false.
                default:
                    StringValue = treeNode.ChildNodes[0].FindTokenAndGetText();
                    break;
            }

            AsString = "Initializer Value";
        }
    }
}
