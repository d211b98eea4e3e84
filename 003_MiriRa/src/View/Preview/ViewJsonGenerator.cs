/*
 * Builds preview JSON for a view definition or a view element pack by walking its diagram nodes
 * alongside a type-definition instance that holds the property values. Both public entry points
 * build a root JObject, create and fill that instance, and then descend through regions or
 * root-level nodes. GenerateChildJson, GenerateListJson and GeneratePropertyJson recurse into
 * nested elements, list nodes and complex property values. Before a child is serialized,
 * ApplyChildNodeToTypeInstance writes names and field-editor mappings into its instance, so the
 * JSON shows the mapped values. Simple values come from RetrieveDisplayFieldValue, and every
 * mapping context these methods create shares the generator's single ReferenceTracker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.ServiceLocation;
using MiriRa.BoundedContext;
using MiriRa.Deployment;
using MiriRa.Entity;
using MiriRa.Project;
using MiriRa.Translation;
using MiriRa.TypeDefinition;
using MiriRa.View.Interface;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

// ReSharper disable AssignNullToNotNullAttribute
// ReSharper disable PossibleNullReferenceException

namespace MiriRa.View.Preview
{
    /// <summary>
    /// Describes an object responsible for generating view definitions as JSON.
    /// </summary>
    [UsedImplicitly]
    public class ViewJsonGenerator
        : IViewJsonGenerator
    {
        /// <summary>
        /// Gets the <see cref="ReferenceTracker"/>.
        /// </summary>
        protected ReferenceTracker ReferenceTracker { get; }

        /// <summary>
        /// Creates a new <see cref="ViewJsonGenerator"/> instance.
        /// </summary>
        public ViewJsonGenerator()
        {
            // The tracker is created once per generator, so it persists across successive
            // GenerateView and GenerateElementPack calls made on the same instance.
            this.ReferenceTracker = new ReferenceTracker();
        }

        /// <summary>
        /// Generates view definition JSON.
        /// </summary>
        /// <param name="viewDefinition">The view definition to generate JSON for.</param>
        /// <returns>A string of JSON.</returns>
        public string GenerateView(IViewDefinition viewDefinition)
        {
            try
            {
                // A null definition yields an empty JSON object rather than an exception.
                if (viewDefinition == null)
                {
                    return "{}";
                }

                // Holds the page-level attributes; each region is then added to it as a key named
                // after that region.
                dynamic root = this.GenerateRootViewJson(viewDefinition);

                IBuildContext previewBuildContext = ProjectDefinition.Current.RetrievePreviewBuildContext(viewDefinition);
                TypeDefinitionInstance viewListValue = viewDefinition.CreatePreviewWrapper(previewBuildContext).CreateInstance();
                // Copies the view-level property values into the preview instance so that the
                // region lookups below can find them.
                viewDefinition.ViewDefinitionProperties.AddValuesToTypeInstance(viewListValue);

                var context = new ViewFieldEditorMappingContext {ReferenceTracker = this.ReferenceTracker, ViewElementContainerDefinition = viewDefinition};

                // Each region is looked up in the instance by its RegionName, and its JSON is
                // stored under that same name.
                foreach (var viewDefinitionRegion in viewDefinition.ViewDefinitionRegions)
                {
                    var listPropertyValue = viewListValue.PropertyValues.FirstOrDefault(propertyValue => propertyValue.Key == viewDefinitionRegion.RegionName);
                    root[viewDefinitionRegion.RegionName] = this.GenerateElementJson(viewDefinitionRegion, listPropertyValue.Value, context);
                }

                return JsonConvert.SerializeObject(root);
            }
            catch (Exception exception)
            {
                // The failure is logged together with the definition, and the bare throw rethrows
                // it with its original stack trace.
                ExceptionLogger.LogException(exception, "generating JSON for view [{0}]", viewDefinition);
                throw;
            }
        }

        /// <summary>
        /// Generates element pack JSON.
        /// </summary>
        /// <param name="viewElementPackDefinition">The definition of the element pack to generate JSON for.</param>
        /// <returns>A string of JSON.</returns>
        public string GenerateElementPack(IViewElementPackDefinition viewElementPackDefinition)
        {
            try
            {
                if (viewElementPackDefinition == null)
                {
                    return "{}";
                }

                // The returned object is a wrapper of the form {"Content": {...}}, which is why
                // the element list is written into root["Content"].
                dynamic root = this.GenerateRootElementPackJson(viewElementPackDefinition);
                TypeDefinitionInstance viewListValue = viewElementPackDefinition.CreateInstance();
                viewElementPackDefinition.ViewElementPackDefinitionProperties.AddValuesToTypeInstance(viewListValue);
                var context = new ViewFieldEditorMappingContext {ReferenceTracker = this.ReferenceTracker, ViewElementContainerDefinition = viewElementPackDefinition};
                dynamic children = this.GenerateChildrenJson(viewElementPackDefinition.ViewDiagramModel.RootLevelNodes.ToList(), viewListValue, context);

                // Children is null when no root node produced output, so the ViewElements key is
                // left out entirely rather than written as an empty array.
                if (children != null)
                {
                    root["Content"]["ViewElements"] = children;
                }

                return JsonConvert.SerializeObject(root);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "generating JSON for view [{0}]", viewElementPackDefinition);
                throw;
            }
        }

        /// <summary>
        /// Flags are written as the strings "Yes"/"No", FocusIndex as the string "0", and Name as
        /// an explicit JSON null.
        /// </summary>
        private dynamic GenerateRootViewJson(IViewDefinition viewDefinition)
        {
            dynamic root = new JObject();
            root["Color"] = viewDefinition.ViewDefinitionProperties.Color;
            root["FocusIndex"] = "0";
            root["IsTransparent"] = viewDefinition.ViewDefinitionProperties.IsTransparent ? "Yes" : "No";
            root["Name"] = null;
            root["Title"] = viewDefinition.ViewDefinitionProperties.Title;
            root["TranslateContent"] = "No";
            root["Type"] = "Page";
            return root;
        }

        /// <summary>
        /// Builds the same kind of header as a page but with Type "ElementPack" and no color or
        /// title, then nests it under a "Content" key.
        /// </summary>
        private dynamic GenerateRootElementPackJson(IViewElementPackDefinition viewElementPackDefinition)
        {
            dynamic root = new JObject();
            root["FocusIndex"] = "0";
            root["Name"] = null;
            root["TranslateContent"] = "No";
            root["Type"] = "ElementPack";

            dynamic content = new JObject();
            content["Content"] = root;
            return content;
        }

        /// <summary>
        /// Runs every display field's editor mapper against listValue first, so the property reads
        /// below see the mapped values; editor types with no mapper are skipped.
        /// </summary>
        private dynamic GenerateElementJson(ViewDefinitionRegion region, TypeDefinitionInstance listValue, ViewFieldEditorMappingContext context)
        {
            foreach (var displayField in region.DisplayFieldDetails)
            {
                var mapper = ViewFieldEditorPropertyMapperFactory.Current.Create(displayField.EditorType);
                mapper?.ApplyMapping(listValue, region, displayField, context);
            }

            dynamic propertyValueJson = new JObject();

            // Properties whose data type has no members become plain display strings, and those
            // with members become nested objects; empty strings and null objects are not written.
            foreach (var simpleProperty in ((IPropertiesProviderModelDefinition) region.ViewElement).Properties.ManagedProperties.OfType<SimpleEntityDefinitionProperty>())
            {
                var propertyValue = listValue?.PropertyValues.FirstOrDefault(pv => pv.Key == simpleProperty.Name);
                if (!simpleProperty.DataType.HasMembers)
                {
                    var value = this.RetrieveDisplayFieldValue(simpleProperty.Name, region.ViewElement, propertyValue?.Value);
                    if (value.IsNotEmpty())
                    {
                        propertyValueJson[simpleProperty.Name] = value;
                    }
                }
                else
                {
                    dynamic valueJson = this.GeneratePropertyJson(simpleProperty.Name, propertyValue?.Value, listValue, context);
                    if (valueJson != null)
                    {
                        // ReSharper disable once Mvc.ActionNotResolved
                        propertyValueJson[simpleProperty.Name] = valueJson;
                    }
                }
            }

            // The region's root-level diagram nodes become its ViewElements array, which is
            // omitted when nothing is produced.
            dynamic children = this.GenerateChildrenJson(region.ViewDiagramModel.RootLevelNodes.ToList(), listValue, context);

            if (children != null)
            {
                propertyValueJson["ViewElements"] = children;
            }

            return propertyValueJson;
        }

        /// <summary>
        /// List and property nodes are skipped here because GenerateChildJson writes them as named
        /// properties of their owner rather than as separate elements.
        /// </summary>
        private dynamic GenerateChildrenJson(List<ViewDiagramNode> children, TypeDefinitionInstance listValue, ViewFieldEditorMappingContext context)
        {
            JArray childrenJson = null;

            if (!children.IsNullOrEmpty())
            {
                childrenJson = new JArray();
                foreach (var child in children)
                {
                    if (child is ListViewElementDiagramNode || child is PropertyViewElementDiagramNode)
                    {
                        continue;
                    }

                    var childValue = listValue?.PropertyValues[child?.BehaviorAccessElementName];

                    // A child with no matching value in the owning instance produces no output.
                    if (childValue == null)
                    {
                        continue;
                    }

                    // Mapping runs before serialization so the child's JSON carries its name and
                    // editor-mapped fields.
                    this.ApplyChildNodeToTypeInstance(child, childValue, context);

                    childrenJson.Add(this.GenerateChildJson(child, childValue, context));
                }
            }

            // An array whose children were all skipped is reported as null, e.g. three list nodes
            // give Count 0 and therefore null, letting callers omit the key.
            return childrenJson?.Count > 0 ? childrenJson : null;
        }

        /// <summary>
        /// Works like GenerateChildrenJson, except that it returns null only for a null or empty
        /// input list.
        /// </summary>
        private dynamic GenerateListJson(List<ViewDiagramNode> children, TypeDefinitionInstance listValue, ViewFieldEditorMappingContext context)
        {
            JArray listJson = null;

            if (!children.IsNullOrEmpty())
            {
                listJson = new JArray();
                foreach (var child in children)
                {
                    if (child is ListViewElementDiagramNode || child is PropertyViewElementDiagramNode)
                    {
                        continue;
                    }

                    var childValue = listValue?.PropertyValues[child?.BehaviorAccessElementName];

                    if (childValue == null)
                    {
                        continue;
                    }

                    this.ApplyChildNodeToTypeInstance(child, childValue, context);

                    listJson.Add(this.GenerateChildJson(child, childValue, context));
                }
            }

            // Unlike GenerateChildrenJson, this can return an empty array, so a list property
            // whose nodes were all skipped is still written as [].
            return listJson;
        }

        /// <summary>
        /// Only element nodes and pack nodes have a definition to serialize; any other node type
        /// returns null.
        /// </summary>
        private dynamic GenerateChildJson(ViewDiagramNode child, TypeDefinitionInstance childValue, ViewFieldEditorMappingContext context)
        {
            IViewElementDefinition childProvider = null;
            if (child is ViewElementDiagramNode childViewElementDiagramNode)
            {
                childProvider = childViewElementDiagramNode.ViewElement;
            }

            if (child is ViewElementPackDiagramNode childElementPackDiagramNode)
            {
                childProvider = childElementPackDiagramNode.ViewElement;
            }

            if (childProvider == null)
            {
                return null;
            }

            var childElementJson = (dynamic)new JObject();

            // Own properties are written first, then connected list/property nodes under their
            // OwnerPropertyName, then nested elements under ViewElements.
            foreach (var simpleProperty in ((IPropertiesProviderModelDefinition) childProvider).Properties.ManagedProperties.OfType<SimpleEntityDefinitionProperty>())
            {
                var propertyValue = childValue?.PropertyValues.FirstOrDefault(pv => pv.Key == simpleProperty.Name);

                if (!simpleProperty.DataType.HasMembers)
                {
                    var value = this.RetrieveDisplayFieldValue(simpleProperty.Name, childProvider, propertyValue?.Value);
                    if (value.IsNotEmpty())
                    {
                        childElementJson[simpleProperty.Name] = value;
                    }
                }
                else
                {
                    var propertyJson = this.GeneratePropertyJson(simpleProperty.Name, propertyValue?.Value, childValue, context);
                    if (propertyJson != null)
                    {
                        // ReSharper disable once Mvc.ActionNotResolved
                        childElementJson[simpleProperty.Name] = propertyJson;
                    }
                }
            }

            foreach (var diagramChild in child.OutboundConnectedNodes.ToList())
            {
                // Connected nodes are matched to values by their Name, whereas children in
                // GenerateChildrenJson are matched by BehaviorAccessElementName.
                var diagramChildValue = childValue?.PropertyValues.FirstOrDefault(pv => pv.Key == diagramChild.Name);

                var diagramChildListNode = diagramChild as ListViewElementDiagramNode;
                if (diagramChildListNode != null)
                {
                    var propertyJson = this.GenerateListJson(diagramChildListNode.OutboundConnectedNodes.ToList(), diagramChildValue?.Value, context);
                    if (propertyJson != null)
                    {
                        // ReSharper disable once Mvc.ActionNotResolved
                        childElementJson[diagramChildListNode.OwnerPropertyName] = propertyJson;
                    }
                }
                else
                {
                    var diagramChildPropertyNode = diagramChild as PropertyViewElementDiagramNode;
                    if (diagramChildPropertyNode != null)
                    {
                        var propertyJson = this.GeneratePropertyJson(diagramChildPropertyNode.OwnerPropertyName, diagramChildValue?.Value, childValue, context);
                        if (propertyJson != null)
                        {
                            // ReSharper disable once Mvc.ActionNotResolved
                            childElementJson[diagramChildPropertyNode.OwnerPropertyName] = propertyJson;
                        }
                    }
                }
            }

            // For an element node the descendants are its own outbound nodes; for a pack node they
            // are the pack definition's root-level nodes, so the pack's contents are inlined into
            // this element.
            List<ViewDiagramNode> descendants = null;
            if (child is ViewElementDiagramNode descendantViewElementNode)
            {
                descendants = descendantViewElementNode.OutboundConnectedNodes.ToList();
            }

            if (child is ViewElementPackDiagramNode descendantElementPackNode)
            {
                descendants = descendantElementPackNode.ElementPackDefinition.ViewDiagramModel.RootLevelNodes.ToList();
            }

            // Descendants stays null for other node types, and GenerateChildrenJson then returns
            // null, so no ViewElements key is written.
            dynamic descendantsJson = this.GenerateChildrenJson(descendants, childValue, context);

            if (descendantsJson != null)
            {
                childElementJson["ViewElements"] = descendantsJson;
            }

            return childElementJson;
        }

        /// <summary>
        /// SettingsParameters on a web-config parameter provider is handled before the value
        /// checks, so the settings list is produced even when the property itself has no value.
        /// </summary>
        private dynamic GeneratePropertyJson(string propertyName, TypeDefinitionInstance propertyValue, TypeDefinitionInstance owningInstance, ViewFieldEditorMappingContext context)
        {
            if (propertyName == "SettingsParameters" && owningInstance?.TypeDefinition.ModelDefinition is ViewElementDefinition viewElementDefinition)
            {
                if (viewElementDefinition.IsWebConfigParameterProvider)
                {
                    return this.RetrieveElementSettingsJson(viewElementDefinition);
                }
            }

            if (propertyValue == null || !propertyValue.HasValue)
            {
                return null;
            }

            // List-typed values are not serialized here; lists reach the output through
            // GenerateListJson via property wrapper nodes.
            if (propertyValue.TypeDefinition.IsList())
            {
                return null;
            }

            // ReSharper disable once Mvc.ActionNotResolved
            var instanceValueJson = new JObject();

            foreach (var value in propertyValue.PropertyValues)
            {
                if (!value.Value.IsComplex)
                {
                    // The model definition may not be a ViewElementDefinition, in which case a
                    // null definition is passed and RetrieveDisplayFieldValue skips the steps that
                    // need it.
                    string displayValue = this.RetrieveDisplayFieldValue(value.Key, propertyValue.TypeDefinition.ModelDefinition as ViewElementDefinition, value.Value);

                    if (displayValue.IsNotEmpty())
                    {
                        // ReSharper disable once Mvc.ActionNotResolved
                        instanceValueJson[value.Key] = displayValue;
                    }
                }
                else
                {
                    // A complex value whose type was generated from a property wrapper node is
                    // keyed by the wrapper's OwnerPropertyName instead of by its own key.
                    ViewDiagramNode valueViewDiagramNode = this.RetrieveViewDiagramNode(value.Value);
                    if (valueViewDiagramNode is PropertyViewElementDiagramNode propertyWrapper)
                    {
                        var ownerPropertyName = propertyWrapper.OwnerPropertyName;
                        if (value.Value.TypeDefinition.IsList())
                        {
                            // Looks up the entry with this same key again, so the list instance
                            // used is this value's own instance.
                            TypeDefinitionInstance wrapperListValue = propertyValue?.PropertyValues.FirstOrDefault(listPropertyValue => listPropertyValue.Key == value.Key).Value;
                            var listValueJson = this.GenerateListJson(propertyWrapper.OutboundConnectedNodes.ToList(), wrapperListValue, context);
                            if (listValueJson != null)
                            {
                                // ReSharper disable once Mvc.ActionNotResolved
                                instanceValueJson[ownerPropertyName] = listValueJson;
                            }
                        }
                        else
                        {
                            var wrapperValueJson = this.GeneratePropertyJson(ownerPropertyName, value.Value, propertyValue, context);
                            if (wrapperValueJson != null)
                            {
                                // ReSharper disable once Mvc.ActionNotResolved
                                instanceValueJson[ownerPropertyName] = wrapperValueJson;
                            }
                        }
                    }
                    else
                    {
                        // Any other complex value is recursed into and nested under its own key.
                        var nestedValue = this.GeneratePropertyJson(value.Key, value.Value, propertyValue, context);
                        if (nestedValue != null)
                        {
                            // ReSharper disable once Mvc.ActionNotResolved
                            instanceValueJson[value.Key] = nestedValue;
                        }
                    }
                }
            }

            return instanceValueJson;
        }

        /// <summary>
        /// Produces one {Name, Value} item per web-config parameter, taking the value from the
        /// default deployment environment by matching the parameter name. For example, parameters A
        /// and B with only A=x defined give [{"Name":"A","Value":"x"},{"Name":"B","Value":null}].
        /// </summary>
        private JArray RetrieveElementSettingsJson(IViewElementDefinition viewElementDefinition)
        {
            var deploymentEnvironment = DeploymentEnvironmentService.Current.RetrieveDefaultEnvironment();

            var items = new JArray();
            foreach (var parameter in viewElementDefinition.WebConfigParameters)
            {
                string defaultValue = null;
                // With no default environment, or no parameters defined in it, every Value is
                // written as null.
                if (deploymentEnvironment != null && deploymentEnvironment.ViewElementWebConfigParameters.IsNotEmpty())
                {
                    defaultValue = deploymentEnvironment.ViewElementWebConfigParameters.FirstOrDefault(envParameter => envParameter.ParameterName == parameter.ParameterName)?.ParameterValue;
                }

                // ReSharper disable once Mvc.ActionNotResolved
                var item = new JObject();
                item["Name"] = parameter.ParameterName;
                item["Value"] = defaultValue;
                items.Add(item);
            }

            return items;
        }

        /// <summary>
        /// Recursively writes node data into the matching instance tree, and stops a branch as soon
        /// as either the node or its instance is null.
        /// </summary>
        private void ApplyChildNodeToTypeInstance(ViewDiagramNode node, TypeDefinitionInstance typeInstance, ViewFieldEditorMappingContext context)
        {
            if (node == null || typeInstance == null)
            {
                return;
            }

            if (!node.IsList)
            {
                // Non-list nodes receive their BehaviorAccessElementName as the instance's Name
                // before any display-field mapping runs.
                typeInstance.PropertyValues["Name"].Value = node.BehaviorAccessElementName;
            }

            if (!node.IsList && node is IViewElementFieldValueProvider viewElementFieldValueProvider)
            {
                foreach (var displayField in viewElementFieldValueProvider.ViewElement.DisplayFieldDetails)
                {
                    // For property wrapper nodes, a Name display field takes the node's Name,
                    // overwriting the value set above; all other fields go through the editor
                    // mapper.
                    if (node is PropertyViewElementDiagramNode && displayField.FieldName == "Name")
                    {
                        typeInstance.PropertyValues["Name"].Value = node.Name;
                    }
                    else
                    {
                        var mapper = ServiceFactory.Current.GetSingleton<IViewFieldEditorPropertyMapperFactory>().Create(displayField.EditorType);
                        mapper?.ApplyMapping(typeInstance, viewElementFieldValueProvider, displayField, context);
                    }
                }
            }

            // Only outbound nodes with a behavior access name are descended into, each paired with
            // the nested instance stored under that name.
            foreach (var outboundNode in node.OutboundConnectedNodes)
            {
                if (outboundNode.BehaviorAccessElementName.IsNotEmpty())
                {
                    var outboundValue = typeInstance.PropertyValues[outboundNode.BehaviorAccessElementName];

                    this.ApplyChildNodeToTypeInstance(outboundNode, outboundValue, context);
                }
            }
        }

        /// <summary>
        /// Returns null when the value's type is not a ComplexTypeDefinition or its Source is not a
        /// diagram node.
        /// </summary>
        private ViewDiagramNode RetrieveViewDiagramNode(TypeDefinitionInstance propertyValue)
        {
            return (propertyValue.TypeDefinition as ComplexTypeDefinition)?.Source as ViewDiagramNode;
        }

        /// <summary>
        /// Resolves a display string in order of precedence: user value, explicit type-level
        /// default, inherited property default, zero for a non-nullable Integer, and otherwise
        /// null.
        /// </summary>
        private string RetrieveDisplayFieldValue(string name, IViewElementDefinition viewElementDefinition, TypeDefinitionInstance value)
        {
            if (value != null && value.HasValue)
            {
                return value.Value; // User specified value takes precedence.
            }

            // Check the settings to see if there is a preset default value.
            var typeDefinedDisplayField = value == null ? null : ViewElementDefinitionService.Current.FindById(value.TypeDefinition.Id)?.DisplayFieldDetails.FirstOrDefault(@field => @field.FieldName == name);
            var typeDefinedDefaultValue = typeDefinedDisplayField?.DefaultValues.FirstOrDefault();
            // The "is true" pattern treats a missing default value the same as a non-explicit one.
            if (typeDefinedDefaultValue?.IsExplicit is true)
            {
                return typeDefinedDefaultValue.DefaultValue;
            }

            IViewElementDefinition tracker = viewElementDefinition;
            // Walks up the BasedOn chain, and the nearest definition with a default wins. For
            // example, if B is based on A and only A defines "x" for this name, the result is "x".
            while (tracker != null)
            {
                var propertyDefaultValue = tracker.PropertyDefaultValues.FirstOrDefault(defaultValue => defaultValue.Property.Name == name);
                if (propertyDefaultValue != null)
                {
                    return propertyDefaultValue.DefaultValue;
                }

                // The walk ends when BasedOn is null or is not a ViewElementDefinition.
                tracker = tracker.BasedOn as ViewElementDefinition;
            }

            // Handle default value for an integer -- simply default all unset integer display fields to zero.
            var typeId = ((IPropertiesProviderModelDefinition) viewElementDefinition)?.Properties.FirstOrDefault(property => property.Name == name)?.PropertyTypeId;
            // Nullable integer wrappers are excluded, so they stay null instead of defaulting to
            // "0".
            if (typeId != null && TypeDefinitionService.Current.FindById(typeId).Name == "Integer" && !TypeDefinitionService.Current.FindById(typeId).IsNullableWrapper())
            {
                return "0";
            }

            return null;
        }
    }
}
