/*
 * Writes each entity property into an EntityILTextWriter, choosing per property kind between a
 * full declaration, a change record, or nothing. Properties the entity declares itself (not
 * inherited) get a full declaration. Inherited properties only produce a data type change or
 * process map when the applicability check allows it. For child entity properties, the callback
 * handed to the writer raises HandleChildEntity so a subscriber can generate the child entity.
 * Every Visit logs failures and rethrows them.
 */
using System;
using Renravel.Common;
using MiriRa.BoundedContext;
using MiriRa.Enumeration;
using MiriRa.Translation;
using MiriRa.TypeDefinition;

namespace MiriRa.Entity
{
	/// <summary>
	/// Carries the child entity definition, after replacement lookup, that a HandleChildEntity
	/// subscriber should go on to generate.
	/// </summary>
	public class EntityPropertyILGeneratorEventArgs : EventArgs
	{
		public IEntityDefinition EntityDefinition { get; private set; }

		public EntityPropertyILGeneratorEventArgs(IEntityDefinition entityDefinition)
		{
			EntityDefinition = entityDefinition;
		}
	}

    /// <summary>
    /// The root and applicability checks are virtual, so a subclass can change which properties are
    /// declared and which emit changes.
    /// </summary>
    public class EntityPropertyILGeneratorVisitor : IEntityDefinitionPropertyVisitor
	{
		/// <summary>
		/// Raised only from the writer callback for a child entity that is not derived; with no
		/// subscribers, nothing further happens for that child.
		/// </summary>
		public event EventHandler<EntityPropertyILGeneratorEventArgs> HandleChildEntity;

        protected IOperatingContext OperatingContext { get; private set; }
        protected EntityILTextWriter TextWriter { get; private set; }

        public EntityPropertyILGeneratorVisitor(EntityILTextWriter textWriter, IOperatingContext operatingContext)
        {
            TextWriter = textWriter;
            OperatingContext = operatingContext;
        }

		/// <summary>
		/// Non-inherited: full property declaration. Inherited and applicable: data type change
		/// only. Anything else writes nothing.
		/// </summary>
		public void Visit(SimpleEntityDefinitionProperty simpleEntityDefinitionProperty)
		{
			try
			{
				if(IsRootDefinitionOfProperty(simpleEntityDefinitionProperty))
				{
					TextWriter.WriteProperty(simpleEntityDefinitionProperty.Name, simpleEntityDefinitionProperty.DataType, simpleEntityDefinitionProperty.IsOptional);
				}
				else if(IsPropertyChangeApplicable(simpleEntityDefinitionProperty))
				{
					TextWriter.WriteDataTypeChange(simpleEntityDefinitionProperty);
				}
			}
			catch(Exception ex)
			{
				ExceptionLogger.LogException(ex, "generating IL for simple property [{0}]", simpleEntityDefinitionProperty);
				// A bare throw rethrows the original exception with its stack, after the context
				// message is logged.
				throw;
			}
		}

        public void Visit(ChildEntityDefinitionProperty childEntityDefinitionProperty)
		{
			try
			{
				if(IsRootDefinitionOfProperty(childEntityDefinitionProperty))
				{
					// The entity type comes from the declared child definition, while the name
					// written comes from the replacement found next, so the two can refer to
					// different definitions.
					var entityType = EntityDefinitionService.Current.DetermineEntityType(childEntityDefinitionProperty.ChildEntityDefinition, OperatingContext);

                    var childEntityDefinition = childEntityDefinitionProperty.ChildEntityDefinition.FindReplacementEntity(OperatingContext);

                    TextWriter.WriteEntityProperty(childEntityDefinitionProperty.Name, childEntityDefinition.NormalizedQualifiedName(), entityType,
                    () =>
                    {
                        // Derived entities are skipped here, so the event fires only for entities
                        // that are not derived.
                        if(!TranslationModelManagementService.Current.IsDerivedEntity(childEntityDefinition))
                        {
                            RaiseHandleChildEntity(new EntityPropertyILGeneratorEventArgs(childEntityDefinition));
                        }
                    });
				}
				else if(IsPropertyChangeApplicable(childEntityDefinitionProperty))
				{
					TextWriter.WriteDataTypeChange(childEntityDefinitionProperty);
				}
			}
			catch(Exception ex)
			{
				ExceptionLogger.LogException(ex, "generating IL for child property [{0}]", childEntityDefinitionProperty);
				throw;
			}
		}

        public void Visit(ProcessEntityDefinitionProperty processEntityDefinitionProperty)
		{
			try
			{
					// When the process definition is outside the operating context, nothing is
					// written, even if the property is overridden.
					if(processEntityDefinitionProperty.ProcessDefinition.IsInContext(OperatingContext))
					{
						if(IsRootDefinitionOfProperty(processEntityDefinitionProperty))
						{
							var isSignatureProvider = processEntityDefinitionProperty.IsSignatureProvider;

							// The root property's process name is passed next to this property's
							// own process name.
							var processPropertyType = processEntityDefinitionProperty.FindRootProperty() as ProcessEntityDefinitionProperty;
							TextWriter.WriteProcess(processEntityDefinitionProperty.Name, processEntityDefinitionProperty.ProcessDefinition.LocalizedQualifiedName, processPropertyType.ProcessDefinition.LocalizedQualifiedName, isSignatureProvider, processEntityDefinitionProperty.ProcessDefinition.ProcessType);
						}
						else if(IsPropertyChangeApplicable(processEntityDefinitionProperty))
						{
							TextWriter.WriteProcessMap(processEntityDefinitionProperty, ProcessMapType.Derived);
						}
                    }
			}
			catch(Exception ex)
			{
				ExceptionLogger.LogException(ex, "generating IL for process property [{0}]", processEntityDefinitionProperty);
				throw;
			}
		}

		public void Visit(DataTransferEntityDefinitionProperty dataTransferEntityDefinitionProperty)
		{
			try
			{
				// Data transfer properties are rejected; the exception is logged below and reaches
				// the caller.
				throw new NotSupportedException();
			}
			catch(Exception ex)
			{
				ExceptionLogger.LogException(ex, "visiting data transfer entity property [{0}]", dataTransferEntityDefinitionProperty);
				throw;
			}
		}

		/// <summary>
		/// A property counts as its own root definition exactly when it is not inherited.
		/// </summary>
		protected virtual bool IsRootDefinitionOfProperty(EntityDefinitionProperty property)
		{
			return property.IsInherited == false;
		}

		/// <summary>
		/// An inherited simple property typed as an enumeration entity never emits a change, even
		/// when overridden. Every other property emits one when IsOverridden is true.
		/// </summary>
		protected virtual bool IsPropertyChangeApplicable(EntityDefinitionProperty entityDefinitionProperty)
		{
            //Don't emit a change type cut
            if (entityDefinitionProperty is SimpleEntityDefinitionProperty simpleEntityProperty && simpleEntityProperty.DataType.IsEntity()
                && simpleEntityProperty.DataType.ModelDefinition is IEnumerationEntityDefinition)
            {
			    return false;
            }

            return entityDefinitionProperty.IsOverridden;
		}

		/// <summary>
		/// An inherited process property emits a map whenever its effective mapping differs from
		/// OverrideMapping.Empty.
		/// </summary>
		protected virtual bool IsPropertyChangeApplicable(ProcessEntityDefinitionProperty processProperty)
		{
			return processProperty.EffectiveMapping != OverrideMapping.Empty;
		}

        protected void RaiseHandleChildEntity(EntityPropertyILGeneratorEventArgs eventArgs)
        {
            if(HandleChildEntity != null)
            {
                HandleChildEntity(this, eventArgs);
            }
        }
	}
}
