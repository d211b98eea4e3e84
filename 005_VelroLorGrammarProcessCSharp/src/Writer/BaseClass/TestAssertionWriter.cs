/*
 * Generates the C# source of a TestAssertion data class and writes it to a file. OutputClass
 * builds the target path, gets the text from GenerateSource, and hands both to FileWriter.
 * GenerateSource writes the lines into a StringWriter and pads each one with spaces to the
 * context's current indentation, which is raised after each opening brace and lowered before each
 * closing one.
 */
using System.IO;
using VelroLor.Grammar.Common.Utility;
using VelroLor.Grammar.Process.CSharp;

namespace VelroLor.Grammar.Process.CSharp.Writer.BaseClass
{
	public class TestAssertionWriter
	{
		public static void OutputClass(SourceCodeContext sourceCodeContext)
		{
			// For example, OutputPath "C:\out" and project "Foo" give
			// "C:\out\Library\Foo\Utility\TestAssertion.cs".
			string outputBuilderPath = string.Format(@"{0}\Library\{1}\Utility\TestAssertion.cs", sourceCodeContext.OutputPath, sourceCodeContext.Project.ProjectName);
			string content = GenerateSource(sourceCodeContext);
			FileWriter.Write(outputBuilderPath, content);
		}

		private static string GenerateSource(SourceCodeContext sourceCodeContext)
		{
			StringWriter outputWriter = new StringWriter();
			// Indentation changes are made on the result of CreateCopy, not on the caller's
			// context.
			SourceCodeContext context = sourceCodeContext.CreateCopy();
			// This line is formatted, so the doubled braces come out as one "{". The next line is
			// not formatted, so its single brace is written as it stands.
			outputWriter.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "namespace {0}.Utility {{", context.Project.ProjectName);
			context.IncreaseTab();
			outputWriter.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public class TestAssertion {");
			context.IncreaseTab();

			outputWriter.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public string TestAssertionName { get; set; }");
			outputWriter.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public string Expression { get; set; }");
			outputWriter.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public string StringValue { get; set; }");
			outputWriter.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public bool Result { get; set; }");
			outputWriter.WriteLine();
			outputWriter.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public override string ToString() {");
			context.IncreaseTab();
			outputWriter.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return StringValue;");
			context.DecreaseTab();
			outputWriter.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");
			// This closes the class body; the final DecreaseTab closes the namespace.
			context.DecreaseTab();

			outputWriter.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");
			context.DecreaseTab();
			outputWriter.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");
			return outputWriter.ToString();
		}
	}
}
