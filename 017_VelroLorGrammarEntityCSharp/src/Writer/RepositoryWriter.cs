/*
 * Generates the C# source of one repository class for each entity declaration node and writes it
 * to disk. OutputRepositoryClassFile builds the target path and calls GenerateSource.
 * GenerateSource appends the using section, the namespace and class headers, and then each member
 * in a fixed order to one StringWriter, before closing both blocks. Every Write* helper takes that
 * shared writer and a SourceCodeContext, whose CurrentIndentationAmount becomes leading spaces
 * through PadLeft. Most helpers indent on a CreateCopy of the context, while a few change the
 * passed context and undo each step before returning.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Common.Node;
using VelroLor.Grammar.Common.Utility;
using VelroLor.Grammar.Entity.Node;

namespace VelroLor.Grammar.Entity.CSharp.Writer
{
    /// <summary>
    /// Static-only generator with no fields, so all state travels through the writer and the
    /// SourceCodeContext argument of each call.
    /// </summary>
    public class RepositoryWriter {
        /// <summary>
        /// Public entry point: computes the output path from the context and the entity, generates
        /// the whole source text in memory, and then passes path and text to FileWriter.Write in a
        /// single call, so no file is written if generation throws.
        /// </summary>
        public static void OutputRepositoryClassFile( SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode ) {
            // The path is built with literal backslashes. Example: OutputPath out,
            // LibraryFolderName Sales and entity Name Order give
            // out\Library\Sales\Repository\OrderRepository.cs, so the file name always matches the
            // generated class name {Name}Repository.
            var outputClassFilePath = string.Format(
                "{0}\\Library\\{1}\\Repository\\{2}Repository.cs",
                sourceCodeContext.OutputPath, entityDeclarationNode.LibraryFolderName, entityDeclarationNode.EntityQualifiedNameNode.Name );
            var fileContents = GenerateSource( sourceCodeContext, entityDeclarationNode );

            FileWriter.Write( outputClassFilePath, fileContents );
        }

        /// <summary>
        /// Assembles the complete file text. Several members are conditional, and the emitted
        /// members refer to each other by name (GetCustomMaterializer, GetDbSet,
        /// GetRecordMaterializer, QueryAll, RemoveChildEntities). The conditions here must
        /// therefore stay in step with the matching tests inside the writers, or the generated
        /// class would call methods that were never emitted.
        /// </summary>
        static string GenerateSource( SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode ) {
            // All output accumulates in this StringWriter, and each helper appends to it directly,
            // so the call order below is the order of the members in the generated file.
            var cSharpOutput = new StringWriter();
            WriteUsingSection( cSharpOutput, sourceCodeContext, entityDeclarationNode );
            WriteNamespace( cSharpOutput, entityDeclarationNode.EntityQualifiedNameNode.Namespace );
            WriteClassDeclaration( cSharpOutput, sourceCodeContext, entityDeclarationNode );

            // Members sit two indentation steps below the incoming context: one step for the
            // namespace block and one for the class block. The copy carries those steps, and the
            // original context is kept for the class closing brace at the end.
            var newSourceCodeContext = sourceCodeContext.CreateCopy();
            newSourceCodeContext.IncreaseTab();
            newSourceCodeContext.IncreaseTab();

            // The name test is an exact, case-sensitive string comparison. PropertyChangeDetail
            // gets a materializer with a fixed column list instead of one built from its declared
            // variables.
            if ( "PropertyChangeDetail" == entityDeclarationNode.EntityQualifiedNameNode.Name )
                WriterPropertyChangeHisotryMaterializer( cSharpOutput, newSourceCodeContext, entityDeclarationNode );
            else
                WriteMaterializerDeclaration( cSharpOutput, newSourceCodeContext, entityDeclarationNode );

            // Emitted for every entity, because both materializer variants pass GetDbSet as a
            // constructor argument.
            WriteGetDbSetMethod( cSharpOutput, newSourceCodeContext, entityDeclarationNode.EntityQualifiedNameNode.Name, entityDeclarationNode.EntityQualifiedNameNode.DbSetName );

            // Only entities with derived entities get GetRecordMaterializer.
            // WriteMaterializerDeclaration passes that method to the Materializer under the same
            // DerivedEntityDeclarationNodes.Any() test, so the two conditions must change
            // together.
            if ( entityDeclarationNode.EntityDeclarationBodyNode.DerivedEntityDeclarationNodes.Any() )
                WriteGetRecordMaterializerMethod( cSharpOutput, newSourceCodeContext, entityDeclarationNode );

            // PropertyChangeDetail gets an extra QueryAll overload that takes an id, a property
            // name and a table name, alongside the parameterless QueryAll emitted below.
            if ( "PropertyChangeDetail" == entityDeclarationNode.EntityQualifiedNameNode.Name )
                WritePropertyChangeDetailQueryAllMethod( cSharpOutput, newSourceCodeContext, entityDeclarationNode );

            // The ComplexQuerySupport region is always written. For an entity without entity lists
            // it holds only ExecuteComplexQuery.
            WriteComplexQuerySupportRegion( cSharpOutput, newSourceCodeContext, entityDeclarationNode );
            WriteQueryAllMethod( cSharpOutput, newSourceCodeContext, entityDeclarationNode );

            // QueryAllEventRegistrations reads a {Name}EventRegistration table in the entity's
            // schema, so it is emitted only when HasEvents is set.
            if ( entityDeclarationNode.HasEvents )
                WriteQueryAllEventRegistrationsMethod( cSharpOutput, newSourceCodeContext, entityDeclarationNode );

            // Both list writers loop over the same EntityListDeclarationNodes and look each list
            // up in IntersectionTableCollection by ListVariableName, so every entity list needs an
            // entry under its name.
            if ( entityDeclarationNode.EntityDeclarationBodyNode.EntityListDeclarationNodes.Count > 0 ) {
                WriteEntityListQueryAllMethod( cSharpOutput, newSourceCodeContext, entityDeclarationNode );
                WriteEntityListCreateIntersectionTableEntryMethod( cSharpOutput, newSourceCodeContext, entityDeclarationNode );
            }

            // Reuses the generic intersection-entry writer with the fixed list name
            // EventRegistrations, which yields CreateEventRegistrationsIntersectionTableEntry
            // built from the entity's EventRegistrationIntersectionTable.
            if ( entityDeclarationNode.RequiresEventListSupport )
                WriteCreateIntersectionTableEntryMethod( cSharpOutput, newSourceCodeContext, "EventRegistrations", entityDeclarationNode.EntityQualifiedNameNode.SchemaName,
                    entityDeclarationNode.EventRegistrationIntersectionTable );

            // Find, FindByObjectId, Remove{Name}, RemoveIntersectionTableEntries and
            // RemoveALDENORFiles are written for every entity. Remove{Name} calls the last two,
            // and a derived entity's versions of those two call the base repository's versions by
            // name.
            WriteFindMethod( cSharpOutput, newSourceCodeContext, entityDeclarationNode );
            WriteFindByObjectIdMethod( cSharpOutput, newSourceCodeContext, entityDeclarationNode );
            WriteRemoveMethod( cSharpOutput, newSourceCodeContext, entityDeclarationNode );
            WriteRemoveIntersectionTableEntriesMethod( cSharpOutput, newSourceCodeContext, entityDeclarationNode );
            WriteRemoveALDENORFilesMethod( cSharpOutput, newSourceCodeContext, entityDeclarationNode );

            // Store{Name} is skipped only for an entity that is a child, is not a parent and is
            // not an indirect derived child. Every other combination of the three flags gets it.
            if ( entityDeclarationNode.IsIndirectDerivedChild || !entityDeclarationNode.IsAChildEntity || entityDeclarationNode.IsAParentEntity )
                WriteStoreMethod( cSharpOutput, newSourceCodeContext, entityDeclarationNode );

            // These two private methods are emitted under the same Any() tests that Remove{Name}
            // applies before calling them, so those calls always have a target.
            if ( entityDeclarationNode.EntityDeclarationBodyNode.ChildEntityDeclarationNodes.Any() )
                WriteRemoveChildEntitiesMethod( cSharpOutput, newSourceCodeContext, entityDeclarationNode );

            if ( entityDeclarationNode.EntityDeclarationBodyNode.ChildEntityListDeclarationNodes.Any() )
                WriteRemoveChildListEntitiesMethod( cSharpOutput, newSourceCodeContext, entityDeclarationNode );

            // Always written, but the signature differs: PropertyChangeDetail gets a raw-SQL
            // variant, and every other entity gets a forwarding overload.
            WriteGetPropertyChangesMethod( cSharpOutput, newSourceCodeContext, entityDeclarationNode );

            // SecurityGroup, matched by exact name, receives hand-written authorization lookups
            // that do not depend on its declared variables.
            if ( "SecurityGroup" == entityDeclarationNode.EntityQualifiedNameNode.Name ) {
                WriteUserHasAuthorizationMethod( cSharpOutput, newSourceCodeContext, entityDeclarationNode.EntityQualifiedNameNode.SchemaName );
            }

            // AsyncWorker, matched by exact name, receives a batch-claiming query built from fixed
            // SQL rather than from its declarations.
            if ( "AsyncWorker" == entityDeclarationNode.EntityQualifiedNameNode.Name ) {
                WriteQueryAllBatchMethod( cSharpOutput, newSourceCodeContext );
            }

            // The closing braces use the original context rather than the two-step copy. The class
            // brace sits one step in and the namespace brace at column zero, mirroring
            // WriteClassDeclaration and WriteNamespace.
            WriteClassClosingBrace( cSharpOutput, sourceCodeContext );
            WriteNamespaceClosingBrace( cSharpOutput );

            return cSharpOutput.ToString();
        }

        /// <summary>
        /// Writes a fixed block of System, data and VelroLor usings. It then adds Repository usings
        /// for the base and child namespaces and Model usings for Renravel-provided names, tracking
        /// namespaces in importedRepositories so that each child or Renravel namespace is written
        /// at most once.
        /// </summary>
        static void WriteUsingSection( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode ) {       
            cSharpOutput.WriteLine( "using System;" );
            cSharpOutput.WriteLine( "using System.Collections.Generic;" );
            cSharpOutput.WriteLine( "using System.Data;" );
            cSharpOutput.WriteLine( "using System.Data.Entity;" );
            cSharpOutput.WriteLine( "using System.Globalization;" );
            cSharpOutput.WriteLine( "using System.IO;" );
            cSharpOutput.WriteLine( "using System.Linq;" );
            cSharpOutput.WriteLine( "using System.Text;" );
            cSharpOutput.WriteLine();
            cSharpOutput.WriteLine( "using VelroLor.Data;" );
            cSharpOutput.WriteLine( "using Microsoft.Data.Extensions;" );
            cSharpOutput.WriteLine();
            cSharpOutput.WriteLine( "using VelroLor.Core.Event;" );
            cSharpOutput.WriteLine( "using VelroLor.Core.Common.Model;" );
            cSharpOutput.WriteLine( "using VelroLor.Core.Model;" );
            cSharpOutput.WriteLine( "using VelroLor.Core.Repository;" );
            cSharpOutput.WriteLine( "using VelroLor.Core.Utility;" );
            // The project's own Model and Repository namespaces are always imported, whatever
            // namespace the entity lives in.
            cSharpOutput.WriteLine( "using {0}.Model;", sourceCodeContext.Project.ProjectName );
            cSharpOutput.WriteLine( "using {0}.Repository;", sourceCodeContext.Project.ProjectName );

            // Seed list of namespaces treated as already covered. The entity's own namespace needs
            // no using, because the class is declared inside {Namespace}.Repository. The project
            // name was imported just above. The two core names keep child and Renravel entries in
            // those namespaces from adding usings.
            var importedRepositories = new List<string> { sourceCodeContext.Project.ProjectName, entityDeclarationNode.EntityQualifiedNameNode.Namespace, "VelroLor.Core", "VelroLor.Core.Common" };

            // A derived entity in a different namespace from its base gets the base's Repository
            // namespace, because the generated removal methods call {Base}Repository by its short
            // name. This namespace is not added to importedRepositories.
            if ( entityDeclarationNode.IsADerivedEntity && entityDeclarationNode.EntityQualifiedNameNode.Namespace != entityDeclarationNode.BaseEntityQualifiedName.Namespace ) {
                cSharpOutput.WriteLine( "using {0}.Repository;", entityDeclarationNode.BaseEntityQualifiedName.Namespace );
            }

            // Both child collections are null-checked. A child namespace that was seen before, or
            // that is in the seed list, produces no second using. Example: with the entity in
            // Sales, two children in Sales and one in Billing yield a single using
            // Billing.Repository.
            if ( entityDeclarationNode.EntityDeclarationBodyNode.ChildEntityDeclarationNodes != null ) {
                foreach ( var child in entityDeclarationNode.EntityDeclarationBodyNode.ChildEntityDeclarationNodes ) {
                    if ( !importedRepositories.Contains( child.EntityQualifiedNameNode.Namespace ) ) {
                        cSharpOutput.WriteLine( "using {0}.Repository;", child.EntityQualifiedNameNode.Namespace );
                        importedRepositories.Add( child.EntityQualifiedNameNode.Namespace );
                    }
                }
            }

            if ( entityDeclarationNode.EntityDeclarationBodyNode.ChildEntityListDeclarationNodes != null ) {
                foreach ( var childList in entityDeclarationNode.EntityDeclarationBodyNode.ChildEntityListDeclarationNodes ) {
                    if ( !importedRepositories.Contains( childList.EntityQualifiedNameNode.Namespace ) ) {
                        cSharpOutput.WriteLine( "using {0}.Repository;", childList.EntityQualifiedNameNode.Namespace );
                        importedRepositories.Add( childList.EntityQualifiedNameNode.Namespace );
                    }
                }
            }

            // Renravel-provided names import their Model namespace, not Repository. Any namespace
            // already in the list is skipped, even if only its Repository using was written.
            foreach ( var renravelQualifiedName in sourceCodeContext.Project.RenravelProvidedQualifiedNames ) {
                if ( importedRepositories.Contains( renravelQualifiedName.Namespace ) ) continue;
                cSharpOutput.WriteLine( "using {0}.Model;", renravelQualifiedName.Namespace );
                importedRepositories.Add( renravelQualifiedName.Namespace );
            }

            // A blank line separates the using block from the namespace declaration.
            cSharpOutput.WriteLine();
        }

        /// <summary>
        /// Opens {Namespace}.Repository at column zero. The brace is doubled because the string is
        /// used as a format string.
        /// </summary>
        static void WriteNamespace( TextWriter cSharpOutput, string entityNamespace ) {
            cSharpOutput.WriteLine( "namespace {0}.Repository {{", entityNamespace );
        }

        /// <summary>
        /// The class line is one indentation step deeper than the incoming context, matching
        /// WriteClassClosingBrace. EntityRepository is the base class of every generated
        /// repository.
        /// </summary>
        static void WriteClassDeclaration( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode ) {
            var newSourceCodeContext = sourceCodeContext.CreateCopy();
            newSourceCodeContext.IncreaseTab();
            // "".PadLeft(n) yields n spaces, which is how indentation amounts become leading
            // whitespace throughout this class.
            var newTabString = "".PadLeft( newSourceCodeContext.CurrentIndentationAmount );

            cSharpOutput.WriteLine( newTabString + "public class {0}Repository : EntityRepository {{", entityDeclarationNode.EntityQualifiedNameNode.Name );
        }

        /// <summary>
        /// Materializer for PropertyChangeDetail. Its rows come from the history query in its
        /// QueryAll(int, string, string) rather than from the entity's own table, so the columns
        /// read here are names produced by that query's SELECT list.
        /// </summary>
        static void WriterPropertyChangeHisotryMaterializer( StringWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode ) {
            var currentTabString = "".PadLeft( sourceCodeContext.CurrentIndentationAmount );

            cSharpOutput.WriteLine( currentTabString + "internal static Materializer<Model.{0}> GetCustomMaterializer() {{", entityDeclarationNode.EntityQualifiedNameNode.Name );

            var newSourceCodeContext = sourceCodeContext.CreateCopy();
            newSourceCodeContext.IncreaseTab();
            currentTabString = "".PadLeft( newSourceCodeContext.CurrentIndentationAmount );
            // Write leaves the line open, so the lambda start is appended to it, giving return new
            // Materializer<Model.X>( dbRecord =>.
            cSharpOutput.Write( currentTabString + "return new Materializer<Model.{0}>( ", entityDeclarationNode.EntityQualifiedNameNode.Name );

            cSharpOutput.WriteLine( "dbRecord =>" );

            newSourceCodeContext.IncreaseTab();
            currentTabString = "".PadLeft( newSourceCodeContext.CurrentIndentationAmount );
            // The initializer brace is doubled because this WriteLine formats the entity name into
            // the string.
            cSharpOutput.WriteLine( currentTabString + "new Model.{0}( true ) {{", entityDeclarationNode.EntityQualifiedNameNode.Name );
            newSourceCodeContext.IncreaseTab();
            currentTabString = "".PadLeft( newSourceCodeContext.CurrentIndentationAmount );
            // Fields with no column in the history query get constants: an empty TimeStamp array
            // here, and EventRegistrationId 0 below.
            cSharpOutput.WriteLine( currentTabString + "TimeStamp = new byte[0]," );
            cSharpOutput.WriteLine( currentTabString + "ExecutedByUserId = dbRecord.Field<int?>( \"ExecutedByUserId\" )," );
            cSharpOutput.WriteLine( currentTabString + "ExecutionEndTime = dbRecord.Field<DateTime>( \"ExecutionEndTime\" )," );
            cSharpOutput.WriteLine( currentTabString + "OriginalVersion = dbRecord.Field<int>( \"OriginalVersion\" )," );
            cSharpOutput.WriteLine( currentTabString + "NewVersion = dbRecord.Field<int>( \"NewVersion\" )," );
            // OriginalValue and NewValue are read as object and turned into text with ToString, so
            // columns of any type end up as strings. A null from Field<object> becomes the
            // four-letter text null instead of a null reference.
            cSharpOutput.WriteLine( currentTabString + "OriginalValue = ( dbRecord.Field<object>( \"OriginalValue\" ) ?? \"null\" ).ToString()," );
            cSharpOutput.WriteLine( currentTabString + "NewValue = ( dbRecord.Field<object>( \"NewValue\" ) ?? \"null\" ).ToString()," );
            // Id is filled from the OriginalVersion column, and ObjectId is a new GUID string for
            // each row, so neither value comes from the audited record's own identifiers.
            cSharpOutput.WriteLine( currentTabString + "Id = dbRecord.Field<int>( \"OriginalVersion\" )," );
            cSharpOutput.WriteLine( currentTabString + "ObjectId = Guid.NewGuid().ToString()," );
            cSharpOutput.WriteLine( currentTabString + "EventRegistrationId = 0," );
            newSourceCodeContext.DecreaseTab();
            currentTabString = "".PadLeft( newSourceCodeContext.CurrentIndentationAmount );
            cSharpOutput.WriteLine( currentTabString + "}," );
            // Only GetDbSet follows the initializer. Unlike WriteMaterializerDeclaration, this
            // variant never appends a GetRecordMaterializer argument.
            cSharpOutput.Write( currentTabString + "GetDbSet" );
            cSharpOutput.WriteLine();
            newSourceCodeContext.DecreaseTab();
            currentTabString = "".PadLeft( newSourceCodeContext.CurrentIndentationAmount );
            cSharpOutput.WriteLine( currentTabString + ");" );
            // The final brace uses the context passed in, which is the method-header level,
            // because the copy has been stepped back only to the return-statement level.
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );
            cSharpOutput.WriteLine();
        }

        /// <summary>
        /// Emits GetCustomMaterializer for ordinary entities: a Materializer whose lambda builds
        /// Model.{Name}(true) and assigns one property for each variable in
        /// AscendantVariableDeclarationNodeListCollection through WriteMaterializerFieldAssignment.
        /// GetDbSet follows, plus GetRecordMaterializer when the entity has derived entities.
        /// </summary>
        static void WriteMaterializerDeclaration( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode ) {
            var currentTabString = "".PadLeft( sourceCodeContext.CurrentIndentationAmount );

            cSharpOutput.WriteLine( currentTabString + "internal static Materializer<Model.{0}> GetCustomMaterializer() {{", entityDeclarationNode.EntityQualifiedNameNode.Name );

            var newSourceCodeContext = sourceCodeContext.CreateCopy();
            newSourceCodeContext.IncreaseTab();
            currentTabString = "".PadLeft( newSourceCodeContext.CurrentIndentationAmount );
            cSharpOutput.Write( currentTabString + "return new Materializer<Model.{0}>( ", entityDeclarationNode.EntityQualifiedNameNode.Name );

            cSharpOutput.WriteLine( "dbRecord =>" );

            newSourceCodeContext.IncreaseTab();
            currentTabString = "".PadLeft( newSourceCodeContext.CurrentIndentationAmount );
            cSharpOutput.WriteLine( currentTabString + "new Model.{0}( true ) {{", entityDeclarationNode.EntityQualifiedNameNode.Name );
            newSourceCodeContext.IncreaseTab();

            // False only for a ChildEntityListDeclarationNode that is also a derived entity.
            // Example: a derived child-list node gives false, so every variable is assigned,
            // parent references for derived children included. A non-derived child-list node, or
            // any other node type, gives true, and the filter below applies.
            var includeNameOfIdProperty = entityDeclarationNode as ChildEntityListDeclarationNode == null || !entityDeclarationNode.IsADerivedEntity;

            // Each value is one list of variables, and the lists are handled independently, so
            // Distinct removes repeats within a list but not across lists.
            foreach ( var ascendantVariableDeclarationNodeList in entityDeclarationNode.AscendantVariableDeclarationNodeListCollection.Values.ToList() ) {
                if ( includeNameOfIdProperty ) {
                    // Drops variables marked IsAParentReferenceForDerivedChild, then removes
                    // duplicates as judged by QueryBuilder.VariableDeclarationNodeComparer. A
                    // member assigned twice in one object initializer would be a C# compile error.
                    foreach ( var variableDeclarationNode in ascendantVariableDeclarationNodeList.Where( variableDeclarationNode => !variableDeclarationNode.IsAParentReferenceForDerivedChild ).Distinct( QueryBuilder.VariableDeclarationNodeComparer ).ToList() )
                        WriteMaterializerFieldAssignment( cSharpOutput, newSourceCodeContext, variableDeclarationNode );
                    // continue skips the unfiltered loop below, so exactly one of the two loops
                    // runs for each list.
                    continue;
                }

                foreach ( var variableDeclarationNode in ascendantVariableDeclarationNodeList.Distinct( QueryBuilder.VariableDeclarationNodeComparer ).ToList() )
                    WriteMaterializerFieldAssignment( cSharpOutput, newSourceCodeContext, variableDeclarationNode );
            }

            // The context goes back to the initializer level. currentTabString still holds that
            // level from before the extra step, so the closing }, and GetDbSet line up with new
            // Model.{Name}.
            newSourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine( currentTabString + "}," );
            cSharpOutput.Write( currentTabString + "GetDbSet" );

            // With derived entities, GetRecordMaterializer becomes a third constructor argument,
            // so a comma ends the GetDbSet line. Otherwise that line simply ends.
            if ( entityDeclarationNode.EntityDeclarationBodyNode.DerivedEntityDeclarationNodes.Any() ) {
                cSharpOutput.WriteLine( "," );
                cSharpOutput.WriteLine( currentTabString + "GetRecordMaterializer" );
            }
            else {
                cSharpOutput.WriteLine();
            }

            newSourceCodeContext.DecreaseTab();
            currentTabString = "".PadLeft( newSourceCodeContext.CurrentIndentationAmount );
            cSharpOutput.WriteLine( currentTabString + ");" );
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );
            cSharpOutput.WriteLine();
        }

        /// <summary>
        /// Emits GetDbSet, which returns the property named by dbSetName on the context from
        /// DbContextManager.GetThreadSafeContext(). No blank line follows the closing brace.
        /// </summary>
        static void WriteGetDbSetMethod( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, string entityName, string dbSetName ) {
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "internal static DbSet<Model.{0}> GetDbSet() {{", entityName );

            var newSourceCodeContext = sourceCodeContext.CreateCopy();
            newSourceCodeContext.IncreaseTab();
            var newTabString = "".PadLeft( newSourceCodeContext.CurrentIndentationAmount );

            cSharpOutput.WriteLine( newTabString + "return DbContextManager.GetThreadSafeContext().{0};", dbSetName );

            newSourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
        }

        /// <summary>
        /// Writes one object-initializer assignment, ending in a comma, that reads a column from
        /// dbRecord by name. The column is the variable name for scalars, with suffixes for
        /// references and currency ids. The passed context is changed directly, and every
        /// IncreaseTab is undone inside the same case, so the caller's indentation is unchanged on
        /// return.
        /// </summary>
        static void WriteMaterializerFieldAssignment( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, VariableDeclarationNode variableDeclarationNode ) {
            // Dispatches on the exact, case-sensitive data type name. Any name that is not listed
            // falls to default, which treats the variable as an entity reference.
            switch ( variableDeclarationNode.VariableDataTypeQualifiedNameNode.Name ) {
                // Text is read as string and has no optional branch.
                case "Text":
                    cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "{0} = dbRecord.Field<string>( \"{0}\" ),", variableDeclarationNode.VariableName );
                    break;
                case "Decimal":
                    // Optional scalar types wrap a nullable raw value in the matching Nullable
                    // type. Example: optional Decimal Amount emits Amount = new NullableDecimal {
                    // RawDecimal = dbRecord.Field<decimal?>( "Amount" ) },.
                    if ( variableDeclarationNode.VariableDataTypeQualifiedNameNode.MarkedAsOptional ) {
                        cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "{0} = new NullableDecimal {{", variableDeclarationNode.VariableName );
                        sourceCodeContext.IncreaseTab();
                        cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "RawDecimal = dbRecord.Field<decimal?>( \"{0}\" )", variableDeclarationNode.VariableName );
                        sourceCodeContext.DecreaseTab();
                        cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount - 1 ) + "}," );
                    } else {
                        cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "{0} = dbRecord.Field<decimal>( \"{0}\" ),", variableDeclarationNode.VariableName );
                    }
                    break;
                case "Integer":
                    // Same pattern as Decimal: an optional Integer becomes NullableInteger with
                    // RawInteger read as int?, and a required one is read as plain int.
                    if ( variableDeclarationNode.VariableDataTypeQualifiedNameNode.MarkedAsOptional ) {
                        cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "{0} = new NullableInteger {{", variableDeclarationNode.VariableName );
                        sourceCodeContext.IncreaseTab();
                        cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "RawInteger = dbRecord.Field<int?>( \"{0}\" )", variableDeclarationNode.VariableName );
                        sourceCodeContext.DecreaseTab();
                        cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount - 1 ) + "}," );
                    } else {
                        cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "{0} = dbRecord.Field<int>( \"{0}\" ),", variableDeclarationNode.VariableName );
                    }
                    break;
                case "Date":
                    if ( variableDeclarationNode.VariableDataTypeQualifiedNameNode.MarkedAsOptional ) {
                        cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "{0} = new NullableDate {{", variableDeclarationNode.VariableName );
                        sourceCodeContext.IncreaseTab();
                        cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "RawDate = dbRecord.Field<DateTime?>( \"{0}\" )", variableDeclarationNode.VariableName );
                        sourceCodeContext.DecreaseTab();
                        cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount - 1 ) + "}," );
                    } else {
                        cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "{0} = dbRecord.Field<DateTime>( \"{0}\" ),", variableDeclarationNode.VariableName );
                    }
                    break;
                // Currency needs two columns: the amount under the variable name and an id under
                // {Name}CurrencyDefinitionId. Example: Price reads PriceCurrencyDefinitionId into
                // Id and Price into RawDecimal. Only the amount becomes decimal? when optional;
                // the id is read as int in both forms.
                case "Currency":
                    if ( variableDeclarationNode.VariableDataTypeQualifiedNameNode.MarkedAsOptional ) {
                        cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "{0} = new NullableCurrency {{", variableDeclarationNode.VariableName );
                        sourceCodeContext.IncreaseTab();
                        cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "Id = dbRecord.Field<int>( \"{0}CurrencyDefinitionId\" ),", variableDeclarationNode.VariableName );
                        cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "RawDecimal = dbRecord.Field<decimal?>( \"{0}\" ),", variableDeclarationNode.VariableName );
                        sourceCodeContext.DecreaseTab();
                        cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount - 1 ) + "}," );
                    } else {
                        cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "{0} = new Currency {{", variableDeclarationNode.VariableName );
                        sourceCodeContext.IncreaseTab();
                        cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "Id = dbRecord.Field<int>( \"{0}CurrencyDefinitionId\" ),", variableDeclarationNode.VariableName );
                        cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "RawDecimal = dbRecord.Field<decimal>( \"{0}\" ),", variableDeclarationNode.VariableName );
                        sourceCodeContext.DecreaseTab();
                        cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount - 1 ) + "}," );
                    }
                    break;
                // Sequence, Timestamp, ALDENORFile and SecuredText have no optional branch, and
                // each reads a single column named after the variable.
                case "Sequence":
                    cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "{0} = new Sequence {{", variableDeclarationNode.VariableName );
                    sourceCodeContext.IncreaseTab();
                    cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "SequenceValue = dbRecord.Field<int>( \"{0}\" ),", variableDeclarationNode.VariableName );
                    sourceCodeContext.DecreaseTab();
                    cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount - 1 ) + "}," );
                    break;
                // Timestamp is read straight into a byte array.
                case "Timestamp":
                    cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "{0} = dbRecord.Field<byte[]>( \"{0}\" ),", variableDeclarationNode.VariableName );
                    break;
                // ALDENORFile is constructed with true, and only its RelativeFilePath comes from
                // the column. RemoveALDENORFiles later calls Delete on these properties.
                case "ALDENORFile":
                    cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "{0} = new ALDENORFile( true ) {{", variableDeclarationNode.VariableName );
                    sourceCodeContext.IncreaseTab();
                    cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "RelativeFilePath = dbRecord.Field<string>( \"{0}\" ),", variableDeclarationNode.VariableName );
                    sourceCodeContext.DecreaseTab();
                    cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount - 1 ) + "}," );
                    break;
                // SecuredText receives the stored column as its EncryptedTextValue.
                case "SecuredText":
                    cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "{0} = new SecuredText {{", variableDeclarationNode.VariableName );
                    sourceCodeContext.IncreaseTab();
                    cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "EncryptedTextValue = dbRecord.Field<string>( \"{0}\" ),", variableDeclarationNode.VariableName );
                    sourceCodeContext.DecreaseTab();
                    cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount - 1 ) + "}," );                    
                    break;
                default:
                    // Child list and child entity references write nothing, so those properties
                    // stay unset. Other references use one of three forms, with optional tested
                    // first: optional Owner gives OwnerId = Field<int?>( "OwnerId" ); a parent
                    // reference assigns the property named NameOfParentId from a column of the
                    // same name; any other gives OwnerId = Field<int>( "OwnerId" ).
                    if ( !variableDeclarationNode.IsAChildListReference && !variableDeclarationNode.IsAChildEntityReference ) {
                        if ( variableDeclarationNode.VariableDataTypeQualifiedNameNode.MarkedAsOptional )
                            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "{0}Id = dbRecord.Field<int?>( \"{0}Id\" ),", variableDeclarationNode.VariableName );
                        else if ( variableDeclarationNode.IsReferenceToTheParentEntity )
                            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "{0} = dbRecord.Field<int>( \"{0}\" ),", variableDeclarationNode.NameOfParentId );
                        else
                            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "{0}Id = dbRecord.Field<int>( \"{0}Id\" ),", variableDeclarationNode.VariableName );
                    }
                    break;
            }
        }

        /// <summary>
        /// Emits GetRecordMaterializer(entityType), a switch that picks a row materializer by type
        /// name. It has one case for each derived entity at any depth, each delegating to that
        /// type's repository, and a default that returns this entity's own MaterializeSingleRecord.
        /// </summary>
        static void WriteGetRecordMaterializerMethod( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode ) {
            cSharpOutput.WriteLine();
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "internal static Func<IDataRecord, Model.{0}> GetRecordMaterializer( string entityType ) {{", entityDeclarationNode.EntityQualifiedNameNode.Name );

            var newSourceCodeContext = sourceCodeContext.CreateCopy();
            newSourceCodeContext.IncreaseTab();
            // The switch line is one step into the method body, and the case labels go one step
            // further.
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "switch( entityType ) {" );
            newSourceCodeContext.IncreaseTab();

            // The helper changes and then restores this copy, so default lands at the same level
            // as the case labels.
            WriteDerivedCasesForGetRecordMaterializerMethod( cSharpOutput, newSourceCodeContext, entityDeclarationNode );

            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "default:" );
            newSourceCodeContext.IncreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return GetCustomMaterializer().MaterializeSingleRecord;", entityDeclarationNode.EntityQualifiedNameNode.Name );
            newSourceCodeContext.DecreaseTab();

            // The two closing braces close the switch at body level and then the method at header
            // level, each one step out.
            newSourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );

            newSourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
        }

        /// <summary>
        /// Depth-first walk of the derivation tree. Example: base Shape with derived Polygon, which
        /// has derived Square, yields case Polygon and then case Square, each calling its own
        /// repository's GetCustomMaterializer.
        /// </summary>
        static void WriteDerivedCasesForGetRecordMaterializerMethod( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode ) {
            foreach ( var derivedEntityDeclarationNode in entityDeclarationNode.EntityDeclarationBodyNode.DerivedEntityDeclarationNodes ) {
                cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "case \"{0}\":", derivedEntityDeclarationNode.EntityQualifiedNameNode.Name );
                sourceCodeContext.IncreaseTab();
                // The fully qualified {Namespace}.Repository.{Name}Repository path is used, so
                // derived types in other namespaces need no using.
                cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "return {0}.Repository.{1}Repository.GetCustomMaterializer().MaterializeSingleRecord;", derivedEntityDeclarationNode.EntityQualifiedNameNode.Namespace, derivedEntityDeclarationNode.EntityQualifiedNameNode.Name );
                sourceCodeContext.DecreaseTab();
                // The recursion gets the same context after the matching DecreaseTab, so nested
                // derived cases are not indented further than their ancestors.
                WriteDerivedCasesForGetRecordMaterializerMethod( cSharpOutput, sourceCodeContext, derivedEntityDeclarationNode );
            }
        }

        /// <summary>
        /// Emits PropertyChangeDetail's QueryAll(id, propertyName, tableName). The generated body
        /// quotes the names, builds SQL against the {table}History table that pairs each version
        /// with its predecessor, and returns the rows materialized by GetCustomMaterializer as a
        /// list.
        /// </summary>
        static void WritePropertyChangeDetailQueryAllMethod( StringWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode ) {
            cSharpOutput.WriteLine();
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public static List<Model.{0}> QueryAll( int id, string propertyName, string tableName ) {{", entityDeclarationNode.EntityQualifiedNameNode.Name );

            var newSourceCodeContext = sourceCodeContext.CreateCopy();
            newSourceCodeContext.IncreaseTab();

            // These lines pass no format arguments, so WriteLine writes them as is and braces such
            // as {0} reach the generated code untouched. The generated code wraps propertyName in
            // brackets and doubles any ]: Total becomes [Total], and a]b becomes [a]]b].
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "var quotedPropertyName = \"[\" + propertyName.Replace( \"]\", \"]]\" ) + \"]\";" );
            // The generated code appends History to tableName, splits it on dots and
            // bracket-quotes each part, so Sales.Order becomes [Sales].[OrderHistory]. A name
            // without a dot yields a single bracketed part.
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "var historyTableName = string.Join( \".\", ( tableName + \"History\" ).Split( '.' ).Select( part => \"[\" + part.Replace( \"]\", \"]]\" ) + \"]\" ) );" );
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "var sqlText = new System.IO.StringWriter();" );
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "sqlText.WriteLine( \"SELECT EventRegistration.ExecutedByUserId, EventRegistration.ExecutionEndTime, PreviousVersion.[Version] AS OriginalVersion,\" );" );
            // At run time the generated WriteLine fills both {0} placeholders with
            // quotedPropertyName, selecting the same column from both versions.
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "sqlText.WriteLine( \"CurrentVersion.[Version] AS NewVersion, PreviousVersion.{0} AS OriginalValue, CurrentVersion.{0} AS NewValue\", quotedPropertyName );" );
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "sqlText.WriteLine( \"FROM {0} CurrentVersion\", historyTableName );" );
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "sqlText.WriteLine( \"JOIN {0} PreviousVersion ON PreviousVersion.Id = CurrentVersion.Id\", historyTableName );" );
            // Each history row is joined to the row with the same Id and a Version one lower. A
            // record with versions 1 to 4 therefore yields three change rows: 2 against 1, 3
            // against 2, and 4 against 3.
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "sqlText.WriteLine( \"AND PreviousVersion.[Version] = CurrentVersion.[Version]-1\" );" );
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "sqlText.WriteLine( \"JOIN EventRegistration ON EventRegistration.EventRegistrationId = CurrentVersion.EventRegistrationId\" );" );
            // Version 1 has no predecessor and is excluded; the ORDER BY below returns the newest
            // change first.
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "sqlText.WriteLine( \"WHERE CurrentVersion.[Version] > 1\" );" );
            // id is an int parameter in the generated signature, and the generated WriteLine
            // formats it into the SQL text.
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "sqlText.WriteLine( \"AND CurrentVersion.[Id] = {0}\", id );" );
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "sqlText.WriteLine( \"ORDER BY CurrentVersion.[Version] DESC\" );" );
            // The SQL text and the custom materializer go into a CustomSqlDbQueryProvider, and
            // ToList enumerates the resulting queryable before returning.
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "var provider = new CustomSqlDbQueryProvider<Model.{0}>( GetCustomMaterializer(), sqlText.ToString() );", entityDeclarationNode.EntityQualifiedNameNode.Name );
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return new CustomIQueryAble<Model.{0}>( provider ).ToList();", entityDeclarationNode.EntityQualifiedNameNode.Name );

            newSourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
        }

        /// <summary>
        /// Writes the ComplexQuerySupport region: ExecuteComplexQuery, then one
        /// QueryAll{List}(entityInstanceType) for each entity list, each returning a
        /// ComplexQueryDetail that pairs a queryable of list items with the intersection table and
        /// column names. Indentation changes go to the passed context directly and are all balanced
        /// before the method returns.
        /// </summary>
        static void WriteComplexQuerySupportRegion( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode ) {
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "#region ComplexQuerySupport" );

            cSharpOutput.WriteLine();
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public static IQueryable<Model.{0}> ExecuteComplexQuery( ComplexQuery complexQuery ) {{", entityDeclarationNode.EntityQualifiedNameNode.Name );
            sourceCodeContext.IncreaseTab();
            // Forwards to an ExecuteComplexQuery overload that takes this entity's materializer
            // and the query's SQL text.
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "return ExecuteComplexQuery( GetCustomMaterializer(), complexQuery.GetQueryText() );" );
            sourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );
            cSharpOutput.WriteLine();

            foreach ( var entityListDeclarationNode in entityDeclarationNode.EntityDeclarationBodyNode.EntityListDeclarationNodes ) {
                // The intersection table is looked up by the list's ListVariableName, the same key
                // the other list writers use.
                var intersectionTable = entityDeclarationNode.IntersectionTableCollection[entityListDeclarationNode.ListVariableName];
                var rightKeyListVariableName = intersectionTable.LocalRightKeyNameVariable;
                // The camel-cased item type name becomes the lambda parameter in the generated
                // Where clauses.
                var listDataTypeVariableName = entityListDeclarationNode.ListItemDataTypeNameNode.Name.ToCamelCase();

                cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public static ComplexQueryDetail QueryAll{0}( string entityInstanceType ) {{", entityListDeclarationNode.ListVariableName );
                sourceCodeContext.IncreaseTab();

                // The generated code saves RepositoryStatus.QueriesAllowed and turns queries off
                // while it reads the intersection table. It restores the saved value before
                // returning. The same pattern recurs in the other generated query methods.
                cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "var previousRepositoryStatus = RepositoryStatus.QueriesAllowed;" );
                cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "RepositoryStatus.SetToQueriesNotAllowed();" );
                // Unlike QueryAll{List}(int ...), this SQL has no WHERE clause, so it takes the
                // right-key column of every row in [{Schema}].[{HashedTableName}].
                cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "var sqlQuery =  \"SELECT {0} FROM [{1}].[{2}] \"; ", intersectionTable.RightKeyName, entityDeclarationNode.EntityQualifiedNameNode.SchemaName, intersectionTable.HashedTableName );
                // The ids variable is named {LocalRightKeyNameVariable}s, and the generated Where
                // clauses refer to that same name.
                cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "var {0}s = DbContextManager.GetThreadSafeContext().Database.SqlQuery<int>( sqlQuery ); ", rightKeyListVariableName );
                cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "IQueryable<{0}> queryable;", entityListDeclarationNode.FullyQualifiedListType );

                // With subderived overrides, the repository used for the elements is chosen at run
                // time from entityInstanceType. Each override case queries its own repository and
                // casts to the declared list type, and default queries the declared item type.
                if ( entityDeclarationNode.SubderivedEntityListOverrides.ContainsKey( entityListDeclarationNode.ListVariableName ) ) {
                    cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "switch( entityInstanceType ) {" );
                    sourceCodeContext.IncreaseTab();

                    foreach ( var subderivedEntityListOverride in entityDeclarationNode.SubderivedEntityListOverrides[entityListDeclarationNode.ListVariableName] ) {
                        cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "case \"{0}\":", subderivedEntityListOverride.EntityName );
                        sourceCodeContext.IncreaseTab();
                        // The repository namespace comes from text replacement: a
                        // ListItemDataTypeNamespace of Sales.Model.Invoice with
                        // ListItemDataTypeName Invoice becomes Sales.Repository, giving
                        // Sales.Repository.InvoiceRepository.QueryAll().
                        cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "var {0}s = {3}.{0}Repository.QueryAll().Where( {1} => {2}s.Contains( {1}.Id ) );", subderivedEntityListOverride.ListItemDataTypeName, listDataTypeVariableName, rightKeyListVariableName,
                            subderivedEntityListOverride.ListItemDataTypeNamespace.Replace( string.Format( ".Model.{0}", subderivedEntityListOverride.ListItemDataTypeName ), ".Repository" ) );
                        // Cast to the list type, followed by AsQueryable, lets the subtype query
                        // fill the queryable that is declared with FullyQualifiedListType.
                        cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "queryable = {0}s.Cast<{1}>().AsQueryable();", subderivedEntityListOverride.ListItemDataTypeName, entityListDeclarationNode.FullyQualifiedListType );
                        cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "break;" );
                        sourceCodeContext.DecreaseTab();
                    }

                    cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "default:" );
                    sourceCodeContext.IncreaseTab();
                    cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "queryable = {0}.Repository.{1}Repository.QueryAll().Where( {2} => {3}s.Contains( {2}.Id ) ); ", entityListDeclarationNode.ListItemDataTypeNameNode.Namespace, entityListDeclarationNode.ListItemDataTypeNameNode.Name,
                        listDataTypeVariableName, rightKeyListVariableName );
                    cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "break;" );
                    // Two DecreaseTab calls undo the default body step and the case-label step,
                    // returning to the switch line's level for its closing brace.
                    sourceCodeContext.DecreaseTab();
                    sourceCodeContext.DecreaseTab();
                    cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );
                }
                else {
                    cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "queryable = {0}.Repository.{1}Repository.QueryAll().Where( {2} => {3}s.Contains( {2}.Id ) ); ", entityListDeclarationNode.ListItemDataTypeNameNode.Namespace, entityListDeclarationNode.ListItemDataTypeNameNode.Name, listDataTypeVariableName, rightKeyListVariableName );
                }


                // The status is restored before the result is built, on the path where no
                // exception occurred.
                cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "RepositoryStatus.QueriesAllowed = previousRepositoryStatus;" );
                cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "return new ComplexQueryDetail {" );
                sourceCodeContext.IncreaseTab();
                cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "Queryable = queryable," );
                // The intersection table is reported as [{Schema}].[{HashedTableName}] in the
                // owning entity's schema, together with its left and right key column names.
                cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "IntersectionTableName = \"[{0}].[{1}]\",", entityDeclarationNode.EntityQualifiedNameNode.SchemaName, intersectionTable.HashedTableName );
                cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "LeftColumnName = \"{0}\",", intersectionTable.LeftKeyName );
                cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "RightColumnName = \"{0}\"", intersectionTable.RightKeyName );
                sourceCodeContext.DecreaseTab();
                cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "};" );

                // Closing the method undoes the header's IncreaseTab, so the next list's method
                // and the #endregion start at the region's level.
                sourceCodeContext.DecreaseTab();
                cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );
                cSharpOutput.WriteLine();
            }

            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "#endregion" );
        }

        /// <summary>
        /// Emits the parameterless QueryAll, which returns a CustomIQueryAble over SQL produced at
        /// generation time by QueryBuilder, with rows built by GetCustomMaterializer.
        /// </summary>
        static void WriteQueryAllMethod( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode ) {
            cSharpOutput.WriteLine();
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public static IQueryable<Model.{0}> QueryAll() {{", entityDeclarationNode.EntityQualifiedNameNode.Name );

            var newSourceCodeContext = sourceCodeContext.CreateCopy();
            newSourceCodeContext.IncreaseTab();

            // The query is a const string, so whatever QueryBuilder returns must be a compile-time
            // constant expression in the generated C#. It is written after this line with one more
            // indentation step, and a semicolon ends it.
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "const string sql_query =" );
            newSourceCodeContext.IncreaseTab();
            string sqlQuery;
            // Choice of builder: an entity with derived entities uses the non-leaf builder, a
            // derived entity with none uses the leaf builder with false, and every other entity
            // uses the plain builder. The derived-entities test comes first, so a derived entity
            // that also has derived entities takes the non-leaf builder.
            if ( entityDeclarationNode.EntityDeclarationBodyNode.DerivedEntityDeclarationNodes.Any() )
                sqlQuery = QueryBuilder.BuildSelectSqlQueryForNonLeafEntityNode( newSourceCodeContext, entityDeclarationNode ).ToString();
            else if ( entityDeclarationNode.IsADerivedEntity )
                sqlQuery = QueryBuilder.BuildSelectSqlQueryForLeafEntityNode( newSourceCodeContext, entityDeclarationNode, false ).ToString();
            else
                sqlQuery = QueryBuilder.BuildSelectSqlQueryForEntityNode( newSourceCodeContext, entityDeclarationNode ).ToString();
            cSharpOutput.WriteLine( "{0};", sqlQuery );
            newSourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "var provider = new CustomSqlDbQueryProvider<Model.{0}>( GetCustomMaterializer(), sql_query );", entityDeclarationNode.EntityQualifiedNameNode.Name );
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return new CustomIQueryAble<Model.{0}>( provider );", entityDeclarationNode.EntityQualifiedNameNode.Name );

            // The closing brace uses the unchanged incoming context, one step out from the body.
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );
            cSharpOutput.WriteLine();
        }

        /// <summary>
        /// Emits QueryAllEventRegistrations. Its int parameter is named by
        /// ExternalNameOfIdProperty, and the generated string.Format uses that same name.
        /// </summary>
        static void WriteQueryAllEventRegistrationsMethod( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode ) {
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public static IQueryable<EventRegistration> QueryAllEventRegistrations( int {0} ) {{", entityDeclarationNode.EntityDeclarationBodyNode.ExternalNameOfIdProperty );

            var newSourceCodeContext = sourceCodeContext.CreateCopy();
            newSourceCodeContext.IncreaseTab();

            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "var previousRepositoryStatus = RepositoryStatus.QueriesAllowed;" );
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "RepositoryStatus.SetToQueriesNotAllowed();" );
            // Doubled braces leave {0} for the generated string.Format. Example with schema Sales,
            // entity Order and id parameter orderId: SELECT EventRegistrationId FROM
            // [Sales].[OrderEventRegistration] WHERE OrderId = {0}, where {0} is filled from
            // orderId at run time.
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "var sqlQuery = string.Format( \"SELECT EventRegistrationId FROM [{0}].[{1}EventRegistration] WHERE {1}Id = {{0}}\", {2} );", entityDeclarationNode.EntityQualifiedNameNode.SchemaName, entityDeclarationNode.EntityQualifiedNameNode.Name, entityDeclarationNode.EntityDeclarationBodyNode.ExternalNameOfIdProperty );
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "var eventRegistrationIds = DbContextManager.GetThreadSafeContext().Database.SqlQuery<int>( sqlQuery );" );
            // The ids returned by the SQL filter the context's EventRegistration set through
            // Contains, and the filtered set is returned as a queryable.
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "var queryable = DbContextManager.GetThreadSafeContext().EventRegistration.Where( eventRegistration => eventRegistrationIds.Contains( eventRegistration.EventRegistrationId ) );" );
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "RepositoryStatus.QueriesAllowed = previousRepositoryStatus;" );
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return queryable;" );

            newSourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
            cSharpOutput.WriteLine();
        }

        /// <summary>
        /// Emits QueryAll{List}(id) for each entity list. The generated method reads right-key
        /// values from the intersection rows whose left key equals the id, then returns the item
        /// repository's QueryAll filtered to those ids.
        /// </summary>
        static void WriteEntityListQueryAllMethod( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode ) {
            foreach ( var entityListDeclarationNode in entityDeclarationNode.EntityDeclarationBodyNode.EntityListDeclarationNodes ) {
                var listType = entityListDeclarationNode.FullyQualifiedListType;

                // The entityInstanceType parameter is added only for lists with subderived
                // overrides, because only those bodies contain a switch on it.
                if ( entityDeclarationNode.SubderivedEntityListOverrides.ContainsKey( entityListDeclarationNode.ListVariableName ) ) {
                    cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public static IQueryable<{0}> QueryAll{1}( int {2}, string entityInstanceType ) {{", listType, entityListDeclarationNode.ListVariableName,
                        entityDeclarationNode.EntityDeclarationBodyNode.ExternalNameOfIdProperty );
                }
                else {
                    cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public static IQueryable<{0}> QueryAll{1}( int {2} ) {{", listType, entityListDeclarationNode.ListVariableName,
                        entityDeclarationNode.EntityDeclarationBodyNode.ExternalNameOfIdProperty );
                }

                var newSourceCodeContext = sourceCodeContext.CreateCopy();
                newSourceCodeContext.IncreaseTab();

                cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "var previousRepositoryStatus = RepositoryStatus.QueriesAllowed;" );
                cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "RepositoryStatus.SetToQueriesNotAllowed();" );
                var intersectionTable = entityDeclarationNode.IntersectionTableCollection[entityListDeclarationNode.ListVariableName];
                var rightKeyListVariableName = intersectionTable.LocalRightKeyNameVariable;
                var listDataTypeVariableName = entityListDeclarationNode.ListItemDataTypeNameNode.Name.ToCamelCase();
                // Generated SQL: SELECT {RightKeyName} FROM [{Schema}].[{HashedTableName}] WHERE
                // {LeftKeyName} = {0}, where the generated string.Format fills {0} from the id
                // parameter.
                cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "var sqlQuery = string.Format( \"SELECT {0} FROM [{1}].[{2}] WHERE {3} = {{0}}\", {4} ); ", intersectionTable.RightKeyName, entityDeclarationNode.EntityQualifiedNameNode.SchemaName, intersectionTable.HashedTableName, intersectionTable.LeftKeyName, entityDeclarationNode.EntityDeclarationBodyNode.ExternalNameOfIdProperty );
                cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "var {0}s = DbContextManager.GetThreadSafeContext().Database.SqlQuery<int>( sqlQuery ); ", rightKeyListVariableName );
                cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "IQueryable<{0}> queryable;", listType );

                // Mirrors the override switch in the ComplexQuerySupport region, but here the
                // indentation steps go to the context copy rather than to the passed context.
                if ( entityDeclarationNode.SubderivedEntityListOverrides.ContainsKey( entityListDeclarationNode.ListVariableName ) ) {
                    cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "switch( entityInstanceType ) {" );
                    newSourceCodeContext.IncreaseTab();

                    foreach ( var subderivedEntityListOverride in entityDeclarationNode.SubderivedEntityListOverrides[entityListDeclarationNode.ListVariableName] ) {
                        cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "case \"{0}\":", subderivedEntityListOverride.EntityName );
                        newSourceCodeContext.IncreaseTab();
                        cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "var {0}s = {3}.{0}Repository.QueryAll().Where( {1} => {2}s.Contains( {1}.Id ) );", subderivedEntityListOverride.ListItemDataTypeName, listDataTypeVariableName, rightKeyListVariableName,
                            subderivedEntityListOverride.ListItemDataTypeNamespace.Replace( string.Format( ".Model.{0}", subderivedEntityListOverride.ListItemDataTypeName ), ".Repository" ) );
                        cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "queryable = {0}s.Cast<{1}>().AsQueryable();", subderivedEntityListOverride.ListItemDataTypeName, listType );
                        cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "break;" );
                        newSourceCodeContext.DecreaseTab();
                    }

                    cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "default:" );
                    newSourceCodeContext.IncreaseTab();
                    cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "queryable = {0}.Repository.{1}Repository.QueryAll().Where( {2} => {3}s.Contains( {2}.Id ) ); ", entityListDeclarationNode.ListItemDataTypeNameNode.Namespace, entityListDeclarationNode.ListItemDataTypeNameNode.Name, listDataTypeVariableName, rightKeyListVariableName );
                    cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "break;" );
                    newSourceCodeContext.DecreaseTab();
                    newSourceCodeContext.DecreaseTab();
                    cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
                }
                else {
                    cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "queryable = {0}.Repository.{1}Repository.QueryAll().Where( {2} => {3}s.Contains( {2}.Id ) ); ", entityListDeclarationNode.ListItemDataTypeNameNode.Namespace, entityListDeclarationNode.ListItemDataTypeNameNode.Name, listDataTypeVariableName, rightKeyListVariableName );
                }

                cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "RepositoryStatus.QueriesAllowed = previousRepositoryStatus;" );
                cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return queryable;" );

                newSourceCodeContext.DecreaseTab();
                // The closing brace uses the untouched incoming context, so each list's method
                // starts and ends at the same level.
                cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );
                cSharpOutput.WriteLine();
            }
        }

        /// <summary>
        /// Writes one Create{List}IntersectionTableEntry for each entity list, named after
        /// ListVariableName and using the owning entity's schema.
        /// </summary>
        static void WriteEntityListCreateIntersectionTableEntryMethod( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode ) {
            foreach ( var entityListDeclarationNode in entityDeclarationNode.EntityDeclarationBodyNode.EntityListDeclarationNodes ) {
                var intersectionTable = entityDeclarationNode.IntersectionTableCollection[entityListDeclarationNode.ListVariableName];
                WriteCreateIntersectionTableEntryMethod( cSharpOutput, sourceCodeContext, entityListDeclarationNode.ListVariableName, entityDeclarationNode.EntityQualifiedNameNode.SchemaName, intersectionTable );
            }
        }

        /// <summary>
        /// Emits Create{listVariableName}IntersectionTableEntry(left, right, operation). The
        /// generated method only builds an IntersectionTableEntry for one row: table
        /// [{schema}].[{HashedTableName}], the two key column names with the supplied values, and
        /// the operation string unchanged.
        /// </summary>
        static void WriteCreateIntersectionTableEntryMethod( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, string listVariableName, string schemaName, IntersectionTable intersectionTable ) {
            // The parameter names come from LocalLeftKeyNameVariable and LocalRightKeyNameVariable
            // and are reused below as the assigned values, so both places must use the same
            // properties.
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public static IntersectionTableEntry Create{0}IntersectionTableEntry( int {1}, int {2}, string operation ) {{", listVariableName, intersectionTable.LocalLeftKeyNameVariable, intersectionTable.LocalRightKeyNameVariable );

            var newSourceCodeContext = sourceCodeContext.CreateCopy();
            newSourceCodeContext.IncreaseTab();

            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return new IntersectionTableEntry {" );
            newSourceCodeContext.IncreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "TableName = \"[{0}].[{1}]\",", schemaName, intersectionTable.HashedTableName );
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "LeftColumnName = \"{0}\",", intersectionTable.LeftKeyName );
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "LeftColumnValue = {0},", intersectionTable.LocalLeftKeyNameVariable );
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "RightColumnName = \"{0}\",", intersectionTable.RightKeyName );
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "RightColumnValue = {0},", intersectionTable.LocalRightKeyNameVariable );
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "Operation = operation" );
            newSourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "};" );

            newSourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
        }

        /// <summary>
        /// Emits Find(id). Entities involved in derivation query through QueryAll with
        /// SingleOrDefault, and all others call DbSet.Find. Any exception is wrapped in an
        /// ApplicationException with the text Error Retrieving {Name}.
        /// </summary>
        static void WriteFindMethod( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode ) {
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public static Model.{0} Find( int {1} ) {{", entityDeclarationNode.EntityQualifiedNameNode.Name, entityDeclarationNode.EntityDeclarationBodyNode.ExternalNameOfIdProperty );

            var newSourceCodeContext = sourceCodeContext.CreateCopy();
            newSourceCodeContext.IncreaseTab();

            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "try {" );
            newSourceCodeContext.IncreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "var previousRepositoryStatus = RepositoryStatus.QueriesAllowed;" );
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "RepositoryStatus.SetToQueriesNotAllowed();" );

            // Four flags send Find through QueryAll: being derived, being a derived child, having
            // derived entities, or having derived child entity lists. QueryAll's SQL comes from
            // QueryBuilder, while the other branch reads the entity's DbSet directly.
            if ( entityDeclarationNode.IsADerivedEntity || entityDeclarationNode.IsADerivedChild || entityDeclarationNode.EntityDeclarationBodyNode.DerivedEntityDeclarationNodes.Any() || entityDeclarationNode.EntityDeclarationBodyNode.DerivedChildEntityListDeclarationNodes.Any() ) {
                cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "var {0} = ( from target{1} in QueryAll()", entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase(), entityDeclarationNode.EntityQualifiedNameNode.Name );
                newSourceCodeContext.IncreaseTab();
                // Compares the model property NameOfIdProperty with the parameter named
                // ExternalNameOfIdProperty. SingleOrDefault gives null when nothing matches and
                // throws when several rows match, and the catch wraps that exception.
                cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "where target{0}.{1} == {2}", entityDeclarationNode.EntityQualifiedNameNode.Name, entityDeclarationNode.NameOfIdProperty, entityDeclarationNode.EntityDeclarationBodyNode.ExternalNameOfIdProperty );
                cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "select target{0}).SingleOrDefault();", entityDeclarationNode.EntityQualifiedNameNode.Name );
                newSourceCodeContext.DecreaseTab();
            }
            else {
                // The result variable is the camel-cased entity name, and it is returned after the
                // status is restored.
                cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "var {0} = DbContextManager.GetThreadSafeContext().{1}.Find( {2} );", entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase(), entityDeclarationNode.EntityQualifiedNameNode.DbSetName, entityDeclarationNode.EntityDeclarationBodyNode.ExternalNameOfIdProperty );
            }

            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "RepositoryStatus.QueriesAllowed = previousRepositoryStatus;" );
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return {0};", entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase() );

            newSourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );

            // catch is written at try's level, after the try block's closing brace.
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "catch ( Exception exception ) {" );
            newSourceCodeContext.IncreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "throw new ApplicationException( \"Error Retrieving {0}\", exception );", entityDeclarationNode.EntityQualifiedNameNode.Name );
            newSourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );

            newSourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
            cSharpOutput.WriteLine();
        }

        /// <summary>
        /// Emits FindByObjectId. It uses the same four-flag branch as Find but matches on ObjectId
        /// and does not touch RepositoryStatus.
        /// </summary>
        static void WriteFindByObjectIdMethod( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode ) {
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public static Model.{0} FindByObjectId( string objectId ) {{", entityDeclarationNode.EntityQualifiedNameNode.Name );

            var newSourceCodeContext = sourceCodeContext.CreateCopy();
            newSourceCodeContext.IncreaseTab();

            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "try {" );
            newSourceCodeContext.IncreaseTab();

            if ( entityDeclarationNode.IsADerivedEntity || entityDeclarationNode.IsADerivedChild || entityDeclarationNode.EntityDeclarationBodyNode.DerivedEntityDeclarationNodes.Any() || entityDeclarationNode.EntityDeclarationBodyNode.DerivedChildEntityListDeclarationNodes.Any() ) {
                cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return ( from target{0} in QueryAll()", entityDeclarationNode.EntityQualifiedNameNode.Name );
                newSourceCodeContext.IncreaseTab();
                cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "where target{0}.ObjectId == objectId", entityDeclarationNode.EntityQualifiedNameNode.Name );
                cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "select target{0}).SingleOrDefault();", entityDeclarationNode.EntityQualifiedNameNode.Name );
                newSourceCodeContext.DecreaseTab();
            }
            else {
                // The lambda parameter is named target{DbSetName}.
                cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return DbContextManager.GetThreadSafeContext().{0}.SingleOrDefault( target{0} => target{0}.ObjectId == objectId );", entityDeclarationNode.EntityQualifiedNameNode.DbSetName );
            }

            newSourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );

            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "catch ( Exception exception ) {" );
            newSourceCodeContext.IncreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "throw new ApplicationException( \"Error Retrieving {0}\", exception );", entityDeclarationNode.EntityQualifiedNameNode.Name );
            newSourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );

            newSourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
            cSharpOutput.WriteLine();
        }

        /// <summary>
        /// Emits Remove{Name}(entity, eventRegistration). If the entity has derived-child
        /// references, referencing intersection tables, children, child lists or entity lists, all
        /// removals run inside one transaction in a fixed order. Otherwise three direct calls are
        /// written.
        /// </summary>
        static void WriteRemoveMethod( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode ) {
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public static void Remove{0}( Model.{0} modified{0}, EventRegistration eventRegistration ) {{", entityDeclarationNode.EntityQualifiedNameNode.Name );

            var newSourceCodeContext = sourceCodeContext.CreateCopy();
            newSourceCodeContext.IncreaseTab();

            var referencingIntersectionTables = entityDeclarationNode.GetReferencingIntersectionTables();
            var derivedChildDeclarationNodes = entityDeclarationNode.EntityDeclarationBodyNode.VariableDeclarationNodes.Where( currentVariableDeclarationNode => currentVariableDeclarationNode.IsADerivedChildEntityReference ).ToList();

            if ( derivedChildDeclarationNodes.Any() || referencingIntersectionTables.Any() || entityDeclarationNode.EntityDeclarationBodyNode.ChildEntityDeclarationNodes.Any() || entityDeclarationNode.EntityDeclarationBodyNode.ChildEntityListDeclarationNodes.Any() || entityDeclarationNode.EntityDeclarationBodyNode.EntityListDeclarationNodes.Any() ) {
                cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "// Create encompassing Transaction" );
                cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "var transactionScope = CreateTransaction();" );
                cSharpOutput.WriteLine();

                cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "// Wrap all Removals within the encompassing Transaction" );
                cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "using ( transactionScope ) {" );
                newSourceCodeContext.IncreaseTab();

                // Order inside the transaction: intersection entries, ALDENOR files, child list
                // entities, child entities, then the entity itself, and finally derived children.
                // eventRegistration is passed by ref here and in the Remove call below, so those
                // callees can replace the value that the later calls receive.
                cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "RemoveIntersectionTableEntries( modified{0}, ref eventRegistration );", entityDeclarationNode.EntityQualifiedNameNode.Name );
                cSharpOutput.WriteLine();

                cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "RemoveALDENORFiles( modified{0} );", entityDeclarationNode.EntityQualifiedNameNode.Name );
                cSharpOutput.WriteLine();

                if ( entityDeclarationNode.EntityDeclarationBodyNode.ChildEntityListDeclarationNodes.Any() ) {
                    cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "// Remove all ChildEntitylist entities associated with the {0}", entityDeclarationNode.EntityQualifiedNameNode.Name );
                    cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "RemoveChildListEntities( modified{0}, eventRegistration );", entityDeclarationNode.EntityQualifiedNameNode.Name );
                    cSharpOutput.WriteLine();
                }

                if ( entityDeclarationNode.EntityDeclarationBodyNode.ChildEntityDeclarationNodes.Any() ) {
                    cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "// Remove all Child entities associated with the {0}", entityDeclarationNode.EntityQualifiedNameNode.Name );
                    cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "RemoveChildEntities( modified{0}, eventRegistration );", entityDeclarationNode.EntityQualifiedNameNode.Name );
                    cSharpOutput.WriteLine();
                }

                // Derived children are read into locals before the entity is removed, and
                // afterwards each non-null one is removed through its own repository. Example: a
                // Profile variable of type Profile gives var profile = modifiedX.Profile; and
                // later if ( profile != null ) ProfileRepository.RemoveProfile( profile,
                // eventRegistration );.
                if ( derivedChildDeclarationNodes.Any() ) {
                    cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "// Load Derived Children into memory" );
                    foreach ( var variableDeclarationNode in derivedChildDeclarationNodes ) {
                        var variableName = variableDeclarationNode.VariableName.ToCamelCase();
                        cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "var {0} =  modified{1}.{2};", variableName, entityDeclarationNode.EntityQualifiedNameNode.Name, variableDeclarationNode.VariableName );
                    }
                }

                cSharpOutput.WriteLine();
                cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "// Remove the Parent Entity from the database" );
                // Inside the transaction the entity is removed with the three-argument Remove that
                // also receives transactionScope.
                cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "Remove( modified{0}, ref eventRegistration, transactionScope );", entityDeclarationNode.EntityQualifiedNameNode.Name );
                cSharpOutput.WriteLine();

                if ( derivedChildDeclarationNodes.Any() ) {
                    cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "// Remove non-Null Derived Children from the database" );
                    foreach ( var variableDeclarationNode in derivedChildDeclarationNodes ) {
                        var variableName = variableDeclarationNode.VariableName.ToCamelCase();
                        cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "if ( {0} != null ) {{", variableName );
                        newSourceCodeContext.IncreaseTab();
                        cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "{0}Repository.Remove{0}( {1}, eventRegistration );", variableDeclarationNode.VariableDataTypeQualifiedNameNode.Name, variableName );
                        newSourceCodeContext.DecreaseTab();
                        cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
                        cSharpOutput.WriteLine();
                    }
                }

                cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "// Commit the encompassing Transaction" );
                // Complete is the last statement inside using, so it is reached only if every
                // earlier removal returned without throwing.
                cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "transactionScope.Complete();" );
                newSourceCodeContext.DecreaseTab();
                cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
            }
            else {
                // The non-transactional form calls EntityRepository.Remove with two arguments,
                // qualified by the base class name.
                cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "RemoveIntersectionTableEntries( modified{0}, ref eventRegistration );", entityDeclarationNode.EntityQualifiedNameNode.Name );
                cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "RemoveALDENORFiles( modified{0} );", entityDeclarationNode.EntityQualifiedNameNode.Name );
                cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "EntityRepository.Remove( modified{0}, ref eventRegistration );", entityDeclarationNode.EntityQualifiedNameNode.Name );
            }

            newSourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
            cSharpOutput.WriteLine();
        }

        /// <summary>
        /// Emits RemoveIntersectionTableEntries(entity, ref eventRegistration), with one call for
        /// each table the entity owns and one for each referencing table not already covered. A
        /// derived entity then calls its base repository's version, so each level of a derivation
        /// chain clears its own tables.
        /// </summary>
        static void WriteRemoveIntersectionTableEntriesMethod( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode ) {
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public static void RemoveIntersectionTableEntries( Model.{0} modified{0}, ref EventRegistration eventRegistration ) {{", entityDeclarationNode.EntityQualifiedNameNode.Name );

            var newSourceCodeContext = sourceCodeContext.CreateCopy();
            newSourceCodeContext.IncreaseTab();

            var referencingIntersectionTables = entityDeclarationNode.GetReferencingIntersectionTables();
            var hasEntityListDeclarationNodes = entityDeclarationNode.IntersectionTableCollection.Any();

            // Despite its name, the flag is true whenever the entity owns any intersection table.
            if ( referencingIntersectionTables.Any() || hasEntityListDeclarationNodes ) {
                cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "// Remove all EntityList intersection table entries" );

                foreach ( var intersectionTable in entityDeclarationNode.IntersectionTableCollection ) {
                    // Owned tables pass {Name}Id, the value of the id property and RightKeyName.
                    // The table text is {Schema}.[{HashedTableName}], with the schema left
                    // unbracketed.
                    cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "RemoveIntersectionTableEntries( \"{0}.[{1}]\", \"{2}Id\", modified{2}.{3}, \"{4}\", eventRegistration.EventRegistrationId );", intersectionTable.Value.QualifiedName.SchemaName, intersectionTable.Value.HashedTableName, entityDeclarationNode.EntityQualifiedNameNode.Name, entityDeclarationNode.NameOfIdProperty, intersectionTable.Value.RightKeyName );
                }

                // Referencing tables come from GetReferencingIntersectionTables and pass
                // LeftKeyName where owned tables pass RightKeyName.
                foreach ( var intersectionTable in referencingIntersectionTables ) {
                    // A referencing table whose HashedTableName equals that of an owned table is
                    // skipped, so no table gets two calls from these loops.
                    if ( entityDeclarationNode.IntersectionTableCollection.Any( matchingIntersectionTable => matchingIntersectionTable.Value.HashedTableName == intersectionTable.HashedTableName ) )
                        continue;

                    cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "RemoveIntersectionTableEntries( \"{0}.[{1}]\", \"{2}Id\", modified{2}.{3}, \"{4}\", eventRegistration.EventRegistrationId );", intersectionTable.QualifiedName.SchemaName, intersectionTable.HashedTableName, entityDeclarationNode.EntityQualifiedNameNode.Name, entityDeclarationNode.NameOfIdProperty, intersectionTable.LeftKeyName );
                }

                cSharpOutput.WriteLine();
            }
            
            // Emitted outside the table check, so a derived entity with no tables of its own still
            // forwards to {Base}Repository.
            if ( entityDeclarationNode.IsADerivedEntity ) {
                cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "// Remove intersection table entries related to Base class" );
                cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "{0}Repository.RemoveIntersectionTableEntries(modified{1}, ref eventRegistration);", entityDeclarationNode.BaseEntityQualifiedName.Name, entityDeclarationNode.EntityQualifiedNameNode.Name );
            }

            newSourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
            cSharpOutput.WriteLine();
        }

        /// <summary>
        /// Emits RemoveALDENORFiles(entity) for every entity, even when its body is empty, because
        /// Remove{Name} calls it unconditionally and derived repositories call it on their base.
        /// </summary>
        static void WriteRemoveALDENORFilesMethod( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode ) {
            // The header uses the copy before its IncreaseTab, so it sits at the incoming level.
            // The closing brace returns there after the DecreaseTab.
            var newSourceCodeContext = sourceCodeContext.CreateCopy();
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "public static void RemoveALDENORFiles( Model.{0} modified{0} ) {{", entityDeclarationNode.EntityQualifiedNameNode.Name );

            newSourceCodeContext.IncreaseTab();

            // Only ALDENORFile fields declared directly on this entity are deleted here. Inherited
            // ones are left to the base repository call below.
            var variableDeclarationNodes = entityDeclarationNode.EntityDeclarationBodyNode.VariableDeclarationNodes.Where( variableDeclarationNode => variableDeclarationNode.VariableDataTypeQualifiedNameNode.Name == "ALDENORFile" );

            if ( variableDeclarationNodes.Any() ) {
                cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "// Remove all ALDENORFile properties" );

                foreach ( var variableDeclarationNode in variableDeclarationNodes ) {
                    // Each ALDENORFile property gets its own Delete call, for example
                    // modifiedOrder.Attachment.Delete();.
                    cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "modified{0}.{1}.Delete();", entityDeclarationNode.EntityQualifiedNameNode.Name, variableDeclarationNode.VariableName );
                }
            }

            // A derived entity then forwards to the base repository, which handles the ALDENORFile
            // fields declared at that level.
            if ( entityDeclarationNode.IsADerivedEntity ) {
                cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "{0}Repository.RemoveALDENORFiles( modified{1} );", entityDeclarationNode.BaseEntityQualifiedName.Name, entityDeclarationNode.EntityQualifiedNameNode.Name );
            }

            newSourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
        }

        /// <summary>
        /// Emits Store{Name}, a typed wrapper that returns the result of Store( entity,
        /// eventRegistration ) as resolved in the generated class's scope.
        /// </summary>
        static void WriteStoreMethod( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode ) {
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public static Model.{0} Store{0}( Model.{0} modified{0}, EventRegistration eventRegistration ) {{", entityDeclarationNode.EntityQualifiedNameNode.Name );

            var newSourceCodeContext = sourceCodeContext.CreateCopy();
            newSourceCodeContext.IncreaseTab();

            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return Store( modified{0}, eventRegistration );", entityDeclarationNode.EntityQualifiedNameNode.Name );

            newSourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
            cSharpOutput.WriteLine();
        }

        /// <summary>
        /// Emits the private RemoveChildEntities. For each child entity reference, a non-null value
        /// is removed through {Child}Repository.Remove{Child}, and the property is then set to
        /// null.
        /// </summary>
        static void WriteRemoveChildEntitiesMethod( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode ) {
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "private static void RemoveChildEntities( Model.{0} modified{0}, EventRegistration eventRegistration ) {{", entityDeclarationNode.EntityQualifiedNameNode.Name );

            var newSourceCodeContext = sourceCodeContext.CreateCopy();
            newSourceCodeContext.IncreaseTab();

            // Child entities that are themselves derived are skipped. If every child is derived,
            // the generated method body is empty.
            foreach ( var childEntityDeclarationNode in entityDeclarationNode.EntityDeclarationBodyNode.ChildEntityDeclarationNodes.Where( currentChildEntityDeclarationNode => !currentChildEntityDeclarationNode.IsADerivedEntity ) ) {
                cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "if( modified{0}.{1} != null ) {{", entityDeclarationNode.EntityQualifiedNameNode.Name, childEntityDeclarationNode.VariableName );
                newSourceCodeContext.IncreaseTab();

                cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "{0}Repository.Remove{0}( modified{1}.{2}, eventRegistration );", childEntityDeclarationNode.EntityQualifiedNameNode.Name, entityDeclarationNode.EntityQualifiedNameNode.Name, childEntityDeclarationNode.VariableName );
                // Setting the property to null after removal leaves the parent with no reference
                // to the removed child.
                cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "modified{0}.{1} = null;", entityDeclarationNode.EntityQualifiedNameNode.Name, childEntityDeclarationNode.VariableName );

                newSourceCodeContext.DecreaseTab();
                cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
            }

            newSourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
            cSharpOutput.WriteLine();
        }

        /// <summary>
        /// Emits the private RemoveChildListEntities. For each child entity list it removes every
        /// element through that element type's repository and then clears the list.
        /// </summary>
        static void WriteRemoveChildListEntitiesMethod( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode ) {
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "private static void RemoveChildListEntities( Model.{0} modified{0}, EventRegistration eventRegistration ) {{", entityDeclarationNode.EntityQualifiedNameNode.Name );

            var newSourceCodeContext = sourceCodeContext.CreateCopy();
            newSourceCodeContext.IncreaseTab();

            foreach ( var childListEntityDeclarationNode in entityDeclarationNode.EntityDeclarationBodyNode.ChildEntityListDeclarationNodes ) {
                // The loop variable is the camel-cased child entity name.
                var variableName = childListEntityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase();

                cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "// Remove all {0} {1}", entityDeclarationNode.EntityQualifiedNameNode.Name, childListEntityDeclarationNode.ListVariableName );
                // The loop runs over a ToList snapshot of Queryable{List}, so the removals inside
                // it do not run while that query is being enumerated.
                cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "foreach ( var {0} in modified{1}.Queryable{2}.ToList() ) {{", variableName, entityDeclarationNode.EntityQualifiedNameNode.Name, childListEntityDeclarationNode.ListVariableName );

                newSourceCodeContext.IncreaseTab();
                cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "{0}Repository.Remove{0}( {1}, eventRegistration );", childListEntityDeclarationNode.EntityQualifiedNameNode.Name, variableName );
                newSourceCodeContext.DecreaseTab();

                cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );

                // After every element is removed, Clear empties the in-memory list property.
                cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "modified{0}.{1}.Clear();", entityDeclarationNode.EntityQualifiedNameNode.Name, childListEntityDeclarationNode.ListVariableName );
            }

            newSourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
            cSharpOutput.WriteLine();
        }

        /// <summary>
        /// Emits GetPropertyChanges. The PropertyChangeDetail version runs caller-supplied SQL on
        /// its DbSet through SqlQuery. Every other entity gets GetPropertyChanges(id,
        /// propertyName), which forwards with the table name {Schema}.{Name}.
        /// </summary>
        static void WriteGetPropertyChangesMethod( StringWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode ) {
            var newSourceCodeContext = sourceCodeContext.CreateCopy();


            if ( "PropertyChangeDetail" == entityDeclarationNode.EntityQualifiedNameNode.Name ) {
                cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "internal static List<PropertyChangeDetail> GetPropertyChanges( System.IO.StringWriter sqlText ) {" );
                newSourceCodeContext.IncreaseTab();

                cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return DbContextManager.GetThreadSafeContext().{0}.SqlQuery( sqlText.ToString() ).ToList();", entityDeclarationNode.EntityQualifiedNameNode.DbSetName );
            } else {
                cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "internal static List<PropertyChangeDetail> GetPropertyChanges( int id, string propertyName ) {" );
                newSourceCodeContext.IncreaseTab();

                // Example: schema Sales and entity Order pass Sales.Order, the dotted form that
                // PropertyChangeDetail's QueryAll splits before adding History.
                cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return GetPropertyChanges( id, propertyName, \"{0}.{1}\" );", entityDeclarationNode.EntityQualifiedNameNode.SchemaName, entityDeclarationNode.EntityQualifiedNameNode.Name );
            }

            newSourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
            cSharpOutput.WriteLine();
        }

        /// <summary>
        /// Emits three SecurityGroup lookups against VelroLorAuthorization tables joined to
        /// intersection tables in the entity's schema: two boolean checks that count matching rows,
        /// and one method that returns authorized view element PropertyIds.
        /// </summary>
        static void WriteUserHasAuthorizationMethod( StringWriter cSharpOutput, SourceCodeContext sourceCodeContext, string schemaName ) {
            var newSourceCodeContext = sourceCodeContext.CreateCopy();

            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "public static bool UserHasViewAuthorization( int securityGroupId, string propertyId ) {" );
            newSourceCodeContext.IncreaseTab();

            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "var stringWriter = new StringWriter();" );
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "stringWriter.WriteLine( \"SELECT COUNT(*) \" );" );
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "stringWriter.WriteLine( \"  FROM [VelroLorAuthorization].[ViewAuthorization] \" );" );
            // The generator-side format turns {0} into schemaName and {{0}} into {0}, which the
            // generated WriteLine later fills with securityGroupId.
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "stringWriter.WriteLine( \"  JOIN [{0}].[c48fbc234cc48c917e6925] ON [{0}].[c48fbc234cc48c917e6925].[ViewAuthorizationId] = [VelroLorAuthorization].[ViewAuthorization].[Id] \" );", schemaName );
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "stringWriter.WriteLine( \"   AND [{0}].[c48fbc234cc48c917e6925].[SecurityGroupId] = {{0}} \", securityGroupId );", schemaName );
            // No format arguments are passed at generation time, so @p0 is written as is. In the
            // generated code, propertyId is the first argument after the SQL in Database.SqlQuery
            // and binds to @p0.
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "stringWriter.WriteLine( \" WHERE [VelroLorAuthorization].[ViewAuthorization].[PropertyId] = @p0 \" );" );
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "var sqlQuery = stringWriter.ToString();" );
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "var dbContext = DbContextManager.GetThreadSafeContext();" );
            // COUNT(*) returns a single row, and the method returns true when at least one
            // authorization row matches.
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "var rowCount = dbContext.Database.SqlQuery<int>( sqlQuery, propertyId ).SingleOrDefault();" );
            cSharpOutput.WriteLine();
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return rowCount > 0;" );

            newSourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
            cSharpOutput.WriteLine();

            // Same shape as UserHasViewAuthorization, but against the ViewBehaviorAuthorization
            // table and its own intersection table.
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "public static bool UserHasViewBehaviorAuthorization( int securityGroupId, string propertyId ) {" );
            newSourceCodeContext.IncreaseTab();

            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "var stringWriter = new StringWriter();" );
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "stringWriter.WriteLine( \"SELECT COUNT(*) \" ); " );
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "stringWriter.WriteLine( \"  FROM [VelroLorAuthorization].[ViewBehaviorAuthorization] \" ); " );
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "stringWriter.WriteLine( \"  JOIN [{0}].[881a30ea3fa11e2f7f5d7c] ON [{0}].[881a30ea3fa11e2f7f5d7c].[ViewBehaviorAuthorizationId] = [VelroLorAuthorization].[ViewBehaviorAuthorization].[Id] \" );", schemaName );
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "stringWriter.WriteLine( \"   AND [{0}].[881a30ea3fa11e2f7f5d7c].[SecurityGroupId] = {{0}} \", securityGroupId );  ", schemaName );
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "stringWriter.WriteLine( \" WHERE [VelroLorAuthorization].[ViewBehaviorAuthorization].[PropertyId] = @p0 \" ); ");
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "var sqlQuery = stringWriter.ToString();" );
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "var dbContext = DbContextManager.GetThreadSafeContext();" );
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "var rowCount = dbContext.Database.SqlQuery<int>( sqlQuery, propertyId ).SingleOrDefault();" );
            cSharpOutput.WriteLine();
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return rowCount > 0;" );

            newSourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
            cSharpOutput.WriteLine();

            // Returns the PropertyId of each authorized view element for the group whose
            // ViewPropertyId matches, with viewPropertyId bound as @p0.
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "public static List<string> FindAuthorizedViewElements( int securityGroupId, string viewPropertyId ) {" );
            newSourceCodeContext.IncreaseTab();

            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "var stringWriter = new StringWriter();" );
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "stringWriter.WriteLine( \"SELECT [VelroLorAuthorization].[ViewElementAuthorizationBase].[PropertyId] \" );" );
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "stringWriter.WriteLine( \"  FROM [VelroLorAuthorization].[ViewElementAuthorizationBase] \" );" );
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "stringWriter.WriteLine( \"  JOIN [{0}].[76c2f801963f134831ef17] ON [{0}].[76c2f801963f134831ef17].[ViewElementAuthorizationId] = [ViewElementAuthorizationBase].[Id] \" );", schemaName );
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "stringWriter.WriteLine( \"   AND [{0}].[76c2f801963f134831ef17].[SecurityGroupId] = {{0}} \", securityGroupId ); ", schemaName );
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "stringWriter.WriteLine( \" WHERE [VelroLorAuthorization].[ViewElementAuthorizationBase].[ViewPropertyId] = @p0 \" ); ");
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "var sqlQuery = stringWriter.ToString();" );
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "var dbContext = DbContextManager.GetThreadSafeContext();" );
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "var results = dbContext.Database.SqlQuery<string>( sqlQuery, viewPropertyId );" );
            cSharpOutput.WriteLine();
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return results.ToList();" );

            newSourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );            
        }

        /// <summary>
        /// Emits AsyncWorker's QueryAllBatch(asyncMachineId, maximumItemCount). The generated SQL
        /// claims up to maximumItemCount pending rows for the machine in one UPDATE and returns the
        /// updated rows through GetCustomMaterializer.
        /// </summary>
        static void WriteQueryAllBatchMethod( StringWriter cSharpOutput, SourceCodeContext sourceCodeContext ) {
            var newSourceCodeContext = sourceCodeContext.CreateCopy();

            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "public static IQueryable<Model.AsyncWorker> QueryAllBatch( int asyncMachineId, int maximumItemCount ) {" );
            newSourceCodeContext.IncreaseTab();

            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "var sqlText = new StringBuilder();" );
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "sqlText.AppendLine( \"BEGIN TRAN\" );" );
            // These strings get no arguments at generation time, so {0} and {0:MM/dd/yyyy} pass
            // through for the generated string.Format calls. SET ROWCOUNT caps the UPDATE at
            // maximumItemCount rows, and SET ROWCOUNT 0 lifts the cap afterwards; a value of 25
            // updates at most 25 rows.
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "sqlText.AppendLine( string.Format( \"SET ROWCOUNT {0}\", maximumItemCount ) );" );
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "sqlText.AppendLine( \"        UPDATE VelroLorBatch.AsyncWorker\" );" );
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "sqlText.AppendLine( string.Format( \"           SET MachineId = {0},\", asyncMachineId ) );" );
            // Rows move from the status described as Pending to the one described as Processing,
            // with MachineId set to asyncMachineId, between BEGIN TRAN and COMMIT.
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "sqlText.AppendLine( \"               StatusId = (SELECT [Id] FROM VelroLorBatch.AsyncStatus WHERE Description = 'Processing')\" );" );
            // OUTPUT Inserted returns the rows as updated. The materializer reads columns by name,
            // so every column it reads must appear in this list.
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "sqlText.AppendLine( \"        OUTPUT Inserted.Id, Inserted.EntityName, Inserted.EntityId, Inserted.EffectiveDate, Inserted.MachineId, Inserted.StatusId, Inserted.ExecutionStart, Inserted.ExecutionEnd, Inserted.EventRegistrationId, Inserted.ObjectId, Inserted.TimeStamp\" );" );
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "sqlText.AppendLine( \"         WHERE StatusId = (SELECT [Id] FROM VelroLorBatch.AsyncStatus WHERE Description = 'Pending')\" );" );
            // EffectiveDate must be no later than SystemDate.DateWithoutTime, which is formatted
            // as MM/dd/yyyy with the invariant culture, and also no later than GETDATE().
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "sqlText.AppendLine( string.Format( CultureInfo.InvariantCulture, \"           AND EffectiveDate <= '{0:MM/dd/yyyy}'\", ( DateTime )SystemDate.DateWithoutTime ) );" );
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "sqlText.AppendLine( \"           AND EffectiveDate <= GETDATE()\" );" );
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "sqlText.AppendLine( \"SET ROWCOUNT 0\" );" );
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "sqlText.AppendLine( \"COMMIT\" );" );
            cSharpOutput.WriteLine();
            // The batch SQL is wrapped in the same provider and CustomIQueryAble types that
            // QueryAll uses.
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "var provider = new CustomSqlDbQueryProvider<Model.AsyncWorker>( GetCustomMaterializer(), sqlText.ToString() );" );
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return new CustomIQueryAble<Model.AsyncWorker>( provider );" );

            newSourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
        }

        /// <summary>
        /// One indentation step in from the incoming context, matching WriteClassDeclaration.
        /// </summary>
        static void WriteClassClosingBrace( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext ) {
            var newSourceCodeContext = sourceCodeContext.CreateCopy();
            newSourceCodeContext.IncreaseTab();

            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
        }

        /// <summary>
        /// The namespace brace goes at column zero, matching WriteNamespace.
        /// </summary>
        static void WriteNamespaceClosingBrace( TextWriter cSharpOutput ) {
            cSharpOutput.WriteLine( "}" );
        }
    }
}
