/*
 * Builds the C# flavour of the view grammar's nonterminal set. The constructor creates one Irony
 * NonTerminal per grammar symbol and gives each a snake_case name. Most also get an AST node class
 * from the C# node namespace, and Irony uses that class to create the tree node for each match.
 * Parsing a view with a grammar built on these nonterminals therefore yields C#-generating nodes
 * such as ViewSingleSegmentNode, whose GenerateSource and Write methods emit source text. No
 * production rules are assigned in this constructor; the nonterminals are only named and typed
 * here.
 */
using VelroLor.Grammar.View.CSharp.Node;
using Irony.Parsing;

namespace VelroLor.Grammar.View.CSharp.Grammar
{
    public class ViewNonTerminal : VelroLor.Grammar.View.Grammar.ViewNonTerminal
    {
        /// <summary>
        /// Hands false to the base constructor, then fills the inherited nonterminal properties.
        /// The name strings passed below are what Irony shows for these symbols in parse trees.
        /// </summary>
        public ViewNonTerminal() : base( false )
        {
            // The second argument is the AST node class Irony creates for each view_definition
            // match. Swapping it changes which GenerateSource implementation runs for that part of
            // the tree.
            ViewDefinition = new NonTerminal( "view_definition",
                typeof( ViewDefinitionNode ) );
            ViewDeclaration = new NonTerminal( "view_declaration",
                typeof( ViewDeclarationNode ) );
            ViewBody = new NonTerminal( "view_body",
                typeof( ViewBodyNode ) );
            ViewIdentifier = new NonTerminal( "view_identifier",
                typeof( ViewIdentifierNode ) );
            ViewAnnotations = new NonTerminal( "view_annotations",
                typeof( ViewAnnotationsNode ) );
            // Unlike its neighbours, view_annotation gets no node type here. The same holds for
            // view_body_line, order_by_direction, process_map_type and both retrieve_app_setting
            // helper symbols below.
            ViewAnnotation = new NonTerminal( "view_annotation" );

            ViewElementDeclaration = new NonTerminal( "view_element_declaration",
                typeof( ViewElementDeclarationNode ) );

            ViewElementBody = new NonTerminal( "view_element_body",
                typeof( ViewElementBodyNode ) );

            UsesStatements = new NonTerminal( "uses_statements",
                typeof( UsesStatementsNode ) );
            UsesStatement = new NonTerminal( "uses_statement",
                typeof( UsesStatementNode ) );

            HeaderBlock = new NonTerminal( "header_block",
                typeof( HeaderBlockNode ) );
            RegionBlock = new NonTerminal( "region_block",
                typeof( RegionBlockNode ) );
            ContentBlock = new NonTerminal( "content_block",
                typeof( ContentBlockNode ) );
            FooterBlock = new NonTerminal( "footer_block",
                typeof( FooterBlockNode ) );

            ViewBlockBody = new NonTerminal( "view_block_body",
                typeof( ViewBlockBodyNode ) );
            ViewBodyLine = new NonTerminal( "view_body_line" );

            // The three segment kinds (container, group and single) each map to their own node
            // class. view_single_segment produces ViewSingleSegmentNode, which writes one
            // generated C# class per segment.
            ViewContainerSegment = new NonTerminal( "view_container_segment",
                typeof( ViewContainerSegmentNode ) );
            ViewGroupSegment = new NonTerminal( "view_group_segment",
                typeof( ViewGroupSegmentNode ) );
            ViewSingleSegment = new NonTerminal( "view_single_segment",
                typeof( ViewSingleSegmentNode ) );

            ViewSingleContainerSegment = new NonTerminal( "view_single_container_segment",
                typeof( ViewSingleContainerSegmentNode ) );
            ViewElementListSegment = new NonTerminal( "view_element_list_segment",
                typeof( ViewElementListSegmentNode ) );
            ViewElementPackDeclaration = new NonTerminal( "view_element_pack_declaration",
                typeof( ViewElementPackDeclarationNode ) );

            // view_variable_declaration maps to ViewVariableDeclarationNode, which forwards all of
            // its writing to ViewDeclarationWriter.
            ViewVariableDeclaration = new NonTerminal( "view_variable_declaration",
                typeof( ViewVariableDeclarationNode ) );
            ChangeTypeVariableDeclaration = new NonTerminal( "change_type_variable_declaration",
                typeof( ChangeTypeVariableDeclarationNode ) );
            VariableAssignments = new NonTerminal( "variable_assignments",
                typeof( VariableAssignmentsNode ) );
            VariableAssignment = new NonTerminal( "variable_assignment",
                typeof( VariableAssignmentNode ) );

            OptionDetail = new NonTerminal( "option_detail",
                typeof( OptionDetailNode ) );
            ChoiceDetail = new NonTerminal( "choice_detail",
                typeof( ChoiceDetailNode ) );

            OrderBy = new NonTerminal( "order_by",
                typeof( OrderByNode ) );
            SortAssignments = new NonTerminal( "sort_assignments",
                typeof( SortAssignmentsNode ) );
            SortAssignment = new NonTerminal( "sort_assignment",
                typeof( SortAssignmentNode ) );
            OrderByDirection = new NonTerminal( "order_by_direction" );

            ProcessMaps = new NonTerminal( "process_maps",
                typeof( ProcessMapsNode ) );
            ProcessMap = new NonTerminal( "process_map",
                typeof( ProcessMapNode ) );
            ProcessMapType = new NonTerminal( "process_map_type" );
            ProcessMapVariableAssignments = new NonTerminal( "process_map_variable_assignments",
                typeof( ProcessMapVariableAssignmentsNode ) );
            ProcessMapVariableAssignment = new NonTerminal( "process_map_variable_assignment",
                typeof( ProcessMapVariableAssignmentNode ) );

            InitializerValue = new NonTerminal( "initializer_value",
                typeof( InitializerValueNode ) );
            NewInstance = new NonTerminal( "new_instance",
                typeof( NewInstanceNode ) );
            NewListInstance = new NonTerminal( "new_list_instance",
                typeof( NewListInstanceNode ) );
            GenericList = new NonTerminal( "generic_list",
                typeof( GenericListNode ) );
            NewListInstances = new NonTerminal( "new_list_instances",
                typeof( NewListInstancesNode ) );

            RetrieveAppSettingMethodCall = new NonTerminal( "retrieve_app_setting_method_call",
                typeof( RetrieveAppSettingMethodCallNode ) );
            // The symbol string reads retrieve_app_settings_parameters (plural), while the
            // property name is singular. Parse trees show the string, not the property name.
            RetrieveAppSettingParameters = new NonTerminal( "retrieve_app_settings_parameters" );
            RetrieveAppSettingMethods = new NonTerminal( "retrieve_app_setting_methods" );

            // A qualified name is split into three nodes, each with its own class: the whole name,
            // its segment list and a single segment.
            QualifiedName = new NonTerminal( "qualified_name",
                typeof( QualifiedNameNode ) );
            QualifiedNameSegments = new NonTerminal( "qualified_name_segments",
                typeof( QualifiedNameSegmentsNode ) );
            QualifiedNameSegment = new NonTerminal( "qualified_name_segment",
                typeof( QualifiedNameSegmentNode ) );
        }
    }
}
