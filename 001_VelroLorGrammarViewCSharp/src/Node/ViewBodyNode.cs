/*
 * Builds the C# source text for the body of a generated view class. GenerateSource collects
 * everything in one StringWriter in a fixed order: process-map output, then a field and property
 * for each of the header, region, content and footer blocks, then two constructors, an Initialize
 * method and, when allowed, an ApplySecurity override. Every line is indented by the
 * CurrentIndentationAmount of the SourceCodeContext. Some writers change the tab level of the
 * caller's context in balanced Increase/Decrease pairs, while others work on the copy returned by
 * CreateCopy.
 */
#region 

using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Extensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VelroLor.Grammar.View.Node; 

#endregion

namespace VelroLor.Grammar.View.CSharp.Node
{
    public class ViewBodyNode : VelroLor.Grammar.View.Node.ViewBodyNode
    {


        /// <summary>
        /// The returned string only concatenates the sections. Their order decides where each
        /// member appears in the generated class.
        /// </summary>
        public override String GenerateSource(SourceCodeContext sourceCodeContext)
        {
            var textWriter = new StringWriter();

            // Uses Write rather than WriteLine, so the process-map text is added exactly as that
            // node returns it, with no extra line break.
            textWriter.Write(ProcessMapsNode.GenerateSource( sourceCodeContext ));

            //Write the member variable declarations
            WriteVariableDeclaration( sourceCodeContext, textWriter, HeaderBlockNode.ClassName );
            // The same writer runs once for each of the four blocks, so each block gets its own
            // backing field and hiding property.
            WriteVariableDeclaration( sourceCodeContext, textWriter, RegionBlockNode.ClassName );
            WriteVariableDeclaration( sourceCodeContext, textWriter, ContentBlockNode.ClassName );
            WriteVariableDeclaration( sourceCodeContext, textWriter, FooterBlockNode.ClassName );

            //Write the constructors
            WriteConstructor( sourceCodeContext, textWriter );
            WriteBooleanParameterizedConstructor( sourceCodeContext, textWriter );

            //Write the Initialize method
            WriteInitializeMethod( sourceCodeContext, textWriter );

            //Write the security method
            WriteApplySecurityMethod( sourceCodeContext, textWriter );

            return textWriter.ToString();
        }


        private static void WriteVariableDeclaration(SourceCodeContext sourceCodeContext,
                                                     TextWriter textWriter, String className )
        {
            // The backing field name is an underscore plus the camel-cased class name. If
            // ToCamelCase turns "HeaderBlock" into "headerBlock", the field is "_headerBlock".
            var _variablename = String.Format( "_{0}", className.ToCamelCase( ) );

            textWriter.WriteLine( );
            textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
            textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// {0} getter and setter", className );
            textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
            textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            // The backing field is private and has the block's class as its type.
            textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "private {0} {1};", className, _variablename );
            // The property has the same name as its type. "new" hides the base member of that
            // name. "{{" is a format escape, so the output line ends in a single "{".
            textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "internal new {0} {0} {{", className );
            // Raises the tab level on the caller's shared context. The DecreaseTab calls further
            // down must stay paired with it, or every section written after this one is
            // mis-indented.
            sourceCodeContext.IncreaseTab( );
            textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "get {{ return {0}; }}", _variablename );
            // This call passes no format arguments, so the single brace is written literally and
            // needs no escaping.
            textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "set {" );
            sourceCodeContext.IncreaseTab( );
            textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "{0} = value;", _variablename );
            // The setter keeps the hidden base property in step with the backing field. Without
            // this, code that reads the base member would not see the assigned block.
            textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "base.{0} = {0};", className );
            sourceCodeContext.DecreaseTab( );
            textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );
            sourceCodeContext.DecreaseTab( );
            textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );
        }


        /// <summary>
        /// The generated constructor is named after CurrentViewName, so the generated class has to
        /// carry that same name.
        /// </summary>
        private static void WriteConstructor(SourceCodeContext sourceCodeContext, TextWriter textWriter)
        {
            textWriter.WriteLine();
            textWriter.WriteLine( "".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "/// <summary>" );
            textWriter.WriteLine( "".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "///" );
            textWriter.WriteLine( "".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "/// Constructor" );
            textWriter.WriteLine( "".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "///" );
            textWriter.WriteLine( "".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "/// </summary>" );
            textWriter.WriteLine( "".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "public {0}() {{", sourceCodeContext.CurrentViewName );
            sourceCodeContext.IncreaseTab();
            // Calls the method that WriteInitializeMethod emits as "Initialize" plus the view
            // name. Both writers build the name from CurrentViewName, so they must keep using the
            // same pattern.
            textWriter.WriteLine( "".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "Initialize{0}();", sourceCodeContext.CurrentViewName );
            sourceCodeContext.DecreaseTab();
            textWriter.WriteLine( "".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "}" );
        }


        private static void WriteBooleanParameterizedConstructor(SourceCodeContext sourceCodeContext,
                                                                 TextWriter textWriter)
        {
            // Reads the indentation and view name from a copy of the context. This method changes
            // no tab level.
            var localContext = sourceCodeContext.CreateCopy( );

            textWriter.WriteLine( );
            textWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "/// <summary>" );
            textWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "///" );
            textWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "/// Constructor does not initialize members" );
            textWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "///" );
            textWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "/// </summary>" );
            // Passes skipInitialization through to the base constructor and never calls
            // Initialize. "{{}}" produces an empty "{}" body.
            textWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "public {0}( bool skipInitialization ) : base( skipInitialization ) {{}}",
                localContext.CurrentViewName );
        }


        /// <summary>
        /// Writes a private method that runs the view's variable assignments and then creates each
        /// block that has content. The parameterless constructor calls it.
        /// </summary>
        private void WriteInitializeMethod(SourceCodeContext sourceCodeContext, TextWriter textWriter)
        {
            // Every change in this method is made on this copy: the extra tab level and the
            // VariableAssignment flag. The caller's context is not touched.
            var localContext = sourceCodeContext.CreateCopy( );

            textWriter.WriteLine( );
            textWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "/// <summary>" );
            textWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "///" );
            textWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "/// Initializes properties" );
            textWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "///" );
            textWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "/// </summary>" );
            textWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "private void Initialize{0}() {{", localContext.CurrentViewName );
            localContext.IncreaseTab();

            // This flag has to be set before VariableAssignmentsNode.GenerateSource reads the
            // context, so that the assignments are produced as statements.
            localContext.VariableAssignment.IsStandAloneStatement = true;
            // Assignments come before the block creation lines in the generated method body.
            textWriter.Write( VariableAssignmentsNode.GenerateSource( localContext ) );

            // A block is created only when its body has at least one variable assignment or
            // declaration node. A block with neither gets no line, so its property keeps its
            // default value.
            if ( HeaderBlockNode.ViewBlockBodyNode.VariableAssignmentNodes.Any( ) ||
                 HeaderBlockNode.ViewBlockBodyNode.VariableDeclarationAstNodes.Any( ) )
            {
                textWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "{0} = new {0}();", HeaderBlockNode.ClassName );
            }
            if ( RegionBlockNode.ViewBlockBodyNode.VariableAssignmentNodes.Any( ) ||
                 RegionBlockNode.ViewBlockBodyNode.VariableDeclarationAstNodes.Any( ) )
            {
                textWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "{0} = new {0}();", RegionBlockNode.ClassName );
            }
            if ( ContentBlockNode.ViewBlockBodyNode.VariableAssignmentNodes.Any( ) ||
                 ContentBlockNode.ViewBlockBodyNode.VariableDeclarationAstNodes.Any( ) )
            {
                textWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "{0} = new {0}();", ContentBlockNode.ClassName );
            }
            if ( FooterBlockNode.ViewBlockBodyNode.VariableAssignmentNodes.Any( ) ||
                 FooterBlockNode.ViewBlockBodyNode.VariableDeclarationAstNodes.Any( ) )
            {
                textWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "{0} = new {0}();", FooterBlockNode.ClassName );
            }
            localContext.DecreaseTab();
            // The closing brace is written at the copy's original level, after the one
            // DecreaseTab.
            textWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );
        }


        /// <summary>
        /// Writes nothing at all, not even the leading blank line, unless all three checks pass:
        /// the context is secure, this node contains secure items, and view-element-level security
        /// is enabled on the identity token.
        /// </summary>
        private void WriteApplySecurityMethod(SourceCodeContext sourceCodeContext, TextWriter textWriter)
        {
            //Only Create the ApplySecurity Method if there are secure items and if we are compiling as secure
            if ( sourceCodeContext.IsSecure && ContainsSecureItems && sourceCodeContext.IdentityToken.IsViewElementLevelSecurityEnabled )
            {
                textWriter.WriteLine( );
                textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
                textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
                textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// Apply Security" );
                textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
                textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
                // The generated override takes the list of security groups and hands that same
                // list to each block that needs it.
                textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public override void ApplySecurity( List<SecurityGroup> securityGroups ) {" );
                sourceCodeContext.IncreaseTab();
                // Each block gets an ApplySecurity call only when its own ContainsSecureItems is
                // true. A body can therefore delegate to anywhere from none to all four blocks.
                if ( HeaderBlockNode.ContainsSecureItems )
                {
                    textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "{0}.ApplySecurity( securityGroups );", HeaderBlockNode.ClassName );
                }
                if ( RegionBlockNode.ContainsSecureItems )
                {
                    textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "{0}.ApplySecurity( securityGroups );", RegionBlockNode.ClassName );
                }
                if ( ContentBlockNode.ContainsSecureItems )
                {
                    textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "{0}.ApplySecurity( securityGroups );", ContentBlockNode.ClassName );
                }
                if ( FooterBlockNode.ContainsSecureItems )
                {
                    textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "{0}.ApplySecurity( securityGroups );", FooterBlockNode.ClassName );
                }
                // Returns the shared context to the level it had on entry, to match the
                // IncreaseTab above. Output written by later callers depends on this.
                sourceCodeContext.DecreaseTab();
                textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );
            }
        }


    }
}
