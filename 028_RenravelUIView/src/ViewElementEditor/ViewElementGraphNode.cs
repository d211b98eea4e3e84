namespace Renravel.UI.View.ViewElementEditor {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using Renravel.Common.Identifiers;
    using MiriRa.BoundedContext;
    using MiriRa.Entity;
    using MiriRa.TypeDefinition;
    using MiriRa.View;
    using Renravel.UI.View.Diagramming;

    /// <summary>
    /// Diagram node for one view element. Nodes are shared through the dictionary passed to Create,
    /// so each definition maps to at most one node and connected nodes point back at the same
    /// instances.
    /// </summary>
    public class ViewElementGraphNode : HierarchicalNode {
        private readonly IViewElementDefinition viewElementDefinition;
        /// <summary>
        /// Shared cache keyed by definition; the same dictionary is handed to every node created
        /// from this one.
        /// </summary>
        private readonly Dictionary<IViewElementDefinition, ViewElementGraphNode> viewElementGraphNodes;
        private IEnumerable<ViewElementGraphNode> inboundConnections;
        private IEnumerable<ViewElementGraphNode> outboundConnections;
        private bool isList;
        private bool isRelationship;
        private IOperatingContext operatingContext;
        private bool isCurrent;

        public bool IsList {
            get => this.isList;
            set {
                if (this.isList == value) {
                    return;
                }

                this.isList = value;
                this.OnPropertyChanged(nameof(IsList));
            }
        }

        public bool IsRelationship {
            get => this.isRelationship;
            set {
                if (this.isRelationship == value) {
                    return;
                }

                this.isRelationship = value;
                this.OnPropertyChanged(nameof(IsRelationship));
            }
        }

        public IOperatingContext OperatingContext {
            get => this.operatingContext;
            set {
                // A new operating context changes which definitions are visible, so listeners are
                // told both connection lists changed. The cached lists are cleared so they resolve again.
                if (Equals(this.operatingContext, value)) {
                    return;
                }

                this.operatingContext = value;
                this.inboundConnections = null;
                this.outboundConnections = null;
                this.OnPropertyChanged(nameof(OutboundConnections));
                this.OnPropertyChanged(nameof(InboundConnections));
                this.OnPropertyChanged(nameof(OperatingContext));
            }
        }

        public IViewElementDefinition ViewElementDefinition => this.viewElementDefinition;

        /// <summary>
        /// Resolved lazily on first read and cached; later reads return the same list.
        /// </summary>
        public IEnumerable<ViewElementGraphNode> OutboundConnections {
            get {
                if (this.outboundConnections == null) {

                    this.ResolveOutboundConnections();
                    
                }

                return this.outboundConnections;
            }
        }

        public IEnumerable<ViewElementGraphNode> InboundConnections {
            get {
                if (this.inboundConnections == null) {

                    this.ResolveInboundConnections();
                }

                return this.inboundConnections;
            }
        }

        public bool IsCurrent {
            get => this.isCurrent;
            set {
                if (this.isCurrent == value) {
                    return;
                }

                this.isCurrent = value;
                this.OnPropertyChanged(nameof(IsCurrent));
            }
        }


        /// <summary>
        /// Private so nodes come only from Create, which keeps the dictionary in sync.
        /// </summary>
        private ViewElementGraphNode(
            IViewElementDefinition viewElementDefinition,
            Dictionary<IViewElementDefinition, ViewElementGraphNode> viewElementGraphNodes,
            IOperatingContext operatingContext) {
            // Assigned through the setter, which raises change notifications before the definition
            // and cache fields are set.
            this.OperatingContext = operatingContext;

            this.viewElementDefinition = viewElementDefinition;
            this.viewElementGraphNodes = viewElementGraphNodes;
            // Fixed initial size of 250 by 50 at the origin; layout moves it later.
            this.Bounds = new Rect(0d, 0d, 250d, 50d);
        }

        /// <summary>
        /// Returns the cached node for the definition, adding a new one on first request. An
        /// existing node keeps its own operating context.
        /// </summary>
        public static ViewElementGraphNode Create(
            IViewElementDefinition viewElementDefinition,
            Dictionary<IViewElementDefinition, ViewElementGraphNode> viewElementGraphNodes,
            IOperatingContext operatingContext) {
            if (!viewElementGraphNodes.TryGetValue(viewElementDefinition, out var viewElementGraphNode)) {
                viewElementGraphNode = new ViewElementGraphNode(viewElementDefinition, viewElementGraphNodes, operatingContext);
                viewElementGraphNodes[viewElementDefinition] = viewElementGraphNode;
            }

            return viewElementGraphNode;
        }

        /// <summary>
        /// Same lookup, but IsList and IsRelationship are overwritten even on a cached node, so the
        /// last caller decides the list marking.
        /// </summary>
        public static ViewElementGraphNode Create(
            IViewElementDefinition viewElementDefinition,
            Dictionary<IViewElementDefinition, ViewElementGraphNode> viewElementGraphNodes,
            IOperatingContext operatingContext,
            bool isList,
            bool isRelationship) {
            if (!viewElementGraphNodes.TryGetValue(viewElementDefinition, out var viewElementGraphNode)) {
                viewElementGraphNode = new ViewElementGraphNode(viewElementDefinition, viewElementGraphNodes, operatingContext);
                viewElementGraphNodes[viewElementDefinition] = viewElementGraphNode;
            }

            viewElementGraphNode.IsList = isList;
            viewElementGraphNode.IsRelationship = isRelationship;

            return viewElementGraphNode;
        }

        private void ResolveInboundConnections() {
            this.inboundConnections = null;

            var inbounds = new List<ViewElementGraphNode>();

            // Finds every simple property of any definition in the context whose inner type is
            // this element; the owner of each such property references this node.
            foreach (var property in ViewElementDefinitionService
                    .Current
                    .RetrieveDefinitions(this.OperatingContext)
                    .Where(viewElementDefinition => viewElementDefinition.Properties.SimpleProperties.IsNotEmpty())
                    .SelectMany(viewElementDefinition => viewElementDefinition.Properties.SimpleProperties)
                    .Where(o => o.DataType.InnerTypeDefinition.Id == this.viewElementDefinition.Id).ToList()) {

                if (property is SimpleEntityDefinitionProperty simpleProperty) {
                    // The owner must implement IIdentifierProvider, otherwise the cast throws.
                    var viewElementDefinitionId = simpleProperty.Owner.Id;
                    var isList = simpleProperty.DataType.IsList();

                    var inboundComponentDefinition = ViewElementDefinitionService.Current.FindById(viewElementDefinitionId);

                    // Owners without a view element definition are skipped.
                    if (inboundComponentDefinition != null) {
                        inbounds.Add(Create(inboundComponentDefinition, this.viewElementGraphNodes, this.OperatingContext, isList, false));
                    }
                }

                
            }

            // Distinct removes owners referencing this element through several properties;
            // ordering by name gives a stable display.
            this.inboundConnections = inbounds.Distinct().OrderBy(viewElementGraphNode => viewElementGraphNode.ViewElementDefinition.Name).ToList();
        }

        private void ResolveOutboundConnections() {
            this.outboundConnections = null;

            var outbounds = new List<ViewElementGraphNode>();
            // Keeps non-built-in types, plus built-in lists except the one named UiParameters. &&
            // binds tighter than ||, so that name only filters built-in lists.
            foreach (var property in this.viewElementDefinition.Properties.SimpleProperties.Where(property => !property.DataType.IsBuiltIn() || property.DataType.IsList() && !property.Name.Equals("UiParameters")).ToList()) {
                if (property is SimpleEntityDefinitionProperty simpleProperty) {
                    var propertyDefinitionId = simpleProperty.DataType.InnerTypeDefinition.Id;
                    var isList = simpleProperty.DataType.IsList();

                    // Only types that are themselves view elements become outbound nodes.
                    var outboundComponentDefinition = ViewElementDefinitionService.Current.FindById(propertyDefinitionId);

                    if (outboundComponentDefinition != null) {
                        outbounds.Add(Create(outboundComponentDefinition, this.viewElementGraphNodes, this.OperatingContext, isList, false));
                    }
                    
                }

            }

            // Duplicates collapse when several properties point to the same element; sorted by
            // name.
            this.outboundConnections = outbounds.Distinct().OrderBy(viewElementGraphNode => viewElementGraphNode.ViewElementDefinition.Name).ToList();
        }
    }
}
