/*
 * Produces C# text instead of writing files. GenerateSource builds an overriding
 * ExecuteForwardProcessing method for one process. The method has an XML summary taken from the
 * process description comment and a try block that creates a fresh Outputs object, runs the
 * process body's generated code and returns this. Its catch clauses rethrow
 * ValidationResultException and ALDENORException unchanged and wrap any other exception in an
 * ApplicationException naming the process. WriteCreateMethods emits the CreateMethodText of every
 * join data lookup node collected in the static
 * ProcessDeclarationNode.JoinDataLookupMethodCallNodes list, then replaces that list. As a result,
 * each call emits only the nodes gathered since the previous call.
 */
using System.Collections.Generic;
using System.IO;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Process.Node;

namespace VelroLor.Grammar.Process.CSharp.Writer {
	public class ProcessDeclarationWriter {
		public static string GenerateSource( SourceCodeContext sourceCodeContext, ProcessDeclarationNodeBase processDeclarationNode ) {
			StringWriter outputContents = new StringWriter();

			SourceCodeContext sourceContextCopy = sourceCodeContext.CreateCopy();

			outputContents.WriteLine( "".PadLeft( sourceContextCopy.CurrentIndentationAmount ) + "/// <summary>" );
			outputContents.WriteLine( "".PadLeft( sourceContextCopy.CurrentIndentationAmount ) + "///" );
			outputContents.WriteLine( "".PadLeft( sourceContextCopy.CurrentIndentationAmount ) + processDeclarationNode.ProcessDescriptionComment.GenerateSource( sourceContextCopy ) );
			outputContents.WriteLine( "".PadLeft( sourceContextCopy.CurrentIndentationAmount ) + "///" );
			outputContents.WriteLine( "".PadLeft( sourceContextCopy.CurrentIndentationAmount ) + "/// </summary>" );
			outputContents.WriteLine( "".PadLeft( sourceContextCopy.CurrentIndentationAmount ) + "protected override VelroLorProcess ExecuteForwardProcessing() {" );
			sourceContextCopy.IncreaseTab();

			outputContents.WriteLine( "".PadLeft( sourceContextCopy.CurrentIndentationAmount ) + "try {" );
			sourceContextCopy.IncreaseTab();
			// Outputs is assigned before the body text, so the generated body statements run
			// against a new instance for this execution.
			outputContents.WriteLine( "".PadLeft( sourceContextCopy.CurrentIndentationAmount ) + "Outputs = new {0}Outputs();", processDeclarationNode.ProcessQualifiedNameNode.ProcessSpecificName );
			outputContents.WriteLine();

			// The body is written without an added line ending, so its generated text must carry
			// its own; it is generated at the try-block depth, two tabs inside the method.
			outputContents.Write( processDeclarationNode.ProcessBodyNode.GenerateSource( sourceContextCopy ) );
			outputContents.WriteLine( "".PadLeft( sourceContextCopy.CurrentIndentationAmount ) + "return this;" );

			sourceContextCopy.DecreaseTab();
			outputContents.WriteLine( "".PadLeft( sourceContextCopy.CurrentIndentationAmount ) + "}" );

			// The two specific catch clauses must precede the catch for Exception, since C#
			// rejects a clause for a derived type placed after one that already catches its base.
			outputContents.WriteLine( "".PadLeft( sourceContextCopy.CurrentIndentationAmount ) + "catch ( ValidationResultException ) {" );
			sourceContextCopy.IncreaseTab();
			outputContents.WriteLine( "".PadLeft( sourceContextCopy.CurrentIndentationAmount ) + "throw;" );
			sourceContextCopy.DecreaseTab();
			outputContents.WriteLine( "".PadLeft( sourceContextCopy.CurrentIndentationAmount ) + "}" );

			outputContents.WriteLine( "".PadLeft( sourceContextCopy.CurrentIndentationAmount ) + "catch ( ALDENORException ) {" );
			sourceContextCopy.IncreaseTab();
			outputContents.WriteLine( "".PadLeft( sourceContextCopy.CurrentIndentationAmount ) + "throw;" );
			sourceContextCopy.DecreaseTab();
			outputContents.WriteLine( "".PadLeft( sourceContextCopy.CurrentIndentationAmount ) + "}" );

			outputContents.WriteLine( "".PadLeft( sourceContextCopy.CurrentIndentationAmount ) + "catch ( Exception exception ) {" );
			sourceContextCopy.IncreaseTab();
			// The escaped quotes produce a string literal in the output, e.g. ProcessSpecificName
			// "PlaceOrder" gives throw new ApplicationException( "Error executing PlaceOrder.",
			// exception );
			outputContents.WriteLine( "".PadLeft( sourceContextCopy.CurrentIndentationAmount ) + "throw new ApplicationException( \"Error executing {0}.\", exception );", processDeclarationNode.ProcessQualifiedNameNode.ProcessSpecificName );
			sourceContextCopy.DecreaseTab();
			outputContents.WriteLine( "".PadLeft( sourceContextCopy.CurrentIndentationAmount ) + "}" );

			sourceContextCopy.DecreaseTab();
			outputContents.WriteLine( "".PadLeft( sourceContextCopy.CurrentIndentationAmount ) + "}" );

			return outputContents.ToString();
		}

		public static string WriteCreateMethods() {
			StringWriter createMethodContent = new StringWriter();

			// The list is static and shared, so it holds nodes collected from every process
			// declaration processed since the last flush, emitted in collection order.
			foreach( JoinDataLookupMethodCallNode joinDataLookupMethodCallNode in ProcessDeclarationNode.JoinDataLookupMethodCallNodes ) {
				createMethodContent.WriteLine( joinDataLookupMethodCallNode.CreateMethodText );
			}

			// Flushing after the text is built keeps the next call from emitting the same methods
			// again.
			FlushJoinDataLookupMethodCallNodes();

			return createMethodContent.ToString();
		}

		private static void FlushJoinDataLookupMethodCallNodes() {
			ProcessDeclarationNode.JoinDataLookupMethodCallNodes = new List<JoinDataLookupMethodCallNode>();
		}
	}
}
