/*
 * Generates the text of a #region of static query helpers for one entity and returns it as a
 * string for the caller to place in the entity class. GenerateSource fills a StringWriter in one
 * fixed order: the region opener, then an ExecuteComplexQuery method that forwards to the entity's
 * repository, then one QueryAll method per child-entity list variable, then one per entity list
 * declaration, then #endregion. Each member writer works on a CreateCopy of the context. It adds
 * tabs for nested lines and removes them before writing its closing brace.
 */
namespace VelroLor.Grammar.Entity.CSharp.Writer;

using System.IO;
using VelroLor.Grammar.Entity.Node;

public class ComplexQuerySupportWriter {
	/// <summary>
	/// Returns the whole region as text and writes nothing to disk.
	/// </summary>
	public static string GenerateSource( SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode ) {
		var output = new StringWriter();

		WriteComplexQuerySupport( output, sourceCodeContext, entityDeclarationNode );

		return output.ToString();
	}

	private static void WriteComplexQuerySupport( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode ) {
		WriteOpenRegion( cSharpOutput, sourceCodeContext );
		WriteExecuteComplexQueryMethod( cSharpOutput, sourceCodeContext, entityDeclarationNode );
		WriteChildEntityListQueryAllMethods( cSharpOutput, sourceCodeContext, entityDeclarationNode );
		WriteEntityListQueryAllMethods( cSharpOutput, sourceCodeContext, entityDeclarationNode );
		WriteCloseRegion( cSharpOutput, sourceCodeContext );
	}

	private static void WriteOpenRegion( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext ) {
		cSharpOutput.WriteLine();
		cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "#region ComplexQuerySupport" );
		cSharpOutput.WriteLine();
	}

	private static void WriteExecuteComplexQueryMethod( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode ) {
		var localSourceCodeContext = sourceCodeContext.CreateCopy();

		// Derived entities get the new modifier, which in C# marks the static as hiding an
		// inherited member with the same signature. For entity Order the output is public static
		// IQueryable<Order> ExecuteComplexQuery( ComplexQuery complexQuery ) {, with the doubled
		// brace in the format string written as a single one.
		if ( entityDeclarationNode.IsADerivedEntity ) {
			cSharpOutput.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "public new static IQueryable<{0}> ExecuteComplexQuery( ComplexQuery complexQuery ) {{", entityDeclarationNode.EntityQualifiedNameNode.Name );
		} else {
			cSharpOutput.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "public static IQueryable<{0}> ExecuteComplexQuery( ComplexQuery complexQuery ) {{", entityDeclarationNode.EntityQualifiedNameNode.Name );
		}

		localSourceCodeContext.IncreaseTab();

		// The body is one line, one tab deeper, e.g. return OrderRepository.ExecuteComplexQuery(
		// complexQuery );.
		cSharpOutput.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "return {0}Repository.ExecuteComplexQuery( complexQuery );", entityDeclarationNode.EntityQualifiedNameNode.Name );

		localSourceCodeContext.DecreaseTab();

		cSharpOutput.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );
		cSharpOutput.WriteLine();
	}

	private static void WriteChildEntityListQueryAllMethods( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode ) {
		var localSourceCodeContext = sourceCodeContext.CreateCopy();

		// A child list variable Lines of type OrderLine yields QueryAllLines(), which returns a
		// ComplexQueryDetail whose Queryable is OrderLine.QueryAll(). The two IncreaseTab calls
		// are undone in reverse order, so the initializer's }; and the method's } line up with
		// their openers.
		foreach ( var variableDeclarationNode in entityDeclarationNode.EntityDeclarationBodyNode.ChildEntityListVariableDeclarationNodes ) {
			cSharpOutput.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "public static ComplexQueryDetail QueryAll{0}() {{", variableDeclarationNode.VariableName );
			localSourceCodeContext.IncreaseTab();

			// This line and the }; line take no format arguments, so their single braces are
			// written as they are; adding an argument would require doubling them.
			cSharpOutput.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "return new ComplexQueryDetail {" );
			localSourceCodeContext.IncreaseTab();

			// Emitted into the generated method as a comment of the output.
			cSharpOutput.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "// Parent/Child relationship so go to the child table directly" );
			cSharpOutput.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "Queryable = {0}.QueryAll()", variableDeclarationNode.VariableDataTypeQualifiedNameNode.Name );

			localSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "};" );

			localSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );
		}

		// One blank line follows all the child methods and is written even when the list is empty.
		cSharpOutput.WriteLine();
	}

	private static void WriteEntityListQueryAllMethods( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode ) {
		var localSourceCodeContext = sourceCodeContext.CreateCopy();

		// Each entity list gets QueryAll<ListVariableName>(), which delegates to the repository
		// and passes the entity name as a string literal: entity Order with list Tags gives return
		// OrderRepository.QueryAllTags( "Order" );. A blank line follows each method, so none is
		// written for an empty list.
		foreach ( var entityListDeclarationNode in entityDeclarationNode.EntityDeclarationBodyNode.EntityListDeclarationNodes ) {
			cSharpOutput.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "public static ComplexQueryDetail QueryAll{0}() {{", entityListDeclarationNode.ListVariableName );
			localSourceCodeContext.IncreaseTab();

			cSharpOutput.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "// Entity list relationship so use Repository to get ComplexQueryDetail" );
            cSharpOutput.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "return {0}Repository.QueryAll{1}( \"{0}\" );", entityDeclarationNode.EntityQualifiedNameNode.Name, entityListDeclarationNode.ListVariableName );

			localSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );

			cSharpOutput.WriteLine();
		}
	}

	/// <summary>
	/// Uses the caller's indentation, as WriteOpenRegion does, so #region and #endregion align.
	/// </summary>
	private static void WriteCloseRegion( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext ) {
		cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "#endregion" );
		cSharpOutput.WriteLine();
	}
}
