/*
 * Builds the root AST node of a parsed entity file by walking the parse tree's direct children and
 * sorting each into one of two typed lists by its grammar term name. Children of any other term
 * are skipped and never become AST children.
 */
using System.Collections.Generic;
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Entity.Node
{
    /// <summary>
    /// Root of an entity file: its entities and read-only entities in source order.
    /// </summary>
    public abstract class EntityDefinitionNode : AstNodeBase<SourceCodeContext>
    {
        public List<EntityDeclarationNode> EntityDeclarationNodes { get; set; }

        public List<ReadOnlyEntityDeclarationNode> ReadOnlyEntityDeclarationNodes { get; set; }

        /// <summary>
        /// Both lists start empty, so a file with no declarations of a kind leaves that list empty
        /// rather than null.
        /// </summary>
        protected EntityDefinitionNode()
        {
            EntityDeclarationNodes = new List<EntityDeclarationNode>();
            ReadOnlyEntityDeclarationNodes = new List<ReadOnlyEntityDeclarationNode>();
        }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);
            foreach (var childNode in treeNode.ChildNodes)
            {
                // The cast assumes the node created for that term derives from the list's element
                // type; otherwise it throws InvalidCastException.
                switch (childNode.Term.Name)
                {
                    case "entity_declaration":
                        EntityDeclarationNodes.Add((EntityDeclarationNode)AddChild("Entity Declaration", childNode));
                        break;
                    case "read_only_entity_declaration":
                        ReadOnlyEntityDeclarationNodes.Add((ReadOnlyEntityDeclarationNode)AddChild("Read Only Entity Declaration", childNode));
                        break;
                }
            }
            AsString = "Entity Definition";
        }
    }
}
