/*
 * Checks an entity definition and returns a lazy sequence of validation results: errors, warnings
 * and missing-item errors. Validate joins three iterator checks with Union: the model's own
 * references (base entity, extension source), its properties and behaviors, and the data of
 * enumeration entities. Nothing is checked until the caller enumerates the result, and then checks
 * run in that order. Entity-wide lookups go through ProcessDefinitionService.Current,
 * ProjectDefinition.Current and EntityDefinitionService.Current.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MiriRa.Common;
using MiriRa.Enumeration;
using MiriRa.BoundedContext;
using MiriRa.Project;
using MiriRa.TypeDefinition;
using MiriRa.Validation;
using MiriRa.Process;
using Renravel.Common;

namespace MiriRa.Entity
{
    public class EntityValidationService : IModelValidationService<IEntityDefinition>
    {
        public IEnumerable<ValidationResult> Validate(IEntityDefinition entityDefinition, IOperatingContext operatingContext)
        {
            try
            {
                // Union, unlike Concat, yields a result only once if it compares equal to one
                // already yielded, so identical results from different checks are not repeated.
                return ValidateModelStatus(entityDefinition).Union(ValidateProperties(entityDefinition, operatingContext))
                                                            .Union(ValidateEnumData(entityDefinition));
            }
            catch (Exception ex)
            {
                // The entity is passed as the format argument so the log names the entity being
                // validated, and the bare throw rethrows with the original stack trace.
                ExceptionLogger.LogException(ex, "validating entity [{0}]", entityDefinition);
                throw;
            }
        }

        /// <summary>
        /// Yields up to two missing-item errors, one for a missing base entity and one for a
        /// missing extension source.
        /// </summary>
        private IEnumerable<ValidationResult> ValidateModelStatus(IEntityDefinition entityDefinition)
        {
            // A base entity is only required when the entity is derived, so a non-derived entity
            // never reports a missing base.
            if (entityDefinition.IsDerived && entityDefinition.BasedOn.IsMissingModel)
            {
                yield return ValidationResult.CreateMissingItemError(entityDefinition, string.Format("The 'Based On' entity of '{0}' is missing", entityDefinition.Name));
            }

            // Only extended entities have a MergedFrom source, so the check is skipped for every
            // other entity.
            if (entityDefinition as IExtendedEntityDefinition != null)
            {
                IExtendedEntityDefinition extended = (IExtendedEntityDefinition)entityDefinition;

                if (extended.MergedFrom.IsMissingModel)
                {
                    yield return ValidationResult.CreateMissingItemError(entityDefinition, string.Format("The 'Extension Source' of '{0}' is missing", entityDefinition.Name));
                }
            }
        }

        private IEnumerable<ValidationResult> ValidateProperties(IEntityDefinition entityDefinition, IOperatingContext operatingContext)
        {
            // Tracks names already checked for duplicates, so a repeated name is reported once, at
            // its first occurrence; later entries with that name skip the duplicate check but
            // still go through the per-kind checks below.
            HashSet<string> processedPropertyNames = new HashSet<string>();

            IEnumerable<EntityDefinitionProperty> allProperties = entityDefinition.Properties.Union(entityDefinition.ProcessProperties);

            foreach (EntityDefinitionProperty entityDefinitionProperty in allProperties)
            {
                if (!processedPropertyNames.Contains(entityDefinitionProperty.Name))
                {
                    processedPropertyNames.Add(entityDefinitionProperty.Name);

                    // For example, a simple property and a behavior both named Total give two
                    // matches, and the error reads "defined more than once as a 'Property and
                    // Behavior'".
                    var duplicates = allProperties.Where(property => property.Name == entityDefinitionProperty.Name).ToList();
                    if (duplicates.Count > 1)
                    {
                        string description = DescribePropertyKinds(duplicates);

                        yield return ValidationResult.CreateError(entityDefinition, string.Format("The property '{0}' is defined more than once as a '{1}'", entityDefinitionProperty.Name, description));
                    }
                }

                SimpleEntityDefinitionProperty simpleProperty = entityDefinitionProperty as SimpleEntityDefinitionProperty;
                if (simpleProperty != null)
                {
                    if (simpleProperty.DataType.IsMissing())
                    {
                        yield return ValidationResult.CreateMissingItemError(entityDefinition, string.Format("The entity associated with property '{0}' is missing.", entityDefinitionProperty.Name));
                    }
                    else
                    {
                        IEnumerable<ITypeDefinition> suitableTypeDefinitions;

                        // List types are checked against the list-enabled candidates, and all
                        // other types against the generally suitable ones.
                        if (simpleProperty.DataType.IsList())
                        {
                            suitableTypeDefinitions = simpleProperty.RetrieveListEnabledDataTypes(operatingContext);
                        }
                        else
                        {
                            suitableTypeDefinitions = simpleProperty.DetermineSuitableDataTypes(operatingContext);
                        }

                        // Only a locally overridden property must keep a type compatible with the
                        // property it overrides; the comparison uses the inner type definition of
                        // the data type.
                        if (simpleProperty.IsLocallyOverridden && !suitableTypeDefinitions.Contains(simpleProperty.DataType.InnerTypeDefinition))
                        {
                            yield return ValidationResult.CreateError(entityDefinition, string.Format("The property '{0}' does not have a type that is compatible with the overridden property.", entityDefinitionProperty.Name));
                        }
                    }
                }

                ChildEntityDefinitionProperty childProperty = entityDefinitionProperty as ChildEntityDefinitionProperty;
                if (childProperty != null && childProperty.ChildEntityDefinition.IsMissingModel)
                {
                    yield return ValidationResult.CreateMissingItemError(entityDefinition, string.Format("The entity associated with the property '{0}' is missing.", entityDefinitionProperty.Name));
                }

                ProcessEntityDefinitionProperty processProperty = entityDefinitionProperty as ProcessEntityDefinitionProperty;
                if (processProperty != null)
                {
                    if (processProperty.ProcessDefinition.IsMissingModel)
                    {
                        yield return ValidationResult.CreateMissingItemError(entityDefinition, string.Format("The behavior '{0}' is missing.", entityDefinitionProperty.Name));
                    }
                    else
                    {
                        // The reference to the behavior can be present while no process definition
                        // with that id exists, which is reported below as a missing
                        // implementation.
                        IProcessDefinition processDefinition = ProcessDefinitionService.Current.FindById(processProperty.ProcessDefinition.Id);

                        if (processDefinition == null)
                        {
                            yield return ValidationResult.CreateError(entityDefinition, string.Format("The behavior '{0}' does not have an implementation.", entityDefinitionProperty.Name));
                        }
                        else
                        {
                            if (processProperty.IsLocalImplementation)
                            {
                                // A local behavior that does not override must live in the
                                // namespace named after the entity's qualified name. Because of
                                // the else-if, the inheritance check below runs only when this
                                // namespace check passes or the behavior is overridden.
                                if (!processProperty.IsLocallyOverridden && processProperty.ProcessDefinition.Namespace.Name != entityDefinition.QualifiedName)
                                {
                                    yield return ValidationResult.CreateWarning(entityDefinition, string.Format("The behavior '{0}' should have a namespace that matches the entity.", entityDefinitionProperty.Name));
                                }
                                else if (processProperty.EffectiveMapping != OverrideMapping.Empty && processProperty.EffectiveMapping.FromId != processProperty.ProcessDefinition.BaseProcessDefinition.Id)
                                {
                                    yield return ValidationResult.CreateWarning(entityDefinition, string.Format("The behavior '{0}' should inherit from the behavior on '{1}'.", entityDefinitionProperty.Name, processProperty.SourceProperty.Owner.QualifiedName));
                                }
                            }

                            // Only in standard projects, a signature-providing behavior that is
                            // declared here rather than inherited must have at least one override
                            // in the current build context.
                            if (ProjectDefinition.Current.ProjectType == Renravel.Dal.Interface.DataCarrier.Project.ProjectType.Standard && processProperty.IsSignatureProvider && !processProperty.IsInherited && EntityDefinitionService.Current.FindProcessPropertyOverrides(processProperty, ProjectDefinition.Current.BuildContext).IsNullOrEmpty())
                            {
                                yield return ValidationResult.CreateWarning(entityDefinition, string.Format("The '{0}' template has not been implemented.", entityDefinitionProperty.Name));
                            }
                        }
                    }
                }
            }
        }

        private string DescribePropertyKinds(List<EntityDefinitionProperty> duplicates)
        {
            // Maps each duplicate to its kind label; behavior and relationship are tested first,
            // and any other property is labelled "Property".
            return duplicates.Select(property =>
                                     {
                                         if (property is ProcessEntityDefinitionProperty)
                                         {
                                             return "Behavior";
                                         }
                                         if (property is ChildEntityDefinitionProperty)
                                         {
                                             return "Relationship";
                                         }
                                         return "Property";
                                     })
                             .Aggregate(string.Empty, (seed, value) => seed + " and " + value)
                             .Substring(5);
        }

        private IEnumerable<ValidationResult> ValidateEnumData(IEntityDefinition entityDefinition)
        {
            // Only enumeration entities that have entries are checked; any other entity yields
            // nothing.
            if (entityDefinition is EnumerationEntityDefinition && entityDefinition.HasEnumerationEntries)
            {
                // The Key of the entries collection names the data value that identifies each
                // entry.
                var dataValuesDescription = entityDefinition.EnumerationEntries.Key;
                foreach (var entry in entityDefinition.EnumerationEntries)
                {
                    var keyValue = entry.DataValues[dataValuesDescription];
                    // The count is taken over all entries, so a key shared by two entries yields
                    // an error for each of the two entries.
                    if (entityDefinition.EnumerationEntries.Count(i => i.DataValues[dataValuesDescription] == keyValue) > 1)
                    {
                        yield return ValidationResult.CreateError(entityDefinition, String.Format("The enumeration entry '{0}' is defined more than once on entity '{1}'.", keyValue, entityDefinition));
                    }

                    foreach (var dataValue in entry.DataValues)
                    {
                        // Every data value must be named after a simple property; All is true on
                        // an empty set, so an entity with no simple properties reports every data
                        // value.
                        if (entityDefinition.Properties.SimpleProperties.All(b => b.Name != dataValue.Key))
                        {
                            yield return ValidationResult.CreateError(entityDefinition, String.Format("The enumeration entry '{0}' contains data value '{1}' which does not correspond to any property on entity '{2}'.", keyValue, dataValue.Key, entityDefinition));
                        }
                    }
                }
            }
        }
    }
}
