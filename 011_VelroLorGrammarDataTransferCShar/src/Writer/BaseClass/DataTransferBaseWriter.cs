/*
 * Emits, as C# source text into a StringWriter, two static members for a data transfer type:
 * LoadIdentityUser, which takes an identifier, and LoadSystemIdentityUser, which takes none. Each
 * generated method builds the type's load process named by the identity token, runs it, and
 * returns the process output. Indentation is tracked on the context object returned by CreateCopy,
 * while names are read from the original sourceCodeContext.
 */
using VelroLor.Grammar.Common.Extensions;

using System.IO;

namespace VelroLor.Grammar.DataTransfer.CSharp.Writer.BaseClass {
	public class DataTransferBaseWriter {
		/// <summary>
		/// Needs sourceCodeContext.IdentityToken and Project set, since their behavior names,
		/// input, outputs and project name are pasted into the generated text.
		/// </summary>
		protected static void WriteLoadIdentityUserMethod( StringWriter stringWriter, SourceCodeContext sourceCodeContext, global::VelroLor.Grammar.DataTransfer.Node.DataTransferDeclarationNodeBase dataTransferDeclarationNodeBase ) {
			// Every IncreaseTab and DecreaseTab below acts on codeContext, and they balance out,
			// so this method ends at the indentation it started with.
			var codeContext = sourceCodeContext.CreateCopy();

			// "".PadLeft(n) yields n spaces, so an amount of 4 gives four spaces. The doubled
			// braces in these interpolated strings emit one literal brace each.
			stringWriter
				.WriteLine($"{"".PadLeft( codeContext.CurrentIndentationAmount )}public static {dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name} LoadIdentityUser( {SyntaxReplacer.PerformKeywordReplacements( sourceCodeContext.IdentityToken.UniqueIdentifierType )} {dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name.ToCamelCase()}Id ) {{" );

			codeContext.IncreaseTab();
			stringWriter.WriteLine("".PadLeft( codeContext.CurrentIndentationAmount ) + $"var process = new {dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name}().{sourceCodeContext.IdentityToken.LoadBehavior}Process;");
			// The generated parameter name is the camel-cased type name followed by Id, and it
			// must match the parameter declared in the signature above.
			stringWriter.WriteLine("".PadLeft( codeContext.CurrentIndentationAmount ) + $"process.Inputs.{sourceCodeContext.IdentityToken.LoadBehaviorInput} = {dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name.ToCamelCase()}Id;");

			// The try block and its catch below are written at the body's level, with one extra
			// tab for the lines inside them.
			stringWriter.WriteLine("".PadLeft( codeContext.CurrentIndentationAmount ) + $"try {{" );
			codeContext.IncreaseTab();
			stringWriter.WriteLine("".PadLeft( codeContext.CurrentIndentationAmount ) + $"process.StartProcessing();" );
			codeContext.DecreaseTab();
			stringWriter.WriteLine("".PadLeft( codeContext.CurrentIndentationAmount ) + $"}}" );

			stringWriter.WriteLine("".PadLeft( codeContext.CurrentIndentationAmount ) + $"catch ( ValidationResultException validationResultException ) {{" );
			codeContext.IncreaseTab();

			// The generated code logs and rethrows only when ContainsError is true. Otherwise the
			// exception ends in the catch and the method goes on to return the output.
			stringWriter.WriteLine("".PadLeft( codeContext.CurrentIndentationAmount ) + $"if ( validationResultException.ContainsError() ) {{" );
			codeContext.IncreaseTab();
			stringWriter.WriteLine("".PadLeft( codeContext.CurrentIndentationAmount ) + $"{sourceCodeContext.Project.ProjectName}Logger.LogValidationResults( process.Outputs.Validations );" );
			// The wrapped exception keeps the original as its inner exception, and its message
			// names the process that failed.
			stringWriter.WriteLine("".PadLeft( codeContext.CurrentIndentationAmount ) + $"throw new AuthorizationException( AuthorizationExceptionType.EntityBehavior, \"Processing {sourceCodeContext.IdentityToken.LoadBehavior}Process resulted in an error\", validationResultException );" );
			codeContext.DecreaseTab();
			stringWriter.WriteLine("".PadLeft( codeContext.CurrentIndentationAmount ) + $"}}" );

			codeContext.DecreaseTab();
			stringWriter.WriteLine("".PadLeft( codeContext.CurrentIndentationAmount ) + $"}}" );
			stringWriter.WriteLine();

			stringWriter.WriteLine("".PadLeft( codeContext.CurrentIndentationAmount ) + $"return process.Outputs.{sourceCodeContext.IdentityToken.LoadBehaviorOutput};" );

			// This returns to the signature's level so the closing brace lines up with the method
			// declaration.
			codeContext.DecreaseTab();
			stringWriter.WriteLine("".PadLeft( codeContext.CurrentIndentationAmount ) + $"}}" );
			stringWriter.WriteLine();

			// The second method repeats the same try, catch and return layout, but uses the system
			// load behavior and sets no input.
			stringWriter.WriteLine("".PadLeft( codeContext.CurrentIndentationAmount ) + $"public static {dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name} LoadSystemIdentityUser() {{" );

			codeContext.IncreaseTab();
			stringWriter.WriteLine("".PadLeft( codeContext.CurrentIndentationAmount ) + $"var process = new {dataTransferDeclarationNodeBase.DataTransferQualifiedNameNode.Name}().{sourceCodeContext.IdentityToken.LoadSystemBehavior}Process;");

			stringWriter.WriteLine("".PadLeft( codeContext.CurrentIndentationAmount ) + $"try {{" );
			codeContext.IncreaseTab();
			stringWriter.WriteLine("".PadLeft( codeContext.CurrentIndentationAmount ) + $"process.StartProcessing();" );
			codeContext.DecreaseTab();
			stringWriter.WriteLine("".PadLeft( codeContext.CurrentIndentationAmount ) + $"}}" );

			stringWriter.WriteLine("".PadLeft( codeContext.CurrentIndentationAmount ) + $"catch ( ValidationResultException validationResultException ) {{" );
			codeContext.IncreaseTab();

			stringWriter.WriteLine("".PadLeft( codeContext.CurrentIndentationAmount ) + $"if ( validationResultException.ContainsError() ) {{" );
			codeContext.IncreaseTab();
			stringWriter.WriteLine("".PadLeft( codeContext.CurrentIndentationAmount ) + $"{sourceCodeContext.Project.ProjectName}Logger.LogValidationResults( process.Outputs.Validations );" );
			stringWriter.WriteLine("".PadLeft( codeContext.CurrentIndentationAmount ) + $"throw new AuthorizationException( AuthorizationExceptionType.EntityBehavior, \"Processing {sourceCodeContext.IdentityToken.LoadSystemBehavior}Process resulted in an error\", validationResultException );" );
			codeContext.DecreaseTab();
			stringWriter.WriteLine("".PadLeft( codeContext.CurrentIndentationAmount ) + $"}}" );

			codeContext.DecreaseTab();
			stringWriter.WriteLine("".PadLeft( codeContext.CurrentIndentationAmount ) + $"}}" );
			stringWriter.WriteLine();

			// The system variant reads a separate output name, LoadSystemBehaviorOutput, rather
			// than the one used by LoadIdentityUser.
			stringWriter.WriteLine("".PadLeft( codeContext.CurrentIndentationAmount ) + $"return process.Outputs.{sourceCodeContext.IdentityToken.LoadSystemBehaviorOutput};" );

			codeContext.DecreaseTab();
			stringWriter.WriteLine("".PadLeft( codeContext.CurrentIndentationAmount ) + $"}}" );
			// A trailing blank line separates the generated member from whatever the caller writes
			// next.
			stringWriter.WriteLine();
		}
	}
}
