using VelroLor.Grammar.Common.Grammar;
using VelroLor.Grammar.DataTransfer.Node;
using Irony.Parsing;

namespace VelroLor.Grammar.DataTransfer.Grammar
{
    /// <summary>
    /// Represents the Non-Terminals for the <see cref="DataTransferGrammar{TNonTerminal,TTerminal}"/>.
    /// </summary>
    public class DataTransferNonTerminal : NonTerminalBase
    {
        /// <summary>
        /// Gets the data transfer definition Non-Terminal.
        /// </summary>
        public NonTerminal DataTransferDefinition
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the Rest data transfer declaration Non-Terminal.
        /// </summary>
        public NonTerminal RestServiceDataTransferDeclaration
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the Soap data transfer declaration Non-Terminal.
        /// </summary>
        public NonTerminal SoapServiceDataTransferDeclaration
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the External process data transfer declaration Non-Terminal.
        /// </summary>
        public NonTerminal ExternalProcessDataTransferDeclaration
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the Grpc data transfer declaration Non-Terminal.
        /// </summary>
        public NonTerminal GrpcServiceDataTransferDeclaration
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the data transfer body Non-Terminal.
        /// </summary>
        public NonTerminal DataTransferBody
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the data transfer body line Non-Terminal.
        /// </summary>
        public NonTerminal DataTransferBodyLine
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the uses statement Non-Terminal.
        /// </summary>
        public NonTerminal UsesStatement
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the process map Non-Terminal.
        /// </summary>
        public NonTerminal ProcessMap
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the base process map Non-Terminal.
        /// </summary>
        public NonTerminal BaseProcessMap
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the derived process map Non-Terminal.
        /// </summary>
        public NonTerminal DerivedProcessMap
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the variable assignment Non-Terminal.
        /// </summary>
        public NonTerminal VariableAssignment
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the variable declaration Non-Terminal.
        /// </summary>
        public NonTerminal VariableDeclaration
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the generic list declaration Non-Terminal.
        /// </summary>
        public NonTerminal GenericListDeclaration
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the generic list type Non-Terminal.
        /// </summary>
        public NonTerminal GenericListType
        {
            get;
            set;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataTransferNonTerminal"/> class.
        /// </summary>
        /// <param name="initialize">
        /// A value indicating whether the non-terminals should be initialized.
        /// </param>
        /// <remarks>
        /// Sometimes it is necessary to create instances that do not initialize the non-terminals.
        /// </remarks>
        public DataTransferNonTerminal(bool initialize)
        {
            // When false, every non-terminal property stays null, so a grammar built from such an
            // instance fails as soon as its constructor assigns a Rule; a caller that passes false
            // must set the properties itself before that happens.
            if (initialize)
            {
                Initialize();
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataTransferNonTerminal"/> class.
        /// </summary>
        public DataTransferNonTerminal()
        {
            // The grammar's new() constraint uses this constructor, so every non-terminal gets
            // created before any rule is built.
            Initialize();
        }

        private void Initialize()
        {
            // Each name comes from NonTerminalName and each node type is created from this
            // non-terminal when the AST is built; renaming a constant changes the name reported in
            // parse error messages and in the tree.
            DataTransferDefinition = new NonTerminal(NonTerminalName.DataTransferDefinition, typeof(DataTransferDefinitionNode));
            RestServiceDataTransferDeclaration = new NonTerminal(NonTerminalName.RestServiceDataTransferDeclaration, typeof(RestServiceDataTransferDeclarationNode));
            SoapServiceDataTransferDeclaration = new NonTerminal(NonTerminalName.SoapServiceDataTransferDeclaration, typeof(SoapServiceDataTransferDeclarationNode));
            GrpcServiceDataTransferDeclaration = new NonTerminal(NonTerminalName.GrpcServiceDataTransferDeclaration, typeof(GrpcServiceDataTransferDeclarationNode));
            ExternalProcessDataTransferDeclaration = new NonTerminal(NonTerminalName.ExternalProcessDataTransferDeclaration, typeof(ExternalProcessDataTransferDeclarationNode));
            DataTransferBody = new NonTerminal(NonTerminalName.DataTransferBody, typeof(DataTransferBodyNode));
            // This is the only non-terminal with no node type, which is required because the
            // grammar marks it transient and it never appears as a node of its own.
            DataTransferBodyLine = new NonTerminal(NonTerminalName.DataTransferBodyLine);
            UsesStatement = new NonTerminal(NonTerminalName.UsesStatement, typeof(UsesStatementNode));
            ProcessMap = new NonTerminal(NonTerminalName.ProcessMap, typeof(ProcessMapNode));
            BaseProcessMap = new NonTerminal(NonTerminalName.BaseProcessMap, typeof(BaseProcessMapNode));
            DerivedProcessMap = new NonTerminal(NonTerminalName.DerivedProcessMap, typeof(DerivedProcessMapNode));
            VariableDeclaration = new NonTerminal(NonTerminalName.VariableDeclaration, typeof(VariableDeclarationNode));
            GenericListDeclaration = new NonTerminal(NonTerminalName.GenericListDeclaration, typeof(GenericListDeclarationNode));
            GenericListType = new NonTerminal(NonTerminalName.GenericListType, typeof(GenericListTypeNode));
            VariableAssignment = new NonTerminal(NonTerminalName.VariableAssignment, typeof(VariableAssignmentNode));

            // These three are declared on NonTerminalBase and are filled in here because every
            // declaration rule uses QualifiedName; if they were left null, building those rules
            // would fail.
            QualifiedName = new NonTerminal("qualified_name", typeof(QualifiedNameNode));
            QualifiedNameSegments = new NonTerminal("qualified_name_segments", typeof(QualifiedNameSegmentsNode));
            // The qualified-name structure is set up here, but its rules are not assigned in the
            // grammar constructor, so they must come from the base grammar.
            QualifiedNameSegment = new NonTerminal("qualified_name_segment", typeof(QualifiedNameSegmentNode));
        }
    }
}
