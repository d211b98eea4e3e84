/*
 * Generates the member section of a generated C# view class. It first writes the output of the
 * process-maps node. It then writes either a container ("element pack") body or a plain
 * view-element body, depending on `IsContainerElement`, and runs keyword replacement over all of
 * the assembled text. Both paths emit a parameterless constructor and a `bool skipInitialization`
 * constructor. They add an `Initialize<ViewName>()` method when there is something to initialize,
 * and add an `ApplySecurity` method when the security conditions hold. Every writer shares one
 * `SourceCodeContext` for indentation, so each `IncreaseTab` is paired with a `DecreaseTab` to
 * return the caller's indentation unchanged.
 */
using System.IO;
using System.Linq;
using VelroLor.Grammar.Common.Node;
using VelroLor.Grammar.View.Node;

namespace VelroLor.Grammar.View.CSharp.Node
{
	/// <summary>
	/// C# variant of the grammar node; the base type supplies the child nodes and flags read here,
	/// such as `ViewBlockBodyNode`, `ProcessMapsNode`, `IsDerived` and `ContainsSecureItems`.
	/// </summary>
	public class ViewElementBodyNode : VelroLor.Grammar.View.Node.ViewElementBodyNode
	{
		public override string GenerateSource(SourceCodeContext sourceCodeContext)
		{
			var output = new StringWriter();
			// The process-maps output comes before any class member, so it sits at the top of the
			// generated class body.
			output.Write(this.ProcessMapsNode.GenerateSource( sourceCodeContext ));
			if (sourceCodeContext.IsContainerElement)
			{
				WriteElementPackClass(sourceCodeContext, output);
			}
			else
			{
				WriteViewElementClass( sourceCodeContext, output );
			}
			// Replacement runs on the whole string, so it also affects the process-maps output and
			// not just the members written below.
			return SyntaxReplacer.PerformKeywordReplacements( output.ToString());
		}
		private void WriteElementPackClass(SourceCodeContext sourceCodeContext, TextWriter textWriter)
		{
			// For element packs, declarations are written in both branches below, even when there
			// are no assignments.
			this.ViewBlockBodyNode.WriteVariableDeclarations( sourceCodeContext, textWriter );

			// A pack counts as non-empty if it has either assignments or declarations, so
			// declarations alone still produce an `Initialize` method and a `PopulateViewElements`
			// method.
			if (this.ViewBlockBodyNode.VariableAssignmentNodes.Any() || this.ViewBlockBodyNode.VariableDeclarationAstNodes.Any())
			{
				// The parameterless constructor calls `Initialize<ViewName>()`, so it is only
				// written in the branch that also writes that method.
				WriteConstructor( sourceCodeContext, textWriter );
				WriteBooleanParameterizedConstructor( sourceCodeContext, textWriter );			
				WriteElementPackInitializeMethod( sourceCodeContext, textWriter );
				this.ViewBlockBodyNode.WritePopulateViewElementsMethod(sourceCodeContext, textWriter);
				WriteApplySecurityMethod( sourceCodeContext, textWriter );
			}
			else
			{
				// No `Initialize` method exists in this branch, so the constructor body must stay
				// empty.
				WriteEmptyConstructor( sourceCodeContext, textWriter );
				WriteBooleanParameterizedConstructor( sourceCodeContext, textWriter );
				WriteApplySecurityMethod( sourceCodeContext, textWriter );
			}
		}
		
		private void WriteViewElementClass(SourceCodeContext sourceCodeContext, TextWriter textWriter)
		{
			WriteViewElementVariableDeclarations(sourceCodeContext, textWriter);
			// Unlike element packs, only assignments count here; a view element with declarations
			// but no assignments gets the empty constructor.
			if (this.ViewBlockBodyNode.VariableAssignmentNodes.Any())
			{
				WriteConstructor( sourceCodeContext, textWriter );
				WriteBooleanParameterizedConstructor( sourceCodeContext, textWriter );
				WriteViewElementInitializeMethod( sourceCodeContext, textWriter );
			}
			else
			{
				WriteEmptyConstructor( sourceCodeContext, textWriter );
				WriteBooleanParameterizedConstructor( sourceCodeContext, textWriter );
			}
			// The virtual `ApplySecurity` stub is only emitted for the class whose name is exactly
			// "ViewElement"; every other view-element class gets none from this method.
			if(sourceCodeContext.CurrentViewName == "ViewElement") 
			{
				WriteViewElementApplySecurityMethod(sourceCodeContext, textWriter);
			}

		}
		
		/// <summary>
		/// In the format strings, `{{` and `}}` produce literal braces. For view name "Foo", this
		/// writes "public Foo() {", then an indented "InitializeFoo();", then "}" at the opening
		/// indentation.
		/// </summary>
		private static void WriteConstructor(SourceCodeContext sourceCodeContext, TextWriter textWriter)
		{
			textWriter.WriteLine();
			textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
			textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
			textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// Default Parameterless Constructor" );
			textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
			textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
			textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public {0}() {{", sourceCodeContext.CurrentViewName );
			sourceCodeContext.IncreaseTab();
			textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "Initialize{0}();", sourceCodeContext.CurrentViewName );
			sourceCodeContext.DecreaseTab();
			textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );
		}
		
		/// <summary>
		/// For view name "Foo", this writes "public Foo() {}" on one line.
		/// </summary>
		private void WriteEmptyConstructor(SourceCodeContext sourceCodeContext, TextWriter textWriter)
		{
			textWriter.WriteLine();
			textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
			textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
			textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// Default Parameterless Constructor" );
			textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
			textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
			textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public {0}() {{}}", sourceCodeContext.CurrentViewName );
		}
		
		/// <summary>
		/// The generated overload has an empty body, so it never calls `Initialize`. Derived
		/// classes forward the flag through `base( skipInitialization )`.
		/// </summary>
		private void WriteBooleanParameterizedConstructor(SourceCodeContext sourceCodeContext, TextWriter textWriter)
		{
			textWriter.WriteLine();
			textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
			textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
			textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///  Constructor does not initialize members" );
			textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
			textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );

			if(this.IsDerived)
			{
				textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public {0}( bool skipInitialization ) : base( skipInitialization ) {{}}", sourceCodeContext.CurrentViewName );
			}
			else
			{
				textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public {0}( bool skipInitialization ) {{}}", sourceCodeContext.CurrentViewName );
			}
		}
		
		private void WriteElementPackInitializeMethod(SourceCodeContext sourceCodeContext, TextWriter textWriter)
		{
			// This works on a copy so that the tab changes and `IsStandAloneStatement` set below
			// do not reach the caller's context.
			var tmpSourceCodeContext = sourceCodeContext.CreateCopy();

			textWriter.WriteLine();
			textWriter.WriteLine( "".PadLeft( tmpSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
			textWriter.WriteLine( "".PadLeft( tmpSourceCodeContext.CurrentIndentationAmount ) + "///" );
			textWriter.WriteLine( "".PadLeft( tmpSourceCodeContext.CurrentIndentationAmount ) + "/// Initializes properties" );
			textWriter.WriteLine( "".PadLeft( tmpSourceCodeContext.CurrentIndentationAmount ) + "///" );
			textWriter.WriteLine( "".PadLeft( tmpSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
			textWriter.WriteLine( "".PadLeft( tmpSourceCodeContext.CurrentIndentationAmount ) + "private void Initialize{0}() {{", tmpSourceCodeContext.CurrentViewName );
			tmpSourceCodeContext.IncreaseTab();
			// This is set before the initializers are written so that each assignment is generated
			// as its own statement inside the method body.
			tmpSourceCodeContext.VariableAssignment.IsStandAloneStatement = true;
			this.ViewBlockBodyNode.WriteVariableInitializers( tmpSourceCodeContext, textWriter );
			tmpSourceCodeContext.DecreaseTab();
			textWriter.WriteLine( "".PadLeft( tmpSourceCodeContext.CurrentIndentationAmount ) + "}" );
		}
		/// <summary>
		/// Three outcomes are possible. A full body is written when security is on, the node has
		/// secure items and view-element-level security is enabled. An empty-bodied method is
		/// written when security and that level are on but there are no secure items. Otherwise no
		/// method is written.
		/// </summary>
		private void WriteApplySecurityMethod(SourceCodeContext sourceCodeContext, TextWriter textWriter)
		{
			textWriter.WriteLine();
			textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
			textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
			textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// Apply Security" );
			textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
			textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
			if (sourceCodeContext.IsSecure && this.ContainsSecureItems && sourceCodeContext.IdentityToken.IsViewElementLevelSecurityEnabled )
			{
				textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public void ApplySecurity( List<SecurityGroup> securityGroups, string viewId, string propertyId ) {" );
				sourceCodeContext.IncreaseTab();
				// An empty `groupBaseClassName` is passed at this level.
				this.ViewBlockBodyNode.WriteApplySecurity( sourceCodeContext, textWriter, string.Empty);

				sourceCodeContext.DecreaseTab();
				textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );
			}
			else if (sourceCodeContext.IsSecure && sourceCodeContext.IdentityToken.IsViewElementLevelSecurityEnabled)
			{
				textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public void ApplySecurity( List<SecurityGroup> securityGroups, string viewId, string propertyId ) {}" );
			}

		}
		/// <summary>
		/// The method is only written when all three conditions hold. It has the one-argument
		/// virtual form with an empty body, unlike the three-argument form written for element
		/// packs.
		/// </summary>
		private void WriteViewElementApplySecurityMethod(SourceCodeContext sourceCodeContext, TextWriter textWriter)
		{
			if (sourceCodeContext.IsSecure && this.ContainsSecureItems && sourceCodeContext.IdentityToken.IsViewElementLevelSecurityEnabled )
			{
				textWriter.WriteLine();
				textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
				textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
				textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// Apply Security" );
				textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
				textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
				textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public virtual void ApplySecurity( List<SecurityGroup> securityGroups ) {}" );
			}
		}
        /// <summary>
        /// `ChangeTypeVariableDeclarationNode` entries write their own declaration. Every other
        /// entry becomes a public auto-property whose type is chosen by the first matching rule.
        /// For example, a declared type found in `ViewElementDynamicListTypes` yields "public
        /// List&lt;dynamic&gt; Name { get; set; }".
        /// </summary>
        private void WriteViewElementVariableDeclarations(SourceCodeContext sourceCodeContext, TextWriter textWriter)
        {
			foreach( var variableDeclarationAstNode in this.ViewBlockBodyNode.VariableDeclarationAstNodes )
			{
				if(variableDeclarationAstNode is ChangeTypeVariableDeclarationNode)
				{
					variableDeclarationAstNode.WriteVariableDeclaration(sourceCodeContext, textWriter);
				}
				else
				{
					textWriter.WriteLine();
					textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
					textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
					textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// {0} Auto-Property", variableDeclarationAstNode.VariableName );
					textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
					textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
					var variableType = variableDeclarationAstNode.VariableType;
	
					// The first two checks match on the declared type. The third matches on the
					// property name within the current view's set.
					if(sourceCodeContext.ViewElementContext.ViewElementDynamicListTypes.Contains(variableDeclarationAstNode.VariableType))
					{
						variableType = "List<dynamic>";
					}
					else if(sourceCodeContext.ViewElementContext.BaseViewElementDynamicTypes.Contains(variableDeclarationAstNode.VariableType))
					{
						variableType = "dynamic";
					}
					else if(sourceCodeContext.ViewElementContext.SingleViewElementDynamicTypes.ContainsKey(sourceCodeContext.CurrentViewName) && sourceCodeContext.ViewElementContext.SingleViewElementDynamicTypes[sourceCodeContext.CurrentViewName].Contains(variableDeclarationAstNode.VariableName))
					{
						variableType = "dynamic";
					}
	
					textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public {0} {1} {{ get; set; }}", variableType, variableDeclarationAstNode.VariableName );
				}
			}
		}
		
		private void WriteViewElementInitializeMethod(SourceCodeContext sourceCodeContext, TextWriter textWriter)
		{
			// As with the element-pack initializer, a copy keeps the flag changes below from
			// reaching the caller.
			var tmpSourceCodeContext = sourceCodeContext.CreateCopy();

			textWriter.WriteLine();
			textWriter.WriteLine( "".PadLeft( tmpSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
			textWriter.WriteLine( "".PadLeft( tmpSourceCodeContext.CurrentIndentationAmount ) + "///" );
			textWriter.WriteLine( "".PadLeft( tmpSourceCodeContext.CurrentIndentationAmount ) + "/// Initializes properties" );
			textWriter.WriteLine( "".PadLeft( tmpSourceCodeContext.CurrentIndentationAmount ) + "///" );
			textWriter.WriteLine( "".PadLeft( tmpSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
			textWriter.WriteLine( "".PadLeft( tmpSourceCodeContext.CurrentIndentationAmount ) + "private void Initialize{0}() {{", tmpSourceCodeContext.CurrentViewName );
			tmpSourceCodeContext.IncreaseTab();
			tmpSourceCodeContext.VariableAssignment.IsStandAloneStatement = true;
			// The counter is 1-based so it can be compared with `Count`. With 3 assignments,
			// `IsLastAssignment` is false for indices 1 and 2 and true only for index 3.
			int index = 1;
			foreach( VariableAssignmentNode variableAssignmentNode in this.ViewBlockBodyNode.VariableAssignmentNodes )
			{
				tmpSourceCodeContext.VariableAssignment.IsLastAssignment = index == this.ViewBlockBodyNode.VariableAssignmentNodes.Count;
				textWriter.Write(variableAssignmentNode.GenerateSource( tmpSourceCodeContext ));
				index++;
			}
			tmpSourceCodeContext.DecreaseTab();
			textWriter.WriteLine( "".PadLeft( tmpSourceCodeContext.CurrentIndentationAmount ) + "}" );
		}
	}
}
