/*
 * Creates the nonterminal symbols of the view grammar and exposes each through a settable
 * property. Initialize gives every symbol an Irony name and, for most of them, an AST node class
 * from the Node namespace, but sets no Rule on any of them. The properties declared here stay null
 * until Initialize runs. The parameterless constructor always runs it, and the bool constructor
 * runs it only when passed true.
 */
using VelroLor.Grammar.Common.Grammar;
using VelroLor.Grammar.View.Node;
using Irony.Parsing;

// ReSharper disable InconsistentNaming

namespace VelroLor.Grammar.View.Grammar
{
  public class ViewNonTerminal : NonTerminalBase
  {
    /// <summary>
    /// Each property holds one Irony NonTerminal, and the setters are public, so a caller can swap
    /// in another symbol after Initialize and later readers of the property see the replacement.
    /// </summary>
    public NonTerminal ViewDefinition { get; set; }

    public NonTerminal ViewDeclaration { get; set; }

    public NonTerminal ViewBody { get; set; }

    public NonTerminal ViewIdentifier { get; set; }

    public NonTerminal ViewAnnotations { get; set; }

    public NonTerminal ViewAnnotation { get; set; }

    public NonTerminal ViewElementDeclaration { get; set; }

    public NonTerminal ViewElementBody { get; set; }

    public NonTerminal UsesStatements { get; set; }

    public NonTerminal UsesStatement { get; set; }

    public NonTerminal HeaderBlock { get; set; }

    public NonTerminal RegionBlock { get; set; }

    public NonTerminal ContentBlock { get; set; }

    public NonTerminal FooterBlock { get; set; }

    public NonTerminal ViewBlockBody { get; set; }

    public NonTerminal ViewBodyLine { get; set; }

    public NonTerminal ViewContainerSegment { get; set; }

    public NonTerminal ViewGroupSegment { get; set; }

    public NonTerminal ViewSingleSegment { get; set; }

    public NonTerminal ViewSingleContainerSegment { get; set; }

    public NonTerminal ViewElementListSegment { get; set; }

    public NonTerminal ViewElementPackDeclaration { get; set; }

    public NonTerminal ViewVariableDeclaration { get; set; }

    public NonTerminal ChangeTypeVariableDeclaration { get; set; }

    public NonTerminal VariableAssignments { get; set; }

    public NonTerminal VariableAssignment { get; set; }

    public NonTerminal OptionDetail { get; set; }

    public NonTerminal ChoiceDetail { get; set; }

    public NonTerminal OrderBy { get; set; }

    public NonTerminal SortAssignments { get; set; }

    public NonTerminal SortAssignment { get; set; }

    public NonTerminal OrderByDirection { get; set; }

    public NonTerminal ProcessMaps { get; set; }

    public NonTerminal ProcessMap { get; set; }

    public NonTerminal ProcessMapType { get; set; }

    public NonTerminal ProcessMapVariableAssignments { get; set; }

    public NonTerminal ProcessMapVariableAssignment { get; set; }

    public NonTerminal InitializerValue { get; set; }

    public NonTerminal NewInstance { get; set; }

    public NonTerminal NewListInstance { get; set; }

    public NonTerminal GenericList { get; set; }

    public NonTerminal NewListInstances { get; set; }

    public NonTerminal RetrieveAppSettingMethodCall { get; set; }

    public NonTerminal RetrieveAppSettingParameters { get; set; }

    public NonTerminal RetrieveAppSettingMethods { get; set; }

    /// <summary>
    /// Passing false leaves every property declared here null, so Initialize has to be called
    /// before the symbols are used. Passing true behaves like the parameterless constructor.
    /// </summary>
    public ViewNonTerminal(bool initialize)
    {
      if (initialize)
      {
        Initialize();
      }
    }

    /// <summary>
    /// Always builds the symbols, so an instance from this constructor is ready to use at once.
    /// </summary>
    public ViewNonTerminal()
    {
      Initialize();
    }

    /// <summary>
    /// Creates a fresh NonTerminal for each property on every call. A second call therefore
    /// replaces the earlier objects, and any Rule set on them can no longer be reached through
    /// these properties. The first argument is the symbol name that Irony shows in parse trees and
    /// error messages. The second argument, where given, is the node class Irony creates for that
    /// symbol when it builds the AST.
    /// </summary>
    public void Initialize()
    {
      // Symbol names are mostly the property names in lower snake case, and the node class is
      // mostly the property name followed by Node.
      ViewDefinition = new NonTerminal("view_definition", typeof(ViewDefinitionNode));
      ViewDeclaration = new NonTerminal("view_declaration", typeof(ViewDeclarationNode));
      ViewBody = new NonTerminal("view_body", typeof(ViewBodyNode));
      ViewIdentifier = new NonTerminal("view_identifier", typeof(ViewIdentifierNode));
      ViewAnnotations = new NonTerminal("view_annotations", typeof(ViewAnnotationsNode));
      // Unlike its neighbours, view_annotation gets no node class. The same holds for
      // view_body_line, order_by_direction, process_map_type and the two retrieve_app_setting
      // symbols for parameters and methods.
      ViewAnnotation = new NonTerminal("view_annotation");
      ViewElementDeclaration = new NonTerminal("view_element_declaration", typeof(ViewElementDeclarationNode));
      ViewElementBody = new NonTerminal("view_element_body", typeof(ViewElementBodyNode));
      UsesStatements = new NonTerminal("uses_statements", typeof(UsesStatementsNode));
      UsesStatement = new NonTerminal("uses_statement", typeof(UsesStatementNode));
      HeaderBlock = new NonTerminal("header_block", typeof(HeaderBlockNode));
      RegionBlock = new NonTerminal("region_block", typeof(RegionBlockNode));
      ContentBlock = new NonTerminal("content_block", typeof(ContentBlockNode));
      FooterBlock = new NonTerminal("footer_block", typeof(FooterBlockNode));
      ViewBlockBody = new NonTerminal("view_block_body", typeof(ViewBlockBodyNode));
      ViewBodyLine = new NonTerminal("view_body_line");
      ViewContainerSegment = new NonTerminal("view_container_segment", typeof(ViewContainerSegmentNode));
      ViewGroupSegment = new NonTerminal("view_group_segment", typeof(ViewGroupSegmentNode));
      ViewSingleSegment = new NonTerminal("view_single_segment", typeof(ViewSingleSegmentNode));
      ViewSingleContainerSegment = new NonTerminal("view_single_container_segment", typeof(ViewSingleContainerSegmentNode));
      ViewElementListSegment = new NonTerminal("view_element_list_segment", typeof(ViewElementListSegmentNode));
      ViewElementPackDeclaration = new NonTerminal("view_element_pack_declaration", typeof(ViewElementPackDeclarationNode));
      ViewVariableDeclaration = new NonTerminal("view_variable_declaration", typeof(ViewVariableDeclarationNode));
      ChangeTypeVariableDeclaration = new NonTerminal("change_type_variable_declaration", typeof(ChangeTypeVariableDeclarationNode));
      VariableAssignments = new NonTerminal("variable_assignments", typeof(VariableAssignmentsNode));
      VariableAssignment = new NonTerminal("variable_assignment", typeof(VariableAssignmentNode));
      OptionDetail = new NonTerminal("option_detail", typeof(OptionDetailNode));
      ChoiceDetail = new NonTerminal("choice_detail", typeof(ChoiceDetailNode));
      OrderBy = new NonTerminal("order_by", typeof(OrderByNode));
      SortAssignments = new NonTerminal("sort_assignments", typeof(SortAssignmentsNode));
      SortAssignment = new NonTerminal("sort_assignment", typeof(SortAssignmentNode));
      OrderByDirection = new NonTerminal("order_by_direction");
      ProcessMaps = new NonTerminal("process_maps", typeof(ProcessMapsNode));
      ProcessMap = new NonTerminal("process_map", typeof(ProcessMapNode));
      ProcessMapType = new NonTerminal("process_map_type");
      ProcessMapVariableAssignments = new NonTerminal("process_map_variable_assignments", typeof(ProcessMapVariableAssignmentsNode));
      ProcessMapVariableAssignment = new NonTerminal("process_map_variable_assignment", typeof(ProcessMapVariableAssignmentNode));
      InitializerValue = new NonTerminal("initializer_value", typeof(InitializerValueNode));
      NewInstance = new NonTerminal("new_instance", typeof(NewInstanceNode));
      NewListInstance = new NonTerminal("new_list_instance", typeof(NewListInstanceNode));
      GenericList = new NonTerminal("generic_list", typeof(GenericListNode));
      NewListInstances = new NonTerminal("new_list_instances", typeof(NewListInstancesNode));
      RetrieveAppSettingMethodCall = new NonTerminal("retrieve_app_setting_method_call", typeof(RetrieveAppSettingMethodCallNode));
      RetrieveAppSettingParameters = new NonTerminal("retrieve_app_settings_parameters");
      RetrieveAppSettingMethods = new NonTerminal("retrieve_app_setting_methods");
      // These three properties are not declared in this class, so they come from NonTerminalBase.
      // Initialize creates them last, each with its node class, alongside the view-specific
      // symbols.
      QualifiedName = new NonTerminal("qualified_name", typeof(QualifiedNameNode));
      QualifiedNameSegments = new NonTerminal("qualified_name_segments", typeof(QualifiedNameSegmentsNode));
      QualifiedNameSegment = new NonTerminal("qualified_name_segment", typeof(QualifiedNameSegmentNode));
    }
  }
}
