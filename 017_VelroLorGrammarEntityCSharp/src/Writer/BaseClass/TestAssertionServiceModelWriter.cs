/*
 * Generates the C# source of a serializable TestAssertion data-contract class for the current
 * project and writes it to a file. OutputClass builds the target path from the context's output
 * path and project name, gets the text from GenerateSource, and passes both to the common
 * FileWriter. GenerateSource emits the class line by line into a StringWriter, tracking
 * indentation on a copy of the context as it opens and closes blocks. The emitted class holds four
 * properties of a project-specific TestAssertion type and converts between that type and itself in
 * both directions.
 */
namespace VelroLor.Grammar.Entity.CSharp.Writer.BaseClass {
	//------------------------------------------------------------------------------------------------
	//
	//	Test Assertion Service Model Writer Class
	//
	//------------------------------------------------------------------------------------------------
	public class TestAssertionServiceModelWriter {
		/// <summary>
		/// Entry point: builds the target path, generates the complete source text, then hands both
		/// to the file writer in a single call.
		/// </summary>
		public static void OutputClass(
				SourceCodeContext sourceCodeContext
		) {
			// Backslash separators are written literally into the path; for example, OutputPath
			// "C:\Out" with ProjectName "Sample" gives
			// "C:\Out\Library\Sample\Service\Model\TestAssertion.cs".
			var filePath = string.Format("{0}\\Library\\{1}\\Service\\Model\\TestAssertion.cs",
					sourceCodeContext.OutputPath,
					sourceCodeContext.Project.ProjectName
			);
			// The whole file is built in memory before anything is written, so the write receives
			// the complete text at once.
			var source = GenerateSource(sourceCodeContext);
			global::VelroLor.Grammar.Common.Utility.FileWriter.Write(filePath, source);
		}

		/// <summary>
		/// Returns the full generated file as one string; each line is prefixed with spaces equal
		/// to the indentation amount current at the moment it is written.
		/// </summary>
		private static string GenerateSource(SourceCodeContext sourceCodeContext) {
			var sw = new System.IO.StringWriter();

			// All IncreaseTab and DecreaseTab calls below go to the object returned by CreateCopy,
			// not to sourceCodeContext, while the project name is still read from
			// sourceCodeContext.
			var localSourceCodeContext = sourceCodeContext.CreateCopy();

			// "".PadLeft(n) yields n spaces, giving the indentation prefix. This using brings in
			// the DataContract and DataMember attributes that the generated class relies on.
			sw.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "using System.Runtime.Serialization;");
			sw.WriteLine();
			// Lines written with format arguments are composite format strings, so "{{" becomes a
			// single literal brace; with ProjectName "Sample" this line emits "namespace
			// Sample.Service.Model {". Lines without arguments, such as the class header, write
			// "{" directly.
			sw.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "namespace {0}.Service.Model {{", sourceCodeContext.Project.ProjectName);
			// Each IncreaseTab follows an emitted opening brace and each DecreaseTab comes just
			// before its closing brace. The seven increases and seven decreases in this method
			// must stay paired, or the closing braces will be misindented.
			localSourceCodeContext.IncreaseTab();
			// Emits an alias such as "using SampleTestAssertion = Sample.Utility.TestAssertion;"
			// inside the namespace, so the generated class, also named TestAssertion, can refer to
			// the other type without a name clash.
			sw.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "using {0}TestAssertion = {0}.Utility.TestAssertion;", sourceCodeContext.Project.ProjectName);
			sw.WriteLine();
			sw.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "/// <summary>");
			sw.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "///");
			sw.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "/// TestAssertion Data Contract");
			sw.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "///");
			sw.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "/// </summary>");
			sw.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "[DataContract]");
			sw.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "public class TestAssertion {");
			localSourceCodeContext.IncreaseTab();
			sw.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "/// <summary>");
			sw.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "///");
			sw.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "/// Default Parameterless Constructor");
			sw.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "///");
			sw.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "/// </summary>");
			// The parameterless constructor leaves every property at its default value.
			sw.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "public TestAssertion() {}");
			sw.WriteLine();
			sw.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "/// <summary>");
			sw.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "///");
			sw.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "/// Parameterized Constructor");
			sw.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "///");
			sw.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "/// </summary>");
			// The generated constructor calls Initialize only for a non-null argument; passing
			// null produces the same empty object as the parameterless constructor.
			sw.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "public TestAssertion( {0}TestAssertion testAssertion ) {{", sourceCodeContext.Project.ProjectName);
			localSourceCodeContext.IncreaseTab();
			sw.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "if ( testAssertion != null ) {");
			localSourceCodeContext.IncreaseTab();
			sw.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "Initialize( testAssertion );");
			localSourceCodeContext.DecreaseTab();
			sw.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "}");
			localSourceCodeContext.DecreaseTab();
			sw.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "}");

			sw.WriteLine();
			sw.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "/// <summary>");
			sw.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "///");
			sw.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "/// TestAssertionName Auto-Property");
			sw.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "///");
			sw.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "/// </summary>");
			// Order values 1 to 4 fix the order of the members during data-contract serialization;
			// a new member needs the next unused number.
			sw.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "[DataMember( Order = 1 )]");
			sw.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "public string TestAssertionName { get; set; }");
			sw.WriteLine();
			sw.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "/// <summary>");
			sw.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "///");
			sw.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "/// Expression Auto-Property");
			sw.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "///");
			sw.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "/// </summary>");
			sw.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "[DataMember( Order = 2 )]");
			sw.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "public string Expression { get; set; }");
			sw.WriteLine();
			sw.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "/// <summary>");
			sw.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "///");
			sw.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "/// StringValue Auto-Property");
			sw.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "///");
			sw.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "/// </summary>");
			sw.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "[DataMember( Order = 3 )]");
			sw.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "public string StringValue { get; set; }");
			sw.WriteLine();
			sw.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "/// <summary>");
			sw.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "///");
			sw.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "/// Result Auto-Property");
			sw.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "///");
			sw.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "/// </summary>");
			sw.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "[DataMember( Order = 4 )]");
			// Result is the only non-string member and defaults to false.
			sw.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "public bool Result { get; set; }");
			sw.WriteLine();
			sw.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "/// <summary>");
			sw.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "///");
			sw.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "/// Initialize TestAssertion");
			sw.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "///");
			sw.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "/// </summary>");
			// The emitted Initialize reads from its argument without a null check; inside the
			// generated class it is reached only through the constructor's null guard.
			sw.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "protected void Initialize( {0}TestAssertion testAssertion ) {{", sourceCodeContext.Project.ProjectName);
			localSourceCodeContext.IncreaseTab();
			// Copies the same four properties, in the same order as they are declared above.
			sw.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "TestAssertionName = testAssertion.TestAssertionName;");
			sw.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "Expression = testAssertion.Expression;");
			sw.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "StringValue = testAssertion.StringValue;");
			sw.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "Result = testAssertion.Result;");
			localSourceCodeContext.DecreaseTab();
			sw.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "}");
			sw.WriteLine();
			sw.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "/// <summary>");
			sw.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "///");
			sw.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "/// Convert from Service Entity TestAssertion");
			sw.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "///");
			sw.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "/// </summary>");
			// The emitted Convert goes the other way, from this data contract back to the
			// project's TestAssertion type.
			sw.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "public static {0}TestAssertion Convert( TestAssertion testAssertion ) {{", sourceCodeContext.Project.ProjectName);
			localSourceCodeContext.IncreaseTab();
			// A null input yields null rather than an empty object.
			sw.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "if ( testAssertion == null ) {");
			localSourceCodeContext.IncreaseTab();
			sw.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "return null;");
			localSourceCodeContext.DecreaseTab();
			sw.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "}");
			sw.WriteLine();
			// The new instance is created through a parameterless constructor of the project type,
			// then filled with the same four properties that Initialize copies.
			sw.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "var rehydratedTestAssertion = new {0}TestAssertion();", sourceCodeContext.Project.ProjectName);
			sw.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "rehydratedTestAssertion.TestAssertionName = testAssertion.TestAssertionName;");
			sw.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "rehydratedTestAssertion.Expression = testAssertion.Expression;");
			sw.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "rehydratedTestAssertion.StringValue = testAssertion.StringValue;");
			sw.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "rehydratedTestAssertion.Result = testAssertion.Result;");
			sw.WriteLine();
			sw.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "return rehydratedTestAssertion;");
			// Closes Convert; the two DecreaseTab calls that follow close the class and then the
			// namespace.
			localSourceCodeContext.DecreaseTab();
			sw.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "}");
			localSourceCodeContext.DecreaseTab();
			sw.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "}");
			localSourceCodeContext.DecreaseTab();
			// After this final decrease, the copy's indentation is back at the level it had when
			// the copy was made.
			sw.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "}");

			// The accumulated text becomes the file content that OutputClass writes.
			return sw.ToString();
		}
	}
}
