/*
 * Models one data transfer definition as a node in a diagram, knowing which definitions it
 * references and which definitions reference it. Nodes are shared through a dictionary keyed by
 * definition, so Create hands back the existing node for a definition rather than making a second
 * one. The two connection lists are built on first read from DataTransferDefinitionService, and
 * each neighbour is obtained through Create, so the whole graph reuses one instance per
 * definition. Changing OperatingContext drops both cached lists so the next read rebuilds them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using EnumerableExtensions = System.EnumerableExtensions;
using MiriRa.BoundedContext;
using MiriRa.DataTransfer;
using MiriRa.Entity;
using MiriRa.TypeDefinition;
using Renravel.UI.View.Diagramming;
using Mindscape.WpfDiagramming.Foundation;

namespace Renravel.UI.View.DataTransferEditor
{
    public class DataTransferGraphNode : HierarchicalNode
    {
        private readonly IDataTransferDefinition dataTransferDefinition;
        /// <summary>
        /// Registry supplied by the caller and handed on to every node made from it, so neighbours
        /// found while building connections resolve to the same instances.
        /// </summary>
        private readonly Dictionary<IDataTransferDefinition, DataTransferGraphNode> dataTransferGraphNodes;
        /// <summary>
        /// Null means not yet built; the getter fills it on first read and it is rebuilt only
        /// after the operating context changes.
        /// </summary>
        private IEnumerable<DataTransferGraphNode> inboundConnections;
        /// <summary>
        /// Follows the same lazy rule as inboundConnections.
        /// </summary>
        private IEnumerable<DataTransferGraphNode> outboundConnections;
        private bool isList;
        private bool isRelationship;
        private IOperatingContext operatingContext;
        private bool isCurrent;

        public bool IsList
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.isList; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (this.isList == value)
                    return;

                this.isList = value;
                this.OnPropertyChanged("IsList");
            }
        }

        public bool IsRelationship
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.isRelationship; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (this.isRelationship == value)
                    return;

                this.isRelationship = value;
                this.OnPropertyChanged("IsRelationship");
            }
        }

        public IOperatingContext OperatingContext
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.operatingContext; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // The static Equals also accepts null on either side, so setting the same context,
                // or null again, returns early and keeps the cached lists.
                if (Equals(this.operatingContext, value))
                    return;

                this.operatingContext = value;
                this.inboundConnections = null;
                this.outboundConnections = null;
                // Raised so bindings re-read the connection lists, which are rebuilt for the new
                // context.
                this.OnPropertyChanged("OutboundConnections");
                this.OnPropertyChanged("InboundConnections");
                this.OnPropertyChanged("OperatingContext");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private DataTransferGraphNode(IDataTransferDefinition dataTransferDefinition, Dictionary<IDataTransferDefinition, DataTransferGraphNode> dataTransferGraphNodes, IOperatingContext operatingContext)
        {
            // Going through the property raises change notifications during construction; the
            // connection lists are still null here, and they are not built until read, so
            // assigning the definition afterwards is in time.
            this.OperatingContext = operatingContext;
            this.dataTransferDefinition = dataTransferDefinition;
            this.dataTransferGraphNodes = dataTransferGraphNodes;

            // Every node starts at the origin with a 250 by 50 box.
            this.Bounds = new Rect(0, 0, 250, 50);
        }

        /// <summary>
        /// Leaves IsList and IsRelationship untouched, so a new node keeps false for both.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTransferGraphNode Create(IDataTransferDefinition dataTransferDefinition, Dictionary<IDataTransferDefinition, DataTransferGraphNode> dataTransferGraphNodes, IOperatingContext operatingContext)
        {
            DataTransferGraphNode dataTransferGraphNode;
            // An existing node is returned as it is; its operating context is not changed to the
            // one passed in.
            if (!dataTransferGraphNodes.TryGetValue(dataTransferDefinition, out dataTransferGraphNode))
            {
                dataTransferGraphNode = new DataTransferGraphNode(dataTransferDefinition, dataTransferGraphNodes, operatingContext);
                // Registered before returning so that any later Create for this definition,
                // including during connection building, finds this instance.
                dataTransferGraphNodes[dataTransferDefinition] = dataTransferGraphNode;
            }

            return dataTransferGraphNode;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTransferGraphNode Create(IDataTransferDefinition dataTransferDefinition, Dictionary<IDataTransferDefinition, DataTransferGraphNode> dataTransferGraphNodes, IOperatingContext operatingContext, bool isList, bool isRelationship)
        {
            DataTransferGraphNode dataTransferGraphNode;
            if (!dataTransferGraphNodes.TryGetValue(dataTransferDefinition, out dataTransferGraphNode))
            {
                dataTransferGraphNode = new DataTransferGraphNode(dataTransferDefinition, dataTransferGraphNodes, operatingContext);
                dataTransferGraphNodes[dataTransferDefinition] = dataTransferGraphNode;
            }

            // The flags are overwritten on existing nodes too, so a node reached through several
            // connections shows the values from the most recent call; both build methods pass
            // false for IsRelationship.
            dataTransferGraphNode.IsList = isList;
            dataTransferGraphNode.IsRelationship = isRelationship;

            return dataTransferGraphNode;
        }

        public IDataTransferDefinition DataTransferDefinition
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.dataTransferDefinition; }
        }

        public IEnumerable<DataTransferGraphNode> OutboundConnections
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (this.outboundConnections == null)
                    this.BuildOutboundConnections();

                return this.outboundConnections;
            }
        }

        public IEnumerable<DataTransferGraphNode> InboundConnections
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (this.inboundConnections == null)
                    this.BuildInboundConnections();

                return this.inboundConnections;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void BuildInboundConnections()
        {
            // Clearing first means that if the query below throws, the field stays null and the
            // next read tries again.
            this.inboundConnections = null;
            // Gathers every property of every definition in the operating context whose inner type
            // id equals this definition's id. Definitions with an empty property list are skipped.
            var referencingDataTransferDefinitions = DataTransferDefinitionService.Current.RetrieveDefinitions(this.OperatingContext)
                .Where(dataTransferDefinition => EnumerableExtensions.IsNotEmpty(dataTransferDefinition.Properties.DataTransferProperties))
                .SelectMany(dataTransferDefinition => dataTransferDefinition.Properties.DataTransferProperties)
                .Where(this.FilterMatchingEntityReferences)
                .ToList();

            var inboundConnections = new List<DataTransferGraphNode>();
            foreach (var property in referencingDataTransferDefinitions)
            {
                var isList = property.DataType.IsList();
                // The owner is looked up by its id, and owners that cannot be found are left out;
                // isList comes from the referencing property, so the owner node is marked as a
                // list when it holds a list of this definition.
                var owningDataTransferDefinition = DataTransferDefinitionService.Current.FindById(property.Owner.Id);
                if (owningDataTransferDefinition != null)
                    inboundConnections.Add(Create(owningDataTransferDefinition, this.dataTransferGraphNodes, this.OperatingContext, isList, false));
            }

            // An owner with two properties pointing here is returned twice by Create as the same
            // instance, and Distinct keeps it once. The list is then ordered by definition name,
            // and ToList stores a fixed result rather than a query that would run again on each
            // read.
            this.inboundConnections = inboundConnections.Distinct().OrderBy(dataTransferGraphNode => dataTransferGraphNode.DataTransferDefinition.Name).ToList();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void BuildOutboundConnections()
        {
            this.outboundConnections = null;
            // Keeps properties whose type is not built in, plus any list property. For example, a
            // plain built-in scalar is dropped, while a list of anything stays in; if FindById
            // below returns null, that property adds no node.
            var referencedDataTransferDefinitions = this.dataTransferDefinition.Properties.DataTransferProperties
                .Where(property => !property.DataType.IsBuiltIn() || property.DataType.IsList())
                .ToList();

            var outboundConnections = new List<DataTransferGraphNode>();
            foreach (var property in referencedDataTransferDefinitions)
            {
                // The inner type is used so that a list property leads to its element definition
                // rather than to the list itself.
                var id = property.DataType.InnerTypeDefinition.Id;
                var isList = property.DataType.IsList();
                var referencedDataTransferDefinition = DataTransferDefinitionService.Current.FindById(id);
                if (referencedDataTransferDefinition != null)
                    outboundConnections.Add(Create(referencedDataTransferDefinition, this.dataTransferGraphNodes, this.OperatingContext, isList, false));
            }

            this.outboundConnections = outboundConnections.Distinct().OrderBy(dataTransferGraphNode => dataTransferGraphNode.DataTransferDefinition.Name).ToList();
        }

        public bool IsCurrent
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.isCurrent; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (this.isCurrent == value)
                    return;

                this.isCurrent = value;
                this.OnPropertyChanged("IsCurrent");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool FilterMatchingEntityReferences(DataTransferEntityDefinitionProperty o)
        {
            // Comparing the inner type id means that both a single reference to this definition
            // and a list of it count as inbound.
            return o.DataType.InnerTypeDefinition.Id == this.dataTransferDefinition.Id;
        }
    }
}
