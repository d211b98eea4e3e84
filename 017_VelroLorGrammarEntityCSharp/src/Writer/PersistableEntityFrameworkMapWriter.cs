/*
 * Generates the Entity Framework code-first mapping class for one entity declaration node and
 * writes it to disk. OutputMapClassFile builds the target path, and GenerateSource assembles the
 * text in a StringWriter: usings, namespace, class header, one BuildMap method, then the closing
 * braces. WriteBuildMapMethod picks the table and key mapping for derived or non-derived entities.
 * It then adds property, relationship, intersection-table and ignore mappings in a fixed order.
 * Each step takes a SourceCodeContext whose CurrentIndentationAmount sets the leading spaces, and
 * adds tabs on a copy made with CreateCopy.
 */
using System.IO;
using System.Linq;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Common.Utility;
using VelroLor.Grammar.Entity.Node;

namespace VelroLor.Grammar.Entity.CSharp.Writer
{
    /// <summary>
    /// Adds the persistable-entity BuildMap body to the helpers inherited from
    /// EntityFrameworkMapWriter, which supplies the using, namespace, class and property-mapping
    /// writers called here.
    /// </summary>
    public class PersistableEntityFrameworkMapWriter : EntityFrameworkMapWriter
    {
        /// <summary>
        /// Entry point for one entity: builds the whole source text in memory first, then hands it
        /// to FileWriter in a single call.
        /// </summary>
        public static void OutputMapClassFile( SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode )
        {
            // The path is built from the output root, the entity's library folder and its name.
            // For example, output root "out", folder "Sales" and entity "Order" give
            // "out\Library\Sales\Repository\EFConfiguration\OrderMap.cs". Backslashes are written
            // literally into the format string.
            string filename = string.Format( "{0}\\Library\\{1}\\Repository\\EFConfiguration\\{2}Map.cs", sourceCodeContext.OutputPath, entityDeclarationNode.LibraryFolderName, entityDeclarationNode.EntityQualifiedNameNode.Name );
            string sourceCode = GenerateSource( sourceCodeContext, entityDeclarationNode );

            FileWriter.Write( filename, sourceCode );
        }

        /// <summary>
        /// Writes the mapping for an entity that has no base entity. It emits four statements in
        /// order: the table with its schema, a database-computed "timestamp" column used as the
        /// concurrency token, the primary key, and an identity setting when the key is named "Id".
        /// </summary>
        protected static void WriteNonDerivedEntityMapping( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode )
        {
            // The opening modelBuilder line uses the caller's indentation, and the chained calls
            // below it are indented one tab deeper through the copied context.
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "modelBuilder.Entity<Model.{0}>()", entityDeclarationNode.EntityQualifiedNameNode.Name );

            SourceCodeContext nextSourceCodeContext = sourceCodeContext.CreateCopy();
            nextSourceCodeContext.IncreaseTab();

            // Maps the entity to a table of the same name in the schema taken from its qualified
            // name, for example ( "Order", "Sales" ).
            cSharpOutput.WriteLine( "".PadLeft( nextSourceCodeContext.CurrentIndentationAmount ) + ".ToTable( \"{0}\", \"{1}\" );", entityDeclarationNode.EntityQualifiedNameNode.Name, entityDeclarationNode.EntityQualifiedNameNode.SchemaName );

            // Returning the copy to the caller's level before the next statement keeps every
            // modelBuilder line aligned. The following IncreaseTab then indents only the chained
            // calls.
            nextSourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "modelBuilder.Entity<Model.{0}>()", entityDeclarationNode.EntityQualifiedNameNode.Name );

            nextSourceCodeContext.IncreaseTab();
            // The camel-cased entity name is used as the lambda parameter in the generated code.
            // Every non-derived entity is therefore assumed to expose a TimeStamp property.
            cSharpOutput.WriteLine( "".PadLeft( nextSourceCodeContext.CurrentIndentationAmount ) + ".Property( {0} => {0}.TimeStamp )", entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase() );
            cSharpOutput.WriteLine( "".PadLeft( nextSourceCodeContext.CurrentIndentationAmount ) + ".IsConcurrencyToken()" );
            cSharpOutput.WriteLine( "".PadLeft( nextSourceCodeContext.CurrentIndentationAmount ) + ".HasColumnType( \"timestamp\" )" );
            cSharpOutput.WriteLine( "".PadLeft( nextSourceCodeContext.CurrentIndentationAmount ) + ".HasDatabaseGeneratedOption( DatabaseGeneratedOption.Computed );" );
            nextSourceCodeContext.DecreaseTab();

            cSharpOutput.WriteLine();
            // At this point the copy is back at the caller's level, so nextSourceCodeContext and
            // sourceCodeContext give the same padding here.
            cSharpOutput.WriteLine( "".PadLeft( nextSourceCodeContext.CurrentIndentationAmount ) + "modelBuilder.Entity<Model.{0}>()", entityDeclarationNode.EntityQualifiedNameNode.Name );

            nextSourceCodeContext.IncreaseTab();
            // The key property comes from InternalNameOfIdProperty, so entities whose id is not
            // called "Id" still get a key mapping.
            cSharpOutput.WriteLine( "".PadLeft( nextSourceCodeContext.CurrentIndentationAmount ) + ".HasKey( {0} => {0}.{1} );", entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase(), entityDeclarationNode.EntityDeclarationBodyNode.InternalNameOfIdProperty );
            nextSourceCodeContext.DecreaseTab();

            // The comparison is exact and case-sensitive. Only a key named exactly "Id" is marked
            // as a database identity column; any other key name leaves value generation unmapped
            // here.
            if( entityDeclarationNode.EntityDeclarationBodyNode.InternalNameOfIdProperty == "Id" )
            {
                cSharpOutput.WriteLine();
                cSharpOutput.WriteLine( "".PadLeft( nextSourceCodeContext.CurrentIndentationAmount ) + "modelBuilder.Entity<Model.{0}>()", entityDeclarationNode.EntityQualifiedNameNode.Name );

                nextSourceCodeContext.IncreaseTab();
                cSharpOutput.WriteLine( "".PadLeft( nextSourceCodeContext.CurrentIndentationAmount ) + ".Property( {0} => {0}.Id )", entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase() );
                cSharpOutput.WriteLine( "".PadLeft( nextSourceCodeContext.CurrentIndentationAmount ) + ".HasDatabaseGeneratedOption( DatabaseGeneratedOption.Identity );" );
                nextSourceCodeContext.DecreaseTab();
            }
        }

        /// <summary>
        /// Assembles the complete file text. The order of the calls is the order of the text in the
        /// output, so the method must be written between the class declaration and the two closing
        /// braces.
        /// </summary>
        private static string GenerateSource( SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode )
        {
            StringWriter cSharpOutput = new StringWriter();

            WriteUsingSection( cSharpOutput );
            WriteNamespace( cSharpOutput, entityDeclarationNode.EntityQualifiedNameNode.Namespace );
            WriteClassDeclaration( cSharpOutput, sourceCodeContext, entityDeclarationNode.EntityQualifiedNameNode.Name );

            // The method is indented two tabs deeper than the incoming context so it sits inside
            // both the namespace and the class blocks. The original context is still used
            // afterwards for the class closing brace.
            SourceCodeContext methodSourceContext = sourceCodeContext.CreateCopy();
            methodSourceContext.IncreaseTab();
            methodSourceContext.IncreaseTab();

            WriteBuildMapMethod( cSharpOutput, methodSourceContext, entityDeclarationNode );

            WriteClassClosingBrace( cSharpOutput, sourceCodeContext );
            WriteNamespaceClosingBrace( cSharpOutput );

            return cSharpOutput.ToString();
        }

        /// <summary>
        /// Writes the generated BuildMap( DbModelBuilder ) method. Its body is one tab deeper than
        /// the signature, and all mapping writers share methodContentSourceCodeContext, so their
        /// statements line up.
        /// </summary>
        private static void WriteBuildMapMethod( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode )
        {
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "internal static void BuildMap( DbModelBuilder modelBuilder ) {" );

            SourceCodeContext methodContentSourceCodeContext = sourceCodeContext.CreateCopy();
            methodContentSourceCodeContext.IncreaseTab();

            // Derived entities only get a table mapping, plus a possible ignore of the parent
            // reference. Non-derived entities also get the timestamp, key and identity mappings.
            if( entityDeclarationNode.IsADerivedEntity )
            {
                WriteDerivedEntityMapping( cSharpOutput, methodContentSourceCodeContext, entityDeclarationNode );
            }
            else
            {
                WriteNonDerivedEntityMapping( cSharpOutput, methodContentSourceCodeContext, entityDeclarationNode );
            }

            WriteMappingForDecimalProperties( cSharpOutput, methodContentSourceCodeContext, entityDeclarationNode.EntityDeclarationBodyNode.DecimalVariableDeclarationNodes, entityDeclarationNode.EntityQualifiedNameNode.Name );
            WriteMappingForNullableIntegerProperties( cSharpOutput, methodContentSourceCodeContext, entityDeclarationNode.EntityDeclarationBodyNode.NullableIntegerVariableDeclarationNodes, entityDeclarationNode.EntityQualifiedNameNode.Name );
            WriteMappingForNullableDateProperties( cSharpOutput, methodContentSourceCodeContext, entityDeclarationNode.EntityDeclarationBodyNode.NullableDateVariableDeclarationNodes, entityDeclarationNode.EntityQualifiedNameNode.Name );
            WriteMappingForCurrencyProperties( cSharpOutput, methodContentSourceCodeContext, entityDeclarationNode.EntityDeclarationBodyNode.CurrencyVariableDeclarationNodes, entityDeclarationNode.EntityQualifiedNameNode.Name );
            WriteMappingForSequenceProperties( cSharpOutput, methodContentSourceCodeContext, entityDeclarationNode.EntityDeclarationBodyNode.SequenceVariableDeclrationNodes, entityDeclarationNode.EntityQualifiedNameNode.Name );
            WriteMappingForALDENORFileProperties( cSharpOutput, methodContentSourceCodeContext, entityDeclarationNode.EntityDeclarationBodyNode.ALDENORFileDeclarationNodes, entityDeclarationNode.EntityQualifiedNameNode.Name );
            WriteMappingForSecuredTextProperties( cSharpOutput, methodContentSourceCodeContext, entityDeclarationNode.EntityDeclarationBodyNode.SecuredTextDeclarationNodes, entityDeclarationNode.EntityQualifiedNameNode.Name );
            WriteRequiredForTextProperties( cSharpOutput, methodContentSourceCodeContext, entityDeclarationNode.EntityDeclarationBodyNode.RequiredTextVariableDeclarationNodes, entityDeclarationNode.EntityQualifiedNameNode.Name );
            // Required dates are selected here rather than read from a prepared list. They are the
            // plain variable declarations whose data type name is exactly "Date" and which are not
            // marked optional. Optional dates are covered by the nullable-date mapping two steps
            // earlier.
            WriteRequiredForDateProperties( cSharpOutput, methodContentSourceCodeContext, entityDeclarationNode.EntityDeclarationBodyNode.VariableDeclarationNodes.Where( vdn => vdn.VariableDataTypeQualifiedNameNode.Name == "Date" && !vdn.VariableDataTypeQualifiedNameNode.MarkedAsOptional ).ToList(), entityDeclarationNode.EntityQualifiedNameNode.Name );

            // Relationship mappings come after all scalar property mappings: one-to-one children,
            // then child lists, then foreign keys to referenced entities.
            WriteChildRelationshipMappings( cSharpOutput, methodContentSourceCodeContext, entityDeclarationNode );
            WriteChildListRelationshipMappings( cSharpOutput, methodContentSourceCodeContext, entityDeclarationNode );
            WriteForeignKeyMappings( cSharpOutput, methodContentSourceCodeContext, entityDeclarationNode.EntityDeclarationBodyNode.ForeignKeyMappingReferencedEntities, entityDeclarationNode.EntityQualifiedNameNode.Name );

            // Intersection tables are only written when the entity declares at least one entity
            // list. Each list then needs a matching entry in IntersectionTableCollection.
            if( entityDeclarationNode.EntityDeclarationBodyNode.EntityListDeclarationNodes.Count > 0 )
            {
                WriteIntersectionTableMappings( cSharpOutput, methodContentSourceCodeContext, entityDeclarationNode );
            }

            // The ignore steps that follow keep properties that exist on the model class out of
            // the database mapping. The Histories ignore is written for every entity.
            WriteIgnoreForChangeTypeProperties( cSharpOutput, methodContentSourceCodeContext, entityDeclarationNode );
            WriteIgnoreForProcessProperties( cSharpOutput, methodContentSourceCodeContext, entityDeclarationNode );
            WriteIgnoreForHistoriesProperty( cSharpOutput, methodContentSourceCodeContext, entityDeclarationNode.EntityQualifiedNameNode.Name );

            // Event registrations are mapped through a join table only when the entity requires
            // event list support.
            if( entityDeclarationNode.RequiresEventListSupport )
            {
                WriteEventRegistrationTableMapping( cSharpOutput, methodContentSourceCodeContext, entityDeclarationNode );
            }

            // The in-memory state and event registration ignores are written only for non-derived
            // entities, and the latter only when the entity has no events. The derived entity's
            // base presumably carries these properties and its map already ignores them.
            if( !entityDeclarationNode.IsADerivedEntity )
            {
                WriteIgnoreForInMemoryStateProperty( cSharpOutput, methodContentSourceCodeContext, entityDeclarationNode.EntityQualifiedNameNode.Name );

                if( !entityDeclarationNode.HasEvents )
                {
                    WriteIgnoreForEventRegistrationsProperty( cSharpOutput, methodContentSourceCodeContext, entityDeclarationNode.EntityQualifiedNameNode.Name );
                }
            }

            // Closes the BuildMap method at the signature's indentation, not the body's, and adds
            // a blank line before the class closing brace.
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );
            cSharpOutput.WriteLine();
        }

        /// <summary>
        /// Writes the mapping for an entity with a base entity. It only names the entity's own
        /// table and schema; no key or timestamp is mapped here.
        /// </summary>
        private static void WriteDerivedEntityMapping( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode )
        {
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "modelBuilder.Entity<Model.{0}>()", entityDeclarationNode.EntityQualifiedNameNode.Name );

            SourceCodeContext nextSourceCodeContext = sourceCodeContext.CreateCopy();
            nextSourceCodeContext.IncreaseTab();

            cSharpOutput.WriteLine( "".PadLeft( nextSourceCodeContext.CurrentIndentationAmount ) + ".ToTable( \"{0}\", \"{1}\" );", entityDeclarationNode.EntityQualifiedNameNode.Name, entityDeclarationNode.EntityQualifiedNameNode.SchemaName );

            // A child entity whose base entity does not implement the parent reference has that
            // navigation property ignored. The property is named after the parent entity, for
            // example ".Ignore( x => x.Order )" for parent Order.
            if( entityDeclarationNode.IsAChildEntity && !entityDeclarationNode.BaseHasImplementedParentReference )
            {
                // Drops back to the caller's level so the second modelBuilder statement starts
                // aligned with the first, after a blank line.
                nextSourceCodeContext.DecreaseTab();
                cSharpOutput.WriteLine();
                cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "modelBuilder.Entity<Model.{0}>()", entityDeclarationNode.EntityQualifiedNameNode.Name );

                nextSourceCodeContext.IncreaseTab();
                cSharpOutput.WriteLine( "".PadLeft( nextSourceCodeContext.CurrentIndentationAmount ) + ".Ignore( {0} => {0}.{1} );", entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase(), entityDeclarationNode.ParentEntityQualifiedName.Name );
            }
        }

        /// <summary>
        /// For each entity list, writes a many-to-many mapping with no inverse navigation
        /// (WithMany()), stored in an intersection table.
        /// </summary>
        private static void WriteIntersectionTableMappings( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode )
        {
            SourceCodeContext nextSourceCodeContext = sourceCodeContext.CreateCopy();

            foreach( EntityListDeclarationNode variableDeclarationNode in entityDeclarationNode.EntityDeclarationBodyNode.EntityListDeclarationNodes )
            {
                cSharpOutput.WriteLine();
                cSharpOutput.WriteLine( "".PadLeft( nextSourceCodeContext.CurrentIndentationAmount ) + "modelBuilder.Entity<Model.{0}>()", entityDeclarationNode.EntityQualifiedNameNode.Name );
                // Each pass raises the copy's tab twice and lowers it twice, so every iteration
                // starts from the same indentation.
                nextSourceCodeContext.IncreaseTab();
                cSharpOutput.WriteLine( "".PadLeft( nextSourceCodeContext.CurrentIndentationAmount ) + ".HasMany( {0} => {0}.{1} )", entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase(), variableDeclarationNode.ListVariableName );
                cSharpOutput.WriteLine( "".PadLeft( nextSourceCodeContext.CurrentIndentationAmount ) + ".WithMany()" );
                cSharpOutput.WriteLine( "".PadLeft( nextSourceCodeContext.CurrentIndentationAmount ) + ".Map( m => {" );
                nextSourceCodeContext.IncreaseTab();

                // Left key, right key and hashed table name come from the precomputed
                // IntersectionTable for this list's variable name. The table is placed in the
                // owning entity's schema.
                IntersectionTable intersectionTable = entityDeclarationNode.IntersectionTableCollection[variableDeclarationNode.ListVariableName];

                cSharpOutput.WriteLine( "".PadLeft( nextSourceCodeContext.CurrentIndentationAmount ) + "m.MapLeftKey( \"{0}\" );", intersectionTable.LeftKeyName );
                cSharpOutput.WriteLine( "".PadLeft( nextSourceCodeContext.CurrentIndentationAmount ) + "m.MapRightKey( \"{0}\" );", intersectionTable.RightKeyName );
                cSharpOutput.WriteLine( "".PadLeft( nextSourceCodeContext.CurrentIndentationAmount ) + "m.ToTable( \"{0}\", \"{1}\" );", intersectionTable.HashedTableName, entityDeclarationNode.EntityQualifiedNameNode.SchemaName );

                nextSourceCodeContext.DecreaseTab();
                cSharpOutput.WriteLine( "".PadLeft( nextSourceCodeContext.CurrentIndentationAmount ) + "} );" );
                cSharpOutput.WriteLine();

                nextSourceCodeContext.DecreaseTab();
            }
        }

        /// <summary>
        /// Maps EventRegistrations as many-to-many without an inverse. For entity Order, the join
        /// table is "OrderEventRegistration" in Order's schema, with key columns "OrderId" and
        /// "EventRegistrationId".
        /// </summary>
        private static void WriteEventRegistrationTableMapping( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode )
        {
            cSharpOutput.WriteLine();
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "modelBuilder.Entity<Model.{0}>()", entityDeclarationNode.EntityQualifiedNameNode.Name );

            SourceCodeContext nextSourceCodeContext = sourceCodeContext.CreateCopy();
            nextSourceCodeContext.IncreaseTab();

            cSharpOutput.WriteLine( "".PadLeft( nextSourceCodeContext.CurrentIndentationAmount ) + ".HasMany( {0} => {0}.EventRegistrations )", entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase() );
            cSharpOutput.WriteLine( "".PadLeft( nextSourceCodeContext.CurrentIndentationAmount ) + ".WithMany()" );
            cSharpOutput.WriteLine( "".PadLeft( nextSourceCodeContext.CurrentIndentationAmount ) + ".Map( m => {" );
            nextSourceCodeContext.IncreaseTab();

            cSharpOutput.WriteLine( "".PadLeft( nextSourceCodeContext.CurrentIndentationAmount ) + "m.MapLeftKey( \"{0}Id\" );", entityDeclarationNode.EntityQualifiedNameNode.Name );
            cSharpOutput.WriteLine( "".PadLeft( nextSourceCodeContext.CurrentIndentationAmount ) + "m.MapRightKey( \"EventRegistrationId\" );" );
            cSharpOutput.WriteLine( "".PadLeft( nextSourceCodeContext.CurrentIndentationAmount ) + "m.ToTable( \"{0}EventRegistration\", \"{1}\" );", entityDeclarationNode.EntityQualifiedNameNode.Name, entityDeclarationNode.EntityQualifiedNameNode.SchemaName );

            nextSourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( nextSourceCodeContext.CurrentIndentationAmount ) + "} );" );
            cSharpOutput.WriteLine();
        }

        /// <summary>
        /// For each single child entity, writes a one-to-one mapping. The parent's child property
        /// is optional, the child's back-reference (named after the parent entity) is required, and
        /// cascade delete is switched off.
        /// </summary>
        private static void WriteChildRelationshipMappings( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode )
        {
            SourceCodeContext nextSourceCodeContext = sourceCodeContext.CreateCopy();
            // Computed once outside the loop because it serves as the lambda parameter in every
            // child mapping.
            string parentCamelCase = entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase();

            foreach( ChildEntityDeclarationNode childEntityDeclarationNode in entityDeclarationNode.EntityDeclarationBodyNode.ChildEntityDeclarationNodes )
            {
                // The child's camel-cased name becomes the lambda parameter on the WithRequired
                // side.
                string childCamelCase = childEntityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase();

                cSharpOutput.WriteLine();
                cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "modelBuilder.Entity<Model.{0}>()", entityDeclarationNode.EntityQualifiedNameNode.Name );
                nextSourceCodeContext.IncreaseTab();
                cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + ".HasOptional( {0} => {0}.{1} )", parentCamelCase, childEntityDeclarationNode.VariableName );
                cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + ".WithRequired( {0} => {0}.{1} )", childCamelCase, entityDeclarationNode.EntityQualifiedNameNode.Name );
                cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + ".WillCascadeOnDelete( false );" );

                nextSourceCodeContext.DecreaseTab();
            }
        }

        /// <summary>
        /// For each child list, writes a one-to-many mapping. Each child requires the parent
        /// navigation named after the parent entity, and cascade delete is switched off.
        /// </summary>
        private static void WriteChildListRelationshipMappings( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode )
        {
            SourceCodeContext nextSourceCodeContext = sourceCodeContext.CreateCopy();
            string parentCamelCase = entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase();

            foreach( ChildEntityListDeclarationNode childEntityListDeclarationNode in entityDeclarationNode.EntityDeclarationBodyNode.ChildEntityListDeclarationNodes )
            {
                string childCamelCase = childEntityListDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase();

                cSharpOutput.WriteLine();
                cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "modelBuilder.Entity<Model.{0}>()", entityDeclarationNode.EntityQualifiedNameNode.Name );
                nextSourceCodeContext.IncreaseTab();
                cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + ".HasMany({0} => {0}.{1})", parentCamelCase, childEntityListDeclarationNode.ListVariableName );
                cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + ".WithRequired( {0} => {0}.{1})", childCamelCase, entityDeclarationNode.EntityQualifiedNameNode.Name );

                // An explicit foreign key is only emitted when the child list names its parent id
                // property. If NameOfParentId is null or empty, no HasForeignKey call is written
                // and the key column is left to Entity Framework's conventions.
                if( !string.IsNullOrEmpty( childEntityListDeclarationNode.NameOfParentId ) )
                {
                    cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + ".HasForeignKey( {0} => {0}.{1} )", childCamelCase, childEntityListDeclarationNode.NameOfParentId );
                }

                cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + ".WillCascadeOnDelete( false );" );

                nextSourceCodeContext.DecreaseTab();
            }
        }

        /// <summary>
        /// Writes an ignore for EventRegistrations as its own statement, preceded by a blank line.
        /// </summary>
        private static void WriteIgnoreForEventRegistrationsProperty( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, string entityName )
        {
            SourceCodeContext nextSourceCodeContext = sourceCodeContext.CreateCopy();
            cSharpOutput.WriteLine();
            cSharpOutput.WriteLine( "".PadLeft( nextSourceCodeContext.CurrentIndentationAmount ) + "modelBuilder.Entity<Model.{0}>()", entityName );
            nextSourceCodeContext.IncreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( nextSourceCodeContext.CurrentIndentationAmount ) + ".Ignore( {0} => {0}.EventRegistrations );", entityName.ToCamelCase() );
        }

        /// <summary>
        /// Writes an ignore for the "{Entity}Histories" property, for example OrderHistories on
        /// entity Order.
        /// </summary>
        private static void WriteIgnoreForHistoriesProperty( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, string entityName )
        {
            SourceCodeContext nextSourceCodeContext = sourceCodeContext.CreateCopy();
            cSharpOutput.WriteLine();
            cSharpOutput.WriteLine( "".PadLeft( nextSourceCodeContext.CurrentIndentationAmount ) + "modelBuilder.Entity<Model.{0}>()", entityName );
            nextSourceCodeContext.IncreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( nextSourceCodeContext.CurrentIndentationAmount ) + ".Ignore( {0} => {0}.{1}Histories );", entityName.ToCamelCase(), entityName );
        }

        /// <summary>
        /// Ignores one property per process map node, covering both base process maps and process
        /// maps. The property name is taken from GetProcessSpecificName on the base process name.
        /// Each ignore is written by the inherited WritePropertyIgnore.
        /// </summary>
        private static void WriteIgnoreForProcessProperties( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode )
        {
            foreach( BaseProcessMapNode baseProcessMapNode in entityDeclarationNode.EntityDeclarationBodyNode.BaseProcessMapNodes )
            {
                WritePropertyIgnore( entityDeclarationNode.EntityQualifiedNameNode.Name, baseProcessMapNode.BaseProcessName.GetProcessSpecificName(), entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase(), cSharpOutput, sourceCodeContext );
            }

            foreach( ProcessMapNode processMapNode in entityDeclarationNode.EntityDeclarationBodyNode.ProcessMapNodes )
            {
                WritePropertyIgnore( entityDeclarationNode.EntityQualifiedNameNode.Name, processMapNode.BaseProcessName.GetProcessSpecificName(), entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase(), cSharpOutput, sourceCodeContext );
            }
        }

        /// <summary>
        /// Only change-type properties that are not foreign keys are ignored, through
        /// NewPropertyName. Foreign-key change types are left mapped.
        /// </summary>
        private static void WriteIgnoreForChangeTypeProperties( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode )
        {
            foreach( ChangeTypeVariableDeclarationNode changeTypeVariableDeclarationNode in entityDeclarationNode.EntityDeclarationBodyNode.ChangeTypeVariableDeclarationNodes )
            {
                if( !changeTypeVariableDeclarationNode.IsAForeignKey )
                {
                    WritePropertyIgnore( entityDeclarationNode.EntityQualifiedNameNode.Name, changeTypeVariableDeclarationNode.NewPropertyName, entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase(), cSharpOutput, sourceCodeContext );
                }
            }
        }
    }
}
