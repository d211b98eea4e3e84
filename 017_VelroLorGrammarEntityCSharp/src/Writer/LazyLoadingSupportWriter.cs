/*
 * Turns one parsed entity declaration into C# source text for the lazy-loading part of a generated
 * entity class. It writes backing fields, properties whose getters load referenced entities and
 * lists on first use, and private Load methods that read current or historic data. It also writes
 * queryable views, event-registration properties, and add, merge, replace, remove and add-range
 * helpers for lists. GenerateSource creates a StringWriter, and WriteLazyLoadingSupport calls the
 * other writers in a fixed order, which is the order the members appear in the output. Each
 * emitted line is padded with spaces from SourceCodeContext.CurrentIndentationAmount, and nested
 * blocks are indented through IncreaseTab and DecreaseTab on a copy made by CreateCopy.
 */
using System.Collections.Generic;
using System.Linq;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Entity.Node;
using System.IO;
using VelroLor.Grammar.Common.Extensions;

namespace VelroLor.Grammar.Entity.CSharp.Writer {
	/// <summary>
	/// Has only static members and no fields; every writer sends its output to the TextWriter it is
	/// given. Many generated members call each other by name: a list setter calls Replace, Replace
	/// calls Remove and MergeRange, and a getter calls Load. The naming patterns in the format
	/// strings below must therefore stay in step across writers.
	/// </summary>
	public class LazyLoadingSupportWriter {

		/// <summary>
		/// Returns class-member code as a string, padded for the indentation that sourceCodeContext
		/// reports, so the caller must place it inside a class body at that depth. An entity with
		/// no references, lists, files or secured texts still yields the region directives. A
		/// non-derived entity also still gets the two event-registration properties, because those
		/// are written regardless of the node lists.
		/// </summary>
		public static string GenerateSource( SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode ) {
			StringWriter cSharpOutput = new StringWriter();

			WriteLazyLoadingSupport( cSharpOutput, sourceCodeContext, entityDeclarationNode);

			return cSharpOutput.ToString();
		}

		/// <summary>
		/// The region wraps fields, properties, Load methods and queryable views, and the list
		/// helper methods follow WriteCloseRegion in regions of their own. Generated getters use
		/// the CanBeReloaded and isLoading fields, call Load methods, and the setters call Replace
		/// methods. Each group for one list is therefore driven from the same node list:
		/// ChildEntityListVariableDeclarationNodes feeds every child-list writer, and
		/// EntityListDeclarationNodes feeds every entity-list writer.
		/// </summary>
		private static void WriteLazyLoadingSupport( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode ) {
			List<VariableDeclarationNode> childEntityListVariableDeclarationNodes = entityDeclarationNode.EntityDeclarationBodyNode.ChildEntityListVariableDeclarationNodes;
			List<VariableDeclarationNode> referencedEntityVariableDeclarationNodes = entityDeclarationNode.EntityDeclarationBodyNode.ReferencedEntityVariableDeclarationNodes;
			// The third list comes from ChildEntityListEnumSupportNodes and feeds both the
			// dictionary fields and the Collection properties written further down.
			List<VariableDeclarationNode> propertySupportVariableDeclarationNodes = entityDeclarationNode.EntityDeclarationBodyNode.ChildEntityListEnumSupportNodes;

			WriteOpenRegion( cSharpOutput, sourceCodeContext );
			WriteInternalMembersForReferencedEntities( cSharpOutput, sourceCodeContext, referencedEntityVariableDeclarationNodes );
			WriteInternalMembersForChildEntityListReferences( cSharpOutput, sourceCodeContext, childEntityListVariableDeclarationNodes );
			WriteInternalMembersForChildEntityListEnumSupport( cSharpOutput, sourceCodeContext, propertySupportVariableDeclarationNodes );
			WriteInternalMembersForEntityListReferences( cSharpOutput, sourceCodeContext, entityDeclarationNode.EntityDeclarationBodyNode.EntityListDeclarationNodes );
			// The entity name and internal id name are passed so that the generated file getter
			// can ask the entity's History class for the next version number of this row.
			WriteALDENORFileProperties( cSharpOutput, sourceCodeContext, entityDeclarationNode.EntityQualifiedNameNode.Name, entityDeclarationNode.EntityDeclarationBodyNode.InternalNameOfIdProperty, entityDeclarationNode.EntityDeclarationBodyNode.ALDENORFileDeclarationNodes );
			WriteSecuredTextProperties(cSharpOutput, sourceCodeContext, entityDeclarationNode.EntityDeclarationBodyNode.SecuredTextDeclarationNodes);
			WritePropertiesForReferencedEntities( cSharpOutput, sourceCodeContext, entityDeclarationNode );
			WriteLoadPropertyMethodsForReferencedEntities( cSharpOutput, sourceCodeContext, entityDeclarationNode );
			WritePropertiesForChildEntityListReferences( cSharpOutput, sourceCodeContext, entityDeclarationNode );
			WriteLoadPropertyMethodsForChildListReferences( cSharpOutput, sourceCodeContext, entityDeclarationNode );
			WritePropertiesForChildEntityListEnumSupport( cSharpOutput, sourceCodeContext, propertySupportVariableDeclarationNodes );
			WritePropertiesForEntityListReferences( cSharpOutput, sourceCodeContext, entityDeclarationNode );
			WriteLoadPropertyMethodsForEntityListReferences( cSharpOutput, sourceCodeContext, entityDeclarationNode);
			// IsADerivedChild and BaseHasImplementedParentReference decide which key expression
			// the generated child-list view uses to filter by this entity.
			WriteQueryablePropertiesForChildEntityListReferences( cSharpOutput, sourceCodeContext, childEntityListVariableDeclarationNodes, entityDeclarationNode.EntityDeclarationBodyNode.InternalNameOfIdProperty, entityDeclarationNode.IsADerivedChild, entityDeclarationNode.BaseHasImplementedParentReference );
			WriteQueryablePropertiesForEntityListReferences( cSharpOutput, sourceCodeContext, entityDeclarationNode, entityDeclarationNode.EntityDeclarationBodyNode.EntityListDeclarationNodes, entityDeclarationNode.EntityDeclarationBodyNode.InternalNameOfIdProperty );
			// Event-registration members are written only for entities that are not derived. The
			// generated list property carries the override keyword, so the generated class must
			// inherit an overridable EventRegistrations for the output to compile.
			if( !entityDeclarationNode.IsADerivedEntity ) {
				// When the entity has no events, both generated getters return a new empty
				// collection and never query.
				bool hasEvents = entityDeclarationNode.HasEvents;
				WritePropertyForEventRegistrationList( cSharpOutput, sourceCodeContext, entityDeclarationNode.EntityDeclarationBodyNode.InternalNameOfIdProperty, hasEvents, entityDeclarationNode.EntityQualifiedNameNode.Name );
				WriteQueryablePropertyForEventRegistrations( cSharpOutput, sourceCodeContext, entityDeclarationNode.EntityDeclarationBodyNode.InternalNameOfIdProperty, hasEvents );
			}
			// Closes the lazy-loading region before the list helpers, each of which opens and
			// closes its own region only when its list is non-empty.
			WriteCloseRegion( cSharpOutput, sourceCodeContext );
			WriteAddMethodForChildEntityListReferences( cSharpOutput, sourceCodeContext, childEntityListVariableDeclarationNodes, entityDeclarationNode );
			// Entity lists get NameOfIdProperty, while the Load and queryable writers above use
			// InternalNameOfIdProperty; the generated Remove method passes this name to the
			// repository's intersection-entry factory.
			WriteAddMethodForEntityListReferences( cSharpOutput, sourceCodeContext, entityDeclarationNode.EntityDeclarationBodyNode.EntityListDeclarationNodes, entityDeclarationNode.NameOfIdProperty, entityDeclarationNode.EntityQualifiedNameNode.Name );
			WriteAddMethodForListOverrides( cSharpOutput, sourceCodeContext, entityDeclarationNode.EntityDeclarationBodyNode.ListOverrideVariableDeclarationNodes );
		}

		/// <summary>
		/// Blank lines on both sides of the directive keep it apart from the members around it;
		/// WriteCloseRegion writes the matching #endregion.
		/// </summary>
		private static void WriteOpenRegion( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext ) {
			cSharpOutput.WriteLine();
			// "".PadLeft(n) yields n spaces, so with CurrentIndentationAmount 8 the line is eight
			// spaces followed by the directive; every line in this class is built this way.
			cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "#region Lazy Loading Support" );
			cSharpOutput.WriteLine();
		}

		/// <summary>
		/// Declares one backing field per referenced entity, named with an underscore and the
		/// ToCamelCase form of the variable name. The property setters and getters written by
		/// WritePropertiesForReferencedEntities and WriteQueryShortCircuitCheck read and write
		/// these fields. An empty list writes nothing, not even the trailing blank line.
		/// </summary>
		private static void WriteInternalMembersForReferencedEntities( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, IEnumerable<VariableDeclarationNode> referencedEntityVariableDeclarationNodes ) {
			if( referencedEntityVariableDeclarationNodes.Any() ) {
				foreach( var referencedEntityVariableDeclarationNode in referencedEntityVariableDeclarationNodes ) {
					// A parent reference gets a protected field, which generated subclasses can
					// reach, and the _canOverwriteReferenceOnParent flag. The parent-reference
					// getter clears that flag the first time it hands this object back to the
					// loaded parent, so the hand-back happens once per instance.
					if( referencedEntityVariableDeclarationNode.IsReferenceToTheParentEntity ) {
						cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "protected {0} _{1};", referencedEntityVariableDeclarationNode.VariableDataTypeQualifiedNameNode.Name, referencedEntityVariableDeclarationNode.VariableName.ToCamelCase() );
						cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "private bool _canOverwriteReferenceOnParent = true;" );
					}
					else {
						cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "private {0} _{1};", referencedEntityVariableDeclarationNode.VariableDataTypeQualifiedNameNode.Name, referencedEntityVariableDeclarationNode.VariableName.ToCamelCase() );
					}
				}
				cSharpOutput.WriteLine();
			}
		}

		/// <summary>
		/// Each child list gets three fields. The list starts empty, so a getter that skips loading
		/// still returns a list. The CanBeReloaded flag starts true and is cleared by the getter's
		/// first load. The _isLoading flag is true only while that load runs, and the generated
		/// Merge method checks it. The generated Add methods only restore the flag value they
		/// found, so nothing written here sets it back to true after a load.
		/// </summary>
		private static void WriteInternalMembersForChildEntityListReferences( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, List<VariableDeclarationNode> referencedEntityListVariableDeclarationNodes ) {
			if( referencedEntityListVariableDeclarationNodes.Any() ) {
				foreach( var referencedEntityListVariableDeclarationNode in referencedEntityListVariableDeclarationNodes ) {
					cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "protected List<{0}> _{1} = new List<{0}>();", referencedEntityListVariableDeclarationNode.VariableDataTypeQualifiedNameNode.Name, referencedEntityListVariableDeclarationNode.VariableName.ToCamelCase() );
					cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "protected bool _{0}CanBeReloaded = true;", referencedEntityListVariableDeclarationNode.VariableName.ToCamelCase() );
					// The loading flag uses the variable name as written, without ToCamelCase: for
					// a list named Lines the field is _isLoadingLines, and the same spelling is
					// used in WriteListQueryShortCircuitCheck and WriteMergeChildListItemMethod.
					cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "protected bool _isLoading{0} = false;", referencedEntityListVariableDeclarationNode.VariableName );
				}
				cSharpOutput.WriteLine();
			}
		}

		/// <summary>
		/// These dictionaries start null rather than empty, because the generated Collection
		/// property treats null as not yet built and fills the dictionary on its first read.
		/// </summary>
		private static void WriteInternalMembersForChildEntityListEnumSupport( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, IEnumerable<VariableDeclarationNode> childEntityListVariableDeclarationNodes ) {
			if( childEntityListVariableDeclarationNodes.Any() ) {
				foreach( var childEntityListVariableDeclarationNode in childEntityListVariableDeclarationNodes ) {
					cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "private Dictionary<string, {0}> _{1}Collection;", childEntityListVariableDeclarationNode.VariableDataTypeQualifiedNameNode.Name, childEntityListVariableDeclarationNode.VariableName.ToCamelCase() );
				}
				cSharpOutput.WriteLine();
			}
		}

		/// <summary>
		/// Uses the same three-field pattern as child lists, taking names from ListVariableName and
		/// ListItemDataTypeNameNode. The entity-list getter fills this list by appending what Load
		/// returns, and the generated Add method clears CanBeReloaded around its call to the list
		/// property.
		/// </summary>
		private static void WriteInternalMembersForEntityListReferences( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, List<EntityListDeclarationNode> entityListDeclarationNodes ) {
			if( entityListDeclarationNodes.Any() ) {
				foreach( var entityListDeclarationNode in entityListDeclarationNodes ) {
					cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "protected List<{0}> _{1} = new List<{0}>();", entityListDeclarationNode.ListItemDataTypeNameNode.Name, entityListDeclarationNode.ListVariableName.ToCamelCase() );
					cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "protected bool _{0}CanBeReloaded = true;", entityListDeclarationNode.ListVariableName.ToCamelCase() );
					cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "protected bool _isLoading{0} = false;", entityListDeclarationNode.ListVariableName );
				}
				cSharpOutput.WriteLine();
			}
		}

		/// <summary>
		/// Writes a private field and a public property for each ALDENORFile variable. The
		/// generated getter resolves the file's NextVersionNumber lazily through the entity's
		/// History class and passes the entity's internal id and EventRegistrationId. The lookup
		/// runs only while the number is 0 and queries are allowed, and otherwise the getter
		/// returns the field unchanged.
		/// </summary>
		private static void WriteALDENORFileProperties( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, string entityName, string internalNameOfIdProperty, List<VariableDeclarationNode> aldeNorFileVariableDeclarationNodes ) {
			// Inside each iteration the copy is indented six times and outdented six times, so
			// every file property starts at the same depth as the first.
			SourceCodeContext newSourceCodeContext = sourceCodeContext.CreateCopy();
			foreach( var aldeNorFileVariableDeclarationNode in aldeNorFileVariableDeclarationNodes ) {
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "private ALDENORFile _{0};", aldeNorFileVariableDeclarationNode.VariableName.ToCamelCase() );
				// The doubled brace is needed because WriteLine with format arguments treats
				// single braces as format items. Lines written without arguments, such as the get
				// line below, use a single brace.
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "public ALDENORFile {0} {{", aldeNorFileVariableDeclarationNode.VariableName );
				newSourceCodeContext.IncreaseTab();
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "get {" );
				newSourceCodeContext.IncreaseTab();
				// Once the History lookup stores a nonzero number, later reads skip the lookup, so
				// the query runs at most until a nonzero version is found.
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "if ( _{0}.NextVersionNumber == 0 && RepositoryStatus.QueriesAllowed ) {{", aldeNorFileVariableDeclarationNode.VariableName.ToCamelCase() );
				newSourceCodeContext.IncreaseTab();
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "var nextVersion = {0}History.GetNexVersion( {1}, EventRegistrationId );", entityName, internalNameOfIdProperty );
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "_{0}.NextVersionNumber = nextVersion;", aldeNorFileVariableDeclarationNode.VariableName.ToCamelCase() );
				newSourceCodeContext.DecreaseTab();
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return _{0};", aldeNorFileVariableDeclarationNode.VariableName.ToCamelCase() );
				newSourceCodeContext.DecreaseTab();
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "set {" );
				newSourceCodeContext.IncreaseTab();
				// A null assignment is stored as an empty ALDENORFile, so the getter never
				// dereferences null.
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "if ( ReferenceEquals( value, null ) ) {" );
				newSourceCodeContext.IncreaseTab();
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "_{0} = new ALDENORFile();", aldeNorFileVariableDeclarationNode.VariableName.ToCamelCase() );
				newSourceCodeContext.DecreaseTab();
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "else {" );
				newSourceCodeContext.IncreaseTab();
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "_{0} = value;", aldeNorFileVariableDeclarationNode.VariableName.ToCamelCase() );
				newSourceCodeContext.DecreaseTab();
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
				newSourceCodeContext.DecreaseTab();
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
				newSourceCodeContext.DecreaseTab();
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
				cSharpOutput.WriteLine();
			}
		}

		/// <summary>
		/// Writes a private field and a public property for each secured text. Unlike the file
		/// property, the getter never returns the field itself: it returns the result of Clone on
		/// the field. The setter stores a new SecuredText for null and otherwise stores the result
		/// of Clone on the value, never the value.
		/// </summary>
		private static void WriteSecuredTextProperties(TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, List<VariableDeclarationNode> securedTextDeclarationNodes)
		{
			SourceCodeContext newSourceCodeContext = sourceCodeContext.CreateCopy();
			foreach (var securedTextDeclarationNode in securedTextDeclarationNodes)
			{
				cSharpOutput.WriteLine("".PadLeft(newSourceCodeContext.CurrentIndentationAmount) + "private SecuredText _{0};", securedTextDeclarationNode.VariableName.ToCamelCase());
				cSharpOutput.WriteLine("".PadLeft(newSourceCodeContext.CurrentIndentationAmount) + "public SecuredText {0} {{", securedTextDeclarationNode.VariableName);
				newSourceCodeContext.IncreaseTab();
				cSharpOutput.WriteLine("".PadLeft(newSourceCodeContext.CurrentIndentationAmount) + "get {");
				newSourceCodeContext.IncreaseTab();
				// The cast is required because Clone is called through a member whose result is
				// cast back to SecuredText in the generated code; the same cast appears in the
				// setter.
				cSharpOutput.WriteLine("".PadLeft(newSourceCodeContext.CurrentIndentationAmount) + "return ( SecuredText ) _{0}.Clone();", securedTextDeclarationNode.VariableName.ToCamelCase());
				newSourceCodeContext.DecreaseTab();
				cSharpOutput.WriteLine("".PadLeft(newSourceCodeContext.CurrentIndentationAmount) + "}");
				cSharpOutput.WriteLine("".PadLeft(newSourceCodeContext.CurrentIndentationAmount) + "set {");
				newSourceCodeContext.IncreaseTab();
				cSharpOutput.WriteLine("".PadLeft(newSourceCodeContext.CurrentIndentationAmount) + "if( ReferenceEquals( value, null ) ) {");
				newSourceCodeContext.IncreaseTab();
				cSharpOutput.WriteLine("".PadLeft(newSourceCodeContext.CurrentIndentationAmount) + "_{0} = new SecuredText();", securedTextDeclarationNode.VariableName.ToCamelCase());
				newSourceCodeContext.DecreaseTab();
				cSharpOutput.WriteLine("".PadLeft(newSourceCodeContext.CurrentIndentationAmount) + "}");
				cSharpOutput.WriteLine("".PadLeft(newSourceCodeContext.CurrentIndentationAmount) + "else {");
				newSourceCodeContext.IncreaseTab();
				cSharpOutput.WriteLine("".PadLeft(newSourceCodeContext.CurrentIndentationAmount) + "_{0} = ( SecuredText ) value.Clone();", securedTextDeclarationNode.VariableName.ToCamelCase());
				newSourceCodeContext.DecreaseTab();
				cSharpOutput.WriteLine("".PadLeft(newSourceCodeContext.CurrentIndentationAmount) + "}");
				newSourceCodeContext.DecreaseTab();
				cSharpOutput.WriteLine("".PadLeft(newSourceCodeContext.CurrentIndentationAmount) + "}");
				newSourceCodeContext.DecreaseTab();
				cSharpOutput.WriteLine("".PadLeft(newSourceCodeContext.CurrentIndentationAmount) + "}");
				cSharpOutput.WriteLine();
			}
		}
		
		/// <summary>
		/// Writes a public property for each referenced entity that is not a child-list reference.
		/// The getter is built from three checks in order: return null while serializing, answer
		/// from change detection during an audit, then load on demand and return the field. The
		/// earlier checks return before any query can run. The setter keeps the backing field and
		/// the matching key property in step, in one of three shapes chosen by the reference kind.
		/// </summary>
		private static void WritePropertiesForReferencedEntities( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode ) {
			string entityName = entityDeclarationNode.EntityQualifiedNameNode.Name;
			List<VariableDeclarationNode> referencedEntityVariableDeclarationNodes = entityDeclarationNode.EntityDeclarationBodyNode.ReferencedEntityVariableDeclarationNodes;
			string derivedEntityName = entityDeclarationNode.DerivedChildVariableName;
			
			foreach( var referencedEntityVariableDeclarationNode in referencedEntityVariableDeclarationNodes ) {
				if( !referencedEntityVariableDeclarationNode.IsAChildListReference ) {
					// [XmlIgnore, JsonIgnore] keeps parent references and overridden references
					// out of both serializers' output.
					if( referencedEntityVariableDeclarationNode.IsReferenceToTheParentEntity || referencedEntityVariableDeclarationNode.HasBeenOverridden ) {
						cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "[XmlIgnore, JsonIgnore]" );
					}
					string camelCaseName = referencedEntityVariableDeclarationNode.VariableName.ToCamelCase();
					string dataTypeName = referencedEntityVariableDeclarationNode.VariableDataTypeQualifiedNameNode.Name;
					cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public {0} {1} {{", dataTypeName, referencedEntityVariableDeclarationNode.VariableName );
					SourceCodeContext newSourceCodeContext = sourceCodeContext.CreateCopy();
					newSourceCodeContext.IncreaseTab();
					cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "get {" );
					newSourceCodeContext.IncreaseTab();
					// These three calls form the whole getter body; WriteQueryShortCircuitCheck
					// ends with the return of the field, so nothing more is written before the
					// closing brace.
					WriteXmlSerializationShortCircuitCheck( cSharpOutput, newSourceCodeContext );
					WriteChangeAuditShortCircuitCheck( cSharpOutput, newSourceCodeContext, referencedEntityVariableDeclarationNode, entityName );
					WriteQueryShortCircuitCheck( cSharpOutput, newSourceCodeContext, referencedEntityVariableDeclarationNode, entityDeclarationNode );
					newSourceCodeContext.DecreaseTab();
					cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
					cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "set {" );
					newSourceCodeContext.IncreaseTab();
					// Ordinary references, neither child nor derived-child, keep a key property
					// named after the variable plus Id, or the parent id for parent references.
					if( !referencedEntityVariableDeclarationNode.IsAChildEntityReference && !referencedEntityVariableDeclarationNode.IsADerivedChildEntityReference ) {
						// For an optional reference the key is nullable. Assigning null outside an
						// audit clears both the key and the field. Assigning an entity stores it
						// and copies its GetPrimaryKeyIdValue into the key. Assigning null during
						// an audit matches neither branch, so nothing changes.
						if( referencedEntityVariableDeclarationNode.VariableDataTypeQualifiedNameNode.MarkedAsOptional ) {
							cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "if ( !RepositoryStatus.ChangeAuditInProgress && ReferenceEquals( value, null ) ) {" );
							newSourceCodeContext.IncreaseTab();
							cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "{0}Id = null;", referencedEntityVariableDeclarationNode.VariableName );
							cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "_{0} = null;", camelCaseName );
							newSourceCodeContext.DecreaseTab();
							cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
							cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "else if( value != null ) {" );
							newSourceCodeContext.IncreaseTab();
							cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "_{0} = value;", camelCaseName );
							cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "{0}Id = value.GetPrimaryKeyIdValue();", referencedEntityVariableDeclarationNode.VariableName );
							newSourceCodeContext.DecreaseTab();
							cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
						}
						else {
							// For a required non-parent reference, the key is zeroed outside an
							// audit before the field is stored. Then, when derivedEntityName is
							// empty and the value is not null, the key is set from the value.
							// Example: setting an entity whose key is 42 emits code that sets the
							// key to 0, stores the field, then sets the key to 42. Setting null
							// leaves the key at 0.
							if( !referencedEntityVariableDeclarationNode.IsReferenceToTheParentEntity ) {
								cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "if ( !RepositoryStatus.ChangeAuditInProgress ) {" );
								newSourceCodeContext.IncreaseTab();
								cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "{0}Id = 0;", referencedEntityVariableDeclarationNode.VariableName );
								newSourceCodeContext.DecreaseTab();
								cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
							} else if (!entityDeclarationNode.IsADerivedChild && referencedEntityVariableDeclarationNode.IsAParentReferenceForDerivedChild ) {
								cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "if ( !RepositoryStatus.ChangeAuditInProgress ) {" );
								newSourceCodeContext.IncreaseTab();
								cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "{0} = 0;", referencedEntityVariableDeclarationNode.NameOfParentId );
								newSourceCodeContext.DecreaseTab();
								cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
							}
							// The field is stored on every path of this branch, during audits too;
							// only the key updates depend on the audit flag.
							cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "_{0} = value;", camelCaseName );
							// When the entity has a derived-child name, no key copy is written, so
							// the key keeps whatever the zeroing step above left in it.
							if( derivedEntityName.IsEmpty() ) {
								cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "if( value != null ) {" );
								newSourceCodeContext.IncreaseTab();
								// Parent references keep their key in NameOfParentId rather than
								// in a property named after the variable plus Id.
								if( referencedEntityVariableDeclarationNode.IsReferenceToTheParentEntity ) {
									cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "{0} = value.GetPrimaryKeyIdValue();", referencedEntityVariableDeclarationNode.NameOfParentId );
								}
								else {
									cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "{0}Id = value.GetPrimaryKeyIdValue();", referencedEntityVariableDeclarationNode.VariableName );
								}
								newSourceCodeContext.DecreaseTab();
								cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
							}
						}
					}
					else if (referencedEntityVariableDeclarationNode.IsADerivedChildEntityReference) {
						cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "if ( !RepositoryStatus.ChangeAuditInProgress && ReferenceEquals( value, null ) ) {" );
						newSourceCodeContext.IncreaseTab();
						cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "{0}Id = null;", referencedEntityVariableDeclarationNode.VariableName );
						cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "_{0} = null;", camelCaseName );
						newSourceCodeContext.DecreaseTab();
						cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
						cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "else if( value != null ) {" );
						newSourceCodeContext.IncreaseTab();
						cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "{0}Id = value.GetPrimaryKeyIdValue();", referencedEntityVariableDeclarationNode.VariableName );
						cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "_{0} = value;", camelCaseName );
						cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "_{0}.{1} = null;", camelCaseName, entityName );
						cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "_{0}.{1} = this;", camelCaseName, entityName );
						newSourceCodeContext.DecreaseTab();
						cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
					}
					else {
						// The second format argument is not used by this format string; only the
						// field name is substituted.
						cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "_{0} = value;", camelCaseName, dataTypeName );
						cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "if( _{0} != null ) {{", camelCaseName );
						newSourceCodeContext.IncreaseTab();
						cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "_{0}.{1} = null;", camelCaseName, entityName );
						cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "_{0}.{1} = this;", camelCaseName, entityName );
						newSourceCodeContext.DecreaseTab();
						cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
					}
					newSourceCodeContext.DecreaseTab();
					cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
					// sourceCodeContext is never indented in this method, so the closing brace
					// lines up with the property header.
					cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );
					cSharpOutput.WriteLine();
				}
			}
		}

		/// <summary>
		/// Writes the loading part of a referenced-entity getter and its final return. Every
		/// generated condition needs a non-zero key, a null backing field and
		/// RepositoryStatus.QueriesAllowed. As a result, an unsaved key of 0 never queries, and a
		/// loaded field is not replaced. There are four shapes: a child reference keyed on this
		/// entity's own id, an ordinary reference keyed on its own key, a parent reference on an
		/// entity with a derived-child name, and other parent references keyed on NameOfParentId.
		/// </summary>
		private static void WriteQueryShortCircuitCheck( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, VariableDeclarationNode referencedEntityVariableDeclarationNode, BaseEntityDeclarationNode entityDeclarationNode ) {
			string camelCaseName = referencedEntityVariableDeclarationNode.VariableName.ToCamelCase();
			string dataTypeName = referencedEntityVariableDeclarationNode.VariableDataTypeQualifiedNameNode.Name;
			string internalNameOfIdProperty = entityDeclarationNode.EntityDeclarationBodyNode.InternalNameOfIdProperty;
			string entityName = entityDeclarationNode.EntityQualifiedNameNode.Name;
			string nameOfDerivedChildPropertyOnReferencedEntity = entityDeclarationNode.DerivedChildVariableName;
			SourceCodeContext newSourceCodeContext = sourceCodeContext.CreateCopy();
			// The comment line is emitted into the generated getter; it is output text, not a
			// comment on this writer.
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "// Load {0} as long as it has not been previously populated", referencedEntityVariableDeclarationNode.VariableName );
			if( referencedEntityVariableDeclarationNode.IsAChildEntityReference ) {
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "if ( {0} != 0 && _{1} == null && RepositoryStatus.QueriesAllowed ) {{", internalNameOfIdProperty, camelCaseName );
				newSourceCodeContext.IncreaseTab();
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "_{0} = Load{1}();", camelCaseName, referencedEntityVariableDeclarationNode.VariableName );
				newSourceCodeContext.DecreaseTab();
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
			}
			else if( !referencedEntityVariableDeclarationNode.IsReferenceToTheParentEntity ) {
				// GetValueOrDefault turns a null optional key into 0, so an unset optional
				// reference fails the non-zero test and is never queried.
				if( referencedEntityVariableDeclarationNode.VariableDataTypeQualifiedNameNode.MarkedAsOptional ) {
					cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "if ( {0}Id.GetValueOrDefault() != 0 && _{1} == null && RepositoryStatus.QueriesAllowed ) {{", referencedEntityVariableDeclarationNode.VariableName, camelCaseName );
					newSourceCodeContext.IncreaseTab();
					cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "_{0} = Load{1}();", camelCaseName, referencedEntityVariableDeclarationNode.VariableName );
					newSourceCodeContext.DecreaseTab();
					cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
					// Applies only to an entity named User with a variable named Person. If
					// loading leaves the field null while queries are allowed, the getter builds a
					// new instance with fixed first and last names instead of returning null.
					// WriteChangeAuditShortCircuitCheck compares against the same two literals, so
					// both pairs must stay identical.
					if (entityName == "User" && referencedEntityVariableDeclarationNode.VariableName == "Person") {
						cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "if ( _{0} == null && RepositoryStatus.QueriesAllowed ) {{", camelCaseName );
						newSourceCodeContext.IncreaseTab();
						cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "_{0} = new {1} {{", camelCaseName, dataTypeName );
						newSourceCodeContext.IncreaseTab();
						cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "FirstName = \"Jordan\",");
						cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "LastName = \"Placeholder\"");
						newSourceCodeContext.DecreaseTab();
						cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "};");
						newSourceCodeContext.DecreaseTab();
						cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
					}
				}
				else {
					cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "if ( {0}Id != 0 && _{1} == null && RepositoryStatus.QueriesAllowed ) {{", referencedEntityVariableDeclarationNode.VariableName, camelCaseName );
					newSourceCodeContext.IncreaseTab();
					cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "_{0} = Load{1}();", camelCaseName, referencedEntityVariableDeclarationNode.VariableName );
					newSourceCodeContext.DecreaseTab();
					cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
				}
			}
			else if( nameOfDerivedChildPropertyOnReferencedEntity != null ) {
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "if ( Id != 0 && _{0} == null && RepositoryStatus.QueriesAllowed ) {{", camelCaseName );
				newSourceCodeContext.IncreaseTab();
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "_{0} = Load{1}();", camelCaseName, referencedEntityVariableDeclarationNode.VariableName );
				newSourceCodeContext.DecreaseTab();
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
				// After loading, a list child merges itself into the parent's list, once per
				// instance because of _canOverwriteReferenceOnParent. The method name is Merge
				// plus the list name plus this entity's name, matching the Merge helpers written
				// for child lists. Example: a child Line in list Lines emits a call to
				// MergeLinesLine( this ) on the loaded parent.
				if( entityDeclarationNode is ChildEntityListDeclarationNode ) {
					var childList = (ChildEntityListDeclarationNode) entityDeclarationNode;
					// A child-list node with an empty list name writes only the load and the
					// return.
					if( childList.ListVariableName.IsNotEmpty() ) {
						cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "if( _{0} != null && _canOverwriteReferenceOnParent ) {{", camelCaseName );
						newSourceCodeContext.IncreaseTab();
						cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "_canOverwriteReferenceOnParent = false;" );
						cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "_{0}.Merge{1}{2}( this );", camelCaseName, childList.ListVariableName, childList.EntityQualifiedNameNode.Name );
						newSourceCodeContext.DecreaseTab();
						cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
					}
				}
				else if ( entityDeclarationNode.IsADerivedChild ) {
					cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "if( _{0} != null && _canOverwriteReferenceOnParent ) {{", camelCaseName );
					newSourceCodeContext.IncreaseTab();
					cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "_canOverwriteReferenceOnParent = false;" );
					cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "_{0}.{1} = this;", camelCaseName, nameOfDerivedChildPropertyOnReferencedEntity );
					newSourceCodeContext.DecreaseTab();
					cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
				}
			}
			else {
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "if ( {0} != 0 && _{1} == null && RepositoryStatus.QueriesAllowed ) {{", referencedEntityVariableDeclarationNode.NameOfParentId, camelCaseName );
				newSourceCodeContext.IncreaseTab();
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "_{0} = Load{1}();", camelCaseName, referencedEntityVariableDeclarationNode.VariableName );
				newSourceCodeContext.DecreaseTab();
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
				if( entityDeclarationNode is ChildEntityListDeclarationNode) {
					var childList = (ChildEntityListDeclarationNode) entityDeclarationNode;
					if( childList.ListVariableName.IsNotEmpty() ) {
						cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "if( _{0} != null && _canOverwriteReferenceOnParent ) {{", camelCaseName );
						newSourceCodeContext.IncreaseTab();
						cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "_canOverwriteReferenceOnParent = false;" );
						cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "_{0}.Merge{1}{2}( this );", camelCaseName, childList.ListVariableName, childList.EntityQualifiedNameNode.Name );
						newSourceCodeContext.DecreaseTab();
						cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
					}
				}
				else if( entityDeclarationNode is ChildEntityDeclarationNode ) {
					var childObject = (ChildEntityDeclarationNode)entityDeclarationNode;
					cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "if( _{0} != null && _canOverwriteReferenceOnParent ) {{", camelCaseName );
					newSourceCodeContext.IncreaseTab();
					cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "_canOverwriteReferenceOnParent = false;" );
					cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "_{0}.{1} = this;", camelCaseName, childObject.VariableName );
					newSourceCodeContext.DecreaseTab();
					cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
				}
			}
			// Every branch falls through to this return, so the getter ends by returning the
			// field, which is still null when no load ran or the load found nothing.
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return _{0};", camelCaseName );
		}

		/// <summary>
		/// Writes one private Load method for every referenced entity in the list. In history mode,
		/// each method reads the version current at LoadedTime, or at
		/// EventRegistration.ExecutionEndTime when LoadedTime is null. Outside history mode it
		/// loads the current row. The key in each branch matches the key tested in the same branch
		/// of WriteQueryShortCircuitCheck, so the getter and the loader agree on which value must
		/// be non-zero.
		/// </summary>
		private static void WriteLoadPropertyMethodsForReferencedEntities( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode ) {
			// One copy serves all iterations: each branch pairs its IncreaseTab and DecreaseTab
			// calls, and the final DecreaseTab closes the method body, so each iteration ends at
			// the starting depth.
			SourceCodeContext newSourceCodeContext = sourceCodeContext.CreateCopy();
			string internalNameOfIdProperty = entityDeclarationNode.EntityDeclarationBodyNode.InternalNameOfIdProperty;
			List<VariableDeclarationNode> referencedEntityVariableDeclarationNodes = entityDeclarationNode.EntityDeclarationBodyNode.ReferencedEntityVariableDeclarationNodes;
			string entityName = entityDeclarationNode.EntityQualifiedNameNode.Name;
			string derivedEntityName = entityDeclarationNode.DerivedChildVariableName;
			foreach( var referencedEntityVariableDeclarationNode in referencedEntityVariableDeclarationNodes ) {
				string camelCaseName = referencedEntityVariableDeclarationNode.VariableName.ToCamelCase();
				string dataTypeName = referencedEntityVariableDeclarationNode.VariableDataTypeQualifiedNameNode.Name;
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "private {0} Load{1}() {{", referencedEntityVariableDeclarationNode.VariableDataTypeQualifiedNameNode.Name, referencedEntityVariableDeclarationNode.VariableName );
				newSourceCodeContext.IncreaseTab();
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "if ( InHistoryMode ) {" );
				newSourceCodeContext.IncreaseTab();
				// A child is looked up in history by this entity's id. A history row with
				// HasBeenDeleted set is returned as null, so a child deleted before the lookup
				// time reads as absent.
				if( referencedEntityVariableDeclarationNode.IsAChildEntityReference )
				{
					cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "{0} {1};", referencedEntityVariableDeclarationNode.VariableDataTypeQualifiedNameNode.Name, referencedEntityVariableDeclarationNode.VariableDataTypeQualifiedNameNode.Name.ToCamelCase() );
					cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "if ( LoadedTime == null ) {" );
					newSourceCodeContext.IncreaseTab();
					cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "{0} = {1}History.Find{2}History( {3}, EventRegistration.ExecutionEndTime.GetValueOrDefault() );", referencedEntityVariableDeclarationNode.VariableDataTypeQualifiedNameNode.Name.ToCamelCase(), entityName, referencedEntityVariableDeclarationNode.VariableName, internalNameOfIdProperty );
					newSourceCodeContext.DecreaseTab();
					cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
					cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "else {" );
					newSourceCodeContext.IncreaseTab();
					cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "{0} = {1}History.Find{2}History( {3}, LoadedTime.GetValueOrDefault() );", referencedEntityVariableDeclarationNode.VariableDataTypeQualifiedNameNode.Name.ToCamelCase(), entityName, referencedEntityVariableDeclarationNode.VariableName, internalNameOfIdProperty );
					newSourceCodeContext.DecreaseTab();
					cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
					cSharpOutput.WriteLine( );
					cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "if ( {0} != null && {0}.HasBeenDeleted ) {{", referencedEntityVariableDeclarationNode.VariableDataTypeQualifiedNameNode.Name.ToCamelCase() );
					newSourceCodeContext.IncreaseTab();
					cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return null;" );
					newSourceCodeContext.DecreaseTab();
					cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
					cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return {0};", referencedEntityVariableDeclarationNode.VariableDataTypeQualifiedNameNode.Name.ToCamelCase() );
					newSourceCodeContext.DecreaseTab();
					cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
					// Outside history mode the child is loaded through its type's static Load,
					// using this entity's id rather than a key of its own.
					cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return {0}.Load( {1} );", dataTypeName, internalNameOfIdProperty );
				}
				else if( !referencedEntityVariableDeclarationNode.IsReferenceToTheParentEntity ){
					if( referencedEntityVariableDeclarationNode.VariableDataTypeQualifiedNameNode.MarkedAsOptional ) {
						cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "if ( LoadedTime == null ) {" );
						newSourceCodeContext.IncreaseTab();
						cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return {0}History.Find{1}History( {1}Id.GetValueOrDefault(), EventRegistration.ExecutionEndTime.GetValueOrDefault() );", entityName, referencedEntityVariableDeclarationNode.VariableName );
						newSourceCodeContext.DecreaseTab();
						cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
						cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return {0}History.Find{1}History( {1}Id.GetValueOrDefault(), LoadedTime.GetValueOrDefault() );", entityName, referencedEntityVariableDeclarationNode.VariableName );
						newSourceCodeContext.DecreaseTab();
						cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
						// The optional key goes through GetValueOrDefault, so Load receives 0 for
						// a null key; the getter's non-zero test keeps this line from running in
						// that case.
						cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return {1}.Load( {2}Id.GetValueOrDefault() );", camelCaseName, dataTypeName, referencedEntityVariableDeclarationNode.VariableName );
					}
					else {
						cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "if ( LoadedTime == null ) {" );
						newSourceCodeContext.IncreaseTab();
						cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return {0}History.Find{1}History( {1}Id, EventRegistration.ExecutionEndTime.GetValueOrDefault() );", entityName, referencedEntityVariableDeclarationNode.VariableName );
						newSourceCodeContext.DecreaseTab();
						cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
						cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return {0}History.Find{1}History( {1}Id, LoadedTime.GetValueOrDefault() );", entityName, referencedEntityVariableDeclarationNode.VariableName );
						newSourceCodeContext.DecreaseTab();
						cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
						cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return {0}.Load( {1}Id );", dataTypeName, referencedEntityVariableDeclarationNode.VariableName );
					}
				}
				else if( derivedEntityName != null ) {
					cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "var {0}Id = {1}.QueryAll().First( {0} => {0}.{2}Id == Id ).GetPrimaryKeyIdValue();", referencedEntityVariableDeclarationNode.VariableDataTypeQualifiedNameNode.Name.ToCamelCase(), dataTypeName, derivedEntityName );
					cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "if ( LoadedTime == null ) {" );
					newSourceCodeContext.IncreaseTab();
					cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return {0}.LoadHistoricVersion( {1}Id, EventRegistration.ExecutionEndTime.GetValueOrDefault() );", dataTypeName, referencedEntityVariableDeclarationNode.VariableDataTypeQualifiedNameNode.Name.ToCamelCase() );
					newSourceCodeContext.DecreaseTab();
					cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
					cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return {0}.LoadHistoricVersion( {1}Id, LoadedTime.GetValueOrDefault() );", dataTypeName, referencedEntityVariableDeclarationNode.VariableDataTypeQualifiedNameNode.Name.ToCamelCase() );
					newSourceCodeContext.DecreaseTab();
					cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
					cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return {0}.QueryAll().First( {1} => {1}.{2}Id == Id );", dataTypeName, referencedEntityVariableDeclarationNode.VariableDataTypeQualifiedNameNode.Name.ToCamelCase(), derivedEntityName );
				}
				else {
					cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "if ( LoadedTime == null ) {" );
					newSourceCodeContext.IncreaseTab();
					cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return {0}.LoadHistoricVersion( {1}, EventRegistration.ExecutionEndTime.GetValueOrDefault() );", dataTypeName, referencedEntityVariableDeclarationNode.NameOfParentId );
					newSourceCodeContext.DecreaseTab();
					cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
					cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return {0}.LoadHistoricVersion( {1}, LoadedTime.GetValueOrDefault() );", dataTypeName, referencedEntityVariableDeclarationNode.NameOfParentId );
					newSourceCodeContext.DecreaseTab();
					cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
					cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return {0}.Load( {1} );", dataTypeName, referencedEntityVariableDeclarationNode.NameOfParentId );
				}
				newSourceCodeContext.DecreaseTab();
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
				cSharpOutput.WriteLine();
			}
		}

		/// <summary>
		/// Writes the public List property for each child list. The getter returns null while
		/// serializing and returns DetectListPropertyChanges during an audit. Otherwise it loads
		/// the list once and returns the backing list. The setter forwards to the Replace method
		/// written by WriteAddMethodForChildEntityListReferences. Example: list Lines of type Line
		/// gets a setter calling ReplaceLinesLine( value ).
		/// </summary>
		private static void WritePropertiesForChildEntityListReferences( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode ) {
			string internalNameOfIdProperty = entityDeclarationNode.EntityDeclarationBodyNode.InternalNameOfIdProperty;
			foreach( var childEntityListVariableDeclarationNode in entityDeclarationNode.EntityDeclarationBodyNode.ChildEntityListVariableDeclarationNodes ) {
				string camelCaseVariableName = childEntityListVariableDeclarationNode.VariableName.ToCamelCase();
				string dataTypeName = childEntityListVariableDeclarationNode.VariableDataTypeQualifiedNameNode.Name;
				cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public List<{0}> {1} {{", dataTypeName, childEntityListVariableDeclarationNode.VariableName );
				SourceCodeContext newSourceCodeContext = sourceCodeContext.CreateCopy();
				newSourceCodeContext.IncreaseTab();
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "get {" );
				newSourceCodeContext.IncreaseTab();
				WriteXmlSerializationShortCircuitCheck( cSharpOutput, newSourceCodeContext );
				WriteListChangeAuditShortCircuitCheck( cSharpOutput, newSourceCodeContext, camelCaseVariableName );
				// true selects the child-list form, whose Load method fills the backing list
				// itself instead of returning one.
				WriteListQueryShortCircuitCheck( cSharpOutput, newSourceCodeContext, internalNameOfIdProperty, childEntityListVariableDeclarationNode.VariableName, camelCaseVariableName, true );
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return _{0};", camelCaseVariableName );
				newSourceCodeContext.DecreaseTab();
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "set {" );
				newSourceCodeContext.IncreaseTab();
				// The format string uses only arguments 1 and 2, the list name and the item type;
				// argument 0 is not substituted.
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "Replace{1}{2}( value );", camelCaseVariableName, childEntityListVariableDeclarationNode.VariableName, childEntityListVariableDeclarationNode.VariableDataTypeQualifiedNameNode.Name );
				newSourceCodeContext.DecreaseTab();
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
				cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );
				cSharpOutput.WriteLine();
			}
		}

		/// <summary>
		/// Writes one void Load method per child list, all at the caller's depth, through
		/// WriteLoadPropertyMethodForChildListReferences.
		/// </summary>
		private static void WriteLoadPropertyMethodsForChildListReferences( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode ) {
			SourceCodeContext newSourceCodeContext = sourceCodeContext.CreateCopy();
			string internalNameOfIdProperty = entityDeclarationNode.EntityDeclarationBodyNode.InternalNameOfIdProperty;
			foreach( var childEntityListVariableDeclarationNode in entityDeclarationNode.EntityDeclarationBodyNode.ChildEntityListVariableDeclarationNodes ) {
				WriteLoadPropertyMethodForChildListReferences( cSharpOutput, newSourceCodeContext, childEntityListVariableDeclarationNode.VariableName.ToCamelCase(), childEntityListVariableDeclarationNode.VariableName, entityDeclarationNode.EntityQualifiedNameNode.Name, internalNameOfIdProperty );
			}
		}

		/// <summary>
		/// Writes an IQueryable view of each child list, marked to be skipped by both serializers.
		/// While the list may still load, this entity has a key and queries are allowed, an empty
		/// list outside history mode is answered by a repository query filtered on the child's
		/// NameOfParentId, which leaves the list untouched. In history mode, or with items present,
		/// the view goes through the member named by PropertyName. Otherwise the view wraps the
		/// backing field.
		/// </summary>
		private static void WriteQueryablePropertiesForChildEntityListReferences( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, IEnumerable<VariableDeclarationNode> referencedEntityListVariableDeclarationNodes, string internalNameOfIdProperty, bool isADerivedChildEntity, bool baseHasImplementedParentReference ) {
			foreach( var childEntityListVariableDeclarationNode in referencedEntityListVariableDeclarationNodes ) {
				string dataTypeName = childEntityListVariableDeclarationNode.VariableDataTypeQualifiedNameNode.Name;
				string camelCaseVariableName = childEntityListVariableDeclarationNode.VariableName.ToCamelCase();
				cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "[XmlIgnore, JsonIgnore]" );
				cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public IQueryable<{0}> Queryable{1} {{", dataTypeName, childEntityListVariableDeclarationNode.VariableName );
				SourceCodeContext newSourceCodeContext = sourceCodeContext.CreateCopy();
				newSourceCodeContext.IncreaseTab();
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "get {" );
				newSourceCodeContext.IncreaseTab();
				// A derived child whose base has not implemented the parent reference tests
				// GetPrimaryKeyIdValue() and filters against Id, instead of the internal id name
				// used in the other branch.
				if( isADerivedChildEntity && !baseHasImplementedParentReference ) {
					cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "if( GetPrimaryKeyIdValue() != 0 && _{0}CanBeReloaded && RepositoryStatus.QueriesAllowed ) {{", camelCaseVariableName );
					newSourceCodeContext.IncreaseTab();
					cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "if( InHistoryMode || _{0}.Count > 0 ) {{", camelCaseVariableName );
					newSourceCodeContext.IncreaseTab();
					cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return {0}.AsQueryable();", childEntityListVariableDeclarationNode.PropertyName );
					newSourceCodeContext.DecreaseTab();
					cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
					cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return {0}.QueryAll().Where( {1} => {1}.{2} == Id ).AsQueryable();", dataTypeName, childEntityListVariableDeclarationNode.VariableDataTypeQualifiedNameNode.Name.ToCamelCase(), childEntityListVariableDeclarationNode.NameOfParentId );
				}
				else {
					cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "if( {0} != 0 && _{1}CanBeReloaded && RepositoryStatus.QueriesAllowed ) {{", internalNameOfIdProperty, camelCaseVariableName );
					newSourceCodeContext.IncreaseTab();
					cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "if( InHistoryMode || _{0}.Count > 0 ) {{", camelCaseVariableName );
					newSourceCodeContext.IncreaseTab();
					cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return {0}.AsQueryable();", childEntityListVariableDeclarationNode.PropertyName );
					newSourceCodeContext.DecreaseTab();
					cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
					cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return {0}.QueryAll().Where( {1} => {1}.{2} == {3} ).AsQueryable();", dataTypeName, childEntityListVariableDeclarationNode.VariableDataTypeQualifiedNameNode.Name.ToCamelCase(), childEntityListVariableDeclarationNode.NameOfParentId, internalNameOfIdProperty );
				}
				newSourceCodeContext.DecreaseTab();
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
				// Reached once the list has been loaded, when the key is 0, or when queries are
				// disallowed; the view then wraps whatever the field holds.
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return _{0}.AsQueryable();", childEntityListVariableDeclarationNode.VariableName.ToCamelCase() );
				newSourceCodeContext.DecreaseTab();
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
				newSourceCodeContext.DecreaseTab();
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
				cSharpOutput.WriteLine();
			}
		}

		/// <summary>
		/// Writes a dictionary property for each enum-support node, keyed by each item's
		/// Description. The dictionary is built on the first read with queries allowed, by
		/// iterating the list property, so the list is loaded first if needed. With queries
		/// disallowed and nothing built, the getter returns null. A repeated Description makes
		/// Dictionary.Add throw ArgumentException during that read.
		/// </summary>
		private static void WritePropertiesForChildEntityListEnumSupport( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, IEnumerable<VariableDeclarationNode> childEntityListVariableDeclarationNodes )
		{
			foreach( var childEntityListVariableDeclarationNode in childEntityListVariableDeclarationNodes ) {
				string camelCaseVariableName = childEntityListVariableDeclarationNode.VariableName.ToCamelCase();
				string dataTypeName = childEntityListVariableDeclarationNode.VariableDataTypeQualifiedNameNode.Name;
				cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "[XmlIgnore, JsonIgnore]" );
				cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public Dictionary<string, {0}> {1}Collection {{", dataTypeName, childEntityListVariableDeclarationNode.VariableName );
				SourceCodeContext newSourceCodeContext = sourceCodeContext.CreateCopy();
				newSourceCodeContext.IncreaseTab();
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "get {" );
				newSourceCodeContext.IncreaseTab();
				// A built dictionary, even an empty one, is returned on later reads without being
				// rebuilt, so items added to the list afterwards do not appear in it.
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "if ( _{0}Collection == null && RepositoryStatus.QueriesAllowed ) {{", camelCaseVariableName );
				newSourceCodeContext.IncreaseTab();
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "_{0}Collection = new Dictionary<string, {1}>();", camelCaseVariableName, dataTypeName );
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "foreach ( var {0} in {1} ) {{", childEntityListVariableDeclarationNode.VariableName.ToCamelCase(), childEntityListVariableDeclarationNode.VariableName );
				newSourceCodeContext.IncreaseTab();
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "_{0}Collection.Add( {1}.Description, {1} );", camelCaseVariableName, childEntityListVariableDeclarationNode.VariableName.ToCamelCase() );
				newSourceCodeContext.DecreaseTab();
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
				newSourceCodeContext.DecreaseTab();
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return _{0}Collection;", camelCaseVariableName );
				newSourceCodeContext.DecreaseTab();
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
				cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );
				cSharpOutput.WriteLine();
			}
		}

		/// <summary>
		/// Writes the public List property for each entity list, with the same getter checks and
		/// Replace setter as child lists, but passing false so the loaded items are appended to the
		/// field with AddRange.
		/// </summary>
		private static void WritePropertiesForEntityListReferences( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode ) {
			string internalNameOfIdProperty = entityDeclarationNode.EntityDeclarationBodyNode.InternalNameOfIdProperty;
			foreach( var entityListVariableDeclarationNode in entityDeclarationNode.EntityDeclarationBodyNode.EntityListDeclarationNodes ) {
				string camelCaseVariableName = entityListVariableDeclarationNode.ListVariableName.ToCamelCase();
				string dataTypeName = entityListVariableDeclarationNode.ListItemDataTypeNameNode.Name;
				cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public List<{0}> {1} {{", dataTypeName, entityListVariableDeclarationNode.ListVariableName );
				SourceCodeContext newSourceCodeContext = sourceCodeContext.CreateCopy();
				newSourceCodeContext.IncreaseTab();
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "get {" );
				newSourceCodeContext.IncreaseTab();
				WriteXmlSerializationShortCircuitCheck( cSharpOutput, newSourceCodeContext );
				WriteListChangeAuditShortCircuitCheck( cSharpOutput, newSourceCodeContext, camelCaseVariableName );
				WriteListQueryShortCircuitCheck( cSharpOutput, newSourceCodeContext, internalNameOfIdProperty, entityListVariableDeclarationNode.ListVariableName, camelCaseVariableName, false );
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return _{0};", camelCaseVariableName );
				newSourceCodeContext.DecreaseTab();
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "set {" );
				newSourceCodeContext.IncreaseTab();
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "Replace{1}{2}( value );", camelCaseVariableName, entityListVariableDeclarationNode.ListVariableName, entityListVariableDeclarationNode.ListItemDataTypeNameNode.Name );
				newSourceCodeContext.DecreaseTab();
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
				cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );
				cSharpOutput.WriteLine();
			}
		}

		/// <summary>
		/// Writes the one-time load block shared by both list kinds. CanBeReloaded is cleared
		/// before loading, so a getter read again while the load runs skips the block instead of
		/// loading a second time. _isLoading is set only around the load call. No try or finally is
		/// emitted, so an exception from Load leaves _isLoading true and CanBeReloaded false.
		/// </summary>
		private static void WriteListQueryShortCircuitCheck( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, string internalNameOfIdProperty, string variableName, string internalMemberName, bool isAChildList ) {
			SourceCodeContext newSourceCodeContext = sourceCodeContext.CreateCopy();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "// Load {0} as long as it has not been previously populated", variableName );
			// Example: for an unsaved entity whose id is 0 the block is skipped and the flag stays
			// true, so the first read after the id becomes non-zero still loads.
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "if ( {0} != 0 && _{1}CanBeReloaded && RepositoryStatus.QueriesAllowed ) {{", internalNameOfIdProperty, internalMemberName );
			newSourceCodeContext.IncreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "_{0}CanBeReloaded = false;", internalMemberName );
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "_isLoading{0} = true;", variableName );
			// Child-list Load methods are void and fill the field themselves; entity-list Load
			// methods return a list, which is appended here.
			if( isAChildList ) {
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "Load{0}();", variableName );
			}
			else {
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "_{0}.AddRange( Load{1}() );", internalMemberName, variableName);
			}
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "_isLoading{0} = false;", variableName );
			newSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
			cSharpOutput.WriteLine();
		}

		/// <summary>
		/// Completes each entity-list Load method. WriteLoadPropertyMethodForEntityListReferences
		/// writes the header and the history-mode block but leaves the body open, and this loop
		/// writes the current-data return and the closing brace. Lists named in
		/// SubderivedEntityListOverrides also pass this.GetType().Name as an extra argument to the
		/// repository query.
		/// </summary>
		private static void WriteLoadPropertyMethodsForEntityListReferences( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode ) {
			SourceCodeContext newSourceCodeContext = sourceCodeContext.CreateCopy();
			string entityName = entityDeclarationNode.EntityQualifiedNameNode.Name;
			string internalNameOfIdProperty = entityDeclarationNode.EntityDeclarationBodyNode.InternalNameOfIdProperty;
			foreach( var entityListDeclarationNode in entityDeclarationNode.EntityDeclarationBodyNode.EntityListDeclarationNodes ) {
				WriteLoadPropertyMethodForEntityListReferences( cSharpOutput, newSourceCodeContext, entityListDeclarationNode.ListItemDataTypeNameNode.Name, entityListDeclarationNode.ListVariableName, entityName, internalNameOfIdProperty );
				// Indents once for the return statement inside the still-open method body, and
				// outdents before the closing brace so that the brace lines up with the header.
				newSourceCodeContext.IncreaseTab();
				if( entityDeclarationNode.SubderivedEntityListOverrides.ContainsKey( entityListDeclarationNode.ListVariableName ) ) {
					cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return {0}Repository.QueryAll{1}( {2}, this.GetType().Name ).ToList();", entityName, entityListDeclarationNode.ListVariableName, internalNameOfIdProperty );
				}
				else {
					cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return {0}Repository.QueryAll{1}( {2} ).ToList();", entityName, entityListDeclarationNode.ListVariableName, internalNameOfIdProperty );
				}
				newSourceCodeContext.DecreaseTab();
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
				cSharpOutput.WriteLine();
			}
		}

		/// <summary>
		/// Leaves the method body open, so its caller must write the non-history return and the
		/// closing brace. Example: for entity Order and list Tags of type Tag, the header reads
		/// private List&lt;Tag&gt; LoadTags() and the history line calls
		/// OrderHistory.FindTagsHistory with the internal id.
		/// </summary>
		private static void WriteLoadPropertyMethodForEntityListReferences( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, string listDataType, string listVariableName, string entityName, string internalNameOfIdProperty ) {
			SourceCodeContext newSourceCodeContext = sourceCodeContext.CreateCopy();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "private List<{0}> Load{1}() {{", listDataType, listVariableName );
			newSourceCodeContext.IncreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "if ( InHistoryMode ) {" );
			newSourceCodeContext.IncreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "if ( LoadedTime == null ) {" );
			newSourceCodeContext.IncreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return {0}History.Find{1}History( {2}, EventRegistration.ExecutionEndTime.GetValueOrDefault() );", entityName, listVariableName, internalNameOfIdProperty );
			newSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return {0}History.Find{1}History( {2}, LoadedTime.GetValueOrDefault() );", entityName, listVariableName, internalNameOfIdProperty );
			newSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
		}

		/// <summary>
		/// In history mode the generated method appends the rows current at LoadedTime, or at
		/// ExecutionEndTime when LoadedTime is null, and returns. Otherwise it turns off clone
		/// tracking and merges the history rows as of DateTime.Now into the backing list through
		/// MergeRange, passing this. Afterwards it restores the earlier tracking value. The comment
		/// lines it emits become part of the generated method.
		/// </summary>
		private static void WriteLoadPropertyMethodForChildListReferences( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, string camelCaseVariableName, string listVariableName, string entityName, string internalNameOfIdProperty ) {
			SourceCodeContext newSourceCodeContext = sourceCodeContext.CreateCopy();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "private void Load{0}() {{", listVariableName );
			newSourceCodeContext.IncreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "if ( InHistoryMode ) {" );
			newSourceCodeContext.IncreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "if ( LoadedTime == null ) {" );
			newSourceCodeContext.IncreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "_{0}.AddRange( {1}History.Find{2}History( {3}, EventRegistration.ExecutionEndTime.GetValueOrDefault() ) );", camelCaseVariableName, entityName, listVariableName, internalNameOfIdProperty );
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return;" );
			newSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "_{0}.AddRange( {1}History.Find{2}History( {3}, LoadedTime.GetValueOrDefault() ) );", camelCaseVariableName, entityName, listVariableName, internalNameOfIdProperty );
			newSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "else{" );
			newSourceCodeContext.IncreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "// Entity framework attempts to auto populate child list while loading which caused duplicate entries in the list." );
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "// Since the Entity Framework does not keep track of history versions of child list members we are forced to load" );
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "// history instances. Also to ensure there are no original and clone instances in the graph," );
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "// IsTrackingClones needs to be disabled so the history version seems like a non-history original." );
			// Tracking is restored by assigning the saved value directly, so a load that starts
			// with tracking already off leaves it off afterwards.
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "var previousCloneTrackingValue = CloneManager.IsTrackingClones;" );
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "CloneManager.DisableCloneTracking();" );
			cSharpOutput.WriteLine();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "_{0}.MergeRange( this, {1}History.Find{2}History( {3}, DateTime.Now ) );", camelCaseVariableName, entityName, listVariableName, internalNameOfIdProperty );
			cSharpOutput.WriteLine();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "CloneManager.IsTrackingClones = previousCloneTrackingValue;" );
			newSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
			newSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
			cSharpOutput.WriteLine();
		}

		/// <summary>
		/// Writes the EventRegistrations override. With events, the getter returns null while
		/// serializing and a filtered list during an audit, then fills _eventRegistrations: in
		/// history mode from the entity's History class at LoadedTime, otherwise from the
		/// repository. A null or empty field counts as not loaded, so for an entity with no
		/// registrations the query repeats on every read. Without events the getter returns a new
		/// empty list each time, while the setter still stores into _eventRegistrations.
		/// </summary>
		private static void WritePropertyForEventRegistrationList( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, string internalNameOfIdProperty, bool hasEvents, string entityName ) {
			cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "[XmlIgnore, JsonIgnore]" );
			cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public override List<EventRegistration> EventRegistrations {" );
			SourceCodeContext newSourceCodeContext = sourceCodeContext.CreateCopy();
			newSourceCodeContext.IncreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "get {" );
			newSourceCodeContext.IncreaseTab();
			if( hasEvents ) {
				WriteXmlSerializationShortCircuitCheck( cSharpOutput, newSourceCodeContext );
				WriteEventRegistrationListChangeAuditShortCircuitCheck( cSharpOutput, newSourceCodeContext );
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "if ( InHistoryMode && {0} != 0 && ( _eventRegistrations == null || _eventRegistrations.Count == 0 ) && RepositoryStatus.QueriesAllowed ) {{", internalNameOfIdProperty );
				newSourceCodeContext.IncreaseTab();
				// History mode here uses LoadedTime only, with no ExecutionEndTime fallback as in
				// the Load methods; a null LoadedTime becomes the default DateTime through
				// GetValueOrDefault.
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "_eventRegistrations = {0}History.LoadEventRegistrations( {1}, LoadedTime.GetValueOrDefault() );", entityName, internalNameOfIdProperty );
				newSourceCodeContext.DecreaseTab();
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "else if ( {0} != 0 &&  ( _eventRegistrations == null || _eventRegistrations.Count == 0 ) && RepositoryStatus.QueriesAllowed ) {{", internalNameOfIdProperty );
				newSourceCodeContext.IncreaseTab();
				// The repository name here comes from sourceCodeContext.CurrentEntityName, while
				// the history line above uses the entityName parameter.
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "_eventRegistrations = {0}Repository.QueryAllEventRegistrations( {1} ).ToList();", sourceCodeContext.CurrentEntityName, internalNameOfIdProperty );
				newSourceCodeContext.DecreaseTab();
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
				cSharpOutput.WriteLine();
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return _eventRegistrations;" );
			}
			else {
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return new List<EventRegistration>();" );
			}
			newSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "set {" );
			newSourceCodeContext.IncreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "_eventRegistrations = value;" );
			newSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
			newSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );
			cSharpOutput.WriteLine();
		}

		/// <summary>
		/// While nothing is cached and the key and query flag allow it, the view is a fresh
		/// repository query, and the field is not filled. Otherwise the view wraps the cached list.
		/// A null field yields null rather than an empty query, which happens only when the key is
		/// 0 or queries are disallowed. Without events an empty query is returned.
		/// </summary>
		private static void WriteQueryablePropertyForEventRegistrations( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, string internalNameOfIdProperty, bool hasEvents ) {
			cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "[XmlIgnore, JsonIgnore]" );
			cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public IQueryable<EventRegistration> QueryableEventRegistrations {" );
			SourceCodeContext newSourceCodeContext = sourceCodeContext.CreateCopy();
			newSourceCodeContext.IncreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "get {" );
			newSourceCodeContext.IncreaseTab();
			if( hasEvents ) {
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "if ( {0} != 0 && ( _eventRegistrations == null || _eventRegistrations.Count == 0 ) && RepositoryStatus.QueriesAllowed ) {{", internalNameOfIdProperty );
				newSourceCodeContext.IncreaseTab();
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return {0}Repository.QueryAllEventRegistrations( {1} ).AsQueryable();", sourceCodeContext.CurrentEntityName, internalNameOfIdProperty );
				newSourceCodeContext.DecreaseTab();
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return _eventRegistrations != null ? _eventRegistrations.AsQueryable() : null;" );
			}
			else {
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return new List<EventRegistration>().AsQueryable();" );
			}
			newSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
			newSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
			cSharpOutput.WriteLine();
		}

		/// <summary>
		/// Works like the child-list view, but an empty, not yet loaded list is answered from the
		/// entity repository's QueryAll method for that list. Lists in
		/// SubderivedEntityListOverrides get the runtime type name as an extra argument, the same
		/// rule used by the entity-list Load methods.
		/// </summary>
		private static void WriteQueryablePropertiesForEntityListReferences( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode, IEnumerable<EntityListDeclarationNode> entityListVariableDeclarationNodes, string internalNameOfIdProperty ) {
			foreach( var entityListVariableDeclarationNode in entityListVariableDeclarationNodes ) {
				string dataTypeName = entityListVariableDeclarationNode.ListItemDataTypeNameNode.Name;
				string camelCaseVariableName = entityListVariableDeclarationNode.ListVariableName.ToCamelCase();
				cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "[XmlIgnore, JsonIgnore]" );
				cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public IQueryable<{0}> Queryable{1} {{", dataTypeName, entityListVariableDeclarationNode.ListVariableName );
				SourceCodeContext newSourceCodeContext = sourceCodeContext.CreateCopy();
				newSourceCodeContext.IncreaseTab();
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "get {" );
				newSourceCodeContext.IncreaseTab();
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "if( {0} != 0 && _{1}CanBeReloaded && RepositoryStatus.QueriesAllowed ) {{", internalNameOfIdProperty, camelCaseVariableName );
				newSourceCodeContext.IncreaseTab();
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "if( InHistoryMode || _{0}.Count > 0 ) {{", camelCaseVariableName );
				newSourceCodeContext.IncreaseTab();
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return {0}.AsQueryable();", entityListVariableDeclarationNode.ListVariableName );
				newSourceCodeContext.DecreaseTab();
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
				if ( entityDeclarationNode.SubderivedEntityListOverrides.ContainsKey( entityListVariableDeclarationNode.ListVariableName ) ) {
					cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return {0}Repository.QueryAll{1}( {2}, this.GetType().Name ).AsQueryable();", sourceCodeContext.CurrentEntityName, entityListVariableDeclarationNode.ListVariableName, internalNameOfIdProperty );
				}
				else {
					cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return {0}Repository.QueryAll{1}( {2} ).AsQueryable();", sourceCodeContext.CurrentEntityName, entityListVariableDeclarationNode.ListVariableName, internalNameOfIdProperty );
				}
				newSourceCodeContext.DecreaseTab();
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return _{0}.AsQueryable();", camelCaseVariableName );
				newSourceCodeContext.DecreaseTab();
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
				newSourceCodeContext.DecreaseTab();
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
				cSharpOutput.WriteLine();
			}
		}

		/// <summary>
		/// Writes the add, merge, merge-range, replace, remove and add-range family for each child
		/// list, inside a List Add/Merge Support region. With no child lists, not even the region
		/// is written. Each typed method is paired with an Object or generic overload that casts
		/// and forwards to it. Example: list Lines of type Line yields AddLinesLine,
		/// MergeLinesLine, MergeRangeLinesLine, ReplaceLinesLine, RemoveLinesLine and
		/// AddRangeLinesLine.
		/// </summary>
		private static void WriteAddMethodForChildEntityListReferences( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, List<VariableDeclarationNode> referencedChildEntityListVariableDeclarationNodes, BaseEntityDeclarationNode entityDeclarationNode ) {
			if( referencedChildEntityListVariableDeclarationNodes.Any() ) {
				cSharpOutput.WriteLine();
				cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "#region List Add/Merge Support" );
				cSharpOutput.WriteLine();
				string nameOfIdProperty = entityDeclarationNode.NameOfIdProperty;
				foreach( var referencedChildEntityListVariableDeclarationNode in referencedChildEntityListVariableDeclarationNodes ) {
					string dataTypeName = referencedChildEntityListVariableDeclarationNode.VariableDataTypeQualifiedNameNode.Name;
					WriteObjectAddListItemMethod( cSharpOutput, sourceCodeContext, dataTypeName, referencedChildEntityListVariableDeclarationNode.VariableName );
					WriteChildAddListItemMethod( cSharpOutput, sourceCodeContext, dataTypeName, referencedChildEntityListVariableDeclarationNode.VariableName, referencedChildEntityListVariableDeclarationNode.VariableName.ToCamelCase() );
					WriteObjectMergeListItemMethod( cSharpOutput, sourceCodeContext, dataTypeName, referencedChildEntityListVariableDeclarationNode.VariableName );
					WriteMergeChildListItemMethod( cSharpOutput, sourceCodeContext, dataTypeName, referencedChildEntityListVariableDeclarationNode.VariableName );
					WriteObjectMergeRangeListItemMethod( cSharpOutput, sourceCodeContext, dataTypeName, referencedChildEntityListVariableDeclarationNode.VariableName );
					WriteMergeRangeListItemMethod( cSharpOutput, sourceCodeContext, dataTypeName, referencedChildEntityListVariableDeclarationNode.VariableName, entityDeclarationNode.EntityQualifiedNameNode.Name);
					WriteObjectReplaceMethod( cSharpOutput, sourceCodeContext, dataTypeName, referencedChildEntityListVariableDeclarationNode.VariableName );
					WriteReplaceMethod( cSharpOutput, sourceCodeContext, dataTypeName, referencedChildEntityListVariableDeclarationNode.VariableName, referencedChildEntityListVariableDeclarationNode.VariableDataTypeQualifiedNameNode.Name.ToCamelCase() );
					WriteObjectRemoveEntityListItemMethod( cSharpOutput, sourceCodeContext, dataTypeName, referencedChildEntityListVariableDeclarationNode.VariableName );
					// Child lists pass null as the entity name, while entity lists pass
					// CurrentEntityName; WriteRemoveEntityListItemMethod picks the delete
					// bookkeeping it writes from that name.
					WriteRemoveEntityListItemMethod( cSharpOutput, sourceCodeContext, dataTypeName, referencedChildEntityListVariableDeclarationNode.VariableName, null, nameOfIdProperty, entityDeclarationNode );
					WriteObjectListAddRangeMethod( cSharpOutput, sourceCodeContext, dataTypeName, referencedChildEntityListVariableDeclarationNode.VariableName );
					WriteChildListAddRangeMethod( cSharpOutput, sourceCodeContext, dataTypeName, referencedChildEntityListVariableDeclarationNode.VariableName );
				}
				cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "#endregion" );
				cSharpOutput.WriteLine();
			}
		}

		/// <summary>
		/// Writes the same family for entity lists, in an Entity List Add/Remove Support region.
		/// Here Add records the item's ObjectId in AddedLinkedObjectIds and Remove records an
		/// intersection-table delete. Merge records the item only when it was flagged as a new list
		/// item. The child-list versions instead set the item's back-reference, and their Remove
		/// hands the item to DeletedChildrenManager.
		/// </summary>
		private static void WriteAddMethodForEntityListReferences( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, List<EntityListDeclarationNode> entityListVariableDeclarationNodes, string nameOfIdProperty, string entityName ) {
			if( entityListVariableDeclarationNodes.Any() ) {
				cSharpOutput.WriteLine();
				cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "#region Entity List Add/Remove Support" );
				cSharpOutput.WriteLine();
				foreach( var entityListVariableDeclarationNode in entityListVariableDeclarationNodes ) {
					string dataTypeName = entityListVariableDeclarationNode.ListItemDataTypeNameNode.Name;
					WriteObjectAddEntityListItemMethod( cSharpOutput, sourceCodeContext, dataTypeName, entityListVariableDeclarationNode.ListVariableName );
					WriteAddEntityListItemMethod( cSharpOutput, sourceCodeContext, dataTypeName, entityListVariableDeclarationNode.ListVariableName, entityListVariableDeclarationNode.ListVariableName.ToCamelCase() );
					WriteObjectMergeListItemMethod( cSharpOutput, sourceCodeContext, dataTypeName, entityListVariableDeclarationNode.ListVariableName );
					WriteMergeEntityListItemMethod( cSharpOutput, sourceCodeContext, dataTypeName, entityListVariableDeclarationNode.ListVariableName );
					WriteObjectMergeRangeListItemMethod( cSharpOutput, sourceCodeContext, dataTypeName, entityListVariableDeclarationNode.ListVariableName );
					WriteMergeRangeListItemMethod( cSharpOutput, sourceCodeContext, dataTypeName, entityListVariableDeclarationNode.ListVariableName, entityName );
					WriteObjectReplaceMethod( cSharpOutput, sourceCodeContext, dataTypeName, entityListVariableDeclarationNode.ListVariableName );
					WriteReplaceMethod( cSharpOutput, sourceCodeContext, dataTypeName, entityListVariableDeclarationNode.ListVariableName, entityListVariableDeclarationNode.ListItemDataTypeNameNode.Name.ToCamelCase() );
					WriteObjectRemoveEntityListItemMethod( cSharpOutput, sourceCodeContext, dataTypeName, entityListVariableDeclarationNode.ListVariableName );
					WriteRemoveEntityListItemMethod( cSharpOutput, sourceCodeContext, dataTypeName, entityListVariableDeclarationNode.ListVariableName, sourceCodeContext.CurrentEntityName, nameOfIdProperty, null );
					WriteObjectListAddRangeMethod( cSharpOutput, sourceCodeContext, dataTypeName, entityListVariableDeclarationNode.ListVariableName );
					WriteEntityListAddRangeMethod( cSharpOutput, sourceCodeContext, dataTypeName, entityListVariableDeclarationNode.ListVariableName, entityName );
				}
				cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "#endregion" );
				cSharpOutput.WriteLine();
			}
		}

		/// <summary>
		/// For each list override, every generated method takes an Object or a generic list and
		/// casts it to the ModelSpecificQualifiedName of the new item type. It then calls the
		/// base-class method for the original list and item type, so the override adds no
		/// bookkeeping of its own.
		/// </summary>
		private static void WriteAddMethodForListOverrides( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, List<ChangeTypeVariableDeclarationNode> listOverrideVariableDeclarationNodes ) {
			if( listOverrideVariableDeclarationNodes.Any() ) {
				cSharpOutput.WriteLine();
				cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "#region List Override Add/Merge Support" );
				cSharpOutput.WriteLine();
				foreach( var listOverrideVariableDeclarationNode in listOverrideVariableDeclarationNodes ) {
					string originalItemDataTypeName = listOverrideVariableDeclarationNode.VariableDataTypeQualifiedNameNode.Name;
					string overrideItemDataTypeName = listOverrideVariableDeclarationNode.NewListItemDataTypeQualifiedNameNode.Name;

					WriteOverrideAddListItemMethod( cSharpOutput, sourceCodeContext, originalItemDataTypeName, overrideItemDataTypeName, listOverrideVariableDeclarationNode.VariableName, listOverrideVariableDeclarationNode.NewPropertyName, listOverrideVariableDeclarationNode.NewListItemDataTypeQualifiedNameNode.ModelSpecificQualifiedName );
					WriteOverrideMergeListItemMethod( cSharpOutput, sourceCodeContext, originalItemDataTypeName, overrideItemDataTypeName, listOverrideVariableDeclarationNode.VariableName, listOverrideVariableDeclarationNode.NewPropertyName, listOverrideVariableDeclarationNode.NewListItemDataTypeQualifiedNameNode.ModelSpecificQualifiedName );
					WriteOverrideMergeRangeListItemMethod( cSharpOutput, sourceCodeContext, originalItemDataTypeName, overrideItemDataTypeName, listOverrideVariableDeclarationNode.VariableName, listOverrideVariableDeclarationNode.NewPropertyName, listOverrideVariableDeclarationNode.NewListItemDataTypeQualifiedNameNode.ModelSpecificQualifiedName );
					WriteOverrideReplaceMethod( cSharpOutput, sourceCodeContext, originalItemDataTypeName, overrideItemDataTypeName, listOverrideVariableDeclarationNode.VariableName, listOverrideVariableDeclarationNode.NewPropertyName, listOverrideVariableDeclarationNode.NewListItemDataTypeQualifiedNameNode.ModelSpecificQualifiedName );
					WriteOverrideRemoveListItemMethod( cSharpOutput, sourceCodeContext, originalItemDataTypeName, overrideItemDataTypeName, listOverrideVariableDeclarationNode.VariableName, listOverrideVariableDeclarationNode.NewPropertyName, listOverrideVariableDeclarationNode.NewListItemDataTypeQualifiedNameNode.ModelSpecificQualifiedName );
					WriteOverrideListAddRangeMethod( cSharpOutput, sourceCodeContext, originalItemDataTypeName, overrideItemDataTypeName, listOverrideVariableDeclarationNode.VariableName, listOverrideVariableDeclarationNode.NewPropertyName, listOverrideVariableDeclarationNode.NewListItemDataTypeQualifiedNameNode.ModelSpecificQualifiedName );
				}
				cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "#endregion" );
				cSharpOutput.WriteLine();
			}
		}

		/// <summary>
		/// Example: list Items of Item overridden as Parts of Part gives public void AddPartsPart(
		/// Object newPart ), whose body calls base.AddItemsItem with newPart cast to the qualified
		/// Part name.
		/// </summary>
		private static void WriteOverrideAddListItemMethod( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, string originalItemDataTypeName, string overrideItemDataTypeName, string originalistVariableName, string newListVariableName, string fullyQualifedDataTypeName ) {
			cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public void Add{0}{1}( Object new{1} ) {{", newListVariableName, overrideItemDataTypeName );
			SourceCodeContext newSourceCodeContext = sourceCodeContext.CreateCopy();
			newSourceCodeContext.IncreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "base.Add{0}{1}( ( {2} ) new{3} );", originalistVariableName, originalItemDataTypeName, fullyQualifedDataTypeName, overrideItemDataTypeName );
			newSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
			cSharpOutput.WriteLine();
		}

		/// <summary>
		/// Object overload for callers with an untyped reference. The explicit cast throws
		/// InvalidCastException for an object of another type, and a null argument passes through
		/// to the typed Add.
		/// </summary>
		private static void WriteObjectAddListItemMethod( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, string internalDataTypeName, string listVariableName ) {
			cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public void Add{0}{1}( Object new{1} ) {{", listVariableName, internalDataTypeName );
			SourceCodeContext newSourceCodeContext = sourceCodeContext.CreateCopy();
			newSourceCodeContext.IncreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "Add{0}{1}( ({1})new{1} );", listVariableName, internalDataTypeName );
			newSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
			cSharpOutput.WriteLine();
		}

		/// <summary>
		/// Writes the same text as WriteObjectAddListItemMethod; the entity-list family calls this
		/// one and the child-list family calls the other.
		/// </summary>
		private static void WriteObjectAddEntityListItemMethod( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, string internalDataTypeName, string listVariableName ) {
			cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public void Add{0}{1}( Object new{1} ) {{", listVariableName, internalDataTypeName );
			SourceCodeContext newSourceCodeContext = sourceCodeContext.CreateCopy();
			newSourceCodeContext.IncreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "Add{0}{1}( ({1})new{1} );", listVariableName, internalDataTypeName );
			newSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
			cSharpOutput.WriteLine();
		}

		/// <summary>
		/// The item is added through the list property, not the backing field. CanBeReloaded is
		/// cleared for that call so that the getter skips its one-time load, and the flag is then
		/// set back to the value it had.
		/// </summary>
		private static void WriteAddEntityListItemMethod( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, string internalDataTypeName, string listVariableName, string camelCaseListVariableName ) {
			cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public void Add{0}{1}( {1} new{1} ) {{", listVariableName, internalDataTypeName );
			SourceCodeContext newSourceCodeContext = sourceCodeContext.CreateCopy();
			newSourceCodeContext.IncreaseTab();
			// The item's ObjectId is recorded before the list changes, once per call, so adding
			// the same item twice records it twice.
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "AddedLinkedObjectIds.Add( new{0}.ObjectId );", internalDataTypeName );
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "var previousCanBeReloaded = _{0}CanBeReloaded;", camelCaseListVariableName );
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "_{0}CanBeReloaded = false;", camelCaseListVariableName );
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "{0}.Add( new{1} );", listVariableName, internalDataTypeName );
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "_{0}CanBeReloaded = previousCanBeReloaded;", camelCaseListVariableName );
			newSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
			cSharpOutput.WriteLine();
		}

		/// <summary>
		/// Before adding, sets the child's back-reference, a member named after CurrentEntityName,
		/// and passes this entity's ObjectId to MarkAsNewListItem. The add itself uses the same
		/// CanBeReloaded guard as the entity-list Add.
		/// </summary>
		private static void WriteChildAddListItemMethod( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, string internalDataTypeName, string listVariableName, string camelCaseVariableName ) {
			cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public void Add{0}{1}( {1} new{1} ) {{", listVariableName, internalDataTypeName );
			SourceCodeContext newSourceCodeContext = sourceCodeContext.CreateCopy();
			newSourceCodeContext.IncreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "new{0}.{1} = this;", internalDataTypeName, sourceCodeContext.CurrentEntityName );
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "new{1}.MarkAsNewListItem( ObjectId );", listVariableName, internalDataTypeName );
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "var previousCanBeReloaded = _{0}CanBeReloaded;", camelCaseVariableName );
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "_{0}CanBeReloaded = false;", camelCaseVariableName );
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "{0}.Add( new{1} );", listVariableName, internalDataTypeName );
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "_{0}CanBeReloaded = previousCanBeReloaded;", camelCaseVariableName );
			newSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
			cSharpOutput.WriteLine();
		}

		/// <summary>
		/// Forwards an Object to the base Merge method for the original list, after a cast to the
		/// fully qualified override type.
		/// </summary>
		private static void WriteOverrideMergeListItemMethod( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, string originalItemDataTypeName, string overrideItemDataTypeName, string originalistVariableName, string newListVariableName, string fullyQualifiedName ) {
			cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public void Merge{0}{1}( Object new{1} ) {{", newListVariableName, overrideItemDataTypeName );
			SourceCodeContext newSourceCodeContext = sourceCodeContext.CreateCopy();
			newSourceCodeContext.IncreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "base.Merge{0}{1}( ( {2} )new{3} );", originalistVariableName, originalItemDataTypeName, fullyQualifiedName, overrideItemDataTypeName );
			newSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
			cSharpOutput.WriteLine();
		}

		/// <summary>
		/// Object overload of Merge; the cast to the item type throws InvalidCastException for any
		/// other type.
		/// </summary>
		private static void WriteObjectMergeListItemMethod( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, string internalDataTypeName, string listVariableName ) {
			cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public void Merge{0}{1}( Object new{1} ) {{", listVariableName, internalDataTypeName );
			SourceCodeContext newSourceCodeContext = sourceCodeContext.CreateCopy();
			newSourceCodeContext.IncreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "Merge{0}{1}( ({1})new{1} );", listVariableName, internalDataTypeName );
			newSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
			cSharpOutput.WriteLine();
		}

		/// <summary>
		/// Merges through the list property's Merge with this as the first argument. If
		/// WasAddedAsNewListItem is then true, the flag is reset, and the ObjectId is recorded in
		/// AddedLinkedObjectIds unless CloneManager.IsCloning is set.
		/// </summary>
		private static void WriteMergeEntityListItemMethod( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, string internalDataTypeName, string listVariableName ) {
			cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public void Merge{0}{1}( {1} new{1} ) {{", listVariableName, internalDataTypeName );
			SourceCodeContext newSourceCodeContext = sourceCodeContext.CreateCopy();
			newSourceCodeContext.IncreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "{0}.Merge( this, new{1} );", listVariableName, internalDataTypeName );
			cSharpOutput.WriteLine();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "// Determine if new{0} is a new list item", internalDataTypeName );
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "if ( new{0}.WasAddedAsNewListItem() ) {{", internalDataTypeName );
			newSourceCodeContext.IncreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "new{0}.ResetIsNewListItem();", internalDataTypeName );
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "if( !CloneManager.IsCloning ) {" );
			newSourceCodeContext.IncreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "AddedLinkedObjectIds.Add( new{0}.ObjectId );", internalDataTypeName );
			newSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
			newSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
			newSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
			cSharpOutput.WriteLine();
		}

		/// <summary>
		/// Sets the back-reference first, then merges into the list only while _isLoading is false.
		/// Items that reach Merge during the list's lazy load therefore only get their
		/// back-reference set, and the load itself places them in the list.
		/// </summary>
		private static void WriteMergeChildListItemMethod( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, string internalDataTypeName, string listVariableName ) {
			cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public void Merge{0}{1}( {1} new{1} ) {{", listVariableName, internalDataTypeName );
			SourceCodeContext newSourceCodeContext = sourceCodeContext.CreateCopy();
			newSourceCodeContext.IncreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "new{0}.{1} = this;",internalDataTypeName, sourceCodeContext.CurrentEntityName );
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "if( !_isLoading{0} ) {{", listVariableName );
			newSourceCodeContext.IncreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "{0}.Merge( this, new{1} );", listVariableName, internalDataTypeName );
			newSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
			newSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
			cSharpOutput.WriteLine();
		}

		/// <summary>
		/// Generic bridge for lists of any BaseEntity subtype. Cast followed by ToList converts
		/// every element before the typed MergeRange runs, so an element of another type throws
		/// InvalidCastException before anything is merged.
		/// </summary>
		private static void WriteObjectMergeRangeListItemMethod( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, string internalDataTypeName, string listVariableName ) {
			SourceCodeContext newSourceCodeContext = sourceCodeContext.CreateCopy();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "public void MergeRange{0}{1}<T>( List<T> new{0} ) where T : BaseEntity {{", listVariableName, internalDataTypeName );
			newSourceCodeContext.IncreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "MergeRange{0}{1}( new{0}.Cast<{1}>().ToList() );", listVariableName, internalDataTypeName );
			newSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
			cSharpOutput.WriteLine();
		}

		/// <summary>
		/// Merges items one at a time through the typed Merge. When the list being iterated
		/// changes, for example when a list is merged into itself, foreach throws
		/// InvalidOperationException. That exception, or any other InvalidOperationException raised
		/// in the loop, is rethrown as ApplicationException with the original as inner exception.
		/// </summary>
		private static void WriteMergeRangeListItemMethod( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, string internalDataTypeName, string listVariableName, string entityName ) {
			SourceCodeContext newSourceCodeContext = sourceCodeContext.CreateCopy();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "public void MergeRange{0}{1}( List<{1}> new{0} ) {{", listVariableName, internalDataTypeName );
			newSourceCodeContext.IncreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "try {" );
			newSourceCodeContext.IncreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "foreach ( var new{0} in new{1} ) {{", internalDataTypeName, listVariableName );
			newSourceCodeContext.IncreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "Merge{0}{1}( new{1} );", listVariableName, internalDataTypeName );
			newSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
			newSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "catch( InvalidOperationException exception ) {" );
			newSourceCodeContext.IncreaseTab();
			// The names are substituted by this WriteLine, so the generated string literal
			// contains the actual entity and list names; the escaped quotes become the literal's
			// delimiters.
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "throw new ApplicationException( \"Error: Cannot merge range a list into itself. Entity: {0} List: {1}\", exception );", entityName, listVariableName );
			newSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
			newSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
			cSharpOutput.WriteLine();
		}

		/// <summary>
		/// The generic parameter is named after the original list, as in new plus the original list
		/// name, and the cast targets the fully qualified override type before calling the base
		/// MergeRange.
		/// </summary>
		private static void WriteOverrideMergeRangeListItemMethod( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, string originalItemDataTypeName, string overrideItemDataTypeName, string originalListVariableName, string newListVariableName, string overridefullyQualifiedName ) {
			SourceCodeContext newSourceCodeContext = sourceCodeContext.CreateCopy();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "public void MergeRange{0}{1}<T>( List<T> new{2} ) where T : BaseEntity {{", newListVariableName, overrideItemDataTypeName, originalListVariableName );
			newSourceCodeContext.IncreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "base.MergeRange{0}{1}( new{0}.Cast<{2}>().ToList() );", originalListVariableName, originalItemDataTypeName, overridefullyQualifiedName );
			newSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
			cSharpOutput.WriteLine();
		}

		/// <summary>
		/// Generic bridge for Replace; as with MergeRange, every element is cast before the typed
		/// Replace runs.
		/// </summary>
		private static void WriteObjectReplaceMethod( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, string internalDataTypeName, string listVariableName ) {
			SourceCodeContext newSourceCodeContext = sourceCodeContext.CreateCopy();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "public void Replace{0}{1}<T>( List<T> new{0} ) where T : BaseEntity {{", listVariableName, internalDataTypeName );
			newSourceCodeContext.IncreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "Replace{0}{1}( new{0}.Cast<{1}>().ToList() );", listVariableName, internalDataTypeName );
			newSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
			cSharpOutput.WriteLine();
		}

		/// <summary>
		/// Replace removes and then merges. Items in the current list that the new list does not
		/// contain are removed one by one through the typed Remove, so each gets its delete
		/// bookkeeping, and then the whole new list is merged. ToList copies the items to remove
		/// first, because removing from a List while enumerating it throws. Reading the list
		/// property here can trigger its lazy load. Example: current [A, B], new [B, C]: A is
		/// removed, then B and C are merged.
		/// </summary>
		private static void WriteReplaceMethod( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, string internalDataTypeName, string listVariableName, string camelCaseDataTypeName ) {
			SourceCodeContext newSourceCodeContext = sourceCodeContext.CreateCopy();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "public void Replace{0}{1}( List<{1}> new{0} ) {{", listVariableName, internalDataTypeName );
			newSourceCodeContext.IncreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "foreach ( var {0} in {1}.Where( {0} => !new{1}.Contains( {0} ) ).ToList() ) {{", camelCaseDataTypeName, listVariableName );
			newSourceCodeContext.IncreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "Remove{0}{1}( {2} );", listVariableName, internalDataTypeName, camelCaseDataTypeName );
			newSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "MergeRange{0}{1}( new{0} );", listVariableName, internalDataTypeName );
			newSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
			cSharpOutput.WriteLine();
		}

		/// <summary>
		/// Forwards a generic list to the base Replace for the original list, casting each element
		/// to the fully qualified override type.
		/// </summary>
		private static void WriteOverrideReplaceMethod( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, string originalItemDataTypeName, string overrideItemDataTypeName, string originalListVariableName, string newListVariableName, string overridefullyQualifiedName ) {
			SourceCodeContext newSourceCodeContext = sourceCodeContext.CreateCopy();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "public void Replace{0}{1}<T>( List<T> new{2} ) where T : BaseEntity {{", newListVariableName, overrideItemDataTypeName, originalListVariableName );
			newSourceCodeContext.IncreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "base.Replace{0}{1}( new{0}.Cast<{2}>().ToList() );", originalListVariableName, originalItemDataTypeName, overridefullyQualifiedName );
			newSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
			cSharpOutput.WriteLine();
		}
		
		/// <summary>
		/// Forwards an Object to the base Remove for the original list, after a cast to the fully
		/// qualified override type.
		/// </summary>
		private static void WriteOverrideRemoveListItemMethod( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, string originalItemDataTypeName, string overrideItemDataTypeName, string originalistVariableName, string newListVariableName, string fullyQualifiedName ) {
			cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public void Remove{0}{1}( Object new{1} ) {{", newListVariableName, overrideItemDataTypeName );
			SourceCodeContext newSourceCodeContext = sourceCodeContext.CreateCopy();
			newSourceCodeContext.IncreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "base.Remove{0}{1}( ( {2} ) new{3} );", originalistVariableName, originalItemDataTypeName, fullyQualifiedName, overrideItemDataTypeName );
			newSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
			cSharpOutput.WriteLine();
		}

		/// <summary>
		/// Object overload of Remove; the cast to the item type throws InvalidCastException for any
		/// other type.
		/// </summary>
		private static void WriteObjectRemoveEntityListItemMethod( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, string internalDataTypeName, string listVariableName ) {
			cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public void Remove{0}{1}( Object existing{1} ) {{", listVariableName, internalDataTypeName );
			SourceCodeContext newSourceCodeContext = sourceCodeContext.CreateCopy();
			newSourceCodeContext.IncreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "Remove{0}{1}( ( {1} )existing{1} );", listVariableName, internalDataTypeName );
			newSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
			cSharpOutput.WriteLine();
		}

		/// <summary>
		/// Removes through the list property, then records the deletion. With an entity name, a
		/// Delete intersection-table entry built from this entity's id and the item's Id is added
		/// to IntersectionTableEntries. Otherwise the item goes to DeletedChildrenManager.
		/// List.Remove's result is not checked, so the deletion is recorded even for an item that
		/// was not in the list.
		/// </summary>
		private static void WriteRemoveEntityListItemMethod( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, string internalDataTypeName, string listVariableName, string entityName, string nameOfIdProperty, BaseEntityDeclarationNode entityDeclarationNode) {
			cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public void Remove{0}{1}( {1} existing{1} ) {{", listVariableName, internalDataTypeName );
			SourceCodeContext newSourceCodeContext = sourceCodeContext.CreateCopy();
			newSourceCodeContext.IncreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "{0}.Remove( existing{1} );", listVariableName, internalDataTypeName );
			if( entityName.IsNotEmpty() ) {
				// Example: entity Order with list Tags of Tag emits IntersectionTableEntries.Add(
				// OrderRepository.CreateTagsIntersectionTableEntry( <id name>, existingTag.Id,
				// "Delete" ) ).
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "IntersectionTableEntries.Add( {0}Repository.Create{1}IntersectionTableEntry( {2}, existing{3}.Id, \"Delete\" ) );", entityName, listVariableName, nameOfIdProperty, internalDataTypeName );
			}
			else {
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "DeletedChildrenManager.AddDeletedChild( existing{0} );", internalDataTypeName );
			}
			newSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
			cSharpOutput.WriteLine();
		}

		/// <summary>
		/// The generic list parameter is named new plus the override item type plus s, and each
		/// element is cast to the fully qualified override type for the base AddRange.
		/// </summary>
		private static void WriteOverrideListAddRangeMethod( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, string originalItemDataTypeName, string overrideItemDataTypeName, string originalistVariableName, string newListVariableName, string overrideFullyQualifiedName ) {
			cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public void AddRange{0}{1}<T>( List<T> new{1}s ) where T : BaseEntity {{", newListVariableName, overrideItemDataTypeName );
			SourceCodeContext newSourceCodeContext = sourceCodeContext.CreateCopy();
			newSourceCodeContext.IncreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "base.AddRange{0}{1}( new{2}s.Cast<{3}>().ToList() );", originalistVariableName, originalItemDataTypeName, overrideItemDataTypeName, overrideFullyQualifiedName );
			newSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
			cSharpOutput.WriteLine();
		}

		/// <summary>
		/// Generic bridge for AddRange; the parameter is named new plus the item type plus s,
		/// matching the typed AddRange.
		/// </summary>
		private static void WriteObjectListAddRangeMethod( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, string internalDataTypeName, string listVariableName ) {
			cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public void AddRange{0}{1}<T>( List<T> new{1}s ) where T : BaseEntity {{", listVariableName, internalDataTypeName );
			SourceCodeContext newSourceCodeContext = sourceCodeContext.CreateCopy();
			newSourceCodeContext.IncreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "AddRange{0}{1}( new{1}s.Cast<{1}>().ToList() );", listVariableName, internalDataTypeName );
			newSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
			cSharpOutput.WriteLine();
		}

		/// <summary>
		/// Adds each item through the typed Add, so every item gets the same AddedLinkedObjectIds
		/// and reload-guard handling as a single add. Adding a list to itself makes foreach throw
		/// InvalidOperationException, which is rethrown as ApplicationException naming the entity
		/// and list.
		/// </summary>
		private static void WriteEntityListAddRangeMethod( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, string internalDataTypeName, string listVariableName, string entityName ) {
			cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public void AddRange{0}{1}( List<{1}> new{1}s ) {{", listVariableName, internalDataTypeName );
			SourceCodeContext newSourceCodeContext = sourceCodeContext.CreateCopy();
			newSourceCodeContext.IncreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "try {" );
			newSourceCodeContext.IncreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "foreach( var currentItem in new{0}s ) {{", internalDataTypeName );
			newSourceCodeContext.IncreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "Add{0}{1}( currentItem );", listVariableName, internalDataTypeName );
			newSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
			newSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "catch( InvalidOperationException exception ) {" );
			newSourceCodeContext.IncreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "throw new ApplicationException( \"Error: Cannot add range a list into itself. Entity: {0} List: {1}\", exception );", entityName, listVariableName );
			newSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
			newSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
			cSharpOutput.WriteLine();
		}

		/// <summary>
		/// Adds each item through the typed child Add, so each gets its back-reference and new-item
		/// mark. No try or catch is written, so an InvalidOperationException from the loop reaches
		/// the caller unchanged.
		/// </summary>
		private static void WriteChildListAddRangeMethod( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, string internalDataTypeName, string listVariableName ) {
			cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public void AddRange{0}{1}( List<{1}> new{1}s ) {{", listVariableName, internalDataTypeName );
			SourceCodeContext newSourceCodeContext = sourceCodeContext.CreateCopy();
			newSourceCodeContext.IncreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "foreach( var currentItem in new{0}s ) {{", internalDataTypeName );
			newSourceCodeContext.IncreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "Add{0}{1}( currentItem );", listVariableName, internalDataTypeName );
			newSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
			newSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
			cSharpOutput.WriteLine();
		}

		/// <summary>
		/// Getters that include this check return null while BeingSerialized is true, before any
		/// change audit or query check, so serializing never triggers a lazy load. The generated
		/// return null compiles only in getters whose type accepts null.
		/// </summary>
		private static void WriteXmlSerializationShortCircuitCheck( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext ) {
			cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "// During XML Serialization return null" );
			cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "if( BeingSerialized ) {" );
			SourceCodeContext newSourceCodeContext = sourceCodeContext.CreateCopy();
			newSourceCodeContext.IncreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return null;" );
			newSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
			cSharpOutput.WriteLine();
		}

		/// <summary>
		/// During an audit, returns only registrations flagged AddedToCreateIntersectionEntry or
		/// still having EventRegistrationId 0. It reads _eventRegistrations directly, so this
		/// branch never starts a load.
		/// </summary>
		private static void WriteEventRegistrationListChangeAuditShortCircuitCheck( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext ) {
			cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "// During change auditing return only list members that are inserts" );
			cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "if (RepositoryStatus.ChangeAuditInProgress) {" );
			SourceCodeContext newSourceCodeContext = sourceCodeContext.CreateCopy();
			newSourceCodeContext.IncreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return _eventRegistrations.Where( eventRegistration => eventRegistration.AddedToCreateIntersectionEntry || eventRegistration.EventRegistrationId == 0 ).ToList();" );
			newSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
			cSharpOutput.WriteLine();
		}

		/// <summary>
		/// During an audit, the getter returns change detection instead of loading. A child
		/// reference returns DetectPropertyChanges on the field. A parent reference returns null.
		/// An optional reference passes the field and its key, with null turned into 0, by ref. A
		/// required reference calls DetectRequiredPropertyChanges with a label of entity name and
		/// variable name, such as "Order.Customer".
		/// </summary>
		private static void WriteChangeAuditShortCircuitCheck( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, VariableDeclarationNode referencedEntityVariableDeclarationNode, string entityName ) {
			string camelCaseName = referencedEntityVariableDeclarationNode.VariableName.ToCamelCase();
			SourceCodeContext newSourceCodeContext = sourceCodeContext.CreateCopy();
			// For User's Person reference, the audit branch returns only when the field holds the
			// fixed-name instance built by WriteQueryShortCircuitCheck or EntityHasChanges reports
			// no change. Otherwise the getter goes on to the load check, so for this reference an
			// audit does not always return here.
			if (entityName == "User" && referencedEntityVariableDeclarationNode.VariableName == "Person") {
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "// During change auditing return null if no changes are detected" );
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "if ( RepositoryStatus.ChangeAuditInProgress && ( ( _{0} != null && _{0}.FirstName == \"Jordan\" && _{0}.LastName == \"Placeholder\" ) || !EntityHasChanges( _{0} ) ) ) {{", camelCaseName );
				newSourceCodeContext.IncreaseTab();
				// ref needs an assignable variable, so the key is copied into a local with null
				// turned into 0. Any change that DetectPropertyChanges makes to that local is not
				// written back to the key property.
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "var {0}Id = {1}Id.GetValueOrDefault();", camelCaseName, referencedEntityVariableDeclarationNode.VariableName );
				cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return DetectPropertyChanges( _{0}, ref {0}Id );", camelCaseName );
			}
			else {
				cSharpOutput.WriteLine("".PadLeft(newSourceCodeContext.CurrentIndentationAmount) + "// During change auditing return null to prevent circular reference issues");
				cSharpOutput.WriteLine("".PadLeft(newSourceCodeContext.CurrentIndentationAmount) + "if ( RepositoryStatus.ChangeAuditInProgress ) {");
				newSourceCodeContext.IncreaseTab();
				if (referencedEntityVariableDeclarationNode.IsAChildEntityReference)
				{
					cSharpOutput.WriteLine("".PadLeft(newSourceCodeContext.CurrentIndentationAmount) + "return DetectPropertyChanges( _{0} );", camelCaseName);
				}
				else if (referencedEntityVariableDeclarationNode.IsReferenceToTheParentEntity)
				{
					cSharpOutput.WriteLine("".PadLeft(newSourceCodeContext.CurrentIndentationAmount) + "return null;");
				}
				else if (referencedEntityVariableDeclarationNode.VariableDataTypeQualifiedNameNode.MarkedAsOptional)
				{
					cSharpOutput.WriteLine("".PadLeft(newSourceCodeContext.CurrentIndentationAmount) + "var {0}Id = {1}Id.GetValueOrDefault();", camelCaseName, referencedEntityVariableDeclarationNode.VariableName);
					cSharpOutput.WriteLine("".PadLeft(newSourceCodeContext.CurrentIndentationAmount) + "return DetectPropertyChanges( _{0}, ref {0}Id );", camelCaseName);
				}
				else
				{
					// A required key is copied without conversion; as in the optional branch, the
					// ref call works on the local copy, not on the key property.
					cSharpOutput.WriteLine("".PadLeft(newSourceCodeContext.CurrentIndentationAmount) + "var {0}Id = {1}Id;", camelCaseName, referencedEntityVariableDeclarationNode.VariableName);
					cSharpOutput.WriteLine("".PadLeft(newSourceCodeContext.CurrentIndentationAmount) + "return DetectRequiredPropertyChanges( _{0}, ref {0}Id, \"{1}.{2}\" );", camelCaseName, entityName, referencedEntityVariableDeclarationNode.VariableName);
				}
			}
			newSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
			cSharpOutput.WriteLine();
		}

		/// <summary>
		/// Used by both list getters: during an audit the getter returns DetectListPropertyChanges
		/// on the backing field, without reading the list property or loading.
		/// </summary>
		private static void WriteListChangeAuditShortCircuitCheck( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext, string internalMemberName ) {
			cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "// During change auditing return only list members that have changed" );
			cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "if ( RepositoryStatus.ChangeAuditInProgress ) {" );
			SourceCodeContext newSourceCodeContext = sourceCodeContext.CreateCopy();
			newSourceCodeContext.IncreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return DetectListPropertyChanges( _{0} );", internalMemberName );
			newSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
			cSharpOutput.WriteLine();
		}

		/// <summary>
		/// Closes the region from WriteOpenRegion at the same indentation, which is why both read
		/// CurrentIndentationAmount from the unmodified sourceCodeContext.
		/// </summary>
		private static void WriteCloseRegion( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext ) {
			cSharpOutput.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "#endregion" );
			cSharpOutput.WriteLine();
		}
	}
}
