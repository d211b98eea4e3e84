/*
 * Generates the C# source for one single view segment. GenerateSource writes a class named after
 * VariableName and derived from VariableType. The override Write methods emit the property,
 * initializer and authorization check that refer to that class through VariableName and BaseName.
 * Each nested block raises the tab level on the context it is given and lowers it again before the
 * closing brace, so indentation follows nesting. The class body comes from ViewBlockBodyNode's own
 * declaration, initializer and security writers. Which constructors and methods appear depends on
 * whether that body holds any declarations or assignments.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.View.CSharp.Writer;
using VelroLor.Grammar.View.Node;
using static System.String;

namespace VelroLor.Grammar.View.CSharp.Node
{
    public class ViewSingleSegmentNode : VelroLor.Grammar.View.Node.ViewSingleSegmentNode
    {
        public override string GenerateSource( SourceCodeContext sourceCodeContext )
        {
            var sourceGenerationContext = new StringWriter();

            // Changes below (IsContainerElement and the tab level) are made on the copy from
            // CreateCopy, not on sourceCodeContext. Padding uses CurrentIndentationAmount, so at 8
            // each line starts with eight spaces.
            var localSourceCodeContext = sourceCodeContext.CreateCopy();
            localSourceCodeContext.IsContainerElement = false;
            sourceGenerationContext.WriteLine();
            sourceGenerationContext.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            sourceGenerationContext.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "///" );
            sourceGenerationContext.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "/// Class housing the logic for {0}", VariableName );
            sourceGenerationContext.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "///" );
            sourceGenerationContext.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            // Doubled braces write a literal { in a format string. With VariableName Header and
            // VariableType ViewSegment, this emits: public class Header : ViewSegment {
            sourceGenerationContext.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "public class {0} : {1} {{", VariableName, VariableType );

            localSourceCodeContext.IncreaseTab();

            // Declarations are written before the branch below, so property text always precedes
            // the constructors in the output.
            ViewBlockBodyNode.WriteVariableDeclarations( localSourceCodeContext, sourceGenerationContext );

            // Only when the body has assignments or declarations is there anything to initialize.
            // Only then are the Initialize method and a constructor that calls it written;
            // otherwise an empty constructor is emitted.
            if( ViewBlockBodyNode.VariableAssignmentNodes.Any() || ViewBlockBodyNode.VariableDeclarationAstNodes.Any() )
            {
                WriteConstructor( localSourceCodeContext, sourceGenerationContext );

                WriteBooleanParameterizedConstructor( localSourceCodeContext, sourceGenerationContext );

                WriteInitializeMethod( localSourceCodeContext, sourceGenerationContext );

                // ApplySecurity is written only when three conditions hold: the context is secure,
                // the segment contains secure items, and the identity token enables view element
                // level security. These flags are read from sourceCodeContext, not the local copy.
                if( sourceCodeContext.IsSecure && ContainsSecureItems && sourceCodeContext.IdentityToken.IsViewElementLevelSecurityEnabled )
                {
                    WriteApplySecurityMethod( localSourceCodeContext, sourceGenerationContext );
                }
            }
            else
            {
                // Both branches emit the bool constructor, so the generated class always has one.
                // The generated code therefore relies on VariableType having a constructor that
                // takes a bool.
                WriteEmptyConstructor( localSourceCodeContext, sourceGenerationContext );

                WriteBooleanParameterizedConstructor( localSourceCodeContext, sourceGenerationContext );
            }

            localSourceCodeContext.DecreaseTab();
            sourceGenerationContext.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );

            return sourceGenerationContext.ToString();
        }

        /// <summary>
        /// Emits a parameterless constructor whose only statement is InitializeX() for VariableName
        /// X. This must match the method name written by WriteInitializeMethod. The tab raised for
        /// the body is lowered before the closing brace, leaving the passed context's level as it
        /// was.
        /// </summary>
        private void WriteConstructor( SourceCodeContext sourceCodeContext,
            TextWriter textWriter )
        {
            textWriter.WriteLine();
            textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
            textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// Default Parameter-less Constructor" );
            textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
            textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public {0}() {{", VariableName );

            sourceCodeContext.IncreaseTab();

            textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "Initialize{0}();", VariableName );
            
            sourceCodeContext.DecreaseTab();

            textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );
        }

        private void WriteEmptyConstructor( SourceCodeContext sourceCodeContext,
            TextWriter textWriter )
        {
            textWriter.WriteLine();
            textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
            textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// Default Parameter-less Constructor" );
            textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
            textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public {0}() {{}}", VariableName );
        }

        private void WriteBooleanParameterizedConstructor( SourceCodeContext sourceCodeContext,
            TextWriter textWriter )
        {
            textWriter.WriteLine();
            textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
            textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// Constructor does not initialize members" );
            textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
            textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            // Forwards skipInitialization to the base constructor and has an empty body. In the
            // generated class, this constructor does not call the Initialize method.
            textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public {0}( bool skipInitialization ) : base( skipInitialization ) {{}}", VariableName );
        }

        private void WriteInitializeMethod( SourceCodeContext sourceCodeContext,
            TextWriter textWriter )
        {
            // The tab changes and the stand-alone flag below are applied to the copy returned by
            // CreateCopy.
            var localSourceCodeContext = sourceCodeContext.CreateCopy();

            textWriter.WriteLine();
            textWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            textWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "///" );
            textWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "/// Initializes properties" );
            textWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "///" );
            textWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            textWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "private void Initialize{0}() {{", VariableName );

            localSourceCodeContext.IncreaseTab();

            // With this flag set, this class's WriteVariableInitializer ends its assignment with a
            // semicolon and returns. That gives one statement per line instead of a
            // comma-separated list.
            localSourceCodeContext.VariableAssignment.IsStandAloneStatement = true;

            ViewBlockBodyNode.WriteVariableInitializers( localSourceCodeContext, textWriter );

            localSourceCodeContext.DecreaseTab();

            textWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );
        }

        public override void WriteVariableDeclaration( SourceCodeContext sourceCodeContext,
            TextWriter textWriter )
        {

            textWriter.WriteLine();
            textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
            textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// {0} getter and setter", VariableName );
            textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
            textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            // VariableName serves as both the property type and the property name, e.g. internal
            // Header Header {
            textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "internal {0} {0} {{", VariableName );

            sourceCodeContext.IncreaseTab();

            // The getter casts BaseName to the segment class and the setter stores into BaseName.
            // With Header and _header, the output is get { return ( Header ) _header; } and
            // _header = value;
            textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "get {{ return ( {0} ) {1}; }}", VariableName, BaseName );

            // No format arguments are passed here, so the single brace is written as it stands
            // without doubling.
            textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "set {" );

            sourceCodeContext.IncreaseTab();

            textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "{0} = value;", BaseName );

            sourceCodeContext.DecreaseTab();

            textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );

            sourceCodeContext.DecreaseTab();

            textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );
        }

        private void WriteApplySecurityMethod( SourceCodeContext sourceCodeContext,
            TextWriter textWriter )
        {
            textWriter.WriteLine();
            textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
            textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// Apply Security" );
            textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
            textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );

            // In an element pack the method takes viewId and propertyId and is not an override.
            // Otherwise it overrides the base type's ApplySecurity(List<SecurityGroup>).
            if( sourceCodeContext.IsElementPack )
            {
                textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public void ApplySecurity( List<SecurityGroup> securityGroups, string viewId, string propertyId  ) {" );
            }
            else
            {
                textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public override void ApplySecurity( List<SecurityGroup> securityGroups ) {" );
            }

            sourceCodeContext.IncreaseTab();

            ViewBlockBodyNode.WriteApplySecurity( sourceCodeContext,
                textWriter,
                Empty );

            sourceCodeContext.DecreaseTab();

            textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );
        }

        public override void WriteVariableInitializer( SourceCodeContext sourceCodeContext,
            TextWriter textWriter )
        {
            // Names listed in ViewElementDynamicListTypes are created as List<dynamic> instead of
            // the generated class, giving e.g. _rows = new List<dynamic>().
            var variableType = sourceCodeContext.ViewElementContext.ViewElementDynamicListTypes.Contains( VariableName ) ? "List<dynamic>" : VariableName;
            textWriter.Write( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "{0} = new {1}()", BaseName, variableType );

            if( sourceCodeContext.VariableAssignment.IsStandAloneStatement )
            {
                textWriter.WriteLine( ";" );
                return;
            }

            // In a list of assignments, a comma follows each entry except the last, unless
            // AlwaysAddComma forces one. With three entries, the first two end in a comma and the
            // third with only a newline.
            if( sourceCodeContext.VariableAssignment.AlwaysAddComma || !sourceCodeContext.VariableAssignment.IsLastAssignment )
            {
                textWriter.WriteLine( "," );
            }
            else
            {
                textWriter.WriteLine();
            }
        }

        public override void WriteApplySecurity( SourceCodeContext sourceCodeContext,
            TextWriter textWriter,
            string groupBaseClassName )
        {
            // When the segment holds secure items, the generated code first calls the nested
            // class's own ApplySecurity. In an element pack it passes viewId and propertyId
            // through.
            if( ContainsSecureItems )
            {
                if( sourceCodeContext.IsElementPack )
                {
                    textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "{0}.ApplySecurity( securityGroups, viewId, propertyId );", VariableName );
                }
                else
                {
                    textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "{0}.ApplySecurity( securityGroups );", VariableName );
                }
            }

            // The authorization check is emitted whether or not there are secure items. In an
            // element pack, the element id is built at run time as propertyId plus the identifier
            // text, e.g. propertyId + "Footer". Otherwise the view id and identifier are fixed as
            // string literals at generation time.
            if( sourceCodeContext.IsElementPack )
            {
                textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "if( !securityGroups.Exists( securityGroup => securityGroup.UserHasViewElementAuthorization( viewId, propertyId + \"{0}\" ) ) ) {{", ViewIdentifierNode.GenerateSource( sourceCodeContext ) );
            }
            else
            {
                textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "if( !securityGroups.Exists( securityGroup => securityGroup.UserHasViewElementAuthorization( \"{0}\", \"{1}\" ) ) ) {{", sourceCodeContext.CurrentViewId, ViewIdentifierNode.GenerateSource( sourceCodeContext ) );
            }

            sourceCodeContext.IncreaseTab();

            // If no security group authorizes the element, the generated code sets BaseName to
            // null. This runs after any nested ApplySecurity call has already been made.
            textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "{0} = null;", BaseName );

            sourceCodeContext.DecreaseTab();

            textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );
        }
    }
}
