/*
 * Renders a display definition through DisplayWriter instead of a return value.
 */
using VelroLor.Grammar.Display.Html.Writer;

namespace VelroLor.Grammar.Display.Html.Node
{
	public class DisplayDefinitionNode : VelroLor.Grammar.Display.Node.DisplayDefinitionNode
	{
		public override string GenerateSource(SourceCodeContext sourceCodeContext)
		{
			DisplayWriter.OutputDisplay(sourceCodeContext, this);
			// Callers always get an empty string.
			return string.Empty;
		}
	}
}
