/*
 * Generates C# for a list segment of view elements. It writes no declaration and initializes the
 * list as empty. Its security code drops items the user is not authorized to see. The generated
 * security code works in two passes: a first loop collects unauthorized items into a
 * `remove<BaseName>` list, and a second loop removes them, since removing from a `List<T>` while a
 * `foreach` runs over it throws `InvalidOperationException`.
 */
using System.IO;
using System.Linq;

namespace VelroLor.Grammar.View.CSharp.Node
{
	public class ViewElementListSegmentNode : VelroLor.Grammar.View.Node.ViewElementListSegmentNode
	{
		/// <summary>
		/// This segment deliberately writes no declaration.
		/// </summary>
		public override void WriteVariableDeclaration(SourceCodeContext sourceCodeContext, TextWriter textWriter)
		{
		}

		public override void WriteVariableInitializer(SourceCodeContext sourceCodeContext, TextWriter textWriter)
		{
			// The element type becomes `dynamic` when the declared type is in
			// `ViewElementDynamicTypes`. For example, BaseName "Items" with the non-dynamic type
			// "Row" writes "Items = new List<Row>();".
			textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "{0} = new List<{1}>();", this.BaseName, sourceCodeContext.ViewElementContext.ViewElementDynamicTypes.Contains(this.VariableType) ? "dynamic" : this.VariableType);
		}


		public override void WriteApplySecurity(SourceCodeContext sourceCodeContext, TextWriter textWriter, string groupBaseClassName)
		{
			// Nothing is written when the segment has no secure items.
			if (this.ContainsSecureItems)
			{
				textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "var remove{0} = new List<{1}>();", this.BaseName, this.VariableType );
				// The loop variable is named after the type. With "Row" and "Items", this writes
				// "foreach ( var Row in Items ) {".
				textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "foreach ( var {0} in {1} ) {{", this.VariableType, this.BaseName );
				sourceCodeContext.IncreaseTab();
				foreach (var viewSegmentAstNode in this.ViewBlockBodyNode.ViewContainerSegmentNodes)
				{
					// Each container segment gets an `as` cast plus a null check, so only items of
					// that segment's type are tested inside the block.
					textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "var {0} = {1} as {0};", viewSegmentAstNode.VariableName, this.VariableType);
					textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "if ( {0} != null) {{", viewSegmentAstNode.VariableName );
					sourceCodeContext.IncreaseTab();

					if (viewSegmentAstNode.ContainsSecureItems)
					{
						// The nested call matches the `ApplySecurity` signature generated for the
						// target class: three arguments for element packs and only
						// `securityGroups` otherwise.
						if( sourceCodeContext.IsElementPack)
						{
							textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "{0}.ApplySecurity( securityGroups, viewId, propertyId );", viewSegmentAstNode.VariableName );
						}
						else
						{
							textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "{0}.ApplySecurity( securityGroups );", viewSegmentAstNode.VariableName );
						}
						
					}
					// In element packs, the identifier is appended to the runtime `propertyId`.
					// Otherwise, the view id and identifier are fixed as string literals in the
					// generated code.
					if( sourceCodeContext.IsElementPack)
					{
						textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "if( !securityGroups.Exists( securityGroup => securityGroup.UserHasViewElementAuthorization( viewId, propertyId + \"{0}\" ) ) ) {{", viewSegmentAstNode.ViewIdentifierNode.GenerateSource( sourceCodeContext ) );
					}
					else
					{
						textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "if( !securityGroups.Exists( securityGroup => securityGroup.UserHasViewElementAuthorization( \"{0}\", \"{1}\" ) ) ) {{", sourceCodeContext.CurrentViewId, viewSegmentAstNode.ViewIdentifierNode.GenerateSource( sourceCodeContext ) );
					}

					sourceCodeContext.IncreaseTab();
					textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "remove{0}.Add( {1} );", this.BaseName, viewSegmentAstNode.VariableName );
					sourceCodeContext.DecreaseTab();
					textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );

					sourceCodeContext.DecreaseTab();
					textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );
				}

				// This closes the outer `foreach`; every `IncreaseTab` above has been matched, so
				// indentation is back to the method's starting level.
				sourceCodeContext.DecreaseTab();
				textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );

				// With "Row" and "Items", this writes "foreach ( var removeRow in removeItems ) {"
				// followed by "Items.Remove( removeRow );".
				textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "foreach ( var remove{0} in remove{1} ) {{", this.VariableType, this.BaseName );
				sourceCodeContext.IncreaseTab();
				textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "{0}.Remove( remove{1} );", this.BaseName, this.VariableType );
				sourceCodeContext.DecreaseTab();
				textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );
				
			}
		}
		
	}

}
