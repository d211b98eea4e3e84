/*
 * Converts the locally implemented properties of an entity-like model definition to and from XML
 * Property elements. Serialization writes the common attributes (runtime type name, name, id,
 * optional flag, override and replacement mappings) and then lets a private visitor add attributes
 * specific to each property type. Deserialization reads each element back and dispatches on its
 * Type name to the simple, child or data-transfer handler. When a referenced data type is not
 * loaded yet, those handlers defer through OnUnprocessedDependency, create a placeholder model, or
 * fall back to a lazy type definition. Subclasses decide missing-model handling, dependency
 * signalling and child properties through the abstract members.
 */
using Renravel.Common;
using Renravel.Common.Exception;
using Renravel.Common.Identifiers;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.Common;
using MiriRa.TypeDefinition;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Linq;

namespace MiriRa.Entity
{
	public abstract class EntityPropertyContainerXmlSerializer : ModelDefinitionXmlSerializer
    {
		/// <summary>
		/// Callers treat a normal return as "this entity must wait for the named dependency" and
		/// stop with false. A CyclicDependencyException thrown from here is caught instead and
		/// replaced by a lazy type definition.
		/// </summary>
		protected abstract void OnUnprocessedDependency(UnprocessedDependencyEventArgs eventArgs);

        [MethodImpl(MethodImplOptions.NoInlining)]
		protected void SerializeEntityProperties(IPropertiesProviderModelDefinition entityDefinition, XElement xElement)
		{
			// A single visitor is reused for every property. SerializedProperty is replaced with a
			// fresh element before each Accept, so attributes never carry over from one property
			// to the next.
			EntityPropertyContainerXmlSerializer.EntityDefinitionPropertyVisitorImplementation entityDefinitionPropertyVisitorImplementation = new EntityPropertyContainerXmlSerializer.EntityDefinitionPropertyVisitorImplementation();
            // Only properties for which DetermineIfLocalImplementation(false) returns true are
            // written; all others produce no element.
            foreach (EntityDefinitionProperty entityDefinitionProperty in entityDefinition.Properties.ManagedProperties.Where((EntityDefinitionProperty property) => property.DetermineIfLocalImplementation(false)))
			{
				// Unnamed properties are skipped entirely, because the reader requires a
				// PropertyName attribute.
				if (entityDefinitionProperty.Name != null)
				{
					// Type holds the property's runtime class name. The reader compares it with
					// typeof(...).Name to choose a handler, so renaming a property class breaks
					// reading of existing XML.
					entityDefinitionPropertyVisitorImplementation.SerializedProperty = new XElement(
						"Property", 
						new object[]
						{
							new XAttribute("Type", entityDefinitionProperty.GetType().Name),
							new XAttribute("PropertyName", entityDefinitionProperty.Name)
						});
					// PropertyId is optional. On read, a missing or empty attribute becomes a null
					// Identifier.
					if (entityDefinitionProperty.Id != null)
					{
						entityDefinitionPropertyVisitorImplementation.SerializedProperty.Add(new XAttribute("PropertyId", entityDefinitionProperty.Id));
					}
					SimpleEntityDefinitionProperty simpleEntityDefinitionProperty = entityDefinitionProperty as SimpleEntityDefinitionProperty;
					if (simpleEntityDefinitionProperty != null)
					{
						// IsOptional for simple properties is written here rather than in the
						// visitor, and DeserializeSimpleProperty reads it as required.
						entityDefinitionPropertyVisitorImplementation.SerializedProperty.Add(new XAttribute("IsOptional", simpleEntityDefinitionProperty.IsOptional));
					}
					// IsOverride is set whenever an effective mapping exists. Mapping and
					// ReplacementMapping are written independently, so an element can carry
					// either, both or neither.
					if (entityDefinitionProperty.EffectiveMapping != OverrideMapping.Empty)
					{
						entityDefinitionPropertyVisitorImplementation.SerializedProperty.Add(new XAttribute("IsOverride", true));
						if (entityDefinitionProperty.OverrideMapping != OverrideMapping.Empty)
						{
							entityDefinitionPropertyVisitorImplementation.SerializedProperty.Add(new XElement("Mapping", new object[]
							{
								new XAttribute("From", entityDefinitionProperty.OverrideMapping.FromId),
								new XAttribute("To", entityDefinitionProperty.OverrideMapping.ToId)
							}));
						}
						// When both mapping elements are present, the reader uses Mapping and
						// ignores ReplacementMapping.
						if (entityDefinitionProperty.ReplacementMapping != OverrideMapping.Empty)
						{
							entityDefinitionPropertyVisitorImplementation.SerializedProperty.Add(new XElement("ReplacementMapping", new object[]
							{
								new XAttribute("From", entityDefinitionProperty.ReplacementMapping.FromId),
								new XAttribute("To", entityDefinitionProperty.ReplacementMapping.ToId)
							}));
						}
					}
					// The visitor adds type-specific attributes to the element built above. Only
					// after that is the completed element appended to the container.
					entityDefinitionProperty.Accept(entityDefinitionPropertyVisitorImplementation);
					xElement.Add(entityDefinitionPropertyVisitorImplementation.SerializedProperty);
				}
			}
		}

        [MethodImpl(MethodImplOptions.NoInlining)]
		protected void DeserializeEntityProperties(XElement serializedEntity, IPropertiesProviderModelDefinition currentEntityDefinition, out bool successful)
		{
			// Starts as true, so a container with no Property elements, or only elements with
			// unrecognised Type names, still reports success.
			successful = true;
			foreach (XElement propertyElement in serializedEntity.Elements("Property"))
			{
				string typeName = propertyElement.RequiredAttribute("Type");
				string propertyName = propertyElement.RequiredAttribute("PropertyName");
				bool isOverride = propertyElement.OptionalAttribute<bool>("IsOverride", false);
				// OptionalAttribute is read twice: once to test for a non-empty value, and once to
				// parse it.
				Identifier propertyId = propertyElement.OptionalAttribute("PropertyId").IsNotEmpty() ? Identifier.Parse(propertyElement.OptionalAttribute("PropertyId")) : null;
				OverrideMapping overrideMapping = OverrideMapping.Empty;
				// Mapping elements are read only when IsOverride is true; otherwise they are
				// ignored and the mapping stays Empty.
				if (isOverride)
				{
					XElement mappingElement = propertyElement.Element("Mapping");
					if (mappingElement != null)
					{
						overrideMapping = new OverrideMapping(Identifier.Parse(mappingElement.RequiredAttribute("From")), Identifier.Parse(mappingElement.RequiredAttribute("To")));
					}
					else
					{
						mappingElement = propertyElement.Element("ReplacementMapping");
						if (mappingElement != null)
						{
							overrideMapping = new OverrideMapping(Identifier.Parse(mappingElement.RequiredAttribute("From")), Identifier.Parse(mappingElement.RequiredAttribute("To")));
						}
					}
				}
				// The three checks are separate ifs. A Type matching none of them, such as
				// ProcessEntityDefinitionProperty, adds nothing and leaves successful unchanged.
				if (typeName == typeof(SimpleEntityDefinitionProperty).Name)
				{
					Identifier dataTypeId = Identifier.Parse(propertyElement.RequiredAttribute("DataType"));
					bool isOptional = propertyElement.RequiredAttribute<bool>("IsOptional");
					successful = this.DeserializeSimpleProperty(currentEntityDefinition, propertyName, propertyId, dataTypeId, isOptional, isOverride, overrideMapping);
				}
				if (typeName == typeof(ChildEntityDefinitionProperty).Name)
				{
					string id = propertyElement.RequiredAttribute("EntityDefinition");
					bool isList = propertyElement.OptionalAttribute<bool>("IsList");
					successful = this.AddChildEntityProperty(currentEntityDefinition, propertyName, propertyId, Identifier.Parse(id), isList, isOverride, overrideMapping);
				}
				if (typeName == typeof(DataTransferEntityDefinitionProperty).Name)
				{
					Identifier dataTypeId = Identifier.Parse(propertyElement.RequiredAttribute("DataType"));
					bool isOptional = propertyElement.OptionalAttribute<bool>("IsOptional", false);
					string contractName = propertyElement.OptionalAttribute("ContractName");
					string contractType = propertyElement.OptionalAttribute("ContractType");
					int number = propertyElement.OptionalAttribute<int>("Number", 0);
					bool isPinned = propertyElement.OptionalAttribute<bool>("IsPinned", false);
					successful = this.DeserializeDataTransferProperty(currentEntityDefinition, propertyName, propertyId, dataTypeId, isOptional, contractName, contractType, isOverride, overrideMapping, number, isPinned);
				}
				// Reading stops at the first handler that returns false, meaning one that raised
				// an unprocessed dependency. Later Property elements are not read in this call,
				// and successful stays false.
				if (!successful)
				{
					break;
				}
			}
		}

        /// <summary>
        /// Returns false only after OnUnprocessedDependency returns normally. Every other path
        /// returns true, including an override whose property id matches no existing simple
        /// property.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
		private bool DeserializeSimpleProperty(IPropertiesProviderModelDefinition currentEntityDefinition, string propertyName, Identifier propertyId, Identifier dataTypeId, bool isOptional, bool isOverride, OverrideMapping overrideMapping)
		{
			ITypeDefinition typeDefinition = TypeDefinitionService.Current.FindById(dataTypeId);
			// The primary identifier names the model that owns the data type. It is compared with
			// the entity's own id and passed to the missing-model checks.
			Identifier primaryIdentifier = Identifier.ExtractPrimaryIdentifier(dataTypeId);
			// In the override path an existing simple property, matched by Id, is modified rather
			// than a new one being added. With no match nothing changes.
			if (isOverride)
			{
				SimpleEntityDefinitionProperty simpleEntityDefinitionProperty = currentEntityDefinition.Properties.SimpleProperties.FirstOrDefault((SimpleEntityDefinitionProperty property) => property.Id == propertyId);
				if (simpleEntityDefinitionProperty != null)
				{
					if (overrideMapping != OverrideMapping.Empty)
					{
						bool overrideApplied = false;
						// Dependency handling is entered only when neither the mapping's target
						// type nor the declared data type can be found. In every other case the
						// mapping is applied directly.
						if (TypeDefinitionService.Current.FindById(overrideMapping.ToId) == null && typeDefinition == null)
						{
							if (!this.IsMissingModel(primaryIdentifier))
							{
								try
								{
									this.OnUnprocessedDependency(new UnprocessedDependencyEventArgs(currentEntityDefinition.QualifiedName, dataTypeId.Value));
									return false;
								}
								catch (CyclicDependencyException)
								{
									// On a cycle, the property is overridden with a lazy type
									// built from dataTypeId instead of the mapping.
									// overrideApplied stops the mapping from being applied
									// afterwards.
									typeDefinition = new LazyComplexTypeDefinition(dataTypeId);
									simpleEntityDefinitionProperty.ApplyOverride(typeDefinition);
									overrideApplied = true;
								}
							}
							else
							{
								// The placeholder model is created with the property's current
								// data type model as its base, and the method then falls through
								// to apply the mapping.
								this.CreateMissingModel(primaryIdentifier, currentEntityDefinition.LibraryDefinition.LibraryDco, simpleEntityDefinitionProperty.DataType.InnerTypeDefinition.ModelDefinition);
							}
						}
						if (!overrideApplied)
						{
							simpleEntityDefinitionProperty.ApplyOverride(overrideMapping);
						}
					}
					else
					{
						// An override without a mapping replaces the data type with the lookup
						// result, which can be null here.
						simpleEntityDefinitionProperty.DataType = TypeDefinitionService.Current.FindById(dataTypeId);
					}
				}
				return true;
			}
			if (typeDefinition == null)
			{
				// Self-reference case. For example, if the entity's Id is X and the property's
				// data type has primary identifier X, a lazy type is used instead of waiting on
				// the entity itself.
				if (primaryIdentifier == currentEntityDefinition.Id)
				{
					typeDefinition = new LazyComplexTypeDefinition(dataTypeId);
				}
				else if (!this.IsMissingModel(primaryIdentifier))
				{
					try
					{
						this.OnUnprocessedDependency(new UnprocessedDependencyEventArgs(currentEntityDefinition.QualifiedName, dataTypeId.Value));
						return false;
					}
					catch (CyclicDependencyException)
					{
						typeDefinition = new LazyComplexTypeDefinition(dataTypeId);
					}
				}
				else
				{
					// The placeholder model gets no base model, and the property then refers to it
					// through a lazy type definition.
					this.CreateMissingModel(primaryIdentifier, currentEntityDefinition.LibraryDefinition.LibraryDco, null);
					typeDefinition = new LazyComplexTypeDefinition(dataTypeId);
				}
			}
			currentEntityDefinition.Properties.AddSimpleProperty(propertyName, propertyId, typeDefinition, isOptional);
			return true;
		}

        /// <summary>
        /// Same resolution rules as DeserializeSimpleProperty, but applied to data-transfer
        /// properties. Contract name and type, number and pinned flag are also passed to
        /// AddDataTransferProperty.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
		private bool DeserializeDataTransferProperty(IPropertiesProviderModelDefinition currentEntityDefinition, string propertyName, Identifier propertyId, Identifier dataTypeId, bool isOptional, string contractName, string contractType, bool isOverride, OverrideMapping overrideMapping, int number, bool isPinned)
		{
			ITypeDefinition typeDefinition = TypeDefinitionService.Current.FindById(dataTypeId);
			Identifier primaryIdentifier = Identifier.ExtractPrimaryIdentifier(dataTypeId);
			if (isOverride)
			{
				DataTransferEntityDefinitionProperty dataTransferEntityDefinitionProperty = currentEntityDefinition.Properties.DataTransferProperties.FirstOrDefault((DataTransferEntityDefinitionProperty property) => property.Id == propertyId);
				if (dataTransferEntityDefinitionProperty != null)
				{
					if (overrideMapping != OverrideMapping.Empty)
					{
						bool overrideApplied = false;
						if (TypeDefinitionService.Current.FindById(overrideMapping.ToId) == null && typeDefinition == null)
						{
							if (!this.IsMissingModel(primaryIdentifier))
							{
								try
								{
									this.OnUnprocessedDependency(new UnprocessedDependencyEventArgs(currentEntityDefinition.QualifiedName, dataTypeId.Value));
									return false;
								}
								catch (CyclicDependencyException)
								{
									typeDefinition = new LazyComplexTypeDefinition(dataTypeId);
									dataTransferEntityDefinitionProperty.ApplyOverride(typeDefinition);
									overrideApplied = true;
								}
							}
							else
							{
								// As in the simple case, the existing property's current data type
								// model becomes the base of the placeholder model.
								this.CreateMissingModel(primaryIdentifier, currentEntityDefinition.LibraryDefinition.LibraryDco, dataTransferEntityDefinitionProperty.DataType.InnerTypeDefinition.ModelDefinition);
							}
						}
						if (!overrideApplied)
						{
							dataTransferEntityDefinitionProperty.ApplyOverride(overrideMapping);
						}
					}
					else
					{
						dataTransferEntityDefinitionProperty.DataType = TypeDefinitionService.Current.FindById(dataTypeId);
					}
				}
				return true;
			}
			if (typeDefinition == null)
			{
				if (primaryIdentifier == currentEntityDefinition.Id)
				{
					typeDefinition = new LazyComplexTypeDefinition(dataTypeId);
				}
				else if (!this.IsMissingModel(primaryIdentifier))
				{
					try
					{
						this.OnUnprocessedDependency(new UnprocessedDependencyEventArgs(currentEntityDefinition.QualifiedName, dataTypeId.Value));
						return false;
					}
					catch (CyclicDependencyException)
					{
						typeDefinition = new LazyComplexTypeDefinition(dataTypeId);
					}
				}
				else
				{
					this.CreateMissingModel(primaryIdentifier, currentEntityDefinition.LibraryDefinition.LibraryDco, null);
					typeDefinition = new LazyComplexTypeDefinition(dataTypeId);
				}
			}
			currentEntityDefinition.Properties.AddDataTransferProperty(propertyName, contractName, contractType, propertyId, typeDefinition, isOptional, number, isPinned);
			return true;
		}

        /// <summary>
        /// Selects the branch taken for an unresolved model: true creates a placeholder through
        /// CreateMissingModel, and false reports an unprocessed dependency.
        /// </summary>
        protected abstract bool IsMissingModel(Identifier modelId);

        protected abstract IModelDefinition CreateMissingModel(Identifier modelId, LibraryDco libraryDco, IModelDefinition baseModelDefinition);

        protected abstract void VerifyModelIsKnown(Identifier modelId, string context, string processingModel);

		/// <summary>
		/// The returned value becomes successful in DeserializeEntityProperties, so false stops
		/// reading the remaining properties.
		/// </summary>
		protected abstract bool AddChildEntityProperty(IPropertiesProviderModelDefinition currentModelDefinition, string propertyName, Identifier propertyId, Identifier childEntityId, bool isList, bool isOverride, OverrideMapping overrideMapping);

		private sealed class EntityDefinitionPropertyVisitorImplementation : IEntityDefinitionPropertyVisitor
		{
			/// <summary>
			/// Must be set before Accept is called; every Visit method adds to this element.
			/// </summary>
			public XElement SerializedProperty { get; set; }

            [MethodImpl(MethodImplOptions.NoInlining)]
			public void Visit(SimpleEntityDefinitionProperty property)
			{
				try
				{
					// Only the data type id is added here; the common code has already written
					// IsOptional.
					this.SerializedProperty.Add(new XAttribute("DataType", property.DataType.Id));
				}
				catch (Exception exception)
				{
					ExceptionLogger.LogException(exception, "serializing simple property [{0}]", property);
					throw;
				}
			}

            [MethodImpl(MethodImplOptions.NoInlining)]
			public void Visit(ChildEntityDefinitionProperty property)
			{
				try
				{
					// IsList is always written, even when false.
					this.SerializedProperty.Add(new object[]
					{
						new XAttribute("EntityDefinition", property.ChildEntityDefinition.Id),
						new XAttribute("IsList", property.IsList)
					});
				}
				catch (Exception exception)
				{
					ExceptionLogger.LogException(exception, "serializing child property [{0}]", property);
					throw;
				}
			}

            /// <summary>
            /// Process properties get no extra attributes. On read, their Type matches no handler,
            /// so they are not restored.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
			public void Visit(ProcessEntityDefinitionProperty property)
			{
			}

            [MethodImpl(MethodImplOptions.NoInlining)]
			public void Visit(DataTransferEntityDefinitionProperty property)
			{
				try
				{
					// IsOptional for data-transfer properties is written here, because the common
					// code writes it only for simple properties. Contract name and type, Number
					// and IsPinned are written only when non-empty, non-zero or true. The reader
					// defaults a missing Number to 0 and a missing IsPinned to false.
					this.SerializedProperty.Add(new XAttribute("DataType", property.DataType.Id));
					this.SerializedProperty.Add(new XAttribute("IsOptional", property.IsOptional));
					if (property.ContractName.IsNotEmpty())
					{
						this.SerializedProperty.Add(new XAttribute("ContractName", property.ContractName));
					}
					if (property.ContractType.IsNotEmpty())
					{
						this.SerializedProperty.Add(new XAttribute("ContractType", property.ContractType));
					}
					if (property.Number != 0)
					{
						this.SerializedProperty.Add(new XAttribute("Number", property.Number));
					}
					if (property.IsPinned)
					{
						this.SerializedProperty.Add(new XAttribute("IsPinned", property.IsPinned));
					}
				}
				catch (Exception exception)
				{
					ExceptionLogger.LogException(exception, "serializing data transfer property [{0}]", property);
					throw;
				}
			}
		}
	}
}
