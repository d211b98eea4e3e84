/*
 * Generates, as C# source text, a "Reversal Support" region of static methods for one entity,
 * which undo the insert, update and delete history rows tied to an event registration id.
 * GenerateSource collects the text in a StringWriter, and WriteReversalSupport calls one writer
 * per emitted method in a fixed order between the region markers. Each writer prefixes lines with
 * as many spaces as the SourceCodeContext gives and deepens indentation only on a copy made by
 * CreateCopy. In the emitted code, the three Reverse methods find the history ids of an event and
 * hand each id to a restore method. Those restore methods read the row's version and call
 * RestoreVersion or RestoreDeletedVersion, and RestoreVersion copies the entity's filtered
 * properties from the history row onto the current instance.
 */
using System.IO;
using VelroLor.Grammar.Entity.Node;

namespace VelroLor.Grammar.Entity.CSharp.Writer
{
    // This class will write all of the code related to Reverting changes made
    public class HistoryReversalSupportWriter
    {
        /// <summary>
        /// Returns the whole region as one string, so a caller can splice it into the entity's
        /// generated class at the indentation held by sourceCodeContext.
        /// </summary>
        public static string GenerateSource(SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode)
        {
            // The StringWriter stands in for any TextWriter, so the private writers below work the
            // same whether the output goes to memory or elsewhere.
            var stringWriter = new StringWriter();
            WriteReversalSupport(stringWriter, sourceCodeContext, entityDeclarationNode);
            return stringWriter.ToString();
        }

        /// <summary>
        /// Emits the region's methods in a fixed order; C# does not care about member order, but
        /// #region and #endregion must bracket all of them, so the open and close calls stay first
        /// and last.
        /// </summary>
        private static void WriteReversalSupport(TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode)
        {
            // Opens the region before any method text, so the matching #endregion written last
            // encloses everything in between.
            WriteOpenRegion(cSharpOutput, sourceCodeContext);

            // The three Reverse methods take an event registration id and an EventRegistration and
            // differ only in the Operation value they filter on and in the helper each emitted
            // loop calls.
            WriteReverseInsertChangesMethod(cSharpOutput, sourceCodeContext);
            WriteReverseUpdateChangesMethod(cSharpOutput, sourceCodeContext);
            WriteReverseDeleteChangesMethod(cSharpOutput, sourceCodeContext);

            // The entity name becomes the return type of the emitted methods and is also used to
            // build member names such as restored{entityName} and Create{entityName}FromHistory.
            WriteRestoreInsertVersionForDeleteMethod(cSharpOutput, sourceCodeContext, entityDeclarationNode.EntityQualifiedNameNode.Name);
            WriteRestorePreviousVersionFromEventMethod(cSharpOutput, sourceCodeContext, entityDeclarationNode.EntityQualifiedNameNode.Name);
            WriteRestoreDeletedVersionFromEventMethod(cSharpOutput, sourceCodeContext, entityDeclarationNode.EntityQualifiedNameNode.Name);

            // Only the entity name reaches the generated text from this call, since the emitted
            // RestoreDeletedVersion body is built from entityName alone.
            WriteRestoreDeletedVersionMethod(cSharpOutput, sourceCodeContext, entityDeclarationNode.EntityQualifiedNameNode.Name, entityDeclarationNode.NameOfIdProperty);

            // The filtered variable declarations decide which property assignments appear in the
            // emitted RestoreVersion; an empty sequence yields a method that returns the current
            // entity unchanged.
            WriteRestoreVersionMethod(cSharpOutput, sourceCodeContext, entityDeclarationNode.EntityQualifiedNameNode.Name, entityDeclarationNode.EntityDeclarationBodyNode.FilteredVariableDeclarationNodes);

            // Closes the region at the caller's base indentation, because sourceCodeContext itself
            // is only read in this class and never shifted.
            WriteCloseRegion(cSharpOutput, sourceCodeContext);
        }

        /// <summary>
        /// Writes a blank line, the #region directive and another blank line, all at the caller's
        /// indentation.
        /// </summary>
        private static void WriteOpenRegion(TextWriter cSharpOutput, SourceCodeContext sourceCodeContext)
        {
            cSharpOutput.WriteLine();
            // PadLeft on an empty string yields only spaces; with an indentation amount of 8 the
            // line starts with 8 spaces followed by the directive.
            cSharpOutput.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "#region Reversal Support");
            cSharpOutput.WriteLine();
        }

        /// <summary>
        /// Emits ReverseInsertChanges, which removes the rows an event inserted by rebuilding each
        /// inserted version and calling Delete on it.
        /// </summary>
        private static void WriteReverseInsertChangesMethod(TextWriter cSharpOutput, SourceCodeContext sourceCodeContext)
        {
            // In an interpolated string, "{{" produces a single "{", so the emitted signature line
            // ends with one opening brace.
            cSharpOutput.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + $"internal static void ReverseInsertChanges( int eventRegistrationId, EventRegistration eventRegistration ) {{");

            // Indentation is changed on a copy from CreateCopy, and each IncreaseTab below is
            // paired with a DecreaseTab, so the nested braces line up with their openers.
            var entityMethodCodeContext = sourceCodeContext.CreateCopy();
            entityMethodCodeContext.IncreaseTab();

            // The emitted query is materialized with ToList before the loop, so the loop body's
            // Delete calls do not run while QueryAll is still being enumerated.
            cSharpOutput.WriteLine("".PadLeft(entityMethodCodeContext.CurrentIndentationAmount) + $"var insertedHistoryIds = QueryAll().Where( entityHistory => entityHistory.EventRegistrationId == eventRegistrationId && entityHistory.Operation == \"Insert\" ).Select( currentEntityHistory => currentEntityHistory.Id ).ToList();");
            cSharpOutput.WriteLine("".PadLeft(entityMethodCodeContext.CurrentIndentationAmount) + $"foreach ( var insertedHistoryId in insertedHistoryIds ) {{");

            entityMethodCodeContext.IncreaseTab();

            // A null result is possible because the emitted RestoreVersion returns null when Load
            // finds no current record, and the following if skips Delete in that case.
            cSharpOutput.WriteLine("".PadLeft(entityMethodCodeContext.CurrentIndentationAmount) + $"var restoredVersion = RestoreInsertVersionForDelete( eventRegistrationId, insertedHistoryId );");
            cSharpOutput.WriteLine("".PadLeft(entityMethodCodeContext.CurrentIndentationAmount) + $"if ( restoredVersion != null ) {{");
            entityMethodCodeContext.IncreaseTab();
            cSharpOutput.WriteLine("".PadLeft(entityMethodCodeContext.CurrentIndentationAmount) + $"restoredVersion.Delete( eventRegistration );");
            entityMethodCodeContext.DecreaseTab();
            cSharpOutput.WriteLine("".PadLeft(entityMethodCodeContext.CurrentIndentationAmount) + "}");

            // After the two decreases, the loop's closing brace returns to one level deeper than
            // the method signature, and the method's own brace returns to the signature's level.
            entityMethodCodeContext.DecreaseTab();

            cSharpOutput.WriteLine("".PadLeft(entityMethodCodeContext.CurrentIndentationAmount) + "}");

            entityMethodCodeContext.DecreaseTab();
            cSharpOutput.WriteLine("".PadLeft(entityMethodCodeContext.CurrentIndentationAmount) + "}");
            cSharpOutput.WriteLine();
        }

        /// <summary>
        /// Emits ReverseUpdateChanges, which puts each record an event updated back to the version
        /// before that event and stores it.
        /// </summary>
        private static void WriteReverseUpdateChangesMethod(TextWriter cSharpOutput, SourceCodeContext sourceCodeContext)
        {
            cSharpOutput.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + $"internal static void ReverseUpdateChanges( int eventRegistrationId, EventRegistration eventRegistration ) {{");

            var entityMethodCodeContext = sourceCodeContext.CreateCopy();
            entityMethodCodeContext.IncreaseTab();

            // This uses the same query shape as the insert path, filtering on the Operation value
            // "Update" and collecting ids before looping.
            cSharpOutput.WriteLine("".PadLeft(entityMethodCodeContext.CurrentIndentationAmount) + $"var updatedHistoryIds = QueryAll().Where( entityHistory => entityHistory.EventRegistrationId == eventRegistrationId && entityHistory.Operation == \"Update\" ).Select( currentEntityHistory => currentEntityHistory.Id ).ToList();");
            cSharpOutput.WriteLine("".PadLeft(entityMethodCodeContext.CurrentIndentationAmount) + $"foreach ( var updatedHistoryId in updatedHistoryIds ) {{");

            entityMethodCodeContext.IncreaseTab();

            // Store is called directly on the restored instance, with no null check in the emitted
            // loop.
            cSharpOutput.WriteLine("".PadLeft(entityMethodCodeContext.CurrentIndentationAmount) + $"RestorePreviousVersionFromEvent( eventRegistrationId, updatedHistoryId ).Store( eventRegistration );");

            entityMethodCodeContext.DecreaseTab();

            cSharpOutput.WriteLine("".PadLeft(entityMethodCodeContext.CurrentIndentationAmount) + "}");

            entityMethodCodeContext.DecreaseTab();
            cSharpOutput.WriteLine("".PadLeft(entityMethodCodeContext.CurrentIndentationAmount) + "}");
            cSharpOutput.WriteLine();
        }

        /// <summary>
        /// Emits ReverseDeleteChanges, which rebuilds each record an event deleted from its history
        /// row and stores it again.
        /// </summary>
        private static void WriteReverseDeleteChangesMethod(TextWriter cSharpOutput, SourceCodeContext sourceCodeContext)
        {
            cSharpOutput.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + $"internal static void ReverseDeleteChanges( int eventRegistrationId, EventRegistration eventRegistration ) {{");

            var entityMethodCodeContext = sourceCodeContext.CreateCopy();
            entityMethodCodeContext.IncreaseTab();

            // This uses the same query shape, filtering on the Operation value "Delete".
            cSharpOutput.WriteLine("".PadLeft(entityMethodCodeContext.CurrentIndentationAmount) + $"var deletedHistoryIds = QueryAll().Where( entityHistory => entityHistory.EventRegistrationId == eventRegistrationId && entityHistory.Operation == \"Delete\" ).Select( currentEntityHistory => currentEntityHistory.Id ).ToList();");
            cSharpOutput.WriteLine("".PadLeft(entityMethodCodeContext.CurrentIndentationAmount) + $"foreach ( var deletedHistoryId in deletedHistoryIds ) {{");

            entityMethodCodeContext.IncreaseTab();

            // RestoreDeletedVersionFromEvent returns the rebuilt instance, and the emitted code
            // calls Store on it with the same EventRegistration.
            cSharpOutput.WriteLine("".PadLeft(entityMethodCodeContext.CurrentIndentationAmount) + $"RestoreDeletedVersionFromEvent( eventRegistrationId, deletedHistoryId ).Store( eventRegistration );");

            entityMethodCodeContext.DecreaseTab();

            cSharpOutput.WriteLine("".PadLeft(entityMethodCodeContext.CurrentIndentationAmount) + "}");

            entityMethodCodeContext.DecreaseTab();
            cSharpOutput.WriteLine("".PadLeft(entityMethodCodeContext.CurrentIndentationAmount) + "}");
            cSharpOutput.WriteLine();
        }

        /// <summary>
        /// Emits RestoreInsertVersionForDelete, which restores the exact version the event
        /// inserted, with no minus one, so the insert path can Delete that instance.
        /// </summary>
        private static void WriteRestoreInsertVersionForDeleteMethod(TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, string entityName)
        {
            cSharpOutput.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + $"internal static {entityName} RestoreInsertVersionForDelete( int eventRegistrationId, int insertedHistoryId ) {{");

            var entityMethodCodeContext = sourceCodeContext.CreateCopy();
            entityMethodCodeContext.IncreaseTab();

            cSharpOutput.WriteLine("".PadLeft(entityMethodCodeContext.CurrentIndentationAmount) + "// Determine version created by the passed-in Event");
            // The emitted LINQ Single throws unless exactly one history row matches both the event
            // registration id and the history id.
            cSharpOutput.WriteLine("".PadLeft(entityMethodCodeContext.CurrentIndentationAmount) + "var insertedHistoryVersion = QueryAll().Single( entityHistory => entityHistory.EventRegistrationId == eventRegistrationId && entityHistory.Id == insertedHistoryId ).Version;");
            cSharpOutput.WriteLine();

            cSharpOutput.WriteLine("".PadLeft(entityMethodCodeContext.CurrentIndentationAmount) + "// Return the restored version");
            // The emitted code passes insertedHistoryId as RestoreVersion's entityId argument,
            // together with the version read just above.
            cSharpOutput.WriteLine("".PadLeft(entityMethodCodeContext.CurrentIndentationAmount) + "return RestoreVersion( insertedHistoryId, insertedHistoryVersion );");

            entityMethodCodeContext.DecreaseTab();
            cSharpOutput.WriteLine("".PadLeft(entityMethodCodeContext.CurrentIndentationAmount) + "}");
            cSharpOutput.WriteLine();
        }

        /// <summary>
        /// Emits RestorePreviousVersionFromEvent, which gives back the state from before the
        /// event's update.
        /// </summary>
        private static void WriteRestorePreviousVersionFromEventMethod(TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, string entityName)
        {
            cSharpOutput.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + $"internal static {entityName} RestorePreviousVersionFromEvent( int eventRegistrationId, int entityHistoryId ) {{");

            var entityMethodCodeContext = sourceCodeContext.CreateCopy();
            entityMethodCodeContext.IncreaseTab();

            cSharpOutput.WriteLine("".PadLeft(entityMethodCodeContext.CurrentIndentationAmount) + "// Determine version created by the passed-in Event");
            cSharpOutput.WriteLine("".PadLeft(entityMethodCodeContext.CurrentIndentationAmount) + "var entityHistoryVersion = QueryAll().Single( entityHistory => entityHistory.EventRegistrationId == eventRegistrationId && entityHistory.Id == entityHistoryId ).Version;");
            cSharpOutput.WriteLine();

            cSharpOutput.WriteLine("".PadLeft(entityMethodCodeContext.CurrentIndentationAmount) + "// Return an Entity instance matching the version that existed before the passed-in event ran");
            // The emitted code subtracts one from the version the event produced; for example, if
            // the update made version 5, the code loads version 4 and copies it onto the current
            // record.
            cSharpOutput.WriteLine("".PadLeft(entityMethodCodeContext.CurrentIndentationAmount) + "return RestoreVersion( entityHistoryId, entityHistoryVersion - 1 );");

            entityMethodCodeContext.DecreaseTab();
            cSharpOutput.WriteLine("".PadLeft(entityMethodCodeContext.CurrentIndentationAmount) + "}");
            cSharpOutput.WriteLine();
        }

        /// <summary>
        /// Emits RestoreDeletedVersionFromEvent, which rebuilds a record from the history row its
        /// delete event wrote.
        /// </summary>
        private static void WriteRestoreDeletedVersionFromEventMethod(TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, string entityName)
        {
            cSharpOutput.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + $"internal static {entityName} RestoreDeletedVersionFromEvent( int eventRegistrationId, int deletedHistoryId ) {{");

            var entityMethodCodeContext = sourceCodeContext.CreateCopy();
            entityMethodCodeContext.IncreaseTab();

            cSharpOutput.WriteLine("".PadLeft(entityMethodCodeContext.CurrentIndentationAmount) + "// Determine version deleted by the passed-in Event");
            // Single again requires exactly one matching history row, so the call throws if the id
            // does not belong to this event.
            cSharpOutput.WriteLine("".PadLeft(entityMethodCodeContext.CurrentIndentationAmount) + "var deletedHistoryVersion = QueryAll().Single( entityHistory => entityHistory.EventRegistrationId == eventRegistrationId && entityHistory.Id == deletedHistoryId ).Version;");
            cSharpOutput.WriteLine();

            cSharpOutput.WriteLine("".PadLeft(entityMethodCodeContext.CurrentIndentationAmount) + "// Restore the version created by the passed-in event");
            // The deleted version number is passed as the version of RestoreDeletedVersion, which
            // loads that history row and rebuilds the record from it.
            cSharpOutput.WriteLine("".PadLeft(entityMethodCodeContext.CurrentIndentationAmount) + "return RestoreDeletedVersion( deletedHistoryId, deletedHistoryVersion );");

            entityMethodCodeContext.DecreaseTab();
            cSharpOutput.WriteLine("".PadLeft(entityMethodCodeContext.CurrentIndentationAmount) + "}");
            cSharpOutput.WriteLine();
        }

        /// <summary>
        /// Emits RestoreDeletedVersion, which builds a fresh instance from history instead of
        /// loading a current record.
        /// </summary>
        private static void WriteRestoreDeletedVersionMethod(TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, string entityName, string nameOfIdProperty)
        {
            cSharpOutput.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + $"internal static {entityName} RestoreDeletedVersion(int entityId, int version) {{");

            var entityMethodCodeContext = sourceCodeContext.CreateCopy();
            entityMethodCodeContext.IncreaseTab();

            cSharpOutput.WriteLine("".PadLeft(entityMethodCodeContext.CurrentIndentationAmount) + "// Load History version");
            // The loaded history row supplies the values of the record rebuilt below.
            cSharpOutput.WriteLine("".PadLeft(entityMethodCodeContext.CurrentIndentationAmount) + "var entityHistory = LoadVersion(entityId, version);");
            // These two WriteLine calls each emit an empty line, so two blank lines separate the
            // load from the rebuild in the generated method.
            cSharpOutput.WriteLine();
            cSharpOutput.WriteLine();
            // The current table no longer holds the deleted record, so it is rebuilt from the history
            // row as a live instance; marked Added, the store finds no record with its id and
            // inserts it.
            cSharpOutput.WriteLine("".PadLeft(entityMethodCodeContext.CurrentIndentationAmount) + $"var restored{entityName} = Create{entityName}FromHistory( entityHistory );");
            // The three flags move the rebuilt instance out of history mode, mark it Added for the
            // in-memory state and record that it came from a delete, before it is returned to the
            // caller that stores it.
            cSharpOutput.WriteLine("".PadLeft(entityMethodCodeContext.CurrentIndentationAmount) + $"restored{entityName}.InHistoryMode = false;");
            cSharpOutput.WriteLine("".PadLeft(entityMethodCodeContext.CurrentIndentationAmount) + $"restored{entityName}.InMemoryState = InMemoryState.Added;");
            cSharpOutput.WriteLine("".PadLeft(entityMethodCodeContext.CurrentIndentationAmount) + $"restored{entityName}.HasBeenRestoredFromDelete = true;");
            cSharpOutput.WriteLine("".PadLeft(entityMethodCodeContext.CurrentIndentationAmount) + $"return restored{entityName};");

            entityMethodCodeContext.DecreaseTab();
            cSharpOutput.WriteLine("".PadLeft(entityMethodCodeContext.CurrentIndentationAmount) + "}");
            cSharpOutput.WriteLine();
        }

        //This method first restores all properties for this entity instance
        //This method will need to read the current instance from the database and overwrite the version we are maintaining in the table
        //with the version contained in the table.
        private static void WriteRestoreVersionMethod(TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, string entityName, System.Collections.Generic.IEnumerable<VariableDeclarationNode> filteredVariableDeclarationNodes)
        {
            // Emits RestoreVersion, the shared step for the insert and update paths, which copies
            // a historic version's values onto the live record.
            cSharpOutput.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + $"internal static {entityName} RestoreVersion(int entityId, int version) {{");

            var entityMethodCodeContext = sourceCodeContext.CreateCopy();
            entityMethodCodeContext.IncreaseTab();

            cSharpOutput.WriteLine("".PadLeft(entityMethodCodeContext.CurrentIndentationAmount) + "// Load History version");
            cSharpOutput.WriteLine("".PadLeft(entityMethodCodeContext.CurrentIndentationAmount) + "var entityHistory = LoadVersion(entityId, version);");
            cSharpOutput.WriteLine();

            cSharpOutput.WriteLine("".PadLeft(entityMethodCodeContext.CurrentIndentationAmount) + "// Load Current version");
            // The current record is loaded by the Id read from the history row, not by the
            // entityId argument.
            cSharpOutput.WriteLine("".PadLeft(entityMethodCodeContext.CurrentIndentationAmount) + $"var currentEntity = {entityName}.Load( entityHistory.Id );");
            cSharpOutput.WriteLine();

            // When no current record comes back, the emitted method returns null; this is the case
            // the insert path checks for before calling Delete.
            cSharpOutput.WriteLine("".PadLeft(entityMethodCodeContext.CurrentIndentationAmount) + "if ( currentEntity == null ) {");
            entityMethodCodeContext.IncreaseTab();

            cSharpOutput.WriteLine("".PadLeft(entityMethodCodeContext.CurrentIndentationAmount) + "// Return null if EF has already removed the entity record due to an inheritance relationship");
            cSharpOutput.WriteLine("".PadLeft(entityMethodCodeContext.CurrentIndentationAmount) + "return null;");

            entityMethodCodeContext.DecreaseTab();
            cSharpOutput.WriteLine("".PadLeft(entityMethodCodeContext.CurrentIndentationAmount) + "}");

            cSharpOutput.WriteLine("".PadLeft(entityMethodCodeContext.CurrentIndentationAmount) + "else {");
            entityMethodCodeContext.IncreaseTab();

            // The assignments are written at the else-branch depth, because
            // entityMethodCodeContext has been increased once for the method body and once for the
            // else block.
            WritePropertyAssignments( cSharpOutput, entityMethodCodeContext, filteredVariableDeclarationNodes );

            cSharpOutput.WriteLine();
            cSharpOutput.WriteLine("".PadLeft(entityMethodCodeContext.CurrentIndentationAmount) + "// Return \"restored\" version");
            cSharpOutput.WriteLine("".PadLeft(entityMethodCodeContext.CurrentIndentationAmount) + "return currentEntity;");

            entityMethodCodeContext.DecreaseTab();
            cSharpOutput.WriteLine("".PadLeft(entityMethodCodeContext.CurrentIndentationAmount) + "}");

            entityMethodCodeContext.DecreaseTab();
            cSharpOutput.WriteLine("".PadLeft(entityMethodCodeContext.CurrentIndentationAmount) + "}");
            cSharpOutput.WriteLine();
        }

        /// <summary>
        /// For every filtered property, writes one line that copies the history row's value onto
        /// currentEntity, so the emitted RestoreVersion overwrites exactly these members.
        /// </summary>
        private static void WritePropertyAssignments( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, System.Collections.Generic.IEnumerable<VariableDeclarationNode> filteredVariableDeclarationNodes )
        {
            cSharpOutput.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "// Overwrite current version with \"Historic\" version");

            foreach ( var propertyNode in filteredVariableDeclarationNodes ) {
                // A property that refers to the parent entity is copied through its parent id
                // member (NameOfParentId) instead of its own property name.
                if ( propertyNode.IsReferenceToTheParentEntity ) {
                    cSharpOutput.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + $"currentEntity.{propertyNode.NameOfParentId} = entityHistory.{propertyNode.NameOfParentId};");
                } else {
                    cSharpOutput.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + $"currentEntity.{propertyNode.PropertyName} = entityHistory.{propertyNode.PropertyName};");
                }
            }
            // Ends the assignment block with a blank line, which is emitted even when the sequence
            // is empty.
            cSharpOutput.WriteLine();
        }

        /// <summary>
        /// Writes #endregion at the indentation the caller passed in, matching the #region written
        /// by WriteOpenRegion.
        /// </summary>
        private static void WriteCloseRegion(TextWriter cSharpOutput, SourceCodeContext sourceCodeContext)
        {
            cSharpOutput.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "#endregion");
            cSharpOutput.WriteLine();
        }
    }
}
