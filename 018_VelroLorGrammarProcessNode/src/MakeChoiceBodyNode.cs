/*
 * Collects the options of a make-choice body, turning each parse child into a typed choice option
 * in source order.
 */
using System.Collections.Generic;
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
	public abstract class MakeChoiceBodyNode : AstNodeBase<SourceCodeContext>
	{
		public List<MakeChoiceOptionNode> MakeChoiceOptionNodes { get; set; }

		/// <summary>
		/// The list is created here, so a body with no options leaves it empty rather than null.
		/// </summary>
		protected MakeChoiceBodyNode()
		{
			MakeChoiceOptionNodes = new List<MakeChoiceOptionNode>();
		}

		/// <inheritdoc />
		public override void Init(AstContext context, ParseTreeNode treeNode)
		{
			base.Init(context, treeNode);

			foreach (var makeChoiceOptionParseTreeNode in treeNode.ChildNodes)
			{
				MakeChoiceOptionNodes.Add((MakeChoiceOptionNode)AddChild("Choice Option", makeChoiceOptionParseTreeNode));
			}

			AsString = "Make Choice Body";
		}
	}
}
