/*
 * Writes C# text for one view declaration node in three forms: a member declaration, an
 * initializer statement, and an authorization check that removes the element when no security
 * group grants access. The context's IsContainerElement flag picks both the declaration form and
 * the collection the element is removed from. Container classes get a backing field with a
 * notifying property, and other classes get an auto-property. Each method writes straight to the
 * given TextWriter at the current indentation. WriteProperty and WriteApplySecurity change the
 * passed context's indentation and restore it before returning, while WriteVariableInitializer
 * works on a copy.
 */
using System.IO;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.View.Node;

namespace VelroLor.Grammar.View.CSharp.Writer {
    public class ViewDeclarationWriter {
        public static void WriteVariableDeclaration( ViewDeclarationAstNode viewDeclarationAstNode, SourceCodeContext sourceCodeContext, TextWriter textWriter ) {
            // Container classes need the setter hook that calls PopulateViewElements; other
            // contexts get a plain auto-property.
            if ( sourceCodeContext.IsContainerElement ) {
                WriteProperty( viewDeclarationAstNode, sourceCodeContext, textWriter );
            }
            else {
                WriteAutoProperty( viewDeclarationAstNode, sourceCodeContext, textWriter );
            }
        }

        private static void WriteProperty( ViewDeclarationAstNode viewDeclarationAstNode, SourceCodeContext sourceCodeContext, TextWriter textWriter ) {
            // The backing field name is an underscore followed by VariableName passed through the
            // ToCamelCase extension.
            var variableName = $"_{viewDeclarationAstNode.VariableName.ToCamelCase()}";

            textWriter.WriteLine();
            textWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}/// <summary>" );
            textWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}///" );
            textWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}/// {viewDeclarationAstNode.VariableName} getter and setter" );
            textWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}///" );
            textWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}/// </summary>" );

            // backing variable
            textWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}private {viewDeclarationAstNode.VariableType} {variableName};" );

            // property
            textWriter.WriteLine(
                $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}internal {viewDeclarationAstNode.VariableType} {viewDeclarationAstNode.VariableName} {{" );
            // Two indentation levels are opened, one for the accessors and one for the setter
            // body, and each is closed below so the context ends where it started.
            sourceCodeContext.IncreaseTab();
            textWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}get {{ return {variableName}; }}" );
            textWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}set {{" );
            sourceCodeContext.IncreaseTab();
            textWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}{variableName} = value;" );
            // Each assignment rebuilds the view elements, so the generated class must define a
            // PopulateViewElements() method.
            textWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}PopulateViewElements();" );
            sourceCodeContext.DecreaseTab();
            textWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}}}" );
            sourceCodeContext.DecreaseTab();
            textWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}}}" );
        }
        
        /// <summary>
        /// An auto-property has no setter hook, so assigning it does not call PopulateViewElements.
        /// </summary>
        private static void WriteAutoProperty( ViewDeclarationAstNode viewDeclarationAstNode, SourceCodeContext sourceCodeContext, TextWriter textWriter ) {
            textWriter.WriteLine();
            textWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}/// <summary>" );
            textWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}///" );
            textWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}/// {viewDeclarationAstNode.VariableName} Auto-Property" );
            textWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}///" );
            textWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}/// </summary>" );
            textWriter.WriteLine(
                $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}internal {viewDeclarationAstNode.VariableType} {viewDeclarationAstNode.VariableName} {{ get; set; }}" );
        }

        public static void WriteVariableInitializer( ViewDeclarationAstNode viewDeclarationAstNode, SourceCodeContext sourceCodeContext, TextWriter textWriter ) {
            // Text and Integer declarations get no initializer line at all and keep whatever
            // default their type has.
            if ( viewDeclarationAstNode.VariableType == "Text" ||
                 viewDeclarationAstNode.VariableType == "Integer" ) {
                return;
            }

            // A copy keeps the indentation and stand-alone flag changes below from reaching the
            // caller's context.
            var currentSourceCodeContext = sourceCodeContext.CreateCopy();
            var result = string.Empty;

            // Assignments are generated one tab deeper than the initializer line because they form
            // the body of an object initializer, so they are not stand-alone statements.
            if ( viewDeclarationAstNode.VariableAssignmentsNode != null ) {
                currentSourceCodeContext.IncreaseTab();
                currentSourceCodeContext.VariableAssignment.IsStandAloneStatement = false;
                result = viewDeclarationAstNode.VariableAssignmentsNode.GenerateSource( currentSourceCodeContext );
                currentSourceCodeContext.DecreaseTab();
            }

            // This branch runs when there is no assignments node or it produced an empty string.
            // Types listed in ViewElementDynamicListTypes are created as List<dynamic>; for a
            // listed type, VariableName "Rows" gives "Rows = new List<dynamic>();".
            if ( result.IsEmpty() ) {
                textWriter.WriteLine(
                    $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}{viewDeclarationAstNode.VariableName} = new {( currentSourceCodeContext.ViewElementContext.ViewElementDynamicListTypes.Contains( viewDeclarationAstNode.VariableType ) ? "List<dynamic>" : viewDeclarationAstNode.VariableType )}();" );
            }
            else {
                // Wraps the generated assignments in an object initializer of the declared type.
                // The result is written with Write rather than WriteLine, so it must carry its own
                // indentation and line endings.
                textWriter.WriteLine(
                    $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}{viewDeclarationAstNode.VariableName} = new {viewDeclarationAstNode.VariableType} {{" );
                textWriter.Write( result );
                textWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}}};" );
            }
        }

        public static void WriteApplySecurity( ViewDeclarationAstNode viewDeclarationAstNode, SourceCodeContext sourceCodeContext, TextWriter textWriter, string groupBaseClassName ) {
            // In element packs the emitted check relies on viewId and propertyId variables in the
            // generated scope and appends the identifier to propertyId. Otherwise the context's
            // view id and the identifier are embedded as string literals.
            if ( sourceCodeContext.IsElementPack ) {
                textWriter.WriteLine(
                    $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}if( !securityGroups.Exists( securityGroup => securityGroup.UserHasViewElementAuthorization( viewId, propertyId + \"{viewDeclarationAstNode.ViewIdentifierNode.GenerateSource( sourceCodeContext )}\" ) ) ) {{" );
            }
            else {
                textWriter.WriteLine(
                    $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}if( !securityGroups.Exists( securityGroup => securityGroup.UserHasViewElementAuthorization( \"{sourceCodeContext.CurrentViewId}\", \"{viewDeclarationAstNode.ViewIdentifierNode.GenerateSource(sourceCodeContext)}\" ) ) ) {{" );
            }
            // The removal line sits inside the emitted if block; the matching DecreaseTab restores
            // the context before the closing brace.
            sourceCodeContext.IncreaseTab();

            if ( sourceCodeContext.IsContainerElement ) {
                textWriter.WriteLine(
                    $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}ViewElements.Remove( {viewDeclarationAstNode.VariableName} );" );
            }
            else {
                // groupBaseClassName is written verbatim as the receiver of Remove, so it must
                // name a collection that is in scope in the generated code.
                textWriter.WriteLine(
                    $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}{groupBaseClassName}.Remove( {viewDeclarationAstNode.VariableName} );" );
            }
            sourceCodeContext.DecreaseTab();
            textWriter.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}}}" );
        }
    }
}
