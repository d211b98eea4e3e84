/*
 * Builds, as text, the history-support members of a generated C# entity class from a parsed entity
 * declaration node. GenerateSource sets up a StringWriter and passes it to WriteHistorySupport,
 * which calls the private writers in a fixed order, between a #region line and an #endregion line.
 * Each writer indents lines by left-padding with spaces to
 * SourceCodeContext.CurrentIndentationAmount, and nests by calling IncreaseTab and DecreaseTab on
 * a context from CreateCopy. Every DecreaseTab must balance an earlier IncreaseTab, or the closing
 * braces will not line up. Whether the entity is derived, is an enumeration entity or is named
 * PropertyChangeDetail decides which variant of several emitted members is written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Entity.Node;

namespace VelroLor.Grammar.Entity.CSharp.Writer
{
    /// <summary>
    /// Holds no state: every member is static, and the only data passed between the writers is the
    /// shared TextWriter and the indentation context.
    /// </summary>
    public class HistorySupportWriter
    {
        /// <summary>
        /// Returns the whole region as one string, indented from the caller's current indentation.
        /// The text begins with a blank line and ends with "#endregion" followed by a blank line,
        /// so it can be placed between other members without further spacing.
        /// </summary>
        public static string GenerateSource( SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode )
        {
            // A StringWriter collects the output in memory, so the writers below only need a
            // TextWriter and do not know where the text ends up.
            var s = new StringWriter();

            WriteHistorySupport( s, sourceCodeContext, entityDeclarationNode );
          
            return s.ToString();
        }

        /// <summary>
        /// The region must open first and close last. The emitted fields come first so readers of
        /// the generated class see them before the members that use them. C# allows members in any
        /// order, so the remaining order only sets the layout of the generated file. Every writer
        /// takes the entity's simple name from EntityQualifiedNameNode.Name.
        /// </summary>
        private static void WriteHistorySupport( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode )
        {
            WriteOpenRegion( cSharpOutput, sourceCodeContext );

            WriteInternalMemberDeclarations(cSharpOutput, sourceCodeContext, entityDeclarationNode.EntityQualifiedNameNode.Name);

            WriteRefreshHistoryMethod(cSharpOutput, sourceCodeContext, entityDeclarationNode.EntityQualifiedNameNode.Name);

            // The schema name is passed only so AddHistory can build the bracketed table name, and
            // the derived flag decides whether the emitted method chains to base.AddHistory.
            WriteAddHistoryMethod(cSharpOutput, sourceCodeContext, entityDeclarationNode.EntityQualifiedNameNode.Name, entityDeclarationNode.EntityQualifiedNameNode.SchemaName, entityDeclarationNode.NameOfIdProperty, entityDeclarationNode.IsADerivedEntity);

            // PrepareForStoreVariableDeclarationNodes supplies the reference properties whose ids
            // are copied into the history object before it is stored.
            WritePrepareHistoryForStoreMethod(cSharpOutput, sourceCodeContext, entityDeclarationNode.EntityQualifiedNameNode.Name, entityDeclarationNode.NameOfIdProperty, entityDeclarationNode.EntityDeclarationBodyNode.PrepareForStoreVariableDeclarationNodes, entityDeclarationNode.IsADerivedEntity);

            WriteHistoriesProperty(cSharpOutput, sourceCodeContext, entityDeclarationNode.EntityQualifiedNameNode.Name);

            WriteLoadHistoriesMethod(cSharpOutput, sourceCodeContext, entityDeclarationNode.EntityQualifiedNameNode.Name, entityDeclarationNode.NameOfIdProperty);

            // Only the exact base name "EnumerationEntity" selects the enumeration overloads,
            // which read current rows. Every other base, including ones used by derived entities,
            // gets the four overloads backed by the history class.
            if ( entityDeclarationNode.BaseEntityQualifiedName.ModelSpecificQualifiedName != "EnumerationEntity" )
                WriteLoadHistoricVersionMethods(cSharpOutput, sourceCodeContext, entityDeclarationNode.EntityQualifiedNameNode.Name, entityDeclarationNode.IsADerivedEntity);
            else
                WriteEnumHistoricLoadSupport(cSharpOutput, sourceCodeContext, entityDeclarationNode.EntityQualifiedNameNode.Name);

            // Both LoadAllAsOf methods are written for every entity, enumeration entities
            // included, and both always go through the entity's History class.
            WriteLoadAllAsOfAfterEventMethod(cSharpOutput, sourceCodeContext, entityDeclarationNode.EntityQualifiedNameNode.Name, entityDeclarationNode.IsADerivedEntity);

            WriteLoadAllAsOfBeforeEventMethod(cSharpOutput, sourceCodeContext, entityDeclarationNode.EntityQualifiedNameNode.Name, entityDeclarationNode.IsADerivedEntity);

            WriteRestoreVersionMethod( cSharpOutput, sourceCodeContext );

            WriteGetPropertyChangesMethod( cSharpOutput, sourceCodeContext, entityDeclarationNode );

            WriteCloseRegion( cSharpOutput, sourceCodeContext );
        }

        /// <summary>
        /// Writes a RestoreVersion override whose whole body is a NotImplementedException throw.
        /// The three lines are the signature, a body one tab deeper, and a closing brace back at
        /// the starting indentation.
        /// </summary>
        private static void WriteRestoreVersionMethod( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext )
        {
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public override void RestoreVersion( int versionId, EventRegistration eventRegistration ) {" );
            // The copy carries the extra tab for the body. The signature line above used the
            // caller's context directly, and that context is not changed here.
            var newSourceCodeContext = sourceCodeContext.CreateCopy();
            newSourceCodeContext.IncreaseTab();

            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "throw new NotImplementedException();" );

            // Stepping back one tab before the brace puts it in line with the signature, because
            // both are then at the starting indentation.
            newSourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );

            cSharpOutput.WriteLine();
        }

        /// <summary>
        /// Writes a GetPropertyChanges override in one of three shapes: a throw for the
        /// PropertyChangeDetail entity itself, a switch that falls back to the base class for
        /// derived entities, or a repository-based body for all others. The body helpers receive a
        /// context that is already one tab in.
        /// </summary>
        private static void WriteGetPropertyChangesMethod( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode )
        {
            var currentSourceCodeContext = sourceCodeContext.CreateCopy();

            cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "public override List<PropertyChangeDetail> GetPropertyChanges( string propertyName ) {" );

            currentSourceCodeContext.IncreaseTab();

            // The name is compared exactly with "PropertyChangeDetail", so any other casing or a
            // qualified name falls through to the switch branches below.
            if ( entityDeclarationNode.EntityQualifiedNameNode.Name == "PropertyChangeDetail" )
                cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "throw new NotImplementedException();" );
            else if( entityDeclarationNode.IsADerivedEntity )
                WriteDerivedGetPropertyChangesSwitchStatement( cSharpOutput, currentSourceCodeContext, entityDeclarationNode );
            else
                WriteGetPropertyChangesSwitchStatement( cSharpOutput, currentSourceCodeContext, entityDeclarationNode );

            // This DecreaseTab undoes the IncreaseTab made before the body, so the closing brace
            // lines up with the method signature.
            currentSourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "}" );
            cSharpOutput.WriteLine();
        }

        /// <summary>
        /// For a derived entity, the emitted switch sends the entity's own properties to its
        /// repository and sends any other name to base.GetPropertyChanges, so properties inherited
        /// from the base entity are looked up by the base class.
        /// </summary>
        private static void WriteDerivedGetPropertyChangesSwitchStatement( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode )
        {
            var currentSourceCodeContext = sourceCodeContext.CreateCopy();
            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "switch( propertyName ) {");

            currentSourceCodeContext.IncreaseTab();

            // All non-cloneable and cloneable-data-type properties share one switch section. With
            // properties Name and Price the output is case "Name" : and case "Price" : stacked
            // above a single return. C# lets empty case labels fall through to the next section,
            // so only one return is needed. When both lists are empty, no labels and no return are
            // written.
            if (entityDeclarationNode.EntityDeclarationBodyNode.NonCloneableVariableDeclarationNodes.Count > 0 || entityDeclarationNode.EntityDeclarationBodyNode.CloneableDataTypeVariableDeclarationNodes.Count > 0)
            {
                foreach (var variableDeclarationNode in entityDeclarationNode.EntityDeclarationBodyNode.NonCloneableVariableDeclarationNodes)
                {
                    cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "case \"{0}\" :", variableDeclarationNode.VariableName);
                }

                foreach (var variableDeclarationNode in entityDeclarationNode.EntityDeclarationBodyNode.CloneableDataTypeVariableDeclarationNodes)
                {
                    cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "case \"{0}\" :", variableDeclarationNode.VariableName);
                }

                // Only the shared return is indented under the stacked labels; the labels
                // themselves stay at the switch-body level.
                currentSourceCodeContext.IncreaseTab();

                // The emitted call passes the runtime propertyName unchanged, so these plain
                // properties are queried under their own names.
                cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "return {0}Repository.GetPropertyChanges( {1}, propertyName );", entityDeclarationNode.EntityQualifiedNameNode.Name, entityDeclarationNode.NameOfIdProperty);

                currentSourceCodeContext.DecreaseTab();
            }

            // Each foreign-key property gets its own case and return, because its changes are
            // looked up under a fixed column name and not under the property name that was asked
            // for.
            if (entityDeclarationNode.EntityDeclarationBodyNode.ForeignKeyVariableDeclarationNodes.Count > 0)
            {
                foreach (var variableDeclarationNode in entityDeclarationNode.EntityDeclarationBodyNode.ForeignKeyVariableDeclarationNodes)
                {
                    cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "case \"{0}\" :", variableDeclarationNode.VariableName);

                    currentSourceCodeContext.IncreaseTab();

                    // A non-empty NameOfParentId wins and is emitted as a quoted string. For a
                    // reference Customer whose NameOfParentId is "CustomerId", the case "Customer"
                    // returns the changes for "CustomerId". With an empty NameOfParentId, the
                    // node's PropertyName is used.
                    if ( variableDeclarationNode.NameOfParentId.IsNotEmpty() )
                        cSharpOutput.WriteLine( "".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "return {0}Repository.GetPropertyChanges( {1}, \"{2}\" );", entityDeclarationNode.EntityQualifiedNameNode.Name, entityDeclarationNode.NameOfIdProperty, variableDeclarationNode.NameOfParentId);
                    else
                        cSharpOutput.WriteLine( "".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "return {0}Repository.GetPropertyChanges( {1}, \"{2}\" );", entityDeclarationNode.EntityQualifiedNameNode.Name, entityDeclarationNode.NameOfIdProperty, variableDeclarationNode.PropertyName);

                    currentSourceCodeContext.DecreaseTab();
                }
            }

            // The default label is always written, so even an entity with no declared properties
            // gets a switch that delegates to the base class.
            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "default:");

            currentSourceCodeContext.IncreaseTab();

            cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "return base.GetPropertyChanges( propertyName );");

            // This step undoes the indent taken for the default body.
            currentSourceCodeContext.DecreaseTab();

            // This second step undoes the switch-body indent taken at the start, so the closing
            // brace aligns with the switch keyword.
            currentSourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "}");
        }

        /// <summary>
        /// For a non-derived entity there is no base implementation to call. Every property name,
        /// mapped or not, ends at the entity's own repository.
        /// </summary>
        private static void WriteGetPropertyChangesSwitchStatement( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode )
        {
            var currentSourceCodeContext = sourceCodeContext.CreateCopy();

            // Only foreign-key properties need a different name, so the switch is written only
            // when at least one exists.
            if ( entityDeclarationNode.EntityDeclarationBodyNode.ForeignKeyVariableDeclarationNodes.Count > 0 )
            {
                cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "switch( propertyName ) {");

                currentSourceCodeContext.IncreaseTab();

                foreach ( var variableDeclarationNode in entityDeclarationNode.EntityDeclarationBodyNode.ForeignKeyVariableDeclarationNodes )
                {
                    cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "case \"{0}\" :", variableDeclarationNode.VariableName);

                    currentSourceCodeContext.IncreaseTab();

                    // This chooses the same name as the derived branch does, written as a
                    // conditional: NameOfParentId when it is not empty, otherwise PropertyName.
                    cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "return {0}Repository.GetPropertyChanges( {1}, \"{2}\" );", entityDeclarationNode.EntityQualifiedNameNode.Name, entityDeclarationNode.NameOfIdProperty, variableDeclarationNode.NameOfParentId.IsNotEmpty() ? variableDeclarationNode.NameOfParentId : variableDeclarationNode.PropertyName);

                    currentSourceCodeContext.DecreaseTab();
                }

                cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "default:");

                currentSourceCodeContext.IncreaseTab();

                // The default case passes the requested propertyName straight to the entity's
                // repository.
                cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "return {0}Repository.GetPropertyChanges( {1}, propertyName );", entityDeclarationNode.EntityQualifiedNameNode.Name, entityDeclarationNode.NameOfIdProperty);

                currentSourceCodeContext.DecreaseTab();

                currentSourceCodeContext.DecreaseTab();
                cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "}");

                // This early return keeps the no-switch fallback below from being written after
                // the switch.
                return;
            }

            // With no foreign keys the whole method body is this single statement, and every
            // property name goes to the repository unchanged.
            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "return {0}Repository.GetPropertyChanges( {1}, propertyName );", entityDeclarationNode.EntityQualifiedNameNode.Name, entityDeclarationNode.NameOfIdProperty);
        }

        /// <summary>
        /// The blank lines around the #region directive separate it from the surrounding generated
        /// members.
        /// </summary>
        private static void WriteOpenRegion( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext )
        {
            cSharpOutput.WriteLine();
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "#region History Support" );
            cSharpOutput.WriteLine();
        }

        /// <summary>
        /// Writes three instance fields: a flag that starts true, the entity's History object, and
        /// a list of entity instances. The History object is null until RefreshHistory or
        /// AddHistory assigns it. The list backs the Histories property, and its name is the
        /// camel-cased entity name plus "s".
        /// </summary>
        private static void WriteInternalMemberDeclarations( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, string entityName )
        {
            cSharpOutput.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "private bool _canOverwriteHistory = true;");
            // The field's type is the entity name plus "History". Its name is an underscore, the
            // camel-cased entity name and "History"; the other emitted members build the same name
            // to refer to it.
            cSharpOutput.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "private {0}History _{1}History;", entityName, entityName.ToCamelCase());
            cSharpOutput.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "private List<{0}> _{1}s;", entityName, entityName.ToCamelCase());
            cSharpOutput.WriteLine();
        }

        /// <summary>
        /// Writes RefreshHistory, which takes a History snapshot of the entity only on its first
        /// call. The flag is then set false, so later calls leave that snapshot in place.
        /// </summary>
        private static void WriteRefreshHistoryMethod( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, string entityName )
        {
            var currentSourceCodeContext = sourceCodeContext.CreateCopy();

            // A WriteLine call with no format arguments does not parse braces, so a single "{" is
            // written as it stands. Calls that pass arguments must double literal braces instead.
            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "public override void RefreshHistory() {");

            currentSourceCodeContext.IncreaseTab();

            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "if ( _canOverwriteHistory ) {");

            currentSourceCodeContext.IncreaseTab();

            // The snapshot is built from this, meaning the entity's state at the moment of the
            // call.
            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "_{0}History = new {1}History( this );", entityName.ToCamelCase(), entityName);
            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "_canOverwriteHistory = false;");

            currentSourceCodeContext.DecreaseTab();

            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "}");

            currentSourceCodeContext.DecreaseTab();

            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "}");

            cSharpOutput.WriteLine();

        }

        /// <summary>
        /// Writes AddHistory, which always replaces the History object. It does not check the
        /// overwrite flag that RefreshHistory uses. It then sets the version number, records the
        /// entity's table as impacted by the event, and, for derived entities, calls the base
        /// implementation.
        /// </summary>
        private static void WriteAddHistoryMethod( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, string entityName, string schemaName, string nameOfIdProperty, bool isADerivedEntity )
        {
            var currentSourceCodeContext = sourceCodeContext.CreateCopy();

            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "internal override void AddHistory( string operation, EventRegistration eventRegistration ) {");

            currentSourceCodeContext.IncreaseTab();

            // The doubled brace is needed because this call passes format arguments, so "{{"
            // becomes the single "{" that opens the object initializer.
            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "_{0}History = new {1}History( this ) {{", entityName.ToCamelCase(), entityName);
            currentSourceCodeContext.IncreaseTab();

            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "Operation = operation,");
            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "EventRegistration = eventRegistration");

            currentSourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "};");
            cSharpOutput.WriteLine();

            // An id of zero is treated as not yet stored, so its first history row is version 1
            // and no query is made.
            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "if ( {0} == 0 ) {{", nameOfIdProperty);
            currentSourceCodeContext.IncreaseTab();

            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "_{0}History.Version = 1;", entityName.ToCamelCase());

            currentSourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "}");
            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "else {");
            currentSourceCodeContext.IncreaseTab();

            // For a stored entity the version is one more than the number of history rows with the
            // same Id. If three rows exist for Id 42, the new history gets version 4. The lambda
            // parameter is named after the camel-cased entity name plus "History".
            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "_{0}History.Version = {1}History.QueryAll().Count( {0}History => {0}History.Id == {2} ) + 1;", entityName.ToCamelCase(), entityName, nameOfIdProperty);

            currentSourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "}");

            // The table name is written as schema and entity in brackets. With schema Sales and
            // entity Order the argument is "[Sales].[Order]", followed by the type's full name and
            // the operation.
            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "eventRegistration.EventInformation.AddImpactedTable( \"[{0}].[{1}]\", typeof( {1} ).FullName, operation );", schemaName, entityName);

            // In a derived entity the base call comes after the entity's own history has been set
            // up, so the base class records its own table as well.
            if (isADerivedEntity)
            {
                cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "base.AddHistory( operation, eventRegistration );");
            }

            cSharpOutput.WriteLine();

            currentSourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "}");
            cSharpOutput.WriteLine();
        }

        /// <summary>
        /// Writes PrepareHistoryForStore, which copies the key, reference ids and timestamp onto
        /// the History object and then calls its PrepareForStore. The emitted code reads the
        /// History field, so AddHistory or RefreshHistory must already have assigned it.
        /// </summary>
        private static void WritePrepareHistoryForStoreMethod( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, string entityName, string nameOfIdProperty, IEnumerable<VariableDeclarationNode> entityReferenceVariableDeclarationNodes, bool isADerivedEntity )
        {
            SourceCodeContext currentSourceCodeContext = sourceCodeContext.CreateCopy();

            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "public override void PrepareHistoryForStore() {");
            currentSourceCodeContext.IncreaseTab();

            // The entity's id property is copied into the history's Id, which is the same Id that
            // AddHistory counts rows by.
            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "_{0}History.Id = {1};", entityName.ToCamelCase(), nameOfIdProperty);

            // Each reference property becomes one assignment, in the order the nodes are listed.
            foreach ( var refVariableDeclarationNode in entityReferenceVariableDeclarationNodes )
            {
                // With a NameOfParentId such as ParentOrderId, the line is
                // _<camel>History.ParentOrderId = ParentOrderId;. Without one, a variable Customer
                // becomes _<camel>History.CustomerId = CustomerId;, the variable name with "Id"
                // appended.
                if( refVariableDeclarationNode.NameOfParentId.IsNotEmpty() )
                    cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "_{0}History.{1} = {1};", entityName.ToCamelCase(), refVariableDeclarationNode.NameOfParentId );
                else
                    cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "_{0}History.{1}Id = {1}Id;", entityName.ToCamelCase(), refVariableDeclarationNode.VariableName);
            }

            // The timestamp is copied before PrepareForStore is called, and the entity's
            // EventRegistration property is passed to that call.
            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "_{0}History.TimeStamp = TimeStamp;", entityName.ToCamelCase());
            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "_{0}History.PrepareForStore( EventRegistration );", entityName.ToCamelCase());

            // For derived entities, the base class's history is prepared after this entity's own
            // history.
            if (isADerivedEntity)
            {
                cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "base.PrepareHistoryForStore();", entityName.ToCamelCase());
            }

            currentSourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "}");
            cSharpOutput.WriteLine();
        }

        /// <summary>
        /// Writes the public history list property. The well-known XmlIgnore and JsonIgnore
        /// attributes keep it out of XML and JSON serialization. Its getter loads the list on
        /// demand and its setter replaces the list.
        /// </summary>
        private static void WriteHistoriesProperty( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, string entityName )
        {
            SourceCodeContext currentSourceCodeContext = sourceCodeContext.CreateCopy();

            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "[XmlIgnore, JsonIgnore]");
            // The property is named after the entity with "Histories" appended and holds instances
            // of the entity type itself.
            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "public List<{0}> {0}Histories {{", entityName);
            currentSourceCodeContext.IncreaseTab();

            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "get {");
            currentSourceCodeContext.IncreaseTab();

            // The list is loaded when the field is null or empty and
            // RepositoryStatus.QueriesAllowed is true. An entity with no history rows queries
            // again on every read. When queries are not allowed, the getter returns the field as
            // it is, which may be null.
            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "if ( ( _{0}s == null || _{0}s.Count == 0 ) && RepositoryStatus.QueriesAllowed ) {{", entityName.ToCamelCase());
            currentSourceCodeContext.IncreaseTab();

            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "Load{0}Histories();", entityName);

            currentSourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "}");

            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "return _{0}s;", entityName.ToCamelCase());

            currentSourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "}");

            // The setter stores the given list without copying it. Setting an empty list or null
            // leads the next read to load from the repository again.
            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "set {{ _{0}s = value; }}", entityName.ToCamelCase());

            currentSourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "}");
            cSharpOutput.WriteLine();
        }

        /// <summary>
        /// Writes the private loader used by the property getter. It always assigns a new empty
        /// list first, so a failed or skipped query still leaves an empty list and not the previous
        /// contents.
        /// </summary>
        private static void WriteLoadHistoriesMethod( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, string entityName, string nameOfIdProperty )
        {
            SourceCodeContext currentSourceCodeContext = sourceCodeContext.CreateCopy();

            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "private void Load{0}Histories() {{", entityName);
            currentSourceCodeContext.IncreaseTab();

            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "_{0}s = new List<{1}>();", entityName.ToCamelCase(), entityName);
            // The query runs only for a positive id, so an unsaved entity with id 0 ends up with
            // an empty list.
            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "if ( {0} > 0 ) {{", nameOfIdProperty);
            currentSourceCodeContext.IncreaseTab();

            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + " _{0}s.AddRange( {1}History.Load{1}Histories( {2} ));", entityName.ToCamelCase(), entityName, nameOfIdProperty);

            currentSourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( currentSourceCodeContext.CurrentIndentationAmount ) + "}" );

            currentSourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "}");

            currentSourceCodeContext.DecreaseTab();

            cSharpOutput.WriteLine();

        }

        /// <summary>
        /// Writes four static LoadHistoricVersion overloads: key by int id or string objectId, with
        /// the point in time given either as an EventRegistration or as a DateTime. Each returns
        /// null when its key check fails or queries are not allowed. Otherwise it delegates to the
        /// History class with the time first and the key second.
        /// </summary>
        private static void WriteLoadHistoricVersionMethods( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, string entityName, bool isADerivedEntity )
        {
            SourceCodeContext currentSourceCodeContext = sourceCodeContext.CreateCopy();

            // Derived entities get the new modifier, which tells the compiler the static method
            // intentionally hides any inherited member with the same signature.
            if (isADerivedEntity)
            {
                cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "public new static {0} LoadHistoricVersion( int id, EventRegistration eventRegistration ) {{", entityName);
            }
            else
            {
                cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "public static {0} LoadHistoricVersion( int id, EventRegistration eventRegistration ) {{", entityName);
            }

            currentSourceCodeContext.IncreaseTab();

            // Only an id of zero is rejected, so negative ids still reach the History query.
            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "if ( id != 0 && RepositoryStatus.QueriesAllowed ) {");
            currentSourceCodeContext.IncreaseTab();

            // The point in time comes from the registration's ExecutionEndTime. GetValueOrDefault
            // means an unset end time is passed as the default DateTime and does not throw.
            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "return {0}History.LoadHistoricVersion( eventRegistration.ExecutionEndTime.GetValueOrDefault(), id );", entityName);

            currentSourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "}");

            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "return null;");

            currentSourceCodeContext.DecreaseTab();

            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "}");
            cSharpOutput.WriteLine();


            // This overload takes the point in time directly and applies the same id and
            // QueriesAllowed check as the one above.
            if (isADerivedEntity)
            {
                cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "public new static {0} LoadHistoricVersion( int id, DateTime executionEndTime ) {{", entityName);
            }
            else
            {
                cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "public static {0} LoadHistoricVersion( int id, DateTime executionEndTime ) {{", entityName);
            }
            currentSourceCodeContext.IncreaseTab();

            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "if ( id != 0 && RepositoryStatus.QueriesAllowed ) {");
            currentSourceCodeContext.IncreaseTab();

            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "return {0}History.LoadHistoricVersion( executionEndTime, id );", entityName);

            currentSourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "}");

            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "return null;");

            currentSourceCodeContext.DecreaseTab();

            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "}");
            cSharpOutput.WriteLine();


            // The string-key overloads reject a null or empty objectId in place of a zero id.
            if (isADerivedEntity)
            {
                cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "public new static {0} LoadHistoricVersion( string objectId, EventRegistration eventRegistration ) {{", entityName);
            }
            else
            {
                cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "public static {0} LoadHistoricVersion( string objectId, EventRegistration eventRegistration ) {{", entityName);
            }
            currentSourceCodeContext.IncreaseTab();

            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "if ( !string.IsNullOrEmpty( objectId ) && RepositoryStatus.QueriesAllowed ) {");
            currentSourceCodeContext.IncreaseTab();

            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "return {0}History.LoadHistoricVersion( eventRegistration.ExecutionEndTime.GetValueOrDefault(), objectId );", entityName);

            currentSourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "}");

            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "return null;");

            currentSourceCodeContext.DecreaseTab();

            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "}");
            cSharpOutput.WriteLine();


            // This last overload combines the string key with an explicit DateTime.
            if (isADerivedEntity)
            {
                cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "public new static {0} LoadHistoricVersion( string objectId, DateTime executionEndTime ) {{", entityName);
            }
            else
            {
                cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "public static {0} LoadHistoricVersion( string objectId, DateTime executionEndTime ) {{", entityName);
            }
            currentSourceCodeContext.IncreaseTab();

            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "if ( !string.IsNullOrEmpty( objectId ) && RepositoryStatus.QueriesAllowed ) {");
            currentSourceCodeContext.IncreaseTab();

            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "return {0}History.LoadHistoricVersion( executionEndTime, objectId );", entityName);

            currentSourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "}");

            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "return null;");

            currentSourceCodeContext.DecreaseTab();

            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "}");
            cSharpOutput.WriteLine();
        }

        /// <summary>
        /// For enumeration entities, writes six LoadHistoricVersion overloads that read the current
        /// rows through QueryAll().SingleOrDefault instead of a History class. They match on Id or
        /// on ObjectId. None has the new modifier, whatever the entity's derivation. Each returns
        /// null when its guard fails.
        /// </summary>
        private static void WriteEnumHistoricLoadSupport( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, string entityName )
        {
            var currentSourceCodeContext = sourceCodeContext.CreateCopy();

            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "public static {0} LoadHistoricVersion( int Id, EventRegistration eventRegistration ) {{", entityName);
            currentSourceCodeContext.IncreaseTab();

            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "if ( RepositoryStatus.QueriesAllowed && Id != 0 ) {");
            currentSourceCodeContext.IncreaseTab();

            // The int parameter is named Id, so the lambda compares each row's Id property with
            // that parameter. SingleOrDefault throws if more than one row matches.
            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "return {0}.QueryAll().SingleOrDefault( {1} => {1}.Id == Id );", entityName, entityName.ToCamelCase());

            currentSourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "}");

            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "return null;");

            currentSourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "}");
            cSharpOutput.WriteLine();

            // This overload also requires a non-zero version before querying, and the row is
            // selected by Id.
            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "public static {0} LoadHistoricVersion( int Id, int version ) {{", entityName);
            currentSourceCodeContext.IncreaseTab();

            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "if ( RepositoryStatus.QueriesAllowed && Id != 0 && version != 0) {");
            currentSourceCodeContext.IncreaseTab();

            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "return {0}.QueryAll().SingleOrDefault( {1} => {1}.Id == Id );", entityName, entityName.ToCamelCase());

            currentSourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "}");

            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "return null;");

            currentSourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "}");
            cSharpOutput.WriteLine();

            // This overload takes a DateTime and uses the same Id lookup as the EventRegistration
            // form.
            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "public static {0} LoadHistoricVersion( int Id, DateTime executionEndTime ) {{", entityName);
            currentSourceCodeContext.IncreaseTab();

            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "if ( RepositoryStatus.QueriesAllowed && Id != 0 ) {");
            currentSourceCodeContext.IncreaseTab();

            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "return {0}.QueryAll().SingleOrDefault( {1} => {1}.Id == Id );", entityName, entityName.ToCamelCase());

            currentSourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "}");

            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "return null;");

            currentSourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "}");
            cSharpOutput.WriteLine();

            // The string overloads match on the row's ObjectId property and reject a null or empty
            // objectId.
            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "public static {0} LoadHistoricVersion( string objectId, EventRegistration eventRegistration ) {{", entityName);
            currentSourceCodeContext.IncreaseTab();

            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "if ( RepositoryStatus.QueriesAllowed && !string.IsNullOrEmpty( objectId ) ) {");
            currentSourceCodeContext.IncreaseTab();

            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "return {0}.QueryAll().SingleOrDefault( {1} => {1}.ObjectId == objectId );", entityName, entityName.ToCamelCase());

            currentSourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "}");

            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "return null;");

            currentSourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "}");
            cSharpOutput.WriteLine();

            // As with the int form, a version of zero makes this overload return null without
            // querying.
            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "public static {0} LoadHistoricVersion( string objectId, int version ) {{", entityName);
            currentSourceCodeContext.IncreaseTab();

            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "if ( RepositoryStatus.QueriesAllowed && !string.IsNullOrEmpty( objectId ) && version != 0) {");
            currentSourceCodeContext.IncreaseTab();

            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "return {0}.QueryAll().SingleOrDefault( {1} => {1}.ObjectId == objectId );", entityName, entityName.ToCamelCase());

            currentSourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "}");

            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "return null;");

            currentSourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "}");
            cSharpOutput.WriteLine();

            // This is the last enumeration overload: a string key with a DateTime, looked up by
            // ObjectId.
            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "public static {0} LoadHistoricVersion( string objectId, DateTime executionEndTime ) {{", entityName);
            currentSourceCodeContext.IncreaseTab();

            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "if ( RepositoryStatus.QueriesAllowed && !string.IsNullOrEmpty( objectId ) ) {");
            currentSourceCodeContext.IncreaseTab();

            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "return {0}.QueryAll().SingleOrDefault( {1} => {1}.ObjectId == objectId );", entityName, entityName.ToCamelCase());

            currentSourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "}");

            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "return null;");

            currentSourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "}");
            cSharpOutput.WriteLine();
        }

        /// <summary>
        /// Writes a static method that returns, for an event registration id, the entity instances
        /// the History class loads as of after that event. Derived entities get the new modifier,
        /// as with LoadHistoricVersion.
        /// </summary>
        private static void WriteLoadAllAsOfAfterEventMethod( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, string entityName, bool isADerivedEntity )
        {
            var currentSourceCodeContext = sourceCodeContext.CreateCopy();

            if (isADerivedEntity)
            {
                cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "public new static IQueryable<{0}> LoadAllAsOfAfterEvent( int eventRegistrationId ) {{", entityName);
            }
            else
            {
                cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "public static IQueryable<{0}> LoadAllAsOfAfterEvent( int eventRegistrationId ) {{", entityName);
            }

            currentSourceCodeContext.IncreaseTab();

            // AsQueryable wraps whatever sequence the History class returns so that the emitted
            // method can expose IQueryable.
            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "return {0}History.LoadAllAsOfAfterEvent( eventRegistrationId ).AsQueryable();", entityName);

            currentSourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "}");

            cSharpOutput.WriteLine();
        }

        /// <summary>
        /// This mirrors the after-event writer, delegating to the History class's
        /// as-of-before-event loader.
        /// </summary>
        private static void WriteLoadAllAsOfBeforeEventMethod(TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, string entityName, bool isADerivedEntity)
        {
            var currentSourceCodeContext = sourceCodeContext.CreateCopy();

            if (isADerivedEntity)
            {
                cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "public new static IQueryable<{0}> LoadAllAsOfBeforeEvent( int eventRegistrationId ) {{", entityName);
            }
            else
            {
                cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "public static IQueryable<{0}> LoadAllAsOfBeforeEvent( int eventRegistrationId ) {{", entityName);
            }

            currentSourceCodeContext.IncreaseTab();

            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "return {0}History.LoadAllAsOfBeforeEvent( eventRegistrationId ).AsQueryable();", entityName);

            currentSourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine("".PadLeft(currentSourceCodeContext.CurrentIndentationAmount) + "}");

            cSharpOutput.WriteLine();
        }

        /// <summary>
        /// Closes the region opened by WriteOpenRegion, at the caller's indentation, followed by a
        /// blank line.
        /// </summary>
        private static void WriteCloseRegion( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext )
        {
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "#endregion" );
            cSharpOutput.WriteLine();
        }
    }
}
