/*
 * Generates the C# source of an entity's history class from its parsed declaration node and writes
 * it as <Name>History.cs into the library's Model folder. OutputHistoryClassFile builds the path,
 * GenerateSource appends every section to one StringWriter in a fixed order, and each Write*
 * helper adds one section or one generated method. Indentation comes from SourceCodeContext: most
 * helpers take a CreateCopy of the context they receive and raise or lower the tab level on that
 * copy, then pad each line with CurrentIndentationAmount. Some sections come from other writers
 * (reversal, clone support, lazy loading, child history), and some members are emitted only for
 * child entity lists, derived hierarchies or entities that need event list support.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Common.Utility;
using VelroLor.Grammar.Entity.Node;

namespace VelroLor.Grammar.Entity.CSharp.Writer {
    /// <summary>
    /// Stateless generator: all members are static and share nothing except the TextWriter and
    /// context passed along each call.
    /// </summary>
    public class HistoryWriter {

        /// <summary>
        /// Entry point for one entity: for an entity named Order in library folder Sales, the
        /// target is &lt;OutputPath&gt;\Library\Sales\Model\OrderHistory.cs, built with backslash
        /// separators.
        /// </summary>
        public static void OutputHistoryClassFile( SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode ) {
            string cSharpOutputPath = $"{sourceCodeContext.OutputPath}\\Library\\{entityDeclarationNode.LibraryFolderName}\\Model\\{entityDeclarationNode.EntityQualifiedNameNode.Name}History.cs";

            // The whole class text is built in memory first, so FileWriter.Write receives the
            // finished source in one call.
            string generatedSource = GenerateSource( sourceCodeContext, entityDeclarationNode );

            FileWriter.Write( cSharpOutputPath, generatedSource );
        }

        /// <summary>
        /// Emits the file top to bottom, so the call order here is the order of the generated
        /// class: usings, namespace, aliases, class header, members, then the two closing braces.
        /// </summary>
        private static string GenerateSource( SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode ) {
            var cSharpOutput = new StringWriter();

            // Plain using directives go before the namespace line; the alias directives written
            // next end up inside the namespace block.
            WriteUsingSection( cSharpOutput, sourceCodeContext, entityDeclarationNode );
            WriteNamespace( cSharpOutput, entityDeclarationNode.EntityQualifiedNameNode.Namespace );
            WriteInternalUsingSection( cSharpOutput, entityDeclarationNode.EntityDeclarationBodyNode.FilteredUsesStatements );
            // The class header is written at one tab deeper than the incoming context, inside the
            // namespace.
            WriteClassDeclaration( cSharpOutput, sourceCodeContext, entityDeclarationNode );

            // Members sit two levels in: one for the namespace block and one for the class block,
            // matching the header written one level in.
            var bodyIndented = sourceCodeContext.CreateCopy();
            bodyIndented.IncreaseTab();
            bodyIndented.IncreaseTab();

            WriteParameterlessConstructor( cSharpOutput, bodyIndented, entityDeclarationNode.EntityQualifiedNameNode.Name );

            WritePrimaryConstructor( cSharpOutput, bodyIndented, entityDeclarationNode );

            WriteClassProperties( cSharpOutput, bodyIndented, entityDeclarationNode.EntityDeclarationBodyNode.FilteredVariableDeclarationNodes );

            WriteNullableSupport( cSharpOutput, bodyIndented, entityDeclarationNode.EntityDeclarationBodyNode );

            WriteQueryAllMethod( cSharpOutput, bodyIndented, entityDeclarationNode.EntityQualifiedNameNode.Name );
            // QueryAllIds filters by the parent's id, so it is generated only for child entity
            // lists, which have a NameOfParentId.
            if ( entityDeclarationNode.IsAChildEntityList ) {
                WriteQueryAllIdsMethod( cSharpOutput, bodyIndented, entityDeclarationNode );
            }

            // The two "as of event" loaders call LoadHistoricVersions, which is generated further
            // down; member order in the class does not matter to the C# compiler.
            WriteLoadAllAsOfBeforeEventMethod( cSharpOutput, bodyIndented, entityDeclarationNode.EntityQualifiedNameNode.Name );

            WriteLoadAllAsOfAfterEventMethod( cSharpOutput, bodyIndented, entityDeclarationNode.EntityQualifiedNameNode.Name );

            WriteLazyLoadingSupport( cSharpOutput, bodyIndented, entityDeclarationNode );

            WriteLoadVersionMethod( cSharpOutput, bodyIndented, entityDeclarationNode );

            WritePrepareForStoreMethod( cSharpOutput, bodyIndented, entityDeclarationNode.EntityQualifiedNameNode.Name );

            // The singular LoadHistoricVersion methods are the building blocks that the plural
            // LoadHistoricVersions methods in the next call delegate to.
            WriteLoadHistoricVersionMethods( cSharpOutput, bodyIndented, entityDeclarationNode );
            WriteLoadHistoricVersionsMethods( cSharpOutput, bodyIndented, entityDeclarationNode );

            // Both CreateFromHistory variants are needed: the one-argument form builds the entity
            // and the overload adds LoadedTime on top of it.
            WriteCreateFromHistoryMethod( cSharpOutput, bodyIndented, entityDeclarationNode );
            WriteCreateFromHistoryOverloadMethod( cSharpOutput, bodyIndented, entityDeclarationNode );

            WriteGetInstanceIdMethod( cSharpOutput, bodyIndented );

            WriteLoadHistoriesMethod( cSharpOutput, bodyIndented, entityDeclarationNode.EntityQualifiedNameNode.Name );

            WriteGetNextVersionMethod( cSharpOutput, bodyIndented, entityDeclarationNode.EntityQualifiedNameNode.Name );

            // LoadEventRegistrations refers to a <Name>EventRegistrationHistory type, so it is
            // only emitted for entities flagged as needing event list support.
            if ( entityDeclarationNode.RequiresEventListSupport ) {
                WriteLoadEventRegistrationsMethod( cSharpOutput, bodyIndented, entityDeclarationNode.EntityQualifiedNameNode.Name );
            }

            WriteReversalSupport( cSharpOutput, bodyIndented, entityDeclarationNode );

            WriteChildHistorySupport( cSharpOutput, bodyIndented, entityDeclarationNode );

            // Class brace goes one tab in and the namespace brace at column zero, mirroring the
            // opening lines.
            WriteClassClosingBrace( cSharpOutput, sourceCodeContext );

            WriteNamespaceClosingBrace( cSharpOutput );

            return cSharpOutput.ToString();
        }

        /// <summary>
        /// Adds the reversal members produced by HistoryReversalSupportWriter, using the body-level
        /// context passed in.
        /// </summary>
        private static void WriteReversalSupport( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode ) {
            if ( entityDeclarationNode.EntityDeclarationBodyNode != null ) {
                cSharpOutput.Write( HistoryReversalSupportWriter.GenerateSource( sourceCodeContext, entityDeclarationNode ) );
            }
        }

        /// <summary>
        /// Writes the using directives in groups separated by blank lines: System namespaces, core
        /// library namespaces, a framework-conditional JSON block, project namespaces, referenced
        /// and derived entity namespaces, then repository namespaces.
        /// </summary>
        private static void WriteUsingSection( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode ) {
            cSharpOutput.WriteLine( "using System;" );
            cSharpOutput.WriteLine( "using System.Collections.Generic;" );
            cSharpOutput.WriteLine( "using System.Data;" );
            cSharpOutput.WriteLine( "using System.Linq;" );
            cSharpOutput.WriteLine( "using System.Xml.Serialization;" );
            cSharpOutput.WriteLine();
            cSharpOutput.WriteLine( "using VelroLor.Core.Model;" );
            cSharpOutput.WriteLine( "using VelroLor.Core.Repository;" );
            cSharpOutput.WriteLine( "using VelroLor.Core.Utility;" );
            cSharpOutput.WriteLine();

        	// The generated file picks its JSON attribute namespace at compile time:
        	// Newtonsoft.Json under NET472, System.Text.Json.Serialization under NET5_0, and
        	// neither for any other target.
        	cSharpOutput.WriteLine("#if NET472");
        	sourceCodeContext.IncreaseTab();
        	cSharpOutput.WriteLine( "using Newtonsoft.Json;" );
        	sourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine( "#elif NET5_0" );
            sourceCodeContext.IncreaseTab();
            cSharpOutput.WriteLine( "using System.Text.Json.Serialization;" );
            sourceCodeContext.DecreaseTab();
            cSharpOutput.WriteLine( "#endif" );
			cSharpOutput.WriteLine();

			// Project-level Model, Repository and Utility namespaces are always imported, so the
			// helpers below seed their duplicate lists with the project name to avoid emitting it
			// again.
			cSharpOutput.WriteLine( "using {0}.Model;", sourceCodeContext.Project.ProjectName );
            cSharpOutput.WriteLine( "using {0}.Repository;", sourceCodeContext.Project.ProjectName );
            cSharpOutput.WriteLine( "using {0}.Utility;", sourceCodeContext.Project.ProjectName );
            // Uses the unfiltered UsesStatements, so every referenced entity from another
            // namespace gets an import here even if it is later aliased.
            WriteUsingForEntityReferences( cSharpOutput, entityDeclarationNode.EntityDeclarationBodyNode.UsesStatements, sourceCodeContext.Project.ProjectName, entityDeclarationNode.EntityQualifiedNameNode.Namespace );
            WriteUsingForDerivedEntities( cSharpOutput, entityDeclarationNode.EntityDeclarationBodyNode.DerivedEntityDeclarationNodes, sourceCodeContext.Project.ProjectName, entityDeclarationNode.EntityQualifiedNameNode.Namespace );
            cSharpOutput.WriteLine();

            // Only added when the entity lives outside the project's root namespace, because the
            // project's Repository namespace is already imported above; for project Shop and
            // entity namespace Shop.Sales this adds "using Shop.Sales.Repository;".
            if ( sourceCodeContext.Project.ProjectName != entityDeclarationNode.EntityQualifiedNameNode.Namespace ) {
                cSharpOutput.WriteLine( "using {0}.Repository;", entityDeclarationNode.EntityQualifiedNameNode.Namespace );
            }
            cSharpOutput.WriteLine();

            // Child list types need their own repository namespaces because the generated code
            // calls their repositories directly.
            WriteUsingForEntityListDeclarationNodes( cSharpOutput, entityDeclarationNode.EntityDeclarationBodyNode.EntityListDeclarationNodes, entityDeclarationNode.EntityQualifiedNameNode.Namespace );
        }

        /// <summary>
        /// Imports the model namespace of each derived entity declared in another namespace. The
        /// seeded list keeps the project and entity namespaces out, empty namespaces are skipped,
        /// and duplicates are detected by Namespace while the line written uses
        /// ModelSpecificNamespace. Unlike the entity reference helper, it writes no trailing blank
        /// line.
        /// </summary>
        private static void WriteUsingForDerivedEntities( TextWriter cSharpOutput, IEnumerable<DerivedEntityDeclarationNode> derivedEntityDeclarationNodes, string projectName, string entityNamespace ) {
            List<string> namespaces = new List<string> {
                projectName,
                entityNamespace
            };

            // Derived entities in the entity's own namespace are dropped before the loop, since
            // the class is already inside that namespace.
            foreach ( DerivedEntityDeclarationNode node in derivedEntityDeclarationNodes.Where( derivedEntity => derivedEntity.EntityQualifiedNameNode.Namespace != entityNamespace ) ) {
                if ( !namespaces.Contains( node.EntityQualifiedNameNode.Namespace ) && node.EntityQualifiedNameNode.Namespace.IsNotEmpty() ) {
                    cSharpOutput.WriteLine( "using {0};", node.EntityQualifiedNameNode.ModelSpecificNamespace );
                    namespaces.Add( node.EntityQualifiedNameNode.Namespace );
                }
            }
        }

        /// <summary>
        /// Same rule as for derived entities applied to uses statements: one import per distinct
        /// non-empty Namespace other than the project and entity namespaces, written in its
        /// model-specific form, followed by a blank line.
        /// </summary>
        private static void WriteUsingForEntityReferences( TextWriter cSharpOutput, List<UsesStatement> usesStatements, string projectName, string entityNamespace ) {
            List<string> namespaces = new List<string> {
                projectName,
                entityNamespace
            };

            foreach ( UsesStatement usesStatement in usesStatements ) {
                if ( !namespaces.Contains( usesStatement.QualifiedName.Namespace ) && usesStatement.QualifiedName.Namespace.IsNotEmpty() ) {
                    cSharpOutput.WriteLine( "using {0};", usesStatement.QualifiedName.ModelSpecificNamespace );
                    // The plain Namespace is recorded rather than the model-specific one, so two
                    // uses from the same namespace yield a single import.
                    namespaces.Add( usesStatement.QualifiedName.Namespace );
                }
            }

            cSharpOutput.WriteLine();
        }

        /// <summary>
        /// Imports the Repository namespace for each child list's element type. Only the entity's
        /// own namespace is pre-seeded, and each other namespace is written once, in first-seen
        /// order.
        /// </summary>
        private static void WriteUsingForEntityListDeclarationNodes( TextWriter cSharpOutput, List<EntityListDeclarationNode> entityListDeclarationNodes, string entityNamespace ) {
            List<string> namespaces = new List<string> {
                entityNamespace
            };

            foreach ( EntityListDeclarationNode node in entityListDeclarationNodes ) {
                if ( !namespaces.Contains( node.UsesStatement.QualifiedName.Namespace ) ) {
                    cSharpOutput.WriteLine( "using {0}.Repository;", node.UsesStatement.QualifiedName.Namespace );
                    namespaces.Add( node.UsesStatement.QualifiedName.Namespace );
                }
            }

            cSharpOutput.WriteLine();
        }

        /// <summary>
        /// Writes a type alias per filtered uses statement, as "using &lt;Name&gt; =
        /// &lt;ModelSpecificQualifiedName&gt;;", indented with one tab because it sits inside the
        /// namespace block. Duplicates are detected by the full target, so the same target aliased
        /// twice is written once.
        /// </summary>
        private static void WriteInternalUsingSection( TextWriter cSharpOutput, IEnumerable<UsesStatement> usesStatements ) {
            List<string> namespaces = new List<string>();
            foreach ( UsesStatement usesStatement in usesStatements ) {
                if ( !namespaces.Contains( usesStatement.QualifiedName.ModelSpecificQualifiedName ) ) {
                    cSharpOutput.WriteLine( "\tusing {0} = {1};", usesStatement.QualifiedName.Name, usesStatement.QualifiedName.ModelSpecificQualifiedName );
                    namespaces.Add( usesStatement.QualifiedName.ModelSpecificQualifiedName );
                }
            }

            // The blank line is written even when no alias was emitted.
            cSharpOutput.WriteLine();
        }

        /// <summary>
        /// Generated history classes always live in the entity namespace's Model sub-namespace,
        /// e.g. namespace Shop.Sales.Model for entity namespace Shop.Sales.
        /// </summary>
        private static void WriteNamespace( TextWriter cSharpOutput, string entityNamespace ) {
            cSharpOutput.WriteLine( "namespace {0}.Model {{", entityNamespace );
        }

        /// <summary>
        /// Emits the class header at one tab past the given context, naming the class
        /// &lt;Name&gt;History and deriving it from EntityHistory.
        /// </summary>
        private static void WriteClassDeclaration( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode ) {
            var sourceCodeContextIndented = sourceCodeContext.CreateCopy();
            sourceCodeContextIndented.IncreaseTab();

            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "public class {0}History : EntityHistory {{", entityDeclarationNode.EntityQualifiedNameNode.Name );
        }

        /// <summary>
        /// Emits an empty-bodied public constructor on one line, so an instance can be built
        /// without an entity.
        /// </summary>
        private static void WriteParameterlessConstructor( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, string entityName ) {
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public {0}History() {{}}", entityName );
            cSharpOutput.WriteLine();
        }

        /// <summary>
        /// Emits a constructor that snapshots an entity into a history row. The parameter is the
        /// camel-cased entity name, the entity's id property (NameOfIdProperty) goes to Id, derived
        /// entities also copy ObjectId, then plain and child reference values are copied one by
        /// one.
        /// </summary>
        private static void WritePrimaryConstructor( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode ) {
            var sourceCodeContextIndented = sourceCodeContext.CreateCopy();

            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "public {0}History( {0} {1} ) {{", entityDeclarationNode.EntityQualifiedNameNode.Name, entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase() );
            sourceCodeContextIndented.IncreaseTab();

            // For entity Invoice with NameOfIdProperty InvoiceId this writes "Id =
            // invoice.InvoiceId;".
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "Id = {1}.{0};", entityDeclarationNode.NameOfIdProperty, entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase() );

            if ( entityDeclarationNode.IsADerivedEntity ) {
                cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "ObjectId = {0}.ObjectId;", entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase() );
            }

            // Values copy by identical name, e.g. a Total variable gives "Total = invoice.Total;".
            foreach ( VariableDeclarationNode variableDeclaration in entityDeclarationNode.EntityDeclarationBodyNode.NonReferencedVariableDeclarationNodes ) {
                cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "{0} = {1}.{0};", variableDeclaration.VariableName, entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase() );
            }

            // References are stored as ids, not objects: a reference to the parent copies the
            // property named by NameOfParentId, any other reference named Customer copies
            // "CustomerId = invoice.CustomerId;".
            foreach ( VariableDeclarationNode variableDeclaration in entityDeclarationNode.EntityDeclarationBodyNode.ChildReferenceVariableDeclarationNodes ) {
                if ( variableDeclaration.IsReferenceToTheParentEntity ) {
                    cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "{0} = {1}.{0};", variableDeclaration.NameOfParentId, entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase() );
                } else {
                    cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "{0}Id = {1}.{0}Id;", variableDeclaration.VariableName, entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase() );
                }
            }

            // Returns to the signature's level so the closing brace lines up with the constructor
            // line.
            sourceCodeContextIndented.DecreaseTab();

            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "}" );
            cSharpOutput.WriteLine();
        }

        /// <summary>
        /// Emits one auto-property per filtered variable. A reference to the parent becomes a
        /// property named by NameOfParentId; cloneable data types are left to WriteNullableSupport;
        /// ObjectId is skipped here, yet the generated code still assigns and reads ObjectId, so it
        /// has to be declared outside this list.
        /// </summary>
        private static void WriteClassProperties( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, IEnumerable<VariableDeclarationNode> filteredVariableDeclarationNodes ) {
            foreach ( VariableDeclarationNode variableDeclaration in filteredVariableDeclarationNodes ) {
                if ( variableDeclaration.IsReferenceToTheParentEntity ) {
                    cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public {0} {1} {{ get; set; }}", variableDeclaration.CSharpDataType, variableDeclaration.NameOfParentId );
                } else if ( !variableDeclaration.IsCloneableDataType && variableDeclaration.VariableName != "ObjectId" ) {
                    cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public {0} {1} {{ get; set; }}", variableDeclaration.CSharpDataType, variableDeclaration.PropertyName );
                }
            }

            cSharpOutput.WriteLine();
        }

        /// <summary>
        /// Clone-capable properties are generated by PropertyCloneSupportWriter, and only when at
        /// least one cloneable variable exists, so entities without any add nothing here.
        /// </summary>
        private static void WriteNullableSupport( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, EntityDeclarationBodyNode entityDeclarationBodyNode ) {
            if ( entityDeclarationBodyNode.CloneableDataTypeVariableDeclarationNodes.Any() ) {
                cSharpOutput.Write( PropertyCloneSupportWriter.GenerateSource( sourceCodeContext, entityDeclarationBodyNode.CloneableDataTypeVariableDeclarationNodes ) );
            }
        }

        /// <summary>
        /// Emits LoadVersion(id, version). A zero in either argument returns null without querying,
        /// e.g. LoadVersion(5, 0) is null; otherwise LINQ Single returns the one row with that id
        /// and version and throws if there is none or more than one.
        /// </summary>
        private static void WriteLoadVersionMethod( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode ) {
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public static {0}History LoadVersion( int id, int version ) {{", entityDeclarationNode.EntityQualifiedNameNode.Name );

            var sourceCodeContextIndented = sourceCodeContext.CreateCopy();
            sourceCodeContextIndented.IncreaseTab();

            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "if ( id == 0 || version == 0 ) {" );

            sourceCodeContextIndented.IncreaseTab();

            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "return null;" );

            sourceCodeContextIndented.DecreaseTab();

            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "}" );
            // The lambda parameter reuses the camel-cased entity name plus History, e.g.
            // invoiceHistory.
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "return QueryAll().Single( {0}History => {0}History.Id == id &&  {0}History.Version == version );", entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase() );

            sourceCodeContextIndented.DecreaseTab();

            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "}" );

            cSharpOutput.WriteLine();
        }

        /// <summary>
        /// Emits QueryAll, which hands back &lt;Name&gt;HistoryRepository.QueryAll(); every
        /// generated lookup in this class starts from it.
        /// </summary>
        private static void WriteQueryAllMethod( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, string entityName ) {
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public static IQueryable<{0}History> QueryAll() {{", entityName );

            var sourceCodeContextIndented = sourceCodeContext.CreateCopy();

            sourceCodeContextIndented.IncreaseTab();

            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "return {0}HistoryRepository.QueryAll();", entityName );

            sourceCodeContextIndented.DecreaseTab();

            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "}" );
            cSharpOutput.WriteLine();
        }

        /// <summary>
        /// Emits QueryAllIds(exectuionEndTime, &lt;parentId&gt;), with the second parameter named
        /// after the camel-cased NameOfParentId. Indirect derived child lists forward to the
        /// history class of the base child list resolved by DerivedEntityDetail, others forward to
        /// their own repository.
        /// </summary>
        private static void WriteQueryAllIdsMethod( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode ) {
            var sourceCodeContextIndented = sourceCodeContext.CreateCopy();

            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "public static List<int> QueryAllIds( DateTime exectuionEndTime, int {0} ) {{", entityDeclarationNode.NameOfParentId.ToCamelCase() );

            if ( entityDeclarationNode.IsIndirectDerivedChildList ) {
                sourceCodeContextIndented.IncreaseTab();
                // The base child list is looked up from the ascendant names and the parent
                // entity's name, so the call is answered by the class that owns the stored rows.
                ChildEntityListDeclarationNode childEntityBase = DerivedEntityDetail.GetBaseDeclarationNodeForChildList( entityDeclarationNode.FullyQualifiedAscendantNames, entityDeclarationNode.ParentEntityQualifiedName.Name );
                cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "return {0}History.QueryAllIds( exectuionEndTime, {1} );", childEntityBase.EntityQualifiedNameNode.ModelSpecificQualifiedName, entityDeclarationNode.NameOfParentId.ToCamelCase() );
            } else {
                sourceCodeContextIndented.IncreaseTab();
                cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "return {0}HistoryRepository.QueryAllIds( exectuionEndTime, {1} );", entityDeclarationNode.EntityQualifiedNameNode.Name, entityDeclarationNode.NameOfParentId.ToCamelCase() );
            }

            // Both branches raised the tab once, so this single decrease brings the closing brace
            // back to the signature level.
            sourceCodeContextIndented.DecreaseTab();

            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "}" );
            cSharpOutput.WriteLine();
        }

        /// <summary>
        /// Emits LoadAllAsOfBeforeEvent: returns null when the event registration has no
        /// ExecutionStartTime, otherwise loads every object the repository reports as impacted by
        /// that event, each as it stood at the start time.
        /// </summary>
        private static void WriteLoadAllAsOfBeforeEventMethod( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, string entityName ) {
            var sourceCodeContextIndented = sourceCodeContext.CreateCopy();
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "public static List<{0}> LoadAllAsOfBeforeEvent( int eventRegistrationId ) {{", entityName );

            sourceCodeContextIndented.IncreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "var eventRegistration = EventRegistration.Load( eventRegistrationId );" );
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "if( eventRegistration.ExecutionStartTime == null ) {" );

            sourceCodeContextIndented.IncreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "return null;" );
            sourceCodeContextIndented.DecreaseTab();

            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "}" );
            // Clone tracking is switched off while the historic versions are built and switched on
            // again before returning the list.
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "CloneManager.DisableCloneTracking();" );
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "var objectIds = {0}HistoryRepository.GetImpactedObjectIds( eventRegistrationId );", entityName );
            // GetValueOrDefault is safe to call here because the null case already returned above.
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "var {0}s = LoadHistoricVersions( eventRegistration.ExecutionStartTime.GetValueOrDefault(), objectIds );", entityName.ToCamelCase() );
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "CloneManager.EnableCloneTracking();" );
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "return {0}s;", entityName.ToCamelCase() );
            sourceCodeContextIndented.DecreaseTab();

            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "}" );

            cSharpOutput.WriteLine();
        }

        /// <summary>
        /// Emits LoadAllAsOfAfterEvent, the counterpart of the "before" loader that reads
        /// ExecutionEndTime instead of ExecutionStartTime and returns null when the event has not
        /// finished.
        /// </summary>
        private static void WriteLoadAllAsOfAfterEventMethod( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, string entityName ) {
            var sourceCodeContextIndented = sourceCodeContext.CreateCopy();
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "public static List<{0}> LoadAllAsOfAfterEvent( int eventRegistrationId ) {{", entityName );

            sourceCodeContextIndented.IncreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "var eventRegistration = EventRegistration.Load( eventRegistrationId );" );
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "if( eventRegistration.ExecutionEndTime == null ) {" );

            sourceCodeContextIndented.IncreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "return null;" );
            sourceCodeContextIndented.DecreaseTab();

            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "}" );
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "CloneManager.DisableCloneTracking();" );
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "var objectIds = {0}HistoryRepository.GetImpactedObjectIds( eventRegistrationId );", entityName );
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "var {0}s = LoadHistoricVersions( eventRegistration.ExecutionEndTime.GetValueOrDefault(), objectIds );", entityName.ToCamelCase() );
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "CloneManager.EnableCloneTracking();" );
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "return {0}s;", entityName.ToCamelCase() );
            sourceCodeContextIndented.DecreaseTab();

            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "}" );

            cSharpOutput.WriteLine();
        }

        /// <summary>
        /// Appends the lazy loading members from LazyLoadingHistorySupportWriter followed by a
        /// blank line.
        /// </summary>
        private static void WriteLazyLoadingSupport( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode ) {
            if ( entityDeclarationNode != null ) {
                cSharpOutput.Write( LazyLoadingHistorySupportWriter.GenerateSource( sourceCodeContext, entityDeclarationNode ) );
                cSharpOutput.WriteLine();
            }
        }

        /// <summary>
        /// Emits an internal PrepareForStore that passes this row and the event registration to
        /// &lt;Name&gt;HistoryRepository.PrepareForStore.
        /// </summary>
        private static void WritePrepareForStoreMethod( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, string entityName ) {
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "internal void PrepareForStore( EventRegistration eventRegistration ) {" );

            var sourceCodeContextIndented = sourceCodeContext.CreateCopy();

            sourceCodeContextIndented.IncreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "{0}HistoryRepository.PrepareForStore( this, eventRegistration );", entityName );
            sourceCodeContextIndented.DecreaseTab();

            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "}" );

            cSharpOutput.WriteLine();
        }

        /// <summary>
        /// Emits two LoadHistoricVersion overloads returning the entity as of executionEndTime.
        /// With derived entities, the id overload switches on the repository's GetTypeName(id) code
        /// so each derived type loads through its own history class, and the default case loads
        /// this type. The objectId overload maps to an id first.
        /// </summary>
        private static void WriteLoadHistoricVersionMethods( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode ) {
            var sourceCodeContextIndented = sourceCodeContext.CreateCopy();

            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "public static {0} LoadHistoricVersion( DateTime executionEndTime, int id ) {{", entityDeclarationNode.EntityQualifiedNameNode.Name );

            sourceCodeContextIndented.IncreaseTab();

            if ( entityDeclarationNode.EntityDeclarationBodyNode.DerivedEntityDeclarationNodes.Any() ) {
                cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "switch ( {0}HistoryRepository.GetTypeName( id ) ) {{", entityDeclarationNode.EntityQualifiedNameNode.Name );

                sourceCodeContextIndented.IncreaseTab();

                // Case numbers start at 1 and pass by reference, so the recursive helper keeps
                // counting through nested derived levels: base Vehicle with derived Car (itself
                // with SportsCar) and Truck gives Car 1, SportsCar 2, Truck 3. The generated
                // switch expects GetTypeName to return these same numbers.
                int typeIndex = 1;

                WriteLoadHistoricVersionSwitchStatement( cSharpOutput, sourceCodeContextIndented, entityDeclarationNode, ref typeIndex );

                cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "default:" );

                sourceCodeContextIndented.IncreaseTab();

                // Default case: the row is found by the three-argument LoadHistoricVersion on this
                // type's QueryAll and turned into an entity stamped with executionEndTime.
                cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "var {0}History = LoadHistoricVersion( id, QueryAll(), executionEndTime );", entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase() );
                cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "return Create{1}FromHistory( {0}History, executionEndTime );", entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase(), entityDeclarationNode.EntityQualifiedNameNode.Name );

                // Two decreases leave the default body and the switch body, so the switch's
                // closing brace sits at method-body level.
                sourceCodeContextIndented.DecreaseTab();
                sourceCodeContextIndented.DecreaseTab();

                cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "}" );
            } else {
                cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "var {0}History = LoadHistoricVersion( id, QueryAll(), executionEndTime );", entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase() );
                cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "return Create{1}FromHistory( {0}History, executionEndTime );", entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase(), entityDeclarationNode.EntityQualifiedNameNode.Name );
            }

            // Back to the signature level for the method's closing brace and for the next
            // overload.
            sourceCodeContextIndented.DecreaseTab();

            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "}" );
            cSharpOutput.WriteLine();

            // The objectId overload first resolves the numeric id with GetInstanceId, so it
            // inherits that method's behaviour when no row matches.
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "public static {0} LoadHistoricVersion( DateTime executionEndTime, string objectId ) {{", entityDeclarationNode.EntityQualifiedNameNode.Name );

            sourceCodeContextIndented.IncreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "return LoadHistoricVersion( executionEndTime, GetInstanceId( objectId ) );" );
            sourceCodeContextIndented.DecreaseTab();

            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "}" );
            cSharpOutput.WriteLine();
        }

        /// <summary>
        /// Emits two LoadHistoricVersions overloads. For ViewAuthorization,
        /// ViewBehaviorAuthorization and ViewElementAuthorization the id-list form loads all rows
        /// in one call and converts them; for any other entity it loads ids one at a time. The
        /// objectId-list overload is the same for every entity.
        /// </summary>
        private static void WriteLoadHistoricVersionsMethods( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode ) {
            var sourceCodeContextIndented = sourceCodeContext.CreateCopy();

            if ( entityDeclarationNode.EntityQualifiedNameNode.Name == "ViewAuthorization" || entityDeclarationNode.EntityQualifiedNameNode.Name == "ViewBehaviorAuthorization" || entityDeclarationNode.EntityQualifiedNameNode.Name == "ViewElementAuthorization" ) {
                cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "public static List<{0}> LoadHistoricVersions( DateTime executionEndTime, List<int> ids ) {{", entityDeclarationNode.EntityQualifiedNameNode.Name );

                sourceCodeContextIndented.IncreaseTab();

                if ( entityDeclarationNode.EntityDeclarationBodyNode.DerivedEntityDeclarationNodes.Any() ) {
                    // The type code of the first id selects the case for the whole list, so every
                    // id is assumed to be of that type; an empty ids list makes First throw.
                    cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "switch ( {0}HistoryRepository.GetTypeName( ids.First() ) ) {{", entityDeclarationNode.EntityQualifiedNameNode.Name );

                    sourceCodeContextIndented.IncreaseTab();

                    // Starts at 1 exactly as in the singular switch, so both switches number the
                    // derived types the same way.
                    int typeIndex = 1;

                    WriteLoadHistoricVersionsSwitchStatement( cSharpOutput, sourceCodeContextIndented, entityDeclarationNode, ref typeIndex, entityDeclarationNode.EntityQualifiedNameNode.Name );

                    cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "default:" );

                    sourceCodeContextIndented.IncreaseTab();

                    // The batched path fetches all requested rows with one LoadHistoricVersions
                    // call on QueryAll, then builds each entity with executionEndTime.
                    cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "var {0}Histories = LoadHistoricVersions( ids, QueryAll(), executionEndTime );", entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase() );
                    cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "return {0}Histories.Select( {0}History => Create{1}FromHistory( {0}History, executionEndTime ) ).ToList();", entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase(), entityDeclarationNode.EntityQualifiedNameNode.Name );

                    sourceCodeContextIndented.DecreaseTab();
                    sourceCodeContextIndented.DecreaseTab();

                    cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "}" );
                } else {
                    cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "var {0}Histories = LoadHistoricVersions( ids, QueryAll(), executionEndTime );", entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase() );
                    cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "return {0}Histories.Select( {0}History => Create{1}FromHistory( {0}History, executionEndTime ) ).ToList();", entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase(), entityDeclarationNode.EntityQualifiedNameNode.Name );
                }

                sourceCodeContextIndented.DecreaseTab();

                cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "}" );
                cSharpOutput.WriteLine();
            } else {
                cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "public static List<{0}> LoadHistoricVersions( DateTime executionEndTime, List<int> ids ) {{", entityDeclarationNode.EntityQualifiedNameNode.Name );

                sourceCodeContextIndented.IncreaseTab();
                // Ids whose lookup returns null are dropped, so the result can be shorter than the
                // input list.
                cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "return ids.Select( id => LoadHistoricVersion( executionEndTime, id ) ).Where( {0} => {0} != null ).ToList();", entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase() );
                sourceCodeContextIndented.DecreaseTab();

                cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "}" );
                cSharpOutput.WriteLine();
            }

            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "public static List<{0}> LoadHistoricVersions( DateTime executionEndTime, List<string> objectIds ) {{", entityDeclarationNode.EntityQualifiedNameNode.Name );

            sourceCodeContextIndented.IncreaseTab();
            // Same filtering per objectId, so unmatched entries shrink the list rather than adding
            // nulls.
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "return objectIds.Select( objectId => LoadHistoricVersion( executionEndTime, objectId ) ).Where( {0} => {0} != null ).ToList();", entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase() );
            sourceCodeContextIndented.DecreaseTab();

            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "}" );
            cSharpOutput.WriteLine();
        }

        /// <summary>
        /// Writes one case per derived entity, recursing depth-first into that entity's own derived
        /// entities. Each case returns from the derived type's history class, and nested cases come
        /// out at the same indentation as their siblings because the copy is lowered again before
        /// recursing.
        /// </summary>
        private static void WriteLoadHistoricVersionSwitchStatement( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode, ref int count ) {
            var sourceCodeContextIndented = sourceCodeContext.CreateCopy();

            foreach ( DerivedEntityDeclarationNode childEntityDeclaration in entityDeclarationNode.EntityDeclarationBodyNode.DerivedEntityDeclarationNodes ) {
                cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "case {0}:", count );

                sourceCodeContextIndented.IncreaseTab();

                cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "return {0}History.LoadHistoricVersion( executionEndTime, id );", childEntityDeclaration.EntityQualifiedNameNode.ModelSpecificQualifiedName );

                sourceCodeContextIndented.DecreaseTab();

                // Incremented before recursing, so a derived type gets its number ahead of all of
                // its own descendants.
                count++;

                WriteLoadHistoricVersionSwitchStatement( cSharpOutput, sourceCodeContextIndented, childEntityDeclaration, ref count );
            }
        }

        /// <summary>
        /// Plural counterpart of the case writer above, with the same numbering and depth-first
        /// order. Each case converts the derived list with ConvertAll and a cast to baseEntityName,
        /// because List&lt;Derived&gt; cannot be returned as List&lt;Base&gt; directly.
        /// </summary>
        private static void WriteLoadHistoricVersionsSwitchStatement( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode, ref int count, string baseEntityName ) {
            var sourceCodeContextIndented = sourceCodeContext.CreateCopy();

            foreach ( DerivedEntityDeclarationNode childEntityDeclaration in entityDeclarationNode.EntityDeclarationBodyNode.DerivedEntityDeclarationNodes ) {
                cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "case {0}:", count );

                sourceCodeContextIndented.IncreaseTab();

                cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "return {0}History.LoadHistoricVersions( executionEndTime, ids ).ConvertAll( listItem => ( {1} )listItem );", childEntityDeclaration.EntityQualifiedNameNode.ModelSpecificQualifiedName, baseEntityName );

                sourceCodeContextIndented.DecreaseTab();

                count++;

                WriteLoadHistoricVersionsSwitchStatement( cSharpOutput, sourceCodeContextIndented, childEntityDeclaration, ref count, baseEntityName );
            }
        }

        /// <summary>
        /// Emits Create&lt;Name&gt;FromHistory, which rebuilds an entity from one history row. A
        /// null row gives null; otherwise each ascendant's history row with the same Id and Version
        /// is loaded, an entity is built with an object initializer from those rows, original
        /// attributes are captured while queries are blocked, and a clone is returned.
        /// </summary>
        private static void WriteCreateFromHistoryMethod( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode ) {
            var sourceCodeContextIndented = sourceCodeContext.CreateCopy();

            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "public static {0} Create{0}FromHistory( {0}History {1}History ) {{", entityDeclarationNode.EntityQualifiedNameNode.Name, entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase() );

            sourceCodeContextIndented.IncreaseTab();

            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "if ( {0}History == null ) {{", entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase() );

            sourceCodeContextIndented.IncreaseTab();

            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "return null;" );

            sourceCodeContextIndented.DecreaseTab();

            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "}" );
            cSharpOutput.WriteLine();

            // One local per ascendant, named <ascendant>History, so the initializer below can read
            // each value from the row of the level that declares it.
            foreach ( QualifiedName ascendantName in entityDeclarationNode.FullyQualifiedAscendantNames ) {
                cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "var {0}History = {1}History.LoadVersion( {2}History.Id, {2}History.Version );", ascendantName.Name.ToCamelCase(), ascendantName.ModelSpecificQualifiedName, entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase() );
            }

            // The entity is created with the true constructor argument and then filled through the
            // object initializer that follows.
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "var {0} = new {1}( true ) {{", entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase(), entityDeclarationNode.EntityQualifiedNameNode.Name );

            sourceCodeContextIndented.IncreaseTab();

            // Variables arrive grouped by ascendant; the key gives the row to read from, e.g. a
            // key ending in .Vehicle reads from vehicleHistory.
            foreach ( KeyValuePair<string, List<VariableDeclarationNode>> ascendantVariableHistory in entityDeclarationNode.AscendantVariableDeclarationNodeListCollection ) {
                string ascendantName = ExtractEntityNameFromKey( ascendantVariableHistory.Key );

                // Child list and child entity references are not set from the row at all.
                foreach ( VariableDeclarationNode variableDeclaration in ascendantVariableHistory.Value.Where( variableDeclaration => !variableDeclaration.IsAChildListReference && !variableDeclaration.IsAChildEntityReference ) ) {
                    // Parent references are tested before general entity references. A child
                    // entity takes its parent id from the row's Id, a child list entry from the
                    // row's own parent id property, references (including EventRegistration and
                    // derived child references) copy <Var>Id, and everything else copies by name.
                    if ( variableDeclaration.IsReferenceToTheParentEntity && entityDeclarationNode.IsAChildEntity ) {
                        cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "{0} = {1}History.Id,", variableDeclaration.NameOfParentId, ascendantName.ToCamelCase() );
                    } else if ( variableDeclaration.IsReferenceToTheParentEntity && entityDeclarationNode.IsAChildEntityList ) {
                        cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "{0} = {1}History.{0},", variableDeclaration.NameOfParentId, ascendantName.ToCamelCase() );
                    } else if ( variableDeclaration.IsAnEntityReference || variableDeclaration.VariableName == "EventRegistration" || variableDeclaration.IsADerivedChildEntityReference ) {
                        cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "{0}Id = {1}History.{0}Id,", variableDeclaration.VariableName, ascendantName.ToCamelCase() );
                    } else {
                        cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "{0} = {1}History.{0},", variableDeclaration.VariableName, ascendantName.ToCamelCase() );
                    }
                }
            }

            // Only child entities get HasBeenDeleted, true when the history row's Operation is
            // "Delete".
            if ( entityDeclarationNode is ChildEntityDeclarationNode ) {
                cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "HasBeenDeleted = {0}History.Operation == \"Delete\",", entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase() );
            }

            // Marks the rebuilt entity as a loaded, unchanged historic instance.
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "InHistoryMode = true," );
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "InMemoryState = InMemoryState.Unchanged," );
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "HasBeenLoaded = true" );

            sourceCodeContextIndented.DecreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "};" );
            cSharpOutput.WriteLine();

            // Queries are blocked while CaptureOriginalAttributes runs, and the earlier
            // QueriesAllowed value is put back afterwards rather than forced to true.
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "var previousRepositoryStatus = RepositoryStatus.QueriesAllowed;" );
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "RepositoryStatus.SetToQueriesNotAllowed();" );
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "{0}.CaptureOriginalAttributes();", entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase() );
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "RepositoryStatus.QueriesAllowed = previousRepositoryStatus;" );
            cSharpOutput.WriteLine();

            // The caller receives a clone made with CloneInstance, not the instance built above.
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "return {0}.CloneInstance<{1}>();", entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase(), entityDeclarationNode.EntityQualifiedNameNode.Name );

            sourceCodeContextIndented.DecreaseTab();

            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "}" );
            cSharpOutput.WriteLine();
        }

        /// <summary>
        /// Emits the two-argument Create&lt;Name&gt;FromHistory: a null row gives null, otherwise
        /// it builds through the one-argument form and sets LoadedTime to executionEndTime.
        /// </summary>
        private static void WriteCreateFromHistoryOverloadMethod( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode ) {
            var sourceCodeContextIndented = sourceCodeContext.CreateCopy();

            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "public static {0} Create{0}FromHistory( {0}History {1}History, DateTime executionEndTime ) {{", entityDeclarationNode.EntityQualifiedNameNode.Name, entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase() );

            sourceCodeContextIndented.IncreaseTab();

            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "if ( {0}History == null ) {{", entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase() );

            sourceCodeContextIndented.IncreaseTab();

            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "return null;" );

            sourceCodeContextIndented.DecreaseTab();

            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "}" );

            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "var {0} = Create{1}FromHistory( {0}History );", entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase(), entityDeclarationNode.EntityQualifiedNameNode.Name );
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "{0}.LoadedTime = executionEndTime;", entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase() );
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "return {0};", entityDeclarationNode.EntityQualifiedNameNode.Name.ToCamelCase() );

            sourceCodeContextIndented.DecreaseTab();

            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "}" );
            cSharpOutput.WriteLine();
        }

        /// <summary>
        /// Takes the last dotted segment of a key with all brackets removed: "[Shop.Model.Vehicle]"
        /// gives "Vehicle". With no dot, LastIndexOf returns -1 and the whole bracket-free key is
        /// returned.
        /// </summary>
        private static string ExtractEntityNameFromKey( string key ) {
            string value = key.Replace( "[", string.Empty ).Replace( "]", string.Empty );
            int startIndex = value.LastIndexOf( ".", System.StringComparison.Ordinal );
            return value.Substring( startIndex + 1 );
        }

        /// <summary>
        /// Emits GetInstanceId, which maps an objectId to the Id of the first history row carrying
        /// it; LINQ First throws when no row matches.
        /// </summary>
        private static void WriteGetInstanceIdMethod( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext ) {
            var sourceCodeContextIndented = sourceCodeContext.CreateCopy();
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "public static int GetInstanceId( string objectId ) {" );

            sourceCodeContextIndented.IncreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "return QueryAll().First( history => history.ObjectId == objectId ).Id;" );
            sourceCodeContextIndented.DecreaseTab();

            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "}" );

            cSharpOutput.WriteLine();
        }

        /// <summary>
        /// Emits Load&lt;Name&gt;Histories(id), which turns every history row of that id into an
        /// entity through the one-argument Create&lt;Name&gt;FromHistory, so these entities get no
        /// LoadedTime.
        /// </summary>
        private static void WriteLoadHistoriesMethod( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, string entityName ) {
            var sourceCodeContextIndented = sourceCodeContext.CreateCopy();
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "public static List<{0}> Load{0}Histories( int id ) {{", entityName );

            sourceCodeContextIndented.IncreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "return QueryAll().Where( history => history.Id == id ).Select( Create{0}FromHistory ).ToList();", entityName );
            sourceCodeContextIndented.DecreaseTab();

            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "}" );
            cSharpOutput.WriteLine();
        }

        /// <summary>
        /// Emits GetNexVersion(id, eventRegistrationId). Only when both are 0 does it return 1;
        /// otherwise Single finds the row for that id and event registration and adds one, so a row
        /// at version 3 gives 4, and no match or several matches throw.
        /// </summary>
        private static void WriteGetNextVersionMethod( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, string entityName ) {
            var sourceCodeContextIndented = sourceCodeContext.CreateCopy();
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "public static int GetNexVersion( int id, int eventRegistrationId ) {" );

            sourceCodeContextIndented.IncreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "if ( id == 0 && eventRegistrationId == 0 ) {" );

            sourceCodeContextIndented.IncreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "return 1;" );
            sourceCodeContextIndented.DecreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "}" );

            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "return QueryAll().Single( {0}History => {0}History.Id == id && {0}History.EventRegistrationId == eventRegistrationId ).Version + 1;", entityName.ToCamelCase() );
            sourceCodeContextIndented.DecreaseTab();

            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "}" );
            cSharpOutput.WriteLine();
        }

        /// <summary>
        /// Emits LoadEventRegistrations, which takes the event registration ids that
        /// &lt;Name&gt;EventRegistrationHistory.FindHistoricEntries returns for the id and time,
        /// and loads each through EventRegistration.Load.
        /// </summary>
        private static void WriteLoadEventRegistrationsMethod( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, string entityName ) {
            var sourceCodeContextIndented = sourceCodeContext.CreateCopy();
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "public static List<EventRegistration> LoadEventRegistrations( int id, DateTime executionEndTime ) {" );

            sourceCodeContextIndented.IncreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "var eventRegistrationIds = {0}EventRegistrationHistory.FindHistoricEntries( id, executionEndTime );", entityName );
            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "return eventRegistrationIds.Select( EventRegistration.Load ).ToList();" );
            sourceCodeContextIndented.DecreaseTab();

            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "}" );
            cSharpOutput.WriteLine();
        }

        /// <summary>
        /// Child history members are appended for every entity; any decision about whether they
        /// apply is left to ChildHistorySupportWriter.
        /// </summary>
        private static void WriteChildHistorySupport( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode ) {
            cSharpOutput.Write( ChildHistorySupportWriter.GenerateSource( sourceCodeContext, entityDeclarationNode ) );
        }

        /// <summary>
        /// Closes the class at one tab past the base context, the same level used for the class
        /// header.
        /// </summary>
        private static void WriteClassClosingBrace( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext ) {
            var sourceCodeContextIndented = sourceCodeContext.CreateCopy();
            sourceCodeContextIndented.IncreaseTab();

            cSharpOutput.WriteLine( "".PadLeft( sourceCodeContextIndented.CurrentIndentationAmount ) + "}" );
        }

        /// <summary>
        /// The namespace brace is written at column zero to match the namespace line.
        /// </summary>
        private static void WriteNamespaceClosingBrace( TextWriter cSharpOutput ) {
            cSharpOutput.WriteLine( "}" );
        }

    }
}
