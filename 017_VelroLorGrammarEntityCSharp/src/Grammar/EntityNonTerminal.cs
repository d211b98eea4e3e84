/*
 * Replaces each rule object of the inherited entity grammar with a new Irony NonTerminal, most of
 * them tied to an AST node class from the C# node namespace. The constructor first calls the base
 * constructor with false, then assigns every property in turn, so all of these objects are in
 * place once construction ends. Only rule names and node types are set here. No productions are
 * built in this file.
 */
namespace VelroLor.Grammar.Entity.CSharp.Grammar {
    using Irony.Parsing;
    using VelroLor.Grammar.Common;
    using VelroLor.Grammar.Entity.Grammar;
    using VelroLor.Grammar.Entity.CSharp.Node;

    /// <summary>
    /// C# flavour of the entity grammar: redeclares each rule so it carries a parse tree node type
    /// from VelroLor.Grammar.Entity.CSharp.Node, which Irony instantiates when building the AST for
    /// C# generation.
    /// </summary>
    public class EntityNonTerminal : global::VelroLor.Grammar.Entity.Grammar.EntityNonTerminal {
        /// <summary>
        /// Each NonTerminal gets a snake_case name, which Irony uses to label the rule in parse
        /// errors and grammar listings. It can also get a node type. When Irony builds the AST, it
        /// creates an instance of that type for each match of the rule. A new rule added here needs
        /// its node class to exist in the C# node namespace, because typeof must resolve at compile
        /// time.
        /// </summary>
        public EntityNonTerminal()
            : base(false) {
            this.EntityDefinition = new NonTerminal("entity_definition", typeof(EntityDefinitionNode));
            // entity_type has no node type here. Neither do entity_declaration_line,
            // read_only_declaration_line and variable_type, so none of these four rules gets its
            // own C# node class.
            this.EntityType = new NonTerminal("entity_type");
            this.EntityDeclaration = new NonTerminal("entity_declaration", typeof(EntityDeclarationNode));
            this.EntityDeclarationBody = new NonTerminal("entity_declaration_body", typeof(EntityDeclarationBodyNode));
            this.EntityDeclarationLine = new NonTerminal("entity_declaration_line");
            this.DerivedEntityDeclaration = new NonTerminal("derived_entity_declaration", typeof(DerivedEntityDeclarationNode));
            this.ChildEntityDeclaration = new NonTerminal("child_entity_declaration", typeof(ChildEntityDeclarationNode));
            this.ChildEntityListDeclaration = new NonTerminal("child_entity_list_declaration", typeof(ChildEntityListDeclarationNode));
            this.EntityListDeclaration = new NonTerminal("entity_list_declaration", typeof(EntityListDeclarationNode));
            this.ReadOnlyEntityDeclaration = new NonTerminal("read_only_entity_declaration", typeof(ReadOnlyEntityDeclarationNode));
            this.ReadOnlyEntityDeclarationBody = new NonTerminal("read_only_entity_declaration_body", typeof(ReadOnlyEntityDeclarationBodyNode));
            this.ReadOnlyDeclarationLine = new NonTerminal("read_only_declaration_line");
            this.EntityDescriptionComment = new NonTerminal("entity_description_comment", typeof(EntityDescriptionCommentNode));
            this.DataValuesDeclaration = new NonTerminal("data_values_declaration", typeof(DataValuesDeclarationNode));
            this.DataValuesDeclarationBody = new NonTerminal("data_values_declaration_body", typeof(DataValuesDeclarationBodyNode));
            this.ValueAssignmentDeclaration = new NonTerminal("value_assignment_declaration", typeof(ValueAssignmentDeclarationNode));
            this.ValueAssignmentDeclarationBody = new NonTerminal("value_assignment_declaration_body", typeof(ValueAssignmentDeclarationBodyNode));
            this.ValueAssignmentDeclarationLine = new NonTerminal("value_assignment_declaration_line", typeof(ValueAssignmentDeclarationLineNode));
            // variable_type is the last rule built without a node type. Every rule assigned after
            // it carries one, down to variable_assignment.
            this.VariableType = new NonTerminal("variable_type");
            this.VariableDeclaration = new NonTerminal("variable_declaration", typeof(VariableDeclarationNode));
            this.DefaultValueAssignment = new NonTerminal("default_value_assignment", typeof(DefaultValueAssignmentNode));
            this.InitializerValue = new NonTerminal("initializer_value", typeof(InitializerValueNode));
            this.ChangeTypeVariableDeclaration = new NonTerminal("change_type_variable_declaration", typeof(ChangeTypeVariableDeclarationNode));
            this.QualifiedName = new NonTerminal("qualified_name", typeof(QualifiedNameNode));
            this.QualifiedNameSegments = new NonTerminal("qualified_name_segments", typeof(QualifiedNameSegmentsNode));
            this.QualifiedNameSegment = new NonTerminal("qualified_name_segment", typeof(QualifiedNameSegmentNode));
            this.BaseProcessMap = new NonTerminal("base_process_map", typeof(BaseProcessMapNode));
            this.DerivedProcessMap = new NonTerminal("derived_process_map", typeof(DerivedProcessMapNode));
            this.ProcessMap = new NonTerminal("process_map", typeof(ProcessMapNode));
            this.DerivedEnumerationEntityMap = new NonTerminal("derived_enumeration_entity_map", typeof(DerivedEnumerationEntityMapNode));
            this.EnumerationEntityMap = new NonTerminal("enumeration_entity_map", typeof(EnumerationEntityMapNode));
            // variable_assignment is the final assignment, so every property listed above holds
            // its C# object before any caller can use the grammar.
            this.VariableAssignment = new NonTerminal("variable_assignment", typeof(VariableAssignmentNode));
        }
    }
}
