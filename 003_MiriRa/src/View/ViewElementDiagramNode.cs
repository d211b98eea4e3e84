/*
 * Wraps a view element definition as a diagram node and holds the field values that are edited on
 * this node. Assigning ViewElement rebuilds DisplayFieldValues from the definition, and may give
 * the node a generated name. Name is not stored in its own field: it is the Text entry of the Name
 * field value. Dependency lookup and removal go through each display field and hand the work to a
 * mapper built for that field's editor type. Child compatibility questions use the element's first
 * root container property and are answered by the compatibility service. The corresponding type
 * definition is cached and looked up again once the type definition service reports a newer update
 * timestamp.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Common.ServiceLocation;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Entity;
using MiriRa.TypeDefinition;

#endregion

namespace MiriRa.View
{
    [SuppressMessage("ReSharper", "ExplicitCallerInfoArgument")]
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    [SuppressMessage("ReSharper", "PossibleNullReferenceException")]
    [SuppressMessage("ReSharper", "AccessToModifiedClosure")]
    [SuppressMessage("ReSharper", "AccessToForEachVariableInClosure")]
    public class ViewElementDiagramNode : ViewDiagramNode,
        IViewElementProvider,
        IViewElementFieldValueProvider
    {
        /// <summary>
        /// Cached result of CorrespondingTypeDefinition. It is reused only while the timestamp
        /// below is not older than the service's LastUpdateTimestamp.
        /// </summary>
        private IComplexTypeDefinition correspondingTypeDefinitionValue;

        /// <summary>
        /// The service's LastUpdateTimestamp, as read when the cache above was last filled.
        /// </summary>
        private long correspondingTypeDefinitionLastUpdateTimestampValue;

        private IViewElementDefinition viewElementValue;

        /// <summary>
        /// Per-node values, indexed first by field name and then by property name, as in
        /// ["Name"]["Text"].
        /// </summary>
        private FieldValueCollection displayFieldValuesValue;

        public override string Name
        {
            // Converts the Text property of the Name field value to a string, so Name always
            // reflects the field values currently held by this node.
            get => Convert.ToString(DisplayFieldValues["Name"].IfNotNull(propertyValueCollection =>
                propertyValueCollection["Text"]));

            set
            {
                // Writes straight into the Name entry, so DisplayFieldValues must already be set
                // and must contain that entry. BehaviorAccessElementName is also raised because it
                // is derived from Name.
                DisplayFieldValues["Name"]["Text"] = value;

                RaisePropertyChanged("Name");
                RaisePropertyChanged("BehaviorAccessElementName");
            }
        }

        public IViewElementDefinition ViewElement
        {
            get => viewElementValue;

            set
            {
                // Reassigning the same element returns here, before the rebuild below. Without
                // this check, values already entered on the node would be replaced with fresh
                // ones.
                if (Equals(viewElementValue, value))
                    return;

                viewElementValue = value;

                // Every property raised here reads through ViewElement, so bindings must re-read
                // them once the element changes.
                RaisePropertyChanged("DisplayFieldDetails");
                RaisePropertyChanged("IsContainer");
                RaisePropertyChanged("CanDelete");
                RaisePropertyChanged("BehaviorAccessElementName");
                RaisePropertyChanged("CorrespondingTypeDefinition");
                RaisePropertyChanged("CanOriginateNewConnections");
                RaisePropertyChanged("IsValueProvider");
                RaisePropertyChanged("IsWebConfigParameterProvider");
                RaisePropertyChanged("IsUiActionProvider");
                RaisePropertyChanged("ViewElement");

                // Assigning a new element replaces all field values with fresh ones from the
                // definition, which discards values previously entered on this node. A name is
                // generated only when the fresh collection has a Name entry with empty text.
                if (viewElementValue != null)
                {
                    DisplayFieldValues = ViewElementHelper.CreateFieldValueCollection(viewElementValue);

                    if (DisplayFieldValues["Name"] != null &&
                        Convert.ToString(DisplayFieldValues["Name"].IfNotNull(propertyValueCollection =>
                        propertyValueCollection["Text"])).IsEmpty())
                        BuildDynamicName();
                }
            }
        }

        /// <summary>
        /// Reads through to the element, so ViewElement must be set before this property is read.
        /// </summary>
        public IEnumerable<ViewElementDisplayField> DisplayFieldDetails => ViewElement.DisplayFieldDetails;

        public FieldValueCollection DisplayFieldValues
        {
            get => displayFieldValuesValue;

            set
            {
                // Skips the change notification when the same collection is assigned again.
                if (Equals(displayFieldValuesValue, value))
                    return;

                displayFieldValuesValue = value;

                RaisePropertyChanged("DisplayFieldValues");
            }
        }

        /// <summary>
        /// Unlike most members here, this one tolerates a null ViewElement and returns false in
        /// that case.
        /// </summary>
        public virtual bool IsContainer =>
            ViewElement != null &&
            ViewElement.IsContainer;

        /// <summary>
        /// System elements can never be deleted from the diagram.
        /// </summary>
        public override bool CanDelete => !ViewElement.IsSystemElement;

        /// <summary>
        /// Falls back to the element's own name when the node has no name. For example, an empty
        /// Name on a Button element yields "Button".
        /// </summary>
        public override string BehaviorAccessElementName => !Name.IsNotEmpty() ? ViewElement.Name : Name;

        public override IComplexTypeDefinition CorrespondingTypeDefinition
        {
            get
            {
                // Example: if the cache was filled at timestamp 5 and the service still reports 5,
                // the cached value is returned; once the service reports 6, the lookup is
                // repeated.
                if (correspondingTypeDefinitionValue != null &&
                    correspondingTypeDefinitionLastUpdateTimestampValue >=
                    TypeDefinitionService.Current.LastUpdateTimestamp)
                    return correspondingTypeDefinitionValue;

                // The timestamp is recorded before the lookup. Because of the direct cast, a
                // result that is not an IComplexTypeDefinition throws, while a null result is
                // stored and so is looked up again on every read.
                correspondingTypeDefinitionLastUpdateTimestampValue = TypeDefinitionService.Current.LastUpdateTimestamp;

                return correspondingTypeDefinitionValue = (IComplexTypeDefinition) TypeDefinitionService.Current
                    .FindById(ViewElement.Id);
            }
        }

        public override bool CanOriginateNewConnections
        {
            get
            {
                // A container element can always start new connections, whatever the base rule
                // says.
                if (ViewElement.IsContainer)
                    return true;

                return base.CanOriginateNewConnections;
            }
        }

        /// <summary>
        /// List nodes are never value providers, even when their element is one.
        /// </summary>
        public bool IsValueProvider => !IsList && ViewElement.IsValueProvider;

        public bool IsWebConfigParameterProvider => ViewElement.IsWebConfigParameterProvider;

        /// <summary>
        /// The node counts as a UI action provider as soon as its element has at least one UI
        /// action.
        /// </summary>
        public bool IsUiActionProvider => ViewElement.UiActionsCount > 0;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ViewElementDiagramNode(ViewDiagramModel diagramModel)
            : base(diagramModel)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ViewElementDiagramNode(Identifier identifier, ViewDiagramModel diagramModel)
            : base(identifier, diagramModel)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<IModelDefinition> RetrieveDependencies()
        {
            try
            {
                // A set is used so that a dependency reported by several display fields appears
                // only once.
                var result = new HashSet<IModelDefinition>();

                foreach (var displayField in DisplayFieldDetails)
                {
                    // A mapper is created for each display field, based on that field's editor
                    // type; the factory itself is obtained as a singleton.
                    var mapper = ServiceFactory.Current.GetSingleton<IViewFieldEditorPropertyMapperFactory>()
                        .Create(displayField.EditorType);

                    result.AddRange(mapper.RetrieveDependencies(this, displayField));
                }

                return result;
            }
            catch (Exception exception)
            {
                // Logs with this node as context, then rethrows with the original stack.
                ExceptionLogger.LogException(exception, "retrieving dependencies for [{0}]", this);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveDependency(IModelDefinition dependency)
        {
            try
            {
                // Every display field's mapper is asked to remove the dependency; the loop does
                // not stop after the first match.
                foreach (var displayField in DisplayFieldDetails)
                    ServiceFactory.Current.GetSingleton<IViewFieldEditorPropertyMapperFactory>()
                        .Create(displayField.EditorType).RemoveDependency(this, displayField, dependency);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "removing dependency [{0}] from [{1}]", dependency, this);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override List<ViewDiagramNode> GetNodesForProperties()
        {
            try
            {
                // A new builder is created on each call and must be given the element before it
                // can create nodes.
                var viewElementNodeBuilder = ServiceFactory.Current.Create<IViewElementNodeBuilder>();
                viewElementNodeBuilder.ViewElement = ViewElement;

                var children = new List<ViewDiagramNode>();

                // Each list property is resolved to the view element definition of the list's
                // inner type.
                var listProperties = ViewElementDefinitionService.Current
                    .FindListPropertiesForListViewElementNodes(ViewElement).ToList();
                if (listProperties.IsNotEmpty())
                    foreach (var listProperty in listProperties)
                    {
                        var propertyViewElement =
                            ViewElementDefinitionService.Current.FindById(listProperty.DataType
                                .InnerTypeDefinition.Id);

                        // A property that already has an outbound ListViewElementDiagramNode with
                        // the same OwnerPropertyName is skipped, so repeated calls do not create
                        // duplicate children for it.
                        if (!OutboundConnectedNodes.OfType<ListViewElementDiagramNode>()
                            .Any(n => n.OwnerPropertyName == listProperty.Name))
                        {
                            var child = viewElementNodeBuilder.CreateNodeForProperty(DiagramModel, this,
                                propertyViewElement, listProperty);

                            children.Add(child);
                        }
                    }

                // Holds only the nodes created during this call.
                return children;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "getting default child nodes");
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool IsCompatibleChildViewElement(IViewElementDefinition potentialChildViewElement,
            IOperatingContext operatingContext)
        {
            try
            {
                // A null candidate or an unset element gives false rather than an exception.
                if (potentialChildViewElement != null && ViewElement != null)
                {
                    // Only the first root container property is used; any further ones are
                    // ignored.
                    var containerProperty =
                        ViewElementDefinitionService.Current.FindRootViewElementContainerProperties(ViewElement)
                            .FirstOrDefault();
                    if (containerProperty != null)
                        return ViewElementCompatibilityService.Current.IsViewElementCompatible(
                            potentialChildViewElement, ViewElement, containerProperty, operatingContext
                        );
                }

                return false;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception,
                    "determining whether View Element [{0}] is compatible with ViewDiagramNode [{1}]",
                    potentialChildViewElement, this);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool SupportsCompatibleChildren(IOperatingContext operatingContext)
        {
            try
            {
                // Uses the same first-container-property rule as IsCompatibleChildViewElement; an
                // element without a container property supports no children.
                if (ViewElement != null)
                {
                    var containerProperty =
                        ViewElementDefinitionService.Current.FindRootViewElementContainerProperties(ViewElement)
                            .FirstOrDefault();
                    if (containerProperty != null)
                        return ViewElementCompatibilityService.Current.HasCompatibleViewElements(ViewElement,
                            containerProperty, operatingContext
                        );
                }

                return false;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception,
                    "determining whether ViewDiagramNode [{0}] supports compatible children", this);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IEnumerable<IViewElementDefinition> FindCompatibleViewElements(
            IOperatingContext operatingContext)
        {
            try
            {
                if (ViewElement != null)
                {
                    var containerProperty =
                        ViewElementDefinitionService.Current.FindRootViewElementContainerProperties(ViewElement)
                            .FirstOrDefault();
                    if (containerProperty != null)
                        return ViewElementCompatibilityService.Current.FindCompatibleViewElements(ViewElement,
                            containerProperty, operatingContext
                        );
                }

                // Returns an empty sequence, not null, so callers can enumerate the result without
                // a check.
                return Enumerable.Empty<IViewElementDefinition>();
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception,
                    "determining whether ViewDiagramNode [{0}] supports compatible children", this);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void BuildDynamicName()
        {
            // Stays 0 when no other node shares the element's name prefix, in which case the
            // generated name ends in 1.
            var maxCount = 0;

            // Looks at all diagram nodes of the view definition, not just the nodes connected to
            // this one.
            var allNodes = ViewDefinition.RetrieveAllDiagramNodes().ToList();
            // The candidates are the element nodes other than list nodes and this node whose name
            // starts with the element's name. The Any check is needed because Max over an empty
            // sequence throws.
            if (allNodes.OfType<ViewElementDiagramNode>().NotOfType(typeof(ListViewElementDiagramNode))
                .Where(o => !ReferenceEquals(o, this)).Where(o => o.Name.StartsWith(ViewElement.Name)).Any())
                maxCount = allNodes.OfType<ViewElementDiagramNode>().NotOfType(typeof(ListViewElementDiagramNode))
                    .Where(o => !ReferenceEquals(o, this))
                    .Where(o => o.Name.StartsWith(ViewElement.Name))
                    .Select(o => o.Name.RemoveAll(ViewElement.Name)).Max(nodeNameIndex =>
                        int.TryParse(nodeNameIndex, out var index) ? index : 0);

            // Continuing the example, an element named Button becomes Button4. The assignment goes
            // through the Name setter, so it is stored in the field values and raises the change
            // notifications.
            Name = ViewElement.Name + (maxCount + 1);
        }
    }
}
