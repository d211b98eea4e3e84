/*
 * Builds the body of an entity declaration from an Irony parse node. Init walks the node's direct
 * children once. It turns each recognized grammar term into a typed AST child through AddChild and
 * files it into the matching list. Along the way it collects uses statements and the names of
 * optional variables. Terms it does not recognize are skipped. The second block of lists, the
 * flags and the id and list names are never set in this class. GetNumberOfDataMembers reads some
 * of them, so it may only run after they have been assigned.
 */
using System.Collections.Generic;
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Entity.Node
{
    /// <summary>
    /// Sorts the lines of an entity body into lists by kind; WriterPreparation then fills the
    /// derived lists and names the writers read.
    /// </summary>
    public abstract class EntityDeclarationBodyNode : AstNodeBase<SourceCodeContext>
    {
        /// <summary>
        /// Filled by Init in parse order with every plain variable declaration, optional or not.
        /// </summary>
        public List<VariableDeclarationNode> VariableDeclarationNodes { get; set; }
        public List<ChangeTypeVariableDeclarationNode> ChangeTypeVariableDeclarationNodes { get; set; }
        public List<ChildEntityDeclarationNode> ChildEntityDeclarationNodes { get; set; }
        public List<ChildEntityListDeclarationNode> ChildEntityListDeclarationNodes { get; set; }
        /// <summary>
        /// Created empty by the constructor and never added to here, so it stays empty until other
        /// code fills it.
        /// </summary>
        public List<ChildEntityListDeclarationNode> DerivedChildEntityListDeclarationNodes { get; set; }
        public List<DerivedEntityDeclarationNode> DerivedEntityDeclarationNodes { get; set; }
        public List<EntityListDeclarationNode> EntityListDeclarationNodes { get; set; }
        public List<ProcessMapNode> ProcessMapNodes { get; set; }
        public List<BaseProcessMapNode> BaseProcessMapNodes { get; set; }
        public List<DerivedProcessMapNode> DerivedProcessMapNodes { get; set; }
        public List<EnumerationEntityMapNode> EnumerationEntityMapNodes { get; set; }
        public List<DerivedEnumerationEntityMapNode> DerivedEnumerationEntityMapNodes { get; set; }
        /// <summary>
        /// Null until a data_values_declaration child is seen. If the body holds several, the last
        /// one is kept.
        /// </summary>
        public DataValuesDeclarationNode DataValuesDeclarationNode { get; set; }
        public List<UsesStatement> UsesStatements { get; set; }
        /// <summary>
        /// Created empty and never filled in this class.
        /// </summary>
        public List<UsesStatement> FilteredUsesStatements { get; set; }
        /// <summary>
        /// Holds names, not nodes, of variables whose data type is marked optional, in declaration
        /// order.
        /// </summary>
        public List<string> OptionalVariableDeclarationNames { get; set; }
        public List<string> IgnorablePropertyVariableDeclarationNodes { get; set; }

        /// <summary>
        /// Both flags default to false and are not set in this class.
        /// </summary>
        public bool HasEnumerations { get; set; }
        public bool DescendantHasEnumerations { get; set; }
        /// <summary>
        /// These names are null until assigned outside this class.
        /// </summary>
        public string InternalNameOfIdProperty { get; set; }
        public string ExternalNameOfIdProperty { get; set; }
        public string InheritedListVariableName { get; set; }

        /// <summary>
        /// Of this block, only ForeignKeyVariableDeclarationNodes and
        /// NonCloneableVariableDeclarationNodes are created by the constructor. Every other list
        /// here is null until assigned.
        /// </summary>
        public List<VariableDeclarationNode> ForeignKeyVariableDeclarationNodes { get; set; }
        public List<VariableDeclarationNode> ForeignKeyMappingReferencedEntities { get; set; }
        public List<VariableDeclarationNode> ReferencedEntityVariableDeclarationNodes { get; set; }
        public List<VariableDeclarationNode> FilteredVariableDeclarationNodes { get; set; }
        public List<VariableDeclarationNode> PrepareForStoreVariableDeclarationNodes { get; set; }
        public List<VariableDeclarationNode> ChildReferenceVariableDeclarationNodes { get; set; }
        public List<VariableDeclarationNode> NonReferencedVariableDeclarationNodes { get; set; }
        public List<VariableDeclarationNode> NonChildEntityListVariableDeclarationNodes { get; set; }
        public List<VariableDeclarationNode> VariableDeclarationNodesWithoutId { get; set; }
        public List<VariableDeclarationNode> NonDerivedEntityAttributeVariableDeclarationNodes { get; set; }
        public List<VariableDeclarationNode> ChildEntityListVariableDeclarationNodes { get; set; }
        public List<ChangeTypeVariableDeclarationNode> ListOverrideVariableDeclarationNodes { get; set; }
        public List<VariableDeclarationNode> ChildEntityListEnumSupportNodes { get; set; }
        public List<VariableDeclarationNode> DefaultValuesVariableDeclarationNodes { get; set; }
        public List<VariableDeclarationNode> ChangeDetectionVariableDeclarationNodes { get; set; }
        public List<VariableDeclarationNode> NonCloneableVariableDeclarationNodes { get; set; }
        /// <summary>
        /// Not created by the constructor, yet GetNumberOfDataMembers reads its Count, so it must
        /// be assigned before that call or a NullReferenceException follows.
        /// </summary>
        public List<VariableDeclarationNode> CloneableDataTypeVariableDeclarationNodes { get; set; }
        public List<VariableDeclarationNode> CurrencyVariableDeclarationNodes { get; set; }
        public List<VariableDeclarationNode> DecimalVariableDeclarationNodes { get; set; }
        public List<VariableDeclarationNode> NullableIntegerVariableDeclarationNodes { get; set; }
        public List<VariableDeclarationNode> NullableDateVariableDeclarationNodes { get; set; }
        public List<VariableDeclarationNode> SequenceVariableDeclrationNodes { get; set; }
        public List<VariableDeclarationNode> RequiredTextVariableDeclarationNodes { get; set; }
        public List<VariableDeclarationNode> ALDENORFileDeclarationNodes { get; set; }
        public List<VariableDeclarationNode> SecuredTextDeclarationNodes { get; set; }

        /// <summary>
        /// Creates the lists Init appends to, so Add needs no null checks. The derived lists, other
        /// than the two noted above, are left null.
        /// </summary>
        protected EntityDeclarationBodyNode()
        {
            VariableDeclarationNodes = new List<VariableDeclarationNode>();
            ChangeTypeVariableDeclarationNodes = new List<ChangeTypeVariableDeclarationNode>();
            ChildEntityDeclarationNodes = new List<ChildEntityDeclarationNode>();
            ChildEntityListDeclarationNodes = new List<ChildEntityListDeclarationNode>();
            DerivedChildEntityListDeclarationNodes = new List<ChildEntityListDeclarationNode>();
            DerivedEntityDeclarationNodes = new List<DerivedEntityDeclarationNode>();
            EntityListDeclarationNodes = new List<EntityListDeclarationNode>();
            ProcessMapNodes = new List<ProcessMapNode>();
            BaseProcessMapNodes = new List<BaseProcessMapNode>();
            DerivedProcessMapNodes = new List<DerivedProcessMapNode>();
            EnumerationEntityMapNodes = new List<EnumerationEntityMapNode>();
            DerivedEnumerationEntityMapNodes = new List<DerivedEnumerationEntityMapNode>();
            UsesStatements = new List<UsesStatement>();
            FilteredUsesStatements = new List<UsesStatement>();
            OptionalVariableDeclarationNames = new List<string>();
            IgnorablePropertyVariableDeclarationNodes = new List<string>();
            ForeignKeyVariableDeclarationNodes = new List<VariableDeclarationNode>();
            NonCloneableVariableDeclarationNodes = new List<VariableDeclarationNode>();
        }

        /// <summary>
        /// Children are matched by grammar term name; child entities and child lists are also
        /// registered with DerivedEntityDetail so derived entities of the same name are found.
        /// </summary>
        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            foreach (var childNode in treeNode.ChildNodes)
            {
                // Dispatch is by the term's Name string with no default branch, so a term whose
                // name matches no case adds nothing and raises no error.
                switch (childNode.Term.Name)
                {
                    case "variable_declaration":
                        // The cast requires the AST node built for this term to be a
                        // VariableDeclarationNode. Any other node type throws
                        // InvalidCastException.
                        var variableDeclarationNode = (VariableDeclarationNode)AddChild("Variable Declaration", childNode);
                        VariableDeclarationNodes.Add(variableDeclarationNode);
                        // Appended without a duplicate check, so two variables that bring equal
                        // uses statements add two entries.
                        AddVariableUsesStatement(variableDeclarationNode);
                        // A variable marked optional is recorded twice: its node goes into
                        // VariableDeclarationNodes and its VariableName goes into
                        // OptionalVariableDeclarationNames.
                        if (variableDeclarationNode.VariableDataTypeQualifiedNameNode.MarkedAsOptional)
                        {
                            OptionalVariableDeclarationNames.Add(variableDeclarationNode.VariableName);
                        }
                        break;
                    case "change_type_variable_declaration":
                        var changeTypeVariableDeclarationNode = (ChangeTypeVariableDeclarationNode)AddChild("Change Type Variable Declaration", childNode);
                        ChangeTypeVariableDeclarationNodes.Add(changeTypeVariableDeclarationNode);
                        // A ChangeTypeVariableDeclarationNode is accepted by a
                        // VariableDeclarationNode parameter, so the same null check on its data
                        // type's uses statement applies.
                        AddVariableUsesStatement(changeTypeVariableDeclarationNode);
                        break;
                    case "child_entity_declaration":
                        var childEntityDeclarationNode = (ChildEntityDeclarationNode)AddChild("Child Entity Declaration", childNode);
                        ChildEntityDeclarationNodes.Add(childEntityDeclarationNode);
                        // Child entities, child lists and entity lists append their UsesStatement
                        // directly, without the null check that variable declarations go through.
                        UsesStatements.Add(childEntityDeclarationNode.UsesStatement);
                        DerivedEntityDetail.AddChildEntity(childEntityDeclarationNode.EntityQualifiedNameNode.FullyQualifiedName);
                        break;
                    case "child_entity_list_declaration":
                        var childEntityListDeclarationNode = (ChildEntityListDeclarationNode)AddChild("Child Entity List Declaration", childNode);
                        ChildEntityListDeclarationNodes.Add(childEntityListDeclarationNode);
                        UsesStatements.Add(childEntityListDeclarationNode.UsesStatement);
                        // Registered under the fully qualified name, so the same simple name in
                        // two namespaces stays distinct.
                        DerivedEntityDetail.AddChildEntityList(childEntityListDeclarationNode.EntityQualifiedNameNode.FullyQualifiedName);
                        break;
                    case "entity_list_declaration":
                        var entityListDeclarationNode = (EntityListDeclarationNode)AddChild("Entity List Declaration", childNode);
                        EntityListDeclarationNodes.Add(entityListDeclarationNode);
                        UsesStatements.Add(entityListDeclarationNode.UsesStatement);
                        break;
                    case "derived_entity_declaration":
                        // Derived entity declarations add no uses statement and no
                        // DerivedEntityDetail entry.
                        DerivedEntityDeclarationNodes.Add((DerivedEntityDeclarationNode)AddChild("Derived Entity Declaration", childNode));
                        break;
                    case "data_values_declaration":
                        DataValuesDeclarationNode = (DataValuesDeclarationNode)AddChild("Data Values Declaration", childNode);
                        break;
                    case "process_map":
                        ProcessMapNodes.Add((ProcessMapNode)AddChild("Process Map", childNode));
                        break;
                    case "base_process_map":
                        BaseProcessMapNodes.Add((BaseProcessMapNode)AddChild("Base Process Map", childNode));
                        break;
                    case "derived_process_map":
                        DerivedProcessMapNodes.Add((DerivedProcessMapNode)AddChild("Derived Process Map", childNode));
                        break;
                    case "enumeration_entity_map":
                        EnumerationEntityMapNodes.Add((EnumerationEntityMapNode)AddChild("Enumeration Entity Map", childNode));
                        break;
                    case "derived_enumeration_entity_map":
                        DerivedEnumerationEntityMapNodes.Add((DerivedEnumerationEntityMapNode)AddChild("Derived Enumeration Entity Map", childNode));
                        break;
                }
            }

            // Set only after all children are added; this is the node's display text.
            AsString = "Entity Declaration Body";
        }

        /// <summary>
        /// Counts the members the service model writes, in the same groups as its WriteDataMembers.
        /// </summary>
        public int GetNumberOfDataMembers()
        {
            // For example, 3 cloneable, 1 non-cloneable, 2 foreign keys, 0 change types, 1 child
            // list and 1 entity list give 8. Derived child lists are not counted.
            return CloneableDataTypeVariableDeclarationNodes.Count + NonCloneableVariableDeclarationNodes.Count + ForeignKeyVariableDeclarationNodes.Count +
                   ChangeTypeVariableDeclarationNodes.Count + ChildEntityListDeclarationNodes.Count + EntityListDeclarationNodes.Count;
        }

        /// <summary>
        /// Adds only when the variable's data type brings a uses statement; otherwise
        /// UsesStatements is left unchanged.
        /// </summary>
        private void AddVariableUsesStatement(VariableDeclarationNode variableDeclarationNode)
        {
            if (variableDeclarationNode.VariableDataTypeUsesStatement != null)
            {
                UsesStatements.Add(variableDeclarationNode.VariableDataTypeUsesStatement);
            }
        }
    }
}
