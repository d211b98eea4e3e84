/*
 * Emits the source of a {ProjectName}Logger class derived from ALDENORLogger and writes it to the
 * project's Utility folder. Its one static method, LogValidationResults, formats each validation
 * result into a shared StringWriter and passes the combined text to Logger.Warn once. Indentation
 * is tracked on a copy of the context, and each IncreaseTab is paired with a DecreaseTab so every
 * closing brace lines up with its opening line.
 */
using System.IO;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Utility;

namespace VelroLor.Grammar.Process.CSharp.Writer.BaseClass {
	public class LoggerWriter {
		public static void OutputClass( SourceCodeContext sourceCodeContext ) {
			var outputFileName = $"{sourceCodeContext.OutputPath}\\Library\\{sourceCodeContext.Project.ProjectName}\\Utility\\{sourceCodeContext.Project.ProjectName}Logger.cs";
			var outputData = GenerateSource( sourceCodeContext );
			FileWriter.Write( outputFileName, outputData );
		}

		private static string GenerateSource( SourceCodeContext sourceCodeContext ) {
			// A copy keeps the caller's indentation level unchanged by the tab steps below.
			var localCodeContext = sourceCodeContext.CreateCopy();

			var codeWriter = new StringWriter();

			codeWriter.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "using System.Collections.Generic;" );
			codeWriter.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "using System.IO;" );
			codeWriter.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "using VelroLor.Core.Utility;" );
			codeWriter.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "using {0}.Model;", localCodeContext.Project.ProjectName );
			codeWriter.WriteLine();
			// Lines with a format argument double their braces to emit one; lines without, such as
			// the method header, write single braces as they are.
			codeWriter.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "namespace {0}.Utility {{", localCodeContext.Project.ProjectName );
			localCodeContext.IncreaseTab();
			codeWriter.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "public class {0}Logger : ALDENORLogger {{", localCodeContext.Project.ProjectName );
			localCodeContext.IncreaseTab();
			codeWriter.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "public static void LogValidationResults( List<ValidationResult> validationResults ) {" );
			localCodeContext.IncreaseTab();
			codeWriter.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "var stringWriter = new StringWriter();" );
			codeWriter.WriteLine();
			codeWriter.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "foreach( var validationResult in validationResults ) {" );
			localCodeContext.IncreaseTab();
			codeWriter.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "stringWriter.WriteLine( \"A validation exception has occurred.\" );" );
			// No format argument is passed here, so the placeholders {0} to {4} and the \n
			// sequences reach the generated source unchanged and are resolved only when that
			// generated code runs; adding an argument to this call would make these braces be read
			// as placeholders here.
			codeWriter.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + @"stringWriter.WriteLine( ""Name: {0}\nSeverityLevel: {1}\nMessage: {2}\nIsError: {3}\nIsSecurityError: {4}"", " );
			// One extra tab indents the continuation arguments, and the following DecreaseTab
			// returns to the loop body level.
			localCodeContext.IncreaseTab();
			codeWriter.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "validationResult.Name, " );
			codeWriter.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "validationResult.SeverityLevel, " );
			codeWriter.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "validationResult.Message, " );
			codeWriter.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "validationResult.IsError, " );
			codeWriter.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "validationResult.IsSecurityError );" );
			localCodeContext.DecreaseTab();
			// The generated code appends the extra line only for results whose Fix value is
			// neither null nor empty.
			codeWriter.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "if( !string.IsNullOrEmpty( validationResult.Fix ) ) {" );
			localCodeContext.IncreaseTab();
			codeWriter.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + @"stringWriter.WriteLine( ""\nFix: {0}"", validationResult.Fix );" );
			localCodeContext.DecreaseTab();
			codeWriter.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "}" );
			localCodeContext.DecreaseTab();
			codeWriter.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "}" );
			// The warning call is emitted after the loop, so the generated method warns once with
			// every result joined, and with an empty string when the list is empty.
			codeWriter.WriteLine();
			// Logger is expected to be inherited from ALDENORLogger, the base class named in the
			// generated class header.
			codeWriter.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "Logger.Warn( stringWriter.ToString() );" );
			// Three DecreaseTab steps close the method, class and namespace in that order.
			localCodeContext.DecreaseTab();
			codeWriter.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "}" );

			localCodeContext.DecreaseTab();
			codeWriter.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "}" );

			localCodeContext.DecreaseTab();
			codeWriter.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "}" );

			return codeWriter.ToString();
		}
	}
}
