/*
 * Gives the default way to map a view field's stored property values onto type definition
 * instances and to convert values to and from strings. Dependencies are the field values that are
 * model definitions. ApplyMapping keeps only the bindings for the displayed field and hands each
 * one to ApplyBinding, which fills the {key} placeholders in the binding template. Each public
 * method logs any exception with context and rethrows it with `throw;`, which keeps the original
 * stack trace.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Renravel.Common;
using Renravel.Common.Utility;
using MiriRa.Common;
using MiriRa.TypeDefinition;

namespace MiriRa.View
{
    public abstract class ViewFieldEditorPropertyMapperBase
        : IViewFieldEditorPropertyMapper, IDisposable, INotifyPropertyChanged
    {

        public virtual IEnumerable<string> LocalizableProperties => null;


        /// <summary>
        /// When overridden to return false, ApplyMapping ignores the stored values and applies each
        /// binding with a new collection built only from the display field.
        /// </summary>
        protected virtual bool IsDisplayed => true;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual IEnumerable<IModelDefinition> RetrieveDependencies(IViewElementFieldValueProvider fieldValueProvider, ViewElementDisplayField displayField)
        {
            try
            {
            {
                var propertyValues = fieldValueProvider.DisplayFieldValues[displayField.FieldName];
                if (propertyValues != null && propertyValues.Count > 0)
                {
                    // The Select and OfType calls are deferred, so they run when the caller
                    // enumerates the result, outside this try block. Values that are not
                    // IModelDefinition, nulls included, are skipped.
                    return propertyValues.Select(propertyValueEntry => propertyValueEntry.Value).OfType<IModelDefinition>();
                }

                return Enumerable.Empty<IModelDefinition>();
            }
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "retrieving dependencies for [{0}]", displayField);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void RemoveDependency(IViewElementFieldValueProvider fieldValueProvider, ViewElementDisplayField displayField, IModelDefinition dependency)
        {
            try
            {
            {
                var propertyValues = fieldValueProvider.DisplayFieldValues[displayField.FieldName];
                if (propertyValues != null && propertyValues.Count > 0)
                {
                    // The loop iterates over a copied dictionary, so entries can be removed from
                    // the live collection during the loop. Every key whose value equals the
                    // dependency is removed, not only the first.
                    foreach (var entry in propertyValues.ToDictionary(entry => entry.Key, entry => entry.Value))
                    {
                        if (Equals(entry.Value, dependency))
                        {
                            propertyValues.Remove(entry.Key);
                        }
                    }
                }
            }
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "removing dependency for [{0}]", displayField);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void ApplyMapping(TypeDefinitionInstance instance, IViewElementFieldValueProvider fieldValueProvider, ViewElementDisplayField displayField, ViewFieldEditorMappingContext mappingContext)
        {
            try
            {
            {
                // Only bindings whose FieldName matches the display field's own name are applied;
                // bindings for other field names are ignored here.
                var fieldBindings = displayField.FieldDetailValueBindings.Where(valueBinding => valueBinding.FieldName == displayField.FieldName).ToList();
                if (IsDisplayed)
                {
                    var propertyValueCollection = fieldValueProvider.DisplayFieldValues[displayField.FieldName];
                    // When the displayed field has no stored values, no binding is applied and the
                    // instance's properties stay unchanged.
                    if (propertyValueCollection != null && propertyValueCollection.Count > 0)
                    {
                        foreach (var binding in fieldBindings)
                        {
                            ApplyBinding(instance, binding, propertyValueCollection);
                        }
                    }
                }
                else
                {
                    foreach (var binding in fieldBindings)
                    {
                        ApplyBinding(instance, binding, new FieldPropertyValueCollection(displayField.FieldName, displayField));
                    }
                }
            }
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "applying mapping for {0} on instance {1}", displayField, instance);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual object DeserializePropertyValue(string propertyName, string stringValue, ViewElementDisplayField displayField, FieldPropertyValueCollection fieldPropertyValueCollection)
        {
            try
            {
            {
                // The default keeps the stored string as it is; subclasses override this to parse
                // typed values.
                return stringValue;
            }
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "deserializing property value [{1}] for property [{0}]", propertyName, stringValue);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual string SerializePropertyValue(string propertyName, object objectValue)
        {
            try
            {
            {
                // Convert.ToString turns a null value into an empty string rather than returning
                // null.
                return Convert.ToString(objectValue);
            }
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "serializing property value [{1}] for property [{0}]", propertyName, objectValue);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void ApplyBinding(TypeDefinitionInstance instance, ViewElementDisplayFieldValueBinding binding, FieldPropertyValueCollection propertyValueCollection)
        {
            var propertyInstance = instance.PropertyValues[binding.PropertyPath];
            // Placeholders are delimited by braces and filled from the effective property values.
            // For example, a binding value "{Text} items" with an effective Text of "3" gives "3
            // items".
            propertyInstance.Value = StringUtil.ReplaceTemplatePlaceholders(binding.Value, propertyValueCollection.RetrieveEffectivePropertyValues(), '{', '}');

            if (propertyValueCollection.ExplicitProperties.IsNotEmpty())
            {
                var templateKeys = StringUtil.RetrieveTemplateKeys(binding.Value, '{', '}');
                // Empty text is allowed only when at least one explicitly set property is
                // referenced by the template. For "{Text} items" with Text set explicitly,
                // AllowsEmptyText becomes true.
                if (templateKeys.IsNotEmpty() && propertyValueCollection.ExplicitProperties.Intersect(templateKeys).Any())
                {
                    propertyInstance.AllowsEmptyText = true;
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
