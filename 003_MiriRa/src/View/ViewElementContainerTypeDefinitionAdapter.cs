using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Renravel.Common.Attribute;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.TypeDefinition;
using MiriRa.VariableDefinition;

namespace MiriRa.View {
    /// <summary>
    /// Represents a view element container type definition adapter which has the capability of referencing a view
    /// element container definition which can be modified by the user and will later be used to provide an accurate
    /// type definition based on the state of the view element container definition.
    /// </summary>
    public abstract class ViewElementContainerTypeDefinitionAdapter : TypeDefinitionAdapter {
        /// <summary>
        /// The set of generated dynamic types needed by this type.
        /// NOTE: DO NOT ADD ANY TYPE DEFINITIONS NOT CREATED USING CreateDynamicView(Element)TypeDefinition--OTHERWISE, OTHER
        ///       METHODS WILL INVALIDATE THIS COLLECTION
        /// </summary>
        private readonly HashSet<IComplexTypeDefinition> dynamicTypesFromChildren;

        /// <summary>
        /// Gets the set of dynamic view element type definitions.
        /// </summary>
        public virtual HashSet<IComplexTypeDefinition> DynamicTypes {
            // Reading this property runs CreateComplexTypeDefinition first, so the set reflects
            // the current complex type definition before it is returned.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                CreateComplexTypeDefinition();
                return dynamicTypesFromChildren;
            }
        }

        /// <summary>
        /// Initializes a new instance of the ViewElementContainerTypeDefinitionAdapter class with the specified identifier,
        /// which describes its instances, and the specified operating context.
        /// </summary>
        /// <param name="modelId">The identifier of the element name who owns the model definition
        /// (eg. ElementPack1), combined with the identifier of the model definition (eg. ElementPack).</param>
        /// <param name="operatingContext">The operating context in which the type definition adapter is being used.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected ViewElementContainerTypeDefinitionAdapter(Identifier modelId, IOperatingContext operatingContext)
            : base(modelId, operatingContext) {
            // One set per adapter; it should contain only types produced by the dynamic type
            // builders, as the field note says.
            dynamicTypesFromChildren = new HashSet<IComplexTypeDefinition>();
        }

        /// <summary>
        /// Creates the members for the associated complex type definition from the specified diagram node and all
        /// of its child nodes (recursively).
        /// </summary>
        /// <param name="diagramNode">The diagram node whose nodes which can be reached through its outbound
        ///		connections (directed connections from the specified diagram node to its children) are to be
        ///		created as members for the specified complex type definition.</param>
        /// <param name="containerTypeDefinition">The complex type definition whose members will be created
        ///		from the specified diagram node and all of its child nodes.</param>
        /// <param name="modelDefinition">The model definition containing the view elements, whose composition is
        ///     providing it a container behavior, from which the dynamic type is created.</param>
        /// <param name="operatingContext"> The operating context in which the view element container definition
        ///		or model definition is being used.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void CreateMembersForNode([NotNull] ViewDiagramNode diagramNode,
                [NotNull] ComplexTypeDefinition containerTypeDefinition, IModelDefinition modelDefinition,
                IOperatingContext operatingContext) {
            // Nodes without a behavior access name or a corresponding type are skipped, together
            // with all their children.
            Guard.NullArgument(diagramNode, "diagramNode");
            Guard.NullArgument(containerTypeDefinition, "containerTypeDefinition");

            // If the BehaviorAccessElementName is empty the node isn't in the dynamic type hierarchy - ignore it.
            if (diagramNode.BehaviorAccessElementName.IsNotEmpty() && diagramNode.CorrespondingTypeDefinition != null) {
                //create a complex type definition whose members will model the specified diagram node and all of
                //its child nodes
                ComplexTypeDefinition diagramNodeTypeDefinition =
                    GetDiagramNodeTypeDefinition(diagramNode, containerTypeDefinition, operatingContext);

                //for each child diagram node
                var childDiagramNodes = diagramNode.OutboundConnectedNodes;
                // A node with children becomes a member only after its children are added to it,
                // so its type is complete when the container receives it.
                if (childDiagramNodes.Count > 0) {
                    foreach (ViewDiagramNode childDiagramNode in childDiagramNodes) {
                        //recursively create its members into the complex type definition
                        CreateMembersForNode(childDiagramNode, diagramNodeTypeDefinition, modelDefinition,
                            operatingContext);
                    }

                    //add the complex type definition as a member of the specified container complex type
                    //definition
                    containerTypeDefinition.AddMember(diagramNode.BehaviorAccessElementName,
                        diagramNodeTypeDefinition);
                }
                else if (diagramNode.CorrespondingTypeDefinition != null) {
                    // A nested pack is cloned whole and marked Dynamic; it is not rebuilt from
                    // child nodes.
                    if (diagramNode.CorrespondingTypeDefinition.Classification == TypeDefinitionClassification.ViewElementPack) {
                        var viewElementPackTypeDefinition = (ComplexTypeDefinition)
                            ((ICloneable)diagramNode.CorrespondingTypeDefinition.InnerTypeDefinition).Clone();
                        viewElementPackTypeDefinition.Source = diagramNode;
                        viewElementPackTypeDefinition.UpdateClassification(viewElementPackTypeDefinition.Classification | TypeDefinitionClassification.Dynamic);
                        containerTypeDefinition.AddMember(
                            diagramNode.BehaviorAccessElementName, viewElementPackTypeDefinition);
                    }
                    else {
                        var viewElementListDiagramNode = diagramNode as ListViewElementDiagramNode;
                        if (viewElementListDiagramNode != null) {
                            // A list member keeps the optional setting of the list's owner
                            // property.
                            containerTypeDefinition.AddMember(new TypeMemberDefinition(diagramNode.BehaviorAccessElementName,
                                containerTypeDefinition, diagramNodeTypeDefinition)
                                { IsOptional = viewElementListDiagramNode.OwnerProperty.IsOptional});
                        }
                        else {
                            containerTypeDefinition.AddMember(
                                diagramNode.BehaviorAccessElementName, diagramNodeTypeDefinition);
                        }
                    }
                }

                //if the type definition is an element list, it is generated separately as a standalone element, so
                //register it as a dynamic type
                if (containerTypeDefinition.Classification.HasFlag(TypeDefinitionClassification.ViewElementList)) {
                    ((IChangeableIdentifierProvider)diagramNodeTypeDefinition).SetId(new CompoundIdentifier(
                        diagramNode.Id, modelDefinition.Id), true);
                    // Element-list item types are given a compound id of node id and model id,
                    // become immutable, and are bound to the model because they are generated as
                    // standalone elements.
                    diagramNodeTypeDefinition.IsClone = false;
                    diagramNodeTypeDefinition.ModelDefinition = modelDefinition;
                    diagramNodeTypeDefinition.IsImmutable = true;
                    this.dynamicTypesFromChildren.Add(diagramNodeTypeDefinition);
                }
                    //otherwise, if the diagram node is a single property node, register it as a dynamic type
                else if (!diagramNode.IsList && diagramNode is PropertyViewElementDiagramNode) {
                    ((IChangeableIdentifierProvider)diagramNodeTypeDefinition).SetId(new CompoundIdentifier(diagramNode.Id, modelDefinition.Id), true);
                    diagramNodeTypeDefinition.IsClone = false;
                    diagramNodeTypeDefinition.IsImmutable = true;
                    this.dynamicTypesFromChildren.Add(diagramNodeTypeDefinition);
                }
            }
        }

        /// <summary>
        /// Gets the complex type definition representing the specified diagram node.
        /// </summary>
        /// <param name="diagramNode">The diagram node the complete type definition is to be retrieved for.</param>
        /// <param name="containerTypeDefinition">The complex type definition whose members will be created from the specified
        ///     diagram node and all of its child nodes.</param>
        /// <param name="operatingContext">The operating context in which the view element container definition or model definition
        ///		is being used.</param>
        /// <returns>The complex type definition representing the specified diagram node.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private ComplexTypeDefinition GetDiagramNodeTypeDefinition(ViewDiagramNode diagramNode,
                ComplexTypeDefinition containerTypeDefinition, IOperatingContext operatingContext) {
            //get the element name's type definition from the diagram node's associated corresponding
            //type definition
            IComplexTypeDefinition correspondingTypeDefinition = diagramNode.CorrespondingTypeDefinition;
            // For list nodes the item type is cloned, so the member type is MyType rather than
            // MyType[].
            if (correspondingTypeDefinition.IsList()) {
                correspondingTypeDefinition = (IComplexTypeDefinition)correspondingTypeDefinition.ListItemTypeDefinition;
            }

            //clone the inner type definition from the corresponding type definition (MyType not MyType[])
            var diagramNodeTypeDefinition =
                (ComplexTypeDefinition)((ICloneable)correspondingTypeDefinition.InnerTypeDefinition).Clone();
            // Example: a node named Row inside container Grid in namespace App gets the name Row
            // inside a dynamic namespace built from Grid and App.
            diagramNodeTypeDefinition.SetEffectiveNamespace(
                new DynamicNamespaceInfo(containerTypeDefinition.Name, containerTypeDefinition.Namespace));
            diagramNodeTypeDefinition.SetEffectiveName(diagramNode.BehaviorAccessElementName);
            diagramNodeTypeDefinition.Source = diagramNode;
            diagramNodeTypeDefinition.UpdateClassification(diagramNodeTypeDefinition.Classification | TypeDefinitionClassification.Dynamic);

            if (diagramNode.IsList) {
                //treat it as a list if its property definition specifies a multiplicity greater than one
                TypeDefinitionClassification additionalFlags = TypeDefinitionClassification.List;

                //but only mark as an ElementList if it's the node of type "ElementList"
                if (((ListViewElementDiagramNode)diagramNode).IsElementList && !(operatingContext is IPreviewContext)) {
                    // Element lists are left out of IntelliSense and, in preview, are treated as
                    // plain lists.
                    additionalFlags |= TypeDefinitionClassification.ViewElementList | TypeDefinitionClassification.ExcludedFromIntelliSense;
                }

                diagramNodeTypeDefinition.UpdateClassification(diagramNodeTypeDefinition.Classification | additionalFlags);
            }

            return diagramNodeTypeDefinition;
        }
    }
}
