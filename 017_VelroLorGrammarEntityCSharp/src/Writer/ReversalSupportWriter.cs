/*
 * Generates the C# text of a "Reversal Support" region for a generated entity class. The region
 * holds overrides that forward to Load, to same-named base helpers, or to the entity's
 * `<Name>History` type. GenerateSource collects the output in a StringWriter through
 * WriteReversalSupport, which writes the region markers around six method writers in a fixed
 * order. Indentation comes from SourceCodeContext. Each method writer takes a copy via CreateCopy,
 * raises it one tab for the body line and lowers it again for the closing brace, so only that
 * copy's indentation is changed.
 */
using VelroLor.Grammar.Common.Node;
using VelroLor.Grammar.Entity.Node;
using System.IO;

namespace VelroLor.Grammar.Entity.CSharp.Writer {
    /// <summary>
    /// Holds no state; every member is static, so calls for different entities don't share
    /// anything.
    /// </summary>
    public class ReversalSupportWriter {

        /// <summary>
        /// Only EntityQualifiedNameNode.Name is read from the declaration node. For a name of
        /// "Order", the region's history calls come out as, for example, "OrderHistory.QueryAll()".
        /// </summary>
        public static string GenerateSource( SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode ) {
            // A fresh StringWriter per call, so each result contains just this one region and
            // nothing from earlier calls.
            StringWriter s = new StringWriter();

            WriteReversalSupport( s, sourceCodeContext, entityDeclarationNode );

            return s.ToString();
        }

        /// <summary>
        /// The writers run in the order they will appear in the generated class: PopulateInstance
        /// overloads, last/next event-registration lookups, then the update, insert and delete
        /// reversals, all between #region and #endregion.
        /// </summary>
        private static void WriteReversalSupport( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode ) {
            WriteOpenRegion( cSharpOutput, sourceCodeContext );

            WritePopulateInstanceMethod( cSharpOutput, sourceCodeContext );

            // The same entity name is passed to each history-based writer; each one appends
            // "History" to it to form the type it calls.
            WriteGetLastEventRegistrationIdMethod( cSharpOutput, sourceCodeContext, entityDeclarationNode.EntityQualifiedNameNode.Name );
            WriteGetNextEventRegistrationIdMethod( cSharpOutput, sourceCodeContext, entityDeclarationNode.EntityQualifiedNameNode.Name );

            WriteReverseUpdateChangesMethod( cSharpOutput, sourceCodeContext, entityDeclarationNode.EntityQualifiedNameNode.Name );
            WriteReverseInsertChangesMethod( cSharpOutput, sourceCodeContext, entityDeclarationNode.EntityQualifiedNameNode.Name );
            WriteReverseDeleteChangesMethod( cSharpOutput, sourceCodeContext, entityDeclarationNode.EntityQualifiedNameNode.Name );

            WriteCloseRegion( cSharpOutput, sourceCodeContext );
        }

        private static void WriteOpenRegion( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext ) {
            cSharpOutput.WriteLine();
            // "".PadLeft(n) yields n spaces, so a CurrentIndentationAmount of 8 puts eight spaces
            // before "#region Reversal Support".
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "#region Reversal Support" );
            cSharpOutput.WriteLine();
        }

        private static void WritePopulateInstanceMethod( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext ) {
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "internal override BaseEntity PopulateInstance( int entityId ) {" );
            // Body indentation is changed on a copy, so the sourceCodeContext passed in is not
            // raised by these steps.
            SourceCodeContext methodBodySourceCodeContext = sourceCodeContext.CreateCopy();
            methodBodySourceCodeContext.IncreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( methodBodySourceCodeContext.CurrentIndentationAmount ) + "return Load( entityId );" );
            // Lowering the copy brings it back to the signature's level, so the closing brace
            // lines up with "internal override".
            methodBodySourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( methodBodySourceCodeContext.CurrentIndentationAmount ) + "}" );
            cSharpOutput.WriteLine();

            // Uses the copy rather than sourceCodeContext. This only aligns with the first
            // overload because the DecreaseTab above undoes the IncreaseTab exactly.
            cSharpOutput.WriteLine( "".PadLeft( methodBodySourceCodeContext.CurrentIndentationAmount ) + "internal override BaseEntity PopulateInstance( string entityObjectId ) {" );
            methodBodySourceCodeContext.IncreaseTab();
            // The string overload mirrors the int one, forwarding the object id to Load instead of
            // the numeric id.
            cSharpOutput.WriteLine( "".PadLeft( methodBodySourceCodeContext.CurrentIndentationAmount ) + "return Load( entityObjectId );" );
            methodBodySourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( methodBodySourceCodeContext.CurrentIndentationAmount ) + "}" );
            cSharpOutput.WriteLine();
        }

        private static void WriteGetLastEventRegistrationIdMethod( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, string entityName ) {
            // This WriteLine takes no format arguments, so its literal "{" is written as is.
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "internal override int GetLastEventRegistrationId( int eventRegistrationId, int currentEventRegistrationId ) {" );
            SourceCodeContext methodBodySourceCodeContext = sourceCodeContext.CreateCopy();
            methodBodySourceCodeContext.IncreaseTab();
            // This is the WriteLine(format, arg) overload: "{0}" becomes entityName. Any literal
            // brace added to this string would need to be doubled ("{{" or "}}"), or formatting
            // will throw.
            cSharpOutput.WriteLine( "".PadLeft( methodBodySourceCodeContext.CurrentIndentationAmount ) + "return GetLastEventRegistrationId( eventRegistrationId, currentEventRegistrationId, {0}History.QueryAll() );", entityName );
            methodBodySourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( methodBodySourceCodeContext.CurrentIndentationAmount ) + "}" );
            cSharpOutput.WriteLine();
        }

        private static void WriteGetNextEventRegistrationIdMethod( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, string entityName ) {
            // Same shape as the "last" lookup, with both event-registration ids passed through
            // unchanged alongside the full history query.
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "internal override int GetNextEventRegistrationId( int eventRegistrationId, int currentEventRegistrationId ) {" );
            SourceCodeContext methodBodySourceCodeContext = sourceCodeContext.CreateCopy();
            methodBodySourceCodeContext.IncreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( methodBodySourceCodeContext.CurrentIndentationAmount ) + "return GetNextEventRegistrationId( eventRegistrationId, currentEventRegistrationId, {0}History.QueryAll() );", entityName );
            methodBodySourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( methodBodySourceCodeContext.CurrentIndentationAmount ) + "}" );
            cSharpOutput.WriteLine();
        }

        private static void WriteReverseUpdateChangesMethod( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, string entityName ) {
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "internal override void ReverseUpdateChanges( int eventId, EventRegistration eventRegistration ) {" );
            SourceCodeContext methodBodySourceCodeContext = sourceCodeContext.CreateCopy();
            methodBodySourceCodeContext.IncreaseTab();
            // The generated override forwards eventId and eventRegistration unchanged to the
            // history type's method of the same name. The {0} substitution works as on the lookup
            // line above.
            cSharpOutput.WriteLine( "".PadLeft( methodBodySourceCodeContext.CurrentIndentationAmount ) + "{0}History.ReverseUpdateChanges( eventId, eventRegistration );", entityName );
            methodBodySourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( methodBodySourceCodeContext.CurrentIndentationAmount ) + "}" );
            cSharpOutput.WriteLine();
        }

        private static void WriteReverseInsertChangesMethod( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, string entityName ) {
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "internal override void ReverseInsertChanges( int eventId, EventRegistration eventRegistration ) {" );
            SourceCodeContext methodBodySourceCodeContext = sourceCodeContext.CreateCopy();
            methodBodySourceCodeContext.IncreaseTab();
            // The insert reversal follows the same forwarding pattern; only the method name
            // differs.
            cSharpOutput.WriteLine( "".PadLeft( methodBodySourceCodeContext.CurrentIndentationAmount ) + "{0}History.ReverseInsertChanges( eventId, eventRegistration );", entityName );
            methodBodySourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( methodBodySourceCodeContext.CurrentIndentationAmount ) + "}" );
            cSharpOutput.WriteLine();
        }

        private static void WriteReverseDeleteChangesMethod( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, string entityName ) {
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "internal override void ReverseDeleteChanges( int eventId, EventRegistration eventRegistration ) {" );
            SourceCodeContext methodBodySourceCodeContext = sourceCodeContext.CreateCopy();
            methodBodySourceCodeContext.IncreaseTab();
            // The delete reversal also forwards its arguments unchanged. Its blank line after the
            // brace separates it from #endregion.
            cSharpOutput.WriteLine( "".PadLeft( methodBodySourceCodeContext.CurrentIndentationAmount ) + "{0}History.ReverseDeleteChanges( eventId, eventRegistration );", entityName );
            methodBodySourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( methodBodySourceCodeContext.CurrentIndentationAmount ) + "}" );
            cSharpOutput.WriteLine();
        }

        private static void WriteCloseRegion( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext ) {
            // Written with the unmodified sourceCodeContext, so #endregion gets the same
            // indentation as the #region opened in WriteOpenRegion.
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "#endregion" );
            cSharpOutput.WriteLine();
        }
    }
}
