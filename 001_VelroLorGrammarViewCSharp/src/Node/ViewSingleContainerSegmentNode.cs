/*
 * Generates C# source for a view container element as a nested class, along with the property,
 * initializer and security-check snippets that its parent writes for it. GenerateSource writes the
 * class header, then hands off to ViewBlockBodyNode for member declarations, writes constructors,
 * an Initialize method and an optional ApplySecurity method, and ends with PopulateViewElements.
 * Indentation lives in SourceCodeContext, and every helper changes the context it is given, so
 * each IncreaseTab must be matched by a DecreaseTab before the closing brace is written. The
 * parent-facing overrides write a typed property over BaseName, a `new` assignment, and a null-out
 * block that runs when authorization fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Node;

namespace VelroLor.Grammar.View.CSharp.Node
{
	/// <summary>
	///
	/// View Single Container Segment AstNode Class
	///
	/// </summary>
	public class ViewSingleContainerSegmentNode : View.Node.ViewSingleContainerSegmentNode
	{

		/// <summary>
		/// Generate Source of current AstNode
		/// </summary>
		/// <returns>c# source requested in AstNode context</returns>
		public override string GenerateSource( SourceCodeContext sourceCodeContext )
		{
			StringWriter stringWriter = new StringWriter();

			// The container flag and all tab changes go on the object returned by CreateCopy, but
			// the security test below still reads the caller's sourceCodeContext.
			SourceCodeContext viewElementContext = sourceCodeContext.CreateCopy();
			viewElementContext.IsContainerElement = true;

			stringWriter.WriteLine();
			stringWriter.WriteLine( "".PadLeft( viewElementContext.CurrentIndentationAmount ) + "/// <summary>" );
			stringWriter.WriteLine( "".PadLeft( viewElementContext.CurrentIndentationAmount ) + "///" );
			// The padded prefix becomes part of the format string, so spaces are harmless, but any
			// braces meant literally must be doubled whenever arguments follow.
			stringWriter.WriteLine( "".PadLeft( viewElementContext.CurrentIndentationAmount ) + "/// Class housing the logic for {0}", this.VariableName );
			stringWriter.WriteLine( "".PadLeft( viewElementContext.CurrentIndentationAmount ) + "///" );
			stringWriter.WriteLine( "".PadLeft( viewElementContext.CurrentIndentationAmount ) + "/// </summary>" );
			stringWriter.WriteLine( "".PadLeft( viewElementContext.CurrentIndentationAmount ) + "public class {0} : {1} {{", this.VariableName, this.VariableType );

			// Class members sit one tab deeper, and the DecreaseTab before the closing brace
			// restores the level.
			viewElementContext.IncreaseTab();
			this.ViewBlockBodyNode.WriteVariableDeclarations( viewElementContext, stringWriter );

			// Only a body with assignments or declarations gets a default constructor that calls
			// Initialize; otherwise an empty constructor is written and neither Initialize nor
			// ApplySecurity is emitted, while both branches get the bool constructor.
			if( this.ViewBlockBodyNode.VariableAssignmentNodes.Any() ||
				this.ViewBlockBodyNode.VariableDeclarationAstNodes.Any() )
			{
				this.WriteConstructor( viewElementContext, stringWriter );
				this.WriteBooleanParameterizedConstructor( viewElementContext, stringWriter );
				this.WriteInitializeMethod( viewElementContext, stringWriter );
				// All three conditions must hold: the caller's context is secure, this node has
				// secure items, and the identity token enables element-level security.
				if( sourceCodeContext.IsSecure && this.ContainsSecureItems && sourceCodeContext.IdentityToken.IsViewElementLevelSecurityEnabled )
				{
					this.WriteApplySecurityMethod( viewElementContext, stringWriter );
				}
			}
			else
			{
				this.WriteEmptyConstructor( viewElementContext, stringWriter );
				this.WriteBooleanParameterizedConstructor( viewElementContext, stringWriter );
			}

			// PopulateViewElements is written in both branches, after the constructors and before
			// the class is closed.
			this.ViewBlockBodyNode.WritePopulateViewElementsMethod( viewElementContext, stringWriter );

			viewElementContext.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( viewElementContext.CurrentIndentationAmount ) + "}" );

			return stringWriter.ToString();
		}

		/// <summary>
		/// The emitted constructor calls the private method that WriteInitializeMethod emits, so
		/// the two names must stay in step; with VariableName "Header" this writes "public Header()
		/// {" and then "InitializeHeader();" one tab deeper.
		/// </summary>
		private void WriteConstructor(SourceCodeContext sourceCodeContext, TextWriter textWriter )
		{
			textWriter.WriteLine();
			textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
			textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
			textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// Default Parameter-less Constructor" );
			textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
			textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
			textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public {0}() {{", this.VariableName );
			// The tab is raised and lowered on the context passed in, leaving it at the level the
			// caller had.
			sourceCodeContext.IncreaseTab();
			textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "Initialize{0}();", this.VariableName );
			sourceCodeContext.DecreaseTab();
			textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );
		}

		private void WriteEmptyConstructor( SourceCodeContext sourceCodeContext, TextWriter textWriter )
		{
			textWriter.WriteLine();
			textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
			textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
			textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// Default Parameter-less Constructor" );
			textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
			textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
			// "{{}}" formats to "{}", so "Header" yields "public Header() {}".
			textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public {0}() {{}}", this.VariableName );
		}

		private void WriteBooleanParameterizedConstructor( SourceCodeContext sourceCodeContext, TextWriter textWriter )
		{
			textWriter.WriteLine();
			textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
			textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
			textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// Constructor does not initialize members" );
			textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
			textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
			// The emitted code forwards the flag to the base class and compiles only if
			// VariableType has a constructor that takes a bool.
			textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public {0}( bool skipInitialization ) : base( skipInitialization ) {{}}", this.VariableName );
		}

		private void WriteInitializeMethod( SourceCodeContext sourceCodeContext, TextWriter textWriter )
		{
			// This copy is the object given IsStandAloneStatement below, and it is what the body's
			// initializer writers receive.
			SourceCodeContext assignmentContext = sourceCodeContext.CreateCopy();

			textWriter.WriteLine();
			textWriter.WriteLine( "".PadLeft( assignmentContext.CurrentIndentationAmount ) + "/// <summary>" );
			textWriter.WriteLine( "".PadLeft( assignmentContext.CurrentIndentationAmount ) + "///" );
			textWriter.WriteLine( "".PadLeft( assignmentContext.CurrentIndentationAmount ) + "/// Initializes properties" );
			textWriter.WriteLine( "".PadLeft( assignmentContext.CurrentIndentationAmount ) + "///" );
			textWriter.WriteLine( "".PadLeft( assignmentContext.CurrentIndentationAmount ) + "/// </summary>" );
			textWriter.WriteLine( "".PadLeft( assignmentContext.CurrentIndentationAmount ) + "private void Initialize{0}() {{", this.VariableName );
			assignmentContext.IncreaseTab();
			// With this flag set, WriteVariableInitializer ends each line with ";" rather than a
			// comma, so the initializers become separate statements inside the method body.
			assignmentContext.VariableAssignment.IsStandAloneStatement = true;

			this.ViewBlockBodyNode.WriteVariableInitializers( assignmentContext, textWriter );

			assignmentContext.DecreaseTab();
			textWriter.WriteLine( "".PadLeft( assignmentContext.CurrentIndentationAmount ) + "}" );
		}

		/// <summary>
		/// Generate variable for current AstNode
		/// </summary>
		/// <returns>c# variable requested in AstNode context</returns>
		public override void WriteVariableDeclaration( SourceCodeContext sourceCodeContext, TextWriter textWriter )
		{
			// Emits an internal property whose type and name are both VariableName and which casts
			// the BaseName member on get; for "Header" and base name "b" the getter line is "get {
			// return ( Header ) b; }".
			textWriter.WriteLine();
			textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
			textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
			textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// {0} getter and setter", this.VariableName );
			textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
			textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
			textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "internal {0} {0} {{", this.VariableName );
			sourceCodeContext.IncreaseTab();
			textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "get {{ return ( {0} ) {1}; }}", this.VariableName, this.BaseName );
			// No format arguments are passed here, so the single brace is written as is, unlike
			// the doubled braces on lines that have arguments.
			textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "set {" );
			sourceCodeContext.IncreaseTab();
			textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "{0} = value;", this.BaseName );
			sourceCodeContext.DecreaseTab();
			textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );
			sourceCodeContext.DecreaseTab();
			textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );
		}

		private void WriteApplySecurityMethod( SourceCodeContext sourceCodeContext, TextWriter textWriter )
		{
			textWriter.WriteLine();
			textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
			textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
			textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// Apply Security" );
			textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
			textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
			// The element-pack form adds viewId and propertyId and is not an override;
			// WriteApplySecurity relies on those exact parameter names in its element-pack branch.
			if( sourceCodeContext.IsElementPack )
			{
				textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public void ApplySecurity( List<SecurityGroup> securityGroups, string viewId, string propertyId  ) {" );
			}
			else
			{			
				textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public override void ApplySecurity( List<SecurityGroup> securityGroups ) {" );
			}
			sourceCodeContext.IncreaseTab();
			// The body's security statements are written with an empty groupBaseClassName.
			this.ViewBlockBodyNode.WriteApplySecurity( sourceCodeContext, textWriter, string.Empty );
			sourceCodeContext.DecreaseTab();
			textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );
		}

		/// <summary>
		/// Generate c# initializer for current AstNode
		/// </summary>
		/// <returns>c# initializer requested in AstNode context</returns>
		public override void WriteVariableInitializer( SourceCodeContext sourceCodeContext, TextWriter textWriter )
		{
			// If VariableName is listed in ViewElementDynamicListTypes, a List<dynamic> is created
			// instead of the element's own class, so "Header" in that list writes "b = new
			// List<dynamic>()".
			textWriter.Write( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "{0} = new {1}()", this.BaseName, sourceCodeContext.ViewElementContext.ViewElementDynamicListTypes.Contains( this.VariableName ) ? "List<dynamic>" : this.VariableName );
			// Stand-alone statements end with ";"; entries inside an initializer list end with ","
			// unless this is the last assignment and AlwaysAddComma is off, in which case only a
			// newline is written.
			if( sourceCodeContext.VariableAssignment.IsStandAloneStatement ) { textWriter.WriteLine( ";" ); }
			else if( sourceCodeContext.VariableAssignment.AlwaysAddComma || !sourceCodeContext.VariableAssignment.IsLastAssignment ) { textWriter.WriteLine( "," ); }
			else { textWriter.WriteLine(); }
		}

		/// <summary>
		/// Generate Apply Security logic for current Ast Node
		/// </summary>
		/// <returns>c# Apply Security source into the provided text writer</returns>
		public override void WriteApplySecurity( SourceCodeContext sourceCodeContext, TextWriter textWriter, string groupBaseClassName )
		{
			// Nested secure items are handled by calling the child's own generated ApplySecurity,
			// with the same arguments that WriteApplySecurityMethod declares for this context.
			if( this.ContainsSecureItems )
			{
				if( sourceCodeContext.IsElementPack )
				{
					textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "{0}.ApplySecurity( securityGroups, viewId, propertyId );", this.VariableName );
				}
				else
				{
					textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "{0}.ApplySecurity( securityGroups );", this.VariableName );
				}
			}

			// This check is emitted whether or not the element has secure items. In an element
			// pack, the id is built at runtime by appending the identifier to propertyId;
			// otherwise the current view id and the identifier are both written as string
			// literals.
			if( sourceCodeContext.IsElementPack )
			{
				textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "if( !securityGroups.Exists( securityGroup => securityGroup.UserHasViewElementAuthorization( viewId, propertyId + \"{0}\" ) ) ) {{", this.ViewIdentifierNode.GenerateSource( sourceCodeContext ) );
			}
			else
			{
				textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "if( !securityGroups.Exists( securityGroup => securityGroup.UserHasViewElementAuthorization( \"{0}\", \"{1}\" ) ) ) {{", sourceCodeContext.CurrentViewId, this.ViewIdentifierNode.GenerateSource( sourceCodeContext ) );
			}
			sourceCodeContext.IncreaseTab();
			// When no security group authorizes the element, the generated code sets the BaseName
			// member to null.
			textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "{0} = null;", this.BaseName );
			sourceCodeContext.DecreaseTab();
			textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );
		}
	}
}
