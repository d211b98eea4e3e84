/*
 * Sets RetrievePageVersion when any annotation's token text exactly equals that name.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
	public abstract class InputAnnotationsNode : AstNodeBase<SourceCodeContext>
	{
		public bool RetrievePageVersion { get; set; }

		/// <inheritdoc />
		public override void Init(AstContext context, ParseTreeNode treeNode)
		{
			base.Init(context, treeNode);

			// Each child is checked, and the flag is never reset, so duplicates and order don't
			// matter.
			foreach (var annotation in treeNode.ChildNodes)
			{
				if(annotation.FindTokenAndGetText() == "RetrievePageVersion")
				{
					RetrievePageVersion = true;
				}
			}

			AsString = "Input Annotations";
		}
	}
}
