/*
 * Generates the text block for a custom view element; built-in elements yield null. Generate
 * writes an Element header and a placeholder line, then process maps, type changes for locally
 * implemented inherited properties, new properties, sorted default values and any web config
 * parameter list, and finally EndElement. While writing property lines it records their data types
 * in a ReferenceTracker. At the end the placeholder is replaced by uses statements built from
 * those references, at the indent captured when the placeholder was written. The tracker is
 * created once per generator and never reset here, so references added in one call remain for
 * later calls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Configuration;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Entity;
using MiriRa.Project;
using MiriRa.Translation;
using MiriRa.TypeDefinition;

namespace MiriRa.View
{
    [UsedImplicitly]
    public class ViewElementCodeGenerator : IViewElementCodeGenerator
    {
        private readonly ReferenceTracker _referenceTracker;

        public ViewElementCodeGenerator()
        {
            _referenceTracker = new ReferenceTracker();
        }

        /// <summary>
        /// The placeholder has to be written before the body and replaced only after it, because
        /// the references it lists are gathered while the body is written.
        /// </summary>
        public string Generate(IViewElementDefinition viewElementDefinition, IOperatingContext operatingContext)
        {
            try
            {
                if (viewElementDefinition.IsBuiltInElement)
                    return null;

                var builder = new StringBuilder();
                var writer = new ViewElementILTextWriter(new System.IO.StringWriter(builder), operatingContext);

                // IfNotNull yields null when there is no base element, and the header then omits
                // the ": base" part.
                writer.WriteViewElementStartBlock(viewElementDefinition.LocalizedQualifiedName, viewElementDefinition.BasedOn.IfNotNull(basedOn => basedOn.LocalizedQualifiedName));

                writer.WriteReferencesPlaceHolder(out var referencesIndent);

                // Only process properties declared on this element are mapped, and only when the
                // operating context can include their process definition.
                foreach (var property in viewElementDefinition.ProcessProperties.Where(property => !property.IsInherited))
                {
                    if (operatingContext.CanInclude(property.ProcessDefinition))
                        writer.WriteProcessMap(property);
                }

                // Inherited properties implemented locally get a type change line rather than a
                // declaration; their new data type still needs a uses entry.
                foreach (var property in viewElementDefinition.Properties.SimpleProperties.Where(property => property.IsInherited && property.IsLocalImplementation))
                {
                    writer.WriteChangeType(property);
                    PerformReferenceTracking(property.DataType);
                }

                // Properties declared on this element are written as declarations, and their types
                // are tracked the same way.
                foreach (var property in viewElementDefinition.Properties.SimpleProperties.Where(property => !property.IsInherited))
                {
                    writer.WriteViewElementProperty(property);
                    PerformReferenceTracking(property.DataType);
                }

                // Sorting by property name keeps the output order stable; a default whose property
                // is not among the simple properties is skipped.
                foreach (var defaultValue in viewElementDefinition.PropertyDefaultValues.OrderBy(item => item.Property.Name))
                {
                    var property = viewElementDefinition.Properties.SimpleProperties.FirstOrDefault(candidate => candidate.Equals((IIdentifierProvider)defaultValue.Property));
                    if(property!=null)
                        writer.WriteDefaultPropertyValue(defaultValue, property);
                }

                // Parameters are written only when the element provides them and the list is
                // non-empty. The target is the first inherited property named like
                // ParameterListName, and nothing is written if no such property exists.
                if (viewElementDefinition.IsWebConfigParameterProvider && viewElementDefinition.WebConfigParameters.IsNotEmpty())
                {
                    var namePropertyAccessor = ViewElementConstantsHelper.WebConfig.ParameterListName;

                    var parameterPropertiesProperties = viewElementDefinition.Properties.SimpleProperties.Where(property=>property.IsInherited && namePropertyAccessor.Equals(property.Name)).ToList();
                    if (!parameterPropertiesProperties.IsNullOrEmpty())
                        writer.WriteWebConfigParameters(viewElementDefinition.WebConfigParameters, parameterPropertiesProperties.First());

                }

                writer.WriteViewElementEndBlock();

                // Convert.ToString on the builder gives the full text written so far, including
                // the placeholder line.
                return writer.ReplaceReferencesPlaceholder(Convert.ToString(builder), _referenceTracker, referencesIndent, operatingContext);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "generating IL for view element [{0}]", viewElementDefinition);
                throw;
            }
        }

        /// <summary>
        /// Types in the global namespace need no uses entry. A list is tracked by its item type,
        /// and a list without an inner type is tracked as itself.
        /// </summary>
        private void PerformReferenceTracking(ITypeDefinition typeDefinition)
        {
            if (Equals(typeDefinition.Namespace, NamespaceInfo.Global))
                return;

            if (typeDefinition.IsList() && typeDefinition.InnerTypeDefinition != null)
                _referenceTracker.Add(typeDefinition.InnerTypeDefinition);
            else
                _referenceTracker.Add(typeDefinition);
        }
    }

    public class ViewElementILTextWriter : ILTextWriter
    {
        /// <summary>
        /// Security counts as disabled whenever the project does not use authorization;
        /// ViewILTextWriter widens this with a per-view flag.
        /// </summary>
        public virtual bool IsSecurityDisabled => !ProjectDefinition.Current.UsesAuthorization;

        public ViewElementILTextWriter(System.IO.TextWriter innerWriter, IOperatingContext operatingContext) : base(innerWriter, operatingContext)
        {
        }

        public void WriteViewElementStartBlock([NotNull] string elementQualifiedName, [CanBeNull] string baseElementQualifiedName)
        {
            try
            {
                Guard.EmptyArgument(elementQualifiedName, nameof(elementQualifiedName));

                var builder = new StringBuilder("Element ");
                if (baseElementQualifiedName.IsNotEmpty())
                    builder.AppendFormat("{0} : {1}", elementQualifiedName, baseElementQualifiedName);
                else
                    builder.AppendFormat("{0}", elementQualifiedName);

                if (IsSecurityDisabled)
                {
                    builder.Append(" (NoSecurity)");
                }

                WriteLine(Convert.ToString(builder));
                IncreaseIndent();
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "writing view element start block");
                throw;
            }
        }

        public void WriteReferencesPlaceHolder(out string indent)
        {
            try
            {
                // The indent is captured before the placeholder line so the generated uses
                // statements line up with it later.
                indent = CurrentIndent;
                WriteLine("$[UsesPlaceholder]$");
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "writing references placeholder");
                throw;
            }
        }

        public string ReplaceReferencesPlaceholder(string processIl, IEnumerable<INamespaceProvider> referenceTracker, string referencesIndent, IOperatingContext operatingContext)
        {
            try
            {
                var usesStatements = GenerateUsesStatements(referenceTracker, referencesIndent, operatingContext);
                // String.Replace substitutes every occurrence, so the marker must not appear
                // anywhere else in the generated text.
                return processIl.Replace("$[UsesPlaceholder]$", usesStatements);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "replacing references placeholder");
                throw;
            }
        }

        public void WriteViewElementEndBlock()
        {
            try
            {
                DecreaseIndent();
                Write("EndElement");
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "writing view element end block");
                throw;
            }
        }

        public void WriteViewElementProperty([NotNull] SimpleEntityDefinitionProperty property)
        {
            try
            {
                Guard.NullArgument(property, nameof(property));
                // The line is the padded type name followed directly by the property name.
                WriteLine(GetDataTypeAsString(property.DataType.Name) + property.Name);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "writing property [{0}]", property);
                throw;
            }
        }

        public void WriteDefaultPropertyValue([NotNull] EntityDefinitionPropertyDefaultValue defaultValue, SimpleEntityDefinitionProperty property)
        {
            try
            {
                Guard.NullArgument(defaultValue, nameof(defaultValue));

                // Only text-typed defaults are wrapped in quotes; other values are written exactly
                // as stored.
                if (property.DataType is TextTypeDefinition)
                    WriteLine("{0} = \"{1}\"", defaultValue.Property.Name, defaultValue.DefaultValue);
                else
                    WriteLine("{0} = {1}", defaultValue.Property.Name, defaultValue.DefaultValue);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "writing property default value [{0}]", defaultValue);
                throw;
            }
        }

        public void WriteChangeType(SimpleEntityDefinitionProperty property)
        {
            try
            {
                Guard.NullArgument(property, nameof(property));
                // Stops with an error when the property is not overridden; only overridden
                // properties get a type change.
                Guard.State(!property.IsOverridden, "ChangeType not valid for non-overridden properties");

                if(property.DataType.IsList())
                {
                    // For a list, the old item type comes from the root property's list type,
                    // which is assumed to be a SimpleEntityDefinitionProperty; the new item type
                    // comes from this property's list type.
                    var rootlistTypeDefinition = ((SimpleEntityDefinitionProperty)property.FindRootProperty()).DataType;

                    var baseItemTypeDefinition = rootlistTypeDefinition.InnerTypeDefinition;
                    var overridenItemTypeDefinition = property.DataType.InnerTypeDefinition;

                    // The property name fills the last two slots, e.g. ChangeListItemType Item
                    // SpecialItem Items Items.
                    WriteLine("ChangeListItemType {0} {1} {2} {2}", baseItemTypeDefinition.Name, overridenItemTypeDefinition.Name, property.Name);
                }
                else
                {
                    // For example, ChangeType Decimal Amount Amount: the new type, then the
                    // property name twice.
                    WriteLine("ChangeType {0} {1} {1}", property.DataType.Name, property.Name);
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "writing change type for property [{0}]", property);
                throw;
            }
        }

        public void WriteProcessMap(ProcessEntityDefinitionProperty property)
        {
            try
            {
                Guard.NullArgument(property, nameof(property));
                WriteLine("ProcessMap {0} To {1} (Id=\"{2}\")", property.Name, property.ProcessDefinition.LocalizedQualifiedName, property.Id.Value);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "writing process map for property [{0}]", property);
                throw;
            }
        }

        /// <summary>
        /// Writes the list property as a braced block holding one braced item per parameter, each
        /// with its name and an app-settings text lookup keyed by that name.
        /// </summary>
        public void WriteWebConfigParameters([NotNull] List<EnvironmentWebConfigParameter> parameters, [NotNull]SimpleEntityDefinitionProperty property)
        {
            try
            {
                Guard.NullArgument(parameters, nameof(parameters));
                Guard.NullArgument(property, nameof(property));

                WriteLine("{0} = {1} {{", property.Name, property.DataType.Name);
                IncreaseIndent();

                foreach (var parameter in parameters)
                {
                    // The check runs inside the loop, so an empty parameter list never reaches it
                    // and never throws.
                    if (!(property.DataType is ListTypeDefinition listProperty))
                        throw new Exception("Unable to determine ViewElementWebConfigParameters list data type");

                    WriteLine("{0} {{",listProperty.ListItemTypeDefinition.Name);
                    IncreaseIndent();

                    WriteLine("{0} = \"{1}\"", ViewElementConstantsHelper.WebConfig.NamePropertyAccessor, parameter.ParameterName);
                    // The value is not a literal but a call to the app-settings text reader, with
                    // the parameter name as its quoted argument.
                    WriteLine("{0} = {1}( \"{2}\" )", ViewElementConstantsHelper.WebConfig.ValuePropertyAccessor, ViewElementConstantsHelper.AppSettings.BuildMethodCall(AppSettingMethodType.Text), parameter.ParameterName);

                    DecreaseIndent();
                    WriteLine("}}");
                }

                DecreaseIndent();
                WriteLine("}}");
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "writing web config parameters [{0}]", parameters);
                throw;
            }
        }

        /// <summary>
        /// Two spaces are appended before padding to 20 columns: "Text" becomes "Text" plus 16
        /// spaces, and a name of 18 or more characters keeps exactly the two trailing spaces.
        /// </summary>
        private static string GetDataTypeAsString(string name)
        {
            return (name + @"  ").PadRight(20);
        }
    }
}
