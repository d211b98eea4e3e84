/*
 * Emits the source of a partial EntityDbContext class and writes it to the project's Repository
 * folder; its IgnoreProcessClasses method tells a DbModelBuilder to ignore each generated process
 * type. The names come from the static ProcessWriterBase.GeneratedProcesses collection as it
 * stands when OutputClass runs, so a name added after this call is not emitted.
 */
using System.IO;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Utility;

namespace VelroLor.Grammar.Process.CSharp.Writer.BaseClass {
	public class EntityDbContextGenerated1Writer {
		public static void OutputClass( SourceCodeContext sourceCodeContext ) {
			var outputFileNameOnly = $"{sourceCodeContext.OutputPath}\\Library\\{sourceCodeContext.Project.ProjectName}\\Repository\\EntityDbContext.Generated1.cs";
			var sourceCode = GenerateSource( sourceCodeContext );
			FileWriter.Write( outputFileNameOnly, sourceCode );
		}

		private static string GenerateSource( SourceCodeContext sourceCodeContext ) {
			var codeWriter = new StringWriter();

			// Works on a copy so the tab steps below leave the caller's indentation untouched.
			var localSourceCodeContext = sourceCodeContext.CreateCopy();

			codeWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "using System;" );
			codeWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "using System.Collections.Generic;" );
			codeWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "using System.Data.Entity;" );
			codeWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "using System.Linq;" );
			codeWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "using System.Text;" );

			codeWriter.WriteLine();

			// This line passes a format argument, so its brace is doubled to emit one; lines
			// without arguments, like the class and method headers, write single braces as they
			// are.
			codeWriter.WriteLine( @"".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "namespace {0}.Repository {{", localSourceCodeContext.Project.ProjectName );
			localSourceCodeContext.IncreaseTab();
			codeWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "internal partial class EntityDbContext {" );
			localSourceCodeContext.IncreaseTab();
			codeWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "private static void IgnoreProcessClasses( DbModelBuilder modelBuilder ) {" );

			// When the collection is empty the tab step is skipped along with the loop, so the
			// method is emitted with an empty body and its closing brace still lines up with the
			// header.
			if( ProcessWriterBase.GeneratedProcesses.Count > 0 ) {
				localSourceCodeContext.IncreaseTab();
				foreach( var ignoreProcessName in ProcessWriterBase.GeneratedProcesses ) {
					codeWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "modelBuilder.Ignore<{0}>();", ignoreProcessName );
				}
				localSourceCodeContext.DecreaseTab();
			}

			codeWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );

			codeWriter.WriteLine();

			localSourceCodeContext.DecreaseTab();
			codeWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );
			localSourceCodeContext.DecreaseTab();
			codeWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );

			return codeWriter.ToString();
		}
	}
}
