/*
 * Generates the source text of a C# class named ChoiceHelper for the target project and writes it
 * under the output directory's Library folder. OutputClass builds the file path from the context's
 * OutputPath and project name, gets the text from GenerateSource, and passes both to FileWriter.
 * GenerateSource prefixes every emitted line with spaces equal to the current indentation amount.
 * Each IncreaseTab is later matched by a DecreaseTab, so closing braces line up with the lines
 * that opened them.
 */
namespace VelroLor.Grammar.View.CSharp.Writer.BaseClass {
	using System;
	using System.Collections.Generic;
	using System.IO;
	using Common.CodeContext;
	using Common.Utility;
	public class ChoiceOptionHelper {
		public static void OutputClass( SourceCodeContext sourceCodeContext ) {
			// The path is joined with backslashes. For example, OutputPath "out" and project
			// "Shop" give "out\Library\Shop\View\Utility\ChoiceHelper.cs".
			var outputFilePath = string.Format( "{0}\\Library\\{1}\\View\\Utility\\ChoiceHelper.cs", sourceCodeContext.OutputPath, sourceCodeContext.Project.ProjectName );
			var sourceCode = GenerateSource( sourceCodeContext );
			FileWriter.Write( outputFilePath, sourceCode );
		}

		private static string GenerateSource( SourceCodeContext sourceCodeContext ) {

			var stringWriter = new StringWriter();
			// Indentation changes are made on a copy, so the caller's context keeps the
			// indentation it had on entry.
			var context = sourceCodeContext.CreateCopy();
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "using System;" );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "using System.Collections.Generic;" );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "using VelroLor.Core.Utility;" );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "using VelroLor.Core.View.Element.Model;" );
			// This overload treats the text as a format string, and "{0}" receives the project
			// name.
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "using {0}.Model;", context.Project.ProjectName );
			stringWriter.WriteLine();
			// The doubled "{{" is needed because this call goes through the format overload; it
			// emits a single "{" that opens the namespace.
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "namespace {0}.Utility {{", context.Project.ProjectName );
			context.IncreaseTab();
			// This call has no format arguments, so the plain-string overload is used and the
			// single brace needs no escaping. Adding an argument here would require "{{" instead.
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public class ChoiceHelper {" );
			context.IncreaseTab();
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public static List<Choice> PopulateChoices( string display, List<BaseEntity> entityList ) {" );
			context.IncreaseTab();
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var choices = new List<Choice>();" );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "foreach ( var entity in entityList ) {" );
			context.IncreaseTab();
			// In the emitted loop, each entity's choice value is its primary key passed through
			// DateTimeAwareCryptographer.Encrypt together with the current time. Its display text
			// is read by reflection from the property whose name is given in display.
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var valueString = DateTimeAwareCryptographer.Encrypt( entity.GetPrimaryKeyIdValue(), DateTime.Now );" );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var displayString = entity.GetType().GetProperty( display ).GetValue( entity, null ).ToString();" );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "choices.Add( new Choice {" );
			context.IncreaseTab();
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "Display = displayString," );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "Name = valueString" );
			context.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "} );" );
			context.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return choices;" );
			// These three DecreaseTab calls unwind the method, class and namespace levels in turn,
			// bringing indentation back to its starting amount for the last brace.
			context.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
			context.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
			context.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );

			return stringWriter.ToString();
		}
	}
}
