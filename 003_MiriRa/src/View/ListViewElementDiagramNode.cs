/*
 * Represents a list-typed property of an owner node on a view diagram, and this node can originate
 * connections. Its name is derived from the owner's name plus the property name until a custom
 * name is set. A candidate child is checked in two stages. First, its type definition must equal
 * or derive from the list item type definition. Second, the compatibility service checks it
 * against the owner's view element and property. The owner node and property are looked up lazily
 * by the base class, so owner-dependent members trigger that lookup on first use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Identifiers;
using MiriRa.BoundedContext;
using MiriRa.Entity;
using MiriRa.TypeDefinition;

namespace MiriRa.View
{
	public class ListViewElementDiagramNode : PropertyViewElementDiagramNode
	{
		#region Fields

	    private string _name;

		#endregion

		#region Properties

		public override bool CanCopyPaste => false;

	    public override bool CanDelete => false;

	    public override bool IsContainer => false;

	    public override bool IsList => true;

	    public override string DefaultNodeText => OwnerPropertyName;

	    public override bool CanOriginateNewConnections => true;

	    public sealed override string Name
	    {
	        // Without a custom name, the name is rebuilt on every read. For example, an owner
	        // named "Order" with property "Lines" gives "OrderLines". When the owner's Name is
	        // null, its BehaviorAccessElementName is used in its place.
	        get => _name ?? (OwnerNode.Name ?? OwnerNode.BehaviorAccessElementName) + OwnerPropertyName;
	        set
	        {
	            // string.Equals treats two nulls as equal, so assigning null when no custom name
	            // exists raises no events.
	            if (string.Equals(_name, value))
	            {
	                return;
	            }

	            // Assigning null clears the custom name, and the getter falls back to the derived
	            // name again.
	            _name = value;

	            // HasCustomName reads _name directly, and the base BehaviorAccessElementName
	            // returns Name when it is not empty, so all three values can change together.
	            RaisePropertyChanged(nameof(HasCustomName));
	            RaisePropertyChanged(nameof(Name));
	            RaisePropertyChanged(nameof(BehaviorAccessElementName));
	        }

	    }

	    public bool IsValidForOwner
	    {
	        get
	        {
                // A node with no owner counts as valid. With an owner, the named property must
                // exist, be a list, and have an inner type definition whose Id matches this node's
                // ViewElement Id.
                if (OwnerNode != null)
                {
                    if (OwnerProperty == null)
                    {
                        return false;
                    }

                    // The || short-circuits, so InnerTypeDefinition is only read once the data
                    // type is known to be a list.
                    if (!OwnerProperty.DataType.IsList() || OwnerProperty.DataType.InnerTypeDefinition.Id != ViewElement.Id)
                    {
                        return false;
                    }
                }

                return true;
	        }
	    }

	    /// <summary>
	    /// This is true only after a non-null name has been assigned through the Name setter.
	    /// </summary>
	    public bool HasCustomName => _name != null;

        private bool _isElementList;
        /// <summary>
        ///     Gets or sets a value indicating whether this node is an Element List.
        /// </summary>
        /// <value><c>true</c> if this instance is element list; otherwise, <c>false</c>.</value>
        public bool IsElementList
        {
            get => _isElementList;
            set
            {
                if (_isElementList == value)
                {
                    return;
                }

                _isElementList = value;
                RaisePropertyChanged("IsElementList");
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
        public ListViewElementDiagramNode(Identifier identifier, ViewDiagramModel diagram, Lazy<ViewElementDiagramNode> ownerNode, Identifier ownerNodeId, string ownerPropertyName) : base(identifier, diagram, ownerNode, ownerNodeId, ownerPropertyName)
        {
        }

        /// <summary>
        ///     Constructor.  Used when adding a new item to a model.
        /// </summary>
        /// <param name="ownerNode">Lazily resolved owner node.</param>
        /// <param name="diagram">Diagram the node belongs to.</param>
        public ListViewElementDiagramNode(ViewDiagramModel diagram, Lazy<ViewElementDiagramNode> ownerNode, Identifier ownerNodeId, string ownerPropertyName)
            : base(diagram, ownerNode, ownerNodeId, ownerPropertyName)
        {
        }

		#endregion

		#region Methods

        public override List<ViewDiagramNode> GetNodesForProperties()
        {
            try
            {
                // A new empty list is returned, so no child nodes are generated for the owner's
                // properties.
                return new List<ViewDiagramNode>();
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "getting default child nodes");
                throw;
            }
        }

		public override bool IsCompatibleChildViewElement(IViewElementDefinition potentialChildViewElement, IOperatingContext operatingContext)
	    {
	        try
	        {
	            // A null candidate is rejected here, before IsCompatibleViewElement reads its Id.
	            if (potentialChildViewElement == null)
	            {
	                return false;
	            }

                if (!IsCompatibleViewElement(potentialChildViewElement, operatingContext))
	            {
	                return false;
	            }

	            // The service needs the owner node, its property and its view element. If any of
	            // them is missing, the method answers false instead of calling the service.
	            if (OwnerNode != null && OwnerProperty != null && OwnerNode.ViewElement != null)
	            {
	                return ViewElementCompatibilityService.Current.IsViewElementCompatible(potentialChildViewElement, OwnerNode.ViewElement, OwnerProperty, operatingContext);
	            }

	            return false;
	        }
	        catch (Exception ex)
	        {
	            // The failure is logged with both the candidate and this node, then rethrown with
	            // throw; so the original stack trace is kept.
	            ExceptionLogger.LogException(ex, "determining whether View Element [{0}] is compatible with ViewDiagramNode [{1}]", potentialChildViewElement, this);
	            throw;
	        }
        }

	    public override bool SupportsCompatibleChildren(IOperatingContext operatingContext)
	    {
	        try
	        {
                // This uses the same guard as IsCompatibleChildViewElement, so a node without a
                // resolved owner, property or view element reports that it supports no children.
                if (OwnerNode != null && OwnerProperty != null && OwnerNode.ViewElement != null)
                {
                    return ViewElementCompatibilityService.Current.HasCompatibleViewElements(OwnerNode.ViewElement, OwnerProperty, operatingContext);
                }

	            return false;
	        }
	        catch (Exception ex)
	        {
	            ExceptionLogger.LogException(ex, "determining whether ViewDiagramNode [{0}] supports compatible children", this);
	            throw;
	        }
	    }

	    public override IEnumerable<IViewElementDefinition> FindCompatibleViewElements(IOperatingContext operatingContext)
	    {
	        try
	        {
	            if (OwnerNode != null && OwnerProperty != null && OwnerNode.ViewElement != null)
	            {
	                return ViewElementCompatibilityService.Current.FindCompatibleViewElements(OwnerNode.ViewElement, OwnerProperty, operatingContext);
	            }

	            // An empty sequence is returned rather than null, so callers can enumerate the
	            // result without a null check.
	            return Enumerable.Empty<IViewElementDefinition>();
	        }
	        catch (Exception ex)
	        {
	            ExceptionLogger.LogException(ex, "finding compatible view elements for [{0}]", this);
	            throw;
	        }
	    }

        protected override void BuildDynamicName()
        {
            // Nothing is built here, because the Name getter already derives the name from the
            // owner each time it is read.
            return;
	    }

	    private bool IsCompatibleViewElement(IViewElementDefinition viewElement, IOperatingContext operatingContext)
	    {
	        // Each read of CorrespondingTypeDefinition constructs a new ListTypeDefinition.
	        var listItemTypeDefinition = CorrespondingTypeDefinition.ListItemTypeDefinition;
	        var typeDefinition = TypeDefinitionService.Current.FindById(viewElement.Id);

	        // A candidate that TypeDefinitionService cannot find is rejected. Otherwise it is
	        // accepted on an exact Id match or when it derives from the list item type within the
	        // given operating context.
	        return typeDefinition != null && (typeDefinition.Id == listItemTypeDefinition.Id || typeDefinition.DerivesFrom(listItemTypeDefinition, operatingContext));
	    }

	    #endregion

	}
}
