using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Utility;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Entity;
using MiriRa.Process;
using MiriRa.TypeDefinition;
using MiriRa.View;

namespace MiriRa.Refactoring
{
    /// <summary>
    ///   This is the base implementation for the find serializable view element usage functionality... it is used for any
    ///   entity that requires serialization during the find usage operation.
    /// </summary>
    public class SerializableViewElementUsageFinderHelper
    {
        /// <summary> The cached list of all view element diagram nodes. </summary>
        private IList<ViewElementDiagramNode> mo_AllDiagramNodes;

        /// <summary> The cached serialized data type. </summary>
        private ITypeDefinition mo_SerializedDataType;

        /// <summary> The cached view element diagram node. </summary>
        private ViewElementDiagramNode mo_ViewElementDiagramNode;

        /// <summary> Initializes a new instance of the <see cref="SerializableViewElementUsageFinderHelper" /> class. </summary>
        /// <param name="viewDiagramNode"> The view diagram node. </param>
        /// <param name="openModelDefinitions"> The open model definitions. </param>
        /// <param name="operatingContext"> The operating context. </param>
        /// <param name="refactoringSession"> 
        ///   (Optional) the optional <see cref="ModelDefinitionRefactoringSession" />. This is required in order to capture pending changes in order to find
        ///   accurate usage.
        /// </param>
        public SerializableViewElementUsageFinderHelper([NotNull] ViewDiagramNode viewDiagramNode,
                                                        [NotNull] IList<IModelDefinition> openModelDefinitions,
                                                        [NotNull] IOperatingContext operatingContext,
                                                        ModelDefinitionRefactoringSession refactoringSession)
        {
            // The refactoring session is the only argument not guarded, since it may be null when
            // no pending changes need to be captured.
            Guard.NullArgument(viewDiagramNode, nameof(viewDiagramNode));
            Guard.NullArgument(openModelDefinitions, nameof(openModelDefinitions));
            Guard.NullArgument(operatingContext, nameof(operatingContext));

            // ViewDiagramNode is stored as given; the cast to ViewElementDiagramNode happens
            // lazily, so any other kind of diagram node makes FindSerializableUsages return an
            // empty list rather than fail.
            ViewDiagramNode  = viewDiagramNode;
            OpenModelDefinitions = openModelDefinitions;
            OperatingContext = operatingContext;
            RefactoringSession = refactoringSession;
        }

        /// <summary> Finds all the usages of a view element that serializes its display field data into a grouped queriable data structure. </summary>
        /// <exception cref="Exception"> rethrows. </exception>
        /// <returns> The list of found serializable usages. </returns>
        public IList<IFoundUsage> FindSerializableUsages()
        {
            try
            {
                IList<IFoundUsage> foundUsages = new List<IFoundUsage>();

                // This logic is specifically for a find usage operation that was launched from a view element definition
                // that provides a value from its display fields to whomever needs it (ViewFieldValueProvider is True)
                // which means that it is serializable display fields...
                if(ViewElementDiagramNode != null && ViewElementDiagramNode.IsValueProvider)
                {
                    // we need to find all the view element that consume the fields and search them for the
                    // role name, datatransfer, property, or datatransferreference that is being consumed...
                    IList<ViewElementDiagramNode> consumingViewElementDiagramNodes = FindViewElementsThatConsumeValuesActivity();

                    if(consumingViewElementDiagramNodes.Any())
                    {
                        // find all the view elements that are serializing field data...
                        foreach(ViewElementDiagramNode consumingViewElementDiagramNode in consumingViewElementDiagramNodes)
                        {
                            // Consumers without any serialized field container are skipped,
                            // because no grouping field could then match a display field.
                            List<ViewElementDisplayField> serializedDisplayFieldDetails = FindSerializedDisplayFieldDetails(consumingViewElementDiagramNode);

                            if(serializedDisplayFieldDetails.Any())
                            {
                                // Every display field of the consumer is tried, not just the
                                // serialized ones; the serialized list is passed along so each
                                // field can be matched to its grouping field.
                                foreach(ViewElementDisplayField currentDisplayField in consumingViewElementDiagramNode.DisplayFieldDetails)
                                {
                                    IList<IFoundUsage> foundElements = FindProcessUsagesAssociatedToGroupingViewElements(currentDisplayField,
                                                                                                                        consumingViewElementDiagramNode,
                                                                                                                        serializedDisplayFieldDetails);

                                    // The finder can return null when no process or no matching
                                    // input variable is found, so the result is tested before it
                                    // is merged.
                                    if(foundElements.IsNotEmpty())
                                    {
                                        foundUsages.AddRange(foundElements);
                                    }
                                }
                            }
                        }
                    }
                }

                return foundUsages;
            }
            catch(Exception e)
            {
                // The exception is logged with the view node for context and rethrown unchanged,
                // so callers still see the original failure.
                ExceptionLogger.LogException(e,
                                             "find serializable view element usages [{0}]",
                                             ViewDiagramNode);
                throw;
            }
        }

        /// <summary> Gets the refactoring session. </summary>
        /// <value> The refactoring session. </value>
        public ModelDefinitionRefactoringSession RefactoringSession { get; private set; }

        /// <summary> Gets the view diagram node. </summary>
        /// <value> The view diagram node. </value>
        public ViewDiagramNode ViewDiagramNode { get; private set; }

        /// <summary> Gets the open model definitions. </summary>
        /// <value> The open model definitions. </value>
        public IList<IModelDefinition> OpenModelDefinitions { get; private set; }

        /// <summary> Gets the operating context. </summary>
        /// <value> The operating context. </value>
        public IOperatingContext OperatingContext { get; private set; }

        /// <summary>
        ///   Gets the data type of the serialized data based on the behavior access field's parameter on the <see cref="ViewElementDiagramNode" />
        /// </summary>
        /// <value> The serialized data type. </value>
        protected ITypeDefinition SerializedDataType => mo_SerializedDataType ?? (mo_SerializedDataType = ViewElementDiagramNode.DetermineNodeParameterDataType(true));

        /// <summary> Gets the view diagram node. </summary>
        /// <value> The view diagram node. </value>
        protected ViewElementDiagramNode ViewElementDiagramNode => mo_ViewElementDiagramNode ?? (mo_ViewElementDiagramNode = ViewDiagramNode as ViewElementDiagramNode);

        /// <summary> Gets all diagram nodes. </summary>
        /// <value> All diagram nodes. </value>
        protected IList<ViewElementDiagramNode> AllDiagramNodes => mo_AllDiagramNodes ??
                                                                   (mo_AllDiagramNodes = ViewElementDiagramNode.DiagramModel
                                                                                                               .ViewDiagramNodes.OfType<ViewElementDiagramNode>()
                                                                                                               .ToList());

        /// <summary>
        ///   Determine if the view element diagram node should be considered during our find usage operation because it is a view element
        ///   definition that could either work with the serialized data consumed by the serializable view element.
        /// </summary>
        /// <param name="diagramNode">      The behavior parameter view element diagram node. </param>
        /// <param name="viewElementUsages">
        ///   The view element uses that work with the data produced by the serializable view element
        ///   diagram node.
        /// </param>
        /// <returns>
        ///   True if it should be included, False if it should not be considered.
        /// </returns>
        private static bool DetermineViewElementDiagramNodeShouldBeConsidered(ViewElementDiagramNode diagramNode,
                                                                              IList<IViewElementDefinition> viewElementUsages)
        {
            // A node qualifies only when its view element equals one of the definitions reported
            // as serializing values; an empty list of definitions therefore excludes every node.
            bool isViewElementDiagramNodeOfInputType = viewElementUsages.Any(viewElement => Equals(viewElement,
                                                                                    diagramNode.ViewElement));
            return isViewElementDiagramNodeOfInputType;
        }

        /// <summary> Fetches the serialized  display field details. </summary>
        /// <param name="diagramNode">
        ///   The diagram node to use to fetch display field details from.
        /// </param>
        /// <returns>
        ///   List of ViewElementDisplayField objects.
        /// </returns>
        private static List<ViewElementDisplayField> FindSerializedDisplayFieldDetails(ViewElementDiagramNode diagramNode)
        {
            // The list is materialized so the caller can test Any() and then pass it on without
            // filtering the fields twice.
            return diagramNode.DisplayFieldDetails.Where(currentDisplayField => currentDisplayField.SerializedFieldContainerProvider)
                              .ToList();
        }

        /// <summary> Finds the process that the grouping view element belongs to. </summary>
        /// <param name="displayField">             The display field to use to for finding the process
        ///   definition.
        /// </param>
        /// <param name="consumingDiagramNode">
        ///   The consuming diagram node used to determine what process is being launched.
        /// </param>
        /// <returns> The found process. </returns>
        private static IProcessDefinition FindProcessForGroupingDisplayField(ViewElementDisplayField         displayField,
                                                                            ViewElementDiagramNode          consumingDiagramNode)
        {
            // Only a behavior chooser editor stores a process under "ProcessId"; any other editor
            // type leaves the result null, which ends the search for that field.
            IProcessDefinition processDefinition = null;
            IViewFieldEditorPropertyMapper mapper = ViewFieldEditorPropertyMapperFactory.Current.Create(displayField.EditorType);
            if(mapper is ViewBehaviorChooserViewFieldEditorPropertyMapper)
            {
                // The indexer lookups assume the consumer holds values for this field and a
                // "ProcessId" entry; the as cast gives null when the stored value is not a process
                // definition.
                processDefinition =
                        consumingDiagramNode.DisplayFieldValues[displayField.FieldName]["ProcessId"] as IProcessDefinition;
            }

            return processDefinition;
        }

        /// <summary> Finds the view element usages that match the type of the serialized consuming field... each of those are returned.</summary>
        /// <param name="currentDisplayField">       The current display field that we are looking for
        ///   consumers of data on.
        /// </param>
        /// <param name="consumingViewElement">      The consuming view element to use to look for the grouping
        ///   view element.
        /// </param>
        /// <param name="serializedDisplayFieldDetails"> The list of serialized display field details.</param>
        /// <param name="allDiagramNodes">           All diagram nodes.</param>
        /// <returns> A list of view element usages. </returns>
        private static IEnumerable<ViewElementDiagramNode> FindViewElementUsagesForSerializedConsumingField(ViewElementDisplayField      currentDisplayField,
                                                                                                            ViewElementDiagramNode       consumingViewElement,
                                                                                                            IList<ViewElementDisplayField> serializedDisplayFieldDetails,
                                                                                                            IList<ViewElementDiagramNode> allDiagramNodes)
        {
            // The first serialized field that is a grouping match for the current field is used;
            // later matches are ignored.
            ViewElementDisplayField groupingDisplayDiagramNode = serializedDisplayFieldDetails.FirstOrDefault(displayField => displayField.IsGroupingMatch(currentDisplayField));
            // A grouping field with an empty SelectedElementName has no chosen element, so no view
            // element usages are returned for it.
            if(groupingDisplayDiagramNode != null &&
               Convert.ToString(consumingViewElement.DisplayFieldValues[groupingDisplayDiagramNode.FieldName]["SelectedElementName"]).IsNotEmpty())
            {
                // Only an element chooser mapper can resolve the fields behind behavior
                // parameters; other editor types fall through to the empty sequence.
                if(ViewFieldEditorPropertyMapperFactory.Current.Create(groupingDisplayDiagramNode.EditorType) is ViewElementChooserViewFieldEditorPropertyMapper mapper)
                {
                    return mapper.FindFieldsForBehaviorParameters(groupingDisplayDiagramNode,
                                                                  allDiagramNodes,
                                                                  consumingViewElement.DisplayFieldValues);
                }
            }

            // An empty sequence rather than null is returned, so the caller can call Contains on
            // the result directly.
            return Enumerable.Empty<ViewElementDiagramNode>();
        }

        /// <summary> Retrieves the view element diagram nodes that consume the propertyValue... each of those are returned. </summary>
        /// <returns> A list of view element usages. </returns>
        private IList<ViewElementDiagramNode> FindViewElementsThatConsumeValuesActivity()
        {
            // let's figure out what view element this is...
            List<IViewElementDefinition> viewElements = ViewElementDefinitionService.Current.FindViewElementsThatSerializeValues(OperatingContext).ToList();

            // we have our current view elementDefinition node, and we want to match usages of the viewelement that serializes the data into common code...
            return AllDiagramNodes.Where(diagramNode => DetermineViewElementDiagramNodeShouldBeConsidered(diagramNode, viewElements))
                                  .ToList(); // we want to constrain this to the same view...
        }

        /// <summary>
        ///   Finds the view element usages for the specified action element.
        /// </summary>
        /// <param name="candidateDisplayField"> The candidate display field. </param>
        /// <param name="consumingDiagramNode">         The action element diagram node. </param>
        /// <param name="serializedDisplayFieldDetails"> The serialized display field details. </param>
        /// <returns> A list of usages. </returns>
        private IList<IFoundUsage> FindProcessUsagesAssociatedToGroupingViewElements(ViewElementDisplayField    candidateDisplayField,
                                                                                    ViewElementDiagramNode    consumingDiagramNode,
                                                                                    List<ViewElementDisplayField> serializedDisplayFieldDetails)
        {
            IProcessDefinition process = FindProcessForGroupingDisplayField(candidateDisplayField,
                                                                            consumingDiagramNode);

            // The process parameters count only when the consumer's grouping field resolves back
            // to the current view element; otherwise the process is launched with another
            // element's data.
            if(process != null && FindViewElementUsagesForSerializedConsumingField(candidateDisplayField, consumingDiagramNode, serializedDisplayFieldDetails, AllDiagramNodes).Contains(ViewElementDiagramNode))
            {
                return FindProcessParameterUsagesAssociatedToViewElement(process);
            }

            // Null means no usage here; the caller checks for it with IsNotEmpty.
            return null;
        }
        /// <summary> Finds the input variable that matches the propertyValue. </summary>
        /// <param name="processDefinition"> The process definition to look for the input variable. </param>
        /// <returns> The found input variable. </returns>
        private IVariableDefinition FindProcessInputVariableForSerializedDataType(IProcessDefinition processDefinition)
        {
            // The input variable is chosen by name, taking the first one that matches the node's
            // behavior access element name.
            IVariableDefinition inputVariableDefinition = processDefinition.RetrieveInputVariables().FirstOrDefault(IsOnBehaviorAccessElement);
            if(inputVariableDefinition != null && SerializedDataType != null)
            {
                // Entity types are compared through the type service's compatibility check, so a
                // related entity type can match; every other type needs the exact same definition.
                bool typesAreCompatible = SerializedDataType.Classification.HasFlag(TypeDefinitionClassification.Entity)
                                                  ? TypeDefinitionService.Current.AreDataTypesCompatible(SerializedDataType,
                                                                                                         inputVariableDefinition.DataType,
                                                                                                         OperatingContext,
                                                                                                         ProcessClassificationType.Unknown)
                                                  : Equals(inputVariableDefinition.DataType,
                                                           SerializedDataType);

                if(typesAreCompatible)
                {
                    return inputVariableDefinition;
                }
            }

            return null;
        }

        /// <summary> Finds the parameter usages associated to the propertyValue view element definition. </summary>
        /// <param name="processDefinition"> The process definition to use for finding the parameter
        ///   usages.
        /// </param>
        /// <returns> A list of usages. </returns>
        private IList<IFoundUsage> FindProcessParameterUsagesAssociatedToViewElement(IProcessDefinition processDefinition)
        {
            // find the parameter associated to this action element, where the process associated to the parameter is the process that gets found
            // off the consuming display field... that means usage was specified on the consuming view element.
            IVariableDefinition correspondingVariable = FindProcessInputVariableForSerializedDataType(processDefinition);

            if(correspondingVariable != null)
            {
                // The criterion carries both the member name and the id of the variable, so the
                // parameter is identified by both.
                var criterion = new ParameterUsageSearchCriterion(processDefinition, correspondingVariable.MemberName, correspondingVariable.Id);
                return UsageFinderService.Current.FindParameterUsages(criterion,
                                                                      OpenModelDefinitions,
                                                                      OperatingContext,
                                                                      RefactoringSession);
            }

            return null;
        }

        /// <summary>
        ///   Returns whether the candidate variableDefinition is part of our behavior access info.
        /// </summary>
        /// <param name="candidate"> The candidate object. </param>
        /// <returns> True if the candidate is part of behavior access info otherwise false. </returns>
        private bool IsOnBehaviorAccessElement(IVariableDefinition candidate)
        {
            return candidate.MemberName == ViewElementDiagramNode.BehaviorAccessElementName;
        }
    }
}
