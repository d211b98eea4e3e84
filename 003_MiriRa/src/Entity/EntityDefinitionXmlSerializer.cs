/*
 * Converts entity definitions to and from an XML document whose root is an EntityDefinition
 * element. The XML covers identity and naming, description, namespace, based-on and merged-from
 * links, properties, enumeration entries, tags, events and data entries. Deserialize stores the
 * lookup dictionary and load context in fields, builds the entity shell in CreateEntity, and then
 * either populates it or, while its based-on chain still holds lazy references, queues the
 * population in PostDeserializationActions for the caller to run later. A reference absent from
 * the lookup raises UnprocessedDependency and aborts with null, becomes a lazy reference when a
 * handler throws CyclicDependencyException, or becomes a created missing entity when the load
 * context does not know it. Serialization writes the same sections in the same order, adding
 * optional attributes only when their values are present.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Exception;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using Renravel.Dal.Interface.DataCarrier;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.Common;
using MiriRa.CorrectionProcess;
using MiriRa.Data;
using MiriRa.Enumeration;
using MiriRa.Process;
using MiriRa.Project;
using MiriRa.TypeDefinition;
using MiriRa.View;

namespace MiriRa.Entity
{
	/// <summary>
	/// Keeps per-call state in fields, so one instance handles one deserialization at a time. The
	/// base class drives property and tag handling and calls back into the overrides here to
	/// resolve child entities and to decide whether a model counts as missing.
	/// </summary>
	[UsedImplicitly]
	public class EntityDefinitionXmlSerializer :
		EntityPropertyContainerXmlSerializer, IEntityDefinitionXmlSerializer, IDependencyXmlSerializer
	{
		/// <summary>
		/// Entities already deserialized, keyed by id. It is replaced on every Deserialize call and
		/// read when resolving based-on, merged-from and child-entity references.
		/// </summary>
		private IDictionary<Identifier, IEntityDefinition> LookupDictionary;
		/// <summary>
		/// Null for library-based loads and set for system-wide loads. IsMissingModel and
		/// CreateMissingModel branch on it.
		/// </summary>
		private ModelLoadContext ModelLoadContext;

		/// <summary>
		/// Library-based entry point: passing a null load context makes IsMissingModel return
		/// false, so every unresolved reference is reported through UnprocessedDependency instead
		/// of being replaced by a created missing entity.
		/// </summary>
		public IEntityDefinition Deserialize ( XDocument serializedEntityDefinition, LibraryDco libraryDco, IDictionary<Identifier, IEntityDefinition> entityLookup )
		{
			try
			{
				return Deserialize ( serializedEntityDefinition, libraryDco, entityLookup, null );
			}
			catch (Exception ex)
			{
				// The name and namespace extension are read inside ExceptionLogger.Try so that a
				// malformed document cannot throw again from inside the catch block and hide the
				// original exception.
				var name = ExceptionLogger.Try (() => 
					serializedEntityDefinition.RequiredElement ( "EntityDefinition" ).Attribute ( "EntityName" ).Value );
				var id = ExceptionLogger.Try (() => 
					serializedEntityDefinition.RequiredElement ( "EntityDefinition" ).OptionalAttribute ( "NamespaceExtension" ) );
				ExceptionLogger.LogException ( ex, "deserializing entity named [" + name + " (" + id + ")]" );
				// A bare throw rethrows the original exception with its stack trace intact after
				// logging.
				throw;
			}
		}

		/// <summary>
		/// Serializes the specified entity.
		/// </summary>
		/// <param name="entityToSerialize">Entity to serialize.</param>
		/// <exception cref="System.Runtime.Serialization.SerializationException">An error occurred serializing the entity.</exception>
		public XDocument Serialize ( IEntityDefinition entityToSerialize )
		{
			try
			{
				// The null check sits inside the try, so a null argument is also logged before it
				// propagates.
				Guard.NullArgument ( entityToSerialize, nameof(entityToSerialize) );
				var entityElement = SerializeEntity(entityToSerialize);
				// Based on element must be serialized at this level because it is lost in local or merged context
				if (entityToSerialize.BasedOn != null)
					entityElement.Add ( new XAttribute ("BasedOn", Convert.ToString ( entityToSerialize.BasedOn.Id ) ) );
				// The single entity element becomes the document root, which matches the
				// RequiredElement("EntityDefinition") lookup in Deserialize.
				return new XDocument ( entityElement );
			}
			catch (Exception exception)
			{
				// SerializeEntity has already wrapped failures in a SerializationException
				// carrying the entity name and id, so the exception logged here is usually that
				// wrapper.
				ExceptionLogger.LogException(exception, "serializing entity [{0}]", entityToSerialize);
				throw;
			}
		}

		/// <summary>
		/// Raised when a referenced entity is neither in the lookup nor counted as missing. A
		/// handler may throw CyclicDependencyException; some call sites catch it and continue with
		/// a lazy reference, while the merged-from path in CreateEntity does not.
		/// </summary>
		public event EventHandler<UnprocessedDependencyEventArgs> UnprocessedDependency;
		/// <summary>
		/// Population steps that are deferred until referenced models are resolved, keyed by entity
		/// so that each entity has at most one entry. This class only adds entries; running and
		/// clearing them is left to the caller.
		/// </summary>
		public Dictionary<IEntityDefinition, Action > PostDeserializationActions { get; private set; } = 
			new Dictionary<IEntityDefinition, Action> ();

		/// <summary>
		/// The fields are assigned before DeserializeEntity runs because every reference lookup
		/// reached from there, including the base-class callbacks, reads them.
		/// </summary>
		public IEntityDefinition Deserialize ( XDocument serializedEntityDefinition, LibraryDco libraryDco, IDictionary<Identifier, IEntityDefinition> entityLookup,
			ModelLoadContext modelLoadContext )
		{
			try
			{
				var element = serializedEntityDefinition.RequiredElement ( "EntityDefinition" );
				// This is the BasedOn attribute that Serialize writes on the root element; it is
				// passed on as the basedOn argument of DeserializeEntity.
				var libraryId = element.OptionalAttribute ( "BasedOn" );

				LookupDictionary = entityLookup;
				ModelLoadContext = modelLoadContext;

				// Returns null when a required dependency was reported as unprocessed or when
				// population failed.
				return DeserializeEntity ( element, libraryDco, libraryId );
			}
			catch (Exception ex)
			{
				var name = ExceptionLogger.Try (() => 
					serializedEntityDefinition.RequiredElement ( "EntityDefinition" ).Attribute ( "EntityName" ).Value );
				var id = ExceptionLogger.Try (() => 
					serializedEntityDefinition.RequiredElement ( "EntityDefinition" ).OptionalAttribute ( "NamespaceExtension" ) );
				ExceptionLogger.LogException ( ex, "deserializing entity named [" + name + " (" + id + ")]" );
				throw;
			}
		}

		/// <summary>
		/// Reads the MergedFrom attribute from the root of the stored XML without deserializing the
		/// whole entity. An empty value yields null, meaning the entity does not extend another
		/// one.
		/// </summary>
		public Identifier GetExtensionSourceId ( ModelDefinitionDco entityDefinitionDco )
		{
			try
			{
				var originalId = entityDefinitionDco.ModelDefinitionXml.Root.OptionalAttribute ( "MergedFrom" );
				return originalId.IsEmpty () ? null : Identifier.Parse ( originalId );
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException ( ex, "getting extension source ID for {0}", entityDefinitionDco );
				throw;
			}
		}

		/// <summary>
		/// Routes base-class dependency notifications to this class's public event. The event is
		/// invoked synchronously, so an exception thrown by a handler reaches the calling
		/// resolution code.
		/// </summary>
		protected override void OnUnprocessedDependency ( UnprocessedDependencyEventArgs eventArgs )
		{
			UnprocessedDependency?.Invoke ( this, eventArgs );
		}

		/// <summary>
		/// Throws only for models that IsMissingModel reports; with a null load context it never
		/// throws.
		/// </summary>
		protected override void VerifyModelIsKnown ( Identifier modelId, string context, string processingModel )
		{
			if (IsMissingModel ( modelId ))
			{
				throw new MissingDependencyException ( modelId, "Cannot find an entity with the ID " + modelId + " (" + context + ") while processing " + processingModel );
			}
		}

		/// <summary>
		/// Allows us to substitute missing entities with a light-weight model during system-wide library deserialization. Most other model deserialization methods,
		/// such as library-based, or group container-based, deserialization methods assume that missing dependencies were saved in their developed state.
		/// </summary>
		protected override bool IsMissingModel ( Identifier modelId )
		{
			// A model counts as missing only when a load context exists and does not know the id.
			// In a library-based load the result is always false, so absent references are
			// reported rather than replaced.
			bool result = false;
			// If the modelLoadContext is null, we are in a library-based deserialization scenario, and all dependencies were saved with their libraries.
			// Otherwise, we are in a system-wide deserialization scenario. If the context does not know about the model id, it has not been saved, and is
			// missing.
			if (ModelLoadContext != null && !ModelLoadContext.IsKnownModel ( modelId ))
				result = true;

			return result;
		}

		/// <summary>
		/// Returns false when a reference has to be reported as unprocessed, so that property
		/// deserialization stops. In override mode, an inherited child property is looked up by
		/// name (the first match) and remapped; when no property has that name, nothing changes and
		/// true is returned.
		/// </summary>
		protected override bool AddChildEntityProperty(IPropertiesProviderModelDefinition currentModelDefinition, 
			string propertyName, Identifier propertyId, Identifier childEntityId, bool isList, bool isOverride, OverrideMapping overrideMapping)
		{
			if (isOverride)
			{
				var @override = currentModelDefinition.Properties.ChildEntityProperties
					.FirstOrDefault(property => property.Name == propertyName);

				if (@override != null)
				{
					// An empty mapping skips target resolution, but ApplyOverride still runs with
					// it.
					if (overrideMapping != OverrideMapping.Empty)
					{
						// The override's target entity must be resolvable before ApplyOverride
						// runs. Whether a placeholder may stand in is decided by the target id.
						if (!LookupDictionary.TryGetValue(overrideMapping.ToId, out _))
						{
							if (!IsMissingModel(overrideMapping.ToId))
							{
								OnUnprocessedDependency(new UnprocessedDependencyEventArgs(currentModelDefinition.QualifiedName, Convert.ToString(overrideMapping.ToId)));
								return false;
							}

							// The missing target is created with the overridden property's current
							// child entity as its base model. The result is not stored here; the
							// lookup only has to succeed before ApplyOverride runs.
							CreateMissingModel(overrideMapping.ToId, currentModelDefinition.LibraryDefinition.LibraryDco, @override.ChildEntityDefinition);
						}
					}

					@override.ApplyOverride(overrideMapping);
				}

				return true;
			}

			// The else below belongs to the inner if. A child entity found in the lookup falls
			// straight through to the add.
			if (!LookupDictionary.TryGetValue(childEntityId, out var childEntity))
				if (!IsMissingModel(childEntityId))
				{
					try
					{
						// If a handler throws CyclicDependencyException, the property is still
						// added, pointing at a lazy entity that carries only the id. Otherwise the
						// method returns false.
						OnUnprocessedDependency(new UnprocessedDependencyEventArgs(currentModelDefinition.QualifiedName, Convert.ToString(childEntityId)));
						return false;
					}
					catch (CyclicDependencyException)
					{
						childEntity = new LazyEntityDefinition(childEntityId);
					}
				}
				else
				{
					var libraryDco = currentModelDefinition.LibraryDefinition.LibraryDco;
					// IsMissingModel was true here, which means a load context exists, so
					// CreateMissingModel returns a created entity rather than null.
					childEntity = CreateMissingModel(childEntityId, libraryDco, baseModelDefinition: null) as IEntityDefinition;
				}

			currentModelDefinition.Properties.AddChildEntityProperty(propertyName, propertyId, childEntity, isList);
			return true;
		}

		/// <summary>
		/// This method is used to create a missing entity context for the library-independent deserialization method.
		/// In this context, we only pass the ID and the library DCO--we don't have access to data adapters or other library data.
		/// Others might be able to use this constructor in other contexts as well.
		/// </summary>
		/// <param name="missingModelId">Missing model identifier.</param>
		/// <param name="libraryDco">Library that the entity belongs to.</param>
		protected override IModelDefinition CreateMissingModel ( Identifier missingModelId, LibraryDco libraryDco, IModelDefinition baseModelDefinition )
		{
			// Passes a null expected name because callers of this overload only know the id. The
			// private overload is used when the merged-from path knows a last known name.
			return CreateMissingModel ( null, missingModelId, libraryDco, baseModelDefinition );
		}

		/// <summary>
		/// Returns null when no load context is set. Otherwise EntityDefinitionService builds a
		/// missing entity for the given id, library and optional base model.
		/// </summary>
		private IModelDefinition CreateMissingModel ( string expectedName, Identifier missingModelId, LibraryDco libraryDco, IModelDefinition baseModelDefinition )
		{
			IEntityDefinition missingModel = null;
			// This first test should be unnecessary--this context should never execute when we don't have a model load context, but keep it just to be sure.
			if (ModelLoadContext != null)
				missingModel = EntityDefinitionService.Current.CreateMissingEntity ( expectedName, missingModelId, libraryDco, baseModelDefinition );

			return missingModel;
		}

		/// <summary>
		/// Fills one DataEntry from its DataValue children. An element that is empty, or holds
		/// empty text, sets the value to null. A property id that matches no property on the entity
		/// also leaves the value null.
		/// </summary>
		private void DeserializeEntityDataValueElements ( IEntityDefinition returnValue, XContainer serializedDataEntry, DataEntry dataEntry )
		{
			foreach (var serializedDataValue in serializedDataEntry.Descendants ( "DataValue" ))
			{
				// Descendants matches DataValue elements at any depth below the entry, not only
				// its direct children.
				var propertyId = Identifier.Parse ( serializedDataValue.RequiredAttribute ( "PropertyId" ) );

				object value = null;
				Identifier currencyId = null;

				if (serializedDataValue != null)
				{
					var property = returnValue.Properties.FirstOrDefault ( p => p.Id == propertyId );

					if (property is SimpleEntityDefinitionProperty)
					{
						var simpleProperty = (SimpleEntityDefinitionProperty)property;
						var typeDefinition = simpleProperty.DataType;

						if (typeDefinition is CurrencyTypeDefinition)
						{
							// For currency properties the currency id is read even when the amount
							// is empty, so an entry can carry a currency with a null value.
							currencyId = Identifier.Parse ( serializedDataValue.Attribute ( "CurrencyId" ).Value );
						}

						if (!serializedDataValue.IsEmpty && serializedDataValue.Value.IsNotEmpty ())
						{
							// A list type is unwrapped to its inner type, and each Value child is
							// parsed against that inner type.
							if (typeDefinition.IsList ())
							{
								typeDefinition = typeDefinition.InnerTypeDefinition;
								value = DeserializeEntityDataValueList ( typeDefinition, serializedDataValue );
							}
							else
							{
								value = DeserializeEntityDataValue ( typeDefinition, serializedDataValue );
							}
						}
					}
					else if (property is ChildEntityDefinitionProperty)
					{
						if (!serializedDataValue.IsEmpty && serializedDataValue.Value.IsNotEmpty ())
						{
							if (((ChildEntityDefinitionProperty)property).IsList)
							{
								// A child-entity list is stored as a List<object> of Identifiers,
								// one per Value child, in document order.
								var items = serializedDataValue.Descendants ( "Value" );
								var ids = new List<object> ();

								foreach (var item in items)
									ids.Add ( Identifier.Parse ( item.Value ) );

								value = ids;
							}
							else
								value = Identifier.Parse ( serializedDataValue.Value );
						}
					}
				}

				// The entry was created with a value slot for every simple and child property id,
				// which is what lets this indexer be used for each serialized property.
				var returnDataValue = dataEntry.DataValues[propertyId];
				returnDataValue.Value = value;
				returnDataValue.CurrencyId = currencyId;
			}
		}

		/// <summary>
		/// Returns null when CreateEntity reported an unprocessed dependency. Otherwise it returns
		/// the entity, populated now or queued for population later.
		/// </summary>
		private IEntityDefinition DeserializeEntity ( XElement serializedEntity, LibraryDco libraryDco, string basedOn )
		{
			var entity = CreateEntity ( serializedEntity, libraryDco, basedOn );
			if (entity == null)
				return null;

			// Defer population while any base in the chain is lazy or still holds lazy references
			var requiresPostDeserialization = false;
			// Walks the whole based-on chain up to its root. A single lazy link anywhere in the
			// chain is enough to defer population.
			for (var baseEntity = entity.BasedOn; baseEntity != null; baseEntity = baseEntity.BasedOn)
			{
				if (baseEntity is LazyEntityDefinition
					|| baseEntity.Properties.SimpleProperties.Any ( simpleProperty => simpleProperty.DataType is LazyComplexTypeDefinition )
					|| baseEntity.Properties.ChildEntityProperties.Any ( childProperty => childProperty.ChildEntityDefinition is LazyEntityDefinition ))
				{
					requiresPostDeserialization = true;
					break;
				}
			}

			if (requiresPostDeserialization)
			{
				// The entity is returned unpopulated, and later lookups can already find it by
				// reference. The deferred call's success flag is discarded because the dictionary
				// holds Action delegates.
				PostDeserializationActions [ entity ] = () => DeserializeEntity ( serializedEntity, entity );
				return entity;
			}

			// Population that reports failure makes this method return null even though the entity
			// object was already created.
			return DeserializeEntity ( serializedEntity, entity ) ? entity : null;
		}

        /// <summary>
        /// Population order matters: properties first, because data entries map values onto
        /// property ids; then enumeration entries, tags, events and data entries. Returns false
        /// when properties or enumeration entries report failure, leaving the entity partly
        /// populated.
        /// </summary>
        private bool DeserializeEntity ( XElement serializedEntity, IEntityDefinition returnValue )
		{
			try
			{
				// Only do refresh if we know we have a legit BasedOn (e.g. - Not lazy)
				if (!(returnValue.BasedOn is LazyEntityDefinition))
					returnValue.Refresh ();

				var returnSuccess = false;
				DeserializeEntityProperties ( serializedEntity, returnValue, out returnSuccess );
				if (!returnSuccess)
					return false;

				DeserializeEntityEnumeration ( serializedEntity, returnValue, out returnSuccess );
				if (!returnSuccess)
					return false;

				DeserializeTags ( serializedEntity, returnValue );
				DeserializeEntityEvents ( serializedEntity, returnValue );
				// The name is spelled as it stands; this call goes to the gatekeeper overload that
				// takes the element, not to DeserializeEntityDataEntries.
				DeseralizeEntityDataEntries ( serializedEntity, returnValue );

				return true;
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException ( ex, "populating entity " + returnValue + " from serialized element" );
				throw;
			}
		}

		private void DeseralizeEntityDataEntries ( XElement serializedEntity, IEntityDefinition returnValue )
		{
			// Enumeration entities keep their entries in the same DataEntries element, and those
			// are read by DeserializeEntityEnumeration instead.
			if (returnValue is IEnumerationEntityDefinition)
				return;

			var dataEntriesElement = serializedEntity.Element ( "DataEntries" );
			if (dataEntriesElement == null) return;

			// Add Data Entry after models are resolved (e.g. Based On and inter-related recursion models are hooked up)
			if (RequiresPostPresentationDeserialization ( returnValue ))
			{
				// When an action is already registered for this entity, it is kept and no second
				// one is added.
				if (!PostDeserializationActions.ContainsKey ( returnValue ))
					PostDeserializationActions [ returnValue ] = () => 
						DeserializeEntityDataEntries ( returnValue, dataEntriesElement );
			}
			else
			{
				DeserializeEntityDataEntries ( returnValue, dataEntriesElement );
			}
		}

		/// <summary>
		/// True when a simple property of this entity, not of its bases, has a lazy complex type.
		/// Values of such types cannot be interpreted until that type is resolved.
		/// </summary>
		private bool RequiresPostPresentationDeserialization ( IEntityDefinition returnValue )
		{
			return returnValue.Properties.SimpleProperties.Any(simpleProperty => simpleProperty.DataType is LazyComplexTypeDefinition); /* Reference recursion inside entity */ 
		}

		private void DeserializeEntityDataEntries ( IEntityDefinition returnValue, XElement dataEntriesElement )
		{
			// Each DataEntry element creates a new DataEntry that holds a value slot for every
			// simple and child property currently on the entity. Slots with no serialized
			// DataValue keep their defaults.
			foreach (var serializedDataEntry in dataEntriesElement.Descendants ( "DataEntry" ))
			{
				var id = Identifier.Parse ( serializedDataEntry.RequiredAttribute ( "DataEntryId" ) );
				// Union also removes duplicates, so a property object that appears in both lists
				// gets only one slot.
				var allProperties = returnValue.Properties.SimpleProperties.Union<EntityDefinitionProperty> ( returnValue.Properties.ChildEntityProperties );
				var returnEntry = new DataEntry ( DataEntryType.DataEntry, id, allProperties.Select ( p => p.Id ), returnValue );

				// Only in Localization Context
				var originatingViewIdValue = serializedDataEntry.OptionalAttribute ( "OriginatingViewId" );
				// An absent attribute leaves the originating ids unset. Only a present value is
				// parsed.
				if (originatingViewIdValue != null)
					returnEntry.OriginatingViewId = Identifier.Parse ( originatingViewIdValue );

				var originatingElementPackIdValue = serializedDataEntry.OptionalAttribute ( "OriginatingElementPackId" );
				if (originatingElementPackIdValue != null)
					returnEntry.OriginatingElementPackId = Identifier.Parse ( originatingElementPackIdValue );

				DeserializeEntityDataValueElements ( returnValue, serializedDataEntry, returnEntry );
				returnValue.DataEntries.Add ( returnEntry );
			}
		}

		/// <summary>
		/// Empty Value elements are skipped, so a null item written by GetDataValueItemElement
		/// disappears on reload. For example, the list [3, null, 5] is written as three Value
		/// elements and reads back as [3, 5].
		/// </summary>
		private object DeserializeEntityDataValueList ( ITypeDefinition typeDefinition, XContainer serializedDataValue )
		{
			var items = serializedDataValue.Descendants ( "Value" );
			var results = new List<object> ();

			foreach (var item in items)
			{
				if (!item.IsEmpty)
					results.Add ( DeserializeEntityDataValue ( typeDefinition, item ) );
			}

			return results;
		}

		/// <summary>
		/// The inverse of GetDataValueItemElement. Dates are read from tick counts, so "0" becomes
		/// DateTime.MinValue, and the result has an unspecified DateTimeKind. Currency and decimal
		/// values both parse to decimal, integer and sequence values parse to int, and entity or
		/// enum references parse to Identifier. Any other type returns null.
		/// </summary>
		private object DeserializeEntityDataValue ( ITypeDefinition typeDefinition, XElement serializedDataValue )
		{
			object value = null;

			if (typeDefinition is DateTypeDefinition)
				value = new DateTime ( long.Parse ( serializedDataValue.Value ) );
			else if (typeDefinition is CurrencyTypeDefinition)
				value = decimal.Parse ( serializedDataValue.Value );
			else if (typeDefinition is DecimalTypeDefinition)
				value = decimal.Parse ( serializedDataValue.Value );
			else if (typeDefinition is IntegerTypeDefinition)
				value = int.Parse ( serializedDataValue.Value );
			else if (typeDefinition is SequenceTypeDefinition)
				value = int.Parse ( serializedDataValue.Value );
			else if (typeDefinition is TextTypeDefinition)
				value = serializedDataValue.Value;
			else if (typeDefinition.Classification.HasFlag ( TypeDefinitionClassification.Entity )
				|| typeDefinition.Classification.HasFlag ( TypeDefinitionClassification.Enum ))
				value = Identifier.Parse ( serializedDataValue.Value );

			return value;
		}

		private IEntityDefinition CreateEntity ( XElement serializedEntity, LibraryDco packDco, string basedOn )
		{
			// The message promises an EntityDefinition element; Deserialize always passes the root
			// element found under that name.
			Guard.State ( serializedEntity.Name.LocalName != "EntityDefinition",
				"serializedEntity must be an entity element." );

			//get all entity attributes
			var namespaceExtension = serializedEntity.OptionalAttribute ( "NamespaceExtension" );
			var mergedFrom = serializedEntity.OptionalAttribute ( "MergedFrom" );
			var entityId = Identifier.Parse ( serializedEntity.RequiredAttribute ( "EntityId" ) );
			var descriptionElement = serializedEntity.Element ( "Description" );

			// The namespace refers to the library lazily, through its DCO, rather than to a loaded
			// library definition.
			var entityDefinitionNamespace = new NamespaceInfo ( namespaceExtension, new LazyLibraryDefinition ( packDco ), ModelType.Entity );
			var entityTypeValue = serializedEntity.OptionalAttribute ( "EntityType" );
			// A missing EntityType means a plain entity. On the local path, any other value
			// creates an enumeration entity.
			var entityType = entityTypeValue.IsNotEmpty () ? entityTypeValue.ToEnum<EntityDefinitionType> () : EntityDefinitionType.EntityDefinition;
			var targetChangeSetIdValue = serializedEntity.OptionalAttribute ( "TargetChangeSetId" );

			IEntityDefinition entity;
			// An empty MergedFrom means the entity is defined locally under its own name.
			// Otherwise it extends another entity and is identified by LastKnownName, which
			// mirrors the choice SerializeEntity makes between EntityName and LastKnownName.
			if (mergedFrom.IsEmpty ())
			{
				//created local entity
				var entityName = serializedEntity.RequiredAttribute ( "EntityName" );

				entity = entityType == EntityDefinitionType.EntityDefinition
					? (IEntityDefinition)new EntityDefinition ( entityName, entityId, packDco, entityDefinitionNamespace )
					: new EnumerationEntityDefinition ( entityName, entityId, packDco, entityDefinitionNamespace );

				//using the 'based on' loads an extended entity, which is read only.
				//If making an extended entity, the created from reference uses the id in the declared EntityId attribute, not the based on reference
			}
			else
			{
				var mergedFromId = Identifier.Parse ( mergedFrom );
				var lastKnownName = serializedEntity.RequiredAttribute ( "LastKnownName" );
				// The original entity is only needed to decide between the extended enumeration
				// and extended entity classes. The extension keeps just the merged-from id.
				if (!LookupDictionary.TryGetValue ( mergedFromId, out var originalEntity ))
				{
					if (!IsMissingModel ( mergedFromId ))
					{
						// On this path, a CyclicDependencyException thrown by a handler is not
						// caught and propagates to Deserialize.
						OnUnprocessedDependency ( new UnprocessedDependencyEventArgs ( "extended entity", Convert.ToString ( mergedFromId ) ) );
						return null;
					}
					else
					{
						// The missing original is created in a library other than the one being
						// loaded, as chosen by GetLibraryDcoForResourcePack.
						var missingModelDco = GetLibraryDcoForResourcePack ( packDco );
						originalEntity = CreateMissingModel ( lastKnownName, mergedFromId, missingModelDco, null ) as IEntityDefinition;
					}
				}

				entity = originalEntity is EnumerationEntityDefinition
				? (IEntityDefinition)new ExtendedEnumerationEntityDefinition ( lastKnownName, entityId, mergedFromId, packDco )
				{ Namespace = entityDefinitionNamespace }
				: new ExtendedEntityDefinition ( lastKnownName, entityId, mergedFromId, packDco ) { Namespace = entityDefinitionNamespace };
			}

			if (descriptionElement != null)
				entity.Description = descriptionElement.Value;

			// Based-on resolution runs after the extension branch and uses the same rules: the
			// lookup first, then report the dependency, fall back to a lazy reference on a cycle,
			// or create a missing entity when the load context does not know the id.
			if (!basedOn.IsEmpty ())
			{
				var basedOnId = Identifier.Parse ( basedOn );
				if (!LookupDictionary.TryGetValue ( basedOnId, out var basedOnEntity ))
				{
					if (!IsMissingModel ( basedOnId ))
					{
						try
						{
							OnUnprocessedDependency ( new UnprocessedDependencyEventArgs ( entity.QualifiedName, Convert.ToString ( basedOnId ) ) );
							return null;
						}
						catch (CyclicDependencyException)   // Deserialized based-on as LazyEntity and continue setting model object
						{
							basedOnEntity = new LazyEntityDefinition ( basedOnId );
						}
					}
					else //if false, we are in the system-wide deserialization wherein missing models will occur normally
					{
						basedOnEntity = CreateMissingModel ( basedOnId, packDco, null ) as IEntityDefinition;
					}
				}

				entity.BasedOn = basedOnEntity;
			}

			if (targetChangeSetIdValue.IsNotEmpty ())
				entity.TargetChangeSetId = Identifier.Parse ( targetChangeSetIdValue );

			return entity;
		}

		/// <summary>
		/// With no load context, returns null. Otherwise it prefers the library matching the first
		/// id in DependentUponLibraryIds, and failing that takes the first library in AllLibraries
		/// whose id differs from this library's. The result is null when no such library exists.
		/// </summary>
		private LibraryDco GetLibraryDcoForResourcePack ( LibraryDco libraryDco )
		{
			LibraryDco returnValue = null;

			if (ModelLoadContext != null)
			{
				if (libraryDco.DependentUponLibraryIds.FirstOrDefault () != null)
				{
					returnValue = ModelLoadContext.AllLibraries.FirstOrDefault ( currentLibraryDco =>
						object.Equals ( currentLibraryDco.Id, libraryDco.DependentUponLibraryIds.FirstOrDefault () ) );
				}

				if (returnValue == null)
				{
					//pick any other library.
					returnValue = ModelLoadContext.AllLibraries.FirstOrDefault ( currentLibraryDco => !object.Equals ( currentLibraryDco.Id, libraryDco.Id ) );
				}
			}

			return returnValue;
		}

		/// <summary>
		/// Builds the entity element without the BasedOn attribute, which Serialize adds. Any
		/// failure is wrapped in a SerializationException that names the entity's qualified name
		/// and id.
		/// </summary>
		private XElement SerializeEntity ( IEntityDefinition entity )
		{
			try
			{
				var entityElement = new XElement("EntityDefinition");
				// Extension / Namespace serialization
				var mergedEntity = entity as IExtendedEntityDefinition;
				// An extended entity whose MergedFrom is null is written like a local entity,
				// under EntityName.
				bool isMerged = mergedEntity != null && mergedEntity.MergedFrom != null;
				if (!isMerged)
					entityElement.Add(new XAttribute("EntityName", entity.Name));
				else
					entityElement.Add(new XAttribute("LastKnownName", mergedEntity.LastKnownName));

				// Entity ID | Description | Extension Definition etc
				entityElement.Add(
					new XAttribute("EntityId", entity.Id), 
					new XElement("Description", entity.Description.CoerceEmptyStringToNull()));

				if (entity.Namespace != null && entity.Namespace.NamespaceExtensionRoot.IsNotEmpty ())
					entityElement.Add(new XAttribute("NamespaceExtension", entity.Namespace.NamespaceExtensionRoot));

				// Plain entities get no EntityType attribute, and CreateEntity treats that absence
				// as a plain entity.
				if (entity is EnumerationEntityDefinition)
					entityElement.Add(new XAttribute("EntityType", EntityDefinitionType.Enumeration));

				if (isMerged)
					entityElement.Add(new XAttribute("MergedFrom", mergedEntity.MergedFrom.Id));

				if (entity.TargetChangeSetId != null)
					entityElement.Add(new XAttribute("TargetChangeSetId", entity.TargetChangeSetId));

				// This order matches the order in which DeserializeEntity reads the sections.
				SerializeEntityProperties(entity, entityElement);
				SerializeEntityEnumeration(entity, entityElement);
				SerializeTags(entity, entityElement);
				SerializeEntityEvents(entity, entityElement);
				SerializeEntityDataEntries(entity, entityElement);

				return entityElement;
			}
			catch (Exception exception)
			{
				throw new System.Runtime.Serialization.SerializationException(string.Format("Error serializing entity [Name: {0}] [ID: {1}]", entity.QualifiedName, entity.Id), exception);
			}
		}

		/// <summary>
		/// Enumeration entities are skipped here because SerializeEntityEnumeration writes their
		/// DataEntries element. Placeholder entries are never written.
		/// </summary>
		private void SerializeEntityDataEntries ( IEntityDefinition entity, XElement entityElement )
		{
			if (entity is IEnumerationEntityDefinition)
				return;
			if (entity.DataEntries.IsNullOrEmpty ())
				return; // Ignore Empty Serialization

			var dataEntriesElement = new XElement ( "DataEntries" );

			var allProperties = entity.Properties.SimpleProperties.Union<EntityDefinitionProperty> ( entity.Properties.ChildEntityProperties );
			foreach (var dataEntry in entity.DataEntries
				.Where ( dataEntry => !dataEntry.IsPlaceHolder ) )
			{
				var dataEntryElement = new XElement ( "DataEntry", new XAttribute ( "DataEntryId", dataEntry.Id ) );

				if (dataEntry.OriginatingViewId != null)		// Only in Localization Context
					dataEntryElement.Add ( new XAttribute ( "OriginatingViewId", dataEntry.OriginatingViewId ) );

				if (dataEntry.OriginatingElementPackId != null)	// Only in Localization Context
					dataEntryElement.Add ( new XAttribute ( "OriginatingElementPackId", dataEntry.OriginatingElementPackId ) );

				foreach (var property in allProperties)
				{
					// Serialization can change the entry: a property without a DataValue gets a
					// new one, so that every property is written and has a value slot on reload.
					if (dataEntry.DataValues.All(dataValue => dataValue.PropertyId != property.Id))
						AttachDataValue(property, dataEntry);
					
					var dataValueElement = GetDataValueElement(dataEntry, property);
					dataEntryElement.Add(dataValueElement);
				}

				dataEntriesElement.Add ( dataEntryElement );
			}

			entityElement.Add(dataEntriesElement);
		}


		/// <summary>
		/// Returns null for a property that is neither simple nor child-entity; XContainer.Add
		/// ignores null, so nothing is written for it.
		/// </summary>
		private XElement GetDataValueElement ( DataEntry dataEntry, EntityDefinitionProperty entityDefinitionProperty )
		{
			XElement dataValueElement = null;
			var dataValue = dataEntry.DataValues[entityDefinitionProperty.Id];
			var simpleProperty = entityDefinitionProperty as SimpleEntityDefinitionProperty;

			if (simpleProperty != null)
			{
				var typeDefinition = simpleProperty.DataType;
				if (typeDefinition.IsList ())
				{
					typeDefinition = typeDefinition.InnerTypeDefinition;
					dataValueElement = GetDataValueListElement ( typeDefinition, entityDefinitionProperty.Id, dataValue );
				}
				else
				{
					dataValueElement = GetDataValueSimpleElement ( typeDefinition, entityDefinitionProperty.Id, dataValue );
				}
			}
			else
			{
				var childProperty = entityDefinitionProperty as ChildEntityDefinitionProperty;
				if (childProperty != null)
				{
					dataValueElement = new XElement ( "DataValue", new XAttribute ( "PropertyId", entityDefinitionProperty.Id ) );
					if (dataValue != null)
					{
						// A list value must implement IList. Each item is written through
						// Convert.ToString, which for Identifier ids produces text that
						// DeserializeEntityDataValueElements parses back.
						if (childProperty.IsList && dataValue.Value != null)
						{
							//force it to be an IList
							foreach (var value in (IList)dataValue.Value)
							{
								var valueElement = new XElement ( "Value" ) { Value = Convert.ToString ( value ) };
								dataValueElement.Add ( valueElement );
							}
						}
						else if (dataValue.Value != null)
							dataValueElement.Value = Convert.ToString ( dataValue.Value );
					}
				}
			}

			return dataValueElement;
		}

		private void AttachDataValue ( EntityDefinitionProperty entityDefinitionProperty, DataEntry dataEntry )
		{
			var dataValue = new DataValue(entityDefinitionProperty.Id);
			var simpleProperty = entityDefinitionProperty as SimpleEntityDefinitionProperty;

			// A new currency value starts with the default currency id. Other new values carry
			// only the property id.
			if (simpleProperty != null && simpleProperty.DataType is CurrencyTypeDefinition)
				dataValue.CurrencyId = TypeDefinitionService.Current.GetDefaultCurrencyCodeId ();

			dataEntry.DataValues.Add ( dataValue );
		}

		/// <summary>
		/// A null list writes a DataValue with no Value children, which reads back as null because
		/// the element is empty.
		/// </summary>
		private XElement GetDataValueListElement ( ITypeDefinition typeDefinition, Identifier entityDefinitionPropertyId, DataValue dataValue )
		{
			var dataValueElement = new XElement ( "DataValue", new XAttribute ( "PropertyId", entityDefinitionPropertyId ) );
			var items = (IList)dataValue.Value;
			if (items != null)
			{
				foreach (var item in items)
				{
					var container = new XElement ( "Value" );
					container = GetDataValueItemElement ( container, typeDefinition, item );
					dataValueElement.Add ( container );
				}
			}

			return dataValueElement;
		}

		/// <summary>
		/// Can change the DataValue: a currency value without a currency id is given the default
		/// one, and an empty string is turned into null, so that it is written as an empty element
		/// and read back as null. Numbers go through Convert, which uses the current culture, as
		/// the Parse calls on the reading side also do.
		/// </summary>
		private XElement GetDataValueSimpleElement ( XElement dataValueElement, ITypeDefinition typeDefinition, DataValue dataValue )
		{
			if (dataValue != null)
			{
				if (typeDefinition is CurrencyTypeDefinition)
				{
					if (dataValue.CurrencyId == null)
						dataValue.CurrencyId = TypeDefinitionService.Current.GetDefaultCurrencyCodeId ();

					dataValueElement.Add ( new XAttribute ( "CurrencyId", dataValue.CurrencyId ) );
				}

				if (dataValue.Value != null && (dataValue.Value as string) == string.Empty)
					dataValue.Value = null;

				if (dataValue.Value != null)
				{
					if (dataValue.Value as string == string.Empty)
						dataValue.Value = null;

					if (typeDefinition is CurrencyTypeDefinition)
						dataValueElement.Value = Convert.ToString ( Convert.ToDecimal ( dataValue.Value ) );
					else if (typeDefinition is DateTypeDefinition)
						dataValueElement.Value = Convert.ToString ( Convert.ToDateTime ( dataValue.Value ).Ticks );
					else if (typeDefinition is DecimalTypeDefinition)
						dataValueElement.Value = Convert.ToString ( Convert.ToDecimal ( dataValue.Value ) );
					else if (typeDefinition is IntegerTypeDefinition)
						dataValueElement.Value = Convert.ToString ( Convert.ToInt32 ( dataValue.Value ) );
					else if (typeDefinition is SequenceTypeDefinition)
						dataValueElement.Value = Convert.ToString ( Convert.ToInt32 ( dataValue.Value ) );
					else if (typeDefinition is TextTypeDefinition)
						dataValueElement.Value = Convert.ToString ( dataValue.Value );
					else if (typeDefinition.Classification.HasFlag ( TypeDefinitionClassification.Entity )
						|| typeDefinition.Classification.HasFlag ( TypeDefinitionClassification.Enum ))
						dataValueElement.Value = Convert.ToString ( dataValue.Value );
				}
			}

			return dataValueElement;
		}

		/// <summary>
		/// A null item leaves the Value element empty, and DeserializeEntityDataValueList skips
		/// empty elements. A type that matches no branch also leaves the element empty.
		/// </summary>
		private XElement GetDataValueItemElement ( XElement dataValueElement, ITypeDefinition typeDefinition, object item )
		{
			if (item != null)
			{
				if (typeDefinition is CurrencyTypeDefinition)
					dataValueElement.Value = Convert.ToString ( Convert.ToDecimal ( item ) );
				else if (typeDefinition is DateTypeDefinition)
					dataValueElement.Value = Convert.ToString ( Convert.ToDateTime ( item ).Ticks );
				else if (typeDefinition is DecimalTypeDefinition)
					dataValueElement.Value = Convert.ToString ( Convert.ToDecimal ( item ) );
				else if (typeDefinition is IntegerTypeDefinition)
					dataValueElement.Value = Convert.ToString ( Convert.ToInt32 ( item ) );
				else if (typeDefinition is SequenceTypeDefinition)
					dataValueElement.Value = Convert.ToString ( Convert.ToInt32 ( item ) );
				else if (typeDefinition is TextTypeDefinition)
					dataValueElement.Value = Convert.ToString ( item );
				else if (typeDefinition.Classification.HasFlag ( TypeDefinitionClassification.Entity )
					|| typeDefinition.Classification.HasFlag ( TypeDefinitionClassification.Enum ))
					dataValueElement.Value = Convert.ToString ( item );
			}

			return dataValueElement;
		}

		private XElement GetDataValueSimpleElement ( ITypeDefinition typeDefinition, Identifier entityDefinitionPropertyId, DataValue dataValue )
		{
			var dataValueElement = new XElement ( "DataValue", new XAttribute ( "PropertyId", entityDefinitionPropertyId ) );
			return GetDataValueSimpleElement ( dataValueElement, typeDefinition, dataValue );
		}

		/// <summary>
		/// Each event becomes one Event element. The id, execution priority and process property id
		/// are always written; display name, tags, views and correction processes are written only
		/// when present.
		/// </summary>
		private void SerializeEntityEvents ( IEntityDefinition entity, XElement entityElement )
		{
			if (entity.Events.IsNullOrEmpty())		// Ignore Empty Serialization
				return;

			var eventsElement = new XElement("Events");
			foreach (var entityEvent in entity.Events)
			{
				var eventElement = new XElement("Event",
					new XAttribute("EventId", entityEvent.Id),
					new XAttribute("ExecutionPriority", entityEvent.ExecutionPriority),
					new XAttribute("PropertyId", entityEvent.ProcessPropertyId)
				);

				if (entityEvent.DisplayName != null)
					eventElement.Add(new XAttribute("DisplayName", entityEvent.DisplayName));

				if (entityEvent.Tags != null)
					eventElement.Add(new XAttribute("Tags", entityEvent.Tags));

				if (entityEvent.InputView != null)
					eventElement.Add(new XAttribute("InputViewId", entityEvent.InputView.Id));

				if (entityEvent.ResultView != null)
					eventElement.Add(new XAttribute("ResultViewId", entityEvent.ResultView.Id));

				// Only the ids of linked views and processes are written. DeserializeEntityEvents
				// restores them as lazy definitions carrying those ids.
				if (entityEvent.ReversalProcessDefinition != null)
					eventElement.Add(new XAttribute("ReversalProcessId", entityEvent.ReversalProcessDefinition.Id));

				if (entityEvent.RedoProcessDefinition != null)
					eventElement.Add(new XAttribute("RedoProcessId", entityEvent.RedoProcessDefinition.Id));

				eventsElement.Add(eventElement);
			}

			entityElement.Add(eventsElement);
		}

		private void SerializeEntityEnumeration(IEntityDefinition entity, XElement entityElement)
		{
			// Only EnumerationEntityDefinition instances that already have an entry collection are
			// written here.
			if (!(entity is EnumerationEntityDefinition) || entity.EnumerationEntries == null)
				return;

			var dataEntriesElement = new XElement("DataEntries",
				new XAttribute("KeyProperty", entity.EnumerationEntries.Key)
			);

			foreach (var enumEntry in entity.EnumerationEntries)
			{
				// Entries with IsMerged set are left out, so only entries the entity owns are
				// written.
				if (enumEntry.IsMerged == false)
				{
					var dataEntryElement = new XElement("DataEntry");
					dataEntryElement.Add(new XAttribute("DataEntryId", enumEntry.Id));

					foreach (var enumValue in enumEntry.DataValues)
					{
						// Each data value stores its value as element text and its key in the
						// Property attribute, which DeserializeEntityEnumeration reads back into a
						// string dictionary.
						var dataValueElement = new XElement("DataValue", enumValue.Value);
						dataValueElement.Add(new XAttribute("Property", enumValue.Key));
						dataEntryElement.Add(dataValueElement);
					}

					dataEntriesElement.Add(dataEntryElement);
				}
			}

			entityElement.Add(dataEntriesElement);
		}

		/// <summary>
		/// In the shown code, success is never set to false; an entity that is not an enumeration,
		/// or has no DataEntries element, returns immediately with success true.
		/// </summary>
		private void DeserializeEntityEnumeration(XElement entityElement, IEntityDefinition entity, out bool success)
		{
			success = true;
			// Enums require owned entries in DataEntries
			var enumEntity = entity as EnumerationEntityDefinition;
			if (enumEntity == null)
				return;

			var dataEntriesElement = entityElement.Element("DataEntries");
			if (dataEntriesElement != null)
			{
				var keyProperty = dataEntriesElement.RequiredAttribute("KeyProperty");

				// An existing collection is kept and new entries are appended to it; only a
				// missing collection is created, using the serialized key property.
				if (enumEntity.EnumerationEntries == null)
					enumEntity.CreateEnumerationEntryCollection(keyProperty);

				foreach (var dataEntryElement in dataEntriesElement.Descendants("DataEntry"))
				{
					// An entry without DataEntryId gets a newly generated Guid, so its id changes
					// on every load.
					var id = Identifier.Parse(dataEntryElement.OptionalAttribute("DataEntryId", Guid.NewGuid().ToString()));

					var dataEntriesElements = dataEntryElement.Descendants("DataValue");
					var dataValues = new Dictionary<string, string>();

					foreach (var dataValueElement in dataEntriesElements)
					{
						var key = dataValueElement.RequiredAttribute("Property");
						var value = dataValueElement.Value;

						// A repeated Property key within one entry makes Dictionary.Add throw,
						// which aborts the load.
						dataValues.Add(key, value);
					}

					enumEntity.EnumerationEntries.Add(new EnumerationEntry(enumEntity, dataValues) { Id = id });
				}
			}
		}

		/// <summary>
		///     Deserializes the events of the entity definition.
		/// </summary>
		/// <param name="entityElement">The serialized entity definition.</param>
		/// <param name="entity">The entity to deserialize events to.</param>
		private void DeserializeEntityEvents(XElement entityElement, IEntityDefinition entity)
		{
			// An entity without an Events element gets no events. Each Event element is appended
			// to the entity's existing Events collection.
			var entityEvents = entityElement.Element ( "Events" );
			if (entityEvents != null)
				foreach (var eventElement in entityEvents.Descendants ( "Event" ))
				{
					var id = Identifier.Parse ( eventElement.RequiredAttribute ( "EventId" ) );
					var executionPriority = eventElement.RequiredAttribute ( "ExecutionPriority" );
					var displayName = eventElement.OptionalAttribute ( "DisplayName" );
					var tags = eventElement.OptionalAttribute ( "Tags" );
					var inputViewId = eventElement.OptionalAttribute ( "InputViewId" );
					var resultViewId = eventElement.OptionalAttribute ( "ResultViewId" );

					var inputView = inputViewId.IsEmpty () ? null : new LazyViewDefinition ( Identifier.Parse ( inputViewId ) );
					var resultView = resultViewId.IsEmpty () ? null : new LazyViewDefinition ( Identifier.Parse ( resultViewId ) );

					var processPropertyId = Identifier.Parse ( eventElement.RequiredAttribute ( "PropertyId" ) );
					// ExecutionPriority must parse as an int; a non-numeric value makes int.Parse
					// throw.
					var entityEvent = new EventDefinition ( id, displayName, entity, processPropertyId, tags, int.Parse(executionPriority), inputView, resultView );

					var reversalProcessIdValue = eventElement.OptionalAttribute ( "ReversalProcessId" );
					if (reversalProcessIdValue != null)
					{
						var reversalProcessId = Identifier.Parse ( reversalProcessIdValue );
						// The reversal and redo processes are attached as lazy definitions that
						// carry only their ids.
						entityEvent.ReversalProcessDefinition = new LazyCorrectionProcessDefinition ( reversalProcessId );
					}

					var redoProcessIdValue = eventElement.OptionalAttribute ( "RedoProcessId" );
					if (redoProcessIdValue != null)
					{
						var redoProcessId = Identifier.Parse ( redoProcessIdValue );
						entityEvent.RedoProcessDefinition = new LazyCorrectionProcessDefinition ( redoProcessId );
					}

					entity.Events.Add ( entityEvent );
				}
		}
	}
}
