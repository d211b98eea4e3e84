/*
 * Generates a #region holding an internal override Delete method for the current entity and
 * returns it as a string. The entity name comes from the context's CurrentEntityName. The emitted
 * body passes the instance and its EventRegistration on to the repository's Remove method for that
 * entity.
 */
namespace VelroLor.Grammar.Entity.CSharp.Writer;

using System.IO;

public class DeleteionSupportWriter {
	public static string GenerateSource( SourceCodeContext sourceCodeContext ) {
		var output = new StringWriter();

		WriteDeletionSupport( output, sourceCodeContext );

		return output.ToString();
	}

	private static void WriteDeletionSupport( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext ) {
		WriteOpenRegion( cSharpOutput, sourceCodeContext );
		WriteDeleteMethod( cSharpOutput, sourceCodeContext, sourceCodeContext.CurrentEntityName );
		WriteCloseRegion( cSharpOutput, sourceCodeContext );
	}

	private static void WriteOpenRegion( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext ) {
		cSharpOutput.WriteLine();
		cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "#region Deletion Support" );
		cSharpOutput.WriteLine();
	}

	private static void WriteDeleteMethod( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, string entityName ) {
		// Written without format arguments, so the single opening brace is literal.
		cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "internal override void Delete( EventRegistration eventRegistration ) {" );

		var localSourceCodeContext = sourceCodeContext.CreateCopy();
		localSourceCodeContext.IncreaseTab();

		// The entity name fills both placeholders: Order gives OrderRepository.RemoveOrder( this,
		// eventRegistration );, one tab deeper than the signature.
		cSharpOutput.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "{0}Repository.Remove{0}( this, eventRegistration );", entityName );

		localSourceCodeContext.DecreaseTab();
		cSharpOutput.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );
		cSharpOutput.WriteLine();
	}

	private static void WriteCloseRegion( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext ) {
		// Unlike the region opener, no blank line follows #endregion.
		cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "#endregion" );
	}
}
