/*
 * Writes a C# source file declaring a DelayedPropertyAssignment class with two auto-properties: an
 * Action<string> named SetterDelegate and an object named ObjectInstance. OutputClass builds the
 * target path, asks GenerateSource for the text and passes both to FileWriter.Write.
 * GenerateSource writes each line into a StringWriter. Indentation comes from the context returned
 * by CreateCopy, raised after each opening brace and lowered before each closing one.
 */
using System;
using System.Globalization;
using System.IO;

using VelroLor.Grammar.Common.Utility;

namespace VelroLor.Grammar.Entity.CSharp.Writer.BaseClass {
	public class DelayedPropertyAssignmentWriter {

		public static void OutputClass( SourceCodeContext sourceCodeContext ) {

		    // With OutputPath C:\Gen and ProjectName Shop, the path is
		    // C:\Gen\Library\Shop\Model\DelayedPropertyAssignment.cs, joined with backslashes.
		    string outputFile = string.Format(CultureInfo.InvariantCulture, @"{0}\Library\{1}\Model\DelayedPropertyAssignment.cs", sourceCodeContext.OutputPath, sourceCodeContext.Project.ProjectName );

			string codeText = DelayedPropertyAssignmentWriter.GenerateSource( sourceCodeContext );

            FileWriter.Write( outputFile, codeText );
		}

		private static string GenerateSource( SourceCodeContext sourceCodeContext ) {

			var outputStream = new StringWriter();

			SourceCodeContext localCodeContext = sourceCodeContext.CreateCopy();
			//----------------------------------------------------------------
			// using statements
			//----------------------------------------------------------------
			outputStream.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "using System;" );
			outputStream.WriteLine();

			//----------------------------------------------------------------
			// namespace and class begin
			//----------------------------------------------------------------
			outputStream.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "namespace {0}.Model {{", localCodeContext.Project.ProjectName );
			// The namespace line above passes the project name as a format argument, so its
			// doubled braces collapse to one: for Shop it reads "namespace Shop.Model {". Lines
			// written with no argument are not formatted, so their single braces are kept as they
			// are.
			localCodeContext.IncreaseTab();

			outputStream.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "public class DelayedPropertyAssignment {" );
			localCodeContext.IncreaseTab();

			//================================================================
			outputStream.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "public Action<string> SetterDelegate { get; set; }" );
            outputStream.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "public object ObjectInstance { get; set; }" );
			//------------------------------------------------------------------------------
			// Close namespace/class
			//------------------------------------------------------------------------------
			localCodeContext.DecreaseTab();
			outputStream.WriteLine("".PadLeft(localCodeContext.CurrentIndentationAmount) + "}");

			localCodeContext.DecreaseTab();
			outputStream.WriteLine("".PadLeft(localCodeContext.CurrentIndentationAmount) + "}");
			
			return outputStream.ToString();
		}
	}
}
