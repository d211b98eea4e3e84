/*
 * Builds the C# source text of one page class from a PageClassAstNode and returns it as a string.
 * The class carries a doc comment and derives from the node's ClassType. GenerateSource makes one
 * working context, flags it as a container element, indents it, and passes that same context and
 * writer to the private writers and to the ViewBlockBodyNode methods. Each of those writes at the
 * context's current indentation and undoes its own indentation changes. Whether the class gets
 * initializing constructors, an Initialize method and PopulateViewElements depends on whether the
 * view block holds any assignments or declarations. An ApplySecurity override is added only when
 * three security conditions all hold.
 */
using System.IO;
using System.Linq;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.View.Node;

namespace VelroLor.Grammar.View.CSharp.Writer {
    public class PageClassWriter {
        public static string GenerateSource( PageClassAstNode pageClassAstNode, SourceCodeContext sourceCodeContext ) {

            var stringWriter = new StringWriter();

            // Works on a copy from CreateCopy, so the container flag and indentation changes below
            // are made on that copy rather than set on sourceCodeContext.
            var currentSourceCodeContext = sourceCodeContext.CreateCopy();
            // ViewDeclarationWriter reads this flag. When it is true, declarations become a
            // backing field plus a property whose setter calls PopulateViewElements, and security
            // removal targets ViewElements.
            currentSourceCodeContext.IsContainerElement = true;

            stringWriter.WriteLine();
            // Every emitted line is prefixed with CurrentIndentationAmount spaces through
            // "".PadLeft; an amount of 8 gives eight spaces.
            stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}/// <summary>" );
            stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}///" );
            stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}/// Class housing the logic for {pageClassAstNode.ClassName}" );
            stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}///" );
            stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}/// </summary>" );
            // The doubled brace in the interpolated string emits one literal opening brace. The
            // class name and base type are copied from the node unchanged.
            stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}public class {pageClassAstNode.ClassName} : {pageClassAstNode.ClassType} {{" );
            // Indents everything inside the class one step; the DecreaseTab before the closing
            // brace must stay paired with this so the brace lines up with the declaration.
            currentSourceCodeContext.IncreaseTab();

            pageClassAstNode.ViewBlockBodyNode.WriteVariableDeclarations( currentSourceCodeContext, stringWriter );

            //   If there are members to initialize ...
            if ( pageClassAstNode.ViewBlockBodyNode.VariableAssignmentNodes.Any() ||
                 pageClassAstNode.ViewBlockBodyNode.VariableDeclarationAstNodes.Any() ) {

                // The parameterless constructor written here calls Initialize{ClassName}(), which
                // WriteInitializeMethod emits next, so these two calls must stay together.
                WriteConstructor( pageClassAstNode, currentSourceCodeContext, stringWriter );
                // Written in both branches; this constructor only forwards its flag to the base
                // constructor and never calls the Initialize method.
                WriteBooleanParameterizedConstructor( pageClassAstNode, currentSourceCodeContext, stringWriter );
                WriteInitializeMethod( pageClassAstNode, currentSourceCodeContext, stringWriter );
                // Container-mode property setters call PopulateViewElements(), so the generated
                // class needs this method whenever such properties were declared above.
                pageClassAstNode.ViewBlockBodyNode.WritePopulateViewElementsMethod( currentSourceCodeContext, stringWriter );

                // All three must be true. Because of short-circuit evaluation, IdentityToken is
                // only read once IsSecure and ContainsSecureItems have both passed.
                if ( sourceCodeContext.IsSecure &&
                     pageClassAstNode.ContainsSecureItems &&
                     sourceCodeContext.IdentityToken.IsViewElementLevelSecurityEnabled ) {
                    //   A security group needs to be provided
                    WriteApplySecurityMethod( pageClassAstNode, currentSourceCodeContext, stringWriter );
                }
            }
            else {
                // With nothing to initialize, the constructor body is empty, and no Initialize or
                // PopulateViewElements method is written.
                WriteEmptyConstructor( pageClassAstNode, currentSourceCodeContext, stringWriter );
                WriteBooleanParameterizedConstructor( pageClassAstNode, currentSourceCodeContext, stringWriter );
            }

            currentSourceCodeContext.DecreaseTab();
            // The doubled closing brace in the interpolated string emits a single brace that ends
            // the class.
            stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}}}" );

            return stringWriter.ToString();
        }

        /// <summary>
        /// Emits a public parameterless constructor whose body is one call. For ClassName
        /// "HomePage" the body is "InitializeHomePage();". The tab is raised for the body and
        /// lowered again, so the shared context ends at its starting indentation.
        /// </summary>
        private static void WriteConstructor( PageClassAstNode pageClassAstNode, SourceCodeContext sourceCodeContext, TextWriter textWriter ) {
            textWriter.WriteLine();
            textWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}/// <summary>" );
            textWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}///" );
            textWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}/// Default Parameter-less Constructor" );
            textWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}///" );
            textWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}/// </summary>" );
            textWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}public {pageClassAstNode.ClassName}() {{" );
            sourceCodeContext.IncreaseTab();
            textWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}Initialize{pageClassAstNode.ClassName}();" );
            sourceCodeContext.DecreaseTab();
            textWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}}}" );
        }

        /// <summary>
        /// Has the same doc header as WriteConstructor, but the constructor body is an empty brace
        /// pair on one line and does not change indentation.
        /// </summary>
        private static void WriteEmptyConstructor( PageClassAstNode pageClassAstNode, SourceCodeContext sourceCodeContext, TextWriter textWriter ) {
            textWriter.WriteLine();
            textWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}/// <summary>" );
            textWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}///" );
            textWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}/// Default Parameter-less Constructor" );
            textWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}///" );
            textWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}/// </summary>" );
            textWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}public {pageClassAstNode.ClassName}() {{}}" );
        }

        /// <summary>
        /// The emitted constructor passes skipInitialization to base, so the generated code
        /// compiles only if the type named by ClassType has a constructor taking a bool.
        /// </summary>
        private static void WriteBooleanParameterizedConstructor( PageClassAstNode pageClassAstNode, SourceCodeContext sourceCodeContext, TextWriter textWriter ) {
            textWriter.WriteLine();
            textWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}/// <summary>" );
            textWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}///" );
            textWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}/// Constructor does not initialize members" );
            textWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}///" );
            textWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}/// </summary>" );
            textWriter.WriteLine(
                $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}public {pageClassAstNode.ClassName}( bool skipInitialization ) : base( skipInitialization ) {{}}" );
        }

        /// <summary>
        /// Emits the private Initialize{ClassName} method that the parameterless constructor calls.
        /// It takes its own copy so the stand-alone flag and extra indentation do not leak back
        /// into the caller's context.
        /// </summary>
        private static void WriteInitializeMethod( PageClassAstNode pageClassAstNode, SourceCodeContext sourceCodeContext, TextWriter textWriter ) {
            var currentSourceCodeContext = sourceCodeContext.CreateCopy();

            textWriter.WriteLine();
            textWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}/// <summary>" );
            textWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}///" );
            textWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}/// Initializes properties" );
            textWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}///" );
            textWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}/// </summary>" );
            textWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}private void Initialize{pageClassAstNode.ClassName}() {{" );
            currentSourceCodeContext.IncreaseTab();

            // Marks the initializers as complete statements.
            // ViewDeclarationWriter.WriteVariableInitializer switches this off on its own copy
            // when it writes nested assignment blocks inside an object initializer.
            currentSourceCodeContext.VariableAssignment.IsStandAloneStatement = true;
            pageClassAstNode.ViewBlockBodyNode.WriteVariableInitializers( currentSourceCodeContext, textWriter );

            currentSourceCodeContext.DecreaseTab();
            textWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}}}" );
        }

        /// <summary>
        /// Emits an override that takes List&lt;SecurityGroup&gt;, so the output file needs both
        /// names resolvable through its using directives.
        /// </summary>
        private static void WriteApplySecurityMethod( PageClassAstNode pageClassAstNode, SourceCodeContext sourceCodeContext, TextWriter textWriter ) {
            textWriter.WriteLine();
            textWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}/// <summary>" );
            textWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}///" );
            textWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}/// Apply Security" );
            textWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}///" );
            textWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}/// </summary>" );
            textWriter.WriteLine(
                $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}public override void ApplySecurity( List<SecurityGroup> securityGroups ) {{" );
            sourceCodeContext.IncreaseTab();
            // An empty group name is passed. If this reaches
            // ViewDeclarationWriter.WriteApplySecurity with the container flag still set, that
            // name goes unused because removal is written against ViewElements.
            pageClassAstNode.ViewBlockBodyNode.WriteApplySecurity( sourceCodeContext, textWriter, string.Empty );
            sourceCodeContext.DecreaseTab();
            textWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}}}" );
        }
    }
}
