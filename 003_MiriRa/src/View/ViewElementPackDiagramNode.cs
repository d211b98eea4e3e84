/*
 * A diagram node standing for a view element pack, which it resolves lazily from a stored
 * identifier. The pack definition and identifier are kept in step by the ElementPackDefinition
 * setter, and each change raises property notifications so bound views refresh. New nodes get a
 * default name one above the highest numbered "ElementPack" name on the diagram.
 */
using Renravel.Common.Identifiers;
using MiriRa.TypeDefinition;
using Mindscape.WpfDiagramming;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
namespace MiriRa.View
{
    public class ViewElementPackDiagramNode : ViewDiagramNode, IViewElementProvider
    {
        private IViewElementPackDefinition elementPackDefinition;
        private string name;
        private Identifier viewElementPackId;
        /// <summary>
        /// Every pack node reports the same shared view element definition from the service,
        /// whatever pack it refers to.
        /// </summary>
        public IViewElementDefinition ViewElement => ViewElementDefinitionService.Current.ElementPackViewElementDefinition;

        public override string DefaultNodeText => this.Name;

        public override bool CanDelete => true;

        public override string Name
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => this.name;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Ordinal comparison means only an exact text change raises notifications.
                if (string.Equals(this.name, value, StringComparison.Ordinal))
                    return;
                this.name = value;
                this.RaisePropertyChanged(nameof(Name));
                // BehaviorAccessElementName mirrors Name, so its listeners are notified too.
                this.RaisePropertyChanged("BehaviorAccessElementName");
                this.RaisePropertyChanged("BehaviorAccessElementName");
            }
        }

        public override string BehaviorAccessElementName => this.Name;

        public override IComplexTypeDefinition CorrespondingTypeDefinition
        {
            get
            {
                // Reading ElementPackDefinition first may load the definition from its identifier,
                // which the type lookup then uses.
                return this.ElementPackDefinition == null ? null : (IComplexTypeDefinition)TypeDefinitionService.Current.FindById(this.elementPackDefinition.Id);
            }
        }

        public Identifier ViewElementPackId => this.viewElementPackId;

        public IViewElementPackDefinition ElementPackDefinition
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // The definition is looked up only once while the field is null; a failed lookup
                // leaves it null and is retried on the next read.
                if (this.elementPackDefinition == null && this.viewElementPackId != null)
                    this.ElementPackDefinition = ViewElementPackDefinitionService.Current.FindById(this.viewElementPackId);
                return this.elementPackDefinition;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (object.Equals(this.elementPackDefinition, value))
                    return;
                this.elementPackDefinition = value;
                this.RaisePropertyChanged("CorrespondingTypeDefinition");
                this.RaisePropertyChanged("ElementPackDefinition");
                // The identifier follows the definition, so setting null also clears the stored
                // identifier.
                this.viewElementPackId = this.elementPackDefinition != null ? this.elementPackDefinition.Id : null;
                this.RaisePropertyChanged(nameof(Name));
                this.RaisePropertyChanged("BehaviorAccessElementName");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ViewElementPackDiagramNode(Identifier identifier, ViewDiagramModel diagram, Identifier viewElementPackId)
          : this(identifier, diagram)
        {
            // The chained constructor has already assigned a default name before the pack
            // identifier is stored.
            this.viewElementPackId = viewElementPackId;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ViewElementPackDiagramNode(Identifier identifier, ViewDiagramModel diagram)
          : base(identifier, diagram)
        {
            // Naming needs the diagram from the base constructor, so it runs after the node is
            // attached.
            this.AssignDefaultName();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ViewElementPackDiagramNode(ViewDiagramModel diagram)
          : base(diagram)
        {
            this.AssignDefaultName();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override List<ViewDiagramNode> GetNodesForProperties()
        {
            try
            {
                // Pack nodes contribute no property child nodes.
                return new List<ViewDiagramNode>();
            }
            catch (Exception ex)
            {
                Renravel.Common.ExceptionLogger.LogException(ex, "getting default child nodes");
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AssignDefaultName()
        {
            int highestElementPackNumber = 0;
            // Other pack nodes whose names start with "ElementPack" are compared by what RemoveAll
            // leaves of their names; this node is excluded so its own name does not count.
            if (this.DiagramModel.Nodes.OfType<ViewElementPackDiagramNode>().Where<ViewElementPackDiagramNode>(node => node != this).Any<ViewElementPackDiagramNode>(node => node.Name.StartsWith("ElementPack")))
                highestElementPackNumber = this.DiagramModel.Nodes.OfType<ViewElementPackDiagramNode>().Where<ViewElementPackDiagramNode>(node => node != this).Where<ViewElementPackDiagramNode>(node => node.Name.StartsWith("ElementPack")).Select<ViewElementPackDiagramNode, string>(node => node.Name.RemoveAll("ElementPack")).Max<string>(nodeNameIndex =>
              {
                  int result;
                  // Text that is not a number counts as 0, so with leftovers "2", "5" and "X" the
                  // maximum is 5 and the name becomes ElementPack6.
                  return int.TryParse(nodeNameIndex, out result) ? result : 0;
              });
            // With no matching nodes highestElementPackNumber stays 0, giving ElementPack1.
            this.Name = "ElementPack" + (highestElementPackNumber + 1).ToString();
        }
    }
}
