/*
 * Produces the output for one view element. OutputViewElementClass first writes the element's own
 * class file, then calls the inherited WriteViewClassDefinition for the element's view block with
 * the unmodified context. The class file is built in a StringWriter in a fixed order: using
 * section, namespace opening, an optional SecurityGroup alias, internal and declared uses, the
 * node's generated source, and the closing brace. Keyword replacement then runs over the whole
 * text before it is written to disk.
 */
using System.IO;
using System.Linq;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Utility;
using VelroLor.Grammar.View.Node;

namespace VelroLor.Grammar.View.CSharp.Writer {
    class ViewElementWriter : ViewWriterBase {
        public static void OutputViewElementClass( SourceCodeContext sourceCodeContext, ViewElementDeclarationNode viewElementDeclarationNode ) {
            //   Write the Model
            WriteViewElementDefinition( sourceCodeContext, viewElementDeclarationNode );

            //   Write the ModelView
            WriteViewClassDefinition(
                sourceCodeContext,
                viewElementDeclarationNode.ViewElementBodyNode.ViewBlockBodyNode,
                sourceCodeContext.CurrentViewName,
                viewElementDeclarationNode.ViewElementBodyNode.UsesStatementsNode );
        }

        private static void WriteViewElementDefinition( SourceCodeContext sourceCodeContext, ViewElementDeclarationNode viewElementDeclarationNode ) {
            var stringWriter = new StringWriter();

            // The namespace rewrite and indentation below apply only to this copy;
            // OutputViewElementClass passes the original context on to WriteViewClassDefinition.
            var currentSourceCodeContext = sourceCodeContext.CreateCopy();

            WriteViewUsingSection( currentSourceCodeContext, stringWriter );

            // The namespace is the view namespace joined with NamespaceSuffix from ViewWriterBase.
            stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}namespace {currentSourceCodeContext.ViewNamespace}.{NamespaceSuffix} {{" );
            currentSourceCodeContext.IncreaseTab();

            WriteElementSecurityGroupUsesStatement(
                currentSourceCodeContext,
                stringWriter,
                viewElementDeclarationNode.ViewElementBodyNode.ContainsSecureItems );

            WriteInternalUsesStatements(
                currentSourceCodeContext,
                stringWriter,
                currentSourceCodeContext.CurrentViewName,
                viewElementDeclarationNode.ViewElementBodyNode.ViewBlockBodyNode );
            
            WriteUsesStatements(
                currentSourceCodeContext,
                stringWriter,
                viewElementDeclarationNode.ViewElementBodyNode.UsesStatementsNode,
                viewElementDeclarationNode.ViewElementBodyNode.Dependencies );

            // Extended after the using statements are written and before the node generates its
            // source, so only the node's output sees the longer namespace. "App.Views" with view
            // "Login" becomes "App.Views.Login".
            currentSourceCodeContext.ViewNamespace = $"{currentSourceCodeContext.ViewNamespace}.{currentSourceCodeContext.CurrentViewName}";

            stringWriter.Write( viewElementDeclarationNode.GenerateSource( currentSourceCodeContext ) );

            currentSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}}}" );

            //   Replace Select Lang "Magic" Keywords
            var source = SyntaxReplacer.PerformKeywordReplacements( stringWriter.ToString() );

            // The target path is OutputPath\Library\LibraryPath\ViewName\ViewName.cs, joined with
            // backslash separators.
            FileWriter.Write(
                $"{currentSourceCodeContext.OutputPath}\\Library\\{currentSourceCodeContext.LibraryPath}\\{currentSourceCodeContext.CurrentViewName}\\{currentSourceCodeContext.CurrentViewName}.cs",
                source );
        }

        /// <summary>
        /// Writes the alias only when the context is secure and view-element-level security is
        /// enabled. First throws InvalidOperationException if no provided qualified name contains
        /// "SecurityGroup"; otherwise the earliest match in list order supplies the aliased type.
        /// </summary>
        protected static void WriteElementSecurityGroupUsesStatement( SourceCodeContext sourceCodeContext, TextWriter textWriter, bool containsSecureItems ) {
            if ( sourceCodeContext.IsSecure &&
                 sourceCodeContext.IdentityToken.IsViewElementLevelSecurityEnabled ) {
                var securityGroupQualifiedName = sourceCodeContext.Project.RenravelProvidedQualifiedNames.First(
                    renravelProvidedQualifiedName => renravelProvidedQualifiedName.Name.Contains( "SecurityGroup" ) );
                textWriter.WriteLine(
                    $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}using SecurityGroup = {securityGroupQualifiedName.ModelSpecificQualifiedName};" );
            }
        }
    }
}
