/*
 * Turns a uses statement into one indented C# alias directive, using Name = target;, where
 * GetTypeSpecificQualifiedName picks the target from UsesStatementType.
 */
using System.IO;
using VelroLor.Grammar.DataTransfer.Node;

namespace VelroLor.Grammar.DataTransfer.CSharp.Node
{
	public class UsesStatementNode : DataTransfer.Node.UsesStatementNode
    {
		public override string GenerateSource(SourceCodeContext sourceCodeContext)
		{
			var outputStream = new StringWriter();

			outputStream.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) +
			                       "using {0} = {1};", QualifiedNameNode.Name, QualifiedNameNode.GetTypeSpecificQualifiedName(UsesStatementType));

			return outputStream.ToString();
		}
    }
}
