using System;
using System.Linq;
using Renravel.Common.Attribute;
using Renravel.Common;
using Renravel.Common.Identifiers;
using MiriRa.Entity;
using MiriRa.TypeDefinition;

namespace MiriRa.View
{
    /// <summary>
    /// Base for nodes placed in a named property of an owning view element; the owner is resolved
    /// lazily so nodes can be loaded before their owner exists.
    /// </summary>
    [UsedImplicitly]
    public class PropertyViewElementDiagramNode : ViewElementDiagramNode
    {
        #region Fields

        private readonly Lazy<ViewElementDiagramNode> _ownerNode;

        private readonly string _ownerPropertyName;

        private ViewElementDiagramNode _resolvedOwnerNode;

        private SimpleEntityDefinitionProperty _ownerProperty;

        private Identifier _ownerNodeId;

        #endregion

        #region Properties

        public override bool CanCopyPaste => false;

        /// <summary>
        /// Falls back to the view element's name when this node has no name.
        /// </summary>
        public override string BehaviorAccessElementName => Name.IsNotEmpty() ? Name : ViewElement.Name;

        public override string DefaultNodeText => OwnerPropertyName;

        /// <summary>
        /// Wraps the base type in a list type, so list item checks run against the element's own
        /// type.
        /// </summary>
        public override IComplexTypeDefinition CorrespondingTypeDefinition => new ListTypeDefinition(base.CorrespondingTypeDefinition);

        /// <summary>
        /// Gets the name of the owner property.
        /// </summary>
        /// <value>The name of the owner property.</value>
        public string OwnerPropertyName => _ownerPropertyName;

        /// <summary>
        /// Cached after the first lookup by name; a null result is not cached, so the lookup
        /// repeats until the property is found.
        /// </summary>
        public SimpleEntityDefinitionProperty OwnerProperty
        {
            // Resolving this forces the owner node, which must then exist and have a view element.
            get { return _ownerProperty ?? (_ownerProperty = OwnerNode.ViewElement.Properties.SimpleProperties.FirstOrDefault(o => o.Name == _ownerPropertyName)); }
        }

        /// <summary>
        ///     Gets the owner node.
        /// </summary>
        /// <value>The owner node.</value>
        public ViewElementDiagramNode OwnerNode => _resolvedOwnerNode ?? (_resolvedOwnerNode = _ownerNode.Value);

        /// <summary>
        ///     Gets the identifier of the owner node.
        /// </summary>
        /// <value>The identifier.</value>
        public Identifier OwnerNodeId
        {
            get { return _ownerNodeId; }
            private set
            {
                if (_ownerNodeId == value)
                {
                    return;
                }

                _ownerNodeId = value;
                RaisePropertyChanged(nameof(OwnerNodeId));
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        ///     Constructor.  Used when re-loading a persisted item.
        /// </summary>
        /// <param name="identifier">Identifier of the element.</param>
        /// <param name="diagram">Diagram the node belongs to.</param>
        /// <param name="ownerNode">Lazily resolved owner node.</param>
        /// <param name="ownerNodeId">Identifier of the owner node.</param>
        /// <param name="ownerPropertyName">Name of the owner property.</param>
        public PropertyViewElementDiagramNode(Identifier identifier, ViewDiagramModel diagram, Lazy<ViewElementDiagramNode> ownerNode, Identifier ownerNodeId, string ownerPropertyName) : base(identifier, diagram)
        {
            _ownerNode = ownerNode;
            OwnerNodeId = ownerNodeId;
            _ownerPropertyName = ownerPropertyName;
        }

        /// <summary>
        ///     Constructor.  Used when adding a new item to a model.
        /// </summary>
        /// <param name="ownerNode">Lazily resolved owner node.</param>
        /// <param name="diagram">Diagram the node belongs to.</param>
        public PropertyViewElementDiagramNode(ViewDiagramModel diagram, Lazy<ViewElementDiagramNode> ownerNode, Identifier ownerNodeId, string ownerPropertyName) : base(diagram)
        {
            _ownerNode = ownerNode;
            OwnerNodeId = ownerNodeId;
            _ownerPropertyName = ownerPropertyName;
        }

        #endregion

        #region Methods

        /// <summary>
        /// The cached owner property is cleared because it belongs to the previous owner; ownerNode
        /// must be a ViewElementDiagramNode, otherwise the cast throws and is logged.
        /// </summary>
        public void UpdateOwnerNode(ViewDiagramNode ownerNode)
        {
            try
            {
                _resolvedOwnerNode = (ViewElementDiagramNode) ownerNode;
                OwnerNodeId = ownerNode.Id;
                _ownerProperty = null;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "updating the owner node of [{0}]", this);
                throw;
            }
        }

        /// <summary>
        /// Forces resolution of the lazy owner without replacing one already set by
        /// UpdateOwnerNode.
        /// </summary>
        internal void ResolveOwner()
        {
            if (_resolvedOwnerNode == null)
            {
                _resolvedOwnerNode = _ownerNode.Value;
            }
        }

        #endregion
    }
}
