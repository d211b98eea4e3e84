/*
 * Fills a process definition with the default inputs, outputs and opening steps of a UI event
 * handler. BuildBehavior first registers three standard variables: the current user, a UiActions
 * list and a Validations list. It then adds an optional persisted property for each field found by
 * the validation chooser mapper, and one variable per behavior parameter of the display field.
 * Dynamic parameters take their name and type from the matching view element node's entered
 * values. Finally it appends a start node and two create nodes to the diagram model fetched at the
 * beginning, and these initialise the Validations and UiActions lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common.ServiceLocation;
using MiriRa.BoundedContext;
using MiriRa.Entity;
using MiriRa.Process;
using MiriRa.Project;
using MiriRa.TypeDefinition;
using MiriRa.View;
using MiriRa.VariableDefinition;

namespace Renravel.UI.View.ViewEditorCommon
{
    public class EventHandlerDefaultBehaviorBuilder
    {
        /// <summary>
        /// Every diagram node of the view, searched both for validation fields and for the view
        /// element node that supplies dynamic parameter names and types.
        /// </summary>
        private readonly IEnumerable<ViewDiagramNode> _allDiagramNodes;
        private readonly IViewElementPropertiesEditorViewModel _propertiesEditorViewModel;
        private readonly ViewElementDisplayField _viewElementDisplayField;

        public EventHandlerDefaultBehaviorBuilder(IEnumerable<ViewDiagramNode> allDiagramNodes, ViewElementDisplayField viewElementDisplayField, IViewElementPropertiesEditorViewModel propertiesEditorViewModel)
        {
            _allDiagramNodes = allDiagramNodes;
            _viewElementDisplayField = viewElementDisplayField;
            _propertiesEditorViewModel = propertiesEditorViewModel;
        }

        public void BuildBehavior(IProcessDefinition processDefinition, IOperatingContext operatingContext)
        {
            // The model is fetched before any variables are added, and the node builder at the end
            // appends to this same instance.
            var processDiagramModel = processDefinition.RetrieveProcessModel();

            // The standard parameters are added before any validation or behavior parameters.
            EngineProcessDiagramBuilder(processDefinition, operatingContext);

            // Establish Validation Behavior

            var validationCollectionField = _propertiesEditorViewModel.DisplayFieldValueCollection.FirstOrDefault(fieldPropertyValues => fieldPropertyValues.DisplayFieldDetail.SerializedFieldContainerProvider);
            // Only the first display field whose detail has SerializedFieldContainerProvider set
            // drives validation; with none, no validation properties are added.
            if (validationCollectionField != null)
            {
                // The as cast yields null for any other mapper type, which skips the whole
                // validation block.
                var viewValidationFieldChooserMapper = ViewFieldEditorPropertyMapperFactory.Current.Create(validationCollectionField.DisplayFieldDetail.EditorType) as ViewElementChooserViewFieldEditorPropertyMapper;

                if (viewValidationFieldChooserMapper != null)
                {
                    // Sorting by name makes the properties get added in alphabetical order of node
                    // name.
                    var customFieldNodes = viewValidationFieldChooserMapper.FindFieldsForBehaviorParameters(validationCollectionField.DisplayFieldDetail,
                        _allDiagramNodes, _propertiesEditorViewModel.DisplayFieldValueCollection).OrderBy(node => node.Name);
                    if (customFieldNodes.Any())
                    {
                        foreach (var customFieldNode in customFieldNodes)
                        {
                            // Define this get/set on the behavior so it can be used across the behavior

                            var customValidationResultDataType = customFieldNode.DetermineNodeParameterDataType(true);

                            // Nodes whose parameter type cannot be determined are skipped without
                            // adding a property.
                            if (customValidationResultDataType != null)
                            {
                                var variableDefinitionProperty = new VariableDefinition(
                                    customFieldNode.BehaviorAccessElementName,
                                    customValidationResultDataType,
                                    VariableType.Property,
                                    VariableClassificationType.PersistKey)
                                {
                                    IsOptional = true
                                };

                                // Each property is optional, classified PersistKey and added with
                                // false as the second argument, unlike behavior parameters, which
                                // pass true.
                                processDefinition.AddInputOutput(variableDefinitionProperty, false);
                            }
                        }
                    }
                }
            }

            // This exposes "UI Designer Behavior Parameter" for custom behavior

            foreach (var behaviorParameter in _viewElementDisplayField.BehaviorParameters)
            {
                string parameterName;
                ITypeDefinition parameterDataType;

                // Dynamic parameters take their name and type from values entered on the view
                // element node; static ones use the parameter's own definition.
                if (behaviorParameter.IsDynamic)
                {
                    // The node whose ViewElement equals the display field's definition; both
                    // helpers dereference it, so such a node must exist for dynamic parameters.
                    var viewElementNodeForParameterNameAttribute = _allDiagramNodes.OfType<ViewElementDiagramNode>().FirstOrDefault(node => node.ViewElement.Equals(_viewElementDisplayField.ViewElementDefinition));

                    parameterName = DetermineDynamicParameterName(behaviorParameter, viewElementNodeForParameterNameAttribute);
                    parameterDataType = DetermineDynamicParameterType(behaviorParameter, viewElementNodeForParameterNameAttribute);
                }
                else
                {
                    parameterName = behaviorParameter.ParameterName;
                    parameterDataType = behaviorParameter.ParameterDataType;
                }

                // A dynamic parameter whose lookups find nothing is still added, with an empty
                // name and a null type.
                var variableDefinition = new VariableDefinition(
                    parameterName, 
                    parameterDataType, 
                    behaviorParameter.ParameterType, 
                    VariableClassificationType.None)
                {
                    IsOptional = behaviorParameter.IsOptional,
                    SendUiParameters = behaviorParameter.SendUiParameters
                };
                
                processDefinition.AddInputOutput(variableDefinition, true);
            }

            // The builder is resolved from the service factory and pointed at the model fetched at
            // the start, so nodes land there in order: start, Validations list creation, UiActions
            // list creation.
            var processDiagramModelBuilder = ServiceFactory.Current.Create<IProcessDiagramModelBuilder>();
            processDiagramModelBuilder.ProcessDiagramModel = processDiagramModel;
            processDiagramModelBuilder.AppendNode<StartNode>();
            processDiagramModelBuilder.AppendNode<CreateNode>(configurationAction: createNode => 
            {
                // This list type and target name match the Validations variable registered in
                // EngineProcessDiagramBuilder.
                createNode.TypeDefinition =
                    new ListTypeDefinition(TypeDefinitionService.Current.FindByName("ValidationResult", operatingContext));
                createNode.RegisterTargetVariableFromName("Validations");
            });
            processDiagramModelBuilder.AppendNode<CreateNode>(configurationAction: createNode =>
            {
                createNode.TypeDefinition =
                    new ListTypeDefinition(TypeDefinitionService.Current.FindByName("UiAction", operatingContext));
                createNode.RegisterTargetVariableFromName("UiActions");
            });
        }

        /// <summary>
        /// Adds CurrentUser, typed by the project's identity token model, plus UiActions and
        /// Validations as list event-handler fields; these names must match the targets of the
        /// create nodes in BuildBehavior.
        /// </summary>
        private static void EngineProcessDiagramBuilder(IProcessDefinition processDefinition, IOperatingContext operatingContext)
        {
            // Hard Coded Standard Parameters

            processDefinition.AddInputOutput("CurrentUser",
                TypeDefinitionService.Current.FindById(ProjectDefinition.Current.IdentityTokenSetting.ModelDefinitionId),
                VariableType.Property,
                VariableClassificationType.ReturnFromAction);
            processDefinition.AddInputOutput("UiActions",
                new ListTypeDefinition(TypeDefinitionService.Current.FindByName("UiAction", operatingContext)),
                VariableType.EventHandlerField,
                VariableClassificationType.EnumerableList);
            processDefinition.AddInputOutput("Validations",
                new ListTypeDefinition(TypeDefinitionService.Current.FindByName("ValidationResult", operatingContext)),
                VariableType.EventHandlerField,
                VariableClassificationType.EnumerableList);
        }

        /// <summary>
        /// Looks up the property whose Id equals VariableNameProviderId, then the node's display
        /// field value with that property's name and its "Text" entry, then the field detail's
        /// default "Text", else an empty string. For example, a property named Label whose values
        /// hold Text "OrderId" yields the name OrderId.
        /// </summary>
        private string DetermineDynamicParameterName(ViewElementDisplayFieldBehaviorParameter behaviorParameter, ViewElementDiagramNode viewElementNodeForParameterNameAttribute)
        {
            var displayNameProperty =
                viewElementNodeForParameterNameAttribute.ViewElement.Properties.FirstOrDefault(property => property.Id == behaviorParameter.VariableNameProviderId);

            if (displayNameProperty != null)
            {
                var behaviorParameterField =
                    viewElementNodeForParameterNameAttribute.DisplayFieldValues.FirstOrDefault(entry => entry.FieldName == displayNameProperty.Name);

                if (behaviorParameterField != null)
                {
                    // If no "Text" entry exists, FirstOrDefault yields a default pair and the name
                    // falls back to the default value below.
                    var behaviorParameterName = behaviorParameterField.FirstOrDefault(entry => entry.Key == "Text").Value;

                    // The "Text" value is cast to string, so it must hold a string.
                    if (behaviorParameterName != null)
                    {
                        return (string) behaviorParameterName;
                    }
                }

                // If not found above then look to the defaults

                var defaultVariableNameAttribute =
                    viewElementNodeForParameterNameAttribute.DisplayFieldDetails.FirstOrDefault(entry =>
                        entry.FieldName == displayNameProperty.Name);

                // The default is returned as found, even when it is null.
                if (defaultVariableNameAttribute != null)
                {
                    return (string) defaultVariableNameAttribute.GetDefaultValue("Text");
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Follows the same path as the name lookup, but keyed by DataTypeProviderId and the
        /// "TypeId" entry, with no default fallback; returns null when the property or field value
        /// is absent.
        /// </summary>
        private ITypeDefinition DetermineDynamicParameterType(ViewElementDisplayFieldBehaviorParameter behaviorParameter, ViewElementDiagramNode viewElementNodeForParameterNameAttribute)
        {
            var displayNameProperty =
                viewElementNodeForParameterNameAttribute.ViewElement.Properties.FirstOrDefault(property => property.Id == behaviorParameter.DataTypeProviderId);

            if (displayNameProperty != null)
            {
                var behaviorParameterField =
                    viewElementNodeForParameterNameAttribute.DisplayFieldValues.FirstOrDefault(entry => entry.FieldName == displayNameProperty.Name);

                if (behaviorParameterField != null)
                {
                    // The "TypeId" entry holds the type definition itself and is cast to
                    // ITypeDefinition; a missing entry yields null.
                    var behaviorParameterTypeId = (ITypeDefinition) behaviorParameterField.FirstOrDefault(entry => entry.Key == "TypeId").Value;

                    // For list parameters the found type is wrapped, so a found type T becomes a
                    // list of T.
                    if (behaviorParameter.IsList)
                    {
                        return new ListTypeDefinition(behaviorParameterTypeId);
                    }

                    return behaviorParameterTypeId;
                }
            }

            return null;
        }
        
    }
}
