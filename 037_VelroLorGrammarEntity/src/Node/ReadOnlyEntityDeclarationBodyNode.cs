/*
 * Builds the body of a read-only entity declaration by turning each parse-tree child into a
 * variable declaration node. Every declaration goes into MasterVariableDeclarationNodes in source
 * order, and is also sorted into one or more of the other lists by its data type name and whether
 * that type is marked optional. A declaration can appear in several lists at once, so the lists
 * overlap and are not a partition. All lists are created in the constructor, so an empty body
 * leaves every list empty rather than null.
 */
using System.Collections.Generic;
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Entity.Node
{
    public abstract class ReadOnlyEntityDeclarationBodyNode : AstNodeBase<SourceCodeContext>
    {
        public List<VariableDeclarationNode> VariableDeclarationNodes { get; set; }
        public List<VariableDeclarationNode> CurrencyVariableDeclarationNodes { get; set; }
        public List<VariableDeclarationNode> NullableDateVariableDeclarationNodes { get; set; }
        public List<VariableDeclarationNode> DecimalVariableDeclarationNodes { get; set; }
        public List<VariableDeclarationNode> NullableIntegerVariableDeclarationNodes { get; set; }
        public List<VariableDeclarationNode> SequenceVariableDeclarationNodes { get; set; }
        public List<VariableDeclarationNode> CloneableVariableDeclarationNodes { get; set; }
        public List<VariableDeclarationNode> MasterVariableDeclarationNodes { get; set; }

        /// <summary>
        /// Creating the lists here lets Init add to them without null checks.
        /// </summary>
        protected ReadOnlyEntityDeclarationBodyNode()
        {
            VariableDeclarationNodes = new List<VariableDeclarationNode>();
            CurrencyVariableDeclarationNodes = new List<VariableDeclarationNode>();
            NullableDateVariableDeclarationNodes = new List<VariableDeclarationNode>();
            DecimalVariableDeclarationNodes = new List<VariableDeclarationNode>();
            NullableIntegerVariableDeclarationNodes = new List<VariableDeclarationNode>();
            SequenceVariableDeclarationNodes = new List<VariableDeclarationNode>();
            CloneableVariableDeclarationNodes = new List<VariableDeclarationNode>();
            MasterVariableDeclarationNodes = new List<VariableDeclarationNode>();
        }

        /// <summary>
        /// Each child of the body is treated as a variable declaration; a child that does not build
        /// a VariableDeclarationNode makes the cast in PopulateVariableDeclarationNodes throw.
        /// </summary>
        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            foreach (var childNode in treeNode.ChildNodes)
            {
                PopulateVariableDeclarationNodes(childNode);
            }

            AsString = "Read Only Entity Declaration Body";
        }

        private void PopulateVariableDeclarationNodes(ParseTreeNode childNode)
        {
            // AddChild builds the child AST node, so its type name and VariableName are already
            // filled when the switch below reads them.
            var variableDeclarationNode = (VariableDeclarationNode)AddChild("Variable Declaration", childNode);

            MasterVariableDeclarationNodes.Add(variableDeclarationNode);

            // The match is on the unqualified type name and is case-sensitive; any name not
            // listed, including a non-optional Date or Integer, falls to default.
            switch (variableDeclarationNode.VariableDataTypeQualifiedNameNode.Name)
            {
                // Currency goes to the Currency and Cloneable lists but not to
                // VariableDeclarationNodes.
                case "Currency":
                    CurrencyVariableDeclarationNodes.Add(variableDeclarationNode);
                    CloneableVariableDeclarationNodes.Add(variableDeclarationNode);
                    break;
                // Only an optional Date lands here; a plain Date takes the default branch and goes
                // to VariableDeclarationNodes.
                case "Date" when variableDeclarationNode.VariableDataTypeQualifiedNameNode.MarkedAsOptional:
                    CloneableVariableDeclarationNodes.Add(variableDeclarationNode);
                    NullableDateVariableDeclarationNodes.Add(variableDeclarationNode);
                    break;
                // Every Decimal is recorded in DecimalVariableDeclarationNodes; optional ones also
                // go to Cloneable, non-optional ones to VariableDeclarationNodes.
                case "Decimal":
                    if (variableDeclarationNode.VariableDataTypeQualifiedNameNode.MarkedAsOptional)
                    {
                        CloneableVariableDeclarationNodes.Add(variableDeclarationNode);
                    }
                    else
                    {
                        VariableDeclarationNodes.Add(variableDeclarationNode);
                    }
                    DecimalVariableDeclarationNodes.Add(variableDeclarationNode);
                    break;
                // An optional Integer named exactly "Id" skips this case and goes to
                // VariableDeclarationNodes, like a non-optional Integer.
                case "Integer" when variableDeclarationNode.VariableDataTypeQualifiedNameNode.MarkedAsOptional && !variableDeclarationNode.VariableName.Equals("Id"):
                    CloneableVariableDeclarationNodes.Add(variableDeclarationNode);
                    NullableIntegerVariableDeclarationNodes.Add(variableDeclarationNode);
                    break;
                // Sequence declarations are kept in both the Sequence list and the general list.
                case "Sequence":
                    SequenceVariableDeclarationNodes.Add(variableDeclarationNode);
                    VariableDeclarationNodes.Add(variableDeclarationNode);
                    break;
                default:
                    VariableDeclarationNodes.Add(variableDeclarationNode);
                    break;
            }
        }
    }
}
