/*
 * Builds the C# text of a "Clone Support" region for one entity class from its parsed declaration
 * node. GenerateSource collects the output in a StringWriter, and WriteCloneSupport writes the
 * members in a fixed sequence: CreateNewCloneInstance, Clone, UpdateClone, optional
 * Update/Synchronize helpers, one of two SynchronizeProperties variants, and
 * SynchronizeBaseProperties. The generated Clone, UpdateClone and Synchronize helpers all route
 * through the generated SynchronizeProperties. That method first calls SynchronizeBaseProperties
 * to chain up to the base type and then copies the entity's own properties. Each writer starts
 * from CreateCopy of the context and pairs every IncreaseTab with a DecreaseTab.
 */
using System.IO;
using System.Linq;
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Common.Node;
using VelroLor.Grammar.Entity.Node;

namespace VelroLor.Grammar.Entity.CSharp.Writer
{
	/// <summary>
	/// Stateless generator: every member is static and writes into the StringWriter it is given, so
	/// one instance of the class is never needed.
	/// </summary>
	public class CloneSupportWriter
	{
		#region Public Methods

		/// <summary>
		/// Returns the whole region as one string. The caller's CurrentIndentationAmount is the
		/// base indentation for the region markers and for every generated member signature.
		/// </summary>
		public static string GenerateSource(SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode)
		{
			var cSharpOutput = new StringWriter();
			CloneSupportWriter.WriteCloneSupport(cSharpOutput, sourceCodeContext, entityDeclarationNode);
			return cSharpOutput.ToString();
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// The sequence of calls decides the layout of the generated region. The two branches below
		/// decide which members appear at all.
		/// </summary>
		private static void WriteCloneSupport(StringWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode)
		{
			WriteOpenRegion(cSharpOutput, sourceCodeContext);
			WriteCreateNewCloneInstanceMethod(cSharpOutput, sourceCodeContext, entityDeclarationNode.EntityQualifiedNameNode.Name);
			WriteOverrideCloneMethod(cSharpOutput, sourceCodeContext, entityDeclarationNode.EntityQualifiedNameNode.Name);
			WriteOverrideUpdateCloneMethod(cSharpOutput, sourceCodeContext, entityDeclarationNode.EntityQualifiedNameNode.Name);
			// The Update{Name} and Synchronize{Name} helpers are written only for an entity that
			// is a child or child-list entity and is not also a parent. A child that is itself a
			// parent gets neither helper.
			if (entityDeclarationNode.IsAChildEntity || entityDeclarationNode.IsAChildEntityList)
			{
				if (!entityDeclarationNode.IsAParentEntity)
				{
					WriteUpdateEntityMethod(cSharpOutput, sourceCodeContext, entityDeclarationNode.EntityQualifiedNameNode.Name);
					WriteSynchronizeEntityMethod(cSharpOutput, sourceCodeContext, entityDeclarationNode.EntityQualifiedNameNode.Name);
				}
			}
			// The enumeration variant is chosen by comparing the base type's short Name with
			// "EnumerationEntity". Any other base gets the general variant.
			if (entityDeclarationNode.BaseEntityQualifiedName.Name == "EnumerationEntity")			
				WriteEnumSynchronizePropertiesMethod(cSharpOutput, sourceCodeContext, entityDeclarationNode);			
			else			
				WriteSynchronizePropertiesMethod(cSharpOutput, sourceCodeContext, entityDeclarationNode);
			
			WriteSynchronizeBasePropertiesMethod(cSharpOutput, sourceCodeContext, entityDeclarationNode);
			WriteCloseRegion(cSharpOutput, sourceCodeContext);
		}

		private static void WriteOpenRegion(StringWriter cSharpOutput, SourceCodeContext sourceCodeContext)
		{
			cSharpOutput.WriteLine();
			// "".PadLeft(n) yields n spaces, so a context at 8 writes eight spaces followed by
			// "#region Clone Support". Every emitted line uses this same pattern.
			cSharpOutput.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "#region Clone Support");
			cSharpOutput.WriteLine();
		}

		private static void WriteCreateNewCloneInstanceMethod(StringWriter cSharpOutput, SourceCodeContext sourceCodeContext, string entityName)
		{
			var localSourceCodeContext = sourceCodeContext.CreateCopy();
			// Inside the interpolated string, the doubled brace "{{" emits a single "{" in the
			// output.
			cSharpOutput.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + $"internal override BaseEntity CreateNewCloneInstance() {{");
			localSourceCodeContext.IncreaseTab();
			// The generated factory creates a fresh instance of the concrete entity type through
			// its constructor that takes one bool argument.
			cSharpOutput.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + $"return new {entityName}( true );");
			localSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "}");
			cSharpOutput.WriteLine();
		}

		private static void WriteOverrideCloneMethod(StringWriter cSharpOutput, SourceCodeContext sourceCodeContext, string entityName)
		{
			var entityNameCamelCase = entityName.ToCamelCase();
			var localSourceCodeContext = sourceCodeContext.CreateCopy();
			cSharpOutput.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "public override BaseEntity Clone( BaseEntity newEntity, CloneManager cloneManager ) {");
			localSourceCodeContext.IncreaseTab();
			// The cast result is stored in a local because C# accepts only a variable, not a cast
			// expression, as a ref argument. The generated SynchronizeProperties takes its target
			// by ref.
			cSharpOutput.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + $"var {entityNameCamelCase}Entity = ( {entityName} )newEntity;");
			// In the generated Clone, this is the source and the passed-in newEntity is the target
			// that receives the copied values.
			cSharpOutput.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + $"return SynchronizeProperties( this, ref {entityNameCamelCase}Entity, cloneManager );");
			localSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "}");
			cSharpOutput.WriteLine();
		}

		private static void WriteOverrideUpdateCloneMethod(StringWriter cSharpOutput, SourceCodeContext sourceCodeContext, string entityName)
		{
			var entityNameCamelCase = entityName.ToCamelCase();
			var localSourceCodeContext = sourceCodeContext.CreateCopy();
			cSharpOutput.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "public override BaseEntity UpdateClone( BaseEntity originalEntity, CloneManager cloneManager ) {");
			localSourceCodeContext.IncreaseTab();
			// UpdateClone reverses the direction of Clone. Here this is the target, and
			// originalEntity supplies the values.
			cSharpOutput.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + $"var {entityNameCamelCase}Entity = ( {entityName} ) this;");
			cSharpOutput.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + $"var original{entityName}Entity = ( {entityName} ) originalEntity;");
			// Both locals are needed because the source is cast to the entity type and the target
			// must be a variable to pass by ref.
			cSharpOutput.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + $"return SynchronizeProperties( original{entityName}Entity, ref {entityNameCamelCase}Entity, cloneManager );");
			localSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "}");
			cSharpOutput.WriteLine();
		}

		private static void WriteUpdateEntityMethod(StringWriter cSharpOutput, SourceCodeContext sourceCodeContext, string entityName)
		{
			var localSourceCodeContext = sourceCodeContext.CreateCopy();
			// For entity "Item" this emits "private Item UpdateItem() {". The body hands this to a
			// HistoryCloneManager built with (true, false) and returns its UpdateClone result.
			cSharpOutput.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + $"private {entityName} Update{entityName}() {{");
			localSourceCodeContext.IncreaseTab();
			// The generated using block disposes the clone manager once the return value has been
			// computed.
			cSharpOutput.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "using( var cloneManager = new HistoryCloneManager( true, false ) ) {");
			localSourceCodeContext.IncreaseTab();
			cSharpOutput.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "return cloneManager.UpdateClone( this );");
			localSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "}");
			localSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "}");
		}

		private static void WriteSynchronizeEntityMethod(StringWriter cSharpOutput, SourceCodeContext sourceCodeContext, string entityName)
		{
			var localSourceCodeContext = sourceCodeContext.CreateCopy();
			cSharpOutput.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + $"private void Synchronize{entityName}( {entityName} clone ) {{");
			localSourceCodeContext.IncreaseTab();
			// The synchronize helper builds its HistoryCloneManager with the flags swapped,
			// (false, true), compared with the update helper.
			cSharpOutput.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "using ( var cloneManager = new HistoryCloneManager( false, true ) ) {");
			localSourceCodeContext.IncreaseTab();
			// A class instance cannot pass this by ref, so it is first copied into a local. The
			// clone argument is the source, and this entity is the target.
			cSharpOutput.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + $"var {entityName.ToCamelCase()} = this;");
			cSharpOutput.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + $"SynchronizeProperties( clone, ref {entityName.ToCamelCase()}, cloneManager );");
			localSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "}");
			localSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "}");
			cSharpOutput.WriteLine();
		}

		private static void WriteSynchronizePropertiesMethod(StringWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode)
		{
			var localSourceCodeContext = sourceCodeContext.CreateCopy();
			var entityName = entityDeclarationNode.EntityQualifiedNameNode.Name;
			// Generated signature: the original is the source, and the target is passed by ref.
			// When the original is null, the method returns null without touching the target.
			cSharpOutput.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + $"protected static {entityName} SynchronizeProperties( {entityName} original{entityName}, ref {entityName} new{entityName}, CloneManager cloneManager ) {{");
			localSourceCodeContext.IncreaseTab();
			cSharpOutput.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + $"if( original{entityName} != null ) {{");
			localSourceCodeContext.IncreaseTab();
			// The repository query flag is captured here and put back near the end of the
			// generated method, after all copying has finished.
			cSharpOutput.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "var previousRepositoryStatus = RepositoryStatus.QueriesAllowed;");
			cSharpOutput.WriteLine();
			// In the generated code, object copying keeps queries allowed. The other path disables
			// queries and also carries over the Id.
			cSharpOutput.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "if ( cloneManager.IsCopyingObjects ) {");
			localSourceCodeContext.IncreaseTab();
			cSharpOutput.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "RepositoryStatus.SetToQueriesAllowed();");
			localSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "}");
			cSharpOutput.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "else {");
			localSourceCodeContext.IncreaseTab();
			cSharpOutput.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "RepositoryStatus.SetToQueriesNotAllowed();");
			// The Id assignment is emitted only when the entity declares a variable named exactly
			// "Id". WriteProperties skips "Id", so the value is never assigned twice.
			if (entityDeclarationNode.EntityDeclarationBodyNode.VariableDeclarationNodes.Exists(variableDeclarationNode => variableDeclarationNode.VariableName == "Id"))
				cSharpOutput.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + $"new{entityName}.Id = original{entityName}.Id;");
			localSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "}");
			cSharpOutput.WriteLine();
			// The static IsCloning flag is saved and set for the duration of the copy, then
			// restored a few lines later in the generated code.
			cSharpOutput.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "var previousCloningStatus = CloneManager.IsCloning;");
			cSharpOutput.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "CloneManager.SetToIsCloning();");
			// Base-type properties are synchronized before this entity's own properties, which are
			// written next at the same indentation.
			cSharpOutput.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + $"SynchronizeBaseProperties( original{entityName}, ref new{entityName}, cloneManager );");
			WriteProperties(cSharpOutput, localSourceCodeContext, entityDeclarationNode);
			// Foreign-key Id assignments are emitted inside this generated block, so they run only
			// when the manager is not copying objects. The referenced objects themselves are
			// handled in WriteProperties on every path.
			cSharpOutput.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "if ( !cloneManager.IsCopyingObjects ) {");
			localSourceCodeContext.IncreaseTab();
			WriteForeignKeyProperties(cSharpOutput, localSourceCodeContext, entityDeclarationNode);
			localSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "}");
			cSharpOutput.WriteLine();
			// Each child entity list is merged through a method whose name is built by
			// concatenation. A list named "Lines" of "OrderLine" calls MergeRangeLinesOrderLine,
			// so that member must exist on the entity.
			foreach (var childEntityListDeclarationNode in entityDeclarationNode.EntityDeclarationBodyNode.ChildEntityListDeclarationNodes)			
				cSharpOutput.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + $"new{entityName}.MergeRange{childEntityListDeclarationNode.ListVariableName}{childEntityListDeclarationNode.EntityQualifiedNameNode.Name}( SynchronizeComplexProperties( cloneManager, original{entityName}.{childEntityListDeclarationNode.ListVariableName}, new{entityName}.{childEntityListDeclarationNode.ListVariableName} ) );");
			cSharpOutput.WriteLine();
			cSharpOutput.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "RepositoryStatus.QueriesAllowed = previousRepositoryStatus;");
			cSharpOutput.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "CloneManager.IsCloning = previousCloningStatus;");
			cSharpOutput.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + $"return new{entityName};");
			localSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "}");
			// Reached in the generated code only when the original is null.
			cSharpOutput.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "return null;");
			localSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "}");
			cSharpOutput.WriteLine();
		}

		/// <summary>
		/// The enumeration variant always disables queries, with no IsCopyingObjects branch. It
		/// brackets the copy with IsCopyingEnum, copies the Id after the base properties, and
		/// writes no foreign-key Id block and no child-list merges.
		/// </summary>
		private static void WriteEnumSynchronizePropertiesMethod(StringWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode)
		{
			var localSourceCodeContext = sourceCodeContext.CreateCopy();
			var entityName = entityDeclarationNode.EntityQualifiedNameNode.Name;
			cSharpOutput.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + $"protected static {entityName} SynchronizeProperties( {entityName} original{entityName}, ref {entityName} new{entityName}, CloneManager cloneManager ) {{");
			localSourceCodeContext.IncreaseTab();
			cSharpOutput.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + $"if( original{entityName} != null ) {{");
			localSourceCodeContext.IncreaseTab();
			cSharpOutput.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "var previousRepositoryStatus = RepositoryStatus.QueriesAllowed;");
			cSharpOutput.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "RepositoryStatus.SetToQueriesNotAllowed();");
			cSharpOutput.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "var previousCloningStatus = CloneManager.IsCloning;");
			cSharpOutput.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "CloneManager.SetToIsCloning();");
			cSharpOutput.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "cloneManager.IsCopyingEnum = true;");
			cSharpOutput.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + $"SynchronizeBaseProperties( original{entityName}, ref new{entityName}, cloneManager );");
			if (entityDeclarationNode.EntityDeclarationBodyNode.VariableDeclarationNodes.Exists(variableDeclarationNode => variableDeclarationNode.VariableName == "Id"))
				cSharpOutput.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + $"new{entityName}.Id = original{entityName}.Id;");
			WriteProperties(cSharpOutput, localSourceCodeContext, entityDeclarationNode);
			cSharpOutput.WriteLine();
			cSharpOutput.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "RepositoryStatus.QueriesAllowed = previousRepositoryStatus;");
			cSharpOutput.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "CloneManager.IsCloning = previousCloningStatus;");
			// IsCopyingEnum is set back to false rather than to a saved value, unlike the two
			// static flags above it.
			cSharpOutput.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "cloneManager.IsCopyingEnum = false;");
			cSharpOutput.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + $"return new{entityName};");
			localSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "}");
			cSharpOutput.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "return null;");
			localSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "}");
			cSharpOutput.WriteLine();
		}

		/// <summary>
		/// Writes one assignment line per property at the caller's current indentation, adding no
		/// tabs of its own. Both SynchronizeProperties variants call it.
		/// </summary>
		private static void WriteProperties(StringWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode)
		{
			var localSourceCodeContext = sourceCodeContext.CreateCopy();
			var entityName = entityDeclarationNode.EntityQualifiedNameNode.Name;
			// Cloneable-type and non-cloneable declarations are merged into one list, keeping that
			// sequence, so both kinds are handled by the same loop.
			var anyVariableDeclarationNodes = entityDeclarationNode.EntityDeclarationBodyNode.CloneableDataTypeVariableDeclarationNodes.ToList();
			anyVariableDeclarationNodes.AddRange(entityDeclarationNode.EntityDeclarationBodyNode.NonCloneableVariableDeclarationNodes);

			cSharpOutput.WriteLine();
			// Child entity references are copied through SynchronizeComplexProperty with the clone
			// manager. Every other variable is a plain assignment from original to new.
			foreach (var variableDeclaration in anyVariableDeclarationNodes.Where(variableDeclaration => variableDeclaration.VariableName != "Id"))
				if (variableDeclaration.IsAChildEntityReference)
					cSharpOutput.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + $"new{entityName}.{variableDeclaration.VariableName} = SynchronizeComplexProperty( cloneManager, original{entityName}.{variableDeclaration.VariableName}, new{entityName}.{variableDeclaration.VariableName} );");
				else
					cSharpOutput.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + $"new{entityName}.{variableDeclaration.VariableName} = original{entityName}.{variableDeclaration.VariableName};");

			// Foreign-key object references always go through SynchronizeComplexProperty. Their Id
			// values are written separately by WriteForeignKeyProperties.
			foreach (var foreignVariable in entityDeclarationNode.EntityDeclarationBodyNode.ForeignKeyVariableDeclarationNodes)
				cSharpOutput.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + $"new{entityName}.{foreignVariable.VariableName} = SynchronizeComplexProperty( cloneManager, original{entityName}.{foreignVariable.VariableName}, new{entityName}.{foreignVariable.VariableName} );");

			// The tests run in a fixed priority. A list-item change comes first, then an
			// integer-like type, then a plain type change. A declaration that matches none of the
			// three produces no output line.
			foreach (var changeTypeVariableDeclarationNode in entityDeclarationNode.EntityDeclarationBodyNode.ChangeTypeVariableDeclarationNodes)
			{
				if (changeTypeVariableDeclarationNode.IsChangeListItemTypeDeclaration)
					cSharpOutput.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + $"new{entityName}.MergeRange{changeTypeVariableDeclarationNode.NewPropertyName}{changeTypeVariableDeclarationNode.NewListItemDataTypeQualifiedNameNode.Name}( SynchronizeComplexProperties( cloneManager, original{entityName}.{changeTypeVariableDeclarationNode.NewPropertyName}, new{entityName}.{changeTypeVariableDeclarationNode.NewPropertyName} ) );");
				else if (changeTypeVariableDeclarationNode.CSharpDataType.Contains("int") && !entityDeclarationNode.IsIndirectDerivedChild)
					cSharpOutput.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + $"new{entityName}.{changeTypeVariableDeclarationNode.NewPropertyName} = original{entityName}.{changeTypeVariableDeclarationNode.NewPropertyName};");
				else if (changeTypeVariableDeclarationNode.IsChangeTypeDeclaration)
					cSharpOutput.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + $"new{entityName}.{changeTypeVariableDeclarationNode.NewPropertyName} = SynchronizeComplexProperty( cloneManager, original{entityName}.{changeTypeVariableDeclarationNode.NewPropertyName}, new{entityName}.{changeTypeVariableDeclarationNode.NewPropertyName} );");
			}

			// Entity lists use the same MergeRange naming as child lists, but take the item type
			// name from ListItemDataTypeNameNode.
			foreach (var entityListDeclarationNode in entityDeclarationNode.EntityDeclarationBodyNode.EntityListDeclarationNodes)			
				cSharpOutput.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + $"new{entityName}.MergeRange{entityListDeclarationNode.ListVariableName}{entityListDeclarationNode.ListItemDataTypeNameNode.Name}( SynchronizeComplexProperties( cloneManager, original{entityName}.{entityListDeclarationNode.ListVariableName}, new{entityName}.{entityListDeclarationNode.ListVariableName} ) );");
		}

		/// <summary>
		/// Emits only Id assignments. It is called with the context already one tab deeper, so its
		/// lines nest inside the generated "if ( !cloneManager.IsCopyingObjects )" block.
		/// </summary>
		private static void WriteForeignKeyProperties(StringWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode)
		{
			var localSourceCodeContext = sourceCodeContext.CreateCopy();
			var entityName = entityDeclarationNode.EntityQualifiedNameNode.Name;

			foreach (var foreignVariable in entityDeclarationNode.EntityDeclarationBodyNode.ForeignKeyVariableDeclarationNodes)
			{
				// A reference to the parent entity copies the property named by NameOfParentId.
				// Any other foreign key appends "Id" to the variable name, so variable "Customer"
				// yields "newX.CustomerId = originalX.CustomerId;".
				if (foreignVariable.IsReferenceToTheParentEntity)				
					cSharpOutput.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + $"new{entityName}.{foreignVariable.NameOfParentId} = original{entityName}.{foreignVariable.NameOfParentId};");				
				else				
					cSharpOutput.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + $"new{entityName}.{foreignVariable.VariableName}Id = original{entityName}.{foreignVariable.VariableName}Id;");
			}
		}

		/// <summary>
		/// Emits the link to the base type's synchronization. A non-derived entity, or one whose
		/// base is EnumerationEntity, calls BaseEntity.SynchronizeProperties. Otherwise it calls
		/// the base type's static SynchronizeProperties, which is the method this writer generates
		/// when the base type is generated too.
		/// </summary>
		private static void WriteSynchronizeBasePropertiesMethod(StringWriter cSharpOutput, SourceCodeContext sourceCodeContext, BaseEntityDeclarationNode entityDeclarationNode)
		{
			var localSourceCodeContext = sourceCodeContext.CreateCopy();
			var entityName = entityDeclarationNode.EntityQualifiedNameNode.Name;
			// This check uses ModelSpecificQualifiedName, whereas WriteCloneSupport tests the
			// short Name against "EnumerationEntity".
			var baseEntityQualifiedName = entityDeclarationNode.BaseEntityQualifiedName.ModelSpecificQualifiedName;
			cSharpOutput.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + $"private static void SynchronizeBaseProperties( {entityName} original{entityName}, ref {entityName} new{entityName}, CloneManager cloneManager ) {{");
			localSourceCodeContext.IncreaseTab();
			if (baseEntityQualifiedName == "EnumerationEntity" || !entityDeclarationNode.IsADerivedEntity)
			{
				// The upcast result goes into a local so it can be passed by ref to the base
				// method.
				cSharpOutput.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + $"var newEntity = ( BaseEntity ) new{entityName};");
				cSharpOutput.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + $"BaseEntity.SynchronizeProperties( original{entityName}, ref newEntity, cloneManager );");
			}
			else
			{
				// The local name is "new" followed by the camel-cased base type name, and it is
				// cast to the model-specific qualified base type.
				cSharpOutput.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + $"var new{entityDeclarationNode.BaseEntityQualifiedName.Name.ToCamelCase()} = ( {baseEntityQualifiedName} ) new{entityName};");
				cSharpOutput.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + $"{baseEntityQualifiedName}.SynchronizeProperties( original{entityName}, ref new{entityDeclarationNode.BaseEntityQualifiedName.Name.ToCamelCase()}, cloneManager );");
			}
			localSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine("".PadLeft(localSourceCodeContext.CurrentIndentationAmount) + "}");
			cSharpOutput.WriteLine();
		}

		private static void WriteCloseRegion(StringWriter cSharpOutput, SourceCodeContext sourceCodeContext)
		{
			// Closes the region at the same indentation as the opening marker, since both writers
			// read the unmodified caller context.
			cSharpOutput.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "#endregion");
			cSharpOutput.WriteLine();
		}

		#endregion
	}
}
