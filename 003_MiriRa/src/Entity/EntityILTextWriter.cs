/*
 * Writes entity definitions, property type changes, process maps and enumeration data values as
 * line-based IL text, using the base writer's WriteLine and indent level. Block writers emit a
 * header, raise the indent, run a caller-supplied action for the body, lower the indent and emit a
 * matching footer, so calls made inside that action nest inside the block. Type and entity names
 * are resolved through the OperatingContext, using replacement entities and types, before they are
 * written. Each public writing method logs its exception together with its arguments and rethrows
 * it unchanged.
 */
using MiriRa.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Utility;
using MiriRa.BoundedContext;
using MiriRa.Enumeration;
using MiriRa.Process;
using MiriRa.Translation;
using MiriRa.TypeDefinition;

namespace MiriRa.Entity
{
	/// <summary>
	/// Provides helper methods to write Entity-specific stuffs to IL
	/// </summary>
	public class EntityILTextWriter : ILTextWriter
	{
		/// <summary>
		/// The operating context given to the base class is the OperatingContext that later calls
		/// use to resolve replacement entities and IL type names.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public EntityILTextWriter(System.IO.TextWriter innerWriter, IOperatingContext operatingContext)
			: base(innerWriter, operatingContext)
		{
		}

		/// <summary>
		/// Writes an Entity to the stream and uses the provided action to write out the entity contents.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void WriteEntity(string entityName, EntityType entityType, Action contentWriter)
		{
			try
			{
				// Root writes an Entity/EndEntity block and the three derived variants write
				// DerivedEntity/EndDerivedEntity. For example, ("Order", Root) gives the line
				// "Entity Order", then the indented body, then "EndEntity".
				switch (entityType)
				{
					case EntityType.Root:
						WriteWithContent($"Entity {entityName}", contentWriter, "EndEntity");
						break;
					case EntityType.Derived:
					case EntityType.DerivedChild:
					case EntityType.DerivedChildList:
						WriteWithContent($"DerivedEntity {entityName}", contentWriter, "EndDerivedEntity");
						break;
					default:
						// Child, ChildList and any other unlisted value reach this throw; child
						// blocks are written by WriteEntityProperty instead.
						throw new ArgumentException("Invalid entity type", nameof(entityType));
				}
			}
			catch (Exception exception)
			{
				// The bare throw rethrows the original exception with its stack trace, after it
				// has been logged with the entity type and name.
				ExceptionLogger.LogException(exception, "writing [{0}] entity [{1}]", entityType, entityName);
				throw;
			}
		}

		/// <summary>
		/// Output for entity descriptions.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void WriteEntityDescription(string entityDescription)
		{
			try
			{
				// An empty description writes no line at all, so the output has no empty marker
				// line.
				if (entityDescription.IsNotEmpty())
				{
					WriteLine("// EntityDescription: {0}", entityDescription);
				}
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "writing entity description [{0}]", entityDescription);
				throw;
			}
		}

		/// <summary>
		/// Writes the property portion of an entity and stream and uses the provided action to write out the entity's property contents.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void WriteEntityProperty(
			string propertyName, string entityName, EntityType entityType, Action contentWriter)
		{
			try
			{
				// Derived gives a DerivedEntity block with no property name. Child variants put
				// the entity and the property name in the header, and list variants use the
				// generic form, e.g. ("Lines", "OrderLine", ChildList) gives
				// "ChildEntityList<OrderLine> Lines" … "EndChildEntityList".
				switch (entityType)
				{
					case EntityType.Derived:
						WriteWithContent($"DerivedEntity {entityName}", contentWriter, "EndDerivedEntity");
						break;
					case EntityType.Child:
					case EntityType.DerivedChild:
						WriteWithContent($"ChildEntity {entityName} {propertyName}", contentWriter, "EndChildEntity");
						break;
					case EntityType.ChildList:
					case EntityType.DerivedChildList:
						WriteWithContent($"ChildEntityList<{entityName}> {propertyName}", contentWriter, "EndChildEntityList");
						break;
					default:
						// Root is rejected here, and the message includes the offending value.
						throw new ArgumentException("Invalid entity type, " + entityType, nameof(entityType));
				}
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "writing property [{0}] for [{1}] entity [{2}]", propertyName, entityType, entityName);
				throw;
			}
		}

		/// <summary>
		/// Writes a property of the specified type to the stream.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void WriteProperty(string propertyName, ITypeDefinition typeDefinition, bool isOptional)
		{
			try
			{
				var typeName = GetTypeName(typeDefinition, isOptional);
				// Padding lines property names up in one column, e.g. "Int32" becomes "Int32" plus
				// 15 spaces, so "Count" starts at column 21; a type name of 18 characters or more
				// is still followed by at least two spaces.
				WriteLine(PadTypeName(typeName) + propertyName);
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception,
					"writing property [{0}] of type [{1}] [isOptional: [{2}]]", propertyName, typeDefinition, isOptional);
				throw;
			}
		}

		/// <summary>
		/// Writes a data type change.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void WriteDataTypeChange(SimpleEntityDefinitionProperty property)
		{
			try
			{
				// parentDataType stays empty unless the list lookup below succeeds, and then
				// WriteDataChangeAll writes only the new type.
				var parentDataType = string.Empty;
				var instruction = GetChangeInstruction(property.DataType.IsList());

				if (property.DataType.IsList())
				{
					// For list properties the parent type is the item type of the property with
					// the same Id on the replacement of the root property's owner. If either
					// pattern match fails, including on null, the parent type stays empty.
					if (property.FindRootProperty() is SimpleEntityDefinitionProperty rootEntityDefinitionProperty)
					{
						if (((IPropertiesProviderModelDefinition)rootEntityDefinitionProperty.Owner.FindReplacementEntity(OperatingContext))
							.Properties[property.Id]
							is SimpleEntityDefinitionProperty replacementEntityDefinitionProperty)
						{
							parentDataType = replacementEntityDefinitionProperty.DataType.InnerTypeDefinition.FinalQualifiedNameForILOutput(OperatingContext);
						}
					}
				}

				// The new type is always read from DataType.InnerTypeDefinition, whether or not
				// the property is a list.
				var newDataType = property.DataType.InnerTypeDefinition.FinalQualifiedNameForILOutput(OperatingContext);

				// The owner must be an IEntityDefinition; otherwise the cast throws, and the
				// exception is logged and rethrown.
				WriteDataChangeAll(instruction, parentDataType, newDataType, property.Name, (IEntityDefinition)property.Owner);
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "writing data type change for simple property [{0}]", property);
				throw;
			}
		}

		/// <summary>
		/// Writes a data type change.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void WriteDataTypeChange(ChildEntityDefinitionProperty property)
		{
			try
			{
				var parentDataType = string.Empty;
				// Unlike the simple-property overload, list status comes from IsList, and both
				// types are names of child entity definitions resolved to their replacements, not
				// IL type names.
				var instruction = GetChangeInstruction(property.IsList);
				if (property.IsList)
				{
					if (property.FindRootProperty() is ChildEntityDefinitionProperty rootEntityDefinitionProperty)
					{
						if (((IPropertiesProviderModelDefinition)rootEntityDefinitionProperty.Owner.FindReplacementEntity(OperatingContext))
							.Properties[property.Id]
							is ChildEntityDefinitionProperty replacementEntityDefinitionProperty)
						{
							// The parent type is the replacement of the child entity that the root
							// owner's replacement uses for this property Id.
							parentDataType = replacementEntityDefinitionProperty.ChildEntityDefinition
								.FindReplacementEntity(OperatingContext)
								.NormalizedQualifiedName();
						}
					}
				}

				var newDataType = property.ChildEntityDefinition
					.FindReplacementEntity(OperatingContext)
					.NormalizedQualifiedName();

				WriteDataChangeAll(instruction, parentDataType, newDataType, property.Name, (IEntityDefinition)property.Owner);
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "writing data type change for child property [{0}]", property);
				throw;
			}
		}


		/// <summary>
		/// Writes a data type change for the derived entity.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void WriteParentTypeChange(
			IEntityDefinition childEntityDefinition, ChildEntityDefinitionProperty property)
		{
			try
			{
				// Despite its name, newDataType holds the instruction text, which is always
				// ChangeType because false is passed.
				var newDataType = GetChangeInstruction(false);

				// The name of the root owner's replacement entity takes the property-name slot in
				// WriteDataChangeAll, so it shows up twice in the line.
				var parentEntity = property.FindRootProperty().Owner.FindReplacementEntity(OperatingContext);

				var currentEntity = property.Owner.FindReplacementEntity(OperatingContext);
				// With current entity "Sub", parent name "Base" and child normalized name N, the
				// line is "ChangeType Sub" padded to 20, then "Base", a space, and N directly
				// followed by "Base".
				WriteDataChangeAll(
					newDataType, string.Empty, currentEntity.NormalizedQualifiedName(), parentEntity.Name, childEntityDefinition);
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception,
					"writing parent type change to entity [{0}] for child property [{1}]", childEntityDefinition, property);
				throw;
			}
		}

		/// <summary>
		/// Writes the process portion of a process definition stream as either a ProcessMap or BaseProcessMap entry.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void WriteProcess(
			string processName, string qualifiedName, string rootProcessName, bool isBaseProcess, ProcessType processType)
		{
			try
			{
				// Normal and Derived processes both produce a ProcessMap or BaseProcessMap line
				// with qualifiedName as the destination, and isBaseProcess picks between the two.
				// This path never writes a DerivedProcessMap.
				switch (processType)
				{
					case ProcessType.Normal:
					case ProcessType.Derived:
						WriteProcessMap(processName, qualifiedName, rootProcessName,
							isBaseProcess ? ProcessMapType.Base : ProcessMapType.Normal);
						break;
					default:
						// Any other process type throws and is logged together with the names.
						throw new ArgumentOutOfRangeException(nameof(processType));
				}

			}
			catch (Exception exception)
			{
				var exceptionText = string.Format(
					"writing {0} process {1} with root process {2} [isBaseProcess: {3}].",
					processType, processName,
					rootProcessName, isBaseProcess);

				ExceptionLogger.LogException(exception, exceptionText);
				throw;
			}
		}


		/// <summary>
		/// Writes the process map portion of a process map definition stream as either a ProcessMap or BaseProcessMap entry.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void WriteProcessMap(
			string sourceProcessDefinitionName,
			string destinationProcessDefinitionName,
			string rootProcessDefinitionName,
			ProcessMapType processMapType)
		{
			try
			{
				// Both cases write one line with the same layout and differ only in the keyword,
				// e.g. ("A", "B", "R", Base) gives "BaseProcessMap A ToProcess B RootProcess R".
				switch (processMapType)
				{
					case ProcessMapType.Normal:
						{
							WriteLine(string.Format(
								"ProcessMap {0} ToProcess {1} RootProcess {2}",
								sourceProcessDefinitionName, destinationProcessDefinitionName, rootProcessDefinitionName));
							break;
						}
					case ProcessMapType.Base:
						{
							WriteLine(string.Format(
								"BaseProcessMap {0} ToProcess {1} RootProcess {2}",
								sourceProcessDefinitionName, destinationProcessDefinitionName, rootProcessDefinitionName));
							break;
						}
					default:
						// ProcessMapType.Derived ends up here, so derived maps have to go through
						// the overload that takes a process property.
						throw new ArgumentOutOfRangeException(nameof(processMapType));
				}
			}
			catch (Exception exception)
			{
				var exceptionText =
					string.Format(
						"writing {0} process map from process {1} to process {2} with root process {3}.",
						processMapType, sourceProcessDefinitionName, destinationProcessDefinitionName, rootProcessDefinitionName);

				ExceptionLogger.LogException(exception, exceptionText);

				throw;
			}
		}

		/// <summary>
		/// Writes the process map portion of a process map definition stream as either a ProcessMap or DerivedProcessMap
		/// entry.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void WriteProcessMap(ProcessEntityDefinitionProperty processEntityDefinitionProperty, ProcessMapType processMapType)
		{
			try
			{
				// The root property must be a ProcessEntityDefinitionProperty, because its
				// ProcessDefinition is read in both branches below.
				var rootProcessEntityDefinitionProperty
					= processEntityDefinitionProperty.FindRootProperty() as ProcessEntityDefinitionProperty;

				if (processMapType == ProcessMapType.Derived)
				{
					//use our knowledge that in a derived entity pattern we only expect one level of derivation
					var localEntityDefinitionProperty =
						TranslationModelManagementService.Current.FindLogicalSourceProperty(processEntityDefinitionProperty);

					Guard.State(localEntityDefinitionProperty == null, "Source process property not found");

					// The FromProcess comes from the property with the same name on the
					// replacement of the local source property's owner, that is, the process that
					// the derived property replaces.
					var overriddenOrHeritedProcessEntityDefinitionProperty = localEntityDefinitionProperty.Owner
						.FindReplacementEntity(OperatingContext).ProcessProperties[processEntityDefinitionProperty.Name];

					// With property "Approve", inherited process P1, own process P2 and root
					// process P0, the line is "DerivedProcessMap Approve FromProcess P1 ToProcess
					// P2 RootProcess P0".
					WriteLine(string.Format("DerivedProcessMap {0} FromProcess {1} ToProcess {2} RootProcess {3}",
						processEntityDefinitionProperty.Name, overriddenOrHeritedProcessEntityDefinitionProperty.ProcessDefinition.LocalizedQualifiedName,
						processEntityDefinitionProperty.ProcessDefinition.LocalizedQualifiedName, rootProcessEntityDefinitionProperty.ProcessDefinition.LocalizedQualifiedName));
				}
				else
				{
					// Non-derived maps use the property name as the source and its own process as
					// the destination; a Derived value never reaches this call.
					WriteProcessMap(processEntityDefinitionProperty.Name, processEntityDefinitionProperty.ProcessDefinition.LocalizedQualifiedName,
						rootProcessEntityDefinitionProperty.ProcessDefinition.LocalizedQualifiedName, processMapType);
				}
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception,
					"writing [{0}] process map for process property [{1}]", processMapType, processEntityDefinitionProperty);
				throw;
			}
		}

		/// <summary>
		/// Writes the data values portion of the entity configuration stream.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void WriteDataValues(EnumerationEntryCollection enumerationEntries, IList<SimpleEntityDefinitionProperty> simpleProperties)
		{
			try
			{
				Guard.NullArgument(enumerationEntries);

				// Nothing is written, not even the DataValues header, unless there is at least one
				// enumeration entry and at least one simple property.
				if (enumerationEntries.Any() && simpleProperties.Any())
				{
					WriteLine("DataValues");
					IncreaseIndent();
					// Property names are split by data type so that each value can be formatted
					// with a set lookup; properties with a null DataType fall into neither set and
					// are written raw.
					var textTypedProperties = simpleProperties.Where(property => property.DataType != null && property.DataType.IsInstanceOf<TextTypeDefinition>()).Select(property => property.Name).ToHashSet();
					var decimalTypedProperties = simpleProperties.Where(property => property.DataType != null && property.DataType.IsInstanceOf<DecimalTypeDefinition>()).Select(property => property.Name).ToHashSet();
					foreach (var enumerationEntry in enumerationEntries)
					{
						WriteLine("DataValue");
						IncreaseIndent();

						//for computed string entity each entry needs to be qouted
						WriteLine("{0} = \"{1}\"", enumerationEntries.Key, enumerationEntry.DataValues[enumerationEntries.Key]);

						// The key column is skipped because it has already been written above, and
						// empty values are left out entirely.
						foreach (var kvp in enumerationEntry.DataValues.Where(currentKeyValuePair =>
							currentKeyValuePair.Key != enumerationEntries.Key && currentKeyValuePair.Value.IsNotEmpty()))
						{
							// Text values are quoted with inner quotes escaped, e.g. He said "hi"
							// becomes Name = "He said \"hi\"". Decimal values get an m suffix,
							// e.g. Price = 9.5m.
							if (textTypedProperties.Contains(kvp.Key))
							{
								WriteLine("{0} = \"{1}\"", kvp.Key, EscapeQuotes(kvp.Value));
							}
							else if (decimalTypedProperties.Contains(kvp.Key))
							{
								//this will prevent critical compiler warning
								WriteLine("{0} = {1}m", kvp.Key, EscapeQuotes(kvp.Value));
							}
							else
							{
								// Values of any other type, or with no known type, are written
								// verbatim, without quotes or escaping.
								WriteLine("{0} = {1}", kvp.Key, kvp.Value);
							}
						}

						// This indent change matches the IncreaseIndent after DataValue, so each
						// EndDataValue lines up with its DataValue header.
						DecreaseIndent();
						WriteLine("EndDataValue");
					}

					DecreaseIndent();

					WriteLine("EndDataValues");
				}
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "writing data values");
				throw;
			}
		}

		/// <summary>
		/// Each double quote becomes a backslash followed by a quote, e.g. a"b gives a\"b;
		/// backslashes already in the value are not changed.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static string EscapeQuotes(string value) => value.Replace("\"", "\\\"");

		/// <summary>
		/// Pads the property name with enough spaces to make the IL pretty.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static string PadTypeName(string typeName) => (typeName + "  ").PadRight(20);

		/// <summary>
		/// Lists get ChangeListItemType because the change applies to the item type, not to the
		/// list itself.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private string GetChangeInstruction(bool isList)
		{
			if (!isList)
			{
				return "ChangeType";
			}

			return "ChangeListItemType";
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void WriteDataChangeAll(string instruction, string parentDataType, string newDataType, string propertyName, IEntityDefinition entityDefinition)
		{
			// The parent and new types share a single padded column, separated by a space, e.g.
			// ChangeListItemType, "Old New" padded to 20, then the property name.
			var line = instruction + " "
				+ (parentDataType.IsEmpty() ? PadTypeName(newDataType) : PadTypeName(parentDataType + " " + newDataType))
				+ propertyName;

			// The entity's normalized name is joined directly to the property name, with no
			// separator between them.
			line = line + " " + entityDefinition.NormalizedName() + propertyName;

			WriteLine(line);
		}

		/// <summary>
		/// If the content action throws, the indent is not lowered and the footer is not written;
		/// the exception goes to the calling method's catch.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void WriteWithContent(string header, Action contentWriter, string footer)
		{
			WriteLine(header);
			IncreaseIndent();
			contentWriter.Invoke();
			DecreaseIndent();
			WriteLine(footer);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private string GetTypeName(ITypeDefinition typeDefinition, bool isOptional)
		{
			// Enumeration indicator types are written as text types.
			if (typeDefinition is EnumerationIndicatorTypeDefinition)
			{
				typeDefinition = new TextTypeDefinition();
			}

			// List types become EntityList<Item> and ignore isOptional, while other types get a
			// "?" suffix when optional, e.g. an optional Int32 gives "Int32?".
			if (typeDefinition.IsList())
			{
				var qname = typeDefinition.InnerTypeDefinition.FinalQualifiedNameForILOutput(OperatingContext);
				return $"EntityList<{qname}>";
			}
			else
			{
				var qname = typeDefinition.FinalQualifiedNameForILOutput(OperatingContext);
				return qname + (isOptional ? "?" : string.Empty);
			}
		}
	}
}
