/*
 * Adapts a view definition to the type-definition system: the view is found by Id in
 * ViewDefinitionService, always reports members and is classified as View. Its complex type
 * combines the members contributed by ViewDefinitionProperties with one member per region. Each
 * region member is a private copy of the region's view element type marked Dynamic. That copy is
 * then filled with members built from the root nodes of the region's diagram.
 */
using System;
using System.ComponentModel;
using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Entity;
using MiriRa.Process;
using MiriRa.TypeDefinition;
using AffectsRenderAttribute=MiriRa.View.Attribute.AffectsRenderAttribute;


namespace MiriRa.View
{

    public class ViewTypeDefinitionAdapter : ViewElementContainerTypeDefinitionAdapter
    {
        protected virtual IViewDefinition ViewElementPackDefinition
        {
            get { return ViewDefinitionService.Current.FindById(Id); }
        }

        public override bool HasMembers
        {
            // True even for a view with no regions, since ViewDefinitionProperties always
            // contributes members to the complex type.
            get { return true; }
        }

        public override IModelDefinition ModelDefinition
        {
            get { return ViewElementPackDefinition; }
        }

        public ViewTypeDefinitionAdapter(Identifier modelId, IOperatingContext operatingContext)
			: base(modelId, operatingContext)
		{}

        public override object Clone()
		{
			try
			{
			    return new ViewTypeDefinitionAdapter(Id, OperatingContext) { IsClone = true };
			}
			catch (Exception ex)
			{
			    ExceptionLogger.LogException(ex, "cloning type [{0}]", this);
			    throw;
			}
		}


        public override TypeDefinitionClassification Classification
		{
			get { return TypeDefinitionClassification.View; }
		}

		public override TypeDefinitionInstance CreateInstance()
		{
			try
			{
				// Instances come from CorrespondingTypeDefinition rather than from this adapter
				// itself.
				return CorrespondingTypeDefinition.CreateInstance();
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "creating an instance of type [{0}]", this);
				throw;
			}
		}

        protected override IComplexTypeDefinition CreateComplexType(IModelDefinition modelDefinition, IOperatingContext operatingContext)
        {
            var viewDefinition = (IViewDefinition)modelDefinition;

            var viewDefinitionComplexType = new ComplexTypeDefinition(viewDefinition.Name, viewDefinition.DisplayName, viewDefinition.Namespace, viewDefinition.Id);

            // Adds the title, transparency, printability, colour and modal members before any
            // region member.
            viewDefinition.ViewDefinitionProperties.AddMembersToType(viewDefinitionComplexType);

			foreach (var region in viewDefinition.ViewDefinitionRegions)
			{
                // The type found for the region's element must be a
                // ViewElementTypeDefinitionAdapter or this cast throws; both the adapter and its
                // inner type are cloned, so the namespace and classification changes below apply
                // to this view's copy and not to the shared element type.
                var regionElementTypeDef = (ComplexTypeDefinition)((ViewElementTypeDefinitionAdapter)TypeDefinitionService.Current.FindById(region.ViewElement.Id).Clone()).InnerTypeDefinition.Clone();

                regionElementTypeDef.SetEffectiveNamespace(new DynamicModelQualifiedNamespaceInfo(modelDefinition.Id));
                regionElementTypeDef.UpdateClassification(regionElementTypeDef.Classification | TypeDefinitionClassification.Dynamic);
				// The region name becomes the member name, holding the region's own copy of the
				// element type.
				viewDefinitionComplexType.AddMember(region.RegionName, regionElementTypeDef);

                foreach (var rootLevelNode in region.ViewDiagramModel.RootLevelNodes)
				{
                    // Members for the region's diagram are added into the same region copy,
                    // starting from its root-level nodes.
                    CreateMembersForNode(rootLevelNode, regionElementTypeDef, modelDefinition, operatingContext);
				}
			}

            return viewDefinitionComplexType;
        }
    }
}
