/*
 * Writes stylesheet links for a style entry under the group's skin folder. GenerateSource uses
 * DefaultTheme with media screen, and GeneratePrintThemeHtml uses PrintTheme with media print, so
 * one entry can yield both links.
 */
using System.IO;

namespace VelroLor.Grammar.Display.Html.Node
{
	public class StyleBlockNode : VelroLor.Grammar.Display.Node.StyleBlockNode
	{
		public override string GenerateSource(SourceCodeContext sourceCodeContext)
		{
			var outputStringWriter = new StringWriter();

			outputStringWriter.WriteLine(
				"".PadLeft(sourceCodeContext.CurrentIndentationAmount) +
				"<link href=\"{0}thirdParty/{1}/skins/{2}/styles/{3}.css\" media=\"screen\" rel=\"stylesheet\" type=\"text/css\" />",
				sourceCodeContext.PathPrefix,
				this.Group,
				sourceCodeContext.DefaultTheme,
				this.Name);

			return outputStringWriter.ToString();
		}

		public override string GeneratePrintThemeHtml(SourceCodeContext sourceCodeContext)
		{
			var outputStringWriter = new StringWriter();

			// For example, PathPrefix ../, Group lib, PrintTheme plain and Name main give
			// ../thirdParty/lib/skins/plain/styles/main.css.
			outputStringWriter.WriteLine(
				"".PadLeft(sourceCodeContext.CurrentIndentationAmount) +
				"<link href=\"{0}thirdParty/{1}/skins/{2}/styles/{3}.css\" media=\"print\" rel=\"stylesheet\" type=\"text/css\" />",
				sourceCodeContext.PathPrefix,
				this.Group,
				sourceCodeContext.PrintTheme,
				this.Name);

			return outputStringWriter.ToString();
		}
	}
}
