/*
 * Emits the source of a ProcessFactory class and writes it to the project's Factory folder. The
 * generated class has two internal creators, one returning the project's process type and one
 * returning {ProjectName}ViewProcess; each guards against a null name and casts the object built
 * by a shared private CreateUsingReflection helper. That helper resolves the name with
 * Type.GetType and instantiates it with Activator.CreateInstance, so a name that does not resolve
 * yields null through every path. Indentation is tracked on a copied context with paired tab
 * steps.
 */
using System.IO;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Common.Utility;

namespace VelroLor.Grammar.Process.CSharp.Writer.BaseClass {
	public class ProcessFactoryWriter {
		public static void OutputClass( SourceCodeContext sourceCodeContext ) {
			var outputFileName = $"{sourceCodeContext.OutputPath}\\Library\\{sourceCodeContext.Project.ProjectName}\\Factory\\ProcessFactory.cs";
			var outputData = GenerateSource( sourceCodeContext );
			FileWriter.Write( outputFileName, outputData );
		}

		private static string GenerateSource( SourceCodeContext sourceCodeContext ) {
			var codeWriter = new StringWriter();

			// Copying the context keeps these tab steps from changing the caller's indentation.
			var localSourceCodeContext = sourceCodeContext.CreateCopy();

			codeWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "using System;" );
			codeWriter.WriteLine();
			codeWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "using {0}.Process;", localSourceCodeContext.Project.ProjectName );
			codeWriter.WriteLine();

			// This line passes the project name as a format argument, so its opening brace is
			// doubled; the class header has no argument and writes a single brace.
			codeWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "namespace {0}.Factory {{", localSourceCodeContext.Project.ProjectName );
			localSourceCodeContext.IncreaseTab();
			codeWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "public class ProcessFactory {" );
			localSourceCodeContext.IncreaseTab();
			codeWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
			codeWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "///" );
			codeWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "/// Creates an instance of BusinessProcess class" );
			codeWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "///" );
			codeWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
			codeWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"processTypeName\">Fully qualified name of the BusinessProcess class</param>" );
			codeWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "/// <returns>An instantiated instance of the requested BusinessProcess class</returns>" );
			// The type name from GetProcessSpecificName is written both as the return type here
			// and as the cast below, so both places must keep using the same call.
			codeWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "internal static {0} CreateProcess( string processTypeName ) {{", localSourceCodeContext.Project.ProjectName.GetProcessSpecificName() );
			localSourceCodeContext.IncreaseTab();
			// The generated null check returns null before reflection is reached, because
			// Type.GetType throws ArgumentNullException for a null name.
			codeWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "if ( processTypeName != null ) {" );
			localSourceCodeContext.IncreaseTab();
			// If the resolved object is not of the named type, the generated cast throws
			// InvalidCastException; a null from the helper casts to null.
			codeWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "return ( {0} )CreateUsingReflection( processTypeName );", localSourceCodeContext.Project.ProjectName.GetProcessSpecificName() );
			localSourceCodeContext.DecreaseTab();
			codeWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );
			codeWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "return null;" );
			localSourceCodeContext.DecreaseTab();
			codeWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );
			codeWriter.WriteLine();
			codeWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
			codeWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "///" );
			codeWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "/// Creates an instance of a view process" );
			codeWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "///" );
			codeWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
			codeWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"processTypeName\"></param>" );
			codeWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "/// <returns></returns>" );

			// The view creator repeats the same pattern with the type name built as the project
			// name plus ViewProcess, e.g. project Shop gives ShopViewProcess.
			codeWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "internal static {0}ViewProcess CreateViewProcess( string processTypeName ) {{", localSourceCodeContext.Project.ProjectName );
			localSourceCodeContext.IncreaseTab();
			codeWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "if ( processTypeName != null ) {" );
			localSourceCodeContext.IncreaseTab();
			codeWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "return ( {0}ViewProcess )CreateUsingReflection( processTypeName );", localSourceCodeContext.Project.ProjectName );
			localSourceCodeContext.DecreaseTab();
			codeWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );
			codeWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "return null;" );
			localSourceCodeContext.DecreaseTab();
			codeWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );
			codeWriter.WriteLine();
			codeWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "private static object CreateUsingReflection( string processTypeName ) {" );
			localSourceCodeContext.IncreaseTab();
			// In the generated code, Type.GetType returns null for a name it cannot resolve, and a
			// name without an assembly qualifier is looked up only in the executing assembly and
			// the core library.
			codeWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "var processType = Type.GetType( processTypeName );" );
			codeWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "if ( processType != null ) {" );
			localSourceCodeContext.IncreaseTab();
			// Activator.CreateInstance calls the type's public parameterless constructor and
			// throws MissingMethodException when the type has none.
			codeWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "return Activator.CreateInstance( processType );" );
			localSourceCodeContext.DecreaseTab();
			codeWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );
			codeWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "return null;" );
			localSourceCodeContext.DecreaseTab();
			codeWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );
			// These last two DecreaseTab steps close the class and namespace, returning to the
			// starting indentation.
			localSourceCodeContext.DecreaseTab();
			codeWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );
			localSourceCodeContext.DecreaseTab();
			codeWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );

			return codeWriter.ToString();
		}
	}
}
