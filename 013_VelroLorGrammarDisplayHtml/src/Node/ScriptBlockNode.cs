/*
 * Builds HTML tags for a script entry, indented by the context's current indentation.
 * GenerateSource writes a script element and GenerateStyleSource writes a stylesheet link. Group
 * chooses between a literal URL and a path under the thirdParty folder at PathPrefix.
 */
using System.IO;

namespace VelroLor.Grammar.Display.Html.Node
{
	public class ScriptBlockNode : VelroLor.Grammar.Display.Node.ScriptBlockNode
	{
		public override string GenerateSource(SourceCodeContext sourceCodeContext)
		{
			var outputStringWriter = new StringWriter();

			// For a group such as Scripts/lib, only the second segment is used. Any other group is
			// used whole as the folder name.
			if (this.Group.StartsWith("Scripts/"))
			{
				var PosInStr = this.Group.Split('/')[1];
				// The segment URL means Name already holds a full address, so it becomes src with
				// no prefix or extension.
				if (PosInStr == "URL")
				{
					outputStringWriter.WriteLine(
						"".PadLeft(sourceCodeContext.CurrentIndentationAmount) +
						"<script src=\"{0}\"></script>",
						this.Name);
				}
				else
				{
					outputStringWriter.WriteLine(
						"".PadLeft(sourceCodeContext.CurrentIndentationAmount) +
						"<script src=\"{0}thirdParty/{1}/scripts/{2}.js\" type=\"text/javascript\"></script>",
						sourceCodeContext.PathPrefix,
						PosInStr,
						this.Name);
				}
			}
			else
			{
				// For example, Group lib, Name core and PathPrefix ../ give
				// src="../thirdParty/lib/scripts/core.js".
				outputStringWriter.WriteLine(
					"".PadLeft(sourceCodeContext.CurrentIndentationAmount) +
					"<script src=\"{0}thirdParty/{1}/scripts/{2}.js\" type=\"text/javascript\"></script>",
					sourceCodeContext.PathPrefix,
					this.Group,
					this.Name);
			}

			return outputStringWriter.ToString();
		}

		public override string GenerateStyleSource(SourceCodeContext sourceCodeContext)
		{
			var outputStringWriter = new StringWriter();
			var PosInStr = this.Group.Split('/')[1];
			if (PosInStr == "URL")
			{
				outputStringWriter.WriteLine(
					"".PadLeft(sourceCodeContext.CurrentIndentationAmount) +
					"<link rel=\"stylesheet\" href=\"{0}\">",
					this.Name);
			}
			else
			{
				outputStringWriter.WriteLine(
					"".PadLeft(sourceCodeContext.CurrentIndentationAmount) +
					"<link rel=\"stylesheet\" type=\"text/css\" href=\"{0}thirdParty/{1}/styles/{2}.css\">",
					sourceCodeContext.PathPrefix,
					PosInStr,
					this.Name);
			}

			return outputStringWriter.ToString();
		}
	}
}
